/*
 * Logs diagnostics on the model's shells, analysis mesh and joint restraints, tests a matrix for
 * Cholesky factorization, tidies joint coordinates and frame local axes, and numbers joints for
 * analysis. The diagnostic methods only read state: the bridge store, the workspace arrays
 * (JointXReal, JointFix*), the mesh tables and the 0-based Node* arrays. Each builds one string
 * and passes it to DiagLog. joJoint edits the workspace coordinates and frame axes in place. It
 * then recomputes each frame's local axes before it equalizes them. ReOrderingJoints works only
 * through the bridge: it readies the bridge, reads joint adjacency, then writes a breadth-first
 * order number for every joint.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MIBEZO.Classes;
using System.Text;
using System.Windows.Forms.DataVisualization.Charting;
using ETABSv1;
using Autodesk.AutoCAD.Interop.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        /// <summary>Diagnostic only: logs shells, mesh joints, mesh elements and joint restraints.</summary>
        private void DiagModelSummary(string stage)
        {
            // Builds the whole report first and writes it with a single DiagLog call. Output is
            // capped at 50 shells, 200 mesh joints, 200 mesh elements and 300 joints.
            var sb = new StringBuilder();
            sb.AppendLine("---- " + stage + " ----");
            // The shell count comes from the bridge store, while the other counts are this
            // object's own fields, so the two sides can be compared.
            sb.AppendLine($"StoreShells={MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount()} ShellMesh.Number={ShellMesh.Number} JointMesh.Number={JointMesh.Number} JointNumber={JointNumber} FrameNumber={FrameNumber} ElementNumberALL={ElementNumberALL}");
            int nShellsStore = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            // Shells and their joints are 1-based, and coordinates print with up to three
            // decimals, so 1.23456 appears as 1.235.
            for (int i = 1; i <= Math.Min(nShellsStore, 50); i++)
            {
                sb.Append($"  shell {i} type={MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(i)} sec={MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(i)} pts={MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i)} meshLinesX={MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i)} meshLinesY={MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i)} edgeRestraint={MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(i)} autoEdge={MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAutoEdgeConstraints(i)} joints=");
                int np = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                for (int k = 1; k <= np; k++)
                {
                    int jn = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(i, k);
                    sb.Append($"{jn}({MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jn):0.###},{MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jn):0.###},{MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jn):0.###}) ");
                }
                sb.AppendLine();
            }
            // The G column prints -1 when JointMesh_G is null or too short for index i.
            int nMeshJ = Math.Min(JointMesh.Number, 200);
            for (int i = 1; i <= nMeshJ; i++)
            {
                sb.AppendLine($"  meshJoint {i} inShell={JointMesh.InShell[i]} ({JointMesh.XReal[i]:0.###},{JointMesh.YReal[i]:0.###},{JointMesh.ZReal[i]:0.###}) G={(JointMesh_G != null && i < JointMesh_G.Length ? JointMesh_G[i] : -1)}");
            }
            int nMeshE = Math.Min(ShellMesh.Number, 200);
            // All four JointNo slots are printed whatever PointNumbers says, so a three-node
            // element still shows its fourth slot.
            for (int i = 1; i <= nMeshE; i++)
                sb.AppendLine($"  meshElem {i} inShell={ShellMesh.InShell[i]} n={ShellMesh.PointNumbers[i]} j={ShellMesh.JointNo[i, 1]},{ShellMesh.JointNo[i, 2]},{ShellMesh.JointNo[i, 3]},{ShellMesh.JointNo[i, 4]}");
            // Restraint distribution of z~0 joints: hinged (111000) vs fully fixed (111111).
            int nRestraintStore = Math.Min(JointNumber, 300);
            // Only joints with |Z| ≤ 0.02 are counted; all listed joints are printed.
            int nHinge = 0, nFix6 = 0, nOtherRestraint = 0;
            for (int i = 1; i <= nRestraintStore; i++)
            {
                // A missing or too-short flag array gives -1, which keeps that joint out of the
                // hinged and fixed counts.
                int rfx = (JointFixX != null && i < JointFixX.Length) ? JointFixX[i] : -1;
                int rfy = (JointFixY != null && i < JointFixY.Length) ? JointFixY[i] : -1;
                int rfz = (JointFixZ != null && i < JointFixZ.Length) ? JointFixZ[i] : -1;
                int rrx = (JointFixRX != null && i < JointFixRX.Length) ? JointFixRX[i] : -1;
                int rry = (JointFixRY != null && i < JointFixRY.Length) ? JointFixRY[i] : -1;
                int rrz = (JointFixRZ != null && i < JointFixRZ.Length) ? JointFixRZ[i] : -1;
                // The fix string joins the six flags in the order UX UY UZ RX RY RZ, for example
                // 111000.
                sb.AppendLine($"  joint {i} ({JointXReal[i]:0.###},{JointYReal[i]:0.###},{JointZReal[i]:0.###}) fix={rfx}{rfy}{rfz}{rrx}{rry}{rrz}");
                // Flags 1,1,1,0,0,0 count as hinged and 1,1,1,1,1,1 as fixed. Flags 0,0,1,0,0,0 go
                // to other, and all zeros are not counted.
                if (Math.Abs(JointZReal[i]) <= 0.02)
                {
                    if (rfx == 1 && rfy == 1 && rfz == 1 && rrx == 0 && rry == 0 && rrz == 0)
                        nHinge++;
                    else if (rfx == 1 && rfy == 1 && rfz == 1 && rrx == 1 && rry == 1 && rrz == 1)
                        nFix6++;
                    else if (rfx == 1 || rfy == 1 || rfz == 1 || rrx == 1 || rry == 1 || rrz == 1)
                        nOtherRestraint++;
                }
            }
            // Totals cover only the first 300 joints that the loop above visits.
            sb.AppendLine($"RestraintSummary z~0: hinged(111000)={nHinge} fixed(111111)={nFix6} other={nOtherRestraint} (hinged frees RxRyRz; fixed locks them and stiffens wall Ux/Uz)");
            DiagLog(sb.ToString());
        }

        /// <summary>
        /// Logs the restraints of z~0 wall corners in the bridge store, of restrained z~0 workspace
        /// joints and of restrained z~0 nodes.
        /// </summary>
        private void DiagLogWallBaseRestraintProvenance(string stage)
        {
            // Any exception is caught and logged as a single error line with its message, so the
            // caller never sees it.
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine($"RestraintProvenance[{stage}]");
                int nShells = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
                for (int A = 1; A <= nShells; A++)
                {
                    // Only shells whose type is 2 are examined, and only their corner joints
                    // within 0.05 of Z = 0.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(A) != 2) continue;
                    int ptN = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(A);
                    for (int k = 1; k <= ptN; k++)
                    {
                        int jn = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(A, k);
                        if (jn <= 0) continue;
                        double zr = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jn);
                        // The tolerance here is 0.05, wider than the 0.02 used in
                        // DiagModelSummary.
                        if (Math.Abs(zr) > 0.05) continue;
                        int fx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixX(jn);
                        int fy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixY(jn);
                        int fz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixZ(jn);
                        int fxr = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRx(jn);
                        int fyr = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRy(jn);
                        int fzr = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRz(jn);
                        // Store corners are listed even when all six flags are 0; such a corner,
                        // like any mixed pattern, is labelled OTHER.
                        string cls = (fx == 1 && fy == 1 && fz == 1 && fxr == 0 && fyr == 0 && fzr == 0) ? "HINGED"
                                   : (fx == 1 && fy == 1 && fz == 1 && fxr == 1 && fyr == 1 && fzr == 1) ? "FIXED6" : "OTHER";
                        // Invariant culture keeps '.' as the decimal separator whatever the
                        // machine's locale.
                        sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                            "  store wallCorner shell={0} j={1} ({2:0.###},{3:0.###},{4:0.###}) fix={5}{6}{7}{8}{9}{10} {11}",
                            A, jn, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jn), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jn), zr, fx, fy, fz, fxr, fyr, fzr, cls));
                    }
                }
                // Restrained z~0 workspace joints.
                if (JointFixX != null && JointNumber > 0)
                {
                    int nDiag = 0;
                    // nDiag counts only printed joints, so at most CbMaxIt restrained joints are
                    // listed.
                    for (int j = 1; j <= JointNumber && nDiag < CbMaxIt; j++)
                    {
                        // Stops at the end of JointXReal even when JointNumber is larger.
                        if (j >= JointXReal.Length) break;
                        if (Math.Abs(JointZReal[j]) > 0.05) continue;
                        int fxj = JointFixX[j], fyj = JointFixY[j], fzj = JointFixZ[j];
                        int frx = JointFixRX[j], fry = JointFixRY[j], frz = JointFixRZ[j];
                        // A zero sum skips joints with no restraint (000000), so this section
                        // lists restrained joints only.
                        if (fxj + fyj + fzj + frx + fry + frz == 0) continue;
                        string clsj = (fxj == 1 && fyj == 1 && fzj == 1 && frx == 0 && fry == 0 && frz == 0) ? "HINGED"
                                     : (fxj == 1 && fyj == 1 && fzj == 1 && frx == 1 && fry == 1 && frz == 1) ? "FIXED6" : "OTHER";
                        sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                            "  workspace j={0} ({1:0.###},{2:0.###},{3:0.###}) fix={4}{5}{6}{7}{8}{9} {10}",
                            j, JointXReal[j], JointYReal[j], JointZReal[j], fxj, fyj, fzj, frx, fry, frz, clsj));
                        nDiag++;
                    }
                }
                // Restrained z~0 nodes (NodeFix*).
                if (NodeFixX != null && NodeX != null && NodeX.Length > 0)
                {
                    int nDiag = 0;
                    // Node arrays are 0-based, unlike the 1-based joint arrays, and are read up to
                    // the smaller of JointNumber and NodeFixX.Length.
                    int nLim = Math.Min(JointNumber, NodeFixX.Length);
                    for (int i = 0; i < nLim && nDiag < CbMaxIt; i++)
                    {
                        if (Math.Abs(NodeZ[i]) > 0.05) continue;
                        int fxj = NodeFixX[i], fyj = NodeFixY[i], fzj = NodeFixZ[i];
                        int frx = NodeFixRX[i], fry = NodeFixRY[i], frz = NodeFixRZ[i];
                        if (fxj + fyj + fzj + frx + fry + frz == 0) continue;
                        string clsn = (fxj == 1 && fyj == 1 && fzj == 1 && frx == 0 && fry == 0 && frz == 0) ? "HINGED"
                                     : (fxj == 1 && fyj == 1 && fzj == 1 && frx == 1 && fry == 1 && frz == 1) ? "FIXED6" : "OTHER";
                        sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                            "  nodeFix i={0} ({1:0.###},{2:0.###},{3:0.###}) fix={4}{5}{6}{7}{8}{9} {10}",
                            i, NodeX[i], NodeY[i], NodeZ[i], fxj, fyj, fzj, frx, fry, frz, clsn));
                        nDiag++;
                    }
                }
                DiagLog(sb.ToString());
            }
            catch (Exception ex)
            {
                // Partial output gathered before the exception is discarded; only the message is
                // logged.
                DiagLog($"RestraintProvenance[{stage}] ERROR: {ex.Message}");
            }
        }

        /// <summary>Index of the first non-positive Cholesky pivot (its value in pivotValue). Returns -1 if factorizable.</summary>
        private static int FindFirstBadPivot(double[,] a, int n, out double pivotValue)
        {
            // Factorizes a copy, so the caller's matrix is unchanged. The lower triangle of w is
            // overwritten with L, and only entries on or below the diagonal are read.
            pivotValue = 0; var w = (double[,])a.Clone();
            for (int k = 0; k < n; k++)
            {
                // The pivot is a[k,k] minus the sum of L[k,m]² over earlier columns. For
                // [[4,2],[2,1]]: pivot 0 is 4, L00 = 2, L10 = 2/2 = 1, then pivot 1 = 1 − 1² = 0,
                // so the method returns 1 with pivotValue 0.
                for (int m = 0; m < k; m++) w[k, k] -= w[k, m] * w[k, m];
                // The NaN test is needed because NaN <= 0 is false, so a NaN pivot would otherwise
                // pass.
                if (w[k, k] <= 0 || double.IsNaN(w[k, k])) { pivotValue = w[k, k]; return k; }
                w[k, k] = Math.Sqrt(w[k, k]);
                for (int i = k + 1; i < n; i++)
                {
                    // Below-diagonal entry: subtract the products of earlier columns, then divide
                    // by the new diagonal L[k,k].
                    for (int m = 0; m < k; m++) w[i, k] -= w[i, m] * w[k, m];
                    w[i, k] /= w[k, k];
                }
            }
            // -1 means all n pivots were positive, so the leading n×n block is positive definite.
            return -1;
        }

        /// <summary>
        /// Maps degree-of-freedom indices 0–5 to labels; any other value gives "?".
        /// </summary>
        private static string DofName(int d)
        {
            switch (d) { case 0: return "UX"; case 1: return "UY"; case 2: return "UZ"; case 3: return "RX"; case 4: return "RY"; case 5: return "RZ"; default: return "?"; }
        }

        /// <summary>
        /// Changes JointXReal/YReal/ZReal in place and then the frames' axis points. The steps run
        /// in a fixed order: coordinates are matched to each other, snapped to story levels,
        /// snapped to level elevations and rounded. Only after that are the frame axes recomputed
        /// and equalized.
        /// </summary>
        public void joJoint()
        {
            // Round all equal coordinate values and
            // round all floating point coordinate values
            int digitTol = 15;
            // Compares each pair once (O(n²)). A later joint takes the earlier joint's value on
            // each axis separately, so two joints can end up sharing X but not Y.
            for (int j = 1; j <= JointNumber; j++)
            {
                for (int i = j + 1; i <= JointNumber; i++)
                {
                    double junx = JointXReal[i];
                    double juny = JointYReal[i];
                    double junz = JointZReal[i];
                    double junxx = JointXReal[j];
                    double junyy = JointYReal[j];
                    double junzz = JointZReal[j];
                    // The differences use values read before this pair's assignments.
                    // JointXReal[j] itself may already have been snapped by an earlier j, so
                    // values chain toward the lowest matching index.
                    if (Math.Abs(junx - junxx) <= TcAbsFloorN) JointXReal[i] = JointXReal[j];
                    if (Math.Abs(juny - junyy) <= TcAbsFloorN) JointYReal[i] = JointYReal[j];
                    if (Math.Abs(junz - junzz) <= TcAbsFloorN) JointZReal[i] = JointZReal[j];
                }
            }
            // Snap joints to their respective story levels.
            for (int l = 0; l <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); l++)
            {
                // Story indices run from 0 to GetStoryNumbers() inclusive. When two stories are
                // both within tolerance of a joint, the later one wins.
                double storyLevel = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(l);
                for (int j = 1; j <= JointNumber; j++)
                {
                    double junz = JointZReal[j];
                    if (Math.Abs(storyLevel - junz) <= TcAbsFloorN)
                    {
                        JointZReal[j] = storyLevel;
                    }
                }
            }
            // Applied after the story pass, so a global level within tolerance overrides a story
            // snap. LevelLevel is read from index 0 to LevelNumbers inclusive.
            for (int l = 0; l <= Myglobals.LevelNumbers; l++)
            {
                double levelL = Myglobals.LevelLevel[l];
                for (int j = 1; j <= JointNumber; j++)
                {
                    double junz = JointZReal[j];
                    if (Math.Abs(levelL - junz) <= TcAbsFloorN) JointZReal[j] = levelL;
                }
            }
            // Round All values
            for (int l = 1; l <= JointNumber; l++)
            {
                // Rounding to 15 digits only trims the last bits of double noise; values differing
                // by more than that are untouched.
                JointXReal[l] = Math.Round(JointXReal[l], digitTol);
                JointYReal[l] = Math.Round(JointYReal[l], digitTol);
                JointZReal[l] = Math.Round(JointZReal[l], digitTol);
            }
            // Axes are recomputed from the final coordinates, because the equalization below reads
            // AxisX1/AxisX2 and the other axis points.
            for (int j = 1; j <= FrameNumber; j++)
            {
                CalculateFrameLocalAxis(j);
            }
            // Set equal all values of the frame that has the same vector of axis 1 and 2
            double[] vxi = new double[4];
            double[] vyi = new double[4];
            double[] vzi = new double[4];
            double vxj = 0;
            double vyj = 0;
            double vzj = 0;
            for (int fi = 1; fi <= FrameNumber; fi++)
            {
                for (int l = 1; l <= 3; l++)
                {
                    // Component l of each axis direction vector is its end point minus its start
                    // point.
                    vxi[l] = FrameElement[fi].AxisX2[l] - FrameElement[fi].AxisX1[l];
                    vyi[l] = FrameElement[fi].AxisY2[l] - FrameElement[fi].AxisY1[l];
                    vzi[l] = FrameElement[fi].AxisZ2[l] - FrameElement[fi].AxisZ1[l];
                }
                for (int fj = fi + 1; fj <= FrameNumber; fj++)
                {
                    for (int l = 1; l <= 3; l++)
                    {
                        vxj = FrameElement[fj].AxisX2[l] - FrameElement[fj].AxisX1[l];
                        vyj = FrameElement[fj].AxisY2[l] - FrameElement[fj].AxisY1[l];
                        vzj = FrameElement[fj].AxisZ2[l] - FrameElement[fj].AxisZ1[l];
                        // Each component l is matched on its own after rounding to 4 decimals;
                        // 0.70710 and 0.70712 both become 0.7071. When X, Y and Z all match for l,
                        // frame fj takes frame fi's start and end values for that component.
                        if ((Math.Round(vxi[l], 4) == Math.Round(vxj, 4)) & (Math.Round(vyi[l], 4) == Math.Round(vyj, 4)) & (Math.Round(vzi[l], 4) == Math.Round(vzj, 4)))
                        {
                            FrameElement[fj].AxisX1[l] = FrameElement[fi].AxisX1[l];
                            FrameElement[fj].AxisY1[l] = FrameElement[fi].AxisY1[l];
                            FrameElement[fj].AxisZ1[l] = FrameElement[fi].AxisZ1[l];
                            FrameElement[fj].AxisX2[l] = FrameElement[fi].AxisX2[l];
                            FrameElement[fj].AxisY2[l] = FrameElement[fi].AxisY2[l];
                            FrameElement[fj].AxisZ2[l] = FrameElement[fi].AxisZ2[l];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives every bridge joint a distinct order number from 1 to jointCount. Numbering is
        /// breadth-first from one root, chosen among the joints with the smallest non-zero
        /// neighbour count, so neighbouring joints get nearby numbers.
        /// </summary>
        public static void ReOrderingJoints()
        {
            // Schedule from authoritative analysis bridge graph.
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.EnsureAnalysisReady();
            int jointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
            int[] JointN = new int[jointCount + 1];
            // Each row lists a joint's neighbours in columns 1 to JointN[i]; column 0 is not read.
            int[,] Joint = new int[jointCount + 1, PreCheckMaxCases];
            // Fills JointN with neighbour counts and Joint with neighbour indices.
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.BuildJointFrameAdjacency(jointCount, JointN, Joint);

            // Every order is reset to 0 because the final loop treats 0 as "not yet numbered".
            int[] jointKeys = new int[jointCount];
            for (int i = 1; i <= jointCount; i++)
            {
                jointKeys[i - 1] = i;
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetJointOrder(i, 0);
            }
            // OrderBy is a stable sort, so joints with equal neighbour counts keep ascending index
            // order.
            List<int> rootCandidates = jointKeys.OrderBy(x => JointN[x]).ToList();
            // nmin stays 0 when every joint has no connections; minLevelJoints is then empty and
            // the joints are numbered in index order.
            int nmin = 0;
            // Finds the smallest non-zero count. Counts [0,0,2,2,3] give nmin = 2.
            for (int i = 0; i < rootCandidates.Count; i++)
            {
                nmin = JointN[rootCandidates[i]];
                if (nmin != 0) break;
            }
            List<int> minLevelJoints = new List<int>();
            // Isolated joints are skipped and collection stops at the first larger count, so in
            // that example only the two joints with count 2 become candidate roots.
            for (int i = 0; i < rootCandidates.Count; i++)
            {
                int candidate = rootCandidates[i];
                if (JointN[candidate] == 0) continue;
                if (JointN[candidate] == nmin)
                    minLevelJoints.Add(candidate);
                else
                    break;
            }
            // With no connected joint at all, each joint's order is its own index.
            if (minLevelJoints.Count == 0)
            {
                for (int i = 1; i <= jointCount; i++)
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetJointOrder(i, i);
                return;
            }
            List<double> k_list = new List<double>();
            // For each candidate root, a breadth-first search records the number of levels and the
            // widest level. Levels of sizes 1,2,3,2 give maxWidth 3 and nLevel 4, so a ratio of
            // 0.75.
            for (int i = 0; i < minLevelJoints.Count; i++)
            {
                int j = minLevelJoints[i];
                int nLevel = 1;
                int maxWidth = 1;
                // A fresh discovered array per root keeps one candidate's search from hiding
                // joints from the next.
                int[] discovered = new int[jointCount + 1];
                discovered[j] = 1;
                List<int> currentLevel = new List<int>();
                for (int kk = 1; kk <= JointN[j]; kk++)
                {
                    int nb = Joint[j, kk];
                    if (discovered[nb] == 0)
                    {
                        currentLevel.Add(nb);
                        discovered[nb] = 1;
                    }
                }
                while (true)
                {
                    // The root is level 1, and each non-empty frontier adds one level.
                    if (currentLevel.Count > 0)
                    {
                        if (currentLevel.Count > maxWidth) maxWidth = currentLevel.Count;
                        nLevel++;
                    }
                    List<int> nextLevel = new List<int>();
                    for (int ks = 0; ks < currentLevel.Count; ks++)
                    {
                        int k = currentLevel[ks];
                        for (int kk = 1; kk <= JointN[k]; kk++)
                        {
                            int nb = Joint[k, kk];
                            if (discovered[nb] == 0)
                            {
                                nextLevel.Add(nb);
                                discovered[nb] = 1;
                            }
                        }
                    }
                    // The search ends when a level finds no new joints; unreachable joints do not
                    // affect the ratio.
                    if (nextLevel.Count == 0) break;
                    currentLevel = nextLevel;
                }
                k_list.Add((double)maxWidth / nLevel);
            }
            int[] order = new int[minLevelJoints.Count];
            for (int i = 0; i < minLevelJoints.Count; i++) order[i] = i;
            // Candidates are sorted by ratio, smallest first; ties keep the lower candidate
            // position.
            List<int> sortedOrder = order.OrderBy(x => k_list[x]).ToList();

            // Breadth-first numbering from the chosen root
            int j_min = sortedOrder.Count > 0 ? minLevelJoints[sortedOrder[0]] : 1;
            int order_val = 0;
            // ordered marks joints when they are queued, not when they are numbered. This keeps a
            // joint reached from two neighbours from being queued twice.
            int[] ordered = new int[jointCount + 1];

            order_val++;
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetJointOrder(j_min, order_val);
            ordered[j_min] = 1;
            List<int> localQueue = new List<int>();
            for (int k = 1; k <= JointN[j_min]; k++)
            {
                int nb = Joint[j_min, k];
                if (ordered[nb] == 0)
                {
                    localQueue.Add(nb);
                    ordered[nb] = 1;
                }
            }
            // Each level is numbered in queue order, and neighbours are queued in their adjacency
            // column order.
            while (true)
            {
                List<int> nextQueue = new List<int>();
                for (int ks = 0; ks < localQueue.Count; ks++)
                {
                    int j = localQueue[ks];
                    order_val++;
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetJointOrder(j, order_val);
                    for (int k = 1; k <= JointN[j]; k++)
                    {
                        int nb = Joint[j, k];
                        if (ordered[nb] == 0)
                        {
                            nextQueue.Add(nb);
                            ordered[nb] = 1;
                        }
                    }
                }
                if (nextQueue.Count == 0) break;
                localQueue = nextQueue;
            }
            // Joints not reached from the root, such as isolated joints or other connected groups,
            // are numbered after it in index order. This completes the sequence 1 to jointCount.
            for (int i = 1; i <= jointCount; i++)
            {
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetOrder(i) == 0)
                {
                    order_val++;
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetJointOrder(i, order_val);
                }
            }
        }
    }
}
