using System;
using System.Text;

namespace MIBEZO
{
    // ------------------------------------------------------------------
    // Axis-label axis + visibility math (pure, no GL context - reachable
    // from the debug self-test): which building face an elevation
    // covers, where an elevation's axis line crosses a grid line, and
    // occlusion of a label against the depth buffer the model was
    // rendered into.
    // ------------------------------------------------------------------
    internal static class GlAxisLabelMath
    {
        // Face ids:
        //   0 Front (-Y), 1 Back (+Y), 2 Left (+X), 3 Right (-X).
        public const int FaceFront = 0, FaceBack = 1, FaceLeft = 2, FaceRight = 3;

        // Face an elevation with view-plane normal (nx,ny,0) covers = the
        // building face whose outward horizontal normal is this vector.
        // A normal along +Y covers the axes seen on the Back wall.
        public static int SideFaceForCameraNormal(double nx, double ny)
        {
            // Ties such as a 45 deg normal (|nx| = |ny|) go to Front/Back.
            if (Math.Abs(ny) >= Math.Abs(nx))
                return ny < 0 ? FaceFront : FaceBack;
            return nx > 0 ? FaceLeft : FaceRight;
        }

        // Crossing of elevation's AXIS SEGMENT-LINE (e1-e2) with grid
        // LINE (g1-g2). Hard crossing: the crossing must lie inside both
        // segments with a 5 cm end tolerance. Near-parallel lines fail.
        public static bool TryGridCrossing(
            double ex1, double ey1, double ex2, double ey2,
            double gx1, double gy1, double gx2, double gy2,
            out double ix, out double iy)
        {
            ix = iy = 0;
            double dx = ex2 - ex1, dy = ey2 - ey1;
            double cx = gx2 - gx1, cy = gy2 - gy1;
            double lenE = Math.Sqrt(dx * dx + dy * dy);
            double lenG = Math.Sqrt(cx * cx + cy * cy);
            if (lenE < 1e-6 || lenG < 1e-6) return false;
            // This is the 2D cross product of the two directions, and it is zero when they are
            // parallel. |denom| = lenE*lenG*|sin angle|.
            double denom = cx * dy - cy * dx;
            // ~sin 1 deg: near-parallel segments make the crossing
            // numerically meaningless even if it lands in range.
            if (Math.Abs(denom) < 0.0175 * lenE * lenG) return false;
            double rx = ex1 - gx1, ry = ey1 - gy1;
            // Cramer's rule. For X1: d=(20,0), c=(0,10), r=(-8,5), denom=-200, which gives tG=0.5
            // and tE=0.4, the point (8,5).
            double tG = (rx * dy - ry * dx) / denom;   // fraction along grid line
            double tE = (rx * cy - ry * cx) / denom;   // fraction along elevation
            // 5 cm end tolerance on each line, as a fraction of its length.
            double tolE = 0.05 / lenE, tolG = 0.05 / lenG;
            if (tG < -tolG || tG > 1 + tolG) return false;
            // Crossing must also lie on the elevation's axis segment.
            if (tE < -tolE || tE > 1 + tolE) return false;
            // The point is taken along the grid line. Along the elevation it would be the same
            // point up to rounding.
            ix = gx1 + tG * cx;
            iy = gy1 + tG * cy;
            return true;
        }

        // Window depth [0,1] -> eye/model distance for depth comparison,
        // through the column-major projection matrix. Returns winZ when
        // no matrix is given.
        public static double WindowDepthToEyeDistance(double winZ, double[] proj)
        {
            // With no matrix, the result stays in window-depth units. Labels and samples still
            // compare consistently only if both take this path.
            if (proj == null || proj.Length < 16) return winZ;
            // Window depth [0,1] maps to NDC [-1,1].
            double n = 2.0 * winZ - 1.0;                 // NDC z
            // This solves ndc = (p10*z+p14)/(p11*z+p15) for eye z. It works for perspective
            // (p11=-1, p15=0) and for ortho (p11=0, p15=1).
            double den = n * proj[11] - proj[10];
            // A zero denominator reads as infinitely far, so such a sample can never occlude a
            // label.
            if (Math.Abs(den) < 1e-15) return double.MaxValue;
            double eyeZ = (proj[14] - n * proj[15]) / den;
            // The eye looks down -Z, so the sign is negated to give a positive distance in front
            // of the camera.
            return -eyeZ;
        }

        // Occlusion bias: max(0.2 m, 0.4% of the label's distance).
        public static double OcclusionBias(double labelDist)
        {
            // At 30 m the bias is 0.2 m. From 50 m on it grows, e.g. 0.4 m at 100 m.
            return Math.Max(0.2, 0.004 * Math.Abs(labelDist));
        }

        // A sampled surface is IN FRONT of the label when its eye/model
        // distance is nearer than the label's own bias band (a surface
        // at the label's own plane does not occlude itself).
        public static bool IsOccluded(double sceneDist, double labelDist)
        {
            // For a label at 30 m, only surfaces nearer than 29.8 m occlude. The 29.95 m self-test
            // sample is treated as coplanar.
            return sceneDist < labelDist - OcclusionBias(labelDist);
        }

        // Union read only while the bbox waste stays bounded: at most
        // 12x the summed rect area, or 65536 pixels.
        public static bool ShouldUseUnionRead(long unionArea, long sumArea)
        {
            // The multiply is done in long, so large sums cannot overflow. The 65536 floor, e.g.
            // 256x256, lets small clusters always take one read.
            return unionArea <= Math.Max(sumArea * 12L, 65536L);
        }

        // One bubble size for the whole scene: max(textWidth, textHeight)
        // + 2*pad, capped at max(18, textHeight*2.4 + 2*pad) and never
        // below 18 px.
        public static float UniformBubbleDiameter(float maxTextWidth, float textHeight, float pad)
        {
            float d = Math.Max(maxTextWidth, textHeight) + pad * 2f;
            float floor = Math.Max(18f, textHeight * 2.4f + pad * 2f);
            // The cap is never below 18, so the cap cannot undo the 18 px minimum. For (14,13,3):
            // 14+6=20 under the cap of 37.2, giving 20.
            if (d > floor) d = floor;
            if (d < 18f) d = 18f;
            return d;
        }

        // ---- Debug self-test: geometry & depth math through a REAL
        // projection matrix and a depth VALUE as glReadPixels returns it
        public static string SelfTest()
        {
            StringBuilder sb = new StringBuilder();

            // (X) grid-crossing fixture: axis A y=5, grid x=8 -> (8,5)
            double ix, iy;
            if (!TryGridCrossing(0, 5, 20, 5, 8, 0, 8, 10, out ix, out iy)
                || Math.Abs(ix - 8) > 1e-9 || Math.Abs(iy - 5) > 1e-9)
                sb.AppendLine("X1: crossing (8,5) not found");
            if (TryGridCrossing(0, 5, 20, 5, 0, 0, 20, 0, out ix, out iy))
                sb.AppendLine("X2: parallel axis accepted");
            // axis beyond the elevation's own extent => rejected
            if (TryGridCrossing(0, 5, 20, 5, 30, 0, 30, 10, out ix, out iy))
                sb.AppendLine("X3: axis beyond elevation extent accepted");
            // axis stopping short of the plane => rejected
            if (TryGridCrossing(0, 5, 20, 5, 8, 6, 8, 10, out ix, out iy))
                sb.AppendLine("X4: axis stopping short accepted");
            // endpoint 3 cm beyond the end => accepted within the tolerance
            if (!TryGridCrossing(0, 5, 20, 5, 20.03, 0, 20.03, 10, out ix, out iy))
                sb.AppendLine("X5: 3 cm end tolerance rejected");
            // skew elevation y=x, grid x=4 -> (4,4)
            if (!TryGridCrossing(0, 0, 10, 10, 4, 0, 4, 10, out ix, out iy)
                || Math.Abs(ix - 4) > 1e-9 || Math.Abs(iy - 4) > 1e-9)
                sb.AppendLine("X6: skew crossing (4,4) wrong");

            // (R) face normals: -Y = Front, +Y = Back, +X = Left, -X = Right
            if (SideFaceForCameraNormal(0, -1) != FaceFront) sb.AppendLine("F1: -Y not Front");
            if (SideFaceForCameraNormal(0, 1) != FaceBack) sb.AppendLine("F2: +Y not Back");
            if (SideFaceForCameraNormal(1, 0) != FaceLeft) sb.AppendLine("F3: +X not Left");
            if (SideFaceForCameraNormal(-1, 0) != FaceRight) sb.AppendLine("F4: -X not Right");

            // (D1) perspective round trip through a gluPerspective-form
            // projection matrix
            double near = 0.5, far = 500.0;
            double[] p = new double[16];
            p[0] = 1; p[5] = 1;
            p[10] = -(far + near) / (far - near);
            p[11] = -1;
            // p[15] stays 0 as in a perspective matrix, so clip.w = -eyeZ.
            p[14] = -2 * far * near / (far - near);  // column-major PROJECTION
            foreach (double d in new double[] { 1.0, 10.0, 123.4 })
            {
                // forward: eyeZ = -d => clip.w = d, ndcZ = (p10*-d+p14)/d
                double n = (p[10] * -d + p[14]);
                double wz = d;                       // winZ = (ndcZ+1)/2, ndcZ = n/wz
                double ndcZ = n / wz;
                double winZ = (ndcZ + 1.0) / 2.0;
                double back = WindowDepthToEyeDistance(winZ, p);
                if (Math.Abs(back - d) > 1e-6 * d) sb.AppendLine("D1: perspective round trip " + d);
            }

            // (D2) ortho: proj[11]==0
            double[] o = new double[16];
            // With o[11]=0 and o[15]=1 the depth is linear in eye z. The test feeds -d so that the
            // recovered distance should equal d.
            o[0] = 1; o[5] = 1; o[10] = -0.01; o[14] = 0; o[15] = 1;
            foreach (double d in new double[] { -50.0, 0.0, 37.5 })
            {
                double winZ = (o[10] * -d + o[14] + 1.0) / 2.0;
                double back = WindowDepthToEyeDistance(winZ, o);
                if (Math.Abs(back - d) > 1e-9) sb.AppendLine("D2: ortho round trip " + d);
            }

            // (O) occlusion rule (a wall 10 m nearer hides the label;
            // the bias band absorbs coplanar samples)
            if (!IsOccluded(20.0, 30.0)) sb.AppendLine("O1: wall 10 m in front not occluding");
            if (IsOccluded(29.95, 30.0)) sb.AppendLine("O2: coplanar surface occluding");
            if (IsOccluded(40.0, 30.0)) sb.AppendLine("O3: surface behind occluding");

            // (U) one uniform bubble diameter: minimum 18 px, width fit,
            // cap at textHeight*2.4 + 2*pad
            float d1 = UniformBubbleDiameter(7f, 13f, 3f);
            float d2 = UniformBubbleDiameter(14f, 13f, 3f);
            if (d1 < 18f) sb.AppendLine("U1: min 18 px");
            if (Math.Abs(d2 - 20f) > 0.0001) sb.AppendLine("U2: '10' width fit " + d2);
            if (UniformBubbleDiameter(200f, 13f, 3f) > 37.2f + 0.001)
                sb.AppendLine("U3: cap");

            // (R) union-read heuristic: clustered glyphs read as one
            // rect, scattered small rects refuse the union
            if (!ShouldUseUnionRead(100000L, 20000L)) sb.AppendLine("R1: clustered union refused");
            if (ShouldUseUnionRead(2000000L, 20000L)) sb.AppendLine("R2: sparse union used");

            return sb.Length == 0 ? null : sb.ToString();
        }
    }
}
