/*
 * Shows a set of viewports as owner-drawn tabs inside one pane of a split view surface. Each tab
 * page's Tag holds its ViewportControl, and a private list tracks the same viewports. Views arrive
 * through OpenView, which creates and registers a session, or through AdoptViewport, which takes a
 * viewport moved from another pane. They leave through RemoveViewportCore, which either destroys
 * the session after save prompts or only detaches the control for a move. Any selection change,
 * whether by mouse, keyboard or code, ends in ActivateSelected, which binds render targets and
 * makes that session the active one. Mouse handlers add close glyphs, middle-click close, a
 * context menu, and tab dragging that passes a session id to the split host to move or split.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO.Classes.ViewHosting {
    /// <summary>
    /// In-document tab strip hosting viewports.
    /// </summary>
    public sealed class DocumentTabHost : UserControl {
        /// <summary>
        /// Owner-drawn tab strip. Every lookup in this class maps a tab back to its viewport
        /// through TabPage.Tag, compared by reference.
        /// </summary>
        private readonly DocumentTabsControl _tabs;
        private readonly MainForm _main;
        /// <summary>
        /// Built once in the constructor and disposed in Dispose; it is not a child control, so the
        /// base class would not dispose it.
        /// </summary>
        private ContextMenuStrip _tabMenu;
        private ToolStripMenuItem _moveToOtherPaneItem;
        /// <summary>
        /// Filled in insertion order. Each add also adds a tab page, and RemoveViewportCore removes
        /// the viewport from here before removing its page, so outside those calls the count
        /// matches the tab count.
        /// </summary>
        private readonly List<ViewportControl> _viewports = new List<ViewportControl>();
        /// <summary>
        /// Set on a left press over a tab and cleared on mouse up, on a new press, or once a drag
        /// starts. A drag can begin only while this is non-null.
        /// </summary>
        private ViewportControl _dragCandidate;
        private Point _dragStart;
        /// <summary>
        /// Side in pixels of the square close glyph. It is used for drawing, hit testing and the
        /// text and width reservations, so changing it moves all three together.
        /// </summary>
        private const int CloseBtnSize = 12;
        /// <summary>
        /// Custom data format carrying the session id string. The drop handlers accept only data
        /// that has this format.
        /// </summary>
        private const string DragFormatSessionId = "MIBEZO.ViewSessionId";

        /// <summary>
        /// The host and the inner strip both accept drops and share the same three handlers, so a
        /// drop on the border area acts like a drop on the strip. ApplyRightToLeft runs last
        /// because it needs both _tabs and the menu built just before it. It gets whether the
        /// global language value equals 1.
        /// </summary>
        public DocumentTabHost(MainForm main) {
            _main = main ?? throw new ArgumentNullException(nameof(main));
            Dock = DockStyle.Fill;
            BackColor = SystemColors.Control;
            BorderStyle = BorderStyle.FixedSingle;
            AllowDrop = true;

            // Fixed-size owner-drawn tabs. The 180 width is only a starting value;
            // RelayoutTabItemSize replaces it with one width fitted to the longest title.
            _tabs = new DocumentTabsControl {
                Dock = DockStyle.Fill,
                Name = "documentTabs",
                Appearance = TabAppearance.Normal,
                Multiline = false,
                DrawMode = TabDrawMode.OwnerDrawFixed,
                SizeMode = TabSizeMode.Fixed,
                ItemSize = new Size(180, 24),
                Padding = new Point(16, 4),
                AllowDrop = true,
                BackColor = SystemColors.Control
            };
            _tabs.DrawItem += Tabs_DrawItem;
            _tabs.SelectedIndexChanged += Tabs_SelectedIndexChanged;
            _tabs.MouseClick += Tabs_MouseClick;
            _tabs.MouseDown += Tabs_MouseDown;
            _tabs.MouseMove += Tabs_MouseMove;
            _tabs.MouseUp += Tabs_MouseUp;
            _tabs.DragEnter += Tabs_DragEnter;
            _tabs.DragOver += Tabs_DragOver;
            _tabs.DragDrop += Tabs_DragDrop;
            DragEnter += Tabs_DragEnter;
            DragOver += Tabs_DragOver;
            DragDrop += Tabs_DragDrop;

            Controls.Add(_tabs);
            BuildTabContextMenu();
            ApplyRightToLeft(Myglobals.TheLanguage == 1);
        }

        /// <summary>
        /// Switches tab layout and context menu to RTL for Arabic.
        /// Does not change application culture.
        /// </summary>
        public void ApplyRightToLeft(bool arabic) {
            // Each step is wrapped on its own, so a failure in one does not stop the rest. The
            // menu direction is assigned only when it differs.
            try { _tabs?.SetLayoutRightToLeft(arabic); } catch { }
            if (_tabMenu != null) {
                var rtl = arabic ? RightToLeft.Yes : RightToLeft.No;
                if (_tabMenu.RightToLeft != rtl)
                    _tabMenu.RightToLeft = rtl;
            }
            // Forced so the width is recomputed even while tab UI updates are suppressed.
            try { RelayoutTabStrip(); } catch { }
            try { _tabs?.Invalidate(); } catch { }
        }

        /// <summary>
        /// Exposes the live list as read-only; callers see later additions and removals through it.
        /// </summary>
        public IReadOnlyList<ViewportControl> Viewports => _viewports;

        public ViewportControl SelectedViewport =>
            // Under Mono, SelectedIndexChanged can come while the selected index is past the
            // pages the control holds; no tab is selected then.
            _tabs.SelectedIndex < 0 || _tabs.SelectedIndex >= _tabs.Controls.Count ? null : _tabs.SelectedTab.Tag as ViewportControl;

        /// <summary>
        /// A null session gets a default one for the kind. A passed session has its Kind
        /// overwritten, so the tab always has the requested kind. The session is registered with
        /// the shared manager before the viewport is initialised with it. Returns the new viewport,
        /// already selected.
        /// </summary>
        public ViewportControl OpenView(ViewKind kind, ViewSession session = null) {
            if (session == null)
                session = ViewSession.CreateDefault(kind);
            else
                session.Kind = kind;
            session.RefreshTitle();

            ViewSessionManager.Shared.Add(session);

            // The page name comes from the session id. RightToLeft is forced off on the page and
            // the viewport, so their content is not mirrored when the strip is right-to-left.
            var tabPage = new TabPage(session.Title) {
                Name = "tab_" + session.Id.ToString("N"),
                BorderStyle = BorderStyle.None,
                UseVisualStyleBackColor = true,
                RightToLeft = RightToLeft.No
            };

            var vp = new ViewportControl {
                Dock = DockStyle.Fill,
                RightToLeft = RightToLeft.No
            };
            vp.Initialize(_main, session);
            tabPage.Controls.Add(vp);
            tabPage.Tag = vp;

            // The Tag is set before the page is added and selected, because selecting can raise
            // SelectedIndexChanged, and SelectedViewport reads the viewport from that Tag.
            _viewports.Add(vp);
            _tabs.TabPages.Add(tabPage);
            _tabs.SelectedTab = tabPage;
            RelayoutTabItemSize();

            // Asks the split host, if there is one, to make this pane visible. The
            // ActivateSelected call then covers the case where selecting raised no change event.
            // If the session is already active, that call only prepares the viewport again.
            DocumentViewService.SplitHost?.EnsureHostVisible(this);
            ActivateSelected();
            return vp;
        }

        /// <summary>
        /// Closes the active tab. The surface must always keep at least one
        /// open view, so callers cannot accidentally remove the final one.
        /// </summary>
        public bool CloseSelected() {
            // Delegates to CloseViewport, so a missing selection returns false and the one-view
            // minimum applies.
            return CloseViewport(SelectedViewport);
        }

        /// <summary>
        /// Removes a viewport only while another view remains open anywhere
        /// in the split surface.
        /// </summary>
        public bool CloseViewport(ViewportControl vp) {
            // Returns false without changing anything for null, or when the whole split surface
            // has at most one viewport. A missing split host counts as zero, so nothing can close
            // then.
            if (vp == null) return false;
            if (CountAllOpenViewports() <= 1) return false;
            return RemoveViewportCore(vp, activateAfter: true, destroy: true);
        }

        /// <summary>
        /// Enumerates the split host's AllViewports, so the count spans every pane and not just
        /// this one. Returns 0 when no split host exists.
        /// </summary>
        private static int CountAllOpenViewports() {
            ViewSplitHost host = DocumentViewService.SplitHost;
            if (host == null) return 0;
            int n = 0;
            foreach (ViewportControl _ in host.AllViewports()) n++;
            return n;
        }

        /// <summary>Remove every tab and viewport from this host.</summary>
        public void ClearAllViews() {
            // Removes from the end so each index stays valid while the list shrinks. The one-view
            // minimum of CloseViewport does not apply here, and dirty-change prompts can still
            // cancel a removal. If a prompt is cancelled, the loop stops and the remaining views
            // stay open.
            while (_viewports.Count > 0)
                if (!RemoveViewportCore(_viewports[_viewports.Count - 1], activateAfter: false, destroy: true)) break;
            // Runs even when the loop stopped early on a cancelled prompt.
            ViewSessionManager.Shared.ClearActiveIfMissing();
        }

        /// <summary>
        /// Detaches a viewport from this host without closing its session (move to another pane).
        /// </summary>
        public bool DetachForMove(ViewportControl vp) {
            // destroy:false skips the save prompts, leaves the session registered and keeps the
            // viewport undisposed, so it can be passed to AdoptViewport on another host. Returns
            // false when vp is null or not hosted here.
            return RemoveViewportCore(vp, activateAfter: false, destroy: false);
        }

        /// <summary>Adopts an existing viewport/session as a tab in this host.</summary>
        public ViewportControl AdoptViewport(ViewportControl vp) {
            // Returns null for a viewport without a session. Returns vp unchanged if it is already
            // hosted here, so adopting twice adds no second tab. Unlike OpenView, it does not
            // register the session and does not call ActivateSelected itself. Activation happens
            // only if selecting the page raises SelectedIndexChanged.
            if (vp?.Session == null) return null;
            foreach (var existing in _viewports)
                if (ReferenceEquals(existing, vp)) return vp;

            vp.Session.RefreshTitle();
            var tabPage = new TabPage(vp.Session.Title) {
                Name = "tab_" + vp.Session.Id.ToString("N"),
                BorderStyle = BorderStyle.None,
                UseVisualStyleBackColor = true
            };
            vp.Dock = DockStyle.Fill;
            tabPage.Controls.Add(vp);
            tabPage.Tag = vp;

            _viewports.Add(vp);
            _tabs.TabPages.Add(tabPage);
            _tabs.SelectedTab = tabPage;
            RelayoutTabItemSize();
            DocumentViewService.SplitHost?.EnsureHostVisible(this);
            return vp;
        }

        /// <summary>
        /// The shared removal path. It finds the page whose Tag is vp and returns false if there is
        /// none. With destroy true, the save prompts run first and can veto; after that the session
        /// is removed and the embedded tool form disposed. With destroy false, the viewport is
        /// lifted off the page first. Returns true once the page is gone.
        /// </summary>
        private bool RemoveViewportCore(ViewportControl vp, bool activateAfter, bool destroy) {
            if (vp == null) return false;
            TabPage page = null;
            foreach (TabPage tp in _tabs.TabPages) {
                if (tp.Tag == vp) {
                    page = tp;
                    break;
                }
            }
            if (page == null) return false;

            // Each embedded editor or designer may prompt to save. A false return (the user
            // cancelled) aborts the close before anything is removed. An exception from the prompt
            // aborts the close as well.
            if (destroy) {
                var sheetResult = vp.EmbeddedSheetEditor;
                if (sheetResult != null) {
                    try {
                        if (!sheetResult.PromptAndFlushDirtyChanges()) return false;
                    } catch { return false; }
                }
                var beamResult = vp.EmbeddedBeamDesigner;
                // Designers flagged with SuppressCloseSideEffects skip their prompt. The sheet
                // editor has no such check and is always asked when present.
                if (beamResult != null && !beamResult.SuppressCloseSideEffects) {
                    try {
                        if (!beamResult.PromptAndFlushDirtyChanges()) return false;
                    } catch { return false; }
                }
                var columnResult = vp.EmbeddedColumnDesigner;
                if (columnResult != null && !columnResult.SuppressCloseSideEffects) {
                    try {
                        if (!columnResult.PromptAndFlushDirtyChanges()) return false;
                    } catch { return false; }
                }
                var stairResult = vp.EmbeddedStairDesigner;
                if (stairResult != null && !stairResult.SuppressCloseSideEffects) {
                    try {
                        if (!stairResult.PromptAndFlushDirtyChanges()) return false;
                    } catch { return false; }
                }
            }

            // Nothing after this point can cancel the removal.
            _viewports.Remove(vp);
            // A neighbour is selected before the selected tab goes, so the control never reads a
            // selected index past its last tab while the page is being removed.
            int at = _tabs.TabPages.IndexOf(page);
            // For example, with three tabs, closing selected tab 0 selects index 1 and closing
            // selected tab 2 selects index 1. Setting SelectedIndex raises SelectedIndexChanged,
            // so the neighbour is activated here already. A sole tab is removed with no selection
            // change.
            if (at == _tabs.SelectedIndex && _tabs.TabCount > 1) _tabs.SelectedIndex = at > 0 ? at - 1 : 1;
            if (destroy) {
                ViewSessionManager.Shared.Remove(vp.Session);
                vp.DisposeEmbeddedToolForm();
                _tabs.TabPages.Remove(page);
                page.Dispose();
            } else {
                // The viewport is taken out of the page and the Tag cleared before Dispose,
                // because disposing a control also disposes its child controls. This keeps the
                // viewport usable for adoption elsewhere.
                page.Controls.Remove(vp);
                page.Tag = null;
                _tabs.TabPages.Remove(page);
                page.Dispose();
            }
            RelayoutTabItemSize();

            // Notifies the split host whenever this host has no viewports left, both after closing
            // and after a move.
            if (_viewports.Count == 0)
                DocumentViewService.SplitHost?.NotifyHostBecameEmpty(this);

            // When asked to activate, this host activates its new selection. If it is empty, the
            // split host picks a remaining viewport in another pane.
            if (activateAfter && _viewports.Count > 0)
                ActivateSelected();
            else if (activateAfter && _viewports.Count == 0)
                DocumentViewService.SplitHost?.ActivateAnyRemainingViewport();
            return true;
        }

        /// <summary>
        /// Does nothing if vp is not hosted here. ActivateSelected is called directly as well,
        /// which covers a tab that was already selected and raised no change event.
        /// </summary>
        public void SelectViewport(ViewportControl vp) {
            if (vp == null) return;
            for (int i = 0; i < _tabs.TabCount; i++) {
                if (!ReferenceEquals(_tabs.TabPages[i].Tag, vp)) continue;
                _tabs.SelectedIndex = i;
                ActivateSelected();
                return;
            }
        }

        /// <summary>
        /// Works on the selected tab only. Unlike UpdateTabTitle, it ignores SuppressTabUi and
        /// always relayouts and repaints.
        /// </summary>
        public void UpdateSelectedTabTitle() {
            ViewportControl vp = SelectedViewport;
            if (vp?.Session == null || _tabs.SelectedTab == null) return;
            vp.Session.RefreshTitle();
            _tabs.SelectedTab.Text = vp.Session.Title;
            RelayoutTabItemSize();
            _tabs.Invalidate();
        }

        /// <summary>Sync a tab header with its session title (any tab, not only selected).</summary>
        public void UpdateTabTitle(ViewportControl vp) {
            if (vp?.Session == null) return;
            for (int i = 0; i < _tabs.TabCount; i++) {
                if (!ReferenceEquals(_tabs.TabPages[i].Tag, vp)) continue;
                // A null title becomes empty text. An unchanged title returns early, so nothing is
                // relaid out or repainted. While SuppressTabUi is set, the text still changes but
                // layout and repaint are skipped.
                string wantText = vp.Session.Title ?? "";
                if (string.Equals(_tabs.TabPages[i].Text, wantText, StringComparison.Ordinal))
                    return;
                _tabs.TabPages[i].Text = wantText;
                if (!DocumentViewService.SuppressTabUi) {
                    RelayoutTabItemSize();
                    _tabs.Invalidate();
                }
                return;
            }
        }

        /// <summary>
        /// Repaints the tab strip so the highlighted tab matches the active session.
        /// </summary>
        public void RefreshActiveTabChrome() {
            // Skipped after disposal and while tab UI updates are suppressed.
            if (IsDisposed || _tabs.IsDisposed) return;
            if (DocumentViewService.SuppressTabUi) return;
            _tabs.Invalidate();
        }

        /// <summary>
        /// Public entry point that forces the width calculation past SuppressTabUi.
        /// </summary>
        public void RelayoutTabStrip() => RelayoutTabItemSize(force: true);

        /// <summary>
        /// Uses one width for all tabs, taken from the widest title: text width plus CloseBtnSize
        /// plus 28, at least 100 and at most 420, with the height fixed at 24. For example, a
        /// 150-pixel title gives 150+12+28 = 190, and a 400-pixel title gives 440, clamped to 420.
        /// If measuring throws, 200 is used. ItemSize is assigned only when it differs.
        /// </summary>
        private void RelayoutTabItemSize(bool force = false) {
            // With no tabs, whatever size is set stays.
            if (_tabs.TabCount == 0) return;
            if (!force && DocumentViewService.SuppressTabUi) return;

            int maxWidth = 100;
            try {
                using (var g = _tabs.CreateGraphics()) {
                    for (int i = 0; i < _tabs.TabCount; i++) {
                        var sz = TextRenderer.MeasureText(g, _tabs.TabPages[i].Text, _tabs.Font,
                            Size.Empty, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                        maxWidth = Math.Max(maxWidth, sz.Width + CloseBtnSize + 28);
                    }
                }
            } catch {
                maxWidth = 200;
            }

            var newSize = new Size(Math.Min(maxWidth, 420), 24);
            if (_tabs.ItemSize.Width == newSize.Width && _tabs.ItemSize.Height == newSize.Height)
                return;
            _tabs.ItemSize = newSize;
        }

        /// <summary>
        /// Draws one tab in one of three states. A tab whose session is the application-wide active
        /// session gets accent colours and an underline. A selected tab whose session is not active
        /// gets gray text. All other tabs use the light background. The active check comes first,
        /// so it wins over selection.
        /// </summary>
        private void Tabs_DrawItem(object sender, DrawItemEventArgs e) {
            if (e.Index < 0 || e.Index >= _tabs.TabCount) return;
            TabPage page = _tabs.TabPages[e.Index];
            ViewportControl vp = page.Tag as ViewportControl;
            bool appActive = vp?.Session != null &&
                ReferenceEquals(vp.Session, ViewSessionManager.Shared.ActiveSession);
            bool isSelected = _tabs.SelectedIndex == e.Index;
            Rectangle r = e.Bounds;

            Color background;
            Color foreColor;
            Font font = _tabs.Font;
            if (appActive) {
                background = Color.FromArgb(232, 242, 254);
                foreColor = Color.FromArgb(20, 55, 100);
            } else if (isSelected) {
                background = SystemColors.Control;
                foreColor = SystemColors.GrayText;
            } else {
                background = SystemColors.ControlLight;
                foreColor = SystemColors.ControlText;
            }

            using (var bg = new SolidBrush(background))
                e.Graphics.FillRectangle(bg, r);

            // The text area leaves room for the close glyph. In right-to-left mode the glyph is on
            // the left, so the text starts CloseBtnSize+8 in and loses twice CloseBtnSize in
            // width. In left-to-right mode it loses CloseBtnSize+10 on the right, so a 180-pixel
            // tab leaves 158. The width never goes below 8.
            var textRect = r;
            bool rtl = _tabs.RightToLeft == RightToLeft.Yes;
            if (rtl) {
                textRect.X = r.Left + CloseBtnSize + 8;
                textRect.Width = Math.Max(8, r.Width - CloseBtnSize - CloseBtnSize);
            } else {
                textRect.Width = Math.Max(8, r.Width - CloseBtnSize - 10);
            }

            TextRenderer.DrawText(
                e.Graphics,
                page.Text,
                font,
                textRect,
                foreColor,
                TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

            // The glyph is dimmed when at most one viewport is open across all panes, matching
            // CloseViewport's refusal. It is counted again on every paint.
            var closeRect = GetCloseButtonRect(r, rtl);
            Color closeColor = CountAllOpenViewports() > 1
                ? (appActive ? Color.FromArgb(60, 60, 60) : SystemColors.GrayText)
                : SystemColors.ControlDark;
            using (var pen = new Pen(closeColor, 1.4f)) {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The cross is inset p pixels inside the square, so with the 12-pixel glyph each
                // stroke spans 6 pixels on each axis.
                int p = 3;
                e.Graphics.DrawLine(pen, closeRect.Left + p, closeRect.Top + p, closeRect.Right - p, closeRect.Bottom - p);
                e.Graphics.DrawLine(pen, closeRect.Right - p, closeRect.Top + p, closeRect.Left + p, closeRect.Bottom - p);
            }

            if (appActive) {
                using (var accentPen = new Pen(Color.FromArgb(40, 110, 180), 2f)) {
                    e.Graphics.DrawLine(accentPen,
                        r.Left + 2, r.Bottom - 2, r.Right - 2, r.Bottom - 2);
                }
            } else {
                using (var sep = new Pen(SystemColors.ControlDark)) {
                    e.Graphics.DrawLine(sep, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
                }
            }
        }

        /// <summary>
        /// A square of CloseBtnSize, 5 pixels in from the right edge, or the left edge in
        /// right-to-left mode, and centred vertically. For a tab at X 0 with width 180 and height
        /// 24 in left-to-right mode: left = 180-12-5 = 163 and top = 0+(24-12)/2 = 6. Drawing and
        /// MouseDown hit testing both use it, so they agree.
        /// </summary>
        private static Rectangle GetCloseButtonRect(Rectangle tabBounds, bool rtl = false) {
            int left = rtl ? tabBounds.Left + 5 : tabBounds.Right - CloseBtnSize - 5;
            return new Rectangle(
                left,
                tabBounds.Top + (tabBounds.Height - CloseBtnSize) / 2,
                CloseBtnSize, CloseBtnSize);
        }

        /// <summary>
        /// The items act on SelectedViewport at click time. A right press selects the tab under the
        /// pointer before the menu shows, so the items target that tab.
        /// </summary>
        private void BuildTabContextMenu() {
            _tabMenu = new ContextMenuStrip();
            var close = new ToolStripMenuItem("Close", null, (_, __) => CloseSelected());
            var closeOthers = new ToolStripMenuItem("Close Others", null, (_, __) => CloseOthersInHost());
            _moveToOtherPaneItem = new ToolStripMenuItem("Move to Other Pane", null, (_, __) => {
                DocumentViewService.SplitHost?.MoveViewportToOtherPane(SelectedViewport);
            });
            var newHGroup = new ToolStripMenuItem("New Horizontal Tab Group", null, (_, __) => {
                DocumentViewService.SplitHost?.MoveViewportToNewPane(
                    SelectedViewport,
                    Orientation.Vertical);
            });
            var newVGroup = new ToolStripMenuItem("New Vertical Tab Group", null, (_, __) => {
                DocumentViewService.SplitHost?.MoveViewportToNewPane(
                    SelectedViewport,
                    Orientation.Horizontal);
            });
            var sep = new ToolStripSeparator();
            var planNew = new ToolStripMenuItem("New Plan View", null, (_, __) => _main.OpenDocumentView(ViewKind.Plan));
            var view3dNew = new ToolStripMenuItem("New 3D View", null, (_, __) => _main.OpenDocumentView(ViewKind.View3D));
            var view3dRendered = new ToolStripMenuItem("3d View rendered", null, (_, __) => _main.ActivateOrOpenView3DRendered());
            var elevNew = new ToolStripMenuItem("New Elevation View", null, (_, __) => _main.OpenDocumentView(ViewKind.Elev));
            _tabMenu.Items.Add(close);
            _tabMenu.Items.Add(closeOthers);
            _tabMenu.Items.Add(_moveToOtherPaneItem);
            _tabMenu.Items.Add(newHGroup);
            _tabMenu.Items.Add(newVGroup);
            _tabMenu.Items.Add(sep);
            _tabMenu.Items.Add(planNew);
            _tabMenu.Items.Add(view3dNew);
            _tabMenu.Items.Add(view3dRendered);
            _tabMenu.Items.Add(elevNew);
            // Enabled states are worked out again on each opening. Close needs more than one view
            // across all panes, and Close Others more than one in this host. Splitting needs a
            // selection, a split host that can add a pane, and more than one view overall.
            _tabMenu.Opening += (_, __) => {
                close.Enabled = CountAllOpenViewports() > 1;
                closeOthers.Enabled = _viewports.Count > 1;
                bool hasSelection = SelectedViewport != null && DocumentViewService.SplitHost != null;
                _moveToOtherPaneItem.Enabled = hasSelection;
                bool allowSplit = hasSelection && DocumentViewService.SplitHost.CanAddPane
                    && CountAllOpenViewports() > 1;
                newHGroup.Enabled = allowSplit;
                newVGroup.Enabled = allowSplit;
            };
        }

        /// <summary>
        /// The other viewports are copied into a separate list first, because CloseViewport removes
        /// them from _viewports. A view whose save prompt is cancelled stays open, and the loop
        /// goes on to the next one.
        /// </summary>
        private void CloseOthersInHost() {
            ViewportControl keep = SelectedViewport;
            if (keep == null) return;
            var toClose = new List<ViewportControl>();
            foreach (var vp in _viewports)
                if (!ReferenceEquals(vp, keep)) toClose.Add(vp);
            foreach (var vp in toClose)
                CloseViewport(vp);
        }

        /// <summary>
        /// Keyboard and programmatic selection changes end in activation as well.
        /// </summary>
        private void Tabs_SelectedIndexChanged(object sender, EventArgs e) {
            ActivateSelected();
        }

        /// <summary>
        /// Finds the tab under the pointer. A left press on the close glyph closes that tab. A
        /// right press selects it, activates it and opens the menu. Any other left press selects it
        /// and arms a drag. A press outside every tab leaves _dragCandidate null.
        /// </summary>
        private void Tabs_MouseDown(object sender, MouseEventArgs e) {
            _dragCandidate = null;
            for (int i = 0; i < _tabs.TabCount; i++) {
                Rectangle r = _tabs.GetTabRect(i);
                if (!r.Contains(e.Location)) continue;

                if (e.Button == MouseButtons.Left &&
                    GetCloseButtonRect(r, _tabs.RightToLeft == RightToLeft.Yes).Contains(e.Location)) {
                    var vp = _tabs.TabPages[i].Tag as ViewportControl;
                    CloseViewport(vp);
                    return;
                }

                if (e.Button == MouseButtons.Right) {
                    _tabs.SelectedIndex = i;
                    ActivateSelected();
                    _tabMenu?.Show(_tabs, e.Location);
                    return;
                }

                if (e.Button == MouseButtons.Left) {
                    // Clicking the already-selected tab does not raise SelectedIndexChanged,
                    // so activate it explicitly.
                    if (_tabs.SelectedIndex != i)
                        _tabs.SelectedIndex = i;
                    else
                        ActivateSelected();
                    _dragCandidate = _tabs.TabPages[i].Tag as ViewportControl;
                    _dragStart = e.Location;
                }
                return;
            }
        }

        private void Tabs_MouseMove(object sender, MouseEventArgs e) {
            // Waits while the pointer stays within the system drag threshold on both axes. Moving
            // past it on either axis starts the drag.
            if (_dragCandidate == null || e.Button != MouseButtons.Left) return;
            if (Math.Abs(e.X - _dragStart.X) < SystemInformation.DragSize.Width &&
                Math.Abs(e.Y - _dragStart.Y) < SystemInformation.DragSize.Height) return;

            var vp = _dragCandidate;
            // Cleared before DoDragDrop so one press starts at most one drag. DoDragDrop does not
            // return until the drag ends.
            _dragCandidate = null;
            if (vp?.Session == null) return;

            var data = new DataObject();
            // Only the session id string is carried. The drop side hands it to the split host,
            // which finds the viewport.
            data.SetData(DragFormatSessionId, vp.Session.Id.ToString("N"));
            _tabs.DoDragDrop(data, DragDropEffects.Move);
        }

        private void Tabs_MouseUp(object sender, MouseEventArgs e) {
            _dragCandidate = null;
        }

        /// <summary>
        /// Accepts only data carrying the session-id format, as a move; everything else is refused.
        /// </summary>
        private void Tabs_DragEnter(object sender, DragEventArgs e) {
            if (e.Data != null && e.Data.GetDataPresent(DragFormatSessionId))
                e.Effect = DragDropEffects.Move;
            else
                e.Effect = DragDropEffects.None;
        }

        private void Tabs_DragOver(object sender, DragEventArgs e) {
            if (e.Data == null || !e.Data.GetDataPresent(DragFormatSessionId)) {
                e.Effect = DragDropEffects.None;
                return;
            }
            e.Effect = DragDropEffects.Move;
        }

        private void Tabs_DragDrop(object sender, DragEventArgs e) {
            if (e.Data == null || !e.Data.GetDataPresent(DragFormatSessionId)) return;
            var idStr = e.Data.GetData(DragFormatSessionId) as string;
            if (string.IsNullOrEmpty(idStr)) return;

            var host = DocumentViewService.SplitHost;
            if (host == null) return;

            // e.X and e.Y are in screen coordinates and are converted to the strip's client space.
            // The edge zones are the last 28 pixels; with a client width of 600, a drop at X 580
            // is on the right edge (580 >= 572). Bottom is checked first, so a corner drop splits
            // below. When no pane can be added, any drop moves the view into this host.
            var pt = _tabs.PointToClient(new Point(e.X, e.Y));
            // Right-edge drop → split into a new pane (tab-group) on the right.
            bool dropRight = pt.X >= Math.Max(0, _tabs.ClientSize.Width - 28);
            // Bottom-edge drop → split into a new tab-group stacked below.
            bool dropBottom = pt.Y >= Math.Max(0, _tabs.ClientSize.Height - 28);

            if (dropBottom && host.CanAddPane) {
                host.MoveViewportBySessionIdToNewPane(idStr, Orientation.Horizontal);
            } else if (dropRight && host.CanAddPane) {
                host.MoveViewportBySessionIdToNewPane(idStr, Orientation.Vertical);
            } else {
                host.MoveViewportBySessionIdToHost(idStr, this);
            }
        }

        /// <summary>
        /// A middle click closes the tab under the pointer, with the same one-view rule as the
        /// close glyph.
        /// </summary>
        private void Tabs_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Middle) return;
            for (int i = 0; i < _tabs.TabCount; i++) {
                if (!_tabs.GetTabRect(i).Contains(e.Location)) continue;
                var vp = _tabs.TabPages[i].Tag as ViewportControl;
                CloseViewport(vp);
                return;
            }
        }

        /// <summary>
        /// Always binds render targets to the selected viewport. If its session is already active,
        /// it only prepares the viewport again or reactivates the rendered-3D host, with no render.
        /// Otherwise it sets the session active and notifies the service. Plan, elevation and 3D
        /// views are then prepared and rendered, beam and column designers get their globals set,
        /// and kinds that are not embedded tools are rendered.
        /// </summary>
        public void ActivateSelected() {
            ViewportControl vp = SelectedViewport;
            if (vp == null) return;
            bool sessionChanged = !ReferenceEquals(
                ViewSessionManager.Shared.ActiveSession, vp.Session);

            ViewRenderTargets.BindViewport(vp);
            if (!sessionChanged) {
                if (vp.Session.Kind == ViewKind.View3DRendered) {
                    try { vp.EmbeddedRenderForm?.EnsureEmbeddedHostActive(); } catch { }
                }
                else if (vp.Session.Kind == ViewKind.Plan)
                    DocumentViewService.PreparePlanViewportForInteraction(vp);
                else if (vp.Session.Kind == ViewKind.Elev)
                    DocumentViewService.PrepareElevViewportForInteraction(vp);
                else if (vp.Session.Kind == ViewKind.View3D)
                    DocumentViewService.Prepare3dViewportForInteraction(vp);
                return;
            }
            ViewSessionManager.Shared.SetActive(vp.Session);
            DocumentViewService.NotifyViewportActivated(vp);
            if (vp.Session.Kind == ViewKind.View3DRendered) {
                try { vp.EmbeddedRenderForm?.EnsureEmbeddedHostActive(); } catch { }
            }
            else if (vp.Session.Kind.IsEmbeddedTool()) {
                if (vp.Session.Kind == ViewKind.BeamDesigner) {
                    vp.EmbeddedBeamDesigner?.ActivateDesignerSessionGlobals();
                } else if (vp.Session.Kind == ViewKind.ColumnDesigner) {
                    vp.EmbeddedColumnDesigner?.ActivateDesignerSessionGlobals();
                }
            }
            else if (vp.Session.Kind == ViewKind.Plan) {
                DocumentViewService.PreparePlanViewportForInteraction(vp);
                DocumentViewService.RenderViewport(vp);
            }
            else if (vp.Session.Kind == ViewKind.Elev) {
                DocumentViewService.PrepareElevViewportForInteraction(vp);
                DocumentViewService.RenderViewport(vp);
            }
            else if (vp.Session.Kind == ViewKind.View3D) {
                DocumentViewService.Prepare3dViewportForInteraction(vp);
                DocumentViewService.RenderViewport(vp);
            }
            else {
                DocumentViewService.RenderViewport(vp);
            }
        }

        /// <summary>
        /// Evaluated lazily, one viewport per step, reading the list as it stands at that moment.
        /// Each hosted viewport's Session is dereferenced.
        /// </summary>
        public IEnumerable<ViewportControl> AllOfKind(ViewKind kind) {
            for (int i = 0; i < _viewports.Count; i++)
                if (_viewports[i].Session.Kind == kind) yield return _viewports[i];
        }

        public void LayoutBitmaps() {
            // Asks each hosted viewport to size its bitmap from its current layout.
            foreach (var vp in _viewports) vp.SyncBitmapSizeFromLayout();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Only the menu needs explicit disposal. The tab strip and its pages are child
                // controls, which the base class disposes.
                _tabMenu?.Dispose();
                _tabMenu = null;
            }
            base.Dispose(disposing);
        }
    }
}
