/*
 * Computes screen positions for slab strips and the structural grid, and paints the strips with
 * their widths and rebars onto the plan image. CalculateGridPointReal is the main builder: it
 * merges story levels and user levels into one sorted, de-duplicated level list, finds plan grid
 * points at line intersections and free line ends, fills the per-line elevation point tables,
 * makes a copy of each plan point for every level, and sets the outer bounding area. The other
 * Calculate methods turn these real coordinates into plan, elevation or 3D screen coordinates from
 * the current origin, zoom and rotation. Calculatestrip2d fills the strip screen points that
 * DrawStrip2d reads. All tables are indexed from 1.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Classes.PlanView;

namespace MIBEZO
{
    partial class DROWcls
    {
        /// <summary>
        /// Projects every vertex of every strip into plan-view screen coordinates and stores them
        /// in PointX2d/PointY2d. DrawStrip2d places its labels and centre lines from these stored
        /// values, so they are out of date after a pan or zoom until this runs again.
        /// </summary>
        public void Calculatestrip2d()
        {
            // Copies the current view origin and zoom into AmsDraw first, so that each
            // Get2DCoordinate call below uses the current view.
            AmsDraw.startX2d = Myglobals.startX2d;
            AmsDraw.startY2d = Myglobals.startY2d;
            AmsDraw.Zoom2d = Myglobals.Zoom2d;
            for (int i = 1; i <= Strip.Number; i++)
            {
                // A strip with SegmentNumber segments has SegmentNumber + 1 vertices, stored from
                // index 1. For example, 2 segments give vertices 1, 2 and 3.
                for (int j = 1; j <= Strip.SegmentNumber[i] + 1; j++)
                {
                    // The projected result comes back through AmsDraw.Xint/Yint, so it must be
                    // read right after each call, before the next vertex is projected.
                    AmsDraw.Get2DCoordinate(Strip.PointX[i, j], Strip.PointY[i, j], Strip.PointZ[i, j]);
                    Strip.PointX2d[i, j] = AmsDraw.Xint;
                    Strip.PointY2d[i, j] = AmsDraw.Yint;
                }
            }
        }
        /// <summary>
        /// Paints the strips of the selected story onto the plan base image. For each strip it can
        /// draw vertex numbers and "ST i" labels, the centre line, a hatched width band for each
        /// segment, and the top and bottom rebars with optional length labels. Which parts appear
        /// is set by the Myglobals and Strip flags.
        /// </summary>
        public void DrawStrip2d()
        {
            // Nothing is drawn while TahreekMaskat2d is nonzero or DrawDiagram is 3.
            if (Myglobals.TahreekMaskat2d != 0 || Myglobals.DrawDiagram == 3)
            {
                return;
            }
            // Drawing goes into the plan image, not straight to the screen. This Graphics object
            // is disposed at the end of the method.
            Graphics MygGraphics = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            Pen MyPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1);
            Pen MyPen1 = new System.Drawing.Pen(System.Drawing.Color.Red, 2);
            Pen MyPen2 = new System.Drawing.Pen(System.Drawing.Color.Chocolate, 2);
            System.Drawing.Font StyleNameFont = new System.Drawing.Font("Tahoma", Myglobals.TheFontSize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            SolidBrush brush = new SolidBrush(System.Drawing.Color.Black);
            SolidBrush stripNameBrush = new SolidBrush(System.Drawing.Color.Black);

            // Dashes are 5 pixels on and 3 off. This pen outlines the width bands.
            Single[] dashPattern = { 5, 3, 5, 3 };
            Pen dotted = new Pen(System.Drawing.Color.Black, 1);
            dotted.DashPattern = dashPattern;


            MygGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // Each of the three hatch brushes uses a diagonal pattern with a foreground at alpha
            // 150 over a white background at alpha 20. Lines already drawn underneath stay
            // visible. Strip Type 1, 2 and 3 pick Orange, MidnightBlue and Maroon.
            int alpha = 150;
            string color1 = "White";
            string v = "LightDownwardDiagonal";
            System.Drawing.Drawing2D.HatchStyle style = (System.Drawing.Drawing2D.HatchStyle)Enum.Parse(typeof(System.Drawing.Drawing2D.HatchStyle), v, true);
            string color21 = "Orange";
            System.Drawing.Drawing2D.HatchBrush patternBrush = new HatchBrush(style, Color.FromArgb(alpha, Color.FromName(color21)), Color.FromArgb(20, Color.FromName(color1)));
            string color22 = "MidnightBlue";
            System.Drawing.Drawing2D.HatchBrush patternBrush1 = new HatchBrush(style, Color.FromArgb(alpha, Color.FromName(color22)), Color.FromArgb(20, Color.FromName(color1)));
            string color23 = "Maroon";
            System.Drawing.Drawing2D.HatchBrush patternBrush2 = new HatchBrush(style, Color.FromArgb(alpha, Color.FromName(color23)), Color.FromArgb(20, Color.FromName(color1)));

            Single X1 = 0;
            Single Y1 = 0;
            Single X2 = 0;
            Single Y2 = 0;
            Single X3 = 0;
            Single Y3 = 0;
            Single X5 = 0;
            Single Y5 = 0;


            // Only strips whose first vertex Z equals this level exactly are drawn. The doubles
            // are compared with ==, so the strip's Z must match the stored level value bit for
            // bit.
            double TheLevelZ; TheLevelZ = levelValue[Myglobals.SelectedStory];


            // WRITE STRIP NAME
            for (int i = 1; i <= Strip.Number; i++)
            {
                // A strip is drawn only when its Visible flag is 0.
                if (Strip.Visible[i] == 0)
                {
                    if (Strip.PointZ[i, 1] == TheLevelZ)
                    {
                        // Segno is the vertex count. The segment loops below stop one short of it
                        // because each segment joins vertex jj to jj + 1.
                        int Segno; Segno = Strip.SegmentNumber[i] + 1;
                        int xx = 0; int yy = 0;
                        if (Myglobals.StripsName == 1)
                        {
                            // Writes "(1)", "(2)", … at each vertex's screen position.
                            for (int jj = 1; jj <= Segno; jj++)
                                MygGraphics.DrawString("(" + jj.ToString() + ")", StyleNameFont, brush, Strip.PointX2d[i, jj], Strip.PointY2d[i, jj]);
                        }
                        for (int jj = 1; jj < Segno; jj++)
                        {
                            if (Myglobals.StripsName == 1)
                            {
                                // The label goes at the integer midpoint of the segment. For
                                // example, x values 101 and 150 give 125, because integer division
                                // drops the fraction.
                                xx = (Strip.PointX2d[i, jj] + Strip.PointX2d[i, jj + 1]) / 2; yy = (Strip.PointY2d[i, jj] + Strip.PointY2d[i, jj + 1]) / 2;
                                MygGraphics.DrawString("ST " + i.ToString(), StyleNameFont, stripNameBrush, xx, yy);
                            }
                            // A selected strip's centre line is red and every other strip's is
                            // chocolate. Both are 2 pixels wide.
                            if (Strip.Selected[i] == 1)
                            {
                                MygGraphics.DrawLine(MyPen1, Strip.PointX2d[i, jj], Strip.PointY2d[i, jj], Strip.PointX2d[i, jj + 1], Strip.PointY2d[i, jj + 1]);


                            }
                            else
                            {
                                MygGraphics.DrawLine(MyPen2, Strip.PointX2d[i, jj], Strip.PointY2d[i, jj], Strip.PointX2d[i, jj + 1], Strip.PointY2d[i, jj + 1]);

                            }
                        }

                        if (Myglobals.StripsWidth == 1)
                        {
                            for (int jj = 1; jj < Segno; jj++)
                            {
                                AmsDraw.Get2DCoordinate(
                                    StructuralModelAnalysisBridge.GetShellCenterX(i), StructuralModelAnalysisBridge.GetShellCenterY(i), StructuralModelAnalysisBridge.GetShellCenterZ(i));
                                double WL, WR, RFL, RFR, StartX, StartY, EndX, EndY, TempAngle;
                                double MyXX; double MyYY; double MyZZ;
                                double LeftX; double LeftY;
                                // Widths can differ at the two ends: stWL/stWR give the left and
                                // right widths at the segment start, and enWL/enWR give them at
                                // the segment end. The band is therefore drawn as a general
                                // quadrilateral, which allows a tapered strip.
                                WL = Strip.stWL[i, jj];
                                WR = Strip.stWR[i, jj];
                                RFL = Strip.enWL[i, jj];
                                RFR = Strip.enWR[i, jj];

                                StartX = Strip.PointX[i, jj];
                                StartY = Strip.PointY[i, jj];
                                MyZZ = TheLevelZ;

                                EndX = Strip.PointX[i, jj + 1];
                                EndY = Strip.PointY[i, jj + 1];
                                double CurrentZ; CurrentZ = TheLevelZ;
                                // TempAngle becomes π/2 minus the segment direction. Then (cos,
                                // −sin) of it is the right-hand unit normal of the segment, and
                                // (−cos, +sin) is the left-hand one. For a segment along +X, atan2
                                // gives 0 and TempAngle is π/2. The right point is then (StartX,
                                // StartY − WR) and the left point is (StartX, StartY + WL).
                                TempAngle = Math.Atan2(EndY - StartY, (EndX - StartX));
                                TempAngle = Math.PI / 2 - TempAngle;

                                MyXX = StartX + WR * Math.Cos(TempAngle);
                                MyYY = StartY - WR * Math.Sin(TempAngle);
                                LeftX = StartX - WL * Math.Cos(TempAngle);
                                LeftY = StartY + WL * Math.Sin(TempAngle);

                                // Real-to-screen mapping with the Y axis flipped. For example,
                                // startX2d 100, Zoom2d 20 and x 2.5 give 150. With startY2d 400, y
                                // 2.5 gives 350.
                                X1 = (Single)(Myglobals.startX2d + MyXX * Myglobals.Zoom2d);
                                Y1 = (Single)(Myglobals.startY2d - MyYY * Myglobals.Zoom2d);
                                X5 = (Single)(Myglobals.startX2d + LeftX * Myglobals.Zoom2d);
                                Y5 = (Single)(Myglobals.startY2d - LeftY * Myglobals.Zoom2d);

                                MyXX = EndX + RFR * Math.Cos(TempAngle);
                                MyYY = EndY - RFR * Math.Sin(TempAngle);
                                LeftX = EndX - RFL * Math.Cos(TempAngle);
                                LeftY = EndY + RFL * Math.Sin(TempAngle);

                                X2 = (Single)(Myglobals.startX2d + MyXX * Myglobals.Zoom2d);
                                Y2 = (Single)(Myglobals.startY2d - MyYY * Myglobals.Zoom2d);
                                X3 = (Single)(Myglobals.startX2d + LeftX * Myglobals.Zoom2d);
                                Y3 = (Single)(Myglobals.startY2d - LeftY * Myglobals.Zoom2d);

                                // Outline order: start-right (X1,Y1) → end-right (X2,Y2) →
                                // end-left (X3,Y3) → start-left (X5,Y5) → back to start, which
                                // makes a non-crossing quadrilateral.
                                MygGraphics.DrawLine(dotted, X1, Y1, X2, Y2);
                                MygGraphics.DrawLine(dotted, X2, Y2, X3, Y3);
                                MygGraphics.DrawLine(dotted, X3, Y3, X5, Y5);
                                MygGraphics.DrawLine(dotted, X5, Y5, X1, Y1);

                                // The first point is repeated to close the polygon for
                                // FillPolygon.
                                PointF[] points2 = {
                        new PointF(X1, Y1),
                        new PointF(X2, Y2),
                        new PointF(X3, Y3),
                        new PointF(X5, Y5),
                        new PointF(X1, Y1)
                    };
                                // Strips with a Type other than 1, 2 or 3 keep only the dotted
                                // outline, with no fill.
                                if (Strip.Type[i] == 1) MygGraphics.FillPolygon(patternBrush, points2);
                                if (Strip.Type[i] == 2) MygGraphics.FillPolygon(patternBrush1, points2);
                                if (Strip.Type[i] == 3) MygGraphics.FillPolygon(patternBrush2, points2);



                            }
                        }


                        //draw rebars by drawing marks

                        if (Strip.ShowTopRebar == 1 || Strip.ShowBottomRebar == 1)
                        {
                            // Strips with no reinforcement bars skip the rebar drawing.
                            if (F.StripElement[i].ReinforcementBarNumber != 0)
                            {

                                // After this loop, MyMaxY holds the smallest and MyMaxYY the
                                // largest first-point Y of all bars. The 1e6 and −1e6 starting
                                // values only seed the comparisons.
                                Double MyMinY = 0; Double MyMaxY = 1e6; Double MyMaxYY = -1e6;
                                for (int j = 1; j <= F.StripElement[i].ReinforcementBarNumber; j++)
                                {
                                    MyMinY = F.StripElement[i].ReinforcementPointYR[j, 1];
                                    if (MyMaxY > MyMinY) MyMaxY = MyMinY;
                                    if (MyMaxYY < MyMinY) MyMaxYY = MyMinY;

                                }
                                double EEE;
                                // MyMaxY becomes the midpoint of that range. For example, Y values
                                // 0.05 and 0.45 give 0.25. Each bar is then offset from the centre
                                // line by its distance from this midpoint.
                                EEE = (MyMaxYY - MyMaxY) / 2;
                                MyMaxY = MyMaxY + EEE;

                                Double X01; Double Y01; Double X02; Double Y02; double ANG;
                                X01 = Strip.PointX[i, 1];
                                Y01 = Strip.PointY[i, 1];
                                X02 = Strip.PointX[i, 2];
                                Y02 = Strip.PointY[i, 2];
                                // The direction comes only from the first segment, vertices 1 and
                                // 2. Bars on a strip with several segments are laid out along that
                                // first segment's line.
                                ANG = Math.Atan2(Y02 - Y01, (X02 - X01));

                                // GDI+ rotates clockwise in degrees because screen Y points down,
                                // so the radian angle is negated and converted. For example, a
                                // segment rising at 30° gives −30.
                                float angle; angle = (float)(-ANG * 180 / Math.PI);
                                Double cx, ss;
                                cx = Math.Cos(ANG); ss = Math.Sin(ANG);

                                MygGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;


                                Single StartX2, StartY2;
                                double StartYY;
                                // Bars are positioned relative to the screen position of the
                                // strip's first vertex.
                                StartX2 = Strip.PointX2d[i, 1]; StartY2 = Strip.PointY2d[i, 1];
                                StartYY = F.StripElement[i].ReinforcementPointYR[1, 1];
                                Double GG;
                                GG = 0;
                                for (int j = 1; j <= F.StripElement[i].ReinforcementBarNumber; j++)
                                {
                                    // Kind 1 bars are shown only with ShowTopRebar, and kind 2
                                    // bars only with ShowBottomRebar.
                                    if (Strip.ShowTopRebar == 0 && F.StripElement[i].ReinforcementKind[j] == 1) continue;
                                    if (Strip.ShowBottomRebar == 0 && F.StripElement[i].ReinforcementKind[j] == 2) continue;
                                    int NN1;
                                    NN1 = F.StripElement[i].ReinforcementPointNumbers[j];

                                    // The arrays are sized NN1 + 1 so that index 1 to NN1 can be
                                    // used, matching the 1-based point numbering.
                                    float[] RebarX = new float[NN1 + 1];
                                    float[] RebarY = new float[NN1 + 1];


                                    // Only points 1 and 2 are placed here. Each is moved along the
                                    // strip by its XR distance times the zoom, along the screen
                                    // direction (cx, −ss), with the minus sign for the flipped Y.
                                    RebarX[1] = StartX2 + (Single)(F.StripElement[i].ReinforcementPointXR[j, 1] * Myglobals.Zoom2d * cx);
                                    RebarX[2] = StartX2 + (Single)(F.StripElement[i].ReinforcementPointXR[j, 2] * Myglobals.Zoom2d * cx);
                                    RebarY[1] = StartY2 - (Single)(F.StripElement[i].ReinforcementPointXR[j, 1] * Myglobals.Zoom2d * ss);
                                    RebarY[2] = StartY2 - (Single)(F.StripElement[i].ReinforcementPointXR[j, 2] * Myglobals.Zoom2d * ss);
                                    GG = 0;

                                    // Each point is then moved perpendicular to the strip by (YR −
                                    // midpoint) × zoom along (ss, cx). For a strip along +X (ANG
                                    // 0), a bar whose YR is 0.1 above the midpoint is drawn 0.1 ×
                                    // Zoom2d pixels lower on screen.
                                    RebarX[1] = RebarX[1] + (Single)((F.StripElement[i].ReinforcementPointYR[j, 1] - MyMaxY) * Myglobals.Zoom2d * ss);
                                    RebarX[2] = RebarX[2] + (Single)((F.StripElement[i].ReinforcementPointYR[j, 2] - MyMaxY) * Myglobals.Zoom2d * ss);

                                    RebarY[1] = RebarY[1] + (Single)((F.StripElement[i].ReinforcementPointYR[j, 1] - MyMaxY) * Myglobals.Zoom2d * cx);
                                    RebarY[2] = RebarY[2] + (Single)((F.StripElement[i].ReinforcementPointYR[j, 2] - MyMaxY) * Myglobals.Zoom2d * cx);
                                    String MyStringT;
                                    MyStringT = "";
                                    {
                                        // The label joins the bar count and the diameter with "D".
                                        // For example, 4 and 12 give "4D12".
                                        MyStringT = F.StripElement[i].ReinforcementNumber[j].ToString() + "D" + F.StripElement[i].ReinforcementDiameter[j].ToString();
                                    }

                                    // Kind 1 bars are purple and kind 2 bars green. The brush
                                    // changes with the pen, so the label colour matches the bar.
                                    if (F.StripElement[i].ReinforcementKind[j] == 1)
                                    {
                                        MyPen = new System.Drawing.Pen(System.Drawing.Color.Purple, 1);
                                        brush = new SolidBrush(System.Drawing.Color.Purple);
                                    }
                                    if (F.StripElement[i].ReinforcementKind[j] == 2)
                                    {
                                        MyPen = new System.Drawing.Pen(System.Drawing.Color.Green, 1);
                                        brush = new SolidBrush(System.Drawing.Color.Green);
                                    }

                                    for (int jj = 1; jj < F.StripElement[i].ReinforcementPointNumbers[j]; jj++)
                                    {
                                        X1 = RebarX[jj]; X2 = RebarX[jj + 1]; Y1 = RebarY[jj]; Y2 = RebarY[jj + 1];
                                        MygGraphics.DrawLine(MyPen, X1, Y1, X2, Y2);
                                        if (Strip.ShowValues == 1)
                                        {
                                            Double TheLength;
                                            // The length shown is the distance between the first
                                            // two XR values, rounded to 3 decimals. For example,
                                            // 0.5 and 3.25 give "L= 2.75 m".
                                            TheLength = Math.Round(F.StripElement[i].ReinforcementPointXR[j, 2] - F.StripElement[i].ReinforcementPointXR[j, 1], 3);
                                            String MyString; MyString = "(" + j.ToString() + ")" + " " + MyStringT + " , L= " + TheLength.ToString() + " m";
                                            int StringWidth = Convert.ToInt32((MygGraphics.MeasureString(MyString, StyleNameFont).Width / 2));


                                            // Rotate first, then translate with Append. The text
                                            // is turned about its own origin and then moved to the
                                            // segment midpoint, so it lies along the bar and
                                            // starts at its centre.
                                            MygGraphics.RotateTransform(angle);
                                            MygGraphics.TranslateTransform((X1 + X2) / 2, (Y1 + Y2) / 2, MatrixOrder.Append);
                                            MygGraphics.DrawString(MyString, StyleNameFont, brush, 0, 0);
                                            // The transform is reset after each label so that the
                                            // next line is drawn in plain screen coordinates.
                                            MygGraphics.ResetTransform();
                                        }


                                    }

                                }

                            }
                        }



                    }
                }
            }


            // Only the Graphics object is disposed here.
            MygGraphics.Dispose();

        }

        /// <summary>
        /// Rebuilds the level list, the plan grid points, the elevation point tables for each
        /// visible grid line, the point copies for each level, and the outer area box, all from the
        /// real grid line coordinates. It then calls FindAriasGridLines and FindAriasELEV. If
        /// allocation fails, the method returns early. In that case the levels are already rebuilt
        /// and elevNumbers is still 0.
        /// </summary>
        public void CalculateGridPointReal()
        {
            // This is only an upper bound for sizing. Stories are read from index 0 up to
            // GetStoryNumbers inclusive, which is where the + 1 comes from.
            AllLevels = StructuralModelAnalysisBridge.GetStoryNumbers() + 1 + Myglobals.LevelNumbers;

            levelValue = new double[AllLevels + 1];
            levelName = new string[AllLevels + 1];
            double[] levelValue0 = new double[AllLevels + 1];
            string[] levelName0 = new string[AllLevels + 1];

            int levelIndex = 0;
            for (int i = 0; i <= StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
            {
                bool duplicate = false;
                for (int j = 1; j <= levelIndex; j++)
                {
                    // Duplicates are found by exact double equality. Two story levels that differ
                    // by any rounding amount both stay in the list.
                    if (levelValue0[j] == StructuralModelAnalysisBridge.GetStoryLevel(i))
                    {
                        duplicate = true;
                        break;
                    }

                }
                if (duplicate) continue;
                levelIndex++;
                levelValue0[levelIndex] = StructuralModelAnalysisBridge.GetStoryLevel(i);
                levelName0[levelIndex] = StructuralModelAnalysisBridge.GetStoryName(i);

            }


            // User levels are added only when their LevelVisible flag is 0. An empty LevelID gets
            // the name "Ref P" plus its index.
            for (int i = 1; i <= Myglobals.LevelNumbers; i++)
            {
                if (Myglobals.LevelVisible[i] == 0)
                {
                    bool duplicate = false;
                    for (int j = 1; j <= levelIndex; j++)
                    {
                        if (levelValue0[j] == Myglobals.LevelLevel[i])
                        {
                            duplicate = true;
                            break;
                        }

                    }
                    if (duplicate) continue;
                    levelIndex++;
                    levelValue0[levelIndex] = Myglobals.LevelLevel[i];
                    if (Myglobals.LevelID[i] != "")
                    {
                        levelName0[levelIndex] = Myglobals.LevelID[i];
                    }
                    else
                    {
                        levelName0[levelIndex] = "Ref P" + i.ToString();
                    }

                }
            }



            // AllLevels shrinks from the upper bound to the number of unique levels actually
            // collected.
            AllLevels = levelIndex;



            int[] index = new int[AllLevels];
            for (int i = 1; i <= AllLevels; i++) index[i - 1] = i;

            // Sorts the 1-based slot numbers by level value. OrderBy is stable, but ties cannot
            // occur because duplicates were already removed. For example, values 3.0, 0.0 and 6.0
            // in slots 1 to 3 give the order 2, 1, 3, so levelValue becomes 0.0, 3.0, 6.0.
            var sortedIndex = index.OrderBy(x => levelValue0[x]).ToList();

            for (int i = 0; i < AllLevels; i++)
            {
                levelValue[i + 1] = levelValue0[sortedIndex[i]];
                levelName[i + 1] = levelName0[sortedIndex[i]];
            }



            // elevNumbers is cleared before EnsureLegacyElevationSlots runs. It stays 0 if a later
            // capacity check makes the method return.
            Myglobals.elevNumbers = 0;
            StructuralModelCoordinator.EnsureLegacyElevationSlots();


            int PointNumber, Linenumber, Levelpoint;
            PointNumber = 0; Linenumber = 0; Levelpoint = 0;

            int GridLinesNumber; GridLinesNumber = GridLine.OnY + GridLine.OnX + GridLine.OnXY;
            // Estimates the points each line may need, with a floor of 512. For example, 10 lines
            // give 100 + 20 + 16 = 136, which is raised to 512. With 4 levels the total is 2048,
            // and the total is capped at 500000.
            int maxPointsPerLine = Math.Max(GridLinesNumber * GridLinesNumber + 2 * GridLinesNumber + 16, 512);
            long totalNeeded = (long)maxPointsPerLine * Math.Max(1, AllLevels);
            if (totalNeeded > 500000L) totalNeeded = 500000L;
            if (!LegacyGridPointAllocator.EnsureCapacity((int)totalNeeded, true))
            {
                return;
            }

            // Only the lines after the OnY + OnX ones are reordered here. Their ends are swapped
            // so that X1 ≤ X2, or, for a vertical line, so that Y1 ≤ Y2.
            for (int i = GridLine.OnY + GridLine.OnX + 1; i <= GridLinesNumber; i++)
            {
                StructuralGridLine gl = GridStoreAccess.EnsureGridLine(i);
                double x11 = gl.X1Real;
                double y11 = gl.Y1Real;
                double x21 = gl.X2Real;
                double y21 = gl.Y2Real;
                if (x21 < x11 && x21 != x11)
                {
                    gl.X1Real = x21; gl.Y1Real = y21; gl.X2Real = x11; gl.Y2Real = y11;
                }

                if (x21 == x11)
                {
                    if (y21 < y11)
                    {
                        gl.X1Real = x21; gl.Y1Real = y21; gl.X2Real = x11; gl.Y2Real = y11;
                    }
                }

            }





            // For each visible line, every other visible line is tested for a trimmed
            // intersection. Each hit adds one block of elevation points, and adds a plan grid
            // point if none exists at that spot yet.
            for (int i = 1; i <= GridLinesNumber; i++)
            {
                StructuralGridLine gli = GridStoreAccess.EnsureGridLine(i);
                if (gli.Visible == 0)
                {
                    Linenumber = Linenumber + 1;


                    // elevGridLine maps this elevation line number back to its grid line index.
                    Myglobals.elevGridLine[Linenumber] = i;
                    double X111, Y111, X211, Y211;
                    X111 = gli.X1Real;
                    Y111 = gli.Y1Real;
                    X211 = gli.X2Real;
                    Y211 = gli.Y2Real;
                    Levelpoint = 0;
                    int ii = 0; int jj, ii0 = 0;
                    for (ii0 = 0, jj = 1; jj <= GridLinesNumber; jj++)
                    {
                        StructuralGridLine glj = GridStoreAccess.EnsureGridLine(jj);
                        if (glj.Visible == 0 && i != jj)
                        {
                            double X112, Y112, X212, Y212;

                            X112 = glj.X1Real;
                            Y112 = glj.Y1Real;
                            X212 = glj.X2Real;
                            Y212 = glj.Y2Real;

                            // The result comes back through AmsDraw. An INTERSECTION value of 0
                            // means the pair is skipped.
                            AmsDraw.TwoLinesIntersection2DTrim(0, X111, Y111, X211, Y211, X112, Y112, X212, Y212);
                            INTERSECTION = AmsDraw.INTERSECTION;
                            TheX0 = AmsDraw.Xdouble;
                            TheY0 = AmsDraw.Ydouble;

                            if (INTERSECTION == 0) { continue; }
                            else
                            {
                                Levelpoint = Levelpoint + 1;
                                for (ii = 1; ii <= AllLevels; ii++)
                                {
                                    // Each hit takes AllLevels consecutive slots, one per level in
                                    // ascending order. For example, with 3 levels the second hit
                                    // uses slots 4, 5 and 6.
                                    ii0 = (Levelpoint - 1) * AllLevels + ii;
                                    Myglobals.elevPointX[Linenumber, ii0] = TheX0;
                                    Myglobals.elevPointY[Linenumber, ii0] = TheY0;
                                    Myglobals.elevPointZ[Linenumber, ii0] = levelValue[ii];
                                    Myglobals.elevPointName[Linenumber, ii0] = gli.Name + "  " + glj.Name + "  " + levelName[ii];
                                }


                                bool pointExists = false;
                                for (ii = 1; ii <= PointNumber; ii++)
                                {
                                    StructuralGridPoint gp = GridStoreAccess.EnsureGridPoint(ii);
                                    // Two points count as the same when both X and Y differ by
                                    // less than 0.005, so an intersection shared by several lines
                                    // is stored once.
                                    if (Math.Abs(gp.XReal - TheX0) < 0.005 && (Math.Abs(gp.YReal - TheY0) < 0.005))
                                    {
                                        pointExists = true;
                                        break;
                                    }
                                }

                                if (!pointExists)
                                {
                                    PointNumber = PointNumber + 1;
                                    if (!LegacyGridPointAllocator.EnsureCapacity(PointNumber, true))
                                    {
                                        return;
                                    }

                                    StructuralGridPoint ng = GridStoreAccess.EnsureGridPoint(PointNumber);
                                    ng.XReal = TheX0;
                                    ng.YReal = TheY0;
                                    ng.Name2d = gli.Name + "  " + glj.Name;
                                }
                            }

                        }

                    }

                    // The count of points on this line is its hits times the number of levels.
                    Myglobals.elevPointNumbers[Linenumber] = Levelpoint * AllLevels;
                }




            }


            // Linenumber restarts so that the next pass numbers the visible lines in the same
            // order as the first pass. Each number then refers to the same elevation line again.
            Myglobals.elevNumbers = Linenumber;
            Linenumber = 0;
            for (int i = 1; i <= GridLinesNumber; i++)
            {
                StructuralGridLine glk = GridStoreAccess.EnsureGridLine(i);
                if (glk.Visible != 0)
                {
                    continue;
                }
                // The counter goes up before the endpoint check, so a line whose start point
                // already exists keeps the numbering aligned with the first pass.
                Linenumber = Linenumber + 1;
                {


                    double X111, Y111;
                    X111 = glk.X1Real;
                    Y111 = glk.Y1Real;
                    // A line's start point is added only when no grid point lies within 0.005 of
                    // it, which covers line ends that are not intersections.
                    bool pointExists = false;
                    for (int j = 1; j <= PointNumber; j++)
                    {
                        StructuralGridPoint gpj = GridStoreAccess.EnsureGridPoint(j);
                        if (Math.Abs(gpj.XReal - X111) < 0.005 && (Math.Abs(gpj.YReal - Y111) < 0.005))
                        {
                            pointExists = true;
                            break;
                        }
                    }
                    if (pointExists)
                    {
                        continue;
                    }


                    int ll1, ll2;
                    ll1 = Myglobals.elevPointNumbers[Linenumber];
                    ll2 = AllLevels;
                    // Moves the existing entries up by one block, working from the top down so
                    // that no entry is overwritten before it is copied. For example, with 6
                    // entries and 3 levels, j runs from 9 down to 4 and slot 9 takes slot 6,
                    // through to slot 4 taking slot 1.
                    for (int j = ll1 + ll2; j > ll2; j = j - 1)
                    {

                        Myglobals.elevPointX[Linenumber, j] = Myglobals.elevPointX[Linenumber, j - ll2];
                        Myglobals.elevPointY[Linenumber, j] = Myglobals.elevPointY[Linenumber, j - ll2];
                        Myglobals.elevPointZ[Linenumber, j] = Myglobals.elevPointZ[Linenumber, j - ll2];
                        Myglobals.elevPointName[Linenumber, j] = Myglobals.elevPointName[Linenumber, j - ll2];


                    }



                    // The freed first block holds the start point at each level, in ascending
                    // level order.
                    for (int j = 1; j <= AllLevels; j++)
                    {
                        Myglobals.elevPointX[Linenumber, j] = X111;
                        Myglobals.elevPointY[Linenumber, j] = Y111;
                        Myglobals.elevPointZ[Linenumber, j] = levelValue[j];
                        // The line name appears twice because an endpoint has no crossing line to
                        // name.
                        Myglobals.elevPointName[Linenumber, j] = glk.Name + "  " + glk.Name + "  " + levelName[j];
                    }



                    Myglobals.elevPointNumbers[Linenumber] = Myglobals.elevPointNumbers[Linenumber] + AllLevels;

                    PointNumber = PointNumber + 1;
                    if (!LegacyGridPointAllocator.EnsureCapacity(PointNumber, true))
                    {
                        return;
                    }

                    StructuralGridPoint ng = GridStoreAccess.EnsureGridPoint(PointNumber);
                    ng.XReal = X111;
                    ng.YReal = Y111;
                    ng.Name2d = glk.Name + "  " + glk.Name;



                }


            }



            // The same procedure runs for the end point. It is also prepended, so when both ends
            // are added, the end-point block comes before the start-point block.
            Linenumber = 0;
            for (int i = 1; i <= GridLinesNumber; i++)
            {
                StructuralGridLine gl = GridStoreAccess.EnsureGridLine(i);
                if (gl.Visible != 0)
                {
                    continue;
                }
                Linenumber = Linenumber + 1;
                {


                    double X212, Y212;
                    X212 = gl.X2Real;
                    Y212 = gl.Y2Real;
                    bool pointExists = false;
                    for (int j = 1; j <= PointNumber; j++)
                    {
                        StructuralGridPoint gpj = GridStoreAccess.EnsureGridPoint(j);
                        if (Math.Abs(gpj.XReal - X212) < 0.005 && (Math.Abs(gpj.YReal - Y212) < 0.005))
                        {
                            pointExists = true;
                            break;
                        }
                    }
                    if (pointExists)
                    {
                        continue;
                    }


                    int ll1, ll2;
                    ll1 = Myglobals.elevPointNumbers[Linenumber];
                    ll2 = AllLevels;
                    for (int j = ll1 + ll2; j > ll2; j = j - 1)
                    {

                        Myglobals.elevPointX[Linenumber, j] = Myglobals.elevPointX[Linenumber, j - ll2];
                        Myglobals.elevPointY[Linenumber, j] = Myglobals.elevPointY[Linenumber, j - ll2];
                        Myglobals.elevPointZ[Linenumber, j] = Myglobals.elevPointZ[Linenumber, j - ll2];
                        Myglobals.elevPointName[Linenumber, j] = Myglobals.elevPointName[Linenumber, j - ll2];


                    }


                    for (int j = 1; j <= AllLevels; j++)
                    {
                        Myglobals.elevPointX[Linenumber, j] = X212;
                        Myglobals.elevPointY[Linenumber, j] = Y212;
                        Myglobals.elevPointZ[Linenumber, j] = levelValue[j];
                        Myglobals.elevPointName[Linenumber, j] = gl.Name + "  " + gl.Name + "  " + levelName[j];
                    }
                    Myglobals.elevPointNumbers[Linenumber] = Myglobals.elevPointNumbers[Linenumber] + AllLevels;

                    PointNumber = PointNumber + 1;
                    if (!LegacyGridPointAllocator.EnsureCapacity(PointNumber, true))
                    {
                        return;
                    }

                    StructuralGridPoint ng = GridStoreAccess.EnsureGridPoint(PointNumber);
                    ng.XReal = X212;
                    ng.YReal = Y212;
                    ng.Name2d = gl.Name + "  " + gl.Name;



                }


            }


            // Number2d counts the plan points. Every level copy below is built from points 1 to
            // Number2d.
            GridPoint.Number2d = PointNumber;
            if (!LegacyGridPointAllocator.EnsureCapacity(Math.Max(1, GridPoint.Number2d * Math.Max(1, AllLevels)), true))
            {
                return;
            }


            PointNumber = 0;
            // Level kk's copy of plan point ii goes to index (kk − 1) × Number2d + ii. For
            // example, with 3 plan points and 2 levels, level 1 writes onto records 1 to 3, the
            // plan points themselves, and level 2 uses 4 to 6. Number3d is then 6.
            for (int kk = 1; kk <= AllLevels; kk++)
            {
                for (int ii = 1; ii <= GridPoint.Number2d; ii++)
                {
                    StructuralGridPoint planGridPoint = GridStoreAccess.EnsureGridPoint(ii);
                    PointNumber = PointNumber + 1;
                    var levelGridPoint = GridStoreAccess.EnsureGridPoint(PointNumber);
                    levelGridPoint.XReal = planGridPoint.XReal;
                    levelGridPoint.YReal = planGridPoint.YReal;
                    levelGridPoint.ZReal = levelValue[kk];
                    string planName = planGridPoint.Name2d ?? string.Empty;
                    // Guards against a missing or empty level name, so such a point's Name3d is
                    // just its plan name.
                    string levelLabel = (levelName != null && kk < levelName.Length) ? (levelName[kk] ?? string.Empty) : string.Empty;
                    levelGridPoint.Name3d = string.IsNullOrEmpty(levelLabel) ? planName : planName + "  " + levelLabel;

                }
            }
            GridPoint.Number3d = PointNumber;



            double ddX1, ddY1, ddX2, ddY2;
            // The names are crossed: ddX1 and ddY1 collect the maximum X and Y, while ddX2 and
            // ddY2 collect the minimum. If no line is visible, the ±1000000 starting values stay.
            ddX1 = -1000000; ddX2 = 1000000; ddY1 = -1000000; ddY2 = 1000000;
            for (int i = 1; i <= GridLine.OnX + GridLine.OnY + GridLine.OnXY; i++)
            {
                StructuralGridLine glAria = GridStoreAccess.EnsureGridLine(i);
                if (glAria.Visible == 0)
                {
                    if (glAria.X1Real > ddX1) ddX1 = glAria.X1Real;
                    if (glAria.X2Real > ddX1) ddX1 = glAria.X2Real;
                    if (glAria.X1Real < ddX2) ddX2 = glAria.X1Real;
                    if (glAria.X2Real < ddX2) ddX2 = glAria.X2Real;
                    if (glAria.Y1Real > ddY1) ddY1 = glAria.Y1Real;
                    if (glAria.Y2Real > ddY1) ddY1 = glAria.Y2Real;
                    if (glAria.Y1Real < ddY2) ddY2 = glAria.Y1Real;
                    if (glAria.Y2Real < ddY2) ddY2 = glAria.Y2Real;

                }
            }

            // The four corners, in order (minX, minY), (minX, maxY), (maxX, maxY), (maxX, minY),
            // are pushed out by 1 unit on every side at Z 0.
            Myglobals.OutAriaX[1] = ddX2 - 1; Myglobals.OutAriaY[1] = ddY2 - 1; Myglobals.OutAriaZ[1] = 0;
            Myglobals.OutAriaX[2] = ddX2 - 1; Myglobals.OutAriaY[2] = ddY1 + 1; Myglobals.OutAriaZ[2] = 0;
            Myglobals.OutAriaX[3] = ddX1 + 1; Myglobals.OutAriaY[3] = ddY1 + 1; Myglobals.OutAriaZ[3] = 0;
            Myglobals.OutAriaX[4] = ddX1 + 1; Myglobals.OutAriaY[4] = ddY2 - 1; Myglobals.OutAriaZ[4] = 0;
            // forarias is set to 1 before the two area searches run.
            forarias = 1;
            FindAriasGridLines();
            FindAriasELEV();





        }

        /// <summary>
        /// Converts every plan grid point to screen coordinates with the same origin, zoom and
        /// flipped Y as the strips.
        /// </summary>
        public void CalculateGridPoint2d()
        {
            if (GridPoint.Number2d > 0 && !LegacyGridPointAllocator.EnsureCapacity(GridPoint.Number2d, true))
            {
                return;
            }


            for (int i = 1; i <= GridPoint.Number2d; i++)
            {
                StructuralGridPoint gp = GridStoreAccess.EnsureGridPoint(i);
                // Convert.ToInt32 rounds the scaled offset to the nearest integer, with .5 going
                // to the even neighbour, before the origin is added. For example, 2.5 → 2 and 3.5
                // → 4.
                gp.X2d = Myglobals.startX2d + Convert.ToInt32(gp.XReal * Myglobals.Zoom2d);
                gp.Y2d = Myglobals.startY2d - Convert.ToInt32(gp.YReal * Myglobals.Zoom2d);

            }
        }

        /// <summary>
        /// Projects the points of the selected elevation line. The results are stored in grid point
        /// records 1 to N by elevation point index, not by plan point. The (int) casts truncate
        /// toward zero.
        /// </summary>
        public void CalculateGridPointelev()
        {
            for (int i = 1; i <= Myglobals.elevPointNumbers[Myglobals.Selectedelev]; i++)
            {
                StructuralGridPoint gp = GridStoreAccess.EnsureGridPoint(i);
                AmsDraw.getElevationPoint(
                    Myglobals.elevPointX[Myglobals.Selectedelev, i],
                    Myglobals.elevPointY[Myglobals.Selectedelev, i],
                    Myglobals.elevPointZ[Myglobals.Selectedelev, i]);
                gp.Xelev = (int)AmsDraw.Xdouble;
                gp.Yelev = (int)AmsDraw.Ydouble;
            }
        }

        /// <summary>
        /// Projects each level copy of the plan points into the 3D view, using the same index
        /// layout as CalculateGridPointReal. Level kk's copy of point ii is record (kk − 1) ×
        /// Number2d + ii.
        /// </summary>
        public void CalculateGridPoint3d()
        {
            int n2d = GridPoint.Number2d;
            int nLev = Math.Max(0, AllLevels);
            int req3d = n2d * Math.Max(1, nLev);
            if (req3d > 0 && !LegacyGridPointAllocator.EnsureCapacity(req3d, true))
            {
                return;
            }


            int PointNumber = 0;
            for (int kk = 1; kk <= AllLevels; kk++)
            {
                for (int ii = 1; ii <= GridPoint.Number2d; ii++)
                {
                    StructuralGridPoint planGridPoint = GridStoreAccess.EnsureGridPoint(ii);
                    PointNumber = PointNumber + 1;
                    var levelGridPoint = GridStoreAccess.EnsureGridPoint(PointNumber);
                    // Y and Z are negated before rotation.
                    double x = planGridPoint.XReal; double y = -1 * planGridPoint.YReal; double z = -1 * levelValue[kk];
                    var pG = new Math3DP.PointG(x, y, z);
                    // DrawPoint returns its result through Myglobals.TheX3d/TheY3d, which are read
                    // right after each call.
                    pG.RotateX = Myglobals.tXValue; pG.RotateY = Myglobals.tYValue; pG.RotateZ = Myglobals.tZValue; pG.DrawPoint();
                    levelGridPoint.X3d = Myglobals.TheX3d;
                    levelGridPoint.Y3d = Myglobals.TheY3d;
                    // Here the level name is appended with no null or empty check.
                    levelGridPoint.Name3d = planGridPoint.Name2d + "  " + levelName[kk];

                }
            }



        }


        /// <summary>
        /// Converts both ends of every grid line to screen coordinates, after checking that the
        /// store holds that many lines. Rounding is the same as in CalculateGridPoint2d.
        /// </summary>
        public void CalculateGridLine2d()
        {
            int reqLines = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            if (!LegacyGridLineAllocator.EnsureCapacity(reqLines, true))
            {
                return;
            }

            for (int i = 1; i <= reqLines; i++)
            {
                StructuralGridLine gl = GridStoreAccess.EnsureGridLine(i);
                gl.X12d = Myglobals.startX2d + Convert.ToInt32(gl.X1Real * Myglobals.Zoom2d);
                gl.Y12d = Myglobals.startY2d - Convert.ToInt32(gl.Y1Real * Myglobals.Zoom2d);
                gl.X22d = Myglobals.startX2d + Convert.ToInt32(gl.X2Real * Myglobals.Zoom2d);
                gl.Y22d = Myglobals.startY2d - Convert.ToInt32(gl.Y2Real * Myglobals.Zoom2d);

            }
        }
    }
}
