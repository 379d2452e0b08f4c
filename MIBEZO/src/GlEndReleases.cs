/*
 * Draws a small blue camera-facing circle near each end of every displayed frame that has any end
 * release at that end, on top of the scene. Draw first checks the release display flag and the
 * stick display mode. It then reads the camera's right and up vectors from the current modelview
 * matrix. For each frame that passes the preview, visibility and elevation-slice filters, it
 * places circles one eighth of the frame's length in from the released ends. IsStickDisplay is
 * also read by the diaphragm display to decide whether it draws.
 */
using MIBEZO.Core.Model;
using System;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// نمایش ریلِیس‌های انتهای عنصر (EndReleasesShow)
    /// با استفاده از StructuralModelAnalysisBridge به‌جای API ETABS.
    /// </summary>
    internal static class GlEndReleases
    {
        private const int Segments = 24;
        private const double DiameterM = 0.15;

        /// <summary>
        /// True only for DrawDiagram 0 or 1. With 1 it follows whether the analysis diagram is
        /// active; with 0 it is false only when ExtrudedFrame and DrowRealShape are both nonzero.
        /// </summary>
        internal static bool IsStickDisplay
        {
            get
            {
                int dd = Myglobals.DrawDiagram;
                if (dd != 0 && dd != 1)
                    return false;
                if (dd == 1) return GlAnalysisDiagram.IsActive;
                return Myglobals.ExtrudedFrame == 0 || Myglobals.DrowRealShape == 0;
            }
        }

        public static void Draw()
        {
            if (Frame.EndReleasesShow != 1) return;
            if (Myglobals.TahreekMaskat3d != 0) return;
            if (Myglobals.DrawDiagram == 3) return;
            // وقتی فرم‌های بدنه (ExtrudedFrame=1 و DrowRealShape=1) نمایش داده می‌شوند، رِلیسها
            // نباید روی سطوح بدنه رسم شوند — فقط در حالت میله‌ای (Stick) نمایش داده می‌شوند.
            if (!IsStickDisplay) return;

            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            try
            {
                // بردارهای بیلبورد: سطرهای راست و بالای ماتریس نما در فضای OpenGL
                var mv = new double[16];
                // OpenGL stores the matrix column-major, so elements 0,4,8 and 1,5,9 are the first
                // two rows of the rotation part: the camera's right and up directions in OpenGL
                // space. A degenerate row returns early, and the finally block still pops the
                // attributes.
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, mv);
                double rx, ry, rz;
                if (!Normalize3(mv[0], mv[4], mv[8], out rx, out ry, out rz))
                    return;
                double ux, uy, uz;
                if (!Normalize3(mv[1], mv[5], mv[9], out ux, out uy, out uz))
                    return;

                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glLineWidth(1.5f);
                Gl.glColor3ub(0, 0, 255);

                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);

                int nFrames = StructuralModelAnalysisBridge.GetFrameCount();
                for (int i = 1; i <= nFrames; i++)
                {
                    if (!GlPreviewScope.IsFrameAllowed(i))
                        continue;
                    if (!AmsDraw.IsFrameEffectivelyShown(i))
                        continue;
                    if (!GlAnalysisDiagram.PassesElevationDiagramSlice(i))
                        continue;

                    // Frames with no release at either end are skipped before their end
                    // coordinates are fetched.
                    bool hasI = HasReleaseI(i);
                    bool hasJ = HasReleaseJ(i);
                    if (!hasI && !hasJ)
                        continue;

                    double sx, sy, sz, ex, ey, ez;
                    GlAnalysisDiagram.GetFrameWorldEnds(i, out sx, out sy, out sz, out ex, out ey, out ez);

                    double dx = ex - sx, dy = ey - sy, dz = ez - sz;
                    double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                    // A zero-length frame has no direction to offset along, so it gets no circles.
                    if (len < 1e-9) continue;

                    // شعاع = نصف قطر؛ مرکز دایره در فاصلهٔ len/8 از هر سر
                    double r = DiameterM * 0.5;

                    if (hasI)
                    {
                        DrawBillboardCircle(
                            sx + dx / 8.0, sy + dy / 8.0, sz + dz / 8.0,
                            rx, ry, rz, ux, uy, uz, r);
                    }
                    if (hasJ)
                    {
                        DrawBillboardCircle(
                            ex - dx / 8.0, ey - dy / 8.0, ez - dz / 8.0,
                            rx, ry, rz, ux, uy, uz, r);
                    }
                }
            }
            catch { }
            finally
            {
                Gl.glPopAttrib();
            }
        }

        private static bool HasReleaseI(int frameIndex)
        {
            return !(StructuralModelAnalysisBridge.GetFrameReleaseAxialI(frameIndex) == -1 &&
                     StructuralModelAnalysisBridge.GetFrameReleaseShear2I(frameIndex)  == -1 &&
                     StructuralModelAnalysisBridge.GetFrameReleaseShear3I(frameIndex)  == -1 &&
                     StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(frameIndex) == -1 &&
                     StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(frameIndex) == -1 &&
                     StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(frameIndex) == -1);
        }

        /// <summary>
        /// Same test as HasReleaseI, applied to the six components at end J.
        /// </summary>
        private static bool HasReleaseJ(int frameIndex)
        {
            return !(StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(frameIndex) == -1 &&
                     StructuralModelAnalysisBridge.GetFrameReleaseShear2J(frameIndex)  == -1 &&
                     StructuralModelAnalysisBridge.GetFrameReleaseShear3J(frameIndex)  == -1 &&
                     StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(frameIndex) == -1 &&
                     StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(frameIndex) == -1 &&
                     StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(frameIndex) == -1);
        }

        /// <summary>
        /// Returns false with a zero vector when the length is below 1e-12, which Draw uses to stop
        /// rather than divide by a near-zero length.
        /// </summary>
        private static bool Normalize3(double x, double y, double z,
            out double nx, out double ny, out double nz)
        {
            double len = Math.Sqrt(x * x + y * y + z * z);
            if (len < 1e-12) { nx = ny = nz = 0; return false; }
            nx = x / len; ny = y / len; nz = z / len;
            return true;
        }

        /// <summary>
        /// دایره بیلبورد: بردار گوشه = center + rx*right + ry*up (هر دو در OpenGL).
        /// </summary>
        private static void DrawBillboardCircle(
            double cx, double cy, double cz,
            double rx, double ry, double rz,
            double ux, double uy, double uz,
            double radius)
        {
            // مرکز در OpenGL: X=CSI X, Y=CSI Z, Z=-CSI Y
            double centerGlX = cx;
            // The centre arrives in model coordinates and is converted here, because the right and
            // up vectors are already in OpenGL space and the offsets must be added in that same
            // space.
            double centerGlY = cz;
            double centerGlZ = -cy;

            Gl.glBegin(Gl.GL_LINE_LOOP);
            // Segments points are joined by GL_LINE_LOOP, which closes the ring itself. Each point
            // is the centre plus cos·radius along right and sin·radius along up, so the circle
            // lies in the screen plane from any view.
            for (int i = 0; i < Segments; i++)
            {
                double theta = i * Math.PI * 2.0 / Segments;
                double offR = Math.Cos(theta) * radius;
                double offU = Math.Sin(theta) * radius;
                double glX = centerGlX + offR * rx + offU * ux;
                double glY = centerGlY + offR * ry + offU * uy;
                double glZ = centerGlZ + offR * rz + offU * uz;
                Gl.glVertex3f((float)glX, (float)glY, (float)glZ);
            }
            Gl.glEnd();
        }
    }
}
