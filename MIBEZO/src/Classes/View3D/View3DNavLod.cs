/*
 * Draws a simplified picture of the model into the 3D view's base bitmap, projecting each model
 * point through AmsDraw.Get3DCoordinateNav inside one projection batch. Draw clears the bitmap and
 * paints in a fixed order, so later layers cover earlier ones: selected floor, grid, shells, arch
 * shells, stair outlines, roof surfaces, and finally cable, link and frame lines on top. Each
 * surface pass fills one shared list of projected faces that carry a squared eye distance and a
 * style index. PaintFaces sorts that list far-to-near and fills and outlines each face with the
 * pass's colours, so depth order holds only within a pass, not between passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MIBEZO.Classes.View3D
{
    /// <summary>
    /// Lightweight renderer used during interactive view transforms (pan, zoom, rotate).
    ///
    /// Paints the selected floor, the floor grid, shells (floor/wall/footing), arch shells,
    /// stair outlines, storey surface roofs and frame lines as flat-shaded, depth-sorted
    /// polygons and lines instead of the full model draw.
    /// </summary>
    public static class View3DNavLod
    {
        /// <summary>
        /// One projected polygon waiting to be painted back-to-front.
        /// </summary>
        private struct LodFace
        {
            public Point[] Pts;
            public float Depth;   // squared distance from eye to face centroid
            public byte Style;    // index into the fill/edge pairs passed to PaintFaces
        }

        /// <summary>
        /// Reused by every surface pass; each pass clears it before collecting, so faces from one
        /// pass are never painted by another.
        /// </summary>
        private static readonly List<LodFace> _faces = new List<LodFace>(256);
        /// <summary>
        /// Descending by squared distance, so the farthest face comes first and nearer ones paint
        /// over it.
        /// </summary>
        private static readonly Comparison<LodFace> _byDepthFarFirst = (a, b) => b.Depth.CompareTo(a.Depth);

        /// <summary>
        /// Render one LOD frame into the 3D view's base image using the current camera state
        /// (AmsDraw.Get3DCoordinateNav uses Myglobals matrices + Eye*).
        /// </summary>
        public static void Draw(MainForm mf, bool drawGrid)
        {
            if (mf == null) return;

            var solid = MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(mf);
            int w = Myglobals.BitampWidth3d;
            int h = Myglobals.BitampHight3d;
            if (solid == null || w <= 0 || h <= 0) return;

            var bmp = solid.Image as Bitmap;
            // The bitmap is recreated when it is missing or differs in size from the view's
            // dimensions, and the old image is disposed first.
            if (bmp == null || bmp.Width != w || bmp.Height != h)
            {
                if (solid.Image != null) { solid.Image.Dispose(); solid.Image = null; }
                bmp = new Bitmap(w, h);
                solid.Image = bmp;
            }

            // All projections below run inside this batch; the finally block ends the batch and
            // disposes the Graphics even if a pass throws.
            AmsDraw.Begin3DProjectionNavBatch();
            var g = Graphics.FromImage(bmp);
            try
            {
                // Favours speed over quality for interactive redraws.
                g.SmoothingMode      = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                g.PixelOffsetMode    = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                g.InterpolationMode  = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.Clear(Color.White);

                // Drawn first, so every later layer paints over its translucent fill.
                if (Myglobals.SelectedPlan == "Plan")
                    DrawSelectedFloorOnto(g);

                if (drawGrid && Myglobals.ShowGrid == 1)
                    DrawGrid(g);

                CollectAndDrawShellFaces(g);

                if (Myglobals.NotInVeiwAW == 0 && !ArchOpeningSupport.SuppressArchGraphicsForDiagrams())
                    CollectAndDrawArchFaces(g);

                if (Myglobals.NotInVeiwST == 0)
                    DrawStairsOutline(g, mf);

                DrawRoofsLod(g);
                DrawFrames(g);
            }
            finally
            {
                g.Dispose();
                AmsDraw.End3DProjectionNavBatch();
            }
        }

        /// <summary>Paints only the frame members onto an existing Graphics.</summary>
        public static void DrawFramesOnto(Graphics g)
        {
            if (g == null) return;
            DrawFrames(g);
        }

        // ── Tier 1: cheap overlays ──────────────────────────────────────────────

        private static void DrawSelectedFloorOnto(Graphics g)
        {
            var levels = DROWcls.levelValue;
            // Levels are indexed from 1, and a selected storey outside the level array draws
            // nothing.
            if (levels == null || Myglobals.SelectedStory < 1 || Myglobals.SelectedStory >= levels.Length) return;

            Point[] v = new Point[6];
            // Corners 1 to 4 of the outer area are projected at the selected storey's elevation;
            // Xint and Yint hold only the latest projection, so each pair is read before the next
            // call.
            for (int i = 1; i < 5; i++)
            {
                AmsDraw.Get3DCoordinateNav(Myglobals.OutAriaX[i], Myglobals.OutAriaY[i], levels[Myglobals.SelectedStory]);
                v[i].X = AmsDraw.Xint;
                v[i].Y = AmsDraw.Yint;
            }
            // Repeating the first corner lets the outline loop close the rectangle with its fourth
            // segment.
            v[5] = v[1];

            using (var fill = new SolidBrush(Color.FromArgb(40, Color.Cyan)))
                g.FillPolygon(fill, new[] { v[1], v[2], v[3], v[4] });
            using (var pen = new Pen(Color.FromArgb(140, Color.DarkCyan), 1.2f))
                for (int i = 1; i < 5; i++) g.DrawLine(pen, v[i], v[i + 1]);
        }

        private static void DrawGrid(Graphics g)
        {
            int levelCount = DROWcls.AllLevels;
            var levels = DROWcls.levelValue;
            if (levelCount < 1 || levels == null) return;

            using (var pen = new Pen(Color.FromArgb(200, Color.LightGray), 1f))
            {
                // Grid lines of all three directions share one numbering, from 1 to the total.
                int nGridLines = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
                for (int level = 1; level <= levelCount; level++)
                {
                    double z = levels[level];
                    for (int n = 1; n <= nGridLines; n++)
                    {
                        var line = MIBEZO.Core.Model.GridStoreAccess.EnsureGridLine(n);
                        // A Visible value of zero means shown; any other value hides the line.
                        if (line.Visible != 0) continue;
                        AmsDraw.Get3DCoordinateNav(line.X1Real, line.Y1Real, z);
                        int x1 = AmsDraw.Xint, y1 = AmsDraw.Yint;
                        AmsDraw.Get3DCoordinateNav(line.X2Real, line.Y2Real, z);
                        g.DrawLine(pen, x1, y1, AmsDraw.Xint, AmsDraw.Yint);
                    }
                }
                // vertical grid lines between consecutive levels (grid points)
                for (int level = 1; level < levelCount; level++)
                {
                    double z0 = levels[level];
                    double z1 = levels[level + 1];
                    for (int n = 1; n <= GridPoint.Number2d; n++)
                    {
                        var pt = MIBEZO.Core.Model.GridStoreAccess.EnsureGridPoint(n);
                        AmsDraw.Get3DCoordinateNav(pt.XReal, pt.YReal, z0);
                        int x1 = AmsDraw.Xint, y1 = AmsDraw.Yint;
                        AmsDraw.Get3DCoordinateNav(pt.XReal, pt.YReal, z1);
                        g.DrawLine(pen, x1, y1, AmsDraw.Xint, AmsDraw.Yint);
                    }
                }
            }
        }

        private static void DrawFrames(Graphics g)
        {
            try
            {
                // Cable and link elements paint first; an exception from them is caught so the
                // frame lines still draw.
                CableElementDraw.PaintNav3d(g);
                LinkElementDraw.PaintNav3d(g);
            }
            catch { }

            // Frame lines are drawn only when VeiwBlueLine is 1.
            if (Myglobals.VeiwBlueLine != 1)
                return;

            // The caller's smoothing and pixel-offset settings are saved here and restored in the
            // finally block, since DrawFramesOnto passes in an outside Graphics.
            var prevSmooth = g.SmoothingMode;
            var prevOffset = g.PixelOffsetMode;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
            try
            {
                using (var blue = new Pen(Color.Blue, 1f))
                using (var orange = new Pen(Color.Orange, 2f))
                {
                    blue.StartCap = System.Drawing.Drawing2D.LineCap.Flat;
                    blue.EndCap = System.Drawing.Drawing2D.LineCap.Flat;
                    orange.StartCap = System.Drawing.Drawing2D.LineCap.Flat;
                    orange.EndCap = System.Drawing.Drawing2D.LineCap.Flat;

                    int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                    for (int f = 1; f <= frameCount; f++)
                    {
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(f) != 0) continue;

                        int type = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(f);
                        // Type 1 is tied to NotInVeiwBeam, 2 to NotInVeiwColumn and 3 to
                        // NotInVeiwBrace; a frame is drawn when its type's flag is 0, and any
                        // other type is skipped.
                        if (!(Myglobals.NotInVeiwBeam   == 0 & type == 1) &&
                            !(Myglobals.NotInVeiwColumn == 0 & type == 2) &&
                            !(Myglobals.NotInVeiwBrace  == 0 & type == 3)) continue;

                        int pi = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                        int pj = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                        AmsDraw.Get3DCoordinateNav(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(pi), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(pi), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(pi));
                        // Copied before the second projection overwrites Xint and Yint.
                        float x1 = AmsDraw.Xint, y1 = AmsDraw.Yint;
                        AmsDraw.Get3DCoordinateNav(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(pj), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(pj), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(pj));
                        float x2 = AmsDraw.Xint, y2 = AmsDraw.Yint;

                        // Selection states 1 and 5 get a 2-pixel orange line; all others get a
                        // 1-pixel blue one.
                        switch (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(f))
                        {
                            case 1:
                            case 5:
                                g.DrawLine(orange, x1, y1, x2, y2);
                                break;
                            default:
                                g.DrawLine(blue, x1, y1, x2, y2);
                                break;
                        }
                    }
                }
            }
            finally
            {
                g.SmoothingMode = prevSmooth;
                g.PixelOffsetMode = prevOffset;
            }
        }

        // ── Tier 2: flat-shaded surfaces ────────────────────────────────────────

        private static void CollectAndDrawShellFaces(Graphics g)
        {
            _faces.Clear();
            int nAreas = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= nAreas; i++)
            {
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;

                int kind = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(i);
                // Kinds 1, 2 and 4 are tied to the floor, wall and footing flags; any other kind
                // is skipped.
                if (!(Myglobals.NotInVeiwFloor   == 0 & kind == 1) &&
                    !(Myglobals.NotInVeiwWall    == 0 & kind == 2) &&
                    !(Myglobals.NotInVeiwFooting == 0 & kind == 4))
                    continue;

                int nPts = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                if (nPts < 3) continue;

                // pts is 0-based while model point numbers run from 1.
                Point[] pts = new Point[nPts];
                double cx = 0, cy = 0, cz = 0;
                for (int p = 1; p <= nPts; p++)
                {
                    int jointNo = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(i, p);
                    // GetX, GetY and GetZ feed both the projection and the centroid sums, in that
                    // order.
                    double zReal = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jointNo);
                    double xReal = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jointNo);
                    double yReal = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointNo);
                    cx += zReal; cy += xReal; cz += yReal;

                    AmsDraw.Get3DCoordinateNav(zReal, xReal, yReal);
                    pts[p - 1].X = AmsDraw.Xint;
                    pts[p - 1].Y = AmsDraw.Yint;
                }
                // The centroid is the plain average of the points, for example x values 0, 4, 4, 0
                // give cx = 2, and its squared distance to the eye is the sort key.
                cx /= nPts; cy /= nPts; cz /= nPts;

                int selected = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(i);
                byte style;
                // Selection (1 or 5) overrides the kind colour; otherwise wall kind 2 maps to
                // style 1, footing kind 4 to style 2, and floor to style 0.
                if (selected == 1 || selected == 5) style = 3;
                else if (kind == 2) style = 1;
                else if (kind == 4) style = 2;
                else style = 0;

                _faces.Add(new LodFace
                {
                    Pts = pts,
                    Depth = DepthSq(cx, cy, cz),
                    Style = style
                });
            }

            // style: 0 = slab gray, 1 = wall red, 2 = footing brown, 3 = selected orange
            PaintFaces(g,
                Color.FromArgb(52, Color.DimGray),    Color.DimGray,
                Color.FromArgb(58, Color.Firebrick),  Color.Firebrick,
                Color.FromArgb(55, Color.SaddleBrown), Color.SaddleBrown,
                Color.FromArgb(90, Color.OrangeRed),  Color.OrangeRed);
        }

        private static void CollectAndDrawArchFaces(Graphics g)
        {
            _faces.Clear();
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(i, out var areaA)) continue;
                if (areaA.Visible != 0) continue;

                int nPts = areaA.PointNumbers;
                if (nPts < 3) continue;

                Point[] pts = new Point[nPts];
                double cx = 0, cy = 0, cz = 0;
                for (int p = 1; p <= nPts; p++)
                {
                    double zReal = areaA.PointXReal[p];
                    double xReal = areaA.PointYReal[p];
                    double yReal = areaA.PointZReal[p];
                    cx += zReal; cy += xReal; cz += yReal;

                    AmsDraw.Get3DCoordinateNav(zReal, xReal, yReal);
                    pts[p - 1].X = AmsDraw.Xint;
                    pts[p - 1].Y = AmsDraw.Yint;
                }
                cx /= nPts; cy /= nPts; cz /= nPts;

                _faces.Add(new LodFace
                {
                    Pts = pts,
                    Depth = DepthSq(cx, cy, cz),
                    Style = (byte)(areaA.Selected == 1 ? 1 : 0)
                });
            }

            // Color.Empty has alpha 0, so PaintFaces creates no brush or pen for styles 2 and 3
            // and would fall back to style 0 for them.
            PaintFaces(g,
                Color.FromArgb(48, Color.Tan),    Color.Tan,
                Color.FromArgb(90, Color.DarkOrange), Color.DarkOrange,
                Color.Empty, Color.Empty,
                Color.Empty, Color.Empty);
        }

        private static void DrawStairsOutline(Graphics g, MainForm mf)
        {
            using (var stairPen = new Pen(Color.DarkCyan, 1.2f))
            using (var selPen = new Pen(Color.Orange, 1.6f))
            {
                for (int i = 1; i <= Stair.Number; i++)
                {
                    // Stair elements come from the main form, numbered from 1, and null entries
                    // are skipped.
                    var se = mf.StairElement[i];
                    if (se == null || se.Visible != 0) continue;
                    int n = se.PointNumbers;
                    // Points are joined as an open polyline, not a closed one, so two points are
                    // enough.
                    if (n < 2) continue;

                    Pen pen = se.Selected == 1 ? selPen : stairPen;
                    AmsDraw.Get3DCoordinateNav(se.PointXR[1], se.PointYR[1], se.PointZR[1]);
                    int px = AmsDraw.Xint, py = AmsDraw.Yint;
                    for (int p = 2; p <= n; p++)
                    {
                        AmsDraw.Get3DCoordinateNav(se.PointXR[p], se.PointYR[p], se.PointZR[p]);
                        g.DrawLine(pen, px, py, AmsDraw.Xint, AmsDraw.Yint);
                        px = AmsDraw.Xint;
                        py = AmsDraw.Yint;
                    }
                }
            }
        }

        private static void DrawRoofsLod(Graphics g)
        {
            // Without roofs there are no surfaces to derive.
            if (Roof.Number < 1) return;

            // Build the storey surface faces once if none exist yet.
            if (SurfaceRoof.Number < 1)
            {
                // Surfaces are built only when none exist; if building throws, the count check
                // below decides whether anything is drawn.
                try { AmsDraw.MakeAllSurfaceRoofs(); }
                catch { }
            }

            int nSurf = SurfaceRoof.Number;
            if (nSurf < 1) return;

            _faces.Clear();
            for (int i = 1; i <= nSurf; i++)
            {
                if (SurfaceRoof.Visible[i] != 0) continue;

                int nPts = SurfaceRoof.PointNumbers[i];
                if (nPts < 3) continue;

                Point[] pts = new Point[nPts];
                double cx = 0, cy = 0, cz = 0;
                for (int p = 1; p <= nPts; p++)
                {
                    double zReal = SurfaceRoof.XReal[i, p];
                    double xReal = SurfaceRoof.YReal[i, p];
                    double yReal = SurfaceRoof.ZReal[i, p];
                    cx += zReal; cy += xReal; cz += yReal;

                    AmsDraw.Get3DCoordinateNav(zReal, xReal, yReal);
                    pts[p - 1].X = AmsDraw.Xint;
                    pts[p - 1].Y = AmsDraw.Yint;
                }
                cx /= nPts; cy /= nPts; cz /= nPts;

                // Each surface names its owning roof and is highlighted when that roof's Selected
                // is 1; a roof that cannot be found keeps the default style.
                int inRoof = SurfaceRoof.InRoof[i];
                byte style = 0;
                if (MIBEZO.Core.Model.RoofStoreAccess.TryGet(inRoof, out var roof) && roof != null)
                {
                    if (roof.Selected == 1) style = 1;
                }

                _faces.Add(new LodFace
                {
                    Pts = pts,
                    Depth = DepthSq(cx, cy, cz),
                    Style = style
                });
            }

            PaintFaces(g,
                Color.FromArgb(90, 46, 160, 70),   Color.FromArgb(200, 46, 160, 70),
                Color.FromArgb(120, Color.Gold),   Color.DarkOrange,
                Color.Empty, Color.Empty,
                Color.Empty, Color.Empty);
        }

        // ── helpers ─────────────────────────────────────────────────────────────

        private static float DepthSq(double cx, double cy, double cz)
        {
            // The square root is skipped because only the ordering of distances matters.
            double dx = cx - Myglobals.EyeX;
            double dy = cy - Myglobals.EyeY;
            double dz = cz - Myglobals.EyeZ;
            return (float)(dx * dx + dy * dy + dz * dz);
        }

        private static void PaintFaces(Graphics g,
            Color fill0, Color edge0, Color fill1, Color edge1,
            Color fill2, Color edge2, Color fill3, Color edge3)
        {
            int n = _faces.Count;
            if (n == 0) return;
            // Painter's order: farthest first, so nearer translucent faces are drawn over farther
            // ones.
            _faces.Sort(_byDepthFarFirst);

            // The style 0 brush and pen always exist; every other style gets them only when its
            // colour has non-zero alpha, a null one falls back to style 0 below, and using accepts
            // null resources.
            using (var fb0 = new SolidBrush(fill0))
            using (var fb1 = fill1.A == 0 ? null : new SolidBrush(fill1))
            using (var fb2 = fill2.A == 0 ? null : new SolidBrush(fill2))
            using (var fb3 = fill3.A == 0 ? null : new SolidBrush(fill3))
            using (var ep0 = new Pen(edge0, 1f))
            using (var ep1 = edge1.A == 0 ? null : new Pen(edge1, 1f))
            using (var ep2 = edge2.A == 0 ? null : new Pen(edge2, 1f))
            using (var ep3 = edge3.A == 0 ? null : new Pen(edge3, 1.4f))
            {
                for (int k = 0; k < n; k++)
                {
                    var face = _faces[k];
                    Brush fb;
                    Pen ep;
                    switch (face.Style)
                    {
                        case 1:
                            fb = fb1 ?? fb0; ep = ep1 ?? ep0;
                            break;
                        case 2:
                            fb = fb2 ?? fb0; ep = ep2 ?? ep0;
                            break;
                        case 3:
                            fb = fb3 ?? fb0; ep = ep3 ?? ep0;
                            break;
                        default:
                            fb = fb0; ep = ep0;
                            break;
                    }
                    // Each face is filled and then outlined, so its edge stays visible over its
                    // own fill.
                    g.FillPolygon(fb, face.Pts);
                    g.DrawPolygon(ep, face.Pts);
                }
            }
        }
    }
}
