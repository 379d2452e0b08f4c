/*
 * Extends one frame member so that one of its ends reaches a target found in a fixed order: other
 * frames first, then selected shell edges, then selected plan drawing objects (when hala is 1 and
 * the frame type is 1) or selected elevation drawing objects (when hala is 2). Every step calls
 * geometry helpers of AmsDraw and reads their results from class-wide fields such as INTERSECTION,
 * Xdouble, Ydouble, Zdouble, intersection1 and intersection2, so each result has to be read right
 * after its call, before the next helper overwrites it. A candidate point must lie on the target
 * but outside the frame itself, and the frame end nearer that point is the one moved. That end
 * goes onto an existing joint within 0.01 on every axis, or else through
 * TryAssignNewFrameEndpointJoint. The first target that passes ends the call via
 * FinalizeFrameEndpointChange and RedrawExtendedFrameConnections; if nothing passes, the model is
 * left untouched.
 */
using MIBEZO.Core.Model;
using System;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO { 
public partial class AmsDraw
{
        /// <summary>
        /// any is the number of the frame to extend, and hala picks which drawing view is searched
        /// after frames and shells: 1 for plan and 2 for elevation. Any other value searches only
        /// frames and shells. Frames, joints, shells and drawing objects are numbered from 1, so
        /// every loop runs from 1 up to its count inclusive, and the drawing-object arrays on the
        /// main form are read with those same 1-based indexes.
        /// </summary>
        public static void ExtendFramesAny(int any,int hala)
        {
            // Nothing happens unless both flags are 0. With these plain int comparisons, the
            // single & gives the same result as && because both sides are simple reads with no
            // side effects.
            if (Myglobals.IfAnalysis == 0 & Myglobals.StructureIsBlocked == 0)
            {
                // The main form holds the clicked point and every drawing-object array read below.
                // It is cast to MainForm at each use rather than once, so any code that changes
                // this line has to keep that cast valid for every branch of the method.
                Form form1temp = MainForm.TryGetMainForm();


                int jointsecondNo = 0;
                int jointfirstNo = 0;
                

                 // The original joint numbers of both ends are kept for the whole call. Whichever
                 // end is moved, its original joint is later handed to
                 // TryAssignNewFrameEndpointJoint as the joint that end currently uses.
                 jointfirstNo = StructuralModelAnalysisBridge.GetFrameFirstJoint(any);
                 jointsecondNo = StructuralModelAnalysisBridge.GetFrameSecondJoint(any);
                // Both end coordinates are read once, before any joint is reassigned. Every later
                // test therefore measures against the frame as it stood when the call began, and
                // no test runs after a reassignment because each success path returns.
                double PFirst_X =  StructuralModelAnalysisBridge.GetX(jointfirstNo);
                double PFirst_Y = StructuralModelAnalysisBridge.GetY(jointfirstNo);
                double PFirst_Z = StructuralModelAnalysisBridge.GetZ(jointfirstNo);
                double PSecond_X = StructuralModelAnalysisBridge.GetX(jointsecondNo);
                double PSecond_Y = StructuralModelAnalysisBridge.GetY(jointsecondNo);
                double PSecond_Z = StructuralModelAnalysisBridge.GetZ(jointsecondNo);
                // The frame length feeds the collinearity test used when a target gives two
                // candidate points. A candidate lying past one end on the frame line is exactly
                // this length farther from the other end than from the near end. In the elevation
                // branches it is multiplied by Myglobals.Zoomelev to match display units.
                double length = StructuralModelAnalysisBridge.GetFrameLength(any);
                // length1 and length2 are scratch distances reused by every branch. Length1 and
                // Length2, with capital letters, first hold the click distances and are then
                // reused in the shell branch for the end distances.
                double length1 = 0;
                double length2 = 0;
                // X1, Y1 and Z1 hold the chosen target point, and X2, Y2 and Z2 hold the second
                // candidate when a target gives two. The 2D branches set only X and Y and take Z
                // from the frame's first end or from the elevation conversion.
                double X1 = 0, Y1 = 0, Z1 = 0, X2 = 0, Y2 = 0, Z2 = 0;
                double Length1, Length2;
                // xx, yy and zz first hold the clicked point. They are then reused for the
                // coordinates of each joint scanned while looking for an existing joint at the
                // found point.
                double xx = 0, yy = 0, zz = 0;


                // Joint numbers of the current target frame or shell edge.
                int JointNo1 = 0, JointNo2 = 0;

                // 1 means the first joint end and 2 the second. Only the two-point choices read
                // it.
                int WhichEnd = 1;

                // The click position along the frame decides WhichEnd: the end nearer the click is
                // taken as the end the user means to extend. It matters only when a target gives
                // two candidate points and one of them has to be picked.
                xx = ((MainForm)form1temp).ClickedPointXFrame;
                yy = ((MainForm)form1temp).ClickedPointYFrame;
                zz = ((MainForm)form1temp).ClickedPointZFrame;


                Length1 = Length3D(PFirst_X, PFirst_Y, PFirst_Z, xx, yy, zz);
                Length2 = Length3D(PSecond_X, PSecond_Y, PSecond_Z, xx, yy, zz);

                // Ties keep end 1. Example: with ends at (0,0,0) and (10,0,0) and a click at
                // (8,0,0), Length1 is 8 and Length2 is 2, so WhichEnd becomes 2.
                if (Length2 < Length1) WhichEnd = 2;


                // pointNum counts candidate points gathered from shell or region edges. lineX,
                // lineY and lineZ are read only at indexes 1 and 2, so size 3 leaves index 0
                // unused. The gathering loops stop at two, which keeps writes within the arrays.
                int pointNum = 0;
                double[] lineX = new double[3]; 
                double[] lineY = new double[3]; 
                double[] lineZ = new double[3];

                // The first pass only finds out whether any frame other than any is marked for
                // extending. The answer decides, in the second pass, whether unmarked frames may
                // serve as targets at all.
                bool SelectedFrameExists = false;

                for (int Ipoint = 1; Ipoint <= StructuralModelAnalysisBridge.GetFrameCount(); Ipoint++)
                {
                    // The frame being extended is never its own target, in either pass.
                    if (Ipoint == any) continue;
                    if (IsFrameSelectedForExtend(Ipoint))
                    {
                        SelectedFrameExists = true;
                        // One marked frame is enough to switch the rule, so the scan stops at the
                        // first one found.
                        break;
                    }
                }

                // The second pass visits frames in index order. The first frame that yields a
                // valid extension point wins and the method returns, so later frames, shells and
                // drawing objects are never examined.
                for (int Ipoint = 1; Ipoint <= StructuralModelAnalysisBridge.GetFrameCount(); Ipoint++)
                {
                    if (Ipoint == any) continue;

                    bool currentFrameIsSelected = IsFrameSelectedForExtend(Ipoint);

                    // If at least one frame is selected, consider only selected frames
                    if (SelectedFrameExists && !currentFrameIsSelected)
                        continue;

                    // Joints of the candidate target frame. A number of 0 or below is skipped just
                    // below, so a frame with an unset end never reaches the coordinate reads.
                    JointNo1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(Ipoint);
                    JointNo2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(Ipoint);



                    // Check joints exist
                    if (JointNo1 <= 0 || JointNo2 <= 0)
                        continue;

                    // End coordinates of the target frame, read fresh for each candidate.
                    double Px1 = StructuralModelAnalysisBridge.GetX(JointNo1);
                    double Py1 = StructuralModelAnalysisBridge.GetY(JointNo1);
                    double Pz1 = StructuralModelAnalysisBridge.GetZ(JointNo1);

                    double Px2 = StructuralModelAnalysisBridge.GetX(JointNo2);
                    double Py2 = StructuralModelAnalysisBridge.GetY(JointNo2);
                    double Pz2 = StructuralModelAnalysisBridge.GetZ(JointNo2);

                    // For the frame to be extended (any)
                    double X1frame = PFirst_X, Y1frame = PFirst_Y, Z1frame = PFirst_Z;
                    double X2frame = PSecond_X, Y2frame = PSecond_Y, Z2frame = PSecond_Z;

                    int JointNoo1 = 0;

                    // Intersects the infinite lines through the target frame and the extended
                    // frame. The code then treats INTERSECTION equal to 1 as the lines meeting and
                    // reads the meeting point from Xdouble, Ydouble and Zdouble.
                    TwoLinesIntersection3D(0, Px1, Py1, Pz1, Px2, Py2, Pz2, X1frame, Y1frame, Z1frame, X2frame, Y2frame, Z2frame);

                    double PX = 0, PY = 0, PZ = 0;
                    // When the lines give no meeting point, this frame is passed over and the loop
                    // moves on to the next one.
                    if (INTERSECTION == 1)
                    {
                        // Intersection point from the infinite-line algorithm
                        PX = Xdouble;
                        PY = Ydouble;
                        PZ = Zdouble;

                        // Check that intersection point lies within the other frame but beyond the extended one
                        CheckIfPointOnLine3dTrim(Px1, Py1, Pz1, Px2, Py2, Pz2, PX, PY, PZ);
                        // INTERSECTION is overwritten by each check, so this tests the
                        // target-segment check just made. A meeting point beyond the target
                        // frame's own length is rejected here.
                        if (INTERSECTION == 1)
                        {
                            // The second check is against the extended frame itself. Only 0,
                            // meaning the point lies outside the frame, lets the frame grow; a
                            // point inside would shorten it and is skipped. Example: frame
                            // (0,0,0)-(3,0,0) and target (5,-1,0)-(5,1,0) meet at (5,0,0), which
                            // is on the target and off the frame, so it passes.
                            CheckIfPointOnLine3dTrim(X1frame, Y1frame, Z1frame, X2frame, Y2frame, Z2frame, PX, PY, PZ);
                            if (INTERSECTION == 0)
                            {
                                // Endwhichjoint holds 1 or 2 for the end to move. It becomes 10
                                // once an existing joint has been assigned, which tells the step
                                // after the scan not to create a new joint.
                                int Endwhichjoint = 0;

                                // For a frame target, the end that moves is the one nearer the
                                // found point, as in the shell and guide-shape branches below.
                                if (Length3D(PX, PY, PZ, X1frame, Y1frame, Z1frame) < Length3D(PX, PY, PZ, X2frame, Y2frame, Z2frame))
                                {
                                    // Continuing the example, (5,0,0) is 5 from the first end and
                                    // 2 from the second, so the second end moves. When the
                                    // distances are equal, the else branch runs and also moves the
                                    // second end.
                                    JointNoo1 = jointfirstNo;
                                    Endwhichjoint = 1;
                                }
                                else
                                {
                                    JointNoo1 = jointsecondNo;
                                    Endwhichjoint = 2;
                                }

                                // Looks for an existing joint at the found point so that the frame
                                // reuses it instead of adding a second joint at the same place.
                                // The match allows 0.01 on each axis separately, so the accepted
                                // region is a box, not a sphere.
                                int numberOfJoints = StructuralModelAnalysisBridge.GetJointCount();
                                for (int Ipoint1 = 1; Ipoint1 <= numberOfJoints; Ipoint1++)
                                {
                                    // Retrieve updated coordinates of the joint via a proxy method
                                    xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                    yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                    zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                    // The single & evaluates all three comparisons; on plain bool
                                    // values it gives the same result as &&. The first matching
                                    // joint in index order is taken, even if a later joint lies
                                    // closer.
                                    if (Math.Abs(xx - PX) <= 0.01 &
                                        Math.Abs(yy - PY) <= 0.01 &
                                        Math.Abs(zz - PZ) <= 0.01)
                                    {
                                        if (Endwhichjoint == 1)
                                        {
                                            // First end of the extended frame
                                            StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                        }
                                        else
                                        {
                                            // Second end of the extended frame
                                            StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                        }
                                        // The sentinel 10 marks that the end was reattached to an
                                        // existing joint, so the next step skips the new-joint
                                        // path.
                                        Endwhichjoint = 10;
                                        break;
                                    }
                                }

                                // With no existing joint, TryAssignNewFrameEndpointJoint gets the
                                // end number, the point and that end's current joint. If it
                                // reports failure, connections are still rebuilt but
                                // FinalizeFrameEndpointChange is skipped. When Endwhichjoint is
                                // 10, the && short-circuits and the helper is not called.
                                if (Endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, Endwhichjoint, PX, PY, PZ, JointNoo1))
                                {
                                    RedrawExtendedFrameConnections();
                                    return;
                                }

                                // Runs after either way of reattaching the end, then connections
                                // are rebuilt. Returning here stops all further searching,
                                // including the shells and drawing objects below.
                                FinalizeFrameEndpointChange(any);
                                RedrawExtendedFrameConnections();
                                return;

                            }
                        }
                    }
                }

                // ----------------------------------------------------------
                // Now extend to shells...
                // ----------------------------------------------------------

                for (int Ipoint = 1; Ipoint <= StructuralModelAnalysisBridge.GetShellCount(); Ipoint++)
                {

                    // Only shells flagged as selected are targets, and within each one only edges
                    // flagged as selected. IsFrameSelectedForExtend plays no part in this loop.
                    if (StructuralModelAnalysisBridge.GetShellSelected(Ipoint) == 1)
                    {
                        // pointNum is reset for each shell so that candidates from different
                        // shells never mix.
                        pointNum = 0;
                        for (int Ipoint1 = 1;
                         Ipoint1 <= StructuralModelAnalysisBridge.GetShellPointNumbers(Ipoint);
                             Ipoint1++)
                        {

                            // For a selected edge, the first joint is Ipoint1 and the second is
                            // Ipoint1 + 1, except that the last edge wraps back to joint 1. A
                            // four-point shell therefore has edges 1-2, 2-3, 3-4 and 4-1.
                            if (StructuralModelAnalysisBridge.GetShellSelectedLine(Ipoint, Ipoint1) == 1)
                            {
                                //first joint
                                JointNo1 = StructuralModelAnalysisBridge.GetShellJointNo(Ipoint, Ipoint1);
                                //second joint
                                JointNo2 = StructuralModelAnalysisBridge.GetShellJointNo(Ipoint, Ipoint1 + 1);
                                //if end
                                if (Ipoint1 == StructuralModelAnalysisBridge.GetShellPointNumbers(Ipoint)) JointNo2 = StructuralModelAnalysisBridge.GetShellJointNo(Ipoint, 1);
                                //coords
                                double Px1 = StructuralModelAnalysisBridge.GetX(JointNo1);
                                double Py1 = StructuralModelAnalysisBridge.GetY(JointNo1);
                                double Pz1 = StructuralModelAnalysisBridge.GetZ(JointNo1);

                                double Px2 = StructuralModelAnalysisBridge.GetX(JointNo2);
                                double Py2 = StructuralModelAnalysisBridge.GetY(JointNo2);
                                double Pz2 = StructuralModelAnalysisBridge.GetZ(JointNo2);

                                // Intersects the infinite line through this edge with the infinite
                                // line through the extended frame.
                                TwoLinesIntersection3D(0, Px1, Py1, Pz1, Px2, Py2, Pz2, PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z);

                                if (INTERSECTION == 1)
                                {
                                    // Tests the meeting point against the edge segment. Its
                                    // INTERSECTION result is read only after the end-point test
                                    // below.
                                    CheckIfPointOnLine3dTrim(Px1, Py1, Pz1, Px2, Py2, Pz2, Xdouble, Ydouble, Zdouble);

                                    //the intersection lies on an end of the selected frame
                                    //so ignore
                                    if (Math.Abs(PFirst_X - Xdouble) <= 0.001 &
                                                Math.Abs(PFirst_Y - Ydouble) <= 0.001 &
                                                Math.Abs(PFirst_Z - Zdouble) <= 0.001 ||
                                                Math.Abs(PSecond_X - Xdouble) <= 0.001 &
                                                Math.Abs(PSecond_Y - Ydouble) <= 0.001 &
                                                Math.Abs(PSecond_Z - Zdouble) <= 0.001)
                                    {
                                    }
                                    else
                                    {
                                        // The test above drops points within 0.001 of either frame
                                        // end on all three axes. Since & binds tighter than ||, it
                                        // reads as first-end match or second-end match, so an end
                                        // that already touches the edge adds no candidate. Here, 1
                                        // means the point lies on the edge segment.
                                        if (INTERSECTION == 1)
                                        {
                                            // Candidates fill index 1 and then index 2. After the
                                            // second, the edge loop breaks, so one shell
                                            // contributes at most two points and the arrays are
                                            // never written past index 2.
                                            pointNum++;
                                            lineX[pointNum] = Xdouble;
                                            lineY[pointNum] = Ydouble;
                                            lineZ[pointNum] = Zdouble;
                                            if (pointNum == 2)
                                            {
                                                break;
                                            }
                                        }


                                    }
                                }
                            }
                        }

                        // A shell with no candidate is skipped. With one candidate, that point is
                        // used directly and no click-based choice is needed.
                        if (pointNum == 1 | pointNum == 2)
                        {
                            X1 = 0;
                            Y1 = 0;
                            Z1 = 0;

                            if (pointNum == 1)
                            {
                                X1 = lineX[1];
                                Y1 = lineY[1];
                                Z1 = lineZ[1];
                            }

                            // Two candidates occur when the frame line crosses the selected
                            // boundary twice. The choice between them is made relative to the end
                            // picked by the click.
                            if (pointNum == 2)
                            {
                                X1 = lineX[1];
                                Y1 = lineY[1];
                                Z1 = lineZ[1];
                                X2 = lineX[2];
                                Y2 = lineY[2];
                                Z2 = lineZ[2];

                                //same as before
                                if (WhichEnd == 1)
                                {
                                    // Xo becomes 1 when, on any single axis, the first end lies at
                                    // or beyond both candidates on the same side; the nearer
                                    // candidate is then taken. A shared coordinate counts on both
                                    // sides, so a flat layout with equal Z always sets Xo to 1.
                                    // Example: first end (0,0,0) with candidates (2,0,0) and
                                    // (5,0,0) gives distances 2 and 5, and (2,0,0) is kept.
                                    int Xo = 0;
                                    if (PFirst_X <= X1 & PFirst_X <= X2) Xo = 1;
                                    if (PFirst_X >= X1 & PFirst_X >= X2) Xo = 1;
                                    if (PFirst_Y <= Y1 & PFirst_Y <= Y2) Xo = 1;
                                    if (PFirst_Y >= Y1 & PFirst_Y >= Y2) Xo = 1;
                                    if (PFirst_Z <= Z1 & PFirst_Z <= Z2) Xo = 1;
                                    if (PFirst_Z >= Z1 & PFirst_Z >= Z2) Xo = 1;
                                    if (Xo == 1)
                                    {
                                        length1 = Length3D(PFirst_X, PFirst_Y, PFirst_Z, X1, Y1, Z1);
                                        length2 = Length3D(PFirst_X, PFirst_Y, PFirst_Z, X2, Y2, Z2);
                                        // Equal distances switch to the second candidate.
                                        if (length1 >= length2)
                                        {
                                            X1 = X2;
                                            Y1 = Y2;
                                            Z1 = Z2;
                                        }
                                    }
                                    else
                                    {
                                        // Xo is 0 only when the first end lies strictly between
                                        // the candidates on every axis. Candidate 1 is kept if it
                                        // sits past the first end on the frame line, tested within
                                        // 0.001; otherwise candidate 2 is used. Example: ends
                                        // (0,0,0) and (4,4,4) give length 6.928. Candidate 1 at
                                        // (-1,-1,-1) gives 1.732 + 6.928 = 8.660, which equals its
                                        // distance from the second end, so it is kept.
                                        length1 = Length3D(PFirst_X, PFirst_Y, PFirst_Z, X1, Y1, Z1) + length;
                                        length2 = Length3D(PSecond_X, PSecond_Y, PSecond_Z, X1, Y1, Z1);
                                        if (Math.Abs(length1 - length2) > 0.001)
                                        {
                                            X1 = X2;
                                            Y1 = Y2;
                                            Z1 = Z2;
                                        }
                                    }
                                }
                                else
                                {
                                    // This mirrors the first-end branch for the second end. The
                                    // roles of the two ends swap, and the past-the-end test adds
                                    // the frame length to the distance from the second end.
                                    int Xo = 0;
                                    if (PSecond_X <= X1 & PSecond_X <= X2) Xo = 1;
                                    if (PSecond_X >= X1 & PSecond_X >= X2) Xo = 1;
                                    if (PSecond_Y <= Y1 & PSecond_Y <= Y2) Xo = 1;
                                    if (PSecond_Y >= Y1 & PSecond_Y >= Y2) Xo = 1;
                                    if (PSecond_Z <= Z1 & PSecond_Z <= Z2) Xo = 1;
                                    if (PSecond_Z >= Z1 & PSecond_Z >= Z2) Xo = 1;
                                    if (Xo == 1)
                                    {
                                        length1 = Length3D(PSecond_X, PSecond_Y, PSecond_Z, X1, Y1, Z1);
                                        length2 = Length3D(PSecond_X, PSecond_Y, PSecond_Z, X2, Y2, Z2);
                                        if (length1 >= length2)
                                        {
                                            X1 = X2;
                                            Y1 = Y2;
                                            Z1 = Z2;
                                        }
                                    }
                                    else
                                    {
                                        // Example with WhichEnd 2, ends (0,0,0) and (4,4,4), and
                                        // candidates (-1,-1,-1) and (5,5,5). For the first
                                        // candidate, 8.660 + 6.928 = 15.588, which differs from
                                        // 1.732, so (5,5,5), the point past the second end, is
                                        // used instead.
                                        length1 = Length3D(PSecond_X, PSecond_Y, PSecond_Z, X1, Y1, Z1) + length;
                                        length2 = Length3D(PFirst_X, PFirst_Y, PFirst_Z, X1, Y1, Z1);
                                        if (Math.Abs(length1 - length2) > 0.001)
                                        {
                                            X1 = X2;
                                            Y1 = Y2;
                                            Z1 = Z2;
                                        }
                                    }
                                }
                            }



                            // The end to move is recomputed from the chosen point rather than
                            // taken from WhichEnd. Equal distances pick the second end.
                            Length1 = Length3D(PFirst_X, PFirst_Y, PFirst_Z, X1, Y1, Z1);
                            Length2 = Length3D(PSecond_X, PSecond_Y, PSecond_Z, X1, Y1, Z1);


                            int endwhichjoint = 0;
                            int JointNoo1 = 0;
                            // which end is beginning
                            if (Length1 < Length2)
                            {
                                endwhichjoint = 1;
                                JointNoo1 = jointfirstNo;
                            }
                            else
                            {
                                endwhichjoint = 2;
                                JointNoo1 = jointsecondNo;
                            }

                            // The chosen point must fall outside the frame segment, meaning
                            // INTERSECTION is 0, to count as an extension. Otherwise this shell is
                            // passed over and the loop goes on to the next selected shell.
                            CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, X1, Y1, Z1);

                            if (INTERSECTION == 0)
                            {
                                // The joint lookup uses the same 0.01 per-axis box as for frame
                                // targets. The first match reattaches the end and sets the
                                // sentinel 10.
                                for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                {
                                    // Retrieve updated coordinates of the joint via a proxy method
                                    xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                    yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                    zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                    if (Math.Abs(xx - X1) <= 0.01 &
                                        Math.Abs(yy - Y1) <= 0.01 &
                                        Math.Abs(zz - Z1) <= 0.01)
                                    {
                                        if (endwhichjoint == 1)
                                        {
                                            // First end of the extended frame
                                            StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                        }
                                        else
                                        {
                                            // Second end of the extended frame
                                            StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                        }
                                        endwhichjoint = 10;
                                        break;
                                    }
                                }

                                // Fallback and finish work as in the frame-target branch.
                                // TryAssignNewFrameEndpointJoint receives the chosen point and the
                                // original joint of the end being moved.
                                if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, X1, Y1, Z1, JointNoo1))
                                {
                                    RedrawExtendedFrameConnections();
                                    return;
                                }

                                // Success ends the call, so the plan and elevation objects are not
                                // searched.
                                FinalizeFrameEndpointChange(any);
                                RedrawExtendedFrameConnections();
                                return;

                            }
                        }
                    }
                }





                // ----------------------------------------------------------
                // Now extend from frame to plan...
                // ----------------------------------------------------------

                if (hala == 1 & StructuralModelAnalysisBridge.GetFrameType(any) == 1)
                {
                    // Find a selected line at the level of the frame

                    for (int Ipoint = 1; Ipoint <= Myglobals.LineObjectNumber; Ipoint++)
                    {
                        // Plan targets are searched only when hala is 1 and GetFrameType(any)
                        // returns 1. A line qualifies when it is selected and its first-point Z
                        // equals the frame's first-end Z. That comparison is == on doubles, so a
                        // level that differs only by rounding does not match.
                        double z = ((MainForm)form1temp).LineObject[Ipoint].Z1Real;

                        if (((MainForm)form1temp).LineObject[Ipoint].Selected == 1 & z == PFirst_Z)
                        {
                            // JointCoordinates

                            double x1 = ((MainForm)form1temp).LineObject[Ipoint].X1Real;
                            // Line endpoints are real model coordinates, so the same 3D line
                            // intersection is used as for frames.
                            double y1 = ((MainForm)form1temp).LineObject[Ipoint].Y1Real;
                            double z1 = ((MainForm)form1temp).LineObject[Ipoint].Z1Real;
                            double x2 = ((MainForm)form1temp).LineObject[Ipoint].X2Real;
                            double y2 = ((MainForm)form1temp).LineObject[Ipoint].Y2Real;
                            double z2 = ((MainForm)form1temp).LineObject[Ipoint].Z2Real;
                            int JointNoo1 = 0;

                            // This applies the same three-step test as for frame targets: the
                            // infinite lines meet, the point lies on the drawn line, and the point
                            // lies off the frame.
                            TwoLinesIntersection3D(0, x1, y1, z1, x2, y2, z2, PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z);

                            double X11 = 0, Y11 = 0, Z11 = 0;

                            if (INTERSECTION == 1)
                            {
                                // Intersection point from the infinite-line formula
                                X11 = Xdouble;
                                Y11 = Ydouble;
                                Z11 = Zdouble;

                                // Check that the PointOfIntersection lies on the line but beyond the frame

                                CheckIfPointOnLine3dTrim(x1, y1, z1, x2, y2, z2, X11, Y11, Z11);

                                if (INTERSECTION == 1)
                                {
                                    // Example: a plan line from (6,-2,3) to (6,2,3) and a frame
                                    // from (0,0,3) to (4,0,3) meet at (6,0,3). That point is
                                    // inside the line and outside the frame, so the frame's second
                                    // end, 2 away against 6, moves there.
                                    CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, X11, Y11, Z11);

                                    if (INTERSECTION == 0)
                                    {
                                        //which end is beginning
                                        // the first or the second
                                        int IOioO = 0;

                                        length1 = Length3D(X11, Y11, Z11, PFirst_X, PFirst_Y, PFirst_Z);
                                        length2 = Length3D(X11, Y11, Z11, PSecond_X, PSecond_Y, PSecond_Z);
                                        if (length1 < length2)
                                        {
                                            JointNoo1 = jointfirstNo;
                                            IOioO = 1;
                                        }
                                        else
                                        {
                                            JointNoo1 = jointsecondNo;
                                            IOioO = 2;
                                        }

                                        // Looks for an existing joint at the intersection point,
                                        // using the 0.01 tolerance on each axis.
                                        for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                        {
                                            // Retrieve updated coordinates of the joint via a proxy method
                                            xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                            yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                            zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                            if (Math.Abs(xx - X11) <= 0.01 &
                                                Math.Abs(yy - Y11) <= 0.01 &
                                                Math.Abs(zz - Z11) <= 0.01)
                                            {
                                                if (IOioO == 1)
                                                {
                                                    // First end of the extended frame
                                                    StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                                }
                                                else
                                                {
                                                    // Second end of the extended frame
                                                    StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                                }
                                                IOioO = 10;
                                                break;
                                            }
                                        }

                                        // Without a joint match, a new endpoint joint is
                                        // requested. A failure still rebuilds connections but
                                        // skips FinalizeFrameEndpointChange, and either outcome
                                        // returns.
                                        if (IOioO != 10 && !TryAssignNewFrameEndpointJoint(any, IOioO, X11, Y11, Z11, JointNoo1))
                                        {
                                            RedrawExtendedFrameConnections();
                                            return;
                                        }

                                        FinalizeFrameEndpointChange(any);
                                        RedrawExtendedFrameConnections();
                                        return;

                                    }
                                }
                            }
                        }
                    }
                    // ----------------------------------------------------------
                    // ----------------------------------------------------------
                    // Find circle, arc, ellipse, ... intersecting the frame
                    // ----------------------------------------------------------

                    for (int Ipoint = 1; Ipoint <= Myglobals.CircleObjectNumber; Ipoint++)
                    {
                        // A circle qualifies when it is selected and lies at exactly the frame's
                        // first-end Z. Its centre and size come from the form's real-coordinate
                        // fields.
                        double z = ((MainForm)form1temp).CircleObject[Ipoint].ZReal;

                        //  if selected and same z with the first end of the frame
                        if (((MainForm)form1temp).CircleObject[Ipoint].Selected == 1 & z == PFirst_Z)
                        {

                            double xc = ((MainForm)form1temp).CircleObject[Ipoint].XReal;
                            double yc = ((MainForm)form1temp).CircleObject[Ipoint].YReal;
                            // Half the stored Diameter is assigned, so the helper receives the
                            // radius despite the variable name.
                            double diameter = ((MainForm)form1temp).CircleObject[Ipoint].Diameter / 2;
                            // The helper's return value is stored in INTERSECTION, and its points
                            // are read from intersection1 and intersection2 as X and Y only. The
                            // test is therefore planar, and Z is supplied later from the frame's
                            // first end.
                            INTERSECTION = LineCircleIntersection2DExtend(xc, yc, diameter, PFirst_X, PFirst_Y, PSecond_X, PSecond_Y);

                            // Return codes 1 and 11 select intersection1, 12 selects
                            // intersection2, and 2 supplies both. Any other code skips this
                            // circle.
                            if (INTERSECTION == 1 | INTERSECTION == 2 | INTERSECTION == 11 | INTERSECTION == 12)
                            {
                                X1 = 0;
                                Y1 = 0;

                                if (INTERSECTION == 1 | INTERSECTION == 11)
                                {

                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                }

                                if (INTERSECTION == 12)
                                {
                                    X1 = intersection2.X;
                                    Y1 = intersection2.Y;
                                }

                                // With two points, the click-based WhichEnd choice runs in 2D, on
                                // X and Y alone.
                                if (INTERSECTION == 2)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                    X2 = intersection2.X;
                                    Y2 = intersection2.Y;

                                    //same as before
                                    if (WhichEnd == 1)
                                    {
                                        int Xo = 0;
                                        if (PFirst_X <= X1 & PFirst_X <= X2) Xo = 1;
                                        if (PFirst_X >= X1 & PFirst_X >= X2) Xo = 1;
                                        if (PFirst_Y <= Y1 & PFirst_Y <= Y2) Xo = 1;
                                        if (PFirst_Y >= Y1 & PFirst_Y >= Y2) Xo = 1;
                                        // Xo is 1 when the first end is at or past both points on
                                        // the same side in X or in Y; the nearer point is then
                                        // kept, and a tie takes the second. Example: first end
                                        // (0,0) with points (3,1) and (7,1) satisfies 0 <= 3 and 0
                                        // <= 7 in X, so (3,1), 3.162 away, is kept.
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                            length2 = Length2D(PFirst_X, PFirst_Y, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            // When the first end lies strictly between the points
                                            // in both X and Y, point 1 is kept only if it sits
                                            // past the first end within 0.001. Example: ends (0,0)
                                            // and (4,4) give length 5.657. Point (-1,-1) gives
                                            // 1.414 + 5.657 = 7.071, which equals its distance
                                            // from (4,4), so it is kept.
                                            length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1) + length;
                                            length2 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        int Xo = 0;
                                        if (PSecond_X <= X1 & PSecond_X <= X2) Xo = 1;
                                        if (PSecond_X >= X1 & PSecond_X >= X2) Xo = 1;
                                        if (PSecond_Y <= Y1 & PSecond_Y <= Y2) Xo = 1;
                                        if (PSecond_Y >= Y1 & PSecond_Y >= Y2) Xo = 1;
                                        // Second-end version of the same choice: the roles of
                                        // PFirst and PSecond swap throughout.
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                            length2 = Length2D(PSecond_X, PSecond_Y, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            // Example: ends (0,0) and (4,4) with points (-1,-1)
                                            // and (5,5). For (-1,-1), 7.071 + 5.657 = 12.728
                                            // against 1.414, so point 2, (5,5), lying past the
                                            // second end, is used.
                                            length1 = Length2D(PSecond_X, PSecond_Y, X1, Y1) + length;
                                            length2 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                }

                                // The end to move is the one nearer the chosen point in XY. Ties
                                // pick the second end.
                                length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                length2 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                int endwhichjoint = 0;
                                int jointno = 0;
                                if (length1 < length2)
                                {
                                    endwhichjoint = 1;
                                    jointno = jointfirstNo;
                                }
                                else
                                {
                                    endwhichjoint = 2;
                                    jointno = jointsecondNo;
                                }


                                // The found point takes the frame's first-end Z, which the level
                                // test above has already matched to the circle's Z.
                                double Xx = X1;
                                double Yy = Y1;
                                double Zz = PFirst_Z;

                                // The point must fall outside the frame. Otherwise this circle
                                // gives no extension and the loop moves on to the next circle.
                                CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, Xx, Yy, Zz);

                                if (INTERSECTION == 0)
                                {
                                    // Joint lookup at (Xx, Yy, Zz) with the 0.01 per-axis
                                    // tolerance; the first match wins.
                                    for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                    {
                                        // Retrieve updated coordinates of the joint via a proxy method
                                        xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                        yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                        zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                        if (Math.Abs(xx - Xx) <= 0.01 &
                                            Math.Abs(yy - Yy) <= 0.01 &
                                            Math.Abs(zz - Zz) <= 0.01)
                                        {
                                            if (endwhichjoint == 1)
                                            {
                                                // First end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                            }
                                            else
                                            {
                                                // Second end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                            }
                                            endwhichjoint = 10;
                                            break;
                                        }
                                    }

                                    // Fallback to a new joint, then finish and return, as in the
                                    // other branches.
                                    if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, Xx, Yy, Zz, jointno))
                                    {
                                        RedrawExtendedFrameConnections();
                                        return;
                                    }

                                    FinalizeFrameEndpointChange(any);
                                    RedrawExtendedFrameConnections();
                                    return;

                                }
                            }
                        }
                    }


                    // ----------------------------------------------------------
                    //arch1
                    // ----------------------------------------------------------
                    for (int Ipoint = 1; Ipoint <= Myglobals.ArchObjectNumber; Ipoint++)
                    {
                        // Arcs use the same level test, centre and halved Diameter as circles, and
                        // add a start angle and a sweep.
                        double z = ((MainForm)form1temp).ArchObject[Ipoint].ZReal;

                        //  if selected and same z with the first end of the frame
                        if (((MainForm)form1temp).ArchObject[Ipoint].Selected == 1 & z == PFirst_Z)
                        {

                            // center and radius
                            double xc = ((MainForm)form1temp).ArchObject[Ipoint].XReal;
                            double yc = ((MainForm)form1temp).ArchObject[Ipoint].YReal;
                            double diameter = ((MainForm)form1temp).ArchObject[Ipoint].Diameter / 2;

                            // edges
                            double angle1 = ((MainForm)form1temp).ArchObject[Ipoint].Angle1;
                            double angle2 = ((MainForm)form1temp).ArchObject[Ipoint].Angle2;
                            // The end angle is the start plus Angle2, wrapped once if it reaches
                            // 360. Example: Angle1 300 and Angle2 90 give 390, stored as 30. A
                            // single subtraction is enough only while the sum stays below 720.
                            double angleEnd = angle1 + angle2;
                            if (angleEnd >= 360) angleEnd = angleEnd - 360;
                            // The plan branch passes 0 as the first argument, while the elevation
                            // arc branch passes 1. The return code and points are read exactly as
                            // for circles.
                            INTERSECTION = LineArchIntersection2DExtend(0, xc, yc, diameter, angle1, angleEnd, PFirst_X, PFirst_Y, PSecond_X, PSecond_Y);

                            // The code reading and two-point choice repeat the circle branch line
                            // for line, so a change to one of these branches needs the same change
                            // in the others.
                            if (INTERSECTION == 1 | INTERSECTION == 2 | INTERSECTION == 11 | INTERSECTION == 12)
                            {
                                X1 = 0;
                                Y1 = 0;

                                if (INTERSECTION == 1 | INTERSECTION == 11)
                                {

                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                }

                                if (INTERSECTION == 12)
                                {
                                    X1 = intersection2.X;
                                    Y1 = intersection2.Y;
                                }

                                if (INTERSECTION == 2)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                    X2 = intersection2.X;
                                    Y2 = intersection2.Y;

                                    //same as before
                                    if (WhichEnd == 1)
                                    {
                                        int Xo = 0;
                                        // Edge case: with first end (2,0) and points (2,-3) and
                                        // (2,5), the X tests 2 <= 2 and 2 <= 2 set Xo to 1 even
                                        // though the end lies between the points in Y. The nearer
                                        // point, (2,-3) at 3 against 5, is then kept.
                                        if (PFirst_X <= X1 & PFirst_X <= X2) Xo = 1;
                                        if (PFirst_X >= X1 & PFirst_X >= X2) Xo = 1;
                                        if (PFirst_Y <= Y1 & PFirst_Y <= Y2) Xo = 1;
                                        if (PFirst_Y >= Y1 & PFirst_Y >= Y2) Xo = 1;
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                            length2 = Length2D(PFirst_X, PFirst_Y, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1) + length;
                                            length2 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        int Xo = 0;
                                        if (PSecond_X <= X1 & PSecond_X <= X2) Xo = 1;
                                        if (PSecond_X >= X1 & PSecond_X >= X2) Xo = 1;
                                        if (PSecond_Y <= Y1 & PSecond_Y <= Y2) Xo = 1;
                                        if (PSecond_Y >= Y1 & PSecond_Y >= Y2) Xo = 1;
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                            length2 = Length2D(PSecond_X, PSecond_Y, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(PSecond_X, PSecond_Y, X1, Y1) + length;
                                            length2 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                }

                                // End selection, the first-end Z, the segment test and the joint
                                // lookup all follow the circle branch.
                                length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                length2 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                int endwhichjoint = 0;
                                int jointno = 0;
                                if (length1 < length2)
                                {
                                    endwhichjoint = 1;
                                    jointno = jointfirstNo;
                                }
                                else
                                {
                                    endwhichjoint = 2;
                                    jointno = jointsecondNo;
                                }


                                double Xx = X1;
                                double Yy = Y1;
                                double Zz = PFirst_Z;

                                // The arc point must fall outside the frame segment to be used.
                                CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, Xx, Yy, Zz);

                                if (INTERSECTION == 0)
                                {
                                    for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                    {
                                        // Retrieve updated coordinates of the joint via a proxy method
                                        xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                        yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                        zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                        if (Math.Abs(xx - Xx) <= 0.01 &
                                            Math.Abs(yy - Yy) <= 0.01 &
                                            Math.Abs(zz - Zz) <= 0.01)
                                        {
                                            if (endwhichjoint == 1)
                                            {
                                                // First end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                            }
                                            else
                                            {
                                                // Second end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                            }
                                            endwhichjoint = 10;
                                            break;
                                        }
                                    }

                                    // Fallback to a new joint, then finish and return.
                                    if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, Xx, Yy, Zz, jointno))
                                    {
                                        RedrawExtendedFrameConnections();
                                        return;
                                    }

                                    FinalizeFrameEndpointChange(any);
                                    RedrawExtendedFrameConnections();
                                    return;

                                }
                            }
                        }
                    }
                    //---------------------------------------------------
                    //ellipse
                    for (int Ipoint = 1; Ipoint <= Myglobals.EllipseObjectNumber; Ipoint++)
                    {
                        // An ellipse qualifies on selection and exact level. Both stored diameters
                        // are halved into semi-axes, and the rotation is passed as stored, whereas
                        // the elevation ellipse branch negates it.
                        double z = ((MainForm)form1temp).EllipseObject[Ipoint].ZReal;

                        //  if selected and same z with the first end of the frame
                        if (((MainForm)form1temp).EllipseObject[Ipoint].Selected == 1 & z == PFirst_Z)
                        {


                            // center
                            double xc = ((MainForm)form1temp).EllipseObject[Ipoint].XReal;
                            double yc = ((MainForm)form1temp).EllipseObject[Ipoint].YReal;

                            // diameters and rotation
                            double diameter1 = ((MainForm)form1temp).EllipseObject[Ipoint].Diameter1 / 2;
                            double diameter2 = ((MainForm)form1temp).EllipseObject[Ipoint].Diameter2 / 2;
                            double rotationAngle = ((MainForm)form1temp).EllipseObject[Ipoint].RotatedAngle;

                            // The return code and intersection1/intersection2 are read as for
                            // circles and arcs.
                            INTERSECTION = LineEllipseIntersections2DExtend(xc, yc, diameter1, diameter2, rotationAngle,
                                                                            PFirst_X, PFirst_Y, PSecond_X, PSecond_Y);

                            if (INTERSECTION == 1 | INTERSECTION == 2 | INTERSECTION == 11 | INTERSECTION == 12)
                            {
                                X1 = 0;
                                Y1 = 0;

                                if (INTERSECTION == 1 | INTERSECTION == 11)
                                {

                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                }

                                if (INTERSECTION == 12)
                                {
                                    X1 = intersection2.X;
                                    Y1 = intersection2.Y;
                                }

                                if (INTERSECTION == 2)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                    X2 = intersection2.X;
                                    Y2 = intersection2.Y;

                                    //same as before
                                    if (WhichEnd == 1)
                                    {
                                        int Xo = 0;
                                        if (PFirst_X <= X1 & PFirst_X <= X2) Xo = 1;
                                        if (PFirst_X >= X1 & PFirst_X >= X2) Xo = 1;
                                        if (PFirst_Y <= Y1 & PFirst_Y <= Y2) Xo = 1;
                                        if (PFirst_Y >= Y1 & PFirst_Y >= Y2) Xo = 1;
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                            length2 = Length2D(PFirst_X, PFirst_Y, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1) + length;
                                            length2 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                            // For a point past the first end the two sums match.
                                            // For a point past the second end they differ by twice
                                            // the frame length. Example: length 4 with a point 1
                                            // beyond the second end gives 5 + 4 = 9 against 1.
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        int Xo = 0;
                                        if (PSecond_X <= X1 & PSecond_X <= X2) Xo = 1;
                                        if (PSecond_X >= X1 & PSecond_X >= X2) Xo = 1;
                                        if (PSecond_Y <= Y1 & PSecond_Y <= Y2) Xo = 1;
                                        if (PSecond_Y >= Y1 & PSecond_Y >= Y2) Xo = 1;
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                            length2 = Length2D(PSecond_X, PSecond_Y, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(PSecond_X, PSecond_Y, X1, Y1) + length;
                                            length2 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                }

                                // The end nearer the chosen point moves; equal distances pick the
                                // second end.
                                length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                length2 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                int endwhichjoint = 0;
                                int jointno = 0;
                                if (length1 < length2)
                                {
                                    endwhichjoint = 1;
                                    jointno = jointfirstNo;
                                }
                                else
                                {
                                    endwhichjoint = 2;
                                    jointno = jointsecondNo;
                                }


                                double Xx = X1;
                                double Yy = Y1;
                                double Zz = PFirst_Z;

                                // The ellipse point must fall outside the frame segment to count.
                                CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, Xx, Yy, Zz);

                                if (INTERSECTION == 0)
                                {
                                    for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                    {
                                        // Retrieve updated coordinates of the joint via a proxy method
                                        xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                        yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                        zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                        if (Math.Abs(xx - Xx) <= 0.01 &
                                            Math.Abs(yy - Yy) <= 0.01 &
                                            Math.Abs(zz - Zz) <= 0.01)
                                        {
                                            if (endwhichjoint == 1)
                                            {
                                                // First end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                            }
                                            else
                                            {
                                                // Second end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                            }
                                            endwhichjoint = 10;
                                            break;
                                        }
                                    }

                                    // Fallback to a new joint, then finish and return.
                                    if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, Xx, Yy, Zz, jointno))
                                    {
                                        RedrawExtendedFrameConnections();
                                        return;
                                    }

                                    FinalizeFrameEndpointChange(any);
                                    RedrawExtendedFrameConnections();
                                    return;

                                }
                            }
                        }
                    }
                    //--------------------------------------------------
                    // archellipse
                    for (int Ipoint = 1; Ipoint <= Myglobals.ArchEllipseObjectNumber; Ipoint++)
                    {
                        // Arc-ellipses combine the ellipse inputs (centre, semi-axes, rotation)
                        // with the arc inputs (start angle and sweep), under the same selection
                        // and level test.
                        double z = ((MainForm)form1temp).ArchEllipseObject[Ipoint].ZReal;

                        //  if selected and same z with the first end of the frame
                        if (((MainForm)form1temp).ArchEllipseObject[Ipoint].Selected == 1 & z == PFirst_Z)
                        {


                            // center
                            double xc = ((MainForm)form1temp).ArchEllipseObject[Ipoint].XReal;
                            double yc = ((MainForm)form1temp).ArchEllipseObject[Ipoint].YReal;

                            // diameters and rotation
                            double diameter1 = ((MainForm)form1temp).ArchEllipseObject[Ipoint].Diameter1 / 2;
                            double diameter2 = ((MainForm)form1temp).ArchEllipseObject[Ipoint].Diameter2 / 2;
                            double rotationAngle = ((MainForm)form1temp).ArchEllipseObject[Ipoint].RotatedAngle;

                            // edges
                            double angle1 = ((MainForm)form1temp).ArchEllipseObject[Ipoint].Angle1;
                            double angle2 = ((MainForm)form1temp).ArchEllipseObject[Ipoint].Angle2;
                            double angleEnd = angle1 + angle2;
                            // Example: Angle1 200 and Angle2 160 give 360, which wraps to 0.
                            if (angleEnd >= 360) angleEnd = angleEnd - 360;



                            // The plan call passes 0 first, and the elevation arc-ellipse call
                            // passes 1. Results are read as in the other curve branches.
                            INTERSECTION = LineArchEllipseIntersections2DExtend(0, xc, yc, diameter1, diameter2, rotationAngle, angle1, angleEnd,
                                                                                PFirst_X, PFirst_Y, PSecond_X, PSecond_Y);

                            if (INTERSECTION == 1 | INTERSECTION == 2 | INTERSECTION == 11 | INTERSECTION == 12)
                            {
                                X1 = 0;
                                Y1 = 0;

                                if (INTERSECTION == 1 | INTERSECTION == 11)
                                {

                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                }

                                if (INTERSECTION == 12)
                                {
                                    X1 = intersection2.X;
                                    Y1 = intersection2.Y;
                                }

                                if (INTERSECTION == 2)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                    X2 = intersection2.X;
                                    Y2 = intersection2.Y;

                                    //same as before
                                    if (WhichEnd == 1)
                                    {
                                        int Xo = 0;
                                        if (PFirst_X <= X1 & PFirst_X <= X2) Xo = 1;
                                        if (PFirst_X >= X1 & PFirst_X >= X2) Xo = 1;
                                        if (PFirst_Y <= Y1 & PFirst_Y <= Y2) Xo = 1;
                                        if (PFirst_Y >= Y1 & PFirst_Y >= Y2) Xo = 1;
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                            length2 = Length2D(PFirst_X, PFirst_Y, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1) + length;
                                            length2 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        int Xo = 0;
                                        if (PSecond_X <= X1 & PSecond_X <= X2) Xo = 1;
                                        if (PSecond_X >= X1 & PSecond_X >= X2) Xo = 1;
                                        if (PSecond_Y <= Y1 & PSecond_Y <= Y2) Xo = 1;
                                        if (PSecond_Y >= Y1 & PSecond_Y >= Y2) Xo = 1;
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                            length2 = Length2D(PSecond_X, PSecond_Y, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(PSecond_X, PSecond_Y, X1, Y1) + length;
                                            length2 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                }

                                // End selection for the arc-ellipse point; ties pick the second
                                // end.
                                length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                length2 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                int endwhichjoint = 0;
                                int jointno = 0;
                                if (length1 < length2)
                                {
                                    endwhichjoint = 1;
                                    jointno = jointfirstNo;
                                }
                                else
                                {
                                    endwhichjoint = 2;
                                    jointno = jointsecondNo;
                                }


                                double Xx = X1;
                                double Yy = Y1;
                                double Zz = PFirst_Z;



                                // The arc-ellipse point, at the frame's first-end Z, must lie off
                                // the frame segment.
                                CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, Xx, Yy, Zz);

                                if (INTERSECTION == 0)
                                {
                                    for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                    {
                                        // Retrieve updated coordinates of the joint via a proxy method
                                        xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                        yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                        zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                        if (Math.Abs(xx - Xx) <= 0.01 &
                                            Math.Abs(yy - Yy) <= 0.01 &
                                            Math.Abs(zz - Zz) <= 0.01)
                                        {
                                            if (endwhichjoint == 1)
                                            {
                                                // First end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                            }
                                            else
                                            {
                                                // Second end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                            }
                                            endwhichjoint = 10;
                                            break;
                                        }
                                    }

                                    // Fallback to a new joint, then finish and return.
                                    if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, Xx, Yy, Zz, jointno))
                                    {
                                        RedrawExtendedFrameConnections();
                                        return;
                                    }

                                    FinalizeFrameEndpointChange(any);
                                    RedrawExtendedFrameConnections();
                                    return;

                                }
                            }
                        }
                    }
                    // --------------------------------------------------
                    // Find a selected region at the level of the frame
                    for (int Ipoint = 1; Ipoint <= Myglobals.RegionObjectNumber; Ipoint++)
                    {
                        // A region takes its level from the Z of its first vertex, and that must
                        // equal the frame's first-end Z exactly.
                        double z = ((MainForm)form1temp).RegionObject[Ipoint].ZReal[1];

                        if (((MainForm)form1temp).RegionObject[Ipoint].Selected == 1 & z == PFirst_Z)
                        {
                            // Edges of the region intersecting the frame
                            pointNum = 0;
                            // Vertices are numbered from 1. Edge Ipoint1 joins vertex Ipoint1 to
                            // vertex Ipoint1 + 1, replaced by vertex 1 on the last edge so that
                            // the outline is closed.
                            for (int Ipoint1 = 1;
                             Ipoint1 <= ((MainForm)form1temp).RegionObject[Ipoint].PointNumbers;
                                 Ipoint1++)
                            {

                                double xx1 = ((MainForm)form1temp).RegionObject[Ipoint].XReal[Ipoint1];
                                double yy1 = ((MainForm)form1temp).RegionObject[Ipoint].YReal[Ipoint1];
                                double zz1 = ((MainForm)form1temp).RegionObject[Ipoint].ZReal[Ipoint1];
                                double xx2 = ((MainForm)form1temp).RegionObject[Ipoint].XReal[Ipoint1 + 1];
                                double yy2 = ((MainForm)form1temp).RegionObject[Ipoint].YReal[Ipoint1 + 1];
                                double zz2 = ((MainForm)form1temp).RegionObject[Ipoint].ZReal[Ipoint1 + 1];

                                if (Ipoint1 == ((MainForm)form1temp).RegionObject[Ipoint].PointNumbers)
                                {
                                    xx2 = ((MainForm)form1temp).RegionObject[Ipoint].XReal[1];
                                    yy2 = ((MainForm)form1temp).RegionObject[Ipoint].YReal[1];
                                    zz2 = ((MainForm)form1temp).RegionObject[Ipoint].ZReal[1];
                                }

                                // Edges are tested with the 3D line intersection, using the
                                // region's real vertex coordinates.
                                TwoLinesIntersection3D(0, xx1, yy1, zz1, xx2, yy2, zz2, PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z);

                                if (INTERSECTION == 1)
                                {

                                    //the intersection lies on an end of the selected frame
                                    //so ignore
                                    if (Math.Abs(PFirst_X - Xdouble) <= 0.001 &
                                                Math.Abs(PFirst_Y - Ydouble) <= 0.001 &
                                                Math.Abs(PFirst_Z - Zdouble) <= 0.001 ||
                                                Math.Abs(PSecond_X - Xdouble) <= 0.001 &
                                                Math.Abs(PSecond_Y - Ydouble) <= 0.001 &
                                                Math.Abs(PSecond_Z - Zdouble) <= 0.001)
                                    {
                                    }
                                    else
                                    {

                                        // Once a point passes the frame-end filter (either end
                                        // within 0.001 on all axes), it must also lie on the edge
                                        // segment to count.
                                        CheckIfPointOnLine3dTrim(xx1, yy1, zz1, xx2, yy2, zz2, Xdouble, Ydouble, Zdouble);
                                        if (INTERSECTION == 1)
                                        {
                                            // Only X and Y are stored for region candidates,
                                            // because the later steps take Z from the frame's
                                            // first end.
                                            pointNum++;
                                            lineX[pointNum] = Xdouble;
                                            lineY[pointNum] = Ydouble;
                                            if (pointNum == 2)
                                            {

                                                break;
                                            }
                                        }


                                    }
                                }
                            }

                            // One or two candidates go on to the choice below; a region with none
                            // is skipped.
                            if (pointNum == 1 | pointNum == 2)
                            {
                                X1 = 0;
                                Y1 = 0;

                                if (pointNum == 1)
                                {
                                    X1 = lineX[1];
                                    Y1 = lineY[1];
                                }

                                if (pointNum == 2)
                                {
                                    X1 = lineX[1];
                                    Y1 = lineY[1];
                                    X2 = lineX[2];
                                    Y2 = lineY[2];

                                    //same as before
                                    if (WhichEnd == 1)
                                    {
                                        // The first-end choice follows the circle branch. With a
                                        // level region, the shared Z is not part of the test, but
                                        // a shared X or Y still sets Xo.
                                        int Xo = 0;
                                        if (PFirst_X <= X1 & PFirst_X <= X2) Xo = 1;
                                        if (PFirst_X >= X1 & PFirst_X >= X2) Xo = 1;
                                        if (PFirst_Y <= Y1 & PFirst_Y <= Y2) Xo = 1;
                                        if (PFirst_Y >= Y1 & PFirst_Y >= Y2) Xo = 1;
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                            length2 = Length2D(PFirst_X, PFirst_Y, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1) + length;
                                            length2 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        int Xo = 0;
                                        if (PSecond_X <= X1 & PSecond_X <= X2) Xo = 1;
                                        if (PSecond_X >= X1 & PSecond_X >= X2) Xo = 1;
                                        if (PSecond_Y <= Y1 & PSecond_Y <= Y2) Xo = 1;
                                        if (PSecond_Y >= Y1 & PSecond_Y >= Y2) Xo = 1;
                                        // Example: frame (0,0)-(3,0) is clicked near (3,0), and
                                        // the region's edges cross its line at (5,0) and (8,0).
                                        // Since 3 <= 5 and 3 <= 8 in X, Xo is 1 and the nearer
                                        // point, (5,0), is kept.
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                            length2 = Length2D(PSecond_X, PSecond_Y, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(PSecond_X, PSecond_Y, X1, Y1) + length;
                                            length2 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                }

                                // The end nearer the chosen point moves; ties pick the second end.
                                length1 = Length2D(PFirst_X, PFirst_Y, X1, Y1);
                                length2 = Length2D(PSecond_X, PSecond_Y, X1, Y1);
                                int endwhichjoint = 0;
                                int jointno = 0;
                                if (length1 < length2)
                                {
                                    endwhichjoint = 1;
                                    jointno = jointfirstNo;
                                }
                                else
                                {
                                    endwhichjoint = 2;
                                    jointno = jointsecondNo;
                                }


                                double Xx = X1;
                                double Yy = Y1;
                                double Zz = PFirst_Z;

                                // The region point must lie off the frame segment to count as an
                                // extension.
                                CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, Xx, Yy, Zz);

                                if (INTERSECTION == 0)
                                {
                                    // Joint lookup at the region point with the 0.01 per-axis
                                    // tolerance.
                                    for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                    {


                                        // Retrieve updated coordinates of the joint via a proxy method
                                        xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                        yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                        zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                        if (Math.Abs(xx - Xx) <= 0.01 &
                                            Math.Abs(yy - Yy) <= 0.01 &
                                            Math.Abs(zz - Zz) <= 0.01)
                                        {
                                            if (endwhichjoint == 1)
                                            {
                                                // First end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                            }
                                            else
                                            {
                                                // Second end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                            }
                                            endwhichjoint = 10;
                                            break;
                                        }
                                    }

                                    // Fallback to a new joint, then finish and return.
                                    if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, Xx, Yy, Zz, jointno))
                                    {
                                        RedrawExtendedFrameConnections();
                                        return;
                                    }

                                    FinalizeFrameEndpointChange(any);
                                    RedrawExtendedFrameConnections();
                                    return;

                                }
                            }
                        }
                    }
                }






                // ----------------------------------------------------------
                // Now extend from frame to elevation...
                // ----------------------------------------------------------

                if (hala == 2)
                {
                    // Find a selected line intersecting the frame
                    for (int Ipoint = 1; Ipoint <= Myglobals.LineObjectNumberE; Ipoint++)
                    {
                        // Elevation targets are searched only when hala is 2. Elevation lines have
                        // no level test: any selected line is tried, using its real 3D endpoint
                        // coordinates.
                        if (((MainForm)form1temp).LineObjectE[Ipoint].Selected == 1)
                        {
                            // JointCoordinates
                            double x1 = ((MainForm)form1temp).LineObjectE[Ipoint].X1Real;
                            double y1 = ((MainForm)form1temp).LineObjectE[Ipoint].Y1Real;
                            double z1 = ((MainForm)form1temp).LineObjectE[Ipoint].Z1Real;
                            double x2 = ((MainForm)form1temp).LineObjectE[Ipoint].X2Real;
                            double y2 = ((MainForm)form1temp).LineObjectE[Ipoint].Y2Real;
                            double z2 = ((MainForm)form1temp).LineObjectE[Ipoint].Z2Real;
                            int JointNoo1 = 0;

                            // This applies the same three-step test as for plan lines: the lines
                            // meet, the point is on the drawn line, and the point is off the
                            // frame.
                            TwoLinesIntersection3D(0, x1, y1, z1, x2, y2, z2, PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z);

                            double X11 = 0, Y11 = 0, Z11 = 0;

                            if (INTERSECTION == 1)
                            {
                                // Intersection point from the infinite-line formula
                                X11 = Xdouble;
                                Y11 = Ydouble;
                                Z11 = Zdouble;


                                CheckIfPointOnLine3dTrim(x1, y1, z1, x2, y2, z2, X11, Y11, Z11);

                                if (INTERSECTION == 1)
                                {
                                    CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, X11, Y11, Z11);

                                    // Example: a column frame from (2,0,0) to (2,0,3) and an
                                    // elevation line from (0,0,4) to (5,0,4) meet at (2,0,4). The
                                    // second end, 1 away against 4, moves up to it.
                                    if (INTERSECTION == 0)
                                    {
                                        //which end is beginning
                                        // the first or the second
                                        int IOioO = 0;

                                        length1 = Length3D(X11, Y11, Z11, PFirst_X, PFirst_Y, PFirst_Z);
                                        length2 = Length3D(X11, Y11, Z11, PSecond_X, PSecond_Y, PSecond_Z);
                                        if (length1 < length2)
                                        {
                                            JointNoo1 = jointfirstNo;
                                            IOioO = 1;
                                        }
                                        else
                                        {
                                            JointNoo1 = jointsecondNo;
                                            IOioO = 2;
                                        }

                                        // Joint lookup at the intersection point with the 0.01
                                        // per-axis tolerance.
                                        for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                        {
                                            // Retrieve updated coordinates of the joint via a proxy method
                                            xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                            yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                            zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                            if (Math.Abs(xx - X11) <= 0.01 &
                                                Math.Abs(yy - Y11) <= 0.01 &
                                                Math.Abs(zz - Z11) <= 0.01)
                                            {
                                                if (IOioO == 1)
                                                {
                                                    // First end of the extended frame
                                                    StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                                }
                                                else
                                                {
                                                    // Second end of the extended frame
                                                    StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                                }
                                                IOioO = 10;
                                                break;
                                            }
                                        }

                                        // Fallback to a new joint, then finish and return.
                                        if (IOioO != 10 && !TryAssignNewFrameEndpointJoint(any, IOioO, X11, Y11, Z11, JointNoo1))
                                        {
                                            RedrawExtendedFrameConnections();
                                            return;
                                        }

                                        FinalizeFrameEndpointChange(any);
                                        RedrawExtendedFrameConnections();
                                        return;

                                    }
                                }
                            }
                        }
                    }

                    // ----------------------------------------------------------
                    // ----------------------------------------------------------
                    double elevX1 = StructuralModelAnalysisBridge.GetDisplayElevX(jointfirstNo);
                    double elevY1 = StructuralModelAnalysisBridge.GetDisplayElevY(jointfirstNo);
                    double elevX2 = StructuralModelAnalysisBridge.GetDisplayElevX(jointsecondNo);
                    double elevY2 = StructuralModelAnalysisBridge.GetDisplayElevY(jointsecondNo);



                    //find the circle in elevation.
                    for (int Ipoint = 1; Ipoint <= Myglobals.CircleObjectNumberE; Ipoint++)
                    {
                        // Elevation circles use their display centre, X2d and Y2d, and their
                        // radius is scaled by Myglobals.Zoomelev into the same display units.
                        if (((MainForm)form1temp).CircleObjectE[Ipoint].Selected == 1)
                        {
                            // center,radius
                            double XC = ((MainForm)form1temp).CircleObjectE[Ipoint].X2d;
                            double YC = ((MainForm)form1temp).CircleObjectE[Ipoint].Y2d;
                            double Diameter = ((MainForm)form1temp).CircleObjectE[Ipoint].Diameter / 2 * Myglobals.Zoomelev;

                            // The frame is passed as its display segment. Return codes and points
                            // are read as in plan.
                            INTERSECTION = LineCircleIntersection2DExtend(XC, YC, Diameter, elevX1, elevY1, elevX2, elevY2);
                            if (INTERSECTION == 1 | INTERSECTION == 2 | INTERSECTION == 11 | INTERSECTION == 12)
                            {
                                X1 = 0;
                                Y1 = 0;

                                if (INTERSECTION == 1 | INTERSECTION == 11)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                }
                                if (INTERSECTION == 12)
                                {
                                    X1 = intersection2.X;
                                    Y1 = intersection2.Y;
                                }

                                if (INTERSECTION == 2)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                    X2 = intersection2.X;
                                    Y2 = intersection2.Y;

                                    // The two-point choice works in display coordinates, so the
                                    // frame length is scaled by Zoomelev before it is added.
                                    // Example: length 3 with Zoomelev 20 adds 60 display units.
                                    if (WhichEnd == 1)
                                    {
                                        int Xo = 0;
                                        if (elevX1 <= X1 & elevX1 <= X2) Xo = 1;
                                        if (elevX1 >= X1 & elevX1 >= X2) Xo = 1;
                                        if (elevY1 <= Y1 & elevY1 <= Y2) Xo = 1;
                                        if (elevY1 >= Y1 & elevY1 >= Y2) Xo = 1;

                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(elevX1, elevY1, X1, Y1);
                                            length2 = Length2D(elevX1, elevY1, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            // The 0.001 tolerance here compares display distances,
                                            // not model distances.
                                            length1 = Length2D(elevX1, elevY1, X1, Y1) + length * Myglobals.Zoomelev;
                                            length2 = Length2D(elevX2, elevY2, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }


                                        }
                                    }
                                    else
                                    {
                                        int Xo = 0;

                                        if (elevX2 <= X1 & elevX2 <= X2) Xo = 1;
                                        if (elevX2 >= X1 & elevX2 >= X2) Xo = 1;
                                        if (elevY2 <= Y1 & elevY2 <= Y2) Xo = 1;
                                        if (elevY2 >= Y1 & elevY2 >= Y2) Xo = 1;

                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(elevX2, elevY2, X1, Y1);
                                            length2 = Length2D(elevX2, elevY2, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(elevX2, elevY2, X1, Y1) + length * Myglobals.Zoomelev;
                                            length2 = Length2D(elevX1, elevY1, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }

                                        }
                                    }
                                }

                                // The end nearer the chosen display point moves; ties pick the
                                // second end.
                                length1 = Length2D(elevX1, elevY1, X1, Y1);
                                length2 = Length2D(elevX2, elevY2, X1, Y1);
                                int endwhichjoint = 0;
                                int jointno = 0;
                                if (length1 < length2)
                                {
                                    endwhichjoint = 1;
                                    jointno = jointfirstNo;
                                }
                                else
                                {
                                    endwhichjoint = 2;
                                    jointno = jointsecondNo;
                                }

                                // Converts the chosen display point back to model coordinates,
                                // which the code reads from Xdouble, Ydouble and Zdouble. They are
                                // copied at once because other geometry helpers in this class
                                // write the same fields.
                                getRealFromElevationPoint(X1, Y1);

                                double realx = Xdouble;
                                double realy = Ydouble;
                                double realz = Zdouble;



                                // The converted model point must lie off the frame segment to
                                // count as an extension.
                                CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, realx, realy, realz);

                                if (INTERSECTION == 0)
                                {
                                    // The joint lookup compares model coordinates, not display
                                    // ones, with the 0.01 per-axis tolerance.
                                    for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                    {

                                        // Retrieve updated coordinates of the joint via a proxy method
                                        xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                        yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                        zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                        if (Math.Abs(xx - realx) <= 0.01 &
                                            Math.Abs(yy - realy) <= 0.01 &
                                            Math.Abs(zz - realz) <= 0.01)
                                        {
                                            if (endwhichjoint == 1)
                                            {
                                                // First end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                            }
                                            else
                                            {
                                                // Second end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                            }
                                            endwhichjoint = 10;
                                            break;
                                        }
                                    }

                                    // Fallback to a new joint at the model point, then finish and
                                    // return.
                                    if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, realx, realy, realz, jointno))
                                    {
                                        RedrawExtendedFrameConnections();
                                        return;
                                    }

                                    FinalizeFrameEndpointChange(any);
                                    RedrawExtendedFrameConnections();
                                    return;

                                }
                            }
                        }
                    }
                    // ----------------------------------------------------------
                    // ----------------------------------------------------------
                    // ----------------------------------------------------------
                    // arc
                    for (int Ipoint = 1; Ipoint <= Myglobals.ArchObjectNumberE; Ipoint++)
                    {
                        // Elevation arcs are tried whenever selected. Their display centre and
                        // radius are scaled by Zoomelev like the elevation circles.
                        if (((MainForm)form1temp).ArchObjectE[Ipoint].Selected == 1)
                        {
                            // center,radius
                            double XC = ((MainForm)form1temp).ArchObjectE[Ipoint].X2d;
                            double YC = ((MainForm)form1temp).ArchObjectE[Ipoint].Y2d;
                            double Diameter = ((MainForm)form1temp).ArchObjectE[Ipoint].Diameter / 2 * Myglobals.Zoomelev;
                            double startAngle = ((MainForm)form1temp).ArchObjectE[Ipoint].Angle1;
                            double endAngle = ((MainForm)form1temp).ArchObjectE[Ipoint].Angle2;
                            // The end angle is Angle1 plus Angle2, wrapped once. Example: 270 and
                            // 180 give 450, stored as 90.
                            double endingAngle = startAngle + endAngle;
                            if (endingAngle >= 360) endingAngle = endingAngle - 360;

                            // The first argument is 1 here, unlike the plan arc call, which passes
                            // 0.
                            INTERSECTION = LineArchIntersection2DExtend(1, XC, YC, Diameter, startAngle, endingAngle, elevX1, elevY1, elevX2, elevY2);
                            if (INTERSECTION == 1 | INTERSECTION == 2 | INTERSECTION == 11 | INTERSECTION == 12)
                            {
                                X1 = 0;
                                Y1 = 0;

                                if (INTERSECTION == 1 | INTERSECTION == 11)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                }
                                if (INTERSECTION == 12)
                                {
                                    X1 = intersection2.X;
                                    Y1 = intersection2.Y;
                                }

                                if (INTERSECTION == 2)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                    X2 = intersection2.X;
                                    Y2 = intersection2.Y;

                                    // The two-point choice follows the elevation circle branch, in
                                    // display units.
                                    if (WhichEnd == 1)
                                    {
                                        int Xo = 0;
                                        if (elevX1 <= X1 & elevX1 <= X2) Xo = 1;
                                        if (elevX1 >= X1 & elevX1 >= X2) Xo = 1;
                                        if (elevY1 <= Y1 & elevY1 <= Y2) Xo = 1;
                                        if (elevY1 >= Y1 & elevY1 >= Y2) Xo = 1;

                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(elevX1, elevY1, X1, Y1);
                                            length2 = Length2D(elevX1, elevY1, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(elevX1, elevY1, X1, Y1) + length * Myglobals.Zoomelev;
                                            length2 = Length2D(elevX2, elevY2, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }


                                        }
                                    }
                                    else
                                    {
                                        int Xo = 0;

                                        if (elevX2 <= X1 & elevX2 <= X2) Xo = 1;
                                        if (elevX2 >= X1 & elevX2 >= X2) Xo = 1;
                                        if (elevY2 <= Y1 & elevY2 <= Y2) Xo = 1;
                                        if (elevY2 >= Y1 & elevY2 >= Y2) Xo = 1;

                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(elevX2, elevY2, X1, Y1);
                                            length2 = Length2D(elevX2, elevY2, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(elevX2, elevY2, X1, Y1) + length * Myglobals.Zoomelev;
                                            length2 = Length2D(elevX1, elevY1, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }

                                        }
                                    }
                                }

                                // End selection in display units; ties pick the second end.
                                length1 = Length2D(elevX1, elevY1, X1, Y1);
                                length2 = Length2D(elevX2, elevY2, X1, Y1);
                                int endwhichjoint = 0;
                                int jointno = 0;
                                if (length1 < length2)
                                {
                                    endwhichjoint = 1;
                                    jointno = jointfirstNo;
                                }
                                else
                                {
                                    endwhichjoint = 2;
                                    jointno = jointsecondNo;
                                }

                                // The chosen display point is converted to model coordinates and
                                // copied before the segment test.
                                getRealFromElevationPoint(X1, Y1);

                                double realx = Xdouble;
                                double realy = Ydouble;
                                double realz = Zdouble;



                                // The converted arc point must lie off the frame segment.
                                CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, realx, realy, realz);

                                if (INTERSECTION == 0)
                                {
                                    for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                    {

                                        // Retrieve updated coordinates of the joint via a proxy method
                                        xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                        yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                        zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                        if (Math.Abs(xx - realx) <= 0.01 &
                                            Math.Abs(yy - realy) <= 0.01 &
                                            Math.Abs(zz - realz) <= 0.01)
                                        {
                                            if (endwhichjoint == 1)
                                            {
                                                // First end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                            }
                                            else
                                            {
                                                // Second end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                            }
                                            endwhichjoint = 10;
                                            break;
                                        }
                                    }

                                    // Fallback to a new joint, then finish and return.
                                    if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, realx, realy, realz, jointno))
                                    {
                                        RedrawExtendedFrameConnections();
                                        return;
                                    }

                                    FinalizeFrameEndpointChange(any);
                                    RedrawExtendedFrameConnections();
                                    return;

                                }
                            }
                        }
                    }
                    // ----------------------------------------------------------
                    // ----------------------------------------------------------
                    // Find ellipse intersecting the selected frame in elevation
                    for (int Ipoint = 1; Ipoint <= Myglobals.EllipseObjectNumberE; Ipoint++)
                    {
                        // For elevation ellipses, both semi-axes are scaled by Zoomelev into
                        // display units.
                        if (((MainForm)form1temp).EllipseObjectE[Ipoint].Selected == 1)
                        {
                            // center, radius
                            double XC = ((MainForm)form1temp).EllipseObjectE[Ipoint].X2d;
                            double YC = ((MainForm)form1temp).EllipseObjectE[Ipoint].Y2d;
                            double Diameter1 = ((MainForm)form1temp).EllipseObjectE[Ipoint].Diameter1 / 2 * Myglobals.Zoomelev;
                            double Diameter2 = ((MainForm)form1temp).EllipseObjectE[Ipoint].Diameter2 / 2 * Myglobals.Zoomelev;
                            // The stored rotation is passed negated here, unlike the plan ellipse
                            // branch. Any change to the angle handling of one view has to be
                            // checked against the other.
                            double angle = -((MainForm)form1temp).EllipseObjectE[Ipoint].RotatedAngle;


                            // Intersects the frame's display segment with the ellipse. Codes and
                            // points are read as in the other curve branches.
                            INTERSECTION = LineEllipseIntersections2DExtend(XC, YC, Diameter1, Diameter2, angle, elevX1, elevY1, elevX2, elevY2);
                            if (INTERSECTION == 1 | INTERSECTION == 2 | INTERSECTION == 11 | INTERSECTION == 12)
                            {
                                X1 = 0;
                                Y1 = 0;

                                if (INTERSECTION == 1 | INTERSECTION == 11)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                }
                                if (INTERSECTION == 12)
                                {
                                    X1 = intersection2.X;
                                    Y1 = intersection2.Y;
                                }

                                if (INTERSECTION == 2)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                    X2 = intersection2.X;
                                    Y2 = intersection2.Y;

                                    // The two-point choice follows the elevation circle branch, in
                                    // display units.
                                    if (WhichEnd == 1)
                                    {
                                        int Xo = 0;
                                        if (elevX1 <= X1 & elevX1 <= X2) Xo = 1;
                                        if (elevX1 >= X1 & elevX1 >= X2) Xo = 1;
                                        if (elevY1 <= Y1 & elevY1 <= Y2) Xo = 1;
                                        if (elevY1 >= Y1 & elevY1 >= Y2) Xo = 1;

                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(elevX1, elevY1, X1, Y1);
                                            length2 = Length2D(elevX1, elevY1, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(elevX1, elevY1, X1, Y1) + length * Myglobals.Zoomelev;
                                            length2 = Length2D(elevX2, elevY2, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }


                                        }
                                    }
                                    else
                                    {
                                        int Xo = 0;

                                        if (elevX2 <= X1 & elevX2 <= X2) Xo = 1;
                                        if (elevX2 >= X1 & elevX2 >= X2) Xo = 1;
                                        if (elevY2 <= Y1 & elevY2 <= Y2) Xo = 1;
                                        if (elevY2 >= Y1 & elevY2 >= Y2) Xo = 1;

                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(elevX2, elevY2, X1, Y1);
                                            length2 = Length2D(elevX2, elevY2, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(elevX2, elevY2, X1, Y1) + length * Myglobals.Zoomelev;
                                            length2 = Length2D(elevX1, elevY1, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }

                                        }
                                    }
                                }

                                // End selection in display units; ties pick the second end.
                                length1 = Length2D(elevX1, elevY1, X1, Y1);
                                length2 = Length2D(elevX2, elevY2, X1, Y1);
                                int endwhichjoint = 0;
                                int jointno = 0;
                                if (length1 < length2)
                                {
                                    endwhichjoint = 1;
                                    jointno = jointfirstNo;
                                }
                                else
                                {
                                    endwhichjoint = 2;
                                    jointno = jointsecondNo;
                                }

                                // The chosen display point is converted to model coordinates and
                                // copied before the segment test.
                                getRealFromElevationPoint(X1, Y1);

                                double realx = Xdouble;
                                double realy = Ydouble;
                                double realz = Zdouble;



                                // The converted ellipse point must lie off the frame segment.
                                CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, realx, realy, realz);

                                if (INTERSECTION == 0)
                                {
                                    for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                    {

                                        // Retrieve updated coordinates of the joint via a proxy method
                                        xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                        yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                        zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                        if (Math.Abs(xx - realx) <= 0.01 &
                                            Math.Abs(yy - realy) <= 0.01 &
                                            Math.Abs(zz - realz) <= 0.01)
                                        {
                                            if (endwhichjoint == 1)
                                            {
                                                // First end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                            }
                                            else
                                            {
                                                // Second end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                            }
                                            endwhichjoint = 10;
                                            break;
                                        }
                                    }

                                    // Fallback to a new joint, then finish and return.
                                    if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, realx, realy, realz, jointno))
                                    {
                                        RedrawExtendedFrameConnections();
                                        return;
                                    }

                                    FinalizeFrameEndpointChange(any);
                                    RedrawExtendedFrameConnections();
                                    return;

                                }
                            }
                        }
                    }
                    // ----------------------------------------------------------
                    // ----------------------------------------------------------
                    // ----------------------------------------------------------
                    // archellipse
                    for (int Ipoint = 1; Ipoint <= Myglobals.ArchEllipseObjectNumberE; Ipoint++)
                    {
                        // Elevation arc-ellipses combine the scaled semi-axes and the negated
                        // rotation with a start angle and a sweep.
                        if (((MainForm)form1temp).ArchEllipseObjectE[Ipoint].Selected == 1)
                        {
                            // center
                            double XC = ((MainForm)form1temp).ArchEllipseObjectE[Ipoint].X2d;
                            double YC = ((MainForm)form1temp).ArchEllipseObjectE[Ipoint].Y2d;

                            double Diameter1 = ((MainForm)form1temp).ArchEllipseObjectE[Ipoint].Diameter1 / 2 * Myglobals.Zoomelev;
                            double Diameter2 = ((MainForm)form1temp).ArchEllipseObjectE[Ipoint].Diameter2 / 2 * Myglobals.Zoomelev;
                            // The rotation is negated, as in the elevation ellipse branch.
                            double angle = -((MainForm)form1temp).ArchEllipseObjectE[Ipoint].RotatedAngle;



                            // edges
                            double startAngle = ((MainForm)form1temp).ArchEllipseObjectE[Ipoint].Angle1;
                            double endAngle = ((MainForm)form1temp).ArchEllipseObjectE[Ipoint].Angle2;
                            // The end angle is Angle1 plus Angle2, wrapped once at 360.
                            double endingAngle = startAngle + endAngle;
                            if (endingAngle >= 360) endingAngle = endingAngle - 360;
                            // The first argument is 1, matching the elevation arc call.
                            INTERSECTION = LineArchEllipseIntersections2DExtend(1, XC, YC, Diameter1, Diameter2, angle,
                                                                                startAngle, endingAngle, elevX1, elevY1, elevX2, elevY2);
                            if (INTERSECTION == 1 | INTERSECTION == 2 | INTERSECTION == 11 | INTERSECTION == 12)
                            {
                                X1 = 0;
                                Y1 = 0;

                                if (INTERSECTION == 1 | INTERSECTION == 11)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                }
                                if (INTERSECTION == 12)
                                {
                                    X1 = intersection2.X;
                                    Y1 = intersection2.Y;
                                }

                                if (INTERSECTION == 2)
                                {
                                    X1 = intersection1.X;
                                    Y1 = intersection1.Y;
                                    X2 = intersection2.X;
                                    Y2 = intersection2.Y;

                                    // The two-point choice follows the elevation circle branch, in
                                    // display units.
                                    if (WhichEnd == 1)
                                    {
                                        int Xo = 0;
                                        if (elevX1 <= X1 & elevX1 <= X2) Xo = 1;
                                        if (elevX1 >= X1 & elevX1 >= X2) Xo = 1;
                                        if (elevY1 <= Y1 & elevY1 <= Y2) Xo = 1;
                                        if (elevY1 >= Y1 & elevY1 >= Y2) Xo = 1;

                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(elevX1, elevY1, X1, Y1);
                                            length2 = Length2D(elevX1, elevY1, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(elevX1, elevY1, X1, Y1) + length * Myglobals.Zoomelev;
                                            length2 = Length2D(elevX2, elevY2, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }


                                        }
                                    }
                                    else
                                    {
                                        int Xo = 0;

                                        if (elevX2 <= X1 & elevX2 <= X2) Xo = 1;
                                        if (elevX2 >= X1 & elevX2 >= X2) Xo = 1;
                                        if (elevY2 <= Y1 & elevY2 <= Y2) Xo = 1;
                                        if (elevY2 >= Y1 & elevY2 >= Y2) Xo = 1;

                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(elevX2, elevY2, X1, Y1);
                                            length2 = Length2D(elevX2, elevY2, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(elevX2, elevY2, X1, Y1) + length * Myglobals.Zoomelev;
                                            length2 = Length2D(elevX1, elevY1, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }

                                        }
                                    }
                                }

                                // End selection in display units; ties pick the second end.
                                length1 = Length2D(elevX1, elevY1, X1, Y1);
                                length2 = Length2D(elevX2, elevY2, X1, Y1);
                                int endwhichjoint = 0;
                                int jointno = 0;
                                if (length1 < length2)
                                {
                                    endwhichjoint = 1;
                                    jointno = jointfirstNo;
                                }
                                else
                                {
                                    endwhichjoint = 2;
                                    jointno = jointsecondNo;
                                }

                                // The chosen display point is converted to model coordinates and
                                // copied before the segment test.
                                getRealFromElevationPoint(X1, Y1);

                                double realx = Xdouble;
                                double realy = Ydouble;
                                double realz = Zdouble;



                                // The converted arc-ellipse point must lie off the frame segment.
                                CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, realx, realy, realz);

                                if (INTERSECTION == 0)
                                {
                                    for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                    {

                                        // Retrieve updated coordinates of the joint via a proxy method
                                        xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                        yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                        zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                        if (Math.Abs(xx - realx) <= 0.01 &
                                            Math.Abs(yy - realy) <= 0.01 &
                                            Math.Abs(zz - realz) <= 0.01)
                                        {
                                            if (endwhichjoint == 1)
                                            {
                                                // First end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                            }
                                            else
                                            {
                                                // Second end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                            }
                                            endwhichjoint = 10;
                                            break;
                                        }
                                    }

                                    // Fallback to a new joint, then finish and return.
                                    if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, realx, realy, realz, jointno))
                                    {
                                        RedrawExtendedFrameConnections();
                                        return;
                                    }

                                    FinalizeFrameEndpointChange(any);
                                    RedrawExtendedFrameConnections();
                                    return;

                                }
                            }
                        }
                    }
                    // ----------------------------------------------------------
                    // ----------------------------------------------------------
                    // ----------------------------------------------------------
                    // ----------------------------------------------------------
                    // Find region intersecting the selected frame in elevation
                    for (int Ipoint = 1; Ipoint <= Myglobals.RegionObjectNumberE; Ipoint++)
                    {
                        // Elevation regions have no level test. Their edges come from display
                        // coordinates, X2d and Y2d.
                        if (((MainForm)form1temp).RegionObjectE[Ipoint].Selected == 1)
                        {

                            pointNum = 0;
                            // Edge Ipoint1 joins vertex Ipoint1 to vertex Ipoint1 + 1, and the
                            // last edge wraps back to vertex 1 so the outline is closed.
                            for (int Ipoint1 = 1;
                             Ipoint1 <= ((MainForm)form1temp).RegionObjectE[Ipoint].PointNumbers;
                                 Ipoint1++)
                            {

                                double xx1 = ((MainForm)form1temp).RegionObjectE[Ipoint].X2d[Ipoint1];
                                double yy1 = ((MainForm)form1temp).RegionObjectE[Ipoint].Y2d[Ipoint1];
                                double xx2 = ((MainForm)form1temp).RegionObjectE[Ipoint].X2d[Ipoint1 + 1];
                                double yy2 = ((MainForm)form1temp).RegionObjectE[Ipoint].Y2d[Ipoint1 + 1];

                                if (Ipoint1 == ((MainForm)form1temp).RegionObjectE[Ipoint].PointNumbers)
                                {
                                    xx2 = ((MainForm)form1temp).RegionObjectE[Ipoint].X2d[1];
                                    yy2 = ((MainForm)form1temp).RegionObjectE[Ipoint].Y2d[1];
                                }

                                // Each edge is crossed with the frame's display segment by the 2D
                                // helper, and the code reads the hit from INTERSECTION, Xdouble
                                // and Ydouble.
                                TwoLinesIntersection2DExtend(elevX1, elevY1, elevX2, elevY2, xx1, yy1, xx2, yy2);

                                if (INTERSECTION == 1)
                                {

                                    //the intersection lies on an end of the selected frame
                                    //so ignore
                                    if (Math.Abs(elevX1 - Xdouble) <= 0.001 &
                                                Math.Abs(elevY1 - Ydouble) <= 0.001 ||
                                                Math.Abs(elevX2 - Xdouble) <= 0.001 &
                                                Math.Abs(elevY2 - Ydouble) <= 0.001)
                                    {
                                    }
                                    else
                                    {
                                        // Hits within 0.001 of either display end in both X and Y
                                        // are skipped, since & binds tighter than ||. Every other
                                        // hit is counted, and the loop stops at two.
                                        pointNum++;
                                        lineX[pointNum] = Xdouble;
                                        lineY[pointNum] = Ydouble;
                                        if (pointNum == 2) break;
                                    }
                                }
                            }






                            // One or two display points go on to the choice below; a region with
                            // none is skipped.
                            if (pointNum == 1 | pointNum == 2)
                            {
                                X1 = 0;
                                Y1 = 0;

                                if (pointNum == 1)
                                {
                                    X1 = lineX[1];
                                    Y1 = lineY[1];
                                }

                                if (pointNum == 2)
                                {
                                    X1 = lineX[1];
                                    Y1 = lineY[1];
                                    X2 = lineX[2];
                                    Y2 = lineY[2];

                                    //same as before
                                    if (WhichEnd == 1)
                                    {
                                        // This applies the same first-end rule as the elevation
                                        // curves, using the frame's display ends.
                                        int Xo = 0;
                                        if (elevX1 <= X1 & elevX1 <= X2) Xo = 1;
                                        if (elevX1 >= X1 & elevX1 >= X2) Xo = 1;
                                        if (elevY1 <= Y1 & elevY1 <= Y2) Xo = 1;
                                        if (elevY1 >= Y1 & elevY1 >= Y2) Xo = 1;
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(elevX1, elevY1, X1, Y1);
                                            length2 = Length2D(elevX1, elevY1, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            // The past-the-end test uses the frame length scaled
                                            // by Zoomelev, so both sides of the comparison are in
                                            // display units.
                                            length1 = Length2D(elevX1, elevY1, X1, Y1) + length * Myglobals.Zoomelev;
                                            length2 = Length2D(elevX2, elevY2, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        int Xo = 0;
                                        if (elevX2 <= X1 & elevX2 <= X2) Xo = 1;
                                        if (elevX2 >= X1 & elevX2 >= X2) Xo = 1;
                                        if (elevY2 <= Y1 & elevY2 <= Y2) Xo = 1;
                                        if (elevY2 >= Y1 & elevY2 >= Y2) Xo = 1;
                                        if (Xo == 1)
                                        {
                                            length1 = Length2D(elevX2, elevY2, X1, Y1);
                                            length2 = Length2D(elevX2, elevY2, X2, Y2);
                                            if (length1 < length2)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                        else
                                        {
                                            length1 = Length2D(elevX2, elevY2, X1, Y1) + length * Myglobals.Zoomelev;
                                            length2 = Length2D(elevX1, elevY1, X1, Y1);
                                            if (Math.Abs(length1 - length2) <= 0.001)
                                            {
                                                X1 = X1;
                                                Y1 = Y1;
                                            }
                                            else
                                            {
                                                X1 = X2;
                                                Y1 = Y2;
                                            }
                                        }
                                    }
                                }

                                // End selection in display units; ties pick the second end.
                                length1 = Length2D(elevX1, elevY1, X1, Y1);
                                length2 = Length2D(elevX2, elevY2, X1, Y1);
                                int endwhichjoint = 0;
                                int jointno = 0;
                                if (length1 < length2)
                                {
                                    endwhichjoint = 1;
                                    jointno = jointfirstNo;
                                }
                                else
                                {
                                    endwhichjoint = 2;
                                    jointno = jointsecondNo;
                                }

                                // The chosen display point is converted to model coordinates and
                                // copied at once.
                                getRealFromElevationPoint(X1, Y1);

                                double realx = Xdouble;
                                double realy = Ydouble;
                                double realz = Zdouble;



                                // The converted region point must lie off the frame segment.
                                CheckIfPointOnLine3dTrim(PFirst_X, PFirst_Y, PFirst_Z, PSecond_X, PSecond_Y, PSecond_Z, realx, realy, realz);

                                if (INTERSECTION == 0)
                                {
                                    for (int Ipoint1 = 1; Ipoint1 <= StructuralModelAnalysisBridge.GetJointCount(); Ipoint1++)
                                    {

                                        // Retrieve updated coordinates of the joint via a proxy method
                                        xx = StructuralModelAnalysisBridge.GetX(Ipoint1);
                                        yy = StructuralModelAnalysisBridge.GetY(Ipoint1);
                                        zz = StructuralModelAnalysisBridge.GetZ(Ipoint1);
                                        if (Math.Abs(xx - realx) <= 0.01 &
                                            Math.Abs(yy - realy) <= 0.01 &
                                            Math.Abs(zz - realz) <= 0.01)
                                        {
                                            if (endwhichjoint == 1)
                                            {
                                                // First end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameFirstJoint(any, Ipoint1);
                                            }
                                            else
                                            {
                                                // Second end of the extended frame
                                                StructuralModelAnalysisBridge.SetFrameSecondJoint(any, Ipoint1);
                                            }
                                            endwhichjoint = 10;
                                            break;
                                        }
                                    }

                                    // Fallback to a new joint at the model point.
                                    if (endwhichjoint != 10 && !TryAssignNewFrameEndpointJoint(any, endwhichjoint, realx, realy, realz, jointno))
                                    {
                                        RedrawExtendedFrameConnections();
                                        return;
                                    }

                                    // Finish, rebuild connections and return. This is the last
                                    // target kind searched, so if it fails the method ends without
                                    // any change.
                                    FinalizeFrameEndpointChange(any);
                                    RedrawExtendedFrameConnections();
                                    return;

                                }
                            }
                        }
                    }
                }
            }
        }

        // Redraw joints' connections
        private static void RedrawExtendedFrameConnections()
        {
            // Frame connections are rebuilt before shell connections. Every exit that changed or
            // tried to change a frame end calls this, including those where
            // TryAssignNewFrameEndpointJoint reported failure.
            Form1Modules.GetJointsConnectionsFrames();
            Form1Modules.GetJointsConnectionsShells();
        }
    }
} 
