/*
 * Lets the user tick which project beams to export to AutoCAD, and returns their beam numbers. The
 * beams are read from the first open MainForm. Each beam with longitudinal bars or stirrups starts
 * checked, and the others are marked as having no bars. The modal dialog is built entirely in
 * code. The method returns null if there are no beams or the dialog is cancelled. Otherwise it
 * returns the checked beam indices in list order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    public static class BeamAutocadBeamPicker
    {
        public static List<int> Prompt(IWin32Window owner)
        {
            // Takes the first open MainForm, whose JaezElement array holds the beams; Jaez.Number
            // gives how many slots to scan.
            MainForm mf = null;
            foreach (Form f in Application.OpenForms)
            {
                mf = f as MainForm;
                if (mf != null) break;
            }
            // After showing the error it returns the same null as a cancelled dialog, so callers
            // cannot tell the two apart.
            if (mf == null || Jaez.Number < 1)
            {
                UiLang.MsgError("No project beams found.", "لا توجد جوائز في المشروع.", "Балки проекта не найдены.");
                return null;
            }

            using (var dlg = new Form())
            {
                dlg.Text = UiLang.T("Select beams to export", "تحديد الجوائز للتصدير", "Выбор балок для экспорта");
                dlg.FormBorderStyle = FormBorderStyle.Sizable;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = false;
                dlg.ShowInTaskbar = false;
                dlg.MinimumSize = new Size(420, 360);
                dlg.ClientSize = new Size(480, 420);
                dlg.RightToLeft = Myglobals.TheLanguage == 1 ? RightToLeft.Yes : RightToLeft.No;

                var lbl = new Label
                {
                    Dock = DockStyle.Top,
                    Height = 28,
                    Padding = new Padding(8, 6, 8, 0),
                    Text = UiLang.T(
                        "Check the beams to include in the AutoCAD export:",
                        "حدّد الجوائز المطلوب تصديرها إلى أوتوكاد:",
                        "Отметьте балки для экспорта в AutoCAD:")
                };

                var list = new CheckedListBox
                {
                    Dock = DockStyle.Fill,
                    CheckOnClick = true,
                    IntegralHeight = false,
                    Font = new Font("Segoe UI", 9f)
                };

                // Beam slots are 1-based and run up to Jaez.Number inclusive; null slots are
                // skipped, so the listed indices can have gaps.
                for (int i = 1; i <= Jaez.Number; i++)
                {
                    var je = mf.JaezElement[i];
                    if (je == null) continue;
                    // Example: beam 3 named "Roof", story "L2", no bars shows "3 — Roof  [L2] (no
                    // bars)"; a story of "?" or empty is omitted.
                    string story = string.IsNullOrWhiteSpace(je.Name) ? "Jaez " + i.ToString() : je.Name.Trim();
                    string sn = ProjectBarScheduleBuilder.TryResolveStoryName(je);
                    // A beam counts as reinforced if it has any longitudinal bar or any stirrup;
                    // only those start checked.
                    bool hasBars = je.ReinforcementBarNumber > 0 || je.stirrupsNumber > 0;
                    string suffix = hasBars ? "" :
                        UiLang.T(" (no bars)", " (بدون تسليح)", " (без арматуры)");
                    var item = new BeamItem
                    {
                        Index = i,
                        Display = i.ToString() + " — " + story +
                            (string.IsNullOrEmpty(sn) || sn == "?" ? "" : "  [" + sn + "]") + suffix
                    };
                    int idx = list.Items.Add(item);
                    if (hasBars)
                        list.SetItemChecked(idx, true);
                }

                var bottom = new Panel { Dock = DockStyle.Bottom, Height = 78 };
                var btnAll = new Button
                {
                    Text = UiLang.T("Select all", "تحديد الكل", "Выбрать все"),
                    Width = 100,
                    Location = new Point(12, 10)
                };
                var btnNone = new Button
                {
                    Text = UiLang.T("Clear", "إلغاء التحديد", "Снять"),
                    Width = 100,
                    Location = new Point(118, 10)
                };
                // The OK and Cancel positions here use the panel's width before docking sizes it,
                // so the Resize handler below puts them right.
                var btnOk = new Button
                {
                    Text = UiLang.Ok,
                    DialogResult = DialogResult.OK,
                    Width = 88,
                    Location = new Point(bottom.Width - 200, 42),
                    Anchor = AnchorStyles.Top | AnchorStyles.Right
                };
                var btnCancel = new Button
                {
                    Text = UiLang.Cancel,
                    DialogResult = DialogResult.Cancel,
                    Width = 88,
                    Location = new Point(bottom.Width - 100, 42),
                    Anchor = AnchorStyles.Top | AnchorStyles.Right
                };
                // Keeps OK and Cancel 200 and 100 pixels from the panel's right edge whenever the
                // docked panel changes width.
                bottom.Resize += (s, e) =>
                {
                    btnOk.Left = bottom.ClientSize.Width - 200;
                    btnCancel.Left = bottom.ClientSize.Width - 100;
                };
                btnAll.Click += (s, e) =>
                {
                    for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, true);
                };
                btnNone.Click += (s, e) =>
                {
                    for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, false);
                };
                bottom.Controls.AddRange(new Control[] { btnAll, btnNone, btnOk, btnCancel });

                // The Fill list is added before the Top label and Bottom panel so those two dock
                // first and the list takes only the space left between them.
                dlg.Controls.Add(list);
                dlg.Controls.Add(bottom);
                dlg.Controls.Add(lbl);
                dlg.AcceptButton = btnOk;
                dlg.CancelButton = btnCancel;

                // Closing the window or pressing Cancel/Escape yields null; item checks are only
                // read after OK.
                if (dlg.ShowDialog(owner) != DialogResult.OK)
                    return null;

                // Pressing OK with nothing checked returns an empty list, not null.
                var result = new List<int>();
                for (int i = 0; i < list.Items.Count; i++)
                {
                    if (!list.GetItemChecked(i)) continue;
                    var item = list.Items[i] as BeamItem;
                    if (item != null)
                        result.Add(item.Index);
                }
                return result;
            }
        }

        /// <summary>
        /// CheckedListBox shows each item through ToString, so Display is the visible text while
        /// Index carries the beam number back out.
        /// </summary>
        private sealed class BeamItem
        {
            public int Index;
            public string Display;
            public override string ToString() { return Display; }
        }
    }
}
