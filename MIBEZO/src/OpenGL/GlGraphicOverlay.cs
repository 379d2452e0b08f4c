/*
 * Draws user-placed graphic entities (lines, circles, arcs, ellipses, texts) from the structural
 * model store as an OpenGL overlay, plus pile foundations through a separate entry point. Draw
 * sets up GL state, tries to stamp plane surfaces into the stencil buffer, and then runs
 * DrawEntities once or twice depending on whether that succeeded. Each entity routine filters by
 * layer and by the active slice plane, sets the stroke style, and emits vertices through V, which
 * maps model (x, y, z) to GL (x, z + bias, -y). Texts are rasterized with GDI+ into a bitmap,
 * uploaded into one shared texture, and drawn as a textured quad. Two static fields carry state
 * between calls: _drawZBias is set at the start of each Draw, and _textTexId is created on first
 * use and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.OpenGL.Enhanced;
using ShadowEngine;
using Tao.OpenGl;

namespace MIBEZO.OpenGL
{
    /// <summary>
    /// Draws user graphic entities (lines / circles / arches / ellipses / texts / piles) straight
    /// from the compiled structural-model store. Plan entities and elevation (E) entities are
    /// filtered against the active explorer section plane when slicing is on.
    /// </summary>
    internal static class GlGraphicOverlay
    {
        /// <summary>
        /// Vertex count for full circles and ellipses. Arcs scale it by their sweep, so a 90° arc
        /// gets 48 * 0.25 = 12 segments.
        /// </summary>
        private const int CircleSegs = 48;
        /// <summary>Model-space clearance added above the thickest plate half-depth.</summary>
        private const double DrawZClearance = 0.008;

        /// <summary>
        /// Pixel height of the font used to rasterize text, and also the divisor that converts
        /// bitmap pixels to model units. A 64 px tall bitmap at model size 0.2 becomes a quad 0.2
        /// high.
        /// </summary>
        private const int TextRasterPx = 64;
        /// <summary>
        /// A single texture name shared by every text draw. Zero means not yet generated. Each text
        /// overwrites its image in UploadTextTexture.
        /// </summary>
        private static int _textTexId;

        /// <summary>
        /// Per-draw Z offset added to every overlay vertex. Set at the top of each
        /// <see cref="Draw"/> call: zero when the same-plane stencil could be stamped,
        /// otherwise the largest plate half-thickness + a small clearance. Used by
        /// the <c>V()</c> helpers so overlay strokes stay above the plan board.
        /// </summary>
        private static double _drawZBias;

        /// <summary>
        /// Entry point for the overlay, drawn relative to origin. It returns without touching GL
        /// when nothing is shown and no text is being placed, when there is no model, or when there
        /// is nothing to draw. Any exception inside the GL block is swallowed after state has been
        /// restored.
        /// </summary>
        public static void Draw(Vector3 origin)
        {
            bool placing = false;
            // If the placing query throws, the preview is treated as inactive.
            try { placing = GlGraphicTextDraw.IsPlacing(); } catch { }

            bool show = Myglobals.ShowGraphicInOpenGl != 0;
            if (!show && !placing) return;

            var m = StructuralModelStore.Instance.Model;
            if (m == null) return;
            // Only line, circle, arch and ellipse collections count here. Texts are counted
            // separately, and only when show is on.
            bool hasEntities = m.GraphicLines.Count >= 1 || m.GraphicCircles.Count >= 1 ||
                               m.GraphicArches.Count >= 1 || m.GraphicEllipses.Count >= 1 ||
                               m.GraphicLinesE.Count >= 1 || m.GraphicCirclesE.Count >= 1 ||
                               m.GraphicArchesE.Count >= 1 || m.GraphicEllipsesE.Count >= 1;
            bool hasText = (show && m.GraphicTexts != null && m.GraphicTexts.Count >= 1) ||
                           (show && m.GraphicTextsE != null && m.GraphicTextsE.Count >= 1);
            // With show off, an active placing preview still reaches DrawEntities, which then
            // draws only the preview.
            if (!hasEntities && !hasText && !placing) return;

            // The attribute groups pushed here cover every state this method and its callees
            // change, including the stencil state, so the finally block returns GL to the caller's
            // state.
            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_POLYGON_BIT | Gl.GL_TEXTURE_BIT |
                            Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT |
                            Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT | Gl.GL_STENCIL_BUFFER_BIT);
            Gl.glPushMatrix();
            try
            {
                // The translation applies to every vertex emitted through V for the rest of this
                // call.
                Gl.glTranslatef(origin.X, origin.Y, origin.Z);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(1);
                Gl.glDepthFunc(Gl.GL_LEQUAL);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glLineWidth(1.25f);

                // Stamp the same-plane surfaces into the stencil. When that works the entities
                // are drawn in two passes (on stamped pixels without depth test, elsewhere with
                // depth test) and need no Z lift; otherwise they are lifted by the plate bias.
                bool depthTest = TryFillSamePlaneStencil();
                // The bias depends on the stencil result, so it must be chosen after the stamp
                // attempt and before any entity vertex is emitted.
                _drawZBias = depthTest ? 0.0 : ComputeDrawZBias();
                if (depthTest)
                {
                    Gl.glEnable(Gl.GL_STENCIL_TEST);
                    Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);
                    Gl.glStencilFunc(Gl.GL_EQUAL, 1, 0xFF);
                    Gl.glDisable(Gl.GL_DEPTH_TEST);
                    DrawEntities(m, show, placing);
                    // Second pass covers every unstamped pixel with depth test on, so geometry in
                    // front still hides the overlay. EQUAL and NOTEQUAL are complementary, so each
                    // fragment is drawn in exactly one of the two passes.
                    Gl.glStencilFunc(Gl.GL_NOTEQUAL, 1, 0xFF);
                    Gl.glEnable(Gl.GL_DEPTH_TEST);
                    DrawEntities(m, show, placing);
                    Gl.glDisable(Gl.GL_STENCIL_TEST);
                }
                else
                {
                    DrawEntities(m, show, placing);
                }
            }
            catch { }
            finally
            {
                // Unbinds the text texture before the pops; matrix and attributes are popped in
                // reverse order of their pushes.
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glPopMatrix();
                Gl.glPopAttrib();
            }
        }

        /// <summary>
        /// Draws plan entities, then elevation entities, then the placing preview. Because Draw may
        /// call this twice, the stipple is disabled at the end so the second pass starts with solid
        /// strokes.
        /// </summary>
        private static void DrawEntities(StructuralModel m, bool show, bool placing)
        {
            if (show)
            {
                DrawLines(m);
                DrawCircles(m);
                DrawArches(m);
                DrawEllipses(m);
                DrawTexts(m);
                // Vertical section-plane entities.
                DrawLinesE(m);
                DrawCirclesE(m);
                DrawArchesE(m);
                DrawEllipsesE(m);
                DrawTextsE(m);
            }

            if (placing)
                DrawPlacingText();

            Gl.glDisable(Gl.GL_LINE_STIPPLE);
        }

        /// <summary>
        /// Stamps stencil value 1 over the horizontal and vertical surfaces of the cached
        /// architectural mesh (depth-tested, no colour or depth writes). Returns false when
        /// there is no stencil buffer or no mesh.
        /// </summary>
        private static bool TryFillSamePlaneStencil()
        {
            try
            {
                // Reads how many stencil bit planes the framebuffer has; zero means no stencil and
                // the single-pass fallback.
                int[] stencilBits = new int[1];
                Gl.glGetIntegerv(Gl.GL_STENCIL_BITS, stencilBits);
                if (stencilBits[0] < 1) return false;

                var archs = EnhancedArchMeshCache.TryGet();
                if (archs == null || archs.Vertices.Count == 0) return false;

                // Clears to 0 so that only pixels stamped in this call hold 1.
                Gl.glClearStencil(0);
                Gl.glStencilMask(0xFF);
                Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);

                Gl.glEnable(Gl.GL_STENCIL_TEST);
                // ALWAYS with REPLACE on depth pass writes 1 wherever a surface fragment passes
                // the caller's LEQUAL depth test, which means pixels where that surface is
                // visible. Colour and depth writes are off, so the stamp leaves no visible trace.
                Gl.glStencilFunc(Gl.GL_ALWAYS, 1, 0xFF);
                Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_REPLACE);
                Gl.glColorMask(0, 0, 0, 0);
                Gl.glDepthMask(0);
                Gl.glEnable(Gl.GL_DEPTH_TEST);

                EnhancedArchRenderer.FillHorizontalSurfaceStencil(archs);
                EnhancedArchRenderer.FillVerticalSurfaceStencil(archs);

                // Restores colour and depth writes. Stencil test stays enabled, and Draw sets its
                // own func and op right after.
                Gl.glColorMask(1, 1, 1, 1);
                Gl.glDepthMask(1);
                return true;
            }
            catch
            {
                // On failure the masks are restored and stencil is disabled so the single-pass
                // fallback draws normally.
                try
                {
                    Gl.glColorMask(1, 1, 1, 1);
                    Gl.glDepthMask(1);
                    Gl.glDisable(Gl.GL_STENCIL_TEST);
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// True when any explorer slice filtering applies. When false, every filter below lets all
        /// entities through.
        /// </summary>
        private static bool SliceOn
        {
            get { return GlExplorerSectionNav.ShouldFilterForSlicePlane; }
        }

        /// <summary>Horizontal (Z-plane) entity passes the story-plane filter; hidden on an elevation plane.</summary>
        private static bool PassHorizontalEntity(double cx, double cy, double cz)
        {
            if (!SliceOn) return true;
            if (GlExplorerSectionNav.ShouldFilterForElevationPlane) return false;
            // While a story plane is active, the entity's reference point must pass the
            // story-plane filter.
            return GlExplorerSectionNav.PassesStoryPlanePointFilter(cx, cy, cz);
        }

        /// <summary>
        /// E-variant entity belongs to the active explorer elevation plane when it lies on that
        /// plane and its in-plan axis is parallel to it.
        /// </summary>
        private static bool PassElevEntity(int atElevation, double cx, double cy, double cz)
        {
            if (!SliceOn) return true;
            if (GlExplorerSectionNav.ShouldFilterForStoryPlane) return false;
            if (!GlExplorerSectionNav.PointOnExplorerElevationPlane(cx, cy, cz)) return false;
            // Rejects the entity when its elevation has no usable grid axis. The parallel check
            // below uses a 0.001 tolerance.
            if (!TryElevAxes(atElevation, out double ux, out double uy)) return false;
            if (!GlExplorerSectionNav.TryGetExplorerElevationPlane(out double sx, out double sy, out _, out _, out _))
                return false;
            return GlExplorerSlicePlaneMath.DirectionParallelToVerticalPlane(sx, sy, ux, uy, 0.001);
        }

        /// <summary>
        /// Lines, both plan and E variants, carry full 3D endpoints, so they are filtered as
        /// segments against the elevation plane and never by PassHorizontalEntity.
        /// </summary>
        private static bool PassSegment(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            if (!SliceOn) return true;
            return GlExplorerSectionNav.PassesElevationPlaneSegmentFilter(x1, y1, z1, x2, y2, z2);
        }

        /// <summary>
        /// A negative layer means no layer and is always visible. An out-of-range index, or any
        /// other failure reading the visibility table, also counts as visible.
        /// </summary>
        private static bool LayerOn(int layer)
        {
            try
            {
                if (layer < 0) return true;
                return LayerObject.Visible[layer];
            }
            catch { return true; }
        }

        /// <summary>
        /// Emits the resolved entity / layer colour as an opaque line colour.
        /// </summary>
        private static void ColorOf(string entityColor, int layer)
        {
            Color c = GraphicDrawStyle.ResolveEntityColor(entityColor, layer);
            // Alpha is forced to 255, so entity colours never blend.
            Gl.glColor4ub(c.R, c.G, c.B, 255);
        }

        /// <summary>
        /// Activates the per-entity stroke style. Selected strokes are drawn with
        /// <see cref="GraphicDrawStyle.Selection"/> and a dashed stipple; unselected
        /// strokes disable the stipple and use the entity colour.
        /// </summary>
        private static void StrokeEntity(int selected, string entityColor, int layer)
        {
            if (GraphicDrawStyle.IsSelected(selected))
            {
                Color sel = GraphicDrawStyle.Selection;
                Gl.glColor4ub(sel.R, sel.G, sel.B, 255);
                Gl.glEnable(Gl.GL_LINE_STIPPLE);
                // Factor 1 with the alternating bit pattern 0xAAAA gives one-pixel on/off dashes.
                Gl.glLineStipple(1, unchecked((short)0xAAAA));
            }
            else
            {
                Gl.glDisable(Gl.GL_LINE_STIPPLE);
                ColorOf(entityColor, layer);
            }
        }

        /// <summary>
        /// Largest half-thickness (in metres) across every thickened shell whose visibility
        /// flag is clear, plus <see cref="DrawZClearance"/>. Used to lift overlay entities
        /// off the floor plate.
        /// </summary>
        private static double ComputeDrawZBias()
        {
            // Shells are indexed from 1. Only shells whose visible flag is 0 and whose thickness
            // kind is 1 count. For example, thicknesses 0.2 and 0.3 give 0.15 + 0.008 = 0.158.
            // With no matching shell the bias is just 0.008. If an exception occurs, the largest
            // value found so far is kept.
            double maxBelow = 0.0;
            try
            {
                int shellCount = StructuralModelAnalysisBridge.GetShellCount();
                for (int i = 1; i <= shellCount; i++)
                {
                    if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                    if (!EnhancedSlabSolidBuilder.TryGetThickness(i, out double th, out int kind) || kind != 1) continue;
                    double below = th * 0.5;
                    if (below > maxBelow) maxBelow = below;
                }
            }
            catch { }
            return maxBelow + DrawZClearance;
        }

        /// <summary>
        /// Model-to-GL mapping: x stays, model z plus the per-draw bias becomes GL up (y), and
        /// model y becomes -z. Every overlay vertex except the piles goes through here.
        /// </summary>
        private static void V(double x, double y, double z)
        {
            Gl.glVertex3f((float)x, (float)(z + _drawZBias), -(float)y);
        }

        /// <summary>
        /// Unselected lines are drawn first and selected lines second, so selected dashes land on
        /// top. Each pass is one batch.
        /// </summary>
        private static void DrawLines(StructuralModel m)
        {
            DrawLineSet(m.GraphicLines, false);
            DrawLineSet(m.GraphicLines, true);
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
        }

        /// <summary>
        /// Emits one GL_LINES batch per pass. glBegin is deferred until the first line that passes
        /// all filters, so an empty pass issues no Begin/End. Collections are indexed 1 to Count.
        /// </summary>
        private static void DrawLineSet(
            IndexedEntityCollection<StructuralGraphicLine> col, bool selectedPass)
        {
            int count = col.Count;
            if (count < 1) return;
            bool began = false;
            for (int i = 1; i <= count; i++)
            {
                StructuralGraphicLine li = col[i];
                if (li == null) continue;
                if (!LayerOn(li.InLayer)) continue;
                if (!PassSegment(li.X1Real, li.Y1Real, li.Z1Real, li.X2Real, li.Y2Real, li.Z2Real)) continue;
                bool sel = GraphicDrawStyle.IsSelected(li.Selected);
                if (sel != selectedPass) continue;
                if (!began)
                {
                    // The selected batch sets the selection colour and stipple once, before
                    // glBegin, because stipple state cannot change inside Begin/End.
                    if (selectedPass) StrokeEntity(1, li.Color, li.InLayer);
                    Gl.glBegin(Gl.GL_LINES);
                    began = true;
                }
                // Inside the batch only the colour can change, so each unselected line sets its
                // own colour before its two vertices.
                if (!selectedPass) ColorOf(li.Color, li.InLayer);
                V(li.X1Real, li.Y1Real, li.Z1Real);
                V(li.X2Real, li.Y2Real, li.Z2Real);
            }
            if (began) Gl.glEnd();
        }

        /// <summary>
        /// Each circle is a closed loop of 48 vertices in the horizontal plane at the circle's
        /// ZReal.
        /// </summary>
        private static void DrawCircles(StructuralModel m)
        {
            int count = m.GraphicCircles.Count;
            for (int i = 1; i <= count; i++)
            {
                StructuralGraphicCircle c = m.GraphicCircles[i];
                if (c == null) continue;
                if (!LayerOn(c.InLayer)) continue;
                if (!PassHorizontalEntity(c.XReal, c.YReal, c.ZReal)) continue;
                StrokeEntity(c.Selected, c.Color, c.InLayer);
                double r = c.Diameter * 0.5;
                // A circle with zero diameter is skipped after its stroke style has already been
                // applied.
                if (r < 1e-9) continue;
                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int s = 0; s < CircleSegs; s++)
                {
                    // Step angle is 2π/48. For example, s = 12 gives π/2, the point straight up in
                    // plan.
                    double a = s * (2.0 * Math.PI / CircleSegs);
                    V(c.XReal + r * Math.Cos(a), c.YReal + r * Math.Sin(a), c.ZReal);
                }
                Gl.glEnd();
            }
        }

        /// <summary>
        /// Angle1 is the start and Angle2 is treated as the signed sweep. A negative sweep runs
        /// clockwise, and only its magnitude sets the segment count.
        /// </summary>
        private static void DrawArches(StructuralModel m)
        {
            int count = m.GraphicArches.Count;
            for (int i = 1; i <= count; i++)
            {
                StructuralGraphicArch a = m.GraphicArches[i];
                if (a == null) continue;
                if (!LayerOn(a.InLayer)) continue;
                if (!PassHorizontalEntity(a.XReal, a.YReal, a.ZReal)) continue;
                StrokeEntity(a.Selected, a.Color, a.InLayer);
                double r = a.Diameter * 0.5;
                if (r < 1e-9) continue;
                double th1 = a.Angle1 * Math.PI / 180.0;
                double th2 = a.Angle2 * Math.PI / 180.0;
                // Example: a 90° sweep gives 12 segments and 13 vertices. A 30° sweep gives 4,
                // which is raised to the minimum of 8.
                int seg = Math.Max(8, (int)(CircleSegs * Math.Abs(th2) / (2.0 * Math.PI)));
                Gl.glBegin(Gl.GL_LINE_STRIP);
                for (int s = 0; s <= seg; s++)
                {
                    double a2 = th1 + th2 * s / seg;
                    V(a.XReal + r * Math.Cos(a2), a.YReal + r * Math.Sin(a2), a.ZReal);
                }
                Gl.glEnd();
            }
        }

        /// <summary>
        /// Diameter1 and Diameter2 give the semi-axes along local x and y, rotated counterclockwise
        /// by RotatedAngle about the centre. The ellipse is skipped only when both axes are tiny;
        /// one zero axis draws a flat loop.
        /// </summary>
        private static void DrawEllipses(StructuralModel m)
        {
            int count = m.GraphicEllipses.Count;
            for (int i = 1; i <= count; i++)
            {
                StructuralGraphicEllipse e = m.GraphicEllipses[i];
                if (e == null) continue;
                if (!LayerOn(e.InLayer)) continue;
                if (!PassHorizontalEntity(e.XReal, e.YReal, e.ZReal)) continue;
                StrokeEntity(e.Selected, e.Color, e.InLayer);
                double a = e.Diameter1 * 0.5;
                double b = e.Diameter2 * 0.5;
                if (a < 1e-9 && b < 1e-9) continue;
                double theta = e.RotatedAngle * Math.PI / 180.0;
                double ct = Math.Cos(theta), st = Math.Sin(theta);
                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int s = 0; s < CircleSegs; s++)
                {
                    double t = s * (2.0 * Math.PI / CircleSegs);
                    double ex = a * Math.Cos(t);
                    double ey = b * Math.Sin(t);
                    // Column-vector rotation R*P.
                    double x = ex * ct - ey * st;
                    double y = ex * st + ey * ct;
                    V(e.XReal + x, e.YReal + y, e.ZReal);
                }
                Gl.glEnd();
            }
        }

        // ---------------------------------------------------------------
        // Vertical (section-plane) entities — drawn in the elevation plane.
        // ---------------------------------------------------------------

        /// <summary>
        /// Returns the horizontal (in-plan) unit axis of elevation <paramref name="atElevation"/>
        /// (or the selected elevation when it is not positive), taken from its grid line direction.
        /// </summary>
        private static bool TryElevAxes(int atElevation, out double ux, out double uy)
        {
            // The out values default to (1, 0) even when false is returned, so callers must check
            // the result.
            ux = 1.0; uy = 0.0;
            int el = atElevation > 0 ? atElevation : Myglobals.SelectedelevN;
            if (el < 1) return false;
            StructuralGridLine g;
            // The elevation number is used as the grid line index. For example, a grid line from
            // (0,0) to (3,4) gives the unit axis (0.6, 0.8).
            if (!GridStoreAccess.TryGetGridLine(el, out g) || g == null) return false;
            double gx = g.X2Real - g.X1Real;
            double gy = g.Y2Real - g.Y1Real;
            double len = Math.Sqrt(gx * gx + gy * gy);
            if (len < 1e-12) return false;
            ux = gx / len; uy = gy / len;
            return true;
        }

        /// <summary>Emits a local point (along=horizontal axis (ux, uy), up=Z) relative to (cx, cy, cz).</summary>
        private static void ElevV(double cx, double cy, double cz, double along, double up,
                                  double ux, double uy)
        {
            V(cx + along * ux, cy + along * uy, cz + up);
        }

        /// <summary>
        /// E lines already store 3D endpoints, so they reuse the plan routine unchanged.
        /// </summary>
        private static void DrawLinesE(StructuralModel m)
        {
            DrawLineSet(m.GraphicLinesE, false);
            DrawLineSet(m.GraphicLinesE, true);
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
        }

        /// <summary>
        /// Circles lie in the vertical plane spanned by the elevation's grid axis and model Z.
        /// Cosine runs along the axis and sine runs up.
        /// </summary>
        private static void DrawCirclesE(StructuralModel m)
        {
            int count = m.GraphicCirclesE.Count;
            for (int i = 1; i <= count; i++)
            {
                StructuralGraphicCircle c = m.GraphicCirclesE[i];
                if (c == null) continue;
                if (!LayerOn(c.InLayer)) continue;
                if (!PassElevEntity(c.AtElevation, c.XReal, c.YReal, c.ZReal)) continue;
                double r = c.Diameter * 0.5;
                if (r < 1e-9) continue;
                double ux, uy;
                // Without a grid axis the vertical plane is undefined, so the circle is skipped.
                if (!TryElevAxes(c.AtElevation, out ux, out uy)) continue;
                StrokeEntity(c.Selected, c.Color, c.InLayer);
                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int s = 0; s < CircleSegs; s++)
                {
                    double a = s * (2.0 * Math.PI / CircleSegs);
                    ElevV(c.XReal, c.YReal, c.ZReal, r * Math.Cos(a), r * Math.Sin(a), ux, uy);
                }
                Gl.glEnd();
            }
        }

        /// <summary>
        /// Same start/sweep and segment-count rules as DrawArches, laid out in the vertical
        /// elevation plane.
        /// </summary>
        private static void DrawArchesE(StructuralModel m)
        {
            int count = m.GraphicArchesE.Count;
            for (int i = 1; i <= count; i++)
            {
                StructuralGraphicArch a = m.GraphicArchesE[i];
                if (a == null) continue;
                if (!LayerOn(a.InLayer)) continue;
                if (!PassElevEntity(a.AtElevation, a.XReal, a.YReal, a.ZReal)) continue;
                double r = a.Diameter * 0.5;
                if (r < 1e-9) continue;
                double ux, uy;
                if (!TryElevAxes(a.AtElevation, out ux, out uy)) continue;
                StrokeEntity(a.Selected, a.Color, a.InLayer);
                double th1 = a.Angle1 * Math.PI / 180.0;
                double th2 = a.Angle2 * Math.PI / 180.0;
                int seg = Math.Max(8, (int)(CircleSegs * Math.Abs(th2) / (2.0 * Math.PI)));
                Gl.glBegin(Gl.GL_LINE_STRIP);
                for (int s = 0; s <= seg; s++)
                {
                    double a2 = th1 + th2 * s / seg;
                    ElevV(a.XReal, a.YReal, a.ZReal, r * Math.Cos(a2), r * Math.Sin(a2), ux, uy);
                }
                Gl.glEnd();
            }
        }

        /// <summary>
        /// Local x runs along the grid axis and local y runs up. The rotation turns the ellipse
        /// within that vertical plane.
        /// </summary>
        private static void DrawEllipsesE(StructuralModel m)
        {
            int count = m.GraphicEllipsesE.Count;
            for (int i = 1; i <= count; i++)
            {
                StructuralGraphicEllipse e = m.GraphicEllipsesE[i];
                if (e == null) continue;
                if (!LayerOn(e.InLayer)) continue;
                if (!PassElevEntity(e.AtElevation, e.XReal, e.YReal, e.ZReal)) continue;
                double a = e.Diameter1 * 0.5;
                double b = e.Diameter2 * 0.5;
                if (a < 1e-9 && b < 1e-9) continue;
                double ux, uy;
                if (!TryElevAxes(e.AtElevation, out ux, out uy)) continue;
                StrokeEntity(e.Selected, e.Color, e.InLayer);
                double theta = e.RotatedAngle * Math.PI / 180.0;
                double ct = Math.Cos(theta), st = Math.Sin(theta);
                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int s = 0; s < CircleSegs; s++)
                {
                    double t = s * (2.0 * Math.PI / CircleSegs);
                    double ex = a * Math.Cos(t);
                    double ey = b * Math.Sin(t);
                    double x = ex * ct - ey * st;
                    double y = ex * st + ey * ct;
                    ElevV(e.XReal, e.YReal, e.ZReal, x, y, ux, uy);
                }
                Gl.glEnd();
            }
        }

        /// <summary>
        /// A text is drawn only when its Visible field is 0 and its value is non-empty. Selected
        /// texts take the selection colour and get a dashed outline, never a grip.
        /// </summary>
        private static void DrawTextsE(StructuralModel m)
        {
            if (m.GraphicTextsE == null) return;
            int count = m.GraphicTextsE.Count;
            for (int i = 1; i <= count; i++)
            {
                StructuralGraphicText t = m.GraphicTextsE[i];
                if (t == null || t.Visible != 0) continue;
                if (!LayerOn(t.InLayer)) continue;
                if (!PassElevEntity(t.AtElevation, t.XReal, t.YReal, t.ZReal)) continue;
                if (string.IsNullOrEmpty(t.Val)) continue;
                bool sel = GraphicDrawStyle.IsSelected(t.Selected);
                Color drawColor = sel
                    ? GraphicDrawStyle.Selection
                    : GraphicDrawStyle.ResolveEntityColor(t.Color, t.InLayer);
                DrawElevText(t.Val, t.FontName, t.Size, t.RotatedAngle, t.XReal, t.YReal, t.ZReal,
                    t.AtElevation, drawColor, false, sel);
            }
        }

        /// <summary>
        /// Plan counterpart of DrawTextsE, filtered by the story-plane point filter instead of the
        /// elevation plane.
        /// </summary>
        private static void DrawTexts(StructuralModel m)
        {
            if (m.GraphicTexts == null) return;
            int count = m.GraphicTexts.Count;
            for (int i = 1; i <= count; i++)
            {
                StructuralGraphicText t = m.GraphicTexts[i];
                if (t == null || t.Visible != 0) continue;
                if (!LayerOn(t.InLayer)) continue;
                if (!PassHorizontalEntity(t.XReal, t.YReal, t.ZReal)) continue;
                if (string.IsNullOrEmpty(t.Val)) continue;
                bool sel = GraphicDrawStyle.IsSelected(t.Selected);
                Color drawColor = sel
                    ? GraphicDrawStyle.Selection
                    : GraphicDrawStyle.ResolveEntityColor(t.Color, t.InLayer);
                DrawFloorText(t.Val, t.FontName, t.Size, t.RotatedAngle, t.XReal, t.YReal, t.ZReal,
                    drawColor, false, sel);
            }
        }

        /// <summary>
        /// Draws the text the main form is currently placing. An empty value is drawn as a single
        /// space, so the quad and grip still appear. The preview uses a translucent blue (alpha
        /// 210) and goes on the selected elevation when the form reports elevation placement.
        /// </summary>
        private static void DrawPlacingText()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed) return;
                double ax, ay, az;
                string val;
                string fontName;
                double size;
                double angle;
                if (!mf.TryGetGraphicTextPlacePreview(out ax, out ay, out az, out val, out fontName, out size, out angle))
                    return;
                string text = string.IsNullOrEmpty(val) ? " " : val;
                Color ghost = Color.FromArgb(210, 20, 90, 200);
                if (mf.IsGraphicTextPlaceElevation())
                    DrawElevText(text, fontName, size, angle, ax, ay, az, Myglobals.SelectedelevN, ghost, true, false);
                else
                    DrawFloorText(text, fontName, size, angle, ax, ay, az, ghost, true, false);
            }
            catch { }
        }

        private static void DrawFloorText(string val, string fontName, double modelSize, double angleDeg,
                                          double ax, double ay, double az, Color color,
                                          bool grip, bool selected)
        {
            // u = (cos θ, sin θ) is the reading direction and v is u turned −90°. For example, at
            // 0° u = (1,0) and v = (0,−1), so the text extends +x and downward in plan from the
            // anchor.
            double th = angleDeg * Math.PI / 180.0;
            double ux = Math.Cos(th);
            double uy = Math.Sin(th);
            double vx = Math.Sin(th);
            double vy = -Math.Cos(th);
            DrawWorldTextQuad(val, fontName, modelSize, color, ax, ay, az, ux, uy, 0, vx, vy, 0, selected);
            if (!grip) return;
            DrawFloorGrip(ax, ay, az, modelSize);
        }

        private static void DrawElevText(string val, string fontName, double modelSize, double angleDeg,
                                         double ax, double ay, double az, int atElevation,
                                         Color color, bool grip, bool selected)
        {
            // row and col receive the in-plan unit axis of the elevation.
            double row, col;
            if (!TryElevAxes(atElevation, out row, out col)) return;
            double th = angleDeg * Math.PI / 180.0;
            double cx = Math.Cos(th);
            double cy = Math.Sin(th);
            // u = cos θ·axis + sin θ·Z and v = sin θ·axis − cos θ·Z, so v is u turned −90° inside
            // the vertical plane. At 0° the text reads along the grid axis and extends downward
            // from the anchor.
            double ux = cx * row, uy = cx * col, uz = cy;
            double vx = cy * row, vy = cy * col, vz = -cx;
            DrawWorldTextQuad(val, fontName, modelSize, color, ax, ay, az, ux, uy, uz, vx, vy, vz, selected);
            if (!grip) return;
            // Grip half-size scales with text size with a floor. Size 0.2 gives 0.024, raised to
            // 0.03; size 1 gives 0.12.
            double g = Math.Max(0.03, modelSize * 0.12);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glColor4ub(0, 120, 215, 230);
            Gl.glBegin(Gl.GL_QUADS);
            ElevV(ax, ay, az, -g, -g, row, col);
            ElevV(ax, ay, az, g, -g, row, col);
            ElevV(ax, ay, az, g, g, row, col);
            ElevV(ax, ay, az, -g, g, row, col);
            Gl.glEnd();
        }

        /// <summary>
        /// Builds the quad b, b+u·w, b+u·w+v·h, b+v·h from the anchor. Texture coordinate (0,0)
        /// sits at the anchor, and the first uploaded row is the bitmap's top row, so the anchor is
        /// the text's top-left corner. The text is re-rasterized on every call and the bitmap is
        /// disposed at the end.
        /// </summary>
        private static void DrawWorldTextQuad(string val, string fontName, double modelSize, Color color,
                                              double ax, double ay, double az,
                                              double ux, double uy, double uz,
                                              double vx, double vy, double vz,
                                              bool selectedOutline)
        {
            // A non-positive size falls back to 0.2 model units.
            if (modelSize <= 1e-9) modelSize = 0.2;
            Bitmap bmp = RasterizeText(val ?? "", fontName);
            if (bmp == null) return;
            try
            {
                // Bitmap pixels are scaled by modelSize / 64. For example, a 200×75 bitmap at size
                // 0.2 gives a quad 0.625 wide and about 0.234 high.
                double wx = modelSize * bmp.Width / TextRasterPx;
                double hy = modelSize * bmp.Height / TextRasterPx;
                if (wx < 1e-9 || hy < 1e-9) return;

                double bx = ax, by = ay, bz = az;
                double ax2 = bx + ux * wx, ay2 = by + uy * wx, az2 = bz + uz * wx;
                double cx2 = ax2 + vx * hy, cy2 = ay2 + vy * hy, cz2 = az2 + vz * hy;
                double dx2 = bx + vx * hy, dy2 = by + vy * hy, dz2 = bz + vz * hy;

                // Uploading also binds the shared texture, which the quad below samples.
                UploadTextTexture(bmp);
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_ALPHA_TEST);
                // Discards nearly transparent texels, so the bitmap's clear background writes
                // neither colour nor depth around the glyphs.
                Gl.glAlphaFunc(Gl.GL_GREATER, 0.08f);
                // Nudge glyph texels toward the viewer so they win depth against
                // co-planar plate surfaces.
                Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
                Gl.glPolygonOffset(-1.5f, -1.5f);
                // MODULATE multiplies the white glyphs by the vertex colour, giving tinted text
                // with the bitmap's alpha. A colour with alpha 0 is treated as opaque.
                Gl.glTexEnvi(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_MODULATE);
                Gl.glColor4ub(color.R, color.G, color.B, color.A == 0 ? (byte)255 : color.A);
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0f, 0f); V(bx, by, bz);
                Gl.glTexCoord2f(1f, 0f); V(ax2, ay2, az2);
                Gl.glTexCoord2f(1f, 1f); V(cx2, cy2, cz2);
                Gl.glTexCoord2f(0f, 1f); V(dx2, dy2, dz2);
                Gl.glEnd();
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glDisable(Gl.GL_ALPHA_TEST);
                Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);

                if (selectedOutline)
                {
                    // Passes 1 as the selected flag, as DrawLineSet does for its selected batch,
                    // to get the selection colour and dashes for the outline.
                    StrokeEntity(1, null, 0);
                    Gl.glBegin(Gl.GL_LINE_LOOP);
                    V(bx, by, bz);
                    V(ax2, ay2, az2);
                    V(cx2, cy2, cz2);
                    V(dx2, dy2, dz2);
                    Gl.glEnd();
                    Gl.glDisable(Gl.GL_LINE_STIPPLE);
                }
            }
            finally
            {
                try { bmp.Dispose(); } catch { }
            }
        }

        private static void DrawFloorGrip(double ax, double ay, double az, double modelSize)
        {
            // Square grip centred on the anchor in the horizontal plane, with the same half-size
            // rule as the elevation grip.
            double g = Math.Max(0.03, modelSize * 0.12);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glColor4ub(0, 120, 215, 230);
            Gl.glBegin(Gl.GL_QUADS);
            V(ax - g, ay - g, az);
            V(ax + g, ay - g, az);
            V(ax + g, ay + g, az);
            V(ax - g, ay + g, az);
            Gl.glEnd();
        }

        private static Bitmap RasterizeText(string val, string fontName)
        {
            // A blank font name uses the fallback font. If creating the named font throws, the
            // fallback is used as well.
            if (string.IsNullOrWhiteSpace(fontName)) fontName = "Tahoma";
            Font font = null;
            try
            {
                try { font = new Font(fontName, TextRasterPx, FontStyle.Regular, GraphicsUnit.Pixel); }
                catch { font = new Font("Tahoma", TextRasterPx, FontStyle.Regular, GraphicsUnit.Pixel); }

                SizeF sz;
                // A 1×1 scratch bitmap provides a Graphics object for measuring, so the output
                // bitmap can be sized to the text.
                using (var probe = new Bitmap(1, 1, PixelFormat.Format32bppArgb))
                using (var g = Graphics.FromImage(probe))
                    sz = g.MeasureString(string.IsNullOrEmpty(val) ? " " : val, font);

                // Measured sizes are rounded up, with a minimum of 1 px, so the bitmap is never
                // empty.
                int w = Math.Max(1, (int)Math.Ceiling(sz.Width));
                int h = Math.Max(1, (int)Math.Ceiling(sz.Height));
                var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(bmp))
                {
                    // White text on a transparent background lets the caller tint it through
                    // texture modulation.
                    g.Clear(Color.Transparent);
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    using (var br = new SolidBrush(Color.White))
                        g.DrawString(string.IsNullOrEmpty(val) ? " " : val, font, br, 0, 0);
                }
                return bmp;
            }
            catch
            {
                // Any failure returns null, and the caller then draws nothing. On success the
                // caller owns and disposes the bitmap.
                return null;
            }
            finally
            {
                if (font != null) { try { font.Dispose(); } catch { } }
            }
        }

        /// <summary>
        /// Viewport pile list: footings are visible whenever the model has foundations,
        /// independent of the plan-selected footing elevation.
        /// </summary>
        public static void DrawPiles(Vector3 origin)
        {
            // Separate entry point from Draw. It returns when the footing-hidden flag is nonzero
            // or footings are switched off. Pile vertices bypass V, so _drawZBias never applies
            // here.
            if (Myglobals.NotInVeiwFooting != 0 || !GlVisibility.Footings) return;
            var piles = StructuralModelStore.Instance.Model.PileFoundations;
            if (piles == null || piles.Count < 1) return;

            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_DEPTH_BUFFER_BIT |
                            Gl.GL_ENABLE_BIT | Gl.GL_POLYGON_BIT);
            Gl.glPushMatrix();
            try
            {
                Gl.glTranslatef(origin.X, origin.Y, origin.Z);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(1);
                Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
                // Pulls pile faces slightly toward the viewer so caps win depth against coincident
                // slab faces.
                Gl.glPolygonOffset(-1.5f, -1.5f);

                for (int i = 1; i <= piles.Count; i++)
                {
                    StructuralPileFoundation pile = piles[i];
                    // Definition entries are skipped. So are piles tied to an in-range shell whose
                    // visible flag is nonzero, the same flag ComputeDrawZBias uses.
                    if (pile == null || pile.IsDefinition) continue;
                    if (pile.ShellIndex > 0 && pile.ShellIndex <= StructuralModelAnalysisBridge.GetShellCount()
                        && StructuralModelAnalysisBridge.GetShellVisible(pile.ShellIndex) != 0)
                        continue;

                    double refX, refY, zMid;
                    if (!PileFoundationGeometry.TryOrigin(pile, out refX, out refY, out zMid)) continue;
                    // The solid runs from the cap top at zMid down past the cap bottom by the pile
                    // length, which is at least 0.05. For example, zMid 0, cap bottom −0.6 and
                    // length 10 give a bottom at −10.6.
                    double capTop = zMid;
                    double capBot = PileFoundationGeometry.CapBottomZ(pile, zMid);
                    double pileLen = Math.Max(0.05, pile.PileLength);
                    double pileBot = capBot - pileLen;

                    // One solid is drawn per pile centre the geometry helper returns, all sharing
                    // the same top and bottom.
                    List<PileCenter> centers = PileFoundationGeometry.Centers(pile, refX, refY);
                    for (int k = 0; k < centers.Count; k++)
                        DrawPileSolid(pile, centers[k].X, centers[k].Y, capTop, pileBot);
                }
            }
            catch { }
            finally
            {
                Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);
                Gl.glPopMatrix();
                Gl.glPopAttrib();
            }
        }

        private static void DrawPileSolid(StructuralPileFoundation item, double x, double y, double top, double bot)
        {
            // PileSize is floored at 0.02, so the half-width is at least 0.01. Shape 1 draws a
            // square with 4 segments; any other value draws a 20-segment circle.
            double half = Math.Max(0.02, item.PileSize) * 0.5;
            double theta = item.AngleDeg * Math.PI / 180.0;
            double ct = Math.Cos(theta);
            double st = Math.Sin(theta);
            bool circle = item.PileShape != 1;
            int seg = circle ? 20 : 4;

            Gl.glColor4d(0.72, 0.42, 0.18, 1.0);
            // seg + 1 vertex pairs close the side wall, because the last k repeats the first
            // corner or angle.
            Gl.glBegin(Gl.GL_QUAD_STRIP);
            for (int k = 0; k <= seg; k++)
            {
                double lx, ly;
                PileLocal(item, half, k, seg, out lx, out ly);
                double wx = x + lx * ct - ly * st;
                double wy = y + lx * st + ly * ct;
                Gl.glVertex3d(wx, top, -wy);
                Gl.glVertex3d(wx, bot, -wy);
            }
            Gl.glEnd();

            // The top cap is lighter and the bottom cap darker, followed by dark outline loops at
            // both ends.
            DrawPileDisk(item, x, y, top, half, ct, st, seg, 0.78, 0.48, 0.22);
            DrawPileDisk(item, x, y, bot, half, ct, st, seg, 0.55, 0.30, 0.12);

            Gl.glColor4d(0.35, 0.18, 0.06, 1.0);
            Gl.glLineWidth(1.25f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int k = 0; k < seg; k++)
            {
                double lx, ly;
                PileLocal(item, half, k, seg, out lx, out ly);
                Gl.glVertex3d(x + lx * ct - ly * st, top, -(y + lx * st + ly * ct));
            }
            Gl.glEnd();
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int k = 0; k < seg; k++)
            {
                double lx, ly;
                PileLocal(item, half, k, seg, out lx, out ly);
                Gl.glVertex3d(x + lx * ct - ly * st, bot, -(y + lx * st + ly * ct));
            }
            Gl.glEnd();
        }

        private static void DrawPileDisk(StructuralPileFoundation item, double x, double y, double z,
                                        double half, double c, double s, int seg,
                                        double r, double g, double b)
        {
            Gl.glColor4d(r, g, b, 1.0);
            // Fan from the centre, running k from 0 to seg so the last triangle closes back on the
            // first rim vertex.
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            Gl.glVertex3d(x, z, -y);
            for (int k = 0; k <= seg; k++)
            {
                double lx, ly;
                PileLocal(item, half, k, seg, out lx, out ly);
                Gl.glVertex3d(x + lx * c - ly * s, z, -(y + lx * s + ly * c));
            }
            Gl.glEnd();
        }

        private static void PileLocal(StructuralPileFoundation item, double half, int k, int seg,
                                      out double lx, out double ly)
        {
            // Square corners run counterclockwise: (−,−), (+,−), (+,+), (−,+). k % 4 maps k = 4
            // back to the first corner.
            if (item.PileShape == 1)
            {
                int corner = k % 4;
                double[] dx = { -half, half, half, -half };
                double[] dy = { -half, -half, half, half };
                lx = dx[corner];
                ly = dy[corner];
            }
            else
            {
                // Circle rim angle is k·2π/seg. For example, k = 5 with seg = 20 gives π/2.
                double ang = k * (Math.PI * 2.0 / seg);
                lx = half * Math.Cos(ang);
                ly = half * Math.Sin(ang);
            }
        }

        private static void UploadTextTexture(Bitmap bmp)
        {
            // The texture name is generated lazily on first use in the current GL context and then
            // reused for every text.
            if (_textTexId == 0)
                Gl.glGenTextures(1, out _textTexId);

            // 32bppArgb data is laid out in memory as B, G, R, A on little-endian machines, which
            // is why the upload below uses GL_BGRA.
            BitmapData data = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format32bppArgb);
            try
            {
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, _textTexId);
                // Both filters are linear and no mipmaps are built. A mipmapping minification
                // filter would leave this single-level texture incomplete.
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP);
                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA,
                    bmp.Width, bmp.Height, 0, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, data.Scan0);
            }
            finally
            {
                // Unlocking in finally keeps the bitmap usable for disposal even if the upload
                // throws.
                bmp.UnlockBits(data);
            }
        }
    }
}
