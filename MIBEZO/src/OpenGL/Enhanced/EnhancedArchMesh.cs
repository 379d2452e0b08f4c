using System;
using System.Collections.Generic;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Display mesh for one building model. Vertices are welded by rounded position, triangles are
    /// grouped per material with one owner index per triangle, and per-edge use counts and normals
    /// decide which outline edges get drawn. Callers can mutate one material's triangles in place
    /// and then raise a Note*GpuMutation flag so the viewport can choose how much to re-upload.
    /// </summary>
    internal sealed class EnhancedArchMesh
    {
        /// <summary>
        /// Triangles rejected in Triangle because their cross product was near zero. The counter
        /// only grows and nothing here resets it.
        /// </summary>
        internal int DegenerateTriangleCount { get; private set; }
        /// <summary>
        /// Triangles rejected because the same material already held the same three vertex indices,
        /// in any winding order.
        /// </summary>
        internal int DuplicateTriangleCount { get; private set; }
        /// <summary>
        /// Drawn edges with exactly one incident triangle. Recounted by each boundary rebuild, but
        /// Finish and TryAppendFeatureEdge add to the current value.
        /// </summary>
        internal int OpenBoundaryEdgeCount { get; private set; }
        /// <summary>
        /// Drawn edges shared by more than two triangles.
        /// </summary>
        internal int NonManifoldEdgeCount { get; private set; }
        /// <summary>
        /// Running sum of tetrahedron volumes against the origin. For a closed, consistently wound
        /// shell it equals the enclosed volume. Its sign follows the winding.
        /// </summary>
        internal double SignedVolume { get; private set; }
        /// <summary>
        /// Set from outside. Nothing in this class reads or writes it.
        /// </summary>
        internal int UnmatchedSharedCornerVertexCount { get; set; }

        /// <summary>
        /// Increments on every topology mutation. The floating viewport compares this to the GPU upload
        /// snapshot to detect a real content change (object added/moved/deleted) under the strict
        /// "no visible change without user input" policy. Cheap O(1) field bump; never cleared.
        /// </summary>
        internal int MutationSerial { get; private set; }

        /// <summary>
        /// Keeps default stair stage-1 mutations on the whole-frame slice path.
        /// GpuMesh performs a full VBO rebuild only when topology/material layout really changed.
        /// </summary>
        internal bool PreferPartialGpuUpload { get; private set; }

        /// <summary>
        /// After a railing (handrail / guardrail / balustrade / stair-rail) mutation rebuilds
        /// the whole Railing submesh, replace GPU slice + VAO range for the railing submesh only.
        /// Does not touch stair/roof/slab/container slices outside the railing submesh.
        /// </summary>
        internal bool PreferRailingGpuUpload { get; private set; }

        /// <summary>
        /// Wall-family mutation contract: refresh frame/door/window submesh GPU slices.
        /// Does not trigger <see cref="AmsMeshTopologyTransactions.EnsureSurfaceMeshesBuilt"/>;
        /// stair/slab/railing/object-container slices must keep their configured visibility.
        /// </summary>
        internal bool PreferWallFamilyGpuUpload { get; private set; }

        /// <summary>
        /// Welded vertices in display space, where Y is up. A vertex's index is its identity
        /// everywhere, so entries are only ever appended or edited in place and never removed.
        /// </summary>
        public readonly List<EnhancedArchVertex> Vertices = new List<EnhancedArchVertex>();
        /// <summary>
        /// Holds one submesh for every material value, filled by the constructor. Lookups that fail
        /// with TryGetValue therefore only happen for values outside the enum.
        /// </summary>
        public readonly Dictionary<EnhancedArchMaterial, EnhancedArchSubmesh> Submeshes = new Dictionary<EnhancedArchMaterial, EnhancedArchSubmesh>();
        /// <summary>
        /// Edges to draw as lines. Every rebuild stores them with the lower vertex index in A.
        /// </summary>
        public readonly List<EnhancedArchEdge> BoundaryEdges = new List<EnhancedArchEdge>();
        /// <summary>
        /// Union of all submesh bounds, refreshed by Finish and by each mutation finalize.
        /// </summary>
        public EnhancedArchBounds Bounds;
        /// <summary>
        /// Optional stair-only boundary predicate applied once before the first GL upload.
        /// The stair builder already owns this answer; stripping it here avoids extracting many
        /// thin fascia/riser strips only to delete their outlines a few frames later.
        /// </summary>
        internal Func<int, int, bool> StripBeforeDraw;

        /// <summary>
        /// Maps the position key, rounded to 0.1 mm per axis, to a vertex index. Used by Vertex for
        /// exact welding.
        /// </summary>
        private readonly Dictionary<string, int> _vertices = new Dictionary<string, int>();
        /// <summary>
        /// Maps an edge key "lo:hi" to the number of triangles using that edge, counted across all
        /// materials. A count of 1 means an open edge and 2 means a manifold edge.
        /// </summary>
        private readonly Dictionary<string, int> _edgeUse = new Dictionary<string, int>();
        /// <summary>
        /// Holds one unit face normal per triangle use, in the order the uses were added. Its
        /// length tracks the use count in _edgeUse.
        /// </summary>
        private readonly Dictionary<string, List<EnhancedNormal>> _edgeNormals = new Dictionary<string, List<EnhancedNormal>>();
        /// <summary>
        /// Triangle keys "material:lo:mid:hi", used for rejecting duplicates. After triangles are
        /// removed it must be rebuilt with RebuildTriangleKeySet, or a removed triangle could never
        /// be re-added.
        /// </summary>
        private readonly HashSet<string> _triangles = new HashSet<string>();
        /// <summary>
        /// Edges that must not draw, even if their use count or normals would qualify them. This
        /// set wins over _explicitFeatureEdges.
        /// </summary>
        private readonly HashSet<string> _suppressedEdges = new HashSet<string>();
        /// <summary>
        /// Edges that draw whatever their geometry, as long as they are not suppressed. Adding a
        /// key here and adding it to _suppressedEdges undo each other.
        /// </summary>
        private readonly HashSet<string> _explicitFeatureEdges = new HashSet<string>();
        /// <summary>
        /// Edges whose triangles belong to the <see cref="EnhancedArchMaterial.Wall"/> submesh.
        /// Wall-incident edge lines are gated on <see cref="GlVisibility.ArchWalls"/> at draw time
        /// so "Hide Wall" actually hides its outlines (EnhancedArchMaterial.Wall is opaque and does
        /// not opt into GlobalVisibility.ShouldHideModelObjectType). Other materials (frames, door
        /// leaves, slabs, stairs) have independent visibility flags and keep their lines regardless.
        /// Wiped on topology recompute.
        /// </summary>
        private readonly HashSet<string> _wallIncidentEdges = new HashSet<string>();
        /// <summary>
        /// Edges with at least one StructuralFrame triangle. Together with _slabEdges these keys
        /// are exempt from the wall-ghost sweeps.
        /// </summary>
        private readonly HashSet<string> _structuralFrameEdges = new HashSet<string>();
        private readonly HashSet<string> _slabEdges = new HashSet<string>();
        /// <summary>
        /// Edges with a Stair triangle. They are exempt from the sweeps but use the generic outline
        /// rule.
        /// </summary>
        private readonly HashSet<string> _stairEdges = new HashSet<string>();
        private readonly HashSet<string> _roofEdges = new HashSet<string>();
        private readonly HashSet<string> _doorEdges = new HashSet<string>();
        /// <summary>
        /// Window edges. Both Frame and Glass materials land here.
        /// </summary>
        private readonly HashSet<string> _windowEdges = new HashSet<string>();
        /// <summary>edgeKey -> analysis frame object index (first winner). Surfaces only expose
        /// <c>InFrame[t]</c>; by-id triangle mutation (orphan container hide) must still prune
        /// suppressed feature edges whose backing triangles disappeared from the submesh.</summary>
        private readonly Dictionary<string, int> _structuralFrameEdgeOwners = new Dictionary<string, int>();
        /// <summary>edgeKey -> analysis shell (slab) object index. Same purpose as <see cref="_structuralFrameEdgeOwners"/>
        /// for <see cref="EnhancedArchMaterial.Slab"/> triangles surfaces expose via <c>InShell[t]</c>.</summary>
        private readonly Dictionary<string, int> _slabEdgeOwners = new Dictionary<string, int>();
        /// <summary>Per-mesh horizontal vertex map for roof tops. ETABS roof triangles are
        /// tessellated independently, so adjacent roof faces can share mathematically identical
        /// corners but round through different floating-point expressions.</summary>
        private readonly Dictionary<string, int> _roofTopXy = new Dictionary<string, int>();
        /// <summary>Per-mesh horizontal vertex map for roof soffits, keyed and matched with the
        /// same rounding-band tolerance as <see cref="_roofTopXy"/>.</summary>
        private readonly Dictionary<string, int> _roofSoffitXy = new Dictionary<string, int>();

        /// <summary>
        /// The constructor creates every material's submesh up front, so Submeshes[material]
        /// indexing elsewhere cannot throw.
        /// </summary>
        public EnhancedArchMesh()
        {
            // A null value means no strip is pending. See ApplyPendingBoundaryStrip.
            StripBeforeDraw = null;
            foreach (EnhancedArchMaterial material in System.Enum.GetValues(typeof(EnhancedArchMaterial)))
                Submeshes[material] = new EnhancedArchSubmesh(material);
        }

        /// <summary>
        /// Needs at least one whole triangle, which is three indices.
        /// </summary>
        internal bool HasTriangles(EnhancedArchMaterial material)
        {
            EnhancedArchSubmesh sm;
            return Submeshes.TryGetValue(material, out sm) && sm.Indices.Count >= 3;
        }

        /// <summary>
        /// Exact weld on a 0.1 mm grid. For example, (1.23456, 2, 3) gives the key
        /// "12346:20000:30000", and any point that rounds to that key reuses the same vertex. The
        /// stored vertex is converted to Y-up: X = x, Y = z, Z = -y.
        /// </summary>
        public int Vertex(double x, double y, double z)
        {
            // Math.Round here uses banker's rounding, so values sitting exactly on .5 can round to
            // either neighbour. Two inputs 0.1 mm apart near such a boundary may not weld.
            string key = Math.Round(x * 10000.0) + ":" + Math.Round(y * 10000.0) + ":" + Math.Round(z * 10000.0);
            int found;
            if (_vertices.TryGetValue(key, out found)) return found;
            found = Vertices.Count;
            // The axis swap happens here. Roof welding later reads the plan position back as (X,
            // -Z) and the height as Y.
            Vertices.Add(new EnhancedArchVertex { X = (float)x, Y = (float)z, Z = (float)(-y) });
            _vertices.Add(key, found);
            return found;
        }

        /// <summary>Roof-top vertex. A roof plane tessellates into triangles whose corners all
        /// lie exactly ON the plane, so many distinct top vertices coincide horizontally yet can
        /// differ by fractions of a millimetre in Z. Key them by XY with a 4 cm height band so the
        /// topological boundary pass (top ∪ soffit ∪ side) matches the VISUAL TOP outline
        /// (which already merged by XY) — no more loose top0/top1 corner tails or unmatched
        /// layered-edge ghosts sitting under — or parallel to a fold line.</summary>
        public int VertexRoof(double x, double y, double z)
        {
            // The bucket index uses 1 cm cells. For example, x = 3.456 goes to bucket 346.
            int ix = (int)Math.Round(x * 100.0);
            int iy = (int)Math.Round(y * 100.0);

            int bestI = -1;
            // The squared radius is 0.000225 m². A candidate must be closer than the best one
            // found so far, so the nearest in-band vertex wins.
            double best = 0.015 * 0.015; // 15 mm horizontal weld radius (tessellation rounding band)
            // Scans the 3 x 3 neighbourhood of 1 cm buckets around the query cell.
            for (int dix = -1; dix <= 1; dix++)
            for (int diy = -1; diy <= 1; diy++)
            {
                int cid;
                // Each bucket remembers only the last vertex registered there, so only one
                // candidate is tested per cell.
                if (!_roofTopXy.TryGetValue((ix + dix) + ":" + (iy + diy), out cid)) continue;
                EnhancedArchVertex c = Vertices[cid];
                double dx = c.X - x, dy = -c.Z - y; // roof vertex XY stored as x=x, z=-y
                double d = dx * dx + dy * dy;
                if (d > best) continue;
                // Stored Y is the model height z, so this is a vertical tolerance of 4 cm.
                if (Math.Abs(c.Y - z) > 0.04) continue; // 4 cm height band
                best = d;
                bestI = cid;
            }
            if (bestI >= 0)
            {
                EnhancedArchVertex r = Vertices[bestI];
                // On a merge the top keeps the higher of the two heights, which lifts the shared
                // corner to the highest contributing face. The 1e-6 margin stops float round-trip
                // noise from writing the value again.
                if (z > r.Y + 1e-6f)
                {
                    r.Y = (float)z;
                    Vertices[bestI] = r;
                }
                return bestI;
            }
            // There is no XY match, so the vertex falls back to the exact weld. That can return a
            // vertex that already exists from another material at the same position.
            int n = Vertex(x, y, z);
            // Registers the new vertex in its own bucket, overwriting any earlier occupant of that
            // cell.
            _roofTopXy[ix + ":" + iy] = n;
            return n;
        }

        /// <summary>Roof-soffit vertex. Independent of <see cref="VertexRoof"/>: a soffit sits
        /// parallel to the top plane, so its HORIZONTAL footprint is the SAME place with a
        /// different height. Sharing one XY map between the two roof planes fused a sloped top
        /// and its parallel soffit into a single vertex at a crossing point, producing diagonal
        /// "cross" cloud lines that were never in the topology — the bbox/oriented-safety check
        /// always passed, so a zig-zag line could be reported as good. The 4 cm band absorbs
        /// independently-rounded roof vertices.</summary>
        public int VertexSoffit(double x, double y, double z)
        {
            // Same 1 cm bucketing as VertexRoof, but against a separate map so tops and soffits
            // never merge with each other.
            int ix = (int)Math.Round(x * 100.0);
            int iy = (int)Math.Round(y * 100.0);

            int bestI = -1;
            double best = 0.015 * 0.015; // 15 mm horizontal weld radius (tessellation rounding band)
            for (int dix = -1; dix <= 1; dix++)
            for (int diy = -1; diy <= 1; diy++)
            {
                int cid;
                if (!_roofSoffitXy.TryGetValue((ix + dix) + ":" + (iy + diy), out cid)) continue;
                EnhancedArchVertex c = Vertices[cid];
                double dx = c.X - x, dy = -c.Z - y; // roof vertex XY stored as x=x, z=-y
                double d = dx * dx + dy * dy;
                if (d > best) continue;
                if (Math.Abs(c.Y - z) > 0.04) continue; // 4 cm height band
                best = d;
                bestI = cid;
            }
            if (bestI >= 0)
            {
                EnhancedArchVertex r = Vertices[bestI];
                // The mirror image of VertexRoof: a merged soffit corner keeps the lower height.
                if (z < r.Y - 1e-6f)
                {
                    r.Y = (float)z;
                    Vertices[bestI] = r;
                }
                return bestI;
            }
            int n = Vertex(x, y, z);
            _roofSoffitXy[ix + ":" + iy] = n;
            return n;
        }

        /// <summary>
        /// Adds one triangle to the material's submesh and records its edges and volume. The
        /// winding order a, b, c decides the face normal and the sign of the volume. An owner value
        /// of 0 or less means no owner and is left out of per-owner bounds and edge-owner maps.
        /// </summary>
        public void Triangle(EnhancedArchMaterial material, int a, int b, int c, int owner = 0)
        {
            // Repeated indices are dropped silently and are not counted as degenerate.
            if (a == b || b == c || c == a) return;
            EnhancedArchVertex av = Vertices[a];
            EnhancedArchVertex bv = Vertices[b];
            EnhancedArchVertex cv = Vertices[c];

            float ux = bv.X - av.X;
            float uy = bv.Y - av.Y;
            float uz = bv.Z - av.Z;
            float vx = cv.X - av.X;
            float vy = cv.Y - av.Y;
            float vz = cv.Z - av.Z;
            float nx = uy * vz - uz * vy;
            float ny = uz * vx - ux * vz;
            float nz = ux * vy - uy * vx;
            // The test compares the squared cross product against 1e-12, so the cross length must
            // be at least 1e-6. That is twice the area, which means triangles under about 5e-7 m²
            // are discarded.
            if (nx * nx + ny * ny + nz * nz < 1e-12f)
            {
                DegenerateTriangleCount++;
                return;
            }

            // Sorting the indices makes the key ignore winding. For example, (7, 2, 5) and (5, 7,
            // 2) both give "mat:2:5:7". The same vertices under a different material still count
            // as new.
            int lo = Math.Min(a, Math.Min(b, c));
            int hi = Math.Max(a, Math.Max(b, c));
            int mid = a + b + c - lo - hi;
            string key = (int)material + ":" + lo + ":" + mid + ":" + hi;
            // Duplicates are rejected before anything else is touched, so edge counts and volume
            // stay consistent with the index list.
            if (!_triangles.Add(key))
            {
                DuplicateTriangleCount++;
                return;
            }

            float len = (float)Math.Sqrt(nx * nx + ny * ny + nz * nz);
            EnhancedNormal normal = new EnhancedNormal { X = nx / len, Y = ny / len, Z = nz / len };
            Submeshes[material].Indices.Add(a);
            Submeshes[material].Indices.Add(b);
            Submeshes[material].Indices.Add(c);
            // TriangleOwners runs parallel to Indices: triangle t uses Indices[3t .. 3t+2]. Every
            // mutation path relies on this pairing.
            Submeshes[material].TriangleOwners.Add(owner);

            MarkEdge(a, b, normal, material, owner);
            MarkEdge(b, c, normal, material, owner);
            MarkEdge(c, a, normal, material, owner);

            // This is the scalar triple product divided by 6, the signed volume of the tetrahedron
            // with the origin. Summed over a closed shell, the origin cancels out.
            SignedVolume += (av.X * (bv.Y * cv.Z - bv.Z * cv.Y)
                - av.Y * (bv.X * cv.Z - bv.Z * cv.X)
                + av.Z * (bv.X * cv.Y - bv.Y * cv.X)) / 6.0;
        }

        /// <summary>
        /// Counts one use of the undirected edge (a, b) and stores the face normal for that use. It
        /// also tags the edge with the material's category set.
        /// </summary>
        private void MarkEdge(int a, int b, EnhancedNormal normal, EnhancedArchMaterial material, int owner = 0)
        {
            int lo = Math.Min(a, b);
            int hi = Math.Max(a, b);
            // Edge keys are always "lo:hi" with the lower index first. Every set here relies on
            // that normalisation, so always build keys through EdgeKey.
            string key = lo + ":" + hi;
            int count;
            _edgeUse.TryGetValue(key, out count);
            _edgeUse[key] = count + 1;
            List<EnhancedNormal> normals;
            if (!_edgeNormals.TryGetValue(key, out normals))
            {
                normals = new List<EnhancedNormal>(2);
                _edgeNormals.Add(key, normals);
            }
            normals.Add(normal);
            if (material == EnhancedArchMaterial.Wall)
            {
                _wallIncidentEdges.Add(key);
            }
            if (material == EnhancedArchMaterial.StructuralFrame)
            {
                _structuralFrameEdges.Add(key);
                // The first positive owner keeps the edge. An edge shared by two frames is
                // attributed to the frame that was added first.
                if (owner > 0 && !_structuralFrameEdgeOwners.ContainsKey(key)) _structuralFrameEdgeOwners[key] = owner;
            }
            if (material == EnhancedArchMaterial.Slab)
            {
                _slabEdges.Add(key);
                if (owner > 0 && !_slabEdgeOwners.ContainsKey(key)) _slabEdgeOwners[key] = owner;
            }
            if (material == EnhancedArchMaterial.Stair)
            {
                _stairEdges.Add(key);
            }
            if (material == EnhancedArchMaterial.Roof)
            {
                _roofEdges.Add(key);
            }
            if (material == EnhancedArchMaterial.DoorLeaf)
            {
                _doorEdges.Add(key);
            }
            // Frame and Glass both count as window edges for visibility.
            if (material == EnhancedArchMaterial.Frame || material == EnhancedArchMaterial.Glass)
            {
                _windowEdges.Add(key);
            }
        }

        /// <summary>
        /// Adds a same-skin feature line (vertical stair riser / fascia edge that the
        /// boundary detector treats as an interior edge) that must survive
        /// <see cref="Finish"/>. A persistent reason, unlike the single-frame
        /// <see cref="MarkFeatureEdge"/> glass breakline. This is what lets stair
        /// geometry ship ONE wrapped mesh per surface instead of duplicated
        /// top/bottom fascia skins for every riser strip.
        /// </summary>
        internal void SuppressFeatureEdge(int a, int b)
        {
            // Suppressing an edge also clears any explicit mark on it, so the most recent call
            // decides.
            _suppressedEdges.Add(EdgeKey(a, b));
            _explicitFeatureEdges.Remove(EdgeKey(a, b));
        }

        /// <summary>
        /// Hides all three edges of one triangle's outline. The triangle itself still renders.
        /// </summary>
        internal void SuppressTessellationTriangle(int a, int b, int c)
        {
            SuppressFeatureEdge(a, b);
            SuppressFeatureEdge(b, c);
            SuppressFeatureEdge(c, a);
        }

        /// <summary>
        /// Suppresses every same-skin (<see cref="EdgeUseCount"/> == 2, planar) edge whose two
        /// endpoints both lie in one of the given 3D vertex sets. This removes the interior
        /// tessellation triangulation lines (all edges that are NOT exactly on the closed
        /// boundary) without knowing any specific triangle. Always pass the two openings' own
        /// boundary rings as exempt dictionaries so the wall-opening outlines survive.
        /// Stair-local vertex sets never match model-wide edge endpoints, so the story floors
        /// stay untouched without spindle-aware exemptions.
        /// </summary>
        internal void SuppressUnmarkedSameSkinInterior(HashSet<int> leftVerts, HashSet<int> rightVerts)
        {
            // The edge list is copied first, because SuppressFeatureEdge writes to other sets
            // while this loop runs.
            if (leftVerts == null && rightVerts == null) return;
            List<string> keys = new List<string>(_edgeUse.Keys);
            for (int k = 0; k < keys.Count; k++)
            {
                string key = keys[k];
                // Explicit feature edges are skipped here. Only DropExplicitSameSkinUnless or
                // SuppressEdgesIf can hide them.
                if (_explicitFeatureEdges.Contains(key)) continue;
                string[] ab = key.Split(':');
                int a = Convert.ToInt32(ab[0]), b = Convert.ToInt32(ab[1]);
                // Both endpoints must lie in the same set. An edge with one end in each set is
                // kept.
                bool both = (leftVerts != null && leftVerts.Contains(a) && leftVerts.Contains(b))
                         || (rightVerts != null && rightVerts.Contains(a) && rightVerts.Contains(b));
                if (!both) continue;
                SuppressFeatureEdge(a, b);
            }
        }

        /// <summary>Keep a feature edge unsuppressed; undo <see cref="SuppressFeatureEdge"/> for that pair.</summary>
        internal void MarkFeatureEdge(int a, int b)
        {
            // Removes the edge from the suppressed set and marks it explicit. Finish and the
            // boundary rebuilds will then draw it even if it has no triangles.
            string key = EdgeKey(a, b);
            _suppressedEdges.Remove(key);
            _explicitFeatureEdges.Add(key);
        }

        /// <summary>
        /// Partial complement to <see cref="SuppressUnmarkedSameSkinInterior"/>: any
        /// endpoint-exempt same-skin edge the caller's topology says the triangulation
        /// does NOT double is a PHANTOM, not real structure. Suppress each one
        /// <paramref name="keep"/> rejects (curtain-wall back of lintel windows, frame-pick
        /// ghost on un-openable panes). The keep predicate also re-admits the few real
        /// edges among them (mullions spanning the two leaves, sill vs ghost-lintel
        /// ownership), so nothing genuine disappears.
        /// </summary>
        internal void DropExplicitSameSkinUnless(HashSet<int> leftVerts, HashSet<int> rightVerts,
            Func<int, int, bool> keep)
        {
            // A null predicate means keep nothing. The method treats that as a no-op rather than
            // dropping every match.
            if (keep == null) return;
            if (leftVerts == null && rightVerts == null) return;
            // The snapshot is needed because SuppressFeatureEdge removes entries from
            // _explicitFeatureEdges while this loop runs.
            List<string> keys = new List<string>(_explicitFeatureEdges);
            for (int k = 0; k < keys.Count; k++)
            {
                string key = keys[k];
                string[] ab = key.Split(':');
                int a = Convert.ToInt32(ab[0]), b = Convert.ToInt32(ab[1]);
                bool both = (leftVerts != null && leftVerts.Contains(a) && leftVerts.Contains(b))
                         || (rightVerts != null && rightVerts.Contains(a) && rightVerts.Contains(b));
                if (!both) continue;
                if (keep(a, b)) continue;
                SuppressFeatureEdge(a, b);
            }
        }

        /// <summary>
        /// Predicate-driven companion to <see cref="SuppressUnmarkedSameSkinInterior"/> /
        /// <see cref="DropExplicitSameSkinUnless"/> for triangulation that lives on a surface
        /// NEITHER opening endpoint set reaches (mason-work shells). When drop returns true the
        /// edge is suppressed even if it carries <see cref="EnhancedArchMaterial.Wall"/>
        /// incidence — the wall face geometry still draws, only the spurious full-width seam
        /// outline goes. Must run before <see cref="Finish"/>.
        /// </summary>
        internal void SuppressEdgesIf(Func<int, int, bool> drop)
        {
            if (drop == null) return;
            // Also catch EXPLICIT seam edges (silhouette rides). Some shells only get a couple of
            // those and zero `InLine=-1` corner edges, so an edge-use-only sweep missed the
            // mason-work reveal pattern entirely.
            HashSet<string> sweepKeys = new HashSet<string>(_edgeUse.Keys);
            foreach (string ek in _explicitFeatureEdges) sweepKeys.Add(ek);
            foreach (string key in sweepKeys)
            {
                // Frame, slab and stair edges are never swept, whatever the predicate returns.
                if (IsWallGhostExemptEdgeKey(key)) continue;
                string[] pair = key.Split(':');
                int a = Convert.ToInt32(pair[0]);
                int b = Convert.ToInt32(pair[1]);
                if (!drop(a, b)) continue;
                SuppressFeatureEdge(a, b);
            }
        }

        /// <summary>
        /// Acts on the already-built BoundaryEdges list instead of the suppression sets. A later
        /// rebuild from the edge maps would bring these edges back.
        /// </summary>
        internal void RemoveBoundaryEdgesIf(Func<int, int, bool> drop)
        {
            if (drop == null || BoundaryEdges == null) return;
            // Iterates backwards so that RemoveAt does not shift the entries still to be visited.
            for (int i = BoundaryEdges.Count - 1; i >= 0; i--)
            {
                EnhancedArchEdge e = BoundaryEdges[i];
                if (IsWallGhostExemptEdgeKey(EdgeKey(e.A, e.B))) continue;
                if (drop(e.A, e.B)) BoundaryEdges.RemoveAt(i);
            }
        }

        /// <summary>
        /// One-shot. The predicate is cleared after it runs, so later calls do nothing until a new
        /// one is assigned.
        /// </summary>
        internal void ApplyPendingBoundaryStrip()
        {
            if (StripBeforeDraw == null) return;
            RemoveBoundaryEdgesIf(StripBeforeDraw);
            StripBeforeDraw = null;
        }

        /// <summary>
        /// Like <see cref="SuppressEdgesIf"/> but only touches edges NOT incident to a Wall
        /// triangle. Used for stair-mason wall openings so the wall's straight-line edge
        /// boundary (the red zigzag source) goes away without killing frame / slab / doorway
        /// outlines that happen to share a vertex with a wall triangle.
        /// </summary>
        internal void SuppressNonWallIncidentIf(Func<int, int, bool> drop)
        {
            if (drop == null) return;
            HashSet<string> sweepKeys = new HashSet<string>(_edgeUse.Keys);
            foreach (string ek in _explicitFeatureEdges) sweepKeys.Add(ek);
            foreach (string key in sweepKeys)
            {
                // Wall-incident edges are skipped, along with the frame, slab and stair exemptions
                // below.
                if (_wallIncidentEdges.Contains(key)) continue;
                if (IsWallGhostExemptEdgeKey(key)) continue;
                string[] pair = key.Split(':');
                int a = Convert.ToInt32(pair[0]);
                int b = Convert.ToInt32(pair[1]);
                if (!drop(a, b)) continue;
                SuppressFeatureEdge(a, b);
            }
        }

        /// <summary>True when the boundary edge (a,b) carries at least one Wall triangle. Used
        /// by the GPU-batch build to skip wall-incident outlines when walls are hidden.</summary>
        internal bool IsWallIncident(int a, int b)
        {
            return _wallIncidentEdges.Contains(EdgeKey(a, b));
        }

        internal bool IsStructuralFrameEdge(int a, int b) { return _structuralFrameEdges.Contains(EdgeKey(a, b)); }
        internal bool IsSlabEdge(int a, int b) { return _slabEdges.Contains(EdgeKey(a, b)); }

        /// <summary>True when at least one owning material of the edge (a,b) is currently visible,
        /// or when the edge has no tracked owner at all.</summary>
        internal bool IsFeatureEdgeVisible(int a, int b)
        {
            string key = EdgeKey(a, b);
            bool owned = false;
            if (_wallIncidentEdges.Contains(key))
            {
                owned = true;
                // If walls are visible, this returns true before the frame or slab hide checks
                // run.
                if (GlVisibility.ArchWalls) return true;
            }
            if (_structuralFrameEdges.Contains(key))
            {
                owned = true;
                int frame;
                if (_structuralFrameEdgeOwners.TryGetValue(key, out frame) && frame > 0)
                {
                    // A nonzero value from GetFrameVisible hides the edge at once, even if a later
                    // category such as stair would show it.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(frame) != 0) return false;
                    if (GlVisibility.IsFrameIndexVisible(frame)) return true;
                }
                else if (!GlVisibility.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.StructuralFrame)) return true;
            }
            if (_slabEdges.Contains(key))
            {
                owned = true;
                int shell;
                if (_slabEdgeOwners.TryGetValue(key, out shell) && shell > 0)
                {
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellVisible(shell) != 0) return false;
                    if (GlVisibility.IsShellIndexVisible(shell)) return true;
                }
                else if (!GlVisibility.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Slab)) return true;
            }
            if (_stairEdges.Contains(key))
            {
                owned = true;
                if (GlVisibility.Stairs) return true;
            }
            if (_roofEdges.Contains(key))
            {
                owned = true;
                if (GlVisibility.Roofs) return true;
            }
            if (_doorEdges.Contains(key))
            {
                owned = true;
                // Door and window outlines need wall visibility as well as their own flag.
                if (GlVisibility.Doors && GlVisibility.ArchWalls) return true;
            }
            if (_windowEdges.Contains(key))
            {
                owned = true;
                if (GlVisibility.Windows && GlVisibility.ArchWalls) return true;
            }
            // The edge is drawn only when no category claimed it.
            return !owned;
        }

        /// <summary>True when an edge should draw outlines / D6 ghosts under the owning spindle's
        /// VISIBLE checkbox (frames, shells, stairs) regardless of
        /// <c>Preferences.ModelShowMode</c>. Unknown ownership keeps the conservative default.</summary>
        private bool IsWallGhostExemptEdgeKey(string key)
        {
            // These are the edges that suppression sweeps leave alone and that
            // UnsuppressWallGhostExemptEdges restores. UnsuppressWallGhostExemptEdges only
            // restores frame and slab edges, not stair edges.
            return _structuralFrameEdges.Contains(key) || _slabEdges.Contains(key) || _stairEdges.Contains(key);
        }

        /// <summary>True when an edge belongs to solid frame / slab geometry with
        /// its own outline policy. Wire feature edges keep their explicit/non-coplanar contract.</summary>
        private bool IsSolidOutlineEdgeKey(string key)
        {
            // Frame and slab edges draw on open edges, not only on creases. This gives solid
            // members a closed outline even where a face meets nothing.
            return _structuralFrameEdges.Contains(key) || _slabEdges.Contains(key);
        }

        /// <summary>
        /// Un-do a <see cref="SuppressEdgesIf"/> sweep (and the D6 ghost analogue) for
        /// frame-incident edges. The stair reveal predicate runs on the shared model mesh and
        /// cannot know which edges belong to a stair-owned surface spindle, so a reveal keyed
        /// on a frame clamped under the strip plane would
        /// silently kill real column visual edges the moment the FE building is shown under a
        /// stair -- a stair observation must never delete structural geometry. Stairs draw
        /// their own treads/risers/stringers, so a frame line through the tread run is correct
        /// column depth, not line noise. Cheap no-op in the overwhelmingly common case where no
        /// edge is frame-incident.
        /// </summary>
        internal void UnsuppressStructuralFrameEdges()
        {
            // Restores frame and slab edges. The slab restore comes along with the shared helper.
            UnsuppressWallGhostExemptEdges();
        }

        /// <summary>
        /// Un-do wall-opening / D6 ghost suppression for edges owned by frames or slabs.
        /// Keeps <see cref="UnsuppressStructuralFrameEdges"/> for callers that only need
        /// the narrower frame contract.
        /// </summary>
        internal void UnsuppressWallGhostExemptEdges()
        {
            // Explicit marks are not re-added, so a restored edge draws only if its geometry
            // qualifies.
            if (_suppressedEdges.Count == 0) return;
            foreach (string k in _structuralFrameEdges) _suppressedEdges.Remove(k);
            foreach (string k in _slabEdges) _suppressedEdges.Remove(k);
        }

        private static string EdgeKey(int a, int b)
        {
            int lo = Math.Min(a, b), hi = Math.Max(a, b);
            return lo + ":" + hi;
        }

        /// <summary>
        /// Full pass over every submesh. It rebuilds bounds, per-owner bounds and smooth vertex
        /// normals, then appends the drawable edges to BoundaryEdges. BoundaryEdges and the edge
        /// counters are not cleared first.
        /// </summary>
        public void Finish()
        {
            // Accumulates unnormalised cross products, which weights each face by its area. For
            // example, a 2 m² face pulls a shared vertex's normal four times harder than a 0.5 m²
            // face.
            float[] sums = new float[Vertices.Count * 3];
            Bounds = new EnhancedArchBounds();
            foreach (EnhancedArchSubmesh sub in Submeshes.Values)
            {
                sub.Bounds = new EnhancedArchBounds();
                sub.OwnerBounds.Clear();
                int t = 0;
                for (int i = 0; i + 2 < sub.Indices.Count; i += 3)
                {
                    int a = sub.Indices[i], b = sub.Indices[i + 1], c = sub.Indices[i + 2];
                    var A = Vertices[a]; var B = Vertices[b]; var C = Vertices[c];
                    float ux = B.X - A.X; float uy = B.Y - A.Y; float uz = B.Z - A.Z;
                    float vx = C.X - A.X; float vy = C.Y - A.Y; float vz = C.Z - A.Z;
                    float nx = uy * vz - uz * vy; float ny = uz * vx - ux * vz; float nz = ux * vy - uy * vx;
                    AddNormal(sums, a, nx, ny, nz); AddNormal(sums, b, nx, ny, nz); AddNormal(sums, c, nx, ny, nz);
                    sub.Bounds.Encapsulate(A.X, A.Y, A.Z); sub.Bounds.Encapsulate(B.X, B.Y, B.Z); sub.Bounds.Encapsulate(C.X, C.Y, C.Z);
                    // Per-owner bounds (one triangle = three Encapsulate calls). Used by the D2
                    // selective-display policy and D4 container wireframe to avoid polling GlobalVisibility.
                    int owner = t < sub.TriangleOwners.Count ? sub.TriangleOwners[t] : 0;
                    t++;
                    if (owner > 0)
                    {
                        EnhancedArchBounds ob;
                        // A missing owner yields the default bounds struct, which Encapsulate is
                        // then expected to grow from.
                        sub.OwnerBounds.TryGetValue(owner, out ob);
                        ob.Encapsulate(A.X, A.Y, A.Z);
                        ob.Encapsulate(B.X, B.Y, B.Z);
                        ob.Encapsulate(C.X, C.Y, C.Z);
                        sub.OwnerBounds[owner] = ob;
                    }
                }
                Bounds.Encapsulate(sub.Bounds);
            }
            for (int i = 0; i < Vertices.Count; i++)
            {
                EnhancedArchVertex v = Vertices[i];
                float x = sums[i * 3], y = sums[i * 3 + 1], z = sums[i * 3 + 2];
                float len = (float)Math.Sqrt(x * x + y * y + z * z);
                if (len > 0.0000001f) { v.Nx = x / len; v.Ny = y / len; v.Nz = z / len; }
                else v.Ny = 1f;
                Vertices[i] = v;
            }
            HashSet<string> drawnFeatureEdges = new HashSet<string>();
            foreach (KeyValuePair<string, int> pair in _edgeUse)
            {
                // Suppressed edges are left out of the open and non-manifold counts as well as the
                // drawn set.
                if (_suppressedEdges.Contains(pair.Key)) continue;
                List<EnhancedNormal> normals = _edgeNormals[pair.Key];
                if (pair.Value == 1) OpenBoundaryEdgeCount++;
                if (pair.Value > 2) NonManifoldEdgeCount++;
                bool wallIncident = _wallIncidentEdges.Contains(pair.Key);
                bool solidIncident = IsSolidOutlineEdgeKey(pair.Key);
                // An edge draws in three cases: it is marked explicit; it is a frame or slab edge
                // that is open or creased; or it belongs to no wall and no solid and is creased. A
                // flat wall seam and a flat solid seam both stay hidden.
                if (_explicitFeatureEdges.Contains(pair.Key) || (solidIncident && (pair.Value == 1 || HasNonCoplanarNormals(normals))) || (!wallIncident && !solidIncident && HasNonCoplanarNormals(normals)))
                {
                    string[] ab = pair.Key.Split(':');
                    BoundaryEdges.Add(new EnhancedArchEdge(Convert.ToInt32(ab[0]), Convert.ToInt32(ab[1])));
                    drawnFeatureEdges.Add(pair.Key);
                }
            }
            // Explicit edges with no triangle use are still drawn here, unless they are
            // suppressed.
            foreach (string key in _explicitFeatureEdges)
            {
                if (drawnFeatureEdges.Contains(key)) continue;
                if (_suppressedEdges.Contains(key)) continue;
                string[] ab = key.Split(':');
                BoundaryEdges.Add(new EnhancedArchEdge(Convert.ToInt32(ab[0]), Convert.ToInt32(ab[1])));
            }
            // This must follow both passes, so that explicit edges are also compacted against
            // geometric ones.
            CompactNearDuplicateBoundaryEdges();
        }

        /// <summary>
        /// Removes boundary edges that duplicate another edge within ~4mm (precision bucket noise).
        /// Must run after the boundary scan but BEFORE snap candidates are enumerated.
        /// </summary>
        private void CompactNearDuplicateBoundaryEdges()
        {
            // Two edges count as duplicates when both endpoints lie within 4 mm of each other
            // (0.004² = 1.6e-5 in squared distance). The endpoints may be matched in either
            // direction.
            const float tol = 0.004f;
            const float tol2 = tol * tol;
            // This is O(n²) in the edge count. The edge with the lower index survives, and later
            // copies are removed starting from the end.
            for (int i = BoundaryEdges.Count - 1; i >= 1; i--)
            {
                EnhancedArchEdge ea = BoundaryEdges[i];
                EnhancedArchVertex a = Vertices[ea.A];
                EnhancedArchVertex b = Vertices[ea.B];
                bool dup = false;
                for (int j = 0; j < i; j++)
                {
                    EnhancedArchEdge eb = BoundaryEdges[j];
                    EnhancedArchVertex c = Vertices[eb.A];
                    EnhancedArchVertex d = Vertices[eb.B];
                    if (SegNear(a, b, c, d, tol2) || SegNear(a, b, d, c, tol2)) { dup = true; break; }
                }
                if (dup) BoundaryEdges.RemoveAt(i);
            }
        }

        private static bool SegNear(EnhancedArchVertex a, EnhancedArchVertex b,
                                    EnhancedArchVertex c, EnhancedArchVertex d, float tol2)
        {
            // Only corresponding endpoints are compared. Overlapping collinear segments of
            // different lengths are not merged.
            return Dist2(a, c) <= tol2 && Dist2(b, d) <= tol2;
        }

        private static float Dist2(EnhancedArchVertex u, EnhancedArchVertex v)
        {
            float dx = u.X - v.X, dy = u.Y - v.Y, dz = u.Z - v.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>
        /// Re-tessellate replacement stair owners into the existing Stair submesh and finalize
        /// topology + bounds before GPU upload. Callers must drop any GpuMesh first so the next
        /// Draw performs ONE full rebuild against the coherent Finish() snapshot.
        /// </summary>
        internal bool AppendStairs(IList<int> stairIndices, bool surfacesAlreadyReady = false)
        {
            if (stairIndices == null || stairIndices.Count == 0) return false;

            EnhancedArchSubmesh sub;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.Stair, out sub) && sub.TriangleOwners.Count > 0)
            {
                for (int i = 0; i < stairIndices.Count; i++)
                {
                    int idx = stairIndices[i];
                    // Indices of 0 or less are ignored throughout, because 0 means no owner.
                    if (idx <= 0) continue;
                    for (int t = 0; t < sub.TriangleOwners.Count; t++)
                        if (sub.TriangleOwners[t] == idx) return false;
                }
            }

            // Records the slice start before emitting, so the finalize step covers only the new
            // triangles.
            int stairStartIndex = 0;
            int stairStartTri = 0;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.Stair, out sub))
            {
                stairStartIndex = sub.Indices.Count;
                stairStartTri = sub.TriangleOwners.Count;
            }

            for (int i = 0; i < stairIndices.Count; i++)
            {
                int idx = stairIndices[i];
                if (idx <= 0) continue;
                if (!surfacesAlreadyReady)
                {
                    // Exceptions from surface generation are swallowed, and the check below
                    // decides whether faces exist.
                    try { AmsDraw.MakeSurfaceStairs(idx, 1); }
                    catch { /* conservative bbox fallback */ }
                }
                // The face check reads the shared surface tables. A stair with no faces aborts the
                // call, even if earlier stairs in the list were already emitted.
                if (!HasSurfaceStairFaces(idx))
                {
                    if (sub != null && sub.TriangleOwners.Count > stairStartTri)
                    {
                        FinalizeMaterialMutationLightFrom(EnhancedArchMaterial.Stair, stairStartIndex);
                        NotePartialGpuMutation();
                    }
                    return false;
                }
                EnhancedStairSolidBuilder.EmitOne(this, idx);
            }

            int afterStairCount = 0;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.Stair, out sub))
                afterStairCount = sub.TriangleOwners.Count;
            // Nothing was emitted, for example because every triangle was degenerate or duplicate,
            // so no mutation is reported.
            if (afterStairCount <= stairStartTri) return false;
            FinalizeMaterialMutationLightFrom(EnhancedArchMaterial.Stair, stairStartIndex);
            // Mark the partial-mutation contract so the next viewport GPU push preserves
            // separately drawn stair-canopy / object-container meshes living on the same surface.
            NotePartialGpuMutation();
            return true;
        }

        /// <summary>Append-only address mutation for localized railing macros (handrail/balustrade/etc.).</summary>
        internal bool AppendRailings(IList<int> railingIndices)
        {
            if (railingIndices == null || railingIndices.Count == 0) return false;
            int startIndex = 0;
            int startTri = 0;
            int requested = 0;
            bool anyAry = false;
            for (int i = 0; i < railingIndices.Count; i++)
            {
                int idx = railingIndices[i];
                if (idx <= 0) continue;
                // anyAry records that at least one requested owner is already present, so a
                // request with nothing to add still reports success.
                if (HasRailingOwner(idx)) { anyAry = true; continue; }
                requested++;
            }
            if (requested == 0)
                return anyAry;

            EnhancedArchSubmesh sub;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.Railing, out sub))
            {
                startIndex = sub.Indices.Count;
                startTri = sub.TriangleOwners.Count;
            }

            // Geometry is already canonical on the railing TreadSegments rail (post-emit).
            // Tessellate a bounded local final rail only — never build candidate rail on a
            // CPU snapshot that only reruns section passes, and never full-covers StructModel.
            for (int i = 0; i < railingIndices.Count; i++)
            {
                int idx = railingIndices[i];
                if (idx <= 0) continue;
                if (HasRailingOwner(idx)) continue;
                EnhancedRailingSolidBuilder.EmitOne(this, idx);
            }

            int afterRailingCount = 0;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.Railing, out sub))
                afterRailingCount = sub.TriangleOwners.Count;
            if (afterRailingCount <= startTri) return false;
            FinalizeMaterialMutationLightFrom(EnhancedArchMaterial.Railing, startIndex);
            NotePartialGpuMutation();
            return true;
        }

        /// <summary>
        /// Row-owned railing replace. Index list is the exact local surface population for this
        /// edit (ACT01 + IRS01 + macros). Never infer siblings from InStory/civil/elevation.
        /// </summary>
        internal bool ReplaceRailings(IList<int> railingIndices)
        {
            if (railingIndices == null || railingIndices.Count == 0) return false;

            var owners = new HashSet<int>();
            for (int i = 0; i < railingIndices.Count; i++)
            {
                int idx = railingIndices[i];
                if (idx > 0) owners.Add(idx);
            }
            if (owners.Count == 0) return false;

            // If the strip removed nothing, the owners had no triangles. The method then appends
            // instead, unless some owner somehow still exists.
            if (!StripOwnersNoRemap(EnhancedArchMaterial.Railing, owners, unmarkEdges: true))
            {
                for (int i = 0; i < railingIndices.Count; i++)
                {
                    int idx = railingIndices[i];
                    if (idx > 0 && HasRailingOwner(idx)) return false;
                }
                return AppendRailings(railingIndices);
            }
            // Triangle keys must be rebuilt after removal, or re-emitting the same triangles would
            // be rejected as duplicates.
            RebuildTriangleKeySet();
            // Drops suppression and explicit marks on edges that lost their last triangle, so the
            // new geometry is not hidden by stale marks.
            PruneStaleFeatureEdgeMarks();

            for (int i = 0; i < railingIndices.Count; i++)
            {
                int idx = railingIndices[i];
                if (idx <= 0) continue;
                EnhancedRailingSolidBuilder.EmitOne(this, idx);
            }

            // Every requested owner must have triangles again, or the call fails. The strip has
            // already happened by then.
            bool allBack = true;
            foreach (int owner in owners)
                if (!HasRailingOwner(owner)) allBack = false;

            // Starts from 0 because removal compacts the index list, so there is no valid slice to
            // start from.
            FinalizeMaterialMutationLightFrom(EnhancedArchMaterial.Railing, 0);
            // Railing edits use the railing-only upload contract rather than the partial one.
            NoteRailingGpuMutation();
            return allBack;
        }

        /// <summary>
        /// Linear scan of the railing owner list.
        /// </summary>
        private bool HasRailingOwner(int idx)
        {
            EnhancedArchSubmesh sub;
            if (!Submeshes.TryGetValue(EnhancedArchMaterial.Railing, out sub) || sub.TriangleOwners.Count == 0)
                return false;
            for (int t = 0; t < sub.TriangleOwners.Count; t++)
                if (sub.TriangleOwners[t] == idx) return true;
            return false;
        }

        /// <summary>
        /// The surface tables are 1-based, so t runs from 1 to Number.
        /// </summary>
        private static bool HasSurfaceFrameFaces(int frameIndex)
        {
            if (frameIndex <= 0) return false;
            for (int t = 1; t <= SurfaceFrame.Number; t++)
            {
                if (SurfaceFrame.InFrame[t] == frameIndex) return true;
            }
            return false;
        }

        /// <summary>Column / beam / brace append-only mutation (surfaces must be ready).</summary>
        internal bool AppendFrames(IList<int> frameIndices, bool surfacesAlreadyReady = false)
        {
            if (frameIndices == null || frameIndices.Count == 0) return false;

            EnhancedArchSubmesh sub;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.StructuralFrame, out sub) && sub.TriangleOwners.Count > 0)
            {
                for (int i = 0; i < frameIndices.Count; i++)
                {
                    int idx = frameIndices[i];
                    if (idx <= 0) continue;
                    for (int t = 0; t < sub.TriangleOwners.Count; t++)
                        if (sub.TriangleOwners[t] == idx) return false;
                }
            }

            int startIndex = 0;
            int startTri = 0;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.StructuralFrame, out sub))
            {
                startIndex = sub.Indices.Count;
                startTri = sub.TriangleOwners.Count;
            }

            for (int i = 0; i < frameIndices.Count; i++)
            {
                int idx = frameIndices[i];
                if (idx <= 0) continue;
                if (!surfacesAlreadyReady)
                {
                    try { AmsDraw.MakeSurfaceFrames(idx); }
                    catch { }
                }
                // If the first surface build left no faces, one retry is made even when the caller
                // said surfaces were ready.
                if (!HasSurfaceFrameFaces(idx))
                {
                    try { AmsDraw.MakeSurfaceFrames(idx); }
                    catch { }
                    if (!HasSurfaceFrameFaces(idx)) return false;
                }
                EnhancedFrameSolidBuilder.EmitOne(this, idx);
            }

            int afterTriCount = 0;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.StructuralFrame, out sub))
                afterTriCount = sub.TriangleOwners.Count;
            if (afterTriCount <= startTri) return false;
            FinalizeMaterialMutationLightFrom(EnhancedArchMaterial.StructuralFrame, startIndex);
            NotePartialGpuMutation();
            return true;
        }

        /// <summary>Thin slab / shear-wall macros (additive shell mesh lane).</summary>
        internal bool AppendSlabs(IList<int> shellIndices)
        {
            if (shellIndices == null || shellIndices.Count == 0) return false;

            EnhancedArchSubmesh sub;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.Slab, out sub) && sub.TriangleOwners.Count > 0)
            {
                for (int i = 0; i < shellIndices.Count; i++)
                {
                    int idx = shellIndices[i];
                    if (idx <= 0) continue;
                    for (int t = 0; t < sub.TriangleOwners.Count; t++)
                        if (sub.TriangleOwners[t] == idx) return false;
                }
            }

            int startIndex = 0;
            int startTri = 0;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.Slab, out sub))
            {
                startIndex = sub.Indices.Count;
                startTri = sub.TriangleOwners.Count;
            }

            for (int i = 0; i < shellIndices.Count; i++)
            {
                int idx = shellIndices[i];
                if (idx <= 0) continue;
                int st = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(idx);
                if (st == 2) EnhancedShearWallSolidBuilder.EmitOne(this, idx);
                else EnhancedSlabSolidBuilder.EmitOne(this, idx);
            }

            int afterTriCount = 0;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.Slab, out sub))
                afterTriCount = sub.TriangleOwners.Count;
            if (afterTriCount <= startTri) return false;
            FinalizeMaterialMutationLightFrom(EnhancedArchMaterial.Slab, startIndex);
            NotePartialGpuMutation();
            return true;
        }

        /// <summary>
        /// Row-owned slab replace. Old owners removed; new owners emitted; other shells untouched.
        /// </summary>
        internal bool ReplaceSlabs(IList<int> shellIndices)
        {
            if (shellIndices == null || shellIndices.Count == 0) return false;
            var owners = new HashSet<int>();
            for (int i = 0; i < shellIndices.Count; i++)
            {
                int idx = shellIndices[i];
                if (idx > 0) owners.Add(idx);
            }
            if (owners.Count == 0) return false;

            if (!StripOwnersNoRemap(EnhancedArchMaterial.Slab, owners, unmarkEdges: true))
                return AppendSlabs(shellIndices);

            RebuildTriangleKeySet();
            PruneStaleFeatureEdgeMarks();

            for (int i = 0; i < shellIndices.Count; i++)
            {
                int idx = shellIndices[i];
                if (idx <= 0) continue;
                int st = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(idx);
                if (st == 2) EnhancedShearWallSolidBuilder.EmitOne(this, idx);
                else EnhancedSlabSolidBuilder.EmitOne(this, idx);
            }

            EnhancedArchSubmesh sub;
            if (!Submeshes.TryGetValue(EnhancedArchMaterial.Slab, out sub)) return false;
            bool allBack = true;
            foreach (int owner in owners)
            {
                bool found = false;
                for (int t = 0; t < sub.TriangleOwners.Count; t++)
                    if (sub.TriangleOwners[t] == owner) { found = true; break; }
                if (!found) allBack = false;
            }

            // Runs a full slab finalize from index 0, because stripping compacted the indices.
            FinalizeSlabMutationLight();
            NotePartialGpuMutation();
            return allBack;
        }

        /// <summary>
        /// Scans the 1-based stair surface table for any face owned by this stair.
        /// </summary>
        private static bool HasSurfaceStairFaces(int stairIndex)
        {
            if (stairIndex <= 0) return false;
            for (int t = 1; t <= SurfaceStair.Number; t++)
            {
                if (SurfaceStair.InStair[t] == stairIndex) return true;
            }
            return false;
        }

        /// <summary>
        /// Row-owned stair replace: removes stale triangles, re-tessellates, rebuilds topology,
        /// and marks light-upload contract (preserves roofs / slabs / wall wireframes).
        /// </summary>
        internal bool ReplaceStairs(IList<int> stairIndices, bool surfacesAlreadyReady = false)
        {
            if (stairIndices == null || stairIndices.Count == 0) return false;

            var owners = new HashSet<int>();
            for (int i = 0; i < stairIndices.Count; i++)
            {
                int idx = stairIndices[i];
                if (idx > 0) owners.Add(idx);
            }
            if (owners.Count == 0) return false;

            if (!StripOwnersNoRemap(EnhancedArchMaterial.Stair, owners, unmarkEdges: true))
            {
                // No prior triangles — fall back to append-only.
                return AppendStairs(stairIndices, false);
            }
            RebuildTriangleKeySet();
            PruneStaleFeatureEdgeMarks();

            for (int i = 0; i < stairIndices.Count; i++)
            {
                int idx = stairIndices[i];
                if (idx <= 0) continue;
                if (!surfacesAlreadyReady)
                {
                    try { AmsDraw.MakeSurfaceStairs(idx, 1); }
                    catch { /* conservative bbox fallback */ }
                }
                if (!HasSurfaceStairFaces(idx))
                {
                    FinalizeStairMutationLight();
                    NotePartialGpuMutation();
                    return false;
                }
                EnhancedStairSolidBuilder.EmitOne(this, idx);
            }

            FinalizeStairMutationLight();
            NotePartialGpuMutation();
            return true;
        }

        /// <summary>Strip triangles for specific owners; keep other rows/spindles on the same material.</summary>
        internal bool StripOwnersNoRemap(EnhancedArchMaterial material, HashSet<int> owners, bool unmarkEdges = false)
        {
            EnhancedArchSubmesh sub;
            if (!Submeshes.TryGetValue(material, out sub) || sub.TriangleOwners.Count == 0) return false;

            List<int> newIdx = new List<int>(sub.Indices.Count);
            List<int> newOwners = new List<int>(sub.TriangleOwners.Count);
            bool anyRemoved = false;

            for (int t = 0; t < sub.TriangleOwners.Count; t++)
            {
                int owner = sub.TriangleOwners[t];
                int s = t * 3;
                // Stops at the first incomplete index triple, so any trailing partial triangle is
                // dropped from the compacted list.
                if (s + 2 >= sub.Indices.Count) break;
                bool kill = owners.Contains(owner);
                if (kill)
                {
                    // unmarkEdges keeps _edgeUse in step with the geometry. Without it the removed
                    // triangles' edges would still count toward boundaries.
                    if (unmarkEdges)
                    {
                        int a = sub.Indices[s], b = sub.Indices[s + 1], c = sub.Indices[s + 2];
                        UnmarkEdgeUse(a, b);
                        UnmarkEdgeUse(b, c);
                        UnmarkEdgeUse(c, a);
                    }
                    anyRemoved = true;
                    continue;
                }
                newIdx.Add(sub.Indices[s]);
                newIdx.Add(sub.Indices[s + 1]);
                newIdx.Add(sub.Indices[s + 2]);
                newOwners.Add(owner);
            }

            // The lists are replaced only after the scan, so the loop above reads a stable
            // submesh.
            if (!anyRemoved) return false;
            sub.Indices.Clear();
            sub.Indices.AddRange(newIdx);
            sub.TriangleOwners.Clear();
            sub.TriangleOwners.AddRange(newOwners);
            return true;
        }

        /// <summary>
        /// Releases one use of an edge. At the last use the edge leaves every category and owner
        /// map.
        /// </summary>
        private void UnmarkEdgeUse(int a, int b)
        {
            string key = EdgeKey(a, b);
            int count;
            if (!_edgeUse.TryGetValue(key, out count)) return;
            // At count 1 or less the edge vanishes entirely, so its categories do not outlive it.
            if (count <= 1)
            {
                _edgeUse.Remove(key);
                _edgeNormals.Remove(key);
                _wallIncidentEdges.Remove(key);
                _structuralFrameEdges.Remove(key);
                _slabEdges.Remove(key);
                _stairEdges.Remove(key);
                _roofEdges.Remove(key);
                _doorEdges.Remove(key);
                _windowEdges.Remove(key);
                _structuralFrameEdgeOwners.Remove(key);
                _slabEdgeOwners.Remove(key);
            }
            else
            {
                _edgeUse[key] = count - 1;
                List<EnhancedNormal> normals;
                // Removes the newest normal rather than the normal of the removed triangle. The
                // stored normals are kept only as a list that matches the count.
                if (_edgeNormals.TryGetValue(key, out normals) && normals.Count > 0)
                    normals.RemoveAt(normals.Count - 1);
            }
        }

        /// <summary>
        /// Drop suppression / explicit-feature marks for edges whose backing triangles no
        /// longer exist. Append-only phases (typical stair) still rely on the old published
        /// suppressed-edge set to hide a stair-local mason-wall gap when the civil Walls row
        /// is turned off, even though this spindle added NO <see cref="EnhancedArchMaterial.Wall"/>
        /// triangles. Turning that ghost row on re-emits surfaces, then replaces the material
        /// triangle pool while leaving <see cref="_suppressedEdges"/> untouched — the new shell
        /// draws un-strippable. Prune by <see cref="_edgeUse"/> after every triangle mutation
        /// while preserving intentional suppress-only hides on edges that still exist (orphan
        /// curtain-wall hide via <see cref="HideModelObjectsByObjectId"/>).
        /// </summary>
        private void PruneStaleFeatureEdgeMarks()
        {
            // With both sets empty there is nothing to prune, and this early return is the common
            // case.
            if (_explicitFeatureEdges.Count == 0 && _suppressedEdges.Count == 0) return;
            if (_explicitFeatureEdges.Count > 0)
            {
                List<string> ex = new List<string>();
                foreach (string k in _explicitFeatureEdges)
                    if (_edgeUse.ContainsKey(k)) ex.Add(k);
                _explicitFeatureEdges.Clear();
                for (int i = 0; i < ex.Count; i++) _explicitFeatureEdges.Add(ex[i]);
            }
            if (_suppressedEdges.Count > 0)
            {
                List<string> su = new List<string>();
                foreach (string k in _suppressedEdges)
                    if (_edgeUse.ContainsKey(k)) su.Add(k);
                _suppressedEdges.Clear();
                for (int i = 0; i < su.Count; i++) _suppressedEdges.Add(su[i]);
            }
        }

        /// <summary>
        /// Full finalize for one material: bounds reset, all its vertices renormalised, all
        /// boundary edges rebuilt from the edge maps.
        /// </summary>
        private void FinalizeMaterialMutationLight(EnhancedArchMaterial material)
        {
            FinalizeMaterialMutationLightFrom(material, 0);
        }

        /// <summary>
        /// Minimal topology rebuild after appending triangles for localized stair editing.
        /// Never scans the full model mesh — default model stair edits must stay bounded.
        /// Each material owns an immutable triangle-index slice; startIndex lets us refresh
        /// only the newly appended slice while boundary work stays edge-local.
        /// </summary>
        private void FinalizeMaterialMutationLightFrom(EnhancedArchMaterial material, int startIndex)
        {
            EnhancedArchSubmesh sub;
            if (!Submeshes.TryGetValue(material, out sub)) return;

            if (startIndex < 0) startIndex = 0;

            // Per-material bounds for budget/culling signals (default path: stair only).
            // Vertex normals stay INCREMENTAL over the append slice only, then one global
            // normalize pass over claimed vertices. Do NOT recompute normals across siblings,
            // walls, roofs, or ghosts.
            if (startIndex == 0)
            {
                sub.Bounds = new EnhancedArchBounds();
                sub.OwnerBounds.Clear();
            }

            // An empty slice still rebuilds BoundaryEdges, so suppression changes made before the
            // call take effect.
            if (startIndex >= sub.Indices.Count)
            {
                // Nothing appended (no-op edit) — cheap recount without expensive triangle scan.
                RebuildBoundaryEdgesFromEdgeMaps(compactDuplicates: false);
                return;
            }

            // Each vertex touched by the slice has its normal zeroed once, on first sight, and
            // then receives area-weighted sums from the slice alone. Any contribution from
            // triangles outside the slice is lost for those vertices.
            HashSet<int> claimed = new HashSet<int>();
            for (int i = startIndex; i + 2 < sub.Indices.Count; i += 3)
            {
                int a = sub.Indices[i], b = sub.Indices[i + 1], c = sub.Indices[i + 2];
                var A = Vertices[a]; var B = Vertices[b]; var C = Vertices[c];
                float ux = B.X - A.X; float uy = B.Y - A.Y; float uz = B.Z - A.Z;
                float vx = C.X - A.X; float vy = C.Y - A.Y; float vz = C.Z - A.Z;
                float nx = uy * vz - uz * vy; float ny = uz * vx - ux * vz; float nz = ux * vy - uy * vx;
                if (claimed.Add(a)) { A.Nx = 0f; A.Ny = 0f; A.Nz = 0f; Vertices[a] = A; }
                if (claimed.Add(b)) { B.Nx = 0f; B.Ny = 0f; B.Nz = 0f; Vertices[b] = B; }
                if (claimed.Add(c)) { C.Nx = 0f; C.Ny = 0f; C.Nz = 0f; Vertices[c] = C; }
                // Reload the vertices, because a, b and c can repeat across calls here, and the
                // zeroing above may have written over a value already held in a local.
                A = Vertices[a]; B = Vertices[b]; C = Vertices[c];
                A.Nx += nx; A.Ny += ny; A.Nz += nz; Vertices[a] = A;
                B.Nx += nx; B.Ny += ny; B.Nz += nz; Vertices[b] = B;
                C.Nx += nx; C.Ny += ny; C.Nz += nz; Vertices[c] = C;

                sub.Bounds.Encapsulate(A.X, A.Y, A.Z);
                sub.Bounds.Encapsulate(B.X, B.Y, B.Z);
                sub.Bounds.Encapsulate(C.X, C.Y, C.Z);
                // i / 3 gives the triangle number, so this lookup depends on startIndex being a
                // multiple of 3.
                int owner = i / 3 < sub.TriangleOwners.Count ? sub.TriangleOwners[i / 3] : 0;
                if (owner > 0)
                {
                    EnhancedArchBounds ob;
                    sub.OwnerBounds.TryGetValue(owner, out ob);
                    ob.Encapsulate(A.X, A.Y, A.Z);
                    ob.Encapsulate(B.X, B.Y, B.Z);
                    ob.Encapsulate(C.X, C.Y, C.Z);
                    sub.OwnerBounds[owner] = ob;
                }
            }

            foreach (int vi in claimed)
            {
                EnhancedArchVertex v = Vertices[vi];
                float len = (float)Math.Sqrt(v.Nx * v.Nx + v.Ny * v.Ny + v.Nz * v.Nz);
                if (len > 0.0000001f) { v.Nx /= len; v.Ny /= len; v.Nz /= len; }
                else { v.Nx = 0f; v.Ny = 1f; v.Nz = 0f; }
                Vertices[vi] = v;
            }

            // Whole-mesh bounds are rebuilt from every submesh, so a change to one material still
            // moves the overall bounds.
            Bounds = new EnhancedArchBounds();
            foreach (EnhancedArchSubmesh s in Submeshes.Values) Bounds.Encapsulate(s.Bounds);

            // An append only adds candidate edges from the new triangles. A rebuild from index 0
            // recomputes the whole BoundaryEdges list without near-duplicate compaction.
            if (startIndex > 0)
                AppendFeatureEdgesFromNewTriangles(material, startIndex);
            else
                RebuildBoundaryEdgesFromEdgeMaps(compactDuplicates: false);
        }

        /// <summary>
        /// The four Note* methods set exactly one preference flag, or none for a full upload, and
        /// always bump MutationSerial. The last call decides the upload path.
        /// </summary>
        private void NotePartialGpuMutation()
        {
            PreferPartialGpuUpload = true;
            PreferWallFamilyGpuUpload = false;
            PreferRailingGpuUpload = false;
            // MutationSerial can wrap after about 2.1 billion bumps. Readers compare it for
            // equality, so wrapping only matters if exactly one full cycle passed between two
            // reads.
            MutationSerial++;
        }

        private void NoteRailingGpuMutation()
        {
            PreferPartialGpuUpload = false;
            PreferWallFamilyGpuUpload = false;
            PreferRailingGpuUpload = true;
            MutationSerial++;
        }

        internal void NoteRailingGpuMutationPublic() { NoteRailingGpuMutation(); }

        /// <summary>Wall batch / door-window mutation contract.</summary>
        private void NoteWallFamilyGpuMutation()
        {
            PreferPartialGpuUpload = false;
            PreferWallFamilyGpuUpload = true;
            PreferRailingGpuUpload = false;
            MutationSerial++;
        }

        private void NoteFullGpuMutation()
        {
            PreferPartialGpuUpload = false;
            PreferWallFamilyGpuUpload = false;
            PreferRailingGpuUpload = false;
            MutationSerial++;
        }

        internal void NoteFullGpuMutationPublic() { NoteFullGpuMutation(); }

        internal void NotePartialGpuMutationPublic() { NotePartialGpuMutation(); }

        internal void NoteWallFamilyGpuMutationPublic() { NoteWallFamilyGpuMutation(); }

        /// <summary>
        /// Appends boundary rings only for an edge-newly created triangles. This keeps
        /// localized stair edits independent of the total model triangle count.
        /// </summary>
        private void AppendFeatureEdgesFromNewTriangles(EnhancedArchMaterial material, int startIndex)
        {
            EnhancedArchSubmesh sub;
            if (!Submeshes.TryGetValue(material, out sub)) return;
            if (startIndex < 0 || startIndex >= sub.Indices.Count) return;

            // Seeded from the current list, so a new triangle that shares an already-drawn edge
            // does not add that edge twice.
            HashSet<string> existing = new HashSet<string>();
            for (int i = 0; i < BoundaryEdges.Count; i++)
            {
                EnhancedArchEdge e = BoundaryEdges[i];
                existing.Add(EdgeKey(e.A, e.B));
            }

            for (int i = startIndex; i + 2 < sub.Indices.Count; i += 3)
            {
                TryAppendFeatureEdge(sub.Indices[i], sub.Indices[i + 1], existing);
                TryAppendFeatureEdge(sub.Indices[i + 1], sub.Indices[i + 2], existing);
                TryAppendFeatureEdge(sub.Indices[i + 2], sub.Indices[i], existing);
            }
        }

        private void TryAppendFeatureEdge(int a, int b, HashSet<string> existing)
        {
            string key = EdgeKey(a, b);
            if (existing.Contains(key)) return;
            if (_suppressedEdges.Contains(key)) return;
            int count;
            if (!_edgeUse.TryGetValue(key, out count)) return;
            List<EnhancedNormal> normals;
            if (!_edgeNormals.TryGetValue(key, out normals)) return;

            bool wallIncident = _wallIncidentEdges.Contains(key);
            bool solidIncident = IsSolidOutlineEdgeKey(key);
            // Uses the same drawing rule as Finish, so an appended edge matches what a full
            // rebuild would pick.
            bool wantsLine = _explicitFeatureEdges.Contains(key)
                || (solidIncident && (count == 1 || HasNonCoplanarNormals(normals)))
                || (!wallIncident && !solidIncident && HasNonCoplanarNormals(normals));
            if (!wantsLine) return;

            BoundaryEdges.Add(new EnhancedArchEdge(Math.Min(a, b), Math.Max(a, b)));
            existing.Add(key);
            // The counters are added to, not reset, and only edges that are drawn are counted.
            if (count == 1) OpenBoundaryEdgeCount++;
            if (count > 2) NonManifoldEdgeCount++;
        }

        private void FinalizeStairMutationLight()
        {
            FinalizeMaterialMutationLight(EnhancedArchMaterial.Stair);
        }

        private void FinalizeFrameMutationLight()
        {
            FinalizeMaterialMutationLight(EnhancedArchMaterial.StructuralFrame);
        }

        private void FinalizeSlabMutationLight()
        {
            FinalizeMaterialMutationLight(EnhancedArchMaterial.Slab);
        }

        /// <summary>
        /// Rebuilds BoundaryEdges and the open and non-manifold counters from scratch using
        /// _edgeUse. It does not touch normals or bounds.
        /// </summary>
        private void RebuildBoundaryEdgesFromEdgeMaps(bool compactDuplicates)
        {
            BoundaryEdges.Clear();
            OpenBoundaryEdgeCount = 0;
            NonManifoldEdgeCount = 0;
            HashSet<string> drawnFeatureEdges = new HashSet<string>();
            foreach (KeyValuePair<string, int> pair in _edgeUse)
            {
                if (_suppressedEdges.Contains(pair.Key)) continue;
                List<EnhancedNormal> normals;
                // An edge use with no normal list is skipped, not drawn.
                if (!_edgeNormals.TryGetValue(pair.Key, out normals)) continue;
                if (pair.Value == 1) OpenBoundaryEdgeCount++;
                if (pair.Value > 2) NonManifoldEdgeCount++;
                bool wallIncident = _wallIncidentEdges.Contains(pair.Key);
                bool solidIncident = IsSolidOutlineEdgeKey(pair.Key);
                if (_explicitFeatureEdges.Contains(pair.Key)
                    || (solidIncident && (pair.Value == 1 || HasNonCoplanarNormals(normals)))
                    || (!wallIncident && !solidIncident && HasNonCoplanarNormals(normals)))
                {
                    string[] ab = pair.Key.Split(':');
                    BoundaryEdges.Add(new EnhancedArchEdge(Convert.ToInt32(ab[0]), Convert.ToInt32(ab[1])));
                    drawnFeatureEdges.Add(pair.Key);
                }
            }
            foreach (string key in _explicitFeatureEdges)
            {
                if (drawnFeatureEdges.Contains(key)) continue;
                if (_suppressedEdges.Contains(key)) continue;
                string[] ab = key.Split(':');
                BoundaryEdges.Add(new EnhancedArchEdge(Convert.ToInt32(ab[0]), Convert.ToInt32(ab[1])));
            }
            // Compaction is optional because it is O(n²) in the number of drawn edges.
            if (compactDuplicates) CompactNearDuplicateBoundaryEdges();
        }

        /// <summary>
        /// Model rebuild / delete: drop triangles owned by removed object indices, remap surviving
        /// `gD2`-style owners (which shift down after each removal), rebuild <see cref="EnhancedArchBounds"/>,
        /// vertex normals, and boundary topology so the MDI viewport matches post-topology truth.
        /// Stair default mutation elsewhere prefers append-only; model-wide callers route here.
        /// </summary>
        internal bool RemoveOwnersAndRemap(EnhancedArchMaterial material, int[] deletedSortedAsc)
        {
            return RemoveOwnersAndRemap(material, deletedSortedAsc, finalize: true);
        }

        internal bool RemoveOwnersAndRemap(EnhancedArchMaterial material, int[] deletedSortedAsc, bool finalize)
        {
            // Removes deleted owners' triangles and renumbers the rest. With finalize false, the
            // caller must rebuild triangle keys, prune marks and finalize itself, using the
            // *Public wrappers.
            if (deletedSortedAsc == null || deletedSortedAsc.Length == 0) return false;
            EnhancedArchSubmesh sub;
            if (!Submeshes.TryGetValue(material, out sub) || sub.TriangleOwners.Count == 0) return false;

            HashSet<int> deleted = new HashSet<int>(deletedSortedAsc);
            List<int> newIdx = new List<int>(sub.Indices.Count);
            List<int> newOwners = new List<int>(sub.TriangleOwners.Count);
            bool anyRemoved = false;

            for (int t = 0; t < sub.TriangleOwners.Count; t++)
            {
                int owner = sub.TriangleOwners[t];
                int s = t * 3;
                if (s + 2 >= sub.Indices.Count) break;
                if (deleted.Contains(owner))
                {
                    UnmarkEdgeUse(sub.Indices[s], sub.Indices[s + 1]);
                    UnmarkEdgeUse(sub.Indices[s + 1], sub.Indices[s + 2]);
                    UnmarkEdgeUse(sub.Indices[s + 2], sub.Indices[s]);
                    anyRemoved = true;
                    continue;
                }
                int remapped = RemapOwnerAfterDeletes(owner, deletedSortedAsc);
                // A renumbered owner counts as a change even when no triangle was removed, so the
                // lists are rewritten.
                if (remapped != owner) anyRemoved = true;
                newIdx.Add(sub.Indices[s]);
                newIdx.Add(sub.Indices[s + 1]);
                newIdx.Add(sub.Indices[s + 2]);
                newOwners.Add(remapped);
            }

            if (!anyRemoved) return false;

            sub.Indices.Clear();
            sub.Indices.AddRange(newIdx);
            sub.TriangleOwners.Clear();
            sub.TriangleOwners.AddRange(newOwners);
            if (material == EnhancedArchMaterial.StructuralFrame) RemapEdgeOwners(_structuralFrameEdgeOwners, deletedSortedAsc);
            else if (material == EnhancedArchMaterial.Slab) RemapEdgeOwners(_slabEdgeOwners, deletedSortedAsc);

            // Without finalize, _triangles still holds the removed keys.
            if (!finalize) return true;
            RebuildTriangleKeySet();
            PruneStaleFeatureEdgeMarks();
            // Stair, frame and slab take the per-material finalize. Every other material falls
            // back to the full topology rebuild.
            if (material == EnhancedArchMaterial.Stair)
                FinalizeStairMutationLight();
            else if (material == EnhancedArchMaterial.StructuralFrame)
                FinalizeFrameMutationLight();
            else if (material == EnhancedArchMaterial.Slab)
                FinalizeSlabMutationLight();
            else
                RecomputeTopologyAfterTriangleEdits();
            NotePartialGpuMutation();
            return true;
        }

        /// <summary>
        /// Rebuilds the duplicate-triangle set from the current submeshes. It must run after any
        /// removal, because Triangle rejects keys that are still present.
        /// </summary>
        private void RebuildTriangleKeySet()
        {
            _triangles.Clear();
            foreach (KeyValuePair<EnhancedArchMaterial, EnhancedArchSubmesh> kv in Submeshes)
            {
                EnhancedArchSubmesh sm = kv.Value;
                int mat = (int)kv.Key;
                for (int t = 0; t < sm.TriangleOwners.Count; t++)
                {
                    int s = t * 3;
                    if (s + 2 >= sm.Indices.Count) break;
                    int a = sm.Indices[s], b = sm.Indices[s + 1], c = sm.Indices[s + 2];
                    int lo = Math.Min(a, Math.Min(b, c));
                    int hi = Math.Max(a, Math.Max(b, c));
                    int mid = a + b + c - lo - hi;
                    _triangles.Add(mat + ":" + lo + ":" + mid + ":" + hi);
                }
            }
        }

        internal void RebuildTriangleKeySetPublic() { RebuildTriangleKeySet(); }
        internal void PruneStaleFeatureEdgeMarksPublic() { PruneStaleFeatureEdgeMarks(); }
        internal void FinalizeMaterialMutationLightPublic(EnhancedArchMaterial material) { FinalizeMaterialMutationLight(material); }

        /// <summary>
        /// Last-resort for FULL-GRID-scale soup hybrids only (dense cloud, clash warnings,
        /// bounded delete). Bounded object populations keep the local FRM/SHL slices:
        /// strip them while ETABS soup still owns walls/slabs/roofs (decimated grid inside).
        /// </summary>
        internal bool DropFramesAndSlabsForSoupHybrid()
        {
            if (_soupHybridDropped) return false;
            bool removed = false;
            EnhancedArchSubmesh sub;
            if (Submeshes.TryGetValue(EnhancedArchMaterial.StructuralFrame, out sub)
                && sub.Indices.Count >= 3)
            {
                // Clears all frame and slab triangles at once. Their edge maps are rebuilt below
                // by the full topology recompute.
                sub.Indices.Clear();
                sub.TriangleOwners.Clear();
                sub.OwnerBounds.Clear();
                removed = true;
            }
            if (Submeshes.TryGetValue(EnhancedArchMaterial.Slab, out sub)
                && sub.Indices.Count >= 3)
            {
                sub.Indices.Clear();
                sub.TriangleOwners.Clear();
                sub.OwnerBounds.Clear();
                removed = true;
            }
            _soupHybridDropped = true;
            if (!removed) return false;
            RebuildTriangleKeySet();
            RecomputeTopologyAfterTriangleEdits();
            // Removing whole materials changes the submesh layout, so this asks for a full GPU
            // upload.
            NoteFullGpuMutation();
            return true;
        }

        private bool _soupHybridDropped;

        /// <summary>
        /// Maps an owner to its id after the ids in deletedSortedAsc are removed. For example, with
        /// deleted = [2, 5]: owner 7 becomes 5, owner 3 becomes 2, owner 5 becomes -1 and owner 1
        /// stays 1.
        /// </summary>
        private static int RemapOwnerAfterDeletes(int owner, int[] deletedSortedAsc)
        {
            // Owners 0 and below mean no owner and pass through unchanged.
            if (owner <= 0) return owner;
            int shift = 0;
            for (int i = 0; i < deletedSortedAsc.Length; i++)
            {
                int d = deletedSortedAsc[i];
                if (d == owner) return -1;
                if (d < owner) shift++;
                else break;
            }
            return owner - shift;
        }

        private static void RemapEdgeOwners(Dictionary<string, int> map, int[] deletedSortedAsc)
        {
            if (map.Count == 0) return;
            List<string> keys = new List<string>(map.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                int remapped = RemapOwnerAfterDeletes(map[keys[i]], deletedSortedAsc);
                if (remapped > 0) map[keys[i]] = remapped;
                else map.Remove(keys[i]);
            }
        }

        /// <summary>
        /// Full recompute from the submesh index lists: edge maps, categories, owners, volume,
        /// bounds, normals and BoundaryEdges. _suppressedEdges is kept as it is, and only explicit
        /// edges without geometry are dropped.
        /// </summary>
        private void RecomputeTopologyAfterTriangleEdits()
        {
            _edgeUse.Clear();
            _edgeNormals.Clear();
            _wallIncidentEdges.Clear();
            _structuralFrameEdges.Clear();
            _slabEdges.Clear();
            _stairEdges.Clear();
            _roofEdges.Clear();
            _doorEdges.Clear();
            _windowEdges.Clear();
            _structuralFrameEdgeOwners.Clear();
            _slabEdgeOwners.Clear();
            OpenBoundaryEdgeCount = 0;
            NonManifoldEdgeCount = 0;
            SignedVolume = 0.0;
            foreach (KeyValuePair<EnhancedArchMaterial, EnhancedArchSubmesh> kv in Submeshes)
            {
                EnhancedArchSubmesh sm = kv.Value;
                for (int t = 0; t < sm.TriangleOwners.Count; t++)
                {
                    int s = t * 3;
                    if (s + 2 >= sm.Indices.Count) break;
                    int a = sm.Indices[s], b = sm.Indices[s + 1], c = sm.Indices[s + 2];
                    int owner = sm.TriangleOwners[t];
                    var av = Vertices[a]; var bv = Vertices[b]; var cv = Vertices[c];
                    float ux = bv.X - av.X; float uy = bv.Y - av.Y; float uz = bv.Z - av.Z;
                    float vx = cv.X - av.X; float vy = cv.Y - av.Y; float vz = cv.Z - av.Z;
                    float nx = uy * vz - uz * vy; float ny = uz * vx - ux * vz; float nz = ux * vy - uy * vx;
                    float ln = nx * nx + ny * ny + nz * nz;
                    // The tolerance here is 1e-20 on the squared length, far looser than the 1e-12
                    // in Triangle. Tiny triangles kept from earlier edits still take part.
                    if (ln < 1e-20f) continue;
                    float inv = 1f / (float)Math.Sqrt(ln);
                    EnhancedNormal normal = new EnhancedNormal { X = nx * inv, Y = ny * inv, Z = nz * inv };
                    MarkEdge(a, b, normal, sm.Material, owner);
                    MarkEdge(b, c, normal, sm.Material, owner);
                    MarkEdge(c, a, normal, sm.Material, owner);
                    SignedVolume += (av.X * (bv.Y * cv.Z - bv.Z * cv.Y)
                        - av.Y * (bv.X * cv.Z - bv.Z * cv.X)
                        + av.Z * (bv.X * cv.Y - bv.Y * cv.X)) / 6.0;
                }
            }
            // Drop any explicit feature edge whose geometry was deleted (stale stair corner
            // points after localized stair delete).
            if (_explicitFeatureEdges.Count > 0)
            {
                List<string> keepEx = new List<string>();
                foreach (string k in _explicitFeatureEdges)
                {
                    if (_edgeUse.ContainsKey(k)) keepEx.Add(k);
                }
                _explicitFeatureEdges.Clear();
                for (int i = 0; i < keepEx.Count; i++) _explicitFeatureEdges.Add(keepEx[i]);
            }

            float[] sums = new float[Vertices.Count * 3];
            Bounds = new EnhancedArchBounds();
            foreach (EnhancedArchSubmesh sub in Submeshes.Values)
            {
                sub.Bounds = new EnhancedArchBounds();
                sub.OwnerBounds.Clear();
                int t = 0;
                for (int i = 0; i + 2 < sub.Indices.Count; i += 3)
                {
                    int a = sub.Indices[i], b = sub.Indices[i + 1], c = sub.Indices[i + 2];
                    var A = Vertices[a]; var B = Vertices[b]; var C = Vertices[c];
                    float ux = B.X - A.X; float uy = B.Y - A.Y; float uz = B.Z - A.Z;
                    float vx = C.X - A.X; float vy = C.Y - A.Y; float vz = C.Z - A.Z;
                    float nx = uy * vz - uz * vy; float ny = uz * vx - ux * vz; float nz = ux * vy - uy * vx;
                    AddNormal(sums, a, nx, ny, nz); AddNormal(sums, b, nx, ny, nz); AddNormal(sums, c, nx, ny, nz);
                    sub.Bounds.Encapsulate(A.X, A.Y, A.Z); sub.Bounds.Encapsulate(B.X, B.Y, B.Z); sub.Bounds.Encapsulate(C.X, C.Y, C.Z);
                    int owner = t < sub.TriangleOwners.Count ? sub.TriangleOwners[t] : 0;
                    t++;
                    if (owner > 0)
                    {
                        EnhancedArchBounds ob;
                        sub.OwnerBounds.TryGetValue(owner, out ob);
                        ob.Encapsulate(A.X, A.Y, A.Z);
                        ob.Encapsulate(B.X, B.Y, B.Z);
                        ob.Encapsulate(C.X, C.Y, C.Z);
                        sub.OwnerBounds[owner] = ob;
                    }
                }
                Bounds.Encapsulate(sub.Bounds);
            }
            for (int i = 0; i < Vertices.Count; i++)
            {
                EnhancedArchVertex v = Vertices[i];
                float x = sums[i * 3], y = sums[i * 3 + 1], z = sums[i * 3 + 2];
                float len = (float)Math.Sqrt(x * x + y * y + z * z);
                if (len > 0.0000001f) { v.Nx = x / len; v.Ny = y / len; v.Nz = z / len; }
                else { v.Nx = 0f; v.Ny = 1f; v.Nz = 0f; }
                Vertices[i] = v;
            }
            BoundaryEdges.Clear();
            HashSet<string> drawnFeatureEdges = new HashSet<string>();
            foreach (KeyValuePair<string, int> pair in _edgeUse)
            {
                if (_suppressedEdges.Contains(pair.Key)) continue;
                List<EnhancedNormal> normals;
                if (!_edgeNormals.TryGetValue(pair.Key, out normals)) continue;
                if (pair.Value == 1) OpenBoundaryEdgeCount++;
                if (pair.Value > 2) NonManifoldEdgeCount++;
                bool wallIncident = _wallIncidentEdges.Contains(pair.Key);
                bool solidIncident = IsSolidOutlineEdgeKey(pair.Key);
                if (_explicitFeatureEdges.Contains(pair.Key) || (solidIncident && (pair.Value == 1 || HasNonCoplanarNormals(normals))) || (!wallIncident && !solidIncident && HasNonCoplanarNormals(normals)))
                {
                    string[] ab = pair.Key.Split(':');
                    BoundaryEdges.Add(new EnhancedArchEdge(Convert.ToInt32(ab[0]), Convert.ToInt32(ab[1])));
                    drawnFeatureEdges.Add(pair.Key);
                }
            }
            foreach (string key in _explicitFeatureEdges)
            {
                if (drawnFeatureEdges.Contains(key)) continue;
                if (_suppressedEdges.Contains(key)) continue;
                string[] ab = key.Split(':');
                BoundaryEdges.Add(new EnhancedArchEdge(Convert.ToInt32(ab[0]), Convert.ToInt32(ab[1])));
            }
            // Full rebuilds always compact, unlike the light finalize.
            CompactNearDuplicateBoundaryEdges();
        }

        /// <summary>
        /// A crease exists when any pair of normals differs by more than about 20 degrees (acos
        /// 0.94 ≈ 19.9°). The absolute value makes opposite-facing normals count as coplanar, so a
        /// back-to-back double skin does not draw a crease.
        /// </summary>
        private static bool HasNonCoplanarNormals(List<EnhancedNormal> normals)
        {
            // An edge with fewer than two normals is never a crease. Open edges draw only through
            // the solid rule or an explicit mark.
            if (normals == null || normals.Count < 2) return false;
            for (int i = 0; i < normals.Count; i++)
            {
                for (int j = i + 1; j < normals.Count; j++)
                {
                    float dot = normals[i].X * normals[j].X + normals[i].Y * normals[j].Y + normals[i].Z * normals[j].Z;
                    if (Math.Abs(dot) < 0.94f) return true;
                }
            }
            return false;
        }

        private struct EnhancedNormal
        {
            internal float X, Y, Z;
        }

        /// <summary>
        /// Vertex i's sums sit at positions 3i, 3i+1 and 3i+2 of the array.
        /// </summary>
        private static void AddNormal(float[] sums, int i, float x, float y, float z)
        {
            sums[i * 3] += x; sums[i * 3 + 1] += y; sums[i * 3 + 2] += z;
        }
    }
}
