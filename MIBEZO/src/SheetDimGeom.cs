/*
 * Builds the geometry of an aligned linear dimension between two points: the dimension line split
 * around its text, two extension lines, a slanted tick at each end, and the text position,
 * readable angle and label. Build turns a cursor position into a signed offset from the measured
 * segment and then calls BuildFromOffset. FromGraphic rebuilds the same result from a stored
 * graphic, reading the offset from its Radius and the length from its Text. The class keeps no
 * state, so every result depends only on the arguments.
 */
using System;
using System.Globalization;

namespace MIBEZO
{
    public static class SheetDimGeom
    {
        public struct Seg
        {
            public double X1, Y1, X2, Y2;
            public Seg(double x1, double y1, double x2, double y2) { X1 = x1; Y1 = y1; X2 = x2; Y2 = y2; }
        }

        /// <summary>نتيجة بناء هندسة الكوت من</summary>
        public struct Result
        {
            /// <summary>
            /// BuildFromOffset fills six segments in this order: the two halves of the dimension
            /// line, the extension lines from P1 and P2, then the ticks at the P1 and P2 ends. A
            /// default Result from FromGraphic leaves this null.
            /// </summary>
            public Seg[] Lines;
            public double TextX, TextY;
            public double TextAngleDeg;
            public double Val;
            /// <summary>
            /// Signed perpendicular offset of the dimension line from P1P2. Positive values lie on
            /// the left of the direction from P1 to P2.
            /// </summary>
            public double Position;
            public string Label;
        }

        // ============================================================
        // ALIGNED DIMENSION
        // Dimension line parallel to P1P2, offset by the signed cursor distance
        // along the normal; extension lines from P1/P2 to the dimension line,
        // 45° tick marks at both ends and a gap around the centred text.
        // ============================================================
        public static Result Build(double x1, double y1, double x2, double y2,
            double cursorX, double cursorY, double textHeightMm)
        {
            double len = Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
            double mx = (x1 + x2) * 0.5;
            double my = (y1 + y2) * 0.5;
            double llAng = Math.Atan2(y2 - y1, x2 - x1);
            double ex = cursorX - mx;
            double ey = cursorY - my;
            // Projects the midpoint-to-cursor vector onto the left normal (-sin, cos). For P1
            // (0,0), P2 (10,0) and cursor (5,3), llAng is 0 and dimPos is 3. A cursor at (5,-3)
            // gives -3, which puts the line on the other side.
            double dimPos = -ex * Math.Sin(llAng) + ey * Math.Cos(llAng);
            return BuildFromOffset(x1, y1, x2, y2, dimPos, textHeightMm, len);
        }

        // ============================================================
        // REBUILD — يبني نفس الهندسة من القياسات دون حركة المؤشر
        // ============================================================
        public static Result BuildFromOffset(double x1, double y1, double x2, double y2,
            double dimPos, double textHeightMm, double dimLenHint)
        {
            double len = dimLenHint;
            // Only a negative hint triggers a recompute from the points. Any non-negative hint is
            // used as it is, so Val and Label follow the stored value even if the points have
            // moved since.
            if (len < 0) len = Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
            double llAng = Math.Atan2(y2 - y1, x2 - x1);
            // A text height of 0.4 or less, including zero or a negative value, falls back to 2.5.
            double textH = textHeightMm > 0.4 ? textHeightMm : 2.5;
            string label = Math.Round(len, Myglobals.RoundingL).ToString();

            // Rough text width taken from the label's character count. With h 2.5 and label "10",
            // the width is max(1.375, 1.7) = 1.7, so gap = 0.85 + 0.375 = 1.225 on each side of
            // the midpoint.
            double estTextW = Math.Max(textH * 0.55, textH * 0.34 * Math.Max(1, label.Length));
            double gap      = estTextW * 0.5 + textH * 0.15;

            // cos(90°+a) and sin(90°+a) equal (-sin a, cos a), the same normal Build projects
            // onto. Feeding Build's dimPos back in therefore puts the line on the cursor's side.
            double normX = Math.Cos(Math.PI * 0.5 + llAng);
            double normY = Math.Sin(Math.PI * 0.5 + llAng);
            double d1x = x1 + dimPos * normX, d1y = y1 + dimPos * normY;
            double d2x = x2 + dimPos * normX, d2y = y2 + dimPos * normY;

            // The extension lines end exactly on the dimension-line endpoints and do not run past
            // them.
            double extStartX = d1x, extStartY = d1y, extEndX = d2x, extEndY = d2y;

            double arrowLen = textH;
            // Each tick is centred on a dimension-line end and reaches arrowLen both ways, at 45°
            // counter-clockwise from the line direction. Its total length is twice the text
            // height.
            double arr1tx = d1x + arrowLen * Math.Cos(Math.PI * 0.25 + llAng);
            double arr1ty = d1y + arrowLen * Math.Sin(Math.PI * 0.25 + llAng);
            double arr2tx = d1x - arrowLen * Math.Cos(Math.PI * 0.25 + llAng);
            double arr2ty = d1y - arrowLen * Math.Sin(Math.PI * 0.25 + llAng);
            double arr3tx = d2x + arrowLen * Math.Cos(Math.PI * 0.25 + llAng);
            double arr3ty = d2y + arrowLen * Math.Sin(Math.PI * 0.25 + llAng);
            double arr4tx = d2x - arrowLen * Math.Cos(Math.PI * 0.25 + llAng);
            double arr4ty = d2y - arrowLen * Math.Sin(Math.PI * 0.25 + llAng);

            double tx = (d1x + d2x) * 0.5;
            double ty = (d1y + d2y) * 0.5;
            double cosA = Math.Cos(llAng), sinA = Math.Sin(llAng);
            // The two cap points sit gap units each side of the text centre along the line, and
            // the dimension line is drawn only from each end to its cap.
            double cap1x = tx - gap * cosA, cap1y = ty - gap * sinA;
            double cap2x = tx + gap * cosA, cap2y = ty + gap * sinA;
            double readableDeg = ReadableAngleDeg(llAng);

            var lines = new[] {
                new Seg(d1x, d1y, cap1x, cap1y),
                new Seg(cap2x, cap2y, d2x, d2y),
                new Seg(x1, y1, extStartX, extStartY),
                new Seg(x2, y2, extEndX, extEndY),
                new Seg(arr1tx, arr1ty, arr2tx, arr2ty),
                new Seg(arr3tx, arr3ty, arr4tx, arr4ty)
            };

            return new Result
            {
                Lines = lines,
                TextX = tx, TextY = ty, TextAngleDeg = readableDeg,
                Val = len, Position = dimPos, Label = label
            };
        }

        /// <summary>
        /// يحسب زاوية النص من اتجاه الخط ليبقى النص مقروءاً بدل الرأس لأسفل.
        /// </summary>
        private static double ReadableAngleDeg(double llRad)
        {
            // Atan2 gives (-180, 180], which is folded into (-90, 90]. For example, 135° becomes
            // -45°, 180° becomes 0°, -135° becomes 45°, and -90° becomes 90°.
            double deg = llRad * 180.0 / Math.PI;
            if (deg > 90) deg -= 180;
            if (deg <= -90) deg += 180;
            return deg;
        }

        /// <summary>يعيد بناء Lines/TextX/TextY من خصائص SheetGraphic (تحديد تفاعلي).</summary>
        public static Result FromGraphic(SheetGraphic g)
        {
            // Fewer than two points returns default(Result), whose Lines is null and whose numbers
            // are zero.
            if (g == null || g.X == null || g.Y == null || g.X.Length < 2 || g.Y.Length < 2)
                return default(Result);
            double textH = g.TextHeight > 0.4 ? g.TextHeight : 2.5;
            // الطول الفعلي مخزَّن في Text.
            double hintLen = -1;
            // Tries the current culture first, because the label is written with the current
            // culture's ToString. Invariant culture is the fallback. If both fail, the hint stays
            // -1 and the length is recomputed from the points.
            if (!string.IsNullOrEmpty(g.Text))
            {
                double v;
                if (double.TryParse(g.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out v) ||
                    double.TryParse(g.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                    hintLen = v;
            }
            // For this graphic kind the Radius property carries the signed dimension offset, not a
            // circle radius.
            return BuildFromOffset(g.X[0], g.Y[0], g.X[1], g.Y[1], g.Radius, textH, hintLen);
        }
    }
}
