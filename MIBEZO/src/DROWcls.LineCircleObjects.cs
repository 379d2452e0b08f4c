/*
 * Draws line and circle entities and precomputes screen positions for circles and arcs in the plan
 * and elevation views. Each Calculate method fills a circle's or arc's screen centre and grip
 * points (X2d, Y2d, X2dsub, Y2dsub) from its real coordinates. The matching Draw method reads
 * those arrays later, so the Calculate step must run again whenever the real geometry, zoom or
 * view changes. The Draw methods paint onto the base image of their view, filtered by layer
 * visibility and by the current story or elevation. Global flags in Myglobals decide whether grips
 * are shown. All entity arrays are walked from index 1 up to their count in Myglobals.
 */
using System;
using System.Drawing;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Paints every elevation line that is on a visible layer and belongs to the selected
        /// elevation, using the screen endpoints X12d/Y12d and X22d/Y22d already stored on each
        /// entity. Selected lines get a highlight stroke and, when no edit command blocks them,
        /// endpoint and midpoint grips. Any line may also get arrowheads. The Graphics object is
        /// created from the elevation base image and is disposed once after the loop.
        /// </summary>
        public void DrawLineObjectelev()
        {
            MainForm F = this.F;
            // All drawing goes onto the image held by the elevation base target. Nothing appears
            // on screen until that image is shown again.
            Graphics g = GraphicDrawStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(F).Image);
            var blackBrush = new SolidBrush(Color.Black);
            // The loop is 1-based and includes LineObjectNumberE, so slot 0 of LineObjectE is
            // never drawn.
            for (int i = 1; i <= Myglobals.LineObjectNumberE; i++)
            {
                // The layer visibility test comes first. A line on a hidden layer is skipped even
                // if it is selected.
                if (LayerObject.Visible[F.LineObjectE[i].InLayer])
                {
                    // Only lines whose AtElevation equals the selected elevation number are drawn.
                    // Lines from other elevations stay in the array but are not painted.
                    if (F.LineObjectE[i].AtElevation == Myglobals.SelectedelevN)
                    {
                        // The stroke width in pixels comes from the entity's Width scaled by the
                        // elevation zoom. It is reused below as the floor for the selection
                        // stroke.
                        float penW = GraphicDrawStyle.ScreenWidth(F.LineObjectE[i].Width, Myglobals.Zoomelev);
                        // The colour is resolved from the entity colour and its layer. The same
                        // colour later fills the arrowheads.
                        Color col = GraphicDrawStyle.ResolveEntityColor(F.LineObjectE[i].Color, F.LineObjectE[i].InLayer);
                        Pen pen = GraphicDrawStyle.CreateStroke(col, penW, F.LineObjectE[i].Style);
                        float x12Lin = F.LineObjectE[i].X12d;
                        float y12Lin = F.LineObjectE[i].Y12d;
                        float x22Lin = F.LineObjectE[i].X22d;
                        float y22Lin = F.LineObjectE[i].Y22d;

                        // Selected values 1 and 2 both mean the line is selected: 1 shows every
                        // grip in the normal colour, and 2 also highlights the grip picked by
                        // AnyPoint. Any other value draws the plain stroke in the else branch.
                        if (F.LineObjectE[i].Selected == 1 | F.LineObjectE[i].Selected == 2)
                        {
                            x12Lin = F.LineObjectE[i].X12d;
                            y12Lin = F.LineObjectE[i].Y12d;
                            x22Lin = F.LineObjectE[i].X22d;
                            y22Lin = F.LineObjectE[i].Y22d;
                            // The selection stroke is at least 1.5 px wide, so a thin line stays
                            // visible when highlighted. This pen replaces the entity pen, so
                            // arrowheads on a selected line are also outlined with it.
                            pen = GraphicDrawStyle.SelectionStroke(Math.Max(penW, 1.5f));
                            g.DrawLine(pen, x12Lin, y12Lin, x22Lin, y22Lin);
                            // Grips are hidden while an extend, trim or offset factor is non-zero.
                            // The highlighted line itself is still drawn.
                            if (Myglobals.ToExtendFactor == 0 & Myglobals.ToTrimFactor == 0 & Myglobals.ToOffsetFactor == 0)
                            {
                                Color gripActive = PlanVisualStyle.GripActive;
                                Color grips = PlanVisualStyle.Grip;
                                Pen axisPen = new Pen(Color.Black, 1f);
                                // The end point gets an 8 px filled grip and the start point a
                                // smaller 5 px one, which lets the two ends be told apart. Both
                                // are later outlined with the same 8 px square.
                                float gripSize = 8f;
                                float cornerGripSize = 5f;
                                if (F.LineObjectE[i].Selected == 1)
                                {
                                    Brush gripBrush = new SolidBrush(grips);
                                    g.FillRectangle(gripBrush, x12Lin - cornerGripSize / 2f, y12Lin - cornerGripSize / 2f, cornerGripSize, cornerGripSize);
                                    g.FillRectangle(gripBrush, x22Lin - gripSize / 2f, y22Lin - gripSize / 2f, gripSize, gripSize);
                                    gripSize = 9f;
                                    // The midpoint grip is a triangle around the line's screen
                                    // midpoint with gripSize temporarily 9. For a midpoint of
                                    // (100, 50) the base corners are (95.5, 53) and (104.5, 53)
                                    // and the apex is (100, 44). Screen y grows downward, so the
                                    // apex points up.
                                    float CenterXe = (x12Lin + x22Lin) / 2f;
                                    float CenterYe = (y12Lin + y22Lin) / 2f;
                                    var arrowPoint = new PointF[4];
                                    arrowPoint[0].X = (float)(CenterXe - gripSize / 2f);
                                    arrowPoint[0].Y = (float)(CenterYe + gripSize / 3f);
                                    arrowPoint[1].X = (float)(CenterXe + gripSize / 2f);
                                    arrowPoint[1].Y = (float)(CenterYe + gripSize / 3f);
                                    arrowPoint[2].X = (float)CenterXe;
                                    arrowPoint[2].Y = (float)(CenterYe - 2f * gripSize / 3f);
                                    // The fourth point repeats the first, so the three DrawLine
                                    // calls close the triangle outline without a separate closing
                                    // step.
                                    arrowPoint[3] = arrowPoint[0];
                                    g.FillPolygon(gripBrush, arrowPoint);
                                    g.DrawLine(axisPen, arrowPoint[0].X, arrowPoint[0].Y, arrowPoint[1].X, arrowPoint[1].Y);
                                    g.DrawLine(axisPen, arrowPoint[1].X, arrowPoint[1].Y, arrowPoint[2].X, arrowPoint[2].Y);
                                    g.DrawLine(axisPen, arrowPoint[2].X, arrowPoint[2].Y, arrowPoint[3].X, arrowPoint[3].Y);

                                    // gripSize goes back to 8 before the outlines, so both
                                    // endpoint squares are 8 px even though the start fill is 5
                                    // px.
                                    gripSize = 8f;
                                    g.DrawRectangle(axisPen, x12Lin - gripSize / 2f, y12Lin - gripSize / 2f, gripSize, gripSize);
                                    g.DrawRectangle(axisPen, x22Lin - gripSize / 2f, y22Lin - gripSize / 2f, gripSize, gripSize);
                                }

                                // For Selected == 2, grips are drawn only when no move, rotate,
                                // mirror or scale command is active. The Selected == 1 grips above
                                // do not check these four flags.
                                if (F.LineObjectE[i].Selected == 2 & Myglobals.MoveElements == 0 & Myglobals.RotateElements == 0 & Myglobals.MirrorElements == 0 & Myglobals.ScaleElements == 0)
                                {
                                    // AnyPoint chooses the active grip: 1 is the start point, 2
                                    // the end point and 3 the midpoint. Only the chosen one is
                                    // filled in the active colour. Any other value leaves just the
                                    // 8 px outlines drawn after these blocks.
                                    if (F.LineObjectE[i].AnyPoint == 1)
                                    {
                                        Brush gripBrush2 = new SolidBrush(gripActive);
                                        g.FillRectangle(gripBrush2, x12Lin - cornerGripSize / 2f, y12Lin - cornerGripSize / 2f, cornerGripSize, cornerGripSize);
                                        gripBrush2 = new SolidBrush(grips);
                                        g.FillRectangle(gripBrush2, x22Lin - gripSize / 2f, y22Lin - gripSize / 2f, gripSize, gripSize);
                                        // The midpoint triangle is built the same way as in the
                                        // Selected == 1 case, with the same 9 px size. Here it is
                                        // filled in the normal grip colour because the start point
                                        // is the active grip.
                                        gripSize = 9f;
                                        float CenterXe2 = (x12Lin + x22Lin) / 2f;
                                        float CenterYe2 = (y12Lin + y22Lin) / 2f;
                                        var arrowPoint2 = new PointF[4];
                                        arrowPoint2[0].X = (float)(CenterXe2 - gripSize / 2f);
                                        arrowPoint2[0].Y = (float)(CenterYe2 + gripSize / 3f);
                                        arrowPoint2[1].X = (float)(CenterXe2 + gripSize / 2f);
                                        arrowPoint2[1].Y = (float)(CenterYe2 + gripSize / 3f);
                                        arrowPoint2[2].X = (float)CenterXe2;
                                        arrowPoint2[2].Y = (float)(CenterYe2 - 2f * gripSize / 3f);
                                        arrowPoint2[3] = arrowPoint2[0];
                                        g.FillPolygon(gripBrush2, arrowPoint2);
                                        g.DrawLine(axisPen, arrowPoint2[0].X, arrowPoint2[0].Y, arrowPoint2[1].X, arrowPoint2[1].Y);
                                        g.DrawLine(axisPen, arrowPoint2[1].X, arrowPoint2[1].Y, arrowPoint2[2].X, arrowPoint2[2].Y);
                                        g.DrawLine(axisPen, arrowPoint2[2].X, arrowPoint2[2].Y, arrowPoint2[3].X, arrowPoint2[3].Y);
                                    }

                                    // The blocks for 1, 2 and 3 exclude each other, so gripSize is
                                    // 8 on entry here. The active end grip is therefore 8 px and
                                    // the start grip stays at 5 px.
                                    if (F.LineObjectE[i].AnyPoint == 2)
                                    {
                                        Brush gripBrush = new SolidBrush(gripActive);
                                        g.FillRectangle(gripBrush, x22Lin - gripSize / 2f, y22Lin - gripSize / 2f, gripSize, gripSize);
                                        gripBrush = new SolidBrush(grips);
                                        g.FillRectangle(gripBrush, x12Lin - cornerGripSize / 2f, y12Lin - cornerGripSize / 2f, cornerGripSize, cornerGripSize);
                                        gripSize = 9f;
                                        float CenterXe = (x12Lin + x22Lin) / 2f;
                                        float CenterYe = (y12Lin + y22Lin) / 2f;
                                        var arrowPoint = new PointF[4];
                                        arrowPoint[0].X = (float)(CenterXe - gripSize / 2f);
                                        arrowPoint[0].Y = (float)(CenterYe + gripSize / 3f);
                                        arrowPoint[1].X = (float)(CenterXe + gripSize / 2f);
                                        arrowPoint[1].Y = (float)(CenterYe + gripSize / 3f);
                                        arrowPoint[2].X = (float)CenterXe;
                                        arrowPoint[2].Y = (float)(CenterYe - 2f * gripSize / 3f);
                                        arrowPoint[3] = arrowPoint[0];
                                        g.FillPolygon(gripBrush, arrowPoint);
                                        g.DrawLine(axisPen, arrowPoint[0].X, arrowPoint[0].Y, arrowPoint[1].X, arrowPoint[1].Y);
                                        g.DrawLine(axisPen, arrowPoint[1].X, arrowPoint[1].Y, arrowPoint[2].X, arrowPoint[2].Y);
                                        g.DrawLine(axisPen, arrowPoint[2].X, arrowPoint[2].Y, arrowPoint[3].X, arrowPoint[3].Y);
                                    }

                                    // With the midpoint active, the triangle is drawn first in the
                                    // active colour. gripSize is then set back to 8 before both
                                    // endpoints are filled in the normal colour.
                                    if (F.LineObjectE[i].AnyPoint == 3)
                                    {
                                        Brush gripBrush = new SolidBrush(gripActive);
                                        gripSize = 9f;
                                        float CenterXe = (x12Lin + x22Lin) / 2f;
                                        float CenterYe = (y12Lin + y22Lin) / 2f;
                                        var arrowPoint = new PointF[4];
                                        arrowPoint[0].X = (float)(CenterXe - gripSize / 2f);
                                        arrowPoint[0].Y = (float)(CenterYe + gripSize / 3f);
                                        arrowPoint[1].X = (float)(CenterXe + gripSize / 2f);
                                        arrowPoint[1].Y = (float)(CenterYe + gripSize / 3f);
                                        arrowPoint[2].X = (float)CenterXe;
                                        arrowPoint[2].Y = (float)(CenterYe - 2f * gripSize / 3f);
                                        arrowPoint[3] = arrowPoint[0];
                                        g.FillPolygon(gripBrush, arrowPoint);
                                        g.DrawLine(axisPen, arrowPoint[0].X, arrowPoint[0].Y, arrowPoint[1].X, arrowPoint[1].Y);
                                        g.DrawLine(axisPen, arrowPoint[1].X, arrowPoint[1].Y, arrowPoint[2].X, arrowPoint[2].Y);
                                        g.DrawLine(axisPen, arrowPoint[2].X, arrowPoint[2].Y, arrowPoint[3].X, arrowPoint[3].Y);

                                        gripSize = 8f;
                                        gripBrush = new SolidBrush(grips);
                                        g.FillRectangle(gripBrush, x12Lin - cornerGripSize / 2f, y12Lin - cornerGripSize / 2f, cornerGripSize, cornerGripSize);
                                        g.FillRectangle(gripBrush, x22Lin - gripSize / 2f, y22Lin - gripSize / 2f, gripSize, gripSize);
                                    }
                                    // The outline squares are drawn for every AnyPoint value.
                                    // Resetting gripSize first keeps them at 8 px after any block
                                    // that used 9.
                                    gripSize = 8f;
                                    g.DrawRectangle(axisPen, x12Lin - gripSize / 2f, y12Lin - gripSize / 2f, gripSize, gripSize);
                                    g.DrawRectangle(axisPen, x22Lin - gripSize / 2f, y22Lin - gripSize / 2f, gripSize, gripSize);
                                }
                            }
                        }
                        else
                        {
                            // An unselected line is drawn with the entity pen built from its
                            // colour, width and style.
                            g.DrawLine(pen, x12Lin, y12Lin, x22Lin, y22Lin);
                        }

                        // Arrowheads are added after the line, whether or not it is selected.
                        // HasArrow2 puts a head at the end point and HasArrow1 one at the start
                        // point, and both can be present.
                        if (F.LineObjectE[i].HasArrow1 == 1 | F.LineObjectE[i].HasArrow2 == 1)
                        {
                            // The direction is taken from the real-world endpoints, not the screen
                            // ones. Only the angle is used, so the scale between the two does not
                            // matter.
                            double ang = Math.Atan2((F.LineObjectE[i].Y2Real - F.LineObjectE[i].Y1Real), (F.LineObjectE[i].X2Real - F.LineObjectE[i].X1Real));
                            Brush sb = new SolidBrush(col);
                            PointF[] P2d = new PointF[4];
                            // LL is the width of the head's base and WW its length along the line,
                            // both in pixels that grow with zoom. At Zoomelev 500, LL is 15 and WW
                            // is 30.
                            float LL = (float)(0.03d * Myglobals.Zoomelev);
                            float WW = (float)(0.06d * Myglobals.Zoomelev);
                            float dxe = 0f;
                            float dye = 0f;
                            float dx2dd = 0f;
                            float dy2dd = 0f;

                            // Each base corner is a local offset (dxe along the line, dye across
                            // it) rotated by the line angle, with signs set for a screen whose y
                            // grows downward. For ang = 0 the corners sit WW behind the end point
                            // and LL/2 to either side. For ang = 90° the offset (−WW, −LL/2)
                            // becomes (−LL/2, WW), which lies below the end point on screen,
                            // behind a line that points up.
                            if (F.LineObjectE[i].HasArrow2 == 1)
                            {
                                dxe = -WW;
                                dye = -LL / 2f;
                                dx2dd = (float)(dxe * Math.Cos(ang) + dye * Math.Sin(ang));
                                dy2dd = (float)(-dxe * Math.Sin(ang) + dye * Math.Cos(ang));
                                // x12Lin and y12Lin are reused as scratch here. The line has
                                // already been drawn, so their endpoint values are no longer
                                // needed.
                                x12Lin = (float)(F.LineObjectE[i].X22d + dx2dd);
                                y12Lin = (float)(F.LineObjectE[i].Y22d + dy2dd);
                                P2d[0].X = x12Lin;
                                P2d[0].Y = y12Lin;

                                dxe = -WW;
                                dye = LL / 2f;
                                dx2dd = (float)(dxe * Math.Cos(ang) + dye * Math.Sin(ang));
                                dy2dd = (float)(-dxe * Math.Sin(ang) + dye * Math.Cos(ang));
                                x12Lin = (float)(F.LineObjectE[i].X22d + dx2dd);
                                y12Lin = (float)(F.LineObjectE[i].Y22d + dy2dd);
                                P2d[2].X = x12Lin;
                                P2d[2].Y = y12Lin;

                                // The tip is the end point itself, placed between the two base
                                // corners. P2d[3] repeats the first corner to close the outline.
                                P2d[1].X = F.LineObjectE[i].X22d;
                                P2d[1].Y = F.LineObjectE[i].Y22d;
                                P2d[3] = P2d[0];
                                g.FillPolygon(sb, P2d);
                                g.DrawLine(pen, P2d[0].X, P2d[0].Y, P2d[1].X, P2d[1].Y);
                                g.DrawLine(pen, P2d[1].X, P2d[1].Y, P2d[2].X, P2d[2].Y);
                                g.DrawLine(pen, P2d[2].X, P2d[2].Y, P2d[3].X, P2d[3].Y);
                            }

                            // At the start point, dxe is +WW, so the base lies ahead of the start
                            // along the line. The tip at the start therefore points away from the
                            // line.
                            if (F.LineObjectE[i].HasArrow1 == 1)
                            {
                                dxe = WW;
                                dye = -LL / 2f;
                                dx2dd = (float)(dxe * Math.Cos(ang) + dye * Math.Sin(ang));
                                dy2dd = (float)(-dxe * Math.Sin(ang) + dye * Math.Cos(ang));
                                x12Lin = F.LineObjectE[i].X12d + dx2dd;
                                y12Lin = F.LineObjectE[i].Y12d + dy2dd;
                                P2d[0].X = x12Lin;
                                P2d[0].Y = y12Lin;

                                dxe = WW;
                                dye = LL / 2f;
                                dx2dd = (float)(dxe * Math.Cos(ang) + dye * Math.Sin(ang));
                                dy2dd = (float)(-dxe * Math.Sin(ang) + dye * Math.Cos(ang));
                                x12Lin = F.LineObjectE[i].X12d + dx2dd;
                                y12Lin = F.LineObjectE[i].Y12d + dy2dd;
                                P2d[2].X = x12Lin;
                                P2d[2].Y = y12Lin;

                                P2d[1].X = F.LineObjectE[i].X12d;
                                P2d[1].Y = F.LineObjectE[i].Y12d;
                                P2d[3] = P2d[0];
                                g.FillPolygon(sb, P2d);
                                g.DrawLine(pen, P2d[0].X, P2d[0].Y, P2d[1].X, P2d[1].Y);
                                g.DrawLine(pen, P2d[1].X, P2d[1].Y, P2d[2].X, P2d[2].Y);
                                g.DrawLine(pen, P2d[2].X, P2d[2].Y, P2d[3].X, P2d[3].Y);
                            }
                        }
                    }
                }
            }
            // The Graphics object is disposed only after every line has been drawn.
            g.Dispose();
        }

        /// <summary>
        /// Fills the plan-view screen centre and four quadrant grip points of every circle,
        /// whatever its layer, story or selection state. Each point is mapped through PlanToScreenX
        /// and PlanToScreenY. Sub index 1 is at +X, 2 at +Y, 3 at −X and 4 at −Y in real
        /// coordinates. For a centre at (10, 5) with Diameter 4, the real points are (12, 5), (10,
        /// 7), (8, 5) and (10, 3).
        /// </summary>
        public void CalculateCircleObject2d()
        {
            MainForm F = this.F;
            PlanViewportCache.Circles.EnsureCapacity(Myglobals.CircleObjectNumber);
            for (int i = 1; i <= Myglobals.CircleObjectNumber; i++)
            {
                double X = F.CircleObject[i].XReal;
                double Y = F.CircleObject[i].YReal;
                // r is half the stored Diameter. The quadrant points sit one radius from the
                // centre.
                double r = F.CircleObject[i].Diameter / 2d;

                // Each point is converted in real coordinates and then mapped to the screen. This
                // keeps the quadrants correct for any axis flip done by the mapping.
                F.CircleObject[i].X2d = GraphicCurveMath.PlanToScreenX(X);
                F.CircleObject[i].Y2d = GraphicCurveMath.PlanToScreenY(Y);

                double xx = X + r;
                double yy = Y;
                F.CircleObject[i].X2dsub[1] = GraphicCurveMath.PlanToScreenX(xx);
                F.CircleObject[i].Y2dsub[1] = GraphicCurveMath.PlanToScreenY(yy);

                xx = X;
                yy = Y + r;
                F.CircleObject[i].X2dsub[2] = GraphicCurveMath.PlanToScreenX(xx);
                F.CircleObject[i].Y2dsub[2] = GraphicCurveMath.PlanToScreenY(yy);

                xx = X - r;
                yy = Y;
                F.CircleObject[i].X2dsub[3] = GraphicCurveMath.PlanToScreenX(xx);
                F.CircleObject[i].Y2dsub[3] = GraphicCurveMath.PlanToScreenY(yy);

                xx = X;
                yy = Y - r;
                F.CircleObject[i].X2dsub[4] = GraphicCurveMath.PlanToScreenX(xx);
                F.CircleObject[i].Y2dsub[4] = GraphicCurveMath.PlanToScreenY(yy);
            }
        }

        /// <summary>
        /// Paints the plan-view circles that are on a visible layer and lie at the selected story's
        /// level. It reads X2d, Y2d and X2dsub/Y2dsub filled by CalculateCircleObject2d, so those
        /// must be current before this runs. Selected circles get a highlight stroke and five
        /// grips: the centre plus four quadrants.
        /// </summary>
        public void DrawCircleObject2d()
        {
            MainForm F = this.F;
            Graphics g = GraphicDrawStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            var blackBrush = new SolidBrush(Color.Black);
            for (int i = 1; i <= Myglobals.CircleObjectNumber; i++)
            {
                if (LayerObject.Visible[F.CircleObject[i].InLayer])
                {
                    // A circle belongs to the current story when its ZReal is within tollerance of
                    // levelValue for SelectedStory. A circle just outside that band is not drawn
                    // on any story whose level it misses.
                    if (Math.Abs(F.CircleObject[i].ZReal - levelValue[Myglobals.SelectedStory]) <= this.tollerance)
                    {
                        float penW = GraphicDrawStyle.ScreenWidth(F.CircleObject[i].Width, Myglobals.Zoom2d);
                        Pen pen = GraphicDrawStyle.CreateStroke(F.CircleObject[i].Color, F.CircleObject[i].InLayer, F.CircleObject[i].Width, F.CircleObject[i].Style, Myglobals.Zoom2d);
                        float xCircle = F.CircleObject[i].X2d;
                        float yCircle = F.CircleObject[i].Y2d;
                        // The screen diameter is the real Diameter times Zoom2d. For Diameter 4 at
                        // Zoom2d 20 it is 80 px, and the bounding box starts 40 px left of and
                        // above the centre.
                        float diaCircle = (float)(F.CircleObject[i].Diameter * Myglobals.Zoom2d);

                        if (F.CircleObject[i].Selected == 1 | F.CircleObject[i].Selected == 2)
                        {
                            pen = GraphicDrawStyle.SelectionStroke(Math.Max(pen.Width, 1.5f));
                            // A selected circle is stroked only when its screen diameter exceeds 2
                            // px, while its grips are still drawn. An unselected circle is drawn
                            // at any size.
                            if (diaCircle > 2) g.DrawEllipse(pen, xCircle - diaCircle / 2f, yCircle - diaCircle / 2f, diaCircle, diaCircle);
                            // Grips are hidden when TahreekMaskat2d is non-zero or any move,
                            // rotate, mirror or scale command is active. They are also hidden when
                            // an extend, trim or offset factor is set.
                            if (Myglobals.TahreekMaskat2d == 0d & Myglobals.MoveElements == 0 & Myglobals.RotateElements == 0 & Myglobals.MirrorElements == 0 & Myglobals.ScaleElements == 0)
                            {
                                if (Myglobals.ToExtendFactor == 0 & Myglobals.ToTrimFactor == 0 & Myglobals.ToOffsetFactor == 0)
                                {
                                    float gripSize = (float)(4d * Myglobals.Zoom2d);
                                    // The grip size that takes effect is a fixed 6 px, so grips
                                    // keep their size at every zoom.
                                    gripSize = 6f;
                                    Pen axisPen = new Pen(Color.Black, 1f);
                                    Color gripActive = PlanVisualStyle.GripActive;
                                    Color grips = PlanVisualStyle.Grip;
                                    Brush gripBrush = new SolidBrush(grips);
                                    // With Selected == 1, the centre and all four quadrant points
                                    // get normal-colour grips, each filled and then outlined in
                                    // black.
                                    if (F.CircleObject[i].Selected == 1)
                                    {
                                        g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                        g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                        for (int j = 1; j <= 4; j++)
                                        {
                                            // xCircle and yCircle are overwritten with each
                                            // quadrant point. This is safe because the centre grip
                                            // was already drawn, and only one of the Selected
                                            // blocks runs.
                                            xCircle = F.CircleObject[i].X2dsub[j];
                                            yCircle = F.CircleObject[i].Y2dsub[j];
                                            g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                        }
                                    }

                                    // With Selected == 2, AnyPoint 1 marks the centre as active.
                                    // Values 2 to 5 mark quadrant j where AnyPoint equals j + 1:
                                    // for example, AnyPoint 3 lights quadrant 2, the +Y point.
                                    if (F.CircleObject[i].Selected == 2)
                                    {
                                        if (F.CircleObject[i].AnyPoint == 1)
                                        {
                                            gripBrush = new SolidBrush(gripActive);
                                            g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            gripBrush = new SolidBrush(grips);
                                            for (int j = 1; j <= 4; j++)
                                            {
                                                xCircle = F.CircleObject[i].X2dsub[j];
                                                yCircle = F.CircleObject[i].Y2dsub[j];
                                                g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                                g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            }
                                        }
                                        else
                                        {
                                            gripBrush = new SolidBrush(grips);
                                            g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            for (int j = 1; j <= 4; j++)
                                            {
                                                gripBrush = new SolidBrush(grips);
                                                // The brush is rebuilt on each pass, so only the
                                                // matching quadrant gets the active colour and the
                                                // others fall back to the normal grip colour.
                                                if (F.CircleObject[i].AnyPoint == j + 1) gripBrush = new SolidBrush(gripActive);
                                                xCircle = F.CircleObject[i].X2dsub[j];
                                                yCircle = F.CircleObject[i].Y2dsub[j];
                                                g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                                g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An unselected circle is stroked with the pen built from its colour,
                            // layer, width, style and Zoom2d.
                            g.DrawEllipse(pen, xCircle - diaCircle / 2f, yCircle - diaCircle / 2f, diaCircle, diaCircle);
                        }
                    }
                }
            }
            g.Dispose();
        }

        /// <summary>
        /// Computes, for every elevation circle, its screen centre and four screen grip points. It
        /// also computes four real-world points on the circle that lie in the elevation's plane
        /// (X2dsubR, Y2dsubR, Z2dsubR). The centre is projected by AmsDraw.getElevationPoint, which
        /// leaves its results in AmsDraw fields. Those fields are read right after each call and
        /// before the next circle is projected.
        /// </summary>
        public void CalculateCircleObjectelev()
        {
            MainForm F = this.F;
            ElevViewportCache.Circles.EnsureCapacity(Myglobals.CircleObjectNumberE);
            double X, Y, Z;
            float ALFA;
            int shara;
            double xorig, yorig, zorig;

            double elevX1 = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
            double elevY1 = Myglobals.elevPointY[Myglobals.Selectedelev, 1];

            for (int j = 1; j <= Myglobals.CircleObjectNumberE; j++)
            {
                X = F.CircleObjectE[j].XReal;
                Y = F.CircleObjectE[j].YReal;
                Z = F.CircleObjectE[j].ZReal;
                xorig = F.CircleObjectE[j].XReal;
                yorig = F.CircleObjectE[j].YReal;
                zorig = F.CircleObjectE[j].ZReal;
                // This call sets AmsDraw.Xdouble and Ydouble (screen position), sharaInt (a sign
                // factor) and ALFAdouble (a direction angle). The lines below take these values
                // for the current circle.
                AmsDraw.getElevationPoint(xorig, yorig, zorig);
                F.CircleObjectE[j].X2d = (float)AmsDraw.Xdouble;
                F.CircleObjectE[j].Y2d = (float)AmsDraw.Ydouble;
                shara = AmsDraw.sharaInt;
                ALFA = (float)AmsDraw.ALFAdouble;
                // diaC holds half the Diameter, that is, the radius in real units. dia2d is the
                // same radius in elevation screen pixels.
                double diaC = F.CircleObjectE[j].Diameter / 2d;
                double xLine = F.CircleObjectE[j].X2d;
                double yLine = F.CircleObjectE[j].Y2d;
                double dia2d = diaC * Myglobals.Zoomelev;

                // Points 1 and 3 lie one radius either side of the centre along direction ALFA,
                // which Math.Cos and Math.Sin treat as radians, with the side flipped by shara.
                // Points 2 and 4 lie one radius above and below in Z. For centre (0, 0, 3), r 1,
                // ALFA 0 and shara 1, the points are (1, 0, 3), (0, 0, 4), (−1, 0, 3) and (0, 0,
                // 2).
                double xLoc = X + shara * diaC * Math.Cos(ALFA);
                double yLoc = Y + shara * diaC * Math.Sin(ALFA);
                double zLoc = Z;
                F.CircleObjectE[j].X2dsubR[1] = xLoc;
                F.CircleObjectE[j].Y2dsubR[1] = yLoc;
                F.CircleObjectE[j].Z2dsubR[1] = zLoc;
                xLoc = X;
                yLoc = Y;
                zLoc = Z + diaC;
                F.CircleObjectE[j].X2dsubR[2] = xLoc;
                F.CircleObjectE[j].Y2dsubR[2] = yLoc;
                F.CircleObjectE[j].Z2dsubR[2] = zLoc;
                xLoc = X - shara * diaC * Math.Cos(ALFA);
                yLoc = Y - shara * diaC * Math.Sin(ALFA);
                zLoc = Z;
                F.CircleObjectE[j].X2dsubR[3] = xLoc;
                F.CircleObjectE[j].Y2dsubR[3] = yLoc;
                F.CircleObjectE[j].Z2dsubR[3] = zLoc;
                xLoc = X;
                yLoc = Y;
                zLoc = Z - diaC;
                F.CircleObjectE[j].X2dsubR[4] = xLoc;
                F.CircleObjectE[j].Y2dsubR[4] = yLoc;
                F.CircleObjectE[j].Z2dsubR[4] = zLoc;

                // The screen grips sit at 0°, 90°, 180° and 270° around the projected centre,
                // converted to radians. Y is subtracted because screen y grows downward, so 90° is
                // the top. For centre (200, 100) and dia2d 25, the grips are (225, 100), (200,
                // 75), (175, 100) and (200, 125).
                double dx2d = 0;
                dx2d = dx2d * Math.PI / 180d;
                F.CircleObjectE[j].X2dsub[1] = (float)(xLine + dia2d * Math.Cos(dx2d));
                F.CircleObjectE[j].Y2dsub[1] = (float)(yLine - dia2d * Math.Sin(dx2d));
                dx2d = 90;
                dx2d = dx2d * Math.PI / 180d;
                F.CircleObjectE[j].X2dsub[2] = (float)(xLine + dia2d * Math.Cos(dx2d));
                F.CircleObjectE[j].Y2dsub[2] = (float)(yLine - dia2d * Math.Sin(dx2d));
                dx2d = 180;
                dx2d = dx2d * Math.PI / 180d;
                F.CircleObjectE[j].X2dsub[3] = (float)(xLine + dia2d * Math.Cos(dx2d));
                F.CircleObjectE[j].Y2dsub[3] = (float)(yLine - dia2d * Math.Sin(dx2d));
                dx2d = 270;
                dx2d = dx2d * Math.PI / 180d;
                F.CircleObjectE[j].X2dsub[4] = (float)(xLine + dia2d * Math.Cos(dx2d));
                F.CircleObjectE[j].Y2dsub[4] = (float)(yLine - dia2d * Math.Sin(dx2d));
            }
        }

        /// <summary>
        /// Paints the elevation circles that are on a visible layer and whose AtElevation equals
        /// the selected elevation number. It uses the screen centre and grip points from
        /// CalculateCircleObjectelev. Highlighting and grip rules match the plan-view version,
        /// except that there is no TahreekMaskat2d check and the minimum stroked diameter is 1 px.
        /// </summary>
        public void DrawCircleObjectelev()
        {
            MainForm F = this.F;
            Graphics g = GraphicDrawStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(F).Image);
            var blackBrush = new SolidBrush(Color.Black);
            for (int j = 1; j <= Myglobals.CircleObjectNumberE; j++)
            {
                if (LayerObject.Visible[F.CircleObjectE[j].InLayer])
                {
                    if (F.CircleObjectE[j].AtElevation == Myglobals.SelectedelevN)
                    {
                        Pen pen = GraphicDrawStyle.CreateStroke(F.CircleObjectE[j].Color, F.CircleObjectE[j].InLayer, F.CircleObjectE[j].Width, F.CircleObjectE[j].Style, Myglobals.Zoomelev);
                        float xCircle = F.CircleObjectE[j].X2d;
                        float yCircle = F.CircleObjectE[j].Y2d;
                        // The screen diameter is Diameter times Zoomelev, and the centre is its
                        // middle. A Diameter of 2 at Zoomelev 30 gives a 60 px circle.
                        float diaCircle = (float)(F.CircleObjectE[j].Diameter * Myglobals.Zoomelev);

                        if (F.CircleObjectE[j].Selected == 1 | F.CircleObjectE[j].Selected == 2)
                        {
                            pen = GraphicDrawStyle.SelectionStroke(Math.Max(pen.Width, 1.5f));
                            // A selected circle is stroked only above 1 px, while its grips are
                            // still drawn.
                            if (diaCircle > 1) g.DrawEllipse(pen, xCircle - diaCircle / 2f, yCircle - diaCircle / 2f, diaCircle, diaCircle);
                            // Grips are hidden while a move, rotate, mirror or scale command is
                            // active. The next test also hides them during extend, trim or offset.
                            if (Myglobals.MoveElements == 0 & Myglobals.RotateElements == 0 & Myglobals.MirrorElements == 0 & Myglobals.ScaleElements == 0)
                            {
                                if (Myglobals.ToExtendFactor == 0 & Myglobals.ToTrimFactor == 0 & Myglobals.ToOffsetFactor == 0)
                                {
                                    float gripSize = (float)(4d * Myglobals.Zoomelev);
                                    // As in plan view, the grip size that takes effect is a fixed
                                    // 6 px.
                                    gripSize = 6f;
                                    Pen axisPen = new Pen(Color.Black, 1f);
                                    Color gripActive = PlanVisualStyle.GripActive;
                                    Color grips = PlanVisualStyle.Grip;
                                    Brush gripBrush = new SolidBrush(grips);
                                    if (F.CircleObjectE[j].Selected == 1)
                                    {
                                        g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                        g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                        for (int i = 1; i <= 4; i++)
                                        {
                                            xCircle = F.CircleObjectE[j].X2dsub[i];
                                            yCircle = F.CircleObjectE[j].Y2dsub[i];
                                            g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                        }
                                    }

                                    // AnyPoint 1 marks the centre as active. Values 2 to 5 mark
                                    // grip point i where AnyPoint equals i + 1, in the 0°, 90°,
                                    // 180°, 270° order set by CalculateCircleObjectelev.
                                    if (F.CircleObjectE[j].Selected == 2)
                                    {
                                        if (F.CircleObjectE[j].AnyPoint == 1)
                                        {
                                            gripBrush = new SolidBrush(gripActive);
                                            g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            gripBrush = new SolidBrush(grips);
                                            for (int i = 1; i <= 4; i++)
                                            {
                                                xCircle = F.CircleObjectE[j].X2dsub[i];
                                                yCircle = F.CircleObjectE[j].Y2dsub[i];
                                                g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                                g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            }
                                        }
                                        else
                                        {
                                            gripBrush = new SolidBrush(grips);
                                            g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            for (int i = 1; i <= 4; i++)
                                            {
                                                gripBrush = new SolidBrush(grips);
                                                if (F.CircleObjectE[j].AnyPoint == i + 1) gripBrush = new SolidBrush(gripActive);
                                                xCircle = F.CircleObjectE[j].X2dsub[i];
                                                yCircle = F.CircleObjectE[j].Y2dsub[i];
                                                g.FillRectangle(gripBrush, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                                g.DrawRectangle(axisPen, xCircle - gripSize / 2f, yCircle - gripSize / 2f, gripSize, gripSize);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An unselected circle is stroked with the entity pen at the elevation
                            // zoom.
                            g.DrawEllipse(pen, xCircle - diaCircle / 2f, yCircle - diaCircle / 2f, diaCircle, diaCircle);
                        }
                    }
                }
            }
            g.Dispose();
        }

        /// <summary>
        /// Fills the plan-view screen centre and both endpoints of every arc. Angle1 is the start
        /// angle and Angle2 the sweep, both in degrees measured from +X in real coordinates. Sub
        /// index 1 is the start point and 2 the end point.
        /// </summary>
        public void CalculateArchObject2d()
        {
            MainForm F = this.F;
            PlanViewportCache.Arches.EnsureCapacity(Myglobals.ArchObjectNumber);
            for (int i = 1; i <= Myglobals.ArchObjectNumber; i++)
            {
                double X = F.ArchObject[i].XReal;
                double Y = F.ArchObject[i].YReal;
                double r = F.ArchObject[i].Diameter / 2d;
                double startDeg = F.ArchObject[i].Angle1;
                double sweepDeg = F.ArchObject[i].Angle2;
                double endDeg = startDeg + sweepDeg;
                // The end angle is wrapped once into the 0–360 range. For start 300 and sweep 90
                // it becomes 30. Since sine and cosine repeat every 360°, the wrap does not move
                // the endpoint.
                if (endDeg >= 360d) endDeg -= 360d;

                F.ArchObject[i].X2d = GraphicCurveMath.PlanToScreenX(X);
                F.ArchObject[i].Y2d = GraphicCurveMath.PlanToScreenY(Y);

                // The start point lies one radius from the centre at startDeg. For centre (0, 0),
                // r 2 and start 90° it is (0, 2) before mapping to the screen.
                double xx = X + r * Math.Cos(startDeg * Math.PI / 180d);
                double yy = Y + r * Math.Sin(startDeg * Math.PI / 180d);
                F.ArchObject[i].X2dsub[1] = GraphicCurveMath.PlanToScreenX(xx);
                F.ArchObject[i].Y2dsub[1] = GraphicCurveMath.PlanToScreenY(yy);

                // The end point is found the same way at endDeg. Like the centre, both points are
                // mapped to the screen only after being computed in real coordinates.
                xx = X + r * Math.Cos(endDeg * Math.PI / 180d);
                yy = Y + r * Math.Sin(endDeg * Math.PI / 180d);
                F.ArchObject[i].X2dsub[2] = GraphicCurveMath.PlanToScreenX(xx);
                F.ArchObject[i].Y2dsub[2] = GraphicCurveMath.PlanToScreenY(yy);
            }
        }
    }
}
