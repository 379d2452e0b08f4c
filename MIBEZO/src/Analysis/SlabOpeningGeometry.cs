/*
 * Maps between a thin slab shell's model coordinates and the 0–1 (U,V) space in which openings are
 * described. Four-cornered shells use their live corner joints through SlabOpeningCut's bilinear
 * map and its inverse. When the corners cannot be read, TryGetSlabBasis supplies an origin and two
 * edge vectors, and the map becomes linear. CornerAms and TryProjectAmsToUv are the forward and
 * backward directions, and both try the corners first and the basis second.
 */
using MIBEZO.Core.Model;
using ETABSv1;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// تحویل بیلینر و تصویر AMS↔UV برای بازشوی چندضلعی (UV 0–1).
    /// </summary>
    public static class SlabOpeningGeometry
    {
        /// <summary>
        /// Returns an origin O and edge vectors U and V so that O + u·U + v·V covers the slab for u
        /// and v in 0–1. With four or more joints, O is joint 1, U runs to joint 2 and V runs to
        /// joint 4. Triangles use their plan bounding rectangle instead. Only thin shells qualify.
        /// The outputs start at zero and may be partly filled when false is returned.
        /// </summary>
        public static bool TryGetSlabBasis(
            int shell,
            out double ox, out double oy, out double oz,
            out double ux, out double uy, out double uz,
            out double vx, out double vy, out double vz)
        {
            ox = oy = oz = ux = uy = uz = vx = vy = vz = 0;

            if (StructuralModelAnalysisBridge.GetShellType(shell) != (int)eShellType.ShellThin)
                return false;

            int np = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (np < 3) return false;

            if (np >= 4)
            {
                int j1 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 1);
                int j2 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 2);
                int j3 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 3);
                int j4 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 4);
                if (j1 < 1 || j2 < 1 || j3 < 1 || j4 < 1)
                    return false;

                ox = StructuralModelAnalysisBridge.GetX(j1);
                oy = StructuralModelAnalysisBridge.GetY(j1);
                oz = StructuralModelAnalysisBridge.GetZ(j1);

                ux = StructuralModelAnalysisBridge.GetX(j2) - ox;
                uy = StructuralModelAnalysisBridge.GetY(j2) - oy;
                uz = StructuralModelAnalysisBridge.GetZ(j2) - oz;

                vx = StructuralModelAnalysisBridge.GetX(j4) - ox;
                vy = StructuralModelAnalysisBridge.GetY(j4) - oy;
                vz = StructuralModelAnalysisBridge.GetZ(j4) - oz;

                double ulen = ux * ux + uy * uy + uz * uz;
                double vlen = vx * vx + vy * vy + vz * vz;
                // If the edge to joint 4 is degenerate (squared length below 1e-18), V is retried
                // with the diagonal to joint 3. U is not replaced, so a degenerate first edge
                // still fails the next check.
                if (ulen < 1e-18 || vlen < 1e-18)
                {
                    vx = StructuralModelAnalysisBridge.GetX(j3) - ox;
                    vy = StructuralModelAnalysisBridge.GetY(j3) - oy;
                    vz = StructuralModelAnalysisBridge.GetZ(j3) - oz;
                    vlen = vx * vx + vy * vy + vz * vz;
                }
                if (ulen < 1e-18 || vlen < 1e-18)
                    return false;

                return true;
            }

            // مثلث: پایه از مستطیل محیطی پلانی
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            double zc = 0;
            // Triangle case: X/Y extents and the Z sum are taken over joints numbered at least 1.
            // For example, joints (0,0,3), (4,0,3) and (0,2,3) give O=(0,0,3), U=(4,0,0) and
            // V=(0,2,0).
            for (int i = 1; i <= np; i++)
            {
                int j = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                if (j < 1) continue;
                double x = StructuralModelAnalysisBridge.GetX(j);
                double y = StructuralModelAnalysisBridge.GetY(j);
                double z = StructuralModelAnalysisBridge.GetZ(j);
                if (x < minX) minX = x;
                if (x > maxX) maxX = x;
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;
                zc += z;
            }
            if (maxX - minX < 1e-9 || maxY - minY < 1e-9)
                return false;

            ox = minX; oy = minY;
            // U and V lie flat in the XY plane, so this basis ignores any slope of the triangle.
            // Only the origin Z reflects the joint elevations.
            oz = zc / System.Math.Max(1, np);
            ux = maxX - minX; uy = 0; uz = 0;
            vx = 0; vy = maxY - minY; vz = 0;
            return true;
        }

        /// <summary>
        /// Forward map from (u,v) to model X, Y and Z. It is bilinear over the four live corners
        /// when they are readable, otherwise linear on the basis. The outputs stay zero if neither
        /// source is available.
        /// </summary>
        public static void CornerAms(int shell, double u, double v, out double x, out double y, out double z)
        {
            z = y = x = 0;
            if (TryGetSlabCorners(shell,
                out double x1, out double y1, out double z1,
                out double x2, out double y2, out double z2,
                out double x3, out double y3, out double z3,
                out double x4, out double y4, out double z4))
            {
                SlabOpeningCut.Bilinear(x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, u, v,
                    out x, out y, out z);
                return;
            }

            if (!TryGetSlabBasis(shell, out double ox, out double oy, out double oz,
                out double px, out double py, out double pz,
                out double qx, out double qy, out double qz))
                return;

            x = ox + px * u + qx * v;
            y = oy + py * u + qy * v;
            z = oz + pz * u + qz * v;
        }

        /// <summary>
        /// Inverse map from a model point to (u,v), plus the point's distance from the slab. dist
        /// starts at MaxValue until a projection succeeds.
        /// </summary>
        public static bool TryProjectAmsToUv(int shell, double x, double y, double z,
            out double u, out double v, out double dist)
        {
            u = v = 0;
            dist = double.MaxValue;

            if (TryGetSlabCorners(shell,
                out double x1, out double y1, out double z1,
                out double x2, out double y2, out double z2,
                out double x3, out double y3, out double z3,
                out double x4, out double y4, out double z4)
                && SlabOpeningCut.TryInverseBilinear(x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, x, y, z,
                    out u, out v, out dist))
                return true;

            if (!TryGetSlabBasis(shell, out double ox, out double oy, out double oz,
                out double px, out double py, out double pz,
                out double qx, out double qy, out double qz))
                return false;

            double dx = x - ox, dy = y - oy, dz = z - oz;
            // The unit normal is U×V normalised. Parallel edges give a near-zero cross product and
            // therefore no plane.
            double nx = py * qz - pz * qy;
            double ny = pz * qx - px * qz;
            double nz = px * qy - py * qx;
            double nlen = System.Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (nlen < 1e-12) return false;
            nx /= nlen; ny /= nlen; nz /= nlen;

            // dN is the signed offset along the normal. Its absolute value becomes dist, and
            // subtracting it leaves a vector lying in the plane.
            double dN = dx * nx + dy * ny + dz * nz;
            dist = System.Math.Abs(dN);
            dx -= dN * nx; dy -= dN * ny; dz -= dN * nz;

            // u and v solve the 2×2 Gram system [G11 G12; G12 G22]·(u,v) = (s1,s2), which also
            // works when U and V are not perpendicular.
            double G11 = px * px + py * py + pz * pz;
            double G22 = qx * qx + qy * qy + qz * qz;
            double G12 = px * qx + py * qy + pz * qz;
            double s1 = dx * px + dy * py + dz * pz;
            double s2 = dx * qx + dy * qy + dz * qz;
            double det = G11 * G22 - G12 * G12;
            if (System.Math.Abs(det) < 1e-18) return false;

            // Example with O=(0,0,3), U=(4,0,0), V=(0,2,0) and the point (2,1,5). This gives
            // dist=2, s1=8, s2=2, G11=16, G22=4, G12=0 and det=64, so u=0.5 and v=0.5.
            u = (s1 * G22 - s2 * G12) / det;
            v = (s2 * G11 - s1 * G12) / det;
            return true;
        }

        /// <summary>
        /// Reads the live coordinates of corner joints 1–4. It fails, leaving zeros, if the shell
        /// is not thin or any joint number is below 1.
        /// </summary>
        public static bool TryGetSlabCorners(int shell,
            out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2,
            out double x3, out double y3, out double z3,
            out double x4, out double y4, out double z4)
        {
            x1 = y1 = z1 = x2 = y2 = z2 = x3 = y3 = z3 = x4 = y4 = z4 = 0;
            if (StructuralModelAnalysisBridge.GetShellType(shell) != (int)eShellType.ShellThin)
                return false;

            int j1 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 1);
            int j2 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 2);
            int j3 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 3);
            int j4 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 4);
            if (j1 < 1 || j2 < 1 || j3 < 1 || j4 < 1)
                return false;

            x1 = StructuralModelAnalysisBridge.GetX(j1);
            y1 = StructuralModelAnalysisBridge.GetY(j1);
            z1 = StructuralModelAnalysisBridge.GetZ(j1);
            x2 = StructuralModelAnalysisBridge.GetX(j2);
            y2 = StructuralModelAnalysisBridge.GetY(j2);
            z2 = StructuralModelAnalysisBridge.GetZ(j2);
            x3 = StructuralModelAnalysisBridge.GetX(j3);
            y3 = StructuralModelAnalysisBridge.GetY(j3);
            z3 = StructuralModelAnalysisBridge.GetZ(j3);
            x4 = StructuralModelAnalysisBridge.GetX(j4);
            y4 = StructuralModelAnalysisBridge.GetY(j4);
            z4 = StructuralModelAnalysisBridge.GetZ(j4);
            return true;
        }

        /// <summary>
        /// Evaluates the same (u,v) map as CornerAms, but on corner coordinates held by the host
        /// record instead of read from the model. A null host yields zeros.
        /// </summary>
        public static void CornerOnHost(SlabOpeningStore.SlabHost host, double u, double v,
            out double x, out double y, out double z)
        {
            x = y = z = 0;
            if (host == null) return;
            SlabOpeningCut.Bilinear(
                host.X1, host.Y1, host.Z1,
                host.X2, host.Y2, host.Z2,
                host.X3, host.Y3, host.Z3,
                host.X4, host.Y4, host.Z4,
                u, v, out x, out y, out z);
        }

        /// <summary>
        /// Returns the lengths of the basis vectors. For a four-cornered shell these are joint 1 to
        /// joints 2 and 4; for a triangle they are its plan width and depth. The result is true
        /// only when both exceed 1e-9.
        /// </summary>
        public static bool TryGetPlanSize(int shell, out double widthU, out double heightV)
        {
            widthU = heightV = 0;
            if (!TryGetSlabBasis(shell, out _, out _, out _,
                out double ux, out double uy, out double uz,
                out double vx, out double vy, out double vz))
                return false;
            widthU = System.Math.Sqrt(ux * ux + uy * uy + uz * uz);
            heightV = System.Math.Sqrt(vx * vx + vy * vy + vz * vz);
            return widthU > 1e-9 && heightV > 1e-9;
        }
    }
}
