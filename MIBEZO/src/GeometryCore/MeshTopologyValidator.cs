/*
 * Checks a triangle mesh for closure and winding consistency and gathers defect counts into a
 * report. Validate walks each triangle once. It rejects out-of-range indices and near-zero-area
 * faces, keys the rest by sorted vertex indices to find duplicates, and records each undirected
 * edge's use count and direction balance through MarkEdge. A final pass over those edge tallies
 * classifies open, non-manifold and oppositely wound edges. IsClosedAndConsistent then requires at
 * least one triangle and every defect count at zero.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.GeometryCore
{
    internal struct TopologyTriangle
    {
        internal int A;
        internal int B;
        internal int C;
        /// <summary>
        /// Only checked when Validate gets requireOwner; then any value of zero or below counts as
        /// missing.
        /// </summary>
        internal int Owner;

        internal TopologyTriangle(int a, int b, int c, int owner)
        {
            A = a;
            B = b;
            C = c;
            Owner = owner;
        }
    }

    internal sealed class MeshTopologyReport
    {
        internal int TriangleCount;
        internal int OpenEdges;
        internal int NonManifoldEdges;
        internal int InconsistentWindingEdges;
        internal int DegenerateTriangles;
        internal int DuplicateTriangles;
        internal int MissingOwners;
        internal double SignedVolume;

        internal bool IsClosedAndConsistent
        {
            get
            {
                // A null vertex or triangle list yields a report with TriangleCount 0, so this is
                // false for it.
                return TriangleCount > 0 &&
                       OpenEdges == 0 &&
                       NonManifoldEdges == 0 &&
                       InconsistentWindingEdges == 0 &&
                       DegenerateTriangles == 0 &&
                       DuplicateTriangles == 0 &&
                       MissingOwners == 0;
            }
        }
    }

    internal static class MeshTopologyValidator
    {
        internal static MeshTopologyReport Validate(IList<GeometryPoint3> vertices, IList<TopologyTriangle> triangles, bool requireOwner)
        {
            MeshTopologyReport report = new MeshTopologyReport();
            if (vertices == null || triangles == null) return report;
            Dictionary<string, int> uses = new Dictionary<string, int>();
            Dictionary<string, int> directionBalance = new Dictionary<string, int>();
            HashSet<string> keys = new HashSet<string>();
            foreach (TopologyTriangle triangle in triangles)
            {
                report.TriangleCount++;
                if (requireOwner && triangle.Owner <= 0) report.MissingOwners++;
                // A triangle with any index outside the vertex list counts as degenerate and adds
                // no edges, volume or duplicate key.
                if (!Valid(triangle.A, vertices.Count) || !Valid(triangle.B, vertices.Count) || !Valid(triangle.C, vertices.Count))
                {
                    report.DegenerateTriangles++;
                    continue;
                }
                GeometryPoint3 a = vertices[triangle.A], b = vertices[triangle.B], c = vertices[triangle.C];
                GeometryPoint3 normal = Cross(Subtract(b, a), Subtract(c, a));
                // The squared cross product is four times the squared area, so this rejects faces
                // of area at most 5e-10. Skipped faces mark no edges, so a neighbour sharing an
                // edge with one may see that edge as open.
                if (Dot(normal, normal) <= 1e-18) { report.DegenerateTriangles++; continue; }
                int minIndex = Math.Min(triangle.A, Math.Min(triangle.B, triangle.C));
                int maxIndex = Math.Max(triangle.A, Math.Max(triangle.B, triangle.C));
                // Sum minus min and max leaves the third index: for 7,2,5 it is 14-2-7=5, key
                // 2:5:7. A face repeated in any rotation or winding is therefore a duplicate, and
                // duplicates still mark their edges.
                int middleIndex = triangle.A + triangle.B + triangle.C - minIndex - maxIndex;
                if (!keys.Add(minIndex + ":" + middleIndex + ":" + maxIndex)) report.DuplicateTriangles++;
                MarkEdge(uses, directionBalance, triangle.A, triangle.B);
                MarkEdge(uses, directionBalance, triangle.B, triangle.C);
                MarkEdge(uses, directionBalance, triangle.C, triangle.A);
                // Adds the signed volume of the tetrahedron the face forms with the origin; over a
                // closed mesh the sum is the enclosed volume, positive when faces wind
                // counterclockwise seen from outside.
                report.SignedVolume += Dot(a, Cross(b, c)) / 6.0;
            }
            foreach (KeyValuePair<string, int> entry in uses)
            {
                if (entry.Value == 1) report.OpenEdges++;
                else if (entry.Value > 2) report.NonManifoldEdges++;
                // MarkEdge adds +1 when an edge is walked from lower to higher index and -1
                // otherwise. Two faces with matching winding walk a shared edge in opposite
                // directions and cancel to 0, while plus or minus 2 means both ran it the same
                // way.
                if (entry.Value == 2 && Math.Abs(directionBalance[entry.Key]) == 2) report.InconsistentWindingEdges++;
            }
            return report;
        }

        private static bool Valid(int index, int count) { return index >= 0 && index < count; }

        private static void MarkEdge(Dictionary<string, int> uses, Dictionary<string, int> directions, int a, int b)
        {
            int min = Math.Min(a, b), max = Math.Max(a, b);
            string key = min + ":" + max;
            int count;
            uses.TryGetValue(key, out count);
            int direction;
            directions.TryGetValue(key, out direction);
            uses[key] = count + 1;
            directions[key] = direction + (a == min ? 1 : -1);
        }

        private static GeometryPoint3 Subtract(GeometryPoint3 a, GeometryPoint3 b)
        {
            return new GeometryPoint3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        private static GeometryPoint3 Cross(GeometryPoint3 a, GeometryPoint3 b)
        {
            return new GeometryPoint3(
                a.Y * b.Z - a.Z * b.Y,
                a.Z * b.X - a.X * b.Z,
                a.X * b.Y - a.Y * b.X);
        }

        private static double Dot(GeometryPoint3 a, GeometryPoint3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
    }
}
