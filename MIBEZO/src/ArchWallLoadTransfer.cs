/*
 * Spreads the gravity weight of drawn architectural walls onto the structural model as loads. Run
 * first strips shell loads tagged with TransferredShellLoadType. For each wall it then builds the
 * plan segment and height, turns the openings into a piecewise line-load intensity along the wall,
 * and slices the wall into short cells that each carry one intensity. Each loaded cell goes, in
 * strict order, to the closest qualifying beam at the wall's base level, else to the smallest slab
 * whose outline contains it, else to a column end within reach; anything left over is reported as
 * unsupported. Beam and column loads are gathered across all walls and written after the loop,
 * while slab forces are summed per shell and written once as a pressure; LastReport and
 * AmsDraw.TransfereChangeW carry the outcome out to other code.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace MIBEZO
{
    public static class ArchWallLoadTransfer
    {
        // ================= constants =================
        private const double TolZ = 0.001;
        /// <summary>
        /// Used by IsNearParallel as the half-width of the band around 90° in which a frame is
        /// rejected as crossing the wall.
        /// </summary>
        private const double AngleTol = 0.1745329251994329577; // 10 degrees in rad
        /// <summary>
        /// General small-value threshold for plan lengths, intensities, forces, areas and beam
        /// stations; anything below it is treated as zero.
        /// </summary>
        private const double MinIntensity = 1e-9;
        /// <summary>
        /// Tolerance for treating two intensities as equal when merging runs; it also serves as the
        /// minimum wall height and the minimum unsupported length that triggers the warning box.
        /// </summary>
        private const double MergeWTol = 1e-6;
        /// <summary>
        /// Written as the LoadType of every shell load that ApplySlabLoads creates, so
        /// ClearTransferredShellLoads can find those loads again and drop them while leaving user
        /// loads alone.
        /// </summary>
        public const int TransferredShellLoadType = -1;
        /// <summary>
        /// Direction code written on transferred shell loads and required when ApplySlabLoads looks
        /// for an existing one to add to.
        /// </summary>
        private const int GravityDirection = 5;

        /// <summary>
        /// Replaced at the end of every Run, including the early return when there are no walls.
        /// </summary>
        public static TransferReport LastReport;

        // Remove transferred shell loads on every shell so the system can be recalculated.
        #region ClearTransferredShellLoads
        public static void ClearTransferredShellLoads()
        {
            // Compacts each shell's 1-based load list in place. Surviving loads shift down to slot
            // keep in their original order, and SetShellLoadNumber then cuts off the stale tail.
            // Example: loads [A, T, B] with T transferred give k=1, keep=1 (no copy), k=2 skipped,
            // k=3, keep=2 (B copied into slot 2), and the count is set to 2. Null entries are
            // dropped the same way.
            int count = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= count; i++)
            {
                StructuralShellElement shell;
                if (!ShellStoreAccess.TryGetShell(i, out shell) || shell == null)
                    continue;
                if (shell.Loads == null || shell.Loads.Count == 0)
                    continue;

                int n = shell.Loads.Count;
                int keep = 0;
                for (int k = 1; k <= n; k++)
                {
                    StructuralShellLoad load = shell.Loads[k - 1];
                    if (load == null) continue;
                    if (load.LoadType == TransferredShellLoadType) continue;
                    keep++;
                    // While nothing before slot k has been dropped, the load already sits in its
                    // final slot, so no rewrite is needed.
                    if (keep == k) continue;
                    StructuralModelAnalysisBridge.SetShellLoadPattern(i, keep, load.PatternIndex);
                    StructuralModelAnalysisBridge.SetShellLoadType(i, keep, load.LoadType);
                    StructuralModelAnalysisBridge.SetShellLoadDirection(i, keep, load.Direction);
                    StructuralModelAnalysisBridge.SetShellLoadUniform(i, keep, load.Uniform);
                    StructuralModelAnalysisBridge.SetShellLoadA(i, keep, load.A);
                    StructuralModelAnalysisBridge.SetShellLoadB(i, keep, load.B);
                    StructuralModelAnalysisBridge.SetShellLoadC(i, keep, load.C);
                    StructuralModelAnalysisBridge.SetShellLoadD(i, keep, load.D);
                    StructuralModelAnalysisBridge.SetShellLoadRestriction(i, keep, load.Restriction);
                }

                // Only shells whose load count actually changed are committed.
                if (keep != n)
                {
                    StructuralModelAnalysisBridge.SetShellLoadNumber(i, keep);
                    StructuralModelMutationService.CommitShell(i);
                }
            }
        } 
        #endregion

        #region Public entry
        /// <summary>
        /// Clears transferred shell loads, processes every wall, then writes the collected beam,
        /// slab and column loads in that order. Returns the report, which is also stored in
        /// LastReport.
        /// </summary>
        public static TransferReport Run()
        {
            TransferReport report = new TransferReport();
            report.Warnings = new List<string>();
            // Reset here; the insertion helpers and ApplySlabLoads set it to 1 whenever they write
            // a load.
            AmsDraw.TransfereChangeW = 0;

            // Always clear first so re-running matches the drawn walls exactly.
            ClearTransferredShellLoads();

            // With no walls, the shell loads have still been cleared, but an empty report is
            // returned and no message box is shown.
            if (ShellArch.Number <= 0)
            {
                LastReport = report;
                return report;
            }

            // Beam UDLs and column points are only collected here and written after all walls,
            // while slabForce sums the force per shell index across all walls so that each shell
            // gets a single pressure update.
            List<BeamUdl> beamUdls = new List<BeamUdl>(128);
            List<ColumnPoint> columnPts = new List<ColumnPoint>(64);
            Dictionary<int, double> slabForce = new Dictionary<int, double>();

            for (int wallIndex = 1; wallIndex <= ShellArch.Number; wallIndex++)
            {
                // Counted before any geometry check, so this includes walls that are skipped
                // below.
                report.WallsConsidered++;
                WallGeom g;
                if (!TryGetWallGeom(wallIndex, out g))
                    continue;
                if (g.Weight <= 0)
                    continue;

                report.WallsWithWeight++;

                // Per-unit-area line load w = weight * (height - openingsHeight).
                List<IntensityInterval> intervals = BuildIntensityIntervals(wallIndex, g);
                if (intervals.Count == 0)
                {
                    report.Warnings.Add("Wall " + wallIndex + ": no solid weight after openings.");
                    continue;
                }

                // Cell length is L/40 clamped to [0.05, 0.25]. Examples: L=4 gives 0.1 (40 cells),
                // L=20 gives 0.5 clamped to 0.25 (80 cells), and L=1 gives 0.025 raised to 0.05
                // (20 cells).
                double step = Math.Min(0.25, Math.Max(0.05, g.L / 40.0));
                List<SampleCell> cells = SampleWall(g, intervals, step);

                // Order matters: slab assignment skips cells that already have a beam, and the
                // column step skips cells with either a beam or a slab.
                AssignNearestBeams(g, cells);
                AssignSupportingSlabs(g, cells);

                // Each of these adds its own share to report.TotalForceEstimate, so each loaded
                // cell's force is counted at most once.
                MergeBeamUdls(g, cells, beamUdls, ref report);
                AccumulateSlabForces(g, cells, slabForce, ref report);
                TransferUnsupportedToColumns(g, wallIndex, cells, columnPts, ref report);
            }

            // Commit beam UDLs: one frame's UDLs are appended sequentially, so the
            // N+1 slot read by GetFrameLoadDNumber stays correct across multiple inserts.
            foreach (BeamUdl u in beamUdls)
                InsertBeamUdl(u.Frame, u.Dis1, u.Dis2, u.Val);

            // Runs after all walls so that one shell hit by several walls gets a single summed
            // pressure.
            ApplySlabLoads(slabForce, report);

            foreach (ColumnPoint c in columnPts)
                InsertColumnPoint(c.Frame, c.Distance, c.Force);

            // SlabAssignments counts distinct shells that received force, not the number of shell
            // load entries written per pattern.
            report.BeamSegments = beamUdls.Count;
            report.ColumnPoints = columnPts.Count;
            report.SlabAssignments = slabForce.Count;

            LastReport = report;
            // A message appears only when a wall left some load unsupported; see
            // ShowReportIfNeeded.
            ShowReportIfNeeded(report);
            return report;
        }
        #endregion

        /// <summary>
        /// A value type that is passed by ref wherever its counters are changed. ApplySlabLoads
        /// receives a copy, but its warnings still reach the caller because Warnings is a shared
        /// list reference.
        /// </summary>
        public struct TransferReport
        {
            public int WallsConsidered;
            public int WallsWithWeight;
            public int BeamSegments;
            public int ColumnPoints;
            public int SlabAssignments;
            /// <summary>
            /// Sum of intensity × wall length over beam runs, slab cells and column runs;
            /// unsupported runs are left out, and no SelfWeight factor is applied.
            /// </summary>
            public double TotalForceEstimate;
            /// <summary>
            /// Plan length, summed over all walls, of runs that found no beam, slab or column.
            /// </summary>
            public double UnsupportedLength;
            public int UnsupportedWalls;
            public List<string> Warnings;
        }

        /// <summary>
        /// Plan segment taken from the wall's points 1 and 2, with the vertical extent taken from
        /// the Z of every point.
        /// </summary>
        private struct WallGeom
        {
            public int Index;
            public double X0, Y0, X1, Y1;
            public double L;
            public double Ux, Uy;      // unit along (line direction)
            public double Nx, Ny;      // unit normal (perpendicular in plan)
            /// <summary>
            /// ZBase is the lowest point Z and is the level at which beams, slabs and columns must
            /// sit to receive load.
            /// </summary>
            public double ZBase, ZTop, H;
            public double Weight;       // per-unit-area gravity load
            public double Thick;
            /// <summary>
            /// Plan direction folded into [0, π], so a wall drawn in either direction gets the same
            /// angle.
            /// </summary>
            public double Angle;
        }

        /// <summary>
        /// One span [S0, S1], measured along the wall from (X0, Y0), carrying a constant line load
        /// W.
        /// </summary>
        private struct IntensityInterval
        {
            public double S0, S1, W;
        }

        /// <summary>
        /// One sampling slice of the wall; W is the intensity at Mid, and DistToBeam starts at
        /// double.MaxValue so the first qualifying beam always wins.
        /// </summary>
        private struct SampleCell
        {
            public double S0, S1, Mid, W;
            public int BeamIndex;       // 0 if unassigned
            public int ShellIndex;      // 0 if unassigned
            public double DistToBeam;
        }

        /// <summary>
        /// Dis1 and Dis2 are relative stations along the frame, between 0 and 1 from its first
        /// joint; Val is the wall line load before SelfWeight scaling.
        /// </summary>
        private struct BeamUdl
        {
            public int Frame;
            public double Dis1, Dis2, Val;
        }

        /// <summary>
        /// Distance is 0 or 1, depending on which end joint of the column lies at the wall base.
        /// </summary>
        private struct ColumnPoint
        {
            public int Frame;
            public double Distance;
            public double Force;
        }

        #region Wall geometry (ShellArch plan segment)
        /// <summary>
        /// Fails for a missing wall, fewer than 2 points, nonzero Visible, no section or
        /// non-positive section weight, plan length below MinIntensity, or height below MergeWTol.
        /// Points are read from 1-based arrays; only points 1 and 2 define the plan line, and the
        /// rest only widen the Z range.
        /// </summary>
        private static bool TryGetWallGeom(int wallIndex, out WallGeom g)
        {
            g = new WallGeom();
            StructuralShellArchElement info;
            if (!(ShellArchStoreAccess.TryGetShellArch(wallIndex, out info) && info != null)) return false;
            if (info.PointNumbers < 2) return false;
            // Only items whose Visible is 0 are processed, for walls here and for frames and
            // shells elsewhere in this class.
            if (info.Visible != 0) return false;

            double weight = 0.0;
            double thick = 0.0;
            StructuralArchWallSection sec;
            if (ArchWallStoreAccess.TryGetArchWall(info.SectionIndex, out sec) && sec != null)
            {
                weight = sec.Weight;
                thick = sec.AllThickness;
            }
            if (weight <= 0) return false;

            // Index 1 and 2 are the first two points, because the point arrays are used 1-based
            // throughout.
            double x0 = info.PointXReal[1];
            double y0 = info.PointYReal[1];
            double x1 = info.PointXReal[2];
            double y1 = info.PointYReal[2];
            double dx = x1 - x0, dy = y1 - y0;
            double l = Math.Sqrt(dx * dx + dy * dy);
            if (l < MinIntensity) return false;

            double z0 = info.PointZReal[1];
            double zmin = z0, zmax = z0;
            for (int i = 1; i <= info.PointNumbers; i++)
            {
                if (info.PointZReal[i] < zmin) zmin = info.PointZReal[i];
                if (info.PointZReal[i] > zmax) zmax = info.PointZReal[i];
            }
            double h = zmax - zmin;
            if (h < MergeWTol) return false;

            // Atan2 returns a value in (−π, π]; adding π to negative values folds it into [0, π].
            // Example: direction (−1, −1) gives −3π/4, which becomes π/4, the same as (1, 1). A
            // wall along −X gives exactly π, which IsNearParallel still treats as parallel to 0.
            double angle = Math.Atan2(dy, dx);
            if (angle < 0) angle += Math.PI;

            g = new WallGeom
            {
                Index = wallIndex,
                X0 = x0, Y0 = y0, X1 = x1, Y1 = y1,
                L = l,
                Ux = dx / l, Uy = dy / l,
                Nx = -dy / l, Ny = dx / l,
                ZBase = zmin, ZTop = zmax, H = h,
                Weight = weight, Thick = thick, Angle = angle
            };
            return true;
        }
        #endregion

        #region Openings -> piecewise intensity intervals
        /// <summary>
        /// Every clamped opening edge becomes a breakpoint. Each gap between consecutive
        /// breakpoints is tested at its midpoint against every opening, and the vertical overlap of
        /// those openings with the wall's Z range is subtracted from H. Example: L=5, H=3,
        /// Weight=2, one opening over S 1–2 covering 1.2 of the height gives [0,1] w=6, [1,2] w=3.6
        /// and [2,5] w=6.
        /// </summary>
        private static List<IntensityInterval> BuildIntensityIntervals(int wallIndex, WallGeom g)
        {
            // breakpoints: [0, L] ∪ all opening edges (plan projection)
            SortedSet<double> bp = new SortedSet<double> { 0.0, g.L };
            // Opening S0/S1 are plan distances along the wall, and Z0/Z1 are absolute elevations.
            List<ArchOpeningSupport.OpeningRect> openings = ArchOpeningSupport.CollectOpenings(wallIndex);
            foreach (ArchOpeningSupport.OpeningRect o in openings)
            {
                // Clamping to [0, L] keeps breakpoints on the wall; openings with no width left
                // after clamping add no breakpoints.
                double s0 = Math.Max(0.0, Math.Min(g.L, o.S0));
                double s1 = Math.Max(0.0, Math.Min(g.L, o.S1));
                if (s1 - s0 < MinIntensity) continue;
                bp.Add(s0);
                bp.Add(s1);
            }

            List<double> edges = bp.ToList();
            List<IntensityInterval> raw = new List<IntensityInterval>();
            for (int i = 0; i < edges.Count - 1; i++)
            {
                double a = edges[i], b = edges[i + 1];
                if (b - a < MinIntensity) continue;
                // Testing the midpoint avoids ambiguity at shared edges, because each gap lies
                // either wholly inside or wholly outside any opening.
                double mid = 0.5 * (a + b);
                double subtractH = 0.0;
                foreach (ArchOpeningSupport.OpeningRect o in openings)
                {
                    if (mid < o.S0 - MinIntensity || mid > o.S1 + MinIntensity) continue;
                    // Only the part of the opening inside [ZBase, ZTop] reduces the load; an
                    // opening entirely above or below the wall contributes a non-positive overlap
                    // and is ignored.
                    double ov = Math.Min(o.Z1, g.ZTop) - Math.Max(o.Z0, g.ZBase);
                    if (ov > 0) subtractH += ov;
                }
                // Overlapping openings can add up to more than the wall height, so the cap keeps w
                // from going negative.
                if (subtractH > g.H) subtractH = g.H;
                double w = g.Weight * (g.H - subtractH);
                // Tiny values snap to 0 so that fully open spans are skipped by every later step.
                if (w < MinIntensity) w = 0.0;
                raw.Add(new IntensityInterval { S0 = a, S1 = b, W = w });
            }

            // merge adjacent equal-W
            List<IntensityInterval> merged = new List<IntensityInterval>();
            // Joins touching neighbours whose W differs by at most MergeWTol. This happens, for
            // example, when an opening lies outside the wall's Z range and so adds breakpoints
            // without changing the load.
            foreach (IntensityInterval iv in raw)
            {
                if (merged.Count > 0)
                {
                    IntensityInterval last = merged[merged.Count - 1];
                    // The adjacency test matters because gaps narrower than MinIntensity were
                    // skipped above, which can leave a hole between two intervals.
                    if (Math.Abs(last.W - iv.W) <= MergeWTol && Math.Abs(last.S1 - iv.S0) < MinIntensity)
                    {
                        last.S1 = iv.S1;
                        merged[merged.Count - 1] = last;
                        continue;
                    }
                }
                merged.Add(iv);
            }
            return merged;
        }

        /// <summary>
        /// Linear scan in which the first interval containing s (with tolerance) wins, so a point
        /// on a shared edge takes the earlier interval. Returns 0 outside every interval.
        /// </summary>
        private static double IntensityAt(List<IntensityInterval> intervals, double s)
        {
            for (int i = 0; i < intervals.Count; i++)
            {
                IntensityInterval iv = intervals[i];
                if (s >= iv.S0 - MinIntensity && s <= iv.S1 + MinIntensity)
                    return iv.W;
            }
            return 0.0;
        }
        #endregion

        #region 1-D receiver sampling along the wall
        /// <summary>
        /// Splits [0, L] into n equal cells, each taking the intensity at its midpoint. A cell that
        /// straddles an opening edge therefore carries one value over its whole width, and the cell
        /// size sets the resolution of the load pattern.
        /// </summary>
        private static List<SampleCell> SampleWall(WallGeom g, List<IntensityInterval> intervals, double step)
        {
            List<SampleCell> cells = new List<SampleCell>();
            if (g.L <= 0) return cells;

            // At least one cell is made. Example: L=1.03 with step 0.05 gives n=ceil(20.6)=21
            // cells of about 0.049 each.
            int n = Math.Max(1, (int)Math.Ceiling(g.L / step));
            double h = g.L / n;
            for (int k = 0; k < n; k++)
            {
                double s0 = k * h;
                double s1 = (k + 1) * h;
                // Pins the last edge to exactly L so that rounding in k*h leaves no uncovered
                // sliver.
                if (k == n - 1) s1 = g.L;
                double mid = 0.5 * (s0 + s1);
                cells.Add(new SampleCell
                {
                    S0 = s0, S1 = s1, Mid = mid,
                    W = IntensityAt(intervals, mid),
                    BeamIndex = 0, ShellIndex = 0,
                    DistToBeam = double.MaxValue
                });
            }
            return cells;
        }
        #endregion

        #region Beam assignment
        /// <summary>
        /// Both angles are folded into [0, π], so d lies in [0, π], and only a d within AngleTol of
        /// π/2 is rejected. Any other difference is accepted: with a wall at 0, a frame at 45° or
        /// 170° passes, while one at 85° fails.
        /// </summary>
        private static bool IsNearParallel(double angleWall, double angleFrame)
        {
            double d = Math.Abs(angleWall - angleFrame);
            return (d > Math.PI / 2.0 + AngleTol) || (d < Math.PI / 2.0 - AngleTol);
        }

        // Beam footprint in plan = beam centerline surface (DeltaX/Y eccentricity) +
        // section width (rotate-aware) across its length.
        private static bool TryGetBeamFootprint(int frame,
            out double bx1, out double by1, out double bx2, out double by2,
            out double Lbeam, out List<double> stX, out List<double> stY, out double halfWidth)
        {
            // Zeroed first so the out values are defined when the length check fails.
            halfWidth = 0.0; Lbeam = 0.0; by2 = 0.0; bx2 = 0.0; by1 = 0.0; bx1 = 0.0; stX = null; stY = null;

            // bx1..by2 are the raw joint plan coordinates returned to callers, while the footprint
            // below is built from the offset points.
            int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
            int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
            bx1 = StructuralModelAnalysisBridge.GetX(j1);
            by1 = StructuralModelAnalysisBridge.GetY(j1);
            bx2 = StructuralModelAnalysisBridge.GetX(j2);
            by2 = StructuralModelAnalysisBridge.GetY(j2);
            Lbeam = StructuralModelAnalysisBridge.GetFrameLength(frame);
            if (Lbeam < MinIntensity) return false;

            // The rotation is compared in degrees below and decides which section dimension spans
            // the plan width.
            double rotate = StructuralModelAnalysisBridge.GetFrameRotateAngle(frame);
            double sectionD = 0.0, sectionB = 0.0;
            StructuralSection sec;
            if (SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(frame), out sec) && sec != null)
            {
                sectionD = sec.D;
                sectionB = sec.B;
            }

            double px1 = bx1 + StructuralModelAnalysisBridge.GetFrameDeltaX1(frame);
            double py1 = by1 + StructuralModelAnalysisBridge.GetFrameDeltaY1(frame);
            double px2 = bx2 + StructuralModelAnalysisBridge.GetFrameDeltaX2(frame);
            double py2 = by2 + StructuralModelAnalysisBridge.GetFrameDeltaY2(frame);

            // Rotations within 45° of 90° or 270° swap the plan width from B to D. Example: rotate
            // 90 uses D, while rotate 30 or 180 uses B. A missing section leaves the width 0.
            bool cross = (rotate > 45.0 && rotate < 135.0) || (rotate > 225.0 && rotate < 315.0);
            double secDim = cross ? sectionD : sectionB;
            halfWidth = secDim * 0.5;

            // Because the angle is taken with the Y difference negated, the corner offset (−y3,
            // −x3) works out to (h·dy/len, −h·dx/len), where h is secDim/2. Its dot product with
            // (dx, dy) is zero, so the corners sit a half-width either side of the offset
            // centreline.
            double centLine = Math.Atan2(py1 - py2, px2 - px1);
            double x3 = secDim * Math.Cos(centLine) / 2.0;
            double y3 = secDim * Math.Sin(centLine) / 2.0;

            // The lists are 1-based, with a dummy at index 0, and hold four corners in order
            // around the quadrilateral, as CheckIfPointInAria2D is called with a count of 4.
            stX = new List<double> { 0.0, px1 - y3, px1 + y3, px2 + y3, px2 - y3 };
            stY = new List<double> { 0.0, py1 - x3, py1 + x3, py2 + x3, py2 - x3 };
            return true;
        }

        private static bool PointInFootprint(double x, double y, List<double> stX, List<double> stY)
        {
            // The result comes back through the static AmsDraw.INTERSECTION rather than a return
            // value, so the call and the read must stay together with no other
            // CheckIfPointInAria2D call in between.
            AmsDraw.CheckIfPointInAria2D(x, y, 4, stX, stY, 3);
            return AmsDraw.INTERSECTION == 1;
        }

        /// <summary>
        /// Distance to the nearest point of the segment, found by clamping the projection parameter
        /// t to [0, 1]. Example: point (2,1) and segment (0,0)-(4,0) give t=0.5 and distance 1,
        /// while point (6,0) gives t=1.5, clamped to 1, and distance 2.
        /// </summary>
        private static double PerpDistToSegment(double px, double py, double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double len2 = dx * dx + dy * dy;
            // A degenerate segment falls back to the distance from its first end, which avoids
            // dividing by zero.
            if (len2 < 1e-18)
                return Math.Sqrt((px - x1) * (px - x1) + (py - y1) * (py - y1));

            double t = ((px - x1) * dx + (py - y1) * dy) / len2;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            double qx = x1 + t * dx, qy = y1 + t * dy;
            return Math.Sqrt((px - qx) * (px - qx) + (py - qy) * (py - qy));
        }

        // Projection parameter along the beam (0..1) for the nearest point.
        private static double StationOnBeam(double px, double py, double bx1, double by1, double bx2, double by2, double Lbeam)
        {
            double dx = bx2 - bx1, dy = by2 - by1;
            // The dot product is divided by Lbeam² rather than by the joint distance². When the
            // frame length equals that plan distance, this is the usual 0..1 projection. Example:
            // joints (0,0)-(5,0), Lbeam 5, point (2,0.3) give 10/25 = 0.4.
            double t = ((px - bx1) * dx + (py - by1) * dy) / (Lbeam * Lbeam);
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            return t;
        }

        /// <summary>
        /// For every visible beam whose first joint lies at ZBase and that passes the angle test,
        /// each loaded cell becomes a candidate when its midpoint lies inside the footprint or
        /// within a small band of the joint-to-joint line. Each cell keeps the candidate with the
        /// smallest perpendicular distance.
        /// </summary>
        private static void AssignNearestBeams(WallGeom g, List<SampleCell> cells)
        {
            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            for (int f = 1; f <= frameCount; f++)
            {
                if (StructuralModelAnalysisBridge.GetFrameType(f) != AposFrameType.Beam)
                    continue;
                if (StructuralModelAnalysisBridge.GetFrameVisible(f) != 0)
                    continue;

                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                // Only the first joint's elevation is checked against the wall base.
                if (Math.Abs(z1 - g.ZBase) > TolZ)
                    continue;

                double bx1 = StructuralModelAnalysisBridge.GetX(j1);
                double by1 = StructuralModelAnalysisBridge.GetY(j1);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                double bx2 = StructuralModelAnalysisBridge.GetX(j2);
                double by2 = StructuralModelAnalysisBridge.GetY(j2);

                double centAng = Math.Atan2(by2 - by1, bx2 - bx1);
                // Folded the same way as WallGeom.Angle so the two can be compared in
                // IsNearParallel.
                if (centAng < 0) centAng += Math.PI;
                if (!IsNearParallel(g.Angle, centAng))
                    continue;

                double fbx1, fby1, fbx2, fby2, Lbeam, halfWidth;
                List<double> stX, stY;
                if (!TryGetBeamFootprint(f, out fbx1, out fby1, out fbx2, out fby2, out Lbeam, out stX, out stY, out halfWidth))
                    continue;

                for (int ci = 0; ci < cells.Count; ci++)
                {
                    SampleCell c = cells[ci];
                    // Unloaded cells never take a beam, so they stay unassigned all the way
                    // through.
                    if (c.W <= MinIntensity) continue;

                    double cx = g.X0 + c.Mid * g.Ux;
                    double cy = g.Y0 + c.Mid * g.Uy;

                    bool inFoot = PointInFootprint(cx, cy, stX, stY);
                    if (!inFoot)
                    {
                        double dToLine = PerpDistToSegment(cx, cy, fbx1, fby1, fbx2, fby2);
                        // The band is half the wall thickness plus 0.01, with a floor of 0.02.
                        // Example: Thick 0.2 gives 0.11, and Thick 0 gives 0.02.
                        if (dToLine > Math.Max(0.02, g.Thick * 0.5 + 0.01))
                            continue;
                    }

                    // Distance is always measured to the raw joint line, even for cells caught
                    // inside the offset footprint.
                    double d = PerpDistToSegment(cx, cy, fbx1, fby1, fbx2, fby2);
                    // A beam must be closer by more than MinIntensity to replace the current one,
                    // so on a tie the lower frame index is kept.
                    if (d < c.DistToBeam - MinIntensity)
                    {
                        c.DistToBeam = d;
                        c.BeamIndex = f;
                        // SampleCell is a struct, so the modified copy has to be stored back in
                        // the list or the assignment is lost.
                        cells[ci] = c;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the cells and gathers maximal runs of consecutive cells on the same beam with
        /// equal W. Each run becomes one UDL from the beam station of its start to that of its end.
        /// Example: ten 0.1-long cells on beam 7 at W=6 become one UDL covering the projection of s
        /// 0–1.0.
        /// </summary>
        private static void MergeBeamUdls(WallGeom g, List<SampleCell> cells, List<BeamUdl> outUdls, ref TransferReport report)
        {
            int i = 0;
            while (i < cells.Count)
            {
                SampleCell c = cells[i];
                if (c.W <= MinIntensity || c.BeamIndex <= 0) { i++; continue; }

                int beam = c.BeamIndex;
                double val = c.W;
                double segS0 = c.S0;
                double segS1 = c.S1;

                int j = i + 1;
                // A run ends at the first cell with a different beam (including unassigned), a
                // changed intensity, or no load.
                while (j < cells.Count && cells[j].BeamIndex == beam && Math.Abs(cells[j].W - val) <= MergeWTol && cells[j].W > MinIntensity)
                {
                    segS1 = cells[j].S1;
                    j++;
                }

                double bx1, by1, bx2, by2, Lbeam, hw;
                List<double> stX, stY;
                if (!TryGetBeamFootprint(beam, out bx1, out by1, out bx2, out by2, out Lbeam, out stX, out stY, out hw))
                {
                    i = j;
                    continue;
                }

                // The run's end points are mapped back to plan coordinates on the wall line before
                // being projected onto the beam.
                double wx1 = g.X0 + segS0 * g.Ux, wy1 = g.Y0 + segS0 * g.Uy;
                double wx2 = g.X0 + segS1 * g.Ux, wy2 = g.Y0 + segS1 * g.Uy;
                double t1 = StationOnBeam(wx1, wy1, bx1, by1, bx2, by2, Lbeam);
                double t2 = StationOnBeam(wx2, wy2, bx1, by1, bx2, by2, Lbeam);
                // A run that projects to a single station, such as one clamped past the same end
                // of the beam, is dropped and adds no force.
                if (Math.Abs(t1 - t2) < MinIntensity) { i = j; continue; }
                // Swapped so Dis1 < Dis2, whichever way the wall and the beam are drawn.
                if (t2 < t1) { double tmp = t1; t1 = t2; t2 = tmp; }

                outUdls.Add(new BeamUdl
                {
                    Frame = beam,
                    Dis1 = t1,
                    Dis2 = t2,
                    Val = val
                });
                // The force estimate uses the run's length along the wall, not its span on the
                // beam.
                report.TotalForceEstimate += val * Math.Abs(segS1 - segS0);
                i = j;
            }
        }
        #endregion

        #region Slab assignment
        /// <summary>
        /// Collects visible shells of type Shell that have at least 3 joints, all at ZBase, and a
        /// positive area. Each loaded cell without a beam then gets the smallest-area candidate
        /// whose outline contains its midpoint, so an inner slab wins over an enclosing one.
        /// </summary>
        private static void AssignSupportingSlabs(WallGeom g, List<SampleCell> cells)
        {
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            if (shellCount <= 0) return;

            // Build a small candidate list of slab plans at the wall base Z.
            List<(int id, List<double> X, List<double> Y, double A)> slabs
                = new List<(int, List<double>, List<double>, double)>();

            for (int s = 1; s <= shellCount; s++)
            {
                if (StructuralModelAnalysisBridge.GetShellType(s) != AposShellType.Shell)
                    continue;
                if (StructuralModelAnalysisBridge.GetShellVisible(s) != 0)
                    continue;

                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(s);
                if (np < 3) continue;

                // The first joint is checked as a quick reject; the loop below still checks every
                // joint and drops the shell if any is missing or off-level.
                int firstJoint = StructuralModelAnalysisBridge.GetShellJointNo(s, 1);
                if (firstJoint < 1) continue;
                double zFirst = StructuralModelAnalysisBridge.GetZ(firstJoint);
                if (Math.Abs(zFirst - g.ZBase) > TolZ) continue;

                // Index 0 is padding, so vertices sit at 1..np, matching the 1-based lists used by
                // CheckIfPointInAria2D and GetShellAreaSafe.
                List<double> lx = new List<double> { 0.0 };
                List<double> ly = new List<double> { 0.0 };
                bool ok = true;
                for (int pi = 1; pi <= np; pi++)
                {
                    int j = StructuralModelAnalysisBridge.GetShellJointNo(s, pi);
                    if (j < 1) { ok = false; break; }
                    if (Math.Abs(StructuralModelAnalysisBridge.GetZ(j) - g.ZBase) > TolZ) { ok = false; break; }
                    lx.Add(StructuralModelAnalysisBridge.GetX(j));
                    ly.Add(StructuralModelAnalysisBridge.GetY(j));
                }
                if (!ok) continue;

                double area = GetShellAreaSafe(s, lx, ly);
                if (area < MinIntensity) continue;

                slabs.Add((s, lx, ly, area));
            }

            if (slabs.Count == 0) return;

            for (int ci = 0; ci < cells.Count; ci++)
            {
                SampleCell c = cells[ci];
                if (c.W <= MinIntensity) continue;
                // Beam-assigned cells are left alone, so a cell never feeds both a beam and a
                // slab.
                if (c.BeamIndex > 0) continue;

                double cx = g.X0 + c.Mid * g.Ux;
                double cy = g.Y0 + c.Mid * g.Uy;

                int best = 0;
                double bestA = double.MaxValue;
                for (int si = 0; si < slabs.Count; si++)
                {
                    var sl = slabs[si];
                    // Count − 1 is the real vertex count, because index 0 is padding.
                    AmsDraw.CheckIfPointInAria2D(cx, cy, sl.X.Count - 1, sl.X, sl.Y, 3);
                    if (AmsDraw.INTERSECTION != 1)
                        continue;
                    // Strict comparison, so among equal areas the shell found first keeps the
                    // cell.
                    if (sl.A < bestA)
                    {
                        bestA = sl.A;
                        best = sl.id;
                    }
                }
                if (best > 0)
                {
                    c.ShellIndex = best;
                    cells[ci] = c;
                }
            }
        }

        /// <summary>
        /// Prefers the area stored in the model; if that is not positive, it falls back to the
        /// shoelace sum over the 1-based vertices, wrapping the last back to the first. Example:
        /// (0,0),(2,0),(2,2),(0,2) give 0+4+4+0 = 8, so the area is 4.
        /// </summary>
        private static double GetShellAreaSafe(int shellIndex, List<double> lx, List<double> ly)
        {
            double a = StructuralModelAnalysisBridge.GetShellArea(shellIndex);
            if (a > MinIntensity) return a;

            double sum = 0;
            int n = lx.Count - 1;
            for (int i = 1; i <= n; i++)
            {
                int j = (i == n) ? 1 : i + 1;
                sum += lx[i] * ly[j] - lx[j] * ly[i];
            }
            return Math.Abs(sum) * 0.5;
        }

        /// <summary>
        /// Adds W × cell length for each loaded, beam-free cell that has a slab. Because Run shares
        /// the dictionary, a shell's entry grows across every wall that rests on it.
        /// </summary>
        private static void AccumulateSlabForces(WallGeom g, List<SampleCell> cells, Dictionary<int, double> slabForce, ref TransferReport report)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                SampleCell c = cells[i];
                if (c.W <= MinIntensity || c.BeamIndex > 0) continue;
                if (c.ShellIndex <= 0) continue;

                double f = c.W * (c.S1 - c.S0);
                if (f <= MinIntensity) continue;

                double prev;
                if (slabForce.TryGetValue(c.ShellIndex, out prev))
                    slabForce[c.ShellIndex] = prev + f;
                else
                    slabForce[c.ShellIndex] = f;

                report.TotalForceEstimate += f;
            }
        }

        /// <summary>
        /// Turns each shell's summed force into a pressure f/area. For every load pattern with
        /// nonzero SelfWeight, it adds pressure × SelfWeight to the shell's transferred gravity
        /// load for that pattern, creating the load if none exists. Example: f=12 on area 24 gives
        /// 0.5, and SelfWeight 1.2 gives a uniform 0.6.
        /// </summary>
        private static void ApplySlabLoads(Dictionary<int, double> slabForce, TransferReport report)
        {
            if (slabForce == null || slabForce.Count == 0) return;

            foreach (var kv in slabForce)
            {
                int shell = kv.Key;
                double f = kv.Value;
                if (f <= MinIntensity) continue;

                // Vertices are re-read here without the Z check used during assignment; they only
                // feed the fallback area.
                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
                if (np < 3) continue;

                List<double> lx = new List<double> { 0.0 };
                List<double> ly = new List<double> { 0.0 };
                for (int i = 1; i <= np; i++)
                {
                    int j = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                    lx.Add(StructuralModelAnalysisBridge.GetX(j));
                    ly.Add(StructuralModelAnalysisBridge.GetY(j));
                }

                double area = GetShellAreaSafe(shell, lx, ly);
                if (area < MinIntensity)
                {
                    // report is a copy, but this warning still reaches the caller through the
                    // shared Warnings list.
                    report.Warnings.Add("Shell " + shell + ": zero area; wall weight not applied.");
                    continue;
                }

                double pressure = f / area;

                bool changed = false;
                // Patterns are numbered 1..Loads.Number here but stored 0-based as l − 1 on the
                // shell load.
                for (int l = 1; l <= Loads.Number; l++)
                {
                    double sw = LoadsStoreAccess.EnsureLoadPattern(l).SelfWeight;
                    if (sw == 0) continue;
                    double uniform = pressure * sw;
                    if (Math.Abs(uniform) < MinIntensity) continue;

                    // find existing architectural self-weight on shell at downward gravity
                    int count = StructuralModelAnalysisBridge.GetShellLoadNumber(shell);
                    // Matches on all three of type, pattern and direction, so user loads on the
                    // same pattern are never altered.
                    int foundIndex = 0;
                    for (int lo = 1; lo <= count; lo++)
                    {
                        if (StructuralModelAnalysisBridge.GetShellLoadType(shell, lo) != TransferredShellLoadType)
                            continue;
                        if (StructuralModelAnalysisBridge.GetShellLoadPattern(shell, lo) != (l - 1))
                            continue;
                        if (StructuralModelAnalysisBridge.GetShellLoadDirection(shell, lo) != GravityDirection)
                            continue;
                        foundIndex = lo;
                        break;
                    }

                    if (foundIndex == 0)
                    {
                        // The count is raised first so that slot count+1 becomes part of the
                        // shell's list before its fields are filled in.
                        foundIndex = count + 1;
                        StructuralModelAnalysisBridge.SetShellLoadNumber(shell, foundIndex);
                        StructuralModelAnalysisBridge.SetShellLoadType(shell, foundIndex, TransferredShellLoadType);
                        StructuralModelAnalysisBridge.SetShellLoadPattern(shell, foundIndex, l - 1);
                        StructuralModelAnalysisBridge.SetShellLoadDirection(shell, foundIndex, GravityDirection);
                        StructuralModelAnalysisBridge.SetShellLoadUniform(shell, foundIndex, uniform);
                    }
                    else
                    {
                        // Adds to an existing matching entry instead of creating a second one for
                        // the same pattern.
                        double a = StructuralModelAnalysisBridge.GetShellLoadUniform(shell, foundIndex);
                        StructuralModelAnalysisBridge.SetShellLoadUniform(shell, foundIndex, a + uniform);
                    }
                    changed = true;
                }

                // Commits the shell and raises the flag only if at least one pattern produced a
                // load.
                if (changed)
                {
                    AmsDraw.TransfereChangeW = 1;
                    StructuralModelMutationService.CommitShell(shell);
                }
            }
        }
        #endregion

        #region Unsupported receivers -> columns
        /// <summary>
        /// Groups consecutive loaded cells with neither a beam nor a slab and equal W into runs.
        /// Each run's total force, w × length, goes as one point load to the nearest column end
        /// within reach of the run's midpoint. Example: a run from s=3.0 to 3.4 at w=6 gives a
        /// force of 2.4, tested at s=3.2. Runs with no column in reach only add to the unsupported
        /// length.
        /// </summary>
        private static void TransferUnsupportedToColumns(WallGeom g, int wallIndex, List<SampleCell> cells,
            List<ColumnPoint> outPts, ref TransferReport report)
        {
            double unsupportedLen = 0.0;
            int i = 0;
            // Ensures each wall adds at most one unsupported warning and one UnsupportedWalls
            // count, however many runs fail.
            bool anyUnsupported = false;
            while (i < cells.Count)
            {
                SampleCell c = cells[i];
                if (c.W <= MinIntensity || c.BeamIndex > 0 || c.ShellIndex > 0)
                {
                    i++;
                    continue;
                }

                double w = c.W;
                double segS0 = c.S0, segS1 = c.S1;
                int j = i + 1;
                // The run stops at any cell that has a beam or slab, a changed intensity, or no
                // load.
                while (j < cells.Count && cells[j].BeamIndex <= 0 && cells[j].ShellIndex <= 0
                    && Math.Abs(cells[j].W - w) <= MergeWTol && cells[j].W > MinIntensity)
                {
                    segS1 = cells[j].S1;
                    j++;
                }

                double length = segS1 - segS0;
                double force = w * length;
                double mid = 0.5 * (segS0 + segS1);
                double px = g.X0 + mid * g.Ux;
                double py = g.Y0 + mid * g.Uy;

                int col;
                double dist, reach;
                // The whole run goes to a single column or to none at all; it is never split
                // between columns.
                if (TryFindNearestColumn(g.ZBase, px, py, out col, out dist, out reach))
                {
                    outPts.Add(new ColumnPoint
                    {
                        Frame = col,
                        Distance = dist,
                        Force = force
                    });
                    report.TotalForceEstimate += force;
                }
                else
                {
                    unsupportedLen += length;
                    if (!anyUnsupported)
                    {
                        report.UnsupportedWalls++;
                        report.Warnings.Add("Wall " + wallIndex + ": unsupported segment(s) with no beam/slab/column at base Z=" + g.ZBase.ToString("0.###"));
                        anyUnsupported = true;
                    }
                }
                i = j;
            }
            // Accumulated across walls, because the report is passed by ref.
            report.UnsupportedLength += unsupportedLen;
        }

        /// <summary>
        /// Looks only at visible columns with an end joint within TolZ of zBase, checking the first
        /// joint before the second. Among those whose joint lies within reach of the point, the
        /// nearest in plan wins, and on a tie the lower frame index is kept. Returns false when
        /// none qualify.
        /// </summary>
        private static bool TryFindNearestColumn(double zBase, double px, double py,
            out int frame, out double distance, out double reach)
        {
            frame = 0;
            distance = 0;
            reach = 0;
            double best = double.MaxValue;

            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            for (int f = 1; f <= frameCount; f++)
            {
                if (StructuralModelAnalysisBridge.GetFrameType(f) != AposFrameType.Column)
                    continue;
                if (StructuralModelAnalysisBridge.GetFrameVisible(f) != 0)
                    continue;

                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                double z2 = StructuralModelAnalysisBridge.GetZ(j2);

                double cx = 0, cy = 0;
                double dist = 0;
                bool found = false;

                // distance is the relative station of the matched joint: 0 for the first joint and
                // 1 for the second.
                if (Math.Abs(z1 - zBase) <= TolZ)
                {
                    cx = StructuralModelAnalysisBridge.GetX(j1);
                    cy = StructuralModelAnalysisBridge.GetY(j1);
                    dist = 0.0;
                    found = true;
                }
                else if (Math.Abs(z2 - zBase) <= TolZ)
                {
                    cx = StructuralModelAnalysisBridge.GetX(j2);
                    cy = StructuralModelAnalysisBridge.GetY(j2);
                    dist = 1.0;
                    found = true;
                }
                if (!found) continue;

                // column plan "width" approximate for reach
                double d = 0.15;
                StructuralSection sec;
                // Half the larger section dimension is used; without a section, the 0.15 default
                // applies.
                if (SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(f), out sec) && sec != null)
                    d = Math.Max(sec.B, sec.D) * 0.5;
                // Example: a 0.4 × 0.6 section gives a reach of 0.3 + 0.05 = 0.35, and a missing
                // section gives 0.2.
                double r = d + 0.05;

                double dd = Math.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
                if (dd > r) continue;
                if (dd < best)
                {
                    best = dd;
                    frame = f;
                    distance = dist;
                    reach = r;
                }
            }
            return frame > 0;
        }
        #endregion

        #region Insertion helpers
        /// <summary>
        /// Applies one wall line load to a frame. For each load pattern with nonzero SelfWeight, a
        /// new distributed-load slot is appended, carrying val × 1000 × SelfWeight at both ends of
        /// the span dis1–dis2. Example: val 3.6 with SelfWeight 1 gives 3600. Every call appends
        /// new slots.
        /// </summary>
        public static void InsertBeamUdl(int frame, double dis1, double dis2, double val)
        {
            // Frame indices are 1-based, and out-of-range frames are ignored.
            if (frame < 1 || frame > StructuralModelAnalysisBridge.GetFrameCount()) return;
            if (dis2 < dis1) { double t = dis1; dis1 = dis2; dis2 = t; }
            // A negligible span or value writes nothing, and it leaves the change flag untouched.
            if (Math.Abs(dis2 - dis1) < MinIntensity || Math.Abs(val) < MinIntensity) return;

            for (int i = 1; i <= Loads.Number; i++)
            {
                double sw = LoadsStoreAccess.EnsureLoadPattern(i).SelfWeight;
                if (sw == 0) continue;
                AmsDraw.TransfereChangeW = 1;
                double swK = 1000.0 * sw;
                // The new load goes into the slot after the current count; the frame's pattern is
                // passed 0-based as i − 1.
                int nd = StructuralModelAnalysisBridge.GetFrameLoadDNumber(frame) + 1;
                StructuralModelAnalysisBridge.SetFrameDistributedLoad(frame, nd, i - 1, 1, 5, -1, 0.0, val * swK, val * swK, 0.0, 0.0, dis1, dis2, dis2, dis2);
            }
        }

        /// <summary>
        /// Same scheme as InsertBeamUdl, but each pattern with nonzero SelfWeight gets one appended
        /// point load of force × 1000 × SelfWeight at the clamped relative distance.
        /// </summary>
        private static void InsertColumnPoint(int frame, double distance, double force)
        {
            if (frame < 1 || frame > StructuralModelAnalysisBridge.GetFrameCount()) return;
            if (Math.Abs(force) < MinIntensity) return;
            // Distance is clamped to [0, 1], the range of relative stations along the frame.
            if (distance < 0.0) distance = 0.0;
            if (distance > 1.0) distance = 1.0;

            for (int p = 1; p <= Loads.Number; p++)
            {
                double sw = LoadsStoreAccess.EnsureLoadPattern(p).SelfWeight;
                if (sw == 0) continue;
                AmsDraw.TransfereChangeW = 1;
                double val = force * 1000.0 * sw;
                // Appended after the frame's current point-load count, with the pattern passed
                // 0-based as p − 1.
                int n = StructuralModelAnalysisBridge.GetFrameLoadPNumber(frame) + 1;
                StructuralModelAnalysisBridge.SetFramePointLoad(frame, n, p - 1, 1, 5,
                    -1, val, distance);
            }
        }
        #endregion

        #region Report
        /// <summary>
        /// Shows a warning box only when there are warnings and some load went unsupported.
        /// Warnings such as "no solid weight" or "zero area" therefore never show on their own.
        /// </summary>
        private static void ShowReportIfNeeded(TransferReport report)
        {
            if (report.Warnings == null || report.Warnings.Count == 0) return;
            if (report.UnsupportedLength <= MergeWTol && report.UnsupportedWalls == 0) return;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Architectural wall load transfer warnings:");
            sb.AppendLine("Walls with weight: " + report.WallsWithWeight);
            sb.AppendLine("Beam UDL segments: " + report.BeamSegments);
            sb.AppendLine("Slab distributed loads: " + report.SlabAssignments);
            sb.AppendLine("Column point loads: " + report.ColumnPoints);
            sb.AppendLine("Unsupported length: " + report.UnsupportedLength.ToString("0.###") + " m");
            // At most eight warnings are listed. Example: with 11 warnings, eight are shown
            // followed by "... +3 more".
            int shown = Math.Min(8, report.Warnings.Count);
            for (int i = 0; i < shown; i++)
                sb.AppendLine("- " + report.Warnings[i]);
            if (report.Warnings.Count > shown)
                sb.AppendLine("... +" + (report.Warnings.Count - shown) + " more");

            // Any exception from MessageBox.Show is swallowed, so Run still returns its report.
            try
            {
                MessageBox.Show(sb.ToString(), "Wall load transfer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch
            {
                // headless / batch safety
            }
        }
        #endregion
    }
}
