/*
 * Turns shell element results into values and text for display. The results are eight membrane,
 * bending and transverse-shear resultants per point, held in SI units. RecoverQuadNodal builds
 * those resultants at the 2x2 Gauss points of a four-node element from local displacements and
 * extrapolates them to the corners. Component and ToDisplay reduce the stored arrays to one chosen
 * component: a resultant, a face stress or a face strain. The name, unit and format helpers label
 * that value using the DisplayUnits state. Resultant, stress and strain component indices share
 * one numbering for 0 to 8, so the same comp value picks matching columns in each view.
 */
using System;

namespace MIBEZO.Analysis
{
    /// <summary>Shell element force/stress/strain recovery and display formatting. Base resultants are in SI before display conversion.</summary>
    public static class ShellForceKernel
    {
        // ---------- forces ----------
        public const int F11 = 0, F22 = 1, F12 = 2, M11 = 3, M22 = 4, M12 = 5, V13 = 6, V23 = 7, BaseCount = 8;

        // ---------- components ----------
        public const int CompF11 = 0, CompF22 = 1, CompF12 = 2, CompFMax = 3, CompFMin = 4, CompFVM = 5;
        /// <summary>
        /// Transverse shear components sit at 6 to 8, which is also where the stress and strain
        /// views put S13, S23 and SMaxV, so one comp index stays meaningful when the view changes.
        /// </summary>
        public const int CompV13 = 6, CompV23 = 7, CompVMax = 8;
        /// <summary>
        /// Moment components start at 9 and end at 13; IsMomentComponent relies on this block
        /// staying contiguous.
        /// </summary>
        public const int CompM11 = 9, CompM22 = 10, CompM12 = 11, CompMMax = 12, CompMMin = 13;
        /// <summary>
        /// Sizes ComponentNames. ComponentName falls back to index 0 for anything outside 0 to 13.
        /// </summary>
        public const int CompCount = 14;

        // ---------- views ----------
        public const int OutResultant = 0, OutStress = 1, OutStrain = 2;
        /// <summary>
        /// The stress and strain views have only 9 components, with no moment block. Both
        /// StressNames and StrainNames must keep this length.
        /// </summary>
        public const int StressCount = 9;

        /// <summary>
        /// Works on the resultant comp numbering only; in the stress and strain views, indices 9 to
        /// 13 do not exist.
        /// </summary>
        public static bool IsMomentComponent(int comp) => comp >= CompM11 && comp <= CompMMin;

        /// <summary>Resultant component from base[0..7].</summary>
        public static double Component(double[] b, int comp)
        {
            // A null or short array gives 0 rather than throwing, so callers can pass missing
            // results straight through.
            if (b == null || b.Length < BaseCount) return 0;
            switch (comp)
            {
                case CompF11: return b[F11];
                case CompF22: return b[F22];
                case CompF12: return b[F12];
                // In-plane principal values come from the Mohr circle of (F11, F22, F12). For
                // example, (10, 2, 3) gives a centre of 6 and a radius of 5, so FMax is 11 and
                // FMin is 1.
                case CompFMax: return Principal(b[F11], b[F22], b[F12], max: true);
                case CompFMin: return Principal(b[F11], b[F22], b[F12], max: false);
                case CompFVM:
                    // Plane von Mises combination of the membrane resultants. Math.Max guards
                    // against a tiny negative value from rounding before the square root.
                    return Math.Sqrt(Math.Max(0, b[F11] * b[F11] - b[F11] * b[F22] + b[F22] * b[F22] + 3 * b[F12] * b[F12]));
                case CompV13: return b[V13];
                case CompV23: return b[V23];
                // Resultant transverse shear is the vector magnitude of V13 and V23. It is never
                // negative.
                case CompVMax: return Math.Sqrt(b[V13] * b[V13] + b[V23] * b[V23]);
                case CompM11: return b[M11];
                case CompM22: return b[M22];
                case CompM12: return b[M12];
                case CompMMax: return Principal(b[M11], b[M22], b[M12], max: true);
                case CompMMin: return Principal(b[M11], b[M22], b[M12], max: false);
            }
            // An unknown component index yields 0.
            return 0;
        }

        /// <summary>
        /// Returns the Mohr-circle centre plus or minus the radius. s12 must be the tensor shear,
        /// which is why the strain callers pass half the engineering shear.
        /// </summary>
        static double Principal(double s11, double s22, double s12, bool max)
        {
            double avg = 0.5 * (s11 + s22), rad = Math.Sqrt(0.25 * (s11 - s22) * (s11 - s22) + s12 * s12);
            return max ? avg + rad : avg - rad;
        }

        public static readonly string[] StressNames = { "S11", "S22", "S12", "SMax", "SMin", "SVM", "S13", "S23", "SMaxV" };
        public static readonly string[] StrainNames = { "E11", "E22", "E12", "EMax", "EMin", "EVM", "G13", "G23", "GMaxV" };

        /// <summary>
        /// kind chooses the name table and any out-of-range comp is clamped to 0. Any kind other
        /// than stress or strain, including unknown values, uses the resultant names.
        /// </summary>
        public static string ComponentName(int kind, int comp)
        {
            if (kind == OutStress) { if (comp < 0 || comp >= StressCount) comp = 0; return StressNames[comp]; }
            if (kind == OutStrain) { if (comp < 0 || comp >= StressCount) comp = 0; return StrainNames[comp]; }
            if (comp < 0 || comp >= CompCount) comp = 0;
            return ComponentNames[comp];
        }

        public static readonly string[] ComponentNames =
            { "F11", "F22", "F12", "FMax", "FMin", "FVM", "V13", "V23", "VMax", "M11", "M22", "M12", "MMax", "MMin" };

        /// <summary>
        /// Stress and strain labels ignore comp. For resultants, the factory setting gives fixed
        /// kN/m or kN·m/m labels that match the 1e-3 scaling in ToDisplay. Otherwise the label
        /// comes from DisplayUnits.
        /// </summary>
        public static string UnitLabel(int kind, int comp)
        {
            if (kind == OutStress) return DisplayUnits.Label(DisplayQty.Stress);
            if (kind == OutStrain) return DisplayUnits.Label(DisplayQty.Strain);
            DisplayQty q = IsMomentComponent(comp) ? DisplayQty.MomentPerLength : DisplayQty.ForcePerLength;
            if (DisplayUnits.IsFactory(q)) return IsMomentComponent(comp) ? "kN·m/m" : "kN/m";
            return DisplayUnits.Label(q);
        }

        /// <summary>
        /// Strain is always shown with 6 decimals, whatever the caller asks. A negative request is
        /// clamped to 0.
        /// </summary>
        public static int DisplayDecimals(int kind, int defaultDecimals)
        {
            if (kind == OutStrain) return 6;
            return defaultDecimals < 0 ? 0 : defaultDecimals;
        }

        /// <summary>Formats a value already in the current display unit (factory: kN/m).</summary>
        public static string FormatDisplay(double value, int kind, int defaultDecimals)
        {
            // Passes comp = -1, so a resultant is always treated as force per length here, even
            // for a moment value.
            return FormatDisplay(value, kind, defaultDecimals, -1);
        }

        public static string FormatDisplay(double value, int kind, int defaultDecimals, int comp)
        {
            DisplayQty q = DisplayQty.ForcePerLength;
            if (kind == OutStrain) q = DisplayQty.Strain;
            else if (kind == OutStress) q = DisplayQty.Stress;
            else if (comp >= 0 && IsMomentComponent(comp)) q = DisplayQty.MomentPerLength;
            // The factory path rounds the number itself. Strain also gets a fixed six-decimal
            // pattern so small values like 0.000012 do not collapse. Other units are formatted by
            // DisplayUnits.
            if (DisplayUnits.IsFactory(q))
            {
                int d = DisplayDecimals(kind, defaultDecimals);
                if (kind == OutStrain) return Math.Round(value, d).ToString("0.000000");
                return Math.Round(value, d).ToString();
            }
            return DisplayUnits.FormatAlready(q, value);
        }

        /// <summary>Stored resultant in SI (N/m, N·m/m) → factory or target display unit, with label.</summary>
        public static string FormatStoredResultant(int baseIndex, double solverValue, int defaultDecimals)
        {
            // Only base indices 3 to 5 (M11, M22, M12) are moments. Shear V13 and V23 count as
            // force per length.
            bool moment = baseIndex >= M11 && baseIndex <= M12;
            // SI to kN conversion. For example, 12500 N/m becomes 12.5 kN/m. FromBaseline is given
            // this kN value, as in ToDisplay.
            double kn = solverValue * 0.001;
            DisplayQty q = moment ? DisplayQty.MomentPerLength : DisplayQty.ForcePerLength;
            string label = DisplayUnits.IsFactory(q) ? (moment ? "kN·m/m" : "kN/m") : DisplayUnits.Label(q);
            string num = DisplayUnits.IsFactory(q)
                ? Math.Round(kn, defaultDecimals < 0 ? 0 : defaultDecimals).ToString()
                : DisplayUnits.FormatAlready(q, DisplayUnits.FromBaseline(q, kn));
            return num + " " + label;
        }

        /// <summary>Display value of a component. For strain, bStrain (membrane strains, curvatures, transverse shear strains) is used when given; otherwise strains come from the face stresses via Hooke's law.</summary>
        public static double ToDisplay(double[] b, int kind, int comp, double t, double young, double nu, int faceSign, double[] bStrain = null)
        {
            // Returns 0 for missing base data, even when a separate strain array is given.
            if (b == null || b.Length < BaseCount) return 0;
            if (kind != OutStress && kind != OutStrain)
            {
                // Resultant view: the component in SI is scaled to kN units and then, when the
                // unit is not the factory one, converted through DisplayUnits.
                double vn = Component(b, comp) * 1e-3;      // N or N·m per m → kN or kN·m per m
                DisplayQty q = IsMomentComponent(comp) ? DisplayQty.MomentPerLength : DisplayQty.ForcePerLength;
                return DisplayUnits.IsFactory(q) ? vn : DisplayUnits.FromBaseline(q, vn);
            }
            // A full strain array takes priority over deriving strain from stress, so young and nu
            // are then not used.
            if (kind == OutStrain && bStrain != null && bStrain.Length >= ShellForceKernel.BaseCount)
                return FaceStrainComponent(bStrain, t, faceSign, comp);
            double s11, s22, s12, s13, s23;
            FaceStress(b, t, faceSign, out s11, out s22, out s12, out s13, out s23);
            // Strain from stress comes back as a pure ratio, with no DisplayUnits conversion.
            if (kind == OutStrain) return StrainComponent(s11, s22, s12, s13, s23, young, nu, comp);
            // Stress goes from Pa to MPa before any display conversion, so MPa is the stress
            // baseline that FromBaseline expects.
            double vp = StressComponent(s11, s22, s12, s13, s23, comp) * 1e-6; // Pa → MPa
            return DisplayUnits.IsFactory(DisplayQty.Stress) ? vp : DisplayUnits.FromBaseline(DisplayQty.Stress, vp);
        }

        /// <summary>Face strain from the element strain field: membrane strain plus face offset times curvature; E12 is the engineering shear strain.</summary>
        public static double FaceStrainComponent(double[] bStrain, double t, int faceSign, int comp)
        {
            if (bStrain == null || bStrain.Length < ShellForceKernel.BaseCount) return 0;
            // The face offset has the same sign rule as FaceStress: faceSign of zero or more takes
            // -t/2 and a negative faceSign takes +t/2. The strain and stress views therefore read
            // the same face.
            double ch = (faceSign >= 0 ? -0.5 : 0.5) * t;
            // bStrain uses the base column layout: membrane strains at 0 to 2, curvatures at 3 to
            // 5 and transverse shear strains at 6 and 7. This matches nodalStrain from
            // RecoverQuadNodal.
            double ea = bStrain[0] + ch * bStrain[3], eb = bStrain[1] + ch * bStrain[4], gab = bStrain[2] + ch * bStrain[5];
            double g13 = bStrain[6], g23 = bStrain[7];
            switch (comp)
            {
                case 0: return ea;   // E11
                case 1: return eb;   // E22
                case 2: return gab;  // E12 (engineering)
                // Principal strains use half of gab, because the Mohr circle needs tensor shear
                // rather than engineering shear.
                case 3: return Principal(ea, eb, 0.5 * gab, max: true);
                case 4: return Principal(ea, eb, 0.5 * gab, max: false);
                // Strain analogue of the von Mises form, with 0.25·gab² as the squared tensor
                // in-plane shear plus the transverse shear terms.
                case 5: return Math.Sqrt(Math.Max(0, ea * ea - ea * eb + eb * eb + 3 * (0.25 * gab * gab + g13 * g13 + g23 * g23)));
                case 6: return g13;  // G13
                case 7: return g23;  // G23
                case 8: return Math.Sqrt(g13 * g13 + g23 * g23);
            }
            // An index outside 0 to 8 falls back to E11.
            return ea;
        }

        /// <summary>
        /// Outputs the in-plane face stress as N/t ± 6M/t². For example, t = 0.2, N = 100 and M = 2
        /// give 500 ∓ 300: 200 when faceSign ≥ 0 and 800 when it is negative. Transverse shear is
        /// the average V/t, with no parabolic peak.
        /// </summary>
        public static void FaceStress(double[] b, double t, int faceSign, out double s11, out double s22, out double s12, out double s13, out double s23)
        {
            s11 = s22 = s12 = s13 = s23 = 0;
            // All outputs stay 0 for missing data or a thickness below 1e-12, which avoids
            // dividing by zero.
            if (b == null || b.Length < BaseCount || t < 1e-12) return;
            double k = (faceSign >= 0 ? -6.0 : 6.0) / (t * t);
            s11 = b[F11] / t + k * b[M11];
            s22 = b[F22] / t + k * b[M22];
            s12 = b[F12] / t + k * b[M12];
            s13 = b[V13] / t;
            s23 = b[V23] / t;
        }

        public static double StressComponent(double s11, double s22, double s12, double s13, double s23, int comp)
        {
            switch (comp)
            {
                case 0: return s11;
                case 1: return s22;
                case 2: return s12;
                case 3: return Principal(s11, s22, s12, true);
                case 4: return Principal(s11, s22, s12, false);
                // Full von Mises stress, including the transverse shear stresses. This differs
                // from the membrane-only form in Component.
                case 5: return Math.Sqrt(Math.Max(0, s11 * s11 - s11 * s22 + s22 * s22 + 3 * (s12 * s12 + s13 * s13 + s23 * s23)));
                case 6: return s13;
                case 7: return s23;
                case 8: return Math.Sqrt(s13 * s13 + s23 * s23);
                // Unknown indices return S11, matching FaceStrainComponent.
                default: return s11;
            }
        }

        /// <summary>Small-strain engineering strains (E11,E22,E12,principals,G13,G23,GMaxV).</summary>
        static double StrainComponent(double s11, double s22, double s12, double s13, double s23, double young, double nu, int comp)
        {
            // Returns 0 when E < 1 or G < 1, so missing or placeholder material data shows zero
            // strain instead of infinities.
            if (young < 1.0) return 0;
            double g = young / (2.0 * (1.0 + nu));
            if (g < 1.0) return 0;
            double e11 = (s11 - nu * s22) / young;
            double e22 = (s22 - nu * s11) / young;
            // Shear strains are engineering values (stress / G). G = E / (2(1 + ν)); for example,
            // E = 200e9 and ν = 0.3 give G ≈ 76.9e9.
            double e12 = s12 / g;
            double g13 = s13 / g;
            double g23 = s23 / g;
            switch (comp)
            {
                case 0: return e11;
                case 1: return e22;
                case 2: return e12;
                case 3: return Principal(e11, e22, 0.5 * e12, max: true);
                case 4: return Principal(e11, e22, 0.5 * e12, max: false);
                // Index 5 is the von Mises stress in StressComponent. Dividing it by E gives an
                // equivalent strain, not the strain-based form in FaceStrainComponent.
                case 5: return StressComponent(s11, s22, s12, s13, s23, CompFVM) / young;
                case 6: return g13;
                case 7: return g23;
                case 8: return Math.Sqrt(g13 * g13 + g23 * g23);
                default: return e11;
            }
        }

        /// <summary>4-node shell recovery: resultants at the 2x2 Gauss points, extrapolated to the nodes. uLocal24: ux,uy,uz,rx,ry,rz per node in local axes.</summary>
        /// <param name="plateThetaSense">Sign applied to the plate rotations.</param>
        public static void RecoverQuadNodal(double dx, double dy, double e, double nu, double t,
            bool includePlate, double[] uLocal24, double[,] nodal, int plateThetaSense = -1,
            bool kirchhoffThin = true, double incompatibleModeScale = -1.0,
            double propF11 = 1.0, double propF22 = 1.0, double propF12 = 1.0,
            double propM11 = 1.0, double propM22 = 1.0, double propM12 = 1.0,
            double propV13 = 1.0, double propV23 = 1.0, double thermalStrain = 0.0,
            double[,] nodalStrain = null)
        {
            // nodal must be at least 4 by 8. Without usable inputs the method returns before
            // touching any output.
            if (uLocal24 == null || uLocal24.Length < 24 || nodal == null) return;
            for (int n = 0; n < 4; n++) for (int c = 0; c < 8; c++) nodal[n, c] = 0;
            if (nodalStrain != null) for (int n = 0; n < 4; n++) for (int c = 0; c < 8; c++) nodalStrain[n, c] = 0;
            // Outputs are zeroed before the size and material checks, so a degenerate element
            // reports zero resultants rather than stale values.
            if (dx <= 0 || dy <= 0 || e <= 0 || t <= 0) return;

            double[,] gp = new double[4, 8];
            double[,] gpStrain = nodalStrain != null ? new double[4, 8] : null;
            // 12 membrane degrees of freedom: ux, uy and the drilling rotation rz for each of the
            // four nodes. The CompMMax constant only supplies the size 12.
            double[] um = new double[ShellForceKernel.CompMMax];
            for (int n = 0; n < 4; n++) { um[3 * n] = uLocal24[6 * n]; um[3 * n + 1] = uLocal24[6 * n + 1]; um[3 * n + 2] = uLocal24[6 * n + 5]; }

            double[,,] bInvGp = new double[4, 3, ShellForceKernel.CompMMax];
            // bInvGp holds one 3 by 12 strain matrix per Gauss point. incompatibleModeScale is
            // passed through unchanged.
            ShellLocalStiffness.BuildMembraneBEffective(dx, dy, nu, bInvGp, incompatibleModeScale);
            double[,] dm = new double[3, 3];
            ShellLocalStiffness.MembraneD(e, nu, dm);
            ShellLocalStiffness.ApplyMembranePropertyModifiers(dm, propF11, propF22, propF12);
            for (int q = 0; q < 4; q++)
            {
                double ex = 0, ey = 0, gxy = 0;
                for (int c = 0; c < ShellForceKernel.CompMMax; c++)
                {
                    ex += bInvGp[q, 0, c] * um[c];
                    ey += bInvGp[q, 1, c] * um[c];
                    gxy += bInvGp[q, 2, c] * um[c];
                }
                // Thermal strain is removed from the direct strains only. Shear is not affected by
                // uniform expansion.
                ex -= thermalStrain;
                ey -= thermalStrain;
                // Membrane resultants are thickness times the modified membrane D times the
                // mechanical strain. They go into columns F11, F22 and F12 of the Gauss-point
                // table.
                gp[q, 0] = t * (dm[0, 0] * ex + dm[0, 1] * ey);
                gp[q, 1] = t * (dm[1, 0] * ex + dm[1, 1] * ey);
                gp[q, 2] = t * dm[2, 2] * gxy;
                if (gpStrain != null)
                {
                    gpStrain[q, 0] = ex;
                    gpStrain[q, 1] = ey;
                    gpStrain[q, 2] = gxy;
                }
            }

            double[,] dp = new double[2, 2];
            if (includePlate)
            {
                // Plate degrees of freedom per node are uz, rx and ry. The rotations get the
                // plateThetaSense sign and the sign from the PlatePack functions for the chosen
                // plate formulation.
                double[] ub = new double[ShellForceKernel.CompMMax];
                int ts = plateThetaSense;
                for (int n = 0; n < 4; n++)
                {
                    ub[3 * n] = uLocal24[6 * n + 2];
                    ub[3 * n + 1] = ts * ShellLocalStiffness.PlatePackSignRx(kirchhoffThin) * uLocal24[6 * n + 3];
                    ub[3 * n + 2] = ts * ShellLocalStiffness.PlatePackSignRy(kirchhoffThin) * uLocal24[6 * n + 4];
                }
                double[,] plateDFull = new double[3, 3];
                // Built with unit modifiers so the property modifiers can be applied once, in the
                // next call, to both the bending matrix and the shear matrix dp.
                ShellLocalStiffness.PlateD(e, nu, t, plateDFull, dp,
                    1.0, 1.0, 1.0, 1.0, 1.0);
                ShellLocalStiffness.ApplyPlatePropertyModifiers(plateDFull, dp, propM11, propM22, propM12, propV13, propV23);
                if (kirchhoffThin)
                {
                    // ACM thin plate: curvatures from the ACM B matrices at the Gauss points.
                    double[][,] bThin;
                    ShellLocalStiffness.BuildAcmPlateB(dx, dy, out bThin);
                    for (int q = 0; q < 4; q++)
                    {
                        double kx = 0, ky = 0, kxy = 0;
                        for (int c = 0; c < ShellForceKernel.CompMMax; c++)
                        {
                            kx += bThin[q][0, c] * ub[c];
                            ky += bThin[q][1, c] * ub[c];
                            kxy += bThin[q][2, c] * ub[c];
                        }
                        // Moments come from bending D times curvature. M12 uses only D[2,2] and
                        // the twist, so no coupling of direct and twist terms is assumed.
                        gp[q, 3] = plateDFull[0, 0] * kx + plateDFull[0, 1] * ky;
                        gp[q, 4] = plateDFull[1, 0] * kx + plateDFull[1, 1] * ky;
                        gp[q, 5] = plateDFull[2, 2] * kxy;
                        if (gpStrain != null)
                        {
                            gpStrain[q, 3] = kx;
                            gpStrain[q, 4] = ky;
                            gpStrain[q, 5] = kxy;
                        }
                    }
                    // Transverse shear from moment equilibrium: V13 = -(M11,1 + M12,2), V23 = -(M12,1 + M22,2).
                    ThinEquilibriumShear(gp, dx, dy, propV13, propV23);
                    if (gpStrain != null)
                        for (int q = 0; q < 4; q++)
                        {
                            // The thin formulation has no shear strain of its own, so the strain
                            // is recovered as V / dp. When the shear stiffness is essentially
                            // zero, the strain is 0.
                            gpStrain[q, 6] = System.Math.Abs(dp[0, 0]) > 1e-30 ? gp[q, 6] / dp[0, 0] : 0.0;
                            gpStrain[q, 7] = System.Math.Abs(dp[1, 1]) > 1e-30 ? gp[q, 7] / dp[1, 1] : 0.0;
                        }
                }
                else
                {
                    double[][,] bsQuad8, bsFull12;
                    ShellLocalStiffness.BuildPlateB(dx, dy, out bsQuad8, out bsFull12);
                    // Gauss-point coordinates ±1/√3 in the order (+,+), (+,−), (−,−), (−,+). This
                    // is the same order used by ThinEquilibriumShear and by the corner
                    // extrapolation below.
                    double[] rs = { 0.577350269, 0.577350269, -0.577350269, -0.577350269 };
                    double[] ss = { 0.577350269, -0.577350269, -0.577350269, 0.577350269 };
                    for (int q = 0; q < 4; q++)
                    {
                        double[,] bsRec = new double[2, ShellForceKernel.CompMMax];
                        // The shear strain matrix for recovery is evaluated fresh at each Gauss
                        // point from its (r, s) coordinates. Bending uses the precomputed bsQuad8
                        // matrices.
                        ShellLocalStiffness.BuildDisplacementShearB(dx, dy, rs[q], ss[q], bsRec);
                        double kx = 0, ky = 0, kxy = 0, sxz = 0, syz = 0;
                        for (int c = 0; c < ShellForceKernel.CompMMax; c++)
                        {
                            kx += bsQuad8[q][0, c] * ub[c];
                            ky += bsQuad8[q][1, c] * ub[c];
                            kxy += bsQuad8[q][2, c] * ub[c];
                            sxz += bsRec[0, c] * ub[c];
                            syz += bsRec[1, c] * ub[c];
                        }
                        gp[q, 3] = plateDFull[0, 0] * kx + plateDFull[0, 1] * ky;
                        gp[q, 4] = plateDFull[1, 0] * kx + plateDFull[1, 1] * ky;
                        gp[q, 5] = plateDFull[2, 2] * kxy;
                        // Thick-plate shear resultants are the shear stiffness times the
                        // displacement-based shear strain in each direction.
                        gp[q, 6] = dp[0, 0] * sxz;
                        gp[q, 7] = dp[1, 1] * syz;
                        if (gpStrain != null)
                        {
                            gpStrain[q, 3] = kx;
                            gpStrain[q, 4] = ky;
                            gpStrain[q, 5] = kxy;
                            gpStrain[q, 6] = sxz;
                            gpStrain[q, 7] = syz;
                        }
                    }
                }
            }

            // Corner natural coordinates follow the Gauss-point order, so corner k lies on the ray
            // from the centre through Gauss point k.
            double[] nodX = { 1, 1, -1, -1 }, nodY = { 1, -1, -1, 1 };
            for (int k = 0; k < 4; k++)
            {
                // A corner at ±1 sits at ±√3 in coordinates where the Gauss points lie at ±1. The
                // bilinear fit through the four points is evaluated there.
                double rs = nodX[k] * 1.7320508075688772, ss = nodY[k] * 1.7320508075688772;
                for (int q = 0; q < 4; q++)
                {
                    // Extrapolation weights for corner 0: 1.866 from Gauss point 0, 0.134 from
                    // Gauss point 2 and -0.5 from each of points 1 and 3. They sum to 1, so a
                    // uniform field is kept exactly.
                    double w = 0.25 * (1 + nodX[q] * rs) * (1 + nodY[q] * ss);
                    for (int c = 0; c < ShellForceKernel.BaseCount; c++) nodal[k, c] += w * gp[q, c];
                    if (gpStrain != null && nodalStrain != null)
                        for (int c = 0; c < ShellForceKernel.BaseCount; c++) nodalStrain[k, c] += w * gpStrain[q, c];
                }
            }
        }

        // Transverse shear at the Gauss points from moment equilibrium of the bilinear moment field.
        static void ThinEquilibriumShear(double[,] gp, double dx, double dy,
            double propV13 = 1.0, double propV23 = 1.0)
        {
            // Overwrites columns V13 and V23 of gp using the moments already stored in columns 3
            // to 5. It must therefore run after the bending loop.
            double[] rs = { 0.5773502691896257, 0.5773502691896257, -0.5773502691896257, -0.5773502691896257 };
            double[] ss = { 0.5773502691896257, -0.5773502691896257, -0.5773502691896257, 0.5773502691896257 };
            double[] m11 = new double[4], m22 = new double[4], m12 = new double[4];
            for (int g = 0; g < 4; g++) { m11[g] = gp[g, 3]; m22[g] = gp[g, 4]; m12[g] = gp[g, 5]; }
            // Each moment field is fitted with a + b·r + c·s + d·r·s through the four Gauss
            // values. Only the derivative terms needed for equilibrium are kept.
            BilinearDeriv(m11, out double m11dr, out _, out double m11drs);
            BilinearDeriv(m22, out _, out double m22ds, out double m22drs);
            BilinearDeriv(m12, out double m12dr, out double m12ds, out double m12drs);
            // A shear modifier of about zero or less is replaced by 1, so the equilibrium shear is
            // never scaled to zero.
            double v13Stiff = propV13 > 1e-12 ? propV13 : 1.0;
            double v23Stiff = propV23 > 1e-12 ? propV23 : 1.0;
            for (int g = 0; g < 4; g++)
            {
                // The derivative at each Gauss point is b + d·s for ∂/∂r (or c + d·r for ∂/∂s),
                // then divided by dx or dy to get the spatial slope.
                double m11x = (m11dr + m11drs * ss[g]) / dx;
                double m22y = (m22ds + m22drs * rs[g]) / dy;
                double m12x = (m12dr + m12drs * ss[g]) / dx;
                double m12y = (m12ds + m12drs * rs[g]) / dy;
                gp[g, 6] = -v13Stiff * (m11x + m12y);
                gp[g, 7] = -v23Stiff * (m12x + m22y);
            }
        }

        static void BilinearDeriv(double[] m, out double m_r, out double m_s, out double m_rs)
        {
            // For points at ±g with g = 1/√3, the sum with r-signs equals 4g·b, so b is that sum
            // over 4/√3. For example, values 3, 3, 1, 1 give b = 4/2.309 ≈ 1.732.
            m_r = (m[0] + m[1] - m[2] - m[3]) / 2.309401076758503;
            m_s = (m[0] - m[1] - m[2] + m[3]) / 2.309401076758503;
            // The r·s term is read from the checkerboard sum, which equals 4g²·d = (4/3)·d.
            m_rs = (m[0] - m[1] + m[2] - m[3]) / 1.3333333333333333;
        }

        /// <summary>Element local axes from corner nodes 1, 2 and 4 using the CSI local-axis convention.</summary>
        public static bool LocalAxes(double x1, double y1, double z1, double x2, double y2, double z2,
            double x4, double y4, double z4, double[] ex, double[] ey, double[] ez)
        {
            // When axis construction fails, the method returns false and the caller's ex, ey and
            // ez stay unchanged.
            if (!((ShellCsiLocalAxes.TryBuild(x1, y1, z1, x2, y2, z2, x4, y4, z4,
                out double[] csiEx, out double[] csiEy, out double[] csiEz))))
                return false;
            // Copies into caller-owned arrays, each of which must hold at least three entries.
            ex[0] = csiEx[0]; ex[1] = csiEx[1]; ex[2] = csiEx[2];
            ey[0] = csiEy[0]; ey[1] = csiEy[1]; ey[2] = csiEy[2];
            ez[0] = csiEz[0]; ez[1] = csiEz[1]; ez[2] = csiEz[2];
            return true;
        }
    }
}
