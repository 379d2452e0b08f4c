/*
 * Lets the user pick a pile foundation definition and assign it to the currently selected pile
 * caps. Reload lists the store entries flagged as definitions and records each row's 1-based store
 * index in _storeIndices. DoAssign reads the chosen row through that mapping. Apply and OK are
 * disabled while an analysis runs or the structure is blocked. DoAssign checks the same condition
 * again. After a successful assignment, the form redraws, refreshes open render windows and
 * updates the main form.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public sealed class AssignPileFoundationPropertiesForm : Form
    {
        private readonly ListBox _list = new ListBox();
        private readonly Button _apply = new Button();
        private readonly Button _ok = new Button();
        private readonly Button _close = new Button();
        private readonly Button _defs = new Button();
        private readonly Label _caption = new Label();
        /// <summary>
        /// Parallel to _list.Items: entry r is the store index of the definition shown in row r.
        /// Reload clears and refills both together, so they never drift apart.
        /// </summary>
        private readonly System.Collections.Generic.List<int> _storeIndices = new System.Collections.Generic.List<int>();

        public AssignPileFoundationPropertiesForm()
        {
            Name = "AssignPileFoundationPropertiesForm";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(420, 320);
            Font = new System.Drawing.Font("Tahoma", 8.25f);
            // Centres on the working area of the screen that holds the form. Math.Max pins an
            // oversized form to the top-left corner: for an area width of 1000 and a form width of
            // 1200, (1000-1200)/2 = -100 becomes 0.
            Load += (_, __) =>
            {
                StartPosition = FormStartPosition.Manual;
                var wa = Screen.FromControl(this).WorkingArea;
                Location = new System.Drawing.Point(
                    wa.Left + Math.Max(0, (wa.Width - Width) / 2),
                    wa.Top + Math.Max(0, (wa.Height - Height) / 2));
            };

            _caption.SetBounds(16, 12, 380, 20);
            _list.SetBounds(16, 40, 280, 200);
            _defs.SetBounds(310, 40, 94, 28);
            _apply.SetBounds(310, 80, 94, 28);
            _ok.SetBounds(310, 180, 94, 28);
            _close.SetBounds(310, 216, 94, 28);
            _close.DialogResult = DialogResult.Cancel;
            CancelButton = _close;

            // DoAssign returns its close argument only on success, so Apply never closes the form.
            // OK closes only when the assignment worked.
            _apply.Click += (_, __) => DoAssign(false);
            _ok.Click += (_, __) => { if (DoAssign(true)) Close(); };
            // Reload runs right away after the call returns. For the modal dialog that is after it
            // closes; for the modeless form, the callback reloads again later.
            _defs.Click += (_, __) => { ShowOwnedProperties(); Reload(); };

            Controls.AddRange(new Control[] { _caption, _list, _defs, _apply, _ok, _close });
            ApplyLanguage();
            Reload();
            // Rechecked on each activation because analysis or blocking state can change while
            // another window has focus.
            Activated += (_, __) => SyncApplyEnabled();
            SyncApplyEnabled();
        }

        private void SyncApplyEnabled()
        {
            bool busy = Myglobals.IfAnalysis == 1 || Myglobals.StructureIsBlocked != 0;
            if (_apply != null) _apply.Enabled = !busy;
            if (_ok != null) _ok.Enabled = !busy;
        }

        private void ApplyLanguage()
        {
            Text = UiLang.T("Assign Pile Properties", "اسناد خصائص وتر", "Назначить свойства сваи");
            _caption.Text = UiLang.T("Pile foundation property", "خاصية الأساس الوتدي", "Свойство свайного фундамента");
            _defs.Text = UiLang.T("Modify...", "تعديل...", "Изменить...");
            _apply.Text = UiLang.T("Apply", "تطبيق", "Применить");
            _ok.Text = UiLang.Ok;
            _close.Text = UiLang.Close;
        }

        private void ShowOwnedProperties()
        {
            var main = MainForm.TryGetMainForm();
            if (main != null && !main.IsDisposed)
            {
                main.ShowOwnedModelessForm(
                    "PileFoundationPropertiesForm",
                    () => new PileFoundationPropertiesForm(),
                    () => Reload());
            }
            else
            {
                using (var dlg = new PileFoundationPropertiesForm())
                    dlg.ShowDialog(this);
            }
        }

        private void Reload()
        {
            // Runs before the store is read, so any definition it adds appears in the list.
            PileFoundationStoreAccess.EnsureDefaultDefinition();
            _list.Items.Clear();
            _storeIndices.Clear();
            var all = StructuralModelStore.Instance.Model.PileFoundations;
            int selectedRow = 0;
            // The store is indexed from 1 to Count, and non-definition entries are skipped, so
            // rows and store indices differ. For example, with entry 1 placed and entries 2 and 3
            // definitions, the list gets rows 0 and 1 and _storeIndices holds [2, 3].
            for (int i = 1; i <= all.Count; i++)
            {
                var pile = all[i];
                if (pile == null || !pile.IsDefinition)
                    continue;
                // Unnamed definitions show as "PF" plus their store index, for example "PF3".
                string name = string.IsNullOrWhiteSpace(pile.Name) ? "PF" + i : pile.Name;
                // Items.Count before the Add is the row this definition is about to take. Row 0 is
                // kept if no entry matches SelectedToDraw.
                if (i == PileFoundation.SelectedToDraw)
                    selectedRow = _list.Items.Count;
                _storeIndices.Add(i);
                _list.Items.Add(name);
            }
            if (_list.Items.Count > 0)
            {
                if (selectedRow < 0 || selectedRow >= _list.Items.Count)
                    selectedRow = 0;
                _list.SelectedIndex = selectedRow;
            }
        }

        private bool DoAssign(bool close)
        {
            if (Myglobals.IfAnalysis == 1 || Myglobals.StructureIsBlocked != 0)
                return false;

            int row = _list.SelectedIndex;
            if (row < 0 || row >= _storeIndices.Count)
                return false;

            int definitionIndex = _storeIndices[row];
            string reason;
            // Returns how many caps received the definition. Zero means nothing changed, and the
            // reason code picks the warning.
            int assigned = PileFoundationPlacement.AssignDefinitionToSelected(definitionIndex, out reason);
            if (assigned == 0)
            {
                if (reason == "none-selected")
                    UiLang.MsgWarn("Select one or more pile foundation caps first.",
                        "حدد أولاً قبعة أساس وتدي واحدة أو أكثر.",
                        "Сначала выберите один или несколько ростверков.");
                else if (reason == "bad-size")
                    UiLang.MsgWarn("The selected pile property has invalid sizes.",
                        "خاصية الوتد المحددة بأبعاد غير صالحة.",
                        "У выбранного свойства сваи недопустимые размеры.");
                else
                    UiLang.MsgWarn("Could not assign pile properties.",
                        "تعذر اسناد خصائص الوتد.",
                        "Не удалось назначить свойства сваи.");
                return false;
            }

            // Remembered so the next Reload preselects this definition.
            PileFoundation.SelectedToDraw = definitionIndex;

            // The assignment is already stored. Each refresh step swallows its own exceptions so
            // one failure does not skip the later steps or the return.
            try
            {
                var rp = new DROWcls();
                rp.Render2d();
                rp.Render3d();
                rp.Renderelev();
            }
            catch { }

            try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
            try
            {
                var main = MainForm.TryGetMainForm();
                if (main != null && !main.IsDisposed)
                {
                    main.MakeTempFiles(false);
                    // The pile property grid is refreshed only while PropertyGridchoice equals 28.
                    if (Myglobals.PropertyGridchoice == 28) main.RefreshPilePropertyGrid();
                }
            }
            catch { }

            return close;
        }
    }
}
