/*
 * Keeps per-part paper offsets on a beam-design viewport and maps beam model coordinates to sheet
 * paper with those offsets applied. TryBeamOrigin derives the paper origin from the viewport
 * position and the geometry's minimum corner. ModelToPaper and TryPaperBounds add the offset
 * stored for a given part and index on top of that origin. TryHitPart and TryHitPartOnSheet use
 * the padded paper boxes to find which part lies under a paper point, with the smallest box
 * winning.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>Axis-aligned paper bounds (mm, Y-up sheet model) for a shop-drawing part.</summary>
    public struct SheetBeamPartBounds
    {
        /// <summary>
        /// Together with Index, this field selects the offset entry that GetOffsetMm looks up.
        /// </summary>
        public SheetBeamPart Part;
        public int Index;
        public double MinX;
        public double MinY;
        public double MaxX;
        public double MaxY;

        /// <summary>
        /// A zero-size box, where min equals max, passes. A NaN coordinate fails because every
        /// comparison with NaN is false.
        /// </summary>
        public bool IsValid
        {
            get {
                return Part != SheetBeamPart.None &&
                       MinX <= MaxX && MinY <= MaxY &&
                       !double.IsInfinity(MinX) && !double.IsInfinity(MinY);
            }
        }
    }

    /// <summary>Per-part offsets on a Beam Design viewport (same mm as AutoCAD beam paper origin).</summary>
    public static class SheetBeamPartLayout
    {
        /// <summary>
        /// Returns the first entry matching both part and index, or (0, 0) when the viewport, list
        /// or part is absent.
        /// </summary>
        public static void GetOffsetMm(SheetViewport vp, SheetBeamPart part, int index, out double dx, out double dy)
        {
            dx = dy = 0.0;
            if (vp == null || part == SheetBeamPart.None || vp.BeamPartOffsets == null) return;
            for (int i = 0; i < vp.BeamPartOffsets.Count; i++) {
                SheetBeamPartOffset o = vp.BeamPartOffsets[i];
                if (o.Part == part && o.Index == index) {
                    dx = o.DxMm;
                    dy = o.DyMm;
                    return;
                }
            }
        }

        /// <summary>
        /// An offset whose components are both below 1e-6 in magnitude counts as zero and removes
        /// any existing entry. The list therefore holds only non-zero offsets, one per part and
        /// index.
        /// </summary>
        public static void SetOffsetMm(SheetViewport vp, SheetBeamPart part, int index, double dx, double dy)
        {
            if (vp == null || part == SheetBeamPart.None) return;
            if (vp.BeamPartOffsets == null)
                vp.BeamPartOffsets = new List<SheetBeamPartOffset>();
            for (int i = 0; i < vp.BeamPartOffsets.Count; i++) {
                SheetBeamPartOffset o = vp.BeamPartOffsets[i];
                if (o.Part != part || o.Index != index) continue;
                if (Math.Abs(dx) < 1e-6 && Math.Abs(dy) < 1e-6) {
                    vp.BeamPartOffsets.RemoveAt(i);
                    return;
                }
                o.DxMm = dx;
                o.DyMm = dy;
                // The modified local is written back into the list slot so the stored entry
                // carries the new values.
                vp.BeamPartOffsets[i] = o;
                return;
            }
            // With no matching entry, a zero offset adds nothing.
            if (Math.Abs(dx) < 1e-6 && Math.Abs(dy) < 1e-6) return;
            vp.BeamPartOffsets.Add(new SheetBeamPartOffset {
                Part = part,
                Index = index,
                DxMm = dx,
                DyMm = dy
            });
        }

        public static void ClearOffsets(SheetViewport vp)
        {
            if (vp == null || vp.BeamPartOffsets == null) return;
            vp.BeamPartOffsets.Clear();
        }

        /// <summary>Paper origin for beam mm model before part offsets are applied.</summary>
        public static bool TryBeamOrigin(SheetViewport vp, SheetViewGeom geom, out double beamOx, out double beamOy, out double s)
        {
            beamOx = beamOy = 0.0;
            s = SheetViewMap.Scale(vp);
            if (vp == null || geom == null || !geom.HasBounds || s < 1e-12) return false;
            // The model's minimum corner lands 4 mm inside the viewport's paper corner. For
            // example, with PaperX 20, MinX 2 and s 10, beamOx is 20 + 4 − 20 = 4, so model x 2
            // maps to paper 24.
            beamOx = vp.PaperX + 4.0 - geom.MinX * s;
            beamOy = vp.PaperY + 4.0 - geom.MinY * s;
            return true;
        }

        public static void ModelToPaper(SheetViewport vp, SheetViewGeom geom,
            SheetBeamPart part, int index, double mx, double my,
            out double px, out double py)
        {
            px = py = 0.0;
            double s;
            double ox, oy;
            // Without a usable origin the generic viewport mapping is used and no part offset is
            // applied.
            if (!TryBeamOrigin(vp, geom, out ox, out oy, out s)) {
                SheetViewMap.TryModelToPaper(vp, geom, mx, my, out px, out py);
                return;
            }
            double dx, dy;
            GetOffsetMm(vp, part, index, out dx, out dy);
            // For example, with ox 4, mx 3, s 10 and a part offset dx of 5, px is 4 + 30 + 5 = 39.
            px = ox + mx * s + dx;
            py = oy + my * s + dy;
        }

        /// <summary>
        /// The box is the part's model bounds mapped like ModelToPaper, including the part offset,
        /// and then widened by 2 mm on every side.
        /// </summary>
        public static bool TryPaperBounds(SheetViewport vp, SheetViewGeom geom, SheetBeamPartBounds b,
            out double left, out double bottom, out double right, out double top)
        {
            left = bottom = right = top = 0.0;
            if (vp == null || geom == null || !b.IsValid) return false;
            double ox, oy, s;
            if (!TryBeamOrigin(vp, geom, out ox, out oy, out s)) return false;
            double dx, dy;
            GetOffsetMm(vp, b.Part, b.Index, out dx, out dy);
            left = ox + b.MinX * s + dx;
            bottom = oy + b.MinY * s + dy;
            right = ox + b.MaxX * s + dx;
            top = oy + b.MaxY * s + dy;
            // The padding makes a 10 mm wide part 14 mm wide for hit testing.
            const double pad = 2.0;
            left -= pad;
            bottom -= pad;
            right += pad;
            top += pad;
            return true;
        }

        /// <summary>Smallest part bounds containing paper (mm) in this viewport.</summary>
        public static bool TryHitPart(SheetViewport vp, SheetViewGeom geom, double paperX, double paperY,
            out SheetBeamPart part, out int index)
        {
            part = SheetBeamPart.None;
            index = 0;
            if (vp == null || geom == null || geom.PartBounds == null) return false;

            // The smallest padded area wins, so a table inside a larger elevation box is picked
            // over the elevation. On equal area the earlier bounds entry is kept.
            double bestArea = double.PositiveInfinity;
            bool found = false;
            for (int i = 0; i < geom.PartBounds.Count; i++) {
                SheetBeamPartBounds b = geom.PartBounds[i];
                if (!b.IsValid) continue;
                double l, bo, r, t;
                if (!TryPaperBounds(vp, geom, b, out l, out bo, out r, out t)) continue;
                if (paperX < l || paperX > r || paperY < bo || paperY > t) continue;
                // The area is floored at 1e-6 so a degenerate box still has a positive area.
                double area = Math.Max(1e-6, (r - l) * (t - bo));
                if (!found || area < bestArea) {
                    bestArea = area;
                    part = b.Part;
                    index = b.Index;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// The preferred viewport is tried first when it is a beam-design viewport. The others are
        /// then tried from the last list index down to the first. On failure, viewportIndex is −1
        /// and part is None.
        /// </summary>
        public static bool TryHitPartOnSheet(DrawingSheet sheet, double paperX, double paperY,
            int preferredViewportIndex, out int viewportIndex,
            out SheetBeamPart part, out int index)
        {
            viewportIndex = -1;
            part = SheetBeamPart.None;
            index = 0;
            if (sheet == null || sheet.Viewports == null) return false;

            if (preferredViewportIndex >= 0 && preferredViewportIndex < sheet.Viewports.Count) {
                var pref = sheet.Viewports[preferredViewportIndex];
                if (pref != null && pref.Kind == SheetViewportKind.BeamDesign) {
                    // Geometry comes from the shared cache, so a hit test can trigger collection
                    // on a cache miss.
                    var gPref = SheetViewGeomCache.GetOrCollect(pref);
                    if (TryHitPart(pref, gPref, paperX, paperY, out part, out index)) {
                        viewportIndex = preferredViewportIndex;
                        return true;
                    }
                }
            }

            // Walking backwards tests viewports later in the list before earlier ones.
            for (int i = sheet.Viewports.Count - 1; i >= 0; i--) {
                if (i == preferredViewportIndex) continue;
                var vp = sheet.Viewports[i];
                if (vp == null || vp.Kind != SheetViewportKind.BeamDesign) continue;
                var g = SheetViewGeomCache.GetOrCollect(vp);
                if (!TryHitPart(vp, g, paperX, paperY, out part, out index)) continue;
                viewportIndex = i;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null source yields an empty list, never null; the entries are added one by one into a
        /// new list.
        /// </summary>
        public static List<SheetBeamPartOffset> CloneOffsets(List<SheetBeamPartOffset> src)
        {
            var o = new List<SheetBeamPartOffset>();
            if (src == null) return o;
            for (int i = 0; i < src.Count; i++) o.Add(src[i]);
            return o;
        }
    }
}
