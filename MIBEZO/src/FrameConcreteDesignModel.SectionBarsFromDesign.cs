/*
 * Builds one rectangular concrete section from the class's static design inputs and adds it to the
 * main form's drawing arrays. It lays out the outer rectangle, a closed tie loop with two hooked
 * ends, the edge bars listed in BarEDget, BarXRget and BarYRget, and four corner bars. All
 * geometry is first laid out unrotated around (CenterX, CenterY); if RotationAngle is nonzero, the
 * rectangle, each tie loop belonging to the new shape and each bar belonging to those loops are
 * then turned about that centre. New items are appended after the counts held in Myglobals, and
 * those counts are advanced so later calls append after them.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    internal partial class FrameConcreteDesignModel
    {
        
        /// <summary>
        /// Reads its inputs from static members of this class (sizes, covers, diameters, bar list,
        /// rotation), so they must be set before the call. Writes only into the main form's arrays
        /// and into Myglobals.
        /// </summary>
        public static void InsertFindReinforcementAamoodD()
        {
            // OpenForms finds the form by its Name. Every write below casts it to MainForm, so a
            // MainForm named "MainForm" must be open for those writes to succeed.
            Form F = Application.OpenForms["MainForm"];
            // CM1 and CM2 hold the x and y signs that point from each rectangle corner into the
            // section. Indices 1 to 4 are top-left, top-right, bottom-right and bottom-left; index
            // 0 is unused. Corner bars are pushed inward along these signs.
            int[] CM1 = new int[5];
            int[] CM2 = new int[5];
            CM1[1] = 1;
            CM2[1] = -1;
            CM1[2] = -1;
            CM2[2] = -1;
            CM1[3] = -1;
            CM2[3] = 1;
            CM1[4] = 1;
            CM2[4] = 1;
            // Every item created here gets scale 1.
            float sca = 1;
            // Width and Height are used as given, while covers, diameters and bar offsets are
            // divided by 1000. WidthRec and HeightRec must therefore already be in the divided
            // unit, since the tie size subtracts covers from them.
            RecShapesG tempmainrec = new RecShapesG();
            tempmainrec.Scale = sca;
            tempmainrec.Width = WidthRec;
            tempmainrec.Height = HeightRec;
            tempmainrec.CenterX = CenterX;
            tempmainrec.CenterY = CenterY;
            // Every Z coordinate in this method is TheZ, so the whole section lies in one plane.
            tempmainrec.CenterZ = TheZ;
            // Cover index matches edge index: 1 top, 2 right, 3 bottom, 4 left. The tie width
            // below subtracts covers 2 and 4, and its height subtracts covers 1 and 3.
            tempmainrec.EDCoverR[1] = EDCoverR[1] / 1000;
            tempmainrec.EDCoverR[2] = EDCoverR[2] / 1000;
            tempmainrec.EDCoverR[3] = EDCoverR[3] / 1000;
            tempmainrec.EDCoverR[4] = EDCoverR[4] / 1000;
            tempmainrec.HasReinforcment = 1;
            // Rectangle edges run clockwise from the top-left corner: 1 is the top from left to
            // right, 2 the right side going down, 3 the bottom from right to left, and 4 the left
            // side going up. The corner bars below depend on this numbering.
            tempmainrec.EDX1R[1] = tempmainrec.CenterX - tempmainrec.Width / 2;
            tempmainrec.EDY1R[1] = tempmainrec.CenterY + tempmainrec.Height / 2;
            tempmainrec.EDZ1R[1] = TheZ;
            tempmainrec.EDX2R[1] = tempmainrec.CenterX + tempmainrec.Width / 2;
            tempmainrec.EDY2R[1] = tempmainrec.CenterY + tempmainrec.Height / 2;
            tempmainrec.EDZ2R[1] = TheZ;
            tempmainrec.EDX1R[2] = tempmainrec.CenterX + tempmainrec.Width / 2;
            tempmainrec.EDY1R[2] = tempmainrec.CenterY + tempmainrec.Height / 2;
            tempmainrec.EDZ1R[2] = TheZ;
            tempmainrec.EDX2R[2] = tempmainrec.CenterX + tempmainrec.Width / 2;
            tempmainrec.EDY2R[2] = tempmainrec.CenterY - tempmainrec.Height / 2;
            tempmainrec.EDZ2R[2] = TheZ;
            tempmainrec.EDX1R[3] = tempmainrec.CenterX + tempmainrec.Width / 2;
            tempmainrec.EDY1R[3] = tempmainrec.CenterY - tempmainrec.Height / 2;
            tempmainrec.EDZ1R[3] = TheZ;
            tempmainrec.EDX2R[3] = tempmainrec.CenterX - tempmainrec.Width / 2;
            tempmainrec.EDY2R[3] = tempmainrec.CenterY - tempmainrec.Height / 2;
            tempmainrec.EDZ2R[3] = TheZ;
            tempmainrec.EDX1R[4] = tempmainrec.CenterX - tempmainrec.Width / 2;
            tempmainrec.EDY1R[4] = tempmainrec.CenterY - tempmainrec.Height / 2;
            tempmainrec.EDZ1R[4] = TheZ;
            tempmainrec.EDX2R[4] = tempmainrec.CenterX - tempmainrec.Width / 2;
            tempmainrec.EDY2R[4] = tempmainrec.CenterY + tempmainrec.Height / 2;
            tempmainrec.EDZ2R[4] = TheZ;
            // New bars go to BarG from BarsNumber+1 upward, the tie loop to MultiLineBarsG[o] and
            // the rectangle to RecShapeG[n]. The global counts are only advanced near the end.
            int barsindex = Myglobals.BarsNumber;
            int o = Myglobals.RecBarsNumber + 1;
            int n = Myglobals.RecShapeNumber + 1;
            int SelectedRecShape = n;
            int i = o;
            // bardr is the tie diameter and dr1 the edge bar diameter, both divided by 1000 like
            // the covers.
            double bardr = TIEDR / 1000;
            double dr1 = BarDR / 1000;
            MultiLineBarsG tempmultilines = new MultiLineBarsG();
            tempmultilines.InRecShape = SelectedRecShape;
            tempmultilines.IsMain = 1;
            tempmultilines.StartDIR = 1;
            tempmultilines.EndDIR = 1;
            tempmultilines.Scale = sca;
            tempmultilines.RotationAngle = (float)RotationAngle;
            // The tie centreline is inset from each face by the cover plus half a tie diameter, so
            // each loop side loses both covers and one full tie diameter. Example: WidthRec 0.4,
            // side covers 40 and 40 and TIEDR 10 give bardr 0.01 and Width 0.4 - 0.04 - 0.04 -
            // 0.01 = 0.31.
            tempmultilines.Width = WidthRec - tempmainrec.EDCoverR[2] - tempmainrec.EDCoverR[4] - bardr;
            tempmultilines.Height = HeightRec - tempmainrec.EDCoverR[1] - tempmainrec.EDCoverR[3] - bardr;
            // With the example values, centerx = left + 0.04 + 0.155 + 0.005 = left + 0.2. That is
            // the rectangle centre when opposite covers are equal, and offset from it when they
            // differ.
            double centerx = tempmainrec.EDX1R[1] + tempmainrec.EDCoverR[4] + tempmultilines.Width / 2 + bardr / 2;
            double centery = tempmainrec.EDY1R[1] - tempmainrec.EDCoverR[1] - tempmultilines.Height / 2 - bardr / 2;
            tempmultilines.CenterX = centerx;
            tempmultilines.CenterY = centery;
            tempmultilines.CenterZ = TheZ;
            tempmultilines.TIEDR = bardr;
            // All four corner bars use the same diameter, BarDRCorner / 1000.
            tempmultilines.CORDR[1] = BarDRCorner / 1000;
            tempmultilines.CORDR[2] = BarDRCorner / 1000;
            tempmultilines.CORDR[3] = BarDRCorner / 1000;
            tempmultilines.CORDR[4] = BarDRCorner / 1000;
            //FIND EDS
            double dist = 0;
            double distance0 = BarsDistance / 1000;
            double dis1ed1 = 0;
            double dis1ed2 = 0;
            double dis1ed3 = 0;
            double dis1ed4 = 0;
            var defbardr1ed1 = 0;
            var defbardr1ed2 = 0;
            var defbardr1ed3 = 0;
            var defbardr1ed4 = 0;
            // Counts the edge bars on each edge. A bar whose edge number is outside 1 to 4 is
            // neither counted here nor placed below.
            for (int i1 = 1; i1 <= BarsNumberGet; i1++)
            {
                if (BarEDget[i1] == 1) defbardr1ed1 = defbardr1ed1 + 1;
                if (BarEDget[i1] == 2) defbardr1ed2 = defbardr1ed2 + 1;
                if (BarEDget[i1] == 3) defbardr1ed3 = defbardr1ed3 + 1;
                if (BarEDget[i1] == 4) defbardr1ed4 = defbardr1ed4 + 1;
            }
            // Spacing on an edge is the loop side minus two tie diameters, split into count + 1
            // gaps and rounded to 3 places. Edges 1 and 3 use the width, edges 2 and 4 the height.
            // Example: Width 0.31, bardr 0.01 and two bars give (0.31 - 0.02) / 3 = 0.0967, stored
            // as 0.097. An edge with no bars keeps spacing 0.
            if (defbardr1ed1 != 0)
            {
                dist = tempmultilines.Width;
                dis1ed1 = System.Math.Round((dist - 2 * bardr) / (defbardr1ed1 + 1), 3);
            }
            if (defbardr1ed2 != 0)
            {
                dist = tempmultilines.Height;
                dis1ed2 = System.Math.Round((dist - 2 * bardr) / (defbardr1ed2 + 1), 3);
            }
            if (defbardr1ed3 != 0)
            {
                dist = tempmultilines.Width;
                dis1ed3 = System.Math.Round((dist - 2 * bardr) / (defbardr1ed3 + 1), 3);
            }
            if (defbardr1ed4 != 0)
            {
                dist = tempmultilines.Height;
                dis1ed4 = System.Math.Round((dist - 2 * bardr) / (defbardr1ed4 + 1), 3);
            }
            // Diameters, spacings and counts are only recorded on the tie. The edge bar positions
            // below come from BarXRget and BarYRget, not from these spacings.
            tempmultilines.EDDR[1] = dr1;
            tempmultilines.EDDistance[1] = dis1ed1;
            tempmultilines.EDBarsNumbers[1] = defbardr1ed1;
            tempmultilines.EDDR[2] = dr1;
            tempmultilines.EDDistance[2] = dis1ed2;
            tempmultilines.EDBarsNumbers[2] = defbardr1ed2;
            tempmultilines.EDDR[3] = dr1;
            tempmultilines.EDDistance[3] = dis1ed3;
            tempmultilines.EDBarsNumbers[3] = defbardr1ed3;
            tempmultilines.EDDR[4] = dr1;
            tempmultilines.EDDistance[4] = dis1ed4;
            tempmultilines.EDBarsNumbers[4] = defbardr1ed4;
            double mywidth = 0;
            double myheight = 0;
            // Bend radius of the tie corners is 1.5 tie diameters; cos and sin are scaled by it
            // below. Each straight tie side stops this far short of the loop corners.
            double cornerdr = 1.5 * bardr;
            // Points 1 to 4 are the loop corners clockwise from top-left. Point 5 repeats point 1
            // to close the polyline.
            tempmultilines.PointNumbers = 5;
            mywidth = tempmultilines.Width;
            myheight = tempmultilines.Height;
            tempmultilines.PointXR[1] = centerx - mywidth / 2;
            tempmultilines.PointYR[1] = centery + myheight / 2;
            tempmultilines.PointZR[1] = TheZ;
            tempmultilines.PointXR[2] = centerx + mywidth / 2;
            tempmultilines.PointYR[2] = centery + myheight / 2;
            tempmultilines.PointZR[2] = TheZ;
            tempmultilines.PointXR[3] = centerx + mywidth / 2;
            tempmultilines.PointYR[3] = centery - myheight / 2;
            tempmultilines.PointZR[3] = TheZ;
            tempmultilines.PointXR[4] = centerx - mywidth / 2;
            tempmultilines.PointYR[4] = centery - myheight / 2;
            tempmultilines.PointZR[4] = TheZ;
            tempmultilines.PointXR[5] = tempmultilines.PointXR[1];
            tempmultilines.PointYR[5] = tempmultilines.PointYR[1];
            tempmultilines.PointZR[5] = TheZ;
            // Straight segments 1 to 4 follow the rectangle's edge order, each trimmed by cornerdr
            // at both ends so the corner arcs can join them.
            tempmultilines.EDX1R[1] = tempmultilines.PointXR[1] + cornerdr;
            tempmultilines.EDY1R[1] = tempmultilines.PointYR[1];
            tempmultilines.EDZ1R[1] = TheZ;
            tempmultilines.EDX2R[1] = tempmultilines.PointXR[2] - cornerdr;
            tempmultilines.EDY2R[1] = tempmultilines.PointYR[2];
            tempmultilines.EDZ2R[1] = TheZ;
            tempmultilines.EDX1R[2] = tempmultilines.PointXR[2];
            tempmultilines.EDY1R[2] = tempmultilines.PointYR[2] - cornerdr;
            tempmultilines.EDZ1R[2] = TheZ;
            tempmultilines.EDX2R[2] = tempmultilines.PointXR[3];
            tempmultilines.EDY2R[2] = tempmultilines.PointYR[3] + cornerdr;
            tempmultilines.EDZ2R[2] = TheZ;
            tempmultilines.EDX1R[3] = tempmultilines.PointXR[3] - cornerdr;
            tempmultilines.EDY1R[3] = tempmultilines.PointYR[3];
            tempmultilines.EDZ1R[3] = TheZ;
            tempmultilines.EDX2R[3] = tempmultilines.PointXR[4] + cornerdr;
            tempmultilines.EDY2R[3] = tempmultilines.PointYR[4];
            tempmultilines.EDZ2R[3] = TheZ;
            tempmultilines.EDX1R[4] = tempmultilines.PointXR[4];
            tempmultilines.EDY1R[4] = tempmultilines.PointYR[4] + cornerdr;
            tempmultilines.EDZ1R[4] = TheZ;
            tempmultilines.EDX2R[4] = tempmultilines.PointXR[1];
            tempmultilines.EDY2R[4] = tempmultilines.PointYR[1] - cornerdr;
            tempmultilines.EDZ2R[4] = TheZ;
            // Each arc centre sits cornerdr inside its loop corner on both axes, for example
            // corner 1 at (P1.x + cornerdr, P1.y - cornerdr). It is read from the trimmed segment
            // ends, so the arc of radius cornerdr touches both adjoining sides at their ends.
            tempmultilines.CornerDR[1] = cornerdr;
            tempmultilines.CornerXR[1] = tempmultilines.EDX1R[1];
            tempmultilines.CornerYR[1] = tempmultilines.EDY2R[4];
            tempmultilines.CornerZR[1] = TheZ;
            tempmultilines.CornerDR[2] = cornerdr;
            tempmultilines.CornerXR[2] = tempmultilines.EDX2R[1];
            tempmultilines.CornerYR[2] = tempmultilines.EDY1R[2];
            tempmultilines.CornerZR[2] = TheZ;
            tempmultilines.CornerDR[3] = cornerdr;
            tempmultilines.CornerXR[3] = tempmultilines.EDX1R[3];
            tempmultilines.CornerYR[3] = tempmultilines.EDY2R[2];
            tempmultilines.CornerZR[3] = TheZ;
            tempmultilines.CornerDR[4] = cornerdr;
            tempmultilines.CornerXR[4] = tempmultilines.EDX2R[3];
            tempmultilines.CornerYR[4] = tempmultilines.EDY1R[4];
            tempmultilines.CornerZR[4] = TheZ;
            // Both hooks bend at 45 degrees and have straight legs of length 0.05. That length is
            // used without the division by 1000 applied to the diameters.
            float sangle = 45;
            float eangle = 45;
            float sl = 0.05f;
            float el = 0.05f;
            // sele picks the loop corner where the tie closes with two hooks. It is set to 1 here,
            // so the hooks go at the top-left corner.
            int sele = 1;
            tempmultilines.AnyPoint = sele;
            tempmultilines.StartL = System.Math.Round(sl, 4);
            tempmultilines.StartAngle = sangle;
            tempmultilines.EndL = System.Math.Round(el, 4);
            tempmultilines.EndAngle = eangle;
            float newxr = 0;
            float newyr = 0;
            float newxr2 = 0;
            float newyr2 = 0;
            float ANGLE1 = 0;
            float ANGLE2 = 0;
            double xx = 0;
            double yy = 0;
            // CornerAngle1 is an arc's start angle and CornerAngle2 its counterclockwise sweep in
            // degrees; the hook code adds them to get the arc's end. Plain corners sweep 90, so
            // corner 1 would run from 90 to 180. The hooked corner sweeps 180 - sangle instead,
            // giving 90 to 225. Arc 5, centred at the same point, runs from 45 to 180 and overlaps
            // it.
            if (sele == 1)
            {
                tempmultilines.CornerDR[5] = cornerdr;
                tempmultilines.CornerXR[5] = tempmultilines.EDX1R[1];
                tempmultilines.CornerYR[5] = tempmultilines.EDY2R[4];
                tempmultilines.CornerZR[5] = TheZ;
                tempmultilines.CornerAngle1[1] = 90;
                tempmultilines.CornerAngle2[1] = 180 - sangle;
                tempmultilines.CornerAngle1[2] = 0;
                tempmultilines.CornerAngle2[2] = 90;
                tempmultilines.CornerAngle1[3] = 270;
                tempmultilines.CornerAngle2[3] = 90;
                tempmultilines.CornerAngle1[4] = 180;
                tempmultilines.CornerAngle2[4] = 90;
                tempmultilines.CornerAngle1[5] = eangle;
                tempmultilines.CornerAngle2[5] = 180 - eangle;
                ANGLE1 = tempmultilines.CornerAngle1[1];
                ANGLE2 = tempmultilines.CornerAngle2[1];
                xx = tempmultilines.CornerXR[1];
                yy = tempmultilines.CornerYR[1];
            }
            // Values 2, 3 and 4 follow the same pattern for the top-right, bottom-right and
            // bottom-left corners. That corner's sweep becomes 180 - sangle, arc 5 is centred on
            // it, and its angles and centre feed the first hook.
            if (sele == 2)
            {
                tempmultilines.CornerDR[5] = cornerdr;
                tempmultilines.CornerXR[5] = tempmultilines.EDX2R[1];
                tempmultilines.CornerYR[5] = tempmultilines.EDY1R[2];
                tempmultilines.CornerZR[5] = TheZ;
                tempmultilines.CornerAngle1[1] = 90;
                tempmultilines.CornerAngle2[1] = 90;
                tempmultilines.CornerAngle1[2] = 0;
                tempmultilines.CornerAngle2[2] = 180 - sangle;
                tempmultilines.CornerAngle1[3] = 270;
                tempmultilines.CornerAngle2[3] = 90;
                tempmultilines.CornerAngle1[4] = 180;
                tempmultilines.CornerAngle2[4] = 90;
                // Arc 5's start angle turns with the chosen corner: 360 - (90 - 45) = 315 for
                // corner 2, 180 + 45 = 225 for corner 3 and 90 + 45 = 135 for corner 4.
                tempmultilines.CornerAngle1[5] = 360 - (90 - eangle);
                tempmultilines.CornerAngle2[5] = 90 - eangle;
                ANGLE1 = tempmultilines.CornerAngle1[2];
                ANGLE2 = tempmultilines.CornerAngle2[2];
                xx = tempmultilines.CornerXR[2];
                yy = tempmultilines.CornerYR[2];
            }
            if (sele == 3)
            {
                tempmultilines.CornerDR[5] = cornerdr;
                tempmultilines.CornerXR[5] = tempmultilines.EDX1R[3];
                tempmultilines.CornerYR[5] = tempmultilines.EDY2R[2];
                tempmultilines.CornerZR[5] = TheZ;
                tempmultilines.CornerAngle1[1] = 90;
                tempmultilines.CornerAngle2[1] = 90;
                tempmultilines.CornerAngle1[2] = 0;
                tempmultilines.CornerAngle2[2] = 90;
                tempmultilines.CornerAngle1[3] = 270;
                tempmultilines.CornerAngle2[3] = 180 - sangle;
                tempmultilines.CornerAngle1[4] = 180;
                tempmultilines.CornerAngle2[4] = 90;
                tempmultilines.CornerAngle1[5] = 180 + eangle;
                tempmultilines.CornerAngle2[5] = 360 - (180 + eangle);
                ANGLE1 = tempmultilines.CornerAngle1[3];
                ANGLE2 = tempmultilines.CornerAngle2[3];
                xx = tempmultilines.CornerXR[3];
                yy = tempmultilines.CornerYR[3];
            }
            if (sele == 4)
            {
                tempmultilines.CornerDR[5] = cornerdr;
                tempmultilines.CornerXR[5] = tempmultilines.EDX2R[3];
                tempmultilines.CornerYR[5] = tempmultilines.EDY1R[4];
                tempmultilines.CornerZR[5] = TheZ;
                tempmultilines.CornerAngle1[1] = 90;
                tempmultilines.CornerAngle2[1] = 90;
                tempmultilines.CornerAngle1[2] = 0;
                tempmultilines.CornerAngle2[2] = 90;
                tempmultilines.CornerAngle1[3] = 270;
                tempmultilines.CornerAngle2[3] = 90;
                tempmultilines.CornerAngle1[4] = 180;
                tempmultilines.CornerAngle2[4] = 180 - sangle;
                tempmultilines.CornerAngle1[5] = 90 + eangle;
                tempmultilines.CornerAngle2[5] = 180 - (90 + eangle);
                ANGLE1 = tempmultilines.CornerAngle1[4];
                ANGLE2 = tempmultilines.CornerAngle2[4];
                xx = tempmultilines.CornerXR[4];
                yy = tempmultilines.CornerYR[4];
            }
            // First hook, segment 5, starts where the hooked corner's arc ends and runs a leg of
            // length sl along the arc's onward direction. With these values the end angle is 90 +
            // 135 = 225, so the hook starts at centre + cornerdr * (-0.707, -0.707). The leg angle
            // is 225 - 90 = 135, and subtracting sl * (cos 135, sin 135) moves the end by about
            // (+0.035, -0.035), into the section.
            float sumang = ANGLE1 + ANGLE2;
            if (sumang > 360) sumang = sumang - 360;
            newxr = (float)(xx + cornerdr * System.Math.Cos(sumang * Math.PI / 180));
            newyr = (float)(yy + cornerdr * System.Math.Sin(sumang * Math.PI / 180));
            sumang = sumang - 90;
            if (sumang < 0) sumang = sumang + 360;
            newxr2 = (float)(newxr - sl * System.Math.Cos(sumang * Math.PI / 180));
            newyr2 = (float)(newyr - sl * System.Math.Sin(sumang * Math.PI / 180));
            tempmultilines.EDX1R[5] = newxr;
            tempmultilines.EDY1R[5] = newyr;
            tempmultilines.EDZ1R[5] = TheZ;
            tempmultilines.EDX2R[5] = newxr2;
            tempmultilines.EDY2R[5] = newyr2;
            tempmultilines.EDZ2R[5] = TheZ;
            // Second hook, segment 6, starts at the start of arc 5. At 45 degrees that is centre +
            // cornerdr * (0.707, 0.707). ANGLE1 + 90 = 135, and subtracting el * (cos 135, sin
            // 135) again moves the end by about (+0.035, -0.035), so both hook legs are parallel.
            ANGLE1 = tempmultilines.CornerAngle1[5];
            ANGLE2 = tempmultilines.CornerAngle2[5];
            xx = tempmultilines.CornerXR[5];
            yy = tempmultilines.CornerYR[5];
            sumang = ANGLE1 + ANGLE2;
            if (sumang > 360) sumang = sumang - 360;
            newxr = (float)(xx + cornerdr * System.Math.Cos(ANGLE1 * Math.PI / 180));
            newyr = (float)(yy + cornerdr * System.Math.Sin(ANGLE1 * Math.PI / 180));
            ANGLE1 = ANGLE1 + 90;
            if (ANGLE1 > 360) ANGLE1 = ANGLE1 - 360;
            newxr2 = (float)(newxr - el * System.Math.Cos(ANGLE1 * Math.PI / 180));
            newyr2 = (float)(newyr - el * System.Math.Sin(ANGLE1 * Math.PI / 180));
            tempmultilines.EDX1R[6] = newxr;
            tempmultilines.EDY1R[6] = newyr;
            tempmultilines.EDZ1R[6] = TheZ;
            tempmultilines.EDX2R[6] = newxr2;
            tempmultilines.EDY2R[6] = newyr2;
            tempmultilines.EDZ2R[6] = TheZ;
            double bardr2 = TIEDR / 1000;
            // Edge bars are placed edge by edge, so BarG holds them grouped by edge 1 to 4, and
            // within an edge in input order. Their offsets are divided by 1000 and added to the
            // tie loop centre, not the rectangle centre. InREC ties each bar to loop o, which is
            // how the rotation step finds them.
            for (int jj = 1; jj <= 4; jj++)
            {
                for (int k = 1; k <= BarsNumberGet; k++)
                {
                    if (BarEDget[k] == jj)
                    {
                        barsindex = barsindex + 1;
                        BarsG tempbars = new BarsG();
                        tempbars.Scale = sca;
                        tempbars.XR = centerx + BarXRget[k] / 1000;
                        tempbars.YR = centery + BarYRget[k] / 1000;
                        tempbars.ZR = TheZ;
                        tempbars.DR = dr1;
                        tempbars.Selected = 0;
                        tempbars.InLine = 0;
                        tempbars.Type = 3;
                        tempbars.InED = jj;
                        tempbars.InREC = o;
                        tempbars.Corner = 0;
                        tempbars.InCircle = 0;
                        ((MainForm)F).BarG[barsindex] = tempbars;
                    }
                }
            }
            // Four corner bars, one per rectangle corner. Each is pushed inward along CM1 and CM2
            // by half the corner bar diameter plus one tie diameter plus the cover of the two
            // faces meeting there. Example: corner 1 with covers 40, TIEDR 10 and BarDRCorner 20
            // sits 0.01 + 0.01 + 0.04 = 0.06 right of and below the top-left corner, rounded to 3
            // places.
            for (int jj = 1; jj <= 4; jj++)
            {
                barsindex = barsindex + 1;
                BarsG tempbars = new BarsG();
                tempbars.Scale = sca;
                bardr2 = tempmultilines.CORDR[jj];
                if (jj == 1)
                {
                    tempbars.XR = System.Math.Round(tempmainrec.EDX1R[1] + CM1[jj] * (bardr2 / 2) + CM1[jj] * bardr + CM1[jj] * tempmainrec.EDCoverR[4], 3);
                    tempbars.YR = System.Math.Round(tempmainrec.EDY1R[1] + CM2[jj] * (bardr2 / 2) + CM2[jj] * bardr + CM2[jj] * tempmainrec.EDCoverR[1], 3);
                    tempbars.ZR = TheZ;
                }
                if (jj == 2)
                {
                    tempbars.XR = System.Math.Round(tempmainrec.EDX2R[1] + CM1[jj] * (bardr2 / 2) + CM1[jj] * bardr + CM1[jj] * tempmainrec.EDCoverR[2], 3);
                    tempbars.YR = System.Math.Round(tempmainrec.EDY2R[1] + CM2[jj] * (bardr2 / 2) + CM2[jj] * bardr + CM2[jj] * tempmainrec.EDCoverR[1], 3);
                    tempbars.ZR = TheZ;
                }
                if (jj == 3)
                {
                    // Corner 3 is the bottom-right corner, the start of edge 3. Corner 4 is the
                    // bottom-left, the end of edge 3. Each uses the covers of the two faces
                    // meeting there.
                    tempbars.XR = System.Math.Round(tempmainrec.EDX1R[3] + CM1[jj] * (bardr2 / 2) + CM1[jj] * bardr + CM1[jj] * tempmainrec.EDCoverR[2], 3);
                    tempbars.YR = System.Math.Round(tempmainrec.EDY1R[3] + CM2[jj] * (bardr2 / 2) + CM2[jj] * bardr + CM2[jj] * tempmainrec.EDCoverR[3], 3);
                    tempbars.ZR = TheZ;
                }
                if (jj == 4)
                {
                    tempbars.XR = System.Math.Round(tempmainrec.EDX2R[3] + CM1[jj] * (bardr2 / 2) + CM1[jj] * bardr + CM1[jj] * tempmainrec.EDCoverR[4], 3);
                    tempbars.YR = System.Math.Round(tempmainrec.EDY2R[3] + CM2[jj] * (bardr2 / 2) + CM2[jj] * bardr + CM2[jj] * tempmainrec.EDCoverR[3], 3);
                    tempbars.ZR = TheZ;
                }
                tempbars.DR = bardr2;
                tempbars.Selected = 0;
                tempbars.InLine = 0;
                // Type 4 with Corner set marks corner bars. Edge bars above use Type 3 with InED
                // set and Corner 0.
                tempbars.Type = 4;
                tempbars.InED = 0;
                tempbars.InCircle = 0;
                tempbars.Corner = jj;
                tempbars.InREC = o;
                ((MainForm)F).BarG[barsindex] = tempbars;
            }
            ((MainForm)F).MultiLineBarsG[o] = tempmultilines;
            // Counts are advanced before the rotation step, so its scans over 1 to RecBarsNumber
            // and 1 to BarsNumber include the loop and bars just added.
            Myglobals.BarsNumber = barsindex;
            // Links the rectangle to tie loop o; i was set equal to o at the start.
            tempmainrec.ApplyedToRecBars = i;
            Myglobals.RecBarsNumber = o;
            tempmainrec.RotationAngle = (float)RotationAngle;
            //CHANGE THE ROTATION ANGLE
            if (RotationAngle != 0)
            {
                //NEW MAINREC POS
                double xrr = 0;
                double yrr = 0;
                // Zrr converts degrees to radians.
                double Zrr = Math.PI / 180;
                int mynum2 = 5;
                double[] tempx1red = new double[mynum2 + 2];
                double[] tempy1red = new double[mynum2 + 2];
                double[] tempx2red = new double[mynum2 + 2];
                double[] tempy2red = new double[mynum2 + 2];
                double[] tempxpoint = new double[mynum2 + 2];
                double[] tempypoint = new double[mynum2 + 2];
                double[] tempxcorner = new double[mynum2 + 2];
                double[] tempycorner = new double[mynum2 + 2];
                // All offsets from the centre are taken first and rotated in a second loop. The
                // rectangle only has edges 1 to 4, so indices run from 1 up to 4.
                for (int y = 1; y < mynum2; y++)
                {
                    tempx1red[y] = tempmainrec.EDX1R[y] - CenterX;
                    tempy1red[y] = tempmainrec.EDY1R[y] - CenterY;
                    tempx2red[y] = tempmainrec.EDX2R[y] - CenterX;
                    tempy2red[y] = tempmainrec.EDY2R[y] - CenterY;
                }
                for (int y = 1; y < mynum2; y++)
                {
                    // With t = -RotationAngle these formulas expand to x cos a - y sin a and x sin
                    // a + y cos a, where a = RotationAngle: a counterclockwise turn by a degrees.
                    // Example: a = 90 turns the offset (1, 0) into (0, 1) before the centre is
                    // added back.
                    xrr = tempx1red[y] * System.Math.Cos(Zrr * (-1 * RotationAngle)) + tempy1red[y] * System.Math.Sin(Zrr * (-1 * RotationAngle));
                    yrr = -tempx1red[y] * System.Math.Sin(Zrr * (-1 * RotationAngle)) + tempy1red[y] * System.Math.Cos(Zrr * (-1 * RotationAngle));
                    xrr = xrr + CenterX;
                    yrr = yrr + CenterY;
                    tempmainrec.EDX1R[y] = xrr;
                    tempmainrec.EDY1R[y] = yrr;
                    tempmainrec.EDZ1R[y] = TheZ;
                    xrr = tempx2red[y] * System.Math.Cos(Zrr * (-1 * RotationAngle)) + tempy2red[y] * System.Math.Sin(Zrr * (-1 * RotationAngle));
                    yrr = -tempx2red[y] * System.Math.Sin(Zrr * (-1 * RotationAngle)) + tempy2red[y] * System.Math.Cos(Zrr * (-1 * RotationAngle));
                    xrr = xrr + CenterX;
                    yrr = yrr + CenterY;
                    tempmainrec.EDX2R[y] = xrr;
                    tempmainrec.EDY2R[y] = yrr;
                    tempmainrec.EDZ2R[y] = TheZ;
                }
                // Finds each tie loop whose InRecShape is the new shape n, including the one just
                // stored at o. The scan reads every MultiLineBarsG slot from 1 to RecBarsNumber,
                // so each of those slots must hold an object.
                int[] myar = new int[Myglobals.RecBarsNumber + 1];
                for (int x = 1; x <= Myglobals.RecBarsNumber; x++) myar[x] = x;
                int[] newarr = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(myar, x => ((MainForm)F).MultiLineBarsG[x].InRecShape == SelectedRecShape));
                int arnum = newarr.Length;
                for (int c = 0; c < arnum; c++)
                {
                    int ii = newarr[c];
                    // Indices 1 to 6 cover the six segments: four sides plus two hooks. Points and
                    // corner arcs in slot 6 are turned by the same loop.
                    for (int y = 1; y < mynum2 + 2; y++)
                    {
                        tempx1red[y] = ((MainForm)F).MultiLineBarsG[ii].EDX1R[y] - CenterX;
                        tempy1red[y] = ((MainForm)F).MultiLineBarsG[ii].EDY1R[y] - CenterY;
                        tempx2red[y] = ((MainForm)F).MultiLineBarsG[ii].EDX2R[y] - CenterX;
                        tempy2red[y] = ((MainForm)F).MultiLineBarsG[ii].EDY2R[y] - CenterY;
                        tempxpoint[y] = ((MainForm)F).MultiLineBarsG[ii].PointXR[y] - CenterX;
                        tempypoint[y] = ((MainForm)F).MultiLineBarsG[ii].PointYR[y] - CenterY;
                        tempxcorner[y] = ((MainForm)F).MultiLineBarsG[ii].CornerXR[y] - CenterX;
                        tempycorner[y] = ((MainForm)F).MultiLineBarsG[ii].CornerYR[y] - CenterY;
                    }
                    for (int y = 1; y < mynum2 + 2; y++)
                    {
                        xrr = tempx1red[y] * System.Math.Cos(Zrr * (-1 * RotationAngle)) + tempy1red[y] * System.Math.Sin(Zrr * (-1 * RotationAngle));
                        yrr = -tempx1red[y] * System.Math.Sin(Zrr * (-1 * RotationAngle)) + tempy1red[y] * System.Math.Cos(Zrr * (-1 * RotationAngle));
                        xrr = xrr + CenterX;
                        yrr = yrr + CenterY;
                        ((MainForm)F).MultiLineBarsG[ii].EDX1R[y] = xrr;
                        ((MainForm)F).MultiLineBarsG[ii].EDY1R[y] = yrr;
                        ((MainForm)F).MultiLineBarsG[ii].EDZ1R[y] = TheZ;
                        xrr = tempx2red[y] * System.Math.Cos(Zrr * (-1 * RotationAngle)) + tempy2red[y] * System.Math.Sin(Zrr * (-1 * RotationAngle));
                        yrr = -tempx2red[y] * System.Math.Sin(Zrr * (-1 * RotationAngle)) + tempy2red[y] * System.Math.Cos(Zrr * (-1 * RotationAngle));
                        xrr = xrr + CenterX;
                        yrr = yrr + CenterY;
                        ((MainForm)F).MultiLineBarsG[ii].EDX2R[y] = xrr;
                        ((MainForm)F).MultiLineBarsG[ii].EDY2R[y] = yrr;
                        ((MainForm)F).MultiLineBarsG[ii].EDZ2R[y] = TheZ;
                        xrr = tempxpoint[y] * System.Math.Cos(Zrr * (-1 * RotationAngle)) + tempypoint[y] * System.Math.Sin(Zrr * (-1 * RotationAngle));
                        yrr = -tempxpoint[y] * System.Math.Sin(Zrr * (-1 * RotationAngle)) + tempypoint[y] * System.Math.Cos(Zrr * (-1 * RotationAngle));
                        xrr = xrr + CenterX;
                        yrr = yrr + CenterY;
                        ((MainForm)F).MultiLineBarsG[ii].PointXR[y] = xrr;
                        ((MainForm)F).MultiLineBarsG[ii].PointYR[y] = yrr;
                        ((MainForm)F).MultiLineBarsG[ii].PointZR[y] = TheZ;
                        xrr = tempxcorner[y] * System.Math.Cos(Zrr * (-1 * RotationAngle)) + tempycorner[y] * System.Math.Sin(Zrr * (-1 * RotationAngle));
                        yrr = -tempxcorner[y] * System.Math.Sin(Zrr * (-1 * RotationAngle)) + tempycorner[y] * System.Math.Cos(Zrr * (-1 * RotationAngle));
                        xrr = xrr + CenterX;
                        yrr = yrr + CenterY;
                        ((MainForm)F).MultiLineBarsG[ii].CornerXR[y] = xrr;
                        ((MainForm)F).MultiLineBarsG[ii].CornerYR[y] = yrr;
                        ((MainForm)F).MultiLineBarsG[ii].CornerZR[y] = TheZ;
                        // Arc start angles turn with the geometry, while the sweeps in
                        // CornerAngle2 stay unchanged. The result is rounded to 3 places and
                        // reduced once when it reaches 360. Example: start 315 with RotationAngle
                        // 90 gives 405, stored as 45.
                        double newang = System.Math.Round(((MainForm)F).MultiLineBarsG[ii].CornerAngle1[y] + RotationAngle, 3);
                        if (newang >= 360) newang = System.Math.Round(newang - 360, 3);
                        ((MainForm)F).MultiLineBarsG[ii].CornerAngle1[y] = (float)newang;
                    }
                    // Bars are found by InREC equal to the loop index, so the edge and corner bars
                    // placed above move with their loop. The rotated coordinates are rounded to 4
                    // places.
                    int[] barsearch = new int[Myglobals.BarsNumber + 1];
                    for (int xa = 1; xa <= Myglobals.BarsNumber; xa++) barsearch[xa] = xa;
                    int[] newbar = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(barsearch, xa => ((MainForm)F).BarG[xa].InREC == ii));
                    int barsnum = newbar.Length;
                    for (int j = 0; j < barsnum; j++)
                    {
                        int myi = newbar[j];
                        double xr = ((MainForm)F).BarG[myi].XR - CenterX;
                        double yr = ((MainForm)F).BarG[myi].YR - CenterY;
                        xrr = xr * System.Math.Cos(Zrr * (-1 * RotationAngle)) + yr * System.Math.Sin(Zrr * (-1 * RotationAngle));
                        yrr = -xr * System.Math.Sin(Zrr * (-1 * RotationAngle)) + yr * System.Math.Cos(Zrr * (-1 * RotationAngle));
                        xrr = xrr + CenterX;
                        yrr = yrr + CenterY;
                        ((MainForm)F).BarG[myi].XR = System.Math.Round(xrr, 4);
                        ((MainForm)F).BarG[myi].YR = System.Math.Round(yrr, 4);
                        ((MainForm)F).BarG[myi].ZR = TheZ;
                    }
                }
            }
            ((MainForm)F).RecShapeG[SelectedRecShape] = tempmainrec;
            // The shape count advances last. The rectangle was written to slot n just above, after
            // its edges were rotated.
            Myglobals.RecShapeNumber = n;
        }
    }
}
