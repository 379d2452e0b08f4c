/*
 * Draws the loads and joint results of the selected load pattern onto the structural model with
 * fixed-function OpenGL, and paints their value labels. Draw runs first in a frame. It computes
 * one scale per category (forces, moments, shell loads, displacements, rotations) so that the
 * largest value in each draws ShellExtrudeTargetM long. It then draws arrows, moment arcs,
 * temperature ticks and shell extrusions, and queues a world-space anchor for each value label in
 * _labels. DrawOverlay runs after Draw with the same camera. It projects those anchors to screen,
 * writes the text into a GDI+ bitmap and blits it over the viewport as one textured quad. Every
 * model point passes through EmitGl, which swaps model Y and Z into display axes; DrawStickModel
 * is a separate, simpler pass that draws visible frames as plain lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using Tao.OpenGl;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Nodal force / moment load arrows and point displacements (replaces legacy Draw_Power).
    /// </summary>
    internal static class GlLoads
    {
        /// <summary>
        /// Spacing in model units between arrow stations along a distributed frame load (see
        /// CountStations). It also scales how far moment and rotation labels sit from the joint
        /// along their axis.
        /// </summary>
        private const double ArrowSpacingM = 0.4;
        /// <summary>
        /// Head-length factor. It sets the minimum force-arrow head size (0.28 × 0.55 = 0.154) and
        /// makes a moment arc's head 0.28 of the arc radius.
        /// </summary>
        private const double ArrowHeadAlong = 0.28;
        /// <summary>
        /// Half-width factor for arrow heads: DrawArrowHeadAtTip never makes a head's half-width
        /// smaller than 0.12 × 0.7 = 0.084.
        /// </summary>
        private const double ArrowHeadSide = 0.12;
        /// <summary>
        /// Target drawn length in model units for the largest magnitude of each category. The scale
        /// is this value divided by that magnitude, so forces, moments, displacements, rotations
        /// and shell loads each peak at 1.5 units after scaling.
        /// </summary>
        private const double ShellExtrudeTargetM = 1.5;

        /// <summary>
        /// Label anchors queued during Draw and read by DrawOverlay. Draw clears the list on every
        /// call, so only labels from the latest Draw are painted, and an overlay drawn before any
        /// Draw paints nothing.
        /// </summary>
        private static readonly List<LoadLabel> _labels = new List<LoadLabel>(256);

        /// <summary>
        /// One queued label: the model-space anchor point and the value text, already formatted for
        /// display.
        /// </summary>
        private struct LoadLabel
        {
            public double Ax, Ay, Az;
            public string Text;
            public Color Color;
        }

        /// <summary>
        /// OpenGL texture name for the label overlay. Zero means it has not been generated yet;
        /// UploadAndBlit creates it on first use and reuses it afterwards.
        /// </summary>
        private static int _texId;
        /// <summary>
        /// Size of the storage last allocated for _texId. UploadAndBlit compares these with the
        /// bitmap to choose between reallocating and updating in place.
        /// </summary>
        private static int _texW;
        private static int _texH;

        /// <summary>
        /// True when no analysis diagram is active, TahreekMaskat3d is zero and DrawDiagram is not
        /// 3, and at least one of these holds: Frame.ShowPower is 1, Joint.ShowPower is non-zero,
        /// or shell display is 1. The negated pair is the same as "Frame.ShowPower == 1 or
        /// Joint.ShowPower != 0".
        /// </summary>
        public static bool IsActive =>
            !GlAnalysisDiagram.IsActive
            && Myglobals.TahreekMaskat3d == 0.0
            && Myglobals.DrawDiagram != 3
            && (!(Frame.ShowPower != 1 && Joint.ShowPower == 0)
                || StructuralModelAnalysisBridge.GetShellShowPower() == 1);

        // Hides value labels while the user is interacting with any view
        // (viewport drag, mouse wheel, view-cube animation). Arrows, extrusions
        // and moment symbols still draw; labels return when the interaction ends.
        private static bool SuppressValueLabels
        {
            get { return MainClass.InteractivePreview || GlViewCube.IsAnimating; }
        }

        /// <summary>
        /// Draws each visible frame that the preview scope allows as one blue line between its two
        /// joints, shifted by screenPos. Shear-wall median surfaces and selection highlights from
        /// GlAnalysisDiagram are added, and an exception from either helper is swallowed so the
        /// other drawing still happens.
        /// </summary>
        public static void DrawStickModel(ShadowEngine.Vector3 screenPos)
        {
            if (!IsActive) return;
            // Records whether glPushMatrix ran, so finally pops the modelview matrix only when it
            // was pushed; the attribute stack is popped in every case.
            bool pushed = false;
            try
            {
                // Saving colour, enable, depth and line state lets glPopAttrib in finally undo the
                // lighting, texture, depth and smoothing changes made below.
                Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);

                Gl.glPushMatrix();
                pushed = true;
                // The offset is applied in display coordinates, because EmitGl has already swapped
                // the axes of every vertex drawn under this matrix.
                Gl.glTranslatef((float)screenPos.X, (float)screenPos.Y, (float)screenPos.Z);

                // Called before glBegin, because only vertex data may be issued between glBegin
                // and glEnd, and the helper may change GL state.
                try { GlAnalysisDiagram.DrawShearWallMedianSurfaces(); } catch { }

                Gl.glLineWidth(2.0f);
                Gl.glColor3ub(0, 0, 255);
                Gl.glBegin(Gl.GL_LINES);
                int c = StructuralModelAnalysisBridge.GetFrameCount();
                // Frame indices are 1-based and run up to the count inclusive. A frame is drawn
                // only if it passes both the load-visibility filter and GlPreviewScope.
                for (int i = 1; i <= c; i++)
                {
                    if (!FrameVisibleForLoads(i))
                        continue;
                    if (!GlPreviewScope.IsFrameAllowed(i))
                        continue;
                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                    EmitGl(StructuralModelAnalysisBridge.GetX(j1), StructuralModelAnalysisBridge.GetY(j1), StructuralModelAnalysisBridge.GetZ(j1));
                    EmitGl(StructuralModelAnalysisBridge.GetX(j2), StructuralModelAnalysisBridge.GetY(j2), StructuralModelAnalysisBridge.GetZ(j2));
                }
                Gl.glEnd();
                // Runs after glEnd so the helper can set its own state and open its own
                // primitives.
                try { GlAnalysisDiagram.DrawStickSelectionHighlights(); } catch { }
            }
            catch { }
            finally
            {
                if (pushed) Gl.glPopMatrix();
                Gl.glPopAttrib();
            }
        }

        /// <summary>
        /// Draws every load kind that is switched on for the selected pattern and queues value
        /// labels for DrawOverlay. It uses the five scales computed up front and restores all GL
        /// state it changes.
        /// </summary>
        public static void Draw()
        {
            // The queue is cleared before any early return, so when loads are hidden or the view
            // is moving, the overlay finds nothing stale to paint.
            _labels.Clear();
            // During viewport interaction nothing is drawn at all, unlike SuppressValueLabels,
            // which hides only the text.
            if (GlAxesAndGrid.IsViewInteracting)
                return;
            if (Myglobals.TahreekMaskat3d != 0.0)
                return;
            if (Myglobals.DrawDiagram == 3)
                return;
            // Joint.ShowPower is a mode value: 1 shows applied joint loads and 2 shows joint
            // displacement results, so the two are never on together.
            bool showFramePower = Frame.ShowPower == 1;
            bool showJointPower = Joint.ShowPower == 1;
            bool showJointDisplacement = Joint.ShowPower == 2;
            bool showShellPower = StructuralModelAnalysisBridge.GetShellShowPower() == 1;
            if (!showFramePower && !showJointPower && !showJointDisplacement && !showShellPower)
                return;

            // Each scale is ShellExtrudeTargetM divided by the largest magnitude of its category
            // in the selected pattern, or 1.0 when everything in it is zero.
            double forceScale = ComputeForceScale();
            double momentScale = ComputeMomentScale();
            double shellLoadScale = ComputeShellLoadScale();
            double dispScale = ComputeDisplacementScale();
            double rotScale = ComputeRotationScale();
            // Every drawn magnitude is multiplied by one of these scales, so a non-positive scale
            // is replaced by 1.0.
            if (forceScale <= 0.0) forceScale = 1.0;
            if (momentScale <= 0.0) momentScale = 1.0;
            if (shellLoadScale <= 0.0) shellLoadScale = 1.0;
            if (dispScale <= 0.0) dispScale = 1.0;
            if (rotScale <= 0.0) rotScale = 1.0;

            // Saves every attribute group changed here or in the helpers, including the cull-face
            // disable in DrawShellLoadExtrusion and the line widths. The finally block pops them
            // even if drawing throws.
            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_POLYGON_BIT | Gl.GL_LIGHTING_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_ENABLE_BIT);
            try
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
                // Loads do not write depth: nearer geometry still occludes them,
                // but load arrows on the same plane stay visible.
                Gl.glDepthMask(Gl.GL_FALSE);

                // Temperature loads take precedence over mechanical ones: when
                // Frame.WantsTemperatureLoads is set, span forces and moments are not drawn in
                // this pass.
                if (showFramePower)
                {
                    if (Frame.WantsTemperatureLoads)
                        DrawFrameTemperatureLoads();
                    else if (Frame.WantsSpanMechanicalLoads)
                    {
                        Gl.glColor4f(0.95f, 0.15f, 0.75f, 0.95f);
                        DrawFrameLoads(forceScale, momentScale);
                    }
                }

                // Joint loads are drawn independently of frame loads; DrawJointLoads itself
                // narrows to forces or moments when frame loads are also shown.
                if (showJointPower)
                    DrawJointLoads(forceScale, momentScale);
                if (showJointDisplacement)
                    DrawJointDisplacements(dispScale, rotScale);

                // Shells show either their temperature loads or their mechanical loads, never both
                // in one pass.
                if (showShellPower)
                {
                    if (Shell.WantsTemperatureLoads)
                        DrawShellTemperatureLoads();
                    else
                        DrawShellLoads(shellLoadScale);
                }
            }
            finally
            {
                // Depth writes are turned back on before the pop; GL_DEPTH_BUFFER_BIT also
                // restores the saved mask.
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glPopAttrib();
            }
        }

        /// <summary>
        /// Paints the labels queued by the latest Draw as 2D text over a vw × vh viewport. It must
        /// run after Draw and with the same camera, because each anchor is projected through GlPick
        /// at paint time.
        /// </summary>
        public static void DrawOverlay(int vw, int vh)
        {
            // A viewport under 2 pixels in either dimension, or an empty queue, exits before any
            // bitmap is allocated.
            if (vw < 2 || vh < 2 || _labels.Count == 0)
                return;
            if (SuppressValueLabels)
                return;
            // Nothing is painted unless at least one of the load-display or value-display flags is
            // on; all six are checked together.
            if (Frame.ShowPowerValue != 1 && Joint.ShowPowerValue != 1
                && Frame.ShowPower != 1 && Joint.ShowPower != 1 && Joint.ShowPower != 2
                && StructuralModelAnalysisBridge.GetShellShowPower() != 1)
                return;

            // A full-viewport ARGB bitmap is built on each call and disposed at the end of the
            // using block. It starts fully transparent, so after blending only the text covers the
            // scene.
            using (Bitmap bmp = new Bitmap(vw, vh, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // Font size in pixels comes from TheFontSize when it is positive; otherwise 11
                    // px is used.
                    float fs = Myglobals.TheFontSize > 0 ? Myglobals.TheFontSize : 11f;
                    using (Font fnt = new Font("Tahoma", fs, FontStyle.Bold, GraphicsUnit.Pixel))
                    {
                        for (int i = 0; i < _labels.Count; i++)
                        {
                            LoadLabel L = _labels[i];
                            // Anchors that GlPick cannot project to client coordinates are
                            // skipped.
                            if (!GlPick.TryProjectDraderexToClient(L.Ax, L.Ay, L.Az, out float px, out float py))
                                continue;
                            // A 40-pixel margin keeps anchors just outside the viewport, since
                            // their text can still reach into view; anchors farther out are
                            // dropped.
                            if (px < -40 || py < -40 || px > vw + 40 || py > vh + 40)
                                continue;
                            SizeF sz = g.MeasureString(L.Text, fnt);
                            // Text goes up and to the right of its anchor: 4 px right, with its
                            // bottom edge 2 px above the anchor. For example, anchor (100, 50)
                            // with a string 13 px high is drawn at (104, 35).
                            float drawX = px + 4f;
                            float drawY = py - sz.Height - 2f;
                            using (SolidBrush br = new SolidBrush(Color.Black))
                            {
                                g.DrawString(L.Text, fnt, br, drawX, drawY);
                            }
                        }
                    }
                    // The bitmap is uploaded once, after every label has been rasterized into it.
                    UploadAndBlit(bmp, vw, vh);
                }
            }
        }

        /// <summary>
        /// Copies the label bitmap into a reusable texture and draws it as a screen-aligned quad
        /// over the whole viewport. Depth testing is off and alpha blending is on, so text covers
        /// the scene and transparent pixels let it show through.
        /// </summary>
        private static void UploadAndBlit(Bitmap bmp, int vw, int vh)
        {
            // Locking exposes the pixel rows at data.Scan0 for the texture upload; finally unlocks
            // the bitmap even if a GL call throws.
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                if (_texId == 0)
                {
                    int[] tex = new int[1];
                    Gl.glGenTextures(1, tex);
                    _texId = tex[0];
                }
                // Linear filtering with clamped edges. The quad maps texels one-to-one to pixels,
                // and clamping keeps edge texels from wrapping to the opposite side.
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, _texId);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP);
                // Texture storage is reallocated only when the viewport size changes; otherwise
                // glTexSubImage2D overwrites the existing texture in place.
                if (_texW != bmp.Width || _texH != bmp.Height)
                {
                    // GL_BGRA_EXT matches the byte order in which GDI+ Format32bppArgb stores
                    // pixels (blue, green, red, alpha), so no channel swap is needed.
                    Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, bmp.Width, bmp.Height, 0,
                        Gl.GL_BGRA_EXT, Gl.GL_UNSIGNED_BYTE, data.Scan0);
                    _texW = bmp.Width; _texH = bmp.Height;
                }
                else
                {
                    Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, 0, bmp.Width, bmp.Height, Gl.GL_BGRA_EXT, Gl.GL_UNSIGNED_BYTE, data.Scan0);
                }

                Gl.glPushAttrib(Gl.GL_TEXTURE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                // Depth testing is off so the label layer is never hidden by scene geometry.
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, _texId);
                Gl.glColor4f(1f, 1f, 1f, 1f);
                // Both the projection and modelview matrices are pushed here and popped below, and
                // the mode ends on modelview, so the caller's 3D camera is unchanged after the
                // blit.
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPushMatrix();
                Gl.glLoadIdentity();
                // The top edge is 0 and the bottom edge is vh, so y grows downward as in the
                // bitmap. Bitmap row 0 (texture t = 0) therefore lands at the top of the viewport
                // without flipping.
                Gl.glOrtho(0, vw, vh, 0, -1, 1);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPushMatrix();
                Gl.glLoadIdentity();
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0, 0); Gl.glVertex2f(0, 0);
                Gl.glTexCoord2f(1, 0); Gl.glVertex2f(bmp.Width, 0);
                Gl.glTexCoord2f(1, 1); Gl.glVertex2f(bmp.Width, bmp.Height);
                Gl.glTexCoord2f(0, 1); Gl.glVertex2f(0, bmp.Height);
                Gl.glEnd();
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                // Unbinding before the attribute pop leaves no overlay texture bound for later
                // drawing.
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glPopAttrib();
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }

        /// <summary>
        /// Forces and moments are scaled separately, so a large moment does not shrink the force
        /// arrows.
        /// </summary>
        private static double ComputeForceScale() => ComputeScaleFromValues(CollectForceMaxAbs());
        private static double ComputeMomentScale() => ComputeScaleFromValues(CollectMomentMaxAbs());

        /// <summary>
        /// Example: a largest force of 20000 gives a scale of 1.5 / 20000 = 7.5e-5, so that force
        /// draws 1.5 units long. A maximum below 1e-12 returns 1.0 instead of dividing by almost
        /// zero.
        /// </summary>
        private static double ComputeScaleFromValues(double maxAbs)
        {
            if (maxAbs < 1e-12)
                return 1.0;
            return ShellExtrudeTargetM / maxAbs;
        }

        /// <summary>
        /// Largest absolute force in the selected pattern among the same loads that Draw shows, so
        /// the scale fits what is actually visible.
        /// </summary>
        private static double CollectForceMaxAbs()
        {
            double m = 0;
            int pat = Myglobals.SelectedLoadPatterntoShow;
            // Frame span loads count only when Frame.IncludeSpanLoad(false) admits forces. Type 2
            // entries are moments; they are skipped here and collected by CollectMomentMaxAbs.
            if (Frame.IncludeSpanLoad(false))
            {
                int nf = StructuralModelAnalysisBridge.GetFrameCount();
                for (int i = 1; i <= nf; i++)
                {
                    if (!FrameVisibleForLoads(i)) continue;
                    for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameLoadPNumber(i); k++)
                    {
                        if (StructuralModelAnalysisBridge.GetFrameLoadPPattern(i, k) != pat) continue;
                        if (StructuralModelAnalysisBridge.GetFrameLoadPType(i, k) == 2) continue;
                        m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadPValue(i, k)));
                    }
                    for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameLoadDNumber(i); k++)
                    {
                        if (StructuralModelAnalysisBridge.GetFrameLoadDPattern(i, k) != pat) continue;
                        if (StructuralModelAnalysisBridge.GetFrameLoadDType(i, k) == 2) continue;
                        // Uses the same direction factor and uniform part as DrawFrameLoads, and
                        // checks all four stored end values. Example: value 3, uniform 2 and
                        // factor 1 give |3 × 1 + 2| = 5.
                        double factor = FrameLoadDirections.DistributedDisplayScale(i, StructuralModelAnalysisBridge.GetFrameLoadDDirection(i, k));
                        double uni = StructuralModelAnalysisBridge.GetFrameLoadDUniform(i, k) * factor;
                        m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDValue1(i, k) * factor + uni));
                        m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDValue2(i, k) * factor + uni));
                        m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDValue3(i, k) * factor + uni));
                        m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDValue4(i, k) * factor + uni));
                    }
                }
            }
            // Joint forces are included under the same condition DrawJointLoads uses for
            // showForces (with joint loads shown and either frame loads off or LoadDisplayMode 0),
            // so the scale and the drawing agree.
            if (Joint.ShowPower == 1 && (Frame.ShowPower != 1 || Frame.LoadDisplayMode == 0))
            {
                int nj = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 1; i <= nj; i++)
                {
                    m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetPowerX(i, pat)));
                    m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetPowerY(i, pat)));
                    m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetPowerZ(i, pat)));
                }
            }
            return m;
        }

        /// <summary>
        /// Mirror of CollectForceMaxAbs for moment-type entries (type 2) and joint moments, so
        /// moment arcs get their own scale.
        /// </summary>
        private static double CollectMomentMaxAbs()
        {
            double m = 0;
            int pat = Myglobals.SelectedLoadPatterntoShow;
            if (Frame.IncludeSpanLoad(true))
            {
                int nf = StructuralModelAnalysisBridge.GetFrameCount();
                for (int i = 1; i <= nf; i++)
                {
                    if (!FrameVisibleForLoads(i)) continue;
                    for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameLoadPNumber(i); k++)
                    {
                        if (StructuralModelAnalysisBridge.GetFrameLoadPPattern(i, k) != pat) continue;
                        if (StructuralModelAnalysisBridge.GetFrameLoadPType(i, k) != 2) continue;
                        m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadPValue(i, k)));
                    }
                    for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameLoadDNumber(i); k++)
                    {
                        if (StructuralModelAnalysisBridge.GetFrameLoadDPattern(i, k) != pat) continue;
                        if (StructuralModelAnalysisBridge.GetFrameLoadDType(i, k) != 2) continue;
                        double factor = FrameLoadDirections.DistributedDisplayScale(i, StructuralModelAnalysisBridge.GetFrameLoadDDirection(i, k));
                        double uni = StructuralModelAnalysisBridge.GetFrameLoadDUniform(i, k) * factor;
                        m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDValue1(i, k) * factor + uni));
                        m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDValue2(i, k) * factor + uni));
                        m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDValue3(i, k) * factor + uni));
                        m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadDValue4(i, k) * factor + uni));
                    }
                }
            }
            // Matches the showMoments condition in DrawJointLoads, with LoadDisplayMode 1
            // selecting moments when frame loads are also shown.
            if (Joint.ShowPower == 1 && (Frame.ShowPower != 1 || Frame.LoadDisplayMode == 1))
            {
                int nj = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 1; i <= nj; i++)
                {
                    m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetMomentXx(i, pat)));
                    m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetMomentYy(i, pat)));
                    m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetMomentZz(i, pat)));
                }
            }
            return m;
        }

        /// <summary>
        /// Returns false when the frame's visible code is non-zero (0 means shown), or when its
        /// type is 1, 2 or 3 and the matching NotInVeiwBeam, NotInVeiwColumn or NotInVeiwBrace flag
        /// is set. Frames of any other type pass.
        /// </summary>
        private static bool FrameVisibleForLoads(int i)
        {
            if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0) return false;
            int ft = StructuralModelAnalysisBridge.GetFrameType(i);
            if (ft == 1 && Myglobals.NotInVeiwBeam != 0) return false;
            if (ft == 2 && Myglobals.NotInVeiwColumn != 0) return false;
            if (ft == 3 && Myglobals.NotInVeiwBrace != 0) return false;
            return true;
        }

        /// <summary>
        /// For each visible frame, draws the selected pattern's point loads at their positions
        /// along the member. Distributed loads become rows of arrows or moment arcs, with forces
        /// joined by an outline through their arrow tails. Labels are queued when frame values are
        /// enabled.
        /// </summary>
        private static void DrawFrameLoads(double forceScale, double momentScale)
        {
            if (!Frame.WantsSpanMechanicalLoads) return;
            int pat = Myglobals.SelectedLoadPatterntoShow;
            // Labels are queued only when frame values are on and no view interaction is in
            // progress.
            bool showVal = Frame.ShowPowerValue == 1 && !SuppressValueLabels;
            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nf; i++)
            {
                if (!FrameVisibleForLoads(i)) continue;
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                double x1 = StructuralModelAnalysisBridge.GetX(j1), y1 = StructuralModelAnalysisBridge.GetY(j1), z1 = StructuralModelAnalysisBridge.GetZ(j1);
                double x2 = StructuralModelAnalysisBridge.GetX(j2), y2 = StructuralModelAnalysisBridge.GetY(j2), z2 = StructuralModelAnalysisBridge.GetZ(j2);
                double frameLen = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1) + (z2 - z1) * (z2 - z1));
                // A frame whose joints coincide gives no direction along which to place loads, so
                // it is skipped.
                if (frameLen < 1e-9) continue;

                for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameLoadPNumber(i); k++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameLoadPPattern(i, k) != pat) continue;
                    bool moment = StructuralModelAnalysisBridge.GetFrameLoadPType(i, k) == 2;
                    // IncludeSpanLoad filters by kind: true asks about moments, false about
                    // forces.
                    if (!Frame.IncludeSpanLoad(moment)) continue;
                    double ux, uy, uz;
                    // A load whose direction code does not resolve to a non-zero unit vector is
                    // not drawn.
                    if (!ResolveLoadDirection(i, StructuralModelAnalysisBridge.GetFrameLoadPDirection(i, k), out ux, out uy, out uz))
                        continue;
                    int loadDir = StructuralModelAnalysisBridge.GetFrameLoadPDirection(i, k);
                    // The distance is a fraction of the frame length, measured from the first
                    // joint. For example, 0.25 on a frame from (0,0,0) to (4,0,0) places the load
                    // at (1,0,0).
                    double relDist = StructuralModelAnalysisBridge.GetFrameLoadPDistance(i, k);
                    double mag = StructuralModelAnalysisBridge.GetFrameLoadPValue(i, k);
                    double bx = x1 + relDist * (x2 - x1);
                    double by = y1 + relDist * (y2 - y1);
                    double bz = z1 + relDist * (z2 - z1);
                    if (moment)
                    {
                        Gl.glColor4f(0.15f, 0.75f, 0.95f, 0.95f);
                        // The moment label sits along the axis at 0.35 of the scaled magnitude.
                        // For example, a scaled magnitude of 1.2 puts it 0.42 units from the load
                        // point.
                        DrawMomentSymbol(bx, by, bz, ux, uy, uz, momentScale * mag);
                        if (showVal)
                            QueueLabel(bx + ux * momentScale * mag * 0.35,
                                by + uy * momentScale * mag * 0.35,
                                bz + uz * momentScale * mag * 0.35,
                                mag, true);
                    }
                    else
                    {
                        Gl.glColor4f(0.95f, 0.15f, 0.75f, 0.95f);
                        // The arrow's tip is at the load point; its label is anchored at the outer
                        // end that ForceArrowOuter computes.
                        DrawFrameForceArrow(bx, by, bz, ux, uy, uz, forceScale * mag, loadDir);
                        if (showVal)
                        {
                            ForceArrowOuter(bx, by, bz, ux, uy, uz, forceScale * mag, loadDir, out double antipodeX, out double antipodeY, out double antipodeZ);
                            QueueLabel(antipodeX, antipodeY, antipodeZ, mag, false);
                        }
                    }
                }

                for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameLoadDNumber(i); k++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameLoadDPattern(i, k) != pat) continue;
                    bool moment = StructuralModelAnalysisBridge.GetFrameLoadDType(i, k) == 2;
                    if (!Frame.IncludeSpanLoad(moment)) continue;
                    double ux, uy, uz;
                    if (!ResolveLoadDirection(i, StructuralModelAnalysisBridge.GetFrameLoadDDirection(i, k), out ux, out uy, out uz))
                        continue;

                    int loadDir = StructuralModelAnalysisBridge.GetFrameLoadDDirection(i, k);
                    double dirFactor = FrameLoadDirections.DistributedDisplayScale(i, loadDir);
                    double universal = StructuralModelAnalysisBridge.GetFrameLoadDUniform(i, k) * dirFactor;
                    double d1 = StructuralModelAnalysisBridge.GetFrameLoadDDistance1(i, k);
                    double d2 = StructuralModelAnalysisBridge.GetFrameLoadDDistance2(i, k);
                    // Ends are ordered so d1 ≤ d2, and the values are swapped with them so each
                    // value stays at its own position. Example: d1 0.8 with value 5 and d2 0.2
                    // with value 3 become d1 0.2 with value 3 and d2 0.8 with value 5.
                    bool swapEnds = d2 < d1;
                    if (swapEnds)
                    {
                        double swapTmp = d1;
                        d1 = d2;
                        d2 = swapTmp;
                    }
                    double m1 = StructuralModelAnalysisBridge.GetFrameLoadDValue1(i, k) * dirFactor + universal;
                    double m2 = StructuralModelAnalysisBridge.GetFrameLoadDValue2(i, k) * dirFactor + universal;
                    if (swapEnds)
                    {
                        double mTmp = m1;
                        m1 = m2;
                        m2 = mTmp;
                    }
                    // Covered length in model units. For example, a load from 0.2 to 0.7 on a
                    // frame 2.0 long covers 1.0 and gets ceil(1.0 / 0.4) + 1 = 4 stations.
                    double loadSpanLen = Math.Max(0.0, (d2 - d1) * frameLen);
                    int nSt = CountStations(loadSpanLen);

                    if (moment)
                        Gl.glColor4f(0.15f, 0.75f, 0.95f, 0.95f);
                    else
                        Gl.glColor4f(0.95f, 0.15f, 0.75f, 0.95f);

                    // For forces, a line strip first joins the outer ends of all station arrows to
                    // trace the load profile; moments get no outline.
                    if (!moment)
                    {
                        Gl.glLineWidth(1.35f);
                        Gl.glBegin(Gl.GL_LINE_STRIP);
                        for (int u = 0; u < nSt; u++)
                        {
                            // t runs from 0 at d1 to 1 at d2, and position and value are both
                            // interpolated linearly between the two ends.
                            double t = nSt == 1 ? 0.0 : u / (nSt - 1.0);
                            double rel = d1 + (d2 - d1) * t;
                            double mag = m1 + (m2 - m1) * t;
                            double bx = x1 + rel * (x2 - x1);
                            double by = y1 + rel * (y2 - y1);
                            double bz = z1 + rel * (z2 - z1);
                            ForceArrowOuter(bx, by, bz, ux, uy, uz, forceScale * mag, loadDir, out double antipodeX, out double antipodeY, out double antipodeZ);
                            EmitGl(antipodeX, antipodeY, antipodeZ);
                        }
                        Gl.glEnd();
                    }

                    // Uses the same stations as the outline, so each arrow's tail meets the strip
                    // drawn above.
                    for (int u = 0; u < nSt; u++)
                    {
                        double t = nSt == 1 ? 0.0 : u / (nSt - 1.0);
                        double rel = d1 + (d2 - d1) * t;
                        double mag = m1 + (m2 - m1) * t;
                        double bx = x1 + rel * (x2 - x1);
                        double by = y1 + rel * (y2 - y1);
                        double bz = z1 + rel * (z2 - z1);
                        if (moment)
                            DrawMomentSymbol(bx, by, bz, ux, uy, uz, momentScale * mag);
                        else
                            DrawFrameForceArrow(bx, by, bz, ux, uy, uz, forceScale * mag, loadDir);
                    }

                    // One label per distributed load, at the midpoint of the loaded span, showing
                    // the mean of the two end values formatted as a per-length quantity.
                    if (showVal)
                    {
                        double midRel = 0.5 * (d1 + d2);
                        double midMag = 0.5 * (m1 + m2);
                        double mbx = x1 + midRel * (x2 - x1);
                        double mby = y1 + midRel * (y2 - y1);
                        double mbz = z1 + midRel * (z2 - z1);
                        if (moment)
                            QueueLabel(mbx + ux * momentScale * midMag * 0.35,
                                mby + uy * momentScale * midMag * 0.35,
                                mbz + uz * momentScale * midMag * 0.35,
                                midMag, true, false, true);
                        else
                        {
                            ForceArrowOuter(mbx, mby, mbz, ux, uy, uz, forceScale * midMag, loadDir, out double antipodeX, out double antipodeY, out double antipodeZ);
                            QueueLabel(antipodeX, antipodeY, antipodeZ, midMag, false, false, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each visible joint that has stored results for the selected pattern, draws
        /// translations as orange arrows along global X, Y and Z and rotations as purple arcs about
        /// those axes. They are scaled by dispScale and rotScale.
        /// </summary>
        private static void DrawJointDisplacements(double dispScale, double rotScale)
        {
            int pat = Myglobals.SelectedLoadPatterntoShow;
            bool showVal = Joint.ShowPowerValue == 1 && !SuppressValueLabels;
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= nj; i++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(i) != 0) continue;
                // Show only stored point results for the selected pattern. Do not
                // substitute pattern 1/any-pattern data; a blank pattern must
                // display an empty diagram (no synthetic results).
                if (!StructuralModelAnalysisBridge.HasAnyJointPatternDisplacement(i, pat))
                    continue;

                double x = StructuralModelAnalysisBridge.GetX(i);
                double y = StructuralModelAnalysisBridge.GetY(i);
                double z = StructuralModelAnalysisBridge.GetZ(i);
                double tx = StructuralModelAnalysisBridge.GetTranslationX(i, pat);
                double ty = StructuralModelAnalysisBridge.GetTranslationY(i, pat);
                double tz = StructuralModelAnalysisBridge.GetTranslationZ(i, pat);
                double rx = StructuralModelAnalysisBridge.GetRotationX(i, pat);
                double ry = StructuralModelAnalysisBridge.GetRotationY(i, pat);
                double rz = StructuralModelAnalysisBridge.GetRotationZ(i, pat);

                // Orange arrows = translation, purple arc symbols = rotation
                Gl.glColor4f(0.95f, 0.55f, 0.1f, 0.95f);
                // Components within 1e-12 of zero draw nothing. The arrow tip is at the joint and
                // the tail is at the joint minus axis × scaled value, which is where the label
                // goes. For example, tx = 0.01 with dispScale 100 gives a 1-unit arrow with its
                // tail at x − 1.
                if (Math.Abs(tx) > 1e-12)
                {
                    double magX = dispScale * tx;
                    DrawForceArrow(x, y, z, 1, 0, 0, magX);
                    if (showVal) QueueDisplacementLabel(x - 1.0 * magX, y - 0.0 * magX, z - 0.0 * magX, tx, false);
                }
                if (Math.Abs(ty) > 1e-12)
                {
                    double magY = dispScale * ty;
                    DrawForceArrow(x, y, z, 0, 1, 0, magY);
                    if (showVal) QueueDisplacementLabel(x - 0.0 * magY, y - 1.0 * magY, z - 0.0 * magY, ty, false);
                }
                if (Math.Abs(tz) > 1e-12)
                {
                    double magZ = dispScale * tz;
                    DrawForceArrow(x, y, z, 0, 0, 1, magZ);
                    if (showVal) QueueDisplacementLabel(x - 0.0 * magZ, y - 0.0 * magZ, z - 1.0 * magZ, tz, false);
                }

                Gl.glColor4f(0.85f, 0.25f, 0.9f, 0.95f);
                if (Math.Abs(rx) > 1e-12)
                {
                    DrawMomentSymbol(x, y, z, 1, 0, 0, rotScale * rx);
                    // Rotation labels sit along the rotation axis at the scaled value ×
                    // ArrowSpacingM. For example, a scaled rotation of 1.5 places the label 0.6
                    // units from the joint.
                    if (showVal) QueueDisplacementLabel(x + 1.0 * rotScale * rx * ArrowSpacingM, y + 0.0 * rotScale * rx * ArrowSpacingM, z + 0.0 * rotScale * rx * ArrowSpacingM, rx, true);
                }
                if (Math.Abs(ry) > 1e-12)
                {
                    DrawMomentSymbol(x, y, z, 0, 1, 0, rotScale * ry);
                    if (showVal) QueueDisplacementLabel(x + 0.0 * rotScale * ry * ArrowSpacingM, y + 1.0 * rotScale * ry * ArrowSpacingM, z + 0.0 * rotScale * ry * ArrowSpacingM, ry, true);
                }
                if (Math.Abs(rz) > 1e-12)
                {
                    DrawMomentSymbol(x, y, z, 0, 0, 1, rotScale * rz);
                    if (showVal) QueueDisplacementLabel(x + 0.0 * rotScale * rz * ArrowSpacingM, y + 0.0 * rotScale * rz * ArrowSpacingM, z + 1.0 * rotScale * rz * ArrowSpacingM, rz, true);
                }
            }
        }

        /// <summary>
        /// Rounds the raw value to three decimals with no unit conversion; for example, 0.01234
        /// becomes "0.012". Anything that rounds to zero is written as "0", so no negative-zero
        /// text appears.
        /// </summary>
        private static void QueueDisplacementLabel(double ax, double ay, double az, double raw, bool isRotation)
        {
            double rounded = Math.Round(raw, 3);
            string text = Math.Abs(rounded) < 1e-12 ? "0" : rounded.ToString("0.###");
            _labels.Add(new LoadLabel { Ax = ax, Ay = ay, Az = az, Text = text, Color = Color.Black });
        }

        private static double ComputeDisplacementScale()
        {
            // Outside displacement mode the scale is never used, so it returns 1.0 without
            // scanning joints.
            if (Joint.ShowPower != 2) return 1.0; // analysis results only
            double m = 0.0;
            int pat = Myglobals.SelectedLoadPatterntoShow;
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            // Largest absolute translation over visible joints for the selected pattern, turned
            // into a scale by ComputeScaleFromValues.
            for (int i = 1; i <= nj; i++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(i) != 0) continue;
                m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetTranslationX(i, pat)));
                m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetTranslationY(i, pat)));
                m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetTranslationZ(i, pat)));
            }
            return ComputeScaleFromValues(m);
        }

        private static double ComputeRotationScale()
        {
            // Same as ComputeDisplacementScale but for rotations, so arcs and translation arrows
            // scale separately.
            if (Joint.ShowPower != 2) return 1.0; // analysis results only
            double m = 0.0;
            int pat = Myglobals.SelectedLoadPatterntoShow;
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= nj; i++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(i) != 0) continue;
                m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetRotationX(i, pat)));
                m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetRotationY(i, pat)));
                m = Math.Max(m, Math.Abs(StructuralModelAnalysisBridge.GetRotationZ(i, pat)));
            }
            return ComputeScaleFromValues(m);
        }

        /// <summary>
        /// Draws joint forces as cyan arrows and joint moments as green arcs for the selected
        /// pattern. Each component is drawn along one of the display axes from the pattern's load
        /// coordinate system and the joint's local axes.
        /// </summary>
        private static void DrawJointLoads(double forceScale, double momentScale)
        {
            int pat = Myglobals.SelectedLoadPatterntoShow;
            bool showVal = Joint.ShowPowerValue == 1 && !SuppressValueLabels;
            // With frame loads also shown, LoadDisplayMode picks joint forces (0) or joint moments
            // (1); with frame loads off, both are shown.
            bool showForces = Frame.ShowPower != 1 || Frame.LoadDisplayMode == 0;
            bool showMoments = Frame.ShowPower != 1 || Frame.LoadDisplayMode == 1;
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= nj; i++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(i) != 0) continue;
                double x = StructuralModelAnalysisBridge.GetX(i);
                double y = StructuralModelAnalysisBridge.GetY(i);
                double z = StructuralModelAnalysisBridge.GetZ(i);
                double px = StructuralModelAnalysisBridge.GetPowerX(i, pat);
                double py = StructuralModelAnalysisBridge.GetPowerY(i, pat);
                double pz = StructuralModelAnalysisBridge.GetPowerZ(i, pat);
                double mx = StructuralModelAnalysisBridge.GetMomentXx(i, pat);
                double my = StructuralModelAnalysisBridge.GetMomentYy(i, pat);
                double mz = StructuralModelAnalysisBridge.GetMomentZz(i, pat);

                double l1x, l1y, l1z, l2x, l2y, l2z, l3x, l3y, l3z;
                // Resolves three display axes l1, l2, l3 from the load coordinate system for this
                // pattern and the joint's local axes mode and angles. px and mx draw along l1, py
                // and my along l2, pz and mz along l3.
                JointLoadCoordinateTransform.GetDisplayUnitAxes(
                    StructuralModelAnalysisBridge.GetLoadCoordinateSystem(i, pat),
                    StructuralModelAnalysisBridge.GetLocalAxesMode(i),
                    StructuralModelAnalysisBridge.GetLocalAngleX(i),
                    StructuralModelAnalysisBridge.GetLocalAngleY(i),
                    StructuralModelAnalysisBridge.GetLocalAngleZ(i),
                    out l1x, out l1y, out l1z, out l2x, out l2y, out l2z, out l3x, out l3y, out l3z);

                if (showForces)
                {
                    // Arrows (cyan = joint force).
                    Gl.glColor4f(0.1f, 0.85f, 0.95f, 0.95f);
                    if (Math.Abs(px) > 1e-12)
                    {
                        double mag = forceScale * px;
                        DrawForceArrow(x, y, z, l1x, l1y, l1z, mag);
                        // Sign example: with mag = −0.5 the tail is at the joint + 0.5·l1, so the
                        // arrow points along −l1. The label always sits at the tail.
                        if (showVal) QueueLabel(x - l1x * mag, y - l1y * mag, z - l1z * mag, px, false, true);
                    }
                    if (Math.Abs(py) > 1e-12)
                    {
                        double mag = forceScale * py;
                        DrawForceArrow(x, y, z, l2x, l2y, l2z, mag);
                        if (showVal) QueueLabel(x - l2x * mag, y - l2y * mag, z - l2z * mag, py, false, true);
                    }
                    if (Math.Abs(pz) > 1e-12)
                    {
                        double mag = forceScale * pz;
                        DrawForceArrow(x, y, z, l3x, l3y, l3z, mag);
                        if (showVal) QueueLabel(x - l3x * mag, y - l3y * mag, z - l3z * mag, pz, false, true);
                    }
                }

                if (showMoments)
                {
                    // Moment symbols (green = joint moment).
                    Gl.glColor4f(0.2f, 0.95f, 0.35f, 0.95f);
                    if (Math.Abs(mx) > 1e-12)
                    {
                        DrawMomentSymbol(x, y, z, l1x, l1y, l1z, momentScale * mx);
                        // The moment label sits along the axis at the scaled moment ×
                        // ArrowSpacingM, on the side the arc's axis points after
                        // DrawMomentSymbol's sign flip.
                        if (showVal) QueueLabel(x + l1x * momentScale * mx * ArrowSpacingM, y + l1y * momentScale * mx * ArrowSpacingM, z + l1z * momentScale * mx * ArrowSpacingM, mx, true, true);
                    }
                    if (Math.Abs(my) > 1e-12)
                    {
                        DrawMomentSymbol(x, y, z, l2x, l2y, l2z, momentScale * my);
                        if (showVal) QueueLabel(x + l2x * momentScale * my * ArrowSpacingM, y + l2y * momentScale * my * ArrowSpacingM, z + l2z * momentScale * my * ArrowSpacingM, my, true, true);
                    }
                    if (Math.Abs(mz) > 1e-12)
                    {
                        DrawMomentSymbol(x, y, z, l3x, l3y, l3z, momentScale * mz);
                        if (showVal) QueueLabel(x + l3x * momentScale * mz * ArrowSpacingM, y + l3y * momentScale * mz * ArrowSpacingM, z + l3z * momentScale * mz * ArrowSpacingM, mz, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// For each visible frame, sums the selected pattern's temperature entries and draws a
        /// short tick across the member midpoint, optionally labelled with the total in degrees.
        /// </summary>
        private static void DrawFrameTemperatureLoads()
        {
            if (!Frame.WantsTemperatureLoads) return;
            int pat = Myglobals.SelectedLoadPatterntoShow;
            bool showVal = Frame.ShowPowerValue == 1 && !SuppressValueLabels;
            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            Gl.glLineWidth(2.2f);
            Gl.glColor4f(0.95f, 0.35f, 0.1f, 0.95f);
            for (int i = 1; i <= nf; i++)
            {
                if (!FrameVisibleForLoads(i)) continue;
                double deltaT = 0.0;
                bool hasLoad = false;
                // All entries of the pattern are summed. For example, +10 and −4 give a tick
                // labelled "+6 C". A total under 1e-12 in magnitude counts as no load.
                for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameLoadTNumber(i); k++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameLoadTPattern(i, k) != pat) continue;
                    deltaT += StructuralModelAnalysisBridge.GetFrameLoadTUniform(i, k);
                    hasLoad = true;
                }
                if (!hasLoad || Math.Abs(deltaT) < 1e-12) continue;

                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                double x1 = StructuralModelAnalysisBridge.GetX(j1), y1 = StructuralModelAnalysisBridge.GetY(j1), z1 = StructuralModelAnalysisBridge.GetZ(j1);
                double x2 = StructuralModelAnalysisBridge.GetX(j2), y2 = StructuralModelAnalysisBridge.GetY(j2), z2 = StructuralModelAnalysisBridge.GetZ(j2);
                double mx = 0.5 * (x1 + x2), my = 0.5 * (y1 + y2), mz = 0.5 * (z1 + z2);
                double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
                double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (len < 1e-9) continue;
                dx /= len; dy /= len; dz /= len;
                // Perpendicular offset for the tick marker
                double px = -dy, py = dx, pz = 0.0;
                double pmag = Math.Sqrt(px * px + py * py + pz * pz);
                if (pmag < 1e-9)
                {
                    px = 0.0; py = -dz; pz = dy;
                    pmag = Math.Sqrt(px * px + py * py + pz * pz);
                }
                if (pmag > 1e-9)
                {
                    px /= pmag; py /= pmag; pz /= pmag;
                }

                // The tick is 0.5 units long in total, centred on the member midpoint.
                Gl.glBegin(Gl.GL_LINES);
                EmitGl(mx - px * 0.25, my - py * 0.25, mz - pz * 0.25);
                EmitGl(mx + px * 0.25, my + py * 0.25, mz + pz * 0.25);
                Gl.glEnd();

                if (showVal)
                {
                    string t = FormatTemperature(deltaT);
                    // The label is anchored at the positive end of the tick.
                    _labels.Add(new LoadLabel { Ax = mx + px * 0.25, Ay = my + py * 0.25, Az = mz + pz * 0.25, Text = t, Color = Color.Black });
                }
            }
        }

        /// <summary>
        /// Rounds to three decimals and marks positive values with a plus sign. For example,
        /// 12.3456 gives "+12.346 C" and −5 gives "-5 C".
        /// </summary>
        private static string FormatTemperature(double dT)
        {
            double v = Math.Round(dT, 3);
            string s = v.ToString("0.###");
            if (v > 0.0) s = "+" + s;
            return s + " C";
        }

        /// <summary>
        /// For each visible shell, sums the selected pattern's temperature entries and draws a
        /// cross with 0.2-unit arms along model X and Y at the shell centre. Its label sits 0.2
        /// above in model Z and is queued whenever labels are not suppressed, without checking any
        /// ShowPowerValue flag.
        /// </summary>
        private static void DrawShellTemperatureLoads()
        {
            if (!Shell.WantsTemperatureLoads) return;
            int pat = Myglobals.SelectedLoadPatterntoShow;
            bool showVal = !SuppressValueLabels;
            int ns = StructuralModelAnalysisBridge.GetShellCount();
            Gl.glLineWidth(2.0f);
            Gl.glColor4f(0.95f, 0.35f, 0.1f, 0.95f);
            for (int i = 1; i <= ns; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                double deltaT = 0.0;
                bool hasLoad = false;
                for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellLoadTNumber(i); k++)
                {
                    if (StructuralModelAnalysisBridge.GetShellLoadTPattern(i, k) != pat) continue;
                    deltaT += StructuralModelAnalysisBridge.GetShellLoadTUniform(i, k);
                    hasLoad = true;
                }
                if (!hasLoad || Math.Abs(deltaT) < 1e-12) continue;

                double mx = StructuralModelAnalysisBridge.GetShellCenterX(i);
                double my = StructuralModelAnalysisBridge.GetShellCenterY(i);
                double mz = StructuralModelAnalysisBridge.GetShellCenterZ(i);
                Gl.glBegin(Gl.GL_LINES);
                EmitGl(mx - 0.2, my, mz);
                EmitGl(mx + 0.2, my, mz);
                EmitGl(mx, my - 0.2, mz);
                EmitGl(mx, my + 0.2, mz);
                Gl.glEnd();
                if (showVal)
                {
                    _labels.Add(new LoadLabel
                    {
                        Ax = mx,
                        Ay = my,
                        Az = mz + 0.2,
                        Text = FormatTemperature(deltaT),
                        Color = Color.Black
                    });
                }
            }
        }

        /// <summary>
        /// Formats a frame or joint value and queues it at the given anchor; text that comes back
        /// empty is not queued.
        /// </summary>
        private static void QueueLabel(double ax, double ay, double az, double raw, bool isMoment, bool joint = false, bool perLength = false)
        {
            string text = FormatValue(raw, isMoment, perLength);
            if (string.IsNullOrEmpty(text)) return;
            Color color = Color.Black;
            _labels.Add(new LoadLabel { Ax = ax, Ay = ay, Az = az, Text = text, Color = color });
        }

        /// <summary>
        /// In factory units the value is divided by 1000 and rounded to three decimals. For
        /// example, 12345.6 gives "12.346", and 0.4 rounds to 0 and gives "0". Otherwise
        /// DisplayUnits converts from newton-based units and formats the result, and anything below
        /// its zero tolerance is shown as "0".
        /// </summary>
        private static string FormatValue(double raw, bool isMoment, bool perLength)
        {
            DisplayQty q = DisplayUnits.FrameLoadQuantity(perLength, isMoment);
            if (DisplayUnits.IsFactory(q))
            {
                // Legacy factory behavior: kN / kN·m / kN/m, 3 dp, trim zero.
                double kv = Math.Round(raw / 1000.0, 3);
                if (Math.Abs(kv) < 1e-12) return "0";
                return kv.ToString("0.###");
            }
            // User-selected force/length convention.
            double v = DisplayUnits.FromNewton(q, raw);
            if (Math.Abs(v) < DisplayUnits.ZeroTol(q)) return "0";
            return DisplayUnits.FormatAlready(q, v);
        }

        /// <summary>
        /// Formats the summed shell load. In factory units the baseline is rounded to three
        /// decimals as it is, without the division by 1000 that FormatValue applies. Otherwise
        /// DisplayUnits converts it from baseline units.
        /// </summary>
        private static string FormatAreaLoad(double baseline)
        {
            if (DisplayUnits.IsFactory(DisplayQty.ForcePerArea))
                return Math.Abs(baseline) < 1e-12 ? "0" : Math.Round(baseline, 3).ToString("0.###");
            double v = DisplayUnits.FromBaseline(DisplayQty.ForcePerArea, baseline);
            if (Math.Abs(v) < DisplayUnits.ZeroTol(DisplayQty.ForcePerArea)) return "0";
            return DisplayUnits.FormatAlready(DisplayQty.ForcePerArea, v);
        }

        /// <summary>
        /// Number of arrow stations along a loaded span: one every ArrowSpacingM plus one, at least
        /// 2 and at most 250. For example, 1.0 gives 4, 0.1 gives 2, and a 200-unit span is capped
        /// at 250.
        /// </summary>
        private static int CountStations(double loadSpanLengthM)
        {
            if (loadSpanLengthM < 1e-6) return 2;
            int n = (int)Math.Ceiling(loadSpanLengthM / ArrowSpacingM) + 1;
            if (n < 2) n = 2;
            if (n > 250) n = 250;
            return n;
        }

        /// <summary>
        /// Maps a frame load direction code through FrameLoadDirections.ToAnalysisDirection. Codes
        /// 0–2 become the frame's local axes 1–3, taken from each axis's end points, and 3–5 become
        /// global X, Y and Z. The result is normalised; an unknown code or a zero-length axis
        /// returns false.
        /// </summary>
        private static bool ResolveLoadDirection(int frameIndex, int dir, out double dx, out double dy, out double dz)
        {
            dx = dy = dz = 0.0;
            dir = FrameLoadDirections.ToAnalysisDirection(dir);
            switch (dir)
            {
                case 0:
                    dx = StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, 1) - StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, 1);
                    dy = StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, 1) - StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, 1);
                    dz = StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, 1) - StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, 1);
                    break;
                case 1:
                    dx = StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, 2) - StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, 2);
                    dy = StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, 2) - StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, 2);
                    dz = StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, 2) - StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, 2);
                    break;
                case 2:
                    dx = StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, 3) - StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, 3);
                    dy = StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, 3) - StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, 3);
                    dz = StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, 3) - StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, 3);
                    break;
                case 3: dx = 1; break;
                case 4: dy = 1; break;
                case 5: dz = 1; break;
                default: return false;
            }
            double mag = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (mag < 1e-12) return false;
            dx /= mag; dy /= mag; dz /= mag;
            return true;
        }

        private static void ForceArrowOuter(double bx, double by, double bz,
            double ux, double uy, double uz, double magnitude, int loadDir,
            out double ox, out double oy, out double oz)
        {
            // Loads in global Z (code 5) place the outer end magnitude above the base, whatever
            // the unit vector: base z = 3 with magnitude −0.6 gives z = 2.4. Every other direction
            // places it at base − u × magnitude, so a positive value makes the arrow point along
            // +u.
            if (FrameLoadDirections.ToAnalysisDirection(loadDir) == 5)
            {
                ox = bx;
                oy = by;
                oz = bz + magnitude;
                return;
            }
            ox = bx - ux * magnitude;
            oy = by - uy * magnitude;
            oz = bz - uz * magnitude;
        }

        /// <summary>
        /// Draws a frame force arrow from its outer end to the load point, with the head at the
        /// load point. The head direction is base minus outer, so it follows whichever rule
        /// ForceArrowOuter applied.
        /// </summary>
        private static void DrawFrameForceArrow(double bx, double by, double bz, double ux, double uy, double uz, double magnitude, int loadDir)
        {
            if (Math.Abs(magnitude) < 1e-12) return;
            ForceArrowOuter(bx, by, bz, ux, uy, uz, magnitude, loadDir, out double ox, out double oy, out double oz);
            double hx = bx - ox, hy = by - oy, hz = bz - oz;
            DrawForceArrowLine(ox, oy, oz, bx, by, bz, hx, hy, hz, magnitude);
        }

        /// <summary>
        /// Same as DrawFrameForceArrow but always uses base − u × magnitude, with no global-Z rule;
        /// joint loads and displacements use it.
        /// </summary>
        private static void DrawForceArrow(double bx, double by, double bz, double ux, double uy, double uz, double magnitude)
        {
            if (Math.Abs(magnitude) < 1e-12) return;
            double ox = bx - ux * magnitude;
            double oy = by - uy * magnitude;
            double oz = bz - uz * magnitude;
            double hx = bx - ox, hy = by - oy, hz = bz - oz;
            DrawForceArrowLine(ox, oy, oz, bx, by, bz, hx, hy, hz, magnitude);
        }

        /// <summary>
        /// The first point is the tail and the second is the tip; (hx, hy, hz) is the head's
        /// pointing direction and need not be unit length.
        /// </summary>
        private static void DrawForceArrowLine(double bx, double by, double bz, double tipX, double tipY, double tipZ,
            double hx, double hy, double hz, double magnitude)
        {
            // The head grows with the arrow but has a minimum size. For example, |magnitude| 1.5
            // gives max(0.154, 0.27) = 0.27, while short arrows keep 0.154.
            double headSize = Math.Max(ArrowHeadAlong * 0.55, Math.Abs(magnitude) * 0.18);

            Gl.glLineWidth(1.7f);
            Gl.glBegin(Gl.GL_LINES);
            EmitGl(bx, by, bz);
            EmitGl(tipX, tipY, tipZ);
            Gl.glEnd();
            DrawArrowHeadAtTip(tipX, tipY, tipZ, hx, hy, hz, headSize);
        }

        /// <summary>
        /// Draws a moment or rotation as a spoke from the centre to the arc start, an arc of 20
        /// segments around the axis, and an arrow head at the arc's end. The arc's size reflects
        /// the magnitude only within the radius limits.
        /// </summary>
        private static void DrawMomentSymbol(double cx, double cy, double cz, double ux, double uy, double uz, double magnitude)
        {
            if (Math.Abs(magnitude) < 1e-12) return;
            // A negative value flips the axis instead of the arc, so the same arc winds the
            // opposite way around the original axis.
            if (magnitude < 0)
            {
                ux = -ux; uy = -uy; uz = -uz;
                magnitude = -magnitude;
            }
            double ax, ay, az, px, py, pz;
            BuildPerpBasis(ux, uy, uz, out ax, out ay, out az, out px, out py, out pz);

            // Radius is 0.65 × magnitude, clamped to 0.18..0.85. For example, 1.5 gives 0.975,
            // clamped to 0.85, and 0.1 gives 0.065, raised to 0.18.
            double radius = Math.Max(0.18, Math.Min(0.85, magnitude * 0.65));
            const double startAngle = 0.35;
            const double endAngle = 4.869468613064179;
            // The arc start point, which the spoke below joins to the centre so the symbol stays
            // attached to its point.
            double headX = cx + (ax * Math.Cos(startAngle) + px * Math.Sin(startAngle)) * radius;
            double headY = cy + (ay * Math.Cos(startAngle) + py * Math.Sin(startAngle)) * radius;
            double headZ = cz + (az * Math.Cos(startAngle) + pz * Math.Sin(startAngle)) * radius;

            Gl.glLineWidth(1.5f);
            Gl.glBegin(Gl.GL_LINES);
            EmitGl(cx, cy, cz);
            EmitGl(headX, headY, headZ);
            Gl.glEnd();

            Gl.glLineWidth(1.9f);
            Gl.glBegin(Gl.GL_LINE_STRIP);
            // segments + 1 = 21 vertices, so the strip ends exactly at endAngle.
            const int segments = 20;
            for (int s = 0; s <= segments; s++)
            {
                double t = s / (double)segments;
                double theta = startAngle + (endAngle - startAngle) * t;
                double cosT = Math.Cos(theta), sinT = Math.Sin(theta);
                double sx = cx + (ax * cosT + px * sinT) * radius;
                double sy = cy + (ay * cosT + py * sinT) * radius;
                double sz = cz + (az * cosT + pz * sinT) * radius;
                EmitGl(sx, sy, sz);
            }
            Gl.glEnd();

            double lastTheta = endAngle;
            double lastX = cx + (ax * Math.Cos(lastTheta) + px * Math.Sin(lastTheta)) * radius;
            double lastY = cy + (ay * Math.Cos(lastTheta) + py * Math.Sin(lastTheta)) * radius;
            double lastZ = cz + (az * Math.Cos(lastTheta) + pz * Math.Sin(lastTheta)) * radius;
            // The tangent is the derivative of the arc point with respect to the angle, so the
            // head points in the direction the arc was traced.
            double ttanX = -ax * Math.Sin(lastTheta) + px * Math.Cos(lastTheta);
            double ttanY = -ay * Math.Sin(lastTheta) + py * Math.Cos(lastTheta);
            double ttanZ = -az * Math.Sin(lastTheta) + pz * Math.Cos(lastTheta);
            double mag = Math.Sqrt(ttanX * ttanX + ttanY * ttanY + ttanZ * ttanZ);
            if (mag > 1e-12)
            {
                ttanX /= mag; ttanY /= mag; ttanZ /= mag;
                DrawArrowHeadAtTip(lastX, lastY, lastZ, ttanX, ttanY, ttanZ, Math.Max(0.08, radius * ArrowHeadAlong));
            }
        }

        /// <summary>
        /// Draws a head as two triangles meeting at the tip, lying in perpendicular planes through
        /// the axis, so it has visible area from any view. For example, size 0.27 gives a
        /// half-width of max(0.084, 0.1026) = 0.1026.
        /// </summary>
        private static void DrawArrowHeadAtTip(double tipX, double tipY, double tipZ, double ux, double uy, double uz, double size)
        {
            double mag = Math.Sqrt(ux * ux + uy * uy + uz * uz);
            if (mag < 1e-12) return;
            ux /= mag; uy /= mag; uz /= mag;
            double px, py, pz, qx, qy, qz;
            BuildPerpBasis(ux, uy, uz, out px, out py, out pz, out qx, out qy, out qz);

            double baseX = tipX - ux * size;
            double baseY = tipY - uy * size;
            double baseZ = tipZ - uz * size;
            double side = Math.Max(ArrowHeadSide * 0.7, size * 0.38);

            Gl.glBegin(Gl.GL_TRIANGLES);
            EmitGl(tipX, tipY, tipZ);
            EmitGl(baseX + px * side, baseY + py * side, baseZ + pz * side);
            EmitGl(baseX - px * side, baseY - py * side, baseZ - pz * side);

            EmitGl(tipX, tipY, tipZ);
            EmitGl(baseX + qx * side, baseY + qy * side, baseZ + qz * side);
            EmitGl(baseX - qx * side, baseY - qy * side, baseZ - qz * side);
            Gl.glEnd();
        }

        /// <summary>
        /// Builds two unit vectors perpendicular to u and to each other. p is u crossed with global
        /// X, or with global Y when u lies within about 25° of X, so the cross product never comes
        /// from nearly parallel vectors.
        /// </summary>
        private static void BuildPerpBasis(double ux, double uy, double uz,
            out double px, out double py, out double pz, out double qx, out double qy, out double qz)
        {
            if (Math.Abs(ux) < 0.9)
            {
                px = 0; py = uz; pz = -uy;
            }
            else
            {
                px = -uz; py = 0; pz = ux;
            }
            double pmag = Math.Sqrt(px * px + py * py + pz * pz);
            // Only a zero u reaches this fallback, which picks X so the normalisation below never
            // divides by zero.
            if (pmag < 1e-12)
            {
                px = 1; py = 0; pz = 0;
                pmag = 1;
            }
            px /= pmag; py /= pmag; pz /= pmag;
            // q = u × p, which completes the basis around u.
            qx = uy * pz - uz * py;
            qy = uz * px - ux * pz;
            qz = ux * py - uy * px;
        }

        // ==========================================================
        // Shell / floor / wall / slab distributed loads (legacy Draw_LoadSlab)
        // ==========================================================

        private static double ComputeShellLoadScale()
        {
            // Same rule as ComputeScaleFromValues, applied to the largest shell load.
            double m = CollectShellLoadMaxAbs();
            if (m < 1e-12) return 1.0;
            return ShellExtrudeTargetM / m;
        }

        /// <summary>
        /// Largest absolute shell load over visible shells, evaluating each load that passes the
        /// display filter at the shell centre and at every vertex. Loads that vary over the panel
        /// are therefore scaled by their peak, not their centre value.
        /// </summary>
        private static double CollectShellLoadMaxAbs()
        {
            double m = 0.0;
            if (StructuralModelAnalysisBridge.GetShellShowPower() != 1) return 0.0;
            int ns = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= ns; i++)
            {
                if (!ShellVisibleForLoads(i)) continue;
                // Shells missing from the shell store, or without a load list, are skipped.
                if (!ShellStoreAccess.TryGetShell(i, out StructuralShellElement sh) || sh?.Loads == null) continue;
                double cx = StructuralModelAnalysisBridge.GetShellCenterX(i);
                double cy = StructuralModelAnalysisBridge.GetShellCenterY(i);
                double cz = StructuralModelAnalysisBridge.GetShellCenterZ(i);
                for (int k = 0; k < sh.Loads.Count; k++)
                {
                    StructuralShellLoad L = sh.Loads[k];
                    if (!SlabLoadTransferEngine.ShellLoadMatchesDisplayFilter(L)) continue;
                    m = Math.Max(m, Math.Abs(SlabLoadTransferEngine.EvaluateShellLoadRaw(L, cx, cy, cz)));
                    // Vertex samples, so varying loads scale by their largest value.
                    int nPt = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    for (int p = 1; p <= nPt; p++)
                    {
                        int j = StructuralModelAnalysisBridge.GetShellJointNo(i, p);
                        // A joint number of 0 or less at a vertex is skipped; the remaining
                        // vertices are still sampled.
                        if (j <= 0) continue;
                        m = Math.Max(m, Math.Abs(SlabLoadTransferEngine.EvaluateShellLoadRaw(
                            L, StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j))));
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// A shell is skipped when it is hidden, when its category flag is set (type 1 floor, 2 or
        /// 3 wall, 4 footing), or, for types 1, 2 and 4, when AmsDraw reports it is not effectively
        /// shown.
        /// </summary>
        private static bool ShellVisibleForLoads(int i)
        {
            if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) return false;
            int st = StructuralModelAnalysisBridge.GetShellType(i);
            if (st == 1 && Myglobals.NotInVeiwFloor != 0) return false;
            if ((st == 2 || st == 3) && Myglobals.NotInVeiwWall != 0) return false;
            if (st == 4 && Myglobals.NotInVeiwFooting != 0) return false;
            if ((st == 1 || st == 2 || st == 4)
                && !AmsDraw.IsShellEffectivelyShown(i)) return false;
            return true;
        }

        /// <summary>
        /// For each visible shell with display-filtered loads, draws the load as an extrusion in 3D
        /// mode and queues the centre value as a label. The label sits at the tip of the extrusion
        /// in 3D mode and at the shell centre otherwise.
        /// </summary>
        private static void DrawShellLoads(double shellScale)
        {
            bool mode3D = Shell.LoadDisplayAs3DShape != 0;
            bool showVal = !SuppressValueLabels;
            int ns = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= ns; i++)
            {
                if (!ShellVisibleForLoads(i)) continue;
                if (!ShellStoreAccess.TryGetShell(i, out StructuralShellElement sh) || sh?.Loads == null) continue;
                // Only loads that pass SlabLoadTransferEngine's display filter are drawn or
                // summed; a shell with none of them is skipped.
                List<StructuralShellLoad> filtered = new List<StructuralShellLoad>();
                for (int k = 0; k < sh.Loads.Count; k++)
                    if (SlabLoadTransferEngine.ShellLoadMatchesDisplayFilter(sh.Loads[k])) filtered.Add(sh.Loads[k]);
                if (filtered.Count == 0) continue;
                double cx = StructuralModelAnalysisBridge.GetShellCenterX(i);
                double cy = StructuralModelAnalysisBridge.GetShellCenterY(i);
                double cz = StructuralModelAnalysisBridge.GetShellCenterZ(i);
                // The direction of the first filtered load is used for the whole shell, including
                // its extrusion and label offset.
                int loadDir = filtered[0].Direction;
                if (!ResolveShellLoadDirection(i, loadDir, out double ux, out double uy, out double uz)) continue;

                if (mode3D) DrawShellLoadExtrusion(i, filtered, loadDir, ux, uy, uz, shellScale);
                if (showVal)
                {
                    // The label value is the sum of all filtered loads evaluated at the centre, so
                    // several loads on one panel show one total.
                    double baseline = 0.0;
                    for (int k = 0; k < filtered.Count; k++)
                        baseline += SlabLoadTransferEngine.EvaluateShellLoadRaw(filtered[k], cx, cy, cz);
                    string valText = FormatAreaLoad(baseline);
                    double ax = cx, ay = cy, az = cz;
                    if (mode3D)
                    {
                        double mag = shellScale * baseline;
                        ForceArrowOuter(cx, cy, cz, ux, uy, uz, mag, loadDir, out ax, out ay, out az);
                    }
                    _labels.Add(new LoadLabel { Ax = ax, Ay = ay, Az = az, Text = valText, Color = Color.Black });
                }
            }
        }

        // N-joint planar panel loads use the public direction semantics; span/joint
        // keep the frame-load vocabulary.
        private static bool ResolveShellLoadDirection(int shellIndex, int dir, out double dx, out double dy, out double dz)
        {
            // Direction codes are used as given, without ToAnalysisDirection: 0–2 are the shell's
            // local axes 1–3 and 3–5 are global X, Y and Z. The result is normalised, and a zero
            // axis or unknown code returns false.
            dx = dy = dz = 0.0;
            switch (dir)
            {
                case 0:
                    dx = StructuralModelAnalysisBridge.GetShellAxisX2(shellIndex, 1) - StructuralModelAnalysisBridge.GetShellAxisX1(shellIndex, 1);
                    dy = StructuralModelAnalysisBridge.GetShellAxisY2(shellIndex, 1) - StructuralModelAnalysisBridge.GetShellAxisY1(shellIndex, 1);
                    dz = StructuralModelAnalysisBridge.GetShellAxisZ2(shellIndex, 1) - StructuralModelAnalysisBridge.GetShellAxisZ1(shellIndex, 1);
                    break;
                case 1:
                    dx = StructuralModelAnalysisBridge.GetShellAxisX2(shellIndex, 2) - StructuralModelAnalysisBridge.GetShellAxisX1(shellIndex, 2);
                    dy = StructuralModelAnalysisBridge.GetShellAxisY2(shellIndex, 2) - StructuralModelAnalysisBridge.GetShellAxisY1(shellIndex, 2);
                    dz = StructuralModelAnalysisBridge.GetShellAxisZ2(shellIndex, 2) - StructuralModelAnalysisBridge.GetShellAxisZ1(shellIndex, 2);
                    break;
                case 2:
                    dx = StructuralModelAnalysisBridge.GetShellAxisX2(shellIndex, 3) - StructuralModelAnalysisBridge.GetShellAxisX1(shellIndex, 3);
                    dy = StructuralModelAnalysisBridge.GetShellAxisY2(shellIndex, 3) - StructuralModelAnalysisBridge.GetShellAxisY1(shellIndex, 3);
                    dz = StructuralModelAnalysisBridge.GetShellAxisZ2(shellIndex, 3) - StructuralModelAnalysisBridge.GetShellAxisZ1(shellIndex, 3);
                    break;
                case 3: dx = 1; break;
                case 4: dy = 1; break;
                case 5: dz = 1; break;
                default: return false;
            }
            double mag = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (mag < 1e-12) return false;
            dx /= mag; dy /= mag; dz /= mag;
            return true;
        }

        // Extrudes the shell outline by the load evaluated at each vertex.
        private static void DrawShellLoadExtrusion(int shellIndex, List<StructuralShellLoad> loads, int loadDir,
            double dx, double dy, double dz, double shellScale)
        {
            // Fewer than 3 vertices cannot form a face. A vertex with joint number 0 or less
            // abandons the whole extrusion.
            int nPt = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            if (nPt < 3) return;
            double[] vx = new double[nPt], vy = new double[nPt], vz = new double[nPt];
            double[] tx = new double[nPt], ty = new double[nPt], tz = new double[nPt];
            bool anyNonZero = false;
            for (int p = 0; p < nPt; p++)
            {
                int j = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, p + 1);
                if (j <= 0) return;
                vx[p] = StructuralModelAnalysisBridge.GetX(j);
                vy[p] = StructuralModelAnalysisBridge.GetY(j);
                vz[p] = StructuralModelAnalysisBridge.GetZ(j);
                double v = 0.0;
                // Each vertex is offset by the sum of all loads evaluated there, times the scale.
                // A varying load therefore gives a sloped top face, while a uniform one gives a
                // top parallel to the shell.
                for (int k = 0; k < loads.Count; k++) v += SlabLoadTransferEngine.EvaluateShellLoadRaw(loads[k], vx[p], vy[p], vz[p]);
                if (Math.Abs(v) > 1e-12) anyNonZero = true;
                double mag = shellScale * v;
                ForceArrowOuter(vx[p], vy[p], vz[p], dx, dy, dz, mag, loadDir, out tx[p], out ty[p], out tz[p]);
            }
            // If the load is zero at every vertex, nothing is drawn.
            if (!anyNonZero) return;
            // Culling is disabled so both sides of the translucent faces show; Draw's glPopAttrib
            // restores it.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glColor4f(0.95f, 0.2f, 0.75f, 0.45f);
            List<GeometryCore.GeometryPoint3> tessPts = new List<GeometryCore.GeometryPoint3>(nPt);
            for (int q = 0; q < nPt; q++)
                tessPts.Add(new GeometryCore.GeometryPoint3(tx[q], tz[q], -ty[q]));
            List<GeometryCore.GeometryTriangle> tris = GeometryCore.PlanarTessellator.Tessellate(tessPts);
            if (tris.Count > 0)
            {
                Gl.glBegin(Gl.GL_TRIANGLES);
                foreach (GeometryCore.GeometryTriangle tri in tris)
                {
                    Gl.glVertex3f((float)tri.A.X, (float)tri.A.Y, (float)tri.A.Z);
                    Gl.glVertex3f((float)tri.B.X, (float)tri.B.Y, (float)tri.B.Z);
                    Gl.glVertex3f((float)tri.C.X, (float)tri.C.Y, (float)tri.C.Z);
                }
                Gl.glEnd();
            }
            else
            {
                // If the tessellator returns no triangles, the top face is drawn as a triangle fan
                // from vertex 0.
                Gl.glBegin(Gl.GL_TRIANGLES);
                for (int t = 1; t < nPt - 1; t++)
                {
                    EmitGl(tx[0], ty[0], tz[0]);
                    EmitGl(tx[t], ty[t], tz[t]);
                    EmitGl(tx[t + 1], ty[t + 1], tz[t + 1]);
                }
                Gl.glEnd();
            }
            Gl.glColor4f(0.95f, 0.2f, 0.75f, 0.35f);
            // The side walls are one quad per outline edge, joining the edge on the shell to the
            // same edge on the top; the modulo wraps the last vertex back to vertex 0 to close the
            // loop.
            Gl.glBegin(Gl.GL_QUADS);
            for (int p = 0; p < nPt; p++)
            {
                int q = (p + 1) % nPt;
                EmitGl(vx[p], vy[p], vz[p]);
                EmitGl(vx[q], vy[q], vz[q]);
                EmitGl(tx[q], ty[q], tz[q]);
                EmitGl(tx[p], ty[p], tz[p]);
            }
            Gl.glEnd();
            // The opaque top outline and a vertical line at each vertex make the extrusion's edges
            // readable through the translucent faces.
            Gl.glColor4f(0.85f, 0.1f, 0.65f, 0.95f);
            Gl.glLineWidth(1.4f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int p = 0; p < nPt; p++) EmitGl(tx[p], ty[p], tz[p]);
            Gl.glEnd();
            Gl.glBegin(Gl.GL_LINES);
            for (int p = 0; p < nPt; p++)
            {
                EmitGl(vx[p], vy[p], vz[p]);
                EmitGl(tx[p], ty[p], tz[p]);
            }
            Gl.glEnd();
        }

        // Model (x, y, z) maps to display (x, z, -y).
        private static void EmitGl(double ax, double ay, double az)
        {
            // Every model point drawn by this class goes through here, apart from the tessellated
            // shell tops, which are converted beforehand.
            Gl.glVertex3d(ax, az, -ay);
        }
    }
}
