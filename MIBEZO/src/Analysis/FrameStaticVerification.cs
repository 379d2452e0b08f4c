/*
 * Builds small frame models, solves them with FrameStaticModel (linear Solve or iterative
 * SolvePDelta), and scores one chosen result at a time against a hand-derived closed-form value.
 * Each case method creates its own models and appends rows to the single list it is given. It does
 * this through Add, which turns a computed and a reference value into a relative error and a pass
 * flag. RunAll calls the cases in a fixed order, and FormatReport prints the list as a fixed-width
 * table with a pass count. Several cases drive helper classes directly on hand-built arrays
 * instead of a full solve, and two cases rewrite the row they have just added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MIBEZO.Analysis
{
    /// <summary>Closed-form checks for <see cref="FrameStaticModel"/> (idea 1 + 1b + 1c kernel).</summary>
    public static class FrameStaticVerification
    {
        /// <summary>
        /// Default relative-error limit for Add: 0.01 means a result within 1% of its reference
        /// passes. Cases pass their own limit where the model only approximates the reference (3%,
        /// 5%, 8%) or should match to round-off (1e-6 and tighter).
        /// </summary>
        public const double PassLimit = 0.01;

        /// <summary>
        /// The list is shared by all cases and rows appear in call order, so the report shows 19
        /// after 16 and before 17 and 18. Case4 and Case10 patch list[list.Count - 1] right after
        /// their own Add, so nothing may be appended between those two steps.
        /// </summary>
        public static List<FrameVerifyCase> RunAll()
        {
            var all = new List<FrameVerifyCase>();
            Case1SimplySupported(all);
            Case2Cantilever(all);
            Case3ReleasedEnds(all);
            Case4ShearTimoshenko(all);
            Case5Portal(all);
            Case6Axes3D(all);
            Case7EndSpring(all);
            Case8RigidEndOffset(all);
            Case9ColumnFaceOffsets(all);
            Case10PointLoadQuarterSpan(all);
            Case11StationShearContinuity(all);
            Case12ReleaseCondensationParity(all);
            Case13LinearCombinations(all);
            Case14RigidDiaphragm(all);
            Case15PDelta(all);
            Case16PDeltaMemberForces(all);
            Case19BeamColumnEquilibrium(all);
            Case17DiaphragmPDelta(all);
            Case18ConsistentField(all);
            return all;
        }

        /// <summary>
        /// Writes one fixed-width line per row in list order, then a pass count. InvariantCulture
        /// keeps the decimal point and percent layout the same on every locale. Computed and
        /// Reference use E4 scientific format and RelError uses P2 percent format, so 0.0123 prints
        /// as 1.23 %. A null Note prints as empty.
        /// </summary>
        public static string FormatReport(IList<FrameVerifyCase> cases)
        {
            var sb = new StringBuilder();
            sb.AppendLine("AMS Frame-static verification — Phase 0+1+1b+1c");
            sb.AppendLine("Kernel: Timoshenko 12×12, rigid-end arms, release condensation, rigid XY diaphragm, geometric P-Delta.");
            // These header lines are fixed text. The limit actually applied to each row comes from
            // its Add call, and several rows use limits other than 1% or 3%.
            sb.AppendLine("Pass limit: |error| < 1% vs closed form (portal 3% if axial neglected).");
            sb.AppendLine("P-Delta: Kg from axial tension-positive P, iterate, no 0.01 diagonal clamp.");
            sb.AppendLine("Member forces: Ke+Kg ends (P-Δ) plus N·(v−v_chord) (P-δ, N compression-positive). Shear is perpendicular to the undeformed axis.");
            sb.AppendLine();
            int pass = 0;
            foreach (var c in cases)
            {
                // The summary counts the final Pass flag, so rows rewritten after Add are counted
                // by their rewritten value.
                if (c.Pass) pass++;
                sb.AppendLine(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}  {1,-8}  {2,-42}  {3,-22}  computed={4,12:E4}  ref={5,12:E4}  err={6,8:P2}  {7}",
                    c.Pass ? "PASS" : "FAIL", c.Id, c.Name, c.Quantity, c.Computed, c.Reference, c.RelError, c.Note ?? ""));
            }
            sb.AppendLine();
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Summary: {0}/{1} passed", pass, cases.Count));
            return sb.ToString();
        }

        /// <summary>
        /// Rectangle b wide and d deep: I33 = b·d³/12 is the stiff axis and I22 = d·b³/12 the weak
        /// one. For example, b = 0.3 and d = 0.6 give A = 0.18, I33 = 0.0054 and I22 = 0.00135. A
        /// Poisson ratio of 0.2 gives G = E/2.4.
        /// </summary>
        private static FrameSectionProps Rect(double E, double b, double d, bool withShear)
        {
            double A = b * d;
            double I33 = b * d * d * d / 12.0;
            double I22 = d * b * b * b / 12.0;
            double nu = 0.2;
            double G = E / (2.0 * (1.0 + nu));
            // With shear on, As = A/1.2, the usual 5/6 shear area of a rectangle. With shear off,
            // As is A·1e6, which makes shear flexibility negligible so that Euler-Bernoulli
            // formulas serve as references.
            double As = withShear ? A / 1.2 : A * 1e6;
            return new FrameSectionProps { E = E, G = G, A = A, As2 = As, As3 = As, I22 = I22, I33 = I33, J = I22 + I33 };
        }

        /// <summary>
        /// Turns one comparison into a FrameVerifyCase row. With a nonzero reference the error is
        /// |computed − reference|/|reference|.
        /// </summary>
        private static void Add(List<FrameVerifyCase> list, string id, string name, string qty,
            double computed, double reference, string note, double limit = PassLimit)
        {
            double err;
            // A zero reference cannot be divided by, so the error becomes 0 or 1. It is 0 only
            // when |computed| < 1e-8; for |computed| above 1, the max(1, |c|) factor makes the
            // condition impossible. Any limit below 1 therefore leaves this a pass/fail test, and
            // a residual row's limit such as 1e-4 does not loosen it.
            if (Math.Abs(reference) < 1e-18)
                err = Math.Abs(computed) < 1e-8 * Math.Max(1, Math.Abs(computed)) ? 0 : 1;
            else
                err = Math.Abs(computed - reference) / Math.Abs(reference);
            list.Add(new FrameVerifyCase
            {
                Id = id, Name = name, Quantity = qty,
                Computed = computed, Reference = reference,
                RelError = err, Pass = err <= limit, Note = note
            });
        }

        /// <summary>
        /// Straight line of parts equal elements from x = 0 to x = L on the global X axis, with
        /// node k at k·L/parts. Each element gets direction (0,0,1), which is not parallel to the
        /// members, and zero end offsets. Callers address nodes by the literal numbers 0..parts (4
        /// as midspan of 8) and add supports and loads themselves.
        /// </summary>
        private static FrameStaticModel BeamAlongX(int parts, FrameSectionProps sec, double L)
        {
            var m = new FrameStaticModel();
            int[] seg = new int[parts + 1];
            for (int i = 0; i <= parts; i++)
                seg[i] = m.AddNode(i * L / parts, 0, 0);
            for (int i = 0; i < parts; i++)
                m.AddFrame(seg[i], seg[i + 1], sec, 0, 0, 1, 0, 0);
            return m;
        }

        /// <summary>
        /// Simply supported beam of eight elements under uniform q. Each reaction should be qL/2 =
        /// 3e4.
        /// </summary>
        private static void Case1SimplySupported(List<FrameVerifyCase> list)
        {
            double E = 3e10, b = 0.3, d = 0.6, L = 6.0, q = 1e4;
            var sec = Rect(E, b, d, false);
            var mdl = BeamAlongX(8, sec, L);
            // This pair of Fix calls is the simply supported pattern reused in Cases 4, 10, 11 and
            // 13 and in PlaceStoredPointLoad: node 8 has the same restraints as node 0 except the
            // first.
            mdl.Fix(0, true, true, true, true, false, false);
            mdl.Fix(8, false, true, true, true, false, false);
            for (int e = 0; e < 8; e++) mdl.AddUniformLocal(e, -q, 2);
            mdl.Solve();
            double mid = mdl.U(4, 2);
            double I = sec.I33;
            // Worked example: 5·1e4·6⁴/(384·3e10·0.0054) = 6.48e7/6.2208e10 ≈ 1.042e-3 m, negative
            // because the load is applied as −q.
            double refMid = -5.0 * q * Math.Pow(L, 4) / (384.0 * E * I);
            Add(list, "1a", "SS beam uniform", "mid δz", mid, refMid, "Euler 5qL^4/384EI", PassLimit);
            // GlobalLoadBalance gives three residual sums, and only the Z one is checked. With
            // reference 0, Add requires |ΣFz| < 1e-8.
            mdl.GlobalLoadBalance(out _, out _, out double rz);
            Add(list, "1b", "SS beam uniform", "ΣFz residual", rz, 0, "equilibrium", 1e-6);
            double ri = mdl.Reaction(0, 2);
            // The reaction is compared with +qL/2, so it is expected positive against the downward
            // load.
            Add(list, "1c", "SS beam uniform", "Rzi", ri, q * L / 2.0, "each support qL/2", PassLimit);
        }

        /// <summary>
        /// One-element cantilever with a tip load of −P in Z. The tip reference is
        /// −2e4·64/(3·3e10·0.0054) ≈ −2.634e-3 m, and the root moment reference is +PL = 8e4.
        /// </summary>
        private static void Case2Cantilever(List<FrameVerifyCase> list)
        {
            double E = 3e10, b = 0.3, d = 0.6, L = 4.0, P = 2e4;
            var sec = Rect(E, b, d, false);
            var mdl = new FrameStaticModel();
            int a = mdl.AddNode(0, 0, 0);
            int e = mdl.AddNode(L, 0, 0);
            mdl.Fix(a, true, true, true, true, true, true);
            mdl.AddFrame(a, e, sec, 0, 0, 1, 0, 0);
            mdl.AddNodalForce(e, 2, -P);
            mdl.Solve();
            double tip = mdl.U(e, 2);
            double I = sec.I33;
            double refTip = -P * L * L * L / (3.0 * E * I);
            Add(list, "2a", "Cantilever tip load", "δz tip", tip, refTip, "PL^3/3EI33", PassLimit);
            double m = mdl.ElementForce(0, 5);
            Add(list, "2b", "Cantilever tip load", "M33 at root", m, P * L, "PL; local θ3, sign from K u", PassLimit);
            mdl.GlobalLoadBalance(out _, out _, out double rz);
            Add(list, "2c", "Cantilever tip load", "ΣFz residual", rz, 0, "equilibrium", 1e-6);
        }

        private static void Case3ReleasedEnds(List<FrameVerifyCase> list)
        {
            double E = 3e10, b = 0.3, d = 0.6, L = 6.0, q = 1e4;
            var sec = Rect(E, b, d, false);
            var mdl = new FrameStaticModel();
            int n0 = mdl.AddNode(0, 0, 0);
            int n1 = mdl.AddNode(L / 2, 0, 0);
            int n2 = mdl.AddNode(L, 0, 0);
            mdl.Fix(n0, true, true, true, true, true, true);
            mdl.Fix(n2, true, true, true, true, true, true);
            int e0 = mdl.AddFrame(n0, n1, sec, 0, 0, 1, 0, 0);
            int e1 = mdl.AddFrame(n1, n2, sec, 0, 0, 1, 0, 0);
            mdl.AddUniformLocal(e0, -q, 2);
            mdl.AddUniformLocal(e1, -q, 2);
            mdl.ReleaseMoments33(e0, true, false);
            mdl.ReleaseMoments33(e1, false, true);
            mdl.Solve();
            double I = sec.I33;
            double refMid = -5.0 * q * Math.Pow(L, 4) / (384.0 * E * I);
            Add(list, "3a", "Fixed nodes, M33 released at supports", "mid δz", mdl.U(n1, 2), refMid,
                "two elements; SS via end releases", PassLimit);
            // The reference is zero, so this passes only if the released end moment is below 1e-8
            // in magnitude; the 0.05 limit does not widen that.
            Add(list, "3b", "Fixed nodes, M33 released at supports", "Mi33 left", mdl.ElementForce(e0, 5), 0,
                "released end moment", 0.05);
        }

        /// <summary>
        /// Deep 0.4×0.8 beam over 4 m with a real shear area, so shear deflection is a visible
        /// share. The Euler part is 5·2e4·256/(384·3e10·0.01707) ≈ 1.302e-4 m. The shear part is
        /// qL²/(8GAs) = 3.2e5/(8·1.25e10·0.2667) ≈ 1.2e-5 m. The reference is therefore about
        /// 1.422e-4 m, roughly 9% above Euler.
        /// </summary>
        private static void Case4ShearTimoshenko(List<FrameVerifyCase> list)
        {
            double E = 3e10, b = 0.4, d = 0.8, L = 4.0, q = 2e4;
            var sec = Rect(E, b, d, true);
            var mdl = BeamAlongX(8, sec, L);
            mdl.Fix(0, true, true, true, true, false, false);
            mdl.Fix(8, false, true, true, true, false, false);
            for (int e = 0; e < 8; e++) mdl.AddUniformLocal(e, -q, 2);
            mdl.Solve();
            double mid = mdl.U(4, 2);
            double I = sec.I33;
            double G = sec.G, As = sec.As2;
            double eulerMid = -5.0 * q * Math.Pow(L, 4) / (384.0 * E * I);
            double refMid = eulerMid - q * L * L / (8.0 * G * As);
            Add(list, "4a", "Deep SS beam + shear", "mid δz Timoshenko", mid, refMid,
                "5qL^4/384EI + qL^2/8GAs", PassLimit);
            // The rows below overwrite every non-label field of 4b. Pass becomes the strict test
            // |δ| > 1.001·|δ_Euler|, Computed and Reference become the signed deflections, and
            // RelError becomes |δ|/|δ_Euler| − 1, about 0.09 here. The 0.5 limit given to Add
            // therefore has no effect.
            Add(list, "4b", "Deep SS beam + shear", "δ vs Euler (must exceed)", Math.Abs(mid), Math.Abs(eulerMid) * 1.001,
                "shear softens", 0.5);
            bool ok = Math.Abs(mid) > Math.Abs(eulerMid) * 1.001;
            list[list.Count - 1].Pass = ok;
            list[list.Count - 1].Computed = mid;
            list[list.Count - 1].Reference = eulerMid;
            list[list.Count - 1].RelError = Math.Abs(Math.Abs(mid) / Math.Abs(eulerMid) - 1);
            list[list.Count - 1].Note = ok ? "softer than Euler OK" : "NOT softer than Euler";
        }

        /// <summary>
        /// Fixed-base portal with two 4 m columns and a 6 m beam, with the lateral P split equally
        /// between the two top joints. Setting A to 50 makes axial shortening negligible, so the
        /// slope-deflection reference, which ignores it, applies within 3%.
        /// </summary>
        private static void Case5Portal(List<FrameVerifyCase> list)
        {
            double E = 3e10;
            double H = 4.0, L = 6.0, P = 1e4;
            double b = 0.4, d = 0.4;
            var sec = Rect(E, b, d, false);
            sec.A = 50.0;
            var mdl = new FrameStaticModel();
            int a0 = mdl.AddNode(0, 0, 0);
            int b0 = mdl.AddNode(L, 0, 0);
            int a1 = mdl.AddNode(0, 0, H);
            int b1 = mdl.AddNode(L, 0, H);
            mdl.Fix(a0, true, true, true, true, true, true);
            mdl.Fix(b0, true, true, true, true, true, true);
            mdl.AddFrame(a0, a1, sec, 1, 0, 0, 0, 0);
            mdl.AddFrame(b0, b1, sec, 1, 0, 0, 0, 0);
            mdl.AddFrame(a1, b1, sec, 0, 1, 0, 0, 0);
            mdl.AddNodalForce(a1, 0, P / 2.0);
            mdl.AddNodalForce(b1, 0, P / 2.0);
            mdl.Solve();
            // Averaging the two joint displacements gives one sway value to compare with the
            // single-storey reference.
            double sway = 0.5 * (mdl.U(a1, 0) + mdl.U(b1, 0));
            double Icol = sec.I33;
            // For this square section I22 and I33 both equal 0.4⁴/12 ≈ 2.133e-3, so taking column
            // I33 and beam I22 gives the same EI.
            double Ibeam = sec.I22;
            double kc = E * Icol / H;
            double kb = E * Ibeam / L;
            double eta = 4.0 * kc + 6.0 * kb;
            // Worked example: EI = 6.4e7, kc = 1.6e7, kb ≈ 1.067e7, η = 1.28e8 and 3kc/η = 0.375.
            // The storey stiffness is 24kc/H²·0.625 = 2.4e7·0.625 = 1.5e7, so the sway is
            // 1e4/1.5e7 ≈ 6.67e-4 m.
            double refSway = P / (24.0 * kc / (H * H) * (1.0 - 3.0 * kc / eta));
            Add(list, "5a", "Fixed-base portal, lateral P", "sway ux", sway, refSway,
                "slope-deflection, axial neglected", 0.03);
        }

        /// <summary>
        /// Checks that the two bending planes and the axial path stay separate. A +Y tip load on a
        /// member along X must bend about the weak axis. With I22 = 0.5·0.2³/12 ≈ 3.333e-4, δy =
        /// 8e3·125/(3·3e10·3.333e-4) ≈ 0.0333 m, with no Z movement.
        /// </summary>
        private static void Case6Axes3D(List<FrameVerifyCase> list)
        {
            double E = 3e10, L = 5.0, P = 8e3;
            var sec = Rect(E, 0.2, 0.5, false);
            var m = new FrameStaticModel();
            int a = m.AddNode(0, 0, 0);
            int b = m.AddNode(L, 0, 0);
            m.Fix(a, true, true, true, true, true, true);
            m.AddFrame(a, b, sec, 0, 0, 1, 0, 0);
            m.AddNodalForce(b, 1, P);
            m.Solve();
            double dy = m.U(b, 1);
            double dz = m.U(b, 2);
            double ref22 = P * L * L * L / (3.0 * E * sec.I22);
            Add(list, "6a", "Cantilever load +Y (I22)", "δy", dy, ref22, "PL^3/3EI22; local-3 is -Y", PassLimit);
            // The reference is zero, so the cross-plane deflection must stay under 1e-8 in
            // magnitude.
            Add(list, "6b", "Cantilever load +Y (I22)", "δz cross", dz, 0, "axes must not mix", 1e-8);
            // Second model: a column along Z with direction (1,0,0), loaded axially. The
            // shortening is PL/AE = 8e3·5/(3e10·0.1) ≈ 1.333e-5 m.
            var col = new FrameStaticModel();
            int ca = col.AddNode(0, 0, 0);
            int cb = col.AddNode(0, 0, L);
            col.Fix(ca, true, true, true, true, true, true);
            col.AddFrame(ca, cb, sec, 1, 0, 0, 0, 0);
            col.AddNodalForce(cb, 2, -P);
            col.Solve();
            double dz2 = col.U(cb, 2);
            double refAxial = -P * L / (sec.E * sec.A);
            Add(list, "6c", "Column axial", "δz", dz2, refAxial, "PL/AE", PassLimit);
        }

        /// <summary>
        /// The tip spring acts in parallel with the cantilever tip stiffness 3EI/L³. Worked
        /// example: I ≈ 1.333e-3 gives 3EI/L³ ≈ 4.444e6. Adding kz = 2e6 gives 6.444e6, so δ ≈
        /// −1.5e4/6.444e6 ≈ −2.33e-3 m.
        /// </summary>
        private static void Case7EndSpring(List<FrameVerifyCase> list)
        {
            double E = 3e10, L = 3.0, P = 1.5e4, kz = 2e6;
            var sec = Rect(E, 0.25, 0.4, false);
            var m = new FrameStaticModel();
            int a = m.AddNode(0, 0, 0);
            int b = m.AddNode(L, 0, 0);
            m.Fix(a, true, true, true, true, true, true);
            m.AddFrame(a, b, sec, 0, 0, 1, 0, 0);
            m.AddSpring(b, 2, kz);
            m.AddNodalForce(b, 2, -P);
            m.Solve();
            double refTip = -P / (3.0 * E * sec.I33 / (L * L * L) + kz);
            double tip = m.U(b, 2);
            Add(list, "7a", "Cantilever + vertical spring at tip", "δz", tip, refTip, "parallel 3EI/L^3 and k", PassLimit);
            // The spring force is rebuilt here as kz times the solved tip displacement, not read
            // from the model, so 7b carries the same relative error as 7a.
            double spF = kz * tip;
            Add(list, "7b", "Cantilever + vertical spring at tip", "spring Fz", spF, kz * refTip, "k·δ", PassLimit);
        }

        /// <summary>
        /// A rigid arm of a = 0.5 m at the fixed end leaves only L − a = 3.5 m flexible, so the
        /// reference uses the clear length. 8b repeats the cantilever without an offset and must
        /// still give PL³/3EI. 8c checks that the offset case is stiffer.
        /// </summary>
        private static void Case8RigidEndOffset(List<FrameVerifyCase> list)
        {
            double E = 3e10, L = 4.0, a = 0.5, P = 2e4;
            var sec = Rect(E, 0.3, 0.6, false);
            var m = new FrameStaticModel();
            int n0 = m.AddNode(0, 0, 0);
            int n1 = m.AddNode(L, 0, 0);
            m.Fix(n0, true, true, true, true, true, true);
            m.AddFrame(n0, n1, sec, 0, 0, 1, a, 0);
            m.AddNodalForce(n1, 2, -P);
            m.Solve();
            double clear = L - a;
            double refOff = -P * clear * clear * clear / (3.0 * E * sec.I33);
            Add(list, "8a", "Cantilever rigid offset at root 0.5m", "δz tip", m.U(n1, 2), refOff,
                "PL_clear^3/3EI", PassLimit);
            var m0 = new FrameStaticModel();
            int p0 = m0.AddNode(0, 0, 0);
            int p1 = m0.AddNode(L, 0, 0);
            m0.Fix(p0, true, true, true, true, true, true);
            m0.AddFrame(p0, p1, sec, 0, 0, 1, 0, 0);
            m0.AddNodalForce(p1, 2, -P);
            m0.Solve();
            double refFull = -P * L * L * L / (3.0 * E * sec.I33);
            Add(list, "8b", "Same cantilever, zero offset", "δz tip", m0.U(p1, 2), refFull, "must stay PL^3/3EI", PassLimit);
            bool shorter = Math.Abs(m.U(n1, 2)) < Math.Abs(m0.U(p1, 2));
            // The comparison is folded into 1 or 0 against a reference of 1, so with limit 1e-12
            // the row passes only when the offset cantilever deflects strictly less.
            Add(list, "8c", "Offset vs full length", "|δ_offset| < |δ_full|",
                shorter ? 1 : 0, 1, "rigid root shortens span", 1e-12);
            m.GlobalLoadBalance(out _, out _, out double rz);
            Add(list, "8d", "Cantilever rigid offset", "ΣFz residual", rz, 0, "equilibrium", 1e-6);
        }

        /// <summary>
        /// Fixed-fixed beam between column centrelines 6 m apart, with rigid arms of half the 0.4 m
        /// column width at each outer end, leaving Lc = 5.6 m. The midspan reference is
        /// 1e4·5.6⁴/(384·1.62e8) ≈ 1.58e-4 m. The face moment is qLc²/12 = 1e4·31.36/12 ≈ 2.613e4.
        /// </summary>
        private static void Case9ColumnFaceOffsets(List<FrameVerifyCase> list)
        {
            double E = 3e10, L = 6.0, c = 0.4, q = 1e4;
            double e = c / 2.0;
            double clear = L - 2 * e;
            var sec = Rect(E, 0.3, 0.6, false);
            var m = new FrameStaticModel();
            int[] seg = new int[9];
            for (int i = 0; i <= 8; i++) seg[i] = m.AddNode(i * L / 8.0, 0, 0);
            m.Fix(seg[0], true, true, true, true, true, true);
            m.Fix(seg[8], true, true, true, true, true, true);
            int e0 = -1;
            for (int i = 0; i < 8; i++)
            {
                // Only the first element gets an I-end arm and only the last gets a J-end arm;
                // interior joints stay at the nodes.
                double oi = i == 0 ? e : 0;
                double oj = i == 7 ? e : 0;
                int eid = m.AddFrame(seg[i], seg[i + 1], sec, 0, 0, 1, oi, oj);
                if (i == 0) e0 = eid;
                m.AddUniformLocal(eid, -q, 2);
            }
            m.Solve();
            double I = sec.I33;
            double refMidOff = -q * Math.Pow(clear, 4) / (384.0 * E * I);
            Add(list, "9a", "FF beam 6m, cols 40×40", "mid δz", m.U(seg[4], 2), refMidOff,
                "q Lc^4/384EI, Lc=5.6m", 0.03);
            // moment holds ElementForce index 1, the I-end shear V2 of the first element (index 1
            // is read as V2 in Case11). gM6 is that element's M33 at the joint. Subtracting V·e
            // moves the joint moment 0.2 m along the arm to the column face.
            double moment = m.ElementForce(e0, 1);
            double gM6 = m.ElementForce(e0, 5);
            double refMFace = gM6 - moment * e;
            double refMFaceN = q * clear * clear / 12.0;
            Add(list, "9b", "FF beam 6m, cols 40×40", "M33 at column face", refMFace, refMFaceN,
                "q Lc^2/12", 0.03);
            // Same 1/0 pattern: this passes only if the joint moment exceeds the face moment in
            // magnitude, the growth along the rigid arm.
            bool joint = Math.Abs(gM6) > Math.Abs(refMFace);
            Add(list, "9c", "FF beam 6m, cols 40×40", "|M_joint| > |M_face|",
                joint ? 1 : 0, 1, "rigid arm V·z", 1e-12);
            m.GlobalLoadBalance(out _, out _, out double rz);
            Add(list, "9d", "FF beam 6m, cols 40×40", "ΣFz residual", rz, 0, "equilibrium", 1e-6);
        }

        /// <summary>
        /// Simply supported 8 m beam with P at a quarter-span node. With a = 2 and b = 6, the
        /// reactions are Pb/L = 3e4 and Pa/L = 1e4. The deflection under the load is
        /// 4e4·4·36/(3·3e10·0.0054·8) ≈ 1.48e-3 m.
        /// </summary>
        private static void Case10PointLoadQuarterSpan(List<FrameVerifyCase> list)
        {
            double E = 3e10, L = 8.0, P = 4e4;
            var sec = Rect(E, 0.3, 0.6, false);
            var m = new FrameStaticModel();
            int i0 = m.AddNode(0, 0, 0);
            int im = m.AddNode(L * 0.25, 0, 0);
            int j1 = m.AddNode(L, 0, 0);
            m.Fix(i0, true, true, true, true, false, false);
            m.Fix(j1, false, true, true, true, false, false);
            m.AddFrame(i0, im, sec, 0, 0, 1, 0, 0);
            m.AddFrame(im, j1, sec, 0, 0, 1, 0, 0);
            m.AddNodalForce(im, 2, -P);
            m.Solve();
            double a = L * 0.25, b = L * 0.75;
            double refRi = P * b / L;
            double refRj = P * a / L;
            Add(list, "10a", "SS beam P at 0.25L from I", "Rzi", m.Reaction(i0, 2), refRi, "Rb = P·0.75", PassLimit);
            Add(list, "10b", "SS beam P at 0.25L from I", "Rzj", m.Reaction(j1, 2), refRj,
                "Ra would be if load were at 0.75L", PassLimit);
            double refDelta = -P * a * a * b * b / (3.0 * E * sec.I33 * L);
            Add(list, "10c", "SS beam P at 0.25L from I", "δz at load", m.U(im, 2), refDelta, "Pa²b²/(3EIL)", PassLimit);

            // 10d gathers several exact checks into one worst error. Stored distances at five
            // positions, including both ends, must pass through StoreToSolverDistance unchanged
            // and survive the round trip back.
            double maxErr = 0;
            foreach (double v in new[] { 0.0, 0.10, 0.25, 0.60, 1.0 })
            {
                maxErr = Math.Max(maxErr,
                    Math.Abs(FrameLoadConvention.StoreToSolverDistance(v) - v));
                maxErr = Math.Max(maxErr,
                    Math.Abs(FrameLoadConvention.SolverToStoreDistance(
                        FrameLoadConvention.StoreToSolverDistance(v)) - v));
            }
            // Eight distinct inputs make any swapped or dropped argument visible. Each output must
            // equal the input in the same position, and the absolute gaps are summed.
            FrameLoadConvention.MapDistributedToSolver(0.10, 0.20, 0.30, 0.40, 1.0, 2.0, 3.0, 4.0,
                out double aX, out double aXj, out double aY, out double aYj,
                out double aZ, out double aZj, out double aX2, out double aY2);
            maxErr = Math.Max(maxErr,
                Math.Abs(aX - 0.10) + Math.Abs(aXj - 0.20) + Math.Abs(aY - 0.30) + Math.Abs(aYj - 0.40)
                + Math.Abs(aZ - 1.0) + Math.Abs(aZj - 2.0) + Math.Abs(aX2 - 3.0) + Math.Abs(aY2 - 4.0));
            double refR = P * 0.75;
            double refMfl = P * a * b / L;
            double RatNodeI_LtoR = PlaceStoredPointLoad(sec, L, P, 0.25, false,
                out double mfl1, out double xi1);
            double RatNodeI_RtoL = PlaceStoredPointLoad(sec, L, P, 0.25, true,
                out double mfl2, out double xi2);
            maxErr = Math.Max(maxErr, Math.Abs(RatNodeI_LtoR - refR) / P);
            maxErr = Math.Max(maxErr, Math.Abs(RatNodeI_RtoL - refR) / P);
            maxErr = Math.Max(maxErr, Math.Abs(Math.Abs(mfl1) - refMfl) / refMfl);
            maxErr = Math.Max(maxErr, Math.Abs(Math.Abs(mfl2) - refMfl) / refMfl);
            var ci = CultureInfo.InvariantCulture;
            // The row takes the right-to-left reaction as its value. RelError and Pass are then
            // overwritten with the combined maxErr and a 1e-6 test, so every sub-check above can
            // fail the row.
            Add(list, "10d", "Store d from I = solver d (identity); P at 0.25L L->R & R->L",
                "R(drawn I) R->L", RatNodeI_RtoL, refR,
                string.Format(ci, "R_I L->R={0:G6} R->L={1:G6} ref={2:G6}; |M| L->R={3:G6} R->L={4:G6} ref Pab/L={5:G6}; x_load L->R={6:G4} R->L={7:G4}; maxErr={8:E2}",
                    RatNodeI_LtoR, RatNodeI_RtoL, refR, Math.Abs(mfl1), Math.Abs(mfl2), refMfl, xi1, xi2, maxErr),
                1e-6);
            list[list.Count - 1].RelError = maxErr;
            list[list.Count - 1].Pass = maxErr <= 1e-6;
        }

        private static double PlaceStoredPointLoad(FrameSectionProps sec, double L, double P, double dStore,
            bool drawnRtoL, out double mAtLoad, out double xLoad)
        {
            double p1x = drawnRtoL ? L : 0.0, p2x = drawnRtoL ? 0.0 : L;
            double i = p1x, j = p2x;
            double uDist = dStore;
            if (i > j) { double tx = i; i = j; j = tx; uDist = 1 - uDist; }
            double ds = FrameLoadConvention.StoreToSolverDistance(uDist);
            xLoad = i + ds * (j - i);
            var m = new FrameStaticModel();
            int a = m.AddNode(i, 0, 0);
            int mid = m.AddNode(xLoad, 0, 0);
            int b = m.AddNode(j, 0, 0);
            m.Fix(a, true, true, true, true, false, false);
            m.Fix(b, false, true, true, true, false, false);
            m.AddFrame(a, mid, sec, 0, 0, 1, 0, 0);
            int e1 = m.AddFrame(mid, b, sec, 0, 0, 1, 0, 0);
            m.AddNodalForce(mid, 2, -P);
            m.Solve();
            mAtLoad = m.ElementForce(e1, 5);
            int drawnI = drawnRtoL ? b : a;
            return m.Reaction(drawnI, 2);
        }


        /// <summary>
        /// Two elements meet at a loaded joint. The J-end shear of the left element (index 7) plus
        /// the I-end shear of the right one (index 1) must equal the nodal load −P. Their M33
        /// values (indices 11 and 5) must cancel because no couple acts at the joint.
        /// </summary>
        private static void Case11StationShearContinuity(List<FrameVerifyCase> list)
        {
            double E = 3e10, L = 6.0, P = 3e4;
            var sec = Rect(E, 0.3, 0.6, false);
            var m = new FrameStaticModel();
            int n0 = m.AddNode(0, 0, 0);
            int nj = m.AddNode(L / 2, 0, 0);
            int n1 = m.AddNode(L, 0, 0);
            m.Fix(n0, true, true, true, true, false, false);
            m.Fix(n1, false, true, true, true, false, false);
            int e0 = m.AddFrame(n0, nj, sec, 0, 0, 1, 0, 0);
            int e1 = m.AddFrame(nj, n1, sec, 0, 0, 1, 0, 0);
            m.AddNodalForce(nj, 2, -P);
            m.Solve();
            double vj = m.ElementForce(e0, 7);
            double vi = m.ElementForce(e1, 1);
            double refShear = -P;
            Add(list, "11a", "Two-span stations at mid joint", "V2_J + V2_I", vj + vi, refShear,
                "Flocal at joint equals applied nodal load", PassLimit);
            Add(list, "11b", "Two-span stations at mid joint", "M33_J + M33_I",
                m.ElementForce(e0, 11) + m.ElementForce(e1, 5), 0, "moment continuity, no couple", 1e-6);
        }

        /// <summary>
        /// Compares two ways of releasing M33 at both ends of one 6 m Timoshenko element. One is
        /// ApplyMomentReleases on Kr with flags; the other is ApplyEndReleases on Kref driven by a
        /// per-DOF array.
        /// </summary>
        private static void Case12ReleaseCondensationParity(List<FrameVerifyCase> list)
        {
            var sec = Rect(3e10, 0.3, 0.6, false);
            double L = 6.0;
            var Kr = new double[12, 12];
            var Kref = new double[12, 12];
            FrameLocalStiffness.FillTimoshenko(Kr, sec.E, sec.A, sec.G, sec.J,
                sec.I22, sec.I33, sec.As2, sec.As3, L, out _, out _);
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++) Kref[i, j] = Kr[i, j]; // keep unreleased ref
            FrameLocalStiffness.ApplyMomentReleases(Kr, true, true, false, false);
            var released = new double[12];
            for (int i = 0; i < 12; i++) released[i] = -1;
            released[5] = 0;
            released[11] = 0;
            var condensed = new double[12, 12];
            bool ok = FrameLocalStiffness.ApplyEndReleases(Kref, released, condensed);
            Add(list, "12a", "M33 both ends condensation", "ApplyEndReleases ok", ok ? 1 : 0, 1, "not a mechanism", 1e-12);
            double maxAbs = 0, maxDiff = 0;
            for (int a = 0; a < 12; a++)
                for (int b = 0; b < 12; b++)
                {
                    maxAbs = Math.Max(maxAbs, Math.Abs(Kr[a, b]));
                    maxDiff = Math.Max(maxDiff, Math.Abs(Kr[a, b] - Kref[a, b]));
                }
            // Both 12b and 12c read Kref as it stands after ApplyEndReleases. 12b scales the
            // largest entrywise gap by Kr's largest entry, giving 0 if Kr is all zero.
            Add(list, "12b", "M33 both ends condensation", "max |ΔK|/|K|",
                maxAbs == 0 ? 0 : maxDiff / maxAbs, 0, "parity vs row/col drop", 1e-9);
            Add(list, "12c", "M33 both ends condensation", "Kθ3Iθ3I", Kref[5, 5], 0,
                "released diagonal is zero", 1e-8);
        }

        /// <summary>
        /// Checks superposition of load combinations. The same beam is solved for a uniform load,
        /// for a midspan point load, and for 1.2·q plus 1.6·P together. The factored sum of the
        /// first two must reproduce the direct solve in displacements and reactions.
        /// </summary>
        private static void Case13LinearCombinations(List<FrameVerifyCase> list)
        {
            double E = 3e10, b = 0.3, d = 0.6, L = 6.0, q = 1e4, P = 2e4;
            var sec = Rect(E, b, d, false);
            int midNode = 4;
            double f1 = 1.2, f2 = 1.6;
            var m1 = BeamAlongX(8, sec, L);
            m1.Fix(0, true, true, true, true, false, false);
            m1.Fix(8, false, true, true, true, false, false);
            for (int e = 0; e < 8; e++) m1.AddUniformLocal(e, -q, 2);
            m1.Solve();
            var m2 = BeamAlongX(8, sec, L);
            m2.Fix(0, true, true, true, true, false, false);
            m2.Fix(8, false, true, true, true, false, false);
            m2.AddNodalForce(midNode, 2, -P);
            m2.Solve();
            var mC = BeamAlongX(8, sec, L);
            mC.Fix(0, true, true, true, true, false, false);
            mC.Fix(8, false, true, true, true, false, false);
            for (int e = 0; e < 8; e++) mC.AddUniformLocal(e, -q * f1, 2);
            mC.AddNodalForce(midNode, 2, -P * f2);
            mC.Solve();

            // nd is taken from m1 but sizes the arrays for all three models, which share one node
            // layout from BeamAlongX(8, …).
            int nd = m1.NodalDofCount;
            double[] u1 = new double[nd], u2 = new double[nd], uComb = new double[nd], uDirect = new double[nd];
            m1.CopyU(u1);
            m2.CopyU(u2);
            mC.CopyU(uDirect);
            // The check expects Combine to fill uComb with 1.2·u1 + 1.6·u2, entry by entry.
            FrameLinearCombination.Combine(uComb, new[] { u1, u2 }, new[] { f1, f2 });
            double errU = FrameLinearCombination.MaxAbsDiff(uComb, uDirect);
            double refMag = Math.Max(1e-12, Math.Abs(mC.U(midNode, 2)));
            // The reference is zero, so the scaled limit (about 1e-3 here) could only matter if it
            // reached 1. The row still needs a max gap below 1e-8.
            Add(list, "13a", "1.2 DL + 1.6 LL vs one solve", "max |ΔU|", errU, 0,
                "superposition of displacements", 1e-8 * Math.Max(1.0, refMag * 1e8));

            // Reactions use the same six-entries-per-node layout as displacements. Index 2 is node
            // 0's vertical reaction, and midNode·6 + 2 is node 4's vertical displacement.
            int ndr = m1.NodalDofCount;
            var r1 = new double[ndr];
            var r2 = new double[ndr];
            var rComb = new double[ndr];
            var rDirect = new double[ndr];
            m1.CopyReactions(r1);
            m2.CopyReactions(r2);
            mC.CopyReactions(rDirect);
            FrameLinearCombination.Combine(rComb, new[] { r1, r2 }, new[] { f1, f2 });
            double refRz = rDirect[2];
            Add(list, "13b", "1.2 DL + 1.6 LL vs one solve", "Rzi", rComb[2], refRz,
                "left vertical reaction", PassLimit);
            Add(list, "13c", "1.2 DL + 1.6 LL vs one solve", "mid δz", uComb[midNode * 6 + 2], mC.U(midNode, 2),
                "midspan deflection", PassLimit);
            var unet = new double[nd];
            // Combining u1 with itself at factors 1 and −1 must give exactly zero, which shows
            // that a negative factor subtracts.
            FrameLinearCombination.Combine(unet, new[] { u1, u1 }, new[] { 1.0, -1.0 });
            Add(list, "13d", "DL − DL", "max |U|", FrameLinearCombination.MaxAbsDiff(unet, new double[nd]), 0,
                "negative factor cancels", 1e-12);
        }

        /// <summary>
        /// Four 4 m columns stand at the corners of a 6 m square, with bases at z = 0 fully fixed
        /// and upper ends tied by a rigid diaphragm. In this method top[] and topE[] hold the fixed
        /// nodes at z = 0, and bot[] and botE[] hold the diaphragm nodes at z = clear.
        /// </summary>
        private static void Case14RigidDiaphragm(List<FrameVerifyCase> list)
        {
            double E = 3e10, L = 4.0, b = 0.4, d = 0.4;
            double clear = L;
            double Pval = 1e5, n = 4.0;
            var sec = Rect(E, b, d, false);
            var top = new int[4];
            var bot = new int[4];
            var m = new FrameStaticModel();
            var x = new[] { 0.0, 6.0, 6.0, 0.0 };
            var y = new[] { 0.0, 0.0, 6.0, 6.0 };
            for (int c = 0; c < 4; c++)
            {
                top[c] = m.AddNode(x[c], y[c], 0);
                bot[c] = m.AddNode(x[c], y[c], clear);
                m.Fix(top[c], true, true, true, true, true, true);
                m.AddFrame(top[c], bot[c], sec, 1, 0, 0, 0, 0);
            }
            m.AddRigidDiaphragm(new[] { bot[0], bot[1], bot[2], bot[3] });
            for (int c = 0; c < 4; c++) m.AddNodalForce(bot[c], 0, Pval / n);
            m.Solve();
            // The reference treats each column as a cantilever with a free top rotation. k1 =
            // 3EI/L³ = 3·6.4e7/64 = 3e6, so ux = 1e5/(4·3e6) ≈ 8.33e-3 m.
            double k1 = 3.0 * E * sec.I33 / (L * L * L);
            double refUx = Pval / (n * k1);
            Add(list, "14a", "4-col rigid floor, P/4 each", "ux top0", m.U(bot[0], 0), refUx,
                "4 cantilevers 3EI/H^3", 0.03);
            // umin and umax are seeded from corner 0. Under symmetric loading, their spread and
            // the largest |uy| and |rz| must all stay below 1e-8.
            double umin = 0, umax = 0, maxUy = 0, maxRz = 0;
            for (int c = 0; c < 4; c++)
            {
                double ux = m.U(bot[c], 0);
                if (c == 0) { umin = umax = ux; }
                if (ux > umax) umax = ux;
                if (ux < umin) umin = ux;
                maxUy = Math.Max(maxUy, Math.Abs(m.U(bot[c], 1)));
                maxRz = Math.Max(maxRz, Math.Abs(m.U(bot[c], 5)));
            }
            Add(list, "14b", "4-col rigid floor, P/4 each", "Δux between tops", umax - umin, 0,
                "all Ux equal", 1e-8);
            Add(list, "14c", "4-col rigid floor, P/4 each", "Uy, Rz ~ 0", Math.Max(maxUy, maxRz), 0,
                "no torsion", 1e-8);

            // 14d-f: one push at a corner; the rigid floor must rotate about Z
            // and the base reactions must balance the story shear.
            var m2 = new FrameStaticModel();
            var topE = new int[4];
            var botE = new int[4];
            for (int c = 0; c < 4; c++)
            {
                topE[c] = m2.AddNode(x[c], y[c], 0);
                botE[c] = m2.AddNode(x[c], y[c], clear);
                m2.Fix(topE[c], true, true, true, true, true, true);
                m2.AddFrame(topE[c], botE[c], sec, 1, 0, 0, 0, 0);
            }
            m2.AddRigidDiaphragm(new[] { botE[0], botE[1], botE[2], botE[3] });
            m2.AddNodalForce(botE[0], 0, Pval);
            m2.Solve();
            const int eref = 0; // corner index carrying the eccentric push, x,y = 0,0
            // Corner 0 at (0,0) is the reference point. The full X load there acts 3 m off the
            // centroid (3,3) in Y, so the floor twists.
            double uEx = m2.U(botE[eref], 0), uEy = m2.U(botE[eref], 1), fRz = m2.U(botE[eref], 5);
            double maxR = 0;
            for (int c = 1; c < 4; c++)
            {
                double ddx = x[c] - x[eref];
                double ddy = y[c] - y[eref];
                // Rigid-body motion in plan: a point offset by (dx, dy) from the reference moves
                // ux = u0 − dy·θz and uy = v0 + dx·θz, and shares θz. For example, corner 2 at
                // (6,6) must have ux = uEx − 6θ and uy = uEy + 6θ.
                double ex = uEx - ddy * fRz;
                double ey = uEy + ddx * fRz;
                maxR = Math.Max(maxR, Math.Abs(m2.U(botE[c], 0) - ex));
                maxR = Math.Max(maxR, Math.Abs(m2.U(botE[c], 1) - ey));
                maxR = Math.Max(maxR, Math.Abs(m2.U(botE[c], 5) - fRz));
            }
            Add(list, "14d", "Corner P, rigid floor", "kinematic residual", maxR, 0,
                "u = u_m + θ×r", 1e-8);
            Add(list, "14e", "Corner P, rigid floor", "|Rz| > 0", Math.Abs(fRz) > 1e-10 ? 1 : 0, 1,
                "eccentric load twists", 1e-12);
            double sumBX = 0;
            // Base reactions are summed at the fixed nodes and must equal −P, opposing the applied
            // storey shear.
            for (int c = 0; c < 4; c++) sumBX += m2.Reaction(topE[c], 0);
            Add(list, "14f", "Corner P, rigid floor", "ΣRbase X", sumBX, -Pval, "equilibrium of story shear", PassLimit);
        }


        /// <summary>
        /// Tip deflection of a one-element cantilever from the 2×2 tip block of elastic plus
        /// consistent geometric stiffness, with a = P/L. The entries are 12EI/L³ + 6a/5, coupling
        /// −6EI/L² − aL/10, and 4EI/L + 2aL²/15. With tip force H and zero tip moment, Cramer's
        /// rule gives w = kb·H/det. Positive pTension stiffens; negative softens.
        /// </summary>
        private static double CantileverTipDeltaKeKg(double ei, double L, double H, double pTension)
        {
            double a = pTension / L;
            double ka = 12.0 * ei / (L * L * L) + a * 6.0 / 5.0;
            double offDiag = -6.0 * ei / (L * L) - a * L / 10.0;
            double kb = 4.0 * ei / L + a * (2.0 * L * L / 15.0);
            double det = ka * kb - offDiag * offDiag;
            return kb * H / det;
        }
        /// <summary>
        /// Exact amplification of a tip-loaded cantilever under axial compression, with u =
        /// L·√(P/EI). For 0.2 of the cantilever's Euler load, u = (π/2)·√0.2 ≈ 0.702 and tan u ≈
        /// 0.847, so the ratio ≈ 1.25. The expression is 0/0 at u = 0 and diverges at u = π/2, so
        /// it needs a load strictly between.
        /// </summary>
        private static double CantileverStabilityAmp(double pCompression, double ei, double L)
        {
            double u = L * Math.Sqrt(pCompression / ei);
            double t = Math.Tan(u);
            return 3.0 * (t - u) / (u * u * u);
        }

        /// <summary>
        /// P-Delta checks on a 4 m cantilever. pcr = π²EI/(4L²) is the Euler load for effective
        /// length 2L. With EI = 1.62e8 it is about 2.50e7, so 0.2·pcr ≈ 5.0e6 of axial force acts
        /// against a 2e4 transverse tip load.
        /// </summary>
        private static void Case15PDelta(List<FrameVerifyCase> list)
        {
            double E = 3e10, b = 0.3, d = 0.6, L = 4.0, P = 2e4;
            var sec = Rect(E, b, d, false);
            double ei = E * sec.I33;
            double pcr = Math.PI * Math.PI * ei / (4.0 * L * L);

            var lin = new FrameStaticModel();
            int a = lin.AddNode(0, 0, 0);
            int n = lin.AddNode(L, 0, 0);
            lin.Fix(a, true, true, true, true, true, true);
            lin.AddFrame(a, n, sec, 0, 0, 1, 0, 0);
            lin.AddNodalForce(n, 2, -P);
            lin.Solve();
            double dLin = lin.U(n, 2);
            double refLin = -P * L * L * L / (3.0 * ei);
            Add(list, "15a", "Cantilever linear (P=0)", "δz tip", dLin, refLin, "PL^3/3EI", PassLimit);

            var zero = new FrameStaticModel();
            int a0 = zero.AddNode(0, 0, 0);
            int n0 = zero.AddNode(L, 0, 0);
            zero.Fix(a0, true, true, true, true, true, true);
            zero.AddFrame(a0, n0, sec, 0, 0, 1, 0, 0);
            zero.AddNodalForce(n0, 2, -P);
            // With no axial load the geometric stiffness is zero, so SolvePDelta must reproduce
            // the linear result.
            zero.SolvePDelta(20, 1e-8);
            Add(list, "15b", "P-Delta with P=0", "δz tip", zero.U(n0, 2), dLin, "must match linear", PassLimit);

            double frac = 0.2, pComp = frac * pcr;
            var pComp_m = new FrameStaticModel();
            int a1 = pComp_m.AddNode(0, 0, 0);
            int n1 = pComp_m.AddNode(L, 0, 0);
            pComp_m.Fix(a1, true, true, true, true, true, true);
            pComp_m.AddFrame(a1, n1, sec, 0, 0, 1, 0, 0);
            pComp_m.AddNodalForce(n1, 2, -P);
            // An X force of −pComp at the tip of a member along X puts it in compression. The
            // tension model below applies +pComp.
            pComp_m.AddNodalForce(n1, 0, -pComp);
            pComp_m.SolvePDelta(20, 1e-8);
            double dComp = pComp_m.U(n1, 2);
            // The reference gets −P as H and −pComp as the tension-positive axial force, matching
            // the signs of the model's loads.
            double refComp = CantileverTipDeltaKeKg(ei, L, -P, -pComp);
            Add(list, "15c", "Cantilever compression 0.2 Pcr", "|δ_pd| > |δ0|",
                Math.Abs(dComp) > Math.Abs(dLin) ? 1 : 0, 1, "P-Delta amplification", 1e-12);
            Add(list, "15d", "Cantilever compression 0.2 Pcr", "δz vs Ke+Kg 2×2", dComp, refComp,
                "consistent geometric stiffness", PassLimit);
            // The stability function describes a continuous beam while the model uses one cubic
            // element, hence the looser 5% limit.
            double refClosed = CantileverStabilityAmp(pComp, ei, L);
            Add(list, "15e", "Cantilever compression 0.2 Pcr", "δz vs stability fn",
                dComp, refLin * refClosed, "3(tan u−u)/u³", 0.05);

            var tens = new FrameStaticModel();
            int a2 = tens.AddNode(0, 0, 0);
            int n2 = tens.AddNode(L, 0, 0);
            tens.Fix(a2, true, true, true, true, true, true);
            tens.AddFrame(a2, n2, sec, 0, 0, 1, 0, 0);
            tens.AddNodalForce(n2, 2, -P);
            tens.AddNodalForce(n2, 0, pComp);
            tens.SolvePDelta(20, 1e-8);
            double dTen = tens.U(n2, 2);
            Add(list, "15f", "Cantilever tension 0.2 Pcr", "|δ_t| < |δ0|",
                Math.Abs(dTen) < Math.Abs(dLin) ? 1 : 0, 1, "tension stiffening", 1e-12);
            // These residual rows use the zero-reference rule, so their 1e-4 limit still means an
            // absolute 1e-8 test.
            pComp_m.GlobalLoadBalance(out double rTx, out _, out double rTz);
            Add(list, "15g", "Cantilever compression 0.2 Pcr", "ΣFx residual", rTx, 0, "equilibrium", 1e-4);
            Add(list, "15h", "Cantilever compression 0.2 Pcr", "ΣFz residual", rTz, 0, "equilibrium", 1e-4);
            Add(list, "15i", "P-Delta iteration", "converged", pComp_m.LastPDeltaConverged ? 1 : 0,
                1, "displacements settled", 1e-12);

            // A vertical column loaded in X repeats the compression check with the member along Z,
            // so the P-Delta terms pass through a different local-to-global transform.
            double H = 4.0, P2 = 1e4;
            var vertP = Rect(E, 0.3, 0.3, false);
            double I2 = vertP.I33;
            double ei2 = E * I2;
            double pcr2 = Math.PI * Math.PI * ei2 / (4.0 * H * H);
            var lin2 = new FrameStaticModel();
            int c0 = lin2.AddNode(0, 0, 0);
            int c1 = lin2.AddNode(0, 0, H);
            lin2.Fix(c0, true, true, true, true, true, true);
            lin2.AddFrame(c0, c1, vertP, 1, 0, 0, 0, 0);
            lin2.AddNodalForce(c1, 0, P2);
            lin2.Solve();
            var comp2 = new FrameStaticModel();
            int d0 = comp2.AddNode(0, 0, 0);
            int d1 = comp2.AddNode(0, 0, H);
            comp2.Fix(d0, true, true, true, true, true, true);
            comp2.AddFrame(d0, d1, vertP, 1, 0, 0, 0, 0);
            comp2.AddNodalForce(d1, 0, P2);
            comp2.AddNodalForce(d1, 2, -0.2 * pcr2);
            comp2.SolvePDelta(20, 1e-8);
            Add(list, "15j", "Column along Z, compression", "|ux_pd| > |ux0|",
                Math.Abs(comp2.U(d1, 0)) > Math.Abs(lin2.U(c1, 0)) ? 1 : 0, 1,
                "3D transform P-Delta", 1e-12);
            comp2.GlobalLoadBalance(out double r2X, out _, out _);
            Add(list, "15k", "Column along Z, compression", "ΣFx residual", r2X, 0, "equilibrium", 1e-4);
            double m131 = lin.ElementForce(0, 5);
            double m132 = pComp_m.ElementForce(0, 5);
            // Reference base moment: the linear HL plus P times the tip deflection, with the added
            // term taking the sign of the linear moment so it increases the magnitude. Math.Sign
            // receives 1 when m131 is exactly zero. The limit is 8%.
            double refPDMk = m131 + Math.Sign(m131 == 0 ? 1 : m131) * pComp * Math.Abs(dComp);
            Add(list, "15l", "Cantilever compression 0.2 Pcr", "|M33_I pd| > |linear|",
                Math.Abs(m132) > Math.Abs(m131) ? 1 : 0, 1,
                "Ke+Kg end moment includes PΔ", 1e-12);
            Add(list, "15m", "Cantilever compression 0.2 Pcr", "M33_I vs HL+Pδ",
                m132, refPDMk, "base moment", 0.08);
            var two = new FrameStaticModel();
            int m10 = two.AddNode(0, 0, 0);
            int m11 = two.AddNode(L / 2, 0, 0);
            int m12 = two.AddNode(L, 0, 0);
            two.Fix(m10, true, true, true, true, true, true);
            int f2 = two.AddFrame(m10, m11, sec, 0, 0, 1, 0, 0);
            two.AddFrame(m11, m12, sec, 0, 0, 1, 0, 0);
            two.AddNodalForce(m12, 2, -P);
            two.AddNodalForce(m12, 0, -pComp);
            two.SolvePDelta(20, 1e-8);
            double uMid = two.U(m11, 2);
            double uTip = two.U(m12, 2);
            // The midspan moment is read at the J end of the first element and negated, as the row
            // note says, so its sign matches the positive reference.
            double m133 = -two.ElementForce(f2, 11);

            // Statics of the free half: H·(L/2) = 2e4·2 = 4e4, plus the axial force times (uMid −
            // uTip). That difference is positive because the tip deflects further downward.
            double refChord2 = P * (L / 2) + pComp * (uMid - uTip);
            Add(list, "15n", "Two-element cantilever P-Delta", "M33 at mid", m133, refChord2,
                "H·(L/2) + P·(δ_mid−δ_tip), J-end sign flipped", 0.08);
        }


        /// <summary>
        /// Drives FramePDeltaForceRecovery.Apply on hand-made station data with no model. The 17
        /// stations t = i/16 carry a cubic cantilever shape with tip δ0, a linear moment N0(1 − t),
        /// a constant shear N0/L and an axial force H. vPD is read back after the call, so Apply is
        /// expected to update it in place.
        /// </summary>
        private static void Case16PDeltaMemberForces(List<FrameVerifyCase> list)
        {
            double L = 4.0, P = 2e4, H = 2e5, delta0 = 0.12;
            int n = 17;
            var f = new double[n];
            var vPD = new double[n];
            var vLin = new double[n];
            var uPD = new double[n];
            var uLin = new double[n];
            var n2 = new double[n];
            // Here P is the transverse tip force and H the axial force, so the I-end moment is P·L
            // + H·δ0 = 8e4 + 2.4e4 = 1.04e5.
            double N0 = P * L + H * delta0;
            for (int i = 0; i < n; i++)
            {
                double t = i / 16.0;
                uPD[i] = 0.5 * delta0 * t * t * (3.0 - t);
                n2[i] = H;
                vPD[i] = N0 * (1.0 - t);
                vLin[i] = N0 / L;
            }
            FramePDeltaForceRecovery.Apply(f, vPD, vLin, new double[n], uPD, uLin, n2, 0.0, 0.0, L);
            int mid = 8;
            // Worked example: at t = 0.5 the shape is 0.3125δ0 against a chord of 0.5δ0.
            // N·(v_chord − v) therefore adds 0.1875·H·δ0 to the linear 0.5PL + 0.5Hδ0. The total
            // is 4e4 + 1.65e4 = 5.65e4.
            double refMid = 0.5 * P * L + 0.6875 * H * delta0;
            Add(list, "16a", "P-δ station recovery", "M33 at mid", vPD[mid], refMid, "linear P-Δ + N·(v_chord−v)", 0.02);
            Add(list, "16b", "P-δ station recovery", "M33 at I", vPD[0], N0, "ends keep Ke+Kg", 1e-9);
            Add(list, "16c", "P-δ station recovery", "M33 at J", vPD[16], 0, "free end stays 0", 1e-9);
            double chordMid = 0.5 * delta0;
            // ChordDeviation is checked as v minus the chord value at t: 0.3125·0.12 − 0.5·0.12 =
            // −0.0225.
            double deltaChord = FramePDeltaForceRecovery.ChordDeviation(0, delta0, uPD[mid], 0.5);
            Add(list, "16d", "P-δ station recovery", "v−v_chord at mid", deltaChord, uPD[mid] - chordMid,
                "cubic cantilever 0.3125−0.5", 1e-12);
        }

        /// <summary>
        /// Beam-column station recovery: moment and shear under axial load,
        /// the effect of a flipped axial sign, and a cambered fixed beam.
        /// </summary>
        private static void Case19BeamColumnEquilibrium(List<FrameVerifyCase> list)
        {
            // Section A: member-force equilibrium.
            double L = 4.0, P = 132.0, H = 1200.0, delta0 = 0.08;
            int n = 17;
            var f = new double[n];
            var v = new double[n];
            var vch = new double[n];
            var aux = new double[n];
            var u = new double[n];
            var uc = new double[n];
            var nAx = new double[n];
            // axial is the I-end moment 528 + 96 = 624, and the shear array starts at 624/4 = 156.
            double axial = P * L + H * delta0;
            for (int i = 0; i < n; i++)
            {
                double t = i / 16.0;
                u[i] = delta0 * t * t * (3.0 - t) * 0.5;
                nAx[i] = H;
                v[i] = axial * (1.0 - t);
                vch[i] = axial / L;
            }
            FramePDeltaForceRecovery.Apply(f, v, vch, aux, u, uc, nAx, 0.0, 0.0, L);
            int mid = 8;
            // Worked example: the linear moment at mid is 312. The shape value 0.025 against a
            // chord of 0.04 adds H·0.015 = 18, giving 330; subtracting it instead would give 294.
            Add(list, "19a", "Beam-column equilibrium", "M33 at mid", v[mid], 330.0,
                "H(L−x)+P(δ−v), not the chord line 294", 1e-8);
            Add(list, "19b", "Beam-column equilibrium", "M33 at I", v[0], axial,
                "end keeps Ke+Kg", 1e-9);
            // The shear must fall from 156 to P = 132, a drop of H·δ0/L = 24.
            Add(list, "19c", "Beam-column equilibrium", "V22", vch[mid], P,
                "shear perpendicular to the undeformed axis", 1e-8);

            // Section B: the same member with the axial sign flipped.
            for (int i = 0; i < n; i++)
            {
                double t = i / 16.0;
                u[i] = delta0 * t * t * (3.0 - t) * 0.5;
                // The arrays are refilled because the first Apply call rewrote v and vch. Only nAx
                // changes sign, so the 18 is subtracted and the mid moment becomes 294.
                nAx[i] = -H;
                v[i] = axial * (1.0 - t);
                vch[i] = axial / L;
            }
            FramePDeltaForceRecovery.Apply(f, v, vch, aux, u, uc, nAx, 0.0, 0.0, L);
            Add(list, "19d", "Beam-column equilibrium", "M33 mid if N flipped", v[mid], 294.0,
                "tension-positive axial under-reports the moment", 1e-6);

            // Section C: fixed beam under a uniform load with a camber shape.
            double Lf = 6.0, q = 10.0, camber = 0.02, Nf = 500.0;
            int nf = 17;
            var mf = new double[nf];
            var vf = new double[nf];
            var camberShape = new double[nf];
            var scratch = new double[nf];
            var nf3 = new double[nf];
            for (int i = 0; i < nf; i++)
            {
                double x = Lf * i / 16.0;
                double t = i / 16.0;
                // First-order moment of a fixed beam under uniform q: qL²/12 = 30 at both ends and
                // −qL²/24 = −15 at midspan.
                mf[i] = q * Lf * Lf / 12.0 - q * Lf / 2.0 * x + q * x * x / 2.0;
                // The camber 16c·t²(1 − t)² is zero with zero slope at both ends and peaks at c =
                // 0.02 at mid, so its chord is zero.
                camberShape[i] = camber * 16.0 * t * t * (1.0 - t) * (1.0 - t);
                nf3[i] = Nf;
            }
            FramePDeltaForceRecovery.Apply(
                scratch, mf, vf, scratch, camberShape, scratch, nf3,
                0.0, -mf[0], Lf);
            // With a zero chord, N·(v_chord − v) at mid is 500·(0 − 0.02) = −10, so the expected
            // moment is −15 − 10 = −25.
            Add(list, "19e", "Fixed beam camber P-δ", "M33 at mid", mf[mid],
                -q * Lf * Lf / 24.0 - Nf * camber,
                "first-order moment plus P·v_particular", 1e-8);
        }


        /// <summary>
        /// Two identical four-column models with rigid diaphragms, one solved linearly and one with
        /// SolvePDelta. Each column carries P/4 laterally and 0.2 of its own Euler load axially. EI
        /// = 6.4e7 gives pcr ≈ 9.87e6, so pComp ≈ 1.97e6 per column.
        /// </summary>
        private static void Case17DiaphragmPDelta(List<FrameVerifyCase> list)
        {
            double E = 3e10, L = 4.0, span = 6.0, P = 8e4;
            var sec = Rect(E, 0.4, 0.4, false);
            double ei = E * sec.I33;
            double pcr = Math.PI * Math.PI * ei / (4.0 * L * L);
            double pComp = 0.2 * pcr;
            var cN = new[] { 0.0, span, span, 0.0 };
            var cB = new[] { 0.0, 0.0, span, span };

            var lin = new FrameStaticModel();
            var pd = new FrameStaticModel();
            var linTop = new int[4];
            var pdTop = new int[4];
            // Both models get identical nodes, frames and loads from one loop, so differences
            // between them come only from the solve.
            for (int c = 0; c < 4; c++)
            {
                int lb = lin.AddNode(cN[c], cB[c], 0);
                linTop[c] = lin.AddNode(cN[c], cB[c], L);
                lin.Fix(lb, true, true, true, true, true, true);
                lin.AddFrame(lb, linTop[c], sec, 1, 0, 0, 0, 0);
                int pb = pd.AddNode(cN[c], cB[c], 0);
                pdTop[c] = pd.AddNode(cN[c], cB[c], L);
                pd.Fix(pb, true, true, true, true, true, true);
                pd.AddFrame(pb, pdTop[c], sec, 1, 0, 0, 0, 0);
            }
            for (int c = 0; c < 4; c++)
            {
                lin.AddNodalForce(linTop[c], 0, P / 4.0);
                lin.AddNodalForce(linTop[c], 2, -pComp);
                pd.AddNodalForce(pdTop[c], 0, P / 4.0);
                pd.AddNodalForce(pdTop[c], 2, -pComp);
            }
            lin.AddRigidDiaphragm(new[] { linTop[0], linTop[1], linTop[2], linTop[3] });
            pd.AddRigidDiaphragm(new[] { pdTop[0], pdTop[1], pdTop[2], pdTop[3] });
            lin.Solve();
            pd.SolvePDelta(20, 1e-8);
            // Each column is one element, like the 2×2 Ke+Kg reference, so a 1e-6 limit is used.
            // The diaphragm must carry the geometric stiffness through unchanged.
            double refPd = CantileverTipDeltaKeKg(ei, L, P / 4.0, -pComp);
            Add(list, "17a", "4-col diaphragm P-Delta", "ux vs one cantilever", pd.U(pdTop[0], 0), refPd,
                "Kg through diaphragm offsets", 1e-6);
            double maxD = 0;
            for (int c = 1; c < 4; c++) maxD = Math.Max(maxD, Math.Abs(pd.U(pdTop[c], 0) - pd.U(pdTop[0], 0)));
            Add(list, "17b", "4-col diaphragm P-Delta", "Δux between tops", maxD, 0,
                "rigid floor, no torsion", 1e-8);
            Add(list, "17c", "4-col diaphragm P-Delta", "|ux_pd| > |ux_lin|",
                Math.Abs(pd.U(pdTop[0], 0)) > Math.Abs(lin.U(linTop[0], 0)) ? 1 : 0, 1, "compression amplifies", 1e-12);
            // ΣFx and ΣFz use the zero-reference rule, so their 1e-4 and 1e-3 limits both reduce
            // to an absolute 1e-8 test.
            pd.GlobalLoadBalance(out double r0, out _, out double r3);
            Add(list, "17d", "4-col diaphragm P-Delta", "ΣFx residual", r0, 0,
                "story shear equilibrium", 1e-4);
            Add(list, "17e", "4-col diaphragm P-Delta", "ΣFz residual", r3, 0,
                "gravity equilibrium", 1e-3);
            Add(list, "17f", "4-col diaphragm P-Delta", "converged", pd.LastPDeltaConverged ? 1 : 0,
                1, "axial iteration", 1e-12);

            // Corner load under P-Delta: every top node must follow
            // u_i = u_m + θ×r of the rigid floor.
            var pd2 = new FrameStaticModel();
            var topE = new int[4];
            var botE = new int[4];
            for (int c = 0; c < 4; c++)
            {
                topE[c] = pd2.AddNode(cN[c], cB[c], 0);
                botE[c] = pd2.AddNode(cN[c], cB[c], L);
                pd2.Fix(topE[c], true, true, true, true, true, true);
                pd2.AddFrame(topE[c], botE[c], sec, 1, 0, 0, 0, 0);
            }
            for (int c = 0; c < 4; c++) pd2.AddNodalForce(botE[c], 2, -pComp);
            pd2.AddRigidDiaphragm(new[] { botE[0], botE[1], botE[2], botE[3] });
            pd2.AddNodalForce(botE[0], 0, P);
            pd2.SolvePDelta(20, 1e-8);
            int ep = 0;
            double minR2 = double.MaxValue;
            // The centroid of the corners is (3,3), and every corner is 3√2 from it. The strict
            // less-than keeps the first corner, so ep ends up 0, the loaded one.
            double cN2 = (cN[0] + cN[1] + cN[2] + cN[3]) / 4.0, cB2 = (cB[0] + cB[1] + cB[2] + cB[3]) / 4.0;
            for (int c = 0; c < 4; c++)
            {
                double d2 = (cN[c] - cN2) * (cN[c] - cN2) + (cB[c] - cB2) * (cB[c] - cB2);
                if (d2 < minR2) { minR2 = d2; ep = c; }
            }
            double eUx = pd2.U(botE[ep], 0), eUy = pd2.U(botE[ep], 1), eRz = pd2.U(botE[ep], 5);
            double maxR = 0;
            for (int c = 0; c < 4; c++)
            {
                if (c == ep) continue;
                var rdN = cN[c] - cN[ep];
                var rdB = cB[c] - cB[ep];
                // Same plan kinematics as 14d, now under P-Delta: ux = u_ep − Δy·θz, uy = v_ep +
                // Δx·θz, with θz shared by every corner.
                double ex = eUx - rdB * eRz;
                double ey = eUy + rdN * eRz;
                maxR = Math.Max(maxR, Math.Abs(pd2.U(botE[c], 0) - ex));
                maxR = Math.Max(maxR, Math.Abs(pd2.U(botE[c], 1) - ey));
                maxR = Math.Max(maxR, Math.Abs(pd2.U(botE[c], 5) - eRz));
            }
            Add(list, "17g", "Eccentric P-Delta diaphragm", "kinematic residual", maxR, 0,
                "u = u_m + θ×r", 1e-8);
            Add(list, "17h", "Eccentric P-Delta diaphragm", "|Rz| > 0", Math.Abs(eRz) > 1e-12 ? 1 : 0, 1,
                "corner load twists", 1e-12);
        }



        /// <summary>
        /// Checks FrameConsistentField fixed-end vectors for uniform, partial trapezoidal and point
        /// loads, with and without a shear factor φ. It then checks particular-solution
        /// displacements at chosen stations. The vectors use this file's 12-entry end layout, with
        /// 1/7 as V2 and 5/11 as M33.
        /// </summary>
        private static void Case18ConsistentField(List<FrameVerifyCase> list)
        {
            double Le = 6.0, wStar = 8000.0, E = 3e10, b = 0.3, d = 0.5;
            double I = b * d * d * d / 12.0;
            double eI = E * I;

            FrameConsistentField.SpanLoad udl = new FrameConsistentField.SpanLoad
            {
                Axis = 1, Kind = 1, X1 = 0, X2 = Le, Q1 = wStar, Q2 = wStar,
            };
            var f0 = new double[12];
            // Each check starts from a fresh zeroed array. With w = 8000 and L = 6, VI = wL/2 =
            // 24000 and MI = −MJ = wL²/12 = 24000.
            FrameConsistentField.AddFixedEnd(f0, Le, 0, 0, udl);
            Add(list, "18a", "Consistent UDL φ=0", "VI", f0[1], wStar * Le / 2.0, "wL/2", 1e-9);
            Add(list, "18b", "Consistent UDL φ=0", "MI", f0[5], wStar * Le * Le / 12.0, "wL^2/12", 1e-9);
            Add(list, "18c", "Consistent UDL φ=0", "MJ", f0[11], -wStar * Le * Le / 12.0, "-wL^2/12", 1e-9);

            double x1 = 1.2, x2 = 4.4, p1 = 5000, p2 = 9000;
            FrameConsistentField.SpanLoad trap = new FrameConsistentField.SpanLoad
            {
                Axis = 1, Kind = 1, X1 = x1, X2 = x2, Q1 = p1, Q2 = p2,
            };
            var f1f = new double[12];
            var f1l = new double[12];
            FrameConsistentField.AddFixedEnd(f1f, Le, 0, 0, trap);
            LegacyTransverse(2, Le, x1, x2, p1, p2, f1l);
            // LegacyTransverse computes the same partial trapezoid by direct polynomial integrals.
            // MaxRel takes the worst entrywise relative gap, so every slot must agree to 1e-8.
            Add(list, "18d", "Partial trap φ=0 vs legacy", "max |Δ| / |ref|", MaxRel(f1f, f1l), 0, "plane v2", 1e-8);

            FrameConsistentField.SpanLoad trap3 = trap;
            trap3.Axis = 2;
            var f2f = new double[12];
            var f2l = new double[12];
            FrameConsistentField.AddFixedEnd(f2f, Le, 0, 0, trap3);
            LegacyTransverse(3, Le, x1, x2, p1, p2, f2l);
            Add(list, "18e", "Partial trap φ=0 vs legacy", "max |Δ| / |ref|", MaxRel(f2f, f2l), 0, "plane v3", 1e-8);

            // Point force φ = 0, LE = 6, a = 1.7 from I.
            double Le3 = Le, cP = 1.7, P = 12000;
            double bP = Le3 - cP;
            f0 = new double[12];
            FrameConsistentField.SpanLoad point = new FrameConsistentField.SpanLoad
            {
                Axis = 1, Kind = 1, Point = true, X1 = cP, Q1 = P,
            };
            FrameConsistentField.AddFixedEnd(f0, Le3, 0, 0, point);
            double r1 = P * bP * bP * (Le3 + 2.0 * cP) / (Le3 * Le3 * Le3);
            double r2 = P * cP * cP * (Le3 + 2.0 * bP) / (Le3 * Le3 * Le3);
            double m1 = P * cP * bP * bP / (Le3 * Le3);
            double m2 = -P * cP * cP * bP / (Le3 * Le3);
            Add(list, "18f", "Point force φ=0", "VI", f0[1], r1, "legacy", 1e-9);
            Add(list, "18g", "Point force φ=0", "MJ", f0[11], m2, "legacy", 1e-9);
            Add(list, "18h", "Point force φ=0", "VJ", f0[7], r2, "legacy", 1e-9);
            Add(list, "18i", "Point force φ=0", "MI", f0[5], m1, "legacy", 1e-9);

            // φ > 0 keeps equilibrium.
            double phi = 0.35;
            var fped = new double[12];
            var fped0 = new double[12];
            FrameConsistentField.AddFixedEnd(fped, Le, phi, 0, trap);
            FrameConsistentField.AddFixedEnd(fped0, Le, 0, 0, trap);
            // Whatever φ does to the moments, the end shears must still add up to the load
            // resultant (5000 + 9000)/2·3.2 = 22400.
            double refIj = (p1 + p2) * 0.5 * (x2 - x1);
            Add(list, "18j", "Partial trap φ>0", "VI+VJ", fped[1] + fped[7], refIj, "equilibrium", 1e-8);
            // 18k passes only if φ = 0.35 moves MI by more than a millionth of its φ = 0 value.
            Add(list, "18k", "Partial trap φ>0", "|ΔM| vs φ=0", Math.Abs(fped[5] - fped0[5]) > Math.Abs(fped0[5]) * 1e-6 ? 1 : 0, 1,
                "shear changes the fixed-end moment", 1e-12);

            // Particular integral of the fixed-end UDL.
            double u = 0, v = 0, th = 0, m = 0, n = 0;
            // With x = L/2 and the final flag true, the result must match wL⁴/384EI. I =
            // 0.3·0.5³/12 = 0.003125 and EI = 9.375e7 give 8000·1296/(384·9.375e7) ≈ 2.88e-4.
            FrameConsistentField.AddParticular(ref u, ref v, ref th, ref m, ref n,
                Le, Le / 2.0, 0, 0, 1, 1, eI, 0, 0,
                new FrameConsistentField.SpanLoad { Axis = 1, Kind = 1, X1 = 0, X2 = Le, Q1 = wStar, Q2 = wStar }, true);
            double vRef = wStar * Math.Pow(Le, 4) / (384.0 * eI);
            Add(list, "18l", "Fixed UDL particular", "v mid", v, vRef, "wL^4/384EI", 1e-8);

            // The five accumulators are reset before each call so one station's values do not
            // carry into the next.
            u = v = th = m = n = 0;
            FrameConsistentField.AddParticular(ref u, ref v, ref th, ref m, ref n,
                Le, Le, 0, 0, 1, 1, eI, 0, 0,
                new FrameConsistentField.SpanLoad { Axis = 1, Kind = 1, X1 = 0, X2 = Le, Q1 = wStar, Q2 = wStar }, false);
            // With the flag false and x = L, the deflection must come back to zero at the far end.
            Add(list, "18m", "Fixed UDL particular", "v(L)", v, 0, "closes", 1e-8);

            // As and G follow Rect's rules, A/1.2 and ν = 0.2. The factor (1 + 4φ) equals adding
            // wL²/(8GAs) to wL⁴/384EI when φ is 12EI/(GAs·L²).
            double As = b * d / 1.2;
            double G = E / 2.4;
            double gAs = G * As;
            double phiS = FrameConsistentField.Phi(E, I, G, As, Le);
            u = v = th = m = n = 0;
            FrameConsistentField.AddParticular(ref u, ref v, ref th, ref m, ref n,
                Le, Le / 2.0, phiS, 0, 1, 1, eI, gAs, gAs,
                new FrameConsistentField.SpanLoad { Axis = 1, Kind = 1, X1 = 0, X2 = Le, Q1 = wStar, Q2 = wStar }, true);
            double vmid = wStar * Math.Pow(Le, 4) / (384.0 * eI) * (1.0 + 4.0 * phiS);
            Add(list, "18n", "Fixed UDL + shear", "v mid", v, vmid, "wL^4/384EI·(1+4φ)", 1e-6);

            // A simply supported uniform load rotates each end by wL³/24EI. L/4 times that is
            // wL⁴/96EI = 4wL⁴/384EI, and adding the clamped wL⁴/384EI gives 5wL⁴/384EI.
            double wLHalf = wStar * Le * Le * Le / (24.0 * eI);
            double massHalf = Le / 4.0 * wLHalf;
            u = v = th = m = n = 0;
            FrameConsistentField.AddParticular(ref u, ref v, ref th, ref m, ref n,
                Le, Le / 2.0, 0, 0, 1, 1, eI, 0, 0,
                new FrameConsistentField.SpanLoad { Axis = 1, Kind = 1, X1 = 0, X2 = Le, Q1 = wStar, Q2 = wStar }, true);
            Add(list, "18o", "SS = cubic + particular", "v mid", massHalf + v, 5.0 * wStar * Math.Pow(Le, 4) / (384.0 * eI), "5wL^4/384EI", 1e-8);
            double aAt = E * b * d;
            u = v = th = m = n = 0;
            var ax = new FrameConsistentField.SpanLoad { Axis = 0, Kind = 1, X1 = 0, X2 = Le, Q1 = wStar, Q2 = wStar };
            // With EA = aAt = 3e10·0.15 = 4.5e9, the clamped bar's mid displacement is qL²/8EA =
            // 8000·36/(8·4.5e9) = 8e-6.
            FrameConsistentField.AddParticular(ref u, ref v, ref th, ref m, ref n, Le, Le / 2.0, 0, 0, aAt, 1, 1, 0, 0, ax, true);
            Add(list, "18p", "Fixed axial particular", "u mid", u, wStar * Le * Le / (8.0 * aAt), "qL^2/8EA", 1e-8);
        }

        /// <summary>Reference fixed-end forces of a partial trapezoidal load
        /// (plane v2 when <paramref name="plane"/>==2, otherwise plane v3).</summary>
        private static void LegacyTransverse(
            int plane, double Le, double x1, double x2,
            double p1, double p2, double[] f)
        {
            // The load is written as p(x) = (Pow·x + Lo)/dx, which equals p1 at x1 because (p2 −
            // p1)x1 + p1x2 − p2x1 = p1·dx. Each bracket below integrates x^k·(Pow·x + Lo), giving
            // the power differences up to x⁵.
            double Pow = p2 - p1;
            double Lo = p1 * x2 - p2 * x1;
            double dx = x2 - x1;
            double valMi = -2.0 / Math.Pow(Le, 3) * ((Math.Pow(x2, 5) - Math.Pow(x1, 5)) * Pow / 5.0
                + (Math.Pow(x2, 4) - Math.Pow(x1, 4)) * Lo / 4.0)
                + 3.0 / Math.Pow(Le, 2) * ((Math.Pow(x2, 4) - Math.Pow(x1, 4)) * Pow / 4.0
                + (Math.Pow(x2, 3) - Math.Pow(x1, 3)) * Lo / 3.0)
                - (Math.Pow(x2, 2) - Math.Pow(x1, 2)) * Pow / 2.0
                - (x2 - x1) * Lo;
            // After the sign change and division by dx, valMi is the integral of p·(1 − 3x²/L² +
            // 2x³/L³), an end force. valMj likewise uses 3x²/L² − 2x³/L³.
            valMi = -valMi / dx;
            double valMj = 2.0 / Math.Pow(Le, 3) * ((Math.Pow(x2, 5) - Math.Pow(x1, 5)) * Pow / 5.0
                + (Math.Pow(x2, 4) - Math.Pow(x1, 4)) * Lo / 4.0)
                + -3.0 / Math.Pow(Le, 2) * ((Math.Pow(x2, 4) - Math.Pow(x1, 4)) * Pow / 4.0
                + (Math.Pow(x2, 3) - Math.Pow(x1, 3)) * Lo / 3.0);
            valMj = -valMj / dx;
            // valVi and valVj start as minus the integrals of p against the rotation shapes x(1 −
            // x/L)² and x³/L² − x²/L. The branch below fixes their sign and scale.
            double valVi = -1.0 / Math.Pow(Le, 2) * ((Math.Pow(x2, 5) - Math.Pow(x1, 5)) * Pow / 5.0
                + (Math.Pow(x2, 4) - Math.Pow(x1, 4)) * Lo / 4.0)
                + 2.0 / Le * ((Math.Pow(x2, 4) - Math.Pow(x1, 4)) * Pow / 4.0
                + (Math.Pow(x2, 3) - Math.Pow(x1, 3)) * Lo / 3.0)
                - (Math.Pow(x2, 3) - Math.Pow(x1, 3)) * Pow / 3.0
                - (Math.Pow(x2, 2) - Math.Pow(x1, 2)) * Lo / 2.0;
            double valVj = -1.0 / Math.Pow(Le, 2) * ((Math.Pow(x2, 5) - Math.Pow(x1, 5)) * Pow / 5.0
                + (Math.Pow(x2, 4) - Math.Pow(x1, 4)) * Lo / 4.0)
                + 1.0 / Le * ((Math.Pow(x2, 4) - Math.Pow(x1, 4)) * Pow / 4.0
                + (Math.Pow(x2, 3) - Math.Pow(x1, 3)) * Lo / 3.0);
            // Plane 2 negates the rotation integrals and stores forces in slots 1/7 and moments in
            // 5/11. Plane 3 keeps the opposite moment sign and uses slots 2/8 and 4/10. The calls
            // above pair plane 2 with Axis 1 and plane 3 with Axis 2.
            if (plane == 2)
            {
                valVi = -valVi / dx;
                valVj = -valVj / dx;
                f[1] = valMi; f[7] = valMj; f[5] = valVi; f[11] = valVj;
            }
            else
            {
                valVi /= dx;
                valVj /= dx;
                f[2] = valMi; f[8] = valMj; f[4] = valVi; f[10] = valVj;
            }
        }

        /// <summary>
        /// Largest entrywise relative gap over the shorter array. Each denominator is the larger
        /// magnitude of the pair, floored at 1e-8, so slots that are zero in both arrays contribute
        /// 0.
        /// </summary>
        private static double MaxRel(double[] a, double[] b)
        {
            double e = 0;
            int n = Math.Min(a.Length, b.Length);
            for (int i = 0; i < n; i++)
            {
                double d = Math.Max(1e-8, Math.Max(Math.Abs(a[i]), Math.Abs(b[i])));
                e = Math.Max(e, Math.Abs(a[i] - b[i]) / d);
            }
            return e;
        }
    }
}
