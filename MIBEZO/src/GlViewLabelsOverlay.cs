/*
 * Draws the 3D view's name labels (joint numbers, frame numbers and section names, shell numbers,
 * survey points) into a transparent viewport-sized GDI+ bitmap and lays it over the OpenGL scene
 * as one textured quad. DrawOverlay reads the current GL matrices once and hands them to each
 * per-kind drawer, which projects an anchor point to client pixels, skips hidden, filtered or far
 * off-screen elements, and reports whether it drew anything. Only when something was drawn does
 * BlitBitmap upload the bitmap into a texture kept in static fields and draw it in a pixel-space
 * orthographic projection. BlitBitmap also serves GlStairPartLabels, which passes its own texture
 * fields.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using Tao.OpenGl;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Name labels of the 3D view: joint numbers (Joint.UniqueNamesJshow), frame numbers
    /// (Frame.UniqueNamesFshow), frame section names (Frame.SectionsShow) and shell numbers
    /// (shell unique-name flag), and the survey points. The labels are drawn into a
    /// viewport-sized bitmap through the current GL matrices and blitted over the scene, the same
    /// way the load labels are.
    /// </summary>
    internal static class GlViewLabelsOverlay
    {
        /// <summary>
        /// Texture name and size of the last upload: a texId of 0 means no texture exists yet, and
        /// the stored size tells BlitBitmap whether it may update the existing storage in place.
        /// </summary>
        private static int _texId;
        private static int _texW;
        private static int _texH;

        /// <summary>True when at least one of the name displays is switched on.</summary>
        private static bool AnyLabelOn
        {
            get
            {
                // Mirrors the checks in DrawOverlay; a display added there but not here would
                // never draw, because this gate returns before any bitmap is made.
                return Joint.UniqueNamesJshow == 1
                    || Frame.UniqueNamesFshow == 1
                    || Frame.SectionsShow == 1
                    || StructuralModelAnalysisBridge.GetShellUniqueNameShow() == 1
                    || GlSurveyPoints.NeedDraw();
            }
        }

        public static void DrawOverlay(int vw, int vh)
        {
            // Smaller than 2 px leaves nothing to label, and a zero width or height would make the
            // Bitmap constructor throw.
            if (vw < 2 || vh < 2)
                return;
            // Labels are hidden while the view moves, like the load value labels.
            if (MainClass.InteractivePreview || GlViewCube.IsAnimating)
                return;
            // Checked before allocating a full viewport bitmap, which would otherwise happen on
            // every frame with no labels on.
            if (!AnyLabelOn)
                return;

            // The matrices are read once, before BlitBitmap touches the matrix stacks, so every
            // label is projected with the same scene view.
            double[] model = new double[16];
            double[] proj = new double[16];
            int[] viewport = new int[4];
            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
            Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);

            bool any = false;
            using (Bitmap bmp = new Bitmap(vw, vh, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // Falls back to 11 px when the global size is zero or negative;
                    // GraphicsUnit.Pixel keeps the size in screen pixels regardless of DPI.
                    float fs = Myglobals.TheFontSize > 0 ? Myglobals.TheFontSize : 11f;
                    using (Font fnt = new Font("Tahoma", fs, FontStyle.Regular, GraphicsUnit.Pixel))
                    {
                        if (Joint.UniqueNamesJshow == 1)
                            any |= DrawJointLabels(g, fnt, vw, vh, model, proj, viewport);
                        // Numbers and section names share one drawer because each is placed
                        // relative to the other.
                        if (Frame.UniqueNamesFshow == 1 || Frame.SectionsShow == 1)
                            any |= DrawFrameLabels(g, fnt, vw, vh, model, proj, viewport);
                        if (StructuralModelAnalysisBridge.GetShellUniqueNameShow() == 1)
                            any |= DrawShellLabels(g, fnt, vw, vh, model, proj, viewport);
                        // The survey points the add-in API adds, as crosses with their names.
                        if (GlSurveyPoints.NeedDraw())
                        {
                            // Draw returns no result, so any is set whenever NeedDraw is true,
                            // even if no survey point lands on screen.
                            GlSurveyPoints.Draw(g, fnt, vw, vh);
                            any = true;
                        }
                    }
                }
                // An empty bitmap is not uploaded.
                if (any)
                    BlitBitmap(bmp, vw, vh, ref _texId, ref _texW, ref _texH);
            }
        }

        /// <summary>Joint numbers, 4 px up and to the right of the joint.</summary>
        private static bool DrawJointLabels(Graphics g, Font fnt, int vw, int vh,
            double[] model, double[] proj, int[] viewport)
        {
            bool any = false;
            int nJ = StructuralModelAnalysisBridge.GetJointCount();
            using (SolidBrush br = new SolidBrush(Color.Blue))
            {
                // Joints are numbered from 1 up to and including the count.
                for (int j = 1; j <= nJ; j++)
                {
                    // A nonzero visible flag means the joint is hidden and gets no label.
                    if (StructuralModelAnalysisBridge.GetVisible(j) != 0) continue;
                    if (!GlPick.PassesSectionBoxElementFilter(GlPick.Kind.Joint, j)) continue;
                    double x = StructuralModelAnalysisBridge.GetX(j);
                    double y = StructuralModelAnalysisBridge.GetY(j);
                    double z = StructuralModelAnalysisBridge.GetZ(j);
                    if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(x, y, z)) continue;
                    float sx, sy;
                    if (!GlPick.ProjectDraderexToClient(x, y, z, model, proj, viewport, out sx, out sy)) continue;
                    if (!OnScreen(sx, sy, vw, vh)) continue;
                    string text = j.ToString();
                    SizeF sz = g.MeasureString(text, fnt);
                    // The text's left edge sits 4 px right of the anchor and its bottom 2 px above
                    // it; for an anchor at (100, 50) and a 13 px tall string the text is drawn
                    // from (104, 35).
                    g.DrawString(text, fnt, br, sx + 4f, sy - sz.Height - 2f);
                    any = true;
                }
            }
            return any;
        }

        /// <summary>
        /// Frame number and/or section name at the frame midpoint; when both are on, the number
        /// sits above the line and the section name below it.
        /// </summary>
        private static bool DrawFrameLabels(Graphics g, Font fnt, int vw, int vh,
            double[] model, double[] proj, int[] viewport)
        {
            bool any = false;
            // Both flags are read once so they cannot change partway through the loop.
            bool names = Frame.UniqueNamesFshow == 1;
            bool sections = Frame.SectionsShow == 1;
            int nF = StructuralModelAnalysisBridge.GetFrameCount();
            using (SolidBrush br = new SolidBrush(Color.Black))
            using (SolidBrush secBr = new SolidBrush(Color.DarkGreen))
            {
                for (int i = 1; i <= nF; i++)
                {
                    if (!GlVisibility.IsFramePickable(i)) continue;
                    if (!GlPick.PassesSectionBoxElementFilter(GlPick.Kind.Frame, i)) continue;
                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                    // A frame without both end joints has no midpoint to anchor its label.
                    if (j1 <= 0 || j2 <= 0) continue;
                    double mx = 0.5 * (StructuralModelAnalysisBridge.GetX(j1) + StructuralModelAnalysisBridge.GetX(j2));
                    double my = 0.5 * (StructuralModelAnalysisBridge.GetY(j1) + StructuralModelAnalysisBridge.GetY(j2));
                    double mz = 0.5 * (StructuralModelAnalysisBridge.GetZ(j1) + StructuralModelAnalysisBridge.GetZ(j2));
                    float sx, sy;
                    if (!GlPick.ProjectDraderexToClient(mx, my, mz, model, proj, viewport, out sx, out sy)) continue;
                    if (!OnScreen(sx, sy, vw, vh)) continue;

                    if (names)
                    {
                        string text = i.ToString();
                        SizeF sz = g.MeasureString(text, fnt);
                        // Centred on the midpoint horizontally, with its bottom 1 px above it.
                        g.DrawString(text, fnt, br, sx - sz.Width / 2f, sy - sz.Height - 1f);
                        any = true;
                    }
                    if (sections)
                    {
                        int secN = StructuralModelAnalysisBridge.GetFrameSection(i);
                        StructuralSection sec;
                        // A failed lookup or a null section yields an empty label.
                        string st = SectionStoreAccess.TryGetSection(secN, out sec) && sec != null ? sec.Label : string.Empty;
                        // Skipping here is harmless because the section name is the last thing
                        // drawn for this frame.
                        if (string.IsNullOrEmpty(st)) continue;
                        SizeF sz = g.MeasureString(st, fnt);
                        // Without the number the section name takes the place above the line.
                        float top = names ? sy + 1f : sy - sz.Height - 1f;
                        g.DrawString(st, fnt, secBr, sx - sz.Width / 2f, top);
                        any = true;
                    }
                }
            }
            return any;
        }

        /// <summary>Shell numbers at the centroid of the shell corner joints (with the shell offset).</summary>
        private static bool DrawShellLabels(Graphics g, Font fnt, int vw, int vh,
            double[] model, double[] proj, int[] viewport)
        {
            bool any = false;
            int nS = StructuralModelAnalysisBridge.GetShellCount();
            using (SolidBrush br = new SolidBrush(Color.DarkRed))
            {
                for (int si = 1; si <= nS; si++)
                {
                    if (!GlVisibility.IsShellPickable(si)) continue;
                    if (!GlPick.PassesSectionBoxElementFilter(GlPick.Kind.Shell, si)) continue;
                    int n = StructuralModelAnalysisBridge.GetShellPointNumbers(si);
                    // Fewer than three corners enclose no area, and zero would divide by zero
                    // below.
                    if (n < 3) continue;
                    double cx = 0, cy = 0, cz = 0;
                    bool ok = true;
                    for (int k = 1; k <= n; k++)
                    {
                        int jn = StructuralModelAnalysisBridge.GetShellJointNo(si, k);
                        // One unset corner joint drops the whole shell instead of averaging a
                        // partial set of corners.
                        if (jn <= 0) { ok = false; break; }
                        cx += StructuralModelAnalysisBridge.GetX(jn);
                        cy += StructuralModelAnalysisBridge.GetY(jn);
                        cz += StructuralModelAnalysisBridge.GetZ(jn);
                    }
                    if (!ok) continue;
                    // Mean of the corners plus the shell offset; corners (0,0), (2,0), (2,2),
                    // (0,2) give (1, 1), and a DX of 0.5 moves x to 1.5.
                    cx = cx / n + StructuralModelAnalysisBridge.GetShellDX(si);
                    cy = cy / n + StructuralModelAnalysisBridge.GetShellDY(si);
                    cz = cz / n + StructuralModelAnalysisBridge.GetShellDZ(si);
                    float sx, sy;
                    if (!GlPick.ProjectDraderexToClient(cx, cy, cz, model, proj, viewport, out sx, out sy)) continue;
                    if (!OnScreen(sx, sy, vw, vh)) continue;
                    string text = si.ToString();
                    SizeF sz = g.MeasureString(text, fnt);
                    // Centred on the projected centroid in both directions.
                    g.DrawString(text, fnt, br, sx - sz.Width / 2f, sy - sz.Height / 2f);
                    any = true;
                }
            }
            return any;
        }

        /// <summary>Anchors up to 40 px outside the viewport still draw, so edge labels show partly.</summary>
        private static bool OnScreen(float sx, float sy, int vw, int vh)
        {
            // With vw = 800, anchors from x = -40 through x = 840 pass; x = 841 is dropped.
            return sx >= -40 && sy >= -40 && sx <= vw + 40 && sy <= vh + 40;
        }

        /// <summary>
        /// Uploads a viewport-sized ARGB bitmap into the caller's texture (made on first use,
        /// reallocated when the size changes) and draws it over the whole viewport with alpha
        /// blending. Shared by the GL label overlays.
        /// </summary>
        internal static void BlitBitmap(Bitmap bmp, int vw, int vh, ref int texId, ref int texW, ref int texH)
        {
            // Format32bppArgb stores each pixel as B, G, R, A bytes on little-endian machines,
            // which is what GL_BGRA_EXT reads; rows of 4-byte pixels also meet GL's default 4-byte
            // unpack alignment.
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                // The texture name is created on first use and then reused through the caller's
                // ref field.
                if (texId == 0)
                {
                    int[] tex = new int[1];
                    Gl.glGenTextures(1, tex);
                    texId = tex[0];
                }
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, texId);
                // Linear filtering and clamping; because the quad is exactly the bitmap's pixel
                // size, texels map one to one onto pixels.
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP);
                // Storage is reallocated only when the viewport size changes.
                if (texW != bmp.Width || texH != bmp.Height)
                {
                    // glTexImage2D allocates new storage; glTexSubImage2D below may only rewrite
                    // storage of the size already allocated, hence the size check.
                    Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, bmp.Width, bmp.Height, 0,
                        Gl.GL_BGRA_EXT, Gl.GL_UNSIGNED_BYTE, data.Scan0);
                    texW = bmp.Width; texH = bmp.Height;
                }
                else
                {
                    Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, 0, bmp.Width, bmp.Height, Gl.GL_BGRA_EXT, Gl.GL_UNSIGNED_BYTE, data.Scan0);
                }

                // Saves the enable, blend, depth and texture state that the next lines change, so
                // PopAttrib gives the scene its settings back.
                Gl.glPushAttrib(Gl.GL_TEXTURE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                // Depth test and lighting are off so no geometry hides the labels and the texture
                // colours are not shaded.
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_BLEND);
                // Standard alpha blending: the transparent background lets the scene show through,
                // and only the drawn text covers it.
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, texId);
                // White, fully opaque colour so that a modulating texture environment leaves the
                // bitmap colours unchanged.
                Gl.glColor4f(1f, 1f, 1f, 1f);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPushMatrix();
                // The projection is replaced with a pixel-space orthographic one and the modelview
                // with identity, both pushed so they can be restored.
                Gl.glLoadIdentity();
                // Top-left origin, y down, as in GDI+.
                Gl.glOrtho(0, vw, vh, 0, -1, 1);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPushMatrix();
                Gl.glLoadIdentity();
                Gl.glBegin(Gl.GL_QUADS);
                // Texture row 0 is the bitmap's top row, and with the y-down projection vertex (0,
                // 0) is the top-left pixel, so the image appears upright.
                Gl.glTexCoord2f(0, 0); Gl.glVertex2f(0, 0);
                Gl.glTexCoord2f(1, 0); Gl.glVertex2f(bmp.Width, 0);
                Gl.glTexCoord2f(1, 1); Gl.glVertex2f(bmp.Width, bmp.Height);
                Gl.glTexCoord2f(0, 1); Gl.glVertex2f(0, bmp.Height);
                Gl.glEnd();
                // Pops in reverse order of the pushes and ends with modelview as the current
                // matrix mode.
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                // Unbinds the texture so later drawing does not sample it.
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glPopAttrib();
            }
            finally
            {
                // Runs even when a GL call throws, so the bitmap is never left locked.
                bmp.UnlockBits(data);
            }
        }
    }
}
