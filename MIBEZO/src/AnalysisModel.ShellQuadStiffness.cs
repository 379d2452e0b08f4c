/*
 * Builds the 24x24 stiffness matrices for the quad meshes of each shell, keeping a local copy per
 * mesh element and a global-axis copy per element number. For each shell a block-diagonal
 * direction-cosine matrix is first set up from the shell's axis definition, with a fallback built
 * from its corner joints. Each mesh quad then gets sanitized material values, face-wall factors
 * and property modifiers from the bridge and the wall or footing stores. These feed
 * ShellLocalStiffness.FillQuad24, and edge releases follow. The local matrix is rotated as Tᵀ·K·T
 * through the shared MultiplyMatrix, symmetrized and passed through per-joint rotation-pack
 * congruence, with packs cached across shells, before a plate-only diagonal floor and the drilling
 * penalty are applied. PSnode, ElementNo, ElementNumber, InShell and the PS* property arrays must
 * be filled before this runs.
 */
using MIBEZO.Analysis;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Globalization;
using System.IO;

namespace MIBEZO
{
    /// <summary>
    /// Structural analysis model class
    /// </summary>
    internal partial class AnalysisModel
    {
        #region Model Data Load Methods

        // Shell quad: local 24x24 stiffness, transform to global axes, joint congruence, diagonal floor and drilling penalty.
        private void ShearWallAnalysis3()
        {
            // ShellDrillSoftK is reset to zeros at the start of every assembly pass; a null array
            // is left as it is.
            if (ShellDrillSoftK != null)
                Array.Clear(ShellDrillSoftK, 0, ShellDrillSoftK.Length);

            // Both result arrays are reallocated on every call, sized by the total mesh count; any
            // matrices from a previous call are discarded.
            shellkLocal = new double[ShellMesh.Number, 24, 24];
            shellkglobal = new double[ShellMesh.Number, 24, 24];

            // T, Ttrans and TT are allocated once and reused for every shell and mesh element;
            // entries of T that are never assigned stay zero, which gives the block-diagonal form.
            double[,] T = new double[24, 24];
            double[,] Ttrans = new double[24, 24];
            double[,] TT = new double[24, 24];

            // nums is a running offset, so meshIndex counts across all shells while l counts
            // within shell k. Example: with ElementNo[0]=4 and ElementNo[1]=6, shell 1 covers
            // meshIndex 4..9 with l 0..5.
            int nums = 0;
            for (int k = 0; k < PSNumber; k++)
            {
                // InShell is read one-based, so the k-th shell in the loop is InShell[k + 1].
                int elementNo = InShell[k + 1];

                double xLenth, yLength, zLenth, xLenth2, yLength2, zLenth2;
                double normalX, normalY, normalZ, M, N, L, lsize, msize, nsize;

                // Element local axes from the shell axis definition
                xLenth = StructuralModelAnalysisBridge.GetShellAxisX2(elementNo, 1) - StructuralModelAnalysisBridge.GetShellAxisX1(elementNo, 1);
                yLength = StructuralModelAnalysisBridge.GetShellAxisY2(elementNo, 1) - StructuralModelAnalysisBridge.GetShellAxisY1(elementNo, 1);
                zLenth = StructuralModelAnalysisBridge.GetShellAxisZ2(elementNo, 1) - StructuralModelAnalysisBridge.GetShellAxisZ1(elementNo, 1);
                // lsize is the length of the first axis vector, taken from the shell's axis
                // definition 1.
                lsize = Math.Sqrt(Math.Pow(xLenth, 2) + Math.Pow(yLength, 2) + Math.Pow(zLenth, 2));

                // This second vector comes from axis definition 3 and is used only to build the
                // normal through a cross product.
                xLenth2 = StructuralModelAnalysisBridge.GetShellAxisX2(elementNo, 3) - StructuralModelAnalysisBridge.GetShellAxisX1(elementNo, 3);
                yLength2 = StructuralModelAnalysisBridge.GetShellAxisY2(elementNo, 3) - StructuralModelAnalysisBridge.GetShellAxisY1(elementNo, 3);
                zLenth2 = StructuralModelAnalysisBridge.GetShellAxisZ2(elementNo, 3) - StructuralModelAnalysisBridge.GetShellAxisZ1(elementNo, 3);

                // The normal is the cross product (second vector) × (first vector); msize is its
                // length and is zero when the two vectors are parallel or either one is null.
                normalX = yLength2 * zLenth - zLenth2 * yLength;
                normalY = -(xLenth2 * zLenth - xLenth * zLenth2);
                normalZ = xLenth2 * yLength - xLenth * yLength2;
                msize = Math.Sqrt(Math.Pow(normalX, 2) + Math.Pow(normalY, 2) + Math.Pow(normalZ, 2));

                // When either the axis length or the normal length is below CbPdTol, the axes are
                // rebuilt from the shell's corner joints instead.
                if (lsize < CbPdTol || msize < CbPdTol)
                {
                    // Only the joints at corners 1 to 4 of the shell are used here, with joint 1
                    // as the origin.
                    int joint1 = StructuralModelAnalysisBridge.GetShellJointNo(elementNo, 1);
                    int joint2 = StructuralModelAnalysisBridge.GetShellJointNo(elementNo, 2);
                    int joint3 = StructuralModelAnalysisBridge.GetShellJointNo(elementNo, 3);
                    double x0 = StructuralModelAnalysisBridge.GetX(joint1);
                    double y0 = StructuralModelAnalysisBridge.GetY(joint1);
                    double z0 = StructuralModelAnalysisBridge.GetZ(joint1);
                    int joint4 = StructuralModelAnalysisBridge.GetShellJointNo(elementNo, 4);

                    // The first axis falls back to the edge from joint 1 to joint 4; if that edge
                    // also collapses, the edge from joint 2 to joint 3 is used.
                    xLenth = StructuralModelAnalysisBridge.GetX(joint4) - x0;
                    yLength = StructuralModelAnalysisBridge.GetY(joint4) - y0;
                    zLenth = StructuralModelAnalysisBridge.GetZ(joint4) - z0;
                    lsize = Math.Sqrt(xLenth * xLenth + yLength * yLength + zLenth * zLenth);
                    if (lsize < CbPdTol)
                    {
                        xLenth = StructuralModelAnalysisBridge.GetX(joint3) - StructuralModelAnalysisBridge.GetX(joint2);
                        yLength = StructuralModelAnalysisBridge.GetY(joint3) - StructuralModelAnalysisBridge.GetY(joint2);
                        zLenth = StructuralModelAnalysisBridge.GetZ(joint3) - StructuralModelAnalysisBridge.GetZ(joint2);
                        lsize = Math.Sqrt(xLenth * xLenth + yLength * yLength + zLenth * zLenth);
                    }

                    // sideX..Z runs from joint 1 to joint 2 and diagX..Z from joint 1 to joint 4;
                    // their cross product gives a vector roughly normal to the quad face.
                    double sideX = StructuralModelAnalysisBridge.GetX(joint2) - x0;
                    double sideY = StructuralModelAnalysisBridge.GetY(joint2) - y0;
                    double sideZ = StructuralModelAnalysisBridge.GetZ(joint2) - z0;
                    double diagX = StructuralModelAnalysisBridge.GetX(joint4) - x0;
                    double diagY = StructuralModelAnalysisBridge.GetY(joint4) - y0;
                    double diagZ = StructuralModelAnalysisBridge.GetZ(joint4) - z0;

                    // This reuses xLenth2..zLenth2 to hold side × diag, so the next block's normal
                    // formula is the same one used in the primary path.
                    xLenth2 = sideY * diagZ - sideZ * diagY;
                    yLength2 = sideZ * diagX - sideX * diagZ;
                    zLenth2 = sideX * diagY - sideY * diagX;

                    // The same cross-product formula as the primary path is applied to the
                    // joint-based vectors.
                    normalX = yLength2 * zLenth - zLenth2 * yLength;
                    normalY = -(xLenth2 * zLenth - xLenth * zLenth2);
                    normalZ = xLenth2 * yLength - xLenth * yLength2;
                    msize = Math.Sqrt(normalX * normalX + normalY * normalY + normalZ * normalZ);
                }

                // (M, N, L) is the cross product of the first axis with the unit normal, which is
                // perpendicular to both and completes the third row of the frame.
                M = yLength * normalZ / msize - zLenth * normalY / msize;
                N = -(xLenth * normalZ / msize - zLenth * normalX / msize);
                L = xLenth * normalY / msize - yLength * normalX / msize;

                // nsize normalizes the third axis; it is zero when the first axis is null or
                // parallel to the normal.
                nsize = Math.Sqrt(Math.Pow(M, 2) + Math.Pow(N, 2) + Math.Pow(L, 2));
                // Lengths below tolerance are clamped to 1 so the T entries below never divide by
                // zero.
                if (lsize < CbPdTol) lsize = 1;
                if (msize < CbPdTol) msize = 1;
                if (nsize < CbPdTol) nsize = 1;

                // The 3x3 rotation has the first axis as row 0, the normal as row 1 and (M, N, L)
                // as row 2.
                T[0, 0] = xLenth / lsize;
                T[0, 1] = yLength / lsize;
                T[0, 2] = zLenth / lsize;
                T[1, 0] = normalX / msize;
                T[1, 1] = normalY / msize;
                T[1, 2] = normalZ / msize;
                T[2, 0] = M / nsize;
                T[2, 1] = N / nsize;
                T[2, 2] = L / nsize;

                // The same 3x3 block is repeated down the diagonal eight times, once for the
                // translations and once for the rotations of each of the four nodes, giving 24
                // DOFs.
                T[3, 3] = xLenth / lsize;
                T[3, 4] = yLength / lsize;
                T[3, 5] = zLenth / lsize;
                T[4, 3] = normalX / msize;
                T[4, 4] = normalY / msize;
                T[4, 5] = normalZ / msize;
                T[5, 3] = M / nsize;
                T[5, 4] = N / nsize;
                T[5, 5] = L / nsize;

                T[6, 6] = xLenth / lsize;
                T[6, 7] = yLength / lsize;
                T[6, 8] = zLenth / lsize;
                T[7, 6] = normalX / msize;
                T[7, 7] = normalY / msize;
                T[7, 8] = normalZ / msize;
                T[8, 6] = M / nsize;
                T[8, 7] = N / nsize;
                T[8, 8] = L / nsize;

                T[9, 9] = xLenth / lsize;
                T[9, 10] = yLength / lsize;
                T[9, 11] = zLenth / lsize;
                T[10, 9] = normalX / msize;
                T[10, 10] = normalY / msize;
                T[10, 11] = normalZ / msize;
                T[11, 9] = M / nsize;
                T[11, 10] = N / nsize;
                T[11, 11] = L / nsize;

                T[12, 12] = xLenth / lsize;
                T[12, 13] = yLength / lsize;
                T[12, 14] = zLenth / lsize;
                T[13, 12] = normalX / msize;
                T[13, 13] = normalY / msize;
                T[13, 14] = normalZ / msize;
                T[14, 12] = M / nsize;
                T[14, 13] = N / nsize;
                T[14, 14] = L / nsize;

                T[15, 15] = xLenth / lsize;
                T[15, 16] = yLength / lsize;
                T[15, 17] = zLenth / lsize;
                T[16, 15] = normalX / msize;
                T[16, 16] = normalY / msize;
                T[16, 17] = normalZ / msize;
                T[17, 15] = M / nsize;
                T[17, 16] = N / nsize;
                T[17, 17] = L / nsize;

                T[18, 18] = xLenth / lsize;
                T[18, 19] = yLength / lsize;
                T[18, 20] = zLenth / lsize;
                T[19, 18] = normalX / msize;
                T[19, 19] = normalY / msize;
                T[19, 20] = normalZ / msize;
                T[20, 18] = M / nsize;
                T[20, 19] = N / nsize;
                T[20, 20] = L / nsize;

                T[21, 21] = xLenth / lsize;
                T[21, 22] = yLength / lsize;
                T[21, 23] = zLenth / lsize;
                T[22, 21] = normalX / msize;
                T[22, 22] = normalY / msize;
                T[22, 23] = normalZ / msize;
                T[23, 21] = M / nsize;
                T[23, 22] = N / nsize;
                T[23, 23] = L / nsize;

                // Ttrans holds the transpose of T as it stands after the eight blocks have been
                // written.
                for (var i = 0; i < 24; i++)
                    for (var j = 0; j < 24; j++)
                        Ttrans[j, i] = T[i, j];

                // The inner loop visits the ElementNo[k] mesh quads of shell k; PSnode[k, l, ...]
                // stores the x, y, z of corners 1 to 4 at offsets 0-2, 3-5, 6-8 and 9-11.
                for (int meshIndex = nums; meshIndex < ElementNo[k] + nums; meshIndex++)
                {
                    int l = meshIndex - nums;

                    // The half-sizes are derived from corners 1, 2 and 4 only; corner 3 is not
                    // passed.
                    WallQuadLocalHalfSizes(PSnode[k, l, 0], PSnode[k, l, 1], PSnode[k, l, 2], PSnode[k, l, 3],
                        PSnode[k, l, 4], PSnode[k, l, 5], PSnode[k, l, 9], PSnode[k, l, 10], PSnode[k, l, 11],
                        out var queX, out var queY);

                    // T and Ttrans are handed to the per-quad routine, which receives the same
                    // three corners.
                    FillShellTFromQuadNodes(T, Ttrans, PSnode[k, l, 0], PSnode[k, l, 1], PSnode[k, l, 2], PSnode[k, l, 3],
                        PSnode[k, l, 4], PSnode[k, l, 5], PSnode[k, l, 9], PSnode[k, l, 10], PSnode[k, l, 11]);

                    #region Local element stiffness

                    // The half-sizes are taken as absolute values and floored at 1e-9 so a
                    // collapsed quad still yields finite stiffness terms.
                    double halfX = Math.Abs(queX);
                    double halfY = Math.Abs(queY);
                    if (halfX < 1e-9) halfX = 1e-9;
                    if (halfY < 1e-9) halfY = 1e-9;

                    // Invalid inputs fall back to defaults: a modulus that is not positive becomes
                    // 3e10, and NaN also fails the > 0 test.
                    double E = PSE[k];
                    if (!(E > 0) || double.IsNaN(E)) E = 3e10;
                    double mue = PSmue[k];
                    // Poisson's ratio must lie in [0, 0.49); for example 0.5 or -0.1 is replaced
                    // with 0.2.
                    if (!(mue >= 0 && mue < 0.49) || double.IsNaN(mue)) mue = 0.2;
                    double thickness = PSt[k];
                    if (!(thickness > 0) || double.IsNaN(thickness)) thickness = 0.2;

                    var localK = new double[24, 24];

                    // The result flag of TryBuild is ignored here; ex, ey and ez may be null on
                    // failure, which the later logging checks for.
                    ShellCsiLocalAxes.TryBuild(PSnode[k, l, 0], PSnode[k, l, 1], PSnode[k, l, 2], PSnode[k, l, 3],
                        PSnode[k, l, 4], PSnode[k, l, 5], PSnode[k, l, 9], PSnode[k, l, 10], PSnode[k, l, 11],
                        out var ex, out var ey, out var ez, out var faceFlip);
                    // sense sets the sign convention for the plate rotations from the face flip
                    // and the normal, and it is passed on to FillQuad24.
                    int sense = ShellLocalStiffness.PlateThetaSenseForFace(faceFlip, ez);

                    // This diagnostic fires only for the first few mesh quads overall and the
                    // first two of each shell, so log size stays bounded.
                    if (meshIndex < 3 || l < 2)
                        DiagLog(string.Format(CultureInfo.InvariantCulture,
                            "PlateSense K={0} kii={1} faceFlip={2} ez=({3:G4},{4:G4},{5:G4}) sense={6}",
                            k, l, faceFlip ? 1 : 0,
                            ez != null ? ez[0] : 0d, ez != null ? ez[1] : 0d, ez != null ? ez[2] : 0d, sense));

                    // An alignment check is logged for the first two quads only, and only when
                    // both in-plane axes exist.
                    if (meshIndex < 2 && l < 2 && ex != null && ey != null)
                    {
                        // n14 runs from corner 4 to corner 1 and n12 from corner 2 to corner 1;
                        // their unit projections on ex and ey show how the quad edges line up with
                        // the local axes.
                        double n14x = PSnode[k, l, 0] - PSnode[k, l, 9];
                        double n14y = PSnode[k, l, 1] - PSnode[k, l, 10];
                        double n14z = PSnode[k, l, 2] - PSnode[k, l, 11];
                        double n12x = PSnode[k, l, 0] - PSnode[k, l, 3];
                        double n12y = PSnode[k, l, 1] - PSnode[k, l, 4];
                        double n12z = PSnode[k, l, 2] - PSnode[k, l, 5];
                        double len14 = Math.Sqrt(n14x * n14x + n14y * n14y + n14z * n14z);
                        double len12 = Math.Sqrt(n12x * n12x + n12y * n12y + n12z * n12z);
                        // An edge shorter than CbPdTol reports 0 instead of dividing by a
                        // near-zero length.
                        double n14ex = len14 > CbPdTol ? (n14x * ex[0] + n14y * ex[1] + n14z * ex[2]) / len14 : 0d;
                        double n14ey = len14 > CbPdTol ? (n14x * ey[0] + n14y * ey[1] + n14z * ey[2]) / len14 : 0d;
                        double n12ex = len12 > CbPdTol ? (n12x * ex[0] + n12y * ex[1] + n12z * ex[2]) / len12 : 0d;
                        double n12ey = len12 > CbPdTol ? (n12x * ey[0] + n12y * ey[1] + n12z * ey[2]) / len12 : 0d;
                        DiagLog(string.Format(CultureInfo.InvariantCulture,
                            "QuadAxesAlign K={0} kii={1} dx={2:G4} dy={3:G4} ex=({4:G3},{5:G3},{6:G3}) ey=({7:G3},{8:G3},{9:G3}) n14В·ex={10:G4} n14В·ey={11:G4} n12В·ex={12:G4} n12В·ey={13:G4}",
                            k, l, halfX, halfY, ex[0], ex[1], ex[2], ey[0], ey[1], ey[2], n14ex, n14ey, n12ex, n12ey));
                    }

                    // A negative itwScale means the face-wall treatment is off; in that case
                    // drillGamma is -1 and membraneScale is 1, both passed unchanged to
                    // FillQuad24.
                    double itwScale = ResolveFaceWallItwScale(k, ez);
                    double drillGamma = itwScale >= 0 ? ShellLocalStiffness.FaceWallDrillingPenaltyGammaOverG : -1d;
                    double membraneScale = itwScale >= 0 ? ShellLocalStiffness.FaceWallMembraneScale : 1d;
                    double f22Wall = 1;
                    double f11Wall = 1;
                    // In face-wall mode the membrane factors depend on how skew the wall is
                    // relative to ez.
                    if (itwScale >= 0)
                    {
                        double absDot = ResolveFaceWallMaxAbsDot(k, ez);
                        // The wall counts as skew only when absDot is strictly between 0 and
                        // FaceWallSkewAbsDotMax; an absDot of exactly 0 selects the orthogonal
                        // factors.
                        bool skew = absDot > 0 && absDot < ShellLocalStiffness.FaceWallSkewAbsDotMax;
                        if (skew)
                        {
                            f22Wall = ShellLocalStiffness.FaceWallMembraneF22;
                            f11Wall = ShellLocalStiffness.FaceWallMembraneF11;
                        }
                        else
                        {
                            f22Wall = ShellLocalStiffness.FaceWallOrthoMembraneF22;
                            f11Wall = ShellLocalStiffness.FaceWallOrthoMembraneF11;
                        }
                        if (meshIndex < 2 && l < 2)
                            DiagLog(string.Format(CultureInfo.InvariantCulture,
                                "FaceWallMem K={0} kii={1} absDot={2:G4} skew={3} f22={4:G4} f11={5:G4}",
                                k, l, absDot, skew ? 1 : 0, f22Wall, f11Wall));
                    }
                    if (meshIndex < 2 && l < 2)
                        DiagLog(string.Format(CultureInfo.InvariantCulture,
                            "FaceWallITW K={0} kii={1} scale={2:G4} drill={3:G4}",
                            k, l, itwScale, drillGamma));

                    // plateScale uses the same skew test as the membrane factors, choosing the
                    // skew or the orthogonal plate scale, and stays 1 outside face-wall mode.
                    double plateScale = 1;
                    if (itwScale >= 0)
                    {
                        double plateAbsDot = ResolveFaceWallMaxAbsDot(k, ez);
                        plateScale = plateAbsDot > 0 && plateAbsDot < ShellLocalStiffness.FaceWallSkewAbsDotMax
                            ? ShellLocalStiffness.FaceWallSkewPlateScale
                            : ShellLocalStiffness.FaceWallOrthoPlateScale;
                    }

                    #endregion

                    #region Property modifiers

                    // shellNo is guarded against a null or short InShell array; 0 means no
                    // property modifiers, so all eight factors stay 1.
                    int shellNo = (InShell == null || k + 1 >= InShell.Length) ? 0 : InShell[k + 1];
                    double f11 = 1, f22 = 1, f12 = 1, m11 = 1, m22 = 1, m12 = 1, v13 = 1, v23 = 1;
                    // The modifiers read from the bridge are normalized first and then multiplied
                    // by any stored wall or footing modifiers below.
                    if (shellNo > 0)
                    {
                        f11 = NormalizeShellModifier(StructuralModelAnalysisBridge.GetShellModifiersF11(shellNo));
                        f22 = NormalizeShellModifier(StructuralModelAnalysisBridge.GetShellModifiersF22(shellNo));
                        f12 = NormalizeShellModifier(StructuralModelAnalysisBridge.GetShellModifiersF12(shellNo));
                        m11 = NormalizeShellModifier(StructuralModelAnalysisBridge.GetShellModifiersM11(shellNo));
                        m22 = NormalizeShellModifier(StructuralModelAnalysisBridge.GetShellModifiersM22(shellNo));
                        m12 = NormalizeShellModifier(StructuralModelAnalysisBridge.GetShellModifiersM12(shellNo));
                        v13 = NormalizeShellModifier(StructuralModelAnalysisBridge.GetShellModifiersV13(shellNo));
                        v23 = NormalizeShellModifier(StructuralModelAnalysisBridge.GetShellModifiersV23(shellNo));
                    }

                    // Any exception during the store lookups is swallowed, so the stiffness build
                    // goes on with whatever factors were applied before the failure.
                    try
                    {
                        // The section number prefers Section and falls back to SectionIndex when
                        // Section is not positive.
                        StructuralShellElement shell = GetAnalysisShell(shellNo);
                        int section = 0;
                        if (shell != null)
                            section = shell.Section > 0 ? shell.Section : shell.SectionIndex;

                        // A shell with LegacyType 4 takes its extra modifiers from the footing
                        // store; otherwise the wall store is tried with the same section number.
                        if (section > 0 && shell != null && shell.LegacyType == 4
                            && FootingStoreAccess.TryGetFooting(section, out StructuralFooting footing) && footing != null)
                        {
                            // The current modifiers and the draft's pending modifiers are both
                            // passed to ResolveStoredModifier, with 0 standing in when either
                            // object is absent.
                            StructuralFootingModifiers current = footing.Modifiers;
                            StructuralFootingModifiers pending = footing.Draft != null ? footing.Draft.Modifiers : null;
                            f11 *= ResolveStoredModifier(current != null ? current.F11 : 0d, pending != null ? pending.F11 : 0d);
                            f22 *= ResolveStoredModifier(current != null ? current.F22 : 0d, pending != null ? pending.F22 : 0d);
                            f12 *= ResolveStoredModifier(current != null ? current.F12 : 0d, pending != null ? pending.F12 : 0d);
                            m11 *= ResolveStoredModifier(current != null ? current.M11 : 0d, pending != null ? pending.M11 : 0d);
                            m22 *= ResolveStoredModifier(current != null ? current.M22 : 0d, pending != null ? pending.M22 : 0d);
                            m12 *= ResolveStoredModifier(current != null ? current.M12 : 0d, pending != null ? pending.M12 : 0d);
                            v13 *= ResolveStoredModifier(current != null ? current.V13 : 0d, pending != null ? pending.V13 : 0d);
                            v23 *= ResolveStoredModifier(current != null ? current.V23 : 0d, pending != null ? pending.V23 : 0d);
                        }
                        else if (section > 0 && WallStoreAccess.TryGetWall(section, out StructuralWall wall) && wall != null)
                        {
                            // This mirrors the footing branch, using the wall's current and draft
                            // modifiers.
                            StructuralWallModifiers current = wall.Modifiers;
                            StructuralWallModifiers pending = wall.Draft != null ? wall.Draft.Modifiers : null;
                            f11 *= ResolveStoredModifier(current != null ? current.F11 : 0d, pending != null ? pending.F11 : 0d);
                            f22 *= ResolveStoredModifier(current != null ? current.F22 : 0d, pending != null ? pending.F22 : 0d);
                            f12 *= ResolveStoredModifier(current != null ? current.F12 : 0d, pending != null ? pending.F12 : 0d);
                            m11 *= ResolveStoredModifier(current != null ? current.M11 : 0d, pending != null ? pending.M11 : 0d);
                            m22 *= ResolveStoredModifier(current != null ? current.M22 : 0d, pending != null ? pending.M22 : 0d);
                            m12 *= ResolveStoredModifier(current != null ? current.M12 : 0d, pending != null ? pending.M12 : 0d);
                            v13 *= ResolveStoredModifier(current != null ? current.V13 : 0d, pending != null ? pending.V13 : 0d);
                            v23 *= ResolveStoredModifier(current != null ? current.V23 : 0d, pending != null ? pending.V23 : 0d);
                        }
                    }
                    catch
                    {
                    }

                    if (meshIndex < 2 && l < 2)
                        DiagLog(string.Format(CultureInfo.InvariantCulture,
                            "ShellPropMod K={0} shellN={1} F11={2:G4} F22={3:G4} F12={4:G4} M11={5:G4} M22={6:G4} M12={7:G4} V13={8:G4} V23={9:G4}",
                            k, shellNo, f11, f22, f12, m11, m22, m12, v13, v23));

                    // Environment overrides apply only when IsShellForceDiagEnvAllowed returns
                    // true; each value must parse with the invariant culture and exceed CbPdTol,
                    // and it multiplies the existing f11 or f22 rather than replacing it.
                    if (IsShellForceDiagEnvAllowed())
                    {
                        string forceF11 = Environment.GetEnvironmentVariable("AMS_FORCE_WALL_F11");
                        if (!string.IsNullOrEmpty(forceF11)
                            && double.TryParse(forceF11, NumberStyles.Float, CultureInfo.InvariantCulture, out double forcedF11)
                            && forcedF11 > CbPdTol)
                            f11 *= forcedF11;
                        string forceF22 = Environment.GetEnvironmentVariable("AMS_FORCE_WALL_F22");
                        if (!string.IsNullOrEmpty(forceF22)
                            && double.TryParse(forceF22, NumberStyles.Float, CultureInfo.InvariantCulture, out double forcedF22)
                            && forcedF22 > CbPdTol)
                            f22 *= forcedF22;
                    }

                    if (meshIndex < 2 && l < 2)
                        DiagLog(string.Format(CultureInfo.InvariantCulture,
                            "ShellPropModApplied K={0} propF11={1:G4} propF22={2:G4} f11Wall={3:G4} f22Wall={4:G4}",
                            k, f11, f22, f11Wall, f22Wall));

                    #endregion

                    // FillQuad24 writes the full local matrix from the geometry, the material, the
                    // element-type flags taken from PSEType, the face-wall factors and the eight
                    // property modifiers.
                    ShellLocalStiffness.FillQuad24(localK, halfX, halfY, E, mue, thickness,
                        WallMTypeIncludesPlate(PSEType[k]), WallMTypeIsKirchhoffThin(PSEType[k]),
                        sense, itwScale, drillGamma, membraneScale, f22Wall, f11Wall, plateScale,
                        f11, f22, f12, m11, m22, m12, v13, v23);

                    // Edge releases need a real shell number and receive all four corners,
                    // including corner 3.
                    if (shellNo > 0)
                    {
                        ShellEdgeReleaseAnalysis.TryApplyToLocalKl(localK, shellNo,
                            PSnode[k, l, 0], PSnode[k, l, 1], PSnode[k, l, 2], PSnode[k, l, 3],
                            PSnode[k, l, 4], PSnode[k, l, 5], PSnode[k, l, 6], PSnode[k, l, 7],
                            PSnode[k, l, 8], PSnode[k, l, 9], PSnode[k, l, 10], PSnode[k, l, 11]);
                    }

                    // shellkLocal is indexed by the running meshIndex, while shellkglobal below is
                    // indexed by element number.
                    for (var i = 0; i < 24; i++)
                        for (var j = 0; j < 24; j++)
                            shellkLocal[meshIndex, i, j] = localK[i, j];

                    // The centroid is the plain average of the four corners.
                    double centerX = 0.25 * (PSnode[k, l, 0] + PSnode[k, l, 3] + PSnode[k, l, 6] + PSnode[k, l, 9]);
                    double centerY = 0.25 * (PSnode[k, l, 1] + PSnode[k, l, 4] + PSnode[k, l, 7] + PSnode[k, l, 10]);
                    double centerZ = 0.25 * (PSnode[k, l, 2] + PSnode[k, l, 5] + PSnode[k, l, 8] + PSnode[k, l, 11]);
                    // Quads whose centroid falls inside this fixed coordinate box get an extra
                    // diagnostic line that includes the local rotational diagonal term localK[5,
                    // 5].
                    if (Math.Abs(centerY - 4) < 0.35 && Math.Abs(centerZ - 3) < 0.35 && Math.Abs(centerX) < 0.55)
                    {
                        DiagLog(string.Format(CultureInfo.InvariantCulture,
                            "ACM_KL_COMPARE_v8 K={0} kii={1} c=({2:0.###},{3:0.###},{4:0.###}) dx={5:G4} dy={6:G4} sense={7} itw={8:G4} Krz={9:G6} tan={10} condθ={11} build=ITW_ETABS_CAL_20261011",
                            k, l, centerX, centerY, centerZ, halfX, halfY, sense, itwScale, localK[5, 5],
                            ShellLocalStiffness.AllmanTangentMode, ShellLocalStiffness.ItwCondenseDrilling ? 1 : 0));
                        // A small text file in the temp folder records the UTC time, localK[5, 5]
                        // and several ShellLocalStiffness settings; any I/O error is ignored so
                        // the analysis is not interrupted.
                        try
                        {
                            File.WriteAllText(Path.Combine(Path.GetTempPath(), "AMS_shell_build_fingerprint.txt"),
                                string.Format(CultureInfo.InvariantCulture,
                                    "ITW_ETABS_CAL_20261011 utc={0:o} Krz={1:G6} tan={2} enr={3} α={4:G4} All={5:G4} γG={6:G4}{7}",
                                    DateTime.UtcNow, localK[5, 5], ShellLocalStiffness.AllmanTangentMode,
                                    ShellLocalStiffness.IncompatibleEnrichment, ShellLocalStiffness.IncompatibleModeScale,
                                    ShellLocalStiffness.AllmanScale, ShellLocalStiffness.DrillingPenaltyGammaOverG,
                                    Environment.NewLine));
                        }
                        catch
                        {
                        }
                    }

                    #region Global element stiffness

                    // ElementNumber is one-based; an out-of-range value falls back to meshIndex so
                    // the write below stays inside the array.
                    int globalIndex = ElementNumber[k, l] - 1;
                    if (globalIndex < 0 || globalIndex >= ShellMesh.Number) globalIndex = meshIndex;

                    // The transform is requested again from the same three corners right before it
                    // is used for the rotation.
                    FillShellTFromQuadNodes(T, Ttrans, PSnode[k, l, 0], PSnode[k, l, 1], PSnode[k, l, 2], PSnode[k, l, 3],
                        PSnode[k, l, 4], PSnode[k, l, 5], PSnode[k, l, 9], PSnode[k, l, 10], PSnode[k, l, 11]);

                    // TT is a working copy so that the multiplication below does not read from the
                    // shellkLocal storage.
                    for (var i = 0; i < 24; i++)
                        for (var j = 0; j < 24; j++)
                            TT[i, j] = shellkLocal[meshIndex, i, j];

                    // MatrixMultiplication leaves its result in the shared MultiplyMatrix field,
                    // so the second call computes (Tᵀ·K)·T; calling anything else that uses
                    // MultiplyMatrix between these two calls would corrupt the result.
                    MatrixMultiplication(24, 24, 24, 24, Ttrans, TT);
                    MatrixMultiplication(24, 24, 24, 24, MultiplyMatrix, T);

                    // Each global entry is the average of (i, j) and (j, i), which forces exact
                    // symmetry. Example: kij = 10 and kji = 12 store 11 in both places.
                    for (var i = 0; i < 24; i++)
                        for (var j = 0; j < 24; j++)
                        {
                            double kij = MultiplyMatrix[i, j];
                            double kji = MultiplyMatrix[j, i];
                            // NaN or infinite products are treated as 0 before averaging, so one
                            // bad term cannot spread through the assembled matrix.
                            if (double.IsNaN(kij) || double.IsInfinity(kij)) kij = 0;
                            if (double.IsNaN(kji) || double.IsInfinity(kji)) kji = 0;
                            shellkglobal[globalIndex, i, j] = 0.5 * (kij + kji);
                        }

                    // kGlobal is a separate copy that CongruenceShellKg24 can modify in place
                    // before the result is written back.
                    var kGlobal = new double[24, 24];
                    for (var i = 0; i < 24; i++)
                        for (var j = 0; j < 24; j++)
                            kGlobal[i, j] = shellkglobal[globalIndex, i, j];

                    // Congruence with the joint rotation packs runs only when the local axes can
                    // be built; otherwise the symmetrized matrix is kept as it is.
                    if (ShellCsiLocalAxes.TryBuild(PSnode[k, l, 0], PSnode[k, l, 1], PSnode[k, l, 2], PSnode[k, l, 3],
                        PSnode[k, l, 4], PSnode[k, l, 5], PSnode[k, l, 9], PSnode[k, l, 10], PSnode[k, l, 11],
                        out var axisX, out var axisY, out var axisZ, out var flipped))
                    {
                        double[,] pack1 = null, pack2 = null, pack3 = null, pack4 = null;
                        int elementId = ElementNumber[k, l];
                        // Joints are looked up only for element ids within ElementJoint's first
                        // dimension; a corner with a joint number of 0 or less is skipped.
                        if (elementId >= 1 && ElementJoint != null && elementId < ElementJoint.GetLength(0))
                        {
                            for (int corner = 1; corner <= 4; corner++)
                            {
                                int joint = ElementJoint[elementId, corner];
                                if (joint <= 0) continue;

                                // The model joint is mapped to its solver joint through JointOrder
                                // when a positive mapping exists; otherwise the model number is
                                // used directly.
                                int solverJoint = (JointOrder == null || joint >= JointOrder.Length || JointOrder[joint] <= 0)
                                    ? joint
                                    : JointOrder[joint];
                                // Packs are cached per solver joint, so the first shell to reach a
                                // joint builds the pack from its own axes and every later shell at
                                // that joint reuses it.
                                if (!ShellFrameRotationPack.TryGetCachedSolverPack(solverJoint, out double[,] pack) || pack == null)
                                {
                                    pack = ShellFrameRotationPack.BuildSolverPackCongruence(axisX, axisY, axisZ, solverJoint);
                                    ShellFrameRotationPack.RegisterSolverPackAtJoint(solverJoint, pack);
                                }

                                if (corner == 1) pack1 = pack;
                                else if (corner == 2) pack2 = pack;
                                else if (corner == 3) pack3 = pack;
                                else pack4 = pack;
                            }
                        }

                        // Without any joint pack, a pack built from the axes alone is used for
                        // corner 1, and any missing corner reuses corner 1's pack.
                        if (pack1 == null) pack1 = ShellFrameRotationPack.BuildSolverPackCongruence(axisX, axisY, axisZ);
                        if (pack2 == null) pack2 = pack1;
                        if (pack3 == null) pack3 = pack1;
                        if (pack4 == null) pack4 = pack1;

                        // The congruence transform is applied with one pack per corner and then
                        // copied back into shellkglobal.
                        ShellFrameRotationPack.CongruenceShellKg24(kGlobal, pack1, pack2, pack3, pack4);
                        for (var i = 0; i < 24; i++)
                            for (var j = 0; j < 24; j++)
                                shellkglobal[globalIndex, i, j] = kGlobal[i, j];
                    }

                    // maxDiag is the largest absolute diagonal entry and serves as the reference
                    // for the floor.
                    double maxDiag = 0;
                    for (var i = 0; i < 24; i++)
                        maxDiag = Math.Max(maxDiag, Math.Abs(shellkglobal[globalIndex, i, i]));
                    // The floor is applied only to element types that include plate behaviour and
                    // only when some diagonal entry is nonzero.
                    if (maxDiag > 0 && WallMTypeIncludesPlate(PSEType[k]))
                    {
                        // Example: if maxDiag were 1e9 and CbTight were 1e-6, any diagonal entry
                        // at or below 1e3, including a negative one, would be raised to 1e3.
                        double floor = CbTight * maxDiag;
                        for (var i = 0; i < 24; i++)
                        {
                            double diag = shellkglobal[globalIndex, i, i];
                            // Diagonal entries above the floor are scaled up very slightly, which
                            // adds a tiny diagonal dominance.
                            if (diag > floor)
                                shellkglobal[globalIndex, i, i] = diag * 1.0000000001;
                            else
                                shellkglobal[globalIndex, i, i] = floor;
                        }
                    }

                    #endregion

                    // The drilling penalty receives the same sanitized modulus, Poisson's ratio
                    // and thickness, with the same fallback values as the local stiffness step.
                    double gap = PSE[k];
                    if (!(gap > 0) || double.IsNaN(gap)) gap = 3e10;
                    double gen = PSmue[k];
                    if (!(gen >= 0 && gen < 0.49) || double.IsNaN(gen)) gen = 0.2;
                    double geo = PSt[k];
                    if (!(geo > 0) || double.IsNaN(geo)) geo = 0.2;
                    // The penalty is added to the element at globalIndex, using the absolute
                    // half-sizes without the 1e-9 floor.
                    AddShellDrillingPenalty(globalIndex, Math.Abs(queX), Math.Abs(queY), gap, gen, geo);
                }
                // The offset moves past this shell's mesh quads so that the next shell's meshIndex
                // range starts right after them.
                nums += ElementNo[k];
            }
        }

        #endregion
    }
}
