using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class StairForm : Form
    {
        #region Designer state

        /// <summary>
        /// Marks the stair designer as changed, so closing it writes the stair back (see
        /// FlushDirtyChangesSilent), and queues a refresh of the property sheet.
        /// </summary>
        internal void MarkStairDesignerDirty()
        {
            TheFileIsChanged = 1;
            try { RefreshStairPropertyGrid(); } catch { }
        }

        /// <summary>Rebuilds the 3D preview from the current bars; only while the 3D view is showing.</summary>
        internal void RebuildGlPreview()
        {
            if (!_gl3dActive || _glView == null)
            {
                return;
            }
            _glView.Rebuild();
        }

        /// <summary>Creates the 3D view on first use (on the GL picture box) and rebuilds it.</summary>
        void EnsureGlViewAndRebuild()
        {
            EnsureGl3dUi();
            if (_pictureBoxGl == null)
            {
                return;
            }
            if (_glView == null)
            {
                try
                {
                    _glView = new StairDesignerGlView(this, _pictureBoxGl);
                }
                catch
                {
                    _glView = null;
                    return;
                }
                _glView.Orthographic = _glOrthographic;
            }
            _glView.Rebuild();
        }

        /// <summary>Shows the 3D view in place of the 2D diagram, with its projection and support buttons.</summary>
        void ShowGl3dWorkspace()
        {
            EnsureGl3dUi();
            if (_pictureBoxGl == null)
            {
                return;
            }
            _gl3dActive = true;
            _pictureBoxGl.Location = pictureBox1.Location;
            _pictureBoxGl.Size = pictureBox1.Size;
            _pictureBoxGl.Visible = true;
            _pictureBoxGl.BringToFront();
            pictureBox1.Visible = false;
            if (_tsbViewGl3d != null) _tsbViewGl3d.Checked = true;
            SetProjectionButtonsVisible(true);
            SetSupportChecksVisible(true);
            EnsureGlViewAndRebuild();
            _pictureBoxGl.Focus();
        }

        /// <summary>Returns to the 2D diagram and redraws the diagram that was last shown.</summary>
        void Show2dWorkspace()
        {
            _gl3dActive = false;
            if (_pictureBoxGl != null) _pictureBoxGl.Visible = false;
            pictureBox1.Visible = true;
            if (_tsbViewGl3d != null) _tsbViewGl3d.Checked = false;
            SetProjectionButtonsVisible(false);
            SetSupportChecksVisible(false);
            if (AnyDiagram == 86 && MomentUpSp != null)
                DrawDiagramReinforcement();
            else if (AnyDiagram == 0 && SelectedJaez != 0)
                DrawDiagram();
            pictureBox1.Invalidate();
        }

        #endregion

        #region Inputs

        /// <summary>
        /// Reads the distribution and step bar boxes (textBox8 to textBox14) into the working
        /// values. A box that does not hold a positive number keeps the current value.
        /// </summary>
        void SyncDistributionBarInputsFromUi()
        {
            StepsBarsD = ReadPositive(textBox8, StepsBarsD);
            StepsBarsDSh = ReadPositive(textBox9, StepsBarsDSh);
            StepsBarsPerMeter = ReadPositiveInt(textBox10, StepsBarsPerMeter);
            BarNumUP = ReadPositiveInt(textBox11, BarNumUP);
            DiameterUP = ReadPositive(textBox12, DiameterUP);
            BarNumDN = ReadPositiveInt(textBox13, BarNumDN);
            DiameterDN = ReadPositive(textBox14, DiameterDN);
        }

        /// <summary>Takes every reinforcement input now shown on the form before the bars are rebuilt.</summary>
        void CaptureReinforcementFromInputs()
        {
            SyncDistributionBarInputsFromUi();
        }

        static double ReadPositive(TextBox box, double current)
        {
            double v;
            if (box == null) return current;
            string s = (box.Text ?? "").Trim();
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v) && v > 0) return v;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) && v > 0) return v;
            return current;
        }

        static int ReadPositiveInt(TextBox box, int current)
        {
            int v;
            if (box != null && int.TryParse((box.Text ?? "").Trim(), out v) && v > 0) return v;
            return current;
        }

        #endregion

        #region Analysis results

        /// <summary>
        /// Reads the stair results after a new analysis run and works out the required steel of
        /// every span and joint from them.
        /// </summary>
        void CalculateValues()
        {
            CalculateValuesR();
            if (ResultValue3D == null || SelectedJaez == 0)
            {
                return;
            }
            try
            {
                CalculateSpaneMoments();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills ResultValue1D to ResultValue9D (span, station) and PNodeReactionsD (dof, joint
        /// from 0) for the load pattern chosen in comboBox4, or as the scaled sum of the static
        /// cases of the combination chosen in comboBox5.
        /// </summary>
        void CalculateValuesR()
        {
            if (SelectedJaez == 0)
            {
                return;
            }
            int pNum = ((MainForm)F).StairElement[SelectedJaez].PointNumbers;
            int spans = Math.Max(0, pNum - 1);
            int stations = Math.Max(0, Frame.AnalisesSecNumbersBeam) + 2;
            ResultValue1D = new double[spans + 1, stations];
            ResultValue2D = new double[spans + 1, stations];
            ResultValue3D = new double[spans + 1, stations];
            ResultValue4D = new double[spans + 1, stations];
            ResultValue5D = new double[spans + 1, stations];
            ResultValue6D = new double[spans + 1, stations];
            ResultValue7D = new double[spans + 1, stations];
            ResultValue8D = new double[spans + 1, stations];
            ResultValue9D = new double[spans + 1, stations];
            PNodeReactionsD = new double[6, Math.Max(1, pNum)];

            var res = StructuralModelAnalysisBridge.FrameResults;
            if (res == null || res.ResultValue3B == null)
            {
                return;
            }

            // Terms: pattern index (from 0) and its scale factor.
            var terms = new System.Collections.Generic.List<Tuple<int, double>>();
            if (radioButton11 != null && radioButton11.Checked && LoadsCombination.Number > 0)
            {
                int combo = comboBox5.SelectedIndex + 1;
                if (combo >= 1 && combo <= LoadsCombination.Number)
                {
                    var c = LoadsStoreAccess.EnsureLoadCombination(combo);
                    for (int j = 1; j <= c.NumberRow; j++)
                    {
                        for (int k = 1; k <= LoadsCase.Number; k++)
                        {
                            var lc = LoadsStoreAccess.EnsureLoadCase(k);
                            if (lc.Name != c.LoadName[j] || lc.Type != 0) continue;
                            for (int p = 1; p <= Loads.Number; p++)
                            {
                                if (LoadsStoreAccess.EnsureLoadPattern(p).Name == lc.AnyLoadPattern)
                                {
                                    terms.Add(Tuple.Create(p - 1, c.ScaleFactor[j]));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else if (comboBox4.SelectedIndex >= 0)
            {
                terms.Add(Tuple.Create(comboBox4.SelectedIndex, 1.0));
            }

            foreach (var t in terms)
            {
                int pat = t.Item1;
                double sf = t.Item2;
                if (pat < 0 || pat >= res.ResultValue3B.GetLength(1)) continue;
                for (int s = 1; s <= spans && s < res.ResultValue3B.GetLength(0); s++)
                {
                    int nSec = ((MainForm)F).StairElement[SelectedJaez].AnalisesSecNumbers[s];
                    for (int j = 0; j <= nSec && j < stations && j < res.ResultValue3B.GetLength(2); j++)
                    {
                        ResultValue1D[s, j] += sf * At(res.ResultValue1B, s, pat, j);
                        ResultValue2D[s, j] += sf * At(res.ResultValue2B, s, pat, j);
                        ResultValue3D[s, j] += sf * At(res.ResultValue3B, s, pat, j);
                        ResultValue4D[s, j] += sf * At(res.ResultValue4B, s, pat, j);
                        ResultValue5D[s, j] += sf * At(res.ResultValue5B, s, pat, j);
                        ResultValue6D[s, j] += sf * At(res.ResultValue6B, s, pat, j);
                        ResultValue7D[s, j] += sf * At(res.ResultValue7B, s, pat, j);
                        ResultValue8D[s, j] += sf * At(res.ResultValue8B, s, pat, j);
                        ResultValue9D[s, j] += sf * At(res.ResultValue9B, s, pat, j);
                    }
                }
                double[,,] r = Globals.PNodeReactionsB;
                if (r == null || pat >= r.GetLength(1)) continue;
                for (int dof = 0; dof < 6; dof++)
                {
                    for (int jt = 0; jt < pNum && jt < r.GetLength(2); jt++)
                        PNodeReactionsD[dof, jt] += sf * r[dof, pat, jt];
                }
            }
        }

        static double At(double[,,] a, int i, int j, int k)
        {
            if (a == null || i >= a.GetLength(0) || j >= a.GetLength(1) || k >= a.GetLength(2)) return 0;
            return a[i, j, k];
        }

        #endregion

        #region Bars

        /// <summary>
        /// Number of bars of diameter dMm (mm) that give the required area asMm2 (mm²), at least
        /// two; no bars when no steel is required or the section failed (-1).
        /// </summary>
        static int BarsNeeded(double asMm2, int dMm)
        {
            if (!(asMm2 > 0) || dMm <= 0) return 0;
            double one = Math.PI * dMm * dMm / 4.0;
            return Math.Max(2, (int)Math.Ceiling(asMm2 / one - 1e-9));
        }

        /// <summary>
        /// A stored diameter above 0.05 is in millimetres, a smaller positive one in metres; both
        /// give whole millimetres (16 and 0.016 give 16). Zero or less gives 0.
        /// </summary>
        static int DiamMmFromStored(double d)
        {
            if (!(d > 0)) return 0;
            return (int)Math.Round(d > 0.05 ? d : d * 1000.0);
        }

        /// <summary>Bar dot size in pixels for a stored diameter at the 2D zoom, kept between 3 and 14 px.</summary>
        static float WidthBarDotPixels(double storedDiameter, double zoom)
        {
            double dM = storedDiameter > 0.05 ? storedDiameter / 1000.0 : (storedDiameter > 0 ? storedDiameter : 0.012);
            double px = dM * zoom;
            if (px < 3) px = 3;
            if (px > 14) px = 14;
            return (float)px;
        }

        /// <summary>"4∅12": count and diameter in mm.</summary>
        static string FormatBarCallout(int count, int diameterMm)
        {
            return count.ToString(CultureInfo.InvariantCulture) + "∅" + diameterMm.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Required area label; -1 marks a section that failed the design, NaN one never designed.</summary>
        static string FormatSteelAreaMm2(double asMm2)
        {
            if (double.IsNaN(asMm2)) return "";
            if (asMm2 == -1) return "O/S";
            return Math.Round(asMm2, 0).ToString("0", CultureInfo.InvariantCulture) + " mm²";
        }

        /// <summary>"3∅14 L=2.45": bar count, diameter in mm and length in metres.</summary>
        static string FormatLongitudinalBarSpec(int count, double storedDiameter, double lengthM)
        {
            return FormatBarCallout(Math.Max(1, count), DiamMmFromStored(storedDiameter))
                + " L=" + Math.Round(lengthM, 2).ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>Length of longitudinal bar k: the sum of its straight segments (m).</summary>
        double LongitudinalBarLengthM(int k)
        {
            if (k < 1 || k >= LongitudinalBarPoints.Length) return 0;
            int pts = Math.Min(LongitudinalBarPoints[k], LongitudinalBarX.GetLength(1) - 1);
            double len = 0;
            for (int j = 1; j < pts; j++)
            {
                double dx = LongitudinalBarX[k, j + 1] - LongitudinalBarX[k, j];
                double dy = LongitudinalBarY[k, j + 1] - LongitudinalBarY[k, j];
                len += Math.Sqrt(dx * dx + dy * dy);
            }
            return len;
        }

        /// <summary>
        /// Gives every longitudinal bar the designed count and diameter of where it lies. A top bar
        /// (type 2) takes the top support bars of the joint nearest its bend (point 2); a bottom
        /// bar (types 0 and 1) takes the largest bottom span count over the spans it crosses. Bars
        /// with no designed value keep their own.
        /// </summary>
        void ApplyDesignedBarCountsToLongitudinal()
        {
            if (SpanBarsNDN == null || SpanBarsNUP == null || SupportBarsNUP == null || SpanLength2d == null) return;
            int pc = Myglobals.PointNumbersTemp;
            if (pc < 2) return;
            double[] jointX = new double[pc + 1];
            for (int i = 2; i <= pc; i++)
                jointX[i] = jointX[i - 1] + (i - 1 < SpanLength2d.Length ? SpanLength2d[i - 1] : 0);

            for (int k = 1; k <= LongitudinalBarsNumber && k < LongitudinalBarN.Length; k++)
            {
                int pts = LongitudinalBarPoints[k];
                if (pts < 2) continue;
                int n = 0, d = 0;
                if (LongitudinalBarType[k] == 2)
                {
                    double bx = LongitudinalBarX[k, 2];
                    int best = 1;
                    for (int j = 2; j <= pc; j++)
                        if (Math.Abs(jointX[j] - bx) < Math.Abs(jointX[best] - bx)) best = j;
                    if (best < SupportBarsNUP.Length && SupportBarsNUP[best] > 0)
                    {
                        n = SupportBarsNUP[best];
                        d = SupportBarsDUP[best];
                    }
                    else
                    {
                        int span = Math.Min(Math.Max(1, best), pc - 1);
                        if (span < SpanBarsNUP.Length) { n = SpanBarsNUP[span]; d = SpanBarsDUP[span]; }
                    }
                }
                else
                {
                    double x0 = double.MaxValue, x1 = double.MinValue;
                    for (int j = 1; j <= pts; j++)
                    {
                        x0 = Math.Min(x0, LongitudinalBarX[k, j]);
                        x1 = Math.Max(x1, LongitudinalBarX[k, j]);
                    }
                    for (int span = 1; span < pc && span < SpanBarsNDN.Length; span++)
                    {
                        // Spans overlapping the bar's horizontal extent.
                        if (jointX[span + 1] <= x0 + 1e-6 || jointX[span] >= x1 - 1e-6) continue;
                        if (SpanBarsNDN[span] > n)
                        {
                            n = SpanBarsNDN[span];
                            d = SpanBarsDDN[span];
                        }
                    }
                }
                if (n > 0) LongitudinalBarN[k] = n;
                if (n > 0 && d > 0) LongitudinalBarD[k] = d;
            }
        }

        /// <summary>
        /// Places the top and bottom distribution bars along the inner bar lines of every segment,
        /// BarNumUP / BarNumDN bars per metre: top bars only on level segments, bottom bars on
        /// all. The spacing is shortened so the bars fit the segment exactly, each segment leaves
        /// its end point to the next, and the last segment also gets a bar at its end.
        /// </summary>
        void PlaceWidthDistributionBars()
        {
            int segs = NDamj;
            if (segs < 1 || ShearBarsT == null || ReinforcementLineX1T1 == null || ReinforcementLineX1B1 == null) return;
            int cap = ShearBarXT.GetLength(1);
            for (int i = 1; i <= segs && i < ShearBarsT.Length; i++)
            {
                ShearBarsT[i] = 0;
                ShearBarsB[i] = 0;
                if (i >= ReinforcementLineX1T1.Length || i >= ReinforcementLineX1B1.Length) continue;

                double tx1 = ReinforcementLineX1T1[i], ty1 = ReinforcementLineY1T1[i];
                double tx2 = ReinforcementLineX2T1[i], ty2 = ReinforcementLineY2T1[i];
                if (ty1 == ty2 && BarNumUP > 0)
                {
                    ShearBarsDT[i] = DiameterUP;
                    ShearBarsNT[i] = BarNumUP;
                    int cnt = LayBars(tx1, ty1, tx2, ty2, BarNumUP, i == segs, cap, ShearBarXT, ShearBarYT, ShearBarDT, i, DiameterUP);
                    ShearBarsT[i] = cnt;
                }

                double bx1 = ReinforcementLineX1B1[i], by1 = ReinforcementLineY1B1[i];
                double bx2 = ReinforcementLineX2B1[i], by2 = ReinforcementLineY2B1[i];
                if (BarNumDN > 0)
                {
                    ShearBarsDB[i] = DiameterDN;
                    ShearBarsNB[i] = BarNumDN;
                    int cnt = LayBars(bx1, by1, bx2, by2, BarNumDN, i == segs, cap, ShearBarXB, ShearBarYB, ShearBarDB, i, DiameterDN);
                    ShearBarsB[i] = cnt;
                }
            }
        }

        static int LayBars(double x1, double y1, double x2, double y2, int perMetre, bool last, int cap,
            double[,] xs, double[,] ys, double[,] ds, int row, double diameter)
        {
            double len = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
            if (len < 1e-9) return 0;
            double su = 1.0 / perMetre;
            int stack = (int)Math.Ceiling(len / su);
            if (stack < 1) stack = 1;
            su = len / stack;
            double ux = (x2 - x1) / len, uy = (y2 - y1) / len;
            if (last) stack++;
            if (stack > cap) stack = cap;
            for (int j = 0; j < stack; j++)
            {
                xs[row, j] = x1 + j * su * ux;
                ys[row, j] = y1 + j * su * uy;
                ds[row, j] = diameter;
            }
            return stack;
        }

        /// <summary>
        /// Redraws the bar layout after a change of design values: bars and longitudinal bars
        /// are rebuilt, the designed counts applied, and the view that is showing redrawn.
        /// </summary>
        void RefreshReinforcementGeometryAndViews()
        {
            CalculatBars();
            CalculatLongitudinalBars();
            ApplyDesignedBarCountsToLongitudinal();
            if (_gl3dActive)
            {
                try { RebuildGlPreview(); } catch { }
            }
            else if (AnyDiagram == 86 && MomentUpSp != null)
                DrawDiagramReinforcement();
            else if (AnyDiagram == 0)
                DrawDiagram();
            MarkStairDesignerDirty();
        }

        /// <summary>
        /// Finds the value box of the reinforcement diagram under the click (Xtest, Ytest): the
        /// span top/bottom or joint top/bottom box. Its index goes to SelectedSpan and its kind
        /// ("UpSp", "DnSp", "UpSu", "DnSu") to KindForBars; a click on no box clears both.
        /// </summary>
        void FindkAnyRec()
        {
            SelectedSpan = 0;
            KindForBars = "";
            if (SelectedJaez == 0) return;
            int pNum = ((MainForm)F).StairElement[SelectedJaez].PointNumbers;
            for (int i = 1; i <= pNum && i < recMomentUpSuX.GetLength(0); i++)
            {
                if (i < pNum && InRec(recMomentUpSpX, recMomentUpSpY, i)) { SelectedSpan = i; KindForBars = "UpSp"; return; }
                if (i < pNum && InRec(recMomentDnSpX, recMomentDnSpY, i)) { SelectedSpan = i; KindForBars = "DnSp"; return; }
                if (InRec(recMomentUpSuX, recMomentUpSuY, i)) { SelectedSpan = i; KindForBars = "UpSu"; return; }
                if (InRec(recMomentDnSuX, recMomentDnSuY, i)) { SelectedSpan = i; KindForBars = "DnSu"; return; }
            }
        }

        bool InRec(float[,] rx, float[,] ry, int i)
        {
            // Corners 1 (top-left) and 3 (bottom-right) bound the box.
            return Xtest >= rx[i, 1] && Xtest <= rx[i, 3] && Ytest >= ry[i, 1] && Ytest <= ry[i, 3];
        }

        #endregion

        #region Toolbar icons

        // 20 px icons drawn once and shared by every stair form.
        static Bitmap NewIcon(out Graphics g)
        {
            Bitmap b = new Bitmap(20, 20);
            g = Graphics.FromImage(b);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Color.Transparent);
            return b;
        }

        static Bitmap IconCube()
        {
            if (_iconCube != null) return _iconCube;
            Graphics g;
            Bitmap b = NewIcon(out g);
            using (g)
            using (Pen p = new Pen(Color.FromArgb(40, 70, 140), 1.4f))
            using (SolidBrush top = new SolidBrush(Color.FromArgb(170, 200, 240)))
            using (SolidBrush side = new SolidBrush(Color.FromArgb(110, 150, 215)))
            {
                PointF[] topF = { new PointF(10, 2), new PointF(18, 6), new PointF(10, 10), new PointF(2, 6) };
                PointF[] left = { new PointF(2, 6), new PointF(10, 10), new PointF(10, 18), new PointF(2, 14) };
                PointF[] right = { new PointF(10, 10), new PointF(18, 6), new PointF(18, 14), new PointF(10, 18) };
                g.FillPolygon(top, topF); g.FillPolygon(side, left); g.FillPolygon(side, right);
                g.DrawPolygon(p, topF); g.DrawPolygon(p, left); g.DrawPolygon(p, right);
            }
            _iconCube = b;
            return b;
        }

        static Bitmap IconOrtho()
        {
            if (_iconOrtho != null) return _iconOrtho;
            Graphics g;
            Bitmap b = NewIcon(out g);
            using (g)
            using (Pen p = new Pen(Color.FromArgb(40, 70, 140), 1.4f))
            {
                // Parallel edges: a box in oblique parallel projection.
                g.DrawRectangle(p, 2, 7, 10, 10);
                g.DrawRectangle(p, 7, 2, 10, 10);
                g.DrawLine(p, 2, 7, 7, 2); g.DrawLine(p, 12, 7, 17, 2);
                g.DrawLine(p, 2, 17, 7, 12); g.DrawLine(p, 12, 17, 17, 12);
            }
            _iconOrtho = b;
            return b;
        }

        static Bitmap IconPerspective()
        {
            if (_iconPersp != null) return _iconPersp;
            Graphics g;
            Bitmap b = NewIcon(out g);
            using (g)
            using (Pen p = new Pen(Color.FromArgb(40, 70, 140), 1.4f))
            {
                // Edges running to a vanishing point: the far face is smaller.
                g.DrawRectangle(p, 2, 5, 11, 12);
                g.DrawRectangle(p, 12, 3, 5, 6);
                g.DrawLine(p, 2, 5, 12, 3); g.DrawLine(p, 13, 5, 17, 3);
                g.DrawLine(p, 2, 17, 12, 9); g.DrawLine(p, 13, 17, 17, 9);
            }
            _iconPersp = b;
            return b;
        }

        static Bitmap IconSide()
        {
            if (_iconSide != null) return _iconSide;
            Graphics g;
            Bitmap b = NewIcon(out g);
            using (g)
            using (Pen p = new Pen(Color.FromArgb(60, 60, 60), 1.6f))
            {
                // A flight of stairs seen from the side.
                PointF[] steps = { new PointF(2, 18), new PointF(2, 14), new PointF(6, 14), new PointF(6, 10), new PointF(10, 10),
                    new PointF(10, 6), new PointF(14, 6), new PointF(14, 2), new PointF(18, 2) };
                g.DrawLines(p, steps);
                g.DrawLine(p, 2, 18, 18, 2);
            }
            _iconSide = b;
            return b;
        }

        static Bitmap IconSupports()
        {
            if (_iconSupports != null) return _iconSupports;
            Graphics g;
            Bitmap b = NewIcon(out g);
            using (g)
            using (Pen p = new Pen(Color.FromArgb(60, 60, 60), 1.4f))
            using (SolidBrush col = new SolidBrush(Color.FromArgb(150, 150, 150)))
            {
                // A beam on two columns.
                g.FillRectangle(col, 2, 3, 16, 3);
                g.FillRectangle(col, 3, 6, 3, 12);
                g.FillRectangle(col, 14, 6, 3, 12);
                g.DrawRectangle(p, 2, 3, 16, 3);
                g.DrawRectangle(p, 3, 6, 3, 12);
                g.DrawRectangle(p, 14, 6, 3, 12);
            }
            _iconSupports = b;
            return b;
        }

        static Bitmap IconShape()
        {
            if (_iconShape != null) return _iconShape;
            Graphics g;
            Bitmap b = NewIcon(out g);
            using (g)
            using (Pen p = new Pen(Color.FromArgb(60, 60, 60), 1.6f))
            using (Pen dim = new Pen(Color.FromArgb(200, 60, 40), 1f))
            {
                // Stair profile with a dimension line under it.
                g.DrawLines(p, new[] { new PointF(2, 15), new PointF(7, 15), new PointF(7, 11), new PointF(11, 11),
                    new PointF(11, 7), new PointF(15, 7), new PointF(15, 3), new PointF(18, 3) });
                g.DrawLine(dim, 2, 18, 18, 18);
                g.DrawLine(dim, 2, 16, 2, 19); g.DrawLine(dim, 18, 16, 18, 19);
            }
            _iconShape = b;
            return b;
        }

        static Bitmap IconLoads()
        {
            if (_iconLoads != null) return _iconLoads;
            Graphics g;
            Bitmap b = NewIcon(out g);
            using (g)
            using (Pen p = new Pen(Color.FromArgb(200, 60, 40), 1.4f))
            using (Pen beam = new Pen(Color.FromArgb(60, 60, 60), 2f))
            {
                // Uniform load: arrows down onto a member.
                g.DrawLine(beam, 2, 17, 18, 17);
                g.DrawLine(p, 2, 4, 18, 4);
                for (int x = 3; x <= 17; x += 5)
                {
                    g.DrawLine(p, x, 4, x, 14);
                    g.DrawLine(p, x, 14, x - 2, 11);
                    g.DrawLine(p, x, 14, x + 2, 11);
                }
            }
            _iconLoads = b;
            return b;
        }

        static Bitmap IconMoment()
        {
            if (_iconMoment != null) return _iconMoment;
            Graphics g;
            Bitmap b = NewIcon(out g);
            using (g)
            using (Pen axis = new Pen(Color.FromArgb(60, 60, 60), 1.4f))
            using (SolidBrush fill = new SolidBrush(Color.FromArgb(170, 90, 160, 230)))
            using (Pen edge = new Pen(Color.FromArgb(30, 80, 170), 1.2f))
            {
                // Parabolic moment diagram under a span.
                PointF[] curve = new PointF[11];
                for (int i = 0; i <= 10; i++)
                {
                    float x = 2 + i * 1.6f;
                    float t = i / 10f;
                    curve[i] = new PointF(x, 6 + 11 * 4 * t * (1 - t));
                }
                PointF[] area = new PointF[13];
                area[0] = new PointF(2, 6);
                Array.Copy(curve, 0, area, 1, 11);
                area[12] = new PointF(18, 6);
                g.FillPolygon(fill, area);
                g.DrawLines(edge, curve);
                g.DrawLine(axis, 2, 6, 18, 6);
            }
            _iconMoment = b;
            return b;
        }

        static Bitmap IconReactions()
        {
            if (_iconReactions != null) return _iconReactions;
            Graphics g;
            Bitmap b = NewIcon(out g);
            using (g)
            using (Pen beam = new Pen(Color.FromArgb(60, 60, 60), 2f))
            using (Pen p = new Pen(Color.FromArgb(30, 130, 60), 1.6f))
            {
                // A member with upward reaction arrows at both ends.
                g.DrawLine(beam, 2, 5, 18, 5);
                foreach (int x in new[] { 4, 16 })
                {
                    g.DrawLine(p, x, 18, x, 8);
                    g.DrawLine(p, x, 8, x - 3, 11);
                    g.DrawLine(p, x, 8, x + 3, 11);
                }
            }
            _iconReactions = b;
            return b;
        }

        static Bitmap IconRebar()
        {
            if (_iconRebar != null) return _iconRebar;
            Graphics g;
            Bitmap b = NewIcon(out g);
            using (g)
            using (Pen outline = new Pen(Color.FromArgb(90, 90, 90), 1.2f))
            using (Pen bar = new Pen(Color.FromArgb(30, 60, 150), 1.8f))
            using (SolidBrush dot = new SolidBrush(Color.FromArgb(200, 40, 40)))
            {
                // A slab section with top and bottom bars and distribution dots.
                g.DrawRectangle(outline, 1, 5, 18, 10);
                g.DrawLine(bar, 3, 7.5f, 17, 7.5f);
                g.DrawLine(bar, 3, 12.5f, 17, 12.5f);
                for (int x = 4; x <= 16; x += 4)
                {
                    g.FillEllipse(dot, x - 1.2f, 8.6f, 2.4f, 2.4f);
                }
            }
            _iconRebar = b;
            return b;
        }

        #endregion
    }
}
