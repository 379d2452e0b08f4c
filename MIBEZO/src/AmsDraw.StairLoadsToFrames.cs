/*
 * Transfers each stair's support reactions onto the beams that carry it, as distributed frame
 * loads tagged with style -2. Earlier style -2 loads are removed first. Each stair is then
 * analysed, and for each of its points the plan line of the matching run segment is clipped
 * against a rectangle drawn around each candidate beam, giving the part of the beam the run rests
 * on. The resulting hits are grouped by SameSupportLine with a union-find, and the group nearest
 * the stair point, then the one with the most contact, is chosen. Each nonzero reaction is spread
 * evenly over that group's total contact length. Helpers pass results through shared fields such
 * as INTERSECTION, Xdouble and Ydouble, and all loads are committed once at the end.
 */
using MIBEZO.Core.Model;
using MIBEZO.Classes;


using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Reads stairs from the main form and frames through StructuralModelAnalysisBridge,
        /// walking both with 1-based indices, while the hit arrays built for each stair point are
        /// 0-based.
        /// </summary>
        public static void SendLoadsFromStairsToFrames()
        {
            // Cleared here and set to 1 only when a nonzero reaction is written as a load, so
            // after the call it tells whether any stair load reached a frame.
            TransfereChangeS = 0;

            const double kPlan = 0.001;   // DraderexDraw.Plan

            double Px1, Py1, Px2, Py2, angle = 0.0;
            double x1, y1, x2, y2;
            double runX1, runY1, runZ1, runX2, runY2, runZ2;
            double FrameDim1 = 0.0, FrameDim2 = 0.0;
            double addDeltaX = 0.0, addDeltaY = 0.0;
            int i, j;
            int k1, k2;
            double ax, ay, bx, by, cx, cy;
            double len;
            var mainForm = MainForm.TryGetMainForm();

            // The stair loads of an earlier run (style -2) come off first, so re-running replaces
            // them instead of adding to them.
            for (j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); j++)
                DeleteAllLoadsFromFrame(j, -2);

            // One model object serves every stair, and each pass calls AnalysisRunStair on it
            // before that stair's reactions are read further down.
            AnalysisModel model = new AnalysisModel();
            Myglobals.IfAnalysisBeam = 1;

            double stairWidth;

            for (int stairIdx = 1; stairIdx <= Stair.Number; stairIdx++)
            {
                // Set again for each stair, so the flag is 1 whenever AnalysisRunStair runs; it
                // goes back to 0 only after all stairs are done.
                Myglobals.IfAnalysisBeam = 1;
                stairWidth = mainForm.StairElement[stairIdx].Width;

                model.AnalysisRunStair(stairIdx);
                // PointNumbers bounds the point loop: point i pairs with run segment i, and the
                // last point borrows the segment before it.
                int runStairNumber = mainForm.StairElement[stairIdx].PointNumbers;

                var stair = mainForm.StairElement[stairIdx];

                for (i = 1; i <= runStairNumber; i++)
                {
                        // The stair point's own position: its height selects frames at that level,
                        // and its plan position measures the distance to each frame axis.
                        double rPointX = mainForm.StairElement[stairIdx].PointXR[i];
                        double rPointY = mainForm.StairElement[stairIdx].PointYR[i];
                        double rPointZ = mainForm.StairElement[stairIdx].PointZR[i];

                        // Points before the last take corners 1 and 4 of sub-element i as the
                        // run's plan line; the last point has no sub-element of its own, so it
                        // uses corners 2 and 3 of sub-element i-1.
                        if (i != runStairNumber)
                        {
                            runX1 = mainForm.StairElement[stairIdx].PointX3dsubR[i, 1];
                            runY1 = mainForm.StairElement[stairIdx].PointY3dsubR[i, 1];
                            runZ1 = mainForm.StairElement[stairIdx].PointZ3dsubR[i, 1];
                            runX2 = mainForm.StairElement[stairIdx].PointX3dsubR[i, 4];
                            runY2 = mainForm.StairElement[stairIdx].PointY3dsubR[i, 4];
                            runZ2 = mainForm.StairElement[stairIdx].PointZ3dsubR[i, 4];
                        }
                        else
                        {
                            runX1 = mainForm.StairElement[stairIdx].PointX3dsubR[(i - 1), 2];
                            runY1 = mainForm.StairElement[stairIdx].PointY3dsubR[(i - 1), 2];
                            runZ1 = mainForm.StairElement[stairIdx].PointZ3dsubR[(i - 1), 2];
                            runX2 = mainForm.StairElement[stairIdx].PointX3dsubR[(i - 1), 3];
                            runY2 = mainForm.StairElement[stairIdx].PointY3dsubR[(i - 1), 3];
                            runZ2 = mainForm.StairElement[stairIdx].PointZ3dsubR[(i - 1), 3];
                        }

                        // Hits are gathered fresh for each stair point, so frames chosen for one
                        // point never share in another point's reaction.
                        var hits = new System.Collections.Generic.List<StairSupportHit>();

                        for (j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); j++)
                        {
                            k1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                            k2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                            x1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(k1);
                            y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(k1);
                            x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(k2);
                            y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(k2);

                            // Adding pi to negative angles makes the direction mostly independent
                            // of joint order: a frame from (0,4) to (0,0) gives -pi/2, stored as
                            // pi/2, the same as one from (0,0) to (0,4).
                            angle = Math.Atan2(y2 - y1, x2 - x1);
                            if (angle < 0.0) angle += Math.PI;

                            // Per-segment corridor gate: only frames crossed by
                            // THIS staircase segment's axis band take its load.
                            if (!StairBeamCrossesLocalRun(stair, i, runStairNumber, angle))
                                continue;

                            // Only frames of type 1 whose level matches the stair point's height
                            // go on to the plan test.
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(j) == 1 && StairLevelMeetsBeam(j, rPointZ))
                            {
                                        Px1 = runX1; Py1 = runY1;
                                        Px2 = runX2; Py2 = runY2;
                                        // The a/b pair keeps the bare joint coordinates for the
                                        // snap checks and for measuring fractions, while addDelta
                                        // and c below carry the offset ends used for the
                                        // rectangle.
                                        ax = x1; ay = y1; bx = x2; by = y2;

                                        double rotateAngle = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(j);
                                        // A section that can't be found gives 0, which collapses
                                        // the rectangle to a line along the offset axis.
                                        FrameDim1 = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(j), out var fs) && fs != null
                                            ? fs.D : 0.0;
                                        FrameDim2 = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(j), out var fs2) && fs2 != null
                                            ? fs2.B : 0.0;
                                        // The frame's ends are shifted by its end offsets, so the
                                        // rectangle follows the offset member rather than the bare
                                        // joint-to-joint line.
                                        addDeltaX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(j)) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(j);
                                        addDeltaY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(j)) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(j);
                                        cx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(j)) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(j);
                                        cy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(j)) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(j);
                                        double strWidth = 0.0;

                                        // The plan width comes from D when the rotation lies
                                        // strictly inside 45 to 135 or 225 to 315 degrees, and
                                        // from B otherwise; for example, 90 gives D, while 0 or
                                        // exactly 45 gives B.
                                        if ((rotateAngle > 45.0 && rotateAngle < 135.0) || (rotateAngle > 225.0 && rotateAngle < 315.0))
                                        {
                                            strWidth = FrameDim1;
                                        }
                                        else
                                        {
                                            strWidth = FrameDim2;
                                        }

                                        // The y difference is taken as start minus end so the
                                        // offsets below run perpendicular to the axis: for ends
                                        // (0,0) and (4,0) with width 0.3, FrameS is 0, dx2 is
                                        // 0.15, dy2 is 0, and the corners are (0,-0.15), (0,0.15),
                                        // (4,0.15) and (4,-0.15).
                                        double FrameS = Math.Atan2(addDeltaY - cy, cx - addDeltaX);
                                        double dx2 = strWidth * Math.Cos(FrameS) / 2.0;
                                        double dy2 = strWidth * Math.Sin(FrameS) / 2.0;
                                        // Index 0 is a placeholder so the four corners sit at 1 to
                                        // 4, matching the 1-based edge loops and the vertex count
                                        // of 4 passed below.
                                        var PlanePolyP2x = new System.Collections.Generic.List<double> { 0.0, addDeltaX - dy2, addDeltaX + dy2, cx + dy2, cx - dy2 };
                                        var PlanePolyP2y = new System.Collections.Generic.List<double> { 0.0, addDeltaY - dx2, addDeltaY + dx2, cy + dx2, cy - dx2 };
                                        int firstEndOnBeam = 0, secondEndOnBeam = 0;

                                        // Each call leaves its answer in INTERSECTION, so the flag
                                        // is read right after the call and before the next call
                                        // overwrites it.
                                        CheckIfPointInAria2D(Px1, Py1, 4, PlanePolyP2x, PlanePolyP2y, 0);
                                        if (INTERSECTION == 1) firstEndOnBeam = 1;
                                        CheckIfPointInAria2D(Px2, Py2, 4, PlanePolyP2x, PlanePolyP2y, 0);
                                        if (INTERSECTION == 1) secondEndOnBeam = 1;

                                        // A run end within kPlan of either bare frame joint counts
                                        // as on the beam even if it lies outside the rectangle.
                                        if (Math.Abs(ax - Px1) <= kPlan && Math.Abs(ay - Py1) <= kPlan) firstEndOnBeam = 1;
                                        if (Math.Abs(bx - Px1) <= kPlan && Math.Abs(by - Py1) <= kPlan) firstEndOnBeam = 1;
                                        if (Math.Abs(ax - Px2) <= kPlan && Math.Abs(ay - Py2) <= kPlan) secondEndOnBeam = 1;
                                        if (Math.Abs(bx - Px2) <= kPlan && Math.Abs(by - Py2) <= kPlan) secondEndOnBeam = 1;

                                        // With only the first end on the beam, the second end
                                        // moves to where the run line crosses a rectangle edge,
                                        // taking edges in the order 1-2, 2-3, 3-4, 4-1. The first
                                        // crossing more than kPlan from the first end wins, which
                                        // skips a crossing at that end itself.
                                        if ((firstEndOnBeam == 1) && (secondEndOnBeam != 1))
                                        {
                                            for (int k = 1; k <= 4; k++)
                                            {
                                                double px1 = PlanePolyP2x[k];
                                                double py1 = PlanePolyP2y[k];
                                                double px2 = 0.0, py2 = 0.0;
                                                if (k != 4) { px2 = PlanePolyP2x[k + 1]; py2 = PlanePolyP2y[k + 1]; }
                                                else { px2 = PlanePolyP2x[1]; py2 = PlanePolyP2y[1]; }
                                                TwoLinesIntersection2DTrim(0, runX1, runY1, runX2, runY2, px1, py1, px2, py2);
                                                if (INTERSECTION == 1 && (Math.Abs(Xdouble - Px1) > kPlan || Math.Abs(Ydouble - Py1) > kPlan))
                                                {
                                                    secondEndOnBeam = 1; Px2 = Xdouble; Py2 = Ydouble; break;
                                                }
                                            }
                                        }

                                        // Mirror of the case above: the second end is on the beam,
                                        // so the first crossing away from it becomes the first
                                        // end.
                                        if ((firstEndOnBeam != 1) && (secondEndOnBeam == 1))
                                        {
                                            for (int k = 1; k <= 4; k++)
                                            {
                                                double px1 = PlanePolyP2x[k];
                                                double py1 = PlanePolyP2y[k];
                                                double px2 = 0.0, py2 = 0.0;
                                                if (k != 4) { px2 = PlanePolyP2x[k + 1]; py2 = PlanePolyP2y[k + 1]; }
                                                else { px2 = PlanePolyP2x[1]; py2 = PlanePolyP2y[1]; }
                                                TwoLinesIntersection2DTrim(0, runX1, runY1, runX2, runY2, px1, py1, px2, py2);
                                                if (INTERSECTION == 1 && (Math.Abs(Xdouble - Px2) > kPlan || Math.Abs(Ydouble - Py2) > kPlan))
                                                {
                                                    firstEndOnBeam = 1; Px1 = Xdouble; Py1 = Ydouble; break;
                                                }
                                            }
                                        }

                                        // With neither end on the beam, the run may pass over it.
                                        // The first edge crossing becomes the first end, and
                                        // clearing INTERSECTION stops that same edge from also
                                        // setting the second end. Each later crossing overwrites
                                        // the second end, so the last edge crossed wins, and a run
                                        // crossing only one edge leaves the second end unset and
                                        // adds no hit.
                                        if ((firstEndOnBeam != 1) && (secondEndOnBeam != 1))
                                        {
                                            for (int k = 1; k <= 4; k++)
                                            {
                                                double px1 = PlanePolyP2x[k];
                                                double py1 = PlanePolyP2y[k];
                                                double px2 = 0.0, py2 = 0.0;
                                                if (k != 4) { px2 = PlanePolyP2x[k + 1]; py2 = PlanePolyP2y[k + 1]; }
                                                else { px2 = PlanePolyP2x[1]; py2 = PlanePolyP2y[1]; }
                                                TwoLinesIntersection2DTrim(0, runX1, runY1, runX2, runY2, px1, py1, px2, py2);
                                                if (INTERSECTION == 1 && firstEndOnBeam == 0)
                                                {
                                                    firstEndOnBeam = 1; Px1 = Xdouble; Py1 = Ydouble; INTERSECTION = 0;
                                                }
                                                if (INTERSECTION == 1 && firstEndOnBeam == 1)
                                                {
                                                    secondEndOnBeam = 1; Px2 = Xdouble; Py2 = Ydouble;
                                                }
                                            }
                                        }

                                        // Two ends within kPlan of each other are a touch, not a
                                        // span. Clearing firstEndOnBeam drops this beam.
                                        if (Math.Abs(Px2 - Px1) <= kPlan && Math.Abs(Py2 - Py1) <= kPlan) firstEndOnBeam = 0;

                                        // Both ends must be settled. Fractions are measured in
                                        // plan from the bare first joint, divided by the frame
                                        // length, then clamped to 0..1.
                                        if (firstEndOnBeam == 1 && secondEndOnBeam == 1)
                                        {
                                            double beamLen = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(j);
                                            double dis1Frac = Length2D(ax, ay, Px1, Py1) / beamLen;
                                            double dis2Frac = Length2D(ax, ay, Px2, Py2) / beamLen;

                                            // Clamping pulls ends that lie past the beam onto its
                                            // end; for example, with length 4 a distance of 5
                                            // gives 1.25, stored as 1.0.
                                            if (dis1Frac > 1.0) dis1Frac = 1.0;
                                            if (dis2Frac > 1.0) dis2Frac = 1.0;
                                            if (dis1Frac < 0.0) dis1Frac = 0.0;
                                            if (dis2Frac < 0.0) dis2Frac = 0.0;

                                            // Fractions within kPlan of each other are skipped,
                                            // which also drops spans whose ends both clamp to the
                                            // same beam end.
                                            if (!(Math.Abs(dis1Frac - dis2Frac) <= kPlan))
                                            {
                                                // Swapping makes Dis1 the smaller fraction, so the
                                                // load runs from the smaller to the larger fraction
                                                // whatever the run's direction.
                                                if (dis2Frac < dis1Frac)
                                                {
                                                    double dTemp = dis1Frac;
                                                    dis1Frac = dis2Frac;
                                                    dis2Frac = dTemp;
                                                }

                                                // Contact turns the fraction span back into a
                                                // length: length 5 with fractions 0.2 and 0.6 gives
                                                // 2.0.
                                                len = (dis2Frac - dis1Frac) * beamLen;
                                                if (!(len < 1e-6))
                                                {
                                                    // Plan distance from the stair point to the offset
                                                    // frame axis; the group of hits nearest the stair
                                                    // point is chosen by this value below.
                                                    double axisDist = PlanDistToSegment(rPointX, rPointY, addDeltaX, addDeltaY, cx, cy);

                                                    hits.Add(new StairSupportHit
                                                    {
                                                        Frame = j,
                                                        Dis1 = dis1Frac,
                                                        Dis2 = dis2Frac,
                                                        Contact = len,
                                                        AxisDist = axisDist,
                                                        Angle = angle,
                                                        Ax1 = addDeltaX,
                                                        Ay1 = addDeltaY,
                                                        Ax2 = cx,
                                                        Ay2 = cy
                                                    });
                                                }
                                            }
                                        }
                            }
                        }

                        // Hits are grouped with a union-find over sids. Each hit starts as its own
                        // root, and for every pair that SameSupportLine accepts, the second hit's
                        // root is hung under the first hit's root.
                        if (hits.Count > 0)
                        {
                            int HitN = hits.Count;
                            var sids = new int[HitN];
                            for (j = 0; j < HitN; j++) sids[j] = j;
                            int p1, p2, r;
                            for (p1 = 0; p1 < HitN; p1++)
                                for (p2 = p1 + 1; p2 < HitN; p2++)
                                {
                                    if (!SameSupportLine(hits[p1], hits[p2])) continue;
                                    r = p1;
                                    while (sids[r] != r) r = sids[r];
                                    int r2 = p2;
                                    while (sids[r2] != r2) r2 = sids[r2];
                                    if (r != r2) sids[r2] = r;
                                }

                            // For each root, clustAxis keeps the smallest AxisDist among its
                            // members, and clustWt sums their contact lengths.
                            var clustAxis = new double[HitN];
                            var clustWt = new double[HitN];
                            for (j = 0; j < HitN; j++) clustAxis[j] = double.MaxValue;
                            for (j = 0; j < HitN; j++)
                            {
                                r = j;
                                while (sids[r] != r) r = sids[r];
                                int r2 = j;
                                // Path compression points every member straight at its root, which
                                // the later membership test against bestRoot relies on to find
                                // every hit in the chosen group.
                                while (sids[r2] != r) { int nx = sids[r2]; sids[r2] = r; r2 = nx; }
                                var h = hits[j];
                                if (h.AxisDist < clustAxis[r]) clustAxis[r] = h.AxisDist;
                                clustWt[r] += h.Contact;
                            }

                            // The chosen group is the one nearest the stair point, and groups
                            // within 1e-6 of the same distance are decided by larger total
                            // contact; for example, distances 0.5 and 0.5000005 with contacts 2
                            // and 3 pick the second.
                            int bestRoot = -1;
                            double bestAxis = double.MaxValue, bestWt = 0.0;
                            for (j = 0; j < HitN; j++)
                            {
                                if (sids[j] != j) continue;
                                bool better =
                                    clustAxis[j] < bestAxis - 1e-6 ||
                                    (Math.Abs(clustAxis[j] - bestAxis) <= 1e-6 && clustWt[j] > bestWt);
                                if (better) { bestRoot = j; bestAxis = clustAxis[j]; bestWt = clustWt[j]; }
                            }

                            // Requiring a total contact of at least 1e-6 keeps the division by
                            // bestWt below finite.
                            if (bestRoot >= 0 && bestWt >= 1e-6)
                            {
                                for (j = 0; j < HitN; j++)
                                {
                                    if (sids[j] != bestRoot) continue;
                                    var h = hits[j];
                                    // Each load case col is handled separately, reading this stair
                                    // point's reaction (i-1 as the 0-based point index) at the
                                    // fixed first index 2; zero reactions add nothing.
                                    for (int col = 0; col < Loads.Number; col++)
                                    {
                                        int flo = 2;
                                        double nodeReaction = Globals.PNodeReactionsB[flo, col, (i - 1)];
                                        if (nodeReaction == 0) continue;
                                        TransfereChangeS = 1;
                                        // The reaction is spread evenly over the group's whole
                                        // contact length, so the loads sum back to it: a reaction
                                        // of 12 over hits with contact 2 and 4 gives q = 2, that
                                        // is, 4 and 8.
                                        double q = nodeReaction / bestWt;
                                        // Each new load takes the slot after the frame's current
                                        // count, so the other loads and load cases on the same
                                        // beam are added to, not overwritten.
                                        int lNo = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(h.Frame) + 1;
                                        // Style -2 matches the style cleared at the start, which
                                        // is what lets the next run remove these loads instead of
                                        // stacking on them.
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameDistributedLoad(
                                            h.Frame, lNo, col, 1, 5, -2,
                                            0.0, q, q, 0.0, 0.0, h.Dis1, h.Dis2, h.Dis2, h.Dis2);
                                    }
                                }
                            }
                        }
                }
            }

            // The flag set before the stair loop is cleared here, and frame loads are committed
            // once after every stair rather than after each load.
            Myglobals.IfAnalysisBeam = 0;
            CommitAllFrameLoadsToStore();
        }
    }
}
