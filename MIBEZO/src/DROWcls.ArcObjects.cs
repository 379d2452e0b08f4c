/*
 * Draws arc objects on the plan and elevation bitmaps, with selection grips and optional
 * arrowheads, and fills in screen positions that drawing reads. DrawArchObject2d uses centre and
 * endpoint pixels already stored on each F.ArchObject entry. CalculateArchObjectelev projects each
 * F.ArchObjectE arc's centre and endpoints into elevation pixels, which DrawArchObjectelev then
 * reads, so it must run before that draw. Both draw methods filter by layer and by story or
 * elevation, pick a pen, draw the arc, add grips, and build arrow triangles by intersecting a ray
 * from the centre with the arc. CalculateTextObject2d maps text anchors to plan pixels.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{


    partial class DROWcls
    {
        /// <summary>
        /// Paints every visible arc of the selected story onto the plan base image. It needs
        /// X2d/Y2d (centre) and X2dsub[1]/X2dsub[2] (start and end points) already in screen pixels
        /// for each object, because it never recomputes them. Per object it chooses a stroke, draws
        /// the arc (highlighted if selected), draws grip squares when allowed, and then adds
        /// arrowheads at either end.
        /// </summary>
        public void DrawArchObject2d()
        {
            // The Graphics wraps the plan base bitmap and is disposed once after the loop, so
            // every arc in this call draws onto the same surface.
            var g = GraphicDrawStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            var drawColor = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            System.Drawing.Pen myPen;
            float myDiameter;
            // Arc arrays are 1-based: index 0 is never read and the last valid index is
            // ArchObjectNumber. A count of zero skips the loop and only the Graphics is created
            // and disposed.
            for (int c = 1; c <= Myglobals.ArchObjectNumber; c++)
            {
                // Arcs on hidden layers are skipped entirely, including their grips and arrows.
                if (LayerObject.Visible[F.ArchObject[c].InLayer])
                {
                    // Only arcs whose real Z lies within tollerance of the selected story's level
                    // are drawn. For example, with a level of 3.0 and a tollerance of 0.01, an arc
                    // at Z 3.008 is drawn and one at 3.02 is not.
                    if (Math.Abs((F.ArchObject[c].ZReal) - (levelValue[Myglobals.SelectedStory])) <= tollerance)
                    {
                        // Default stroke width in pixels, derived from the object's Width at the
                        // current plan zoom; the reinforcement-line branch below may replace it.
                        myDiameter = GraphicDrawStyle.ScreenWidth(F.ArchObject[c].Width, Myglobals.Zoom2d);
                        // A non-zero value is an index into F.ReinforcementLineG; zero means the
                        // arc is drawn with its own colour and width.
                        int RLMember = F.ArchObject[c].InReinforcementLine;
                        var myColor = GraphicDrawStyle.ResolveEntityColor(F.ArchObject[c].Color, F.ArchObject[c].InLayer);
                        // Arcs that belong to a reinforcement line are drawn gray, and their
                        // stroke width is that line's Diameter times Zoom2d rather than the
                        // ScreenWidth result. For example, a Diameter of 0.016 at zoom 100 gives a
                        // 1.6 px stroke.
                        if (RLMember != 0)
                        {
                            myColor = System.Drawing.Color.Gray;
                            myDiameter = (float)(F.ReinforcementLineG[RLMember].Diameter * Myglobals.Zoom2d);
                        }
                        // This pen draws the unselected arc and also outlines the arrowheads; for
                        // selected arcs it is replaced by the selection stroke before either is
                        // used.
                        myPen = GraphicDrawStyle.CreateStroke(myColor, myDiameter, F.ArchObject[c].Style);
                        // Screen centre of the arc; in the grip code this variable is reused to
                        // walk the centre, point1 and point2.
                        float mypointX = F.ArchObject[c].X2d;
                        float mypointY = F.ArchObject[c].Y2d;
                        // Full screen diameter; GDI+ DrawArc takes the bounding square, so the
                        // square's top-left is the centre minus half this value.
                        float myDiameter2d = (float)(F.ArchObject[c].Diameter * Myglobals.Zoom2d);
                        // Arcs smaller than 3 px across, or sweeping less than 4 degrees, are
                        // skipped together with their grips and arrows. For example, a Diameter of
                        // 0.02 at zoom 100 gives 2 px, so that arc is not drawn.
                        if (myDiameter2d > 3 && F.ArchObject[c].Angle2 >= 4)
                        {
                            double ArchObjectPointAngle1 = F.ArchObject[c].Angle1;
                            double ArchObjectPointAngle2 = F.ArchObject[c].Angle2;
                            // Selected values 1 and 2 both draw the highlighted arc; they differ
                            // only in how the grips are coloured.
                            if (F.ArchObject[c].Selected == 1 || F.ArchObject[c].Selected == 2)
                            {
                                // For reinforcement-line arcs the width is reset to 1 first, so
                                // the selection stroke below ends up at 1.5 px instead of
                                // inheriting the thicker bar width.
                                if (RLMember != 0) { myDiameter = 1; myPen = new System.Drawing.Pen(myColor, myDiameter); }
                                // The selection stroke is at least 1.5 px wide, or wider if the
                                // arc's own pen is already wider.
                                myPen = GraphicDrawStyle.SelectionStroke(Math.Max(myPen.Width, 1.5f));
                                // GDI+ measures angles clockwise on a y-down screen, so the start
                                // and sweep are negated to draw counterclockwise. For example,
                                // Angle1 30 and Angle2 90 become -30 and -90, so the arc is drawn
                                // from 30° to 120° as seen on screen.
                                g.DrawArc(myPen, (float)mypointX - myDiameter2d / 2, (float)mypointY - myDiameter2d / 2, myDiameter2d, myDiameter2d, (float)-ArchObjectPointAngle1, (float)-ArchObjectPointAngle2);
                                // Grips are shown only when no move, rotate, mirror, scale or
                                // TahreekMaskat2d operation is active.
                                if (Myglobals.TahreekMaskat2d == 0 && Myglobals.MoveElements == 0 && Myglobals.RotateElements == 0 && Myglobals.MirrorElements == 0 && Myglobals.ScaleElements == 0)
                                {
                                    // They are also hidden while an extend, trim or offset command
                                    // is in progress.
                                    if (Myglobals.ToExtendFactor == 0 && Myglobals.ToTrimFactor == 0 && Myglobals.ToOffsetFactor == 0)
                                    {
                                        System.Drawing.Color gripColor = Classes.PlanView.PlanVisualStyle.Grip;
                                        System.Drawing.Color gripActive = Classes.PlanView.PlanVisualStyle.GripActive;
                                        System.Drawing.Pen gripPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1.0f);
                                        // Grips are 6-pixel squares centred on their points, so
                                        // their size does not change with the zoom.
                                        float TextPointDiameter = (float)(4 * Myglobals.Zoom2d);
                                        TextPointDiameter = 6;
                                        System.Drawing.Brush brush = new System.Drawing.SolidBrush(gripColor);
                                        // State 1: the centre, point1 and point2 grips are all
                                        // filled with the normal grip colour and outlined in
                                        // black.
                                        if (F.ArchObject[c].Selected == 1)
                                        {
                                            g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            //point1
                                            mypointX = F.ArchObject[c].X2dsub[1];
                                            mypointY = F.ArchObject[c].Y2dsub[1];
                                            g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            //point2
                                            mypointX = F.ArchObject[c].X2dsub[2];
                                            mypointY = F.ArchObject[c].Y2dsub[2];
                                            g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                        }

                                        // State 2 marks one grip as active. AnyPoint 1 is the
                                        // centre, 2 is point1 and 3 is point2. The active grip is
                                        // filled with GripActive and the others with Grip. Any
                                        // other AnyPoint value draws no grips.
                                        if (F.ArchObject[c].Selected == 2)
                                        {
                                            // This branch uses mypointX/mypointY while they still
                                            // hold the centre; that holds because the state-1
                                            // block, which moves them to point1 and point2, cannot
                                            // run when Selected is 2.
                                            if (F.ArchObject[c].AnyPoint == 1)
                                            {
                                                // The active grip is painted first, and then the
                                                // brush is switched back to the normal grip colour
                                                // for the remaining two.
                                                brush = new System.Drawing.SolidBrush(gripActive);
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                brush = new System.Drawing.SolidBrush(gripColor);
                                                //point1
                                                mypointX = F.ArchObject[c].X2dsub[1];
                                                mypointY = F.ArchObject[c].Y2dsub[1];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                //point2
                                                mypointX = F.ArchObject[c].X2dsub[2];
                                                mypointY = F.ArchObject[c].Y2dsub[2];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            }
                                            if (F.ArchObject[c].AnyPoint == 2)
                                            {
                                                // Point1 is active here, so the centre is reloaded
                                                // explicitly before its normal-coloured grip is
                                                // drawn.
                                                brush = new System.Drawing.SolidBrush(gripActive);
                                                //point1
                                                mypointX = F.ArchObject[c].X2dsub[1];
                                                mypointY = F.ArchObject[c].Y2dsub[1];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                brush = new System.Drawing.SolidBrush(gripColor);
                                                mypointX = F.ArchObject[c].X2d;
                                                mypointY = F.ArchObject[c].Y2d;
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                //point2
                                                mypointX = F.ArchObject[c].X2dsub[2];
                                                mypointY = F.ArchObject[c].Y2dsub[2];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            }

                                            if (F.ArchObject[c].AnyPoint == 3)
                                            {
                                                // Point2 is active; the centre and point1 follow in
                                                // the normal grip colour.
                                                brush = new System.Drawing.SolidBrush(gripActive);
                                                //point2
                                                mypointX = F.ArchObject[c].X2dsub[2];
                                                mypointY = F.ArchObject[c].Y2dsub[2];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                brush = new System.Drawing.SolidBrush(gripColor);
                                                mypointX = F.ArchObject[c].X2d;
                                                mypointY = F.ArchObject[c].Y2d;
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                //point1
                                                mypointX = F.ArchObject[c].X2dsub[1];
                                                mypointY = F.ArchObject[c].Y2dsub[1];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An unselected reinforcement-line arc is extended 2 degrees past
                                // each end. For example, Angle1 30 and Angle2 90 become a start of
                                // 28 and a sweep of 94, ending at 122 instead of 120. The widened
                                // values also feed the arrow angles below, because the same
                                // variables are used there.
                                if (RLMember != 0)
                                {
                                    ArchObjectPointAngle1 -= 2;
                                    ArchObjectPointAngle2 += 4;
                                }
                                // An unselected arc is drawn with its own style pen, using the
                                // same negated-angle convention as the selected case.
                                g.DrawArc(myPen, (float)mypointX - myDiameter2d / 2, (float)mypointY - myDiameter2d / 2, myDiameter2d, myDiameter2d, (float)-ArchObjectPointAngle1, (float)-ArchObjectPointAngle2);
                            }

                            // Arrowheads are built in model space and then mapped to pixels. Their
                            // tips sit on the stored endpoint pixels, and each arrow points back
                            // along the arc.
                            if (F.ArchObject[c].HasArrow1 == 1 || F.ArchObject[c].HasArrow2 == 1)
                            {
                                // End angle of the arc in degrees, wrapped once below 360. For
                                // example, Angle1 300 and Angle2 90 give 390, which becomes 30; a
                                // sum of 720 or more would still be 360 or above after the single
                                // subtraction.
                                double arrowAngle2 = ArchObjectPointAngle1 + ArchObjectPointAngle2;
                                if (arrowAngle2 >= 360)
                                {
                                    arrowAngle2 -= 360;
                                }
                                // Arrow width and length are 0.03 and 0.06 model units scaled to
                                // pixels. At zoom 100 that gives a width of 3 px and a length of 6
                                // px.
                                float mArrowWidth = (float)(0.03 * Myglobals.Zoom2d);
                                float mArrowHeight = (float)(0.06 * Myglobals.Zoom2d);

                                double deltaAngle;
                                float FirstArrowWidth = 0, rotationErrow = 0;
                                float ArrowX1 = 0, ArrowX2 = 0, ArrowY1 = 0, ArrowY2 = 0;
                                // Arc radius in model units; used both for the intersection and
                                // for the angular length of the arrow.
                                double myMyRadius = F.ArchObject[c].Diameter / 2;
                                // Angle in radians that an arrow length of 0.06 subtends at this
                                // radius. For example, a radius of 1.0 gives about 0.06 rad (3.4°)
                                // and a radius of 0.5 gives about 0.12 rad (6.8°), so arrows on
                                // small arcs cover more of the sweep.
                                double myAngleTan = Math.Atan2(0.06, myMyRadius);
                                double myCos, mySin, anglePoint;
                                int faze = 0;
                                // Arrowheads are filled with the arc's resolved colour, or gray
                                // for reinforcement-line arcs, even when the arc itself is drawn
                                // with the selection stroke.
                                System.Drawing.Brush arrowBrush = new System.Drawing.SolidBrush(myColor);
                                // Four points: two base corners with the tip between them, and a
                                // last point that repeats the first so the three DrawLine calls
                                // close the triangle.
                                System.Drawing.PointF[] curvePoints = new System.Drawing.PointF[4];
                                double xx1v, xx1p, yy1v, yy1p, xx2v, xx2p, yy2v, yy2p;
                                // Arrow at the end of the arc, with its tip on point2.
                                if (F.ArchObject[c].HasArrow2 == 1)
                                {
                                    // The direction from the centre to a point one arrow-length
                                    // back from the end, moving clockwise toward the start (model
                                    // angles are counterclockwise).
                                    anglePoint = arrowAngle2 * Math.PI / 180 - myAngleTan;
                                    xx1v = F.ArchObject[c].XReal;
                                    yy1v = F.ArchObject[c].YReal;
                                    // A ray 1000 model units long from the real centre in that
                                    // direction, long enough to cross the arc at this radius.
                                    xx2v = xx1v + 1000 * Math.Cos(anglePoint);
                                    yy2v = yy1v + 1000 * Math.Sin(anglePoint);
                                    // The arc centre, radius, start angle and wrapped end angle
                                    // are passed along with the ray. The return code says which
                                    // static intersection field, if any, holds the crossing point.
                                    faze = AmsDraw.LineArchIntersection2DTrim(0, xx1v, yy1v, myMyRadius,
                                        ArchObjectPointAngle1, arrowAngle2, xx1v, yy1v, xx2v, yy2v);
                                    // Codes 1 and 11 take intersection1 and code 12 takes
                                    // intersection2. For any other code the far end of the ray is
                                    // kept, 1000 units out.
                                    if ((faze == 1) | (faze == 11))
                                    {
                                        xx2v = AmsDraw.intersection1.X;
                                        yy2v = AmsDraw.intersection1.Y;
                                    }
                                    if (faze == 12)
                                    {
                                        xx2v = AmsDraw.intersection2.X;
                                        yy2v = AmsDraw.intersection2.Y;
                                    }
                                    // Model to plan pixels: X is offset from startX2d, while Y is
                                    // subtracted from startY2d because screen Y grows downward.
                                    xx2p = Myglobals.startX2d + xx2v * Myglobals.Zoom2d;
                                    yy2p = Myglobals.startY2d - yy2v * Myglobals.Zoom2d;

                                    // The arrow tip is the stored endpoint pixel, not a value
                                    // recomputed from the model.
                                    xx1p = F.ArchObject[c].X2dsub[2];
                                    yy1p = F.ArchObject[c].Y2dsub[2];

                                    // Direction in radians from the tip toward the back point. The
                                    // screen Y difference is reversed so the angle follows the
                                    // model's counterclockwise convention.
                                    deltaAngle = Math.Atan2(yy1p - yy2p, xx2p - xx1p);
                                    FirstArrowWidth = mArrowHeight;
                                    rotationErrow = -mArrowWidth / 2;
                                    // The local offset (length along, ±half-width across) is
                                    // rotated by deltaAngle, with the Y term negated for the
                                    // y-down screen, and truncated to whole pixels. For example,
                                    // at zoom 100 with deltaAngle 0 this gives offsets of (6,-1)
                                    // and then (6,1), so a tip at (100,100) gets corners (106,99)
                                    // and (106,101).
                                    myCos = (int)(FirstArrowWidth * Math.Cos(deltaAngle) + rotationErrow * Math.Sin(deltaAngle));
                                    mySin = (int)(-FirstArrowWidth * Math.Sin(deltaAngle) + rotationErrow * Math.Cos(deltaAngle));
                                    ArrowX1 = F.ArchObject[c].X2dsub[2] + (float)myCos;
                                    ArrowY1 = F.ArchObject[c].Y2dsub[2] + (float)mySin;
                                    curvePoints[0].X = ArrowX1;
                                    curvePoints[0].Y = ArrowY1;
                                    FirstArrowWidth = mArrowHeight;
                                    rotationErrow = mArrowWidth / 2;
                                    myCos = (int)(FirstArrowWidth * Math.Cos(deltaAngle) + rotationErrow * Math.Sin(deltaAngle));
                                    mySin = (int)(-FirstArrowWidth * Math.Sin(deltaAngle) + rotationErrow * Math.Cos(deltaAngle));
                                    ArrowX2 = F.ArchObject[c].X2dsub[2] + (float)myCos;
                                    ArrowY2 = F.ArchObject[c].Y2dsub[2] + (float)mySin;
                                    curvePoints[2].X = ArrowX2;
                                    curvePoints[2].Y = ArrowY2;
                                    // The middle point is the tip, so the fill and outline run
                                    // from one corner to the tip, on to the other corner and back.
                                    curvePoints[1].X = F.ArchObject[c].X2dsub[2];
                                    curvePoints[1].Y = F.ArchObject[c].Y2dsub[2];
                                    // Closing point used by the third DrawLine; FillPolygon closes
                                    // the shape on its own.
                                    curvePoints[3] = curvePoints[0];
                                    // The triangle is filled first and then outlined with the
                                    // arc's current pen, so a selected arc's arrows get the
                                    // selection stroke as their outline.
                                    g.FillPolygon(arrowBrush, curvePoints);
                                    g.DrawLine(myPen, curvePoints[0].X, curvePoints[0].Y, curvePoints[1].X, curvePoints[1].Y);
                                    g.DrawLine(myPen, curvePoints[1].X, curvePoints[1].Y, curvePoints[2].X, curvePoints[2].Y);
                                    g.DrawLine(myPen, curvePoints[2].X, curvePoints[2].Y, curvePoints[3].X, curvePoints[3].Y);
                                }
                                // Arrow at the start of the arc, with its tip on point1. It is
                                // built exactly like the end arrow, but the sample angle moves
                                // forward from the start.
                                if (F.ArchObject[c].HasArrow1 == 1)
                                {
                                    // Adding myAngleTan steps one arrow-length along the arc in
                                    // the counterclockwise direction, from the start toward the
                                    // end.
                                    anglePoint = ArchObjectPointAngle1 * Math.PI / 180 + myAngleTan;
                                    xx1v = F.ArchObject[c].XReal;
                                    yy1v = F.ArchObject[c].YReal;
                                    xx2v = xx1v + 1000 * Math.Cos(anglePoint);
                                    yy2v = yy1v + 1000 * Math.Sin(anglePoint);
                                    // The same arc angles are passed here as for the end arrow;
                                    // only the ray direction differs.
                                    faze = AmsDraw.LineArchIntersection2DTrim(0, xx1v, yy1v, myMyRadius,
                                        ArchObjectPointAngle1, arrowAngle2, xx1v, yy1v, xx2v, yy2v);
                                    if ((faze == 1) | (faze == 11))
                                    {
                                        xx2v = AmsDraw.intersection1.X;
                                        yy2v = AmsDraw.intersection1.Y;
                                    }
                                    if (faze == 12)
                                    {
                                        xx2v = AmsDraw.intersection2.X;
                                        yy2v = AmsDraw.intersection2.Y;
                                    }
                                    xx2p = Myglobals.startX2d + xx2v * Myglobals.Zoom2d;
                                    yy2p = Myglobals.startY2d - yy2v * Myglobals.Zoom2d;

                                    // The tip is point1, so the triangle is built around the start
                                    // point.
                                    xx1p = F.ArchObject[c].X2dsub[1];
                                    yy1p = F.ArchObject[c].Y2dsub[1];

                                    deltaAngle = Math.Atan2(yy1p - yy2p, xx2p - xx1p);
                                    FirstArrowWidth = mArrowHeight;
                                    rotationErrow = -mArrowWidth / 2;
                                    myCos = (int)(FirstArrowWidth * Math.Cos(deltaAngle) + rotationErrow * Math.Sin(deltaAngle));
                                    mySin = (int)(-FirstArrowWidth * Math.Sin(deltaAngle) + rotationErrow * Math.Cos(deltaAngle));
                                    ArrowX1 = F.ArchObject[c].X2dsub[1] + (float)myCos;
                                    ArrowY1 = F.ArchObject[c].Y2dsub[1] + (float)mySin;
                                    curvePoints[0].X = ArrowX1;
                                    curvePoints[0].Y = ArrowY1;
                                    FirstArrowWidth = mArrowHeight;
                                    rotationErrow = mArrowWidth / 2;
                                    myCos = (int)(FirstArrowWidth * Math.Cos(deltaAngle) + rotationErrow * Math.Sin(deltaAngle));
                                    mySin = (int)(-FirstArrowWidth * Math.Sin(deltaAngle) + rotationErrow * Math.Cos(deltaAngle));
                                    ArrowX2 = F.ArchObject[c].X2dsub[1] + (float)myCos;
                                    ArrowY2 = F.ArchObject[c].Y2dsub[1] + (float)mySin;
                                    curvePoints[2].X = ArrowX2;
                                    curvePoints[2].Y = ArrowY2;
                                    curvePoints[1].X = F.ArchObject[c].X2dsub[1];
                                    curvePoints[1].Y = F.ArchObject[c].Y2dsub[1];
                                    curvePoints[3] = curvePoints[0];
                                    g.FillPolygon(arrowBrush, curvePoints);
                                    g.DrawLine(myPen, curvePoints[0].X, curvePoints[0].Y, curvePoints[1].X, curvePoints[1].Y);
                                    g.DrawLine(myPen, curvePoints[1].X, curvePoints[1].Y, curvePoints[2].X, curvePoints[2].Y);
                                    g.DrawLine(myPen, curvePoints[2].X, curvePoints[2].Y, curvePoints[3].X, curvePoints[3].Y);
                                }
                            }
                        }
                    }
                }
            }
            // Releases the Graphics created at the top; drawing is done once the loop ends.
            g.Dispose();
        }

        /// <summary>
        /// Projects every elevation arc into elevation-view pixels and stores the results on the
        /// object: the centre in X2d/Y2d and the start and end points in X2dsub[1]/X2dsub[2].
        /// DrawArchObjectelev reads these fields as they are, so this has to run whenever zoom,
        /// pan, the selected elevation or the arcs change.
        /// </summary>
        public void CalculateArchObjectelev()
        {
            // Grows the elevation arc cache to at least ArchObjectNumberE entries before the
            // 1-based loop fills the arcs.
            Core.Model.ElevViewportCache.Arches.EnsureCapacity(Myglobals.ArchObjectNumberE);
            double myOriginX = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
            double myOriginY = Myglobals.elevPointY[Myglobals.Selectedelev, 1];

            // Every elevation arc is projected, whatever its layer or elevation; filtering happens
            // only when drawing.
            for (int c = 1; c <= Myglobals.ArchObjectNumberE; c++)
            {
                // transformed point
                double xstart = F.ArchObjectE[c].XReal;
                double ystart = F.ArchObjectE[c].YReal;
                double zstart = F.ArchObjectE[c].ZReal;
                // Clean point
                double x1clean = F.ArchObjectE[c].XReal;
                double y1clean = F.ArchObjectE[c].YReal;
                double z1clean = F.ArchObjectE[c].ZReal;

                // The projection writes its result into the static AmsDraw.Xdouble/Ydouble, so
                // those fields must be read right after this call, before any other AmsDraw
                // projection overwrites them.
                AmsDraw.getElevationPoint(x1clean, y1clean, z1clean);
                float mypointX = (float)AmsDraw.Xdouble;
                float mypointY = (float)AmsDraw.Ydouble;
                // Screen centre, later used for the arc's bounding square and the centre grip.
                F.ArchObjectE[c].X2d = mypointX;
                F.ArchObjectE[c].Y2d = mypointY;
                // Project the arc endpoints onto the elevation plane.
                double xcl = AmsDraw.Xdouble;
                double ycl = AmsDraw.Ydouble;
                // The screen radius is half the model Diameter times the elevation zoom. The
                // endpoints are placed on a circle of this size around the projected centre.
                double aRadius = F.ArchObjectE[c].Diameter / 2;
                double aScreenRadius = aRadius * Myglobals.Zoomelev;
                double aAngle1 = F.ArchObjectE[c].Angle1;
                double aAngle2 = F.ArchObjectE[c].Angle2;
                // End angle wrapped once below 360; for example, 330 + 60 = 390 becomes 30.
                double aAngle3 = aAngle1 + aAngle2;
                if (aAngle3 >= 360) aAngle3 -= 360;
                // Endpoints are offset from the projected centre using counterclockwise model
                // angles, with Y subtracted for the y-down screen. For example, a centre of
                // (200,150), a Diameter of 2 and zoom 50 give a radius of 50; angles 0 and 90
                // place point1 at (250,150) and point2 at (200,100).
                double ax1 = xcl + aScreenRadius * Math.Cos(aAngle1 * Math.PI / 180);
                double ay1 = ycl - aScreenRadius * Math.Sin(aAngle1 * Math.PI / 180);
                double ax2 = xcl + aScreenRadius * Math.Cos(aAngle3 * Math.PI / 180);
                double ay2 = ycl - aScreenRadius * Math.Sin(aAngle3 * Math.PI / 180);
                // The stored endpoints serve as grip positions and arrow tips in
                // DrawArchObjectelev.
                F.ArchObjectE[c].X2dsub[1] = (float)ax1;
                F.ArchObjectE[c].Y2dsub[1] = (float)ay1;
                F.ArchObjectE[c].X2dsub[2] = (float)ax2;
                F.ArchObjectE[c].Y2dsub[2] = (float)ay2;
            }
        }
        /// <summary>
        /// Elevation counterpart of DrawArchObject2d. It draws the arcs of the selected elevation
        /// from the pixels stored by CalculateArchObjectelev, using Zoomelev and
        /// startXelev/startYelev. Unlike the plan version, it has no reinforcement-line colouring
        /// or angle widening, and the grip guard does not check TahreekMaskat2d.
        /// </summary>
        public void DrawArchObjectelev()
        {
            // Graphics over the elevation base bitmap, disposed after the loop.
            var g = GraphicDrawStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(F).Image);
            var drawColor = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            System.Drawing.Pen myPen;
            float myDiameter;
            for (int c = 1; c <= Myglobals.ArchObjectNumberE; c++)
            {
                if (LayerObject.Visible[F.ArchObjectE[c].InLayer])
                {
                    // Arcs are matched to the elevation by an exact number, not by a tolerance as
                    // in the plan story filter.
                    if (F.ArchObjectE[c].AtElevation == Myglobals.SelectedelevN)
                    {
                        // Stroke width from the object's Width at the elevation zoom; no
                        // reinforcement-line override applies here.
                        myDiameter = GraphicDrawStyle.ScreenWidth(F.ArchObjectE[c].Width, Myglobals.Zoomelev);
                        var myColor = GraphicDrawStyle.ResolveEntityColor(F.ArchObjectE[c].Color, F.ArchObjectE[c].InLayer);
                        myPen = GraphicDrawStyle.CreateStroke(myColor, myDiameter, F.ArchObjectE[c].Style);
                        float mypointX = F.ArchObjectE[c].X2d;
                        float mypointY = F.ArchObjectE[c].Y2d;
                        // Full diameter in elevation pixels, used as the bounding square for
                        // DrawArc.
                        float myDiameter2d = (float)(F.ArchObjectE[c].Diameter * Myglobals.Zoomelev);
                        // Same cut-off as the plan view: arcs under 3 px across or with a sweep
                        // under 4 degrees draw nothing, arrows included.
                        if (myDiameter2d > 3 && F.ArchObjectE[c].Angle2 >= 4)
                        {
                            double ArchObjectPointAngle1 = F.ArchObjectE[c].Angle1;
                            double ArchObjectPointAngle2 = F.ArchObjectE[c].Angle2;
                            if (F.ArchObjectE[c].Selected == 1 || F.ArchObjectE[c].Selected == 2)
                            {
                                // The selection stroke is at least 1.5 px and inherits any wider
                                // style width, since no thin-pen reset happens here.
                                myPen = GraphicDrawStyle.SelectionStroke(Math.Max(myPen.Width, 1.5f));
                                g.DrawArc(myPen, (float)mypointX - myDiameter2d / 2, (float)mypointY - myDiameter2d / 2, myDiameter2d, myDiameter2d, (float)-ArchObjectPointAngle1, (float)-ArchObjectPointAngle2);
                                // Grips are hidden during move, rotate, mirror and scale
                                // operations, and, on the next line, during extend, trim and
                                // offset.
                                if (Myglobals.MoveElements == 0 && Myglobals.RotateElements == 0 && Myglobals.MirrorElements == 0 && Myglobals.ScaleElements == 0)
                                {
                                    if (Myglobals.ToExtendFactor == 0 && Myglobals.ToTrimFactor == 0 && Myglobals.ToOffsetFactor == 0)
                                    {
                                        System.Drawing.Color gripColor = Classes.PlanView.PlanVisualStyle.Grip;
                                        System.Drawing.Color gripActive = Classes.PlanView.PlanVisualStyle.GripActive;
                                        System.Drawing.Pen gripPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1.0f);
                                        // Grips are fixed 6-pixel squares, whatever the elevation
                                        // zoom.
                                        float TextPointDiameter = (float)(4 * Myglobals.Zoomelev);
                                        TextPointDiameter = 6;
                                        System.Drawing.Brush brush = new System.Drawing.SolidBrush(gripColor);

                                        // State 1: normal-coloured grips at the centre, point1 and
                                        // point2.
                                        if (F.ArchObjectE[c].Selected == 1)
                                        {
                                            g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            //point1
                                            mypointX = F.ArchObjectE[c].X2dsub[1];
                                            mypointY = F.ArchObjectE[c].Y2dsub[1];
                                            g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            //point2
                                            mypointX = F.ArchObjectE[c].X2dsub[2];
                                            mypointY = F.ArchObjectE[c].Y2dsub[2];
                                            g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                        }

                                        // State 2: AnyPoint picks the active grip (1 centre, 2
                                        // point1, 3 point2), painted in GripActive before the
                                        // others.
                                        if (F.ArchObjectE[c].Selected == 2)
                                        {
                                            // mypointX/mypointY still hold the centre here because
                                            // the state-1 block did not run.
                                            if (F.ArchObjectE[c].AnyPoint == 1)
                                            {
                                                brush = new System.Drawing.SolidBrush(gripActive);
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                brush = new System.Drawing.SolidBrush(gripColor);
                                                //point1
                                                mypointX = F.ArchObjectE[c].X2dsub[1];
                                                mypointY = F.ArchObjectE[c].Y2dsub[1];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                //point2
                                                mypointX = F.ArchObjectE[c].X2dsub[2];
                                                mypointY = F.ArchObjectE[c].Y2dsub[2];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            }
                                            // Point1 is active, so the centre is reloaded before
                                            // its normal grip is drawn.
                                            if (F.ArchObjectE[c].AnyPoint == 2)
                                            {
                                                brush = new System.Drawing.SolidBrush(gripActive);
                                                //point1
                                                mypointX = F.ArchObjectE[c].X2dsub[1];
                                                mypointY = F.ArchObjectE[c].Y2dsub[1];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                brush = new System.Drawing.SolidBrush(gripColor);
                                                mypointX = F.ArchObjectE[c].X2d;
                                                mypointY = F.ArchObjectE[c].Y2d;
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                //point2
                                                mypointX = F.ArchObjectE[c].X2dsub[2];
                                                mypointY = F.ArchObjectE[c].Y2dsub[2];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            }

                                            // Point2 is active, followed by the centre and point1
                                            // in the normal colour.
                                            if (F.ArchObjectE[c].AnyPoint == 3)
                                            {
                                                brush = new System.Drawing.SolidBrush(gripActive);
                                                //point2
                                                mypointX = F.ArchObjectE[c].X2dsub[2];
                                                mypointY = F.ArchObjectE[c].Y2dsub[2];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                brush = new System.Drawing.SolidBrush(gripColor);
                                                mypointX = F.ArchObjectE[c].X2d;
                                                mypointY = F.ArchObjectE[c].Y2d;
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                //point1
                                                mypointX = F.ArchObjectE[c].X2dsub[1];
                                                mypointY = F.ArchObjectE[c].Y2dsub[1];
                                                g.FillRectangle(brush, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                                g.DrawRectangle(gripPen, (float)mypointX - TextPointDiameter / 2, (float)mypointY - TextPointDiameter / 2, TextPointDiameter, TextPointDiameter);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An unselected arc is drawn with its style pen, starting at the
                                // negated start angle and sweeping the negated sweep.
                                g.DrawArc(myPen, (float)mypointX - myDiameter2d / 2, (float)mypointY - myDiameter2d / 2, myDiameter2d, myDiameter2d, (float)-ArchObjectPointAngle1, (float)-ArchObjectPointAngle2);
                            }

                            // Arrowheads are built the same way as in the plan view, but mapped
                            // with the elevation origin and zoom.
                            if (F.ArchObjectE[c].HasArrow1 == 1 || F.ArchObjectE[c].HasArrow2 == 1)
                            {
                                double arrowAngle2 = ArchObjectPointAngle1 + ArchObjectPointAngle2;
                                if (arrowAngle2 >= 360)
                                {
                                    arrowAngle2 -= 360;
                                }
                                // At a Zoomelev of 50, the arrow is 1.5 px wide and 3 px long
                                // before the pixel truncation below.
                                float mArrowWidth = (float)(0.03 * Myglobals.Zoomelev);
                                float mArrowHeight = (float)(0.06 * Myglobals.Zoomelev);

                                double deltaAngle;
                                float FirstArrowWidth = 0, rotationErrow = 0;
                                float ArrowX1 = 0, ArrowX2 = 0, ArrowY1 = 0, ArrowY2 = 0;
                                double myMyRadius = F.ArchObjectE[c].Diameter / 2;
                                // Angular length in radians of a 0.06-unit arrow at this radius,
                                // used to sample a point just inside each end.
                                double myAngleTan = Math.Atan2(0.06, myMyRadius);
                                double myCos, mySin, anglePoint;
                                int faze = 0;
                                System.Drawing.Brush arrowBrush = new System.Drawing.SolidBrush(myColor);
                                System.Drawing.PointF[] curvePoints = new System.Drawing.PointF[4];
                                double xx1v, xx1p, yy1v, yy1p, xx2v, xx2p, yy2v, yy2p;
                                // End arrow, with its tip on point2 and its back point sampled
                                // clockwise from the end angle.
                                if (F.ArchObjectE[c].HasArrow2 == 1)
                                {
                                    // End angle converted to radians, minus the arrow's angular
                                    // length.
                                    anglePoint = arrowAngle2 * Math.PI / 180 - myAngleTan;
                                    xx1v = F.ArchObjectE[c].XReal;
                                    yy1v = F.ArchObjectE[c].YReal;
                                    xx2v = xx1v + 1000 * Math.Cos(anglePoint);
                                    yy2v = yy1v + 1000 * Math.Sin(anglePoint);
                                    // The return code selects intersection1 (1 or 11) or
                                    // intersection2 (12). For any other code the ray end 1000
                                    // units out is kept.
                                    faze = AmsDraw.LineArchIntersection2DTrim(0, xx1v, yy1v, myMyRadius,
                                        ArchObjectPointAngle1, arrowAngle2, xx1v, yy1v, xx2v, yy2v);
                                    if ((faze == 1) | (faze == 11))
                                    {
                                        xx2v = AmsDraw.intersection1.X;
                                        yy2v = AmsDraw.intersection1.Y;
                                    }
                                    if (faze == 12)
                                    {
                                        xx2v = AmsDraw.intersection2.X;
                                        yy2v = AmsDraw.intersection2.Y;
                                    }
                                    // Model to elevation pixels, with Y flipped about startYelev.
                                    xx2p = Myglobals.startXelev + xx2v * Myglobals.Zoomelev;
                                    yy2p = Myglobals.startYelev - yy2v * Myglobals.Zoomelev;

                                    xx1p = F.ArchObjectE[c].X2dsub[2];
                                    yy1p = F.ArchObjectE[c].Y2dsub[2];

                                    // Direction from the tip toward the back point, with screen Y
                                    // reversed to match the model's counterclockwise angles.
                                    deltaAngle = Math.Atan2(yy1p - yy2p, xx2p - xx1p);
                                    FirstArrowWidth = mArrowHeight;
                                    rotationErrow = -mArrowWidth / 2;
                                    // Rotated corner offsets truncated to whole pixels. At small
                                    // zooms they can truncate to 0, which collapses the triangle
                                    // onto the tip.
                                    myCos = (int)(FirstArrowWidth * Math.Cos(deltaAngle) + rotationErrow * Math.Sin(deltaAngle));
                                    mySin = (int)(-FirstArrowWidth * Math.Sin(deltaAngle) + rotationErrow * Math.Cos(deltaAngle));
                                    ArrowX1 = F.ArchObjectE[c].X2dsub[2] + (float)myCos;
                                    ArrowY1 = F.ArchObjectE[c].Y2dsub[2] + (float)mySin;
                                    curvePoints[0].X = ArrowX1;
                                    curvePoints[0].Y = ArrowY1;
                                    FirstArrowWidth = mArrowHeight;
                                    rotationErrow = mArrowWidth / 2;
                                    myCos = (int)(FirstArrowWidth * Math.Cos(deltaAngle) + rotationErrow * Math.Sin(deltaAngle));
                                    mySin = (int)(-FirstArrowWidth * Math.Sin(deltaAngle) + rotationErrow * Math.Cos(deltaAngle));
                                    ArrowX2 = F.ArchObjectE[c].X2dsub[2] + (float)myCos;
                                    ArrowY2 = F.ArchObjectE[c].Y2dsub[2] + (float)mySin;
                                    curvePoints[2].X = ArrowX2;
                                    curvePoints[2].Y = ArrowY2;
                                    curvePoints[1].X = F.ArchObjectE[c].X2dsub[2];
                                    curvePoints[1].Y = F.ArchObjectE[c].Y2dsub[2];
                                    // The closing point repeats the first corner so the third
                                    // outline segment ends where the first began.
                                    curvePoints[3] = curvePoints[0];
                                    g.FillPolygon(arrowBrush, curvePoints);
                                    g.DrawLine(myPen, curvePoints[0].X, curvePoints[0].Y, curvePoints[1].X, curvePoints[1].Y);
                                    g.DrawLine(myPen, curvePoints[1].X, curvePoints[1].Y, curvePoints[2].X, curvePoints[2].Y);
                                    g.DrawLine(myPen, curvePoints[2].X, curvePoints[2].Y, curvePoints[3].X, curvePoints[3].Y);
                                }
                                // Start arrow, with its tip on point1 and its back point sampled
                                // counterclockwise from Angle1.
                                if (F.ArchObjectE[c].HasArrow1 == 1)
                                {
                                    // Start angle in radians, plus the arrow's angular length.
                                    anglePoint = ArchObjectPointAngle1 * Math.PI / 180 + myAngleTan;
                                    xx1v = F.ArchObjectE[c].XReal;
                                    yy1v = F.ArchObjectE[c].YReal;
                                    xx2v = xx1v + 1000 * Math.Cos(anglePoint);
                                    yy2v = yy1v + 1000 * Math.Sin(anglePoint);
                                    faze = AmsDraw.LineArchIntersection2DTrim(0, xx1v, yy1v, myMyRadius,
                                        ArchObjectPointAngle1, arrowAngle2, xx1v, yy1v, xx2v, yy2v);
                                    if ((faze == 1) | (faze == 11))
                                    {
                                        xx2v = AmsDraw.intersection1.X;
                                        yy2v = AmsDraw.intersection1.Y;
                                    }
                                    if (faze == 12)
                                    {
                                        xx2v = AmsDraw.intersection2.X;
                                        yy2v = AmsDraw.intersection2.Y;
                                    }
                                    xx2p = Myglobals.startXelev + xx2v * Myglobals.Zoomelev;
                                    yy2p = Myglobals.startYelev - yy2v * Myglobals.Zoomelev;

                                    // The tip is the start point stored by
                                    // CalculateArchObjectelev.
                                    xx1p = F.ArchObjectE[c].X2dsub[1];
                                    yy1p = F.ArchObjectE[c].Y2dsub[1];

                                    deltaAngle = Math.Atan2(yy1p - yy2p, xx2p - xx1p);
                                    FirstArrowWidth = mArrowHeight;
                                    rotationErrow = -mArrowWidth / 2;
                                    myCos = (int)(FirstArrowWidth * Math.Cos(deltaAngle) + rotationErrow * Math.Sin(deltaAngle));
                                    mySin = (int)(-FirstArrowWidth * Math.Sin(deltaAngle) + rotationErrow * Math.Cos(deltaAngle));
                                    ArrowX1 = F.ArchObjectE[c].X2dsub[1] + (float)myCos;
                                    ArrowY1 = F.ArchObjectE[c].Y2dsub[1] + (float)mySin;
                                    curvePoints[0].X = ArrowX1;
                                    curvePoints[0].Y = ArrowY1;
                                    FirstArrowWidth = mArrowHeight;
                                    rotationErrow = mArrowWidth / 2;
                                    myCos = (int)(FirstArrowWidth * Math.Cos(deltaAngle) + rotationErrow * Math.Sin(deltaAngle));
                                    mySin = (int)(-FirstArrowWidth * Math.Sin(deltaAngle) + rotationErrow * Math.Cos(deltaAngle));
                                    ArrowX2 = F.ArchObjectE[c].X2dsub[1] + (float)myCos;
                                    ArrowY2 = F.ArchObjectE[c].Y2dsub[1] + (float)mySin;
                                    curvePoints[2].X = ArrowX2;
                                    curvePoints[2].Y = ArrowY2;
                                    curvePoints[1].X = F.ArchObjectE[c].X2dsub[1];
                                    curvePoints[1].Y = F.ArchObjectE[c].Y2dsub[1];
                                    curvePoints[3] = curvePoints[0];
                                    g.FillPolygon(arrowBrush, curvePoints);
                                    g.DrawLine(myPen, curvePoints[0].X, curvePoints[0].Y, curvePoints[1].X, curvePoints[1].Y);
                                    g.DrawLine(myPen, curvePoints[1].X, curvePoints[1].Y, curvePoints[2].X, curvePoints[2].Y);
                                    g.DrawLine(myPen, curvePoints[2].X, curvePoints[2].Y, curvePoints[3].X, curvePoints[3].Y);
                                }
                            }
                        }
                    }
                }
            }
            // Disposes the elevation Graphics after every arc has been drawn.
            g.Dispose();
        }

        /// <summary>
        /// Converts each text object's real plan coordinates into plan-view pixels and stores them
        /// in X2d/Y2d for later drawing and picking.
        /// </summary>
        public void CalculateTextObject2d()
        {
            // Grows the plan text cache to at least TextObjectNumber entries before the 1-based
            // loop runs.
            Core.Model.PlanViewportCache.Texts.EnsureCapacity(Myglobals.TextObjectNumber);
            for (int c = 1; c <= Myglobals.TextObjectNumber; c++)
            {
                // The X and Y mappings are separate calls to GraphicCurveMath, so both use the
                // plan view's current origin and zoom.
                F.TextObject[c].X2d = Core.Model.GraphicCurveMath.PlanToScreenX(
                    F.TextObject[c].XReal);
                F.TextObject[c].Y2d = Core.Model.GraphicCurveMath.PlanToScreenY(
                    F.TextObject[c].YReal);
            }
        }
    }
}
