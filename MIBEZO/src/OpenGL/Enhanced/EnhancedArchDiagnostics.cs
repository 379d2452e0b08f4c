/*
 * Takes a one-off manifold and winding snapshot of a mesh and publishes it through the static Last
 * property. Most counters are copied straight from the mesh. Triangles are counted by walking each
 * submesh's index list in groups of three. Inconsistent winding is found by summing, for every
 * undirected edge, +1 or -1 for each directed use. A null mesh yields a snapshot with every
 * counter at zero.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Lightweight manifold / winding report for the active <see cref="EnhancedArchMesh"/> (diagnostics-only).
    /// </summary>
    internal sealed class EnhancedArchDiagnostics
    {
        /// <summary>
        /// Null until the first Capture; each call replaces it with a new instance.
        /// </summary>
        internal static EnhancedArchDiagnostics Last { get; private set; }

        internal int Vertices;
        internal int Triangles;
        internal int FeatureEdges;
        internal int DegenerateTriangles;
        internal int DuplicateTriangles;
        internal int OpenBoundaryEdges;
        internal int NonManifoldEdges;
        internal int InconsistentWindingEdges;
        internal int UnmatchedSharedCornerVertices;
        internal double SignedVolume;

        internal static void Capture(EnhancedArchMesh mesh)
        {
            var d = new EnhancedArchDiagnostics
            {
                Vertices = mesh == null ? 0 : mesh.Vertices.Count,
                FeatureEdges = mesh == null ? 0 : mesh.BoundaryEdges.Count,
                DegenerateTriangles = mesh == null ? 0 : mesh.DegenerateTriangleCount,
                DuplicateTriangles = mesh == null ? 0 : mesh.DuplicateTriangleCount,
                OpenBoundaryEdges = mesh == null ? 0 : mesh.OpenBoundaryEdgeCount,
                NonManifoldEdges = mesh == null ? 0 : mesh.NonManifoldEdgeCount,
                SignedVolume = mesh == null ? 0.0 : mesh.SignedVolume
            };
            if (mesh != null) d.UnmatchedSharedCornerVertices = mesh.UnmatchedSharedCornerVertexCount;

            if (mesh != null)
            {
                // Keyed by undirected edge ("lo:hi"); the value is the sum of the directions in
                // which triangles traverse that edge.
                var directions = new Dictionary<string, int>();
                foreach (var kv in mesh.Submeshes)
                {
                    var sm = kv.Value;
                    // The t + 2 bound drops a trailing one or two indices that do not form a whole
                    // triangle.
                    for (int t = 0; t + 2 < sm.Indices.Count; t += 3)
                    {
                        d.Triangles++;
                        CheckWinding(directions, sm.Indices[t], sm.Indices[t + 1]);
                        CheckWinding(directions, sm.Indices[t + 1], sm.Indices[t + 2]);
                        CheckWinding(directions, sm.Indices[t + 2], sm.Indices[t]);
                    }
                }

                foreach (var dir in directions.Values)
                {
                    // Two triangles sharing an edge in opposite directions cancel to 0. For
                    // example, (3,5,7) gives edge 3:5 a +1 and (5,3,9) gives it a -1. When both
                    // traverse 3→5 the sum is +2. Edges used by three or more triangles can reach
                    // other sums and are not counted here.
                    if (dir == 2 || dir == -2)
                        d.InconsistentWindingEdges++;
                }
            }

            Last = d;
        }

        private static void CheckWinding(Dictionary<string, int> directions, int a, int b)
        {
            var lo = Math.Min(a, b);
            var hi = Math.Max(a, b);
            var key = lo + ":" + hi;
            // +1 when the edge runs from the lower to the higher vertex index, -1 otherwise.
            var dir = a == lo ? 1 : -1;
            int prev;
            directions.TryGetValue(key, out prev);
            directions[key] = prev + dir;
        }
    }
}
