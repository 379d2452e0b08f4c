/*
 * Builds and drives the 3D (GL) tab of the column designer: a toolbar and status label around the
 * picture box, and the story boxes, offset bar and stirrup points the GL view reads back through
 * the public Try/Is/Get methods. Edits made in 3D (selection, vertex grips, nudges, adding or
 * removing kinks) write straight into the shared ReinforcementXxxD arrays, mark the file changed,
 * push an undo snapshot and redraw the 2D sheet. Design story numbers run 1..N and are turned into
 * model story rows by N - index + 1 wherever frame data or FrameDeltaX2/Y2 offsets are read. The
 * rest of the file adds the detailing right-click menu, switches between detailing and interaction
 * workspaces, and holds the diagram toggle flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Generated column bars (story coordinates+offsets) and stirrups under an optional story segment —
    /// shared by 2D Reinforcement, 3D, and Interaction tabs.
    /// </summary>
    public partial class ColumnDesignerForm
    {
        /// <summary>
        /// Runs only once: a non-null _glToolStrip means the toolbar, its handlers and the bottom
        /// status label already exist, so calling this again adds no duplicate controls or event
        /// subscriptions.
        /// </summary>
        private void EnsureGlTabUi()
        {
            if (tabPage3 == null || pictureBoxGl == null) return;
            if (_glToolStrip != null) return;
            _glToolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top, ImageScalingSize = new Size(20, 20) };
            _btnGlIso = new ToolStripButton { Text = "ISO", DisplayStyle = ToolStripItemDisplayStyle.Text };
            _btnGlElev = new ToolStripButton { Text = "Elev", DisplayStyle = ToolStripItemDisplayStyle.Text };
            _btnGlAddKink = new ToolStripButton { Text = "+Kink", DisplayStyle = ToolStripItemDisplayStyle.Text };
            _btnGlDelKink = new ToolStripButton { Text = "-Kink", DisplayStyle = ToolStripItemDisplayStyle.Text };
            _btnGlRegenKink = new ToolStripButton { Text = "Regen", DisplayStyle = ToolStripItemDisplayStyle.Text };
            // Cover is a toggle button; its checked state is pushed into the view's ShowCoverClash
            // flag and the scene is rendered again.
            _btnGlClash = new ToolStripButton { Text = "Cover", CheckOnClick = true, DisplayStyle = ToolStripItemDisplayStyle.Text };
            _btnGlHelp = new ToolStripButton { Text = "?", DisplayStyle = ToolStripItemDisplayStyle.Text };
            _btnGlIso.Click += (_, __) => { if (_glView != null) _glView.ResetCamera(); };
            _btnGlElev.Click += (_, __) => { if (_glView != null) _glView.ShowFrontElevation(); };
            _btnGlAddKink.Click += (_, __) => GlAddKinkOnSelected();
            _btnGlDelKink.Click += (_, __) => GlDeleteKinkOnSelected();
            _btnGlRegenKink.Click += (_, __) => GlRegenerateKinksFromOverlay();
            _btnGlClash.CheckedChanged += (_, __) =>
            {
                if (_glView != null)
                {
                    _glView.ShowCoverClash = _btnGlClash.Checked;
                    _glView.Render();
                }
            };
            _btnGlHelp.Click += (_, __) =>
            {
                MessageBox.Show(this,
                    BuildGlHelpTipsText(),
                    "AMS",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            };
            _glToolStrip.Items.AddRange(new ToolStripItem[]
            {
                _btnGlIso, _btnGlElev, new ToolStripSeparator(),
                _btnGlAddKink, _btnGlDelKink, _btnGlRegenKink, new ToolStripSeparator(),
                _btnGlClash, new ToolStripSeparator(), _btnGlHelp
            });
            tabPage3.Controls.Add(_glToolStrip);
            // BringToFront keeps the toolbar above the picture box in the tab's z-order.
            _glToolStrip.BringToFront();

            // This label is the status line that UpdateGlPropsHud fills with the selection
            // summary; LayoutGlTab subtracts its height from the picture box.
            _glPropsLabel = new Label
            {
                Dock = DockStyle.Bottom,
                Height = 22,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(6, 0, 0, 0),
                BackColor = Color.FromArgb(245, 245, 248)
            };
            tabPage3.Controls.Add(_glPropsLabel);

            LocalizeGlChrome();
        }

        /// <summary>
        /// TheLanguage 1 selects the Arabic texts, 2 the Russian ones, and any other value English;
        /// this rule repeats across the file's UI strings.
        /// </summary>
        private void LocalizeGlChrome()
        {
            if (tabPage3 != null)
            {
                if (Myglobals.TheLanguage == 1) tabPage3.Text = "عرض ثلاثي الأبعاد";
                else if (Myglobals.TheLanguage == 2) tabPage3.Text = "3D вид";
                else tabPage3.Text = "3D View";
            }

            // All buttons are created together in EnsureGlTabUi, so checking only _btnGlIso is
            // enough to know the others exist.
            if (_btnGlIso != null)
            {
                _btnGlIso.Text = Myglobals.TheLanguage == 1 ? "أيزو" : Myglobals.TheLanguage == 2 ? "Изо" : "ISO";
                _btnGlElev.Text = Myglobals.TheLanguage == 1 ? "ارتفاع" : Myglobals.TheLanguage == 2 ? "Фасад" : "Elev";
                _btnGlAddKink.Text = Myglobals.TheLanguage == 1 ? "+تكسيح" : Myglobals.TheLanguage == 2 ? "+Излом" : "+Kink";
                _btnGlDelKink.Text = Myglobals.TheLanguage == 1 ? "-تكسيح" : Myglobals.TheLanguage == 2 ? "-Излом" : "-Kink";
                _btnGlRegenKink.Text = Myglobals.TheLanguage == 1 ? "إعادة تكسيح" : Myglobals.TheLanguage == 2 ? "Пересчёт" : "Regen";
                _btnGlClash.Text = Myglobals.TheLanguage == 1 ? "غطاء" : Myglobals.TheLanguage == 2 ? "Защитный" : "Cover";
                if (_btnGlHelp != null)
                    _btnGlHelp.ToolTipText = Myglobals.TheLanguage == 1 ? "تعليمات الفأرة" : Myglobals.TheLanguage == 2 ? "Подсказки мыши" : "Mouse tips";
            }
        }

        /// <summary>
        /// Returns the mouse and keyboard help for the "?" button, in the same three language
        /// branches as LocalizeGlChrome.
        /// </summary>
        private string BuildGlHelpTipsText()
        {
            if (Myglobals.TheLanguage == 1)
            {
                return
                    "الكاميرا\r\n" +
                    "• وسط + Shift: تدوير حول النقطة تحت المؤشر\r\n" +
                    "• وسط (بدون Shift): تحريك (المشهد يتبع اليد)\r\n" +
                    "• يمين + سحب: تحريك\r\n" +
                    "• عجلة الفأرة: تقريب/تبعيد نحو المؤشر\r\n" +
                    "• Ctrl + عجلة: تقريب أدق\r\n" +
                    "• نقر مزدوج وسط: إعادة تأطير العمود\r\n\r\n" +
                    "التحديد والتحرير\r\n" +
                    "• نقر يسار: تحديد قضيب\r\n" +
                    "• Ctrl أو Shift + نقر: إضافة/إزالة من التحديد\r\n" +
                    "• مربعات صفراء على الرؤوس: سحب لتعديل التكسيح/الطول\r\n" +
                    "• أسهم لوحة المفاتيح: تحريك القضيب المحدد";
            }
            if (Myglobals.TheLanguage == 2)
            {
                return
                    "Камера\r\n" +
                    "• Средняя + Shift: вращение вокруг точки под курсором\r\n" +
                    "• Средняя: панорама\r\n" +
                    "• ПКМ + перетаскивание: панорама\r\n" +
                    "• Колесо: масштаб к курсору\r\n" +
                    "• Ctrl + колесо: точный масштаб\r\n" +
                    "• Двойной клик средней: сброс кадра\r\n\r\n" +
                    "Выбор и правка\r\n" +
                    "• ЛКМ: выбор стержня\r\n" +
                    "• Ctrl/Shift + клик: добавить/убрать\r\n" +
                    "• Жёлтые точки: перетаскивание вершин\r\n" +
                    "• Стрелки: сдвиг выбранного";
            }
            return
                "Camera\r\n" +
                "• Middle + Shift: orbit about point under cursor\r\n" +
                "• Middle: pan (scene follows hand)\r\n" +
                "• Right-drag: pan\r\n" +
                "• Wheel: zoom to cursor\r\n" +
                "• Ctrl + wheel: fine zoom\r\n" +
                "• Double middle-click: reset framing\r\n\r\n" +
                "Selection / edit\r\n" +
                "• Left click: select bar\r\n" +
                "• Ctrl or Shift + click: add/remove selection\r\n" +
                "• Yellow grips: drag vertices\r\n" +
                "• Arrow keys: nudge selected bar";
        }

        /// <summary>
        /// Builds the toolbar if needed, wires the tab-change refresh, creates the GL view on first
        /// use and fully rebuilds it, then queues a deferred layout and render.
        /// </summary>
        private void EnsureGlViewAndRebuild()
        {
            if (pictureBoxGl == null || IsDisposed) return;
            EnsureGlTabUi();
            WireGlTabSelectionRefresh();
            try
            {
                // The view is kept once created; later calls only Rebuild it from the current
                // arrays.
                if (_glView == null)
                    _glView = new ColumnDesignerGlView(this, pictureBoxGl);
                _glView.Rebuild();
                UpdateGlPropsHud();
            }
            catch { /* driver / missing OpenGL DLLs */ }

            // Runs outside the try, so a refresh is still queued even if building the view threw.
            RequestGlSurfaceRefresh();
        }

        /// <summary>
        /// Places the picture box by hand: its top sits under the toolbar and its height leaves
        /// room for the bottom label. For example, a 600-high tab with a 25 toolbar and the 22
        /// label gives 553. AsawerTieSlots sets the lower limit on both sizes.
        /// </summary>
        private void LayoutGlTab()
        {
            if (tabPage3 == null || pictureBoxGl == null) return;
            EnsureGlTabUi();
            int th = _glToolStrip != null ? _glToolStrip.Height : 0;
            int lh = _glPropsLabel != null ? _glPropsLabel.Height : 0;
            // Docking is switched off because docked siblings would overlap the manual Top and
            // Height set here.
            pictureBoxGl.Dock = DockStyle.None;
            pictureBoxGl.Left = 0;
            pictureBoxGl.Top = th;
            pictureBoxGl.Width = Math.Max(AsawerTieSlots, tabPage3.ClientSize.Width);
            pictureBoxGl.Height = Math.Max(AsawerTieSlots, tabPage3.ClientSize.Height - th - lh);
        }

        /// <summary>
        /// _glTabSelectionWired keeps the SelectedIndexChanged handler from being added more than
        /// once across repeated rebuilds.
        /// </summary>
        private void WireGlTabSelectionRefresh()
        {
            if (_glTabSelectionWired || tabControl1 == null) return;
            _glTabSelectionWired = true;
            tabControl1.SelectedIndexChanged += (_, __) =>
            {
                if (!IsGl3dTabActive) return;
                RequestGlSurfaceRefresh();
            };
        }

        /// <summary>
        /// BeginInvoke needs a window handle and throws without one, hence the early return.
        /// Deferring the work to the message queue lets the tab finish resizing and selecting
        /// before layout and render run.
        /// </summary>
        private void RequestGlSurfaceRefresh()
        {
            if (IsDisposed || !IsHandleCreated) return;
            try
            {
                BeginInvoke(new Action(() =>
                {
                    // Checked again inside the callback because the form may close, or the user
                    // may leave the 3D tab, between posting and running.
                    if (IsDisposed || !IsGl3dTabActive) return;
                    try
                    {
                        LayoutGlTab();
                        // Creates and builds the view lazily when the 3D tab is shown before
                        // EnsureGlViewAndRebuild has run; an existing view is only rendered again.
                        if (_glView == null && pictureBoxGl != null)
                        {
                            _glView = new ColumnDesignerGlView(this, pictureBoxGl);
                            _glView.Rebuild();
                        }
                        else if (_glView != null)
                            _glView.Render();
                        if (pictureBoxGl != null) pictureBoxGl.Invalidate();
                    }
                    catch { }
                }));
            }
            catch { }
        }

        /// <summary>Design story 1..N (1 = foundation) for 3D export / diagram UI.</summary>
        public int GetGlStoryCount()
        {
            // No column selected, or no F, gives zero stories, which makes every story-based
            // lookup below fail its range check.
            if (selectedAamood < 1 || F == null) return 0;
            try { return F.AamoodElement[selectedAamood].SpanNumber; } catch { return 0; }
        }

        /// <summary>Lowest absolute story Z (meters) for stacking isolated diagram legends.</summary>
        public double GetGlZBase()
        {
            // Keeps the smallest z0 of all stories that resolve. For example, stories spanning
            // 0..3 and -1.5..0 give -1.5. When no story resolves, the result is 0.
            int ns = GetGlStoryCount();
            double zBase = 0;
            bool seen = false;
            for (int i = 1; i <= ns; i++)
            {
                double z0, z1, w, h, dx, dy;
                if (!TryGetGlStoryBox(i, out z0, out z1, out w, out h, out dx, out dy)) continue;
                if (!seen || z0 < zBase)
                {
                    zBase = z0;
                    seen = true;
                }
            }
            return seen ? zBase : 0;
        }

        /// <summary>anySide, or 1 when it is not set, for GL mapping.</summary>
        public int AnySideView
        {
            get { return anySide < 1 ? 1 : anySide; }
        }

        /// <summary>
        /// Resolves a design story (1 = foundation) to its frame, takes the lower and upper Z of
        /// its two joints, the section width and height, and the plan offsets. Returns false, with
        /// all outputs set to zero, for an out-of-range index or any failure while reading.
        /// </summary>
        public bool TryGetGlStoryBox(int designIndex, out double z0, out double z1, out double w, out double h, out double dx, out double dy)
        {
            z0 = z1 = w = h = dx = dy = 0;
            int ns = GetGlStoryCount();
            if (designIndex < 1 || designIndex > ns || selectedAamood < 1) return false;
            try
            {
                // Reverses the numbering: with 4 stories, design story 1 reads model row 4 and
                // design story 4 reads row 1.
                int etabsStory = ns - designIndex + 1;
                int f = F.AamoodElement[selectedAamood].SpanBeams[etabsStory, 1];
                int i1 = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                int i2 = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                double za = Core.Model.StructuralModelAnalysisBridge.GetZ(i1);
                double zb = Core.Model.StructuralModelAnalysisBridge.GetZ(i2);
                z0 = Math.Min(za, zb);
                z1 = Math.Max(za, zb);
                // Section sizes are indexed by design story, but the offsets below are indexed by
                // model row. A missing size, or one under 0.05, falls back to 0.3.
                w = WidthSec != null && designIndex < WidthSec.Length ? WidthSec[designIndex] : 0.3;
                h = HeightSec != null && designIndex < HeightSec.Length ? HeightSec[designIndex] : 0.3;
                if (w < 0.05) w = 0.3;
                if (h < 0.05) h = 0.3;
                if (FrameDeltaX2 != null && etabsStory < FrameDeltaX2.Length) dx = FrameDeltaX2[etabsStory];
                if (FrameDeltaY2 != null && etabsStory < FrameDeltaY2.Length) dy = FrameDeltaY2[etabsStory];
                return true;
            }
            catch { return false; }
        }

        public double GetGlStoryRotateDeg(int designIndex)
        {
            int f;
            if (!TryGetGlStoryFrame(designIndex, out f))
                return 0;
            try { return Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(f); }
            catch { return 0; }
        }

        /// <summary>
        /// Same story-to-row mapping as TryGetGlStoryBox; a zero frame number counts as not found.
        /// </summary>
        public bool TryGetGlStoryFrame(int designIndex, out int frameIndex)
        {
            frameIndex = 0;
            int ns = GetGlStoryCount();
            if (designIndex < 1 || designIndex > ns || selectedAamood < 1) return false;
            try
            {
                int etabsStory = ns - designIndex + 1;
                frameIndex = F.AamoodElement[selectedAamood].SpanBeams[etabsStory, 1];
                return frameIndex > 0;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns a stored bar vertex shifted by its story's plan offset. Z is returned unchanged.
        /// Indices are 1-based, and pointIndex must not exceed the bar's point count.
        /// </summary>
        public bool TryGetGlBarPoint(int barIndex, int pointIndex, out double x, out double y, out double z)
        {
            x = y = z = 0;
            if (barIndex < 1 || barIndex > ReinforcementBarNumberD) return false;
            int n = ReinforcementPointNumbersD[barIndex];
            if (pointIndex < 1 || pointIndex > n) return false;
            x = ReinforcementPointXRD[barIndex, pointIndex];
            y = ReinforcementPointYRD[barIndex, pointIndex];
            z = ReinforcementPointZRD[barIndex, pointIndex];
            // ReinforcementInGroupD holds the design story each bar belongs to, and that story
            // picks which offset applies.
            int story = ReinforcementInGroupD[barIndex];
            ApplyGlStoryOverlay(story, ref x, ref y);
            return true;
        }

        /// <summary>
        /// Same as TryGetGlBarPoint, but for stirrups. Every stirrup array is checked for null and
        /// for length first, because these arrays can be shorter than stirrupsNumber suggests.
        /// </summary>
        public bool TryGetGlStirrupPoint(int stirrupIndex, int pointIndex, out double x, out double y, out double z)
        {
            x = y = z = 0;
            if (stirrupIndex < 1 || stirrupIndex > stirrupsNumber) return false;
            if (stirrupPointNumbers == null || stirrupIndex >= stirrupPointNumbers.Length) return false;
            int n = stirrupPointNumbers[stirrupIndex];
            if (pointIndex < 1 || pointIndex > n) return false;
            if (stirrupPointXR == null || stirrupPointYR == null || stirrupPointZR == null) return false;
            if (stirrupIndex >= stirrupPointXR.GetLength(0) || pointIndex >= stirrupPointXR.GetLength(1)) return false;
            x = stirrupPointXR[stirrupIndex, pointIndex];
            y = stirrupPointYR[stirrupIndex, pointIndex];
            z = stirrupPointZR[stirrupIndex, pointIndex];
            int story = 0;
            // A stirrup with no story entry keeps story 0, which ApplyGlStoryOverlay treats as out
            // of range, so the point is left unshifted.
            if (stirrupInSpan != null && stirrupIndex < stirrupInSpan.Length) story = stirrupInSpan[stirrupIndex];
            ApplyGlStoryOverlay(story, ref x, ref y);
            return true;
        }

        /// <summary>
        /// Adds FrameDeltaX2/Y2 of the story's model row to a stored point. ApplyGlVertexGrip
        /// performs the inverse subtraction, so a dragged point is stored back in the same
        /// unshifted frame.
        /// </summary>
        private void ApplyGlStoryOverlay(int storyDesignIndex, ref double x, ref double y)
        {
            int ns = GetGlStoryCount();
            if (storyDesignIndex < 1 || storyDesignIndex > ns) return;
            int etabsStory = ns - storyDesignIndex + 1;
            if (FrameDeltaX2 != null && etabsStory < FrameDeltaX2.Length) x += FrameDeltaX2[etabsStory];
            if (FrameDeltaY2 != null && etabsStory < FrameDeltaY2.Length) y += FrameDeltaY2[etabsStory];
        }

        public bool IsGlBarSelected(int barIndex)
        {
            return barIndex >= 1 && barIndex < ReinforcementSelectedD.Length && ReinforcementSelectedD[barIndex] == 1;
        }

        /// <summary>
        /// Treats a bar as hidden when its index is out of range or it has fewer than two points,
        /// since there is no segment to draw, as well as when its hidden flag is 1.
        /// </summary>
        public bool IsGlBarHidden(int barIndex)
        {
            if (barIndex < 1 || barIndex > ReinforcementBarNumberD) return true;
            if (ReinforcementPointNumbersD[barIndex] < 2) return true;
            if (barIndex < ReinforcementHiddenD.Length && ReinforcementHiddenD[barIndex] == 1) return true;
            return false;
        }

        /// <summary>
        /// Tests only the bar's first vertex: it is moved into the section's local axes and checked
        /// against a core inset by a fixed 0.04 cover on every side. With w = 0.4, the x half-limit
        /// is 0.2 - 0.04 = 0.16, plus a 1e-4 tolerance.
        /// </summary>
        public bool IsGlBarCoverClash(int barIndex)
        {
            double x, y, z;
            if (!TryGetGlBarPoint(barIndex, 1, out x, out y, out z)) return false;
            int story = ReinforcementInGroupD[barIndex];
            double z0, z1, w, h, dx, dy;
            if (!TryGetGlStoryBox(story, out z0, out z1, out w, out h, out dx, out dy)) return false;
            double cover = 0.04;
            double hx = w / 2 - cover;
            double hy = h / 2 - cover;
            // The angle is the negated frame rotation plus 90 degrees. At rotation 0 this gives c
            // = 0 and s = 1, so lx = -ry and ly = rx; the width limit is then applied along the
            // plan's negative Y.
            double rad = -GetGlStoryRotateDeg(story) * Math.PI / 180.0 + Math.PI / 2;
            double c = Math.Cos(rad), s = Math.Sin(rad);
            // The story offset is removed again so the point is measured from the section centre
            // rather than the global origin.
            double rx = x - dx, ry = y - dy;
            double lx = rx * c - ry * s;
            double ly = rx * s + ry * c;
            return Math.Abs(lx) > hx + 1e-4 || Math.Abs(ly) > hy + 1e-4;
        }

        /// <summary>Selects one bar (by index). When <paramref name="addToSelection"/> is false, clears others first.</summary>
        public void ApplyGlBarSelection(int barIndex, bool addToSelection = false)
        {
            if (!addToSelection)
            {
                for (int i = 1; i <= ReinforcementBarNumberD; i++)
                    ReinforcementSelectedD[i] = 0;
            }
            if (barIndex >= 1 && barIndex <= ReinforcementBarNumberD)
            {
                // In additive mode, clicking a bar that is already selected clears it, so Ctrl or
                // Shift-click acts as a toggle. In single mode, every other bar is cleared first
                // and the bar is then always set.
                if (addToSelection && ReinforcementSelectedD[barIndex] == 1)
                    ReinforcementSelectedD[barIndex] = 0;
                else
                    ReinforcementSelectedD[barIndex] = 1;
            }
            UpdateGlPropsHud();
            // After the selection changes, the status label, the 3D highlight and, when one of the
            // two views is showing, the 2D drawing are refreshed so all three agree.
            if (_glView != null) _glView.SyncSelectionHighlight();
            try
            {
                if (IsReinforcementDetailsTabActive || IsGl3dTabActive)
                {
                    DrowBars();
                    DrowRedline();
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes a dragged vertex back into storage. The story's plan offset is subtracted from X
        /// and Y first, and all three coordinates are rounded to 4 decimals. No undo snapshot is
        /// taken here; FinishGlVertexGrip takes it.
        /// </summary>
        public void ApplyGlVertexGrip(int barIndex, int pointIndex, double xWorld, double yWorld, double zAbs)
        {
            if (barIndex < 1 || barIndex > ReinforcementBarNumberD) return;
            int n = ReinforcementPointNumbersD[barIndex];
            if (pointIndex < 1 || pointIndex > n) return;
            double dx = xWorld, dy = yWorld;
            int story = ReinforcementInGroupD[barIndex];
            int ns = GetGlStoryCount();
            if (story >= 1 && story <= ns)
            {
                int etabsStory = ns - story + 1;
                if (FrameDeltaX2 != null && etabsStory < FrameDeltaX2.Length) dx -= FrameDeltaX2[etabsStory];
                if (FrameDeltaY2 != null && etabsStory < FrameDeltaY2.Length) dy -= FrameDeltaY2[etabsStory];
            }
            ReinforcementPointXRD[barIndex, pointIndex] = Math.Round(dx, 4);
            ReinforcementPointYRD[barIndex, pointIndex] = Math.Round(dy, 4);
            ReinforcementPointZRD[barIndex, pointIndex] = Math.Round(zAbs, 4);
            TheFileIsChanged = 1;
            UpdateGlPropsHud();
        }

        /// <summary>
        /// Ends a grip drag. Only a real move pushes an undo snapshot and redraws the 2D sheet, so
        /// a click with no movement adds no undo step.
        /// </summary>
        public void FinishGlVertexGrip(bool moved)
        {
            if (moved)
            {
                try { PushUndoSnapshot(); } catch { }
                try
                {
                    if (IsReinforcementDetailsTabActive)
                    {
                        DrowBars();
                        DrowRedline();
                    }
                }
                catch { }
            }
            UpdateGlPropsHud();
        }

        /// <summary>
        /// Shifts every point of each selected bar by the same delta in stored coordinates. No
        /// offset conversion is needed for a pure translation. Returns true only when at least one
        /// bar was selected.
        /// </summary>
        public bool NudgeSelectedGlBars(double dx, double dy, double dz)
        {
            bool any = false;
            for (int i = 1; i <= ReinforcementBarNumberD; i++)
            {
                if (ReinforcementSelectedD[i] != 1) continue;
                int n = ReinforcementPointNumbersD[i];
                for (int p = 1; p <= n; p++)
                {
                    ReinforcementPointXRD[i, p] += dx;
                    ReinforcementPointYRD[i, p] += dy;
                    ReinforcementPointZRD[i, p] += dz;
                }
                any = true;
            }
            // Undo, the changed flag and the redraw run only when something moved, so an empty
            // selection leaves the file unmodified.
            if (any)
            {
                TheFileIsChanged = 1;
                try { PushUndoSnapshot(); } catch { }
                UpdateGlPropsHud();
                try
                {
                    if (IsReinforcementDetailsTabActive)
                    {
                        DrowBars();
                        DrowRedline();
                    }
                }
                catch { }
            }
            return any;
        }

        /// <summary>
        /// Shows the selected-bar count, and for the lowest-numbered selected bar its number, point
        /// count, diameter, polyline length and a cover warning.
        /// </summary>
        private void UpdateGlPropsHud()
        {
            if (_glPropsLabel == null) return;
            int selCount = 0;
            int firstSel = 0;
            for (int i = 1; i <= ReinforcementBarNumberD; i++)
            {
                if (ReinforcementSelectedD[i] != 1) continue;
                selCount++;
                if (firstSel == 0) firstSel = i;
            }
            if (selCount == 0)
            {
                _glPropsLabel.Text = Myglobals.TheLanguage == 1 ? "لا يوجد قضيب محدد"
                    : Myglobals.TheLanguage == 2 ? "Стержень не выбран" : "No bar selected";
                return;
            }
            int pts = ReinforcementPointNumbersD[firstSel];
            int dia = ReinforcementDiameterD[firstSel];
            double len = 0;
            // Sums the lengths of the straight segments. Points (0,0,0), (0,0,3) and (0.3,0,3.4)
            // give 3 + 0.5 = 3.5. The shared story offset cancels in each difference.
            for (int k = 1; k < pts; k++)
            {
                double ax, ay, az, bx, by, bz;
                TryGetGlBarPoint(firstSel, k, out ax, out ay, out az);
                TryGetGlBarPoint(firstSel, k + 1, out bx, out by, out bz);
                double ddx = bx - ax, ddy = by - ay, ddz = bz - az;
                len += Math.Sqrt(ddx * ddx + ddy * ddy + ddz * ddz);
            }
            string clash = IsGlBarCoverClash(firstSel) ?
                (Myglobals.TheLanguage == 1 ? " | تحذير غطاء" : " | cover!") : "";
            _glPropsLabel.Text = string.Format(
                Myglobals.TheLanguage == 1 ? "قضبان {0} | # {1} | نقاط {2} | Ø{3} | L≈{4:0.000} m{5}"
                : Myglobals.TheLanguage == 2 ? "Стерж. {0} | # {1} | точек {2} | Ø{3} | L≈{4:0.000} м{5}"
                : "Bars {0} | # {1} | pts {2} | Ø{3} | L≈{4:0.000} m{5}",
                selCount, firstSel, pts, dia, len, clash);
        }

        /// <summary>
        /// Splits the last segment of each selected bar at its midpoint. With n = 3, point 3
        /// becomes the midpoint of points 2 and 3, and the old end moves to slot 4.
        /// </summary>
        private void GlAddKinkOnSelected()
        {
            for (int i = 1; i <= ReinforcementBarNumberD; i++)
            {
                if (ReinforcementSelectedD[i] != 1) continue;
                int n = ReinforcementPointNumbersD[i];
                // Bars with fewer than 2 points, or already at 10, are skipped, so this method
                // never grows a bar beyond 10 points.
                if (n < 2 || n >= 10) continue;
                double ax = ReinforcementPointXRD[i, n - 1];
                double ay = ReinforcementPointYRD[i, n - 1];
                double az = ReinforcementPointZRD[i, n - 1];
                double bx = ReinforcementPointXRD[i, n];
                double by = ReinforcementPointYRD[i, n];
                double bz = ReinforcementPointZRD[i, n];
                ReinforcementPointNumbersD[i] = n + 1;
                ReinforcementPointXRD[i, n] = Math.Round((ax + bx) / 2, 4);
                ReinforcementPointYRD[i, n] = Math.Round((ay + by) / 2, 4);
                ReinforcementPointZRD[i, n] = Math.Round((az + bz) / 2, 4);
                ReinforcementPointXRD[i, n + 1] = bx;
                ReinforcementPointYRD[i, n + 1] = by;
                ReinforcementPointZRD[i, n + 1] = bz;
            }
            // The changed flag and undo snapshot are set even when no selected bar qualified.
            TheFileIsChanged = 1;
            try { PushUndoSnapshot(); } catch { }
            if (_glView != null) _glView.RebuildBarsKeepCamera();
            UpdateGlPropsHud();
            try { DrowBars(); } catch { }
        }

        /// <summary>
        /// Removes every intermediate point of each selected bar with more than 2 points: the last
        /// point is copied into slot 2, leaving a straight bar from the first point to the old end.
        /// </summary>
        private void GlDeleteKinkOnSelected()
        {
            for (int i = 1; i <= ReinforcementBarNumberD; i++)
            {
                if (ReinforcementSelectedD[i] != 1) continue;
                int n = ReinforcementPointNumbersD[i];
                if (n <= 2) continue;
                ReinforcementPointXRD[i, 2] = ReinforcementPointXRD[i, n];
                ReinforcementPointYRD[i, 2] = ReinforcementPointYRD[i, n];
                ReinforcementPointZRD[i, 2] = ReinforcementPointZRD[i, n];
                ReinforcementPointNumbersD[i] = 2;
            }
            TheFileIsChanged = 1;
            try { PushUndoSnapshot(); } catch { }
            if (_glView != null) _glView.RebuildBarsKeepCamera();
            UpdateGlPropsHud();
            try { DrowBars(); } catch { }
        }

        /// <summary>
        /// Kink generation is handed to ColumnStoryKinkBuilder. Unlike the add and delete buttons,
        /// any exception here is shown to the user instead of being swallowed, and undo is pushed
        /// only after the kinks apply.
        /// </summary>
        private void GlRegenerateKinksFromOverlay()
        {
            try
            {
                ColumnStoryKinkBuilder.ApplyKinks(this);
                TheFileIsChanged = 1;
                PushUndoSnapshot();
                if (_glView != null) _glView.Rebuild();
                UpdateGlPropsHud();
                DrowBars();
                DrowRedline();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "AMS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The reference is cleared after disposal, so the next refresh builds a fresh view instead
        /// of using a disposed one.
        /// </summary>
        private void DisposeGlView()
        {
            try
            {
                if (_glView != null)
                {
                    _glView.Dispose();
                    _glView = null;
                }
            }
            catch { }
        }

    // ----- Detailing view UI (right-click 3D context menu) -----
    private void EnsureViewContextMenu()
    {
        if (!DetailingOnlyMode || _viewContextMenu != null) return;
        _viewContextMenu = new ContextMenuStrip();
        _viewContextMenu.Opening += ViewContextMenu_Opening;
        _miViewLocalAxes = new ToolStripMenuItem();
        _miViewLocalAxes.CheckOnClick = true;
        _miViewLocalAxes.Click += (_, __) =>
        {
            if (_glView == null) return;
            _glView.ShowLocalAxes = _miViewLocalAxes.Checked;
            try { _glView.Render(); } catch { }
        };
        _miViewConnectedBeams = new ToolStripMenuItem();
        _miViewConnectedBeams.CheckOnClick = true;
        _miViewConnectedBeams.Click += (_, __) =>
        {
            if (_glView == null) return;
            _glView.ShowConnectedBeams = _miViewConnectedBeams.Checked;
            try { _glView.Render(); } catch { }
        };
        _viewContextMenu.Items.Add(_miViewLocalAxes);
        _viewContextMenu.Items.Add(_miViewConnectedBeams);
    }

    /// <summary>
    /// Sets the item texts through UiLang.T in the same three-language order, and mirrors the menu
    /// right-to-left when TheLanguage is 1.
    /// </summary>
    private void LocalizeViewContextMenu()
    {
        if (_miViewLocalAxes != null)
        {
            _miViewLocalAxes.Text = UiLang.T(
                "Show local axes",
                "إظهار المحاور المحلية",
                "Показать локальные оси");
        }
        if (_miViewConnectedBeams != null)
        {
            _miViewConnectedBeams.Text = UiLang.T(
                "Show connected beams (full spans + rebar)",
                "إظهار الجوائز المتصلة (فتحات كاملة + تسليح)",
                "Показать примыкающие балки (пролёты + арматура)");
        }
        if (_viewContextMenu != null)
        {
            _viewContextMenu.RightToLeft = Myglobals.TheLanguage == 1 ? RightToLeft.Yes : RightToLeft.No;
        }
    }

    /// <summary>
    /// Before each opening, the session is attached again, the texts are refreshed, and both items
    /// are enabled only while the 3D tab is active and a view exists. Their checks are reloaded
    /// from the view so they match its current flags.
    /// </summary>
    private void ViewContextMenu_Opening(object sender, CancelEventArgs e)
    {
        ColumnDesignerSession.Attach(this);
        LocalizeViewContextMenu();
        if (_miViewLocalAxes != null)
        {
            _miViewLocalAxes.Enabled = IsGl3dTabActive && _glView != null;
            _miViewLocalAxes.Checked = _glView != null && _glView.ShowLocalAxes;
        }
        if (_miViewConnectedBeams != null)
        {
            _miViewConnectedBeams.Enabled = IsGl3dTabActive && _glView != null;
            _miViewConnectedBeams.Checked = _glView != null && _glView.ShowConnectedBeams;
        }
    }

    /// <summary>
    /// Ensures and localizes the menu before showing it at the given client point; nothing is shown
    /// outside detailing-only mode.
    /// </summary>
    private void ShowViewContextMenu(Control host, Point clientLocation)
    {
        if (!DetailingOnlyMode || host == null) return;
        EnsureViewContextMenu();
        LocalizeViewContextMenu();
        _viewContextMenu.Show(host, clientLocation);
    }

    public void ShowDetailingViewContextMenu(Control host, Point clientLocation)
    {
        ShowViewContextMenu(host, clientLocation);
    }

    // ----- Detailing-only workspaces (2D pages + 3D tab, interaction + curve tab) -----
    private void ActivateDetailingWorkspace(bool show3d)
    {
        if (tabControl1 == null) return;
        ColumnDesignerSession.Attach(this);
        if (show3d)
        {
            try { EnsureGlTabUi(); } catch { }
        }
        TabPage target = show3d ? tabPage3 : tabPage2;
        if (target == null) return;
        // A page that was removed from the tab control cannot be selected until it is added back.
        if (!tabControl1.TabPages.Contains(target))
            tabControl1.TabPages.Add(target);
        if (DetailingOnlyMode && tabControl1.TabPages.Count > 1)
        {
            try { ShowDetailingTabHeaders(); } catch { }
        }
        if (!ReferenceEquals(tabControl1.SelectedTab, target))
            tabControl1.SelectedTab = target;
        if (show3d)
        {
            try { LayoutGlTab(); } catch { }
            try { EnsureGlViewAndRebuild(); } catch { }
            try { RequestGlSurfaceRefresh(); } catch { }
        }
        else if (DetailingOnlyMode)
        {
            // In detailing-only mode the 2D page also gets resized and an automatic fit scheduled
            // after the first render.
            try { resizeme(); } catch { }
            RenderDetailing2dFitted(forceFit: false);
            ScheduleDetailingAutoFit(forceFit: false);
        }
        else
        {
            RenderDetailing2dFitted(forceFit: false);
        }
    }

    /// <summary>
    /// Shows the interaction tab after building its UI, centres the split container, with a floor
    /// of 80, when it is wider than 200, then rebuilds the story list and the diagram.
    /// </summary>
    private void ActivateInteractionWorkspace()
    {
        if (tabControl1 == null) return;
        ColumnDesignerSession.Attach(this);
        try { EnsureInteractionTabUi(); } catch { }
        // Leaves without changing tabs if the interaction page could not be created.
        if (_tabInteraction == null) return;
        if (!tabControl1.TabPages.Contains(_tabInteraction))
            tabControl1.TabPages.Add(_tabInteraction);
        if (DetailingOnlyMode && tabControl1.TabPages.Count > 1)
        {
            try { ShowDetailingTabHeaders(); } catch { }
        }
        tabControl1.SelectedTab = _tabInteraction;
        try
        {
            if (_splitPm != null && _splitPm.Width > 200)
                _splitPm.SplitterDistance = Math.Max(80, _splitPm.Width / 2);
        }
        catch { }
        try
        {
            RebuildPmStoryList();
            RefreshInteractionDiagram();
        }
        catch { }
    }

    /// <summary>
    /// Axial is shown by default when its checkbox does not exist; every other diagram needs a
    /// checkbox that exists and is checked.
    /// </summary>
    private bool ShowDiagramAxial { get { return _chkDiagramAxial == null || _chkDiagramAxial.Checked; } }
    private bool ShowDiagramV22 { get { return _chkDiagramV22 != null && _chkDiagramV22.Checked; } }
    private bool ShowDiagramV33 { get { return _chkDiagramV33 != null && _chkDiagramV33.Checked; } }
    private bool ShowDiagramM22 { get { return _chkDiagramM22 != null && _chkDiagramM22.Checked; } }
    private bool ShowDiagramM33 { get { return _chkDiagramM33 != null && _chkDiagramM33.Checked; } }
    private bool ShowDiagramMoments { get { return ShowDiagramM22 || ShowDiagramM33; } }
    private bool ShowDiagramShear { get { return ShowDiagramV22 || ShowDiagramV33; } }
    private bool ShowDiagramDisplacement { get { return _chkDiagramDisp != null && _chkDiagramDisp.Checked; } }

    /// <summary>
    /// Counts the selected diagram kinds but returns at least 1, so callers never receive zero even
    /// when all boxes are cleared.
    /// </summary>
    private int CountEnabledDiagrams()
    {
        int count = 0;
        if (ShowDiagramAxial) count++;
        if (ShowDiagramV22) count++;
        if (ShowDiagramV33) count++;
        if (ShowDiagramM22) count++;
        if (ShowDiagramM33) count++;
        if (ShowDiagramDisplacement) count++;
        return count < 1 ? 1 : count;
    }
}
}
