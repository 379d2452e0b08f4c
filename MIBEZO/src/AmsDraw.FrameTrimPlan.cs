/*
 * Trims one beam frame in plan at the crossings nearest the user's click with other selected
 * geometry. It either shortens the frame from one end, or cuts out the piece around the click and
 * splits the frame in two. The method first counts the selected shells, beams and drawn objects to
 * size its point buffers. It then intersects the frame's plan line with shell edges, other beams,
 * drawn lines, circles, arcs, ellipses, elliptic arcs and region outlines, storing each crossing
 * with its distance to the click and a side tag. The tag says whether the crossing lies nearer the
 * frame's first joint than the click does. Helper calls hand back their points through
 * INTERSECTION, Xdouble, Ydouble, intersection1 and intersection2, which are read right after each
 * call; each end change then reuses, moves or creates a joint and ends with
 * FinalizeFrameEndpointChange.
 */
using MIBEZO.Core.Model;
using System.Linq;
using System;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace MIBEZO
{
public partial class AmsDraw
{
    /// <summary>
    /// any is the 1-based frame number to trim, and the beam scan below skips it so the frame is
    /// not intersected with itself. The click position is read from the main form, so that form
    /// must already hold the point the user picked.
    /// </summary>
    static public void TrimFramesAny(int any)
    {
        // Both global flags must be 0; while either is set the call returns without touching the
        // model.
        if (Myglobals.IfAnalysis == 0 & Myglobals.StructureIsBlocked == 0)
        {
            // The form is cast to MainForm for every read below: the click position and the drawn
            // lines, circles, arcs, ellipses, elliptic arcs and regions, with their ID lists, all
            // come from it.
            Form F = MainForm.TryGetMainForm();

            // Frames of any other type are left alone.
            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(any) == 1) //beam selected
            {
                // JT and JH are the frame's first and second joints. A trim either moves one of
                // them, reconnects that end to another joint, or hangs the end on a newly created
                // joint, so both numbers are kept for the last stage.
                int JT = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(any);
                int JH = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(any);

                // Counts frames of type 1 that are selected, including the trimmed frame itself
                // when it is selected; the count only sizes the buffers.
                int SelectedBeamCount = 0;
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(i) == 1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(i) == 1) SelectedBeamCount += 1;

                int SelectedShellCount = 0;
                int SelectedShellEdgeCount = 0;
                // A shell with n corner points has n edges once the last corner is joined back to
                // the first, so the sum of point numbers equals the number of shell edges that can
                // be tested.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); i++)
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                    {
                        SelectedShellCount += 1;
                        SelectedShellEdgeCount += MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    }
                // Each ID list holds the keys of one kind of drawn object; only objects whose
                // Selected flag is 1 take part in the trim.
                int[] SelectedLineID = ((MainForm)F).ID.Where(x => ((MainForm)F).LineObject[x].Selected == 1).ToArray();
                int[] SelectedCircleID = ((MainForm)F).ID1.Where(x => ((MainForm)F).CircleObject[x].Selected == 1).ToArray();
                int[] SelectedArchID = ((MainForm)F).ID2.Where(x => ((MainForm)F).ArchObject[x].Selected == 1).ToArray();
                int[] SelectedEllipseID = ((MainForm)F).ID3.Where(x => ((MainForm)F).EllipseObject[x].Selected == 1).ToArray();
                int[] SelectedArchEllipseID = ((MainForm)F).ID6.Where(x => ((MainForm)F).ArchEllipseObject[x].Selected == 1).ToArray();
                int[] SelectedRegionID = ((MainForm)F).ID5.Where(x => ((MainForm)F).RegionObject[x].Selected == 1).ToArray();
                // Largest corner count of any selected region. With no region selected it stays at
                // -1000000, which adds nothing because it is multiplied by a region count of zero
                // below.
                int FromPointMax = -1000000;
                for (int kx = 0; kx <= SelectedRegionID.Length - 1; kx++)
                {
                    int ALLAY = SelectedRegionID[kx];
                    if (((MainForm)F).RegionObject[ALLAY].PointNumbers > FromPointMax) FromPointMax = ((MainForm)F).RegionObject[ALLAY].PointNumbers;
                }
                // Upper bound on intersections collected below, e.g. 1 triangular shell, 2 beams,
                // 3 lines and 1 ellipse gives 3+4+6+4 = 17 slots. Lines, beams and each shell edge
                // add at most one point per object per edge as counted here, circles and arcs at
                // most two, ellipses reserve four. The factors must grow with any new source of
                // points.
                int TotalNumberOfIntermediatePoints = SelectedShellEdgeCount + 2 * SelectedBeamCount + 2 * SelectedLineID.Length + 2 * SelectedCircleID.Length + 2 * SelectedArchID.Length + 4 * SelectedEllipseID.Length + 4 * SelectedArchEllipseID.Length + 2 * FromPointMax * SelectedRegionID.Length;

                // The four arrays run in parallel: slot i holds the plan X and Y of the i-th
                // crossing found, its distance to the click and its side tag.
                double[] XPoint = new double[TotalNumberOfIntermediatePoints];
                double[] YPoint = new double[TotalNumberOfIntermediatePoints];
                // Holds the plan distance from the click to each crossing rather than a
                // coordinate; the search at the end uses it to pick the crossing nearest the click
                // on each side.
                double[] ZPoint = new double[TotalNumberOfIntermediatePoints];
                // Side tag per crossing: 1 when the crossing is closer to the first joint than the
                // click is, 2 otherwise. The final stage treats side 1 as lying toward JT and side
                // 2 as lying toward JH.
                int[] AnyPoint = new int[TotalNumberOfIntermediatePoints];
                // End coordinates of the frame. x2 and y2 are overwritten with the new second end
                // when that end is trimmed, while z1 and z2 stay as the heights of the two ends.
                double x1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(JT);
                double y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(JT);
                double z1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(JT);
                double x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(JH);
                double y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(JH);
                double z2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(JH);
                // Working copies for the first end and, in the split case, for the new beam. AAAZ1
                // keeps the first joint's height, so a moved first end stays at its level.
                double AAAX1 = x1;
                double AAAY1 = y1;
                double AAAZ1 = z1;
                double AAAX2 = x2;
                double AAAY2 = y2;
                double AAAZ2 = z2;
                double AAAXPOINT = ((MainForm)F).ClickedPointX;
                double AAAYPOINT = ((MainForm)F).ClickedPointY;
                // Dividing distance for the side tags. Example: a frame from (0,0) to (10,0)
                // clicked at (6,0) gives 6, so a crossing at (4,0) is 4 from the first joint and
                // gets side 1, while one at (8,0) is 8 away and gets side 2.
                double AAACLICKDISTANCE = Length2D(x1, y1, AAAXPOINT, AAAYPOINT);
                // NoI is increased before every write, so it points at the last filled slot, and
                // -1 means nothing found yet. ii is shared by the loops below.
                int NoI = -1; int ii;
                //FOR SHELL START
                for (ii = 1; ii <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); ii++)
                {
                    // Only selected shells cut the frame.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(ii) == 1)
                    {
                        for (int kx = 1; kx <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(ii); kx++)
                        {
                            int ALLAY1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ii, kx);
                            int ALLAY2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ii, kx + 1);
                            // For the last corner the edge end is replaced by corner 1, closing
                            // the outline; a triangle gives edges 1-2, 2-3 and 3-1.
                            if (kx == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(ii)) ALLAY2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ii, 1);
                            double XREAL1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(ALLAY1);
                            double YREAL1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(ALLAY1);
                            double ZREAL1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(ALLAY1);
                            double XREAL2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(ALLAY2);
                            double YREAL2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(ALLAY2);
                            double ZREAL2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(ALLAY2);
                            // Only edges that are level, with both ends within 0.001 in height,
                            // and that lie at the height of the frame's first joint are used. The
                            // intersection below works in plan, so without this filter it would
                            // also match sloped edges and edges at other heights.
                            if (Math.Abs(ZREAL2 - ZREAL1) <= 0.001 & Math.Abs(ZREAL2 - z1) <= 0.001)
                            {
                                // The crossing of the frame line with the edge is computed in
                                // plan. The outcome is read from INTERSECTION, Xdouble and Ydouble
                                // right after the call, before the next call can replace them.
                                TwoLinesIntersection2DTrim(0, x1, y1, x2, y2, XREAL1, YREAL1, XREAL2, YREAL2);
                                if (INTERSECTION == 1)
                                {
                                    NoI += 1;
                                    double DoubleINTX = Xdouble;
                                    double DoubleINTY = Ydouble;
                                    XPoint[NoI] = DoubleINTX;
                                    YPoint[NoI] = DoubleINTY;
                                    ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, DoubleINTX, DoubleINTY);
                                    // The side tag compares how far the crossing is from the first
                                    // joint with how far the click is from it; a tie goes to side
                                    // 2.
                                    double DIST1 = Length2D(x1, y1, DoubleINTX, DoubleINTY);
                                    if (DIST1 < AAACLICKDISTANCE) {
                                        AnyPoint[NoI] = 1;
                                    }
                                    else {
                                        AnyPoint[NoI] = 2;
                                    }
                                }
                            }
                        }
                    }
                }
                //FOR SHELL END
                //FOR BEAM START
                for (ii = 1; ii <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); ii++)
                {
                    // Other beams cut the frame when IsFrameSelectedForExtend accepts them. The
                    // frame being trimmed is excluded, and only frames of type 1 count.
                    if (IsFrameSelectedForExtend(ii) & ii != any & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(ii) == 1)
                    {
                        int ALLAY1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(ii);
                        int ALLAY2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(ii);
                        double XREAL1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(ALLAY1);
                        double YREAL1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(ALLAY1);
                        double XREAL2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(ALLAY2);
                        double YREAL2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(ALLAY2);
                        double ZREAL2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(ALLAY2);
                        // The height test uses only the other beam's second joint, compared with
                        // the first joint of the trimmed frame.
                        if (Math.Abs(ZREAL2 - z1) <= 0.001)
                        {
                            // Same plan intersection and result fields as for shell edges; each
                            // accepted beam adds at most one crossing.
                            TwoLinesIntersection2DTrim(0, x1, y1, x2, y2, XREAL1, YREAL1, XREAL2, YREAL2);
                            if (INTERSECTION == 1)
                            {
                                NoI += 1;
                                double DoubleINTX = Xdouble;
                                double DoubleINTY = Ydouble;
                                XPoint[NoI] = DoubleINTX;
                                YPoint[NoI] = DoubleINTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, DoubleINTX, DoubleINTY);
                                double DIST1 = Length2D(x1, y1, DoubleINTX, DoubleINTY);
                                if (DIST1 < AAACLICKDISTANCE)
                                {
                                    AnyPoint[NoI] = 1;
                                }
                                else
                                {
                                    AnyPoint[NoI] = 2;
                                }
                            }
                        }
                    }
                }
                //FOR BEAM END
                //FOR LINE START
                for (ii = 0; ii <= SelectedLineID.Length - 1; ii++)
                {
                    // Drawn lines carry only plan coordinates, so they are intersected without any
                    // height test.
                    int ALLAY1 = SelectedLineID[ii];
                    double XREAL1 = ((MainForm)F).LineObject[ALLAY1].X1Real;
                    double YREAL1 = ((MainForm)F).LineObject[ALLAY1].Y1Real;
                    double XREAL2 = ((MainForm)F).LineObject[ALLAY1].X2Real;
                    double YREAL2 = ((MainForm)F).LineObject[ALLAY1].Y2Real;
                    TwoLinesIntersection2DTrim(0, x1, y1, x2, y2, XREAL1, YREAL1, XREAL2, YREAL2);
                    if (INTERSECTION == 1)
                    {
                        NoI += 1;
                        double DoubleINTX = Xdouble;
                        double DoubleINTY = Ydouble;
                        XPoint[NoI] = DoubleINTX;
                        YPoint[NoI] = DoubleINTY;
                        ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, DoubleINTX, DoubleINTY);
                        double DIST1 = Length2D(x1, y1, DoubleINTX, DoubleINTY);
                        if (DIST1 < AAACLICKDISTANCE)
                        {
                            AnyPoint[NoI] = 1;
                        }
                        else
                        {
                            AnyPoint[NoI] = 2;
                        }
                    }
                }
                //FOR LINE END
                //FOR CIRCLE START
                for (ii = 0; ii <= SelectedCircleID.Length - 1; ii++)
                {
                    int ALLAY1 = SelectedCircleID[ii];
                    double CIRCLECENTERX = ((MainForm)F).CircleObject[ALLAY1].XReal;
                    double CIRCLECENTERY = ((MainForm)F).CircleObject[ALLAY1].YReal;
                    // Circles are stored by diameter, so the radius is half of it.
                    double CIRCLERADII = ((MainForm)F).CircleObject[ALLAY1].Diameter / 2;
                    // The returned status decides how many crossings are used: one point for 1, 11
                    // or 12, two for 2, and none for any other value. The points come back in
                    // intersection1 and intersection2.
                    int InterSectionStat = LineCircleIntersection2DTrim(CIRCLECENTERX, CIRCLECENTERY, CIRCLERADII, x1, y1, x2, y2);
                    if (InterSectionStat == 1 | InterSectionStat == 11 | InterSectionStat == 12)
                    {
                        double IntersectionX = 0; double IntersectionY = 0;
                        // Status 1 or 11 takes intersection1, and status 12 takes intersection2.
                        if (InterSectionStat == 1 | InterSectionStat == 11) { IntersectionX = intersection1.X; IntersectionY = intersection1.Y; }
                        if (InterSectionStat == 12) { IntersectionX = intersection2.X; IntersectionY = intersection2.Y; }
                        NoI += 1;
                        XPoint[NoI] = IntersectionX;
                        YPoint[NoI] = IntersectionY;
                        ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, IntersectionX, IntersectionY);
                        // A single crossing is tagged by the same first-joint distance test as the
                        // straight-edge crossings.
                        double DIST1 = Length2D(x1, y1, IntersectionX, IntersectionY);
                        if (DIST1 < AAACLICKDISTANCE)
                        {
                            AnyPoint[NoI] = 1;
                        }
                        else
                        {
                            AnyPoint[NoI] = 2;
                        }
                    }
                    // Two crossings: what is recorded depends on whether the click falls inside
                    // the circle.
                    if (InterSectionStat == 2)
                    {
                        double INTX = 0; double INTY = 0;
                        double DistCLICKCENTER = Length2D(AAAXPOINT, AAAYPOINT, CIRCLECENTERX, CIRCLECENTERY);
                        // Click inside the circle: both crossings are kept, the one nearer the
                        // first joint as side 1 and the other as side 2. Example: a circle of
                        // radius 2 at (5,0) on a frame (0,0)-(10,0) clicked at (5,0) gives (3,0)
                        // as side 1 and (7,0) as side 2. The frame then becomes (0,0)-(3,0), and a
                        // new beam (7,0)-(10,0) is added.
                        if (DistCLICKCENTER < CIRCLERADII)
                        {
                            double DistNODE1 = Length2D(x1, y1, intersection1.X, intersection1.Y);
                            double DistNODE2 = Length2D(x1, y1, intersection2.X, intersection2.Y);
                            // When both crossings are the same distance from the first joint, the
                            // else branch tags intersection1 as side 2 and intersection2 as side
                            // 1.
                            if (DistNODE2 > DistNODE1)
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 1;
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 2;
                            }
                            else
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 2;
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 1;
                            }
                        }
                        else
                        {
                            // Click outside the circle: only the crossing nearer the click is
                            // kept, tagged by the usual click-distance test; on equal distances
                            // intersection2 is taken.
                            double DistNODE1 = Length2D(AAAXPOINT, AAAYPOINT, intersection1.X, intersection1.Y);
                            double DistNODE2 = Length2D(AAAXPOINT, AAAYPOINT, intersection2.X, intersection2.Y);
                            NoI += 1;
                            if (DistNODE2 > DistNODE1)
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                            }
                            else
                            {
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                            }
                            XPoint[NoI] = INTX;
                            YPoint[NoI] = INTY;
                            ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                            double DIST1 = Length2D(x1, y1, INTX, INTY);
                            if (DIST1 < AAACLICKDISTANCE)
                            {
                                AnyPoint[NoI] = 1;
                            }
                            else
                            {
                                AnyPoint[NoI] = 2;
                            }
                        }
                    }
                }
                //FOR CIRCLE END
                //FOR ARC START
                #region FOR ARC
                for (ii = 0; ii <= SelectedArchID.Length - 1; ii++)
                {
                    int ALLAY1 = SelectedArchID[ii];
                    double ARCCENTERX = ((MainForm)F).ArchObject[ALLAY1].XReal;
                    double ARCCENTERY = ((MainForm)F).ArchObject[ALLAY1].YReal;
                    double ARCRADII = ((MainForm)F).ArchObject[ALLAY1].Diameter / 2;
                    // BeginAngle comes from Angle1 and Angle2 is added to get the end angle, which
                    // is wrapped once when it reaches 360. For example, 300 plus 90 gives 390 and
                    // then 30.
                    double BeginAngle = ((MainForm)F).ArchObject[ALLAY1].Angle1;
                    double Angle2 = ((MainForm)F).ArchObject[ALLAY1].Angle2;
                    double EndAngle = BeginAngle + Angle2;
                    if (EndAngle >= 360) EndAngle = EndAngle - 360;
                    // Unlike the circle case, the helper is also given the begin and end angles.
                    // Its status and intersection1/intersection2 are handled exactly as for
                    // circles.
                    int InterSectionStat = LineArchIntersection2DTrim(0, ARCCENTERX, ARCCENTERY, ARCRADII, BeginAngle, EndAngle, x1, y1, x2, y2);
                    if (InterSectionStat == 1 | InterSectionStat == 11 | InterSectionStat == 12)
                    {
                        double IntersectionX = 0; double IntersectionY = 0;
                        if (InterSectionStat == 1 | InterSectionStat == 11) { IntersectionX = intersection1.X; IntersectionY = intersection1.Y; }
                        if (InterSectionStat == 12) { IntersectionX = intersection2.X; IntersectionY = intersection2.Y; }
                        NoI += 1;
                        XPoint[NoI] = IntersectionX;
                        YPoint[NoI] = IntersectionY;
                        ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, IntersectionX, IntersectionY);
                        double DIST1 = Length2D(x1, y1, IntersectionX, IntersectionY);
                        if (DIST1 < AAACLICKDISTANCE)
                        {
                            AnyPoint[NoI] = 1;
                        }
                        else
                        {
                            AnyPoint[NoI] = 2;
                        }
                    }
                    if (InterSectionStat == 2)
                    {
                        double INTX = 0; double INTY = 0;
                        double DistCLICKCENTER = Length2D(AAAXPOINT, AAAYPOINT, ARCCENTERX, ARCCENTERY);
                        // The inside test compares the click's distance from the arc centre with
                        // the full radius, the same as for a whole circle.
                        if (DistCLICKCENTER < ARCRADII)
                        {
                            double DistNODE1 = Length2D(x1, y1, intersection1.X, intersection1.Y);
                            double DistNODE2 = Length2D(x1, y1, intersection2.X, intersection2.Y);
                            if (DistNODE2 > DistNODE1)
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 1;
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 2;
                            }
                            else
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 2;
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 1;
                            }
                        }
                        else
                        {
                            double DistNODE1 = Length2D(AAAXPOINT, AAAYPOINT, intersection1.X, intersection1.Y);
                            double DistNODE2 = Length2D(AAAXPOINT, AAAYPOINT, intersection2.X, intersection2.Y);
                            NoI += 1;
                            if (DistNODE2 > DistNODE1)
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                            }
                            else
                            {
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                            }
                            XPoint[NoI] = INTX;
                            YPoint[NoI] = INTY;
                            ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                            double DIST1 = Length2D(x1, y1, INTX, INTY);
                            if (DIST1 < AAACLICKDISTANCE)
                            {
                                AnyPoint[NoI] = 1;
                            }
                            else
                            {
                                AnyPoint[NoI] = 2;
                            }
                        }
                    }
                }
                #endregion
                //FOR ARC END
                //FOR ELLIPSE START
                #region FOR ELLIPSE
                for (ii = 0; ii <= SelectedEllipseID.Length - 1; ii++)
                {
                    int ALLAY1 = SelectedEllipseID[ii];
                    double ECENTERX = ((MainForm)F).EllipseObject[ALLAY1].XReal;
                    double ECENTERY = ((MainForm)F).EllipseObject[ALLAY1].YReal;
                    // Diameter1 and Diameter2 are halved to the two semi-axes; RotatedAngle is
                    // passed with them to both ellipse helpers.
                    double ERADII1 = ((MainForm)F).EllipseObject[ALLAY1].Diameter1 / 2;
                    double ERADII2 = ((MainForm)F).EllipseObject[ALLAY1].Diameter2 / 2;
                    double ERotatedAngle = ((MainForm)F).EllipseObject[ALLAY1].RotatedAngle;
                    // Status values follow the same 1/11/12 and 2 scheme as for circles and arcs.
                    int InterSectionStat = LineEllipseIntersections2DTrim(0, ECENTERX, ECENTERY, ERADII1, ERADII2, ERotatedAngle, x1, y1, x2, y2);
                    if (InterSectionStat == 1 | InterSectionStat == 11 | InterSectionStat == 12)
                    {
                        double IntersectionX = 0; double IntersectionY = 0;
                        if (InterSectionStat == 1 | InterSectionStat == 11) { IntersectionX = intersection1.X; IntersectionY = intersection1.Y; }
                        if (InterSectionStat == 12) { IntersectionX = intersection2.X; IntersectionY = intersection2.Y; }
                        NoI += 1;
                        XPoint[NoI] = IntersectionX;
                        YPoint[NoI] = IntersectionY;
                        ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, IntersectionX, IntersectionY);
                        double DIST1 = Length2D(x1, y1, IntersectionX, IntersectionY);
                        if (DIST1 < AAACLICKDISTANCE)
                        {
                            AnyPoint[NoI] = 1;
                        }
                        else
                        {
                            AnyPoint[NoI] = 2;
                        }
                    }
                    if (InterSectionStat == 2)
                    {
                        double INTX = 0; double INTY = 0;
                        // CheckIfPointInEllipse2D decides whether the click is inside, with 1
                        // meaning inside. Inside keeps both crossings ordered by distance from the
                        // first joint; outside keeps only the one nearest the click.
                        int InEllipse = CheckIfPointInEllipse2D(ECENTERX, ECENTERY, ERADII1, ERADII2, ERotatedAngle, AAAXPOINT, AAAYPOINT);
                        if (InEllipse == 1)
                        {
                            double DistNODE1 = Length2D(x1, y1, intersection1.X, intersection1.Y);
                            double DistNODE2 = Length2D(x1, y1, intersection2.X, intersection2.Y);
                            if (DistNODE2 > DistNODE1)
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 1;
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 2;
                            }
                            else
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 2;
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 1;
                            }
                        }
                        else
                        {
                            // Click outside the ellipse: one crossing is kept, the one nearer the
                            // click, and ties go to intersection2.
                            double DistNODE1 = Length2D(AAAXPOINT, AAAYPOINT, intersection1.X, intersection1.Y);
                            double DistNODE2 = Length2D(AAAXPOINT, AAAYPOINT, intersection2.X, intersection2.Y);
                            NoI += 1;
                            if (DistNODE2 > DistNODE1)
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                            }
                            else
                            {
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                            }
                            XPoint[NoI] = INTX;
                            YPoint[NoI] = INTY;
                            ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                            double DIST1 = Length2D(x1, y1, INTX, INTY);
                            if (DIST1 < AAACLICKDISTANCE)
                            {
                                AnyPoint[NoI] = 1;
                            }
                            else
                            {
                                AnyPoint[NoI] = 2;
                            }
                        }
                    }
                }
                #endregion
                //FOR ELLIPSE END
                //FOR ARCELLIPSE START
                #region FOR ARCELLIPSE
                for (ii = 0; ii <= SelectedArchEllipseID.Length - 1; ii++)
                {
                    int ALLAY1 = SelectedArchEllipseID[ii];
                    double ECENTERX = ((MainForm)F).ArchEllipseObject[ALLAY1].XReal;
                    double ECENTERY = ((MainForm)F).ArchEllipseObject[ALLAY1].YReal;
                    double ERADII1 = ((MainForm)F).ArchEllipseObject[ALLAY1].Diameter1 / 2;
                    double ERADII2 = ((MainForm)F).ArchEllipseObject[ALLAY1].Diameter2 / 2;
                    double ERotatedAngle = ((MainForm)F).ArchEllipseObject[ALLAY1].RotatedAngle;
                    // Same begin/end angle wrap as for circular arcs; for example, 270 plus 180
                    // gives 450 and then 90.
                    double BeginAngle = ((MainForm)F).ArchEllipseObject[ALLAY1].Angle1;
                    double Angle2 = ((MainForm)F).ArchEllipseObject[ALLAY1].Angle2;
                    double EndAngle = BeginAngle + Angle2;
                    if (EndAngle >= 360) EndAngle = EndAngle - 360;
                    // Status handling and result fields match the full ellipse case.
                    int InterSectionStat = LineArchEllipseIntersections2DTrim(0, ECENTERX, ECENTERY, ERADII1, ERADII2, ERotatedAngle, BeginAngle, EndAngle, x1, y1, x2, y2);
                    if (InterSectionStat == 1 | InterSectionStat == 11 | InterSectionStat == 12)
                    {
                        double IntersectionX = 0; double IntersectionY = 0;
                        if (InterSectionStat == 1 | InterSectionStat == 11) { IntersectionX = intersection1.X; IntersectionY = intersection1.Y; }
                        if (InterSectionStat == 12) { IntersectionX = intersection2.X; IntersectionY = intersection2.Y; }
                        NoI += 1;
                        XPoint[NoI] = IntersectionX;
                        YPoint[NoI] = IntersectionY;
                        ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, IntersectionX, IntersectionY);
                        double DIST1 = Length2D(x1, y1, IntersectionX, IntersectionY);
                        if (DIST1 < AAACLICKDISTANCE)
                        {
                            AnyPoint[NoI] = 1;
                        }
                        else
                        {
                            AnyPoint[NoI] = 2;
                        }
                    }
                    if (InterSectionStat == 2)
                    {
                        double INTX = 0; double INTY = 0;
                        // The inside test uses the whole ellipse, not only the span between the
                        // two angles.
                        int InEllipse = CheckIfPointInEllipse2D(ECENTERX, ECENTERY, ERADII1, ERADII2, ERotatedAngle, AAAXPOINT, AAAYPOINT);
                        if (InEllipse == 1)
                        {
                            double DistNODE1 = Length2D(x1, y1, intersection1.X, intersection1.Y);
                            double DistNODE2 = Length2D(x1, y1, intersection2.X, intersection2.Y);
                            if (DistNODE2 > DistNODE1)
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 1;
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 2;
                            }
                            else
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 2;
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                                NoI += 1;
                                XPoint[NoI] = INTX;
                                YPoint[NoI] = INTY;
                                ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                                AnyPoint[NoI] = 1;
                            }
                        }
                        else
                        {
                            // Click outside: the crossing nearer the click is kept alone, with
                            // ties going to intersection2.
                            double DistNODE1 = Length2D(AAAXPOINT, AAAYPOINT, intersection1.X, intersection1.Y);
                            double DistNODE2 = Length2D(AAAXPOINT, AAAYPOINT, intersection2.X, intersection2.Y);
                            NoI += 1;
                            if (DistNODE2 > DistNODE1)
                            {
                                INTX = intersection1.X;
                                INTY = intersection1.Y;
                            }
                            else
                            {
                                INTX = intersection2.X;
                                INTY = intersection2.Y;
                            }
                            XPoint[NoI] = INTX;
                            YPoint[NoI] = INTY;
                            ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, INTX, INTY);
                            double DIST1 = Length2D(x1, y1, INTX, INTY);
                            if (DIST1 < AAACLICKDISTANCE)
                            {
                                AnyPoint[NoI] = 1;
                            }
                            else
                            {
                                AnyPoint[NoI] = 2;
                            }
                        }
                    }
                }
                #endregion
                //FOR ARCELLIPSE END
                //FOR REGION START
                for (int k = 0; k <= SelectedRegionID.Length - 1; k++)
                {
                    int ALLAY = SelectedRegionID[k];
                    // Region corners are stored 1-based in XReal and YReal. Each edge runs to the
                    // next corner, and the last edge wraps to corner 1.
                    for (int kx = 1; kx <= ((MainForm)F).RegionObject[ALLAY].PointNumbers; kx++)
                    {
                        double XREAL1 = ((MainForm)F).RegionObject[ALLAY].XReal[kx];
                        double YREAL1 = ((MainForm)F).RegionObject[ALLAY].YReal[kx];
                        double XREAL2 = ((MainForm)F).RegionObject[ALLAY].XReal[kx + 1];
                        double YREAL2 = ((MainForm)F).RegionObject[ALLAY].YReal[kx + 1];
                        if (kx == ((MainForm)F).RegionObject[ALLAY].PointNumbers)
                        {
                            XREAL2 = ((MainForm)F).RegionObject[ALLAY].XReal[1];
                            YREAL2 = ((MainForm)F).RegionObject[ALLAY].YReal[1];
                        }
                        // Regions, like drawn lines, have no height, so every edge is tested in
                        // plan. A region with n corners can add up to n crossings, inside the 2 *
                        // FromPointMax slots reserved for each region.
                        TwoLinesIntersection2DTrim(0, x1, y1, x2, y2, XREAL1, YREAL1, XREAL2, YREAL2);
                        if (INTERSECTION == 1)
                        {
                            NoI += 1;
                            double DoubleINTX = Xdouble;
                            double DoubleINTY = Ydouble;
                            XPoint[NoI] = DoubleINTX;
                            YPoint[NoI] = DoubleINTY;
                            ZPoint[NoI] = Length2D(AAAXPOINT, AAAYPOINT, DoubleINTX, DoubleINTY);
                            double DIST1 = Length2D(x1, y1, DoubleINTX, DoubleINTY);
                            if (DIST1 < AAACLICKDISTANCE)
                            {
                                AnyPoint[NoI] = 1;
                            }
                            else
                            {
                                AnyPoint[NoI] = 2;
                            }
                        }
                    }
                }
                //FOR REGION END
                NoI += 1;
                // The increment just above turns the last-used index into the number of crossings
                // found, and aaa lists 0 to that count minus one for filtering by side tag. With
                // nothing found both side counts are 0, none of the branches at the end runs, and
                // the frame is unchanged.
                int[] aaa = new int[NoI];
                for (ii = 0; ii < NoI; ii++) aaa[ii] = ii;
                int NumOfIndexPlus =
                    aaa.Where(x => AnyPoint[x] == 1).ToArray().Length;
                int NumOfIndexMinus =
                    aaa.Where(x => AnyPoint[x] == 2).ToArray().Length;
                // Finds the side-1 crossing nearest the click by its stored distance. angI stays 0
                // when there is no side-1 crossing, but it is only read in branches that require
                // at least one.
                double minValPLUS = Convert.ToDouble(1000000);
                int angI = 0;
                int[] IndexListPLUS =
                    aaa.Where(x => AnyPoint[x] == 1).ToArray();
                int jj;
                for (jj = 0; jj <= NumOfIndexPlus - 1; jj++)
                {
                    int indmin = IndexListPLUS[jj];
                    if (ZPoint[indmin] < minValPLUS)
                    {
                        minValPLUS = ZPoint[indmin];
                        angI = indmin;
                    }
                }
                // Same search for side 2, giving angI1. On equal distances the earlier index wins,
                // because only a strictly smaller value replaces the current one.
                double minValMinus = Convert.ToDouble(1000000);
                int angI1 = 0;
                int[] IndexListMinus =
                    aaa.Where(x => AnyPoint[x] == 2).ToArray();
                for (jj = 0; jj <= NumOfIndexMinus - 1; jj++)
                {
                    int indmin1 = IndexListMinus[jj];
                    if (ZPoint[indmin1] < minValMinus)
                    {
                        minValMinus = ZPoint[indmin1];
                        angI1 = indmin1;
                    }
                }
                // Only side-1 crossings: every crossing is nearer the first joint than the click,
                // so the second end is pulled back to the side-1 crossing nearest the click.
                // Example: frame (0,0)-(10,0), click at (6,0), and a line at x=4 leave the frame
                // as (0,0)-(4,0).
                if (NumOfIndexPlus != 0 & NumOfIndexMinus == 0)//ARA İÇ KISMA TIKLANMIŞSA
                {
                    // A crossing within 0.001 of the first joint would leave a frame of almost no
                    // length, so such a trim is skipped.
                    double LengthToEnd = Length2D(x1, y1, XPoint[angI], YPoint[angI]);
                    if (LengthToEnd > 0.001)//TEMP FOR TOLERANCE
                    {
                        // Only the plan position changes; the new end keeps the second joint's
                        // height z2.
                        x2 = XPoint[angI];
                        y2 = YPoint[angI];
                        int SameJoint = 0;
                        // A joint already at the new end, within 0.001 on each axis, is reused by
                        // reconnecting the frame's second end to it. The first match in joint
                        // order wins, and JH itself is left where it is.
                        for (int k = 1; k <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); k++)
                        {
                            if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(k) - x2) <= 0.001 & Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(k) - y2) <= 0.001 & Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(k) - z2) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, k);
                                SameJoint = 1;
                                break;
                            }
                        }
                        if (SameJoint == 0)
                        {
                            // With no joint there, JH is moved only when this beam is its sole
                            // beam and no shell uses it, so no other member is dragged along.
                            // Otherwise a new joint is requested, and the end is reconnected only
                            // if TryTrimCreateEndpointJoint reports success; if not, the frame
                            // keeps JH.
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(JH) == 1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(JH) == 0)
                                AssignJointCoordinates(JH, x2, y2, z2);
                            else if (TryTrimCreateEndpointJoint(JH, x2, y2, z2, out int trimJoint))
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, trimJoint);
                        }
                        // Called whichever way the end was handled, including when no new joint
                        // could be made.
                        FinalizeFrameEndpointChange(any);
                    }
                }
                // Only side-2 crossings: all lie at least as far from the first joint as the
                // click, so the first end moves forward to the side-2 crossing nearest the click.
                // Example: frame (0,0)-(10,0), click at (3,0), and a line at x=5 leave
                // (5,0)-(10,0).
                if (NumOfIndexPlus == 0 & NumOfIndexMinus != 0)//ARA İÇ KISMA TIKLANMIŞSA
                {
                    // Measured from the second joint this time, because the first end is the one
                    // that moves.
                    double LengthToEnd = Length2D(x2, y2, XPoint[angI1], YPoint[angI1]);
                    if (LengthToEnd > 0.001)//TEMP FOR TOLERANCE
                    {
                        // The new first end is built in the AAA copies, keeping the height z1 in
                        // AAAZ1 for the joint search and any new joint.
                        AAAX1 = XPoint[angI1];
                        AAAY1 = YPoint[angI1];
                        int SameJoint = 0;
                        for (int k = 1; k <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); k++)
                        {
                            if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(k) - AAAX1) <= 0.001 & Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(k) - AAAY1) <= 0.001 & Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(k) - AAAZ1) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(any, k);
                                SameJoint = 1;
                                break;
                            }
                        }
                        if (SameJoint == 0)
                        {
                            // Mirror of the second-end case: JT is moved only when it carries just
                            // this beam and no shell. Otherwise a new joint is tried, and the
                            // first end is reconnected only on success.
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(JT) == 1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(JT) == 0)
                                AssignJointCoordinates(JT, AAAX1, AAAY1, AAAZ1);
                            else if (TryTrimCreateEndpointJoint(JT, AAAX1, AAAY1, AAAZ1, out int trimJoint))
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(any, trimJoint);
                        }
                        // Finalization follows the first-end change on every path through this
                        // branch.
                        FinalizeFrameEndpointChange(any);
                    }
                }
                // Crossings on both sides of the click: the outcome depends on whether the nearest
                // crossing on each side already sits at a frame end.
                if (NumOfIndexPlus != 0 & NumOfIndexMinus != 0)//ARA İÇ KISMA TIKLANMIŞSA
                {
                    // LengthToEndX2 is the distance from the first joint to the side-1 pick, and
                    // LengthToEndX1 is the distance from the second joint to the side-2 pick. Both
                    // are fixed before any change, and the three tests below exclude each other.
                    // If both are 0.001 or less, none runs and the frame is unchanged.
                    double LengthToEndX2 = Length2D(x1, y1, XPoint[angI], YPoint[angI]);
                    double LengthToEndX1 = Length2D(x2, y2, XPoint[angI1], YPoint[angI1]);
                    // The side-2 pick is the second joint itself, within 0.001, so only the second
                    // end is trimmed back to the side-1 pick, using the same steps as when only
                    // side-1 crossings exist.
                    if (LengthToEndX2 > 0.001 & LengthToEndX1 < 0.001)
                    {
                        x2 = XPoint[angI];
                        y2 = YPoint[angI];
                        int SameJoint = 0;
                        for (int k = 1; k <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); k++)
                        {
                            if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(k) - x2) <= 0.001 & Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(k) - y2) <= 0.001 & Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(k) - z2) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, k);
                                SameJoint = 1;
                                break;
                            }
                        }
                        if (SameJoint == 0)
                        {
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(JH) == 1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(JH) == 0)
                                AssignJointCoordinates(JH, x2, y2, z2);
                            else if (TryTrimCreateEndpointJoint(JH, x2, y2, z2, out int trimJoint))
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, trimJoint);
                        }
                        FinalizeFrameEndpointChange(any);
                    }
                    // Mirror case: the side-1 pick coincides with the first joint, so only the
                    // first end moves to the side-2 pick.
                    if (LengthToEndX1 > 0.001 & LengthToEndX2 < 0.001)
                    {
                        AAAX1 = XPoint[angI1];
                        AAAY1 = YPoint[angI1];
                        int SameJoint = 0;
                        for (int k = 1; k <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); k++)
                        {
                            if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(k) - AAAX1) <= 0.001 & Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(k) - AAAY1) <= 0.001 & Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(k) - AAAZ1) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(any, k);
                                SameJoint = 1;
                                break;
                            }
                        }
                        if (SameJoint == 0)
                        {
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(JT) == 1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(JT) == 0)
                                AssignJointCoordinates(JT, AAAX1, AAAY1, AAAZ1);
                            else if (TryTrimCreateEndpointJoint(JT, AAAX1, AAAY1, AAAZ1, out int trimJoint))
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(any, trimJoint);
                        }
                        FinalizeFrameEndpointChange(any);
                    }
                    // Both picks lie inside the frame, so the span around the click is removed and
                    // a new beam covers the far part. Example: frame (0,0)-(10,0) clicked at
                    // (6,0), with lines at x=4 and x=8, becomes (0,0)-(4,0), and a new beam
                    // (8,0)-(10,0) is added.
                    if (LengthToEndX1 > 0.001 & LengthToEndX2 > 0.001)
                    {
                        // The old second end is saved before x2 and y2 are overwritten, because
                        // the new beam must end there.
                        double BEGINX = x2;
                        double BEGINY = y2;
                        double BEGINZ = z2;
                        x2 = XPoint[angI];
                        y2 = YPoint[angI];
                        int SameJoint = 0;
                        for (int k = 1; k <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); k++)
                        {
                            if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(k) - x2) <= 0.001 & Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(k) - y2) <= 0.001 & Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(k) - z2) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, k);
                                SameJoint = 1;
                                break;
                            }
                        }
                        if (SameJoint == 0)
                        {
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(JH) == 1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(JH) == 0)
                                AssignJointCoordinates(JH, x2, y2, z2);
                            else if (TryTrimCreateEndpointJoint(JH, x2, y2, z2, out int trimJoint))
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, trimJoint);
                        }
                        // The shortened frame is finalized before the new beam is built from the
                        // saved end.
                        FinalizeFrameEndpointChange(any);
                        // The new beam runs from the side-2 pick to the saved second end, with
                        // both of its ends at the second joint's height BEGINZ rather than z1.
                        AAAX1 = XPoint[angI1];
                        AAAY1 = YPoint[angI1];
                        AAAZ1 = BEGINZ;
                        AAAX2 = BEGINX;
                        AAAY2 = BEGINY;
                        AAAZ2 = BEGINZ;
                        // Section, rotation angle and the GetFrameSecondary value are copied from
                        // the trimmed frame, so the added piece carries the same properties.
                        int SECName = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(any);
                        double BetaAngle = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(any);
                        int SecL = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondary(any);
                        addbeams(1, any, AAAX1, AAAY1, AAAZ1, AAAX2, AAAY2, AAAZ2, SECName, BetaAngle, SecL);
                    }
                }
            }
        }
    }
}
}
