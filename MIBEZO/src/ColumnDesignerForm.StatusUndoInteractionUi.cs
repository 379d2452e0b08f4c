/*
 * Keeps a bottom status strip summarising per-story design checks, gives undo/redo by storing the
 * selected column's section and bar arrays as byte snapshots, and builds the interaction-diagram
 * tab once. UpdateDesignStatusBar evaluates every story through ColumnDesignChecks, tints the grid
 * rows, then writes counts and a verdict. PushUndoSnapshot serialises the arrays as UTF-8 text
 * lines into _undoHistory. ApplySelectedUndoSnapshot reads the selected entry back, refills the
 * table, redraws and refreshes the status, while _restoringUndo blocks new pushes. All user-facing
 * text follows Myglobals.TheLanguage: 1 gives Arabic, 2 gives Russian, and any other value gives
 * English.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {
        // Undo/redo + design-status bar (column designer).
        private void EnsureDesignStatusStrip()
        {
            // Creates the strip only once; every later call reuses the same strip and labels.
            if (_designStatusStrip != null) return;

            _designStatusStrip = new System.Windows.Forms.StatusStrip();
            _designStatusStrip.Name = "columnDesignStatusStrip";
            _designStatusStrip.SizingGrip = false;

            // Spring lets this label take all width left over, which pushes the verdict label to
            // the right edge.
            _designStatusLabel = new System.Windows.Forms.ToolStripStatusLabel
            {
                Name = "columnDesignStatusLabel",
                Spring = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Text = ""
            };

            // Short verdict label, set off from the summary by an etched border on its left side.
            _designCheckLabel = new System.Windows.Forms.ToolStripStatusLabel
            {
                Name = "columnDesignCheckLabel",
                AutoSize = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleRight,
                BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left,
                BorderStyle = System.Windows.Forms.Border3DStyle.Etched,
                Text = ""
            };

            _designStatusStrip.Items.Add(_designStatusLabel);
            _designStatusStrip.Items.Add(_designCheckLabel);

            this.Controls.Add(_designStatusStrip);
            _designStatusStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            // Raises the strip in z-order so other controls on the form don't cover it.
            _designStatusStrip.BringToFront();
        }

        /// <summary>
        /// Called after any design change; it builds the strip on demand, so callers need no setup
        /// step.
        /// </summary>
        public void UpdateDesignStatusBar()
        {
            EnsureDesignStatusStrip();
            if (_designStatusLabel == null) return;

            // A design counts only when a column is selected and ReinforcementAmount has at least
            // two slots, because the per-story arrays here are indexed from 1.
            bool hasDesign =
                selectedAamood != 0 &&
                ReinforcementAmount != null &&
                ReinforcementAmount.Length >= 2;

            // With no design, both labels are blanked rather than left showing a previous column's
            // results.
            if (!hasDesign)
            {
                _designStatusLabel.Text = "";
                if (_designCheckLabel != null) _designCheckLabel.Text = "";
                return;
            }

            // Row colours are applied from the same result array used for the counts, so the grid
            // and the status text always agree.
            var all = ColumnDesignChecks.EvaluateAll(this);
            int fail = ColumnDesignChecks.CountFailedStories(all);
            ApplyStoryCheckRowColors(all);
            int total = all.Length;
            // Passed stories are derived as total minus failed; for example 5 results with 2
            // failures shows OK 3.
            int ok = total - fail;
            int nCirc = CountCircularStories();
            // The circular tail appears only when at least one story has a circular section;
            // otherwise it is an empty string.
            string circTail = nCirc > 0
                ? (Myglobals.TheLanguage == 1
                    ? "  |  دائري " + nCirc.ToString()
                    : Myglobals.TheLanguage == 2
                        ? "  |  Круглые " + nCirc
                        : "  |  Circular " + nCirc)
                : "";
            // The seismic tail is always added: "OK" when no tie or Ash failure exists, otherwise
            // both counts, e.g. 1 tie failure and 0 Ash failures gives "s=1 Ash=0".
            int nSeisTie = CountSeismicTieFails(all);
            int nSeisAsh = CountSeismicAshFails(all);
            string seisTail;
            if (Myglobals.TheLanguage == 1)
                seisTail = (nSeisTie == 0 && nSeisAsh == 0)
                    ? "  |  زلازل OK"
                    : "  |  زلازل s=" + nSeisTie + " Ash=" + nSeisAsh;
            else if (Myglobals.TheLanguage == 2)
                seisTail = (nSeisTie == 0 && nSeisAsh == 0)
                    ? "  |  сейсм. OK"
                    : "  |  сейсм. s=" + nSeisTie + " Ash=" + nSeisAsh;
            else
                seisTail = (nSeisTie == 0 && nSeisAsh == 0)
                    ? "  |  seis OK"
                    : "  |  seis s=" + nSeisTie + " Ash=" + nSeisAsh;
            // InvariantCulture keeps the number formatting the same whatever locale the machine
            // uses.
            if (Myglobals.TheLanguage == 1)
            {
                _designStatusLabel.Text = string.Format(CultureInfo.InvariantCulture,
                    "طوابق {0}  |  مقبول {1}  |  فاشل {2}{3}{4}", total, ok, fail, circTail, seisTail);
            }
            else if (Myglobals.TheLanguage == 2)
            {
                _designStatusLabel.Text = string.Format(CultureInfo.InvariantCulture,
                    "Этажи {0}  |  OK {1}  |  Ошибки {2}{3}{4}", total, ok, fail, circTail, seisTail);
            }
            else
            {
                _designStatusLabel.Text = string.Format(CultureInfo.InvariantCulture,
                    "Stories {0}  |  OK {1}  |  Failed {2}{3}{4}", total, ok, fail, circTail, seisTail);
            }

            if (_designCheckLabel != null)
            {
                // Stops at the first result flagged SectionKeptFail; only its presence matters,
                // not how many there are.
                bool anyKeptSectionFail = false;
                if (all != null)
                {
                    for (int ik = 0; ik < all.Length; ik++)
                    {
                        if (all[ik] != null &&
                            (all[ik].Flags & ColumnDesignCheckFlags.SectionKeptFail) != 0)
                        {
                            anyKeptSectionFail = true;
                            break;
                        }
                    }
                }
                // Precedence: no failures gives a green OK; otherwise a kept-section failure gives
                // the more specific message; any other failure gives a generic Fail.
                if (fail == 0)
                {
                    _designCheckLabel.Text =
                        Myglobals.TheLanguage == 1 ? "مقبول"
                        : (Myglobals.TheLanguage == 2 ? "OK" : "OK");
                    _designCheckLabel.ForeColor = System.Drawing.Color.DarkGreen;
                }
                else if (anyKeptSectionFail)
                {
                    _designCheckLabel.Text =
                        Myglobals.TheLanguage == 1 ? "المقطع غير محقق"
                        : (Myglobals.TheLanguage == 2 ? "сечение не удовлетворяет" : "Section not satisfied");
                    _designCheckLabel.ForeColor = System.Drawing.Color.DarkRed;
                }
                else
                {
                    _designCheckLabel.Text =
                        Myglobals.TheLanguage == 1 ? "فشل"
                        : (Myglobals.TheLanguage == 2 ? "Ошибка" : "Fail");
                    _designCheckLabel.ForeColor = System.Drawing.Color.DarkRed;
                }
            }
        }

        /// <summary>
        /// Counts stories whose section is circular. Rows are visited from SpanNumber down to 1,
        /// e.g. SpanNumber 3 with SpanSec of length 4 checks rows 3, 2, 1. The bound on
        /// SpanSec.Length skips rows the array can't hold.
        /// </summary>
        private int CountCircularStories()
        {
            // No selected column or missing arrays means nothing can be counted.
            if (selectedAamood < 1 || SpanSec == null || storyOrder == null) return 0;
            int count = 0;
            try
            {
                var mainForm = F;
                int SpanNumber = mainForm.AamoodElement[selectedAamood].SpanNumber;
                for (int n = 1; n <= SpanNumber && n < SpanSec.Length; n++)
                {
                    int row = SpanNumber - n + 1;
                    if (row < 1 || row >= SpanSec.Length) continue;
                    if (ColumnCircularDesign.IsCircularSection(SpanSec[row])) count++;
                }
            }
            catch { return 0; }
            return count;
        }

        /// <summary>
        /// Counts results flagged SeismicTieFail; null entries are skipped, and a null array gives
        /// 0.
        /// </summary>
        private static int CountSeismicTieFails(ColumnDesignCheckResult[] all)
        {
            if (all == null) return 0;
            int c = 0;
            for (int i = 0; i < all.Length; i++)
                if (all[i] != null && (all[i].Flags & ColumnDesignCheckFlags.SeismicTieFail) != 0)
                    c++;
            return c;
        }

        /// <summary>
        /// Same counting as the tie check, but for the SeismicAshFail flag.
        /// </summary>
        private static int CountSeismicAshFails(ColumnDesignCheckResult[] all)
        {
            if (all == null) return 0;
            int c = 0;
            for (int i = 0; i < all.Length; i++)
                if (all[i] != null && (all[i].Flags & ColumnDesignCheckFlags.SeismicAshFail) != 0)
                    c++;
            return c;
        }

        /// <summary>
        /// Row n of SpansData1 takes its colour from result n. Passed or null results reset the
        /// colour, interaction or kept-section failures get MistyRose, and any other failure gets
        /// LightGoldenrodYellow.
        /// </summary>
        private void ApplyStoryCheckRowColors(ColumnDesignCheckResult[] all)
        {
            if (SpansData1 == null || all == null) return;
            try
            {
                // Stops at whichever is shorter, the results or the grid rows, so neither is
                // indexed past its end.
                for (int n = 0; n < all.Length && n < SpansData1.Rows.Count; n++)
                {
                    var row = SpansData1.Rows[n];
                    if (all[n] == null || all[n].Passed)
                        row.DefaultCellStyle.BackColor = System.Drawing.Color.Empty;
                    else if ((all[n].Flags &
                              (ColumnDesignCheckFlags.InteractionFail | ColumnDesignCheckFlags.SectionKeptFail)) != 0)
                        row.DefaultCellStyle.BackColor = System.Drawing.Color.MistyRose;
                    else
                        row.DefaultCellStyle.BackColor = System.Drawing.Color.LightGoldenrodYellow;
                }
            }
            catch { }
        }

        /// <summary>
        /// Button 24 is undo and button 25 is redo; both mirror what _undoHistory can currently do.
        /// </summary>
        private void UpdateUndoRedoButtons()
        {
            if (toolStripButton24 != null)
                toolStripButton24.Enabled = _undoHistory.CanUndo;
            if (toolStripButton25 != null)
                toolStripButton25.Enabled = _undoHistory.CanRedo;
        }

        private void PushUndoSnapshot()
        {
            // Skipped while a snapshot is being applied, so restoring adds no new entry. Also
            // skipped when no column is selected.
            if (_restoringUndo || selectedAamood == 0) return;
            try
            {
                // The snapshot is taken of the current design; any failure in capturing or pushing
                // it is ignored.
                _undoHistory.Push(CaptureDesignSnapshot());
                UpdateUndoRedoButtons();
            }
            catch { }
        }

        /// <summary>
        /// No BOM is written, and the reader uses the same encoding, so the text round-trips
        /// exactly.
        /// </summary>
        private byte[] CaptureDesignSnapshot()
        {
            using (var ms = new MemoryStream())
            using (var sw = new StreamWriter(ms, new UTF8Encoding(false)))
            {
                WriteDesignSnapshot(sw);
                // StreamWriter buffers its output, so Flush must run before ToArray or the last
                // lines would be missing.
                sw.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Layout: SpanNumber, then Styled, then 15 lines per story for n = 1..SpanNumber, in fixed
        /// field order. SpanNumber 2 gives 2 + 30 = 32 lines. Arrays that are missing or too short
        /// write 0.
        /// </summary>
        private void WriteDesignSnapshot(StreamWriter sw)
        {
            int SpanNumber = 0;
            // If the element lookup throws, SpanNumber stays 0 and only the two header lines are
            // written.
            try
            {
                if (selectedAamood > 0)
                    SpanNumber = F.AamoodElement[selectedAamood].SpanNumber;
            }
            catch { }

            sw.WriteLine(SpanNumber);
            // Styled is stored so that undo restores it together with the arrays; 0 is written
            // when no column is selected.
            sw.WriteLine(selectedAamood > 0
                ? F.AamoodElement[selectedAamood].Styled
                : 0);

            for (int n = 1; n <= SpanNumber; n++)
            {
                // Doubles use InvariantCulture so the decimal separator matches what
                // ReadDesignSnapshot parses.
                sw.WriteLine((WidthSec != null && n < WidthSec.Length ? WidthSec[n] : 0d).ToString(CultureInfo.InvariantCulture));
                sw.WriteLine((HeightSec != null && n < HeightSec.Length ? HeightSec[n] : 0d).ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(ReinforcementNumber != null && n < ReinforcementNumber.Length ? ReinforcementNumber[n] : 0);
                sw.WriteLine(ReinforcementDiameter != null && n < ReinforcementDiameter.Length ? ReinforcementDiameter[n] : 0);
                sw.WriteLine((ReinforcementAmount != null && n < ReinforcementAmount.Length ? ReinforcementAmount[n] : 0d).ToString(CultureInfo.InvariantCulture));
                sw.WriteLine((ReinforcementRatio != null && n < ReinforcementRatio.Length ? ReinforcementRatio[n] : 0d).ToString(CultureInfo.InvariantCulture));
                sw.WriteLine((ReinforcementDistance != null && n < ReinforcementDistance.Length ? ReinforcementDistance[n] : 0d).ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(AsawerNumber != null && n < AsawerNumber.Length ? AsawerNumber[n] : 0);
                sw.WriteLine(AsawerDiameter != null && n < AsawerDiameter.Length ? AsawerDiameter[n] : 0);
                sw.WriteLine((AsawerDisTop != null && n < AsawerDisTop.Length ? AsawerDisTop[n] : 0d).ToString(CultureInfo.InvariantCulture));
                sw.WriteLine((AsawerDisMiddle != null && n < AsawerDisMiddle.Length ? AsawerDisMiddle[n] : 0d).ToString(CultureInfo.InvariantCulture));
                sw.WriteLine((AsawerDisBottom != null && n < AsawerDisBottom.Length ? AsawerDisBottom[n] : 0d).ToString(CultureInfo.InvariantCulture));
                sw.WriteLine((AsawerSTop != null && n < AsawerSTop.Length ? AsawerSTop[n] : 0d).ToString(CultureInfo.InvariantCulture));
                sw.WriteLine((AsawerSMiddle != null && n < AsawerSMiddle.Length ? AsawerSMiddle[n] : 0d).ToString(CultureInfo.InvariantCulture));
                sw.WriteLine((AsawerSBottom != null && n < AsawerSBottom.Length ? AsawerSBottom[n] : 0d).ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Must read fields in exactly the order WriteDesignSnapshot writes them; adding a field to
        /// one side only shifts every later line. Parse errors are not caught here and reach
        /// ApplySelectedUndoSnapshot.
        /// </summary>
        private void ReadDesignSnapshot(StreamReader sr)
        {
            int SpanNumber = Convert.ToInt32(sr.ReadLine());
            int Styled = Convert.ToInt32(sr.ReadLine());
            // Styled is written back to the element only when a column is selected.
            if (selectedAamood > 0)
                F.AamoodElement[selectedAamood].Styled = Styled;

            // Grows the arrays before they are written to, so indices 1..SpanNumber are valid.
            EnsureDesignArrays(SpanNumber);

            for (int n = 1; n <= SpanNumber; n++)
            {
                WidthSec[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
                HeightSec[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
                ReinforcementNumber[n] = Convert.ToInt32(sr.ReadLine());
                ReinforcementDiameter[n] = Convert.ToInt32(sr.ReadLine());
                ReinforcementAmount[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
                ReinforcementRatio[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
                ReinforcementDistance[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
                AsawerNumber[n] = Convert.ToInt32(sr.ReadLine());
                AsawerDiameter[n] = Convert.ToInt32(sr.ReadLine());
                AsawerDisTop[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
                AsawerDisMiddle[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
                AsawerDisBottom[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
                AsawerSTop[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
                AsawerSMiddle[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
                AsawerSBottom[n] = Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
            }

            // Called only after every array has been loaded from the snapshot.
            overlystyle();
        }

        /// <summary>
        /// WidthSec and HeightSec are reallocated only when missing or shorter than n + 2; e.g. n =
        /// 3 needs length 5. A reallocated array starts at zeros, while a large enough array keeps
        /// its contents.
        /// </summary>
        private void EnsureDesignArrays(int n)
        {
            if (WidthSec == null || WidthSec.Length < n + 2) WidthSec = new double[n + 2];
            if (HeightSec == null || HeightSec.Length < n + 2) HeightSec = new double[n + 2];
            EnsureSpanReinforcementCapacity(n);
            EnsureSectionBarCapacity(n, 4);
        }

        private void ApplySelectedUndoSnapshot()
        {
            byte[] bytes;
            // Does nothing when the history has no selected entry or that entry holds no bytes.
            if (!_undoHistory.TryGetSelected(out bytes) || bytes == null) return;

            // The flag stays set for the whole restore so that PushUndoSnapshot ignores any pushes
            // made while it runs.
            _restoringUndo = true;
            try
            {
                using (var ms = new MemoryStream(bytes))
                using (var sr = new StreamReader(ms, new UTF8Encoding(false)))
                    ReadDesignSnapshot(sr);

                FillInTable();
                // Clearing the user-adjusted flag lets the fitted render that follows recentre the
                // detailing view for the restored section.
                _detailingViewUserAdjusted = false;
                RenderDetailing2dFitted(true);
                UpdateDesignStatusBar();
                // A restore counts as an edit, so the file is marked changed.
                TheFileIsChanged = 1;
            }
            finally
            {
                _restoringUndo = false;
                UpdateUndoRedoButtons();
            }
        }

        private void PerformUndo()
        {
            // The cursor moves first; the snapshot is applied only if the move succeeded.
            if (!_undoHistory.MoveToPrevious()) return;
            ApplySelectedUndoSnapshot();
        }

        private void PerformRedo()
        {
            // Mirrors PerformUndo but moves forward in the history.
            if (!_undoHistory.MoveToNext()) return;
            ApplySelectedUndoSnapshot();
        }

        private void toolStripButton24_Click(object sender, System.EventArgs e)
        {
            PerformUndo();
        }

        private void toolStripButton25_Click(object sender, System.EventArgs e)
        {
            PerformRedo();
        }

        /// <summary>
        /// _pmUiBuilt is set at once, so the tab is built at most once even if a later step throws.
        /// Nothing is built while tabControl1 is null.
        /// </summary>
        private void EnsureInteractionTabUi()
        {
            if (_pmUiBuilt || tabControl1 == null) return;
            _pmUiBuilt = true;

            _tabInteraction = new TabPage
            {
                Name = "tabPageInteraction"
            };
            LocalizeInteractionTabTitle();

            var toolbar = new Panel
            {
                Dock = DockStyle.Top,
                Height = 58,
                Padding = new Padding(4, 2, 4, 2)
            };

            var flow = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                AutoScroll = true,
                Padding = new Padding(0),
                Margin = new Padding(0)
            };

            _comboPmStory = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 120,
                Margin = new Padding(2, 4, 6, 2)
            };
            // The combo index is 0-based and stories are 1-based, so index 0 selects story 1. With
            // no selection, the old story is kept but the diagram still refreshes.
            _comboPmStory.SelectedIndexChanged += (s, e) =>
            {
                if (_comboPmStory.SelectedIndex >= 0)
                    _pmSelectedStory = _comboPmStory.SelectedIndex + 1;
                RefreshInteractionDiagram();
            };

            var grpStep = new GroupBox
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(4, 0, 4, 0),
                Margin = new Padding(2, 0, 4, 0),
                Height = 42
            };
            var stepFlow = new FlowLayoutPanel
            {
                AutoSize = true,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Dock = DockStyle.Fill,
                Padding = new Padding(0),
                Margin = new Padding(0)
            };
            _radioPmWithPhi = new RadioButton
            {
                Checked = true,
                AutoSize = true,
                Margin = new Padding(2, 2, 4, 0)
            };
            _radioPmNoPhi = new RadioButton
            {
                AutoSize = true,
                Margin = new Padding(2, 2, 2, 0)
            };
            // Switching radios fires CheckedChanged on both buttons; the Checked guard makes only
            // the newly checked one redraw.
            _radioPmWithPhi.CheckedChanged += (s, e) =>
            {
                if (_radioPmWithPhi.Checked) RefreshInteractionDiagram();
            };
            _radioPmNoPhi.CheckedChanged += (s, e) =>
            {
                if (_radioPmNoPhi.Checked) RefreshInteractionDiagram();
            };
            stepFlow.Controls.Add(_radioPmWithPhi);
            stepFlow.Controls.Add(_radioPmNoPhi);
            grpStep.Controls.Add(stepFlow);

            var grpDemand = new GroupBox
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(4, 0, 4, 0),
                Margin = new Padding(2, 0, 4, 0),
                Height = 42
            };
            var demandFlow = new FlowLayoutPanel
            {
                AutoSize = true,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Dock = DockStyle.Fill,
                Padding = new Padding(0),
                Margin = new Padding(0)
            };
            _radioPmDemandTop = new RadioButton
            {
                Checked = true,
                AutoSize = true,
                Margin = new Padding(2, 2, 4, 0)
            };
            _radioPmDemandBot = new RadioButton
            {
                AutoSize = true,
                Margin = new Padding(2, 2, 2, 0)
            };
            // Same single-redraw guard for the top/bottom demand choice.
            _radioPmDemandTop.CheckedChanged += (s, e) =>
            {
                if (_radioPmDemandTop.Checked) RefreshInteractionDiagram();
            };
            _radioPmDemandBot.CheckedChanged += (s, e) =>
            {
                if (_radioPmDemandBot.Checked) RefreshInteractionDiagram();
            };
            demandFlow.Controls.Add(_radioPmDemandTop);
            demandFlow.Controls.Add(_radioPmDemandBot);
            grpDemand.Controls.Add(demandFlow);

            _buttonPmRefresh = new Button
            {
                Width = 64,
                Height = 26,
                Margin = new Padding(2, 6, 4, 2),
                FlatStyle = FlatStyle.System
            };
            _buttonPmRefresh.Click += (s, e) => RefreshInteractionDiagram();

            var rotFlow = new FlowLayoutPanel
            {
                AutoSize = true,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Margin = new Padding(2, 4, 6, 2),
                Padding = new Padding(0)
            };
            _buttonPmRotLeft = new Button
            {
                Width = 26,
                Height = 26,
                Text = "◀",
                Margin = new Padding(0, 0, 1, 0),
                FlatStyle = FlatStyle.System
            };
            _buttonPmRotRight = new Button
            {
                Width = 26,
                Height = 26,
                Text = "▶",
                Margin = new Padding(0, 0, 1, 0),
                FlatStyle = FlatStyle.System
            };
            _buttonPmRotUp = new Button
            {
                Width = 26,
                Height = 26,
                Text = "▲",
                Margin = new Padding(0, 0, 1, 0),
                FlatStyle = FlatStyle.System
            };
            _buttonPmRotDown = new Button
            {
                Width = 26,
                Height = 26,
                Text = "▼",
                Margin = new Padding(0),
                FlatStyle = FlatStyle.System
            };
            // Each click shifts the view by 15 horizontally or 10 vertically; the offsets add up
            // with no limit.
            _buttonPmRotLeft.Click += (s, e) => { _pmViewDx -= 15.0; RefreshInteractionDiagram(); };
            _buttonPmRotRight.Click += (s, e) => { _pmViewDx += 15.0; RefreshInteractionDiagram(); };
            _buttonPmRotUp.Click += (s, e) => { _pmViewDy += 10.0; RefreshInteractionDiagram(); };
            _buttonPmRotDown.Click += (s, e) => { _pmViewDy -= 10.0; RefreshInteractionDiagram(); };
            rotFlow.Controls.Add(_buttonPmRotLeft);
            rotFlow.Controls.Add(_buttonPmRotRight);
            rotFlow.Controls.Add(_buttonPmRotUp);
            rotFlow.Controls.Add(_buttonPmRotDown);

            // Stored in fields so that LocalizeInteractionChrome can set the group titles, which
            // is why this comes before that call.
            _grpPmPhi = grpStep;
            _grpPmDemand = grpDemand;
            LocalizeInteractionChrome();

            flow.Controls.Add(_comboPmStory);
            flow.Controls.Add(grpStep);
            flow.Controls.Add(grpDemand);
            flow.Controls.Add(_buttonPmRefresh);
            flow.Controls.Add(rotFlow);
            toolbar.Controls.Add(flow);

            // Vertical orientation places the 2D and 3D panels side by side.
            _splitPm = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Vertical,
                Panel1MinSize = 80,
                Panel2MinSize = 80
            };
            // Recentres the splitter only when it drifts more than a fifth of the width from the
            // middle. For width 1000, half is 500, and it resets below 300 or above 700. Setting
            // SplitterDistance can throw if it conflicts with the minimum sizes.
            _splitPm.Resize += (s, e) =>
            {
                try
                {
                    if (_splitPm.Width > 200)
                    {
                        int half = _splitPm.Width / 2;
                        if (Math.Abs(_splitPm.SplitterDistance - half) > _splitPm.Width / 5)
                            _splitPm.SplitterDistance = half;
                    }
                }
                catch { }
            };

            _labelPm2d = new Label
            {
                Dock = DockStyle.Top,
                Height = 20,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new Padding(4, 0, 0, 0),
                BackColor = System.Drawing.Color.FromArgb(236, 242, 248)
            };
            _labelPm3d = new Label
            {
                Dock = DockStyle.Top,
                Height = 20,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new Padding(4, 0, 0, 0),
                BackColor = System.Drawing.Color.FromArgb(236, 242, 248)
            };
            LocalizePmPanelTitles();

            var info = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 24,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                AutoScroll = false,
                Padding = new Padding(4, 2, 4, 0),
                Margin = new Padding(0),
                BackColor = System.Drawing.Color.FromArgb(245, 245, 245)
            };
            _labelPmUtil = new Label
            {
                AutoSize = true,
                Margin = new Padding(0, 2, 6, 0),
                Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Bold)
            };
            _labelPmInfo = new Label
            {
                AutoSize = true,
                Margin = new Padding(0, 4, 0, 0),
                ForeColor = System.Drawing.Color.Black
            };
            info.Controls.Add(_labelPmUtil);
            info.Controls.Add(_labelPmInfo);

            _picturePm = new PictureBox
            {
                Dock = DockStyle.Fill,
                BackColor = System.Drawing.Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                SizeMode = PictureBoxSizeMode.Zoom
            };
            _picturePm3d = new PictureBox
            {
                Dock = DockStyle.Fill,
                BackColor = System.Drawing.Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                SizeMode = PictureBoxSizeMode.Zoom
            };

            // Debounces redraws: every resize restarts the 500 ms timer, so one redraw runs after
            // resizing stops, and only while this tab is shown.
            _pmResizeTimer = new System.Windows.Forms.Timer { Interval = 500 };
            _pmResizeTimer.Tick += (s, e) =>
            {
                _pmResizeTimer.Stop();
                if (_tabInteraction != null && tabControl1 != null &&
                    ReferenceEquals(tabControl1.SelectedTab, _tabInteraction))
                    RefreshInteractionDiagram();
            };
            // Resizes while another tab is selected are ignored, so hidden diagrams are not
            // redrawn.
            EventHandler onPictureResize = (s, e) =>
            {
                if (_tabInteraction == null || tabControl1 == null ||
                    !ReferenceEquals(tabControl1.SelectedTab, _tabInteraction)) return;
                _pmResizeTimer.Stop();
                _pmResizeTimer.Start();
            };
            _picturePm.Resize += onPictureResize;
            _picturePm3d.Resize += onPictureResize;

            // Panel1 = 2D P–M, Panel2 = 3D P–M2–M3
            _splitPm.Panel1.Controls.Add(_picturePm);
            // The Fill picture is added first and the Top label second, so WinForms docks the
            // label first and the picture fills the space below it.
            _splitPm.Panel1.Controls.Add(_labelPm2d);
            _splitPm.Panel2.Controls.Add(_picturePm3d);
            _splitPm.Panel2.Controls.Add(_labelPm3d);

            // Added in Fill, info, toolbar order, so the toolbar docks topmost, the info bar sits
            // under it, and the split fills what remains.
            _tabInteraction.Controls.Add(_splitPm);
            _tabInteraction.Controls.Add(info);
            _tabInteraction.Controls.Add(toolbar);

            // The check stops the page from being added twice.
            if (!tabControl1.TabPages.Contains(_tabInteraction))
                tabControl1.TabPages.Add(_tabInteraction);

            // Subscribed once, because the _pmUiBuilt guard stops the method from running again.
            tabControl1.SelectedIndexChanged += tabControl1_SelectedIndexChanged_Interaction;
        }

        private void LocalizeInteractionTabTitle()
        {
            // The title is set only once the page exists.
            if (_tabInteraction == null) return;
            if (Myglobals.TheLanguage == 1)
                _tabInteraction.Text = "مخطط الترابط";
            else if (Myglobals.TheLanguage == 2)
                _tabInteraction.Text = "Диаграмма взаимодействия";
            else
                _tabInteraction.Text = "Interaction";
        }

        /// <summary>
        /// Both labels are null-checked, so this is safe to call before or after the tab is built.
        /// </summary>
        private void LocalizePmPanelTitles()
        {
            if (_labelPm2d != null)
            {
                _labelPm2d.Text = Myglobals.TheLanguage == 1
                    ? "مخطط P–M (ثنائي)"
                    : (Myglobals.TheLanguage == 2 ? "Диаграмма P–M (2D)" : "P–M diagram (2D)");
            }
            if (_labelPm3d != null)
            {
                _labelPm3d.Text = Myglobals.TheLanguage == 1
                    ? "سطح الفشل P–M2–M3 (ثلاثي)"
                    : (Myglobals.TheLanguage == 2 ? "Поверхность P–M2–M3 (3D)" : "Failure surface P–M2–M3 (3D)");
            }
        }

        private void LocalizeInteractionChrome()
        {
            // The radio buttons, refresh button and group boxes are all created before this is
            // first called, so checking one radio is enough to know the chrome exists.
            if (_radioPmWithPhi == null)
                return;

            LocalizePmPanelTitles();
            if (Myglobals.TheLanguage == 1)
            {
                // The φ group title is the same in every language.
                if (_grpPmPhi != null) _grpPmPhi.Text = "φ";
                if (_grpPmDemand != null) _grpPmDemand.Text = "الطلب";
                _radioPmWithPhi.Text = "مع";
                _radioPmNoPhi.Text = "بدون";
                _radioPmDemandTop.Text = "أعلى";
                _radioPmDemandBot.Text = "أسفل";
                _buttonPmRefresh.Text = "تحديث";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                if (_grpPmPhi != null) _grpPmPhi.Text = "φ";
                if (_grpPmDemand != null) _grpPmDemand.Text = "Спрос";
                _radioPmWithPhi.Text = "с";
                _radioPmNoPhi.Text = "без";
                _radioPmDemandTop.Text = "верх";
                _radioPmDemandBot.Text = "низ";
                _buttonPmRefresh.Text = "Обнов.";
            }
            else
            {
                if (_grpPmPhi != null) _grpPmPhi.Text = "φ";
                if (_grpPmDemand != null) _grpPmDemand.Text = "Demand";
                _radioPmWithPhi.Text = "With";
                _radioPmNoPhi.Text = "No";
                _radioPmDemandTop.Text = "Top";
                _radioPmDemandBot.Text = "Bot";
                _buttonPmRefresh.Text = "Refresh";
            }
        }
    }
}
