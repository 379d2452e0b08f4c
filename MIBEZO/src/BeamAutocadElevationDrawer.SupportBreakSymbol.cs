/*
 * Draws a zigzag break mark under a support as one open polyline, and finds the annotation height
 * from the tallest span. Symbol sizes are clamped fractions of the support half-width, so narrow
 * and wide supports both get a readable shape.
 */
using System;
using System.Drawing.Drawing2D;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    public static partial class BeamAutocadElevationDrawer
    {
        /// <summary>Draws an open break-symbol polyline under a support between <paramref name="xLeft"/> and <paramref name="xRight"/>.</summary>
        private static void DrawSupportBreakSymbol(dynamic modelSpace, string layer, double xLeft, double xRight, double yBottom)
        {
            if (modelSpace == null)
                return;

            double sw = xRight - xLeft;
            if (sw < 1e-6)
                return;

            double mid = 0.5 * (xLeft + xRight);
            double halfS = 0.5 * sw;
            // Each size is a clamped fraction of halfS; xLeft=0, xRight=1 gives halfS=0.5,
            // wING=0.275, neckInset=0.225, vDrop=0.45.
            double wING = Math.Max(0.12, Math.Min(halfS * 0.55, 0.45));
            double neckInset = Math.Max(0.08, Math.Min(halfS * 0.45, 0.35));
            // On narrow supports the 0.08 floor can exceed halfS; the plain fraction then keeps
            // the inner points inside the support.
            if (neckInset > halfS - 1e-6)
                neckInset = halfS * 0.45;
            double vDrop = Math.Max(0.14, Math.Min(halfS * 0.9, 0.6));
            double apex = mid;
            double ww = wING;

            double xO_l = xLeft - ww;
            double xI_l = apex - neckInset;
            double xI_r = apex + neckInset;
            double xO_r = xRight + ww;

            double yBase = yBottom;
            double yP = yBase + vDrop;
            double yN = yBase - vDrop;

            // Flat tails extend ww past each edge, with a vertical spike at the midpoint reaching
            // vDrop above and below the base.
            double[] pts = new double[]
            {
                xO_l, yBase,
                xI_l, yBase,
                apex, yP,
                apex, yN,
                xI_r, yBase,
                xO_r, yBase
            };

            BeamAutocadExporter.AddLwPolyline(modelSpace, pts, false, layer, AcColor.acWhite);
        }

        /// <summary>Highest span height plus a fixed margin; used as the vertical position of shear annotations.</summary>
        public static double ShearAnnotationYFromSoffit(BeamDesignerForm form)
        {
            double maxRoof = 0.0;
            if (form == null || form.SpanHeight == null)
                return 0.32;

            int spans = form.Spans;
            // Caps the loop at the array's last index; heights are read from index 1, and negative
            // heights leave maxRoof at 0.
            if (form.SpanHeight.Length - 1 < spans)
                spans = form.SpanHeight.Length - 1;
            for (int i = 1; i <= spans; i++)
            {
                if (form.SpanHeight[i] > maxRoof)
                    maxRoof = form.SpanHeight[i];
            }

            return maxRoof + 0.32;
        }

    }
}
