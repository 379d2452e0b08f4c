/*
 * Turns slab surface loads into line loads on the frames and edges that carry each slab, for
 * shells whose section resolves to an MType 3 slab. The method first decides whether any
 * distribution is needed. It then works in plan coordinates. A two-way slab is split by corner
 * bisectors and joining ridges into regions, and their perpendicular depths become trapezoid
 * widths. A one-way slab is cut by lines along its span direction, whose half-lengths become
 * ordinates. AmsDraw helpers report results through fields such as INTERSECTION, Xdouble, Ydouble
 * and Distance, so each result must be read before the next AmsDraw call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        /// <summary>
        /// Takes no arguments and returns nothing. Input comes from model arrays such as
        /// ShellJointNo, JointXReal, JointYReal, JointZReal and FrameElement, and results leave
        /// only through InsertLoadsFromSlabs (frame pieces) and InsertLoadsFromSlabsJoints (edge
        /// pieces between two joints). Every list and array built here is 1-based: slot 0 holds a
        /// zero entry so that corner, edge, line and node numbers index directly, and loops either
        /// start at 1 or skip index 0 explicitly.
        /// </summary>
        private void DivideSlabsForLoads000()
        {
            // distribute ends as 1 in two cases. One is a load pattern with nonzero self-weight
            // together with a membrane shell reported by the engine. The other is a shell that
            // carries its own non-empty Loads list. Otherwise the whole slab loop below is skipped
            // and nothing is inserted.
            int distribute = 0;
            int hasSelfWeight = 0;
            // Load patterns are numbered 1..Loads.Number. The scan stops at the first pattern with
            // nonzero self-weight, because one such pattern is enough to set the flag.
            for (int i = 1; i <= Loads.Number; ++i)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).SelfWeight != 0.0)
                {
                    hasSelfWeight = 1;
                    break;
                }
            }
            // Self-weight on its own only triggers distribution when the engine reports at least
            // one membrane shell to take it.
            if (hasSelfWeight == 1 && SlabLoadTransferEngine.AnyMembraneShellForSelfWeight())
            {
                distribute = 1;
            }
            // When self-weight cannot be distributed, hasSelfWeight is cleared so that the
            // shell-load scan below still runs. When distribution is already on, that scan is
            // skipped because its result could not change anything.
            if (distribute == 0)
            {
                hasSelfWeight = 0;
            }
            if (hasSelfWeight == 0)
            {
                // Shell numbers run 1..GetShellCount. Shells that fail the lookup, are null or
                // have a null or empty Loads list count as unloaded. The first loaded shell ends
                // the scan.
                for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); j++)
                {
                    MIBEZO.Classes.StructuralShellElement shellElement;
                    if (MIBEZO.Core.Model.ShellStoreAccess.TryGetShell(j, out shellElement) && shellElement != null && (shellElement.Loads?.Count ?? 0) != 0)
                    {
                        distribute = 1;
                        break;
                    }
                }
            }
            // The one absolute tolerance used for coordinate equality, node de-duplication,
            // slab-level matching and position merging. The inner-point merge further down uses a
            // fixed 0.0001 instead.
            double tolerance = TcAbsFloorN;
            if (distribute == 1)
            {
                // Shells are walked here by ShellNumber, which is a different count from the
                // GetShellCount used in the scan above. Only shells with ShellType 1 whose
                // ShellSection index resolves to a slab with MType 3 are processed. Any other
                // shell is passed over without notice.
                for (int shell = 1; shell <= ShellNumber; shell++)
                {
                    if (ShellType[shell] == 1)
                    {
                        int sectionIndex = ShellSection[shell];
                        MIBEZO.Classes.StructuralSlab slab;
                        if (MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(sectionIndex, out slab) && slab != null && slab.MType == 3)
                        {
                            // Two-way branch, in three stages. First, each corner's bisector is
                            // cut at the nearest neighbouring bisector inside the slab. Second,
                            // the cut points are joined into ridges, and corners whose bisector
                            // met nothing are tied to the nearest ridge. Third, each frame lying
                            // on an edge, and then each edge left without a frame, receives a
                            // piecewise-linear load. Its ordinate at a point is the perpendicular
                            // depth from that edge to the ridge network.
                            if (slab.OneWay == 0)
                            {
                                // pointCount is the number of outline corners; corners are read
                                // from ShellJointNo[shell, 1..pointCount] in outline order.
                                int pointCount = ShellPointNumbers[shell];
                                int firstJoint = ShellJointNo[shell, 1];
                                // Slab level is taken from the first corner joint only. Frames are
                                // matched against this Z further down.
                                double slabZ = JointZReal[firstJoint];
                                // Numbers of corners whose bisector met no neighbouring bisector
                                // inside the slab. The open-corner pass ties them into the ridge
                                // network once all other segments exist.
                                List<int> openCorners = new List<int>();
                                openCorners.Add(0);
                                // Slab outline, 1-based. The closing copy of corner 1 is only
                                // appended after the ridge network is built, so until then
                                // pointCount is passed to the in-polygon test and the last edge
                                // wraps to index 1 by hand.
                                List<double> polyX = new List<double>();
                                List<double> polyY = new List<double>();
                                polyX.Add(0.0);
                                polyY.Add(0.0);
                                // These four lists together hold the ridge and valley segments:
                                // index i across all four is one segment, from (lineStartX[i],
                                // lineStartY[i]) to (lineEndX[i], lineEndY[i]). Segments are
                                // appended by the bisector pass, both node-joining passes and the
                                // open-corner pass. The crossing pass and the open-corner split
                                // may move their ends.
                                List<double> lineStartX = new List<double>();
                                List<double> lineStartY = new List<double>();
                                lineStartX.Add(0.0);
                                lineStartY.Add(0.0);
                                List<double> lineEndX = new List<double>();
                                List<double> lineEndY = new List<double>();
                                lineEndX.Add(0.0);
                                lineEndY.Add(0.0);
                                // Distinct end points of the bisector segments after the crossing
                                // pass. These are the nodes that the two joining passes link into
                                // ridges.
                                List<double> lastX = new List<double>();
                                List<double> lastY = new List<double>();
                                lastX.Add(0.0);
                                lastY.Add(0.0);
                                // edgeDone[edge] becomes 1 once a frame on that edge has been
                                // loaded, or once the fallback loop loads the edge itself, so no
                                // edge is loaded twice. edgeJoints[c] is the joint at corner c, so
                                // edge side runs from edgeJoints[side] to edgeJoints[side + 1].
                                List<int> edgeDone = new List<int>();
                                List<int> edgeJoints = new List<int>();
                                edgeDone.Add(0);
                                edgeJoints.Add(0);
                                // Sized pointCount + 1 so that corner numbers index directly; slot
                                // 0 is never written or read.
                                double[] bisectorStartX = new double[pointCount + 1];
                                double[] bisectorStartY = new double[pointCount + 1];
                                double[] bisectorEndX = new double[pointCount + 1];
                                double[] bisectorEndY = new double[pointCount + 1];
                                for (int corner = 1; corner <= pointCount; corner++)
                                {
                                    int joint = ShellJointNo[shell, corner];
                                    // Neighbour lookups wrap around the outline. Corner 1 takes
                                    // the last corner as its previous one, and the last corner
                                    // takes corner 1 as its next one. These replace the unwrapped
                                    // reads of columns 0 and pointCount + 1 made just above.
                                    int nextJoint = ShellJointNo[shell, corner + 1];
                                    int prevJoint = ShellJointNo[shell, corner - 1];
                                    if (corner == 1)
                                    {
                                        prevJoint = ShellJointNo[shell, pointCount];
                                    }
                                    if (corner == pointCount)
                                    {
                                        nextJoint = ShellJointNo[shell, 1];
                                    }
                                    double cornerX = JointXReal[joint];
                                    double cornerY = JointYReal[joint];
                                    double nextX = JointXReal[nextJoint];
                                    double nextY = JointYReal[nextJoint];
                                    double prevX = JointXReal[prevJoint];
                                    double prevY = JointYReal[prevJoint];
                                    // The outline is filled in the same loop, so polyX[corner]
                                    // matches the corner number used for the bisector arrays.
                                    polyX.Add(cornerX);
                                    polyY.Add(cornerY);
                                    // Both edge directions are brought into the range 0..2π before
                                    // they are averaged, so the average does not depend on where
                                    // Atan2 places its branch cut.
                                    double angleNext = Math.Atan2(nextY - cornerY, nextX - cornerX);
                                    if (angleNext < 0.0)
                                    {
                                        angleNext = 6.283185307179586 + angleNext;
                                    }
                                    double anglePrev = Math.Atan2(prevY - cornerY, prevX - cornerX);
                                    if (anglePrev < 0.0)
                                    {
                                        anglePrev = 6.283185307179586 + anglePrev;
                                    }
                                    // Average of the two edge directions. The segment is extended
                                    // both ways from the corner, so it lies on the corner's angle
                                    // bisector whichever of the two angular sides the average
                                    // falls on, because the other bisector direction differs by π.
                                    // For a corner at (0,0) with next (4,0) and previous (0,3):
                                    // angleNext is 0, anglePrev is π/2 and bisectorAngle is π/4.
                                    // The segment then runs from (70.71,70.71) to (−70.71,−70.71).
                                    double bisectorAngle = (anglePrev - angleNext) / 2.0 + angleNext;
                                    // Bisectors reach 100 units each way from the corner. A
                                    // meeting point farther away than that is not found, and the
                                    // corner then ends up in openCorners.
                                    double probeLength = 100.0;
                                    bisectorStartX[corner] = cornerX + probeLength * Math.Cos(bisectorAngle);
                                    bisectorStartY[corner] = cornerY + probeLength * Math.Sin(bisectorAngle);
                                    bisectorEndX[corner] = cornerX - probeLength * Math.Cos(bisectorAngle);
                                    bisectorEndY[corner] = cornerY - probeLength * Math.Sin(bisectorAngle);
                                    // One edgeDone slot is added per corner, so edgeDone has
                                    // indexes 1..pointCount, one per edge starting at that corner.
                                    edgeDone.Add(0);
                                    edgeJoints.Add(joint);
                                }
                                // Repeats corner 1's joint as edgeJoints[pointCount + 1], so the
                                // last edge's end joint is read as edgeJoints[side + 1] like every
                                // other edge.
                                edgeJoints.Add(edgeJoints[1]);
                                // Bisector pass. Each corner's bisector is intersected with the
                                // bisectors of its two neighbours, and a hit counts only when the
                                // in-polygon check accepts it. The nearer accepted hit becomes the
                                // far end of a new segment starting at the corner. Three branches
                                // handle middle corners, the last corner and the first corner, so
                                // that neighbour indexes wrap around the outline.
                                for (int corner = 1; corner <= pointCount; corner++)
                                {
                                    // Both distances start at TcProbeRatio, so a side that finds
                                    // no accepted hit loses to a side that does, as long as the
                                    // real distance is below that value. hitNext and hitPrev stay
                                    // at (0,0) unless a hit is accepted.
                                    double distNext = TcProbeRatio;
                                    double distPrev = TcProbeRatio;
                                    double hitNextX = 0.0;
                                    double hitNextY = 0.0;
                                    double hitPrevX = 0.0;
                                    double hitPrevY = 0.0;
                                    int found = 0;
                                    if (corner != pointCount && corner != 1)
                                    {
                                        // The intersection result is read from
                                        // AmsDraw.INTERSECTION and the point from Xdouble and
                                        // Ydouble. The in-polygon check then writes its verdict to
                                        // INTERSECTION too, and the hit point is read from Xdouble
                                        // and Ydouble after that check.
                                        AmsDraw.TwoLinesIntersection2DTrim(0, bisectorStartX[corner], bisectorStartY[corner], bisectorEndX[corner], bisectorEndY[corner], bisectorStartX[corner + 1], bisectorStartY[corner + 1], bisectorEndX[corner + 1], bisectorEndY[corner + 1]);
                                        if (AmsDraw.INTERSECTION == 1)
                                        {
                                            AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, pointCount, polyX, polyY, 1);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                // The distance is measured from the corner itself
                                                // (polyX[corner]), not from either end of the
                                                // 200-unit bisector segment.
                                                distNext = AmsDraw.Length2D(polyX[corner], polyY[corner], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                hitNextX = AmsDraw.Xdouble;
                                                hitNextY = AmsDraw.Ydouble;
                                                found = 1;
                                            }
                                        }
                                        // Same test against the previous corner's bisector. Its
                                        // result is kept in the separate hitPrev and distPrev
                                        // values, so both neighbours can be compared afterwards.
                                        AmsDraw.TwoLinesIntersection2DTrim(0, bisectorStartX[corner], bisectorStartY[corner], bisectorEndX[corner], bisectorEndY[corner], bisectorStartX[corner - 1], bisectorStartY[corner - 1], bisectorEndX[corner - 1], bisectorEndY[corner - 1]);
                                        if (AmsDraw.INTERSECTION == 1)
                                        {
                                            AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, pointCount, polyX, polyY, 1);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                distPrev = AmsDraw.Length2D(polyX[corner], polyY[corner], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                hitPrevX = AmsDraw.Xdouble;
                                                hitPrevY = AmsDraw.Ydouble;
                                                found = 1;
                                            }
                                        }
                                    }
                                    // Last corner: its next neighbour is corner 1, and its
                                    // previous neighbour is corner pointCount − 1.
                                    if (corner == pointCount)
                                    {
                                        AmsDraw.TwoLinesIntersection2DTrim(0, bisectorStartX[corner], bisectorStartY[corner], bisectorEndX[corner], bisectorEndY[corner], bisectorStartX[1], bisectorStartY[1], bisectorEndX[1], bisectorEndY[1]);
                                        if (AmsDraw.INTERSECTION == 1)
                                        {
                                            AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, pointCount, polyX, polyY, 1);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                distNext = AmsDraw.Length2D(polyX[corner], polyY[corner], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                hitNextX = AmsDraw.Xdouble;
                                                hitNextY = AmsDraw.Ydouble;
                                                found = 1;
                                            }
                                        }
                                        AmsDraw.TwoLinesIntersection2DTrim(0, bisectorStartX[corner], bisectorStartY[corner], bisectorEndX[corner], bisectorEndY[corner], bisectorStartX[corner - 1], bisectorStartY[corner - 1], bisectorEndX[corner - 1], bisectorEndY[corner - 1]);
                                        if (AmsDraw.INTERSECTION == 1)
                                        {
                                            AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, pointCount, polyX, polyY, 1);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                distPrev = AmsDraw.Length2D(polyX[corner], polyY[corner], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                hitPrevX = AmsDraw.Xdouble;
                                                hitPrevY = AmsDraw.Ydouble;
                                                found = 1;
                                            }
                                        }
                                    }
                                    // First corner: its next neighbour is corner 2, and its
                                    // previous neighbour is the last corner.
                                    if (corner == 1)
                                    {
                                        AmsDraw.TwoLinesIntersection2DTrim(0, bisectorStartX[corner], bisectorStartY[corner], bisectorEndX[corner], bisectorEndY[corner], bisectorStartX[corner + 1], bisectorStartY[corner + 1], bisectorEndX[corner + 1], bisectorEndY[corner + 1]);
                                        if (AmsDraw.INTERSECTION == 1)
                                        {
                                            AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, pointCount, polyX, polyY, 1);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                distNext = AmsDraw.Length2D(polyX[corner], polyY[corner], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                hitNextX = AmsDraw.Xdouble;
                                                hitNextY = AmsDraw.Ydouble;
                                                found = 1;
                                            }
                                        }
                                        AmsDraw.TwoLinesIntersection2DTrim(0, bisectorStartX[corner], bisectorStartY[corner], bisectorEndX[corner], bisectorEndY[corner], bisectorStartX[pointCount], bisectorStartY[pointCount], bisectorEndX[pointCount], bisectorEndY[pointCount]);
                                        if (AmsDraw.INTERSECTION == 1)
                                        {
                                            AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, pointCount, polyX, polyY, 1);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                distPrev = AmsDraw.Length2D(polyX[corner], polyY[corner], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                hitPrevX = AmsDraw.Xdouble;
                                                hitPrevY = AmsDraw.Ydouble;
                                                found = 1;
                                            }
                                        }
                                    }
                                    // Take a 4 by 3 rectangle (0,0), (4,0), (4,3), (0,3). Corner
                                    // 1's bisector y = x meets corner 2's at (2,2), 2.83 away, and
                                    // corner 4's (y = 3 − x) at (1.5,1.5), 2.12 away, so (1.5,1.5)
                                    // is chosen. By the same arithmetic corners 2 and 3 go to
                                    // (2.5,1.5) and corner 4 goes to (1.5,1.5), which gives the
                                    // four hip lines of a rectangle.
                                    if (found == 1)
                                    {
                                        double targetX = 0.0;
                                        double targetY = 0.0;
                                        // On equal distances the previous neighbour's hit is
                                        // taken, because only a strictly smaller distNext selects
                                        // the next neighbour.
                                        if (distNext < distPrev)
                                        {
                                            targetX = hitNextX;
                                            targetY = hitNextY;
                                        }
                                        else
                                        {
                                            targetX = hitPrevX;
                                            targetY = hitPrevY;
                                        }
                                        // A hit that coincides with the corner within tolerance in
                                        // both X and Y adds no segment. Such a corner is not
                                        // listed as open either.
                                        if (Math.Abs(polyX[corner] - targetX) > tolerance || Math.Abs(polyY[corner] - targetY) > tolerance)
                                        {
                                            lineStartX.Add(polyX[corner]);
                                            lineStartY.Add(polyY[corner]);
                                            lineEndX.Add(targetX);
                                            lineEndY.Add(targetY);
                                        }
                                    }
                                    else
                                    {
                                        // No neighbouring bisector met this one at an accepted
                                        // point. That happens when both meetings fall outside the
                                        // outline, lie beyond the 100-unit reach, or the bisectors
                                        // are parallel.
                                        openCorners.Add(corner);
                                    }
                                }
                                // Crossing pass. Where two segments cross, both are cut back to
                                // end at the crossing. Only pairs with other > line are tested, so
                                // a segment's end is final once its own turn is over and can be
                                // recorded as a node at once. Ends that coincide within tolerance
                                // are stored only once. In the rectangle example the hip lines
                                // meet only at their own ends, so the nodes are (1.5,1.5) and
                                // (2.5,1.5).
                                for (int line = 1; line < lineStartX.Count; line++)
                                {
                                    double startX = lineStartX[line];
                                    double startY = lineStartY[line];
                                    double endX = lineEndX[line];
                                    double endY = lineEndY[line];
                                    for (int other = line; other < lineStartX.Count; other++)
                                    {
                                        if (other == line)
                                        {
                                            continue;
                                        }
                                        double otherStartX = lineStartX[other];
                                        double otherStartY = lineStartY[other];
                                        double otherEndX = lineEndX[other];
                                        double otherEndY = lineEndY[other];
                                        // Each test uses the segment's start and end as they were
                                        // at the start of its turn (startX…endY). An end moved by
                                        // an earlier crossing in this turn is not used for the
                                        // next test.
                                        AmsDraw.TwoLinesIntersection2DTrim(0, startX, startY, endX, endY, otherStartX, otherStartY, otherEndX, otherEndY);
                                        if (AmsDraw.INTERSECTION == 1)
                                        {
                                            // Only the ends are moved. The starts, which are the
                                            // slab corners, never change in this pass.
                                            lineEndX[line] = AmsDraw.Xdouble;
                                            lineEndY[line] = AmsDraw.Ydouble;
                                            lineEndX[other] = AmsDraw.Xdouble;
                                            lineEndY[other] = AmsDraw.Ydouble;
                                        }
                                    }
                                    // The end is read back from the list because the loop above
                                    // may have moved it.
                                    endX = lineEndX[line];
                                    endY = lineEndY[line];
                                    int exists = 0;
                                    // Linear search for a node already recorded within tolerance.
                                    // Starting at 1 skips the zero entry in slot 0.
                                    for (int k = 1; k < lastX.Count; k++)
                                    {
                                        if (Math.Abs(lastX[k] - endX) <= tolerance && Math.Abs(lastY[k] - endY) <= tolerance)
                                        {
                                            exists = 1;
                                            break;
                                        }
                                    }
                                    if (exists == 0)
                                    {
                                        lastX.Add(endX);
                                        lastY.Add(endY);
                                    }
                                }
                                // nodeCount includes the zero entry at index 0, so it is one more
                                // than the number of real nodes. nodeOrder starts as 0..nodeCount
                                // − 1 and is reordered by coordinate for each joining pass.
                                int nodeCount = lastX.Count;
                                int[] nodeOrder = new int[nodeCount];
                                for (int k = 0; k < nodeCount; k++)
                                {
                                    nodeOrder[k] = k;
                                }
                                // First joining pass, with nodes taken in increasing Y. Each node
                                // is linked to its nearest other node when the link crosses no
                                // segment or slab edge, does not already exist in either
                                // direction, and does not repeat a two-segment route through one
                                // intermediate point. Links added here are visible to later nodes
                                // in the same pass. In the rectangle example this pass can add the
                                // ridge (1.5,1.5)–(2.5,1.5), and the second node then finds that
                                // link already present.
                                List<int> sortedNodes = nodeOrder.OrderBy((int x) => lastY[x]).ToList();
                                for (int n = 0; n < nodeCount; n++)
                                {
                                    int node = sortedNodes[n];
                                    if (node != 0)
                                    {
                                        double nodeX = lastX[node];
                                        double nodeY = lastY[node];
                                        // 10000 is both the starting best distance and the search
                                        // limit. A node whose nearest acceptable partner is 10000
                                        // or more away gets no link.
                                        double bestLength = 10000.0;
                                        int bestNode = 0;
                                        for (int m = 0; m < nodeCount; m++)
                                        {
                                            int candidate = sortedNodes[m];
                                            // The zero entry in slot 0 is never a candidate, and a
                                            // node is never linked to itself.
                                            if (candidate == 0 || node == candidate)
                                            {
                                                continue;
                                            }
                                            double candidateX = lastX[candidate];
                                            double candidateY = lastY[candidate];
                                            bool blocked = false;
                                            // A link is rejected as soon as it meets any segment
                                            // listed so far, including links added earlier in this
                                            // pass.
                                            for (int i = 1; i < lineStartX.Count; i++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(3, nodeX, nodeY, candidateX, candidateY, lineStartX[i], lineStartY[i], lineEndX[i], lineEndY[i]);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    blocked = true;
                                                    break;
                                                }
                                            }
                                            if (blocked)
                                            {
                                                continue;
                                            }
                                            // A link must also stay clear of every slab edge. The
                                            // last edge closes back to corner 1 by index because
                                            // polyX has not been closed yet at this point.
                                            for (int edge = 1; edge <= pointCount; edge++)
                                            {
                                                if (edge != pointCount)
                                                {
                                                    AmsDraw.TwoLinesIntersection2DTrim(3, nodeX, nodeY, candidateX, candidateY, polyX[edge], polyY[edge], polyX[edge + 1], polyY[edge + 1]);
                                                }
                                                else
                                                {
                                                    AmsDraw.TwoLinesIntersection2DTrim(3, nodeX, nodeY, candidateX, candidateY, polyX[edge], polyY[edge], polyX[1], polyY[1]);
                                                }
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    blocked = true;
                                                    break;
                                                }
                                            }
                                            if (blocked)
                                            {
                                                continue;
                                            }
                                            // Only a candidate nearer than the best so far goes
                                            // through the duplicate and route checks below.
                                            // Farther candidates are discarded without them.
                                            double length = AmsDraw.Length2D(nodeX, nodeY, candidateX, candidateY);
                                            if (length < bestLength)
                                            {
                                                // Rejects a link that already exists, stored with
                                                // its ends in either order.
                                                for (int i = 1; i < lineStartX.Count; i++)
                                                {
                                                    if ((Math.Abs(nodeX - lineStartX[i]) <= tolerance && Math.Abs(nodeY - lineStartY[i]) <= tolerance && Math.Abs(candidateX - lineEndX[i]) <= tolerance && Math.Abs(candidateY - lineEndY[i]) <= tolerance)
                                                        || (Math.Abs(candidateX - lineStartX[i]) <= tolerance && Math.Abs(candidateY - lineStartY[i]) <= tolerance && Math.Abs(nodeX - lineEndX[i]) <= tolerance && Math.Abs(nodeY - lineEndY[i]) <= tolerance))
                                                    {
                                                        blocked = true;
                                                        break;
                                                    }
                                                }
                                                // Rejects a link that would close a triangle. If
                                                // node is one end of segment i and some segment k
                                                // already joins the other end of i to candidate, the
                                                // two nodes are already connected through one
                                                // intermediate point.
                                                for (int i = 1; i < lineStartX.Count && !blocked; i++)
                                                {
                                                    double startX = lineStartX[i];
                                                    double startY = lineStartY[i];
                                                    double endX = lineEndX[i];
                                                    double endY = lineEndY[i];
                                                    if (Math.Abs(nodeX - startX) <= tolerance && Math.Abs(nodeY - startY) <= tolerance)
                                                    {
                                                        for (int k = 1; k < lineStartX.Count; k++)
                                                        {
                                                            if ((Math.Abs(endX - lineStartX[k]) <= tolerance && Math.Abs(endY - lineStartY[k]) <= tolerance && Math.Abs(lineEndX[k] - candidateX) <= tolerance && Math.Abs(lineEndY[k] - candidateY) <= tolerance)
                                                                || (Math.Abs(endX - lineEndX[k]) <= tolerance && Math.Abs(endY - lineEndY[k]) <= tolerance && Math.Abs(lineStartX[k] - candidateX) <= tolerance && Math.Abs(lineStartY[k] - candidateY) <= tolerance))
                                                            {
                                                                blocked = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (!blocked && Math.Abs(nodeX - endX) <= tolerance && Math.Abs(nodeY - endY) <= tolerance)
                                                    {
                                                        for (int k = 1; k < lineStartX.Count; k++)
                                                        {
                                                            if ((Math.Abs(startX - lineStartX[k]) <= tolerance && Math.Abs(startY - lineStartY[k]) <= tolerance && Math.Abs(lineEndX[k] - candidateX) <= tolerance && Math.Abs(lineEndY[k] - candidateY) <= tolerance)
                                                                || (Math.Abs(startX - lineEndX[k]) <= tolerance && Math.Abs(startY - lineEndY[k]) <= tolerance && Math.Abs(lineStartX[k] - candidateX) <= tolerance && Math.Abs(lineStartY[k] - candidateY) <= tolerance))
                                                            {
                                                                blocked = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (!blocked)
                                                {
                                                    // The best candidate is only replaced after every
                                                    // check has passed, so a rejected nearer node leaves
                                                    // the earlier choice in place.
                                                    bestLength = length;
                                                    bestNode = candidate;
                                                }
                                            }
                                        }
                                        // bestNode still 0 means no acceptable partner was found,
                                        // because index 0 is never a candidate.
                                        if (bestNode != 0)
                                        {
                                            // The new link runs from node to its partner and takes
                                            // part in the crossing, duplicate and route checks for
                                            // every node handled after it.
                                            lineStartX.Add(nodeX);
                                            lineStartY.Add(nodeY);
                                            lineEndX.Add(lastX[bestNode]);
                                            lineEndY.Add(lastY[bestNode]);
                                        }
                                    }
                                }
                                // Second joining pass, with the same rules and nodes taken in
                                // increasing X. The node list has not changed since the first
                                // pass; only segments were added. Every link from the first pass
                                // now blocks crossings and duplicates, so this pass only adds
                                // links that the Y order did not produce.
                                sortedNodes = nodeOrder.OrderBy((int x) => lastX[x]).ToList();
                                for (int n = 0; n < nodeCount; n++)
                                {
                                    int node = sortedNodes[n];
                                    if (node != 0)
                                    {
                                        double nodeX = lastX[node];
                                        double nodeY = lastY[node];
                                        // Same 10000 starting value and search limit as in the
                                        // Y-ordered pass.
                                        double bestLength = 10000.0;
                                        int bestNode = 0;
                                        for (int m = 0; m < nodeCount; m++)
                                        {
                                            int candidate = sortedNodes[m];
                                            if (candidate == 0 || node == candidate)
                                            {
                                                continue;
                                            }
                                            double candidateX = lastX[candidate];
                                            double candidateY = lastY[candidate];
                                            bool blocked = false;
                                            for (int i = 1; i < lineStartX.Count; i++)
                                            {
                                                // As in the first pass, segments added by both
                                                // joining passes so far take part in the crossing
                                                // test.
                                                AmsDraw.TwoLinesIntersection2DTrim(3, nodeX, nodeY, candidateX, candidateY, lineStartX[i], lineStartY[i], lineEndX[i], lineEndY[i]);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    blocked = true;
                                                    break;
                                                }
                                            }
                                            if (blocked)
                                            {
                                                continue;
                                            }
                                            // Slab edges are tested the same way, with the last
                                            // edge wrapping to corner 1 by index.
                                            for (int edge = 1; edge <= pointCount; edge++)
                                            {
                                                if (edge != pointCount)
                                                {
                                                    AmsDraw.TwoLinesIntersection2DTrim(3, nodeX, nodeY, candidateX, candidateY, polyX[edge], polyY[edge], polyX[edge + 1], polyY[edge + 1]);
                                                }
                                                else
                                                {
                                                    AmsDraw.TwoLinesIntersection2DTrim(3, nodeX, nodeY, candidateX, candidateY, polyX[edge], polyY[edge], polyX[1], polyY[1]);
                                                }
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    blocked = true;
                                                    break;
                                                }
                                            }
                                            if (blocked)
                                            {
                                                continue;
                                            }
                                            double length = AmsDraw.Length2D(nodeX, nodeY, candidateX, candidateY);
                                            if (length < bestLength)
                                            {
                                                // Rejects a link already present in either
                                                // direction, including one added by the Y-ordered
                                                // pass.
                                                for (int i = 1; i < lineStartX.Count; i++)
                                                {
                                                    if ((Math.Abs(nodeX - lineStartX[i]) <= tolerance && Math.Abs(nodeY - lineStartY[i]) <= tolerance && Math.Abs(candidateX - lineEndX[i]) <= tolerance && Math.Abs(candidateY - lineEndY[i]) <= tolerance)
                                                        || (Math.Abs(candidateX - lineStartX[i]) <= tolerance && Math.Abs(candidateY - lineStartY[i]) <= tolerance && Math.Abs(nodeX - lineEndX[i]) <= tolerance && Math.Abs(nodeY - lineEndY[i]) <= tolerance))
                                                    {
                                                        blocked = true;
                                                        break;
                                                    }
                                                }
                                                // Same triangle rule as the first pass: a node pair
                                                // already joined through one intermediate point is
                                                // not linked again.
                                                for (int i = 1; i < lineStartX.Count && !blocked; i++)
                                                {
                                                    double startX = lineStartX[i];
                                                    double startY = lineStartY[i];
                                                    double endX = lineEndX[i];
                                                    double endY = lineEndY[i];
                                                    if (Math.Abs(nodeX - startX) <= tolerance && Math.Abs(nodeY - startY) <= tolerance)
                                                    {
                                                        for (int k = 1; k < lineStartX.Count; k++)
                                                        {
                                                            if ((Math.Abs(endX - lineStartX[k]) <= tolerance && Math.Abs(endY - lineStartY[k]) <= tolerance && Math.Abs(lineEndX[k] - candidateX) <= tolerance && Math.Abs(lineEndY[k] - candidateY) <= tolerance)
                                                                || (Math.Abs(endX - lineEndX[k]) <= tolerance && Math.Abs(endY - lineEndY[k]) <= tolerance && Math.Abs(lineStartX[k] - candidateX) <= tolerance && Math.Abs(lineStartY[k] - candidateY) <= tolerance))
                                                            {
                                                                blocked = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (!blocked && Math.Abs(nodeX - endX) <= tolerance && Math.Abs(nodeY - endY) <= tolerance)
                                                    {
                                                        for (int k = 1; k < lineStartX.Count; k++)
                                                        {
                                                            if ((Math.Abs(startX - lineStartX[k]) <= tolerance && Math.Abs(startY - lineStartY[k]) <= tolerance && Math.Abs(lineEndX[k] - candidateX) <= tolerance && Math.Abs(lineEndY[k] - candidateY) <= tolerance)
                                                                || (Math.Abs(startX - lineEndX[k]) <= tolerance && Math.Abs(startY - lineEndY[k]) <= tolerance && Math.Abs(lineStartX[k] - candidateX) <= tolerance && Math.Abs(lineStartY[k] - candidateY) <= tolerance))
                                                            {
                                                                blocked = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (!blocked)
                                                {
                                                    bestLength = length;
                                                    bestNode = candidate;
                                                }
                                            }
                                        }
                                        if (bestNode != 0)
                                        {
                                            lineStartX.Add(nodeX);
                                            lineStartY.Add(nodeY);
                                            lineEndX.Add(lastX[bestNode]);
                                            lineEndY.Add(lastY[bestNode]);
                                        }
                                    }
                                }
                                // Ties each open corner into the network. Its bisector is
                                // intersected with every segment, and the nearest hit accepted by
                                // the in-polygon check is chosen. The hit segment is split there:
                                // the old segment now ends at the hit, and a new one runs from the
                                // hit to the old end. A segment from the corner to the hit is also
                                // added. Segments added for one open corner are tested for the
                                // next.
                                for (int r = 1; r < openCorners.Count; r++)
                                {
                                    int corner = openCorners[r];
                                    double rayStartX = bisectorStartX[corner];
                                    double rayStartY = bisectorStartY[corner];
                                    double rayEndX = bisectorEndX[corner];
                                    double rayEndY = bisectorEndY[corner];
                                    double nearest = 10000.0;
                                    double hitX = 0.0;
                                    double hitY = 0.0;
                                    int bestLine = 0;
                                    // lineStartX.Count is read on every turn of this loop, but new
                                    // segments are only appended after it finishes, so each open
                                    // corner tests the segments that existed when its turn began.
                                    for (int line = 1; line < lineStartX.Count; line++)
                                    {
                                        AmsDraw.TwoLinesIntersection2DTrim(0, rayStartX, rayStartY, rayEndX, rayEndY, lineStartX[line], lineStartY[line], lineEndX[line], lineEndY[line]);
                                        if (AmsDraw.INTERSECTION != 1)
                                        {
                                            continue;
                                        }
                                        AmsDraw.CheckIfPointInAria2D(AmsDraw.Xdouble, AmsDraw.Ydouble, pointCount, polyX, polyY, 1);
                                        if (AmsDraw.INTERSECTION == 1)
                                        {
                                            // The distance is measured from the corner, not from
                                            // the end of the bisector segment, so the hit closest
                                            // to the corner wins whichever side of it the hit lies
                                            // on.
                                            double distance = AmsDraw.Length2D(polyX[corner], polyY[corner], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                            if (distance < nearest)
                                            {
                                                nearest = distance;
                                                bestLine = line;
                                                hitX = AmsDraw.Xdouble;
                                                hitY = AmsDraw.Ydouble;
                                            }
                                        }
                                    }
                                    // nearest still at 10000 means no segment was met inside the
                                    // slab within that range, and the corner stays unconnected.
                                    if (nearest != 10000.0)
                                    {
                                        // The old end is saved before it is overwritten, so the
                                        // split-off remainder keeps the segment's original far
                                        // end.
                                        double oldEndX = lineEndX[bestLine];
                                        double oldEndY = lineEndY[bestLine];
                                        lineEndX[bestLine] = hitX;
                                        lineEndY[bestLine] = hitY;
                                        lineStartX.Add(hitX);
                                        lineStartY.Add(hitY);
                                        lineEndX.Add(oldEndX);
                                        lineEndY.Add(oldEndY);
                                        lineStartX.Add(polyX[corner]);
                                        lineStartY.Add(polyY[corner]);
                                        lineEndX.Add(hitX);
                                        lineEndY.Add(hitY);
                                    }
                                }
                                // From here on the segment list no longer changes, and lineCount
                                // excludes slot 0. polyX and polyY are closed by repeating corner
                                // 1, so edge e runs from polyX[e] to polyX[e + 1] for every e up
                                // to pointCount.
                                int lineCount = lineStartX.Count - 1;
                                polyX.Add(polyX[1]);
                                polyY.Add(polyY[1]);
                                // innerX and innerY collect segment end points that lie on no slab
                                // edge: the interior ridge and valley points. Their perpendicular
                                // distance to a support gives the load width there. They are
                                // 1-based and merged within a fixed 0.0001, independent of
                                // tolerance.
                                int innerCount = 0;
                                double[] innerX = new double[lineCount * 2];
                                double[] innerY = new double[lineCount * 2];
                                // Records which slab edges a segment touches at either end.
                                // lineEdgeA keeps the first such edge, and lineEdgeB the last one
                                // found after it. Both stay 0 for a segment lying wholly inside.
                                // In the rectangle example, hip line (0,0)–(1.5,1.5) touches edges
                                // 1 and 4. These values decide which segments an edge's end probes
                                // may hit.
                                int[] lineEdgeA = new int[lineCount + 1];
                                int[] lineEdgeB = new int[lineCount + 1];
                                for (int line = 1; line <= lineCount; line++)
                                {
                                    // An end counts as inside until some edge contains it. One
                                    // touching edge is enough to clear the flag.
                                    int startInside = 1;
                                    int endInside = 1;
                                    double startX = lineStartX[line];
                                    double startY = lineStartY[line];
                                    double endX = lineEndX[line];
                                    double endY = lineEndY[line];
                                    for (int edge = 1; edge <= pointCount; edge++)
                                    {
                                        int startOn = AmsDraw.CheckIfPointOnLine2D(startX, startY, polyX[edge], polyY[edge], polyX[edge + 1], polyY[edge + 1], 1);
                                        int endOn = AmsDraw.CheckIfPointOnLine2D(endX, endY, polyX[edge], polyY[edge], polyX[edge + 1], polyY[edge + 1], 1);
                                        if (startOn == 1)
                                        {
                                            startInside = 0;
                                        }
                                        if (endOn == 1)
                                        {
                                            endInside = 0;
                                        }
                                        // A segment whose two ends touch the same edge is recorded
                                        // on that edge in both lineEdgeA and lineEdgeB.
                                        if (startOn == 1 || endOn == 1)
                                        {
                                            if (lineEdgeA[line] == 0)
                                            {
                                                lineEdgeA[line] = edge;
                                            }
                                            else
                                            {
                                                lineEdgeB[line] = edge;
                                            }
                                        }
                                    }
                                    // Interior start point: it is added unless a recorded point
                                    // already lies within 0.0001 in both X and Y.
                                    if (startInside == 1)
                                    {
                                        bool known = false;
                                        for (int k = 1; k <= innerCount; k++)
                                        {
                                            if (Math.Abs(innerX[k] - startX) <= 0.0001 && Math.Abs(innerY[k] - startY) <= 0.0001)
                                            {
                                                known = true;
                                                break;
                                            }
                                        }
                                        if (!known)
                                        {
                                            innerCount++;
                                            innerX[innerCount] = startX;
                                            innerY[innerCount] = startY;
                                        }
                                    }
                                    if (endInside == 1)
                                    {
                                        bool known = false;
                                        for (int k = 1; k <= innerCount; k++)
                                        {
                                            if (Math.Abs(innerX[k] - endX) <= 0.0001 && Math.Abs(innerY[k] - endY) <= 0.0001)
                                            {
                                                known = true;
                                                break;
                                            }
                                        }
                                        if (!known)
                                        {
                                            innerCount++;
                                            innerX[innerCount] = endX;
                                            innerY[innerCount] = endY;
                                        }
                                    }
                                }
                                // Loads each frame that lies along a slab edge. A frame qualifies
                                // when LegacyType is 1, its first joint is at the slab level
                                // within TcAbsFloorN, and both its end points lie on one slab
                                // edge. The first such edge becomes supportEdge and is marked
                                // done, so the fallback loop does not load that edge again.
                                // Several frames on one edge are each loaded.
                                for (int frame = 1; frame <= FrameNumber; frame++)
                                {
                                    int frameStart = FrameElement[frame].FirstJoint;
                                    if (FrameElement[frame].LegacyType != 1 || !(Math.Abs(JointZReal[frameStart] - slabZ) <= TcAbsFloorN))
                                    {
                                        continue;
                                    }
                                    int frameEnd = FrameElement[frame].SecondJoint;
                                    double startX = JointXReal[frameStart];
                                    double startY = JointYReal[frameStart];
                                    double endX = JointXReal[frameEnd];
                                    double endY = JointYReal[frameEnd];
                                    int supportEdge = 0;
                                    // Both frame ends must pass the on-edge test for the same
                                    // edge. A frame touching the outline at only one end gets no
                                    // load from this slab.
                                    for (int edge = 1; edge <= pointCount; edge++)
                                    {
                                        int startOn = AmsDraw.CheckIfPointOnLine2D(startX, startY, polyX[edge], polyY[edge], polyX[edge + 1], polyY[edge + 1], 1);
                                        int endOn = AmsDraw.CheckIfPointOnLine2D(endX, endY, polyX[edge], polyY[edge], polyX[edge + 1], polyY[edge + 1], 1);
                                        if (startOn == 1 && endOn == 1)
                                        {
                                            supportEdge = edge;
                                            edgeDone[edge] = 1;
                                            break;
                                        }
                                    }
                                    if (supportEdge == 0)
                                    {
                                        continue;
                                    }
                                    // Load ordinates along the frame, 1-based. positions holds
                                    // fractions 0..1 of the frame length from its first joint, and
                                    // widths holds the slab depth measured perpendicular to the
                                    // frame at that position. The arrays take indexes 1..20.
                                    double frameLength = FrameElement[frame].Length;
                                    int pieceCount = 0;
                                    double[] positions = new double[21];
                                    double[] widths = new double[21];
                                    for (int k = 1; k <= innerCount; k++)
                                    {
                                        int skip = 0;
                                        double pointX = innerX[k];
                                        double pointY = innerY[k];
                                        // Each inner point is projected onto the frame line. The
                                        // foot of the perpendicular gives the position, and the
                                        // perpendicular distance gives the width.
                                        AmsDraw.DistanceFromPointToLine2d(pointX, pointY, startX, startY, endX, endY);
                                        double footX = AmsDraw.Xdouble;
                                        double footY = AmsDraw.Ydouble;
                                        double distance = AmsDraw.Distance;
                                        // Feet beyond the frame's extent are dropped. The test
                                        // compares coordinates, rounded to 3 places, against the
                                        // frame's bounding box, so a foot past either end is
                                        // caught in X or in Y. The & operator on these bools
                                        // evaluates both sides but gives the same result as &&.
                                        if ((Math.Round(footX, 3) < Math.Round(startX, 3) & Math.Round(footX, 3) < Math.Round(endX, 3))
                                            || (Math.Round(footY, 3) < Math.Round(startY, 3) & Math.Round(footY, 3) < Math.Round(endY, 3))
                                            || (Math.Round(footX, 3) > Math.Round(startX, 3) & Math.Round(footX, 3) > Math.Round(endX, 3))
                                            || (Math.Round(footY, 3) > Math.Round(startY, 3) & Math.Round(footY, 3) > Math.Round(endY, 3)))
                                        {
                                            skip = 1;
                                        }
                                        // A point is also dropped when its perpendicular to the
                                        // frame crosses any segment (mode 4 test), because another
                                        // segment then lies between that point and this frame.
                                        if (skip == 0)
                                        {
                                            for (int line = 1; line <= lineCount; line++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(4, pointX, pointY, footX, footY, lineStartX[line], lineStartY[line], lineEndX[line], lineEndY[line]);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    skip = 1;
                                                    break;
                                                }
                                            }
                                        }
                                        // The position is computed for dropped points too, but
                                        // only kept points store it. It is the distance from the
                                        // first joint to the foot divided by the frame's stored
                                        // Length, clamped to 0..1.
                                        double position = AmsDraw.Length2D(startX, startY, footX, footY) / frameLength;
                                        if (position > 1.0)
                                        {
                                            position = 1.0;
                                        }
                                        if (position < 0.0)
                                        {
                                            position = 0.0;
                                        }
                                        // Points whose positions agree within TcAbsFloorN share
                                        // one ordinate, which keeps the smallest width among them.
                                        int merged = 0;
                                        if (skip == 0)
                                        {
                                            for (int p = 1; p <= pieceCount; p++)
                                            {
                                                if (Math.Abs(position - positions[p]) <= TcAbsFloorN)
                                                {
                                                    merged = 1;
                                                    if (distance < widths[p])
                                                    {
                                                        widths[p] = distance;
                                                    }
                                                }
                                            }
                                        }
                                        // In the rectangle example, a 4-long frame on edge
                                        // (0,0)–(4,0) gets ordinates from inner points (1.5,1.5)
                                        // and (2.5,1.5). They give positions 1.5/4 = 0.375 and
                                        // 2.5/4 = 0.625, each with width 1.5, provided neither
                                        // perpendicular is flagged as crossing a segment.
                                        if (merged == 0 && skip == 0)
                                        {
                                            pieceCount++;
                                            positions[pieceCount] = position;
                                            widths[pieceCount] = distance;
                                        }
                                    }
                                    // End probes are lines through each frame end, perpendicular
                                    // to the frame. Adding π/2 and normalizing to 0..2π gives the
                                    // normal, and the probes reach 100 units each way.
                                    double normalAngle = Math.Atan2(endY - startY, endX - startX) + 1.5707963267948966;
                                    if (normalAngle < 0.0)
                                    {
                                        normalAngle = 6.283185307179586 + normalAngle;
                                    }
                                    double probeLength = 100.0;
                                    double startProbeX1 = startX + probeLength * Math.Cos(normalAngle);
                                    double startProbeY1 = startY + probeLength * Math.Sin(normalAngle);
                                    double startProbeX2 = startX - probeLength * Math.Cos(normalAngle);
                                    double startProbeY2 = startY - probeLength * Math.Sin(normalAngle);
                                    double endProbeX1 = endX + probeLength * Math.Cos(normalAngle);
                                    double endProbeY1 = endY + probeLength * Math.Sin(normalAngle);
                                    double endProbeX2 = endX - probeLength * Math.Cos(normalAngle);
                                    double endProbeY2 = endY - probeLength * Math.Sin(normalAngle);
                                    // startWidth and endWidth keep the nearest accepted probe hit.
                                    // They start at TcProbeRatio, so only hits nearer than that
                                    // are stored. hitLength is a scratch value shared by both
                                    // probes.
                                    int startHit = 0;
                                    int endHit = 0;
                                    double startWidth = TcProbeRatio;
                                    double endWidth = TcProbeRatio;
                                    double hitLength = 0.0;
                                    for (int line = 1; line <= lineCount; line++)
                                    {
                                        // Only segments lying wholly inside the slab or touching
                                        // the support edge are probed. A segment attached only to
                                        // other edges cannot set this frame's end widths.
                                        if ((lineEdgeA[line] == 0 && lineEdgeB[line] == 0) || lineEdgeA[line] == supportEdge || lineEdgeB[line] == supportEdge)
                                        {
                                            double lineX1 = lineStartX[line];
                                            double lineY1 = lineStartY[line];
                                            double lineX2 = lineEndX[line];
                                            double lineY2 = lineEndY[line];
                                            AmsDraw.TwoLinesIntersection2DTrim(0, startProbeX1, startProbeY1, startProbeX2, startProbeY2, lineX1, lineY1, lineX2, lineY2);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                int edge;
                                                // edge reaches pointCount + 1 only when the hit lies
                                                // on no slab edge. Hits on the outline, such as a
                                                // hip line's own corner, are not counted.
                                                for (edge = 1; edge <= pointCount; edge++)
                                                {
                                                    int onEdge = AmsDraw.CheckIfPointOnLine2D(AmsDraw.Xdouble, AmsDraw.Ydouble, polyX[edge], polyY[edge], polyX[edge + 1], polyY[edge + 1], 1);
                                                    if (onEdge == 1)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (edge == pointCount + 1)
                                                {
                                                    startHit = 1;
                                                    hitLength = AmsDraw.Length2D(startX, startY, AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    if (hitLength < startWidth)
                                                    {
                                                        startWidth = hitLength;
                                                    }
                                                }
                                            }
                                            // Same test for the probe at the frame's second joint.
                                            // Its result goes to endHit and endWidth.
                                            AmsDraw.TwoLinesIntersection2DTrim(0, endProbeX1, endProbeY1, endProbeX2, endProbeY2, lineX1, lineY1, lineX2, lineY2);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                int edge;
                                                for (edge = 1; edge <= pointCount; edge++)
                                                {
                                                    int onEdge = AmsDraw.CheckIfPointOnLine2D(AmsDraw.Xdouble, AmsDraw.Ydouble, polyX[edge], polyY[edge], polyX[edge + 1], polyY[edge + 1], 1);
                                                    if (onEdge == 1)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (edge == pointCount + 1)
                                                {
                                                    endHit = 1;
                                                    hitLength = AmsDraw.Length2D(endX, endY, AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    if (hitLength < endWidth)
                                                    {
                                                        endWidth = hitLength;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // An accepted probe hit becomes an ordinate at position 0 or
                                    // 1, with the nearest hit distance as its width.
                                    if (startHit == 1)
                                    {
                                        pieceCount++;
                                        positions[pieceCount] = 0.0;
                                        widths[pieceCount] = startWidth;
                                    }
                                    if (endHit == 1)
                                    {
                                        pieceCount++;
                                        positions[pieceCount] = 1.0;
                                        widths[pieceCount] = endWidth;
                                    }
                                    // If no ordinate sits exactly at 0 or at 1, one with width 0
                                    // is added, so the pieces always span the whole frame. In the
                                    // rectangle example the end probes meet hip lines only at
                                    // corners, which lie on edges. The frame therefore gets widths
                                    // 0, 1.5, 1.5, 0 at positions 0, 0.375, 0.625, 1: a trapezoid.
                                    int hasStart = 0;
                                    int hasEnd = 0;
                                    for (int p = 1; p <= pieceCount; p++)
                                    {
                                        if (positions[p] == 0.0)
                                        {
                                            hasStart = 1;
                                        }
                                        if (positions[p] == 1.0)
                                        {
                                            hasEnd = 1;
                                        }
                                    }
                                    if (hasStart == 0)
                                    {
                                        pieceCount++;
                                        positions[pieceCount] = 0.0;
                                        widths[pieceCount] = 0.0;
                                    }
                                    if (hasEnd == 0)
                                    {
                                        pieceCount++;
                                        positions[pieceCount] = 1.0;
                                        widths[pieceCount] = 0.0;
                                    }
                                    // pieceOrder[0] stays 0 and positions[0] is 0, so slot 0 takes
                                    // part in the sort. OrderBy is stable and no position is below
                                    // 0, so slot 0 stays first and the loop from p = 1 skips it.
                                    // For example, positions 0.375, 0.625, 0, 1 at indexes 1..4
                                    // sort to 0, 3, 1, 2, 4, giving pieces 3→1, 1→2 and 2→4.
                                    int[] pieceOrder = new int[pieceCount + 1];
                                    for (int p = 1; p <= pieceCount; p++)
                                    {
                                        pieceOrder[p] = p;
                                    }
                                    List<int> sortedPieces = pieceOrder.OrderBy((int x) => positions[x]).ToList();
                                    // Each adjacent pair of sorted ordinates becomes one linear
                                    // piece on this frame. The piece is given by its start and end
                                    // positions and its start and end widths.
                                    for (int p = 1; p < pieceCount; p++)
                                    {
                                        int pieceStart = sortedPieces[p];
                                        int pieceEnd = sortedPieces[p + 1];
                                        InsertLoadsFromSlabs(shell, frame, positions[pieceStart], positions[pieceEnd], widths[pieceStart], widths[pieceEnd]);
                                    }
                                }
                                // Edges that no frame claimed are loaded through their own two
                                // joints with InsertLoadsFromSlabsJoints. The ordinates are built
                                // the same way, with the edge length in place of the frame length
                                // and the edge itself as supportEdge.
                                for (int side = 1; side <= pointCount; side++)
                                {
                                    if (edgeDone[side] != 0)
                                    {
                                        continue;
                                    }
                                    double startX = polyX[side];
                                    double startY = polyY[side];
                                    double endX = polyX[side + 1];
                                    double endY = polyY[side + 1];
                                    double sideLength = AmsDraw.Length2D(startX, startY, endX, endY);
                                    int supportEdge = side;
                                    // Marked done here as well, so the edgeDone flags end up set
                                    // for every edge.
                                    edgeDone[side] = 1;
                                    int pieceCount = 0;
                                    double[] positions = new double[21];
                                    double[] widths = new double[21];
                                    // Same projection of inner points, now onto the edge line from
                                    // polyX[side] to polyX[side + 1].
                                    for (int k = 1; k <= innerCount; k++)
                                    {
                                        int skip = 0;
                                        double pointX = innerX[k];
                                        double pointY = innerY[k];
                                        AmsDraw.DistanceFromPointToLine2d(pointX, pointY, startX, startY, endX, endY);
                                        double footX = AmsDraw.Xdouble;
                                        double footY = AmsDraw.Ydouble;
                                        double distance = AmsDraw.Distance;
                                        // Same rounded bounding-box test as for frames: a foot
                                        // past either end of the edge is dropped.
                                        if ((Math.Round(footX, 3) < Math.Round(startX, 3) & Math.Round(footX, 3) < Math.Round(endX, 3))
                                            || (Math.Round(footY, 3) < Math.Round(startY, 3) & Math.Round(footY, 3) < Math.Round(endY, 3))
                                            || (Math.Round(footX, 3) > Math.Round(startX, 3) & Math.Round(footX, 3) > Math.Round(endX, 3))
                                            || (Math.Round(footY, 3) > Math.Round(startY, 3) & Math.Round(footY, 3) > Math.Round(endY, 3)))
                                        {
                                            skip = 1;
                                        }
                                        if (skip == 0)
                                        {
                                            // A point whose perpendicular to this edge crosses a
                                            // segment is dropped, as for frames.
                                            for (int line = 1; line <= lineCount; line++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(4, pointX, pointY, footX, footY, lineStartX[line], lineStartY[line], lineEndX[line], lineEndY[line]);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    skip = 1;
                                                    break;
                                                }
                                            }
                                        }
                                        // The position is measured from the edge's start corner
                                        // and divided by sideLength, then clamped to 0..1.
                                        double position = AmsDraw.Length2D(startX, startY, footX, footY) / sideLength;
                                        if (position > 1.0)
                                        {
                                            position = 1.0;
                                        }
                                        if (position < 0.0)
                                        {
                                            position = 0.0;
                                        }
                                        int merged = 0;
                                        if (skip == 0)
                                        {
                                            for (int p = 1; p <= pieceCount; p++)
                                            {
                                                // Positions within TcAbsFloorN share one ordinate
                                                // with the smaller width, as for frames.
                                                if (Math.Abs(position - positions[p]) <= TcAbsFloorN)
                                                {
                                                    merged = 1;
                                                    if (distance < widths[p])
                                                    {
                                                        widths[p] = distance;
                                                    }
                                                }
                                            }
                                        }
                                        if (merged == 0 && skip == 0)
                                        {
                                            pieceCount++;
                                            positions[pieceCount] = position;
                                            widths[pieceCount] = distance;
                                        }
                                    }
                                    // Normal end probes at both corners of the edge, 100 units
                                    // each way, as for frames.
                                    double normalAngle = Math.Atan2(endY - startY, endX - startX) + 1.5707963267948966;
                                    if (normalAngle < 0.0)
                                    {
                                        normalAngle = 6.283185307179586 + normalAngle;
                                    }
                                    double probeLength = 100.0;
                                    double startProbeX1 = startX + probeLength * Math.Cos(normalAngle);
                                    double startProbeY1 = startY + probeLength * Math.Sin(normalAngle);
                                    double startProbeX2 = startX - probeLength * Math.Cos(normalAngle);
                                    double startProbeY2 = startY - probeLength * Math.Sin(normalAngle);
                                    double endProbeX1 = endX + probeLength * Math.Cos(normalAngle);
                                    double endProbeY1 = endY + probeLength * Math.Sin(normalAngle);
                                    double endProbeX2 = endX - probeLength * Math.Cos(normalAngle);
                                    double endProbeY2 = endY - probeLength * Math.Sin(normalAngle);
                                    int startHit = 0;
                                    int endHit = 0;
                                    double startWidth = TcProbeRatio;
                                    double endWidth = TcProbeRatio;
                                    double hitLength = 0.0;
                                    for (int line = 1; line <= lineCount; line++)
                                    {
                                        // Only interior segments and those touching this edge are
                                        // probed. A hip line from this edge's own corner is hit at
                                        // that corner, which lies on the outline and is therefore
                                        // not counted.
                                        if ((lineEdgeA[line] == 0 && lineEdgeB[line] == 0) || lineEdgeA[line] == supportEdge || lineEdgeB[line] == supportEdge)
                                        {
                                            double lineX1 = lineStartX[line];
                                            double lineY1 = lineStartY[line];
                                            double lineX2 = lineEndX[line];
                                            double lineY2 = lineEndY[line];
                                            AmsDraw.TwoLinesIntersection2DTrim(0, startProbeX1, startProbeY1, startProbeX2, startProbeY2, lineX1, lineY1, lineX2, lineY2);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                int edge;
                                                for (edge = 1; edge <= pointCount; edge++)
                                                {
                                                    int onEdge = AmsDraw.CheckIfPointOnLine2D(AmsDraw.Xdouble, AmsDraw.Ydouble, polyX[edge], polyY[edge], polyX[edge + 1], polyY[edge + 1], 1);
                                                    if (onEdge == 1)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (edge == pointCount + 1)
                                                {
                                                    startHit = 1;
                                                    hitLength = AmsDraw.Length2D(startX, startY, AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    if (hitLength < startWidth)
                                                    {
                                                        startWidth = hitLength;
                                                    }
                                                }
                                            }
                                            AmsDraw.TwoLinesIntersection2DTrim(0, endProbeX1, endProbeY1, endProbeX2, endProbeY2, lineX1, lineY1, lineX2, lineY2);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                int edge;
                                                for (edge = 1; edge <= pointCount; edge++)
                                                {
                                                    int onEdge = AmsDraw.CheckIfPointOnLine2D(AmsDraw.Xdouble, AmsDraw.Ydouble, polyX[edge], polyY[edge], polyX[edge + 1], polyY[edge + 1], 1);
                                                    if (onEdge == 1)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (edge == pointCount + 1)
                                                {
                                                    endHit = 1;
                                                    hitLength = AmsDraw.Length2D(endX, endY, AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    if (hitLength < endWidth)
                                                    {
                                                        endWidth = hitLength;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Probe hits become ordinates at 0 and 1. Missing ends are
                                    // then given width 0, as for frames.
                                    if (startHit == 1)
                                    {
                                        pieceCount++;
                                        positions[pieceCount] = 0.0;
                                        widths[pieceCount] = startWidth;
                                    }
                                    if (endHit == 1)
                                    {
                                        pieceCount++;
                                        positions[pieceCount] = 1.0;
                                        widths[pieceCount] = endWidth;
                                    }
                                    int hasStart = 0;
                                    int hasEnd = 0;
                                    for (int p = 1; p <= pieceCount; p++)
                                    {
                                        if (positions[p] == 0.0)
                                        {
                                            hasStart = 1;
                                        }
                                        if (positions[p] == 1.0)
                                        {
                                            hasEnd = 1;
                                        }
                                    }
                                    if (hasStart == 0)
                                    {
                                        pieceCount++;
                                        positions[pieceCount] = 0.0;
                                        widths[pieceCount] = 0.0;
                                    }
                                    if (hasEnd == 0)
                                    {
                                        pieceCount++;
                                        positions[pieceCount] = 1.0;
                                        widths[pieceCount] = 0.0;
                                    }
                                    int[] pieceOrder = new int[pieceCount + 1];
                                    for (int p = 1; p <= pieceCount; p++)
                                    {
                                        pieceOrder[p] = p;
                                    }
                                    // Slot 0 sorts first and is skipped, exactly as in the frame
                                    // case.
                                    List<int> sortedPieces = pieceOrder.OrderBy((int x) => positions[x]).ToList();
                                    for (int p = 1; p < pieceCount; p++)
                                    {
                                        int pieceStart = sortedPieces[p];
                                        int pieceEnd = sortedPieces[p + 1];
                                        // Each adjacent pair becomes one piece, handed over with
                                        // the edge's two joints, its length, start and end
                                        // parameters, and start and end widths.
                                        double parameterS = positions[pieceStart];
                                        double parameterE = positions[pieceEnd];
                                        double iLCPOS = widths[pieceStart];
                                        double iLCPOE = widths[pieceEnd];
                                        if (parameterS > 1.0)
                                        {
                                            parameterS = 1.0;
                                        }
                                        if (parameterE > 1.0)
                                        {
                                            parameterE = 1.0;
                                        }
                                        if (parameterS < 0.0)
                                        {
                                            parameterS = 0.0;
                                        }
                                        if (parameterE < 0.0)
                                        {
                                            parameterE = 0.0;
                                        }
                                        // edgeJoints[side + 1] is valid for the last side because
                                        // of the closing entry added after the corner loop.
                                        InsertLoadsFromSlabsJoints(shell, edgeJoints[side], edgeJoints[side + 1], sideLength, parameterS, parameterE, iLCPOS, iLCPOE);
                                    }
                                }
                            }
                            // One-way branch. Load travels only along the span direction given by
                            // ShellRotateAngel in degrees. For each supporting frame, and then
                            // each free edge, sample points are taken along it, and a line along
                            // the span direction is cast through each one. Half the longest chord
                            // from the point to the outline, scaled by the sine of the angle
                            // between support and span, is the ordinate there. A slab with OneWay
                            // other than 0 or 1 gets no load from this method.
                            if (slab.OneWay == 1)
                            {
                                int pointCount = ShellPointNumbers[shell];
                                // The span angle is converted from degrees to radians, for example
                                // 90 becomes π/2.
                                double spanAngle = ShellRotateAngel[shell] * Math.PI / 180.0;
                                int firstJoint = ShellJointNo[shell, 1];
                                double slabZ = JointZReal[firstJoint];
                                List<double> polyX = new List<double>();
                                List<double> polyY = new List<double>();
                                // edgeLoaded marks edges that a matched beam has taken. The
                                // remaining edges are loaded directly after the frame loop.
                                List<int> edgeLoaded = new List<int>();
                                List<int> edgeJoints = new List<int>();
                                polyX.Add(0.0);
                                polyY.Add(0.0);
                                edgeLoaded.Add(0);
                                edgeJoints.Add(0);
                                for (int corner = 1; corner <= pointCount; corner++)
                                {
                                    int joint = ShellJointNo[shell, corner];
                                    double cornerX = JointXReal[joint];
                                    double cornerY = JointYReal[joint];
                                    polyX.Add(cornerX);
                                    polyY.Add(cornerY);
                                    edgeLoaded.Add(0);
                                    edgeJoints.Add(joint);
                                }
                                // The outline is closed here, before matching, so edge e always
                                // runs from polyX[e] to polyX[e + 1]. The engine's polygon match
                                // receives these closed lists.
                                polyX.Add(polyX[1]);
                                polyY.Add(polyY[1]);
                                edgeJoints.Add(edgeJoints[1]);
                                // A frame is considered when LegacyType is 1 and its first joint
                                // is at the slab level within tolerance. Whether it supports this
                                // slab is decided by the engine's polygon match with a lateral
                                // tolerance for that frame, not by the on-edge test used in the
                                // two-way branch.
                                for (int frame = 1; frame <= FrameNumber; frame++)
                                {
                                    int frameStart = FrameElement[frame].FirstJoint;
                                    if (FrameElement[frame].LegacyType != 1 || !(Math.Abs(JointZReal[frameStart] - slabZ) <= tolerance))
                                    {
                                        continue;
                                    }
                                    int frameEnd = FrameElement[frame].SecondJoint;
                                    double startX = JointXReal[frameStart];
                                    double startY = JointYReal[frameStart];
                                    double endX = JointXReal[frameEnd];
                                    double endY = JointYReal[frameEnd];
                                    int matched = 0;
                                    double lateralTolForLegacyLib = SlabLoadTransferEngine.ResolveFrameLateralTol(frame);
                                    if (SlabLoadTransferEngine.TryMatchBeamToClosedPolygon(startX, startY, endX, endY, polyX, polyY, pointCount, lateralTolForLegacyLib, out var closureEdgeMatched, out var claimedSlabOnBeam))
                                    {
                                        matched = 1;
                                        // The matched edge is marked only when it is a valid edge
                                        // number 1..pointCount. The claim is registered with the
                                        // engine whenever the match succeeds, before any load is
                                        // inserted.
                                        if (closureEdgeMatched >= 1 && closureEdgeMatched <= pointCount)
                                        {
                                            edgeLoaded[closureEdgeMatched] = 1;
                                        }
                                        SlabLoadTransferEngine.RegisterBeamClaim(frame, shell, closureEdgeMatched, claimedSlabOnBeam);
                                    }
                                    if (matched == 0)
                                    {
                                        continue;
                                    }
                                    // relativeAngle is the beam direction minus the span
                                    // direction, each taken in 0..2π, with the difference put back
                                    // into that range. Only |sin| of it is used, so a beam across
                                    // the span gets full ordinates and a beam along it gets zero.
                                    // For a beam along +X with a 90° span, 0 − π/2 becomes 3π/2,
                                    // sin is −1 and the factor is 1.
                                    double beamAngle = Math.Atan2(endY - startY, endX - startX);
                                    double relativeAngle = beamAngle;
                                    if (relativeAngle < 0.0)
                                    {
                                        relativeAngle = 6.283185307179586 + relativeAngle;
                                    }
                                    relativeAngle -= spanAngle;
                                    if (relativeAngle < 0.0)
                                    {
                                        relativeAngle = 6.283185307179586 + relativeAngle;
                                    }
                                    // Sample points along the beam, 1-based. The list is the beam
                                    // start, then each point where a line along the span direction
                                    // through a slab corner crosses the beam (mode 4 test), then
                                    // the beam end. The arrays take indexes up to 19.
                                    double[] pointX = new double[20];
                                    double[] pointY = new double[20];
                                    double[] spans = new double[20];
                                    int pointTotal = 1;
                                    pointX[1] = startX;
                                    pointY[1] = startY;
                                    for (int corner = 1; corner <= pointCount; corner++)
                                    {
                                        int joint = ShellJointNo[shell, corner];
                                        double cornerX = JointXReal[joint];
                                        double cornerY = JointYReal[joint];
                                        // Corner probes reach TcProbeRatio each way along the span
                                        // direction.
                                        double probeX1 = cornerX + TcProbeRatio * Math.Cos(spanAngle);
                                        double probeY1 = cornerY + TcProbeRatio * Math.Sin(spanAngle);
                                        double probeX2 = cornerX - TcProbeRatio * Math.Cos(spanAngle);
                                        double probeY2 = cornerY - TcProbeRatio * Math.Sin(spanAngle);
                                        AmsDraw.TwoLinesIntersection2DTrim(4, startX, startY, endX, endY, probeX1, probeY1, probeX2, probeY2);
                                        if (AmsDraw.INTERSECTION == 1)
                                        {
                                            pointTotal++;
                                            pointX[pointTotal] = AmsDraw.Xdouble;
                                            pointY[pointTotal] = AmsDraw.Ydouble;
                                        }
                                    }
                                    pointTotal++;
                                    pointX[pointTotal] = endX;
                                    pointY[pointTotal] = endY;
                                    // For each sample point, a line along the span direction is
                                    // intersected with every slab edge. Hits at the point itself,
                                    // within tolerance, are ignored, and the longest distance to a
                                    // hit is kept. spans[k] stays 0 when only the point itself is
                                    // hit.
                                    for (int k = 1; k <= pointTotal; k++)
                                    {
                                        double probeX1 = pointX[k] + TcProbeRatio * Math.Cos(spanAngle);
                                        double probeY1 = pointY[k] + TcProbeRatio * Math.Sin(spanAngle);
                                        double probeX2 = pointX[k] - TcProbeRatio * Math.Cos(spanAngle);
                                        double probeY2 = pointY[k] - TcProbeRatio * Math.Sin(spanAngle);
                                        for (int edge = 1; edge <= pointCount; edge++)
                                        {
                                            int edgeStart = ShellJointNo[shell, edge];
                                            int edgeEnd = ShellJointNo[shell, edge + 1];
                                            if (edge == pointCount)
                                            {
                                                edgeEnd = ShellJointNo[shell, 1];
                                            }
                                            double edgeStartX = JointXReal[edgeStart];
                                            double edgeStartY = JointYReal[edgeStart];
                                            double edgeEndX = JointXReal[edgeEnd];
                                            double edgeEndY = JointYReal[edgeEnd];
                                            AmsDraw.TwoLinesIntersection2DTrim(0, probeX1, probeY1, probeX2, probeY2, edgeStartX, edgeStartY, edgeEndX, edgeEndY);
                                            if (AmsDraw.INTERSECTION == 1 && (Math.Abs(AmsDraw.Xdouble - pointX[k]) > tolerance || Math.Abs(AmsDraw.Ydouble - pointY[k]) > tolerance))
                                            {
                                                double span = AmsDraw.Length2D(pointX[k], pointY[k], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                if (span > spans[k])
                                                {
                                                    spans[k] = span;
                                                }
                                            }
                                        }
                                    }
                                    // Each ordinate is |span × sin(relativeAngle)| / 2, rounded to
                                    // 3 places. For a beam along +X on a slab 3 deep in a 90° span
                                    // direction, |3 × −1| / 2 = 1.5. With only the two end points
                                    // a single piece from 0 to 1 is inserted, and none when both
                                    // ordinates round to 0.
                                    if (pointTotal == 2)
                                    {
                                        double startLoad = Math.Round(Math.Abs(spans[1] * Math.Sin(relativeAngle) / 2.0), 3);
                                        double endLoad = Math.Round(Math.Abs(spans[2] * Math.Sin(relativeAngle) / 2.0), 3);
                                        if (startLoad != 0.0 || endLoad != 0.0)
                                        {
                                            InsertLoadsFromSlabs(shell, frame, 0.0, 1.0, startLoad, endLoad);
                                        }
                                    }
                                    if (pointTotal > 2)
                                    {
                                        // With intermediate points, each point gets a position
                                        // along the frame and its ordinate. The position is the
                                        // distance from the first joint over the frame Length,
                                        // clamped to 0..1. Nothing is inserted when every ordinate
                                        // is 0.
                                        double[] loadValues = new double[pointTotal + 1];
                                        double[] positions = new double[pointTotal + 1];
                                        int anyLoad = 0;
                                        for (int k = 1; k <= pointTotal; k++)
                                        {
                                            loadValues[k] = Math.Round(Math.Abs(spans[k] * Math.Sin(relativeAngle) / 2.0), 3);
                                            positions[k] = AmsDraw.Length2D(startX, startY, pointX[k], pointY[k]) / FrameElement[frame].Length;
                                            if (positions[k] < 0.0)
                                            {
                                                positions[k] = 0.0;
                                            }
                                            if (positions[k] > 1.0)
                                            {
                                                positions[k] = 1.0;
                                            }
                                            if (loadValues[k] != 0.0)
                                            {
                                                anyLoad = 1;
                                            }
                                        }
                                        if (anyLoad == 1)
                                        {
                                            // pointOrder[0] and positions[0] are both 0, so slot 0
                                            // sorts first under the stable OrderBy and the loop
                                            // from k = 1 skips it. Each adjacent pair of sorted
                                            // points then gives one linear piece on the frame.
                                            int[] pointOrder = new int[pointTotal + 1];
                                            for (int k = 1; k <= pointTotal; k++)
                                            {
                                                pointOrder[k] = k;
                                            }
                                            List<int> sortedPoints = pointOrder.OrderBy((int x) => positions[x]).ToList();
                                            for (int k = 1; k < pointTotal; k++)
                                            {
                                                InsertLoadsFromSlabs(shell, frame, positions[sortedPoints[k]], positions[sortedPoints[k + 1]], loadValues[sortedPoints[k]], loadValues[sortedPoints[k + 1]]);
                                            }
                                        }
                                    }
                                }
                                // Edges not claimed by a matched beam are loaded directly through
                                // their two joints. They use the same sampling and ordinate rule,
                                // measured on the edge itself, with positions taken over the edge
                                // length.
                                for (int side = 1; side <= pointCount; side++)
                                {
                                    if (edgeLoaded[side] == 0)
                                    {
                                        double startX = polyX[side];
                                        double startY = polyY[side];
                                        double endX = polyX[side + 1];
                                        double endY = polyY[side + 1];
                                        double sideLength = AmsDraw.Length2D(startX, startY, endX, endY);
                                        // Same angle rule as for beams, using the edge direction
                                        // from polyX[side] to polyX[side + 1]. An edge parallel to
                                        // the span gets zero ordinates and therefore no load.
                                        double sideAngle = Math.Atan2(endY - startY, endX - startX);
                                        double relativeAngle = sideAngle;
                                        if (relativeAngle < 0.0)
                                        {
                                            relativeAngle = 6.283185307179586 + relativeAngle;
                                        }
                                        relativeAngle -= spanAngle;
                                        if (relativeAngle < 0.0)
                                        {
                                            relativeAngle = 6.283185307179586 + relativeAngle;
                                        }
                                        double[] pointX = new double[20];
                                        double[] pointY = new double[20];
                                        double[] spans = new double[20];
                                        int pointTotal = 1;
                                        pointX[1] = startX;
                                        pointY[1] = startY;
                                        // Sample points on the edge are its start, the crossings
                                        // of span-direction lines through every corner, and its
                                        // end. The edge's own corners can produce crossings at its
                                        // ends, so points may repeat.
                                        for (int corner = 1; corner <= pointCount; corner++)
                                        {
                                            int joint = ShellJointNo[shell, corner];
                                            double cornerX = JointXReal[joint];
                                            double cornerY = JointYReal[joint];
                                            double probeX1 = cornerX + TcProbeRatio * Math.Cos(spanAngle);
                                            double probeY1 = cornerY + TcProbeRatio * Math.Sin(spanAngle);
                                            double probeX2 = cornerX - TcProbeRatio * Math.Cos(spanAngle);
                                            double probeY2 = cornerY - TcProbeRatio * Math.Sin(spanAngle);
                                            AmsDraw.TwoLinesIntersection2DTrim(4, startX, startY, endX, endY, probeX1, probeY1, probeX2, probeY2);
                                            if (AmsDraw.INTERSECTION == 1)
                                            {
                                                pointTotal++;
                                                pointX[pointTotal] = AmsDraw.Xdouble;
                                                pointY[pointTotal] = AmsDraw.Ydouble;
                                            }
                                        }
                                        pointTotal++;
                                        pointX[pointTotal] = endX;
                                        pointY[pointTotal] = endY;
                                        // The longest chord from each sample point along the span
                                        // direction gives its span, with hits at the point itself
                                        // ignored as for beams.
                                        for (int k = 1; k <= pointTotal; k++)
                                        {
                                            double probeX1 = pointX[k] + TcProbeRatio * Math.Cos(spanAngle);
                                            double probeY1 = pointY[k] + TcProbeRatio * Math.Sin(spanAngle);
                                            double probeX2 = pointX[k] - TcProbeRatio * Math.Cos(spanAngle);
                                            double probeY2 = pointY[k] - TcProbeRatio * Math.Sin(spanAngle);
                                            for (int edge = 1; edge <= pointCount; edge++)
                                            {
                                                int edgeStart = ShellJointNo[shell, edge];
                                                int edgeEnd = ShellJointNo[shell, edge + 1];
                                                if (edge == pointCount)
                                                {
                                                    edgeEnd = ShellJointNo[shell, 1];
                                                }
                                                double edgeStartX = JointXReal[edgeStart];
                                                double edgeStartY = JointYReal[edgeStart];
                                                double edgeEndX = JointXReal[edgeEnd];
                                                double edgeEndY = JointYReal[edgeEnd];
                                                AmsDraw.TwoLinesIntersection2DTrim(0, probeX1, probeY1, probeX2, probeY2, edgeStartX, edgeStartY, edgeEndX, edgeEndY);
                                                if (AmsDraw.INTERSECTION == 1 && (Math.Abs(AmsDraw.Xdouble - pointX[k]) > tolerance || Math.Abs(AmsDraw.Ydouble - pointY[k]) > tolerance))
                                                {
                                                    double span = AmsDraw.Length2D(pointX[k], pointY[k], AmsDraw.Xdouble, AmsDraw.Ydouble);
                                                    if (span > spans[k])
                                                    {
                                                        spans[k] = span;
                                                    }
                                                }
                                            }
                                        }
                                        // Two sample points: one piece from 0 to 1 between the
                                        // edge's joints. It is skipped when both rounded ordinates
                                        // are 0.
                                        if (pointTotal == 2)
                                        {
                                            double startLoad = Math.Round(Math.Abs(spans[1] * Math.Sin(relativeAngle) / 2.0), 3);
                                            double endLoad = Math.Round(Math.Abs(spans[2] * Math.Sin(relativeAngle) / 2.0), 3);
                                            if (startLoad != 0.0 || endLoad != 0.0)
                                            {
                                                InsertLoadsFromSlabsJoints(shell, edgeJoints[side], edgeJoints[side + 1], sideLength, 0.0, 1.0, startLoad, endLoad);
                                            }
                                        }
                                        if (pointTotal > 2)
                                        {
                                            // Positions are measured from the edge's start corner
                                            // over sideLength and clamped to 0..1. Any nonzero
                                            // ordinate lets the pieces be inserted.
                                            double[] loadValues = new double[pointTotal + 1];
                                            double[] positions = new double[pointTotal + 1];
                                            int anyLoad = 0;
                                            for (int k = 1; k <= pointTotal; k++)
                                            {
                                                loadValues[k] = Math.Round(Math.Abs(spans[k] * Math.Sin(relativeAngle) / 2.0), 3);
                                                positions[k] = AmsDraw.Length2D(startX, startY, pointX[k], pointY[k]) / sideLength;
                                                if (positions[k] < 0.0)
                                                {
                                                    positions[k] = 0.0;
                                                }
                                                if (positions[k] > 1.0)
                                                {
                                                    positions[k] = 1.0;
                                                }
                                                if (loadValues[k] != 0.0)
                                                {
                                                    anyLoad = 1;
                                                }
                                            }
                                            if (anyLoad == 1)
                                            {
                                                int[] pointOrder = new int[pointTotal + 1];
                                                for (int k = 1; k <= pointTotal; k++)
                                                {
                                                    pointOrder[k] = k;
                                                }
                                                // Slot 0 sorts first and is skipped. Each adjacent
                                                // pair of points becomes one piece between the
                                                // edge's two joints.
                                                List<int> sortedPoints = pointOrder.OrderBy((int x) => positions[x]).ToList();
                                                for (int k = 1; k < pointTotal; k++)
                                                {
                                                    InsertLoadsFromSlabsJoints(shell, edgeJoints[side], edgeJoints[side + 1], sideLength, positions[sortedPoints[k]], positions[sortedPoints[k + 1]], loadValues[sortedPoints[k]], loadValues[sortedPoints[k + 1]]);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
