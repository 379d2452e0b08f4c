/*
 * Checks and prepares the meshed analysis model before the solver runs. Two-stage capacity checks
 * and a shell distortion scan report through PreAnalysisWarn and PreAnalysisFail, which share the
 * preAnalysisWarnings list. A failure also sets preAnalysisAborted and shows an error box;
 * ShowPreAnalysisWarnings later lists the soft findings. Mesh preparation reorders quad corners so
 * that the 1-2-4 edges match the local axes, registers a per-joint rotation pack at shell corners,
 * and restrains joints that no frame or shell touches. StampJointDiaphragmsFromStore fills
 * JointDiaphindex, which AddDiaphramsJoints then reads to append one mass-centred joint per used
 * diaphragm.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        // ---------------------------------------------------------------
        // Pre-analysis diagnostics: the checks below run BEFORE any solver
        // work is handed to the engine.  Hard failures (no supports, no
        // frame stiffness, model too large) stop the run with a clear
        // message; soft findings (distorted mesh quads) warn only.
        // ---------------------------------------------------------------
        private void PreRegisterShellFrameSolverPacks()
        {
            // The whole pass runs inside one try, so any failure is only logged and the pass ends
            // early, keeping the packs registered so far.
            try
            {
                // The cache is emptied first so that packs from an earlier run cannot stay
                // attached to joints that no longer qualify.
                ShellFrameRotationPack.ClearSolverPackCache();
                // With no mesh quads or no mesh joints there is nothing to register, and the
                // cleared cache is left empty.
                if (ShellMesh.Number < 1 || JointMesh.Number < 1) return;
                int registered = 0;
                for (int k = 1; k <= ShellMesh.Number; k++)
                {
                    // Only quads with four positive corner joint numbers are used; a quad with any
                    // unset corner is skipped.
                    if (ShellMesh.JointNo[k, 1] <= 0 || ShellMesh.JointNo[k, 2] <= 0 || ShellMesh.JointNo[k, 3] <= 0 || ShellMesh.JointNo[k, 4] <= 0)
                        continue;
                    int inShell = ShellMesh.InShell[k];
                    // Foundation-modelling shells never get packs.
                    if (DROWcls.ShellIsFoundationModeling(inShell)) continue;
                    if (inShell > 0)
                    {
                        // Only shell type 0, wall, slab and footing pass this filter. Quads whose
                        // InShell is not positive skip the filter and are registered with the
                        // default MType.
                        int st = StructuralModelAnalysisBridge.GetShellType(inShell);
                        if (st != 0 && st != (int)MIBEZO.Classes.eShellType.ShellWall && st != (int)MIBEZO.Classes.eShellType.ShellSlab && st != (int)MIBEZO.Classes.eShellType.ShellFooting)
                            continue;
                        int section = StructuralModelAnalysisBridge.GetShellSection(inShell);
                        // MType starts at 1. Slab and footing sections with a non-positive MType
                        // fall back to 1, while a wall uses its stored MType as it is.
                        int mt = 1;
                        if (st == (int)MIBEZO.Classes.eShellType.ShellWall && MIBEZO.Core.Model.WallStoreAccess.TryGetWall(section, out MIBEZO.Classes.StructuralWall wa) && wa != null)
                            mt = wa.MType;
                        else if (st == (int)MIBEZO.Classes.eShellType.ShellFooting && MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(section, out MIBEZO.Classes.StructuralFooting fa) && fa != null)
                            mt = fa.MType > 0 ? fa.MType : 1;
                        else if (st == (int)MIBEZO.Classes.eShellType.ShellSlab && MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(section, out MIBEZO.Classes.StructuralSlab sa) && sa != null)
                            mt = sa.MType > 0 ? sa.MType : 1;
                        else if (st == (int)MIBEZO.Classes.eShellType.ShellSlab)
                            mt = 1;
                        // Quads of MType 3 get no pack. This matches WallMTypeIncludesPlate, which
                        // is false only for 3.
                        if (mt == 3) continue;
                    }
                    // The axes are built from corners 1, 2 and 4, the same corners used by
                    // FillShellTFromQuadNodes and by the distortion check.
                    int j1 = ShellMesh.JointNo[k, 1], j2 = ShellMesh.JointNo[k, 2], j4 = ShellMesh.JointNo[k, 4];
                    if (!ShellCsiLocalAxes.TryBuild(
                        JointMesh.XReal[j1], JointMesh.YReal[j1], JointMesh.ZReal[j1],
                        JointMesh.XReal[j2], JointMesh.YReal[j2], JointMesh.ZReal[j2],
                        JointMesh.XReal[j4], JointMesh.YReal[j4], JointMesh.ZReal[j4],
                        out double[] ex, out double[] ey, out double[] ez, out bool faceFlip))
                        continue;
                    for (int n = 1; n <= 4; n++)
                    {
                        int mj = ShellMesh.JointNo[k, n];
                        if (mj < 1 || mj > JointMesh.Number) continue;
                        int gl = JointMesh.InGlobal[mj];
                        if (gl <= 0) continue;
                        // The analysis index is JointOrder[gl] when that entry exists and is
                        // positive; otherwise the global number gl is used as it is.
                        int ai = (JointOrder != null && gl < JointOrder.Length && JointOrder[gl] > 0) ? JointOrder[gl] : gl;
                        double[,] G = ShellFrameRotationPack.BuildSolverPackCongruence(ex, ey, ez, ai);
                        // A joint shared by several quads is registered once per quad, so the
                        // logged count is corner registrations, not distinct joints.
                        ShellFrameRotationPack.RegisterSolverPackAtJoint(ai, G);
                        registered++;
                    }
                }
                DiagLog("PreRegisterShellFrameSolverPacks: joints=" + registered.ToString() + " ShellMesh=" + ShellMesh.Number.ToString());
                // Diagnostic only: for joints within 0.2 of the fixed point (4, 4, 3) on every
                // axis, the cached 3x3 pack is written to the log.
                for (int j = 1; j <= JointNumber; j++)
                {
                    double rjx = JointXReal[j], rjy = JointYReal[j], rjz = JointZReal[j];
                    if (Math.Abs(rjx - 4.0) > 0.2 || Math.Abs(rjy - 4.0) > 0.2 || Math.Abs(rjz - 3.0) > 0.2)
                        continue;
                    int ai2 = (JointOrder != null && j < JointOrder.Length && JointOrder[j] > 0) ? JointOrder[j] : j;
                    // The lookup tries the reordered index first and then the raw joint number;
                    // joints with neither cached are not logged.
                    if ((!ShellFrameRotationPack.TryGetCachedSolverPack(ai2, out double[,] G2) || G2 == null) && (!ShellFrameRotationPack.TryGetCachedSolverPack(j, out G2) || G2 == null)) continue;
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "PackG sample j={0} ord={1} XYZ=({2:0.###},{3:0.###},{4:0.###}) G=[[{5:0.###},{6:0.###},{7:0.###}][{8:0.###},{9:0.###},{10:0.###}][{11:0.###},{12:0.###},{13:0.###}]]",
                        j, ai2, rjx, rjy, rjz, G2[0, 0], G2[0, 1], G2[0, 2], G2[1, 0], G2[1, 1], G2[1, 2], G2[2, 0], G2[2, 1], G2[2, 2]));
                }
            }
            catch (Exception ex)
            {
                DiagLog("PreRegisterShellFrameSolverPacks ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the 1-based index of the first material with MType 1. It returns 0 when there is
        /// none, or when the store throws.
        /// </summary>
        private static int FindFirstConcreteMaterialIndex()
        {
            try
            {
                int n = Material.Number;
                for (int i = 1; i <= n; i++)
                {
                    if (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out MIBEZO.Classes.StructuralMaterial m) && m != null && m.MType == 1)
                        return i;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Only MType 3 excludes the plate part; every other value, including 0 and negative
        /// values, counts as having it.
        /// </summary>
        private static bool WallMTypeIncludesPlate(int mType)
        {
            return mType != 3;
        }

        /// <summary>
        /// The global ForceKirchhoffThinWalls switch overrides the wall type. Otherwise only MType
        /// 2 and 4 are treated as not thin; for example, MType 1 gives true and MType 4 gives
        /// false.
        /// </summary>
        private static bool WallMTypeIsKirchhoffThin(int mType)
        {
            if (ShellLocalStiffness.ForceKirchhoffThinWalls) return true;
            return mType != 2 && mType != 4;
        }

        /// <summary>
        /// Half of edge 1-4 gives dx and half of edge 1-2 gives dy. For example, if corner 4 is 6
        /// away from corner 1 and corner 2 is 3 away, then dx is 3 and dy is 1.5.
        /// </summary>
        private static void WallQuadLocalHalfSizes(double x1, double y1, double z1, double x2, double y2, double z2,
            double x4, double y4, double z4, out double dx, out double dy)
        {
            dx = 0.5 * Math.Sqrt((x1 - x4) * (x1 - x4) + (y1 - y4) * (y1 - y4) + (z1 - z4) * (z1 - z4));
            dy = 0.5 * Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2) + (z1 - z2) * (z1 - z2));
        }

        /// <summary>
        /// Fills a 24x24 rotation T and its transpose Tt. Both must already be allocated at least
        /// 24x24 by the caller.
        /// </summary>
        private static void FillShellTFromQuadNodes(double[,] T, double[,] Tt,
            double x1, double y1, double z1, double x2, double y2, double z2, double x4, double y4, double z4)
        {
            double[] ex, ey, ez;
            bool flip;
            if (!ShellCsiLocalAxes.TryBuild(x1, y1, z1, x2, y2, z2, x4, y4, z4, out ex, out ey, out ez, out flip))
            {
                // If the local axes cannot be built from corners 1, 2 and 4, both matrices become
                // the identity, so the element stays in global axes.
                for (int i = 0; i < 24; i++)
                    for (int j = 0; j < 24; j++)
                    {
                        double v = i == j ? 1.0 : 0.0;
                        T[i, j] = v;
                        Tt[j, i] = v;
                    }
                return;
            }
            // T is cleared first because only the diagonal blocks are written below.
            for (int i = 0; i < 24; i++)
                for (int j = 0; j < 24; j++)
                    T[i, j] = 0.0;
            // Eight 3x3 diagonal blocks each hold ex, ey and ez as rows. T times a global 3-vector
            // therefore gives its components along the local axes.
            for (int n = 0; n < 8; n++)
            {
                int off = 3 * n;
                T[off, off] = ex[0];
                T[off, off + 1] = ex[1];
                T[off, off + 2] = ex[2];
                T[off + 1, off] = ey[0];
                T[off + 1, off + 1] = ey[1];
                T[off + 1, off + 2] = ey[2];
                T[off + 2, off] = ez[0];
                T[off + 2, off + 1] = ez[1];
                T[off + 2, off + 2] = ez[2];
            }
            // Tt is copied from T entry by entry rather than rebuilt, so the two stay exact
            // transposes.
            for (int i = 0; i < 24; i++)
                for (int j = 0; j < 24; j++)
                    Tt[j, i] = T[i, j];
        }

        /// <summary>
        /// Makes local-1 point along the vector from corner 4 to corner 1, and local-2 along the
        /// vector from corner 2 to corner 1. New arrays are assigned, so the arrays the caller
        /// passed in are not changed.
        /// </summary>
        private static void AlignCsiAxesToQuadKl(double x1, double y1, double z1, double x2, double y2, double z2,
            double x4, double y4, double z4, ref double[] ex, ref double[] ey, ref double[] ez, ref bool faceFlip)
        {
            if (ex == null || ey == null || ez == null) return;
            double ux = x1 - x4, uy = y1 - y4, uz = z1 - z4;
            // Reversing ex together with ez keeps the triad right-handed, and faceFlip records the
            // face reversal. If both checks fire, ez is reversed twice and faceFlip ends where it
            // started.
            if (ux * ex[0] + uy * ex[1] + uz * ex[2] < 0)
            {
                ex = new[] { -ex[0], -ex[1], -ex[2] };
                ez = new[] { -ez[0], -ez[1], -ez[2] };
                faceFlip = !faceFlip;
            }
            double vx = x1 - x2, vy = y1 - y2, vz = z1 - z2;
            if (vx * ey[0] + vy * ey[1] + vz * ey[2] < 0)
            {
                ey = new[] { -ey[0], -ey[1], -ey[2] };
                ez = new[] { -ez[0], -ez[1], -ez[2] };
                faceFlip = !faceFlip;
            }
        }

        private void JointsRestriction()
        {
            // This set collects analysis joint numbers that touch any shell. When
            // FrameStaticLinearOnly is set the set stays empty, so shell joints are treated like
            // unconnected ones.
            var shellSupportedAnalysisIdx = new System.Collections.Generic.HashSet<int>();
            if (!FrameStaticLinearOnly)
            {
                int shN = StructuralModelAnalysisBridge.GetShellCount();
                for (int sh = 1; sh <= shN; sh++)
                {
                    int np = StructuralModelAnalysisBridge.GetShellPointNumbers(sh);
                    for (int k = 1; k <= np; k++)
                    {
                        int jo = StructuralModelAnalysisBridge.GetShellJointNo(sh, k);
                        if (jo <= 0) continue;
                        // A shell point is matched to an analysis joint by position within 0.01.
                        // Its raw joint number is also added when it is within JointNumber, so
                        // either form protects the joint.
                        int ai = FindAnalysisJointNear(
                            StructuralModelAnalysisBridge.GetX(jo),
                            StructuralModelAnalysisBridge.GetY(jo),
                            StructuralModelAnalysisBridge.GetZ(jo), 0.01);
                        if (ai > 0) shellSupportedAnalysisIdx.Add(ai);
                        if (jo <= JointNumber)
                            shellSupportedAnalysisIdx.Add(jo);
                    }
                }

                // Every mesh joint mapped through JointMesh_G to a positive analysis joint is
                // added too.
                if (JointMesh_G != null)
                {
                    for (int g = 1; g <= JointMesh.Number; g++)
                    {
                        int ai = JointMesh_G[g];
                        if (ai > 0) shellSupportedAnalysisIdx.Add(ai);
                    }
                }
            }

            var cbJoints = CbJointSet();
            for (int j = 1; j <= JointNumber; j++)
            {
                // Only joints with no frame connection and no shell contact are restrained,
                // because no element gives them stiffness.
                if (JointBeamConnectionN[j] == 0 && !shellSupportedAnalysisIdx.Contains(j))
                {
                    // Joints in the CbJointSet keep their translations free and lose only their
                    // rotations.
                    if (cbJoints != null && cbJoints.Contains(j))
                    {
                        JointFixRX[j] = 1;
                        JointFixRY[j] = 1;
                        JointFixRZ[j] = 1;
                    }
                    else
                    {
                        // Every other such joint is fully fixed in all six directions. Existing
                        // fixities on connected joints are never cleared here.
                        JointFixX[j] = 1;
                        JointFixY[j] = 1;
                        JointFixZ[j] = 1;
                        JointFixRX[j] = 1;
                        JointFixRY[j] = 1;
                        JointFixRZ[j] = 1;
                    }
                }
            }
        }

        private void PreAnalysisWarn(string msg)
        {
            // Null or empty messages are dropped, so callers can pass a conditional message
            // without checking it.
            if (string.IsNullOrEmpty(msg)) return;
            preAnalysisWarnings.Add(msg);
            DiagLog("PREWARN " + msg);
        }

        /// <summary>
        /// Returns false so a check can end with "return PreAnalysisFail(...)" and hand that false
        /// straight to its caller.
        /// </summary>
        private bool PreAnalysisFail(string msg)
        {
            preAnalysisAborted = true;
            DiagLog("PRECHECK_ABORT " + msg);
            preAnalysisWarnings.Add("ANALYSIS STOPPED: " + msg);
            // In silent UI mode the abort is only logged and listed. Any exception from the
            // message box is swallowed.
            if (!IsSilentUi())
            {
                try
                {
                    MessageBox.Show(msg, "AMS - analysis stopped", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Stage 0 checks the drawn model before meshing; any other stage checks the meshed
        /// analysis model. The method returns true unless a limit is hit.
        /// </summary>
        private bool PreAnalysisCapacityOk(int stage)
        {
            try
            {
                if (stage == 0)
                {
                    // A count equal to the limit already fails, because the highest usable 1-based
                    // index is the limit minus 1. For example, with a limit of 100, 99 cases pass
                    // and 100 fail.
                    if (LoadsCase.Number >= PreCheckMaxCases)
                        return PreAnalysisFail("The model has " + LoadsCase.Number.ToString() + " load cases; this AMS build supports at most " + (PreCheckMaxCases - 1).ToString() + ". Delete unused load cases and run again.");
                    if (Loads.Number >= PreCheckMaxCases)
                        return PreAnalysisFail("The model has " + Loads.Number.ToString() + " load patterns; this AMS build supports at most " + (PreCheckMaxCases - 1).ToString() + ". Delete unused load patterns and run again.");
                    int jc = StructuralModelAnalysisBridge.GetJointCount();
                    if (jc < 1)
                        return PreAnalysisFail("The model has no structural joints, so there is nothing to analyse (architectural walls/openings are not part of the structural model). Draw frames, walls or slabs with supports and run again.");
                    if (jc >= PreCheckMaxJoints)
                        return PreAnalysisFail("The model has " + jc.ToString() + " joints; this AMS build supports at most " + (PreCheckMaxJoints - 1).ToString() + " joints (mass/diaphragm arrays). Reduce the mesh density and run again.");
                    // An unsupported model can move as a rigid body, so the run stops instead of
                    // reaching the solver.
                    if (!PreCheckHasAnySupport())
                        return PreAnalysisFail("The structure has no supports: no joint is restrained and no point, line or area springs are assigned, so it can move as a rigid body and cannot be analysed. Assign joint restraints or springs and run again.");
                }
                else
                {
                    // The model stops only when it has neither frames nor mesh quads; slabs alone
                    // do not count here.
                    if (FrameNumber < 1 && ShellMesh.Number < 1)
                        return PreAnalysisFail("The model has no frame members and no meshed walls/shells, so there is no structural stiffness to analyse (a floor slab alone only carries load to beams and walls). Add beams/columns or walls with supports and run again.");
                    // JointDiaphindex is sized PreCheckMaxJoints and indexed by joint number, so a
                    // meshed joint count at or above that size cannot be stored.
                    if (JointNumber >= PreCheckMaxJoints)
                        return PreAnalysisFail("After meshing the analysis model has " + JointNumber.ToString() + " joints; this AMS build supports at most " + (PreCheckMaxJoints - 1).ToString() + ". Use a coarser wall/slab mesh and run again.");
                }
            }
            catch (Exception ex) { DiagLog("PRECHECK capacity fail " + ex.Message); }
            // If a check throws, the exception is logged and the run is allowed to continue.
            return true;
        }


        /// <summary>
        /// Permutes the corner joint numbers of slab, footing and wall quads so their 1-2-4 edges
        /// agree with the local axes. Only JointNo is rewritten; joint coordinates are not touched.
        /// </summary>
        private static void NormalizeHorizontalShellMeshQuadOrders()
        {
            try
            {
                if (ShellMesh.Number < 1 || JointMesh.Number < 1) return;
                int fixedN = 0;
                for (int k = 1; k <= ShellMesh.Number; k++)
                {
                    if (ShellMesh.PointNumbers[k] < 4) continue;
                    int inShell = ShellMesh.InShell[k];
                    if (inShell <= 0) continue;
                    int st = StructuralModelAnalysisBridge.GetShellType(inShell);
                    // Walls too: the wall quad stiffness (ShearWallAnalysis3) takes corner 1 at
                    // (+x, +y) and corner 2 at (+x, -y) of the local axes, whatever way the wall
                    // was drawn; a quad meshed the other way round puts its stiffness on the
                    // wrong corners and its reactions do not balance the load.
                    if (st != (int)MIBEZO.Classes.eShellType.ShellSlab && st != (int)MIBEZO.Classes.eShellType.ShellFooting
                        && st != (int)MIBEZO.Classes.eShellType.ShellWall) continue;

                    int j1 = ShellMesh.JointNo[k, 1], j2 = ShellMesh.JointNo[k, 2], j3 = ShellMesh.JointNo[k, 3], j4 = ShellMesh.JointNo[k, 4];
                    // Quads with an unset corner or a corner beyond the mesh joint count are left
                    // as they are.
                    if (j1 <= 0 || j2 <= 0 || j3 <= 0 || j4 <= 0) continue;
                    if (j1 > JointMesh.Number || j2 > JointMesh.Number || j3 > JointMesh.Number || j4 > JointMesh.Number) continue;

                    double[] px = new[] { JointMesh.XReal[j1], JointMesh.XReal[j2], JointMesh.XReal[j3], JointMesh.XReal[j4] };
                    double[] py = new[] { JointMesh.YReal[j1], JointMesh.YReal[j2], JointMesh.YReal[j3], JointMesh.YReal[j4] };
                    double[] pz = new[] { JointMesh.ZReal[j1], JointMesh.ZReal[j2], JointMesh.ZReal[j3], JointMesh.ZReal[j4] };
                    // Quads whose corner 1–2–4 edges already line up with the local axes are left
                    // unchanged.
                    if (ShellCsiLocalAxes.EdgesAlignWithCsi(
                        px[0], py[0], pz[0], px[1], py[1], pz[1], px[3], py[3], pz[3]))
                        continue;

                    // perm gives, for each new corner, the old corner index it takes. If no
                    // aligned order is found, the quad stays unchanged.
                    if (!ShellCsiLocalAxes.TryPickAlignedCornerOrder(px, py, pz, out int[] perm) || perm == null) continue;
                    int[] orig = new[] { j1, j2, j3, j4 };
                    // For example, perm {1,2,3,0} makes the old corner 2 the new corner 1 and the
                    // old corner 1 the new corner 4. The quad keeps its cyclic order, so its
                    // outline is not crossed.
                    ShellMesh.JointNo[k, 1] = orig[perm[0]];
                    ShellMesh.JointNo[k, 2] = orig[perm[1]];
                    ShellMesh.JointNo[k, 3] = orig[perm[2]];
                    ShellMesh.JointNo[k, 4] = orig[perm[3]];
                    fixedN++;
                }
                if (fixedN > 0)
                    DiagLog("NormalizeHorizontalShellMeshQuadOrders: reordered " + fixedN.ToString() + " horizontal mesh quad(s)");
            }
            catch (Exception ex) { DiagLog("NormalizeHorizontalShellMeshQuadOrders fail " + ex.Message); }
        }
        /// <summary>
        /// Groups quads by their parent shell and issues at most one distortion warning and one
        /// axis warning per shell. These are warnings only and never abort the run.
        /// </summary>
        private void PreAnalysisCheckShellDistortion()
        {
            try
            {
                if (ShellMesh.Number < 1 || JointMesh.Number < 1) return;
                // Each shell maps to seven slots: [0] distorted quads, [1] measured quads, [2..5]
                // the worst angle deviation, edge mismatch, warp and aspect, and [6] quads whose
                // axes oppose their edges.
                var problems = new System.Collections.Generic.Dictionary<int, double[]>();
                for (int k = 1; k <= ShellMesh.Number; k++)
                {
                    int inShell = ShellMesh.InShell[k];
                    if (inShell <= 0) continue;
                    var px = new double[4]; var py = new double[4]; var pz = new double[4];
                    bool ok = true;
                    for (int n = 0; n < 4; n++)
                    {
                        int jn = ShellMesh.JointNo[k, n + 1];
                        if (jn <= 0 || jn > JointMesh.Number) { ok = false; break; }
                        px[n] = JointMesh.XReal[jn]; py[n] = JointMesh.YReal[jn]; pz[n] = JointMesh.ZReal[jn];
                    }
                    if (!ok) continue;
                    // Quads with an edge shorter than 1e-9 fail the metrics, are skipped, and do
                    // not count toward the shell's total in slot 1.
                    if (!QuadDistortionMetrics(px, py, pz, out double ang, out double emis, out double warp, out double asp)) continue;

                    if (!problems.TryGetValue(inShell, out var acc)) { acc = new double[7]; problems[inShell] = acc; }
                    // A positive dot product means local-1 runs from corner 4 toward 1 and local-2
                    // from corner 2 toward 1. A zero or negative value counts as opposed.
                    if (ShellCsiLocalAxes.TryBuild(px[0], py[0], pz[0], px[1], py[1], pz[1], px[3], py[3], pz[3],
                        out double[] axLoc1, out double[] axLoc2, out double[] axN))
                    {
                        // local-1 <-> edge 4-1, local-2 <-> edge 2-1 alignment
                        double c14 = (px[0] - px[3]) * axLoc1[0] + (py[0] - py[3]) * axLoc1[1] + (pz[0] - pz[3]) * axLoc1[2];
                        double c12 = (px[0] - px[1]) * axLoc2[0] + (py[0] - py[1]) * axLoc2[1] + (pz[0] - pz[1]) * axLoc2[2];
                        if (c14 <= 0 || c12 <= 0) acc[6] += 1;
                    }
                    acc[1] += 1;
                    // The limits are 1 degree of angle deviation, 1% edge mismatch, 1% warp and an
                    // aspect of 10. For example, a 12 by 1 rectangle exceeds the aspect limit
                    // only.
                    if (ang > 1.0 || emis > 0.010 || warp > 0.010 || asp > 10.0) acc[0] += 1;
                    if (ang > acc[2]) acc[2] = ang;
                    if (emis > acc[3]) acc[3] = emis;
                    if (warp > acc[4]) acc[4] = warp;
                    if (asp > acc[5]) acc[5] = asp;
                }
                int shown = 0, more = 0;
                foreach (var kv in problems)
                {
                    var acc = kv.Value;
                    // Axis-order warnings are issued for every affected shell and are not capped
                    // by the 20-shell limit below.
                    if (acc[6] >= 1.0)
                        PreAnalysisWarn("Shell #" + kv.Key + ": " + ((int)acc[6]) + " mesh quad(s) have node order whose local axes run opposite to the element stiffness axes (local-1 vs edge 4-1 or local-2 vs edge 2-1). Results for this shell are unreliable - please report the model.");
                    if (acc[0] < 1.0) continue;
                    // Distortion warnings are listed for the first 20 shells in dictionary order;
                    // the rest are only counted for the summary line.
                    if (shown >= 20) { more++; continue; }
                    shown++;
                    PreAnalysisWarn(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Shell #{0}: {1} of {2} mesh quads are not rectangular or too slender (max corner-angle deviation {3:0.0} deg, opposite-edge mismatch {4:0.0}%, warp {5:0.0}%, aspect {6:0.0}). The AMS shell element assumes rectangles, so forces in these elements are approximate - re-mesh into rectangles.",
                        kv.Key, (int)acc[0], (int)acc[1], acc[2], acc[3] * 100.0, acc[4] * 100.0, acc[5]));
                }
                if (more > 0) PreAnalysisWarn("... and " + more.ToString() + " more shells with non-rectangular mesh quads.");
            }
            catch (Exception ex) { DiagLog("PRECHECK distortion fail " + ex.Message); }
        }

        private void PreAnalysisAbortUi()
        {
            try
            {
                // Hides the progress bar and analysis labels after an abort. Any UI exception is
                // ignored.
                F.toolStripProgressBar1.Visible = false;
                F.anallyselbl1.Text = "";
                F.anallyselbl1.Visible = false;
                F.anallyselbl2.Visible = false;
            }
            catch { }
        }

        // Mesh quad (x1,y1,z1 : x2,y2,z2 : x3,y3,z3 : x4,y4,z4) is the supported regular shape:
        // approximately planar and close to a parallelogram (max corner-angle deviation
        // from the right angle, plus opposite-edge length mismatch) with moderate aspect ratio.
        public static bool QuadDistortionMetrics(double[] px, double[] py, double[] pz,
            out double maxAngDeg, out double edgeMismatch, out double warp, out double aspect)
        {
            // bil gives the straight-line distance between two corners, using 0-based indices.
            double bil(int ia, int ib)
            {
                double ex = px[ia] - px[ib], ey = py[ia] - py[ib], ez = pz[ia] - pz[ib];
                return Math.Sqrt(ex * ex + ey * ey + ez * ez);
            }

            // The outputs are set before the early return, so a degenerate quad reports zero
            // distortion and an aspect of 1.
            warp = edgeMismatch = maxAngDeg = 0.0;
            aspect = 1.0;
            double l12 = bil(0, 1);
            double l23 = bil(1, 2);
            double l34 = bil(2, 3);
            double l41 = bil(3, 0);
            double mn = Math.Min(Math.Min(l12, l23), Math.Min(l34, l41));
            double mx = Math.Max(Math.Max(l12, l23), Math.Max(l34, l41));
            // Rejecting an edge shorter than 1e-9 also guards the angle and warp divisions below
            // against zero lengths.
            if (mn < 1e-9) return false;
            for (int i = 0; i < 4; i++)
            {
                // At corner i, u points to the previous corner and v to the next, so each corner
                // angle is measured between its two edges.
                int pIdx = (i + 3) % 4, nIdx = (i + 1) % 4;
                double ux = px[pIdx] - px[i], uy = py[pIdx] - py[i], uz = pz[pIdx] - pz[i];
                double vx = px[nIdx] - px[i], vy = py[nIdx] - py[i], vz = pz[nIdx] - pz[i];
                double cosA = (ux * vx + uy * vy + uz * vz) / (Math.Sqrt(ux * ux + uy * uy + uz * uz) * Math.Sqrt(vx * vx + vy * vy + vz * vz));
                // Rounding can push the cosine just outside [-1, 1]; clamping keeps Acos from
                // returning NaN.
                cosA = Math.Max(-1.0, Math.Min(1.0, cosA));
                double ang = Math.Abs(Math.Acos(cosA) * 180.0 / Math.PI - 90.0);
                if (ang > maxAngDeg) maxAngDeg = ang;
            }
            // The larger relative mismatch of the two pairs of opposite edges is kept. For
            // example, opposite edges of 2.0 and 1.9 give 0.05.
            edgeMismatch = Math.Max(Math.Abs(l12 - l34) / Math.Max(l12, l34), Math.Abs(l23 - l41) / Math.Max(l23, l41));
            double ax = px[1] - px[0], ay = py[1] - py[0], az = pz[1] - pz[0];
            double bx = px[3] - px[0], by = py[3] - py[0], bz = pz[3] - pz[0];
            // The normal comes from edges 1-2 and 1-4 at corner 1, the same corners used to build
            // the local axes.
            double nx = ay * bz - az * by, ny = az * bx - ax * bz, nz = ax * by - ay * bx;
            double nn = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            // Warp is the distance of corner 3 from that plane divided by the shortest edge. For a
            // unit square with corner 3 lifted 0.05, it is 0.05, which is over the 1% limit.
            warp = nn > 1e-12 ? Math.Abs((px[2] - px[0]) * nx + (py[2] - py[0]) * ny + (pz[2] - pz[0]) * nz) / nn / mn : 0.0;
            aspect = mx / mn;
            return true;
        }

        private void ShowPreAnalysisWarnings()
        {
            // Shows nothing when there are no messages or in silent UI mode; the list itself is
            // kept.
            if (preAnalysisWarnings.Count == 0) return;
            if (IsSilentUi()) return;
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("AMS found the following model issues before solving (analysis will continue):");
                sb.AppendLine();
                int shown = 0;
                foreach (var w in preAnalysisWarnings)
                {
                    // Up to 15 messages are shown; with 18 messages, 15 are listed, followed by
                    // "... (3 more)".
                    if (++shown > 15) break;
                    sb.AppendLine("- " + w);
                }
                if (preAnalysisWarnings.Count > 15) sb.AppendLine("- ... (" + (preAnalysisWarnings.Count - 15).ToString() + " more)");
                MessageBox.Show(sb.ToString(), "AMS - pre-analysis warnings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch { }
        }

        private static int DiagMeshEdgeRestraintOverride()
        {
            try
            {
                // Returns -1 (no override) unless the diagnostics gate is open.
                if (!IsShellForceDiagEnvAllowed()) return -1;
                string v = Environment.GetEnvironmentVariable("AMS_DIAG_FORCE_MESH_EDGE_RESTRAINT");
                // Only the exact strings "1" and "0" count. Unlike the gate, the value is not
                // trimmed, so " 1" gives -1.
                if (v == "1") return 1;
                if (v == "0") return 0;
            }
            catch { }
            return -1;
        }

        // Release-safe diagnostic gate: diagnostic environment overrides are honored
        // ONLY when AMS_ALLOW_DIAGNOSTICS is explicitly set to "1", "true" or "yes".
        private static bool IsShellForceDiagEnvAllowed()
        {
            try
            {
                // An unset or empty variable keeps the gate closed. Leading and trailing spaces
                // are trimmed, and "true" and "yes" match in any letter case.
                string v = Environment.GetEnvironmentVariable("AMS_ALLOW_DIAGNOSTICS");
                if (string.IsNullOrEmpty(v)) return false;
                v = v.Trim();
                return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("yes", StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        // Rigid-diaphragm neutralizer (AMS_DISABLE_RD) is a diagnostic too; same gate.
        private static bool IsRigidDiaphragmDisabled()
        {
            try
            {
                // Both the gate and AMS_DISABLE_RD must be set, using the same accepted values as
                // the gate.
                if (!IsShellForceDiagEnvAllowed()) return false;
                string v = Environment.GetEnvironmentVariable("AMS_DISABLE_RD");
                if (string.IsNullOrEmpty(v)) return false;
                v = v.Trim();
                return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("yes", StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        private void StampJointDiaphragmsFromStore(int jointCount)
        {
            // The array is allocated once with PreCheckMaxJoints entries and reused on later
            // calls.
            if (JointDiaphindex == null) JointDiaphindex = new int[PreCheckMaxJoints];
            if (IsRigidDiaphragmDisabled())
            {
                // When disabled, every entry is cleared, so AddDiaphramsJoints finds no diaphragm
                // members.
                for (int k = 0; k < JointDiaphindex.Length; k++) JointDiaphindex[k] = 0;
                DiagLog("RD_STAMP disabled via AMS_DISABLE_RD");
                return;
            }

            int stamped = 0, maxDiaph = 0;
            int limit = jointCount;
            // A non-positive jointCount falls back to the store's joint count, and to 0 if that
            // call throws.
            if (limit <= 0)
            {
                try { limit = StructuralModelAnalysisBridge.GetJointCount(); } catch { limit = 0; }
            }
            for (int ot = 1; ot <= limit; ot++)
            {
                int di = 0;
                // A store error for one joint counts as no diaphragm and does not stop the loop.
                try { di = StructuralModelAnalysisBridge.GetDiaphragmIndex(ot); } catch { di = 0; }
                // Only positive indices are written; entries for joints the store reports as 0
                // keep their previous values.
                if (di > 0)
                {
                    JointDiaphindex[ot] = di;
                    stamped++;
                    if (di > maxDiaph) maxDiaph = di;
                }
            }
            DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "RD_STAMP GetDiaphragmIndex stamped={0} joints={1} maxDiaph={2} Diaphragms.Number={3}",
                stamped, limit, maxDiaph, Diaphragms.Number));
            // Diagnostic logging only: the store and stamped values for joint 92, then the
            // diaphragm members among the first 120 joints.
            if (limit >= 92)
            {
                int j92 = 0;
                try { j92 = StructuralModelAnalysisBridge.GetDiaphragmIndex(92); } catch { }
                DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture, "RD_MEMBER j92 storeDiaph={0} JointDiaphindex={1}", j92, JointDiaphindex[92]));
            }
            for (int ot = 1; ot <= limit && ot <= 120; ot++)
            {
                if (JointDiaphindex[ot] > 0)
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture, "RD_MEMBER j={0} diaph={1}", ot, JointDiaphindex[ot]));
            }
        }

        /// <summary>
        /// Reads JointDiaphindex, so StampJointDiaphragmsFromStore must run first. It rebuilds all
        /// diaphragm arrays and appends one joint per used diaphragm after JointNumber0.
        /// </summary>
        private void AddDiaphramsJoints(int JointNumber0)
        {
            JointNumber = JointNumber0;
            DiaphNodeNumber = new int[Diaphragms.Number + 1];
            // maxNodes starts at 2000 and grows to the largest member count plus 1, because
            // DiaphNodeI is filled from column 1. A diaphragm with 2500 joints needs 2501 columns.
            int maxNodes = 2000;
            int[] peermaxJoints = new int[Diaphragms.Number + 1];
            for (int i = 0; i < JointNumber0 && i + 1 < JointDiaphindex.Length; i++)
            {
                int dia = JointDiaphindex[i + 1];
                if (dia > 0 && dia <= Diaphragms.Number) peermaxJoints[dia]++;
                if (dia > 0 && dia <= Diaphragms.Number && peermaxJoints[dia] + 1 > maxNodes)
                    maxNodes = peermaxJoints[dia] + 1;
            }

            DiaphNodeI = new int[Diaphragms.Number + 1, maxNodes];
            AnyJointDiaph = new int[Diaphragms.Number + 1];
            DisAssigned = new int[Diaphragms.Number + 1];
            // These arrays are sized for the original joints plus one new joint per diaphragm, the
            // most AddDiaphramsJoints can append.
            JointIsDiaphram = new int[JointNumber + Diaphragms.Number + 1];
            NodeIsDiaphram = new int[JointNumber + Diaphragms.Number + 1];

            // Members are listed in joint-number order, and DiaphNodeNumber ends as each
            // diaphragm's member count.
            for (int i = 0; i < JointNumber0; i++)
            {
                if (JointDiaphindex[i + 1] > 0)
                {
                    int D = JointDiaphindex[i + 1];
                    DisAssigned[D] = 1;
                    DiaphNodeNumber[D]++;
                    DiaphNodeI[D, DiaphNodeNumber[D]] = i + 1;
                }
            }
            for (int i = 1; i <= Diaphragms.Number; i++)
            {
                if (DisAssigned[i] == 1)
                {
                    double mx = 0.0;
                    double my = 0.0;
                    double mz = 0.0;
                    double mass = 0.0;
                    double mmx = 0.0;
                    double mmy = 0.0;
                    double mmz = 0.0;
                    double mg = 0.0;
                    double zx = 0.0;
                    double zy = 0.0;
                    double zz = 0.0;
                    double lastx = 0.0;
                    double lasty = 0.0;
                    double lastz = 0.0;
                    for (int k = 1; k <= DiaphNodeNumber[i]; k++)
                    {
                        int NI = DiaphNodeI[i, k];
                        double rawMx = JointMass[NI, 0];
                        double rawMy = JointMass[NI, 1];
                        // The plan weight is the mean of the X and Y masses when both are
                        // positive, otherwise whichever is positive, or 0. For example, masses of
                        // 2 and 4 give 3.
                        double nodeM = (rawMx > 0.0 && rawMy > 0.0) ? 0.5 * (rawMx + rawMy) : (rawMx > 0.0 ? rawMx : rawMy);
                        // Weighted XAVG accumulation
                        mx += JointXReal[NI] * nodeM;
                        my += JointYReal[NI] * nodeM;
                        // Z is weighted by the third mass component instead of the plan weight, so
                        // its centre can differ from the X and Y centres.
                        mz += JointZReal[NI] * JointMass[NI, 2];
                        mass += nodeM;
                        mmx += rawMx;
                        mmy += rawMy;
                        mmz += JointMass[NI, 2];
                        
                        // Simple XYZAVG accumulation
                        zx += JointXReal[NI];
                        zy += JointYReal[NI];
                        zz += JointZReal[NI];
                        
                        lastx = JointXReal[NI];
                        lasty = JointYReal[NI];
                        lastz = JointZReal[NI];
                    }
                    // The new joint maps to itself in JointOrder and goes to the next free index.
                    JointNumber++;
                    JointOrder[JointNumber] = JointNumber;
                    int pn = DiaphNodeNumber[i];
                    // A mass-weighted centre is used when any plan mass exists. For example,
                    // joints at x=0 with weight 2 and x=6 with weight 4 give (0*2+6*4)/6 = 4. With
                    // no mass, the plain average of member positions is used.
                    JointXReal[JointNumber] = mass == 0.0
                        ? (pn > 0 ? zx / pn : lastx)
                        : mx / mass;
                    JointYReal[JointNumber] = mass == 0.0
                        ? (pn > 0 ? zy / pn : lasty)
                        : my / mass;
                    JointZReal[JointNumber] = mmz == 0.0
                        ? (pn > 0 ? zz / pn : lastz)
                        : mz / mmz;
                    // AnyJointDiaph maps a diaphragm to its new joint, and JointIsDiaphram maps
                    // that joint back to the diaphragm.
                    AnyJointDiaph[i] = JointNumber;
                    JointIsDiaphram[JointNumber] = i;
                }
            }
        }
    }
}
