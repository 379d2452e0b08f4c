/*
 * Trims a frame back to the nearest crossing on either side of a clicked point, joins chains of
 * selected frames into single frames, collects plan points where frames cross the selected story
 * level, and copies frame loads from one frame to another. All model data is read and written
 * through StructuralModelAnalysisBridge, with 1-based indices for frames, shells, joints and load
 * entries. The trim reads the clicked point from the main form and relies on
 * TwoLinesIntersection3D leaving its result in shared static fields (INTERSECTION, Xdouble,
 * Ydouble, Zdouble). Merging walks frames through their shared joint numbers and uses the frame
 * selected flag as a marker: 3 means the frame has been taken into a chain.
 */
using System;
using System.IO;
using System.Linq;
using MIBEZO.Core.Model;
using ETABSv1;
using System.Windows.Forms;
using System.Drawing;
using static MIBEZO.DROWcls;
using static MIBEZO.Form1Modules;
using Path = System.IO.Path;




namespace MIBEZO
{
    public partial class AmsDraw {



        //********************Trim
        public static void TrimFramesAny3D(int any)
        {
            // Trimming only proceeds when both flags are zero; otherwise the method returns
            // without touching the model. The non-short-circuit & still evaluates both sides.
            if (Myglobals.IfAnalysis == 0 & Myglobals.StructureIsBlocked == 0)
            {
                {
                    // The main form is used here only as the source of the clicked point
                    // coordinates read further down.
                    var withBlock = MainForm.TryGetMainForm();


                    //Select beams and clicked point

                    int p1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(any);
                    // p1 and p2 are the trimmed frame's first and second joints. Their coordinates
                    // define the line that every shell edge and frame is intersected with.
                    int p2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(any);


                    int NB = 0, NS = 0, NA = 0;
                    double x1 = 0, y1 = 0, z1 = 0;
                    double x2 = 0, y2 = 0, z2 = 0;
                    double x = 0, y = 0, z = 0;
                    double x3 = 0, y3 = 0, z3 = 0;
                    double x4 = 0, y4 = 0, z4 = 0;
                    double P = 0;
                    int count = 0;



                    // NB counts frames whose selected flag is exactly 1. It only sizes the
                    // crossing arrays; the frame loop below filters with IsFrameSelectedForExtend
                    // instead.
                    for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    {

                        if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
                            NB++;
                    }

                    // A shell with n corner points has n edges, counting the closing edge, so
                    // summing the point counts gives one slot per edge.
                    for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                    {

                        if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                            NS += StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    }

                    // Each edge of a selected shell is budgeted one crossing and each selected frame
                    // two slots, and the arrays are sized from that.
                    NA = NS + 2 * NB;

                    // These four arrays run in parallel and share the index count: the crossing
                    // point, plus its distance L from the clicked point.
                    double[] L = new double[NA];
                    double[] Xint = new double[NA];
                    double[] Yint = new double[NA];
                    double[] Zint = new double[NA];

                    // Alocate holds 1 for a crossing that lies closer to the first joint than the
                    // clicked point does, and 2 for any other crossing.
                    int[] Alocate = new int[NA];

                    x1 = StructuralModelAnalysisBridge.GetX(p1);
                    y1 = StructuralModelAnalysisBridge.GetY(p1);
                    z1 = StructuralModelAnalysisBridge.GetZ(p1);

                    x2 = StructuralModelAnalysisBridge.GetX(p2);
                    y2 = StructuralModelAnalysisBridge.GetY(p2);
                    z2 = StructuralModelAnalysisBridge.GetZ(p2);

                    x3 = x1;
                    y3 = y1;
                    z3 = z1;

                    x4 = x2;
                    y4 = y2;
                    z4 = z2;

                    x = withBlock.ClickedPointX;
                    y = withBlock.ClickedPointY;
                    z = withBlock.ClickedPointZ;

                    // L2 is the reference distance for classifying crossings. Example: first joint
                    // at (0,0,0) and click at (7,0,0) give L2 = 7.
                    double L2 = Length3D(x1, y1, z1, x, y, z);

                    //Break Shell Luines


                    count = -1;
                    // The edges of every selected shell are tested against the frame line, so the
                    // frame can be cut where it passes through a slab or wall edge.
                    for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                    {

                        if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                        {
                            for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); j++)
                            {
                                int p11 = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                                int p22 = StructuralModelAnalysisBridge.GetShellJointNo(i, j + 1);

                                // On the last corner the edge closes back to corner 1, so an
                                // n-sided shell yields n edges and not n-1.
                                if (j == StructuralModelAnalysisBridge.GetShellPointNumbers(i))
                                    p22 = StructuralModelAnalysisBridge.GetShellJointNo(i, 1);

                                double xx1 = StructuralModelAnalysisBridge.GetX(p11);
                                double yy1 = StructuralModelAnalysisBridge.GetY(p11);
                                double zz1 = StructuralModelAnalysisBridge.GetZ(p11);

                                double xx2 = StructuralModelAnalysisBridge.GetX(p22);
                                double yy2 = StructuralModelAnalysisBridge.GetY(p22);
                                double zz2 = StructuralModelAnalysisBridge.GetZ(p22);

                                // The call reports through shared statics. INTERSECTION and
                                // Xdouble/Ydouble/Zdouble must be read right after it, before
                                // another intersection call overwrites them.
                                TwoLinesIntersection3D(2 - 1, x1, y1, z1, x2, y2, z2, xx1, yy1, zz1, xx2, yy2, zz2);

                                if (INTERSECTION == 1)
                                {
                                    // count starts at -1, so the first crossing goes into index 0.
                                    // After both loops, count is one less than the number of
                                    // crossings stored.
                                    count++;
                                    double tmp = Xdouble;
                                    double tmp1 = Ydouble;
                                    double tmp2 = Zdouble;


                                    Xint[count] = tmp;
                                    Yint[count] = tmp1;
                                    Zint[count] = tmp2;


                                    // L, the distance from the clicked point, later picks the
                                    // nearest crossing on each side.
                                    L[count] = Length3D(x, y, z, tmp, tmp1, tmp2);

                                    double LL2 = Length3D(x1, y1, z1, tmp, tmp1, tmp2);

                                    // Classification compares distances from the first joint, not
                                    // positions along the frame. With L2 = 7, a crossing at x = 3
                                    // (distance 3) is Up and one at x = 9 (distance 9) is Down.
                                    if (LL2 < L2)
                                    {
                                        Alocate[count] = 1;// Up
                                    }
                                    else
                                    {
                                        Alocate[count] = 2;// Down
                                    }
                                }
                            }
                        }
                    }
                    //Break Frame Lines

                    for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    {

                        // The trimmed frame itself is skipped, because its line would meet itself
                        // everywhere. Frames that fail IsFrameSelectedForExtend are skipped too;
                        // both sides of | are always evaluated.
                        if (!IsFrameSelectedForExtend(i) | i == any)
                            continue;
                        int p11 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                        int p22 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);

                        double xx1 = StructuralModelAnalysisBridge.GetX(p11);
                        double yy1 = StructuralModelAnalysisBridge.GetY(p11);
                        double zz1 = StructuralModelAnalysisBridge.GetZ(p11);

                        double xx2 = StructuralModelAnalysisBridge.GetX(p22);
                        double yy2 = StructuralModelAnalysisBridge.GetY(p22);
                        double zz2 = StructuralModelAnalysisBridge.GetZ(p22);

                        // Frame crossings go into the same arrays and counter as the shell-edge
                        // crossings, so both sources compete for the nearest slot.
                        TwoLinesIntersection3D(2 - 1, x1, y1, z1, x2, y2, z2, xx1, yy1, zz1, xx2, yy2, zz2);

                        if (INTERSECTION == 1)
                        {
                            count++;
                            double tmp = Xdouble;
                            double tmp1 = Ydouble;
                            double tmp2 = Zdouble;


                            Xint[count] = tmp;
                            Yint[count] = tmp1;
                            Zint[count] = tmp2;


                            L[count] = Length3D(x, y, z, tmp, tmp1, tmp2);

                            double LL2 = Length3D(x1, y1, z1, tmp, tmp1, tmp2);

                            if (LL2 < L2)
                            {
                                Alocate[count] = 1;// Up
                            }
                            else
                            {
                                Alocate[count] = 2; // Down
                            }
                        }

                    }
                    // After this increment, count is the number of crossings found: 0 when none
                    // were found, so all later branches are skipped.
                    count++;
                    if (count > 0)
                        P = 1;





                    //Get number of Up PIs

                    int[] All1 = new int[count];
                    for (int i = 0; i < count; i++)
                        All1[i] = i;

                    // Up and Down hold indices into the crossing arrays, split by the Alocate
                    // code.
                    int[] Up = All1.Where(idx => Alocate[idx] == 1).ToArray();
                    int[] Down = All1.Where(idx => Alocate[idx] == 2).ToArray();

                    int NU = Up.Length;
                    int ND = Down.Length;

                    // 1000000 acts as "no crossing yet". If every Up crossing lay farther than
                    // that from the click, bu would stay at its default 0.
                    double LU = 1000000;
                    int bu = 0; //does not get any.

                    // bu ends up as the Up crossing nearest the clicked point. Example: Up
                    // crossings at x = 3 and x = 5 with the click at x = 7 give L = 4 and 2, so bu
                    // is the crossing at x = 5.
                    for (int i = 0; i < NU; i++)
                    {
                        int j = Up[i];
                        if (L[j] < LU)
                        {
                            LU = L[j];
                            bu = j;
                        }
                    }

                    //Get number of PIs

                    LU = 1000000;
                    int bd = 0; //does not get any.

                    for (int i = 0; i < ND; i++)
                    {
                        int j = Down[i];
                        if (L[j] < LU)
                        {
                            LU = L[j];
                            bd = j;
                        }
                    }


                    // Only crossings between the first joint and the click: the second end moves
                    // to the nearest one, and the part holding the click is dropped. Example:
                    // frame 0 to 10, click at 7, crossing at 5 gives frame 0 to 5.
                    if (NU != 0 & ND == 0) //Just one point above and not down one.
                    {
                        double LL = Length3D(x1, y1, z1, Xint[bu], Yint[bu], Zint[bu]);

                        // A crossing within 0.001 of the first joint would shrink the frame to
                        // almost nothing, so no change is made then.
                        if (LL > 0.001) //Not a very close PI
                        {

                            //Check if Point allocated previously
                            x2 = Xint[bu]; //up
                            y2 = Yint[bu];
                            z2 = Zint[bu];

                            int er = 0;
                            // Any joint within 0.001 on all three axes counts as already present
                            // at the crossing, and the frame end is reattached to it instead of a
                            // new joint being made.
                            for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                            {

                                if (Math.Abs(StructuralModelAnalysisBridge.GetX(i) - x2) <= 0.001 & Math.Abs(StructuralModelAnalysisBridge.GetY(i) - y2) <= 0.001 & Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - z2) <= 0.001)
                                {
                                    StructuralModelAnalysisBridge.SetFrameSecondJoint(any, i);
                                    er = 1;
                                    break;
                                }
                            }

                            if (er == 0) //Did not Get Any Point allocated to it
                            {
                                // When p2 is used by this one beam and no shell, p2 itself can be
                                // moved without dragging any other member along. Otherwise a
                                // separate joint is needed, and if creating it fails the end stays
                                // unchanged.
                                if (StructuralModelAnalysisBridge.GetBeamConnectionCount(p2) == 1 & StructuralModelAnalysisBridge.GetShellConnectionCount(p2) == 0)
                                {
                                    AssignJointCoordinates(p2, x2, y2, z2);
                                }
                                else if (TryTrimCreateEndpointJoint(p2, x2, y2, z2, out int trimmedJoint))
                                {
                                    StructuralModelAnalysisBridge.SetFrameSecondJoint(any, trimmedJoint);
                                }
                            }

                            // Runs after every endpoint change in this branch, including when
                            // joint creation failed and nothing changed.
                            FinalizeFrameEndpointChange(any);
                        }
                    }

                    // Only crossings past the click: the first end moves to the nearest one.
                    // Example: frame 0 to 10, click at 2, crossing at 5 (distance 5 > 2, so Down)
                    // gives frame 5 to 10.
                    if (NU == 0 & ND != 0) //Only below point
                    {
                        // Here the tolerance is measured from the second joint, the end that is
                        // kept, so a crossing sitting on that end is ignored.
                        double LL = Length3D(x2, y2, z2, Xint[bd], Yint[bd], Zint[bd]);


                        if (LL > 0.001) //Not a very close PI
                        {

                            //Check if Point allocated previously
                            x2 = Xint[bd]; //down
                            y2 = Yint[bd];
                            z2 = Zint[bd];

                            int er = 0;
                            for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                            {

                                if (Math.Abs(StructuralModelAnalysisBridge.GetX(i) - x2) <= 0.001 & Math.Abs(StructuralModelAnalysisBridge.GetY(i) - y2) <= 0.001 & Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - z2) <= 0.001)
                                {
                                    // The existing joint becomes the new first joint; p1 stays in
                                    // the model unchanged.
                                    StructuralModelAnalysisBridge.SetFrameFirstJoint(any, i);
                                    er = 1;
                                    break;
                                }
                            }

                            if (er == 0) //Did not Get Any Point allocated to it
                            {
                                // Same single-user rule as for p2: p1 is moved in place only when
                                // it serves this beam alone and no shell.
                                if (StructuralModelAnalysisBridge.GetBeamConnectionCount(p1) == 1 & StructuralModelAnalysisBridge.GetShellConnectionCount(p1) == 0)
                                {
                                    AssignJointCoordinates(p1, x2, y2, z2);
                                }
                                else if (TryTrimCreateEndpointJoint(p1, x2, y2, z2, out int trimmedJoint))
                                {
                                    StructuralModelAnalysisBridge.SetFrameFirstJoint(any, trimmedJoint);
                                }


                            }

                            FinalizeFrameEndpointChange(any);
                        }
                    }


                    // Crossings exist on both sides of the click. The three sub-cases below use
                    // LLu and LLd computed once up front, so at most one of them runs even though
                    // x2 is overwritten inside them.
                    if (NU != 0 & ND != 0)
                    {
                        double LLu = Length3D(x1, y1, z1, Xint[bu], Yint[bu], Zint[bu]);
                        // LLd uses the second joint's coordinates as they are before any sub-case
                        // changes them.
                        double LLd = Length3D(x2, y2, z2, Xint[bd], Yint[bd], Zint[bd]);

                        // The Down crossing sits on the second end, so only the second end needs
                        // moving, back to the nearest Up crossing.
                        if (LLu > 0.001 & LLd < 0.001)
                        {


                            //Check if Point allocated previously
                            x2 = Xint[bu]; //up
                            y2 = Yint[bu];
                            z2 = Zint[bu];

                            int er = 0;
                            for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                            {

                                if (Math.Abs(StructuralModelAnalysisBridge.GetX(i) - x2) <= 0.001 & Math.Abs(StructuralModelAnalysisBridge.GetY(i) - y2) <= 0.001 & Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - z2) <= 0.001)
                                {
                                    StructuralModelAnalysisBridge.SetFrameSecondJoint(any, i);
                                    er = 1;
                                    break;
                                }
                            }

                            if (er == 0) //Did not Get Any Point allocated to it
                            {
                                if (StructuralModelAnalysisBridge.GetBeamConnectionCount(p2) == 1 & StructuralModelAnalysisBridge.GetShellConnectionCount(p2) == 0)
                                {
                                    AssignJointCoordinates(p2, x2, y2, z2);
                                }
                                else if (TryTrimCreateEndpointJoint(p2, x2, y2, z2, out int trimmedJoint))
                                {
                                    StructuralModelAnalysisBridge.SetFrameSecondJoint(any, trimmedJoint);
                                }

                            }

                            FinalizeFrameEndpointChange(any);
                        }


                        // The Up crossing sits on the first end, so only the first end moves,
                        // forward to the nearest Down crossing.
                        if (LLd > 0.001 & LLu < 0.001)
                        {


                            //Check if Point allocated previously
                            x2 = Xint[bd]; //down
                            y2 = Yint[bd];
                            z2 = Zint[bd];

                            int er = 0;
                            for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                            {

                                if (Math.Abs(StructuralModelAnalysisBridge.GetX(i) - x2) <= 0.001 & Math.Abs(StructuralModelAnalysisBridge.GetY(i) - y2) <= 0.001 & Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - z2) <= 0.001)
                                {
                                    StructuralModelAnalysisBridge.SetFrameFirstJoint(any, i);
                                    er = 1;
                                    break;
                                }
                            }

                            if (er == 0) //Did not Get Any Point allocated to it
                            {
                                if (StructuralModelAnalysisBridge.GetBeamConnectionCount(p1) == 1 & StructuralModelAnalysisBridge.GetShellConnectionCount(p1) == 0)
                                {
                                    AssignJointCoordinates(p1, x2, y2, z2);
                                }
                                else if (TryTrimCreateEndpointJoint(p1, x2, y2, z2, out int trimmedJoint))
                                {
                                    StructuralModelAnalysisBridge.SetFrameFirstJoint(any, trimmedJoint);
                                }


                            }

                            FinalizeFrameEndpointChange(any);
                        }



                        // Both crossings are inside the frame, so the segment holding the click is
                        // cut out. Example: frame 0 to 10, click at 5, crossings at 3 (Up) and 7
                        // (Down) leave frame 0 to 3 and a new frame 7 to 10.
                        if (LLu > 0.001 & LLd > 0.001)
                        {
                            //Up
                            double x22 = x2;
                            double y22 = y2;
                            double z22 = z2;

                            //Check if Point allocated previously
                            x2 = Xint[bu]; //up
                            y2 = Yint[bu];
                            z2 = Zint[bu];

                            int er = 0;
                            for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                            {

                                if (Math.Abs(StructuralModelAnalysisBridge.GetX(i) - x2) <= 0.001 & Math.Abs(StructuralModelAnalysisBridge.GetY(i) - y2) <= 0.001 & Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - z2) <= 0.001)
                                {
                                    StructuralModelAnalysisBridge.SetFrameSecondJoint(any, i);
                                    er = 1;
                                    break;
                                }
                            }

                            if (er == 0) //Did not Get Any Point allocated to it
                            {
                                if (StructuralModelAnalysisBridge.GetBeamConnectionCount(p2) == 1 & StructuralModelAnalysisBridge.GetShellConnectionCount(p2) == 0)
                                {
                                    AssignJointCoordinates(p2, x2, y2, z2);
                                }
                                else if (TryTrimCreateEndpointJoint(p2, x2, y2, z2, out int trimmedJoint))
                                {
                                    StructuralModelAnalysisBridge.SetFrameSecondJoint(any, trimmedJoint);
                                }

                            }

                            FinalizeFrameEndpointChange(any);
                            //Down

                            x3 = Xint[bd]; //down
                            y3 = Yint[bd];
                            z3 = Zint[bd];


                            // Restores the original second-end coordinates saved before the Up
                            // step, so the new piece runs from the Down crossing to where the
                            // frame used to end.
                            x2 = x22;
                            y2 = y22;
                            z2 = z22;

                            // The new piece takes the section, rotate angle and secondary value
                            // from the trimmed frame, so both remaining parts keep the same
                            // properties.
                            addbeams(1, any, x3, y3, z3, x2, y2, z2, StructuralModelAnalysisBridge.GetFrameSection(any), StructuralModelAnalysisBridge.GetFrameRotateAngle(any), StructuralModelAnalysisBridge.GetFrameSecondary(any));


                        }

                    }
                }
            }



        }
        //********************
        //********************Merge
        public static void MergeFrames()
        {
            // The main form reference is not used further in this method.
            var withBlock = MainForm.TryGetMainForm();
            //Find first Joint Selected
            int j2 = 0;
            // The outer bound is fixed before merging, so frames added by addbeams during the loop
            // are never used as chain starts. The inner loops re-read the count on every pass.
            int NF = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= NF; i++)
            {
                // Only frames with flag 1 start a chain. Frames already marked 3 by an earlier
                // chain are skipped, so no frame is merged into two chains.
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
                {
                    j2 = i;
                    int pi = StructuralModelAnalysisBridge.GetFrameFirstJoint(j2);
                    int pj = StructuralModelAnalysisBridge.GetFrameSecondJoint(j2);

                    double xi = StructuralModelAnalysisBridge.GetX(pi);
                    double yi = StructuralModelAnalysisBridge.GetY(pi);
                    double zi = StructuralModelAnalysisBridge.GetZ(pi);

                    double xj = StructuralModelAnalysisBridge.GetX(pj);
                    double yj = StructuralModelAnalysisBridge.GetY(pj);
                    double zj = StructuralModelAnalysisBridge.GetZ(pj);

                    int[] Beams = new int[9];
                    double[] PIs = new double[9];

                    // ClosedBeam lists the chain's frames from index 1, with the start frame
                    // first. Index 0 is unused, so the array holds up to 99 frames.
                    int[] ClosedBeam = new int[100];
                    int[] FrameIndex = new int[100];

                    int nclosed = 1;

                    ClosedBeam[nclosed] = j2;

                    int i1 = pi;
                    int i2 = pj;
                    int pfirst = 0;
                    int psec = 0;

                    //First up

                    while (true)
                    {
                        // Each pass scans all frames for one more frame attached at the chain's
                        // current far end, and stops when a full pass adds nothing.
                        bool found = false;
                        for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                        {
                            var w = StructuralModelAnalysisBridge.GetFrameSelected(j);
                            // Flags 0, 3 and 8 are not eligible in this walk, so unselected frames
                            // and frames already taken by a chain stay out.
                            if (w == 0 || w == 3 || w == 8)
                                continue;


                            bool closed = false;
                            // A linear search of the chain list stops a frame from being added
                            // twice and the walk from turning back on itself.
                            for (int jj = 1; jj <= nclosed; jj++)
                            {
                                if (j == ClosedBeam[jj])
                                {
                                    closed = true;
                                    break;
                                }
                            }
                            if (closed)
                                continue;

                            pfirst = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                            psec = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);

                            double x1 = StructuralModelAnalysisBridge.GetX(pfirst);
                            double y1 = StructuralModelAnalysisBridge.GetY(pfirst);
                            double z1 = StructuralModelAnalysisBridge.GetZ(pfirst);

                            double x2 = StructuralModelAnalysisBridge.GetX(psec);
                            double y2 = StructuralModelAnalysisBridge.GetY(psec);
                            double z2 = StructuralModelAnalysisBridge.GetZ(psec);

                            // The candidate is joined at i2, the chain's current far end. Its
                            // other joint becomes the new far end, whichever way round the frame
                            // is stored.
                            if (pfirst == i2)
                            {
                                // Flag 3 marks the frame as used, which later outer iterations and
                                // the second walk rely on.
                                StructuralModelAnalysisBridge.SetFrameSelected(j, 3);

                                nclosed++;
                                ClosedBeam[nclosed] = j;
                                i1 = pfirst;
                                i2 = psec;
                                found = true;
                                break;

                            }
                            else if (psec == i2)
                            {
                                StructuralModelAnalysisBridge.SetFrameSelected(j, 3);

                                nclosed++;
                                ClosedBeam[nclosed] = j;
                                i1 = psec;
                                i2 = pfirst;
                                found = true;
                                break;
                            }

                        }
                        if (!found)
                            break;
                    }



                    // The second walk starts again from the start frame's own joints and extends
                    // the chain from the first joint side, matching on i1.
                    i1 = pi;
                    i2 = pj;
                    //Second down
                    while (true)
                    {
                        bool found = false;
                        for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                        {
                            var w = StructuralModelAnalysisBridge.GetFrameSelected(j);
                            // This walk excludes only flags 0 and 3, so a frame flagged 8 can join
                            // here though the first walk skipped it.
                            if (w == 0 | w == 3)
                                continue;


                            bool closed = false;
                            for (int jj = 1; jj <= nclosed; jj++)
                            {
                                if (j == ClosedBeam[jj])
                                {
                                    closed = true;
                                    break;
                                }
                            }
                            if (closed)
                                continue;

                            pfirst = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                            psec = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);

                            double x1 = StructuralModelAnalysisBridge.GetX(pfirst);
                            double y1 = StructuralModelAnalysisBridge.GetY(pfirst);
                            double z1 = StructuralModelAnalysisBridge.GetZ(pfirst);

                            double x2 = StructuralModelAnalysisBridge.GetX(psec);
                            double y2 = StructuralModelAnalysisBridge.GetY(psec);
                            double z2 = StructuralModelAnalysisBridge.GetZ(psec);

                            double aa = Math.Atan2(y2 - y1, x2 - x1);


                            // Symmetric to the first walk: a frame joined at i1 makes its far
                            // joint the new i1.
                            if (psec == i1)
                            {
                                StructuralModelAnalysisBridge.SetFrameSelected(j, 3);

                                nclosed++;
                                ClosedBeam[nclosed] = j;
                                i1 = pfirst;
                                i2 = psec;
                                found = true;
                                break;

                            }
                            else if (pfirst == i1)
                            {
                                StructuralModelAnalysisBridge.SetFrameSelected(j, 3);

                                nclosed++;
                                ClosedBeam[nclosed] = j;
                                i1 = psec;
                                i2 = pfirst;
                                found = true;
                                break;

                            }

                        }
                        if (!found)
                            break;

                    }

                    // A chain of one frame has nothing to merge; its flag stays 1 until the final
                    // reset.
                    if (nclosed > 1)
                    {
                        //Combine lines together in one line
                        int b1 = 0, b2 = 0;

                        double xx1 = 0, xx2 = 0, yy1 = 0, yy2 = 0, width = 0;
                        double zz1 = 0, zz2 = 0;
                        int prop = 0;
                        // The chain's two free ends are found as the end joints that no other
                        // chain frame shares. Example: frames 1→2 and 2→3 give b1 = 1 and b2 = 3,
                        // and the merged frame runs from 1 to 3.
                        for (int i4 = 1; i4 <= nclosed; i4++)
                        {
                            int o1 = 0, o2 = 0;
                            for (int i3 = 1; i3 <= nclosed; i3++)
                            {
                                if ((i4 != i3))
                                {
                                    if ((StructuralModelAnalysisBridge.GetFrameFirstJoint(ClosedBeam[i4]) == StructuralModelAnalysisBridge.GetFrameFirstJoint(ClosedBeam[i3])))
                                        o1 = 1;
                                    if ((StructuralModelAnalysisBridge.GetFrameFirstJoint(ClosedBeam[i4]) == StructuralModelAnalysisBridge.GetFrameSecondJoint(ClosedBeam[i3])))
                                        o1 = 1;
                                }

                            }
                            // A free first joint fills b2 if b1 is already taken, otherwise b1, so
                            // the two tests fill whichever slot is still empty.
                            if ((o1 == 0) & (b1 != 0))
                            {
                                b2 = StructuralModelAnalysisBridge.GetFrameFirstJoint(ClosedBeam[i4]);
                            }
                            if ((o1 == 0) & (b1 == 0))
                            {
                                b1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(ClosedBeam[i4]);
                            }
                            for (int i3 = 1; i3 <= nclosed; i3++)
                            {
                                if ((i4 != i3))
                                {
                                    if ((StructuralModelAnalysisBridge.GetFrameSecondJoint(ClosedBeam[i4]) == StructuralModelAnalysisBridge.GetFrameFirstJoint(ClosedBeam[i3])))
                                        o2 = 1;
                                    if ((StructuralModelAnalysisBridge.GetFrameSecondJoint(ClosedBeam[i4]) == StructuralModelAnalysisBridge.GetFrameSecondJoint(ClosedBeam[i3])))
                                        o2 = 1;
                                }
                            }
                            // The free second joint likewise goes into whichever of b1 and b2 is
                            // still 0.
                            if ((o2 == 0) & (b2 != 0))
                            {
                                b1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(ClosedBeam[i4]);
                            }
                            if ((o2 == 0) & (b2 == 0))
                            {
                                b2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(ClosedBeam[i4]);
                            }
                            // The scan stops as soon as both ends are known; any further free
                            // joints are not looked at.
                            if ((b1 != 0) & (b2 != 0))
                            {
                                break;
                            }
                        }

                        // Without two free ends, for example a chain closing into a loop where
                        // every joint is shared, no merge is made. The chain's flags go back to 0
                        // and the outer loop moves on.
                        if (b1 == 0 | b2 == 0)
                        {
                            for (int i4 = 1; i4 <= nclosed; i4++)
                                StructuralModelAnalysisBridge.SetFrameSelected(ClosedBeam[i4], 0);
                            continue;
                        }

                        // The start frame is marked too, so it is treated like the other frames of
                        // the chain.
                        StructuralModelAnalysisBridge.SetFrameSelected(j2, 3);

                        xx1 = StructuralModelAnalysisBridge.GetX(b1);
                        xx2 = StructuralModelAnalysisBridge.GetX(b2);
                        yy1 = StructuralModelAnalysisBridge.GetY(b1);
                        yy2 = StructuralModelAnalysisBridge.GetY(b2);
                        zz1 = StructuralModelAnalysisBridge.GetZ(b1);
                        zz2 = StructuralModelAnalysisBridge.GetZ(b2);
                        // Section, secondary value and rotate angle come from the start frame
                        // only; other frames in the chain may have had different values.
                        prop = StructuralModelAnalysisBridge.GetFrameSection(j2);
                        int sec = StructuralModelAnalysisBridge.GetFrameSecondary(j2);
                        width = StructuralModelAnalysisBridge.GetFrameRotateAngle(j2);

                        // One frame is added between the two free ends with the start frame's
                        // properties.
                        addbeams(1, j2, xx1, yy1, zz1, xx2, yy2, zz2, prop, width, sec);


                    }

                }



            }



            // DeleteBeams runs once, after every chain has been built, so all frames marked during
            // the loop are still present while later chains are walked.
            var f1 = new Form1Modules();
            f1.DeleteBeams();

            //Set selected to zero

            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                // Every selected flag is cleared, including the 3 markers and the flags of
                // single-frame chains.
                StructuralModelAnalysisBridge.SetFrameSelected(i, 0);
            }


        }

        //********************
        //********************Beams With Plan

        public static void BeamsWithPlan()
        {
            var withBlock = MainForm.TryGetMainForm();

            // The plan point list is emptied and reallocated before collecting, so points from an
            // earlier call are not kept.
            JointPlan.Number = 0;
            MIBEZO.Core.Model.LegacyJointPlanAllocator.ResetAndAllocateInitial(256);
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                // Frames with visible flag 0 and type other than 1 are examined; the others are
                // skipped.
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) == 0 & StructuralModelAnalysisBridge.GetFrameType(i) != 1)
                {
                    int pi = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                    int pj = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);

                    double xi = StructuralModelAnalysisBridge.GetX(pi);
                    double yi = StructuralModelAnalysisBridge.GetY(pi);
                    double zi = StructuralModelAnalysisBridge.GetZ(pi);

                    double xj = StructuralModelAnalysisBridge.GetX(pj);
                    double yj = StructuralModelAnalysisBridge.GetY(pj);
                    double zj = StructuralModelAnalysisBridge.GetZ(pj);
                    // The selected story's level is rounded to 3 decimals, and the joint heights
                    // below are rounded the same way so they compare on equal terms.
                    double zp = Math.Round(DROWcls.levelValue[Myglobals.SelectedStory], 3);
                    // Only a strict crossing counts: one end above and one below the level. A
                    // frame ending exactly on the level, or lying flat, is skipped, which also
                    // keeps zj - zi from being zero below.
                    if ((Math.Round(zi, 3) > zp & Math.Round(zj, 3) < zp) | (Math.Round(zj, 3) > zp & Math.Round(zi, 3) < zp))
                    {
                        // Linear interpolation along the frame. Example: zi = 0, zj = 6 and level
                        // 3 give a ratio of 0.5, so xo and yo lie at the frame's midpoint in plan.
                        double xo = (zp - zi) / (zj - zi) * (xj - xi) + xi;
                        double yo = (zp - zi) / (zj - zi) * (yj - yi) + yi;
                        bool exists = false;
                        // Points within 0.01 in both x and y of a stored point are treated as the
                        // same point, so several frames crossing at one place add it once.
                        for (int j = 1; j <= JointPlan.Number; j++)
                        {
                            if (Math.Abs(JointPlan.XReal[j] - xo) <= 0.01 & Math.Abs(JointPlan.YReal[j] - yo) <= 0.01)
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            // Plan points are stored from index 1, and Number always holds the
                            // last index used.
                            JointPlan.Number++;

                            JointPlan.XReal[JointPlan.Number] = xo;
                            JointPlan.YReal[JointPlan.Number] = yo;
                            JointPlan.ZReal[JointPlan.Number] = zp;
                        }

                    }
                }




            }


        }
        private static void CopyFrameLoadsFromLegacy(int targetFrame, int sourceFrame)
        {
            // Distributed loads are copied entry by entry, with every field of each entry read
            // from the source frame.
            int distributedCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(sourceFrame);
            // The target's count is set before its entries are written. A source with no loads
            // sets the count to 0 and writes no entries.
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLoadDNumber(targetFrame, distributedCount);
            for (int lo = 1; lo <= distributedCount; lo++)
            {
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDistributedLoad(
                    targetFrame,
                    lo,
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDType(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDStyle(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDUniform(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue3(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue4(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance1(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance2(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance3(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance4(sourceFrame, lo));
            }

            // Point loads follow the same pattern: the count is set first, then entries 1 to count
            // are copied.
            int pointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(sourceFrame);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLoadPNumber(targetFrame, pointCount);
            for (int lo = 1; lo <= pointCount; lo++)
            {
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFramePointLoad(
                    targetFrame,
                    lo,
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPType(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPStyle(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDistance(sourceFrame, lo));
            }

            // Temperature loads are copied last, in the same way, carrying the pattern, the
            // uniform value and the joint-temperature flag.
            int temperatureCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTNumber(sourceFrame);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLoadTNumber(targetFrame, temperatureCount);
            for (int lo = 1; lo <= temperatureCount; lo++)
            {
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameTemperatureLoad(
                    targetFrame,
                    lo,
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTPattern(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTUniform(sourceFrame, lo),
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadTIncludeJointTemperatures(sourceFrame, lo));
            }
        }
    }

}
