/*
 * Fills and outlines region surfaces in two views. In plan, only type 10 regions lying at the
 * selected story's level are painted; in elevation, only regions tagged with the selected
 * elevation number are painted. CalculateSurfacesArchPointelev projects each elevation region's
 * real X, Y, Z vertices through AmsDraw into X2d/Y2d and stores their bounding box, and
 * DrawSurfacesArchelev reads those same fields, so the projection has to run before that drawing.
 * Both draw methods choose a solid, hatch or gradient fill from HatchType and trace every closed
 * edge in black. For selected regions they also add vertex squares and edge-midpoint triangles,
 * whose colour shows which grip is active; the filters and grip rules read shared Myglobals state.
 * Vertex arrays are indexed from 1 to PointNumbers throughout.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using System.Collections.Concurrent;
using System.Windows.Forms.DataVisualization.Charting;
using System.Management;

namespace MIBEZO
{
    partial class DROWcls
    {
        /// <summary>
        /// Paints every qualifying plan region onto the plan image using each region's X2d/Y2d
        /// points and MinX..MaxY bounds as already stored; nothing here recomputes them, so they
        /// need to be current before the call.
        /// </summary>
        public void DrawSurfacesArch2d()
        {
            // Every fill, outline and grip below goes through this one Graphics, obtained for the
            // plan base target's image.
            Graphics G = MIBEZO.Core.Model.GraphicDrawStyle.FromPlanImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanBaseOr(F).Image);
            Pen myPen = new Pen(System.Drawing.Color.Black, 1F);
            Pen pen = new Pen(System.Drawing.Color.Black, 1F);
            // Edge endpoints live outside the edge loop because the grip code reads X1..Y2 of the
            // edge that was just drawn.
            float X1 = new float(), Y1 = new float(), X2 = new float(), Y2 = new float();

            // Region indices run from 1 to RegionObjectNumber inclusive.
            for (int I = 1; I <= Myglobals.RegionObjectNumber; I++)
            {
                // A region is drawn only when its Visible flag equals 0 and its layer is switched
                // on in LayerObject.Visible.
                if (F.RegionObject[I].Visible == 0 && LayerObject.Visible[F.RegionObject[I].InLayer])
                {
                    // Only type 10 regions whose first vertex height ZReal[1] is within tollerance
                    // of the selected story's level appear; e.g. with level 3.0 and tollerance
                    // 0.05, a first vertex at 3.04 is accepted and one at 3.06 is rejected.
                    if (F.RegionObject[I].Type == 10 &&
                        Math.Abs(F.RegionObject[I].ZReal[1] - levelValue[Myglobals.SelectedStory]) <= (tollerance))
                    {
                        // The polygon holds vertices 1..PointNumbers plus one closing slot that
                        // repeats vertex 1, hence the size PointNumbers + 2.
                        PointF[] V = new PointF[F.RegionObject[I].PointNumbers + 2];
                        for (int j = 1; j < F.RegionObject[I].PointNumbers + 1; j++)
                        {
                            V[j].X = F.RegionObject[I].X2d[j];
                            V[j].Y = F.RegionObject[I].Y2d[j];
                        }
                        V[F.RegionObject[I].PointNumbers + 1].X = V[1].X;
                        V[F.RegionObject[I].PointNumbers + 1].Y = V[1].Y;

                        int Typ;
                        string ForCol, BackCol;
                        float X11, Y11, X22, Y22;
                        int Opac;

                        Typ = F.RegionObject[I].HatchType;
                        ForCol = F.RegionObject[I].ForeColor;
                        BackCol = F.RegionObject[I].BackColor;
                        X11 = F.RegionObject[I].MinX;
                        Y11 = F.RegionObject[I].MinY;
                        X22 = F.RegionObject[I].MaxX;
                        Y22 = F.RegionObject[I].MaxY;
                        // Fill colours get alpha 150 of 255, so whatever is already on the image
                        // shows through the surface.
                        Opac = 150;

                        // HatchType picks the fill: 1 is solid fore colour, 2 is a named hatch
                        // pattern, 3 is a gradient; any other value leaves the region unfilled but
                        // still outlined.
                        if (Typ == 1)
                        {
                            Brush SolBrush = new SolidBrush(System.Drawing.Color.FromArgb(Opac, System.Drawing.Color.FromName(ForCol)));
                            G.FillPolygon(SolBrush, V);
                        }
                        if (Typ == 2)
                        {
                            String Nam = F.RegionObject[I].HatchName;
                            // HatchName is matched to a HatchStyle member ignoring case, e.g.
                            // "diagonalcross" gives HatchStyle.DiagonalCross; a name that matches
                            // no member makes Enum.Parse throw, which ends the whole draw pass.
                            HatchStyle HS = (HatchStyle)Enum.Parse(typeof(HatchStyle), Nam, true);
                            // The hatch background is nearly transparent at alpha 30, so mainly
                            // the pattern lines in the fore colour show.
                            HatchBrush HBrush = new System.Drawing.Drawing2D.HatchBrush(HS,
                                                System.Drawing.Color.FromArgb(Opac, System.Drawing.Color.FromName(ForCol)),
                                                System.Drawing.Color.FromArgb(30, System.Drawing.Color.FromName(BackCol))
                                                );
                            G.FillPolygon(HBrush, V);
                        }
                        if (Typ == 3)
                        {
                            // The gradient runs across the region's bounding box, from (MinX,
                            // MinY) in the fore colour to (MaxX, MaxY) in the back colour.
                            LinearGradientBrush GBrush = new LinearGradientBrush(new PointF(X11, Y11), new PointF(X22, Y22),
                                                        System.Drawing.Color.FromArgb(Opac, System.Drawing.Color.FromName(ForCol)),
                                                        System.Drawing.Color.FromArgb(Opac, System.Drawing.Color.FromName(BackCol))
                                                        );
                            G.FillPolygon(GBrush, V);
                        }


                        #region Drawing border lines
                        // Selection states 1 and 2 give the outline a dash pattern of 5 on, 3 off,
                        // in multiples of the pen width; any other state draws it solid.
                        if (F.RegionObject[I].Selected == 1 || F.RegionObject[I].Selected == 2)
                        {
                            float[] dashValues = { 5, 3, 5, 3 };
                            myPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1F);
                            myPen.DashPattern = dashValues;
                        }
                        else
                        {
                            myPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1F);
                        }

                        int pN = F.RegionObject[I].PointNumbers;

                        // Each pass draws edge j from vertex j to vertex j+1; with 4 points the
                        // edges are 1-2, 2-3, 3-4 and 4-1.
                        for (int j = 1; j <= pN; j++)
                        {
                            X1 = F.RegionObject[I].X2d[j];
                            Y1 = F.RegionObject[I].Y2d[j];
                            // The last vertex wraps back to vertex 1 so the outline closes.
                            if (j != F.RegionObject[I].PointNumbers)
                            {
                                X2 = F.RegionObject[I].X2d[j + 1];
                                Y2 = F.RegionObject[I].Y2d[j + 1];
                            }
                            else
                            {
                                X2 = F.RegionObject[I].X2d[1];
                                Y2 = F.RegionObject[I].Y2d[1];
                            }
                            G.DrawLine(myPen, X1, Y1, X2, Y2);

                            // Grips are drawn only when TahreekMaskat2d is zero, no move, rotate,
                            // mirror or scale mode is on, and no extend, trim or offset factor is
                            // set; otherwise only the outline is drawn.
                            if ((Myglobals.TahreekMaskat2d == 0d) && (Myglobals.MoveElements == 0) && (Myglobals.RotateElements == 0) && (Myglobals.MirrorElements == 0) && (Myglobals.ScaleElements == 0))
                            {
                                {
                                    if (Myglobals.ToExtendFactor == 0 && Myglobals.ToTrimFactor == 0 && Myglobals.ToOffsetFactor == 0)
                                    {

                                        // Selected regions get a 6-pixel square on vertex j and a
                                        // small triangle at the midpoint of edge j.
                                        if (F.RegionObject[I].Selected == 1 || F.RegionObject[I].Selected == 2)
                                        {
                                            float[] dashValues = { 5, 3, 5, 3 };
                                            myPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1F);
                                            myPen.DashPattern = dashValues;
                                            System.Drawing.Color MyCol;

                                            MyCol = System.Drawing.Color.FromName("Blue");
                                            // AnyPoint numbers grips as vertices 1..pN and edge
                                            // midpoints pN+1..2pN; in state 2, the matching vertex
                                            // square turns red instead of blue.
                                            if (F.RegionObject[I].Selected == 2 && F.RegionObject[I].AnyPoint == j) MyCol = System.Drawing.Color.FromName("Red");
                                            Brush S = new SolidBrush(MyCol);
                                            Pen p = new Pen(System.Drawing.Color.Black, 1F);
                                            int RS = 6;
                                            // RS / 2 is integer 3, so the 6 by 6 square spans X1-3
                                            // to X1+3 and is centred on the vertex.
                                            G.FillRectangle(S, X1 - (RS / 2), Y1 - (RS / 2), RS, RS);
                                            G.DrawRectangle(p, X1 - (RS / 2), Y1 - (RS / 2), RS, RS);

                                            //Point Number representation

                                            MyCol = System.Drawing.Color.FromName("Blue");
                                            // With pN = 4 and AnyPoint = 6, the red triangle is on
                                            // edge j = 2, which runs from vertex 2 to vertex 3.
                                            if (F.RegionObject[I].Selected == 2 && F.RegionObject[I].AnyPoint == pN + j)
                                                MyCol = System.Drawing.Color.FromName("Red");
                                            S = new SolidBrush(MyCol);

                                            RS = 9;
                                            // Integer division makes the triangle offsets RS/2 =
                                            // 4, RS/3 = 3 and 2*RS/3 = 6; a midpoint of (100, 50)
                                            // gives corners (96, 53), (104, 53) and (100, 44).
                                            float XX = ((X1 + X2) / 2), YY = ((Y1 + Y2) / 2);
                                            V = new PointF[4];
                                            // In plan, the int cast cuts corners to whole pixels;
                                            // a midpoint X of 100.5 gives 96.5, which truncates to
                                            // 96.
                                            V[0].X = (int)(XX - RS / 2); V[0].Y = (int)(YY + RS / 3);
                                            V[1].X = (int)(XX + RS / 2); V[1].Y = (int)(YY + RS / 3);
                                            V[2].X = (int)(XX); V[2].Y = (int)(YY - (2 * RS / 3));
                                            // The fourth corner repeats the first, so the three
                                            // strokes below trace a closed triangle over
                                            // V[0]..V[3].
                                            V[3] = V[0];
                                            G.FillPolygon(S, V);
                                            G.DrawLine(pen, V[0].X, V[0].Y, V[1].X, V[1].Y);
                                            G.DrawLine(pen, V[1].X, V[1].Y, V[2].X, V[2].Y);
                                            G.DrawLine(pen, V[2].X, V[2].Y, V[3].X, V[3].Y);

                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
        }
        /// <summary>
        /// Paints the given hatch brush over an 8 by 8 bitmap and returns a TextureBrush built from
        /// that tile.
        /// </summary>
        private TextureBrush TBrush(HatchBrush HBrush)
        {
            using (Bitmap B = new Bitmap(8, 8))
            {
                using (Graphics G1 = Graphics.FromImage(B))
                {
                    G1.FillRectangle(HBrush, 0, 0, 8, 8);
                    TextureBrush MyTBrush = new TextureBrush(B);
                    return MyTBrush;
                }
            }
        }

        //ELEVATION VIEWS

        public void CalculateSurfacesArchPointelev()
        {
            double X11, Y11;
            // EnsureCapacity on ElevViewportCache.Regions is given the elevation region count
            // before the loop. Every elevation region is projected, not only the ones in the
            // selected elevation.
            MIBEZO.Core.Model.ElevViewportCache.Regions.EnsureCapacity(Myglobals.RegionObjectNumberE);
            {
                X11 = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
                Y11 = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
                for (int I = 1; I <= Myglobals.RegionObjectNumberE; I++)
                {
                    // The bounding box starts from sentinels of ±1,000,000 and closes in on the
                    // projected points; a region with no points keeps MinX 1000000 and MaxX
                    // -1000000.
                    float MnX = 1000000, MnY = 1000000, MxX = -1000000, MxY = -1000000;
                    for (int j = 1; j <= F.RegionObjectE[I].PointNumbers; j++)
                    {
                        {
                            double X, Y, Z;
                            X = F.RegionObjectE[I].XReal[j];
                            Y = F.RegionObjectE[I].YReal[j];
                            Z = F.RegionObjectE[I].ZReal[j];

                            // getElevationPoint leaves its result in AmsDraw.Xdouble and
                            // AmsDraw.Ydouble, which are read straight after, so each vertex's
                            // result is taken before the next call replaces it.
                            AmsDraw.getElevationPoint(X, Y, Z);

                            F.RegionObjectE[I].X2d[j] = (float)AmsDraw.Xdouble;
                            F.RegionObjectE[I].Y2d[j] = (float)AmsDraw.Ydouble;
                            if (F.RegionObjectE[I].X2d[j] > MxX) MxX = F.RegionObjectE[I].X2d[j];
                            if (F.RegionObjectE[I].X2d[j] < MnX) MnX = F.RegionObjectE[I].X2d[j];
                            if (F.RegionObjectE[I].Y2d[j] > MxY) MxY = F.RegionObjectE[I].Y2d[j];
                            if (F.RegionObjectE[I].Y2d[j] < MnY) MnY = F.RegionObjectE[I].Y2d[j];
                        }
                    }
                    // These bounds become the start and end points of the type 3 gradient in
                    // DrawSurfacesArchelev.
                    F.RegionObjectE[I].MinX = MnX;
                    F.RegionObjectE[I].MinY = MnY;
                    F.RegionObjectE[I].MaxX = MxX;
                    F.RegionObjectE[I].MaxY = MxY;

                }
            }

        }
        /// <summary>
        /// Elevation counterpart of the plan drawing. It applies the same fill, outline and grip
        /// rules to RegionObjectE, using the coordinates and bounds that
        /// CalculateSurfacesArchPointelev stored.
        /// </summary>
        public void DrawSurfacesArchelev()
        {
            // All elevation drawing goes through this Graphics, obtained for the elevation base
            // target's image.
            Graphics G = MIBEZO.Core.Model.GraphicDrawStyle.FromElevImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.ElevBaseOr(F).Image);
            Pen myPen = new Pen(System.Drawing.Color.Black, 1F);
            Pen pen = new Pen(System.Drawing.Color.Black, 1F);
            float X1 = new float(), Y1 = new float(), X2 = new float(), Y2 = new float();

            // Region indices run from 1 to RegionObjectNumberE inclusive.
            for (int I = 1; I <= Myglobals.RegionObjectNumberE; I++)
            {
                if (F.RegionObjectE[I].Visible == 0 && LayerObject.Visible[F.RegionObjectE[I].InLayer])
                {
                    // Instead of a height test, a region is drawn only when its AtElevation equals
                    // the selected elevation number SelectedelevN.
                    if (F.RegionObjectE[I].AtElevation == Myglobals.SelectedelevN)
                    {
                        // Sized PointNumbers + 2 so that slot PointNumbers + 1 can repeat vertex 1
                        // and close the polygon.
                        PointF[] V = new PointF[F.RegionObjectE[I].PointNumbers + 2];
                        for (int j = 1; j < F.RegionObjectE[I].PointNumbers + 1; j++)
                        {
                            V[j].X = F.RegionObjectE[I].X2d[j];
                            V[j].Y = F.RegionObjectE[I].Y2d[j];
                        }
                        V[F.RegionObjectE[I].PointNumbers + 1].X = V[1].X;
                        V[F.RegionObjectE[I].PointNumbers + 1].Y = V[1].Y;

                        int Typ;
                        string ForCol, BackCol;
                        float X11, Y11, X22, Y22;
                        int Opac;

                        Typ = F.RegionObjectE[I].HatchType;
                        ForCol = F.RegionObjectE[I].ForeColor;
                        BackCol = F.RegionObjectE[I].BackColor;
                        X11 = F.RegionObjectE[I].MinX;
                        Y11 = F.RegionObjectE[I].MinY;
                        X22 = F.RegionObjectE[I].MaxX;
                        Y22 = F.RegionObjectE[I].MaxY;
                        // Alpha 150 lets earlier drawing on the elevation image show through the
                        // fill.
                        Opac = 150;

                        if (Typ == 1)
                        {
                            Brush SolBrush = new SolidBrush(System.Drawing.Color.FromArgb(Opac, System.Drawing.Color.FromName(ForCol)));
                            G.FillPolygon(SolBrush, V);
                        }
                        if (Typ == 2)
                        {
                            String Nam = F.RegionObjectE[I].HatchName;
                            // A HatchName that matches no HatchStyle member, ignoring case, makes
                            // Enum.Parse throw and stops the pass.
                            HatchStyle HS = (HatchStyle)Enum.Parse(typeof(HatchStyle), Nam, true);
                            HatchBrush HBrush = new HatchBrush(HS,
                                                System.Drawing.Color.FromArgb(Opac, System.Drawing.Color.FromName(ForCol)),
                                                System.Drawing.Color.FromArgb(30, System.Drawing.Color.FromName(BackCol))
                                                );
                            G.FillPolygon(HBrush, V);
                        }
                        if (Typ == 3)
                        {
                            // The gradient corners come from the bounds written by
                            // CalculateSurfacesArchPointelev, so they follow the last projection.
                            LinearGradientBrush GBrush = new LinearGradientBrush(new PointF(X11, Y11), new PointF(X22, Y22),
                                                        System.Drawing.Color.FromArgb(Opac, System.Drawing.Color.FromName(ForCol)),
                                                        System.Drawing.Color.FromArgb(Opac, System.Drawing.Color.FromName(BackCol))
                                                        );
                            G.FillPolygon(GBrush, V);
                        }

                        #region Drawing border lines
                        // Dashed 5-on, 3-off outline for selection states 1 and 2, solid
                        // otherwise.
                        if (F.RegionObjectE[I].Selected == 1 || F.RegionObjectE[I].Selected == 2)
                        {
                            float[] dashValues = { 5, 3, 5, 3 };
                            myPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1F);
                            myPen.DashPattern = dashValues;
                        }
                        else
                        {
                            myPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1F);
                        }




                        int pN = F.RegionObjectE[I].PointNumbers;

                        for (int j = 1; j <= pN; j++)
                        {
                            X1 = F.RegionObjectE[I].X2d[j];
                            Y1 = F.RegionObjectE[I].Y2d[j];
                            // Edge pN wraps to vertex 1, closing the outline.
                            if (j != F.RegionObjectE[I].PointNumbers)
                            {
                                X2 = F.RegionObjectE[I].X2d[j + 1];
                                Y2 = F.RegionObjectE[I].Y2d[j + 1];
                            }
                            else
                            {
                                X2 = F.RegionObjectE[I].X2d[1];
                                Y2 = F.RegionObjectE[I].Y2d[1];
                            }
                            G.DrawLine(myPen, X1, Y1, X2, Y2);

                            // Unlike the plan, no TahreekMaskat2d test applies here; grips still
                            // need every move, rotate, mirror and scale mode off and no extend,
                            // trim or offset factor set.
                            if ((Myglobals.MoveElements == 0) && (Myglobals.RotateElements == 0) && (Myglobals.MirrorElements == 0) && (Myglobals.ScaleElements == 0))
                            {
                                if (Myglobals.ToExtendFactor == 0 && Myglobals.ToTrimFactor == 0 && Myglobals.ToOffsetFactor == 0)
                                {
                                    if (F.RegionObjectE[I].Selected == 1 || F.RegionObjectE[I].Selected == 2)
                                    {
                                        float[] dashValues = { 5, 3, 5, 3 };
                                        myPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1F);
                                        myPen.DashPattern = dashValues;
                                        System.Drawing.Color MyCol;

                                        MyCol = System.Drawing.Color.FromName("Blue");
                                        // A red vertex square marks AnyPoint == j while the region
                                        // is in selection state 2.
                                        if (F.RegionObjectE[I].Selected == 2 && F.RegionObjectE[I].AnyPoint == j) MyCol = System.Drawing.Color.FromName("Red");
                                        Brush S = new SolidBrush(MyCol);
                                        Pen p = new Pen(System.Drawing.Color.Black, 1F);
                                        int RS = 6;
                                        G.FillRectangle(S, X1 - (RS / 2), Y1 - (RS / 2), RS, RS);
                                        G.DrawRectangle(p, X1 - (RS / 2), Y1 - (RS / 2), RS, RS);

                                        //Point Number representation

                                        MyCol = System.Drawing.Color.FromName("Blue");
                                        // Edge-midpoint grips are numbered pN + j, so with pN = 3
                                        // an AnyPoint of 5 reddens the triangle on edge 2.
                                        if (F.RegionObjectE[I].Selected == 2 && F.RegionObjectE[I].AnyPoint == pN + j)
                                            MyCol = System.Drawing.Color.FromName("Red");
                                        S = new SolidBrush(MyCol);

                                        RS = 9;
                                        float XX = ((X1 + X2) / 2), YY = ((Y1 + Y2) / 2);
                                        V = new PointF[4];
                                        // Without the int cast used in plan, triangle corners keep
                                        // fractional positions; a midpoint X of 100.5 gives
                                        // corners at 96.5 and 104.5.
                                        V[0].X = (XX - RS / 2); V[0].Y = (YY + RS / 3);
                                        V[1].X = (XX + RS / 2); V[1].Y = (YY + RS / 3);
                                        V[2].X = (XX); V[2].Y = (YY - (2 * RS / 3));
                                        // Repeating the first corner lets the three strokes below
                                        // close the triangle outline.
                                        V[3] = V[0];
                                        G.FillPolygon(S, V);
                                        G.DrawLine(pen, V[0].X, V[0].Y, V[1].X, V[1].Y);
                                        G.DrawLine(pen, V[1].X, V[1].Y, V[2].X, V[2].Y);
                                        G.DrawLine(pen, V[2].X, V[2].Y, V[3].X, V[3].Y);

                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
