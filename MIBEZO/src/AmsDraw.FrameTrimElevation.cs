/*
 * Trims one frame in the elevation view against the selected shell edges, other frames, and
 * selected drawing lines, circles, arcs, ellipses, elliptic arcs and region outlines. The frame's
 * display line is intersected with each of them. Each hit's display position, its distance to the
 * clicked point, and a side tag are kept in parallel arrays; the tag says whether the hit lies
 * nearer the frame's first end than the click does. The hit nearest the click on each side is
 * mapped back to model coordinates. Then one frame end moves there, or, with usable hits on both
 * sides, the frame is shortened and a new beam carries the far remainder. The intersection helpers
 * return results through shared members, so each result is read right after the call that sets it.
 */
using System;
using System.Linq;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// any is the frame number to trim. Both of its end joints and their coordinates are read
        /// before anything changes. If no hit is found on either side, the model is left as it was.
        /// </summary>
        public static void TrimFramesAnyE(int any)
        {
            // & evaluates both flags. The trim runs only while both are 0; otherwise the method
            // does nothing.
            if (Myglobals.IfAnalysis == 0 & Myglobals.StructureIsBlocked == 0)
            {
                // The result is cast to MainForm for every drawing-object lookup below, so a form
                // of any other type makes the cast throw.
                System.Windows.Forms.Form F = MainForm.TryGetMainForm();
                // Set to 1 further down once at least one hit has been recorded.
                int zzz = 0;
                // zz and zzzz keep the frame's original first and second joint numbers, even after
                // the frame's ends are reassigned later.
                int zz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(any);
                int zzzz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(any);
                // patt counts frames whose selected flag is 1. It is used only to size the hit
                // arrays.
                int patt = 0;
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                { if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(i) == 1) { patt = patt + 1; } }

                // npatt sums the point counts of selected shells, because each shell point starts
                // one closing edge that can produce a hit.
                int npatt = 0;
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); i++)
                { if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(i) == 1) { npatt = npatt + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i); } }


                // These arrays hold the ids of the selected lines, circles, arcs, ellipses,
                // elliptic arcs and regions from the form's elevation collections. Each id indexes
                // the matching object collection.
                int[] myvalueint1 = ((MainForm)F).IDE.Where(x => ((MainForm)F).LineObjectE[x].Selected == 1).ToArray();
                int[] myvalueint2 = ((MainForm)F).ID1E.Where(x => ((MainForm)F).CircleObjectE[x].Selected == 1).ToArray();
                int[] myvalueint3 = ((MainForm)F).ID2E.Where(x => ((MainForm)F).ArchObjectE[x].Selected == 1).ToArray();
                int[] myvalueint4 = ((MainForm)F).ID3E.Where(x => ((MainForm)F).EllipseObjectE[x].Selected == 1).ToArray();
                int[] myvalueint8 = ((MainForm)F).ID6E.Where(x => ((MainForm)F).ArchEllipseObjectE[x].Selected == 1).ToArray();
                int[] myvalueint5 = ((MainForm)F).ID5E.Where(x => ((MainForm)F).RegionObjectE[x].Selected == 1).ToArray();

                // Starts far below any real point count, so the first selected region sets the
                // maximum. With no regions selected it stays negative, but it is multiplied by a
                // zero count in the capacity sum.
                int max_pointnumber = -1000000;

                // The capacity reserves the largest point count for every selected region, so this
                // single maximum covers each of them.
                for (int i = 0; i < myvalueint5.Length; i++)
                {
                    int thisid = myvalueint5[i];
                    if (((MainForm)F).RegionObjectE[thisid].PointNumbers > max_pointnumber)
                    {
                        max_pointnumber = ((MainForm)F).RegionObjectE[thisid].PointNumbers;
                    }
                }

                // Upper bound on candidate hits, plus one spare slot so index 0 always exists.
                // Each source reserves slots: two per shell point, two per frame, line, circle or
                // arc, four per ellipse or elliptic arc, and two per region point.
                // Example: one four-point shell, two frames and three lines give 1 + 8 + 4 + 6 = 19 slots.
                int NumberOfSegments = 1 + (2 * npatt + 2 * patt +
                               2 * myvalueint1.Length +
                               2 * myvalueint2.Length +
                               2 * myvalueint3.Length +
                               4 * myvalueint4.Length +
                               4 * myvalueint8.Length +
                               2 * max_pointnumber * myvalueint5.Length);

                // These are parallel arrays indexed by hit number. Hold is the distance from the
                // clicked point; holdX and holdY are the hit in display elevation coordinates.
                double[] Hold = new double[NumberOfSegments];
                double[] holdX = new double[NumberOfSegments];
                double[] holdY = new double[NumberOfSegments];

                // Side tag per hit: 1 when the hit is strictly nearer the first end than the click
                // is, 2 otherwise. Unwritten slots stay 0, and the later side filters ignore them.
                int[] AnyPoint = new int[NumberOfSegments];

                double x1, y1, x2, y2, xjoin, yjoin, zjoin, xother, yother, zother, xjoinElev, yjoinElev, xotherElev, yotherElev, pointx_LS, pointy_LS, tempdist, minFramelength;
                int store;


                // The frame's two ends in display elevation coordinates. All intersection and
                // distance work happens in this 2D space.
                xjoinElev = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(zz);
                yjoinElev = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(zz);
                xotherElev = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(zzzz);
                yotherElev = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(zzzz);
                // Model coordinates of both ends. xother, yother and zother keep the original
                // second-end position, which the cut-both-sides case needs later.
                xjoin = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(zz);
                yjoin = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(zz);
                zjoin = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(zz);
                xother = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(zzzz);
                yother = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(zzzz);
                zother = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(zzzz);
                // The clicked point, taken from the form in the same display coordinates as the
                // hits.
                pointx_LS = ((MainForm)F).ClickedPointXFrame;
                pointy_LS = ((MainForm)F).ClickedPointYFrame;

                // The distance from the first end to the click is the threshold for the side tag.
                // Example: first end at (0,0) and click at (5,0) give 5. A hit at (3,0) is then
                // tagged 1, and a hit at (8,0) is tagged 2.
                minFramelength = Length2D(xjoinElev, yjoinElev, pointx_LS, pointy_LS);
                // store is the index of the last written hit. The value -1 means none yet, so the
                // first hit lands at index 0.
                store = -1;
                //Edges of Areas Selected

                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); i++)
                { if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                        {
                        // Each shell point p opens the edge from point p to point p + 1.
                        for (int p = 1; p <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i); p++)
                        {
                            int id1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(i, p);
                            int id2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(i, p + 1);
                                // The last point closes the outline back to point 1. For a
                                // four-point shell the edges are 1-2, 2-3, 3-4 and 4-1, which is
                                // two slots per point in the capacity.
                                if (p == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i)) { id2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(i, 1); }

                                x1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(id1);
                                y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(id1);
                                x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(id2);
                                y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(id2);
                                // Sets INTERSECTION, Xdouble and Ydouble. They are read
                                // immediately, because the next helper call overwrites them.
                                TwoLinesIntersection2DTrim(0, xjoinElev, yjoinElev, xotherElev, yotherElev, x1, y1, x2, y2);
                            if (INTERSECTION == 1)
                            {
                                // store advances before writing, so each hit takes the next free
                                // slot.
                                store = store + 1;
                                tempdist = Xdouble;
                                double tempdist2 = Ydouble;
                                holdX[store] = tempdist;
                                holdY[store] = tempdist2;
                                // Hold ranks hits by closeness to the click. That ranking later
                                // picks the cutting point on each side.
                                Hold[store] = Length2D(pointx_LS, pointy_LS, tempdist, tempdist2);
                                    // The tag compares the distance to the first end with
                                    // minFramelength. Strictly nearer gives 1; equal or farther
                                    // gives 2.
                                    double otherdist = Length2D(xjoinElev, yjoinElev, tempdist, tempdist2);
                                if (otherdist < minFramelength)
                                { AnyPoint[store] = 1; }
                                else
                                { AnyPoint[store] = 2; }
                            }

                        }
                    }
                }
                //Line of frame selected

                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                { if (IsFrameSelectedForExtend(i) & (i != any))
                        {
                        // Only frames that pass IsFrameSelectedForExtend and are not frame any
                        // take part, so the trimmed frame never cuts itself. Because & does not
                        // short-circuit, IsFrameSelectedForExtend is still evaluated for frame
                        // any.
                        int id1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                        int id2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i);

                            x1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(id1);
                            y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(id1);
                            x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(id2);
                            y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(id2);

                            // Frames use the same 0 mode as shell edges, and their hits go through
                            // the same record-and-tag steps.
                            TwoLinesIntersection2DTrim(0, xjoinElev, yjoinElev, xotherElev, yotherElev, x1, y1, x2, y2);
                        if (INTERSECTION == 1)
                        {
                            store = store + 1;
                            tempdist = Xdouble;
                            double tempdist2 = Ydouble;
                            holdX[store] = tempdist;
                            holdY[store] = tempdist2;
                            Hold[store] = Length2D(pointx_LS, pointy_LS, tempdist, tempdist2);
                                double otherdist = Length2D(xjoinElev, yjoinElev, tempdist, tempdist2);
                            if (otherdist < minFramelength)
                            { AnyPoint[store] = 1; }
                            else
                            { AnyPoint[store] = 2; }
                        }
                    }
                }

                //Lines of LINE selected¨

                for (int i = 0; i < myvalueint1.Length; i++)
                {
                    int myid = myvalueint1[i];
                    // Drawing lines store their elevation ends directly as X12d to Y22d, so no
                    // joint lookup is needed.
                    x1 = ((MainForm)F).LineObjectE[myid].X12d;
                    y1 = ((MainForm)F).LineObjectE[myid].Y12d;
                    x2 = ((MainForm)F).LineObjectE[myid].X22d;
                    y2 = ((MainForm)F).LineObjectE[myid].Y22d;
                    // Here 1 is passed as the first argument, unlike the 0 used for shell edges,
                    // frames and region edges.
                    TwoLinesIntersection2DTrim(1, xjoinElev, yjoinElev, xotherElev, yotherElev, x1, y1, x2, y2);
                    if (INTERSECTION == 1)
                    {
                        store = store + 1;
                        tempdist = Xdouble;
                        double tempdist2 = Ydouble;
                        holdX[store] = tempdist;
                        holdY[store] = tempdist2;
                        Hold[store] = Length2D(pointx_LS, pointy_LS, tempdist, tempdist2);
                        double otherdist = Length2D(xjoinElev, yjoinElev, tempdist, tempdist2);
                        if (otherdist < minFramelength)
                        { AnyPoint[store] = 1; }
                        else
                        { AnyPoint[store] = 2; }
                    }

                }
                //Circles Selected
                for (int i = 0; i < myvalueint2.Length; i++)
                {
                    int myid = myvalueint2[i];
                    // Circle centre in display coordinates.
                    double x12 = ((MainForm)F).CircleObjectE[myid].X2d;
                    double y12 = ((MainForm)F).CircleObjectE[myid].Y2d;
                    // The stored diameter is halved and then scaled by Zoomelev to give the
                    // display radius. For example, a diameter of 4 at zoom 10 gives a radius of
                    // 20.
                    double mydiameter = ((MainForm)F).CircleObjectE[myid].Diameter / 2 * Myglobals.Zoomelev;
                    // Return code 1, 11 or 12 means one usable hit, 2 means two hits, and any
                    // other value records nothing. The points come back in intersection1 and
                    // intersection2.
                    int wherex = LineCircleIntersection2DTrim(x12, y12, mydiameter, xjoinElev, yjoinElev, xotherElev, yotherElev);
                    if (wherex == 1 | wherex == 11 | wherex == 12)
                    {
                        double x21a = 0, y21a = 0;
                        // Codes 1 and 11 take intersection1; code 12 takes intersection2.
                        if (wherex == 1 | wherex == 11) { x21a = intersection1.X; y21a = intersection1.Y; }
                        if (wherex == 12) { x21a = intersection2.X; y21a = intersection2.Y; }
                        store = store + 1;
                        holdX[store] = x21a;
                        holdY[store] = y21a;
                        Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                            double xzdist = Length2D(xjoinElev, yjoinElev, x21a, y21a);
                        if (xzdist < minFramelength)
                        { AnyPoint[store] = 1; }
                        else
                        { AnyPoint[store] = 2; }
                    }
                    // With two hits, what gets recorded depends on whether the click lies inside
                    // the circle.
                    if (wherex == 2)
                    {
                        double x21a = 0, y21a = 0;
                        double thedistnn = Length2D(pointx_LS, pointy_LS, x12, y12);
                        // Click inside the circle: both hits are recorded, which uses two slots,
                        // with the one nearer the first end tagged 1 and the other tagged 2.
                        if (thedistnn < mydiameter)
                        {
                            double distxx = Length2D(xjoinElev, yjoinElev, intersection1.X, intersection1.Y);
                            double distyy = Length2D(xjoinElev, yjoinElev, intersection2.X, intersection2.Y);
                            // Example: first end at (0,0) with hits at (2,0) and (6,0) gives
                            // distxx 2 and distyy 6, so (2,0) is tagged 1 and (6,0) is tagged 2.
                            // On this path the tags come from the hits' order, not from
                            // minFramelength, and a tie tags intersection1 as 2.
                            if (distyy > distxx)
                            {
                                x21a = intersection1.X; y21a = intersection1.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 1;
                                x21a = intersection2.X; y21a = intersection2.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 2;
                            }
                            else
                            {
                                x21a = intersection1.X; y21a = intersection1.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 2;
                                x21a = intersection2.X; y21a = intersection2.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 1;
                            }
                        }
                        else
                        {
                            // Click outside the circle: only the hit nearer the click is recorded,
                            // tagged against minFramelength like a single hit. On a tie
                            // intersection2 is taken.
                            double thedist1 = Length2D(pointx_LS, pointy_LS, intersection1.X, intersection1.Y);
                            double thedist2 = Length2D(pointx_LS, pointy_LS, intersection2.X, intersection2.Y);
                            store = store + 1;
                            if (thedist2 > thedist1)
                            {
                                x21a = intersection1.X;
                                y21a = intersection1.Y;
                            }
                            else
                            {
                                x21a = intersection2.X;
                                y21a = intersection2.Y;
                            }
                            holdX[store] = x21a;
                            holdY[store] = y21a;
                            Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                double xzdist = Length2D(xjoinElev, yjoinElev, x21a, y21a);
                            if (xzdist < minFramelength)
                            { AnyPoint[store] = 1; }
                            else
                            { AnyPoint[store] = 2; }
                        }
                    }
                }

                //Arch Selected

                for (int i = 0; i < myvalueint3.Length; i++)
                {
                    int myid = myvalueint3[i];
                    double x12 = ((MainForm)F).ArchObjectE[myid].X2d;
                    double y12 = ((MainForm)F).ArchObjectE[myid].Y2d;
                    // The arc's radius is derived and zoom-scaled the same way as the circle's.
                    double mydiameter12 = ((MainForm)F).ArchObjectE[myid].Diameter / 2 * Myglobals.Zoomelev;
                    double startangle = ((MainForm)F).ArchObjectE[myid].Angle1;
                    double theangle = ((MainForm)F).ArchObjectE[myid].Angle2;
                    // Angle2 is added to Angle1 as the sweep, and the sum is wrapped once. Start
                    // 300 with sweep 90 gives 390, which is stored as 30; a sum of 720 or more
                    // stays at 360 or above.
                    double endangle = startangle + theangle;
                    if (endangle >= 360) endangle = endangle - 360;
                    // Besides the centre and radius, the helper gets the start and end angles. Its
                    // return codes are handled exactly as for circles.
                    int wherex2 = LineArchIntersection2DTrim(1, x12, y12, mydiameter12, startangle, endangle, xjoinElev, yjoinElev, xotherElev, yotherElev);
                    if (wherex2 == 1 | wherex2 == 11 | wherex2 == 12)
                    {
                        double x21a = 0, y21a = 0;
                        if (wherex2 == 1 | wherex2 == 11) { x21a = intersection1.X; y21a = intersection1.Y; }
                        if (wherex2 == 12) { x21a = intersection2.X; y21a = intersection2.Y; }
                        store = store + 1;
                        holdX[store] = x21a;
                        holdY[store] = y21a;
                        Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                            double xzdist = Length2D(xjoinElev, yjoinElev, x21a, y21a);
                        if (xzdist < minFramelength)
                        { AnyPoint[store] = 1; }
                        else
                        { AnyPoint[store] = 2; }
                    }
                    // Two arc hits follow the same inside/outside rule as two circle hits.
                    if (wherex2 == 2)
                    {
                        double x21a = 0, y21a = 0;
                        double thedistnn = Length2D(pointx_LS, pointy_LS, x12, y12);
                        // The inside test uses the full circle through the arc, not just the arc's
                        // sector.
                        if (thedistnn < mydiameter12)
                        {
                            double distxx = Length2D(xjoinElev, yjoinElev, intersection1.X, intersection1.Y);
                            double distyy = Length2D(xjoinElev, yjoinElev, intersection2.X, intersection2.Y);
                            if (distyy > distxx)
                            {
                                x21a = intersection1.X; y21a = intersection1.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 1;
                                x21a = intersection2.X; y21a = intersection2.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 2;
                            }
                            else
                            {
                                x21a = intersection1.X; y21a = intersection1.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 2;
                                x21a = intersection2.X; y21a = intersection2.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 1;
                            }
                        }
                        else
                        {
                            double thedist1 = Length2D(pointx_LS, pointy_LS, intersection1.X, intersection1.Y);
                            double thedist2 = Length2D(pointx_LS, pointy_LS, intersection2.X, intersection2.Y);
                            store = store + 1;
                            if (thedist2 > thedist1)
                            {
                                x21a = intersection1.X;
                                y21a = intersection1.Y;
                            }
                            else
                            {
                                x21a = intersection2.X;
                                y21a = intersection2.Y;
                            }
                            holdX[store] = x21a;
                            holdY[store] = y21a;
                            Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                double xzdist = Length2D(xjoinElev, yjoinElev, x21a, y21a);
                            if (xzdist < minFramelength)
                            { AnyPoint[store] = 1; }
                            else
                            { AnyPoint[store] = 2; }
                        }
                    }
                }

                //Ellipses selected

                for (int i = 0; i < myvalueint4.Length; i++)
                {
                    int myid = myvalueint4[i];
                    double x12 = ((MainForm)F).EllipseObjectE[myid].X2d;
                    double y12 = ((MainForm)F).EllipseObjectE[myid].Y2d;
                    // Both semi-axes are halved and zoom-scaled like the circle's radius.
                    double Diameter1_2 = ((MainForm)F).EllipseObjectE[myid].Diameter1 / 2 * Myglobals.Zoomelev;
                    double Diameter2_2 = ((MainForm)F).EllipseObjectE[myid].Diameter2 / 2 * Myglobals.Zoomelev;
                    // The stored rotation is negated before it is passed to both ellipse helpers.
                    double MyAngle = -((MainForm)F).EllipseObjectE[myid].RotatedAngle;
                    // Return codes mean the same as for circles and lead to the same recording
                    // paths.
                    int wherex = LineEllipseIntersections2DTrim(1, x12, y12, Diameter1_2, Diameter2_2, MyAngle, xjoinElev, yjoinElev, xotherElev, yotherElev);
                    if (wherex == 1 | wherex == 11 | wherex == 12)
                    {
                        double x21a = 0, y21a = 0;
                        if (wherex == 1 | wherex == 11) { x21a = intersection1.X; y21a = intersection1.Y; }
                        if (wherex == 12) { x21a = intersection2.X; y21a = intersection2.Y; }
                        store = store + 1;
                        holdX[store] = x21a;
                        holdY[store] = y21a;
                        Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                            double xzdist = Length2D(xjoinElev, yjoinElev, x21a, y21a);
                        if (xzdist < minFramelength)
                        { AnyPoint[store] = 1; }
                        else
                        { AnyPoint[store] = 2; }
                    }
                    if (wherex == 2)
                    {
                        double x21a = 0, y21a = 0;
                        // A return of 1 from CheckIfPointInEllipse2D plays the role of the
                        // circle's radius test. Any other value takes the keep-the-nearest-hit
                        // path.
                        int where = CheckIfPointInEllipse2D(x12, y12, Diameter1_2, Diameter2_2, MyAngle, pointx_LS, pointy_LS);
                        if (where == 1)
                        {
                            double distxx = Length2D(xjoinElev, yjoinElev, intersection1.X, intersection1.Y);
                            double distyy = Length2D(xjoinElev, yjoinElev, intersection2.X, intersection2.Y);
                            if (distyy > distxx)
                            {
                                x21a = intersection1.X; y21a = intersection1.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 1;
                                x21a = intersection2.X; y21a = intersection2.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 2;
                            }
                            else
                            {
                                x21a = intersection1.X; y21a = intersection1.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 2;
                                x21a = intersection2.X; y21a = intersection2.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 1;
                            }
                        }
                        else
                        {
                            double thedist1 = Length2D(pointx_LS, pointy_LS, intersection1.X, intersection1.Y);
                            double thedist2 = Length2D(pointx_LS, pointy_LS, intersection2.X, intersection2.Y);
                            store = store + 1;
                            if (thedist2 > thedist1)
                            {
                                x21a = intersection1.X;
                                y21a = intersection1.Y;
                            }
                            else
                            {
                                x21a = intersection2.X;
                                y21a = intersection2.Y;
                            }
                            holdX[store] = x21a;
                            holdY[store] = y21a;
                            Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                double xzdist = Length2D(xjoinElev, yjoinElev, x21a, y21a);
                            if (xzdist < minFramelength)
                            { AnyPoint[store] = 1; }
                            else
                            { AnyPoint[store] = 2; }
                        }
                    }
                }

                //Arch Ellipses seleted

                for (int i = 0; i < myvalueint8.Length; i++)
                {
                    int myid = myvalueint8[i];
                    double x12 = ((MainForm)F).ArchEllipseObjectE[myid].X2d;
                    double y12 = ((MainForm)F).ArchEllipseObjectE[myid].Y2d;
                    // Elliptic arcs combine the ellipse's scaled axes and negated rotation with
                    // the arc's once-wrapped end angle.
                    double Diameter1_2 = ((MainForm)F).ArchEllipseObjectE[myid].Diameter1 / 2 *Myglobals.Zoomelev;
                    double Diameter2_2 = ((MainForm)F).ArchEllipseObjectE[myid].Diameter2 / 2 * Myglobals.Zoomelev;
                    double startangle = ((MainForm)F).ArchEllipseObjectE[myid].Angle1;
                    double theangle = ((MainForm)F).ArchEllipseObjectE[myid].Angle2;
                    double MyAngle = -((MainForm)F).ArchEllipseObjectE[myid].RotatedAngle;
                    double endangle = startangle+theangle;
                    if (endangle >= 360) endangle = endangle - 360;
                    // Its return codes are read the same way as for the other curves; the helper
                    // also takes the start and end angles.
                    int wherex = LineArchEllipseIntersections2DTrim(1, x12, y12, Diameter1_2, Diameter2_2, MyAngle, startangle, endangle, xjoinElev, yjoinElev, xotherElev, yotherElev);
                    if (wherex == 1 | wherex == 11 | wherex == 12)
                    {
                        double x21a = 0, y21a = 0;
                        if (wherex == 1 | wherex == 11) { x21a = intersection1.X; y21a = intersection1.Y; }
                        if (wherex == 12) { x21a = intersection2.X; y21a = intersection2.Y; }
                        store = store + 1;
                        holdX[store] = x21a;
                        holdY[store] = y21a;
                        Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                        double xzdist = Length2D(xjoinElev, yjoinElev, x21a, y21a);
                        if (xzdist < minFramelength)
                        { AnyPoint[store] = 1; }
                        else
                        { AnyPoint[store] = 2; }
                    }
                    if (wherex == 2)
                    {
                        double x21a = 0, y21a = 0;
                        // The inside test uses the whole ellipse, not just the arc's part of it.
                        int where = CheckIfPointInEllipse2D(x12, y12, Diameter1_2, Diameter2_2, MyAngle, pointx_LS, pointy_LS);
                        if (where == 1)
                        {
                            double distxx = Length2D(xjoinElev, yjoinElev, intersection1.X, intersection1.Y);
                            double distyy = Length2D(xjoinElev, yjoinElev, intersection2.X, intersection2.Y);
                            if (distyy > distxx)
                            {
                                x21a = intersection1.X; y21a = intersection1.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 1;
                                x21a = intersection2.X; y21a = intersection2.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 2;
                            }
                            else
                            {
                                x21a = intersection1.X; y21a = intersection1.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 2;
                                x21a = intersection2.X; y21a = intersection2.Y;
                                store = store + 1;
                                holdX[store] = x21a;
                                holdY[store] = y21a;
                                Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                AnyPoint[store] = 1;
                            }
                        }
                        else
                        {
                            double thedist1 = Length2D(pointx_LS, pointy_LS, intersection1.X, intersection1.Y);
                            double thedist2 = Length2D(pointx_LS, pointy_LS, intersection2.X, intersection2.Y);
                            store = store + 1;
                            if (thedist2 > thedist1)
                            {
                                x21a = intersection1.X;
                                y21a = intersection1.Y;
                            }
                            else
                            {
                                x21a = intersection2.X;
                                y21a = intersection2.Y;
                            }
                            holdX[store] = x21a;
                            holdY[store] = y21a;
                            Hold[store] = Length2D(pointx_LS, pointy_LS, x21a, y21a);
                                double xzdist = Length2D(xjoinElev, yjoinElev, x21a, y21a);
                            if (xzdist < minFramelength)
                            { AnyPoint[store] = 1; }
                            else
                            { AnyPoint[store] = 2; }
                        }
                    }
                }

                //Lines of Regions selected¨
                for (int i = 0; i < myvalueint5.Length; i++)
                {
                    int myid = myvalueint5[i];
                    // Region points are 1-based, and each point starts one edge. This matches the
                    // two slots per point reserved through max_pointnumber.
                    for (int w = 1; w <= ((MainForm)F).RegionObjectE[myid].PointNumbers; w++)
                    {
                        double x12 = ((MainForm)F).RegionObjectE[myid].X2d[w];
                        double y12 = ((MainForm)F).RegionObjectE[myid].Y2d[w];
                        double X22 = ((MainForm)F).RegionObjectE[myid].X2d[w + 1];
                        double Y22 = ((MainForm)F).RegionObjectE[myid].Y2d[w + 1];
                        // The last point closes the outline back to point 1. X2d[w + 1] and Y2d[w
                        // + 1] are read before this override, so on the last edge index
                        // PointNumbers + 1 is read as well.
                        if (w == ((MainForm)F).RegionObjectE[myid].PointNumbers)
                        {
                            X22 = ((MainForm)F).RegionObjectE[myid].X2d[1];
                            Y22 = ((MainForm)F).RegionObjectE[myid].Y2d[1];
                        }        
                        // Region edges use mode 0, like shell edges and frames.
                        TwoLinesIntersection2DTrim(0, xjoinElev, yjoinElev, xotherElev, yotherElev, x12, y12, X22, Y22);
                        if (INTERSECTION == 1)
                        {
                            store = store + 1;
                            tempdist = Xdouble;
                            double tempdist2 = Ydouble;
                            holdX[store] = tempdist;
                            holdY[store] = tempdist2;
                            Hold[store] = Length2D(pointx_LS, pointy_LS, tempdist, tempdist2);
                                double xzdist = Length2D(xjoinElev, yjoinElev, tempdist, tempdist2);
                                if (xzdist < minFramelength)
                                { AnyPoint[store] = 1; }
                                else
                                { AnyPoint[store] = 2; }
                        }
                    }
                }
                // Turns the last-written index into a hit count, so no hits leaves 0.
                store = store + 1;
                if (store > 0)
                    zzz = 1;
                // Indices 0 to store - 1 cover exactly the written hits. They are then split by
                // side tag.
                int[] myvalue = Enumerable.Range(0, store).ToArray();
                int[] myvalue11 = myvalue.Where(x => AnyPoint[x] == 1).ToArray();
                int[] myvalue12 = myvalue.Where(x => AnyPoint[x] == 2).ToArray();
                // my11 and my12 count the hits on each side, and their zero/non-zero pattern picks
                // the trim case below.
                int my11 = myvalue11.Length;

                int my12 = myvalue12.Length;
                // Finds the hit nearest the click on side 1. Hits 1,000,000 or more away are never
                // chosen, and an empty side leaves its index at 0.
                double mind = 1000000.0;
                int where11 = 0;
                for (int j = 0; j < my11; j++)
                {
                    int newind = myvalue11[j];
                    if (Hold[newind] < mind) { mind = Hold[newind]; where11 = newind; }
                }

                // Reset before the side-2 search so the two searches are independent.
                mind = 1000000.0; int where12 = 0;
                for (int j = 0; j < my12; j++)
                {
                    int newind = myvalue12[j];
                    if (Hold[newind] < mind) { mind = Hold[newind]; where12 = newind; }
                }
                // getRealFromElevationPoint puts the model point for a display point into Xdouble,
                // Ydouble and Zdouble, so they are copied before the second call. Both sides are
                // converted even when one is empty; that side reads slot 0, which exists thanks to
                // the spare slot in the capacity.
                getRealFromElevationPoint(holdX[where11], holdY[where11]);
                double xxx1 = Xdouble;
                double yyy1 = Ydouble;
                double zzz1 = Zdouble;
                getRealFromElevationPoint(holdX[where12], holdY[where12]);
                double xxx2 = Xdouble;
                double yyy2 = Ydouble;
                double zzz2 = Zdouble;

                // Hits only nearer the first end than the click: the first end stays and the
                // second end moves back to the nearest such hit. This removes the piece that
                // contains the click.
                if (my11 != 0 & my12 == 0)
                {

                    // Skipped when that hit lies within 0.001 of the first end, which would leave
                    // a frame of almost no length.
                    double mymindistance = Length2D(xjoinElev, yjoinElev, holdX[where11], holdY[where11]);
                    if (mymindistance > 0.001)
                    {
                        // xother, yother and zother now hold the new model position for the second
                        // end.
                        xother = xxx1;
                        yother = yyy1;
                        zother = zzz1;
                        int dummyindex = 0;
                        // Looks for an existing joint that matches in each of X, Y and Z within
                        // 0.001, and reuses the first match found.
                        for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); j++)
                        {
                            if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j) - xother) <= 0.001 &
                                  Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j) - yother) <= 0.001 &
                                  Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j) - zother) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, j);
                                dummyindex = 1;
                                break;
                            }
                        }
                        // With no matching joint, the old second joint is moved if frame any is
                        // its only beam and no shell uses it; otherwise a new joint is requested.
                        if (dummyindex == 0)
                        {
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(zzzz)== 1 &
                                   MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(zzzz) == 0)
                            {
                                // Moving the joint in place is limited to this case, where no
                                // other beam or shell depends on it.
                                AssignJointCoordinates(zzzz, xother, yother, zother);
                            }
                            else
                            {
                                int RETVALUE;
                                // The frame's second end is reassigned only if joint creation
                                // succeeds. Otherwise the frame keeps its old second joint.
                                if (TryTrimCreateEndpointJoint(zzzz, xother, yother, zother, out RETVALUE))
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, RETVALUE);
                            }
                        }
                        // Runs after whichever of the three endpoint paths was taken, including a
                        // failed joint creation.
                        FinalizeFrameEndpointChange(any);
                    }
                }
                // Mirror case with hits only at or beyond the click's distance: the first end
                // moves forward to the nearest such hit, and the second end stays.
                if (my11 == 0 & my12 != 0)
                {
                    // Here the near-zero guard is measured from the second end, the one that stays
                    // in place.
                    double mymindistance = Length2D(xotherElev, yotherElev, holdX[where12], holdY[where12]);
                    if (mymindistance > 0.001)
                    {
                        // xjoin, yjoin and zjoin now hold the new model position for the first
                        // end.
                        xjoin = xxx2;
                        yjoin = yyy2;
                        zjoin = zzz2;
                        int dummyindex = 0;
                        // Uses the same per-axis 0.001 match as for the second end; the first
                        // match wins.
                        for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); j++)
                        {
                            if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j) - xjoin) <= 0.001 &
                                Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j) - yjoin) <= 0.001 &
                                Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j) - zjoin) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(any,j);
                                dummyindex = 1;
                                break;
                            }
                        }
                        if (dummyindex == 0)
                        {

                            // The move-in-place rule from the other case is applied to the first
                            // joint zz.
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(zz) == 1 &
                                     MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(zz) == 0)
                            {
                                AssignJointCoordinates(zz, xjoin, yjoin, zjoin);
                            }
                            else
                            {
                                int RETVALUE;
                                // The first end is reassigned only if a new joint was actually
                                // created.
                                if (TryTrimCreateEndpointJoint(zz, xjoin, yjoin, zjoin, out RETVALUE))
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(any,RETVALUE);
                            }
                        }
                        FinalizeFrameEndpointChange(any);
                    }
                }
                // Hits on both sides: which ends move depends on whether each chosen hit already
                // sits on its own end.
                if (my11 != 0 & my12 != 0)
                {

                    // mymindistance measures the side-1 hit from the first end, and mymindistance2
                    // measures the side-2 hit from the second end.
                    double mymindistance = Length2D(xjoinElev, yjoinElev, holdX[where11], holdY[where11]);
                    double mymindistance2 = Length2D(xotherElev, yotherElev, holdX[where12], holdY[where12]);

                    //Cutting one side

                    if (mymindistance > 0.001 & mymindistance2 < 0.001)
                    {
                        // The side-2 hit already sits on the second end, so only the second end is
                        // trimmed back to the side-1 hit, as in the side-1-only case. A distance
                        // of exactly 0.001 fits neither one-sided test, and both distances below
                        // 0.001 change nothing.
                        xother = xxx1;
                        yother = yyy1;
                        zother = zzz1;
                        int dummyindex = 0;
                        for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); j++)
                        {
                            if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j) - xother) <= 0.001 &
                                    Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j) - yother) <= 0.001 &
                                    Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j) - zother) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, j);
                                dummyindex = 1;
                                break;
                            }
                        }
                        if (dummyindex == 0)
                        {
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(zzzz) == 1 &
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(zzzz) == 0)
                            {
                                AssignJointCoordinates(zzzz, xother, yother, zother);
                            }
                            else
                            {
                                int RETVALUE;
                                if (TryTrimCreateEndpointJoint(zzzz, xother, yother, zother, out RETVALUE))
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, RETVALUE);
                            }
                        }
                        FinalizeFrameEndpointChange(any);
                    }
                    if (mymindistance2 > 0.001 & mymindistance < 0.001)
                    {
                        // The side-1 hit already sits on the first end, so only the first end
                        // moves to the side-2 hit.
                        xjoin = xxx2;
                        yjoin = yyy2;
                        zjoin = zzz2;
                        int dummyindex = 0;
                        for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); j++)
                        {
                            if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j) - xjoin) <= 0.001 &
                                    Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j) - yjoin) <= 0.001 &
                                    Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j) - zjoin) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(any, j);
                                dummyindex = 1;
                                break;
                            }
                        }
                        if (dummyindex == 0)
                        {

                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(zz) == 1 &
                                     MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(zz) == 0)
                            {
                                AssignJointCoordinates(zz, xjoin, yjoin, zjoin);
                            }
                            else
                            {
                                int RETVALUE;
                                if (TryTrimCreateEndpointJoint(zz, xjoin, yjoin, zjoin, out RETVALUE))
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(any, RETVALUE);
                            }
                        }
                        FinalizeFrameEndpointChange(any);
                    }

                    //Cutting both sides

                    if (mymindistance > 0.001 & mymindistance2 > 0.001)
                    {
                        // Both hits lie away from their ends, so the middle piece around the click
                        // is removed. The original second-end model position is saved first,
                        // because xother, yother and zother are overwritten in step one.
                        double minixxother = xother;
                        double miniyyother = yother;
                        double minizzother = zother;
                        // Step one shortens frame any so that its second end sits at the side-1
                        // hit.
                        xother = xxx1;
                        yother = yyy1;
                        zother = zzz1;
                        int dummyindex = 0;
                        for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); j++)
                        {
                            if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j) - xother) <= 0.001 &
                                    Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j) - yother) <= 0.001 &
                                    Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j) - zother) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, j);
                                dummyindex = 1;
                                break;
                            }
                        }
                        if (dummyindex == 0)
                        {
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(zzzz) == 1 &
                                     MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(zzzz) == 0)
                            {
                                AssignJointCoordinates(zzzz, xother, yother, zother);
                            }
                            else
                            {
                                int RETVALUE;
                                if (TryTrimCreateEndpointJoint(zzzz, xother, yother, zother, out RETVALUE))
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(any, RETVALUE);
                            }
                        }
                        // Finalises frame any's new second end before the remainder beam is added.
                        FinalizeFrameEndpointChange(any);

                        // Step two: the remainder runs from the side-2 hit to the saved original
                        // second end.
                        xjoin = xxx2;
                        yjoin = yyy2;
                        zjoin = zzz2;
                        // Restores the original second-end coordinates that were saved before step
                        // one.
                        xother = minixxother;
                        yother = miniyyother;
                        zother = minizzother;

                        // addbeams adds the remainder as a new beam with frame any's section,
                        // rotation and secondary value. Example in elevation: ends at (0,0) and
                        // (10,0) with hits at (3,0) and (8,0) leave frame any from 0 to 3 and add
                        // a beam from 8 to 10.
                        addbeams(1, any, xjoin, yjoin, zjoin, xother, yother, zother,
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(any),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(any),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondary(any));
                    }
                }
            }
        }
    }
}
