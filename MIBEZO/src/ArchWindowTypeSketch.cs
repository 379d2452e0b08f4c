/*
 * Holds the rules for three window outline families (rectangular, circular and arched) plus a grid
 * of muntin bars, and turns a window type into wall-cut loops and drawn previews. Normalize clamps
 * a type's sizes and calls EnsureSegs, which keeps the muntin segment list and the MuntinV/MuntinH
 * bar lists in step. The Add, Move, Delete, Split and Seed methods edit segments, then rebuild the
 * bar lists from them, so segments are the editable source. SampleCutLoop and
 * SampleCutLoopForSlice produce S–Z polygons for cutting a wall, clipping to a height band when
 * only part of the opening is wanted. DrawPreview and DrawInElevQuad draw a normalized clone and
 * share BuildShapePath and DrawMuntins through a coordinate-mapping delegate, so the caller's type
 * is not changed by drawing. Muntin positions are stored as fractions of the opening width or
 * height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Parametric window families (Rectangular / Circular / Arch) + optional muntin grid (raster preview).
    /// </summary>
    public static class ArchWindowTypeSketch
    {
        /// <summary>
        /// Shape codes stored in StructuralArchWindowType.Shape. Normalize resets any value outside
        /// 0..2 to ShapeRectangular, and ShapeComposite is the arched family handled by the arch
        /// branches below.
        /// </summary>
        public const int ShapeRectangular = 0;
        public const int ShapeCircular = 1;
        public const int ShapeComposite = 2;

        /// <summary>Circular shape: cut opening loop (elevation) uses this many segments.</summary>
        public const int CircularCutSegments = 32;

        /// <summary>Composite shape: arch polyline segments (18) used for cut loop and preview paths.</summary>
        public const int ArchCutSegments = 18;

        /// <summary>
        /// Returns a new instance filled by CopyTo, so the bar lists and segments are new lists
        /// rather than shared with t. A null t yields an instance left as the type's constructor
        /// made it.
        /// </summary>
        public static StructuralArchWindowType Clone(StructuralArchWindowType t)
        {
            StructuralArchWindowType c = new StructuralArchWindowType();
            CopyTo(t, c);
            return c;
        }

        public static void CopyTo(StructuralArchWindowType src, StructuralArchWindowType dst)
        {
            // If either side is null, the copy silently does nothing.
            if (src == null || dst == null) return;
            dst.Index = src.Index;
            // A null name is stored as an empty string.
            dst.Name = src.Name ?? "";
            dst.Width = src.Width;
            dst.Height = src.Height;
            dst.Thickness = src.Thickness;
            dst.Depth = src.Depth;
            dst.SillHeight = src.SillHeight;
            dst.Shape = src.Shape;
            dst.Diameter = src.Diameter;
            dst.ArchRise = src.ArchRise;
            dst.ArchRadius = src.ArchRadius;
            dst.MuntinCols = src.MuntinCols;
            dst.MuntinRows = src.MuntinRows;
            dst.DivideArch = src.DivideArch;
            dst.MuntinThickness = src.MuntinThickness;
            // Bar lists are copied into new lists, and segments are cloned one by one with null
            // entries dropped, so dst gets its own lists rather than sharing src's.
            dst.MuntinV = CopyBarList(src.MuntinV);
            dst.MuntinH = CopyBarList(src.MuntinH);
            dst.MuntinSegs = CopySegList(src.MuntinSegs);
        }

        public static StructuralArchWindowType CreateDefault(int index)
        {
            // The defaults describe a 1.2 m square rectangular opening with a 0.9 m sill and a
            // single pane (one column, one row).
            StructuralArchWindowType t = new StructuralArchWindowType
            {
                Index = index,
                Name = "Window " + index,
                Width = 1.2,
                Height = 1.2,
                Thickness = 0.05,
                Depth = 0,
                SillHeight = 0.9,
                Shape = ShapeRectangular,
                Diameter = 1.2,
                ArchRise = 0.3,
                ArchRadius = 0,
                MuntinCols = 1,
                MuntinRows = 1,
                DivideArch = 0,
                MuntinThickness = 0.04
            };
            // Normalize runs EnsureSegs. With 1 column and 1 row, EqualBarUs gives no interior
            // positions, so the default has no bars when MuntinSegs starts out null.
            Normalize(t);
            return t;
        }

        public static void Normalize(StructuralArchWindowType t)
        {
            if (t == null) return;
            // Clamps the editable fields into their working ranges. The order matters because
            // EnsureSegs reads Width, Height, Shape, ArchRise and DivideArch through MuntinTopU.
            if (t.Shape < ShapeRectangular || t.Shape > ShapeComposite) t.Shape = ShapeRectangular;
            if (t.Width < 0.05) t.Width = 0.05;
            if (t.Height < 0.05) t.Height = 0.05;
            if (t.Thickness <= 0) t.Thickness = 0.05;
            if (t.SillHeight < 0) t.SillHeight = 0;
            if (t.MuntinCols < 1) t.MuntinCols = 1;
            if (t.MuntinRows < 1) t.MuntinRows = 1;
            if (t.MuntinCols > 12) t.MuntinCols = 12;
            if (t.MuntinRows > 12) t.MuntinRows = 12;
            if (t.DivideArch != 0) t.DivideArch = 1;
            // A thickness below 5 mm is treated as unset and reset to the 0.04 default, not raised
            // to the minimum; anything above 0.20 is capped.
            if (t.MuntinThickness < 0.005) t.MuntinThickness = 0.04;
            if (t.MuntinThickness > 0.20) t.MuntinThickness = 0.20;

            // Builds or cleans the muntin segments before the shape-specific resizing below, so
            // segment limits use the arch rise as it stands at this point.
            EnsureSegs(t);

            if (t.Shape == ShapeCircular)
            {
                // True circle: one diameter, width = height (never a stretched ellipse footprint)
                double d = t.Diameter > 0.05 ? t.Diameter : Math.Max(t.Width, t.Height);
                if (d < 0.05) d = 0.05;
                t.Diameter = d;
                t.Width = d;
                t.Height = d;
            }
            else if (t.Shape == ShapeComposite)
            {
                // A rise under 2 cm is replaced by a quarter of the height (height 1.2 gives rise
                // 0.3). A rise taller than the opening is capped at the full height.
                if (t.ArchRise < 0.02) t.ArchRise = Math.Max(0.02, t.Height * 0.25);
                if (t.ArchRise > t.Height) t.ArchRise = t.Height;
                // Keeps a stored radius above 0.05; otherwise derives the radius from width and
                // rise.
                t.ArchRadius = DerivedArchRadius(t.Width, t.ArchRise, t.ArchRadius);
            }
        }

        /// <summary>Outline size for cut loop / preview (circular uses Diameter for both axes).</summary>
        public static void GetCutSize(StructuralArchWindowType t, out double width, out double height)
        {
            // Falls back to 1.2 × 1.2 when t is null or a dimension is 0.05 or less, so callers
            // always get a positive size.
            width = 1.2;
            height = 1.2;
            if (t == null) return;
            if (t.Shape == ShapeCircular)
            {
                // Circular types report one size on both axes. It is taken from Diameter or, when
                // that is too small, from the larger of width and height.
                double d = t.Diameter > 0.05 ? t.Diameter : Math.Max(t.Width, t.Height);
                width = d > 0.05 ? d : 1.2;
                height = width;
            }
            else
            {
                width = t.Width > 0.05 ? t.Width : 1.2;
                height = t.Height > 0.05 ? t.Height : 1.2;
            }
        }

        /// <summary>
        /// Circular-segment arch radius for opening width + rise: R = (rise² + (width/2)²) / (2×rise).
        /// Chord ends on the spring line; apex is the top. Stored ArchRadius is used only when valid.
        /// </summary>
        public static double DerivedArchRadius(double width, double rise, double stored)
        {
            // Worked example: width 1.2 and rise 0.3 give halfW 0.6 and r = (0.09 + 0.36) / 0.6 =
            // 0.75, which puts the centre 0.45 below the spring line.
            double halfW = width * 0.5;
            double r;
            // A stored radius above 0.05 wins over the derived value, whatever the width and rise.
            if (stored > 0.05) r = stored;
            else
            {
                // Returns 0 for a too-narrow opening or a rise under 1 cm. TryCircularArchRadius
                // rejects 0 for any practical width, so callers then draw the sine-curve arch.
                if (width < 0.05 || rise < 0.01) return 0;
                r = (rise * rise + halfW * halfW) / (2 * rise);
            }
            // Circular arch needs R ≥ half-width — never collapse to a thin rib.
            if (r + 1e-8 >= halfW && r < halfW) r = halfW;
            return r;
        }

        /// <summary>
        /// Decides whether an arc through both spring corners can be used. It returns false for
        /// zero width or for a radius more than 1e-8 short of the half-width, and callers then draw
        /// a sine-shaped arch. A radius just under half-width comes back as exactly half-width.
        /// </summary>
        private static bool TryCircularArchRadius(double width, double radius, out double usable)
        {
            usable = radius;
            if (width < 1e-9) return false;
            double halfW = width * 0.5;
            if (radius + 1e-8 < halfW) return false;
            if (radius < halfW) usable = halfW;
            return true;
        }

        // ------------------------------------------------------------------
        // Wall-cut opening loop (world plane: S = U along wall, Z = world up)
        // ------------------------------------------------------------------

        /// <summary>Axis-aligned rect, ellipse (segment loop), or arch outline on a wall plane.</summary>
        public static void SampleCutLoop(int shape, double s0, double s1, double z0, double z1,
            double archRise, double archRadius, IList<CutLoopPoint> dest)
        {
            // Swapping reversed bounds lets callers pass each range in either order.
            if (dest == null) return;
            if (s1 < s0) { double t = s0; s0 = s1; s1 = t; }
            if (z1 < z0) { double t = z0; z0 = z1; z1 = t; }
            double w = s1 - s0;
            double h = z1 - z0;
            // Openings under 2 cm on either axis are cut as plain rectangles.
            if (w < 0.02 || h < 0.02)
            {
                AddRectCut(dest, s0, s1, z0, z1);
                return;
            }

            // Uses separate radii on S and Z, so a non-square range gives an ellipse. Points start
            // at the right-hand middle (angle 0) and run counterclockwise in S–Z, 32 in all, with
            // no repeated closing point.
            if (shape == ShapeCircular)
            {
                double cs = (s0 + s1) * 0.5;
                double cz = (z0 + z1) * 0.5;
                double rs = w * 0.5;
                double rz = h * 0.5;
                for (int i = 0; i < CircularCutSegments; i++)
                {
                    double a = 2 * Math.PI * i / CircularCutSegments;
                    dest.Add(new CutLoopPoint(cs + rs * Math.Cos(a), cz + rz * Math.Sin(a)));
                }
                return;
            }

            if (shape == ShapeComposite)
            {
                double rise = archRise;
                // A missing rise defaults to a quarter of the height: h 1.2 gives rise 0.3, which
                // also passes the 2 cm check below.
                if (rise < 0.02) rise = Math.Min(h * 0.25, h);
                if (rise > h) rise = h;
                if (rise < 0.02)
                {
                    AddRectCut(dest, s0, s1, z0, z1);
                    return;
                }
                // The spring line sits rise below the top. It is clamped to the sill when rise
                // equals the full height, which turns the whole opening into arch.
                double sp = z1 - rise;
                if (sp < z0) sp = z0;
                double radius = DerivedArchRadius(w, rise, archRadius);
                // Rect base through spring line, then arch apex to spring
                dest.Add(new CutLoopPoint(s0, z0));
                dest.Add(new CutLoopPoint(s1, z0));
                if (sp > z0 + 1e-9) dest.Add(new CutLoopPoint(s1, sp));
                AppendArchCut(dest, s0, s1, sp, rise, radius);
                return;
            }

            // Rectangular shapes and any unrecognised shape code fall through to the four-corner
            // rectangle.
            AddRectCut(dest, s0, s1, z0, z1);
        }

        /// <summary>
        /// Opening outline for one slice — the full outline (intent range) clipped to [z0,z1];
        /// falls back to a rectangle when the clipped loop degenerates.
        /// </summary>
        public static void SampleCutLoopForSlice(int shape, double s0, double s1, double z0, double z1,
            double intentZ0, double intentZ1, double archRise, double archRadius,
            IList<CutLoopPoint> dest)
        {
            if (dest == null) return;
            // The intent range is the full opening height. When it is empty or reversed beyond
            // 1e-6, the slice range itself is used, and the call then gives the same loop as
            // SampleCutLoop.
            double iz0 = intentZ1 > intentZ0 + 1e-6 ? intentZ0 : z0;
            double iz1 = intentZ1 > intentZ0 + 1e-6 ? intentZ1 : z1;
            if (s1 < s0) { double t = s0; s0 = s1; s1 = t; }
            if (z1 < z0) { double t = z0; z0 = z1; z1 = t; }
            if (iz1 < iz0) { double t = iz0; iz0 = iz1; iz1 = t; }

            var full = new List<CutLoopPoint>(CircularCutSegments + 4);
            // The outline is built for the whole opening so the arch top stays in place, then cut
            // down to this slice. Example: a 0–2 m arched opening with rise 0.3, sliced at 1.5–2
            // m, keeps jambs from 1.5 to 1.7 plus the arch.
            SampleCutLoop(shape, s0, s1, iz0, iz1, archRise, archRadius, full);

            // When the slice matches the intent range to within 1e-7, the full loop is copied
            // without clipping.
            if (Math.Abs(iz0 - z0) < 1e-7 && Math.Abs(iz1 - z1) < 1e-7)
            {
                for (int i = 0; i < full.Count; i++) dest.Add(full[i]);
                return;
            }

            ClipLoopToBand(full, s0, s1, z0, z1, dest);
            // If clipping leaves fewer than three points, for instance when the slice lies outside
            // the opening, the slice rectangle is returned instead, so dest still holds a closed
            // four-point loop.
            if (dest.Count < 3)
            {
                dest.Clear();
                AddRectCut(dest, s0, s1, z0, z1);
            }
        }

        /// <summary>Sutherland–Hodgman clip of a convex/simple loop to an axis band in S and Z.</summary>
        public static void ClipLoopToBand(IList<CutLoopPoint> src, double s0, double s1, double z0, double z1, IList<CutLoopPoint> dest)
        {
            if (dest == null) return;
            // With fewer than two input points there is nothing to clip, so the band rectangle
            // itself is returned.
            if (src == null || src.Count < 2)
            {
                AddRectCut(dest, s0, s1, z0, z1);
                return;
            }

            // Works on a copy, so src is not modified.
            var a = new List<CutLoopPoint>(src.Count + 4);
            for (int i = 0; i < src.Count; i++) a.Add(src[i]);

            // Clips against the four band edges in turn: bottom, top, left, right. Each pass
            // counts points within 1e-9 of the edge as inside, which keeps points lying exactly on
            // the band edge.
            a = ClipAgainst(a,
                p => p.Z >= z0 - 1e-9,
                (m0, m1) => IntersectZ(m0, m1, z0));
            a = ClipAgainst(a,
                p => p.Z <= z1 + 1e-9,
                (m0, m1) => IntersectZ(m0, m1, z1));
            a = ClipAgainst(a,
                p => p.S >= s0 - 1e-9,
                (m0, m1) => IntersectS(m0, m1, s0));
            a = ClipAgainst(a,
                p => p.S <= s1 + 1e-9,
                (m0, m1) => IntersectS(m0, m1, s1));

            // Clipping can produce coincident points where a vertex lies on a band edge, so
            // near-duplicates are removed before the result is appended to dest.
            CompactLoop(a);
            for (int i = 0; i < a.Count; i++) dest.Add(a[i]);
        }

        /// <summary>
        /// Runs one Sutherland–Hodgman pass over the input as a closed loop, starting with the edge
        /// from the last point to the first. An inside point is kept, and each edge that crosses
        /// the boundary adds its intersection. Example: the edge from (0,−1) to (0,1) against z ≥ 0
        /// emits (0,0), then (0,1).
        /// </summary>
        private static List<CutLoopPoint> ClipAgainst(List<CutLoopPoint> input,
            Func<CutLoopPoint, bool> inside,
            Func<CutLoopPoint, CutLoopPoint, CutLoopPoint> intersect)
        {
            var output = new List<CutLoopPoint>(input.Count + 4);
            if (input.Count == 0) return output;
            CutLoopPoint prev = input[input.Count - 1];
            for (int i = 0; i < input.Count; i++)
            {
                CutLoopPoint cur = input[i];
                bool curIn = inside(cur);
                bool prevIn = inside(prev);
                if (curIn)
                {
                    if (!prevIn) output.Add(intersect(prev, cur));
                    output.Add(cur);
                }
                else if (prevIn)
                {
                    output.Add(intersect(prev, cur));
                }
                prev = cur;
            }
            return output;
        }

        private static CutLoopPoint IntersectZ(CutLoopPoint a, CutLoopPoint b, double z)
        {
            // t is the parameter along a→b where the edge meets Z = z, clamped to 0..1. A
            // horizontal edge (dz ≈ 0) gives t = 0 and returns a. Example: a.Z 0, b.Z 2 and z 0.5
            // give t 0.25.
            double dz = b.Z - a.Z;
            double t = Math.Abs(dz) < 1e-15 ? 0.0 : (z - a.Z) / dz;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            return new CutLoopPoint(a.S + (b.S - a.S) * t, a.Z + (b.Z - a.Z) * t);
        }

        private static CutLoopPoint IntersectS(CutLoopPoint a, CutLoopPoint b, double s)
        {
            // Same as IntersectZ, but for the vertical line S = s.
            double ds = b.S - a.S;
            double t = Math.Abs(ds) < 1e-15 ? 0.0 : (s - a.S) / ds;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            return new CutLoopPoint(a.S + (b.S - a.S) * t, a.Z + (b.Z - a.Z) * t);
        }

        private static void CompactLoop(List<CutLoopPoint> loop)
        {
            // Removes consecutive points closer than 1e-8 (squared distance under 1e-16), then
            // drops the last point if it repeats the first, since the loop is closed implicitly.
            // Loops of 0 or 1 points are left as they are.
            if (loop == null || loop.Count < 2) return;
            var clean = new List<CutLoopPoint>(loop.Count);
            for (int i = 0; i < loop.Count; i++)
            {
                CutLoopPoint p = loop[i];
                if (clean.Count > 0)
                {
                    CutLoopPoint q = clean[clean.Count - 1];
                    double ds = p.S - q.S, dz = p.Z - q.Z;
                    if (ds * ds + dz * dz < 1e-16) continue;
                }
                clean.Add(p);
            }
            if (clean.Count >= 2)
            {
                CutLoopPoint a = clean[0], b = clean[clean.Count - 1];
                double ds = a.S - b.S, dz = a.Z - b.Z;
                if (ds * ds + dz * dz < 1e-16)
                    clean.RemoveAt(clean.Count - 1);
            }
            loop.Clear();
            for (int i = 0; i < clean.Count; i++) loop.Add(clean[i]);
        }

        private static void AddRectCut(IList<CutLoopPoint> dest, double s0, double s1, double z0, double z1)
        {
            // Corners are added counterclockwise in S–Z, starting bottom-left, matching the start
            // of the composite loop.
            dest.Add(new CutLoopPoint(s0, z0));
            dest.Add(new CutLoopPoint(s1, z0));
            dest.Add(new CutLoopPoint(s1, z1));
            dest.Add(new CutLoopPoint(s0, z1));
        }

        private static void AppendArchCut(IList<CutLoopPoint> dest, double s0, double s1, double spring, double rise, double radius)
        {
            // Adds the arch points that follow the right spring corner and ends exactly at the
            // left spring corner. The right corner itself is not repeated, because i = 0 is
            // skipped.
            double w = s1 - s0;
            if (!TryCircularArchRadius(w, radius, out radius))
            {
                // Fallback when no circular arc fits: a half sine from right (u = 0) to left (u =
                // 1), peaking at spring plus rise at mid-width.
                for (int i = 1; i <= ArchCutSegments; i++)
                {
                    double u = i / (double)ArchCutSegments;
                    dest.Add(new CutLoopPoint(s0 + w * (1.0 - u), spring + rise * Math.Sin(Math.PI * u)));
                }
                return;
            }
            double cs = s0 + w * 0.5;
            // The centre sits radius − rise below the spring, so the top of the circle is at
            // spring + rise. Example: w 1.2, rise 0.3 and r 0.75 put the centre 0.45 below the
            // spring, with a0 = atan2(0.45, 0.6) ≈ 0.64 rad and a1 ≈ 2.50 rad, so the sweep passes
            // π/2 at the apex.
            double cz = spring - (radius - rise);
            double a0 = Math.Atan2(spring - cz, s1 - cs);
            double a1 = Math.Atan2(spring - cz, s0 - cs);
            // Keeps the sweep counterclockwise through the top even when atan2 wraps around.
            if (a1 < a0) a1 += 2 * Math.PI;
            for (int i = 1; i <= ArchCutSegments; i++)
            {
                double a = a0 + (a1 - a0) * (i / (double)ArchCutSegments);
                dest.Add(new CutLoopPoint(cs + radius * Math.Cos(a), cz + radius * Math.Sin(a)));
            }
        }

        /// <summary>Copy a bar list (null if source null).</summary>
        private static List<double> CopyBarList(List<double> src)
        {
            if (src == null) return null;
            return new List<double>(src);
        }

        private static List<StructuralArchMuntinSeg> CopySegList(List<StructuralArchMuntinSeg> src)
        {
            // Null entries are skipped, so the copy can be shorter than src.
            if (src == null) return null;
            var d = new List<StructuralArchMuntinSeg>(src.Count);
            for (int i = 0; i < src.Count; i++)
            {
                if (src[i] == null) continue;
                d.Add(src[i].Clone());
            }
            return d;
        }

        public static double[] BarArray(List<double> list)
        {
            // Returns an array copy of the list; null stays null.
            if (list == null) return null;
            return list.ToArray();
        }

        public static StructuralArchMuntinSeg[] SegArray(StructuralArchWindowType t)
        {
            // Calls EnsureSegs first, so it can seed or sanitise t itself before copying. An empty
            // list yields null rather than an empty array, and each element is cloned.
            if (t == null) return null;
            EnsureSegs(t);
            if (t.MuntinSegs == null || t.MuntinSegs.Count == 0) return null;
            var arr = new StructuralArchMuntinSeg[t.MuntinSegs.Count];
            for (int i = 0; i < arr.Length; i++) arr[i] = t.MuntinSegs[i] == null ? null : t.MuntinSegs[i].Clone();
            return arr;
        }

        /// <summary>Interior (n-1) equal division positions in (0,1).</summary>
        public static List<double> EqualBarUs(int panes)
        {
            // Example: 3 panes give 1/3 and 2/3. One pane, or any value below 1, gives an empty
            // list because there is no interior division.
            var list = new List<double>();
            int n = panes < 1 ? 1 : panes;
            for (int j = 1; j < n; j++) list.Add((double)j / n);
            return list;
        }

        /// <summary>
        /// Ensure MuntinSegs exists. Seeds ONE full-span segment per legacy V/H bar (positions 100% preserved).
        /// </summary>
        public static void EnsureSegs(StructuralArchWindowType t)
        {
            if (t == null) return;
            // Only when no segments exist: missing legacy bar lists are filled with equal
            // divisions and existing ones are cleaned, then each bar becomes one full-span
            // segment.
            if (t.MuntinSegs == null)
            {
                if (t.MuntinV == null) t.MuntinV = EqualBarUs(t.MuntinCols); else SanitizeBars(t.MuntinV);
                if (t.MuntinH == null) t.MuntinH = EqualBarUs(t.MuntinRows); else SanitizeBars(t.MuntinH);
                t.MuntinSegs = BuildFullSpanSegs(t);
            }
            // For any non-null t, segments are then sanitised and the bar lists rebuilt from them,
            // so MuntinV and MuntinH always follow the segments.
            SanitizeSegs(t);
            SyncBarsFromSegs(t);
        }

        private static List<StructuralArchMuntinSeg> BuildFullSpanSegs(StructuralArchWindowType t)
        {
            var list = new List<StructuralArchMuntinSeg>();
            // Verticals run from the sill (A = 0) to the muntin top; horizontals run the full
            // width. Example: a composite type 1.2 high with rise 0.3 and DivideArch 0 has topU
            // 0.75, so a horizontal at 0.8 is skipped while one at 0.76 is kept (limit 0.77).
            double topU = MuntinTopU(t);
            if (t.MuntinV != null)
            {
                for (int i = 0; i < t.MuntinV.Count; i++)
                    list.Add(new StructuralArchMuntinSeg { Vertical = 1, U = t.MuntinV[i], A = 0, B = topU });
            }
            if (t.MuntinH != null)
            {
                for (int i = 0; i < t.MuntinH.Count; i++)
                {
                    if (t.MuntinH[i] > topU + 0.02) continue;
                    list.Add(new StructuralArchMuntinSeg { Vertical = 0, U = t.MuntinH[i], A = 0, B = 1.0 });
                }
            }
            return list;
        }

        /// <summary>
        /// Top of the vertical muntins as a fraction of the opening height (see <see cref="MuntinTop"/>).
        /// </summary>
        public static double MuntinTopU(StructuralArchWindowType t)
        {
            // Divides MuntinTop by the cut height and keeps the fraction within 0.05..1; for the
            // example above, 0.9 / 1.2 = 0.75.
            double w, h;
            GetCutSize(t, out w, out h);
            if (h < 1e-6) return 1.0;
            double top = MuntinTop(t, h);
            return Math.Max(0.05, Math.Min(1.0, top / h));
        }

        /// <summary>Drop out-of-shape muntins.</summary>
        public static void SanitizeSegs(StructuralArchWindowType t)
        {
            if (t == null || t.MuntinSegs == null) return;
            double topU = MuntinTopU(t);
            // Walks backwards so that RemoveAt does not skip the next segment.
            for (int i = t.MuntinSegs.Count - 1; i >= 0; i--)
            {
                StructuralArchMuntinSeg s = t.MuntinSegs[i];
                if (s == null) { t.MuntinSegs.RemoveAt(i); continue; }

                // Any non-zero direction flag means vertical.
                if (s.Vertical != 0) s.Vertical = 1;
                // A position that is NaN, at or below 0.02, or at or above 0.98 removes the
                // segment.
                if (double.IsNaN(s.U) || s.U <= 0.02 || s.U >= 0.98) { t.MuntinSegs.RemoveAt(i); continue; }

                if (s.A > s.B)
                {
                    double tmp = s.A; s.A = s.B; s.B = tmp;
                }
                if (s.A < 0) s.A = 0;
                if (s.B > 1) s.B = 1;
                // Verticals are cut down to the muntin top. With topU 0.75, a 0..1 segment becomes
                // 0..0.75, while a 0.8..1 segment becomes 0.8..0.75 and is removed by the span
                // check below.
                if (s.Vertical == 1 && s.B > topU) s.B = topU;
                if (s.Vertical == 0 && s.U > topU + 0.02) { t.MuntinSegs.RemoveAt(i); continue; }
                // Pieces shorter than 2% of the span are removed.
                if (s.B - s.A < 0.02) { t.MuntinSegs.RemoveAt(i); continue; }
            }
        }

        public static void SyncBarsFromSegs(StructuralArchWindowType t)
        {
            if (t == null || t.MuntinSegs == null) return;
            // Collects each segment's U by direction into fresh lists. Pieces of a split bar share
            // one U, and SanitizeBars merges positions closer than 0.015, so each bar line appears
            // once in the result.
            List<double> v = new List<double>();
            List<double> h = new List<double>();
            for (int i = 0; i < t.MuntinSegs.Count; i++)
            {
                StructuralArchMuntinSeg s = t.MuntinSegs[i];
                if (s == null) continue;
                if (s.Vertical == 1) v.Add(s.U);
                else h.Add(s.U);
            }
            SanitizeBars(v);
            SanitizeBars(h);
            t.MuntinV = v;
            t.MuntinH = h;
        }

        /// <summary>Rebuild manual full-span verticals at N equal U columns within the stored muntin extent.</summary>
        public static void SeedEqualColumns(StructuralArchWindowType t, int cols)
        {
            if (t == null) return;
            if (cols < 1) cols = 1;
            if (cols > 12) cols = 12;
            EnsureSegs(t);
            t.MuntinCols = cols;
            // Keeps only the horizontals and replaces every vertical with new sill-to-top ones, so
            // earlier vertical splits and moves are discarded. Example: cols 4 gives verticals at
            // 0.25, 0.5 and 0.75.
            var kept = new List<StructuralArchMuntinSeg>();
            for (int i = 0; i < t.MuntinSegs.Count; i++)
                if (t.MuntinSegs[i] != null && t.MuntinSegs[i].Vertical == 0) kept.Add(t.MuntinSegs[i]);
            double top = MuntinTopU(t);
            List<double> us = EqualBarUs(cols);
            for (int i = 0; i < us.Count; i++)
                kept.Add(new StructuralArchMuntinSeg { Vertical = 1, U = us[i], A = 0, B = top });
            t.MuntinSegs = kept;
            SyncBarsFromSegs(t);
        }

        /// <summary>Rebuild manual full-span horizontals at N equal U rows within the stored muntin extent.</summary>
        public static void SeedEqualRows(StructuralArchWindowType t, int rows)
        {
            if (t == null) return;
            if (rows < 1) rows = 1;
            if (rows > 12) rows = 12;
            EnsureSegs(t);
            t.MuntinRows = rows;
            // Keeps the verticals and replaces the horizontals. New horizontals more than 0.02
            // above the muntin top are not added, so an arch type with rectangular divisions can
            // get fewer rows than requested.
            var kept = new List<StructuralArchMuntinSeg>();
            for (int i = 0; i < t.MuntinSegs.Count; i++)
                if (t.MuntinSegs[i] != null && t.MuntinSegs[i].Vertical == 1) kept.Add(t.MuntinSegs[i]);
            double top = MuntinTopU(t);
            List<double> us = EqualBarUs(rows);
            for (int i = 0; i < us.Count; i++)
            {
                if (us[i] > top + 0.02) continue;
                kept.Add(new StructuralArchMuntinSeg { Vertical = 0, U = us[i], A = 0, B = 1.0 });
            }
            t.MuntinSegs = kept;
            SyncBarsFromSegs(t);
        }

        public static void SanitizeBars(List<double> bars)
        {
            if (bars == null) return;
            // Drops NaN and near-edge positions, sorts the rest, then walks from the end and
            // removes any bar within 0.015 of its lower neighbour. A chain such as 0.50, 0.51,
            // 0.52 collapses to 0.50.
            for (int i = bars.Count - 1; i >= 0; i--)
            {
                if (double.IsNaN(bars[i]) || bars[i] <= 0.02 || bars[i] >= 0.98) bars.RemoveAt(i);
            }
            bars.Sort();
            for (int i = bars.Count - 1; i > 0; i--)
            {
                if (Math.Abs(bars[i] - bars[i - 1]) < 0.015) bars.RemoveAt(i);
            }
        }

        /// <summary>Snap to 25/33/50/67/75% and to adjacent existing bars only (not grid row/col count).</summary>
        public static double SnapBarU(List<double> existing, double u)
        {
            // Checks the fixed anchors first, then existing bars. A candidate must be closer than
            // the current best, starting at 0.028, so an existing bar nearer than the nearest
            // anchor wins. Example: u 0.49 snaps to 0.5, while u 0.40 stays 0.40 unless a bar lies
            // within 0.028.
            double[] anchors = { 0.25, 1.0/3.0, 0.5, 2.0/3.0, 0.75 };
            double snapped = u;
            double bestD = 0.028;
            for (int i = 0; i < anchors.Length; i++)
            {
                double d = Math.Abs(u - anchors[i]);
                if (d < bestD) { bestD = d; snapped = anchors[i]; }
            }
            if (existing != null)
            {
                for (int i = 0; i < existing.Count; i++)
                {
                    double d = Math.Abs(u - existing[i]);
                    if (d < bestD) { bestD = d; snapped = existing[i]; }
                }
            }
            // The result is clamped to 0.03..0.97, inside the 0.02..0.98 band that SanitizeBars
            // and SanitizeSegs keep.
            if (snapped < 0.03) snapped = 0.03;
            if (snapped > 0.97) snapped = 0.97;
            return snapped;
        }

        /// <summary>
        /// Lists the U positions of other segments in one direction, for use as snap targets.
        /// skipIndex excludes the segment being moved, and skipSameU also excludes its split
        /// siblings that share the same U, so the segment cannot snap back onto its old line.
        /// </summary>
        private static List<double> SameDirUs(StructuralArchWindowType t, int vertical, int skipIndex, bool skipSameU)
        {
            var list = new List<double>();
            if (t == null || t.MuntinSegs == null) return list;
            double skipU = -1;
            if (skipSameU && skipIndex >= 0 && skipIndex < t.MuntinSegs.Count && t.MuntinSegs[skipIndex] != null)
                skipU = t.MuntinSegs[skipIndex].U;
            for (int i = 0; i < t.MuntinSegs.Count; i++)
            {
                if (i == skipIndex) continue;
                StructuralArchMuntinSeg s = t.MuntinSegs[i];
                if (s == null || s.Vertical != vertical) continue;
                if (skipSameU && Math.Abs(s.U - skipU) < 1e-6) continue;
                list.Add(s.U);
            }
            return list;
        }

        public static int AddSeg(StructuralArchWindowType t, bool vertical, double u)
        {
            if (t == null) return -1;
            EnsureSegs(t);
            int dir = vertical ? 1 : 0;
            // Snaps against every existing bar of the same direction.
            u = SnapBarU(SameDirUs(t, dir, -1, false), u);
            double topU = MuntinTopU(t);
            if (!vertical && u > topU + 0.02) return -1;  // out of shape
            StructuralArchMuntinSeg s = new StructuralArchMuntinSeg
            {
                Vertical = dir,
                U = u,
                A = 0,
                B = vertical ? topU : 1.0
            };
            // An existing same-direction segment that matches within 0.015 on U and 0.02 on both
            // ends counts as the same bar; its index is returned instead of adding a duplicate.
            for (int i = 0; i < t.MuntinSegs.Count; i++)
            {
                StructuralArchMuntinSeg o = t.MuntinSegs[i];
                if (o == null || o.Vertical != dir) continue;
                if (Math.Abs(o.U - s.U) < 0.015 && Math.Abs(o.A - s.A) < 0.02 && Math.Abs(o.B - s.B) < 0.02)
                    return i;
            }
            t.MuntinSegs.Add(s);
            SyncBarsFromSegs(t);
            return t.MuntinSegs.Count - 1;
        }

        public static int MoveSeg(StructuralArchWindowType t, int index, double u, bool snap)
        {
            // Returns the segment's index after the move, or -1 for an index out of range or a
            // null entry.
            if (t == null || t.MuntinSegs == null || index < 0 || index >= t.MuntinSegs.Count) return -1;
            StructuralArchMuntinSeg s = t.MuntinSegs[index];
            if (s == null) return -1;
            // Clamped to 0.03..0.97 before snapping, the same range SnapBarU returns.
            if (u < 0.03) u = 0.03;
            if (u > 0.97) u = 0.97;
            if (snap) u = SnapBarU(SameDirUs(t, s.Vertical, index, true), u);
            s.U = u;
            // Without snapping, the segment is moved in place with no sanitising or bar sync; only
            // a snapped move cleans the segments and refreshes MuntinV/MuntinH.
            if (!snap) return index;
            SanitizeSegs(t);
            SyncBarsFromSegs(t);
            // SanitizeSegs can remove segments and shift indices, so the moved one is found by
            // reference. If it was removed, the nearest valid index is returned, or 0 when the
            // list is empty.
            if (index < t.MuntinSegs.Count && t.MuntinSegs[index] == s) return index;
            for (int i = 0; i < t.MuntinSegs.Count; i++) if (t.MuntinSegs[i] == s) return i;
            return Math.Min(index, Math.Max(0, t.MuntinSegs.Count - 1));
        }

        /// <summary>
        /// Shorthand for a snapped move.
        /// </summary>
        public static int MoveSeg(StructuralArchWindowType t, int index, double u) { return MoveSeg(t, index, u, true); }

        public static bool DeleteSeg(StructuralArchWindowType t, int index)
        {
            // Removes one piece only; other pieces of a split bar stay in the list.
            if (t == null || t.MuntinSegs == null || index < 0 || index >= t.MuntinSegs.Count) return false;
            t.MuntinSegs.RemoveAt(index);
            SyncBarsFromSegs(t);
            return true;
        }

        /// <summary>
        /// Crossing perpendicular bars split the selected bar into overlapping pieces (no gap).
        /// </summary>
        public static int SplitSeg(StructuralArchWindowType t, int index)
        {
            // Returns the original index in every case. After a split, that index holds the first
            // of the new pieces, which are inserted in place.
            if (t == null || t.MuntinSegs == null || index < 0 || index >= t.MuntinSegs.Count) return index;
            StructuralArchMuntinSeg s = t.MuntinSegs[index];
            if (s == null) return index;

            var cuts = new List<double>();
            for (int i = 0; i < t.MuntinSegs.Count; i++)
            {
                if (i == index) continue;
                StructuralArchMuntinSeg o = t.MuntinSegs[i];
                if (o == null || o.Vertical == s.Vertical) continue;
                // A crossing counts only when the perpendicular bar's U lies more than 0.01 inside
                // this segment's span and this segment's U lies within the other's span, with 0.01
                // of slack.
                if (o.U <= s.A + 0.01 || o.U >= s.B - 0.01) continue;
                if (s.U < o.A - 0.01 || s.U > o.B + 0.01) continue;
                cuts.Add(o.U);
            }
            if (cuts.Count == 0) return index;
            cuts.Sort();
            var uniq = new List<double>();
            // Cuts within 0.01 of the previous kept cut are merged.
            for (int k = 0; k < cuts.Count; k++)
            {
                if (uniq.Count == 0 || Math.Abs(cuts[k] - uniq[uniq.Count - 1]) > 0.01) uniq.Add(cuts[k]);
            }

            var parts = new List<StructuralArchMuntinSeg>();
            // Example: a vertical at U 0.5 from 0 to 1, crossed by horizontals at 0.33 and 0.67,
            // becomes 0–0.33, 0.33–0.67 and 0.67–1, so adjacent pieces share their end values. A
            // piece under 0.02 is not added, but prev still advances past it.
            double prev = s.A;
            for (int k = 0; k < uniq.Count; k++)
            {
                double cut = uniq[k];
                if (cut - prev >= 0.02)
                    parts.Add(new StructuralArchMuntinSeg { Vertical = s.Vertical, U = s.U, A = prev, B = cut });
                prev = cut;
            }
            if (s.B - prev >= 0.02)
                parts.Add(new StructuralArchMuntinSeg { Vertical = s.Vertical, U = s.U, A = prev, B = s.B });
            // Nothing is changed when the cuts leave at most one piece.
            if (parts.Count <= 1) return index;

            t.MuntinSegs.RemoveAt(index);
            for (int k = 0; k < parts.Count; k++)
                t.MuntinSegs.Insert(index + k, parts[k]);
            SyncBarsFromSegs(t);
            return index;
        }

        /// <summary>Point of a wall-cut opening loop (S along the wall, Z up).</summary>
        public struct CutLoopPoint
        {
            public double S;
            public double Z;

            public CutLoopPoint(double s, double z)
            {
                S = s;
                Z = z;
            }
        }

        /// <summary>Preview layout — maps window coordinates (metres, Y up) to screen pixels.</summary>
        public struct PreviewLayout
        {
            /// <summary>
            /// Width and Height are the window size in metres and Scale is pixels per metre. Ox is
            /// the screen X of x = 0, and OyTop is the screen Y of the window top (y = Height).
            /// </summary>
            public double Width;
            public double Height;
            public float Scale;
            public float Ox;
            public float OyTop;

            public PointF Map(double x, double y)
            {
                // Screen Y grows downward, so y is flipped against Height: y = Height maps to
                // OyTop and y = 0 maps to OyTop + Height × Scale.
                return new PointF(
                    Ox + (float)(x * Scale),
                    OyTop + (float)((Height - y) * Scale));
            }

            public void Unmap(float sx, float sy, out double x, out double y)
            {
                // A near-zero scale would divide by zero, so the origin is returned instead.
                if (Scale < 1e-6f) { x = 0; y = 0; return; }
                x = (sx - Ox) / Scale;
                y = Height - (sy - OyTop) / Scale;
            }

            /// <summary>Hit-test helper; clicks just outside still map for edge bars / dim drag.</summary>
            public bool TryUnmap(float sx, float sy, out double x, out double y)
            {
                Unmap(sx, sy, out x, out y);
                if (Scale < 1e-6f) return false;
                // Accepts points up to 0.08 m outside the window on each side.
                const double pad = 0.08;
                return x >= -pad && x <= Width + pad && y >= -pad && y <= Height + pad;
            }
        }

        /// <summary>
        /// Kind reported by TryHitBar; None goes with index -1 when no bar was hit.
        /// </summary>
        public enum MuntinBarKind
        {
            None = 0,
            Vertical = 1,
            Horizontal = 2
        }

        /// <summary>
        /// Segment-aware hit test for preview muntins. Each stored segment (its own U and its own
        /// A..B span) is tested independently — crossing bars split their host so every part is
        /// its own segment.
        /// </summary>
        public static bool TryHitBar(PreviewLayout layout, StructuralArchWindowType t, float sx, float sy,
            out MuntinBarKind kind, out int index)
        {
            kind = MuntinBarKind.None;
            index = -1;
            // Needs a usable layout. Note that EnsureSegs here can modify the caller's t.
            if (t == null || layout.Scale < 1e-6f) return false;
            EnsureSegs(t);
            double ux, uy;
            if (!layout.TryUnmap(sx, sy, out ux, out uy)) return false;
            double barW = BarThickness(t, layout.Width);
            // The tolerance is half the drawn bar width, but at least 2.5 cm: thickness 0.04 on a
            // 1.2 m window gives 0.025. The nearest bar inside the tolerance wins, and ties go to
            // the earlier segment because the comparison is strict.
            double tol = Math.Max(barW * 0.5, 0.025);
            double bestDist = tol;

            if (t.MuntinSegs == null) return false;
            for (int i = 0; i < t.MuntinSegs.Count; i++)
            {
                StructuralArchMuntinSeg s = t.MuntinSegs[i];
                if (s == null) continue;
                if (s.Vertical == 1)
                {
                    double x0 = s.U * layout.Width;
                    double y0 = s.A * layout.Height;
                    double y1 = s.B * layout.Height;
                    // A vertical piece only responds within its own A..B height plus tolerance, so
                    // stacked pieces of a split bar are hit separately; horizontals are tested the
                    // same way along their width.
                    if (uy < y0 - tol || uy > y1 + tol) continue;
                    double d = Math.Abs(ux - x0);
                    if (d < bestDist) { bestDist = d; index = i; kind = MuntinBarKind.Vertical; }
                }
                else
                {
                    double y0 = s.U * layout.Height;
                    double x0 = s.A * layout.Width;
                    double x1 = s.B * layout.Width;
                    if (ux < x0 - tol || ux > x1 + tol) continue;
                    double d = Math.Abs(uy - y0);
                    if (d < bestDist) { bestDist = d; index = i; kind = MuntinBarKind.Horizontal; }
                }
            }
            return index >= 0;
        }

        /// <summary>
        /// Vertical muntins run from sill to the top of the standing part. For an arch window with
        /// rectangular divisions (DivideArch == 0) they stop at the spring line (height minus rise);
        /// everything else goes to the head.
        /// </summary>
        public static double MuntinTop(StructuralArchWindowType t, double height)
        {
            // Example: height 1.2 and rise 0.3 give 0.9. The rise used is capped at height − 0.02,
            // and the result is at least 0.05.
            if (t != null && t.Shape == ShapeComposite && t.DivideArch == 0)
                return Math.Max(0.05, height - Math.Min(t.ArchRise, height - 0.02));
            return height;
        }

        public static double BarThickness(StructuralArchWindowType t, double width)
        {
            // An unset thickness (under 5 mm) falls back to 0.04. The bar is capped at a fifth of
            // the width, but that cap is never below 8 mm: width 1.2 keeps 0.04, while width 0.1
            // caps it to 0.02.
            double mt = t == null ? 0.04 : t.MuntinThickness;
            if (mt < 0.005) mt = 0.04;
            return Math.Min(mt, Math.Max(0.008, width * 0.2));
        }

        public static string UniqueName(IList<StructuralArchWindowType> types, string baseName)
        {
            // Blank names become "Window". Matching is case-insensitive, so "window" clashes with
            // "Window". The method tries "Name (2)" through "Name (999)", then appends four hex
            // characters from a new GUID.
            if (string.IsNullOrWhiteSpace(baseName)) baseName = "Window";
            baseName = baseName.Trim();
            if (!NameTaken(types, baseName, -1)) return baseName;
            for (int n = 2; n < 1000; n++)
            {
                string cand = baseName + " (" + n + ")";
                if (!NameTaken(types, cand, -1)) return cand;
            }
            return baseName + " " + Guid.NewGuid().ToString("N").Substring(0, 4);
        }

        private static bool NameTaken(IList<StructuralArchWindowType> types, string name, int skip)
        {
            // skip excludes one index from the check; UniqueName passes -1, so every entry counts
            // there.
            if (types == null) return false;
            for (int i = 0; i < types.Count; i++)
            {
                if (i == skip || types[i] == null) continue;
                if (string.Equals(types[i].Name, name, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        public static bool TryGetPreviewLayout(Rectangle bounds,
            StructuralArchWindowType source, out PreviewLayout layout)
        {
            layout = default(PreviewLayout);
            // No layout is produced when either side of the bounds is under 16 px.
            if (source == null || bounds.Width < 16 || bounds.Height < 16) return false;

            // Normalizes a clone, so the layout uses the same clamped size as the drawing without
            // touching source.
            StructuralArchWindowType t = Clone(source);
            Normalize(t);

            double width, height;
            GetCutSize(t, out width, out height);

            // Pixel margins leave room for the height dimension on the left and for the width and
            // sill labels below.
            float mL = 48f, mR = 18f, mT = 22f, mB = 36f;
            float innerW = Math.Max(20f, bounds.Width - mL - mR);
            float innerH = Math.Max(20f, bounds.Height - mT - mB);
            // One uniform scale fits both axes, and the leftover space centres the window.
            // Example: 300 × 200 bounds with a 1.2 m square give an inner area of 234 × 142 and
            // scale min(195, 118.3) = 118.3; the window is drawn about 142 px wide with Ox = Left
            // + 48 + 46.
            float scale = (float)Math.Min(innerW / Math.Max(0.05, width), innerH / Math.Max(0.05, height));
            layout = new PreviewLayout
            {
                Width = width,
                Height = height,
                Scale = scale,
                Ox = bounds.Left + mL + (innerW - (float)width * scale) * 0.5f,
                OyTop = bounds.Top + mT + (innerH - (float)height * scale) * 0.5f
            };
            return true;
        }

        /// <summary>Raster mini-elevation with shape, muntins and dimensions.</summary>
        public static void DrawPreview(Graphics g, Rectangle bounds, StructuralArchWindowType source)
        {
            DrawPreview(g, bounds, source, MuntinBarKind.None, -1);
        }

        public static void DrawPreview(Graphics g, Rectangle bounds, StructuralArchWindowType source,
            MuntinBarKind selectedKind, int selectedIndex)
        {
            if (g == null || bounds.Width < 16 || bounds.Height < 16) return;

            // Drawing works on a normalized clone, so out-of-range values are clamped only in the
            // copy and source is left unchanged.
            StructuralArchWindowType t = Clone(source);
            Normalize(t);

            PreviewLayout layout;
            if (!TryGetPreviewLayout(bounds, t, out layout)) return;
            double width = layout.Width;
            double height = layout.Height;

            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Clears the whole surface, then fills the bounds with a background colour behind the
            // glass.
            g.Clear(Color.FromArgb(245, 246, 248));
            using (SolidBrush bg = new SolidBrush(Color.FromArgb(220, 214, 204)))
                g.FillRectangle(bg, bounds);
            using (SolidBrush glass = new SolidBrush(Color.FromArgb(120, 160, 205, 230)))
            using (Pen framePen = new Pen(Color.FromArgb(50, 70, 100), 2.2f))
            using (Pen dimPen = new Pen(Color.FromArgb(90, 90, 90), 1f))
            using (Font smallFont = new Font("Segoe UI", 8f))
            {
                // Local function that adapts the struct's Map to the delegate that BuildShapePath
                // and DrawMuntins expect.
                PointF Map(double x, double y) { return layout.Map(x, y); }

                using (GraphicsPath shapePath = BuildShapePath(t, width, height, Map))
                {
                    // Glass, frame and muntins are drawn only when the outline has points; muntins
                    // are clipped to that outline, while the dimensions are drawn either way.
                    if (shapePath != null && shapePath.PointCount > 1)
                    {
                        g.FillPath(glass, shapePath);
                        g.DrawPath(framePen, shapePath);
                        DrawMuntins(g, t, width, height, Map, shapePath, selectedKind, selectedIndex);
                    }
                    DrawPreviewDims(g, smallFont, dimPen, Map, width, height, t);
                }
            }
        }

        public static void DrawInElevQuad(Graphics g, PointF[] hole, StructuralArchWindowType t, bool selected)
        {
            // Draws the window warped into a screen quad. When selected, it uses a thicker, dashed
            // OrangeRed outline and more opaque glass.
            if (g == null || hole == null || hole.Length < 4 || t == null) return;

            StructuralArchWindowType win = Clone(t);
            Normalize(win);

            double width, height;
            GetCutSize(win, out width, out height);

            Color lineCol = selected ? Color.OrangeRed : Color.FromArgb(40, 90, 150);
            using (SolidBrush glass = new SolidBrush(Color.FromArgb(selected ? 140 : 95, 120, 190, 235)))
            using (Pen p = new Pen(lineCol, selected ? 2.2f : 1.4f))
            {
                if (selected) p.DashPattern = new float[] { 5f, 2f };

                PointF Map(double x, double y)
                {
                    // Window coordinates become fractions u and v of the size, which then blend
                    // the quad's corners bilinearly: hole[0] is x = 0, y = 0; hole[1] is x =
                    // width, y = 0; hole[2] is the opposite corner; hole[3] is x = 0, y = height.
                    float u = width < 1e-9 ? 0 : (float)(x / width);
                    float v = height < 1e-9 ? 0 : (float)(y / height);
                    return Bilinear(hole, u, v);
                }

                using (GraphicsPath shapePath = BuildShapePath(win, width, height, Map))
                {
                    // If no outline can be built, the plain quad is filled and outlined instead,
                    // without muntins.
                    if (shapePath == null || shapePath.PointCount < 2)
                    {
                        g.FillPolygon(glass, hole);
                        g.DrawPolygon(p, hole);
                        return;
                    }
                    g.FillPath(glass, shapePath);
                    g.DrawPath(p, shapePath);
                    DrawMuntins(g, win, width, height, Map, shapePath,
                        MuntinBarKind.None, -1);
                }
            }
        }

        private static PointF Bilinear(PointF[] q, float u, float v)
        {
            // Interpolates along edge 0→1 and edge 3→2 at u, then between those two points at v.
            // Example: u = v = 0.5 gives the average of all four corners.
            PointF b0 = Lerp(q[0], q[1], u);
            PointF b1 = Lerp(q[3], q[2], u);
            return Lerp(b0, b1, v);
        }

        private static PointF Lerp(PointF a, PointF b, float t)
        {
            return new PointF(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }

        private static GraphicsPath BuildShapePath(StructuralArchWindowType t, double width, double height, Func<double, double, PointF> map)
        {
            GraphicsPath path = new GraphicsPath();
            if (t.Shape == ShapeCircular)
            {
                PointF c = map(width * 0.5, height * 0.5);
                PointF right = map(width, height * 0.5);
                // The circle radius comes from the mapped distance between the centre and the
                // right edge, and the shape is drawn as a true circle on screen even when the map
                // skews the quad.
                float radius = Math.Max(2f, Math.Abs(right.X - c.X));
                // True circle: full matching diameter (rx == ry in elevation)
                path.AddEllipse(c.X - radius, c.Y - radius, radius * 2f, radius * 2f);
                return path;
            }

            if (t.Shape == ShapeComposite)
            {
                // The arch rise is capped at the height and defaults to a quarter of it when under
                // 2 cm, matching SampleCutLoop.
                double arch = Math.Min(t.ArchRise, height);
                if (arch < 0.02) arch = Math.Min(height * 0.25, height);
                double rectHeight = height - arch;
                if (rectHeight < 0) rectHeight = 0;
                double radius = DerivedArchRadius(width, arch, t.ArchRadius);

                // Left jamb down, sill, right jamb up, then the arch back to the left spring point
                path.AddLine(map(0, rectHeight), map(0, 0));
                path.AddLine(map(0, 0), map(width, 0));
                path.AddLine(map(width, 0), map(width, rectHeight));
                // AddArch continues from the path's last point (the right spring), so it must come
                // after the jamb lines.
                AddArch(path, map, width, rectHeight, arch, radius);
                path.CloseFigure();
                return path;
            }

            // The rectangle repeats its first corner to close the outline.
            path.AddLines(new[] { map(0, 0), map(width, 0), map(width, height), map(0, height), map(0, 0) });
            return path;
        }

        private static void AddArch(GraphicsPath path, Func<double, double, PointF> map, double width, double spring, double rise, double radius)
        {
            // Same geometry as AppendArchCut, but in window coordinates from x = width to x = 0,
            // chaining each new point onto the path's last point.
            if (!TryCircularArchRadius(width, radius, out radius))
            {
                for (int i = 1; i <= ArchCutSegments; i++)
                {
                    double u = i / (double)ArchCutSegments;
                    double x = width * (1.0 - u);
                    double y = spring + rise * Math.Sin(Math.PI * u);
                    path.AddLine(path.GetLastPoint(), map(x, y));
                }
                return;
            }
            double cx = width * 0.5;
            double centerX = cx;
            double centerY = spring - (radius - rise);
            double startAngle = Math.Atan2(spring - centerY, width - centerX);
            double endAngle = Math.Atan2(spring - centerY, 0 - centerX);
            if (endAngle < startAngle) endAngle += 2 * Math.PI;
            for (int i = 1; i <= ArchCutSegments; i++)
            {
                double a = startAngle + (endAngle - startAngle) * (i / (double)ArchCutSegments);
                double x = centerX + radius * Math.Cos(a);
                double y = centerY + radius * Math.Sin(a);
                path.AddLine(path.GetLastPoint(), map(x, y));
            }
        }

        private static void DrawMuntins(Graphics g, StructuralArchWindowType t, double width, double height, Func<double, double, PointF> map, GraphicsPath clip, MuntinBarKind selectedKind, int selectedIndex)
        {
            if (t == null) return;
            // Both callers pass a clone, so EnsureSegs here only changes that copy.
            EnsureSegs(t);
            if (t.MuntinSegs == null || t.MuntinSegs.Count == 0) return;
            double barW = BarThickness(t, width);

            // Saving and restoring the graphics state keeps the shape clip from leaking into later
            // drawing, even if a fill throws.
            System.Drawing.Drawing2D.GraphicsState state = g.Save();
            try
            {
                if (clip != null) g.SetClip(clip);
                using (SolidBrush barBrush = new SolidBrush(Color.FromArgb(70, 80, 95)))
                using (SolidBrush selBrush = new SolidBrush(Color.FromArgb(210, 90, 40)))
                {
                    for (int i = 0; i < t.MuntinSegs.Count; i++)
                    {
                        StructuralArchMuntinSeg s = t.MuntinSegs[i];
                        if (s == null) continue;
                        // The highlight compares only the index, not selectedKind.
                        Brush b = (i == selectedIndex) ? selBrush : barBrush;
                        if (s.Vertical == 1)
                        {
                            double x0 = s.U * width;
                            // Each bar is a quad of BarThickness centred on its U line, running
                            // from A to B along the other axis. It is mapped corner by corner, so
                            // it follows a warped quad as well.
                            FillBarQuad(g, map, x0 - barW * 0.5, s.A * height, x0 + barW * 0.5, s.B * height, b);
                        }
                        else
                        {
                            double y0 = s.U * height;
                            FillBarQuad(g, map, s.A * width, y0 - barW * 0.5, s.B * width, y0 + barW * 0.5, b);
                        }
                    }
                }
            }
            finally
            {
                g.Restore(state);
            }
        }

        private static void FillBarQuad(Graphics g, Func<double, double, PointF> map, double x0, double y0, double x1, double y1, Brush brush)
        {
            PointF[] q = new[] { map(x0, y0), map(x1, y0), map(x1, y1), map(x0, y1) };
            g.FillPolygon(brush, q);
        }

        private static void DrawPreviewDims(Graphics g, Font font, Pen dimPen, Func<double, double, PointF> map, double width, double height, StructuralArchWindowType t)
        {
            // The width dimension runs 14 px below the sill line, with 3 px end ticks and a
            // centred two-decimal label.
            PointF p0 = map(0, 0);
            PointF p1 = map(width, 0);
            PointF p2 = map(0, height);
            float dy = p0.Y + 14;
            g.DrawLine(dimPen, p0.X, dy, p1.X, dy);
            g.DrawLine(dimPen, p0.X, dy - 3, p0.X, dy + 3);
            g.DrawLine(dimPen, p1.X, dy - 3, p1.X, dy + 3);
            string wLabel = width.ToString("0.00");
            SizeF wSize = g.MeasureString(wLabel, font);
            g.DrawString(wLabel, font, Brushes.DimGray, (p0.X + p1.X - wSize.Width) * 0.5f, dy + 2);

            // The height dimension runs 16 px left of the left jamb.
            float dx = p0.X - 16;
            g.DrawLine(dimPen, dx, p0.Y, dx, p2.Y);
            g.DrawLine(dimPen, dx - 3, p0.Y, dx + 3, p0.Y);
            g.DrawLine(dimPen, dx - 3, p2.Y, dx + 3, p2.Y);
            string hLabel = height.ToString("0.00");
            SizeF hSize = g.MeasureString(hLabel, font);
            System.Drawing.Drawing2D.GraphicsState state = g.Save();
            // Moves the origin beside the line and rotates by −90°, so the label reads bottom to
            // top, centred on the span.
            g.TranslateTransform(dx - 4 - hSize.Height, (p0.Y + p2.Y + hSize.Width) * 0.5f);
            g.RotateTransform(-90);
            g.DrawString(hLabel, font, Brushes.DimGray, 0, 0);
            g.Restore(state);

            // The sill label appears only for a positive sill height, 28 px below the sill line,
            // with its prefix chosen by Myglobals.TheLanguage.
            if (t.SillHeight > 0)
            {
                string sill = (Myglobals.TheLanguage == 1 ? "عتبة " : "Sill ") + t.SillHeight.ToString("0.00");
                g.DrawString(sill, font, Brushes.DimGray, p0.X, p0.Y + 28);
            }
        }
    }
}
