/*
 * Runs and displays the column reinforcement design for the selected column element and keeps its
 * 2D detailing view fitted to the window. Three grids show forces, longitudinal bars and ties.
 * Grid row t maps to index t of the force, section-size and reinforcement arrays, but to index
 * SpanCount - t + 1 of the story, length and section-id arrays. A cell edit builds a
 * ForColumnDesigner from the form's arrays, recalculates that one row, and copies the results
 * back. It then updates both grids, recomputes the totals and redraws. Fitting computes world
 * extents, derives a zoom and origin, and is skipped while the user has adjusted the view, unless
 * forced.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ETABSv1;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {
        // Runs the reinforcement calculation through ColumnDesignEngine, then
        // saves, records an undo step, updates the status bar and redraws.
        private void CalculateReinforcementALL()
        {
            // Any text that is not an integer falls back to 14 bars. The initial 0 is always
            // overwritten, either by the parsed value or by the fallback.
            int nBars = 0;
            try { nBars = Convert.ToInt32(comboBox5.Text); }
            catch { nBars = 14; }

            // The radioButton2 state is passed as a flag alongside the bar count. This file shows
            // no other input to the engine call.
            ColumnDesignEngine.CalculateReinforcementAll(this, nBars, radioButton2.Checked);

            // A failed load snapshot is ignored, so persisting, the undo step and the status
            // update still run.
            try { CaptureLastDesignLoadSnapshot(); } catch { }

            // The file is marked changed before persisting, and the catch sets the flag again. A
            // new calculation therefore always leaves the file flagged as changed, whether or not
            // persisting succeeded.
            TheFileIsChanged = 1;
            try { PersistColumnReinforcement(); }
            catch { TheFileIsChanged = 1; }
            // The undo snapshot is taken after persisting, so it holds the newly calculated
            // reinforcement.
            PushUndoSnapshot();
            UpdateDesignStatusBar();

            // The interaction diagram is only redrawn while its tab is the selected one. The null
            // checks cover a form where that tab or the tab control does not exist.
            if (_tabInteraction != null && tabControl1 != null && tabControl1.SelectedTab == _tabInteraction)
                RefreshInteractionDiagram();
        }

        /// <summary>
        /// Called by ColumnDesignEngine after all section calcs are done.
        /// Copies the calculated reinforcement back and grows the per-span storage.
        /// </summary>
        internal void ApplyReinforcementCalculationResults(ForColumnDesigner callit)
        {
            // A null result leaves every field and every capacity untouched.
            if (callit == null) return;
            ReinforcementAmount = callit.ReinforcementAmount;
            ReinforcementDistance = callit.ReinforcementDistance;
            ReinforcementNumber = callit.ReinforcementNumber;
            ReinforcementDiameter = callit.ReinforcementDiameter;
            ReinforcementRatio = callit.ReinforcementRatio;
            // The five bar-layout fields are replaced together, and only when BarXR is present.
            // Otherwise the previous bar layout stays, even though the scalar reinforcement arrays
            // above were replaced.
            if (callit.BarXR != null)
            {
                BarXR = callit.BarXR;
                BarYR = callit.BarYR;
                BarDiR = callit.BarDiR;
                BarMaterial = callit.BarMaterial;
                BarED = callit.BarED;
            }

            int SpanCount = 0;
            // If the lookup fails, SpanCount stays 0, the loop below does nothing, and the
            // capacities are ensured for zero spans.
            try { SpanCount = F.AamoodElement[selectedAamood].SpanNumber; } catch { }
            // The bar maximum has a floor of 4. For example, spans with 3 and 8 bars give 8, while
            // spans with 2 and 3 give 4. The loop also stops before ReinforcementNumber.Length, so
            // a short array cannot throw.
            int maxBarsEver = 4;
            if (ReinforcementNumber != null)
                for (int s = 1; s <= SpanCount && s < ReinforcementNumber.Length; s++)
                    if (ReinforcementNumber[s] > maxBarsEver) maxBarsEver = ReinforcementNumber[s];

            // Span storage is grown first, then per-section bar storage is sized to SpanCount by
            // the largest bar count found.
            EnsureSpanReinforcementCapacity(SpanCount);
            EnsureSectionBarCapacity(SpanCount, maxBarsEver);
        }

        public void FillInTable()
        {
            // There is no guard here, so an invalid selectedAamood throws from the lookup.
            int SpanCount = F.AamoodElement[selectedAamood].SpanNumber;
            SpansData.Rows.Clear();

            // With SpanCount 3, row t = 1 shows storyOrder[3] and SpanLength[3] next to
            // AxialForceUP[1] and M3UP[1]. Forces are rounded to 3 decimals for display only.
            for (int t = 1; t <= SpanCount; t++)
            {
                int tt = SpanCount - t + 1;
                SpansData.Rows.Add(new object[] 
                { 
                    t, 
                    StructuralModelAnalysisBridge.GetStoryName(storyOrder[tt]), 
                    SpanLength[tt], 
                    Math.Round(AxialForceUP[t], 3), 
                    Math.Round(AxialForceDN[t], 3), 
                    Math.Round(M3UP[t], 3),
                    Math.Round(M3DN[t], 3),
                    Math.Round(M2UP[t], 3),
                    Math.Round(M2DN[t], 3) 
                });
            }

            SpansData1.Rows.Clear();
            for (int t = 1; t <= SpanCount; t++)
            {
                int tt = SpanCount - t + 1;
                // Circular detection and the label both use the section id at the reversed index
                // tt. Width and height use index t.
                bool _rowIsCR = ColumnCircularDesign.IsCircularSection(SpanSec[tt]);
                string _secLabel;
                {
                    StructuralSection _s;
                    // The label is empty when the section lookup fails or returns null.
                    _secLabel = SectionStoreAccess.TryGetSection(SpanSec[tt], out _s) && _s != null ? _s.Label : string.Empty;
                }
                // A circular section labelled "C60" becomes "C60 (CR)". A label already containing
                // "cr" in any case stays unchanged, and an empty label becomes "CR".
                if (_rowIsCR && !string.IsNullOrEmpty(_secLabel) && _secLabel.IndexOf("CR", StringComparison.OrdinalIgnoreCase) < 0)
                    _secLabel += " (CR)";
                else if (_rowIsCR && string.IsNullOrEmpty(_secLabel))
                    _secLabel = "CR";
                // Column 6 is added as an empty string and replaced just below by an item of the
                // row's combo cell.
                SpansData1.Rows.Add(new object[] 
                { 
                    t, 
                    StructuralModelAnalysisBridge.GetStoryName(storyOrder[tt]), 
                    _secLabel,
                    WidthSec[t], 
                    HeightSec[t], 
                    ReinforcementNumber[t], 
                    "",
                    Math.Round(ReinforcementAmount[t], 0), 
                    Math.Round(ReinforcementRatio[t], 2),
                    Math.Round(ReinforcementDistance[t], 3) 
                });
                // Rows were added in order, so row t sits at t - 1. The shown value is the combo
                // item at position DGroup[ReinforcementDiameter[t]], and an out-of-range position
                // throws from Items.
                SpansData1.Rows[t - 1].Cells[6].Value =
                (SpansData1.Rows[t - 1].Cells[6] as DataGridViewComboBoxCell).Items[DGroup[ReinforcementDiameter[t]]];
                // Circular rows get their section, width and height cells tinted. Styling errors
                // are ignored so the fill continues.
                if (_rowIsCR)
                {
                    try
                    {
                        SpansData1.Rows[t - 1].Cells[2].Style.ForeColor = Color.DarkCyan;
                        SpansData1.Rows[t - 1].Cells[3].Style.ForeColor = Color.DarkCyan;
                        SpansData1.Rows[t - 1].Cells[4].Style.ForeColor = Color.DarkCyan;
                    }
                    catch { }
                }
            }

            SpansData2.Rows.Clear();
            for (int t = 1; t <= SpanCount; t++)
            {
                int tt = SpanCount - t + 1;
                // The tie count is shown as AsawerNumber + 1. SpansData2_CellEndEdit writes the
                // same + 1 value back after an edit.
                SpansData2.Rows.Add(new object[] 
                { 
                    t, 
                    StructuralModelAnalysisBridge.GetStoryName(storyOrder[tt]),
                    AsawerNumber[t] + 1, 
                    AsawerDiameter[t], 
                    AsawerDisTop[t],
                    AsawerDisMiddle[t],
                    AsawerDisBottom[t],
                    AsawerSTop[t], 
                    AsawerSMiddle[t], 
                    AsawerSBottom[t] 
                });
            }

            // The status bar and the optional interaction diagram are refreshed once all three
            // grids are rebuilt.
            UpdateDesignStatusBar();

            if (_tabInteraction != null && tabControl1 != null && tabControl1.SelectedTab == _tabInteraction)
                RefreshInteractionDiagram();
        }

        /// <summary>
        /// textBox5 receives the sum of width × height × span length, with length taken at the
        /// reversed index as in the grids. For two spans of 0.3 × 0.5 × 3 this gives 0.9. textBox4
        /// receives the summed ReinforcementAmount, rounded to a whole number.
        /// </summary>
        public void GetAllAmountsAll()
        {
            int SpanCount = F.AamoodElement[selectedAamood].SpanNumber;
            double SumY = 0, SumX = 0;

            for (int i = 1; i <= SpanCount; i++)
            {
                int tt = SpanCount - i + 1;

                SumX += WidthSec[i] * HeightSec[i] * SpanLength[tt];
                SumY += ReinforcementAmount[i];
            }
            textBox5.Text = Math.Round(SumX, 3).ToString();
            textBox4.Text = Math.Round(SumY, 0).ToString();
            // The session is attached before EnsureOuterAsawerFromBars, which returns early when
            // ColumnDesignerSession.Active is null.
            ColumnDesignerSession.Attach(this);
            EnsureOuterAsawerFromBars();
            FrameConcreteDesignModel.InsertElementsAamood1(selectedAamood);
        }

        /// <summary>
        /// When sections with at least four bars have no outer tie anchors
        /// (<c>AsawerX/Y</c> empty), regenerates the ties and bars.
        /// </summary>
        void EnsureOuterAsawerFromBars()
        {
            // The method does nothing without a selected element, section sizes, an active
            // session, a readable span count of at least 1, or bar counts.
            if (selectedAamood == 0 || WidthSec == null || HeightSec == null)
                return;
            if (ColumnDesignerSession.Active == null)
                return;

            int SpanCount;
            try { SpanCount = F.AamoodElement[selectedAamood].SpanNumber; }
            catch { return; }
            if (SpanCount < 1)
                return;
            if (ReinforcementNumber == null)
                return;

            bool needsRegen = false;
            // Spans with fewer than 4 bars, or beyond ReinforcementNumber, are skipped. Anchors
            // count as missing when indexing AsawerX/AsawerY throws, which stops the scan at once.
            // They also count as missing when anchors 1 and 2 share X and anchors 1 and 4 share Y
            // within 1e-6, as an all-zero array does.
            for (int s0 = 1; s0 <= SpanCount; s0++)
            {
                if (s0 >= ReinforcementNumber.Length)
                    continue;
                if (ReinforcementNumber[s0] < 4)
                    continue;
                double dx = 0, dy = 0;
                try
                {
                    dx = Math.Abs(AsawerX[s0, 0, 1] - AsawerX[s0, 0, 2]);
                    dy = Math.Abs(AsawerY[s0, 0, 1] - AsawerY[s0, 0, 4]);
                }
                catch
                {
                    needsRegen = true;
                    break;
                }
                if (dx < 1e-6 && dy < 1e-6)
                    needsRegen = true;
            }
            if (!needsRegen)
                return;

            // Regeneration uses mode 2 when any span has a positive top tie spacing, otherwise
            // mode 1. These match the modes the cell-edit handlers pass after tie edits (2) and
            // bar edits (1).
            bool hasShear = false;
            if (AsawerSTop != null)
            {
                for (int s = 1; s <= SpanCount && s < AsawerSTop.Length; s++)
                {
                    if (AsawerSTop[s] > 1e-9)
                    {
                        hasShear = true;
                        break;
                    }
                }
            }
            // Only widths and heights are assigned on the new designer before regenerating.
            ForColumnDesigner cw = new ForColumnDesigner(this);
            cw.WidthSec = WidthSec;
            cw.HeightSec = HeightSec;
            cw.CalculateAsawerandBars(selectedAamood, hasShear ? 2 : 1);
        }

        private void SpansData1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // The column comes from CurrentCell, not from e. Only columns 3, 4 and 6 (width,
            // height and the bar-diameter combo) trigger a recalculation. Other edits are left as
            // typed.
            int b = SpansData1.CurrentCell.ColumnIndex;
            if (b == 3 || b == 4 || b == 6)
            {
                ForColumnDesigner ConcreteDesignModelElement =
                    new ForColumnDesigner(this);

                // Loads and geometry are assigned before LoadReinforcement, which may read them.
                ConcreteDesignModelElement.selectedAamood = selectedAamood;
                ConcreteDesignModelElement.AxialForce   = AxialForce;
                ConcreteDesignModelElement.AxialForceUP = AxialForceUP;
                ConcreteDesignModelElement.AxialForceDN = AxialForceDN;
                ConcreteDesignModelElement.M3UP         = M3UP;
                ConcreteDesignModelElement.M3DN         = M3DN;
                ConcreteDesignModelElement.M2UP         = M2UP;
                ConcreteDesignModelElement.M2DN         = M2DN;
                ConcreteDesignModelElement.SpanLength   = SpanLength;
                ConcreteDesignModelElement.SpanSec      = SpanSec;
                ConcreteDesignModelElement.WidthSec     = WidthSec;
                ConcreteDesignModelElement.HeightSec    = HeightSec;

                ConcreteDesignModelElement.LoadReinforcement();

                // The reinforcement fields are assigned after LoadReinforcement, so the form's
                // current arrays replace whatever that call set. Moving these lines above it would
                // let them be overwritten.
                ConcreteDesignModelElement.ReinforcementAmount   = ReinforcementAmount;
                ConcreteDesignModelElement.ReinforcementDistance = ReinforcementDistance;
                ConcreteDesignModelElement.ReinforcementNumber   = ReinforcementNumber;
                ConcreteDesignModelElement.ReinforcementDiameter = ReinforcementDiameter;
                ConcreteDesignModelElement.ReinforcementRatio    = ReinforcementRatio;
                ConcreteDesignModelElement.BarXR = BarXR;
                ConcreteDesignModelElement.BarYR = BarYR;
                ConcreteDesignModelElement.BarDiR = BarDiR;
                ConcreteDesignModelElement.BarMaterial = BarMaterial;
                ConcreteDesignModelElement.BarED = BarED;

                int Rz = SpansData1.CurrentCell.RowIndex;
                // The combo cell's value is converted to an int, and oldS equals s when passed to
                // CalculateReinforcement.
                int s = Convert.ToInt32(SpansData1.Rows[Rz].Cells[6].Value);
                int oldS = s;
                // w is the storage index for width, height and reinforcement. TT is the reversed
                // index used for SpanSec, matching FillInTable.
                int w = Rz + 1;
                int SpanCount = F.AamoodElement[selectedAamood].SpanNumber;
                int TT = SpanCount - w + 1;
                int SpanSection = SpanSec[TT];
                WidthSec[w] = Convert.ToDouble(SpansData1.Rows[Rz].Cells[3].Value);
                HeightSec[w] = Convert.ToDouble(SpansData1.Rows[Rz].Cells[4].Value);
                // Grid widths and heights are scaled by 1000 for the calculation, so 0.4 becomes
                // 400.
                double L = WidthSec[w] * 1000;
                double H = HeightSec[w] * 1000;
                ConcreteDesignModelElement.CalculateReinforcement(w, s, oldS, L, H);

                // The recalculated arrays are copied back before the overlay and tie steps, and
                // before the grid cells read them.
                ReinforcementAmount   = ConcreteDesignModelElement.ReinforcementAmount;
                ReinforcementDistance = ConcreteDesignModelElement.ReinforcementDistance;
                ReinforcementNumber   = ConcreteDesignModelElement.ReinforcementNumber;
                ReinforcementDiameter = ConcreteDesignModelElement.ReinforcementDiameter;
                ReinforcementRatio    = ConcreteDesignModelElement.ReinforcementRatio;
                BarXR = ConcreteDesignModelElement.BarXR;
                BarYR = ConcreteDesignModelElement.BarYR;
                BarDiR = ConcreteDesignModelElement.BarDiR;
                BarMaterial = ConcreteDesignModelElement.BarMaterial;
                BarED = ConcreteDesignModelElement.BarED;

                // The overlay is arranged first, then ties and bars are regenerated in mode 1,
                // before the tie grid below is refreshed from AsawerNumber and the other tie
                // arrays.
                ConcreteDesignModelElement.arrangeOverlay(selectedAamood, 1);
                ConcreteDesignModelElement.CalculateAsawerandBars(selectedAamood, 1);

                // Only the edited row of each grid is rewritten, and the other rows keep their
                // values. The diameter cell is re-selected through DGroup exactly as in
                // FillInTable.
                SpansData1.Rows[Rz].Cells[5].Value  = ReinforcementNumber[w];
                SpansData1.Rows[Rz].Cells[7].Value  = Math.Round(ReinforcementAmount[w], 0);
                SpansData1.Rows[Rz].Cells[8].Value  = Math.Round(ReinforcementRatio[w], 2);
                SpansData1.Rows[Rz].Cells[9].Value  = Math.Round(ReinforcementDistance[w], 3);
                SpansData1.Rows[Rz].Cells[6].Value  =
                (SpansData1.Rows[Rz].Cells[6] as DataGridViewComboBoxCell).Items[DGroup[ReinforcementDiameter[w]]];
                SpansData2.Rows[Rz].Cells[2].Value  = AsawerNumber[w] + 1;
                SpansData2.Rows[Rz].Cells[3].Value  = AsawerDiameter[w];
                SpansData2.Rows[Rz].Cells[4].Value  = AsawerDisTop[w];
                SpansData2.Rows[Rz].Cells[5].Value  = AsawerDisMiddle[w];
                SpansData2.Rows[Rz].Cells[6].Value  = AsawerDisBottom[w];
                SpansData2.Rows[Rz].Cells[7].Value  = AsawerSTop[w];
                SpansData2.Rows[Rz].Cells[8].Value  = AsawerSMiddle[w];
                SpansData2.Rows[Rz].Cells[9].Value  = AsawerSBottom[w];

                // The totals are recomputed, the file is flagged, and the view is redrawn without
                // a forced fit, so a zoom the user chose is kept.
                GetAllAmountsAll();
                TheFileIsChanged = 1;
                RenderDetailing2dFitted(false);
            }
        }

        private void SpansData2_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Despite its name, rw is the edited column. Edits from column 4 onward (top distance
            // through the spacings) trigger the update, and columns 0 to 3 are ignored.
            int rw = SpansData2.CurrentCell.ColumnIndex;
            if (rw > 3)
            {
                ForColumnDesigner ConcreteDesignModelElement =
                    new ForColumnDesigner(this);

                ConcreteDesignModelElement.selectedAamood = selectedAamood;
                ConcreteDesignModelElement.SpanSec        = SpanSec;
                ConcreteDesignModelElement.WidthSec       = WidthSec;

                int Rz = SpansData2.CurrentCell.RowIndex;
                int w = Rz + 1;
                int SpanCount = F.AamoodElement[selectedAamood].SpanNumber;
                // The clear length is SpanLength at the reversed index minus SupportWeidth at the
                // next reversed index. With SpanCount 3 and row w = 1, that is SpanLength[3] -
                // SupportWeidth[4], for example 3.2 - 0.5 = 2.7.
                double LaHl = F.AamoodElement[selectedAamood].SpanLength[SpanCount - w + 1]
                              - F.AamoodElement[selectedAamood].SupportWeidth[SpanCount - w + 2];

                AsawerDisTop[w]    = Convert.ToDouble(SpansData2.Rows[Rz].Cells[4].Value);
                AsawerDisBottom[w] = Convert.ToDouble(SpansData2.Rows[Rz].Cells[6].Value);
                // The middle distance is always derived, never read, so an edit to cell 5 is
                // overwritten. For example, 2.7 - (0.8 + 0.8) = 1.1. If the ends exceed the clear
                // length, the result is clamped to 0.
                AsawerDisMiddle[w] = Math.Round(
                    LaHl - (AsawerDisTop[w] + AsawerDisBottom[w]), 3);
                if (AsawerDisMiddle[w] < 0) AsawerDisMiddle[w] = 0;
                AsawerSTop[w]    = Convert.ToDouble(SpansData2.Rows[Rz].Cells[7].Value);
                AsawerSMiddle[w] = Convert.ToDouble(SpansData2.Rows[Rz].Cells[8].Value);
                AsawerSBottom[w] = Convert.ToDouble(SpansData2.Rows[Rz].Cells[9].Value);

                // Ties and bars are regenerated in mode 2 after the distances and spacings are
                // stored. Only the middle-distance cell is written back.
                ConcreteDesignModelElement.CalculateAsawerandBars(selectedAamood, 2);

                SpansData2.Rows[Rz].Cells[5].Value = AsawerDisMiddle[w];

                GetAllAmountsAll();
                TheFileIsChanged = 1;
                RenderDetailing2dFitted(false);
            }
        }

        private bool TryComputeDetailingWorldExtents(
            out double x0, out double x1, out double z0, out double z1)
        {
            // These defaults are what callers receive whenever the method returns false.
            x0 = -4.5;
            x1 = 6.5;
            z0 = 0;
            z1 = 3;

            if (selectedAamood < 1 || F == null)
                return false;

            MainForm mf = F;
            if (mf == null || mf.AamoodElement == null
                || selectedAamood >= mf.AamoodElement.Length
                || mf.AamoodElement[selectedAamood] == null)
                return false;

            int n = mf.AamoodElement[selectedAamood].SpanNumber;
            if (n < 1)
                return false;

            // The vertical range starts inverted and is widened with both joint Z values of the
            // first frame listed for each span (SpanBeams[i, 1]).
            z0 = double.MaxValue;
            z1 = double.MinValue;
            try
            {
                for (int i = 1; i <= n; i++)
                {
                    int fid = mf.AamoodElement[selectedAamood].SpanBeams[i, 1];
                    int p0 = StructuralModelAnalysisBridge.GetFrameFirstJoint(fid);
                    int p1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(fid);
                    double sz = StructuralModelAnalysisBridge.GetZ(p0);
                    double ez = StructuralModelAnalysisBridge.GetZ(p1);
                    if (sz < z0) z0 = sz;
                    if (ez < z0) z0 = ez;
                    if (sz > z1) z1 = sz;
                    if (ez > z1) z1 = ez;
                }
            }
            catch
            {
                // If any lookup throws, spans are stacked from 0 by absolute length instead.
                // Lengths 3 and 3.5 give 0 to 6.5, and a sum near 0 becomes max(3, 3n).
                z0 = 0.0;
                z1 = 0.0;
                if (SpanLength != null)
                    for (int i = 1; i <= n && i < SpanLength.Length; i++)
                        z1 += Math.Abs(SpanLength[i]);
                if (z1 < 1e-6)
                    z1 = Math.Max(3.0, n * 3.0);
            }
            // This also covers the case where every joint sits at one height: the range becomes 0
            // to max(3, 3n).
            if (!(z1 > z0))
            {
                z0 = 0.0;
                z1 = Math.Max(3.0, n * 3.0);
            }

            // Minval and Maxval receive the unpadded vertical range. Padding is added only to the
            // returned values.
            Minval = z0;
            Maxval = z1;

            // Sides 2 and 4 project the section width, and other sides project the height. The
            // projection never drops below 0.5.
            bool alongXCol = (anySide == 2 || anySide == 4);
            double maxProj = 0.5;
            if (WidthSec != null && HeightSec != null)
            {
                for (int i = 1; i <= n && i < WidthSec.Length && i < HeightSec.Length; i++)
                {
                    double p = alongXCol ? WidthSec[i] : HeightSec[i];
                    if (p > maxProj)
                        maxProj = p;
                }
            }

            const double BeamDepth = 0.4;
            // Sides 1 and 4 mirror the frame offsets. Both extremes start at 0, so the horizontal
            // range always includes the column axis.
            int signSel = ((anySide == 1 || anySide == 4) ? -1 : 1);
            double crlX = 0.0;
            double
                crrX = 0.0;
            if (FrameDeltaX2 != null && FrameDeltaY2 != null)
            {
                for (int i = 1; i <= n && i < FrameDeltaX2.Length && i < FrameDeltaY2.Length; i++)
                {
                    double xt = signSel * (alongXCol ? FrameDeltaY2[i] : FrameDeltaX2[i]);
                    if (xt < crlX)
                        crlX = xt;
                    if (xt > crrX)
                        crrX = xt;
                }
            }

            // With maxProj 0.5 and no offsets: elW = 0.5 × 2 × 0.55 + 0.35 = 0.9, so the element
            // band spans -3.9 to -2.1. The bar band spans -1.6 to 6.05, giving x0 = -3.9 and x1 =
            // 6.05.
            double elW = Math.Max(maxProj, BeamDepth) * 2.0 * 0.55 + 0.35;
            double elL = -3.0 - elW;
            double elR = -3.0 + elW;
            double bL = crlX - maxProj / 2.0 - 1.35;
            double bR = crrX + maxProj / 2.0 + 5.8;

            x0 = Math.Min(elL, bL);
            x1 = Math.Max(elR, bR);

            const double VertPadBottom = 0.2;
            const double VertPadTop = 0.25;
            // Padding of 0.2 below and 0.25 above keeps the end members off the bitmap edge.
            z0 = z0 - VertPadBottom;
            z1 = z1 + VertPadTop;

            return true;
        }

        public bool FitDetailingViewToClient(bool force = false)
        {
            // A user-adjusted view is left alone and reported as not fitted, unless force is set.
            if (!force && _detailingViewUserAdjusted)
                return false;
            if (selectedAamood < 1)
                return false;

            // pictureBox4 is used when it exists, and pictureBox3 only otherwise. A client
            // dimension of 40 or less falls back to the bitmap size.
            int cx = BmpWidth2d, cy = BmpHeight2d;
            if (pictureBox4 != null)
            {
                if (pictureBox4.ClientSize.Width > 40) cx = pictureBox4.ClientSize.Width;
                if (pictureBox4.ClientSize.Height > 40) cy = pictureBox4.ClientSize.Height;
            }
            else if (pictureBox3 != null)
            {
                if (pictureBox3.ClientSize.Width > 40) cx = pictureBox3.ClientSize.Width;
                if (pictureBox3.ClientSize.Height > 40) cy = pictureBox3.ClientSize.Height;
            }
            // Viewports under 80 pixels in either direction are not fitted.
            if (cx < 80 || cy < 80)
                return false;

            if (!TryComputeDetailingWorldExtents(out double xMin, out double xMax,
                    out double zMin, out double zMax))
                return false;

            // Minimum world sizes of 0.8 and 1.0 keep the zoom finite for degenerate extents.
            double worldW = Math.Max(0.8, xMax - xMin);
            double worldH = Math.Max(1.0, zMax - zMin);

            const double marginPx = 28.0;
            // There are 28 px margins at each side and 36 px at top and bottom. With cx 1000 and
            // worldW 9.95, zUp = 944 / 9.95 ≈ 94.87. With cy 600 and worldH 3.45, zVt = 528 / 3.45
            // ≈ 153.04. The smaller value, 94.87, is used, clamped to 8 to 250.
            double zUp = (cx - 2 * marginPx) / worldW;
            double zVt = (cy - 36.0 - 36.0) / worldH;
            double fit = Math.Min(zUp, zVt);
            if (fit < 8.0) fit = 8.0;
            if (fit > 250.0) fit = 250.0;

            Zoom2d = Math.Round(fit, 2);

            double pw = worldW * Zoom2d;
            double ph = worldH * Zoom2d;

            // The drawing is centred: xMin maps to (cx - pw) / 2. If screen y is startY2d - z ×
            // Zoom2d, then zMax maps to (cy - ph) / 2.
            startX2d = (float)((cx - pw) * 0.5 - xMin * Zoom2d);
            startY2d = (float)((cy - ph) * 0.5 + zMax * Zoom2d);

            // The user-adjusted flag is cleared on every successful fit.
            _detailingViewUserAdjusted = false;
            return true;
        }

        public void RenderDetailing2dFitted(bool forceFit = false)
        {
            // Each step swallows its own errors, so rendering still runs when fitting throws or
            // returns false.
            try { FitDetailingViewToClient(forceFit); } catch { }
            try { Render2d(); } catch { }
        }

        // Queues one fit-and-redraw of the detailing view (detailing-only mode),
        // waiting for the window handle when it does not exist yet.
        void ScheduleDetailingAutoFit(bool forceFit)
        {
            // BeginInvoke needs a window handle, so before the handle exists a one-shot handler is
            // attached. It unsubscribes itself and retries once the handle is created.
            if (!DetailingOnlyMode || IsDisposed) return;
            if (!IsHandleCreated)
            {
                EventHandler onCreated = null;
                onCreated = (s, ev) =>
                {
                    HandleCreated -= onCreated;
                    ScheduleDetailingAutoFit(forceFit);
                };
                HandleCreated += onCreated;
                return;
            }

            // Requests made before the queued action runs collapse into one redraw. The force flag
            // is sticky, so a single forced request forces that redraw.
            if (forceFit) _detailingAutoFitForcePending = true;
            if (_detailingAutoFitPending) return;
            _detailingAutoFitPending = true;
            try
            {
                BeginInvoke(new Action(() =>
                {
                    _detailingAutoFitPending = false;
                    bool force = _detailingAutoFitForcePending;
                    _detailingAutoFitForcePending = false;
                    // The conditions are checked again when the action runs, because the form or
                    // tab state may have changed since it was queued.
                    if (IsDisposed || !DetailingOnlyMode || selectedAamood < 1) return;
                    if (!IsReinforcementDetailsTabActive) return;
                    try { resizeme(); } catch { }
                    if (force) _detailingViewUserAdjusted = false;
                    RenderDetailing2dFitted(force);
                }));
            }
            catch { _detailingAutoFitPending = false; }
        }

        /// <summary>
        /// Marks the view as user-adjusted so that future fit calls
        /// are suppressed until a forced fit.
        /// </summary>
        void MarkDetailingViewUserAdjusted()
        {
            // A flag set here makes FitDetailingViewToClient return false until a forced fit.
            _detailingViewUserAdjusted = true;
        }

        void EnsureDetailingFitButton()
        {
            if (toolStripButton20 == null) return;
            // The button is re-inserted at the front of toolStrip2 when missing. Removing the
            // handler before adding it keeps exactly one subscription however often this runs.
            if (toolStrip2 != null && !toolStrip2.Items.Contains(toolStripButton20))
                toolStrip2.Items.Insert(0, toolStripButton20);
            toolStripButton20.Overflow = ToolStripItemOverflow.Never;
            toolStripButton20.Available = true;
            toolStripButton20.Visible = true;
            toolStripButton20.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            toolStripButton20.Click -= toolStripButton20_Fit_Click;
            toolStripButton20.Click += toolStripButton20_Fit_Click;
            LocalizeDetailingFitButton();
        }

        void LocalizeDetailingFitButton()
        {
            if (toolStripButton20 == null) return;
            // TheLanguage 1 and 2 select the localized texts, and any other value gets English.
            if (Myglobals.TheLanguage == 1)
            {
                toolStripButton20.Text = "ملاءمة العرض";
                toolStripButton20.ToolTipText = "ملاءمة تفاصيل التسليح لعرض الشاشة";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                toolStripButton20.Text = "Вписать";
                toolStripButton20.ToolTipText = "Подогнать детали армирования к окну";
            }
            else
            {
                toolStripButton20.Text = "Fit View";
                toolStripButton20.ToolTipText = "Fit reinforcement detailing to the window";
            }
        }

        private void toolStripButton20_Fit_Click(object sender, EventArgs e)
        {
            // The user flag is cleared and the fit is forced. In detailing-only mode resizeme runs
            // first, so the fit measures the client sizes it leaves.
            if (selectedAamood == 0) return;
            _detailingViewUserAdjusted = false;
            if (DetailingOnlyMode)
            {
                try { resizeme(); } catch { }
            }
            RenderDetailing2dFitted(true);
        }

        public void Render2d()
        {
            // PlaneAria2d runs first, so each redraw starts on a fresh bitmap before bars, overlay
            // and the red line are drawn. The 3D view is rebuilt only while its tab is active, and
            // its errors are ignored.
            PlaneAria2d();
            DrowBars();
            DrowOverlyingSection();
            DrowRedline();
            if (IsGl3dTabActive)
            {
                try { EnsureGlViewAndRebuild(); } catch { }
            }
        }

        private void PlaneAria2d()
        {
            // The bitmap is sized to BmpWidth2d × BmpHeight2d, not to the client area. The
            // previous image is disposed before being replaced so its GDI resources are released.
            Bitmap bmBImage2 = new Bitmap(BmpWidth2d, BmpHeight2d);
            if (pictureBox3.Image != null)
            {
                pictureBox3.Image.Dispose();
                pictureBox3.Image = null;
            }
            pictureBox3.Image = bmBImage2;
        }
    }
}
