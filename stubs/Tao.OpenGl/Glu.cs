// Stand-in for Tao.OpenGl.Glu (Tao Framework 2.x GLU binding): the GLU calls MIBEZO makes.
// gluPerspective and gluLookAt multiply the current Gl matrix; gluProject and gluUnProject do
// the real projection maths on the matrices and viewport the caller passes. Quadrics draw nothing.
using System;

namespace Tao.OpenGl
{
    public static class Glu
    {
        public const int GLU_SMOOTH = 100000;
        public const int GLU_OUTSIDE = 100020;
        public const int GLU_INSIDE = 100021;

        public struct GLUquadric
        {
            public IntPtr Data;
        }

        private static long _nextQuadric = 1;

        public static GLUquadric gluNewQuadric()
        {
            // Each call hands back the next number of a static counter (1, 2, 3, ...) as Data, not
            // a native quadric object as GLU's gluNewQuadric gives, so two quadrics never share a
            // handle but the handle points at nothing.
            return new GLUquadric { Data = new IntPtr(_nextQuadric++) };
        }

        /// <summary>
        /// Frees nothing in this stub, whereas GLU releases the quadric object.
        /// </summary>
        public static void gluDeleteQuadric(GLUquadric quad) { }
        /// <summary>
        /// This call and gluQuadricOrientation below drop their setting in this stub; GLU keeps it
        /// on the quadric for the shapes drawn with it later.
        /// </summary>
        public static void gluQuadricNormals(GLUquadric quad, int normal) { }
        public static void gluQuadricOrientation(GLUquadric quad, int orientation) { }
        /// <summary>
        /// Emits no vertices in this stub, unlike GLU, which draws the cylinder into the current
        /// OpenGL state; gluDisk below likewise draws nothing.
        /// </summary>
        public static void gluCylinder(GLUquadric quad, double baseRadius, double topRadius, double height, int slices, int stacks) { }
        public static void gluDisk(GLUquadric quad, double innerRadius, double outerRadius, int slices, int loops) { }

        public static void gluPerspective(double fovY, double aspectRatio, double zNear, double zFar)
        {
            double radians = fovY / 2 * Math.PI / 180;
            double deltaZ = zFar - zNear;
            double sine = Math.Sin(radians);
            if (deltaZ == 0 || sine == 0 || aspectRatio == 0) return;
            double cotangent = Math.Cos(radians) / sine;
            double[] m = new double[16];
            m[0] = cotangent / aspectRatio;
            m[5] = cotangent;
            m[10] = -(zFar + zNear) / deltaZ;
            m[11] = -1;
            m[14] = -2 * zNear * zFar / deltaZ;
            Gl.MultCurrentMatrix(m);
        }

        public static void gluLookAt(double eyeX, double eyeY, double eyeZ, double centerX, double centerY, double centerZ, double upX, double upY, double upZ)
        {
            double[] forward = { centerX - eyeX, centerY - eyeY, centerZ - eyeZ };
            double[] up = { upX, upY, upZ };
            Normalize(forward);
            double[] side = Cross(forward, up);
            Normalize(side);
            up = Cross(side, forward);

            double[] m = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
            m[0] = side[0]; m[4] = side[1]; m[8] = side[2];
            m[1] = up[0]; m[5] = up[1]; m[9] = up[2];
            m[2] = -forward[0]; m[6] = -forward[1]; m[10] = -forward[2];
            Gl.MultCurrentMatrix(m);

            double[] t = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, -eyeX, -eyeY, -eyeZ, 1 };
            Gl.MultCurrentMatrix(t);
        }

        // Returns GL_TRUE (1) with the window coordinates, or GL_FALSE (0) when the point has w = 0.
        public static int gluProject(double objX, double objY, double objZ, double[] modelMatrix, double[] projectionMatrix, int[] viewport, out double winX, out double winY, out double winZ)
        {
            winX = winY = winZ = 0;
            if (modelMatrix == null || projectionMatrix == null || viewport == null
                || modelMatrix.Length < 16 || projectionMatrix.Length < 16 || viewport.Length < 4)
                return 0;
            double[] v = Transform(modelMatrix, new[] { objX, objY, objZ, 1.0 });
            v = Transform(projectionMatrix, v);
            if (v[3] == 0.0) return 0;
            v[0] /= v[3]; v[1] /= v[3]; v[2] /= v[3];
            // From [-1, 1] to [0, 1], then into the viewport.
            v[0] = v[0] * 0.5 + 0.5;
            v[1] = v[1] * 0.5 + 0.5;
            v[2] = v[2] * 0.5 + 0.5;
            winX = v[0] * viewport[2] + viewport[0];
            winY = v[1] * viewport[3] + viewport[1];
            winZ = v[2];
            return 1;
        }

        // Returns GL_TRUE (1) with the object coordinates, or GL_FALSE (0) when projection·model
        // cannot be inverted or the point has w = 0.
        public static int gluUnProject(double winX, double winY, double winZ, double[] modelMatrix, double[] projectionMatrix, int[] viewport, out double objX, out double objY, out double objZ)
        {
            objX = objY = objZ = 0;
            if (modelMatrix == null || projectionMatrix == null || viewport == null
                || modelMatrix.Length < 16 || projectionMatrix.Length < 16 || viewport.Length < 4)
                return 0;
            if (viewport[2] == 0 || viewport[3] == 0) return 0;
            double[] final = Gl.Multiply(projectionMatrix, modelMatrix);
            double[] inverse;
            if (!Invert(final, out inverse)) return 0;

            double[] v =
            {
                (winX - viewport[0]) / viewport[2] * 2 - 1,
                (winY - viewport[1]) / viewport[3] * 2 - 1,
                winZ * 2 - 1,
                1.0,
            };
            v = Transform(inverse, v);
            if (v[3] == 0.0) return 0;
            objX = v[0] / v[3];
            objY = v[1] / v[3];
            objZ = v[2] / v[3];
            return 1;
        }

        private static double[] Transform(double[] m, double[] v)
        {
            double[] r = new double[4];
            for (int i = 0; i < 4; i++)
                r[i] = v[0] * m[0 * 4 + i] + v[1] * m[1 * 4 + i] + v[2] * m[2 * 4 + i] + v[3] * m[3 * 4 + i];
            return r;
        }

        // Gauss-Jordan inversion with partial pivoting of a 4x4 column-major matrix.
        private static bool Invert(double[] m, out double[] inverse)
        {
            inverse = null;
            double[,] a = new double[4, 8];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++) a[r, c] = m[c * 4 + r];
                a[r, 4 + r] = 1;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
                if (a[pivot, col] == 0.0) return false;
                if (pivot != col)
                {
                    for (int c = 0; c < 8; c++)
                    {
                        double tmp = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = tmp;
                    }
                }
                double d = a[col, col];
                for (int c = 0; c < 8; c++) a[col, c] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col];
                    if (f == 0.0) continue;
                    for (int c = 0; c < 8; c++) a[r, c] -= f * a[col, c];
                }
            }
            inverse = new double[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++) inverse[c * 4 + r] = a[r, 4 + c];
            return true;
        }

        private static void Normalize(double[] v)
        {
            double len = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            if (len == 0.0) return;
            v[0] /= len; v[1] /= len; v[2] /= len;
        }

        private static double[] Cross(double[] a, double[] b)
        {
            return new[]
            {
                a[1] * b[2] - a[2] * b[1],
                a[2] * b[0] - a[0] * b[2],
                a[0] * b[1] - a[1] * b[0],
            };
        }
    }
}
