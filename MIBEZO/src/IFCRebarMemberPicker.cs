/*
 * Shows a modal checklist of project columns or beams and returns the 1-based indices of the
 * members the user checks for reinforcement export. PromptColumns and PromptBeams only pick the
 * member kind and the captions, then hand off to Prompt. Prompt reads each member through
 * JaezAamoodStoreAccess, works out whether it carries bars and whether its frame is selected, and
 * builds the list from that. A caller's preselection, when given, decides which rows start
 * checked; otherwise rows with bars or a selected frame start checked. Prompt returns null on
 * cancel or when nothing can be listed, and otherwise a list that may be empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Picks which columns / beams to export reinforcement for.
    /// Without a preselection, members with reinforcement data or a selected frame are checked by default.
    /// </summary>
    public static class IFCRebarMemberPicker
    {
        /// <summary>
        /// List entry that keeps the model index next to the shown text. Members that fail to load
        /// are skipped, so a row's position in the list no longer matches the member index. HasBars
        /// drives the With bars button.
        /// </summary>
        private sealed class Item
        {
            public int Index;
            public string Display;
            public bool HasBars;
            public override string ToString() { return Display; }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or no columns can be listed; otherwise returns
        /// the checked column indices in ascending order.
        /// </summary>
        public static List<int> PromptColumns(IWin32Window owner, ICollection<int> preselected)
        {
            return Prompt(owner, true, preselected,
                UiLang.T("Select columns for rebar export", "تحديد الأعمدة لتصدير التسليح", "Выбор колонн для экспорта арматуры"),
                UiLang.T("Check columns whose reinforcement should be exported:", "حدّد الأعمدة التي يُصدَّر تسليحها:",
                    "Отметьте колонны для экспорта арматуры:"));
        }

        public static List<int> PromptBeams(IWin32Window owner, ICollection<int> preselected)
        {
            return Prompt(owner, false, preselected,
                UiLang.T("Select beams for rebar export", "تحديد الجوائز لتصدير التسليح", "Выбор балок для экспорта арматуры"),
                UiLang.T("Check beams whose reinforcement should be exported:", "حدّد الجوائز التي يُصدَّر تسليحها:",
                    "Отметьте балки для экспорта арматуры:"));
        }

        private static List<int> Prompt(
            IWin32Window owner,
            bool isColumn,
            ICollection<int> preselected,
            string title,
            string hint)
        {
            // An open MainForm is required, and the loop stops at the first one found. With none
            // open, the method reports an error and returns null, the same as when the member
            // count is below 1.
            MainForm main = null;
            foreach (Form f in Application.OpenForms)
            {
                main = f as MainForm;
                if (main != null) break;
            }

            int n = isColumn ? Aamood.Number : Jaez.Number;
            if (main == null || n < 1)
            {
                if (isColumn)
                    UiLang.MsgError("No project columns found.", "لا توجد أعمدة في المشروع.", "Колонны проекта не найдены.");
                else
                    UiLang.MsgError("No project beams found.", "لا توجد جوائز في المشروع.", "Балки проекта не найдены.");
                return null;
            }

            // A non-null preselection, even an empty one, replaces the default checks entirely;
            // with an empty set every row starts unchecked.
            HashSet<int> preset = preselected != null ? new HashSet<int>(preselected) : null;

            using (Form dlg = new Form())
            {
                dlg.Text = title;
                dlg.FormBorderStyle = FormBorderStyle.Sizable;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = false;
                dlg.ShowInTaskbar = false;
                dlg.MinimumSize = new Size(420, 360);
                dlg.ClientSize = new Size(480, 420);
                // The dialog is laid out right to left when TheLanguage is 1.
                dlg.RightToLeft = Myglobals.TheLanguage == 1 ? RightToLeft.Yes : RightToLeft.No;

                var lbl = new Label
                {
                    Dock = DockStyle.Top,
                    Height = 28,
                    Padding = new Padding(8, 6, 8, 0),
                    Text = hint,
                };

                var list = new CheckedListBox
                {
                    Dock = DockStyle.Fill,
                    CheckOnClick = true,
                    IntegralHeight = false,
                    Font = new Font("Segoe UI", 9f),
                };

                // Model indices run from 1 to n inclusive. Any index that TryGetAamood or
                // TryGetJaez cannot resolve, or that yields null, is left out of the list.
                for (int i = 1; i <= n; i++)
                {
                    string name;
                    bool hasBars;
                    bool frameSel;
                    if (isColumn)
                    {
                        AamoodElements aa;
                        if (!MIBEZO.Core.Model.JaezAamoodStoreAccess.TryGetAamood(i, out aa) || aa == null) continue;
                        // A blank name falls back to the kind plus the index; for example, column
                        // 3 with no name shows as Col 3.
                        name = string.IsNullOrWhiteSpace(aa.Name) ? "Col " + i : aa.Name.Trim();
                        // A member counts as having bars when either its bar count or its stirrup
                        // count is positive.
                        hasBars = aa.ReinforcementBarNumberD > 0 || aa.stirrupsNumber > 0;
                        // The frame id comes from SpanBeams[1, 1]. A null array or an id of 0 or
                        // less means no frame, so GetFrameSelected is only queried for positive
                        // ids, and only a return of 1 counts as selected.
                        int bid = aa.SpanBeams != null ? aa.SpanBeams[1, 1] : 0;
                        frameSel = bid > 0 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(bid) == 1;
                    }
                    else
                    {
                        JaezElements jj;
                        if (!MIBEZO.Core.Model.JaezAamoodStoreAccess.TryGetJaez(i, out jj) || jj == null) continue;
                        name = string.IsNullOrWhiteSpace(jj.Name) ? "Beam " + i : jj.Name.Trim();
                        hasBars = jj.ReinforcementBarNumberD > 0 || jj.stirrupsNumber > 0;
                        int jid = jj.SpanBeams != null ? jj.SpanBeams[1, 1] : 0;
                        frameSel = jid > 0 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(jid) == 1;
                    }

                    // Members without bars get a suffix mark after the name, so a row reads like 3
                    // — Col 3 followed by the mark.
                    string mark = hasBars ? "" : UiLang.T(" (no bars)", " (بدون تسليح)", " (без арматуры)");
                    Item it = new Item
                    {
                        Index = i,
                        Display = i + " — " + name + mark,
                        HasBars = hasBars,
                    };
                    int idx = list.Items.Add(it);
                    // Example: with preselected {2, 5} and n = 5, where member 3 fails to load,
                    // rows 1, 2, 4 and 5 appear. Only 2 and 5 start checked, whatever their bars
                    // or frame state.
                    bool check;
                    if (preset != null)
                        check = preset.Contains(i);
                    else
                        check = hasBars || frameSel;
                    if (check) list.SetItemChecked(idx, true);
                }

                var bottom = new Panel { Dock = DockStyle.Bottom, Height = 78 };
                var btnAll = new Button { Text = UiLang.T("Select all", "تحديد الكل", "Выбрать все"), Width = 100, Location = new Point(12, 10) };
                var btnNone = new Button { Text = UiLang.T("Clear", "إلغاء التحديد", "Снять"), Width = 100, Location = new Point(118, 10) };
                var btnWithBars = new Button { Text = UiLang.T("With bars", "ذات تسليح", "С арматурой"), Width = 100, Location = new Point(224, 10) };

                // bottom.Width here is the panel's width before docking, so this start position is
                // provisional; the Resize handler below sets the real one.
                var btnOk = new Button
                {
                    Text = UiLang.Ok,
                    DialogResult = DialogResult.OK,
                    Width = 88,
                    Location = new Point(bottom.Width - 200, 42),
                    Anchor = AnchorStyles.Top | AnchorStyles.Right,
                };
                var btnCancel = new Button
                {
                    Text = UiLang.Cancel,
                    DialogResult = DialogResult.Cancel,
                    Width = 88,
                    Location = new Point(bottom.Width - 100, 42),
                    Anchor = AnchorStyles.Top | AnchorStyles.Right,
                };

                // Keeps OK and Cancel 200 and 100 pixels from the panel's right edge whenever
                // docking or the user resizes the dialog.
                bottom.Resize += delegate
                {
                    btnOk.Left = bottom.ClientSize.Width - 200;
                    btnCancel.Left = bottom.ClientSize.Width - 100;
                };

                btnAll.Click += delegate
                {
                    for (int i = 0; i < list.Items.Count; i++)
                        list.SetItemChecked(i, true);
                };
                btnNone.Click += delegate
                {
                    for (int i = 0; i < list.Items.Count; i++)
                        list.SetItemChecked(i, false);
                };
                // Checks exactly the rows with bars and unchecks all others, overriding any
                // frame-based or preselected checks.
                btnWithBars.Click += delegate
                {
                    for (int i = 0; i < list.Items.Count; i++)
                    {
                        Item it = list.Items[i] as Item;
                        list.SetItemChecked(i, it != null && it.HasBars);
                    }
                };

                bottom.Controls.AddRange(new Control[] { btnAll, btnNone, btnWithBars, btnOk, btnCancel });
                // Docking is laid out from the last-added control backward, so the label takes the
                // top, the panel the bottom, and the list, added first, fills what remains.
                // Changing this order changes the layout.
                dlg.Controls.Add(list);
                dlg.Controls.Add(bottom);
                dlg.Controls.Add(lbl);

                dlg.AcceptButton = btnOk;
                dlg.CancelButton = btnCancel;

                // Any result other than OK, including closing the window, returns null, so callers
                // can tell a cancel apart from an empty selection.
                if (dlg.ShowDialog(owner) != DialogResult.OK)
                    return null;

                // Walks rows in order, which follows ascending model index, and maps each checked
                // row back through Item.Index.
                var picked = new List<int>();
                for (int i = 0; i < list.Items.Count; i++)
                {
                    if (!list.GetItemChecked(i)) continue;
                    Item it = list.Items[i] as Item;
                    if (it != null) picked.Add(it.Index);
                }

                return picked;
            }
        }
    }
}
