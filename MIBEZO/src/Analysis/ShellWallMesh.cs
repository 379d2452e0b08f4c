/*
 * Builds and checks a structured quad mesh over a wall with four corners. The count helpers turn a
 * mesh type and division counts, or a target spacing, into line and quad totals.
 * TryBuildProductMesh spaces stations evenly along the four edges. It intersects each station line
 * in one direction with each station line in the other to get the joints, then numbers the quads
 * from those joints in column-major order. MaxGridError and QuadsAreNonCrossed check that output:
 * the first compares each joint with the bilinear grid over the same corners, and the second
 * rejects collapsed or folded quads.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Analysis
{
    public static class ShellWallMesh
    {
        /// <summary>
        /// A plain 3D point with public fields; being a struct, the points held in the lists and
        /// arrays below are copies, not shared references.
        /// </summary>
        public struct MeshPoint
        {
            public double X, Y, Z;

            public MeshPoint(double x, double y, double z)
            {
                X = x;
                Y = y;
                Z = z;
            }
        }

        /// <summary>
        /// Mesh type 0 always keeps just the two boundary lines, whatever was requested; any other
        /// type gets one line per division plus one, with divisions raised to at least 1, so 4
        /// divisions give 5 lines and 0 or a negative count gives 2.
        /// </summary>
        public static int StoredLineCount(int meshType, int requestedDivisions)
        {
            if (meshType == 0)
                return 2;

            if (requestedDivisions < 1)
                requestedDivisions = 1;

            return requestedDivisions + 1;
        }

        /// <summary>
        /// The product of the segment counts (lines minus one, at least one) in each direction:
        /// mesh type 1 with divX 3 and divY 2 stores 4 and 3 lines, giving 3 × 2 = 6 quads; mesh
        /// type 0 always gives 1.
        /// </summary>
        public static int QuadCount(int meshType, int divX, int divY)
        {
            var lx = StoredLineCount(meshType, divX);
            var ly = StoredLineCount(meshType, divY);
            var segX = Math.Max(1, lx - 1);
            var segY = Math.Max(1, ly - 1);
            return segX * segY;
        }

        /// <summary>
        /// Divisions needed so none is longer than meshDistance, rounded up: length 5 at spacing 2
        /// gives ceil(2.5) = 3. A spacing at or below 1e-12 yields 1 rather than dividing by it,
        /// and a zero or negative length also ends at 1.
        /// </summary>
        public static int AutoDivisions(double length, double meshDistance)
        {
            if (meshDistance <= 1e-12)
                return 1;

            var n = (int)Math.Ceiling(length / meshDistance);
            return n < 1 ? 1 : n;
        }

        /// <summary>
        /// Each direction is rounded up on its own, so lengths 5 and 3 at spacing 2 give 3 × 2 = 6
        /// quads.
        /// </summary>
        public static int AutoQuadCount(double lengthX, double lengthY, double meshDistance)
        {
            return AutoDivisions(lengthX, meshDistance) * AutoDivisions(lengthY, meshDistance);
        }

        /// <summary>
        /// On success joints holds (divX+1)·(divY+1) points and quads holds divX·divY index
        /// quadruples into joints. On a missed intersection both lists stay empty and failReason
        /// names the first failing station pair.
        /// </summary>
        public static bool TryBuildProductMesh(
            MeshPoint j1,
            MeshPoint j2,
            MeshPoint j3,
            MeshPoint j4,
            int divX,
            int divY,
            out List<MeshPoint> joints,
            out List<int[]> quads,
            out string failReason)
        {
            joints = new List<MeshPoint>();
            quads = new List<int[]>();
            failReason = null;

            // Corners are renamed so p1→p2 is the j4→j1 edge and p3→p4 the j3→j2 edge (both split
            // divX ways), while p1→p3 is j4→j3 and p2→p4 is j1→j2 (split divY ways); MaxGridError
            // uses the same pairing for its reference grid.
            var p1 = j4;
            var p2 = j1;
            var p3 = j3;
            var p4 = j2;

            // Counts below 1 are raised to 1, so at least one quad is always produced.
            if (divX < 1)
                divX = 1;

            if (divY < 1)
                divY = 1;

            var stationsX = divX + 1;
            var stationsY = divY + 1;

            // Sample arrays are 1-based: slot 0 is never written, so each needs stations + 1
            // entries.
            var p1p2 = new MeshPoint[stationsX + 1];
            var p3p4 = new MeshPoint[stationsX + 1];
            var p1p3 = new MeshPoint[stationsY + 1];
            var p2p4 = new MeshPoint[stationsY + 1];

            FillEdgeSamples(p1, p2, divX, p1p2);
            FillEdgeSamples(p3, p4, divX, p3p4);
            FillEdgeSamples(p1, p3, divY, p1p3);
            FillEdgeSamples(p2, p4, divY, p2p4);

            var joinState = new bool[stationsX + 1, stationsY + 1];
            var hits = new MeshPoint[stationsX + 1, stationsY + 1];
            var jointStore = 0;

            // Joint (jx, jy) is where the line joining the jx-th samples of the two divX edges
            // meets the line joining the jy-th samples of the two divY edges; one miss aborts the
            // whole build.
            for (var jx = 1; jx <= stationsX; jx++)
            {
                for (var jy = 1; jy <= stationsY; jy++)
                {
                    MeshPoint hit;
                    if (!TryIntersect(p1p2[jx], p3p4[jx], p1p3[jy], p2p4[jy], out hit))
                    {
                        failReason = string.Format("missed intersection X{0}×Y{1}", jx, jy);
                        return false;
                    }

                    hits[jx, jy] = hit;
                    joinState[jx, jy] = true;
                    jointStore++;
                }
            }

            // conn maps each 1-based joint number to itself; the quad loop reads it at 1-based
            // offsets and subtracts 1 to get list indices.
            var conn = new int[jointStore + 1];
            var cursor = 0;
            // Joints are appended jx outer, jy inner, so joint (jx, jy) lands at index
            // (jx−1)·stationsY + (jy−1); MaxGridError reads them in this same order.
            for (var jx = 1; jx <= stationsX; jx++)
            {
                for (var jy = 1; jy <= stationsY; jy++)
                {
                    joints.Add(hits[jx, jy]);
                    cursor++;
                    conn[cursor] = cursor;
                }
            }

            var segX = stationsX - 1;
            var segY = stationsY - 1;
            var quadStore = 0;
            int n4,
                n1,
                n2,
                n3;

            // quadStore holds the 1-based number of the quad's first joint (qx, qy). The extra
            // increment after each column skips that column's last joint, which starts no quad.
            // Adding 1 reaches jy+1 and adding segY+1 (= stationsY) reaches the next column. With
            // divX 2 and divY 1 this yields {0,1,3,2} then {2,3,5,4}.
            for (var qx = 1; qx <= segX; qx++)
            {
                for (var qy = 1; qy <= segY; qy++)
                {
                    quadStore++;

                    n4 = conn[quadStore] - 1;
                    n3 = conn[quadStore + 1] - 1;

                    n2 = conn[quadStore + 2 + segY] - 1;
                    n1 = conn[quadStore + 1 + segY] - 1;

                    // Vertex order (qx,qy), (qx,qy+1), (qx+1,qy+1), (qx+1,qy) walks the quad's
                    // boundary, so its diagonals are q[0]–q[2] and q[1]–q[3] as QuadsAreNonCrossed
                    // assumes.
                    quads.Add(new[] { n4, n3, n2, n1 });
                }

                quadStore++;
            }

            return true;
        }

        /// <summary>
        /// Returns the largest distance between a joint and the bilinear point of the same corners
        /// at u = ix/divX, v = iy/divY, divided by the j1–j3 distance (floored at 1e-9). divX and
        /// divY must be the counts the joints were built with after clamping, and joints must be in
        /// column-major order with enough entries, or indexing overruns or pairs the wrong points.
        /// A 0.01 offset with a j1–j3 distance of 5 reports 0.002.
        /// </summary>
        public static double MaxGridError(
            MeshPoint j1,
            MeshPoint j2,
            MeshPoint j3,
            MeshPoint j4,
            int divX,
            int divY,
            List<MeshPoint> joints)
        {
            var stationsX = divX + 1;
            var stationsY = divY + 1;
            var worst = 0.0;
            var idx = 0;

            for (var ix = 0; ix < stationsX; ix++)
            {
                // A zero division count pins u to 0 instead of dividing by zero, leaving a single
                // station in that direction.
                var u = divX == 0 ? 0.0 : ix / (double)divX;
                for (var iy = 0; iy < stationsY; iy++)
                {
                    var v = divY == 0 ? 0.0 : iy / (double)divY;
                    // a and b lie on the j4→j1 and j3→j2 edges, the pair TryBuildProductMesh split
                    // divX ways.
                    var a = Lerp(j4, j1, u);
                    var b = Lerp(j3, j2, u);
                    var expected = Lerp(a, b, v);
                    var actual = joints[idx++];
                    var d = Dist(actual, expected);
                    var scale = Math.Max(1e-9, Dist(j1, j3));
                    worst = Math.Max(worst, d / scale);
                }
            }

            return worst;
        }

        /// <summary>
        /// Fails at the first quad whose triangle a-b-c or a-c-d has area below 1e-12, or whose
        /// diagonals a-c and b-d do not strictly cross, which rejects collapsed, bow-tie and
        /// concave quads. An empty list returns true; indices are not range-checked.
        /// </summary>
        public static bool QuadsAreNonCrossed(List<MeshPoint> joints, List<int[]> quads)
        {
            foreach (var q in quads)
            {
                var a = joints[q[0]];
                var b = joints[q[1]];
                var c = joints[q[2]];
                var d = joints[q[3]];

                if (TriAreaMag(a, b, c) < 1e-12 || TriAreaMag(a, c, d) < 1e-12)
                    return false;

                if (!SegmentsCrossInPlane(a, c, b, d))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Writes divisions + 1 evenly spaced points from a to b into slots 1..divisions+1, so the
        /// array needs divisions + 2 entries. The end slots take a and b exactly instead of
        /// computed values. Slot i sits at fraction (i−1)/divisions: with 4 divisions slot 3 is the
        /// midpoint. The 1e-15 length floor stops coincident ends from dividing by zero; the
        /// direction then comes out zero and every slot equals a.
        /// </summary>
        private static void FillEdgeSamples(MeshPoint a, MeshPoint b, int divisions, MeshPoint[] store1Based)
        {
            var length = Dist(a, b);
            if (length < 1e-15)
                length = 1e-15;

            var nx = (b.X - a.X) / length;
            var ny = (b.Y - a.Y) / length;
            var nz = (b.Z - a.Z) / length;
            var step = length / divisions;

            store1Based[1] = a;
            store1Based[divisions + 1] = b;

            for (var i = 2; i <= divisions; i++)
                store1Based[i] = new MeshPoint(a.X + nx * (i - 1) * step, a.Y + ny * (i - 1) * step, a.Z + nz * (i - 1) * step);
        }

        /// <summary>
        /// Intersects the line through p1, p2 with the line through p3, p4 by solving in the
        /// coordinate plane where they are least parallel, then requires the point to lie on both
        /// segments (0.0001 parameter slack at each end) and near the second line. Parallel lines,
        /// out-of-plane coordinates differing by 0.1 or more, and points off either segment give
        /// false. hit is assigned before the range checks, so it can hold a point on a false
        /// return.
        /// </summary>
        private static bool TryIntersect(
            MeshPoint p1,
            MeshPoint p2,
            MeshPoint p3,
            MeshPoint p4,
            out MeshPoint hit)
        {
            hit = default(MeshPoint);

            double x1 = p1.X;
            double y1 = p1.Y;
            double z1 = p1.Z;
            double x2 = p2.X;
            double y2 = p2.Y;
            double z2 = p2.Z;
            double x3 = p3.X;
            double y3 = p3.Y;
            double z3 = p3.Z;
            double x4 = p4.X;
            double y4 = p4.Y;
            double z4 = p4.Z;

            // Coordinates within 1e-4 are made equal, first within each line and then across the
            // two lines, so near-equal values become exactly equal before the zero tests below.
            const double snap = 1e-4;

            if (Math.Abs(x1 - x2) <= snap)
                x2 = x1;
            if (Math.Abs(x3 - x4) <= snap)
                x4 = x3;
            if (Math.Abs(y1 - y2) <= snap)
                y2 = y1;
            if (Math.Abs(y3 - y4) <= snap)
                y4 = y3;
            if (Math.Abs(z1 - z2) <= snap)
                z2 = z1;
            if (Math.Abs(z3 - z4) <= snap)
                z4 = z3;

            if (Math.Abs(x1 - x3) <= snap)
                x1 = x3;
            if (Math.Abs(x1 - x4) <= snap)
                x1 = x4;
            if (Math.Abs(x2 - x3) <= snap)
                x2 = x3;
            if (Math.Abs(x2 - x4) <= snap)
                x2 = x4;
            if (Math.Abs(y1 - y3) <= snap)
                y1 = y3;
            if (Math.Abs(y1 - y4) <= snap)
                y1 = y4;
            if (Math.Abs(y2 - y3) <= snap)
                y2 = y3;
            if (Math.Abs(y2 - y4) <= snap)
                y2 = y4;
            if (Math.Abs(z1 - z3) <= snap)
                z1 = z3;
            if (Math.Abs(z1 - z4) <= snap)
                z1 = z4;
            if (Math.Abs(z2 - z3) <= snap)
                z2 = z3;
            if (Math.Abs(z2 - z4) <= snap)
                z2 = z4;

            var dx12 = x2 - x1;
            var dy12 = y2 - y1;
            var dz12 = z2 - z1;
            var dx34 = x4 - x3;
            var dy34 = y4 - y3;
            var dz34 = z4 - z3;

            // Zero direction components become 1e-7, so the later divisions by dx34 never divide
            // by zero and an axis-aligned line keeps a tiny slope in every plane.
            if (dx12 == 0d)
                dx12 = 1e-7;
            if (dy12 == 0d)
                dy12 = 1e-7;
            if (dz12 == 0d)
                dz12 = 1e-7;
            if (dx34 == 0d)
                dx34 = 1e-7;
            if (dy34 == 0d)
                dy34 = 1e-7;
            if (dz34 == 0d)
                dz34 = 1e-7;

            // Each value is the 2D cross product of the two directions projected onto XY, XZ or
            // YZ; zero means those projections are parallel.
            double denXY = Math.Abs(dy12 * dx34 - dx12 * dy34);
            double denXZ = Math.Abs(dz12 * dx34 - dx12 * dz34);
            double denYZ = Math.Abs(dz12 * dy34 - dy12 * dz34);

            if (denXY == 0d && denXZ == 0d && denYZ == 0d)
                return false;

            // Choose the plane with the largest cross product, the best-conditioned solve; with
            // the all-zero case rejected above, the chosen denominator is non-zero. Axis 1 is XY,
            // 2 is XZ, 3 is YZ.
            var axis = 1;
            if (denXZ > denXY && denXZ >= denYZ)
                axis = 2;
            if (denYZ > denXY && denYZ >= denXZ)
                axis = 3;

            double u;
            double s;
            double planeA;
            double planeB;

            if (axis == 1)
            {
                // Solves x1 + u·dx12 = x3 + s·dx34 and y1 + u·dy12 = y3 + s·dy34: eliminating s
                // gives u·den = lhs, then s comes from the X equation; planeA and planeB are each
                // line's Z at those parameters.
                var den = dy12 * dx34 - dx12 * dy34;
                var lhs = y3 * dx34 + x1 * dy34 - x3 * dy34 - y1 * dx34;
                u = lhs / den;
                s = (x1 + u * dx12 - x3) / dx34;
                planeA = z1 + u * dz12;
                planeB = z3 + s * dz34;
            }
            else if (axis == 2)
            {
                // Same elimination in the XZ plane, with Y as the compared coordinate.
                var den = dz12 * dx34 - dx12 * dz34;
                var lhs = z3 * dx34 + x1 * dz34 - x3 * dz34 - z1 * dx34;
                u = lhs / den;
                s = (x1 + u * dx12 - x3) / dx34;
                planeA = y1 + u * dy12;
                planeB = y3 + s * dy34;
            }
            else
            {
                // Same elimination in the YZ plane for u; s again comes from the X equation and X
                // is the compared coordinate.
                var den = dz12 * dy34 - dy12 * dz34;
                var lhs = z3 * dy34 + y1 * dz34 - y3 * dz34 - z1 * dy34;
                u = lhs / den;
                s = (x1 + u * dx12 - x3) / dx34;
                planeA = x1 + u * dx12;
                planeB = x3 + s * dx34;
            }

            // 0.1 is an absolute gap in model units, not scaled by segment length.
            if (Math.Abs(planeA - planeB) >= 0.1)
                return false;

            // Built from the unsnapped p1 and p2, so snapping only affects the solve, not the
            // returned coordinates.
            hit = new MeshPoint(
                p1.X + u * (p2.X - p1.X),
                p1.Y + u * (p2.Y - p1.Y),
                p1.Z + u * (p2.Z - p1.Z));

            if (u < -0.0001 || u > 1.0001)
                return false;

            // A zero-length second segment accepts only a hit within 1e-6 of p3.
            var len34 = Dist(p3, p4);
            if (len34 < 1e-12)
                return Dist(hit, p3) < 1e-6;

            // t34 is the projection of hit onto p3→p4 as a fraction of its length. The last test
            // allows a distance of 1e-4 × max(1, length) from that foot point: 1e-3 for a 10-unit
            // segment, 1e-4 for anything up to 1 unit.
            var t34 = ((hit.X - p3.X) * (p4.X - p3.X) + (hit.Y - p3.Y) * (p4.Y - p3.Y) + (hit.Z - p3.Z) * (p4.Z - p3.Z)) / (len34 * len34);
            if (t34 < -0.0001 || t34 > 1.0001)
                return false;

            var seg34 = Lerp(p3, p4, t34);
            return Dist(hit, seg34) < 1e-4 * Math.Max(1.0, len34);
        }

        private static MeshPoint Lerp(MeshPoint a, MeshPoint b, double u)
        {
            return new MeshPoint(
                a.X + (b.X - a.X) * u,
                a.Y + (b.Y - a.Y) * u,
                a.Z + (b.Z - a.Z) * u);
        }

        private static double Dist(MeshPoint a, MeshPoint b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            double dz = a.Z - b.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Half the magnitude of (b−a)×(c−a), the triangle's area whatever its winding.
        /// </summary>
        private static double TriAreaMag(MeshPoint a, MeshPoint b, MeshPoint c)
        {
            var ux = b.X - a.X;
            var uy = b.Y - a.Y;
            var uz = b.Z - a.Z;
            var vx = c.X - a.X;
            var vy = c.Y - a.Y;
            var vz = c.Z - a.Z;

            var cx = uy * vz - uz * vy;
            var cy = uz * vx - ux * vz;
            var cz = ux * vy - uy * vx;

            return 0.5 * Math.Sqrt(cx * cx + cy * cy + cz * cz);
        }

        /// <summary>
        /// Projects onto the coordinate plane that drops the largest component of triangle a, b,
        /// c's normal, so the projection does not flatten the shape, then tests a-b against c-d in
        /// 2D. Callers pass a quad's two diagonals, so that triangle uses three of its corners.
        /// </summary>
        private static bool SegmentsCrossInPlane(MeshPoint a, MeshPoint b, MeshPoint c, MeshPoint d)
        {
            double ux = b.X - a.X;
            double uy = b.Y - a.Y;
            double uz = b.Z - a.Z;
            double vx = c.X - a.X;
            double vy = c.Y - a.Y;
            double vz = c.Z - a.Z;

            var cx = uy * vz - uz * vy;
            var cy = uz * vx - ux * vz;
            var cz = ux * vy - uy * vx;

            var axN = Math.Abs(cx);
            var ayN = Math.Abs(cy);
            var azN = Math.Abs(cz);

            Func<MeshPoint, double> p1, p2;

            if (azN >= axN && azN >= ayN)
            {
                p1 = q => q.X;
                p2 = q => q.Y;
            }
            else if (ayN >= axN)
            {
                p1 = q => q.X;
                p2 = q => q.Z;
            }
            else
            {
                p1 = q => q.Y;
                p2 = q => q.Z;
            }

            var ax = p1.Invoke(a);
            var ay = p2.Invoke(a);
            var bx = p1.Invoke(b);
            var by = p2.Invoke(b);
            var cxp = p1.Invoke(c);
            var cyp = p2.Invoke(c);
            var dxp = p1.Invoke(d);
            var dyp = p2.Invoke(d);

            return Cross2d(ax, ay, bx, by, cxp, cyp, dxp, dyp);
        }

        /// <summary>
        /// Each segment's endpoints must lie strictly on opposite sides of the other; touching, an
        /// endpoint on the other segment or collinear overlap all return false.
        /// </summary>
        private static bool Cross2d(
            double ax,
            double ay,
            double bx,
            double by,
            double cx,
            double cy,
            double dx,
            double dy)
        {
            var d1 = Side(ax, ay, bx, by, cx, cy);
            var d2 = Side(ax, ay, bx, by, dx, dy);
            var d3 = Side(cx, cy, dx, dy, ax, ay);
            var d4 = Side(cx, cy, dx, dy, bx, by);

            return d1 * d2 < 0d && d3 * d4 < 0d;
        }

        /// <summary>
        /// Twice the signed area of triangle a, b, p: positive when p is left of a→b, negative when
        /// right, zero when collinear; a=(0,0), b=(1,0), p=(0,1) gives 1.
        /// </summary>
        private static double Side(double ax, double ay, double bx, double by, double px, double py)
        {
            return (bx - ax) * (py - ay) - (by - ay) * (px - ax);
        }
    }
}
