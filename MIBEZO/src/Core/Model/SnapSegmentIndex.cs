/*
 * Finds snap segments near a cursor in screen pixels using a uniform grid hash. Add stores each
 * segment in a list and registers its index in every grid cell its bounding box covers;
 * QueryNearby scans the block of cells around the cursor, skips indices already found and keeps
 * those whose distance test passes against the squared radius. Segment indices are positions in
 * the list, stable until Clear.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Rácsos térbeli index snap szegmensekhez (képernyő pixelben).
    /// </summary>
    public sealed class SnapSegmentIndex
    {
        private readonly double _cell;
        private readonly Dictionary<long, List<int>> _buckets = new Dictionary<long, List<int>>();
        private readonly List<SnapSegmentEntry> _segments = new List<SnapSegmentEntry>(256);

        public SnapSegmentIndex(double cellSizePixels)
        {
            // Cell sizes of 0.5 or less fall back to 4 pixels.
            _cell = cellSizePixels > 0.5 ? cellSizePixels : 4.0;
        }

        public int Count => _segments.Count;

        public SnapSegmentEntry this[int index] => _segments[index];

        public void Clear()
        {
            _buckets.Clear();
            _segments.Clear();
        }

        public void Add(double x1, double y1, double x2, double y2, int tag, int tag2 = 0)
        {
            int idx = _segments.Count;
            _segments.Add(new SnapSegmentEntry
            {
                X1 = x1,
                Y1 = y1,
                X2 = x2,
                Y2 = y2,
                Tag = tag,
                Tag2 = tag2,
            });

            // Uses the bounding box, so a long diagonal is entered in every cell of its box, even
            // cells the line never crosses.
            double minX = x1 < x2 ? x1 : x2;
            double maxX = x1 > x2 ? x1 : x2;
            double minY = y1 < y2 ? y1 : y2;
            double maxY = y1 > y2 ? y1 : y2;

            // Math.Floor keeps negative coordinates in the right cell; with cell 4, x = -1 maps to
            // cell -1, not 0.
            int ix0 = (int)Math.Floor(minX / _cell);
            int ix1 = (int)Math.Floor(maxX / _cell);
            int iy0 = (int)Math.Floor(minY / _cell);
            int iy1 = (int)Math.Floor(maxY / _cell);

            // With cell 4, the segment (1,1)-(9,3) covers cells x 0..2, y 0 and lands in three
            // buckets.
            for (int ix = ix0; ix <= ix1; ix++)
                for (int iy = iy0; iy <= iy1; iy++)
                {
                    long key = Pack(ix, iy);
                    List<int> list;
                    if (!_buckets.TryGetValue(key, out list))
                    {
                        list = new List<int>(4);
                        _buckets[key] = list;
                    }
                    list.Add(idx);
                }
        }

        /// <summary>
        /// Kurzor körüli sugáron belül eső szegmens indexek.
        /// </summary>
        public void QueryNearby(double cursorX, double cursorY, double radiusPixels, List<int> results)
        {
            if (results == null) return;
            results.Clear();

            // A radius of 0 or below falls back to 4 pixels.
            double radius = radiusPixels > 0 ? radiusPixels : 4.0;
            double radiusSq = radius * radius;
            // One extra ring of cells beyond the radius; radius 10 with cell 4 gives ceil(2.5) + 1
            // = 4, so a 9 by 9 block of cells is scanned.
            int search = (int)Math.Ceiling(radius / _cell) + 1;
            int cix = (int)Math.Floor(cursorX / _cell);
            int ciy = (int)Math.Floor(cursorY / _cell);

            for (int ix = cix - search; ix <= cix + search; ix++)
                for (int iy = ciy - search; iy <= ciy + search; iy++)
                {
                    long key = Pack(ix, iy);
                    List<int> list;
                    if (!_buckets.TryGetValue(key, out list)) continue;

                    for (int k = 0; k < list.Count; k++)
                    {
                        int idx = list[k];
                        // A segment can sit in several buckets, so duplicates are skipped; this is
                        // a linear search of results for each candidate.
                        if (results.Contains(idx)) continue;

                        SnapSegmentEntry s = _segments[idx];
                        double distSq = SnapMath.DistSqPointToSegment(cursorX, cursorY, s.X1, s.Y1, s.X2, s.Y2);
                        // Results keep cell scan order and are not sorted by distance.
                        if (distSq <= radiusSq)
                            results.Add(idx);
                    }
                }
        }

        /// <summary>
        /// ix fills the high 32 bits, and iy is cast to uint so a negative value does not
        /// sign-extend over them; since the low half of the shifted value is zero, the XOR acts as
        /// an OR.
        /// </summary>
        private static long Pack(int ix, int iy) => ((long)ix << 32) ^ unchecked((uint)iy);
    }
}
