/*
 * Spreads the area load of slab shells onto the beams that support each slab and onto the slab
 * edges that have no beam, as line loads. First it decides whether any shell is loaded at all. It
 * then clears earlier transferred loads and walks each eligible shell between a matched BeginShell
 * and EndShell call on SlabLoadTransferEngine. Two-way slabs use either centroid strips or
 * bisector ridges, whose ends are projected onto beams and edges to give widths at positions along
 * them. One-way slabs take half the span measured along the shell rotation. Geometry helpers on
 * AmsDraw return their results through the shared fields INTERSECTION, Xdouble, Ydouble and
 * Distance, so each result is read before the next AmsDraw call replaces it.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using CsvHelper;
using CsvHelper.Configuration;
using ETABSv1;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Spreads each slab shell's area load onto the beams that support it and onto the slab
        /// edges that have no beam. Nothing is done unless at least one shell carries load. All
        /// point and segment lists below are 1-based, with a dummy entry at index 0.
        /// </summary>
        private void DivideSlabsForLoads()
        {
            // The report is reset on every call, before it is known whether any shell carries
            // load, so nothing recorded by an earlier call carries over into this one.
            SlabLoadTransferEngine.ResetReport();
            // Both flags are plain 0/1 integers. Only HaveLoadsOnShells decides whether the
            // transfer below runs; the self-weight flag only chooses whether the per-shell scan is
            // needed.
            int HaveLoadsOnShells = 0;
            int HaveSelfWeightLoadOnShells = 0;
            // Assigned once, further down, and only read after that; every coordinate comparison
            // in both slab branches uses this one value.
            double NumericalCoordinateTolerance; //absolute tolerance

            // Load patterns are read 1-based up to Loads.Number, and EnsureLoadPattern is called
            // for each index visited. The scan stops at the first pattern with a non-zero
            // SelfWeight. With no patterns, the flag stays 0.
            for (int i = 1; i <= Loads.Number; i++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).SelfWeight != 0)
                {
                    HaveSelfWeightLoadOnShells = 1;
                    break;
                }
            }
            // Self-weight-only slab loading has no fallback; require the extracted membrane path.
            if (HaveSelfWeightLoadOnShells == 1 && SlabLoadTransferEngine.AnyMembraneShellForSelfWeight())
                HaveLoadsOnShells = 1;
            // Reaching this point with no shell load means self-weight alone cannot justify the
            // transfer. Clearing the flag sends control into the per-shell scan below.
            if (HaveLoadsOnShells == 0)
                HaveSelfWeightLoadOnShells = 0;
            // Example: a model with a self-weight pattern but no membrane shell leaves
            // HaveLoadsOnShells at 0. That clears the self-weight flag, so this scan still gives
            // explicitly loaded shells a chance to start the transfer.
            if(HaveSelfWeightLoadOnShells == 0)
            {
                // Shell indices here are 1-based up to the bridge's shell count. A shell that is
                // missing, null or has a null load list counts as unloaded.
                for(int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); i++)
                {
                    // The loop stops at the first shell with any load entry. Only the presence of
                    // a load matters here, not its value, its direction or its pattern.
                    if(MIBEZO.Core.Model.ShellStoreAccess.TryGetShell(i, out var shell) && shell != null && (shell.Loads?.Count ?? 0) != 0)
                    {
                        HaveLoadsOnShells = 1;
                        break;
                    }
                }
            }
            // One absolute tolerance is used for all coordinate matching below. Points closer than
            // this in both X and Y are treated as the same point.
            NumericalCoordinateTolerance = TcAbsFloorN;
            // When neither self-weight nor any shell load is found, nothing below runs. Earlier
            // transferred loads are then left in place, and the report is not finalized.
            if (HaveLoadsOnShells == 1)
            {
                // Earlier transferred loads are cleared first, so that running this again replaces
                // the slab line loads rather than adding to them.
                ClearMeshSlabTransferredLoads();
                // This walk uses the analysis arrays ShellType, ShellSection, ShellPointNumbers
                // and ShellJointNo over 1..ShellNumber. That count comes from a different source
                // than the bridge's GetShellCount used in the scan above.
                for (int i = 1; i <= ShellNumber; i++)
                {
                    // Only shells of type 1 whose slab section has MType 3 take part. Other shells
                    // are passed over without touching the report.
                    if (ShellType[i] == 1)
                    {
                        // The section number is the key into the slab store. A missing or null
                        // section means no BeginShell for this shell, so it opens no report entry
                        // and gets no load.
                        int SectNo = ShellSection[i];
                        if (MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(SectNo, out var Section) && Section != null)
                        {
                            if (Section.MType == 3)
                            {
                                // Openings are skipped before BeginShell, so no Begin/End pair is
                                // opened for them.
                                if (SlabLoadTransferEngine.IsOpeningShell(i))
                                    continue;
                                // Every BeginShell must be matched by the EndShell at
                                // NextEtabsShell. The centroid-strip branch jumps there, instead
                                // of using continue, for that reason.
                                SlabLoadTransferEngine.BeginShell(i);

                                // OneWay chooses the branch: 0 is the two-way path here, and 1 is
                                // the one-way path further down. Both tests read the same Section,
                                // so a shell takes at most one of them.
                                if (Section.OneWay == 0)
                                {
                                    // Two-way slabs: axis-aligned centroid strip subdivision (1-way style).
                                    if (Myglobals.TransferSlabMethod == 1)
                                    {
                                        // With transfer method 1, two-way slabs use centroid
                                        // strips only. The bisector-based yield-line construction
                                        // below is skipped entirely.
                                        InsertTwoWayCentroidStrips(i);
                                        // The jump also passes over the one-way test. That test
                                        // could not apply in any case, because OneWay is 0 on this
                                        // path.
                                        goto NextEtabsShell;
                                    }

                                    // Two-way slab: every corner gets an angle bisector.
                                    // Neighbouring bisectors meet to form ridge lines, which split
                                    // the slab into the tributary areas of each edge.
                                    int temppointnum = ShellPointNumbers[i]; //from 1 to n
                                    // Only the first corner's Z is taken as the slab level. Beams
                                    // are matched to this slab later by comparing their first
                                    // joint's Z with this value.
                                    int ShellFirstjointnumber = ShellJointNo[i, 1];
                                    double z = JointZReal[ShellFirstjointnumber];
                                    // These four hold the two ends of ridge j while it is tested
                                    // against the later ridges in the trimming loop. They are
                                    // local copies, not references into the lists.
                                    double xaPlus, xaMinus, yaPlus, yaMinus; //loops
                                    // tempXarry/tempYarry hold the corner coordinates.
                                    // tempXaPlus/tempYaPlus and tempXaMinus/tempYaMinus hold the
                                    // two ends of each ridge segment at the same index.
                                    // tempLastX/tempLastY hold the distinct inner ends,
                                    // controlNumbers the corners whose bisector met nothing, and
                                    // jointsAll the joint number of each corner.
                                    List<int> controlNumbers;
                                    List<double> tempXarry;
                                    List<double> tempYarry;
                                    List<double> tempXaPlus;
                                    List<double> tempYaPlus;
                                    List<double> tempXaMinus;
                                    List<double> tempYaMinus;
                                    List<double> tempLastX;
                                    List<double> tempLastY;
                                    List<int> jointsAll;


                                    // The dummy zero entries keep these lists aligned with the
                                    // 1-based corner numbering used by ShellJointNo.
                                    tempXarry = new List<double>();
                                    tempYarry = new List<double>();
                                    tempXarry.Add(0);
                                    tempYarry.Add(0);
                                    tempXaPlus = new List<double>();
                                    tempYaPlus = new List<double>();
                                    tempXaPlus.Add(0);
                                    tempYaPlus.Add(0);
                                    tempXaMinus = new List<double>();
                                    tempYaMinus = new List<double>();
                                    tempXaMinus.Add(0);
                                    tempYaMinus.Add(0);

                                    // tempLastX/tempLastY also start with a dummy (0, 0) at index
                                    // 0. The later apex loops skip that entry by its index, not by
                                    // its position after sorting.
                                    tempLastX = new List<double>();
                                    tempLastY = new List<double>();
                                    tempLastX.Add(0);
                                    tempLastY.Add(0);

                                    controlNumbers = new List<int>();
                                    // controlNumbers2 is a per-edge flag, not a list of corner
                                    // numbers like controlNumbers. It gets one 0 per corner in the
                                    // loop below, and a beam match sets the matched edge to 1.
                                    List<int> controlNumbers2 = new List<int>();
                                    jointsAll = new List<int>();
                                    controlNumbers.Add(0);
                                    controlNumbers2.Add(0);
                                    jointsAll.Add(0);

                                    // Sized temppointnum + 1 so that corner j is stored at index
                                    // j; slot 0 is unused.
                                    double[] jointsX = new double[temppointnum + 1];
                                    double[] jointsY = new double[temppointnum + 1];
                                    // jointsXInside/jointsYInside are the bisector end reached by
                                    // adding the direction, and jointsX/jointsY the end reached by
                                    // subtracting it. Which end falls inside the slab depends on
                                    // the corner, so all intersection tests use the whole line
                                    // between the two ends.
                                    double[] jointsXInside = new double[temppointnum + 1];
                                    double[] jointsYInside = new double[temppointnum + 1];

                                    for (int j = 1; j <= temppointnum; j++)
                                    {
                                        // ShellNextJointnumber is the model joint at corner j.
                                        // JointXReal and JointYReal are indexed by joint number,
                                        // not by corner position.
                                        int ShellNextJointnumber = ShellJointNo[i, j];
                                        // ShellJointNo[i, j + 1] is read even when j is the last
                                        // corner, and then replaced. The array must therefore have
                                        // a column past temppointnum.
                                        int rightJointNumberFix = ShellJointNo[i, j + 1];
                                        // At j = 1, this reads column 0 of ShellJointNo before the
                                        // value is replaced a few lines down, so column 0 must
                                        // exist as well.
                                        int leftJointNumberFix = ShellJointNo[i, j - 1];

                                        // The polygon wraps around: corner 1's left neighbour is
                                        // the last corner, and the last corner's right neighbour
                                        // is corner 1.
                                        if (j == 1) leftJointNumberFix = ShellJointNo[i, temppointnum];
                                        if (j == temppointnum) rightJointNumberFix = ShellJointNo[i, 1];

                                        double xj = JointXReal[ShellNextJointnumber];
                                        double yj = JointYReal[ShellNextJointnumber];
                                        double xr = JointXReal[rightJointNumberFix];
                                        double yr = JointYReal[rightJointNumberFix];
                                        double xl = JointXReal[leftJointNumberFix];
                                        double yl = JointYReal[leftJointNumberFix];
                                        // Corners are appended in order, so after the loop corner
                                        // j sits at index j, behind the dummy entry at index 0.
                                        tempXarry.Add(xj);
                                        tempYarry.Add(yj);

                                        // determin right or left

                                        double angleOnLine = Math.Atan2(yr - yj, xr - xj);
                                        // Both edge directions are mapped into [0, 2π), so that
                                        // the average below is taken on one consistent scale.
                                        if (angleOnLine < 0) angleOnLine = 2 * Math.PI + angleOnLine;
                                        // This is the direction from corner j to its left
                                        // neighbour. Example: corner (0,0) with its left neighbour
                                        // at (0,4) gives π/2.
                                        double angleOffLine =
                                            Math.Atan2(yl - yj,
                                            xl - xj);
                                        if (angleOffLine < 0) angleOffLine = 2 * Math.PI + angleOffLine;

                                        // add midpointline to the last one
                                        double finalOnLine = (angleOffLine - angleOnLine) / 2 + angleOnLine;
                                        // Each bisector is drawn 100 units to each side of the
                                        // corner. Bisectors of slabs wider than that may not reach
                                        // their neighbours.
                                        double radi = 100;

                                        // define the control lines
                                        jointsXInside[j] = xj + radi * Math.Cos(finalOnLine);
                                        jointsYInside[j] = yj + radi * Math.Sin(finalOnLine);
                                        jointsX[j] = xj - radi * Math.Cos(finalOnLine);
                                        jointsY[j] = yj - radi * Math.Sin(finalOnLine);

                                        // build jointsAll list
                                        controlNumbers2.Add(0);
                                        // jointsAll keeps the model joint number of each corner,
                                        // so that edge loads can be attached to real joints later.
                                        jointsAll.Add(ShellNextJointnumber);
                                    }
                                    // Repeating the first joint closes the ring, so jointsAll[j +
                                    // 1] is valid for the last edge.
                                    jointsAll.Add(jointsAll[1]);

                                    // For each corner, the bisector is intersected with the
                                    // bisectors of both neighbours. The meeting point nearer the
                                    // corner that lies inside the slab becomes the end of this
                                    // corner's ridge line.
                                    for (int j = 1; j <= temppointnum; j++)
                                    {
                                        // Starting at TcProbeRatio means any real meeting point
                                        // closer than that replaces it. Without a hit on one side,
                                        // the comparison falls to the other side.
                                        double XinterPoint = TcProbeRatio; // to keep the minimim distance
                                        double XinterPoint2 = TcProbeRatio;
                                        double xx = 0;  //keep x of any intersection if exists
                                        double yy = 0;  //keep y of any intersection if exists
                                        double xx2 = 0;
                                        double yy2 = 0;
                                        // This becomes 1 if either side produced a valid meeting
                                        // point. The two distances are compared only then.
                                        int intersectControl = 0;  // keep the control number if any intersection exists

                                        // Middle corners use j - 1 and j + 1 directly. The first
                                        // and last corners are handled separately because their
                                        // neighbours wrap around.
                                        if (j != temppointnum && j != 1)
                                        {
                                            ////// 1 -  right
                                            //// find the intersection points of a polygon shape
                                            //// the internal polygon shape and the internal points are combined together.

                                            AmsDraw.TwoLinesIntersection2DTrim(0, jointsXInside[j], jointsYInside[j], jointsX[j], jointsY[j], jointsXInside[j + 1], jointsYInside[j + 1], jointsX[j + 1], jointsY[j + 1]);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                // A meeting point outside the slab outline is
                                                // discarded, so ridges never leave the slab.
                                                AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, temppointnum, tempXarry, tempYarry, 1);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    // Distance is measured from the corner itself, so
                                                    // whichever meeting point is nearer the corner
                                                    // becomes the ridge end once both sides are known.
                                                    XinterPoint = AmsDraw.Length2D(tempXarry[j], tempYarry[j], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    xx = AmsDraw.Xdouble;
                                                    yy = AmsDraw.Ydouble;
                                                    intersectControl = 1;

                                                }
                                            }

                                            ////// 2 -  left
                                            AmsDraw.TwoLinesIntersection2DTrim(0, jointsXInside[j], jointsYInside[j], jointsX[j], jointsY[j], jointsXInside[j - 1], jointsYInside[j - 1], jointsX[j - 1], jointsY[j - 1]);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, temppointnum, tempXarry, tempYarry, 1);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    XinterPoint2 = AmsDraw.Length2D(tempXarry[j], tempYarry[j], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    xx2 = AmsDraw.Xdouble;
                                                    yy2 = AmsDraw.Ydouble;
                                                    intersectControl = 1;
                                                }
                                            }

                                        }
                                        // For the last corner, the right neighbour wraps round to
                                        // corner 1, while the left neighbour is the ordinary j −
                                        // 1.
                                        if (j == temppointnum)
                                        {
                                            //// find the intersection points of a polygon shape
                                            //// the internal polygon shape and the internal points are combined together.

                                            AmsDraw.TwoLinesIntersection2DTrim(0, jointsXInside[j], jointsYInside[j], jointsX[j], jointsY[j], jointsXInside[1], jointsYInside[1], jointsX[1], jointsY[1]);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, temppointnum, tempXarry, tempYarry, 1);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    XinterPoint = AmsDraw.Length2D(tempXarry[j], tempYarry[j], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    xx = AmsDraw.Xdouble;
                                                    yy = AmsDraw.Ydouble;
                                                    intersectControl = 1;

                                                }
                                            }

                                            ////// 2 -  left
                                            AmsDraw.TwoLinesIntersection2DTrim(0, jointsXInside[j], jointsYInside[j], jointsX[j], jointsY[j], jointsXInside[j - 1], jointsYInside[j - 1], jointsX[j - 1], jointsY[j - 1]);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, temppointnum, tempXarry, tempYarry, 1);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    XinterPoint2 = AmsDraw.Length2D(tempXarry[j], tempYarry[j], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    xx2 = AmsDraw.Xdouble;
                                                    yy2 = AmsDraw.Ydouble;
                                                    intersectControl = 1;
                                                }
                                            }
                                        }
                                        // For corner 1, the right neighbour is the ordinary j + 1
                                        // and only the left neighbour wraps round.
                                        if (j == 1)
                                        {
                                            //// find the intersection points of a polygon shape
                                            //// the internal polygon shape and the internal points are combined together.

                                            AmsDraw.TwoLinesIntersection2DTrim(0, jointsXInside[j], jointsYInside[j], jointsX[j], jointsY[j], jointsXInside[j + 1], jointsYInside[j + 1], jointsX[j + 1], jointsY[j + 1]);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, temppointnum, tempXarry, tempYarry, 1);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    XinterPoint = AmsDraw.Length2D(tempXarry[j], tempYarry[j], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    xx = AmsDraw.Xdouble;
                                                    yy = AmsDraw.Ydouble;
                                                    intersectControl = 1;

                                                }
                                            }

                                            ////// 2 -  left
                                            AmsDraw.TwoLinesIntersection2DTrim(0, jointsXInside[j], jointsYInside[j], jointsX[j], jointsY[j], jointsXInside[temppointnum], jointsYInside[temppointnum], jointsX[temppointnum], jointsY[temppointnum]);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, temppointnum, tempXarry, tempYarry, 1);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    XinterPoint2 = AmsDraw.Length2D(tempXarry[j], tempYarry[j], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    xx2 = AmsDraw.Xdouble;
                                                    yy2 = AmsDraw.Ydouble;
                                                    intersectControl = 1;
                                                }
                                            }
                                        }
                                        // A corner whose bisector met a neighbour becomes a ridge
                                        // from the corner to the nearer meeting point. A corner
                                        // with no meeting point is kept in controlNumbers and is
                                        // joined to the ridge network later.
                                        if (intersectControl == 1)
                                        {
                                            double xxx = 0;
                                            double yyy = 0;
                                            // On equal distances the left meeting point wins.
                                            if (XinterPoint < XinterPoint2)
                                            {
                                                // Example: a right hit 3.0 from the corner and a
                                                // left hit 4.2 from it give the right hit as the
                                                // ridge end. A side with no hit keeps TcProbeRatio
                                                // as its distance.
                                                xxx = xx;
                                                yyy = yy;
                                            }
                                            else
                                            {
                                                xxx = xx2;
                                                yyy = yy2;
                                            }
                                            // A ridge of zero length, where the meeting point is
                                            // the corner itself, is not stored.
                                            if (Math.Abs(tempXarry[j] - xxx) > NumericalCoordinateTolerance || Math.Abs(tempYarry[j] - yyy) > NumericalCoordinateTolerance)
                                            {
                                                // A ridge is stored as entries at one shared index
                                                // in the four lists: the Plus pair is the corner
                                                // end, and the Minus pair is the inner end.
                                                tempXaPlus.Add(tempXarry[j]);
                                                tempYaPlus.Add(tempYarry[j]);
                                                tempXaMinus.Add(xxx);
                                                tempYaMinus.Add(yyy);
                                            }
                                        }


                                        else
                                        {
                                            // Such corners get no ridge here. After the apex links
                                            // are built, their full bisector is extended to the
                                            // nearest ridge it crosses inside the slab.
                                            controlNumbers.Add(j);
                                        }
                                    }
                                    //// add more lines of the ones that are neighbors to the outside lines.
                                    for (int j = 1; j < tempXaPlus.Count; j++)
                                    {
                                        // Each ridge is tested against every later ridge. Where
                                        // two cross, both inner ends move to the crossing, so
                                        // ridges that pass each other are cut back to a shared
                                        // apex. No entries are added in this loop, only inner ends
                                        // moved.
                                        xaPlus = tempXaPlus[j];
                                        yaPlus = tempYaPlus[j];
                                        xaMinus = tempXaMinus[j];
                                        yaMinus = tempYaMinus[j];
                                        // Starting at kk = j and skipping j tests each unordered
                                        // pair once. Later ridges can still be cut again by a
                                        // later j.
                                        for (int kk = j; kk < tempXaPlus.Count; kk++)
                                        {
                                            if (kk == j) continue;
                                            double xaPlus2 = tempXaPlus[kk];
                                            double yaPlus2 = tempYaPlus[kk];
                                            double xaMinus2 = tempXaMinus[kk];
                                            double yaMinus2 = tempYaMinus[kk];

                                            ////// left

                                            AmsDraw.TwoLinesIntersection2DTrim(0, xaPlus, yaPlus, xaMinus, yaMinus, xaPlus2, yaPlus2, xaMinus2, yaMinus2);
                                            // The test keeps using ridge j's ends as they were
                                            // copied above, while tempXaMinus[j] takes each
                                            // crossing in turn. When several later ridges cross
                                            // ridge j, the crossing found last in list order is
                                            // the one kept.
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                tempXaMinus[j] = AmsDraw.Xdouble;
                                                tempYaMinus[j] = AmsDraw.Ydouble;
                                                tempXaMinus[kk] = AmsDraw.Xdouble;
                                                tempYaMinus[kk] = AmsDraw.Ydouble;
                                            }
                                        }

                                        //// keep the end points of the control lines without duplicates
                                        xaMinus = tempXaMinus[j];
                                        yaMinus = tempYaMinus[j];
                                        int exist = 0;
                                        // Two apex points count as the same when they are within
                                        // NumericalCoordinateTolerance on both axes, so
                                        // near-identical ridge ends give one apex entry.
                                        for (int kk = 1; kk < tempLastX.Count; kk++)
                                        {
                                            if (Math.Abs(tempLastX[kk] - xaMinus) <= NumericalCoordinateTolerance && Math.Abs(tempLastY[kk] - yaMinus) <= NumericalCoordinateTolerance)
                                            {
                                                exist = 1;
                                                break;
                                            }
                                        }
                                        if (exist == 0)
                                        {
                                            tempLastX.Add(xaMinus);
                                            tempLastY.Add(yaMinus);
                                        }
                                    }
                                    //////
                                    //// find shortest control lines
                                    ////

                                    int count = tempLastX.Count;

                                    // Step 1: Create an array of indices
                                    int[] indices = new int[count];
                                    for (int i1 = 0; i1 < count; i1++)
                                    {
                                        indices[i1] = i1;
                                    }

                                    // Step 2: Sort the indices based on Y
                                    List<int> sortedIndicesY = indices.OrderBy(x => tempLastY[x]).ToList();

                                    // Apex points are taken from lowest to highest Y. Each can add
                                    // at most one link in this pass, and candidates are also
                                    // visited in the same Y order.
                                    for (int l = 0; l < count; l++)
                                    {
                                        int p = sortedIndicesY[l];

                                        if (p == 0) continue;

                                        double xxx = tempLastX[p];
                                        double yyy = tempLastY[p];
                                        // Apex points more than 10000 apart are never joined.
                                        double closestDistance = 10000;

                                        // desiredX and desiredY are not read anywhere in this
                                        // pass.
                                        double[] desiredX = new double[PreCheckMaxCases];
                                        double[] desiredY = new double[PreCheckMaxCases];
                                        // k11 holds the best partner found so far. 0 means none
                                        // yet, because real apex indices start at 1.
                                        int k11 = 0;

                                        // For apex p, the nearest other apex k is picked whose
                                        // joining line meets these rules. It must cross no ridge,
                                        // no slab edge, and no line already added. It must also
                                        // not repeat an existing ridge, or a path of two ridges
                                        // through a shared point.
                                        for (int n = 0; n < count; n++)
                                        {
                                            int k = sortedIndicesY[n];
                                            if (k == 0 || p == k) continue;

                                            double xx2 = tempLastX[k];
                                            double yy2 = tempLastY[k];

                                            ///// left
                                            for (int m = 1; m < tempXaPlus.Count; m++)
                                            {
                                                // Mode 3 of the trimmed intersection is used for
                                                // these crossing tests. A hit means the candidate
                                                // link would cut through a region, so it is
                                                // rejected.
                                                AmsDraw.TwoLinesIntersection2DTrim(3, xxx, yyy, xx2, yy2, tempXaPlus[m], tempYaPlus[m], tempXaMinus[m], tempYaMinus[m]);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    goto EndC2;
                                                }
                                            }

                                            // The candidate must also cross no slab edge.
                                            // tempXarry is not yet closed at this point, so the
                                            // last edge is formed explicitly from the final corner
                                            // back to corner 1.
                                            for (int m = 1; m <= temppointnum; m++)
                                            {
                                                if (m != temppointnum)
                                                {
                                                    AmsDraw.TwoLinesIntersection2DTrim(3, xxx, yyy, xx2, yy2, tempXarry[m], tempYarry[m], tempXarry[m + 1], tempYarry[m + 1]);
                                                }
                                                else
                                                {
                                                    AmsDraw.TwoLinesIntersection2DTrim(3, xxx, yyy, xx2, yy2, tempXarry[m], tempYarry[m], tempXarry[1], tempYarry[1]);
                                                }
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    goto EndC2;
                                                }
                                            }

                                            // Only candidates that cross nothing reach this
                                            // distance check. A shorter one becomes the best only
                                            // if it also passes both duplicate tests below.
                                            double dis = AmsDraw.Length2D(xxx, yyy, xx2, yy2);
                                            if (dis < closestDistance)
                                            {
                                                for (int m = 1; m < tempXaPlus.Count; m++)
                                                {
                                                    // The candidate already exists as a single ridge, in
                                                    // either direction.
                                                    if (Math.Abs(xxx - tempXaPlus[m]) <= NumericalCoordinateTolerance && Math.Abs(yyy - tempYaPlus[m]) <= NumericalCoordinateTolerance && Math.Abs(xx2 - tempXaMinus[m]) <= NumericalCoordinateTolerance && Math.Abs(yy2 - tempYaMinus[m]) <= NumericalCoordinateTolerance) goto EndC2;
                                                    if (Math.Abs(xx2 - tempXaPlus[m]) <= NumericalCoordinateTolerance && Math.Abs(yy2 - tempYaPlus[m]) <= NumericalCoordinateTolerance && Math.Abs(xxx - tempXaMinus[m]) <= NumericalCoordinateTolerance && Math.Abs(yyy - tempYaMinus[m]) <= NumericalCoordinateTolerance) goto EndC2;
                                                }

                                                for (int m = 1; m < tempXaPlus.Count; m++)
                                                {
                                                    double xAryP = tempXaPlus[m];
                                                    double yAryP = tempYaPlus[m];
                                                    double xAryM = tempXaMinus[m];
                                                    double yAryM = tempYaMinus[m];
                                                    // The candidate would duplicate a two-ridge path: p
                                                    // to a shared point, and that point to k. A direct
                                                    // link would make a triangle of zero-width strips.
                                                    if (Math.Abs(xxx - xAryP) <= NumericalCoordinateTolerance && Math.Abs(yyy - yAryP) <= NumericalCoordinateTolerance)
                                                    {
                                                        for (int i1 = 1; i1 < tempXaPlus.Count; i1++)
                                                        {
                                                            double xAryP2 = tempXaPlus[i1];
                                                            double yAryP2 = tempYaPlus[i1];
                                                            double xAryM2 = tempXaMinus[i1];
                                                            double yAryM2 = tempYaMinus[i1];
                                                            if (Math.Abs(xAryM - xAryP2) <= NumericalCoordinateTolerance && Math.Abs(yAryM - yAryP2) <= NumericalCoordinateTolerance && Math.Abs(xAryM2 - xx2) <= NumericalCoordinateTolerance && Math.Abs(yAryM2 - yy2) <= NumericalCoordinateTolerance) goto EndC2;
                                                            if (Math.Abs(xAryM - xAryM2) <= NumericalCoordinateTolerance && Math.Abs(yAryM - yAryM2) <= NumericalCoordinateTolerance && Math.Abs(xAryP2 - xx2) <= NumericalCoordinateTolerance && Math.Abs(yAryP2 - yy2) <= NumericalCoordinateTolerance) goto EndC2;
                                                        }
                                                    }
                                                    // The same two-ridge path test, for the case where p
                                                    // sits at the inner end of ridge m. The path then
                                                    // runs from ridge m's corner end through a second
                                                    // ridge to k.
                                                    if (Math.Abs(xxx - xAryM) <= NumericalCoordinateTolerance && Math.Abs(yyy - yAryM) <= NumericalCoordinateTolerance)
                                                    {
                                                        for (int i1 = 1; i1 < tempXaPlus.Count; i1++)
                                                        {
                                                            double xAryP11 = tempXaPlus[i1];
                                                            double yAryP11 = tempYaPlus[i1];
                                                            double xAryM11 = tempXaMinus[i1];
                                                            double yAryM11 = tempYaMinus[i1];
                                                            if (Math.Abs(xAryP - xAryP11) <= NumericalCoordinateTolerance && Math.Abs(yAryP - yAryP11) <= NumericalCoordinateTolerance && Math.Abs(xAryM11 - xx2) <= NumericalCoordinateTolerance && Math.Abs(yAryM11 - yy2) <= NumericalCoordinateTolerance) goto EndC2;
                                                            if (Math.Abs(xAryP - xAryM11) <= NumericalCoordinateTolerance && Math.Abs(yAryP - yAryM11) <= NumericalCoordinateTolerance && Math.Abs(xAryP11 - xx2) <= NumericalCoordinateTolerance && Math.Abs(yAryP11 - yy2) <= NumericalCoordinateTolerance) goto EndC2;
                                                        }
                                                    }
                                                }
                                                // This is reached only when no test jumped to EndC2,
                                                // so the candidate is accepted as the nearest valid
                                                // partner so far.
                                                closestDistance = dis;
                                                k11 = k;
                                            }
                                        // Every rejected candidate jumps here and moves on to the
                                        // next k.
                                        EndC2:
                                            ;
                                        }
                                        // k11 stays 0 when no candidate passed. Index 0 is the
                                        // dummy slot, so 0 safely means "no link". Links are
                                        // appended to the ridge list, so later apex points in this
                                        // pass test against them too.
                                        if (k11 != 0)
                                        {
                                            double xx = tempLastX[k11];
                                            double yy = tempLastY[k11];
                                            // The link is stored like any ridge: p as the Plus end
                                            // and the partner as the Minus end. Later apex points
                                            // in this pass are tested against it.
                                            tempXaPlus.Add(xxx);
                                            tempYaPlus.Add(yyy);
                                            tempXaMinus.Add(xx);
                                            tempYaMinus.Add(yy);
                                        }
                                    }

                                    // Sort the indices based on X
                                    sortedIndicesY = indices.OrderBy(x => tempLastX[x]).ToList();

                                    for (int l = 0; l < count; l++)
                                    {
                                        int p = sortedIndicesY[l];

                                        if (p == 0) continue;

                                        double xxx = tempLastX[p];
                                        double yyy = tempLastY[p];
                                        // The same 10000 cutoff as in the Y pass: partners further
                                        // away are never linked.
                                        double closestDistance = 10000;

                                        double[] desiredX = new double[PreCheckMaxCases];
                                        double[] desiredY = new double[PreCheckMaxCases];
                                        int k11 = 0;
                                        for (int n = 0; n < count; n++)
                                        {
                                            int k = sortedIndicesY[n];

                                            // The dummy slot and the apex itself are skipped, as
                                            // in the Y pass.
                                            if (k == 0 || p == k) continue;
                                            double xx2 = tempLastX[k];
                                            double yy2 = tempLastY[k];

                                            ///// left
                                            for (int m = 1; m < tempXaPlus.Count; m++)
                                            {
                                                // Crossing any ridge, including links made in the Y
                                                // pass or earlier in this pass, rejects the
                                                // candidate.
                                                AmsDraw.TwoLinesIntersection2DTrim(3, xxx, yyy, xx2, yy2, tempXaPlus[m], tempYaPlus[m], tempXaMinus[m], tempYaMinus[m]);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    goto EndC1;
                                                }
                                            }

                                            // Slab edges are tested with the outline still open,
                                            // closing the last edge back to corner 1 explicitly.
                                            for (int m = 1; m <= temppointnum; m++)
                                            {
                                                if (m != temppointnum)
                                                {
                                                    AmsDraw.TwoLinesIntersection2DTrim(3, xxx, yyy, xx2, yy2, tempXarry[m], tempYarry[m], tempXarry[m + 1], tempYarry[m + 1]);
                                                }
                                                else
                                                {
                                                    AmsDraw.TwoLinesIntersection2DTrim(3, xxx, yyy, xx2, yy2, tempXarry[m], tempYarry[m], tempXarry[1], tempYarry[1]);
                                                }
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    goto EndC1;
                                                }
                                            }

                                            double dis = AmsDraw.Length2D(xxx, yyy, xx2, yy2);
                                            if (dis < closestDistance)
                                            {
                                                // This rejects a candidate that already exists as a
                                                // single ridge, in either direction, just as in the
                                                // Y pass.
                                                for (int m = 1; m < tempXaPlus.Count; m++)
                                                {
                                                    if (Math.Abs(xxx - tempXaPlus[m]) <= NumericalCoordinateTolerance && Math.Abs(yyy - tempYaPlus[m]) <= NumericalCoordinateTolerance && Math.Abs(xx2 - tempXaMinus[m]) <= NumericalCoordinateTolerance && Math.Abs(yy2 - tempYaMinus[m]) <= NumericalCoordinateTolerance) goto EndC1;
                                                    if (Math.Abs(xx2 - tempXaPlus[m]) <= NumericalCoordinateTolerance && Math.Abs(yy2 - tempYaPlus[m]) <= NumericalCoordinateTolerance && Math.Abs(xxx - tempXaMinus[m]) <= NumericalCoordinateTolerance && Math.Abs(yyy - tempYaMinus[m]) <= NumericalCoordinateTolerance) goto EndC1;
                                                }

                                                // This rejects a candidate that duplicates a path of
                                                // two ridges through a shared point, with the same
                                                // tests as in the Y pass.
                                                for (int m = 1; m < tempXaPlus.Count; m++)
                                                {
                                                    double xAryP = tempXaPlus[m];
                                                    double yAryP = tempYaPlus[m];
                                                    double xAryM = tempXaMinus[m];
                                                    double yAryM = tempYaMinus[m];
                                                    if (Math.Abs(xxx - xAryP) <= NumericalCoordinateTolerance && Math.Abs(yyy - yAryP) <= NumericalCoordinateTolerance)
                                                    {
                                                        for (int i1 = 1; i1 < tempXaPlus.Count; i1++)
                                                        {
                                                            double xAryP2 = tempXaPlus[i1];
                                                            double yAryP2 = tempYaPlus[i1];
                                                            double xAryM2 = tempXaMinus[i1];
                                                            double yAryM2 = tempYaMinus[i1];
                                                            if (Math.Abs(xAryM - xAryP2) <= NumericalCoordinateTolerance && Math.Abs(yAryM - yAryP2) <= NumericalCoordinateTolerance && Math.Abs(xAryM2 - xx2) <= NumericalCoordinateTolerance && Math.Abs(yAryM2 - yy2) <= NumericalCoordinateTolerance) goto EndC1;
                                                            if (Math.Abs(xAryM - xAryM2) <= NumericalCoordinateTolerance && Math.Abs(yAryM - yAryM2) <= NumericalCoordinateTolerance && Math.Abs(xAryP2 - xx2) <= NumericalCoordinateTolerance && Math.Abs(yAryP2 - yy2) <= NumericalCoordinateTolerance) goto EndC1;
                                                        }
                                                    }
                                                    if (Math.Abs(xxx - xAryM) <= NumericalCoordinateTolerance && Math.Abs(yyy - yAryM) <= NumericalCoordinateTolerance)
                                                    {
                                                        for (int i1 = 1; i1 < tempXaPlus.Count; i1++)
                                                        {
                                                            double xAryP11 = tempXaPlus[i1];
                                                            double yAryP11 = tempYaPlus[i1];
                                                            double xAryM11 = tempXaMinus[i1];
                                                            double yAryM11 = tempYaMinus[i1];
                                                            if (Math.Abs(xAryP - xAryP11) <= NumericalCoordinateTolerance && Math.Abs(yAryP - yAryP11) <= NumericalCoordinateTolerance && Math.Abs(xAryM11 - xx2) <= NumericalCoordinateTolerance && Math.Abs(yAryM11 - yy2) <= NumericalCoordinateTolerance) goto EndC1;
                                                            if (Math.Abs(xAryP - xAryM11) <= NumericalCoordinateTolerance && Math.Abs(yAryP - yAryM11) <= NumericalCoordinateTolerance && Math.Abs(xAryP11 - xx2) <= NumericalCoordinateTolerance && Math.Abs(yAryP11 - yy2) <= NumericalCoordinateTolerance) goto EndC1;
                                                        }
                                                    }
                                                }
                                                // The candidate passed every test and is nearer than
                                                // any earlier one, so it becomes the current best
                                                // partner.
                                                closestDistance = dis;
                                                k11 = k;
                                            }
                                        // Rejected candidates in the X pass land here.
                                        EndC1:
                                            ;
                                        }
                                        // As in the Y pass, at most one link is added for each
                                        // apex, stored with p as the Plus end.
                                        if (k11 != 0)
                                        {
                                            double xx = tempLastX[k11];
                                            double yy = tempLastY[k11];
                                            tempXaPlus.Add(xxx);
                                            tempYaPlus.Add(yyy);
                                            tempXaMinus.Add(xx);
                                            tempYaMinus.Add(yy);
                                        }
                                    }

                                    //// Intersection with lines no multiple intersect

                                    for (int j = 1; j < controlNumbers.Count; j++)
                                    {
                                        // Each corner whose bisector met neither neighbour is now
                                        // joined to the network through the nearest ridge that its
                                        // full bisector line crosses inside the slab.
                                        int controlNo = controlNumbers[j];
                                        double X1 = jointsXInside[controlNo];
                                        double Y1 = jointsYInside[controlNo];
                                        double X2 = jointsX[controlNo];
                                        double Y2 = jointsY[controlNo];

                                        // 10000 is both the starting minimum and the "no hit"
                                        // sentinel. A hit exactly 10000 away would be read as no
                                        // hit.
                                        double XinterPoint = 10000; // to keep the minimim distance
                                        double xx = 0;  //keep x of any intersection if exists
                                        double yy = 0;  //keep y of any intersection if exists

                                        int intersectControl = 0;  // keep the control number if any intersection exists

                                        // The loop bound reads Count for every control corner.
                                        // Pieces added for an earlier control corner are therefore
                                        // candidates for later ones.
                                        for (int k = 1; k < tempXaPlus.Count; k++)
                                        {
                                            AmsDraw.TwoLinesIntersection2DTrim(0, X1, Y1, X2, Y2, tempXaPlus[k], tempYaPlus[k], tempXaMinus[k], tempYaMinus[k]);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, temppointnum, tempXarry, tempYarry, 1);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    // Distance is measured from the control corner.
                                                    // Example: inside crossings 2.0 and 3.5 from the
                                                    // corner pick the first, and its ridge index is kept
                                                    // in intersectControl.
                                                    double dis = AmsDraw.Length2D(tempXarry[controlNo], tempYarry[controlNo], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    if (dis < XinterPoint)
                                                    {
                                                        XinterPoint = dis;
                                                        intersectControl = k;
                                                        xx = AmsDraw.Xdouble;
                                                        yy = AmsDraw.Ydouble;
                                                    }
                                                }
                                            }
                                        }
                                        if (XinterPoint != 10000)
                                        {
                                            // split the intersected line at the intersection point
                                            X1 = tempXaPlus[intersectControl];
                                            Y1 = tempYaPlus[intersectControl];
                                            X2 = tempXaMinus[intersectControl];
                                            Y2 = tempYaMinus[intersectControl];

                                            // The hit ridge keeps its outer end and is cut short
                                            // at the hit. The cut-off remainder is appended as a
                                            // separate ridge, so no ridge passes through a
                                            // junction.
                                            tempXaMinus[intersectControl] = xx;
                                            tempYaMinus[intersectControl] = yy;

                                            tempXaPlus.Add(xx);
                                            tempYaPlus.Add(yy);
                                            tempXaMinus.Add(X2);
                                            tempYaMinus.Add(Y2);

                                            //// new lines for controlNo now
                                            X1 = tempXarry[controlNo];
                                            Y1 = tempYarry[controlNo];
                                            X2 = xx;
                                            Y2 = yy;
                                            tempXaPlus.Add(X1);
                                            tempYaPlus.Add(Y1);
                                            tempXaMinus.Add(X2);
                                            tempYaMinus.Add(Y2);
                                        }
                                    }

                                    //// Intersection with joints linesno multiple intersect

                                    count = tempXaPlus.Count - 1;
                                    // Closing the outline lets tempXarry[j + 1] give the end of
                                    // the last edge.
                                    tempXarry.Add(tempXarry[1]);
                                    tempYarry.Add(tempYarry[1]);
                                    // Each beam (LegacyType 1) whose first joint lies on this
                                    // slab's level within tolerance is tested against the slab
                                    // outline. Only the first joint's Z is compared.
                                    for (int j = 1; j <= FrameNumber; j++)
                                    {
                                        // FrameElement is walked 1..FrameNumber. Its joint numbers
                                        // index the same JointXReal, JointYReal and JointZReal
                                        // arrays as the slab corners.
                                        int ShellFirstjointnumberF = FrameElement[j].FirstJoint;
                                        if (FrameElement[j].LegacyType == 1 && Math.Abs(JointZReal[ShellFirstjointnumberF] - z) <= TcAbsFloorN)
                                        {
                                            int ShellSecondjointnumberF = FrameElement[j].SecondJoint;
                                            double xj1 = JointXReal[ShellFirstjointnumberF];
                                            double yj2 = JointYReal[ShellFirstjointnumberF];
                                            double xj3 = JointXReal[ShellSecondjointnumberF];
                                            double yj4 = JointYReal[ShellSecondjointnumberF];


                                            // checkpolygon becomes 1 only on a successful match.
                                            // Frames that match no slab edge are skipped before
                                            // any projection work.
                                            int checkpolygon = 0;
                                            // Track support-aligned claim.
                                            double polyTolClaim = SlabLoadTransferEngine.ResolveFrameLateralTol(j);
                                            // A beam counts only if it lies along one of the
                                            // slab's edges within the frame's own lateral
                                            // tolerance. The matched edge is marked in
                                            // controlNumbers2, so the plain-edge pass below does
                                            // not load that edge a second time.
                                            if (SlabLoadTransferEngine.TryMatchBeamToClosedPolygon(xj1, yj2, xj3, yj4, tempXarry, tempYarry, temppointnum, polyTolClaim,
                                                    out int claimLaneClaim, out double claimTClaim))
                                            {
                                                checkpolygon = 1;
                                                // The lane is used as an edge index only when it
                                                // lies within 1..temppointnum. RegisterBeamClaim is
                                                // still called with whatever lane the match
                                                // returned.
                                                if (claimLaneClaim >= 1 && claimLaneClaim <= temppointnum)
                                                    controlNumbers2[claimLaneClaim] = 1;
                                                SlabLoadTransferEngine.RegisterBeamClaim(j, i, claimLaneClaim, claimTClaim);
                                            }
                                            if (checkpolygon == 0) continue;

                                            // dis holds positions along the beam as fractions of
                                            // its length, 0 at the first joint and 1 at the
                                            // second. minimumdis holds the tributary width at each
                                            // position.
                                            double distance = FrameElement[j].Length;
                                            // IntersectNo counts the filled entries in dis and
                                            // minimumdis, which start at index 1.
                                            int IntersectNo = 0;
                                            // Capacity is 20 entries at indices 1..20. That covers
                                            // the ridge end projections plus the two end entries
                                            // added below. More entries would fall outside the
                                            // arrays.
                                            double[] dis = new double[21];
                                            double[] minimumdis = new double[21];
                                            // Both ends of every ridge are projected onto this
                                            // beam's line, however far away the ridge is. The
                                            // tests below decide which feet count.
                                            for (int k = 1; k <= count; k++)
                                            {
                                                // controll1 and controll2 become 1 when the Plus end
                                                // or the Minus end of ridge k is rejected for this
                                                // beam.
                                                int controll1 = 0;
                                                int controll2 = 0;
                                                double X11 = tempXaPlus[k];
                                                double Y11 = tempYaPlus[k];
                                                double X12 = tempXaMinus[k];
                                                double Y12 = tempYaMinus[k];
                                                // Each ridge end is dropped perpendicular onto the
                                                // beam line. The foot gives the position along the
                                                // beam, and the perpendicular distance gives the
                                                // load width there.
                                                AmsDraw.DistanceFromPointToLine2d(X11, Y11, xj1, yj2, xj3, yj4);
                                                double xfinal = AmsDraw.Xdouble;
                                                double yfinal = AmsDraw.Ydouble;
                                                // Distance is read straight after the call, because
                                                // the next projection replaces it.
                                                double distanc = AmsDraw.Distance;
                                                // The foot must lie inside the beam's bounding box,
                                                // with values rounded to 3 decimals so that feet at
                                                // the ends still count. A foot outside the box sets
                                                // controll1 and is ignored.
                                                if (!((Math.Round(xfinal, 3) >= Math.Round(xj1, 3)
                                                       || Math.Round(xfinal, 3) >= Math.Round(xj3, 3))
                                                            && (Math.Round(yfinal, 3) >= Math.Round(yj2, 3)
                                                            || Math.Round(yfinal, 3) >= Math.Round(yj4, 3))
                                                            && (Math.Round(xfinal, 3) <= Math.Round(xj1, 3)
                                                            || Math.Round(xfinal, 3) <= Math.Round(xj3, 3))
                                                            && (Math.Round(yfinal, 3) <= Math.Round(yj2, 3)
                                                            || Math.Round(yfinal, 3) <= Math.Round(yj4, 3))))
                                                    controll1 = 1;

                                                // The same projection and bounding-box test for the
                                                // inner end of ridge k.
                                                AmsDraw.DistanceFromPointToLine2d(X12, Y12, xj1, yj2, xj3, yj4);
                                                double xfinal2 = AmsDraw.Xdouble;
                                                double yfinal2 = AmsDraw.Ydouble;
                                                double distanceforthispoint = AmsDraw.Distance;
                                                if (!((Math.Round(xfinal2, 3) >= Math.Round(xj1, 3)
                                                       || Math.Round(xfinal2, 3) >= Math.Round(xj3, 3))
                                                            && (Math.Round(yfinal2, 3) >= Math.Round(yj2, 3)
                                                            || Math.Round(yfinal2, 3) >= Math.Round(yj4, 3))
                                                            && (Math.Round(xfinal2, 3) <= Math.Round(xj1, 3)
                                                            || Math.Round(xfinal2, 3) <= Math.Round(xj3, 3))
                                                            && (Math.Round(yfinal2, 3) <= Math.Round(yj2, 3)
                                                            || Math.Round(yfinal2, 3) <= Math.Round(yj4, 3))))
                                                    controll2 = 1;

                                                // A perpendicular that crosses another ridge before
                                                // reaching the beam belongs to another edge's area.
                                                // It is rejected. Mode 4 of the trimmed intersection
                                                // is used for this.
                                                if (controll1 == 0)
                                                {
                                                    // Every other ridge is tested against the
                                                    // perpendicular from this ridge end to its foot on
                                                    // the beam. Ridge k itself is skipped, since it
                                                    // always touches its own end.
                                                    for (int p = 1; p <= count; p++)
                                                    {
                                                        if (k == p) continue;
                                                        double xx11 = tempXaPlus[p];
                                                        double yy11 = tempYaPlus[p];
                                                        double xx12 = tempXaMinus[p];
                                                        double yy12 = tempYaMinus[p];

                                                        AmsDraw.TwoLinesIntersection2DTrim(4, X11, Y11, xfinal, yfinal, xx11, yy11, xx12, yy12);
                                                        if (AmsDraw.INTERSECTION == 1)
                                                        {
                                                            controll1 = 1;
                                                            break;
                                                        }
                                                    }
                                                }
                                                ////////
                                                if (controll2 == 0)
                                                {
                                                    for (int p = 1; p <= count; p++)
                                                    {
                                                        if (k == p) continue;
                                                        double xx11 = tempXaPlus[p];
                                                        double yy11 = tempYaPlus[p];
                                                        double xx12 = tempXaMinus[p];
                                                        double yy12 = tempYaMinus[p];

                                                        AmsDraw.TwoLinesIntersection2DTrim(4, X12, Y12, xfinal2, yfinal2, xx11, yy11, xx12, yy12);
                                                        if (AmsDraw.INTERSECTION == 1)
                                                        {
                                                            controll2 = 1;
                                                            break;
                                                        }
                                                    }
                                                }



                                                // Example: a foot 2.5 from the first joint on a 5.0
                                                // beam gives 0.5. Clamping absorbs rounding past
                                                // either end.
                                                double dist1 = AmsDraw.Length2D(xj1, yj2, xfinal, yfinal) / distance;
                                                double dist2 = AmsDraw.Length2D(xj1, yj2, xfinal2, yfinal2) / distance;
                                                // Clamping keeps every position in 0..1, so each
                                                // piece passed on lies within the beam.
                                                if (dist1 > 1) dist1 = 1;
                                                if (dist2 > 1) dist2 = 1;
                                                if (dist1 < 0) dist1 = 0;
                                                if (dist2 < 0) dist2 = 0;
                                                // exist1 and exist2 record whether a foot merged
                                                // into an existing entry instead of adding a new
                                                // one.
                                                int exist1 = 0;
                                                int exist2 = 0;

                                                if (controll1 == 0)
                                                {
                                                    for (int p = 1; p <= IntersectNo; p++)
                                                    {
                                                        // Feet at the same position within tolerance are
                                                        // merged, and the smaller width is kept. The nearest
                                                        // ridge is the one that bounds this beam's area.
                                                        if (Math.Abs(dist1 - dis[p]) <= TcAbsFloorN)
                                                        {
                                                            exist1 = 1;
                                                            // Example: feet at 0.40 from two ridges, with widths
                                                            // 2.1 and 1.8, merge into one entry at 0.40 with
                                                            // width 1.8.
                                                            if (distanc < minimumdis[p])
                                                                minimumdis[p] = distanc;
                                                        }
                                                    }
                                                    // controll1 is already 0 inside this block, so only
                                                    // exist1 decides whether a new entry is added.
                                                    if (exist1 == 0 && controll1 == 0)
                                                    {
                                                        IntersectNo += 1;
                                                        dis[IntersectNo] = dist1;
                                                        minimumdis[IntersectNo] = distanc;
                                                    }

                                                }


                                                // Inner-end feet follow the same merge rule, and can
                                                // merge with an outer-end foot of the same or
                                                // another ridge.
                                                if (controll2 == 0)
                                                {
                                                    for (int p = 1; p <= IntersectNo; p++)
                                                    {
                                                        if (Math.Abs(dist2 - dis[p]) <= TcAbsFloorN)
                                                        {
                                                            exist2 = 1;
                                                            if (distanceforthispoint < minimumdis[p])
                                                                minimumdis[p] = distanceforthispoint;
                                                        }
                                                    }
                                                    if (exist2 == 0 && controll2 == 0)
                                                    {
                                                        IntersectNo += 1;
                                                        dis[IntersectNo] = dist2;
                                                        minimumdis[IntersectNo] = distanceforthispoint;
                                                    }

                                                }

                                            }//for (int k = 1; k <= count; k++)

                                            ////// normal to element direction lines.

                                            double xh1 = 0, yh1 = 0, xh2 = 0, yh2 = 0;
                                            // Adding π/2 turns the beam direction into its normal.
                                            // Each normal is drawn 100 units to either side of the
                                            // end.
                                            double angle = Math.Atan2(yj4 - yj2, xj3 - xj1) + (Math.PI / 2);
                                            // Moving the angle into [0, 2π) leaves the cosine and
                                            // sine used next unchanged.
                                            if (angle < 0) angle = 2 * Math.PI + angle;
                                            double radi = 100; //length of control line
                                            // xh1..yh2 is the normal line through the first joint,
                                            // and xh3..yh4 the normal line through the second
                                            // joint, each 200 units long.
                                            xh1 = xj1 + radi * Math.Cos(angle);
                                            yh1 = yj2 + radi * Math.Sin(angle);
                                            xh2 = xj1 - radi * Math.Cos(angle);
                                            yh2 = yj2 - radi * Math.Sin(angle);

                                            double xh3 = xj3 + radi * Math.Cos(angle);
                                            double yjh3 = yj4 + radi * Math.Sin(angle);
                                            double xh4 = xj3 - radi * Math.Cos(angle);
                                            double yh4 = yj4 - radi * Math.Sin(angle);

                                            // These record whether any ridge crosses the normal at
                                            // the first or the second end of the beam.
                                            int controladded = 0;
                                            int controladded2 = 0;

                                            // With no ridge crossing, the width stays at
                                            // TcProbeRatio, but the entry is added only if some
                                            // crossing was found.
                                            double closestDistance = TcProbeRatio;
                                            double closestDistance2 = TcProbeRatio;
                                            double tempDistance = 0;
                                            // Every ridge is tested against both end normals. The
                                            // nearest crossing from each joint gives the load
                                            // width at that end of the beam.
                                            for (int k = 1; k <= count; k++)
                                            {
                                                double xx11 = tempXaPlus[k];
                                                double yy11 = tempYaPlus[k];
                                                double xx12 = tempXaMinus[k];
                                                double yy12 = tempYaMinus[k];
                                                AmsDraw.TwoLinesIntersection2DTrim(0, xh1, yh1, xh2, yh2, xx11, yy11, xx12, yy12);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    controladded = 1;
                                                    // Example: a normal that crosses ridges 2.0 and 3.0
                                                    // from the first joint keeps 2.0 as the width at
                                                    // position 0.
                                                    tempDistance = AmsDraw.Length2D(xj1, yj2, AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    if (tempDistance < closestDistance) closestDistance = tempDistance;
                                                }
                                                AmsDraw.TwoLinesIntersection2DTrim(0, xh3, yjh3, xh4, yh4, xx11, yy11, xx12, yy12);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    controladded2 = 1;
                                                    tempDistance = AmsDraw.Length2D(xj3, yj4, AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    if (tempDistance < closestDistance2) closestDistance2 = tempDistance;
                                                }
                                            }
                                            // End entries are appended without the tolerance merge
                                            // used for ridge feet.
                                            if (controladded == 1)
                                            {
                                                IntersectNo++;
                                                dis[IntersectNo] = 0;
                                                minimumdis[IntersectNo] = closestDistance;
                                            }
                                            if (controladded2 == 1)
                                            {
                                                IntersectNo++;
                                                dis[IntersectNo] = 1;
                                                minimumdis[IntersectNo] = closestDistance2;
                                            }
                                            ////// Define the new joints and shorten the new shell

                                            int[] sort = new int[IntersectNo + 1];
                                            for (int k = 1; k <= IntersectNo; k++)
                                                sort[k] = k;
                                            List<int> sortedIndices = sort.OrderBy(x => dis[x]).ToList();
                                            // Positions taken in sorted order form consecutive
                                            // trapezoid pieces along the beam. Each piece runs
                                            // from one position to the next, with its own start
                                            // and end widths.
                                            for (int k = 1; k < IntersectNo; k++)
                                            {
                                                int kk = sortedIndices[k];
                                                int jj = sortedIndices[k + 1];
                                                // The call gets shell i, frame j, the start and end
                                                // positions as fractions of the beam, and the widths
                                                // at those two positions, in sorted order.
                                                InsertLoadsFromSlabs(i, j, dis[kk], dis[jj], minimumdis[kk], minimumdis[jj]);
                                            }

                                        }
                                    }
                                    //// Normal to joins.
                                    for (int j = 1; j <= temppointnum; j++)
                                    {
                                        // controlNumbers2[j] flags the edge from corner j to
                                        // corner j + 1 once a beam has matched it, so that edge
                                        // gets no second load from this pass.
                                        if (controlNumbers2[j] != 0) continue;
                                        double x11 = tempXarry[j];
                                        double y11 = tempYarry[j];
                                        double x12 = tempXarry[j + 1];
                                        double y12 = tempYarry[j + 1];
                                        // The edge length is the divisor for the position
                                        // fractions below. It must be non-zero, which requires
                                        // distinct adjacent corners.
                                        double distance = AmsDraw.Length2D(x11, y11, x12, y12);
                                        // Each ridge is projected onto this edge's line. Unlike
                                        // the beam pass, no end normals are added, so only ridge
                                        // feet give widths.
                                        for (int k = 1; k <= count; k++)
                                        {
                                            int controll1 = 0;
                                            int controll2 = 0;
                                            double X11 = tempXaPlus[k];
                                            double Y11 = tempYaPlus[k];
                                            double X12 = tempXaMinus[k];
                                            double Y12 = tempYaMinus[k];
                                            AmsDraw.DistanceFromPointToLine2d(X11, Y11, x11, y11, x12, y12);
                                            double xfinal = AmsDraw.Xdouble;
                                            double yfinal = AmsDraw.Ydouble;
                                            // This is the width at the foot of the outer end. The
                                            // inner end's width is read after the second
                                            // projection.
                                            double distanc = AmsDraw.Distance;
                                            if (!((Math.Round(xfinal, 3) >= Math.Round(x11, 3)
                                                   || Math.Round(xfinal, 3) >= Math.Round(x12, 3))
                                                        && (Math.Round(yfinal, 3) >= Math.Round(y11, 3)
                                                        || Math.Round(yfinal, 3) >= Math.Round(y12, 3))
                                                        && (Math.Round(xfinal, 3) <= Math.Round(x11, 3)
                                                        || Math.Round(xfinal, 3) <= Math.Round(x12, 3))
                                                        && (Math.Round(yfinal, 3) <= Math.Round(y11, 3)
                                                        || Math.Round(yfinal, 3) <= Math.Round(y12, 3))))
                                                controll1 = 1;

                                            AmsDraw.DistanceFromPointToLine2d(X12, Y12, x11, y11, x12, y12);
                                            double xfinal2 = AmsDraw.Xdouble;
                                            double yfinal2 = AmsDraw.Ydouble;

                                            double distanceforthispoint = AmsDraw.Distance;
                                            if (!((Math.Round(xfinal2, 3) >= Math.Round(x11, 3)
                                                   || Math.Round(xfinal2, 3) >= Math.Round(x12, 3))
                                                        && (Math.Round(yfinal2, 3) >= Math.Round(y11, 3)
                                                        || Math.Round(yfinal2, 3) >= Math.Round(y12, 3))
                                                        && (Math.Round(xfinal2, 3) <= Math.Round(x11, 3)
                                                        || Math.Round(xfinal2, 3) <= Math.Round(x12, 3))
                                                        && (Math.Round(yfinal2, 3) <= Math.Round(y11, 3)
                                                        || Math.Round(yfinal2, 3) <= Math.Round(y12, 3))))
                                                controll2 = 1;

                                            // A ridge is used only when both of its ends project
                                            // within the edge. The ridge's midpoint is also
                                            // dropped onto the edge, and the ridge is rejected if
                                            // that perpendicular crosses another ridge.
                                            if (controll1 == 0 && controll2 == 0)
                                            {
                                                // check if norm line from xfinal , yfinal intersect with other norms
                                                double xstar = (X11 + X12) / 2, ystar = (Y11 + Y12) / 2;
                                                // The midpoint's foot is used only for this crossing
                                                // test. It gives no position or width.
                                                AmsDraw.DistanceFromPointToLine2d(xstar, ystar, x11, y11, x12, y12);
                                                double xssss = AmsDraw.Xdouble;
                                                double yssss = AmsDraw.Ydouble;
                                                for (int p = 1; p <= count; p++)
                                                {
                                                    if (k == p) continue;
                                                    double xx11 = tempXaPlus[p];
                                                    double yy11 = tempYaPlus[p];
                                                    double xx12 = tempXaMinus[p];
                                                    double yy12 = tempYaMinus[p];
                                                    AmsDraw.TwoLinesIntersection2DTrim(4, xstar, ystar, xssss, yssss, xx11, yy11, xx12, yy12);
                                                    // Any crossing sets controll1, and the test that
                                                    // follows turns it into an early exit from the loop.
                                                    if (AmsDraw.INTERSECTION == 1) controll1 = 1;

                                                    // controll2 cannot change inside this loop, so only
                                                    // a midpoint crossing ends it early.
                                                    if (controll1 == 1 || controll2 == 1) break;
                                                }
                                                // A rejected ridge gives no piece on this edge, and
                                                // the loop moves to the next ridge.
                                                if (controll1 == 1 || controll2 == 1) continue;

                                                // Example: on an edge of length 5.0, feet 1.0 and
                                                // 4.0 from corner j give fractions 0.2 and 0.8.
                                                double firPolulti = AmsDraw.Length2D(x11, y11, xfinal, yfinal) / distance;
                                                double secPolulti = AmsDraw.Length2D(x11, y11, xfinal2, yfinal2) / distance;
                                                if (firPolulti > 1) firPolulti = 1;
                                                if (secPolulti > 1) secPolulti = 1;
                                                if (firPolulti < 0) firPolulti = 0;
                                                if (secPolulti < 0) secPolulti = 0;
                                                // Unlike the beam pass, each qualifying ridge gives
                                                // its own piece directly, from its two feet with its
                                                // two widths. There is no merge or sort.
                                                InsertLoadsFromSlabsJoints(i, jointsAll[j], jointsAll[j + 1], distance, firPolulti, secPolulti, distanc, distanceforthispoint);
                                            }
                                        }
                                    }
                                }

                                // One-way slab: load spans along direction theta, the shell
                                // rotation in degrees. Each support takes half the clear span
                                // measured along theta, scaled by the sine of its angle to that
                                // direction.
                                if (Section.OneWay == 1)
                                {
                                    /// For 1-way slabs
                                    int temppointnum = ShellPointNumbers[i];
                                    // theta is the span direction in radians. Example: a rotation
                                    // of 90 gives π/2, so the load spans along Y.
                                    double theta = ShellRotateAngel[i] * Math.PI / 180;
                                    int ShellFirstjointnumber = ShellJointNo[i, 1];
                                    double z = JointZReal[ShellFirstjointnumber];
                                    double temp2X = ShellCenterX[i];
                                    double temp2Y = ShellCenterY[i];
                                    // These probe-line end points around the centroid are not used
                                    // later in this branch.
                                    double temp2X1 = temp2X + TcProbeRatio * Math.Cos(theta);
                                    double temp2Y1 = temp2Y + TcProbeRatio * Math.Sin(theta);
                                    double temp2X2 = temp2X - TcProbeRatio * Math.Cos(theta);
                                    double temp2Y2 = temp2Y - TcProbeRatio * Math.Sin(theta);

                                    List<double> tempXarry = new List<double>();
                                    List<double> tempYarry = new List<double>();
                                    // Here controlNumbers is the per-edge flag set by beam
                                    // matches, the role controlNumbers2 plays in the two-way
                                    // branch.
                                    List<int> controlNumbers = new List<int>();
                                    List<int> jointsAll = new List<int>();

                                    tempXarry.Add(0);
                                    tempYarry.Add(0);
                                    controlNumbers.Add(0);
                                    jointsAll.Add(0);

                                    for (int j = 1; j <= temppointnum; j++)
                                    {
                                        int ShellNextJointnumber = ShellJointNo[i, j];
                                        double xj = JointXReal[ShellNextJointnumber];
                                        double yj = JointYReal[ShellNextJointnumber];
                                        tempXarry.Add(xj);
                                        tempYarry.Add(yj);
                                        controlNumbers.Add(0);
                                        jointsAll.Add(ShellNextJointnumber);
                                    }
                                    // Closing the outline and the joint ring makes index j + 1
                                    // valid for the last edge.
                                    tempXarry.Add(tempXarry[1]);
                                    tempYarry.Add(tempYarry[1]);
                                    jointsAll.Add(jointsAll[1]);

                                    // Every beam on the slab level is matched against the outline,
                                    // exactly as in the two-way branch.
                                    for (int j = 1; j <= FrameNumber; j++)
                                    {
                                        int ShellFirstjointnumberF = FrameElement[j].FirstJoint;
                                        // This level test uses the same tolerance as the two-way
                                        // branch, because NumericalCoordinateTolerance equals
                                        // TcAbsFloorN.
                                        if (FrameElement[j].LegacyType == 1 && Math.Abs(JointZReal[ShellFirstjointnumberF] - z) <= NumericalCoordinateTolerance)
                                        {
                                            int ShellSecondjointnumberF = FrameElement[j].SecondJoint;
                                            double xj1 = JointXReal[ShellFirstjointnumberF];
                                            double yj2 = JointYReal[ShellFirstjointnumberF];
                                            double xj3 = JointXReal[ShellSecondjointnumberF];
                                            double yj4 = JointYReal[ShellSecondjointnumberF];

                                            int checkpolygon = 0;
                                            // Track support-aligned claim.
                                            double polyTolClaim1Way = SlabLoadTransferEngine.ResolveFrameLateralTol(j);
                                            // The matched edge is marked so the plain-edge pass
                                            // skips it, exactly as in the two-way branch.
                                            if (SlabLoadTransferEngine.TryMatchBeamToClosedPolygon(xj1, yj2, xj3, yj4,
                                                    tempXarry, tempYarry, temppointnum, polyTolClaim1Way,
                                                    out int claimLaneClaim, out double claimTClaim))
                                            {
                                                checkpolygon = 1;
                                                if (claimLaneClaim >= 1 && claimLaneClaim <= temppointnum)
                                                    controlNumbers[claimLaneClaim] = 1;
                                                SlabLoadTransferEngine.RegisterBeamClaim(j, i, claimLaneClaim, claimTClaim);
                                            }
                                            if (checkpolygon == 0) continue;
                                            // angle2 is the beam direction from its first joint to
                                            // its second, in (−π, π].
                                            double angle2 = Math.Atan2(yj4 - yj2, xj3 - xj1);
                                            double angle = angle2;
                                            if (angle < 0) angle = 2 * Math.PI + angle;
                                            // angle is the beam direction measured from the span
                                            // direction, in [0, 2π). Only its sine is used below.
                                            angle = angle - theta;
                                            // Example: a beam along X with theta = π/2 gives 0 −
                                            // π/2 + 2π = 3π/2, whose sine has magnitude 1, so the
                                            // beam takes the full half-span width.
                                            if (angle < 0) angle = 2 * Math.PI + angle;
                                            // Capacity 20 with index 0 unused. The two beam ends
                                            // plus at most 17 corner-line crossings fit.
                                            double[] xArry = new double[20];
                                            double[] yArry = new double[20];
                                            double[] dis = new double[20];
                                            // xyN counts the filled points, and point 1 is the
                                            // beam's first joint.
                                            int xyN = 1;
                                            xArry[1] = xj1; yArry[1] = yj2;
                                            // A line along theta through each slab corner that
                                            // crosses the beam splits the beam at that point,
                                            // because the span length can change there.
                                            for (int k = 1; k <= temppointnum; k++)
                                            {
                                                int ShellNextJointnumber = ShellJointNo[i, k];
                                                double xr = JointXReal[ShellNextJointnumber];
                                                double yr = JointYReal[ShellNextJointnumber];
                                                // The corner's span line runs TcProbeRatio to each
                                                // side of the corner along theta.
                                                double xr1 = xr + TcProbeRatio * Math.Cos(theta);
                                                double yr1 = yr + TcProbeRatio * Math.Sin(theta);
                                                double xr2 = xr - TcProbeRatio * Math.Cos(theta);
                                                double yr2 = yr - TcProbeRatio * Math.Sin(theta);
                                                // Mode 4 keeps only crossings within the beam's
                                                // extent.
                                                AmsDraw.TwoLinesIntersection2DTrim(4, xj1, yj2, xj3, yj4, xr1, yr1, xr2, yr2);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    xyN += 1;
                                                    xArry[xyN] = AmsDraw.Xdouble;
                                                    yArry[xyN] = AmsDraw.Ydouble;
                                                }
                                            }
                                            // The second joint is always the last point added.
                                            // With no corner crossings, xyN is 2.
                                            xyN += 1;
                                            xArry[xyN] = xj3; yArry[xyN] = yj4;

                                            // At each split point, the span is the longest
                                            // distance along theta from the point to any slab
                                            // edge, ignoring the point itself. dis[k] starts at 0
                                            // from array allocation.
                                            for (int k = 1; k <= xyN; k++)
                                            {
                                                double x11 = xArry[k] + TcProbeRatio * Math.Cos(theta);
                                                double y11 = yArry[k] + TcProbeRatio * Math.Sin(theta);
                                                double x12 = xArry[k] - TcProbeRatio * Math.Cos(theta);
                                                double y12 = yArry[k] - TcProbeRatio * Math.Sin(theta);

                                                for (int l = 1; l <= temppointnum; l++)
                                                {
                                                    int ShellNextJointnumber1 = ShellJointNo[i, l];
                                                    // As in the two-way branch, column temppointnum + 1
                                                    // is read at the last edge before the value is
                                                    // replaced.
                                                    int ShellNextJointnumber2 = ShellJointNo[i, l + 1];
                                                    if (l == temppointnum) ShellNextJointnumber2 = ShellJointNo[i, 1];

                                                    double xr1 = JointXReal[ShellNextJointnumber1];
                                                    double yr1 = JointYReal[ShellNextJointnumber1];
                                                    double xr2 = JointXReal[ShellNextJointnumber2];
                                                    double yr2 = JointYReal[ShellNextJointnumber2];

                                                    // Mode 0 is used here. Every crossing of the span
                                                    // line with a slab edge is a candidate end of the
                                                    // span.
                                                    AmsDraw.TwoLinesIntersection2DTrim(0, x11, y11, x12, y12, xr1, yr1, xr2, yr2);
                                                    if (AmsDraw.INTERSECTION == 1)
                                                    {
                                                        // A crossing at the point itself, within tolerance,
                                                        // would give a span of 0, so it is ignored.
                                                        if (Math.Abs(AmsDraw.Xdouble - xArry[k]) > NumericalCoordinateTolerance || Math.Abs(AmsDraw.Ydouble - yArry[k]) > NumericalCoordinateTolerance)
                                                        {
                                                            // Example: for a point on one edge, crossings 0 and
                                                            // 6.0 away give dis = 6.0, since the crossing at the
                                                            // point is skipped.
                                                            double d1 = AmsDraw.Length2D(xArry[k], yArry[k], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                            if (d1 > dis[k]) dis[k] = d1;
                                                        }
                                                    }
                                                }
                                            }

                                            // With no corner crossings, the beam is a single piece
                                            // from 0 to 1, with its widths taken at its two ends.
                                            if (xyN == 2)
                                            {
                                                // Example: span 6.0 and a beam square to the span,
                                                // with sin = 1, give a width of 3.0. A beam parallel
                                                // to the span gets 0. Widths are rounded to 3
                                                // decimals, and a piece with both widths 0 is not
                                                // inserted.
                                                double finalTemp = Math.Round(Math.Abs(dis[1] * Math.Sin(angle) / 2), 3);
                                                double finalTemp2 = Math.Round(Math.Abs(dis[2] * Math.Sin(angle) / 2), 3);
                                                if (finalTemp != 0 || finalTemp2 != 0)
                                                    InsertLoadsFromSlabs(i, j, 0, 1, finalTemp, finalTemp2);
                                            }
                                            // With corner crossings, points are ordered by
                                            // position along the beam, and each neighbouring pair
                                            // becomes one trapezoid piece. Nothing is inserted
                                            // when every width rounds to 0.
                                            if (xyN > 2)
                                            {
                                                // dis_load holds the rounded width at each point,
                                                // and final_dist the point's position as a fraction
                                                // of the beam length.
                                                double[] dis_load = new double[xyN + 1];
                                                double[] final_dist = new double[xyN + 1];
                                                int lodfound = 0;
                                                for (int k = 1; k <= xyN; k++)
                                                {
                                                    dis_load[k] = Math.Round(Math.Abs(dis[k] * Math.Sin(angle) / 2), 3);
                                                    // Positions are measured from the first joint,
                                                    // divided by the frame's stored Length, then clamped
                                                    // into 0..1.
                                                    final_dist[k] = AmsDraw.Length2D(xj1, yj2, xArry[k], yArry[k]) / FrameElement[j].Length;
                                                    if (final_dist[k] < 0) final_dist[k] = 0;
                                                    if (final_dist[k] > 1) final_dist[k] = 1;
                                                    // lodfound records whether any width is still
                                                    // non-zero after rounding.
                                                    if (dis_load[k] != 0) lodfound = 1;
                                                }
                                                if (lodfound == 1)
                                                {
                                                    int[] xn = new int[xyN + 1];
                                                    for (int k = 1; k <= xyN; k++)
                                                        xn[k] = k;
                                                    // Slot 0 has final_dist 0 and sorts first, so it is
                                                    // skipped by starting at 1. The same holds for the
                                                    // edge pass below.
                                                    List<int> sortedIndices = xn.OrderBy(x => final_dist[x]).ToList();
                                                    // Example: points at 0, 0.3 and 1 give pieces 0–0.3
                                                    // and 0.3–1, each with the widths at its own ends.
                                                    for (int k = 1; k < xyN; k++)
                                                    {
                                                        int kk = sortedIndices[k];
                                                        int jj = sortedIndices[k + 1];
                                                        InsertLoadsFromSlabs(i, j, final_dist[kk], final_dist[jj], dis_load[kk], dis_load[jj]);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    //// normal to joints
                                    for (int j = 1; j <= temppointnum; j++)
                                    {
                                        // A non-zero flag means a beam matched this edge and has
                                        // already taken its load.
                                        if (controlNumbers[j] != 0) continue;
                                        double X11 = tempXarry[j];
                                        double Y11 = tempYarry[j];
                                        double X12 = tempXarry[j + 1];
                                        double Y12 = tempYarry[j + 1];
                                        // The edge length is used to turn positions into fractions
                                        // and is also passed on with each load.
                                        double distance = AmsDraw.Length2D(X11, Y11, X12, Y12);
                                        double angle2 = Math.Atan2(Y12 - Y11, X12 - X11);

                                        double angle = angle2;
                                        if (angle < 0) angle = 2 * Math.PI + angle;
                                        angle = angle - theta;
                                        // Only the sine of this angle is used, so its quadrant
                                        // does not change the size of the width.
                                        if (angle < 0) angle = 2 * Math.PI + angle;

                                        // The arrays are new for each edge, so dis starts at 0 for
                                        // every point.
                                        double[] xArry = new double[20];
                                        double[] yArry = new double[20];
                                        double[] dis = new double[20];
                                        int xyN = 1;

                                        xArry[1] = X11; yArry[1] = Y11;

                                        // Corner span lines that cross this edge split it, as they
                                        // do for beams.
                                        for (int k = 1; k <= temppointnum; k++)
                                        {
                                            int ShellNextJointnumber = ShellJointNo[i, k];
                                            double xr = JointXReal[ShellNextJointnumber];
                                            double yr = JointYReal[ShellNextJointnumber];
                                            double xr1 = xr + TcProbeRatio * Math.Cos(theta);
                                            double yr1 = yr + TcProbeRatio * Math.Sin(theta);
                                            double xr2 = xr - TcProbeRatio * Math.Cos(theta);
                                            double yr2 = yr - TcProbeRatio * Math.Sin(theta);

                                            AmsDraw.TwoLinesIntersection2DTrim(4, X11, Y11, X12, Y12, xr1, yr1, xr2, yr2);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                xyN += 1;
                                                xArry[xyN] = AmsDraw.Xdouble;
                                                yArry[xyN] = AmsDraw.Ydouble;
                                            }
                                        }
                                        // The edge's end corner closes the point list, so xyN is 2
                                        // when nothing splits the edge.
                                        xyN += 1;
                                        xArry[xyN] = X12; yArry[xyN] = Y12;

                                        for (int k = 1; k <= xyN; k++)
                                        {
                                            double x11 = xArry[k] + TcProbeRatio * Math.Cos(theta);
                                            double y11 = yArry[k] + TcProbeRatio * Math.Sin(theta);
                                            double x12 = xArry[k] - TcProbeRatio * Math.Cos(theta);
                                            double y12 = yArry[k] - TcProbeRatio * Math.Sin(theta);

                                            for (int l = 1; l <= temppointnum; l++)
                                            {
                                                int ShellNextJointnumber1 = ShellJointNo[i, l];
                                                int ShellNextJointnumber2 = ShellJointNo[i, l + 1];
                                                if (l == temppointnum) ShellNextJointnumber2 = ShellJointNo[i, 1];

                                                double xr1 = JointXReal[ShellNextJointnumber1];
                                                double yr1 = JointYReal[ShellNextJointnumber1];
                                                double xr2 = JointXReal[ShellNextJointnumber2];
                                                double yr2 = JointYReal[ShellNextJointnumber2];

                                                // Span ends are searched on every slab edge, the
                                                // loaded edge included. Only crossings at the point
                                                // itself are skipped.
                                                AmsDraw.TwoLinesIntersection2DTrim(0, x11, y11, x12, y12, xr1, yr1, xr2, yr2);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (Math.Abs(AmsDraw.Xdouble - xArry[k]) > NumericalCoordinateTolerance || Math.Abs(AmsDraw.Ydouble - yArry[k]) > NumericalCoordinateTolerance)
                                                    {
                                                        double d1 = AmsDraw.Length2D(xArry[k], yArry[k], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                        if (d1 > dis[k]) dis[k] = d1;
                                                    }
                                                }
                                            }
                                        }

                                        // With no split, one piece runs from corner j to corner j
                                        // + 1, using the widths at the two corners.
                                        if (xyN == 2)
                                        {
                                            double finalTemp = Math.Round(Math.Abs(dis[1] * Math.Sin(angle) / 2), 3);
                                            double finalTemp2 = Math.Round(Math.Abs(dis[2] * Math.Sin(angle) / 2), 3);
                                            if (finalTemp != 0 || finalTemp2 != 0)
                                                InsertLoadsFromSlabsJoints(i, jointsAll[j], jointsAll[j + 1], distance, 0, 1, finalTemp, finalTemp2);
                                        }
                                        if (xyN > 2)
                                        {
                                            double[] dis_load = new double[xyN + 1];
                                            double[] final_dist = new double[xyN + 1];
                                            int radifound = 0;
                                            for (int k = 1; k <= xyN; k++)
                                            {
                                                dis_load[k] = Math.Round(Math.Abs(dis[k] * Math.Sin(angle) / 2), 3);
                                                // Position is the distance from corner j divided by
                                                // the edge length, then clamped into 0..1.
                                                final_dist[k] = AmsDraw.Length2D(X11, Y11, xArry[k], yArry[k]) / distance;
                                                if (final_dist[k] < 0) final_dist[k] = 0;
                                                if (final_dist[k] > 1) final_dist[k] = 1;
                                                if (dis_load[k] != 0) radifound = 1;
                                            }
                                            if (radifound == 1)
                                            {
                                                int[] xn = new int[xyN + 1];
                                                for (int k = 1; k <= xyN; k++)
                                                    xn[k] = k;
                                                List<int> sortedIndices = xn.OrderBy(x => final_dist[x]).ToList();
                                                for (int k = 1; k < xyN; k++)
                                                {
                                                    int kk = sortedIndices[k];
                                                    int jj = sortedIndices[k + 1];
                                                    // Each pair of neighbouring sorted points gives one
                                                    // piece along the edge, with the width at each of
                                                    // its ends.
                                                    InsertLoadsFromSlabsJoints(i, jointsAll[j], jointsAll[j + 1], distance, final_dist[kk], final_dist[jj], dis_load[kk], dis_load[jj]);
                                                }
                                            }
                                        }
                                    }
                                }
                            // Every shell that passed BeginShell reaches EndShell here. This
                            // includes slabs with OneWay values other than 0 or 1, which get no
                            // load.
                            NextEtabsShell:
                                SlabLoadTransferEngine.EndShell();
                            }
                        }
                    }
                }
                // The report is finalized only when a transfer ran. If no shell carried load, it
                // stays just as it was after ResetReport.
                SlabLoadTransferEngine.FinalizeReport();
            }
        }
    }
}
