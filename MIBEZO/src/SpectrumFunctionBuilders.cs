/*
 * Builds sampled elastic response spectra as parallel period and acceleration arrays plus a point
 * count, either from a few code parameters or from a national-code shape chosen by numeric type
 * id. Two sampling styles feed the shared Clamp step, which copies at most 500 points into arrays.
 * The UBC, ASCE and Eurocode 8 builders place breakpoints by hand through Add, which skips a
 * period equal to the previous one. Most national shapes go through Emit instead, which evaluates
 * a closure on a 0.05 s grid merged with corner periods, then sorts, deduplicates and zeroes
 * invalid values. BuildNational first lets SpectrumCodeCatalog rewrite the SpectrumInputs, then
 * dispatches; each builder reads its own mix of Ss, S1, Fa, Fv, Sds, Sd1, Tl, Ca and Cv as generic
 * slots.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Elastic response spectrum generators: UBC 97, ASCE 7 design, Eurocode 8 and
    /// national code shapes (Argentina, AS 1170.4, Chile, China, Colombia, Ecuador,
    /// IS 1893, NTC 2008, Italy, Newmark–Hall, NBCC 1995 / 2010 / 2015, NZS 1170.5,
    /// Peru, TSC 2007, Venezuela).
    /// </summary>
    internal static class SpectrumFunctionBuilders
    {
        // Shared legacy ids (must match SpectrumFunctionDialog.TYPE_*)
        public const int TypeUser       = 0;
        /// <summary>
        /// These ids are compared against the same integer type values that the catalog-backed
        /// predicates below receive.
        /// </summary>
        public const int TypeImport     = 1;
        public const int TypeUbc97      = 2;
        public const int TypeAsce710    = 3;
        public const int TypeAsce716    = 4;
        public const int TypeEurocode8  = 5;
        public const int TypeSbc301     = 6;

        /// <summary>True when the type is generated from code parameters.</summary>
        public static bool IsCodeGenerated(int typeT)
        {
            // Code-generated versus user or imported data is decided entirely by
            // SpectrumCodeCatalog, not by the constants above.
            return SpectrumCodeCatalog.IsCode(typeT);
        }

        /// <summary>True for response-spectrum ASCE families (SDS/SD1/TL in Fa/Fv).</summary>
        public static bool UsesAsceStyleParams(int typeT)
        {
            // The family tests below each ask the catalog for one SpectrumFamily value, so a type
            // id belongs to at most one of these three groups.
            return SpectrumCodeCatalog.Family(typeT) == SpectrumFamily.Asce;
        }

        /// <summary>True for Eurocode family (design accel + ground class).</summary>
        public static bool IsEurocodeFamily(int typeT)
        {
            return SpectrumCodeCatalog.Family(typeT) == SpectrumFamily.Eurocode;
        }

        /// <summary>True for national code editors kept outside the Eurocode/USA picker.</summary>
        public static bool IsNationalEditor(int typeT)
        {
            return SpectrumCodeCatalog.Family(typeT) == SpectrumFamily.National;
        }

        /// <summary>UBC 97 design spectrum from Ca, Cv.</summary>
        public static void BuildUbc97(double ca, double cv, out double[] t,
            out double[] sa, out int n)
        {
            var ts = new List<double>(64);
            var ss = new List<double>(64);
            // A non-positive Ca or Cv yields a two-point zero spectrum over 0–1 s instead of
            // dividing by zero in tS.
            if (ca <= 1e-30 || cv <= 1e-30)
            {
                ts.Add(0); ss.Add(0);
                ts.Add(1); ss.Add(0);
                t = ts.ToArray(); sa = ss.ToArray(); n = 2;
                return;
            }

            // tS is where the plateau 2.5·Ca meets the Cv/T branch; for example Ca = 0.4 and Cv =
            // 0.56 give tS = 0.56 s and tLow = 0.112 s.
            double tS = cv / (2.5 * ca);
            double tLow = 0.2 * tS;
            // The first three points make a linear rise from Ca at T = 0 to 2.5·Ca at tLow, then
            // the flat plateau up to tS.
            Add(ts, ss, 0,        ca);
            Add(ts, ss, tLow,     2.5 * ca);
            Add(ts, ss, tS,       2.5 * ca);
            double last = tS;
            for (double T = tS + 0.2; T <= 2.0001; T += 0.2)
            {
                last = T;
                Add(ts, ss, T, cv / T);
            }
            // When tS is already past 2 s the loop above adds nothing, last stays at tS, and no
            // 2.0 s point is inserted.
            if (last < 2.0) Add(ts, ss, 2.0, cv / 2.0);
            // Beyond 2 s (or beyond tS if larger) the Cv/T branch continues in 0.5 s steps up to
            // 10 s.
            for (double T = System.Math.Max(last, 2.0) + 0.5; T <= 10.0001; T += 0.5)
                Add(ts, ss, T, cv / T);

            Clamp(ts, ss, out t, out sa, out n);
        }

        /// <summary>ASCE 7 design (SDS/SD1, TL).</summary>
        public static void BuildAsceDesign(double sds, double sd1, double tL,
            out double[] t, out double[] sa, out int n)
        {
            var ts = new List<double>(80);
            var ss = new List<double>(80);
            // Either coefficient at or below 1e-30 produces the zero spectrum over 0–1 s.
            if (sds <= 1e-30 || sd1 <= 1e-30)
            {
                ts.Add(0); ss.Add(0);
                ts.Add(1); ss.Add(0);
                t = ts.ToArray(); sa = ss.ToArray(); n = 2;
                return;
            }
            // A missing or non-positive long-period transition falls back to 8 s.
            if (tL <= 1e-6) tL = 8.0;

            // tA = 0.2·tT and tT = SD1/SDS; for SDS = 1.0 and SD1 = 0.6 these are 0.12 s and 0.6
            // s.
            double tA = 0.2 * sd1 / sds;
            double tT = sd1 / sds;
            // The spectrum starts at 0.4·SDS at T = 0 and rises linearly to the SDS plateau at tA.
            Add(ts, ss, 0,    0.4 * sds);
            Add(ts, ss, tA,   sds);
            Add(ts, ss, tT,   sds);
            // The first descending sample is moved to a 0.2 s grid point after tT; Math.Round uses
            // banker's rounding, so tT = 0.5 gives round(2.5) = 2 and last = 0.6, while tT = 0.7
            // gives round(3.5) = 4 and last = 1.0.
            double last = 0.2 * (System.Math.Round(tT / 0.2, 0) + 1.0);
            // Ensures the first SD1/T sample lies strictly after the plateau end.
            if (last <= tT + 1e-9) last = tT + 0.2;
            Add(ts, ss, last, sd1 / last);
            double lastT = last;
            // Below 1 s the curve is filled in 0.2 s steps counted from the rounded start, then
            // 1.0 s is added explicitly.
            if (lastT < 1.0)
            {
                for (double T = lastT + 0.2; T < 1.0; T += 0.2)
                {
                    lastT = T;
                    Add(ts, ss, T, sd1 / T);
                }
                lastT = 1.0;
                Add(ts, ss, 1.0, sd1 / 1.0);
            }
            // The 0.2 s steps continue up to 1.8 s, and the 1e-6 allowance lets an accumulated
            // value just above 1.8 still be included.
            if (lastT < 1.8)
            {
                for (double T = lastT + 0.2; T < 1.8 + 1e-6; T += 0.2)
                {
                    lastT = T;
                    Add(ts, ss, T, sd1 / T);
                }
            }
            // Forces an explicit 2.0 s point before the coarser 0.5 s spacing begins.
            if (lastT < 2.0)
            {
                lastT = 2.0;
                Add(ts, ss, 2.0, sd1 / 2.0);
            }
            // The SD1/T branch runs in 0.5 s steps strictly below tL, so tL itself is added once
            // below with the same formula.
            for (double T = lastT + 0.5; T < tL; T += 0.5)
            {
                lastT = T;
                Add(ts, ss, T, sd1 / T);
            }
            Add(ts, ss, tL, sd1 / tL);
            lastT = tL;
            // Five extra points past tL follow SD1·tL/T²; with tL = 8 they fall at 8.5, 9.0, 9.5,
            // 10.0 and 10.5 s.
            for (int i = 0; i < 5; i++)
            {
                lastT += 0.5;
                Add(ts, ss, lastT, sd1 * tL / (lastT * lastT));
            }
            Clamp(ts, ss, out t, out sa, out n);
        }

        /// <summary>Eurocode 8 Type 1 / Type 2 (g, ground A‑E).</summary>
        public static void BuildEurocode8(double agOverG, int spectrumType,
            string ground, double dampingRatio,
            out double[] t, out double[] sa, out int n,
            out double S, out double TB, out double TC, out double TD)
        {
            // Soil factors are fetched before the zero check so the S, TB, TC and TD outputs are
            // set even when the spectrum is zero.
            GetEurocodeSoil(spectrumType, ground, out S, out TB, out TC, out TD);

            var ts = new List<double>(96);
            var ss = new List<double>(96);
            if (agOverG <= 1e-30)
            {
                ts.Add(0); ss.Add(0);
                ts.Add(1); ss.Add(0);
                t = ts.ToArray(); sa = ss.ToArray(); n = 2;
                return;
            }

            // The damping ratio is a fraction converted to percent; a non-positive ratio, or one
            // under 0.1 %, falls back to 5 %.
            double zeta = dampingRatio > 1e-8 ? dampingRatio * 100.0 : 5.0;
            if (zeta < 0.1) zeta = 5.0;
            // η = √(10/(5+ξ)) gives 1.0 at 5 % and about 0.816 at 10 %; it is floored at 0.55.
            double eta = System.Math.Sqrt(10.0 / (5.0 + zeta));
            if (eta < 0.55) eta = 0.55;

            // With the TD values from GetEurocodeSoil (2.0 or 1.2 s), this end period comes out as
            // 4 s for both spectrum types.
            double tEnd = System.Math.Max(TD + 2.0, 4.0);

            // Key corners first
            Add(ts, ss, 0,    EurocodeSe(0,    agOverG, S, TB, TC, TD, eta));
            Add(ts, ss, TB,   EurocodeSe(TB,   agOverG, S, TB, TC, TD, eta));
            Add(ts, ss, TC,   EurocodeSe(TC,   agOverG, S, TB, TC, TD, eta));
            Add(ts, ss, TD,   EurocodeSe(TD,   agOverG, S, TB, TC, TD, eta));
            // Interior points are appended after the four corners, so the lists are out of order
            // at this stage, and Add's last-element duplicate check does not catch repeats.
            SampleSegment(ts, ss, 0, TB, 6, agOverG, S, TB, TC, TD, eta);
            SampleSegment(ts, ss, TB, TC, 4, agOverG, S, TB, TC, TD, eta);
            SampleSegment(ts, ss, TC, TD, 10, agOverG, S, TB, TC, TD, eta);
            // Descending branch
            for (double T = TD + 0.2; T <= tEnd + 1e-9; T += 0.2)
                Add(ts, ss, T, EurocodeSe(T, agOverG, S, TB, TC, TD, eta));

            // Sort by T
            var pairs = new List<KeyValuePair<double, double>>(ts.Count);
            // Pairs are sorted by period so the corner and segment samples interleave correctly
            // before Clamp truncates.
            for (int i = 0; i < ts.Count; i++) pairs.Add(new KeyValuePair<double, double>(ts[i], ss[i]));
            // List.Sort is not stable, but equal periods carry equal ordinates here, so which one
            // survives the dedupe does not change the curve.
            pairs.Sort((a, b) => a.Key.CompareTo(b.Key));
            ts.Clear(); ss.Clear();
            for (int i = 0; i < pairs.Count; i++)
            {
                // Drops any period within 1e-9 s of the one just kept, removing corner values
                // repeated by the segment or tail loops.
                if (ts.Count > 0 && System.Math.Abs(pairs[i].Key - ts[ts.Count - 1]) < 1e-9) continue;
                ts.Add(pairs[i].Key);
                ss.Add(pairs[i].Value);
            }
            // Clamp keeps at most 500 points; this builder emits well under that.
            Clamp(ts, ss, out t, out sa, out n);
        }

        /// <summary>Soil S, TB, TC, TD for Type 1 (>5.5 M) and Type 2 (≤5.5 M).</summary>
        public static void GetEurocodeSoil(int spectrumType, string ground,
            out double S, out double TB, out double TC, out double TD)
        {
            // A null ground class is treated as "A", and only the first letter counts, so "C1" or
            // " c" both select class C.
            string g = (ground ?? "A").Trim().ToUpperInvariant();
            if (g.Length > 0) g = g.Substring(0, 1);
            // Any spectrum type other than 2 selects the Type 1 table.
            bool isType2 = spectrumType == 2;

            if (!isType2)
            {
                // Type 1
                switch (g)
                {
                    // Letters B–E pick fixed rows; anything else, including an empty string, takes
                    // the default row with S = 1.0.
                    case "B": S = 1.200; TB = 0.15; TC = 0.50; TD = 2.00; break;
                    case "C": S = 1.150; TB = 0.20; TC = 0.60; TD = 2.00; break;
                    case "D": S = 1.350; TB = 0.20; TC = 0.80; TD = 2.00; break;
                    case "E": S = 1.400; TB = 0.15; TC = 0.50; TD = 2.00; break;
                    default:  S = 1.000; TB = 0.15; TC = 0.40; TD = 2.00; break;
                }
            }
            else
            {
                // Type 2
                switch (g)
                {
                    // Type 2 rows share TD = 1.2 s, shorter than the 2.0 s used in every Type 1
                    // row.
                    case "B": S = 1.350; TB = 0.05; TC = 0.25; TD = 1.20; break;
                    case "C": S = 1.500; TB = 0.10; TC = 0.25; TD = 1.20; break;
                    case "D": S = 1.800; TB = 0.10; TC = 0.30; TD = 1.20; break;
                    case "E": S = 1.600; TB = 0.05; TC = 0.25; TD = 1.20; break;
                    default:  S = 1.000; TB = 0.05; TC = 0.25; TD = 1.20; break;
                }
            }
        }

        /// <summary>EC8 horizontal elastic spectrum Se(T) in units of ag.</summary>
        private static double EurocodeSe(double T, double ag, double S,
            double TB, double TC, double TD, double eta)
        {
            // Negative periods are evaluated as T = 0.
            if (T < 0) T = 0;
            const double beta = 2.5;
            // The four branches meet at each corner; for ag = 0.3, S = 1.2, η = 1 the ordinate
            // rises from 0.36 at T = 0 to the plateau 0.9 at TB, and Max guards against a zero TB.
            if (T <= TB)
                return ag * S * (1.0 + T / System.Math.Max(TB, 1e-9) * (eta * beta - 1.0));
            if (T <= TC)
                return ag * S * eta * beta;
            // Between TC and TD the ordinate decays as 1/T, and past TD as 1/T², matching the
            // plateau value times TC/T at TD.
            if (T <= TD)
                return ag * S * eta * beta * (TC / T);
            return ag * S * eta * beta * (TC * TD / (T * T));
        }

        private static void SampleSegment(List<double> tt, List<double> ss,
            double t0, double t1, int inner,
            double ag, double S, double TB, double TC, double TD, double eta)
        {
            // An empty or reversed interval, or a non-positive point count, adds nothing.
            if (t1 <= t0 + 1e-12 || inner < 1) return;
            for (int i = 1; i <= inner; i++)
            {
                // Places inner points evenly strictly inside the interval; t0 = 0, t1 = 0.15 and
                // inner = 6 give a spacing of 0.15/7 ≈ 0.0214 s.
                double T = t0 + (t1 - t0) * i / (inner + 1.0);
                Add(tt, ss, T, EurocodeSe(T, ag, S, TB, TC, TD, eta));
            }
        }

        /// <summary>
        /// Convert Sa to pseudo-velocity Sa·T/2π (qty 1) or displacement Sa·T²/4π² (qty 2).
        /// </summary>
        public static double DisplayOrdinate(double T, double sa, int qty)
        {
            // qty 1 gives pseudo-velocity: Sa = 1 at T = 1 s becomes 1/(2π) ≈ 0.159; periods below
            // 1e-12 return 0.
            if (qty == 1)
            {
                if (T < 1e-12) return 0.0;
                return sa * T / (2.0 * System.Math.PI);
            }
            // qty 2 gives displacement Sa·T²/(4π²); any other qty returns Sa unchanged.
            if (qty == 2)
            {
                if (T < 1e-12) return 0.0;
                return sa * T * T / (4.0 * System.Math.PI * System.Math.PI);
            }
            return sa;
        }

        /// <summary>
        /// Both lists grow together, so a given index always pairs one period with its ordinate.
        /// </summary>
        private static void Add(List<double> t, List<double> s, double tv, double sv)
        {
            // Only the last stored period is checked, so this dedupe works only when callers add
            // periods in increasing order.
            if (t.Count > 0 && System.Math.Abs(t[t.Count - 1] - tv) < 1e-12) return;
            t.Add(tv);
            s.Add(sv);
        }

        private static void Clamp(List<double> tt, List<double> ss,
            out double[] t, out double[] sa, out int n)
        {
            // Lists longer than 500 lose their longest-period tail; shorter lists are copied
            // whole.
            n = System.Math.Min(tt.Count, 500);
            t = new double[n];
            sa = new double[n];
            for (int i = 0; i < n; i++) { t[i] = tt[i]; sa[i] = ss[i]; }
        }

        // ------------------------------------------------------------------ //
        //  National building-code shapes
        // ------------------------------------------------------------------ //

        public static void BuildNational(int type, SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Code coefficients are written into p by reference before dispatch, so the builders
            // read catalog-filled values rather than the raw caller inputs.
            SpectrumCodeCatalog.FillCodeCoefficients(type, ref p);
            // Ids not listed here, including the Eurocode and ASCE ids handled elsewhere, fall
            // through to the zero Flat spectrum.
            switch (type)
            {
                case 9:
                    BuildArgentina(p, out t, out sa, out n); break;
                case 10:
                    BuildAs1170(p, out t, out sa, out n); break;
                case 11:
                    // Generic plateau-and-decay shape: Fa is the plateau level, Fv the corner
                    // period, Sds the decay exponent, Sd1 the floor, all scaled by Ss·Pos(S1).
                    BuildPlateauDecay(p.Ss * Pos(p.S1), p.Fa, p.Fv, p.Sds, p.Sd1, out t, out sa, out n); break;
                case 12:
                    BuildChile433(p, out t, out sa, out n); break;
                case 13:
                    BuildChinese(p.Ss, p.S1, p.Damping, out t, out sa, out n); break;
                case 14:
                    BuildColombia(p, out t, out sa, out n); break;
                case 15:
                    // Three-part shape starting at 1 with Fa as plateau, Fv and Sds as corner
                    // periods, Sd1 as exponent and no floor.
                    BuildScaledThree(p.Ss * Pos(p.S1), 1, p.Fa, p.Fv, p.Sds, p.Sd1, 0, out t, out sa, out n); break;
                case 17:
                case 18:
                    BuildEcuador(p, out t, out sa, out n); break;
                case 21:
                    BuildIs1893(p, false, out t, out sa, out n); break;
                case 20:
                    BuildIs1893(p, true, out t, out sa, out n); break;
                case 22:
                    BuildNtc2008(p, out t, out sa, out n); break;
                case 23:
                    BuildItalian3274(p, out t, out sa, out n); break;
                case 26:
                case 27:
                    // Newmark–Hall takes Ss as the T = 0 value, S1 as the plateau, Fa and Fv as
                    // the corner periods, and Tl as the decay exponent.
                    BuildNewmark(p.Ss, p.S1, p.Fa, p.Fv, p.Tl, out t, out sa, out n); break;
                case 28:
                case 29:
                    BuildNbcc2010(p, out t, out sa, out n); break;
                case 30:
                    BuildNbcc2015(p, out t, out sa, out n); break;
                case 31:
                    BuildNbcc95(p, out t, out sa, out n); break;
                case 33:
                    BuildNzs1170(p, out t, out sa, out n); break;
                case 34:
                    // Here the scale also multiplies by Tl, and Fa, Fv, Sds, Sd1 become start
                    // value, plateau, and the two corner periods with a fixed exponent of 1.
                    BuildScaledThree(p.Ss * Pos(p.S1) * p.Tl, p.Fa, p.Fv, p.Sds, p.Sd1, 1.0, 0, out t, out sa, out n); break;
                case 35:
                    BuildPeru(p, out t, out sa, out n); break;
                case 36:
                    double dOs, dOTb, dOTc, dOTd;
                    // Ss, S1, Fa, Fv and Tl act as ag, S, TB, TC and TD; the echoed corner outputs
                    // are discarded.
                    BuildEurocodeCorners(p.Ss, p.S1, p.Fa, p.Fv, p.Tl, p.Damping,
                        out t, out sa, out n, out dOs, out dOTb, out dOTc, out dOTd);
                    break;
                case 37:
                    // Same shape as case 15 but with exponent 1 and Sd1 used as the minimum
                    // ordinate.
                    BuildScaledThree(p.Ss * Pos(p.S1), 1, p.Fa, p.Fv, p.Sds, 1.0,
                        p.Sd1, out t, out sa, out n);
                    break;
                case 39:
                    BuildTsc2007(p, out t, out sa, out n); break;
                case 40:
                    // ASCE design with SDS = Fa·Ss and SD1 = Fv·S1; a missing Tl defaults to 6 s
                    // here, before BuildAsceDesign's own 8 s default could apply.
                    BuildAsceDesign(p.Fa * p.Ss, p.Fv * p.S1, p.Tl > 1e-6 ? p.Tl : 6.0,
                        out t, out sa, out n);
                    break;
                case 41:
                    BuildVenezuela(p, out t, out sa, out n); break;
                default:
                    Flat(out t, out sa, out n); break;
            }
        }

        /// <summary>
        /// Values at or below 1e-8, negatives included, become 1 so they act as a neutral
        /// multiplier or divisor.
        /// </summary>
        private static double Pos(double r) { return r > 1e-8 ? r : 1.0; }

        private static void Flat(out double[] t, out double[] sa, out int n)
        {
            // Two zero ordinates at 0 and 1 s, matching the zero spectrum used by the hand-placed
            // builders.
            t = new[] { 0.0, 1.0 }; sa = new double[2]; n = 2;
        }

        private static void Emit(Func<double, double> f, double[] marks,
            double tmax, double step, out double[] t, out double[] sa, out int n)
        {
            var ts = new List<double>();
            // A step below 1e-4 becomes 0.05 s, and tmax is at least 0.5 s so the grid has more
            // than one point.
            if (step < 1e-4) step = 0.05;
            if (tmax < 0.5) tmax = 0.5;
            double T;
            // The grid is built by repeated addition, so the 1e-9 tolerance lets tmax itself be
            // sampled despite drift.
            for (T = 0; T <= tmax + 1e-9; T += step) ts.Add(T);
            // Marks outside 0…tmax are ignored, so a corner beyond the plotted range adds no
            // point.
            if (marks != null)
                foreach (double p in marks)
                    if (p >= 0 && p <= tmax + 1e-6) ts.Add(p);
            ts.Sort();
            var tf = new List<double>(ts.Count);
            var sf = new List<double>(ts.Count);
            int last = -1;
            for (int i = 0; i < ts.Count; i++)
            {
                // After sorting, periods within 1e-6 s of the last kept one are skipped, so a
                // corner mark and a drifting grid value collapse to the smaller of the two.
                if (last >= 0 && System.Math.Abs(ts[i] - tf[last]) < 1e-6) continue;
                double v = f(ts[i]);
                // Non-finite ordinates become 0, and negative ones are also raised to 0, so the
                // output holds only finite non-negative values.
                if (double.IsNaN(v) || double.IsInfinity(v)) v = 0;
                if (v < 0) v = 0;
                tf.Add(ts[i]);
                sf.Add(v);
                last = tf.Count - 1;
            }
            Clamp(tf, sf, out t, out sa, out n);
        }

        /// <summary>
        /// Generic three-part spectrum: linear from y0 to yP up to t1, plateau yP to t2,
        /// then yP·(t2/T)^exp; ordinates never drop below ymin.
        /// </summary>
        private static double Three(double T, double y0, double yP, double t1, double t2,
            double exp, double ymin)
        {
            // Inputs are repaired rather than rejected: t1 at least 1e-6, t2 at least t1, and an
            // exponent below 0.05 replaced by 1.
            if (T < 0) T = 0;
            if (t1 < 1e-6) t1 = 1e-6;
            if (t2 < t1) t2 = t1;
            if (exp < 0.05) exp = 1.0;
            double v;
            // Linear rise; y0 = 1, yP = 2.5, t1 = 0.1 at T = 0.05 gives 1.75.
            if (T <= t1) v = y0 + (yP - y0) * (T / t1);
            else if (T <= t2) v = yP;
            else v = yP * System.Math.Pow(t2 / T, exp);
            // The decay branch is floored at ymin; yP = 2.5, t2 = 0.5, exp = 1 at T = 1 gives 1.25
            // before the floor.
            if (v < ymin) v = ymin;
            return v;
        }

        private static void BuildScaledThree(double scale, double y0, double yP,
            double t1, double t2, double exp, double ymin,
            out double[] t, out double[] sa, out int n)
        {
            // A zero scale or plateau gives the zero Flat spectrum.
            if (scale <= 1e-12 || System.Math.Abs(yP) <= 1e-12)
            {
                Flat(out t, out sa, out n); return;
            }
            // The plotted range is t2 + 4 s kept between 6 and 12 s; t2 = 1 gives 6, t2 = 3 gives
            // 7, t2 = 10 gives 12.
            double tmax = System.Math.Max(t2 + 4, 6.0);
            if (tmax > 12) tmax = 12;
            Emit(T => scale * Three(T, y0, yP, t1, t2, exp, ymin),
                new[] { t1, t2 }, tmax, 0.05, out t, out sa, out n);
        }

        private static void BuildPlateauDecay(double scale, double cmax, double tStar,
            double exponent, double cmin, out double[] t, out double[] sa, out int n)
        {
            // Setting start and plateau both to cmax and both corners to tStar gives a flat top
            // from T = 0 followed by the power-law decay.
            BuildScaledThree(scale, cmax, cmax, tStar, tStar, exponent, cmin, out t, out sa, out n);
        }

        private static void BuildNewmark(double a0, double c, double ta, double tb, double r,
            out double[] t, out double[] sa, out int n)
        {
            // A non-positive plateau gives Flat; a negative start is lifted to 0 and a near-zero
            // rise period to 0.0001 s.
            if (c <= 1e-12) { Flat(out t, out sa, out n); return; }
            if (a0 < 0) a0 = 0;
            if (ta < 1e-6) ta = 0.0001;
            // Rises from a0 to c at ta, plateau to tb, then c·(tb/T)^r
            BuildScaledThree(1.0, a0, c, ta, tb, r, 0.0, out t, out sa, out n);
        }

        private static void BuildArgentina(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Sds, Sd1 and Tl carry the three corner periods T1, T2, T3, which are forced into
            // non-decreasing order below.
            double Ca = p.Ca, Cv = p.Cv;
            double T1 = p.Sds, T2 = p.Sd1, T3 = p.Tl;
            if (Ca <= 1e-12 || Cv <= 1e-12) { Flat(out t, out sa, out n); return; }
            if (T1 < 0.0001) T1 = 0.0001;
            if (T2 < T1) T2 = T1;
            if (T3 < T2) T3 = T2;
            double dRatio = p.Damping;
            if (dRatio <= 0) dRatio = 0.05;
            // Damping above 1 is read as already in percent, otherwise as a fraction; 0.05 and 5
            // both give z = 5 and fa = √(7/7) = 1.
            double z = dRatio > 1 ? dRatio : dRatio * 100.0;
            double fa = System.Math.Sqrt(7.0 / (2.0 + z));
            // The plotted range is T3 + 1 s, kept between 6 and 16 s.
            double tmax = T3 + 1.0;
            if (tmax < 6) tmax = 6;
            if (tmax > 16) tmax = 16;
            Emit(T =>
            {
                // The rise goes from fa·Ca at T = 0 to 2.5·fa·Ca at T1; beyond T3 the tail
                // fa·Cv·T3/T² meets fa·Cv/T at T3.
                if (T <= T1) return fa * Ca * (1.0 + (1.5 * T / T1));
                if (T <= T2) return 2.5 * fa * Ca;
                if (T <= T3) return fa * Cv / System.Math.Max(T, 1e-9);
                return fa * Cv * T3 / (T * T);
            }, new[] { T1, T2, T3 }, tmax, 0.05, out t, out sa, out n);
        }

        private static double As1170Ch(int site, double T)
        {
            double ch0, ch1, chp, chH, raw;
            switch (site)
            {
                // Rows are chosen by site index, with the default row serving site 1 and any index
                // not listed.
                case 0: ch0 = 0.8; ch1 = 15.5; chp = 2.35; chH = 0.704; raw = 1.056; break;
                case 2: ch0 = 1.3; ch1 = 23.8; chp = 3.68; chH = 1.25; raw = 1.874; break;
                case 3: ch0 = 1.1; ch1 = 25.8; chp = 3.68; chH = 1.98; raw = 2.97; break;
                case 4: ch0 = 1.1; ch1 = 25.8; chp = 3.68; chH = 3.08; raw = 4.62; break;
                default: ch0 = 1.0; ch1 = 19.4; chp = 2.94; chH = 0.88; raw = 1.32; break;
            }
            // Ch(0) = ch0, a linear rise to T = 0.1, then chH/T capped at chp up to 1.5 s, then
            // raw/T²; for the default row T = 0.1 gives 2.94 and T = 1.5 gives 0.587 from both
            // sides.
            if (T <= 0) return ch0;
            if (T <= 0.1) return ch0 + ch1 * T;
            if (T <= 1.5)
            {
                double f = chH / T;
                return f > chp ? chp : f;
            }
            return raw / (T * T);
        }

        private static void BuildAs1170(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Ss is the base factor, S1 and Tl are optional multipliers defaulting to 1, and the
            // site index is clamped to 0–4.
            double k = p.Ss;
            double S1mul = p.S1 > 1e-8 ? p.S1 : 1d;
            double R = p.Tl > 1e-8 ? p.Tl : 1d;
            if (k <= 1e-12) { Flat(out t, out sa, out n); return; }
            int site = p.SiteIndex;
            if (site < 0) site = 0;
            if (site > 4) site = 4;
            double scale = S1mul * k * R;
            Emit(T => scale * As1170Ch(site, T), new[] { 0.1, 1.5 }, 6.0, 0.05, out t, out sa, out n);
        }

        private static void BuildVenezuela(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            double A0 = p.Ss;                 // ao — PGA at site
            double alpha = p.S1 > 1e-8 ? p.S1 : 1d;
            double phi = p.Fa > 1e-8 ? p.Fa : 1d;
            double R = Pos(p.Fv);             // reduction
            double beta = p.Sds;              // spectral amplification at plateau
            double tStar = p.Ca;              // period at beginning of downward branch
            double pp = p.Cv;                 // exponent on descending branch
            double tPlus = p.Sd1;             // period at end of ascending branch
            if (A0 <= 1e-12 || beta <= 1e-8 || tStar <= 1e-6) { Flat(out t, out sa, out n); return; }
            if (tPlus < 1e-6) tPlus = 0.25 * tStar;     // default: a quarter of tStar
            if (pp < 0.05) pp = 1.0;
            // At T = 0 the ascending branch equals α·φ·A0, and at T = tPlus it reaches α·φ·β·A0/R,
            // which is plat, so the curve is continuous.
            double c = System.Math.Pow(R / beta, 0.25);  // exponent on the ascending branch
            double plat = alpha * phi * beta * A0 / R;
            Emit(T =>
            {
                if (T < tPlus)
                {
                    double x = T / tPlus;                // normalized short period
                    double numerator = alpha * phi * A0 * (1.0 + x * (beta - 1.0));
                    double den = 1.0 + System.Math.Pow(x, c) * (R - 1.0);
                    // Guards the denominator, which can fall below zero when R < 1 and x is large
                    // enough.
                    if (den < 1e-8) den = 1.0;
                    return numerator / den;
                }
                if (T <= tStar) return plat;             // flat platform
                return plat * System.Math.Pow(tStar / T, pp);
            }, new[] { tPlus, tStar }, System.Math.Max(tStar + 4, 6.0), 0.05, out t, out sa, out n);
        }

        private static void BuildChile433(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Ss, S1, Fa and Fv act as Ao, S, T0 and the exponent; Sds and Sd1 form the ratio
            // ta/tb with Pos defaults of 1.
            double Ao = p.Ss, S = p.S1, T0 = p.Fa, expP = p.Fv;
            double ta = Pos(p.Sds), tb = Pos(p.Sd1);
            if (Ao <= 1e-12 || S <= 1e-12) { Flat(out t, out sa, out n); return; }
            if (T0 < 0.0001) T0 = 0.15;
            if (expP < 0.05) expP = 1.0;
            // The shape starts at scale at T = 0 and equals 5.5/2 = 2.75 times scale at T = T0
            // when the exponent is 1.
            double scale = S * Ao * ta / tb;
            Emit(T =>
            {
                double r = T / T0;
                double numerator = 1.0 + 4.5 * System.Math.Pow(r, expP);
                double den = 1.0 + r * r * r;
                return scale * (numerator / den);
            }, new[] { T0 }, 8.0, 0.05, out t, out sa, out n);
        }

        /// <summary>Chinese GB 50011 seismic influence coefficient alpha(T).</summary>
        public static double ChineseAlpha(double aMax, double tg, double zeta, double T)
        {
            // Damping is clamped to 0–0.30 as a fraction, and tg is at least 0.05 s.
            if (aMax <= 1e-12) return 0.0;
            if (tg < 0.05) tg = 0.05;
            if (zeta < 0) zeta = 0;
            if (zeta > 0.30) zeta = 0.30;
            if (T < 0) T = 0;
            // At 5 % damping η2 = 1, γ = 0.9 and η1 = 0.02; η2 is floored at 0.55 and η1 at 0.
            double eta2 = 1.0 + (0.05 - zeta) / (0.08 + 1.6 * zeta);
            if (eta2 < 0.55) eta2 = 0.55;
            double gamma = 0.9 + (0.05 - zeta) / (0.3 + 6.0 * zeta);
            double eta1 = 0.02 + (0.05 - zeta) / (4.0 + 32.0 * zeta);
            if (eta1 < 0) eta1 = 0;
            double tMax = 5.0 * tg;
            double y;
            // Below 0.1 s the value rises from 0.45·αmax to η2·αmax, which it reaches exactly at T
            // = 0.1.
            if (T < 0.1)
                y = aMax * (0.45 + 10.0 * (eta2 - 0.45) * T);
            else if (T <= tg)
                y = eta2 * aMax;
            else if (T <= tMax)
                y = eta2 * aMax * System.Math.Pow(tg / System.Math.Max(T, 1e-9), gamma);
            else
            {
                // At T = 5·tg the power branch gives η2·αmax·0.2^γ, so this linear tail starts
                // continuous and then declines, stopping at 0.
                y = aMax * (eta2 * System.Math.Pow(0.2, gamma)
                            - eta1 * (T - tMax));
                if (y < 0) y = 0;
            }
            return y;
        }

        private static void BuildChinese(double aMax, double tg, double zeta,
            out double[] t, out double[] sa, out int n)
        {
            if (aMax <= 1e-12) { Flat(out t, out sa, out n); return; }
            // The tg floor here matches ChineseAlpha's so the mark periods line up with the
            // shape's corners; a 5·tg mark past 6 s is dropped by Emit.
            double tg2 = tg < 0.05 ? 0.05 : tg;
            Emit(T => ChineseAlpha(aMax, tg2, zeta, T),
                new[] { 0.1, tg2, 5.0 * tg2, 6.0 }, 6.0, 0.05, out t, out sa, out n);
        }

        private static void BuildColombia(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Ss, S1, Fa and Fv act as Ao, S, fa and fv, and Tl is the multiplier R through Pos.
            double Ao = p.Ss, S = p.S1, fa = p.Fa, fv = p.Fv, R = Pos(p.Tl);
            if (Ao <= 1e-12 || S <= 1e-12 || fa <= 1e-12 || fv <= 1e-12)
            {
                Flat(out t, out sa, out n); return;
            }
            // Tc is always 4.8·T0, and plat equals cv/Tc, so the plateau meets the 1/T branch; Tl
            // = 2.4·fv sets the start of the 1/T² tail.
            double T0 = 0.1 * S * fv / (Ao * fa);
            double Tc = 0.48 * S * fv / (Ao * fa);
            double Tl = 2.4 * fv;
            if (Tc < T0) Tc = T0;
            if (Tl < Tc) Tl = Tc;
            double plat = 2.5 * Ao * fa * R;
            double cv = 1.2 * S * fv * R;
            Emit(T =>
            {
                // The rise starts at 0.4 times the plateau at T = 0, and the 1e-9 floor keeps T0
                // usable as a divisor.
                if (T < T0) return plat * (0.4 + 0.6 * T / System.Math.Max(T0, 1e-9));
                if (T <= Tc) return plat;
                if (T <= Tl) return cv / T;
                return cv * Tl / (T * T);
            }, new[] { T0, Tc, Tl }, System.Math.Max(Tl + 2.0, 6.0), 0.05, out t, out sa, out n);
        }

        private static void BuildEcuador(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Ss, S1 and Fa act as Z, η and Fa; missing Fv or Sds default to 1 and an Sd1 under
            // 0.05 becomes a decay exponent of 1.
            double Z = p.Ss, eta = p.S1, Fa = p.Fa, Fv = p.Fv, Sds = p.Sds, Sd1 = p.Sd1;
            if (Z <= 1e-12 || eta <= 1e-12 || Fa <= 1e-12) { Flat(out t, out sa, out n); return; }
            if (Fv < 1e-6) Fv = 1;
            if (Sds < 1e-6) Sds = 1;
            if (Sd1 < 0.05) Sd1 = 1.0;
            double T0 = 0.1 * Sds * Fv / Fa;
            double Tc = 0.55 * Sds * Fv / Fa;
            if (Tc < T0) Tc = T0;
            // The curve rises from Z·Fa at T = 0 to η·Z·Fa at T0, stays flat to Tc, then decays as
            // (Tc/T)^Sd1.
            double plat = eta * Z * Fa;
            Emit(T =>
            {
                if (T <= T0) return Z * Fa * (1.0 + (eta - 1.0) * T / System.Math.Max(T0, 1e-9));
                if (T <= Tc) return plat;
                return plat * System.Math.Pow(Tc / T, Sd1);
            }, new[] { T0, Tc }, System.Math.Max(Tc + 4.0, 6.0), 0.05, out t, out sa, out n);
        }

        private static double IsDamp(double zeta)
        {
            // The ratio is converted to percent with 5 % for non-positive input, then interpolated
            // in the table; 3 % lies between 2 and 5 and gives 1.4 − 0.4/3 ≈ 1.267.
            double z = zeta > 0 ? zeta * 100.0 : 5.0;
            double[] ds = { 0, 2, 5, 7, 10, 15, 20, 25, 30 };
            double[] fs = { 3.2, 1.4, 1.0, 0.9, 0.8, 0.7, 0.6, 0.55, 0.5 };
            if (z <= 0) return fs[0];
            if (z >= 30) return fs[fs.Length - 1];
            for (int i = 1; i < ds.Length; i++)
            {
                if (z <= ds[i])
                {
                    double f = (z - ds[i - 1]) / (ds[i] - ds[i - 1]);
                    return fs[i - 1] + f * (fs[i] - fs[i - 1]);
                }
            }
            return 1.0;
        }

        private static double SaOverG(double T, int soil, bool code2016)
        {
            if (T < 0) T = 0;
            // Only the earlier edition ramps from 1.0 at T = 0 to 2.5 at 0.1 s; code2016 keeps the
            // 2.5 plateau down to T = 0.
            if (!code2016 && T <= 0.1) return 1.0 + 15.0 * T;
            if (soil <= 0)
            {
                // rock
                if (T <= 0.4) return 2.5;
                // Each soil class decays as a constant over T up to 4 s and then holds that value
                // at 4 s, for example 1/4 = 0.25 and 1.67/4 = 0.4175.
                if (T <= 4.0) return 1.0 / T;
                return 0.25;
            }
            if (soil == 1)
            {
                // medium
                if (T <= 0.55) return 2.5;
                if (T <= 4.0) return 1.36 / T;
                return 0.34;
            }
            // soft
            if (T <= 0.67) return 2.5;
            if (T <= 4.0) return 1.67 / T;
            return 0.4175;
        }

        private static void BuildIs1893(SpectrumInputs p, bool code2016,
            out double[] t, out double[] sa, out int n)
        {
            double Z = p.Ss, I = Pos(p.S1), R = Pos(p.Tl);
            if (Z <= 1e-12) { Flat(out t, out sa, out n); return; }
            int soil = p.SiteIndex;
            if (soil < 0) soil = 0;
            if (soil > 2) soil = 2;
            double sfac = IsDamp(p.Damping);
            // Z = 0.24, I = 1, R = 5 at 5 % damping give a scale of 0.12·0.2·1 = 0.024.
            double scale = (Z / 2.0) * (I / R) * sfac;
            // Marks the plateau end for the chosen soil so the corner is sampled exactly.
            double tAC = soil <= 0 ? 0.4 : soil == 1 ? 0.55 : 0.67;
            Emit(T => scale * SaOverG(T, soil, code2016),
                new[] { 0.1, tAC, 4.0 }, 6.0, 0.05, out t, out sa, out n);
        }

        /// <summary>
        /// NTC 2008 soil amplification Ss and corner coefficient Cc.
        /// </summary>
        private static void NtcSoil(int soil, double agr, double f0, double tcStar,
            out double Ss, out double Cc)
        {
            // A missing tcStar is treated as 0.4 s, and Ss rises as f0·agr falls, within each
            // class's bounds.
            if (tcStar < 0.0001) tcStar = 0.4;
            double a0 = f0 * agr;
            switch (soil)
            {
                case 1: // B
                    // For soil B, f0 = 2.4 and agr = 0.25 give a0 = 0.6 and 1.4 − 0.24 = 1.16,
                    // inside the 1.0–1.2 range.
                    Ss = ClampRange(1.4 - 0.4 * a0, 1.0, 1.2);
                    Cc = 1.1 * System.Math.Pow(tcStar, -0.2);
                    break;
                case 2: // C
                    Ss = ClampRange(1.7 - 0.6 * a0, 1.0, 1.5);
                    Cc = 1.05 * System.Math.Pow(tcStar, -0.33);
                    break;
                case 3: // D
                    Ss = ClampRange(2.4 - 1.5 * a0, 0.9, 1.8);
                    Cc = 1.25 * System.Math.Pow(tcStar, -0.5);
                    break;
                case 4: // E
                    Ss = ClampRange(2.0 - 1.1 * a0, 1.0, 1.6);
                    Cc = 1.15 * System.Math.Pow(tcStar, -0.40);
                    break;
                default: // A
                    Ss = 1.0;
                    Cc = 1.0;
                    break;
            }
        }

        private static double ClampRange(double v, double lo, double hi)
        {
            if (v < lo) return lo;
            if (v > hi) return hi;
            return v;
        }

        private static double StOf(int extraIndex)
        {
            // Index 1 gives 1.2, index 2 and above give 1.4, and zero or negative indices give
            // 1.0.
            if (extraIndex == 1) return 1.2;
            if (extraIndex >= 2) return 1.4;
            return 1.0;
        }

        private static void BuildNtc2008(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Ss, S1 and Tl act as ag, f0 and tcStar; f0 also becomes the plateau factor passed
            // below.
            double ag = p.Ss, f0 = p.S1, tcStar = p.Tl;
            if (ag <= 1e-12 || f0 <= 1e-12) { Flat(out t, out sa, out n); return; }
            double Ss, Cc;
            NtcSoil(p.SiteIndex, ag, f0, tcStar, out Ss, out Cc);
            double stMul = StOf(p.ExtraIndex);
            double S = Ss * stMul;
            // tc is Cc·tcStar, tb is one third of tc, and td grows with ag; ag = 0.25 gives td =
            // 2.6 s.
            double tc = Cc * (tcStar > 0.0001 ? tcStar : 0.4);
            double tb = tc / 3.0;
            double td = 4.0 * ag + 1.6;
            BuildEurocodeHorizontal(ag, S, tb, tc, td, f0, p.Damping, out t, out sa, out n);
        }

        /// <summary>Soil factors S, TB, TC (TD=2 s) for the Italian spectrum.</summary>
        private static void Italian3274Soil(int soil,
            out double S, out double TB, out double TC, out double TD)
        {
            // TD is fixed at 2 s; site indices 1, 2 and 4 share one row, 3 has its own, and any
            // other index uses the default row.
            TD = 2.0;
            switch (soil)
            {
                case 1:
                case 2:
                case 4:
                    S = 1.25; TB = 0.15; TC = 0.50; break;
                case 3:
                    S = 1.35; TB = 0.20; TC = 0.80; break;
                default:
                    S = 1.0; TB = 0.15; TC = 0.40; break;
            }
        }

        /// <summary>
        /// Italian elastic spectrum (EC8 Type 1 shape):
        ///   T&lt;TB: ag·S·[1+T/TB·(η2.5−1)]
        ///   TB–TC: ag·S·η2.5
        ///   TC–TD: ag·S·η2.5·TC/T,  η=√(10/(5+ξ))
        ///   T&gt;TD: ag·S·η2.5·TC·TD/T²
        /// Input p.Ss is ag/g; p.Damping is ξ (fraction), default 5%.
        /// </summary>
        private static void BuildItalian3274(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            double s, tb, tc, td;
            // The plateau factor is fixed at 2.5 through BuildEurocodeCorners, and the echoed
            // corner values are not used.
            Italian3274Soil(p.SiteIndex, out s, out tb, out tc, out td);
            double dos, dotb, dotc, dotd;
            BuildEurocodeCorners(p.Ss, s, tb, tc, td, p.Damping,
                out t, out sa, out n, out dos, out dotb, out dotc, out dotd);
        }

        /// <summary>
        /// TSC 2007: A(T)=A0·I·S(T); A0 in p.Ss, I in p.S1, TA and TB in p.Fa and p.Fv.
        /// </summary>
        private static void BuildTsc2007(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            double A0 = p.Ss, I = Pos(p.S1);
            double TA = p.Fa, TB = p.Fv;
            if (A0 <= 1e-12 || TA <= 1e-6 || TB <= TA) { Flat(out t, out sa, out n); return; }
            Emit(T =>
            {
                double y;
                // The shape rises from 1.0 to 2.5 at TA, stays flat to TB, then decays as
                // (TB/T)^0.8.
                if (T <= TA) y = 1.0 + 1.5 * T / TA;
                else if (T <= TB) y = 2.5;
                else y = 2.5 * System.Math.Pow(TB / T, 0.8);
                return A0 * I * y;
            }, new[] { TA, TB }, 6.0, 0.05, out t, out sa, out n);
        }

        /// <summary>EC8-shaped elastic horizontal spectrum with plateau factor and damping correction.</summary>
        private static void BuildEurocodeHorizontal(double ag, double S,
            double TB, double TC, double TD, double plateauFactor, double damping,
            out double[] t, out double[] sa, out int n)
        {
            if (ag <= 1e-12) { Flat(out t, out sa, out n); return; }
            // Corner periods are forced into order TB ≤ TC ≤ TD, and a plateau factor below 0.5 is
            // replaced by 2.5.
            if (TB < 0.0001) TB = 0.05;
            if (TC < TB) TC = TB;
            if (TD < TC) TD = TC;
            if (plateauFactor < 0.5) plateauFactor = 2.5;
            // Damping is a fraction converted to percent with 5 % as the default, giving η = 1 at
            // 5 % before the 0.55 floor.
            double zeta = damping > 1e-8 ? damping * 100.0 : 5.0;
            double eta = System.Math.Sqrt(10.0 / (5.0 + zeta));
            if (eta < 0.55) eta = 0.55;
            double tmax = System.Math.Max(TD + 2.0, 4.0);
            Emit(T =>
            {
                if (T <= TB)
                    return ag * S * (plateauFactor * eta * (T / TB) + (1 - T / TB));
                if (T <= TC)
                    return ag * S * eta * plateauFactor;
                if (T <= TD)
                    return ag * S * eta * plateauFactor * (TC / T);
                return ag * S * eta * plateauFactor * (TC * TD / (T * T));
            }, new[] { TB, TC, TD }, tmax, 0.05, out t, out sa, out n);
        }

        /// <summary>EC8-shaped spectrum with plateau factor 2.5; also returns the corner values used.</summary>
        public static void BuildEurocodeCorners(double agOverG, double S,
            double TB, double TC, double TD, double damping,
            out double[] t, out double[] sa, out int n,
            out double So, out double TBo, out double TCo, out double TDo)
        {
            // The corner outputs echo the inputs as passed, before BuildEurocodeHorizontal
            // reorders or replaces any of them.
            So = S; TBo = TB; TCo = TC; TDo = TD;
            BuildEurocodeHorizontal(agOverG, S, TB, TC, TD, 2.5, damping, out t, out sa, out n);
        }

        // ---------- NBCC -------------

        private static double LerpSpan(double T, double t0, double y0, double t1, double y1)
        {
            // Outside the span the end values hold, and a degenerate span returns y1 to avoid
            // dividing by zero.
            if (T <= t0) return y0;
            if (T >= t1 || t1 <= t0 + 1e-12) return y1;
            return y0 + (y1 - y0) * (T - t0) / (t1 - t0);
        }

        private static void BuildNbcc2010(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Missing site factors default to 1, and the spectrum is zero only when both the
            // short- and long-period products vanish.
            double fa = p.Fa > 1e-8 ? p.Fa : 1.0;
            double fv = p.Fv > 1e-8 ? p.Fv : 1.0;
            if (fa * p.Ss <= 1e-12 && fv * p.Sds <= 1e-12)
            { Flat(out t, out sa, out n); return; }
            // Ss, S1, Sds and Sd1 are used as the ordinates at 0.2, 0.5, 1 and 2 s.
            Emit(T => Nbcc2010Ordinate(p.Ss, p.S1, p.Sds, p.Sd1, fa, fv, T),
                new[] { 0.2, 0.5, 1.0, 2.0, 4.0 }, 6.0, 0.05, out t, out sa, out n);
        }

        /// <summary>
        /// NBCC 2015 spectrum: piecewise linear between 0.2, 0.5, 1, 2 and 5 s, constant beyond.
        /// </summary>
        private static void BuildNbcc2015(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Fa, Fv, Ca, Cv and SiteNum carry the five site factors, while Ss, S1, Sds, Sd1 and
            // Tl carry the ordinates at 0.2, 0.5, 1, 2 and 5 s.
            double f02 = p.Fa > 1e-8 ? p.Fa : 1.0;
            double f05 = p.Fv > 1e-8 ? p.Fv : 1.0;
            double f10 = p.Ca > 1e-8 ? p.Ca : 1.0;
            double f20 = p.Cv > 1e-8 ? p.Cv : 1.0;
            double f50 = p.SiteNum > 1e-8 ? p.SiteNum : 1.0;
            if (System.Math.Max(f02 * p.Ss, f05 * p.S1) <= 1e-12
                && f10 * p.Sds <= 1e-12)
            { Flat(out t, out sa, out n); return; }
            Emit(T => Nbcc2015Ordinate(p.Ss, p.S1, p.Sds, p.Sd1, p.Tl,
                    f02, f05, f10, f20, f50, T),
                new[] { 0.2, 0.5, 1.0, 2.0, 5.0 }, 8.0, 0.05, out t, out sa, out n);
        }

        /// <summary>NBCC 1995 site-graded zonal spectrum with T₀=0.5 s.</summary>
        private static void BuildNbcc95(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Ss and S1 act as za and zv, with Fa as the foundation factor defaulting to 1.
            double za = p.Ss, zv = p.S1, F = p.Fa > 1e-8 ? p.Fa : 1.0;
            if (za <= 1e-12 && zv <= 1e-12) { Flat(out t, out sa, out n); return; }
            Emit(T => Nbcc95Ordinate(za, zv, F, T), new[] { 0.5 }, 6.0, 0.05, out t, out sa, out n);
        }

        private static void BuildNzs1170(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            double k = p.Ss;
            // Both the return-period factor and the shape factor default to 1 when missing, and
            // the class is clamped to 0–3.
            double r = Pos(p.S1);                 // return-period factor R
            double s = p.Tl > 1e-8 ? p.Tl : 1d;   // spectral shape factor Sp
            if (k <= 1e-12) { Flat(out t, out sa, out n); return; }
            int cls = p.SiteIndex;
            if (cls < 0) cls = 0;
            if (cls > 3) cls = 3;
            double scale = k * r * s;
            // The marks include each class's branch changes, so the corner values are sampled
            // exactly.
            Emit(T => scale * NzsCh(cls, T), new[] { 0.1, 0.3, 0.56, 1.0, 1.5, 3.0 },
                8.0, 0.05, out t, out sa, out n);
        }

        private static double NzsCh(int cls, double T)
        {
            if (T < 0) T = 0;
            // For class 0 the branches meet: T = 0.1 gives 2.35; at 1.5 s both sides give about
            // 0.70; at 3 s both give 0.35.
            if (cls <= 0)
            {
                if (T <= 0) return 1.0;
                if (T < 0.1) return 1.0 + 1.35 * (T / 0.1);
                if (T < 0.3) return 2.35;
                if (T <= 1.5) return 1.6 * System.Math.Pow(0.5 / T, 0.75);
                if (T <= 3.0) return 1.05 / T;
                return 3.15 / (T * T);
            }
            if (cls == 1)
            {
                if (T <= 0) return 1.33;
                if (T < 0.1) return 1.33 + 1.6 * (T / 0.1);
                if (T < 0.3) return 2.93;
                if (T <= 1.5) return 2.0 * System.Math.Pow(0.5 / T, 0.75);
                if (T <= 3.0) return 1.32 / T;
                return 3.96 / (T * T);
            }
            if (cls == 2)
            {
                if (T <= 0) return 1.12;
                if (T < 0.1) return 1.12 + 1.88 * (T / 0.1);
                // Class 2 keeps the 3.0 plateau out to 0.56 s and uses 0.75 s inside the power
                // term.
                if (T < 0.56) return 3.0;
                if (T <= 1.5) return 2.4 * System.Math.Pow(0.75 / T, 0.75);
                if (T <= 3.0) return 2.14 / T;
                return 6.42 / (T * T);
            }
            // D (deep / soft)
            if (T <= 0) return 1.12;
            if (T < 0.1) return 1.12 + 1.88 * (T / 0.1);
            if (T < 1.0) return 3.0;
            if (T <= 1.5) return 3.0 / System.Math.Pow(T, 0.75);
            if (T <= 3.0) return 3.32 / T;
            return 9.96 / (T * T);
        }

        /// <summary>Peru E.030 horizontal spectrum.</summary>
        private static void BuildPeru(SpectrumInputs p,
            out double[] t, out double[] sa, out int n)
        {
            // Ss, S1, Fa, Fv and Tl act as z, the factor through Pos, s, Tp and R through Pos.
            double z = p.Ss, cs = Pos(p.S1);
            double s = p.Fa, Tp = p.Fv, R = Pos(p.Tl);
            if (z <= 1e-12 || s <= 1e-12 || Tp <= 1e-6) { Flat(out t, out sa, out n); return; }
            double scale = z * cs * s / R;
            Emit(T =>
            {
                // The factor is 2.5 for T below Tp and 2.5·Tp/T from Tp on; z = 0.45, factor 1, s
                // = 1.05, R = 8 give a scale of about 0.059.
                double dev = T < Tp ? 2.5 : 2.5 * Tp / T;
                return scale * dev;
            }, new[] { Tp }, 6.0, 0.05, out t, out sa, out n);
        }

        // ---------- public shape / ordinate functions -----

        /// <summary>AS 1170.4 spectral shape for site class 0–4.</summary>
        public static double As1170Shape(int site, double T) { return As1170Ch(site, T); }

        /// <summary>NZS 1170.5 spectral shape Ch(T): soil class 0=A, 1=B, 2=C, 3=D.</summary>
        public static double NzsShape(int cls, double T) { return NzsCh(cls, T); }

        /// <summary>IS 1893 unscaled Sa/g ordinate.</summary>
        public static double Is1893SaOverG(double T, int soil, bool code2016)
        {
            // Returns the unscaled shape, without the zone, importance, reduction or damping
            // factors that BuildIs1893 applies.
            return SaOverG(T, soil, code2016);
        }

        // ---------- NBCC ordinate formulas (one source for plot + building) ----------

        /// <summary>NBCC 2010 ordinate used by BuildNbcc2010.</summary>
        public static double Nbcc2010Ordinate(double sa02, double sa05, double sa10,
            double sa20, double fa, double fv, double T)
        {
            // Missing factors default to 1; the 0.5 s value is capped at the 0.2 s value, and the
            // 4 s value is half the 2 s value.
            if (fa < 1e-8) fa = 1.0;
            if (fv < 1e-8) fv = 1.0;
            if (T < 0) T = 0;
            double p0 = fa * sa02;
            double p1 = System.Math.Min(fv * sa05, p0);
            double p2 = fv * sa10;
            double p3 = fv * sa20;
            double p4 = p3 / 2.0;
            if (T <= 0.2) return p0;
            // Linear between anchors; p0 = 0.6 and p1 = 0.4 give 0.5 at T = 0.35 s.
            if (T <= 0.5) return LerpSpan(T, 0.2, p0, 0.5, p1);
            if (T <= 1.0) return LerpSpan(T, 0.5, p1, 1.0, p2);
            if (T <= 2.0) return LerpSpan(T, 1.0, p2, 2.0, p3);
            if (T <= 4.0) return LerpSpan(T, 2.0, p3, 4.0, p4);
            return p4;
        }

        /// <summary>NBCC 2015 ordinate used by BuildNbcc2015.</summary>
        public static double Nbcc2015Ordinate(double sa02, double sa05, double sa10,
            double sa20, double sa50,
            double f02, double f05, double f10, double f20, double f50, double T)
        {
            // Any factor below 1e-8 becomes 1, and negative periods are treated as 0.
            if (f02 < 1e-8) f02 = 1.0;
            if (f05 < 1e-8) f05 = 1.0;
            if (f10 < 1e-8) f10 = 1.0;
            if (f20 < 1e-8) f20 = 1.0;
            if (f50 < 1e-8) f50 = 1.0;
            if (T < 0) T = 0;
            double p0 = f02 * sa02;
            double p05 = f05 * sa05;
            // The short-period plateau up to 0.2 s is the larger of the 0.2 s and 0.5 s products,
            // then the curve interpolates down to the 0.5 s value.
            double p1 = System.Math.Max(p0, p05);
            double p2 = f10 * sa10;
            double p3 = f20 * sa20;
            double p5 = f50 * sa50;
            if (T <= 0.2) return p1;
            if (T <= 0.5) return LerpSpan(T, 0.2, p1, 0.5, p05);
            if (T <= 1.0) return LerpSpan(T, 0.5, p05, 1.0, p2);
            if (T <= 2.0) return LerpSpan(T, 1.0, p2, 2.0, p3);
            // Between 2 and 5 s the curve interpolates to the 5 s value and holds it for longer
            // periods.
            if (T <= 5.0) return LerpSpan(T, 2.0, p3, 5.0, p5);
            return p5;
        }

        /// <summary>
        /// NBCC 1995 site-graded spectrum (Za, Zv, 0.5 s corner):
        /// F·max(Za, Zv·1.5) up to T₀=0.5 s, F·max(Za, Zv·0.75/T) beyond.
        /// </summary>
        public static double Nbcc95Ordinate(double za, double zv, double foundation, double T)
        {
            if (foundation < 1e-8) foundation = 1.0;
            // Very small periods are raised to 1e-6 s; the 0.75/T branch only applies above 0.5 s,
            // so it never divides by that floor.
            if (T < 1e-6) T = 1e-6;
            // Za = Zv = 0.2 at T = 1 s gives a factor of 0.75 and max(0.2, 0.15) = 0.2, times the
            // foundation factor.
            double corr = T <= 0.5 ? 1.5 : 0.75 / T;
            return foundation * System.Math.Max(za, zv * corr);
        }
    }
}
