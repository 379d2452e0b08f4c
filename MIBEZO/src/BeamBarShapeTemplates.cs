/*
 * Generates, recognises and previews the polyline outlines of beam reinforcing bars lying in a
 * vertical plane. Build takes a shape id, an x range, a constant y, a base height zRun and bend
 * sizes, writes the points into 1-based parallel arrays and returns the point count. Detect works
 * the other way: it classifies existing 1-based x and z arrays back into a shape id by checking
 * which segments are horizontal, vertical or inclined. DrawIcon paints a fixed, size-relative
 * sketch of each shape, and DisplayName supplies its English or Arabic label. No member keeps
 * state; Build and Detect share only the 1-based point layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Shared geometry for beam rebar shapes.
    /// Vertical plane only: axial X, height Z; y is constant per path.
    /// </summary>
    public static class BeamBarShapeTemplates
    {
        /// <summary>
        /// Fixed at nine, the number of shape ids that DisplayName, Build, Detect and DrawIcon each
        /// name in their switches.
        /// </summary>
        public static int ShapeCount { get { return 9; } }

        /// <summary>
        /// An id with no Arabic label falls through to the English switch, and an id unknown to
        /// both comes back as its enum name.
        /// </summary>
        public static string DisplayName(BeamBarShapeId id, bool arabic)
        {
            if (arabic)
            {
                switch (id)
                {
                    case BeamBarShapeId.Straight:  return "مستقيم";
                    case BeamBarShapeId.Z90:       return "شكل Z بزاوية 90°";
                    case BeamBarShapeId.Z90Inv:    return "شكل Z معكوس 90°";
                    case BeamBarShapeId.CrankUp:   return "مكسّح من اليسار";
                    case BeamBarShapeId.CrankDown: return "مكسّح من اليمين";
                    case BeamBarShapeId.UDown:     return "شكل U لأسفل";
                    case BeamBarShapeId.UUp:       return "شكل U لأعلى";
                    case BeamBarShapeId.Bridge:    return "جسر / مزدوج";
                    case BeamBarShapeId.Trough:    return "مكسّح من الجانبين";
                }
            }
            switch (id)
            {
                case BeamBarShapeId.Straight:  return "Straight";
                case BeamBarShapeId.Z90:       return "Z 90°";
                case BeamBarShapeId.Z90Inv:    return "Z 90° inverted";
                case BeamBarShapeId.CrankUp:   return "Crank from left";
                case BeamBarShapeId.CrankDown: return "Crank from right";
                case BeamBarShapeId.UDown:     return "U down";
                case BeamBarShapeId.UUp:       return "U up";
                case BeamBarShapeId.Bridge:    return "Bridge";
                case BeamBarShapeId.Trough:    return "Crank from both sides";
                default: return id.ToString();
            }
        }

        /// <summary>Build points for the selected shape. Returns point count (2..6).</summary>
        public static int Build(BeamBarShapeId shape,
                                double x1, double x2, double y,
                                double zRun, double hook, double rise,
                                double angleDeg,
                                double[] xr, double[] yr, double[] zr,
                                int kind = 1)
        {
            // Points go into indices 1..n, and index 0 is left untouched, so each array needs at
            // least n+1 slots; seven covers the six-point shapes. The swap lays out every shape
            // left to right, whichever order the ends arrive in.
            if (x2 < x1) { double t = x1; x1 = x2; x2 = t; }
            // These floors keep every leg and bend at least 0.05 tall, even when zero or negative
            // sizes are passed.
            if (hook < 0.05) hook = 0.05;
            if (rise < 0.05) rise = 0.05;

            double span = Math.Max(0.2, x2 - x1);
            // Only the magnitude of the angle counts. An angle under about 0.06 degrees falls back
            // to 45 degrees, which also keeps the tangent below from being zero.
            double rad = Math.Abs(angleDeg) * Math.PI / 180.0;
            if (rad < 0.001) rad = Math.PI / 4;
            // horiz is the horizontal length of an inclined crank. A rise of 0.5 gives 0.5 at 45
            // degrees and about 0.87 at 30 degrees. Near 90 degrees it shrinks toward zero and is
            // floored at 0.05, and the 0.4-span cap keeps cranks from crowding short bars.
            double horiz = rise / Math.Tan(rad);
            if (horiz < 0.05) horiz = 0.05;
            if (horiz > span * 0.4) horiz = span * 0.4;
            // kind 2 moves the offset level below zRun and swaps which side of the bend sits on
            // zRun; any other kind, including the default 1, offsets upward.
            double dir = (kind == 2) ? -1.0 : 1.0;
            bool bottom = (kind == 2);

            switch (shape)
            {
                case BeamBarShapeId.Straight:
                    Set(xr, yr, zr, 1, x1, y, zRun);
                    Set(xr, yr, zr, 2, x2, y, zRun);
                    return 2;

                // Steps down from left to right at 45 percent of the span with a vertical drop,
                // ignoring the angle. By default it falls from zRun+rise to zRun; with kind 2 it
                // falls from zRun to zRun-rise.
                case BeamBarShapeId.Z90:
                {
                    double z0 = zRun;
                    double z1 = zRun + dir * rise;
                    double mid = x1 + span * 0.45;
                    if (bottom)
                    {
                        Set(xr, yr, zr, 1, x1, y, z0);
                        Set(xr, yr, zr, 2, mid, y, z0);
                        Set(xr, yr, zr, 3, mid, y, z1);
                        Set(xr, yr, zr, 4, x2, y, z1);
                    }
                    else
                    {
                        Set(xr, yr, zr, 1, x1, y, z1);
                        Set(xr, yr, zr, 2, mid, y, z1);
                        Set(xr, yr, zr, 3, mid, y, z0);
                        Set(xr, yr, zr, 4, x2, y, z0);
                    }
                    return 4;
                }

                // Mirror of Z90: it steps up left to right, from zRun to zRun+rise, or with kind 2
                // from zRun-rise to zRun.
                case BeamBarShapeId.Z90Inv:
                {
                    double z0 = zRun;
                    double z1 = zRun + dir * rise;
                    double mid = x1 + span * 0.45;
                    if (bottom)
                    {
                        Set(xr, yr, zr, 1, x1, y, z1);
                        Set(xr, yr, zr, 2, mid, y, z1);
                        Set(xr, yr, zr, 3, mid, y, z0);
                        Set(xr, yr, zr, 4, x2, y, z0);
                    }
                    else
                    {
                        Set(xr, yr, zr, 1, x1, y, z0);
                        Set(xr, yr, zr, 2, mid, y, z0);
                        Set(xr, yr, zr, 3, mid, y, z1);
                        Set(xr, yr, zr, 4, x2, y, z1);
                    }
                    return 4;
                }

                // Both end legs are vertical with length hook, ignoring rise, angle and kind.
                // UDown puts the leg tips above zRun and UUp puts them below, which is the sign
                // Detect reads back.
                case BeamBarShapeId.UDown:
                case BeamBarShapeId.UUp:
                {
                    double w = shape == BeamBarShapeId.UDown ? 1.0 : -1.0;
                    double h = hook;
                    if (h < 0.05) h = 0.05;
                    double zTop = zRun + w * h;
                    Set(xr, yr, zr, 1, x1, y, zTop);
                    Set(xr, yr, zr, 2, x1, y, zRun);
                    Set(xr, yr, zr, 3, x2, y, zRun);
                    Set(xr, yr, zr, 4, x2, y, zTop);
                    return 4;
                }

                // An inclined crank near the left end that rises from left to right in both modes.
                // For example, x1 0, x2 5, rise 0.5 at 45 degrees gives horiz 0.5, so the bend
                // runs from x 0.75 to 1.25 and the raised run continues to 5.
                case BeamBarShapeId.CrankUp:
                {
                    double zA = zRun;
                    double zB = zRun + dir * rise;
                    double zLeft  = bottom ? zB : zA;
                    double zRight = bottom ? zA : zB;
                    double a1 = x1 + Math.Max(0.1, span * 0.15);
                    double a2 = a1 + horiz;
                    // Keeps the crank ending 0.05 short of x2 so the last run never vanishes or
                    // reverses.
                    if (a2 > x2 - 0.05) a2 = x2 - 0.05;
                    Set(xr, yr, zr, 1, x1, y, zLeft);
                    Set(xr, yr, zr, 2, a1, y, zLeft);
                    Set(xr, yr, zr, 3, a2, y, zRight);
                    Set(xr, yr, zr, 4, x2, y, zRight);
                    return 4;
                }

                // Mirror of CrankUp: the crank ends 15 percent of the span (at least 0.1) in from
                // the right end and falls from left to right.
                case BeamBarShapeId.CrankDown:
                {
                    double zA = zRun;
                    double zB = zRun + dir * rise;
                    double zRight = bottom ? zB : zA;
                    double zLeft  = bottom ? zA : zB;
                    double b2 = x2 - Math.Max(0.1, span * 0.15);
                    double b1 = b2 - horiz;
                    // Keeps the first run at least 0.05 long when the crank would reach back past
                    // x1.
                    if (b1 < x1 + 0.05) b1 = x1 + 0.05;
                    Set(xr, yr, zr, 1, x1, y, zLeft);
                    Set(xr, yr, zr, 2, b1, y, zLeft);
                    Set(xr, yr, zr, 3, b2, y, zRight);
                    Set(xr, yr, zr, 4, x2, y, zRight);
                    return 4;
                }

                // Two cranks around the centre drop the middle run by rise below the outer runs.
                // For example, x1 0, x2 10, rise 1 at 45 degrees gives half 2 and horiz 1, so the
                // x stations are 2, 3, 7 and 8.
                case BeamBarShapeId.Bridge:
                {
                    double zA = zRun;
                    double zB = zRun + dir * rise;
                    double c = 0.5 * (x1 + x2);
                    double half = Math.Max(0.1, span * 0.2);
                    double a1 = c - half - horiz;
                    double a2 = c - half;
                    double a3 = c + half;
                    double a4 = c + half + horiz;
                    // Clamping the outer stations keeps both end runs at least 0.05 long when the
                    // cranks would reach past the ends.
                    if (a1 < x1 + 0.05) a1 = x1 + 0.05;
                    if (a4 > x2 - 0.05) a4 = x2 - 0.05;
                    double zBase = bottom ? zA : zB;
                    double zMid  = bottom ? zB : zA;
                    Set(xr, yr, zr, 1, x1, y, zBase);
                    Set(xr, yr, zr, 2, a1, y, zBase);
                    Set(xr, yr, zr, 3, a2, y, zMid);
                    Set(xr, yr, zr, 4, a3, y, zMid);
                    Set(xr, yr, zr, 5, a4, y, zBase);
                    Set(xr, yr, zr, 6, x2, y, zBase);
                    return 6;
                }

                // The opposite of Bridge: the middle run sits rise above the two end runs. The
                // cranks start 15 percent of the span (at least 0.1) in from each end.
                case BeamBarShapeId.Trough:
                {
                    double zA = zRun;
                    double zB = zRun + dir * rise;
                    double zOutLeft  = bottom ? zB : zA;
                    double zInLeft   = bottom ? zA : zB;
                    double zInRight  = bottom ? zA : zB;
                    double zOutRight = bottom ? zB : zA;

                    double outOffsetL = Math.Max(0.1, span * 0.15);
                    double outOffsetR = Math.Max(0.1, span * 0.15);
                    double a1 = x1 + outOffsetL;          // end of out branch starting from x1
                    double a2 = a1 + horiz;               // end of left crank start
                    double b2 = x2 - outOffsetR;          // beginning of right crank start
                    double b1 = b2 - horiz;               // where right crank meets the floor
                    // When the inner run would be shorter than 0.1, each end run shrinks to a
                    // fifth of the length left after both cranks, but not below 0.08.
                    if (a2 > b1 - 0.1)
                    {
                        double cut = (span - 2 * horiz) * 0.2;
                        outOffsetL = Math.Max(0.08, cut);
                        outOffsetR = Math.Max(0.08, cut);
                        a1 = x1 + outOffsetL;
                        a2 = a1 + horiz;
                        b2 = x2 - outOffsetR;
                        b1 = b2 - horiz;
                    }
                    // As a last resort, a 0.1-long inner run is centred and the cranks are
                    // refitted toward the ends. For example, x1 0, x2 1, rise 0.4 at 45 degrees
                    // caps horiz at 0.4. The first layout gives a2 0.55 and b1 0.45, and the
                    // shrink gives 0.48 and 0.52. This step then ends with a1 0.05, a2 0.45, b1
                    // 0.55 and b2 0.95.
                    if (a2 > b1 - 0.05)
                    {
                        double mid = 0.5 * (x1 + x2);
                        a2 = mid - 0.05;
                        b1 = mid + 0.05;
                        a1 = Math.Max(x1 + 0.05, a2 - horiz);
                        b2 = Math.Min(x2 - 0.05, b1 + horiz);
                    }
                    Set(xr, yr, zr, 1, x1, y, zOutLeft);
                    Set(xr, yr, zr, 2, a1, y, zOutLeft);
                    Set(xr, yr, zr, 3, a2, y, zInLeft);
                    Set(xr, yr, zr, 4, b1, y, zInRight);
                    Set(xr, yr, zr, 5, b2, y, zOutRight);
                    Set(xr, yr, zr, 6, x2, y, zOutRight);
                    return 6;
                }
            }
            // Any id that none of the cases above handles gets a straight bar at zRun.
            Set(xr, yr, zr, 1, x1, y, zRun);
            Set(xr, yr, zr, 2, x2, y, zRun);
            return 2;
        }

        /// <summary>
        /// Writes one point at index i into the three parallel arrays.
        /// </summary>
        private static void Set(double[] xr, double[] yr, double[] zr, int i,
                                double x, double y, double z)
        {
            xr[i] = x;
            yr[i] = y;
            zr[i] = z;
        }

        /// <summary>
        /// Reads only x and z at indices 1..n, with a 1e-3 tolerance for "same x" or "same z".
        /// Tests run in order, so a four-point shape is tried as a U, then a Z, then a crank.
        /// kindHint matters only for the fallback at the end.
        /// </summary>
        public static BeamBarShapeId Detect(double[] xr, double[] zr, int n, int kindHint)
        {
            if (n <= 2) return BeamBarShapeId.Straight;

            if (n == 4)
            {
                bool vFirst  = Math.Abs(xr[2] - xr[1]) <= 1e-3 && Math.Abs(zr[2] - zr[1]) > 1e-3;
                bool vLast   = Math.Abs(xr[4] - xr[3]) <= 1e-3 && Math.Abs(zr[4] - zr[3]) > 1e-3;
                bool hMid    = Math.Abs(zr[3] - zr[2]) <= 1e-3 && Math.Abs(xr[3] - xr[2]) > 1e-3;
                if (vFirst && vLast && hMid)
                {
                    // dL and dR are the heights of the leg tips above the bottom run. Both
                    // positive means UDown and both negative means UUp. Mixed signs fall through
                    // to the next tests.
                    double dL = zr[1] - zr[2];
                    double dR = zr[4] - zr[3];
                    if (dL > 0 && dR > 0) return BeamBarShapeId.UDown;
                    if (dL < 0 && dR < 0) return BeamBarShapeId.UUp;
                }

                bool hFirst  = Math.Abs(zr[2] - zr[1]) <= 1e-3 && Math.Abs(xr[2] - xr[1]) > 1e-3;
                bool vMid    = Math.Abs(xr[3] - xr[2]) <= 1e-3 && Math.Abs(zr[3] - zr[2]) > 1e-3;
                bool hLast   = Math.Abs(zr[4] - zr[3]) <= 1e-3 && Math.Abs(xr[4] - xr[3]) > 1e-3;
                if (hFirst && vMid && hLast)
                {
                    // A drop across the vertical middle segment is Z90 and a rise is Z90Inv,
                    // matching what Build produces.
                    double d = zr[3] - zr[2];
                    return d < 0 ? BeamBarShapeId.Z90 : BeamBarShapeId.Z90Inv;
                }

                // An inclined segment is one where both x and z change by more than the tolerance.
                int segCount = 0;
                for (int i = 1; i < n; i++)
                {
                    double s = Math.Abs(xr[i + 1] - xr[i]);
                    double v = Math.Abs(zr[i + 1] - zr[i]);
                    if (s > 1e-3 && v > 1e-3) segCount++;
                }
                // With exactly one inclined segment, its side of the bar decides the shape. For
                // example, points at x 0, 0.75, 1.25, 5 give a crank midpoint of 1.0 against a
                // centre of 2.5, so the result is CrankUp. A midpoint on or right of the centre
                // gives CrankDown.
                if (segCount == 1)
                {
                    double cx = 0.5 * (xr[1] + xr[4]);
                    for (int i = 1; i < n; i++)
                    {
                        double s = Math.Abs(xr[i + 1] - xr[i]);
                        double v = Math.Abs(zr[i + 1] - zr[i]);
                        if (s > 1e-3 && v > 1e-3)
                        {
                            double mx = 0.5 * (xr[i] + xr[i + 1]);
                            return mx >= cx ? BeamBarShapeId.CrankDown : BeamBarShapeId.CrankUp;
                        }
                    }
                }
            }

            if (n == 6)
            {
                int sc = 0;
                for (int i = 1; i < n; i++)
                {
                    double s = Math.Abs(xr[i + 1] - xr[i]);
                    double v = Math.Abs(zr[i + 1] - zr[i]);
                    if (s > 1e-3 && v > 1e-3) sc++;
                }
                // With two or more inclined segments, the height of the third point is compared
                // with the first: lower means Bridge, and equal or higher within 1e-3 means
                // Trough.
                if (sc >= 2)
                {
                    // Bridge when the middle run lies below the first outer run, otherwise trough
                    double zMid = zr[3];
                    double maxOut = zr[1];
                    if (zMid < maxOut - 1e-3) return BeamBarShapeId.Bridge;
                    return BeamBarShapeId.Trough;
                }
            }

            // Any other layout with at least three points, including a four-point shape that
            // matched nothing above, falls back to a U chosen by kindHint. Other hints give
            // Straight.
            if (n >= 3 && kindHint == 1) return BeamBarShapeId.UDown;
            if (n >= 3 && kindHint == 2) return BeamBarShapeId.UUp;
            return BeamBarShapeId.Straight;
        }

        /// <summary>Draws a small icon of the shape.</summary>
        public static void DrawIcon(Graphics g, BeamBarShapeId id, Rectangle r, bool selected)
        {
            // Clear fills the whole surface, and the border and sketch are drawn from (0,0) using
            // only r's width and height, so g is expected to cover just the icon area.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.Clear(selected ? Color.FromArgb(220, 235, 255) : Color.White);
            using (var p = new Pen(selected ? Color.DodgerBlue : Color.Silver, selected ? 2f : 1f))
            {
                g.DrawRectangle(p, 0, 0, r.Width - 1, r.Height - 1);
            }
            // Points are fractions of the box inside a 6-pixel margin. Screen y grows downward, so
            // 0.25 sits nearer the top than 0.75.
            float pad = 6f;
            float w = r.Width - 2 * pad, h = r.Height - 2 * pad;
            float x0 = pad, y0 = pad;
            PointF[] pts = null;
            switch (id)
            {
                case BeamBarShapeId.Straight:
                    pts = new[] { P(x0, y0 + h * 0.5f), P(x0 + w, y0 + h * 0.5f) };
                    break;
                case BeamBarShapeId.Z90:
                    pts = new[] { P(x0, y0 + h * 0.75f), P(x0 + w * 0.45f, y0 + h * 0.75f), P(x0 + w * 0.45f, y0 + h * 0.25f), P(x0 + w, y0 + h * 0.25f) };
                    break;
                case BeamBarShapeId.Z90Inv:
                    pts = new[] { P(x0, y0 + h * 0.25f), P(x0 + w * 0.45f, y0 + h * 0.25f), P(x0 + w * 0.45f, y0 + h * 0.75f), P(x0 + w, y0 + h * 0.75f) };
                    break;
                case BeamBarShapeId.CrankUp:
                    pts = new[] { P(x0, y0 + h * 0.25f), P(x0 + w * 0.25f, y0 + h * 0.25f), P(x0 + w * 0.4f, y0 + h * 0.75f), P(x0 + w, y0 + h * 0.75f) };
                    break;
                case BeamBarShapeId.CrankDown:
                    pts = new[] { P(x0, y0 + h * 0.75f), P(x0 + w * 0.6f, y0 + h * 0.75f), P(x0 + w * 0.75f, y0 + h * 0.25f), P(x0 + w, y0 + h * 0.25f) };
                    break;
                case BeamBarShapeId.UDown:
                    pts = new[] { P(x0, y0 + h * 0.85f), P(x0, y0 + h * 0.35f), P(x0 + w, y0 + h * 0.35f), P(x0 + w, y0 + h * 0.85f) };
                    break;
                case BeamBarShapeId.UUp:
                    pts = new[] { P(x0, y0 + h * 0.15f), P(x0, y0 + h * 0.65f), P(x0 + w, y0 + h * 0.65f), P(x0 + w, y0 + h * 0.15f) };
                    break;
                case BeamBarShapeId.Bridge:
                    pts = new[] {
                        P(x0, y0 + h * 0.75f), P(x0 + w * 0.2f, y0 + h * 0.75f),
                        P(x0 + w * 0.35f, y0 + h * 0.25f), P(x0 + w * 0.65f, y0 + h * 0.25f),
                        P(x0 + w * 0.8f, y0 + h * 0.75f), P(x0 + w, y0 + h * 0.75f) };
                    break;
                case BeamBarShapeId.Trough:
                    pts = new[] {
                        P(x0, y0 + h * 0.25f), P(x0 + w * 0.18f, y0 + h * 0.25f),
                        P(x0 + w * 0.32f, y0 + h * 0.75f), P(x0 + w * 0.68f, y0 + h * 0.75f),
                        P(x0 + w * 0.82f, y0 + h * 0.25f), P(x0 + w, y0 + h * 0.25f) };
                    break;
            }
            // An id with no sketch leaves only the background and border.
            if (pts == null || pts.Length < 2) return;
            using (var pen = new Pen(Color.DimGray, 2f))
            {
                // Consecutive points are joined into an open polyline; the last point is not
                // connected back to the first.
                for (int i = 0; i < pts.Length - 1; i++) g.DrawLine(pen, pts[i], pts[i + 1]);
            }
        }

        private static PointF P(float x, float y) { return new PointF(x, y); }
    }
}
