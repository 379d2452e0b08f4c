using System;
using System.Drawing;

namespace MIBEZO
{
    /// <summary>
    /// Anchorage and lap lengths used when the beam designer lays out longitudinal bars. Lengths
    /// are in metres, bar diameters in mm and stresses in MPa; the development length comes from
    /// AmsLiveBeamServiceability.DevelopmentLengthMm.
    /// </summary>
    public static class BeamDetailingLengths
    {
        /// <summary>
        /// Effective depth: height less the larger of the two covers (never negative).
        /// </summary>
        public static double EffectiveDepthM(double heightM, double coverTopM, double coverBottomM)
        {
            return Math.Max(0.0, heightM - Math.Max(coverTopM, coverBottomM));
        }

        /// <summary>
        /// Straight tension development length of one bar; 420 MPa and 25 MPa are used when the
        /// material values are missing.
        /// </summary>
        public static double TensionLdM(double diameterMm, double fyMPa, double fcMPa)
        {
            if (diameterMm <= 0) return 0.0;
            double fy = fyMPa > 1.0 ? fyMPa : 420.0;
            double fc = fcMPa > 1.0 ? fcMPa : 25.0;
            return AmsLiveBeamServiceability.DevelopmentLengthMm(fy, fc, diameterMm) / 1000.0;
        }

        /// <summary>
        /// How far a support bar runs past the support face into the span: the clear span divided
        /// by <paramref name="irsaa"/> (for example 3 or 4), but not less than the development
        /// length.
        /// </summary>
        public static double SupportHalfIntoSpanM(double clearSpanM, double irsaa, double diameterMm, double fyMPa, double fcMPa)
        {
            double byRule = irsaa > 0 ? clearSpanM / irsaa : 0.0;
            return Math.Max(byRule, TensionLdM(diameterMm, fyMPa, fcMPa));
        }

        /// <summary>
        /// Lap or embedment length: <paramref name="tarakob"/> bar diameters, but not less than the
        /// development length.
        /// </summary>
        public static double LapOrEmbedM(double diameterMm, double tarakob, double fyMPa, double fcMPa)
        {
            double byRule = tarakob > 0 ? tarakob * diameterMm / 1000.0 : 0.0;
            return Math.Max(byRule, TensionLdM(diameterMm, fyMPa, fcMPa));
        }
    }

    /// <summary>
    /// Widths and outlines of beam sections by type code ("R", "T", "L", ...). Widths in metres.
    /// </summary>
    public static class BeamSectionOutlineHelper
    {
        /// <summary>True for the flanged section codes T and L.</summary>
        public static bool IsFlanged(string sec)
        {
            string s = (sec ?? "").Trim().ToUpperInvariant();
            return s == "T" || s == "L";
        }

        /// <summary>
        /// Flange width of a flanged section: the section's flange width when given, else the
        /// larger of the loaded and the current width. Other sections return the width.
        /// </summary>
        public static double FlangeWidthM(string sec, double width, double width0, double bf)
        {
            if (!IsFlanged(sec)) return width;
            if (bf > 1e-6) return bf;
            return Math.Max(width, width0);
        }

        /// <summary>
        /// Web width: the larger of the top and bottom web thicknesses, or the one given, or the
        /// fallback width when neither is.
        /// </summary>
        public static double WebWidthM(double tw, double twb, double fallbackWidth)
        {
            if (tw > 1e-6 && twb > 1e-6) return Math.Max(tw, twb);
            if (tw > 1e-6) return tw;
            if (twb > 1e-6) return twb;
            return fallbackWidth;
        }

        /// <summary>Overall width a section takes in a drawing.</summary>
        public static double LayoutWidthM(string sec, double width, double width0, double bf)
        {
            if (!IsFlanged(sec)) return width;
            return Math.Max(width, FlangeWidthM(sec, width, width0, bf));
        }

        /// <summary>
        /// L outline for CAD (y up) from its top-left corner: flange of width b and thickness tf
        /// along the top, web on the left narrowing from tw (top) to twb (bottom). Six vertices
        /// (12 values), the first repeated at the end.
        /// </summary>
        public static double[] BuildLOutlineCadXy(double x0, double yTop, double scale, double b, double h,
            double tf, double tw, double twb)
        {
            double webTop = tw > 1e-6 ? tw : WebWidthM(tw, twb, b);
            double webBot = twb > 1e-6 ? twb : webTop;
            return new double[]
            {
                x0, yTop,
                x0 + b * scale, yTop,
                x0 + b * scale, yTop - tf * scale,
                x0 + webTop * scale, yTop - tf * scale,
                x0 + webBot * scale, yTop - h * scale,
                x0, yTop - h * scale,
                x0, yTop
            };
        }

        /// <summary>
        /// The same L outline in screen units (y down), centred on <paramref name="centreX"/>;
        /// points 1..7 with 7 closing on 1. Mirrored flips it about <paramref name="axisX"/>.
        /// </summary>
        public static PointF[] BuildLOutlineScreen(float centreX, float top, double zoom, double b, double h,
            double tf, double tw, double twb, bool mirrored, float axisX)
        {
            double webTop = tw > 1e-6 ? tw : WebWidthM(tw, twb, b);
            double webBot = twb > 1e-6 ? twb : webTop;
            double left = centreX - b / 2.0 * zoom;
            double[] xs = { 0, left, left + b * zoom, left + b * zoom, left + webTop * zoom, left + webBot * zoom, left, left };
            double[] ys = { 0, top, top, top + tf * zoom, top + tf * zoom, top + h * zoom, top + h * zoom, top };
            PointF[] p = new PointF[8];
            for (int i = 1; i <= 7; i++)
            {
                double x = mirrored ? 2.0 * axisX - xs[i] : xs[i];
                p[i] = new PointF((float)x, (float)ys[i]);
            }
            return p;
        }
    }

    /// <summary>
    /// Transverse bars (single stirrups) placed in the flange overhang of T and L beams.
    /// </summary>
    public static class BeamFlangeDetailingHelper
    {
        /// <summary>InNum given to flange stirrups, apart from the web stirrup legs (1, 2, ...).</summary>
        public const int FlangeStirrupInNum = 101;

        public static bool IsFlangeStirrup(int inNum)
        {
            return inNum >= FlangeStirrupInNum;
        }

        /// <summary>
        /// Y range (across the beam, 0 on the web centre) of the flange stirrup inside the covers:
        /// the whole flange for a T, the overhang side of the web for an L (left when mirrored).
        /// False when the section has no usable flange.
        /// </summary>
        public static bool TryResolveSingleFlangeStirrupY(string sec, double web, double bf,
            double coverLeft, double coverRight, bool mirrored, out double yFrom, out double yTo)
        {
            yFrom = 0; yTo = 0;
            if (!BeamSectionOutlineHelper.IsFlanged(sec) || bf <= web) return false;
            double cl = coverLeft > 0 ? coverLeft : 0.025;
            double cr = coverRight > 0 ? coverRight : 0.025;
            if ((sec ?? "").Trim().ToUpperInvariant() == "T")
            {
                yFrom = -bf / 2.0 + cl;
                yTo = bf / 2.0 - cr;
            }
            else if (!mirrored)
            {
                yFrom = -web / 2.0 + cl;
                yTo = -web / 2.0 + bf - cr;
            }
            else
            {
                yFrom = web / 2.0 - bf + cl;
                yTo = web / 2.0 - cr;
            }
            return yTo - yFrom >= 0.04;
        }

        /// <summary>
        /// Largest spacing of flange transverse bars: three flange thicknesses, at most 0.45 m and
        /// at least 0.10 m.
        /// </summary>
        public static double MaxTransverseSpacingM(double tfM)
        {
            return Math.Max(0.10, Math.Min(3.0 * tfM, 0.45));
        }

        /// <summary>
        /// Smallest standard diameter, from the stirrup diameter up, whose area at
        /// <paramref name="spacingM"/> meets the shrinkage and temperature ratio
        /// 0.0018·420/fy (not below 0.0014) of the flange.
        /// </summary>
        public static int PickTransverseDiameterMm(double tfM, double spacingM, double fyMPa, int preferredMm)
        {
            double fy = fyMPa > 1.0 ? fyMPa : 420.0;
            double rho = Math.Max(0.0014, 0.0018 * 420.0 / fy);
            double asReq = rho * tfM * 1000.0 * 1000.0;            // mm² per metre of beam
            double s = spacingM > 1e-3 ? spacingM : MaxTransverseSpacingM(tfM);
            int[] sizes = { 8, 10, 12, 14, 16, 18, 20 };
            int start = Math.Max(8, preferredMm);
            foreach (int d in sizes)
            {
                if (d < start) continue;
                double area = Math.PI * d * d / 4.0;
                if (area / s >= asReq) return d;
            }
            return Math.Max(start, sizes[sizes.Length - 1]);
        }
    }
}
