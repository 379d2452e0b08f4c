/*
 * Screen-space snapping helpers. SnapMath supplies clamped capture radii and squared-distance
 * tests. SnapClosestCollector records every candidate offered within the capture radius and keeps
 * a running best, ranked first by kind priority and then by distance. SnapPointGrid buckets screen
 * points by cell so that a query checks only the cells around the cursor. SnapHit is the candidate
 * record that both the collector and the resolve result use.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Core.Model
{
    public sealed class SnapHit
    {
        public SnapKind Kind;
        public string LegacyType;
        public double ScreenX;
        public double ScreenY;
        public double WorldX;
        public double WorldY;
        public double WorldZ;
        public int EntityIndex;
        /// <summary>
        /// Squared screen distance from the cursor, used for ranking.
        /// </summary>
        public double DistSq;
    }

    /// <summary>Snap yakalama ve grid hash için saf matematik (WinForms bağımsız).</summary>
    public static class SnapMath
    {
        public static int CapturePixels
        {
            get
            {
                int v = Snap.CapturePixels;
                // A non-positive setting falls back to 4, and the value is then clamped to 2–32: 0
                // gives 4, 1 gives 2 and 50 gives 32.
                if (v <= 0) v = 4;
                if (v < 2) return 2;
                if (v > 32) return 32;
                return v;
            }
        }

        public static double GridIntersectionCapturePixels
        {
            get
            {
                // Grid intersections get a wider radius, twice the capture radius but at least 12
                // and at most 32: capture 4 gives 12, 10 gives 20 and 20 gives 32.
                double g = Math.Max(12, CapturePixels * 2.0);
                if (g > 32) g = 32;
                return g;
            }
        }

        public static bool Within(double cursorX, double cursorY, double screenX, double screenY, double capturePixels)
        {
            double dx = cursorX - screenX;
            double dy = cursorY - screenY;
            double r = capturePixels;
            // Inclusive: a point exactly capturePixels away counts as within.
            return dx * dx + dy * dy <= r * r;
        }

        public static double DistSq(double cursorX, double cursorY, double screenX, double screenY)
        {
            double dx = cursorX - screenX;
            double dy = cursorY - screenY;
            return dx * dx + dy * dy;
        }

        public static double DistSqPointToSegment(double px, double py, double x1, double y1, double x2, double y2)
        {
            double vx = x2 - x1, vy = y2 - y1;
            double len2 = vx * vx + vy * vy;
            // A near-degenerate segment is measured as its first endpoint.
            if (len2 < 1e-12) return DistSq(px, py, x1, y1);
            // Projects the point onto the segment and clamps t to [0, 1] so the nearest point
            // stays between the ends. Point (5,3) against (0,0)-(4,0) gives t = 20/16 = 1.25,
            // clamped to 1, nearest point (4,0) and a result of 1 + 9 = 10.
            double t = ((px - x1) * vx + (py - y1) * vy) / len2;
            if (t < 0) t = 0;
            else if (t > 1) t = 1;
            return DistSq(px, py, x1 + t * vx, y1 + t * vy);
        }

        public static bool SegmentNear(double cursorX, double cursorY, double x1, double y1, double x2, double y2, double radiusPixels)
        {
            // A non-positive radius falls back to 4 pixels.
            double r = radiusPixels > 0 ? radiusPixels : 4;
            return DistSqPointToSegment(cursorX, cursorY, x1, y1, x2, y2) <= r * r;
        }
    }

    /// <summary>
    /// Yakalama yarıçapı içindeki adayları toplar; önce tür önceliği, eşit öncelikte
    /// en yakın ekran koordinatı kazanır.
    /// </summary>
    public sealed class SnapClosestCollector
    {
        private readonly double _cursorX;
        private readonly double _cursorY;
        private readonly double _tolSq;
        private SnapHit _best;
        /// <summary>
        /// Every candidate within tolerance is kept here, not only the best, for GetRankedHits.
        /// </summary>
        private readonly List<SnapHit> _hits = new List<SnapHit>(32);

        public SnapClosestCollector(double cursorX, double cursorY, double capturePixels)
        {
            _cursorX = cursorX;
            _cursorY = cursorY;
            double tol = capturePixels > 0 ? capturePixels : 4;
            _tolSq = tol * tol;
        }

        public bool HasHit => _best != null;
        public SnapHit Best => _best;
        public int HitCount => _hits.Count;

        public bool Offer(double screenX, double screenY, SnapKind kind, string legacyType,
            double worldX, double worldY, double worldZ, int entityIndex = 0)
            => Offer(screenX, screenY, kind, legacyType, worldX, worldY, worldZ, entityIndex, -1);

        public bool Offer(double screenX, double screenY, SnapKind kind, string legacyType,
            double worldX, double worldY, double worldZ, int entityIndex, double captureOverride)
        {
            double tolSq = _tolSq;
            // A positive captureOverride replaces the collector's radius for this one offer; the
            // short overload passes -1 to keep the radius.
            if (captureOverride > 0)
            {
                double t = captureOverride;
                tolSq = t * t;
            }

            double distSq = SnapMath.DistSq(_cursorX, _cursorY, screenX, screenY);
            if (distSq > tolSq) return false;

            var hit = new SnapHit
            {
                Kind = kind,
                LegacyType = legacyType ?? string.Empty,
                ScreenX = screenX,
                ScreenY = screenY,
                WorldX = worldX,
                WorldY = worldY,
                WorldZ = worldZ,
                EntityIndex = entityIndex,
                DistSq = distSq
            };
            // The hit is recorded before the priority check, so losing candidates still appear in
            // the ranked list.
            _hits.Add(hit);

            int newPrio = KindPriority(kind);
            if (_best != null)
            {
                int curPrio = KindPriority(_best.Kind);
                // Lower priority numbers win. At equal priority only a strictly closer hit
                // replaces the best, so the first of tied hits stays. The method returns true only
                // when the offer became the new best.
                if (newPrio > curPrio) return false;
                if (newPrio == curPrio && distSq >= _best.DistSq) return false;
            }

            _best = hit;
            return true;
        }

        public List<SnapHit> GetRankedHits()
        {
            if (_hits.Count == 0)
                return new List<SnapHit>();

            // Sorts the stored list in place by priority and then distance; List.Sort is not
            // stable, so equal keys may come out in any order.
            _hits.Sort(delegate (SnapHit a, SnapHit b)
            {
                int pa = KindPriority(a.Kind);
                int pb = KindPriority(b.Kind);
                if (pa != pb) return pa.CompareTo(pb);
                return a.DistSq.CompareTo(b.DistSq);
            });

            var ranked = new List<SnapHit>(_hits.Count);
            for (int i = 0; i < _hits.Count; i++)
            {
                SnapHit h = _hits[i];
                bool dup = false;
                for (int j = 0; j < ranked.Count; j++)
                {
                    SnapHit k = ranked[j];
                    // A hit within 0.005 world units on each of X, Y and Z of one already kept is
                    // dropped, so only the better-ranked of coincident candidates survives.
                    if (Math.Abs(k.WorldX - h.WorldX) < 0.005
                        && Math.Abs(k.WorldY - h.WorldY) < 0.005
                        && Math.Abs(k.WorldZ - h.WorldZ) < 0.005)
                    {
                        dup = true;
                        break;
                    }
                }
                if (!dup) ranked.Add(h);
            }
            return ranked;
        }

        /// <summary>
        /// Smaller values rank first. Grid at -1 beats every kind, Center ties with EndPoint and
        /// Perpendicular with Intersection, and any unlisted kind gets 5, between the group at 4
        /// and Ortho at 6.
        /// </summary>
        public static int KindPriority(SnapKind kind)
        {
            switch (kind)
            {
                case SnapKind.Grid: return -1;
                case SnapKind.Joint: return 0;
                case SnapKind.EndPoint: return 1;
                case SnapKind.Midpoint: return 2;
                case SnapKind.Intersection: return 3;
                case SnapKind.Center: return 1;
                case SnapKind.Perpendicular: return 3;
                case SnapKind.Extension:
                case SnapKind.Tracking:
                case SnapKind.Alignment: return 4;
                case SnapKind.Ortho: return 6;
                case SnapKind.WorkPlane: return 7;
                default: return 5;
            }
        }

        /// <summary>
        /// Resets the best and the hit list so the instance can be reused; the cursor and tolerance
        /// stay.
        /// </summary>
        public void Clear()
        {
            _best = null;
            _hits.Clear();
        }
    }

    /// <summary>Düğüm ekranları için hızlı en yakın sorgu (yaklaşık, tam liste önceliği kullanılmaz).</summary>
    public sealed class SnapPointGrid
    {
        private readonly double _cell;
        private readonly Dictionary<long, List<SnapGridEntry>> _buckets = new Dictionary<long, List<SnapGridEntry>>();

        public SnapPointGrid(double cellSizePixels)
        {
            // A cell size of 0.5 pixels or less falls back to 4.
            _cell = cellSizePixels > 0.5 ? cellSizePixels : 4.0;
        }

        public void Clear()
        {
            _buckets.Clear();
        }

        public void Add(double screenX, double screenY, int tag, double worldX, double worldY, double worldZ)
        {
            // Entries are bucketed by the cell holding their screen point; several may share a
            // cell, and nothing is deduplicated.
            long key = Key(screenX, screenY);
            List<SnapGridEntry> list;
            if (!_buckets.TryGetValue(key, out list))
            {
                list = new List<SnapGridEntry>(4);
                _buckets[key] = list;
            }
            list.Add(new SnapGridEntry
            {
                ScreenX = screenX,
                ScreenY = screenY,
                Tag = tag,
                WorldX = worldX,
                WorldY = worldY,
                WorldZ = worldZ
            });
        }

        /// <summary>Yarıçap içindeki her girdi için geri çağırır.</summary>
        public void QueryNearby(double cursorX, double cursorY, double radiusPixels, Action<SnapGridEntry> visit)
        {
            if (visit == null) return;
            // Scans a square of cells around the cursor's cell, one ring wider than the radius
            // alone needs. Radius 10 with cell 8 gives rings = 2 + 1 = 3, a 7 × 7 block of 49
            // cells. Entries are then filtered by exact distance, inclusively, and visited in
            // bucket order rather than by distance.
            int rings = (int)Math.Ceiling(radiusPixels / _cell) + 1;
            int cx = (int)Math.Floor(cursorX / _cell);
            int cy = (int)Math.Floor(cursorY / _cell);
            double rSq = radiusPixels * radiusPixels;
            for (int ix = cx - rings; ix <= cx + rings; ix++)
            {
                for (int iy = cy - rings; iy <= cy + rings; iy++)
                {
                    List<SnapGridEntry> cell;
                    if (!_buckets.TryGetValue(Pack(ix, iy), out cell)) continue;
                    for (int i = 0; i < cell.Count; i++)
                    {
                        SnapGridEntry e = cell[i];
                        double dx = cursorX - e.ScreenX;
                        double dy = cursorY - e.ScreenY;
                        if (dx * dx + dy * dy <= rSq)
                            visit(e);
                    }
                }
            }
        }

        private long Key(double x, double y)
        {
            // Floor keeps negative coordinates in negative cells, so x = -0.1 lands in cell -1
            // rather than 0.
            return Pack((int)Math.Floor(x / _cell), (int)Math.Floor(y / _cell));
        }

        private static long Pack(int ix, int iy)
        {
            // Puts ix in the high 32 bits and iy in the low 32; the uint cast stops a negative iy
            // from sign-extending into the high half. Example: ix 0, iy -1 gives
            // 0x00000000FFFFFFFF, distinct from ix -1, iy -1, which gives all ones.
            return ((long)ix << 32) ^ (uint)iy;
        }
    }

    /// <summary>Snap çözümleme talebi; Windows Forms kontrolü bilmez.</summary>
    public sealed class SnapResolveRequest
    {
        public double CursorScreenX;
        public double CursorScreenY;
        public double CapturePixels;
        public double StoryElevation;
        public bool PreferJointsOnly;
    }

    /// <summary>Snap çözümleme sonucu.</summary>
    public sealed class SnapResolveResult
    {
        public bool Hit;
        public SnapHit Best;
    }
}
