/*
 * Maps between wall points and (u,v) coordinates on a wall's four-cornered quad, and converts
 * model axes to display axes. Shell-based methods read corner joints through
 * StructuralModelAnalysisBridge via TryGetWallCorners, while host-based methods read the same
 * corners stored on a WallOpeningStore.WallHost. The forward map blends along the bottom and top
 * edges by u and then between them by v. The inverse map projects the point onto the plane of the
 * bottom and start edges and solves a 2×2 system.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Analysis
{
    // Geometry of wall openings, in ETABS coordinates:
    //   (Xbs,Ybs,Zbs) start-bottom  (Xbe,Ybe,Zbe) end-bottom
    //   (Xte,Yte,Zte) end-top       (Xts,Yts,Zts) start-top
    public static class WallOpeningGeometry
    {
        public static bool TryGetWallCorners(int shell,
            out double xbs, out double ybs, out double zbs,
            out double xbe, out double ybe, out double zbe,
            out double xte, out double yte, out double zte,
            out double xts, out double yts, out double zts)
        {
            // Every output is zeroed first, so a false return leaves all twelve coordinates at
            // zero.
            zts = yts = xts = zte = yte = xte = zbe = ybe = xbe
                = zbs = ybs = xbs = 0.0;
            // Only shell type 2 is accepted; any other type returns false.
            if (StructuralModelAnalysisBridge.GetShellType(shell) != 2)
            {
                return false;
            }
            var j1 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 1);
            var j2 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 2);
            var j3 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 3);
            var j4 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 4);
            // Joint numbers below 1 mean no usable joint, so a quad with any of them is rejected.
            if (j1 < 1 || j2 < 1 || j3 < 1 || j4 < 1) return false;

            // Joint order maps as 1 start-top, 2 start-bottom, 3 end-bottom and 4 end-top, the
            // same frame CornerOnHost uses.
            xts = StructuralModelAnalysisBridge.GetX(j1);
            yts = StructuralModelAnalysisBridge.GetY(j1);
            zts = StructuralModelAnalysisBridge.GetZ(j1);
            xbs = StructuralModelAnalysisBridge.GetX(j2);
            ybs = StructuralModelAnalysisBridge.GetY(j2);
            zbs = StructuralModelAnalysisBridge.GetZ(j2);
            xbe = StructuralModelAnalysisBridge.GetX(j3);
            ybe = StructuralModelAnalysisBridge.GetY(j3);
            zbe = StructuralModelAnalysisBridge.GetZ(j3);
            xte = StructuralModelAnalysisBridge.GetX(j4);
            yte = StructuralModelAnalysisBridge.GetY(j4);
            zte = StructuralModelAnalysisBridge.GetZ(j4);
            return true;
        }

        /// <summary>ETABS point at parametric (u,v) of a quad.</summary>
        public static void CornerAms(int shell, double u, double v,
            out double x, out double y, out double z)
        {
            // A shell whose corners cannot be read yields the point (0,0,0).
            x = y = z = 0.0;
            double xbs, ybs, zbs, xbe, ybe, zbe, xte, yte, zte, xts, yts, zts;
            if (!TryGetWallCorners(shell, out xbs, out ybs, out zbs,
                out xbe, out ybe, out zbe, out xte, out yte, out zte,
                out xts, out yts, out zts))
            {
                return;
            }
            // u runs along the bottom and top edges, then v blends between those two points. For
            // example, u=0.5, v=0 is the bottom edge midpoint, and u=0, v=1 is the start-top
            // corner.
            double bx = xbs + (xbe - xbs) * u;
            double by = ybs + (ybe - ybs) * u;
            double bz = zbs + (zbe - zbs) * u;
            double tx = xts + (xte - xts) * u;
            double ty = yts + (yte - yts) * u;
            double tz = zts + (zte - zts) * u;
            x = bx + (tx - bx) * v;
            y = by + (ty - by) * v;
            z = bz + (tz - bz) * v;
        }

        /// <summary>
        /// Parametric coordinates of a point against a quad, found by
        /// projecting the point onto the plane spanned by the start-bottom
        /// corner and its bottom and start edges. The point need not lie in
        /// that plane; its distance to it is returned so the caller can decide
        /// whether it is acceptable. Returns false when the projection is
        /// unusable.
        /// </summary>
        public static bool TryProjectAmsToUv(int shell, double x, double y, double z,
            out double u, out double v, out double dist)
        {
            u = v = 0.0;
            dist = double.MaxValue;
            double xbs, ybs, zbs, xbe, ybe, zbe, xte, yte, zte, xts, yts, zts;
            if (!TryGetWallCorners(shell, out xbs, out ybs, out zbs,
                out xbe, out ybe, out zbe, out xte, out yte, out zte,
                out xts, out yts, out zts))
            {
                return false;
            }
            // The u axis is the bottom edge and the v axis is the start edge. The end-top corner
            // is not used, so this inverts CornerAms exactly only when the quad is a
            // parallelogram.
            double ux = xbe - xbs, uy = ybe - ybs, uz = zbe - zbs;
            double vx = xts - xbs, vy = yts - ybs, vz = zts - zbs;
            double uu = ux * ux + uy * uy + uz * uz;
            double vv = vx * vx + vy * vy + vz * vz;
            // Degenerate edges would make the system singular, so they are rejected.
            if (uu < 1e-18 || vv < 1e-18) return false;

            double px = x - xbs, py = y - ybs, pz = z - zbs;
            var nx = uy * vz - uz * vy;
            var ny = uz * vx - ux * vz;
            var nz = ux * vy - uy * vx;
            double nl = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            // A near-zero normal means the two edges are parallel and span no plane.
            if (nl < 1e-12) return false;
            nx /= nl; ny /= nl; nz /= nl;
            double d0 = px * nx + py * ny + pz * nz;
            dist = Math.Abs(d0);
            // The off-plane component is removed, so u and v come from the in-plane projection
            // only.
            px -= d0 * nx; py -= d0 * ny; pz -= d0 * nz;

            // These are the normal equations with the Gram matrix of the edges. For edges (1,0,0)
            // and (0,0,1), a11=a22=1, a12=0 and det=1, so the point (0.3,5,0.6) gives u=0.3, v=0.6
            // and dist=5.
            double a11 = uu;
            double a22 = vv;
            double a12 = ux * vx + uy * vy + uz * vz;
            double b1 = px * ux + py * uy + pz * uz;
            double b2 = px * vx + py * vy + pz * vz;
            double det = a11 * a22 - a12 * a12;
            // det equals the squared length of the unnormalized normal, so this test rejects
            // near-parallel edges more strictly than the nl check.
            if (Math.Abs(det) < 1e-18) return false;
            u = (b1 * a22 - b2 * a12) / det;
            v = (b2 * a11 - b1 * a12) / det;
            return true;
        }

        // ---- coordinate conversion (ETABS -> OpenGL) ------------------------
        //   glX = ams.x,  glY = ams.z,  glZ = -ams.y

        public static void AmsToGl(double x, double y, double z,
            out double gx, out double gy, out double gz)
        {
            // The model's vertical z becomes GL y, and model y is negated. This is a rotation
            // about x that keeps handedness; for example, (1,2,3) maps to (1,3,-2).
            gx = x; gy = z; gz = -y;
        }

        // ---- host quad frame ------------------------------------------------
        // Corners are taken as start-bottom = 2, end-bottom = 3,
        // end-top = 4, start-top = 1.

        /// <summary>Point at (u,v) of a host's quad.</summary>
        public static void CornerOnHost(WallOpeningStore.WallHost host,
            double u, double v,
            out double x, out double y, out double z)
        {
            // A null host yields the origin.
            x = y = z = 0.0;
            if (host == null) return;
            // The same blend as CornerAms, with corners 2 and 3 as the bottom edge and 1 and 4 as
            // the top edge.
            double bx = host.X2 + (host.X3 - host.X2) * u;
            double by = host.Y2 + (host.Y3 - host.Y2) * u;
            double bz = host.Z2 + (host.Z3 - host.Z2) * u;
            double tx = host.X1 + (host.X4 - host.X1) * u;
            double ty = host.Y1 + (host.Y4 - host.Y1) * u;
            double tz = host.Z1 + (host.Z4 - host.Z1) * u;
            x = bx + (tx - bx) * v;
            y = by + (ty - by) * v;
            z = bz + (tz - bz) * v;
        }

        /// <summary>(u,v) and residual distance of a point against
        /// a host's quad plane. Same projection as above.</summary>
        public static bool TryProjectHost(WallOpeningStore.WallHost host,
            double x, double y, double z,
            out double u, out double v, out double dist)
        {
            u = v = 0.0;
            dist = double.MaxValue;
            if (host == null) return false;
            // Only corners 1, 2 and 3 are read; X4/Y4/Z4 play no part in the projection.
            double xbs = host.X2, ybs = host.Y2, zbs = host.Z2;
            double xbe = host.X3, ybe = host.Y3, zbe = host.Z3;
            double xts = host.X1, yts = host.Y1, zts = host.Z1;
            double ux = xbe - xbs, uy = ybe - ybs, uz = zbe - zbs;
            double vx = xts - xbs, vy = yts - ybs, vz = zts - zbs;
            double uu = ux * ux + uy * uy + uz * uz;
            double vv = vx * vx + vy * vy + vz * vz;
            if (uu < 1e-18 || vv < 1e-18) return false;
            double px = x - xbs, py = y - ybs, pz = z - zbs;
            var nx = uy * vz - uz * vy;
            var ny = uz * vx - ux * vz;
            var nz = ux * vy - uy * vx;
            double nl = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (nl < 1e-12) return false;
            nx /= nl; ny /= nl; nz /= nl;
            double d0 = px * nx + py * ny + pz * nz;
            dist = Math.Abs(d0);
            px -= d0 * nx; py -= d0 * ny; pz -= d0 * nz;
            double a11 = uu, a22 = vv, a12 = ux * vx + uy * vy + uz * vz;
            double b1 = px * ux + py * uy + pz * uz;
            double b2 = px * vx + py * vy + pz * vz;
            double det = a11 * a22 - a12 * a12;
            // Both failure checks mirror TryProjectAmsToUv, so a false return leaves u=v=0. dist
            // is then either double.MaxValue or the plane distance already computed.
            if (Math.Abs(det) < 1e-18) return false;
            u = (b1 * a22 - b2 * a12) / det;
            v = (b2 * a11 - b1 * a12) / det;
            return true;
        }
    }
}
