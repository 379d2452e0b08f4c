/*
 * Draws a translucent green box previewing an extruded frame member between two points, using
 * corners from View3DFrameDrawPreview.TryBuildCorners with the given rotation. It returns false
 * without drawing when the corners cannot be built. Faces are filled back to front by distance
 * from the eye, and then every face is outlined.
 */
using System;
using MIBEZO.Classes.View3D;
using Tao.OpenGl;

namespace MIBEZO
{
    internal static class GlFrameDrawPreview
    {
        public static bool TryDrawExtruded(
            double x1,
            double y1,
            double z1,
            double x2,
            double y2,
            double z2,
            double rotateAngleDeg)
        {
            double[] px;
            double[] py;
            double[] pz;
            if (!View3DFrameDrawPreview.TryBuildCorners(x1, y1, z1, x2, y2, z2, rotateAngleDeg, out px, out py, out pz))
                return false;

            double eyeX = Myglobals.EyeX;
            double eyeY = Myglobals.EyeY;
            double eyeZ = Myglobals.EyeZ;

            // Each face's key is the negated mean squared distance of its four corners from the
            // eye. Array.Sort orders keys ascending, so the farthest face is filled first and
            // nearer translucent faces draw over it.
            int[] order = new int[6];
            double[] depth = new double[6];
            for (int f = 0; f < 6; f++)
            {
                order[f] = f;
                double sum = 0.0;
                for (int k = 0; k < 4; k++)
                {
                    int idx = Faces[f, k];
                    double dx = px[idx] - eyeX;
                    double dy = py[idx] - eyeY;
                    double dz = pz[idx] - eyeZ;
                    sum += -(dx * dx + dy * dy + dz * dz);
                }

                depth[f] = sum * 0.25;
            }

            Array.Sort(depth, order);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glColor4f(0.24f, 0.70f, 0.35f, 0.35f);
            for (int oi = 0; oi < 6; oi++)
            {
                int f = order[oi];
                Gl.glBegin(Gl.GL_QUADS);
                for (int k = 0; k < 4; k++)
                {
                    int idx = Faces[f, k];
                    // Uses the same (x, height, -y) axis mapping as the angle overlay's vertices.
                    Gl.glVertex3f((float)px[idx], (float)pz[idx], -(float)py[idx]);
                }

                Gl.glEnd();
            }

            Gl.glLineWidth(1.25f);
            Gl.glColor4f(0.16f, 0.55f, 0.27f, 0.78f);
            for (int f = 0; f < 6; f++)
            {
                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int k = 0; k < 4; k++)
                {
                    int idx = Faces[f, k];
                    Gl.glVertex3f((float)px[idx], (float)pz[idx], -(float)py[idx]);
                }

                Gl.glEnd();
            }

            return true;
        }

        /// <summary>
        /// Each row lists the four corner indices of one of the box's six faces; the indices run
        /// from 1 to 8, so the corner arrays are read starting at index 1.
        /// </summary>
        private static readonly int[,] Faces =
        {
            { 1, 2, 3, 4 },
            { 5, 6, 7, 8 },
            { 1, 5, 8, 4 },
            { 1, 5, 6, 2 },
            { 2, 6, 7, 3 },
            { 4, 8, 7, 3 }
        };
    }
}
