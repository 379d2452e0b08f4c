/*
 * Collects 2D drawing primitives (segments, polylines, circles and texts) into public lists.
 * Coordinates that are NaN or infinite are dropped, and each stored primitive is tagged with the
 * part and index set by SetActivePart. Every point that counts toward the extent grows both the
 * overall box (MinX..MaxY) and, through Include and IncludePart, one box per (part, index) pair in
 * PartBounds. Callers set the active part before adding a group of primitives, and it stays in
 * effect for all later adds until changed again.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Geometria 2D di una vista di foglio: segmenti, polilinee, cerchi e testi,
    /// con i limiti complessivi e quelli per parte travi.
    /// </summary>
    public sealed class SheetViewGeom
    {
        /// <summary>
        /// The list references are readonly, but callers can still add to or clear their contents
        /// directly; doing so bypasses the bounds tracking.
        /// </summary>
        public readonly System.Collections.Generic.List<SheetSeg>     Segs    =
            new System.Collections.Generic.List<SheetSeg>();
        public readonly System.Collections.Generic.List<SheetPoly>    Polys   =
            new System.Collections.Generic.List<SheetPoly>();
        public readonly System.Collections.Generic.List<SheetCircle>  Circles =
            new System.Collections.Generic.List<SheetCircle>();
        public readonly System.Collections.Generic.List<SheetText>    Texts   =
            new System.Collections.Generic.List<SheetText>();
        public readonly System.Collections.Generic.List<SheetBeamPartBounds> PartBounds =
            new System.Collections.Generic.List<SheetBeamPartBounds>();

        /// <summary>
        /// Bounds start inverted (+infinity minimum, -infinity maximum) so that the first included
        /// point sets all four values at once.
        /// </summary>
        public double MinX = double.PositiveInfinity;
        public double MinY = double.PositiveInfinity;
        public double MaxX = double.NegativeInfinity;
        public double MaxY = double.NegativeInfinity;

        /// <summary>
        /// Stays false until at least one point has been included.
        /// </summary>
        public bool HasBounds => MinX <= MaxX && MinY <= MaxY && !double.IsInfinity(MinX);
        /// <summary>
        /// Counts primitives only, so a segment added with affectBounds false makes this false
        /// while HasBounds can still be false.
        /// </summary>
        public bool IsEmpty   => Segs.Count == 0 && Polys.Count == 0 &&
                                 Circles.Count == 0 && Texts.Count == 0;

        /// <summary>Parte travi attiva: ogni primitiva aggiunta viene taggata con essa.</summary>
        public SheetBeamPart ActivePart;
        public int           ActivePartIndex;

        public void SetActivePart(SheetBeamPart part, int index = 0)
        {
            ActivePart      = part;
            // A negative index is clamped, so SetActivePart(p, -3) stores index 0.
            ActivePartIndex = index < 0 ? 0 : index;
        }

        // ----- helper costruzione geometria -----

        public void Add(double x1, double y1, double x2, double y2,
                        int color, string layer)
            => Add(x1, y1, x2, y2, color, layer, true);

        /// <summary>
        /// The overload chain fills in defaults: bounds affected, no caption, caption not at the
        /// start, solid line.
        /// </summary>
        public void Add(double x1, double y1, double x2, double y2,
                        int color, string layer, bool affectBounds)
            => Add(x1, y1, x2, y2, color, layer, affectBounds, null, false);

        public void Add(double x1, double y1, double x2, double y2,
                        int color, string layer, bool affectBounds,
                        string caption, bool captionAtStart)
            => Add(x1, y1, x2, y2, color, layer, affectBounds,
                   caption, captionAtStart, false);

        public void Add(double x1, double y1, double x2, double y2,
                        int color, string layer, bool affectBounds,
                        string caption, bool captionAtStart, bool dashed)
        {
            // One bad endpoint drops the whole segment, and bounds are left unchanged.
            if (double.IsNaN(x1) || double.IsNaN(y1) ||
                double.IsNaN(x2) || double.IsNaN(y2)) return;
            if (double.IsInfinity(x1) || double.IsInfinity(y1) ||
                double.IsInfinity(x2) || double.IsInfinity(y2)) return;
            var s = new SheetSeg
            {
                X1 = x1, Y1 = y1, X2 = x2, Y2 = y2,
                Color = color, Layer = layer ?? "0",
                Caption = caption, CaptionAtStart = captionAtStart,
                Dashed = dashed,
                Part = ActivePart, PartIndex = ActivePartIndex
            };
            Segs.Add(s);
            // Segments added with affectBounds false are still stored, but they extend neither the
            // overall box nor the part box.
            if (!affectBounds) return;
            Include(x1, y1); Include(x2, y2);
        }

        /// <summary>
        /// Defaults: stroke on, depth 0, no bulges, closed.
        /// </summary>
        public void AddPoly(double[] xs, double[] ys, int color, string layer,
                            bool fill)
            => AddPoly(xs, ys, color, layer, fill, true);

        public void AddPoly(double[] xs, double[] ys, int color, string layer,
                            bool fill, bool stroke)
            => AddPoly(xs, ys, color, layer, fill, stroke, 0.0);

        public void AddPoly(double[] xs, double[] ys, int color, string layer,
                            bool fill, bool stroke, double depth)
            => AddPoly(xs, ys, color, layer, fill, stroke, depth, null, true);

        public void AddPoly(double[] xs, double[] ys, int color, string layer,
                            bool fill, bool stroke, double depth,
                            double[] bulges)
            => AddPoly(xs, ys, color, layer, fill, stroke, depth, bulges, true);

        public void AddPoly(double[] xs, double[] ys, int color, string layer,
                            bool fill, bool stroke, double depth,
                            double[] bulges, bool closed)
        {
            if (xs == null || ys == null) return;
            int n = System.Math.Min(xs.Length, ys.Length);
            // A filled polygon needs at least 3 points and a stroked one at least 2. The same rule
            // is checked again after invalid vertices are removed.
            if (fill ? n < 3 : n < 2) return;
            var px = new double[n]; var py = new double[n];
            int good = 0;
            for (int i = 0; i < n; i++)
            {
                // Invalid vertices are skipped one by one rather than rejecting the polygon. For
                // example, 4 points with one NaN keeps 3 points and still passes the fill check.
                if (double.IsNaN(xs[i]) || double.IsNaN(ys[i])) continue;
                if (double.IsInfinity(xs[i]) || double.IsInfinity(ys[i])) continue;
                px[good] = xs[i]; py[good] = ys[i];
                Include(xs[i], ys[i]);
                good++;
            }
            if (fill ? good < 3 : good < 2) return;
            if (good != n)
            {
                // Trims the arrays to the number of kept vertices, so X and Y always have equal
                // length.
                System.Array.Resize(ref px, good);
                System.Array.Resize(ref py, good);
            }
            double[] bulgesRes = null;
            // Bulges are kept only when there are at least as many as kept vertices; the first
            // good entries are copied and any extra ones are dropped.
            if (bulges != null && bulges.Length >= good)
            {
                bulgesRes = new double[good];
                System.Array.Copy(bulges, bulgesRes, good);
            }
            Polys.Add(new SheetPoly
            {
                X = px, Y = py, Bulges = bulgesRes, Color = color, Layer = layer ?? "0",
                Fill = fill, Stroke = stroke, Closed = closed, Depth = depth,
                Part = ActivePart, PartIndex = ActivePartIndex
            });
        }

        public void AddCircle(double cx, double cy, double radius, int color,
                              string layer, bool fill)
        {
            // Drops zero, negative and near-zero radii.
            if (radius <= 1e-12) return;
            if (double.IsNaN(cx) || double.IsNaN(cy) ||
                double.IsInfinity(cx) || double.IsInfinity(cy)) return;
            Circles.Add(new SheetCircle
            {
                Cx = cx, Cy = cy, Radius = radius,
                Color = color, Layer = layer ?? "0", Fill = fill,
                Part = ActivePart, PartIndex = ActivePartIndex
            });
            // Extends the bounds by the circle's enclosing square, from (cx-r, cy-r) to (cx+r,
            // cy+r).
            Include(cx - radius, cy - radius);
            Include(cx + radius, cy + radius);
        }

        public void AddText(double x, double y, string text, double height,
                            double angleDeg, int color, string layer)
            => AddText(x, y, text, height, angleDeg, color, layer, false);

        public void AddText(double x, double y, string text, double height,
                            double angleDeg, int color, string layer, bool center)
            => AddText(x, y, text, height, angleDeg, color, layer, center, false);

        public void AddText(double x, double y, string text, double height,
                            double angleDeg, int color, string layer, bool center,
                            bool middle)
        {
            // Null or empty strings produce no text and do not change the bounds.
            if (string.IsNullOrEmpty(text)) return;
            if (double.IsNaN(x) || double.IsNaN(y) ||
                double.IsInfinity(x) || double.IsInfinity(y)) return;
            // A zero, negative or tiny height falls back to 0.2.
            if (height < 1e-6) height = 0.2;
            Texts.Add(new SheetText
            {
                X = x, Y = y, Height = height, AngleDeg = angleDeg,
                Text = text, Color = color, Layer = layer ?? "GRAPHICS",
                Center = center, Middle = middle,
                Part = ActivePart, PartIndex = ActivePartIndex
            });
            // Only the anchor point is included, so the text's drawn extent can reach outside the
            // tracked bounds.
            Include(x, y);
        }

        /// <summary>
        /// This is the single entry point for bounds growth; it feeds both the overall box and the
        /// active part's box.
        /// </summary>
        private void Include(double x, double y)
        {
            if (x < MinX) MinX = x;
            if (y < MinY) MinY = y;
            if (x > MaxX) MaxX = x;
            if (y > MaxY) MaxY = y;
            IncludePart(x, y);
        }

        private void IncludePart(double x, double y)
        {
            // Primitives added while the part is None still grow the overall bounds but get no
            // PartBounds entry.
            if (ActivePart == SheetBeamPart.None) return;
            for (int i = 0; i < PartBounds.Count; i++)
            {
                // Entries are matched by both part and index, so the same part with different
                // indices keeps separate boxes. Updates go through b and are then stored back at
                // position i.
                var b = PartBounds[i];
                if (b.Part != ActivePart || b.Index != ActivePartIndex) continue;
                if (x < b.MinX) b.MinX = x;
                if (y < b.MinY) b.MinY = y;
                if (x > b.MaxX) b.MaxX = x;
                if (y > b.MaxY) b.MaxY = y;
                PartBounds[i] = b;
                return;
            }
            // The first point for a new (part, index) pair creates a zero-size box at that point,
            // which later points then widen.
            PartBounds.Add(new SheetBeamPartBounds
            {
                Part = ActivePart, Index = ActivePartIndex,
                MinX = x, MinY = y, MaxX = x, MaxY = y
            });
        }
    }
}
