/*
 * Builds two parts of the column design form: a Data-tab strip of checkboxes that picks which
 * column diagrams to draw, and a Story summary tab with envelope and report commands. DrawDiagram
 * stacks the spans of the selected column group into one vertical scale of cumulative lengths. It
 * builds one slot per enabled result set, and DrawColumnDiagramSlot plots each slot's top-end and
 * bottom-end values against that shared scale. The design-mode controls (Case, Combo, Envelope)
 * write PatternOrCompination and show at most one of comboBox1 and comboBox2.
 * RunSelectedDesignMode then runs either the envelope design or the load, reinforcement, table and
 * quantity sequence and refreshes the views. The remaining public members give outside callers the
 * totals, story names, the last summary and a silent load of one column group for export.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ColumnDesignerForm
    {
        /// <summary>
        /// Creates the diagram toggle strip once on tabPage1; later calls return at the second
        /// guard, so handlers are never attached twice. The panel gets no size or position here.
        /// Only the axial checkbox starts checked, so a fresh form shows one diagram.
        /// </summary>
        private void EnsureDataDiagramToggles()
        {
            if (tabPage1 == null) return;
            if (_dataDiagramTogglePanel != null) return;

            _dataDiagramTogglePanel = new Panel
            {
                Name = "panelDataDiagramToggles",
                BackColor = SystemColors.Control
            };
            _gbDiagramToggles = new GroupBox { Dock = DockStyle.Fill, Padding = new Padding(6, 4, 6, 4) };
            _chkDiagramAxial = NewDiagCheck(true, new Point(10, 18));
            _chkDiagramV22 = NewDiagCheck(false, new Point(10, 40));
            _chkDiagramV33 = NewDiagCheck(false, new Point(10, 62));
            _chkDiagramM22 = NewDiagCheck(false, new Point(120, 18));
            _chkDiagramM33 = NewDiagCheck(false, new Point(120, 40));
            _chkDiagramDisp = NewDiagCheck(false, new Point(120, 62));

            // Each call is wrapped on its own so an exception in layout does not stop the redraw,
            // and neither escapes the CheckedChanged event.
            EventHandler onToggle = delegate
            {
                try { LayoutDataTab(); } catch { }
                try { DrawDiagram(); } catch { }
            };
            _chkDiagramAxial.CheckedChanged += onToggle;
            _chkDiagramV22.CheckedChanged += onToggle;
            _chkDiagramV33.CheckedChanged += onToggle;
            _chkDiagramM22.CheckedChanged += onToggle;
            _chkDiagramM33.CheckedChanged += onToggle;
            _chkDiagramDisp.CheckedChanged += onToggle;

            _gbDiagramToggles.Controls.Add(_chkDiagramAxial);
            _gbDiagramToggles.Controls.Add(_chkDiagramV22);
            _gbDiagramToggles.Controls.Add(_chkDiagramV33);
            _gbDiagramToggles.Controls.Add(_chkDiagramM22);
            _gbDiagramToggles.Controls.Add(_chkDiagramM33);
            _gbDiagramToggles.Controls.Add(_chkDiagramDisp);
            _dataDiagramTogglePanel.Controls.Add(_gbDiagramToggles);
            tabPage1.Controls.Add(_dataDiagramTogglePanel);
            LocalizeDataDiagramToggles();
        }

        /// <summary>
        /// The callers place boxes in two columns at x 10 and x 120, 22 pixels apart from y 18, so
        /// six boxes fill a three-row grid.
        /// </summary>
        private static CheckBox NewDiagCheck(bool checkedDefault, Point loc)
        {
            return new CheckBox
            {
                AutoSize = true,
                Checked = checkedDefault,
                Location = loc
            };
        }

        /// <summary>
        /// Can run before or after the controls exist; each one is null-checked and skipped if not
        /// yet created. UiLang.T takes the English, Arabic and Russian texts in that order.
        /// </summary>
        private void LocalizeDataDiagramToggles()
        {
            if (_gbDiagramToggles != null)
            {
                _gbDiagramToggles.Text = UiLang.T("Diagrams", "المخططات", "Эпюры");
            }
            if (_chkDiagramAxial != null)
            {
                _chkDiagramAxial.Text = UiLang.T("Axial P", "محوري P", "Продольная P");
            }
            if (_chkDiagramV22 != null)
            {
                _chkDiagramV22.Text = UiLang.T("Shear V22", "قص V22", "Поперечная V22");
            }
            if (_chkDiagramV33 != null)
            {
                _chkDiagramV33.Text = UiLang.T("Shear V33", "قص V33", "Поперечная V33");
            }
            if (_chkDiagramM22 != null)
            {
                _chkDiagramM22.Text = UiLang.T("Moment M22", "عزم M22", "Момент M22");
            }
            if (_chkDiagramM33 != null)
            {
                _chkDiagramM33.Text = UiLang.T("Moment M33", "عزم M33", "Момент M33");
            }
            if (_chkDiagramDisp != null)
            {
                _chkDiagramDisp.Text = UiLang.T("Displacement", "الانتقال", "Перемещения");
            }
            if (_dataDiagramTogglePanel != null)
            {
                // Language 1 takes the Arabic texts, so the strip is mirrored right to left only
                // for that language.
                _dataDiagramTogglePanel.RightToLeft = Myglobals.TheLanguage == 1
                    ? RightToLeft.Yes : RightToLeft.No;
            }
        }

        /// <summary>Draws the story grid and one diagram slot per enabled diagram.</summary>
        private void DrawDiagram()
        {
            // Exits silently with no picture change when there is no selected group
            // (selectedAamood below 1) or when the result arrays or span data are missing.
            if (pictureBox1 == null || F == null || selectedAamood < 1)
                return;
            if (AxialForce == null || AxialForceUP == null || AxialForceDN == null)
                return;
            if (SpanLength == null || storyOrder == null)
                return;

            int pbw = Math.Max(1, pictureBox1.Width);
            int pbh = Math.Max(1, pictureBox1.Height);
            // A box smaller than 20 pixels either way is not drawn, because the fixed margins
            // below would leave no drawing room.
            if (pbw < 20 || pbh < 20) return;

            var bmp = new Bitmap(pbw, pbh);
            var oldImage = pictureBox1.Image;
            // The new bitmap is attached before the old one is disposed, so the picture box never
            // holds a disposed image. From here on, an early return leaves a blank white picture.
            pictureBox1.Image = bmp;
            if (oldImage != null) { try { oldImage.Dispose(); } catch { } }

            Graphics g = Graphics.FromImage(pictureBox1.Image);
            g.Clear(Color.White);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            int N = F.AamoodElement[selectedAamood].SpanNumber;
            if (N < 1) return;

            // Y holds cumulative lengths from the top: Y[1] is 0 and Y[N+1] is the total. Span N
            // is walked first, so it is drawn at the top. Example: N = 2, span 2 is 3 m and span 1
            // is 4 m, giving Y[1] = 0, Y[2] = 3, Y[3] = 7 and AllLength = 7.
            double AllLength = 0;
            double[] Y = new double[N + 2];
            int j = 0;
            // Maxval and Minval are reset to these sentinels and then track the highest and lowest
            // joint Z seen over all spans.
            Maxval = -1000.0;
            Minval = 1000.0;
            for (int i = N; i >= 1; i--)
            {
                int fid = F.AamoodElement[selectedAamood].SpanBeams[i, 1];
                int a = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(fid);
                int b = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(fid);
                double zA = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(a);
                double zB = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(b);
                if (zA > Maxval) Maxval = zA;
                if (zB > Maxval) Maxval = zB;
                if (zA < Minval) Minval = zA;
                if (zB < Minval) Minval = zB;

                // Only the vertical difference between the two joints counts, so joint order in
                // the frame does not matter.
                double len = Math.Abs(zB - zA);
                j++;
                Y[j] = AllLength;
                AllLength += len;
                if (i == 1)
                {
                    j++;
                    Y[j] = AllLength;
                }
            }
            // If all spans have zero height there is no scale to draw with, so the cleared white
            // image is kept.
            if (AllLength <= 1e-12) return;

            // When every diagram is off or has no data, a grey hint is drawn in place of the
            // diagrams.
            var slots = BuildEnabledDiagramSlots(N);
            if (slots.Count == 0)
            {
                using (var ph = new Font("Tahoma", 10f, FontStyle.Regular, GraphicsUnit.Pixel))
                using (var b = new SolidBrush(Color.Gray))
                    g.DrawString(UiLang.T("Select a diagram below", "اختر مخططاً أدناه", "Выберите эпюру ниже"), ph, b, 12f, 12f);
                return;
            }

            // storyTop leaves a 28-pixel band for the slot titles, which are drawn at y 4. The
            // story height never drops below 40 pixels, even if that runs past the box.
            float storyTop = 28f;
            float footerLabel = 20f;
            float left = 4f;
            float right = 4f;
            float storyHeight = Math.Max(40f, pbh - storyTop - footerLabel);
            float gap = 4f;
            // The width left after the 4-pixel side margins and the gaps between slots is shared
            // equally. Example: 404 pixels wide with two slots gives 404 - 8 - 4 = 392, so each
            // slot is 196 wide, and the slots start at x 4 and x 204.
            float diagramWidth = Math.Max(40f, pbw - left - right - gap * (slots.Count - 1));
            float slotWidth = diagramWidth / slots.Count;

            using (Pen penStory = new Pen(Color.Gray, 1f))
            using (Font drawFont = new Font("Tahoma", 9f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush textBrush = new SolidBrush(Color.Black))
            {
                // sy is pixels per metre of column height. It is the same factor
                // DrawColumnDiagramSlot rebuilds from height and allLength.
                double sy = storyHeight / AllLength;

                for (int i = 1; i <= N + 1; i++)
                {
                    float yScreen = storyTop + (float)(Y[i] * sy);
                    g.DrawLine(penStory, 0, yScreen, pbw, yScreen);

                    // Line i carries the story name storyOrder[N - i + 1]. The top line (i = 1)
                    // gets storyOrder[N] and the bottom line gets storyOrder[0]. Indexes outside
                    // the array leave the line unlabelled.
                    int storyDesignIndex = (N - i + 1);
                    if (storyOrder != null && storyDesignIndex >= 0 && storyDesignIndex < storyOrder.Length)
                    {
                        string storyLabel = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(storyOrder[storyDesignIndex]);
                        g.DrawString(storyLabel, drawFont, textBrush, 3f, yScreen + 1f);
                    }

                    if (i <= N)
                    {
                        // Each span's length label sits halfway between its top and bottom lines.
                        // Row i shows SpanLength[N - i + 1], so the top row shows SpanLength[N].
                        float yLabel = storyTop + (float)(((Y[i] + Y[i + 1]) / 2.0) * sy);
                        int spanDesignIndex = (N - i + 1);
                        if (SpanLength != null && spanDesignIndex >= 1 && spanDesignIndex < SpanLength.Length)
                            g.DrawString(Math.Abs(SpanLength[spanDesignIndex]).ToString("0.###") + " m",
                                drawFont, textBrush, 3f, yLabel - 2f);
                    }
                }

                for (int slotIndex = 0; slotIndex < slots.Count; slotIndex++)
                {
                    // Slot k starts at left + k * (slotWidth + gap), so the slots sit side by side
                    // in the order BuildEnabledDiagramSlots returned them.
                    float slotLeft = left + slotIndex * (slotWidth + gap);
                    DrawColumnDiagramSlot(g, slots[slotIndex], N, Y, AllLength, slotLeft, storyTop, slotWidth, storyHeight, drawFont);
                }
            }
        }

        /// <summary>
        /// Adds slots in a fixed order: axial, V22, V33, M22, M33, displacement. A diagram whose
        /// flag is on but whose arrays are null is left out, so the slot count can be lower than
        /// the number of checked boxes.
        /// </summary>
        private List<ColumnDiagramSlot> BuildEnabledDiagramSlots(int N)
        {
            List<ColumnDiagramSlot> slots = new List<ColumnDiagramSlot>();

            if (ShowDiagramAxial && AxialForceUP != null && AxialForceDN != null)
            {
                slots.Add(new ColumnDiagramSlot
                {
                    Title = UiLang.T("Axial P", "محوري P", "P"),
                    Color = Color.Blue,
                    Up = AxialForceUP,
                    Dn = AxialForceDN,
                    MaxAbs = MaxAbsEnds(AxialForceUP, AxialForceDN, N),
                    SignFlip = 1
                });
            }

            // SignFlip -1 mirrors both shear diagrams about the axis. Axial and moment values keep
            // their own sign.
            if (ShowDiagramV22 && V2UP != null && V2DN != null)
            {
                slots.Add(new ColumnDiagramSlot
                {
                    Title = UiLang.T("Shear V22", "قص V22", "V22"),
                    Color = Color.DarkGreen,
                    Up = V2UP,
                    Dn = V2DN,
                    MaxAbs = MaxAbsEnds(V2UP, V2DN, N),
                    SignFlip = -1
                });
            }

            if (ShowDiagramV33 && V3UP != null && V3DN != null)
            {
                slots.Add(new ColumnDiagramSlot
                {
                    Title = UiLang.T("Shear V33", "قص V33", "V33"),
                    Color = Color.SeaGreen,
                    Up = V3UP,
                    Dn = V3DN,
                    MaxAbs = MaxAbsEnds(V3UP, V3DN, N),
                    SignFlip = -1
                });
            }

            if (ShowDiagramM22 && M2UP != null && M2DN != null)
            {
                slots.Add(new ColumnDiagramSlot
                {
                    Title = UiLang.T("Moment M22", "عزم M22", "M22"),
                    Color = Color.DarkRed,
                    Up = M2UP,
                    Dn = M2DN,
                    MaxAbs = MaxAbsEnds(M2UP, M2DN, N),
                    SignFlip = 1
                });
            }

            if (ShowDiagramM33 && M3UP != null && M3DN != null)
            {
                slots.Add(new ColumnDiagramSlot
                {
                    Title = UiLang.T("Moment M33", "عزم M33", "M33"),
                    Color = Color.Firebrick,
                    Up = M3UP,
                    Dn = M3DN,
                    MaxAbs = MaxAbsEnds(M3UP, M3DN, N),
                    SignFlip = 1
                });
            }

            // Displacement needs only one of U2UP or U3UP. Any missing array, or an index past its
            // end, counts as zero.
            if (ShowDiagramDisplacement && (U2UP != null || U3UP != null))
            {
                double[] dispUp = new double[N + 2];
                double[] dispDn = new double[N + 2];
                for (int k = 1; k <= N; k++)
                {
                    double u2up = U2UP != null && k < U2UP.Length ? U2UP[k] : 0;
                    double u3up = U3UP != null && k < U3UP.Length ? U3UP[k] : 0;
                    double u2dn = U2DN != null && k < U2DN.Length ? U2DN[k] : 0;
                    double u3dn = U3DN != null && k < U3DN.Length ? U3DN[k] : 0;
                    // The plotted value is the resultant of the two components, for example u2 = 3
                    // and u3 = 4 give 5. The diagram is therefore never negative and always lies
                    // right of its axis.
                    dispUp[k] = Math.Sqrt(u2up * u2up + u3up * u3up);
                    dispDn[k] = Math.Sqrt(u2dn * u2dn + u3dn * u3dn);
                }
                slots.Add(new ColumnDiagramSlot
                {
                    Title = UiLang.T("Displacement", "الانتقال", "Перемещения"),
                    Color = Color.DarkViolet,
                    Up = dispUp,
                    Dn = dispDn,
                    MaxAbs = MaxAbsEnds(dispUp, dispDn, N),
                    SignFlip = 1
                });
            }

            return slots;
        }

        /// <summary>
        /// Returns the largest absolute value over indexes 1 to N of both arrays; index 0 is never
        /// read and indexes past an array's end are skipped. It returns 0 for null input or
        /// all-zero data.
        /// </summary>
        private static double MaxAbsEnds(double[] up, double[] dn, int N)
        {
            double m = 0;
            if (up == null || dn == null) return 0;
            for (int i = 1; i <= N; i++)
            {
                if (i < up.Length) m = Math.Max(m, Math.Abs(up[i]));
                if (i < dn.Length) m = Math.Max(m, Math.Abs(dn[i]));
            }
            return m;
        }

        /// <summary>
        /// Plots one diagram in its own column. Up[i] and Dn[i] are the values at the top (Y[i])
        /// and bottom (Y[i + 1]) of drawing row i, counted from the top. Each row is drawn as a
        /// sloped line with a labelled horizontal tick at each end.
        /// </summary>
        private static void DrawColumnDiagramSlot(Graphics g, ColumnDiagramSlot slot, int N, double[] Y,
            double allLength, float left, float top, float width, float height, Font drawFont)
        {
            if (g == null || slot == null || slot.Up == null || slot.Dn == null) return;

            // The axis sits 45% across the slot, at least 22 pixels from its left edge. The usable
            // half-width is the narrower side less 4 pixels, at least 16. Example: left 204 and
            // width 196 give axisX 292.2, sides of 84.2 and 103.8, and a half-width of 84.2.
            float axisX = left + Math.Max(22f, width * 0.45f);
            float usableWidth = Math.Max(16f, Math.Min(axisX - left - 4f, left + width - axisX - 4f));
            double verticalScale = height / allLength;
            // A zero maximum falls back to 1 so the scale stays finite and an all-zero diagram
            // lies on the axis. Otherwise the largest value reaches exactly the half-width; with
            // maxAbs 250, a value of -250 lands at 292.2 - 84.2 = 208.
            double maxAbs = slot.MaxAbs > 1e-12 ? slot.MaxAbs : 1.0;
            double valueScale = usableWidth / maxAbs;
            // A SignFlip of 0 is treated as 1, so an unset slot is drawn unmirrored.
            int flip = slot.SignFlip == 0 ? 1 : slot.SignFlip;

            using (Pen axisPen = new Pen(Color.Black, 2f))
            using (Pen diagramPen = new Pen(slot.Color, 2f))
            using (SolidBrush diagramBrush = new SolidBrush(slot.Color))
            using (SolidBrush textBrush = new SolidBrush(Color.Black))
            {
                g.DrawString(slot.Title ?? "", drawFont, diagramBrush, left + 2f, 4f);
                g.DrawLine(axisPen, axisX, top, axisX, top + height);

                for (int i = 1; i <= N + 1; i++)
                {
                    float yScreen = top + (float)(Y[i] * verticalScale);

                    if (i != N + 1)
                    {
                        // If either array is too short for row i, the row is skipped entirely,
                        // including its two ticks.
                        if (i >= slot.Up.Length || i >= slot.Dn.Length) continue;
                        float xUp = axisX + (float)(slot.Up[i] * flip * valueScale);
                        float yUp = top + (float)(Y[i] * verticalScale);
                        float xDn = axisX + (float)(slot.Dn[i] * flip * valueScale);
                        float yDn = top + (float)(Y[i + 1] * verticalScale);
                        g.DrawLine(diagramPen, xUp, yUp, xDn, yDn);
                    }

                    if (i != N + 1 && i < slot.Up.Length)
                    {
                        // The top-end tick is drawn at line i with its label just below the line.
                        float xValue = axisX + (float)(slot.Up[i] * flip * valueScale);
                        g.DrawLine(diagramPen, axisX, yScreen, xValue, yScreen);
                        string label = Math.Round(slot.Up[i], 3).ToString();
                        // Labels go beyond the tick's tip: left-aligned for points right of the
                        // axis and right-aligned for points left of it. The value is rounded to
                        // three decimals and printed in the current culture.
                        float textX = xValue >= axisX ? xValue + 2f : xValue - 2f;
                        StringFormat sf = new StringFormat { Alignment = xValue >= axisX ? StringAlignment.Near : StringAlignment.Far };
                        g.DrawString(label, drawFont, textBrush, textX, yScreen + 1f, sf);
                    }

                    if (i != 1 && (i - 1) < slot.Dn.Length)
                    {
                        // Line i also shows the bottom-end value of the row above (Dn[i - 1]),
                        // labelled 11 pixels above the line. Each interior story line therefore
                        // shows both values without overlap.
                        float xValue = axisX + (float)(slot.Dn[i - 1] * flip * valueScale);
                        g.DrawLine(diagramPen, axisX, yScreen, xValue, yScreen);
                        string label = Math.Round(slot.Dn[i - 1], 3).ToString();
                        float textY = yScreen - 11f;
                        float textX = xValue >= axisX ? xValue + 2f : xValue - 2f;
                        StringFormat sf = new StringFormat { Alignment = xValue >= axisX ? StringAlignment.Near : StringAlignment.Far };
                        g.DrawString(label, drawFont, textBrush, textX, textY, sf);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the totals back from textBox5 (concrete) and textBox4 (steel) using the current
        /// culture. Text that does not parse leaves 0, because TryParse writes 0 when it fails.
        /// </summary>
        public void TryGetQuantityTotals(out double concreteM3, out double steelKg)
        {
            concreteM3 = 0;
            steelKg = 0;
            try
            {
                if (textBox5 != null)
                    double.TryParse(textBox5.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out concreteM3);
                if (textBox4 != null)
                    double.TryParse(textBox4.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out steelKg);
            }
            catch { }
        }

        /// <summary>
        /// Is false until EnsureEnvelopeRadio has created the radio, so callers see the case/combo
        /// path by default.
        /// </summary>
        public bool IsEnvelopeModeSelected
        {
            get { return _radioEnvelope != null && _radioEnvelope.Checked; }
        }

        /// <summary>
        /// Returns the stored array itself, so callers see whatever the last summary build stored.
        /// </summary>
        public ColumnStorySummaryRow[] LastStorySummary { get { return _lastSummary; } }
        public bool LastDesignWasEnvelope { get { return _lastDesignWasEnvelope; } }

        /// <summary>
        /// Maps a design index from 1 to spanCount to storyOrder[spanCount - designIndex + 1]: with
        /// spanCount 3, index 1 reads storyOrder[3] and index 3 reads storyOrder[1]. Out of range
        /// or on any exception it returns false, with name left as the index in invariant digits.
        /// </summary>
        public bool TryGetStoryDisplayName(int designIndex, int spanCount, out string name)
        {
            name = designIndex.ToString(CultureInfo.InvariantCulture);
            try
            {
                if (storyOrder != null && designIndex >= 1 && designIndex <= spanCount)
                {
                    name = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(storyOrder[spanCount - designIndex + 1]);
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Loads the reinforcement of column group aamoodIndex without drawing, with close side effects suppressed.
        /// </summary>
        public bool TryLoadAamoodForExport(int aamoodIndex)
        {
            // Both flags are set before the range check, so they stay set even when the call
            // returns false. selectedAamood is changed before loading, so a failed load still
            // leaves the new group selected. Success means LoadReinforcement filled WidthSec with
            // more than one entry.
            SuppressCloseSideEffects = true;
            TheFileIsChanged = 0;
            if (aamoodIndex < 1 || aamoodIndex > Aamood.Number) return false;
            if (F == null) F = MainForm.TryGetMainForm();
            if (F == null) return false;
            selectedAamood = aamoodIndex;
            try
            {
                var slot = F.AamoodElement[selectedAamood];
                if (slot == null) return false;
                // A group without a name is shown as "C" plus its index, for example C4.
                SetSelectedColumnName(!string.IsNullOrEmpty(slot.Name) ? slot.Name : "C" + selectedAamood.ToString());
                LoadReinforcement();
                return WidthSec != null && WidthSec.Length > 1;
            }
            catch { return false; }
        }

        /// <summary>
        /// Builds the summary tab once. The flag is set before building, so a nested call during
        /// construction returns at once. In DetailingOnlyMode the tab is built but not added to
        /// tabControl1, and the toolbar buttons are skipped, while the envelope radio is still
        /// ensured.
        /// </summary>
        private void EnsureSummaryTabUi()
        {
            if (_summaryUiBuilt || tabControl1 == null) return;
            _summaryUiBuilt = true;

            _tabSummary = new TabPage { Name = "tabPageSummary" };
            LocalizeSummaryTab();

            Panel panel = new Panel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(6) };
            _btnEnvelope = new Button { Width = 160, Height = 26, Left = 8, Top = 6 };
            _btnReport = new Button { Width = 120, Height = 26, Left = 176, Top = 6 };
            _labelSummaryHeader = new Label { AutoSize = true, Left = 310, Top = 10 };
            _btnEnvelope.Click += delegate { RunEnvelopeDesign(); };
            _btnReport.Click += delegate { OpenDetailedReport(true); };
            LocalizeSummaryChrome();
            panel.Controls.Add(_btnEnvelope);
            panel.Controls.Add(_btnReport);
            panel.Controls.Add(_labelSummaryHeader);

            _gridSummary = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ReadOnly = true,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };
            BuildSummaryColumns();

            // The grid is added before the top panel. With WinForms docking, this lets the panel
            // claim its 40-pixel strip first, and the filled grid takes the rest instead of
            // covering it.
            _tabSummary.Controls.Add(_gridSummary);
            _tabSummary.Controls.Add(panel);
            if (!DetailingOnlyMode && !tabControl1.TabPages.Contains(_tabSummary))
                tabControl1.TabPages.Add(_tabSummary);
            EnsureEnvelopeRadio();
            if (!DetailingOnlyMode)
                EnsureSummaryToolbarButtons();
        }

        /// <summary>
        /// The radio and the radioButton8 handler each have their own once-only guard. Repeated
        /// calls only re-apply the localized text and never stack handlers.
        /// </summary>
        private void EnsureEnvelopeRadio()
        {
            if (groupBox2 == null) return;
            if (_radioEnvelope == null)
            {
                _radioEnvelope = new RadioButton
                {
                    AutoSize = true,
                    Location = new Point(310, 15),
                    Name = "radioButtonEnvelope",
                    TabIndex = 10,
                    UseVisualStyleBackColor = true
                };
                _radioEnvelope.CheckedChanged += radioEnvelope_CheckedChanged;
                groupBox2.Controls.Add(_radioEnvelope);
            }
            if (!_envelopeRadioWired)
            {
                _envelopeRadioWired = true;
                if (radioButton8 != null)
                {
                    // Selecting Combo sets PatternOrCompination to 2, shows only comboBox2, and
                    // recomputes loads, table and diagram. Each step's failure is swallowed on its
                    // own so the later steps still run.
                    radioButton8.CheckedChanged += delegate
                    {
                        if (!radioButton8.Checked) return;
                        if (comboBox1 != null) comboBox1.Visible = false;
                        if (comboBox2 != null) comboBox2.Visible = true;
                        PatternOrCompination = 2;
                        try { CalculateLoads(); } catch { }
                        try { FillInTable(); } catch { }
                        try { DrawDiagram(); } catch { }
                    };
                }
            }
            LocalizeEnvelopeRadio();
        }

        /// <summary>Positions the Case / Combo / Envelope radios and the combo boxes inside the design-mode group.</summary>
        private void EnsureDetailingDesignModeChrome()
        {
            // Acts only in DetailingOnlyMode. It lines up Case, Combo and Envelope at x 8, 78 and
            // 155, with both combo boxes stacked at x 250.
            if (!DetailingOnlyMode || groupBox2 == null) return;
            EnsureEnvelopeRadio();

            if (radioButton7 != null)
            {
                radioButton7.Location = new Point(8, 14);
                radioButton7.Visible = true;
            }
            if (radioButton8 != null)
            {
                radioButton8.Location = new Point(78, 14);
                radioButton8.Visible = true;
            }
            if (_radioEnvelope != null)
            {
                _radioEnvelope.Location = new Point(155, 14);
                _radioEnvelope.Visible = true;
                _radioEnvelope.BringToFront();
            }
            if (comboBox1 != null)
            {
                comboBox1.Location = new Point(250, DraftPointSlots);
                comboBox1.Width = 150;
            }
            if (comboBox2 != null)
            {
                comboBox2.Location = new Point(250, DraftPointSlots);
                comboBox2.Width = 150;
            }

            // Envelope hides both combo boxes, Case shows comboBox1, and anything else is treated
            // as Combo and shows comboBox2. This matches what the two radio handlers set.
            if (IsEnvelopeModeSelected)
            {
                if (comboBox1 != null) comboBox1.Visible = false;
                if (comboBox2 != null) comboBox2.Visible = false;
            }
            else if (radioButton7 != null && radioButton7.Checked)
            {
                if (comboBox1 != null) comboBox1.Visible = true;
                if (comboBox2 != null) comboBox2.Visible = false;
            }
            else
            {
                if (comboBox1 != null) comboBox1.Visible = false;
                if (comboBox2 != null) comboBox2.Visible = true;
            }

            LocalizeDetailingDesignModeChrome();
            LayoutDetailingDesignModeChrome();
        }

        /// <summary>
        /// Any language code other than 1 or 2 falls back to English.
        /// </summary>
        private void LocalizeDetailingDesignModeChrome()
        {
            LocalizeEnvelopeRadio();
            if (Myglobals.TheLanguage == 1)
            {
                if (radioButton7 != null) radioButton7.Text = "حالة";
                if (radioButton8 != null) radioButton8.Text = "تركيبة";
                if (groupBox2 != null) groupBox2.Text = "حالة / تركيبة / مغلف";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                if (radioButton7 != null) radioButton7.Text = "Случай";
                if (radioButton8 != null) radioButton8.Text = "Комб.";
                if (groupBox2 != null) groupBox2.Text = "Случай / Комб. / Огибающая";
            }
            else
            {
                if (radioButton7 != null) radioButton7.Text = "Case";
                if (radioButton8 != null) radioButton8.Text = "Combo";
                if (groupBox2 != null) groupBox2.Text = "Case / Combo / Envelope";
            }
        }

        /// <summary>
        /// Puts the group 6 pixels right of groupBox7 and aligned with its top. Without groupBox7
        /// it goes at x 8 under the toolbar, or at y 26 with no toolbar. It is 42 pixels tall and
        /// at least 410 wide even on a narrow form; any exception leaves the previous bounds.
        /// </summary>
        private void LayoutDetailingDesignModeChrome()
        {
            if (!DetailingOnlyMode || groupBox2 == null) return;
            try
            {
                int left = groupBox7 != null ? groupBox7.Right + 6 : 8;
                int top = groupBox7 != null ? groupBox7.Top : (toolStrip1 != null ? toolStrip1.Bottom + 1 : 26);
                int width = Math.Max(410, ClientSize.Width - left - 8);
                groupBox2.SetBounds(left, top, width, 42);
            }
            catch { }
        }

        /// <summary>
        /// Needs a selected column group. Envelope mode hands all work to RunEnvelopeDesign;
        /// otherwise loads, reinforcement, table and quantities run in that order, then the file is
        /// marked changed and the summary rebuilt. The cursor is restored by finally even on the
        /// early return.
        /// </summary>
        public void RunSelectedDesignMode()
        {
            if (selectedAamood == 0)
            {
                MessageBox.Show(this,
                    Myglobals.TheLanguage == 1
                        ? "اختر مجموعة أعمدة أولاً."
                        : (Myglobals.TheLanguage == 2 ? "Сначала выберите группу колонн." : "Select a column group first."),
                    "AMS", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            Cursor = Cursors.WaitCursor;
            try
            {
                if (IsEnvelopeModeSelected)
                {
                    RunEnvelopeDesign();
                }
                else
                {
                    // A load-calculation failure is reported and stops the design; failures in the
                    // later steps propagate once the finally block restores the cursor.
                    try { CalculateLoads(); }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, "AMS", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    CalculateReinforcementALL();
                    FillInTable();
                    GetAllAmountsAll();
                    TheFileIsChanged = 1;
                    // Recorded so LastDesignWasEnvelope tells later readers that the stored
                    // summary came from a single case or combo.
                    _lastDesignWasEnvelope = false;
                    try { BuildSummaryFromCurrentDesign(); } catch { }
                }

                if (DetailingOnlyMode)
                {
                    // Clearing the user-adjusted flag makes the detailing view refit instead of
                    // keeping the user's pan or zoom.
                    _detailingViewUserAdjusted = false;
                    try { resizeme(); } catch { }
                    RenderDetailing2dFitted(true);
                    ScheduleDetailingAutoFit(true);
                    try { RefreshDataTabDiagramIfVisible(); } catch { }
                    try
                    {
                        // The interaction diagram is redrawn only if its tab is the one on screen.
                        if (_tabInteraction != null && tabControl1 != null
                            && ReferenceEquals(tabControl1.SelectedTab, _tabInteraction))
                            RefreshInteractionDiagram();
                    }
                    catch { }
                }
                else
                {
                    try { DrawDiagram(); } catch { }
                    // Outside detailing-only mode, the detailing drawing is refitted only when its
                    // tab is active and a group is selected.
                    if (IsReinforcementDetailsTabActive && selectedAamood > 0)
                    {
                        _detailingViewUserAdjusted = false;
                        RenderDetailing2dFitted(true);
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void LocalizeEnvelopeRadio()
        {
            if (_radioEnvelope == null) return;
            if (Myglobals.TheLanguage == 1)
                _radioEnvelope.Text = "المغلف";
            else if (Myglobals.TheLanguage == 2)
                _radioEnvelope.Text = "Огибающая";
            else
                _radioEnvelope.Text = "Envelope";
        }

        /// <summary>
        /// Ignored while a design snapshot is being applied to the UI, so restoring a saved mode
        /// does not rewrite PatternOrCompination. It acts only when the radio becomes checked and,
        /// unlike the Combo handler, starts no recalculation; mode 3 is used later by
        /// RunSelectedDesignMode.
        /// </summary>
        private void radioEnvelope_CheckedChanged(object sender, EventArgs e)
        {
            if (_applyingDesignSnapshotUi) return;
            if (_radioEnvelope == null || !_radioEnvelope.Checked) return;
            if (comboBox1 != null) comboBox1.Visible = false;
            if (comboBox2 != null) comboBox2.Visible = false;
            PatternOrCompination = 3;
        }

        /// <summary>
        /// Each toolbar button is added once. The story-bars button gets its text only at creation,
        /// while LocalizeSummaryChrome updates the envelope and report texts.
        /// </summary>
        private void EnsureSummaryToolbarButtons()
        {
            if (toolStrip1 == null) return;
            if (_toolEnvelope == null)
            {
                _toolEnvelope = new ToolStripButton();
                _toolEnvelope.DisplayStyle = ToolStripItemDisplayStyle.Text;
                _toolEnvelope.Click += delegate { RunEnvelopeDesign(); };
                toolStrip1.Items.Add(_toolEnvelope);
            }
            if (_toolReport == null)
            {
                _toolReport = new ToolStripButton();
                _toolReport.DisplayStyle = ToolStripItemDisplayStyle.Text;
                _toolReport.Click += delegate { OpenDetailedReport(true); };
                toolStrip1.Items.Add(_toolReport);
            }
            if (_toolStoryBars == null)
            {
                _toolStoryBars = new ToolStripButton(UiLang.T("Bars through stories...", "التسليح عبر الطوابق...", "Армирование по этажам..."));
                _toolStoryBars.Click += delegate { CarryBarsThroughStories(); };
                toolStrip1.Items.Add(_toolStoryBars);
            }
            LocalizeSummaryChrome();
        }

        private void LocalizeSummaryTab()
        {
            if (_tabSummary == null) return;
            if (Myglobals.TheLanguage == 1)
                _tabSummary.Text = "ملخص الطوابق";
            else if (Myglobals.TheLanguage == 2)
                _tabSummary.Text = "Сводка этажей";
            else
                _tabSummary.Text = "Story summary";
        }

        /// <summary>
        /// In DetailingOnlyMode only the radio and group texts change; the summary buttons keep
        /// their current text.
        /// </summary>
        private void LocalizeSummaryChrome()
        {
            LocalizeEnvelopeRadio();
            if (DetailingOnlyMode)
            {
                LocalizeDetailingDesignModeChrome();
            }
            else if (Myglobals.TheLanguage == 1)
            {
                if (_btnEnvelope != null) _btnEnvelope.Text = "تصميم المغلف";
                if (_btnReport != null) _btnReport.Text = "تقرير مفصل...";
                if (_toolEnvelope != null) _toolEnvelope.Text = "المغلف";
                if (_toolReport != null) _toolReport.Text = "تقرير";
                if (groupBox2 != null) groupBox2.Text = "حالة / تركيبة / مغلف";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                if (_btnEnvelope != null) _btnEnvelope.Text = "Envelope расчёт";
                if (_btnReport != null) _btnReport.Text = "Подробный отчёт...";
                if (_toolEnvelope != null) _toolEnvelope.Text = "Envelope";
                if (_toolReport != null) _toolReport.Text = "Отчёт";
                if (groupBox2 != null) groupBox2.Text = "Случай / Комб. / Огибающая";
            }
            else
            {
                if (_btnEnvelope != null) _btnEnvelope.Text = "Envelope design";
                if (_btnReport != null) _btnReport.Text = "Detailed report...";
                if (_toolEnvelope != null) _toolEnvelope.Text = "Envelope";
                if (_toolReport != null) _toolReport.Text = "Report";
                if (groupBox2 != null) groupBox2.Text = "Case / Combo / Envelope";
            }
        }

        /// <summary>
        /// Clears and recreates the ten columns, named c0 to c9, so a second call after a language
        /// change replaces the headers instead of adding more. All three language sets have the
        /// same ten columns in the same order.
        /// </summary>
        private void BuildSummaryColumns()
        {
            if (_gridSummary == null) return;
            _gridSummary.Columns.Clear();
            string[] headers;
            if (Myglobals.TheLanguage == 1)
                headers = new string[] { "#", "الطابق", "التركيبة الحاكمة", "P", "M2", "M3", "As", "ρ%", "D/C", "الحالة" };
            else if (Myglobals.TheLanguage == 2)
                headers = new string[] { "#", "Этаж", "Комбинация", "P", "M2", "M3", "As", "ρ%", "D/C", "Статус" };
            else
                headers = new string[] { "#", "Story", "Governing combo", "P", "M2", "M3", "As", "ρ%", "D/C", "Status" };
            for (int i = 0; i < headers.Length; i++)
                _gridSummary.Columns.Add("c" + i, headers[i]);
        }
    }
}
