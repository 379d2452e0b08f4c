/*
 * Hosts an OpenGL viewport drawn into pictureBox1, either as a top-level form or embedded in the
 * MainForm view control, and builds the visibility toolbar that overlays it. The constructor sizes
 * the picture box, makes its surface opaque, creates the GL context binder, places the camera,
 * sets up lighting, loads six textures and finally creates a surface guard that calls
 * ForceRedrawGlView. A wheel notch goes through QueueDeferredWheelZoom, which zooms the camera at
 * once, marks preview state and keeps tmrPaint running at 16 ms. MarkZoomActive raises
 * GlAxesAndGrid.IsZooming and restarts a debounce timer whose tick lowers it only after the wheel
 * settles, then repaints. Toolbar checks and toggle buttons use a null Tag as a mute switch, so
 * Checked can be changed from code without running their handlers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MIBEZO.Classes.ViewHosting;
using WindowsForms = System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using ShadowEngine.OpenGL;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Form host para el viewport OpenGL clasico.
    /// </summary>
    public partial class RenderForm : WindowsForms.Form
    {
        #region Campos

        /// <summary>
        /// Device context taken from the GL context binder and passed to SwapBuffers; it stays 0
        /// when the binder could not be created.
        /// </summary>
        private uint hdc;
        private GlContextBinder _glContext;
        private int moviendo;
        public Point formPos;
        private bool dragActive;
        /// <summary>
        /// Set through SetDragOrbit, which mirrors the value into GlAxesAndGrid.IsOrbitDragging so
        /// both flags change together.
        /// </summary>
        private bool dragOrbit;
        private bool dragLeftButton;
        private int lastDragX;
        private int lastDragY;
        private int dragFrameSkip;
        private int dragUiSkip;
        private bool glViewReady;
        private bool selRectActive;
        private bool selRectMoved;
        private int selRectX0;
        private int selRectY0;
        private int selRectX1;
        private int selRectY1;
        private const int SelRectMinPx = 4;
        private bool glPainting;
        private bool _retargetOrbitPivotAfterPaint;
        private int startupRedrawFrames;
        /// <summary>
        /// Refilled to WheelSettleTicks on every notch; a value of zero or less means no wheel
        /// burst is in progress, so the next notch starts a new one.
        /// </summary>
        private int wheelPreviewTicks;
        /// <summary>
        /// Used as a flag, not a sum: each notch sets it to 1 after the delta has already been
        /// applied to the camera, and the debounce tick keeps re-arming while it is non-zero.
        /// </summary>
        private int pendingWheelDelta;
        private int pendingWheelMx;
        private int pendingWheelMy;
        private int pendingWheelVw;
        private int pendingWheelVh;
        private int wheelUiSkip;
        private const int WheelSettleTicks = 20;
        private const int ZoomSettleDelayMs = 200;
        private const int ZoomPreviewHoldMs = 150;
        private const int ZoomPreviewIntervalMs = 120;
        /// <summary>
        /// Burst timestamps in Environment.TickCount milliseconds; the start and last-paint times
        /// are reset together when a burst begins.
        /// </summary>
        private int wheelBurstStartMs;
        private int wheelLastNotchMs;
        private int wheelLastPaintMs;
        /// <summary>
        /// Created last in the constructor, after the picture box and GL context exist, with
        /// ForceRedrawGlView as its redraw callback.
        /// </summary>
        private GlSurfaceGuard glSurfaceGuard;
        private WindowsForms.ContextMenuStrip _embeddedOptionsMenu;
        private WindowsForms.ToolStripMenuItem _miCamera;
        private WindowsForms.ToolStripMenuItem _miManipulate;
        private WindowsForms.ToolStripMenuItem _miOutlines;
        private WindowsForms.ToolStripMenuItem _miShadow;
        private WindowsForms.ToolStripMenuItem _miPerspectiveGl;
        private WindowsForms.ToolStripMenuItem _miOrthographicGl;
        private WindowsForms.ToolStripMenuItem _miLitSurfaces;
        private WindowsForms.ToolStripMenuItem _miShowGraphics;
        private WindowsForms.ToolStripMenuItem _miSectionBox;
        private WindowsForms.ToolStripMenuItem _miSectionBoxReset;
        private WindowsForms.ToolStripMenuItem _miExtendedElevation;
        private WindowsForms.ToolStripMenuItem _miExtendedStory;
        private WindowsForms.ToolStripMenuItem _miShowSelectedOnly;
        private WindowsForms.ToolStripMenuItem _miInvertVisibility;
        private WindowsForms.ToolStripMenuItem _miHideSelected;
        private WindowsForms.ToolStripMenuItem _miShowAll;
        private WindowsForms.ToolStripMenuItem _miCopy;
        private WindowsForms.ToolStripMenuItem _miPaste;
        private WindowsForms.ToolStrip _visibilityStrip;
        private WindowsForms.ToolStripDropDownButton _btnVisibilityElements;
        private WindowsForms.ToolStripButton _btnHideSelected;
        private WindowsForms.ToolStripButton _btnIsolateSelected;
        private WindowsForms.ToolStripButton _btnShowAll;
        private WindowsForms.ToolStripButton _btnAxesGrid;
        private WindowsForms.ToolStripButton _btnCoordinateAxes;
        private WindowsForms.ToolStripButton _btnWorkPlan;
        private WindowsForms.ToolStripButton _btnSectionBox;
        /// <summary>
        /// Static, so all RenderForm instances share one set of icons; the Ensure methods draw each
        /// bitmap only while its field is still null.
        /// </summary>
        private static Image _imgHideSelected;
        private static Image _imgIsolateSelected;
        private static Image _imgShowAll;
        private static Image _imgAxesGrid;
        private static Image _imgCoordinateAxes;
        private static Image _imgWorkPlan;
        private static Image _imgSectionBox;
        private bool _rightClickMenuPending;
        private int _rightClickX;
        private int _rightClickY;
        private const int RightClickMenuSlopPx = 5;
        /// <summary>
        /// Six texture slots; the constructor calls LoadTexture with index values 1 to 6.
        /// </summary>
        private int[] iTextures;
        private static int _deferredGdiEpoch;
        private bool lookArmed;
        private int _recentThumbMaxW;
        private int _recentThumbMaxH;
        private Bitmap _recentThumbResult;

        /// <summary>
        /// Owns the camera used for initial placement and for wheel zoom toward the cursor.
        /// </summary>
        private MainClass mainClass = new MainClass();
        private ViewNavMode navMode = ViewNavMode.Camera;
        /// <summary>
        /// Read during field initialization, before the constructor body runs; it may be null, and
        /// the top-level branch of the constructor checks for that.
        /// </summary>
        private WindowsForms.Form F = MainForm.TryGetMainForm();
        /// <summary>
        /// Collects every element check item made by AddVisibilityCheck, including one added before
        /// the drop-down button exists.
        /// </summary>
        private readonly List<WindowsForms.ToolStripMenuItem> _visibilityChecks = new List<WindowsForms.ToolStripMenuItem>();
        private int iskeyDown = 0;
        /// <summary>
        /// When this is still null, MarkZoomActive creates its debounce timer without a container.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Paint timer that QueueDeferredWheelZoom switches on at 16 ms; the debounce tick reads
        /// Enabled to tell whether a Manipulate-mode preview is still running.
        /// </summary>
        private WindowsForms.Timer tmrPaint;
        private WindowsForms.PictureBox pictureBox1;
        private WindowsForms.Label label1;
        private WindowsForms.Label label2;
        private WindowsForms.Button button1;
        private WindowsForms.TextBox textBox1;
        private WindowsForms.TextBox textBox2;
        private WindowsForms.TextBox textBox3;
        private WindowsForms.TextBox textBox4;
        private WindowsForms.TextBox textBox5;
        private WindowsForms.GroupBox groupBox1;
        private WindowsForms.Label label4;
        private WindowsForms.TextBox textBox6;
        private WindowsForms.Label label3;
        private WindowsForms.CheckBox checkBox1;
        private WindowsForms.CheckBox checkBox2;
        private WindowsForms.GroupBox groupBox2;
        private WindowsForms.RadioButton radioButton3;
        private WindowsForms.RadioButton radioButton2;
        private WindowsForms.RadioButton radioButton1;
        private WindowsForms.GroupBox groupBoxScope;
        private WindowsForms.RadioButton radioScopeAll;
        private WindowsForms.RadioButton radioScopeBeams;
        private WindowsForms.CheckedListBox checkedListBeams;
        private WindowsForms.Button btnScopeFromSel;
        private WindowsForms.Button btnScopeNone;
        private WindowsForms.Label label5;
        private WindowsForms.TextBox textBox7;
        private WindowsForms.CheckBox checkBox3;
        private WindowsForms.CheckBox checkBoxShadow;
        private WindowsForms.Label label8;
        private WindowsForms.Label label7;
        private WindowsForms.Label label6;
        public WindowsForms.Label label11;
        public WindowsForms.Label label10;
        public WindowsForms.Label label9;
        private WindowsForms.GroupBox groupBoxNav;
        private WindowsForms.RadioButton radioManipulate;
        private WindowsForms.RadioButton radioCamera;
        private WindowsForms.GroupBox groupBoxProjectionGl;
        private WindowsForms.RadioButton radioGlPerspective;
        private WindowsForms.RadioButton radioGlOrthographic;

        #endregion

        #region P/Invoke

        /// <summary>
        /// Takes the device context as uint, which is why hdc is stored in that type.
        /// </summary>
        [DllImport("GDI32.dll")] public static extern bool SwapBuffers(uint hdc);
        [DllImport("user32.dll")] public static extern void SetCursorPos(int x, int y);
        [DllImport("user32.dll")] private static extern short GetAsyncKeyState(int vKey);

        protected override WindowsForms.CreateParams CreateParams
        {
            get
            {
                // Starts from the base parameters so every other style is kept; the mask clears
                // only the right-to-left layout bit, so client x coordinates grow from left to
                // right.
                var cp = base.CreateParams;
                cp.ExStyle &= ~0x00400000; // WS_EX_LAYOUTRTL off
                return cp;
            }
        }

        /// <summary>
        /// Activa o desactiva la orbita 3D y sincroniza el flag
        /// correspondiente de <see cref="GlAxesAndGrid"/>.
        /// </summary>
        private void SetDragOrbit(bool value)
        {
            dragOrbit = value;
            GlAxesAndGrid.IsOrbitDragging = value;
        }

        /// <summary>
        /// Unlike orbit, pan keeps no local field; only the shared flag in GlAxesAndGrid changes,
        /// and the same holds for SetFpsNav.
        /// </summary>
        private void SetDragPan(bool value) { GlAxesAndGrid.IsPanDragging = value; }
        private void SetFpsNav(bool value)
        {
            GlAxesAndGrid.IsFpsNavigating = value;
        }

        #endregion

        #region UI auxiliares

        // Tiempo que esperamos sin nuevas muescas antes de considerar el zoom
        // "asentado". Cada muesca lo reinicia (MarkZoomActive).
        private const int ZoomLabelsDebounceMs = 150;
        /// <summary>
        /// While the analysis diagram is active, this 200 ms delay replaces the 150 ms zoom
        /// debounce.
        /// </summary>
        private const int DiagramNavSettleMs = 200;
        /// <summary>Timer que dispara cuando el usuario deja de hacer scroll.</summary>
        private WindowsForms.Timer _zoomLabelsTimer;

        /// <summary>Retardo del debounce del zoom: mas largo con el diagrama
        /// de analisis activo.</summary>
        private int ZoomSettleDebounceMs =>
            GlAnalysisDiagram.IsActive
                ? DiagramNavSettleMs
                : ZoomLabelsDebounceMs;

        /// <summary>Marca el inicio de un periodo de zoom activo: enciende el
        /// flag IsZooming y (re)programa el timer que lo apaga al cabo del
        /// debounce.</summary>
        private void MarkZoomActive()
        {
            // The flag goes up before the timer work; if creating or starting the timer throws,
            // the catch lowers it, because without a running timer nothing would ever clear it.
            GlAxesAndGrid.IsZooming = true;
            try
            {
                if (_zoomLabelsTimer == null)
                {
                    // The timer is made once and reused; when a container exists it is attached to
                    // it so it is disposed with the form's components.
                    _zoomLabelsTimer = components != null
                        ? new WindowsForms.Timer(components)
                        : new WindowsForms.Timer();
                    _zoomLabelsTimer.Tick += ZoomLabelsTimer_Tick;
                }
                // The interval is read again on each notch because the analysis diagram can switch
                // on or off during a burst.
                _zoomLabelsTimer.Interval = ZoomSettleDebounceMs;
                // Stop followed by Start restarts the countdown, so each notch pushes the settle
                // point back: with notches at 0, 100 and 200 ms and a 150 ms debounce, the tick
                // fires at 350 ms.
                _zoomLabelsTimer.Stop();
                _zoomLabelsTimer.Start();
            }
            catch { GlAxesAndGrid.IsZooming = false; }
        }

        /// <summary>
        /// Limpia el flag IsZooming y detiene el timer.
        /// </summary>
        private void ClearZoomActive()
        {
            // If the timer was never created, only the flag is lowered.
            try { if (_zoomLabelsTimer != null) _zoomLabelsTimer.Stop(); } catch { }
            GlAxesAndGrid.IsZooming = false;
        }

        private void ZoomLabelsTimer_Tick(object sender, EventArgs e)
        {
            // The timer acts as one-shot: it stops itself first and runs again only through
            // MarkZoomActive or the re-arm branch below.
            try { if (_zoomLabelsTimer != null) _zoomLabelsTimer.Stop(); } catch { }
            // Nothing is left to do when ClearZoomActive or a failed start has already lowered the
            // flag.
            if (!GlAxesAndGrid.IsZooming) return;
            // Si el form ya no es valido, apagar el flag y salir.
            if (IsDisposed || !IsHandleCreated)
            {
                GlAxesAndGrid.IsZooming = false;
                return;
            }
            // Zoom pendiente o preview de rueda aun en curso: re-armar el timer.
            if (pendingWheelDelta != 0
                || (navMode == ViewNavMode.Manipulate
                    && wheelPreviewTicks > 0
                    && tmrPaint.Enabled))
            {
                // Re-arms while a notch is still pending, or while a Manipulate-mode wheel preview
                // is counting down with tmrPaint running; Start alone is enough because the timer
                // was stopped above. A failure lowers the flag so it cannot stay stuck.
                try
                {
                    _zoomLabelsTimer.Interval = ZoomSettleDebounceMs;
                    _zoomLabelsTimer.Start();
                }
                catch { GlAxesAndGrid.IsZooming = false; }
                return;
            }
            // Asentado: apagar el flag y repintar.
            GlAxesAndGrid.IsZooming = false;
            // Repaints after the flag is lowered, so the frame drawn once the wheel settles sees
            // IsZooming as false; errors from the repaint are swallowed.
            try { callUpdate(); } catch { }
        }

        /// <summary>Ventana de asentamiento de la rueda.</summary>
        private int ActiveWheelSettleMs =>
            GlAnalysisDiagram.IsActive
                ? DiagramNavSettleMs
                : ZoomSettleDelayMs;

        /// <summary>
        /// The zoom itself happens at once, toward point (mx, my) in a vw by vh viewport. Only the
        /// settling is put off: the method raises the zoom flag, marks a pending notch, switches on
        /// interactive preview, refills the tick budget and makes sure tmrPaint is running.
        /// </summary>
        private void QueueDeferredWheelZoom(int mx, int my, int vw, int vh, int delta)
        {
            // Environment.TickCount gives milliseconds as an int; the values are only stored here.
            int now = Environment.TickCount;
            // Primera muesca de una rafaga: reiniciar los tiempos de la rafaga.
            if (wheelPreviewTicks <= 0)
            {
                wheelBurstStartMs = now;
                wheelLastPaintMs = now;
            }
            MarkZoomActive();
            // Camera errors are swallowed so the bookkeeping below still runs and the paint timer
            // still starts.
            try { mainClass.Camara.ZoomTowardScreenPoint(mx, my, vw, vh, delta); }
            catch { }
            pendingWheelDelta = 1;
            wheelLastNotchMs = now;
            MainClass.InteractivePreview = true;
            // Every notch refills the budget to WheelSettleTicks (20), so a steady run of notches
            // keeps the preview alive.
            wheelPreviewTicks = WheelSettleTicks;
            // If the paint timer is already running, its interval and state are left untouched.
            if (!tmrPaint.Enabled)
            {
                tmrPaint.Interval = 16;
                tmrPaint.Enabled = true;
            }
        }

        #endregion

        #region Modo embebido

        /// <summary>
        /// True cuando el form se monta dentro del control de vista
        /// de <see cref="MainForm"/> en lugar de correr como form top-level.
        /// </summary>
        public bool EmbeddedMode { get; private set; }

        /// <summary>
        /// Sesion de analisis adjunta a esta ventana (set tras construir el form).
        /// </summary>
        public ViewSession HostedSession { get; set; }

        /// <summary>
        /// Suprime side effects del cierre cuando el form se construye
        /// dentro del MainForm.
        /// </summary>
        public bool SuppressCloseSideEffects { get; set; }

        /// <summary>Constructor por defecto (top-level).</summary>
        public RenderForm() : this(false)
        {
        }

        /// <summary>Constructor parametrico (top-level o embebido).</summary>
        public RenderForm(bool embedded)
        {
            // Set first because EnsureVisibilityToolbar reads EmbeddedMode later in the
            // constructor to pick the docking layout.
            EmbeddedMode = embedded;

            // InitializeComponent primero, antes de redimensionar los controles.
            InitializeComponent();

            if (embedded)
            {
                // The host places the embedded form, so it is kept in the normal state with manual
                // positioning.
                WindowState = WindowsForms.FormWindowState.Normal;
                StartPosition = WindowsForms.FormStartPosition.Manual;
                // Tamano inicial del pictureBox a partir del area cliente (con
                // un valor por defecto si todavia es demasiado pequena).
                int w = ClientSize.Width > 40 ? ClientSize.Width : 800;
                // A client size of 40 px or less is replaced by 800 by 600; larger sizes are then
                // raised to at least 100, so a 60 px wide client area gives a 100 px picture box.
                int h = ClientSize.Height > 40 ? ClientSize.Height : 600;
                pictureBox1.Width = Math.Max(100, w);
                pictureBox1.Height = Math.Max(100, h);
                SetupEmbeddedChrome();
            }
            else
            {
                // Form standalone: ajustar al tamano del MainForm si esta abierto.
                var parent = F as MainForm;
                if (parent != null)
                {
                    // A 1200 by 800 MainForm gives a 990 by 770 picture box; the Math.Max calls
                    // keep both sides at 100 px or more for small parents.
                    pictureBox1.Width = Math.Max(100, parent.Width - 210);
                    pictureBox1.Height = Math.Max(100, parent.Height - 30);
                    // In top-level mode the context menu is built only when a MainForm was found;
                    // the embedded path builds it in SetupEmbeddedChrome.
                    EnsureGlOptionsContextMenu();
                }
            }

            // Surface opaco y color de fondo explicito antes de crear el contexto GL.
            TryMakeOpaqueGlSurface(pictureBox1);
            pictureBox1.BackColor = Color.White;

            // The wheel, shown and resize handlers are attached before the GL context is created.
            MouseWheel += mouseWheel;
            Shown += RenderForm_Shown;
            pictureBox1.Resize += pictureBox1_Resize;
            // Crear el contexto GL DESPUES de configurar opacidad del surface.
            _glContext = GlContextBinder.CreateForWindow(pictureBox1, pictureBox1.Width, pictureBox1.Height);

            // Converted through int to uint to match the SwapBuffers signature; a null binder
            // leaves 0.
            hdc = (uint)(_glContext != null ? (int)_glContext.Hdc : 0);
            // The camera is placed with the picture box's current size, so the first projection
            // matches the viewport.
            mainClass.Camara.PlaceCamera(pictureBox1.Width, pictureBox1.Height);

            // Lighting is set up only after the GL context exists.
            Lighting.SetupLighting();

            iTextures = new int[6];
            string imageFolder = "";
            // Picks one relative path per index, in this order: back, front, left, right, top,
            // then GRASS2.bmp for index 6; ResolveTexturePath turns each into the path that is
            // loaded.
            for (int i = 1; i <= 6; i++)
            {
                if (i == 1) imageFolder = "textures\\back.bmp";
                if (i == 2) imageFolder = "textures\\front.bmp";
                if (i == 3) imageFolder = "textures\\left.bmp";
                if (i == 4) imageFolder = "textures\\right.bmp";
                if (i == 5) imageFolder = "textures\\top.bmp";
                if (i == 6) imageFolder = "textures\\GRASS2.bmp";
                LoadTexture(ResolveTexturePath(imageFolder), i);
            }
            // In embedded mode SetupEmbeddedChrome has already built the toolbar, and the null
            // check at the top of EnsureVisibilityToolbar makes this second call return at once.
            ApplyNavModeUiTexts();
            EnsureVisibilityToolbar();

            // Guard del surface GL; redibuja la vista cuando hace falta.
            glSurfaceGuard = new GlSurfaceGuard(pictureBox1, ForceRedrawGlView);
        }

        /// <summary>
        /// Oculta los controles del panel lateral al montarse embebido y
        /// prepara el menu contextual y la barra de visibilidad.
        /// </summary>
        private void SetupEmbeddedChrome()
        {
            // The side panel's group box and labels are hidden in embedded mode, leaving only the
            // viewport, context menu and toolbar.
            groupBox1.Visible = false;
            label1.Visible = false;
            label2.Visible = false;
            EnsureGlOptionsContextMenu();
            EnsureVisibilityToolbar();
        }

        private void EnsureVisibilityToolbar()
        {
            // Builds the strip only once per form; every later call returns here.
            if (_visibilityStrip != null) return;

            // Syncs the visibility state from the globals first, so the getters passed below give
            // each check its correct starting state.
            GlVisibility.SyncFromGlobals();

            _visibilityStrip = new WindowsForms.ToolStrip
            {
                GripStyle = WindowsForms.ToolStripGripStyle.Hidden,
                Dock = WindowsForms.DockStyle.Bottom,
                RenderMode = WindowsForms.ToolStripRenderMode.System,
                Padding = new WindowsForms.Padding(4, 2, 4, 2),
                AutoSize = true
            };

            // Text-only drop-down that holds the element checks; its font is a bold copy of the
            // form's font.
            _btnVisibilityElements = new WindowsForms.ToolStripDropDownButton
            {
                DisplayStyle = WindowsForms.ToolStripItemDisplayStyle.Text,
                AutoToolTip = false,
                ShowDropDownArrow = true,
                Margin = new WindowsForms.Padding(2, 1, 4, 1),
                Font = new Font(Font, FontStyle.Bold)
            };
            _btnVisibilityElements.DropDown.Closing += (_, e) =>
            {
                // Keep the menu open after each check; user confirms by clicking elsewhere.
                if (e.CloseReason == WindowsForms.ToolStripDropDownCloseReason.ItemClicked)
                    e.Cancel = true;
            };
            // The eight element checks that follow all pass rebuildMesh: true, so toggling any of
            // them calls ApplyVisibilityChange rather than a plain repaint; separators split them
            // into three groups.
            _visibilityStrip.Items.Add(_btnVisibilityElements);

            // --- Structural ---
            AddVisibilityCheck("Floors",      () => GlVisibility.Floors,      v => GlVisibility.Floors = v,      rebuildMesh: true);
            AddVisibilityCheck("Shear Walls", () => GlVisibility.ShearWalls,  v => GlVisibility.ShearWalls = v,  rebuildMesh: true);
            AddVisibilityCheck("Footings",    () => GlVisibility.Footings,    v => GlVisibility.Footings = v,    rebuildMesh: true);

            _btnVisibilityElements.DropDownItems.Add(new WindowsForms.ToolStripSeparator());

            // --- Frames ---
            AddVisibilityCheck("Beams",    () => GlVisibility.Beams,    v => GlVisibility.Beams = v,    rebuildMesh: true);
            AddVisibilityCheck("Columns",  () => GlVisibility.Columns,  v => GlVisibility.Columns = v,  rebuildMesh: true);
            AddVisibilityCheck("Braces",   () => GlVisibility.Braces,   v => GlVisibility.Braces = v,   rebuildMesh: true);

            _btnVisibilityElements.DropDownItems.Add(new WindowsForms.ToolStripSeparator());

            // --- Architectural ---
            AddVisibilityCheck("Arch Walls", () => GlVisibility.ArchWalls, v => GlVisibility.ArchWalls = v, rebuildMesh: true);
            AddVisibilityCheck("Roofs",      () => GlVisibility.Roofs,     v => GlVisibility.Roofs = v,     rebuildMesh: true);
            AddVisibilityCheck("Stairs",     () => GlVisibility.Stairs,    v => GlVisibility.Stairs = v,    rebuildMesh: true);
            AddVisibilityCheck("Railings",   () => GlVisibility.Railings,  v => GlVisibility.Railings = v,  rebuildMesh: true);

            _visibilityStrip.Items.Add(new WindowsForms.ToolStripSeparator());

            EnsureVisibilityOverlayIcons();
            // Toggling the axes grid also asks for the orbit pivot to be re-targeted after the
            // next paint, then repaints.
            _btnAxesGrid = AddVisibilityToggleButton(
                _imgAxesGrid,
                GlAxesAndGrid.ShowAxesGrid,
                checkedState =>
                {
                    GlAxesAndGrid.ShowAxesGrid = checkedState;
                    // Reajustar el pivote de orbita tras el siguiente pintado.
                    _retargetOrbitPivotAfterPaint = true;
                    try { callUpdate(); } catch { }
                });
            _btnCoordinateAxes = AddVisibilityToggleButton(
                _imgCoordinateAxes,
                GlAxesAndGrid.ShowCoordinateAxes,
                checkedState =>
                {
                    GlAxesAndGrid.ShowCoordinateAxes = checkedState;
                    callUpdate();
                });

            _visibilityStrip.Items.Add(new WindowsForms.ToolStripSeparator());

            // The hide, isolate and show-all buttons pass lambdas to InvokeMainVisibility, which
            // runs the matching MainForm routine.
            EnsureVisibilityActionIcons();
            // Acciones sobre seleccion (Ocultar / Aislar / Mostrar todo): reutilizan
            // las rutinas existentes del MainForm.
            _btnHideSelected = AddVisibilityActionButton(_imgHideSelected, (_, __) =>
                InvokeMainVisibility(mf => mf.makeSelectedObjectInvisible()));
            // Each action button is a plain click button with no checked state.
            _btnIsolateSelected = AddVisibilityActionButton(_imgIsolateSelected, (_, __) =>
                InvokeMainVisibility(mf => mf.showselectedonly()));
            _btnShowAll = AddVisibilityActionButton(_imgShowAll, (_, __) =>
                InvokeMainVisibility(mf => mf.showAllObjects()));

            _visibilityStrip.Items.Add(new WindowsForms.ToolStripSeparator());

            // Plano de trabajo: activa/desactiva el plano.
            _btnWorkPlan = AddVisibilityToggleButton(
                _imgWorkPlan,
                GlWorkPlan.Enabled,
                checkedState =>
                {
                    GlWorkPlan.SetEnabled(checkedState);
                    callUpdate();
                });

            // Caja de seccion: arma/desarma el recorte.
            _btnSectionBox = AddVisibilityToggleButton(
                _imgSectionBox,
                GlSectionBox.Enabled,
                checkedState =>
                {
                    GlSectionBox.SetEnabled(checkedState);
                    // mantener el check del menu contextual sincronizado
                    if (_miSectionBox != null)
                    {
                        // The menu item's Tag is cleared while Checked is set, so its own handler
                        // does not run and toggle the section box a second time; the old Tag is
                        // then restored. The check takes GlSectionBox.Enabled, the state after
                        // SetEnabled, rather than the raw button value.
                        object t = _miSectionBox.Tag;
                        _miSectionBox.Tag = null;
                        _miSectionBox.Checked = GlSectionBox.Enabled;
                        _miSectionBox.Tag = t;
                    }
                    // A change to the clipping box also asks for the orbit pivot to be re-targeted
                    // after the next paint.
                    _retargetOrbitPivotAfterPaint = true;
                    callUpdate();
                });

            // Docked to the bottom and brought to the front of the z-order so it is drawn above
            // the viewport.
            Controls.Add(_visibilityStrip);
            _visibilityStrip.BringToFront();
            ApplyVisibilityToolbarTexts();

            // Embedded mode fills the form with the picture box; the strip is brought to the front
            // again afterwards so it stays drawn above it.
            if (EmbeddedMode)
            {
                pictureBox1.Dock = WindowsForms.DockStyle.Fill;
                pictureBox1.BringToFront();
                _visibilityStrip.BringToFront();
            }
        }

        /// <summary>
        /// The Tag doubles as the item's key and its armed flag: while it is non-null, a check
        /// change writes the value through the setter, then either rebuilds the visibility mesh or
        /// just repaints.
        /// </summary>
        private void AddVisibilityCheck(string tag, Func<bool> getter, Action<bool> setter, bool rebuildMesh = true)
        {
            // Checked is set in the initializer, before the handler is attached, so building the
            // item fires no callback.
            var mi = new WindowsForms.ToolStripMenuItem
            {
                Tag = tag,
                Checked = getter(),
                CheckOnClick = true
            };
            mi.CheckedChanged += (_, __) =>
            {
                if (mi.Tag == null) return;
                setter(mi.Checked);
                if (rebuildMesh)
                    ApplyVisibilityChange();
                else
                    callUpdate();
            };
            _visibilityChecks.Add(mi);
            // When the drop-down button does not exist yet, the item goes into _visibilityChecks
            // only.
            _btnVisibilityElements?.DropDownItems.Add(mi);
        }

        private WindowsForms.ToolStripButton AddVisibilityActionButton(
            Image image, EventHandler onClick)
        {
            // Image-only with scaling turned off, so the 16 by 16 icons are shown at their own
            // size.
            var btn = new WindowsForms.ToolStripButton
            {
                DisplayStyle = WindowsForms.ToolStripItemDisplayStyle.Image,
                Image = image,
                AutoSize = true,
                AutoToolTip = true,
                ImageScaling = WindowsForms.ToolStripItemImageScaling.None,
                Margin = new WindowsForms.Padding(2, 1, 2, 1)
            };
            btn.Click += onClick;
            _visibilityStrip.Items.Add(btn);
            return btn;
        }

        private WindowsForms.ToolStripButton AddVisibilityToggleButton(
            Image image, bool initiallyChecked, Action<bool> onCheckedChanged)
        {
            // Checked is set before the handler is attached and Tag is still null, so the starting
            // state never reaches onCheckedChanged.
            var btn = new WindowsForms.ToolStripButton
            {
                DisplayStyle = WindowsForms.ToolStripItemDisplayStyle.Image,
                Image = image,
                AutoSize = true,
                AutoToolTip = true,
                CheckOnClick = true,
                Checked = initiallyChecked,
                ImageScaling = WindowsForms.ToolStripItemImageScaling.None,
                Margin = new WindowsForms.Padding(2, 1, 2, 1)
            };
            btn.CheckedChanged += (_, __) =>
            {
                if (btn.Tag == null) return;
                onCheckedChanged?.Invoke(btn.Checked);
            };
            // From this point on a non-null Tag lets Checked changes reach the callback;
            // SyncToggleButton clears it for a moment to set state from code.
            btn.Tag = "ready"; // a partir de aqui los cambios de Checked notifican
            _visibilityStrip.Items.Add(btn);
            return btn;
        }

        /// <summary>
        /// Sets a toggle button's state without running its callback; a null button is ignored.
        /// </summary>
        private static void SyncToggleButton(WindowsForms.ToolStripButton btn, bool checkedState)
        {
            if (btn == null) return;
            // The previous Tag is put back rather than a fixed value, so a button that was not yet
            // armed stays unarmed.
            object old = btn.Tag;
            btn.Tag = null;
            btn.Checked = checkedState;
            btn.Tag = old;
        }

        /// <summary>
        /// Draws each overlay icon only if its static field is still empty.
        /// </summary>
        private static void EnsureVisibilityOverlayIcons()
        {
            if (_imgAxesGrid == null) _imgAxesGrid = CreateVisibilityIconAxesGrid();
            if (_imgCoordinateAxes == null) _imgCoordinateAxes = CreateVisibilityIconCoordinateAxes();
            if (_imgWorkPlan == null) _imgWorkPlan = CreateVisibilityIconWorkPlan();
            if (_imgSectionBox == null) _imgSectionBox = CreateVisibilityIconSectionBox();
        }

        private static void EnsureVisibilityActionIcons()
        {
            if (_imgHideSelected == null) _imgHideSelected = CreateVisibilityIconHide();
            if (_imgIsolateSelected == null) _imgIsolateSelected = CreateVisibilityIconIsolate();
            if (_imgShowAll == null) _imgShowAll = CreateVisibilityIconShowAll();
        }

        /// <summary>Icono "Ocultar seleccion": ojo tachado en gris.</summary>
        private static Image CreateVisibilityIconHide()
        {
            // A 16 by 16 bitmap cleared to transparent, with anti-aliasing; the eye outline and
            // pupil are both centred on (8, 8).
            var bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Pen ojo = new Pen(Color.FromArgb(70, 70, 70), 1.4f))
                using (SolidBrush pupila = new SolidBrush(Color.FromArgb(70, 70, 70)))
                {
                    // The 14 by 6 outline from (1, 5) and the 4 by 4 pupil from (6, 6) share the
                    // centre (8, 8); the red slash runs from bottom left to top right across them.
                    g.DrawEllipse(ojo, 1, 5, 14, 6);
                    g.FillEllipse(pupila, 6, 6, 4, 4);
                    using (Pen tacha = new Pen(Color.FromArgb(180, 40, 40), 1.8f))
                    {
                        g.DrawLine(tacha, 2, 14, 14, 2);
                    }
                }
            }
            return bmp;
        }

        /// <summary>Icono "Aislar seleccion": cuadro central resaltado entre cuatro cuadros grises.</summary>
        private static Image CreateVisibilityIconIsolate()
        {
            var bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Pen cuerpo = new Pen(Color.FromArgb(160, 160, 160), 1f))
                using (Pen sel = new Pen(Color.FromArgb(30, 100, 180), 1.6f))
                using (SolidBrush fillSel = new SolidBrush(Color.FromArgb(30, 100, 180)))
                {
                    // Four 4 by 4 grey squares sit in the corners; the centre square, filled 6 by
                    // 6 from (5, 5) and outlined 8 by 8 from (4, 4), is centred on (8, 8).
                    g.DrawRectangle(cuerpo, 1, 1, 4, 4);
                    g.DrawRectangle(cuerpo, 11, 1, 4, 4);
                    g.DrawRectangle(cuerpo, 1, 11, 4, 4);
                    g.DrawRectangle(cuerpo, 11, 11, 4, 4);
                    g.FillRectangle(fillSel, 5, 5, 6, 6);
                    g.DrawRectangle(sel, 4, 4, 8, 8);
                }
            }
            return bmp;
        }

        /// <summary>Icono "Mostrar todo": ojo abierto.</summary>
        private static Image CreateVisibilityIconShowAll()
        {
            var bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Pen ojo = new Pen(Color.FromArgb(40, 120, 60), 1.4f))
                using (SolidBrush pupila = new SolidBrush(Color.FromArgb(40, 120, 60)))
                {
                    // Uses the same eye geometry as the hide icon, in green and without the slash.
                    g.DrawEllipse(ojo, 1, 5, 14, 6);
                    g.FillEllipse(pupila, 6, 6, 4, 4);
                }
            }
            return bmp;
        }

        /// <summary>Icono "Plano de trabajo": rombo azulado semitransparente.</summary>
        private static Image CreateVisibilityIconWorkPlan()
        {
            var bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // An alpha of 70 makes the fill see-through, while the dark border stays opaque.
                using (SolidBrush plane = new SolidBrush(Color.FromArgb(70, 120, 170, 220)))
                using (Pen border = new Pen(Color.FromArgb(30, 30, 30), 1.2f))
                {
                    // A four-point quadrilateral, filled first and then outlined with the same
                    // points.
                    var diamond = new Point[]
                    {
                        new Point(2, 11), new Point(8, 5), new Point(14, 7), new Point(8, 13)
                    };
                    g.FillPolygon(plane, diamond);
                    g.DrawPolygon(border, diamond);
                }
            }
            return bmp;
        }

        /// <summary>Icono caja de seccion: dos cuadros desplazados unidos por aristas.</summary>
        private static Image CreateVisibilityIconSectionBox()
        {
            var bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Pen trasas = new Pen(Color.FromArgb(20, 160, 200), 1.3f))
                using (Pen sel = new Pen(Color.FromArgb(100, 20, 160, 200), 1f))
                {
                    // The faint back square starts at (5, 2) and the front square at (2, 5), both
                    // 8 by 8; the four lines join matching corners, for example front (2, 5) to
                    // back (5, 2).
                    g.DrawRectangle(sel, 5, 2, 8, 8);
                    g.DrawRectangle(trasas, 2, 5, 8, 8);
                    // aristas de profundidad
                    g.DrawLine(trasas, 2, 5, 5, 2);
                    // The remaining depth edges join the front square's right and bottom corners
                    // to the back square's matching corners.
                    g.DrawLine(trasas, 10, 5, 13, 2);
                    g.DrawLine(trasas, 2, 13, 5, 10);

                    g.DrawLine(trasas, 10, 13, 13, 10);
                }
            }
            return bmp;
        }

        /// <summary>Icono con malla horizontal (contexto de planta).</summary>
        private static Image CreateVisibilityIconAxesGrid()
        {
            var bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                // Anti-aliasing is turned off so the 1 px grid lines land on whole pixels.
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                using (Pen grid = new Pen(Color.FromArgb(90, 90, 100), 1f))
                {
                    // i takes the values 2, 6, 10 and 14, giving four vertical and four horizontal
                    // lines that form a 3 by 3 grid of 4 px cells.
                    for (int i = 2; i <= 14; i += 4)
                    {
                        g.DrawLine(grid, i, 2, i, 14);
                        g.DrawLine(grid, 2, i, 14, i);
                    }
                }
                using (Pen sel = new Pen(Color.FromArgb(40, 100, 180), 1.3f))
                {
                    // The blue axes at 8 fall midway between the grid lines at 6 and 10, so they
                    // do not cover a grey line.
                    g.DrawLine(sel, 2, 8, 14, 8);
                    g.DrawLine(sel, 8, 2, 8, 14);
                }
            }
            return bmp;
        }

        /// <summary>Icono ejes X/Y/Z tipo tríada isométrica.</summary>
        private static Image CreateVisibilityIconCoordinateAxes()
        {
            var bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The origin is (12, 12): x runs 2 px right to (14, 12), y runs up to (12, 2), and
                // z runs down and to the left to (3, 14).
                int o = 12;
                using (Pen x = new Pen(Color.FromArgb(200, 40, 40), 1.6f))
                using (Pen y = new Pen(Color.FromArgb(40, 160, 60), 1.6f))
                using (Pen z = new Pen(Color.FromArgb(40, 80, 200), 1.6f))
                {
                    g.DrawLine(x, o, o, 14, o);
                    g.DrawLine(y, o, o, o, 2);
                    g.DrawLine(z, o, o, 3, 14);
                }
                using (SolidBrush origin = new SolidBrush(Color.FromArgb(70, 70, 75)))
                {
                    // A 3 by 3 dot from (11, 11), centred on the origin.
                    g.FillEllipse(origin, o - 1, o - 1, 3, 3);
                }
            }
            return bmp;
        }

        #endregion
    }
}
