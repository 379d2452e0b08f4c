/*
 * Splits each type-1 shell into smaller panels along the beams at its level, or re-adds it whole
 * through addDefShell when it is not split. For each such shell, it gathers the beams at the
 * shell's level that pass DivBeamNearSlab, cuts them at their mutual crossings, cuts the shell
 * edges where those pieces cross them, and adds the pieces whose ends are work points or lie
 * inside the shell. It then walks from every work point around its neighbours, ordered by angle,
 * to trace closed polygons, and keeps each new non-sliver polygon with its area and centroid. The
 * large scratch arrays are allocated once and reused for every shell, with per-shell counters
 * reset at the top of each pass. Slab.SelectedToDraw is changed per shell before adding panels and
 * restored at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ETABSv1;
using MIBEZO.Core.Model;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        // Divides every general shell along the beam layout at its level into
        // smaller shells.
        private void DivideShellsByBeams()
        {
            // Saved here because the panel loop sets Slab.SelectedToDraw to each split shell's
            // section; the saved value is put back after all shells are processed.
            int TempSelectedToDrawSlab = Slab.SelectedToDraw;
            // Work point coordinates, used from index 1 up to countNumber; entries above the
            // current shell's count may still hold values from an earlier shell.
            double[] PointXTemp = new double[10000];
            double[] PointYTemp = new double[10000];
            // Work line ends, used from index 1 up to lineCount for the current shell; the four
            // arrays stay in step by index.
            double[] tempLineX1 = new double[10000];
            double[] tempLineY1 = new double[10000];
            double[] tempLineX2 = new double[10000];
            double[] tempLineY2 = new double[10000];
            // Index 0 holds the original outline's count, nJoints + 1, because outlines and panels
            // repeat their first joint as a closing entry.
            int[] workLineNodeCount = new int[10000];  // number of joints per generated mini panel
            int[] workLineNode1 = new int[10000];      // first point index of a work line
            int[] workLineNode2 = new int[10000];      // second point index of a work line
            // Row 0 holds the original shell outline, and rows 1 to plateCount hold traced panels;
            // the second dimension, PreCheckMaxCases, bounds the joints stored per polygon.
            double[,] SolvedPlateX = new double[10000, PreCheckMaxCases];  // x coordinates of generated panel joints
            double[,] SolvedPlateY = new double[10000, PreCheckMaxCases];  // y coordinates of generated panel joints
            // Index 0 is filled with the whole shell's area and centre, so the duplicate test also
            // rejects a traced polygon that equals the whole shell.
            double[] PlateArea = new double[10000];                        // areas of generated mini panels
            double[] PlateCenterX = new double[10000];                     // center-of-gravity x
            double[] PlateCenterY = new double[10000];                     // center-of-gravity y
            // Union segments from all selected beams, 1-based and counted by count; sized ten
            // times the other buffers because each beam can yield several pieces.
            double[] xLines1 = new double[100000];                         // union segment start x
            double[] yLines1 = new double[100000];                         // union segment start y
            double[] xLines2 = new double[100000];                         // union segment end x
            double[] yLines2 = new double[100000];                         // union segment end y


            // Shells are numbered from 1; the count is read again from the bridge on each pass of
            // the loop.
            for (int shellID = 1; shellID <= Core.Model.StructuralModelAnalysisBridge.GetShellCount(); shellID++)
            {

                // Only shells of type 1 are divided; other shells are left as they are.
                if (Core.Model.StructuralModelAnalysisBridge.GetShellType(shellID) == 1)
                {

                    // Number of panels traced for this shell; it stays 0 when the density check
                    // fails, which sends the shell to addDefShell at the end.
                    int plateCount = 0;
                    // A single tolerance, used per coordinate: two points match when both their x
                    // and their y differ by at most dtemp.
                    double dtemp = TcAbsFloorN; // distance below which two points are taken as one
                    double s1 = 0;        // line start joint x
                    double s2 = 0;        // line start joint y
                    double s3 = 0;        // line end joint x
                    double s4 = 0;        // line end joint y
                    double xx1 = 0;       // other line start x
                    double yy1 = 0;       // other line start y
                    double xx2 = 0;       // other line end x
                    double yy2 = 0;       // other line end y
                    double xlength3 = 0;  // intersection point distance from line start
                    double centerx = 0;   // x temp
                    double centery = 0;   // y temp
                    double centerx2 = 0;  // second x temp
                    double centery2 = 0;  // second y temp
                    int countelements = 0; // number of extra points on the current shell edge
                    int linenode1 = 0;    // line first node (temp)
                    int linenode2 = 0;    // line second node (temp)
                    int count = 0;        // number of union segments per shell
                    int nextNode = 0;     // number of points visible from the current point
                    int nextLine = 0;     // position of the current point in the rotated neighbour list
                    int countjoints1 = 0; // number of joints of the polygon being traced

                    // find beams at the shell's level that lie near the shell
                    double checkz1 = Math.Round(JointZReal[Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shellID, 1)], rounding);
                    // The level is the rounded z of the shell's first joint, and a beam qualifies
                    // when its rounded first-joint z equals it; the second joint's z is not
                    // compared.
                    List<int> selectedbeams = new List<int>();
                    for (int bl = 1; bl <= FrameNumber; bl++)
                    {
                        // Only frames with LegacyType 1 are candidates; the code marks these as
                        // beams.
                        if (FrameElement[bl].LegacyType == 1) // beam element
                        {
                            // Both conditions must hold; DivBeamNearSlab is asked only after the
                            // level test passes, because && stops at the first false operand.
                            if (Math.Round(JointZReal[FrameElement[bl].FirstJoint], rounding) == checkz1 && DivBeamNearSlab(shellID, bl))
                            {
                                selectedbeams.Add(bl);
                            }
                        }
                    }
                    // Index into selectedbeams; each beam is cut only at crossings with the other
                    // selected beams, not at the shell edges.
                    int bs = 0;
                    // split every selected beam at its intersections with the other selected beams
                    while (bs < selectedbeams.Count)
                    {
                        // Endpoint coordinates are rounded to the model's rounding digits, so
                        // joints that differ only below that precision compare equal later.
                        int cs1 = selectedbeams[bs];
                        linenode1 = FrameElement[cs1].FirstJoint;
                        s1 = Math.Round(JointXReal[linenode1], rounding);
                        s2 = Math.Round(JointYReal[linenode1], rounding);
                        linenode2 = FrameElement[cs1].SecondJoint;
                        s3 = Math.Round(JointXReal[linenode2], rounding);
                        s4 = Math.Round(JointYReal[linenode2], rounding);
                        // get part lengths info for sorting based on distance
                        double[] PartLength = new double[PreCheckMaxCases];
                        // Crossing count for the current beam; PartLength, plx and ply are used
                        // from index 1, so at most PreCheckMaxCases - 1 crossings fit.
                        int plc = 0;
                        double[] plx = new double[PreCheckMaxCases];
                        double[] ply = new double[PreCheckMaxCases];

                        // Every other selected beam is tested against the current one; the pair is
                        // tested again when the other beam's turn comes, which cuts that beam too.
                        for (int mm = 0; mm < selectedbeams.Count; mm++)
                        {
                            int cs2 = selectedbeams[mm];
                            if (cs2 != cs1)
                            {
                                linenode1 = FrameElement[cs2].FirstJoint;
                                xx1 = Math.Round(JointXReal[linenode1], rounding);
                                yy1 = Math.Round(JointYReal[linenode1], rounding);
                                linenode2 = FrameElement[cs2].SecondJoint;
                                xx2 = Math.Round(JointXReal[linenode2], rounding);
                                yy2 = Math.Round(JointYReal[linenode2], rounding);
                                // A cheap bounding-box reject with a 0.01 margin; the exact
                                // intersection call is made only when the two boxes overlap or
                                // come within 0.01 of each other.
                                if (
                                        // bounding boxes of the two beams overlap
                                        !(Math.Max(xx1, xx2) < Math.Min(s1, s3) - 0.01 ||
                                        Math.Min(xx1, xx2) > Math.Max(s1, s3) + 0.01 ||
                                        Math.Max(yy1, yy2) < Math.Min(s2, s4) - 0.01 ||
                                        Math.Min(yy1, yy2) > Math.Max(s2, s4) + 0.01))
                                {
                                    // The call leaves its result in AmsDraw.INTERSECTION,
                                    // AmsDraw.Xdouble and AmsDraw.Ydouble, so these must be read
                                    // before the next AmsDraw call replaces them.
                                    AmsDraw.TwoLinesIntersection2DTrim(4, s1, s2, s3, s4, xx1, yy1, xx2, yy2);
                                    if (AmsDraw.INTERSECTION == 1)
                                    {
                                        // Distance from the beam's start joint, used as the sort
                                        // key. For a beam from (0,0) to (10,0) crossed at x = 6
                                        // and then at x = 3, the keys are 6 and 3.
                                        xlength3 = Math.Round(Math.Sqrt(Math.Pow(AmsDraw.Xdouble - s1, 2) + Math.Pow(AmsDraw.Ydouble - s2, 2)), rounding);
                                        bool recorded = false;
                                        // Points on one straight beam that lie at the same
                                        // distance from its start are the same point, so a
                                        // distance within TcAbsFloorN of a recorded one marks a
                                        // repeat crossing, for example where three beams meet.
                                        for (int pl = 1; pl <= plc; pl++)
                                        {
                                            // check if the distance between that intersection point of another element
                                            // and this element's start node, has already been recorded or not
                                            if (Math.Abs(PartLength[pl] - xlength3) <= TcAbsFloorN)
                                            {
                                                recorded = true;
                                                break;
                                            }
                                        }
                                        if (!recorded)
                                        {
                                            plc = plc + 1;
                                            PartLength[plc] = xlength3;
                                            plx[plc] = Math.Round(AmsDraw.Xdouble, rounding);
                                            ply[plc] = Math.Round(AmsDraw.Ydouble, rounding);
                                        }
                                    }
                                }
                            }
                        }
                        // With no crossings the beam passes into the segment list unchanged, as
                        // one segment from its first joint to its second.
                        if (plc == 0)
                        {
                            // no intersection point: save the whole beam as a single union segment
                            count = count + 1;
                            xLines1[count] = s1;          // first node of first union segment
                            yLines1[count] = s2;          // first node of first union segment
                            xLines2[count] = s3;          // second node of first union segment
                            yLines2[count] = s4;          // second node of first union segment
                        }
                        else
                        {
                            // with intersection points, sort them by their distance from this
                            // beam's start node and build the union segments in order
                            var order = new List<int>();
                            for (int z = 1; z <= plc; z++)
                                order.Add(z);
                            // The indexes are reordered by distance from the start. With keys {6,
                            // 3} the order is [2, 1], which gives the segments (0,0)-(3,0),
                            // (3,0)-(6,0) and (6,0)-(10,0).
                            order = order.OrderBy(x => PartLength[x]).ToList();
                            // The running start point begins at the beam's first joint and moves
                            // to each crossing in turn, so consecutive segments share their end
                            // points exactly.
                            centerx = s1;
                            centery = s2;
                            for (int z = 1; z <= plc; z++)
                            {
                                int zi = order[z - 1];
                                centerx2 = plx[zi];
                                centery2 = ply[zi];
                                count = count + 1;
                                xLines1[count] = centerx;  // first node of segment
                                yLines1[count] = centery;  // first node of segment
                                xLines2[count] = centerx2; // second node of segment
                                yLines2[count] = centery2; // second node of segment
                                centerx = centerx2;
                                centery = centery2;
                            }
                            // The last piece runs from the final crossing to the beam's second
                            // joint, so plc crossings always produce plc + 1 segments.
                            count = count + 1;
                            xLines1[count] = centerx; // first node of last union segment
                            yLines1[count] = centery; // first node of last union segment
                            xLines2[count] = s3;      // second node of last union segment
                            yLines2[count] = s4;      // second node of last union segment
                        }
                        // count keeps growing across all beams of this shell and is reset only at
                        // the next shell.
                        bs++;
                    }
                    // keep the segments that have at least one end inside the shell's envelope
                    var keptLines = new List<int>();
                    // This filter rounds to 3 decimals, not to the rounding digits used elsewhere,
                    // both for the ends and for the envelope coordinates.
                    for (int cs = 1; cs <= count; cs++)
                    {
                        s1 = Math.Round(xLines1[cs], 3);
                        s2 = Math.Round(yLines1[cs], 3);
                        s3 = Math.Round(xLines2[cs], 3);
                        s4 = Math.Round(yLines2[cs], 3);
                        // Set to 1 when the start or end point lies outside the box spanned by the
                        // shell's four envelope points.
                        int outside1 = 0;
                        int outside2 = 0;

                        // A point is outside when its x is above all four envelope x values or
                        // below all of them, or when its y is likewise beyond all four envelope y
                        // values; a point on a box side still counts as inside.
                        if (
                            (s1 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 1), 3) &
                            s1 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 2), 3) &
                            s1 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 3), 3) &
                            s1 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 4), 3)) ||

                            (s1 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 1), 3) &
                            s1 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 2), 3) &
                            s1 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 3), 3) &
                            s1 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 4), 3)) ||
                            (s2 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 1), 3) &
                            s2 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 2), 3) &
                            s2 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 3), 3) &
                            s2 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 4), 3)) ||
                            (s2 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 1), 3) &
                            s2 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 2), 3) &
                            s2 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 3), 3) &
                            s2 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 4), 3)))
                            outside1 = 1;
                        // Same box test for the segment's end point.
                        if (
                            (s3 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 1), 3) &
                            s3 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 2), 3) &
                            s3 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 3), 3) &
                            s3 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 4), 3)) ||
                            (s3 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 1), 3) &
                            s3 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 2), 3) &
                            s3 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 3), 3) &
                            s3 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shellID, 4), 3)) ||
                            (s4 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 1), 3) &
                            s4 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 2), 3) &
                            s4 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 3), 3) &
                            s4 > Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 4), 3)) ||
                            (s4 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 1), 3) &
                            s4 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 2), 3) &
                            s4 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 3), 3) &
                            s4 < Math.Round(Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shellID, 4), 3)))
                            outside2 = 1;

                        // A segment is kept when at least one end is in the box; a segment with
                        // both ends outside is dropped even if its middle passes over the shell.
                        if (outside1 == 0 || outside2 == 0)
                            keptLines.Add(cs);
                    }
                    // create work points and work lines along the shell edges, split at the segment intersections
                    int countNumber = 0;        // number of work points
                    // Work points come first from the shell corners and edge crossings; work lines
                    // are the edge pieces, followed by the interior segments added further down.
                    int lineCount = 0;          // number of work lines
                    // Shell joint lists for the point-in-polygon test, 1-based to match nJoints;
                    // index 0 is filled with a placeholder so that the first joint lands at index
                    // 1.
                    var xPoints = new List<double>();    // shell joints x
                    var yPoints = new List<double>();    // shell joints y
                    xPoints.Add(0);
                    yPoints.Add(0);
                    int nJoints = Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shellID);
                    // Matches the closing entry written at nJoints + 1 below.
                    workLineNodeCount[0] = nJoints + 1;

                    // One pass per shell edge, from joint z to joint z + 1.
                    for (int z = 1; z <= nJoints; z++)
                    {
                        int linenumber1 = Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shellID, z);
                        int linenumber2 = Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shellID, z + 1);
                        // The last edge wraps back to the first joint to close the outline.
                        if (z == nJoints) linenumber2 = Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shellID, 1);

                        s1 = Math.Round(JointXReal[linenumber1], rounding); // shell edge start x
                        s2 = Math.Round(JointYReal[linenumber1], rounding); // shell edge start y
                        s3 = Math.Round(JointXReal[linenumber2], rounding); // shell edge end x
                        s4 = Math.Round(JointYReal[linenumber2], rounding); // shell edge end y
                        // Row 0 collects the original outline one joint per edge; the closing copy
                        // is added after the loop.
                        SolvedPlateX[0, z] = s1;
                        SolvedPlateY[0, z] = s2;

                        var indexes = new List<int>();   // indexes of the points on this edge
                        var xPoints2 = new List<double>(); // points on this edge x
                        var yPoints2 = new List<double>(); // points on this edge y
                        var xPoints2Length = new List<double>(); // distances of the points from the edge start

                        // Entry 0 is the edge's start joint at distance 0; the entries are
                        // parallel lists indexed by countelements.
                        countelements = 0;
                        indexes.Add(countelements);
                        xPoints2.Add(s1);
                        yPoints2.Add(s2);
                        xPoints2Length.Add(0);

                        // Only segments that passed the envelope filter can cut an edge.
                        for (int i = 0; i < keptLines.Count; i++)
                        {
                            xx1 = xLines1[keptLines[i]];
                            yy1 = yLines1[keptLines[i]];
                            xx2 = xLines2[keptLines[i]];
                            yy2 = yLines2[keptLines[i]];

                            AmsDraw.TwoLinesIntersection2DTrim(4, s1, s2, s3, s4, xx1, yy1, xx2, yy2);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                // Both segment ends are tested against the edge; when both test as
                                // on it (result 1), the segment runs along the edge and adds no
                                // cut point.
                                int check1 = AmsDraw.CheckIfPointOnLine2D(xx1, yy1, s1, s2, s3, s4, 1);
                                int check2 = AmsDraw.CheckIfPointOnLine2D(xx2, yy2, s1, s2, s3, s4, 1);

                                // a segment lying on the edge adds no point
                                if (check1 != 1 || check2 != 1)
                                {
                                    // A crossing within dtemp of any point already on this edge,
                                    // including the start joint, is not added again, so a beam
                                    // ending at a corner adds nothing.
                                    bool recorded = false;
                                    for (int m = 0; m <= countelements; m++)
                                    {
                                        // check if new point has been recorded or not
                                        if (Math.Abs(xPoints2[m] - AmsDraw.Xdouble) <= dtemp && Math.Abs(yPoints2[m] - AmsDraw.Ydouble) <= dtemp)
                                        {
                                            recorded = true;
                                            break;
                                        }
                                    }
                                    if (!recorded)
                                    {
                                        countelements = countelements + 1;
                                        indexes.Add(countelements);
                                        xPoints2.Add(AmsDraw.Xdouble);
                                        yPoints2.Add(AmsDraw.Ydouble);
                                        // The distance from the edge start orders the cut points
                                        // along the edge.
                                        xPoints2Length.Add(AmsDraw.Length2D(s1, s2, AmsDraw.Xdouble, AmsDraw.Ydouble)); // distance for sorting
                                    }
                                }
                            }
                        }
                        // check if the edge end point is already recorded or not
                        bool endRecorded = false;
                        // The edge end is appended only if no recorded point already matches it,
                        // for example when a crossing was found right at the corner.
                        for (int kk = 0; kk <= countelements; kk++)
                        {
                            if (Math.Abs(xPoints2[kk] - s3) <= dtemp && Math.Abs(yPoints2[kk] - s4) <= dtemp)
                            {
                                endRecorded = true;
                                break;
                            }
                        }
                        if (!endRecorded)
                        {
                            countelements = countelements + 1;
                            indexes.Add(countelements);
                            xPoints2.Add(s3);
                            yPoints2.Add(s4);
                            xPoints2Length.Add(AmsDraw.Length2D(s1, s2, s3, s4));
                        }
                        // sort indexes based on distances
                        var sortedIndexes = indexes.OrderBy(x => xPoints2Length[x]).ToList();

                        // Consecutive sorted points become edge pieces. For an edge from (0,0) to
                        // (10,0) cut at (4,0), the pieces are (0,0)-(4,0) and (4,0)-(10,0), and
                        // the work points added are (0,0) and (4,0); the end joint is added as the
                        // next edge's start instead, so each corner is recorded once.
                        for (int j = 0; j < countelements; j++)
                        {
                            int a1 = sortedIndexes[j];
                            int a2 = sortedIndexes[j + 1];
                            lineCount = lineCount + 1;
                            tempLineX1[lineCount] = xPoints2[a1];
                            tempLineY1[lineCount] = yPoints2[a1];
                            tempLineX2[lineCount] = xPoints2[a2];
                            tempLineY2[lineCount] = yPoints2[a2];

                            countNumber++;
                            PointXTemp[countNumber] = xPoints2[a1];
                            PointYTemp[countNumber] = yPoints2[a1];
                        }
                        // Shell joints are collected here for the point-in-polygon test, which
                        // needs the plain corner outline and not the cut points.
                        xPoints.Add(s1); // shell joints for the point-in-polygon check
                        yPoints.Add(s2);
                    }
                    // Repeats the first joint after the last, so row 0 holds a closed outline of
                    // nJoints + 1 entries.
                    SolvedPlateX[0, nJoints + 1] = SolvedPlateX[0, 1];
                    SolvedPlateY[0, nJoints + 1] = SolvedPlateY[0, 1];

                    // Row 0 receives the whole shell's area and centre from the bridge, for the
                    // duplicate test on traced polygons.
                    PlateArea[0] = Core.Model.StructuralModelAnalysisBridge.GetShellArea(shellID);
                    PlateCenterX[0] = Core.Model.StructuralModelAnalysisBridge.GetShellCenterX(shellID);
                    PlateCenterY[0] = Core.Model.StructuralModelAnalysisBridge.GetShellCenterY(shellID);
                    // add the kept segments whose ends are work points or lie inside the shell
                    for (int j = 0; j < keptLines.Count; j++)
                    {
                        // A flag is set to 1 when that end of the segment is a work point, or
                        // becomes one.
                        int lf1 = 0;
                        int lf2 = 0;
                        int line = keptLines[j];
                        s1 = xLines1[line];
                        s2 = yLines1[line];
                        s3 = xLines2[line];
                        s4 = yLines2[line];
                        // The scan stops early once both ends have found a matching work point.
                        for (int k = 1; k <= countNumber; k++)
                        {
                            if (Math.Abs(PointXTemp[k] - s1) <= dtemp & Math.Abs(PointYTemp[k] - s2) <= dtemp)
                                lf1 = 1;
                            if (Math.Abs(PointXTemp[k] - s3) <= dtemp & Math.Abs(PointYTemp[k] - s4) <= dtemp)
                                lf2 = 1;
                            if (lf1 == 1 & lf2 == 1)
                                break;
                        }
                        // An end that is not an edge point is tested against the shell's corner
                        // polygon; if it lies inside, it becomes a new work point, which is how
                        // beam crossings inside the slab enter the point list.
                        if (lf1 == 0)
                        {
                            // The result of the test is read from AmsDraw.INTERSECTION, so it must
                            // be read before the next AmsDraw call.
                            AmsDraw.CheckIfPointInAria2D(s1, s2, nJoints, xPoints, yPoints, 3);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                lf1 = 1;
                                countNumber = countNumber + 1;
                                PointXTemp[countNumber] = s1;
                                PointYTemp[countNumber] = s2;
                            }
                        }
                        // Same test for the segment's far end.
                        if (lf2 == 0)
                        {
                            AmsDraw.CheckIfPointInAria2D(s3, s4, nJoints, xPoints, yPoints, 3);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                lf2 = 1;
                                countNumber = countNumber + 1;
                                PointXTemp[countNumber] = s3;
                                PointYTemp[countNumber] = s4;
                            }
                        }
                        // A kept segment becomes a work line only when both its ends are work
                        // points; a piece with one end outside the shell and not on an edge is not
                        // added.
                        if (lf1 == 1 & lf2 == 1)
                        {
                            lineCount++;
                            tempLineX1[lineCount] = xLines1[line];
                            tempLineY1[lineCount] = yLines1[line];
                            tempLineX2[lineCount] = xLines2[line];
                            tempLineY2[lineCount] = yLines2[line];
                        }
                    }

                    // largest number of work line ends meeting at one point
                    int maxLinesAtPoint = 0;
                    // Counts the work line ends that meet at each point. The key is built from the
                    // coordinates scaled by TcProbeRatio and rounded, so ends that round to the
                    // same scaled values count as one point.
                    var linesAtPoint = new Dictionary<long, int>();
                    for (int li = 1; li <= lineCount; li++)
                    {
                        // The x and y parts are combined into a single long so that one dictionary
                        // lookup serves both coordinates.
                        long key1 = (long)Math.Round(tempLineX1[li] * TcProbeRatio) * 1000003L ^ (long)Math.Round(tempLineY1[li] * TcProbeRatio);
                        long key2 = (long)Math.Round(tempLineX2[li] * TcProbeRatio) * 1000003L ^ (long)Math.Round(tempLineY2[li] * TcProbeRatio);
                        int hits;
                        // TryGetValue sets hits to 0 for a key that is not yet present, so the
                        // first end at a point stores 1.
                        linesAtPoint.TryGetValue(key1, out hits);
                        hits = hits + 1;
                        linesAtPoint[key1] = hits;
                        if (hits > maxLinesAtPoint) maxLinesAtPoint = hits;
                        linesAtPoint.TryGetValue(key2, out hits);
                        hits = hits + 1;
                        linesAtPoint[key2] = hits;
                        if (hits > maxLinesAtPoint) maxLinesAtPoint = hits;
                    }
                    // Estimates the tracing cost as points squared times lines; the cast makes the
                    // product double, so large counts do not overflow int. For example, 100 points
                    // and 50 lines give 500000, and Max(1, ...) keeps the estimate nonzero when
                    // there are no lines.
                    double slabDivWork = (double)countNumber * countNumber * Math.Max(1, lineCount);

                    // Writes the per-shell counts to the diagnostic log before the density
                    // decision, so a skipped slab's numbers are still recorded.
                    DiagLog("SLABDIV shell=" + shellID + " beamsAtLevelNearSlab=" + selectedbeams.Count + " segments=" + count + " kept=" + keptLines.Count + " points=" + countNumber + " lines=" + lineCount + " maxLinesAtPoint=" + maxLinesAtPoint + " work=" + slabDivWork.ToString("E2"));
                    // Tracing runs only when the point and line counts stay below 9990, below the
                    // 10000-entry buffers, when fewer than 49 line ends meet at a point, and when
                    // the estimate is within SlabDivideMaxWork; otherwise the shell is warned
                    // about and kept whole.
                    if (!(countNumber < 9990 && lineCount < 9990 && maxLinesAtPoint < 49) || slabDivWork > SlabDivideMaxWork)
                    {
                        PreAnalysisWarn("Slab " + shellID + " is too dense for the beam panel split (" + countNumber +
                                        " points, " + lineCount + " beam segments, up to " + maxLinesAtPoint +
                                        " segments at one point); its load is distributed as one undivided slab. Check this slab for duplicated/overlapping beams or very short beam pieces.");
                        // Zero panels sends the code to addDefShell in the final step.
                        plateCount = 0;
                    }
                    else
                    {

                    // create lines indexes for joints
                    int[] LinesNumberAtNode = new int[countNumber + 1];
                    // For each work point, its attached lines are stored from column 1 up to the
                    // count in LinesNumberAtNode; the column count is TcMaxIter.
                    int[,] nodeLineIndex = new int[countNumber + 1, TcMaxIter]; // Node's attached lines
                    // Every work point is matched against both ends of every line with the dtemp
                    // tolerance, which costs points times lines comparisons.
                    for (int z = 1; z <= countNumber; z++)
                    {
                        s1 = PointXTemp[z];
                        s2 = PointYTemp[z];
                        for (int k = 1; k <= lineCount; k++)
                        {
                            centerx = tempLineX1[k];
                            centery = tempLineY1[k];
                            centerx2 = tempLineX2[k];
                            centery2 = tempLineY2[k];
                            // The same tolerance as elsewhere is used, so a work point matched to
                            // a line end within tolerance is attached to that line.
                            if (Math.Abs(s1 - centerx) <= dtemp && Math.Abs(s2 - centery) <= dtemp)
                            {
                                // Records the start point index of line k; a line can be listed at
                                // a point through either end.
                                workLineNode1[k] = z;
                                LinesNumberAtNode[z] += 1;
                                nodeLineIndex[z, LinesNumberAtNode[z]] = k;
                            }
                            if (Math.Abs(s1 - centerx2) <= dtemp && Math.Abs(s2 - centery2) <= dtemp)
                            {
                                workLineNode2[k] = z;
                                LinesNumberAtNode[z] += 1;
                                nodeLineIndex[z, LinesNumberAtNode[z]] = k;
                            }
                        }
                    }

                    // Polygon being traced, 1-based, with room for the root point, the neighbour
                    // points and the closing copy of the root.
                    double[] tempx1c = new double[countNumber + 3];
                    double[] tempy1c = new double[countNumber + 3];
                    // Reached neighbours of the current root, and a scratch list used both for
                    // sorting and for the rotated walk order.
                    int[] pointRxLocal = new int[countNumber + 1];
                    int[] rotatedPoints = new int[countNumber + 1];
                    // Each work point is tried as a root, so every panel can be traced from each
                    // of its corners; the duplicate test keeps only one copy.
                    for (int z = 1; z <= countNumber; z++)
                    {
                        int polygonClosed = 0;
                        s1 = PointXTemp[z];
                        s2 = PointYTemp[z];
                        // The root is always polygon joint 1.
                        countjoints1 = 1;
                        tempx1c[countjoints1] = s1;
                        tempy1c[countjoints1] = s2;
                        nextNode = 0;

                        // collect the points that can be reached from this point without crossing a work line
                        for (int mm = 1; mm <= countNumber; mm++)
                        {
                            // Point mm counts as reachable unless the straight line from the root
                            // to it crosses a work line. If a work line joins exactly the root and
                            // mm, the scan stops at once and mm is reachable.
                            if (mm != z)
                            {
                                s3 = PointXTemp[mm];
                                s4 = PointYTemp[mm];
                                bool blocked = false;
                                for (int k = 1; k <= lineCount; k++)
                                {
                                    centerx = tempLineX1[k];
                                    centery = tempLineY1[k];
                                    centerx2 = tempLineX2[k];
                                    centery2 = tempLineY2[k];
                                    // These flags are 1 when the root, or the candidate point,
                                    // matches an end of line k within dtemp.
                                    int linepoint1Dist = (Math.Abs(s1 - centerx) <= dtemp && Math.Abs(s2 - centery) <= dtemp) ||
                                                         (Math.Abs(s1 - centerx2) <= dtemp && Math.Abs(s2 - centery2) <= dtemp) ? 1 : 0;
                                    int linepoint2Dist = (Math.Abs(s3 - centerx) <= dtemp && Math.Abs(s4 - centery) <= dtemp) ||
                                                         (Math.Abs(s3 - centerx2) <= dtemp && Math.Abs(s4 - centery2) <= dtemp) ? 1 : 0;
                                    // Breaking here leaves blocked false, so a point joined to the
                                    // root by a work line is always reachable.
                                    if (linepoint1Dist == 1 && linepoint2Dist == 1)
                                        break;
                                    // The same 0.01-margin bounding-box reject as in the beam
                                    // splitting, before the exact intersection call.
                                    if (!(Math.Max(centerx, centerx2) < Math.Min(s1, s3) - 0.01 ||
                                        Math.Min(centerx, centerx2) > Math.Max(s1, s3) + 0.01 ||
                                        Math.Max(centery, centery2) < Math.Min(s2, s4) - 0.01 ||
                                        Math.Min(centery, centery2) > Math.Max(s2, s4) + 0.01))
                                    {
                                        AmsDraw.TwoLinesIntersection2DTrim(4, s1, s2, s3, s4, centerx, centery, centerx2, centery2);
                                        if (AmsDraw.INTERSECTION == 1)
                                        {
                                            blocked = true;
                                            break;
                                        }
                                    }
                                }
                                if (!blocked)
                                {
                                    // Reachable points are collected in index order and then
                                    // reordered by angle below.
                                    nextNode += 1;
                                    pointRxLocal[nextNode] = mm; // recording current possibility index
                                }
                            }
                        }

                        // order the reachable points by their angle around the root point
                        linenode1 = z;
                        // Angle of each reachable point around the root, from Atan2 in (-π, π]
                        // moved into (0, 2π]. A point straight to the right gives 0, which becomes
                        // 2π and sorts last; a point straight above gives π/2.
                        var TanA = new double[nextNode + 1];
                        for (int mmm = 1; mmm <= nextNode; mmm++)
                        {
                            centerx = PointXTemp[pointRxLocal[mmm]];
                            centery = PointYTemp[pointRxLocal[mmm]];
                            TanA[mmm] = Math.Atan2(centery - PointYTemp[linenode1], centerx - PointXTemp[linenode1]);
                            if (TanA[mmm] <= 0) TanA[mmm] = 2 * Math.PI + TanA[mmm];
                        }
                        // Holds positions 1 to nextNode, sorted by angle so that the neighbours
                        // run counter-clockwise from the positive x direction; OrderBy is stable,
                        // so equal angles keep their index order.
                        int[] tval0 = new int[nextNode];
                        for (int i = 0; i < nextNode; i++) tval0[i] = i + 1;
                        var tval1 = tval0.OrderBy(x => TanA[x]).ToList();

                        // The sorted order is built in rotatedPoints first and then copied back,
                        // so pointRxLocal is not overwritten while it is still being read.
                        for (int i1 = 1; i1 <= nextNode; i1++)
                            rotatedPoints[i1] = pointRxLocal[tval1[i1 - 1]];
                        for (int i1 = 1; i1 <= nextNode; i1++)
                            pointRxLocal[i1] = rotatedPoints[i1];

                        // trace one polygon for every neighbour joined to the root point by a work line
                        int[] ect = new int[nextNode + 1];
                        // ect marks the neighbours already used as a first step from this root, so
                        // each pass starts the next polygon along a different work line leaving
                        // the root.
                        for (int z1 = 1; z1 <= nextNode; z1++)
                        {
                            // Each pass restarts the polygon from the root alone.
                            countjoints1 = 1;
                            tempx1c[countjoints1] = PointXTemp[z];
                            tempy1c[countjoints1] = PointYTemp[z];
                            int startFound = 0;
                            // first step: the next unused neighbour joined to the root point
                            for (int mm = 1; mm <= nextNode && startFound == 0; mm++)
                            {
                                // Only unused neighbours are tried, in angular order; the first
                                // one joined to the root by a work line is taken.
                                if (ect[mm] == 0)
                                {
                                    s3 = PointXTemp[pointRxLocal[mm]];
                                    s4 = PointYTemp[pointRxLocal[mm]];
                                    // Looks through the lines attached to the root for one whose
                                    // two ends are the root and this neighbour.
                                    for (int k = 1; k <= LinesNumberAtNode[z]; k++)
                                    {
                                        int curLineIndex = nodeLineIndex[z, k];
                                        xx1 = tempLineX1[curLineIndex];
                                        yy1 = tempLineY1[curLineIndex];
                                        xx2 = tempLineX2[curLineIndex];
                                        yy2 = tempLineY2[curLineIndex];
                                        int linepoint1Dist = (Math.Abs(s1 - xx1) <= dtemp && Math.Abs(s2 - yy1) <= dtemp) ||
                                                             (Math.Abs(s1 - xx2) <= dtemp && Math.Abs(s2 - yy2) <= dtemp) ? 1 : 0;
                                        int linepoint2Dist = (Math.Abs(s3 - xx1) <= dtemp && Math.Abs(s4 - yy1) <= dtemp) ||
                                                             (Math.Abs(s3 - xx2) <= dtemp && Math.Abs(s4 - yy2) <= dtemp) ? 1 : 0;
                                        if (linepoint1Dist == 1 && linepoint2Dist == 1)
                                        {
                                            // After the rotation below, position nextNode holds
                                            // this neighbour, so nextLine points at the walk's
                                            // current point.
                                            ect[mm] = 1;
                                            nextLine = nextNode;
                                            // rotate the neighbour list so that it ends with this neighbour
                                            int z12 = 0;
                                            // Rotates the angular list so that it starts just
                                            // after the chosen neighbour and ends with it. With
                                            // nextNode = 5 and mm = 2, the order becomes entries
                                            // 3, 4, 5, 1, 2.
                                            for (int rr = 1; rr <= nextNode; rr++)
                                            {
                                                if (rr > mm)
                                                {
                                                    z12 = z12 + 1;
                                                    rotatedPoints[z12] = pointRxLocal[rr];
                                                }
                                            }
                                            int rotated = z12;
                                            for (int rr = 1; rr <= nextNode - rotated; rr++)
                                            {
                                                z12 = z12 + 1;
                                                rotatedPoints[z12] = pointRxLocal[rr];
                                            }
                                            // The chosen neighbour becomes polygon joint 2 and the
                                            // walk's current point.
                                            countjoints1 = countjoints1 + 1;
                                            tempx1c[countjoints1] = s3;
                                            tempy1c[countjoints1] = s4;
                                            startFound = 1;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (startFound == 1)
                            {
                                // The walk takes the root's reachable points in rotated angular
                                // order as candidates; rotatedPoints[nextLine] is the current
                                // point.
                                polygonClosed = 0;
                                // walk on from the current point to the next neighbour joined to it by a work line
                                for (int pd = 1; pd <= nextNode; pd++)
                                {
                                    // Each candidate must be joined to the current point by a work
                                    // line; the walk stops at the first candidate that is not, so
                                    // a panel's joints are consecutive entries of the rotated
                                    // list.
                                    s3 = PointXTemp[rotatedPoints[pd]];
                                    s4 = PointYTemp[rotatedPoints[pd]];
                                    bool stepped = false;
                                    // Searches the lines attached to the current point for one
                                    // that ends at the candidate.
                                    for (int pf = 1; pf <= LinesNumberAtNode[rotatedPoints[nextLine]]; pf++)
                                    {
                                        int curLineIndex = nodeLineIndex[rotatedPoints[nextLine], pf];
                                        xx1 = tempLineX1[curLineIndex];
                                        yy1 = tempLineY1[curLineIndex];
                                        xx2 = tempLineX2[curLineIndex];
                                        yy2 = tempLineY2[curLineIndex];
                                        centerx = PointXTemp[rotatedPoints[nextLine]];
                                        centery = PointYTemp[rotatedPoints[nextLine]];
                                        int linepoint1Dist = (Math.Abs(centerx - xx1) <= dtemp && Math.Abs(centery - yy1) <= dtemp) ||
                                                             (Math.Abs(centerx - xx2) <= dtemp && Math.Abs(centery - yy2) <= dtemp) ? 1 : 0;
                                        int linepoint2Dist = (Math.Abs(s3 - xx1) <= dtemp && Math.Abs(s4 - yy1) <= dtemp) ||
                                                             (Math.Abs(s3 - xx2) <= dtemp && Math.Abs(s4 - yy2) <= dtemp) ? 1 : 0;
                                        if (linepoint1Dist == 1 && linepoint2Dist == 1)
                                        {
                                            // close the polygon when this point is joined to the root point
                                            for (int pr = 1; pr <= LinesNumberAtNode[z]; pr++)
                                            {
                                                // If the candidate is also joined to the root, the
                                                // polygon is closed by appending the candidate and
                                                // then the root, so the last entry repeats joint 1.
                                                int rootLine = nodeLineIndex[z, pr];
                                                xx1 = tempLineX1[rootLine];
                                                yy1 = tempLineY1[rootLine];
                                                xx2 = tempLineX2[rootLine];
                                                yy2 = tempLineY2[rootLine];
                                                int rootOnLine = (Math.Abs(s1 - xx1) <= dtemp && Math.Abs(s2 - yy1) <= dtemp) ||
                                                                 (Math.Abs(s1 - xx2) <= dtemp && Math.Abs(s2 - yy2) <= dtemp) ? 1 : 0;
                                                int pointOnLine = (Math.Abs(s3 - xx1) <= dtemp && Math.Abs(s4 - yy1) <= dtemp) ||
                                                                  (Math.Abs(s3 - xx2) <= dtemp && Math.Abs(s4 - yy2) <= dtemp) ? 1 : 0;
                                                if (rootOnLine == 1 && pointOnLine == 1)
                                                {
                                                    countjoints1 += 1;
                                                    tempx1c[countjoints1] = s3;
                                                    tempy1c[countjoints1] = s4;
                                                    countjoints1 += 1;
                                                    tempx1c[countjoints1] = s1;
                                                    tempy1c[countjoints1] = s2;
                                                    polygonClosed = 1;
                                                    break;
                                                }
                                            }
                                            // If it is not closed yet, the candidate becomes the
                                            // current point and is appended.
                                            if (polygonClosed == 0)
                                            {
                                                nextLine = pd;
                                                countjoints1 += 1;
                                                tempx1c[countjoints1] = s3;
                                                tempy1c[countjoints1] = s4;
                                            }
                                            stepped = true;
                                            break;
                                        }
                                    }
                                    // A step with no joining line ends the walk without closing
                                    // it, and such an unclosed polygon is discarded below.
                                    if (!stepped || polygonClosed == 1)
                                        break;
                                }

                                // A closed polygon needs more than 3 entries: the root, at least
                                // two other points and the closing root.
                                if (countjoints1 > 3 && polygonClosed == 1)
                                {
                                    // remove any repeated node
                                    int[] RepeatedNodes = new int[200];
                                    // Marks each later joint that lies within dtemp of an earlier
                                    // unmarked one, so only the first copy remains; the closing
                                    // entry is left out of the scan so that it survives.
                                    for (int mmm = 1; mmm < countjoints1; mmm++)
                                    {
                                        if (RepeatedNodes[mmm] == 0)
                                        {
                                            for (int k = 1; k < countjoints1; k++)
                                            {
                                                if (mmm != k)
                                                {
                                                    if (Math.Abs(tempx1c[mmm] - tempx1c[k]) <= dtemp && Math.Abs(tempy1c[mmm] - tempy1c[k]) <= dtemp)
                                                    {
                                                        RepeatedNodes[k] = 1;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Rebuilds the polygon from the unmarked joints and then
                                    // appends the closing entry, which gives the count including
                                    // the repeat of joint 1.
                                    int newcount = 0;
                                    var tempx2c = new double[200];
                                    var tempy2c = new double[200];

                                    for (int mm = 1; mm < countjoints1; mm++)
                                    {
                                        if (RepeatedNodes[mm] == 0)
                                        {
                                            newcount = newcount + 1;
                                            tempx2c[newcount] = tempx1c[mm];
                                            tempy2c[newcount] = tempy1c[mm];
                                        }
                                    }
                                    // The closing root copy is taken from the last entry of the
                                    // original polygon.
                                    newcount = newcount + 1; // closing
                                    tempx2c[newcount] = tempx1c[countjoints1];
                                    tempy2c[newcount] = tempy1c[countjoints1];
                                    countjoints1 = newcount;
                                    for (int mm = 1; mm <= countjoints1; mm++)
                                    {
                                        tempx1c[mm] = tempx2c[mm];
                                        tempy1c[mm] = tempy2c[mm];
                                    }

                                    // create new tiny shell
                                    if (countjoints1 > 3)
                                    {
                                        // Shoelace sums. Area = 0.5 × |Σ(x_i y_(i+1) − y_i
                                        // x_(i+1))|, and Sqrt of Pow works as an absolute value.
                                        // For the unit square (0,0),(1,0),(1,1),(0,1),(0,0),
                                        // crossProduct = 2 and crossProduct1 = 0, so the area is
                                        // 1.
                                        double crossProduct = 0;
                                        double crossProduct1 = 0;
                                        double area = 0;
                                        double sumX = 0;
                                        double sumY = 0;
                                        // The 1/6 factor of the polygon centroid formula;
                                        // centerarea2 uses the reversed cross term, so its sign
                                        // comes out opposite to centerarea1's for the same
                                        // winding.
                                        double centery1 = 1.0 / 6;

                                        double centerarea1 = 0;
                                        double centerarea2 = 0;
                                        int sign = 1;
                                        int signx = 1;
                                        int signy = 1;
                                        int signa = 1;

                                        for (int mmm = 1; mmm < countjoints1; mmm++)
                                        {
                                            crossProduct += (tempx1c[mmm] * tempy1c[mmm + 1]);
                                            crossProduct1 += (tempy1c[mmm] * tempx1c[mmm + 1]);
                                            sumX += tempx1c[mmm];
                                            sumY += tempy1c[mmm];
                                            centerarea1 += centery1 * (tempx1c[mmm] + tempx1c[mmm + 1]) * (tempx1c[mmm] * tempy1c[mmm + 1] - tempy1c[mmm] * tempx1c[mmm + 1]);
                                            centerarea2 += centery1 * (tempy1c[mmm] + tempy1c[mmm + 1]) * (tempy1c[mmm] * tempx1c[mmm + 1] - tempx1c[mmm] * tempy1c[mmm + 1]);
                                        }
                                        area = 0.5 * Math.Sqrt(Math.Pow(crossProduct - crossProduct1, 2));
                                        // Polygons under 0.01 in area are dropped as slivers.
                                        if (area >= 0.01)
                                        {
                                            // Mean of the joints without the closing copy, used
                                            // only for its signs.
                                            sumX /= (countjoints1 - 1);
                                            sumY /= (countjoints1 - 1);
                                            centerarea1 /= area;
                                            centerarea2 /= area;

                                            // align the signs of the centroid with the mean of the joints
                                            if (sumX != 0)
                                                signx = (int)(sumX / Math.Abs(sumX));
                                            if (sumY != 0)
                                                signy = (int)(sumY / Math.Abs(sumY));
                                            if (centerarea1 != 0)
                                                signa = (int)(centerarea1 / Math.Abs(centerarea1));
                                            if (centerarea2 != 0)
                                                sign = (int)(centerarea2 / Math.Abs(centerarea2));
                                            // Flips the centroid signs to agree with the joint
                                            // mean. For the unit square, dividing by the area
                                            // gives (0.5, −0.5); the mean y is 0.5, so sign /
                                            // signy = −1 and the centroid becomes (0.5, 0.5).
                                            if (signa != signx)
                                                centerarea1 *= signa / signx;
                                            if (sign != signy)
                                                centerarea2 *= sign / signy;

                                            // skip a panel already recorded (or equal to the whole shell)
                                            bool duplicate = false;
                                            // The scan starts at 0, so it compares with the whole
                                            // shell as well as the panels kept so far; area
                                            // matches within dtemp and centre within 0.01.
                                            for (int k = 0; k <= plateCount; k++)
                                            {
                                                if (Math.Abs(PlateArea[k] - area) <= dtemp && Math.Abs(PlateCenterX[k] - centerarea1) <= 0.01 &
                                                    Math.Abs(PlateCenterY[k] - centerarea2) <= 0.01)
                                                {
                                                    duplicate = true;
                                                    break;
                                                }
                                            }
                                            if (!duplicate)
                                            {
                                                // keep the polygon only if it is closed and not flat in x or y
                                                int pointChecksCDT = 0;
                                                // The polygon is kept only if its x values are not
                                                // all equal, its y values are not all equal, and its
                                                // last joint repeats its first exactly.
                                                int pointChecksCDT2 = 0;
                                                for (int mmm = 1; mmm < countjoints1; mmm++)
                                                {
                                                    if (tempx1c[mmm] != tempx1c[mmm + 1])
                                                        pointChecksCDT = 1;
                                                    if (tempy1c[mmm] != tempy1c[mmm + 1])
                                                        pointChecksCDT2 = 1;
                                                }
                                                if (tempx1c[1] != tempx1c[countjoints1]) pointChecksCDT = 0;
                                                if (tempy1c[1] != tempy1c[countjoints1]) pointChecksCDT2 = 0;
                                                if (pointChecksCDT != 0 & pointChecksCDT2 != 0)
                                                {
                                                    // save shell
                                                    plateCount = plateCount + 1;
                                                    // The stored count includes the closing repeat of
                                                    // joint 1.
                                                    workLineNodeCount[plateCount] = countjoints1; // number of joints
                                                    for (int mmm = 1; mmm <= countjoints1; mmm++)
                                                    {
                                                        SolvedPlateX[plateCount, mmm] = tempx1c[mmm];
                                                        SolvedPlateY[plateCount, mmm] = tempy1c[mmm];
                                                    }
                                                    // Area and centroid are stored so that later traces
                                                    // of the same panel from its other corners are
                                                    // rejected.
                                                    PlateArea[plateCount] = area;
                                                    PlateCenterX[plateCount] = centerarea1;
                                                    PlateCenterY[plateCount] = centerarea2;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    }
                    // create new panels
                    if (plateCount > 1)
                    {
                        // add new shells
                        Slab.SelectedToDraw = Core.Model.StructuralModelAnalysisBridge.GetShellSection(shellID);
                        // Panels are added only when the shell splits into more than one; each
                        // panel's joints are copied without the closing repeat, all at the shell's
                        // level checkz1, and the shell's section is selected before adding them.
                        for (int m = 1; m <= plateCount; m++)
                        {
                            // One less than the stored count, which drops the closing copy of
                            // joint 1.
                            Myglobals.PointNumbersTemp = workLineNodeCount[m] - 1;
                            for (int c = 1; c <= Myglobals.PointNumbersTemp; c++)
                            {
                                Myglobals.PointXTemp[c] = SolvedPlateX[m, c];
                                Myglobals.PointYTemp[c] = SolvedPlateY[m, c];
                                Myglobals.PointZTemp[c] = checkz1;
                            }
                            // Each panel is added with the original shell's number and its rotate
                            // angle, right after its joints are copied.
                            addshells(1, shellID, Core.Model.StructuralModelAnalysisBridge.GetShellRotateAngle(shellID));
                        }
                    }
                    else
                    {
                        // Reached when the shell was too dense or traced into fewer than two new
                        // panels; the shell is kept as one undivided slab.
                        addDefShell(shellID);
                    }
                }
            }
            // Restores the value saved on entry after all shells are processed.
            Slab.SelectedToDraw = TempSelectedToDrawSlab;
        }
    }
}
