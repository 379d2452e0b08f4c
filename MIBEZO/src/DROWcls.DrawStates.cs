using System.Collections.Generic;
using System.Drawing;
using MIBEZO.Classes.View3D;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>Drawing state of ccl: target, pen and the local axes of an elevation support.</summary>
        private struct arz
        {
            public Graphics g;
            public Pen penB;
            public double ox, oy, oz;
            public double a1x, a1y, a1z;
            public double a2x, a2y, a2z;
            public double a3x, a3y, a3z;
        }

        /// <summary>
        /// Wall piece state of ccm/ccn: centre line, half width, unit direction and normal, the
        /// joined end corners, crossing cuts, face gaps and the fill colour and pen.
        /// </summary>
        private struct ari
        {
            public double x1, y1, x2, y2;
            public double len, half;
            public double ux, uy, nx, ny;
            public bool joinStart, joinEnd;
            public double lx1, ly1, rx1, ry1;
            public double lx2, ly2, rx2, ry2;
            public List<(int hostWall, double lo, double hi)> crossCuts;
            public List<(double lo, double hi)> leftFaceGaps;
            public List<(double lo, double hi)> rightFaceGaps;
            public int R, G, B;
            public Pen pen;
        }

        /// <summary>Target and fill alpha of ccn.</summary>
        private struct arh
        {
            public Graphics g;
            public int T;
        }

        /// <summary>Face fill and line targets of cco/ccs, with the depth buffer.</summary>
        private struct ars
        {
            public View3DDepthBuffer zbuf;
            public Graphics gFill;
            public Graphics g;
        }

        /// <summary>Line target of cct with the retained depth and the eye point.</summary>
        private struct ary
        {
            public View3DDepthBuffer zRetain;
            public double ex, ey, ez;
            public Graphics g;
            public Pen pen;
        }
    }
}
