/*
 * Builds the 24×24 local stiffness of a rectangular four-node shell with half-sides dx and dy,
 * corners ordered (+dx,+dy), (+dx,−dy), (−dx,−dy), (−dx,+dy). FillQuad24 is the entry point: it
 * takes a 12×12 membrane-plus-drilling block from MembraneCore and a 12×12 bending block from
 * FillAcmPlate12 or FillPlate12, scales both, and scatters them into the 24 DOFs. MembraneCore
 * combines Allman-enriched strain rows from BuildMembraneB, a drilling penalty from OmegaRowAt and
 * static condensation of the modes from BuildIncompatibleB. All integration uses the 2×2 Gauss
 * rule with unit weights and the constant Jacobian determinant dx·dy. The public static fields are
 * process-wide switches read during every call, so changing one affects every element built
 * afterwards.
 */
using System;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// 4-node shell local stiffness in 24 DOFs: per node [ux,uy,uz,rotx,roty,rotz] with rotx = theta_x, roty = theta_y.
    /// Indices: 6*n+0..5, n=0..3. Membrane with a drilling penalty and condensed incompatible modes;
    /// plate bending by ACM/DKQ (thin) or a Mindlin plate (thick).
    /// </summary>
    public static class ShellLocalStiffness
    {
        /// <summary>
        /// Abscissa 1/√3 of the 2×2 Gauss rule. Every Gauss-point list in the class uses the order
        /// (+G,+G), (+G,−G), (−G,−G), (−G,+G), which matches the corner order, and every point has
        /// weight 1. A four-point sum times dx·dy therefore integrates over the element.
        /// </summary>
        private const double G = 0.577350269; // sqrt(3)/3
        /// <summary>
        /// Read by MembraneCore. When false, the hourglass term, the gamma drilling penalty and the
        /// incompatible-mode condensation are all skipped, and a fixed centre penalty is added
        /// instead. FillQuad24 may clear it for the span of one membrane build.
        /// </summary>
        public static bool UseIncompatibleModes = true;
        public static bool ForceKirchhoffThinWalls = false;
        /// <summary>
        /// Consulted only by FillQuad24, and only when the call passes a non-negative
        /// incompatibleModeScale. False then turns the condensation off for that element.
        /// </summary>
        public static bool FaceWallUseIncompatibleModes = true;
        /// <summary>
        /// MembraneCore uses this when the per-call incompatibleModeScale is negative. 0 leaves the
        /// compatible stiffness unreduced, 1 applies full static condensation, and values in
        /// between scale the condensation correction linearly.
        /// </summary>
        public static double IncompatibleModeScale = 1.0;
        public static double FaceWallIncompatibleModeScale = 1.0;
        /// <summary>
        /// Extra factors for the four single-direction enrichment columns (normal x, shear, shear,
        /// normal y), multiplied by the incompatible-mode scale; non-finite values count as 1. With
        /// the G12 default of 0 the shear columns get weight 0 on their own entries, but a
        /// shear–normal cross entry still gets half the normal weight.
        /// </summary>
        public static double IncompatibleScaleE11 = 1.0;
        public static double IncompatibleScaleE22 = 1.0;
        public static double IncompatibleScaleG12 = 0.0;
        /// <summary>
        /// Drilling ratio gamma/G used when the per-call drillingGammaOverG is negative.
        /// MembraneCore multiplies it by the unit shear modulus 1/(2(1+nu)) and the caller later
        /// multiplies by e·t·dx·dy. A zero or negative ratio switches the gamma penalty off.
        /// </summary>
        public static double DrillingPenaltyGammaOverG = 1.0;
        public static double FaceWallDrillingPenaltyGammaOverG = 1.0;
        public static double FaceWallMembraneScale = 1.0;
        public static double FaceWallMembraneF22 = 1.0;
        public static double FaceWallMembraneF11 = 1.0;
        public static double FaceWallOrthoMembraneF22 = 1.0;
        public static double FaceWallOrthoMembraneF11 = 1.0;
        public static double FaceWallSkewAbsDotMax = 1.0;
        public static double FaceWallOrthoPlateScale = 1.0;
        public static double FaceWallSkewPlateScale = 1.0;

        /// <summary>Drilling coupling sign (tangential rotation vs membrane rotation DOF). Default +1.</summary>
        public static int DrillingCoupleSign = 1;

        public static double FrameEdgeRyScale = 1.0;
        public static int FrameRyFlipMask = 1;
        /// <summary>
        /// Defaults to 0. A value of +1 or −1 is returned directly by PlateThetaSenseForFace for
        /// faces whose normal is mostly along z; any other value is ignored there.
        /// </summary>
        public static int HorizontalPlateThetaSenseOverride;
        public const int DrillingPackSign = 1;
        public const int PlatePackSign = 1;
        /// <summary>
        /// Starting sense for PlateThetaSenseForFace. A sense of −1 makes CongruencePlateThetaSign
        /// flip the rotation rows and columns of a plate block.
        /// </summary>
        public const int PlateThetaSense = -1;
        public static int FrameQuadRyMode;
        /// <summary>
        /// Chooses the incompatible enrichment. 1 gives the two (1−xi²)(1−eta²) columns, 2 gives
        /// the four single-direction columns plus those two (six in all), and any other value gives
        /// only the four single-direction columns. MembraneCore sizes its arrays from this field
        /// and BuildIncompatibleB fills columns from it, so both must see the same value.
        /// </summary>
        public static int IncompatibleEnrichment = 1;
        /// <summary>
        /// Selects the tangent pattern in AllmanEdgeTangents. 0 and 2 are named cases; any other
        /// value, including the default 1, uses the baseline pattern.
        /// </summary>
        public static int AllmanTangentMode = 1;
        /// <summary>
        /// When false, all sixteen Allman coefficients are zero. The drilling columns of the
        /// membrane B are then empty, and the rotation enters the omega row only through its −N
        /// term.
        /// </summary>
        public static bool UseAllmanHierarchical = true;
        /// <summary>
        /// AllmanScale multiplies every coefficient. The vertical factor applies to sides 0 and 2
        /// (xi = ±1) and the horizontal factor to sides 1 and 3 (eta = ±1). NaN, infinite or
        /// negative values are replaced by 1 at use.
        /// </summary>
        public static double AllmanScale = 1.0;
        /// <summary>
        /// Weight, in units of the unit shear modulus, of an extra +1/−1/+1/−1 drilling pattern
        /// term. It is added only on the incompatible-mode path of MembraneCore.
        /// </summary>
        public static double AllmanHourglassStab = 0.0;
        public static double AllmanScaleVertical = 1.0;
        public static double AllmanScaleHorizontal = 1.0;
        /// <summary>
        /// Sum form copies each side's first Allman coefficient to the other end node of that side;
        /// the default negates it. AllmanPairingMode 1 or 2 overrides this per side pair.
        /// </summary>
        public static bool UseAllmanSumForm = false;
        public static int AllmanPairingMode = 0;
        /// <summary>
        /// When false, the omega penalty row uses only the bilinear rotation of the displacements
        /// and ignores the Allman side terms.
        /// </summary>
        public static bool HbOmegaIncludeAllman = true;
        /// <summary>
        /// Integration of the gamma drilling penalty. 0 uses the centre row with weight 4, 1 uses
        /// the averaged Gauss-point row with the same total weight, and 2 uses four separate
        /// Gauss-point rows.
        /// </summary>
        public static int HbDrillingMode = 0;
        /// <summary>
        /// Enables the removal of the Gauss-point mean from the drilling columns of the membrane B
        /// in BuildMembraneB.
        /// </summary>
        public static bool ApplyDrillingMeanSubtraction = true;
        public static bool MeanSubIncludeGamma = false;
        /// <summary>
        /// Fraction of that mean to remove. Negative (the default), NaN or infinite values mean 1,
        /// and values above 1 are clamped to 1.
        /// </summary>
        public static double DrillingMeanSubFactor = -1.0;
        /// <summary>
        /// When false, the drilling DOFs are kept out of the incompatible-mode condensation: their
        /// coupling rows and their correction columns are zeroed.
        /// </summary>
        public static bool ItwCondenseDrilling = true;
        /// <summary>
        /// Exchanges the 2dx and 2dy lengths used for the Allman side coefficients.
        /// </summary>
        public static bool AllmanSwapEdgeLengths = false;
        /// <summary>
        /// Multiplies the transverse shear modulus in PlateD, but only when it is positive and
        /// differs from 1 by more than 1e-15.
        /// </summary>
        public static double ThickShearScale = 1.0;
        /// <summary>
        /// Shear integration for FillPlate12: "sri" uses the one-point displacement shear and
        /// "full" uses 2×2 displacement shear. Null becomes "mitc", which, like any other unknown
        /// text, selects the assumed-strain rows from BuildPlateB.
        /// </summary>
        public static string ThickShearMode = "sri";
        /// <summary>
        /// When true, BuildAcmPlateB hands over to the DKQ curvature rows; when false, it uses the
        /// ACM curvature shapes.
        /// </summary>
        public static bool UseDkqThinPlate = true;

        /// <summary>+1 or −1: plate theta sense for a face, from the flip flag and the face normal.</summary>
        public static int PlateThetaSenseForFace(bool faceFlippedFromMesh, double[] ez = null)
        {
            // Starts from −1 and flips once for a face flipped from the mesh. Example: an
            // unflipped face with ez = (1, 0, 0) ends at +1, and with ez = (0, 0, 1) the
            // horizontal branch also returns +1 unless the override is set.
            int sense = PlateThetaSense;
            if (faceFlippedFromMesh)
                sense = -sense;
            // A null ez, or one with fewer than two entries, keeps the flag-based sense.
            if (ez != null && ez.Length >= 2)
            {
                // A face counts as horizontal only when |ez_z| exceeds both |ez_x| and |ez_y| by
                // more than 1e-14. A two-entry ez is never horizontal.
                bool zHeavy = ez.Length >= 3 &&
                              Math.Abs(ez[2]) > Math.Abs(ez[0]) + 1e-14 &&
                              Math.Abs(ez[2]) > Math.Abs(ez[1]) + 1e-14;
                if (zHeavy)
                {
                    // Horizontal face: an explicit override (+1/-1) wins;
                    // otherwise (0) the opposite of the current sense is used.
                    if (HorizontalPlateThetaSenseOverride == 1 || HorizontalPlateThetaSenseOverride == -1)
                        return HorizontalPlateThetaSenseOverride;
                    return -sense;
                }
                // Both branches flip the same way. A non-horizontal face whose |ez_x| and |ez_y|
                // differ by more than 1e-14 gets the flipped sense, while one with |ez_x| ≈
                // |ez_y|, such as ez = (0.7, 0.7, 0.1), keeps it.
                if (Math.Abs(ez[0]) > Math.Abs(ez[1]) + 1e-14) sense = -sense;
                else if (Math.Abs(ez[1]) > Math.Abs(ez[0]) + 1e-14) sense = -sense;
            }
            return sense;
        }

        /// <summary>
        /// Ignores kirchhoffThin and returns 1, as does PlatePackSignRy. Every pRx and pRy factor
        /// in FillQuad24, and the sx and sy factors in PackedGlobalRotToPhysical, therefore leave
        /// values unchanged.
        /// </summary>
        public static int PlatePackSignRx(bool kirchhoffThin)
        {
            // The packing sign is fixed; geometric orientation is carried by
            // local axes and plate-theta sense.
            return 1;
        }

        public static int PlatePackSignRy(bool kirchhoffThin)
        {
            return 1;
        }

        /// <summary>Legacy alias — use PlatePackSignRx/Ry.</summary>
        public static int PlatePackSignFor(bool kirchhoffThin)
        {
            return PlatePackSignRx(kirchhoffThin);
        }

        /// <summary>Converts packed global rotations to physical shell rotations
        /// through the local axes and the plate packing signs.</summary>
        public static void PackedGlobalRotToPhysical(double[] ex, double[] ey, double[] ez,
            bool kirchhoffThin, double rx, double ry, double rz,
            out double rxP, out double ryP, out double rzP)
        {
            int sx = PlatePackSignRx(kirchhoffThin);
            int sy = PlatePackSignRy(kirchhoffThin);
            int sz = 1;
            // Projects the global rotation onto the local axes, applies the pack signs, and maps
            // back using the axes as columns. With all signs 1 and orthonormal ex, ey, ez the
            // output equals the input. Each axis array needs at least three entries.
            double packedLocalX = ex[0] * rx + ex[1] * ry + ex[2] * rz;
            double packedLocalY = ey[0] * rx + ey[1] * ry + ey[2] * rz;
            double packedNormal = ez[0] * rx + ez[1] * ry + ez[2] * rz;
            double localX = sx * packedLocalX;
            double localY = sy * packedLocalY;
            double normal = sz * packedNormal;
            rxP = ex[0] * localX + ey[0] * localY + ez[0] * normal;
            ryP = ex[1] * localX + ey[1] * localY + ez[1] * normal;
            rzP = ex[2] * localX + ey[2] * localY + ez[2] * normal;
        }

        /// <summary>
        /// Overwrites the leading 24×24 block of k24. Membrane and drilling go to DOFs 6n+0, 6n+1
        /// and 6n+5; plate bending goes to 6n+2, 6n+3 and 6n+4. dx and dy are half side lengths.
        /// Negative incompatibleModeScale or drillingGammaOverG select the class defaults.
        /// membraneScale, membraneF11, membraneF22 and plateScale act only when positive and not 1.
        /// The prop* factors pass into the material matrices.
        /// </summary>
        public static void FillQuad24(double[,] k24, double dx, double dy, double e, double nu, double thickness, bool includePlate, bool kirchhoffThin = true, int plateThetaSense = -1,
            double incompatibleModeScale = -1, double drillingGammaOverG = -1,
            double membraneScale = 1.0, double membraneF22 = 1.0, double membraneF11 = 1.0,
            double plateScale = 1.0,
            double propF11 = 1.0, double propF22 = 1.0, double propF12 = 1.0,
            double propM11 = 1.0, double propM22 = 1.0, double propM12 = 1.0,
            double propV13 = 1.0, double propV23 = 1.0)
        {
            // Larger arrays are accepted; only their leading 24×24 block is cleared and written.
            if (k24 == null || k24.GetLength(0) < 24 || k24.GetLength(1) < 24)
                throw new ArgumentException("Stiffness must be 24×24.", "k24");
            for (int i = 0; i < 24; i++)
                for (int j = 0; j < 24; j++)
                    k24[i, j] = 0.0;

            var k12 = new double[12, 12];
            bool oldMode = UseIncompatibleModes;
            try
            {
                // A non-negative incompatibleModeScale is the only case in which
                // FaceWallUseIncompatibleModes = false can disable condensation. The finally block
                // restores the global flag even if the membrane build throws.
                if (incompatibleModeScale >= 0 && !FaceWallUseIncompatibleModes)
                    UseIncompatibleModes = false;
                FillMembraneDrilling12(k12, dx, dy, e, nu, thickness, incompatibleModeScale, drillingGammaOverG,
                    propF11, propF22, propF12);
            }
            finally { UseIncompatibleModes = oldMode; }

            // Uniform scale of the whole membrane block.
            if (membraneScale != 1.0 && membraneScale > 0)
            {
                for (int a = 0; a < 12; a++)
                    for (int b = 0; b < 12; b++)
                        k12[a, b] *= membraneScale;
            }

            // F22 / F11: congruence diagonal scaling of the 12×12 membrane block.
            // s(DOFs 0,3,6,9) = sqrt(F11), s(DOFs 1,4,7,10) = sqrt(F22)  →  K' = S K S.
            if ((membraneF22 != 1.0 && membraneF22 > 0) || (membraneF11 != 1.0 && membraneF11 > 0))
            {
                // Congruence keeps the block symmetric. For example, F11 = 4 gives sx = 2, so
                // ux–ux entries grow ×4, ux–uy and ux–theta entries ×2, and drilling–drilling
                // entries are unchanged because the drilling DOFs keep scale 1.
                double sx = 1.0, sy = 1.0;
                if (membraneF11 != 1.0 && membraneF11 > 0) sx = Math.Sqrt(membraneF11);
                if (membraneF22 != 1.0 && membraneF22 > 0) sy = Math.Sqrt(membraneF22);
                var scl = new double[12];
                for (int t = 0; t < 12; t++) scl[t] = 1.0;
                scl[0] = scl[3] = scl[6] = scl[9] = sx;
                scl[1] = scl[4] = scl[7] = scl[10] = sy;
                for (int a = 0; a < 12; a++)
                    for (int b = 0; b < 12; b++)
                        k12[a, b] *= scl[a] * scl[b];
            }

            // Scatters from the membrane order [ux, uy, theta] to 24-DOF order. Only
            // displacement–drilling couplings carry DrillingCoupleSign, and the drilling diagonal
            // is copied as is. For a sign of ±1 this is a congruence with diag(1, 1, sign) and
            // stays symmetric.
            double sense = DrillingCoupleSign;
            for (int n = 0; n < 4; n++)
            {
                for (int m = 0; m < 4; m++)
                {
                    k24[6 * n, 6 * m] = k12[3 * n, 3 * m];
                    k24[6 * n, 6 * m + 1] = k12[3 * n, 3 * m + 1];
                    k24[6 * n, 6 * m + 5] = sense * k12[3 * n, 3 * m + 2];

                    k24[6 * n + 1, 6 * m] = k12[3 * n + 1, 3 * m];
                    k24[6 * n + 1, 6 * m + 1] = k12[3 * n + 1, 3 * m + 1];
                    k24[6 * n + 1, 6 * m + 5] = sense * k12[3 * n + 1, 3 * m + 2];

                    k24[6 * n + 5, 6 * m] = sense * k12[3 * n + 2, 3 * m];
                    k24[6 * n + 5, 6 * m + 1] = sense * k12[3 * n + 2, 3 * m + 1];
                    k24[6 * n + 5, 6 * m + 5] = k12[3 * n + 2, 3 * m + 2];
                }
            }

            // Thin plates get bending only, from FillAcmPlate12. Thick plates get bending plus
            // transverse shear, from FillPlate12. The block is built before includePlate is
            // checked.
            var kp12 = new double[12, 12];
            if (kirchhoffThin)
                FillAcmPlate12(kp12, dx, dy, e, nu, thickness, plateThetaSense,
                    propM11, propM22, propM12, propV13, propV23);
            else
                FillPlate12(kp12, dx, dy, e, nu, thickness, plateThetaSense,
                    propM11, propM22, propM12, propV13, propV23);
            if (includePlate && plateScale != 1.0 && plateScale > 0)
            {
                for (int a = 0; a < 12; a++)
                    for (int b = 0; b < 12; b++)
                        kp12[a, b] *= plateScale;
            }
            // Plate entries 3n, 3n+1 and 3n+2 go to 6n+2, 6n+3 and 6n+4. Without includePlate
            // these rows and columns stay zero.
            if (includePlate)
            {
                int pRx = PlatePackSignRx(kirchhoffThin);
                int pRy = PlatePackSignRy(kirchhoffThin);
                for (int n = 0; n < 4; n++)
                {
                    for (int m = 0; m < 4; m++)
                    {
                        k24[6 * n + 2, 6 * m + 2] = kp12[3 * n, 3 * m];
                        k24[6 * n + 2, 6 * m + 3] = pRx * kp12[3 * n, 3 * m + 1];
                        k24[6 * n + 2, 6 * m + 4] = pRy * kp12[3 * n, 3 * m + 2];

                        k24[6 * n + 3, 6 * m + 2] = pRx * kp12[3 * n + 1, 3 * m];
                        k24[6 * n + 3, 6 * m + 3] = kp12[3 * n + 1, 3 * m + 1];
                        k24[6 * n + 3, 6 * m + 4] = pRy * pRx * kp12[3 * n + 1, 3 * m + 2];

                        k24[6 * n + 4, 6 * m + 2] = pRy * kp12[3 * n + 2, 3 * m];
                        k24[6 * n + 4, 6 * m + 3] = pRy * pRx * kp12[3 * n + 2, 3 * m + 1];
                        k24[6 * n + 4, 6 * m + 4] = kp12[3 * n + 2, 3 * m + 2];
                    }
                }
            }

            // Averages each mirrored pair so the matrix is exactly symmetric despite rounding.
            // Records the largest absolute diagonal as the reference size for the floor below.
            double scale = 0.0;
            for (int i = 0; i < 24; i++)
            {
                for (int j = i + 1; j < 24; j++)
                {
                    double s = 0.5 * (k24[i, j] + k24[j, i]);
                    k24[i, j] = s;
                    k24[j, i] = s;
                }
                scale = Math.Max(scale, Math.Abs(k24[i, i]));
            }
            if (includePlate && scale > 0)
            {
                // Any diagonal at or below 1e-10 of the reference, including zero or negative
                // ones, is raised to it; larger ones get a relative bump of 1e-10. For example, a
                // reference of 2e6 gives a floor of 2e-4. Membrane-only blocks skip this and keep
                // zero diagonals on uz, rotx and roty.
                double floor = 1e-10 * scale;
                for (int i = 0; i < 24; i++)
                {
                    if (k24[i, i] > floor) k24[i, i] *= 1.0 + 1e-10;
                    else k24[i, i] = floor;
                }
            }
        }

        /// <summary>
        /// Returns 1 for NaN or infinity and the value itself otherwise, so zero and negative
        /// scales pass through.
        /// </summary>
        private static double FiniteScale(double v)
        {
            return double.IsNaN(v) || double.IsInfinity(v) ? 1.0 : v;
        }

        /// <summary>
        /// Builds the 12×12 membrane block in [ux, uy, theta] per-node order. MembraneCore returns
        /// a unit stiffness (E = 1, thickness 1) and dx·dy, and every entry is multiplied by
        /// e·t·dx·dy. For example, e = 2e5, t = 0.01, dx = 0.5, dy = 1 gives a factor of 1000.
        /// </summary>
        public static void FillMembraneDrilling12(double[,] k, double dx, double dy, double e, double nu, double t,
            double incompatibleModeScale = -1, double drillingGammaOverG = -1,
            double propF11 = 1.0, double propF22 = 1.0, double propF12 = 1.0)
        {
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    k[i, j] = 0.0;
            var unit = new double[12, 12];
            double area = MembraneCore(dx, dy, nu, unit, null, incompatibleModeScale, drillingGammaOverG,
                propF11, propF22, propF12);
            double eTheta = e * t * area;
            for (int a = 0; a < 12; a++)
                for (int b = 0; b < 12; b++)
                    k[a, b] = eTheta * unit[a, b];
        }

        /// <summary>
        /// Fills the unit-modulus stiffness into kUnit and/or the condensed strain operator into
        /// bEff; either may be null. Returns dx·dy. The order is: Gauss sum of Bᵀ D B, then the
        /// drilling penalty, then condensation K − Hqw·(scaled Hww⁻¹)·Hqwᵀ. Early returns when
        /// incompatible modes are off, or when Hww is singular, give the uncondensed result and the
        /// plain B.
        /// </summary>
        private static double MembraneCore(double dx, double dy, double nu, double[,] kUnit, double[,,] bEff,
            double incompatibleModeScale = -1, double drillingGammaOverG = -1,
            double propF11 = 1.0, double propF22 = 1.0, double propF12 = 1.0)
        {
            // Incompatible modes are condensed out of the stiffness; the drilling penalty
            // ties the rotation DOF to the membrane rotation.
            double iScale = incompatibleModeScale >= 0 ? incompatibleModeScale : IncompatibleModeScale;
            // A negative per-call ratio falls back to DrillingPenaltyGammaOverG.
            double gammaOverG = drillingGammaOverG >= 0 ? drillingGammaOverG : DrillingPenaltyGammaOverG;
            var d3 = new double[3, 3];
            // Plane-stress D with E = 1 on a fresh zero array, then scaled by the property
            // factors. Every modulus here is unit-based, so the caller's e·t·dx·dy factor yields
            // the physical stiffness.
            PlaneStressD(d3, 1.0, nu);
            ApplyMembranePropertyModifiers(d3, propF11, propF22, propF12);
            // Shear modulus for E = 1; for example, nu = 0.3 gives 1/2.6 ≈ 0.385.
            double g = 1.0 / (2.0 * (1.0 + nu));
            var b4 = new double[4, 3, 12];
            double area = BuildMembraneB(dx, dy, b4);
            var k12 = new double[12, 12];
            // Unit-weight 2×2 sum. The determinant dx·dy is left out here and applied by the
            // caller.
            for (int p = 0; p < 4; p++)
            {
                var db = new double[3, 12];
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 12; j++)
                    {
                        double s = 0.0;
                        for (int k = 0; k < 3; k++) s += d3[i, k] * b4[p, k, j];
                        db[i, j] = s;
                    }
                for (int a = 0; a < 12; a++)
                    for (int b = 0; b < 12; b++)
                    {
                        double s = 0.0;
                        for (int i = 0; i < 3; i++) s += b4[p, i, a] * db[i, b];
                        k12[a, b] += s;
                    }
            }
            // Non-incompatible path: the centre omega row only, with no Gauss-point rule,
            // hourglass term or gamma ratio.
            if (!UseIncompatibleModes)
            {
                double[] row = new double[12];
                OmegaRowAt(dx, dy, 0, 0, row, null);
                // Dividing by the area cancels the caller's later multiplication by e·t·area. The
                // final drilling penalty is therefore 0.1·e·t·g whatever the element size; for
                // example, with nu = 0.3 it is about 0.0385·e·t.
                double hb = (0.1 * g) / area;
                for (int a = 0; a < 12; a++)
                    for (int b = 0; b < 12; b++)
                        k12[a, b] += hb * row[a] * row[b];
                if (kUnit != null) Array.Copy(k12, kUnit, k12.Length);
                if (bEff != null) Array.Copy(b4, bEff, b4.Length);
                return area;
            }
            // Hourglass stabilisation on the drilling DOFs: alternating +1/-1 pattern over the four nodes.
            if (AllmanHourglassStab > 0)
            {
                // Only the drilling entries of the +1/−1 pattern are nonzero. Adding
                // AllmanHourglassStab·g times its outer product stiffens just that alternating
                // rotation pattern.
                var psiDisp = new double[12] { 0, 0, 1, 0, 0, -1, 0, 0, 1, 0, 0, -1 };
                double gAS = AllmanHourglassStab * g;
                for (int a = 0; a < 12; a++)
                    for (int bb = 0; bb < 12; bb++)
                        k12[a, bb] += gAS * psiDisp[a] * psiDisp[bb];
            }
            // gt is the penalty per unit E. It is added before condensation, so it enters kUnit
            // but never bEff.
            double gt = gammaOverG * g;
            if (gt > 0)
            {
                if (HbDrillingMode == 1)
                {
                    // Averaged omega row over the four Gauss points, then
                    // ONE rank-1 outer product scaled by gt/4.
                    double[] meanRow = new double[12];
                    double[] gaussXi = new double[] { G, G, -G, -G };
                    double[] gaussEta = new double[] { G, -G, -G, G };
                    for (int p = 0; p < 4; p++)
                    {
                        double[] row = new double[12];
                        OmegaRowAt(dx, dy, gaussXi[p], gaussEta[p], row, null);
                        for (int i = 0; i < 12; i++) meanRow[i] += row[i];
                    }
                    // meanRow holds the sum of the four rows, so (gt/4)·sum⊗sum equals
                    // 4·gt·mean⊗mean: the same total weight 4 as the centre rule, but using the
                    // averaged row.
                    double scale = gt / 4.0;
                    for (int a = 0; a < 12; a++)
                        for (int bb = 0; bb < 12; bb++)
                            k12[a, bb] += scale * meanRow[a] * meanRow[bb];
                }
                else if (HbDrillingMode == 2)
                {
                    // Four Gauss-point rank-1 contributions gt * psi_p (x) psi_p.
                    double[] gaussXi = new double[] { G, G, -G, -G };
                    double[] gaussEta = new double[] { G, -G, -G, G };
                    // Each of the four points has weight 1, so the total weight is again 4,
                    // matching the other two modes.
                    for (int p = 0; p < 4; p++)
                    {
                        double[] row = new double[12];
                        OmegaRowAt(dx, dy, gaussXi[p], gaussEta[p], row, null);
                        for (int a = 0; a < 12; a++)
                            for (int bb = 0; bb < 12; bb++)
                                k12[a, bb] += gt * row[a] * row[bb];
                    }
                }
                else
                {
                    // Baseline: single center row scaled by 4*gt.
                    double[] omega = new double[12];
                    OmegaRowAt(dx, dy, 0, 0, omega, null);
                    // 4 is the area of the reference square, which is the weight of a one-point
                    // rule.
                    double c = 4.0 * gt;
                    for (int a = 0; a < 12; a++)
                        for (int b = 0; b < 12; b++)
                            k12[a, b] += c * omega[a] * omega[b];
                }
            }
            // Must equal the column count BuildIncompatibleB fills for the same
            // IncompatibleEnrichment: 2, 6, or otherwise 4.
            int gj = IncompatibleEnrichment == 1 ? 2 : (IncompatibleEnrichment == 2 ? 6 : 4);
            var b6 = new double[4, 3, gj];
            BuildIncompatibleB(dx, dy, b6);
            // hqw accumulates ΣBᵀ D B_alpha (12 × gj) and hh accumulates ΣB_alphaᵀ D B_alpha (gj ×
            // gj), with the same unit weights as the compatible part.
            var hqw = new double[12, gj];
            var hh = new double[gj, gj];
            for (int p = 0; p < 4; p++)
            {
                var dHq = new double[3, gj];
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < gj; j++)
                    {
                        double s = 0.0;
                        for (int k = 0; k < 3; k++) s += d3[i, k] * b6[p, k, j];
                        dHq[i, j] = s;
                    }
                for (int a = 0; a < 12; a++)
                    for (int m = 0; m < gj; m++)
                    {
                        double s = 0.0;
                        for (int k = 0; k < 3; k++) s += b4[p, k, a] * dHq[k, m];
                        hqw[a, m] += s;
                    }
                for (int m = 0; m < gj; m++)
                    for (int n = 0; n < gj; n++)
                    {
                        double s = 0.0;
                        for (int k = 0; k < 3; k++) s += b6[p, k, m] * dHq[k, n];
                        hh[m, n] += s;
                    }
            }
            // Without drilling condensation, the drilling rows of Hqw are zeroed.
            if (!ItwCondenseDrilling)
            {
                for (int node = 0; node < 4; node++)
                    for (int m = 0; m < gj; m++)
                        hqw[3 * node + 2, m] = 0.0;
            }
            var inv = new double[gj, gj];
            // A singular or mis-sized hh, with a pivot below 1e-300, leaves the stiffness
            // uncondensed and B unmodified, as if every scale were 0.
            if (!InvertN(hh, inv))
            {
                if (kUnit != null) Array.Copy(k12, kUnit, k12.Length);
                if (bEff != null) Array.Copy(b4, bEff, b4.Length);
                return area;
            }
            // Per-column scales are the global or per-call scale times the E11, E22 and G12
            // factors.
            double iScaleE11 = iScale * FiniteScale(IncompatibleScaleE11);
            double iScaleE22 = iScale * FiniteScale(IncompatibleScaleE22);
            double iScaleG12 = iScale * FiniteScale(IncompatibleScaleG12);
            var scl = BuildEnrichmentScales(gj, iScaleE11, iScaleE22, iScaleG12, iScale);
            var qw = new double[gj, 12];
            for (int m = 0; m < gj; m++)
                for (int a = 0; a < 12; a++)
                {
                    if (!ItwCondenseDrilling && a % 3 == 2)
                    {
                        qw[m, a] = 0.0;
                        continue;
                    }
                    double s = 0.0;
                    // qw = (S̃ ∘ hh⁻¹)·hqwᵀ, where S̃[m,n] is the mean of the two column scales,
                    // which keeps the correction symmetric. For two columns scaled 1 and 0, the
                    // diagonals are weighted 1 and 0 and the cross entries 0.5.
                    for (int n = 0; n < gj; n++) s += 0.5 * (scl[m] + scl[n]) * inv[m, n] * hqw[a, n];
                    qw[m, a] = s;
                }
            if (kUnit != null)
            {
                for (int a = 0; a < 12; a++)
                    for (int b = 0; b < 12; b++)
                    {
                        double s = 0.0;
                        for (int m = 0; m < gj; m++)
                            s += hqw[a, m] * qw[m, b];
                        // With every scale 1 this is ordinary static condensation of the
                        // enrichment; with every scale 0 it returns the compatible k12.
                        kUnit[a, b] = k12[a, b] - s;
                    }
            }
            if (bEff != null)
            {
                for (int p = 0; p < 4; p++)
                    for (int k = 0; k < 3; k++)
                        for (int j = 0; j < 12; j++)
                        {
                            double s = 0.0;
                            for (int m = 0; m < gj; m++) s += b6[p, k, m] * qw[m, j];
                            // Effective B = B − B_alpha·qw, the strain left after the enrichment
                            // takes its share. The drilling penalty does not enter it.
                            bEff[p, k, j] = b4[p, k, j] - s;
                        }
            }
            return area;
        }

        /// <summary>
        /// Orders scales to match BuildIncompatibleB's columns. Four columns get [normal x, shear,
        /// shear, normal y]; six get the same followed by the two product columns at the plain
        /// scale; two get only the product columns. Any count other than 2 or 6 takes the
        /// four-entry form.
        /// </summary>
        private static double[] BuildEnrichmentScales(int nAlpha, double se11, double se22, double sg12, double itwScale)
        {
            if (nAlpha == 2)
                return new double[] { itwScale, itwScale };
            if (nAlpha == 6)
                return new double[] { se11, sg12, sg12, se22, itwScale, itwScale };
            return new double[] { se11, sg12, sg12, se22 };
        }

        /// <summary>Per-node edge tangent (cos, sin) for the Allman terms:
        /// mode 0 = traversal-aligned, mode 2 = pairwise-aligned, otherwise the baseline pattern.</summary>
        private static void AllmanEdgeTangents(out double c1, out double s1, out double c2, out double s2, out double c3, out double s3, out double c4, out double s4)
        {
            // Returns one unit vector (cos, sin) per node; each case uses only axis directions.
            // The baseline gives node 0 +y, node 1 +x, node 2 −y and node 3 −x.
            switch (AllmanTangentMode)
            {
                case 0: // traversal-aligned
                    c1 = 0; s1 = -1;
                    c2 = -1; s2 = 0;
                    c3 = 0; s3 = 1;
                    c4 = 1; s4 = 0; break;
                case 2: // pairwise-aligned
                    c1 = 0; s1 = -1;
                    c2 = 1; s2 = 0;
                    c3 = 0; s3 = 1;
                    c4 = -1; s4 = 0; break;
                default: // baseline
                    c1 = 0; s1 = 1;
                    c2 = 1; s2 = 0;
                    c3 = 0; s3 = -1;
                    c4 = -1; s4 = 0; break;
            }
        }

        /// <summary>
        /// Produces the Allman coefficients used by FillMembraneB and OmegaRowAt: a1–a8 act on u
        /// and a9–a16 on v. Node 0 uses a1 (side 0) and a2 (side 3); node 1 uses a3 (side 0) and a4
        /// (side 1); node 2 uses a5 (side 1) and a6 (side 2); node 3 uses a7 (side 2) and a8 (side
        /// 3). The v coefficients follow the same pattern offset by 8.
        /// </summary>
        private static void AllmanEdgeCoeffs(double dx, double dy, out double a1, out double a2, out double a3, out double a4, out double a5, out double a6, out double a7, out double a8, out double a9, out double a10, out double a11, out double a12, out double a13, out double a14, out double a15, out double a16)
        {
            // Without swapping, sides 0 and 2 (xi = ±1) run along y with length 2dy, and sides 1
            // and 3 run along x with length 2dx.
            double L12 = AllmanSwapEdgeLengths ? 2.0 * dx : 2.0 * dy;
            double L13 = AllmanSwapEdgeLengths ? 2.0 * dy : 2.0 * dx;
            double L23 = AllmanSwapEdgeLengths ? 2.0 * dx : 2.0 * dy;
            double L24 = AllmanSwapEdgeLengths ? 2.0 * dy : 2.0 * dx;
            AllmanEdgeTangents(out double c1, out double s1, out double c2, out double s2, out double c3, out double s3, out double c4, out double s4);
            if (UseAllmanHierarchical)
            {
                // Edge length / 8 times the tangent component, scaled per direction.
                double sc = AllmanScale;
                if (double.IsNaN(sc) || double.IsInfinity(sc) || sc < 0) sc = 1.0;
                double sV = AllmanScaleVertical;
                double sH = AllmanScaleHorizontal;
                if (double.IsNaN(sV) || double.IsInfinity(sV) || sV < 0) sV = 1.0;
                if (double.IsNaN(sH) || double.IsInfinity(sH) || sH < 0) sH = 1.0;
                double k12s = sc * sV;
                double k13s = sc * sH;
                // Example with baseline tangents, dx = 1, dy = 2 and all scales 1: a1 = 4·1/8 =
                // 0.5, a6 = −0.5, a10 = a12 = −0.25, and a2, a4, a9, a14 are 0. Baseline u terms
                // thus sit only on sides 0 and 2, and v terms only on sides 1 and 3.
                a1 = k12s * L12 * s1 / 8.0; a2 = k13s * (-L24 * s4 / 8.0);
                a4 = k13s * L13 * s2 / 8.0; a6 = k12s * L23 * s3 / 8.0;
                a9 = k12s * (-L12 * c1 / 8.0); a10 = k13s * L24 * c4 / 8.0;
                a12 = k13s * (-L13 * c2 / 8.0); a14 = k12s * (-L23 * c3 / 8.0);
            }
            else
            {
                a1 = a2 = a4 = a6 = a9 = a10 = a12 = a14 = 0.0;
            }
            bool sum1, sum2;
            if (AllmanPairingMode == 1) { sum1 = false; sum2 = true; }
            else if (AllmanPairingMode == 2) { sum1 = true; sum2 = false; }
            else { sum1 = UseAllmanSumForm; sum2 = UseAllmanSumForm; }
            // The coefficient for a side's second end node copies (sum form) or negates (default)
            // the first: a3 with a1 and a7 with a6 on sides 0 and 2; a5 with a4 and a8 with a2 on
            // sides 1 and 3; likewise for v. Pairing mode 1 negates on sides 0 and 2 and copies on
            // sides 1 and 3; mode 2 does the reverse.
            a3 = sum1 ? a1 : -a1; a7 = sum1 ? a6 : -a6;
            a11 = sum1 ? a9 : -a9; a15 = sum1 ? a14 : -a14;
            a5 = sum2 ? a4 : -a4; a8 = sum2 ? a2 : -a2;
            a13 = sum2 ? a12 : -a12; a16 = sum2 ? a10 : -a10;
        }

        /// <summary>Row of the drilling penalty term 0.5*(v_x - u_y) - theta at (xi,eta), bilinear Q4 plus Allman terms, ordering [ux,uy,theta] per node.</summary>
        private static void OmegaRowAt(double dx, double dy, double xi, double eta, double[] row, double[] rowA)
        {
            double jr = 1.0 / dx;
            double js = 1.0 / dy;
            var dNer = new double[4, 1]; var dNes = new double[4, 1];
            var dNehr = new double[4, 1]; var dNehs = new double[4, 1];
            ShapeDerivativesAt(xi, eta, dNer, dNes, dNehr, dNehs, 0);
            // Bilinear shape functions in corner order. N[p] weights node p's own rotation in the
            // penalty, so at the centre each is 0.25.
            var N = new double[4] { (1.0 + xi) * (1.0 + eta) / 4.0, (1.0 + xi) * (1.0 - eta) / 4.0,
                                     (1.0 - xi) * (1.0 - eta) / 4.0, (1.0 - xi) * (1.0 + eta) / 4.0 };
            double a1, a2, a3, a4, a5, a6, a7, a8, a9, a10, a11, a12, a13, a14, a15, a16;
            AllmanEdgeCoeffs(dx, dy, out a1, out a2, out a3, out a4, out a5, out a6, out a7, out a8, out a9, out a10, out a11, out a12, out a13, out a14, out a15, out a16);
            var coefXa = new double[4] { a1, a3, a5, a7 };
            var coefXb = new double[4] { a2, a4, a6, a8 };
            var coefYa = new double[4] { a9, a11, a13, a15 };
            var coefYb = new double[4] { a10, a12, a14, a16 };
            // The two sides adjoining node p (side k joins corners k and k+1), the same pairing
            // FillMembraneB uses.
            var edgeA = new int[4] { 0, 0, 1, 2 };
            var edgeB = new int[4] { 3, 1, 2, 3 };
            for (int p = 0; p < 4; p++)
            {
                // The rectangle maps with constant factors 1/dx and 1/dy, so physical derivatives
                // are simple rescalings.
                double ex = jr * dNer[p, 0];
                double ey = js * dNes[p, 0];
                row[3 * p] = -0.5 * ey;
                row[3 * p + 1] = 0.5 * ex;
                double spread = 0.0;
                if (HbOmegaIncludeAllman)
                {
                    // termA is ∂u/∂y and termB is ∂v/∂x of the Allman side-function field per unit
                    // nodal rotation, so spread is that field's share of 0.5(∂v/∂x − ∂u/∂y).
                    double termA = js * (coefXa[p] * dNehs[edgeA[p], 0] + coefXb[p] * dNehs[edgeB[p], 0]);
                    double termB = jr * (coefYa[p] * dNehr[edgeA[p], 0] + coefYb[p] * dNehr[edgeB[p], 0]);
                    spread = 0.5 * (termB - termA);
                }
                row[3 * p + 2] = spread - N[p];
            }
            if (rowA != null)
            {
                rowA[0] = 0; rowA[1] = -0.5 * js * (-2.0 * eta);
                rowA[2] = 0.5 * jr * (-2.0 * xi); rowA[3] = 0;
            }
        }

        /// <summary>Membrane B at the four Gauss points; returns the Jacobian determinant at the first Gauss point.</summary>
        internal static double BuildMembraneB(double dx, double dy, double[,,] b)
        {
            var nr = new double[] { G, G, -G, -G };
            var ns = new double[] { G, -G, -G, G };
            var dNr = new double[4, 4];
            var dNs = new double[4, 4];
            var dNhr = new double[4, 4];
            var dNhs = new double[4, 4];
            ShapeDerivatives(nr, ns, dNr, dNs, dNhr, dNhs);
            // Corner coordinates in the element's centred frame, in the node order used
            // throughout.
            double x1 = dx, x2 = dx, x3 = -dx, x4 = -dx;
            double y1 = dy, y2 = -dy, y3 = -dy, y4 = dy;
            double xr = dNr[0, 0] * x1 + dNr[1, 0] * x2 + dNr[2, 0] * x3 + dNr[3, 0] * x4;
            double xs = dNs[0, 0] * x1 + dNs[1, 0] * x2 + dNs[2, 0] * x3 + dNs[3, 0] * x4;
            double yr = dNr[0, 0] * y1 + dNr[1, 0] * y2 + dNr[2, 0] * y3 + dNr[3, 0] * y4;
            double ys = dNs[0, 0] * y1 + dNs[1, 0] * y2 + dNs[2, 0] * y3 + dNs[3, 0] * y4;
            // For this rectangle xr = dx, ys = dy and xs = yr = 0, so detjc = dx·dy at every point
            // and the inverse Jacobian is diag(1/dx, 1/dy). The first Gauss point alone is enough
            // because the map is affine.
            double detjc = xr * ys - yr * xs;
            double jm11 = ys / detjc;
            double jm12 = -yr / detjc;
            double jm21 = -xs / detjc;
            double jm22 = xr / detjc;
            double a1, a2, a3, a4, a5, a6, a7, a8, a9, a10, a11, a12, a13, a14, a15, a16;
            AllmanEdgeCoeffs(dx, dy, out a1, out a2, out a3, out a4, out a5, out a6, out a7, out a8, out a9, out a10, out a11, out a12, out a13, out a14, out a15, out a16);
            for (int p = 0; p < 4; p++)
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 12; j++)
                        b[p, i, j] = 0.0;
            // The whole array is zeroed first because FillMembraneB writes only the nonzero
            // entries.
            for (int k = 0; k < 4; k++) FillMembraneB(b, k, jm11, jm12, jm21, jm22,
                dNr, dNs, dNhr, dNhs, a1, a2, a3, a4, a5, a6, a7, a8, a9, a10, a11, a12, a13, a14, a15, a16);
            if (ApplyDrillingMeanSubtraction)
            {
                // Subtract the Gauss-point mean of the drilling columns, scaled by the factor
                // (clamped to [0,1]); the shear row is included only when MeanSubIncludeGamma.
                double fac = DrillingMeanSubFactor;
                // Example with fac = 1: drilling-column values 3, 1, 1, −1 at the four points have
                // mean 1 and become 2, 0, 0, −2. Their Gauss average is then zero.
                if (double.IsNaN(fac) || double.IsInfinity(fac) || fac < 0) fac = 1.0;
                if (fac > 1.0) fac = 1.0;
                // Only eps_x and eps_y are corrected by default; gamma_xy joins when
                // MeanSubIncludeGamma is set.
                int maxComp = MeanSubIncludeGamma ? 3 : 2;
                var bBar = new double[3, 12];
                var phiOf = new int[4] { 2, 5, 8, 11 };
                for (int k = 0; k < 4; k++)
                    foreach (int j in phiOf)
                        for (int r = 0; r < maxComp; r++)
                            bBar[r, j] += 0.25 * b[k, r, j];
                for (int k = 0; k < 4; k++)
                    foreach (int j in phiOf)
                        for (int r = 0; r < maxComp; r++)
                            b[k, r, j] -= fac * bBar[r, j];
            }
            // Returns dx·dy, which MembraneCore passes on as the integration factor.
            return detjc;
        }

        /// <summary>Incompatible-mode B at the four Gauss points: four bubble-derivative columns
        /// and/or two cross columns, chosen by IncompatibleEnrichment.</summary>
        internal static void BuildIncompatibleB(double dx, double dy, double[,,] ba)
        {
            var nr = new double[] { G, G, -G, -G };
            var ns = new double[] { G, -G, -G, G };
            double jr = 1.0 / dx, js = 1.0 / dy;
            int gj = ba.GetLength(2);
            // need64 adds the four single-direction columns first, and needCross adds the two
            // product columns after them.
            bool need64 = IncompatibleEnrichment != 1;
            bool needCross = IncompatibleEnrichment == 1 || IncompatibleEnrichment == 2;
            for (int k = 0; k < 4; k++)
            {
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < gj; j++)
                        ba[k, i, j] = 0.0;
                double xi = nr[k];
                double et = ns[k];
                int idx = 0;
                if (need64)
                {
                    // Derivatives of 1 − xi² along x and 1 − eta² along y. The four columns use
                    // them as eps_x from u, gamma from u, gamma from v and eps_y from v.
                    double h64 = jr * (-2.0 * xi);
                    double h42 = js * (-2.0 * et);
                    ba[k, 0, idx++] = h64;
                    ba[k, 2, idx++] = h42;
                    ba[k, 2, idx++] = h64;
                    ba[k, 1, idx++] = h42;
                }
                if (needCross)
                {
                    // x and y derivatives of (1 − xi²)(1 − eta²), first as a u mode (eps_x,
                    // gamma), then as a v mode (eps_y, gamma). At a Gauss point xi² = eta² = 1/3,
                    // so each factor is 2/3.
                    double hx = jr * (-2.0 * xi) * (1.0 - et * et);
                    double hy = js * (-2.0 * et) * (1.0 - xi * xi);
                    ba[k, 0, idx] = hx; ba[k, 2, idx] = hy; idx++;
                    ba[k, 1, idx] = hy; ba[k, 2, idx] = hx; idx++;
                }
            }
        }

        /// <summary>
        /// Fills b (4×3×12) with the condensed strain operator at the Gauss points and returns
        /// dx·dy. No stiffness is built, and the drilling ratio has no effect on the result.
        /// </summary>
        internal static double BuildMembraneBEffective(double dx, double dy, double nu, double[,,] b, double incompatibleModeScale = -1)
        {
            return MembraneCore(dx, dy, nu, null, b, incompatibleModeScale, -1.0);
        }

        /// <summary>Inverts a small square matrix; returns false if it is singular.</summary>
        private static bool Invert4(double[,] a, double[,] inv)
        {
            // Accepts any square size, since it forwards to InvertN.
            return InvertN(a, inv);
        }

        /// <summary>
        /// Gauss–Jordan elimination on [A | I] with partial pivoting. Returns false, leaving inv
        /// unwritten, when sizes mismatch or the best pivot in a column is below 1e-300; otherwise
        /// the right half becomes A⁻¹.
        /// </summary>
        private static bool InvertN(double[,] a, double[,] inv)
        {
            int n = a.GetLength(0);
            if (inv.GetLength(0) != n || a.GetLength(1) != n || inv.GetLength(1) != n) return false;
            var work = new double[n, 2 * n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++) work[i, j] = a[i, j];
                work[i, n + i] = 1.0;
            }
            for (int c = 0; c < n; c++)
            {
                int p = c;
                double best = Math.Abs(work[c, c]);
                for (int r = c + 1; r < n; r++) if (Math.Abs(work[r, c]) > best) { best = Math.Abs(work[r, c]); p = r; }
                if (best < 1e-300) return false;
                if (p != c)
                {
                    for (int j = 0; j < 2 * n; j++) { double t = work[c, j]; work[c, j] = work[p, j]; work[p, j] = t; }
                }
                double pivot = work[c, c];
                for (int j = 0; j < 2 * n; j++) work[c, j] /= pivot;
                for (int r = 0; r < n; r++)
                {
                    if (r == c) continue;
                    double f = work[r, c];
                    if (f == 0) continue;
                    for (int j = 0; j < 2 * n; j++) work[r, j] -= f * work[c, j];
                }
            }
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++) inv[i, j] = work[i, n + j];
            return true;
        }

        /// <summary>Mindlin plate B at the four Gauss points over [w,theta_x,theta_y] x 4 nodes: bending rows bb (3x12)
        /// and assumed shear rows bg (2x12); returns the Jacobian determinant at the first Gauss point.</summary>
        internal static double BuildPlateB(double dx, double dy, out double[][,] bb, out double[][,] bg)
        {
            var nr = new double[] { G, G, -G, -G };
            var ns = new double[] { G, -G, -G, G };
            var dNr = new double[4, 4];
            var dNs = new double[4, 4];
            var dNhr = new double[4, 4];
            var dNhs = new double[4, 4];
            ShapeDerivatives(nr, ns, dNr, dNs, dNhr, dNhs);
            double x1 = dx, x2 = dx, x3 = -dx, x4 = -dx;
            double y1 = dy, y2 = -dy, y3 = -dy, y4 = dy;
            double xr = dNr[0, 0] * x1 + dNr[1, 0] * x2 + dNr[2, 0] * x3 + dNr[3, 0] * x4;
            double xs = dNs[0, 0] * x1 + dNs[1, 0] * x2 + dNs[2, 0] * x3 + dNs[3, 0] * x4;
            double yr = dNr[0, 0] * y1 + dNr[1, 0] * y2 + dNr[2, 0] * y3 + dNr[3, 0] * y4;
            double ys = dNs[0, 0] * y1 + dNs[1, 0] * y2 + dNs[2, 0] * y3 + dNs[3, 0] * y4;
            double det = xr * ys - yr * xs;
            double jm11 = ys / det;
            double jm12 = -yr / det;
            double jm21 = -xs / det;
            double jm22 = xr / det;
            // Bending rows per Gauss point: kappa_x from column 3k+2, kappa_y from −(column 3k+1),
            // and twist from both. Column 3k holds w and has no bending term.
            bb = new double[4][,];
            for (int i = 0; i < 4; i++)
            {
                bb[i] = new double[3, 12];
                for (int k = 0; k < 4; k++)
                {
                    double hr = jm11 * dNr[k, i] + jm12 * dNs[k, i];
                    double hs = jm21 * dNr[k, i] + jm22 * dNs[k, i];
                    bb[i][0, 3 * k + 2] = hr;
                    bb[i][1, 3 * k + 1] = -hs;
                    bb[i][2, 3 * k + 1] = -hr;
                    bb[i][2, 3 * k + 2] = hs;
                }
            }
            var dNwr = new double[12];
            var dNws = new double[12];
            var ynr = new double[12];
            var ynsc = new double[12];
            // Fixed rows for the assumed shear. dNwr and ynr both hold the element-mean ∂w/∂x,
            // plus half of column 2 of corners 0 and 1 (side xi = +1) or of corners 2 and 3 (side
            // xi = −1). dNws and ynsc hold mean ∂w/∂y minus half of column 1 on side eta = +1 or
            // eta = −1.
            dNwr[0] = 1.0 / (4.0 * dx);
            dNwr[3] = 1.0 / (4.0 * dx);
            dNwr[6] = -1.0 / (4.0 * dx);
            dNwr[9] = -1.0 / (4.0 * dx);
            dNwr[2] = 0.5;
            dNwr[5] = 0.5;
            ynr[0] = 1.0 / (4.0 * dx);
            ynr[3] = 1.0 / (4.0 * dx);
            ynr[6] = -1.0 / (4.0 * dx);
            ynr[9] = -1.0 / (4.0 * dx);
            ynr[11] = 0.5;
            ynr[8] = 0.5;
            dNws[0] = 1.0 / (4.0 * dy);
            dNws[3] = -1.0 / (4.0 * dy);
            dNws[6] = -1.0 / (4.0 * dy);
            dNws[9] = 1.0 / (4.0 * dy);
            dNws[1] = -0.5;
            dNws[10] = -0.5;
            ynsc[0] = 1.0 / (4.0 * dy);
            ynsc[3] = -1.0 / (4.0 * dy);
            ynsc[6] = -1.0 / (4.0 * dy);
            ynsc[9] = 1.0 / (4.0 * dy);
            ynsc[4] = -0.5;
            ynsc[7] = -0.5;
            bg = new double[4][,];
            for (int ip = 0; ip < 4; ip++)
            {
                bg[ip] = new double[2, 12];
                double r = nr[ip];
                double s = ns[ip];
                // gamma_xz is blended linearly in xi between its xi = +1 and xi = −1 rows, and
                // gamma_yz in eta between its eta = +1 and eta = −1 rows.
                double nrM = 0.5 * (1.0 + r);
                double nrN = 0.5 * (1.0 - r);
                double wsM = 0.5 * (1.0 + s);
                double wsN = 0.5 * (1.0 - s);
                for (int k = 0; k < 12; k++)
                {
                    bg[ip][0, k] = nrM * dNwr[k] + nrN * ynr[k];
                    bg[ip][1, k] = wsM * dNws[k] + wsN * ynsc[k];
                }
            }
            return det;
        }

        /// <summary>
        /// Bending rigidity E t³/(12(1 − nu²)) with Poisson coupling and twist (1 − nu)/2, and
        /// transverse shear 5/6·G·t. For example, e = 210000, nu = 0.3 and t = 0.2 give 153.85 for
        /// bending and 13461.5 for shear before modifiers.
        /// </summary>
        internal static void PlateD(double e, double nu, double t, double[,] cb, double[,] cs,
            double propM11 = 1.0, double propM22 = 1.0, double propM12 = 1.0,
            double propV13 = 1.0, double propV23 = 1.0)
        {
            double scale = t * t * t * e / (12.0 * (1.0 - nu * nu));
            cb[0, 0] = scale;
            cb[0, 1] = scale * nu;
            cb[1, 0] = scale * nu;
            cb[1, 1] = scale;
            cb[0, 2] = 0.0;
            cb[1, 2] = 0.0;
            cb[2, 0] = 0.0;
            cb[2, 1] = 0.0;
            cb[2, 2] = scale * (1.0 - nu) / 2.0;
            double scaleShear = 5.0 * t * e / (12.0 * (1.0 + nu));
            if (ThickShearScale > 0 && Math.Abs(ThickShearScale - 1.0) > 1e-15)
                scaleShear *= ThickShearScale;
            cs[0, 0] = scaleShear;
            cs[1, 1] = scaleShear;
            cs[0, 1] = 0.0;
            cs[1, 0] = 0.0;
            ApplyPlatePropertyModifiers(cb, cs, propM11, propM22, propM12, propV13, propV23);
        }

        /// <summary>
        /// Clears the whole 3×3 first, because PlaneStressD writes only the nonzero entries.
        /// </summary>
        internal static void MembraneD(double e, double nu, double[,] d)
        {
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    d[i, j] = 0.0;
            PlaneStressD(d, e, nu);
        }

        /// <summary>
        /// Returns four 3×12 curvature rows over [w, col 1, col 2] per node, using the DKQ rows by
        /// default.
        /// </summary>
        internal static void BuildAcmPlateB(double dx, double dy, out double[][,] bb)
        {
            if (UseDkqThinPlate)
            {
                BuildDkqPlateB(dx, dy, out bb);
                return;
            }

            // ACM path: corner coordinates ±1 and the standard Gauss points, with each node's nine
            // entries taken from AcmCurvatureShapes with a = dx and b = dy.
            var nr = new double[] { 1, 1, -1, -1 };
            var ns = new double[] { 1, -1, -1, 1 };
            var gq = new double[] { +G, +G, -G, -G };
            var hq = new double[] { +G, -G, -G, +G };
            bb = new double[4][,];
            for (int gp = 0; gp < 4; gp++)
            {
                double xi = gq[gp];
                double eta = hq[gp];
                bb[gp] = new double[3, 12];
                for (int node = 0; node < 4; node++)
                {
                    double xiI = nr[node];
                    double etaI = ns[node];
                    AcmCurvatureShapes(xi, eta, xiI, etaI, dx, dy, out var kxw, out var kyw, out var kxyw, out var kxrx, out var kyrx, out var kxyrx, out var kxry, out var kyry, out var kxyry);
                    int c0 = 3 * node;
                    bb[gp][0, c0] = kxw;
                    bb[gp][1, c0] = kyw;
                    bb[gp][2, c0] = kxyw;

                    bb[gp][0, c0 + 1] = kxrx;
                    bb[gp][1, c0 + 1] = kyrx;
                    bb[gp][2, c0 + 1] = kxyrx;

                    bb[gp][0, c0 + 2] = kxry;
                    bb[gp][1, c0 + 2] = kyry;
                    bb[gp][2, c0 + 2] = kxyry;
                }
            }
        }

        /// <summary>
        /// Discrete-Kirchhoff rows. The beta_x and beta_y rotations at the four corners and four
        /// mid-sides are expressed as linear combinations of the 12 corner DOFs. These are
        /// interpolated with 8-node serendipity functions, and differentiated into curvatures at
        /// each Gauss point.
        /// </summary>
        internal static void BuildDkqPlateB(double dx, double dy, out double[][,] bb)
        {
            var nr = new double[] { 1, 1, -1, -1 };
            var ns = new double[] { 1, -1, -1, 1 };
            var gq = new double[] { +G, +G, -G, -G };
            var hq = new double[] { +G, -G, -G, +G };
            // Rotation rows per node (4 corners, 4 mid-sides): row 2*node = beta_x,
            // row 2*node+1 = beta_y, over the 12 corner DOFs.
            var e = new double[16, 12];
            for (int corner = 0; corner < 4; corner++)
            {
                e[2 * corner, 3 * corner + 2] = -1.0;     // beta_x = -theta_y
                e[2 * corner + 1, 3 * corner + 1] = 1.0;  // beta_y =  theta_x
            }
            var xiNode = new double[8];
            var etaNode = new double[8];
            for (int corner = 0; corner < 4; corner++)
            {
                xiNode[corner] = nr[corner];
                etaNode[corner] = ns[corner];
            }
            // Mid-side rotations: tangential part from the cubic deflection along the edge,
            // normal part linear between the two corners.
            for (int side = 0; side < 4; side++)
            {
                // Side k joins corner k to corner k+1, with side 3 wrapping to corner 0. Side 0
                // runs from (1,1) to (1,−1): lx = 0, ly = −2dy, len = 2dy, c = 0, s = −1, and its
                // mid node sits at (1, 0).
                int n0 = side;
                int n1 = (side + 1) % 4;
                xiNode[4 + side] = 0.5 * (nr[n0] + nr[n1]);
                etaNode[4 + side] = 0.5 * (ns[n0] + ns[n1]);
                double lx = (nr[n1] - nr[n0]) * dx;
                double ly = (ns[n1] - ns[n0]) * dy;
                double len = Math.Sqrt(lx * lx + ly * ly);
                double c = lx / len;
                double s = ly / len;
                var tangential = new double[12];
                var normal = new double[12];
                // The tangential mid-side rotation is 1.5(w1 − w0)/len − 0.25(beta_s0 + beta_s1),
                // and the normal one is the mean of the corner normal rotations. Here beta_s =
                // c·bx + s·by and beta_n = −s·bx + c·by.
                tangential[3 * n1] += 1.5 / len;
                tangential[3 * n0] -= 1.5 / len;
                foreach (int node in new[] { n0, n1 })
                {
                    for (int q = 0; q < 12; q++)
                    {
                        double bx = e[2 * node, q];
                        double by = e[2 * node + 1, q];
                        tangential[q] -= 0.25 * (c * bx + s * by);
                        normal[q] += 0.5 * (-s * bx + c * by);
                    }
                }
                int mid = 4 + side;
                for (int q = 0; q < 12; q++)
                {
                    // Turns the (tangential, normal) pair back into (beta_x, beta_y) by inverting
                    // the projection above.
                    e[2 * mid, q] = c * tangential[q] - s * normal[q];
                    e[2 * mid + 1, q] = s * tangential[q] + c * normal[q];
                }
            }
            bb = new double[4][,];
            for (int gp = 0; gp < 4; gp++)
            {
                double xi = gq[gp], eta = hq[gp];
                var curv = new double[3, 12];
                for (int node = 0; node < 8; node++)
                {
                    double dNdXi, dNdEta;
                    double xiI = xiNode[node];
                    double etaI = etaNode[node];
                    if (node < 4)
                    {
                        // Corner derivatives of (1 + xiI·xi)(1 + etaI·eta)(xiI·xi + etaI·eta −
                        // 1)/4.
                        dNdXi = 0.25 * xiI * (1.0 + etaI * eta) * (2.0 * xiI * xi + etaI * eta);
                        dNdEta = 0.25 * etaI * (1.0 + xiI * xi) * (xiI * xi + 2.0 * etaI * eta);
                    }
                    else if (xiI == 0.0)
                    {
                        // Mid nodes at xi = 0 (sides 1 and 3) use (1 − xi²)(1 + etaI·eta)/2; the
                        // rest, at eta = 0, use the transposed form. The exact comparison holds
                        // because mid coordinates are computed as 0.5·(1 + (−1)) = 0.
                        dNdXi = -xi * (1.0 + etaI * eta);
                        dNdEta = 0.5 * etaI * (1.0 - xi * xi);
                    }
                    else
                    {
                        dNdXi = 0.5 * xiI * (1.0 - eta * eta);
                        dNdEta = -eta * (1.0 + xiI * xi);
                    }
                    // kappa_x = ∂beta_x/∂x, kappa_y = ∂beta_y/∂y and the twist is ∂beta_x/∂y +
                    // ∂beta_y/∂x, summed over all eight nodes' rotation rows.
                    double dNdx = dNdXi / dx;
                    double dNdy = dNdEta / dy;
                    for (int dof = 0; dof < 12; dof++)
                    {
                        double bx = e[2 * node, dof];
                        double by = e[2 * node + 1, dof];
                        curv[0, dof] += dNdx * bx;
                        curv[1, dof] += dNdy * by;
                        curv[2, dof] += dNdy * bx + dNdx * by;
                    }
                }
                bb[gp] = curv;
            }
        }

        /// <summary>
        /// Thin-plate bending block: ΣBᵀ Cb B over the four Gauss points times dx·dy, followed by
        /// the theta-sense congruence. No transverse-shear stiffness is included.
        /// </summary>
        public static void FillAcmPlate12(double[,] k, double dx, double dy, double e, double nu, double t, int plateThetaSense = -1,
            double propM11 = 1.0, double propM22 = 1.0, double propM12 = 1.0,
            double propV13 = 1.0, double propV23 = 1.0)
        {
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    k[i, j] = 0.0;
            var cb = new double[3, 3];
            var cs = new double[2, 2];
            PlateD(e, nu, t, cb, cs, propM11, propM22, propM12, propV13, propV23);
            double[][,] bb;
            BuildAcmPlateB(dx, dy, out bb);
            double area = dx * dy;
            var unit = new double[12, 12];
            for (int p = 0; p < 4; p++)
            {
                var bpi = bb[p];
                var biT = Transpose(bpi);
                var tmp = new double[12, 3];
                Mul(biT, cb, tmp);
                var add = new double[12, 12];
                Mul(tmp, bpi, add);
                Add(unit, add);
            }
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    k[i, j] = area * unit[i, j];
            CongruencePlateThetaSign(k, plateThetaSense);
        }

        /// <summary>
        /// Unless the sense is 1, multiplies rows and columns 3n+1 and 3n+2 of every node by it.
        /// For −1 this flips the w–rotation couplings while rotation–rotation entries stay
        /// unchanged, because they are multiplied twice.
        /// </summary>
        private static void CongruencePlateThetaSign(double[,] k12, int sense = -1)
        {
            if (k12 == null) return;
            int s = sense;
            if (s == 1) return; // nominal
            for (int n = 0; n < 4; n++)
            {
                int iTy = 3 * n + 1;
                int iTx = 3 * n + 2;
                for (int j = 0; j < 12; j++)
                {
                    k12[j, iTy] *= s;
                    k12[j, iTx] *= s;
                }
                for (int i = 0; i < 12; i++)
                {
                    k12[iTy, i] *= s;
                    k12[iTx, i] *= s;
                }
            }
        }

        /// <summary>
        /// Curvature contributions of node (xiI, etaI) at (xi, eta) for its w and its two rotation
        /// DOFs. Reference second derivatives are divided by a², b² and a·b, and the twist is
        /// doubled. Each rotation DOF has one curvature entry fixed at 0.
        /// </summary>
        private static void AcmCurvatureShapes(double xi, double eta, double xiI, double etaI,
            double a, double b,
            out double kxw, out double kyw, out double kxyw,
            out double kxrx, out double kyrx, out double kxyrx,
            out double kxry, out double kyry, out double kxyry)
        {
            double u1 = 1.0 + xiI * xi;
            double u2 = 1.0 + etaI * eta;
            double u3 = 2.0 + xiI * xi + etaI * eta - xi * xi - eta * eta;
            double pw_xi = 0.125 * (2.0 * xiI * u2 * (xiI - 2.0 * xi) - 2.0 * u1 * u2);
            double pw_eta = 0.125 * (2.0 * etaI * u1 * (etaI - 2.0 * eta) - 2.0 * u1 * u2);
            double pw_xieta = 0.125 * (xiI * etaI * u3 + xiI * u2 * (etaI - 2.0 * eta) + u1 * etaI * (xiI - 2.0 * xi));
            kxw = pw_xi / (a * a);
            kyw = pw_eta / (b * b);
            kxyw = 2.0 * pw_xieta / (a * b);
            double e2 = eta * eta - 1.0;
            double pr_xi_coef = b * etaI / 8.0;
            double pr_xi_grad_xi = 0.0;
            double pr_xi_grad_eta = pr_xi_coef * u1 * (4.0 * eta * etaI + 2.0 * u2);
            double pr_xi_gradgrad = pr_xi_coef * xiI * (etaI * e2 + 2.0 * eta * u2);
            kxrx = pr_xi_grad_xi / (a * a);
            kyrx = pr_xi_grad_eta / (b * b);
            kxyrx = 2.0 * pr_xi_gradgrad / (a * b);
            double e1 = xi * xi - 1.0;
            double pr_eta_coef = a * xiI / 8.0;
            double pr_eta_grad_xi = pr_eta_coef * (4.0 * xi * xiI * u2 + 2.0 * u1 * u2);
            double pr_eta_grad_eta = 0.0;
            double pr_eta_gradgrad = pr_eta_coef * etaI * (xiI * e1 + 2.0 * xi * u1);
            kxry = pr_eta_grad_xi / (a * a);
            kyry = pr_eta_grad_eta / (b * b);
            kxyry = 2.0 * pr_eta_gradgrad / (a * b);
        }

        /// <summary>4-node Mindlin plate 12×12. plateThetaSense: +1 leaves the rotation DOFs as they are; -1 flips their sign.</summary>
        public static void FillPlate12(double[,] k, double dx, double dy, double e, double nu, double t, int plateThetaSense = -1,
            double propM11 = 1.0, double propM22 = 1.0, double propM12 = 1.0,
            double propV13 = 1.0, double propV23 = 1.0)
        {
            // Thick-plate block: bending from BuildPlateB's Gauss-point rows plus shear in the
            // selected mode, scaled by detJ = dx·dy, then sign-adjusted like the thin plate.
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    k[i, j] = 0.0;

            var cb = new double[3, 3];
            var cs = new double[2, 2];
            PlateD(e, nu, t, cb, cs, propM11, propM22, propM12, propV13, propV23);
            double[][,] bb;
            double[][,] bg;
            double detJ = BuildPlateB(dx, dy, out bb, out bg);
            var unit = new double[12, 12];
            for (int p = 0; p < 4; p++)
            {
                var bb4 = Transpose(bb[p]);
                var tmp = new double[12, 3];
                Mul(bb4, cb, tmp);
                var add = new double[12, 12];
                Mul(tmp, bb[p], add);
                Add(unit, add);
            }
            string shearMode = (ThickShearMode ?? "mitc").Trim().ToLowerInvariant();
            if (shearMode == "sri")
            {
                // Displacement shear B at the element centre, weighted by 4 (one-point rule).
                var bSri = new double[2, 12];
                // One centre point with weight 4, the full reference-square area, which softens
                // shear compared with the 2×2 rule.
                BuildDisplacementShearB(dx, dy, 0, 0, bSri);
                var bSriT = Transpose(bSri);
                var tmp = new double[12, 2];
                Mul(bSriT, cs, tmp);
                var add = new double[12, 12];
                Mul(tmp, bSri, add);
                for (int i = 0; i < 12; i++)
                    for (int j = 0; j < 12; j++)
                        unit[i, j] += 4.0 * add[i, j];
            }
            else if (shearMode == "full")
            {
                // Full 2×2 displacement shear; each point has weight 1.
                var gq = new double[] { +G, +G, -G, -G };
                var hq = new double[] { +G, -G, -G, +G };
                for (int p = 0; p < 4; p++)
                {
                    var bsp = new double[2, 12];
                    BuildDisplacementShearB(dx, dy, gq[p], hq[p], bsp);
                    var bspT = Transpose(bsp);
                    var tmp = new double[12, 2];
                    Mul(bspT, cs, tmp);
                    var add = new double[12, 12];
                    Mul(tmp, bsp, add);
                    Add(unit, add);
                }
            }
            else
            {
                // Any other mode text uses the assumed-strain rows from BuildPlateB.
                for (int p = 0; p < 4; p++)
                {
                    var bgp = Transpose(bg[p]);
                    var tmp = new double[12, 2];
                    Mul(bgp, cs, tmp);
                    var add = new double[12, 12];
                    Mul(tmp, bg[p], add);
                    Add(unit, add);
                }
            }
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    k[i, j] = detJ * unit[i, j];
            CongruencePlateThetaSign(k, plateThetaSense);
        }

        /// <summary>Displacement-based transverse shear B (2×12) at (xi,eta) from the bilinear
        /// deflection and rotations; row order [gamma_xz; gamma_yz].</summary>
        internal static void BuildDisplacementShearB(double dx, double dy, double xi, double eta, double[,] bg)
        {
            var nr = new double[] { 1, 1, -1, -1 };
            var ns = new double[] { 1, -1, -1, 1 };
            for (int k = 0; k < 4; k++)
            {
                // gamma_xz = ∂w/∂x + N·(col 2) and gamma_yz = ∂w/∂y − N·(col 1), with the same
                // rotation signs as the bending rows. For example, at the centre each N is 0.25
                // and ∂N/∂x = ±1/(4dx).
                double ni = 0.25 * (1.0 + nr[k] * xi) * (1.0 + ns[k] * eta);
                double nrk = 0.25 * nr[k] * (1.0 + ns[k] * eta) / dx;
                double wsk = 0.25 * ns[k] * (1.0 + nr[k] * xi) / dy;
                int c = 3 * k;
                bg[0, c + 0] = nrk; bg[0, c + 1] = 0.0; bg[0, c + 2] = ni;
                bg[1, c + 0] = wsk; bg[1, c + 1] = -ni; bg[1, c + 2] = 0.0;
            }
        }

        /// <summary>
        /// Congruence with square roots, so D11 scales by f11, D22 by f22, D33 by f12, and D12 by
        /// √(f11·f22). For example, f11 = 4, f22 = 1 doubles D12. Non-positive factors count as 1.
        /// </summary>
        internal static void ApplyMembranePropertyModifiers(double[,] d, double f11, double f22, double f12)
        {
            if (d == null) return;
            double s1 = f11 > 0 ? Math.Sqrt(f11) : 1.0;
            double s2 = f22 > 0 ? Math.Sqrt(f22) : 1.0;
            double s12 = f12 > 0 ? Math.Sqrt(f12) : 1.0;
            var scale = new[] { s1, s2, s12 };
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    d[i, j] *= scale[i] * scale[j];
        }

        /// <summary>
        /// m12 scales the Poisson coupling and the twist together. v13 and v23 scale the two shear
        /// moduli. Factors that are non-positive or exactly 1 change nothing.
        /// </summary>
        internal static void ApplyPlatePropertyModifiers(double[,] cb, double[,] cs,
            double m11, double m22, double m12, double v13, double v23)
        {
            if (cb != null)
            {
                if (m11 > 0 && m11 != 1.0) cb[0, 0] *= m11;
                if (m22 > 0 && m22 != 1.0) cb[1, 1] *= m22;
                if (m12 > 0 && m12 != 1.0)
                {
                    cb[0, 1] *= m12;
                    cb[1, 0] *= m12;
                    cb[2, 2] *= m12;
                }
            }
            if (cs != null)
            {
                if (v13 > 0 && v13 != 1.0) cs[0, 0] *= v13;
                if (v23 > 0 && v23 != 1.0) cs[1, 1] *= v23;
            }
        }

        /// <summary>
        /// Writes only the nonzero plane-stress entries, so the other four must already be zero.
        /// Both MembraneCore and MembraneD ensure this.
        /// </summary>
        private static void PlaneStressD(double[,] d, double e, double nu)
        {
            double c = e / (1.0 - nu * nu);
            d[0, 0] = c;
            d[0, 1] = c * nu;
            d[1, 0] = c * nu;
            d[1, 1] = c;
            d[2, 2] = c * (1.0 - nu) / 2.0;
        }

        /// <summary>
        /// Evaluates the derivatives at each given point, one column per point, so dNr[node,
        /// point].
        /// </summary>
        private static void ShapeDerivatives(double[] nr, double[] ns, double[,] dNr, double[,] dNs, double[,] dNhr, double[,] dNhs)
        {
            for (int k = 0; k < 4; k++)
            {
                double xiI = nr[k];
                double etaI = ns[k];
                ShapeDerivativesAt(xiI, etaI, dNr, dNs, dNhr, dNhs, k);
            }
        }

        private static void ShapeDerivativesAt(double xi, double eta, double[,] dNr, double[,] dNs, double[,] dNhr, double[,] dNhs, int k)
        {
                // dNhr and dNhs are derivatives of the side functions (1+xi)(1−eta²)/2,
                // (1−xi²)(1−eta)/2, (1−xi)(1−eta²)/2 and (1−xi²)(1+eta)/2 for sides 0–3. Each is
                // zero at the corners and 1 at its side midpoint.
                dNhr[0, k] = (1.0 - eta * eta) / 2.0;
                dNhr[1, k] = -xi * (1.0 - eta);
                dNhr[2, k] = -(1.0 - eta * eta) / 2.0;
                dNhr[3, k] = -xi * (1.0 + eta);
                dNhs[0, k] = -eta * (1.0 + xi);
                dNhs[1, k] = -(1.0 - xi * xi) / 2.0;
                dNhs[2, k] = -eta * (1.0 - xi);
                dNhs[3, k] = (1.0 - xi * xi) / 2.0;
                // Bilinear shape derivatives in corner order, stored in column k.
                dNr[0, k] = (1.0 + eta) / 4.0;
                dNr[1, k] = (1.0 - eta) / 4.0;
                dNr[2, k] = -(1.0 - eta) / 4.0;
                dNr[3, k] = -(1.0 + eta) / 4.0;
                dNs[0, k] = (1.0 + xi) / 4.0;
                dNs[1, k] = -(1.0 + xi) / 4.0;
                dNs[2, k] = -(1.0 - xi) / 4.0;
                dNs[3, k] = (1.0 - xi) / 4.0;
        }

        private static void FillMembraneB(double[,,] b, int i, double j11, double j12, double j21, double j22,
            double[,] dNr, double[,] dNs, double[,] dNhr, double[,] dNhs,
            double a1, double a2, double a3, double a4, double a5, double a6, double a7, double a8, double a9, double a10, double a11, double a12, double a13, double a14, double a15, double a16)
        {
            // Row 0 is eps_x, row 1 eps_y and row 2 gamma_xy at Gauss point i. Drilling column
            // 3n+2 combines the two side functions adjoining node n with that node's Allman
            // coefficients: the u part goes into eps_x, the v part into eps_y, and both into
            // gamma.
            b[i, 0, 0] = j11 * dNr[0, i] + j12 * dNs[0, i];
            b[i, 0, 2] = j11 * (a1 * dNhr[0, i] + a2 * dNhr[3, i]) + j12 * (a1 * dNhs[0, i] + a2 * dNhs[3, i]);
            b[i, 0, 3] = j11 * dNr[1, i] + j12 * dNs[1, i];
            b[i, 0, 5] = j11 * (a3 * dNhr[0, i] + a4 * dNhr[1, i]) + j12 * (a3 * dNhs[0, i] + a4 * dNhs[1, i]);
            b[i, 0, 6] = j11 * dNr[2, i] + j12 * dNs[2, i];
            b[i, 0, 8] = j11 * (a5 * dNhr[1, i] + a6 * dNhr[2, i]) + j12 * (a5 * dNhs[1, i] + a6 * dNhs[2, i]);
            b[i, 0, 9] = j11 * dNr[3, i] + j12 * dNs[3, i];
            b[i, 0, 11] = j11 * (a7 * dNhr[2, i] + a8 * dNhr[3, i]) + j12 * (a7 * dNhs[2, i] + a8 * dNhs[3, i]);
            b[i, 1, 1] = j21 * dNr[0, i] + j22 * dNs[0, i];
            b[i, 1, 2] = j21 * (a9 * dNhr[0, i] + a10 * dNhr[3, i]) + j22 * (a9 * dNhs[0, i] + a10 * dNhs[3, i]);
            b[i, 1, 4] = j21 * dNr[1, i] + j22 * dNs[1, i];
            b[i, 1, 5] = j21 * (a11 * dNhr[0, i] + a12 * dNhr[1, i]) + j22 * (a11 * dNhs[0, i] + a12 * dNhs[1, i]);
            b[i, 1, 7] = j21 * dNr[2, i] + j22 * dNs[2, i];
            b[i, 1, 8] = j21 * (a13 * dNhr[1, i] + a14 * dNhr[2, i]) + j22 * (a13 * dNhs[1, i] + a14 * dNhs[2, i]);
            b[i, 1, 10] = j21 * dNr[3, i] + j22 * dNs[3, i];
            b[i, 1, 11] = j21 * (a15 * dNhr[2, i] + a16 * dNhr[3, i]) + j22 * (a15 * dNhs[2, i] + a16 * dNhs[3, i]);
            // Gamma rows reuse the normal-strain entries with u and v swapped.
            b[i, 2, 0] = b[i, 1, 1];
            b[i, 2, 1] = b[i, 0, 0];
            b[i, 2, 2] = j21 * (a1 * dNhr[0, i] + a2 * dNhr[3, i]) + j22 * (a1 * dNhs[0, i] + a2 * dNhs[3, i]) + j11 * (a9 * dNhr[0, i] + a10 * dNhr[3, i]) + j12 * (a9 * dNhs[0, i] + a10 * dNhs[3, i]);
            b[i, 2, 3] = b[i, 1, 4];
            b[i, 2, 4] = b[i, 0, 3];
            b[i, 2, 5] = j21 * (a3 * dNhr[0, i] + a4 * dNhr[1, i]) + j22 * (a3 * dNhs[0, i] + a4 * dNhs[1, i]) + j11 * (a11 * dNhr[0, i] + a12 * dNhr[1, i]) + j12 * (a11 * dNhs[0, i] + a12 * dNhs[1, i]);
            b[i, 2, 6] = b[i, 1, 7];
            b[i, 2, 7] = b[i, 0, 6];
            b[i, 2, 8] = j21 * (a5 * dNhr[1, i] + a6 * dNhr[2, i]) + j22 * (a5 * dNhs[1, i] + a6 * dNhs[2, i]) + j11 * (a13 * dNhr[1, i] + a14 * dNhr[2, i]) + j12 * (a13 * dNhs[1, i] + a14 * dNhs[2, i]);
            b[i, 2, 9] = b[i, 1, 10];
            b[i, 2, 10] = b[i, 0, 9];
            b[i, 2, 11] = j21 * (a7 * dNhr[2, i] + a8 * dNhr[3, i]) + j22 * (a7 * dNhs[2, i] + a8 * dNhs[3, i]) + j11 * (a15 * dNhr[2, i] + a16 * dNhr[3, i]) + j12 * (a15 * dNhs[2, i] + a16 * dNhs[3, i]);
        }

        private static void Mul(double[,] a, double[,] b, double[,] c)
        {
            // Writes c = a·b, overwriting c. Loop bounds come from a's rows, a's columns and b's
            // columns, so c must be at least that large.
            int ai = a.GetLength(0);
            int ak = a.GetLength(1);
            int bk = b.GetLength(1);
            for (int i = 0; i < ai; i++)
            {
                for (int j = 0; j < bk; j++)
                {
                    double s = 0.0;
                    for (int k = 0; k < ak; k++) s += a[i, k] * b[k, j];
                    c[i, j] = s;
                }
            }
        }

        private static void Add(double[,] a, double[,] b)
        {
            // Adds b into a entry by entry over a's size.
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    a[i, j] += b[i, j];
        }

        private static double[,] Transpose(double[,] a)
        {
            // Returns a new array; the input is left unchanged.
            int nrow = a.GetLength(0);
            int ncol = a.GetLength(1);
            var t = new double[ncol, nrow];
            for (int i = 0; i < nrow; i++)
                for (int j = 0; j < ncol; j++)
                    t[j, i] = a[i, j];
            return t;
        }
    }
}
