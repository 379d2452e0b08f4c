/*
 * Adds the detailing-only mode's workspace buttons to toolStrip1, labels them in the current
 * language, and sizes the form's controls in pixels. Each Ensure method creates its button at most
 * once and places it after the buttons that already exist, so calling them Data, Details, 3D,
 * Interaction gives that order after toolStripButton3. resizeme fits the tab control below the top
 * chrome and sizes the 2D detailing picture boxes, then relays out the data tab if it is showing.
 * ApplyEmbeddedHostLayout and HandleExternalMouseWheel let a host form trigger that layout and
 * forward the mouse wheel to whichever view is active.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Newtonsoft.Json;
using LibTessDotNet;
using Microsoft.CSharp;
using ETABSv1;
using ShadowEngine;

namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {
        /// <summary>
        /// Does nothing outside detailing-only mode or without toolStrip1. The button goes after
        /// the 3D button if it is present, otherwise after Details, otherwise after Data, and
        /// otherwise at the end of the strip.
        /// </summary>
        private void EnsureDetailingInteractionToolbarButton()
        {
            if (!DetailingOnlyMode || toolStrip1 == null) return;
            // A field that still holds a button which is no longer in the strip does not stop
            // creation: a new button is made and replaces the field reference.
            if (_toolInteraction != null && toolStrip1.Items.Contains(_toolInteraction)) return;
            // The button is created with no Text, and its DisplayStyle shows text only, so it
            // appears blank until LocalizeDetailingWorkspaceToolbarButtons runs.
            _toolInteraction = new ToolStripButton
            {
                Name = "toolStripButtonInteraction",
                DisplayStyle = ToolStripItemDisplayStyle.Text
            };
            _toolInteraction.Click += (s, e) => ActivateInteractionWorkspace();
            int insertIdx = toolStrip1.Items.Count;
            if (_toolGl3d != null && toolStrip1.Items.Contains(_toolGl3d))
                insertIdx = toolStrip1.Items.IndexOf(_toolGl3d) + 1;
            else if (_toolDetails != null && toolStrip1.Items.Contains(_toolDetails))
                insertIdx = toolStrip1.Items.IndexOf(_toolDetails) + 1;
            else if (_toolData != null && toolStrip1.Items.Contains(_toolData))
                insertIdx = toolStrip1.Items.IndexOf(_toolData) + 1;
            // Math.Min keeps the index within the 0..Count range that Insert accepts.
            toolStrip1.Items.Insert(Math.Min(insertIdx, toolStrip1.Items.Count), _toolInteraction);
        }
        /// <summary>
        /// Creates the Data button at most once and places it directly after toolStripButton3. For
        /// example, items [A, toolStripButton3, B] give index 2 and the result [A,
        /// toolStripButton3, Data, B]. If toolStripButton3 is not in the strip, the button goes
        /// first.
        /// </summary>
        private void EnsureDetailingDataToolbarButton()
        {
            if (!DetailingOnlyMode || toolStrip1 == null) return;
            if (_toolData != null && toolStrip1.Items.Contains(_toolData)) return;
            _toolData = new ToolStripButton
            {
                Name = "toolStripButtonData",
                DisplayStyle = ToolStripItemDisplayStyle.Text
            };
            _toolData.Click += (s, e) => ActivateDataWorkspace();
            int insertIdx = 0;
            for (int i = 0; i < toolStrip1.Items.Count; i++)
            {
                if (toolStrip1.Items[i] == toolStripButton3)
                {
                    insertIdx = i + 1;
                    break;
                }
            }
            toolStrip1.Items.Insert(Math.Min(insertIdx, toolStrip1.Items.Count), _toolData);
        }
        /// <summary>
        /// The Details button goes after Data when Data is in the strip, otherwise at the end. Its
        /// click opens the detailing workspace with false, while the 3D button passes true.
        /// </summary>
        private void EnsureDetailingDetailsToolbarButton()
        {
            if (!DetailingOnlyMode || toolStrip1 == null) return;
            if (_toolDetails != null && toolStrip1.Items.Contains(_toolDetails)) return;
            _toolDetails = new ToolStripButton
            {
                Name = "toolStripButtonDetails",
                DisplayStyle = ToolStripItemDisplayStyle.Text
            };
            _toolDetails.Click += (s, e) => ActivateDetailingWorkspace(false);
            int insertIdx = toolStrip1.Items.Count;
            if (_toolData != null && toolStrip1.Items.Contains(_toolData))
                insertIdx = toolStrip1.Items.IndexOf(_toolData) + 1;
            toolStrip1.Items.Insert(Math.Min(insertIdx, toolStrip1.Items.Count), _toolDetails);
        }
        /// <summary>
        /// The 3D button goes after Details, otherwise after Data, otherwise at the end, so it
        /// follows whichever of the two was created.
        /// </summary>
        private void EnsureDetailingGl3dToolbarButton()
        {
            if (!DetailingOnlyMode || toolStrip1 == null) return;
            if (_toolGl3d != null && toolStrip1.Items.Contains(_toolGl3d)) return;
            _toolGl3d = new ToolStripButton
            {
                Name = "toolStripButtonGl3d",
                DisplayStyle = ToolStripItemDisplayStyle.Text
            };
            _toolGl3d.Click += (s, e) => ActivateDetailingWorkspace(true);
            int insertIdx = toolStrip1.Items.Count;
            if (_toolDetails != null && toolStrip1.Items.Contains(_toolDetails))
                insertIdx = toolStrip1.Items.IndexOf(_toolDetails) + 1;
            else if (_toolData != null && toolStrip1.Items.Contains(_toolData))
                insertIdx = toolStrip1.Items.IndexOf(_toolData) + 1;
            toolStrip1.Items.Insert(Math.Min(insertIdx, toolStrip1.Items.Count), _toolGl3d);
        }
        /// <summary>
        /// Sets Text and ToolTipText on each workspace button that exists. TheLanguage 1 and 2
        /// select the two translated sets, and any other value gives English. Null buttons are
        /// skipped, so this is safe to call before all of them are created and can be called again
        /// later to fill in new ones. The report button is the only one whose tooltip is longer
        /// than its text.
        /// </summary>
        private void LocalizeDetailingWorkspaceToolbarButtons()
        {
            if (Myglobals.TheLanguage == 1)
            {
                if (_toolData != null)
                {
                    _toolData.Text = "البيانات";
                    _toolData.ToolTipText = _toolData.Text;
                }
                if (_toolDetails != null)
                {
                    _toolDetails.Text = "تفاصيل التسليح";
                    _toolDetails.ToolTipText = _toolDetails.Text;
                }
                if (_toolGl3d != null)
                {
                    _toolGl3d.Text = "شكل ثلاثي الأبعاد";
                    _toolGl3d.ToolTipText = _toolGl3d.Text;
                }
                if (_toolInteraction != null)
                {
                    _toolInteraction.Text = "مخطط الترابط";
                    _toolInteraction.ToolTipText = _toolInteraction.Text;
                }
                if (_toolReport != null)
                {
                    _toolReport.Text = "تقرير";
                    _toolReport.ToolTipText = "تقرير مفصل";
                }
            }
            else if (Myglobals.TheLanguage == 2)
            {
                if (_toolData != null)
                {
                    _toolData.Text = "Данные";
                    _toolData.ToolTipText = _toolData.Text;
                }
                if (_toolDetails != null)
                {
                    _toolDetails.Text = "Детали армирования";
                    _toolDetails.ToolTipText = _toolDetails.Text;
                }
                if (_toolGl3d != null)
                {
                    _toolGl3d.Text = "3D форма";
                    _toolGl3d.ToolTipText = _toolGl3d.Text;
                }
                if (_toolInteraction != null)
                {
                    _toolInteraction.Text = "Взаимодействие";
                    _toolInteraction.ToolTipText = _toolInteraction.Text;
                }
                if (_toolReport != null)
                {
                    _toolReport.Text = "Отчёт";
                    _toolReport.ToolTipText = "Подробный отчёт";
                }
            }
            else
            {
                if (_toolData != null)
                {
                    _toolData.Text = "Data";
                    _toolData.ToolTipText = _toolData.Text;
                }
                if (_toolDetails != null)
                {
                    _toolDetails.Text = "Reinforcement details";
                    _toolDetails.ToolTipText = _toolDetails.Text;
                }
                if (_toolGl3d != null)
                {
                    _toolGl3d.Text = "3D shape";
                    _toolGl3d.ToolTipText = _toolGl3d.Text;
                }
                if (_toolInteraction != null)
                {
                    _toolInteraction.Text = "Interaction";
                    _toolInteraction.ToolTipText = _toolInteraction.Text;
                }
                if (_toolReport != null)
                {
                    _toolReport.Text = "Report";
                    _toolReport.ToolTipText = "Detailed report";
                }
            }
        }
        /// <summary>
        /// Relabels all workspace buttons, not just the interaction one.
        /// </summary>
        private void LocalizeDetailingInteractionToolbarButton()
        {
            LocalizeDetailingWorkspaceToolbarButtons();
        }
        /// <summary>
        /// Relabels all workspace buttons, not just the data one.
        /// </summary>
        private void LocalizeDetailingDataToolbarButton()
        {
            LocalizeDetailingWorkspaceToolbarButtons();
        }
        /// <summary>
        /// Shows the data tab and refreshes it. Each risky step is wrapped in its own empty catch,
        /// so a failure in layout does not stop the selection, and a failure in the load
        /// calculation leaves the tab visible.
        /// </summary>
        private void ActivateDataWorkspace()
        {
            if (tabControl1 == null || tabPage1 == null) return;
            ColumnDesignerSession.Attach(this);
            // The data page can be removed from the tab control; it is put back at position 0 so
            // it stays the first tab.
            if (!tabControl1.TabPages.Contains(tabPage1))
                tabControl1.TabPages.Insert(0, tabPage1);
            // Tab headers are only shown when more than one page exists; a single page keeps them
            // hidden.
            if (DetailingOnlyMode && tabControl1.TabPages.Count > 1)
            {
                try { ShowDetailingTabHeaders(); } catch { }
            }
            tabControl1.SelectedTab = tabPage1;
            try { LayoutDataTab(); } catch { }
            try
            {
                // Loads, table and diagram are only rebuilt when selectedAamood is positive; with
                // zero or less the tab shows whatever was drawn before.
                if (selectedAamood > 0)
                {
                    CalculateLoads();
                    FillInTable();
                    DrawDiagram();
                }
            }
            catch { }
        }
        /// <summary>
        /// Lays out the data tab in pixels: the diagram and its toggle panel on the left, two input
        /// boxes, the combination and envelope grids, and the storey grid on the right.
        /// </summary>
        private void LayoutDataTab()
        {
            if (tabPage1 == null) return;
            int tw = tabPage1.ClientSize.Width;
            int th = tabPage1.ClientSize.Height;
            // Before the page has a real size, the tab control's display area is used instead, and
            // anything still under 200 px falls back to 800 x 600.
            if (tw < 80 && tabControl1 != null)
                tw = tabControl1.DisplayRectangle.Width;
            if (th < 80 && tabControl1 != null)
                th = tabControl1.DisplayRectangle.Height;
            if (tw < 200) tw = 800;
            if (th < 200) th = 600;
            int pad = 6;
            int enabledDiagrams = 1;
            try { enabledDiagrams = CountEnabledDiagrams(); }
            catch { enabledDiagrams = 1; }
            // Diagram width grows by 110 px per enabled diagram, is capped at 3/5 of the tab, and
            // is never under 180. For example, tw 1000 and 3 diagrams give min(450, 600) = 450, so
            // rightLeft = 462 and rightW = 1000 - 462 - 6 = 532.
            int toggleStripWidth = Math.Max(180, Math.Min(120 + enabledDiagrams * 110, tw * 3 / 5));
            int diagramW = toggleStripWidth;
            int rightLeft = pad + diagramW + pad;
            int rightW = tw - rightLeft - pad;
            // On narrow tabs the right column is forced to at least 200 px even when that runs
            // past the page edge.
            if (rightW < 200) rightW = Math.Max(200, tw - rightLeft - 6);
            // Layout:
            // - Left: diagram with its toggle panel
            // - Right: inputs, Load Combinations (SpansData1) + Envelope (SpansData2), loads by storey (SpansData)
            int inputH = 52;
            // Storey grid height is a quarter of the tab, clamped to 120..180; th 600 gives 150.
            int envH = Math.Max(120, Math.Min(180, th / 4));
            int rowsTop = pad;
            int envTop = rowsTop + inputH + pad;
            // With th 600, gridBottom = 600 - 6 - 150 = 444. It is never closer than 120 px to
            // envTop (64), so the combination box keeps room on short tabs even if the storey box
            // is pushed down.
            int gridBottom = th - pad - envH;
            if (gridBottom < envTop + 120)
                gridBottom = envTop + 120;
            int combTop = envTop;
            // With the numbers above, combH = 444 - 64 - 6 = 374, and it is never below 120.
            int combH = Math.Max(120, gridBottom - combTop - pad);
            // The toggle panel must exist before it is positioned below; if creating it fails, the
            // panel step is skipped when the field is null.
            try { EnsureDataDiagramToggles(); }
            catch { }
            // --- Left column: diagram + dedicated toggle panel beneath it ---
            if (pictureBox1 != null)
            {
                // Reserves 96 px plus padding under the diagram for the toggle panel. For th 600
                // this gives 600 - 6 - 6 - 96 - 6 = 486.
                int diagramH = Math.Max(80, th - rowsTop - pad - 96 - pad);
                pictureBox1.SetBounds(pad, rowsTop, diagramW, diagramH);
                pictureBox1.Visible = true;
                pictureBox1.BringToFront();
            }
            if (_dataDiagramTogglePanel != null)
            {
                // The toggle panel sits at the bottom of the left column; th 600 puts it at y 498.
                // Its labels are relocalized on every layout.
                _dataDiagramTogglePanel.SetBounds(pad, th - pad - 96, diagramW, 96);
                _dataDiagramTogglePanel.Visible = true;
                _dataDiagramTogglePanel.BringToFront();
                LocalizeDataDiagramToggles();
            }
            // --- Right column layout ---
            int combW = Math.Max(280, Math.Min(560, rightW * 3 / 5));
            // The combination input box takes 3/5 of the right column, clamped to 280..560, and
            // the envelope box gets the rest but at least 180. With rightW 532: combW 319, envAppW
            // 532 - 319 - 6 = 207.
            int envAppW = Math.Max(180, rightW - combW - pad);
            if (groupBox1 != null)
            {
                groupBox1.SetBounds(rightLeft, rowsTop, combW, inputH);
                groupBox1.Visible = true;
            }
            if (groupBox8 != null)
            {
                groupBox8.SetBounds(rightLeft + combW + pad, rowsTop, envAppW, inputH);
                groupBox8.Visible = true;
            }
            if (groupBox4 != null)
            {
                // groupBox4 spans from envTop to gridBottom and stacks SpansData1 over SpansData2.
                // Each half is (client height - 28) / 2, with at least 60 px.
                groupBox4.SetBounds(rightLeft, envTop, rightW, combH);
                groupBox4.Visible = true;
                int grpCw = Math.Max(100, groupBox4.ClientSize.Width - 16);
                int halfH = Math.Max(60, (groupBox4.ClientSize.Height - 28) / 2);
                if (SpansData1 != null)
                {
                    SpansData1.SetBounds(8, 20, grpCw, halfH);
                    // Passing Columns.Count - 1 makes every column after the first share the
                    // remaining width.
                    FitDataGridColumns(SpansData1, SpansData1.Columns.Count - 1);
                }
                if (SpansData2 != null)
                {
                    // The lower grid starts 4 px below the upper one and takes the remaining
                    // height of the box, with at least 50 px.
                    SpansData2.SetBounds(8, 20 + halfH + 4, grpCw, Math.Max(50, groupBox4.ClientSize.Height - (20 + halfH + 10)));
                    FitDataGridColumns(SpansData2, SpansData2.Columns.Count - 1);
                }
            }
            if (groupBox3 != null)
            {
                // The storey box fills from gridBottom to the bottom padding; th 600 gives 600 -
                // 444 - 6 = 150 px.
                groupBox3.SetBounds(rightLeft, gridBottom, rightW, Math.Max(80, th - gridBottom - pad));
                groupBox3.Visible = true;
                if (SpansData != null)
                {
                    SpansData.SetBounds(8, 18, Math.Max(80, groupBox3.ClientSize.Width - 16), Math.Max(40, groupBox3.ClientSize.Height - 26));
                    FitDataGridColumns(SpansData, SpansData.Columns.Count - 1);
                }
            }
        }
        /// <summary>
        /// EN: First column fixed; remaining columns spread to fill the grid (no large empty band on the right).
        /// RU: Первая колонка фикс.; остальные — на всю ширину.
        /// </summary>
        private static void FitDataGridColumns(DataGridView grid, int flexibleColCount)
        {
            // Returns without change for a null or empty grid or when no flexible column is
            // requested.
            if (grid == null || grid.Columns.Count == 0 || flexibleColCount < 1) return;
            int total = Math.Max(60, grid.ClientSize.Width - 2);
            // The first column keeps its current width unless it is under 28 px, in which case it
            // is set to 35.
            int fixedW = grid.Columns[0].Width;
            if (fixedW < 28) fixedW = 35;
            grid.Columns[0].Width = fixedW;
            int rest = Math.Max(40, total - fixedW);
            // n is limited to the columns that actually follow the first one.
            int n = Math.Min(flexibleColCount, grid.Columns.Count - 1);
            // Each flexible column gets an equal share of at least 36 px, and the last one takes
            // the remainder so the total fills the grid. For example, client width 402 gives total
            // 400, rest 365, and for n 4 each is 91, so the last is 365 - 273 = 92. When the 36 px
            // minimum applies, the columns can be wider than the grid.
            int each = Math.Max(36, rest / n);
            int acc = 0;
            for (int i = 1; i <= n; i++)
            {
                int w = (i == n) ? Math.Max(36, rest - acc) : each;
                grid.Columns[i].Width = w;
                acc += w;
            }
        }
        /// <summary>
        /// Relays out and redraws the data diagram only while the data tab is the selected one;
        /// otherwise it does nothing.
        /// </summary>
        private void RefreshDataTabDiagramIfVisible()
        {
            if (tabControl1 == null || tabPage1 == null) return;
            if (tabControl1.SelectedTab != tabPage1) return;
            try { LayoutDataTab(); }
            catch { }
            try { DrawDiagram(); }
            catch { }
        }
        /// <summary>
        /// Sets the window title only in detailing-only mode, using the same language codes as the
        /// toolbar labels.
        /// </summary>
        private void ApplyDetailingOnlyWindowTitle()
        {
            if (!DetailingOnlyMode) return;
            if (Myglobals.TheLanguage == 1)
                this.Text = "تفاصيل تسليح الأعمدة";
            else if (Myglobals.TheLanguage == 2)
                this.Text = "Детали армирования колонн";
            else
                this.Text = "Column Reinforcement Detailing";
        }
        /// <summary>
        /// EN: Adds a save button to the reinforcement-details toolbar that mirrors toolStripButton3 (once only).
        /// RU: Добавляет кнопку сохранения на панель деталей армирования (один раз).
        /// </summary>
        private void EnsureDetailsSaveButton()
        {
            // Needs both toolStrip2 and toolStripButton3. The name check makes repeated calls add
            // nothing once the button exists.
            if (toolStrip2 == null || toolStripButton3 == null) return;
            for (int i = 0; i < toolStrip2.Items.Count; i++)
            {
                if (toolStrip2.Items[i] != null && toolStrip2.Items[i].Name == "toolStripButtonSaveDetails")
                    return;
            }
            // The new button copies image, transparency colour and tooltip from toolStripButton3
            // and reuses its click handler, so saving from either toolbar runs the same code.
            ToolStripButton b = new ToolStripButton
            {
                Name = "toolStripButtonSaveDetails",
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = toolStripButton3.Image,
                ImageTransparentColor = toolStripButton3.ImageTransparentColor,
                ToolTipText = toolStripButton3.ToolTipText
            };
            b.Click += toolStripButton3_Click;
            // The button and a separator are put at the very start of toolStrip2, ahead of the
            // existing items.
            toolStrip2.Items.Insert(0, b);
            toolStrip2.Items.Insert(1, new ToolStripSeparator());
            SyncDetailsSaveTooltip();
        }
        /// <summary>
        /// Copies the current tooltip and image of toolStripButton3 onto the details save button,
        /// for example after relabelling. Only the first button with that name is updated.
        /// </summary>
        private void SyncDetailsSaveTooltip()
        {
            if (toolStrip2 == null || toolStripButton3 == null) return;
            for (int i = 0; i < toolStrip2.Items.Count; i++)
            {
                ToolStripButton b = toolStrip2.Items[i] as ToolStripButton;
                if (b != null && b.Name == "toolStripButtonSaveDetails")
                {
                    b.ToolTipText = toolStripButton3.ToolTipText;
                    b.Image = toolStripButton3.Image;
                    return;
                }
            }
        }
        /// <summary>EN: Hosted inside MainForm: refit child to the tab, reset the 2D viewer. RU: Перемонтаж onresized и перерисовка.</summary>
        public void ApplyEmbeddedHostLayout()
        {
            // A disposed form is ignored because the host may still call this after closing it.
            if (this.IsDisposed) return;
            resizeme();
            // Redraws only in detailing-only mode with a nonzero selectedAamood. The details tab
            // gets a fitted render plus a scheduled auto-fit; any other tab gets Render2d with
            // errors ignored.
            if (DetailingOnlyMode && selectedAamood != 0)
            {
                if (IsReinforcementDetailsTabActive)
                {
                    RenderDetailing2dFitted(false);
                    ScheduleDetailingAutoFit(false);
                }
                else
                {
                    try { Render2d(); } catch { }
                }
            }
        }
        /// <summary>
        /// Routes an external mouse wheel to the 3D view or to the 2D detailing zoom. RU: передача колеса мыши активному виду.
        /// </summary>
        public void HandleExternalMouseWheel(MouseEventArgs e)
        {
            // The 3D tab takes precedence over the details tab. On any other tab the wheel event
            // is ignored.
            if (IsGl3dTabActive)
            {
                ApplyGlExternalWheel(e.Delta);
            }
            else if (IsReinforcementDetailsTabActive)
            {
                pictureBox4_MouseWheel(this, e);
            }
        }
        /// <summary>
        /// Zooms the 3D view from a wheel event that arrived at another control. A zero delta is
        /// ignored, the view is built on first use, and any exception is swallowed.
        /// </summary>
        private void ApplyGlExternalWheel(int delta)
        {
            if (delta == 0) return;
            try
            {
                if (_glView == null)
                    EnsureGlViewAndRebuild();
                if (_glView == null || pictureBoxGl == null) return;
                // The screen cursor is converted to the picture box's client coordinates. If it
                // lies outside the box, the zoom centres on the middle instead; for a 400 x 300
                // box, a cursor at (-10, 50) becomes (200, 150).
                Point cur = pictureBoxGl.PointToClient(Control.MousePosition);
                int gw = Math.Max(2, pictureBoxGl.ClientSize.Width);
                int gh = Math.Max(2, pictureBoxGl.ClientSize.Height);
                if (cur.X < 0 || cur.Y < 0 || cur.X >= gw || cur.Y >= gh)
                { cur.X = gw / 2; cur.Y = gh / 2; }
                _glView.ApplyWheelDelta(delta, cur.X, cur.Y);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Only does anything in detailing-only mode with a tab control; in any other mode the
        /// method leaves the layout untouched.
        /// </summary>
        private void resizeme()
        {
            //resize tabcontrol and pictureBox
            if (DetailingOnlyMode && tabControl1 != null)
            {
                if (tabControl1.TabPages.Count > 1)
                    ShowDetailingTabHeaders();
                else
                    HideDetailingTabHeaders();
                // Falls back to the window size and then to 800 x 600 when the client area is not
                // yet meaningful.
                int cw = ClientSize.Width, ch = ClientSize.Height;
                if (cw < 50) cw = Width;
                if (ch < 50) ch = Height;
                if (cw < 200) cw = 800;
                if (ch < 200) ch = 600;
                int yTop = toolStrip1 != null ? toolStrip1.Bottom : 0;
                // Both chrome group boxes start one pixel below toolStrip1, and the tab control
                // starts below whichever of them ends lower.
                int chromeBottom = yTop + 1;
                if (groupBox7 != null)
                    groupBox7.Top = chromeBottom;
                try { LayoutColumnLocationChrome(); }
                catch { }
                if (groupBox2 != null)
                {
                    try { LayoutDetailingDesignModeChrome(); }
                    catch { }
                    groupBox2.Top = chromeBottom;
                }
                int yBottom = chromeBottom;
                if (groupBox7 != null) yBottom = Math.Max(yBottom, groupBox7.Bottom);
                if (groupBox2 != null) yBottom = Math.Max(yBottom, groupBox2.Bottom);
                int tabStart = yBottom + 1;
                tabControl1.Left = 4;
                tabControl1.Top = tabStart;
                tabControl1.Width = Math.Max(50, cw - 4 - 4);
                tabControl1.Height = Math.Max(50, ch - tabStart);
                // PerformLayout makes DisplayRectangle reflect the new size before the header
                // height is read from it.
                tabControl1.PerformLayout();
                int headerOff = Math.Max(0, tabControl1.DisplayRectangle.Top);
                // Only the strip left by hidden headers (a single page) is clipped; several pages
                // keep their headers, as in the designer.
                if (headerOff > 1 && tabControl1.TabPages.Count <= 1)
                {
                    // A single page has its header strip lifted under the chrome and clipped off
                    // with a Region. For example, tabStart 80 and headerOff 22 give Top 58, with
                    // the visible area starting at y 22. The replaced Region is disposed after it
                    // is swapped out.
                    tabControl1.Top = tabStart - headerOff;
                    tabControl1.Height = Math.Max(50, ch - tabControl1.Top);
                    Region oldR = tabControl1.Region;
                    tabControl1.Region = new Region(new Rectangle(0, headerOff, Math.Max(1, tabControl1.Width), Math.Max(1, tabControl1.Height - headerOff)));
                    if (oldR != null) oldR.Dispose();
                }
                else
                {
                    // With several pages the clipping is removed so the headers show, and the
                    // previous Region is disposed.
                    Region rOld = tabControl1.Region;
                    tabControl1.Region = null;
                    if (rOld != null) rOld.Dispose();
                }
                // The remaining layout sizes the reinforcement-details page, so it stops when
                // tabPage2 does not exist.
                if (tabPage2 == null) return;
                int tw = Math.Max(50, tabControl1.DisplayRectangle.Width);
                int th = Math.Max(50, tabControl1.DisplayRectangle.Height);
                // Once the page has a real size (over 80 px), its client area is used whenever it
                // is smaller than the tab control's display area.
                if (tabPage2.ClientSize.Width > 80) tw = Math.Min(tw, tabPage2.ClientSize.Width);
                if (tabPage2.ClientSize.Height > 80) th = Math.Min(th, tabPage2.ClientSize.Height);
                int yTb = 0;
                if (toolStrip2 != null)
                {
                    toolStrip2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    toolStrip2.Left = 0;
                    toolStrip2.Top = 0;
                    toolStrip2.Width = Math.Max(50, tw);
                    toolStrip2.Visible = true;
                    toolStrip2.BringToFront();
                    // The picture area starts under toolStrip2, which is counted as at least 24 px
                    // tall.
                    yTb = Math.Max(24, toolStrip2.Height);
                }
                if (pictureBox3 != null)
                {
                    tabPage2.BackColor = Color.White;
                    pictureBox3.BorderStyle = BorderStyle.None;
                    if (pictureBox4 != null) pictureBox4.BorderStyle = BorderStyle.None;
                    pictureBox3.Left = 0;
                    pictureBox3.Top = yTb;
                    // BmpWidth2d and BmpHeight2d hold the 2D drawing size and match pictureBox3
                    // exactly, with at least 50 px each way.
                    BmpWidth2d = Math.Max(50, tw);
                    BmpHeight2d = Math.Max(50, th - yTb);
                    pictureBox3.Width = BmpWidth2d;
                    pictureBox3.Height = BmpHeight2d;
                    if (pictureBox4 != null)
                    {
                        // When the zoom overlay is parented to pictureBox3, its coordinates are in the parent's client area.
                        if (pictureBox4.Parent == pictureBox3)
                        {
                            pictureBox4.Location = Point.Empty;
                            pictureBox4.Size = pictureBox3.ClientSize;
                        }
                        else
                        {
                            pictureBox4.Location = pictureBox3.Location;
                            pictureBox4.Size = pictureBox3.Size;
                        }
                    }
                }
                // LBLX and LBLY are hidden, and groupBox5, groupBox6 and toolStrip2 are raised
                // above the picture boxes in that order.
                if (LBLX != null) LBLX.Visible = false;
                if (LBLY != null) LBLY.Visible = false;
                if (groupBox5 != null) groupBox5.BringToFront();
                if (groupBox6 != null) groupBox6.BringToFront();
                if (toolStrip2 != null) toolStrip2.BringToFront();
                // Resizing while the data tab is selected also relays out and redraws that tab,
                // with errors ignored.
                if (tabPage1 != null && tabControl1.SelectedTab == tabPage1)
                {
                    try { LayoutDataTab(); }
                    catch { }
                    try { DrawDiagram(); }
                    catch { }
                }
                return;
            }
        }
    }

}
