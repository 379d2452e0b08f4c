/*
 * Turns the shared structural model into flat sheet geometry for one layout viewport: a plan cut
 * at a story's Z, an elevation whose horizontal runs along a grid line with Z upward, or an orbit
 * projection set by yaw and pitch; beam and column detail kinds go to their own collectors. The
 * plan, elevation and orbit collectors add members first (plus schematic graphics in plan and
 * elevation) and grids and levels last, because those annotations size themselves from the bounds
 * already gathered in the SheetViewGeom. The elevation path temporarily rewrites the global
 * elevation selection and restores it afterwards. Lookup failures are swallowed, which leaves
 * partial geometry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Geometry snapshot for a layout viewport — plan (XY), elevation (axis-vs-Z), or 3D orbit.
    /// </summary>
    public static class SheetViewGeometry
    {
        /// <summary>
        /// Shared tolerance of 0.08, used two ways. It is an absolute Z band in model units when
        /// frames, walls, shells and dimensions are matched to a story. In TrySegIntersect it is
        /// slack in the segment parameters, so a hit may fall up to 8% of a segment's length past
        /// either end.
        /// </summary>
        private const double ZTol = 0.08;

        /// <summary>
        /// Returns a new geometry even for a null viewport, so callers never get null. An exception
        /// from any collector is caught here, so the geometry handed back may hold only what was
        /// added before the failure. Kinds other than the four named ones, orbit views among them,
        /// fall to the isometric collector.
        /// </summary>
        public static SheetViewGeom Collect(SheetViewport vp)
        {
            var g = new SheetViewGeom();
            if (vp == null)
                return g;
            try
            {
                switch (vp.Kind)
                {
                    case SheetViewportKind.Plan:
                        CollectPlan(g, vp);
                        break;
                    case SheetViewportKind.Elevation:
                        CollectElev(g, vp);
                        break;
                    case SheetViewportKind.BeamDesign:
                        SheetBeamDesignGeom.Collect(g, vp);
                        break;
                    case SheetViewportKind.ColumnDesign:
                        SheetColumnDesignGeom.Collect(g, vp);
                        break;
                    default:
                        CollectIso(g, vp);
                        break;
                }
            }
            catch { }
            return g;
        }

        /// <summary>
        /// Builds the viewport caption. A non-blank user title wins and is trimmed; otherwise the
        /// label comes from the kind, using the story, elevation or member index the viewport
        /// carries. A null viewport gives an empty string.
        /// </summary>
        public static string DefaultTitle(SheetViewport vp)
        {
            if (vp == null) return "";
            if (!string.IsNullOrWhiteSpace(vp.Title))
                return vp.Title.Trim();
            switch (vp.Kind)
            {
                case SheetViewportKind.Plan:
                    return PlanStoryLabel(vp.StoryIndex);
                case SheetViewportKind.Elevation:
                    return ElevLabel(vp.ElevIndex, vp.ElevGridLineId);
                case SheetViewportKind.BeamDesign:
                    return UiLang.T("Beam shop — ", "تفريد — ", "Армирование — ") + SheetBeamDesignGeom.BeamLabel(vp.JaezIndex);
                case SheetViewportKind.ColumnDesign:
                    return UiLang.T("Column shop — ", "تفريد عمود — ", "Армирование колонны — ") + SheetColumnDesignGeom.ColumnLabel(vp.JaezIndex);
                default:
                    return UiLang.T("3D View", "عرض ثلاثي الأبعاد", "3D вид");
            }
        }

        /// <summary>
        /// Prefixes the level name only for stories 1 through levelName.Length - 1, so slot 0 is
        /// never read. A blank name, an out-of-range index, a null table or any exception gives the
        /// bare plan label; for example, story 0 or story 99 on a ten-slot table both yield the
        /// plain text.
        /// </summary>
        public static string PlanStoryLabel(int story)
        {
            try
            {
                if (DROWcls.levelName != null && story >= 1 && story < DROWcls.levelName.Length)
                {
                    string name = DROWcls.levelName[story];
                    if (!string.IsNullOrWhiteSpace(name))
                        return UiLang.T("Plan — ", "مسقط — ", "План — ") + name;
                }
            }
            catch { }
            return UiLang.T("Plan", "مسقط", "План");
        }

        /// <summary>
        /// A positive elevN is taken directly as the grid line id; otherwise elevIndex is mapped
        /// through Myglobals.elevGridLine. The grid line's name is appended to the label. If the id
        /// does not resolve or the name is blank, only the generic elevation label is returned.
        /// </summary>
        public static string ElevLabel(int elevIndex, int elevN)
        {
            string grid = "";
            try
            {
                int en = elevN;
                if (en <= 0 && elevIndex >= 1 && Myglobals.elevGridLine != null && elevIndex < Myglobals.elevGridLine.Length)
                    en = Myglobals.elevGridLine[elevIndex];
                StructuralGridLine gl;
                if (en > 0 && GridStoreAccess.TryGetGridLine(en, out gl) && gl != null)
                    grid = gl.Name ?? "";
            }
            catch { }
            if (string.IsNullOrWhiteSpace(grid))
                return UiLang.T("Elevation", "واجهة", "Фасад");
            return UiLang.T("Elevation — ", "واجهة — ", "Фасад — ") + grid;
        }

        // ---------- Plan ----------
        private static void CollectPlan(SheetViewGeom g, SheetViewport vp)
        {
            int story = vp.StoryIndex;
            // A story below 1 means the viewport has none set, so the globally selected story is
            // used instead. That value is raised to at least 1 so the capture call and StoryZ get
            // a valid index.
            if (story < 1) story = Math.Max(1, Myglobals.SelectedStory);

            // Ensure this viewport's level is captured before scanning (the schematic
            // graphic collections are global — without this step each viewport would
            // show whatever level happens to be loaded in memory at the moment).
            try { ForSchemes.EnsurePlanStoryCapturedInDocument(story); } catch { }

            // Frames, walls and shells all filter by this Z. Walls are drawn only when the
            // structural switch is also on, because the wall call sits inside that block.
            double z = StoryZ(story);
            if (vp.ShowStructural)
            {
                AddPlanFrames(g, z, vp);
                if (vp.ShowWalls)
                    AddArchWallsAtStory(g, z, vp.ShowSolid);
                AddShellsAtStory(g, z, vp); // slabs / footings / generic shells (filtered by kind)
            }
            if (vp.ShowGraphics)
                AddPlanGraphicsForStory(g, vp, story);
            // Grids come last because AddGridsXy sizes its extensions and bubble rows from g's
            // bounds, and only the members and graphics added above set those bounds.
            if (vp.ShowGrids)
                AddGridsXy(g);
        }

        // ---------- Elevation ----------
        private static void CollectElev(SheetViewGeom g, SheetViewport vp)
        {
            double ox, oy, ux, uy, axLen;
            // The axis is the viewport's grid line, given as origin, unit direction and length.
            // When it does not resolve, hasAxis is false and every mapper falls back to plan X for
            // the horizontal sheet coordinate.
            bool hasAxis = TryElevAxis(vp.ElevIndex, vp.ElevGridLineId, out ox, out oy, out ux, out uy, out axLen);

            // Sheet axis must resolve before CAD is mutated — user may have selected a diagonal face.
            int prevElev, prevElevN;
            // Binding rewrites Myglobals.Selectedelev and SelectedelevN. The finally block below
            // must therefore run on every exit, exceptions included, so the rest of the program
            // gets the previous selection back.
            bool usePlane = TryBindElevPlane(vp, out prevElev, out prevElevN);
            try
            {
                // Frames use the bound plane when usePlane is true and an axis-distance test
                // otherwise. Shells and architectural walls draw nothing without the bound plane.
                if (vp.ShowStructural)
                {
                    AddElevFrames(g, vp, hasAxis, ox, oy, ux, uy, usePlane);
                    if (vp.ShowWalls)
                        AddElevArchWalls(g, vp, hasAxis, ox, oy, ux, uy, usePlane);
                    AddElevShells(g, vp, hasAxis, ox, oy, ux, uy, usePlane);
                }
                if (vp.ShowGraphics)
                    AddElevGraphics(g, vp, hasAxis, ox, oy, ux, uy);
                if (vp.ShowGrids)
                    AddElevGridsAndLevels(g, vp, hasAxis, ox, oy, ux, uy, axLen);
            }
            finally { RestoreElevSelection(prevElev, prevElevN); }
        }

        /// <summary>Snapshot this viewport's wall plane as the active elevation axis while collecting members.</summary>
        private static bool TryBindElevPlane(SheetViewport vp, out int prevElev, out int prevElevN)
        {
            // The current selection is captured before any early return, so RestoreElevSelection
            // always receives the values to put back.
            prevElev = Myglobals.Selectedelev;
            prevElevN = Myglobals.SelectedelevN;
            if (vp == null) return false;

            int elev = vp.ElevIndex;
            int elevN = vp.ElevGridLineId;
            try
            {
                // A missing grid line id is filled in from the elevation index through
                // elevGridLine.
                if (elevN < 1 && elev >= 1 && Myglobals.elevGridLine != null && elev < Myglobals.elevGridLine.Length)
                    elevN = Myglobals.elevGridLine[elev];
                // This is the reverse case: with only a grid line id, the first elevation slot
                // from 1 upward that holds that id becomes the index. If no slot matches, elev
                // stays below 1 and binding fails.
                if (elev < 1 && elevN > 0 && Myglobals.elevGridLine != null)
                {
                    for (int i = 1; i < Myglobals.elevGridLine.Length; i++)
                    {
                        if (Myglobals.elevGridLine[i] != elevN) continue;
                        elev = i;
                        break;
                    }
                }
            }
            catch { }
            // Without an elevation index the plane cannot be bound, so the caller falls back to
            // the axis-distance filter or to no filter at all.
            if (elev < 1) return false;

            // The globals are set before the coefficient call, so they are already changed if that
            // call fails; the caller's finally block restores them.
            Myglobals.Selectedelev = elev;
            if (elevN > 0) Myglobals.SelectedelevN = elevN;
            try { DROWcls.EnsureElevationPlaneCoefficients(); }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Puts back the saved selection. Plane coefficients are recomputed only when the saved
        /// index is a real elevation (1 or more), so a caller that had no elevation selected is
        /// left with none.
        /// </summary>
        private static void RestoreElevSelection(int prevElev, int prevElevN)
        {
            try
            {
                Myglobals.Selectedelev = prevElev;
                Myglobals.SelectedelevN = prevElevN;
                if (prevElev >= 1) DROWcls.EnsureElevationPlaneCoefficients();
            }
            catch { }
        }

        /// <summary>
        /// Returns the user's elevation tolerance, or 2.0 when that value is zero, negative or
        /// below 1e-9, so slice tests never run with a zero band.
        /// </summary>
        private static double ElevCutTol()
        {
            double tol = Myglobals.ElevationTollerance;
            return tol > 1e-9 ? tol : 2.0;
        }

        /// <summary>Sheet U from grid-bound (s); on diagram-only planes use plan X with elev Z.</summary>
        private static void MapElevPoint(
            bool hasAxis,
            double ox,
            double oy,
            double ux,
            double uy,
            double x,
            double y,
            double z,
            out double s,
            out double elevZ)
        {
            // Z passes through unchanged; only the horizontal sheet coordinate depends on the
            // axis. With an axis it is the distance along it from the grid start; for example,
            // origin (0,0), direction (1,0) and point (3,2) give s = 3. Without an axis it is plan
            // X.
            elevZ = z;
            if (hasAxis)
            {
                double d;
                ProjectOnAxis(ox, oy, ux, uy, x, y, out s, out d);
            }
            else
                s = x;
        }

        // ---------- Isometric / orbit ----------
        private static void CollectIso(SheetViewGeom g, SheetViewport vp)
        {
            // Orbit angles are stored in degrees. Their sines and cosines are computed once here
            // and passed to every projection call below.
            double yaw = vp.OrbitYaw * Math.PI / 180.0;
            double pitch = vp.OrbitPitch * Math.PI / 180.0;
            double cy = Math.Cos(yaw), sy = Math.Sin(yaw);
            double cp = Math.Cos(pitch), sp = Math.Sin(pitch);

            if (vp.ShowStructural)
            {
                AddIsoFrames(g, vp, cy, sy, cp, sp);
                if (vp.ShowWalls) AddIsoArchWalls(g, vp, cy, sy, cp, sp);
                AddIsoShells(g, vp, cy, sy, cp, sp);
            }
            // Grids are drawn after the members so that AddGridsIso can tell from g.HasBounds
            // whether anything was drawn.
            if (vp.ShowGrids) AddGridsIso(g, cy, sy, cp, sp);
        }

        private static void Iso(double x, double y, double z, double cy, double sy, double cp, double sp, out double u, out double v)
        {
            // Rotates plan coordinates by yaw about Z, then tilts by pitch: u is the rotated X,
            // and v mixes the rotated Y with Z. Pitch 90 gives sp = 1 and cp = 0, so v = yr and
            // the result is a top view. Pitch 0 gives v = z, a front view looking along the
            // rotated Y.
            double xr = x * cy + y * sy;
            double yr = -x * sy + y * cy;
            u = xr;
            v = yr * sp + z * cp;
        }

        /// <summary>Plan / elevation may load grids into Myglobals.GridLine before the store is synced — OnX/OnY/OnXY can still be 0.</summary>
        private static int GridLineCount()
        {
            // Sums the per-axis counters first. When they total below 1, the model store's
            // GridLines count is used instead, and 0 is returned when both lookups fail.
            int n = 0;
            try { n = GridLine.OnX + GridLine.OnY + GridLine.OnXY; }
            catch { }
            if (n < 1)
            {
                try { n = StructuralModelStore.Instance.Model.GridLines.Count; }
                catch { }
            }
            return n;
        }

        private static void AddGridsXy(SheetViewGeom g)
        {
            try
            {
                // onX and onY are kept separately because the bubble rows below treat indices
                // 1..onX as X grids and onX+1..onX+onY as Y grids.
                int onX = 0, onY = 0, onXY = 0;
                try
                {
                    onX = GridLine.OnX;
                    onY = GridLine.OnY;
                    onXY = GridLine.OnXY;
                }
                catch { }
                int n = onX + onY + onXY;
                // When the counters are empty, the store count drives the raw line pass. onX and
                // onY stay 0 in that case, so no bubbles or spacing texts are drawn.
                if (n < 1) n = GridLineCount();

                // Bounds come from whatever frames, walls, shells and graphics were already added.
                // With none, a nominal 10-unit extent is used.
                bool hasB = g.HasBounds;
                double minX = hasB ? g.MinX : 0;
                double maxX = hasB ? g.MaxX : 0;
                double minY = hasB ? g.MinY : 0;
                double maxY = hasB ? g.MaxY : 0;
                double delta = hasB ? Math.Max(maxX - minX, maxY - minY) : 10.0;
                if (delta < 1.0) delta = 1.0;

                // Sizes scale with the larger model extent. For delta 20: extLen = max(1.1, 2.8) =
                // 2.8, offset = 1.176 and bubbleRad = max(0.12, 0.165) = 0.165. Small models hit
                // the floors of 1.1 and 0.12.
                double extLen = Math.Max(1.1, delta * 0.14);
                double offset = extLen * 0.42;
                double bubbleRad = Math.Max(0.12, offset * 0.14);

                // Extend X grids vertically (parallel to model Y).
                for (int i = 1; i <= n; i++)
                {
                    if (!TryGrid(i, out var gl)) continue;
                    double x1 = gl.X1Real, y1 = gl.Y1Real, x2 = gl.X2Real, y2 = gl.Y2Real;
                    // Zero-length grid lines are skipped because they have no direction.
                    if (Math.Abs(x2 - x1) + Math.Abs(y2 - y1) < 1e-9) continue;

                    int axt = gl.XOrY;
                    // XOrY 1 and 2 force the orientation and 3 forces neither. Any other tag falls
                    // back to geometry: a segment whose X change is smaller than its Y change
                    // counts as an X grid, meaning a line of nearly constant X running along Y.
                    bool mostlyXParallel = (axt == 1) || (axt != 2 && axt != 3 && Math.Abs(x2 - x1) < Math.Abs(y2 - y1));
                    bool mostlyYParallel = (axt == 2) || (axt != 1 && axt != 3 && Math.Abs(y2 - y1) < Math.Abs(x2 - x1));

                    // Without bounds the grid is drawn as stored. With bounds it is redrawn across
                    // the whole model extent.
                    if (hasB)
                    {
                        if (mostlyXParallel)
                        {
                            // An X grid becomes a line at its mean X. It runs from just below minY
                            // to extLen above maxY, the side where its bubble row sits.
                            double xm = 0.5 * (x1 + x2);
                            x1 = x2 = xm;
                            // Keep the bubble just inland of the ground plan / façade (small gap only).
                            y1 = minY - offset * 0.15;
                            y2 = maxY + extLen;
                        }
                        else if (mostlyYParallel)
                        {
                            // Mirrors the X case: a Y grid is placed at its mean Y and runs extLen
                            // past minX on the west, with only a small gap past maxX.
                            double ym = 0.5 * (y1 + y2);
                            y1 = y2 = ym;
                            x1 = minX - extLen;
                            x2 = maxX + offset * 0.15;
                        }
                        else
                        {
                            // Diagonal grids keep their stored direction and are lengthened by
                            // half of extLen at both ends.
                            ExtendSegPastBox(ref x1, ref y1, ref x2, ref y2, minX, minY, maxX, maxY, extLen * 0.5);
                        }
                    }

                    // The caption end is chosen from the tag or the adjusted segment, then passed
                    // with the grid name to g.Add.
                    GridCaptionEnd(gl, x1, y1, x2, y2, out bool capAtStart);
                    g.Add(x1, y1, x2, y2, 9, "GRIDS", true, gl.Name, capAtStart);
                }

                // Bubble rows and spacing labels need bounds, so views without bounds stop after
                // drawing the grid lines.
                if (!hasB) return;

                // X-grid bubbles sit on a row offset above maxY, and Y-grid bubbles sit in a
                // column offset left of minX. textH is at least 0.16; for offset 1.176 it is
                // 0.329.
                double xPool = maxY + offset;   // bubbles + spacing along the north side (X grids)
                double yPool = minX - offset;   // bubbles + spacing along the west side (Y grids)
                double textH = Math.Max(0.16, offset * 0.28);

                // Thin strings to the bubble column / row (plan-style "adequate distance").
                for (int i = 1; i <= onX; i++)
                {
                    if (!TryGrid(i, out var gl)) continue;
                    double xm = 0.5 * (gl.X1Real + gl.X2Real);
                    // Passes opposite corners of a square of half-size bubbleRad, centred on the
                    // grid's mean X at the row height, as one GRIDS entry.
                    g.Add(xm - bubbleRad, xPool - bubbleRad, xm + bubbleRad, xPool + bubbleRad,
                        9, "GRIDS", true);
                    // Each X grid that has a next X grid gets a dimension string along the row to
                    // it and a distance text at the midpoint. The last X grid has no successor and
                    // gets only its bubble.
                    if (i < onX && TryGrid(i + 1, out var gl2))
                    {
                        double xm2 = 0.5 * (gl2.X1Real + gl2.X2Real);
                        g.Add(xm, xPool, xm2, xPool, 9, "GRIDS", true);
                        // Uses the stored grid spacing when it is set, otherwise the measured
                        // centre-to-centre distance along the row.
                        string meterTxt = FormatGridDist(gl.Distance, Math.Abs(xm2 - xm));
                        g.AddText((xm + xm2) * 0.5, xPool, meterTxt, textH, 0, 9, "GRIDS", true);
                    }
                }

                // Y grids follow the X grids in index order, so their range starts right after
                // onX.
                int s = onX + 1;
                int e = onX + onY;
                for (int i = s; i <= e; i++)
                {
                    if (!TryGrid(i, out var gl)) continue;
                    double ym = 0.5 * (gl.Y1Real + gl.Y2Real);
                    g.Add(yPool - bubbleRad, ym + bubbleRad, yPool + bubbleRad, ym - bubbleRad,
                        9, "GRIDS", true);
                    if (i < e && TryGrid(i + 1, out var gl2))
                    {
                        double ym2 = 0.5 * (gl2.Y1Real + gl2.Y2Real);
                        g.Add(yPool, ym, yPool, ym2, 9, "GRIDS", true);
                        string meterTxt = FormatGridDist(gl.Distance, Math.Abs(ym2 - ym));
                        // Same as the X row but vertical: the spacing text is rotated 90 degrees
                        // and placed at the mid Y of the two grids.
                        g.AddText(yPool, (ym + ym2) * 0.5, meterTxt, textH, 90, 9, "GRIDS", true);
                    }
                }
            }
            catch { }
        }

        private static bool TryGrid(int i, out StructuralGridLine gl)
        {
            // Looks the grid up in the store and, if it is missing, asks GridStoreAccess to create
            // it. Only a Visible value of 0 passes, which matches how the other collectors skip
            // entries with a nonzero Visible.
            gl = null;
            if (!GridStoreAccess.TryGetGridLine(i, out gl) || gl == null)
            {
                try { gl = GridStoreAccess.EnsureGridLine(i); }
                catch { gl = null; }
            }
            if (gl == null) return false;
            return gl.Visible == 0;
        }

        private static string FormatGridDist(double stored, double computed)
        {
            // A stored distance above 1e-6 wins over the measured one. Decimals come from
            // Myglobals.RoundingL clamped to 0..4, or 2 if reading it fails. For example, stored
            // 0, measured 4.2567 and 2 decimals give 4.26 m. ToString formats with the current
            // culture.
            double m = stored > 1e-6 ? stored : computed;
            int dec = 2;
            try { dec = Myglobals.RoundingL; }
            catch { }
            if (dec < 0) dec = 0;
            if (dec > 4) dec = 4;
            double roundedM = Math.Round(m, dec);
            return roundedM.ToString() + " m";
        }

        private static void ExtendSegPastBox(
            ref double x1, ref double y1, ref double x2, ref double y2,
            double minX, double minY, double maxX, double maxY, double pad)
        {
            // Moves both ends outward by pad along the unit direction; for example, (0,0)-(4,0)
            // with pad 0.5 becomes (-0.5,0)-(4.5,0). A zero-length segment is left unchanged.
            double dx = x2 - x1, dy = y2 - y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9) return;
            dx /= len; dy /= len;
            x1 -= dx * pad;
            y1 -= dy * pad;
            x2 += dx * pad;
            y2 += dy * pad;
        }

        private static void AddGridsIso(SheetViewGeom g, double cy, double sy, double cp, double sp)
        {
            try
            {
                int n = GridLineCount();
                // Grids are projected at the story 1 elevation, so they lie on the bottom level of
                // the orbit view.
                double z = StoryZ(1);
                // noBounds is captured once, before the loop, and the same value is passed to
                // every grid's g.Add.
                bool noBounds = !g.HasBounds;
                for (int i = 1; i <= n; i++)
                {
                    if (!GridStoreAccess.TryGetGridLine(i, out var gl) || gl == null) continue;
                    if (gl.Visible != 0) continue;
                    Iso(gl.X1Real, gl.Y1Real, z, cy, sy, cp, sp, out double u1, out double v1);
                    Iso(gl.X2Real, gl.Y2Real, z, cy, sy, cp, sp, out double u2, out double v2);
                    // A grid seen end-on projects to a point and is skipped.
                    if (Math.Abs(u2 - u1) + Math.Abs(v2 - v1) < 1e-9) continue;
                    // The caption end is decided from plan coordinates, not projected ones, so it
                    // does not change with the orbit angle.
                    GridCaptionEnd(gl, gl.X1Real, gl.Y1Real, gl.X2Real, gl.Y2Real, out bool ca);
                    g.Add(u1, v1, u2, v2, 9, "GRIDS", noBounds, gl.Name, ca);
                }
            }
            catch { }
        }

        private static void AddElevGridsAndLevels(SheetViewGeom g, SheetViewport vp, bool hasAxis,
            double ox, double oy, double ux, double uy, double axisLen)
        {
            try
            {
                // The story count comes from DROWcls.AllLevels, then from the analysis bridge. It
                // is at least 1, so at least one level line is always drawn.
                int stories = 0;
                try { stories = DROWcls.AllLevels; }
                catch { }
                if (stories < 1)
                {
                    try { stories = StructuralModelAnalysisBridge.GetStoryCount(); }
                    catch { }
                }
                if (stories < 1) stories = 1;

                double zBottom = StoryZ(1);
                double zTop = StoryZ(stories);
                // The swap keeps zBottom below zTop even when story 1 lies above the last story.
                if (zTop < zBottom)
                {
                    double t = zTop;
                    zTop = zBottom;
                    zBottom = t;
                }
                // In elevation, g's Y axis holds Z, so the bounds widen the vertical range to
                // cover members outside the story range.
                if (g.HasBounds)
                {
                    zBottom = Math.Min(zBottom, g.MinY);
                    zTop = Math.Max(zTop, g.MaxY);
                }

                double x0, x1;
                // Without an axis, the horizontal span comes from the bounds, or 0..10 when there
                // are none. With an axis, it covers at least the grid line from 0 to its length,
                // widened by any bounds.
                if (!hasAxis || axisLen < 1e-6)
                {
                    if (g.HasBounds)
                    {
                        x0 = g.MinX;
                        x1 = g.MaxX;
                    }
                    else
                    {
                        x0 = 0;
                        x1 = 10;
                    }
                }
                else if (g.HasBounds)
                {
                    x0 = Math.Min(0.0, g.MinX);
                    x1 = Math.Max(axisLen, g.MaxX);
                }
                else
                {
                    x0 = 0;
                    x1 = axisLen;
                }
                // A zero-width span is forced to 1 so the padding and text sizing below stay
                // positive.
                if (x1 - x0 < 1e-6) x1 = x0 + 1;

                // For a span of 20: pad = max(0.35, 0.8) = 0.8 and txt = max(0.18, min(0.45,
                // 0.36)) = 0.36. Level lines run pad past each side, and their labels sit to the
                // right of bx1.
                double pad = Math.Max(0.35, (x1 - x0) * 0.04);
                double bx0 = x0 - pad;
                double bx1 = x1 + pad;
                double extTop = Math.Max(0.7, (zTop - zBottom) * 0.06);
                double txt = Math.Max(0.18, Math.Min(0.45, (x1 - x0) * 0.018));

                for (int s = 1; s <= stories; s++)
                {
                    double z = StoryZ(s);
                    g.Add(bx0, z, bx1, z, 9, "LEVELS", true);
                    string lbl = "";
                    // Level names come from DROWcls.levelName at the story index. Missing or blank
                    // names become a numbered label.
                    try { if (DROWcls.levelName != null && s < DROWcls.levelName.Length) lbl = DROWcls.levelName[s]; }
                    catch { }
                    if (string.IsNullOrWhiteSpace(lbl)) lbl = UiLang.T("Level ", "منسوب ", "Отм. ") + s.ToString();
                    g.AddText(bx1 + txt * 0.45, z + txt * 0.15, lbl.Trim(), txt, 0, 8, "LEVELS");
                }

                // Crossing grid lines need the axis to intersect against, so views without an axis
                // show levels only.
                if (!hasAxis) return;

                // cur is this view's own grid line id, resolved the same way as elsewhere. It is
                // skipped because it runs along the axis rather than across it.
                int cur = vp != null ? vp.ElevGridLineId : 0;
                if (cur < 1 && vp != null && vp.ElevIndex >= 1)
                {
                    try { if (Myglobals.elevGridLine != null && vp.ElevIndex < Myglobals.elevGridLine.Length) cur = Myglobals.elevGridLine[vp.ElevIndex]; }
                    catch { }
                }
                int n = GridLineCount();
                for (int i = 1; i <= n; i++)
                {
                    if (i == cur) continue;
                    if (!GridStoreAccess.TryGetGridLine(i, out var gl) || gl == null) continue;
                    if (gl.Visible != 0) continue;
                    // Only grids whose segment meets the axis segment, within the ZTol slack, are
                    // drawn. Each becomes a vertical line at its distance along the axis, from
                    // slightly below zBottom to extTop above zTop.
                    if (!TrySegIntersect(ox, oy, ox + ux * axisLen, oy + uy * axisLen,
                            gl.X1Real, gl.Y1Real, gl.X2Real, gl.Y2Real, out double ix, out double iy)) continue;
                    ProjectOnAxis(ox, oy, ux, uy, ix, iy, out double s0, out _);
                    g.Add(s0, zBottom - pad * 0.4, s0, zTop + extTop, 9, "GRIDS", true, gl.Name, false);
                }
            }
            catch { }
        }

        private static bool TrySegIntersect(double ax1, double ay1, double ax2, double ay2,
            double bx1, double by1, double bx2, double by2, out double ix, out double iy)
        {
            ix = iy = 0;
            double d1x = ax2 - ax1, d1y = ay2 - ay1;
            double d2x = bx2 - bx1, d2y = by2 - by1;
            // Solves a1 + t*d1 = b1 + u*d2. den is the cross product of the two directions; a
            // value below 1e-12 means parallel or degenerate segments and is reported as no hit.
            // Example: A (0,0)-(10,0) and B (5,-1)-(5,1) give den = 20, t = 0.5, u = 0.5 and the
            // hit (5,0).
            double den = d1x * d2y - d1y * d2x;
            if (Math.Abs(den) < 1e-12) return false;
            double t = ((bx1 - ax1) * d2y - (by1 - ay1) * d2x) / den;
            double u = ((bx1 - ax1) * d1y - (by1 - ay1) * d1x) / den;
            // t and u are fractions along each segment, so ZTol accepts hits up to 8% of a
            // segment's length beyond either end.
            if (t < -ZTol || t > 1 + ZTol || u < -ZTol || u > 1 + ZTol) return false;
            ix = ax1 + t * d1x;
            iy = ay1 + t * d1y;
            return true;
        }

        /// <summary>
        /// Where the grid-bubble caption sits: plan (X-parallel) → start; section (Y-parallel) → end.
        /// Uses <see cref="StructuralGridLine.XOrY"/> (1 X, 2 Y, 3 DIAG) first, then segment orientation if tagged 0.
        /// </summary>
        private static void GridCaptionEnd(StructuralGridLine gl, double x1, double y1, double x2, double y2, out bool captionAtStart)
        {
            // Tag 1 gives captionAtStart false, and tags 2 and 3 give true. An untagged grid that
            // changes more in Y than in X is treated like tag 1; otherwise it is treated like tag
            // 2.
            int t = gl != null ? gl.XOrY : 0;
            if (t == 1) captionAtStart = false;
            else if (t == 2 || t == 3) captionAtStart = true;
            else if (Math.Abs(x2 - x1) < Math.Abs(y2 - y1)) captionAtStart = false;
            else captionAtStart = true;
        }

        // ======================================================================
        //  STRUCTURAL ELEMENTS — PLAN (top view)
        // ======================================================================

        private static void AddPlanFrames(SheetViewGeom g, double z, SheetViewport vp)
        {
            bool solid = vp.ShowSolid;
            double zBottom = StoryZ(1);
            // lowestStory is true when the viewport story is at most 1 or the cut Z is within 0.05
            // of story 1. It enables the base-of-column rules below.
            bool lowestStory = vp.StoryIndex <= 1 || Math.Abs(z - zBottom) <= 0.05;

            ForEachVisibleFrame((frameIndex, a, b) =>
            {
                int fk = ClassifyFrame(frameIndex, a, b);
                double zLo = Math.Min(a.Z, b.Z);
                double zHi = Math.Max(a.Z, b.Z);
                // ov catches steep members typed as beams or braces. A rise over 0.15 that is at
                // least the plan length is drawn as a column; for example, a member from Z 0 to 3
                // with 0.5 of plan offset qualifies.
                bool ov = zHi - zLo > 0.15 && (zHi - zLo) >= Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                if (fk == 2 || ov)
                {
                    if (!WantFrameKind(vp, 2)) return;
                    // A column shows on this plan if its top or bottom is at the cut Z or if it
                    // spans the cut. On the lowest story it also shows if it starts within 0.2 of
                    // the cut and rises more than 0.05 above it.
                    bool includes = Math.Abs(zHi - z) <= ZTol;
                    bool starts = Math.Abs(zLo - z) <= ZTol;
                    bool span = zLo - ZTol <= z && z <= zHi + ZTol && zHi - zLo > 1e-6;
                    bool continuesToSlab = lowestStory && zLo <= z + Math.Max(ZTol, 0.2) && zHi > z + 0.05;
                    if (!(includes || starts || span || continuesToSlab)) return;

                    double px, py;
                    // The footprint goes where the member crosses the cut: t = (z - a.Z) / (b.Z -
                    // a.Z), clamped to 0..1. For example, ends at Z 0 and 4 with z = 1 give t =
                    // 0.25. A member with equal end Z uses its first joint.
                    if (Math.Abs(b.Z - a.Z) < 1e-9)
                    {
                        px = a.X;
                        py = a.Y;
                    }
                    else
                    {
                        double t = (z - a.Z) / (b.Z - a.Z);
                        if (t < 0) t = 0;
                        if (t > 1) t = 1;
                        px = a.X + t * (b.X - a.X);
                        py = a.Y + t * (b.Y - a.Y);
                    }
                    // On the lowest story, a column that starts at the cut is drawn at its lower
                    // end, whichever joint is stored first.
                    if (lowestStory && starts)
                    {
                        if (a.Z <= b.Z) { px = a.X; py = a.Y; }
                        else { px = b.X; py = b.Y; }
                    }
                    AddColumnFootprint(g, frameIndex, px, py, z, BeamDxfDocument.ColorGreen, "COLUMNS");
                }
                else
                {
                    // Beams and braces are drawn only when both ends lie within ZTol of the cut,
                    // so sloping members between stories are left out of the plan.
                    bool inPlane = Math.Abs(a.Z - z) <= ZTol && Math.Abs(b.Z - z) <= ZTol;
                    if (!inPlane) return;
                    if (!WantFrameKind(vp, fk)) return;
                    int color = (fk == 3) ? BeamDxfDocument.ColorYellow : BeamDxfDocument.ColorCyan;
                    string layer = (fk == 3) ? "BRACES" : "FRAMES";
                    // Solid mode turns the centreline into a filled rectangle as wide as the
                    // section width.
                    if (solid)
                        AddThickSeg(g, a.X, a.Y, b.X, b.Y, FramePlanWidth(frameIndex), color, layer, true);
                    else
                        g.Add(a.X, a.Y, b.X, b.Y, color, layer);
                }
            });
        }

        // ======================================================================
        //  STRUCTURAL ELEMENTS — ELEVATION (axis along the grid line)
        // ======================================================================

        private static void AddElevFrames(SheetViewGeom g, SheetViewport vp, bool hasAxis,
            double ox, double oy, double ux, double uy, bool usePlane)
        {
            bool solid = vp.ShowSolid;
            double tol = ElevCutTol();

            ForEachVisibleFrame((i, a, b) =>
            {
                if (!WantFrameKind(vp, ClassifyFrame(i, a, b))) return;
                double s1, s2;
                // With a bound plane, DROWcls decides per frame whether it crosses the slice.
                // Otherwise, with an axis, a frame is kept when at least one end lies within 2.5
                // of the grid line sideways. With neither, every wanted frame is drawn.
                if (usePlane)
                {
                    if (!DROWcls.FrameCrossesElevationDiagramSlice(i, tol)) return;
                }
                else if (hasAxis)
                {
                    double d1, d2, sTmp;
                    ProjectOnAxis(ox, oy, ux, uy, a.X, a.Y, out sTmp, out d1);
                    ProjectOnAxis(ox, oy, ux, uy, b.X, b.Y, out sTmp, out d2);
                    if (Math.Abs(d1) > 2.5 && Math.Abs(d2) > 2.5) return;
                }
                // Horizontal sheet positions are distances along the axis, or plan X without one;
                // vertical positions are the joint Z values.
                if (hasAxis)
                {
                    ProjectOnAxis(ox, oy, ux, uy, a.X, a.Y, out s1, out _);
                    ProjectOnAxis(ox, oy, ux, uy, b.X, b.Y, out s2, out _);
                }
                else
                {
                    s1 = a.X;
                    s2 = b.X;
                }
                int col = FrameKindColor(ClassifyFrame(i, a, b));
                if (solid)
                {
                    // Halving the elevation thickness and doubling it again passes the full width
                    // or depth to AddThickSeg.
                    double thick = 0.5 * FrameElevThickness(i, a, b);
                    AddThickSeg(g, s1, a.Z, s2, b.Z, thick * 2.0, col, "FRAMES", true);
                }
                else
                    g.Add(s1, a.Z, s2, b.Z, col, "FRAMES");
            });
        }

        private static void AddElevShells(SheetViewGeom g, SheetViewport vp, bool hasAxis,
            double ox, double oy, double ux, double uy, bool usePlane)
        {
            if (!usePlane) return; // diagram-only view — no grid line selected
            try
            {
                double tol = ElevCutTol();
                int n = StructuralModelAnalysisBridge.GetShellCount();
                for (int i = 1; i <= n; i++)
                {
                    if (!StructuralModelAnalysisBridge.TryGetShell(i, out var sh) || sh == null) continue;
                    if (sh.Visible != 0) continue;
                    if (!WantShell(vp, sh)) continue;

                    int pn;
                    // A failure reading the corner count skips only this shell.
                    try { pn = StructuralModelAnalysisBridge.GetShellPointNumbers(i); }
                    catch { continue; }
                    if (pn < 2) continue;

                    // Only count corners ON this elevation plane (head of the shell cut by the
                    // plane). Connected joints out of plane belong to another elevation view –
                    // including them used to pull the rectangle to the grid line and stretch
                    // the short top edge into a spade-like tail.
                    var sx = new double[pn + 1];
                    var sy = new double[pn + 1];
                    var sz = new double[pn + 1];
                    int npt = 0;
                    // The corner arrays are 1-based to match the joint numbering, so index 0 stays
                    // unused.
                    for (int jt = 1; jt <= pn; jt++)
                    {
                        int jn = StructuralModelAnalysisBridge.GetShellJointNo(i, jt);
                        if (!StructuralModelAnalysisBridge.TryGetJoint(jn, out var jj) || jj == null) continue;
                        // The distance is measured against the plane coefficients bound by
                        // TryBindElevPlane, so it refers to this viewport's plane.
                        if (Math.Abs(DROWcls.ElevationPlaneDistance(jj.X, jj.Y, jj.Z)) > tol) continue;
                        npt++;
                        sx[npt] = jj.X;
                        sy[npt] = jj.Y;
                        sz[npt] = jj.Z;
                    }
                    if (npt == 0) continue;

                    int color = ShellKindColor(sh);
                    string layer = ShellKindLayer(sh);
                    bool solid = vp.ShowSolid;
                    // When only some corners lie on the plane, the shell is cut edge-on, and only
                    // the segment between the first two on-plane corners is drawn; solid walls get
                    // a thick strip. A single on-plane corner draws nothing.
                    if (npt >= 2 && npt < pn)
                    {
                        MapElevPoint(hasAxis, ox, oy, ux, uy, sx[1], sy[1], sz[1], out double c0, out double z0);
                        MapElevPoint(hasAxis, ox, oy, ux, uy, sx[2], sy[2], sz[2], out double c1, out double z1);
                        if (solid && ShellKind(sh) == 2)
                        {
                            // Wall thickness comes from the wall section matched to the shell's
                            // section index, with 0.2 as the default and 0.05 as the minimum.
                            double th = 0.2;
                            try
                            {
                                int sec = StructuralModelAnalysisBridge.GetShellSection(i);
                                if (WallStoreAccess.TryGetWall(sec, out var w) && w != null)
                                    th = Math.Max(0.05, w.Thickness);
                            }
                            catch { }
                            AddThickSeg(g, c0, z0, c1, z1, th, color, layer, true);
                        }
                        else
                            g.Add(c0, z0, c1, z1, color, layer);
                    }
                    else if (npt == pn)
                    {
                        // With every corner on the plane, the shell faces the view and its full
                        // outline is drawn, closing from the last corner back to the first.
                        for (int s = 1; s <= npt; s++)
                        {
                            int t = s < npt ? s + 1 : 1;
                            MapElevPoint(hasAxis, ox, oy, ux, uy, sx[s], sy[s], sz[s], out double c0, out double z0);
                            MapElevPoint(hasAxis, ox, oy, ux, uy, sx[t], sy[t], sz[t], out double c1, out double z1);
                            g.Add(c0, z0, c1, z1, color, layer);
                        }
                    }
                }
            }
            catch { }
        }

        private static void AddElevArchWalls(SheetViewGeom g, SheetViewport vp, bool hasAxis,
            double ox, double oy, double ux, double uy, bool usePlane)
        {
            // Architectural walls need the bound plane, a viewport and its wall switch.
            if (!usePlane || vp == null || !vp.ShowWalls) return;
            try
            {
                double tol = ElevCutTol();
                int count = StructuralModelStore.Instance.Model.ShellArchElements.Count;
                for (int i = 1; i <= count; i++)
                {
                    if (!ShellArchStoreAccess.TryGetShellArch(i, out var wall) || wall == null) continue;
                    if (wall.Visible != 0) continue;
                    if (wall.PointXReal == null || wall.PointYReal == null || wall.PointZReal == null) continue;
                    int pn = wall.PointNumbers;
                    if (pn < 2) continue;
                    // The point arrays are 1-based, so each must have a slot at index pn.
                    if (!(wall.PointXReal.Length > pn && wall.PointYReal.Length > pn && wall.PointZReal.Length > pn)) continue;

                    // Require EVERY rectangle face on the active elevation slice.
                    // A drawn/live wall can touch an axis while the other leg shares no grid point.
                    bool coplanar = true;
                    // Every edge of the outline, the closing one included, must lie on the
                    // elevation plane. A single edge off the plane excludes the wall.
                    for (int s = 1; s <= pn; s++)
                    {
                        int t = s < pn ? s + 1 : 1;
                        if (!DROWcls.SegmentOnElevationDiagramPlane(
                                wall.PointXReal[s], wall.PointYReal[s], wall.PointZReal[s],
                                wall.PointXReal[t], wall.PointYReal[t], wall.PointZReal[t], tol))
                        {
                            coplanar = false;
                            break;
                        }
                    }
                    if (!coplanar) continue;

                    // Each edge is mapped to sheet space and drawn as a yellow outline segment on
                    // the WALLS layer.
                    for (int s = 1; s <= pn; s++)
                    {
                        int t = s < pn ? s + 1 : 1;
                        MapElevPoint(hasAxis, ox, oy, ux, uy,
                            wall.PointXReal[s], wall.PointYReal[s], wall.PointZReal[s], out double s1, out double z1);
                        MapElevPoint(hasAxis, ox, oy, ux, uy,
                            wall.PointXReal[t], wall.PointYReal[t], wall.PointZReal[t], out double s2, out double z2);
                        g.Add(s1, z1, s2, z2, BeamDxfDocument.ColorYellow, "WALLS");
                    }
                }
            }
            catch { }
        }

        // ======================================================================
        //  STRUCTURAL ELEMENTS — 3D PERSPECTIVE (true isometric solids)
        // ======================================================================

        private static void AddIsoFrames(SheetViewGeom g, SheetViewport vp, double cy, double sy, double cp, double sp)
        {
            ForEachVisibleFrame((i, a, b) =>
            {
                int fk = ClassifyFrame(i, a, b);
                if (!WantFrameKind(vp, fk)) return;
                int color = FrameKindColor(fk);
                // Solid mode draws a box per member, sized by its section; otherwise only the
                // projected centreline is drawn.
                if (vp.ShowSolid)
                    AddMemberBoxIso(g, i, a, b, cy, sy, cp, sp, color);
                else
                {
                    Iso(a.X, a.Y, a.Z, cy, sy, cp, sp, out double u1, out double v1);
                    Iso(b.X, b.Y, b.Z, cy, sy, cp, sp, out double u2, out double v2);
                    g.Add(u1, v1, u2, v2, color, "FRAMES");
                }
            });
        }

        private static void ForEachVisibleFrame(System.Action<int, StructuralJoint, StructuralJoint> emit)
        {
            // Frames and joints are numbered from 1. A frame reaches emit only when it resolves,
            // its Visible flag is 0 and both end joints resolve. If the frame count cannot be
            // read, nothing is emitted.
            int n = 0;
            try { n = StructuralModelAnalysisBridge.GetFrameCount(); }
            catch { return; }
            for (int i = 1; i <= n; i++)
            {
                if (!StructuralModelAnalysisBridge.TryGetFrame(i, out var f) || f == null) continue;
                if (f.Visible != 0) continue;
                if (!StructuralModelAnalysisBridge.TryGetJoint(f.StartJointIndex, out var ja) || ja == null) continue;
                if (!StructuralModelAnalysisBridge.TryGetJoint(f.EndJointIndex, out var jb) || jb == null) continue;
                emit(i, ja, jb);
            }
        }

        /// <summary>1 beam / 2 column / 3 brace — ETABS often leaves type 0; infer for layout filters.</summary>
        private static int ClassifyFrame(int frameIndex, StructuralJoint a, StructuralJoint b)
        {
            int t = 0;
            try { t = StructuralModelAnalysisBridge.GetFrameType(frameIndex); }
            catch { }
            // A stored type of 1, 2 or 3 is returned as is; otherwise the shape decides. For
            // example, dz = 3 over dxy = 0.5 is a column because 3 > 0.6 and 3 > 0.2. dz = 1 over
            // dxy = 4 is a brace, and a flat member is a beam.
            if (t == 1 || t == 2 || t == 3) return t;
            double dz = Math.Abs(b.Z - a.Z);
            double dxy = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            if (dz > dxy * 1.2 && dz > 0.2) return 2;
            if (dz > 0.2 && dxy > 0.2) return 3;
            return 1;
        }

        private static bool WantFrameKind(SheetViewport vp, int kind)
        {
            if (vp == null || !vp.ShowStructural) return false;
            // Kind 2 follows the column switch and kind 3 the brace switch. Every other kind, 0
            // included, follows the beam switch.
            if (kind == 2) return vp.ShowColumns;
            if (kind == 3) return vp.ShowBraces;
            return vp.ShowBeams;
        }

        private static int FrameKindColor(int kind)
        {
            // Columns are green and braces yellow; every other kind is cyan, the same colours the
            // plan path uses for its frames.
            if (kind == 2) return BeamDxfDocument.ColorGreen;
            if (kind == 3) return BeamDxfDocument.ColorYellow;
            return BeamDxfDocument.ColorCyan;
        }

        /// <summary>1 slab / 2 wall / 4 footing — prefers resolved <see cref="StructuralShellElement.LegacyType"/> / <see cref="StructuralShellElement.Type"/>.</summary>
        private static int ShellKind(StructuralShellElement sh)
        {
            if (sh == null) return 1;
            int lt = sh.LegacyType;
            // Legacy type 4 wins and gives a footing. Otherwise legacy 2 or the Wall type gives 2,
            // and everything else, including a null shell, counts as a slab.
            if (lt == 4) return 4;
            if (lt == 2 || sh.Type == ShellType.Wall) return 2;
            if (lt == 1 || sh.Type == ShellType.Slab) return 1;
            return 1;
        }

        private static bool WantShell(SheetViewport vp, StructuralShellElement sh)
        {
            if (vp == null || !vp.ShowStructural) return false;
            // Picks the visibility switch for the shell kind (footings, walls or slabs); all of
            // them sit under the structural switch.
            int k = ShellKind(sh);
            if (k == 4) return vp.ShowFootings;
            if (k == 2) return vp.ShowWalls;
            return vp.ShowSlabs;
        }

        private static int ShellKindColor(StructuralShellElement sh)
        {
            int k = ShellKind(sh);
            // Footings and walls share yellow; slabs and any other kind are cyan.
            if (k == 4) return BeamDxfDocument.ColorYellow;
            if (k == 2) return BeamDxfDocument.ColorYellow;
            return BeamDxfDocument.ColorCyan;
        }

        private static string ShellKindLayer(StructuralShellElement sh)
        {
            // The layer name comes from the same kind as the colour, so a shell's colour and layer
            // always agree.
            int k = ShellKind(sh);
            if (k == 4) return "FOOTINGS";
            if (k == 2) return "WALLS";
            return "SLABS";
        }

        // ======================================================================
        //  SCHEMATIC GRAPHICS — PLAN (top view)
        // ======================================================================

        private static void AddPlanGraphicsForStory(SheetViewGeom g, SheetViewport vp, int story)
        {
            try
            {
                // Guid.Empty means the viewport cannot keep its own snapshot, so the remember and
                // fallback steps are skipped.
                Guid vid = vp != null ? vp.Id : Guid.Empty;
                double storyZ = StoryZ(story);
                // Sources are tried in order: the live model collections when they hold this
                // story, then the document's saved plan set, then the last snapshot stored for
                // this viewport. The first source that applies wins.
                if (ForSchemes.LoadedPlanArchStory == story)
                {
                    AddLivePlanGraphics(g, storyZ);
                    if (vid != Guid.Empty)
                    {
                        // Recording the live graphics under this viewport lets it use them as its
                        // fallback once another story is loaded.
                        try { SheetViewportPlanSnap.RememberFromLive(vid, story); } catch { }
                    }
                    return;
                }

                if (GraphicDocument.TryGetPlanSet(story, out var docSet) && docSet != null && docSet.HasAny)
                {
                    AddGraphicSetPlan(g, docSet, false, 0, 0, 0, 0, storyZ);
                    if (vid != Guid.Empty)
                        SheetViewportPlanSnap.Remember(vid, story, docSet);
                    return;
                }

                // As a last resort, a snapshot kept for this viewport and story from an earlier
                // pass is drawn.
                if (vid != Guid.Empty && SheetViewportPlanSnap.TryGet(vid, story, out var snap))
                    AddGraphicSetPlan(g, snap, false, 0, 0, 0, 0, storyZ);
            }
            catch { }
        }

        private static void AddLivePlanGraphics(SheetViewGeom g, double storyZ)
        {
            try
            {
                // Reads the model's plan collections. Only dimensions are filtered by story Z; the
                // other kinds are drawn as loaded.
                var m = StructuralModelStore.Instance.Model;
                AddGraphicLinesCol(g, m.GraphicLines, true);
                AddGraphicCirclesCol(g, m.GraphicCircles);
                AddGraphicArchesCol(g, m.GraphicArches);
                AddGraphicEllipsesCol(g, m.GraphicEllipses);
                AddGraphicArchEllipsesCol(g, m.GraphicArchEllipses);
                AddGraphicTextsCol(g, m.GraphicTexts);
                AddGraphicDimsCol(g, m.GraphicDimensions, storyZ);
                AddGraphicRegionsCol(g, m.GraphicRegions);
                AddGraphicPolysCol(g, m.GraphicPolyLines);
            }
            catch { }
        }

        private static void AddGraphicSetPlan(SheetViewGeom g, GraphicSet set, bool elev, double ox, double oy, double ux, double uy)
        {
            // Overload for callers without a story: NaN turns off the dimension story filter.
            AddGraphicSetPlan(g, set, elev, ox, oy, ux, uy, double.NaN);
        }

        /// <param name="storyZ">Story floor Z (or NaN to skip story filter). Applied to dimensions in plan.</param>
        private static void AddGraphicSetPlan(SheetViewGeom g, GraphicSet set, bool elev, double ox, double oy, double ux, double uy, double storyZ)
        {
            if (set == null) return;

            // Entity kinds are emitted in a fixed order: lines, circles, arcs, ellipses,
            // elliptical arcs, texts, dimensions, regions and polylines. Lines that belong to a
            // polyline are skipped because the polyline draws them.
            if (set.Lines != null)
                for (int i = 0; i < set.Lines.Count; i++)
                    AddOneLine(g, set.Lines[i], true, elev, ox, oy, ux, uy);
            if (set.Circles != null)
                for (int i = 0; i < set.Circles.Count; i++)
                    AddOneCircle(g, set.Circles[i], elev, ox, oy, ux, uy);
            if (set.Arches != null)
                for (int i = 0; i < set.Arches.Count; i++)
                    AddOneArch(g, set.Arches[i], elev, ox, oy, ux, uy);
            if (set.Ellipses != null)
                for (int i = 0; i < set.Ellipses.Count; i++)
                    AddOneEllipse(g, set.Ellipses[i], elev, ox, oy, ux, uy);
            if (set.ArchEllipses != null)
                for (int i = 0; i < set.ArchEllipses.Count; i++)
                    AddOneArchEllipse(g, set.ArchEllipses[i], elev, ox, oy, ux, uy);
            if (set.Texts != null)
                for (int i = 0; i < set.Texts.Count; i++)
                    AddOneText(g, set.Texts[i], elev, ox, oy, ux, uy);
            if (set.Dimensions != null)
                for (int i = 0; i < set.Dimensions.Count; i++)
                {
                    var dim = set.Dimensions[i];
                    // The story filter applies only in plan and only when storyZ is a number.
                    if (!elev && !double.IsNaN(storyZ) && !DimOnStory(dim, storyZ))
                        continue;
                    AddOneDim(g, dim, elev, ox, oy, ux, uy);
                }
            if (set.Regions != null)
                for (int i = 0; i < set.Regions.Count; i++)
                    AddOneRegion(g, set.Regions[i], elev, ox, oy, ux, uy);
            if (set.PolyLines != null)
                for (int i = 0; i < set.PolyLines.Count; i++)
                    AddOnePoly(g, set.PolyLines[i], elev, ox, oy, ux, uy);
        }

        // ======================================================================
        //  SCHEMATIC GRAPHICS — ELEVATION
        // ======================================================================

        private static void AddElevGraphics(SheetViewGeom g, SheetViewport vp, bool hasAxis, double ox, double oy, double ux, double uy)
        {
            int elevN = vp != null ? vp.ElevGridLineId : 0;
            // Resolves the grid line id for this elevation the same way the label and axis code
            // do.
            if (elevN < 1 && vp != null && vp.ElevIndex >= 1 && Myglobals.elevGridLine != null && vp.ElevIndex < Myglobals.elevGridLine.Length)
                elevN = Myglobals.elevGridLine[vp.ElevIndex];
            try
            {
                // The live elevation collections are used when an elevation is loaded and this
                // view either has no grid line id or shows the loaded one. Otherwise the
                // document's saved set for the grid line is used; with no id, nothing is drawn.
                if (ForSchemes.LoadedElevArchN > 0 && (elevN < 1 || ForSchemes.LoadedElevArchN == elevN))
                {
                    var m = StructuralModelStore.Instance.Model;
                    AddGraphicLinesColE(g, m.GraphicLinesE, true, ox, oy, ux, uy);
                    AddGraphicCirclesColE(g, m.GraphicCirclesE, true, ox, oy, ux, uy);
                    AddGraphicArchesColE(g, m.GraphicArchesE, true, ox, oy, ux, uy);
                    AddGraphicEllipsesColE(g, m.GraphicEllipsesE, true, ox, oy, ux, uy);
                    AddGraphicArchEllipsesColE(g, m.GraphicArchEllipsesE, true, ox, oy, ux, uy);
                    AddGraphicTextsColE(g, m.GraphicTextsE, true, ox, oy, ux, uy);
                    AddGraphicDimsColE(g, m.GraphicDimensionsE, true, ox, oy, ux, uy);
                    AddGraphicRegionsColE(g, m.GraphicRegionsE, true, ox, oy, ux, uy);
                    AddGraphicPolysColE(g, m.GraphicPolyLinesE, true, ox, oy, ux, uy);
                }
                else if (elevN > 0 && GraphicDocument.TryGetElevSet(elevN, out var ae) && ae != null)
                    AddGraphicSetPlan(g, ae, true, ox, oy, ux, uy);
            }
            catch { }
        }

        // ----- shared low-level helpers -----
        private static bool LayerOn(int layer)
        {
            // Layer 0 and negative layers count as visible, and so does any layer whose lookup
            // throws, so a failed lookup keeps the entity.
            try { if (layer < 1) return true; return LayerObject.Visible[layer]; }
            catch { return true; }
        }

        private static int GraphicInk(string color, int layer)
        {
            try
            {
                // Resolves the entity's colour together with its layer, then reduces it to a
                // colour index. Any failure yields white.
                Color c = GraphicDrawStyle.ResolveEntityColor(color, layer);
                return RgbToAci(c);
            }
            catch { return BeamDxfDocument.ColorWhite; }
        }

        private static int GraphicInkOrSelected(int selected, string color, int layer)
        {
            // Selected entities use index 5 in place of their own colour.
            if (selected != 0) return 5;
            return GraphicInk(color, layer);
        }

        private static void AddGfxSeg(SheetViewGeom g, double x1, double y1, double x2, double y2, int col, bool selected)
        {
            g.Add(x1, y1, x2, y2, col, "GRAPHICS", true, null, false, selected);
        }

        /// <summary>Map a 24-bit colour to the nearest AutoCAD legacy colour index so 2D DXF stays legible.</summary>
        private static int RgbToAci(Color c)
        {
            // Tests run in order and the first match wins: transparent gives 7, strong reds 1,
            // yellows 2, greens 3, cyans 4, blues 5, magentas 6, near-white and near-black 7,
            // remaining greys 8, and anything else 7. For example, (200,50,50) gives 1, and
            // (128,128,128) fails every hue test and gives 8.
            if (c.A == 0) return 7;
            if (c.R > 180 && c.G < 90 && c.B < 90) return 1;
            if (c.R > 170 && c.G > 150 && c.B < 90) return 2;
            if (c.G > 140 && c.R < 110 && c.B < 110) return 3;
            if (c.B > 140 && c.G > 100 && c.R < 90) return 4;
            if (c.B > 150 && c.R < 90 && c.G < 110) return 5;
            if (c.R > 140 && c.B > 100 && c.G < 110) return 6;
            if (c.R > 200 && c.G > 200 && c.B > 200) return 7;
            if (c.R < 45 && c.G < 45 && c.B < 45) return 7;
            if (Math.Abs(c.R - c.G) < 25 && Math.Abs(c.G - c.B) < 25) return 8;
            return 7;
        }

        private static void MapXy(bool elev, double ox, double oy, double ux, double uy, double x, double y, double z, out double px, out double py)
        {
            // Plan mode keeps X and Y. Elevation mode puts Z on the vertical; the horizontal is
            // the distance along the axis, or plain X when the axis vector is zero.
            if (!elev) { px = x; py = y; return; }
            if (ux * ux + uy * uy < 1e-16) { px = x; py = z; return; }
            double sAlong, dIgnore;
            ProjectOnAxis(ox, oy, ux, uy, x, y, out sAlong, out dIgnore);
            px = sAlong;
            py = z;
        }

        private static void AddChain(SheetViewGeom g, double[] xs, double[] ys, int n, bool closed, int color)
        { AddChain(g, xs, ys, n, closed, color, false); }
        private static void AddChain(SheetViewGeom g, double[] xs, double[] ys, int n, bool closed, int color, bool selected)
        {
            // n points give n - 1 segments. A closed chain of at least three points adds the
            // closing segment.
            if (xs == null || ys == null || n < 2) return;
            for (int i = 0; i < n - 1; i++)
                AddGfxSeg(g, xs[i], ys[i], xs[i + 1], ys[i + 1], color, selected);
            if (closed && n >= 3)
                AddGfxSeg(g, xs[n - 1], ys[n - 1], xs[0], ys[0], color, selected);
        }

        private static void AddArcChain(SheetViewGeom g, double cx, double cy, double r, double a0Deg, double sweepDeg, int color, bool closed)
        { AddArcChain(g, cx, cy, r, a0Deg, sweepDeg, color, closed, false); }
        private static void AddArcChain(SheetViewGeom g, double cx, double cy, double r, double a0Deg, double sweepDeg, int color, bool closed, bool selected)
        {
            if (r < 1e-9) return;
            double a0 = a0Deg * Math.PI / 180.0;
            double sweep = sweepDeg * Math.PI / 180.0;
            // A zero sweep on a closed arc means a full circle.
            if (Math.Abs(sweep) < 1e-8 && closed) sweep = 2.0 * Math.PI;
            // The segment count scales with the sweep, 48 for a full turn, with 8 as the minimum
            // and 96 as the maximum. For example, a 90-degree arc gives 12 segments and 13 points.
            int n = Math.Max(8, (int)(48.0 * Math.Abs(sweep) / (2.0 * Math.PI)));
            if (n > 96) n = 96;
            var xs = new double[n + 1];
            var ys = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                double a = a0 + sweep * i / n;
                xs[i] = cx + r * Math.Cos(a);
                ys[i] = cy + r * Math.Sin(a);
            }
            AddChain(g, xs, ys, n + 1, closed, color, selected);
        }

        private static void AddEllipseChain(SheetViewGeom g, double cx, double cy, double rx, double ry,
            double rotDeg, double a0Deg, double sweepDeg, int color, bool closed)
        {
            // An ellipse with both radii zero draws nothing. A single zero radius is lifted to
            // 1e-9, so a flat ellipse still draws as a line.
            if (rx < 1e-9 && ry < 1e-9) return;
            if (rx < 1e-9) rx = 1e-9;
            if (ry < 1e-9) ry = 1e-9;
            double rot = rotDeg * Math.PI / 180.0;
            double cr = Math.Cos(rot), sr = Math.Sin(rot);
            double a0 = a0Deg * Math.PI / 180.0;
            double sweep = sweepDeg * Math.PI / 180.0;
            // Unlike AddArcChain, any zero sweep becomes a full turn here, whether the chain is
            // closed or not.
            if (Math.Abs(sweep) < 1e-8) sweep = 2.0 * Math.PI;
            int n = Math.Max(8, (int)(48.0 * Math.Abs(sweep) / (2.0 * Math.PI)));
            if (n > 96) n = 96;
            var xs = new double[n + 1];
            var ys = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                double a = a0 + sweep * i / n;
                double ex = rx * Math.Cos(a);
                double ey = ry * Math.Sin(a);
                // Each point on the axis-aligned ellipse is rotated by rotDeg about the centre.
                xs[i] = cx + ex * cr - ey * sr;
                ys[i] = cy + ex * sr + ey * cr;
            }
            AddChain(g, xs, ys, n + 1, closed, color);
        }

        private static void AddOneLine(SheetViewGeom g, StructuralGraphicLine ln, bool skipPoly, bool elev, double ox, double oy, double ux, double uy)
        {
            // Skips hidden lines, lines on hidden layers and, when skipPoly is set, lines owned by
            // a polyline.
            if (ln == null || ln.Visible != 0) return;
            if (skipPoly && ln.InPolyLine != 0) return;
            if (!LayerOn(ln.InLayer)) return;
            int col = GraphicInkOrSelected(ln.Selected, ln.Color, ln.InLayer);
            MapXy(elev, ox, oy, ux, uy, ln.X1Real, ln.Y1Real, ln.Z1Real, out double x1, out double y1);
            MapXy(elev, ox, oy, ux, uy, ln.X2Real, ln.Y2Real, ln.Z2Real, out double x2, out double y2);
            AddGfxSeg(g, x1, y1, x2, y2, col, ln.Selected != 0);
        }

        private static void AddOneCircle(SheetViewGeom g, StructuralGraphicCircle e, bool elev, double ox, double oy, double ux, double uy)
        {
            if (e == null || e.Visible != 0) return;
            if (!LayerOn(e.InLayer)) return;
            // Stored Diameter is the full diameter; drawing radius = dia/2.
            double r = e.Diameter * 0.5;
            int col = GraphicInkOrSelected(e.Selected, e.Color, e.InLayer);
            bool sel = e.Selected != 0;
            if (!elev)
            {
                AddArcChain(g, e.XReal, e.YReal, r, 0, 360, col, true, sel);
            }
            else
            {
                // In elevation the circle is laid in the vertical plane through the axis
                // direction: the cosine term runs along (ux, uy) and the sine term along Z. With a
                // unit axis it projects to a true circle of radius r around the projected centre.
                int n = 48;
                var xs = new double[n];
                var ys = new double[n];
                for (int i = 0; i < n; i++)
                {
                    double a = i * (2.0 * Math.PI / n);
                    MapXy(true, ox, oy, ux, uy,
                        e.XReal + r * Math.Cos(a) * ux,
                        e.YReal + r * Math.Cos(a) * uy,
                        e.ZReal + r * Math.Sin(a),
                        out xs[i], out ys[i]);
                }
                AddChain(g, xs, ys, n, true, col, sel);
            }
        }

        private static void AddOneArch(SheetViewGeom g, StructuralGraphicArch e, bool elev, double ox, double oy, double ux, double uy)
        {
            if (e == null || e.Visible != 0) return;
            if (!LayerOn(e.InLayer)) return;
            // Arcs owned by a polyline are drawn by that polyline instead.
            if (e.InPolyLine != 0) return;
            double r = e.Diameter * 0.5;
            int col = GraphicInkOrSelected(e.Selected, e.Color, e.InLayer);
            bool sel = e.Selected != 0;
            if (!elev)
            {
                // Angle1 is the start angle and Angle2 is passed as the sweep, both in degrees.
                AddArcChain(g, e.XReal, e.YReal, r, e.Angle1, e.Angle2, col, false, sel);
            }
            else
            {
                double a0 = e.Angle1 * Math.PI / 180.0;
                double sw = e.Angle2 * Math.PI / 180.0;
                // Elevation arcs use the same vertical-plane construction as circles, with a
                // segment count scaled by the sweep.
                int n = Math.Max(8, (int)(48.0 * Math.Abs(sw) / (2.0 * Math.PI)));
                var xs = new double[n + 1];
                var ys = new double[n + 1];
                for (int i = 0; i <= n; i++)
                {
                    double a = a0 + sw * i / n;
                    MapXy(true, ox, oy, ux, uy,
                        e.XReal + r * Math.Cos(a) * ux,
                        e.YReal + r * Math.Cos(a) * uy,
                        e.ZReal + r * Math.Sin(a),
                        out xs[i], out ys[i]);
                }
                AddChain(g, xs, ys, n + 1, false, col);
            }
        }

        private static void AddOneEllipse(SheetViewGeom g, StructuralGraphicEllipse e, bool elev, double ox, double oy, double ux, double uy)
        {
            if (e == null || e.Visible != 0) return;
            if (!LayerOn(e.InLayer)) return;
            int col = GraphicInkOrSelected(e.Selected, e.Color, e.InLayer);
            if (!elev)
            {
                // Stored axes are full diameters; draw with semi-axes = dia/2.
                AddEllipseChain(g, e.XReal, e.YReal, e.Diameter1 * 0.5, e.Diameter2 * 0.5,
                    e.RotatedAngle, 0, 360, col, true);
            }
            else
            {
                // Elevation ellipses lay the rotated ellipse in the vertical plane of the axis:
                // its local X runs along (ux, uy) and its local Y along Z.
                double rxh = e.Diameter1 * 0.5;
                double ryh = e.Diameter2 * 0.5;
                double rot = e.RotatedAngle * Math.PI / 180.0;
                double cr = Math.Cos(rot), sr = Math.Sin(rot);
                int n = 48;
                var xs = new double[n];
                var ys = new double[n];
                for (int i = 0; i < n; i++)
                {
                    double t = i * (2.0 * Math.PI / n);
                    double ex = rxh * Math.Cos(t);
                    double ey = ryh * Math.Sin(t);
                    double px = ex * cr - ey * sr;
                    double py = ex * sr + ey * cr;
                    MapXy(true, ox, oy, ux, uy, e.XReal + px * ux, e.YReal + px * uy, e.ZReal + py,
                        out xs[i], out ys[i]);
                }
                AddChain(g, xs, ys, n, true, col);
            }
        }

        private static void AddOneArchEllipse(SheetViewGeom g, StructuralGraphicArchEllipse e, bool elev, double ox, double oy, double ux, double uy)
        {
            if (e == null || e.Visible != 0) return;
            if (!LayerOn(e.InLayer)) return;
            int col = GraphicInkOrSelected(e.Selected, e.Color, e.InLayer);
            if (!elev)
            {
                // Elliptical arcs in plan pass Angle1 as the start and Angle2 as the sweep, and
                // the chain is left open.
                AddEllipseChain(g, e.XReal, e.YReal, e.Diameter1 * 0.5, e.Diameter2 * 0.5,
                    e.RotatedAngle, e.Angle1, e.Angle2, col, false);
            }
            else
            {
                double rxh = e.Diameter1 * 0.5;
                double ryh = e.Diameter2 * 0.5;
                double rot = e.RotatedAngle * Math.PI / 180.0;
                double cr = Math.Cos(rot), sr = Math.Sin(rot);
                double a0 = e.Angle1 * Math.PI / 180.0;
                double sw = e.Angle2 * Math.PI / 180.0;
                int n = Math.Max(8, (int)(48.0 * Math.Abs(sw) / (2.0 * Math.PI)));
                var xs = new double[n + 1];
                var ys = new double[n + 1];
                for (int i = 0; i <= n; i++)
                {
                    double t = a0 + sw * i / n;
                    double ex = rxh * Math.Cos(t);
                    double ey = ryh * Math.Sin(t);
                    double px = ex * cr - ey * sr;
                    double py = ex * sr + ey * cr;
                    MapXy(true, ox, oy, ux, uy, e.XReal + px * ux, e.YReal + px * uy, e.ZReal + py,
                        out xs[i], out ys[i]);
                }
                AddChain(g, xs, ys, n + 1, false, col);
            }
        }

        private static void AddOneText(SheetViewGeom g, StructuralGraphicText t, bool elev, double ox, double oy, double ux, double uy)
        {
            if (t == null || t.Visible != 0) return;
            if (!LayerOn(t.InLayer)) return;
            // Empty strings are skipped because there is nothing to place.
            if (string.IsNullOrEmpty(t.Val)) return;
            int col = GraphicInkOrSelected(t.Selected, t.Color, t.InLayer);
            MapXy(elev, ox, oy, ux, uy, t.XReal, t.YReal, t.ZReal, out double x, out double y);
            g.AddText(x, y, t.Val, t.Size, t.RotatedAngle, col, "GRAPHICS");
        }

        private static void AddOneDim(SheetViewGeom g, StructuralGraphicDimension d, bool elev, double ox, double oy, double ux, double uy)
        {
            if (d == null || d.Visible != 0) return;
            if (!LayerOn(d.InLayer)) return;
            int col = GraphicInkOrSelected(d.Selected, d.Color, d.InLayer);
            // User-set count (2–4) from Draw Dimension; never draw the full preallocated
            // line array when only a couple of segments are used.
            int n = d.LineNumber;
            // A LineNumber below 1 falls back to 4 segments.
            if (n < 1) n = 4;
            if (d.X1Real == null || d.Y1Real == null) return;
            // The arrays are 1-based, so the usable count is each length minus 1. For example,
            // LineNumber 2 with arrays of length 5 draws segments 1 and 2. A missing Z defaults to
            // 0.
            int lines = Math.Min(n, Math.Min(d.X1Real.Length - 1, d.X2Real.Length - 1));
            for (int i = 1; i <= lines; i++)
            {
                MapXy(elev, ox, oy, ux, uy, d.X1Real[i], d.Y1Real[i], (d.Z1Real != null && i < d.Z1Real.Length) ? d.Z1Real[i] : 0, out double x1, out double y1);
                MapXy(elev, ox, oy, ux, uy, d.X2Real[i], d.Y2Real[i], (d.Z2Real != null && i < d.Z2Real.Length) ? d.Z2Real[i] : 0, out double x2, out double y2);
                AddGfxSeg(g, x1, y1, x2, y2, col, d.Selected != 0);
            }
            // The label is the stored value rounded to Myglobals.RoundingL decimals and placed at
            // the text anchor. A text size of 0 falls back to 0.2.
            string txt = Math.Round(d.Val, Myglobals.RoundingL).ToString();
            MapXy(elev, ox, oy, ux, uy, d.TextXReal, d.TextYReal, d.TextZReal, out double tx, out double ty);
            double ts = d.TextSize > 1e-6 ? d.TextSize : 0.2;
            g.AddText(tx, ty, txt, ts, 0, col, "GRAPHICS");
        }

        private static void AddOneRegion(SheetViewGeom g, StructuralGraphicRegion r, bool elev, double ox, double oy, double ux, double uy)
        {
            if (r == null || r.Visible != 0) return;
            if (!LayerOn(r.InLayer)) return;
            int n = r.PointNumbers;
            if (n < 3 || r.XReal == null || r.YReal == null) return;
            // Points are copied from the 1-based region arrays into 0-based sheet arrays. Fewer
            // than three usable points draws nothing.
            int cnt = Math.Min(n, Math.Min(r.XReal.Length - 1, r.YReal.Length - 1));
            if (cnt < 3) return;
            var xs = new double[cnt];
            var ys = new double[cnt];
            for (int i = 1; i <= cnt; i++)
                MapXy(elev, ox, oy, ux, uy, r.XReal[i], r.YReal[i], (r.ZReal != null && i < r.ZReal.Length) ? r.ZReal[i] : 0, out xs[i - 1], out ys[i - 1]);
            int col = GraphicInkOrSelected(r.Selected, r.ForeColor, r.InLayer);
            g.AddPoly(xs, ys, col, "GRAPHICS", true, true);
        }

        private static void AddOnePoly(SheetViewGeom g, StructuralGraphicPolyLine p, bool elev, double ox, double oy, double ux, double uy)
        {
            if (p == null || p.VertexCount < 2 || p.VertexX == null || p.VertexY == null) return;
            int n = p.VertexCount;
            // Polyline vertices are 0-based. A closed polyline draws n segments, the last one
            // wrapping to vertex 0; an open one draws n - 1.
            int closedSegs = p.IsClosed != 0 ? n : n - 1;
            // Polylines ignore any stored colour: a selected one gets 5, any other gets 7.
            int col = p.Selected != 0 ? 5 : 7;
            bool sel = p.Selected != 0;
            for (int i = 0; i < closedSegs; i++)
            {
                int j = i + 1;
                if (j >= n) j = 0;
                double x1 = p.VertexX[i], y1 = p.VertexY[i];
                double x2 = p.VertexX[j], y2 = p.VertexY[j];
                double z1 = (p.VertexZ != null && i < p.VertexZ.Length) ? p.VertexZ[i] : 0;
                // A missing end Z falls back to the start Z. A missing bulge falls back to 0,
                // which draws a straight segment.
                double z2 = (p.VertexZ != null && j < p.VertexZ.Length) ? p.VertexZ[j] : z1;
                double bulge = (p.Bulge != null && i < p.Bulge.Length) ? p.Bulge[i] : 0;
                if (Math.Abs(bulge) < 1e-8)
                {
                    MapXy(elev, ox, oy, ux, uy, x1, y1, z1, out double a, out double b);
                    MapXy(elev, ox, oy, ux, uy, x2, y2, z2, out double c, out double d);
                    AddGfxSeg(g, a, b, c, d, col, sel);
                }
                else
                {
                    // A nonzero bulge becomes an arc whose start and sweep come back in degrees,
                    // the units AddArcChain takes.
                    GraphicPolyLineGeom.ArcFromBulge(x1, y1, x2, y2, bulge,
                        out double cx, out double cy, out double r, out double a0, out double sweep);
                    if (!elev)
                        AddArcChain(g, cx, cy, r, a0, sweep, col, false, sel);
                    else
                    {
                        // In elevation the arc is sampled in plan at the start vertex's Z, and
                        // each sample is projected onto the axis.
                        int n2 = Math.Max(8, (int)(48.0 * Math.Abs(sweep) / 360.0));
                        double a0r = a0 * Math.PI / 180.0;
                        double swr = sweep * Math.PI / 180.0;
                        var xs = new double[n2 + 1];
                        var ys = new double[n2 + 1];
                        for (int k = 0; k <= n2; k++)
                        {
                            double a = a0r + swr * k / n2;
                            MapXy(true, ox, oy, ux, uy, cx + r * Math.Cos(a), cy + r * Math.Sin(a), z1, out xs[k], out ys[k]);
                        }
                        AddChain(g, xs, ys, n2 + 1, false, col);
                    }
                }
            }
        }

        // ----- collection adapters (legacy global and per-elevation E-suffixed) -----
        private static void AddGraphicLinesCol(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicLine> col, bool skipPoly)
        {
            // The plan adapters walk the 1-based collection, skip slots that do not resolve, and
            // pass elev false with a zero axis.
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var ln)) continue;
                AddOneLine(g, ln, skipPoly, false, 0, 0, 0, 0);
            }
        }
        private static void AddGraphicCirclesCol(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicCircle> col)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var e)) continue;
                AddOneCircle(g, e, false, 0, 0, 0, 0);
            }
        }
        private static void AddGraphicArchesCol(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicArch> col)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var e)) continue;
                AddOneArch(g, e, false, 0, 0, 0, 0);
            }
        }
        private static void AddGraphicEllipsesCol(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicEllipse> col)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var e)) continue;
                AddOneEllipse(g, e, false, 0, 0, 0, 0);
            }
        }
        private static void AddGraphicArchEllipsesCol(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicArchEllipse> col)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var e)) continue;
                AddOneArchEllipse(g, e, false, 0, 0, 0, 0);
            }
        }
        private static void AddGraphicTextsCol(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicText> col)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var t)) continue;
                AddOneText(g, t, false, 0, 0, 0, 0);
            }
        }
        private static void AddGraphicDimsCol(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicDimension> col)
        { AddGraphicDimsCol(g, col, double.NaN); }
        private static void AddGraphicDimsCol(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicDimension> col, double storyZ)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var d)) continue;
                // A NaN storyZ disables the story test.
                if (!double.IsNaN(storyZ) && !DimOnStory(d, storyZ)) continue;
                AddOneDim(g, d, false, 0, 0, 0, 0);
            }
        }
        /// <summary>Dimension belongs to a plan level when its anchor sits on that floor.</summary>
        private static bool DimOnStory(StructuralGraphicDimension d, double storyZ)
        {
            if (d == null) return false;
            // The anchor is the first dimension point's Z when that exists, otherwise the text Z.
            // The band is max(0.05, ZTol) = 0.08.
            double dz = d.TextZReal;
            try
            {
                if (d.Z1Real != null && d.Z1Real.Length > 1) dz = d.Z1Real[1];
            }
            catch { }
            return Math.Abs(dz - storyZ) <= Math.Max(0.05, ZTol);
        }
        private static void AddGraphicRegionsCol(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicRegion> col)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var r)) continue;
                AddOneRegion(g, r, false, 0, 0, 0, 0);
            }
        }
        private static void AddGraphicPolysCol(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicPolyLine> col)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var p)) continue;
                if (p.VertexCount < 2)
                {
                    // A polyline with fewer than two vertices has its vertex arrays rebuilt from
                    // its member entities and is then read again.
                    try { GraphicPolyLineGeom.RebuildVerticesFromMembers(i, false); } catch { }
                    col.TryGet(i, out p);
                }
                AddOnePoly(g, p, false, 0, 0, 0, 0);
            }
        }

        // Elev-mode adapters
        private static void AddGraphicLinesColE(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicLine> col, bool elev, double ox, double oy, double ux, double uy)
        {
            // The elevation adapters mirror the plan ones but pass the elev flag and the axis
            // through. Lines owned by polylines are always skipped.
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var ln)) continue;
                AddOneLine(g, ln, true, elev, ox, oy, ux, uy);
            }
        }
        private static void AddGraphicCirclesColE(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicCircle> col, bool elev, double ox, double oy, double ux, double uy)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var e)) continue;
                AddOneCircle(g, e, elev, ox, oy, ux, uy);
            }
        }
        private static void AddGraphicArchesColE(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicArch> col, bool elev, double ox, double oy, double ux, double uy)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var e)) continue;
                AddOneArch(g, e, elev, ox, oy, ux, uy);
            }
        }
        private static void AddGraphicEllipsesColE(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicEllipse> col, bool elev, double ox, double oy, double ux, double uy)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var e)) continue;
                AddOneEllipse(g, e, elev, ox, oy, ux, uy);
            }
        }
        private static void AddGraphicArchEllipsesColE(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicArchEllipse> col, bool elev, double ox, double oy, double ux, double uy)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var e)) continue;
                AddOneArchEllipse(g, e, elev, ox, oy, ux, uy);
            }
        }
        private static void AddGraphicTextsColE(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicText> col, bool elev, double ox, double oy, double ux, double uy)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var t)) continue;
                AddOneText(g, t, elev, ox, oy, ux, uy);
            }
        }
        private static void AddGraphicDimsColE(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicDimension> col, bool elev, double ox, double oy, double ux, double uy)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var d)) continue;
                AddOneDim(g, d, elev, ox, oy, ux, uy);
            }
        }
        private static void AddGraphicRegionsColE(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicRegion> col, bool elev, double ox, double oy, double ux, double uy)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var r)) continue;
                AddOneRegion(g, r, elev, ox, oy, ux, uy);
            }
        }
        private static void AddGraphicPolysColE(SheetViewGeom g, IndexedEntityCollection<StructuralGraphicPolyLine> col, bool elev, double ox, double oy, double ux, double uy)
        {
            if (col == null) return;
            int n = col.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!col.TryGet(i, out var p)) continue;
                if (p.VertexCount < 2)
                {
                    // Same rebuild as in the plan adapter, with the flag set for the elevation
                    // collection.
                    try { GraphicPolyLineGeom.RebuildVerticesFromMembers(i, true); } catch { }
                    col.TryGet(i, out p);
                }
                AddOnePoly(g, p, elev, ox, oy, ux, uy);
            }
        }

        // ----- architectural walls (ShellArch) — level-aware in plan, axis-aware in elevation -----
        private static void AddArchWallsAtStory(SheetViewGeom g, double storyZ, bool solid)
        {
            try
            {
                int count = StructuralModelStore.Instance.Model.ShellArchElements.Count;
                for (int i = 1; i <= count; i++)
                {
                    if (!ShellArchStoreAccess.TryGetShellArch(i, out var wall) || wall == null) continue;
                    if (wall.Visible != 0) continue;
                    double z1 = (wall.PointZReal != null && wall.PointZReal.Length > 1) ? wall.PointZReal[1] : 0;
                    double z2 = (wall.PointZReal != null && wall.PointZReal.Length > 2) ? wall.PointZReal[2] : z1;
                    double wzLo = Math.Min(z1, z2);
                    // Walls are matched to the story by the lower Z of their first two points,
                    // within max(0.05, ZTol) = 0.08.
                    if (Math.Abs(wzLo - storyZ) > Math.Max(0.05, ZTol)) continue;
                    if (wall.PointXReal == null || wall.PointYReal == null) continue;
                    double x1 = wall.PointXReal[1], y1 = wall.PointYReal[1];
                    double x2 = wall.PointXReal[2], y2 = wall.PointYReal[2];
                    // thick holds the section's half thickness, at least 0.02, or 0.1 when the
                    // lookup fails. The fallback strip doubles it to the full width.
                    double thick = 0.1;
                    try { thick = Math.Max(0.02, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex)); }
                    catch { }
                    // Full wall thickness, not half-width centreline.
                    if (!WallCornerMerge.TryGetArchJoinedFootprint(i, thick, 0.05,
                        out double px0, out double py0, out double px1, out double py1,
                        out double qxn, out double qyn, out double qx1, out double qy1,
                        out bool jn0, out bool jn1))
                    {
                        // Without a joined footprint, the wall is drawn from its first two points
                        // as a thick strip or as a centreline.
                        if (solid) AddThickSeg(g, x1, y1, x2, y2, thick * 2.0, BeamDxfDocument.ColorYellow, "WALLS", true);
                        else g.Add(x1, y1, x2, y2, BeamDxfDocument.ColorYellow, "WALLS");
                        continue;
                    }
                    // The joined footprint is a quad from the corner-merged outline, with the p
                    // points at one end and the q points at the other. Solid mode fills it, and
                    // the two long sides are always drawn.
                    if (solid)
                        g.AddPoly(new[] { px0, qxn, qx1, px1 }, new[] { py0, qyn, qy1, py1,  },
                            BeamDxfDocument.ColorYellow, "WALLS", true, false);
                    g.Add(px0, py0, qxn, qyn, BeamDxfDocument.ColorYellow, "WALLS");
                    g.Add(px1, py1, qx1, qy1, BeamDxfDocument.ColorYellow, "WALLS");
                    // An end cap is drawn only where the wall is not joined to another wall, so
                    // joined ends stay open for the join cores.
                    if (!jn0) g.Add(px0, py0, px1, py1, BeamDxfDocument.ColorYellow, "WALLS");
                    if (!jn1) g.Add(qxn, qyn, qx1, qy1, BeamDxfDocument.ColorYellow, "WALLS");
                }
                // In solid mode, join cores fill the junction centres after all walls have been
                // drawn.
                if (solid) AddArchWallJoinCores(g, storyZ, 0.05);
            }
            catch { }
        }

        /// <summary>Corner join polygon — plan-level arch walls only.</summary>
        private static void AddArchWallJoinCores(SheetViewGeom g, double storyZ, double tol)
        {
            // Endpoints are keyed by coordinates rounded to 3 decimals, so a junction shared by
            // several walls is built only once.
            var done = new HashSet<string>();
            int count = StructuralModelStore.Instance.Model.ShellArchElements.Count;
            for (int i = 1; i <= count; i++)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(i, out var wall) || wall == null) continue;
                if (wall.Visible != 0 || wall.PointXReal == null || wall.PointYReal == null) continue;
                double z1 = (wall.PointZReal != null && wall.PointZReal.Length > 1) ? wall.PointZReal[1] : 0;
                double z2 = (wall.PointZReal != null && wall.PointZReal.Length > 2) ? wall.PointZReal[2] : z1;
                if (Math.Abs(Math.Min(z1, z2) - storyZ) > Math.Max(0.05, ZTol)) continue;
                for (int pt = 0; pt <= 1; pt++)
                {
                    double ex = pt == 0 ? wall.PointXReal[1] : wall.PointXReal[2];
                    double ey = pt == 0 ? wall.PointYReal[1] : wall.PointYReal[2];
                    var key = Math.Round(ex, 3) + ";" + Math.Round(ey, 3);
                    if (done.Contains(key)) continue;
                    var spokes = WallCornerMerge.CollectArchEndpointSpokes(ex, ey, i, tol);
                    int secIdx = wall.SectionIndex;
                    double targetHalf = ArchWallStoreAccess.IsValidSection(secIdx)
                        ? ArchWallStoreAccess.GetHalfThickness(secIdx) : 0;
                    // Only spokes whose half thickness matches this wall's section within 0.001
                    // are kept. A junction with fewer than three such spokes, such as a plain
                    // corner, gets no core and is not marked done, so another wall may still try
                    // it.
                    WallCornerMerge.KeepSpokesMatchingHalf(spokes, targetHalf, 0.001);
                    if (spokes == null || spokes.Count < 3) continue;
                    done.Add(key);
                    if (!WallCornerMerge.TryBuildJoinCorePlanPolygon(ex, ey, spokes, out var poly,
                        out var polyZ)) continue;
                    if (poly == null || polyZ == null || poly.Count < 3) continue;
                    g.AddPoly(poly.ToArray(), polyZ.ToArray(), BeamDxfDocument.ColorYellow, "WALLS", true, false);
                }
            }
        }

        // ----- shell slabs / footings (level-aware, top face Z) -----
        private static void AddShellsAtStory(SheetViewGeom g, double storyZ, SheetViewport vp)
        {
            try
            {
                int count = StructuralModelAnalysisBridge.GetShellCount();
                for (int i = 1; i <= count; i++)
                {
                    if (!StructuralModelAnalysisBridge.TryGetShell(i, out var sh) || sh == null) continue;
                    if (sh.Visible != 0) continue;
                    if (!WantShell(vp, sh)) continue;
                    if (sh.JointIndices == null || sh.JointIndices.Count < 3) continue;
                    var xs = new double[sh.JointIndices.Count];
                    var ys = new double[sh.JointIndices.Count];
                    int n = 0;
                    // zMax holds the sum of the joint Z values; divided by n below, it becomes the
                    // mean.
                    double zMax = 0;
                    for (int k = 0; k < sh.JointIndices.Count; k++)
                    {
                        if (!StructuralModelAnalysisBridge.TryGetJoint(sh.JointIndices[k], out var jj) || jj == null) continue;
                        xs[n] = jj.X;
                        ys[n] = jj.Y;
                        zMax += jj.Z;
                        n++;
                    }
                    // Fewer than three resolved joints cannot form a polygon.
                    if (n < 3) continue;
                    // Match stories by the shell's mean elevation.
                    if (Math.Abs(zMax / n - storyZ) > Math.Max(0.12, ZTol)) continue;
                    // Only resolved joints are kept, so the arrays are trimmed to their count. As
                    // a story example, joint Z values 3.0, 3.0, 3.1 and 3.1 average 3.05, which is
                    // within 0.12 of a story at 3.0.
                    if (n != xs.Length) { Array.Resize(ref xs, n); Array.Resize(ref ys, n); }
                    int color = ShellKindColor(sh);
                    string layer = ShellKindLayer(sh);
                    // Wireframe mode draws each edge, wrapping from the last joint to the first.
                    // Solid mode emits one filled polygon.
                    if (!vp.ShowSolid)
                    {
                        for (int k = 0; k < n; k++)
                        {
                            int k2 = (k + 1) % n;
                            g.Add(xs[k], ys[k], xs[k2], ys[k2], color, layer);
                        }
                    }
                    else
                    {
                        g.AddPoly(xs, ys, color, layer, true);
                    }
                }
            }
            catch { }
        }

        /// <summary>Closed solid quad extruded along the wall axis (plan DXF layout).</summary>
        private static void AddThickSeg(SheetViewGeom g, double x1, double y1, double x2, double y2, double width, int color, string layer, bool fill)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // A width below 1e-4 becomes 0.2. A zero-length segment becomes a square of that width
            // centred on the point.
            if (width < 1e-4) width = 0.2;
            if (len < 1e-8)
            {
                double h = width * 0.5;
                g.AddPoly(new[] { x1 - h, x1 + h, x1 + h, x1 - h }, new[] { y1 - h, y1 - h, y1 + h, y1 + h }, color, layer, fill);
                return;
            }
            // Perpendicular unit vector × half width (width = full wall thickness).
            double nx = -dy / len * width * 0.5;
            // For (0,0)-(4,0) with width 0.3 the offset is (0, 0.15), giving corners (0,0.15),
            // (4,0.15), (4,-0.15) and (0,-0.15).
            double ny = dx / len * width * 0.5;
            g.AddPoly(
                new[] { x1 + nx, x2 + nx, x2 - nx, x1 - nx },
                new[] { y1 + ny, y2 + ny, y2 - ny, y1 - ny },
                color, layer, fill);
        }

        private static void AddColumnFootprint(SheetViewGeom g, int frameIndex, double x, double y, double storyZ, int color, string layer)
        {
            // The centre starts at the cut point and then gets the frame's end offsets added.
            double cx = x, cy = y;
            // Interpolate the frame's end insertion offsets at this story.
            try
            {
                double dxTop = StructuralModelAnalysisBridge.GetFrameDeltaX1(frameIndex);
                double dyTop = StructuralModelAnalysisBridge.GetFrameDeltaY1(frameIndex);
                double dxBot = StructuralModelAnalysisBridge.GetFrameDeltaX2(frameIndex);
                double dyBot = StructuralModelAnalysisBridge.GetFrameDeltaY2(frameIndex);
                int a = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
                int b = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
                double za = StructuralModelAnalysisBridge.GetZ(a);
                double zb = StructuralModelAnalysisBridge.GetZ(b);
                // t locates the cut between the frame's two joints, with equal Z giving t = 1. The
                // offset moves linearly from the DeltaX1/Y1 pair to the DeltaX2/Y2 pair. If any
                // lookup throws, the plain cut point is used.
                double t = Math.Abs(zb - za) < 1e-9 ? 1.0 : (storyZ - za) / (zb - za);
                if (t < 0) t = 0; if (t > 1) t = 1;
                cx = x + dxTop + t * (dxBot - dxTop);
                cy = y + dyTop + t * (dyBot - dyTop);
            }
            catch { }

            FrameSectionSize(frameIndex, out double B, out double D); // width (local X) × plan depth (local Y)
            double rot = 0;
            // The stored rotation is negated, converted to radians and turned a further 90
            // degrees. With rotation 0, ColCorner maps local (lx, ly) to (x + ly, y - lx), so B
            // runs along global Y and D along global X.
            try { rot = -StructuralModelAnalysisBridge.GetFrameRotateAngle(frameIndex) * Math.PI / 180.0; }
            catch { }
            rot += Math.PI / 2.0;
            double cr = Math.Cos(rot), sr = Math.Sin(rot);
            double hb = B * 0.5, hd = D * 0.5;
            var px = new double[4];
            var py = new double[4];
            ColCorner(hb, hd, cr, sr, cx, cy, out px[0], out py[0]);
            ColCorner(hb, -hd, cr, sr, cx, cy, out px[1], out py[1]);
            ColCorner(-hb, -hd, cr, sr, cx, cy, out px[2], out py[2]);
            ColCorner(-hb, hd, cr, sr, cx, cy, out px[3], out py[3]);
            g.AddPoly(px, py, color, layer, true, true);
        }

        private static void ColCorner(double lx, double ly, double c, double s, double ox, double oy, out double x, out double y)
        {
            // Rotates a local corner clockwise by the angle whose cosine is c and sine is s, then
            // adds the centre.
            x = ox + lx * c + ly * s;
            y = oy - lx * s + ly * c;
        }

        private static void AddMemberBoxIso(SheetViewGeom g, int frameIndex, StructuralJoint a, StructuralJoint b,
                                            double cy, double sy, double cp, double sp, int color)
        {
            FrameSectionSize(frameIndex, out double dimB, out double dimD); // dimB spans the width axis
            double dx = b.X - a.X, dy = b.Y - a.Y, dz = b.Z - a.Z;
            double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            double px, py, pz, qx, qy, qz;
            if (len < 1e-8)
            {
                px = dimB * 0.5; py = 0; pz = 0;
                qx = 0; qy = dimD * 0.5; qz = 0;
            }
            else
            {
                dx /= len; dy /= len; dz /= len;
                // The width axis is horizontal and perpendicular to the member. A vertical member
                // has no plan direction, so global X is used for it.
                double wx = -dy, wy = dx, wz = 0;
                double wlen = Math.Sqrt(wx * wx + wy * wy);
                if (wlen < 1e-8) { wx = 1; wy = 0; wz = 0; wlen = 1; }
                wx /= wlen; wy /= wlen;
                px = wx * dimB * 0.5; py = wy * dimB * 0.5; pz = wz * dimB * 0.5;
                // Depth axis = member axis × width axis.
                double hx = dy * wz - dz * wy;
                double hy = dz * wx - dx * wz;
                double hz = dx * wy - dy * wx;
                double hlen = Math.Sqrt(hx * hx + hy * hy + hz * hz);
                if (hlen < 1e-8) { hx = 0; hy = 0; hz = 1; hlen = 1; }
                hx /= hlen; hy /= hlen; hz /= hlen;
                qx = hx * dimD * 0.5; qy = hy * dimD * 0.5; qz = hz * dimD * 0.5;
            }
            // The prism runs from joint a along the full member vector, with half extents taken
            // from the section.
            AddIsoPrism(g, a.X, a.Y, a.Z, b.X - a.X, b.Y - a.Y, b.Z - a.Z, px, py, pz, qx, qy, qz, color, "FRAMES", cy, sy, cp, sp);
        }

        private static void AddIsoArchWalls(SheetViewGeom g, SheetViewport vp, double cy, double sy, double cp, double sp)
        {
            try
            {
                int count = StructuralModelStore.Instance.Model.ShellArchElements.Count;
                for (int i = 1; i <= count; i++)
                {
                    if (!ShellArchStoreAccess.TryGetShellArch(i, out var wall) || wall == null) continue;
                    if (wall.Visible != 0) continue;
                    if (wall.PointXReal == null || wall.PointYReal == null) continue;
                    // The wall runs from its first to its second plan point; its height range
                    // comes from all of its points.
                    double x1 = wall.PointXReal[1], y1 = wall.PointYReal[1];
                    double x2 = wall.PointXReal[2], y2 = wall.PointYReal[2];
                    WallZRange(wall, out double zLo, out double zHi);
                    double thick = 0.1;
                    try { thick = Math.Max(0.02, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex)); }
                    catch { }
                    double t = thick; // half thickness on each side
                    double dx = x2 - x1, dy = y2 - y1;
                    double len = Math.Sqrt(dx * dx + dy * dy);
                    if (len < 1e-8) continue;
                    // The normal is scaled to the half thickness, so the prism is twice that
                    // thick.
                    double nx = -dy / len * t;
                    double ny = dx / len * t;
                    // Wireframe draws only the base line at zLo. Solid mode draws a prism centred
                    // at mid-height, with a vertical half extent of half the wall height.
                    if (!vp.ShowSolid)
                    {
                        Iso(x1, y1, zLo, cy, sy, cp, sp, out double u1, out double v1);
                        Iso(x2, y2, zLo, cy, sy, cp, sp, out double u2, out double v2);
                        g.Add(u1, v1, u2, v2, BeamDxfDocument.ColorYellow, "WALLS");
                    }
                    else
                    {
                        AddIsoPrism(g, x1, y1, 0.5 * (zLo + zHi), dx, dy, 0,
                            nx, ny, 0, 0, 0, (zHi - zLo) * 0.5,
                            BeamDxfDocument.ColorYellow, "WALLS", cy, sy, cp, sp);
                    }
                }
            }
            catch { }
        }

        private static void WallZRange(StructuralShellArchElement wall, out double zMin, out double zMax)
        {
            // Defaults to 0..3 when there is no Z data. The point count is clamped to the 1-based
            // array, and a span under 0.15 is stretched to 3; for example, all points at Z 3.0
            // give 3.0..6.0.
            zMin = 0; zMax = 3;
            if (wall.PointZReal == null) return;
            zMin = double.PositiveInfinity; zMax = double.NegativeInfinity;
            int pn = wall.PointNumbers;
            if (pn < 2) pn = wall.PointZReal.Length - 1;
            if (pn > wall.PointZReal.Length - 1) pn = wall.PointZReal.Length - 1;
            for (int i = 1; i <= pn; i++)
            {
                double z = wall.PointZReal[i];
                if (z < zMin) zMin = z;
                if (z > zMax) zMax = z;
            }
            if (double.IsInfinity(zMin)) { zMin = 0; zMax = 3; }
            if (zMax - zMin < 0.15) zMax = zMin + 3.0;
        }

        private static void AddIsoShells(SheetViewGeom g, SheetViewport vp, double cy, double sy, double cp, double sp)
        {
            try
            {
                int count = StructuralModelAnalysisBridge.GetShellCount();
                for (int i = 1; i <= count; i++)
                {
                    if (!StructuralModelAnalysisBridge.TryGetShell(i, out var sh) || sh == null) continue;
                    if (sh.Visible != 0) continue;
                    if (!WantShell(vp, sh)) continue;
                    if (sh.JointIndices == null || sh.JointIndices.Count < 3) continue;
                    int n0 = sh.JointIndices.Count;
                    var xs = new double[n0]; var ys = new double[n0]; var zs = new double[n0];
                    int n = 0;
                    for (int k = 0; k < n0; k++)
                    {
                        if (!StructuralModelAnalysisBridge.TryGetJoint(sh.JointIndices[k], out var jj) || jj == null) continue;
                        xs[n] = jj.X; ys[n] = jj.Y; zs[n] = jj.Z;
                        n++;
                    }
                    if (n < 3) continue;
                    // Unresolved joints are dropped and the arrays trimmed, keeping the corner
                    // order.
                    if (n != n0) { Array.Resize(ref xs, n); Array.Resize(ref ys, n); Array.Resize(ref zs, n); }
                    int color = ShellKindColor(sh);
                    string layer = ShellKindLayer(sh);
                    if (!vp.ShowSolid)
                    {
                        for (int k = 0; k < n; k++)
                        {
                            int k2 = (k + 1) % n;
                            Iso(xs[k], ys[k], zs[k], cy, sy, cp, sp, out double u1, out double v1);
                            Iso(xs[k2], ys[k2], zs[k2], cy, sy, cp, sp, out double u2, out double v2);
                            g.Add(u1, v1, u2, v2, color, layer);
                        }
                    }
                    else
                    {
                        AddIsoPolygon(g, xs, ys, zs, n, color, layer, cy, sy, cp, sp);
                    }
                }
            }
            catch { }
        }

        /// <summary>Depth along camera view direction (larger = farther from screen).</summary>
        private static double IsoDepth(double x, double y, double z, double cy, double sy, double cp, double sp)
        {
            // Uses the yaw-rotated Y and tilts it against Z. With pitch 90 (cp 0, sp 1) the depth
            // is -z, so higher points get the smaller depth.
            double xr = -x * sy + y * cy;
            return xr * cp - z * sp;
        }

        private static void AddIsoPolygon(SheetViewGeom g, double[] x, double[] y, double[] z, int n,
                                          int color, string layer, double cy, double sy, double cp, double sp)
        {
            var us = new double[n];
            var vs = new double[n];
            // The polygon's depth is the mean of its corner depths, passed to AddPoly with the
            // projected outline.
            double dave = 0;
            for (int k = 0; k < n; k++)
            {
                Iso(x[k], y[k], z[k], cy, sy, cp, sp, out us[k], out vs[k]);
                dave += IsoDepth(x[k], y[k], z[k], cy, sy, cp, sp);
            }
            g.AddPoly(us, vs, color, layer, true, true, dave / n);
        }

        private static void AddIsoPrism(SheetViewGeom g,
            double ox, double oy, double oz, double ax, double ay, double az,
            double px, double py, double pz, double qx, double qy, double qz,
            int color, string layer, double cy, double sy, double cp, double sp)
        {
            // The eight corners are world points held in us, vs and wd as X, Y and Z. Index =
            // 4*end + 2*(p sign is +) + (q sign is +), so 0 is the start with -p -q and 7 is the
            // end with +p +q.
            var us = new double[8];
            var vs = new double[8];
            var wd = new double[8];
            int idx = 0;
            for (int ts = 0; ts <= 1; ts++)
            {
                double cx0 = ox + ts * ax;
                double cy0 = oy + ts * ay;
                double cz0 = oz + ts * az;
                for (int sgnA = -1; sgnA <= 1; sgnA += 2)
                {
                    for (int sgnB = -1; sgnB <= 1; sgnB += 2)
                    {
                        us[idx] = cx0 + sgnA * px + sgnB * qx;
                        vs[idx] = cy0 + sgnA * py + sgnB * qy;
                        wd[idx] = cz0 + sgnA * pz + sgnB * qz;
                        idx++;
                    }
                }
            }
            // Each face lists its corners in loop order around that face, so the projected quad
            // does not cross itself.
            int[,] faces = new int[,] {
                { 0, 1, 3, 2 }, // start cap
                { 4, 5, 7, 6 }, // end cap
                { 0, 2, 6, 4 }, // side A
                { 1, 3, 7, 5 }, // side B
                { 0, 1, 5, 4 }, // top
                { 2, 3, 7, 6 }  // bottom
            };
            var fu = new double[4];
            var fv = new double[4];
            // Every face is projected and emitted with its mean depth; all six are added and none
            // is culled.
            for (int f = 0; f < 6; f++)
            {
                double dep = 0;
                for (int k = 0; k < 4; k++)
                {
                    int ix = faces[f, k];
                    Iso(us[ix], vs[ix], wd[ix], cy, sy, cp, sp, out fu[k], out fv[k]);
                    dep += IsoDepth(us[ix], vs[ix], wd[ix], cy, sy, cp, sp);
                }
                g.AddPoly(fu, fv, color, layer, true, true, dep * 0.25);
            }
        }

        // ----- helpers -----
        private static void FrameSectionSize(int frameIndex, out double width, out double depth)
        {
            // Defaults of 0.25 by 0.25 cover a missing or unreadable section. Depth uses D, else
            // HT; width uses BF, else B; any result at or below 1e-6 returns to 0.25.
            width = 0.25; depth = 0.25;
            try
            {
                int sec = StructuralModelAnalysisBridge.GetFrameSection(frameIndex);
                if (!SectionStoreAccess.TryGetSection(sec, out var s) || s == null)
                    return;
                depth = s.D > 1e-6 ? s.D : s.HT;
                width = s.BF > 1e-6 ? s.BF : s.B;
                if (width < 1e-6) width = 0.25;
                if (depth < 1e-6) depth = 0.25;
            }
            catch { }
        }

        /// <summary>Width of the member footprint in plan (global X).</summary>
        private static double FramePlanWidth(int frameIndex)
        {
            FrameSectionSize(frameIndex, out double width, out _);
            return width;
        }

        /// <summary>Thickness for elevation ribbon (vertical members use width).</summary>
        private static double FrameElevThickness(int frameIndex, StructuralJoint a, StructuralJoint b)
        {
            FrameSectionSize(frameIndex, out double width, out double depth);
            // A member counts as vertical when its Z change exceeds the sum of its X and Y
            // changes. Vertical members show their width, others their depth.
            bool vertical = Math.Abs(b.Z - a.Z) > Math.Abs(b.X - a.X) + Math.Abs(b.Y - a.Y);
            return vertical ? width : depth;
        }

        private static double StoryZ(int story)
        {
            try
            {
                // levelValue is read at the story index when it is in range, with slot 0 unused.
                // Otherwise the bridge's 0-based story level for story - 1 is used, and 0 if that
                // also fails.
                if (DROWcls.levelValue != null && story >= 1 && story < DROWcls.levelValue.Length)
                    return DROWcls.levelValue[story];
            }
            catch { }
            try { return StructuralModelAnalysisBridge.GetStoryLevel(Math.Max(0, story - 1)); }
            catch { return 0; }
        }

        private static bool TryElevAxis(int elevIndex, int elevN, out double ox, out double oy, out double ux, out double uy, out double len)
        {
            // Resolves the grid line the same way ElevLabel does. The origin is the line's start,
            // the direction its unit vector and len its length. An unresolved or zero-length line
            // returns false with a zero direction.
            ox = oy = ux = uy = 0; len = 0;
            int en = elevN;
            try
            {
                if (en <= 0 && elevIndex >= 1 && Myglobals.elevGridLine != null && elevIndex < Myglobals.elevGridLine.Length)
                    en = Myglobals.elevGridLine[elevIndex];
            }
            catch { }
            if (en <= 0 || !GridStoreAccess.TryGetGridLine(en, out var gl) || gl == null) return false;
            ox = gl.X1Real; oy = gl.Y1Real;
            double dx = gl.X2Real - gl.X1Real, dy = gl.Y2Real - gl.Y1Real;
            len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9) return false;
            ux = dx / len; uy = dy / len;
            return true;
        }

        private static void ProjectOnAxis(double ox, double oy, double ux, double uy, double x, double y, out double s, out double d)
        {
            // s is the dot product with the direction, and d is the signed sideways distance,
            // positive to the left. For example, origin (0,0), direction (1,0) and point (3,2)
            // give s = 3 and d = 2.
            double vx = x - ox, vy = y - oy;
            s = vx * ux + vy * uy;
            d = vx * -uy + vy * ux;
        }
    }
}
