/*
 * Draws three result diagrams for the selected stair into pictureBox1: support reactions, applied
 * loads for one load pattern, and reinforcement labels. Each method replaces the picture box image
 * with a new bitmap and returns early when SelectedJaez is 0. All three unfold the stair into a
 * side view with the same scaling: horizontal position comes from the running sum of SpanLength2d,
 * and height comes from Myglobals.PointZTemp minus MinZ. Joints run from 1 to PointNumbers, and
 * span i joins joint i to joint i + 1. The reaction and reinforcement diagrams call
 * CalculateValuesR first when IfAnalysisBeam is 1; the load diagram reads loads straight from the
 * StairElement entry.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class StairForm : Form
    {
        /// <summary>
        /// Draws the unfolded frame, light gray guide lines at every joint, each joint's number, a
        /// short tick under Z-restrained joints, and reaction labels taken from PNodeReactionsD for
        /// restrained joints.
        /// </summary>
        private void DrawDiagramReactions() // Hide
        {
            #region 'Check if Selected Stair Is Zero
            // With no stair selected, nothing is drawn and the picture box keeps whatever image it
            // already had.
            if (SelectedJaez == 0) // میخکوب
            {
                return;
            }
            #endregion

            #region 'Recalculate if Via UPdating Page
            // Refreshes the analysis values before drawing, so the reactions read from
            // PNodeReactionsD below match the current input.
            if (IfAnalysisBeam == 1) // میخکوب
            {
                CalculateValuesR();
            }
            #endregion

            #region 'Prepare Drawing
            int widthPic = pictureBox1.Width;
            int heightPic = pictureBox1.Height;

            // A new blank bitmap the size of the picture box is built on every call, so anything
            // drawn before is discarded rather than drawn over.
            Bitmap diagramBitmap = new Bitmap(widthPic, heightPic);
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image = null;
            }
            pictureBox1.Image = diagramBitmap;

            // All drawing below goes through gf onto the bitmap that was just assigned to
            // pictureBox1.Image.
            Graphics gf = Graphics.FromImage(pictureBox1.Image);

            Pen outlinePen = new Pen(Color.Black, 2);
            Pen guidePen = new Pen(Color.LightGray, 1);

            Pen pBlue = new Pen(Color.Blue, 1);

            Font f2 = new Font("Tahoma", 10f, FontStyle.Regular, GraphicsUnit.Pixel);

            SolidBrush myBrush3 = new SolidBrush(Color.Black);
            SolidBrush myBrush9 = new SolidBrush(Color.DarkViolet);
            SolidBrush myBrush10 = new SolidBrush(Color.DeepSkyBlue);
            SolidBrush myBrush7 = new SolidBrush(Color.DeepSkyBlue);
            gf.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            #endregion

            // PNum joints give PNum - 1 spans; the per-joint and per-span arrays used below are
            // read from index 1, not 0.
            int PNum = ((MainForm)F).StairElement[SelectedJaez].PointNumbers; // تعداد نقطه دال
            int RectNum = PNum - 1;

            #region 'Dimensioning the Drawing
            float wWid = pictureBox1.Width;
            float wHei = pictureBox1.Height;
            // The layout size comes from widthG and heightG, which replace the picture box size
            // read just above, while the bitmap itself keeps the picture box size.
            wWid = widthG;
            wHei = heightG;
            float diaWidth = wWid - 100f;
            float diaHei = wHei - 100f;
            float hLines = 50f;

            // Uses the larger of the total plan length AllL and the total rise AllZ, matched to
            // the usable width or height, so the whole stair fits inside a 50 px margin.
            double dZ = AllL; // for Geneal you can change this
            float valHei = diaWidth;
            if (this.AllZ > dZ)
            {
                dZ = AllZ; // for rotition chabge this
                valHei = diaHei;
            }
            // Worked example: widthG 800 and heightG 500 give diaWidth 700; with AllL 7 and AllZ
            // 3, dZ stays 7 and sAUX = 700 / 7 = 100 px per length unit.
            double sAUX = valHei / dZ;

            // Centres the stair vertically: continuing the example, vLines = 500 - (500 - 3 * 100)
            // / 2 = 400, so MinZ sits at y 400 and the top at y 100.
            float vLines = (float)(wHei - (wHei - AllZ * sAUX) / 2d);
            #endregion

            #region 'Drawing Vertical Lines
            double resM = 0;
            // Draws a guide line at the start of each span; the line at the last joint is added
            // inside the model loop once the last span's end point is known.
            for (int i = 1; i < PNum; i++) // Draw Vertical Lines
            {
                float h3 = hLines + (float)(resM * sAUX);
                resM += SpanLength2d[i];
                gf.DrawLine(guidePen, h3, 0, h3, wHei);
            }
            #endregion

            #region 'Draw Anlalysis Model
            resM = 0;
            float h1 = 0; float v1 = 0;
            float h2 = 0; float v2 = 0;
            // Runs one step past the last span (i == PNum) so the final joint also gets its
            // number, its tick and its reaction labels, while the frame block is skipped for that
            // step.
            for (int i = 1; i <= PNum; i++) // Frame Lines and Reactions
            {
                if (i < PNum)
                {
                    double xi = ((MainForm)F).StairElement[SelectedJaez].PointXR[i];
                    double yi = ((MainForm)F).StairElement[SelectedJaez].PointYR[i];
                    double zi = ((MainForm)F).StairElement[SelectedJaez].PointZR[i];
                    double xj = ((MainForm)F).StairElement[SelectedJaez].PointXR[i + 1];
                    double yj = ((MainForm)F).StairElement[SelectedJaez].PointYR[i + 1];
                    double zj = ((MainForm)F).StairElement[SelectedJaez].PointZR[i + 1];

                    double SEL = Math.Sqrt(Math.Pow(xi - xj, 2) + Math.Pow(yi - yj, 2) + Math.Pow(zi - zj, 2));
                    double SECL = SEL / ((MainForm)F).StairElement[SelectedJaez].AnalisesSecNumbers[i];

                    #region ' Draw Line Frames
                    h1 = hLines + (float)(resM * sAUX);
                    // Screen y grows downward, so a joint's height above MinZ, scaled by sAUX, is
                    // subtracted from the baseline vLines.
                    v1 = vLines - (float)((Myglobals.PointZTemp[i] - MinZ) * sAUX);
                    resM += SpanLength2d[i];
                    h2 = hLines + (float)(resM * sAUX);
                    v2 = vLines - (float)((Myglobals.PointZTemp[i + 1] - MinZ) * sAUX);
                    gf.DrawLine(outlinePen, h1, v1, h2, v2);
                    // Draws the closing guide line at the end of the last span.
                    if (i == PNum - 1)
                    {
                        gf.DrawLine(guidePen, h2, 0, h2, wHei);
                    }
                    #endregion
                }

                #region 'Joint Reactions
                double FFx = 0;
                int checkReactX = 0;
                int checkReactY = 0;
                // These flags choose which reaction components get printed; as set here, only Fz
                // can produce a label, and setting another flag to 1 would add that component.
                int checkReactZ = 1;
                int checkReactRX = 0;
                int checkReactRY = 0;
                int checkReactRZ = 0;
                // The label anchor is the start of span i; at i == PNum, h1 and v1 still hold the
                // start of the last span, so h2 and v2 (the last span's end point) are used
                // instead.
                float h5 = h1;
                float v5 = v1;
                if (i == PNum)
                {
                    h5 = h2;
                    v5 = v2;
                }

                // A joint with a nonzero FixZ entry gets a 10 px vertical tick drawn downward from
                // the joint.
                if (Stair.FixZ[i] != 0) // Fix Z
                {
                    gf.DrawLine(outlinePen, h5, v5, h5, v5 + 10);
                }
                #region Draw Joint Number
                gf.DrawString(i.ToString(), f2, myBrush9, h5, v5);
                #endregion

                // Reaction labels are only considered for joints with at least one nonzero
                // restraint entry in Stair.
                if (Stair.FixX[i] != 0 | Stair.FixY[i] != 0 | Stair.FixZ[i] != 0 | Stair.FixRX[i] != 0 | Stair.FixRY[i] != 0 | Stair.FixRZ[i] != 0)
                {

                    #region ' FX Reaction
                    // Row 0 to 5 of PNodeReactionsD holds one force or moment component, and the
                    // column is the joint index minus one. The value is divided by 1000 and
                    // rounded to RoundingP digits: for example, 12345.6 becomes 12.35 with two
                    // digits.
                    FFx = Math.Round(PNodeReactionsD[0, i - 1] / 1000, Myglobals.RoundingP);
                    if (checkReactX == 1 & FFx != 0)
                    {
                        // Each printed label moves the anchor 15 px down first, so several
                        // components for one joint stack below it without overlapping.
                        v5 = v5 + 15;
                        string strTxt = "Fx= " + FFx.ToString();
                        // Half of the measured text width is subtracted from the x position to
                        // centre the label on the joint; the width is measured with the form's
                        // Font, while the text is drawn with f2.
                        int txtLength = System.Convert.ToInt32(gf.MeasureString(strTxt, this.Font).Width / 2);
                        gf.DrawString(strTxt, f2, myBrush3, h5 - txtLength, v5);
                    }
                    #endregion
                    #region ' FY Reaction
                    FFx = Math.Round(PNodeReactionsD[1, i - 1] / 1000, Myglobals.RoundingP);
                    if (checkReactY == 1 & FFx != 0)
                    {
                        v5 = v5 + 15;
                        string strTxt = "Fy= " + FFx.ToString();
                        int txtLength = System.Convert.ToInt32(gf.MeasureString(strTxt, this.Font).Width / 2);
                        gf.DrawString(strTxt, f2, myBrush3, h5 - txtLength, v5);
                    }
                    #endregion
                    #region ' Fz Reaction
                    FFx = Math.Round(PNodeReactionsD[2, i - 1] / 1000, Myglobals.RoundingP);
                    if (checkReactZ == 1 & FFx != 0)
                    {
                        v5 = v5 + 15;
                        string strTxt = "Fz= " + FFx.ToString();
                        int txtLength = System.Convert.ToInt32(gf.MeasureString(strTxt, this.Font).Width / 2);
                        gf.DrawString(strTxt, f2, myBrush3, h5 - txtLength, v5);
                    }
                    #endregion
                    #region ' Mx
                    FFx = Math.Round(PNodeReactionsD[3, i - 1] / 1000, Myglobals.RoundingP);
                    if (checkReactRX == 1 & FFx != 0)
                    {
                        v5 = v5 + 15;
                        string strTxt = "Mx= " + FFx.ToString();
                        int txtLength = System.Convert.ToInt32(gf.MeasureString(strTxt, this.Font).Width / 2);
                        gf.DrawString(strTxt, f2, myBrush3, h5 - txtLength, v5);
                    }
                    #endregion
                    #region ' My
                    // The My and Mz values are negated before printing, unlike the force rows.
                    FFx = Math.Round(-PNodeReactionsD[4, i - 1] / 1000, Myglobals.RoundingP);
                    if (checkReactRY == 1 & FFx != 0)
                    {
                        v5 = v5 + 15;
                        string strTxt = "My= " + FFx.ToString();
                        int txtLength = System.Convert.ToInt32(gf.MeasureString(strTxt, this.Font).Width / 2);
                        gf.DrawString(strTxt, f2, myBrush3, h5 - txtLength, v5);
                    }
                    #endregion
                    #region ' Mz
                    FFx = Math.Round(-PNodeReactionsD[5, i - 1] / 1000, Myglobals.RoundingP);
                    if (checkReactRZ == 1 & FFx != 0)
                    {
                        v5 = v5 + 15;
                        string strTxt = "Mz= " + FFx.ToString();
                        int txtLength = System.Convert.ToInt32(gf.MeasureString(strTxt, this.Font).Width / 2);
                        gf.DrawString(strTxt, f2, myBrush3, h5 - txtLength, v5);
                    }
                    #endregion
                }
                #endregion
            }
            #endregion
        }


        /// <summary>
        /// Draws the unfolded frame and, for the load pattern chosen in comboBox4, uniform loads as
        /// boxes over every span, point loads as single arrows, and two-value distributed loads as
        /// a trapezoid between their two end arrows. All arrow lengths share one scale.
        /// </summary>
        private void DrawDiagramLoads() // Hide  // میخکوب
        {
            #region 'Check if Selected Stair Is Zero
            // Unlike the other two diagrams, this one does not call CalculateValuesR; it reads the
            // load definitions directly from the StairElement entry.
            if (SelectedJaez == 0)
            {
                return;
            }
            #endregion

            #region 'Prepare Drawing
            int widthPic = pictureBox1.Width;
            int heightPic = pictureBox1.Height;

            Bitmap diagramBitmap = new Bitmap(widthPic, heightPic);
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image = null;
            }
            pictureBox1.Image = diagramBitmap;

            Graphics gf = Graphics.FromImage(pictureBox1.Image);

            Pen outlinePen = new Pen(Color.Black, 2);
            Pen guidePen = new Pen(Color.LightGray, 1);

            Pen pBlue = new Pen(Color.Red, 1);
            Pen pBlueW = new Pen(Color.Red, 2); // بار متمرکز
            Pen pG = new Pen(Color.Green, 1);

            Font f2 = new Font("Tahoma", 10f, FontStyle.Regular, GraphicsUnit.Pixel);

            SolidBrush myBrush3 = new SolidBrush(Color.Black);
            SolidBrush myBrush9 = new SolidBrush(Color.DarkViolet);
            SolidBrush myBrush10 = new SolidBrush(Color.DeepSkyBlue);
            SolidBrush myBrush7 = new SolidBrush(Color.DeepSkyBlue);
            gf.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            int PNum = ((MainForm)F).StairElement[SelectedJaez].PointNumbers; // تعداد نقطه میلگردهای مرکزی
            // Only loads whose pattern value equals this combo box index are scaled and drawn.
            int Pat = comboBox4.SelectedIndex; // 'نوع بار
            int RectNum = PNum - 1;
            #endregion

            #region 'Estimate Arrow Scales
            // Starts from a large negative value and keeps the largest absolute value among the
            // three distributed values and the point loads of the chosen pattern. Arrow lengths
            // are scaled against this one maximum.
            double ScaleLoads = -1000000000;
            double VForce;
            for (int i = 1; i <= ((MainForm)F).StairElement[SelectedJaez].LoadDNumber; i++) // private Arrows Load
            {
                if (((MainForm)F).StairElement[SelectedJaez].LoadDPattern[i] == Pat)
                {
                    VForce = ((MainForm)F).StairElement[SelectedJaez].LoadDValue3[i];
                    if (Math.Abs(VForce) > ScaleLoads)
                    {
                        ScaleLoads = Math.Abs(VForce);
                    }
                    VForce = ((MainForm)F).StairElement[SelectedJaez].LoadDValue4[i];
                    if (Math.Abs(VForce) > ScaleLoads)
                    {
                        ScaleLoads = Math.Abs(VForce);
                    }
                    VForce = ((MainForm)F).StairElement[SelectedJaez].LoadDUniform[i];
                    if (Math.Abs(VForce) > ScaleLoads)
                    {
                        ScaleLoads = Math.Abs(VForce);
                    }
                }
            }
            for (int i = 1; i <= ((MainForm)F).StairElement[SelectedJaez].LoadPNumber; i++) // private Arrows Load
            {
                if (((MainForm)F).StairElement[SelectedJaez].LoadPPattern[i] == Pat)
                {
                    VForce = ((MainForm)F).StairElement[SelectedJaez].LoadPValue[i];
                    if (Math.Abs(VForce) > ScaleLoads)
                    {
                        ScaleLoads = Math.Abs(VForce);
                    }
                }
            }
            // If no load matches the pattern, or every matching value is zero, a scale of 1 is
            // used, which also keeps the division by ScaleLoads below from dividing by zero.
            if (ScaleLoads == -1000000000)
            {
                ScaleLoads = 1;
            }
            if (ScaleLoads == 0)
            {
                ScaleLoads = 1;
            }

            // Loads that are not in direction 5 are drawn from this fixed y of 100 px, not from
            // the member line.
            int lengthLaod = 100;
            #endregion

            #region 'Dimensioning the Drawing
            float wWid = pictureBox1.Width;
            float wHei = pictureBox1.Height;
            wWid = widthG;
            wHei = heightG;
            float diaWidth = wWid - 100f;
            float diaHei = wHei - 100f;
            float hLines = 50f;

            double dZ = AllL; // for Geneal you can change this
            float valHei = diaWidth;
            if (this.AllZ > dZ)
            {
                dZ = AllZ; // for rotition chabge this
                valHei = diaHei;
            }
            double sAUX = valHei / dZ;
            // Scales arrows so the largest load is 75 px long: with a maximum of 5000, sBUX is
            // 0.015, and a 2000 load draws 30 px.
            double sBUX = 75 / ScaleLoads;

            float vLines = (float)(wHei - (wHei - AllZ * sAUX) / 2d);
            #endregion

            #region 'Drawing Vertical Lines
            double resM = 0;
            for (int i = 1; i < PNum; i++) // Draw Vertical Lines
            {
                float h3 = hLines + (float)(resM * sAUX);
                resM += SpanLength2d[i];
                gf.DrawLine(guidePen, h3, 0, h3, wHei);
            }
            // resM3 is the total plan length; resMJ3 sums the 3D span lengths, which direction-5
            // loads use when locating positions along the stair.
            double resM3 = resM;
            double resMJ3 = 0;
            for (int i = 1; i < PNum; i++) // Draw 3D Lines
            {
                resMJ3 += SpanLength3d[i];
            }
            // When the 3D lengths sum to nearly zero, the plan length total is used instead, so
            // positions found from resMJ3 stay finite.
            if (resMJ3 < 0.000000001)
            {
                resMJ3 = resM3;
            }
            double resM2 = resM3;
            #endregion

            #region 'Draw Anlalysis Model
            resM = 0;
            double resM2B = 0;

            for (int i = 1; i < PNum; i++) // Frame Lines and Reactions
            {
                double xi = ((MainForm)F).StairElement[SelectedJaez].PointXR[i];
                double yi = ((MainForm)F).StairElement[SelectedJaez].PointYR[i];
                double zi = ((MainForm)F).StairElement[SelectedJaez].PointZR[i];
                double xj = ((MainForm)F).StairElement[SelectedJaez].PointXR[i + 1];
                double yj = ((MainForm)F).StairElement[SelectedJaez].PointYR[i + 1];
                double zj = ((MainForm)F).StairElement[SelectedJaez].PointZR[i + 1];

                #region ' Draw Line Frames
                float h1 = hLines + (float)(resM * sAUX);
                float v1 = vLines - (float)((Myglobals.PointZTemp[i] - MinZ) * sAUX);
                resM += SpanLength2d[i];
                // resM2B tracks the running 3D length alongside the running plan length resM, so
                // either measure can be used to place point loads on this span.
                resM2B += SpanLength3d[i];
                float h2 = hLines + (float)(resM * sAUX);
                float v2 = vLines - (float)((Myglobals.PointZTemp[i + 1] - MinZ) * sAUX);
                gf.DrawLine(outlinePen, h1, v1, h2, v2);
                if (i == PNum - 1)
                {
                    gf.DrawLine(guidePen, h2, 0, h2, wHei);
                }
                #endregion

                #region 'Draw All Arrows
                string dirStr2;
                // At this point ScaleLoads is either a positive absolute value or 1, so this block
                // runs whenever any load exists.
                if (ScaleLoads > 0) // Load Arrows
                {
                    // A. Uniform Arrows
                    double valUA;
                    for (int j = 1; j <= ((MainForm)F).StairElement[SelectedJaez].LoadDNumber; j++)
                    {
                        if (((MainForm)F).StairElement[SelectedJaez].LoadDPattern[j] == Pat)
                        {
                            // A nonzero uniform value is drawn as a full-length box over every
                            // span, not just over part of the stair.
                            valUA = ((MainForm)F).StairElement[SelectedJaez].LoadDUniform[j];
                            if (valUA != 0)
                            {
                                int dirA = ((MainForm)F).StairElement[SelectedJaez].LoadDDirection[j];
                                // Direction 5 is labelled "G" and is drawn starting on the member
                                // line itself; direction 6 gets the "GP" prefix, and every other
                                // direction gets no prefix. All non-5 directions start at the
                                // fixed y lengthLaod.
                                bool isG = dirA == 5;
                                float LenA = (float)(valUA * sBUX);
                                float h7, h8v, h7j, h8vj, h9, h9v, h9j, h9vj;
                                // Builds the box corners: (h7, h8v) and (h9, h9v) are the bases at
                                // the span ends, and (h7j, h8vj) and (h9j, h9vj) are the same
                                // points raised by the scaled load LenA. A negative value flips
                                // the box below its base.
                                if (isG)
                                {
                                    h7 = h1; h8v = v1; h7j = h1; h8vj = v1 - LenA;
                                    h9 = h2; h9v = v2; h9j = h2; h9vj = v2 - LenA;
                                }
                                else
                                { 
                                    h7 = h1; h8v = lengthLaod; h7j = h1; h8vj = lengthLaod - LenA;
                                    h9 = h2; h9v = lengthLaod; h9j = h2; h9vj = lengthLaod - LenA;
                                }
                                gf.DrawLine(pBlue, h7, h8v, h7j, h8vj);
                                gf.DrawLine(pBlue, h9, h9v, h9j, h9vj);
                                gf.DrawLine(pBlue, h7, h8v, h9, h9v);
                                gf.DrawLine(pBlue, h7j, h8vj, h9j, h9vj);

                                // Arrow Heads
                                float hA = h7 - 3; float vA = h8v - 5;
                                // Each arrowhead is two 3 px by 5 px strokes that meet at the base
                                // point and open upward, so the arrows point down onto the line.
                                gf.DrawLine(pBlue, h7, h8v, hA, vA);
                                hA = h7 + 3; vA = h8v - 5;
                                gf.DrawLine(pBlue, h7, h8v, hA, vA);
                                hA = h9 - 3; vA = h9v - 5;
                                gf.DrawLine(pBlue, h9, h9v, hA, vA);
                                hA = h9 + 3; vA = h9v - 5;
                                gf.DrawLine(pBlue, h9, h9v, hA, vA);

                                // The label shows the value divided by 1000 and rounded to three
                                // decimals, for example 2500 becomes 2.5.
                                valUA = Math.Round(valUA / 1000, 3);
                                dirStr2 = isG ? "G " : dirA == 6 ? "GP " : "";
                                string StrTxt = dirStr2 + valUA.ToString();
                                int txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                                hA = (h7j + h9j) / 2;
                                // The label is centred between the two box ends and placed 15 px
                                // above the higher of the two raised corners.
                                gf.DrawString(StrTxt, f2, myBrush3, hA - txtLength, Math.Min(h8vj, h9vj) - 15);
                            }
                        }
                    }

                    // B. Concentrated Arrows
                    double valCA, distCA;
                    for (int j = 1; j <= ((MainForm)F).StairElement[SelectedJaez].LoadPNumber; j++)
                    {
                        if (((MainForm)F).StairElement[SelectedJaez].LoadPPattern[j] == Pat)
                        {
                            valCA = ((MainForm)F).StairElement[SelectedJaez].LoadPValue[j];
                            if (valCA != 0)
                            {
                                int dirA = ((MainForm)F).StairElement[SelectedJaez].LoadPDirection[j];
                                bool isG = dirA == 5;
                                distCA = ((MainForm)F).StairElement[SelectedJaez].LoadPDistance[j];
                                // Direction-5 loads use the total 3D length, running 3D sum and 3D
                                // span length; all other directions use the plan-length measures,
                                // so the distance fraction is applied along the matching measure.
                                double totalL = isG ? resMJ3 : resM2;
                                double segL = isG ? SpanLength3d[i] : SpanLength2d[i];
                                double accL = isG ? resM2B : resM;
                                // LoadPDistance is used as a fraction of the total length. For
                                // example, plan spans of 3 and 2 give a total of 5, and a fraction
                                // of 0.7 gives a target of 3.5.
                                double targetPos = totalL * distCA;

                                // Picks the span whose range [start, end) holds the target, and
                                // lets a target exactly at the total length fall on the last span.
                                // In the example, span 2 covers [3, 5) and is chosen, while span 1
                                // covers [0, 3) and is not.
                                if ((targetPos >= (accL - segL)) & (targetPos < accL) || (targetPos == totalL & i == RectNum))
                                {
                                    // The position within the span is interpolated: in the
                                    // example, (3.5 - 3) / 2 = 0.25 of the way from h1 to h2.
                                    // Math.Max keeps a zero-length span from dividing by zero.
                                    float tRatio = (float)((targetPos - (accL - segL)) / Math.Max(segL, 1e-9));
                                    float h7p = h1 + (h2 - h1) * tRatio;
                                    float h8vp = v1 + (v2 - v1) * tRatio;
                                    // The arrow's base is on the member line for direction 5 and
                                    // at the fixed y lengthLaod otherwise; the tail extends valCA
                                    // * sBUX above the base.
                                    float h7pj = isG ? h8vp : lengthLaod;
                                    float h8vpj = isG ? (float)(h8vp - valCA * sBUX) : (float)(lengthLaod - valCA * sBUX);

                                    gf.DrawLine(pBlueW, h7p, h7pj, h7p, h8vpj);
                                    // Arrow Heads
                                    float h7t = h7p - 3; float h8t = h7pj - 5;
                                    gf.DrawLine(pBlueW, h7p, h7pj, h7t, h8t);
                                    h7t = h7p + 3; h8t = h7pj - 5;
                                    gf.DrawLine(pBlueW, h7p, h7pj, h7t, h8t);

                                    valCA = Math.Round(valCA / 1000, 3);
                                    dirStr2 = isG ? "G " : dirA == 6 ? "GP " : "";
                                    string StrTxt = dirStr2 + valCA.ToString();
                                    int txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                                    gf.DrawString(StrTxt, f2, myBrush3, h7p - txtLength, Math.Min(h7pj, h8vpj) - 15);
                                }
                            }
                        }
                    }
                }

                #region 'Joint Loads
                // The loop only runs over spans, so it marks the start joint of each span here,
                // and marks the last joint when the final span is reached.
                if (Stair.FixZ[i] != 0) // Fix Z
                {
                    gf.DrawLine(outlinePen, h1, v1, h1, v1 + 10); // Fix Z
                }
                if (i == PNum - 1 && Stair.FixZ[i + 1] != 0) // Fix Z
                {
                    gf.DrawLine(outlinePen, h2, v2, h2, v2 + 10); // Fix Z
                }
                #endregion
                #endregion
            }
            #endregion

            #region 'Uniformly Distributed Diagram Rendering
            double VJAX, distJA, VJAY, distJAy;
            float hg;
            // Each matching distributed load has two end values, LoadDValue3 and LoadDValue4, at
            // two distance fractions. These are drawn as two green arrows joined into a trapezoid.
            for (int i = 1; i <= ((MainForm)F).StairElement[SelectedJaez].LoadDNumber; i++)
            {
                if (((MainForm)F).StairElement[SelectedJaez].LoadDPattern[i] == Pat)
                {
                    VJAX = ((MainForm)F).StairElement[SelectedJaez].LoadDValue3[i];
                    distJA = ((MainForm)F).StairElement[SelectedJaez].LoadDDistance3[i];
                    VJAY = ((MainForm)F).StairElement[SelectedJaez].LoadDValue4[i];
                    distJAy = ((MainForm)F).StairElement[SelectedJaez].LoadDDistance4[i];
                    int localDir = ((MainForm)F).StairElement[SelectedJaez].LoadDDirection[i];
                    bool localG = localDir == 5;

                    double localTotalL = localG ? resMJ3 : resM2;
                    // Both distances are fractions of the total 3D length for direction 5, or of
                    // the total plan length otherwise, in the same way as for point loads.
                    double localL1 = localTotalL * distJA;
                    double localL2 = localTotalL * distJAy;

                    // If no span contains an end distance, that end stays at x 0 and y lengthLaod.
                    float htX = 0, vtX = lengthLaod, htY = 0, vtY = lengthLaod;
                    double localAccL = 0;
                    double localAccP = 0;

                    // Walks every span, finding the span that holds each end point and the point's
                    // screen position on it; hg and vg mark the span start, and hg1 and vg1 mark
                    // its end.
                    for (int j = 1; j < PNum; j++) // Rectangle Render
                    {
                        hg = hLines + (float)(localAccL * sAUX);
                        float vg = vLines - (float)((Myglobals.PointZTemp[j] - MinZ) * sAUX);
                        localAccL += SpanLength2d[j];
                        localAccP += SpanLength3d[j];
                        float hg1 = hLines + (float)(localAccL * sAUX);
                        float vg1 = vLines - (float)((Myglobals.PointZTemp[j + 1] - MinZ) * sAUX);
                        
                        double chosenAccL = localG ? localAccP : localAccL;
                        double chosenSegL = localG ? SpanLength3d[j] : SpanLength2d[j];

                        // Uses the same half-open span test as point loads, so a distance exactly
                        // at the total length lands on the last span.
                        if ((localL1 >= (chosenAccL - chosenSegL)) & (localL1 < chosenAccL) || (localL1 == localTotalL & j == RectNum))
                        {
                            float tX = (float)((localL1 - (chosenAccL - chosenSegL)) / Math.Max(chosenSegL, 1e-9));
                            // Clamps the interpolation factor to [0, 1] so the point never leaves
                            // the span it was matched to.
                            if (tX < 0) tX = 0;
                            if (tX > 1) tX = 1;
                            htX = hg + (hg1 - hg) * tX;
                            vtX = vg + (vg1 - vg) * tX;
                        }
                        if ((localL2 >= (chosenAccL - chosenSegL)) & (localL2 < chosenAccL) || (localL2 == localTotalL & j == RectNum))
                        {
                            float tY = (float)((localL2 - (chosenAccL - chosenSegL)) / Math.Max(chosenSegL, 1e-9));
                            if (tY < 0) tY = 0;
                            if (tY > 1) tY = 1;
                            htY = hg + (hg1 - hg) * tY;
                            vtY = vg + (vg1 - vg) * tY;
                        }
                    }

                    // Direction-5 arrows start on the member at the matched point; all others
                    // start at the fixed y lengthLaod.
                    float valUJAX = localG ? vtX : lengthLaod;
                    float valUJAY = localG ? vtY : lengthLaod;
                    float htX1 = htX;
                    // The arrow tip sits VJAX * sBUX above its base, on the same shared scale as
                    // all other loads.
                    float htX2 = (float)(valUJAX - VJAX * sBUX);
                    float htY1 = htY;
                    float htY2 = (float)(valUJAY - VJAY * sBUX);
                    string dirStr2 = localG ? "G " : localDir == 6 ? "GP " : "";
                    if (VJAX != 0)
                    {
                        gf.DrawLine(pG, htX, valUJAX, htX1, htX2);
                        float xArrow = htX - 3;
                        float yArrow = valUJAX - 5;
                        gf.DrawLine(pG, htX, valUJAX, xArrow, yArrow);
                        xArrow = htX + 3;
                        yArrow = valUJAX - 5;
                        gf.DrawLine(pG, htX, valUJAX, xArrow, yArrow);
                        double valTextX = Math.Round(VJAX / 1000, 3);
                        string StrTxt = dirStr2 + valTextX.ToString();
                        int txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                        gf.DrawString(StrTxt, f2, myBrush3, htX - txtLength, htX2 - 15);
                    }

                    if (VJAY != 0)
                    {
                        gf.DrawLine(pG, htY, valUJAY, htY1, htY2);
                        float xArrow = htY - 3;
                        float yArrow = valUJAY - 5;
                        gf.DrawLine(pG, htY, valUJAY, xArrow, yArrow);
                        xArrow = htY + 3;
                        yArrow = valUJAY - 5;
                        gf.DrawLine(pG, htY, valUJAY, xArrow, yArrow);
                        double valTextY = Math.Round(VJAY / 1000, 3);
                        string StrTxt = dirStr2 + valTextY.ToString();
                        int txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                        gf.DrawString(StrTxt, f2, myBrush3, htY - txtLength, htY2 - 15);
                    }

                    // Connects the two bases and the two tips, closing the trapezoid; this runs
                    // even when only one end value is nonzero, in which case the other end's base
                    // and tip coincide.
                    if ((VJAX != 0) || (VJAY != 0))
                    { 
                        gf.DrawLine(pG, htX, valUJAX, htY, valUJAY);
                        gf.DrawLine(pG, htX1, htX2, htY1, htY2);
                    }
                       
                }
            }
            #endregion
            }

        /// <summary>
        /// Draws the unfolded frame with a small box and label above and below each span's midpoint
        /// and each joint. Each label is text from FormatSteelAreaMm2, optionally followed by a bar
        /// callout. The four corners of every box are stored in the recMoment arrays.
        /// </summary>
        public void DrawDiagramReinforcement()
        {
            #region 'Check if Selected Stair Is Zero
            if (SelectedJaez == 0)
            {
                return;
            }

            // If any of the moment or bar count arrays is null, the method returns and the current
            // image is left unchanged.
            if ((MomentUpSp == null | MomentDnSp == null) |
                (MomentUpSu == null | MomentDnSu == null) |
                (SpanBarsNUP == null | SpanBarsNDN == null) |
                (SupportBarsNUP == null | SupportBarsNDN == null))
            {
                return;
            }
            #endregion

            #region 'Recalculate if Via UPdating Page
            // Recomputes values first when IfAnalysisBeam is 1, so the moment and bar arrays read
            // below are refreshed before drawing.
            if (this.IfAnalysisBeam == 1)
            {
                CalculateValuesR();
            }
            #endregion

            #region 'Prepare Drawing
            int widthPic = pictureBox1.Width;
            int heightPic = pictureBox1.Height;

            Bitmap diagramBitmap = new Bitmap(widthPic, heightPic);
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image = null;
            }
            pictureBox1.Image = diagramBitmap;

            Graphics gf = Graphics.FromImage(pictureBox1.Image);

            Pen outlinePen = new Pen(Color.Black, 2);
            Pen guidePen = new Pen(Color.LightGray, 1);

            Pen pBlue = new Pen(Color.Blue, 1);

            Font f2 = new Font("Tahoma", 10f, FontStyle.Regular, GraphicsUnit.Pixel);

            SolidBrush myBrush3 = new SolidBrush(Color.Black);
            SolidBrush myBrush9 = new SolidBrush(Color.DarkViolet);
            SolidBrush myBrush10 = new SolidBrush(Color.DeepSkyBlue);
            SolidBrush myBrush7 = new SolidBrush(Color.DeepSkyBlue);
            gf.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            #endregion

            int PNum = ((MainForm)F).StairElement[SelectedJaez].PointNumbers;
            int RectNum = PNum - 1;

            #region 'Dimensioning the Drawing
            float wWid = pictureBox1.Width;
            float wHei = pictureBox1.Height;
            wWid = widthG;
            wHei = heightG;
            float diaWidth = wWid - 100f;
            float diaHei = wHei - 100f;
            float hLines = 50f;

            double dZ = AllL;
            float valHei = diaWidth;
            if (AllZ > dZ)
            {
                dZ = AllZ;
                valHei = diaHei;
            }

            double sAUX = valHei / dZ;

            float vLines = (float)(wHei - (wHei - AllZ * sAUX) / 2d);
            #endregion

            #region 'Draw Anlalysis Model
            double resM = 0;
            float h1 = 0; float v1 = 0;
            float h2 = 0; float v2 = 0;

            float atH = 0;
            float atV = 0;
            // Each box is 20 px wide and 12 px tall, centred horizontally on its anchor and placed
            // 40 px above or below it.
            int recSit3 = 20; // عرض مستطیل
            int recSit = 12; // ارتفاع مستطیل
            int recSit4 = recSit3 / 2;
            int recSit5 = 40;
            Pen penR = new Pen(Color.LightGray, 1);

            string StrTxt = "";
            int txtLength = 0;
            // Runs to PNum so the final joint gets its own joint boxes; the span part only runs
            // for i < PNum.
            for (int i = 1; i <= PNum; i++) // Frame Lines and valUes
            {
                #region ' Draw Line Frames
                if (i < PNum)
                {
                    double xi = ((MainForm)F).StairElement[SelectedJaez].PointXR[i];
                    double yi = ((MainForm)F).StairElement[SelectedJaez].PointYR[i];
                    double zi = ((MainForm)F).StairElement[SelectedJaez].PointZR[i];
                    double xj = ((MainForm)F).StairElement[SelectedJaez].PointXR[i + 1];
                    double yj = ((MainForm)F).StairElement[SelectedJaez].PointYR[i + 1];
                    double zj = ((MainForm)F).StairElement[SelectedJaez].PointZR[i + 1];

                    double SEL = Math.Sqrt(Math.Pow(xi - xj, 2) + Math.Pow(yi - yj, 2) + Math.Pow(zi - zj, 2));
                    double SECL = SEL / ((MainForm)F).StairElement[SelectedJaez].AnalisesSecNumbers[i];

                    h1 = hLines + (float)(resM * sAUX);
                    v1 = vLines - (float)((Myglobals.PointZTemp[i] - this.MinZ) * sAUX);
                    resM += SpanLength2d[i];
                    h2 = hLines + (float)(resM * sAUX);
                    v2 = vLines - (float)((Myglobals.PointZTemp[i + 1] - this.MinZ) * sAUX);
                    gf.DrawLine(outlinePen, h1, v1, h2, v2);
                    #endregion

                    #region 'Rectangels Span

                    // The span boxes are anchored at the midpoint of the drawn span segment.
                    atH = (h1 + h2) / 2;
                    atV = (v1 + v2) / 2;
                    // The upper span box holds the FormatSteelAreaMm2 text for MomentUpSp[i],
                    // centred on the midpoint.
                    gf.DrawRectangle(penR, atH - recSit4, atV - recSit5, recSit3, recSit);
                    StrTxt = FormatSteelAreaMm2(MomentUpSp[i]);
                    txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                    gf.DrawString(StrTxt, f2, myBrush3, atH - txtLength, atV - recSit5);
                    // A bar callout is printed 15 px below the value in DeepSkyBlue only when the
                    // span's upper bar count is positive.
                    if (SpanBarsNUP[i] > 0)
                    {
                        StrTxt = FormatBarCallout(SpanBarsNUP[i], SpanBarsDUP[i]);
                        txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                        gf.DrawString(StrTxt, f2, myBrush10, atH - txtLength, atV - recSit5 + 15);
                    }
                    // Stores the box corners at indexes 1 to 4 in the order top-left, top-right,
                    // bottom-right, bottom-left.
                    recMomentUpSpX[i, 1] = atH - recSit4;
                    recMomentUpSpX[i, 2] = recMomentUpSpX[i, 1] + recSit3;
                    recMomentUpSpX[i, 3] = recMomentUpSpX[i, 2];
                    recMomentUpSpX[i, 4] = recMomentUpSpX[i, 1];
                    recMomentUpSpY[i, 1] = atV - recSit5;
                    recMomentUpSpY[i, 2] = recMomentUpSpY[i, 1];
                    recMomentUpSpY[i, 3] = recMomentUpSpY[i, 1] + recSit;
                    recMomentUpSpY[i, 4] = recMomentUpSpY[i, 3];

                    // The lower span box mirrors the upper one 40 px below the midpoint, using
                    // MomentDnSp and the lower bar arrays.
                    gf.DrawRectangle(penR, atH - recSit4, atV + recSit5, recSit3, recSit);
                    StrTxt = FormatSteelAreaMm2(MomentDnSp[i]);
                    txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                    gf.DrawString(StrTxt, f2, myBrush3, atH - txtLength, atV + recSit5);
                    if (SpanBarsNDN[i] > 0)
                    {
                        StrTxt = FormatBarCallout(SpanBarsNDN[i], SpanBarsDDN[i]);
                        txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                        gf.DrawString(StrTxt, f2, myBrush10, atH - txtLength, atV + recSit5 + 15);
                    }
                    recMomentDnSpX[i, 1] = atH - recSit4;
                    recMomentDnSpX[i, 2] = recMomentDnSpX[i, 1] + recSit3;
                    recMomentDnSpX[i, 3] = recMomentDnSpX[i, 2];
                    recMomentDnSpX[i, 4] = recMomentDnSpX[i, 1];
                    recMomentDnSpY[i, 1] = atV + recSit5;
                    recMomentDnSpY[i, 2] = recMomentDnSpY[i, 1];
                    recMomentDnSpY[i, 3] = recMomentDnSpY[i, 1] + recSit;
                    recMomentDnSpY[i, 4] = recMomentDnSpY[i, 3];
                    #endregion
                }

                #region 'Points
                // For i == PNum, h1 and v1 still hold the start of the last span, so the end point
                // h2 and v2 is used as the last joint's anchor.
                float h5 = h1;
                float v5 = v1;
                if (i == PNum)
                {
                    h5 = h2; v5 = v2;
                }
                #endregion

                #region 'Joint RectMoments
                #region 'Up
                // The joint boxes use the same size and offsets as the span boxes but are anchored
                // on the joint, read from MomentUpSu and MomentDnSu and the support bar arrays.
                // Their corners are stored in the same order.
                gf.DrawRectangle(penR, h5 - recSit4, v5 - recSit5, recSit3, recSit);
                StrTxt = FormatSteelAreaMm2(MomentUpSu[i]);
                txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                gf.DrawString(StrTxt, f2, myBrush3, h5 - txtLength, v5 - recSit5);
                if(SupportBarsNUP[i] > 0)
                {
                    StrTxt = FormatBarCallout(SupportBarsNUP[i], SupportBarsDUP[i]);
                    txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                    gf.DrawString(StrTxt, f2, myBrush10, h5 - txtLength, v5 - recSit5 + 15);
                }
                recMomentUpSuX[i, 1] = h5 - recSit4;
                recMomentUpSuX[i, 2] = recMomentUpSuX[i, 1] + recSit3;
                recMomentUpSuX[i, 3] = recMomentUpSuX[i, 2];
                recMomentUpSuX[i, 4] = recMomentUpSuX[i, 1];
                recMomentUpSuY[i, 1] = v5 - recSit5;
                recMomentUpSuY[i, 2] = recMomentUpSuY[i, 1];
                recMomentUpSuY[i, 3] = recMomentUpSuY[i, 1] + recSit;
                recMomentUpSuY[i, 4] = recMomentUpSuY[i, 3];

                gf.DrawRectangle(penR, h5 - recSit4, v5 + recSit5, recSit3, recSit);
                StrTxt = FormatSteelAreaMm2(MomentDnSu[i]);
                txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                gf.DrawString(StrTxt, f2, myBrush3, h5 - txtLength, v5 + recSit5);
                if (SupportBarsNDN[i] > 0)
                {
                    StrTxt = FormatBarCallout(SupportBarsNDN[i], SupportBarsDDN[i]);
                    txtLength = System.Convert.ToInt32(gf.MeasureString(StrTxt, this.Font).Width / 2);
                    gf.DrawString(StrTxt, f2, myBrush10, h5 - txtLength, v5 + recSit5 + 15);
                }
                recMomentDnSuX[i, 1] = h5 - recSit4;
                recMomentDnSuX[i, 2] = recMomentDnSuX[i, 1] + recSit3;
                recMomentDnSuX[i, 3] = recMomentDnSuX[i, 2];
                recMomentDnSuX[i, 4] = recMomentDnSuX[i, 1];
                recMomentDnSuY[i, 1] = v5 + recSit5;
                recMomentDnSuY[i, 2] = recMomentDnSuY[i, 1];
                recMomentDnSuY[i, 3] = recMomentDnSuY[i, 1] + recSit;
                recMomentDnSuY[i, 4] = recMomentDnSuY[i, 3];
                #endregion
                #endregion

                #region 'Joint Numbers
                // The joint number is drawn in dark violet at the joint position itself.
                gf.DrawString(i.ToString(), f2, myBrush9, h5, v5);
                #endregion

                // Z-restrained joints get the same 10 px downward tick as in the other two
                // diagrams.
                if (Stair.FixZ[i] != 0) // Fix
                {
                    gf.DrawLine(outlinePen, h5, v5, h5, v5 + 10); // Fix Load Y
                }
            }
            #endregion
        }
    }
}
