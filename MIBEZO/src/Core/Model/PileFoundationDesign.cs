/*
 * Designs the piles of one placed foundation under a single set of column forces. Evaluate checks
 * placement and the analysis flag and finds the column frame at the foundation's joint. It has
 * forFootingDesigner prepare either the chosen combination or the load case, then reads the
 * combined frame forces. Those forces are spread over the pile centers from PileFoundationGeometry
 * with the rigid-cap formula, and each pile is checked against its compression or tension
 * capacity. Minimum pile steel and the punching thickness are then added. Format turns the Result
 * into a report, using the Message codes Evaluate sets when it stops early.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    // Pile-cap design for one placed foundation, on the chosen combination or on the load case.
    //
    // Pile forces use the rigid-cap formula P = P/n + Mx*y/Σy² - My*x/Σx², measured about the
    // cap center in the cap's own axes. The result also carries the minimum pile reinforcement
    // and the cap thickness a simplified punching check around the column asks for.
    public static class PileFoundationDesign
    {
        /// <summary>
        /// Output of Evaluate. On an early return only Message is set and Ok stays false. Forces
        /// are in tons, moments in ton-metres, lengths in metres, steel area in cm², spacing in cm
        /// and bar size in mm.
        /// </summary>
        public class Result
        {
            public bool Ok;
            public double Axial;
            public double MomentX;
            public double MomentY;
            public double CompressionCapacity;
            public double TensionCapacity;
            /// <summary>
            /// Signed force of the pile with the largest magnitude. It starts at 0, so it stays 0
            /// only when every pile force is zero.
            /// </summary>
            public double MaxForce;
            public bool AnyExceeds;
            public double RequiredThickness;
            public double ColumnB, ColumnD;
            public int BarCount;
            public double BarDiameterMm;
            public double AsCm2;
            public double TieSpacingCm;
            public bool Spiral;
            public string Message = "";
            public List<PileForce> Piles = new List<PileForce>();
        }
        /// <summary>
        /// One row per pile. Capacity is the tension or compression value that matches the sign of
        /// Force.
        /// </summary>
        public struct PileForce
        {
            public double LocalX, LocalY, Force;
            public bool Tension;
            public double Capacity;
            public bool Exceeds;
        }

        /// <summary>
        /// A negative or out-of-range combinationIndex falls back to the load case rather than
        /// failing.
        /// </summary>
        public static Result Evaluate(StructuralPileFoundation item, int combinationIndex)
        {
            Result res = new Result();
            // Only placed instances are designed; a definition has no joint or loads of its own.
            if (item == null || item.IsDefinition) { res.Message = "not-placed"; return res; }
            if (Myglobals.IfAnalysis == 0) { res.Message = "no-analysis"; return res; }

            // A result of zero or less is treated as no column found at the joint.
            int col = forFootingDesigner.FindColumnFrame(item.JointIndex);
            if (col <= 0) { res.Message = "no-column"; return res; }

            bool combination = false;
            // The mode argument 2 carries the combination index; mode 1 builds the load case.
            // Either call runs before the combined forces are read just below.
            if (combinationIndex >= 0 && StructuralModelStore.Instance.Model.LoadCombinations.Count > combinationIndex)
            {
                forFootingDesigner.CalculateLoadComponations(2, 0, combinationIndex);
                combination = true;
            }
            else forFootingDesigner.CalculateLoadComponations(1, 0, 0);

            double p, mx, my;
            if (!forFootingDesigner.TryGetCombinedFrameForces(col, out p, out mx, out my))
            { res.Message = "no-analysis"; return res; }

            // The division by 10000 brings the combined frame forces into the tons and ton-metres
            // used by the capacities and by the report. The frame results give compression as a
            // negative axial force; the piles take it as a positive (compressive) load.
            res.Axial = Math.Round(-p / 10000.0, 3);
            res.MomentX = Math.Round(mx / 10000.0, 3);
            res.MomentY = Math.Round(my / 10000.0, 3);
            // Falls back to 0.40 × 0.40 m when the column section cannot be read.
            ReadColumnSize(col, out res.ColumnB, out res.ColumnD);

            double ox, oy, oz;
            // The return value is not needed here: only LocalX/LocalY are used below, and they do
            // not depend on the origin.
            PileFoundationGeometry.TryOrigin(item, out ox, out oy, out oz);
            List<PileCenter> centers = PileFoundationGeometry.Centers(item, ox, oy);
            int n = centers.Count;
            if (n < 1) { res.Message = "no-piles"; return res; }

            // These are Σx² and Σy² about the cap center. For a 2×2 grid at 1.5 m spacing every
            // offset is ±0.75, so sumX = sumY = 4 × 0.5625 = 2.25.
            double sumX = 0, sumY = 0;
            for (int i = 0; i < n; i++)
            {
                sumX += centers[i].LocalX * centers[i].LocalX;
                sumY += centers[i].LocalY * centers[i].LocalY;
            }

            // Capacities first, so each force can be compared against them as it is computed.
            res.CompressionCapacity = PileFoundationGeometry.CompressionCapacity(item);
            res.TensionCapacity = PileFoundationGeometry.TensionCapacity(item);

            // Worked case: Axial 100 t on 4 piles gives 25 t each. With Mx = 10 the pile at y =
            // +0.75 gets 25 + 10 × 0.75 / 2.25 = 28.333 t. For a single pile both sums are zero,
            // so the moment terms are skipped and the pile takes the whole axial force.
            double basePart = res.Axial / n;
            for (int i = 0; i < n; i++)
            {
                double force = basePart;
                if (sumY > 1e-9) force += res.MomentX * centers[i].LocalY / sumY;
                if (sumX > 1e-9) force -= res.MomentY * centers[i].LocalX / sumX;
                // A negative force is tension and is checked against the skin-friction-only
                // tension capacity.
                bool tension = force < 0;
                double cap = tension ? res.TensionCapacity : res.CompressionCapacity;
                // A capacity of zero or less counts as exceeded, so every pile is flagged when qp
                // and fs were never entered. The 1e-6 margin keeps an exact match from failing.
                bool exceeds = cap <= 0 || Math.Abs(force) > cap + 1e-6;
                if (exceeds) res.AnyExceeds = true;
                // Compared by magnitude, but stored with its sign, so a governing uplift shows as
                // negative.
                if (Math.Abs(force) > Math.Abs(res.MaxForce)) res.MaxForce = force;
                res.Piles.Add(new PileForce
                {
                    LocalX = centers[i].LocalX,
                    LocalY = centers[i].LocalY,
                    Force = force,
                    Tension = tension,
                    Capacity = cap,
                    Exceeds = exceeds
                });
            }

            // Reinforcement depends only on the pile section, not on the forces computed above.
            Reinforcement(item, res);
            // The punching check uses the axial force alone and ignores the moments.
            res.RequiredThickness = RequiredCapThickness(res.Axial, res.ColumnB, res.ColumnD, item.Fc, item.Cover);
            res.Ok = true;
            // On success Message only records the source of the forces; Format does not read it
            // when Ok is true.
            res.Message = combination ? "combination" : "case";
            return res;
        }

        // The minimum steel is sized from the pile section: Ast is the ratio times the area, and
        // the count is what Ast divides into with the chosen bar. The pitch is the least of
        // 16 db, 48 ds and the pile size; a spiral is also held to 75 mm.
        static void Reinforcement(StructuralPileFoundation item, Result res)
        {
            // A ratio of zero or less falls back to 0.5 %.
            double ratio = item.SteelRatio;
            if (ratio <= 0) ratio = 0.005;
            double area = PileFoundationGeometry.Area(item);
            double asReq = ratio * area;
            // Area is in m², so the factor 10000 converts the steel area to cm².
            res.AsCm2 = asReq * 10000.0;

            // Worked case for a 0.6 m circular pile: area = 0.2827 m², Ast = 0.001414 m² = 14.14
            // cm². One 16 mm bar is 2.011e-4 m², so ceil(7.03) gives 8 bars, which is above the
            // minimum of 6.
            double db = item.BarDiameterMm > 0 ? item.BarDiameterMm : 16;
            res.BarDiameterMm = db;
            double barArea = Math.PI * Math.Pow(db / 1000.0, 2) / 4.0;
            // Square piles (PileShape 1) need at least 4 bars and get ties; every other shape
            // needs 6 and gets a spiral.
            int minBars = item.PileShape == 1 ? 4 : 6;
            int bars = barArea <= 0 ? minBars : (int)Math.Ceiling(asReq / barArea);
            if (bars < minBars) bars = minBars;
            res.BarCount = bars;
            res.Spiral = item.PileShape != 1;

            double dbm = db / 1000.0;
            // The tie bar diameter is fixed at 10 mm.
            double ds = 0.010;
            double pileSize = Math.Max(0.05, item.PileSize);
            // For the 16 mm, 0.6 m pile: min(0.256, 0.48, 0.6) = 0.256 m. As a spiral it is then
            // capped at 0.075 m, so 7.5 cm is reported.
            double pitch = Math.Min(16.0 * dbm, Math.Min(48.0 * ds, pileSize));
            if (res.Spiral) pitch = Math.Min(pitch, 0.075);
            res.TieSpacingCm = pitch * 100.0;
        }

        // Punching around the column on the cap top: the simplified action stress against the
        // action strength, growing the thickness until it holds. The critical perimeter lies
        // d/2 from the column faces; the cover is added on top of the depth found.
        public static double RequiredCapThickness(double axialTons, double columnB, double columnD, double fcMpa, double cover)
        {
            // fc is floored at 1 MPa so the square root stays positive.
            double limit = 0.33 * Math.Sqrt(Math.Max(fcMpa, 1.0));
            // Tons times 9.80665 gives kN. Dividing kN/m² by 1000 below gives MPa, to match the
            // limit.
            double factored = Math.Abs(axialTons) * 9.80665;
            double b = columnB > 0.05 ? columnB : 0.40;
            double d = columnD > 0.05 ? columnD : 0.40;
            double thickness = 0.10;
            for (int step = 0; step < 120; step++)
            {
                // The critical section sits d/2 out from each face, so each side grows by the
                // depth. The depth is taken equal to the current thickness.
                double perimeter = 2 * (b + d) + 4 * thickness;
                double effective = thickness;
                double stress = factored / (perimeter * effective) / 1000.0;
                // Worked case: 100 t on a 0.4 × 0.4 column with fc 25. The limit is 1.65 MPa. At t
                // = 0.225 the stress is 980.665 / (2.5 × 0.225) / 1000 = 1.74, which fails. At t =
                // 0.25 it is 1.51, which passes, so 0.25 + cover is returned. Zero axial returns
                // 0.10 + cover.
                if (stress <= limit) return thickness + Math.Max(0, cover);
                thickness += 0.025;
            }
            // After 120 steps of 25 mm (about 3.10 m) the thickness is returned even if the check
            // still fails.
            return thickness + Math.Max(0, cover);
        }

        /// <summary>
        /// Each dimension keeps 0.40 m unless the section has a positive value for it.
        /// </summary>
        static void ReadColumnSize(int frame, out double b, out double d)
        {
            b = 0.40; d = 0.40;
            int section = StructuralModelAnalysisBridge.GetFrameSection(frame);
            StructuralSection col;
            if (!SectionStoreAccess.TryGetSection(section, out col) || col == null) return;
            if (col.B > 0) b = col.B;
            if (col.D > 0) d = col.D;
        }

        /// <summary>
        /// Language 1 selects Arabic and 2 Russian; any other value gives English. The builder is
        /// unused on the early returns.
        /// </summary>
        public static string Format(StructuralPileFoundation item, Result result, int language)
        {
            bool ar = language == 1;
            bool ru = language == 2;
            StringBuilder sb = new StringBuilder();
            if (result == null) { return ""; }
            if (!result.Ok)
            {
                if (result.Message == "no-analysis") return ar ? "شغّل التحليل أولاً." : ru ? "Сначала выполните расчёт." : "Run the analysis first.";
                if (result.Message == "no-column") return ar ? "لا يوجد عمود رأسي على عقدة هذا الأساس. ضع القبعة على عمود ثم أعد التحليل." : ru ? "У этого фундамента нет вертикальной колонны." : "This foundation has no vertical column at its joint.";
                // Codes without their own text, such as not-placed and no-piles, share this
                // generic message.
                return ar ? "تعذر حساب هذا الأساس." : ru ? "Не удалось рассчитать фундамент." : "Could not design this foundation.";
            }
            string u = ar ? "طن" : ru ? "т" : "t";
            string lu = ar ? "م" : ru ? "м" : "m";
            sb.AppendLine((ar ? "قوة العمود" : ru ? "Усилие колонны" : "Column axial") + ": " + F(result.Axial) + " " + u);
            sb.AppendLine("Mx: " + F(result.MomentX) + " " + u + "." + lu + "    My: " + F(result.MomentY) + " " + u + "." + lu);
            sb.AppendLine((ar ? "قدرة الضغط Qa" : ru ? "Несущая способность Qa" : "Compression Qa") + ": " + F(result.CompressionCapacity) + " " + u);
            sb.AppendLine((ar ? "قدرة الشد Qt" : ru ? "Выдергивание Qt" : "Tension Qt") + ": " + F(result.TensionCapacity) + " " + u);
            sb.AppendLine((ar ? "أكبر قوة وتد" : ru ? "Максимум на сваю" : "Max pile force") + ": " + F(result.MaxForce) + " " + u);
            // A capacity of zero or less usually means qp and fs were left blank. This note
            // explains why every pile was then flagged.
            if (result.CompressionCapacity <= 0)
                sb.AppendLine(ar ? "أدخل qp و fs. لا تُحسبان من SPT." : ru ? "Введите qp и fs. SPT не используется." : "Enter qp and fs. They are not derived from SPT.");
            if (result.AnyExceeds) sb.AppendLine(ar ? "تنبيه: قوة وتد واحد على الأقل تتجاوز قدرته." : ru ? "Превышена несущая способность сваи." : "Warning: at least one pile exceeds its capacity.");
            else sb.AppendLine(ar ? "كل الأوتاد ضمن القدرة." : ru ? "Все сваи в пределах способности." : "Every pile is within capacity.");
            sb.AppendLine();
            sb.AppendLine(ar ? "الأوتاد (محاور القبعة، طن):" : ru ? "Сваи (оси ростверка, т):" : "Piles (cap axes, t):");
            for (int i = 0; i < result.Piles.Count; i++)
            {
                PileForce pf = result.Piles[i];
                // A trailing "!" marks each pile whose Exceeds flag is set. Piles are numbered in
                // the order Centers produced them.
                string star = pf.Exceeds ? "  !" : "";
                string kind = pf.Tension ? (ar ? "شد" : ru ? "растяжение" : "tension") : (ar ? "ضغط" : ru ? "сжатие" : "compression");
                sb.AppendLine((i + 1).ToString(CultureInfo.InvariantCulture) + "  x=" + F(pf.LocalX) + "  y=" + F(pf.LocalY) + "  P=" + F(pf.Force) + "  " + kind + "  cap=" + F(pf.Capacity) + star);
            }
            sb.AppendLine();
            sb.AppendLine((ar ? "تسليح أدنى" : ru ? "Минимальная арматура" : "Minimum reinforcement") + " (" + F(item.SteelRatio * 100.0) + "%): "
                + result.BarCount.ToString(CultureInfo.InvariantCulture) + " Ø" + F(result.BarDiameterMm) + "  As=" + F(result.AsCm2) + " cm²");
            sb.AppendLine(result.Spiral
                ? (ar ? "حلزون: خطوة لا تزيد عن " : ru ? "Спираль: шаг не более " : "Spiral pitch not more than ") + F(result.TieSpacingCm) + " cm"
                : (ar ? "كانات: تباعد لا يزيد عن " : ru ? "Хомуты: шаг не более " : "Ties: spacing not more than ") + F(result.TieSpacingCm) + " cm");
            sb.AppendLine((ar ? "fy المرجعي" : ru ? "fy" : "Reference fy") + ": " + F(item.Fy) + " MPa");
            sb.AppendLine();
            // The stored cap thickness is compared with the required value, with a 1e-6 tolerance
            // so equal values pass.
            double t = item.CapThickness;
            sb.AppendLine((ar ? "سماكة القبعة" : ru ? "Толщина ростверка" : "Cap thickness") + ": " + F(t) + " " + lu);
            sb.AppendLine((ar ? "السمك المطلوب للثقب حول العمود" : ru ? "Требуемая толщина на продавливание" : "Thickness required for column punching") + ": " + F(result.RequiredThickness) + " " + lu
                          + "  (" + (ar ? "مقطع العمود" : ru ? "сечение" : "column") + " " + F(result.ColumnB) + " × " + F(result.ColumnD) + " " + lu + ")");
            if (t + 1e-6 < result.RequiredThickness)
                sb.AppendLine(ar ? "تنبيه: سماكة القبعة أقل من المطلوب للثقب." : ru ? "Толщина ростверка меньше требуемой." : "Cap thickness is below the punching requirement.");
            else sb.AppendLine(ar ? "سماكة القبعة تكفي لفحص الثقب المبسط." : ru ? "Толщины достаточно для упрощённой проверки." : "Cap thickness meets the simplified punching check.");
            sb.AppendLine(ar ? "مخططات التفاعل تبقى في مصمم المقاطع." : ru ? "Поверхности взаимодействия — в конструкторе сечений." : "Interaction diagrams stay in the section designer.");
            return sb.ToString();
        }
        /// <summary>
        /// Prints up to three decimals in invariant culture and drops trailing zeros: 28.3333
        /// becomes "28.333" and 2.5 becomes "2.5".
        /// </summary>
        static string F(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
