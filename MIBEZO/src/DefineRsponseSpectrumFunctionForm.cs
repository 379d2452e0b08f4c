/*
 * Lets the user manage a set of response spectrum functions held in static Spectrum arrays,
 * without touching the committed set until OK is pressed. Load copies the committed arrays (Name,
 * Type, CoorNo, ...) into d-suffixed working arrays (Named, Typed, CoorNod, ...). Add,
 * Modify/Show, Copy and Delete then act only on the working arrays, and the list box is rebuilt
 * from them after each action. OK copies the working arrays back and marks the file as changed;
 * Cancel just closes. Add and Modify/Show open ResponseSpectrumForm, which reads
 * Myglobals.EditOrNew, Spectrum.TypeT and Spectrum.Selected.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class DefineRsponseSpectrumFunctionForm : Form
    {
        public DefineRsponseSpectrumFunctionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps a stored type code to its display label by delegating to SpectrumCodeCatalog, so
        /// the list labels and the combo entries come from one source.
        /// </summary>
        public static string SpectrumTypeLabel(int type)
        {
            return SpectrumCodeCatalog.NameOf(type);
        }

        /// <summary>
        /// Builds one list-box line from the working arrays, for example name "S1" gives "S1
        /// [label]". An index outside 1..Numberd yields an empty string, and a null name is shown
        /// as empty rather than throwing.
        /// </summary>
        public static string FormatSpectrumListItem(int index1Based)
        {
            if (index1Based < 1 || index1Based > Spectrum.Numberd) return string.Empty;
            string name = Spectrum.Named[index1Based] ?? string.Empty;
            return name + "   [" + SpectrumTypeLabel(Spectrum.Typed[index1Based]) + "]";
        }

        /// <summary>
        /// Rebuilds the list from working slots 1..Numberd, so list position p (0-based) always
        /// matches spectrum index p+1. The requested selection is clamped into range: with 3 items,
        /// -1 selects 0 and 7 selects 2. An empty list leaves nothing selected.
        /// </summary>
        public void RefreshSpectrumList(int selectIndex0Based)
        {
            listBox1.BeginUpdate();
            listBox1.Items.Clear();
            for (int i = 1; i <= Spectrum.Numberd; i++)
                listBox1.Items.Add(FormatSpectrumListItem(i));
            listBox1.EndUpdate();

            if (listBox1.Items.Count == 0) return;
            if (selectIndex0Based < 0) selectIndex0Based = 0;
            if (selectIndex0Based >= listBox1.Items.Count)
                selectIndex0Based = listBox1.Items.Count - 1;
            listBox1.SetSelected(selectIndex0Based, true);
        }

        /// <summary>
        /// OK: commits the working set over the committed arrays, slot by slot for 1..Numberd. Only
        /// the first CoorNod[i] coordinate pairs of each spectrum are copied.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Spectrum.Number = Spectrum.Numberd;
            for (int i = 1; i <= Spectrum.Numberd; i++)
            {
                Spectrum.Name[i] = Spectrum.Named[i];
                Spectrum.CoorNo[i] = Spectrum.CoorNod[i];
                for (int j = 0; j < Spectrum.CoorNod[i]; j++)
                {
                    Spectrum.Coor1[i, j] = Spectrum.Coor1d[i, j];
                    Spectrum.Coor2[i, j] = Spectrum.Coor2d[i, j];
                }
                Spectrum.Type[i] = Spectrum.Typed[i];
                Spectrum.DampingRatio[i] = Spectrum.DampingRatiod[i];
                // A scale factor at or below 1e-30, including zero or a negative value, is stored
                // as 1.0.
                Spectrum.ScaleFactor[i] = Spectrum.ScaleFactord[i] > 1e-30 ? Spectrum.ScaleFactord[i] : 1.0;
                Spectrum.Ca[i] = Spectrum.Cad[i];
                Spectrum.Cv[i] = Spectrum.Cvd[i];
                Spectrum.Fa[i] = Spectrum.Fad[i];
                Spectrum.Fv[i] = Spectrum.Fvd[i];
                Spectrum.Ss[i] = Spectrum.Ssd[i];
                Spectrum.S1[i] = Spectrum.S1d[i];
                Spectrum.Siteclass[i] = Spectrum.Siteclassd[i];
                Spectrum.SDS[i] = Spectrum.SDSd[i];
                Spectrum.SD1[i] = Spectrum.SD1d[i];
                Spectrum.TL[i] = Spectrum.TLd[i];
            }
            // Flags the document as modified for the rest of the program, then closes.
            Myglobals.TheFileIsChanged = 1;
            Close();
        }

        /// <summary>
        /// Cancel: closes without copying back, so every working-array edit is dropped; the next
        /// Load recopies from the committed arrays.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void DefineRsponseSpectrumFunctionForm_Load(object sender, EventArgs e)
        {
            // Language 1 and 2 get translated captions; any other value falls back to English.
            // These captions replace the ones set in InitializeComponent.
            if (Myglobals.TheLanguage == 1)
            {
                Text = "وظائف طيف الاستجابة";
                groupBox2.Text = "وظائف الطيف";
                groupBox1.Text = "نوع الوظيفة الجديدة";
                button4.Text = "إضافة";
                button3.Text = "تعديل / إظهار";
                button5.Text = "حذف";
                buttonCopy.Text = "نسخ";
                button1.Text = "موافق";
                button6.Text = "إلغاء";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                Text = "Функции спектра ответа";
                groupBox2.Text = "Функции";
                groupBox1.Text = "Тип новой функции";
                button4.Text = "Добавить";
                button3.Text = "Изменить / показать";
                button5.Text = "Удалить";
                buttonCopy.Text = "Копировать";
                button1.Text = "ОК";
                button6.Text = "Отмена";
            }
            else
            {
                Text = "Response Spectrum Functions";
                groupBox2.Text = "Functions";
                groupBox1.Text = "New Function Type";
                button4.Text = "Add";
                button3.Text = "Modify / Show";
                button5.Text = "Delete";
                buttonCopy.Text = "Copy";
                button1.Text = "OK";
                button6.Text = "Cancel";
            }

            // Replaces the combo's designer items with the catalog entries, so combo index i lines
            // up with SpectrumCodeCatalog.TypeAt(i) in button4_Click.
            FillFunctionTypeCombo();

            // Seeds the working arrays from the committed ones and selects the first spectrum;
            // with no committed spectra the working count is reset to 0 and the list is emptied.
            if (Spectrum.Number >= 1)
            {
                Spectrum.Selected = 1;
                Spectrum.Numberd = Spectrum.Number;
                for (int I = 1; I <= Spectrum.Number; I++)
                {
                    Spectrum.Named[I] = Spectrum.Name[I];
                    Spectrum.CoorNod[I] = Spectrum.CoorNo[I];
                    for (int J = 0; J < Spectrum.CoorNod[I]; J++)
                    {
                        Spectrum.Coor1d[I, J] = Spectrum.Coor1[I, J];
                        Spectrum.Coor2d[I, J] = Spectrum.Coor2[I, J];
                    }
                    Spectrum.Typed[I] = Spectrum.Type[I];
                    Spectrum.DampingRatiod[I] = Spectrum.DampingRatio[I];
                    // A scale factor at or below 1e-30 becomes 1.0 here, when it is copied into
                    // the working arrays.
                    Spectrum.ScaleFactord[I] = Spectrum.ScaleFactor[I] > 1e-30 ? Spectrum.ScaleFactor[I] : 1.0;
                    Spectrum.Cad[I] = Spectrum.Ca[I];
                    Spectrum.Cvd[I] = Spectrum.Cv[I];
                    Spectrum.Siteclassd[I] = Spectrum.Siteclass[I];
                    Spectrum.Fad[I] = Spectrum.Fa[I];
                    Spectrum.Fvd[I] = Spectrum.Fv[I];
                    Spectrum.Ssd[I] = Spectrum.Ss[I];
                    Spectrum.S1d[I] = Spectrum.S1[I];
                    Spectrum.SDSd[I] = Spectrum.SDS[I];
                    Spectrum.SD1d[I] = Spectrum.SD1[I];
                    Spectrum.TLd[I] = Spectrum.TL[I];
                }
                RefreshSpectrumList(0);
            }
            else
            {
                Spectrum.Selected = 0;
                Spectrum.Numberd = 0;
                listBox1.Items.Clear();
            }

            // While IfAnalysis is 1, OK, Add, Delete and Copy are disabled, so nothing can be
            // committed. Modify/Show stays enabled.
            if (Myglobals.IfAnalysis == 1)
            {
                button1.Enabled = false;
                button4.Enabled = false;
                button5.Enabled = false;
                buttonCopy.Enabled = false;
            }

            // Runs last and overrides every designer position and size, and the client size.
            ApplySpectrumListLayout();
        }

        /// <summary>
        /// The drop-down shows up to 18 entries before scrolling. The first entry is preselected so
        /// Add always has a valid index when the catalog is not empty.
        /// </summary>
        private void FillFunctionTypeCombo()
        {
            comboBox9.BeginUpdate();
            comboBox9.Items.Clear();
            for (int i = 0; i < SpectrumCodeCatalog.Count; i++)
                comboBox9.Items.Add(SpectrumCodeCatalog.NameAt(i));
            comboBox9.MaxDropDownItems = 18;
            comboBox9.EndUpdate();
            if (comboBox9.Items.Count > 0)
                comboBox9.SelectedIndex = 0;
        }

        /// <summary>
        /// Lays the controls out by hand. With these numbers groupBox1 ends at y 60, so the buttons
        /// start at 68 and sit 29 apart: 68, 97, 126, and Delete at 173 after an 18-pixel gap.
        /// groupBox2 ends at 238, so OK and Cancel sit at y 254 and the client size becomes 506 by
        /// 290.
        /// </summary>
        private void ApplySpectrumListLayout()
        {
            int form0W = 486;
            int form0H = 230;

            groupBox2.Location = new System.Drawing.Point(10, 8);
            groupBox2.Size = new System.Drawing.Size(186, form0H);

            listBox1.Location = new System.Drawing.Point(10, 20);
            listBox1.Size = new System.Drawing.Size(166, form0H - 30);

            groupBox1.Location = new System.Drawing.Point(212, 8);
            groupBox1.Size = new System.Drawing.Size(284, 52);

            comboBox9.Location = new System.Drawing.Point(8, 20);
            comboBox9.Size = new System.Drawing.Size(268, 21);
            comboBox9.DropDownWidth = 268;

            int cx = groupBox1.Left + 8;
            int bw = 168;
            int bh = 23;
            int topButtons = groupBox1.Bottom + 8;
            int step = 29;
            button4.Location = new System.Drawing.Point(cx, topButtons);
            button4.Size = new System.Drawing.Size(bw, bh);
            button3.Location = new System.Drawing.Point(cx, topButtons + step);
            button3.Size = new System.Drawing.Size(bw, bh);
            buttonCopy.Location = new System.Drawing.Point(cx, topButtons + 2 * step);
            buttonCopy.Size = new System.Drawing.Size(bw, bh);
            button5.Location = new System.Drawing.Point(cx, topButtons + 3 * step + 18);
            button5.Size = new System.Drawing.Size(bw, bh);

            // The bottom row goes below whichever column is taller, so later size changes to
            // either column still keep OK and Cancel clear of it.
            int form0ButtonY = Math.Max(groupBox2.Bottom, button5.Bottom) + 16;
            button1.Size = new System.Drawing.Size(72, 23);
            button6.Size = new System.Drawing.Size(72, 23);
            button1.Location = new System.Drawing.Point(22, form0ButtonY);
            button6.Location = new System.Drawing.Point(118, form0ButtonY);

            ClientSize = new System.Drawing.Size(form0W + 20, form0ButtonY + 23 + 13);
        }

        /// <summary>
        /// Add: EditOrNew 1 and TypeT, the catalog type of the chosen combo entry, are the inputs
        /// ResponseSpectrumForm reads. After the dialog the last working spectrum is selected.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            Myglobals.EditOrNew = 1;
            int idx = comboBox9.SelectedIndex;
            if (idx < 0) return;
            Spectrum.TypeT = SpectrumCodeCatalog.TypeAt(idx);
            using (ResponseSpectrumForm f = new ResponseSpectrumForm())
            {
                f.ShowDialog(this);
            }
            RefreshSpectrumList(Spectrum.Numberd > 0 ? Spectrum.Numberd - 1 : 0);
        }

        private void button3_Click(object sender, EventArgs e)
        {
            OpenSelectedSpectrum();
        }

        private void listBox1_DoubleClick(object sender, EventArgs e)
        {
            OpenSelectedSpectrum();
        }

        /// <summary>
        /// Shared by Modify/Show and double-click. EditOrNew 2 and Selected tell
        /// ResponseSpectrumForm which working spectrum to edit.
        /// </summary>
        private void OpenSelectedSpectrum()
        {
            Myglobals.EditOrNew = 2;
            // With no selection, SelectedIndex is -1, so Selected becomes 0 and the method returns
            // before opening the dialog.
            Spectrum.Selected = listBox1.SelectedIndex + 1;
            if (Spectrum.Selected < 1) return;
            Spectrum.TypeT = Spectrum.Typed[Spectrum.Selected];
            using (ResponseSpectrumForm f = new ResponseSpectrumForm())
            {
                f.ShowDialog(this);
            }
            // Reselects the edited entry after the list is rebuilt, since the rebuild clears the
            // selection.
            RefreshSpectrumList(Spectrum.Selected - 1);
        }

        /// <summary>
        /// Appends a duplicate of the selected working spectrum at the end, with every field copied
        /// and the name made unique. It refuses once 19 spectra exist.
        /// </summary>
        private void buttonCopy_Click(object sender, EventArgs e)
        {
            int src = listBox1.SelectedIndex + 1;
            if (src < 1 || Spectrum.Numberd < 1) return;
            if (Spectrum.Numberd >= 19)
            {
                MessageBox.Show("Maximum number of spectrum functions reached.");
                return;
            }

            // The count is raised before the name is chosen, so NameExists also checks the new
            // slot dst.
            Spectrum.Numberd++;
            int dst = Spectrum.Numberd;

            Spectrum.Named[dst] = UniqueCopyName(Spectrum.Named[src]);
            Spectrum.CoorNod[dst] = Spectrum.CoorNod[src];
            for (int J = 0; J < Spectrum.CoorNod[src]; J++)
            {
                Spectrum.Coor1d[dst, J] = Spectrum.Coor1d[src, J];
                Spectrum.Coor2d[dst, J] = Spectrum.Coor2d[src, J];
            }
            Spectrum.Typed[dst] = Spectrum.Typed[src];
            Spectrum.DampingRatiod[dst] = Spectrum.DampingRatiod[src];
            Spectrum.ScaleFactord[dst] = Spectrum.ScaleFactord[src] > 1e-30 ? Spectrum.ScaleFactord[src] : 1.0;
            Spectrum.Cad[dst] = Spectrum.Cad[src];
            Spectrum.Cvd[dst] = Spectrum.Cvd[src];
            Spectrum.Fad[dst] = Spectrum.Fad[src];
            Spectrum.Fvd[dst] = Spectrum.Fvd[src];
            Spectrum.Ssd[dst] = Spectrum.Ssd[src];
            Spectrum.S1d[dst] = Spectrum.S1d[src];
            Spectrum.Siteclassd[dst] = Spectrum.Siteclassd[src];
            Spectrum.SDSd[dst] = Spectrum.SDSd[src];
            Spectrum.SD1d[dst] = Spectrum.SD1d[src];
            Spectrum.TLd[dst] = Spectrum.TLd[src];

            RefreshSpectrumList(dst - 1);
        }

        /// <summary>
        /// Produces "Base_Copy", then "Base_Copy2", "Base_Copy3" and so on until no working name
        /// matches, ignoring case. A null or blank source name uses "Spectrum" as the base.
        /// </summary>
        private string UniqueCopyName(string baseName)
        {
            if (string.IsNullOrWhiteSpace(baseName)) baseName = "Spectrum";
            string candidate = baseName + "_Copy";
            int suffix = 2;
            while (NameExists(candidate))
            {
                candidate = baseName + "_Copy" + suffix.ToString();
                suffix++;
            }
            return candidate;
        }

        private bool NameExists(string name)
        {
            for (int I = 1; I <= Spectrum.Numberd; I++)
                if (string.Equals(Spectrum.Named[I], name, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// Delete: refuses to drop the last remaining spectrum. Otherwise it shifts every later
        /// slot down by one to close the gap, keeping indices 1..Numberd contiguous.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            if (Spectrum.Numberd <= 1)
            {
                MessageBox.Show(Myglobals.TheLanguage == 1
                    ? "يجب الإبقاء على وظيفة طيف واحدة على الأقل."
                    : "At least one spectrum function must remain.");
                return;
            }
            if (listBox1.SelectedIndex < 0) return;
            int idx = listBox1.SelectedIndex + 1;
            Spectrum.Numberd--;
            // After the decrement, J runs from idx to the new count, and each slot takes the data
            // from slot J+1. For example, with 4 spectra, deleting 2 moves 3 to 2 and 4 to 3.
            for (int J = idx; J <= Spectrum.Numberd; J++)
            {
                Spectrum.Named[J] = Spectrum.Named[J + 1];
                Spectrum.CoorNod[J] = Spectrum.CoorNod[J + 1];
                for (int I = 0; I < Spectrum.CoorNod[J]; I++)
                {
                    Spectrum.Coor1d[J, I] = Spectrum.Coor1d[J + 1, I];
                    Spectrum.Coor2d[J, I] = Spectrum.Coor2d[J + 1, I];
                }
                Spectrum.Typed[J] = Spectrum.Typed[J + 1];
                Spectrum.DampingRatiod[J] = Spectrum.DampingRatiod[J + 1];
                Spectrum.ScaleFactord[J] = Spectrum.ScaleFactord[J + 1];
                Spectrum.Cad[J] = Spectrum.Cad[J + 1];
                Spectrum.Cvd[J] = Spectrum.Cvd[J + 1];
                Spectrum.Fad[J] = Spectrum.Fad[J + 1];
                Spectrum.Fvd[J] = Spectrum.Fvd[J + 1];
                Spectrum.Ssd[J] = Spectrum.Ssd[J + 1];
                Spectrum.S1d[J] = Spectrum.S1d[J + 1];
                Spectrum.Siteclassd[J] = Spectrum.Siteclassd[J + 1];
                Spectrum.SDSd[J] = Spectrum.SDSd[J + 1];
                Spectrum.SD1d[J] = Spectrum.SD1d[J + 1];
                Spectrum.TLd[J] = Spectrum.TLd[J + 1];
            }
            // Selects the entry just before the deleted one. Deleting item 3 (idx 3) selects
            // position 1, which is item 2; deleting item 1 selects position 0, the former item 2.
            RefreshSpectrumList(Math.Max(0, idx - 2));
        }
    }
}
