/*
 * Draws a two-level background grid onto the plan image and converts the real coordinates of bars,
 * line bars and wall outlines into screen pixels for display. Both methods share one mapping:
 * screen x = startX2d + real x × Zoom2d and screen y = startY2d − real y × Zoom2d, so real y
 * points up while screen y points down. DrowNet draws fine lines every 1 real unit and heavier
 * lines every 10, working outward from the origin in both directions. It records each visible
 * heavy line in real units in the TX/TY arrays, with counts in GridNumberSX and GridNumberSY.
 * CalculateBarsJoint2d fills the 2D fields on F's element arrays and scales shape outlines about
 * their centers. It computes bar positions first, because the shape loops that follow move bars
 * belonging to a scaled shape.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;

using System.Drawing.Imaging;


namespace MIBEZO
{
    partial class DROWcls
    {
        //===========================

        private void DrowNet()
        {
             // Draws straight onto the base plan image, so the grid becomes part of that bitmap
             // rather than an overlay.
             Graphics  grD = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);//----------13980131
             // Antialiasing and pixel offset are off so each grid line lands on whole pixels and
             // stays one pixel wide.
             grD.SmoothingMode = SmoothingMode.None;
             grD.PixelOffsetMode = PixelOffsetMode.None;//-------------13980131
             grD.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            // The image size in pixels bounds every line: positions outside 0..width or 0..height
            // are skipped, not clipped.
            int PWith = ViewRenderTargets.PlanBaseOr(F).Width;
            int PHight = ViewRenderTargets.PlanBaseOr(F).Height;
          
            
            
            int Idx1 = 0, Idy1 = 0, Idx2 = 0, Idy2 = 0;
            double TX1, TY1;
            //===================================شبكه فرعي افقي
            double TGridNetSX = 1.0;

            // Heavy-line spacing in real units, ten times the fine spacing of 1.0 set just above.
            double TStepSX = 10.0;

            
            int DEL = Convert.ToInt32(TGridNetSX * Myglobals.Zoom2d);
              int  DEL2 = 10 * DEL;

            // Counts the fine steps from the origin to the left edge, plus one so a partial step
            // is still covered. Example: startX2d = 105, Zoom2d = 10 gives 10.5, which
            // Convert.ToInt32 rounds to even as 10, then 11. The loop tries offsets 0..11, that is
            // x = 105, 95, …, −5, and the bounds test drops −5.
            int lx = Convert.ToInt32((Myglobals.startX2d) / (TGridNetSX * Myglobals.Zoom2d)) + 1;
            int Rx = Convert.ToInt32((PWith - Myglobals.startX2d) / (TGridNetSX * Myglobals.Zoom2d)) + 1;
            // If the origin is off screen on the far side, the count goes negative. Clamping to 0
            // still lets the loop run once, for i = 0, and that line then fails the bounds test.
            if (lx < 0) lx = 0;
            if (Rx < 0) Rx = 0;


            int ly = Convert.ToInt32((Myglobals.startY2d) / (TGridNetSX * Myglobals.Zoom2d)) + 1;
            int uy = Convert.ToInt32((PHight - Myglobals.startY2d) / (TGridNetSX * Myglobals.Zoom2d)) + 1;
            if (ly < 0) ly = 0;
            if (uy < 0) uy = 0;

            Pen gridPen = new Pen(Color.FromArgb(255, 230, 230, 230));
            int i, j, k;

            // Walks left from the origin; the next loop walks right. Both start at i = 0, so the
            // origin column is drawn by each loop.
            for (i = 0; i < ((lx + 1) ); i++)
            {
                // Each offset is rounded to whole pixels on its own from the origin, so a
                // fractional Zoom2d causes no rounding drift across many lines.
                TX1 = Myglobals.startX2d - (Convert.ToInt32(i * TGridNetSX * Myglobals.Zoom2d));
                // The bounds test is inclusive, so a line exactly on the image's right edge is
                // still drawn.
                if (TX1 >= 0 & TX1 <= PWith)
                {
                    Idx1 = Convert.ToInt32(TX1);//-----------13980131
                    Idy1 = 0;

                    Idx2 = Idx1;//-----------13980131
                    Idy2 = PHight;

                    grD.DrawLine(gridPen, Idx1, Idy1, Idx2, Idy2);
                }


            }

            // Same as the leftward pass, with offsets added to move right.
            for (i = 0; i < ((Rx + 1)); i++)
            {
                TX1 = Myglobals.startX2d + (Convert.ToInt32(i * TGridNetSX * Myglobals.Zoom2d));
                if (TX1 >= 0 & TX1 <= PWith)
                {
                    Idx1 = Convert.ToInt32(TX1);//-----------13980131
                    Idy1 = 0;

                    Idx2 = Idx1;//-----------13980131
                    Idy2 = PHight;

                    grD.DrawLine(gridPen, Idx1, Idy1, Idx2, Idy2);
                }

            }
//------------حلقه ای که نقاط را آماده خطوط شبکه اصلی و فرعی می کند
            for (i = 0; i < ((ly + 1) ); i++)
            {
                // Subtracting from startY2d moves up the screen, which is the positive real y
                // direction.
                TY1 = Myglobals.startY2d - (Convert.ToInt32(i * TGridNetSX * Myglobals.Zoom2d));
                if (TY1 >= 0 & TY1 <= PHight)
                {
                    Idx1 = 0;
                    Idy1 = Convert.ToInt32(TY1);

                    Idx2 = PWith;
                    Idy2 = Idy1;

                    grD.DrawLine(gridPen, Idx1, Idy1, Idx2, Idy2);
                }

            }

            // Adding moves down the screen, toward negative real y.
            for (i = 0; i < ((uy + 1) ); i++)
            {
                TY1 = Myglobals.startY2d + (Convert.ToInt32(i * TGridNetSX * Myglobals.Zoom2d));
                if (TY1 >= 0 & TY1 <= PHight)
                {
                    Idx1 = 0;
                    Idy1 = Convert.ToInt32(TY1);

                    Idx2 = PWith;
                    Idy2 = Idy1;

                    grD.DrawLine(gridPen, Idx1, Idy1, Idx2, Idy2);
                }

            }
            //----------------------------------شبکه اصلی افقی
            int lxb = Convert.ToInt32((Myglobals.startX2d) / (TStepSX * Myglobals.Zoom2d)) + 1;
            // Same counting as for the fine grid, but per 10-unit step, so fewer heavy lines are
            // tried.
            int Rxb = Convert.ToInt32((PWith - Myglobals.startX2d) / (TStepSX * Myglobals.Zoom2d)) + 1;
            if (lxb < 0) lxb = 0;
            if (Rxb < 0) Rxb = 0;


            int lyb = Convert.ToInt32((Myglobals.startY2d) / (TStepSX * Myglobals.Zoom2d)) + 1;
            int uyb = Convert.ToInt32((PHight - Myglobals.startY2d) / (TStepSX * Myglobals.Zoom2d)) + 1;
            if (lyb < 0) lyb = 0;
            if (uyb < 0) uyb = 0;

            k = 0;
            // Heavy lines are drawn after the fine ones, in a darker gray, so they cover the fine
            // lines that share their positions.
            gridPen = new Pen(Color.FromArgb(255, 218, 218, 218), 0.5f);//------------شبکه افقی اصلی

            // Half-length in real units given to each recorded heavy line, so a stored line runs
            // from +1000000 to −1000000 along its other axis.
            double TyA1 = 1000000, TyA2 = 1000000;
            for (i = 0; i < ((lxb + 1) ); i++)
            {
                TX1 = Myglobals.startX2d - (Convert.ToInt32(i * TStepSX * Myglobals.Zoom2d));
                if (TX1 >= 0 & TX1 <= PWith)
                {
                    // k is raised before storing, so the record arrays are filled from index 1 and
                    // k ends as the count. Index 0 is never written here.
                    k++;
                    Idx1 = Convert.ToInt32(TX1);//-----------13980131
                    Idy1 = 0;

                    Idx2 = Idx1;//-----------13980131
                    Idy2 = PHight;

                    grD.DrawLine(gridPen, Idx1, Idy1, Idx2, Idy2);
                    // Stores the line in real units, not pixels: the i-th line left of the origin
                    // sits at real x = −10·i and spans y from +1000000 to −1000000.
                    TX1Rx[k] = -i * TStepSX; TY1Rx[k] = TyA2;//----------------1397.1.1
                    TX2Rx[k] = TX1Rx[k]; TY2Rx[k] = -TY1Rx[k];
                }

            }
            for (i = 0; i < ((Rxb + 1) ); i++)
            {
                TX1 = Myglobals.startX2d + (Convert.ToInt32(i * TStepSX * Myglobals.Zoom2d));
                if (TX1 >= 0 & TX1 <= PWith)
                {
                    k++;
                    Idx1 = Convert.ToInt32(TX1);//-----------13980131
                    Idy1 = 0;

                    Idx2 = Idx1;//-----------13980131
                    Idy2 = PHight;

                    grD.DrawLine(gridPen, Idx1, Idy1, Idx2, Idy2);
                    // Right of the origin, real x = +10·i. When the origin column is visible, real
                    // x = 0 is recorded by both loops, so it takes two slots.
                    TX1Rx[k] = i * TStepSX; TY1Rx[k] = TyA2;//----------------1397.1.1
                    TX2Rx[k] = TX1Rx[k]; TY2Rx[k] = -TY1Rx[k];
                }

            }
            // Number of vertical heavy lines recorded, that is, the filled slots 1..k of the
            // TX1Rx/TX2Rx/TY1Rx/TY2Rx arrays.
            GridNumberSX = k;

            // k restarts because horizontal lines fill their own TX1Ry/TY1Ry arrays from index 1.
            k = 0;
            for (i = 0; i < ((lyb + 1) ); i++)
            {
                TY1 = Myglobals.startY2d - (Convert.ToInt32(i * TStepSX * Myglobals.Zoom2d));
                if (TY1 >= 0 & TY1 <= PHight)
                {
                    k++;
                    Idx1 = 0;
                    Idy1 = Convert.ToInt32(TY1);

                    Idx2 = PWith;
                    Idy2 = Idy1;

                    grD.DrawLine(gridPen, Idx1, Idy1, Idx2, Idy2);
                    // Lines above the origin on screen get positive real y (+10·i), matching the
                    // flipped y axis. x spans from +1000000 to −1000000.
                    TX1Ry[k] = TyA1; TY1Ry[k] = i * TStepSX;//----------------1397.1.1
                    TX2Ry[k] = -TX1Ry[k]; TY2Ry[k] = TY1Ry[k];

                }

            }

            for (i = 0; i < ((uyb + 1) ); i++)
            {
                TY1 = Myglobals.startY2d + (Convert.ToInt32(i * TStepSX * Myglobals.Zoom2d));
                if (TY1 >= 0 & TY1 <= PHight)
                {
                    k++;
                    Idx1 = 0;
                    Idy1 = Convert.ToInt32(TY1);

                    Idx2 = PWith;
                    Idy2 = Idy1;

                    grD.DrawLine(gridPen, Idx1, Idy1, Idx2, Idy2);
                    // Lines below the origin get negative real y (−10·i).
                    TX1Ry[k] = TyA1; TY1Ry[k] = -i * TStepSX;//----------------1397.1.1
                    TX2Ry[k] = -TX1Ry[k]; TY2Ry[k] = TY1Ry[k];
                }

            }
            // Number of horizontal heavy lines recorded, including the origin row twice when it is
            // visible.
            GridNumberSY = k;
        }//------------- 13980131
        
        
         //==== تبدیل مختصات واقعی ستونیها و دیوار برشی به مختصات نقطه ای برای نمایش 
         private void CalculateBarsJoint2d()
         {

            // Both flags must be zero. Otherwise nothing is recomputed and every 2D field keeps
            // whatever it held before.
            if (Myglobals.DrawDiagram == 0 & Myglobals.TahreekMaskat2d == 0)
             {
                 float TempX;
                 float TempY;
                 // Holds the bar indices 1..BarsNumber for the shape filters below. Slot 0 stays 0
                 // and still passes through those queries, so they skip j = 0.
                 int[] IndxBar = new int[Myglobals.BarsNumber + 1];//--------1398.03.09 برای ستون هایی که داغ می شوند و در هر لوپ قبل از هر لوپ تعریف می شود

                     //===============Bars Center Data  1393.2.29
                     for (int i = 1; i <= Myglobals.BarsNumber; i++)
                     {
                         // Each bar's index is stored at its own position, so the queries below
                         // return real bar indices.
                         IndxBar[i] = i;//------1398.03.09
                            // A bar's own Scale affects only its drawn diameter. Its center moves
                            // only if an enclosing shape is scaled.
                            float  TScale = F.BarG[i].Scale;//--------1398.06.30
                            // Example: startX2d = 200, startY2d = 300, Zoom2d = 20 and a bar at
                            // real (2, 3) gives screen (240, 240). Y is subtracted because screen
                            // y grows downward.
                            TempX = (float)(Myglobals.startX2d + F.BarG[i].XR * Myglobals.Zoom2d);
                         TempY = (float)(Myglobals.startY2d - F.BarG[i].YR * Myglobals.Zoom2d);
                    // X2D/Y2D are rebuilt from the real coordinates on every call, so the
                    // shape-scaling passes below apply once per call and do not build up across
                    // redraws.
                    F.BarG[i].X2D = TempX;
                    F.BarG[i].Y2D = TempY;
                    // Screen diameter = real diameter × zoom × the bar's Scale. Example: DR = 0.4,
                    // Zoom2d = 20, Scale = 1.5 gives 12 pixels.
                    F.BarG[i].D2D = (float)(F.BarG[i].DR * Myglobals.Zoom2d * TScale);
                     }//--------------------------- for (int i = 1; i <= Myglobals.BarsNumber; i++)
                     //===============Line Bars Bounder  1393.2.29
                     for (int i = 1; i <= Myglobals.LineBarsNumber; i++)
                     {
                    // Line bars map only their two endpoints and take no Scale factor.
                    F.LineBarG[i].X12D = (float)(Myglobals.startX2d + F.LineBarG[i].X1R * Myglobals.Zoom2d);
                    F.LineBarG[i].Y12D = (float)(Myglobals.startY2d - F.LineBarG[i].Y1R * Myglobals.Zoom2d);
                    F.LineBarG[i].X22D = (float)(Myglobals.startX2d + F.LineBarG[i].X2R * Myglobals.Zoom2d);
                    F.LineBarG[i].Y22D = (float)(Myglobals.startY2d - F.LineBarG[i].Y2R * Myglobals.Zoom2d);
                     }//--------------------------- for (int i = 1; i <= Myglobals.LineBarsNumber; i++)

                     //===============تبدیل مختصات مستطیلی دیوار برشی به مختصات نقطه ای 1397.1.8
                     //--------------جدید 
                     for (int i = 1; i <= Myglobals.RecBarsNumber; i++)
                     {
                         // Each multi-line wall has its own Scale. Its outline, points, corners
                         // and tie distance are scaled about its screen center.
                         float TScale = F.MultiLineBarsG[i].Scale;//--------1398.06.30
                            // The center is mapped without scaling; it is the fixed point of the
                            // scaling below.
                            TempX = (float)(Myglobals.startX2d + F.MultiLineBarsG[i].CenterX * Myglobals.Zoom2d);
                         TempY = (float)(Myglobals.startY2d - F.MultiLineBarsG[i].CenterY * Myglobals.Zoom2d);
                    F.MultiLineBarsG[i].CenterX2D = TempX;
                    F.MultiLineBarsG[i].CenterY2D = TempY;

                    // Tie distance in pixels, scaled the same way as the outline.
                    F.MultiLineBarsG[i].TIED2D = (float)(F.MultiLineBarsG[i].TIEDR * Myglobals.Zoom2d) * TScale;
                         float  TX1, TY1, TX2, TY2;
                        // ---------------------1398.03.09  محاسبه دورخارجی
                        for (int j = 1; j <= (F.MultiLineBarsG[i].PointNumbers+2); j++)//-----------1400.8.29 قبلا تا 13 بود و نقطه 14 خود نقطه اول بود ولی در اصلاحات ماده سی و شش تبریز برعکس شد
                         {
                             // The loop runs from 1 to PointNumbers + 2 inclusive, so every
                             // per-wall array here must have at least PointNumbers + 3 slots.
                             TX1 = (float)(Myglobals.startX2d + F.MultiLineBarsG[i].EDX1R[j] * Myglobals.Zoom2d);
                             TY1 = (float)(Myglobals.startY2d - F.MultiLineBarsG[i].EDY1R[j] * Myglobals.Zoom2d);
                             TX2 = (float)(Myglobals.startX2d + F.MultiLineBarsG[i].EDX2R[j] * Myglobals.Zoom2d);
                             TY2 = (float)(Myglobals.startY2d - F.MultiLineBarsG[i].EDY2R[j] * Myglobals.Zoom2d);
                        // Scales about the center: center + (p − center) × Scale. Example: center
                        // x 100, point x 120, Scale 1.5 gives 130. Scale 1 leaves the point where
                        // it is.
                        F.MultiLineBarsG[i].EDX12D[j] = TempX + (TX1 - TempX) * TScale;
                        F.MultiLineBarsG[i].EDY12D[j] = TempY + (TY1 - TempY) * TScale;
                        F.MultiLineBarsG[i].EDX22D[j] = TempX + (TX2 - TempX) * TScale;
                        F.MultiLineBarsG[i].EDY22D[j] = TempY + (TY2 - TempY) * TScale;

                             //--------
                             TX1 = (float)(Myglobals.startX2d + F.MultiLineBarsG[i].PointXR[j] * Myglobals.Zoom2d);
                             TY1 = (float)(Myglobals.startY2d - F.MultiLineBarsG[i].PointYR[j] * Myglobals.Zoom2d);
                        // Points use the same scaling about the center as the edges.
                        F.MultiLineBarsG[i].PointX2D[j] = TempX + (TX1 - TempX) * TScale;
                        F.MultiLineBarsG[i].PointY2D[j] = TempY + (TY1 - TempY) * TScale;

                             TX1 = (float)(Myglobals.startX2d + F.MultiLineBarsG[i].CornerXR[j] * Myglobals.Zoom2d);
                             TY1 = (float)(Myglobals.startY2d - F.MultiLineBarsG[i].CornerYR[j] * Myglobals.Zoom2d);
                        // Corners are scaled the same way, so edges, points and corners stay
                        // consistent with one another.
                        F.MultiLineBarsG[i].CornerX2D[j] = TempX + (TX1 - TempX) * TScale;
                        F.MultiLineBarsG[i].CornerY2D[j] = TempY + (TY1 - TempY) * TScale;

                         }//---------------------- for (int j = 1; j <= ((MainForm)F).MultiLineBarsG[i].PointNumbers + 2; j++)
                          //----------------1398.03.09 رسم ستون هایی که به صورت ماتریسی  داغ می شوند-------------------
                            var IndxBar1 = from x in IndxBar
                                           where F.BarG[x].InREC == i
                                           select x;
                            // Bars whose InREC equals this wall's index. This reads the X2D/Y2D
                            // already set by the bar loop above, so that loop must come first.
                            int[] IndxBarX = IndxBar1.ToArray();

                         // When the wall is resized, its bars are moved by the same factor about
                         // the same center so they stay in place inside the outline.
                         if (TScale != 1)
                         {
                             for (int k = 0; k < IndxBarX.Length; k++)
                             {
                                 int j = IndxBarX[k];
                                 // Skips slot 0, which the query returns whenever BarG[0].InREC
                                 // happens to equal i.
                                 if (j != 0)
                                 {
                                     TX1 = F.BarG[j].X2D;
                                     TY1 = F.BarG[j].Y2D;
                                // Moves only the bar's center; its diameter was already scaled by
                                // its own Scale.
                                F.BarG[j].X2D = TempX + (TX1 - TempX) * TScale;
                                F.BarG[j].Y2D = TempY + (TY1 - TempY) * TScale;
                                 }
                             }
                         }

                    }//------------------------ for (int i = 1; i <= Myglobals.RecBarsNumber; i++)
                    //===============تبدیل مختصات مستطیلی دیوار برشی به مختصات نقطه ای 1397.1.8
                    //--------------جدید 
                    for (int i = 1; i <= Myglobals.RecShapeNumber; i++)
                     {
                         // Rectangular shapes scale their edges about their center like the walls
                         // above, but no bars are moved with them.
                         float TScale = F.RecShapeG[i].Scale;//--------1398.06.30
                            TempX = (float)(Myglobals.startX2d + F.RecShapeG[i].CenterX * Myglobals.Zoom2d);
                         TempY = (float)(Myglobals.startY2d - F.RecShapeG[i].CenterY * Myglobals.Zoom2d);
                    F.RecShapeG[i].CenterX2D = TempX;
                    F.RecShapeG[i].CenterY2D = TempY;
                         float TX1, TY1, TX2, TY2;
                         // Indices 1 to 4, one per rectangle side. Slot 0 is not touched.
                         for (int j = 1; j < 5; j++)
                         {
                             TX1 = (float)(Myglobals.startX2d + F.RecShapeG[i].EDX1R[j] * Myglobals.Zoom2d);
                             TY1 = (float)(Myglobals.startY2d - F.RecShapeG[i].EDY1R[j] * Myglobals.Zoom2d);
                             TX2 = (float)(Myglobals.startX2d + F.RecShapeG[i].EDX2R[j] * Myglobals.Zoom2d);
                             TY2 = (float)(Myglobals.startY2d - F.RecShapeG[i].EDY2R[j] * Myglobals.Zoom2d);
                        F.RecShapeG[i].EDX12D[j] = TempX + (TX1 - TempX) * TScale;
                        F.RecShapeG[i].EDY12D[j] = TempY + (TY1 - TempY) * TScale;
                        F.RecShapeG[i].EDX22D[j] = TempX + (TX2 - TempX) * TScale;
                        F.RecShapeG[i].EDY22D[j] = TempY + (TY2 - TempY) * TScale;
                         }//---------------------- for (int j = 1; j < 5; j++)

                     }//------------------------ for (int i = 1; i <= Myglobals.RecShapeNumber; i++)
                     //===============تبدیل مختصات دایره ای دیوار برشی به مختصات نقطه ای
                     
                     for (int i = 1; i <= Myglobals.CircleBarsNumber; i++)
                     {
                         // Circular bar groups scale their 32 outline points and tie distance
                         // about the center, then move their member bars.
                         float TScale = F.CircleLineBarG[i].Scale;//--------1398.06.30
                            TempX = (float)(Myglobals.startX2d + F.CircleLineBarG[i].CenterX * Myglobals.Zoom2d);
                         TempY = (float)(Myglobals.startY2d - F.CircleLineBarG[i].CenterY * Myglobals.Zoom2d);
                    F.CircleLineBarG[i].CenterX2D = TempX;
                    F.CircleLineBarG[i].CenterY2D = TempY;
                    // Zoom and Scale are multiplied in double before the cast, unlike the
                    // multi-line wall, which scales after the cast.
                    F.CircleLineBarG[i].TIED2D = (float)(F.CircleLineBarG[i].TIEDR * Myglobals.Zoom2d * TScale);
                         float TX, TY;
                         // j runs from 1 to 32, so the point arrays need at least 33 slots.
                         for (int j = 1; j < 33; j++)
                         {
                             TX = (float)(Myglobals.startX2d + F.CircleLineBarG[i].PointXR[j] * Myglobals.Zoom2d);
                             TY = (float)(Myglobals.startY2d - F.CircleLineBarG[i].PointYR[j] * Myglobals.Zoom2d);
                        F.CircleLineBarG[i].PointX2D[j] = TempX + (TX - TempX) * TScale;
                        F.CircleLineBarG[i].PointY2D[j] = TempY + (TY - TempY) * TScale;
                         }//---------------------- for (int j = 1; j < 33; j++)
                          //----------------1398.03.09 رسم ستون هایی که به صورت ماتریسی  داغ می شوند-------------------
                            var IndxBar3 = from x in IndxBar
                                           where F.BarG[x].InCircle == i
                                           select x;
                            // Bars linked by InCircle to this circle's index. This also relies on
                            // the bar loop having set X2D/Y2D first.
                            int[] IndxBarX = IndxBar3.ToArray();
                        // Skipped when Scale is 1, since scaling by 1 would leave every bar where
                        // it is.
                        if (TScale != 1)
                         {
                             for (int k = 0; k < IndxBarX.Length; k++)
                             {
                                 int j = IndxBarX[k];
                                 // Slot 0 is skipped here for the same reason as in the wall loop.
                                 if (j != 0)
                                 {
                                     TX = F.BarG[j].X2D;
                                     TY = F.BarG[j].Y2D;
                                F.BarG[j].X2D = TempX + (TX - TempX) * TScale;
                                F.BarG[j].Y2D = TempY + (TY - TempY) * TScale;
                                 }
                             }
                         }

                    }//------------------ for (int i = 1; i <= Myglobals.CircleBarsNumber; i++)
                     //===============تبدیل مختصات دایره ای دیوار برشی به مختصات نقطه ای
                    for (int i = 1; i <= Myglobals.CircleShapeNumber; i++)
                     {
                         // Circular shapes scale their 32 points about the center but move no
                         // bars.
                         float TScale = F.CircleShapeG[i].Scale;//--------1398.06.30
                            TempX = (float)(Myglobals.startX2d + F.CircleShapeG[i].CenterX * Myglobals.Zoom2d);
                         TempY = (float)(Myglobals.startY2d - F.CircleShapeG[i].CenterY * Myglobals.Zoom2d);
                    F.CircleShapeG[i].CenterX2D = TempX;
                    F.CircleShapeG[i].CenterY2D = TempY;
                         float TX, TY;
                         // Same index range as the circular bars: 1 to 32.
                         for (int j = 1; j < 33; j++)
                         {
                             TX = (float)(Myglobals.startX2d + F.CircleShapeG[i].PointXR[j] * Myglobals.Zoom2d);
                             TY = (float)(Myglobals.startY2d - F.CircleShapeG[i].PointYR[j] * Myglobals.Zoom2d);
                        F.CircleShapeG[i].PointX2D[j] = TempX + (TX - TempX) * TScale;
                        F.CircleShapeG[i].PointY2D[j] = TempY + (TY - TempY) * TScale;
                         }//---------------------- for (int j = 1; j < 33; j++)

                     }//------------------------ for (int i = 1; i <= Myglobals.CircleShapeNumber; i++)

                    
                     //=======================
                     //--------------توانائی رسم جدید 1393.2.28 برای دیوار برشی تی شکل
                     for (int i = 1; i <= Myglobals.TeeShapeNumber; i++)
                     {
                    // Tee shapes take no Scale: the center and points are only mapped to pixels.
                    F.TeeShapeG[i].CenterX2D = (float)(Myglobals.startX2d + F.TeeShapeG[i].CenterX * Myglobals.Zoom2d);
                    F.TeeShapeG[i].CenterY2D = (float)(Myglobals.startY2d - F.TeeShapeG[i].CenterY * Myglobals.Zoom2d);
                         // Eight outline points, indices 1 to 8.
                         for (int j = 1; j <= 8; j++)
                         {
                        F.TeeShapeG[i].PointX2D[j] = (float)(Myglobals.startX2d + F.TeeShapeG[i].PointXReal[j] * Myglobals.Zoom2d);
                        F.TeeShapeG[i].PointY2D[j] = (float)(Myglobals.startY2d - F.TeeShapeG[i].PointYReal[j] * Myglobals.Zoom2d);
                         }//---------------------- for (int j = 1; j <= 8; j++)
                     }//------------------------ for (int i = 1; i <= Myglobals.TeeShapeNumber; i++)
                      //=======================
                      //--------------توانائی رسم جدید 1395.5.21 برای دیوار برشی بال دار
                     for (int i = 1; i <= Myglobals.FlangedWallShapeNumber; i++)
                     {
                    // Flanged walls also take no Scale. Their twelve outline points, indices 1 to
                    // 12, are mapped directly.
                    F.FlangedWallShapeG[i].CenterX2D = (float)(Myglobals.startX2d + F.FlangedWallShapeG[i].CenterX * Myglobals.Zoom2d);
                    F.FlangedWallShapeG[i].CenterY2D = (float)(Myglobals.startY2d - F.FlangedWallShapeG[i].CenterY * Myglobals.Zoom2d);
                         for (int j = 1; j <= 12; j++)
                         {
                        F.FlangedWallShapeG[i].PointX2D[j] = (float)(Myglobals.startX2d + F.FlangedWallShapeG[i].PointXReal[j] * Myglobals.Zoom2d);
                        F.FlangedWallShapeG[i].PointY2D[j] = (float)(Myglobals.startY2d - F.FlangedWallShapeG[i].PointYReal[j] * Myglobals.Zoom2d);
                         }//---------------------- for (int j = 1; j <= 12; j++)
                     }//------------------------ for (int i = 1; i <= Myglobals.FlangedWallShapeNumber; i++)
                      //=============

             }//------------------if (Myglobals.DrawDiagram == 0 & Myglobals.TahreekMaskat2d == 0)
               

         }//------------CalculateBarsJoint2d()
    }
}
