/*
 * Renders dimension objects onto the plan and elevation images, projects elevation dimension
 * endpoints and plan region points into screen coordinates, and records a screen bounding box for
 * each projected object. The two draw methods work through the same steps: filter by layer
 * visibility and by the current story or elevation, draw every segment, add grip squares when the
 * object is selected, then draw the rounded value as text. Objects live in 1-based arrays on F,
 * and their counts come from Myglobals. Slot 0 of X12d/Y12d is not a segment: the draw methods
 * write the text grip centre there. CalculateDimensionObjectelev fills the elevation
 * X12d/Y12d/X22d/Y22d and TextX2d/TextY2d that DrawDimensionObjectelev reads, so it has to run
 * first after any change of elevation, zoom or geometry.
 */
using MIBEZO.Core.Model;
using MIBEZO.Classes.ViewHosting;
using System;
using System.Drawing;
using System.Collections.Generic; using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Draws each plan dimension object that is in a visible layer and whose first segment lies
        /// at the selected story's level. It reads screen coordinates already stored in
        /// X12d/Y12d/X22d/Y22d and TextX2d/TextY2d and computes none itself. As a side effect it
        /// rewrites X12d[0]/Y12d[0] with the centre of the value text, unless a move, rotate,
        /// mirror or scale mode is active.
        /// </summary>
        public void DrawDimensionObject2d()
        {
            // G draws straight into the plan base image and is disposed once the loop ends, so
            // every draw call in this method must stay above the Dispose at the end.
            var G = GraphicDrawStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            // Objects are numbered from 1 up to DimensionObjectNumber inclusive, so when the count
            // is 0 nothing is drawn.
            for (int i = 1; i <= Myglobals.DimensionObjectNumber; i++)
            {
                var fillBrush = GraphicDrawStyle.CreateFill(F.DimensionObject[i].Color, F.DimensionObject[i].InLayer);
                // This stroke is reassigned when the object is selected. Because it is created per
                // object, the selection style does not carry over to the next object.
                var lineStroke = GraphicDrawStyle.CreateStroke(F.DimensionObject[i].Color, F.DimensionObject[i].InLayer,1, 1, Myglobals.Zoom2d);
                if (LayerObject.Visible[F.DimensionObject[i].InLayer])
                {
                    // The story test compares only the first segment's Z1Real with the selected
                    // story's level. It uses an absolute difference against tollerance rather than
                    // equality, so a height that differs by less than tollerance still counts as
                    // on the story.
                    if (Math.Abs(F.DimensionObject[i].Z1Real[1] - levelValue[Myglobals.SelectedStory]) <= tollerance)
                    {
                        double angle = F.DimensionObject[i].Position;
                        double ts = F.DimensionObject[i].TextSize;
                        // The font size is in pixels and scales with the zoom. For example,
                        // TextSize 0.25 at Zoom2d 40 gives a 10-pixel font.
                        float fs = (float)(ts * Myglobals.Zoom2d);
                        Font fn = new Font("Tahoma", fs, FontStyle.Regular, GraphicsUnit.Pixel);
                        // The label is Val rounded to RoundingL decimals. For example, 3.14159
                        // with RoundingL 2 becomes 3.14, formatted with the current culture.
                        string s = Math.Round(F.DimensionObject[i].Val, Myglobals.RoundingL).ToString();
                        // Segments run from 1 to LineNumber; slot 0 belongs to the text grip
                        // written further down.
                        for (var j = 1; j <= F.DimensionObject[i].LineNumber; j++)
                        {
                            float x12 = F.DimensionObject[i].X12d[j];
                            float y12 = F.DimensionObject[i].Y12d[j];
                            float x22 = F.DimensionObject[i].X22d[j];
                            float y22 = F.DimensionObject[i].Y22d[j];
                            // Selected values 1 and 2 both count as selected. Value 2 also lets
                            // AnyPoint mark one grip as the active one.
                            if (F.DimensionObject[i].Selected == 1 || F.DimensionObject[i].Selected == 2)
                            {
                                // The selection stroke is at least 1.5 wide. It replaces
                                // lineStroke for this object, so every later segment of the same
                                // object is drawn with it too.
                                lineStroke = GraphicDrawStyle.SelectionStroke(Math.Max(lineStroke.Width, 1.5f));
                                G.DrawLine(lineStroke, x12, y12, x22, y22);
                                // Grips are shown only while TahreekMaskat2d and all four
                                // transform flags are zero. The highlighted line above is drawn
                                // regardless of these flags.
                                if (Myglobals.TahreekMaskat2d == 0 & Myglobals.MoveElements == 0 & Myglobals.RotateElements == 0 & Myglobals.MirrorElements == 0 & Myglobals.ScaleElements == 0)
                                { 
                                // Only segments 3 and 4 carry grips, one square at each end, which
                                // makes four line grips. AnyPoint picks the active one: 1 is the
                                // start of segment 3, 2 its end, 3 the start of segment 4, and 4
                                // its end.
                                if (j == 3 | j == 4)
                                {
                                    var grip = Classes.PlanView.PlanVisualStyle.Grip;
                                    var gripActive = Classes.PlanView.PlanVisualStyle.GripActive;
                                    Pen pen = new Pen(Color.Black, 1);
                                    // The side ends up as 6 whatever the zoom, and each square is
                                    // centred on its endpoint. An endpoint at (100, 50) gives a
                                    // square from (97, 47) of size 6 by 6.
                                    float w = (float)(4 * Myglobals.Zoom2d);
                                        w = 6;
                                    Brush brush;
                                    // With Selected 1, all four line grips use the plain grip
                                    // colour and none is active.
                                    if (F.DimensionObject[i].Selected == 1) {
                                        brush = new SolidBrush(grip);
                                        G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                        G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                        G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                        G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                    }
                                    // With Selected 2, exactly one AnyPoint branch below can
                                    // match. It paints the chosen endpoint in gripActive and the
                                    // rest in grip.
                                    if (F.DimensionObject[i].Selected == 2) {
                                        // AnyPoint 1 marks the start of segment 3 as active.
                                        if (F.DimensionObject[i].AnyPoint == 1) {
                                            if (j == 3) {
                                                brush = new SolidBrush(gripActive); G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                                brush = new SolidBrush(grip); G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                            if (j == 4) {
                                                brush = new SolidBrush(grip); G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                        }
                                        // AnyPoint 2 marks the end of segment 3 as active; both
                                        // ends of segment 4 stay plain.
                                        if (F.DimensionObject[i].AnyPoint == 2) {
                                            if (j == 3) {
                                                brush = new SolidBrush(grip); G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w); brush = new SolidBrush(gripActive);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                            if (j == 4) {
                                                brush = new SolidBrush(grip); G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w); G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                        }
                                        // AnyPoint 3 marks the start of segment 4 as active;
                                        // segment 3 stays plain.
                                        if (F.DimensionObject[i].AnyPoint == 3) {
                                            if (j == 3) {
                                                brush = new SolidBrush(grip); G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w); G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                            if (j == 4) {
                                                brush = new SolidBrush(gripActive); G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w); brush = new SolidBrush(grip);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                        }
                                        // AnyPoint 4 marks the end of segment 4 as active.
                                        if (F.DimensionObject[i].AnyPoint == 4) {
                                            if (j == 3) {
                                                brush = new SolidBrush(grip); G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w); G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                            if (j == 4) {
                                                brush = new SolidBrush(grip); G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w); brush = new SolidBrush(gripActive);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                        }
                                        // AnyPoint 5 refers to the text grip, so every line grip
                                        // stays plain; the text grip turns red further down.
                                        if (F.DimensionObject[i].AnyPoint == 5) { brush = new SolidBrush(grip);
                                            G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w); G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                            G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w); G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                        }
                                    }
                                }
                                }
                            }
                            else
                            {
                                    // An unselected segment is drawn with the object's own stroke
                                    // and gets no grips.
                                    G.DrawLine(lineStroke, x12, y12, x22, y22); }
                        }
                        float xt1 = F.DimensionObject[i].TextX2d;
                        float yt1 = F.DimensionObject[i].TextY2d;
                        // DrawString treats (xt1, yt1) as the top-left corner of the text, not its
                        // centre.
                        G.DrawString(s, fn, fillBrush, xt1, yt1);
                        // The text grip centre is recomputed only while no move, rotate, mirror or
                        // scale mode is active. During those modes, slot 0 keeps its last value.
                        // TahreekMaskat2d is not part of this check.
                        if (Myglobals.MoveElements == 0 & Myglobals.RotateElements == 0 & Myglobals.MirrorElements == 0 & Myglobals.ScaleElements == 0)
                        {
                            // Half the measured text size is converted with Convert.ToInt32, which
                            // rounds half to even. A width of 41 gives 20.5, which becomes 20; a
                            // width of 43 gives 21.5, which becomes 22.
                            int dx = Convert.ToInt32(G.MeasureString(s, fn).Width / 2);
                            int dy = Convert.ToInt32(G.MeasureString(s, fn).Height / 2);
                            // The sum is truncated to an integer. For example, xt1 = 100.7 with dx
                            // = 20 gives xt2 = 120.
                            int xt2 = (int)(xt1 + dx);
                            int yt2 = (int)(yt1 + dy);
                            // The text grip centre is stored in slot 0 of the segment arrays, so
                            // it sits next to the segment endpoints, which start at index 1.
                            F.DimensionObject[i].X12d[0] = xt2;
                            F.DimensionObject[i].Y12d[0] = yt2;
                            // The text grip square is drawn only for a selected object and only
                            // when TahreekMaskat2d is zero.
                            if (Myglobals.TahreekMaskat2d == 0 & (F.DimensionObject[i].Selected == 1 || F.DimensionObject[i].Selected == 2))
                            {
                                Color c = Color.FromName("Blue");
                                // The text grip is red only when Selected is 2 and AnyPoint is 5;
                                // otherwise it is blue.
                                if (F.DimensionObject[i].AnyPoint == 5 & F.DimensionObject[i].Selected == 2) c = Color.FromName("Red");
                                Brush b = new SolidBrush(c);
                                Pen pen = new Pen(Color.Black, 1);
                                // As with the line grips, the side ends up as 6, centred on (xt2,
                                // yt2).
                                float w = (float)(4 * Myglobals.Zoom2d);
                                    w = 6;
                                G.FillRectangle(b, xt2 - w / 2, yt2 - w / 2, w, w);
                                G.DrawRectangle(pen, xt2 - w / 2, yt2 - w / 2, w, w);
                            }
                        }
                    }
                }
            }
            G.Dispose();
        }
        /// <summary>
        /// For each elevation dimension object, projects both 3D endpoints of every segment, and
        /// the 3D text anchor, into elevation screen space. It writes the results into X12d/Y12d,
        /// X22d/Y22d and TextX2d/TextY2d, then stores the min/max box of the segment endpoints in
        /// MinX/MinY/MaxX/MaxY.
        /// </summary>
        public void CalculateDimensionObjectelev()
        {
            // The elevation viewport cache is sized to DimensionObjectNumberE before the
            // per-object pass.
            MIBEZO.Core.Model.ElevViewportCache.Dimensions.EnsureCapacity(Myglobals.DimensionObjectNumberE);
            double elevX = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
            double elevY = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
            for (int i = 1; i <= Myglobals.DimensionObjectNumberE; i++)
            {
                // These sentinels start the bounding box. If LineNumber is 0, no point replaces
                // them, and the object is left with MinX = 1000000 above MaxX = -1000000, an
                // inverted box.
                float XMin2d = 1000000;
                float YMin2d = 1000000;
                float XMax2d = -1000000;
                float YMax2d = -1000000;
                for (int j = 1; j <= F.DimensionObjectE[i].LineNumber; j++)
                {
                    double xr = F.DimensionObjectE[i].X1Real[j];
                    double yr = F.DimensionObjectE[i].Y1Real[j];
                    double zr = F.DimensionObjectE[i].Z1Real[j];
                    // getElevationPoint returns its result through AmsDraw.Xdouble/Ydouble rather
                    // than a return value. Each result is therefore copied out right after its
                    // call, before the next projection overwrites it.
                    AmsDraw.getElevationPoint(xr, yr, zr);
                    F.DimensionObjectE[i].X12d[j] = (float)AmsDraw.Xdouble;
                    F.DimensionObjectE[i].Y12d[j] = (float)AmsDraw.Ydouble;
                    // Both endpoints of every segment feed the box. For example, segments from
                    // (10, 5) to (40, 5) and from (10, 5) to (10, 30) give Min (10, 5) and Max
                    // (40, 30).
                    if (F.DimensionObjectE[i].X12d[j] > XMax2d) XMax2d = F.DimensionObjectE[i].X12d[j];
                    if (F.DimensionObjectE[i].X12d[j] < XMin2d) XMin2d = F.DimensionObjectE[i].X12d[j];
                    if (F.DimensionObjectE[i].Y12d[j] > YMax2d) YMax2d = F.DimensionObjectE[i].Y12d[j];
                    if (F.DimensionObjectE[i].Y12d[j] < YMin2d) YMin2d = F.DimensionObjectE[i].Y12d[j];
                    xr = F.DimensionObjectE[i].X2Real[j];
                    yr = F.DimensionObjectE[i].Y2Real[j];
                    zr = F.DimensionObjectE[i].Z2Real[j];
                    AmsDraw.getElevationPoint(xr, yr, zr);
                    F.DimensionObjectE[i].X22d[j] = (float)AmsDraw.Xdouble;
                    F.DimensionObjectE[i].Y22d[j] = (float)AmsDraw.Ydouble;
                    if (F.DimensionObjectE[i].X22d[j] > XMax2d) XMax2d = F.DimensionObjectE[i].X22d[j];
                    if (F.DimensionObjectE[i].X22d[j] < XMin2d) XMin2d = F.DimensionObjectE[i].X22d[j];
                    if (F.DimensionObjectE[i].Y22d[j] > YMax2d) YMax2d = F.DimensionObjectE[i].Y22d[j];
                    if (F.DimensionObjectE[i].Y22d[j] < YMin2d) YMin2d = F.DimensionObjectE[i].Y22d[j];
                }
                // The text anchor is projected separately and is not part of the bounding box, so
                // text that lies beyond the lines falls outside MinX..MaxX.
                double xtr = F.DimensionObjectE[i].TextXReal;
                double ytr = F.DimensionObjectE[i].TextYReal;
                double ztr = F.DimensionObjectE[i].TextZReal;
                AmsDraw.getElevationPoint(xtr, ytr, ztr);
                F.DimensionObjectE[i].TextX2d = (float)AmsDraw.Xdouble;
                F.DimensionObjectE[i].TextY2d = (float)AmsDraw.Ydouble;
                F.DimensionObjectE[i].MinX = XMin2d;
                F.DimensionObjectE[i].MinY = YMin2d;
                F.DimensionObjectE[i].MaxX = XMax2d;
                F.DimensionObjectE[i].MaxY = YMax2d;
            }
        }
        /// <summary>
        /// Draws elevation dimension objects in the same way as the plan method, using the
        /// coordinates prepared by CalculateDimensionObjectelev. It differs in four ways: it
        /// filters by AtElevation, scales with Zoomelev, ignores TahreekMaskat2d, and keeps the
        /// text grip centre as a float instead of rounding it.
        /// </summary>
        public void DrawDimensionObjectelev()
        {
            // G draws into the elevation base image and is disposed after the loop.
            var G = GraphicDrawStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(F).Image);
            for (int i = 1; i <= Myglobals.DimensionObjectNumberE; i++)
            {
                var fillBrush = GraphicDrawStyle.CreateFill(F.DimensionObjectE[i].Color, F.DimensionObjectE[i].InLayer);
                var lineStroke = GraphicDrawStyle.CreateStroke(F.DimensionObjectE[i].Color, F.DimensionObjectE[i].InLayer,1, 1, Myglobals.Zoomelev);
                if (LayerObject.Visible[F.DimensionObjectE[i].InLayer])
                {
                    // The elevation filter is an exact match of AtElevation against SelectedelevN,
                    // with no tolerance.
                    if (F.DimensionObjectE[i].AtElevation == Myglobals.SelectedelevN)
                    {
                        double angle = F.DimensionObjectE[i].Position;
                        double ts = F.DimensionObjectE[i].TextSize;
                        // The pixel font size scales with Zoomelev. For example, TextSize 0.5 at
                        // Zoomelev 20 gives 10 pixels.
                        float fs = (float)(ts * Myglobals.Zoomelev);
                        Font fn = new Font("Tahoma", fs, FontStyle.Regular, GraphicsUnit.Pixel);
                        string s = Math.Round(F.DimensionObjectE[i].Val, Myglobals.RoundingL).ToString();
                        for (var j = 1; j <= F.DimensionObjectE[i].LineNumber; j++)
                        {
                            float x12 = F.DimensionObjectE[i].X12d[j];
                            float y12 = F.DimensionObjectE[i].Y12d[j];
                            float x22 = F.DimensionObjectE[i].X22d[j];
                            float y22 = F.DimensionObjectE[i].Y22d[j];
                            if (F.DimensionObjectE[i].Selected == 1 || F.DimensionObjectE[i].Selected == 2)
                            {
                                lineStroke = GraphicDrawStyle.SelectionStroke(Math.Max(lineStroke.Width, 1.5f));
                                G.DrawLine(lineStroke, x12, y12, x22, y22);
                                // Only the four transform flags gate the grips here.
                                if (Myglobals.MoveElements == 0 & Myglobals.RotateElements == 0 & Myglobals.MirrorElements == 0 & Myglobals.ScaleElements == 0)
                                {
                                // The grip layout matches the plan view: both ends of segments 3
                                // and 4, with AnyPoint 1 to 4 picking the active end in the same
                                // order. The colours come from the plan style.
                                if (j == 3 | j == 4)
                                {
                                    var grip = Classes.PlanView.PlanVisualStyle.Grip;
                                    var gripActive = Classes.PlanView.PlanVisualStyle.GripActive;
                                    Pen pen = new Pen(Color.Black, 1);
                                    float w = (float)(4 * Myglobals.Zoomelev);
                                        w = 6;
                                    Brush brush;
                                    if (F.DimensionObjectE[i].Selected == 1) {
                                        brush = new SolidBrush(grip);
                                        G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                        G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                        G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                        G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                    }
                                    if (F.DimensionObjectE[i].Selected == 2) {
                                        if (F.DimensionObjectE[i].AnyPoint == 1) {
                                            if (j == 3) {
                                                brush = new SolidBrush(gripActive);
                                                G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                                brush = new SolidBrush(grip);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                            if (j == 4) {
                                                brush = new SolidBrush(grip);
                                                G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                        }
                                        if (F.DimensionObjectE[i].AnyPoint == 2) {
                                            if (j == 3) {
                                                brush = new SolidBrush(grip);
                                                G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                                brush = new SolidBrush(gripActive);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                            if (j == 4) {
                                                brush = new SolidBrush(grip);
                                                G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                        }
                                        if (F.DimensionObjectE[i].AnyPoint == 3) {
                                            if (j == 3) {
                                                brush = new SolidBrush(grip);
                                                G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                            if (j == 4) {
                                                brush = new SolidBrush(gripActive);
                                                G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                                brush = new SolidBrush(grip);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                        }
                                        if (F.DimensionObjectE[i].AnyPoint == 4) {
                                            if (j == 3) {
                                                brush = new SolidBrush(grip);
                                                G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                            if (j == 4) {
                                                brush = new SolidBrush(grip);
                                                G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                                G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                                brush = new SolidBrush(gripActive);
                                                G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                                G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                            }
                                        }
                                        // AnyPoint 5 leaves every line grip plain, because the
                                        // text grip is the active one.
                                        if (F.DimensionObjectE[i].AnyPoint == 5) {
                                            brush = new SolidBrush(grip);
                                            G.FillRectangle(brush, x12 - w / 2, y12 - w / 2, w, w);
                                            G.DrawRectangle(pen, x12 - w / 2, y12 - w / 2, w, w);
                                            G.FillRectangle(brush, x22 - w / 2, y22 - w / 2, w, w);
                                            G.DrawRectangle(pen, x22 - w / 2, y22 - w / 2, w, w);
                                        }
                                    }
                                }
                                }
                            }
                            else
                            {
                                    // An unselected segment is drawn with the object's own stroke
                                    // and gets no grips.
                                    G.DrawLine(lineStroke, x12, y12, x22, y22); }
                        }
                        float xt1 = F.DimensionObjectE[i].TextX2d;
                        float yt1 = F.DimensionObjectE[i].TextY2d;
                        G.DrawString(s, fn, fillBrush, xt1, yt1);
                        if (Myglobals.MoveElements == 0 & Myglobals.RotateElements == 0 & Myglobals.MirrorElements == 0 & Myglobals.ScaleElements == 0)
                        {
                            // The half size is kept as a float, not rounded. A measured width of
                            // 41 gives dx = 20.5, so the stored centre can fall between pixels.
                            float dx = (float)(G.MeasureString(s, fn).Width / 2);
                            float dy = (float)(G.MeasureString(s, fn).Height / 2);
                            float xt2 = xt1 + dx;
                            float yt2 = yt1 + dy;
                            // Slot 0 receives the text grip centre, as in the plan method.
                            F.DimensionObjectE[i].X12d[0] = xt2;
                            F.DimensionObjectE[i].Y12d[0] = yt2;
                            // No TahreekMaskat2d check applies to the text grip here; selection
                            // alone decides whether it is drawn.
                            if (F.DimensionObjectE[i].Selected == 1 || F.DimensionObjectE[i].Selected == 2)
                            {
                                Color c = Color.FromName("Blue");
                                // The text grip is red only when Selected is 2 and AnyPoint is 5;
                                // otherwise it is blue.
                                if (F.DimensionObjectE[i].AnyPoint == 5 & F.DimensionObjectE[i].Selected == 2) c = Color.FromName("Red");
                                Brush b = new SolidBrush(c);
                                Pen pen = new Pen(Color.Black, 1);
                                float w = (float)(4 * Myglobals.Zoomelev);
                                    w = 6;
                                G.FillRectangle(b, xt2 - w / 2, yt2 - w / 2, w, w);
                                G.DrawRectangle(pen, xt2 - w / 2, yt2 - w / 2, w, w);
                            }
                        }
                    }
                }
            }
            G.Dispose();

        }

        /// <summary>
        /// For each region from 1 to RegionObjectNumber, converts every real-world point to plan
        /// screen coordinates with GraphicCurveMath.PlanToScreenX/Y. It stores the results in
        /// X2d/Y2d and records the min/max box of those screen points.
        /// </summary>
        public void CalculateSurfacesArchPoint2d()
        {
            // The plan viewport cache for regions is sized to RegionObjectNumber before the points
            // are converted.
            MIBEZO.Core.Model.PlanViewportCache.Regions.EnsureCapacity(Myglobals.RegionObjectNumber);
            for (int R = 1; R <= Myglobals.RegionObjectNumber; R++)
            {
                // A region with PointNumbers 0 keeps these sentinels and ends up with an inverted
                // box, with its minimum above its maximum.
                float minX2d = 1000000, minY2d = 1000000, maxX2d = -1000000, maxY2d = -1000000;
                for (int j = 1; j <= F.RegionObject[R].PointNumbers; j++)
                {
                    // X and Y are converted separately, each from its own real coordinate.
                    F.RegionObject[R].X2d[j] = GraphicCurveMath.PlanToScreenX(F.RegionObject[R].XReal[j]);
                    F.RegionObject[R].Y2d[j] = GraphicCurveMath.PlanToScreenY(F.RegionObject[R].YReal[j]);
                    if (F.RegionObject[R].X2d[j] > maxX2d) maxX2d = F.RegionObject[R].X2d[j];
                    if (F.RegionObject[R].X2d[j] < minX2d) minX2d = F.RegionObject[R].X2d[j];
                    if (F.RegionObject[R].Y2d[j] > maxY2d) maxY2d = F.RegionObject[R].Y2d[j];
                    if (F.RegionObject[R].Y2d[j] < minY2d) minY2d = F.RegionObject[R].Y2d[j];
                }
                // The box covers points 1 to PointNumbers only.
                F.RegionObject[R].MinX = minX2d;
                F.RegionObject[R].MinY = minY2d;
                F.RegionObject[R].MaxX = maxX2d;
                F.RegionObject[R].MaxY = maxY2d;
            }
        }
    }
}
