/*
 * Finds which doors, windows and plain openings cut a wall, and turns each one into an
 * OpeningRect: its span along the wall (S0..S1, measured in plan from the wall's first point) and
 * its vertical band. CollectOpenings first gathers the instances hosted on the wall itself.
 * AppendSpanningOpeningsFromOtherWalls then adds slices of openings that sit on walls with the
 * same plan endpoints and rise above their own host's top. TryMapOpeningStations and ClampOpening
 * carry these stations from one wall to another and keep them within the wall length. Every store
 * is walked from index 1 up to its Number, and only a Visible value of 0 counts as present.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>Storage / GUI sync for arch doors & windows only; wall render untouched.</summary>
    public static partial class ArchOpeningSupport
    {
        public const string ProjectMarker = "ARCH_OPENINGS_V1";
        public const string ProjectMarkerV2 = "ARCH_OPENINGS_V2";
        public const string ProjectMarkerV3 = "ARCH_OPENINGS_V3";
        public const string ProjectMarkerV4 = "ARCH_OPENINGS_V4";
        public const string ProjectMarkerV5 = "ARCH_OPENINGS_V5";
        public const string ProjectMarkerV6 = "ARCH_OPENINGS_V6";
        /// <summary>
        /// Used in several roles: the smallest width or height an opening may keep, the plan
        /// tolerance for matching wall ends and base levels, and the fallback leaf and frame
        /// thickness when a type gives none.
        /// </summary>
        public const double EndMargin = 0.05;

        /// <summary>Last-selected indices for the per-instance offset edit gadgets (0 = none).</summary>
        public static int EditDoorIndex;
        public static int EditWindowIndex;
        public static int EditVoidIndex;

        /// <summary>True once the Door/Window/Opening offset editor tabs exist.</summary>
        public static bool HasOpeningEditGadgets;

        /// <summary>True while the opening offset fields are parented on the 2D elev form.</summary>
        public static bool OpeningOffsetGadgetsOnElev;

        /// <summary>Remembered tab for arch eyeballs — Door/Window/Opening* over Surface.</summary>
        public static bool PreferOffsetEditOnElev;

        /// <summary>Marker for the smart block-copy arch payload.</summary>
        public const string CopyBlockOpeningsMarker = "ARCH_OPENINGS_COPY_V1";

        /// <summary>True when architectural elements may be edited (no analysis, structure not blocked).</summary>
        public static bool CanMutateArchitecturalElements()
        {
            // Both global flags must be zero; any other value blocks editing.
            return Myglobals.IfAnalysis == 0 && Myglobals.StructureIsBlocked == 0;
        }

        /// <summary>Door/Window/Opening offset editing (same gate).</summary>
        public static bool CanMutateOpenings()
        {
            // Delegates to the architectural gate so both checks always agree.
            return CanMutateArchitecturalElements();
        }

        /// <summary>
        /// Looks only at the store counts, so hidden or unresolvable instances still make this
        /// true.
        /// </summary>
        public static bool HasAnyInstances()
        {
            return ShellArchDoor.Number > 0 || ShellArchWindow.Number > 0
                || ShellArchOpening.Number > 0;
        }

        /// <summary>
        /// At least one Door/Window/Opening cuts this wall.
        /// </summary>
        public static bool WallHasOpenings(int wallIndex)
        {
            // Walls are indexed from 1, so zero or a negative index never matches a host.
            if (wallIndex <= 0) return false;

            // Only instances with Visible equal to 0 count. A slot whose lookup fails or yields
            // null is skipped rather than ending the search.
            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                StructuralShellArchDoor d;
                if (!ArchOpeningStoreAccess.TryGetDoor(i, out d) || d == null) continue;
                if (d.ShellArchIndex == wallIndex && d.Visible == 0) return true;
            }

            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                StructuralShellArchWindow w;
                if (!ArchOpeningStoreAccess.TryGetWindow(i, out w) || w == null) continue;
                if (w.ShellArchIndex == wallIndex && w.Visible == 0) return true;
            }
            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                StructuralShellArchOpening o;
                if (!ArchOpeningStoreAccess.TryGetOpening(i, out o) || o == null) continue;
                if (o.ShellArchIndex == wallIndex && o.Visible == 0) return true;
            }

            // No instance is hosted directly on this wall. CollectOpenings also adds slices
            // projected from stacked walls on the same plan run, so a wall can still be cut by an
            // opening that belongs to its partner.
            return CollectOpenings(wallIndex).Count > 0;
        }

        /// <summary>
        /// Pull in walls stacked vertically with a selected wall (same plan line).
        /// </summary>
        public static void ExpandStackedPlanPartners(HashSet<int> wallIds)
        {
            if (wallIds == null || wallIds.Count == 0) return;

            // Iterates over a snapshot of the incoming ids, so adding partners to wallIds inside
            // the loop is safe. Walls added here are not themselves used as seeds.
            List<int> seeds = new List<int>(wallIds);
            for (int si = 0; si < seeds.Count; si++)
            {
                int wi = seeds[si];
                if (wi <= 0) continue;

                StructuralShellArchElement a;
                // Seeds that are hidden, missing, or have fewer than two points have no plan line
                // to compare, so they are skipped.
                if (!ShellArchStoreAccess.TryGetShellArch(wi, out a) || a == null || a.Visible != 0
                    || a.PointNumbers < 2) continue;

                double aLo, aHi;
                GetWallZExtents(a, out aLo, out aHi);

                for (int j = 1; j <= ShellArch.Number; j++)
                {
                    if (wallIds.Contains(j)) continue;

                    StructuralShellArchElement b;
                    if (!ShellArchStoreAccess.TryGetShellArch(j, out b) || b == null || b.Visible != 0
                        || b.PointNumbers < 2) continue;

                    double bLo, bHi;
                    GetWallZExtents(b, out bLo, out bHi);
                    // Walls whose bases are at the same level, within EndMargin, are neighbours at
                    // one storey and not stacked, so they are rejected before any plan test.
                    if (Math.Abs(aLo - bLo) <= EndMargin) continue;

                    // A wall that shares the seed's exact endpoints qualifies on that alone. A
                    // wall that is only collinear and overlapping must also touch vertically: one
                    // wall's top must meet the other's base within EndMargin. For example, seed at
                    // 0..3 and b at 3..6 gives |3 - 3| = 0, so b is added.
                    bool shareRun = WallsSharePlanRun(a, b, EndMargin);
                    if (!shareRun && !WallsCollinearStackedOverlap(a, b, EndMargin)) continue;

                    bool stacked = Math.Abs(aHi - bLo) <= EndMargin
                                || Math.Abs(bHi - aLo) <= EndMargin;
                    if (!shareRun && !stacked) continue;

                    wallIds.Add(j);
                }
            }
        }

        /// <summary>Same line, overlapping along the run (one long wall vs two shorter pieces).</summary>
        private static bool WallsCollinearStackedOverlap(StructuralShellArchElement a,
            StructuralShellArchElement b, double tol)
        {
            if (a == null || b == null) return false;

            // Only points 1 and 2 define each wall's plan line. Any further points affect height
            // only.
            double ax0 = a.PointXReal[1], ay0 = a.PointYReal[1];
            double ax1 = a.PointXReal[2], ay1 = a.PointYReal[2];
            double bx0 = b.PointXReal[1], by0 = b.PointYReal[1];
            double bx1 = b.PointXReal[2], by1 = b.PointYReal[2];

            double aLen = Math.Sqrt((ax1 - ax0) * (ax1 - ax0) + (ay1 - ay0) * (ay1 - ay0));
            double bLen = Math.Sqrt((bx1 - bx0) * (bx1 - bx0) + (by1 - by0) * (by1 - by0));
            if (aLen < 1e-9 || bLen < 1e-9) return false;

            double aux = (ax1 - ax0) / aLen;
            double auy = (ay1 - ay0) / aLen;
            double bux = (bx1 - bx0) / bLen;
            double buy = (by1 - by0) / bLen;
            // Cross product of the two unit directions, i.e. the sine of the angle between the
            // walls. Directions within about 4.6 degrees either way, including opposite ones, pass
            // as parallel.
            double cross = aux * buy - auy * bux;
            if (Math.Abs(cross) > 0.08) return false; // not parallel

            // A wall with no section index positive falls back to a half thickness of 0.1. The
            // larger half thickness of the pair sets how far off-line b may sit.
            double hw = 0.1;
            double hwB = 0.1;
            if (a.SectionIndex > 0) hw = ArchWallStoreAccess.GetHalfThickness(a.SectionIndex);
            if (b.SectionIndex > 0) hwB = ArchWallStoreAccess.GetHalfThickness(b.SectionIndex);
            double lineTol = Math.Max(hw, hwB);

            // Perpendicular distance of b's first point from a's line, found by dotting the offset
            // with a's left normal (-auy, aux).
            double dMidX = (bx0 - ax0) * (-auy) + (by0 - ay0) * aux;
            if (Math.Abs(dMidX) > lineTol + tol) return false; // lateral gap — adjacent walls / corners

            // Projects b's endpoints onto a's axis and sorts them, so b's direction does not
            // matter.
            double p0 = (bx0 - ax0) * aux + (by0 - ay0) * auy;
            double p1 = (bx1 - ax0) * aux + (by1 - ay0) * auy;
            double t0 = p0, t1 = p1;
            if (t0 > t1) { double tmp = t0; t0 = t1; t1 = tmp; }

            // Overlap of b's span with a's own span [0, aLen]. It must reach 10% of the shorter
            // wall, with EndMargin as a floor. Example: aLen 4, bLen 2, b spanning 3..5 gives
            // overlap min(4,5) - max(0,3) = 1, which is at least max(0.05, 0.2), so the result is
            // true.
            double lo = Math.Max(0, t0);
            double hi = Math.Min(aLen, t1);
            double overlap = hi - lo;
            double need = Math.Max(EndMargin, Math.Min(aLen, bLen) * 0.1);
            return overlap >= need;
        }

        /// <summary>
        /// Mirror each host wall's Visible onto its doors, windows and openings.
        /// </summary>
        public static void SyncOpeningsVisibleWithHostWalls()
        {
            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                StructuralShellArchDoor d;
                if (!ArchOpeningStoreAccess.TryGetDoor(i, out d) || d == null) continue;
                StructuralShellArchElement w;
                // An instance whose host cannot be resolved gets 1, which is not the present value
                // 0, so it ends up excluded.
                int want = 1;
                if (ShellArchStoreAccess.TryGetShellArch(d.ShellArchIndex, out w) && w != null)
                    want = w.Visible;
                // Writes only when the value differs, leaving matching instances untouched.
                if (d.Visible != want) d.Visible = want;
            }

            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                StructuralShellArchWindow w;
                if (!ArchOpeningStoreAccess.TryGetWindow(i, out w) || w == null) continue;
                StructuralShellArchElement h;
                int want = 1;
                if (ShellArchStoreAccess.TryGetShellArch(w.ShellArchIndex, out h) && h != null)
                    want = h.Visible;
                if (w.Visible != want) w.Visible = want;
            }

            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                StructuralShellArchOpening o;
                if (!ArchOpeningStoreAccess.TryGetOpening(i, out o) || o == null) continue;
                StructuralShellArchElement h;
                int want = 1;
                if (ShellArchStoreAccess.TryGetShellArch(o.ShellArchIndex, out h) && h != null)
                    want = h.Visible;
                if (o.Visible != want) o.Visible = want;
            }

            // Called once after all three loops rather than per change, even when nothing changed.
            ArchOpeningStoreAccess.MarkDirty();
        }

        /// <summary>Skip arch draw when node/frame diagrams are active.</summary>
        public static bool SuppressArchGraphicsForDiagrams()
        {
            // Suppression applies only while the analysis flag is exactly 1. In any other state
            // the arch graphics always draw.
            if (Myglobals.IfAnalysis != 1) return false;
            if (Myglobals.DrawDiagram != 0) return true;
            if (Frame.ShowPower == 1) return true;
            if (Joint.ShowPower != 0) return true;
            return false;
        }

        /// <summary>
        /// True when both edge vertices of this Surface wall polygon lie on the host
        /// wall's outer boundary (bottom, top or either end).
        /// </summary>
        public static bool IsCutWallOuterEdge(int wallIndex, int surfaceIdx,
            int vertA, int vertB)
        {
            // surfaceIdx must be a valid 1-based slot in SurfaceArchWall, and vertA and vertB are
            // checked against that surface's vertex count.
            if (wallIndex <= 0 || surfaceIdx <= 0 || surfaceIdx > SurfaceArchWall.Number)
                return false;

            StructuralShellArchElement w;
            if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out w) || w == null
                || w.PointNumbers < 2) return false;

            int nv = SurfaceArchWall.PointNumbers[surfaceIdx];
            if (vertA < 1 || vertB < 1 || vertA > nv || vertB > nv) return false;

            // Unlike GetWallZExtents, this uses only the raw point heights and ignores any roof
            // clip top.
            double zBase = w.PointZReal[1];
            double zTop = w.PointZReal[1];
            for (int i = 1; i <= w.PointNumbers; i++)
            {
                double z = w.PointZReal[i];
                if (z < zBase) zBase = z;
                if (z > zTop) zTop = z;
            }

            double len = WallLength(w);
            if (len < 1e-9) return false;

            // Tolerance is 1% of the wall length, clamped to between 0.02 and 0.08. For example,
            // length 5 gives 0.05, length 1 gives 0.02, and length 10 gives 0.08.
            double tol = Math.Max(0.02, Math.Min(0.08, len * 0.01));

            // Both edge vertices must pass. Failing either one returns false.
            if (!PointOnWallOuter(w, len, zBase, zTop, tol,
                    SurfaceArchWall.XReal[surfaceIdx, vertA],
                    SurfaceArchWall.YReal[surfaceIdx, vertA],
                    SurfaceArchWall.ZReal[surfaceIdx, vertA])) return false;

            if (!PointOnWallOuter(w, len, zBase, zTop, tol,
                    SurfaceArchWall.XReal[surfaceIdx, vertB],
                    SurfaceArchWall.YReal[surfaceIdx, vertB],
                    SurfaceArchWall.ZReal[surfaceIdx, vertB])) return false;

            return true;
        }

        /// <summary>
        /// A point counts as outer if its height is within tol of the base or top, or if its
        /// station along the wall axis is within tol of either end. Stations beyond an end also
        /// pass, and the distance across the wall is never checked.
        /// </summary>
        private static bool PointOnWallOuter(StructuralShellArchElement wall, double len,
            double zBase, double zTop, double tol, double x, double y, double z)
        {
            if (Math.Abs(z - zBase) <= tol || Math.Abs(z - zTop) <= tol) return true;

            double ux = (wall.PointXReal[2] - wall.PointXReal[1]) / len;
            double uy = (wall.PointYReal[2] - wall.PointYReal[1]) / len;
            // Station of (x, y) along the wall, measured from point 1 by projecting onto the unit
            // direction.
            double s = (x - wall.PointXReal[1]) * ux + (y - wall.PointYReal[1]) * uy;
            return s <= tol || s >= len - tol;
        }

        /// <summary>
        /// Openings that intersect this wall run (owner + stacked partners clipped to this host).
        /// </summary>
        public static List<OpeningRect> CollectOpenings(int wallIndex)
        {
            // A missing wall, or one with fewer than two points, yields an empty list, never null.
            List<OpeningRect> list = new List<OpeningRect>();
            StructuralShellArchElement wall;
            if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall) || wall == null || wall.PointNumbers < 2)
                return list;

            double len = WallLength(wall);
            double zBase, zTop;
            GetWallZExtents(wall, out zBase, out zTop);

            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                StructuralShellArchDoor d;
                if (!ArchOpeningStoreAccess.TryGetDoor(i, out d) || d == null) continue;
                if (d.ShellArchIndex != wallIndex || d.Visible != 0) continue;
                StructuralArchDoorType dt;
                if (!ArchOpeningStoreAccess.TryGetDoorType(d.DoorTypeIndex, out dt) || dt == null) continue;

                // The door is centred on OffsetAlong. Example: width 0.9 at offset 1.0 gives
                // 0.55..1.45 before clamping to the wall.
                double hw = dt.Width * 0.5;
                double s0 = d.OffsetAlong - hw;
                double s1 = d.OffsetAlong + hw;
                ClampOpening(ref s0, ref s1, len);

                // A negative sill counts as 0, and the height never drops below EndMargin. The top
                // is clipped to zTop, and the unclipped value is kept in IntentZ1. Example: base
                // 0, top 2.0, height 2.1 gives Z1 2.0 and OpenTop true, since 2.1 exceeds 2.02.
                double z0 = zBase + Math.Max(0, d.SillHeight);
                double z1 = z0 + Math.Max(EndMargin, dt.Height);
                double z1c = Math.Min(zTop, z1);
                // Drops openings that end up thinner than EndMargin after clamping and clipping,
                // for instance a door whose sill reaches the top of the wall.
                if (s1 - s0 < EndMargin || z1c - z0 < EndMargin) continue;

                list.Add(new OpeningRect
                {
                    S0 = s0, S1 = s1, Z0 = z0, Z1 = z1c,
                    IsDoor = true, InstanceIndex = i,
                    SwingSide = d.SwingSide, SwingOut = d.SwingOut,
                    LeafThickness = dt.Thickness > 0 ? dt.Thickness : EndMargin,
                    SwingDegrees = dt.SwingDegrees > 0 ? dt.SwingDegrees : 90.0,
                    DoorLeafCount = ArchDoorTypeSketch.NormalizedLeafCount(dt.LeafCount),
                    FrameThickness = dt.Thickness,
                    OpenTop = z1 > zTop + 0.02,
                    IntentZ0 = z0,
                    IntentZ1 = z1
                });
            }

            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                StructuralShellArchWindow w;
                if (!ArchOpeningStoreAccess.TryGetWindow(i, out w) || w == null) continue;
                if (w.ShellArchIndex != wallIndex || w.Visible != 0) continue;
                StructuralArchWindowType wt;
                if (!ArchOpeningStoreAccess.TryGetWindowType(w.WindowTypeIndex, out wt) || wt == null) continue;

                double cutW, glassH;
                // Windows take their cut width and glass height from GetCutSize rather than from
                // raw type fields, and those two values drive the span and band.
                ArchWindowTypeSketch.GetCutSize(wt, out cutW, out glassH);

                double hw = cutW * 0.5;
                double s0 = w.OffsetAlong - hw;
                double s1 = w.OffsetAlong + hw;
                ClampOpening(ref s0, ref s1, len);

                // A positive sill on the instance overrides the type's sill. Zero or a negative
                // value falls back to the type.
                double sillH = w.SillHeight > 0 ? w.SillHeight : wt.SillHeight;
                double z0 = zBase + Math.Max(0, sillH);
                double z1 = z0 + Math.Max(EndMargin, glassH);
                double z1c = Math.Min(zTop, z1);
                if (s1 - s0 < EndMargin || z1c - z0 < EndMargin) continue;

                // Window shape and muntin data are copied from the type. Column and row counts are
                // floored at 1, and DivideArch is reduced to 0 or 1.
                var _rect = new OpeningRect
                {
                    S0 = s0, S1 = s1, Z0 = z0, Z1 = z1c,
                    IsDoor = false, InstanceIndex = i,
                    LeafThickness = wt.Thickness > 0 ? wt.Thickness : EndMargin,
                    FrameThickness = wt.Thickness > 0 ? wt.Thickness : EndMargin,
                    OpenTop = z1 > zTop + 0.02,
                    IntentZ0 = z0,
                    IntentZ1 = z1,
                    WindowShape = wt.Shape,
                    MuntinCols = wt.MuntinCols < 1 ? 1 : wt.MuntinCols,
                    MuntinRows = wt.MuntinRows < 1 ? 1 : wt.MuntinRows,
                    DivideArch = wt.DivideArch != 0 ? 1 : 0,
                    ArchRise = wt.ArchRise,
                    ArchRadius = ArchWindowTypeSketch.DerivedArchRadius(cutW, wt.ArchRise, wt.ArchRadius),
                    MuntinThickness = wt.MuntinThickness,
                    MuntinV = ArchWindowTypeSketch.BarArray(wt.MuntinV),
                    MuntinH = ArchWindowTypeSketch.BarArray(wt.MuntinH),
                    MuntinSegs = ArchWindowTypeSketch.SegArray(wt),
                };
                list.Add(_rect);
            }

            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                StructuralShellArchOpening o;
                if (!ArchOpeningStoreAccess.TryGetOpening(i, out o) || o == null) continue;
                if (o.ShellArchIndex != wallIndex || o.Visible != 0) continue;
                StructuralArchOpeningType ot;
                if (!ArchOpeningStoreAccess.TryGetOpeningType(o.OpeningTypeIndex, out ot) || ot == null) continue;

                double hw = ot.Width * 0.5;
                double s0 = o.OffsetAlong - hw;
                double s1 = o.OffsetAlong + hw;
                ClampOpening(ref s0, ref s1, len);
                // Plain openings use the same sill override rule as windows and are flagged IsVoid
                // so they are not mistaken for windows.
                double sillH = o.SillHeight > 0 ? o.SillHeight : ot.SillHeight;
                double zc0 = zBase + Math.Max(0, sillH);
                double z1 = zc0 + Math.Max(EndMargin, ot.Height);
                double zc1 = Math.Min(zTop, z1);
                if (s1 - s0 < EndMargin || zc1 - zc0 < EndMargin) continue;
                list.Add(new OpeningRect
                {
                    S0 = s0, S1 = s1, Z0 = zc0, Z1 = zc1,
                    IsDoor = false, IsVoid = true, InstanceIndex = i,
                    LeafThickness = ot.Thickness > 0 ? ot.Thickness : EndMargin,
                    FrameThickness = ot.Thickness > 0 ? ot.Thickness : EndMargin,
                    OpenTop = z1 > zTop + 0.02,
                    IntentZ0 = zc0,
                    IntentZ1 = z1
                });
            }

            // Slices from stacked walls are added after the wall's own openings, so the duplicate
            // check in TryAddSpanningSlice sees them. The list is then sorted by start station.
            AppendSpanningOpeningsFromOtherWalls(wallIndex, wall, len, zBase, zTop, list);
            list.Sort((a, b) => a.S0.CompareTo(b.S0));
            return list;
        }

        /// <summary>Vertical extent of wall quad, raised to the roof clip top when set.</summary>
        private static void GetWallZExtents(StructuralShellArchElement wall,
            out double zBase, out double zTop)
        {
            // Both bounds start from the lower of points 1 and 2. The loop then widens them over
            // all points.
            zBase = Math.Min(wall.PointZReal[1], wall.PointZReal[2]);
            zTop = zBase;
            for (int i = 1; i <= wall.PointNumbers; i++)
            {
                if (wall.PointZReal[i] < zBase) zBase = wall.PointZReal[i];
                if (wall.PointZReal[i] > zTop) zTop = wall.PointZReal[i];
            }
            // When a roof clip is set, the top is raised to whichever clip height is higher. The
            // base is never changed.
            if (wall.RoofClipHasIntent == 1)
            {
                zTop = Math.Max(zTop, wall.RoofClipTopZ1);
                zTop = Math.Max(zTop, wall.RoofClipTopZ2);
            }
        }

        /// <summary>
        /// Doors/windows on another wall whose plan line matches this wall and whose
        /// intended top rises above that wall — project/clip holes onto this host.
        /// </summary>
        private static void AppendSpanningOpeningsFromOtherWalls(int wallIndex,
            StructuralShellArchElement wall, double len, double zBase, double zTop,
            List<OpeningRect> list)
        {
            // Only walls with exactly the same plan endpoints, in either direction, are
            // considered. Collinear overlap alone is not enough here.
            if (list == null || wall == null || len < 1e-9) return;

            const double zTol = 0.02;
            for (int other = 1; other <= ShellArch.Number; other++)
            {
                if (other == wallIndex) continue;
                StructuralShellArchElement ow;
                if (!ShellArchStoreAccess.TryGetShellArch(other, out ow) || ow == null || ow.Visible != 0
                    || ow.PointNumbers < 2) continue;
                if (!WallsSharePlanRun(ow, wall, EndMargin)) continue;

                double owZ0, owZ1;
                GetWallZExtents(ow, out owZ0, out owZ1);

                // Only openings whose intended top rises above their owner's top by more than zTol
                // are carried over. Ones that fit within their owner contribute nothing to this
                // wall.
                for (int i = 1; i <= ShellArchDoor.Number; i++)
                {
                    StructuralShellArchDoor d;
                    if (!ArchOpeningStoreAccess.TryGetDoor(i, out d) || d == null) continue;
                    if (d.ShellArchIndex != other || d.Visible != 0) continue;
                    StructuralArchDoorType dt;
                    if (!ArchOpeningStoreAccess.TryGetDoorType(d.DoorTypeIndex, out dt) || dt == null) continue;

                    // Owner stations are left unclamped, so the full intended span is mapped onto
                    // this wall.
                    double hw = dt.Width * 0.5;
                    double ownerS0 = d.OffsetAlong - hw;
                    double ownerS1 = d.OffsetAlong + hw;
                    double intendedZ0 = owZ0 + Math.Max(0, d.SillHeight);
                    double intendedZ1 = intendedZ0 + Math.Max(EndMargin, dt.Height);
                    if (intendedZ1 <= owZ1 + zTol) continue;

                    TryAddSpanningSlice(ow, wall, len, zBase, zTop, zTol,
                        ownerS0, ownerS1, intendedZ0, intendedZ1, list,
                        true, false, i, d.SwingSide, d.SwingOut,
                        dt.Thickness > 0 ? dt.Thickness : EndMargin,
                        dt.SwingDegrees > 0 ? dt.SwingDegrees : 90.0, dt.Thickness);
                }

                for (int i = 1; i <= ShellArchWindow.Number; i++)
                {
                    StructuralShellArchWindow w;
                    if (!ArchOpeningStoreAccess.TryGetWindow(i, out w) || w == null) continue;
                    if (w.ShellArchIndex != other || w.Visible != 0) continue;
                    StructuralArchWindowType wt;
                    if (!ArchOpeningStoreAccess.TryGetWindowType(w.WindowTypeIndex, out wt) || wt == null) continue;

                    double cutW, glassH;
                    ArchWindowTypeSketch.GetCutSize(wt, out cutW, out glassH);

                    double hw = cutW * 0.5;
                    double ownerS0 = w.OffsetAlong - hw;
                    double ownerS1 = w.OffsetAlong + hw;
                    double sillH = w.SillHeight > 0 ? w.SillHeight : wt.SillHeight;
                    double intendedZ0 = owZ0 + Math.Max(0, sillH);
                    double intendedZ1 = intendedZ0 + Math.Max(EndMargin, glassH);
                    if (intendedZ1 <= owZ1 + zTol) continue;

                    // Windows pass their cut size and full muntin data so the slice draws like the
                    // original. Door swing arguments are zero.
                    TryAddSpanningSlice(ow, wall, len, zBase, zTop, zTol,
                        ownerS0, ownerS1, intendedZ0, intendedZ1, list,
                        false, false, i, 0, 0,
                        wt.Thickness > 0 ? wt.Thickness : EndMargin, 0.0,
                        wt.Thickness > 0 ? wt.Thickness : EndMargin,
                        wt.Shape, wt.MuntinCols, wt.MuntinRows,
                        wt.DivideArch != 0 ? 1 : 0, wt.ArchRise,
                        ArchWindowTypeSketch.DerivedArchRadius(cutW, wt.ArchRise, wt.ArchRadius),
                        wt.MuntinThickness,
                        ArchWindowTypeSketch.BarArray(wt.MuntinV),
                        ArchWindowTypeSketch.BarArray(wt.MuntinH),
                        ArchWindowTypeSketch.SegArray(wt));
                }

                for (int i = 1; i <= ShellArchOpening.Number; i++)
                {
                    StructuralShellArchOpening o;
                    if (!ArchOpeningStoreAccess.TryGetOpening(i, out o) || o == null) continue;
                    if (o.ShellArchIndex != other || o.Visible != 0) continue;
                    StructuralArchOpeningType ot;
                    if (!ArchOpeningStoreAccess.TryGetOpeningType(o.OpeningTypeIndex, out ot) || ot == null) continue;

                    double hw = ot.Width * 0.5;
                    double ownerS0 = o.OffsetAlong - hw;
                    double ownerS1 = o.OffsetAlong + hw;
                    double sillH = o.SillHeight > 0 ? o.SillHeight : ot.SillHeight;
                    double intendedZ0 = owZ0 + Math.Max(0, sillH);
                    double intendedZ1 = intendedZ0 + Math.Max(EndMargin, ot.Height);
                    if (intendedZ1 <= owZ1 + zTol) continue;
                    // Plain openings pass window shape 0 and keep the default muntin values.
                    TryAddSpanningSlice(ow, wall, len, zBase, zTop, zTol,
                        ownerS0, ownerS1, intendedZ0, intendedZ1, list,
                        false, true, i, 0, 0,
                        ot.Thickness > 0 ? ot.Thickness : EndMargin, 0.0,
                        ot.Thickness > 0 ? ot.Thickness : EndMargin, 0);
                }
            }
        }

        /// <summary>One 3D hole per distinct vertical band (top/bottom/middle split).</summary>
        private static void TryAddSpanningSlice(StructuralShellArchElement owner,
            StructuralShellArchElement target, double targetLen, double zBase, double zTop,
            double zTol, double ownerS0, double ownerS1, double intendedZ0, double intendedZ1,
            List<OpeningRect> list, bool isDoor, bool isVoid, int instance, int swingSide,
            int swingOut, double leaf, double swingDeg, double frame,
            int windowShape = 0, int muntinCols = 1, int muntinRows = 1,
            int divideArch = 0, double archRise = 0, double archRadius = 0,
            double muntinThickness = 0,
            double[] muntinV = null, double[] muntinH = null,
            MIBEZO.Classes.StructuralArchMuntinSeg[] muntinSegs = null)
        {
            // The band is the part of the intended height that lies within this wall. Example:
            // owner 0..3, window 2..4, this wall 3..6 gives a band of 3..4.
            double bandBot = Math.Max(zBase, intendedZ0);
            double bandTop = Math.Min(zTop, intendedZ1);
            if (bandTop - bandBot < EndMargin) return;
            // At or above this wall's top cap — nothing to cut on this solid.
            if (bandBot >= zTop - zTol) return;
            // At or below this wall's bottom cap — nothing to cut on this solid.
            if (bandTop <= zBase + zTol) return;

            double s0, s1;
            // The owner's stations are re-expressed along this wall, which handles walls drawn in
            // the opposite direction, and are then clamped to this wall's length.
            if (!TryMapOpeningStations(owner, ownerS0, ownerS1, target, targetLen, out s0, out s1))
                return;
            ClampOpening(ref s0, ref s1, targetLen);
            if (s1 - s0 < EndMargin) return;

            // Dedup: skip when the same rect is already listed.
            for (int k = 0; k < list.Count; k++)
            {
                var e = list[k];
                if (e.InstanceIndex == instance && e.IsDoor == isDoor && e.IsVoid == isVoid
                    && Math.Abs(e.S0 - s0) < 0.02 && Math.Abs(e.S1 - s1) < 0.02
                    && Math.Abs(e.Z0 - bandBot) < 0.02 && Math.Abs(e.Z1 - bandTop) < 0.02)
                    return;
            }

            // OpenBottom is set when the intended opening starts below this wall, or when the band
            // begins at its base within 2 * zTol. In the example, 2 < 2.98, so the slice is open
            // at the bottom.
            list.Add(new OpeningRect
            {
                S0 = s0, S1 = s1, Z0 = bandBot, Z1 = bandTop,
                IsDoor = isDoor, IsVoid = isVoid, InstanceIndex = instance,
                SwingSide = swingSide, SwingOut = swingOut,
                LeafThickness = leaf, SwingDegrees = swingDeg, FrameThickness = frame,
                OpenBottom = intendedZ0 < zBase - zTol
                    || Math.Abs(bandBot - zBase) <= zTol * 2,
                OpenTop = intendedZ1 > zTop + zTol,
                IntentZ0 = intendedZ0, IntentZ1 = intendedZ1,
                WindowShape = windowShape, MuntinCols = muntinCols < 1 ? 1 : muntinCols, MuntinRows = muntinRows < 1 ? 1 : muntinRows, DivideArch = divideArch != 0 ? 1 : 0, ArchRise = archRise, ArchRadius = archRadius, MuntinThickness = muntinThickness,
                MuntinV = muntinV, MuntinH = muntinH, MuntinSegs = muntinSegs
            });
        }

        /// <summary>Same end points in plan (either direction).</summary>
        private static bool WallsSharePlanRun(StructuralShellArchElement a,
            StructuralShellArchElement b, double tol)
        {
            // Endpoints are compared with WallCornerMerge.SamePlanXY at tolerance tol, in the same
            // order and then reversed, so one wall drawn backwards still matches.
            if (a == null || b == null) return false;

            double ax0 = a.PointXReal[1], ay0 = a.PointYReal[1];
            double ax1 = a.PointXReal[2], ay1 = a.PointYReal[2];
            double bx0 = b.PointXReal[1], by0 = b.PointYReal[1];
            double bx1 = b.PointXReal[2], by1 = b.PointYReal[2];

            bool same = WallCornerMerge.SamePlanXY(ax0, ay0, bx0, by0, tol)
                     && WallCornerMerge.SamePlanXY(ax1, ay1, bx1, by1, tol);
            bool rev = WallCornerMerge.SamePlanXY(ax0, ay0, bx1, by1, tol)
                    && WallCornerMerge.SamePlanXY(ax1, ay1, bx0, by0, tol);
            return same || rev;
        }

        /// <summary>Map owner along-wall segment [s0,s1] onto another wall; reject if off the target line.</summary>
        private static bool TryMapOpeningStations(StructuralShellArchElement from, double s0, double s1,
            StructuralShellArchElement to, double toLen, out double t0, out double t1)
        {
            // Outputs are zeroed first so callers see 0 whenever the mapping is rejected.
            t0 = t1 = 0;
            double fromLen = WallLength(from);
            if (fromLen < 1e-9 || toLen < 1e-9) return false;

            // Stations become plan points along the owner's axis, and those points are projected
            // onto the target's axis. Example: owner (0,0)→(4,0), target (4,0)→(0,0), stations
            // 1..2 give t values 3 and 2, which become 2..3 after the swap.
            double fux = (from.PointXReal[2] - from.PointXReal[1]) / fromLen;
            double fuy = (from.PointYReal[2] - from.PointYReal[1]) / fromLen;
            double tux = (to.PointXReal[2] - to.PointXReal[1]) / toLen;
            double tuy = (to.PointYReal[2] - to.PointYReal[1]) / toLen;

            // Endpoints in plan → station t on target (0..toLen).
            double px0 = from.PointXReal[1] + fux * s0;
            double py0 = from.PointYReal[1] + fuy * s0;
            double px1 = from.PointXReal[1] + fux * s1;
            double py1 = from.PointYReal[1] + fuy * s1;

            t0 = (px0 - to.PointXReal[1]) * tux + (py0 - to.PointYReal[1]) * tuy;
            t1 = (px1 - to.PointXReal[1]) * tux + (py1 - to.PointYReal[1]) * tuy;
            if (t0 > t1) { double tmp = t0; t0 = t1; t1 = tmp; }

            // Rejects spans lying wholly before the target's start or past its end by more than
            // 0.05. Partial overlap passes, and ClampOpening trims it afterwards.
            if (t1 < -0.05 || t0 > toLen + EndMargin) return false;

            // Center plan distance to target line → 0 for a true stacked pair.
            double mid = 0.5 * (t0 + t1);
            double qx = to.PointXReal[1] + tux * mid;
            double qy = to.PointYReal[1] + tuy * mid;
            double mx = from.PointXReal[1] + fux * (0.5 * (s0 + s1));
            double my = from.PointYReal[1] + fuy * (0.5 * (s0 + s1));
            // Distance from the owner span's midpoint to the target line. Anything over 0.08 means
            // the walls are offset in plan, not truly stacked, so the mapping is refused.
            double cross = Math.Abs((mx - qx) * (-tuy) + (my - qy) * tux);
            if (cross > 0.08) return false;

            return true;
        }

        /// <summary>
        /// Clips the span to [0, len]. If less than EndMargin remains, it recentres a 0.05-wide
        /// span (±0.025) on the clipped midpoint. Example: -0.5..0.02 clips to 0..0.02, centre
        /// 0.01, giving 0..0.035. Callers still reject that because it is narrower than EndMargin.
        /// </summary>
        private static void ClampOpening(ref double s0, ref double s1, double len)
        {
            if (s0 < 0) s0 = 0;
            if (s1 > len) s1 = len;
            if (s1 - s0 < EndMargin)
            {
                double c = 0.5 * (Math.Max(0, s0) + Math.Min(len, s1));
                if (c < 0) c = 0;
                if (c > len) c = len;
                s0 = Math.Max(0, c - 0.025);
                s1 = Math.Min(len, c + 0.025);
                // Falls back to [0, min(len, EndMargin)] when the recentred span collapses, which
                // happens when len is zero.
                if (s1 <= s0)
                {
                    s0 = 0;
                    s1 = Math.Min(len, EndMargin);
                }
            }
        }

        /// <summary>
        /// Plan length from point 1 to point 2, ignoring Z. Callers check PointNumbers &gt;= 2
        /// before using it.
        /// </summary>
        public static double WallLength(StructuralShellArchElement wall)
        {
            double dx = wall.PointXReal[2] - wall.PointXReal[1];
            double dy = wall.PointYReal[2] - wall.PointYReal[1];
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
