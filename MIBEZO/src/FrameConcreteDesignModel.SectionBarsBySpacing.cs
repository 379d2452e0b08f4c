/*
 * Builds one rectangular section with its reinforcement and writes it into the shared arrays of
 * the open main form: an outline with edge covers, a closed tie with rounded corners and two
 * hooked ends, four corner bars, and evenly spaced bars along each edge. The section size, centre,
 * covers, tie and bar diameters, spacing and rotation come from the class's static fields; covers,
 * diameters and spacing are divided by 1000, while width, height and centre are used as given. All
 * geometry is first laid out unrotated, with Y increasing upward and every array used from index
 * 1. The new bar set and bars are stored and the Myglobals counters advanced before any rotation.
 * The rotation step then reads the stored items back by those counters and turns them about the
 * section centre.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;

namespace MIBEZO
{
    partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Appends one new shape, one new bar set and their bars after the last indices held in
        /// Myglobals.RecShapeNumber, RecBarsNumber and BarsNumber, so those counters must hold the
        /// last used index and the form arrays must have room beyond them.
        /// </summary>
        public static void InsertFindReinforcement()
        {
            // The form is looked up by its Name; if no open form has that name, F is null and the
            // first cast access below throws.
            Form F = Application.OpenForms["MainForm"];

            // Sign table for the four corner bars, indexed by corner number: +1 or -1 says which
            // way to step inward in X and Y from that outline corner. Corner 1 is top-left
            // (+1,-1), 2 top-right (-1,-1), 3 bottom-right (-1,+1), 4 bottom-left (+1,+1); index 0
            // is never read.
            int[] CX = new int[5], CY = new int[5];
            CX[1] = 1; CY[1] = -1;
            CX[2] = -1; CY[2] = -1;
            CX[3] = -1; CY[3] = 1;
            CX[4] = 1; CY[4] = 1;

            float S = 1f;
            RecShapesG RecShape = new RecShapesG();
            RecShape.Scale = S;
            RecShape.Width = WidthRec; RecShape.Height = HeightRec;
            RecShape.CenterX = CenterX; RecShape.CenterY = CenterY; RecShape.CenterZ = TheZ;
            // Covers are indexed by edge: 1 top, 2 right, 3 bottom, 4 left, which is how they are
            // subtracted from the width and height below.
            RecShape.EDCoverR[1] = EDCoverR[1] / 1000; RecShape.EDCoverR[2] = EDCoverR[2] / 1000;
            RecShape.EDCoverR[3] = EDCoverR[3] / 1000; RecShape.EDCoverR[4] = EDCoverR[4] / 1000;
            RecShape.HasReinforcment = 1;
            // The four outline edges run clockwise from the top-left corner: top left-to-right,
            // right side downward, bottom right-to-left, left side upward.
            RecShape.EDX1R[1] = RecShape.CenterX - RecShape.Width / 2; RecShape.EDY1R[1] = RecShape.CenterY + RecShape.Height / 2; RecShape.EDZ1R[1] = TheZ;
            RecShape.EDX2R[1] = RecShape.CenterX + RecShape.Width / 2; RecShape.EDY2R[1] = RecShape.CenterY + RecShape.Height / 2; RecShape.EDZ2R[1] = TheZ;
            RecShape.EDX1R[2] = RecShape.CenterX + RecShape.Width / 2; RecShape.EDY1R[2] = RecShape.CenterY + RecShape.Height / 2; RecShape.EDZ1R[2] = TheZ;
            RecShape.EDX2R[2] = RecShape.CenterX + RecShape.Width / 2; RecShape.EDY2R[2] = RecShape.CenterY - RecShape.Height / 2; RecShape.EDZ2R[2] = TheZ;
            RecShape.EDX1R[3] = RecShape.CenterX + RecShape.Width / 2; RecShape.EDY1R[3] = RecShape.CenterY - RecShape.Height / 2; RecShape.EDZ1R[3] = TheZ;
            RecShape.EDX2R[3] = RecShape.CenterX - RecShape.Width / 2; RecShape.EDY2R[3] = RecShape.CenterY - RecShape.Height / 2; RecShape.EDZ2R[3] = TheZ;
            RecShape.EDX1R[4] = RecShape.CenterX - RecShape.Width / 2; RecShape.EDY1R[4] = RecShape.CenterY - RecShape.Height / 2; RecShape.EDZ1R[4] = TheZ;
            RecShape.EDX2R[4] = RecShape.CenterX - RecShape.Width / 2; RecShape.EDY2R[4] = RecShape.CenterY + RecShape.Height / 2; RecShape.EDZ2R[4] = TheZ;

            // mx starts at the last used bar index and is pre-incremented before each new bar, so
            // the first bar written goes to BarsNumber + 1.
            int mx, bars;
            mx = Myglobals.BarsNumber;
            // bars and SelectedRecShape are the next free indices for the new bar set and shape;
            // every bar created below records bars in InREC.
            bars = Myglobals.RecBarsNumber + 1;
            int SelectedRecShape = Myglobals.RecShapeNumber + 1;
            double ax = 0, ay = 0, x;
            int edcount = 0;
            double Dx = 0;

            double TIED = TIEDR / 1000;
            double BarD = BarDR / 1000;

            MultiLineBarsG Bars = new MultiLineBarsG();
            Bars.InRecShape = SelectedRecShape;
            Bars.IsMain = 1; Bars.StartDIR = 1; Bars.EndDIR = 1;
            Bars.Scale = S; Bars.RotationAngle = (float)RotationAngle;
            // Width and Height describe the tie's centreline rectangle. Example: width 0.4, covers
            // 0.04 on both sides, tie 0.01 gives 0.4 - 0.08 - 0.01 = 0.31, spanning from left +
            // 0.045 to right - 0.045.
            Bars.Width = WidthRec - RecShape.EDCoverR[2] - RecShape.EDCoverR[4] - TIED;
            Bars.Height = HeightRec - RecShape.EDCoverR[1] - RecShape.EDCoverR[3] - TIED;
            // The origin is the centre of that tie rectangle. It coincides with the section centre
            // only when opposite covers are equal.
            double OriginX = RecShape.EDX1R[1] + RecShape.EDCoverR[4] + Bars.Width / 2 + TIED / 2;
            double OriginY = RecShape.EDY1R[1] - RecShape.EDCoverR[1] - Bars.Height / 2 - TIED / 2;
            Bars.CenterX = OriginX; Bars.CenterY = OriginY; Bars.CenterZ = TheZ;
            Bars.TIEDR = TIED;
            // All four corner bars get the same diameter.
            Bars.CORDR[1] = BarDRCorner / 1000;
            Bars.CORDR[2] = BarDRCorner / 1000;
            Bars.CORDR[3] = BarDRCorner / 1000;
            Bars.CORDR[4] = BarDRCorner / 1000;

            double Length = 0, Distance = BarsDistance / 1000;
            double ED1BLine = 0, ED2BLine = 0, ED3BLine = 0, ED4BLine = 0;
            int ED1Bars = 0, ED2Bars = 0, ED3Bars = 0, ED4Bars = 0;

            // Each edge gets the fewest intermediate bars that keep the gap no larger than
            // Distance over the clear length (Length - 2 * TIED). Example: Length 0.5, TIED 0.01,
            // Distance 0.15 gives 0.48 / 0.15 = 3.2, rounded up to 4 gaps, so 3 bars at 0.48 / 4 =
            // 0.12. A clear length of at most Distance gives 0 bars. Edges 1 and 3 use the width;
            // edges 2 and 4 use the height.
            for (int ED = 1; ED <= 4; ED++)
            {
                if (ED == 1)
                {
                    Length = Bars.Width;
                    // A zero Distance makes the quotient infinite, and Convert.ToInt32 then throws
                    // an OverflowException.
                    ED1Bars = Convert.ToInt32(Math.Ceiling((Length - 2 * TIED) / Distance)) - 1;
                    ED1BLine = Math.Round((Length - 2 * TIED) / (ED1Bars + 1), 3);
                }
                if (ED == 2)
                {
                    Length = Bars.Height;
                    ED2Bars = Convert.ToInt32(Math.Ceiling((Length - 2 * TIED) / Distance)) - 1;
                    ED2BLine = Math.Round((Length - 2 * TIED) / (ED2Bars + 1), 3);
                }
                if (ED == 3)
                {
                    Length = Bars.Width;
                    ED3Bars = Convert.ToInt32(Math.Ceiling((Length - 2 * TIED) / Distance)) - 1;
                    ED3BLine = Math.Round((Length - 2 * TIED) / (ED3Bars + 1), 3);
                }
                if (ED == 4)
                {
                    Length = Bars.Height;
                    ED4Bars = Convert.ToInt32(Math.Ceiling((Length - 2 * TIED) / Distance)) - 1;
                    ED4BLine = Math.Round((Length - 2 * TIED) / (ED4Bars + 1), 3);
                }
            }

            // The stored EDDistance is this rounded design spacing. The placement loop further
            // down recomputes its own spacing from the length between the corner bars.
            Bars.EDDR[1] = BarD; Bars.EDDistance[1] = ED1BLine; Bars.EDBarsNumbers[1] = ED1Bars;
            Bars.EDDR[2] = BarD; Bars.EDDistance[2] = ED2BLine; Bars.EDBarsNumbers[2] = ED2Bars;
            Bars.EDDR[3] = BarD; Bars.EDDistance[3] = ED3BLine; Bars.EDBarsNumbers[3] = ED3Bars;
            Bars.EDDR[4] = BarD; Bars.EDDistance[4] = ED4BLine; Bars.EDBarsNumbers[4] = ED4Bars;

            double RW = Bars.Width, RH = Bars.Height;
            // DP serves both as the inset of each straight tie edge from the rectangle corners and
            // as the radius of the corner arcs.
            double DP = 1.5 * TIED;

            // Five points trace the tie rectangle clockwise from the top-left; point 5 repeats
            // point 1 to close the outline.
            Bars.PointNumbers = 5;
            Bars.PointXR[1] = OriginX - RW / 2; Bars.PointYR[1] = OriginY + RH / 2; Bars.PointZR[1] = TheZ;
            Bars.PointXR[2] = OriginX + RW / 2; Bars.PointYR[2] = OriginY + RH / 2; Bars.PointZR[2] = TheZ;
            Bars.PointXR[3] = OriginX + RW / 2; Bars.PointYR[3] = OriginY - RH / 2; Bars.PointZR[3] = TheZ;
            Bars.PointXR[4] = OriginX - RW / 2; Bars.PointYR[4] = OriginY - RH / 2; Bars.PointZR[4] = TheZ;
            Bars.PointXR[5] = Bars.PointXR[1]; Bars.PointYR[5] = Bars.PointYR[1]; Bars.PointZR[5] = TheZ;

            // Each straight tie edge is shortened by DP at both ends, leaving room for a quarter
            // arc of radius DP at each corner.
            Bars.EDX1R[1] = Bars.PointXR[1] + DP; Bars.EDY1R[1] = Bars.PointYR[1]; Bars.EDZ1R[1] = TheZ;
            Bars.EDX2R[1] = Bars.PointXR[2] - DP; Bars.EDY2R[1] = Bars.PointYR[2]; Bars.EDZ2R[1] = TheZ;
            Bars.EDX1R[2] = Bars.PointXR[2]; Bars.EDY1R[2] = Bars.PointYR[2] - DP; Bars.EDZ1R[2] = TheZ;
            Bars.EDX2R[2] = Bars.PointXR[3]; Bars.EDY2R[2] = Bars.PointYR[3] + DP; Bars.EDZ2R[2] = TheZ;
            Bars.EDX1R[3] = Bars.PointXR[3] - DP; Bars.EDY1R[3] = Bars.PointYR[3]; Bars.EDZ1R[3] = TheZ;
            Bars.EDX2R[3] = Bars.PointXR[4] + DP; Bars.EDY2R[3] = Bars.PointYR[4]; Bars.EDZ2R[3] = TheZ;
            Bars.EDX1R[4] = Bars.PointXR[4]; Bars.EDY1R[4] = Bars.PointYR[4] + DP; Bars.EDZ1R[4] = TheZ;
            Bars.EDX2R[4] = Bars.PointXR[1]; Bars.EDY2R[4] = Bars.PointYR[1] - DP; Bars.EDZ2R[4] = TheZ;

            // Arc centres sit DP inward from each rectangle corner in both X and Y; corner 1 takes
            // the X of top edge's start and the Y of left edge's end.
            Bars.CornerDR[1] = DP; Bars.CornerXR[1] = Bars.EDX1R[1]; Bars.CornerYR[1] = Bars.EDY2R[4]; Bars.CornerZR[1] = TheZ;
            Bars.CornerDR[2] = DP; Bars.CornerXR[2] = Bars.EDX2R[1]; Bars.CornerYR[2] = Bars.EDY1R[2]; Bars.CornerZR[2] = TheZ;
            Bars.CornerDR[3] = DP; Bars.CornerXR[3] = Bars.EDX1R[3]; Bars.CornerYR[3] = Bars.EDY2R[2]; Bars.CornerZR[3] = TheZ;
            Bars.CornerDR[4] = DP; Bars.CornerXR[4] = Bars.EDX2R[3]; Bars.CornerYR[4] = Bars.EDY1R[4]; Bars.CornerZR[4] = TheZ;

            // The hooks leave at 45 degrees, and their straight tails are 0.05 long; this value is
            // not divided by 1000.
            float StartAngle = 45, EndAngle = 45, StartLL = .05f, EndLL = .05f;
            // AP selects which corner carries both hook ends; with AP set to 1 only the first
            // branch below runs.
            int AP = 1;
            Bars.AnyPoint = AP;
            Bars.StartL = Math.Round(StartLL, 4);
            Bars.StartAngle = StartAngle;
            Bars.EndL = Math.Round(EndLL, 4);
            Bars.EndAngle = EndAngle;

            float FX = 0, FY = 0, ToX = 0, ToY = 0, Angle1 = 0, Angle2 = 0;
            double CornerX = 0, CornerY = 0;

            // CornerAngle1 is an arc's start angle and CornerAngle2 its sweep, in degrees
            // counterclockwise from +X. Their sum is the end angle used for the hook at corner 1.
            if (AP == 1)
            {
                Bars.CornerDR[5] = DP; Bars.CornerXR[5] = Bars.EDX1R[1]; Bars.CornerYR[5] = Bars.EDY2R[4]; Bars.CornerZR[5] = TheZ;
                // Corner 1 sweeps 90 to 225 degrees, 45 degrees beyond its quarter, so the tie
                // wraps past the corner into the first hook. Corners 2, 3 and 4 are plain quarter
                // arcs: 0-90, 270-360 and 180-270.
                Bars.CornerAngle1[1] = 90; Bars.CornerAngle2[1] = 180 - StartAngle;
                Bars.CornerAngle1[2] = 0; Bars.CornerAngle2[2] = 90;
                Bars.CornerAngle1[3] = 270; Bars.CornerAngle2[3] = 90;
                Bars.CornerAngle1[4] = 180; Bars.CornerAngle2[4] = 90;
                // A fifth arc on the same centre as corner 1 runs from 45 to 180 degrees and
                // carries the second hook end.
                Bars.CornerAngle1[5] = EndAngle; Bars.CornerAngle2[5] = 180 - EndAngle;
                Angle1 = Bars.CornerAngle1[1]; Angle2 = Bars.CornerAngle2[1];
                CornerX = Bars.CornerXR[1]; CornerY = Bars.CornerYR[1];
            }
            if (AP == 2)
            {
                Bars.CornerDR[5] = DP; Bars.CornerXR[5] = Bars.EDX2R[1]; Bars.CornerYR[5] = Bars.EDY1R[2]; Bars.CornerZR[5] = TheZ;
                Bars.CornerAngle1[1] = 90; Bars.CornerAngle2[1] = 90;
                Bars.CornerAngle1[2] = 0; Bars.CornerAngle2[2] = 180 - StartAngle;
                Bars.CornerAngle1[3] = 270; Bars.CornerAngle2[3] = 90;
                Bars.CornerAngle1[4] = 180; Bars.CornerAngle2[4] = 90;
                Bars.CornerAngle1[5] = 360 - (90 - EndAngle); Bars.CornerAngle2[5] = 90 - EndAngle;
                Angle1 = Bars.CornerAngle1[2]; Angle2 = Bars.CornerAngle2[2];
                CornerX = Bars.CornerXR[2]; CornerY = Bars.CornerYR[2];
            }
            if (AP == 3)
            {
                Bars.CornerDR[5] = DP; Bars.CornerXR[5] = Bars.EDX1R[3]; Bars.CornerYR[5] = Bars.EDY2R[2]; Bars.CornerZR[5] = TheZ;
                Bars.CornerAngle1[1] = 90; Bars.CornerAngle2[1] = 90;
                Bars.CornerAngle1[2] = 0; Bars.CornerAngle2[2] = 90;
                Bars.CornerAngle1[3] = 270; Bars.CornerAngle2[3] = 180 - StartAngle;
                Bars.CornerAngle1[4] = 180; Bars.CornerAngle2[4] = 90;
                Bars.CornerAngle1[5] = 180 + EndAngle; Bars.CornerAngle2[5] = 360 - (180 + EndAngle);
                Angle1 = Bars.CornerAngle1[3]; Angle2 = Bars.CornerAngle2[3];
                CornerX = Bars.CornerXR[3]; CornerY = Bars.CornerYR[3];
            }
            if (AP == 4)
            {
                Bars.CornerDR[5] = DP; Bars.CornerXR[5] = Bars.EDX2R[3]; Bars.CornerYR[5] = Bars.EDY1R[4]; Bars.CornerZR[5] = TheZ;
                Bars.CornerAngle1[1] = 90; Bars.CornerAngle2[1] = 90;
                Bars.CornerAngle1[2] = 0; Bars.CornerAngle2[2] = 90;
                Bars.CornerAngle1[3] = 270; Bars.CornerAngle2[3] = 90;
                Bars.CornerAngle1[4] = 180; Bars.CornerAngle2[4] = 180 - StartAngle;
                Bars.CornerAngle1[5] = 90 + EndAngle; Bars.CornerAngle2[5] = 180 - (90 + EndAngle);
                Angle1 = Bars.CornerAngle1[4]; Angle2 = Bars.CornerAngle2[4];
                CornerX = Bars.CornerXR[4]; CornerY = Bars.CornerYR[4];
            }

            // The first hook starts at the end of the corner 1 arc. With angles 90 + 135 = 225, FX
            // and FY lie DP from the centre at 225 degrees. The tail then runs StartLL along the
            // tangent, 135 degrees reversed, toward the lower right into the section, and is
            // stored as edge 5.
            Dx = Angle1 + Angle2;
            if (Dx > 360) Dx = Dx - 360;
            FX = (float)(CornerX + DP * Math.Cos(Dx * Math.PI / 180));
            FY = (float)(CornerY + DP * Math.Sin(Dx * Math.PI / 180));
            Dx = Dx - 90;
            if (Dx < 0) Dx = Dx + 360;
            ToX = (float)(FX - StartLL * Math.Cos(Dx * Math.PI / 180));
            ToY = (float)(FY - StartLL * Math.Sin(Dx * Math.PI / 180));
            Bars.EDX1R[5] = FX; Bars.EDY1R[5] = FY; Bars.EDZ1R[5] = TheZ;
            Bars.EDX2R[5] = ToX; Bars.EDY2R[5] = ToY; Bars.EDZ2R[5] = TheZ;

            // The second hook starts at the start of arc 5 (45 degrees). Adding 90 gives 135, and
            // subtracting EndLL along it also points the tail toward the lower right, parallel to
            // the first hook; it is stored as edge 6.
            Angle1 = Bars.CornerAngle1[5]; Angle2 = Bars.CornerAngle2[5];
            CornerX = Bars.CornerXR[5]; CornerY = Bars.CornerYR[5];
            Dx = Angle1 + Angle2;
            if (Dx > 360) Dx = Dx - 360;
            FX = (float)(CornerX + DP * Math.Cos(Angle1 * Math.PI / 180));
            FY = (float)(CornerY + DP * Math.Sin(Angle1 * Math.PI / 180));
            Angle1 = Angle1 + 90;
            if (Angle1 > 360) Angle1 = Angle1 - 360;
            ToX = (float)(FX - EndLL * Math.Cos(Angle1 * Math.PI / 180));
            ToY = (float)(FY - EndLL * Math.Sin(Angle1 * Math.PI / 180));
            Bars.EDX1R[6] = FX; Bars.EDY1R[6] = FY; Bars.EDZ1R[6] = TheZ;
            Bars.EDX2R[6] = ToX; Bars.EDY2R[6] = ToY; Bars.EDZ2R[6] = TheZ;

            // Intermediate bars are placed edge by edge just inside the tie. Each bar centre is
            // offset TIED/2 plus half the bar diameter from the tie centreline.
            for (int ed = 1; ed < 5; ed++)
            {
                if (ed == 1)
                {
                    double CORX = Bars.CORDR[1] / 2;
                    double CORX2 = Bars.CORDR[2] / 2;
                    // The usable length runs between the two adjacent corner bars' centres.
                    // Example: Width 0.31, TIED 0.01, corner diameters 0.02 gives 0.31 - 0.01 -
                    // 0.01 - 0.01 = 0.28; with 3 bars, x = 0.07 and bars sit at ax + 0.07, 0.14,
                    // 0.21.
                    Length = Bars.Width - TIED - CORX - CORX2;
                    edcount = Bars.EDBarsNumbers[ed];
                    BarD = Bars.EDDR[ed];
                    x = Length / (edcount + 1);
                    ax = Bars.PointXR[1] + TIED / 2 + CORX;
                    ay = Bars.PointYR[1] - TIED / 2 - BarD / 2;
                    // n runs 1..edcount so no bar is placed on either corner position; a count of
                    // 0 places none.
                    for (int n = 1; n < edcount + 1; n++)
                    {
                        mx = mx + 1;
                        BarsG Bar = new BarsG();
                        Bar.Scale = S;
                        // Coordinates are rounded to 3 decimals; Type 3 marks an edge bar and InED
                        // records its edge.
                        Bar.XR = Math.Round(ax + n * x, 3); Bar.YR = Math.Round(ay, 3); Bar.ZR = TheZ; Bar.DR = BarD;
                        Bar.Selected = 0; Bar.InLine = 0; Bar.Type = 3; Bar.InED = ed; Bar.InREC = bars; Bar.Corner = 0; Bar.InCircle = 0;
                        ((MainForm)F).BarG[mx] = Bar;
                    }
                }
                if (ed == 3)
                {
                    double CORX = Bars.CORDR[3] / 2;
                    double CORX2 = Bars.CORDR[4] / 2;
                    Length = Bars.Width - TIED - CORX - CORX2;
                    edcount = Bars.EDBarsNumbers[ed];
                    BarD = Bars.EDDR[ed];
                    x = Length / (edcount + 1);
                    // The bottom edge is filled left-to-right from the bottom-left point, offset
                    // by corner 4's radius.
                    ax = Bars.PointXR[4] + TIED / 2 + CORX2;
                    ay = Bars.PointYR[4] + TIED / 2 + BarD / 2;
                    for (int n = 1; n < edcount + 1; n++)
                    {
                        mx = mx + 1;
                        BarsG Bar = new BarsG();
                        Bar.Scale = S;
                        Bar.XR = Math.Round(ax + n * x, 3); Bar.YR = Math.Round(ay, 3); Bar.ZR = TheZ; Bar.DR = BarD;
                        Bar.Selected = 0; Bar.InLine = 0; Bar.Type = 3; Bar.InED = ed; Bar.InREC = bars; Bar.Corner = 0; Bar.InCircle = 0;
                        ((MainForm)F).BarG[mx] = Bar;
                    }
                }
                if (ed == 2)
                {
                    double CORX = Bars.CORDR[2] / 2;
                    double CORX2 = Bars.CORDR[3] / 2;
                    Length = Bars.Height - TIED - CORX - CORX2;
                    edcount = Bars.EDBarsNumbers[ed];
                    BarD = Bars.EDDR[ed];
                    x = Length / (edcount + 1);
                    // The right edge is filled bottom-to-top at a fixed X just inside the right
                    // tie line, starting above corner 3.
                    ax = Bars.PointXR[3] - TIED / 2 - BarD / 2;
                    ay = Bars.PointYR[3] + TIED / 2 + CORX2;
                    for (int n = 1; n < edcount + 1; n++)
                    {
                        mx = mx + 1;
                        BarsG Bar = new BarsG();
                        Bar.Scale = S;
                        Bar.XR = Math.Round(ax, 3); Bar.YR = Math.Round(ay + n * x, 3); Bar.ZR = TheZ; Bar.DR = BarD;
                        Bar.Selected = 0; Bar.InLine = 0; Bar.Type = 3; Bar.InED = ed; Bar.InREC = bars; Bar.Corner = 0; Bar.InCircle = 0;
                        ((MainForm)F).BarG[mx] = Bar;
                    }
                }
                if (ed == 4)
                {
                    double CORX = Bars.CORDR[4] / 2;
                    double CORX2 = Bars.CORDR[1] / 2;
                    Length = Bars.Height - TIED - CORX - CORX2;
                    edcount = Bars.EDBarsNumbers[ed];
                    BarD = Bars.EDDR[ed];
                    x = Length / (edcount + 1);
                    // The left edge is also filled bottom-to-top from the bottom-left point. Its
                    // start offset uses corner 4's radius, and its length subtracts the radii of
                    // corners 4 and 1.
                    ax = Bars.PointXR[4] + TIED / 2 + BarD / 2;
                    ay = Bars.PointYR[4] + TIED / 2 + CORX;
                    for (int n = 1; n < edcount + 1; n++)
                    {
                        mx = mx + 1;
                        BarsG Bar = new BarsG();
                        Bar.Scale = S;
                        Bar.XR = Math.Round(ax, 3); Bar.YR = Math.Round(ay + n * x, 3); Bar.ZR = TheZ; Bar.DR = BarD;
                        Bar.Selected = 0; Bar.InLine = 0; Bar.Type = 3; Bar.InED = ed; Bar.InREC = bars; Bar.Corner = 0; Bar.InCircle = 0;
                        ((MainForm)F).BarG[mx] = Bar;
                    }
                }
            }

            // One corner bar per outline corner is placed inward from that corner by cover, full
            // tie thickness and bar radius, using the CX/CY signs.
            for (int Corner = 1; Corner < 5; Corner++)
            {
                mx = mx + 1;
                BarsG Bar = new BarsG();
                Bar.Scale = S;
                BarD = Bars.CORDR[Corner];

                if (Corner == 1)
                {
                    // Example for corner 1: left 0, top 0.5, cover 0.04, TIED 0.01, diameter 0.02
                    // gives X = 0 + 0.01 + 0.01 + 0.04 = 0.06 and Y = 0.5 - 0.06 = 0.44.
                    Bar.XR = Math.Round(RecShape.EDX1R[1] + CX[Corner] * (BarD / 2) + CX[Corner] * TIED + CX[Corner] * RecShape.EDCoverR[4], 3);
                    Bar.YR = Math.Round(RecShape.EDY1R[1] + CY[Corner] * (BarD / 2) + CY[Corner] * TIED + CY[Corner] * RecShape.EDCoverR[1], 3);
                    Bar.ZR = TheZ;
                }
                if (Corner == 2)
                {
                    Bar.XR = Math.Round(RecShape.EDX2R[1] + CX[Corner] * (BarD / 2) + CX[Corner] * TIED + CX[Corner] * RecShape.EDCoverR[2], 3);
                    Bar.YR = Math.Round(RecShape.EDY2R[1] + CY[Corner] * (BarD / 2) + CY[Corner] * TIED + CY[Corner] * RecShape.EDCoverR[1], 3);
                    Bar.ZR = TheZ;
                }
                if (Corner == 3)
                {
                    Bar.XR = Math.Round(RecShape.EDX1R[3] + CX[Corner] * (BarD / 2) + CX[Corner] * TIED + CX[Corner] * RecShape.EDCoverR[2], 3);
                    Bar.YR = Math.Round(RecShape.EDY1R[3] + CY[Corner] * (BarD / 2) + CY[Corner] * TIED + CY[Corner] * RecShape.EDCoverR[3], 3);
                    Bar.ZR = TheZ;
                }
                if (Corner == 4)
                {
                    Bar.XR = Math.Round(RecShape.EDX2R[3] + CX[Corner] * (BarD / 2) + CX[Corner] * TIED + CX[Corner] * RecShape.EDCoverR[4], 3);
                    Bar.YR = Math.Round(RecShape.EDY2R[3] + CY[Corner] * (BarD / 2) + CY[Corner] * TIED + CY[Corner] * RecShape.EDCoverR[3], 3);
                    Bar.ZR = TheZ;
                }

                Bar.DR = BarD;
                // Type 4 marks a corner bar; InED is 0 and Corner holds its corner number.
                Bar.Selected = 0; Bar.InLine = 0; Bar.Type = 4; Bar.InED = 0;
                Bar.InCircle = 0; Bar.Corner = Corner; Bar.InREC = bars;
                ((MainForm)F).BarG[mx] = Bar;
            }

            ((MainForm)F).MultiLineBarsG[bars] = Bars;
            // The counters are advanced here, before rotation, because the rotation block finds
            // the new bar set and bars by iterating up to these counters.
            Myglobals.BarsNumber = mx;
            RecShape.ApplyedToRecBars = bars;
            Myglobals.RecBarsNumber = bars;
            RecShape.RotationAngle = (float)RotationAngle;

            // When a rotation is set, the outline, every bar set tied to this shape and their bars
            // are rotated about (CenterX, CenterY).
            if (RotationAngle != 0)
            {
                double X1, Y1, A;

                double[] EDX1 = new double[7];
                double[] EDY1 = new double[7];
                double[] EDX2 = new double[7];
                double[] EDY2 = new double[7];
                double[] PointX = new double[7];
                double[] PointY = new double[7];
                double[] CORNERX = new double[7];
                double[] CORNERY = new double[7];

                // A converts degrees to radians.
                A = (Double)(Math.PI / 180);
                int Count = 5;

                // Outline edge ends are shifted so the section centre becomes the origin before
                // rotating.
                for (int ED = 1; ED < Count; ED++)
                {
                    EDX1[ED] = RecShape.EDX1R[ED] - CenterX;
                    EDY1[ED] = RecShape.EDY1R[ED] - CenterY;
                    EDX2[ED] = RecShape.EDX2R[ED] - CenterX;
                    EDY2[ED] = RecShape.EDY2R[ED] - CenterY;
                }

                for (int ED = 1; ED < Count; ED++)
                {
                    // Rotating by -RotationAngle with this sign layout equals a counterclockwise
                    // turn by RotationAngle. Example: 90 degrees takes a point at (1, 0) from the
                    // centre to (0, 1).
                    X1 = (EDX1[ED]) * Math.Cos(A * (-1 * RotationAngle)) + (EDY1[ED]) * Math.Sin(A * (-1 * RotationAngle));
                    Y1 = (-EDX1[ED]) * Math.Sin(A * (-1 * RotationAngle)) + (EDY1[ED]) * Math.Cos(A * (-1 * RotationAngle));
                    X1 = X1 + CenterX;
                    Y1 = Y1 + CenterY;
                    RecShape.EDX1R[ED] = X1;
                    RecShape.EDY1R[ED] = Y1;
                    RecShape.EDZ1R[ED] = TheZ;

                    X1 = (EDX2[ED]) * Math.Cos(A * (-1 * RotationAngle)) + (EDY2[ED]) * Math.Sin(A * (-1 * RotationAngle));
                    Y1 = (-EDX2[ED]) * Math.Sin(A * (-1 * RotationAngle)) + (EDY2[ED]) * Math.Cos(A * (-1 * RotationAngle));
                    X1 = X1 + CenterX;
                    Y1 = Y1 + CenterY;
                    RecShape.EDX2R[ED] = X1;
                    RecShape.EDY2R[ED] = Y1;
                    RecShape.EDZ2R[ED] = TheZ;
                }

                // xx holds the indices 0..RecBarsNumber (index 0 included), which the filter below
                // narrows to the bar sets whose InRecShape is the new shape; these include the one
                // just stored.
                int[] xx = new int[Myglobals.RecBarsNumber + 1];
                for (int a = 1; a <= Myglobals.RecBarsNumber; a++) xx[a] = a;

                int[] x3 = xx.Where(id => ((MainForm)F).MultiLineBarsG[id].InRecShape == SelectedRecShape).ToArray();
                for (int x11 = 0; x11 < x3.Length; x11++)
                {
                    int mID = x3[x11];

                    // Indices 1 to 6 cover the four tie edges plus the two hook tails stored as
                    // edges 5 and 6, along with points and corner arc centres at the same indices.
                    for (int ED = 1; ED < Count + 2; ED++)
                    {
                        EDX1[ED] = ((MainForm)F).MultiLineBarsG[mID].EDX1R[ED] - CenterX;
                        EDY1[ED] = ((MainForm)F).MultiLineBarsG[mID].EDY1R[ED] - CenterY;
                        EDX2[ED] = ((MainForm)F).MultiLineBarsG[mID].EDX2R[ED] - CenterX;
                        EDY2[ED] = ((MainForm)F).MultiLineBarsG[mID].EDY2R[ED] - CenterY;
                        PointX[ED] = ((MainForm)F).MultiLineBarsG[mID].PointXR[ED] - CenterX;
                        PointY[ED] = ((MainForm)F).MultiLineBarsG[mID].PointYR[ED] - CenterY;
                        CORNERX[ED] = ((MainForm)F).MultiLineBarsG[mID].CornerXR[ED] - CenterX;
                        CORNERY[ED] = ((MainForm)F).MultiLineBarsG[mID].CornerYR[ED] - CenterY;
                    }

                    for (int ED = 1; ED < Count + 2; ED++)
                    {
                        X1 = (EDX1[ED]) * Math.Cos(A * (-1 * RotationAngle)) + (EDY1[ED]) * Math.Sin(A * (-1 * RotationAngle));
                        Y1 = (-EDX1[ED]) * Math.Sin(A * (-1 * RotationAngle)) + (EDY1[ED]) * Math.Cos(A * (-1 * RotationAngle));
                        X1 = X1 + CenterX;
                        Y1 = Y1 + CenterY;
                        ((MainForm)F).MultiLineBarsG[mID].EDX1R[ED] = X1;
                        ((MainForm)F).MultiLineBarsG[mID].EDY1R[ED] = Y1;
                        ((MainForm)F).MultiLineBarsG[mID].EDZ1R[ED] = TheZ;

                        X1 = (EDX2[ED]) * Math.Cos(A * (-1 * RotationAngle)) + (EDY2[ED]) * Math.Sin(A * (-1 * RotationAngle));
                        Y1 = (-EDX2[ED]) * Math.Sin(A * (-1 * RotationAngle)) + (EDY2[ED]) * Math.Cos(A * (-1 * RotationAngle));
                        X1 = X1 + CenterX;
                        Y1 = Y1 + CenterY;
                        ((MainForm)F).MultiLineBarsG[mID].EDX2R[ED] = X1;
                        ((MainForm)F).MultiLineBarsG[mID].EDY2R[ED] = Y1;
                        ((MainForm)F).MultiLineBarsG[mID].EDZ2R[ED] = TheZ;

                        X1 = (PointX[ED]) * Math.Cos(A * (-1 * RotationAngle)) + (PointY[ED]) * Math.Sin(A * (-1 * RotationAngle));
                        Y1 = (-PointX[ED]) * Math.Sin(A * (-1 * RotationAngle)) + (PointY[ED]) * Math.Cos(A * (-1 * RotationAngle));
                        X1 = X1 + CenterX;
                        Y1 = Y1 + CenterY;
                        ((MainForm)F).MultiLineBarsG[mID].PointXR[ED] = X1;
                        ((MainForm)F).MultiLineBarsG[mID].PointYR[ED] = Y1;
                        ((MainForm)F).MultiLineBarsG[mID].PointZR[ED] = TheZ;

                        X1 = (CORNERX[ED]) * Math.Cos(A * (-1 * RotationAngle)) + (CORNERY[ED]) * Math.Sin(A * (-1 * RotationAngle));
                        Y1 = (-CORNERX[ED]) * Math.Sin(A * (-1 * RotationAngle)) + (CORNERY[ED]) * Math.Cos(A * (-1 * RotationAngle));
                        X1 = X1 + CenterX;
                        Y1 = Y1 + CenterY;
                        ((MainForm)F).MultiLineBarsG[mID].CornerXR[ED] = X1;
                        ((MainForm)F).MultiLineBarsG[mID].CornerYR[ED] = Y1;
                        ((MainForm)F).MultiLineBarsG[mID].CornerZR[ED] = TheZ;

                        // Arc start angles turn with the section while sweeps stay unchanged; a
                        // result of 360 or more is wrapped once, e.g. 270 + 120 = 390 becomes 30.
                        double Angle = Math.Round(((MainForm)F).MultiLineBarsG[mID].CornerAngle1[ED] + RotationAngle, 3);
                        if (Angle >= 360) Angle = Math.Round(Angle - 360, 3);
                        ((MainForm)F).MultiLineBarsG[mID].CornerAngle1[ED] = (float)Angle;
                    }

                    // BarsNumber was already advanced, so this index list reaches the bars created
                    // above; only bars whose InREC equals the current bar set are rotated.
                    int[] y = new int[Myglobals.BarsNumber + 1];
                    for (int a = 1; a <= Myglobals.BarsNumber; a++) y[a] = a;

                    int[] y3 = y.Where(id => ((MainForm)F).BarG[id].InREC == mID).ToArray();
                    for (int y22 = 0; y22 < y3.Length; y22++)
                    {
                        int BarID = y3[y22];
                        double X11 = ((MainForm)F).BarG[BarID].XR - CenterX;
                        double Y11 = ((MainForm)F).BarG[BarID].YR - CenterY;

                        // Rotated bar coordinates are rounded to 4 decimals, finer than the 3 used
                        // at creation.
                        X1 = X11 * Math.Cos(A * -RotationAngle) + Y11 * Math.Sin(A * -RotationAngle);
                        Y1 = -X11 * Math.Sin(A * -RotationAngle) + Y11 * Math.Cos(A * -RotationAngle);
                        X1 = X1 + CenterX; Y1 = Y1 + CenterY;
                        ((MainForm)F).BarG[BarID].XR = Math.Round(X1, 4);
                        ((MainForm)F).BarG[BarID].YR = Math.Round(Y1, 4);
                        ((MainForm)F).BarG[BarID].ZR = TheZ;
                    }
                }
            }

            ((MainForm)F).RecShapeG[SelectedRecShape] = RecShape;
            // The shape is stored after rotation, and the shape counter then moves to its index.
            Myglobals.RecShapeNumber = SelectedRecShape;
        }
    }
}
