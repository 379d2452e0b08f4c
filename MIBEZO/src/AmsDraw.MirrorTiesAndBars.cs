/*
 * Mirrors reinforcement drawing objects across a line through (X1, Y1) and (X2, Y2): multi-line
 * tie groups in the first method and single bars in the second. Both methods turn the line into a
 * direction angle tiedir in degrees. Each point is moved by twice Thedistance along the unit
 * vector (−sin tiedir, cos tiedir), read right after a DistanceCalc call on that point. Records
 * live in the MainForm arrays MultiLineBarsG and BarG. When hala is 0 a mirrored copy is appended
 * after the shared counter in Myglobals; otherwise record i is overwritten in place.
 */
using System;

using Tao.OpenGl;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Windows.Forms;
using System.Management;

using IO = System.IO;


using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using System.Resources;
using LibTessDotNet;
using NetTopologySuite.Geometries;

using ETABSv1;
using MIBEZO;
namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Mirrors tie group i across the line from (X1, Y1) to (X2, Y2). It copies the group's ED,
        /// point and corner coordinates (indices 1 to Number + 1) into local arrays and reflects
        /// them and the center. It then swaps entries 1↔2 and 3↔4 in the first three array pairs,
        /// mirrors AnyPoint, and recomputes each corner's start angle. The result goes to a new
        /// MultiLineBarsG record when hala is 0, or back into record i otherwise. The In*Shape
        /// arguments are stored only on a new record.
        /// </summary>
        public static void AddTieToRecMirror(int i, double X1, double Y1, double X2, double Y2, int InRecShape, int InFlangedWallShape, int InTeeShape, int hala)
        {
            // Radians divided by this constant give degrees, which is how the Atan results below
            // are converted.
            const double DegToRad = Math.PI / 180.0;

            double tiedir = 0;
            double SketchAngle = 0;
            // A vertical line is caught here before the slope is taken, so the division by X2 − X1
            // below never divides by zero.
            if (X2 == X1) { tiedir = 90.0; SketchAngle = 90.0; }
            else
            {
                // Atan of the absolute slope gives an angle between 0 and 90 degrees; the chain
                // below places it in the right quadrant from the signs of the coordinate
                // differences.
                tiedir = (Math.Atan(Math.Abs(Y2 - Y1) / (Math.Abs(X2 - X1)))) / DegToRad;
                SketchAngle = (Math.Atan(Math.Abs(Y2 - Y1) / ((Math.Abs(X2 - X1))))) / DegToRad;
                // Any horizontal line becomes 180 whatever its direction. Otherwise, for
                // (0,0)→(1,1) atan(1) = 45 is kept as 45; for (1,1)→(0,0) it becomes 180 + 45 =
                // 225; for (0,1)→(1,0) it becomes −45; for (1,0)→(0,1) it becomes 135.
                if (Y2 == Y1) { tiedir = 180.0; }
                else if (X1 > X2 && Y1 > Y2) { tiedir = 180.0 + Math.Abs(tiedir); }
                else if (X2 > X1 && Y2 > Y1) { tiedir = Math.Abs(tiedir); }
                else if (X1 < X2 && Y1 > Y2) { tiedir = -Math.Abs(tiedir); }
                else if (X2 < X1 && Y2 > Y1) { tiedir = 180.0 - Math.Abs(tiedir); }
            }


            // The returned form is cast to MainForm at every access below, so a null result or a
            // form of another type throws before anything is written.
            System.Windows.Forms.Form form = MainForm.TryGetMainForm();
            int NumberOfEDParts = 4;
            int MaxCountREC = 3;
            // Point arrays are 1-based and run from 1 to Number + 1, so every array of record i
            // must hold at least Number + 2 entries.
            int Number = ((MainForm)form).MultiLineBarsG[i].PointNumbers;
            // The Z of the first ED point is reused as the single Z for every mirrored point and
            // for the center, because the mirror only changes X and Y.
            double TempZ = ((MainForm)form).MultiLineBarsG[i].EDZ1R[1];
            // Length Number + 2 leaves index 0 unused and makes index Number + 1, the loop's last,
            // valid.
            double[] TempX1 = new double[Number + 2];
            double[] TempY1 = new double[Number + 2];
            double[] TempX2 = new double[Number + 2];
            double[] TempY2 = new double[Number + 2];
            double[] TempX3 = new double[Number + 2];
            double[] TempY3 = new double[Number + 2];
            double[] TempX4 = new double[Number + 2];
            double[] TempY4 = new double[Number + 2];
            for (int ii = 1; ii <= Number + 1; ii++)
            {

                TempX1[ii] = ((MainForm)form).MultiLineBarsG[i].EDX1R[ii];
                TempY1[ii] = ((MainForm)form).MultiLineBarsG[i].EDY1R[ii];
                TempX2[ii] = ((MainForm)form).MultiLineBarsG[i].EDX2R[ii];
                TempY2[ii] = ((MainForm)form).MultiLineBarsG[i].EDY2R[ii];
                TempX3[ii] = ((MainForm)form).MultiLineBarsG[i].PointXR[ii];
                TempY3[ii] = ((MainForm)form).MultiLineBarsG[i].PointYR[ii];
                TempX4[ii] = ((MainForm)form).MultiLineBarsG[i].CornerXR[ii];
                TempY4[ii] = ((MainForm)form).MultiLineBarsG[i].CornerYR[ii];
            }
            double TempCenterX = ((MainForm)form).MultiLineBarsG[i].CenterX;
            double TempCenterY = ((MainForm)form).MultiLineBarsG[i].CenterY;
            int AnyP = ((MainForm)form).MultiLineBarsG[i].AnyPoint;
            // Mirroring reverses orientation, so AnyPoint 1 and 2 trade places and so do 3 and 4;
            // any other value is kept unchanged.
            int NewAP = AnyP;
            if (AnyP == 1) NewAP = 2;
            if (AnyP == 2) NewAP = 1;
            if (AnyP == 3) NewAP = 4;
            if (AnyP == 4) NewAP = 3;

            // Reflects the ED start points, ED end points, points and corners of every index with
            // the same formula.
            for (int ii = 1; ii <= Number + 1; ii++)
            {

                // Thedistance is read right after this call and refers to this point only, so each
                // DistanceCalc must stay directly before the two lines that use it.
                DistanceCalc(TempX1[ii], TempY1[ii], X1, Y1, X2, Y2);
                // The shift is (−2·Thedistance·sin tiedir, 2·Thedistance·cos tiedir). For a
                // vertical line tiedir is 90, so only X moves: with Thedistance 3 a point at X = 8
                // goes to X = 2.
                TempX1[ii] = TempX1[ii] - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
                TempY1[ii] = TempY1[ii] + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);
                DistanceCalc(TempX2[ii], TempY2[ii], X1, Y1, X2, Y2);
                TempX2[ii] = TempX2[ii] - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
                TempY2[ii] = TempY2[ii] + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);
                DistanceCalc(TempX3[ii], TempY3[ii], X1, Y1, X2, Y2);
                TempX3[ii] = TempX3[ii] - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
                TempY3[ii] = TempY3[ii] + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);
                DistanceCalc(TempX4[ii], TempY4[ii], X1, Y1, X2, Y2);
                TempX4[ii] = TempX4[ii] - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
                TempY4[ii] = TempY4[ii] + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);

            }
            // The group center is reflected the same way and written to the record after the
            // arrays.
            DistanceCalc(TempCenterX, TempCenterY, X1, Y1, X2, Y2);
            TempCenterX = TempCenterX - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
            TempCenterY = TempCenterY + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);
            {
                // After reflection the order of the first four entries is reversed in pairs: 1↔2
                // and 3↔4 for the ED start, ED end and point arrays. The corner arrays
                // TempX4/TempY4 keep their order. The block needs Number ≥ 3 so that index 4
                // exists.
                double TempX = 0;
                double TempY = 0;
                double Xtemp = 0;
                double Ytemp = 0;
                TempX = TempX1[1];
                TempY = TempY1[1];
                Xtemp = TempX1[2];
                Ytemp = TempY1[2];

                TempX1[1] = Xtemp;
                TempY1[1] = Ytemp;
                TempX1[2] = TempX;
                TempY1[2] = TempY;
                TempX = TempX1[3];
                TempY = TempY1[3];
                Xtemp = TempX1[4];
                Ytemp = TempY1[4];
                TempX1[3] = Xtemp;
                TempY1[3] = Ytemp;
                TempX1[4] = TempX;
                TempY1[4] = TempY;
                TempX = TempX2[1];
                TempY = TempY2[1];
                Xtemp = TempX2[2];
                Ytemp = TempY2[2];
                TempX2[1] = Xtemp;
                TempY2[1] = Ytemp;
                TempX2[2] = TempX;
                TempY2[2] = TempY;
                TempX = TempX2[3];
                TempY = TempY2[3];
                Xtemp = TempX2[4];
                Ytemp = TempY2[4];
                TempX2[3] = Xtemp;
                TempY2[3] = Ytemp;
                TempX2[4] = TempX;
                TempY2[4] = TempY;
                TempX = TempX3[1];
                TempY = TempY3[1];
                Xtemp = TempX3[2];
                Ytemp = TempY3[2];
                TempX3[1] = Xtemp;
                TempY3[1] = Ytemp;
                TempX3[2] = TempX;
                TempY3[2] = TempY;
                TempX = TempX3[3];
                TempY = TempY3[3];
                Xtemp = TempX3[4];
                Ytemp = TempY3[4];
                TempX3[3] = Xtemp;
                TempY3[3] = Ytemp;
                TempX3[4] = TempX;
                TempY3[4] = TempY;





            }
            // hala 0 appends a mirrored copy and leaves tie group i untouched; any other value
            // overwrites group i.
            if (hala == 0)
            {

                // The counter is raised before use, so it always names the last filled slot and
                // the new record goes into the next one. The MultiLineBarsG array must have room
                // for it.
                Myglobals.RecBarsNumber++;
                MultiLineBarsG mbar = new MultiLineBarsG();
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber] = mbar;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].RotationAngle = ((MainForm)form).MultiLineBarsG[i].RotationAngle;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].PointNumbers = ((MainForm)form).MultiLineBarsG[i].PointNumbers;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].InRecShape = InRecShape;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].InFlangedWallShape = InFlangedWallShape;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].InTeeShape = InTeeShape;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].IsMain = ((MainForm)form).MultiLineBarsG[i].IsMain;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].AnyOneInFlanged = ((MainForm)form).MultiLineBarsG[i].AnyOneInFlanged;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].AnyOneInTee = ((MainForm)form).MultiLineBarsG[i].AnyOneInTee;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].Scale = ((MainForm)form).MultiLineBarsG[i].Scale;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].Width = ((MainForm)form).MultiLineBarsG[i].Width;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].Height = ((MainForm)form).MultiLineBarsG[i].Height;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].TIEDR = ((MainForm)form).MultiLineBarsG[i].TIEDR;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].Type = ((MainForm)form).MultiLineBarsG[i].Type;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = ((MainForm)form).MultiLineBarsG[i].EDDistance;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].AnyPoint = NewAP;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].StartL = ((MainForm)form).MultiLineBarsG[i].StartL;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EndL = ((MainForm)form).MultiLineBarsG[i].EndL;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].StartAngle = ((MainForm)form).MultiLineBarsG[i].StartAngle;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EndAngle = ((MainForm)form).MultiLineBarsG[i].EndAngle;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].StartDIR = ((MainForm)form).MultiLineBarsG[i].StartDIR;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EndDIR = ((MainForm)form).MultiLineBarsG[i].EndDIR;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].CORDR = ((MainForm)form).MultiLineBarsG[i].CORDR;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EDDR = ((MainForm)form).MultiLineBarsG[i].EDDR;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = ((MainForm)form).MultiLineBarsG[i].EDDistance;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EDBarsNumbers = ((MainForm)form).MultiLineBarsG[i].EDBarsNumbers;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].CenterX = TempCenterX;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].CenterY = TempCenterY;
                ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].CenterZ = TempZ;

                // Writes the mirrored coordinates of each index into the new record, together with
                // a start angle recomputed so the corner arc still sweeps CornerAngle2 degrees.
                for (int ii = 1; ii <= Number + 1; ii++)
                {
                    double TempCornerAngle1 = ((MainForm)form).MultiLineBarsG[i].CornerAngle1[ii];
                    double TempCornerAngle2 = ((MainForm)form).MultiLineBarsG[i].CornerAngle2[ii];
                    double TempCornerDR = ((MainForm)form).MultiLineBarsG[i].CornerDR[ii];
                    double TempCornerX = ((MainForm)form).MultiLineBarsG[i].CornerXR[ii];
                    double TempCornerY = ((MainForm)form).MultiLineBarsG[i].CornerYR[ii];
                    // The arc's end angle is start plus sweep, wrapped once below 360: 300 + 90
                    // gives 30.
                    double TempEndAngle = TempCornerAngle1 + TempCornerAngle2;
                    if (TempEndAngle >= 360) TempEndAngle = TempEndAngle - 360;
                    // The arc endpoints lie on a circle of diameter CornerDR around the corner
                    // point, at the start angle and at the end angle.
                    double ReadXAngle1 = TempCornerX + (TempCornerDR / 2) * Math.Cos(TempCornerAngle1 * DegToRad);
                    double ReadYAngle1 = TempCornerY + (TempCornerDR / 2) * Math.Sin(TempCornerAngle1 * DegToRad);
                    double ReadXAngle2 = TempCornerX + (TempCornerDR / 2) * Math.Cos(TempEndAngle * DegToRad);
                    double ReadYAngle2 = TempCornerY + (TempCornerDR / 2) * Math.Sin(TempEndAngle * DegToRad);
                    DistanceCalc(ReadXAngle1, ReadYAngle1, X1, Y1, X2, Y2);
                    double NewReadXAngle1 = ReadXAngle1 - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
                    double NewReadYAngle1 = ReadYAngle1 + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);

                    DistanceCalc(ReadXAngle2, ReadYAngle2, X1, Y1, X2, Y2);
                    double NewReadXAngle2 = ReadXAngle2 - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
                    double NewReadYAngle2 = ReadYAngle2 + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);
                    // The corner center is mirrored with the same formula so the new angle can be
                    // measured from it.
                    DistanceCalc(TempCornerX, TempCornerY, X1, Y1, X2, Y2);
                    TempCornerX = TempCornerX - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
                    TempCornerY = TempCornerY + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);
                    // Reflection turns the old end of the arc into the new start. With start 0 and
                    // sweep 90 mirrored across a vertical line, the old end at 90 degrees stays
                    // straight up. The new start is 90, so the arc covers 90 to 180.
                    double NewAngle = Math.Atan2(NewReadYAngle2 - TempCornerY, NewReadXAngle2 - TempCornerX);
                    double NewEndAngle = NewAngle * 180 / Math.PI;
                    // Atan2 returns −180 to 180 degrees; negative results get 360 added, so stored
                    // start angles stay in [0, 360).
                    if (NewEndAngle < 0) NewEndAngle = 360.0 + NewEndAngle;
                    TempCornerAngle1 = NewEndAngle;
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle1[ii] = (float)TempCornerAngle1;
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EDX1R[ii] = TempX1[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EDY1R[ii] = TempY1[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EDZ1R[ii] = TempZ;
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EDX2R[ii] = TempX2[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EDY2R[ii] = TempY2[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].EDZ2R[ii] = TempZ;
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].PointXR[ii] = TempX3[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].PointYR[ii] = TempY3[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].PointZR[ii] = TempZ;
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].CornerXR[ii] = TempX4[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].CornerYR[ii] = TempY4[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].CornerZR[ii] = TempZ;
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].PointSide[ii] = ((MainForm)form).MultiLineBarsG[i].PointSide[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].PointOffset[ii] = ((MainForm)form).MultiLineBarsG[i].PointOffset[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].CornerDR[ii] = ((MainForm)form).MultiLineBarsG[i].CornerDR[ii];
                    ((MainForm)form).MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle2[ii] = ((MainForm)form).MultiLineBarsG[i].CornerAngle2[ii];


                }
            }
            else
            {
               

                ((MainForm)form).MultiLineBarsG[i].CenterX = TempCenterX;
                ((MainForm)form).MultiLineBarsG[i].CenterY = TempCenterY;

                // Same computation as the copy branch, but every value is written back into record
                // i. Each index reads its corner values before writing them, so later indices
                // still see their original data. Sweep, diameter, side and offset stay as they
                // were.
                for (int ii = 1; ii <= Number + 1; ii++)
                {
                    double TempCornerAngle1 = ((MainForm)form).MultiLineBarsG[i].CornerAngle1[ii];
                    double TempCornerAngle2 = ((MainForm)form).MultiLineBarsG[i].CornerAngle2[ii];
                    double TempCornerDR = ((MainForm)form).MultiLineBarsG[i].CornerDR[ii];
                    double TempCornerX = ((MainForm)form).MultiLineBarsG[i].CornerXR[ii];
                    double TempCornerY = ((MainForm)form).MultiLineBarsG[i].CornerYR[ii];
                    double TempEndAngle = TempCornerAngle1 + TempCornerAngle2;
                    if (TempEndAngle >= 360) TempEndAngle = TempEndAngle - 360;
                    double ReadXAngle1 = TempCornerX + (TempCornerDR / 2) * Math.Cos(TempCornerAngle1 * DegToRad);
                    double ReadYAngle1 = TempCornerY + (TempCornerDR / 2) * Math.Sin(TempCornerAngle1 * DegToRad);
                    double ReadXAngle2 = TempCornerX + (TempCornerDR / 2) * Math.Cos(TempEndAngle * DegToRad);
                    double ReadYAngle2 = TempCornerY + (TempCornerDR / 2) * Math.Sin(TempEndAngle * DegToRad);
                    DistanceCalc(ReadXAngle1, ReadYAngle1, X1, Y1, X2, Y2);
                    double NewReadXAngle1 = ReadXAngle1 - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
                    double NewReadYAngle1 = ReadYAngle1 + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);

                    DistanceCalc(ReadXAngle2, ReadYAngle2, X1, Y1, X2, Y2);
                    double NewReadXAngle2 = ReadXAngle2 - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
                    double NewReadYAngle2 = ReadYAngle2 + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);
                    DistanceCalc(TempCornerX, TempCornerY, X1, Y1, X2, Y2);
                    TempCornerX = TempCornerX - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
                    TempCornerY = TempCornerY + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);
                    double NewAngle = Math.Atan2(NewReadYAngle2 - TempCornerY, NewReadXAngle2 - TempCornerX);
                    double NewEndAngle = NewAngle * 180 / Math.PI;
                    if (NewEndAngle < 0) NewEndAngle = 360.0 + NewEndAngle;
                    TempCornerAngle1 = NewEndAngle;
                    ((MainForm)form).MultiLineBarsG[i].CornerAngle1[ii] = (float)TempCornerAngle1;
                    ((MainForm)form).MultiLineBarsG[i].EDX1R[ii] = TempX1[ii];
                    ((MainForm)form).MultiLineBarsG[i].EDY1R[ii] = TempY1[ii];
                    ((MainForm)form).MultiLineBarsG[i].EDZ1R[ii] = TempZ;
                    ((MainForm)form).MultiLineBarsG[i].EDX2R[ii] = TempX2[ii];
                    ((MainForm)form).MultiLineBarsG[i].EDY2R[ii] = TempY2[ii];
                    ((MainForm)form).MultiLineBarsG[i].EDZ2R[ii] = TempZ;
                    ((MainForm)form).MultiLineBarsG[i].PointXR[ii] = TempX3[ii];
                    ((MainForm)form).MultiLineBarsG[i].PointYR[ii] = TempY3[ii];
                    ((MainForm)form).MultiLineBarsG[i].PointZR[ii] = TempZ;
                    ((MainForm)form).MultiLineBarsG[i].CornerXR[ii] = TempX4[ii];
                    ((MainForm)form).MultiLineBarsG[i].CornerYR[ii] = TempY4[ii];
                    ((MainForm)form).MultiLineBarsG[i].CornerZR[ii] = TempZ;
                    ((MainForm)form).MultiLineBarsG[i].AnyPoint = NewAP;
                }

            }
        }

        /// <summary>
        /// Mirrors bar i across the line from (X1, Y1) to (X2, Y2). Only XR and YR change, using
        /// the same reflection as the tie method. hala 0 appends a new BarsG record with InLine,
        /// InREC and InCircle from the arguments; otherwise bar i's position is overwritten.
        /// </summary>
        public static void AddBarsToTieMirror(int i, double X1, double Y1, double X2, double Y2, int InLine, int InREC, int InCircle, int hala)
        {
            const double DegToRad = Math.PI / 180.0;

            double tiedir = 0;
            double SketchAngle = 0;
            // tiedir is derived exactly as in AddTieToRecMirror, so bars and ties mirrored with
            // the same line move consistently.
            if (X2 == X1) { tiedir = 90.0; SketchAngle = 90.0; }
            else
            {
                tiedir = (Math.Atan(Math.Abs(Y2 - Y1) / (Math.Abs(X2 - X1)))) / DegToRad;
                SketchAngle = (Math.Atan(Math.Abs(Y2 - Y1) / ((Math.Abs(X2 - X1))))) / DegToRad;
                if (Y2 == Y1) { tiedir = 180.0; }
                else if (X1 > X2 && Y1 > Y2) { tiedir = 180.0 + Math.Abs(tiedir); }
                else if (X2 > X1 && Y2 > Y1) { tiedir = Math.Abs(tiedir); }
                else if (X1 < X2 && Y1 > Y2) { tiedir = -Math.Abs(tiedir); }
                else if (X2 < X1 && Y2 > Y1) { tiedir = 180.0 - Math.Abs(tiedir); }
            }

            int NumberOfEDParts = 4;
            // The bar's Z, diameter, scale, type, InED and Corner values are read up front and
            // carried unchanged into a new record.
            System.Windows.Forms.Form form = MainForm.TryGetMainForm();
            double TempX = ((MainForm)form).BarG[i].XR;
            double TempY = ((MainForm)form).BarG[i].YR;
            double TempZ = ((MainForm)form).BarG[i].ZR;
            double TempDR = ((MainForm)form).BarG[i].DR;
            float TempScale = ((MainForm)form).BarG[i].Scale;
            int TempType = ((MainForm)form).BarG[i].Type;
            int TempP1 = ((MainForm)form).BarG[i].InED;
            int TempP2 = ((MainForm)form).BarG[i].Corner;

            // Thedistance used below comes from the call on the bar's original X and Y.
            DistanceCalc(TempX, TempY, X1, Y1, X2, Y2);
            DistanceCalc(TempX, TempY, X1, Y1, X2, Y2);
            // Moves the bar by twice Thedistance along (−sin tiedir, cos tiedir). For a horizontal
            // line tiedir is 180, so only Y changes, by −2·Thedistance.
            TempX = TempX - 2 * Thedistance * Math.Cos((90 - tiedir) * DegToRad);
            TempY = TempY + 2 * Thedistance * Math.Sin((90 - tiedir) * DegToRad);
            // hala 0 keeps bar i and adds the mirror as a new bar; any other value moves bar i
            // itself.
            if (hala == 0)
            {
                // Raised before use, so the new bar takes the next free index after the last one;
                // the BarG array must have room for it.
                Myglobals.BarsNumber++;
                BarsG bar = new BarsG();
                ((MainForm)form).BarG[Myglobals.BarsNumber] = bar;
                ((MainForm)form).BarG[Myglobals.BarsNumber].XR = TempX;
                ((MainForm)form).BarG[Myglobals.BarsNumber].YR = TempY;
                ((MainForm)form).BarG[Myglobals.BarsNumber].ZR = TempZ;
                ((MainForm)form).BarG[Myglobals.BarsNumber].DR = TempDR;
                ((MainForm)form).BarG[Myglobals.BarsNumber].Scale = TempScale;
                ((MainForm)form).BarG[Myglobals.BarsNumber].InLine = InLine;
                ((MainForm)form).BarG[Myglobals.BarsNumber].Type = TempType;
                ((MainForm)form).BarG[Myglobals.BarsNumber].InED = TempP1;
                ((MainForm)form).BarG[Myglobals.BarsNumber].InREC = InREC;
                ((MainForm)form).BarG[Myglobals.BarsNumber].Corner = TempP2;
                ((MainForm)form).BarG[Myglobals.BarsNumber].InCircle = InCircle;
            }
            else
            {
                ((MainForm)form).BarG[i].XR = TempX;
                ((MainForm)form).BarG[i].YR = TempY;
                ((MainForm)form).BarG[i].ZR = TempZ;
            }
        }

    }
}
