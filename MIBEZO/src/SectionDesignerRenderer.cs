/*
 * Builds the 2D section picture from geometry held on the host form, which also receives every
 * computed screen coordinate, so the renderer keeps no state of its own. Render swaps in a fresh
 * bitmap, runs the coordinate passes, and then DrowBars paints all layers onto that bitmap. Each
 * pass maps world values with x = startX2d + world * Zoom2d and y = startY2d - world * Zoom2d, so
 * world Y grows upward while screen Y grows downward. All element and point arrays are read from
 * index 1. The net-grid segments that DrowBars records are read by CalculateIntersectionPoint,
 * which Render calls before DrowBars.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Section designer bitmap rendering only (world geometry stays on <see cref="SectionDrawForm"/>).
    /// </summary>
    public sealed class SectionDesignerRenderer
    {
        /// <summary>
        /// Host form that supplies every count, world coordinate, zoom and origin, and that
        /// receives every screen coordinate computed here.
        /// </summary>
        private readonly SectionDrawForm _f;

        /// <summary>
        /// Coordinator-facing entry: full 2D section bitmap (host keeps geometry).
        /// </summary>
        public void Render()
        {
            // The bitmap must exist before DrowBars calls Graphics.FromImage on pictureBox1.Image,
            // so this step comes first.
            PlaneAria2d();
            // Every Calculate step writes the pixel fields that DrowBars reads, so they all have
            // to finish before painting starts.
            CalculateLineJoint2d();
            CalculateRECLineJoint2d();
            CalculateRECShapeJoint2d();
            CalculateCircleLineJoint2d();
            CalculateCIRCLEShapeJoint2d();
            CalculateClipJoint2d();
            CalculateJoint2d();
            FlangedWallsJoint2d();
            CalculateTeeShapeJoint2d();
            CalculateProfileJoint2d();
            // This reads the major grid segments and their counts as DrowBars left them on its
            // previous run with showNet on, because this render's grid lines are only recorded in
            // DrowBars below.
            CalculateIntersectionPoint();
            // Fiber points that cannot be mapped are stored as int.MinValue, and DrowBars skips
            // any fiber that holds that value.
            CalculateJointFiber2d();
            CalculateGridFiberLines2d();
            // Painting runs last, using one Graphics object on the new bitmap for every layer.
            DrowBars();
        }

        /// <param name="host">The owning section form.</param>
        public SectionDesignerRenderer(SectionDrawForm host) =>
            _f = host ?? throw new ArgumentNullException(nameof(host));

        /// <summary>
        /// Returns false instead of letting Convert.ToInt32 throw an OverflowException on NaN,
        /// infinite or out-of-range products. On success the value is rounded to the nearest
        /// integer, with halves going to even: 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        private static bool TryScaleToInt32(double world, double zoom, out int pixel)
        {
            // The out value is 0 on every failure path, so callers cannot read a partial result.
            pixel = 0;
            if (double.IsNaN(world) || double.IsInfinity(world) || double.IsNaN(zoom) ||
                double.IsInfinity(zoom))
                return false;
            // Example: world 120.4 at zoom 2 gives 240.8, which becomes pixel 241.
            double scaled = world * zoom;
            // Finite inputs can still overflow. A product of 3e9 exceeds int.MaxValue, and a very
            // large world value times a large zoom can reach Infinity, so the product is checked
            // separately from the inputs.
            if (double.IsNaN(scaled) || double.IsInfinity(scaled) ||
                scaled > int.MaxValue || scaled < int.MinValue)
                return false;
            pixel = Convert.ToInt32(scaled);
            return true;
        }

        /// <summary>
        /// Screen X for a world X, or any origin plus scaled offset, with the sum range-checked.
        /// Example: origin 400, world 50, zoom 2 gives 500.
        /// </summary>
        private static bool TryOriginPlusScale(int origin, double world, double zoom, out int pixel)
        {
            pixel = 0;
            if (!TryScaleToInt32(world, zoom, out int scaled)) return false;
            // Adding in long keeps int.MaxValue plus a positive offset from wrapping to a negative
            // pixel before the range check.
            long sum = (long)origin + scaled;
            if (sum > int.MaxValue || sum < int.MinValue) return false;
            pixel = (int)sum;
            return true;
        }

        /// <summary>
        /// Screen Y for a world Y: the scaled value is subtracted because world Y points up on
        /// screen. Example: origin 300, world 50, zoom 2 gives 200.
        /// </summary>
        private static bool TryOriginMinusScale(int origin, double world, double zoom, out int pixel)
        {
            pixel = 0;
            if (!TryScaleToInt32(world, zoom, out int scaled)) return false;
            // Subtracting in long has the same purpose as in TryOriginPlusScale: an out-of-range
            // difference fails instead of wrapping.
            long diff = (long)origin - scaled;
            if (diff > int.MaxValue || diff < int.MinValue) return false;
            pixel = (int)diff;
            return true;
        }

        /// <summary>
        /// Replaces the picture box image with a blank bitmap of the host's 2D bitmap size, which
        /// all later drawing targets.
        /// </summary>
        private void PlaneAria2d()
        {
            Bitmap bitmap1 = new Bitmap(_f.BitampWidth2d, _f.BitampHight2d);
            if (_f.pictureBox1.Image != null)
            {
                // The previous bitmap is disposed to free its GDI+ resources. It is then detached
                // before the new one is assigned, so the box never shows a disposed image.
                _f.pictureBox1.Image.Dispose();
                _f.pictureBox1.Image = null;
            }
            _f.pictureBox1.Image = bitmap1;
        }

        /// <summary>
        /// Point bars keep float precision, with no rounding. The diameter is scaled by zoom but
        /// not offset. Example: startX2d 400, XR 25, zoom 2 gives X2D 450.0, and YR 10 gives Y2D
        /// startY2d - 20.
        /// </summary>
        private void CalculateJoint2d()
        {
            for (int i = 1; i < _f.BarsNumber + 1; i++)
            {
                _f.Bar[i].X2D = (float)(_f.startX2d + _f.Bar[i].XR * _f.Zoom2d);
                _f.Bar[i].Y2D = (float)(_f.startY2d - _f.Bar[i].YR * _f.Zoom2d);
                _f.Bar[i].D2D = (float)(_f.Bar[i].DR * _f.Zoom2d);
            }
        }

        /// <summary>
        /// Both endpoints of each line bar are rounded to whole pixels with the shared origin-plus
        /// or origin-minus mapping.
        /// </summary>
        private void CalculateLineJoint2d()
        {
            for (int i = 1; i < _f.LineBarsNumber + 1; i++)
            {
                _f.LineBar[i].X12D = _f.startX2d + Convert.ToInt32(_f.LineBar[i].X1R * _f.Zoom2d);
                _f.LineBar[i].Y12D = _f.startY2d - Convert.ToInt32(_f.LineBar[i].Y1R * _f.Zoom2d);
                _f.LineBar[i].X22D = _f.startX2d + Convert.ToInt32(_f.LineBar[i].X2R * _f.Zoom2d);
                _f.LineBar[i].Y22D = _f.startY2d - Convert.ToInt32(_f.LineBar[i].Y2R * _f.Zoom2d);
            }
        }

        /// <summary>
        /// Clip endpoints are mapped the same way as line bars. DrowBars later draws the clip
        /// stroke between them and hooks at either end.
        /// </summary>
        private void CalculateClipJoint2d()
        {
            for (int i = 1; i < _f.ClipsNumber + 1; i++)
            {
                _f.Clip[i].X12D = _f.startX2d + Convert.ToInt32(_f.Clip[i].X1R * _f.Zoom2d);
                _f.Clip[i].Y12D = _f.startY2d - Convert.ToInt32(_f.Clip[i].Y1R * _f.Zoom2d);
                _f.Clip[i].X22D = _f.startX2d + Convert.ToInt32(_f.Clip[i].X2R * _f.Zoom2d);
                _f.Clip[i].Y22D = _f.startY2d - Convert.ToInt32(_f.Clip[i].Y2R * _f.Zoom2d);
            }
        }

        /// <summary>
        /// Each rectangle bar has a centre and four edges, at indices 1 to 4, and each edge has a
        /// start and an end point. All are mapped to pixels so DrowBars can draw the edges and
        /// place the tie rectangle.
        /// </summary>
        private void CalculateRECLineJoint2d()
        {
            for (int i = 1; i < _f.RecBarsNumber + 1; i++)
            {
                _f.RecLineBar[i].CenterX2D = _f.startX2d + Convert.ToInt32(_f.RecLineBar[i].CenterX * _f.Zoom2d);
                _f.RecLineBar[i].CenterY2D = _f.startY2d - Convert.ToInt32(_f.RecLineBar[i].CenterY * _f.Zoom2d);

                for (int j = 1; j < 5; j++)
                {
                    _f.RecLineBar[i].EDX12D[j] =
                        _f.startX2d + Convert.ToInt32(_f.RecLineBar[i].EDX1R[j] * _f.Zoom2d);
                    _f.RecLineBar[i].EDY12D[j] =
                        _f.startY2d - Convert.ToInt32(_f.RecLineBar[i].EDY1R[j] * _f.Zoom2d);
                    _f.RecLineBar[i].EDX22D[j] =
                        _f.startX2d + Convert.ToInt32(_f.RecLineBar[i].EDX2R[j] * _f.Zoom2d);
                    _f.RecLineBar[i].EDY22D[j] =
                        _f.startY2d - Convert.ToInt32(_f.RecLineBar[i].EDY2R[j] * _f.Zoom2d);
                }
            }
        }

        /// <summary>
        /// Each circle bar outline is held as exactly 32 points, at indices 1 to 32, plus a centre.
        /// The drawing code walks these same 32 indices.
        /// </summary>
        private void CalculateCircleLineJoint2d()
        {
            for (int i = 1; i < _f.CircleBarsNumber + 1; i++)
            {
                _f.CircleLineBar[i].CenterX2D =
                    _f.startX2d + Convert.ToInt32(_f.CircleLineBar[i].CenterX * _f.Zoom2d);
                _f.CircleLineBar[i].CenterY2D =
                    _f.startY2d - Convert.ToInt32(_f.CircleLineBar[i].CenterY * _f.Zoom2d);

                for (int j = 1; j < 33; j++)
                {
                    _f.CircleLineBar[i].PointX2D[j] =
                        _f.startX2d + Convert.ToInt32(_f.CircleLineBar[i].PointXR[j] * _f.Zoom2d);
                    _f.CircleLineBar[i].PointY2D[j] =
                        _f.startY2d - Convert.ToInt32(_f.CircleLineBar[i].PointYR[j] * _f.Zoom2d);
                }
            }
        }

        /// <summary>
        /// Recomputes the intersection points of the major grid lines.
        /// </summary>
        public void CalculateIntersectionPoint()
        {
            // Local copies of the grid-line counts set by DrowBars, which record how many vertical
            // (SX) and horizontal (SY) major lines were visible.
            int GridNumberSX = _f.GridNumberSX;
            int GridNumberSY = _f.GridNumberSY;
            // Resetting the count means each call rebuilds the intersection list from scratch
            // instead of appending to old points.
            _f.GridPointNumber = 0;

            // Every vertical major line is tested against every horizontal one, so at most SX * SY
            // points result.
            for (int Nx = 1; Nx < GridNumberSX + 1; Nx++)
            {
                var TX1RxS = _f.TX1Rx[Nx];
                var TY1RxS = _f.TY1Rx[Nx];
                var TX2RxS = _f.TX2Rx[Nx];
                var TY2RxS = _f.TY2Rx[Nx];
                for (int Ny = 1; Ny < GridNumberSY + 1; Ny++)
                {
                    var TX1RyS = _f.TX1Ry[Ny];
                    var TY1RyS = _f.TY1Ry[Ny];
                    var TX2RyS = _f.TX2Ry[Ny];
                    var TY2RyS = _f.TY2Ry[Ny];

                    // The host reports its result through its own fields INTERSECTION, TheX0 and
                    // TheY0, so they must be read right after this call, before the next pair is
                    // tested.
                    _f.checkintersection(
                        TX1RxS, TY1RxS, TX2RxS, TY2RxS, TX1RyS, TY1RyS, TX2RyS, TY2RyS);

                    // Only crossing pairs are stored. The counter is raised before storing, which
                    // keeps the list 1-based. Example: 3 vertical and 2 horizontal lines that all
                    // cross give GridPointNumber 6.
                    if (_f.INTERSECTION == 0) continue;
                    _f.GridPointNumber = _f.GridPointNumber + 1;
                    _f.GridXR[_f.GridPointNumber] = _f.TheX0;
                    _f.GridYR[_f.GridPointNumber] = _f.TheY0;
                    // Each stored intersection also gets its pixel position, using the same
                    // rounding mapping as the shapes.
                    _f.GridX2D[_f.GridPointNumber] =
                        _f.startX2d + Convert.ToInt32(_f.GridXR[_f.GridPointNumber] * _f.Zoom2d);
                    _f.GridY2D[_f.GridPointNumber] =
                        _f.startY2d - Convert.ToInt32(_f.GridYR[_f.GridPointNumber] * _f.Zoom2d);
                }
            }
        }

        /// <summary>
        /// Rectangle shapes use the same centre plus four-edge layout as rectangle bars, mapped to
        /// pixels in the same way.
        /// </summary>
        private void CalculateRECShapeJoint2d()
        {
            for (int i = 1; i < _f.RecShapeNumber + 1; i++)
            {
                _f.RecShape[i].CenterX2D = _f.startX2d + Convert.ToInt32(_f.RecShape[i].CenterX * _f.Zoom2d);
                _f.RecShape[i].CenterY2D = _f.startY2d - Convert.ToInt32(_f.RecShape[i].CenterY * _f.Zoom2d);

                for (int j = 1; j < 5; j++)
                {
                    _f.RecShape[i].EDX12D[j] =
                        _f.startX2d + Convert.ToInt32(_f.RecShape[i].EDX1R[j] * _f.Zoom2d);
                    _f.RecShape[i].EDY12D[j] =
                        _f.startY2d - Convert.ToInt32(_f.RecShape[i].EDY1R[j] * _f.Zoom2d);
                    _f.RecShape[i].EDX22D[j] =
                        _f.startX2d + Convert.ToInt32(_f.RecShape[i].EDX2R[j] * _f.Zoom2d);
                    _f.RecShape[i].EDY22D[j] =
                        _f.startY2d - Convert.ToInt32(_f.RecShape[i].EDY2R[j] * _f.Zoom2d);
                }
            }
        }

        /// <summary>
        /// Circle shape outlines use 32 points, the same as circle bars.
        /// </summary>
        private void CalculateCIRCLEShapeJoint2d()
        {
            for (int i = 1; i < _f.CircleShapeNumber + 1; i++)
            {
                _f.CircleShape[i].CenterX2D =
                    _f.startX2d + Convert.ToInt32(_f.CircleShape[i].CenterX * _f.Zoom2d);
                _f.CircleShape[i].CenterY2D =
                    _f.startY2d - Convert.ToInt32(_f.CircleShape[i].CenterY * _f.Zoom2d);

                for (int j = 1; j < 33; j++)
                {
                    _f.CircleShape[i].PointX2D[j] =
                        _f.startX2d + Convert.ToInt32(_f.CircleShape[i].PointXR[j] * _f.Zoom2d);
                    _f.CircleShape[i].PointY2D[j] =
                        _f.startY2d - Convert.ToInt32(_f.CircleShape[i].PointYR[j] * _f.Zoom2d);
                }
            }
        }

        /// <summary>
        /// Flanged wall outlines are fixed at 12 points, indices 1 to 12, and are read from
        /// PointXReal and PointYReal.
        /// </summary>
        private void FlangedWallsJoint2d()
        {
            for (int i = 1; i < _f.FlangedWallShapeNumber + 1; i++)
            {
                _f.FlangedWallShape[i].CenterX2D =
                    _f.startX2d + Convert.ToInt32(_f.FlangedWallShape[i].CenterX * _f.Zoom2d);
                _f.FlangedWallShape[i].CenterY2D =
                    _f.startY2d - Convert.ToInt32(_f.FlangedWallShape[i].CenterY * _f.Zoom2d);

                for (int j = 1; j < 13; j++)
                {
                    _f.FlangedWallShape[i].PointX2D[j] =
                        _f.startX2d + Convert.ToInt32(_f.FlangedWallShape[i].PointXReal[j] * _f.Zoom2d);
                    _f.FlangedWallShape[i].PointY2D[j] =
                        _f.startY2d - Convert.ToInt32(_f.FlangedWallShape[i].PointYReal[j] * _f.Zoom2d);
                }
            }
        }

        /// <summary>
        /// Profile shapes have variable-length point lists. Each loop runs up to its own count
        /// inclusive, and null slots in the profile array are skipped.
        /// </summary>
        private void CalculateProfileJoint2d()
        {
            for (int i = 1; i <= _f.ProfileShapeNumber; i++)
            {
                var s = _f.ProfileShape[i];
                if (s == null) continue;
                s.CenterX2D = _f.startX2d + Convert.ToInt32(s.CenterX * _f.Zoom2d);
                s.CenterY2D = _f.startY2d - Convert.ToInt32(s.CenterY * _f.Zoom2d);
                for (int j = 1; j <= s.PointCount; j++)
                {
                    s.PointX2D[j] = _f.startX2d + Convert.ToInt32(s.PointXReal[j] * _f.Zoom2d);
                    s.PointY2D[j] = _f.startY2d - Convert.ToInt32(s.PointYReal[j] * _f.Zoom2d);
                }
                for (int j = 1; j <= s.HoleCount; j++)
                {
                    s.HoleX2D[j] = _f.startX2d + Convert.ToInt32(s.HoleX[j] * _f.Zoom2d);
                    s.HoleY2D[j] = _f.startY2d - Convert.ToInt32(s.HoleY[j] * _f.Zoom2d);
                }
                for (int j = 1; j <= s.TieCount; j++)
                {
                    s.TieX2D[j] = _f.startX2d + Convert.ToInt32(s.TieX[j] * _f.Zoom2d);
                    s.TieY2D[j] = _f.startY2d - Convert.ToInt32(s.TieY[j] * _f.Zoom2d);
                }
                for (int j = 1; j <= s.FlangeTieCount; j++)
                {
                    s.FlangeTieX2D[j] = _f.startX2d + Convert.ToInt32(s.FlangeTieX[j] * _f.Zoom2d);
                    s.FlangeTieY2D[j] = _f.startY2d - Convert.ToInt32(s.FlangeTieY[j] * _f.Zoom2d);
                }
                for (int j = 1; j <= s.RightTieCount; j++)
                {
                    s.RightTieX2D[j] = _f.startX2d + Convert.ToInt32(s.RightTieX[j] * _f.Zoom2d);
                    s.RightTieY2D[j] = _f.startY2d - Convert.ToInt32(s.RightTieY[j] * _f.Zoom2d);
                }
                for (int j = 1; j <= s.BottomTieCount; j++)
                {
                    s.BottomTieX2D[j] = _f.startX2d + Convert.ToInt32(s.BottomTieX[j] * _f.Zoom2d);
                    s.BottomTieY2D[j] = _f.startY2d - Convert.ToInt32(s.BottomTieY[j] * _f.Zoom2d);
                }
                // Inner ties are mapped only when the pixel array exists, and the loop also stops
                // at that array's length, so an InnerTieCount larger than the array is cut short.
                if (s.InnerTieX2D != null)
                    for (int j = 1; j <= s.InnerTieCount && j < s.InnerTieX2D.Length; j++)
                    {
                        s.InnerTieX2D[j] = _f.startX2d + Convert.ToInt32(s.InnerTieX[j] * _f.Zoom2d);
                        s.InnerTieY2D[j] = _f.startY2d - Convert.ToInt32(s.InnerTieY[j] * _f.Zoom2d);
                    }
            }
        }

        /// <summary>
        /// Hatch-fills each profile polygon, outlines it and its hole, then draws
        /// the centre axes.
        /// </summary>
        private void DrawProfileShapes(Graphics g, Pen pen)
        {
            for (int m = 1; m <= _f.ProfileShapeNumber; m++)
            {
                var s = _f.ProfileShape[m];
                // A filled polygon needs at least three points, so null or degenerate profiles
                // draw nothing at all, including no axes.
                if (s == null || s.PointCount < 3) continue;
                // Turns the 1-based pixel arrays into the 0-based PointF array that GraphicsPath
                // expects.
                var pts = ScreenPoints(s.PointX2D, s.PointY2D, s.PointCount);
                using (var path = new GraphicsPath())
                {
                    path.AddPolygon(pts);
                    if (s.HoleCount >= 3)
                    {
                        // Alternate fill: the hole ring stays unhatched.
                        path.AddPolygon(ScreenPoints(s.HoleX2D, s.HoleY2D, s.HoleCount));
                        // With Alternate fill, the region inside both the outer polygon and the
                        // hole polygon counts as outside, so the hatch skips the hole.
                        path.FillMode = FillMode.Alternate;
                    }
                    using (var hb = new HatchBrush(HatchStyle.Percent25, Color.Gray,
                        Color.FromArgb(30, Color.White)))
                        g.FillPath(hb, path);
                }

                // A new pen is built for each shape: navy, 2 px and dashed when selected,
                // otherwise black 1 px. It is disposed once the outline and hole are drawn.
                pen = new Pen(s.Selected == 1 ? Color.Navy : Color.Black,
                    s.Selected == 1 ? 2f : 1f);
                if (s.Selected == 1) pen.DashPattern = new float[] { 5, 3, 5, 3 };
                DrawClosed(g, pen, s.PointX2D, s.PointY2D, s.PointCount);
                if (s.HoleCount >= 3)
                    DrawClosed(g, pen, s.HoleX2D, s.HoleY2D, s.HoleCount);
                pen.Dispose();

                using (var axis = new Pen(Color.Blue, 1f))
                {
                    int cx = s.CenterX2D, cy = s.CenterY2D;
                    // Each axis arm is 30 world units long. Example: at zoom 2 each arm is 60 px,
                    // so the blue cross spans 120 px in each direction.
                    int arm = Convert.ToInt32(30 * _f.Zoom2d);
                    g.DrawLine(axis, cx - arm, cy, cx + arm, cy);
                    g.DrawLine(axis, cx, cy - arm, cx, cy + arm);
                }
            }
        }

        /// <summary>
        /// Draws each profile's ties as round-cap closed paths; flange, right and
        /// bottom ties take their own diameters when set, else the tie diameter.
        /// </summary>
        private void DrawProfileTies(Graphics g)
        {
            for (int m = 1; m <= _f.ProfileShapeNumber; m++)
            {
                var s = _f.ProfileShape[m];
                if (s == null) continue;
                // The main tie ring uses TieDiameter when it is positive and otherwise falls back
                // to WebTie.
                if (s.TieCount >= 3)
                    DrawOneProfileTie(g, s.Kind,
                        s.TieDiameter > 0 ? s.TieDiameter : s.WebTie,
                        s.TieX2D, s.TieY2D, s.TieCount);
                // Only kind 3 profiles draw an inner tie. It is passed kind 3, so
                // DrawOneProfileTie draws it as an ellipse. Its diameter falls back to
                // TieDiameter.
                if (s.Kind == 3 && s.InnerTieCount >= 3 &&
                    s.InnerTieX2D != null)
                    DrawOneProfileTie(g, 3,
                        s.InnerTieDiameter > 0 ? s.InnerTieDiameter : s.TieDiameter,
                        s.InnerTieX2D, s.InnerTieY2D, s.InnerTieCount);
                if (s.FlangeTieCount >= 3)
                {
                    // Kind 2 takes the flange tie size from BoxTie[3], and other kinds take it
                    // from FlangeTie. A non-positive value falls back to TieDiameter. Example:
                    // kind 2, BoxTie[3] = 0, TieDiameter = 8 gives 8.
                    double fd = s.Kind == 2
                        ? (s.BoxTie[3] > 0 ? s.BoxTie[3] : s.TieDiameter)
                        : (s.FlangeTie > 0 ? s.FlangeTie : s.TieDiameter);
                    // Kind 1 is passed so the flange tie is drawn as a closed polygon path, not as
                    // an ellipse.
                    DrawOneProfileTie(g, 1, fd,
                        s.FlangeTieX2D, s.FlangeTieY2D, s.FlangeTieCount);
                }
                // The right and bottom ties read BoxTie[2] and BoxTie[4] in the same way, with the
                // same TieDiameter fallback.
                if (s.RightTieCount >= 3)
                    DrawOneProfileTie(g, 1,
                        s.BoxTie[2] > 0 ? s.BoxTie[2] : s.TieDiameter,
                        s.RightTieX2D, s.RightTieY2D, s.RightTieCount);
                if (s.BottomTieCount >= 3)
                    DrawOneProfileTie(g, 1,
                        s.BoxTie[4] > 0 ? s.BoxTie[4] : s.TieDiameter,
                        s.BottomTieX2D, s.BottomTieY2D, s.BottomTieCount);
            }
        }

        private void DrawOneProfileTie(Graphics g, int kind, double diameter,
            int[] x, int[] y, int count)
        {
            // The stroke width is the tie diameter in pixels, kept at 1 px or more. Example:
            // diameter 10 at zoom 0.05 is 0.5 px and is raised to 1.
            float pen = (float)(diameter * _f.Zoom2d);
            if (pen < 1f) pen = 1f;
            using (var p = new Pen(Color.Gray, pen))
            {
                // Round joins and caps keep thick tie strokes from showing mitred spikes at sharp
                // polygon corners.
                p.LineJoin = LineJoin.Round;
                p.StartCap = LineCap.Round;
                p.EndCap = LineCap.Round;

                // Kind 3 draws the ellipse that fits the bounding box of the tie points. Example:
                // x from 10 to 50 and y from 20 to 40 give an ellipse at (10, 20), 40 wide and 20
                // high. Index 1 must exist; the callers only pass three or more points.
                if (kind == 3)
                {
                    float minX = x[1], maxX = x[1], minY = y[1], maxY = y[1];
                    for (int k = 2; k <= count; k++)
                    {
                        if (x[k] < minX) minX = x[k];
                        if (x[k] > maxX) maxX = x[k];
                        if (y[k] < minY) minY = y[k];
                        if (y[k] > maxY) maxY = y[k];
                    }
                    g.DrawEllipse(p, minX, minY, maxX - minX, maxY - minY);
                }
                else
                {
                    // Every other kind strokes the tie points as a closed polygon.
                    DrawClosedPath(g, p, x, y, count);
                }
            }
        }

        /// <summary>
        /// Copies entries 1 to count of the 1-based arrays into a new 0-based array of length
        /// count. Slot 0 of the inputs is ignored, and a count of 0 gives an empty array.
        /// </summary>
        private static PointF[] ScreenPoints(int[] x, int[] y, int count)
        {
            var p = new PointF[count];
            for (int k = 1; k <= count; k++) p[k - 1] = new PointF(x[k], y[k]);
            return p;
        }

        /// <summary>
        /// Returns without drawing for fewer than three points. AddPolygon closes the figure, so no
        /// explicit last-to-first segment is needed.
        /// </summary>
        private static void DrawClosedPath(Graphics g, Pen pen, int[] x, int[] y, int count)
        {
            if (count < 3) return;
            using (var path = new GraphicsPath())
            {
                path.AddPolygon(ScreenPoints(x, y, count));
                g.DrawPath(pen, path);
            }
        }

        /// <summary>
        /// Draws one segment per vertex and wraps the last back to the first. Example: count 4
        /// draws 1-2, 2-3, 3-4 and 4-1. There is no minimum count, unlike DrawClosedPath.
        /// </summary>
        private static void DrawClosed(Graphics g, Pen pen, int[] x, int[] y, int count)
        {
            for (int k = 1; k <= count; k++)
            {
                int next = k == count ? 1 : k + 1;
                g.DrawLine(pen, x[k], y[k], x[next], y[next]);
            }
        }

        /// <summary>
        /// Tee shape outlines are fixed at 8 points, indices 1 to 8.
        /// </summary>
        private void CalculateTeeShapeJoint2d()
        {
            for (int i = 1; i < _f.TeeShapeNumber + 1; i++)
            {
                _f.TeeShape[i].CenterX2D = _f.startX2d + Convert.ToInt32(_f.TeeShape[i].CenterX * _f.Zoom2d);
                _f.TeeShape[i].CenterY2D = _f.startY2d - Convert.ToInt32(_f.TeeShape[i].CenterY * _f.Zoom2d);

                for (int j = 1; j < 9; j++)
                {
                    _f.TeeShape[i].PointX2D[j] =
                        _f.startX2d + Convert.ToInt32(_f.TeeShape[i].PointXReal[j] * _f.Zoom2d);
                    _f.TeeShape[i].PointY2D[j] =
                        _f.startY2d - Convert.ToInt32(_f.TeeShape[i].PointYReal[j] * _f.Zoom2d);
                }
            }
        }

        /// <summary>
        /// Maps each mesh line from the host's mesh object. If any of the four coordinates fails to
        /// fit an int, all four pixel values for that line are set to 0.
        /// </summary>
        private void CalculateGridFiberLines2d()
        {
            for (int i = 1; i <= _f.CallMesh.AllLine; i++)
            {
                if (TryOriginPlusScale(_f.startX2d, _f.CallMesh.LineX1Real[i], _f.Zoom2d,
                        out int x1) &&
                    TryOriginPlusScale(_f.startX2d, _f.CallMesh.LineX2Real[i], _f.Zoom2d, out int x2) &&
                    TryOriginMinusScale(_f.startY2d, _f.CallMesh.LineY1Real[i], _f.Zoom2d,
                        out int y1) &&
                    TryOriginMinusScale(_f.startY2d, _f.CallMesh.LineY2Real[i], _f.Zoom2d, out int y2))
                {
                    _f.GridFiberX1D[i] = x1;
                    _f.GridFiberX2D[i] = x2;
                    _f.GridFiberY1D[i] = y1;
                    _f.GridFiberY2D[i] = y2;
                }
                else
                {
                    _f.GridFiberX1D[i] = _f.GridFiberX2D[i] = _f.GridFiberY1D[i] = _f.GridFiberY2D[i] = 0;
                }
            }
        }

        /// <summary>
        /// Maps every point of every mesh fiber polygon. On failure, both coordinates of that point
        /// are set to int.MinValue, a value DrowBars treats as unusable.
        /// </summary>
        private void CalculateJointFiber2d()
        {
            for (int i = 1; i <= _f.CallMesh.AriaNoF; i++)
            {
                for (int j = 1; j <= _f.CallMesh.AriaPointNoF[i]; j++)
                {
                    if (TryOriginPlusScale(_f.startX2d, _f.CallMesh.AriaPointXF[i, j], _f.Zoom2d, out int px) &&
                        TryOriginMinusScale(_f.startY2d, _f.CallMesh.AriaPointYF[i, j], _f.Zoom2d, out int py))
                    {
                        _f.AriaPointXintF[i, j] = px;
                        _f.AriaPointYintF[i, j] = py;
                    }
                    else
                    {
                        _f.AriaPointXintF[i, j] = int.MinValue;
                        _f.AriaPointYintF[i, j] = int.MinValue;
                    }
                }
            }
        }

        /// <summary>
        /// Paints every layer in a fixed order: net grid, rectangle shapes, flanged walls, circle
        /// shapes, tees, profiles, rectangle bars, circle bars, profile ties, fibers, line bars,
        /// clips, point bars, global axis, and rectangle shape local axes. Later layers cover
        /// earlier ones. The font, the last brush and the Graphics object are disposed at the end.
        /// </summary>
        private void DrowBars()
        {
            Graphics g = Graphics.FromImage(_f.pictureBox1.Image);
            Font N = new Font("Tahoma", 14, FontStyle.Bold, GraphicsUnit.Pixel);
            SolidBrush br = new SolidBrush(Color.Black);
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            Pen pn = new Pen(Color.LightGray, 1);
            // The visible extent for the grid lines comes from pictureBox2's size, not from the
            // bitmap's size.
            int Wi = _f.pictureBox2.Width;
            int He = _f.pictureBox2.Height;
            float h1 = 0, h2 = 0, h3 = 0, h4 = 0;

            // With showNet set, a light minor grid is drawn every 50 world units and a darker
            // major grid every 500. The major lines are also recorded as world segments for
            // CalculateIntersectionPoint.
            if (_f.showNet == 1)
            {
                double c = 50, ca = 500;
                int SPX = Convert.ToInt32(c * _f.Zoom2d);
                int SPY = 10 * SPX;
                // Counts how many minor spacings fit between the origin and each edge, plus one.
                // Example: startX2d 400 at zoom 2 gives 400 / 100 = 4, plus 1 = 5, so the loop
                // tries x = 400, 300, 200, 100, 0 and -100, and the last fails the range check.
                int N1R = Convert.ToInt32(_f.startX2d / (c * _f.Zoom2d)) + 1;
                int N2R = Convert.ToInt32((Wi - _f.startX2d) / (c * _f.Zoom2d)) + 1;
                // A count goes negative when the origin lies beyond that edge. Clamping to zero
                // still leaves one iteration, P = 0, which the bounds check then filters.
                if (N1R < 0) N1R = 0;
                if (N2R < 0) N2R = 0;
                int MR = Convert.ToInt32(_f.startY2d / (c * _f.Zoom2d)) + 1;
                int MI = Convert.ToInt32((He - _f.startY2d) / (c * _f.Zoom2d)) + 1;
                if (MR < 0) MR = 0;
                if (MI < 0) MI = 0;

                pn = new Pen(Color.LightGray, 1);
                // Vertical lines left of and through the origin. Lines outside 0 to Wi are skipped
                // rather than clipped.
                for (int P = 0; P < N1R + 1; P++)
                {
                    int X1 = _f.startX2d - Convert.ToInt32(P * c * _f.Zoom2d);
                    if (X1 >= 0 & X1 <= Wi)
                    {
                        h1 = X1;
                        h2 = 0;
                        h3 = h1;
                        h4 = He;
                        g.DrawLine(pn, h1, h2, h3, h4);
                    }
                }

                // Vertical lines right of the origin. P = 0 repeats the origin line, which simply
                // redraws the same pixels.
                for (int P = 0; P < N2R + 1; P++)
                {
                    int X2 = _f.startX2d + Convert.ToInt32(P * c * _f.Zoom2d);
                    if (X2 >= 0 & X2 <= Wi)
                    {
                        h1 = X2;
                        h2 = 0;
                        h3 = h1;
                        h4 = He;
                        g.DrawLine(pn, h1, h2, h3, h4);
                    }
                }

                // Horizontal minor lines above the origin, which have smaller screen Y, and below
                // it in the next loop, each limited to 0 to He.
                for (int P = 0; P < MR + 1; P++)
                {
                    int Y1 = _f.startY2d - Convert.ToInt32(P * c * _f.Zoom2d);
                    if (Y1 >= 0 & Y1 <= He)
                    {
                        h1 = 0;
                        h2 = Y1;
                        h3 = Wi;
                        h4 = h2;
                        g.DrawLine(pn, h1, h2, h3, h4);
                    }
                }

                for (int P = 0; P < MI + 1; P++)
                {
                    int Y2 = _f.startY2d + Convert.ToInt32(P * c * _f.Zoom2d);
                    if (Y2 >= 0 & Y2 <= He)
                    {
                        h1 = 0;
                        h2 = Y2;
                        h3 = Wi;
                        h4 = h2;
                        g.DrawLine(pn, h1, h2, h3, h4);
                    }
                }

                // The major grid uses the same counting with a 500-unit spacing. Example: zoom 2
                // and startX2d 400 give 400 / 1000 = 0.4, which rounds to 0, plus 1 = 1.
                int N1RG = Convert.ToInt32(_f.startX2d / (ca * _f.Zoom2d)) + 1;
                int N2RG = Convert.ToInt32((Wi - _f.startX2d) / (ca * _f.Zoom2d)) + 1;
                if (N1RG < 0) N1RG = 0;
                if (N2RG < 0) N2RG = 0;
                int MRG = Convert.ToInt32(_f.startY2d / (ca * _f.Zoom2d)) + 1;
                int MIG = Convert.ToInt32((He - _f.startY2d) / (ca * _f.Zoom2d)) + 1;
                if (MRG < 0) MRG = 0;
                if (MIG < 0) MIG = 0;
                int KS = 0;
                pn = new Pen(Color.Gray, 1);
                int Ni, Nj;
                // Ni and Nj give each major line a world extent of ±1,000,000, so the segments
                // passed to checkintersection cross anywhere a section could lie.
                Ni = 1000000;
                Nj = 1000000;
                // Each visible major vertical line is recorded at world x = -P*500 from y = +1e6
                // to -1e6. KS runs on across the left and right loops, so both sides share one
                // 1-based list, and the origin line is recorded by both.
                for (int P = 0; P < N1RG + 1; P++)
                {
                    int X1 = _f.startX2d - Convert.ToInt32(P * ca * _f.Zoom2d);
                    if (X1 >= 0 & X1 <= Wi)
                    {
                        KS = KS + 1;
                        h1 = X1;
                        h2 = 0;
                        h3 = h1;
                        h4 = He;
                        g.DrawLine(pn, h1, h2, h3, h4);
                        _f.TX1Rx[KS] = -(P * ca);
                        _f.TY1Rx[KS] = Nj;
                        _f.TX2Rx[KS] = _f.TX1Rx[KS];
                        _f.TY2Rx[KS] = -_f.TY1Rx[KS];
                    }
                }

                for (int P = 0; P < N2RG + 1; P++)
                {
                    int X22_ = _f.startX2d + Convert.ToInt32(P * ca * _f.Zoom2d);
                    if (X22_ >= 0 & X22_ <= Wi)
                    {
                        KS = KS + 1;
                        h1 = X22_;
                        h2 = 0;
                        h3 = h1;
                        h4 = He;
                        g.DrawLine(pn, h1, h2, h3, h4);
                        _f.TX1Rx[KS] = P * ca;
                        _f.TY1Rx[KS] = Nj;
                        _f.TX2Rx[KS] = _f.TX1Rx[KS];
                        _f.TY2Rx[KS] = -_f.TY1Rx[KS];
                    }
                }

                // The number of recorded vertical segments becomes GridNumberSX, which is the
                // outer loop bound in CalculateIntersectionPoint.
                _f.GridNumberSX = KS;
                KS = 0;
                // KS restarts for the horizontal list. Lines above the origin sit at world y =
                // P*500 and lines below at -P*500, matching the upward world Y axis.
                for (int P = 0; P < MRG + 1; P++)
                {
                    int Y1 = _f.startY2d - Convert.ToInt32(P * ca * _f.Zoom2d);
                    if (Y1 >= 0 & Y1 <= He)
                    {
                        KS = KS + 1;
                        h1 = 0;
                        h2 = Y1;
                        h3 = Wi;
                        h4 = h2;
                        g.DrawLine(pn, h1, h2, h3, h4);
                        _f.TX1Ry[KS] = Ni;
                        _f.TY1Ry[KS] = P * ca;
                        _f.TX2Ry[KS] = -_f.TX1Ry[KS];
                        _f.TY2Ry[KS] = _f.TY1Ry[KS];
                    }
                }

                for (int P = 0; P < MIG + 1; P++)
                {
                    int Y2 = _f.startY2d + Convert.ToInt32(P * ca * _f.Zoom2d);
                    if (Y2 >= 0 & Y2 <= He)
                    {
                        KS = KS + 1;
                        h1 = 0;
                        h2 = Y2;
                        h3 = Wi;
                        h4 = h2;
                        g.DrawLine(pn, h1, h2, h3, h4);
                        _f.TX1Ry[KS] = Ni;
                        _f.TY1Ry[KS] = -(P * ca);
                        _f.TX2Ry[KS] = -_f.TX1Ry[KS];
                        _f.TY2Ry[KS] = _f.TY1Ry[KS];
                    }
                }

                // The horizontal count becomes GridNumberSY, the inner loop bound for the
                // intersection search.
                _f.GridNumberSY = KS;
            }

            for (int H = 1; H < _f.RecShapeNumber + 1; H++)
            {
                // The fill polygon uses re[1] to re[4], with re[0] and re[5] repeating re[1] to
                // close the ring.
                PointF[] re = new PointF[6];
                pn = new Pen(Color.Black, 1);
                // Each of the four edges checks its own selection flag, so a single selected edge
                // is drawn navy, 2 px and dashed while the rest stay black.
                if (_f.RecShape[H].EDSelected[1] == 1)
                {
                    pn = new Pen(Color.Navy, 2);
                    float[] dashValues1 = { 5, 3, 5, 3 };
                    pn.DashPattern = dashValues1;
                }

                h1 = _f.RecShape[H].EDX12D[1];
                h2 = _f.RecShape[H].EDY12D[1];
                h3 = _f.RecShape[H].EDX22D[1];
                h4 = _f.RecShape[H].EDY22D[1];
                g.DrawLine(pn, h1, h2, h3, h4);
                re[1].X = h1;
                re[1].Y = h2;

                pn = new Pen(Color.Black, 1);
                if (_f.RecShape[H].EDSelected[2] == 1)
                {
                    pn = new Pen(Color.Navy, 2);
                    float[] dashValues1 = { 5, 3, 5, 3 };
                    pn.DashPattern = dashValues1;
                }

                h1 = _f.RecShape[H].EDX12D[2];
                h2 = _f.RecShape[H].EDY12D[2];
                h3 = _f.RecShape[H].EDX22D[2];
                h4 = _f.RecShape[H].EDY22D[2];
                g.DrawLine(pn, h1, h2, h3, h4);
                re[2].X = h1;
                re[2].Y = h2;

                pn = new Pen(Color.Black, 1);
                if (_f.RecShape[H].EDSelected[3] == 1)
                {
                    pn = new Pen(Color.Navy, 2);
                    float[] dashValues1 = { 5, 3, 5, 3 };
                    pn.DashPattern = dashValues1;
                }

                h1 = _f.RecShape[H].EDX12D[3];
                h2 = _f.RecShape[H].EDY12D[3];
                h3 = _f.RecShape[H].EDX22D[3];
                h4 = _f.RecShape[H].EDY22D[3];
                g.DrawLine(pn, h1, h2, h3, h4);
                re[3].X = h1;
                re[3].Y = h2;

                pn = new Pen(Color.Black, 1);
                if (_f.RecShape[H].EDSelected[4] == 1)
                {
                    pn = new Pen(Color.Navy, 2);
                    float[] dashValues1 = { 5, 3, 5, 3 };
                    pn.DashPattern = dashValues1;
                }

                h1 = _f.RecShape[H].EDX12D[4];
                h2 = _f.RecShape[H].EDY12D[4];
                h3 = _f.RecShape[H].EDX22D[4];
                h4 = _f.RecShape[H].EDY22D[4];
                g.DrawLine(pn, h1, h2, h3, h4);
                re[4].X = h1;
                re[4].Y = h2;

                re[5].X = re[1].X;
                re[5].Y = re[1].Y;
                re[0] = re[1];

                // The hatch is filled after the edges are stroked, so the semi-transparent hatch
                // is painted over the outline pixels.
                HatchBrush hb = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
                g.FillPolygon(hb, re);
            }

            // Flanged walls draw 12 edges, with edge 12 wrapping from point 12 back to point 1.
            // Each edge's start point goes into re[1] to re[12], and re[0] and re[13] repeat point
            // 1 to close the fill.
            for (int H = 1; H < _f.FlangedWallShapeNumber + 1; H++)
            {
                PointF[] re = new PointF[14];
                pn = new Pen(Color.Black, 1);
                // One selection flag covers the whole wall: when it is set, every edge uses the
                // navy 2 px dashed pen.
                if (_f.FlangedWallShape[H].Selected == 1)
                {
                    pn = new Pen(Color.Navy, 2);
                    float[] dashValues1 = { 5, 3, 5, 3 };
                    pn.DashPattern = dashValues1;
                }

                for (int K = 1; K < 13; K++)
                {
                    if (K < 12)
                    {
                        h1 = _f.FlangedWallShape[H].PointX2D[K];
                        h2 = _f.FlangedWallShape[H].PointY2D[K];
                        h3 = _f.FlangedWallShape[H].PointX2D[K + 1];
                        h4 = _f.FlangedWallShape[H].PointY2D[K + 1];
                    }

                    if (K == 12)
                    {
                        h1 = _f.FlangedWallShape[H].PointX2D[12];
                        h2 = _f.FlangedWallShape[H].PointY2D[12];
                        h3 = _f.FlangedWallShape[H].PointX2D[1];
                        h4 = _f.FlangedWallShape[H].PointY2D[1];
                    }

                    g.DrawLine(pn, h1, h2, h3, h4);
                    re[K].X = h1;
                    re[K].Y = h2;
                }

                re[13].X = re[1].X;
                re[13].Y = re[1].Y;
                re[0] = re[1];
                HatchBrush hb = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
                g.FillPolygon(hb, re);

                // The blue centre cross reaches 30 world units each way. Example: centre (300,
                // 200) at zoom 1.5 gives a horizontal arm from x 345 to 255.
                pn = new Pen(Color.Blue, 1);
                h1 = Convert.ToInt32(_f.FlangedWallShape[H].CenterX2D + 30 * _f.Zoom2d);
                h2 = _f.FlangedWallShape[H].CenterY2D;
                h3 = Convert.ToInt32(_f.FlangedWallShape[H].CenterX2D - 30 * _f.Zoom2d);
                h4 = h2;
                g.DrawLine(pn, h1, h2, h3, h4);
                h1 = _f.FlangedWallShape[H].CenterX2D;
                h2 = Convert.ToInt32(_f.FlangedWallShape[H].CenterY2D + 30 * _f.Zoom2d);
                h3 = h1;
                h4 = Convert.ToInt32(_f.FlangedWallShape[H].CenterY2D - 30 * _f.Zoom2d);
                g.DrawLine(pn, h1, h2, h3, h4);
            }

            // Circle shapes draw 31 segments between consecutive points and then close from point
            // 32 to point 1. The selected style is a thicker 3 px navy pen with a short 2-1 dash.
            for (int H = 1; H < _f.CircleShapeNumber + 1; H++)
            {
                PointF[] re = new PointF[34];
                double Dc = _f.CircleShape[H].Diameter;
                pn = new Pen(Color.Black, 1);
                if (_f.CircleShape[H].Selected == 1)
                {
                    pn = new Pen(Color.Navy, 3);
                    float[] dashValues1 = { 2, 1, 2, 1 };
                    pn.DashPattern = dashValues1;
                }

                for (int K = 1; K < 32; K++)
                {
                    h1 = _f.CircleShape[H].PointX2D[K];
                    h2 = _f.CircleShape[H].PointY2D[K];
                    h3 = _f.CircleShape[H].PointX2D[K + 1];
                    h4 = _f.CircleShape[H].PointY2D[K + 1];
                    g.DrawLine(pn, h1, h2, h3, h4);
                    re[K].X = h1;
                    re[K].Y = h2;
                }

                h1 = _f.CircleShape[H].PointX2D[32];
                h2 = _f.CircleShape[H].PointY2D[32];
                h3 = _f.CircleShape[H].PointX2D[1];
                h4 = _f.CircleShape[H].PointY2D[1];
                g.DrawLine(pn, h1, h2, h3, h4);
                // re holds points 1 to 32 in slots 1 to 32, and slots 33 and 0 both hold point 1,
                // so the fill polygon starts and ends at the same place.
                re[32].X = h1;
                re[32].Y = h2;
                re[33].X = h3;
                re[33].Y = h4;
                re[0] = re[33];
                HatchBrush hb = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
                g.FillPolygon(hb, re);

                pn = new Pen(Color.Blue, 1);
                h1 = Convert.ToInt32(_f.CircleShape[H].CenterX2D + 30 * _f.Zoom2d);
                h2 = _f.CircleShape[H].CenterY2D;
                h3 = Convert.ToInt32(_f.CircleShape[H].CenterX2D - 30 * _f.Zoom2d);
                h4 = h2;
                g.DrawLine(pn, h1, h2, h3, h4);
                h1 = _f.CircleShape[H].CenterX2D;
                h2 = Convert.ToInt32(_f.CircleShape[H].CenterY2D + 30 * _f.Zoom2d);
                h3 = h1;
                h4 = Convert.ToInt32(_f.CircleShape[H].CenterY2D - 30 * _f.Zoom2d);
                g.DrawLine(pn, h1, h2, h3, h4);
            }

            // Tee shapes follow the flanged wall pattern with 8 edges: edge 8 wraps to point 1,
            // and re[0] and re[9] repeat point 1.
            for (int H = 1; H < _f.TeeShapeNumber + 1; H++)
            {
                PointF[] re = new PointF[10];
                pn = new Pen(Color.Black, 1);
                if (_f.TeeShape[H].Selected == 1)
                {
                    pn = new Pen(Color.Navy, 2);
                    float[] dashValues1 = { 5, 3, 5, 3 };
                    pn.DashPattern = dashValues1;
                }

                for (int K = 1; K < 9; K++)
                {
                    if (K < 8)
                    {
                        h1 = _f.TeeShape[H].PointX2D[K];
                        h2 = _f.TeeShape[H].PointY2D[K];
                        h3 = _f.TeeShape[H].PointX2D[K + 1];
                        h4 = _f.TeeShape[H].PointY2D[K + 1];
                    }

                    if (K == 8)
                    {
                        h1 = _f.TeeShape[H].PointX2D[8];
                        h2 = _f.TeeShape[H].PointY2D[8];
                        h3 = _f.TeeShape[H].PointX2D[1];
                        h4 = _f.TeeShape[H].PointY2D[1];
                    }

                    g.DrawLine(pn, h1, h2, h3, h4);
                    re[K].X = h1;
                    re[K].Y = h2;
                }

                re[9].X = re[1].X;
                re[9].Y = re[1].Y;
                re[0] = re[1];

                HatchBrush hb = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
                g.FillPolygon(hb, re);

                pn = new Pen(Color.Blue, 1);
                h1 = Convert.ToInt32(_f.TeeShape[H].CenterX2D + 30 * _f.Zoom2d);
                h2 = _f.TeeShape[H].CenterY2D;
                h3 = Convert.ToInt32(_f.TeeShape[H].CenterX2D - 30 * _f.Zoom2d);
                h4 = h2;
                g.DrawLine(pn, h1, h2, h3, h4);
                h1 = _f.TeeShape[H].CenterX2D;
                h2 = Convert.ToInt32(_f.TeeShape[H].CenterY2D + 30 * _f.Zoom2d);
                h3 = h1;
                h4 = Convert.ToInt32(_f.TeeShape[H].CenterY2D - 30 * _f.Zoom2d);
                g.DrawLine(pn, h1, h2, h3, h4);
            }

            // Profiles are drawn after the fixed-vertex shapes and before the bars, so bars and
            // ties appear on top of their hatch.
            DrawProfileShapes(g, pn);

            for (int H = 1; H < _f.RecBarsNumber + 1; H++)
            {
                // TE1R is the tie width in pixels and TE2R is half of it. The half-width moves
                // each rectangle corner inward, so the thick tie stroke, which is centred on its
                // path, stays inside the bar outline.
                int TE1R = Convert.ToInt32(_f.RecLineBar[H].TIEDR * _f.Zoom2d);
                int TE2R = TE1R / 2;
                float X12 = 0, Y12 = 0, X22 = 0, Y22 = 0;
                float X32 = 0, Y32 = 0, X42 = 0, Y42 = 0;
                pn = new Pen(Color.Black, 1);
                // Only edge 1's selection flag is read here, and it sets the pen for all four
                // edges of the bar.
                if (_f.RecLineBar[H].EDSelected[1] == 1)
                {
                    pn = new Pen(Color.Navy, 2);
                    float[] dashValues1 = { 5, 3, 5, 3 };
                    pn.DashPattern = dashValues1;
                }

                for (int K = 1; K < 5; K++)
                {
                    h1 = _f.RecLineBar[H].EDX12D[K];
                    h2 = _f.RecLineBar[H].EDY12D[K];
                    h3 = _f.RecLineBar[H].EDX22D[K];
                    h4 = _f.RecLineBar[H].EDY22D[K];
                    g.DrawLine(pn, h1, h2, h3, h4);

                    // Corners come from each edge's start point, shifted inward: edge 1 by (+, +),
                    // edge 2 by (-, +), edge 3 by (-, -) and edge 4 by (+, +). Example: TIEDR 12
                    // at zoom 1 gives TE2R 6, so an edge 1 start at (100, 100) becomes (106, 106).
                    if (K == 1)
                    {
                        X12 = h1 + TE2R;
                        Y12 = h2 + TE2R;
                    }

                    if (K == 2)
                    {
                        X22 = h1 - TE2R;
                        Y22 = h2 + TE2R;
                    }

                    if (K == 3)
                    {
                        X32 = h1 - TE2R;
                        Y32 = h2 - TE2R;
                    }

                    if (K == 4)
                    {
                        X42 = h1 + TE2R;
                        Y42 = h2 + TE2R;
                    }
                }

                // The tie rectangle starts at the shifted corner 1. Its width is X22 - X12 and its
                // height is Y32 - Y22. Rectangle.Round then rounds those float values to whole
                // pixels for DrawRectangle.
                System.Drawing.RectangleF recf = new RectangleF(X12, Y12, X22 - X12, Y32 - Y22);
                Rectangle rect = Rectangle.Round(recf);
                Rectangle rect2 = Rectangle.Truncate(recf);

                // A gray pen as wide as the tie draws the tie rectangle inside the bar outline.
                Pen pen = new Pen(Color.Gray, TE1R);
                g.DrawRectangle(pen, rect);

                pn = new Pen(Color.Blue, 1);
                h1 = Convert.ToInt32(_f.RecLineBar[H].CenterX2D + 30 * _f.Zoom2d);
                h2 = _f.RecLineBar[H].CenterY2D;
                h3 = Convert.ToInt32(_f.RecLineBar[H].CenterX2D - 30 * _f.Zoom2d);
                h4 = h2;
                g.DrawLine(pn, h1, h2, h3, h4);
                h1 = _f.RecLineBar[H].CenterX2D;
                h2 = Convert.ToInt32(_f.RecLineBar[H].CenterY2D + 30 * _f.Zoom2d);
                h3 = h1;
                h4 = Convert.ToInt32(_f.RecLineBar[H].CenterY2D - 30 * _f.Zoom2d);
                g.DrawLine(pn, h1, h2, h3, h4);
            }

            br = new SolidBrush(Color.Black);
            // Circle bars draw the 32-point outline, then a tie ring, then the centre cross.
            for (int H = 1; H < _f.CircleBarsNumber + 1; H++)
            {
                double Dc = _f.CircleLineBar[H].Diameter;
                int TE1R = Convert.ToInt32(_f.CircleLineBar[H].TIEDR * _f.Zoom2d);
                int TE1RS = _f.CircleLineBar[H].TIEDR;
                int DR = _f.CircleLineBar[H].DR;
                pn = new Pen(Color.Black, 1);
                if (_f.CircleLineBar[H].Selected == 1)
                {
                    pn = new Pen(Color.Navy, 3);
                    float[] dashValues1 = { 2, 1, 2, 1 };
                    pn.DashPattern = dashValues1;
                }

                for (int K = 1; K < 32; K++)
                {
                    h1 = _f.CircleLineBar[H].PointX2D[K];
                    h2 = _f.CircleLineBar[H].PointY2D[K];
                    h3 = _f.CircleLineBar[H].PointX2D[K + 1];
                    h4 = _f.CircleLineBar[H].PointY2D[K + 1];
                    g.DrawLine(pn, h1, h2, h3, h4);
                }

                h1 = _f.CircleLineBar[H].PointX2D[32];
                h2 = _f.CircleLineBar[H].PointY2D[32];
                h3 = _f.CircleLineBar[H].PointX2D[1];
                h4 = _f.CircleLineBar[H].PointY2D[1];
                g.DrawLine(pn, h1, h2, h3, h4);

                // The ring's centreline diameter is the outer diameter minus one tie width.
                // Example: Diameter 300, TIEDR 10, zoom 1 gives Dc 290; a 10 px pen centred on a
                // 145 px radius covers 140 to 150, touching the 150 px outline.
                Dc = Dc - TE1RS;
                // The ellipse's top-left uses CenterY + Dc/2 because a higher world Y maps to a
                // smaller screen Y.
                h1 = _f.startX2d +
                     Convert.ToInt32((_f.CircleLineBar[H].CenterX - Dc / 2) * _f.Zoom2d);
                h2 = _f.startY2d -
                     Convert.ToInt32((_f.CircleLineBar[H].CenterY + Dc / 2) * _f.Zoom2d);
                h3 = Convert.ToInt32(Dc * _f.Zoom2d);
                h4 = Convert.ToInt32(Dc * _f.Zoom2d);
                pn = new Pen(Color.Gray, TE1R);
                g.DrawEllipse(pn, (int)h1, (int)h2, (int)h3, (int)h4);

                pn = new Pen(Color.Blue, 1);
                h1 = Convert.ToInt32(_f.CircleLineBar[H].CenterX2D + 30 * _f.Zoom2d);
                h2 = _f.CircleLineBar[H].CenterY2D;
                h3 = Convert.ToInt32(_f.CircleLineBar[H].CenterX2D - 30 * _f.Zoom2d);
                h4 = h2;
                g.DrawLine(pn, h1, h2, h3, h4);
                h1 = _f.CircleLineBar[H].CenterX2D;
                h2 = Convert.ToInt32(_f.CircleLineBar[H].CenterY2D + 30 * _f.Zoom2d);
                h3 = h1;
                h4 = Convert.ToInt32(_f.CircleLineBar[H].CenterY2D - 30 * _f.Zoom2d);
                g.DrawLine(pn, h1, h2, h3, h4);
            }

            // Profile ties are drawn after both bar kinds, so they sit over the profile hatch and
            // outlines.
            DrawProfileTies(g);

            if (_f.showFibers == 1)
            {
                pn = new Pen(Color.Black, 1);
                br = new SolidBrush(Color.Red);
                for (int H = 1; H < _f.CallMesh.AriaNoF + 1; H++)
                {
                    int NF = _f.CallMesh.AriaPointNoF[H];
                    // A fiber needs three or more points to fill. Shorter fibers are skipped
                    // entirely.
                    if (NF < 3) continue;
                    bool okFiber = true;
                    Point[] pts = new Point[NF];
                    for (int K = 1; K < NF + 1; K++)
                    {
                        int px = _f.AriaPointXintF[H, K];
                        int py = _f.AriaPointYintF[H, K];
                        // One unmappable point, flagged by the int.MinValue sentinel from
                        // CalculateJointFiber2d, drops the whole fiber rather than drawing a
                        // distorted polygon.
                        if (px == int.MinValue || py == int.MinValue) { okFiber = false; break; }
                        pts[K - 1].X = px;
                        pts[K - 1].Y = py;
                    }
                    if (!okFiber) continue;
                    // The fiber centre must also map, because the red dot is drawn there. If it
                    // does not, the fiber is skipped before anything is painted.
                    if (!TryOriginPlusScale(_f.startX2d, _f.CallMesh.AriaCenterXF[H], _f.Zoom2d, out int ax) ||
                        !TryOriginMinusScale(_f.startY2d, _f.CallMesh.AriaCenterYF[H], _f.Zoom2d, out int ay))
                        continue;
                    HatchBrush hb = new HatchBrush(HatchStyle.Percent25, Color.Red,
                        Color.FromArgb(30, Color.White));
                    // The initial red brush is always replaced: type 1 fibers get a yellow
                    // Percent25 hatch and all other types a blue DiagonalCross.
                    if (_f.CallMesh.AriaTypeF[H] == 1)
                    {
                        hb = new HatchBrush(HatchStyle.Percent25, Color.Yellow,
                            Color.FromArgb(30, Color.White));
                    }
                    else
                    {
                        hb = new HatchBrush(HatchStyle.DiagonalCross, Color.Blue,
                            Color.FromArgb(30, Color.White));
                    }

                    g.FillPolygon(hb, pts);
                    // Edges are stroked between consecutive points, from point 1 up to point NF,
                    // using the 0-based pts array.
                    for (int K = 1; K < NF; K++)
                    {
                        h1 = pts[K - 1].X;
                        h2 = pts[K - 1].Y;
                        h3 = pts[K].X;
                        h4 = pts[K].Y;
                        g.DrawLine(pn, h1, h2, h3, h4);
                    }

                    // The centre dot is 10 world units wide, clamped to between 1 and 200 px.
                    // Example: zoom 0.05 gives 0.5, which rounds half to even to 0 and is raised
                    // to 1; zoom 30 gives 300, which is capped at 200.
                    int fiberPx;
                    if (!TryScaleToInt32(10.0, _f.Zoom2d, out fiberPx) || fiberPx < 1)
                        fiberPx = 1;
                    if (fiberPx > 200)
                        fiberPx = 200;
                    h1 = ax;
                    h2 = ay;
                    g.FillEllipse(br, h1 - fiberPx / 2, h2 - fiberPx / 2, fiberPx, fiberPx);
                }
            }

            // Line bars stay black. When selected they use a 2 px dashed pen instead of the navy
            // used by shapes.
            for (int H = 1; H < _f.LineBarsNumber + 1; H++)
            {
                pn = new Pen(Color.Black, 1);
                if (_f.LineBar[H].Selected == 1)
                {
                    pn = new Pen(Color.Black, 2);
                    float[] dashValues1 = { 5, 3, 5, 3 };
                    pn.DashPattern = dashValues1;
                }

                h1 = _f.LineBar[H].X12D;
                h2 = _f.LineBar[H].Y12D;
                h3 = _f.LineBar[H].X22D;
                h4 = _f.LineBar[H].Y22D;
                g.DrawLine(pn, h1, h2, h3, h4);
            }

            for (int H = 1; H < _f.ClipsNumber + 1; H++)
            {
                // The clip body is a gray stroke as wide as DR in pixels. When the clip is
                // selected, a navy dashed 3 px line is drawn over the same segment.
                int DR = Convert.ToInt32(_f.Clip[H].DR * _f.Zoom2d);
                pn = new Pen(Color.Gray, DR);
                int X12 = _f.Clip[H].X12D;
                int Y12 = _f.Clip[H].Y12D;
                int X22 = _f.Clip[H].X22D;
                int Y22 = _f.Clip[H].Y22D;
                g.DrawLine(pn, X12, Y12, X22, Y22);
                if (_f.Clip[H].Selected == 1)
                {
                    Pen p1 = new Pen(Color.Navy, 3);
                    float[] dashValues1 = { 5, 3, 5, 3 };
                    p1.DashPattern = dashValues1;
                    g.DrawLine(p1, X12, Y12, X22, Y22);
                }

                // DR1 is the hook circle's diameter in pixels and DRS its radius. Both are used to
                // place the DrawArc bounding box.
                float DR1 = Convert.ToInt32(_f.Clip[H].DR1 * _f.Zoom2d);
                float DRS = DR1 / 2;
                // Angulo's result is used in degrees: it is added to 90 to give the DrawArc start
                // angle, and it is multiplied by π/180 to give the radian values that Math.Cos and
                // Math.Sin need.
                float Aa = (float)Math.Round(_f.Angulo(X12, Y12, X22, Y22), 2);
                float Si = 90 + Aa;
                // Three derived angles in radians: aI = 90 - Aa, aR = 360 - Aa and aA = Aa - 270.
                // Example: Aa = 0 gives 90°, 360° and -270°.
                double aI = (90 - Aa) * 0.017453292519943295;
                double aR = (360 - Aa) * 0.017453292519943295;
                double aA = (90 - (360 - Aa)) * 0.017453292519943295;

                // Dir1 shapes the hook at the end point (X22, Y22) and Dir2 the hook at the start
                // point (X12, Y12). Each takes 0 or 1 for two hook forms, and any other value
                // draws no hook at that end.
                if (_f.Clip[H].Dir1 == 0)
                {
                    // Example with Aa = 0, DR1 = 20 and end (100, 50): the arc box is (90, 50, 20,
                    // 20), centred at (100, 60), with start angle 95° and sweep -205°. The tail
                    // runs from (100, 70) to (80, 70).
                    h3 = Convert.ToInt32(X22 - (DRS + DRS * Math.Cos(aI)));
                    h4 = Convert.ToInt32(Y22 - (DRS - DRS * Math.Sin(aI)));
                    g.DrawArc(pn, h3, h4, DR1, DR1, Si + 5, -205);
                    h1 = Convert.ToInt32(X22 + DR1 * Math.Sin(aR));
                    h2 = Convert.ToInt32(Y22 + DR1 * Math.Cos(aR));
                    h3 = Convert.ToInt32(h1 - DR1 * Math.Cos(aR));
                    h4 = Convert.ToInt32(h2 + DR1 * Math.Sin(aR));
                    g.DrawLine(pn, h1, h2, h3, h4);
                }

                if (_f.Clip[H].Dir2 == 0)
                {
                    // The start-point hook mirrors the end hook: its arc starts 180° further round
                    // (Si + 185), and its tail runs the opposite way along aR.
                    h1 = Convert.ToInt32(X12 - (DRS + DRS * Math.Cos(aI)));
                    h2 = Convert.ToInt32(Y12 - (DRS - DRS * Math.Sin(aI)));
                    g.DrawArc(pn, h1, h2, DR1, DR1, Si + 185, -205);
                    h1 = Convert.ToInt32(X12 + DR1 * Math.Sin(aR));
                    h2 = Convert.ToInt32(Y12 + DR1 * Math.Cos(aR));
                    h3 = Convert.ToInt32(h1 + DR1 * Math.Cos(aR));
                    h4 = Convert.ToInt32(h2 - DR1 * Math.Sin(aR));
                    g.DrawLine(pn, h1, h2, h3, h4);
                }

                if (_f.Clip[H].Dir1 == 1)
                {
                    h1 = Convert.ToInt32(X22 - (DRS + DRS * Math.Cos(aA)));
                    h2 = Convert.ToInt32(Y22 - (DRS + DRS * Math.Sin(aA)));
                    g.DrawArc(pn, h1, h2, DR1, DR1, Si + 5, -205);
                    // For form 1, the end point is moved DR1 along aA before the tail is drawn
                    // from it. X22 and Y22 are loop locals, so only this branch uses the shifted
                    // value.
                    X22 = Convert.ToInt32(X22 - DR1 * Math.Cos(aA));
                    Y22 = Convert.ToInt32(Y22 - DR1 * Math.Sin(aA));
                    h1 = Convert.ToInt32(X22 - DR1 * Math.Cos(aR));
                    h2 = Convert.ToInt32(Y22 + DR1 * Math.Sin(aR));
                    g.DrawLine(pn, X22, Y22, h1, h2);
                }

                if (_f.Clip[H].Dir2 == 1)
                {
                    // Form 1 at the start point uses the same offset arc box. Its tail starts DR1
                    // along aA from (X12, Y12), held in h1 and h2, rather than moving X12 and Y12
                    // themselves.
                    h1 = Convert.ToInt32(X12 - (DRS + DRS * Math.Cos(aA)));
                    h2 = Convert.ToInt32(Y12 - (DRS + DRS * Math.Sin(aA)));
                    g.DrawArc(pn, h1, h2, DR1, DR1, Si + 185, -205);
                    h1 = Convert.ToInt32(X12 - DR1 * Math.Cos(aA));
                    h2 = Convert.ToInt32(Y12 - DR1 * Math.Sin(aA));
                    h3 = Convert.ToInt32(h1 + DR1 * Math.Cos(aR));
                    h4 = Convert.ToInt32(h2 - DR1 * Math.Sin(aR));
                    g.DrawLine(pn, h1, h2, h3, h4);
                }
            }

            br = new SolidBrush(Color.Black);
            // Each point bar is drawn as a filled black circle of diameter D2D with a red cross
            // reaching D2D each way. Example: D2D 16 at (200, 150) gives a circle box of (192,
            // 142, 16, 16) and a cross from 184 to 216.
            for (int H = 1; H < _f.BarsNumber + 1; H++)
            {
                pn = new Pen(Color.Red, 1);
                h1 = _f.Bar[H].X2D;
                h2 = _f.Bar[H].Y2D;
                g.FillEllipse(br, h1 - _f.Bar[H].D2D / 2, h2 - _f.Bar[H].D2D / 2, _f.Bar[H].D2D, _f.Bar[H].D2D);
                float dxd = _f.Bar[H].D2D;
                g.DrawLine(pn, h1 - dxd, h2, h1 + dxd, h2);
                g.DrawLine(pn, h1, h2 - dxd, h1, h2 + dxd);
                // A selected bar also gets a midnight-blue X across the same square as the cross.
                if (_f.Bar[H].Selected == 1)
                {
                    pn = new Pen(Color.MidnightBlue, 2);
                    g.DrawLine(pn, h1 - dxd, h2 - dxd, h1 + dxd, h2 + dxd);
                    g.DrawLine(pn, h1 + dxd, h2 - dxd, h1 - dxd, h2 + dxd);
                }
            }

            // The global axes are drawn at the origin with a fixed length of 100 px that ignores
            // zoom. Y points up the screen and X to the right, each with a 15 px arrowhead and a
            // bold Tahoma label.
            if (_f.showGlobalAxis == 1)
            {
                pn = new Pen(Color.Green, 1);
                br = new SolidBrush(Color.Green);

                h1 = _f.startX2d;
                h2 = _f.startY2d;
                h3 = h1;
                h4 = h2 - 100;
                g.DrawLine(pn, h1, h2, h3, h4);
                g.DrawString("Y", N, br, h3 - 7, h4 - 27);
                h1 = h3;
                h2 = h4;
                h3 = h1 - 7;
                h4 = h2 + 15;
                g.DrawLine(pn, h1, h2, h3, h4);
                h3 = h1 + 7;
                h4 = h2 + 15;
                g.DrawLine(pn, h1, h2, h3, h4);

                h1 = _f.startX2d;
                h2 = _f.startY2d;
                h3 = h1 + 100;
                h4 = h2;
                g.DrawLine(pn, h1, h2, h3, h4);
                g.DrawString("X", N, br, h3 + 10, h4 - 7);
                h1 = h3;
                h2 = h4;
                h3 = h1 - 15;
                h4 = h2 - 7;
                g.DrawLine(pn, h1, h2, h3, h4);
                h3 = h1 - 15;
                h4 = h2 + 7;
                g.DrawLine(pn, h1, h2, h3, h4);
            }

            // Rectangle shape axes are drawn last so they sit above every other layer: a blue
            // cross of ±30 world units, plus fixed 60 px red arrows labelled "2" pointing up and
            // "3" pointing left.
            for (int H = 1; H < _f.RecShapeNumber + 1; H++)
            {
                pn = new Pen(Color.Blue, 1);
                h1 = Convert.ToInt32(_f.RecShape[H].CenterX2D + 30 * _f.Zoom2d);
                h2 = _f.RecShape[H].CenterY2D;
                h3 = Convert.ToInt32(_f.RecShape[H].CenterX2D - 30 * _f.Zoom2d);
                h4 = h2;
                g.DrawLine(pn, h1, h2, h3, h4);
                h1 = _f.RecShape[H].CenterX2D;
                h2 = Convert.ToInt32(_f.RecShape[H].CenterY2D + 30 * _f.Zoom2d);
                h3 = h1;
                h4 = Convert.ToInt32(_f.RecShape[H].CenterY2D - 30 * _f.Zoom2d);
                g.DrawLine(pn, h1, h2, h3, h4);

                pn = new Pen(Color.Red, 1);
                br = new SolidBrush(Color.Red);
                h1 = _f.RecShape[H].CenterX2D;
                h2 = _f.RecShape[H].CenterY2D;
                h3 = h1;
                h4 = h2 - 60;
                g.DrawLine(pn, h1, h2, h3, h4);
                g.DrawString("2", N, br, h3 - 7, h4 - 20);
                h1 = h3;
                h2 = h4;
                h3 = h1 - 7;
                h4 = h2 + 15;
                g.DrawLine(pn, h1, h2, h3, h4);
                h3 = h1 + 7;
                h4 = h2 + 15;
                g.DrawLine(pn, h1, h2, h3, h4);

                h1 = _f.RecShape[H].CenterX2D;
                h2 = _f.RecShape[H].CenterY2D;
                h3 = h1 - 60;
                h4 = h2;
                g.DrawLine(pn, h1, h2, h3, h4);
                g.DrawString("3", N, br, h3 - 15, h4 - 7);
                h1 = h3;
                h2 = h4;
                h3 = h1 + 15;
                h4 = h2 - 7;
                g.DrawLine(pn, h1, h2, h3, h4);
                h3 = h1 + 15;
                h4 = h2 + 7;
                g.DrawLine(pn, h1, h2, h3, h4);
            }

            // Only the font, the brush held in br at this point and the Graphics object are
            // released here. The bitmap itself stays owned by pictureBox1.
            N.Dispose();
            br.Dispose();
            g.Dispose();
        }
    }
}
