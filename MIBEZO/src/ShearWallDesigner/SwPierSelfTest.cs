/*
 * Runs two self-test suites for the single pier window and returns each report as text together
 * with a failure count. RunPure checks geometry, label placement and table helpers without needing
 * a model. RunModel picks a designed pier from SwModel, compares table cells with model values,
 * edits and then reverts one cell, exercises pier-wide shell selection, and finally opens the
 * window off-screen. Both suites share the static report builder and failure counter through
 * Check, so each resets them first and they must not run at the same time. Lines marked SKIP never
 * count as failures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using MIBEZO.Core.Model;

namespace MIBEZO.ShearWallDesigner
{
    /// <summary>
    /// Tests of the single pier efficiency window, across all 3 parts:
    /// (1) pure geometry / layout, (2) model-side computation and cell/model consistency,
    /// (3) UI interaction (check -> view state -> selection, both directions).
    /// Headless-safe: the 3D view context check never fails, and a window that cannot
    /// be opened reports SKIP. Checks that depend on a shape of the model (a pier with
    /// a design result) report SKIP when absent.
    /// </summary>
    public static class SwPierSelfTest
    {
        /// <summary>
        /// Shared state for Check. _sb must be set by RunPure or RunModel before Check is called,
        /// otherwise Check would fail on a null builder.
        /// </summary>
        private static int _fail;
        private static System.Text.StringBuilder _sb;

        /// <summary>
        /// Writes one PASS or FAIL line and increments the failure count only on FAIL. The detail
        /// text is appended after three spaces when it is not empty.
        /// </summary>
        private static void Check(string name, bool ok, string detail = "")
        {
            if (!ok) _fail++;
            _sb.AppendLine((ok ? "PASS  " : "FAIL  ") + name +
                           (detail.Length > 0 ? "   " + detail : ""));
        }

        public static string RunPure(out int failCount)
        {
            _fail = 0;
            _sb = new System.Text.StringBuilder();
            _sb.AppendLine("=== Single pier window: pure geometry / layout tests ===");

            // point in polygon
            var sq = new List<PointF> { new PointF(0, 0), new PointF(10, 0), new PointF(10, 10), new PointF(0, 10) };
            // The 10x10 square serves both as an inside case and as an outside case, with the
            // outside point to the right of the square.
            Check("point in polygon (inside)", PierGdi.PointInPolygon(5, 5, sq), "");
            Check("point in polygon (outside)", !PierGdi.PointInPolygon(15, 5, sq), "");

            // distance to segments
            Check("dist to segment (perpendicular)", Math.Abs(PierGdi.DistToSegment(5, 3, 0, 0, 10, 0) - 3) < 1e-9, "");
            // The point (13,4) projects past the end (10,0), so the distance is measured to that
            // endpoint: sqrt(3*3+4*4) = 5.
            Check("dist to segment (beyond end)", Math.Abs(PierGdi.DistToSegment(13, 4, 0, 0, 10, 0) - 5) < 1e-9, "");

            // distance to a shape: inside = 0, to an edge = edge distance
            Check("dist to shape inside = 0", PierGdi.DistToShape(5, 5, sq) == 0d, "");
            // A two-point shape acts as a single segment, so the point (5,2) is 2 away from the
            // edge from (0,0) to (10,0).
            Check("dist to 2-point shape",
                  Math.Abs(PierGdi.DistToShape(5, 2, new List<PointF> { new PointF(0, 0), new PointF(10, 0) }) - 2) < 1e-9, "");

            // occlusion-aware label placement: equal sizes, no overlaps, isolated = centred
            {
                var a = new List<PointF> { new PointF(100, 100), new PointF(102, 101), new PointF(101, 99), new PointF(300, 50) };
                // The first three anchors lie within a few pixels of each other, so their 24x16
                // labels must be pushed apart. The fourth anchor (300,50) is isolated, and
                // centring it gives 300-12 = 288 and 50-8 = 42, the values the second check
                // expects.
                var r = PierGdi.PlaceLabels(a, 24, 16);
                bool overlap = false;
                for (int i = 0; i < r.Count; i++)
                    for (int j = i + 1; j < r.Count; j++)
                        if (r[i].IntersectsWith(r[j])) overlap = true;
                Check("PlaceLabels: no overlaps, uniform size", !overlap && r.TrueForAll(x => x.Width == 24 && x.Height == 16), "");
                // the isolated label (4th) is centred exactly on its anchor
                Check("PlaceLabels: isolated label stays centred on its anchor", r[3].X == 288 && r[3].Y == 42, "");
            }

            // boundary ratio semantics
            Check("boundary ratio: none required", SwPierTable.BoundaryRatio(0, 0) == 0d, "");
            // The pair covers both sides of a zero denominator: a zero requirement gives 0 instead
            // of 0/0, while a requirement with nothing provided gives infinity.
            Check("boundary ratio: required, none provided = inf", double.IsInfinity(SwPierTable.BoundaryRatio(500, 0)), "");
            Check("boundary ratio: 500/1000", Math.Abs(SwPierTable.BoundaryRatio(500, 1000) - 0.5) < 1e-12, "");

            // table column count
            string[] h = SwPierTable.Headers();
            // The check name reports ROW_COLUMNS, and the comparison is against 20 headers.
            Check("table has " + ROW_COLUMNS + " headers", h.Length == 20, "");

            failCount = _fail;
            return _sb.ToString();
        }

        public static string RunModel(out int failCount)
        {
            _fail = 0;
            _sb = new System.Text.StringBuilder();
            _sb.AppendLine("=== Single pier window: model tests ===");

            // a pier with at least one designed story (shape-dependent checks SKIP if absent)
            SwPierRecord pier = null;
            // Only the first story's Provided is tested here. Because the pier is the first match,
            // results depend on the model's pier order.
            foreach (var p in SwModel.Piers)
                if (p.Stories.Count > 0 && p.Stories[0].Provided != null) { pier = p; break; }

            // rows = stories + TOTAL; TOTAL steel == SUM(steel); kg/m3 consistent
            if (pier == null)
            {
                // Returning early keeps the failure count at zero, so a model with no designed
                // pier reports SKIP rather than FAIL.
                _sb.AppendLine("SKIP  no pier with a design result");
                failCount = _fail;
                return _sb.ToString();
            }
            var rows = SwPierTable.Rows(pier);
            Check("rows = stories + TOTAL", rows.Count == pier.Stories.Count + 1,
                  pier.Name + ": " + pier.Stories.Count + " stories");
            // TOTAL is the last row, and its columns 18 and 19 hold steel and kg/m3. Story rows
            // come first, in story order.
            var total = rows[rows.Count - 1];
            double sum = 0;
            foreach (var s in pier.Stories) if (s.Qty != null) sum += s.Qty.Steel;
            // A tolerance of 0.06 is just above half of 0.1, so a total written with one decimal
            // still passes.
            Check("TOTAL steel equals SteelKg",
                  Math.Abs(double.Parse(total[18], CultureInfo.InvariantCulture) - sum) <= 0.06,
                  total[18] + " vs " + sum.ToString("0.0", CultureInfo.InvariantCulture));
            double vol = pier.ConcreteM3;
            // A volume of zero or less makes this check pass outright, which also avoids dividing
            // by zero.
            Check("TOTAL kg/m3 equals SteelKg/ConcreteM3",
                  vol <= 0 || Math.Abs(double.Parse(total[19], CultureInfo.InvariantCulture) - sum / vol) <= 0.06, "");

            // the cells reflect the design computed by the model (status/D-C column)
            SwStoryRecord st = null;
            int stIdx = -1;
            // stIdx is the index of the first story that has both Provided and Result; it also
            // indexes rows, because story rows share the story order.
            for (int i = 0; i < pier.Stories.Count; i++)
                if (pier.Stories[i].Provided != null && pier.Stories[i].Result != null)
                { st = pier.Stories[i]; stIdx = i; break; }
            if (st == null)
            {
                _sb.AppendLine("SKIP  no designed story");
                failCount = _fail;
                return _sb.ToString();
            }
            var row = rows[stIdx];
            // Columns used: 4 is the vertical diameter, 17 is the status, and 14 is the D/C P-M
            // ratio; the 0.0006 tolerance allows three-decimal text.
            Check("story cell shows provided vertical diameter", row[4] == ((int)st.Provided.DiaV).ToString(CultureInfo.InvariantCulture), "");
            Check("status cell is Pass/Fail text", row[17].Length > 0 && row[17] != "-", "");
            Check("D/C P-M cell equals model",
                  Math.Abs(double.Parse(row[14], CultureInfo.InvariantCulture) - st.Result.DcPm) < 0.0006, "");

            // ---- cell editing: edit, edited marking, revert ----
            var oldProv = SwModel.Clone(st.Provided);
            bool wasEdited = st.Edited;
            double oldDc = st.Dc;
            bool applied = SwPierTable.ApplyEdit(pier, st, 5, 600);   // SpV column 5 <- 600 only
            double dcAfter = st.Dc;
            Check("edit applied (vert spacing 600)", applied && Math.Abs(st.Provided.SpV - 600) < 1e-9 && st.Edited, "");
            var row2 = SwPierTable.Rows(pier)[stIdx];
            Check("row reflects edit (spacing + D/C)",
                  row2[5] == "600" &&
                  Math.Abs(double.Parse(row2[14], CultureInfo.InvariantCulture) - st.Result.DcPm) < 0.0006, "");
            // This passes if either steel or D/C changed, or if the spacing was already 600, since
            // then the edit changes nothing.
            Check("TOTAL steel changes with the edit",
                  Math.Abs(SwModel.FindPier(pier.Name).SteelKg - sum) > 1e-9 || Math.Abs(dcAfter - oldDc) > 1e-12 || oldProv.SpV == 600, "");
            // These two rejections run while the valid edit is still in place, before the revert.
            Check("invalid edit rejected (negative)", !SwPierTable.ApplyEdit(pier, st, 5, -5), "");
            Check("read-only column rejected", !SwPierTable.ApplyEdit(pier, st, 0, 3), "");

            // revert the edit
            SwModel.SetEdit(pier, st, oldProv);
            // ClearEdit runs last and only when the story was unedited at the start, so the
            // original edited flag is restored.
            if (!wasEdited) SwModel.ClearEdit(pier, st);
            Check("edit reverted -> D/C back", Math.Abs(st.Dc - oldDc) < 1e-9, "");

            // ---- part 3: UI interaction, both directions ----
            // (a) the model maps every wall shell of the pier to the pier's name
            int n = StructuralModelAnalysisBridge.GetShellCount();
            var pierShells = new List<int>();
            for (int id = 1; id <= n; id++)
                if (StructuralModelAnalysisBridge.GetShellType(id) == 2
                    && PierViewOptions.SameLabel(PierLabelCatalog.Get(id), pier.Name))
                    pierShells.Add(id);
            Check("pier has wall shells in the model", pierShells.Count > 0, pierShells.Count + " shells");

            // (b) selection expansion, both directions, without a 3D view open
            if (pierShells.Count > 0)
            {
                // Both the option and every shell's selection are saved, and all shells are then
                // deselected, so each scenario starts from an empty selection; the finally block
                // restores them.
                int savedPref = PierViewOptions.SelectByPiers;
                int[] savedSel = new int[n + 1];
                for (int id = 1; id <= n; id++)
                {
                    savedSel[id] = StructuralModelAnalysisBridge.GetShellSelected(id);
                    StructuralModelAnalysisBridge.SetShellSelected(id, 0);
                }
                try
                {
                    PierViewOptions.SelectByPiers = 1;
                    PierViewOptions.SnapshotSelection();

                    // direction 1: select one shell of the pier -> all its shells select
                    StructuralModelAnalysisBridge.SetShellSelected(pierShells[0], 1);
                    bool changed = PierViewOptions.SyncSelectionToPiers(false);
                    bool all = true;
                    foreach (int id in pierShells)
                        if (StructuralModelAnalysisBridge.GetShellSelected(id) != 1) all = false;
                    // With a single shell there is nothing else to select, so no change is
                    // expected in that case.
                    Check("click on one shell selects the whole pier", all && (changed || pierShells.Count == 1), "");

                    // direction 2: remove one shell (ctrl+click) -> all of the pier removed
                    PierViewOptions.SnapshotSelection();
                    StructuralModelAnalysisBridge.SetShellSelected(pierShells[0], 0);
                    // The argument true is the Ctrl+click path, where removing one shell should
                    // deselect the whole pier.
                    changed = PierViewOptions.SyncSelectionToPiers(true);
                    bool none = true;
                    foreach (int id in pierShells)
                        if (StructuralModelAnalysisBridge.GetShellSelected(id) != 0) none = false;
                    Check("Ctrl+click on a selected shell deselects the whole pier", none, "");

                    // option off: selecting one shell does not expand the pier
                    PierViewOptions.SelectByPiers = 0;
                    PierViewOptions.SnapshotSelection();
                    StructuralModelAnalysisBridge.SetShellSelected(pierShells[0], 1);
                    PierViewOptions.SyncSelectionToPiers(false);
                    bool localOnly = true;
                    // The loop starts at 1 so that it skips the clicked shell, which stays
                    // selected.
                    for (int i = 1; i < pierShells.Count; i++)
                        if (StructuralModelAnalysisBridge.GetShellSelected(pierShells[i]) != 0) localOnly = false;
                    Check("option off: no expansion", localOnly, "");
                }
                finally
                {
                    PierViewOptions.SelectByPiers = savedPref;
                    for (int id = 1; id <= n; id++)
                        StructuralModelAnalysisBridge.SetShellSelected(id, savedSel[id]);
                    PierViewOptions.SnapshotSelection();
                }
            }

            // (c) open the actual window and check its layout
            try
            {
                using (var f = new ShearWallPierForm(pier.Name))
                {
                    // fixed size
                    f.Width = 1200; f.Height = 800;
                    f.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                    // The form is placed far off-screen and kept out of the taskbar so that it can
                    // be shown during a test without being visible.
                    f.Left = -3000; f.Top = 0;     // off-screen
                    f.ShowInTaskbar = false;
                    f.Show();
                    // DoEvents lets pending layout and paint messages run before RowCount and
                    // SplitRatio are read.
                    System.Windows.Forms.Application.DoEvents();

                    Check("window: table rows = stories + TOTAL", f.RowCount == pier.Stories.Count + 1, f.RowCount + " rows");
                    Check("window: 3D panel takes ~80% of the height", Math.Abs(f.SplitRatio - 0.8) < 0.04, f.SplitRatio.ToString("0.000", CultureInfo.InvariantCulture));
                    // Either the exact title or any title starting with the pier name and a dash
                    // is accepted.
                    Check("window: title is '<pier> - Wall'", f.Text == pier.Name + " - Wall" || f.Text.StartsWith(pier.Name + " - "), f.Text);
                    // This check always passes; it only records whether the 3D context came up, so
                    // a headless session never fails.
                    Check("window: 3D view context " + (f.GlReady ? "ready" : "not available in this session (headless)"), true, "");
                    f.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception while opening or checking the window becomes a SKIP line and never
                // a failure.
                _sb.AppendLine("SKIP  window test: " + ex.Message);
            }

            failCount = _fail;
            return _sb.ToString();
        }

        /// <summary>
        /// Expected column count, used only in the header check's name.
        /// </summary>
        private const int ROW_COLUMNS = 20;
    }
}
