/*
 * Locates a global point relative to a four-node panel. It builds an in-plane frame from the
 * nodes, projects the nodes and the point into that frame, and then solves the bilinear quad map
 * by Newton iteration for the natural coordinates. TryLocate does all the work and uses Normalize
 * for its two unit vectors. The Xi/Eta tables give each node's corner in natural coordinates, so
 * the node order in the input must follow them. Degenerate geometry, a singular Jacobian,
 * divergence or a point too far outside all make it return false, leaving weights and projected
 * null.
 */
using System;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// Trova il punto (x,y,z) di un pannello su una faccia planare qualsiasi (4 nodi,
    /// coordinate globali):
    /// d = (P1-P0)+(P2-P3), n = (P2-P0)x(P3-P1), r = n x d; coordinate locali per
    /// proiezione; coordinate (q,r) da Newton sulle shape function bilineari esatte.
    /// </summary>
    public static class ShellPointLocator
    {
        /// <summary>
        /// Node corners go counterclockwise from (-1,-1): node 0 at (-1,-1), node 1 at (1,-1), node
        /// 2 at (1,1), node 3 at (-1,1), so nodes[i] must be given in that order around the panel.
        /// </summary>
        private static readonly double[] Xi =  { -1, 1, 1, -1 };
        private static readonly double[] Eta = { -1, -1, 1, 1 };

        /// <summary>
        /// Restituisce i pesi delle shape function del punto proiettato sul pannello, il
        /// punto proiettato e la distanza del punto dal pannello lungo la normale. Il punto
        /// è accettato anche poco fuori dal pannello (fino a 2*inPlaneTol rispetto al lato
        /// più corto); le coordinate naturali vengono poi limitate a [-1,1].
        /// </summary>
        public static bool TryLocate(double[][] nodes,
                                     double px, double py, double pz,
                                     double inPlaneTol,
                                     out double[] weights,
                                     out double[] projected,
                                     out double normalDistance,
                                     out double outside)
        {
            weights = null; projected = null; normalDistance = 0;
            outside = 0;

            // The centroid is the origin of the local frame, which keeps the projected coordinates
            // small compared with the panel size.
            double cx = 0, cy = 0, cz = 0;
            for (int i = 0; i < 4; i++) { cx += nodes[i][0]; cy += nodes[i][1]; cz += nodes[i][2]; }
            cx *= 0.25; cy *= 0.25; cz *= 0.25;

            // The first axis is the average direction of the two edges 0->1 and 3->2, which run
            // along the same side pair; it is null when they cancel, for example when the nodes
            // collapse.
            double[] d = Normalize(nodes[1][0] - nodes[0][0] + nodes[2][0] - nodes[3][0],
                                   nodes[1][1] - nodes[0][1] + nodes[2][1] - nodes[3][1],
                                   nodes[1][2] - nodes[0][2] + nodes[2][2] - nodes[3][2]);
            if (d == null) return false;

            double[] e1 = { nodes[2][0] - nodes[0][0], nodes[2][1] - nodes[0][1], nodes[2][2] - nodes[0][2] };
            double[] e2 = { nodes[3][0] - nodes[1][0], nodes[3][1] - nodes[1][1], nodes[3][2] - nodes[1][2] };
            // The normal is the cross product of the diagonals 0->2 and 1->3, so it stays defined
            // for any convex quad and is null only when the diagonals are parallel.
            double[] n = Normalize(e1[1] * e2[2] - e1[2] * e2[1],
                                   e1[2] * e2[0] - e1[0] * e2[2],
                                   e1[0] * e2[1] - e1[1] * e2[0]);
            if (n == null) return false;

            // For a planar quad, d lies in the plane, so r = n x d is a unit in-plane axis at
            // right angles to d.
            double[] r = { n[1] * d[2] - n[2] * d[1], n[2] * d[0] - n[0] * d[2], n[0] * d[1] - n[1] * d[0] };

            var u = new double[4];
            var v = new double[4];
            // Scale is the shortest of the four edges 0-1, 1-2, 2-3 and 3-0; it converts the
            // length tolerance into natural-coordinate units below.
            double scale = double.MaxValue;
            for (int i = 0; i < 4; i++)
            {
                double rx = nodes[i][0] - cx, ry = nodes[i][1] - cy, rz = nodes[i][2] - cz;
                u[i] = rx * d[0] + ry * d[1] + rz * d[2];
                v[i] = rx * r[0] + ry * r[1] + rz * r[2];
                double[] a = nodes[i]; double[] b = nodes[(i + 1) % 4];
                double len = System.Math.Sqrt((b[0] - a[0]) * (b[0] - a[0]) + (b[1] - a[1]) * (b[1] - a[1]) + (b[2] - a[2]) * (b[2] - a[2]));
                if (len < scale) scale = len;
            }
            // The negated test also rejects NaN, not just a zero-length edge.
            if (!(scale > 1e-9)) return false;

            double pu = (px - cx) * d[0] + (py - cy) * d[1] + (pz - cz) * d[2];
            double pv = (px - cx) * r[0] + (py - cy) * r[1] + (pz - cz) * r[2];

            double q = 0, rr = 0;
            bool converged = false;
            // Newton runs from the panel centre (0,0) for up to 30 steps; ru and rv are the
            // residuals of the mapped position minus the target (pu,pv).
            for (int it = 0; it < 30; it++)
            {
                double ru = -pu, rv = -pv;
                double Juu = 0, Juv = 0, Jvu = 0, Jvv = 0;
                for (int i = 0; i < 4; i++)
                {
                    double N = 0.25 * (1.0 + Xi[i] * q) * (1.0 + Eta[i] * rr);
                    double dNq = 0.25 * Xi[i] * (1.0 + Eta[i] * rr);
                    double dNr = 0.25 * Eta[i] * (1.0 + Xi[i] * q);
                    ru += N * u[i]; rv += N * v[i];
                    Juu += dNq * u[i]; Juv += dNr * u[i];
                    Jvu += dNq * v[i]; Jvv += dNr * v[i];
                }
                double det = Juu * Jvv - Juv * Jvu;
                if (System.Math.Abs(det) < 1e-18) return false;
                // This is Cramer's rule for the 2x2 Jacobian system J*(dq,drr) = (ru,rv).
                double dq = (Jvv * ru - Juv * rv) / det;
                double drr = (-Jvu * ru + Juu * rv) / det;
                q -= dq; rr -= drr;
                // A point whose natural coordinates pass 50 is treated as diverged, since no
                // acceptable point lies that far outside [-1,1].
                if (System.Math.Abs(q) > 50 || System.Math.Abs(rr) > 50) return false;
                if (System.Math.Abs(dq) < 1e-13 && System.Math.Abs(drr) < 1e-13) { converged = true; break; }
            }
            if (!converged) return false;

            // Outside is how far the larger natural coordinate goes past 1. For example, with
            // q=1.05, rr=0.3, inPlaneTol=0.1 and scale=2, outside=0.05 and the limit is 0.1, so
            // the point is accepted. Outside is set even when the point is then rejected.
            double distLimit = 2.0 * inPlaneTol / scale;
            outside = System.Math.Max(0.0, System.Math.Max(System.Math.Abs(q) - 1.0, System.Math.Abs(rr) - 1.0));
            if (outside > distLimit) return false;
            // Clamping moves a slightly outside point onto the panel edge, so the weights stay in
            // [0,1] and sum to 1.
            if (q > 1) q = 1; else if (q < -1) q = -1;
            if (rr > 1) rr = 1; else if (rr < -1) rr = -1;

            weights = new double[4];
            projected = new double[3];
            for (int i = 0; i < 4; i++)
            {
                double Ni = 0.25 * (1.0 + Xi[i] * q) * (1.0 + Eta[i] * rr);
                weights[i] = Ni;
                projected[0] += Ni * nodes[i][0];
                projected[1] += Ni * nodes[i][1];
                projected[2] += Ni * nodes[i][2];
            }
            // This is the signed distance along n from the clamped projection, so it is positive
            // on the side n points to.
            normalDistance = (px - projected[0]) * n[0] + (py - projected[1]) * n[1] + (pz - projected[2]) * n[2];
            return true;
        }

        private static double[] Normalize(double x, double y, double z)
        {
            double l = System.Math.Sqrt(x * x + y * y + z * z);
            // The negated test returns null for NaN lengths as well as for near-zero vectors.
            if (!(l > 1e-14)) return null;
            return new[] { x / l, y / l, z / l };
        }
    }
}
