/*
 * Draws line charts in a custom WinForms control. Callers fill TimeHistorySeries objects and pass
 * them to SetSeries. Each paint then recomputes the data range, lays out the plot rectangle, and
 * draws the grid, tick labels, axis titles, clipped polylines and the legend. All drawing and
 * hit-testing goes through Map, which turns a raw value into axis units (log10 on a log axis), and
 * ToScreen, which scales those units into the plot rectangle. OnPaint leaves the range and plot
 * rectangle in fields that OnMouseMove reuses, so hover reports nothing until a paint has found
 * data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>One curve of a TimeHistoryPlot: points (X[i], Y[i]), legend name and colour.</summary>
    public class TimeHistorySeries
    {
        public string Name;
        public Color Color = Color.Black;
        /// <summary>
        /// Only the first min(X.Length, Y.Length) pairs are used; extra values in the longer array
        /// are ignored.
        /// </summary>
        public double[] X;
        public double[] Y;
    }

    /// <summary>
    /// Plot of time histories and spectra: the series as polylines over linear or logarithmic
    /// axes with grid, tick labels, axis titles and an optional legend. EmptyText is drawn when
    /// there is nothing to plot. Moving the mouse reports the nearest point through HoverChanged
    /// (an empty text when the mouse leaves).
    /// </summary>
    public class TimeHistoryPlot : Control
    {
        private List<TimeHistorySeries> _series = new List<TimeHistorySeries>();
        private string _axisX = "";
        private string _axisY = "";
        private string _emptyText = "";
        private bool _logX;
        private bool _logY;
        private bool _showLegend;
        /// <summary>
        /// Set on each paint that has data. ToScreen, DrawLegend and the hover search all read it.
        /// </summary>
        private RectangleF _plotArea;
        /// <summary>
        /// Data bounds in mapped units, so a log axis holds decade exponents here, not raw values.
        /// </summary>
        private double _x0, _x1, _y0, _y1;
        private bool _hasRange;
        /// <summary>
        /// The last text sent through HoverChanged, kept so the same text is not raised twice in a
        /// row.
        /// </summary>
        private string _lastHover = "";

        public event EventHandler<string> HoverChanged;

        public TimeHistoryPlot()
        {
            // Double buffering stops flicker. ResizeRedraw is needed because the plot rectangle
            // and ticks depend on the control size.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                     | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.White;
            Font = new Font("Segoe UI", 8.25f);
        }

        public string AxisX { get { return _axisX; } set { _axisX = value ?? ""; Invalidate(); } }
        public string AxisY { get { return _axisY; } set { _axisY = value ?? ""; Invalidate(); } }
        public string EmptyText { get { return _emptyText; } set { _emptyText = value ?? ""; Invalidate(); } }
        public bool LogX { get { return _logX; } set { _logX = value; Invalidate(); } }
        public bool LogY { get { return _logY; } set { _logY = value; Invalidate(); } }
        public bool ShowLegend { get { return _showLegend; } set { _showLegend = value; Invalidate(); } }

        /// <summary>Replaces the curves (null clears the plot) and sets whether the legend is shown.</summary>
        public void SetSeries(List<TimeHistorySeries> series, bool showLegend)
        {
            // The list is copied, so the caller can add or remove entries in their own list
            // without affecting the plot. The series objects are shared, so changes to their
            // arrays show on the next paint.
            _series = series != null ? new List<TimeHistorySeries>(series) : new List<TimeHistorySeries>();
            _showLegend = showLegend;
            Invalidate();
        }

        // Axis transform: a log axis plots log10 of the value; values <= 0 are skipped there.
        private static bool Map(double v, bool log, out double m)
        {
            // NaN and infinity are rejected on both axis types. Example on a log axis: 1000 maps
            // to 3, while 0 and -5 are rejected.
            m = v;
            if (double.IsNaN(v) || double.IsInfinity(v)) return false;
            if (!log) return true;
            if (v <= 0.0) return false;
            m = Math.Log10(v);
            return true;
        }

        private bool ComputeRange()
        {
            // Starting from the extreme values lets the first plottable point set all four bounds.
            _x0 = _y0 = double.MaxValue;
            _x1 = _y1 = double.MinValue;
            bool any = false;
            foreach (TimeHistorySeries s in _series)
            {
                if (s == null || s.X == null || s.Y == null) continue;
                int n = Math.Min(s.X.Length, s.Y.Length);
                for (int i = 0; i < n; i++)
                {
                    double mx, my;
                    // A point counts only if both coordinates map; one bad coordinate drops the
                    // whole point.
                    if (!Map(s.X[i], _logX, out mx) || !Map(s.Y[i], _logY, out my)) continue;
                    if (mx < _x0) _x0 = mx;
                    if (mx > _x1) _x1 = mx;
                    if (my < _y0) _y0 = my;
                    if (my > _y1) _y1 = my;
                    any = true;
                }
            }
            if (!any) return false;
            // A flat range would make ToScreen divide by zero. Example: all X equal to 2 becomes
            // 1.5..2.5.
            if (_x1 - _x0 < 1e-12) { _x0 -= 0.5; _x1 += 0.5; }
            if (_y1 - _y0 < 1e-12) { _y0 -= 0.5; _y1 += 0.5; }
            // A linear Y axis keeps a small margin above and below the data.
            if (!_logY)
            {
                // Adds a 5% margin. Example: Y data from 0 to 10 becomes -0.5..10.5.
                double pad = 0.05 * (_y1 - _y0);
                _y0 -= pad;
                _y1 += pad;
            }
            return true;
        }

        private PointF ToScreen(double mx, double my)
        {
            // Screen Y grows downward, so mapped Y is measured up from the bottom edge. Example:
            // with range 0..10, left edge 58 and width 400, mx = 5 lands at x 258.
            float px = _plotArea.Left + (float)((mx - _x0) / (_x1 - _x0) * _plotArea.Width);
            float py = _plotArea.Bottom - (float)((my - _y0) / (_y1 - _y0) * _plotArea.Height);
            return new PointF(px, py);
        }

        private static string Fmt(double v)
        {
            double a = Math.Abs(v);
            // Switches to exponent form below 0.001 or from 100000 up. Example: 0.0005 gives
            // "5E-4" and 123456 gives "1.23E5". Zero stays "0" through the plain format.
            if (a != 0.0 && (a < 1e-3 || a >= 1e5)) return v.ToString("0.##E0", CultureInfo.InvariantCulture);
            return v.ToString("0.####", CultureInfo.InvariantCulture);
        }

        // Tick positions in mapped units: decades on a log axis, "nice" steps on a linear one.
        private static List<double> Ticks(double lo, double hi, bool log)
        {
            var t = new List<double>();
            if (log)
            {
                // Every whole exponent inside the range becomes a tick. Example: lo -0.3 and hi
                // 2.1 give 0, 1 and 2, labelled 1, 10 and 100. The 40-tick cap bounds very wide
                // ranges.
                for (double d = Math.Ceiling(lo); d <= hi + 1e-9 && t.Count < 40; d += 1.0) t.Add(d);
                return t;
            }
            double span = hi - lo;
            double raw = span / 6.0;
            double mag = Math.Pow(10.0, Math.Floor(Math.Log10(raw)));
            double step = mag;
            // Tries steps of 1, 2, 2.5, 5 and 10 times the magnitude and keeps the first that
            // gives at most 8 intervals. Example: span 11 gives raw 1.83 and magnitude 1. Step 1
            // gives 11 intervals, so step 2 is chosen.
            foreach (double f in new[] { 1.0, 2.0, 2.5, 5.0, 10.0 })
            {
                step = f * mag;
                if (span / step <= 8.0) break;
            }
            for (double v = Math.Ceiling(lo / step) * step; v <= hi + step * 1e-9 && t.Count < 40; v += step)
                t.Add(Math.Abs(v) < step * 1e-9 ? 0.0 : v);
            return t;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The range is recomputed on every paint, so edits to series arrays or the log flags
            // take effect without any other call.
            _hasRange = ComputeRange();
            if (!_hasRange)
            {
                using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                using (var br = new SolidBrush(Color.Gray))
                    g.DrawString(_emptyText, Font, br, ClientRectangle, sf);
                return;
            }

            // The left margin holds the Y tick labels and grows by 16 px when a rotated Y title is
            // drawn. The bottom margin grows when there is an X title.
            float left = 58f, bottom = string.IsNullOrEmpty(_axisX) ? 22f : 38f, top = 10f, right = 12f;
            if (!string.IsNullOrEmpty(_axisY)) left += 16f;
            // The plot rectangle is at least 10 px each way, so a tiny control still gets a usable
            // range.
            _plotArea = new RectangleF(left, top, Math.Max(10f, Width - left - right), Math.Max(10f, Height - top - bottom));

            using (var gridPen = new Pen(Color.Gainsboro))
            using (var axisPen = new Pen(Color.DimGray))
            using (var textBrush = new SolidBrush(ForeColor))
            {
                foreach (double tx in Ticks(_x0, _x1, _logX))
                {
                    PointF p = ToScreen(tx, _y0);
                    g.DrawLine(gridPen, p.X, _plotArea.Top, p.X, _plotArea.Bottom);
                    // Ticks are in mapped units, so on a log axis the label shows 10 raised to the
                    // tick value, the real data value.
                    string s = Fmt(_logX ? Math.Pow(10.0, tx) : tx);
                    SizeF sz = g.MeasureString(s, Font);
                    g.DrawString(s, Font, textBrush, p.X - sz.Width / 2f, _plotArea.Bottom + 2f);
                }
                foreach (double ty in Ticks(_y0, _y1, _logY))
                {
                    PointF p = ToScreen(_x0, ty);
                    g.DrawLine(gridPen, _plotArea.Left, p.Y, _plotArea.Right, p.Y);
                    string s = Fmt(_logY ? Math.Pow(10.0, ty) : ty);
                    SizeF sz = g.MeasureString(s, Font);
                    g.DrawString(s, Font, textBrush, _plotArea.Left - sz.Width - 2f, p.Y - sz.Height / 2f);
                }
                g.DrawRectangle(axisPen, _plotArea.X, _plotArea.Y, _plotArea.Width, _plotArea.Height);

                if (!string.IsNullOrEmpty(_axisX))
                {
                    SizeF sz = g.MeasureString(_axisX, Font);
                    g.DrawString(_axisX, Font, textBrush, _plotArea.Left + (_plotArea.Width - sz.Width) / 2f, Height - sz.Height - 2f);
                }
                if (!string.IsNullOrEmpty(_axisY))
                {
                    SizeF sz = g.MeasureString(_axisY, Font);
                    GraphicsState st = g.Save();
                    // The origin moves to the left edge, shifted down by half the text width from
                    // the centre. After the -90 degree turn, the title runs upward and is centred
                    // on the plot height.
                    g.TranslateTransform(2f, _plotArea.Top + (_plotArea.Height + sz.Width) / 2f);
                    g.RotateTransform(-90f);
                    g.DrawString(_axisY, Font, textBrush, 0f, 0f);
                    g.Restore(st);
                }
            }

            // The previous clip is kept so the legend, drawn afterwards, is not limited by the
            // plot-area clip.
            Region clip = g.Clip;
            g.SetClip(_plotArea);
            foreach (TimeHistorySeries s in _series)
            {
                if (s == null || s.X == null || s.Y == null) continue;
                int n = Math.Min(s.X.Length, s.Y.Length);
                var pts = new List<PointF>(n);
                using (var pen = new Pen(s.Color, 1.5f))
                {
                    for (int i = 0; i < n; i++)
                    {
                        double mx, my;
                        // A point that cannot be plotted (log of a non-positive value) breaks the line.
                        if (!Map(s.X[i], _logX, out mx) || !Map(s.Y[i], _logY, out my))
                        {
                            if (pts.Count > 1) g.DrawLines(pen, pts.ToArray());
                            pts.Clear();
                            continue;
                        }
                        pts.Add(ToScreen(mx, my));
                    }
                    // A run with a single point cannot form a line, so it is drawn as a 4 px dot.
                    if (pts.Count > 1) g.DrawLines(pen, pts.ToArray());
                    else if (pts.Count == 1) g.FillEllipse(new SolidBrush(s.Color), pts[0].X - 2f, pts[0].Y - 2f, 4f, 4f);
                }
            }
            g.Clip = clip;

            if (_showLegend) DrawLegend(g);
        }

        private void DrawLegend(Graphics g)
        {
            // Only series with a non-empty name get an entry, and the legend is skipped when none
            // have one.
            var names = new List<TimeHistorySeries>();
            foreach (TimeHistorySeries s in _series)
                if (s != null && !string.IsNullOrEmpty(s.Name)) names.Add(s);
            if (names.Count == 0) return;
            float w = 0f, h = 0f;
            foreach (TimeHistorySeries s in names)
            {
                SizeF sz = g.MeasureString(s.Name, Font);
                w = Math.Max(w, sz.Width);
                h = Math.Max(h, sz.Height);
            }
            // Each row is as tall as the tallest name. The extra 30 px of width holds the colour
            // line and spacing.
            float boxW = w + 30f, boxH = names.Count * h + 6f;
            // The legend is anchored 4 px inside the top-right corner of the plot rectangle.
            float x = _plotArea.Right - boxW - 4f, y = _plotArea.Top + 4f;
            using (var bg = new SolidBrush(Color.FromArgb(230, Color.White)))
            using (var border = new Pen(Color.Silver))
            using (var textBrush = new SolidBrush(ForeColor))
            {
                g.FillRectangle(bg, x, y, boxW, boxH);
                g.DrawRectangle(border, x, y, boxW, boxH);
                for (int i = 0; i < names.Count; i++)
                {
                    float ly = y + 3f + i * h;
                    using (var pen = new Pen(names[i].Color, 2f))
                        g.DrawLine(pen, x + 4f, ly + h / 2f, x + 22f, ly + h / 2f);
                    g.DrawString(names[i].Name, Font, textBrush, x + 26f, ly);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string text = "";
            if (_hasRange && _plotArea.Contains(e.Location))
            {
                // The search radius is 15 px. Squared distances are compared so no square root is
                // needed. With equal distances, the point found first keeps the hover.
                double best = 15.0 * 15.0;
                foreach (TimeHistorySeries s in _series)
                {
                    if (s == null || s.X == null || s.Y == null) continue;
                    int n = Math.Min(s.X.Length, s.Y.Length);
                    for (int i = 0; i < n; i++)
                    {
                        double mx, my;
                        if (!Map(s.X[i], _logX, out mx) || !Map(s.Y[i], _logY, out my)) continue;
                        PointF p = ToScreen(mx, my);
                        double d = (p.X - e.X) * (p.X - e.X) + (p.Y - e.Y) * (p.Y - e.Y);
                        if (d < best)
                        {
                            best = d;
                            // The text shows the raw X and Y values, not their log-mapped forms.
                            text = (string.IsNullOrEmpty(s.Name) ? "" : s.Name + ": ")
                                   + "X = " + Fmt(s.X[i]) + ", Y = " + Fmt(s.Y[i]);
                        }
                    }
                }
            }
            RaiseHover(text);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            RaiseHover("");
        }

        private void RaiseHover(string text)
        {
            // Moving within the area of the same nearest point, or outside any point, does not
            // raise the event again.
            if (text == _lastHover) return;
            _lastHover = text;
            HoverChanged?.Invoke(this, text);
        }
    }
}
