/*
 * Builds 3×3 rotation congruence matrices G from a shell element's local axes and applies them to
 * the rotation slots (3–5 of each 6-DOF joint block) of frame and shell stiffness matrices, force
 * vectors and displacement vectors. Each G is sx·ex·exᵀ + sy·ey·eyᵀ + sz·ez·ezᵀ, so the sign
 * chosen for each axis decides which local rotation flips. Solver matrices are looked up by
 * analysis joint id in a static cache, which must be filled through RegisterSolverPackAtJoint
 * before the joint-id overloads run. When an entry is missing, those overloads leave that rotation
 * block unchanged. Display helpers instead rebuild axes from the shell mesh on every call: they
 * find the plate element at a joint and decide Rx/Ry display sign flips from its normal and from
 * any frame running along it.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// ETABS congruence: F_phys = G^T · F_pack_csi (packed = CSI-local 123; 123 ≅ Ux/Uy/Uz when verticalAxis ≅ Global Z).
    /// Per-term sign gate: KirchhoffThin removes the flip; Mindlin keeps it.
    ///
    /// G for solver assembly is registered by analysis joint id. Display ShellCsi12 uses ETABS local
    /// (G^T·F_phys) — do not fold that into the solver congruence.
    /// </summary>
    public static partial class ShellFrameRotationPack
    {
        /// <summary>Solver congruence G with plate pack signs chosen by kirchhoffThin.</summary>
        public static double[,] BuildPackCongruence(
            double[] ex, double[] ey, double[] ez,
            bool kirchhoffThin)
        {
            // The Rx and Ry signs come from ShellLocalStiffness, so this G follows the same plate
            // sign convention as the stiffness for the chosen theory; the normal term always stays
            // +1.
            int sPhX = ShellLocalStiffness.PlatePackSignRx(kirchhoffThin);
            int sPhY = ShellLocalStiffness.PlatePackSignRy(kirchhoffThin);
            const int sPhZ = +1;
            return BuildCongruence(ex, ey, ez, sPhX, sPhY, sPhZ);
        }

        /// <summary>
        /// Solver congruence G for ACM/shell K. X/Y/Z local convention is already merged into element K
        /// (no ex-row sign flip per joint).
        /// </summary>
        public static double[,] BuildSolverPackCongruence(double[] ex, double[] ey, double[] ez)
        {
            // Passes flipAcmLocal1 = false, so all three signs are +1 and the result equals
            // BuildEtabsDisplayCongruence for the same axes.
            return BuildSolverPackCongruence(ex, ey, ez, false);
        }

        /// <summary>Same as one-arg overload; analysisJoint1Based is ignored.</summary>
        public static double[,] BuildSolverPackCongruence(
            double[] ex, double[] ey, double[] ez, int analysisJoint1Based)
        {
            // The joint id is never read; the call forwards to the bool overload with false.
            return BuildSolverPackCongruence(ex, ey, ez, false);
        }

        /// <summary>
        /// ACM local (plane X–Y + OOP). flipAcmLocal1 negates the ex term.
        /// </summary>
        public static double[,] BuildSolverPackCongruence(
            double[] ex, double[] ey, double[] ez, bool flipAcmLocal1)
        {
            const int sPhY = +1;
            // Example: ex=(0,1,0), ey=(0,0,1), ez=(1,0,0) with flipAcmLocal1 true gives G =
            // −ex·exᵀ + ey·eyᵀ + ez·ezᵀ = diag(1,−1,1), which flips only the global Y rotation.
            int sPhX = flipAcmLocal1 ? -1 : +1;
            const int sPhZ = +1;
            return BuildCongruence(ex, ey, ez, sPhX, sPhY, sPhZ);
        }

        /// <summary>Display ShellCsi12 only.</summary>
        public static double[,] BuildEtabsDisplayCongruence(double[] ex, double[] ey, double[] ez)
        {
            // With orthonormal axes and all signs +1, ex·exᵀ + ey·eyᵀ + ez·ezᵀ sums to the
            // identity, so this G leaves rotations unchanged.
            return BuildCongruence(ex, ey, ez, +1, +1, +1);
        }

        /// <summary>
        /// G is symmetric by construction (g[a,b] equals g[b,a]), so Gᵀ·v and G·v give the same
        /// result. With orthonormal axes and ±1 signs, G·G is the identity, so applying G twice
        /// restores the input. Only indices 0–2 of each axis array are read.
        /// </summary>
        private static double[,] BuildCongruence(
            double[] ex, double[] ey, double[] ez,
            int sx, int sy, int sz)
        {
            var g = new double[3, 3];
            for (int a = 0; a < 3; a++)
            {
                for (int b = 0; b < 3; b++)
                {
                    g[a, b] = ex[a] * sx * ex[b]
                            + ey[a] * sy * ey[b]
                            + ez[a] * sz * ez[b];
                }
            }
            return g;
        }

        /// <summary>K_pack = Gd^T · K_phys · Gd (12 frame DOF, rotation blocks only).</summary>
        public static void CongruenceFrameKg12(double[,] kg, double[,] gI, double[,] gJ)
        {
            // A null kg does nothing. A null G for one end leaves that end's rotation rows and
            // columns as they are.
            if (kg == null) return;
            if (gI != null) CongruenceRotBlock(kg, 0, gI, 12);
            if (gJ != null) CongruenceRotBlock(kg, 6, gJ, 12);
        }

        /// <summary>Plate 24 DOF, independent G per shell joint.</summary>
        public static void CongruenceShellKg24(
            double[,] kg, double[,] g0, double[,] g1, double[,] g2, double[,] g3)
        {
            if (kg == null) return;
            // The four corners have 6 DOF each, at offsets 0, 6, 12 and 18, and each corner gets
            // its own G.
            if (g0 != null) CongruenceRotBlock(kg, 0, g0, 24);
            if (g1 != null) CongruenceRotBlock(kg, 6, g1, 24);
            if (g2 != null) CongruenceRotBlock(kg, 12, g2, 24);
            if (g3 != null) CongruenceRotBlock(kg, 18, g3, 24);
        }

        /// <summary>F_pack = G^T · F_phys (frame, rotation DOF only).</summary>
        public static void PhysForceToPacked12(double[] f12, double[,] gI, double[,] gJ)
        {
            // Arrays shorter than 12 are returned untouched rather than indexed out of range.
            if (f12 == null || f12.Length < 12) return;
            // Because G is symmetric, multiplying by G here gives the same result as the Gᵀ
            // product named in the summary.
            if (gI != null) ApplyGToRot(f12, 0, gI);
            if (gJ != null) ApplyGToRot(f12, 6, gJ);
        }

        /// <summary>
        /// Same congruence application as <see cref="PhysForceToPacked12"/>.
        /// </summary>
        public static void PackedForceToPhys12(double[] f12, double[,] gI, double[,] gJ)
        {
            // Reuses the forward transform. G is symmetric and, for orthonormal axes with ±1
            // signs, its own inverse, so the same product maps packed values back to physical
            // ones.
            PhysForceToPacked12(f12, gI, gJ);
        }

        /// <summary>
        /// Transforms slots 3–5 of a single-joint 6-vector in place and leaves the translations in
        /// 0–2 alone. Null or short input, or a null G, returns without change.
        /// </summary>
        public static void PhysMomentToPacked6(double[] f6, double[,] g)
        {
            if (f6 == null || f6.Length < 6 || g == null) return;
            ApplyGToRot(f6, 0, g);
        }

        /// <summary>Solver x([3..5]) — no display sign flip.</summary>
        public static void PackedDispToPhys12(double[] u12, double[,] gI, double[,] gJ)
        {
            // Applies the same product as the force transform, to the rotations at slots 3–5 and
            // 9–11.
            if (u12 == null || u12.Length < 12) return;
            if (gI != null) ApplyGToRot(u12, 0, gI);
            if (gJ != null) ApplyGToRot(u12, 6, gJ);
        }

        /// <summary>
        /// Solver Rx sign only (ACM methods 22/31). Method 43 does not use ETABS DOF remap on Rx.
        /// </summary>
        public static void UnpackRxOnly(double[] u12, int endOffset, int platePackSignRx)
        {
            // Precondition: u12 must reach index endOffset+3. Only that single Rx entry is
            // multiplied by the given sign.
            if (u12 == null || u12.Length < endOffset + 4) return;
            u12[endOffset + 3] *= platePackSignRx;
        }

        /// <summary>
        /// Computes K' = Gdᵀ·K·Gd in place, where Gd is the identity except for the 3×3 G at rows
        /// and columns start..start+2. Only the first n rows and columns are touched, so kg must be
        /// at least n×n.
        /// </summary>
        private static void CongruenceRotBlock(double[,] kg, int endOffset, double[,] g, int n)
        {
            int start = endOffset + 3;
            // K_kr = K_kr · G
            var kr = new double[n, 3];
            // Column step comes first: in every row, the three rotation columns are replaced by
            // their product with G. The results are buffered in kr so each sum still reads the
            // original columns.
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    double sum = 0.0;
                    for (int m = 0; m < 3; m++)
                        sum += kg[i, start + m] * g[m, j];
                    kr[i, j] = sum;
                }
            }
            // The write-back must happen before the row step, because the row product below then
            // reads the already column-transformed rotation block and yields Gᵀ·K_rr·G there.
            for (int i = 0; i < n; i++)
                for (int m = 0; m < 3; m++)
                    kg[i, start + m] = kr[i, m];

            // K_rr = G^T · K_rr
            var rr = new double[3, n];
            // Row step: the three rotation rows become Gᵀ times those rows across all n columns.
            // The results are buffered in rr so no row is overwritten while it is still being
            // read.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    double sum = 0.0;
                    for (int m = 0; m < 3; m++)
                        sum += g[m, i] * kg[start + m, j];
                    rr[i, j] = sum;
                }
            }
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < n; j++)
                    kg[start + i, j] = rr[i, j];
        }

        /// <summary>v_phys = G · v_pack on 3 rotation DOF at endOffset+3.</summary>
        private static void ApplyGToRot(double[] v, int endOffset, double[,] g)
        {
            int o = endOffset + 3;
            // The three old values are copied first because every new component needs all three of
            // them.
            double a0 = v[o], a1 = v[o + 1], a2 = v[o + 2];
            v[o] = g[0, 0] * a0 + g[0, 1] * a1 + g[0, 2] * a2;
            v[o + 1] = g[1, 0] * a0 + g[1, 1] * a1 + g[1, 2] * a2;
            v[o + 2] = g[2, 0] * a0 + g[2, 1] * a1 + g[2, 2] * a2;
        }

        /// <summary>
        /// Static map from 1-based analysis joint id to that joint's solver G. It is null until the
        /// first registration and is shared by every joint-id overload.
        /// </summary>
        private static Dictionary<int, double[,]> SolverPackByAnalysisJoint;

        /// <summary>
        /// Drops the whole map, so later lookups fail until joints are registered again.
        /// </summary>
        public static void ClearSolverPackCache() =>
            SolverPackByAnalysisJoint = null;

        public static void RegisterSolverPackAtJoint(int analysisJoint1Based, double[,] g3)
        {
            // Ids below 1 and null matrices are ignored.
            if (analysisJoint1Based < 1 || g3 == null) return;
            if (SolverPackByAnalysisJoint == null)
                SolverPackByAnalysisJoint = new Dictionary<int, double[,]>();
            // The first registration wins: a second G for the same joint is ignored rather than
            // replacing the first.
            if (!SolverPackByAnalysisJoint.ContainsKey(analysisJoint1Based))
                SolverPackByAnalysisJoint[analysisJoint1Based] = g3;
        }

        public static bool TryGetCachedSolverPack(int analysisJoint1Based, out double[,] g3)
        {
            g3 = null;
            if (analysisJoint1Based < 1 || SolverPackByAnalysisJoint == null) return false;
            // Returns false for an unknown id or an empty map; a stored null entry also gives
            // false.
            return SolverPackByAnalysisJoint.TryGetValue(analysisJoint1Based, out g3) && g3 != null;
        }

        /// <summary>Solver congruence G — cache only. Use <see cref="EnsureSolverPackRegistered"/> before K assembly.</summary>
        public static bool TryGetPackCongruence(int analysisJoint1Based, out double[,] g3) =>
            TryGetCachedSolverPack(analysisJoint1Based, out g3);

        /// <summary>
        /// Nothing is cached here: fresh axes are built from the mesh on every call, with all signs
        /// +1.
        /// </summary>
        public static bool TryGetEtabsDisplayCongruence(int analysisJoint1Based, out double[,] g3)
        {
            g3 = null;
            if (analysisJoint1Based < 1) return false;
            if (!TryFindPlateShellAxes(analysisJoint1Based, out var ex, out var ey, out var ez, out _))
                return false;
            g3 = BuildEtabsDisplayCongruence(ex, ey, ez);
            return true;
        }

        /// <summary>
        /// Takes a mesh joint id rather than an analysis joint id, and uses the first qualifying
        /// element that lists that id as a corner.
        /// </summary>
        public static bool TryGetEtabsDisplayCongruenceMesh(int meshJoint1Based, out double[,] g3)
        {
            g3 = null;
            if (meshJoint1Based < 1) return false;
            if (!TryFindPlateShellAxesMesh(meshJoint1Based, out var ex, out var ey, out var ez))
                return false;
            g3 = BuildEtabsDisplayCongruence(ex, ey, ez);
            return true;
        }

        /// <summary>
        /// Only reports whether a G is already cached for the joint; it neither builds nor
        /// registers anything.
        /// </summary>
        public static bool EnsureSolverPackRegistered(int analysisJoint1Based) =>
            TryGetCachedSolverPack(analysisJoint1Based, out _);

        public static void PackedNodalDispToPhys6(double[] u6, int analysisJoint1Based)
        {
            if (u6 == null || u6.Length < 6 || analysisJoint1Based < 1) return;
            // Without a cached G, the displacement is left as given.
            if (!TryGetPackCongruence(analysisJoint1Based, out var g) || g == null) return;
            PhysMomentToPacked6(u6, g);
        }

        public static void CongruenceFrameKg12(double[,] kg, int analysisJointI, int analysisJointJ)
        {
            // The results of the Ensure calls are discarded. An unregistered joint yields a null
            // G, and the matrix overload then skips that end's block.
            EnsureSolverPackRegistered(analysisJointI);
            EnsureSolverPackRegistered(analysisJointJ);
            TryGetPackCongruence(analysisJointI, out var gI);
            TryGetPackCongruence(analysisJointJ, out var gJ);
            CongruenceFrameKg12(kg, gI, gJ);
        }

        public static void PhysForceToPacked12(double[] f12, int analysisJointI, int analysisJointJ)
        {
            EnsureSolverPackRegistered(analysisJointI);
            EnsureSolverPackRegistered(analysisJointJ);
            TryGetPackCongruence(analysisJointI, out var gI);
            TryGetPackCongruence(analysisJointJ, out var gJ);
            PhysForceToPacked12(f12, gI, gJ);
        }

        /// <summary>
        /// Uses the same transform in both directions, for the reason given at the matrix-based
        /// PackedForceToPhys12.
        /// </summary>
        public static void PackedForceToPhys12(double[] f12, int analysisJointI, int analysisJointJ) =>
            PhysForceToPacked12(f12, analysisJointI, analysisJointJ);

        /// <summary>
        /// Unlike the matrix overload, this one applies no G: it only passes each end's Rx through
        /// ShellDispConvention.DisplayRx.
        /// </summary>
        public static void PackedDispToPhys12(double[] u12, int analysisJointI, int analysisJointJ)
        {
            if (u12 == null || u12.Length < 12) return;
            ApplyDisplayRxUnpackEnd(u12, 0, analysisJointI);
            ApplyDisplayRxUnpackEnd(u12, 6, analysisJointJ);
        }

        private static void ApplyDisplayRxUnpackEnd(double[] u12, int endOffset, int analysisJoint1Based)
        {
            if (analysisJoint1Based < 1) return;
            double rx = u12[endOffset + 3];
            double rxd = ShellDispConvention.DisplayRx(analysisJoint1Based, rx);
            // Skips the write when the display value equals the solver value.
            if (rxd == rx) return;
            u12[endOffset + 3] = rxd;
        }

        /// <summary>True when mesh element has at least four points or four assigned corner joints.</summary>
        private static bool MeshElemHasFourNodes(int el)
        {
            // Element ids are 1-based up to ShellMesh.Number. A PointNumbers value of 4 or more is
            // enough; otherwise all four corner joint slots must be positive.
            if (el < 1 || el > ShellMesh.Number) return false;
            if (ShellMesh.PointNumbers[el] >= 4) return true;
            return ShellMesh.JointNo[el, 1] > 0
                && ShellMesh.JointNo[el, 2] > 0
                && ShellMesh.JointNo[el, 3] > 0
                && ShellMesh.JointNo[el, 4] > 0;
        }

        /// <summary>ETABS local axes for the tributary shell/plate at this analysis joint.</summary>
        private static bool TryFindPlateShellAxes(
            int analysisJoint,
            out double[] ex, out double[] ey, out double[] ez,
            out bool thin)
        {
            // thin defaults to true, so it stays true when no element is found.
            ex = ey = ez = null;
            thin = true;
            // With an empty shell mesh or joint mesh there is nothing to search.
            if (ShellMesh.Number < 1 || JointMesh.Number < 1) return false;

            // An element with a corner mapped to this analysis joint through InGlobal is preferred
            // over any distance search.
            if (TryFindPlateShellAxesByInGlobal(analysisJoint, out ex, out ey, out ez, out thin))
                return true;

            if (!TryAnalysisJointXyz(analysisJoint, out double x, out double y, out double z))
                return false;

            int best = 0;
            // Fallback search radius: only corners within 0.15 of the joint in model coordinates
            // count, compared as a squared distance of 0.0225.
            double bestD2 = 0.15 * 0.15;
            for (int el = 1; el <= ShellMesh.Number; el++)
            {
                // This filter is shared with the other searches. Only four-node elements pass. An
                // element tied to a shell object must be Plate, Shell or ShellPlane, takes its
                // type from the wall section when one is found, and is dropped if that type is
                // Membrane. Elements with no shell object pass as Shell.
                if (!MeshElemHasFourNodes(el)) continue;
                int inShell = ShellMesh.InShell[el];
                int t = (int)ShellType.Shell;
                if (inShell > 0)
                {
                    int wallType = StructuralModelAnalysisBridge.GetShellType(inShell);
                    if (wallType == (int)ShellType.Plate || wallType == (int)ShellType.Shell || wallType == (int)ShellType.ShellPlane) { }
                    else continue;
                    int secShell = StructuralModelAnalysisBridge.GetShellSection(inShell);
                    if (WallStoreAccess.TryGetWall(secShell, out var w) && w != null)
                        t = w.MType;
                    else if (wallType == (int)ShellType.Shell)
                        t = (int)ShellType.Shell;
                    if (t == (int)ShellType.Membrane) continue;
                }

                for (int m = 1; m <= 4; m++)
                {
                    int j = ShellMesh.JointNo[el, m];
                    if (j < 1 || j > JointMesh.Number) continue;
                    double dx = JointMesh.XReal[j] - x;
                    double dy = JointMesh.YReal[j] - y;
                    double dz = JointMesh.ZReal[j] - z;
                    double d2 = dx * dx + dy * dy + dz * dz;
                    // The test uses > rather than >=, so an equally close corner found later
                    // replaces the earlier pick. Example: corners at distance 0.1 in elements 3
                    // and 7 leave element 7 chosen.
                    if (d2 > bestD2) continue;
                    bestD2 = d2;
                    best = el;
                    // thin follows the chosen element and is false only for the ShellPlane or
                    // PlaneStress types.
                    thin = t != (int)ShellType.ShellPlane && t != (int)ShellType.PlaneStress;
                }
            }

            // If no corner lies within the radius, best stays 0 and the search fails.
            if (best <= 0) return false;
            return TryAxesFromMeshElement(best, out ex, out ey, out ez);
        }

        /// <summary>Same connectivity as KVertical — prefers element with InGlobal == analysisJoint (projected üstü).</summary>
        private static bool TryFindPlateShellAxesByInGlobal(
            int analysisJoint,
            out double[] ex, out double[] ey, out double[] ez,
            out bool thin)
        {
            ex = ey = ez = null;
            thin = true;
            // Returns the first qualifying element, in index order, that has a corner mapped to
            // the joint. Elements whose axes cannot be built are skipped and the scan continues.
            for (int el = 1; el <= ShellMesh.Number; el++)
            {
                if (!MeshElemHasFourNodes(el)) continue;
                int inShell = ShellMesh.InShell[el];
                int t = (int)ShellType.Shell;
                if (inShell > 0)
                {
                    int wallType = StructuralModelAnalysisBridge.GetShellType(inShell);
                    if (wallType == (int)ShellType.Plate || wallType == (int)ShellType.Shell || wallType == (int)ShellType.ShellPlane) { }
                    else continue;
                    int secShell = StructuralModelAnalysisBridge.GetShellSection(inShell);
                    if (WallStoreAccess.TryGetWall(secShell, out var w) && w != null)
                        t = w.MType;
                    else if (wallType == (int)ShellType.Shell)
                        t = (int)ShellType.Shell;
                    if (t == (int)ShellType.Membrane) continue;
                }

                // thin is set before the corner match is checked, so each qualifying element
                // overwrites it until one matches.
                thin = t != (int)ShellType.ShellPlane && t != (int)ShellType.PlaneStress;
                bool match = false;
                for (int m = 1; m <= 4; m++)
                {
                    int j = ShellMesh.JointNo[el, m];
                    if (j < 1 || j > JointMesh.Number) continue;
                    if (JointMesh.InGlobal[j] != analysisJoint) continue;
                    match = true;
                    break;
                }

                if (!match) continue;
                if (!TryAxesFromMeshElement(el, out ex, out ey, out ez))
                    continue;
                return true;
            }

            return false;
        }

        private static bool TryAxesFromMeshElement(int el, out double[] ex, out double[] ey, out double[] ez)
        {
            ex = ey = ez = null;
            // Axes come from corners 1, 2 and 4; corner 3 is not read.
            int j1 = ShellMesh.JointNo[el, 1];
            int j2 = ShellMesh.JointNo[el, 2];
            int j4 = ShellMesh.JointNo[el, 4];
            if (j1 < 1 || j2 < 1 || j4 < 1) return false;

            if (!ShellCsiLocalAxes.TryBuild(
                    JointMesh.XReal[j1], JointMesh.YReal[j1], JointMesh.ZReal[j1],
                    JointMesh.XReal[j2], JointMesh.YReal[j2], JointMesh.ZReal[j2],
                    JointMesh.XReal[j4], JointMesh.YReal[j4], JointMesh.ZReal[j4],
                    out ex, out ey, out ez, out _))
                return false;

            return true;
        }

        private static bool TryAnalysisJointXyz(int analysisJoint, out double x, out double y, out double z)
        {
            x = y = z = 0;
            int nJ = StructuralModelAnalysisBridge.GetJointCount();
            // Bridge coordinates are used when the id is within the analysis joint range.
            // Otherwise the first mesh joint mapped to that id supplies them.
            if (analysisJoint >= 1 && analysisJoint <= nJ)
            {
                x = StructuralModelAnalysisBridge.GetX(analysisJoint);
                y = StructuralModelAnalysisBridge.GetY(analysisJoint);
                z = StructuralModelAnalysisBridge.GetZ(analysisJoint);
                return true;
            }

            for (int m = 1; m <= JointMesh.Number; m++)
            {
                if (JointMesh.InGlobal[m] != analysisJoint) continue;
                x = JointMesh.XReal[m];
                y = JointMesh.YReal[m];
                z = JointMesh.ZReal[m];
                return true;
            }

            return false;
        }

        /// <summary>Plate axes from mesh joint id (e.g. OpenSees parentMeshJointNo).</summary>
        private static bool TryFindPlateShellAxesMesh(
            int meshJoint, out double[] ex, out double[] ey, out double[] ez)
        {
            ex = ey = ez = null;
            if (ShellMesh.Number < 1 || meshJoint < 1) return false;

            // Scans elements in index order and returns the first qualifying one that lists the
            // mesh joint as a corner, using the same type filter as the analysis-joint search.
            for (int el = 1; el <= ShellMesh.Number; el++)
            {
                if (!MeshElemHasFourNodes(el)) continue;
                int inShell = ShellMesh.InShell[el];
                if (inShell > 0)
                {
                    int wallType = StructuralModelAnalysisBridge.GetShellType(inShell);
                    if (wallType == (int)ShellType.Plate || wallType == (int)ShellType.Shell || wallType == (int)ShellType.ShellPlane) { }
                    else continue;
                    int t = (int)ShellType.Shell;
                    int secShell = StructuralModelAnalysisBridge.GetShellSection(inShell);
                    if (WallStoreAccess.TryGetWall(secShell, out var w) && w != null)
                        t = w.MType;
                    else if (wallType == (int)ShellType.Shell)
                        t = (int)ShellType.Shell;
                    if (t == (int)ShellType.Membrane) continue;
                }

                bool match = false;
                for (int m = 1; m <= 4; m++)
                {
                    if (ShellMesh.JointNo[el, m] == meshJoint) { match = true; break; }
                }

                if (!match) continue;
                if (!TryAxesFromMeshElement(el, out ex, out ey, out ez))
                    continue;
                return true;
            }

            return false;
        }

        private static double[] Norm(double x, double y, double z)
        {
            double L = Math.Sqrt(x * x + y * y + z * z);
            // Vectors shorter than 1e-14 return null, so a zero input yields null instead of a
            // division by zero.
            if (L < 1e-14) return null;
            return new[] { x / L, y / L, z / L };
        }

        private static double[] Cross(double[] a, double[] b)
        {
            double cx = a[1] * b[2] - a[2] * b[1];
            double cy = a[2] * b[0] - a[0] * b[2];
            double cz = a[0] * b[1] - a[1] * b[0];
            // Returns the normalized cross product; parallel inputs give a zero vector and
            // therefore null.
            return Norm(cx, cy, cz);
        }

        /// <summary>
        /// ETABS-style Rx sign for shell/area displays only: flip Rx when the plate OOP axis lies in the global YZ
        /// plane (wall in YZ — OOP ⟂ X), e.g. ex=Y — Rx = −αx for Shell3/Shell/layered but not PlaneStress or Membrane.
        /// </summary>
        public static bool ShouldFlipEtabsDisplayRx(int analysisJoint1Based)
        {
            // Flips only when the normal's X component exceeds its Y component in magnitude and a
            // frame at the joint runs roughly along that normal. Example: a wall with ez=(1,0,0)
            // and a beam along X passes. A floor with ez=(0,0,1) fails, since 0 is not above
            // 0+1e-14.
            if (analysisJoint1Based < 1) return false;
            if (!TryFindPlateShellAxes(analysisJoint1Based,
                    out _, out _, out var ez, out var thin))
                return false;

            // The Z component is not compared here, so ez=(0.3,0.1,0.95) still passes this gate.
            if (!(Math.Abs(ez[0]) > Math.Abs(ez[1]) + 1e-14)) return false;
            return JointHasOopFrame(analysisJoint1Based, ez);
        }

        /// <summary>Same Rx rule as ETABS GetJointDisplacement for mesh shell joint.</summary>
        public static bool ShouldFlipEtabsDisplayRxMesh(int meshJoint1Based)
        {
            if (meshJoint1Based < 1) return false;
            if (!TryFindPlateShellAxesMesh(meshJoint1Based, out var ex, out var ey, out var ez))
                return false;

            if (!(Math.Abs(ez[0]) > Math.Abs(ez[1]) + 1e-14)) return false;
            // The mapped analysis joint is tried first. If it does not qualify, any analysis joint
            // within 0.15 of the mesh joint's coordinates that has an along-normal frame causes a
            // flip.
            int ij = 0;
            if (meshJoint1Based <= JointMesh.Number)
                ij = JointMesh.InGlobal[meshJoint1Based];
            if (ij >= 1 && JointHasOopFrame(ij, ez)) return true;

            if (!TryMeshJointXyz(meshJoint1Based, out double mx, out double my, out double mz))
                return false;
            int nJ = StructuralModelAnalysisBridge.GetJointCount();
            for (int aj = 1; aj <= nJ; aj++)
            {
                double dx = StructuralModelAnalysisBridge.GetX(aj) - mx;
                double dy = StructuralModelAnalysisBridge.GetY(aj) - my;
                double dz = StructuralModelAnalysisBridge.GetZ(aj) - mz;
                if (dx * dx + dy * dy + dz * dz > 0.15 * 0.15) continue;
                if (JointHasOopFrame(aj, ez)) return true;
            }
            return false;
        }

        public static bool TryBeamWallOopFactor(int analysisJoint1Based, out double alongN, out bool yzWall)
        {
            // alongN becomes the largest |cos| between the plate normal and any frame touching the
            // joint. yzWall is set from the normal before the coordinate lookup and keeps that
            // value even when the method then returns false.
            alongN = 0;
            yzWall = false;
            if (analysisJoint1Based < 1) return false;
            if (!TryFindPlateShellAxes(analysisJoint1Based,
                    out _, out _, out var ez, out _))
                return false;

            yzWall = Math.Abs(ez[0]) > Math.Abs(ez[1]) + 1e-14;
            if (!TryAnalysisJointXyz(analysisJoint1Based, out double px, out double py, out double pz))
                return false;

            int nF = StructuralModelAnalysisBridge.GetFrameCount();
            double bestWeight = 0;
            bool found = false;

            for (int f = 1; f <= nF; f++)
            {
                int i = StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                int j = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                if (i < 1 || j < 1) continue;

                // A frame touches the joint if either end has this id or lies within 0.15 of the
                // joint.
                bool at = i == analysisJoint1Based || j == analysisJoint1Based;
                if (!at)
                {
                    double xi = StructuralModelAnalysisBridge.GetX(i);
                    double yi = StructuralModelAnalysisBridge.GetY(i);
                    double zi = StructuralModelAnalysisBridge.GetZ(i);
                    double xj = StructuralModelAnalysisBridge.GetX(j);
                    double yj = StructuralModelAnalysisBridge.GetY(j);
                    double zj = StructuralModelAnalysisBridge.GetZ(j);
                    double di2 = (xi - px) * (xi - px) + (yi - py) * (yi - py) + (zi - pz) * (zi - pz);
                    double dj2 = (xj - px) * (xj - px) + (yj - py) * (yj - py) + (zj - pz) * (zj - pz);
                    at = di2 <= 0.15 * 0.15 || dj2 <= 0.15 * 0.15;
                }
                if (!at) continue;

                double x1 = StructuralModelAnalysisBridge.GetX(i);
                double y1 = StructuralModelAnalysisBridge.GetY(i);
                double z1 = StructuralModelAnalysisBridge.GetZ(i);
                double x2 = StructuralModelAnalysisBridge.GetX(j);
                double y2 = StructuralModelAnalysisBridge.GetY(j);
                double z2 = StructuralModelAnalysisBridge.GetZ(j);
                double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
                double L = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                // Zero-length frames are skipped to avoid dividing by zero.
                if (L < 1e-9) continue;
                dx /= L; dy /= L; dz /= L;

                // The weight is |cos θ| between the frame axis and the plate normal: 1 for a frame
                // along the normal, 0 for one lying in the plate.
                double weight = Math.Abs(dx * ez[0] + dy * ez[1] + dz * ez[2]);
                // The first touching frame is accepted even with weight 0, so found can be true
                // while alongN is 0.
                if (!found || weight > bestWeight)
                {
                    bestWeight = weight;
                    found = true;
                }
            }

            if (!found) return false;
            alongN = bestWeight;
            return true;
        }

        /// <summary>Plane shell Mindlin OOP: ETABS rows 1/2 on Ry/Rz are swapped vs shell G (K rows unchanged).</summary>
        public static bool ShouldFlipEtabsDisplayRy(int analysisJoint1Based)
        {
            if (analysisJoint1Based < 1) return false;
            if (!TryFindPlateShellAxes(analysisJoint1Based,
                    out _, out _, out var ez, out var thin))
                return false;

            // Flips when the normal leans more towards global Y than X, e.g. ez=(0,1,0). Unlike
            // the Rx rule, no frame check is made.
            if (!(Math.Abs(ez[1]) > Math.Abs(ez[0]) + 1e-14)) return false;

            return true;
        }

        public static bool ShouldFlipEtabsDisplayRyMesh(int meshJoint1Based)
        {
            if (meshJoint1Based < 1) return false;
            if (!TryFindPlateShellAxesMesh(meshJoint1Based, out _, out _, out var ez))
                return false;
            // Applies the same Y-dominant normal test to the mesh-joint axes.
            return Math.Abs(ez[1]) > Math.Abs(ez[0]) + 1e-14;
        }

        private static bool TryMeshJointXyz(int meshJoint, out double x, out double y, out double z)
        {
            x = y = z = 0;
            // Mesh joints are 1-based up to JointMesh.Number.
            if (meshJoint < 1 || meshJoint > JointMesh.Number) return false;
            x = JointMesh.XReal[meshJoint];
            y = JointMesh.YReal[meshJoint];
            z = JointMesh.ZReal[meshJoint];
            return true;
        }

        /// <summary>
        /// True if any frame touching the joint (by id, or within 0.15 at either end) makes an
        /// angle under 60° with the normal, since |cos| &gt; 0.5. Example: a frame at 45° gives
        /// 0.707 and counts; one at 70° gives 0.342 and does not.
        /// </summary>
        private static bool JointHasOopFrame(int analysisJoint1Based, double[] ez)
        {
            if (ez == null || ez.Length < 3) return false;
            if (!TryAnalysisJointXyz(analysisJoint1Based, out double px, out double py, out double pz))
                return false;

            int nF = StructuralModelAnalysisBridge.GetFrameCount();
            for (int f = 1; f <= nF; f++)
            {
                int i = StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                int j = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                if (i < 1 || j < 1) continue;

                bool at = i == analysisJoint1Based || j == analysisJoint1Based;
                if (!at)
                {
                    double xi = StructuralModelAnalysisBridge.GetX(i);
                    double yi = StructuralModelAnalysisBridge.GetY(i);
                    double zi = StructuralModelAnalysisBridge.GetZ(i);
                    double xj = StructuralModelAnalysisBridge.GetX(j);
                    double yj = StructuralModelAnalysisBridge.GetY(j);
                    double zj = StructuralModelAnalysisBridge.GetZ(j);
                    double di2 = (xi - px) * (xi - px) + (yi - py) * (yi - py) + (zi - pz) * (zi - pz);
                    double dj2 = (xj - px) * (xj - px) + (yj - py) * (yj - py) + (zj - pz) * (zj - pz);
                    at = di2 <= 0.15 * 0.15 || dj2 <= 0.15 * 0.15;
                }
                if (!at) continue;

                double x1 = StructuralModelAnalysisBridge.GetX(i);
                double y1 = StructuralModelAnalysisBridge.GetY(i);
                double z1 = StructuralModelAnalysisBridge.GetZ(i);
                double x2 = StructuralModelAnalysisBridge.GetX(j);
                double y2 = StructuralModelAnalysisBridge.GetY(j);
                double z2 = StructuralModelAnalysisBridge.GetZ(j);
                double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
                double L = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (L < 1e-9) continue;
                dx /= L; dy /= L; dz /= L;
                double along = Math.Abs(dx * ez[0] + dy * ez[1] + dz * ez[2]);
                if (along > 0.5) return true;
            }

            return false;
        }
    }
}
