using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// World-space uniform grid over the drawing geometry. Replaces <b>full linear scans</b> in
    /// picking with <b>near-constant-time</b> candidate fetch.
    ///
    /// Problem class: every click-to-select sweeps all entities (O(N)), paying for N while only a
    /// handful are near the cursor. An AABB cell grid makes a point query O(1 + local N) instead.
    ///
    /// <para>Invariants: the grid is a <b>pure superset prefilter</b>; cell size clamped;
    /// de-dup is per query, so scratch cannot leak across picks.</para>
    ///
    /// <para>Validity uses TWO stamps: <see cref="GraphicMembershipIndex.Version"/> = <b>content</b>
    /// (Insert/Delete/Clear) and <c>GeometryVersion</c> = coordinate writes. Cells store
    /// payload-array <b>indices</b>.</para>
    /// </summary>
    public sealed class GraphicSpatialIndex
    {
        // Bumped by coordinate writes. A grid built at an older geometry version is stale and must
        // rebuild.
        private static int GeometryVersion;

        /// <summary>Kind codes double as a collection discriminator in the cell map.</summary>
        public const int KindLine = 1, KindCircle = 2, KindArch = 3, KindEllipse = 4,
                         KindArchEllipse = 5, KindText = 6, KindDimension = 7, KindRegion = 8;
        /// <summary>
        /// _cells is indexed kind-1, so kinds must stay consecutive 1..KindCount; adding a kind
        /// means raising this count.
        /// </summary>
        private const int KindCount = 8;

        // Cell-size policy: cell ≈ bbox/48, clamped to [0.25, 80] world units.
        private const double MinCell = 0.25, MaxCell = 80.0;

        /// <summary>
        /// Only the Plan view has a grid; Elev picking gets no spatial prefilter here.
        /// </summary>
        private static GraphicSpatialIndex _plan;

        private readonly int _builtAt;     // GraphicMembershipIndex.Version at build (content)
        private readonly int _builtGeom;   // GeometryVersion                at build (coordinates)
        /// <summary>
        /// Origin is the extent's min corner. Coordinates left of or below it yield negative cell
        /// numbers, which Cell and Pack handle.
        /// </summary>
        private readonly double _ox, _oy;
        private readonly double _invCell;
        private readonly Dictionary<long, List<int>>[] _cells; // one map per KindX (1-based)

        private GraphicSpatialIndex(double ox, double oy, double cell)
        {
            _builtAt = GraphicMembershipIndex.Version;
            _builtGeom = GeometryVersion;
            _ox = ox;
            _oy = oy;
            // 1.0/cell: guards against a zero cell size.
            _invCell = 1.0 / System.Math.Max(cell, 1e-9);
            // Each kind gets its own cell map, so indices from different collections never mix in
            // one list.
            _cells = new Dictionary<long, List<int>>[KindCount];
            for (int k = 0; k < KindCount; k++)
                _cells[k] = new Dictionary<long, List<int>>();
        }

        /// <summary>Version equality is the sole validity criterion.</summary>
        public bool IsCurrent { get { return _builtAt == GraphicMembershipIndex.Version && _builtGeom == GeometryVersion; } }

        // ------------------------------------------------------------------ singleton accessor

        /// <summary>Lazily (re)build the Plan grid; cheap no-op when the stamp is current.</summary>
        public static GraphicSpatialIndex Plan()
        {
            // Rebuilds lazily when the cache is missing or either stamp moved. After
            // NoteGeometryChanged or Invalidate, the next call pays a full rebuild.
            if (_plan == null || !_plan.IsCurrent)
                _plan = BuildPlan();
            return _plan;
        }

        /// <summary>A coordinate write happened — the grid is positional, so geometry edits
        /// kill it here.</summary>
        public static void NoteGeometryChanged()
        {
            GeometryVersion++;
            // Setting _plan to null forces a rebuild even before the version comparison would
            // catch it.
            _plan = null;
        }

        /// <summary>Drop any cached grid (used by <see cref="GraphicMembershipIndex.NoteChanged"/> so an Insert/Delete
        /// invalidates the spatial index in the same call).</summary>
        public static void Invalidate() { _plan = null; }

        // ------------------------------------------------------------------ collection (superset)

        /// <summary>Collect every entity of <paramref name="kind"/> whose cells overlap the
        /// <b>query</b> AABB (point inflated by <paramref name="tol"/>); entries already in
        /// <paramref name="dest"/> are not added again.</summary>
        public void CollectPoint(double wx, double wy, double tol, int kind,
                                 List<int> dest)
        {
            // tol inflates the point into a square of side 2·tol. With tol 0 only the one
            // containing cell is searched.
            CollectAabb(wx - tol, wy - tol, wx + tol, wy + tol, kind, dest);
        }

        /// <summary>Rectangle variant for boxed selection.</summary>
        public void CollectAabb(double x0, double y0, double x1, double y1, int kind,
                                List<int> dest)
        {
            // An out-of-range kind or null dest is a silent no-op, and dest is left unchanged.
            if (dest == null || kind < 1 || kind > KindCount) return;
            Dictionary<long, List<int>> map = _cells[kind - 1];
            if (map.Count == 0) return;

            // Results are candidates whose cell AABB overlaps the query. Callers must still
            // hit-test exact geometry.
            int cx0 = Cell(x0, _ox), cx1 = Cell(x1, _ox),
                cy0 = Cell(y0, _oy), cy1 = Cell(y1, _oy);
            // Swapping lets callers pass the corners in either order, for example a drag box from
            // bottom-right to top-left.
            if (cx0 > cx1) { int t = cx0; cx0 = cx1; cx1 = t; }
            if (cy0 > cy1) { int t = cy0; cy0 = cy1; cy1 = t; }

            // De-dup via a per-query set seeded with what dest already holds.
            var seen = new HashSet<int>();
            // Seeding from dest lets several calls append into one list without duplicates. It
            // costs O(dest.Count) per call.
            for (int i = 0; i < dest.Count; i++) seen.Add(dest[i]);

            // Cost grows with the query's cell count. A box spanning the whole extent at 48 cells
            // across visits about 48×48 = 2304 cells.
            for (int cx = cx0; cx <= cx1; cx++)
                for (int cy = cy0; cy <= cy1; cy++)
                {
                    List<int> list;
                    if (!map.TryGetValue(Pack(cx, cy), out list)) continue;
                    int n = list.Count; // grids are rebuilt, never mutated mid-query
                    for (int i = 0; i < n; i++)
                {
                    int idx = list[i];
                    // An entity spanning several cells appears in each of them; the set keeps it
                    // to one entry in dest.
                    if (!seen.Add(idx)) continue; // false ⇒ already present ⇒ skip (dedup)
                    dest.Add(idx);
                }
                }
        }

        // ------------------------------------------------------------------ build

        private static GraphicSpatialIndex BuildPlan()
        {
            StructuralModel mdl = StructuralModelStore.Instance.Model;

            // ---- 1) bounding box over the geometry (real coords).
            double minX = 0, minY = 0, maxX = 1, maxY = 1;
            // any stays false when no lines, circles, arcs or ellipses exist. The origin then
            // stays at (0,0) with span 10.
            bool any = false;
            // Only these four kinds drive the extent. Texts, dimensions, regions and arch-ellipses
            // outside it still index, but into cells beyond the 48-wide range.
            GrowExtent(mdl.GraphicLines, ref any, ref minX, ref minY, ref maxX, ref maxY);
            GrowExtentCircles(mdl.GraphicCircles, ref any, ref minX, ref minY, ref maxX, ref maxY);
            GrowExtentArcs(mdl.GraphicArches, ref any, ref minX, ref minY, ref maxX, ref maxY);
            GrowExtentEllipses(mdl.GraphicEllipses, ref any, ref minX, ref minY, ref maxX, ref maxY);
            // (Text/Dimension/Region are indexed but don't drive the cell extent.)

            double span = System.Math.Max(maxX - minX, maxY - minY);
            // Degenerate extent, for example a single point: span 10 gives cell 10/48 ≈ 0.208,
            // which the clamp raises to 0.25.
            if (!any || span < 1e-9) span = 10.0; // fallback for empty or degenerate extents
            const int TARGET = 48;
            // Example: a 2400-unit drawing gives 2400/48 = 50 per cell. A 9600-unit drawing gives
            // 200, clamped to 80, so about 120 cells across.
            double cell = span / TARGET;
            if (cell < MinCell) cell = MinCell;
            if (cell > MaxCell) cell = MaxCell;

            var idx = new GraphicSpatialIndex(minX, minY, cell);

            // ---- 2) Lines
            if (mdl.GraphicLines != null)
                for (int i = 1; i <= mdl.GraphicLines.Count; i++)
                {
                    StructuralGraphicLine ln = mdl.GraphicLines[i]; if (ln == null) continue;
                    idx.AddAabb(KindLine, i, ln.X1Real, ln.Y1Real, ln.X2Real, ln.Y2Real);
                }

            // ---- 3) Circles (diameter 0 still gets a point AABB)
            if (mdl.GraphicCircles != null)
                for (int i = 1; i <= mdl.GraphicCircles.Count; i++)
                {
                    StructuralGraphicCircle c = mdl.GraphicCircles[i]; if (c == null) continue;
                    // Abs tolerates a negative diameter. A zero diameter gives a point box that
                    // still lands in one cell.
                    double h = System.Math.Abs(c.Diameter) * 0.5;
                    idx.AddAabb(KindCircle, i, c.XReal-h, c.YReal-h, c.XReal+h, c.YReal+h);
                }

            // ---- 4) Arches
            if (mdl.GraphicArches != null)
                for (int i = 1; i <= mdl.GraphicArches.Count; i++)
                {
                    StructuralGraphicArch a = mdl.GraphicArches[i]; if (a == null) continue;
                    double h = System.Math.Abs(a.Diameter) * 0.5;
                    idx.AddAabb(KindArch, i, a.XReal-h, a.YReal-h, a.XReal+h, a.YReal+h);
                }

            // ---- 5) Ellipses
            if (mdl.GraphicEllipses != null)
                for (int i = 1; i <= mdl.GraphicEllipses.Count; i++)
                {
                    StructuralGraphicEllipse e = mdl.GraphicEllipses[i]; if (e == null) continue;
                    // Uses the larger axis for both half-widths, so the square box covers the
                    // ellipse at any rotation.
                    double h = System.Math.Max(System.Math.Abs(e.Diameter1), System.Math.Abs(e.Diameter2)) * 0.5;
                    idx.AddAabb(KindEllipse, i, e.XReal-h, e.YReal-h, e.XReal+h, e.YReal+h);
                }

            // ---- 6) ArchEllipses
            if (mdl.GraphicArchEllipses != null)
                for (int i = 1; i <= mdl.GraphicArchEllipses.Count; i++)
                {
                    StructuralGraphicArchEllipse a = mdl.GraphicArchEllipses[i]; if (a == null) continue;
                    double h = System.Math.Max(System.Math.Abs(a.Diameter1), System.Math.Abs(a.Diameter2)) * 0.5;
                    idx.AddAabb(KindArchEllipse, i, a.XReal-h, a.YReal-h, a.XReal+h, a.YReal+h);
                }

            // ---- 7) Texts
            if (mdl.GraphicTexts != null)
                for (int i = 1; i <= mdl.GraphicTexts.Count; i++)
                {
                    StructuralGraphicText t = mdl.GraphicTexts[i]; if (t == null) continue;
                    // Half-size floors at 0.15, so a zero-size text still covers a small area. The
                    // box is square around the insertion point.
                    double h = System.Math.Max(0.15, System.Math.Abs(t.Size));
                    idx.AddAabb(KindText, i, t.XReal-h, t.YReal-h, t.XReal+h, t.YReal+h);
                }

            // ---- 8) Dimensions (union over segments 1..LineNumber)
            if (mdl.GraphicDimensions != null)
                for (int i = 1; i <= mdl.GraphicDimensions.Count; i++)
                {
                    // Dimension arrays are 1-based. Element 1 seeds the box, and k < Length keeps
                    // the loop inside the arrays when LineNumber exceeds their size.
                    StructuralGraphicDimension d = mdl.GraphicDimensions[i]; if (d == null || d.LineNumber < 1) continue;
                    double x0 = d.X1Real[1], y0 = d.Y1Real[1], x1 = d.X2Real[1], y1 = d.Y2Real[1];
                    for (int k = 1; k <= d.LineNumber && k < d.X1Real.Length; k++)
                    {
                        x0 = System.Math.Min(x0, System.Math.Min(d.X1Real[k], d.X2Real[k]));
                        x1 = System.Math.Max(x1, System.Math.Max(d.X1Real[k], d.X2Real[k]));
                        y0 = System.Math.Min(y0, System.Math.Min(d.Y1Real[k], d.Y2Real[k]));
                        y1 = System.Math.Max(y1, System.Math.Max(d.Y1Real[k], d.Y2Real[k]));
                    }
                    idx.AddAabb(KindDimension, i, x0, y0, x1, y1);
                }

            // ---- 9) Regions
            if (mdl.GraphicRegions != null)
                for (int i = 1; i <= mdl.GraphicRegions.Count; i++)
                {
                    StructuralGraphicRegion r = mdl.GraphicRegions[i]; if (r == null || r.PointNumbers < 1) continue;
                    double x0 = r.XReal[1], y0 = r.YReal[1], x1 = x0, y1 = y0;
                    // Caps at Length-1 because the arrays are 1-based, so a PointNumbers larger
                    // than the stored points cannot overrun.
                    int n = System.Math.Min(r.PointNumbers, r.XReal.Length - 1);
                    for (int k = 1; k <= n; k++)
                    {
                        x0 = System.Math.Min(x0, r.XReal[k]);
                        x1 = System.Math.Max(x1, r.XReal[k]);
                        y0 = System.Math.Min(y0, r.YReal[k]);
                        y1 = System.Math.Max(y1, r.YReal[k]);
                    }
                    idx.AddAabb(KindRegion, i, x0, y0, x1, y1);
                }

            return idx;
        }

        // ------------------------------------------------------------------ private helpers

        /// <summary>Register id's AABB into every cell it touches for a collection.</summary>
        private void AddAabb(int kind, int id, double x0, double y0, double x1, double y1)
        {
            // Cell boxes are inclusive at both ends, so an edge lying exactly on a grid line is
            // filed in both neighbouring cells.
            int cx0 = Cell(x0, _ox), cx1 = Cell(x1, _ox),
                cy0 = Cell(y0, _oy), cy1 = Cell(y1, _oy);
            if (cx0 > cx1) { int t = cx0; cx0 = cx1; cx1 = t; }
            if (cy0 > cy1) { int t = cy0; cy0 = cy1; cy1 = t; }
            Dictionary<long, List<int>> map = _cells[kind - 1];
            for (int cx = cx0; cx <= cx1; cx++)
                for (int cy = cy0; cy <= cy1; cy++)
                {
                    long key = Pack(cx, cy);
                    List<int> list;
                    if (!map.TryGetValue(key, out list))
                    {
                        list = new List<int>(4); // small initial cap — almost all cells hold few entities
                        map[key] = list;
                    }
                    list.Add(id);
                }
        }

        /// <summary>Cell containing a world coordinate. (wx−ox)·invCell — origin-shifted so the cell
        /// coords stay small.</summary>
        private int Cell(double v, double origin)
        {
            // Floor, not truncation, so negative offsets map correctly: -0.1 with cell 1 is cell
            // -1, not 0. Extreme coordinates can overflow the int cast.
            return (int)System.Math.Floor((v - origin) * _invCell);
        }

        /// <summary>Pack a (cx,cy) cell pair into one long key (cx&lt;&lt;32 ^ uint(cy)).</summary>
        private static long Pack(int cx, int cy)
        {
            // Casting cy to uint keeps its sign bits out of the high half. For example (0,-1)
            // packs to 0x00000000FFFFFFFF, distinct from (-1,0).
            return ((long)cx << 32) ^ (uint)cy;
        }

        // ---- bbox growers (real coords only) ----

        private static void GrowExtent(IndexedEntityCollection<StructuralGraphicLine> col,
                                       ref bool any, ref double minX, ref double minY, ref double maxX, ref double maxY)
        {
            if (col == null) return;
            for (int i = 1; i <= col.Count; i++)
            {
                StructuralGraphicLine ln = col[i]; if (ln == null) continue;
                Include(ln.X1Real, ln.Y1Real, ref any, ref minX, ref minY, ref maxX, ref maxY);
                Include(ln.X2Real, ln.Y2Real, ref any, ref minX, ref minY, ref maxX, ref maxY);
            }
        }

        private static void GrowExtentCircles(IndexedEntityCollection<StructuralGraphicCircle> col,
                                              ref bool any, ref double minX, ref double minY, ref double maxX, ref double maxY)
        {
            if (col == null) return;
            for (int i = 1; i <= col.Count; i++)
            {
                StructuralGraphicCircle c = col[i]; if (c == null) continue;
                double h = System.Math.Abs(c.Diameter) * 0.5;
                Include(c.XReal - h, c.YReal - h, ref any, ref minX, ref minY, ref maxX, ref maxY);
                Include(c.XReal + h, c.YReal + h, ref any, ref minX, ref minY, ref maxX, ref maxY);
            }
        }

        private static void GrowExtentArcs(IndexedEntityCollection<StructuralGraphicArch> col,
                                           ref bool any, ref double minX, ref double minY, ref double maxX, ref double maxY)
        {
            if (col == null) return;
            for (int i = 1; i <= col.Count; i++)
            {
                StructuralGraphicArch a = col[i]; if (a == null) continue;
                double h = System.Math.Abs(a.Diameter) * 0.5;
                Include(a.XReal - h, a.YReal - h, ref any, ref minX, ref minY, ref maxX, ref maxY);
                Include(a.XReal + h, a.YReal + h, ref any, ref minX, ref minY, ref maxX, ref maxY);
            }
        }

        private static void GrowExtentEllipses(IndexedEntityCollection<StructuralGraphicEllipse> col,
                                               ref bool any, ref double minX, ref double minY, ref double maxX, ref double maxY)
        {
            if (col == null) return;
            for (int i = 1; i <= col.Count; i++)
            {
                StructuralGraphicEllipse e = col[i]; if (e == null) continue;
                double h = System.Math.Max(System.Math.Abs(e.Diameter1), System.Math.Abs(e.Diameter2)) * 0.5;
                Include(e.XReal-h, e.YReal-h, ref any, ref minX, ref minY, ref maxX, ref maxY);
                Include(e.XReal+h, e.YReal+h, ref any, ref minX, ref minY, ref maxX, ref maxY);
            }
        }

        private static void Include(double x, double y, ref bool any,
                                    ref double minX, ref double minY, ref double maxX, ref double maxY)
        {
            // The first included point replaces the (0,0)-(1,1) defaults entirely, so those never
            // widen a real extent.
            if (!any) { minX = maxX = x; minY = maxY = y; any = true; }
            else
            {
                if (x < minX) minX = x; if (x > maxX) maxX = x;
                if (y < minY) minY = y; if (y > maxY) maxY = y;
            }
        }

        /// <summary>Shared empty array for callers probing missing kinds (no alloc).</summary>
        public static int[] EmptyArray { get { return Empty; } }
        private static readonly int[] Empty = new int[0];
    }
}
