/*
 * Builds one rectangular reinforced section from the model's static fields: an outline record, a
 * closed tie line with rounded corners and two hook legs, bars spread along each edge, and one bar
 * in each corner. The tie group and every bar go into MainForm's MultiLineBarsG and BarG arrays at
 * the next free slots, which come from the Myglobals counters. The outline goes into RecShapeG
 * last. All coordinates are first worked out unrotated about CenterX, CenterY. If RotationAngle is
 * nonzero, the outline, the tie groups on this shape and their bars are then turned about that
 * point. The counters are advanced before the rotation step because that step finds its targets by
 * scanning up to them.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    internal partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Reads WidthRec, HeightRec, CenterX, CenterY, TheZ, the covers, the diameters,
        /// BarsNumberGet and BarEDget from the class, and writes its results into MainForm arrays.
        /// Each call adds a new shape at RecShapeNumber + 1 and a new group at RecBarsNumber + 1,
        /// so earlier slots are never overwritten. A form named "MainForm" must be open, because
        /// every store casts F to MainForm.
        /// </summary>
        public static void InsertFindReinforcementAamood()
        {
            // Looks up the open form by the name "MainForm". Every store below goes through a cast
            // of this reference.
            Form F = Application.OpenForms["MainForm"];
            // b and c are the x and y sign multipliers per corner, and index 0 is unused. The
            // corner bar loop uses them to step inward from each outer corner: corner 1 (top-left)
            // moves +x,-y, corner 2 (top-right) -x,-y, corner 3 (bottom-right) -x,+y, and corner 4
            // (bottom-left) +x,+y.
            int[] b = new int[5];
            int[] c = new int[5];
            b[1] = 1; c[1] = -1;
            b[2] = -1; c[2] = -1;
            b[3] = -1; c[3] = 1;
            b[4] = 1; c[4] = 1;
            // Every shape, group and bar built here gets a Scale of 1.
            float simplifiedscale = 1.0F;

            RecShapesG recs = new RecShapesG();
            recs.Scale = simplifiedscale;
            recs.Width = WidthRec;
            recs.Height = HeightRec;
            recs.CenterX = CenterX;
            recs.CenterY = CenterY;
            recs.CenterZ = TheZ;
            // The covers are divided by 1000 before being combined with WidthRec and HeightRec in
            // the tie size below, and so are TIEDR, BarDR and BarDRCorner. Index 1 is the top
            // face, 2 the right, 3 the bottom and 4 the left, matching the edge numbering below.
            recs.EDCoverR[1] = EDCoverR[1] / 1000.0;
            recs.EDCoverR[2] = EDCoverR[2] / 1000.0;
            recs.EDCoverR[3] = EDCoverR[3] / 1000.0;
            recs.EDCoverR[4] = EDCoverR[4] / 1000.0;
            recs.HasReinforcment = 1;

            // The outer edges run clockwise from the top-left corner: edge 1 is the top (left to
            // right), 2 the right side (top to bottom), 3 the bottom (right to left) and 4 the
            // left side (bottom to top). The corner bar loop relies on this order when it takes
            // EDX1R[1], EDX2R[1], EDX1R[3] and EDX2R[3] as the four corners. Example: width 0.4
            // and height 0.6 about the origin give edge 1 from (-0.2, 0.3) to (0.2, 0.3).
            recs.EDX1R[1] = ((recs.CenterX) - (0.5 * recs.Width));
            recs.EDY1R[1] = ((recs.CenterY) + (0.5 * recs.Height));
            recs.EDZ1R[1] = TheZ;
            recs.EDX2R[1] = ((recs.CenterX) + (0.5 * recs.Width));
            recs.EDY2R[1] = ((recs.CenterY) + (0.5 * recs.Height));
            recs.EDZ2R[1] = TheZ;

            recs.EDX1R[2] = ((recs.CenterX) + (0.5 * recs.Width));
            recs.EDY1R[2] = ((recs.CenterY) + (0.5 * recs.Height));
            recs.EDZ1R[2] = TheZ;
            recs.EDX2R[2] = ((recs.CenterX) + (0.5 * recs.Width));
            recs.EDY2R[2] = ((recs.CenterY) - (0.5 * recs.Height));
            recs.EDZ2R[2] = TheZ;

            recs.EDX1R[3] = ((recs.CenterX) + (0.5 * recs.Width));
            recs.EDY1R[3] = ((recs.CenterY) - (0.5 * recs.Height));
            recs.EDZ1R[3] = TheZ;
            recs.EDX2R[3] = ((recs.CenterX) - (0.5 * recs.Width));
            recs.EDY2R[3] = ((recs.CenterY) - (0.5 * recs.Height));
            recs.EDZ2R[3] = TheZ;

            recs.EDX1R[4] = ((recs.CenterX) - (0.5 * recs.Width));
            recs.EDY1R[4] = ((recs.CenterY) - (0.5 * recs.Height));
            recs.EDZ1R[4] = TheZ;
            recs.EDX2R[4] = ((recs.CenterX) - (0.5 * recs.Width));
            recs.EDY2R[4] = ((recs.CenterY) + (0.5 * recs.Height));
            recs.EDZ2R[4] = TheZ;

            // i holds the last used BarG index and is incremented before each store, so the first
            // new bar lands at BarsNumber + 1. j and a are the next free MultiLineBarsG and
            // RecShapeG slots; all these arrays are filled from index 1.
            int i = Myglobals.BarsNumber;
            int j = Myglobals.RecBarsNumber + 1;
            int a = Myglobals.RecShapeNumber + 1;
            double BarX = 0, BarY = 0;
            double Distance = 0;
            int SelectedRecShape = a;
            // ApplyedToRecBars is written into each bar's InREC, so the rotation step can find
            // this group's bars by the index j.
            int ApplyedToRecBars = j;
            double TIEDR1 = TIEDR / 1000.0;
            double BarDR1 = BarDR / 1000.0;

            // The group lies on the tie centreline. Its size is the clear size inside the covers
            // less one tie diameter, which is the distance centre to centre of opposite tie legs.
            MultiLineBarsG MLBarsG = new MultiLineBarsG();
            MLBarsG.InRecShape = SelectedRecShape;
            MLBarsG.IsMain = 1;
            MLBarsG.StartDIR = 1;
            MLBarsG.EndDIR = 1;
            MLBarsG.Scale = simplifiedscale;
            MLBarsG.RotationAngle = (float)RotationAngle;
            // Example: WidthRec 0.4, covers of 0.04 on both sides and a tie of 0.01 after division
            // give 0.4 - 0.04 - 0.04 - 0.01 = 0.31.
            MLBarsG.Width = Convert.ToDouble(WidthRec - recs.EDCoverR[2] - recs.EDCoverR[4] - TIEDR1);
            MLBarsG.Height = Convert.ToDouble(HeightRec - recs.EDCoverR[1] - recs.EDCoverR[3] - TIEDR1);
            
            // The centre is measured from the top-left outer corner rather than taken from
            // CenterX, CenterY, so unequal covers shift the tie off centre. With the numbers above
            // and CenterX 0: -0.2 + 0.04 + 0.155 + 0.005 = 0, which is centred because both side
            // covers match.
            double centerX25 = ((recs.EDX1R[1]) + (recs.EDCoverR[4]) + (MLBarsG.Width / 2) + (TIEDR1 / 2));
            double centerY25 = ((recs.EDY1R[1]) - (recs.EDCoverR[1]) - (MLBarsG.Height / 2) - (TIEDR1 / 2));
            MLBarsG.CenterX = centerX25;
            MLBarsG.CenterY = centerY25;
            MLBarsG.CenterZ = TheZ;
            MLBarsG.TIEDR = TIEDR1;
            // All four corner bars use BarDRCorner. The edge bar spacing below subtracts half of
            // each corner diameter.
            MLBarsG.CORDR[1] = BarDRCorner / 1000.0;
            MLBarsG.CORDR[2] = BarDRCorner / 1000.0;
            MLBarsG.CORDR[3] = BarDRCorner / 1000.0;
            MLBarsG.CORDR[4] = BarDRCorner / 1000.0;

            double ED1Dis = 0;
            double ED2Dis = Convert.ToDouble(BarsDistance / 1000.0);
            double ED3Dis = 0;
            double ED4Dis = 0;
            double PointEnddis1 = 0, PointEnddis2 = 0, PointEnddis3 = 0, PointEnddis4 = 0;
            int BarsNumberED1 = 0, BarsNumberED2 = 0, BarsNumberED3 = 0, BarsNumberED4 = 0;

            // Counts the bars per edge from BarEDget[1..BarsNumberGet]. Entries outside 1 to 4 are
            // not counted and produce no bar.
            for (int m1 = 1; m1 <= BarsNumberGet; m1++)
            {
                if (BarEDget[m1] == 1) BarsNumberED1 += 1;
                if (BarEDget[m1] == 2) BarsNumberED2 += 1;
                if (BarEDget[m1] == 3) BarsNumberED3 += 1;
                if (BarEDget[m1] == 4) BarsNumberED4 += 1;
            }

            // An edge with no bars keeps a spacing of 0. Otherwise the spacing is the tie side
            // less two tie diameters, split into count + 1 gaps and rounded to three places.
            // Example: a 0.31 side, a 0.01 tie and two bars give 0.29 / 3 = 0.0967, stored as
            // 0.097. These values are only stored in EDDistance; the bar placement below computes
            // its own spacing.
            if (BarsNumberED1 != 0)
            {
                ED1Dis = MLBarsG.Width;
                PointEnddis1 = Math.Round(((ED1Dis - (2 * TIEDR1)) / (BarsNumberED1 + 1)), 3);
            }
            if (BarsNumberED2 != 0)
            {
                ED2Dis = MLBarsG.Height;
                PointEnddis2 = Math.Round(((ED2Dis - (2 * TIEDR1)) / (BarsNumberED2 + 1)), 3);
            }
            if (BarsNumberED3 != 0)
            {
                ED3Dis = MLBarsG.Width;
                PointEnddis3 = Math.Round(((ED3Dis - (2 * TIEDR1)) / (BarsNumberED3 + 1)), 3);
            }
            if (BarsNumberED4 != 0)
            {
                ED4Dis = MLBarsG.Height;
                PointEnddis4 = Math.Round(((ED4Dis - (2 * TIEDR1)) / (BarsNumberED4 + 1)), 3);
            }

            // Every edge gets the same bar diameter, BarDR.
            MLBarsG.EDDR[1] = BarDR1;
            MLBarsG.EDDistance[1] = PointEnddis1;
            MLBarsG.EDBarsNumbers[1] = BarsNumberED1;

            MLBarsG.EDDR[2] = BarDR1;
            MLBarsG.EDDistance[2] = PointEnddis2;
            MLBarsG.EDBarsNumbers[2] = BarsNumberED2;

            MLBarsG.EDDR[3] = BarDR1;
            MLBarsG.EDDistance[3] = PointEnddis3;
            MLBarsG.EDBarsNumbers[3] = BarsNumberED3;

            MLBarsG.EDDR[4] = BarDR1;
            MLBarsG.EDDistance[4] = PointEnddis4;
            MLBarsG.EDBarsNumbers[4] = BarsNumberED4;

            // length25 is one and a half tie diameters. It is the radius of each rounded tie
            // corner and also the amount cut from both ends of each straight tie side.
            double xx1 = MLBarsG.Width;
            double yy1 = MLBarsG.Height;
            double length25 = 1.5 * TIEDR1;
            // Points 1 to 4 are the tie centreline corners, clockwise from the top-left. Point 5
            // repeats point 1 to close the outline, which is why there are five points.
            MLBarsG.PointNumbers = 5;

            MLBarsG.PointXR[1] = centerX25 - (xx1 / 2);
            MLBarsG.PointYR[1] = centerY25 + (yy1 / 2);
            MLBarsG.PointZR[1] = TheZ;
            MLBarsG.PointXR[2] = centerX25 + (xx1 / 2);
            MLBarsG.PointYR[2] = centerY25 + (yy1 / 2);
            MLBarsG.PointZR[2] = TheZ;
            MLBarsG.PointXR[3] = centerX25 + (xx1 / 2);
            MLBarsG.PointYR[3] = centerY25 - (yy1 / 2);
            MLBarsG.PointZR[3] = TheZ;
            MLBarsG.PointXR[4] = centerX25 - (xx1 / 2);
            MLBarsG.PointYR[4] = centerY25 - (yy1 / 2);
            MLBarsG.PointZR[4] = TheZ;
            MLBarsG.PointXR[5] = MLBarsG.PointXR[1];
            MLBarsG.PointYR[5] = MLBarsG.PointYR[1];
            MLBarsG.PointZR[5] = TheZ;

            // Straight tie sides 1 to 4 follow the same clockwise order as the outline. Each is
            // shortened by length25 at both ends, so the corner arcs fill the gaps.
            MLBarsG.EDX1R[1] = MLBarsG.PointXR[1] + length25;
            MLBarsG.EDY1R[1] = MLBarsG.PointYR[1];
            MLBarsG.EDZ1R[1] = TheZ;
            MLBarsG.EDX2R[1] = MLBarsG.PointXR[2] - length25;
            MLBarsG.EDY2R[1] = MLBarsG.PointYR[2];
            MLBarsG.EDZ2R[1] = TheZ;

            MLBarsG.EDX1R[2] = MLBarsG.PointXR[2];
            MLBarsG.EDY1R[2] = MLBarsG.PointYR[2] - length25;
            MLBarsG.EDZ1R[2] = TheZ;
            MLBarsG.EDX2R[2] = MLBarsG.PointXR[3];
            MLBarsG.EDY2R[2] = MLBarsG.PointYR[3] + length25;
            MLBarsG.EDZ2R[2] = TheZ;

            MLBarsG.EDX1R[3] = MLBarsG.PointXR[3] - length25;
            MLBarsG.EDY1R[3] = MLBarsG.PointYR[3];
            MLBarsG.EDZ1R[3] = TheZ;
            MLBarsG.EDX2R[3] = MLBarsG.PointXR[4] + length25;
            MLBarsG.EDY2R[3] = MLBarsG.PointYR[4];
            MLBarsG.EDZ2R[3] = TheZ;

            MLBarsG.EDX1R[4] = MLBarsG.PointXR[4];
            MLBarsG.EDY1R[4] = MLBarsG.PointYR[4] + length25;
            MLBarsG.EDZ1R[4] = TheZ;
            MLBarsG.EDX2R[4] = MLBarsG.PointXR[1];
            MLBarsG.EDY2R[4] = MLBarsG.PointYR[1] - length25;
            MLBarsG.EDZ2R[4] = TheZ;

            // Each corner arc has radius length25, with its centre length25 in from both sides of
            // the corner, so the arc is tangent to the two shortened sides it joins. For example,
            // the corner 1 centre is at (PointXR[1] + length25, PointYR[1] - length25).
            MLBarsG.CornerDR[1] = length25;
            MLBarsG.CornerXR[1] = MLBarsG.EDX1R[1];
            MLBarsG.CornerYR[1] = MLBarsG.EDY2R[4];
            MLBarsG.CornerZR[1] = TheZ;
            MLBarsG.CornerDR[2] = length25;
            MLBarsG.CornerXR[2] = MLBarsG.EDX2R[1];
            MLBarsG.CornerYR[2] = MLBarsG.EDY1R[2];
            MLBarsG.CornerZR[2] = TheZ;
            MLBarsG.CornerDR[3] = length25;
            MLBarsG.CornerXR[3] = MLBarsG.EDX1R[3];
            MLBarsG.CornerYR[3] = MLBarsG.EDY2R[2];
            MLBarsG.CornerZR[3] = TheZ;
            MLBarsG.CornerDR[4] = length25;
            MLBarsG.CornerXR[4] = MLBarsG.EDX2R[3];
            MLBarsG.CornerYR[4] = MLBarsG.EDY1R[4];
            MLBarsG.CornerZR[4] = TheZ;

            // The hook legs are 0.05 long at 45 degrees.
            float EndAngle25 = 45, StartAngle25 = 45;
            float EndL25 = 0.05F, StartL25 = 0.05F;
            // AnyPoint25 picks the tie corner that carries the hook. It is fixed at 1 here, so
            // only the first of the four branches below runs; the other three put the hook at
            // corner 2, 3 or 4.
            int AnyPoint25 = 1;
            MLBarsG.AnyPoint = AnyPoint25;
            // Widening 0.05F to double gives about 0.0500000007; rounding to four places brings
            // the stored length back to 0.05.
            MLBarsG.StartL = Math.Round((double)StartL25, 4);
            MLBarsG.StartAngle = StartAngle25;
            MLBarsG.EndL = Math.Round((double)EndL25, 4);
            MLBarsG.EndAngle = EndAngle25;

            float EndPointX25 = 0, EndPointY25 = 0, StartPointX25 = 0, StartPointY25 = 0;
            float EndCornerAngle25 = 0, StartCornerAngle25 = 0;
            float TA25abs1 = 0, TA25abs2 = 0;
            double cornerx25 = 0, cornery25 = 0;

            // CornerAngle1 is an arc's start angle and CornerAngle2 its sweep, in degrees
            // counter-clockwise with y up: corner 2 spans 0 to 90, corner 3 spans 270 to 360 and
            // corner 4 spans 180 to 270. At the hook corner the sweep grows to 180 - 45 = 135, so
            // corner 1 runs from 90 to 225. An extra arc 5 on the same centre runs from 45 to 180,
            // forming the overlapping tie ends.
            if (AnyPoint25 == 1)
            {
                MLBarsG.CornerDR[5] = length25;
                MLBarsG.CornerXR[5] = MLBarsG.EDX1R[1];
                MLBarsG.CornerYR[5] = MLBarsG.EDY2R[4];
                MLBarsG.CornerZR[5] = TheZ;
                MLBarsG.CornerAngle1[1] = 90;
                MLBarsG.CornerAngle2[1] = 180 - StartAngle25;
                MLBarsG.CornerAngle1[2] = 0;
                MLBarsG.CornerAngle2[2] = 90;
                MLBarsG.CornerAngle1[3] = 270;
                MLBarsG.CornerAngle2[3] = 90;
                MLBarsG.CornerAngle1[4] = 180;
                MLBarsG.CornerAngle2[4] = 90;
                MLBarsG.CornerAngle1[5] = EndAngle25;
                MLBarsG.CornerAngle2[5] = 180 - EndAngle25;
                // The hook corner's start angle, sweep and centre are kept aside, so one shared
                // block below can build the first hook leg whichever branch ran.
                StartCornerAngle25 = MLBarsG.CornerAngle1[1];
                EndCornerAngle25 = MLBarsG.CornerAngle2[1];
                cornerx25 = MLBarsG.CornerXR[1];
                cornery25 = MLBarsG.CornerYR[1];
            }
            if (AnyPoint25 == 2)
            {
                MLBarsG.CornerDR[5] = length25;
                MLBarsG.CornerXR[5] = MLBarsG.EDX2R[1];
                MLBarsG.CornerYR[5] = MLBarsG.EDY1R[2];
                MLBarsG.CornerZR[5] = TheZ;
                MLBarsG.CornerAngle1[1] = 90;
                MLBarsG.CornerAngle2[1] = 90;
                MLBarsG.CornerAngle1[2] = 0;
                MLBarsG.CornerAngle2[2] = 180 - StartAngle25;
                MLBarsG.CornerAngle1[3] = 270;
                MLBarsG.CornerAngle2[3] = 90;
                MLBarsG.CornerAngle1[4] = 180;
                MLBarsG.CornerAngle2[4] = 90;
                MLBarsG.CornerAngle1[5] = 360 - (90 - EndAngle25);
                MLBarsG.CornerAngle2[5] = 90 - EndAngle25;
                StartCornerAngle25 = MLBarsG.CornerAngle1[2];
                EndCornerAngle25 = MLBarsG.CornerAngle2[2];
                cornerx25 = MLBarsG.CornerXR[2];
                cornery25 = MLBarsG.CornerYR[2];
            }
            if (AnyPoint25 == 3)
            {
                MLBarsG.CornerDR[5] = length25;
                MLBarsG.CornerXR[5] = MLBarsG.EDX1R[3];
                MLBarsG.CornerYR[5] = MLBarsG.EDY2R[2];
                MLBarsG.CornerZR[5] = TheZ;
                MLBarsG.CornerAngle1[1] = 90;
                MLBarsG.CornerAngle2[1] = 90;
                MLBarsG.CornerAngle1[2] = 0;
                MLBarsG.CornerAngle2[2] = 90;
                MLBarsG.CornerAngle1[3] = 270;
                MLBarsG.CornerAngle2[3] = 180 - StartAngle25;
                MLBarsG.CornerAngle1[4] = 180;
                MLBarsG.CornerAngle2[4] = 90;
                MLBarsG.CornerAngle1[5] = 180 + EndAngle25;
                MLBarsG.CornerAngle2[5] = 360 - (180 + EndAngle25);
                StartCornerAngle25 = MLBarsG.CornerAngle1[3];
                EndCornerAngle25 = MLBarsG.CornerAngle2[3];
                cornerx25 = MLBarsG.CornerXR[3];
                cornery25 = MLBarsG.CornerYR[3];
            }
            if (AnyPoint25 == 4)
            {
                MLBarsG.CornerDR[5] = length25;
                MLBarsG.CornerXR[5] = MLBarsG.EDX2R[3];
                MLBarsG.CornerYR[5] = MLBarsG.EDY1R[4];
                MLBarsG.CornerZR[5] = TheZ;
                MLBarsG.CornerAngle1[1] = 90;
                MLBarsG.CornerAngle2[1] = 90;
                MLBarsG.CornerAngle1[2] = 0;
                MLBarsG.CornerAngle2[2] = 90;
                MLBarsG.CornerAngle1[3] = 270;
                MLBarsG.CornerAngle2[3] = 90;
                MLBarsG.CornerAngle1[4] = 180;
                MLBarsG.CornerAngle2[4] = 180 - StartAngle25;
                MLBarsG.CornerAngle1[5] = 90 + EndAngle25;
                MLBarsG.CornerAngle2[5] = 180 - (90 + EndAngle25);
                StartCornerAngle25 = MLBarsG.CornerAngle1[4];
                EndCornerAngle25 = MLBarsG.CornerAngle2[4];
                cornerx25 = MLBarsG.CornerXR[4];
                cornery25 = MLBarsG.CornerYR[4];
            }

            // The first hook leg (segment 5) ends at the arc end, at angle start + sweep, and runs
            // a length of StartL back along the tangent. With the defaults: 90 + 135 = 225, so the
            // end point is the centre plus length25 * (cos 225, sin 225). Subtracting 90 gives
            // 135, and subtracting StartL * (cos 135, sin 135) moves 0.05 toward the lower right,
            // into the section.
            TA25abs1 = StartCornerAngle25 + EndCornerAngle25;
            // Of the four branches, only branch 3 reaches this: 270 + 135 = 405, which wraps to
            // 45.
            if (TA25abs1 > 360) TA25abs1 -= 360;
            EndPointX25 = (float)(cornerx25 + length25 * Math.Cos((TA25abs1 * Math.PI / 180.0)));
            EndPointY25 = (float)(cornery25 + length25 * Math.Sin((TA25abs1 * Math.PI / 180.0)));
            TA25abs1 -= 90;
            // Keeps the tangent angle non-negative; for example, branch 3 gives 45 - 90 = -45,
            // which becomes 315.
            if (TA25abs1 < 0) TA25abs1 += 360;
            TA25abs2 = TA25abs1;
            StartPointX25 = (float)(EndPointX25 - StartL25 * Math.Cos((TA25abs2 * Math.PI / 180.0)));
            StartPointY25 = (float)(EndPointY25 - StartL25 * Math.Sin((TA25abs2 * Math.PI / 180.0)));

            MLBarsG.EDX1R[5] = EndPointX25;
            MLBarsG.EDY1R[5] = EndPointY25;
            MLBarsG.EDZ1R[5] = TheZ;
            MLBarsG.EDX2R[5] = StartPointX25;
            MLBarsG.EDY2R[5] = StartPointY25;
            MLBarsG.EDZ2R[5] = TheZ;

            // The second hook leg (segment 6) starts at arc 5's start point, at its start angle
            // rather than at the end of the sweep. The leg runs EndL along the start angle plus 90
            // degrees. Example: a start of 45 puts the point at the centre plus length25 * (cos
            // 45, sin 45); 45 + 90 = 135, so this leg also heads 0.05 toward the lower right,
            // parallel to the first.
            StartCornerAngle25 = MLBarsG.CornerAngle1[5];
            EndCornerAngle25 = MLBarsG.CornerAngle2[5];
            cornerx25 = MLBarsG.CornerXR[5];
            cornery25 = MLBarsG.CornerYR[5];
            TA25abs1 = StartCornerAngle25 + EndCornerAngle25;
            if (TA25abs1 > 360) TA25abs1 -= 360;
            EndPointX25 = (float)(cornerx25 + length25 * Math.Cos((StartCornerAngle25 * Math.PI / 180.0)));
            EndPointY25 = (float)(cornery25 + length25 * Math.Sin((StartCornerAngle25 * Math.PI / 180.0)));
            StartCornerAngle25 += 90;
            // In branch 2 the start angle is 360 - 45 = 315, and adding 90 wraps it to 45.
            if (StartCornerAngle25 > 360) StartCornerAngle25 -= 360;
            StartPointX25 = (float)(EndPointX25 - EndL25 * Math.Cos((StartCornerAngle25 * Math.PI / 180.0)));
            StartPointY25 = (float)(EndPointY25 - EndL25 * Math.Sin((StartCornerAngle25 * Math.PI / 180.0)));

            MLBarsG.EDX1R[6] = EndPointX25;
            MLBarsG.EDY1R[6] = EndPointY25;
            MLBarsG.EDZ1R[6] = TheZ;
            MLBarsG.EDX2R[6] = StartPointX25;
            MLBarsG.EDY2R[6] = StartPointY25;
            MLBarsG.EDZ2R[6] = TheZ;

            // Places the edge bars between the corner bars. The loop visits edges 1 to 4 in order,
            // so BarG indices for edges 1, 2, 3 and 4 follow one another even though the blocks
            // are written in the order 1, 3, 2, 4.
            for (int z25 = 1; z25 <= 4; z25++)
            {
                if (z25 == 1)
                {
                    double dKorner1, dKorner2;
                    dKorner1 = (MLBarsG.CORDR[1]) / 2;
                    dKorner2 = (MLBarsG.CORDR[2]) / 2;
                    // The span runs between the centres of this edge's two corner bars. The tie
                    // side less one tie diameter gives the distance between the tie's inner faces,
                    // and taking off half of each corner diameter moves in to the corner bar
                    // centres. The span is split into count + 1 gaps, and n1 runs from 1 to the
                    // count, so both corner positions are left out. Example: 0.31 - 0.01 - 0.01 -
                    // 0.01 = 0.28, and three bars give gaps of 0.07.
                    Distance = (MLBarsG.Width) - (TIEDR1) - dKorner1 - dKorner2;
                    BarsNumberED1 = MLBarsG.EDBarsNumbers[z25];
                    BarDR1 = MLBarsG.EDDR[z25];
                    Distance = Distance / (BarsNumberED1 + 1);
                    // BarX starts at corner bar 1's centre x. BarY places the bar against the
                    // inner face of the top tie side.
                    BarX = ((MLBarsG.PointXR[1]) + (TIEDR1 / 2)) + dKorner1;
                    BarY = ((MLBarsG.PointYR[1]) - (TIEDR1 / 2) - (BarDR1 / 2));
                    for (int n1 = 1; n1 <= BarsNumberED1; n1++)
                    {
                        i += 1;
                        BarsG barg = new BarsG();
                        barg.Scale = simplifiedscale;
                        // Positions are rounded to three places; with the gaps above, the bars sit
                        // at corner 1's x plus 0.07, 0.14 and 0.21.
                        barg.XR = Math.Round(BarX + (n1 * Distance), 3);
                        barg.YR = Math.Round(BarY, 3);
                        barg.ZR = TheZ;
                        barg.DR = BarDR1;
                        barg.Selected = 0;
                        barg.InLine = 0;
                        // Type 3 marks an edge bar, with InED giving its edge number and Corner 0.
                        // The corner loop below uses Type 4.
                        barg.Type = 3;
                        barg.InED = z25;
                        barg.InREC = ApplyedToRecBars;
                        barg.Corner = 0;
                        barg.InCircle = 0;
                        ((MainForm)F).BarG[i] = barg;
                    }
                }
                if (z25 == 3)
                {
                    double dKorner1, dKorner2;
                    dKorner1 = (MLBarsG.CORDR[3]) / 2;
                    dKorner2 = (MLBarsG.CORDR[4]) / 2;
                    Distance = (MLBarsG.Width) - (TIEDR1) - dKorner1 - dKorner2;
                    BarsNumberED3 = MLBarsG.EDBarsNumbers[z25];
                    BarDR1 = MLBarsG.EDDR[z25];
                    Distance = Distance / (BarsNumberED3 + 1);
                    // Bottom-edge bars run left to right from the bottom-left corner bar (corner
                    // 4, whose half diameter is dKorner2), against the inner face of the bottom
                    // tie side.
                    BarX = ((MLBarsG.PointXR[4]) + (TIEDR1 / 2)) + dKorner2;
                    BarY = ((MLBarsG.PointYR[4]) + (TIEDR1 / 2) + (BarDR1 / 2));
                    for (int n1 = 1; n1 <= BarsNumberED3; n1++)
                    {
                        i += 1;
                        BarsG barg = new BarsG();
                        barg.Scale = simplifiedscale;
                        barg.XR = Math.Round(BarX + (n1 * Distance), 3);
                        barg.YR = Math.Round(BarY, 3);
                        barg.ZR = TheZ;
                        barg.DR = BarDR1;
                        barg.Selected = 0;
                        barg.InLine = 0;
                        barg.Type = 3;
                        barg.InED = z25;
                        barg.InREC = ApplyedToRecBars;
                        barg.Corner = 0;
                        barg.InCircle = 0;
                        ((MainForm)F).BarG[i] = barg;
                    }
                }
                if (z25 == 2)
                {
                    double dKorner1, dKorner2;
                    dKorner1 = (MLBarsG.CORDR[2]) / 2;
                    dKorner2 = (MLBarsG.CORDR[3]) / 2;
                    Distance = (MLBarsG.Height) - (TIEDR1) - dKorner1 - dKorner2;
                    BarsNumberED2 = MLBarsG.EDBarsNumbers[z25];
                    BarDR1 = MLBarsG.EDDR[z25];
                    Distance = Distance / (BarsNumberED2 + 1);
                    // Right-edge bars run bottom to top from the bottom-right corner bar (corner
                    // 3, dKorner2), against the inner face of the right tie side.
                    BarX = ((MLBarsG.PointXR[3]) - (TIEDR1 / 2) - (BarDR1 / 2));
                    BarY = ((MLBarsG.PointYR[3]) + (TIEDR1 / 2)) + dKorner2;
                    for (int n1 = 1; n1 <= BarsNumberED2; n1++)
                    {
                        i += 1;
                        BarsG barg = new BarsG();
                        barg.Scale = simplifiedscale;
                        barg.XR = Math.Round(BarX, 3);
                        barg.YR = Math.Round(BarY + (n1 * Distance), 3);
                        barg.ZR = TheZ;
                        barg.DR = BarDR1;
                        barg.Selected = 0;
                        barg.InLine = 0;
                        barg.Type = 3;
                        barg.InED = z25;
                        barg.InREC = ApplyedToRecBars;
                        barg.Corner = 0;
                        barg.InCircle = 0;
                        ((MainForm)F).BarG[i] = barg;
                    }
                }
                if (z25 == 4)
                {
                    double dKorner1, dKorner2;
                    dKorner1 = (MLBarsG.CORDR[4]) / 2;
                    dKorner2 = (MLBarsG.CORDR[1]) / 2;
                    Distance = (MLBarsG.Height) - (TIEDR1) - dKorner1 - dKorner2;
                    BarsNumberED4 = MLBarsG.EDBarsNumbers[z25];
                    BarDR1 = MLBarsG.EDDR[z25];
                    Distance = Distance / (BarsNumberED4 + 1);
                    // Left-edge bars run bottom to top from the bottom-left corner bar (corner 4,
                    // dKorner1), against the inner face of the left tie side.
                    BarX = ((MLBarsG.PointXR[4]) + (TIEDR1 / 2) + (BarDR1 / 2));
                    BarY = ((MLBarsG.PointYR[4]) + (TIEDR1 / 2)) + dKorner1;
                    for (int n1 = 1; n1 <= BarsNumberED4; n1++)
                    {
                        i += 1;
                        BarsG barg = new BarsG();
                        barg.Scale = simplifiedscale;
                        barg.XR = Math.Round(BarX, 3);
                        barg.YR = Math.Round(BarY + (n1 * Distance), 3);
                        barg.ZR = TheZ;
                        barg.DR = BarDR1;
                        barg.Selected = 0;
                        barg.InLine = 0;
                        barg.Type = 3;
                        barg.InED = z25;
                        barg.InREC = ApplyedToRecBars;
                        barg.Corner = 0;
                        barg.InCircle = 0;
                        ((MainForm)F).BarG[i] = barg;
                    }
                }
            }

            // Adds one corner bar per corner, numbered after all the edge bars. Each starts at an
            // outer corner of the section and steps inward by the cover, the tie diameter and half
            // the bar diameter, using the signs in b and c. Example: top-left (-0.2, 0.3), cover
            // 0.04, tie 0.01 and bar 0.02 give (-0.14, 0.24).
            for (int z25 = 1; z25 <= 4; z25++)
            {
                i += 1;
                BarsG barg = new BarsG();
                barg.Scale = simplifiedscale;
                // BarDR1 now holds the corner diameter, replacing the edge diameter it held during
                // the edge loop.
                BarDR1 = MLBarsG.CORDR[z25];
                
                if (z25 == 1)
                {
                    // Top-left corner: the x step uses the left cover and the y step the top
                    // cover.
                    barg.XR = Math.Round((recs.EDX1R[1] + (b[z25] * (BarDR1 / 2)) + (b[z25] * TIEDR1) + (b[z25] * recs.EDCoverR[4])), 3);
                    barg.YR = Math.Round((recs.EDY1R[1] + (c[z25] * (BarDR1 / 2)) + (c[z25] * TIEDR1) + (c[z25] * recs.EDCoverR[1])), 3);
                    barg.ZR = TheZ;
                }
                if (z25 == 2)
                {
                    // Top-right corner, the end of outline edge 1: uses the right and top covers.
                    barg.XR = Math.Round((recs.EDX2R[1] + (b[z25] * (BarDR1 / 2)) + (b[z25] * TIEDR1) + (b[z25] * recs.EDCoverR[2])), 3);
                    barg.YR = Math.Round((recs.EDY2R[1] + (c[z25] * (BarDR1 / 2)) + (c[z25] * TIEDR1) + (c[z25] * recs.EDCoverR[1])), 3);
                    barg.ZR = TheZ;
                }
                if (z25 == 3)
                {
                    // Bottom-right corner, the start of outline edge 3: uses the right and bottom
                    // covers.
                    barg.XR = Math.Round((recs.EDX1R[3] + (b[z25] * (BarDR1 / 2)) + (b[z25] * TIEDR1) + (b[z25] * recs.EDCoverR[2])), 3);
                    barg.YR = Math.Round((recs.EDY1R[3] + (c[z25] * (BarDR1 / 2)) + (c[z25] * TIEDR1) + (c[z25] * recs.EDCoverR[3])), 3);
                    barg.ZR = TheZ;
                }
                if (z25 == 4)
                {
                    // Bottom-left corner, the end of outline edge 3: uses the left and bottom
                    // covers.
                    barg.XR = Math.Round((recs.EDX2R[3] + (b[z25] * (BarDR1 / 2)) + (b[z25] * TIEDR1) + (b[z25] * recs.EDCoverR[4])), 3);
                    barg.YR = Math.Round((recs.EDY2R[3] + (c[z25] * (BarDR1 / 2)) + (c[z25] * TIEDR1) + (c[z25] * recs.EDCoverR[3])), 3);
                    barg.ZR = TheZ;
                }
                barg.DR = BarDR1;
                barg.Selected = 0;
                barg.InLine = 0;
                barg.Type = 4;
                barg.InED = 0;
                barg.InCircle = 0;
                barg.Corner = z25;
                barg.InREC = ApplyedToRecBars;
                ((MainForm)F).BarG[i] = barg;
            }

            ((MainForm)F).MultiLineBarsG[j] = MLBarsG;
            // The counters and the group slot are written before the rotation block, because it
            // builds its index lists from Myglobals.RecBarsNumber and Myglobals.BarsNumber and
            // reads MultiLineBarsG[j].
            Myglobals.BarsNumber = i;
            recs.ApplyedToRecBars = ApplyedToRecBars;
            Myglobals.RecBarsNumber = j;
            recs.RotationAngle = (float)RotationAngle;

            // With a zero angle, every coordinate stays as built. Otherwise each point is taken
            // relative to (CenterX, CenterY) and turned. The formulas with -RotationAngle reduce
            // to x cos θ - y sin θ and x sin θ + y cos θ, a counter-clockwise turn by
            // RotationAngle degrees. Example: 90 degrees takes the relative point (1, 0) to (0,
            // 1).
            if (RotationAngle != 0)
            {
                double TempX = 0, TempY = 0;
                // The factor that converts degrees to radians, π/180.
                double a24 = 0.017453292519943295;
                int elemcount = 5;
                // Sized elemcount + 2, so indices 1 to 6 fit, covering the four tie sides and the
                // two hook legs.
                double[] TX1 = new double[elemcount + 2], TY1 = new double[elemcount + 2];
                double[] TX2 = new double[elemcount + 2], TY2 = new double[elemcount + 2];
                double[] PTX1 = new double[elemcount + 2], PTY1 = new double[elemcount + 2];
                double[] CTX1 = new double[elemcount + 2], CTY1 = new double[elemcount + 2];

                // Only outline edges 1 to 4 are turned (m < 5).
                for (int m = 1; m < elemcount; m++)
                {
                    TX1[m] = recs.EDX1R[m] - CenterX;
                    TY1[m] = recs.EDY1R[m] - CenterY;
                    TX2[m] = recs.EDX2R[m] - CenterX;
                    TY2[m] = recs.EDY2R[m] - CenterY;
                }
                for (int m = 1; m < elemcount; m++)
                {
                    TempX = TX1[m] * Math.Cos(a24 * (-1 * RotationAngle)) + TY1[m] * Math.Sin(a24 * (-1 * RotationAngle));
                    TempY = -TX1[m] * Math.Sin(a24 * (-1 * RotationAngle)) + TY1[m] * Math.Cos(a24 * (-1 * RotationAngle));
                    TempX += CenterX; TempY += CenterY;
                    recs.EDX1R[m] = TempX; recs.EDY1R[m] = TempY; recs.EDZ1R[m] = TheZ;

                    TempX = TX2[m] * Math.Cos(a24 * (-1 * RotationAngle)) + TY2[m] * Math.Sin(a24 * (-1 * RotationAngle));
                    TempY = -TX2[m] * Math.Sin(a24 * (-1 * RotationAngle)) + TY2[m] * Math.Cos(a24 * (-1 * RotationAngle));
                    TempX += CenterX; TempY += CenterY;
                    recs.EDX2R[m] = TempX; recs.EDY2R[m] = TempY; recs.EDZ2R[m] = TheZ;
                }

                int[] indexes = new int[Myglobals.RecBarsNumber + 1];
                for (int y = 1; y <= Myglobals.RecBarsNumber; y++) indexes[y] = y;
                // Selects every stored group whose InRecShape is this shape, which includes the
                // group just stored at j.
                var works = indexes.Where(x => ((MainForm)F).MultiLineBarsG[x].InRecShape == SelectedRecShape).ToArray();

                for (int x = 0; x < works.Length; x++)
                {
                    int y = works[x];
                    // Indices 1 to 6 cover the sides, the hook legs, the outline points and the
                    // arc centres of each selected group.
                    for (int m = 1; m < elemcount + 2; m++)
                    {
                        TX1[m] = ((MainForm)F).MultiLineBarsG[y].EDX1R[m] - CenterX;
                        TY1[m] = ((MainForm)F).MultiLineBarsG[y].EDY1R[m] - CenterY;
                        TX2[m] = ((MainForm)F).MultiLineBarsG[y].EDX2R[m] - CenterX;
                        TY2[m] = ((MainForm)F).MultiLineBarsG[y].EDY2R[m] - CenterY;
                        PTX1[m] = ((MainForm)F).MultiLineBarsG[y].PointXR[m] - CenterX;
                        PTY1[m] = ((MainForm)F).MultiLineBarsG[y].PointYR[m] - CenterY;
                        CTX1[m] = ((MainForm)F).MultiLineBarsG[y].CornerXR[m] - CenterX;
                        CTY1[m] = ((MainForm)F).MultiLineBarsG[y].CornerYR[m] - CenterY;
                    }
                    for (int m = 1; m < elemcount + 2; m++)
                    {
                        TempX = TX1[m] * Math.Cos(a24 * (-1 * RotationAngle)) + TY1[m] * Math.Sin(a24 * (-1 * RotationAngle));
                        TempY = -TX1[m] * Math.Sin(a24 * (-1 * RotationAngle)) + TY1[m] * Math.Cos(a24 * (-1 * RotationAngle));
                        TempX += CenterX; TempY += CenterY;
                        ((MainForm)F).MultiLineBarsG[y].EDX1R[m] = TempX;
                        ((MainForm)F).MultiLineBarsG[y].EDY1R[m] = TempY;
                        ((MainForm)F).MultiLineBarsG[y].EDZ1R[m] = TheZ;

                        TempX = TX2[m] * Math.Cos(a24 * (-1 * RotationAngle)) + TY2[m] * Math.Sin(a24 * (-1 * RotationAngle));
                        TempY = -TX2[m] * Math.Sin(a24 * (-1 * RotationAngle)) + TY2[m] * Math.Cos(a24 * (-1 * RotationAngle));
                        TempX += CenterX; TempY += CenterY;
                        ((MainForm)F).MultiLineBarsG[y].EDX2R[m] = TempX;
                        ((MainForm)F).MultiLineBarsG[y].EDY2R[m] = TempY;
                        ((MainForm)F).MultiLineBarsG[y].EDZ2R[m] = TheZ;

                        TempX = PTX1[m] * Math.Cos(a24 * (-1 * RotationAngle)) + PTY1[m] * Math.Sin(a24 * (-1 * RotationAngle));
                        TempY = -PTX1[m] * Math.Sin(a24 * (-1 * RotationAngle)) + PTY1[m] * Math.Cos(a24 * (-1 * RotationAngle));
                        TempX += CenterX; TempY += CenterY;
                        ((MainForm)F).MultiLineBarsG[y].PointXR[m] = TempX;
                        ((MainForm)F).MultiLineBarsG[y].PointYR[m] = TempY;
                        ((MainForm)F).MultiLineBarsG[y].PointZR[m] = TheZ;

                        TempX = CTX1[m] * Math.Cos(a24 * (-1 * RotationAngle)) + CTY1[m] * Math.Sin(a24 * (-1 * RotationAngle));
                        TempY = -CTX1[m] * Math.Sin(a24 * (-1 * RotationAngle)) + CTY1[m] * Math.Cos(a24 * (-1 * RotationAngle));
                        TempX += CenterX; TempY += CenterY;
                        ((MainForm)F).MultiLineBarsG[y].CornerXR[m] = TempX;
                        ((MainForm)F).MultiLineBarsG[y].CornerYR[m] = TempY;
                        ((MainForm)F).MultiLineBarsG[y].CornerZR[m] = TheZ;

                        // Arc start angles turn with the shape while the sweeps stay the same. A
                        // result of 360 or more has 360 taken off once; for example, 270 + 120 =
                        // 390 becomes 30.
                        double Temp = Math.Round(((MainForm)F).MultiLineBarsG[y].CornerAngle1[m] + RotationAngle, 3);
                        if (Temp >= 360) Temp = Math.Round(Temp - 360.0, 3);
                        ((MainForm)F).MultiLineBarsG[y].CornerAngle1[m] = (float)Temp;
                    }

                    int[] indexes2 = new int[Myglobals.BarsNumber + 1];
                    for (int yy = 1; yy <= Myglobals.BarsNumber; yy++) indexes2[yy] = yy;
                    // Picks the bars whose InREC names this group. That covers the edge and corner
                    // bars placed above, since they all carry ApplyedToRecBars.
                    var works2 = indexes2.Where(yy => ((MainForm)F).BarG[yy].InREC == y).ToArray();

                    for (int xx = 0; xx < works2.Length; xx++)
                    {
                        int yy = works2[xx];
                        // TX1[1] and TY1[1] are reused as scratch for one bar at a time.
                        TX1[1] = ((MainForm)F).BarG[yy].XR - CenterX;
                        TY1[1] = ((MainForm)F).BarG[yy].YR - CenterY;
                        TempX = TX1[1] * Math.Cos(a24 * (-1 * RotationAngle)) + TY1[1] * Math.Sin(a24 * (-1 * RotationAngle));
                        TempY = -TX1[1] * Math.Sin(a24 * (-1 * RotationAngle)) + TY1[1] * Math.Cos(a24 * (-1 * RotationAngle));
                        // Rotated bar positions are rounded to four places, one more than at
                        // placement.
                        TempX += CenterX; TempY += CenterY;
                        ((MainForm)F).BarG[yy].XR = Math.Round(TempX, 4);
                        ((MainForm)F).BarG[yy].YR = Math.Round(TempY, 4);
                        ((MainForm)F).BarG[yy].ZR = TheZ;
                    }
                }
            }

            ((MainForm)F).RecShapeG[SelectedRecShape] = recs;
            // The outline is stored after the rotation, so RecShapeG holds the turned edges, and
            // the shape counter is advanced last.
            Myglobals.RecShapeNumber = a;
        }
    }
}
