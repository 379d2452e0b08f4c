/*
 * Draws elliptical arcs into the plan and elevation images, and computes screen positions for
 * elevation arcs and plan dimensions. The calculate methods turn world coordinates held in the
 * arrays on F into screen positions such as X2d and Point1X2d. The draw methods read those stored
 * positions back, so CalculateArchEllipseObjectelev must run before DrawArchEllipseObjectelev
 * whenever the view or the objects change. Both draw methods filter by layer visibility and by the
 * current story or elevation, and skip arcs a few pixels across. Selected arcs get a highlight pen
 * plus square grips at the centre and both endpoints. Every array is walked from index 1 up to its
 * count in Myglobals, so slot 0 is never read.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MIBEZO
{
    internal partial class DROWcls
    {

        /// <summary>
        /// Paints each visible arc on the selected story into the plan base image. It uses the
        /// screen centre and endpoint positions already stored on each object, and scales only the
        /// two diameters by Myglobals.Zoom2d here.
        /// </summary>
        public void DrawArchEllipseObject2d()
        {
            // The Graphics is created fresh for each call and disposed at the end, so transform
            // state set for one arc never outlives this call.
            Graphics g = MIBEZO.Core.Model.GraphicDrawStyle.FromPlanImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanBaseOr(F).Image);
            SolidBrush b;

            // The grip step replaces this brush before any fill uses it.
            b = new SolidBrush(Color.Black);

            // The arrays are 1-based: index 1 through ArchEllipseObjectNumber inclusive.
            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumber; i++)
            {
                // Visibility is looked up per layer through the object's InLayer index, so hiding
                // a layer hides all of its arcs.
                if (LayerObject.Visible[F.ArchEllipseObject[i].InLayer] == true)
                {
                    // An arc counts as on the current story when its ZReal is within tollerance of
                    // that story's level. With a level of 3.0 and a tollerance of 0.01, ZReal
                    // 3.005 is drawn and 3.02 is skipped.
                    if (Math.Abs(F.ArchEllipseObject[i].ZReal - levelValue[Myglobals.SelectedStory]) <=
                        tollerance)
                    {
                        // The stroke comes from the object's own colour, layer, width and style,
                        // adjusted for the current zoom. It is replaced by the selection stroke if
                        // the arc is selected.
                        Pen p = MIBEZO.Core.Model.GraphicDrawStyle.CreateStroke(F.ArchEllipseObject[i].Color, F.ArchEllipseObject[i].InLayer, F.ArchEllipseObject[i].Width, F.ArchEllipseObject[i].Style, Myglobals.Zoom2d);

                        // X and Y are already screen pixels and become the translation target for
                        // the arc's transform.
                        float X = F.ArchEllipseObject[i].X2d;
                        float Y = F.ArchEllipseObject[i].Y2d;
                        double Angle = F.ArchEllipseObject[i].RotatedAngle;

                        double rad = (Angle * Math.PI) / 180.0;
                        // Diameters go from world units to pixels. A diameter of 2.0 at zoom 1.2
                        // gives 2.4 pixels, which fails the size test below.
                        float D1 = (float)(F.ArchEllipseObject[i].Diameter1 * Myglobals.Zoom2d);
                        float D2 = (float)(F.ArchEllipseObject[i].Diameter2 * Myglobals.Zoom2d);

                        // If either axis is 3 pixels or less, the arc is skipped entirely, grips
                        // included.
                        if (D1 > 3f & D2 > 3f)
                        {
                            // Selected values 1 and 2 both get the highlight; any other value
                            // takes the plain drawing branch.
                            if (F.ArchEllipseObject[i].Selected == 1 ||
                                F.ArchEllipseObject[i].Selected == 2)
                            {
                                //  ***     **   SELECTED LINE    ** ***

                                p = MIBEZO.Core.Model.GraphicDrawStyle.SelectionStroke(Math.Max(p.Width, 1.5f));

                                // The reset clears the previous arc's transform. The rotation is
                                // set first and the translation is appended after it, so the arc
                                // turns about its own centre and is then moved to X,Y. Without
                                // Append, the translation would come first and the centre would
                                // swing around the image origin.
                                g.ResetTransform();
                                g.RotateTransform(-(float)Angle);
                                g.TranslateTransform(X, Y, MatrixOrder.Append); //Translate
                                // The bounding box is centred on the origin, D1 wide and D2 tall.
                                // GDI+ reads the last two arguments as start and sweep in degrees
                                // measured clockwise, so negating them makes both run
                                // counterclockwise on screen. Angle2 is therefore a sweep, not an
                                // end angle.
                                g.DrawArc(p, -D1 / 2, -D2 / 2, D1, D2, (float)(-F.ArchEllipseObject[i].Angle1),
                                    (float)(-F.ArchEllipseObject[i].Angle2));

                                // Grips appear only while no edit mode is active: TahreekMaskat2d,
                                // move, rotate, mirror and scale must all be zero.
                                if (Myglobals.TahreekMaskat2d == 0D & Myglobals.MoveElements == 0 &
                                    Myglobals.RotateElements == 0 &
                                    Myglobals.MirrorElements == 0 & Myglobals.ScaleElements == 0)
                                {
                                    // The extend, trim and offset modes must also be off, or the
                                    // selected arc is shown highlighted without grips.
                                    if (Myglobals.ToExtendFactor == 0 & Myglobals.ToTrimFactor == 0 &
                                        Myglobals.ToOffsetFactor == 0)
                                    {
                                        // GripActive marks the one hot grip and Grip marks the
                                        // others.
                                        Color TakePointColor1 = MIBEZO.Classes.PlanView.PlanVisualStyle.GripActive;
                                        Color TakePointColor = MIBEZO.Classes.PlanView.PlanVisualStyle.Grip;
                                        // Each grip square gets a 1-pixel black outline over its
                                        // fill.
                                        Pen MyDotPen12 = new Pen(Color.Black, 1);
                                        float PointSize;

                                        PointSize = (float)(4D * Myglobals.Zoom2d);
                                        // This assignment replaces the zoom-based value just
                                        // computed, so grip squares are 6 pixels wide at every
                                        // zoom.
                                        PointSize = 6f;

                                        b = new SolidBrush(TakePointColor);

                                        // A plain selection shows all three grips in the normal
                                        // colour.
                                        if (F.ArchEllipseObject[i].Selected == 1)
                                        {
                                            // The transform is reset so the grips are drawn as
                                            // axis-aligned squares at screen positions, not
                                            // rotated with the arc.
                                            g.ResetTransform();
                                            // Each square is centred on its point. With X = 100
                                            // and size 6, it spans 97 to 103.
                                            g.FillRectangle(b, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);
                                            g.DrawRectangle(MyDotPen12, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);

                                            // The first endpoint grip uses the stored screen
                                            // position of Point1.
                                            float X12d = F.ArchEllipseObject[i].Point1X2d, Y12d = F.ArchEllipseObject[i].Point1Y2d;

                                            g.FillRectangle(b, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);
                                            g.DrawRectangle(MyDotPen12, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);

                                            // The second endpoint grip uses the stored screen
                                            // position of Point2.
                                            float X22d = F.ArchEllipseObject[i].Point2X2d, Y22d = F.ArchEllipseObject[i].Point2Y2d;

                                            g.FillRectangle(b, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                            g.DrawRectangle(MyDotPen12, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                        }

                                        // With Selected 2, AnyPoint picks the hot grip: 1 is the
                                        // centre, 2 is Point1 and 3 is Point2. Any other value
                                        // draws no grips, only the highlighted arc.
                                        if (F.ArchEllipseObject[i].Selected == 2)
                                        {
                                            // The centre grip is hot; it is drawn first in
                                            // GripActive colour.
                                            if (F.ArchEllipseObject[i].AnyPoint == 1)
                                            {
                                                g.ResetTransform();
                                                // The hot grip gets its own brush before the fill.
                                                b = new SolidBrush(TakePointColor1);
                                                g.FillRectangle(b, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);

                                                // The brush switches back to the normal colour for
                                                // the two endpoint grips that follow.
                                                b = new SolidBrush(TakePointColor);

                                                float X12d = F.ArchEllipseObject[i].Point1X2d, Y12d = F.ArchEllipseObject[i].Point1Y2d;

                                                g.FillRectangle(b, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);

                                                float X22d = F.ArchEllipseObject[i].Point2X2d, Y22d = F.ArchEllipseObject[i].Point2Y2d;

                                                g.FillRectangle(b, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                            }

                                            // The Point1 grip is hot; it is drawn first, then the
                                            // centre and Point2 in the normal colour.
                                            if (F.ArchEllipseObject[i].AnyPoint == 2)
                                            {
                                                g.ResetTransform();
                                                b = new SolidBrush(TakePointColor1);

                                                float X12d = F.ArchEllipseObject[i].Point1X2d, Y12d = F.ArchEllipseObject[i].Point1Y2d;

                                                g.FillRectangle(b, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);

                                                b = new SolidBrush(TakePointColor);
                                                g.FillRectangle(b, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);

                                                float X22d = F.ArchEllipseObject[i].Point2X2d, Y22d = F.ArchEllipseObject[i].Point2Y2d;

                                                g.FillRectangle(b, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                            }

                                            // The Point2 grip is hot; it is drawn first, then the
                                            // centre and Point1 in the normal colour.
                                            if (F.ArchEllipseObject[i].AnyPoint == 3)
                                            {
                                                g.ResetTransform();
                                                b = new SolidBrush(TakePointColor1);

                                                float X22d = F.ArchEllipseObject[i].Point2X2d, Y22d = F.ArchEllipseObject[i].Point2Y2d;

                                                g.FillRectangle(b, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                                // Once the hot Point2 grip is painted, the remaining
                                                // two grips share the normal brush.
                                                b = new SolidBrush(TakePointColor);
                                                g.FillRectangle(b, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);
                                                float X12d = F.ArchEllipseObject[i].Point1X2d, Y12d = F.ArchEllipseObject[i].Point1Y2d;
                                                g.FillRectangle(b, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //  ***     **   DRAWING LINE    ** ***
                                g.ResetTransform();
                                // This is the same rotate-then-append-translate sequence and arc
                                // call as the highlight branch, so both place the arc identically
                                // and must be changed together.
                                g.RotateTransform(-(float)Angle);
                                g.TranslateTransform(X, Y, MatrixOrder.Append); //Translate
                                g.DrawArc(p, -D1 / 2, -D2 / 2, D1, D2, (float)(-F.ArchEllipseObject[i].Angle1),
                                    (float)(-F.ArchEllipseObject[i].Angle2));
                            }
                        }
                    }
                }
            }

            // The transform is cleared before the Graphics is released; the drawing itself stays
            // in the plan image.
            g.ResetTransform();
            g.Dispose();
        }

        /// <summary>
        /// Projects each elevation arc's centre and two endpoints from world coordinates to
        /// elevation screen coordinates. Results are stored on the objects for
        /// DrawArchEllipseObjectelev to read; diameters are not projected here.
        /// </summary>
        public void CalculateArchEllipseObjectelev()
        {
            // The elevation cache is grown to hold at least as many entries as there are arcs;
            // this method does nothing else with it.
            MIBEZO.Core.Model.ElevViewportCache.ArchEllipses.EnsureCapacity(Myglobals.ArchEllipseObjectNumberE);
            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
            {
                double XReal = F.ArchEllipseObjectE[i].XReal, YReal = F.ArchEllipseObjectE[i].YReal,
                    ZReal = F.ArchEllipseObjectE[i].ZReal;

                // getElevationPoint leaves its result in AmsDraw.Xdouble and AmsDraw.Ydouble. They
                // must be read right after each call, because the next call overwrites them.
                AmsDraw.getElevationPoint(XReal, YReal, ZReal);

                // The projected doubles are narrowed to float for the screen fields.
                F.ArchEllipseObjectE[i].X2d = (float)AmsDraw.Xdouble;
                F.ArchEllipseObjectE[i].Y2d = (float)AmsDraw.Ydouble;

                // The first endpoint is projected the same way, reusing the three locals.
                XReal = F.ArchEllipseObjectE[i].Point1XReal;
                YReal = F.ArchEllipseObjectE[i].Point1YReal;
                ZReal = F.ArchEllipseObjectE[i].Point1ZReal;

                AmsDraw.getElevationPoint(XReal, YReal, ZReal);

                F.ArchEllipseObjectE[i].Point1X2d = (float)AmsDraw.Xdouble;
                F.ArchEllipseObjectE[i].Point1Y2d = (float)AmsDraw.Ydouble;

                // The second endpoint follows, in the same order and with the same shared result
                // fields.
                XReal = F.ArchEllipseObjectE[i].Point2XReal;
                YReal = F.ArchEllipseObjectE[i].Point2YReal;
                ZReal = F.ArchEllipseObjectE[i].Point2ZReal;

                AmsDraw.getElevationPoint(XReal, YReal, ZReal);

                F.ArchEllipseObjectE[i].Point2X2d = (float)AmsDraw.Xdouble;
                F.ArchEllipseObjectE[i].Point2Y2d = (float)AmsDraw.Ydouble;
            }
        }

        /// <summary>
        /// Paints each visible elevation arc that belongs to the selected elevation into the
        /// elevation base image. It works like the plan method, using Zoomelev and the positions
        /// from CalculateArchEllipseObjectelev.
        /// </summary>
        public void DrawArchEllipseObjectelev()
        {
            Graphics g = MIBEZO.Core.Model.GraphicDrawStyle.FromElevImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.ElevBaseOr(F).Image);
            SolidBrush b;

            b = new SolidBrush(Color.Black);

            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
            {
                // Hidden layers are skipped, as in the plan method.
                if (LayerObject.Visible[F.ArchEllipseObjectE[i].InLayer])
                {
                    // Elevation membership is an exact match of AtElevation against SelectedelevN
                    // rather than a height tolerance.
                    if (F.ArchEllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                    {
                        Pen p = MIBEZO.Core.Model.GraphicDrawStyle.CreateStroke(F.ArchEllipseObjectE[i].Color, F.ArchEllipseObjectE[i].InLayer, F.ArchEllipseObjectE[i].Width, F.ArchEllipseObjectE[i].Style, Myglobals.Zoomelev);

                        float X = F.ArchEllipseObjectE[i].X2d;
                        float Y = F.ArchEllipseObjectE[i].Y2d;
                        double Angle = F.ArchEllipseObjectE[i].RotatedAngle;

                        double rad = (Angle * Math.PI) / 180.0;
                        // Diameters are scaled by the elevation zoom; an axis of 3 pixels or less
                        // skips the arc.
                        float D1 = (float)(F.ArchEllipseObjectE[i].Diameter1 * Myglobals.Zoomelev);
                        float D2 = (float)(F.ArchEllipseObjectE[i].Diameter2 * Myglobals.Zoomelev);

                        if (D1 > 3f & D2 > 3f)
                        {
                            if (F.ArchEllipseObjectE[i].Selected == 1 ||
                                F.ArchEllipseObjectE[i].Selected == 2)
                            {
                                //  ***     **   SELECTED LINE    ** ***

                                p = MIBEZO.Core.Model.GraphicDrawStyle.SelectionStroke(Math.Max(p.Width, 1.5f));

                                g.ResetTransform();
                                // The rotation about the arc centre comes first and the
                                // translation to the screen centre is appended, as in the plan
                                // method.
                                g.RotateTransform(-(float)Angle);
                                g.TranslateTransform(X, Y, MatrixOrder.Append); //Translate
                                g.DrawArc(p, -D1 / 2, -D2 / 2, D1, D2, (float)(-F.ArchEllipseObjectE[i].Angle1),
                                    (float)(-F.ArchEllipseObjectE[i].Angle2));


                                // This grip gate checks only move, rotate, mirror and scale;
                                // TahreekMaskat2d plays no part in the elevation view.
                                if (Myglobals.MoveElements == 0 & Myglobals.RotateElements == 0 &
                                    Myglobals.MirrorElements == 0 & Myglobals.ScaleElements == 0)
                                {
                                    if (Myglobals.ToExtendFactor == 0 & Myglobals.ToTrimFactor == 0 &
                                        Myglobals.ToOffsetFactor == 0)
                                    {
                                        // The grip colours come from the plan view style, so both
                                        // views show identical grips.
                                        Color TakePointColor1 = MIBEZO.Classes.PlanView.PlanVisualStyle.GripActive;
                                        Color TakePointColor = MIBEZO.Classes.PlanView.PlanVisualStyle.Grip;
                                        Pen MyDotPen12 = new Pen(Color.Black, 1);
                                        float PointSize;

                                        PointSize = (float)(4D * Myglobals.Zoomelev);
                                        // Grip squares are 6 pixels wide here as well, whatever
                                        // the elevation zoom.
                                        PointSize = 6f;

                                        b = new SolidBrush(TakePointColor);

                                        // A plain selection draws the centre, Point1 and Point2
                                        // grips in the normal colour.
                                        if (F.ArchEllipseObjectE[i].Selected == 1)
                                        {
                                            g.ResetTransform();
                                            g.FillRectangle(b, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);
                                            g.DrawRectangle(MyDotPen12, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);

                                            float X12d = F.ArchEllipseObjectE[i].Point1X2d, Y12d = F.ArchEllipseObjectE[i].Point1Y2d;

                                            g.FillRectangle(b, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);
                                            g.DrawRectangle(MyDotPen12, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);

                                            float X22d = F.ArchEllipseObjectE[i].Point2X2d, Y22d = F.ArchEllipseObjectE[i].Point2Y2d;

                                            g.FillRectangle(b, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                            g.DrawRectangle(MyDotPen12, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                        }

                                        // AnyPoint 1, 2 or 3 makes the centre, Point1 or Point2
                                        // hot; other values draw no grips.
                                        if (F.ArchEllipseObjectE[i].Selected == 2)
                                        {
                                            if (F.ArchEllipseObjectE[i].AnyPoint == 1)
                                            {
                                                g.ResetTransform();
                                                b = new SolidBrush(TakePointColor1);
                                                g.FillRectangle(b, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);

                                                b = new SolidBrush(TakePointColor);

                                                float X12d = F.ArchEllipseObjectE[i].Point1X2d, Y12d = F.ArchEllipseObjectE[i].Point1Y2d;

                                                g.FillRectangle(b, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);

                                                float X22d = F.ArchEllipseObjectE[i].Point2X2d, Y22d = F.ArchEllipseObjectE[i].Point2Y2d;

                                                g.FillRectangle(b, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                            }

                                            if (F.ArchEllipseObjectE[i].AnyPoint == 2)
                                            {
                                                g.ResetTransform();
                                                b = new SolidBrush(TakePointColor1);

                                                float X12d = F.ArchEllipseObjectE[i].Point1X2d, Y12d = F.ArchEllipseObjectE[i].Point1Y2d;

                                                g.FillRectangle(b, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);

                                                b = new SolidBrush(TakePointColor);
                                                g.FillRectangle(b, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);

                                                float X22d = F.ArchEllipseObjectE[i].Point2X2d, Y22d = F.ArchEllipseObjectE[i].Point2Y2d;

                                                g.FillRectangle(b, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                            }

                                            if (F.ArchEllipseObjectE[i].AnyPoint == 3)
                                            {
                                                g.ResetTransform();
                                                b = new SolidBrush(TakePointColor1);

                                                float X22d = F.ArchEllipseObjectE[i].Point2X2d, Y22d = F.ArchEllipseObjectE[i].Point2Y2d;

                                                g.FillRectangle(b, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X22d - PointSize / 2, Y22d - PointSize / 2, PointSize, PointSize);
                                                b = new SolidBrush(TakePointColor);
                                                g.FillRectangle(b, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X - PointSize / 2, Y - PointSize / 2, PointSize, PointSize);
                                                float X12d = F.ArchEllipseObjectE[i].Point1X2d, Y12d = F.ArchEllipseObjectE[i].Point1Y2d;
                                                g.FillRectangle(b, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);
                                                g.DrawRectangle(MyDotPen12, X12d - PointSize / 2, Y12d - PointSize / 2, PointSize, PointSize);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //  ***     **   DRAWING LINE    ** ***
                                g.ResetTransform();
                                // This plain branch shares its transform and arc call with the
                                // highlight branch above.
                                g.RotateTransform(-(float)Angle);
                                g.TranslateTransform(X, Y, MatrixOrder.Append); //Translate
                                g.DrawArc(p, -D1 / 2, -D2 / 2, D1, D2, (float)(-F.ArchEllipseObjectE[i].Angle1),
                                    (float)(-F.ArchEllipseObjectE[i].Angle2));
                            }
                        }
                    }
                }
            }

            // The transform is reset and the per-call Graphics is released; the elevation image
            // keeps the result.
            g.ResetTransform();
            g.Dispose();
        }

        /// <summary>
        /// Converts each plan dimension's segment endpoints and text anchor from world to screen
        /// coordinates. It also records the screen bounding box of all segment endpoints on the
        /// object.
        /// </summary>
        public void CalculateDimensionObject2d()
        {
            // The plan dimension cache is grown to hold at least as many entries as there are
            // dimensions.
            MIBEZO.Core.Model.PlanViewportCache.Dimensions.EnsureCapacity(Myglobals.DimensionObjectNumber);
            for (int i = 1; i <= Myglobals.DimensionObjectNumber; i++)
            {
                float MinX, MinY, MaxX, MaxY;

                // The bounds start from opposite extremes so the first endpoint always replaces
                // them. With zero segments they stay inverted, MinX above MaxX.
                MinX = 1000000f;
                MinY = 1000000f;
                MaxX = -1000000f;
                MaxY = -1000000f;

                // Segments are indexed from 1 to LineNumber; each has a start point (X1, Y1) and
                // an end point (X2, Y2).
                for (int j = 1; j <= F.DimensionObject[i].LineNumber; j++)
                {
                    // PlanToScreenX and PlanToScreenY map world plan coordinates to screen pixels
                    // for the current plan view.
                    F.DimensionObject[i].X12d[j] = MIBEZO.Core.Model.GraphicCurveMath.PlanToScreenX(F.DimensionObject[i].X1Real[j]);

                    F.DimensionObject[i].Y12d[j] = MIBEZO.Core.Model.GraphicCurveMath.PlanToScreenY(F.DimensionObject[i].Y1Real[j]);

                    // Both ends of each segment widen the box. Endpoints (10,40) and (50,20), then
                    // (30,60) and (70,5), give a minimum of (10,5) and a maximum of (70,60).
                    if (F.DimensionObject[i].X12d[j] > MaxX) MaxX = F.DimensionObject[i].X12d[j];
                    if (F.DimensionObject[i].X12d[j] < MinX) MinX = F.DimensionObject[i].X12d[j];
                    if (F.DimensionObject[i].Y12d[j] > MaxY) MaxY = F.DimensionObject[i].Y12d[j];
                    if (F.DimensionObject[i].Y12d[j] < MinY) MinY = F.DimensionObject[i].Y12d[j];

                    F.DimensionObject[i].X22d[j] = MIBEZO.Core.Model.GraphicCurveMath.PlanToScreenX(F.DimensionObject[i].X2Real[j]);

                    F.DimensionObject[i].Y22d[j] = MIBEZO.Core.Model.GraphicCurveMath.PlanToScreenY(F.DimensionObject[i].Y2Real[j]);

                    if (F.DimensionObject[i].X22d[j] > MaxX) MaxX = F.DimensionObject[i].X22d[j];
                    if (F.DimensionObject[i].X22d[j] < MinX) MinX = F.DimensionObject[i].X22d[j];
                    if (F.DimensionObject[i].Y22d[j] > MaxY) MaxY = F.DimensionObject[i].Y22d[j];
                    if (F.DimensionObject[i].Y22d[j] < MinY) MinY = F.DimensionObject[i].Y22d[j];
                }

                // The text anchor is converted too, but it is not part of the bounding box.
                F.DimensionObject[i].TextX2d = MIBEZO.Core.Model.GraphicCurveMath.PlanToScreenX(F.DimensionObject[i].TextXReal);

                F.DimensionObject[i].TextY2d = MIBEZO.Core.Model.GraphicCurveMath.PlanToScreenY(F.DimensionObject[i].TextYReal);

                // The finished box is stored in screen pixels on the object.
                F.DimensionObject[i].MinX = MinX;
                F.DimensionObject[i].MinY = MinY;
                F.DimensionObject[i].MaxX = MaxX;
                F.DimensionObject[i].MaxY = MaxY;
            }
        }
    }
}
