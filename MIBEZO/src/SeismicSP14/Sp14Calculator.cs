/*
 * Computes first-mode equivalent static seismic loads for a building modelled as a cantilever.
 * Compute checks the input, takes A and β from the coefficient helpers, and builds a distribution
 * coefficient η for each level from a user mode shape or from the level elevations. It multiplies
 * η by the level mass and the product of all coefficients to get S, adds S from the top down into
 * shear V, and optionally adds the torsion moment S·e. The result object turns this into a text
 * table, and EquivalentUserCoefficient turns it into a single V/W ratio. The coefficient tables
 * are arrays of options with a clause label and text in three languages, meant for pick lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/* =====================================================================================
 *  SP 14.13330.2018 - equivalent-static (first-mode) seismic load of a building,
 *  cantilever schematization.
 *
 *      S_i = K0·K1·A·β·Kψ · m_i·η_i            (5.5)   (x0.7 per note 1 to 5.5)
 *      η_i = x_i·Σ x_k·m_k / Σ x_k·x_k·m_k     (5.6)   user-supplied mode 1 shape,
 *            or the level elevations (5.7, simplified)
 *      M_ti = S_i · e                           (5.16)
 * ===================================================================================== */

namespace MIBEZO.SeismicSP14
{
    /// <summary>One selectable value of a code table (option text + the clause it came from).</summary>
    public sealed class Sp14Option
    {
        /// <summary>
        /// Clause label printed in parentheses by Text, between the option text and its value.
        /// </summary>
        public readonly string Clause;
        public readonly double Value;
        public readonly string En, Ru, Ar;
        public Sp14Option(string clause, double value, string en, string ru, string ar)
        { Clause = clause; Value = value; En = en; Ru = ru; Ar = ar; }
        /// <summary>
        /// Language 2 picks Ru, 1 picks Ar, and any other value picks En. The value is printed with
        /// the invariant culture and at most three decimals, so the K0 "T4.2 pos.3" option prints
        /// "Pos.3 other buildings  (T4.2 pos.3) = 1".
        /// </summary>
        public string Text(int language)
        { return (language == 2 ? Ru : (language == 1 ? Ar : En)) + "  (" + Clause + ") = " + Value.ToString("0.###", CultureInfo.InvariantCulture); }
        /// <summary>
        /// Language 0 falls through to the English text.
        /// </summary>
        public override string ToString() { return Text(0); }
    }

    /// <summary>Code coefficient tables (option pickers) and the A/Beta(T) dependencies.</summary>
    public static class Sp14Coefficients
    {
        // base safety factors (5.1.1)
        public const double NcPermanent = 0.9;
        public const double NcLongTerm = 0.8;
        public const double NcShortTerm = 0.5;

        /// <summary>
        /// Only 7, 8 and 9 points are accepted, and A doubles with each point. Compute does not
        /// catch the exception for any other intensity, so it reaches the caller.
        /// </summary>
        public static double A(int intensity)
        {
            switch (intensity)
            {
                case 7: return 1.0;
                case 8: return 2.0;
                case 9: return 4.0;
                default: throw new ArgumentOutOfRangeException("intensity", "SP 14 5.5 defines A only for 7, 8 and 9 points.");
            }
        }

        /// <summary>
        /// Piecewise spectral curve. It rises linearly from 1.0 at T = 0 to 2.5 at T = 0.1 s, stays
        /// at 2.5 up to the corner period tg, then falls as 2.5·sqrt(tg/T), with a floor at 0.8.
        /// For soil I-II, T = 1.0 s gives 2.5·sqrt(0.4) ≈ 1.581, and T = 10 s gives 0.5, which is
        /// raised to 0.8.
        /// </summary>
        public static double Beta(double T, Sp14Soil soil)
        {
            if (T < 0) throw new ArgumentOutOfRangeException("T");
            // The corner period is 0.8 s for soil III-IV and 0.4 s for every other category.
            double tg = (soil == Sp14Soil.CategoryIII_IV) ? 0.8 : 0.4;
            double beta;
            // At T = 0.1 this branch gives exactly 2.5, and at T = tg the last branch also gives
            // 2.5, so the curve has no jumps.
            if (T <= 0.1) beta = 1.0 + 15.0 * T;
            else if (T < tg) beta = 2.5;
            else beta = 2.5 * Math.Sqrt(tg / T);
            return Math.Max(beta, 0.8); // never below 0.8
        }

        /// <summary>Table 4.2 - coefficient K0 (building purpose and responsibility).</summary>
        public static readonly Sp14Option[] K0 = new Sp14Option[]
        {
            new Sp14Option("T4.2 pos.1, RZ", 1.1, "Pos.1 especially hazardous / life-support etc. - design (RZ)", "Поз.1 особо опасные, жизнеобеспечения и др. - расчёт РЗ", "البند 1 منشآت شديدة الخطورة - تصميم"),
            new Sp14Option("T4.2 pos.1, KZ", 1.5, "Pos.1 - check analysis (KZ)", "Поз.1 - поверочный расчёт КЗ", "البند 1 - تحقق"),
            new Sp14Option("T4.2 pos.2, RZ", 1.0, "Pos.2 important buildings - design (RZ)", "Поз.2 здания по п.2 - расчёт РЗ", "البند 2 مبانٍ مهمة - تصميم"),
            new Sp14Option("T4.2 pos.2, KZ", 1.3, "Pos.2 - check analysis (KZ)", "Поз.2 - поверочный расчёт КЗ", "البند 2 - تحقق"),
            new Sp14Option("T4.2 pos.3", 1.0, "Pos.3 other buildings", "Поз.3 прочие здания и сооружения", "البند 3 مبانٍ أخرى"),
            new Sp14Option("T4.2 pos.4", 0.8, "Pos.4 temporary / auxiliary", "Поз.4 временные и вспомогательные", "البند 4 مؤقتة/مساعدة"),
        };

        /// <summary>Table 5.2 - coefficient K1 (admissible inelastic behaviour of structural types).</summary>
        public static readonly Sp14Option[] K1 = new Sp14Option[]
        {
            new Sp14Option("T5.2 type 1", 1.0, "No damage / inelastic strain allowed (also displacements, note 2)", "Повреждения не допускаются (и оценка перемещений, прим.2)", "لا يسمح بالضرر"),
            new Sp14Option("T5.2 RC walls", 0.25, "RC large-panel or monolithic walls", "Ж/б крупнопанельные или монолитные стены", "جدران خرسانية مسلحة"),
            new Sp14Option("T5.2 RC volume-block", 0.3, "RC volume-block / panel-block", "Ж/б объёмно-блочные и панельно-блочные", "وحدات حجمية خرسانية"),
            new Sp14Option("T5.2 RC frame", 0.35, "RC frame without vertical diaphragms or bracing", "Ж/б каркас без диафрагм и связей", "إطار خرساني بدون جدران قص"),
            new Sp14Option("T5.2 RC frame+infill", 0.40, "RC frame with brick/stone infill", "Ж/б каркас с заполнением из кладки", "إطار خرساني مع ملء طوب"),
            new Sp14Option("T5.2 RC frame+walls", 0.3, "RC frame with diaphragms or bracing", "Ж/б каркас с диафрагмами или связями", "إطار خرساني مع جدران قص"),
            new Sp14Option("T5.2 masonry", 0.40, "Brick or stone masonry", "Кирпичная или каменная кладка", "مباني طوب أو حجر"),
            new Sp14Option("T5.2 steel frame", 0.25, "Steel frame without diaphragms or bracing", "Стальной каркас без диафрагм и связей", "إطار فولاذي بدون تكتيف"),
            new Sp14Option("T5.2 steel braced", 0.22, "Steel frame with diaphragms or bracing", "Стальной каркас с диафрагмами или связями", "إطار فولاذي مع تكتيف"),
            new Sp14Option("T5.2 type 3", 0.12, "Type 3 (reduced responsibility, significant damage allowed)", "Тип 3 (пониженный уровень ответственности)", "النوع 3 (مسؤولية منخفضة)"),
        };

        /// <summary>Table 5.3 - coefficient Kpsi (taking 5.4 vertical effects into account).</summary>
        public static readonly Sp14Option[] Kpsi = new Sp14Option[]
        {
            new Sp14Option("T5.3 pos.3", 1.0, "Other buildings", "Прочие здания и сооружения", "مبانٍ أخرى"),
            new Sp14Option("T5.3 pos.2", 1.3, "Unbraced frame, infill does not affect deformability", "Каркасные бессвязевые, заполнение не влияет", "إطار بدون تكتيف"),
            new Sp14Option("T5.3 pos.1", 1.5, "Tall narrow structures (towers, masts, chimneys)", "Башни, мачты, трубы и т.п.", "أبراج وصواري"),
        };
    }

    /// <summary>Input of the equivalent-static calculation.</summary>
    public sealed class Sp14Input
    {
        public int Intensity = 8;                          // design seismicity, points 7-9
        public Sp14Soil Soil = Sp14Soil.CategoryI_II;      // table 6.1
        /// <summary>
        /// Compute requires every value &gt; 0, strictly ascending, and the same length as MassKg;
        /// index 0 is therefore always the lowest level.
        /// </summary>
        public double[] X;                                 // level elevations, m (levels, no foundation)
        public double[] MassKg;                            // level masses, kg (Table 5.1 loads are the designer's job)
        /// <summary>
        /// Used only when its length equals X. An array of any other length is silently replaced by
        /// the elevations (formula 5.7).
        /// </summary>
        public double[] ModeShape;                         // optional mode-1 shape X1 (eq. 5.6); null -> simplified 5.7
        public string[] Names;                             // optional level names for the report
        public double T1;                                  // mode-1 period along the load direction, s
        /// <summary>
        /// These are multiplied into the load as given; Compute does no range check on them.
        /// </summary>
        public double K0 = 1.0, K1 = 1.0, Kpsi = 1.0;
        public bool Note1Factor07;                         // only legitimate when site seismicity >= 8 points
        /// <summary>
        /// A value above 30 m forces the torsion block in Compute, even when Torsion is false.
        /// </summary>
        public double PlanB;                               // building dimension B perpendicular to the load, m
        public bool Torsion;                               // add the torsional moment M = S*e
        public double EccM;                                // e, m (clause 5.16)
    }

    /// <summary>
    /// One output row per input level. V is filled only after all levels exist, by the top-down
    /// pass in Compute.
    /// </summary>
    public sealed class Sp14Level
    {
        public string Name;
        public double X, Mass;       // m, kg
        public double Eta;           // distribution coefficient (5.6)/(5.7)
        public double S;             // horizontal seismic load (5.5), N
        public double V;             // shear above the level (cumulative from the top), N
        public double Mt;            // torsional moment S*e, N*m
    }

    public sealed class Sp14Result
    {
        public readonly List<Sp14Level> Levels = new List<Sp14Level>(); // in the INPUT order (index 0 = lowest)
        public readonly List<string> Warnings = new List<string>();     // applicability gaps found by the engine
        /// <summary>
        /// Factor07 stays 1.0 unless note 1 is requested and the intensity is at least 8.
        /// </summary>
        public double A, Beta, Factor07 = 1.0;
        /// <summary>
        /// Stays 0 when neither torsion is requested nor B exceeds 30 m, so every Mt is then 0.
        /// </summary>
        public double Ecc;                 // eccentricity actually used (>= 0.1*B when adjusted)
        public string EtaFormula;          // "(5.6) user mode" / "(5.7) simplified"
        /// <summary>
        /// Correct only because Levels[0] is the lowest level, whose V is the sum of S over all
        /// levels.
        /// </summary>
        public double BaseShear           // total base shear = V of the lowest level, N
        { get { return Levels.Count > 0 ? Levels[0].V : 0.0; } }
        public double TotalMass
        { get { double s = 0; foreach (Sp14Level l in Levels) s += l.Mass; return s; } }

        /// <summary>
        /// Builds the text report. The intensity, soil, T1 and K factors are read from inp, so the
        /// caller must pass the same input that produced this result. Masses are printed in t and
        /// forces in kN. For a result from Compute the total mass is positive, because zero modal
        /// mass throws earlier, so the base-shear ratio is finite.
        /// </summary>
        public string Report(Sp14Input inp)
        {
            var ci = CultureInfo.InvariantCulture;
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            b.AppendLine("SP 14.13330.2018 equivalent static (cantilever model, first mode) - AMS SP14 calculator");
            b.AppendLine(string.Format(ci, "Intensity={0} A={1:0.###} m/s2  soil={2}  T1={3:0.###} s  beta={4:0.####}",
                inp.Intensity, A, inp.Soil == Sp14Soil.CategoryIII_IV ? "III-IV" : "I-II", inp.T1, Beta));
            b.AppendLine(string.Format(ci, "K0={0:0.###} K1={1:0.###} Kpsi={2:0.###} note1x0.7={3}  eta by {4}",
                inp.K0, inp.K1, inp.Kpsi, Factor07 < 1 ? "yes" : "no", EtaFormula));
            b.AppendLine(string.Format(ci, "Total mass={0:0.0} t  Base shear={1:0.00} kN  ({2:0.0000} x m*g)  torsion e={3:0.###} m",
                TotalMass / 1000.0, BaseShear / 1000.0, BaseShear / (TotalMass * 9.80665), Ecc));
            b.AppendLine("Level        x[m]     m[t]     eta      S[kN]     V[kN]    Mt[kN.m]");
            // Iterates backwards so the printed table lists the top level first.
            for (int i = Levels.Count - 1; i >= 0; i--)
            {
                Sp14Level l = Levels[i];
                b.AppendLine(string.Format(ci, "{0,-10} {1,7:0.###} {2,8:0.0} {3,8:0.0000} {4,9:0.00} {5,9:0.00} {6,10:0.00}",
                    l.Name, l.X, l.Mass / 1000.0, l.Eta, l.S / 1000.0, l.V / 1000.0, l.Mt / 1000.0));
            }
            // Warnings come after the table, in the order Compute added them.
            foreach (string w in Warnings) b.AppendLine("WARNING: " + w);
            return b.ToString();
        }
    }

    public static class Sp14EquivalentStatic
    {
        /// <summary>
        /// Equivalent user coefficient C = V / W: the base shear divided by the seismic weight
        /// (level masses plus the mass at the base, times g).
        /// </summary>
        public static double EquivalentUserCoefficient(Sp14Result r, double baseMassKg, double g = 9.80665)
        {
            // A null or empty result gives 0 instead of throwing.
            if (r == null || r.Levels.Count == 0) return 0;
            // A negative base mass counts as 0. Example: 1000 t of levels plus 200 t at the base
            // gives W = 1 200 000 kg × 9.80665 ≈ 11 768 kN, so a base shear of 1176.8 kN gives C ≈
            // 0.1.
            double w = (r.TotalMass + Math.Max(0.0, baseMassKg)) * g;
            return (w > 0) ? (r.BaseShear / w) : 0;
        }

        /// <summary>
        /// Validates first, then fills the global coefficients, builds η, sets the eccentricity,
        /// builds the levels, and finally sums the shears. The levels are kept in input order, so
        /// Levels[0] is the lowest.
        /// </summary>
        public static Sp14Result Compute(Sp14Input inp)
        {
            if (inp == null) throw new ArgumentNullException("inp");
            int n = (inp.X == null) ? 0 : inp.X.Length;
            if (n == 0 || inp.MassKg == null || inp.MassKg.Length != n) throw new ArgumentException("X and MassKg must be non-empty and of equal length.");
            for (int k = 0; k < n; k++)
            {
                // Written as !(x > 0) so that NaN elevations are rejected as well as zero and
                // negative ones.
                if (!(inp.X[k] > 0)) throw new ArgumentException("x_k must be > 0 (measured from the top of the foundation).");
                // Ascending order is what lets BaseShear and Report treat index 0 as the bottom
                // level.
                if (k > 0 && !(inp.X[k] > inp.X[k - 1])) throw new ArgumentException("levels must be strictly ascending.");
                if (inp.MassKg[k] < 0) throw new ArgumentException("negative mass.");
            }
            if (!(inp.T1 > 0)) throw new ArgumentException("T1 must be > 0 (take it from modal analysis).");

            Sp14Result res = new Sp14Result();
            // Throws for an intensity outside 7-9, before any level is built.
            res.A = Sp14Coefficients.A(inp.Intensity);
            res.Beta = Sp14Coefficients.Beta(inp.T1, inp.Soil);
            if (inp.Note1Factor07)
            {
                // Below 8 points the flag is not silently dropped; a warning records that it was
                // ignored.
                if (inp.Intensity >= 8) res.Factor07 = 0.7;
                else res.Warnings.Add("5.5 note 1 (x0.7) applies only to site seismicity of 8 points and more; ignored.");
            }

            // A mode shape of the wrong length does not throw; the code falls back to the
            // elevations.
            bool haveShape = (inp.ModeShape != null && inp.ModeShape.Length == n);
            double[] x1 = new double[n];
            for (int i = 0; i < n; i++) x1[i] = haveShape ? inp.ModeShape[i] : inp.X[i];

            double sumXM = 0, sumX2M = 0;
            // Σm·x and Σm·x² are the numerator and denominator of formula 5.6. They are computed
            // once and shared by every level's η.
            for (int i = 0; i < n; i++) { sumXM += inp.MassKg[i] * x1[i]; sumX2M += inp.MassKg[i] * x1[i] * x1[i]; }
            // Zero when all masses are zero, or when the mode shape is all zeros. It guards the
            // division used for η below.
            if (sumX2M <= 0) throw new ArgumentException("zero modal mass (check masses / mode shape).");

            res.EtaFormula = haveShape ? "(5.6) user first-mode shape" : "(5.7) simplified";
            // The simplified formula warns when there are more than five levels or T1 is 0.4 s or
            // more. Only one of the two conditions is needed.
            if (!haveShape && (n > 5 || inp.T1 >= 0.4))
                res.Warnings.Add(string.Format(CultureInfo.InvariantCulture,
                    "SP14 5.8: simplified formula (5.7) is permitted only for buildings up to 5 storeys with T1 < 0.4 s (here {0} levels, T1={1:0.###} s). Use modal response-spectrum analysis (5.7/5.9/5.11); these loads are for information only.", n, inp.T1));
            // Uses a strict > 0.4, so T1 = 0.4 s triggers the previous warning but not this one.
            if (inp.T1 > 0.4) res.Warnings.Add("SP14 5.9: with T1 > 0.4 s at least three modes must be combined (SRSS, 5.11); a first-mode equivalent static load is not sufficient.");
            if (inp.Intensity == 9) res.Warnings.Add("Check SP14 4.x restrictions for 9-point sites (structural system, height limits).");

            // Common factor for all levels. Example: K0 = 1, K1 = 0.35, A = 2 (8 points), β = 2.5,
            // Kψ = 1 and no ×0.7 give 1.75. S_i = 1.75·m_i·η_i then comes out in N, with m in kg.
            double coef = inp.K0 * inp.K1 * res.A * res.Beta * inp.Kpsi * res.Factor07;
            res.Ecc = 0;
            if (inp.Torsion || inp.PlanB > 30.0)
            {
                double e = Math.Abs(inp.EccM);
                // For B > 30 m, the eccentricity is raised to at least 0.1·B. For example, B = 40
                // m with e = 2 m gives e = 4 m. The sign of EccM has already been dropped by Abs.
                if (inp.PlanB > 30.0 && e < 0.1 * inp.PlanB)
                {
                    // The warning appears only if torsion was requested or a non-zero e was given;
                    // a zero default is raised quietly.
                    if (inp.Torsion || e > 0) res.Warnings.Add(string.Format(CultureInfo.InvariantCulture, "SP14 5.16: eccentricity raised to 0.1B = {0:0.###} m (B = {1:0.###} m > 30 m).", 0.1 * inp.PlanB, inp.PlanB));
                    e = 0.1 * inp.PlanB;
                }
                // Torsion is added without being asked for whenever B > 30 m, and this warning
                // records it.
                if (!inp.Torsion && inp.PlanB > 30.0) res.Warnings.Add("SP14 5.16: building dimension > 30 m - torsional moment about the centre of stiffness is required; it has been added (M = S*e).");
                res.Ecc = e;
            }

            for (int i = 0; i < n; i++)
            {
                Sp14Level l = new Sp14Level();
                l.Name = (inp.Names != null && i < inp.Names.Length) ? inp.Names[i] : ("L" + (i + 1).ToString());
                l.X = inp.X[i];
                l.Mass = inp.MassKg[i];
                // Example: levels at 3 m and 6 m, each of 100 000 kg, give Σm·x = 900 000 and
                // Σm·x² = 4 500 000. η is then 0.6 and 1.2, and with coef 1.75 this gives S = 105
                // kN and 210 kN.
                l.Eta = x1[i] * sumXM / sumX2M;                       // (5.6)/(5.7)
                l.S = coef * l.Mass * l.Eta;                          // (5.5)
                l.Mt = l.S * res.Ecc;                                 // (5.16) torsion moment at this level
                res.Levels.Add(l);
            }
            // cumulative shear from the top down
            double shear = 0;
            // Continuing the example, V = 210 kN at the top and 315 kN at the bottom; the bottom
            // value is BaseShear.
            for (int i = n - 1; i >= 0; i--) { shear += res.Levels[i].S; res.Levels[i].V = shear; }

            // These two notes are added on every successful run, after the applicability warnings.
            res.Warnings.Add("Masses must be formed from design loads with SP14 Table 5.1 factors (0.9 permanent, 0.8 long-term, 0.5 short-term on floors/roofs; wind/temperature excluded).");
            res.Warnings.Add("Seismic load is sign-alternating: analyse +S and -S (and +/- torsion) in separate cases; vertical seismic (5.4/5.12) is not included.");
            return res;
        }
    }
}
