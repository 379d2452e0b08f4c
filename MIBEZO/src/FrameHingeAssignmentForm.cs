/*
 * Edits the soft-hinge list of the selected frames in a working copy and writes it back to the
 * model. On load, the hinges of the first selected frame are copied into _draft, and each grid row
 * i always shows _draft[i]. The button and cell-edit handlers change _draft by row index.
 * _autoTemplate holds the current auto-hinge settings: new rows use it, the auto summary labels
 * show it, and selecting a row or closing an auto-data dialog updates it. Nothing reaches the
 * model until Apply or OK, which copy _draft to every selected frame and store the template as the
 * PushOver defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Frame Assignment - Hinges (ETABS-style). Phase-1 UI for manual soft-hinge assignment.
    /// </summary>
    public partial class FrameHingeAssignmentForm : Form
    {
        /// <summary>
        /// Working copy of the hinge list. Its order must match the grid rows, because every
        /// handler maps a grid row index straight to this list.
        /// </summary>
        private readonly List<StructuralFrameHingeAssignment> _draft = new List<StructuralFrameHingeAssignment>();
        /// <summary>
        /// Auto-hinge settings used for newly built entries and for the summary labels. Several
        /// handlers change its fields in place, and the auto-data dialog replaces it.
        /// </summary>
        private StructuralFrameHingeAssignment _autoTemplate;

        public FrameHingeAssignmentForm()
        {
            InitializeComponent();
            AssignDialogMemory.Attach(this);
            // Starts with the PushOver defaults and Dof 1, which the summary shows as M3 because
            // any Dof other than 0 reads as M3.
            _autoTemplate = new StructuralFrameHingeAssignment
            {
                RelativeDistance = 0.0,
                Dof = 1,
                AutoTable = PushOver.DefaultAutoHingeTable,
                DropAfterE = PushOver.DefaultDropAfterE,
                PropertyName = "Auto M3"
            };
        }

        /// <summary>
        /// Resolved on each access. It may be null, so ApplyToSelection checks the cast result
        /// before refreshing the main window.
        /// </summary>
        private Form Main => MainForm.TryGetMainForm();

        private void FrameHingeAssignmentForm_Load(object sender, EventArgs e)
        {
            // Language settings 1 and 2 replace the designer captions; any other value keeps them.
            if (Myglobals.TheLanguage == 1)
            {
                this.Text = "إسناد هينج الإطار";
                groupBoxAssignment.Text = "بيانات إسناد هينج الإطار";
                groupBoxAuto.Text = "بيانات Auto Hinge";
                colProperty.HeaderText = "خاصية الهينج";
                colDistance.HeaderText = "مسافة نسبية";
                buttonAdd.Text = "إضافة";
                buttonModify.Text = "تعديل";
                buttonDelete.Text = "حذف";
                buttonAssignEnds.Text = "إسناد Auto M3 للطرفين";
                buttonAutoData.Text = "تعديل/عرض بيانات Auto...";
                buttonOk.Text = "موافق";
                buttonCancel.Text = "إلغاء";
                buttonApply.Text = "تطبيق";
                labelHint.Text = "المرحلة 1: هينج Auto M3 عند الطرفين (0 و 1). عطّل التليين التلقائي في خيارات PushOver لاستخدام الإسناد فقط.";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                this.Text = "Назначение шарниров рамы";
                groupBoxAssignment.Text = "Данные назначения шарниров";
                groupBoxAuto.Text = "Данные Auto Hinge";
                colProperty.HeaderText = "Свойство";
                colDistance.HeaderText = "Относ. расстояние";
                buttonAdd.Text = "Добавить";
                buttonModify.Text = "Изменить";
                buttonDelete.Text = "Удалить";
                buttonAssignEnds.Text = "Назначить Auto M3 на концы";
                buttonAutoData.Text = "Изменить/показать Auto...";
                buttonOk.Text = "ОК";
                buttonCancel.Text = "Отмена";
                buttonApply.Text = "Применить";
            }

            // The order matters. The draft and template must be loaded before the grid and summary
            // are drawn from them.
            LoadDraftFromSelection();
            RefreshGrid();
            RefreshAutoSummary();
            gridHinges.CellEndEdit += gridHinges_CellEndEdit;

            // When the property catalog has entries, the hint text changes to point to picking a
            // defined property through Modify.
            if (FrameHingePropertyCatalog.Number > 0)
                labelHint.Text = Myglobals.TheLanguage == 1
                    ? "يمكن اختيار خاصية معرفة من Define → Frame Hinge Properties، وتعديل المسافة النسبية في الجدول."
                    : "Pick a defined property via Modify (catalog), and edit Relative Distance in the grid.";

            // While Myglobals.IfAnalysis is 1, every editing and saving button is turned off.
            // Cancel and the auto-data viewer stay usable.
            if (Myglobals.IfAnalysis == 1)
            {
                buttonOk.Enabled = false;
                buttonApply.Enabled = false;
                buttonAdd.Enabled = false;
                buttonModify.Enabled = false;
                buttonDelete.Enabled = false;
                buttonAssignEnds.Enabled = false;
            }
        }

        /// <summary>
        /// Copies the hinges of the first selected frame only; the break below stops the scan after
        /// that frame. Frames are numbered from 1 and hinges from 0. The template fields take the
        /// values of the last non-null hinge copied. If no frame is selected, the draft stays empty
        /// and the template is unchanged.
        /// </summary>
        private void LoadDraftFromSelection()
        {
            _draft.Clear();
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1) continue;
                int n = StructuralModelAnalysisBridge.GetFrameHingeCount(i);
                for (int j = 0; j < n; j++)
                {
                    var h = StructuralModelAnalysisBridge.GetFrameHinge(i, j);
                    if (h == null) continue;
                    _draft.Add(new StructuralFrameHingeAssignment
                    {
                        RelativeDistance = h.RelativeDistance,
                        Dof = h.Dof,
                        AutoTable = h.AutoTable,
                        DropAfterE = h.DropAfterE,
                        PropertyName = h.PropertyName
                    });
                    _autoTemplate.AutoTable = h.AutoTable;
                    _autoTemplate.DropAfterE = h.DropAfterE;
                    _autoTemplate.Dof = h.Dof;
                }
                break;
            }
        }

        /// <summary>
        /// Rebuilds every row from _draft. A null name shows as "Auto M3", and the distance uses
        /// the format 0.###, so 0.33333 shows as 0.333.
        /// </summary>
        private void RefreshGrid()
        {
            gridHinges.Rows.Clear();
            for (int i = 0; i < _draft.Count; i++)
            {
                var h = _draft[i];
                gridHinges.Rows.Add(
                    h.PropertyName ?? "Auto M3",
                    h.RelativeDistance.ToString("0.###"));
            }
        }

        /// <summary>
        /// Maps the template codes to text. AutoTable 0 gives the beam flexure table and any other
        /// value gives the column tables. Dof 0 gives M2, otherwise M3. A nonzero DropAfterE means
        /// the load drops after point E.
        /// </summary>
        private void RefreshAutoSummary()
        {
            string m2m3 = _autoTemplate.AutoTable == 0 ? "Table 10-7 (Concrete Beams - Flexure)" : "Tables 10-8/10-9 (Concrete Columns)";
            string dofText = _autoTemplate.Dof == 0 ? "M2" : "M3";
            string drop = _autoTemplate.DropAfterE != 0 ? "Drops Load After Point E" : "Extrapolated After Point E";
            labelAutoType.Text = "Type: From Tables in ASCE 41-17";
            labelAutoTable.Text = "Table: " + m2m3;
            labelAutoDof.Text = "DOF: " + dofText;
            labelAutoDrop.Text = "Capacity: " + drop;
        }

        /// <summary>
        /// Replaces the whole draft with two hinges, at relative distances 0 and 1, both built from
        /// the current template.
        /// </summary>
        private void buttonAssignEnds_Click(object sender, EventArgs e)
        {
            _draft.Clear();
            _draft.Add(new StructuralFrameHingeAssignment
            {
                RelativeDistance = 0.0,
                Dof = _autoTemplate.Dof,
                AutoTable = _autoTemplate.AutoTable,
                DropAfterE = _autoTemplate.DropAfterE,
                PropertyName = _autoTemplate.Dof == 0 ? "Auto M2" : "Auto M3"
            });
            _draft.Add(new StructuralFrameHingeAssignment
            {
                RelativeDistance = 1.0,
                Dof = _autoTemplate.Dof,
                AutoTable = _autoTemplate.AutoTable,
                DropAfterE = _autoTemplate.DropAfterE,
                PropertyName = _autoTemplate.Dof == 0 ? "Auto M2" : "Auto M3"
            });
            RefreshGrid();
        }

        /// <summary>
        /// Picks the position from the current count: an empty draft gets 0, one entry gets 1, and
        /// two or more get 0.5.
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            double rd = 0.0;
            if (_draft.Count == 1) rd = 1.0;
            else if (_draft.Count >= 2) rd = 0.5;
            _draft.Add(new StructuralFrameHingeAssignment
            {
                RelativeDistance = rd,
                Dof = _autoTemplate.Dof,
                AutoTable = _autoTemplate.AutoTable,
                DropAfterE = _autoTemplate.DropAfterE,
                PropertyName = _autoTemplate.Dof == 0 ? "Auto M2" : "Auto M3"
            });
            RefreshGrid();
            // Moving the current cell to the new last row can raise SelectionChanged, which copies
            // that row's settings back into the template.
            if (gridHinges.Rows.Count > 0)
                gridHinges.CurrentCell = gridHinges.Rows[gridHinges.Rows.Count - 1].Cells[0];
        }

        private void buttonModify_Click(object sender, EventArgs e)
        {
            // Works on the row of the current cell. A missing cell or an index outside the draft
            // does nothing.
            int idx = gridHinges.CurrentCell != null ? gridHinges.CurrentCell.RowIndex : -1;
            if (idx < 0 || idx >= _draft.Count) return;

            // Prefer user-defined properties from FrameHingePropertyCatalog (like ETABS frame hinge properties).
            StructuralFrameHingeProperty pick;
            // If the catalog is empty, or the picker is cancelled, the auto-data dialog opens
            // instead.
            if (FrameHingePropertyCatalog.Number > 0 && TryPickDefinedProperty(out pick))
            {
                _draft[idx].PropertyName = pick.Name;
                // Moment hinges take their own M2/M3 code. Interacting, parametric and fiber
                // hinges are set to 1. Other behaviors keep the row's existing Dof. The picked
                // property does not change AutoTable.
                if (pick.IsMomentDof || pick.IsInteracting || pick.IsParametric || pick.IsFiber)
                {
                    int dof = pick.IsMomentDof ? pick.DofM2orM3 : 1;
                    _draft[idx].Dof = dof;
                    _autoTemplate.Dof = dof;
                }
                _draft[idx].DropAfterE = pick.DropAfterE;
                _autoTemplate.DropAfterE = pick.DropAfterE;
                RefreshGrid();
                RefreshAutoSummary();
            }
            else
            {
                // The dialog starts from the current template. Only OK replaces the template and
                // rewrites the selected row from it.
                using (AutoHingeAssignmentDataForm dlg = new AutoHingeAssignmentDataForm(_autoTemplate))
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                    _autoTemplate = dlg.Result;
                    _draft[idx].Dof = _autoTemplate.Dof;
                    _draft[idx].AutoTable = _autoTemplate.AutoTable;
                    _draft[idx].DropAfterE = _autoTemplate.DropAfterE;
                    _draft[idx].PropertyName = _autoTemplate.Dof == 0 ? "Auto M2" : "Auto M3";
                    RefreshGrid();
                    RefreshAutoSummary();
                }
            }
        }

        /// <summary>
        /// Shows a modal list of the catalog properties. It returns false when no non-null entries
        /// exist, when the user cancels, or when the chosen entry reads back as null. The first row
        /// is preselected, so OK always has a selection.
        /// </summary>
        private bool TryPickDefinedProperty(out StructuralFrameHingeProperty prop)
        {
            prop = null;
            using (Form f = new Form())
            {
                f.Text = Myglobals.TheLanguage == 1 ? "اختيار خاصية مفصل" : "Select Hinge Property";
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.StartPosition = FormStartPosition.CenterParent;
                f.ClientSize = new Size(320, 280);
                f.MaximizeBox = false;
                f.MinimizeBox = false;

                ListBox lb = new ListBox { Left = 12, Top = 12, Width = 296, Height = 200 };
                // The catalog is 1-based. Null entries are skipped in the list, and each list row
                // keeps the catalog index it came from so the chosen row maps back correctly.
                List<int> catalogIndices = new List<int>();
                for (int i = 1; i <= FrameHingePropertyCatalog.Number; i++)
                {
                    StructuralFrameHingeProperty r = FrameHingePropertyCatalog.Get(i);
                    if (r == null) continue;
                    lb.Items.Add(r.Name + "  (" + StructuralFrameHingeProperty.BehaviorName(r.Behavior) + ")");
                    catalogIndices.Add(i);
                }
                if (lb.Items.Count < 1) return false;
                lb.SelectedIndex = 0;

                Button ok = new Button { Text = "OK", Left = 140, Top = 230, Width = 80, DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", Left = 228, Top = 230, Width = 80, DialogResult = DialogResult.Cancel };
                f.Controls.Add(lb);
                f.Controls.Add(ok);
                f.Controls.Add(cancel);
                f.AcceptButton = ok;
                f.CancelButton = cancel;

                if (f.ShowDialog(this) != DialogResult.OK) return false;
                int sel = catalogIndices[lb.SelectedIndex];
                prop = FrameHingePropertyCatalog.Get(sel);
                return prop != null;
            }
        }

        /// <summary>
        /// Only the Relative Distance column, index 1, is handled.
        /// </summary>
        private void gridHinges_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _draft.Count) return;
            if (e.ColumnIndex != 1) return;
            string v = Convert.ToString(gridHinges.Rows[e.RowIndex].Cells[1].Value);
            double rd;
            // Tries the invariant culture first and then the current culture. If both fail, the
            // previous value is kept.
            if (!double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out rd))
                if (!double.TryParse(v, out rd))
                    rd = _draft[e.RowIndex].RelativeDistance;
            // Clamps the value to the range 0 to 1. For example, "1.5" becomes 1 and "-0.2"
            // becomes 0. The cell is then rewritten in the 0.### format.
            if (rd < 0) rd = 0;
            if (rd > 1) rd = 1;
            _draft[e.RowIndex].RelativeDistance = rd;
            gridHinges.Rows[e.RowIndex].Cells[1].Value = rd.ToString("0.###");
        }

        /// <summary>
        /// Removes the entry for the current row, then rebuilds the grid so row indices match the
        /// list again.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            int idx = gridHinges.CurrentCell != null ? gridHinges.CurrentCell.RowIndex : -1;
            if (idx < 0 || idx >= _draft.Count) return;
            _draft.RemoveAt(idx);
            RefreshGrid();
        }

        /// <summary>
        /// After OK in the dialog, the new template overwrites Dof, table, drop flag and name on
        /// every draft entry, including entries that came from catalog properties.
        /// </summary>
        private void buttonAutoData_Click(object sender, EventArgs e)
        {
            using (AutoHingeAssignmentDataForm dlg = new AutoHingeAssignmentDataForm(_autoTemplate))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                _autoTemplate = dlg.Result;
                for (int i = 0; i < _draft.Count; i++)
                {
                    _draft[i].Dof = _autoTemplate.Dof;
                    _draft[i].AutoTable = _autoTemplate.AutoTable;
                    _draft[i].DropAfterE = _autoTemplate.DropAfterE;
                    _draft[i].PropertyName = _autoTemplate.Dof == 0 ? "Auto M2" : "Auto M3";
                }
                RefreshGrid();
                RefreshAutoSummary();
            }
        }

        /// <summary>
        /// Keeps the template and summary in step with the selected row, so the next Add copies
        /// that row's settings. Index checks guard against events raised while the rows are being
        /// cleared or rebuilt.
        /// </summary>
        private void gridHinges_SelectionChanged(object sender, EventArgs e)
        {
            int idx = gridHinges.CurrentCell != null ? gridHinges.CurrentCell.RowIndex : -1;
            if (idx < 0 || idx >= _draft.Count) return;
            _autoTemplate.AutoTable = _draft[idx].AutoTable;
            _autoTemplate.DropAfterE = _draft[idx].DropAfterE;
            _autoTemplate.Dof = _draft[idx].Dof;
            RefreshAutoSummary();
        }

        /// <summary>
        /// Hands the same draft list to each selected frame and commits each frame in turn. n only
        /// records whether any frame was selected. With no selection, the method shows a message
        /// and returns false before changing any defaults.
        /// </summary>
        private bool ApplyToSelection()
        {
            int n = 0;
            for (int si = 1; si <= StructuralModelAnalysisBridge.GetFrameCount(); si++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(si) != 1) continue;
                n = 1;
                StructuralModelAnalysisBridge.SetFrameHinges(si, _draft);
                StructuralModelMutationService.CommitFrame(si);
            }
            if (n == 0)
            {
                MessageBox.Show(this, Myglobals.TheLanguage == 1 ? "حدد إطارات أولاً." : "Select frames first.", this.Text);
                return false;
            }

            // The template becomes the PushOver defaults, so later dialogs start from the last
            // applied settings.
            PushOver.DefaultAutoHingeTable = _autoTemplate.AutoTable;
            PushOver.DefaultDropAfterE = _autoTemplate.DropAfterE;
            Myglobals.TheFileIsChanged = 1;
            // The main-window refresh runs only when that window can be found.
            MainForm main = Main as MainForm;
            if (main != null)
            {
                main.MakeTempFiles(true);
                main.SellectStructur(0);
                main.FillSellectedList();
            }
            return true;
        }

        /// <summary>
        /// The dialog closes only if the write succeeded, so it stays open when no frames are
        /// selected.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (ApplyToSelection())
                Close();
        }

        /// <summary>
        /// Same write as OK, but the dialog stays open for further edits.
        /// </summary>
        private void buttonApply_Click(object sender, EventArgs e)
        {
            ApplyToSelection();
        }

        /// <summary>
        /// Closes without writing. Any draft changes not yet applied are lost.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
