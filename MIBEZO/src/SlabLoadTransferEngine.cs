/*
 * Transfers slab shell loads onto beams and joints, and tallies the force each slab should shed
 * against what was actually placed. A report cycle starts with ResetReport, which also rebuilds
 * the map of slabs lying inside larger slabs so their area is subtracted from the host. Each shell
 * is then bracketed by BeginShell and EndShell while the insertion methods add beam trapezoids and
 * joint forces, and FinalizeReport or FormatReportSummary closes the cycle. In the centroid-strip
 * path, each polygon edge gets a strip depth equal to half its distance from the centroid. Beams
 * lying along an edge receive that strip as a distributed load, and edges with no beam send it to
 * their two end joints as simple-span reactions. All bookkeeping lives in static fields shared by
 * every caller, and the chosen method and overlap percentage are saved as a marker line followed
 * by two value lines.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
namespace MIBEZO
{
    /// <summary>
    /// Slab->beam pressure transfer: centroid strips per slab edge onto matching beams,
    /// unmatched edges dumped to their end joints.
    /// </summary>
    public static class SlabLoadTransferEngine
    {
        /// <summary>
        /// Tolerance on the relative 0..1 positions along a frame: an existing distributed load
        /// whose ends lie within 0.01 (1% of the span) of a new trapezoid is merged with it rather
        /// than duplicated.
        /// </summary>
        public const double DisMergeTol = 0.01;
        /// <summary>
        /// Absolute tolerance on load values for that same merge test; 10.0 and 12.5 count as the
        /// same load, 10.0 and 13.5 do not.
        /// </summary>
        public const double ValueMergeTol = 3.0;
        /// <summary>
        /// Direction code used for self-weight trapezoids; shell loads count toward equilibrium and
        /// joint dumps only when their direction is this value or 1.
        /// </summary>
        public const int GravityDirection = 5;
        /// <summary>
        /// Largest allowed ratio of |expected - delivered| to expected before a shell counts as
        /// imbalanced; the beam matcher also reuses it as the minimum share of an edge that a
        /// partly overlapping beam must cover.
        /// </summary>
        public const double EquilibriumTol = 0.05;
        /// <summary>Default edge overlap % (UI overrides via Myglobals.TransferSlabEdgeOverlapPercent).</summary>
        public const double DefaultEdgeOverlapPercent = 90.0;
        /// <summary>
        /// LoadType value that marks a shell load as a plane A·x + B·y + C·z + D evaluated per
        /// point instead of a single uniform value.
        /// </summary>
        public const int NonUniformLoadType = 1;
        /// <summary>
        /// Shell type code that, together with slab MType 3, makes a shell count as a slab in the
        /// opening search and the membrane checks.
        /// </summary>
        private const int MembraneShellType = 1;
        /// <summary>
        /// Type code written into newly created frame distributed-load slots.
        /// </summary>
        private const int TrapezoidalLoadType = 1;
        /// <summary>
        /// Read on every use, so a change to the global percentage takes effect at the next match
        /// without any reset.
        /// </summary>
        public static double EdgeOverlapMin => GetEdgeOverlapFraction();
        public static double GetEdgeOverlapFraction()
        {
            // Converts the global percentage to a 0..1 fraction: 90 gives 0.9, 150 is capped to
            // 1.0, and 0.5 is raised to 1 and gives 0.01; zero, negatives, NaN and infinity fall
            // back to the 90% default.
            double pct = Myglobals.TransferSlabEdgeOverlapPercent;
            // The negated comparison also catches NaN, because any comparison with NaN is false.
            if (!(pct > 0) || double.IsNaN(pct) || double.IsInfinity(pct))
                pct = DefaultEdgeOverlapPercent;
            if (pct < 1.0) pct = 1.0;
            if (pct > 100.0) pct = 100.0;
            return pct / 100.0;
        }
        /// <summary>
        /// Applies the same clamping as GetEdgeOverlapFraction but stays on the percentage scale,
        /// so values saved and loaded are always within 1..100.
        /// </summary>
        public static double ClampEdgeOverlapPercent(double pct)
        {
            if (!(pct > 0) || double.IsNaN(pct) || double.IsInfinity(pct))
                return DefaultEdgeOverlapPercent;
            if (pct < 1.0) return 1.0;
            if (pct > 100.0) return 100.0;
            return pct;
        }
        public const double ParallelSinTol = 0.26; // ~15°
        /// <summary>
        /// Half-width assumed when the frame's section gives no positive Width, B or Height.
        /// </summary>
        public const double DefaultHalfWidth = 0.15;
        /// <summary>
        /// Extra slack added to the half-width when testing how far a beam may sit off an edge
        /// line.
        /// </summary>
        public const double LateralExtraTol = 0.02;
        /// <summary>
        /// Elevation tolerance for treating a frame or another shell as lying on the same level as
        /// a shell.
        /// </summary>
        public const double ZLevelTol = 0.001;

        /// <summary>
        /// Values stored in Myglobals.TransferSlabMethod and written to the project file; on
        /// reading, anything other than MethodCentroidStrips maps to MethodYieldLine.
        /// </summary>
        public const int MethodYieldLine = 0;
        public const int MethodCentroidStrips = 1;

        /// <summary>
        /// First line of the saved method block; reading checks it before using the two lines that
        /// follow.
        /// </summary>
        public const string ProjectMethodMarker = "AMS_TRANSFER_SLAB_METHOD_V1";

        /// <summary>
        /// Aggregate of one transfer cycle. Because it is a struct held in a static field, members
        /// are updated in place through LastReport, and any copy a caller takes is a snapshot that
        /// later updates do not change.
        /// </summary>
        public struct TransferReport
        {
            public int ShellsProcessed;
            public int BeamTrapezoids;
            /// <summary>
            /// Counts calls to InsertFreeEdgeOnStoreJoints that run to completion, one per dumped
            /// edge.
            /// </summary>
            public int FreeEdgeDumps;
            /// <summary>
            /// Sum of TributaryForce for every inserted or merged beam trapezoid, across all
            /// shells.
            /// </summary>
            public double BeamForceEstimate;
            /// <summary>
            /// Sum of |rd1| + |rd2| for every joint dump, so reactions of either sign add to the
            /// estimate.
            /// </summary>
            public double JointForceEstimate;
            public double TotalArea;
            public double TotalExpectedForce;
            /// <summary>
            /// Highest ErrorRatio recorded when EndShell closes a shell.
            /// </summary>
            public double MaxErrorRatio;
            public int ImbalanceCount;
            /// <summary>
            /// Number of frames claimed two or more times, set by SummarizeSharedBeams.
            /// </summary>
            public int SharedBeamCount;
            /// <summary>
            /// Number of shells that PrepareOpeningMap identified as openings; their gross areas
            /// are summed in OpeningAreaDeducted.
            /// </summary>
            public int OpeningShellsSkipped;
            public double OpeningAreaDeducted;
            public List<ShellTransferStats> Shells;
            public List<string> Warnings;
        }

        /// <summary>
        /// Per-shell equilibrium record: BeginShell creates it, and the Account methods fill it
        /// while that shell is current.
        /// </summary>
        public class ShellTransferStats
        {
            public int ShellIndex;
            public double Area;
            public double ExpectedForce;
            public double BeamForce;
            public double JointForce;

            public double DeliveredForce => BeamForce + JointForce;
            public double AbsError => Math.Abs(ExpectedForce - DeliveredForce);
            /// <summary>
            /// With no expected force, any delivered force counts as a full 100% error, and no
            /// delivered force counts as zero error.
            /// </summary>
            public double ErrorRatio => ExpectedForce > 1e-9
                ? AbsError / ExpectedForce
                : (DeliveredForce > 1e-9 ? 1.0 : 0.0);
            /// <summary>
            /// Example: expected 100, beams 70 and joints 26 give delivered 96 and an error of
            /// 0.04, so the shell is balanced against the 0.05 limit.
            /// </summary>
            public bool Balanced => ErrorRatio <= EquilibriumTol;
        }

        /// <summary>
        /// Report of the current or most recent cycle; ResetReport replaces it.
        /// </summary>
        public static TransferReport LastReport;
        /// <summary>
        /// Shell currently open between BeginShell and EndShell, 0 when none; _currentStats is its
        /// record, and it is the same object already added to LastReport.Shells.
        /// </summary>
        private static int _currentShell;
        private static ShellTransferStats _currentStats;
        /// <summary>
        /// Maps a frame index to the shell indexes that claimed it, one entry per claim, so the
        /// same shell may appear more than once.
        /// </summary>
        private static Dictionary<int, List<int>> _beamOwners;
        /// <summary>
        /// Maps each host shell to the opening shells found inside it; _openingShells holds all
        /// openings, and PrepareOpeningMap rebuilds both.
        /// </summary>
        private static Dictionary<int, List<int>> _openingsByHost;
        private static HashSet<int> _openingShells;

        public static void ResetReport()
        {
            // The report must be replaced before PrepareOpeningMap runs, because that call writes
            // opening counts and warnings into LastReport.
            LastReport = new TransferReport
            {
                Warnings = new List<string>(),
                Shells = new List<ShellTransferStats>()
            };
            _currentShell = 0;
            _currentStats = null;
            _beamOwners = new Dictionary<int, List<int>>();
            _openingsByHost = new Dictionary<int, List<int>>();
            _openingShells = new HashSet<int>();
            PrepareOpeningMap();
        }

        /// <summary>
        /// Swaps the ends so that dis1 &lt;= dis2, carrying the paired values along so each value
        /// stays with its position.
        /// </summary>
        public static void NormalizeSegment(ref double dis1, ref double dis2, ref double val1, ref double val2)
        {
            if (dis2 < dis1)
            {
                double td = dis1; dis1 = dis2; dis2 = td;
                double tv = val1; val1 = val2; val2 = tv;
            }
        }

        /// <summary>
        /// True when both end values are below 1e-9 in magnitude; used to skip trapezoids that
        /// would carry no load.
        /// </summary>
        public static bool IsZeroForce(double a, double b)
        {
            return Math.Abs(a) < 1e-9 && Math.Abs(b) < 1e-9;
        }

        public static double ComputeShellPolygonArea(int shellIndex)
        {
            // Prefers the area reported by the model bridge; only when that area is not positive
            // is it rebuilt from joint coordinates.
            double area = StructuralModelAnalysisBridge.GetShellArea(shellIndex);
            if (area > 1e-9)
                return area;

            // Applies the shoelace formula to the plan XY coordinates, with the last vertex
            // wrapping to the first; the absolute value makes vertex order irrelevant. Example: a
            // 4 × 2 rectangle gives a sum of 16 and an area of 8. A vertex with a joint number
            // below 1 drops its edge from the sum.
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            if (n < 3) return 0.0;
            double sum = 0.0;
            for (int i = 1; i <= n; i++)
            {
                int j1 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, i);
                int j2 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, i == n ? 1 : i + 1);
                if (j1 < 1 || j2 < 1) continue;
                sum += StructuralModelAnalysisBridge.GetX(j1) * StructuralModelAnalysisBridge.GetY(j2)
                     - StructuralModelAnalysisBridge.GetX(j2) * StructuralModelAnalysisBridge.GetY(j1);
            }
            return Math.Abs(sum) * 0.5;
        }

        /// <summary>Expected total force = area * sum(|pattern intensity|) (ETABS -Z).</summary>
        public static double ComputeExpectedForce(int shellIndex, double area)
        {
            // Each term is area × |intensity|: self weight for every pattern from 1 to
            // Loads.Number, then every active shell load acting in direction 1 or
            // GravityDirection. Example: area 20 with self-weight intensity 5 and one uniform load
            // of 0.002 (scaled to 2) gives 100 + 40 = 140.
            if (area <= 1e-12) return 0.0;

            double qSum = 0.0;
            for (int p = 1; p <= Loads.Number; p++)
            {
                if (TryGetSelfWeightIntensity(shellIndex, p, out double sw))
                    qSum += area * Math.Abs(sw);
            }

            if (ShellStoreAccess.TryGetShell(shellIndex, out StructuralShellElement shell)
                && shell?.Loads != null)
            {
                for (int i = 0; i < shell.Loads.Count; i++)
                {
                    StructuralShellLoad sl = shell.Loads[i];
                    // LoadType -1 marks an inactive load slot; it is skipped here, in the joint
                    // and beam insertion loops, and in the display filter.
                    if (sl == null || sl.LoadType == -1) continue;
                    int dir = sl.Direction;
                    if (dir != 1 && dir != GravityDirection) continue;
                    if (sl.LoadType == NonUniformLoadType)
                    {
                        // A non-uniform load is sampled once at the average of the shell's vertex
                        // coordinates and multiplied by the whole area; for a plane load over an
                        // irregular polygon this point can differ from the area centroid.
                        double cx = 0, cy = 0, cz = 0;
                        int pn = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
                        if (pn > 0)
                        {
                            for (int p = 1; p <= pn; p++)
                            {
                                int j = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, p);
                                cx += StructuralModelAnalysisBridge.GetX(j);
                                cy += StructuralModelAnalysisBridge.GetY(j);
                                cz += StructuralModelAnalysisBridge.GetZ(j);
                            }
                            cx /= pn; cy /= pn; cz /= pn;
                        }
                        qSum += area * Math.Abs(EvaluateShellLoadIntensity(sl, cx, cy, cz));
                    }
                    else
                    {
                        qSum += area * Math.Abs(ShellUniformIntensity(sl.Uniform));
                    }
                }
            }

            return qSum;
        }

        /// <summary>
        /// Opening a shell while another is still open closes the previous one first, so its
        /// equilibrium is checked before the tallies switch. The shell's net area (gross minus
        /// mapped openings) drives both Area and ExpectedForce. The record is added to the report
        /// at once, so it appears even if EndShell is never called.
        /// </summary>
        public static void BeginShell(int shellIndex)
        {
            // Indexes below 1 are ignored, and any shell already open stays open.
            if (shellIndex < 1) return;
            if (_currentShell != 0 && _currentStats != null)
                EndShell();

            _currentShell = shellIndex;
            double area = ComputeShellNetArea(shellIndex);
            _currentStats = new ShellTransferStats
            {
                ShellIndex = shellIndex,
                Area = area,
                ExpectedForce = ComputeExpectedForce(shellIndex, area),
            };
            if (LastReport.Shells == null) LastReport.Shells = new List<ShellTransferStats>();
            LastReport.Shells.Add(_currentStats);
            LastReport.ShellsProcessed++;
            LastReport.TotalArea += area;
            LastReport.TotalExpectedForce += _currentStats.ExpectedForce;
        }

        public static void EndShell()
        {
            if (_currentStats == null)
            {
                _currentShell = 0;
                return;
            }

            // Imbalance is counted only here, from the forces delivered up to this call.
            double err = _currentStats.ErrorRatio;
            if (err > LastReport.MaxErrorRatio)
                LastReport.MaxErrorRatio = err;

            // Shells with no expected force never raise a warning, even if force was delivered to
            // them.
            if (_currentStats.ExpectedForce > 1e-9 && !_currentStats.Balanced)
            {
                LastReport.ImbalanceCount++;
                if (LastReport.Warnings != null)
                {
                    LastReport.Warnings.Add(
                        string.Format("Shell {0}: equilibrium {1:P1} (area={2:G4}, expected={3:G4}, beams={4:G4}, joints={5:G4})",
                            _currentStats.ShellIndex,
                            err,
                            _currentStats.Area,
                            _currentStats.ExpectedForce,
                            _currentStats.BeamForce,
                            _currentStats.JointForce));
                }
            }
            else if (_currentStats.ExpectedForce > 1e-9 && _currentStats.DeliveredForce < 1e-9)
            {
                LastReport.ImbalanceCount++;
                if (LastReport.Warnings != null)
                    LastReport.Warnings.Add(
                        "Shell " + _currentStats.ShellIndex +
                        ": expected force not delivered to beams/joints.");
            }

            // Once both fields are cleared, beam accounting updates only the cycle totals and no
            // shell record.
            _currentShell = 0;
            _currentStats = null;
        }

        public static void FinalizeReport()
        {
            // Closes any shell left open before the shared-beam warnings are built.
            if (_currentShell != 0)
                EndShell();
            SummarizeSharedBeams();
        }

        /// <summary>
        /// A frame counts as shared when it has two or more claims, even if all of them came from
        /// the same shell; the warning is written only when at least two distinct shells are
        /// involved.
        /// </summary>
        private static void SummarizeSharedBeams()
        {
            if (_beamOwners == null || LastReport.Warnings == null) return;
            foreach (KeyValuePair<int, List<int>> kv in _beamOwners)
            {
                if (kv.Value == null || kv.Value.Count < 2) continue;
                LastReport.SharedBeamCount++;
                var distinct = new List<int>();
                for (int i = 0; i < kv.Value.Count; i++)
                    if (!distinct.Contains(kv.Value[i])) distinct.Add(kv.Value[i]);
                if (distinct.Count < 2) continue;
                LastReport.Warnings.Add(
                    string.Format("Frame {0}: shared by shells {1} (each keeps its own tributary).",
                        kv.Key,
                        string.Join(",", distinct)));
            }
        }

        public static bool IsOpeningShell(int shellIndex)
        {
            // Returns false until ResetReport has built the opening set.
            return _openingShells != null && _openingShells.Contains(shellIndex);
        }

        public static void RegisterBeamClaim(int frameIndex, int shellIndex, int edgeIndex, double overlapRatio)
        {
            // Appends the shell to the frame's claim list, creating the list on the first claim;
            // indexes below 1 are ignored. SummarizeSharedBeams reads these lists.
            if (frameIndex < 1 || shellIndex < 1) return;
            if (_beamOwners == null)
                _beamOwners = new Dictionary<int, List<int>>();
            if (!_beamOwners.TryGetValue(frameIndex, out List<int> owners) || owners == null)
            {
                owners = new List<int>();
                _beamOwners[frameIndex] = owners;
            }
            owners.Add(shellIndex);
        }

        public static string FormatReportSummary()
        {
            // Calls FinalizeReport itself, so asking for the summary also closes any open shell
            // and adds the shared-beam warnings. Returns an empty string when no shell was
            // processed.
            FinalizeReport();
            if (LastReport.ShellsProcessed <= 0) return string.Empty;
            var sb = new System.Text.StringBuilder();
            sb.AppendFormat("Slab transfer: {0} shell(s), area={1:G5}, expected={2:G5}, beams={3:G5}, joints={4:G5}, max err={5:P1}",
                LastReport.ShellsProcessed,
                LastReport.TotalArea,
                LastReport.TotalExpectedForce,
                LastReport.BeamForceEstimate,
                LastReport.JointForceEstimate,
                LastReport.MaxErrorRatio);
            if (LastReport.ImbalanceCount > 0)
                sb.AppendFormat(" — {0} imbalance(s) > {1:P0}", LastReport.ImbalanceCount, EquilibriumTol);
            if (LastReport.SharedBeamCount > 0)
                sb.AppendFormat(" — {0} shared beam(s)", LastReport.SharedBeamCount);
            if (LastReport.OpeningShellsSkipped > 0)
                sb.AppendFormat(" — {0} opening(s)", LastReport.OpeningShellsSkipped);
            return sb.ToString();
        }

        public static bool TryGetSelfWeightIntensity(int shellIndex, int pattern1Based, out double intensity)
        {
            // Intensity = pattern self-weight factor × shell weight modifier × section weight
            // modifier × material weight per volume × thickness × 1000. A modifier of zero is
            // taken as 1, so factor 1, both modifiers 0, weight per volume 25 and thickness 0.2
            // give 5000. Returns false when the pattern is out of range, its factor is zero, or
            // the product is zero, as happens when no slab section is found and thickness stays 0.
            intensity = 0.0;
            if (pattern1Based < 1 || pattern1Based > Loads.Number) return false;
            double sw = LoadsStoreAccess.EnsureLoadPattern(pattern1Based).SelfWeight;
            if (Math.Abs(sw) < 1e-15) return false;

            int sec = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            int mat = 0;
            double thickness = 0.0, secWt = 0.0;
            if (SlabStoreAccess.TryGetSlab(sec, out StructuralSlab slab) && slab != null)
            {
                mat = slab.MaterialIndex;
                thickness = slab.Thickness;
                if (slab.Modifiers != null) secWt = slab.Modifiers.Weight;
            }
            double wPerV = 0.0;
            if (MaterialStoreAccess.TryGetMaterial(mat, out StructuralMaterial material) && material != null)
                wPerV = material.WperV;

            double area = 0.0;
            if (ShellStoreAccess.TryGetShell(shellIndex, out StructuralShellElement shell) && shell?.Modifiers != null)
                area = shell.Modifiers.Weight;
            // Without this, an unset (zero) modifier would wipe out the whole weight.
            double areaMod = Math.Abs(area) < 1e-15 ? 1.0 : area;
            double secMod = Math.Abs(secWt) < 1e-15 ? 1.0 : secWt;
            double combinedMod = areaMod * secMod;

            intensity = sw * combinedMod * wPerV * thickness * 1000.0;
            return Math.Abs(intensity) > 1e-15;
        }

        /// <summary>
        /// Scales a stored shell-load value by 1000; every shell-load intensity used for transfer
        /// and equilibrium passes through here.
        /// </summary>
        public static double ShellUniformIntensity(double uniform)
        {
            return uniform * 1000.0;
        }

        /// <summary>
        /// Restriction 1 keeps only non-negative values, restriction 2 keeps only non-positive
        /// values, and any other code passes the value through.
        /// </summary>
        public static double ApplyShellLoadRestriction(double q, int restriction)
        {
            if (restriction == 1 && q < 0.0) return 0.0;
            if (restriction == 2 && q > 0.0) return 0.0;
            return q;
        }

        /// <summary>
        /// Returns the unscaled value. For a non-uniform load it is the restricted plane A·x + B·y
        /// + C·z + D, so A = 0.1 at x = 10 with D = 1 gives 2; otherwise it is the stored Uniform.
        /// A null load yields 0.
        /// </summary>
        public static double EvaluateShellLoadRaw(StructuralShellLoad load, double x, double y, double z)
        {
            if (load == null) return 0.0;
            if (load.LoadType == NonUniformLoadType)
                return ApplyShellLoadRestriction(
                    load.A * x + load.B * y + load.C * z + load.D,
                    load.Restriction);
            return load.Uniform;
        }

        public static double EvaluateShellLoadIntensity(StructuralShellLoad load, double x, double y, double z)
        {
            return ShellUniformIntensity(EvaluateShellLoadRaw(load, x, y, z));
        }

        /// <summary>
        /// Selects loads for on-screen display: matching pattern, active slot and matching display
        /// direction. Display mode 0 then shows only uniform loads, mode 1 only non-uniform loads,
        /// and any other mode uses the two include flags.
        /// </summary>
        public static bool ShellLoadMatchesDisplayFilter(StructuralShellLoad load)
        {
            if (load == null) return false;
            if (load.PatternIndex != Myglobals.SelectedLoadPatterntoShow) return false;
            if (load.LoadType == -1) return false;
            if (load.Direction != Shell.LoadDisplayDirection) return false;
            bool nonUniform = load.LoadType == NonUniformLoadType;
            switch (Shell.LoadDisplayMode)
            {
                case 0: return !nonUniform;
                case 1: return nonUniform;
                default:
                    if (nonUniform) return Shell.LoadDisplayIncludeNonUniform != 0;
                    return Shell.LoadDisplayIncludeUniform != 0;
            }
        }

        /// <summary>
        /// Shows the raw, unscaled value rounded to three decimals with trailing zeros dropped:
        /// 1.23456 becomes 1.235 and 2.5 stays 2.5. Near-zero values print as 0, and the current
        /// culture supplies the decimal separator.
        /// </summary>
        public static string FormatShellLoadDisplayValue(StructuralShellLoad load, double x, double y, double z)
        {
            double v = EvaluateShellLoadRaw(load, x, y, z);
            if (Math.Abs(v) < 1e-12) return "0";
            return Math.Round(v, 3).ToString("0.###");
        }

        /// <summary>
        /// dis is a fraction of the frame, from its first joint (0) to its second (1), interpolated
        /// linearly in 3D; a frame with a missing joint yields the origin.
        /// </summary>
        public static void FramePointAtDistance(int frameIndex, double dis, out double x, out double y, out double z)
        {
            x = y = z = 0.0;
            int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            if (j1 < 1 || j2 < 1) return;
            double x1 = StructuralModelAnalysisBridge.GetX(j1), y1 = StructuralModelAnalysisBridge.GetY(j1), z1 = StructuralModelAnalysisBridge.GetZ(j1);
            double x2 = StructuralModelAnalysisBridge.GetX(j2), y2 = StructuralModelAnalysisBridge.GetY(j2), z2 = StructuralModelAnalysisBridge.GetZ(j2);
            x = x1 + dis * (x2 - x1);
            y = y1 + dis * (y2 - y1);
            z = z1 + dis * (z2 - z1);
        }

        /// <summary>
        /// Non-uniform loads are evaluated at the frame points at dis1 and dis2, giving a linearly
        /// varying pair; uniform loads give the same scaled value at both ends.
        /// </summary>
        public static void ResolveShellLoadEndIntensities(StructuralShellLoad load, int frameIndex,
            double dis1, double dis2, out double intensity1, out double intensity2)
        {
            intensity1 = intensity2 = 0.0;
            if (load == null) return;
            if (load.LoadType == NonUniformLoadType)
            {
                FramePointAtDistance(frameIndex, dis1, out double x1, out double y1, out double z1);
                FramePointAtDistance(frameIndex, dis2, out double x2, out double y2, out double z2);
                intensity1 = EvaluateShellLoadIntensity(load, x1, y1, z1);
                intensity2 = EvaluateShellLoadIntensity(load, x2, y2, z2);
            }
            else
            {
                double u = ShellUniformIntensity(load.Uniform);
                intensity1 = u;
                intensity2 = u;
            }
        }

        /// <summary>
        /// Applies the slab test used by AnyMembraneShellForSelfWeight and PrepareOpeningMap to a
        /// single shell.
        /// </summary>
        public static bool IsMembraneSlabShell(int shellIndex)
        {
            if (StructuralModelAnalysisBridge.GetShellType(shellIndex) != MembraneShellType)
                return false;
            int section = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            return SlabStoreAccess.TryGetSlab(section, out StructuralSlab slab)
                && slab != null
                && slab.MType == 3;
        }

        /// <summary>Beam-side trapezoid tributary force estimate.</summary>
        public static double TributaryForce(double beamLength, double dis1, double dis2,
            double val1, double val2, double intensity)
        {
            // Force = mean |strip depth| × |intensity| × relative span × beam length. Example:
            // length 6, span 0..1, depth 1.5 at both ends and intensity 5 give 0.5 × 3 × 5 × 1 × 6
            // = 45.
            if (beamLength < 1e-12 || Math.Abs(intensity) < 1e-15) return 0.0;
            NormalizeSegment(ref dis1, ref dis2, ref val1, ref val2);
            double dRange = Math.Abs(dis2 - dis1);
            if (dRange < 1e-15) return 0.0;
            return 0.5 * (Math.Abs(val1) + Math.Abs(val2)) * Math.Abs(intensity) * dRange * beamLength;
        }

        /// <summary>
        /// Always adds to the cycle total, but adds to the open shell's record only when that shell
        /// is the one named or no shell index is current.
        /// </summary>
        public static void AccountBeamTrapezoid(int shellIndex, double beamLength,
            double dis1, double dis2, double val1, double val2, double intensity)
        {
            double f = TributaryForce(beamLength, dis1, dis2, val1, val2, intensity);
            if (f < 1e-15) return;
            LastReport.BeamForceEstimate += f;
            if (_currentStats != null && (_currentShell == 0 || _currentShell == shellIndex))
                _currentStats.BeamForce += f;
        }

        /// <summary>
        /// Joint dumps carry no shell index, so they are credited to whichever shell record is
        /// open.
        /// </summary>
        public static void AccountJointForce(double rd1, double rd2)
        {
            double mag = Math.Abs(rd1) + Math.Abs(rd2);
            if (mag < 1e-15) return;
            LastReport.JointForceEstimate += mag;
            if (_currentStats != null)
                _currentStats.JointForce += mag;
        }

        /// <summary>
        /// Falls back to the 3D distance between the frame's joints when the bridge reports no
        /// positive length; returns 0 when a joint is missing.
        /// </summary>
        private static double ResolveFrameLength(int frameIndex)
        {
            double fl = StructuralModelAnalysisBridge.GetFrameLength(frameIndex);
            if (fl > 1e-12) return fl;
            int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            if (j1 < 1 || j2 < 1) return 0.0;
            double dx = StructuralModelAnalysisBridge.GetX(j2) - StructuralModelAnalysisBridge.GetX(j1);
            double dy = StructuralModelAnalysisBridge.GetY(j2) - StructuralModelAnalysisBridge.GetY(j1);
            double dz = StructuralModelAnalysisBridge.GetZ(j2) - StructuralModelAnalysisBridge.GetZ(j1);
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static void InsertTrapezoidOnStoreFrame(int frameIndex, int shellIndex, int patternIndex,
            int direction, double dis1, double dis2, double val1, double val2, double intensity)
        {
            // Uniform-intensity overload: both ends use the same intensity.
            InsertTrapezoidOnStoreFrame(frameIndex, shellIndex, patternIndex, direction,
                dis1, dis2, val1, val2, intensity, intensity);
        }

        public static void InsertTrapezoidOnStoreFrame(int frameIndex, int shellIndex, int patternIndex,
            int direction, double dis1, double dis2, double val1, double val2,
            double intensity1, double intensity2)
        {
            if (frameIndex < 1 || shellIndex < 1) return;
            if (Math.Abs(intensity1) < 1e-15 && Math.Abs(intensity2) < 1e-15) return;
            NormalizeSegment(ref dis1, ref dis2, ref val1, ref val2);
            if (Math.Abs(dis2 - dis1) < 1e-12) return;
            // Stored end values are strip depth × intensity at each end, while dis1 and dis2
            // remain relative 0..1 positions.
            double dL1 = val1 * intensity1;
            double dL2 = val2 * intensity2;
            if (IsZeroForce(dL1, dL2)) return;
            double intensity = 0.5 * (intensity1 + intensity2);
            double length = ResolveFrameLength(frameIndex);
            int nDist = StructuralModelAnalysisBridge.GetFrameLoadDNumber(frameIndex);
            // Looks for an existing slab-style load (style > 0) on this frame with the same
            // pattern and direction whose positions and values match within DisMergeTol and
            // ValueMergeTol. Example: an existing value of 10 and a new value of 12 match and
            // become 22. A match from any shell absorbs the new load, and no new trapezoid is
            // counted.
            for (int d = 1; d <= nDist; d++)
            {
                if (StructuralModelAnalysisBridge.GetFrameLoadDStyle(frameIndex, d) <= 0) continue;
                if (StructuralModelAnalysisBridge.GetFrameLoadDPattern(frameIndex, d) != patternIndex) continue;
                if (StructuralModelAnalysisBridge.GetFrameLoadDDirection(frameIndex, d) != direction) continue;
                if (Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDDistance1(frameIndex, d) - dis1) > DisMergeTol) continue;
                if (Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDDistance2(frameIndex, d) - dis2) > DisMergeTol) continue;
                if (Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDValue1(frameIndex, d) - dL1) > ValueMergeTol) continue;
                if (Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDValue2(frameIndex, d) - dL2) > ValueMergeTol) continue;
                // The merged slot keeps its own type, style, uniform value and third and fourth
                // values; only the first two values grow. Its positions are rewritten to the new
                // dis1 and dis2, and the remaining two are set to dis2.
                StructuralModelAnalysisBridge.SetFrameDistributedLoad(frameIndex, d, patternIndex,
                    StructuralModelAnalysisBridge.GetFrameLoadDType(frameIndex, d), direction,
                    StructuralModelAnalysisBridge.GetFrameLoadDStyle(frameIndex, d),
                    StructuralModelAnalysisBridge.GetFrameLoadDUniform(frameIndex, d),
                    StructuralModelAnalysisBridge.GetFrameLoadDValue1(frameIndex, d) + dL1,
                    StructuralModelAnalysisBridge.GetFrameLoadDValue2(frameIndex, d) + dL2,
                    StructuralModelAnalysisBridge.GetFrameLoadDValue3(frameIndex, d),
                    StructuralModelAnalysisBridge.GetFrameLoadDValue4(frameIndex, d),
                    dis1, dis2, dis2, dis2);
                AccountBeamTrapezoid(shellIndex, length, dis1, dis2, val1, val2, intensity);
                return;
            }

            // A new slot is appended after the current last one. The shell index is passed as the
            // style argument, so the style is positive and later inserts can merge into this slot.
            int newD = nDist + 1;
            StructuralModelAnalysisBridge.SetFrameDistributedLoad(frameIndex, newD, patternIndex,
                TrapezoidalLoadType, direction, shellIndex, 0.0,
                dL1, dL2, 0.0, 0.0, dis1, dis2, dis2, dis2);
            AccountBeamTrapezoid(shellIndex, length, dis1, dis2, val1, val2, intensity);
            LastReport.BeamTrapezoids++;
        }

        public static void ComputeFreeEdgeEndReactions(double length, double dis1, double dis2,
            double val1, double val2, double intensity, out double rd1, out double rd2)
        {
            // Treats the edge as a simply supported span of the given length under a trapezoid
            // from dis1 to dis2, with loads negated so that positive intensities give negative
            // reactions. The resultant (dl1 + dl2) × span / 2 acts at the trapezoid centroid and
            // is split by lever arms. Example: length 4, span 0..1, depth 1 at both ends and
            // intensity 2 give dl = -2, -2 and a resultant of -8 at 2, so rd1 = rd2 = -4.
            rd1 = rd2 = 0.0;
            if (length < 1e-12 || Math.Abs(intensity) < 1e-15) return;
            NormalizeSegment(ref dis1, ref dis2, ref val1, ref val2);
            double dis1F = dis1 * length;
            double dis2F = dis2 * length;
            double dl1F = -val1 * intensity;
            double dl2F = -val2 * intensity;
            double disF = dis2F - dis1F;
            if (Math.Abs(disF) < 1e-12) return;
            double dlsumF = dl2F + dl1F;
            // Distance from the first end to the trapezoid's centroid: a third of the span,
            // weighted toward the larger end load.
            double v2x = disF / 3.0 * ((2.0 * dl2F + dl1F) / dlsumF) + dis1F;
            if (Math.Abs(dlsumF) < 1e-15) return;
            double vyReact1X = dlsumF * disF / 2.0;
            double vyx = length - v2x;

            // When the end loads have opposite signs, the diagram is split at its zero crossing
            // into two triangles. Each triangle's resultant sits a third of its length from its
            // non-zero end, and only negative reactions from this split are kept.
            if (dl1F * dl2F < 0.0)
            {
                double a1 = Math.Abs(dl1F), b1 = Math.Abs(dl2F);
                double x1Len = a1 * disF / (a1 + b1);
                double x2Len = b1 * disF / (a1 + b1);
                double x1 = x1Len / 3.0 + dis1F;
                double x3 = x1Len + dis1F + 2.0 * x2Len / 3.0;
                double xx = length - x1;
                double xxx = length - x3;
                double ry1A = dl1F * x1Len * xx / (2.0 * length) + dl2F * x2Len * xxx / (2.0 * length);
                double ry2A = dl1F * x1Len * x1 / (2.0 * length) + dl2F * x2Len * x3 / (2.0 * length);
                if (ry1A < 0) rd1 += ry1A;
                if (ry2A < 0) rd2 += ry2A;
            }
            else
            {
                // Same-sign case: R1 = W × (L - x̄) / L and R2 = W × x̄ / L, so the two reactions
                // sum to the resultant W.
                rd1 += vyReact1X * vyx / length;
                rd2 += vyReact1X * v2x / length;
            }
        }

        public static void InsertFreeEdgeOnStoreJoints(int shellIndex, int joint1, int joint2,
            double edgeLength, double dis1, double dis2, double val1, double val2)
        {
            // Dumps an unsupported edge onto its two end joints, adding the same reactions to both
            // the GetPowerZ and GetPowerZs stores of each joint.
            if (joint1 < 1 || joint2 < 1 || edgeLength < 1e-12) return;

            // Self weight for each pattern goes to run p - 1, one less than the 1-based pattern
            // number.
            for (int p = 1; p <= Loads.Number; p++)
            {
                if (!TryGetSelfWeightIntensity(shellIndex, p, out double raw)) continue;
                ComputeFreeEdgeEndReactions(edgeLength, dis1, dis2, val1, val2, raw, out double rd1, out double rd2);
                int run = p - 1;
                StructuralModelAnalysisBridge.SetPowerZ(joint1, run, StructuralModelAnalysisBridge.GetPowerZ(joint1, run) + rd1);
                StructuralModelAnalysisBridge.SetPowerZ(joint2, run, StructuralModelAnalysisBridge.GetPowerZ(joint2, run) + rd2);
                StructuralModelAnalysisBridge.SetPowerZs(joint1, run, StructuralModelAnalysisBridge.GetPowerZs(joint1, run) + rd1);
                StructuralModelAnalysisBridge.SetPowerZs(joint2, run, StructuralModelAnalysisBridge.GetPowerZs(joint2, run) + rd2);
                AccountJointForce(rd1, rd2);
            }

            // Returns here when the shell has no load list, so FreeEdgeDumps is not incremented
            // for such a shell even if self weight was already dumped.
            if (!ShellStoreAccess.TryGetShell(shellIndex, out StructuralShellElement shell) || shell?.Loads == null) return;
            for (int i = 0; i < shell.Loads.Count; i++)
            {
                StructuralShellLoad sl = shell.Loads[i];
                if (sl == null || sl.LoadType == -1) continue;
                int dir = sl.Direction;
                // Only loads in direction 1 or GravityDirection are dumped to joints.
                if (dir != 1 && dir != GravityDirection) continue;
                double x0 = StructuralModelAnalysisBridge.GetX(joint1);
                double y0 = StructuralModelAnalysisBridge.GetY(joint1);
                double z0 = StructuralModelAnalysisBridge.GetZ(joint1);
                double x1 = StructuralModelAnalysisBridge.GetX(joint2);
                double y1 = StructuralModelAnalysisBridge.GetY(joint2);
                double z1 = StructuralModelAnalysisBridge.GetZ(joint2);
                // The load is evaluated at the two joints and folded into the end depths, with the
                // intensity passed as 1, so a non-uniform load varies linearly along the edge.
                // Shell-load pattern indexes are used as the run index unchanged.
                double i0 = EvaluateShellLoadIntensity(sl, x0, y0, z0);
                double i1 = EvaluateShellLoadIntensity(sl, x1, y1, z1);
                ComputeFreeEdgeEndReactions(edgeLength, dis1, dis2,
                    val1 * i0, val2 * i1, 1.0,
                    out double rd1, out double rd2);
                int run = sl.PatternIndex;
                StructuralModelAnalysisBridge.SetPowerZ(joint1, run, StructuralModelAnalysisBridge.GetPowerZ(joint1, run) + rd1);
                StructuralModelAnalysisBridge.SetPowerZ(joint2, run, StructuralModelAnalysisBridge.GetPowerZ(joint2, run) + rd2);
                StructuralModelAnalysisBridge.SetPowerZs(joint1, run, StructuralModelAnalysisBridge.GetPowerZs(joint1, run) + rd1);
                StructuralModelAnalysisBridge.SetPowerZs(joint2, run, StructuralModelAnalysisBridge.GetPowerZs(joint2, run) + rd2);
                AccountJointForce(rd1, rd2);
            }
            LastReport.FreeEdgeDumps++;
        }

        public static void InsertAllLoadsOnStoreFrame(int shellIndex, int frameIndex, double dis1, double dis2, double val1, double val2)
        {
            // TransfereChangeSL is cleared first and set to 1 as soon as any self-weight pattern
            // or active shell load is about to be inserted, so afterwards it shows whether this
            // call attempted an insertion.
            AmsDraw.TransfereChangeSL = 0;
            // Normalizing once here gives every trapezoid below the same ordered span.
            NormalizeSegment(ref dis1, ref dis2, ref val1, ref val2);

            for (int p = 1; p <= Loads.Number; p++)
            {
                if (!TryGetSelfWeightIntensity(shellIndex, p, out double raw)) continue;
                AmsDraw.TransfereChangeSL = 1;
                // Self weight uses the 0-based pattern p - 1 and always GravityDirection, with the
                // same intensity at both ends.
                InsertTrapezoidOnStoreFrame(frameIndex, shellIndex, p - 1, GravityDirection, dis1, dis2, val1, val2, raw);
            }

            if (!ShellStoreAccess.TryGetShell(shellIndex, out StructuralShellElement shell) || shell?.Loads == null) return;
            for (int i = 0; i < shell.Loads.Count; i++)
            {
                StructuralShellLoad sl = shell.Loads[i];
                if (sl == null || sl.LoadType == -1) continue;
                AmsDraw.TransfereChangeSL = 1;
                // Shell loads keep their own pattern index and direction, with no direction
                // filter. Non-uniform loads get end intensities sampled at the two beam positions.
                ResolveShellLoadEndIntensities(sl, frameIndex, dis1, dis2, out double i1, out double i2);
                InsertTrapezoidOnStoreFrame(frameIndex, shellIndex, sl.PatternIndex, sl.Direction, dis1, dis2, val1, val2, i1, i2);
            }
        }

        /// <summary>
        /// Returns true at the first shell that passes the slab test; returns false when none does
        /// or there are no shells.
        /// </summary>
        public static bool AnyMembraneShellForSelfWeight()
        {
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int s = 1; s <= shellCount; s++)
            {
                if (StructuralModelAnalysisBridge.GetShellType(s) != MembraneShellType) continue;
                int sec = StructuralModelAnalysisBridge.GetShellSection(s);
                if (SlabStoreAccess.TryGetSlab(sec, out StructuralSlab slab) && slab != null && slab.MType == 3)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Example: a host of 50 with mapped openings of 4 and 6 gives 40. If the openings cover
        /// the host entirely, the gross area is returned instead of zero or a negative value.
        /// </summary>
        public static double ComputeShellNetArea(int shellIndex)
        {
            double host = ComputeShellPolygonArea(shellIndex);
            double deduct = 0.0;
            if (_openingsByHost != null && _openingsByHost.TryGetValue(shellIndex, out List<int> kids) && kids != null)
            {
                for (int k = 0; k < kids.Count; k++)
                    deduct += ComputeShellPolygonArea(kids[k]);
            }
            double net = host - deduct;
            return net > 1e-12 ? net : host;
        }
        public static void PrepareOpeningMap()
        {
            // Rebuilds the opening map from scratch and records each opening in LastReport, so it
            // must run after the report is reset. With fewer than two shells, nothing can contain
            // anything.
            _openingsByHost = new Dictionary<int, List<int>>();
            _openingShells = new HashSet<int>();
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            if (shellCount < 2) return;

            // Only shells that pass the slab test take part, either as host or as opening.
            var slabGeom = new List<int>();
            for (int s = 1; s <= shellCount; s++)
            {
                if (StructuralModelAnalysisBridge.GetShellType(s) != MembraneShellType) continue;
                int sec = StructuralModelAnalysisBridge.GetShellSection(s);
                if (SlabStoreAccess.TryGetSlab(sec, out StructuralSlab slab) && slab != null && slab.MType == 3)
                    slabGeom.Add(s);
            }
            if (slabGeom.Count < 2) return;

            // For every candidate opening, keeps the smallest containing slab, so with nested
            // slabs each shell is assigned only to its nearest enclosing one.
            var bestHost = new Dictionary<int, KeyValuePair<int, double>>();
            for (int i = 0; i < slabGeom.Count; i++)
            {
                int big = slabGeom[i];
                double bigArea = ComputeShellPolygonArea(big);
                if (bigArea < 1e-9) continue;
                GetShellPolygonXY(big, out List<double> bx, out List<double> by, out int bn, out double bz);
                if (bn < 3) continue;
                for (int j = 0; j < slabGeom.Count; j++)
                {
                    if (i == j) continue;
                    int small = slabGeom[j];
                    double smallArea = ComputeShellPolygonArea(small);
                    if (smallArea < 1e-9) continue;
                    // A shell with 98% or more of the host's area is not treated as an opening, so
                    // two coincident or near-identical slabs do not swallow each other.
                    if (smallArea >= bigArea * 0.98) continue;
                    GetShellPolygonXY(small, out List<double> sx, out List<double> sy, out int sn, out double sz);
                    if (sn < 3) continue;
                    // Both shells must sit at the same elevation, judged from their first vertices
                    // only.
                    if (Math.Abs(bz - sz) > ZLevelTol) continue;
                    // Containment is tested on the opening's vertices alone, and points on the
                    // host boundary count as inside.
                    if (!PolygonFullyInside(sx, sy, sn, bx, by, bn))
                        continue;
                    // Example: an opening inside slabs of area 80 and 30 ends up with the 30 slab
                    // as its host, because it is the smaller.
                    if (!bestHost.TryGetValue(small, out KeyValuePair<int, double> cur) || bigArea < cur.Value)
                        bestHost[small] = new KeyValuePair<int, double>(big, bigArea);
                }
            }

            foreach (KeyValuePair<int, KeyValuePair<int, double>> kv in bestHost)
            {
                int opening = kv.Key;
                int host = kv.Value.Key;
                // Only the opening's gross area is recorded here; ComputeShellNetArea subtracts it
                // from the host later.
                double openingArea = ComputeShellPolygonArea(opening);
                if (!_openingsByHost.TryGetValue(host, out List<int> list) || list == null)
                {
                    list = new List<int>();
                    _openingsByHost[host] = list;
                }
                list.Add(opening);
                _openingShells.Add(opening);
                LastReport.OpeningAreaDeducted += openingArea;
                LastReport.OpeningShellsSkipped++;
                if (LastReport.Warnings != null)
                    LastReport.Warnings.Add(string.Format(
                        "Shell {0}: treated as opening inside shell {1} (area={2:G4}).",
                        opening, host, openingArea));
            }
        }

        private static void GetShellPolygonXY(int shellIndex,
            out List<double> xs, out List<double> ys, out int n, out double z)
        {
            // Lists are 1-based with a dummy entry at index 0 and no closing vertex; z is the
            // elevation of the first vertex.
            xs = new List<double> { 0.0 };
            ys = new List<double> { 0.0 };
            n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            z = 0.0;
            for (int i = 1; i <= n; i++)
            {
                int ji = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, i);
                xs.Add(StructuralModelAnalysisBridge.GetX(ji));
                ys.Add(StructuralModelAnalysisBridge.GetY(ji));
                if (i == 1) z = StructuralModelAnalysisBridge.GetZ(ji);
            }
        }

        private static bool PolygonFullyInside(List<double> ix, List<double> iy, int inn,
            List<double> hx, List<double> hy, int hn)
        {
            // Needs 1-based lists as built by GetShellPolygonXY.
            for (int i = 1; i <= inn; i++)
            {
                if (!PointInPolygon(ix[i], iy[i], hx, hy, hn, includeBorder: true))
                    return false;
            }
            return true;
        }

        private static bool PointInPolygon(double x, double y, List<double> px, List<double> py, int n, bool includeBorder)
        {
            // Boundary = host edge (e.g. opening perimeter == slab boundary) counts as inside.
            if (includeBorder)
            {
                for (int i = 1; i <= n; i++)
                {
                    int i2 = (i == n) ? 1 : i + 1;
                    if (PointOnSegment(x, y, px[i], py[i], px[i2], py[i2], 1e-4))
                        return true;
                }
            }

            // Even-odd ray cast toward +x: each edge that straddles the point's y and crosses to
            // its right flips the state. j trails i, so the first pass pairs vertex 1 with vertex
            // n.
            bool inside = false;
            for (int i = 1, j = n; i <= n; j = i++)
            {
                double yi = py[i], yj = py[j];
                double xi = px[i], xj = px[j];
                if ((yi > y) != (yj > y))
                {
                    // Straddling guarantees that yj differs from yi; the tiny addend only keeps
                    // the division finite.
                    double xInt = (xj - xi) * (y - yi) / (yj - yi + 1e-30) + xi;
                    if (x < xInt)
                        inside = !inside;
                }
            }
            return inside;
        }

        private static bool PointOnSegment(double x, double y,
            double x1, double y1, double x2, double y2, double tol)
        {
            // Only the distance is used; the nearest-point outputs are ignored.
            double dist = PointToSegmentDistance(x, y, x1, y1, x2, y2, out double dtx, out double dty);
            return dist <= tol;
        }

        public static double ResolveFrameLateralTol(int frameIndex)
        {
            // Uses half of the section's Width, else B, else Height, whichever is first positive,
            // plus LateralExtraTol. Example: width 0.4 gives 0.22, and no usable section gives
            // 0.15 + 0.02 = 0.17.
            double half = DefaultHalfWidth;
            int sec = StructuralModelAnalysisBridge.GetFrameSection(frameIndex);
            if (SectionStoreAccess.TryGetSection(sec, out StructuralSection section) && section != null)
            {
                double framed = section.Width;
                if (framed < 1e-9) framed = section.B;
                if (framed < 1e-9) framed = section.Height;
                if (framed > 1e-9) half = 0.5 * framed;
            }
            return half + LateralExtraTol;
        }

        /// <summary>
        /// Match a beam to ONE polygon edge: parallel, lateral offset within tol,
        /// and overlap with that SAME edge >= EdgeOverlapMin (default 90%).
        /// </summary>
        public static bool TryMatchBeamToClosedPolygon(
            double bx1, double by1, double bx2, double by2,
            IList<double> stX, IList<double> stY, int edgeCount,
            double lateralTol,
            out int edgeIndex, out double overlapRatio)
        {
            // stX and stY must be 1-based, with index 0 unused and index edgeCount + 1 repeating
            // vertex 1, so that edge e runs from vertex e to vertex e + 1.
            edgeIndex = 0;
            overlapRatio = 0.0;
            if (edgeCount < 2 || stX == null || stY == null) return false;
            if (stX.Count < edgeCount + 2 || stY.Count < edgeCount + 2) return false;

            double need = EdgeOverlapMin;
            double bdx = bx2 - bx1, bdy = by2 - by1;
            double blen = Math.Sqrt(bdx * bdx + bdy * bdy);
            if (blen < 1e-9) return false;
            double bux = bdx / blen, buy = bdy / blen;

            double best = 0.0;
            int bestEdge = 0;

            for (int e = 1; e <= edgeCount; e++)
            {
                double ex1 = stX[e], ey1 = stY[e];
                double ex2 = stX[e + 1], ey2 = stY[e + 1];
                double edx = ex2 - ex1, edy = ey2 - ey1;
                double elen = Math.Sqrt(edx * edx + edy * edy);
                if (elen < 1e-9) continue;
                double eux = edx / elen, euy = edy / elen;

                // The cross product of the two unit directions gives |sin| of the angle between
                // them, whichever way either one points.
                double sinAng = Math.Abs(bux * euy - buy * eux);
                if (sinAng > ParallelSinTol) continue;

                // Both beam ends must lie within lateralTol of the edge's infinite line, so a beam
                // offset by up to its half-width plus slack still matches.
                double perp1 = PointToInfiniteLineDistance(bx1, by1, ex1, ey1, eux, euy);
                double perp2 = PointToInfiniteLineDistance(bx2, by2, ex1, ey1, eux, euy);
                if (perp1 > lateralTol || perp2 > lateralTol) continue;

                // When both beam ends pass the on-line check against this edge, the beam is taken
                // as fully covered.
                int intr1 = AmsDraw.CheckIfPointOnLine2D(bx1, by1, ex1, ey1, ex2, ey2, 1);
                int intr2 = AmsDraw.CheckIfPointOnLine2D(bx2, by2, ex1, ey1, ex2, ey2, 1);
                double overlap;
                if (intr1 == 1 && intr2 == 1)
                    overlap = 1.0;
                else
                {
                    // Partial overlap: share of the beam covered by THIS edge only
                    if (need >= 0.999) continue;
                    // ta1 and ta2 are the edge ends projected onto the beam as fractions of its
                    // length; clamped to 0..1, they give the covered share of the beam. Example: a
                    // beam from x = 0 to 6 and an edge from 1 to 7 give 1/6..1 and an overlap of
                    // 0.833, which fails the default 0.9 but passes an 80% setting.
                    double ta1 = ((ex1 - bx1) * bux + (ey1 - by1) * buy) / blen;
                    double ta2 = ((ex2 - bx1) * bux + (ey2 - by1) * buy) / blen;
                    if (ta2 < ta1) { double tt = ta1; ta1 = ta2; ta2 = tt; }
                    double a1 = Math.Max(0.0, ta1), a2 = Math.Min(1.0, ta2);
                    overlap = a2 > a1 ? (a2 - a1) : 0.0;

                    // te1 and te2 measure the beam's extent along the edge as fractions of the
                    // edge length, giving the share of the edge that the beam covers.
                    double te1 = ((bx1 - ex1) * eux + (by1 - ey1) * euy) / elen;
                    double te2 = ((bx2 - ex1) * eux + (by2 - ey1) * euy) / elen;
                    if (te2 < te1) { double tt = te1; te1 = te2; te2 = tt; }
                    double e1 = Math.Max(0.0, te1), e2 = Math.Min(1.0, te2);
                    double edgeOverlap = e2 > e1 ? (e2 - e1) : 0.0;
                    if (edgeOverlap < EquilibriumTol && overlap < need) continue;
                }

                // Only a strictly greater overlap replaces the best, so on a tie the lower edge
                // number is kept.
                if (overlap + 1e-9 >= need && overlap > best)
                {
                    best = overlap;
                    bestEdge = e;
                }
            }

            if (bestEdge == 0) return false;
            edgeIndex = bestEdge;
            overlapRatio = best;
            return true;
        }

        /// <summary>
        /// ux, uy must be a unit vector; otherwise the result is scaled by its length.
        /// </summary>
        private static double PointToInfiniteLineDistance(double px, double py,
            double ax, double ay, double ux, double uy)
        {
            return Math.Abs((px - ax) * uy - (py - ay) * ux);
        }

        private static double PointToSegmentDistance(double px, double py,
            double x1, double y1, double x2, double y2,
            out double qx, out double qy)
        {
            // Projects onto the segment with the parameter clamped to 0..1, so a point beyond an
            // end is measured to that end; a zero-length segment is measured to its first point.
            double dx = x2 - x1, dy = y2 - y1;
            double lenSq = dx * dx + dy * dy;
            if (lenSq < 1e-24)
            {
                qx = x1; qy = y1;
                return Math.Sqrt((px - x1) * (px - x1) + (py - y1) * (py - y1));
            }
            double u = ((px - x1) * dx + (py - y1) * dy) / lenSq;
            if (u < 0.0) u = 0.0;
            else if (u > 1.0) u = 1.0;
            qx = x1 + u * dx;
            qy = y1 + u * dy;
            double ex = px - qx, ey = py - qy;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        public static void ComputePolygonCentroid(IList<double> stX, IList<double> stY, int n,
            out double cx, out double cy)
        {
            // Lists are 1-based with n real vertices. Uses the signed-area centroid formula; the
            // sign of area2 cancels, so clockwise and counter-clockwise order give the same point.
            // Example: the rectangle (0,0), (4,0), (4,2), (0,2) gives area 8 and centroid (2, 1).
            cx = cy = 0.0;
            if (n < 3 || stX == null || stY == null) return;

            double area2 = 0.0, sumX = 0.0, sumY = 0.0;
            for (int i = 1; i <= n; i++)
            {
                int j = (i == n) ? 1 : i + 1;
                double cross = stX[i] * stY[j] - stX[j] * stY[i];
                area2 += cross;
                sumX += (stX[i] + stX[j]) * cross;
                sumY += (stY[i] + stY[j]) * cross;
            }
            area2 *= 0.5;
            // A degenerate polygon falls back to the plain average of its vertices.
            if (Math.Abs(area2) < 1e-15)
            {
                for (int i = 1; i <= n; i++) { cx += stX[i]; cy += stY[i]; }
                cx /= n; cy /= n;
                return;
            }
            cx = sumX / (6.0 * area2);
            cy = sumY / (6.0 * area2);
        }

        public static double PointToLinePerpDistance(double px, double py,
            double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // A zero-length edge returns 0, which gives a zero strip depth, so the caller skips
            // that edge.
            if (len < 1e-12) return 0.0;
            double cross = Math.Abs((px - x1) * dy - (py - y1) * dx);
            return cross / len;
        }

        public static double CentroidStripVal(double cx, double cy,
            double x1, double y1, double x2, double y2)
        {
            // Half the centroid's distance to the edge line, so depth × edge length equals the
            // area of the triangle from the centroid to that edge. In the 4 × 2 rectangle the long
            // edges get 0.5 and the short edges 1.0, and 2 × 0.5 × 4 + 2 × 1.0 × 2 = 8, the full
            // area.
            return 0.5 * PointToLinePerpDistance(cx, cy, x1, y1, x2, y2);
        }

        public static void ProjectEdgeOntoBeam(double bx1, double by1, double bx2, double by2,
            double ex1, double ey1, double ex2, double ey2,
            out double dis1, out double dis2)
        {
            // Returns the edge's extent as clamped 0..1 fractions along the beam. Example: beam
            // (0,0)-(6,0) and edge (-1,0)-(4,0) give 0 to 0.667. If the beam has no length, or the
            // projection has none, the full beam 0..1 is used.
            double dx = bx2 - bx1, dy = by2 - by1;
            double lenSq = dx * dx + dy * dy;
            if (lenSq < 1e-24)
            {
                dis1 = 0.0; dis2 = 1.0;
                return;
            }
            double u1 = ((ex1 - bx1) * dx + (ey1 - by1) * dy) / lenSq;
            double u2 = ((ex2 - bx1) * dx + (ey2 - by1) * dy) / lenSq;
            if (u2 < u1)
            {
                double tmp = u1; u1 = u2; u2 = tmp;
            }
            dis1 = Math.Max(0.0, Math.Min(1.0, u1));
            dis2 = Math.Max(0.0, Math.Min(1.0, u2));
            if (dis2 - dis1 < 1e-6)
            {
                dis1 = 0.0; dis2 = 1.0;
            }
        }

        /// <summary>
        /// Two-way fast path: slab store -> centroid strip per edge -> beam insert.
        /// </summary>
        public static void ApplyTwoWayCentroidStripsStore(int shellIndex)
        {
            // Vertex lists are 1-based, with a dummy at index 0 and vertex 1 repeated at n + 1,
            // the layout TryMatchBeamToClosedPolygon expects.
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            if (n < 3) return;

            var stX = new List<double> { 0.0 };
            var stY = new List<double> { 0.0 };
            var stJ = new List<int> { 0 };

            int firstJ = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 1);
            // The first vertex's elevation is the level that beams must share.
            double refZ = StructuralModelAnalysisBridge.GetZ(firstJ);

            for (int i = 1; i <= n; i++)
            {
                int ji = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, i);
                stX.Add(StructuralModelAnalysisBridge.GetX(ji));
                stY.Add(StructuralModelAnalysisBridge.GetY(ji));
                stJ.Add(ji);
            }
            stX.Add(stX[1]); stY.Add(stY[1]); stJ.Add(stJ[1]);

            ComputePolygonCentroid(stX, stY, n, out double cx, out double cy);

            double[] stripVal = new double[n + 1];
            var edgeMatched = new int[n + 1];
            double grossArea = ComputeShellPolygonArea(shellIndex);
            // Strip depths are scaled by net over gross area, so openings reduce every edge
            // proportionally; gross 40 and net 34 turn a depth of 0.5 into 0.425.
            double netScale = grossArea > 1e-12 ? ComputeShellNetArea(shellIndex) / grossArea : 1.0;
            for (int e = 1; e <= n; e++)
                stripVal[e] = netScale * CentroidStripVal(cx, cy, stX[e], stY[e], stX[e + 1], stY[e + 1]);

            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            // Each frame of type 1 whose first joint lies at the slab level is tested against the
            // polygon. Several beams may match the same edge, and each receives the full strip
            // depth over its own projected span.
            for (int fr = 1; fr <= frameCount; fr++)
            {
                if (!StructuralModelAnalysisBridge.TryGetFrame(fr, out StructuralFrameElement fe)) continue;
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(fr);
                if (StructuralModelAnalysisBridge.GetFrameType(fr) != 1 || j1 < 1) continue;

                if (Math.Abs(StructuralModelAnalysisBridge.GetZ(j1) - refZ) > ZLevelTol) continue;
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(fr);
                if (j2 < 1) continue;

                double bx1 = StructuralModelAnalysisBridge.GetX(j1);
                double by1 = StructuralModelAnalysisBridge.GetY(j1);
                double bx2 = StructuralModelAnalysisBridge.GetX(j2);
                double by2 = StructuralModelAnalysisBridge.GetY(j2);

                double lateralTol = ResolveFrameLateralTol(fr);
                if (!TryMatchBeamToClosedPolygon(bx1, by1, bx2, by2,
                        stX, stY, n, lateralTol, out int matchedEdge, out double overlapRatio))
                    continue;

                // The claim is recorded even when the strip depth is zero and no load follows.
                RegisterBeamClaim(fr, shellIndex, matchedEdge, overlapRatio);

                if (matchedEdge >= 1 && matchedEdge <= n)
                    edgeMatched[matchedEdge] = 1;

                double val = stripVal[matchedEdge];
                if (Math.Abs(val) < 1e-15) continue;

                ProjectEdgeOntoBeam(bx1, by1, bx2, by2,
                    stX[matchedEdge], stY[matchedEdge],
                    stX[matchedEdge + 1], stY[matchedEdge + 1],
                    out double dis1, out double dis2);

                // Passes a constant depth val at both ends, over the span the matched edge covers
                // on this beam.
                AmsDraw.InsertLoadsFromSlabs(shellIndex, fr, dis1, dis2, val, val);
            }

            // Edges that no beam claimed send their strip over the full edge 0..1 to their two end
            // joints, with one warning per edge.
            for (int e = 1; e <= n; e++)
            {
                if (edgeMatched[e] != 0) continue;
                double val = stripVal[e];
                if (Math.Abs(val) < 1e-15) continue;
                int j1 = stJ[e];
                // stJ repeats vertex 1 at n + 1, so this picks the same second joint that stJ[e +
                // 1] would.
                int j2 = stJ[e == n ? 1 : e + 1];
                double edgeLength = AmsDraw.Length2D(stX[e], stY[e], stX[e + 1], stY[e + 1]);
                if (edgeLength < 1e-9) continue;
                InsertFreeEdgeOnStoreJoints(shellIndex, j1, j2, edgeLength, 0.0, 1.0, val, val);
                if (LastReport.Warnings != null)
                    LastReport.Warnings.Add(
                        "Shell " + shellIndex + ": free edge " + e + " (strips) dumped to joints.");
            }
        }

        public static void WriteTransferSlabMethod(System.IO.StreamWriter sw)
        {
            // Writes three lines: the marker, the method number and the clamped overlap
            // percentage, in the order TryReadTransferSlabMethod reads them back.
            if (sw == null) return;
            sw.WriteLine(ProjectMethodMarker);
            sw.WriteLine(Myglobals.TransferSlabMethod);
            sw.WriteLine(ClampEdgeOverlapPercent(Myglobals.TransferSlabEdgeOverlapPercent));
        }

        public static void TryReadTransferSlabMethod(System.IO.StreamReader sw)
        {
            // Defaults are set first, so a missing block, a wrong marker or an unreadable value
            // leaves yield-line with 90% overlap.
            Myglobals.TransferSlabMethod = MethodYieldLine;
            Myglobals.TransferSlabEdgeOverlapPercent = DefaultEdgeOverlapPercent;
            if (sw == null) return;
            // The marker line is consumed even when it does not match, so the reader has advanced
            // one line on return.
            string marker = sw.ReadLine();
            if (marker != ProjectMethodMarker) return;
            try
            {
                int m = Convert.ToInt32(sw.ReadLine());
                // Any number other than MethodCentroidStrips maps to MethodYieldLine.
                Myglobals.TransferSlabMethod = m == MethodCentroidStrips
                    ? MethodCentroidStrips
                    : MethodYieldLine;
            }
            catch { Myglobals.TransferSlabMethod = MethodYieldLine; }
            try
            {
                string s = sw.ReadLine();
                // An empty or missing third line keeps the default; a readable number is clamped
                // to 1..100.
                if (!string.IsNullOrEmpty(s))
                    Myglobals.TransferSlabEdgeOverlapPercent = ClampEdgeOverlapPercent(
                        Convert.ToDouble(s));
            }
            catch { Myglobals.TransferSlabEdgeOverlapPercent = DefaultEdgeOverlapPercent; }
        }
    }
}
