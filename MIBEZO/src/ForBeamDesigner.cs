/*
 * Draws the cross-section of a multi-span beam at a clicked position along its length, and runs
 * automatic reinforcement design either for the open beam designer or in batch over beam groups.
 * DrowSectionOnForm maps the clicked distance to a span and shear zone, copies that span's section
 * data into static fields, and collects the bars and stirrups present at that point into the
 * class's index-from-1 arrays. It then calls DrowBars, which scales those arrays to pixels and
 * paints a 350×350 bitmap into the section form's picture box, so DrowBars relies on the static
 * origin and zoom set by the first method. AutoBeamReinforcement with mode 0 designs the active
 * designer form; with mode 1 it designs every selected beam group, or all groups when none is
 * selected, optionally enlarging sections until the span and support checks pass.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class ForBeamDesigner
    {
        /// <summary>
        /// Pixel origin of the drawing: StartY is the horizontal centre, StartZ is the top edge of
        /// the section, and StartZ0 is the bitmap's vertical centre (175 for a 350 px bitmap), used
        /// as the mirror axis when Rotated33 is 1.
        /// </summary>
        public static float StartY, StartZ, StartZ0;
        /// <summary>
        /// zoom is pixels per metre; widthReal and hightReal are the span's width and height in
        /// metres, and BF, TF, TW and TWB are its flange and web sizes, all copied from the
        /// selected span by DrowSectionOnForm.
        /// </summary>
        public static double zoom, widthReal, hightReal
            , BF, TF, TW, TWB
            ;
        /// <summary>
        /// Orientation flags copied from the span; a value of 1 mirrors the outline vertically
        /// (Rotated33) or is passed to the L-outline builder (Rotated22).
        /// </summary>
        public static int Rotated33, Rotated22;
        /// <summary>
        /// Section shape code: "R" or empty draws a rectangle, "T" a tee, "L" an L shape; any other
        /// code draws no outline.
        /// </summary>
        public static string SEC;
        /// <summary>
        /// selectedSpan is a 1-based span index; shearPart is 1 to 3 for the shear zone under the
        /// click, or 0 when the click falls outside all three zones.
        /// </summary>
        public static int selectedSpan
            , shearPart
            ;

        /// <summary>
        /// Designer form resolved on every access, from the session first and then from the open
        /// form named "BeamDesignerForm"; callers cast it to BeamDesignerForm.
        /// </summary>
        private Form F
        {
            get
            {
                return BeamDesignerSession.Active
                    ?? Application.OpenForms["BeamDesignerForm"];
            }
        }

        /// <summary>
        /// Main form used by batch design to reach the beam groups; cast to MainForm.
        /// </summary>
        private Form Fm
        {
            get
            {
                return BeamDesignerSession.Main ?? MainForm.TryGetMainForm();
            }
        }

        /// <summary>
        /// Section view form, with no fallback; when the session has none, DrowSectionOnForm
        /// returns at once.
        /// </summary>
        private Form F1
        {
            get
            {
                return BeamDesignerSession.Section;
            }
        }

        /// <summary>
        /// AchieveSections == 1 turns on the section-enlarging loop in batch design.
        /// </summary>
        public int AutoStirrups, AchieveSections;
        /// <summary>
        /// Starting width and height written to every span's section before the loop when
        /// FromSection is 0.
        /// </summary>
        public double WidthStart, HeightStart;
        /// <summary>
        /// IncreaseWH selects the dimension to grow: 1 grows width B, 2 grows depth D, each by
        /// IncreaseValue per iteration.
        /// </summary>
        public int FromSection, IncreaseWH;
        public double IncreaseValue;

        public int Diameter;
        public int UpperExist, UpperDiameter, UpperNumber, UpperByStirrups;
        public int LowerExist, LowerDiameter, LowerNumber, LowerByStirrups;
        public int AchieveMinimum;
        public double MinimumDistance;
        public int InitialBars, Achieve15;

        public int StirrupsNumberget, ChangeDiameter, StirrupsStep, RotateValue, StirrupsDiameter;
        public int MaximumStep, MaximumStepByHalfH;
        public int StirrupsConcentration;

        public int RefreshLongitudinal, RefreshShear;
        /// <summary>
        /// Individulaize == 1 adds the detailed reinforcement step after bar selection, in both
        /// design modes.
        /// </summary>
        public int Individulaize, Merge;
        public static int RefreshLongitudinal0, RefreshShear0, Individulaize0, Merge0
            , ApplyEndHooks0, ApplyBentUpBars0;
        public int MergeUpper, MergeLower, MergeMiddle, ApplyEndHooks, ApplyBentUpBars;

        private int ReinforcementBarNumber, ReinforcementBarNumberD, stirrupsNumber, Spans;
        /// <summary>
        /// Reset at the start of each batch run and incremented once for each group designed.
        /// </summary>
        public int BatchDesignedCount;
        public double[,] ResultL, ResultValue1D, ResultValue2D, ResultValue3D, ResultValue4D, ResultValue5D,
            ResultValue6D, ResultValue7D, ResultValue8D, ResultValue9D, ResultValue3MinDesign;
        public bool DesignFromExtremes;
        /// <summary>
        /// Load selection saved before the batch loop and restored before each group and again at
        /// the end, so changes made while designing one group do not carry into the next.
        /// </summary>
        public int PatternOrCompination, SelectedLoadPattern, SelectedLoadCompination;
        public int maxmin;
        public double[,] ReinBeamT, ReinBeamB;
        private double MAXExtendS;
        public double[] MaxDspanUp, MaxDspanDn, MaxDspan;

        public DateTime Time1;
        public TimeSpan ElapsedTime;

        /// <summary>
        /// RedLineXR is the clicked distance from the beam start, in the same units as BeamLength.
        /// </summary>
        public void DrowSectionOnForm(double RedLineXR)
        {
            if (F == null || F1 == null) return;
            double pp1;
            double Xstop;
            int BitMapWidth, BitMapHeight;
            double Width;
            double tempo;

            // Offers to save pending edits in the section form; the flag is cleared whatever the
            // answer, so the prompt is not repeated.
            if (JaezSectionForm.valueIsChanged == 1)
            {
                DialogResult dr = MessageBox.Show("The values have changed, do you want to save", "AMS",
                    MessageBoxButtons.YesNo);
                if (dr == DialogResult.Yes)
                {
                    ((JaezSectionForm)F1).SAVEvalues();

                }
            }
            JaezSectionForm.valueIsChanged = 0;

            ((JaezSectionForm)F1).listBox1.Items.Clear();
            ((JaezSectionForm)F1).label1.Text = "";
            ((JaezSectionForm)F1).Nselected = 0;


            // Defaults to span 1, so a click before the beam start stays on the first span.
            selectedSpan = 1;
            pp1 = 0;

            for (int j = 1; j <= ((BeamDesignerForm)F).Spans; j++)
                pp1 = pp1 + ((BeamDesignerForm)F).BeamLength[j];
            // A click at or past the total length selects the last span.
            if (RedLineXR >= pp1) selectedSpan = ((BeamDesignerForm)F).Spans;

            // Determine which span was clicked
            pp1 = 0;
            Xstop = 0;
            // The first span whose range contains the click wins. Example: lengths 5 and 4 with X
            // = 6 give ranges 0–5 and 5–9, so span 2; X = 5 matches span 1 first.
            for (int j = 1; j <= ((BeamDesignerForm)F).Spans; j++)
            {
                Xstop = Xstop + ((BeamDesignerForm)F).BeamLength[j];
                if (RedLineXR >= pp1 & RedLineXR <= Xstop)
                {
                    selectedSpan = j;
                    break;
                }
                pp1 = pp1 + ((BeamDesignerForm)F).BeamLength[j];
            }

            // Determine which shear zone was clicked
            pp1 = 0;
            // Sums the lengths of the spans before the selected one to get its start.
            for (int j = 1; j < selectedSpan; j++)
                pp1 = pp1 + ((BeamDesignerForm)F).BeamLength[j];
            // Shear zones start after half the support width plus the span's shear offset.
            // Example: previous length 5, support width 0.4 and offset 0.3 make the zones start at
            // 5.5.
            pp1 = pp1 + ((BeamDesignerForm)F).SupportWeidth[selectedSpan] / 2 + ((BeamDesignerForm)F).SpanShearX[selectedSpan, 1];

            Xstop = pp1;
            shearPart = 0;
            // The three zones follow one another; shearPart stays 0 if the click lies before the
            // first zone or after the third.
            for (int j = 1; j <= 3; j++)
            {
                Xstop = Xstop + ((BeamDesignerForm)F).SpanShearDis[selectedSpan, j];
                if (RedLineXR >= pp1 & RedLineXR <= Xstop)
                {
                    shearPart = j;
                    break;
                }
                pp1 = pp1 + ((BeamDesignerForm)F).SpanShearDis[selectedSpan, j];
            }


            // The larger of width and height is fitted into 300 px, leaving 25 px on each side.
            // Example: 0.3 × 0.6 m gives zoom 500 and StartZ = 175 − 0.3·500 = 25.
            BitMapWidth = 350;
            BitMapHeight = 350;
            StartZ0 = BitMapHeight / 2;

            widthReal = ((BeamDesignerForm)F).SpanWidth[selectedSpan];
            hightReal = ((BeamDesignerForm)F).SpanHeight[selectedSpan];
            BF = ((BeamDesignerForm)F).SpanBF[selectedSpan];
            TF = ((BeamDesignerForm)F).SpanTF[selectedSpan];
            TW = ((BeamDesignerForm)F).SpanTW[selectedSpan];
            TWB = ((BeamDesignerForm)F).SpanTWB[selectedSpan];
            Rotated33 = ((BeamDesignerForm)F).SpanRotated33[selectedSpan];
            Rotated22 = ((BeamDesignerForm)F).SpanRotated22[selectedSpan];
            SEC = ((BeamDesignerForm)F).SpanSEC[selectedSpan];
            if (SEC == "R" || SEC == "")
            {

                Width = widthReal;
                if (hightReal > Width) Width = hightReal;
                zoom = (BitMapWidth - 50) / Width;
                StartY = BitMapWidth / 2;

                StartZ = (float)(BitMapHeight / 2 - hightReal / 2 * zoom);
            }
            // For T and L shapes the drawn width becomes the flange width from the helper, and for
            // T a nonzero BF overrides it, so the fit uses the widest part.
            if (SEC == "T" || SEC == "L")
            {
                {
                    double beff = BeamSectionOutlineHelper.FlangeWidthM(SEC, widthReal,
                        ((BeamDesignerForm)F).SpanWidth0[selectedSpan], BF);
                    tempo = beff;
                    widthReal = tempo;
                    if (SEC == "T" && BF > 1e-06) widthReal = BF;

                    Width = widthReal;
                    if (hightReal > Width) Width = hightReal;
                    zoom = (BitMapWidth - 50) / Width;
                    StartY = BitMapWidth / 2;

                    StartZ = (float)(BitMapHeight / 2 - hightReal / 2 * zoom);
                }
            }


            {
                // Collects only bars whose longitudinal extent covers the click; Z comes from ZAtX
                // so a bent bar is placed at its height at that point, and Y from its first point.
                N = 0;
                for (int j = 1; j <= ((BeamDesignerForm)F).ReinforcementBarNumberD; j++)
                {
                    var bb = ((BeamDesignerForm)F).ReinforcementBarD[j];
                    if (bb == null) continue;
                    if (!BeamBentBarGeometry.LongitudinalCoversX(bb, RedLineXR, 0d)) continue;

                    N++;
                    Ybar[N] = bb.PointYR[1];
                    Zbar[N] = BeamBentBarGeometry.ZAtX(bb, RedLineXR);
                    Dbar[N] = bb.Diameter;
                    IDbar[N] = j;
                    // Bars start unselected, so the redraw shows no highlight until one is picked.
                    Selectedbar[N] = 0;
                }
            }

            // Stirrups are counted separately from bars in NS.
            NS = 0;

            {
                for (int j = 1; j <= ((BeamDesignerForm)F).stirrupsNumber; j++)
                {
                    // A stirrup is shown when it belongs to the selected span and shear zone, or
                    // when it is a flange stirrup of that span, whatever its zone.
                    bool shearMatch =
                        ((BeamDesignerForm)F).Stirrup[j].InSpan == selectedSpan &&
                        ((BeamDesignerForm)F).Stirrup[j].InGroup == shearPart;
                    bool flangeMatch =
                        ((BeamDesignerForm)F).Stirrup[j].InSpan == selectedSpan &&
                        BeamFlangeDetailingHelper.IsFlangeStirrup(((BeamDesignerForm)F).Stirrup[j].InNum);

                    if (!shearMatch && !flangeMatch)
                        continue;

                    if (flangeMatch)
                    {
                        // Flange stirrups whose first two Y coordinates lie within 0.002 (2 mm) of
                        // one already collected are skipped, so repeated flange stirrups along the
                        // span appear once.
                        bool dup = false;
                        for (int f = 1; f <= NS; f++)
                        {
                            if (!BeamFlangeDetailingHelper.IsFlangeStirrup(InNumS[f])) continue;
                            if (Math.Abs(YbarS[f, 1] - ((BeamDesignerForm)F).Stirrup[j].PointYR[1]) < 0.002
                                && Math.Abs(YbarS[f, 2] - ((BeamDesignerForm)F).Stirrup[j].PointYR[2]) < 0.002)
                            {
                                dup = true;
                                break;
                            }
                        }
                        if (dup) continue;
                    }

                    NS++;
                    // Copies the stirrup's four corner points in order, which DrowBars joins as a
                    // closed loop.
                    for (int k = 1; k <= 4; k++)
                    {
                        YbarS[NS, k] = ((BeamDesignerForm)F).Stirrup[j].PointYR[k];
                        ZbarS[NS, k] = ((BeamDesignerForm)F).Stirrup[j].PointZR[k];
                    }
                    SupGroupS[NS] = ((BeamDesignerForm)F).Stirrup[j].InGroupSub;
                    InNumS[NS] = ((BeamDesignerForm)F).Stirrup[j].InNum;
                    IDbarS[NS] = j;
                    SelectedbarS[NS] = 0;
                    DbarS[NS] = ((BeamDesignerForm)F).Stirrup[j].Diameter;
                }
            }

            // Redraws the picture from the arrays just filled.
            DrowBars();
        }

        /// <summary>
        /// Converts the collected bars and stirrups to pixel coordinates using StartY, StartZ and
        /// zoom, then draws the outline, stirrups and bars. Diameters are in millimetres, so they
        /// are divided by 1000 first: a 16 mm bar at zoom 500 is 8 px.
        /// </summary>
        public void DrowBars()
        {
            {
                for (int i = 1; i <= N; i++)
                {
                    Ybar2d[i] = (float)(StartY + Ybar[i] * zoom);
                    Zbar2d[i] = (float)(StartZ + Zbar[i] * zoom);
                    Dbar2d[i] = (float)(Dbar[i] / 1000 * zoom);
                }
            }
            {
                for (int i = 1; i <= NS; i++)
                {
                    for (int j = 1; j <= 4; j++)
                    {
                        Ybar2dS[i, j] = (float)(StartY + YbarS[i, j] * zoom);
                        Zbar2dS[i, j] = (float)(StartZ + ZbarS[i, j] * zoom);
                    }

                    Dbar2dS[i] = (float)(DbarS[i] / 1000 * zoom);
                }
            }

            var BitMapWidth = 350;
            var BitMapHeight = 350;

            // A new bitmap replaces the previous image, which is disposed first.
            Bitmap FormSecton = new Bitmap(BitMapWidth, BitMapHeight);
            if (((JaezSectionForm)F1).pictureBox1.Image != null)
            {
                ((JaezSectionForm)F1).pictureBox1.Image.Dispose();
                ((JaezSectionForm)F1).pictureBox1.Image = null;
            }
            ((JaezSectionForm)F1).pictureBox1.Image = FormSecton;
            var g = Graphics.FromImage(((JaezSectionForm)F1).pictureBox1.Image);
            var pen = new System.Drawing.Pen(Color.Black, 2);
            var fontM = new System.Drawing.Font("Tahoma", 11, FontStyle.Regular, GraphicsUnit.Pixel);
            var solidBrushM = new SolidBrush(Color.Green);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // Rectangle outline from four corners. Poin[0] and Poin[5] repeat Poin[1] so the fill
            // polygon, which uses every array element, forms a closed ring.
            if (SEC == "R" || SEC == "")
            {
                PointF[] Poin = new PointF[6];
                Poin[1].X = (float)(StartY - widthReal / 2 * zoom);
                Poin[1].Y = StartZ;
                Poin[2].X = (float)(StartY + widthReal / 2 * zoom);
                Poin[2].Y = StartZ;
                Poin[3].X = (float)(StartY + widthReal / 2 * zoom);
                Poin[3].Y = (float)(StartZ + hightReal * zoom);
                Poin[4].X = (float)(StartY - widthReal / 2 * zoom);
                Poin[4].Y = (float)(StartZ + hightReal * zoom);
                Poin[5] = Poin[1];
                Poin[0] = Poin[1];
                g.DrawLine(pen, Poin[1], Poin[2]);
                g.DrawLine(pen, Poin[2], Poin[3]);
                g.DrawLine(pen, Poin[3], Poin[4]);
                g.DrawLine(pen, Poin[4], Poin[1]);

                // create hatch brush
                string properyValue = HatchStyle.Percent50.ToString();
                // The round trip through the string gives back Percent50, used to fill with a
                // translucent grey hatch.
                HatchStyle hatchStyle = (HatchStyle)Enum.Parse(typeof(HatchStyle), properyValue, true);

                HatchBrush hatchBrush = new HatchBrush(hatchStyle,
                    Color.FromArgb(20, Color.FromName("White")),
                    Color.FromArgb(80, Color.FromName("Gray")));
                g.FillPolygon(hatchBrush, Poin);
                string TextStr;
                float LXP, LYP;
                // Size label placed 6 px below the bottom edge.
                TextStr = "width= " + widthReal.ToString() + " m hight= " + hightReal.ToString() + " m";
                LXP = 5;
                LYP = Poin[4].Y + 6;
                g.DrawString(TextStr, fontM, solidBrushM, LXP, LYP);



            }

            if (SEC == "T")
            {
                // Tee outline: a flange of width BF and thickness TF, then a web that is TW wide
                // at the flange and TWB wide at the bottom, traced clockwise from the top-left
                // corner.
                PointF[] Poin = new PointF[10];
                float XP = (float)(StartY - BF / 2 * zoom);
                float YP = StartZ;
                Poin[1].X = XP;
                Poin[1].Y = YP;
                Poin[2].X = (float)(XP + BF * zoom);
                Poin[2].Y = Poin[1].Y;
                Poin[3].X = Poin[2].X;
                Poin[3].Y = Poin[2].Y + (float)(TF * zoom);
                Poin[4].X = XP + (float)((BF / 2 + TW / 2) * zoom);
                Poin[4].Y = Poin[3].Y;
                Poin[5].X = XP + (float)((BF / 2 + TWB / 2) * zoom);
                Poin[5].Y = YP + (float)(hightReal * zoom);
                Poin[6].X = XP + (float)((BF / 2 - TWB / 2) * zoom);
                Poin[6].Y = Poin[5].Y;
                Poin[7].X = XP + (float)((BF / 2 - TW / 2) * zoom);
                Poin[7].Y = Poin[4].Y;
                Poin[8].X = Poin[1].X;
                Poin[8].Y = Poin[7].Y;
                Poin[9] = Poin[1];
                // Mirrors every point about StartZ0. Example: a point at y = 25 moves to 175 + 150
                // = 325, putting the flange at the bottom.
                if (Rotated33 == 1)
                {
                    for (int i = 1; i <= 9; i++)
                    {
                        double Distance = Poin[i].Y - StartZ0;
                        Poin[i].Y = (float)(StartZ0 - Distance);
                    }
                }
                g.DrawLine(pen, Poin[1], Poin[2]);
                g.DrawLine(pen, Poin[2], Poin[3]);
                g.DrawLine(pen, Poin[3], Poin[4]);
                g.DrawLine(pen, Poin[4], Poin[5]);
                g.DrawLine(pen, Poin[5], Poin[6]);
                g.DrawLine(pen, Poin[6], Poin[7]);
                g.DrawLine(pen, Poin[7], Poin[8]);
                g.DrawLine(pen, Poin[8], Poin[1]);
                // Set after mirroring so the closing point of the fill matches the flipped
                // outline.
                Poin[0] = Poin[1];

                // create hatch brush
                string properyValue = HatchStyle.Percent50.ToString();
                HatchStyle hatchStyle = (HatchStyle)Enum.Parse(typeof(HatchStyle), properyValue, true);

                HatchBrush hatchBrush = new HatchBrush(hatchStyle,
                    Color.FromArgb(20, Color.FromName("White")),
                    Color.FromArgb(80, Color.FromName("Gray")));
                g.FillPolygon(hatchBrush, Poin);
                string TextStr;
                float LXP, LYP;
                TextStr = "BF= " + BF.ToString() + " m" + " D= " + hightReal.ToString() +
                          " m" + " TF= " + TF.ToString() + " m" + " TW= " + TW.ToString() + " m" +
                          " TWB= " + TWB.ToString() + " m";
                LXP = 5;
                LYP = Poin[5].Y + 6;
                // When mirrored, the flange edge Poin[1] is the lowest edge, so the label goes
                // under it.
                if (Rotated33 == 1) LYP = Poin[1].Y + 6;
                g.DrawString(TextStr, fontM, solidBrushM, LXP, LYP);



            }

            if (SEC == "L")
            {
                {
                    // The L outline comes from the helper with Poin[1] to Poin[6] as corners;
                    // Rotated22 is passed as a flag and Rotated33 mirrors points 1 to 7 about
                    // StartZ0.
                    double b = BeamSectionOutlineHelper.FlangeWidthM("L", widthReal,
                        ((BeamDesignerForm)F).SpanWidth0[selectedSpan], BF);
                    var Poin = BeamSectionOutlineHelper.BuildLOutlineScreen(StartY, StartZ, zoom, b, hightReal,
                        TF, TW, TWB, Rotated22 == 1, StartY);
                    if (Rotated33 == 1)
                    {
                        for (int i = 1; i <= 7; i++)
                        {
                            double Distance = Poin[i].Y - StartZ0;
                            Poin[i].Y = (float)(StartZ0 - Distance);
                        }
                    }
                    g.DrawLine(pen, Poin[1], Poin[2]);
                    g.DrawLine(pen, Poin[2], Poin[3]);
                    g.DrawLine(pen, Poin[3], Poin[4]);
                    g.DrawLine(pen, Poin[4], Poin[5]);
                    g.DrawLine(pen, Poin[5], Poin[6]);
                    g.DrawLine(pen, Poin[6], Poin[1]);
                    Poin[0] = Poin[1];
                    // create hatch brush
                    string properyValue = HatchStyle.Percent50.ToString();
                    HatchStyle hatchStyle = (HatchStyle)Enum.Parse(typeof(HatchStyle), properyValue, true);

                    HatchBrush hatchBrush = new HatchBrush(hatchStyle,
                        Color.FromArgb(20, Color.FromName("White")),
                        Color.FromArgb(80, Color.FromName("Gray")));
                    g.FillPolygon(hatchBrush, Poin);
                    string TextStr;
                    float LXP, LYP;
                    TextStr = "B= " + b.ToString() + " m" + " D= " + hightReal.ToString() +
                              " m" + " TF= " + TF.ToString() + " m" + " TW= " + TW.ToString() + " m" +
                              " TWB= " + TWB.ToString() + " m";
                    LXP = 5;
                    LYP = Poin[2].Y + 6;
                    if (Rotated33 == 1) LYP = Poin[1].Y + 6;
                    g.DrawString(TextStr, fontM, solidBrushM, LXP, LYP);
                }
            }

            {
                // Each stirrup is drawn as four lines with a pen as wide as its scaled diameter;
                // each end is pushed out by half a diameter so the corners overlap without gaps.
                for (int i = 1; i <= NS; i++)
                {
                    if (SelectedbarS[i] == 0)
                    {
                        pen = new System.Drawing.Pen(Color.Gray, Dbar2dS[i]);
                        for (int j = 1; j <= 4; j++)
                        {
                            float px1 = 0, py1 = 0, px2 = 0, py2 = 0;
                            if (j == 1)
                            {
                                px1 = Ybar2dS[i, j] - Dbar2dS[i] / 2;
                                py1 = Zbar2dS[i, j];
                                px2 = Ybar2dS[i, j + 1] + Dbar2dS[i] / 2;
                                py2 = Zbar2dS[i, j + 1];
                            }

                            if (j == 2)
                            {
                                px1 = Ybar2dS[i, j];
                                py1 = Zbar2dS[i, j] - Dbar2dS[i] / 2;
                                px2 = Ybar2dS[i, j + 1];
                                py2 = Zbar2dS[i, j + 1] + Dbar2dS[i] / 2;
                            }

                            if (j == 3)
                            {
                                px1 = Ybar2dS[i, j] + Dbar2dS[i] / 2;
                                py1 = Zbar2dS[i, j];
                                px2 = Ybar2dS[i, j + 1] - Dbar2dS[i] / 2;
                                py2 = Zbar2dS[i, j + 1];
                            }

                            if (j == 4)
                            {
                                px1 = Ybar2dS[i, j];
                                py1 = Zbar2dS[i, j] + Dbar2dS[i] / 2;
                                px2 = Ybar2dS[i, 1];
                                py2 = Zbar2dS[i, 1] - Dbar2dS[i] / 2;
                            }

                            g.DrawLine(pen, px1, py1, px2, py2);
                        }
                    }
                }

                // Selected stirrups are drawn in red in a second pass so they sit on top of the
                // grey ones.
                for (int i = 1; i <= NS; i++)
                {
                    if (SelectedbarS[i] == 1)
                    {
                        pen = new System.Drawing.Pen(Color.Red, Dbar2dS[i]);
                        for (int j = 1; j <= 4; j++)
                        {
                            float px1 = 0, py1 = 0, px2 = 0, py2 = 0;
                            if (j == 1)
                            {
                                px1 = Ybar2dS[i, j] - Dbar2dS[i] / 2;
                                py1 = Zbar2dS[i, j];
                                px2 = Ybar2dS[i, j + 1] + Dbar2dS[i] / 2;
                                py2 = Zbar2dS[i, j + 1];
                            }

                            if (j == 2)
                            {
                                px1 = Ybar2dS[i, j];
                                py1 = Zbar2dS[i, j] - Dbar2dS[i] / 2;
                                px2 = Ybar2dS[i, j + 1];
                                py2 = Zbar2dS[i, j + 1] + Dbar2dS[i] / 2;
                            }

                            if (j == 3)
                            {
                                px1 = Ybar2dS[i, j] + Dbar2dS[i] / 2;
                                py1 = Zbar2dS[i, j];
                                px2 = Ybar2dS[i, j + 1] - Dbar2dS[i] / 2;
                                py2 = Zbar2dS[i, j + 1];
                            }

                            if (j == 4)
                            {
                                px1 = Ybar2dS[i, j];
                                py1 = Zbar2dS[i, j] + Dbar2dS[i] / 2;
                                px2 = Ybar2dS[i, 1];
                                py2 = Zbar2dS[i, 1] - Dbar2dS[i] / 2;
                            }

                            g.DrawLine(pen, px1, py1, px2, py2);
                        }
                    }
                }
            }
            {
                // Bars are green discs with a 1 px black rim; selected bars get a 3 px red rim in
                // a later pass so it is drawn over the others.
                for (int i = 1; i <= N; i++)
                {
                    if (Selectedbar[i] == 0)
                    {
                        pen = new System.Drawing.Pen(Color.Black, 1);

                        float px1 = Ybar2d[i];
                        float py1 = Zbar2d[i];
                        float d22 = Dbar2d[i];
                        g.FillEllipse(solidBrushM, px1 - d22 / 2, py1 - d22 / 2, d22, d22);
                        g.DrawEllipse(pen, px1 - d22 / 2, py1 - d22 / 2, d22, d22);
                    }
                }

                for (int i = 1; i <= N; i++)
                {
                    if (Selectedbar[i] == 1)
                    {
                        pen = new System.Drawing.Pen(Color.Red, 3);

                        float px1 = Ybar2d[i];
                        float py1 = Zbar2d[i];
                        float d22 = Dbar2d[i];
                        g.FillEllipse(solidBrushM, px1 - d22 / 2, py1 - d22 / 2, d22, d22);
                        g.DrawEllipse(pen, px1 - d22 / 2, py1 - d22 / 2, d22, d22);
                    }
                }
            }
            // Only the Graphics object is released here; the bitmap stays owned by the picture
            // box.
            g.Dispose();
        }

        /// <summary>
        /// hala 0 designs the beam open in the designer; hala 1 runs batch design over all beam
        /// groups.
        /// </summary>
        public void AutoBeamReinforcement(int hala)
        {
            if (hala == 0)
            {
                var designerForm = F as BeamDesignerForm;
                if (designerForm == null) return;

                // Required reinforcement is computed on the form before the local steps. The
                // snapshot call is wrapped so that a failure there cannot stop the design.
                BeamDesignEngine.CalculateRequiredReinforcement(designerForm);

                try { designerForm.CaptureLastDesignLoadSnapshot(); } catch { }

                // Load, required steel, bar selection and write-back run in this order; each step
                // uses the data the step before it prepared.
                LoadData0();

                LoadReinforcement0();

                CalculateReinforcementBars();

                SetReinforcementBars0();

                if (Individulaize == 1)
                {

                    AutoReinforcementDetails();

                    SetDetailedReinforcement0();

                }

                // Refreshes the table, diagram, 2D view and status bar, then marks the file
                // changed both globally and on the form.
                designerForm.FillInTable();
                designerForm.DrawDiagram();
                designerForm.Render2d();
                designerForm.UpdateDesignStatusBar();
                try { designerForm.ApplySpanCheckRowColors(null); } catch { }
                Myglobals.TheFileIsChanged = 1;
                designerForm.TheFileIsChanged = 1;
            }

            if (hala == 1)
            {
                // Batch mode starts with the count reset and the current load selection saved.
                BatchDesignedCount = 0;

                var changed = 0;
                //  'batch design selected elements
                var selectedcount = 0;
                var BPattern = PatternOrCompination;
                var BSelectedLoadPattern = SelectedLoadPattern;
                var BSelectedLoadCompination = SelectedLoadCompination;
                // A group counts as selected when the first beam of its first span is selected;
                // the loop stops at the first hit. If none is found, every group is designed.
                for (int i = 1; i <= Jaez.Number; i++)
                {
                    var n = ((MainForm)Fm).JaezElement[i].SpanBeams[1, 1];
                    {
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(n) == 1)
                        {
                            {
                                selectedcount = 1;
                                break;
                            }
                        }
                    }
                }

                for (int i = 1; i <= Jaez.Number; i++)
                {
                    var n = ((MainForm)Fm).JaezElement[i].SpanBeams[1, 1];
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(n) == 1 || selectedcount == 0)
                    {
                        {
                            changed = 1;
                            PatternOrCompination = BPattern;
                            SelectedLoadPattern = BSelectedLoadPattern;
                            SelectedLoadCompination = BSelectedLoadCompination;
                            // Loads the group, orders its beams and computes the required steel
                            // before any section enlarging.
                            LoadDataJaez(i);
                            OrderBeams(i);
                            CalculateRequiredAsForActiveLoad(i);
                            if (AchieveSections == 1)
                            {
                                int iteratin;
                                int[] increase;
                                int increase1;
                                // With FromSection 0, every span section is first reset to the
                                // starting width and height.
                                if (FromSection == 0)
                                {
                                    for (int j = 1; j <= Spans; j++)
                                    {
                                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(SpanSection[j]).B = WidthStart;
                                        MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(SpanSection[j]).D = HeightStart;
                                        SpanWidth[j] = WidthStart;
                                        SpanHeight[j] = HeightStart;
                                    }
                                }
                                iteratin = 0;
                                // Repeats the checks, marking spans that fail; a value of -1 marks
                                // a failed moment or shear check.
                                while (true)
                                {
                                    CalculateRequiredAsForActiveLoad(i);
                                    iteratin = iteratin + 1;
                                    increase = new int[Spans + 2];
                                    increase1 = 0;
                                    for (int j = 1; j <= Spans; j++)
                                    {
                                        if (!(MomentUpSp[j] != -1 & MomentDnSp[j] != -1) || ShearSp[j] == -1)
                                        {
                                            increase[j] = 1;
                                            increase1 = 1;
                                        }
                                    }

                                    // Support j lies between span j−1 and span j, so a failing
                                    // support marks its neighbouring spans. Example: with 3 spans,
                                    // support 4 marks only span 3. The array has Spans+2 slots, so
                                    // indices 0 and Spans+1 stay in range, but the growth loop
                                    // reads only 1 to Spans.
                                    for (int j = 1; j <= Spans + 1; j++)
                                    {
                                        if (MomentUpSu[j] == -1 || MomentDnSu[j] == -1)
                                        {
                                            if (j == 1) increase[j] = 1;
                                            if (j == Spans + 1) increase[j - 1] = 1;
                                            if (!(j == 1) & !(j == Spans + 1))
                                            {
                                                increase[j] = 1;
                                                increase[j - 1] = 1;
                                            }
                                            increase1 = 1;
                                        }
                                        if (ShearSuL[j] == -1)
                                        {
                                            increase1 = 1;
                                            increase[j - 1] = 1;
                                        }
                                        if (ShearSuR[j] == -1)
                                        {
                                            increase[j] = 1;
                                            increase1 = 1;
                                        }
                                    }

                                    // For each marked span, the marks of every span sharing its
                                    // section, itself included, are cleared first, so a shared
                                    // section grows only once per pass. Example: B = 0.30 with an
                                    // increase of 0.05 becomes 0.35.
                                    if (increase1 == 1)
                                    {
                                        for (int j = 1; j <= Spans; j++)
                                        {
                                            if (increase[j] == 1)
                                            {
                                                for (int ij = 1; ij <= Spans; ij++)
                                                    if (SpanSection[j] == SpanSection[ij]) increase[ij] = 0;

                                                if (IncreaseWH == 1)
                                                {
                                                    MIBEZO.Classes.StructuralSection s;
                                                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(SpanSection[j]).B =
                                                        (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SpanSection[j], out s) && s != null ? s.B : 0) + IncreaseValue;
                                                }
                                                if (IncreaseWH == 2)
                                                {
                                                    MIBEZO.Classes.StructuralSection s;
                                                    MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(SpanSection[j]).D =
                                                        (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SpanSection[j], out s) && s != null ? s.D : 0) + IncreaseValue;
                                                }
                                            }
                                        }
                                        // Reloads span sizes from the section store so the next
                                        // check uses the enlarged sections.
                                        for (int j = 1; j <= Spans; j++)
                                        {
                                            {
                                                MIBEZO.Classes.StructuralSection s;
                                                SpanWidth[j] = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SpanSection[j], out s) && s != null ? s.B : 0;
                                            }
                                            {
                                                MIBEZO.Classes.StructuralSection s;
                                                SpanHeight[j] = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SpanSection[j], out s) && s != null ? s.D : 0;
                                            }
                                        }
                                        // Stops after 100 passes that still fail, keeping the
                                        // sizes reached in the store and span arrays.
                                        if (iteratin < 100)
                                        {
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // All checks pass: the final sizes are kept for each span.
                                        for (int j = 1; j <= Spans; j++)
                                        {
                                            {
                                                MIBEZO.Classes.StructuralSection s;
                                                SpanWidth[j] = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SpanSection[j], out s) && s != null ? s.B : 0;
                                            }
                                            {
                                                MIBEZO.Classes.StructuralSection s;
                                                SpanHeight[j] = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SpanSection[j], out s) && s != null ? s.D : 0;
                                            }
                                        }
                                        // 'dorost kardan section have
                                        int[] changesect;
                                        // The shared section objects are set back to their
                                        // original sizes, and each span's beams receive a new
                                        // section of the final width and height through AmsDraw;
                                        // changesect makes sure each span is handled only once
                                        // even when several spans share a section.
                                        changesect = new int[Spans + 1];
                                        for (int j = 1; j <= Spans; j++)
                                        {
                                            double Width = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SpanSection[j], out var sj00) && sj00 != null ? sj00.B : 0);
                                            double Height = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SpanSection[j], out var sj01) && sj01 != null ? sj01.D : 0);
                                            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(SpanSection[j]).B = SpanWidth0[j];
                                            MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(SpanSection[j]).D = SpanHeight0[j];
                                            for (int ij = j; ij <= Spans; ij++)
                                            {
                                                if (SpanSection[j] == SpanSection[ij] & changesect[ij] == 0)
                                                {
                                                    changesect[ij] = 1;
                                                    for (int ji = 1;
                                                        ji <= ((MainForm)Fm).JaezElement[i].SpanBeamsNumber[ij];
                                                        ji++)
                                                    {
                                                        int n10 = ((MainForm)Fm).JaezElement[i].SpanBeams[ij, ji];
                                                        AmsDraw.AddNewSectionWH(n10, Width, Height);

                                                    }

                                                    ((MainForm)Fm).JaezElement[i].SpanSection[ij] = AmsDraw.selectedsection;
                                                }
                                            }
                                        }

                                        // Copies the new section assignments back to the local
                                        // span list.
                                        for (int j = 1; j <= Spans; j++)
                                        {
                                            SpanSection[j] = ((MainForm)Fm).JaezElement[i].SpanSection[j];
                                        }

                                        break;
                                    }
                                }
                            }

                            // Bars are chosen for the final sections, and the load selection is
                            // restored before the results are written to the group.
                            CalculateReinforcementBars();

                            PatternOrCompination = BPattern;
                            SelectedLoadPattern = BSelectedLoadPattern;
                            SelectedLoadCompination = BSelectedLoadCompination;
                            SetReinforcementBarsJaez(i);

                            if (Individulaize == 1)
                            {

                                AutoReinforcementDetails();

                                SetDetailedReinforcementJaez(i);


                            }

                            // Incremented only for groups that were actually designed.
                            BatchDesignedCount++;

                        }
                    }
                }

                // Restores the user's load selection. When any group was designed, the 2D,
                // elevation and 3D views are redrawn and the file is marked changed.
                PatternOrCompination = BPattern;
                SelectedLoadPattern = BSelectedLoadPattern;
                SelectedLoadCompination = BSelectedLoadCompination;
                if (changed == 1)
                {
                    var mybeamdraw = new DROWcls();
                    mybeamdraw.Render2d();
                    mybeamdraw.Renderelev();
                    mybeamdraw.Render3d();
                    Myglobals.TheFileIsChanged = 1;

                }

            }
        }



    }
}
