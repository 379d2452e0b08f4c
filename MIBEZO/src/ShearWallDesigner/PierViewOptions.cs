using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

// ============================================================
//  MODEL VIEW SELECTION
//   - Name Wall Piers: show each wall's name
//   - Select By Piers: clicking a shell selects the whole wall
// ============================================================
namespace MIBEZO.ShearWallDesigner
{
    public static class PierViewOptions
    {
        public static int SelectByPiers = 0;   // 1 = whole-pier selection
        public static int UniqueNamesShow = 0; // 1 = draw pier names

        public const int ViewPlan = 0;         // 2D views
        public const int ViewElev = 1;
        public const int View3d = 2;
        // pier name rectangles, one list per view
        public static readonly List<KeyValuePair<string, System.Drawing.Rectangle>>[] GdiLabelRects =
            new List<KeyValuePair<string,System.Drawing.Rectangle>>[] {
                new List<KeyValuePair<string,System.Drawing.Rectangle>>(),
                new List<KeyValuePair<string,System.Drawing.Rectangle>>(),
                new List<KeyValuePair<string,System.Drawing.Rectangle>>() };

        public static void Reset()
        {
            SelectByPiers = 0;
            UniqueNamesShow = 0;
            LabelRects.Clear();
            foreach (var v in GdiLabelRects) v.Clear();
            // An empty snapshot forces the next sync to re-snapshot before it compares anything.
            _snap = new bool[0];
        }

        public static string LabelAtGdi(int view, int x, int y)
        {
            if (UniqueNamesShow != 1 || view < 0 || view >= GdiLabelRects.Length) return null;
            var list = GdiLabelRects[view];
            // The list is scanned from the end so the label added last wins where rectangles
            // overlap.
            for (int i = list.Count - 1; i >= 0; i--)
                if (list[i].Value.Contains(x, y))
                    return list[i].Key;
            return null;
        }

        // snapshot selection per shell, so changes can be detected
        static bool[] _snap = new bool[0];

        public static void SnapshotSelection()
        {
            int n = Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            // Index 0 is unused because shells are numbered from 1, so the array holds n + 1
            // entries.
            if (_snap.Length != n + 1) _snap = new bool[n + 1];
            for (int i = 1; i <= n; i++)
                _snap[i] = Core.Model.StructuralModelAnalysisBridge.GetShellSelected(i) == 1;
        }

        // Sync model selection to pier selection.
        public static bool SyncSelectionToPiers(bool ctrl)
        {
            // The snapshot is still refreshed when pier mode is off, so switching it on later
            // compares against the current selection rather than a stale one.
            if (SelectByPiers != 1) { SnapshotSelection(); return false; }

            int n = Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            // A shell count that differs from the snapshot means the model changed, so the old
            // bits cannot be compared; this pass only re-snapshots and reports no change.
            if (_snap.Length != n + 1) { SnapshotSelection(); return false; }

            // what changed, grouped by pier
            //   bit 1 = a shell became selected, bit 2 = a shell was deselected
            Dictionary<string, int> changes = null;
            for (int i = 1; i <= n; i++)
            {
                bool now = Core.Model.StructuralModelAnalysisBridge.GetShellSelected(i) == 1;
                // Shells that were unselected and still are carry no change and no state, so they
                // are skipped; every other shell records its pier.
                if (now == _snap[i] && !now) continue;
                string label = PierOfShell(i);
                if (label.Length == 0) continue;
                if (changes == null)
                    changes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                int flags;
                changes.TryGetValue(label, out flags);
                if (now && !_snap[i]) flags |= 1;   // newly selected
                if (!now && _snap[i]) flags |= 2;   // just deselected
                if (now) flags |= 4;                // is selected now
                changes[label] = flags;
            }

            bool changed = false;
            if (changes != null) foreach (var kv in changes)
            {
                int f = kv.Value;
                int group;
                if ((f & 1) != 0)                  // something in the pier got selected
                {
                    group = 1;
                }
                else if ((f & 2) != 0)             // something was deselected
                {
                    // Ctrl deselects the pier; otherwise it stays selected while any shell is
                    group = (!ctrl && (f & 4) != 0) ? 1 : 0;
                }
                else if ((f & 4) != 0) group = 1;
                else continue;

                // Acting only when the pier is not already in the target state keeps the return
                // value false on a no-op, so callers can tell whether a redraw is needed.
                if (group == 1 ? !IsPierFullySelected(kv.Key)   // select the whole pier once
                              : AnyPierShellSelected(kv.Key))   // drop it once
                {
                    SetPierSelected(kv.Key, group, true);
                    changed = true;
                }
            }

            // The snapshot is taken after the pier changes above, so the next call sees the
            // widened selection as its baseline and does not treat it as new clicks.
            SnapshotSelection();
            return changed;
        }

        static bool AnyPierShellSelected(string label)
        {
            int n = Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= n; i++)
                if (Core.Model.StructuralModelAnalysisBridge.GetShellType(i) == 2
                    && SameLabel(Core.Model.PierLabelCatalog.Get(i), label)
                    && Core.Model.StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                    return true;
            return false;
        }

        public static bool SameLabel(string a, string b)
        { return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.OrdinalIgnoreCase); }

        // Pier label of a shell, or empty for non-wall shells
        public static string PierOfShell(int shellIndex)
        {
            if (shellIndex < 1) return string.Empty;
            if (Core.Model.StructuralModelAnalysisBridge.GetShellType(shellIndex) != 2) return string.Empty;
            return Core.Model.PierLabelCatalog.Get(shellIndex) ?? string.Empty;
        }

        // ---- pier name hit test for unique-name display + click ----
        public static readonly List<KeyValuePair<string, Rectangle>> LabelRects
            = new List<KeyValuePair<string, Rectangle>>();

        public static string LabelAt(int x, int y)
        {
            if (UniqueNamesShow != 1) return null;
            // Searched back to front so the label added last wins when rectangles overlap.
            for (int i = LabelRects.Count - 1; i >= 0; i--)
                if (LabelRects[i].Value.Contains(x, y))
                    return LabelRects[i].Key;
            return null;
        }

        // select (1) or deselect (0) every shell of a pier
        public static int SetPierSelected(string label, int value)
        { return SetPierSelected(label, value, false); }

        public static int SetPierSelected(string label, int value, bool lines)
        {
            if (string.IsNullOrEmpty(label)) return 0;
            int picked = 0;
            int n = Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= n; i++)
            {
                if (Core.Model.StructuralModelAnalysisBridge.GetShellType(i) != 2) continue;
                if (!SameLabel(Core.Model.PierLabelCatalog.Get(i), label)) continue;
                // Only shells whose visible flag is 0 are touched, so hidden wall panels keep
                // their selection state.
                if (Core.Model.StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                // the shell polygon and its corner lines are picked
                // independently, so select both together
                Core.Model.StructuralModelAnalysisBridge.SetShellSelected(i, value);
                if (lines)
                {
                    int pn = Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    for (int pt = 1; pt <= pn; pt++)
                        Core.Model.StructuralModelAnalysisBridge.SetShellSelectedLine(i, pt, value);
                }
                picked++;
            }
            return picked;
        }

        // true when every shell of the pier is selected
        public static bool IsPierFullySelected(string label)
        {
            if (string.IsNullOrEmpty(label)) return false;
            int n = Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            int found = 0;
            for (int i = 1; i <= n; i++)
            {
                if (Core.Model.StructuralModelAnalysisBridge.GetShellType(i) != 2) continue;
                if (!SameLabel(Core.Model.PierLabelCatalog.Get(i), label)) continue;
                if (Core.Model.StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                // Stops at the first unselected shell; a pier with no matching shells returns
                // false rather than counting as fully selected.
                if (Core.Model.StructuralModelAnalysisBridge.GetShellSelected(i) != 1) return false;
                found++;
            }
            return found > 0;
        }

        // click on a pier name: if the pier is already fully selected,
        // Ctrl deselects it, otherwise it gets selected.
        public static void SelectPier(string label, bool additive)
        {
            // Without the additive flag a click always selects, even when the pier is already
            // fully selected.
            int value = (additive && IsPierFullySelected(label)) ? 0 : 1;
            SetPierSelected(label, value);
        }

        // apply a shell's selection state to its whole pier
        public static void ApplyLinkedPierSelection(int shellIndex, int selected)
        {
            if (SelectByPiers != 1) return;
            string label = PierOfShell(shellIndex);
            if (label.Length == 0) return;
            SetPierSelected(label, selected);
        }

        // widen every selected shell to its whole pier
        public static void ExpandSelectedShellsByPier()
        {
            if (SelectByPiers != 1) return;

            int n = Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            HashSet<string> piers = null;
            for (int i = 1; i <= n; i++)
            {
                if (Core.Model.StructuralModelAnalysisBridge.GetShellSelected(i) != 1) continue;
                string label = PierOfShell(i);
                if (label.Length == 0) continue;
                if (piers == null) piers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                piers.Add(label);
            }
            // No selected wall shell was found, so there is nothing to widen.
            if (piers == null) return;

            foreach (string label in piers)
                SetPierSelected(label, 1);
        }
    }
}
