/*
 * Draws a whole drawing sheet onto an ISheetCanvas. It draws the paper and inner borders, then a
 * title strip of label/value rows taken from the sheet and the shared project info, then every
 * viewport, and passes the sheet annotations to SheetGraphics last. Viewport geometry is scaled
 * from model units to paper millimetres by the viewport's scale denominator. It is either centred
 * on the geometry bounds or, for beam and column design views, anchored at the viewport corner
 * with per-part offsets. Polygons are clipped edge by edge with Sutherland–Hodgman, segments with
 * Cohen–Sutherland outcodes, and circles and text are culled by their anchor bounds.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>Draws a sheet directly through any ISheetCanvas (GDI or AutoCAD layout).</summary>
    public static class TitleBlockDrawer
    {
        /// <summary>
        /// Colour indexes handed unchanged to the canvas; ColorBorder also draws viewport frames
        /// and captions, while ColorGrid is used only for the small row labels.
        /// </summary>
        public const int ColorBorder = 7;
        public const int ColorGrid = 8;
        public const int ColorText = 7;

        /// <summary>
        /// Convenience overload that passes -1, meaning no annotation is selected.
        /// </summary>
        public static void DrawSheet(ISheetCanvas c, DrawingSheet sheet)
        {
            DrawSheet(c, sheet, -1);
        }

        /// <summary>
        /// Draws the drawing sheet. <paramref name="selectedGraphic"/> is passed on to the
        /// sheet annotations (pass -1 when nothing is selected).
        /// </summary>
        public static void DrawSheet(ISheetCanvas c, DrawingSheet sheet, int selectedGraphic)
        {
            // A null canvas or sheet draws nothing and throws nothing.
            if (c == null || sheet == null) return;
            double pw, ph;
            sheet.GetPaperSizeMm(out pw, out ph);

            // The outer rectangle sits on the paper edge and the inner one is inset by the 8 mm
            // margin m. DrawTitleStrip repeats the same 8 mm as literals, so changing m alone
            // would detach the strip from the inner border.
            c.Rect(0, 0, pw, ph, ColorBorder, "SHEET-BORDER");
            double m = 8.0;
            c.Rect(m, m, pw - 2.0 * m, ph - 2.0 * m, ColorBorder, "SHEET-BORDER");

            // Order matters: borders, then title strip, then viewport contents, with annotations
            // issued last after everything else.
            DrawTitleStrip(c, sheet, pw, ph);
            DrawViewports(c, sheet);

            SheetGraphics.Draw(c, sheet, selectedGraphic, false);
        }

        private static void DrawTitleStrip(ISheetCanvas c, DrawingSheet sheet, double pw, double ph)
        {
            // A strip width of 20 mm or less, including an unset zero, falls back to 80 mm. The
            // strip's far edge lies on the inner border; for example, pw = 420 with an 80 mm strip
            // gives x0 = 420 - 8 - 80 = 332. The height ph - 16 spans the inner border.
            double strip = sheet.TitleStripMm > 20 ? sheet.TitleStripMm : 80.0;
            double x0 = pw - 8.0 - strip;
            double y0 = 8.0;
            double h = ph - 16.0;

            c.Rect(x0, y0, strip, h, ColorBorder, "TITLEBLOCK");

            ProjectInformation info = DrawingSheetStore.Info;
            // Per-sheet values win over project values. The date falls back to today's date as
            // yyyy-MM-dd, and the scale falls back to CombinedScale.
            string date = FirstNonEmpty(sheet.DateOverride, info.DateText, DateTime.Now.ToString("yyyy-MM-dd"));
            string drawn = FirstNonEmpty(sheet.DrawnBy, info.DrawnBy);
            string scale = FirstNonEmpty(sheet.ScaleOverride, CombinedScale(sheet));

            // Each Row advances y by its own height, so the rows stack from y0 in the order
            // listed. The rows below total 178 mm.
            double y = y0;

            Row(c, x0, ref y, strip, 22, UiLang.T("SHEET", "لوحة", "ЛИСТ"), sheet.Number, 7.5, true);
            Row(c, x0, ref y, strip, 18, UiLang.T("SHEET NAME", "اسم اللوحة", "ИМЯ ЛИСТА"), sheet.Name, 3.2, true);
            Row(c, x0, ref y, strip, 16, UiLang.T("PROJECT", "المشروع", "ПРОЕКТ"), info.ProjectName, 3.0);
            Row(c, x0, ref y, strip, 12, UiLang.T("PROJECT NO.", "رقم المشروع", "№ ПРОЕКТА"), info.ProjectNumber, 2.6);
            Row(c, x0, ref y, strip, 14, UiLang.T("CLIENT", "العميل", "ЗАКАЗЧИК"), info.ClientName, 2.6);
            Row(c, x0, ref y, strip, 16, UiLang.T("ADDRESS", "العنوان", "АДРЕС"), info.Address, 2.4);
            Row(c, x0, ref y, strip, 14, UiLang.T("COMPANY", "الشركة", "КОМПАНИЯ"), info.CompanyName, 2.6);
            Row(c, x0, ref y, strip, 12, UiLang.T("DRAWN", "رسم", "ЧЕРТИЛ"), drawn, 2.6);
            Row(c, x0, ref y, strip, 12, UiLang.T("CHECKED", "تدقيق", "ПРОВЕРИЛ"), info.CheckedBy, 2.6);
            Row(c, x0, ref y, strip, 12, UiLang.T("APPROVED", "اعتماد", "УТВЕРДИЛ"), info.ApprovedBy, 2.6);
            Row(c, x0, ref y, strip, 10, UiLang.T("DATE", "التاريخ", "ДАТА"), date, 2.6);
            Row(c, x0, ref y, strip, 10, UiLang.T("SCALE", "المقياس", "МАСШТАБ"), scale, 2.6);
            Row(c, x0, ref y, strip, 10, UiLang.T("REV", "مراجعة", "РЕВ"), info.Revision, 2.6);

            // The notes box takes whatever height the rows leave, minus 0.4 mm, but never less
            // than 18 mm. For ph = 297, h = 281, so notes = 281 - 178 - 0.4 = 102.6. On short
            // paper the 18 mm floor makes the box run past the strip's end.
            double notesMin = Math.Max(18, h - (y - y0) - 0.4);
            double notesHh = notesMin;
            c.Rect(x0, y, strip, notesHh, ColorBorder, "TITLEBLOCK");
            // Sheet notes override project notes and are drawn non-bold at 2.3 mm.
            LabelValue(c, x0, y, strip, notesHh, UiLang.T("NOTES", "ملاحظات", "ПРИМЕЧАНИЯ"),
                FirstNonEmpty(sheet.Notes, info.Notes), 2.3, false);
        }

        private static void DrawViewports(ISheetCanvas c, DrawingSheet sheet)
        {
            // Hairline mode exists only on GdiSheetCanvas; on any other canvas ThinLines has no
            // effect.
            GdiSheetCanvas gdi = c as GdiSheetCanvas;
            for (int i = 0; i < sheet.Viewports.Count; i++)
            {
                SheetViewport vp = sheet.Viewports[i];
                if (vp == null) continue;
                bool thin = vp.ThinLines && gdi != null;
                if (thin) gdi.HairlineMode = true;
                // The finally block resets HairlineMode even if drawing throws, so the next
                // viewport and the annotations are not left in hairline mode.
                try
                {
                    // The crop frame is optional here because DrawGeomInViewport never draws one.
                    if (vp.ShowCrop)
                        c.Rect(vp.PaperX, vp.PaperY, vp.PaperWidth, vp.PaperHeight, ColorBorder, "VIEWPORT");

                    // A 3D viewport is first captured from the 3D renderer; the vector
                    // geometry below is the fallback when capture is unavailable.
                    bool captured = vp.Kind == SheetViewportKind.View3D && SheetGlCapture.TryDraw(c, vp);

                    // Non-3D viewports, and 3D ones whose capture returned false, draw the cached
                    // vector geometry.
                    if (!captured)
                    {
                        SheetViewGeom geom = SheetViewGeomCache.GetOrCollect(vp);
                        DrawGeomInViewport(c, vp, geom);
                    }

                    // The caption is the title, then three spaces, then the scale label, or the
                    // scale alone when the title is empty. It sits under a rule up to 70 mm long,
                    // 1.2 mm off the viewport's PaperY edge, with 3 mm text offset 2.2 mm plus its
                    // height from that edge.
                    if (vp.ShowTitle || vp.ShowScale)
                    {
                        string title = SheetViewGeometry.DefaultTitle(vp);
                        string sc = vp.ShowScale ? vp.ScaleLabel : "";
                        string cap = title;
                        if (!string.IsNullOrEmpty(sc))
                            cap = string.IsNullOrEmpty(cap) ? sc : title + "   " + sc;
                        double th = 3.0;
                        c.Line(vp.PaperX, vp.PaperY - 1.2, vp.PaperX + Math.Min(vp.PaperWidth, 70), vp.PaperY - 1.2, ColorBorder, "VIEWPORT");
                        c.Text(cap, vp.PaperX, vp.PaperY - 2.2 - th, th, ColorBorder, "VIEWPORT", false);
                    }
                }
                finally
                {
                    if (thin) gdi.HairlineMode = false;
                }
            }
        }

        /// <summary>Вывод заранее посчитанной геометрии в окно вида (рамка обрезки не рисуется).</summary>
        public static void DrawGeomInViewport(ISheetCanvas c, SheetViewport vp, SheetViewGeom geom)
        {
            if (c == null || vp == null || geom == null || geom.IsEmpty) return;
            // s converts model units to paper millimetres: at 1:100 it is 1000 / 100 = 10, so one
            // model unit becomes 10 mm. A denominator of 0.1 or less falls back to 100.
            double s = 1000.0 / (vp.ScaleDenominator > 0.1 ? vp.ScaleDenominator : 100.0);
            // Part layout is used only for beam and column design views whose geometry reports
            // bounds; otherwise they use the centring path.
            bool useBeamParts = (vp.Kind == SheetViewportKind.BeamDesign || vp.Kind == SheetViewportKind.ColumnDesign) && geom.HasBounds;

            // By default the geometry centre (fcx, fcy) maps to the viewport centre (ox, oy).
            // Without bounds, fcx and fcy stay 0, so the model origin lands at the viewport
            // centre.
            double fcx = 0, fcy = 0;
            double ox = vp.PaperX + vp.PaperWidth * 0.5;
            double oy = vp.PaperY + vp.PaperHeight * 0.5;
            double modelBaseX = 0, modelBaseY = 0;

            if (useBeamParts)
            {
                // The geometry's minimum corner lands 4 mm inside the viewport's PaperX/PaperY
                // corner. For example, with MinX = -2, s = 20 and PaperX = 30, modelBaseX = 30 + 4
                // + 40 = 74, so x = -2 maps to 34.
                modelBaseX = vp.PaperX + 4.0 - geom.MinX * s;
                modelBaseY = vp.PaperY + 4.0 - geom.MinY * s;
            }
            else if (geom.HasBounds)
            {
                fcx = 0.5 * (geom.MinX + geom.MaxX);
                fcy = 0.5 * (geom.MinY + geom.MaxY);
            }

            // Clip bounds: the viewport rectangle shrunk by 0.4 mm; beam and column
            // design views are not clipped.
            double safeL, safeR, safeB, safeT;
            // The ±1e9 bounds let beam and column views run the same clip and cull code without
            // ever cutting anything.
            if (vp.Kind == SheetViewportKind.BeamDesign || vp.Kind == SheetViewportKind.ColumnDesign)
            {
                safeL = safeB = -1e9;
                safeR = safeT = 1e9;
            }
            else
            {
                safeL = vp.PaperX + 0.4;
                safeB = vp.PaperY + 0.4;
                safeR = vp.PaperX + vp.PaperWidth - 0.4;
                safeT = vp.PaperY + vp.PaperHeight - 0.4;
            }

            int n = geom.Polys.Count;
            int[] polyOrder = null;
            // 3D views are drawn in painter's order: indices are sorted by descending Depth, so
            // larger depths are drawn first. Null entries count as depth 0. All other views keep
            // list order.
            if (vp.Kind == SheetViewportKind.View3D && n > 1)
            {
                polyOrder = new int[n];
                for (int i = 0; i < n; i++) polyOrder[i] = i;
                Array.Sort(polyOrder, (a, b) =>
                {
                    double da = geom.Polys[a] != null ? geom.Polys[a].Depth : 0.0;
                    double db = geom.Polys[b] != null ? geom.Polys[b].Depth : 0.0;
                    return db.CompareTo(da);
                });
            }

            for (int pi = 0; pi < n; pi++)
            {
                int drawIdx = polyOrder != null ? polyOrder[pi] : pi;
                SheetPoly p = geom.Polys[drawIdx];
                // Polygons with null arrays are skipped, and the shorter of X and Y sets the
                // vertex count. Fills need at least three vertices and strokes at least two.
                if (p == null || p.X == null || p.Y == null) continue;
                int np = Math.Min(p.X.Length, p.Y.Length);
                if (p.Fill ? np < 3 : np < 2) continue;

                double offx = 0, offy = 0;
                // Part offsets are in paper millimetres and are added after scaling.
                if (useBeamParts) SheetBeamPartLayout.GetOffsetMm(vp, p.Part, p.PartIndex, out offx, out offy);

                double[] lx = new double[np];
                double[] ly = new double[np];
                for (int i = 0; i < np; i++)
                {
                    if (useBeamParts)
                    {
                        lx[i] = modelBaseX + p.X[i] * s + offx;
                        ly[i] = modelBaseY + p.Y[i] * s + offy;
                    }
                    else
                    {
                        lx[i] = ox + (p.X[i] - fcx) * s;
                        ly[i] = oy + (p.Y[i] - fcy) * s;
                    }
                }

                string layer = string.IsNullOrEmpty(p.Layer) ? "MODEL" : p.Layer;
                int color = Ink(vp, p.Color);

                // Fast path: an unfilled, stroked polyline lying wholly inside the bounds goes to
                // LwPoly with its Closed flag and bulges. Everything else is clipped and sent to
                // Poly, which receives neither.
                if (!p.Fill && p.Stroke)
                {
                    bool keepAll = true;
                    for (int i = 0; i < np; i++)
                    {
                        if (lx[i] < safeL || lx[i] > safeR || ly[i] < safeB || ly[i] > safeT)
                        {
                            keepAll = false;
                            break;
                        }
                    }
                    if (keepAll)
                    {
                        double[] ocoords = new double[np * 2];
                        for (int i = 0; i < np; i++)
                        {
                            ocoords[i * 2] = lx[i];
                            ocoords[i * 2 + 1] = ly[i];
                        }
                        c.LwPoly(ocoords, p.Closed, color, layer, p.Bulges);
                        continue;
                    }
                }

                double[] nx, ny;
                // ClipPoly treats the vertices as a closed ring and fails when nothing, or fewer
                // than three vertices, survive; the polygon is then skipped.
                if (!ClipPoly(lx, ly, safeL, safeB, safeR, safeT, out nx, out ny)) continue;
                if (p.Fill && nx.Length < 3) continue;
                if (!p.Fill && nx.Length < 2) continue;

                // Transparent viewports pass alpha 70 and others pass 255; the value is passed
                // whether or not the shape is filled.
                c.Poly(nx, ny, color, layer, p.Fill, vp.TransparentFill ? 70 : 255, p.Stroke);
            }

            for (int ci = 0; ci < geom.Circles.Count; ci++)
            {
                SheetCircle cc = geom.Circles[ci];
                // Circles with a radius of 1e-12 or less are skipped.
                if (cc == null || cc.Radius <= 1e-12) continue;
                double coffx = 0, coffy = 0;
                if (useBeamParts) SheetBeamPartLayout.GetOffsetMm(vp, cc.Part, cc.PartIndex, out coffx, out coffy);

                double px, py, pr;
                if (useBeamParts)
                {
                    px = modelBaseX + cc.Cx * s + coffx;
                    py = modelBaseY + cc.Cy * s + coffy;
                    pr = cc.Radius * s;
                }
                else
                {
                    px = ox + (cc.Cx - fcx) * s;
                    py = oy + (cc.Cy - fcy) * s;
                    pr = cc.Radius * s;
                }

                // Only circles whose bounding box lies entirely outside are dropped; a circle that
                // crosses the bounds is drawn whole, not clipped.
                if (px + pr < safeL || px - pr > safeR || py + pr < safeB || py - pr > safeT) continue;

                string layer = string.IsNullOrEmpty(cc.Layer) ? "MODEL" : cc.Layer;
                int color = Ink(vp, cc.Color);

                if (cc.Fill)
                    c.FilledCircle(px, py, pr, color, layer);
                else
                    c.Circle(px, py, pr, color, layer);
            }

            // lox..loy2 keep the unclipped endpoints so the grid bubble can still find the
            // captioned end after ClipLine moves lx..ly2.
            for (int gi = 0; gi < geom.Segs.Count; gi++)
            {
                SheetSeg sg = geom.Segs[gi];
                double offx = 0, offy = 0;
                double lox1, loy1, lox2, loy2, lx1, ly1, lx2, ly2;
                if (useBeamParts)
                {
                    SheetBeamPartLayout.GetOffsetMm(vp, sg.Part, sg.PartIndex, out offx, out offy);
                    lox1 = modelBaseX + sg.X1 * s + offx;
                    loy1 = modelBaseY + sg.Y1 * s + offy;
                    lox2 = modelBaseX + sg.X2 * s + offx;
                    loy2 = modelBaseY + sg.Y2 * s + offy;
                    lx1 = lox1;
                    ly1 = loy1;
                    lx2 = lox2;
                    ly2 = loy2;
                }
                else
                {
                    lox1 = lx1 = ox + (sg.X1 - fcx) * s;
                    loy1 = ly1 = oy + (sg.Y1 - fcy) * s;
                    lox2 = lx2 = ox + (sg.X2 - fcx) * s;
                    loy2 = ly2 = oy + (sg.Y2 - fcy) * s;
                }

                if (!ClipLine(ref lx1, ref ly1, ref lx2, ref ly2, safeL, safeB, safeR, safeT)) continue;

                // Dashed lines keep their own colour, also in monochrome output.
                c.Line(lx1, ly1, lx2, ly2, sg.Dashed ? sg.Color : Ink(vp, sg.Color),
                    string.IsNullOrEmpty(sg.Layer) ? "MODEL" : sg.Layer, sg.Dashed);

                // Only segments with a non-blank caption get a bubble.
                if (!string.IsNullOrWhiteSpace(sg.Caption))
                    DrawGridBubble(c, vp, sg, lx1, ly1, lx2, ly2, lox1, loy1, lox2, loy2,
                        safeL, safeB, safeR, safeT);
            }

            for (int ti = 0; ti < geom.Texts.Count; ti++)
            {
                SheetText tx = geom.Texts[ti];
                if (tx == null || string.IsNullOrEmpty(tx.Text)) continue;

                double tppx, tppy;
                if (useBeamParts)
                {
                    double offx, offy;
                    SheetBeamPartLayout.GetOffsetMm(vp, tx.Part, tx.PartIndex, out offx, out offy);
                    tppx = modelBaseX + tx.X * s + offx;
                    tppy = modelBaseY + tx.Y * s + offy;
                }
                else
                {
                    tppx = ox + (tx.X - fcx) * s;
                    tppy = oy + (tx.Y - fcy) * s;
                }

                // Text anchors may sit up to 2 mm outside the bounds; the glyphs themselves are
                // not clipped.
                if (tppx < safeL - 2 || tppx > safeR + 2 || tppy < safeB - 2 || tppy > safeT + 2) continue;

                // The scaled height is clamped to 0.25–40 mm; for example, a height of 0.25 at s =
                // 10 gives 2.5 mm.
                double th = tx.Height * s;
                if (th < 0.25) th = 0.25;
                if (th > 40.0) th = 40.0;
                int col = Ink(vp, tx.Color);
                // Text defaults to layer GRAPHICS, whereas polygons, circles and segments default
                // to MODEL.
                string lay = string.IsNullOrEmpty(tx.Layer) ? "GRAPHICS" : tx.Layer;

                // Middle takes priority over Center when both are set.
                if (tx.Middle)
                    c.TextMidRotated(tx.Text, tppx, tppy, th, tx.AngleDeg, col, lay);
                else if (tx.Center)
                    c.TextCenterRotated(tx.Text, tppx, tppy, th, tx.AngleDeg, col, lay);
                else
                    c.TextRotated(tx.Text, tppx, tppy, th, tx.AngleDeg, col, lay);
            }
        }

        private static void DrawGridBubble(ISheetCanvas c, SheetViewport vp, SheetSeg seg,
            double x1, double y1, double x2, double y2, double ox1, double oy1, double ox2, double oy2,
            double clipL, double clipB, double clipR, double clipT)
        {
            // The caption end is chosen from the original endpoints by CaptionAtStart. Whichever
            // clipped endpoint lies nearer to it becomes e, and the other becomes f.
            double ax = seg.CaptionAtStart ? ox1 : ox2;
            double ay = seg.CaptionAtStart ? oy1 : oy2;
            double d1 = (x1 - ax) * (x1 - ax) + (y1 - ay) * (y1 - ay);
            double d2 = (x2 - ax) * (x2 - ax) + (y2 - ay) * (y2 - ay);
            double ex, ey, fx, fy;
            if (d1 <= d2) { ex = x1; ey = y1; fx = x2; fy = y2; }
            else { ex = x2; ey = y2; fx = x1; fy = y1; }
            // The bubble centre is pushed one radius (3.4 mm) beyond e along f→e, so the circle
            // touches the line end. A zero-length segment uses direction (0, 1). For example, e =
            // (50, 100) and f = (50, 20) give centre (50, 103.4).
            double ux = ex - fx;
            double uy = ey - fy;
            double un = Math.Sqrt(ux * ux + uy * uy);
            double b = 3.4;
            double bx = 0;
            double by = 1;
            if (un > 1e-6) { bx = ux / un; by = uy / un; }
            double px = ex + bx * b;
            double py = ey + by * b;
            // If the circle would cross the clip bounds, it is centred on the line end instead. If
            // it still does not fit, no bubble is drawn. In beam and column views the ±1e9 bounds
            // always fit.
            if (px - b < clipL || px + b > clipR || py - b < clipB || py + b > clipT)
            {
                px = ex;
                py = ey;
            }
            if (px - b < clipL || px + b > clipR || py - b < clipB || py + b > clipT) return;
            int col = Ink(vp, seg.Color);
            string lay = string.IsNullOrEmpty(seg.Layer) ? "GRIDS" : seg.Layer;
            c.Circle(px, py, b, col, lay);
            // The caption is trimmed and drawn centred at 2.6 mm.
            c.TextCenter(seg.Caption.Trim(), px, py, 2.6, col, lay);
        }

        /// <summary>
        /// Monochrome viewports force index 7 (the same as ColorBorder) whatever colour is passed
        /// in.
        /// </summary>
        private static int Ink(SheetViewport vp, int aci)
        {
            if (vp != null && vp.Monochrome) return 7;
            return aci;
        }

        /// <summary>
        /// Four passes clip in turn: keep x ≥ l, x ≤ r, y ≥ b, y ≤ t. Each pass rewrites the lists
        /// in place and stops early once they empty. The inputs are copied first, so the caller's
        /// arrays are not changed.
        /// </summary>
        private static bool ClipPoly(double[] xs, double[] ys, double l, double b, double r, double t,
            out double[] ox, out double[] oy)
        {
            ox = oy = null;
            List<double> px = new List<double>(xs), py = new List<double>(ys);
            if (!ClipEdge(px, py, l, true, true)) return false;
            if (!ClipEdge(px, py, r, true, false)) return false;
            if (!ClipEdge(px, py, b, false, true)) return false;
            if (!ClipEdge(px, py, t, false, false)) return false;
            ox = px.ToArray();
            oy = py.ToArray();
            return ox.Length >= 3;
        }

        /// <summary>Sutherland–Hodgman по одной границе; vertical=true — левая/правая полоска.</summary>
        private static bool ClipEdge(List<double> xs, List<double> ys, double edge, bool vertical, bool keepGreater)
        {
            // Each edge runs from vertex i to i+1, wrapping so the last vertex joins the first.
            // Inside→inside emits b; inside→outside emits the crossing point; outside→inside emits
            // the crossing point then b; outside→outside emits nothing. Points exactly on the edge
            // count as inside.
            int n = xs.Count;
            if (n == 0) return false;
            List<double> ox = new List<double>(n), oy = new List<double>(n);

            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                double ax = xs[i], ay = ys[i];
                double bx = xs[j], by = ys[j];

                bool aIn = vertical ? (keepGreater ? ax >= edge : ax <= edge) : (keepGreater ? ay >= edge : ay <= edge);
                bool bIn = vertical ? (keepGreater ? bx >= edge : bx <= edge) : (keepGreater ? by >= edge : by <= edge);

                if (aIn && bIn) { ox.Add(bx); oy.Add(by); }
                else if (aIn && !bIn)
                {
                    double ix, iy;
                    Intersect(ax, ay, bx, by, edge, vertical, out ix, out iy);
                    ox.Add(ix); oy.Add(iy);
                }
                else if (!aIn && bIn)
                {
                    double ix, iy;
                    Intersect(ax, ay, bx, by, edge, vertical, out ix, out iy);
                    ox.Add(ix); oy.Add(iy);
                    ox.Add(bx); oy.Add(by);
                }
            }

            // The input lists are replaced with the result; an empty result returns false so
            // ClipPoly can stop.
            xs.Clear(); ys.Clear();
            xs.AddRange(ox); ys.AddRange(oy);
            return xs.Count > 0;
        }

        /// <summary>
        /// Finds where a→b meets the axis-aligned edge using the parameter t. It is called only
        /// when a and b lie on opposite sides, so t falls within [0, 1]. A near-parallel edge (|d|
        /// &lt; 1e-12) uses t = 0, which keeps a's other coordinate.
        /// </summary>
        private static void Intersect(double x1, double y1, double x2, double y2, double edge, bool vertical, out double x, out double y)
        {
            double dx = x2 - x1, dy = y2 - y1;
            if (vertical)
            {
                double t = Math.Abs(dx) < 1e-12 ? 0 : (edge - x1) / dx;
                x = edge; y = y1 + t * dy;
            }
            else
            {
                double t = Math.Abs(dy) < 1e-12 ? 0 : (edge - y1) / dy;
                y = edge; x = x1 + t * dx;
            }
        }

        /// <summary>
        /// Cohen–Sutherland: both outcodes zero accepts the line, and a shared bit means both ends
        /// are outside on the same side, so it is rejected. Otherwise an outside endpoint moves
        /// onto one boundary (top, then bottom, right, left) and is reclassified. Zero deltas are
        /// replaced by 1e-12. After 16 rounds without settling, the line is rejected.
        /// </summary>
        private static bool ClipLine(ref double x1, ref double y1, ref double x2, ref double y2,
            double l, double b, double r, double t)
        {
            const int guard = 16;
            int c1 = Out(x1, y1, l, b, r, t);
            int c2 = Out(x2, y2, l, b, r, t);
            // Example with bounds 0..100 and the line (-50, 50)–(50, 50): c1 = 1 and c2 = 0, so p1
            // moves to (0, 50), c1 becomes 0, and the line is accepted.
            for (int iter = 0; iter < guard; iter++)
            {
                if ((c1 | c2) == 0) return true;
                if ((c1 & c2) != 0) return false;
                int outc = c1 != 0 ? c1 : c2;
                double x = 0, y = 0;
                double dx = x2 - x1, dy = y2 - y1;
                if ((outc & 8) != 0) { x = x1 + dx * (t - y1) / (dy == 0 ? 1e-12 : dy); y = t; }
                else if ((outc & 4) != 0) { x = x1 + dx * (b - y1) / (dy == 0 ? 1e-12 : dy); y = b; }
                else if ((outc & 2) != 0) { y = y1 + dy * (r - x1) / (dx == 0 ? 1e-12 : dx); x = r; }
                else if ((outc & 1) != 0) { y = y1 + dy * (l - x1) / (dx == 0 ? 1e-12 : dx); x = l; }
                if (outc == c1) { x1 = x; y1 = y; c1 = Out(x1, y1, l, b, r, t); }
                else { x2 = x; y2 = y; c2 = Out(x2, y2, l, b, r, t); }
            }
            return false;
        }

        /// <summary>
        /// Bits are 1 left of l, 2 right of r, 4 below b and 8 above t. An x bit and a y bit can
        /// combine, so 5 means left and below.
        /// </summary>
        private static int Out(double x, double y, double l, double b, double r, double t)
        {
            int code = 0;
            if (x < l) code |= 1; else if (x > r) code |= 2;
            if (y < b) code |= 4; else if (y > t) code |= 8;
            return code;
        }

        /// <summary>
        /// Draws one cell frame with its label and value, then advances y by h so the next row
        /// starts flush against it.
        /// </summary>
        private static void Row(ISheetCanvas c, double x, ref double y, double w, double h, string label, string value,
            double textH, bool bold = false)
        {
            c.Rect(x, y, w, h, ColorBorder, "TITLEBLOCK");
            LabelValue(c, x, y, w, h, label, value, textH, bold);
            y += h;
        }

        private static void LabelValue(ISheetCanvas c, double x, double y, double w, double h, string label, string value,
            double textH, bool bold)
        {
            // The label is 2 mm high in ColorGrid near the cell's y + h side. The value is drawn
            // at y + 1.6 using the caller's height. Null texts become empty, and values longer
            // than 80 characters are cut to 80.
            double pad = 1.6;
            c.Text(label ?? "", x + pad, y + h - pad - 2.1, 2.0, ColorGrid, "TITLEBLOCK", false);
            string v = value ?? "";
            if (v.Length > 80) v = v.Substring(0, 80);
            c.Text(v, x + pad, y + pad, textH, ColorText, "TITLEBLOCK", bold);
        }

        /// <summary>
        /// Returns the shared ScaleLabel when every viewport has the same one (ordinal string
        /// equality), "As shown" text when any differ, and an em dash when there are no viewports.
        /// </summary>
        private static string CombinedScale(DrawingSheet sheet)
        {
            if (sheet.Viewports.Count == 0) return "—";
            string s = sheet.Viewports[0].ScaleLabel;
            for (int i = 1; i < sheet.Viewports.Count; i++)
                if (sheet.Viewports[i].ScaleLabel != s) return UiLang.T("As shown", "كما هو مبين", "Как указано");
            return s;
        }

        /// <summary>
        /// Returns the first argument that is not null or whitespace, trimmed; otherwise, including
        /// for a null array, it returns an empty string.
        /// </summary>
        private static string FirstNonEmpty(params string[] parts)
        {
            if (parts == null) return "";
            for (int i = 0; i < parts.Length; i++)
                if (!string.IsNullOrWhiteSpace(parts[i])) return parts[i].Trim();
            return "";
        }
    }
}
