/*
 * Lists the pile foundation definitions and edits them as a working copy before anything reaches
 * the model. Load snapshots the store's definitions into Drafts, whose slot 0 is skipped so list
 * rows match one-based indices. The Add, Copy and Modify buttons set Myglobals.EditOrNew and
 * PileFoundation.Selected and then open the data dialog, which changes Drafts. Delete edits Drafts
 * directly. Ok commits Drafts to the store, calls the placement sync, marks the file changed and
 * redraws; Cancel discards the drafts. Make as Defaults writes the drafts to a text library file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class PileFoundationPropertiesForm : Form
    {
        /// <summary>
        /// Shows the names of Drafts from slot 1 on, skipping nulls; a zero-based row plus one is
        /// the value kept in PileFoundation.Selected.
        /// </summary>
        public readonly ListBox listBox1 = new ListBox();
        private readonly Button button7 = new Button();
        private readonly Button button8 = new Button();
        private readonly Button button2 = new Button();
        private readonly Button button3 = new Button();
        private readonly Button button10 = new Button();
        private readonly Button button5 = new Button();
        private readonly Button button4 = new Button();
        /// <summary>
        /// Replaced on load by the store snapshot; the data dialog appends or replaces entries
        /// here, and only Ok sends it back to the store.
        /// </summary>
        public List<StructuralPileFoundation> Drafts = new List<StructuralPileFoundation>();

        public PileFoundationPropertiesForm()
        {
            Name = "PileFoundationPropertiesForm";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(400, 331);
            Font = new System.Drawing.Font("Tahoma", 8.25F);
            Text = "Pile Foundation Properties";
            Load += PileFoundationPropertiesForm_Load;

            listBox1.Location = new System.Drawing.Point(10, 53);
            listBox1.Size = new System.Drawing.Size(166, 199);
            // Double-click does the same as Modify/Show on the selected row.
            listBox1.DoubleClick += (_, __) => button2_Click(null, EventArgs.Empty);
            Controls.Add(listBox1);

            button7.Location = new System.Drawing.Point(223, 51);
            button7.Size = new System.Drawing.Size(168, 23);
            button7.Text = "Add New Property";
            button7.Click += button7_Click;
            Controls.Add(button7);

            button8.Location = new System.Drawing.Point(223, 80);
            button8.Size = new System.Drawing.Size(168, 23);
            button8.Text = "Add Copy of Property";
            button8.Click += button8_Click;
            Controls.Add(button8);

            button2.Location = new System.Drawing.Point(223, 109);
            button2.Size = new System.Drawing.Size(168, 23);
            button2.Text = "Modify/Show Property";
            button2.Click += button2_Click;
            Controls.Add(button2);

            button3.Location = new System.Drawing.Point(223, 156);
            button3.Size = new System.Drawing.Size(168, 23);
            button3.Text = "Delete Property";
            button3.Click += button3_Click;
            Controls.Add(button3);

            button10.Location = new System.Drawing.Point(223, 201);
            button10.Size = new System.Drawing.Size(168, 23);
            button10.Text = "Make as Defaults";
            button10.Click += button10_Click;
            Controls.Add(button10);

            button5.Location = new System.Drawing.Point(22, 295);
            button5.Size = new System.Drawing.Size(72, 23);
            button5.Text = "Ok";
            button5.Click += button5_Click;
            Controls.Add(button5);

            button4.Location = new System.Drawing.Point(118, 295);
            button4.Size = new System.Drawing.Size(72, 23);
            button4.Text = "Cancel";
            button4.Click += (_, __) => Close();
            Controls.Add(button4);
        }

        private void PileFoundationPropertiesForm_Load(object sender, EventArgs e)
        {
            if (Myglobals.TheLanguage == 1)
            {
                Text = "خصائص الأساس الوتدي";
                button5.Text = "إدخال"; button4.Text = "إلغاء";
                button7.Text = "إضافة خاصية جديدة"; button8.Text = "إضافة نسخة من الخاصية";
                button2.Text = "تعديل/إظهار الخاصية"; button3.Text = "حذف الخاصية"; button10.Text = "حفظ كإفتراضي";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                Text = "Свойства свайного фундамента";
                button5.Text = "Войти"; button4.Text = "Отмена";
                button7.Text = "добавить новое свойство"; button8.Text = "Добавить копию";
                button2.Text = "Изменить/Показать Свойство"; button3.Text = "Удалить свойства";
                button10.Text = "Сделать умолчанию";
            }
            // During analysis only Modify/Show and Cancel stay active. The data dialog can still
            // change Drafts, but with Ok disabled nothing is committed.
            if (Myglobals.IfAnalysis == 1)
            {
                button5.Enabled = false; button7.Enabled = false; button8.Enabled = false;
                button3.Enabled = false; button10.Enabled = false;
            }

            // Makes sure a definition exists before the snapshot; the first selection is the
            // store's definition to place, raised to at least 1.
            PileFoundationStoreAccess.EnsureDefaultDefinition();
            Drafts = PileFoundationStoreAccess.SnapshotDefinitions();
            PileFoundation.Numberd = Drafts.Count - 1;
            ReloadList(Math.Max(1, PileFoundation.SelectedToDraw));
        }

        /// <summary>
        /// Rebuilds the list from Drafts and sets Numberd to the row count and Selected to the
        /// chosen row. The requested one-based row is clamped: with 3 rows, 5 selects row 3 and 0
        /// selects row 1. An empty list leaves Selected unchanged.
        /// </summary>
        public void ReloadList(int selectOneBased)
        {
            listBox1.Items.Clear();
            for (int i = 1; i < Drafts.Count; i++)
            {
                if (Drafts[i] == null) continue;
                // A draft with no name is shown as PF followed by its slot number.
                listBox1.Items.Add(Drafts[i].Name ?? ("PF" + i.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }
            PileFoundation.Numberd = listBox1.Items.Count;
            if (listBox1.Items.Count == 0) return;
            int idx = selectOneBased - 1;
            if (idx < 0) idx = 0;
            if (idx >= listBox1.Items.Count) idx = listBox1.Items.Count - 1;
            listBox1.SetSelected(idx, true);
            PileFoundation.Selected = idx + 1;
        }

        private void button7_Click(object sender, EventArgs e)
        {
            Myglobals.EditOrNew = 1;
            // Selected 0 marks no source row; the dialog builds a fresh item named from Numberd.
            PileFoundation.Selected = 0;
            using (PileFoundationPropertiesDataForm form = new PileFoundationPropertiesDataForm())
            {
                form.ShowDialog(this);
            }
        }

        private void button8_Click(object sender, EventArgs e)
        {
            if (listBox1.Items.Count < 1) return;
            // With no row selected, SelectedIndex is -1, so the row becomes 0 and the dialog shows
            // a default PF1 item instead of a copy.
            int oneBased = listBox1.SelectedIndex + 1;
            PileFoundation.Selected = oneBased;
            Myglobals.EditOrNew = 3;
            using (PileFoundationPropertiesDataForm form = new PileFoundationPropertiesDataForm())
            {
                form.ShowDialog(this);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            if (listBox1.Items.Count < 1) return;
            // Same row rule as copy; with row 0 the dialog shows PF1, and its Ok stores nothing in
            // modify mode.
            int oneBased = listBox1.SelectedIndex + 1;
            PileFoundation.Selected = oneBased;
            Myglobals.EditOrNew = 2;
            using (PileFoundationPropertiesDataForm form = new PileFoundationPropertiesDataForm())
            {
                form.ShowDialog(this);
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // Refuses to delete when one row or fewer is listed (Numberd is the count set by
            // ReloadList) or when nothing is selected.
            if (PileFoundation.Numberd <= 1 || listBox1.SelectedIndex < 0) return;
            int oneBased = listBox1.SelectedIndex + 1;
            Drafts.RemoveAt(oneBased);
            PileFoundation.Numberd = Drafts.Count - 1;
            // Keeps the selection at the same position, or at the new last row: deleting row 3 of
            // 3 leaves Drafts.Count 3 and Numberd 2, and row 2 is selected.
            int keep = Math.Min(oneBased, PileFoundation.Numberd);
            if (keep < 1) keep = 1;
            ReloadList(keep);
        }

        private void button5_Click(object sender, EventArgs e)
        {
            // The selected row, held at 1 or more, is passed to the store with the drafts.
            int oneBased = listBox1.SelectedIndex + 1;
            if (oneBased < 1) oneBased = 1;
            PileFoundationStoreAccess.CommitDefinitions(Drafts, oneBased);
            bool relocated = false;
            try
            {
                // A failure here is swallowed so the commit still finishes; only a true result
                // triggers the redraw below.
                relocated = PileFoundationPlacement.SyncPlacedFromCatalog();
            }
            catch { }
            Myglobals.TheFileIsChanged = 1;
            try
            {
                // Rebuilds the main window's temporary files, and refreshes its pile property grid
                // when PropertyGridchoice is 28.
                MainForm m = MainForm.TryGetMainForm();
                if (m != null && !m.IsDisposed)
                {
                    m.MakeTempFiles(false);
                    if (Myglobals.PropertyGridchoice == 28) m.RefreshPilePropertyGrid();
                }
                if (relocated)
                {
                    // Redraws the 2D, 3D and elevation views and the open render windows; errors
                    // are ignored so the window still closes.
                    try { DROWcls draw = new DROWcls(); draw.Render2d(); draw.Render3d(); draw.Renderelev(); } catch { }
                    try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
                }
            }
            catch { }
            Close();
        }

        private void button10_Click(object sender, EventArgs e)
        {
            try
            {
                // Creates the Property Libraries folder under the application data folder if
                // needed, then overwrites MyPileFoundations there. Drafts and the store are not
                // changed.
                string folder = System.IO.Path.Combine(Myglobals.theApplicationData, "Property Libraries");
                System.IO.Directory.CreateDirectory(folder);
                string path = System.IO.Path.Combine(folder, "MyPileFoundations");
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path))
                {
                    // File layout: the row count, then 23 lines for each non-null draft in this
                    // fixed order, with Fy before Fc. Any reader must follow the same order.
                    sw.WriteLine(PileFoundation.Numberd.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    for (int i = 1; i < Drafts.Count; i++)
                    {
                        StructuralPileFoundation p = Drafts[i];
                        if (p == null) continue;
                        sw.WriteLine(p.Name ?? "");
                        sw.WriteLine(p.Layout.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        sw.WriteLine(p.PileShape.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        sw.WriteLine(Inv(p.PileSize));
                        sw.WriteLine(Inv(p.PileLength));
                        sw.WriteLine(Inv(p.CapLength));
                        sw.WriteLine(Inv(p.CapWidth));
                        sw.WriteLine(Inv(p.CapThickness));
                        sw.WriteLine(p.CapMaterialIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        sw.WriteLine(Inv(p.EdgeDistance));
                        sw.WriteLine(p.Nx.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        sw.WriteLine(p.Ny.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        sw.WriteLine(Inv(p.Sx));
                        sw.WriteLine(Inv(p.Sy));
                        sw.WriteLine(Inv(p.AngleDeg));
                        sw.WriteLine(Inv(p.Qp));
                        sw.WriteLine(Inv(p.Fs));
                        sw.WriteLine(Inv(p.FrictionLength));
                        sw.WriteLine(Inv(p.SteelRatio));
                        sw.WriteLine(Inv(p.Fy));
                        sw.WriteLine(Inv(p.Fc));
                        sw.WriteLine(Inv(p.Cover));
                        sw.WriteLine(Inv(p.BarDiameterMm));
                    }
                }
            }
            catch
            {
                // Any write error is reported here and the window stays open.
                UiLang.ShowError();
            }
        }

        /// <summary>
        /// Round-trip invariant text, so values read back exactly in any culture, unlike the
        /// three-decimal, culture-formatted text in the data dialog.
        /// </summary>
        private static string Inv(double value)
        {
            return value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
