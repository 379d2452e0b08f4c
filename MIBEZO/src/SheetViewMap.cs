/*
 * Converts points between sheet paper coordinates in millimetres and model coordinates inside a
 * viewport. Beam and column design viewports use the origin and scale from
 * SheetBeamPartLayout.TryBeamOrigin. Every other viewport places the centre of the geometry
 * bounds, or (0,0), at the viewport's paper centre and scales by Scale. Both directions use the
 * same formulas, so one undoes the other, and Y is not flipped between the two spaces.
 */
namespace MIBEZO
{
    /// <summary>
    /// تحويل نقاط بين مستوى ورقة الرسم (ملم) ومستوى النموذج داخل منفذ عرض.
    /// منافذ الجائز/العمود تستخدم أصل ومقياس <c>SheetBeamPartLayout</c>.
    /// </summary>
    public static class SheetViewMap
    {
        public static bool ContainsPaper(SheetViewport vp, double px, double py)
        {
            if (vp == null) return false;
            // The rectangle edges are inclusive, so a point exactly on the frame counts as inside.
            return px >= vp.PaperX && py >= vp.PaperY
                && px <= vp.PaperX + vp.PaperWidth
                && py <= vp.PaperY + vp.PaperHeight;
        }

        /// <summary>يحوّل نقطة ورقة إلى إحداثيات نموذج داخل المنفذ.</summary>
        public static bool TryPaperToModel(SheetViewport vp, SheetViewGeom geom,
            double px, double py, out double mx, out double my)
        {
            return TryPaperToModel(vp, geom, px, py, true, out mx, out my);
        }

        /// <summary>
        /// <paramref name="requireInside"/> = false يسمح بنقطة خارج إطار المنفذ.
        /// </summary>
        public static bool TryPaperToModel(SheetViewport vp, SheetViewGeom geom,
            double px, double py, bool requireInside, out double mx, out double my)
        {
            mx = my = 0;
            if (vp == null) return false;
            // With requireInside true, any point outside the frame fails and both outputs stay
            // zero.
            if (requireInside && !ContainsPaper(vp, px, py)) return false;
            double scale = Scale(vp);
            if (scale < 1e-12) return false;

            // Beam and column viewports skip the centring and Scale entirely and use only the
            // origin and scale from TryBeamOrigin.
            if (vp.Kind == SheetViewportKind.BeamDesign || vp.Kind == SheetViewportKind.ColumnDesign)
            {
                double ox, oy, bpS;
                if (!SheetBeamPartLayout.TryBeamOrigin(vp, geom, out ox, out oy, out bpS) || bpS < 1e-12)
                    return false;
                mx = (px - ox) / bpS;
                my = (py - oy) / bpS;
                return true;
            }

            double cx, cy, vcx, vcy;
            Center(vp, geom, out cx, out cy, out vcx, out vcy);
            // Example: PaperX 10 and width 100 give vcx 60. With scale 10 and bounds centre cx 5,
            // paper x 70 maps to 5 + 10/10 = 6. TryModelToPaper maps 6 back to 60 + 1·10 = 70.
            mx = cx + (px - vcx) / scale;
            my = cy + (py - vcy) / scale;
            return true;
        }

        /// <summary>يحوّل نقطة نموذج إلى ورقة (ملم) داخل المنفذ.</summary>
        public static bool TryModelToPaper(SheetViewport vp, SheetViewGeom geom,
            double mx, double my, out double px, out double py)
        {
            px = py = 0;
            if (vp == null) return false;

            // This direction has no containment test, so the paper point it returns may lie
            // outside the viewport frame.
            if (vp.Kind == SheetViewportKind.BeamDesign || vp.Kind == SheetViewportKind.ColumnDesign)
            {
                double ox, oy, bpS;
                if (!SheetBeamPartLayout.TryBeamOrigin(vp, geom, out ox, out oy, out bpS))
                    return false;
                px = ox + mx * bpS;
                py = oy + my * bpS;
                return true;
            }

            double scale = Scale(vp);
            double cx, cy, vcx, vcy;
            Center(vp, geom, out cx, out cy, out vcx, out vcy);
            px = vcx + (mx - cx) * scale;
            py = vcy + (my - cy) * scale;
            return true;
        }

        private static void Center(SheetViewport vp, SheetViewGeom geom,
            out double cx, out double cy, out double vcx, out double vcy)
        {
            // Without geometry bounds, the model origin (0,0) is placed at the viewport centre.
            if (geom != null && geom.HasBounds)
            {
                cx = 0.5 * (geom.MinX + geom.MaxX);
                cy = 0.5 * (geom.MinY + geom.MaxY);
            }
            else
            {
                cx = 0;
                cy = 0;
            }
            vcx = vp.PaperX + vp.PaperWidth * 0.5;
            vcy = vp.PaperY + vp.PaperHeight * 0.5;
        }

        /// <summary>مقياس الورقة: ملم لكل متر في النموذج.</summary>
        public static double Scale(SheetViewport vp)
        {
            // Gives millimetres of paper per model metre. A scale denominator of 50 gives 20. A
            // null viewport, or a denominator of 0.1 or less, uses 100 and gives 10.
            double denom = vp != null && vp.ScaleDenominator > 0.1
                ? vp.ScaleDenominator
                : 100.0;
            return 1000.0 / denom;
        }
    }
}
