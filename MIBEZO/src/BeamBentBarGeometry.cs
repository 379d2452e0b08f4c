/*
 * Static geometry helpers that build, measure, query and edit a reinforcement bar stored as a
 * 1-based polyline in the PointXR/PointYR/PointZR arrays, with PointNumbers as the vertex count.
 * ReinforcementBarsD is handled only by copies, X shifts and read-only queries. Shape builders
 * (straight, hooked, bent-up, clamped) overwrite the vertices and Angel[1]/Angel[2], then call
 * FillPartLengths so PartLength matches the new segments. Most queries count a segment as
 * horizontal when its X change exceeds its Z change, and treat a vertical first or last segment at
 * the X extreme as an end hook. Hook editing strips hooks with CopyCoreWithoutEndHooks and re-adds
 * them. Split and merge walk segments up to a cut X and build a new bar through AppendPolyPoint
 * and FillBarFromPoints or SetEndHooks.
 */
using System;

namespace MIBEZO
{
    /// <summary>
    /// Editable polyline in the bar plane (X horizontal, Z vertical).
    /// Matches ETABS beam shells: straight bars use two points; 90° end hooks use four points.
    /// </summary>
    public static class BeamBentBarGeometry
    {
        /// <summary>
        /// Bound on vertices for the local 1-based work arrays here, which are sized MaxPoints + 1.
        /// It is also used by AppendPolyPoint, by CopyPolyline's slot copy and by the hook-count
        /// check in ApplyCoreWithOptionalEndHooks.
        /// </summary>
        public const int MaxPoints = 10;

        /// <summary>
        /// Default hook length in metres: twelve bar diameters with a floor of 0.15 m. For 16 mm
        /// this is 12*16/1000 = 0.192 m; for 10 mm the 0.12 m result is raised to 0.15 m.
        /// SetEndHooks falls back to it when no usable length is given.
        /// </summary>
        public static double HookLengthM(int diameterMm)
        {
            double L = Math.Max(12.0 * diameterMm / 1000.0, 0.15);
            return L;
        }

        /// <summary>
        /// Stores the 3D length of segment i (vertex i to vertex i+1) in PartLength[i] for i =
        /// 1..PointNumbers-1. The shape builders here call it after changing vertices so that
        /// PartLength stays in step with the polyline.
        /// </summary>
        public static void FillPartLengths(ReinforcementBars bar)
        {
            if (bar == null || bar.PointNumbers < 2) return;
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = bar.PointXR[i + 1] - bar.PointXR[i];
                double dy = bar.PointYR[i + 1] - bar.PointYR[i];
                double dz = bar.PointZR[i + 1] - bar.PointZR[i];
                bar.PartLength[i] = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }
            // The last vertex starts no segment, so its slot is zeroed rather than left holding a
            // length from an earlier, longer polyline.
            bar.PartLength[bar.PointNumbers] = 0;
        }

        /// <summary>Straight bar: both 90° hooks go up (+Z) for Kind 1, down (−Z) otherwise.</summary>
        public static void ApplyEndHooks90(ReinforcementBars bar, double hookLenM)
        {
            if (bar == null || bar.PointNumbers < 2) return;
            // Only the X of vertices 1 and 2 and the Y and Z of vertex 1 are read, so any later
            // vertices are dropped. The result is always four points: hook tip, run start, run
            // end, hook tip.
            double x1 = bar.PointXR[1];
            double x2 = bar.PointXR[2];
            double y = bar.PointYR[1];
            double zAxis = bar.PointZR[1];
            // X values are ordered so the left hook sits at the smaller X whichever way the bar
            // was drawn.
            if (x2 < x1) { double t = x1; x1 = x2; x2 = t; }
            // Hook lengths under 0.05 m, zero and negative included, are raised to 0.05 m so the
            // hook segment never collapses.
            if (hookLenM < 0.05) hookLenM = 0.05;

            // Kind 1 adds the hook length to the run's Z and every other Kind subtracts it, with
            // the same sign at both ends. Example: zAxis 0.05 and hook 0.2 give Kind 1 hook tips
            // at Z 0.25.
            double zLeft = bar.Kind == 1 ? zAxis + hookLenM : zAxis - hookLenM;
            double zRight = bar.Kind == 1 ? zAxis + hookLenM : zAxis - hookLenM;

            bar.PointNumbers = 4;
            bar.PointXR[1] = x1; bar.PointYR[1] = y; bar.PointZR[1] = zLeft;
            bar.PointXR[2] = x1; bar.PointYR[2] = y; bar.PointZR[2] = zAxis;
            bar.PointXR[3] = x2; bar.PointYR[3] = y; bar.PointZR[3] = zAxis;
            bar.PointXR[4] = x2; bar.PointYR[4] = y; bar.PointZR[4] = zRight;
            // Both angles at 90 mark two hooked ends; the one-hook shapes elsewhere use 90 and 0.
            bar.Angel[1] = 90;
            bar.Angel[2] = 90;
            FillPartLengths(bar);
        }

        /// <summary>
        /// Merged bar extended outside the beam (legacy crank removal): up/down 90° hooks outside xMin / xMax.
        /// Returns true if geometry was clamped.
        /// </summary>
        public static bool ClampOutsideEndsToHooks90(ReinforcementBars bar, double xMin, double xMax, double maxHookLen)
        {
            // Only a plain two-point bar is clamped; a bar that already has bends or hooks is left
            // alone and false is returned.
            if (bar == null || bar.PointNumbers != 2) return false;
            // A beam range of 0.05 m or less is refused outright.
            if (xMax <= xMin + 0.05) return false;
            double x1 = bar.PointXR[1], x2 = bar.PointXR[2];
            double y = bar.PointYR[1], zAxis = bar.PointZR[1];
            if (x2 < x1) { double t = x1; x1 = x2; x2 = t; }

            double leftOut = 0, rightOut = 0;
            // The overhang lengths become the hook lengths, and the 1e-6 tolerance keeps an end
            // lying on a beam limit from counting as overhanging. Example: xMin 0, xMax 5 and a
            // bar from -0.3 to 5.4 give leftOut 0.3, rightOut 0.4 and a run clipped to 0..5.
            if (x1 < xMin - 1e-6) { leftOut = xMin - x1; x1 = xMin; }
            if (x2 > xMax + 1e-6) { rightOut = x2 - xMax; x2 = xMax; }
            // Returns false when neither end overhangs by at least 0.1 mm, or when the clipped run
            // would be shorter than 0.05 m.
            if (leftOut < 1e-4 && rightOut < 1e-4) return false;
            if (x2 - x1 < 0.05) return false;

            // A positive maxHookLen caps each hook: in the example above, 0.25 caps both hooks to
            // 0.25. Zero or negative keeps the overhang lengths, and hooks below 0.05 m are then
            // raised to 0.05 m.
            if (maxHookLen > 0)
            {
                if (leftOut > maxHookLen) leftOut = maxHookLen;
                if (rightOut > maxHookLen) rightOut = maxHookLen;
            }
            if (leftOut > 0 && leftOut < 0.05) leftOut = 0.05;
            if (rightOut > 0 && rightOut < 0.05) rightOut = 0.05;

            // Kind 1 hooks add to Z and every other Kind subtracts, as in ApplyEndHooks90.
            bool up = bar.Kind == 1;
            bool hasLeft = leftOut > 1e-4;
            bool hasRight = rightOut > 1e-4;

            // Two overhangs give the four-point hooked shape. One overhang gives a three-point bar
            // hooked only at that end, with Angel[2] set to 0.
            if (hasLeft && hasRight)
            {
                double zLeft = up ? zAxis + leftOut : zAxis - leftOut;
                double zRight = up ? zAxis + rightOut : zAxis - rightOut;
                bar.PointNumbers = 4;
                bar.PointXR[1] = x1; bar.PointYR[1] = y; bar.PointZR[1] = zLeft;
                bar.PointXR[2] = x1; bar.PointYR[2] = y; bar.PointZR[2] = zAxis;
                bar.PointXR[3] = x2; bar.PointYR[3] = y; bar.PointZR[3] = zAxis;
                bar.PointXR[4] = x2; bar.PointYR[4] = y; bar.PointZR[4] = zRight;
                bar.Angel[1] = 90;
                bar.Angel[2] = 90;
            }
            else if (hasLeft)
            {
                double zLeftT = up ? zAxis + leftOut : zAxis - leftOut;
                bar.PointNumbers = 3;
                bar.PointXR[1] = x1; bar.PointYR[1] = y; bar.PointZR[1] = zLeftT;
                bar.PointXR[2] = x1; bar.PointYR[2] = y; bar.PointZR[2] = zAxis;
                bar.PointXR[3] = x2; bar.PointYR[3] = y; bar.PointZR[3] = zAxis;
                bar.Angel[1] = 90;
                bar.Angel[2] = 0;
            }
            else
            {
                // Right-only: the run comes first and the hook is the last segment, so
                // GetEndHookLengths later reads it as a right hook.
                double zRightT = up ? zAxis + rightOut : zAxis - rightOut;
                bar.PointNumbers = 3;
                bar.PointXR[1] = x1; bar.PointYR[1] = y; bar.PointZR[1] = zAxis;
                bar.PointXR[2] = x2; bar.PointYR[2] = y; bar.PointZR[2] = zAxis;
                bar.PointXR[3] = x2; bar.PointYR[3] = y; bar.PointZR[3] = zRightT;
                bar.Angel[1] = 90;
                bar.Angel[2] = 0;
            }

            FillPartLengths(bar);
            return true;
        }

        /// <summary>Bent-up bar: inclined run between zBot (short end) and zTop (long end), flat ends at xMin and xMax.
        /// <paramref name="riseStartX"/> is the X location where the 45° inclined segment begins.
        /// The rise length is |zTop − zBot| so 45° angles are preserved for any Z difference.</summary>
        public static void ApplyBentUp(ReinforcementBars bar, double zBot, double zTop, double riseStartX)
        {
            if (bar == null) return;
            // Only the X of vertices 1 and 2 and the Y of vertex 1 are read; the bar is rebuilt as
            // four points from them whatever shape it had before.
            double x1 = bar.PointXR[1], x2 = bar.PointXR[2];
            double y = bar.PointYR[1];
            if (x2 < x1) { double t = x1; x1 = x2; x2 = t; }

            // The incline's horizontal run equals its vertical rise, which keeps it at 45 degrees;
            // a rise under 0.05 m is raised to 0.05 m.
            double riseLen = Math.Abs(zBot - zTop);
            if (riseLen < 0.05) riseLen = 0.05;
            double runM = riseLen;

            // The incline is kept 0.05 m from each end. It is first pushed right of x1, then
            // pulled back so it ends by x2 - 0.05, but never left of x1 + 0.05. Example: x1 0, x2
            // 4, rise 0.5 and riseStartX 3.8 give riseStartX 3.45, so the incline runs from 3.45
            // to 3.95.
            if (riseStartX < x1 + 0.05) riseStartX = x1 + 0.05;
            if (riseStartX + runM > x2 - 0.05) riseStartX = Math.Max(x1 + 0.05, x2 - 0.05 - runM);

            double junctionLow = riseStartX;
            double junctionHigh = riseStartX + runM;

            bar.PointNumbers = 4;
            // The bar is flat at zBot from x1 to the incline start and flat at zTop from the
            // incline end to x2. Angel[1] 45 records the incline.
            bar.PointXR[1] = x1; bar.PointYR[1] = y; bar.PointZR[1] = zBot;
            bar.PointXR[2] = junctionLow; bar.PointYR[2] = y; bar.PointZR[2] = zBot;
            bar.PointXR[3] = junctionHigh; bar.PointYR[3] = y; bar.PointZR[3] = zTop;
            bar.PointXR[4] = x2; bar.PointYR[4] = y; bar.PointZR[4] = zTop;
            bar.Angel[1] = 45;
            bar.Angel[2] = 0;
            FillPartLengths(bar);
        }

        /// <summary>Single horizontal segment from x1 to x2 at elevation z (straight bars / detailing before bent-up).</summary>
        public static void ApplyStraight(ReinforcementBars bar, double x1, double x2, double y, double z)
        {
            if (bar == null) return;
            // Overwrites any previous shape with two points and clears both angles. x1 and x2 are
            // used in the given order, unlike ApplyStraightWithOptionalEndHooks, which sorts them.
            bar.PointNumbers = 2;
            bar.PointXR[1] = x1; bar.PointYR[1] = y; bar.PointZR[1] = z;
            bar.PointXR[2] = x2; bar.PointYR[2] = y; bar.PointZR[2] = z;
            bar.Angel[1] = 0;
            bar.Angel[2] = 0;
            FillPartLengths(bar);
        }

        /// <summary>
        /// Copies the vertex count, X, Z, diameter and Kind into a ReinforcementBarsD and puts
        /// every vertex at Y = yFace. Slots of dst beyond PointNumbers keep their old values.
        /// </summary>
        public static void CopyPolylineToBarD(ReinforcementBars src, ReinforcementBarsD dst, double yFace)
        {
            if (src == null || dst == null) return;
            dst.PointNumbers = src.PointNumbers;
            dst.Diameter = src.Diameter;
            dst.Kind = src.Kind;
            for (int i = 1; i <= src.PointNumbers; i++)
            {
                dst.PointXR[i] = src.PointXR[i];
                dst.PointYR[i] = yFace;
                dst.PointZR[i] = src.PointZR[i];
            }
        }

        /// <summary>
        /// Copies the vertex count, all MaxPoints vertex slots with their PartLength values, and
        /// both angles. Kind, diameter and the other fields of dst are left as they were.
        /// </summary>
        public static void CopyPolyline(ReinforcementBars src, ReinforcementBars dst)
        {
            if (src == null || dst == null) return;
            dst.PointNumbers = src.PointNumbers;
            for (int i = 1; i <= MaxPoints; i++)
            {
                dst.PointXR[i] = src.PointXR[i];
                dst.PointYR[i] = src.PointYR[i];
                dst.PointZR[i] = src.PointZR[i];
                dst.PartLength[i] = src.PartLength[i];
            }
            dst.Angel[1] = src.Angel[1];
            dst.Angel[2] = src.Angel[2];
        }

        /// <summary>Arc length (3D) over all editable vertices.</summary>
        public static double PolylineLength3D(ReinforcementBars bar)
        {
            if (bar == null || bar.PointNumbers < 2) return 0;
            double L = 0;
            // Sum of all segment lengths, hooks and inclines included. A hooked bar with a 5 m run
            // and two 0.2 m hooks gives 5.4.
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = bar.PointXR[i + 1] - bar.PointXR[i];
                double dy = bar.PointYR[i + 1] - bar.PointYR[i];
                double dz = bar.PointZR[i + 1] - bar.PointZR[i];
                L += Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }
            return L;
        }

        /// <summary>Horizontal extent of the editable vertices (bar column length in ARM).</summary>
        public static double PolylineLengthX(ReinforcementBars bar)
        {
            // Only the X extent is measured, so vertical hooks add nothing: the hooked bar above
            // gives 5.
            if (bar == null || bar.PointNumbers < 2) return 0;
            double xMin = bar.PointXR[1], xMax = bar.PointXR[1];
            for (int i = 2; i <= bar.PointNumbers; i++)
            {
                if (bar.PointXR[i] < xMin) xMin = bar.PointXR[i];
                if (bar.PointXR[i] > xMax) xMax = bar.PointXR[i];
            }
            return Math.Abs(xMax - xMin);
        }

        /// <summary>
        /// Minimum and maximum X over the vertices. Both are 0 for a null or empty bar, which
        /// cannot be told apart from a bar lying at X 0.
        /// </summary>
        public static void GetXRange(ReinforcementBars bar, out double xMin, out double xMax)
        {
            xMin = xMax = 0;
            if (bar == null || bar.PointNumbers < 1) return;
            xMin = bar.PointXR[1]; xMax = bar.PointXR[1];
            for (int i = 2; i <= bar.PointNumbers; i++)
            {
                if (bar.PointXR[i] < xMin) xMin = bar.PointXR[i];
                if (bar.PointXR[i] > xMax) xMax = bar.PointXR[i];
            }
        }

        /// <summary>
        /// The same scan for a ReinforcementBarsD.
        /// </summary>
        public static void GetXRange(ReinforcementBarsD bar, out double xMin, out double xMax)
        {
            xMin = xMax = 0;
            if (bar == null || bar.PointNumbers < 1) return;
            xMin = bar.PointXR[1]; xMax = bar.PointXR[1];
            for (int i = 2; i <= bar.PointNumbers; i++)
            {
                if (bar.PointXR[i] < xMin) xMin = bar.PointXR[i];
                if (bar.PointXR[i] > xMax) xMax = bar.PointXR[i];
            }
        }

        /// <summary>Longitudinal run of the bar plane covers beam coordinate x (not hooks / bent-up detail).</summary>
        public static bool LongitudinalCoversX(ReinforcementBars bar, double x, double tol = 0.0)
        {
            if (bar == null || bar.PointNumbers < 2) return false;
            // x1 and x2 from GetLongitudinalRun are the bar's full X range. tol widens it on both
            // sides, so x = 5.1 with tol 0.15 counts as covered by a bar ending at 5.
            GetLongitudinalRun(bar, out double x1, out double x2, out _);
            return x + tol >= x1 && x - tol <= x2;
        }

        /// <summary>
        /// The same test on a ReinforcementBarsD, which needs only one vertex.
        /// </summary>
        public static bool LongitudinalCoversX(ReinforcementBarsD bar, double x, double tol = 0.0)
        {
            if (bar == null || bar.PointNumbers < 1) return false;
            GetXRange(bar, out double x1, out double x2);
            return x + tol >= x1 && x - tol <= x2;
        }

        /// <summary>Z of the longest horizontal segment.</summary>
        public static double LongitudinalZ(ReinforcementBarsD bar)
        {
            if (bar == null || bar.PointNumbers < 1) return 0;
            // bestRun starts at -1, so the first mostly horizontal segment always replaces it. A
            // segment counts only when its X change exceeds its Z change by 1e-4, and the longest
            // one wins.
            double bestRun = -1;
            double zRun = bar.PointZR[1];
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = Math.Abs(bar.PointXR[i + 1] - bar.PointXR[i]);
                double dz = Math.Abs(bar.PointZR[i + 1] - bar.PointZR[i]);
                if (dx > dz + 1e-4 && dx > bestRun)
                {
                    bestRun = dx;
                    // The start vertex's Z is used, so for a slightly inclined winner this is the
                    // Z at its first end.
                    zRun = bar.PointZR[i];
                }
            }
            // With no mostly horizontal segment, the Z of vertex 2 is returned, or of vertex 1
            // when there is only one point.
            if (bestRun >= 0) return zRun;
            if (bar.PointNumbers >= 2) return bar.PointZR[Math.Min(2, bar.PointNumbers)];
            return bar.PointZR[1];
        }

        /// <summary>Z on the first segment that spans x (linear interpolation).</summary>
        public static double ZAtX(ReinforcementBarsD bar, double x)
        {
            if (bar == null || bar.PointNumbers < 1) return 0;
            if (bar.PointNumbers == 1) return bar.PointZR[1];
            // Scans in vertex order and returns on the first segment whose X span contains x
            // within 1e-9, so at a shared X the earlier segment decides. Example: a segment from
            // (0, 0.05) to (1, 0.55) at x = 0.4 gives u = 0.4 and Z = 0.25.
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double xa = bar.PointXR[i], xb = bar.PointXR[i + 1];
                double za = bar.PointZR[i], zb = bar.PointZR[i + 1];
                double segMinX = Math.Min(xa, xb), segMaxX = Math.Max(xa, xb);
                if (x + 1e-9 < segMinX || x - 1e-9 > segMaxX) continue;
                // A vertical segment returns the Z of its start. At the left end of a hooked bar,
                // x = x1 therefore gives the hook tip, not the run.
                if (Math.Abs(xb - xa) < 1e-9) return za;
                double u = (x - xa) / (xb - xa);
                return za + u * (zb - za);
            }
            // When x lies outside every segment, the Z of the longest horizontal run is used
            // instead.
            return LongitudinalZ(bar);
        }

        /// <summary>
        /// Same interpolation for ReinforcementBars. Outside the bar, the fallback is the Z from
        /// GetLongitudinalRun, which takes the first mostly horizontal segment rather than the
        /// longest.
        /// </summary>
        public static double ZAtX(ReinforcementBars bar, double x)
        {
            if (bar == null || bar.PointNumbers < 1) return 0;
            if (bar.PointNumbers == 1) return bar.PointZR[1];
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double xa = bar.PointXR[i], xb = bar.PointXR[i + 1];
                double za = bar.PointZR[i], zb = bar.PointZR[i + 1];
                double segMinX = Math.Min(xa, xb), segMaxX = Math.Max(xa, xb);
                if (x + 1e-9 < segMinX || x - 1e-9 > segMaxX) continue;
                if (Math.Abs(xb - xa) < 1e-9) return za;
                double u = (x - xa) / (xb - xa);
                return za + u * (zb - za);
            }
            GetLongitudinalRun(bar, out _, out _, out double zRun);
            return zRun;
        }

        /// <summary>Z at x on the longest non-vertical segment spanning x; falls back to <see cref="ZAtX(ReinforcementBars, double)"/>.</summary>
        public static double HorizontalZAtX(ReinforcementBars bar, double x)
        {
            if (bar == null || bar.PointNumbers < 1) return 0;
            if (bar.PointNumbers == 1) return bar.PointZR[1];
            // NaN marks that no non-vertical segment has covered x yet.
            double bestZ = double.NaN;
            double bestLen = -1;
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double xa = bar.PointXR[i], xb = bar.PointXR[i + 1];
                double za = bar.PointZR[i], zb = bar.PointZR[i + 1];
                double len = Math.Abs(xb - xa);
                // Segments spanning less than 1e-4 in X, such as hooks and vertical drops, are
                // skipped. At x = x1 of a hooked bar this returns the run's Z where ZAtX would
                // give the hook tip. Among covering segments the widest X span wins, so at their
                // junction an incline loses to a longer flat run.
                if (len < 1e-4) continue;
                double segMinX = Math.Min(xa, xb), segMaxX = Math.Max(xa, xb);
                if (x + 1e-9 < segMinX || x - 1e-9 > segMaxX) continue;
                double u = (x - xa) / (xb - xa);
                double z = za + u * (zb - za);
                if (len > bestLen)
                {
                    bestLen = len;
                    bestZ = z;
                }
            }
            if (!double.IsNaN(bestZ)) return bestZ;
            // Reached only when x lies outside every non-vertical segment.
            return ZAtX(bar, x);
        }

        public static bool IsTopLayerAtX(ReinforcementBars bar, double x, double sectionHeightM)
        {
            if (bar == null) return false;
            // Without a usable height, Kind 1 alone decides. Otherwise the bar is top when its Z
            // at x is at most half the height, so smaller Z is nearer the top: in a 0.6 m section,
            // Z 0.05 is top and Z 0.55 is not.
            if (sectionHeightM < 1e-6) return bar.Kind == 1;
            double z = HorizontalZAtX(bar, x);
            return z <= 0.5 * sectionHeightM;
        }

        /// <summary>Kind 1/2 bar with inclined segments or horizontal runs at different levels.</summary>
        public static bool IsBentDetailingBar(ReinforcementBars bar)
        {
            if (bar == null) return false;
            // Kinds other than 1 and 2 never count. A bar that fails IsMergeableLongitudinal
            // counts at once; this covers any segment with both X and Z change, and also a bar
            // with fewer than two vertices.
            if (bar.Kind != 1 && bar.Kind != 2) return false;
            if (!IsMergeableLongitudinal(bar)) return true;
            double runZ = double.NaN;
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = Math.Abs(bar.PointXR[i + 1] - bar.PointXR[i]);
                double dz = Math.Abs(bar.PointZR[i + 1] - bar.PointZR[i]);
                // Only mostly horizontal segments are compared. If a segment's start Z differs
                // from the first one's by more than 0.08 m, the bar has runs at different levels.
                // Vertical hooks are skipped, so a plain hooked straight bar returns false.
                if (dx <= dz + 1e-3) continue;
                double z = bar.PointZR[i];
                if (double.IsNaN(runZ)) runZ = z;
                else if (Math.Abs(z - runZ) > 0.08) return true;
            }
            return false;
        }

        /// <summary>
        /// Minimum and maximum Z over all vertices, with zeros for a null or empty bar.
        /// </summary>
        public static void GetZRange(ReinforcementBars bar, out double zMin, out double zMax)
        {
            zMin = zMax = 0;
            if (bar == null || bar.PointNumbers < 1) return;
            zMin = bar.PointZR[1]; zMax = bar.PointZR[1];
            for (int i = 2; i <= bar.PointNumbers; i++)
            {
                if (bar.PointZR[i] < zMin) zMin = bar.PointZR[i];
                if (bar.PointZR[i] > zMax) zMax = bar.PointZR[i];
            }
        }

        /// <summary>
        /// Z span with a 0.15 m floor, so a flat bar still reports 0.15.
        /// </summary>
        public static double ZExtentM(ReinforcementBars bar)
        {
            GetZRange(bar, out double zMin, out double zMax);
            double extent = zMax - zMin;
            return extent < 0.15 ? 0.15 : extent;
        }

        /// <summary>
        /// How far the bar reaches past its run toward larger Z. Bent bars report the whole Z span
        /// from ZExtentM. Others report zMax minus the run Z: a Kind 1 bar at Z 0.05 with 0.2 m
        /// hooks gives 0.2, and a Kind 2 bar, whose hooks go to smaller Z, gives 0.
        /// </summary>
        public static double StripDownwardExtentM(ReinforcementBars bar)
        {
            if (bar == null || bar.PointNumbers < 2) return 0;
            if (IsBentDetailingBar(bar)) return ZExtentM(bar);
            GetLongitudinalRun(bar, out _, out _, out double zRun);
            GetZRange(bar, out _, out double zMax);
            double down = zMax - zRun;
            return down > 0 ? down : 0;
        }

        /// <summary>
        /// Mirror of the downward extent toward smaller Z. Bent bars report 0 here because the
        /// downward value already holds their whole span.
        /// </summary>
        public static double StripUpwardExtentM(ReinforcementBars bar)
        {
            if (bar == null || bar.PointNumbers < 2) return 0;
            if (IsBentDetailingBar(bar)) return 0;
            GetLongitudinalRun(bar, out _, out _, out double zRun);
            GetZRange(bar, out double zMin, out _);
            double up = zRun - zMin;
            return up > 0 ? up : 0;
        }

        /// <summary>ARM clearance for 2D / 3D detailing collision (Y = elevation in ARM local).</summary>
        public static double DetailingBandEndY(ReinforcementBars bar)
        {
            // Bands are measured from the Y of vertex 1. A band runs from that Y minus the upward
            // extent to that Y plus the downward extent.
            if (bar == null) return 0;
            return bar.PointYR[1] + StripDownwardExtentM(bar);
        }

        public static double DetailingBandStartY(ReinforcementBars bar)
        {
            if (bar == null) return 0;
            return bar.PointYR[1] - StripUpwardExtentM(bar);
        }

        /// <summary>True when ARM detailing strips overlap in Y and must avoid each other in X.</summary>
        public static bool DetailingBandsOverlap(ReinforcementBars a, ReinforcementBars b, double clearance = 0.15)
        {
            if (a == null || b == null) return false;
            // Each band is padded by clearance at both ends and the padded intervals must overlap
            // strictly, so bands closer than twice the clearance collide. Example: bands 1.0–1.2
            // and 1.4–1.5 with 0.15 give 1.35 > 1.25, so they overlap.
            double aLo = DetailingBandStartY(a) - clearance;
            double aHi = DetailingBandEndY(a) + clearance;
            double bLo = DetailingBandStartY(b) - clearance;
            double bHi = DetailingBandEndY(b) + clearance;
            return aLo < bHi && aHi > bLo;
        }

        /// <summary>Vertical gap below <paramref name="obstacle"/> so <paramref name="moving"/> clears its ARM strip.</summary>
        public static double DetailingYClearBelow(ReinforcementBars obstacle, ReinforcementBars moving, double clearance, double extraGap)
        {
            if (obstacle == null || moving == null) return 0;
            // Returns a Y for the moving bar's vertex 1, not a distance. Its band start then sits
            // 2*clearance, plus any positive extraGap, past the obstacle's band end. With the same
            // clearance in DetailingBandsOverlap the padded ends then meet exactly, so the bands
            // no longer overlap. A negative extraGap is ignored.
            return DetailingBandEndY(obstacle) + StripUpwardExtentM(moving) + 2.0 * clearance + (extraGap > 0 ? extraGap : 0);
        }

        public static bool XRangesOverlap(ReinforcementBars a, ReinforcementBars b)
        {
            if (a == null || b == null) return false;
            GetXRange(a, out double aMin, out double aMax);
            GetXRange(b, out double bMin, out double bMax);
            // An inclusive test, so bars that only touch at one X count as overlapping.
            return aMin <= bMax && bMin <= aMax;
        }

        public static bool IsMergeableLongitudinal(ReinforcementBars bar)
        {
            if (bar == null || bar.PointNumbers < 2) return false;
            // Kind 3 bars qualify only as two-point straights. Kind 1 and 2 bars qualify when
            // every segment is axis-aligned in X–Z, so hooks and steps pass but any inclined
            // segment fails. Y is not checked, and other kinds never qualify.
            if (bar.Kind == 3)
                return bar.PointNumbers == 2;
            if (bar.Kind != 1 && bar.Kind != 2) return false;
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = Math.Abs(bar.PointXR[i + 1] - bar.PointXR[i]);
                double dz = Math.Abs(bar.PointZR[i + 1] - bar.PointZR[i]);
                if (dx > 1e-4 && dz > 1e-4) return false;
            }
            return true;
        }

        public static void GetLongitudinalRun(ReinforcementBars bar, out double x1, out double x2, out double zRun)
        {
            x1 = x2 = zRun = 0;
            if (bar == null || bar.PointNumbers < 1) return;
            // x1 and x2 are the full X range, hook positions included.
            GetXRange(bar, out x1, out x2);
            zRun = bar.PointZR[1];
            // zRun is the start Z of the first mostly horizontal segment in vertex order, not the
            // longest one. For a left-hooked bar segment 1 is vertical, so the Z of vertex 2, the
            // run, is used.
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = Math.Abs(bar.PointXR[i + 1] - bar.PointXR[i]);
                double dz = Math.Abs(bar.PointZR[i + 1] - bar.PointZR[i]);
                if (dx > dz + 1e-4)
                {
                    zRun = bar.PointZR[i];
                    return;
                }
            }
            // With no mostly horizontal segment, the Z of vertex 2 is the fallback.
            if (bar.PointNumbers >= 2) zRun = bar.PointZR[Math.Min(2, bar.PointNumbers)];
        }

        /// <summary>Lower horizontal chord of a U (add) or bent-up plane; false if no horizontal segment found.</summary>
        public static bool TryGetLongBottomChordZ(ReinforcementBars bar, out double zBottom, out double length)
        {
            zBottom = 0;
            length = 0;
            if (bar == null || bar.PointNumbers < 2) return false;
            double bestLen = -1;
            double bestZ = 0;
            // lowestPlaneZ ends up as the largest mid-Z among the mostly horizontal segments.
            double lowestPlaneZ = double.MinValue;
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = bar.PointXR[i + 1] - bar.PointXR[i];
                double dy = bar.PointYR[i + 1] - bar.PointYR[i];
                double dz = bar.PointZR[i + 1] - bar.PointZR[i];
                if (Math.Abs(dx) <= Math.Abs(dz) + 1e-4) continue;
                double segZ = 0.5 * (bar.PointZR[i] + bar.PointZR[i + 1]);
                if (segZ > lowestPlaneZ) lowestPlaneZ = segZ;
            }
            // Without any mostly horizontal segment the result is false, with zeros in the
            // outputs.
            if (lowestPlaneZ == double.MinValue) return false;
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = bar.PointXR[i + 1] - bar.PointXR[i];
                double dy = bar.PointYR[i + 1] - bar.PointYR[i];
                double dz = bar.PointZR[i + 1] - bar.PointZR[i];
                if (Math.Abs(dx) <= Math.Abs(dz) + 1e-4) continue;
                double segZ = 0.5 * (bar.PointZR[i] + bar.PointZR[i + 1]);
                // The second pass keeps horizontal segments whose mid-Z is within 0.015 m of that
                // value and returns the longest one's mid-Z and 3D length. Example: chords at
                // mid-Z 0.05, 0.545 (length 4) and 0.55 (length 3) give 0.545 and 4.
                if (segZ < lowestPlaneZ - 0.015) continue;
                double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (len > bestLen)
                {
                    bestLen = len;
                    bestZ = segZ;
                }
            }
            if (bestLen < 0) return false;
            zBottom = bestZ;
            length = bestLen;
            return true;
        }

        /// <summary>Upper horizontal chord on the top (flipped U) plane; parallel to bottom rebar.</summary>
        public static bool TryGetUpperHorizontalChordZ(ReinforcementBars bar, out double zUpper, out double length)
        {
            zUpper = 0;
            length = 0;
            if (bar == null || bar.PointNumbers < 2) return false;
            double bestLen = -1;
            double bestZ = 0;
            // Mirror of TryGetLongBottomChordZ: highestPlaneZ becomes the smallest mid-Z, and the
            // longest horizontal segment within 0.015 m above it is returned.
            double highestPlaneZ = double.MaxValue;
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = bar.PointXR[i + 1] - bar.PointXR[i];
                double dz = bar.PointZR[i + 1] - bar.PointZR[i];
                if (Math.Abs(dx) <= Math.Abs(dz) + 1e-4) continue;
                double segZ = 0.5 * (bar.PointZR[i] + bar.PointZR[i + 1]);
                if (segZ < highestPlaneZ) highestPlaneZ = segZ;
            }
            if (highestPlaneZ == double.MaxValue) return false;
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = bar.PointXR[i + 1] - bar.PointXR[i];
                double dy = bar.PointYR[i + 1] - bar.PointYR[i];
                double dz = bar.PointZR[i + 1] - bar.PointZR[i];
                if (Math.Abs(dx) <= Math.Abs(dz) + 1e-4) continue;
                double segZ = 0.5 * (bar.PointZR[i] + bar.PointZR[i + 1]);
                if (segZ > highestPlaneZ + 0.015) continue;
                double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (len > bestLen)
                {
                    bestLen = len;
                    bestZ = segZ;
                }
            }
            if (bestLen < 0) return false;
            zUpper = bestZ;
            length = bestLen;
            return true;
        }

        /// <summary>Move bent-up ends that sit on the lower horizontal with the upper chord when Add leg changes.</summary>
        public static void ShiftUpperSideZ(double[] zr, int n, double zUpper, double zBottom, double dz)
        {
            // Every vertex at or below the midpoint of zUpper and zBottom moves by dz; vertices
            // past the midpoint stay. With zUpper 0.05 and zBottom 0.55 the threshold is 0.30, so
            // the 0.05 chord moves and the 0.55 chord does not. A dz under 1e-9 does nothing.
            if (zr == null || n < 1 || Math.Abs(dz) < 1e-9) return;
            double mid = 0.5 * (zUpper + zBottom);
            for (int i = 1; i <= n; i++)
            {
                if (zr[i] <= mid + 1e-6) zr[i] += dz;
            }
        }

        public static bool HasMultiLevelHorizontalChords(ReinforcementBars bar)
        {
            // Needs at least four vertices. Returns true when two or more mostly horizontal
            // segments have mid-Z values spread by more than 0.02 m. AdjustEndsLength uses it to
            // keep such bars off its straight-rebuild path.
            if (bar == null || bar.PointNumbers < 4) return false;
            double zMin = double.MaxValue, zMax = double.MinValue;
            int horizCount = 0;
            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double dx = Math.Abs(bar.PointXR[i + 1] - bar.PointXR[i]);
                double dz = Math.Abs(bar.PointZR[i + 1] - bar.PointZR[i]);
                if (dx <= dz + 1e-4) continue;
                double segZ = 0.5 * (bar.PointZR[i] + bar.PointZR[i + 1]);
                if (segZ < zMin) zMin = segZ;
                if (segZ > zMax) zMax = segZ;
                horizCount++;
            }
            return horizCount >= 2 && (zMax - zMin) > 0.02;
        }

        public static void ShiftAllZ(double[] zr, int n, double dz)
        {
            if (zr == null || n < 1 || Math.Abs(dz) < 1e-9) return;
            // Moves every vertex 1..n by dz, unlike ShiftUpperSideZ and ShiftHomeFaceZ, which move
            // only one side.
            for (int i = 1; i <= n; i++) zr[i] += dz;
        }

        /// <summary>Upward / downward projection of an end hook or Z drop behind the rebar plane (ARM strip depth).</summary>
        public static void GetEndHookLengths(ReinforcementBars bar, out double leftHook, out double rightHook)
        {
            leftHook = rightHook = 0;
            // Needs three vertices, so a two-point bar never reports a hook even when it is
            // vertical. A left hook is a first segment with no X change and some Z change whose
            // vertex 1 sits at the minimum X; its length is that Z change.
            if (bar == null || bar.PointNumbers < 3) return;
            GetXRange(bar, out double x1, out double x2);
            double dx = Math.Abs(bar.PointXR[2] - bar.PointXR[1]);
            double dVert = Math.Abs(bar.PointZR[2] - bar.PointZR[1]);
            if (dx <= 1e-4 && dVert > 1e-4 && Math.Abs(bar.PointXR[1] - x1) <= 1e-4)
                leftHook = dVert;

            int last = bar.PointNumbers;
            dx = Math.Abs(bar.PointXR[last] - bar.PointXR[last - 1]);
            dVert = Math.Abs(bar.PointZR[last] - bar.PointZR[last - 1]);
            // The right hook uses the same test on the last segment, at the maximum X.
            if (dx <= 1e-4 && dVert > 1e-4 && Math.Abs(bar.PointXR[last] - x2) <= 1e-4)
                rightHook = dVert;
        }

        /// <summary>Copy bar vertices excluding end hooks; returns the vertex count.</summary>
        public static int CopyCoreWithoutEndHooks(ReinforcementBars bar, double[] xr, double[] yr, double[] zr)
        {
            if (bar == null || bar.PointNumbers < 1) return 0;
            GetEndHookLengths(bar, out double leftH, out double rightH);
            // Drops vertex 1 for a left hook and the last vertex for a right hook. The caller's
            // arrays are 1-based and need MaxPoints + 1 slots. Example: a four-point hooked bar
            // yields its two run vertices.
            int start = leftH > 1e-4 ? 2 : 1;
            int end = rightH > 1e-4 ? bar.PointNumbers - 1 : bar.PointNumbers;
            // If dropping both hooks would leave no vertex, the whole polyline is copied instead.
            if (end < start) { start = 1; end = bar.PointNumbers; }
            int n = 0;
            for (int i = start; i <= end; i++)
            {
                n++;
                if (n > MaxPoints) break;
                xr[n] = bar.PointXR[i];
                yr[n] = bar.PointYR[i];
                zr[n] = bar.PointZR[i];
            }
            return n;
        }

        /// <summary>
        /// Chooses the Z direction of a new hook at one end of the core. When the core spans more
        /// than 0.05 m in Z, an end in the smaller-Z half gets +1 and an end in the larger-Z half
        /// gets -1, so the hook points toward the other level. Example: a core from Z 0.05 to 0.55
        /// gives +1 at the 0.05 end and -1 at the 0.55 end. Flat cores fall back to Kind: +1 for
        /// Kind 1, -1 otherwise.
        /// </summary>
        private static double HookIntoSignAtEnd(int kind, double zEnd, double[] zr, int n)
        {
            if (n < 1) return kind == 1 ? 1.0 : -1.0;
            double zLo = zr[1], zHi = zr[1];
            for (int i = 2; i <= n; i++)
            {
                if (zr[i] < zLo) zLo = zr[i];
                if (zr[i] > zHi) zHi = zr[i];
            }
            if (zHi - zLo > 0.05)
                return zEnd <= 0.5 * (zLo + zHi) ? 1.0 : -1.0;
            return kind == 1 ? 1.0 : -1.0;
        }

        /// <summary>Optional end hooks: either left, right, both, or none. Zero length = no hook.</summary>
        /// <param name="leftHook">Vertical drop from the first point (0 = none).</param>
        /// <param name="rightHook">Vertical drop from the last point (0 = none).</param>
        public static void ApplyCoreWithOptionalEndHooks(ReinforcementBars bar, double[] xr, double[] yr, double[] zr,
            int n, double leftHook, double rightHook)
        {
            if (bar == null || n < 2) return;
            // Hook lengths between 1e-4 and 0.05 m are raised to 0.05 m; 1e-4 or less means no
            // hook.
            if (leftHook > 1e-4 && leftHook < 0.05) leftHook = 0.05;
            if (rightHook > 1e-4 && rightHook < 0.05) rightHook = 0.05;

            bool addL = leftHook > 1e-4;
            bool addR = rightHook > 1e-4;
            int total = n + (addL ? 1 : 0) + (addR ? 1 : 0);
            // If the hooks would push the vertex count past MaxPoints, both are dropped and only
            // the core is written.
            if (total > MaxPoints)
            {
                addL = addR = false;
                leftHook = rightHook = 0;
                total = n;
            }

            int kind = bar.Kind;
            int pi = 0;
            if (addL)
            {
                // Each hook vertex repeats the end vertex's X and Y and offsets its Z by the hook
                // length, in the direction from HookIntoSignAtEnd.
                double sL = HookIntoSignAtEnd(kind, zr[1], zr, n);
                pi++;
                bar.PointXR[pi] = xr[1]; bar.PointYR[pi] = yr[1]; bar.PointZR[pi] = zr[1] + sL * leftHook;
            }
            for (int i = 1; i <= n; i++)
            {
                pi++;
                bar.PointXR[pi] = xr[i];
                bar.PointYR[pi] = yr[i];
                bar.PointZR[pi] = zr[i];
            }
            if (addR)
            {
                double sR = HookIntoSignAtEnd(kind, zr[n], zr, n);
                pi++;
                bar.PointXR[pi] = xr[n]; bar.PointYR[pi] = yr[n]; bar.PointZR[pi] = zr[n] + sR * rightHook;
            }
            bar.PointNumbers = pi;
            // Two-point cores get Angel[1] 90 for any hook, and Angel[2] 90 only for two hooks,
            // else 0. Longer cores keep Angel[1] and get Angel[2] 90 when any hook is added. With
            // no hook the angles are left as they were.
            if (n <= 2)
            {
                bar.Angel[1] = (addL || addR) ? 90 : bar.Angel[1];
                bar.Angel[2] = (addL && addR) ? 90 : ((addR || addL) ? 0 : bar.Angel[2]);
            }
            else if (addL || addR)
            {
                bar.Angel[2] = 90;
            }
            FillPartLengths(bar);
        }

        /// <summary>Straight bar with optional 90° hooks at either or both ends.</summary>
        public static void ApplyStraightWithOptionalEndHooks(ReinforcementBars bar, double x1, double x2, double y,
            double z, double leftHook, double rightHook)
        {
            if (bar == null) return;
            if (x2 < x1) { double t = x1; x1 = x2; x2 = t; }
            // The plain straight is written first, so when both hooks are near zero the bar stays
            // as two points and the method returns.
            ApplyStraight(bar, x1, x2, y, z);
            if (leftHook < 1e-4 && rightHook < 1e-4) return;

            if (leftHook > 1e-4 && leftHook < 0.05) leftHook = 0.05;
            if (rightHook > 1e-4 && rightHook < 0.05) rightHook = 0.05;

            // Unlike ApplyCoreWithOptionalEndHooks, hook direction here follows only Kind: Kind 1
            // adds the hook length to Z, others subtract it.
            bool up = bar.Kind == 1;
            bool hasL = leftHook > 1e-4;
            bool hasR = rightHook > 1e-4;

            if (hasL && hasR)
            {
                double zHookL = up ? z + leftHook : z - leftHook;
                double zHookR = up ? z + rightHook : z - rightHook;
                bar.PointNumbers = 4;
                bar.PointXR[1] = x1; bar.PointYR[1] = y; bar.PointZR[1] = zHookL;
                bar.PointXR[2] = x1; bar.PointYR[2] = y; bar.PointZR[2] = z;
                bar.PointXR[3] = x2; bar.PointYR[3] = y; bar.PointZR[3] = z;
                bar.PointXR[4] = x2; bar.PointYR[4] = y; bar.PointZR[4] = zHookR;
                bar.Angel[1] = 90;
                bar.Angel[2] = 90;
            }
            else if (hasL)
            {
                double zH = up ? z + leftHook : z - leftHook;
                bar.PointNumbers = 3;
                bar.PointXR[1] = x1; bar.PointYR[1] = y; bar.PointZR[1] = zH;
                bar.PointXR[2] = x1; bar.PointYR[2] = y; bar.PointZR[2] = z;
                bar.PointXR[3] = x2; bar.PointYR[3] = y; bar.PointZR[3] = z;
                bar.Angel[1] = 90;
                bar.Angel[2] = 0;
            }
            else
            {
                double zH = up ? z + rightHook : z - rightHook;
                bar.PointNumbers = 3;
                bar.PointXR[1] = x1; bar.PointYR[1] = y; bar.PointZR[1] = z;
                bar.PointXR[2] = x2; bar.PointYR[2] = y; bar.PointZR[2] = z;
                bar.PointXR[3] = x2; bar.PointYR[3] = y; bar.PointZR[3] = zH;
                bar.Angel[1] = 90;
                bar.Angel[2] = 0;
            }
            FillPartLengths(bar);
        }

        public static void SetEndHooks(ReinforcementBars bar, bool left, bool right, double hookLenM = 0,
            double leftLenM = 0, double rightLenM = 0)
        {
            if (bar == null) return;
            // Only Kind 1 and 2 bars are changed.
            if (bar.Kind != 1 && bar.Kind != 2) return;
            GetEndHookLengths(bar, out double oldLeft, out double oldRight);
            // A hookLenM below 0.05, including the default 0, is replaced by HookLengthM of the
            // bar's diameter.
            if (hookLenM < 0.05) hookLenM = HookLengthM(bar.Diameter);
            // For each requested end, an explicit length above 1e-4 wins, then an existing hook's
            // length is kept, then the default is used. An end not requested gets 0, which removes
            // its hook. Example: left requested with leftLenM 0 and an existing 0.3 m left hook
            // keeps 0.3.
            if (left)
            {
                if (leftLenM > 1e-4) oldLeft = leftLenM;
                else if (oldLeft < 1e-4) oldLeft = hookLenM;
            }
            else
                oldLeft = 0;
            if (right)
            {
                if (rightLenM > 1e-4) oldRight = rightLenM;
                else if (oldRight < 1e-4) oldRight = hookLenM;
            }
            else
                oldRight = 0;

            double[] xr = new double[MaxPoints + 1];
            double[] yr = new double[MaxPoints + 1];
            double[] zr = new double[MaxPoints + 1];
            // Existing hooks are stripped first so a new hook is never stacked on an old one. A
            // core of fewer than two vertices leaves the bar unchanged.
            int n = CopyCoreWithoutEndHooks(bar, xr, yr, zr);
            if (n < 2) return;

            // The core counts as straight only with no vertical or inclined segment. A two-point
            // straight core goes through the Kind-directed builder; any other core goes through
            // ApplyCoreWithOptionalEndHooks, whose hook direction follows the core's Z span.
            bool straight = true;
            for (int i = 1; i < n; i++)
            {
                double dx = Math.Abs(xr[i + 1] - xr[i]);
                double dz = Math.Abs(zr[i + 1] - zr[i]);
                if (dx > 1e-4 && dz > 1e-4) { straight = false; break; }
                if (dz > 1e-4 && dx <= 1e-4) { straight = false; break; }
            }
            if (straight && n == 2)
            {
                ApplyStraightWithOptionalEndHooks(bar, xr[1], xr[2], yr[1], zr[1], oldLeft, oldRight);
            }
            else
                ApplyCoreWithOptionalEndHooks(bar, xr, yr, zr, n, oldLeft, oldRight);
        }

        public static void EnsureEndHook(ReinforcementBars bar, bool addLeft, bool addRight, double hookLenM = 0)
        {
            if (bar == null) return;
            // Adds hooks without removing any: an end is hooked if it already has a hook or is
            // asked for one. Existing hook lengths are kept because SetEndHooks receives no
            // explicit end lengths.
            GetEndHookLengths(bar, out double oldL, out double oldR);
            bool left = oldL > 1e-4 || addLeft;
            bool right = oldR > 1e-4 || addRight;
            SetEndHooks(bar, left, right, hookLenM);
        }

        /// <summary>
        /// Move inclined-segment endpoints for one or both main ends (+delta lengthens along the run).
        /// <paramref name="mode"/>: 1 = both, 2 = left only, 3 = right only; any other value moves nothing.
        /// </summary>
        public static bool AdjustEndsLength(ReinforcementBars bar, int mode, double delta, double minRun = 0.05)
        {
            if (bar == null || bar.PointNumbers < 2) return false;
            if (Math.Abs(delta) < 1e-9) return false;

            // Axis-aligned bars with a single run level, and two-point Kind 3 bars, are rebuilt as
            // a straight with hooks. Other shapes have their end segments stretched in place.
            if (IsMergeableLongitudinal(bar) && !HasMultiLevelHorizontalChords(bar))
            {
                GetLongitudinalRun(bar, out double x1, out double x2, out double zr);
                GetEndHookLengths(bar, out double leftHook, out double rightHook);
                // Y for the rebuild comes from the start vertex of the first segment whose X
                // change exceeds its Z change, falling back to vertex 1.
                double run = bar.PointYR[1];
                for (int i = 1; i < bar.PointNumbers; i++)
                {
                    double dx = Math.Abs(bar.PointXR[i + 1] - bar.PointXR[i]);
                    double dz = Math.Abs(bar.PointZR[i + 1] - bar.PointZR[i]);
                    if (dx > dz)
                    {
                        run = bar.PointYR[i];
                        break;
                    }
                }
                bool leftMove = mode == 1 || mode == 2;
                bool rightMove = mode == 1 || mode == 3;
                // At a hooked end, delta changes the hook length instead of X, and a hook falling
                // under 0.05 m is removed. At an unhooked end the run grows outward by delta.
                // Example: a right hook of 0.2 with delta 0.05 becomes 0.25; with no right hook,
                // x2 moves from 5 to 5.05.
                if (leftMove)
                {
                    if (leftHook > 1e-4)
                    {
                        leftHook += delta;
                        if (leftHook < 0.05) leftHook = 0;
                    }
                    else
                        x1 -= delta;
                }
                if (rightMove)
                {
                    if (rightHook > 1e-4)
                    {
                        rightHook += delta;
                        if (rightHook < 0.05) rightHook = 0;
                    }
                    else
                        x2 += delta;
                }
                // A run shorter than minRun refuses the edit and leaves the bar untouched.
                if (x2 - x1 < minRun) return false;
                ApplyStraightWithOptionalEndHooks(bar, x1, x2, run, zr, leftHook, rightHook);
                return true;
            }

            bool applyLeft = mode == 1 || mode == 2;
            bool applyRight = mode == 1 || mode == 3;
            bool changed = false;
            // A two-point bar adjusted at both ends is extended along its own direction. Otherwise
            // each chosen end goes through its own helper, and PartLength is refreshed only when
            // something changed.
            if (applyLeft && applyRight && bar.PointNumbers == 2)
            {
                changed = AdjustSingleSegmentBothEnds(bar, delta, minRun);
            }
            else
            {
                if (applyLeft)
                    changed |= AdjustCrankedLeftPart(bar, delta, minRun);
                if (applyRight)
                    changed |= AdjustCrankedRightPart(bar, delta, minRun);
            }
            if (changed) FillPartLengths(bar);
            return changed;
        }

        private static bool AdjustCrankedLeftPart(ReinforcementBars bar, double delta, double minRun)
        {
            // With a left hook, delta changes the hook length. A result below minRun removes
            // vertex 1 by shifting all vertices down one slot, after which Angel[1] is 90 only if
            // a right hook remains.
            GetEndHookLengths(bar, out double leftHook, out _);
            if (leftHook > 1e-4 && bar.PointNumbers >= 3)
            {
                double newHook = leftHook + delta;
                if (newHook < minRun)
                {
                    for (int i = 1; i < bar.PointNumbers; i++)
                    {
                        bar.PointXR[i] = bar.PointXR[i + 1];
                        bar.PointYR[i] = bar.PointYR[i + 1];
                        bar.PointZR[i] = bar.PointZR[i + 1];
                    }
                    bar.PointNumbers--;
                    GetEndHookLengths(bar, out _, out double nr);
                    bar.Angel[1] = nr > 1e-4 ? 90 : 0;
                    bar.Angel[2] = 0;
                    return true;
                }
                // Otherwise vertex 1 is placed along the direction from vertex 2 to vertex 1 at
                // the new hook length, so the hook keeps its direction.
                double fromX = bar.PointXR[2], fromY = bar.PointYR[2], fromZ = bar.PointZR[2];
                double toX = bar.PointXR[1], toY = bar.PointYR[1], toZ = bar.PointZR[1];
                double vx = toX - fromX, vy = toY - fromY, vz = toZ - fromZ;
                double d = Math.Sqrt(vx * vx + vy * vy + vz * vz);
                if (d < 1e-9) return false;
                double s = newHook / d;
                bar.PointXR[1] = fromX + vx * s;
                bar.PointYR[1] = fromY + vy * s;
                bar.PointZR[1] = fromZ + vz * s;
                return true;
            }

            // Without a hook, the first segment is scaled about vertex 2. Example: length 1.0 with
            // delta 0.2 gives k = 1.2, moving vertex 1 0.2 further out along the segment. A new
            // length below minRun is refused.
            double xA = bar.PointXR[1], yA = bar.PointYR[1], zA = bar.PointZR[1];
            double xB = bar.PointXR[2], yB = bar.PointYR[2], zB = bar.PointZR[2];
            double dx = xB - xA, dy = yB - yA, dz = zB - zA;
            double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (len < 1e-9) return false;
            double newLen = len + delta;
            if (newLen < minRun) return false;
            double k = newLen / len;
            bar.PointXR[1] = xB - dx * k;
            bar.PointYR[1] = yB - dy * k;
            bar.PointZR[1] = zB - dz * k;
            return true;
        }

        private static bool AdjustCrankedRightPart(ReinforcementBars bar, double delta, double minRun)
        {
            // Mirror of the left helper on the last segment. Removing the hook only lowers
            // PointNumbers, so the old hook vertex stays in the arrays past the count.
            GetEndHookLengths(bar, out _, out double rightHook);
            int last = bar.PointNumbers;
            if (rightHook > 1e-4 && last >= 3)
            {
                double newHook = rightHook + delta;
                if (newHook < minRun)
                {
                    bar.PointNumbers--;
                    GetEndHookLengths(bar, out double nl, out _);
                    bar.Angel[1] = nl > 1e-4 ? 90 : 0;
                    bar.Angel[2] = 0;
                    return true;
                }
                double fromX = bar.PointXR[last - 1], fromY = bar.PointYR[last - 1], fromZ = bar.PointZR[last - 1];
                double toX = bar.PointXR[last], toY = bar.PointYR[last], toZ = bar.PointZR[last];
                double vx = toX - fromX, vy = toY - fromY, vz = toZ - fromZ;
                double d = Math.Sqrt(vx * vx + vy * vy + vz * vz);
                if (d < 1e-9) return false;
                double s = newHook / d;
                bar.PointXR[last] = fromX + vx * s;
                bar.PointYR[last] = fromY + vy * s;
                bar.PointZR[last] = fromZ + vz * s;
                return true;
            }

            if (last < 2) return false;
            // Without a hook, the last segment is scaled about the vertex before it.
            double xA = bar.PointXR[last - 1], yA = bar.PointYR[last - 1], zA = bar.PointZR[last - 1];
            double xB = bar.PointXR[last], yB = bar.PointYR[last], zB = bar.PointZR[last];
            double dx = xB - xA, dy = yB - yA, dz = zB - zA;
            double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (len < 1e-9) return false;
            double newLen = len + delta;
            if (newLen < minRun) return false;
            double k = newLen / len;
            bar.PointXR[last] = xA + dx * k;
            bar.PointYR[last] = yA + dy * k;
            bar.PointZR[last] = zA + dz * k;
            return true;
        }

        private static bool AdjustSingleSegmentBothEnds(ReinforcementBars bar, double delta, double minRun)
        {
            double x1 = bar.PointXR[1], y1 = bar.PointYR[1], z1 = bar.PointZR[1];
            double x2 = bar.PointXR[2], y2 = bar.PointYR[2], z2 = bar.PointZR[2];
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            // Each end moves by delta along the segment's unit direction, so the length changes by
            // 2*delta: 3.0 m with delta 0.1 becomes 3.2 m. A new length under minRun leaves the
            // bar unchanged.
            double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (len < 1e-9) return false;
            double newLen = len + 2.0 * delta;
            if (newLen < minRun) return false;
            double ux = dx / len, uy = dy / len, uz = dz / len;
            bar.PointXR[1] = x1 - ux * delta;
            bar.PointYR[1] = y1 - uy * delta;
            bar.PointZR[1] = z1 - uz * delta;
            bar.PointXR[2] = x2 + ux * delta;
            bar.PointYR[2] = y2 + uy * delta;
            bar.PointZR[2] = z2 + uz * delta;
            return true;
        }

        public static void TranslateX(ReinforcementBars bar, double delta)
        {
            // Shifts every X by delta. Lengths do not change, but PartLength is refreshed anyway.
            if (bar == null || bar.PointNumbers < 1) return;
            for (int i = 1; i <= bar.PointNumbers; i++)
                bar.PointXR[i] += delta;
            FillPartLengths(bar);
        }

        public static void TranslateX(ReinforcementBarsD bar, double delta)
        {
            // The ReinforcementBarsD form has no PartLength to refresh.
            if (bar == null || bar.PointNumbers < 1) return;
            for (int i = 1; i <= bar.PointNumbers; i++)
                bar.PointXR[i] += delta;
        }

        public static void CombinedEndHooksForMerge(ReinforcementBars a, double ax1, double ax2,
            ReinforcementBars b, double bx1, double bx2, double ux1, double ux2,
            out double leftHook, out double rightHook)
        {
            // ax1/ax2 and bx1/bx2 are the X ends of a and b, and ux1/ux2 the merged ends. A hook
            // is taken only from a bar whose end matches the merged end within 1e-4; if both
            // match, the longer hook wins. Example: a 0–4 with a 0.2 left hook and b 3–6 with a
            // 0.3 right hook, merged 0–6, give 0.2 and 0.3.
            leftHook = rightHook = 0;
            GetEndHookLengths(a, out double aLHook, out double aRHook);
            GetEndHookLengths(b, out double bLHook, out double bRHook);
            if (Math.Abs(ax1 - ux1) <= 1e-4) leftHook = Math.Max(leftHook, aLHook);
            if (Math.Abs(bx1 - ux1) <= 1e-4) leftHook = Math.Max(leftHook, bLHook);
            if (Math.Abs(ax2 - ux2) <= 1e-4) rightHook = Math.Max(rightHook, aRHook);
            if (Math.Abs(bx2 - ux2) <= 1e-4) rightHook = Math.Max(rightHook, bRHook);
        }

        private static void AppendPolyPoint(double[] xr, double[] yr, double[] zr, ref int n, double x, double y, double z)
        {
            // Writes at the 1-based index n+1. Once the arrays are full, further points are
            // ignored. A point equal within 1e-9 to the last one is skipped, so joined segments
            // leave no zero-length segment.
            if (n >= MaxPoints) return;
            if (n >= 1 && Math.Abs(xr[n] - x) <= 1e-9 && Math.Abs(yr[n] - y) <= 1e-9 && Math.Abs(zr[n] - z) <= 1e-9)
                return;
            n++;
            xr[n] = x; yr[n] = y; zr[n] = z;
        }

        private static void FillBarFromPoints(ReinforcementBars dest, ReinforcementBars meta,
            double[] xr, double[] yr, double[] zr, int n)
        {
            // Copies Kind, Number, Diameter, Level, InSpan and Angel[1] from meta and clears
            // Angel[2]. It then writes the points and refreshes PartLength.
            dest.Kind = meta.Kind;
            dest.Number = meta.Number;
            dest.Diameter = meta.Diameter;
            dest.Level = meta.Level;
            dest.InSpan = meta.InSpan;
            dest.Angel[1] = meta.Angel[1];
            dest.Angel[2] = 0;
            dest.PointNumbers = n;
            for (int i = 1; i <= n; i++)
            {
                dest.PointXR[i] = xr[i];
                dest.PointYR[i] = yr[i];
                dest.PointZR[i] = zr[i];
            }
            FillPartLengths(dest);
        }

        /// <summary>
        /// Split one longitudinal ARM stick into left/right pieces at the given beam X extents (direct migration — no new-bar modal).
        /// </summary>
        public static bool TrySplitLongitudinalAtX(ReinforcementBars src, double leftEndX, double rightStartX,
            ReinforcementBars leftBar, ReinforcementBars rightBar, double minRun = 0.05)
        {
            if (src == null || leftBar == null || rightBar == null) return false;
            if (src.PointNumbers < 2) return false;
            GetXRange(src, out double xMin, out double xMax);
            // The midpoint of the two cut X values must lie strictly inside the bar, and each
            // piece must keep at least minRun from the bar's ends. Example: a bar 0–6 with
            // leftEndX 2.9 and rightStartX 3.1 gives pieces 0–2.9 and 3.1–6 with a 0.2 m gap.
            double cut = 0.5 * (leftEndX + rightStartX);
            if (cut <= xMin + 1e-6 || cut >= xMax - 1e-6) return false;
            if (leftEndX - xMin < minRun || xMax - rightStartX < minRun) return false;

            double[] lx = new double[MaxPoints + 1], ly = new double[MaxPoints + 1], lz = new double[MaxPoints + 1];
            int ln = 0;
            // The left piece starts at vertex 1 and follows segments in vertex order. Whole
            // segments up to leftEndX are kept, vertical segments are kept while their X is at or
            // before it, and the segment crossing leftEndX is cut, with Y and Z interpolated
            // linearly.
            AppendPolyPoint(lx, ly, lz, ref ln, src.PointXR[1], src.PointYR[1], src.PointZR[1]);
            for (int i = 1; i < src.PointNumbers; i++)
            {
                double ax = src.PointXR[i], ay = src.PointYR[i], az = src.PointZR[i];
                double bx = src.PointXR[i + 1], by = src.PointYR[i + 1], bz = src.PointZR[i + 1];
                double dx = bx - ax;
                if (Math.Abs(dx) <= 1e-9)
                {
                    if (ax <= leftEndX + 1e-7) AppendPolyPoint(lx, ly, lz, ref ln, bx, by, bz);
                    else break;
                    continue;
                }
                double segMinX = Math.Min(ax, bx), segMaxX = Math.Max(ax, bx);
                if (segMinX > leftEndX + 1e-7) break;
                if (segMaxX <= leftEndX + 1e-7)
                {
                    AppendPolyPoint(lx, ly, lz, ref ln, bx, by, bz);
                    continue;
                }
                double u = (leftEndX - ax) / dx;
                if (u < 0) u = 0;
                if (u > 1) u = 1;
                AppendPolyPoint(lx, ly, lz, ref ln, leftEndX, ay + u * (by - ay), az + u * (bz - az));
                break;
            }

            double[] rx = new double[MaxPoints + 1], ry = new double[MaxPoints + 1], rz = new double[MaxPoints + 1];
            int rn = 0;
            bool started = false;
            // The right piece skips segments that end before rightStartX. A crossing segment
            // starts the piece at an interpolated point at rightStartX; a segment lying wholly
            // past it starts the piece with both its vertices. After that, every following vertex
            // is appended.
            for (int i = 1; i < src.PointNumbers; i++)
            {
                double ax = src.PointXR[i], ay = src.PointYR[i], az = src.PointZR[i];
                double bx = src.PointXR[i + 1], by = src.PointYR[i + 1], bz = src.PointZR[i + 1];
                double dx = bx - ax;
                if (!started)
                {
                    if (Math.Abs(dx) <= 1e-9)
                    {
                        if (ax + 1e-7 < rightStartX) continue;
                        AppendPolyPoint(rx, ry, rz, ref rn, ax, ay, az);
                        AppendPolyPoint(rx, ry, rz, ref rn, bx, by, bz);
                        started = true;
                    }
                    else
                    {
                        double segMinX = Math.Min(ax, bx), segMaxX = Math.Max(ax, bx);
                        if (segMaxX + 1e-7 < rightStartX) continue;
                        if (segMinX + 1e-7 < rightStartX && segMaxX + 1e-7 >= rightStartX)
                        {
                            double u = (rightStartX - ax) / dx;
                            if (u < 0) u = 0;
                            if (u > 1) u = 1;
                            AppendPolyPoint(rx, ry, rz, ref rn, rightStartX, ay + u * (by - ay), az + u * (bz - az));
                            started = true;
                            if (Math.Abs(bx - rightStartX) > 1e-7)
                                AppendPolyPoint(rx, ry, rz, ref rn, bx, by, bz);
                        }
                        else
                        {
                            AppendPolyPoint(rx, ry, rz, ref rn, ax, ay, az);
                            AppendPolyPoint(rx, ry, rz, ref rn, bx, by, bz);
                            started = true;
                        }
                    }
                }
                else
                {
                    if (Math.Abs(dx) <= 1e-9)
                        AppendPolyPoint(rx, ry, rz, ref rn, bx, by, bz);
                    else
                        AppendPolyPoint(rx, ry, rz, ref rn, bx, by, bz);
                }
            }

            // Each piece needs two vertices and an X extent of at least minRun; otherwise neither
            // output bar is written.
            if (ln < 2 || rn < 2) return false;
            double lxMin = lx[1], lxMax = lx[1], rxMin = rx[1], rxMax = rx[1];
            for (int i = 2; i <= ln; i++) { if (lx[i] < lxMin) lxMin = lx[i]; if (lx[i] > lxMax) lxMax = lx[i]; }
            for (int i = 2; i <= rn; i++) { if (rx[i] < rxMin) rxMin = rx[i]; if (rx[i] > rxMax) rxMax = rx[i]; }
            if (lxMax - lxMin < minRun || rxMax - rxMin < minRun) return false;

            FillBarFromPoints(leftBar, src, lx, ly, lz, ln);
            FillBarFromPoints(rightBar, src, rx, ry, rz, rn);
            return true;
        }

        /// <summary>
        /// Merge two overlapping/adjacent longitudinal polylines (Kind 1/2) into a single ARM bar.
        /// Preserves U-shapes and bent-up bars (same vertical drop). Returns false if unsafe.
        /// </summary>
        public static bool TryMergeLongitudinalPolylines(ReinforcementBars a, ReinforcementBars b,
            ReinforcementBars dest, double maxGap = 0.6)
        {
            if (a == null || b == null || dest == null) return false;
            if (a.PointNumbers < 2 || b.PointNumbers < 2) return false;
            // Only bars of the same Kind, 1 or 2, and the same diameter are merged.
            if (a.Kind != b.Kind || a.Diameter != b.Diameter) return false;
            if (a.Kind != 1 && a.Kind != 2) return false;

            GetXRange(a, out double aMin, out double aMax);
            GetXRange(b, out double bMin, out double bMax);
            ReinforcementBars first = a, second = b;
            double lo = aMin, hi = aMax;
            double otherLo = bMin, otherHi = bMax;
            // first is the bar with the smaller minimum X; lo..hi is its X range and
            // otherLo..otherHi the other bar's.
            if (bMin < aMin - 1e-9)
            {
                first = b; second = a;
                lo = bMin; hi = bMax;
                otherLo = aMin; otherHi = aMax;
            }

            // A positive overlap means the ranges share X. Otherwise gap is the space between
            // them, and a gap above maxGap is refused.
            double overlap = Math.Min(hi, otherHi) - Math.Max(lo, otherLo);
            double gap = otherLo - hi;
            if (overlap < -1e-9 && gap > maxGap + 1e-9) return false;

            // The join is the middle of the overlap or of the gap. Example: a 0–4 with b 3.5–8
            // joins at 3.75; a 0–4 with b 4.4–8 joins at 4.2.
            double joinX;
            if (overlap > 1e-6)
                joinX = 0.5 * (Math.Max(lo, otherLo) + Math.Min(hi, otherHi));
            else
                joinX = 0.5 * (hi + otherLo);

            // Each bar's run Z is read at the join, clamped into that bar's own X range; runs more
            // than 0.25 m apart in Z are not merged.
            double zAtJoin1 = HorizontalZAtX(first, Math.Min(Math.Max(joinX, lo), hi));
            double zAtJoin2 = HorizontalZAtX(second, Math.Min(Math.Max(joinX, otherLo), otherHi));
            if (Math.Abs(zAtJoin1 - zAtJoin2) > 0.25) return false;

            // A bar lying wholly inside the other adds nothing past the outer bar's ends.
            if (otherHi < hi - 1e-9) second = first;

            // The merged left hook comes from first and the right hook from second. Hook segments
            // on the join side are skipped in the walks below.
            GetEndHookLengths(first, out double leftHook, out double firstRightHook);
            GetEndHookLengths(second, out double secondLeftHook, out double rightHook);

            double[] xr = new double[MaxPoints + 1];
            double[] yr = new double[MaxPoints + 1];
            double[] zr = new double[MaxPoints + 1];
            int n = 0;

            // first is walked up to joinX as the left piece is in TrySplitLongitudinalAtX,
            // stopping before its right hook. In the overlap example this gives 0 and 3.75.
            AppendPolyPoint(xr, yr, zr, ref n, first.PointXR[1], first.PointYR[1], first.PointZR[1]);
            for (int i = 1; i < first.PointNumbers; i++)
            {
                double ax = first.PointXR[i], ay = first.PointYR[i], az = first.PointZR[i];
                double bx = first.PointXR[i + 1], by = first.PointYR[i + 1], bz = first.PointZR[i + 1];
                double dx = bx - ax;
                if (Math.Abs(dx) <= 1e-9)
                {
                    if (i + 1 == first.PointNumbers && firstRightHook > 1e-4) break;
                    if (ax <= joinX + 1e-7)
                        AppendPolyPoint(xr, yr, zr, ref n, bx, by, bz);
                    else break;
                    continue;
                }
                double segMinX = Math.Min(ax, bx), segMaxX = Math.Max(ax, bx);
                if (segMinX > joinX + 1e-7) break;
                if (segMaxX <= joinX + 1e-7)
                {
                    AppendPolyPoint(xr, yr, zr, ref n, bx, by, bz);
                    continue;
                }
                double u = (joinX - ax) / dx;
                if (u < 0) u = 0;
                if (u > 1) u = 1;
                AppendPolyPoint(xr, yr, zr, ref n, joinX, ay + u * (by - ay), az + u * (bz - az));
                break;
            }

            bool startedSecond = false;
            // second is walked from joinX as the right piece is in TrySplitLongitudinalAtX,
            // skipping its left hook. In the overlap example 3.75 is a duplicate and only 8 is
            // added. In the gap example the walk adds 4.4 and 8, so a segment from 4 to 4.4
            // bridges the gap.
            for (int i = 1; i < second.PointNumbers; i++)
            {
                double ax = second.PointXR[i], ay = second.PointYR[i], az = second.PointZR[i];
                double bx = second.PointXR[i + 1], by = second.PointYR[i + 1], bz = second.PointZR[i + 1];
                double dx = bx - ax;
                if (!startedSecond)
                {
                    if (Math.Abs(dx) <= 1e-9)
                    {
                        if (i == 1 && secondLeftHook > 1e-4) continue;
                        if (ax + 1e-7 < joinX) continue;
                        AppendPolyPoint(xr, yr, zr, ref n, ax, ay, az);
                        AppendPolyPoint(xr, yr, zr, ref n, bx, by, bz);
                        startedSecond = true;
                    }
                    else
                    {
                        double segMinX = Math.Min(ax, bx), segMaxX = Math.Max(ax, bx);
                        if (segMaxX + 1e-7 < joinX) continue;
                        if (segMinX + 1e-7 < joinX && segMaxX + 1e-7 >= joinX)
                        {
                            double u = (joinX - ax) / dx;
                            if (u < 0) u = 0;
                            if (u > 1) u = 1;
                            AppendPolyPoint(xr, yr, zr, ref n, joinX, ay + u * (by - ay), az + u * (bz - az));
                            startedSecond = true;
                            if (Math.Abs(bx - joinX) > 1e-7)
                                AppendPolyPoint(xr, yr, zr, ref n, bx, by, bz);
                        }
                        else
                        {
                            AppendPolyPoint(xr, yr, zr, ref n, ax, ay, az);
                            AppendPolyPoint(xr, yr, zr, ref n, bx, by, bz);
                            startedSecond = true;
                        }
                    }
                }
                else
                {
                    if (Math.Abs(dx) <= 1e-9)
                        AppendPolyPoint(xr, yr, zr, ref n, bx, by, bz);
                    else
                        AppendPolyPoint(xr, yr, zr, ref n, bx, by, bz);
                }
            }

            // A merge that yields fewer than two vertices is refused.
            if (n < 2 || n > MaxPoints) return false;

            // Level and InSpan come from the longer bar and Number is the larger of the two, at
            // least 1. Angel[1] comes from a unless it is zero.
            ReinforcementBars meta = aMax - aMin >= bMax - bMin ? a : b;
            int mergedNumber = Math.Max(a.Number, b.Number);
            if (mergedNumber < 1) mergedNumber = 1;

            dest.Kind = a.Kind;
            dest.Diameter = a.Diameter;
            dest.Number = mergedNumber;
            dest.Level = meta.Level;
            dest.InSpan = meta.InSpan;
            dest.Angel[1] = Math.Abs(a.Angel[1]) > 1e-6 ? a.Angel[1] : b.Angel[1];
            dest.Angel[2] = 0;
            dest.PointNumbers = n;

            for (int i = 1; i <= n; i++)
            {
                dest.PointXR[i] = xr[i];
                dest.PointYR[i] = yr[i];
                dest.PointZR[i] = zr[i];
            }

            // Every vertex is put on the Y of first's vertex 2, so the merged bar lies in one
            // plane.
            double runY = first.PointYR[Math.Min(2, first.PointNumbers)];
            for (int i = 1; i <= n; i++) dest.PointYR[i] = runY;

            // SetEndHooks strips any hook vertices carried over by the walks and re-adds the hooks
            // at the kept lengths; a zero length means no hook.
            SetEndHooks(dest, leftHook > 1e-4, rightHook > 1e-4,
                0, leftHook, rightHook);
            return dest.PointNumbers >= 2;
        }

        /// <summary>Pitch between tension layers (m): twice the bar diameter (at least 6 mm), never below 25 mm.</summary>
        public static double LayerPitchM(int diameterMm)
        {
            // Examples: 16 mm gives 0.032 m; 10 mm gives 0.02 m, raised to 0.025 m.
            double dM = Math.Max(6, diameterMm) / 1000.0;
            return Math.Max(0.025, 2.0 * dM);
        }

        /// <summary>Face Z for a layer: Top (+Z) stacks downward from top face; Bottom (−Z) stacks upward from soffit.</summary>
        public static double LayerZ(int kind, int layer, double coverTop, double coverBottom, double heightM, int diameterMm)
        {
            // Layers below 1 are treated as 1. Kind 2 layers start at heightM - coverBottom, never
            // below coverBottom, and step toward smaller Z; other kinds start at coverTop and step
            // toward larger Z. Example: height 0.6, both covers 0.05, 16 mm: Kind 1 layer 2 is at
            // 0.082 and Kind 2 layer 2 at 0.518.
            int idx = layer < 1 ? 1 : layer;
            double pitch = LayerPitchM(diameterMm);
            double zTop = coverTop;
            double zBot = Math.Max(coverBottom, heightM - coverBottom);
            if (kind == 2) return zBot - (idx - 1) * pitch;
            return zTop + (idx - 1) * pitch;
        }

        /// <summary>Map an ARM Z in the Left column to tension layer 1..maxLayer (lower = upper cover for SR/SB).</summary>
        public static int InferLayer(int kind, double zRun, double coverTop, double coverBottom, double heightM,
            int diameterMm, int maxLayer)
        {
            double z0 = LayerZ(kind, 1, coverTop, coverBottom, heightM, diameterMm);
            double pitch = LayerPitchM(diameterMm);
            if (pitch < 1e-9) return 1;
            // delta is how far zRun lies inward from layer 1; anything under 0.35 pitch, negative
            // values included, gives layer 1. Otherwise the layer is 1 plus delta/pitch rounded:
            // z0 0.05, pitch 0.032 and zRun 0.115 give delta 0.065, ratio 2.03, layer 3.
            // Math.Round rounds exact halves to even.
            double delta = kind == 2 ? (z0 - zRun) : (zRun - z0);
            if (delta < pitch * 0.35) return 1;
            int layer = 1 + (int)Math.Round(delta / pitch);
            if (layer < 1) layer = 1;
            // The result is clamped to maxLayer, or to 6 when maxLayer is below 1.
            int maxL = maxLayer < 1 ? 6 : maxLayer;
            if (layer > maxL) layer = maxL;
            return layer;
        }

        /// <summary>
        /// Move the vertices on the home face only (Top: upper chord at face cover; Bottom: lower chord at face cover),
        /// leaving end hooks on the opposite face unchanged.
        /// </summary>
        public static void ShiftHomeFaceZ(double[] zr, int n, int kind, double zHome, double zOpposite, double dz)
        {
            if (zr == null || n < 1 || Math.Abs(dz) < 1e-9) return;
            // The midpoint of zHome and zOpposite splits the vertices, within 1e-6: for Kind 2
            // those at or above it move, for other kinds those at or below it. Example: Kind 1
            // with zHome 0.05 and zOpposite 0.55 gives a threshold of 0.30, so the 0.05 chord
            // moves and hook tips beyond 0.30 stay put.
            double mid = 0.5 * (zHome + zOpposite);
            for (int i = 1; i <= n; i++)
            {
                bool homeSide = kind == 2 ? zr[i] >= mid - 1e-6 : zr[i] <= mid + 1e-6;
                if (homeSide) zr[i] += dz;
            }
        }
    }
}
