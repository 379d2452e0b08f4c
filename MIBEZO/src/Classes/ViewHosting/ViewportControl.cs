/*
 * Hosts one document view inside a tab. Plan, elevation and 3D views use a base PictureBox with a
 * transparent overlay child; tool document kinds instead embed a non-top-level form. Initialize
 * must follow construction: it stores the host MainForm and session, then either embeds the tool
 * form or wires overlay mouse and paint events. Overlay input binds this viewport's boxes in
 * ViewRenderTargets and makes its session active through ViewSessionManager. It then forwards to
 * the matching DocumentView_ handler on the host and captures the resulting Myglobals state back
 * into the session. Closing an embedded tool form is redirected to the tab host, so the viewport,
 * not the form, decides when the form is disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO.Classes.ViewHosting
{
    /// <summary>
    /// One hosted viewport.
    /// </summary>
    public sealed class ViewportControl : UserControl
    {
        private MainForm _host;
        private Form _toolForm;
        /// <summary>
        /// Set only while DisposeEmbeddedToolForm runs, so OnToolFormClosing lets that close
        /// through instead of cancelling it.
        /// </summary>
        private bool _allowToolFormDispose;
        /// <summary>
        /// Keeps at most one deferred layout retry queued at a time.
        /// </summary>
        private bool _toolLayoutRetryPending;

        public ViewSession Session { get; private set; }
        public PictureBox BaseBox { get; }
        public PictureBox OverlayBox { get; }
        public MainForm Host => _host;

        /// <summary>
        /// These are typed views of the one hosted form; at most one is non-null, and all are null
        /// for plan, elevation and 3D views or after teardown.
        /// </summary>
        public SheetEditorForm EmbeddedSheetEditor => _toolForm as SheetEditorForm;
        public BeamDesignerForm EmbeddedBeamDesigner => _toolForm as BeamDesignerForm;
        public ColumnDesignerForm EmbeddedColumnDesigner => _toolForm as ColumnDesignerForm;
        public MIBEZO.ShearWallDesigner.ShearWallDesignerForm EmbeddedShearWallDesigner =>
            _toolForm as MIBEZO.ShearWallDesigner.ShearWallDesignerForm;
        public MIBEZO.ShearWallDesigner.ShearWallPierForm EmbeddedShearWallPier =>
            _toolForm as MIBEZO.ShearWallDesigner.ShearWallPierForm;
        public StairForm EmbeddedStairDesigner => _toolForm as StairForm;
        public FoundationDesignForm EmbeddedFoundationDesigner => _toolForm as FoundationDesignForm;
        public RenderForm EmbeddedRenderForm => _toolForm as RenderForm;

        private static bool IsToolDocument(ViewKind kind) => ViewKindUtil.IsEmbeddedTool(kind);

        public ViewportControl()
        {
            this.SuspendLayout();

            BaseBox = new PictureBox
            {
                Name = "viewportBase",
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                BorderStyle = BorderStyle.None,
                TabStop = false
            };

            OverlayBox = new PictureBox
            {
                Name = "viewportOverlay",
                Dock = DockStyle.Fill,
                BackColor = Color.Transparent,
                TabStop = false
            };

            Controls.Add(BaseBox);
            // The overlay is a child of the base box rather than of this control, so its
            // transparent background shows the base box's image beneath it.
            BaseBox.Controls.Add(OverlayBox);

            RightToLeft = RightToLeft.No;

            // Layout is not forced here; the real size is only known once the control is placed in
            // its tab.
            ResumeLayout(performLayout: false);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle &= ~0x00400000; // WS_EX_LAYOUTRTL
                return cp;
            }
        }

        public void Initialize(MainForm host, ViewSession session)
        {
            _host = host ?? throw new ArgumentNullException(nameof(host));
            Session = session ?? throw new ArgumentNullException(nameof(session));
            // Ties the control's name to its session's Id.
            Name = "viewport_" + session.Id.ToString("N");

            // Tool kinds never get overlay input wiring, and plan, elevation and 3D kinds never
            // get a tool form.
            if (IsToolDocument(session.Kind))
                EmbedToolForm();
            else
                WireInput();
        }

        private void EmbedToolForm()
        {
            // The boxes are hidden before the kind check, so a kind with no matching form leaves
            // the viewport showing neither boxes nor a form.
            BaseBox.Visible = false;
            OverlayBox.Visible = false;

            // A second call with a form already embedded only re-hides the boxes.
            if (_toolForm != null) return;

            // The kind picks the form type; for beam and column the session's DetailingOnly flags
            // choose the reinforcement-detailing variant instead of the full designer.
            if (Session.Kind == ViewKind.SectionDesigner)
                _toolForm = new SectionDrawForm();
            else if (Session.Kind == ViewKind.BeamDesigner)
                _toolForm = Session.BeamDetailingOnly
                    ? new BeamReinforcementDetailingForm()
                    : new BeamDesignerForm();
            else if (Session.Kind == ViewKind.ColumnDesigner)
                _toolForm = Session.ColumnDetailingOnly
                    ? new ColumnReinforcementDetailingForm()
                    : new ColumnDesignerForm();
            else if (Session.Kind == ViewKind.ShearWallDesigner)
                _toolForm = new MIBEZO.ShearWallDesigner.ShearWallDesignerForm(Session.ShearWallPier);
            else if (Session.Kind == ViewKind.ShearWallPier)
                _toolForm = new MIBEZO.ShearWallDesigner.ShearWallPierForm(Session.ShearWallPier);
            else if (Session.Kind == ViewKind.StairDesigner)
                _toolForm = new StairForm();
            else if (Session.Kind == ViewKind.FoundationDesigner)
            {
                var fd = new FoundationDesignForm();
                fd.BoundShellIndex = Session.FootingShellIndex;
                _toolForm = fd;
            }
            else if (Session.Kind == ViewKind.Sheet)
                _toolForm = new SheetEditorForm();
            else if (Session.Kind == ViewKind.View3DRendered)
            {
                var rf = new RenderForm(embedded: true);
                rf.HostedSession = Session;
                _toolForm = rf;
            }
            else
                return;

            // These settings turn the form into a borderless child control. Clearing its minimum
            // and maximum sizes lets Dock.Fill size it freely, and its right-to-left settings
            // match this control's.
            _toolForm.TopLevel = false;
            _toolForm.FormBorderStyle = FormBorderStyle.None;
            _toolForm.ControlBox = false;
            _toolForm.ShowInTaskbar = false;
            _toolForm.AutoSize = false;
            _toolForm.MinimumSize = Size.Empty;
            _toolForm.MaximumSize = Size.Empty;
            _toolForm.WindowState = FormWindowState.Normal;
            _toolForm.Dock = DockStyle.Fill;
            _toolForm.RightToLeft = RightToLeft.No;
            _toolForm.RightToLeftLayout = false;
            RightToLeft = RightToLeft.No;
            // Closing from inside the tool is intercepted here and routed through the tab host.
            _toolForm.FormClosing += OnToolFormClosing;
            Controls.Add(_toolForm);
            _toolForm.Show();
            _toolForm.BringToFront();

            // Removing before adding keeps exactly one handler even if embedding runs again.
            SizeChanged -= OnToolHostSizeChanged;
            SizeChanged += OnToolHostSizeChanged;
            // Deferred because the control's size is often not final at this point.
            ScheduleToolFormLayout();
        }

        private void ScheduleToolFormLayout()
        {
            // Once a handle exists, ApplyToolFormLayout is queued with BeginInvoke so it runs
            // after the current message processing; if BeginInvoke throws, layout runs immediately
            // instead.
            if (IsDisposed) return;

            if (IsHandleCreated)
            {
                try { BeginInvoke(new Action(ApplyToolFormLayout)); }
                catch { ApplyToolFormLayout(); }
                return;
            }

            // Without a handle, a one-shot HandleCreated handler unsubscribes itself and
            // reschedules, so the layout happens once the handle exists.
            EventHandler onCreated = null;
            onCreated = (_, __) =>
            {
                HandleCreated -= onCreated;
                ScheduleToolFormLayout();
            };
            HandleCreated += onCreated;
        }

        private void OnToolHostSizeChanged(object sender, EventArgs e)
        {
            ApplyToolFormLayout();
        }

        /// <summary>Call when embedding a detailing form on an existing open tab (not the first OnLoad).</summary>
        public void RefreshToolFormLayout()
        {
            ApplyToolFormLayout();
        }

        private void ApplyToolFormLayout()
        {
            if (_toolForm == null || _toolForm.IsDisposed) return;

            // A client area under 20 px in either dimension, such as 0×0 while the tab is still
            // being created, counts as not laid out yet. In that case layout is retried later
            // rather than shrinking the form to nothing.
            if (this.ClientSize.Width < 20 || this.ClientSize.Height < 20)
            {
                ScheduleToolFormLayoutRetry();
                return;
            }

            // Bounds are set explicitly as well as through Dock.Fill, before each form type
            // adjusts its own internal layout.
            _toolForm.Bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);

            if (_toolForm is BeamDesignerForm beam)
                beam.ApplyEmbeddedHostLayout();
            else if (_toolForm is ColumnDesignerForm col)
                col.ApplyEmbeddedHostLayout();
            else if (_toolForm is StairForm stair)
                stair.ApplyEmbeddedHostLayout();
            else if (_toolForm is FoundationDesignForm foundation)
                foundation.ApplyEmbeddedHostLayout();
            else if (_toolForm is SheetEditorForm sheetEditor)
            {
                // The sheet editor is fitted to its paper only while it reports that it still
                // needs an initial fit; plain resizes after that do not refit it.
                if (sheetEditor.NeedsInitialFit)
                    sheetEditor.RequestFitPaper();
            }
            else if (_toolForm is RenderForm embeddedRender)
            {
                embeddedRender.ApplyEmbeddedHostLayout();
                // The render form is asked to activate its embedded host only when
                // Myglobals.GLopened is 0; errors from invalidating it are ignored.
                if (Myglobals.GLopened == 0)
                    embeddedRender.EnsureEmbeddedHostActive();
                try { embeddedRender.Invalidate(); } catch { }
            }
        }

        private void ScheduleToolFormLayoutRetry()
        {
            // No retry is queued without a handle; the HandleCreated path in
            // ScheduleToolFormLayout covers that case.
            if (_toolLayoutRetryPending || !IsHandleCreated) return;
            _toolLayoutRetryPending = true;
            try
            {
                // The retry calls ApplyToolFormLayout again, which queues another retry if the
                // size is still under 20 px. This repeats through the message queue until the area
                // is large enough or the form is gone.
                BeginInvoke(new Action(() =>
                {
                    _toolLayoutRetryPending = false;
                    try { ApplyToolFormLayout(); } catch { }
                }));
            }
            catch
            {
                // Clearing the flag when BeginInvoke fails lets a later call queue a retry again.
                _toolLayoutRetryPending = false;
            }
        }

        private void OnToolFormClosing(object sender, FormClosingEventArgs e)
        {
            // Lets the close through during explicit disposal, and respects a cancel already set
            // by another handler.
            if (_allowToolFormDispose) return;
            if (e.Cancel) return;

            // The form never closes itself. If a split host contains this viewport, the whole tab
            // is closed through it; otherwise only the embedded form is disposed.
            e.Cancel = true;

            var tabHost = DocumentViewService.SplitHost?.HostContaining(this);
            if (tabHost != null)
                tabHost.CloseViewport(this);
            else
                DisposeEmbeddedToolForm();
        }

        /// <summary>Before host teardown — flush and close owned overlays / suppress validate on close.</summary>
        public void PrepareToolFormForHostTeardown()
        {
            // For the beam, column and stair forms, unsaved changes are flushed silently unless
            // side effects are already suppressed. The changed flag is then cleared and side
            // effects suppressed, so a repeat call does not flush again. Flush errors are
            // swallowed so teardown continues.
            if (_toolForm is BeamDesignerForm beam)
            {
                try { beam.CloseHostedOverlayWindows(); } catch { }
                if (!beam.SuppressCloseSideEffects)
                {
                    try { beam.FlushDirtyChangesSilent(); } catch { }
                }

                beam.TheFileIsChanged = 0;
                beam.SuppressCloseSideEffects = true;
            }
            else if (_toolForm is ColumnDesignerForm col)
            {
                if (!col.SuppressCloseSideEffects)
                {
                    try { col.FlushDirtyChangesSilent(); } catch { }
                }

                col.TheFileIsChanged = 0;
                col.SuppressCloseSideEffects = true;
            }
            else if (_toolForm is StairForm stair)
            {
                if (!stair.SuppressCloseSideEffects)
                {
                    try { stair.FlushDirtyChangesSilent(); } catch { }
                }

                stair.TheFileIsChanged = 0;
                stair.SuppressCloseSideEffects = true;
            }
            else if (_toolForm is SheetEditorForm sheet)
            {
                // The sheet editor has no suppress flag, so it is flushed on every call.
                try { sheet.FlushDirtyChangesSilent(); } catch { }
            }
            else if (_toolForm is FoundationDesignForm foundation)
            {
                try { foundation.CloseOwnedDesignWindow(); } catch { }
            }
            else if (_toolForm is RenderForm render)
            {
                render.SuppressCloseSideEffects = true;
            }
        }

        /// <summary>
        /// Explicit teardown of the embedded tool form.
        /// </summary>
        public void DisposeEmbeddedToolForm()
        {
            // Repeat calls do nothing, because the first call leaves _toolForm null.
            if (_toolForm == null) return;

            // The flag plus the unhooked handler keep a FormClosing raised during Dispose from
            // being cancelled and rerouted.
            _allowToolFormDispose = true;
            try
            {
                _toolForm.FormClosing -= OnToolFormClosing;
                PrepareToolFormForHostTeardown();
                if (!_toolForm.IsDisposed)
                    _toolForm.Dispose();
            }
            catch { }
            finally
            {
                // Runs even when teardown throws, so the viewport never keeps a half-disposed form
                // or a stuck flag.
                _toolForm = null;
                _allowToolFormDispose = false;
            }
        }

        public void DisposeSectionDesigner() => DisposeEmbeddedToolForm();

        protected override void Dispose(bool disposing)
        {
            // The tool form is torn down, with its flush, before the base class disposes the child
            // controls.
            if (disposing)
                DisposeEmbeddedToolForm();
            base.Dispose(disposing);
        }

        private void WireInput()
        {
            if (_host == null || Session == null) return;
            if (IsToolDocument(Session.Kind)) return;

            // Unsubscribing before subscribing keeps one handler per event when WireInput runs
            // more than once.
            OverlayBox.MouseMove -= OnOverlayMouseMove;
            OverlayBox.MouseDown -= OnOverlayMouseDown;
            OverlayBox.MouseUp -= OnOverlayMouseUp;
            OverlayBox.MouseClick -= OnOverlayMouseClick;
            OverlayBox.MouseDoubleClick -= OnOverlayMouseDoubleClick;
            OverlayBox.MouseWheel -= OnOverlayMouseWheel;
            OverlayBox.MouseLeave -= OnOverlayMouseLeave;
            OverlayBox.Paint -= OnOverlayPaint;

            OverlayBox.MouseMove += OnOverlayMouseMove;
            OverlayBox.MouseDown += OnOverlayMouseDown;
            OverlayBox.MouseUp += OnOverlayMouseUp;
            OverlayBox.MouseClick += OnOverlayMouseClick;
            OverlayBox.MouseDoubleClick += OnOverlayMouseDoubleClick;
            OverlayBox.MouseWheel += OnOverlayMouseWheel;
            OverlayBox.MouseLeave += OnOverlayMouseLeave;
            OverlayBox.Paint += OnOverlayPaint;
        }

        private void ActivateOnClick()
        {
            // Order matters. Binding comes first so renderers target these boxes. SetActive then
            // captures the outgoing session and applies this one to Myglobals. Only after that
            // does the service get notified and the kind-specific preparation run.
            ViewRenderTargets.BindViewport(this);
            ViewSessionManager.Shared.SetActive(Session);
            DocumentViewService.NotifyViewportActivated(this);
            if (Session.Kind == ViewKind.Plan)
                DocumentViewService.PreparePlanViewportForInteraction(this);
            else if (Session.Kind == ViewKind.Elev)
                DocumentViewService.PrepareElevViewportForInteraction(this);
            else if (Session.Kind == ViewKind.View3D)
                DocumentViewService.Prepare3dViewportForInteraction(this);
        }

        /// <summary>Call when the user clicks inside an embedded tool (not only the parent host panel).</summary>
        public void ActivateFromEmbeddedTool()
        {
            // Before Initialize there is no session, so nothing happens.
            if (Session == null) return;

            ActivateOnClick();
            // This also selects this viewport's tab in its split host. The beam and column
            // designers then apply their own session globals, after this viewport's session has
            // been applied.
            DocumentViewService.SplitHost?.HostContaining(this)?.SelectViewport(this);

            if (_toolForm is BeamDesignerForm beam)
                beam.ActivateDesignerSessionGlobals();
            else if (_toolForm is ColumnDesignerForm col)
                col.ActivateDesignerSessionGlobals();
        }

        public static ViewportControl FindParentViewport(Control control)
        {
            // The walk includes the starting control, so the nearest ViewportControl ancestor is
            // returned; null if there is none.
            for (Control c = control; c != null; c = c.Parent)
            {
                if (c is ViewportControl vp)
                    return vp;
            }
            return null;
        }

        /// <summary>Call from embedded tools so input routes to the correct tab even if the host panel does not respond.</summary>
        public static void ActivateFromEmbeddedTool(Control child)
        {
            var vp = FindParentViewport(child);
            vp?.ActivateFromEmbeddedTool();
        }

        private void BindIfAlreadyActive()
        {
            if (ReferenceEquals(ViewSessionManager.Shared.ActiveSession, Session))
                ViewRenderTargets.BindViewport(this);
        }

        private bool IsThisViewportActive()
        {
            return ReferenceEquals(ViewSessionManager.Shared.ActiveSession, Session);
        }

        private void OnOverlayMouseMove(object sender, MouseEventArgs e)
        {
            // Moves over an inactive viewport are ignored; it must first be activated by a press
            // or a wheel.
            if (!IsThisViewportActive()) return;
            BindIfAlreadyActive();
            switch (Session.Kind)
            {
                case ViewKind.Plan:
                    _host.DocumentView_PlanMouseMove(sender, e);
                    break;
                case ViewKind.Elev:
                    _host.DocumentView_ElevMouseMove(sender, e);
                    break;
                case ViewKind.View3D:
                    _host.DocumentView_View3DMouseMove(sender, e);
                    break;
            }
            // While any of these Myglobals flags is 1, the session's view state is captured on
            // every move, not only on release.
            if (Myglobals.TahreekMaskat2d == 1 || Myglobals.TahreekMaskat3d == 1 ||
                Myglobals.TahreekMaskatelev == 1 || Myglobals.MoveVeiw == 1 ||
                Myglobals.Rotate3DVeiw == 1)
            {
                Session.CaptureFromMyglobals(false, false, false);
            }
        }

        private void OnOverlayMouseDown(object sender, MouseEventArgs e)
        {
            // A press always activates this viewport, which is how a view becomes active; focus
            // then moves to the overlay.
            ActivateOnClick();
            OverlayBox.Focus();
            switch (Session.Kind)
            {
                case ViewKind.Plan:
                    _host.DocumentView_PlanMouseDown(sender, e);
                    break;
                case ViewKind.Elev:
                    _host.DocumentView_ElevMouseDown(sender, e);
                    break;
                case ViewKind.View3D:
                    _host.DocumentView_View3DMouseDown(sender, e);
                    break;
            }
        }

        private void OnOverlayMouseUp(object sender, MouseEventArgs e)
        {
            if (!IsThisViewportActive()) return;
            if (Session.Kind == ViewKind.Plan)
                DocumentViewService.PreparePlanViewportForInteraction(this);
            else if (Session.Kind == ViewKind.Elev)
                DocumentViewService.PrepareElevViewportForInteraction(this);
            else if (Session.Kind == ViewKind.View3D)
                DocumentViewService.Prepare3dViewportForInteraction(this);
            else
                BindIfAlreadyActive();

            switch (Session.Kind)
            {
                case ViewKind.Plan:
                    _host.DocumentView_PlanMouseUp(sender, e);
                    break;
                case ViewKind.Elev:
                    _host.DocumentView_ElevMouseUp(sender, e);
                    break;
                case ViewKind.View3D:
                    _host.DocumentView_View3DMouseUp(sender, e);
                    break;
            }
            // After the host handler, the selection-drag sibling-refresh suppression is cleared
            // and every open render form refreshes its selection display, with errors ignored.
            // State is captured into this session and then into whichever session is active once
            // the host handler has run.
            DocumentViewService.SuppressSiblingRefreshForSelectionDrag = false;
            try { RenderForm.RefreshAllOpenSelectionDisplay(); } catch { }
            Session.CaptureFromMyglobals(false, false, false);
            ViewSessionManager.Shared.CaptureActiveFromMyglobals();
        }

        private void OnOverlayMouseClick(object sender, MouseEventArgs e)
        {
            if (!IsThisViewportActive()) return;
            if (Session.Kind == ViewKind.Plan)
                DocumentViewService.PreparePlanViewportForInteraction(this);
            else if (Session.Kind == ViewKind.Elev)
                DocumentViewService.PrepareElevViewportForInteraction(this);
            else if (Session.Kind == ViewKind.View3D)
                DocumentViewService.Prepare3dViewportForInteraction(this);
            else
                BindIfAlreadyActive();
            switch (Session.Kind)
            {
                case ViewKind.Plan:
                    _host.DocumentView_PlanMouseClick(sender, e);
                    break;
                case ViewKind.Elev:
                    _host.DocumentView_ElevMouseClick(sender, e);
                    break;
                case ViewKind.View3D:
                    _host.DocumentView_View3DMouseClick(sender, e);
                    break;
            }
        }

        private void OnOverlayMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Like a press, a double-click activates this viewport unconditionally before
            // forwarding.
            ActivateOnClick();
            switch (Session.Kind)
            {
                case ViewKind.Plan:
                    _host.DocumentView_PlanMouseDoubleClick(sender, e);
                    break;
                case ViewKind.Elev:
                    _host.DocumentView_ElevMouseDoubleClick(sender, e);
                    break;
                case ViewKind.View3D:
                    _host.DocumentView_View3DMouseDoubleClick(sender, e);
                    break;
            }
        }

        private void OnOverlayMouseWheel(object sender, MouseEventArgs e)
        {
            bool handled = false;
            try
            {
                // Wheel often arrives on the child's overlay even when the parent panel is active.
                if (_host != null)
                {
                    // The hit test decides the target, because the wheel can reach this overlay
                    // while the pointer is over another viewport. Pointer outside every hosted
                    // viewport: the event is left unhandled. Over another viewport: it is
                    // dispatched there.
                    var hostedAtPointer = _host.HitTestDocumentViewportAtScreen(Control.MousePosition);
                    if (hostedAtPointer == null)
                        return;
                    if (!ReferenceEquals(hostedAtPointer, this))
                    {
                        hostedAtPointer.DispatchMouseWheel(e);
                        handled = true;
                        return;
                    }
                }

                DispatchMouseWheel(e);
                handled = true;
            }
            finally
            {
                // Marking the event handled is meant to stop it propagating further; unhandled
                // wheel events, such as those outside any viewport, are left as they are.
                if (handled)
                    MarkMouseWheelHandled(e);
            }
        }

        private static void MarkMouseWheelHandled(MouseEventArgs e)
        {
            if (e is HandledMouseEventArgs handled)
                handled.Handled = true;
        }

        internal void DispatchMouseWheel(MouseEventArgs e)
        {
            if (Session == null) return;

            // Tool documents activate through the embedded-tool path and pass the wheel to the
            // form unchanged.
            if (IsToolDocument(Session.Kind))
            {
                ActivateFromEmbeddedTool();
                ForwardToolMouseWheel(e);
                return;
            }

            ActivateOnClick();
            // The position is recomputed from the cursor because e's coordinates belong to the
            // control that received the event. For example, an event raised on viewport A at
            // (10,10) but dispatched to B gets B's overlay coordinates. Button, clicks and delta
            // are kept.
            var p = OverlayBox.PointToClient(Control.MousePosition);
            var translated = new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
            switch (Session.Kind)
            {
                case ViewKind.Plan:
                    _host.DocumentView_PlanMouseWheel(OverlayBox, translated);
                    break;
                case ViewKind.Elev:
                    _host.DocumentView_ElevMouseWheel(OverlayBox, translated);
                    break;
                case ViewKind.View3D:
                    _host.DocumentView_View3DMouseWheel(OverlayBox, translated);
                    break;
            }
            // Captured after each wheel step so the zoom result is stored in the session.
            Session.CaptureFromMyglobals(false, false, false);
        }

        internal void ForwardToolMouseWheel(MouseEventArgs e)
        {
            if (_toolForm == null || _toolForm.IsDisposed) return;

            // Form types that match none of these tests get no wheel input from this path.
            if (_toolForm is BeamDesignerForm beam)
                beam.HandleExternalMouseWheel(e);
            else if (_toolForm is ColumnDesignerForm col)
                col.HandleExternalMouseWheel(e);
            else if (_toolForm is SectionDrawForm section)
                section.HandleExternalMouseWheel(e);
            else if (_toolForm is RenderForm render)
                render.HandleExternalMouseWheel(e);
            else if (_toolForm is SheetEditorForm sheet)
                sheet.HandleExternalMouseWheel(e);
            else if (_toolForm is MIBEZO.ShearWallDesigner.ShearWallDesignerForm shearDesigner)
                shearDesigner.HandleExternalMouseWheel(e);
            else if (_toolForm is MIBEZO.ShearWallDesigner.ShearWallPierForm shearPier)
                shearPier.HandleExternalMouseWheel(e);
            else if (_toolForm is StairForm stair)
                stair.HandleExternalMouseWheel(e);
        }

        private void OnOverlayMouseLeave(object sender, EventArgs e)
        {
            if (!IsThisViewportActive()) return;
            // Activity was just checked, so binding is done directly rather than through
            // BindIfAlreadyActive.
            ViewRenderTargets.BindViewport(this);
            switch (Session.Kind)
            {
                case ViewKind.Plan:
                    _host.DocumentView_PlanMouseLeave(sender, e);
                    break;
                case ViewKind.Elev:
                    _host.DocumentView_ElevMouseLeave(sender, e);
                    break;
                case ViewKind.View3D:
                    _host.DocumentView_View3DMouseLeave(sender, e);
                    break;
            }
        }

        private void OnOverlayPaint(object sender, PaintEventArgs e)
        {
            // Paint is not gated on the active session, so every visible viewport repaints through
            // the host whichever view is active.
            switch (Session.Kind)
            {
                case ViewKind.Plan:
                    _host.DocumentView_PlanPaint(sender, e);
                    break;
                case ViewKind.Elev:
                    _host.DocumentView_ElevPaint(sender, e);
                    break;
                case ViewKind.View3D:
                    _host.DocumentView_View3DPaint(sender, e);
                    break;
            }
        }

        public void SyncBitmapSizeFromLayout()
        {
            if (Session == null || IsToolDocument(Session.Kind)) return;

            // Sizes are floored at 50 and then padded by 50. A 0×0 box is stored as 100×100, and
            // an 800×600 box as 850×650. Only the fields for the session's kind are written.
            int w = Math.Max(50, BaseBox.ClientSize.Width);
            int h = Math.Max(50, BaseBox.ClientSize.Height);

            switch (Session.Kind)
            {
                case ViewKind.Plan:
                    Session.BitampWidth2d = w + 50;
                    Session.BitampHight2d = h + 50;
                    break;
                case ViewKind.Elev:
                    Session.BitampWidthElev = w + 50;
                    Session.BitampHightElev = h + 50;
                    break;
                case ViewKind.View3D:
                    Session.BitampWidth3d = w + 50;
                    Session.BitampHight3d = h + 50;
                    break;
            }
        }
    }
}
