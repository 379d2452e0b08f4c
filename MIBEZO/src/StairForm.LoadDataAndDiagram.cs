/*
 * Loads the stair selected by Stair.SelectedforProp from ((MainForm)F).StairElement into this
 * form's fields, text boxes, grid and combo boxes, and draws a 2D elevation of that stair with its
 * rebar into pictureBox1. loadData copies the data, puts the stair points into the shared
 * Myglobals temp arrays, derives span lengths and the total rise, runs the analysis and
 * CalculateValues, and then fits the view, calculates the bars and paints. GetSteps turns the step
 * count in textBox2 into a step width and height, and the two step buttons change that count and
 * repeat the bar calculation and the drawing. The mouse handlers share startX2d, startY2d and
 * Zoom2d with DrawDiagram: the wheel zooms about the cursor, a middle drag pans, and a left click
 * picks a longitudinal bar. Picking tests against the segments that the last DrawDiagram stored in
 * _longBarSegs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Gui Controls Stair Form
    /// </summary>
    public partial class StairForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Copies every stored value of the selected element into form state, with all arrays
        /// 1-based. The order matters: the points must be in the Myglobals temp arrays before the
        /// span lengths are computed. GetSteps needs MaidaLength and AllZ from those lengths, and
        /// the analysis runs before CalculateValues reads its results.
        /// </summary>
        private void loadData()
        {
            // Each value is read through the same cast and the same index, Stair.SelectedforProp,
            // so all of them come from one element.
            BarNumUP = ((MainForm)F).StairElement[Stair.SelectedforProp].BarNumUP;
            BarNumDN = ((MainForm)F).StairElement[Stair.SelectedforProp].BarNumDN;
            DiameterUP = ((MainForm)F).StairElement[Stair.SelectedforProp].DiameterUP;
            DiameterDN = ((MainForm)F).StairElement[Stair.SelectedforProp].DiameterDN;
            StepsBarsD = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarsD;
            StepsBarsDSh = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarsDSh;
            StepsBarsPerMeter = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarsPerMeter;

            // When all seven rebar values are zero, the element is treated as having no rebar
            // settings and gets defaults. These are 0.012 for all diameters, 5 step bars per meter
            // and 5 bars at top and bottom, and the text boxes show the same values. If even one
            // value is non-zero, for example only DiameterUP = 0.016, the else branch runs and the
            // other six show as 0.
            if (BarNumUP == 0 & BarNumDN == 0 & DiameterUP == 0 & DiameterDN == 0 & StepsBarsD == 0 & StepsBarsDSh == 0 & StepsBarsPerMeter == 0)
            {
                StepsBarsD = 0.012;
                StepsBarsDSh = 0.012;
                DiameterUP = 0.012;
                DiameterDN = 0.012;
                StepsBarsPerMeter = 5;
                BarNumUP = 5;
                BarNumDN = 5;
                textBox8.Text = "0.012";
                textBox9.Text = "0.012";
                textBox12.Text = "0.012";
                textBox14.Text = "0.012";
                textBox10.Text = "5";
                textBox11.Text = "5";
                textBox13.Text = "5";
            }
            else
            {
                // Shows the stored values unchanged, zeros included. Doubles are shown with
                // ToString, so the current culture decides the decimal separator.
                textBox8.Text = StepsBarsD.ToString();
                textBox9.Text = StepsBarsDSh.ToString();
                textBox10.Text = StepsBarsPerMeter.ToString();
                textBox11.Text = BarNumUP.ToString();
                textBox13.Text = BarNumDN.ToString();
                textBox12.Text = DiameterUP.ToString();
                textBox14.Text = DiameterDN.ToString();
            }
          

            // Longitudinal bar J has LongitudinalBarPoints[J] points, copied one by one into this
            // form's 2D X/Y arrays. Those arrays must already be large enough for both the bar
            // count and the point counts.
            LongitudinalBarsNumber = ((MainForm)F).StairElement[Stair.SelectedforProp].LongitudinalBarsNumber;
            for (int J = 1; J <= LongitudinalBarsNumber; J++)
            {
                LongitudinalBarType[J] = ((MainForm)F).StairElement[Stair.SelectedforProp].LongitudinalBarType[J];
                LongitudinalBarD[J] = ((MainForm)F).StairElement[Stair.SelectedforProp].LongitudinalBarD[J];
                LongitudinalBarN[J] = ((MainForm)F).StairElement[Stair.SelectedforProp].LongitudinalBarN[J];
                LongitudinalBarPoints[J] = ((MainForm)F).StairElement[Stair.SelectedforProp].LongitudinalBarPoints[J];
                for (int jj = 1; jj <= LongitudinalBarPoints[J]; jj++)
                {
                    LongitudinalBarX[J, jj] = ((MainForm)F).StairElement[Stair.SelectedforProp].LongitudinalBarX[J, jj];
                    LongitudinalBarY[J, jj] = ((MainForm)F).StairElement[Stair.SelectedforProp].LongitudinalBarY[J, jj];
                }
            }
            // This count comes from the stored StepsNumber, not from textBox2, so the per-step
            // arrays are filled for exactly the stored number of steps.
            int NSteps = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsNumber;

            // When any of the three step-bar values is non-zero, this repeats the assignment made
            // above. When all three are zero, the values set earlier are kept: the defaults if all
            // seven were zero, or the zeros from the else branch otherwise.
            if (((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarsD != 0 | ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarsDSh != 0 | ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarsPerMeter != 0)
            {
                StepsBarsD = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarsD;
                StepsBarsDSh = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarsDSh;
                StepsBarsPerMeter = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarsPerMeter;
            }
            // Each step i has one shear-bar point (the Sh values, drawn as a dot) and a polyline
            // of StepsBarPoints[i] points with its own diameter.
            for (int i = 1; i <= NSteps; i++)
            {
                StepBarDSh[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].StepBarDSh[i];
                StepsBarPointXSh[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarPointXSh[i];
                StepsBarPointYSh[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarPointYSh[i];
                StepBarD[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].StepBarD[i];
                StepsBarPoints[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarPoints[i];
                for (int j = 1; j <= StepsBarPoints[i]; j++)
                {
                    StepsBarPointX[i, j] = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarPointX[i, j];
                    StepsBarPointY[i, j] = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsBarPointY[i, j];
                }
            }
            
            // Pattern names are added in order 1..Loads.Number, so combo index k holds pattern
            // k+1. The stored selection is applied only when it is a valid index, and otherwise
            // nothing is selected.
            for (int i = 1; i <= Loads.Number; i++)
                comboBox4.Items.Add(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Name);
            if (Myglobals.SelectedLoadPattern < comboBox4.Items.Count) comboBox4.SelectedIndex = Myglobals.SelectedLoadPattern;
            

            // The combination list is filled only when at least one combination exists. An
            // out-of-range stored index falls back to 0: with 3 combinations and a stored index of
            // 5, the first one is selected.
            if (LoadsCombination.Number > 0)
            {
                for (int i = 1; i <= LoadsCombination.Number; i++)
                    comboBox5.Items.Add(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(i).Name);
                comboBox5.SelectedIndex = Myglobals.SelectedLoadCompination < comboBox5.Items.Count ? Myglobals.SelectedLoadCompination : 0;
            }

            // A value of 1 shows the pattern list and any other value shows the combination list.
            // Only Visible = true is set here, so the other combo box keeps whatever visibility it
            // already had.
            if (Myglobals.PatternOrCompination == 1)
            {
                radioButton10.Checked = true;
                comboBox4.Visible = true;
            }
            else
            {
                radioButton11.Checked = true;
                comboBox5.Visible = true;
            }

            // Section info
            section = ((MainForm)F).StairElement[Stair.SelectedforProp].Section;
            // Points are copied into the shared Myglobals temp arrays; the analysis and the
            // drawing read them from there.
            // The arrays are sized before the count is set, as the allocator takes the count as
            // already allocated.
            LegacyPointTempAllocator.EnsureCapacity(((MainForm)F).StairElement[Stair.SelectedforProp].PointNumbers, false);
            Myglobals.PointNumbersTemp = ((MainForm)F).StairElement[Stair.SelectedforProp].PointNumbers;
            for (int i = 1; i <= Myglobals.PointNumbersTemp; i++)
            {
                Myglobals.PointXTemp[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].PointXR[i];
                Myglobals.PointYTemp[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].PointYR[i];
                Myglobals.PointZTemp[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].PointZR[i];
            }

            // When the section is not in the store, or is stored as null, textBox7 and textBox5
            // keep their previous text. DrawDiagram later reads textBox5 as the waist thickness.
            StructuralStairSection sec;
            if (MIBEZO.Core.Model.StairSectionStoreAccess.TryGet(section, out sec) && sec != null)
            {
                textBox7.Text = sec.LABEL;
                textBox5.Text = sec.D.ToString();
            }
            // From here on, GetSteps, DrawDiagram and the step buttons read the step count from
            // textBox2, not from the stored element.
            textBox2.Text = ((MainForm)F).StairElement[Stair.SelectedforProp].StepsNumber.ToString();
            textBox6.Text = ((MainForm)F).StairElement[Stair.SelectedforProp].Width.ToString();


            // The grid gets one row per point: the point's index followed by X, Y and Z, each
            // rounded to Myglobals.RoundingL decimals.
            SpansData.Rows.Clear();
            // For N points there are N-1 spans, from point i to point i+1, stored at indices
            // 1..N-1, so an array of length N is enough and index 0 is unused.
            SpanLength2d = new double[Myglobals.PointNumbersTemp];
            SpanLength3d = new double[Myglobals.PointNumbersTemp];
            for (int i = 1; i <= Myglobals.PointNumbersTemp; i++)
            {
                SpansData.Rows.Add(new object[] { i, Math.Round(Myglobals.PointXTemp[i], Myglobals.RoundingL), Math.Round(Myglobals.PointYTemp[i], Myglobals.RoundingL), Math.Round(Myglobals.PointZTemp[i], Myglobals.RoundingL) });
            }

            // MinZ and MaxZ start at 1000 and -1000, so the first point replaces both for any Z in
            // that range. With point Z values 0, 0, 1.5 and 1.5, MinZ is 0, MaxZ is 1.5 and AllZ
            // is 1.5.
            AllZ = 0;
            MinZ = 1000;
            MaxZ = -1000;
            for (int i = 1; i <= Myglobals.PointNumbersTemp; i++)
            {
                if (MaxZ < Myglobals.PointZTemp[i]) MaxZ = Myglobals.PointZTemp[i];
                if (MinZ > Myglobals.PointZTemp[i]) MinZ = Myglobals.PointZTemp[i];
            }
            AllZ = MaxZ - MinZ;
            AllL = 0;
            // AllL adds up the plan lengths of the spans. MaidaLength takes the plan length of the
            // last span whose two ends differ in Z, and it keeps its earlier value if no span
            // rises. With points (0,0,0), (1,0,0), (3,0,1.5) and (4,0,1.5), the spans are 1, 2 and
            // 1, so AllL is 4 and MaidaLength is 2.
            for (int i = 1; i < Myglobals.PointNumbersTemp; i++)
            {
                SpanLength2d[i] = AmsDraw.Length2D(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointXTemp[i + 1], Myglobals.PointYTemp[i + 1]);
                AllL += SpanLength2d[i];
                if (Myglobals.PointZTemp[i] != Myglobals.PointZTemp[i + 1]) MaidaLength = SpanLength2d[i];
                SpanLength3d[i] = AmsDraw.Length3D(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i], Myglobals.PointXTemp[i + 1], Myglobals.PointYTemp[i + 1], Myglobals.PointZTemp[i + 1]);
            }

            // Must come after MaidaLength and AllZ are set, because the step width and height are
            // derived from them.
            GetSteps();
            // Myglobals.IfAnalysisBeam is 1 only while AnalysisRunStair runs, and is reset to 0
            // afterwards. The form's own IfAnalysisBeam is set to 1 before CalculateValues.
            Myglobals.IfAnalysisBeam = 1;
            AnalysisModel analysisModel = new AnalysisModel();
            // A stair needs two points (one span) before it can be analysed.
            if (((MainForm)F).StairElement[SelectedJaez].PointNumbers > 1) analysisModel.AnalysisRunStair(SelectedJaez);
            Myglobals.IfAnalysisBeam = 0;
            IfAnalysisBeam = 1;
            CalculateValues();


            // These eight arrays are reallocated on every load with length N+2, which drops any
            // earlier values, and then indices 1..N are copied from the element.
            SpanBarsNUP = new int[Myglobals.PointNumbersTemp + 2];
            SpanBarsDUP = new int[Myglobals.PointNumbersTemp + 2];
            SpanBarsNDN = new int[Myglobals.PointNumbersTemp + 2];
            SpanBarsDDN = new int[Myglobals.PointNumbersTemp + 2];

            SupportBarsNUP = new int[Myglobals.PointNumbersTemp + 2];
            SupportBarsDUP = new int[Myglobals.PointNumbersTemp + 2];
            SupportBarsNDN = new int[Myglobals.PointNumbersTemp + 2];
            SupportBarsDDN = new int[Myglobals.PointNumbersTemp + 2];

            for (int i = 1; i < Myglobals.PointNumbersTemp + 1; i++)
            {
                SpanBarsNUP[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].SpanBarsNUP[i];
                SpanBarsDUP[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].SpanBarsDUP[i];
                SpanBarsNDN[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].SpanBarsNDN[i];
                SpanBarsDDN[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].SpanBarsDDN[i];

                SupportBarsNUP[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].SupportBarsNUP[i];
                SupportBarsDUP[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].SupportBarsDUP[i];
                SupportBarsNDN[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].SupportBarsNDN[i];
                SupportBarsDDN[i] = ((MainForm)F).StairElement[Stair.SelectedforProp].SupportBarsDDN[i];
            }

            // The view is fitted and the bars are calculated before the geometry is remembered and
            // the first drawing is made. With no stair (no span) there is nothing to draw.
            if (Myglobals.PointNumbersTemp < 2) return;
            FitSectionView();
            CalculatBars();
            CalculatLongitudinalBars();
            ApplyDesignedBarCountsToLongitudinal();
            RememberSectionGeometry();

            DrawDiagram();

        }

        /// <summary>
        /// Computes the step width as MaidaLength / NSteps and the step height as AllZ / NSteps,
        /// with NSteps taken from textBox2. For example, MaidaLength 2.4 m, AllZ 1.5 m and 10 steps
        /// give a width of 0.24 and a height of 0.15. Convert.ToInt32 throws if textBox2 does not
        /// hold an integer.
        /// </summary>
        private void GetSteps()
        {
            int NSteps = Convert.ToInt32(textBox2.Text);
            double StepWidth;
            double StepHeight;
            StepWidth = MaidaLength / NSteps;
            StepHeight = AllZ / NSteps;
            // textBox1 shows the total rise AllZ, and textBox4 and textBox3 show the step width
            // and height, all rounded to RoundingL decimals.
            textBox1.Text = Math.Round(AllZ, Myglobals.RoundingL).ToString();
            textBox4.Text = Math.Round(StepWidth, Myglobals.RoundingL).ToString();
            textBox3.Text = Math.Round(StepHeight, Myglobals.RoundingL).ToString();
            // Called last, so the property grid sees the text boxes already updated.
            RefreshStairPropertyGrid();
        }


        /// <summary>
        /// Adds one step, then repeats the tail of loadData: step sizes, bars, longitudinal bars,
        /// designed counts and the 2D drawing. Any exception from the GL preview rebuild is
        /// swallowed, so the 2D view is updated even when the preview fails.
        /// </summary>
        private void button11_Click(object sender, EventArgs e)
        {
            int NSteps = Convert.ToInt32(textBox2.Text);
            NSteps += 1;
            textBox2.Text = NSteps.ToString();
            GetSteps();
            CalculatBars();
            CalculatLongitudinalBars();
            ApplyDesignedBarCountsToLongitudinal();
            DrawDiagram();
            try { RebuildGlPreview(); } catch { }
            MarkStairDesignerDirty();
        }

        /// <summary>
        /// Removes one step but never goes below 1. When textBox2 already shows 1, the click does
        /// nothing, not even a redraw or marking the designer dirty.
        /// </summary>
        private void button9_Click(object sender, EventArgs e)
        {
            int NSteps = Convert.ToInt32(textBox2.Text);
            if (NSteps - 1 > 0)
            {
                NSteps -= 1;
                textBox2.Text = NSteps.ToString();
                GetSteps();
                CalculatBars();
                CalculatLongitudinalBars();
                ApplyDesignedBarCountsToLongitudinal();
                DrawDiagram();
                try { RebuildGlPreview(); } catch { }
                MarkStairDesignerDirty();
            }
        }

        /// <summary>
        /// In GL 3D mode, the wheel delta goes to the GL view and the event is marked handled so
        /// that it is not processed further. Any failure inside ApplyWheelDelta is ignored.
        /// </summary>
        private void pictureBox1_MouseWheel(object sender, MouseEventArgs e)
        {
            if (_gl3dActive)
            {
                try
                {
                    if (_glView != null) _glView.ApplyWheelDelta(e.Delta);
                }
                catch { }
                var he = e as HandledMouseEventArgs;
                if (he != null) he.Handled = true;
                return;
            }

            // 2D zoom works only when SelectedJaez is non-zero and the shape view is active
            // (AnyDiagram 0). Zooming in multiplies by 1.2 while the rounded zoom is below 500.
            // Zooming out divides by 1.2 only while the result stays above 10.
            if ((SelectedJaez != 0) & (AnyDiagram == 0))
            {
                if (e.Delta > 0)
                {
                    if (Math.Round(Zoom2d) < 500)
                    {
                        Zoom2d = Math.Round(Zoom2d * 1.2, 2);
                        // Keeps the model point that MouseMove recorded under the cursor on the
                        // same pixel. For example, with the cursor at x = 300 over model x 2.0 and
                        // a new zoom of 120, startX2d becomes 300 - 240 = 60. Y is added because
                        // screen Y grows downward.
                        startX2d = lastzoomX2d - (int)(lastzoomX2dR * Zoom2d);
                        startY2d = lastzoomY2d + (int)(lastzoomY2dR * Zoom2d);
                        TempX = lastzoomX2d;
                        TempY = lastzoomY2d;
                        DrawDiagram();
                    }
                }
                else
                {
                    if (Math.Round(Zoom2d / 1.2, 2) > 10)
                    {
                        Zoom2d = Math.Round(Zoom2d / 1.2, 2);
                        startX2d = lastzoomX2d - (int)(lastzoomX2dR * Zoom2d);
                        startY2d = lastzoomY2d + (int)(lastzoomY2dR * Zoom2d);
                        TempX = lastzoomX2d;
                        TempY = lastzoomY2d;
                        DrawDiagram();
                    }
                }
            }
        }

        /// <summary>
        /// A left click in the shape view tests the stored bar segments at the click and repaints
        /// only when the picked bar changes. Focus is taken first so that later wheel events reach
        /// pictureBox1.
        /// </summary>
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left && AnyDiagram == 0)
            {
                // Hit-test longitudinal bars.
                try { pictureBox1.Focus(); } catch { }
                int hitBar = PickLongBar(e.X, e.Y);
                if (hitBar != _selectedLongBar)
                {
                    _selectedLongBar = hitBar;
                    DrawDiagram();
                }
            }

            if (SelectedJaez != 0)
            {
                // In diagram mode 86, the click position goes to FindkAnyRec through Xtest and
                // Ytest.
                if (AnyDiagram == 86)
                {
                    Xtest = e.X;
                    Ytest = e.Y;
                    FindkAnyRec();
                }

                if (AnyDiagram == 0)
                {
                    // Records the cursor in screen coordinates, used by the middle-button pan, and
                    // in control coordinates as the start of a drag.
                    xmove = System.Windows.Forms.Cursor.Position.X;
                    ymove = System.Windows.Forms.Cursor.Position.Y;
                    xmove1 = e.X;
                    ymove1 = e.Y;
                }
            }
        }

        /// <summary>
        /// In the shape view, each move records the cursor pixel and the model point under it,
        /// which the wheel zoom uses to keep that point fixed.
        /// </summary>
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if ((SelectedJaez != 0) & (AnyDiagram == 0))
            {
                lastzoomX2d = e.X;
                lastzoomY2d = e.Y;

                TempX = e.X;
                TempY = e.Y;
                // Inverts the drawing transform px = startX2d + x·Zoom2d and py = startY2d −
                // y·Zoom2d, rounded to 3 decimals. At zoom 100 with startX2d 60, pixel 300 maps to
                // x = 2.4.
                TempX12Real = Math.Round(((TempX - startX2d) / Zoom2d), 3);
                TempY12Real = Math.Round(((startY2d - TempY) / Zoom2d), 3);

                lastzoomX2dR = TempX12Real;
                lastzoomY2dR = TempY12Real;


                // A middle-button drag moves the origin by the cursor's screen movement since the
                // last event. The origin changes on every move, but the view is repainted only on
                // every third move (timetodo > 2) to limit full redraws.
                if (e.Button == System.Windows.Forms.MouseButtons.Middle)
                {

                    timetodo = timetodo + 1;
                    startX2d = startX2d + (System.Windows.Forms.Cursor.Position.X - xmove);
                    startY2d = startY2d + (System.Windows.Forms.Cursor.Position.Y - ymove);
                    xmove = System.Windows.Forms.Cursor.Position.X;
                    ymove = System.Windows.Forms.Cursor.Position.Y;
                    if (timetodo > 2)
                    {
                        DrawDiagram();
                        timetodo = 0;
                    }

                }
            }
        }


        /// <summary>
        /// Repaints the shape view into a new bitmap the size of pictureBox1. It switches the
        /// toolbar to Shape and sets AnyDiagram to 0. It draws the level and span dimensions and
        /// the stair profile with its steps, then the waist, the shear dots, the longitudinal bars
        /// with their offset copies and labels, and the step bars. The borrowed section geometry is
        /// returned in the finally block even when drawing throws.
        /// </summary>
        private void DrawDiagram()
        {
            bool _stairSectionSwap = BorrowSectionGeometry();
            try
            {
                // Any exception from placing the width-distribution bars is ignored, so the
                // drawing still goes ahead.
                try { PlaceWidthDistributionBars(); } catch (System.Exception) { }
                // -----------------------------
                AnyDiagram = 0;
                groupBox1.Text = "Stair Shape";

                toolStripButton22.Checked = false; //Zoom Out
                toolStripButton30.Checked = false; //Zoom In
                toolStripButton29.Checked = false; //Results labels
                toolStripButton28.Checked = false; //Stair Section
                toolStripButton27.Checked = false; //Support SDGL
                toolStripButton26.Checked = false; //Span SDGL
                toolStripButton23.Checked = false; //Bending SDGL
                toolStripButton32.Checked = false; //Sherai Label
                toolStripButton31.Checked = false; //Bending Label
                toolStripButton2.Checked = true; //Shape
                toolStripButton1.Checked = false;
                toolStripButton4.Checked = false;

                // Fits the view first when the zoom is below 1 or the origin is still at (0,0),
                // which is taken as not yet placed.
                if (Zoom2d < 1d || (startX2d == 0 && startY2d == 0)) FitSectionView();
                // -----------------------------
                int SWidth, SHeight;
                SWidth = pictureBox1.Width;
                SHeight = pictureBox1.Height;

                Bitmap bm = new Bitmap(SWidth, SHeight);
                if (pictureBox1.Image != null) { pictureBox1.Image = null; }
                pictureBox1.Image = bm;
                Graphics FormG = Graphics.FromImage(pictureBox1.Image);
                Pen BlackPen = new Pen(Color.Black, 1);
                Pen BluePen = new Pen(Color.Blue, 1);
                Pen Green = new Pen(Color.LimeGreen, 2);
                Pen Gray = new Pen(Color.LightGray);
                Font drawFont = new Font("Tahoma", 10, FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
                SolidBrush drawBrush = new SolidBrush(Color.Black);
                SolidBrush PurBrush = new SolidBrush(Color.DarkViolet);
                SolidBrush LigBlueBrush = new SolidBrush(Color.DeepSkyBlue);
                SolidBrush myBrush2 = new SolidBrush(Color.DeepSkyBlue);
                int SpNumbers;
                SpNumbers = Myglobals.PointNumbersTemp;
                FormG.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                float SWidthF = pictureBox1.Width;
                float SHeightF = pictureBox1.Height;
                float SWidthFInScr = SWidthF - 100;
                float SHeightFInScr = SHeightF - 100;
                double ZoomTemp;
                ZoomTemp = AllL;
                float ZoomTemp1 = SWidthFInScr;
                if (AllZ > ZoomTemp)
                {
                    ZoomTemp = AllZ;
                    ZoomTemp1 = SHeightFInScr;
                }
                // Section web thickness (m)
                double webT = _secThick > 0 ? _secThick : 0.20;
                double twFromTextBox;
                if (double.TryParse(textBox5.Text, out twFromTextBox) && twFromTextBox > 0.001 && twFromTextBox < 5) webT = twFromTextBox;
                int secId = 0;
                int selStairPt = Stair.SelectedforProp;
                var stairElements = ((MainForm)F).StairElement;
                // secId stays 0 when the selected index is outside the array or the entry is null.
                // The covers are stored in mm and converted to m here.
                if (stairElements != null && selStairPt >= 1 && selStairPt < stairElements.Length && stairElements[selStairPt] != null)
                    secId = stairElements[selStairPt].Section;
                double coverTopM = 0, coverBottomM = 0;
                if (MIBEZO.Core.Model.StairSectionStoreAccess.TryGet(secId, out var ss) && ss != null)
                {
                    coverTopM = ss.CoverTop / 1000.0;
                    coverBottomM = ss.CoverBottom / 1000.0;
                }
                // ---------------------
                float SBottom = SHeightF - 50;
                float Sleft = SWidthF - 50;
                double LengthTemp = 0;
                string strE;
                int z1;
                // The step count is read from textBox2 again and the step sizes use the same
                // formulas as GetSteps, so the drawing matches the text boxes.
                int NSteps = System.Convert.ToInt32(textBox2.Text);
                double StepWidth = MaidaLength / NSteps;
                double StepHeight = AllZ / NSteps;
                float stepX1p = 0f, stepY1p = 0f, stepX2p = 0f, stepY2p = 0f;
                // For each rising span, gray full-width lines mark its two levels, and a vertical
                // dimension at Sleft joins them, with tick marks and the label AllZ. Y = startY2d
                // − (Z − MinZ)·Zoom2d, so the lowest point sits on startY2d.
                for (int i = 1; i < SpNumbers; i++)
                {
                    if (Myglobals.PointZTemp[i] != Myglobals.PointZTemp[i + 1])
                    {
                        float stairY1z = startY2d - (float)((Myglobals.PointZTemp[i] - MinZ) * Zoom2d);
                        float stairY2z = startY2d - (float)((Myglobals.PointZTemp[i + 1] - MinZ) * Zoom2d);
                        FormG.DrawLine(Gray, 0, stairY1z, SWidthF, stairY1z);
                        FormG.DrawLine(Gray, 0, stairY2z, SWidthF, stairY2z);

                        FormG.DrawLine(Gray, Sleft, stairY1z, Sleft, stairY2z);

                        FormG.DrawLine(Gray, Sleft + 4, stairY1z + 4, Sleft - 4, stairY1z - 4);
                        FormG.DrawLine(Gray, Sleft + 4, stairY2z + 4, Sleft - 4, stairY2z - 4);

                        strE = Math.Round(AllZ, Myglobals.RoundingL).ToString();
                        FormG.DrawString(strE, drawFont, drawBrush, Sleft, (stairY1z + stairY2z) / 2 - 10);
                    }
                }
                // X advances by the running plan length, so all spans are laid out along one
                // horizontal axis whatever their plan direction. A flat span is a black line. A
                // rising span is a gray slope line with the step profile drawn over it.
                for (int i = 1; i < SpNumbers; i++)
                {
                    float StairX = startX2d + (float)LengthTemp * (float)Zoom2d;
                    float StairY = startY2d - (float)((Myglobals.PointZTemp[i] - MinZ) * Zoom2d);

                    LengthTemp = LengthTemp + SpanLength2d[i];
                    float StairX1 = startX2d + (float)LengthTemp * (float)Zoom2d;
                    float StairY1 = startY2d - (float)((Myglobals.PointZTemp[i + 1] - MinZ) * Zoom2d);

                    FormG.DrawLine(Gray, StairX, 0, StairX, SHeightF);
                    FormG.DrawLine(Gray, StairX, SBottom, StairX1, SBottom);

                    FormG.DrawLine(Gray, StairX + 4, SBottom + 4, StairX - 4, SBottom - 4);
                    FormG.DrawLine(Gray, StairX1 + 4, SBottom + 4, StairX1 - 4, SBottom - 4);

                    strE = Math.Round(SpanLength2d[i], Myglobals.RoundingL).ToString();
                    // The span label is centred on the span, using half of its measured width.
                    z1 = System.Convert.ToInt32(FormG.MeasureString(strE, this.Font).Width / 2);
                    FormG.DrawString(strE, drawFont, drawBrush, (StairX + StairX1) / 2 - z1, SBottom - 10);
                    // After the last span, a closing vertical grid line marks its end.
                    if (i == SpNumbers - 1) FormG.DrawLine(Gray, StairX1, 0, StairX1, SHeightF);

                    if (Myglobals.PointZTemp[i] == Myglobals.PointZTemp[i + 1])
                        FormG.DrawLine(BlackPen, StairX, StairY, StairX1, StairY1);
                    if (Myglobals.PointZTemp[i] != Myglobals.PointZTemp[i + 1])
                    {
                        FormG.DrawLine(Gray, StairX, StairY, StairX1, StairY1);
                        // Step j has a riser at x = (j−1)·StepWidth, from (j−1)·StepHeight up to
                        // j·StepHeight, and then a tread to x = j·StepWidth. With a step of 0.24 ×
                        // 0.15 at zoom 100, step 1 rises 15 px at StairX and runs 24 px to the
                        // right.
                        for (int j = 1; j <= System.Convert.ToInt32(textBox2.Text); j++)
                        {
                            float StairX1StepsX = StairX + (float)((j - 1) * StepWidth) * (float)Zoom2d;
                            float StairX1StepsY = StairY - (float)((j - 1) * StepHeight) * (float)Zoom2d;
                            float StairX2StepsX = StairX1StepsX;
                            float StairX2StepsY = StairY - (float)((j) * StepHeight) * (float)Zoom2d;

                            FormG.DrawLine(BlackPen, StairX1StepsX, StairX1StepsY, StairX2StepsX, StairX2StepsY);

                            float StairX3StepsX = StairX2StepsX;
                            float StairX3StepsY = StairX2StepsY;
                            float StairX4StepsX = StairX + (float)((j) * StepWidth) * (float)Zoom2d;
                            float StairX4StepsY = StairX3StepsY;
                            FormG.DrawLine(BlackPen, StairX3StepsX, StairX3StepsY, StairX4StepsX, StairX4StepsY);
                        }
                    }
                }
                


                // ---------------------
                // Waist outline.
                int NumDamjTemp = NDamj;
                // The waist outline is drawn using the thickness webT worked out above.
                DrawSectionWaist(FormG, BlackPen, webT);

                // ---------------------
                // Shear bars: filled dot with a dark blue ring.
                float ey = 0;
                SolidBrush drawBrus1 = new SolidBrush(Color.Blue);
                Pen drawPen1 = new Pen(Color.DarkBlue, 1);
                // For each NDamj group i, there are ShearBarsT[i] top dots and ShearBarsB[i]
                // bottom dots, indexed from 0 in j. Each dot is centred on its point. A diameter
                // of 0 or less falls back to DiameterUP for the top and DiameterDN for the bottom.
                for (int i = 1; i <= NumDamjTemp; i++)
                {
                    for (int j = 0; j < ShearBarsT[i]; j++)
                    {
                        ey = WidthBarDotPixels(ShearBarDT[i, j] > 0 ? ShearBarDT[i, j] : DiameterUP, Zoom2d);
                        float ex = (float)(startX2d + ShearBarXT[i, j] * Zoom2d);
                        float eyy = (float)(startY2d - ShearBarYT[i, j] * Zoom2d);
                        FormG.FillEllipse(drawBrus1, ex - ey / 2f, eyy - ey / 2f, ey, ey);
                        FormG.DrawEllipse(drawPen1, ex - ey / 2f, eyy - ey / 2f, ey, ey);
                    }
                    for (int j = 0; j < ShearBarsB[i]; j++)
                    {
                        ey = WidthBarDotPixels(ShearBarDB[i, j] > 0 ? ShearBarDB[i, j] : DiameterDN, Zoom2d);
                        float ex = (float)(startX2d + ShearBarXB[i, j] * Zoom2d);
                        float eyy = (float)(startY2d - ShearBarYB[i, j] * Zoom2d);
                        FormG.FillEllipse(drawBrus1, ex - ey / 2f, eyy - ey / 2f, ey, ey);
                        FormG.DrawEllipse(drawPen1, ex - ey / 2f, eyy - ey / 2f, ey, ey);
                    }
                }
                // ---------------------
                // Longitudinal bars + step bars.
                // Each rebar line is drawn twice: once at its designed position and once
                // shifted by an offset (topZ) that stacks the bars one above the other.
                double coverDimn = 0.45;
                // The offset copies go below model y = 0. The first copy's top sits at −(webT +
                // 0.35), and each following copy's top is lower by the previous bar's height plus
                // 0.45. With webT 0.2, a first bar spanning Y 0..1.5 has its copy top at −0.55,
                // and the next copy's top is at −2.5.
                double coverJoin = -(webT + 0.35);
                // These are signed end-mark factors for bar types 0, 1 and 2. After each bar of a
                // type is drawn its factor flips sign, so consecutive bars of the same type mark
                // their ends toward opposite sides. For any other type value, test keeps its
                // previous value.
                int Mvercot = 2;
                int Mlaghez = 1;
                int Mzirgeh = -1;
                int test = 0;
                // The designed bar counts are applied again here so that the labels show the
                // current counts.
                ApplyDesignedBarCountsToLongitudinal();
                SolidBrush BarBrush = new SolidBrush(Color.DarkBlue);
                SolidBrush BarBrushP = new SolidBrush(Color.Red);
                Pen DrawPenP = new Pen(Color.Red, 2);
                // Reset geometry cache so hit-test matches this paint.
                _longBarSegs.Clear();
                for (int i = 1; i <= LongitudinalBarsNumber; i++)
                {
                    int nPtsLoop = LongitudinalBarPoints[i];
                    // A bar with fewer than two points is skipped completely: no segments, no
                    // label, and no sign flip for its type.
                    if (nPtsLoop < 2) continue;
                    if (LongitudinalBarType[i] == 0) test = Mvercot;
                    if (LongitudinalBarType[i] == 1) test = Mlaghez;
                    if (LongitudinalBarType[i] == 2) test = Mzirgeh;
                    bool isPickedL = (i == _selectedLongBar);
                    Pen linePen = isPickedL ? DrawPenP : BluePen;

                    // Stacking offset from this bar's vertical extent.
                    double maxYOfBar = double.MinValue, minYOfBar = double.MaxValue;
                    for (int j = 1; j <= nPtsLoop; j++)
                    {
                        double vy = LongitudinalBarY[i, j];
                        if (vy < minYOfBar) minYOfBar = vy;
                        if (vy > maxYOfBar) maxYOfBar = vy;
                    }
                    double barSpan = Math.Max(0.0, maxYOfBar - minYOfBar);
                    double topZ = maxYOfBar - coverJoin;
                    coverJoin = coverJoin - barSpan - coverDimn;

                    float longTxtX = 0f, longTxtY = 0f, longStemX = 0f, longStemY = 0f;
                    float bestLen = -1f;
                    for (int j = 1; j < nPtsLoop; j++)
                    {
                        // Source segment, as designed.
                        float ex1 = (float)(startX2d + LongitudinalBarX[i, j] * Zoom2d);
                        float ey1 = (float)(startY2d - LongitudinalBarY[i, j] * Zoom2d);
                        float ex2 = (float)(startX2d + LongitudinalBarX[i, j + 1] * Zoom2d);
                        float ey2 = (float)(startY2d - LongitudinalBarY[i, j + 1] * Zoom2d);
                        FormG.DrawLine(linePen, ex1, ey1, ex2, ey2);
                        RememberLongSeg(i, ex1, ey1, ex2, ey2);

                        // Offset copy. Both the source and the offset are kept so
                        // PickLongBar can hit either.
                        float offX1 = ex1;
                        float offY1 = (float)(startY2d - (LongitudinalBarY[i, j] - topZ) * Zoom2d);
                        float offX2 = ex2;
                        float offY2 = (float)(startY2d - (LongitudinalBarY[i, j + 1] - topZ) * Zoom2d);
                        FormG.DrawLine(linePen, offX1, offY1, offX2, offY2);
                        RememberLongSeg(i, offX1, offY1, offX2, offY2);

                        // Anchor the numbered-bar callout on the longest offset segment.
                        float sLen = (offX2 - offX1) * (offX2 - offX1) + (offY2 - offY1) * (offY2 - offY1);
                        // The lengths are compared squared, which keeps the same order as
                        // comparing real lengths. Because the comparison is strict, the first of
                        // equally long segments keeps the label.
                        if (sLen > bestLen)
                        {
                            bestLen = sLen;
                            longTxtX = offX1; longTxtY = offY1;
                            longStemX = offX2; longStemY = offY2;
                        }
                    }
                    // Bar-end anchor mark on the first/last points.
                    float baseX = (float)(startX2d + LongitudinalBarX[i, 1] * Zoom2d);
                    float baseY = (float)(startY2d - LongitudinalBarY[i, 1] * Zoom2d);
                    float sideX = (float)(baseX - 0.02 * Zoom2d * test);
                    float sideY = (float)(baseY - 0.02 * Zoom2d * test);
                    FormG.DrawLine(linePen, baseX, baseY, sideX, sideY);
                    RememberLongSeg(i, baseX, baseY, sideX, sideY);

                    baseX = (float)(startX2d + LongitudinalBarX[i, nPtsLoop] * Zoom2d);
                    baseY = (float)(startY2d - LongitudinalBarY[i, nPtsLoop] * Zoom2d);
                    sideX = (float)(baseX + 0.02 * Zoom2d * test);
                    sideY = (float)(baseY + 0.02 * Zoom2d * test);
                    FormG.DrawLine(linePen, baseX, baseY, sideX, sideY);
                    RememberLongSeg(i, baseX, baseY, sideX, sideY);

                    // Spec label on the bar.
                    if (bestLen > 0f)
                    {
                        // The label is drawn only when some offset segment has a non-zero length.
                        // A bar count of 0 or less is shown as 1, and the bar number prefixes the
                        // label.
                        int nbars = LongitudinalBarN[i] > 0 ? LongitudinalBarN[i] : 1;
                        string spec = "(" + i.ToString() + ")  " + FormatLongitudinalBarSpec(
                            nbars, LongitudinalBarD[i], LongitudinalBarLengthM(i));
                        DrawSpecOnBar(FormG, drawFont, isPickedL ? BarBrushP : BarBrush,
                            longTxtX, longTxtY, longStemX, longStemY, spec);
                    }

                    if (LongitudinalBarType[i] == 0) Mvercot = -Mvercot;
                    if (LongitudinalBarType[i] == 1) Mlaghez = -Mlaghez;
                    if (LongitudinalBarType[i] == 2) Mzirgeh = -Mzirgeh;
                }
                // Step bars.
                int NStepsD = System.Convert.ToInt32(textBox2.Text);
                for (int i = 1; i <= NStepsD; i++)
                {
                    // The dot diameter is the step's own Sh diameter, then StepsBarsDSh, then
                    // DiameterUP, whichever is positive first.
                    double dSh = StepBarDSh[i] > 0 ? StepBarDSh[i] : (StepsBarsDSh > 0 ? StepsBarsDSh : DiameterUP);
                    ey = WidthBarDotPixels(dSh, Zoom2d);
                    float ex = (float)(startX2d + StepsBarPointXSh[i] * Zoom2d);
                    float eyy = (float)(startY2d - StepsBarPointYSh[i] * Zoom2d);
                    FormG.FillEllipse(drawBrus1, ex - ey / 2f, eyy - ey / 2f, ey, ey);
                    FormG.DrawEllipse(drawPen1, ex - ey / 2f, eyy - ey / 2f, ey, ey);

                    // Step-bar diameter in m (StepBarD stored in m or mm)
                    double dStepM = StepBarD[i] > 0 ? StepBarD[i] : StepsBarsD;
                    // A diameter of 12 (mm) becomes 0.012 m, and a 5 mm value becomes 0.005, which
                    // is then raised to 0.012. Any value below 0.006 m is replaced by 0.012.
                    if (dStepM > 0.05) dStepM /= 1000.0; // values above 0.05 are taken as mm
                    if (dStepM < 0.006) dStepM = 0.012;
                    // Bend radius ≥ max(2d, 12 mm); corners smoothed with 8 samples.
                    double bendR = System.Math.Max(2.0 * dStepM, 0.012);
                    List<double[]> stepPts = new List<double[]>(3);
                    int stepPointCount = StepsBarPoints[i];
                    for (int j = 1; j <= stepPointCount; j++)
                        stepPts.Add(new double[] { StepsBarPointX[i, j], StepsBarPointY[i, j], 0 });
                    // Corners are smoothed only when the step polyline has at least 3 points. The
                    // points are given z = 0 because the drawing is planar.
                    var stepPolyRaw = stepPointCount >= 3
                        ? GlRebarGeometry.SmoothPolylineCorners(stepPts, bendR, 8)
                        : stepPts;
                    // Fallback to the unsmoothed polyline.
                    var stepPoly = stepPolyRaw != null && stepPolyRaw.Count >= 2 ? stepPolyRaw : stepPts;
                    // Each pair of consecutive points is drawn as a green segment, using the same
                    // model-to-pixel transform as the other bars.
                    for (int j = 0; j < stepPoly.Count - 1; j++)
                    {
                        stepX1p = (float)(startX2d + stepPoly[j][0] * Zoom2d);
                        stepY1p = (float)(startY2d - stepPoly[j][1] * Zoom2d);
                        stepX2p = (float)(startX2d + stepPoly[j + 1][0] * Zoom2d);
                        stepY2p = (float)(startY2d - stepPoly[j + 1][1] * Zoom2d);
                        FormG.DrawLine(Green, stepX1p, stepY1p, stepX2p, stepY2p);
                    }

                    // Mid-step label: bars per meter and diameter.
                    if (i == System.Math.Max(1, NStepsD / 2))
                    {
                        int dMmMid = DiamMmFromStored(StepBarD[i] > 0 ? StepBarD[i] : StepsBarsD);
                        int nPermMid = System.Math.Max(1, StepsBarsPerMeter);
                        string stepLabel = nPermMid.ToString() + "∅" + dMmMid.ToString() + "/m";
                        FormG.DrawString(stepLabel, drawFont, LigBlueBrush, (float)(ex + 6.0), (float)(eyy - 14.0));
                    }
                }
            }
            finally
            {
                // The geometry is returned only when BorrowSectionGeometry reported that it
                // swapped it.
                if (_stairSectionSwap) ReturnSectionGeometry();
            }
        }

        /// <summary>
        /// True when point (ix, iy) lies within 1 m of both (xA,yA) and (xB,yB).
        /// </summary>
        private bool WaistJointIsLocal(double ix, double iy, double xA, double yA, double xB, double yB)
        {
            // A NaN or infinite point is rejected before any distance is computed.
            if (double.IsNaN(ix) || double.IsNaN(iy) || double.IsInfinity(ix) || double.IsInfinity(iy)) return false;
            // Tolerance: 1 m
            double d1 = (ix - xA) * (ix - xA) + (iy - yA) * (iy - yA);
            double d2 = (ix - xB) * (ix - xB) + (iy - yB) * (iy - yB);
            return d1 <= 1.0 && d2 <= 1.0;
        }
    }
}
