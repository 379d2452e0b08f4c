/*
 * Builds an orthonormal local frame for a quadrilateral shell from corners 1, 2 and 4, and uses it
 * to choose a corner order and fill rotation matrices. TryBuild does the geometry. The FillT24
 * overloads and EdgesAlignWithCsi call it, and TryPickAlignedCornerOrder calls EdgesAlignWithCsi
 * for each candidate order. Degenerate corners give a false return rather than an exception, and
 * no state is kept between calls.
 */
using System;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// Builds the shell's local axes and global→local transform from corner coordinates (mesh node indices 0..3).
    /// </summary>
    public static class ShellCsiLocalAxes
    {
        /// <param name="faceFlippedFromMesh">True when the local z-axis points opposite to the face normal of the given corner order.</param>
        public static bool TryBuild(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double x4, double y4, double z4,
            out double[] ex, out double[] ey, out double[] ez,
            out bool faceFlippedFromMesh)
        {
            // The arrays stay null on every false return; they are only assigned just before the
            // final true.
            ez = null;
            ey = null;
            ex = null;
            faceFlippedFromMesh = false;

            // a is edge 4→1 and b is edge 2→1, both ending at corner 1; n = a × b is the face
            // normal for the given corner order.
            double axx = x1 - x4;
            double axy = y1 - y4;
            double axz = z1 - z4;
            double bxx = x1 - x2;
            double bxy = y1 - y2;
            double bxz = z1 - z2;

            double nx = axy * bxz - axz * bxy;
            double ny = axz * bxx - axx * bxz;
            double nz = axx * bxy - axy * bxx;

            // Collinear or coincident corners give a near-zero normal, so no frame can be built.
            double len = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (len < 1e-14)
                return false;

            nx /= len;
            ny /= len;
            nz /= len;

            double wx = nx;
            double wy = ny;
            double wz = nz;

            double ux, uy, uz;
            // horiz is the normal's length in the global XY plane; below 1e-3 the face is treated
            // as horizontal, with its normal within about 0.06 degrees of vertical.
            double horiz = Math.Sqrt(wx * wx + wy * wy);
            if (horiz < 1.0e-3)
            {
                // On a horizontal face, local y is global Y with any normal part removed, and
                // local z is turned upward, which sets the flag. Example: p4=(0,0,0), p1=(1,0,0),
                // p2=(1,1,0) give n=(0,0,-1), so w becomes (0,0,1) and the frame is global X, Y,
                // Z.
                ux = 0.0;
                uy = 1.0;
                uz = 0.0;
                double u0 = ux * wx + uy * wy + uz * wz;
                ux -= u0 * wx;
                uy -= u0 * wy;
                uz -= u0 * wz;
                double uLen = Math.Sqrt(ux * ux + uy * uy + uz * uz);
                if (uLen < 1e-14)
                    return false;

                ux /= uLen;
                uy /= uLen;
                uz /= uLen;

                if (wz < 0)
                {
                    wx = -wx;
                    wy = -wy;
                    wz = -wz;
                    faceFlippedFromMesh = true;
                }
            }
            else
            {
                // On an inclined face, local y is global Z minus its normal part, (Z·w)w, which is
                // the uphill direction within the plane.
                ux = -wz * wx;
                uy = -wz * wy;
                uz = 1.0 - wz * wz;
                double uLen = Math.Sqrt(ux * ux + uy * uy + uz * uz);
                if (uLen < 1e-14)
                    return false;

                ux /= uLen;
                uy /= uLen;
                uz /= uLen;

                if (uz < 0)
                {
                    ux = -ux;
                    uy = -uy;
                    uz = -uz;
                }

                // Edge 4→1 minus its part along local y is the horizontal in-plane direction, and
                // crossing it with y gives the normal, so ex ends up along that direction. If edge
                // 4→1 points straight uphill, the mesh normal is kept as w.
                double axNorm = axx;
                double ayNorm = axy;
                double azNorm = axz;
                double proj = axNorm * ux + ayNorm * uy + azNorm * uz;
                axNorm -= proj * ux;
                ayNorm -= proj * uy;
                azNorm -= proj * uz;
                double nLen = Math.Sqrt(axNorm * axNorm + ayNorm * ayNorm + azNorm * azNorm);
                if (nLen > 1e-14)
                {
                    axNorm /= nLen;
                    ayNorm /= nLen;
                    azNorm /= nLen;

                    double sx = ayNorm * uz - azNorm * uy;
                    double sy = azNorm * ux - axNorm * uz;
                    double sz = axNorm * uy - ayNorm * ux;
                    double sLen = Math.Sqrt(sx * sx + sy * sy + sz * sz);
                    if (sLen > 1e-14)
                    {
                        sx /= sLen;
                        sy /= sLen;
                        sz /= sLen;
                        // Example: p4=(0,0,0), p1=(1,0,0), p2=(1,0,1) give n=(0,1,0), u=(0,0,1)
                        // and s=(0,-1,0), so the flag is true and the frame is ex=(1,0,0),
                        // ey=(0,0,1), ez=(0,-1,0).
                        faceFlippedFromMesh = nx * sx + ny * sy + nz * sz < 0;
                        wx = sx;
                        wy = sy;
                        wz = sz;
                    }
                }
            }

            // ex = ey × ez makes a right-handed frame; u and w are already unit and perpendicular,
            // so normalising only removes rounding.
            double ppx = uy * wz - uz * wy;
            double ppy = uz * wx - ux * wz;
            double ppz = ux * wy - uy * wx;
            double pLen = Math.Sqrt(ppx * ppx + ppy * ppy + ppz * ppz);
            if (pLen < 1e-14)
                return false;

            ppx /= pLen;
            ppy /= pLen;
            ppz /= pLen;

            ex = new[] { ppx, ppy, ppz };
            ey = new[] { ux, uy, uz };
            ez = new[] { wx, wy, wz };
            return true;
        }

        public static bool TryBuild(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double x4, double y4, double z4,
            out double[] ex, out double[] ey, out double[] ez)
        {
            return TryBuild(x1, y1, z1, x2, y2, z2, x4, y4, z4, out ex, out ey, out ez, out _);
        }

        /// <summary>True when edge 4→1 points along local +x and edge 2→1 along local +y.</summary>
        public static bool EdgesAlignWithCsi(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double x4, double y4, double z4)
        {
            if (!TryBuild(x1, y1, z1, x2, y2, z2, x4, y4, z4, out var ex, out var ey, out _, out _))
                return false;

            // Each edge is projected on its axis. With the wall example in TryBuild, dx42 = 1 but
            // dy12 = -1, so that order is rejected.
            double dx42 = (x1 - x4) * ex[0] + (y1 - y4) * ex[1] + (z1 - z4) * ex[2];
            double dy12 = (x1 - x2) * ey[0] + (y1 - y2) * ey[1] + (z1 - z2) * ey[2];
            return dx42 > 0 && dy12 > 0;
        }

        /// <summary>
        /// Finds a corner order (trying each rotation of the drawn and the reversed order) whose edges align with the local axes.
        /// </summary>
        public static bool TryPickAlignedCornerOrder(
            double[] px, double[] py, double[] pz,
            out int[] order)
        {
            order = null;
            if (px == null || py == null || pz == null || px.Length < 4 || py.Length < 4 || pz.Length < 4)
                return false;

            // Tries the drawn cycle and its reverse, with each rotation putting a different corner
            // in the role of corner 1, for eight tries in all. The first match wins, and only the
            // first four array entries are read.
            var normalQuad = new[] { 0, 1, 2, 3 };
            var reversedQuad = new[] { 0, 3, 2, 1 };
            var candidates = new[] { normalQuad, reversedQuad };

            for (int c = 0; c < candidates.Length; c++)
            {
                var idx = candidates[c];
                for (int rot = 0; rot < 4; rot++)
                {
                    int m1 = idx[rot];
                    int m2 = idx[(rot + 1) % 4];
                    int m3 = idx[(rot + 2) % 4];
                    int m4 = idx[(rot + 3) % 4];
                    // Corner 3 takes no part in the test, because the frame depends only on
                    // corners 1, 2 and 4.
                    if (!EdgesAlignWithCsi(px[m1], py[m1], pz[m1], px[m2], py[m2], pz[m2], px[m4], py[m4], pz[m4]))
                        continue;

                    order = new[] { m1, m2, m3, m4 };
                    return true;
                }
            }

            return false;
        }

        /// <summary>Fills the 24x24 block-diagonal global→local transform and its transpose.</summary>
        public static bool FillT24(
            double[,] T,
            double[,] Tt,
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double x4, double y4, double z4)
        {
            return FillT24(T, Tt, x1, y1, z1, x2, y2, z2, x4, y4, z4, out _);
        }

        /// <param name="faceFlippedFromMesh">True when the local z-axis points opposite to the face normal of the given corner order.</param>
        public static bool FillT24(
            double[,] T,
            double[,] Tt,
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double x4, double y4, double z4,
            out bool faceFlippedFromMesh)
        {
            faceFlippedFromMesh = false;
            if (T == null || Tt == null)
                return false;

            // If TryBuild fails, T and Tt are left untouched.
            if (!TryBuild(x1, y1, z1, x2, y2, z2, x4, y4, z4, out var ex, out var ey, out var ez, out faceFlippedFromMesh))
                return false;

            // T and Tt must be at least 24x24; everything outside the diagonal blocks is cleared
            // on each call.
            for (int i = 0; i < 24; i++)
            {
                for (int j = 0; j < 24; j++)
                    T[i, j] = 0.0;
            }

            // The same 3x3 rotation, with rows ex, ey and ez, fills all eight diagonal blocks, so
            // T maps each consecutive global x,y,z triplet of a 24-vector to local components.
            for (int node = 0; node < 8; node++)
            {
                int b = 3 * node;
                T[b + 0, b + 0] = ex[0];
                T[b + 0, b + 1] = ex[1];
                T[b + 0, b + 2] = ex[2];
                T[b + 1, b + 0] = ey[0];
                T[b + 1, b + 1] = ey[1];
                T[b + 1, b + 2] = ey[2];
                T[b + 2, b + 0] = ez[0];
                T[b + 2, b + 1] = ez[1];
                T[b + 2, b + 2] = ez[2];
            }

            // The rows are orthonormal, so the transpose Tt is also the local→global inverse.
            for (int i = 0; i < 24; i++)
            {
                for (int j = 0; j < 24; j++)
                    Tt[j, i] = T[i, j];
            }

            return true;
        }
    }
}
