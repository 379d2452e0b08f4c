/*
 * Builds the default reinforcement drawing for rectangular column sections at the selected story.
 * InsertElements scans the analysis frames and keeps members that have a nonzero reinforcement
 * distance, the same X and Y at both joints, and a second joint on the story level. For each, it
 * copies the section data into the class's static fields and then calls InsertFindReinforcement or
 * InsertDefaultReinforcement. InsertDefaultReinforcement reads those fields to create one concrete
 * outline, one closed tie path with two hooks, and longitudinal edge and corner bars. It writes
 * them into MainForm's RecShapeG, MultiLineBarsG and BarG arrays at the next indices counted in
 * Myglobals, then turns them about the column center when the frame has a nonzero rotation angle.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using static MIBEZO.MainForm;

namespace MIBEZO
{
    partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Lays out one rectangular section from the static fields WidthRec, HeightRec, CenterX,
        /// CenterY, TheZ, EDCoverR, TIEDR, BarDR, BarDRCorner, EDBarsNumbers and RotationAngle, so
        /// all of them must be set first, as InsertElements does. Cover, tie and bar sizes are
        /// divided by 1000, while WidthRec and HeightRec are used unchanged. New objects go after
        /// the current Myglobals counts, and those counts are advanced so the next call appends
        /// after them.
        /// </summary>
        public static void InsertDefaultReinforcement()
        {

            // The main form is looked up by its name, and every store below casts and dereferences
            // it, so a form named MainForm must be open.
            Form F = Application.OpenForms["MainForm"];

            // Inward step sign for each corner, with index 0 unused: corner 1 (top-left) steps +x
            // and -y, corner 2 (top-right) -x and -y, corner 3 (bottom-right) -x and +y, and
            // corner 4 (bottom-left) +x and +y. The corner-bar loop multiplies its offsets by
            // these signs to move from an outer outline corner into the section.
            int[] rdx = new int[5];
            int[] rdy = new int[5];
            rdx[1] = 1;  rdy[1] = -1;
            rdx[2] = -1; rdy[2] = -1;
            rdx[3] = -1; rdy[3] = 1;
            rdx[4] = 1;  rdy[4] = 1;

            // Scale written onto every object created here; it is fixed at 1.
            float ReinSca = 1;

            #region RecShapeG
            // Concrete outline centered on (CenterX, CenterY) at level TheZ.
            RecShapesG TmpRecShapeGRC = new RecShapesG();
            TmpRecShapeGRC.Scale = ReinSca;
            TmpRecShapeGRC.Width = WidthRec;
            TmpRecShapeGRC.Height = HeightRec;
            TmpRecShapeGRC.CenterX = CenterX;
            TmpRecShapeGRC.CenterY = CenterY;
            TmpRecShapeGRC.CenterZ = TheZ;
            // The covers are divided by 1000 here, and every later step reads these scaled values
            // rather than the raw EDCoverR. Index k is the cover for edge k: 1 top, 2 right, 3
            // bottom, 4 left.
            TmpRecShapeGRC.EDCoverR[1] = EDCoverR[1] / 1000;
            TmpRecShapeGRC.EDCoverR[2] = EDCoverR[2] / 1000;
            TmpRecShapeGRC.EDCoverR[3] = EDCoverR[3] / 1000;
            TmpRecShapeGRC.EDCoverR[4] = EDCoverR[4] / 1000;
            TmpRecShapeGRC.HasReinforcment = 1;
            // Taking Y as increasing upward, edge 1 runs along the top from the top-left corner to
            // the top-right corner. Each edge starts where the previous one ended, so the start of
            // edge k is the outline corner later used for corner bar k.
            TmpRecShapeGRC.EDX1R[1] = TmpRecShapeGRC.CenterX - (TmpRecShapeGRC.Width / 2);
            TmpRecShapeGRC.EDY1R[1] = TmpRecShapeGRC.CenterY + (TmpRecShapeGRC.Height / 2);
            TmpRecShapeGRC.EDZ1R[1] = TheZ;
            TmpRecShapeGRC.EDX2R[1] = TmpRecShapeGRC.CenterX + (TmpRecShapeGRC.Width / 2);
            TmpRecShapeGRC.EDY2R[1] = TmpRecShapeGRC.CenterY + (TmpRecShapeGRC.Height / 2);
            TmpRecShapeGRC.EDZ2R[1] = TheZ;
            // Edge 2 runs down the right side, from top-right to bottom-right.
            TmpRecShapeGRC.EDX1R[2] = TmpRecShapeGRC.CenterX + (TmpRecShapeGRC.Width / 2);
            TmpRecShapeGRC.EDY1R[2] = TmpRecShapeGRC.CenterY + (TmpRecShapeGRC.Height / 2);
            TmpRecShapeGRC.EDZ1R[2] = TheZ;
            TmpRecShapeGRC.EDX2R[2] = TmpRecShapeGRC.CenterX + (TmpRecShapeGRC.Width / 2);
            TmpRecShapeGRC.EDY2R[2] = TmpRecShapeGRC.CenterY - (TmpRecShapeGRC.Height / 2);
            TmpRecShapeGRC.EDZ2R[2] = TheZ;
            // Edge 3 runs along the bottom, from right to left.
            TmpRecShapeGRC.EDX1R[3] = TmpRecShapeGRC.CenterX + (TmpRecShapeGRC.Width / 2);
            TmpRecShapeGRC.EDY1R[3] = TmpRecShapeGRC.CenterY - (TmpRecShapeGRC.Height / 2);
            TmpRecShapeGRC.EDZ1R[3] = TheZ;
            TmpRecShapeGRC.EDX2R[3] = TmpRecShapeGRC.CenterX - (TmpRecShapeGRC.Width / 2);
            TmpRecShapeGRC.EDY2R[3] = TmpRecShapeGRC.CenterY - (TmpRecShapeGRC.Height / 2);
            TmpRecShapeGRC.EDZ2R[3] = TheZ;
            // Edge 4 runs up the left side back to the top-left corner, closing the loop.
            TmpRecShapeGRC.EDX1R[4] = TmpRecShapeGRC.CenterX - (TmpRecShapeGRC.Width / 2);
            TmpRecShapeGRC.EDY1R[4] = TmpRecShapeGRC.CenterY - (TmpRecShapeGRC.Height / 2);
            TmpRecShapeGRC.EDZ1R[4] = TheZ;
            TmpRecShapeGRC.EDX2R[4] = TmpRecShapeGRC.CenterX - (TmpRecShapeGRC.Width / 2);
            TmpRecShapeGRC.EDY2R[4] = TmpRecShapeGRC.CenterY + (TmpRecShapeGRC.Height / 2);
            TmpRecShapeGRC.EDZ2R[4] = TheZ;
            #endregion

            #region Define Reinforcement
            // These are the counts before this call. New items take the indices after them, so the
            // arrays fill contiguously from index 1 once InsertElements has reset the counts.
            int Old_For_BarsObject_BarsG_CovergenceEnd = Myglobals.BarsNumber; //old member count before new one  
            int Old_For_MultiLineBarsG_CovergenceEnd = Myglobals.RecBarsNumber; //old member count before new one  
            int Old_For_RecShapeG_CovergenceEnd = Myglobals.RecShapeNumber; //old member count before new one  
            #endregion

            #region define Rec
            double BarsX;
            double BarsY;
            // Running bar index. It is incremented before each store, so the first new bar lands
            // at the old count + 1.
            int MyBarsNumber = Old_For_BarsObject_BarsG_CovergenceEnd;
            int InEDZNumber = 0;
            double NewD_In_EDZ;

            // The new outline and the new tie group each take the next index in their own arrays.
            // The tie group records SelectedRecShape and each bar records SelectTheRecNumber, and
            // the rotation step later uses exactly these links to find them.
            int SelectedRecShape = Old_For_RecShapeG_CovergenceEnd + 1;

            int SelectTheRecNumber = Old_For_MultiLineBarsG_CovergenceEnd + 1;

            // Tie and longitudinal bar diameters are divided by 1000 like the covers; for example,
            // TIEDR 10 gives TieD 0.01.
            double TieD = TIEDR / 1000;

            double CurveBarD = BarDR / 1000;

            #region 1
            // The closed tie path: straight edges 1 to 4 joined by corner arcs, plus two hook legs
            // stored as edges 5 and 6.
            MultiLineBarsG TmpMultiLineBarsG = new MultiLineBarsG();
            {
                TmpMultiLineBarsG.InRecShape = SelectedRecShape;
                TmpMultiLineBarsG.IsMain = 1;
                TmpMultiLineBarsG.StartDIR = 1;
                TmpMultiLineBarsG.EndDIR = 1;

                TmpMultiLineBarsG.Scale = ReinSca;

                //Beton rotate angle
                TmpMultiLineBarsG.RotationAngle = (float)RotationAngle;

                // The tie is measured along its centerline, so each side loses its cover plus half
                // a tie diameter, and two opposite sides together lose both covers and one full
                // TieD. Example: WidthRec 0.4, covers 0.025 and TieD 0.01 give Width 0.4 - 0.025 -
                // 0.025 - 0.01 = 0.34.
                TmpMultiLineBarsG.Width = WidthRec - TmpRecShapeGRC.EDCoverR[2]- TmpRecShapeGRC.EDCoverR[4] - TieD;
                TmpMultiLineBarsG.Height = HeightRec - TmpRecShapeGRC.EDCoverR[1] - TmpRecShapeGRC.EDCoverR[3] - TieD;

                // Center of the tie rectangle. X is the left outline edge plus the left cover,
                // half the tie width and half a tie diameter; Y mirrors this from the top edge.
                // With equal covers this lands on the outline center: in the example, CenterX -
                // 0.2 + 0.025 + 0.17 + 0.005 = CenterX. yTmp2 holds the X value and yTmp holds the
                // Y value.
                double yTmp2 = TmpRecShapeGRC.EDX1R[1] + TmpRecShapeGRC.EDCoverR[4] + TmpMultiLineBarsG.Width / 2 + TieD / 2;
                double yTmp = TmpRecShapeGRC.EDY1R[1] - TmpRecShapeGRC.EDCoverR[1] - TmpMultiLineBarsG.Height / 2 - TieD / 2;

                TmpMultiLineBarsG.CenterX = yTmp2;
                TmpMultiLineBarsG.CenterY = yTmp;
                TmpMultiLineBarsG.CenterZ = TheZ;

                TmpMultiLineBarsG.TIEDR = TieD;

                // All four corner bars get the same diameter, BarDRCorner divided by 1000.
                TmpMultiLineBarsG.CORDR[1] = BarDRCorner / 1000;
                TmpMultiLineBarsG.CORDR[2] = BarDRCorner / 1000;
                TmpMultiLineBarsG.CORDR[3] = BarDRCorner / 1000;
                TmpMultiLineBarsG.CORDR[4] = BarDRCorner / 1000;

                double ytotbardis = 0;
                double Bardis = BarsDistance / 1000;
                double barGap1 = 0;
                double barGap2 = 0;
                double barGap3 = 0;
                double barGap4 = 0;

                int BarsNumber1 = 0
                    , BarsNumber2 = 0
                    , BarsNumber3 = 0
                    , BarsNumber4 = 0;

                //Calculate bar gaps for all 4 edges
                for (int i = 1; i <= 4; i++)
                {
                    // Nominal spacing for each edge: the edge length minus two tie diameters,
                    // divided into (bar count + 1) gaps and rounded to 3 decimals. Edges 1 and 3
                    // use the tie width and edges 2 and 4 its height. Example: Width 0.34, TieD
                    // 0.01 and 3 bars give (0.34 - 0.02) / 4 = 0.08.
                    if (i == 1)
                    {
                        ytotbardis = TmpMultiLineBarsG.Width;
                        BarsNumber1 = EDBarsNumbers[i];
                        barGap1 = Math.Round((ytotbardis - 2 * TieD) / (BarsNumber1 + 1), 3);
                    }
                    if (i == 2)
                    {
                        ytotbardis = TmpMultiLineBarsG.Height;
                        BarsNumber2 = EDBarsNumbers[i];
                        barGap2 = Math.Round((ytotbardis - 2 * TieD) / (BarsNumber2 + 1), 3);
                    }
                    if (i == 3)
                    {
                        ytotbardis = TmpMultiLineBarsG.Width;
                        BarsNumber3 = EDBarsNumbers[i];
                        barGap3 = Math.Round((ytotbardis - 2 * TieD) / (BarsNumber3 + 1), 3);
                    }
                    if (i == 4)
                    {
                        ytotbardis = TmpMultiLineBarsG.Height;
                        BarsNumber4 = EDBarsNumbers[i];
                        barGap4 = Math.Round((ytotbardis - 2 * TieD) / (BarsNumber4 + 1), 3);
                    }
                }

                // These spacings are only stored on the group. The bar placement below works out
                // its own spacing from the corner bar sizes and does not read EDDistance.
                TmpMultiLineBarsG.EDDR[1] = CurveBarD;
                TmpMultiLineBarsG.EDDistance[1] = barGap1;
                TmpMultiLineBarsG.EDBarsNumbers[1] = BarsNumber1;

                TmpMultiLineBarsG.EDDR[2] = CurveBarD;
                TmpMultiLineBarsG.EDDistance[2] = barGap2;
                TmpMultiLineBarsG.EDBarsNumbers[2] = BarsNumber2;

                TmpMultiLineBarsG.EDDR[3] = CurveBarD;
                TmpMultiLineBarsG.EDDistance[3] = barGap3;
                TmpMultiLineBarsG.EDBarsNumbers[3] = BarsNumber3;

                TmpMultiLineBarsG.EDDR[4] = CurveBarD;
                TmpMultiLineBarsG.EDDistance[4] = barGap4;
                TmpMultiLineBarsG.EDBarsNumbers[4] = BarsNumber4;

                double wdh = TmpMultiLineBarsG.Width;
                double hgh = TmpMultiLineBarsG.Height;
                // Arc radius at each tie corner, equal to 1.5 tie diameters; TieD 0.01 gives
                // 0.015. The straight edges stop bigD short of each rectangle corner, and the arcs
                // and hooks are centered bigD inside it.
                double bigD = 1.5 * TieD;

                #region point
                // The five points trace the tie rectangle clockwise in plan: top-left, top-right,
                // bottom-right, bottom-left, and then point 5, which repeats point 1 to close the
                // shape.
                TmpMultiLineBarsG.PointNumbers = 5;
                TmpMultiLineBarsG.PointXR[1] = (yTmp2 - wdh / 2);
                TmpMultiLineBarsG.PointYR[1] = (yTmp + hgh / 2);
                TmpMultiLineBarsG.PointZR[1] = TheZ;
                TmpMultiLineBarsG.PointXR[2] = (yTmp2 + wdh / 2);
                TmpMultiLineBarsG.PointYR[2] = (yTmp + hgh / 2);
                TmpMultiLineBarsG.PointZR[2] = TheZ;
                TmpMultiLineBarsG.PointXR[3] = (yTmp2 + wdh / 2);
                TmpMultiLineBarsG.PointYR[3] = (yTmp - hgh / 2);
                TmpMultiLineBarsG.PointZR[3] = TheZ;
                TmpMultiLineBarsG.PointXR[4] = (yTmp2 - wdh / 2);
                TmpMultiLineBarsG.PointYR[4] = (yTmp - hgh / 2);
                TmpMultiLineBarsG.PointZR[4] = TheZ;
                TmpMultiLineBarsG.PointXR[5] = TmpMultiLineBarsG.PointXR[1];
                TmpMultiLineBarsG.PointYR[5] = TmpMultiLineBarsG.PointYR[1];
                TmpMultiLineBarsG.PointZR[5] = TheZ;
                #endregion

                #region ed
                // Each straight edge follows one side of the point rectangle but is trimmed by
                // bigD at both ends, leaving the corners free for arcs. Example: with bigD 0.015
                // and the top side running from x = -0.17 to 0.17 about the center, edge 1 runs
                // from -0.155 to 0.155.
                TmpMultiLineBarsG.EDX1R[1] = TmpMultiLineBarsG.PointXR[1] + bigD;
                TmpMultiLineBarsG.EDY1R[1] = TmpMultiLineBarsG.PointYR[1];
                TmpMultiLineBarsG.EDZ1R[1] = TheZ;
                TmpMultiLineBarsG.EDX2R[1] = TmpMultiLineBarsG.PointXR[2] - bigD;
                TmpMultiLineBarsG.EDY2R[1] = TmpMultiLineBarsG.PointYR[2];
                TmpMultiLineBarsG.EDZ2R[1] = TheZ;
                TmpMultiLineBarsG.EDX1R[2] = TmpMultiLineBarsG.PointXR[2];
                TmpMultiLineBarsG.EDY1R[2] = TmpMultiLineBarsG.PointYR[2] - bigD;
                TmpMultiLineBarsG.EDZ1R[2] = TheZ;
                TmpMultiLineBarsG.EDX2R[2] = TmpMultiLineBarsG.PointXR[3];
                TmpMultiLineBarsG.EDY2R[2] = TmpMultiLineBarsG.PointYR[3] + bigD;
                TmpMultiLineBarsG.EDZ2R[2] = TheZ;
                TmpMultiLineBarsG.EDX1R[3] = TmpMultiLineBarsG.PointXR[3] - bigD;
                TmpMultiLineBarsG.EDY1R[3] = TmpMultiLineBarsG.PointYR[3];
                TmpMultiLineBarsG.EDZ1R[3] = TheZ;
                TmpMultiLineBarsG.EDX2R[3] = TmpMultiLineBarsG.PointXR[4] + bigD;
                TmpMultiLineBarsG.EDY2R[3] = TmpMultiLineBarsG.PointYR[4];
                TmpMultiLineBarsG.EDZ2R[3] = TheZ;
                TmpMultiLineBarsG.EDX1R[4] = TmpMultiLineBarsG.PointXR[4];
                TmpMultiLineBarsG.EDY1R[4] = TmpMultiLineBarsG.PointYR[4] + bigD;
                TmpMultiLineBarsG.EDZ1R[4] = TheZ;
                TmpMultiLineBarsG.EDX2R[4] = TmpMultiLineBarsG.PointXR[1];
                TmpMultiLineBarsG.EDY2R[4] = TmpMultiLineBarsG.PointYR[1] - bigD;
                TmpMultiLineBarsG.EDZ2R[4] = TheZ;
                #endregion

                #region corner
                // The center of corner arc k sits bigD inside rectangle corner k in both
                // directions. Its X and Y are taken from the trimmed ends of the two edges that
                // meet at that corner.
                TmpMultiLineBarsG.CornerDR[1] = bigD;
                TmpMultiLineBarsG.CornerXR[1] = TmpMultiLineBarsG.EDX1R[1];
                TmpMultiLineBarsG.CornerYR[1] = TmpMultiLineBarsG.EDY2R[4];
                TmpMultiLineBarsG.CornerZR[1] = TheZ;
                TmpMultiLineBarsG.CornerDR[2] = bigD;
                TmpMultiLineBarsG.CornerXR[2] = TmpMultiLineBarsG.EDX2R[1];
                TmpMultiLineBarsG.CornerYR[2] = TmpMultiLineBarsG.EDY1R[2];
                TmpMultiLineBarsG.CornerZR[2] = TheZ;
                TmpMultiLineBarsG.CornerDR[3] = bigD;
                TmpMultiLineBarsG.CornerXR[3] = TmpMultiLineBarsG.EDX1R[3];
                TmpMultiLineBarsG.CornerYR[3] = TmpMultiLineBarsG.EDY2R[2];
                TmpMultiLineBarsG.CornerZR[3] = TheZ;
                TmpMultiLineBarsG.CornerDR[4] = bigD;
                TmpMultiLineBarsG.CornerXR[4] = TmpMultiLineBarsG.EDX2R[3];
                TmpMultiLineBarsG.CornerYR[4] = TmpMultiLineBarsG.EDY1R[4];
                TmpMultiLineBarsG.CornerZR[4] = TheZ;
                #endregion

                #region Curve
                // Hook settings: a 45-degree hook angle at both ends, a hook leg 0.05 long at each
                // end, and AnyPoint 1, which places both hooks at corner 1.
                float StartAngle_ = 45;
                float EndAngle_ = 45;
                float StartL_ = 0.05f;
                float EndL_ = 0.05f;
                int AnyPoint_ = 1;
                TmpMultiLineBarsG.AnyPoint = AnyPoint_;
                // Rounding to 4 digits turns the float 0.05f into the double 0.05 for storage.
                TmpMultiLineBarsG.StartL = Math.Round(StartL_, 4);
                TmpMultiLineBarsG.StartAngle = StartAngle_;
                TmpMultiLineBarsG.EndL = Math.Round(EndL_, 4);
                TmpMultiLineBarsG.EndAngle = EndAngle_;

                #region STEP1
                float x1 = 0;
                float y1 = 0;
                float x2 = 0;
                float y2 = 0;
                float xx3 = 0;
                float yy3 = 0;
                double TmpX = 0;
                double TmpY = 0;
                double CornerX = 0;
                double CornerY = 0;
                float CornerAngle1 = 0;
                float CornerAngle2 = 0;
                #endregion

                // With AnyPoint_ fixed at 1, this branch is the one taken. Corner k gets a start
                // angle in CornerAngle1 and a second angle in CornerAngle2, both in degrees; their
                // sum is used below as the arc's end angle. Ordinary corners get 90, while the
                // hooked corner gets 180 - StartAngle_ = 135. Corner 5 is a second arc at corner
                // 1's center and carries the closing hook.
                if (AnyPoint_ == 1)      //select corner 1
                {
                    TmpMultiLineBarsG.CornerDR[5] = bigD;
                    TmpMultiLineBarsG.CornerXR[5] = TmpMultiLineBarsG.EDX1R[1];
                    TmpMultiLineBarsG.CornerYR[5] = TmpMultiLineBarsG.EDY2R[4];
                    TmpMultiLineBarsG.CornerZR[5] = TheZ;

                    TmpMultiLineBarsG.CornerAngle1[1] = 90;
                    TmpMultiLineBarsG.CornerAngle2[1] = 180 - StartAngle_;
                    TmpMultiLineBarsG.CornerAngle1[2] = 0;
                    TmpMultiLineBarsG.CornerAngle2[2] = 90;
                    TmpMultiLineBarsG.CornerAngle1[3] = 270;
                    TmpMultiLineBarsG.CornerAngle2[3] = 90;
                    TmpMultiLineBarsG.CornerAngle1[4] = 180;
                    TmpMultiLineBarsG.CornerAngle2[4] = 90;
                    TmpMultiLineBarsG.CornerAngle1[5] = EndAngle_;
                    TmpMultiLineBarsG.CornerAngle2[5] = 180 - EndAngle_;

                    // The start hook is derived from corner 1's arc.
                    CornerAngle1 = TmpMultiLineBarsG.CornerAngle1[1];
                    CornerAngle2 = TmpMultiLineBarsG.CornerAngle2[1];

                    CornerX = TmpMultiLineBarsG.CornerXR[1];
                    CornerY = TmpMultiLineBarsG.CornerYR[1];
                }

                else if (AnyPoint_ == 2)      //select corner 2
                {
                    TmpMultiLineBarsG.CornerDR[5] = bigD;
                    TmpMultiLineBarsG.CornerXR[5] = TmpMultiLineBarsG.EDX2R[1];
                    TmpMultiLineBarsG.CornerYR[5] = TmpMultiLineBarsG.EDY1R[2];
                    TmpMultiLineBarsG.CornerZR[5] = TheZ;

                    TmpMultiLineBarsG.CornerAngle1[1] = 90;
                    TmpMultiLineBarsG.CornerAngle2[1] = 90;
                    TmpMultiLineBarsG.CornerAngle1[2] = 0;
                    TmpMultiLineBarsG.CornerAngle2[2] = 180 - StartAngle_;
                    TmpMultiLineBarsG.CornerAngle1[3] = 270;
                    TmpMultiLineBarsG.CornerAngle2[3] = 90;
                    TmpMultiLineBarsG.CornerAngle1[4] = 180;
                    TmpMultiLineBarsG.CornerAngle2[4] = 90;
                    TmpMultiLineBarsG.CornerAngle1[5] = 360 - (90 - EndAngle_);
                    TmpMultiLineBarsG.CornerAngle2[5] = 90 - EndAngle_;

                    CornerAngle1 = TmpMultiLineBarsG.CornerAngle1[2];
                    CornerAngle2 = TmpMultiLineBarsG.CornerAngle2[2];

                    CornerX = TmpMultiLineBarsG.CornerXR[2];
                    CornerY = TmpMultiLineBarsG.CornerYR[2];
                }

                else if (AnyPoint_ == 3)      //select corner 3
                {
                    TmpMultiLineBarsG.CornerDR[5] = bigD;
                    TmpMultiLineBarsG.CornerXR[5] = TmpMultiLineBarsG.EDX1R[3];
                    TmpMultiLineBarsG.CornerYR[5] = TmpMultiLineBarsG.EDY2R[2];
                    TmpMultiLineBarsG.CornerZR[5] = TheZ;

                    TmpMultiLineBarsG.CornerAngle1[1] = 90;
                    TmpMultiLineBarsG.CornerAngle2[1] = 90;
                    TmpMultiLineBarsG.CornerAngle1[2] = 0;
                    TmpMultiLineBarsG.CornerAngle2[2] = 90;
                    TmpMultiLineBarsG.CornerAngle1[3] = 270;
                    TmpMultiLineBarsG.CornerAngle2[3] = 180 - StartAngle_;
                    TmpMultiLineBarsG.CornerAngle1[4] = 180;
                    TmpMultiLineBarsG.CornerAngle2[4] = 90;
                    TmpMultiLineBarsG.CornerAngle1[5] = 180 + EndAngle_;
                    TmpMultiLineBarsG.CornerAngle2[5] = 360 - (180 + EndAngle_);

                    CornerAngle1 = TmpMultiLineBarsG.CornerAngle1[3];
                    CornerAngle2 = TmpMultiLineBarsG.CornerAngle2[3];

                    CornerX = TmpMultiLineBarsG.CornerXR[3];
                    CornerY = TmpMultiLineBarsG.CornerYR[3];
                }

                else if (AnyPoint_ == 4)      //select corner 4
                {
                    TmpMultiLineBarsG.CornerDR[5] = bigD;
                    TmpMultiLineBarsG.CornerXR[5] = TmpMultiLineBarsG.EDX2R[3];
                    TmpMultiLineBarsG.CornerYR[5] = TmpMultiLineBarsG.EDY1R[4];
                    TmpMultiLineBarsG.CornerZR[5] = TheZ;

                    TmpMultiLineBarsG.CornerAngle1[1] = 90;
                    TmpMultiLineBarsG.CornerAngle2[1] = 90;
                    TmpMultiLineBarsG.CornerAngle1[2] = 0;
                    TmpMultiLineBarsG.CornerAngle2[2] = 90;
                    TmpMultiLineBarsG.CornerAngle1[3] = 270;
                    TmpMultiLineBarsG.CornerAngle2[3] = 90;
                    TmpMultiLineBarsG.CornerAngle1[4] = 180;
                    TmpMultiLineBarsG.CornerAngle2[4] = 180 - StartAngle_;
                    TmpMultiLineBarsG.CornerAngle1[5] = 90 + EndAngle_;
                    TmpMultiLineBarsG.CornerAngle2[5] = 180 - (90 + EndAngle_);

                    CornerAngle1 = TmpMultiLineBarsG.CornerAngle1[4];
                    CornerAngle2 = TmpMultiLineBarsG.CornerAngle2[4];

                    CornerX = TmpMultiLineBarsG.CornerXR[4];
                    CornerY = TmpMultiLineBarsG.CornerYR[4];
                }

                // End angle of the hooked arc, wrapped once into the 0 to 360 range; for corner 1
                // this is 90 + 135 = 225.
                float TmpAngle = (CornerAngle1 + CornerAngle2);
                if (TmpAngle > 360) TmpAngle -= 360;

                // (x1, y1) is the point on the arc at that end angle. Example: bigD 0.015 at 225
                // degrees gives an offset of about (-0.0106, -0.0106) from the arc center.
                x1 = (float)(CornerX + bigD * Math.Cos((1 * TmpAngle) * Math.PI / 180));
                y1 = (float)(CornerY + bigD * Math.Sin((1 * TmpAngle) * Math.PI / 180));

                // Turning back 90 degrees gives the direction the hook leg is measured against:
                // 225 becomes 135, and negative results are wrapped so the angle stays
                // nonnegative.
                TmpAngle -= 90;
                if (TmpAngle < 0) TmpAngle += 360;

                // The leg end lies StartL_ backwards along that direction. With cos 135 ≈ -0.707
                // and sin 135 ≈ 0.707, the leg moves about +0.0354 in X and -0.0354 in Y, into the
                // section's interior.
                x2 = (float)(x1 - StartL_ * Math.Cos((1 * TmpAngle) * Math.PI / 180));
                y2 = (float)(y1 - StartL_ * Math.Sin((1 * TmpAngle) * Math.PI / 180));

                // Edge 5 stores the start hook, from the arc end to the leg end.
                TmpMultiLineBarsG.EDX1R[5] = x1;
                TmpMultiLineBarsG.EDY1R[5] = y1;
                TmpMultiLineBarsG.EDZ1R[5] = TheZ;

                TmpMultiLineBarsG.EDX2R[5] = x2;
                TmpMultiLineBarsG.EDY2R[5] = y2;
                TmpMultiLineBarsG.EDZ2R[5] = TheZ;

                // The end hook is taken from corner 5, which has start angle 45 and second angle
                // 135.
                CornerAngle1 = TmpMultiLineBarsG.CornerAngle1[5];
                CornerAngle2 = TmpMultiLineBarsG.CornerAngle2[5];
                CornerX = TmpMultiLineBarsG.CornerXR[5];
                CornerY = TmpMultiLineBarsG.CornerYR[5];

                TmpAngle = (CornerAngle1 + CornerAngle2);
                if (TmpAngle > 360) TmpAngle -= 360;

                // This hook starts at the arc's start angle, CornerAngle1, not at its end. At 45
                // degrees the offset is about (+0.0106, +0.0106) from the center.
                x1 = (float)(CornerX + bigD * Math.Cos((1 * CornerAngle1) * Math.PI / 180));
                y1 = (float)(CornerY + bigD * Math.Sin((1 * CornerAngle1) * Math.PI / 180));

                // Turning forward 90 degrees takes 45 to 135, the same direction as the start
                // hook. With these settings both legs therefore point about (+0.0354, -0.0354).
                CornerAngle1 += 90;
                if (CornerAngle1 > 360) CornerAngle1 -= 360;

                x2 = (float)(x1 - EndL_ * Math.Cos((1 * CornerAngle1) * Math.PI / 180));
                y2 = (float)(y1 - EndL_ * Math.Sin((1 * CornerAngle1) * Math.PI / 180));

                // Edge 6 stores the end hook.
                TmpMultiLineBarsG.EDX1R[6] = x1;
                TmpMultiLineBarsG.EDY1R[6] = y1;
                TmpMultiLineBarsG.EDZ1R[6] = TheZ;

                TmpMultiLineBarsG.EDX2R[6] = x2;
                TmpMultiLineBarsG.EDY2R[6] = y2;
                TmpMultiLineBarsG.EDZ2R[6] = TheZ;
                #endregion

                #region new barsg formation
                // Places the intermediate longitudinal bars edge by edge, for i = 1 to 4. Bar
                // indices therefore run edge 1 first, and the corner bars come after all edge
                // bars. The blocks are written in the order 1, 3, 2, 4, but on each pass only the
                // block matching i runs.
                for (int i = 1; i <= 4; i++)
                {
                    if (i == 1)
                    {
                        #region ED
                        // Edge 1 (top): spacing is measured between the centers of corner bars 1
                        // and 2.
                        double LeftNumD = TmpMultiLineBarsG.CORDR[1] / 2;
                        double RightNumD = TmpMultiLineBarsG.CORDR[2] / 2;
                        // Distance between those two corner bar centers: the tie width less one
                        // tie diameter and half of each corner bar. Example: Width 0.34, TieD 0.01
                        // and corner bars of 0.02 give 0.34 - 0.01 - 0.01 - 0.01 = 0.31. This
                        // reassigns barGap1, whose nominal value is already stored in EDDistance.
                        barGap1 = TmpMultiLineBarsG.Width - TieD - LeftNumD - RightNumD;
                        InEDZNumber = TmpMultiLineBarsG.EDBarsNumbers[i];
                        NewD_In_EDZ = TmpMultiLineBarsG.EDDR[i];
                        // n bars split that distance into n + 1 equal gaps, so 3 bars give 0.31 /
                        // 4 = 0.0775. With 0 bars the inner loop does not run.
                        double widtharas1 = barGap1 / (InEDZNumber + 1);
                        // Start from corner bar 1's center, which is the tie's inner face plus
                        // half a corner bar.
                        BarsX = TmpMultiLineBarsG.PointXR[1] + TieD / 2 + LeftNumD;
                        // Bar centers sit half a bar diameter inside the tie's inner face, so each
                        // bar touches the tie.
                        BarsY = TmpMultiLineBarsG.PointYR[1] - TieD / 2 - NewD_In_EDZ / 2;
                        // k runs from 1 to n. Positions k = 0 and k = n + 1 would fall on the
                        // corner bars, which are placed separately.
                        for (int k = 1; k < (InEDZNumber + 1); k++)
                        {
                            MyBarsNumber += 1;

                            #region BarsG
                            BarsG TmpBarsG = new BarsG();
                            {
                                TmpBarsG.Scale = ReinSca;
                                TmpBarsG.XR = Math.Round(BarsX + k * widtharas1, 3);
                                TmpBarsG.YR = Math.Round(BarsY, 3);
                                TmpBarsG.ZR = TheZ;
                                TmpBarsG.DR = NewD_In_EDZ;
                                TmpBarsG.Selected = 0;
                                TmpBarsG.InLine = 0;
                                // Edge bars are stored with Type 3, InED set to the edge number
                                // and Corner 0. Corner bars below use Type 4, InED 0 and Corner
                                // set to the corner number.
                                TmpBarsG.Type = 3;
                                TmpBarsG.InED = i;
                                TmpBarsG.InREC = SelectTheRecNumber;
                                TmpBarsG.Corner = 0;
                                TmpBarsG.InCircle = 0;
                                ((MainForm)F).BarG[MyBarsNumber] = TmpBarsG;
                            }
                            #endregion
                        }
                        #endregion
                    }
                    // Edge 3 (bottom): bars run left to right from corner bar 4 at the
                    // bottom-left, each half a bar inside the tie's bottom inner face.
                    if (i == 3)
                    {
                        #region ED
                        double LeftNumD = TmpMultiLineBarsG.CORDR[3] / 2;
                        double RightNumD = TmpMultiLineBarsG.CORDR[4] / 2;
                        barGap3 = TmpMultiLineBarsG.Width - TieD - LeftNumD - RightNumD;
                        InEDZNumber = TmpMultiLineBarsG.EDBarsNumbers[i];
                        NewD_In_EDZ = TmpMultiLineBarsG.EDDR[i];
                        double widtharas3 = barGap3 / (InEDZNumber + 1);
                        BarsX = TmpMultiLineBarsG.PointXR[4] + TieD / 2 + RightNumD;
                        BarsY = TmpMultiLineBarsG.PointYR[4] + TieD / 2 + NewD_In_EDZ / 2;
                        for (int k = 1; k < (InEDZNumber + 1); k++)
                        {
                            MyBarsNumber += 1;

                            #region BarsG
                            BarsG TmpBarsG = new BarsG();
                            {
                                TmpBarsG.Scale = ReinSca;
                                TmpBarsG.XR = Math.Round(BarsX + k * widtharas3, 3);
                                TmpBarsG.YR = Math.Round(BarsY, 3);
                                TmpBarsG.ZR = TheZ;
                                TmpBarsG.DR = NewD_In_EDZ;
                                TmpBarsG.Selected = 0;
                                TmpBarsG.InLine = 0;
                                TmpBarsG.Type = 3;
                                TmpBarsG.InED = i;
                                TmpBarsG.InREC = SelectTheRecNumber;
                                TmpBarsG.Corner = 0;
                                TmpBarsG.InCircle = 0;
                                ((MainForm)F).BarG[MyBarsNumber] = TmpBarsG;
                            }
                            #endregion
                        }
                        #endregion
                    }
                    // Edge 2 (right side): bars run upward from corner bar 3 at the bottom-right,
                    // at an X half a bar inside the tie's right inner face.
                    if (i == 2)
                    {
                        #region ED
                        double LeftNumD = TmpMultiLineBarsG.CORDR[2] / 2;
                        double RightNumD = TmpMultiLineBarsG.CORDR[3] / 2;
                        barGap2 = TmpMultiLineBarsG.Height - TieD - LeftNumD - RightNumD;
                        InEDZNumber = TmpMultiLineBarsG.EDBarsNumbers[i];
                        NewD_In_EDZ = TmpMultiLineBarsG.EDDR[i];
                        double widtharas2 = barGap2 / (InEDZNumber + 1);
                        BarsX = TmpMultiLineBarsG.PointXR[3] - TieD / 2 - NewD_In_EDZ / 2;
                        BarsY = TmpMultiLineBarsG.PointYR[3] + TieD / 2 + RightNumD;
                        for (int k = 1; k < (InEDZNumber + 1); k++)
                        {
                            MyBarsNumber += 1;

                            #region BarsG
                            BarsG TmpBarsG = new BarsG();
                            {
                                TmpBarsG.Scale = ReinSca;
                                TmpBarsG.XR = Math.Round(BarsX, 3);
                                TmpBarsG.YR = Math.Round(BarsY + k * widtharas2, 3);
                                TmpBarsG.ZR = TheZ;
                                TmpBarsG.DR = NewD_In_EDZ;
                                TmpBarsG.Selected = 0;
                                TmpBarsG.InLine = 0;
                                TmpBarsG.Type = 3;
                                TmpBarsG.InED = i;
                                TmpBarsG.InREC = SelectTheRecNumber;
                                TmpBarsG.Corner = 0;
                                TmpBarsG.InCircle = 0;
                                ((MainForm)F).BarG[MyBarsNumber] = TmpBarsG;
                            }
                            #endregion
                        }
                        #endregion
                    }
                    // Edge 4 (left side): bars run upward from corner bar 4 at the bottom-left, at
                    // an X half a bar inside the tie's left inner face.
                    if (i == 4)
                    {
                        #region ED
                        double LeftNumD = TmpMultiLineBarsG.CORDR[4] / 2;
                        double RightNumD = TmpMultiLineBarsG.CORDR[1] / 2;
                        barGap4 = TmpMultiLineBarsG.Height - TieD - LeftNumD - RightNumD;
                        InEDZNumber = TmpMultiLineBarsG.EDBarsNumbers[i];
                        NewD_In_EDZ = TmpMultiLineBarsG.EDDR[i];
                        double widtharas4 = barGap4 / (InEDZNumber + 1);
                        BarsX = TmpMultiLineBarsG.PointXR[4] + TieD / 2 + NewD_In_EDZ / 2;
                        BarsY = TmpMultiLineBarsG.PointYR[4] + TieD / 2 + LeftNumD;
                        for (int k = 1; k < (InEDZNumber + 1); k++)
                        {
                            MyBarsNumber += 1;

                            #region BarsG
                            BarsG TmpBarsG = new BarsG();
                            {
                                TmpBarsG.Scale = ReinSca;
                                TmpBarsG.XR = Math.Round(BarsX, 3);
                                TmpBarsG.YR = Math.Round(BarsY + k * widtharas4, 3);
                                TmpBarsG.ZR = TheZ;
                                TmpBarsG.DR = NewD_In_EDZ;
                                TmpBarsG.Selected = 0;
                                TmpBarsG.InLine = 0;
                                TmpBarsG.Type = 3;
                                TmpBarsG.InED = i;
                                TmpBarsG.InREC = SelectTheRecNumber;
                                TmpBarsG.Corner = 0;
                                TmpBarsG.InCircle = 0;
                                ((MainForm)F).BarG[MyBarsNumber] = TmpBarsG;
                            }
                            #endregion
                        }
                        #endregion
                    }
                }
                #endregion

                #region new barsg for corners
                // Adds four corner bars, numbered after all the edge bars. Each is placed from an
                // outer outline corner rather than from the tie points.
                for (int i = 1; i <= 4; i++)
                {
                    MyBarsNumber += 1;

                    #region BarsG
                    BarsG TmpBarsG = new BarsG();
                    {
                        TmpBarsG.Scale = ReinSca;
                        NewD_In_EDZ = TmpMultiLineBarsG.CORDR[i];
                        if (i == 1) {
                            // The outer corner is stepped inward by the cover, a full tie diameter
                            // and half the bar, with rdx and rdy giving the direction. Example:
                            // top-left corner (-0.2, 0.2) about the center, cover 0.025, TieD 0.01
                            // and bar 0.02 give (-0.155, 0.155). Like the edge bars, this bar
                            // touches the tie's inner face.
                            TmpBarsG.XR = Math.Round(TmpRecShapeGRC.EDX1R[1] + rdx[i] * (NewD_In_EDZ / 2) + rdx[i] * TieD + rdx[i] * TmpRecShapeGRC.EDCoverR[4], 3);
                            TmpBarsG.YR = Math.Round(TmpRecShapeGRC.EDY1R[1] + rdy[i] * (NewD_In_EDZ / 2) + rdy[i] * TieD + rdy[i] * TmpRecShapeGRC.EDCoverR[1], 3);
                            TmpBarsG.ZR = TheZ;
                        }
                        if (i == 2) {
                            // Corner 2 starts from the top-right outline corner and uses the right
                            // and top covers.
                            TmpBarsG.XR = Math.Round(TmpRecShapeGRC.EDX2R[1] + rdx[i] * (NewD_In_EDZ / 2) + rdx[i] * TieD + rdx[i] * TmpRecShapeGRC.EDCoverR[2], 3);
                            TmpBarsG.YR = Math.Round(TmpRecShapeGRC.EDY2R[1] + rdy[i] * (NewD_In_EDZ / 2) + rdy[i] * TieD + rdy[i] * TmpRecShapeGRC.EDCoverR[1], 3);
                            TmpBarsG.ZR = TheZ;
                        }
                        if (i == 3) {
                            // Corner 3 starts from the bottom-right outline corner and uses the
                            // right and bottom covers.
                            TmpBarsG.XR = Math.Round(TmpRecShapeGRC.EDX1R[3] + rdx[i] * (NewD_In_EDZ / 2) + rdx[i] * TieD + rdx[i] * TmpRecShapeGRC.EDCoverR[2], 3);
                            TmpBarsG.YR = Math.Round(TmpRecShapeGRC.EDY1R[3] + rdy[i] * (NewD_In_EDZ / 2) + rdy[i] * TieD + rdy[i] * TmpRecShapeGRC.EDCoverR[3], 3);
                            TmpBarsG.ZR = TheZ;
                        }
                        if (i == 4) {
                            // Corner 4 starts from the bottom-left outline corner and uses the
                            // left and bottom covers.
                            TmpBarsG.XR = Math.Round(TmpRecShapeGRC.EDX2R[3] + rdx[i] * (NewD_In_EDZ / 2) + rdx[i] * TieD + rdx[i] * TmpRecShapeGRC.EDCoverR[4], 3);
                            TmpBarsG.YR = Math.Round(TmpRecShapeGRC.EDY2R[3] + rdy[i] * (NewD_In_EDZ / 2) + rdy[i] * TieD + rdy[i] * TmpRecShapeGRC.EDCoverR[3], 3);
                            TmpBarsG.ZR = TheZ;
                        }
                        TmpBarsG.DR = NewD_In_EDZ;
                        TmpBarsG.Selected = 0;
                        TmpBarsG.InLine = 0;
                        TmpBarsG.Type = 4;
                        TmpBarsG.InED = 0;
                        TmpBarsG.InCircle = 0;
                        TmpBarsG.Corner = i;
                        TmpBarsG.InREC = SelectTheRecNumber;
                        ((MainForm)F).BarG[MyBarsNumber] = TmpBarsG;
                    }
                    #endregion
                }
                #endregion

                ((MainForm)F).MultiLineBarsG[SelectTheRecNumber] = TmpMultiLineBarsG;
            }
            #endregion

            #region variable
            // The counts are published before the rotation step, because that step reads
            // Myglobals.BarsNumber and RecBarsNumber to find the new tie group and bars in the
            // form arrays.
            Myglobals.BarsNumber = MyBarsNumber;
            // Links the outline to its tie group.
            TmpRecShapeGRC.ApplyedToRecBars = SelectTheRecNumber;
            Myglobals.RecBarsNumber = SelectTheRecNumber;
            TmpRecShapeGRC.RotationAngle = (float)RotationAngle;

            #region rotate model
            // Rotation is applied after everything has been laid out axis-aligned. The tie group
            // and bars are already in the form's arrays and are rotated in place there, while the
            // outline is rotated in TmpRecShapeGRC before it is stored.
            if (RotationAngle != 0)
            {
                double xp = 0;
                double yp = 0;
                // Dim + 2 sizes the arrays to hold indices 1 to 6.
                double degrad = Math.PI / 180;
                int Dim = 5;
                double[] x1 = new double[Dim + 2];
                double[] y1 = new double[Dim + 2];
                double[] xx1 = new double[Dim + 2];
                double[] yy1 = new double[Dim + 2];
                double[] PointXX = new double[Dim + 2];
                double[] PointYY = new double[Dim + 2];
                double[] CornerXX = new double[Dim + 2];
                double[] CornerYY = new double[Dim + 2];

                // Outline edges 1 to 4 only, shifted so that the column center becomes the origin.
                for (int i = 1; i < Dim; i++)
                {
                    x1[i] = TmpRecShapeGRC.EDX1R[i] - CenterX;
                    y1[i] = TmpRecShapeGRC.EDY1R[i] - CenterY;
                    xx1[i] = TmpRecShapeGRC.EDX2R[i] - CenterX;
                    yy1[i] = TmpRecShapeGRC.EDY2R[i] - CenterY;
                };

                for (int i = 1; i < Dim; i++)
                {
                    // Rotates about the column center by +RotationAngle degrees, counterclockwise.
                    // With the negated angle the formula works out to x cos a - y sin a and x sin
                    // a + y cos a; for example, a = 90 maps the offset (0.2, 0) to (0, 0.2).
                    xp = x1[i] * Math.Cos(degrad * (-1 * RotationAngle)) + y1[i] * Math.Sin(degrad * (-1 * RotationAngle));
                    yp = -1 * x1[i] * Math.Sin(degrad * (-1 * RotationAngle)) + y1[i] * Math.Cos(degrad * (-1 * RotationAngle));

                    xp += CenterX;
                    yp += CenterY;

                    TmpRecShapeGRC.EDX1R[i] = xp;
                    TmpRecShapeGRC.EDY1R[i] = yp;
                    TmpRecShapeGRC.EDZ1R[i] = TheZ;

                    xp = xx1[i] * Math.Cos(degrad * (-1 * RotationAngle)) + yy1[i] * Math.Sin(degrad * (-1 * RotationAngle));
                    yp = -1 * xx1[i] * Math.Sin(degrad * (-1 * RotationAngle)) + yy1[i] * Math.Cos(degrad * (-1 * RotationAngle));

                    xp += CenterX;
                    yp += CenterY;

                    TmpRecShapeGRC.EDX2R[i] = xp;
                    TmpRecShapeGRC.EDY2R[i] = yp;
                    TmpRecShapeGRC.EDZ2R[i] = TheZ;
                }
                #region rotate multilin 
                // Candidate tie group indices up to RecBarsNumber, filtered down to the groups
                // attached to the new outline.
                int[] TmpArr1;
                TmpArr1 = new int[Myglobals.RecBarsNumber + 1];
                for (int i = 1; i <= Myglobals.RecBarsNumber; i++) TmpArr1[i] = i;
                int[] TTMP1;
                TTMP1 = TmpArr1.Where(x => ((MainForm)F).MultiLineBarsG[x].InRecShape == SelectedRecShape).ToArray();

                for (int j = 0; j < TTMP1.Length; j++)
                {
                    int k = TTMP1[j];

                    // Indices 1 to 6 cover the four edges and both hooks. Points and corner
                    // centers are turned in the same loop.
                    for (int i = 1; i < Dim + 1 + 1; i++)
                    {
                        x1[i] = ((MainForm)F).MultiLineBarsG[k].EDX1R[i] - CenterX;
                        y1[i] = ((MainForm)F).MultiLineBarsG[k].EDY1R[i] - CenterY;
                        xx1[i] = ((MainForm)F).MultiLineBarsG[k].EDX2R[i] - CenterX;
                        yy1[i] = ((MainForm)F).MultiLineBarsG[k].EDY2R[i] - CenterY;
                        PointXX[i] = ((MainForm)F).MultiLineBarsG[k].PointXR[i] - CenterX;
                        PointYY[i] = ((MainForm)F).MultiLineBarsG[k].PointYR[i] - CenterY;
                        CornerXX[i] = ((MainForm)F).MultiLineBarsG[k].CornerXR[i] - CenterX;
                        CornerYY[i] = ((MainForm)F).MultiLineBarsG[k].CornerYR[i] - CenterY;
                    };

                    for (int i = 1; i < Dim + 1 + 1; i++)
                    {
                        xp = x1[i] * Math.Cos(degrad * (-1 * RotationAngle)) + y1[i] * Math.Sin(degrad * (-1 * RotationAngle));
                        yp = -1 * x1[i] * Math.Sin(degrad * (-1 * RotationAngle)) + y1[i] * Math.Cos(degrad * (-1 * RotationAngle));

                        xp += CenterX;
                        yp += CenterY;

                        ((MainForm)F).MultiLineBarsG[k].EDX1R[i] = xp;
                        ((MainForm)F).MultiLineBarsG[k].EDY1R[i] = yp;
                        ((MainForm)F).MultiLineBarsG[k].EDZ1R[i] = TheZ;

                        xp = xx1[i] * Math.Cos(degrad * (-1 * RotationAngle)) + yy1[i] * Math.Sin(degrad * (-1 * RotationAngle));
                        yp = -1 * xx1[i] * Math.Sin(degrad * (-1 * RotationAngle)) + yy1[i] * Math.Cos(degrad * (-1 * RotationAngle));

                        xp += CenterX;
                        yp += CenterY;

                        ((MainForm)F).MultiLineBarsG[k].EDX2R[i] = xp;
                        ((MainForm)F).MultiLineBarsG[k].EDY2R[i] = yp;
                        ((MainForm)F).MultiLineBarsG[k].EDZ2R[i] = TheZ;

                        xp = PointXX[i] * Math.Cos(degrad * (-1 * RotationAngle)) + PointYY[i] * Math.Sin(degrad * (-1 * RotationAngle));
                        yp = -1 * PointXX[i] * Math.Sin(degrad * (-1 * RotationAngle)) + PointYY[i] * Math.Cos(degrad * (-1 * RotationAngle));

                        xp += CenterX;
                        yp += CenterY;

                        ((MainForm)F).MultiLineBarsG[k].PointXR[i] = xp;
                        ((MainForm)F).MultiLineBarsG[k].PointYR[i] = yp;
                        ((MainForm)F).MultiLineBarsG[k].PointZR[i] = TheZ;

                        xp = CornerXX[i] * Math.Cos(degrad * (-1 * RotationAngle)) + CornerYY[i] * Math.Sin(degrad * (-1 * RotationAngle));
                        yp = -1 * CornerXX[i] * Math.Sin(degrad * (-1 * RotationAngle)) + CornerYY[i] * Math.Cos(degrad * (-1 * RotationAngle));

                        xp += CenterX;
                        yp += CenterY;

                        ((MainForm)F).MultiLineBarsG[k].CornerXR[i] = xp;
                        ((MainForm)F).MultiLineBarsG[k].CornerYR[i] = yp;
                        ((MainForm)F).MultiLineBarsG[k].CornerZR[i] = TheZ;

                        // Only arc start angles turn with the section; CornerAngle2 is left as it
                        // is. The result is rounded to 3 decimals and brought below 360 once, so
                        // 270 + 120 = 390 becomes 30.
                        double ilkDeger = Math.Round(((MainForm)F).MultiLineBarsG[k].CornerAngle1[i] + RotationAngle, 3);
                        if (ilkDeger >= 360) ilkDeger = Math.Round(ilkDeger - 360, 3);
                        ((MainForm)F).MultiLineBarsG[k].CornerAngle1[i] = (float)ilkDeger;
                    }
                    #region rotate bar in MultiLine
                    int[] TmpArr2;
                    TmpArr2 = new int[Myglobals.BarsNumber + 1];
                    for (int i = 1; i <= Myglobals.BarsNumber; i++) TmpArr2[i] = i;
                    int[] TmpArr3;
                    // Bars belonging to this tie group are found by InREC matching k.
                    TmpArr3 = TmpArr2.Where(x => ((MainForm)F).BarG[x].InREC == k).ToArray();
                    for (int n = 0; n < TmpArr3.Length; n++)
                    {
                        int i = TmpArr3[n];
                        double x2, y2; // points
                        x2 = ((MainForm)F).BarG[i].XR - CenterX;
                        y2 = ((MainForm)F).BarG[i].YR - CenterY;
                        // Same rotation as above. Rotated bar coordinates are rounded to 4
                        // decimals, whereas unrotated bars keep the 3-decimal rounding from
                        // placement.
                        xp = x2 * Math.Cos(degrad * (-1 * RotationAngle)) + y2 * Math.Sin(degrad * (-1 * RotationAngle));
                        yp = -x2 * Math.Sin(degrad * (-1 * RotationAngle)) + y2 * Math.Cos(degrad * (-1 * RotationAngle));
                        xp = xp + CenterX;
                        yp = yp + CenterY;
                        ((MainForm)F).BarG[i].XR = Math.Round(xp, 4);
                        ((MainForm)F).BarG[i].YR = Math.Round(yp, 4);
                        ((MainForm)F).BarG[i].ZR = TheZ;
                    }
                    #endregion
                }
                #endregion
            }
            #endregion

            ((MainForm)F).RecShapeG[SelectedRecShape] = TmpRecShapeGRC;
            // Advancing the count last makes the next call use the following outline index.
            Myglobals.RecShapeNumber = SelectedRecShape;
            #endregion
            #endregion
        }

        /// <summary>
        /// Rebuilds reinforcement objects for the columns at the selected story. Resetting the
        /// three counts to 0 means the form arrays are refilled from index 1 on every call,
        /// overwriting earlier entries rather than appending to them.
        /// </summary>
        public static void InsertElements()
        {
            Form F = Application.OpenForms["MainForm"];
            Myglobals.BarsNumber = 0;
            Myglobals.RecBarsNumber = 0;
            Myglobals.RecShapeNumber = 0;

            // Story level elevation. Frames qualify only if their second joint is at this Z, and
            // every created object is placed at it.
            TheZ = DROWcls.levelValue[Myglobals.SelectedStory];

            for (int i = 1; i <= Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                // Frames whose ReinforcementDistance1 result is zero are skipped.
                if (Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementDistance1[i] != 0)
                {

                    int j1 = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                    int j2 = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i);

                    // Equal X and Y at both joints means a vertical member, and only those whose
                    // second joint lies at the story level are laid out. The & operator evaluates
                    // all three comparisons.
                    if (Core.Model.StructuralModelAnalysisBridge.GetX(j1) == Core.Model.StructuralModelAnalysisBridge.GetX(j2) & Core.Model.StructuralModelAnalysisBridge.GetY(j1) == Core.Model.StructuralModelAnalysisBridge.GetY(j2) & Core.Model.StructuralModelAnalysisBridge.GetZ(j2) == TheZ)
                    {

                        // The column axis position becomes the section center used by both layout
                        // methods.
                        CenterX = Core.Model.StructuralModelAnalysisBridge.GetX(j1);
                        CenterY = Core.Model.StructuralModelAnalysisBridge.GetY(j1);

                        #region dr
                        int sec = Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i);

                        // Section properties are copied into the static fields that the layout
                        // methods read. They are stored as given; InsertDefaultReinforcement
                        // divides the tie, bar and cover values by 1000.
                        TIEDR = Core.Model.SectionStoreAccess.EnsureSection(sec).ConfinementBarSize;
                        double cvrdepth = Core.Model.SectionStoreAccess.EnsureSection(sec).ClearCover;
                        BarDR = Core.Model.SectionStoreAccess.EnsureSection(sec).LongitudinalBarSize;
                        BarDRCorner = Core.Model.SectionStoreAccess.EnsureSection(sec).CornerBarSize;
                        // Section D becomes the width along X and B the height along Y, before any
                        // rotation.
                        WidthRec = Core.Model.SectionStoreAccess.EnsureSection(sec).D;
                        HeightRec = Core.Model.SectionStoreAccess.EnsureSection(sec).B;

                        // Frame rotation angle, treated as degrees by the rotation step.
                        RotationAngle = Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(i);

                        BarsDistance = Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementDistance1[i];

                        #endregion

                        // The same clear cover is used on all four sides.
                        for (int k = 1; k <= 4; k++) EDCoverR[k] = cvrdepth;

                        // ReinforcementToBeChecked selects the layout: 2 hands off to
                        // InsertFindReinforcement, 1 uses the section's stated bar counts, and any
                        // other value creates nothing for this frame.
                        if (Core.Model.SectionStoreAccess.EnsureSection(sec).ReinforcementToBeChecked == 2)
                        {
                            #region 2D Default Based Reinforcemet
                            InsertFindReinforcement();
                            #endregion
                        }

                        if (Core.Model.SectionStoreAccess.EnsureSection(sec).ReinforcementToBeChecked == 1)
                        {
                            #region 2D Default Based Reinforcemet
                            int BarsNumber2 = Core.Model.SectionStoreAccess.EnsureSection(sec).NumberOfLongitudinalBars2;
                            int BarsNumber3 = Core.Model.SectionStoreAccess.EnsureSection(sec).NumberOfLongitudinalBars3;
                            // Top and bottom edges (1 and 3), which run along the width D, take
                            // NumberOfLongitudinalBars3; the side edges 2 and 4 take
                            // NumberOfLongitudinalBars2. These are counts of bars between the
                            // corners, since the four corner bars are added separately.
                            EDBarsNumbers[1] = BarsNumber3; //3
                            EDBarsNumbers[3] = BarsNumber3; //3
                            EDBarsNumbers[2] = BarsNumber2; //2
                            EDBarsNumbers[4] = BarsNumber2; //2
                            // Each call appends one outline, one tie group and its bars after the
                            // counts left by the previous frame.
                            InsertDefaultReinforcement();
                            #endregion
                        }
                    }
                }

            }

        }
    }
}
