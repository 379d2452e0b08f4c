/*
 * Runs and reports the design of the selected column group. It supports an envelope design over
 * all load combinations, a per-story summary built from the current single-load results, the
 * summary grid, a seismic tie-spacing check, and a record of which load mode and load produced the
 * last design. RunEnvelopeDesign and BuildSummaryFromCurrentDesign both refill _lastSummary and
 * the grid, and OpenDetailedReport decides which one to rerun before previewing. The design
 * snapshot flows from the form fields through CaptureLastDesignLoadSnapshot, a pending flag and
 * PersistLastDesignSnapshotToAamood into the group's element. It comes back through
 * RestoreLastDesignSnapshotFromAamood and ApplyLastDesignSnapshotToUi, and
 * _applyingDesignSnapshotUi keeps Capture from running while the UI is being set back.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Windows.Forms;
using ETABSv1;

namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {
        public void RunEnvelopeDesign()
        {
            // Both guards return before the wait cursor is set, so the cursor only needs resetting
            // on the path that enters the try block.
            if (selectedAamood == 0)
            {
                MessageBox.Show(this,
                    Myglobals.TheLanguage == 1 ? "اختر مجموعة أعمدة أولاً." :
                    Myglobals.TheLanguage == 2 ? "Сначала выберите группу колонн." :
                    "Select a column group first.",
                    "AMS", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (LoadsCombination.Number < 1)
            {
                MessageBox.Show(this,
                    Myglobals.TheLanguage == 1 ? "لا توجد تراكيب أحمال." :
                    Myglobals.TheLanguage == 2 ? "Нет комбинаций нагрузок." :
                    "No load combinations exist.",
                    "AMS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Cursor = Cursors.WaitCursor;
            try
            {
                EnsureSummaryTabUi();
                // The envelope radio and PatternOrCompination 3 are set before anything else, so
                // the snapshot captured below records the envelope mode the form now shows.
                if (_radioEnvelope != null) _radioEnvelope.Checked = true;
                PatternOrCompination = 3;

                int fc = 14;
                // If comboBox5 holds text that does not convert to an integer, the design silently
                // keeps 14 as fc.
                try { fc = Convert.ToInt32(comboBox5.Text); } catch { }
                ColumnEnvelopeResult env = ColumnEnvelopeDesign.DesignAllCombinations(this, fc, radioButton2.Checked);
                // A null story list from the envelope design becomes an empty array, so the grid
                // fill and the later report preview always receive an array.
                _lastSummary = env.Stories ?? new ColumnStorySummaryRow[0];
                _lastDesignWasEnvelope = true;

                // The grid is filled first, then the table and amounts, then the snapshot is
                // captured, the reinforcement is persisted and the undo snapshot is pushed, so the
                // undo state includes the new results.
                FillSummaryGrid(_lastSummary);
                FillInTable();
                GetAllAmountsAll();
                try { CaptureLastDesignLoadSnapshot(); } catch { }

                try
                {
                    PersistColumnReinforcement();
                }
                catch
                {
                }

                PushUndoSnapshot();
                UpdateDesignStatusBar();

                if (_labelSummaryHeader != null)
                {
                    _labelSummaryHeader.Text = string.Format(CultureInfo.InvariantCulture,
                        Myglobals.TheLanguage == 1
                            ? "تراكيب: {0}  |  فاشل: {1}  |  max D/C: {2:0.000}"
                            : Myglobals.TheLanguage == 2
                                ? "Комб.: {0}  |  Ошибки: {1}  |  max D/C: {2:0.000}"
                                : "Combos: {0}  |  Failed: {1}  |  max D/C: {2:0.000}",
                        env.CombinationCount, env.FailedStories, env.MaxUtilization);
                    // The header turns green only when no story failed; a single failed story
                    // turns it red.
                    _labelSummaryHeader.ForeColor = env.FailedStories == 0 ? Color.DarkGreen : Color.DarkRed;
                }

                if (tabControl1 != null && _tabSummary != null)
                    tabControl1.SelectedTab = _tabSummary;

                // Marking the file changed happens only after every step above has completed; an
                // exception skips it and only shows its message.
                TheFileIsChanged = 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Envelope", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        public void OpenDetailedReport(bool preferEnvelope)
        {
            EnsureSummaryTabUi();
            if (selectedAamood == 0)
            {
                MessageBox.Show(this,
                    Myglobals.TheLanguage == 1 ? "اختر مجموعة أعمدة أولاً." :
                    Myglobals.TheLanguage == 2 ? "Сначала выберите группу колонн." :
                    "Select a column group first.",
                    "AMS", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // An explicit request or the envelope mode forces a fresh envelope run even when a
            // cached envelope summary exists. With no combinations defined, the code falls back to
            // the current single-load results.
            bool wantEnvelopeData = preferEnvelope || IsEnvelopeModeSelected;
            if (wantEnvelopeData || _lastSummary == null || _lastSummary.Length == 0)
            {
                if (LoadsCombination.Number >= 1)
                    RunEnvelopeDesign();
                else
                    BuildSummaryFromCurrentDesign();
            }
            else if (!_lastDesignWasEnvelope)
            {
                BuildSummaryFromCurrentDesign();
            }

            // The preview receives whatever _lastSummary holds after the branches above, including
            // the previous value if the rebuild returned early.
            ColumnDesignerReport.ShowPreview(this, _lastSummary);
        }

        private void BuildSummaryFromCurrentDesign()
        {
            if (selectedAamood == 0 || ReinforcementAmount == null) return;
            // Stories are numbered from 1 in the design arrays and stored from 0 in the summary,
            // so story i goes to stories[i - 1].
            int storyCount = F.AamoodElement[selectedAamood].SpanNumber;
            ColumnStorySummaryRow[] stories = new ColumnStorySummaryRow[storyCount];
            for (int i = 1; i <= storyCount; i++)
            {
                ColumnStorySummaryRow r = new ColumnStorySummaryRow();
                r.StoryIndex = i;
                TryGetStoryDisplayName(i, storyCount, out r.StoryName);
                // The combination name is used only when comboBox2 is visible and has a selection;
                // otherwise the load pattern item is used, and the envelope mode overrides both.
                r.GoverningLoadName = comboBox2 != null && comboBox2.Visible && comboBox2.SelectedIndex >= 0
                    ? Convert.ToString(comboBox2.SelectedItem)
                    : (comboBox1 != null ? Convert.ToString(comboBox1.SelectedItem) : "");
                if (IsEnvelopeModeSelected)
                    r.GoverningLoadName = Myglobals.TheLanguage == 1 ? "مغلف" : "Envelope";
                if (AxialForceUP != null && i < AxialForceUP.Length) r.P_kN = AxialForceUP[i];
                if (M2UP != null && i < M2UP.Length) r.M2_kNm = M2UP[i];
                if (M3UP != null && i < M3UP.Length) r.M3_kNm = M3UP[i];
                // The bottom-end forces replace all three top-end values when their axial force or
                // their summed moment magnitude is larger. For example, top P=500, M2=20, M3=30
                // against bottom P=480, M2=40, M3=25: 480 is not above 500, but 65 is above 50, so
                // the bottom values are used.
                if (AxialForceDN != null && i < AxialForceDN.Length &&
                    (Math.Abs(AxialForceDN[i]) > Math.Abs(r.P_kN) ||
                     (M2DN != null && M3DN != null && i < M2DN.Length && i < M3DN.Length &&
                      Math.Abs(M2DN[i]) + Math.Abs(M3DN[i]) > Math.Abs(r.M2_kNm) + Math.Abs(r.M3_kNm))))
                {
                    r.P_kN = AxialForceDN[i];
                    r.M2_kNm = M2DN[i];
                    r.M3_kNm = M3DN[i];
                }
                r.As_mm2 = ReinforcementAmount[i];
                // A negative steel area is how the design arrays mark a story that could not be
                // designed.
                r.DesignFailed = r.As_mm2 < 0;
                if (ReinforcementRatio != null && i < ReinforcementRatio.Length) r.RhoPercent = ReinforcementRatio[i];
                if (ReinforcementNumber != null && i < ReinforcementNumber.Length) r.BarCount = ReinforcementNumber[i];
                if (ReinforcementDiameter != null && i < ReinforcementDiameter.Length) r.BarDiameterMm = ReinforcementDiameter[i];

                if (!r.DesignFailed)
                {
                    string d;
                    if (ColumnInteractionDiagram.TryPrepareFromColumnStory(this, i, true, out d))
                    {
                        ColumnInteractionDiagram.Result ir = ColumnInteractionDiagram.EvaluateDemand(r.P_kN, r.M2_kNm, r.M3_kNm);
                        // The value 9.99 is the utilization shown whenever the check cannot give a
                        // real ratio or the story fails, so failed rows sort and read as clearly
                        // over capacity.
                        r.Utilization = ir.Ok ? ir.Utilization : 9.99;
                        r.Passed = ir.Ok && ir.Inside;
                        r.InteractionOk = r.Passed;
                    }
                    else
                    {
                        // When no interaction diagram can be prepared, only a pass or fail is
                        // available, so the utilization is reported as 0 for a pass and 9.99 for a
                        // fail.
                        r.Passed = ColumnDesignChecks.EvaluateStory(this, i).Passed;
                        r.Utilization = r.Passed ? 0.0 : 9.99;
                        r.InteractionOk = r.Passed;
                    }
                }
                else
                {
                    r.Passed = false;
                    r.Utilization = 9.99;
                    r.InteractionOk = false;
                }
                ColumnEnvelopeDesign.EnrichStoryGeometryAndDetailing(this, r, i, storyCount);
                ApplySeismicSummary(r, i);
                // A computed seismic tie failure overrides an otherwise passing strength result;
                // an uncomputed check leaves Passed unchanged.
                if (r.SeismicComputed && !r.SeismicOk) r.Passed = false;
                stories[i - 1] = r;
            }
            _lastSummary = stories;
            // The summary counts as an envelope result only if the envelope mode is selected while
            // it is built, which OpenDetailedReport uses to decide whether to rebuild.
            _lastDesignWasEnvelope = IsEnvelopeModeSelected;
            FillSummaryGrid(stories);
        }

        private void FillSummaryGrid(ColumnStorySummaryRow[] rows)
        {
            if (_gridSummary == null) return;
            // Columns are built lazily on the first fill, so the grid can be filled before its
            // columns were ever set up.
            if (_gridSummary.Columns.Count == 0) BuildSummaryColumns();
            _gridSummary.Rows.Clear();
            if (rows == null) return;
            for (int i = 0; i < rows.Length; i++)
            {
                ColumnStorySummaryRow r = rows[i];
                if (r == null) continue;
                // The status combines strength and seismic results; for example, a passing row
                // with a failed tie check reads "NG seis!" because the seismic failure has already
                // cleared Passed.
                string status = r.Passed ? "OK" : "NG";
                if (r.SeismicComputed)
                    status += r.SeismicOk ? " seis" : " seis!";
                int idx = _gridSummary.Rows.Add(
                    r.StoryIndex,
                    r.StoryName,
                    r.GoverningLoadName,
                    Math.Round(r.P_kN, 2),
                    Math.Round(r.M2_kNm, 2),
                    Math.Round(r.M3_kNm, 2),
                    r.DesignFailed ? "FAIL" : Math.Round(r.As_mm2, 0).ToString(CultureInfo.InvariantCulture),
                    Math.Round(r.RhoPercent, 2),
                    Math.Round(r.Utilization, 3),
                    status);
                // Rows that did not pass are tinted, and passing rows get Color.Empty so they keep
                // the grid's default style.
                _gridSummary.Rows[idx].DefaultCellStyle.BackColor = r.Passed ? Color.Empty : Color.MistyRose;
            }
        }

        private void ApplySeismicSummary(ColumnStorySummaryRow row, int storyIndex)
        {
            if (row == null || storyIndex < 1) return;
            try
            {
                double b = WidthSec != null && storyIndex < WidthSec.Length ? WidthSec[storyIndex] : 0.0;
                double h = HeightSec != null && storyIndex < HeightSec.Length ? HeightSec[storyIndex] : 0.0;
                // The section sizes are multiplied by 1000 for the millimetre input, and the
                // smaller side governs. For example, 0.30 by 0.50 gives 300 mm. Values under 50
                // mm, including missing sizes read as 0, skip the check.
                double lonMm = Math.Min(b, h) * 1000.0;
                if (lonMm < 50.0) return;
                double longBarDia = ReinforcementDiameter != null && storyIndex < ReinforcementDiameter.Length
                    ? ReinforcementDiameter[storyIndex] : 14;
                double tieDia = AsawerDiameter != null && storyIndex < AsawerDiameter.Length
                    ? AsawerDiameter[storyIndex] : 8;
                double sTop = AsawerSTop != null && storyIndex < AsawerSTop.Length ? AsawerSTop[storyIndex] : 0.0;
                double sBot = AsawerSBottom != null && storyIndex < AsawerSBottom.Length ? AsawerSBottom[storyIndex] : 0.0;
                // With no tie spacing at either end there is nothing to check, and the seismic
                // fields stay unset, so SeismicComputed remains as it was.
                if (sTop <= 0.0 && sBot <= 0.0) return;
                // minS holds the larger of the two end spacings, which is the one checked. For
                // example, top 0.10 and bottom 0.15 give 150 mm.
                double minS = Math.Max(sTop, sBot) * 1000.0;
                AmsLiveColumnSeismicTieResult sr = AmsLiveColumnServiceability.SeismicTieSpacing(new AmsLiveColumnSeismicTieInput
                {
                    LeastDimMm = lonMm,
                    LongBarDiamMm = longBarDia,
                    TieDiamMm = tieDia,
                    ProvidedSpacingMm = minS,
                    InPlasticHingeZone = true,
                    CodeNo = Globals.codeNo,
                });
                row.SeismicComputed = sr.Computed;
                row.SeismicOk = sr.Ok;
                row.SeismicMaxSpacingMm = sr.MaxSpacingMm;
            }
            catch
            {
            }
        }

        public int GetDesignPatternOrCombination()
        {
            if (IsEnvelopeModeSelected) return 3;
            if (radioButton7 != null && radioButton7.Checked) return 1;
            // Codes: 3 is the envelope, 1 is the load pattern (radioButton7), and anything else is
            // 2, the load combination.
            return 2;
        }

        public int GetSelectedLoadPatternIndex()
        {
            // Both index getters return 0-based indices, or -1 when the combo box is absent or
            // nothing is selected.
            return comboBox1 != null ? comboBox1.SelectedIndex : -1;
        }

        public int GetSelectedLoadCombinationIndex()
        {
            return comboBox2 != null ? comboBox2.SelectedIndex : -1;
        }

        private void CommitDesignLoadSnapshotOnColumnSave()
        {
            if (selectedAamood < 1) return;
            // The snapshot is written only if a capture is still pending; the pending flag is
            // cleared even if writing throws.
            if (!_desPendingCommit || !HasLastDesignSnapshot) return;
            try { PersistLastDesignSnapshotToAamood(); }
            catch { }
            _desPendingCommit = false;
        }

        public void CaptureLastDesignLoadSnapshot()
        {
            // While ApplyLastDesignSnapshotToUi is changing radios and combo boxes, any capture
            // those changes trigger returns here, so the stored snapshot is not overwritten with
            // half-applied UI state.
            if (_applyingDesignSnapshotUi) return;
            int mode = GetDesignPatternOrCombination();
            LastDesignPatternOrCombination = mode;
            LastDesignLoadCaseIndex0 = GetSelectedLoadPatternIndex();
            LastDesignLoadComboIndex0 = GetSelectedLoadCombinationIndex();

            try
            {
                if (mode == 1)
                {
                    LastDesignModeLabel = "Load case / pattern";
                    // Stored indices are 0-based and the load store is 1-based. For example, index
                    // 0 looks up case 1, and if that case has neither a name nor a pattern, the
                    // name becomes "LC1".
                    int no = LastDesignLoadCaseIndex0 + 1;
                    string name = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(no).Name;
                    if (string.IsNullOrEmpty(name)) name = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(no).AnyLoadPattern;
                    LastDesignLoadName = string.IsNullOrEmpty(name) ? ("LC" + no) : name;
                    LastDesignLoadFormula = LastDesignLoadName;
                }
                else if (mode == 3)
                {
                    LastDesignModeLabel = "Envelope (selected combinations)";
                    int nCombo = FrameConcreteDesignModel.SelectedDesignCombinationIndices().Length;
                    LastDesignLoadName = "Envelope · " + nCombo + " combination(s)";
                    LastDesignLoadFormula = "max/min over selected design combinations";
                }
                else
                {
                    LastDesignModeLabel = "Load combination";
                    int comboNo = LastDesignLoadComboIndex0 + 1;
                    LastDesignLoadName = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(comboNo).Name ?? ("C" + comboNo);
                    LastDesignLoadFormula = BeamGoverningLoadScan.FormatComboFormula(comboNo);
                }
            }
            catch
            {
                // A failed lookup keeps any name already captured and only uses a dash when the
                // name is empty.
                if (string.IsNullOrEmpty(LastDesignLoadName)) LastDesignLoadName = "—";
            }

            // The snapshot is marked available and pending even when the name lookup failed, so
            // the next column save still commits it.
            HasLastDesignSnapshot = true;
            _desPendingCommit = true;

            try
            {
                // The global mirror has no envelope code, so envelope maps to 2. Only the index
                // that matches the mode is copied; in envelope mode neither index is copied.
                Myglobals.PatternOrCompinationR = mode == 3 ? 2 : mode;
                if (mode == 1)
                    Myglobals.SelectedLoadPatternR = LastDesignLoadCaseIndex0;
                else if (mode == 2)
                    Myglobals.SelectedLoadCompinationR = LastDesignLoadComboIndex0;
            }
            catch { }
        }

        private void PersistLastDesignSnapshotToAamood()
        {
            if (F == null || selectedAamood < 1) return;
            AamoodElements am = F.AamoodElement[selectedAamood];
            if (am == null) return;
            // A mode below 1 means nothing has been captured or restored, so the group's stored
            // fields are left untouched.
            if (LastDesignPatternOrCombination < 1) return;
            am.DesignLoadMode = LastDesignPatternOrCombination;
            am.DesignLoadCaseIndex0 = LastDesignLoadCaseIndex0;
            am.DesignLoadComboIndex0 = LastDesignLoadComboIndex0;
            am.DesignLoadName = LastDesignLoadName ?? "";
            am.DesignLoadFormula = LastDesignLoadFormula ?? "";
            am.DesignModeLabel = LastDesignModeLabel ?? "";
        }

        public void PersistLastDesignSnapshotToAamoodPublic()
        {
            // Both branches write whenever a snapshot exists; the only difference is that a
            // pending snapshot also has its pending flag cleared.
            if (_desPendingCommit && HasLastDesignSnapshot)
            {
                PersistLastDesignSnapshotToAamood();
                _desPendingCommit = false;
            }
            else if (HasLastDesignSnapshot && !_desPendingCommit)
            {
                PersistLastDesignSnapshotToAamood();
            }
        }

        private void RestoreLastDesignSnapshotFromAamood()
        {
            // Both flags are cleared first, so a group with no stored mode does not inherit the
            // previous group's snapshot. A restored snapshot is never pending, because it already
            // matches what is stored.
            HasLastDesignSnapshot = false;
            _desPendingCommit = false;
            if (F == null || selectedAamood < 1) return;
            AamoodElements am = F.AamoodElement[selectedAamood];
            if (am == null || am.DesignLoadMode < 1) return;
            LastDesignPatternOrCombination = am.DesignLoadMode;
            LastDesignLoadCaseIndex0 = am.DesignLoadCaseIndex0;
            LastDesignLoadComboIndex0 = am.DesignLoadComboIndex0;
            LastDesignLoadName = am.DesignLoadName ?? "";
            LastDesignLoadFormula = am.DesignLoadFormula ?? "";
            LastDesignModeLabel = am.DesignModeLabel ?? "";
            HasLastDesignSnapshot = true;
        }

        private void ApplyLastDesignSnapshotToUi()
        {
            if (!HasLastDesignSnapshot || LastDesignPatternOrCombination < 1) return;
            try { EnsureSummaryTabUi(); } catch { }
            try { EnsureDetailingDesignModeChrome(); } catch { }
            // The guard is set after the chrome setup and reset in finally, so selection-change
            // handlers cannot recapture the snapshot while it is applied, even if a step throws.
            _applyingDesignSnapshotUi = true;
            try
            {
                int mode = LastDesignPatternOrCombination;
                if (mode == 1)
                {
                    if (radioButton7 != null) radioButton7.Checked = true;
                    if (comboBox1 != null)
                    {
                        comboBox1.Visible = true;
                        if (comboBox1.Items.Count > 0)
                        {
                            int idx = LastDesignLoadCaseIndex0;
                            if (idx < 0) idx = 0;
                            // Stored indices are clamped to the current list. For example, index 7
                            // with 5 items selects 4, and a negative index selects 0. The global
                            // mirror still receives the unclamped stored index.
                            if (idx >= comboBox1.Items.Count) idx = comboBox1.Items.Count - 1;
                            comboBox1.SelectedIndex = idx;
                        }
                    }
                    if (comboBox2 != null) comboBox2.Visible = false;
                    PatternOrCompination = 1;
                    Myglobals.PatternOrCompinationR = 1;
                    Myglobals.SelectedLoadPatternR = LastDesignLoadCaseIndex0;
                }
                else if (mode == 3)
                {
                    if (_radioEnvelope != null) _radioEnvelope.Checked = true;
                    if (comboBox1 != null) comboBox1.Visible = false;
                    if (comboBox2 != null) comboBox2.Visible = false;
                    // Envelope mode only hides both combo boxes and leaves the global pattern and
                    // combination mirrors as they were.
                    PatternOrCompination = 3;
                }
                else
                {
                    if (radioButton8 != null) radioButton8.Checked = true;
                    if (comboBox1 != null) comboBox1.Visible = false;
                    if (comboBox2 != null)
                    {
                        comboBox2.Visible = true;
                        if (comboBox2.Items.Count > 0)
                        {
                            int idx = LastDesignLoadComboIndex0;
                            if (idx < 0) idx = 0;
                            if (idx >= comboBox2.Items.Count) idx = comboBox2.Items.Count - 1;
                            comboBox2.SelectedIndex = idx;
                        }
                    }
                    PatternOrCompination = 2;
                    Myglobals.PatternOrCompinationR = 2;
                    Myglobals.SelectedLoadCompinationR = LastDesignLoadComboIndex0;
                }
                try { LayoutDetailingDesignModeChrome(); } catch { }
            }
            finally
            {
                _applyingDesignSnapshotUi = false;
            }
        }

        /// <summary>
        /// Holds one plotted series: its title and colour, the Up and Dn value arrays, their
        /// largest magnitude for scaling, and a sign multiplier that defaults to 1 so values are
        /// used as given.
        /// </summary>
        private sealed class ColumnDiagramSlot
        {
            public string Title;
            public Color Color;
            public double[] Up;
            public double[] Dn;
            public double MaxAbs;
            public int SignFlip = 1;
        }
    }
}
