/*
 * Groups each drawing entity's 1-based collection index under the polyline or block id it belongs
 * to, so "which entities belong to owner N" becomes a dictionary lookup instead of a collection
 * scan. BuildPlan and BuildElev pick the plan or elevation collections, Build makes one pass per
 * collection into growable lists, and Freeze turns those lists into arrays held by an unchanging
 * instance. A static Version counter is shared by every instance; each index records the value
 * read at the start of its build, and callers check IsCurrent and rebuild when it is false.
 */
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Memoized <i>change-point</i> index answering entity→owner membership queries.
    ///
    /// Addresses the unbounded-scan pattern: the Plan/Elev selection paths rescanned an entire
    /// entity class to answer "which Lines belong to polyline N / block B", and those queries ran on
    /// every selection change and every 2D redraw.
    ///
    /// Strategy: one O(N_total) pass per COLLECTION maps owner → entity indices. Queries are O(1).
    /// The index is stale once the content version has advanced. Geometry-only edits do not affect
    /// membership — that is what makes caching it pay off.
    ///
    /// Lines are the dominant membership class (they belong to polylines and blocks). Circles / Arcs /
    /// Ellipses / EllipseArcs are grouped by block too.
    /// </summary>
    public sealed class GraphicMembershipIndex
    {
        // Content-only counter — bumped on Insert/Delete/Clear. Geometry setters do NOT bump it;
        // that's what makes this cache meaningful.
        public static int Version { get; private set; }
        /// <summary>
        /// One call serves both caches: advancing the counter makes every existing membership index
        /// report not current, and Invalidate discards the cached spatial grid. Example: an index
        /// built at Version 5 stops being current after one Insert moves Version to 6.
        /// </summary>
        public static void NoteChanged() { Version++; GraphicSpatialIndex.Invalidate(); }

        private readonly int _builtAt;
        /// <summary>
        /// Thread-static, so two threads building at once each pass their own stamp from Build to
        /// the constructor without overwriting each other's value.
        /// </summary>
        [System.ThreadStatic] private static int _scanStamp;
        /// <summary>
        /// Each map goes from owner id to the ascending collection indices of its members; only ids
        /// of 1 or more ever appear as keys.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, int[]> _polyLines;
        private readonly System.Collections.Generic.Dictionary<int, int[]> _polyArcs;
        private readonly System.Collections.Generic.Dictionary<int, int[]> _blockLines;
        private readonly System.Collections.Generic.Dictionary<int, int[]> _blockCircles;
        private readonly System.Collections.Generic.Dictionary<int, int[]> _blockArcs;
        private readonly System.Collections.Generic.Dictionary<int, int[]> _blockEllipses;
        private readonly System.Collections.Generic.Dictionary<int, int[]> _blockArchEllipses;
        private readonly System.Collections.Generic.Dictionary<int, int[]> _blockTexts;
        private readonly System.Collections.Generic.Dictionary<int, int[]> _blockDimensions;
        private readonly System.Collections.Generic.Dictionary<int, int[]> _blockRegions;

        private GraphicMembershipIndex(
            System.Collections.Generic.Dictionary<int, int[]> polyLines,
            System.Collections.Generic.Dictionary<int, int[]> polyArcs,
            System.Collections.Generic.Dictionary<int, int[]> blockLines,
            System.Collections.Generic.Dictionary<int, int[]> blockCircles,
            System.Collections.Generic.Dictionary<int, int[]> blockArcs,
            System.Collections.Generic.Dictionary<int, int[]> blockEllipses,
            System.Collections.Generic.Dictionary<int, int[]> blockArchEllipses,
            System.Collections.Generic.Dictionary<int, int[]> blockTexts,
            System.Collections.Generic.Dictionary<int, int[]> blockDimensions,
            System.Collections.Generic.Dictionary<int, int[]> blockRegions)
        {
            // Stamps the content version that Build read before scanning the collections, so a
            // bump during the scan leaves this index stale.
            _builtAt = _scanStamp;
            _polyLines = polyLines;
            _polyArcs = polyArcs;
            _blockLines = blockLines;
            _blockCircles = blockCircles;
            _blockArcs = blockArcs;
            _blockEllipses = blockEllipses;
            _blockArchEllipses = blockArchEllipses;
            _blockTexts = blockTexts;
            _blockDimensions = blockDimensions;
            _blockRegions = blockRegions;
        }

        /// <summary>
        /// Equality decides: any bump after the build, including one during the scan, makes this
        /// false until a new index replaces it.
        /// </summary>
        public bool IsCurrent { get { return _builtAt == Version; } }

        /// <summary>
        /// Shared zero-length answer for unknown or non-positive owner ids, so a miss allocates
        /// nothing.
        /// </summary>
        private static readonly int[] Empty = new int[0];

        /// <summary>
        /// Each query returns the stored array itself rather than a copy, so writing into it
        /// changes what later queries for the same owner return.
        /// </summary>
        public int[] LinesInPoly(int id) { return Get(_polyLines, id); }
        public int[] ArcsInPoly(int id) { return Get(_polyArcs, id); }
        public int[] LinesInBlock(int id) { return Get(_blockLines, id); }
        public int[] CirclesInBlock(int id) { return Get(_blockCircles, id); }
        public int[] ArcsInBlock(int id) { return Get(_blockArcs, id); }
        public int[] EllipsesInBlock(int id) { return Get(_blockEllipses, id); }
        public int[] ArchEllipsesInBlock(int id) { return Get(_blockArchEllipses, id); }
        public int[] TextsInBlock(int id) { return Get(_blockTexts, id); }
        public int[] DimensionsInBlock(int id) { return Get(_blockDimensions, id); }
        public int[] RegionsInBlock(int id) { return Get(_blockRegions, id); }

        /// <summary>
        /// Reads the plan-view collections of the current model; the elevation variant below
        /// differs only in reading the E-suffixed collections.
        /// </summary>
        public static GraphicMembershipIndex BuildPlan()
        {
            StructuralModel m = StructuralModelStore.Instance.Model;
            return Build(m.GraphicLines, m.GraphicArches, m.GraphicCircles, m.GraphicEllipses,
                         m.GraphicArchEllipses, m.GraphicTexts, m.GraphicDimensions, m.GraphicRegions);
        }

        public static GraphicMembershipIndex BuildElev()
        {
            StructuralModel m = StructuralModelStore.Instance.Model;
            return Build(m.GraphicLinesE, m.GraphicArchesE, m.GraphicCirclesE, m.GraphicEllipsesE,
                         m.GraphicArchEllipsesE, m.GraphicTextsE, m.GraphicDimensionsE, m.GraphicRegionsE);
        }

        /// <summary>
        /// Only lines and arcs are grouped by polyline, while every collection is grouped by block.
        /// A null collection leaves its maps empty, so its queries return the empty array.
        /// </summary>
        private static GraphicMembershipIndex Build(
            IndexedEntityCollection<StructuralGraphicLine> lines,
            IndexedEntityCollection<StructuralGraphicArch> arcs,
            IndexedEntityCollection<StructuralGraphicCircle> circles,
            IndexedEntityCollection<StructuralGraphicEllipse> ellipses,
            IndexedEntityCollection<StructuralGraphicArchEllipse> archEllipses,
            IndexedEntityCollection<StructuralGraphicText> texts,
            IndexedEntityCollection<StructuralGraphicDimension> dimensions,
            IndexedEntityCollection<StructuralGraphicRegion> regions)
        {
            // Read before any collection is touched, so a content change that lands mid-scan
            // leaves the new index already stale.
            _scanStamp = Version;
            var pL = new Dictionary<int, List<int>>();
            var pA = new Dictionary<int, List<int>>();
            var bL = new Dictionary<int, List<int>>();
            var bC = new Dictionary<int, List<int>>();
            var bA = new Dictionary<int, List<int>>();
            var bE = new Dictionary<int, List<int>>();
            var bAE = new Dictionary<int, List<int>>();
            var bT = new Dictionary<int, List<int>>();
            var bD = new Dictionary<int, List<int>>();
            var bR = new Dictionary<int, List<int>>();

            // Positions run from 1 to Count and the stored value is the position i itself; null
            // slots are skipped but do not shift later indices. Example: lines at positions 3 and
            // 7 with InPolyLine 2 give LinesInPoly(2) = {3, 7}.
            if (lines != null)
                for (int i = 1; i <= lines.Count; i++)
                {
                    StructuralGraphicLine ln = lines[i]; if (ln == null) continue;
                    Add(pL, ln.InPolyLine, i);
                    Add(bL, ln.InBlock, i);
                }
            if (arcs != null)
                for (int i = 1; i <= arcs.Count; i++)
                {
                    StructuralGraphicArch a = arcs[i]; if (a == null) continue;
                    Add(pA, a.InPolyLine, i);
                    Add(bA, a.InBlock, i);
                }
            if (circles != null)
                for (int i = 1; i <= circles.Count; i++)
                {
                    StructuralGraphicCircle c = circles[i]; if (c == null) continue;
                    Add(bC, c.InBlock, i);
                }
            if (ellipses != null)
                for (int i = 1; i <= ellipses.Count; i++)
                {
                    StructuralGraphicEllipse e = ellipses[i]; if (e == null) continue;
                    Add(bE, e.InBlock, i);
                }
            if (archEllipses != null)
                for (int i = 1; i <= archEllipses.Count; i++)
                {
                    StructuralGraphicArchEllipse a = archEllipses[i]; if (a == null) continue;
                    Add(bAE, a.InBlock, i);
                }
            if (texts != null)
                for (int i = 1; i <= texts.Count; i++)
                {
                    StructuralGraphicText t = texts[i]; if (t == null) continue;
                    Add(bT, t.InBlock, i);
                }
            if (dimensions != null)
                for (int i = 1; i <= dimensions.Count; i++)
                {
                    StructuralGraphicDimension d = dimensions[i]; if (d == null) continue;
                    Add(bD, d.InBlock, i);
                }
            if (regions != null)
                for (int i = 1; i <= regions.Count; i++)
                {
                    StructuralGraphicRegion r = regions[i]; if (r == null) continue;
                    Add(bR, r.InBlock, i);
                }

            // After this point the instance holds only arrays, with no growable state left from
            // the scan.
            return new GraphicMembershipIndex(
                Freeze(pL), Freeze(pA), Freeze(bL), Freeze(bC), Freeze(bA), Freeze(bE), Freeze(bAE),
                Freeze(bT), Freeze(bD), Freeze(bR));
        }

        private static void Add(Dictionary<int, List<int>> map, int key, int index)
        {
            // An owner id below 1 means no owner of that kind, so nothing is recorded. Example: a
            // line with InPolyLine 0 and InBlock 4 appears only under block 4.
            if (key < 1) return;
            List<int> list;
            if (!map.TryGetValue(key, out list)) { list = new List<int>(4); map[key] = list; }
            list.Add(index);
        }

        private static Dictionary<int, int[]> Freeze(Dictionary<int, List<int>> src)
        {
            var dst = new Dictionary<int, int[]>(src.Count);
            // ToArray sizes each array exactly to its member count and keeps the scan's ascending
            // order.
            foreach (KeyValuePair<int, List<int>> kv in src) dst[kv.Key] = kv.Value.ToArray();
            return dst;
        }

        private static int[] Get(Dictionary<int, int[]> map, int key)
        {
            // Matches Add's rule that ids below 1 are never keys, so they get the empty array
            // without a lookup; a null map is likewise treated as having no members.
            if (key < 1 || map == null) return Empty;
            int[] v;
            return map.TryGetValue(key, out v) ? v : Empty;
        }
    }
}
