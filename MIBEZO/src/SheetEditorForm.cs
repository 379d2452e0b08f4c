/*
 * Runs an editable drawing sheet inside a docked viewport tab. It owns a toolbar, a PictureBox
 * canvas and the mouse and keyboard handlers, and it edits `_working`, a copy of the stored sheet.
 * Each edit takes a before-snapshot with BeginSheetEdit, and CommitSheetEdit then pushes that
 * snapshot onto the undo stack, marks the session dirty and invalidates the cached paper bitmap.
 * SaveSheetChanges writes the working copy back into DrawingSheetStore. Paint reuses an offscreen
 * paper bitmap while zoom, pan, size and content serial are unchanged, then draws transient
 * overlays on top. Mouse input goes to one of three paths: model-space forwarding into the host
 * MainForm's plan or elevation tools, paper draw tools that collect picks in `_ptsX`/`_ptsY`, or
 * selection and dragging of viewports, graphics, grips, tables and beam parts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using System.Runtime.Versioning;

namespace MIBEZO
{
    /// <summary>Paper + viewports editor, docked inside one module tab (native sheet window).</summary>
    public sealed class SheetEditorForm : Form
    {
        /// <summary>
        /// Toolbar docked at the top. It holds the save, history, placement, table, export and
        /// print buttons built in the constructor.
        /// </summary>
        readonly ToolStrip _tools;
        /// <summary>
        /// Fill panel that parents the canvas and the floating table-property form, so that form is
        /// clipped to and clamped inside the drawing area.
        /// </summary>
        readonly Panel _canvasHost;
        /// <summary>
        /// Drawing surface. All paper rendering and every mouse handler work in its client
        /// coordinates.
        /// </summary>
        readonly PictureBox _canvas;
        /// <summary>
        /// Id of the stored sheet this editor works on. OnLoaded takes it from the parent viewport
        /// session and falls back to EnsureAtLeastOne when the store has no sheet with that id.
        /// </summary>
        Guid _sheetId;
        /// <summary>
        /// Screen pixels per paper millimetre. Together with the pan values it gives screenX = panX
        /// + x*ppm and screenY = panY + (paperHeight - y)*ppm, because paper Y grows upward.
        /// </summary>
        float _ppm = 1.2f;
        /// <summary>
        /// Screen X in pixels of the paper's left edge.
        /// </summary>
        float _panX = 40f;
        /// <summary>
        /// Screen Y in pixels of the paper's top edge. The paper's Y = paperHeight maps here.
        /// </summary>
        float _panY = 40f;
        /// <summary>
        /// Becomes 1 or 2 only after the pointer has moved past the system drag size from
        /// `_pressPt`. Mouse-up resets it to 0.
        /// </summary>
        int _dragMode; // 0 none, 1 move, 2 resize
        /// <summary>
        /// Previous pointer position. Panning and viewport move/resize use it to compute
        /// incremental pixel deltas.
        /// </summary>
        Point _lastPt;
        bool _panning;
        /// <summary>
        /// Index into Sheet.Viewports of the selected viewport, or -1 when none is selected.
        /// </summary>
        int _sel = -1;
        /// <summary>
        /// Index into Sheet.Graphics of the primary selected graphic, or -1. The graphics' own
        /// Selected flags can mark more of them at once.
        /// </summary>
        int _selGraphic = -1;
        /// <summary>
        /// Screen point of the last left press on a viewport or table. Drag arming measures
        /// distance from it.
        /// </summary>
        Point _pressPt;
        /// <summary>
        /// Viewport index under the last press, or -1. A non-negative value means the press may
        /// turn into a viewport drag.
        /// </summary>
        int _pressHit = -1;
        /// <summary>
        /// Value of HitViewport's handle at the press. 1 means the bottom-right resize grip, so an
        /// armed drag becomes a resize.
        /// </summary>
        int _pressHandle;
        /// <summary>
        /// Set once the press has moved far enough to count as a drag. This stops a plain click
        /// from nudging a viewport.
        /// </summary>
        bool _dragArmed;
        /// <summary>
        /// Index of the viewport currently in model space, or -1 for paper space. LayoutLocked is
        /// derived from it together with the id below.
        /// </summary>
        int _modelVp = -1;
        /// <summary>
        /// Id of the model-space viewport. SyncModelVpId uses it to find the viewport again when
        /// the index no longer points at it.
        /// </summary>
        Guid _modelVpId = Guid.Empty;
        // Frozen model map while drawing / grip-dragging on a paper viewport.
        // Prevents paper↔model rescaling after the rubber-band anchor is picked
        // (which makes the centerline jump sideways) and during drag (which
        // collapses the model coordinates when the viewport is resized by hand).
        Guid _mapId = Guid.Empty;
        /// <summary>
        /// Geometry from SheetViewGeomCache for the viewport in `_mapId`. It is used for
        /// paper-to-model and model-to-paper conversion.
        /// </summary>
        SheetViewGeom _mapGeom;
        /// <summary>
        /// When true, EnsureMap keeps `_mapGeom` as it is for the same viewport instead of
        /// collecting it again.
        /// </summary>
        bool _mapFrozen;

        /// <summary>
        /// Current hover point in paper millimetres, after ortho, snap and the typed-length
        /// constraint. The rubber band and the length box read it.
        /// </summary>
        double _hoverX, _hoverY;
        /// <summary>
        /// False after mouse leave, cancel or deactivation. The paper rubber band and the length
        /// box are then hidden.
        /// </summary>
        bool _hoverValid;
        /// <summary>
        /// Parallel lists of picks in the current paper draw chain. The pick count selects each
        /// tool's next step; for example, an arc takes center, then start, then finishes on the
        /// third pick.
        /// </summary>
        readonly List<double> _ptsX = new List<double>();
        readonly List<double> _ptsY = new List<double>();
        /// <summary>
        /// Index of the polyline that the polyline tool is extending. -1 makes the next segment
        /// start a new polyline graphic.
        /// </summary>
        int _paperPolyIndex = -1;
        /// <summary>
        /// Set while a text placement waits for the host text panel. ApplyAndHideSheetTextEdit then
        /// creates the text at the host's stored anchor.
        /// </summary>
        bool _paperTextPending;
        /// <summary>
        /// Graphic and grip index being dragged. Both are -1 when no grip drag is in progress.
        /// </summary>
        int _gripGraphic = -1;
        int _gripIndex = -1;
        /// <summary>
        /// Screen-space rubber-band selection started by a press on empty paper. FinishSelRect
        /// turns it into a graphic selection on mouse-up.
        /// </summary>
        bool _selRect;
        Point _selRectStart, _selRectEnd;
        /// <summary>
        /// Model-space selection drag inside an active plan/elevation viewport. The four corners
        /// are in model coordinates, not in paper coordinates.
        /// </summary>
        bool _modelSelDrag;
        double _modelSelX0, _modelSelY0, _modelSelX1, _modelSelY1;
        /// <summary>
        /// True from a press on a graphic grip until mouse-up. The MouseMove handler then applies
        /// each move to that grip.
        /// </summary>
        bool _gripDrag;
        /// <summary>
        /// Beam-design part being dragged. Its new offset is the offset at press plus the pointer's
        /// paper travel since the press.
        /// </summary>
        SheetBeamPart _beamPart = SheetBeamPart.None;
        bool _beamPartDrag;
        int _beamPartIndex;
        /// <summary>
        /// Part offset in millimetres captured at press time, so each move sets an absolute offset
        /// rather than adding up small deltas.
        /// </summary>
        double _beamPartStartDx, _beamPartStartDy;
        /// <summary>
        /// Paper point of the press, used as the origin of the pointer travel.
        /// </summary>
        double _beamPartStartPx, _beamPartStartPy;
        /// <summary>
        /// Beam part highlighted in red by DrawBeamPartOverlays. It is kept after the drag ends.
        /// </summary>
        SheetBeamPart _selBeamPart = SheetBeamPart.None;
        int _selBeamPartIndex;
        /// <summary>
        /// Last snapped point, drawn as a green marker while a paper draw tool is active.
        /// </summary>
        bool _snapValid;
        double _snapX, _snapY;
        /// <summary>
        /// Coalesces length-box updates: paint queues at most one pending BeginInvoke until that
        /// call runs.
        /// </summary>
        bool _lengthCellPaintQueued;
        /// <summary>
        /// Index of the text graphic being edited through the host text panel. -1 means a commit
        /// creates a new text instead.
        /// </summary>
        int _editTextIndex = -1;

        /// <summary>
        /// Global switch. While false, activating a plan or elevation viewport opens the host's own
        /// tab, and any model-space state is dropped on the next mouse down or move.
        /// </summary>
        public static bool AllowSheetViewportModelEdit = false;

        /// <summary>
        /// Set on load or on request and cleared after the first successful fit. Resize and
        /// visibility events retry the fit while it is set.
        /// </summary>
        bool _needInitialFit;
        /// <summary>
        /// Number of deferred fit attempts in the current chain. RetryInitialFitSoon stops the
        /// chain after 40.
        /// </summary>
        int _fitRetryCount;
        /// <summary>
        /// Paper rendered offscreen at the recorded zoom, pan and size. It is reused while nothing
        /// interactive is happening.
        /// </summary>
        Bitmap _paperFrame;
        bool _paperFrameValid;
        float _paperFramePpm;
        float _paperFramePanX;
        float _paperFramePanY;
        int _paperFrameW;
        int _paperFrameH;
        /// <summary>
        /// Content serial the bitmap was rendered at. It must equal `_contentSerial` for the bitmap
        /// to be reused.
        /// </summary>
        int _paperFrameSerial;
        /// <summary>
        /// Bumped by every InvalidatePaperFrame, so any content change makes the cached bitmap
        /// stale.
        /// </summary>
        int _contentSerial;

        /// <summary>
        /// Editable copy of the sheet. Sheet returns it first, so every edit path changes this copy
        /// until SaveSheetChanges writes it back to the store.
        /// </summary>
        DrawingSheet _working;
        /// <summary>
        /// Sheet state at load or last save. DiscardSheetChanges restores from it.
        /// </summary>
        DrawingSheet _baseline;
        /// <summary>
        /// True after any committed edit, undo or redo. It enables Save and drives the save prompt.
        /// </summary>
        bool _sessionDirty;
        /// <summary>
        /// While true, BeginSheetEdit returns null and CommitSheetEdit only refreshes, so a restore
        /// does not create history entries.
        /// </summary>
        bool _suspendHistory;
        /// <summary>
        /// Snapshot from the first change of a drag or a grid edit. EndGestureEdit commits it as
        /// one undo step.
        /// </summary>
        DrawingSheet _gestureBefore;
        /// <summary>
        /// Undo and redo stacks of whole-sheet snapshots, handled through DrawingSheetSnapshot.Push
        /// and Pop.
        /// </summary>
        readonly List<DrawingSheet> _undo = new List<DrawingSheet>();
        readonly List<DrawingSheet> _redo = new List<DrawingSheet>();
        ToolStripButton _btnUndo;
        ToolStripButton _btnRedo;
        ToolStripButton _btnSave;

        // Graphic 2D tools — dockable property panel.
        ToolStripButton _btnTable;
        /// <summary>
        /// Floating, non-top-level property window hosted in `_canvasHost` for selected sheet
        /// graphics. Closing it only hides it.
        /// </summary>
        Form _tablePropForm;
        PropertyGrid _tablePropGrid;
        /// <summary>
        /// Object shown in the property grid. It is reloaded from the sheet each time the panel is
        /// shown or synced.
        /// </summary>
        SheetGraphicProperties _tablePropModel;
        /// <summary>
        /// Remembered panel position, kept across hide and show and updated on every move.
        /// </summary>
        Point _tablePropLoc = new Point(12, 12);
        /// <summary>
        /// False until the first placement. That placement picks the top-left corner, or the
        /// top-right corner when language 1 is active.
        /// </summary>
        bool _tablePropPlaced;
        /// <summary>
        /// Table tool armed: the next two paper clicks set the table's corners. PaperDrawActive
        /// reports true while it is set.
        /// </summary>
        bool _tableDraw;
        /// <summary>
        /// Table shape chosen in InsertSheetTableForm. The defaults, 3 rows, 4 columns and 1 header
        /// row, apply only until the first dialog.
        /// </summary>
        int _tablePendingRows = 3, _tablePendingCols = 4, _tablePendingHeader = 1;
        /// <summary>
        /// Inline cell editor, a TextBox parented to the canvas and placed over the cell on screen.
        /// </summary>
        TextBox _cellBox;
        /// <summary>
        /// Re-entry guard. Hiding the box during a commit raises LostFocus, which would otherwise
        /// commit a second time.
        /// </summary>
        bool _cellCommitting;
        /// <summary>
        /// Table graphic, row and column being edited. All are -1 while the editor is hidden.
        /// </summary>
        int _cellGi = -1, _cellRow = -1, _cellCol = -1;
        ContextMenuStrip _tableMenu;
        /// <summary>
        /// Table move: armed by a press on a table body and turned into a drag once the pointer
        /// passes the drag size.
        /// </summary>
        bool _tableMoveArmed, _tableMoveDrag;
        int _tableMoveGi = -1;
        /// <summary>
        /// Paper point of the last table move step. Each step moves the table by the difference
        /// from this point.
        /// </summary>
        double _tableMovePx, _tableMovePy;
        /// <summary>
        /// Environment.TickCount of the last Escape that was handled. A repeat within 80 ms is
        /// swallowed.
        /// </summary>
        int _escapeTick;

        public SheetEditorForm()
        {
            Text = UiLang.T("Drawing Sheet", "لوحة الرسم", "Чертёжный лист");
            FormBorderStyle = FormBorderStyle.None; // hosted inside a module tab
            WindowState = FormWindowState.Normal;
            // Lets the form's KeyDown see Ctrl+Z, Ctrl+S, Delete and the other shortcuts before
            // the focused child control does.
            KeyPreview = true;
            BackColor = Color.White;

            _tools = new ToolStrip
            {
                GripStyle = ToolStripGripStyle.Hidden,
                ImageScalingSize = new Size(24, 24),
                ShowItemToolTips = true,
                AutoSize = true,
                Padding = new Padding(4, 2, 4, 2)
            };
            // References are kept so UpdateHistoryButtons can enable Save only when dirty, and
            // Undo/Redo only when their stacks are non-empty.
            _btnSave      = AddBtn(UiLang.T("Save", "حفظ", "Сохранить"), SaveSheetChanges, MenuIconKind.Save);
            _btnUndo      = AddBtn(UiLang.T("Undo", "تراجع", "Отмена"), () => UndoSheetChanges(), MenuIconKind.Undo);
            _btnRedo      = AddBtn(UiLang.T("Redo", "إعادة", "Повтор"), () => RedoSheetChanges(), MenuIconKind.Redo);
            _tools.Items.Add(new ToolStripSeparator());
            AddBtn(UiLang.T("New sheet", "لوحة جديدة", "Новый лист"), NewSheet, MenuIconKind.NewSheet);
            AddBtn(UiLang.T("Sheet props", "خصائص اللوحة", "Свойства листа"), EditSheet, MenuIconKind.Sheet);
            AddBtn(UiLang.T("Project info", "معلومات المشروع", "Сведения о проекте"), EditProjectInfo, MenuIconKind.Report);
            _tools.Items.Add(new ToolStripSeparator());
            AddBtn(UiLang.T("Place plan", "وضع مسقط", "План"),
                () => Place(SheetViewportKind.Plan), MenuIconKind.Grid);
            AddBtn(UiLang.T("Place elevation", "وضع واجهة", "Фасад"),
                () => Place(SheetViewportKind.Elevation), MenuIconKind.Elevation);
            AddBtn(UiLang.T("Place 3D", "وضع ثلاثي الأبعاد", "3D"),
                () => Place(SheetViewportKind.View3D), MenuIconKind.Model3D);
            _tools.Items.Add(new ToolStripSeparator());
            AddBtn(UiLang.T("Place beam design", "وضع تفريد جائز", "Армирование балки"),
                () => Place(SheetViewportKind.BeamDesign), MenuIconKind.Beam);
            AddBtn(UiLang.T("Place column design", "وضع تفريد عمود", "Армирование колонны"),
                () => Place(SheetViewportKind.ColumnDesign), MenuIconKind.Column);
            AddBtn(UiLang.T("Reset beam layout", "إعادة تخطيط التفريد", "Сброс раскладки балки"),
                ResetBeamPartLayout, MenuIconKind.Rotate);
            _tools.Items.Add(new ToolStripSeparator());
            AddBtn(UiLang.T("Viewport props", "خصائص النافذة", "Видовой экран"), EditViewport, MenuIconKind.Viewport);
            _tools.Items.Add(new ToolStripSeparator());
            // Its Checked state shows that the table tool is armed.
            _btnTable = AddBtn(UiLang.T("Table", "جدول", "Таблица"), StartTableTool, MenuIconKind.Table);
            // Checked is driven only by code: StartTableTool sets it, and CancelPaperDraw,
            // FinishPaperEntity and CaptureTable clear it.
            _btnTable.CheckOnClick = false;
            _btnTable.ToolTipText = UiLang.T(
                "Insert a table, then click a cell to type. Drag grips to resize. Right-click for rows/columns.",
                "إدراج جدول ثم انقر الخلية للكتابة. اسحب المقابض لتغيير المقاس. زر أيمن للصفوف والأعمدة.",
                "Вставьте таблицу, щёлкните ячейку для ввода. Ручки — размер. ПКМ — строки/столбцы.");
            _tools.Items.Add(new ToolStripSeparator());
            AddBtn(UiLang.T("Delete viewport", "حذف النافذة", "Удалить вид"), DeleteViewport, MenuIconKind.Remove);
            AddBtn(UiLang.T("Fit", "ملء", "Вписать"), FitPaper, MenuIconKind.Fit);
            AddBtn(UiLang.T("Refresh", "تحديث", "Обновить"), RefreshSheetContent, MenuIconKind.Update);
            _tools.Items.Add(new ToolStripSeparator());
            AddBtn(UiLang.T("Export DXF", "تصدير DXF", "Экспорт DXF"), ExportDxf, MenuIconKind.ImportExport);
            AddBtn(UiLang.T("Export all sheets to DXF", "تصدير كل اللوحات إلى DXF", "Экспорт всех листов в DXF"), () => SheetDxfExporter.ExportAll(this), MenuIconKind.ExportDxf);
            AddBtn(UiLang.T("Print / PDF", "طباعة / PDF", "Печать / PDF"), PrintSheet, MenuIconKind.Print);
            // Both stacks are empty and the session is clean here, so Save, Undo and Redo all
            // start disabled.
            UpdateHistoryButtons();

            _canvas = new PictureBox
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                TabStop = true
            };
            _canvas.Paint += Canvas_Paint;
            _canvas.MouseDown += Canvas_MouseDown;
            _canvas.MouseMove += Canvas_MouseMove;
            _canvas.MouseUp += Canvas_MouseUp;
            _canvas.MouseWheel += Canvas_MouseWheel;
            _canvas.MouseDoubleClick += Canvas_MouseDoubleClick;
            // Only the sheet whose viewport session is active takes focus on hover. That keeps
            // wheel and key input away from inactive split panes.
            _canvas.MouseEnter += (_, __) =>
            {
                if (!IsThisSheetActive()) return;
                // Focus can fail while the control is not focusable. That case is ignored.
                try { _canvas.Focus(); } catch { }
                ApplyHostCursor(null);
            };
            _canvas.MouseLeave += Canvas_MouseLeave;
            VisibleChanged += (_, __) =>
            {
                // A tab that becomes visible with a fit still pending reschedules it, because the
                // earlier attempts may have run at a hidden or tiny size.
                if (!Visible) return;
                if (_needInitialFit) ScheduleInitialFit();
            };
            _canvas.Resize += (_, __) =>
            {
                // While a fit is pending, each resize is a new chance to fit, so the cache check
                // below is skipped.
                if (_needInitialFit)
                {
                    TryInitialFitPass();
                    return;
                }
                int cw = _canvas.ClientSize.Width, ch = _canvas.ClientSize.Height;
                // Sizes under 40 pixels are transient layout states and are left alone.
                if (cw < 40 || ch < 40) return;
                // Island layout settles after the first Resize; the cached bitmap may
                // have been made at 1×1 — match size before trusting the cache.
                if (_paperFrameValid && _paperFrame != null
                    && _paperFrameW == cw && _paperFrameH == ch)
                {
                    try { _canvas.Invalidate(); } catch { }
                    return;
                }
                // The size changed, so the cached bitmap no longer matches. Marking it stale makes
                // Paint render a new one.
                InvalidatePaperFrame();
                try { _canvas.Invalidate(); } catch { }
            };

            // The toolbar sits outside this panel, so the floating property panel is clamped only
            // against the drawing area.
            _canvasHost = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = _canvas.BackColor
            };
            _canvasHost.Controls.Add(_canvas);
            // Keeps the property panel inside the shrunken area when the host is resized.
            _canvasHost.Resize += (_, __) => ClampTablePropertyWindow();

            // Do not let _tools be "shoved" behind the canvas (island layout).
            Controls.Add(_canvasHost);
            // The toolbar is added after the fill panel, so docking gives it the top strip before
            // the fill panel takes the remaining area.
            Controls.Add(_tools);
            // Load resolves the sheet and starts the session. Shown schedules the fit again once
            // the form is on screen.
            Load += OnLoaded;
            Shown += (_, __) => ScheduleInitialFit();
            KeyDown += OnKeyDown;
        }

        MainForm Host
        {
            // Prefers the MainForm that owns the parent viewport. Otherwise it falls back to the
            // global main form, and returns null if that lookup throws.
            get
            {
                var vp = ViewportControl.FindParentViewport(this);
                if (vp?.Host != null) return vp.Host;
                try { return MainForm.TryGetMainForm(); }
                catch { return null; }
            }
        }

        /// <summary>
        /// Model space counts as entered if either the index or the remembered id is set, so a
        /// briefly stale index still locks the layout.
        /// </summary>
        bool LayoutLocked => _modelVp >= 0 || _modelVpId != Guid.Empty;

        bool PaperDrawActive
        {
            // Reading this property can change state: if the host's graphic tool became active,
            // the table tool is disarmed and its button unchecked.
            get
            {
                // In model space all paper drawing is off, because clicks go to the model instead.
                if (LayoutLocked) return false;
                if (!IsThisSheetActive()) return false;
                var host = Host;
                if (_tableDraw)
                {
                    if (host != null && host.IsSheetGraphicToolActive())
                    {
                        _tableDraw = false;
                        if (_btnTable != null) _btnTable.Checked = false;
                    }
                    else
                        return true;
                }
                // Without the table tool, paper drawing needs an active host graphic tool that
                // also grants this sheet permission.
                if (host == null || !host.IsSheetGraphicToolActive()) return false;
                return host.AllowSheetPaperDrawOn(this);
            }
        }

        bool ModelDrawActive
        {
            // Model drawing needs both an active model viewport and the host's draw mode.
            get
            {
                var host = Host;
                return _modelVp >= 0 && host != null && host.IsSheetModelDrawActive();
            }
        }

        bool ModelSelectActive
        {
            // Model selection needs both an active model viewport and the host's select mode.
            get
            {
                var host = Host;
                return _modelVp >= 0 && host != null && host.IsSheetModelSelectActive();
            }
        }

        /// <summary>True while this sheet's parent viewport owns command input.</summary>
        internal bool IsThisSheetActive()
        {
            // Compares the parent viewport's session by reference with the shared active session.
            var vp = ViewportControl.FindParentViewport(this);
            if (vp?.Session == null) return true; // not hosted yet — fall back
            return ReferenceEquals(ViewSessionManager.Shared.ActiveSession, vp.Session);
        }

        internal bool IsPaperSpace => !LayoutLocked;

        internal bool IsTableCellEditorActive => IsTableCellEditorVisible();

        internal bool HasSelectedTable()
        {
            // Checks the primary selection first. It then scans Selected flags, because a
            // rectangle or additive selection can select a table without making it primary.
            var s = Sheet;
            if (s == null || s.Graphics == null) return false;
            if (_selGraphic >= 0 && _selGraphic < s.Graphics.Count && SheetTableGeom.IsTable(s.Graphics[_selGraphic]))
                return true;
            for (int i = 0; i < s.Graphics.Count; i++)
            {
                var g = s.Graphics[i];
                if (SheetTableGeom.IsTable(g) && g.Selected) return true;
            }
            return false;
        }

        internal bool IsModelElevationActive
        {
            get
            {
                // True only when the model-space viewport is an elevation. An out-of-range index
                // gives false.
                if (_modelVp < 0) return false;
                var s = Sheet;
                if (_modelVp >= s.Viewports.Count) return false;
                var vp = s.Viewports[_modelVp];
                return vp != null && vp.Kind == SheetViewportKind.Elevation;
            }
        }

        internal DrawingSheet CurrentSheet => Sheet;

        internal void InvalidateCanvas() => _canvas.Invalidate();

        /// <summary>Capture a property baseline for undo/redo before a grid-driven edit.</summary>
        public void BeginGraphicPropGesture() => BeginGestureEdit();
        /// <summary>Commit (or discard when unchanged) a grid-driven graphic-property edit.</summary>
        public void CommitGraphicPropGesture() => EndGestureEdit(true);

        /// <summary>
        /// Shows a crosshair, or the caller's cursor, while a paper draw, model draw or model
        /// select mode is active. Otherwise it shows the arrow.
        /// </summary>
        public void ApplyHostCursor(Cursor cursor)
        {
            if (_canvas == null || _canvas.IsDisposed) return;
            if (PaperDrawActive || ModelDrawActive || ModelSelectActive)
                _canvas.Cursor = cursor ?? Cursors.Cross;
            else
                _canvas.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Creates an image-only 24-pixel button whose text serves as the tooltip. Magenta pixels
        /// in the icon are drawn transparent.
        /// </summary>
        ToolStripButton AddBtn(string text, Action click, MenuIconKind icon)
        {
            var b = new ToolStripButton
            {
                Text = text,
                ToolTipText = text,
                Image = MenuIconFactory.Get(icon, 24),
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                AutoToolTip = true,
                ImageTransparentColor = Color.Magenta
            };
            b.Click += (_, __) => click();
            _tools.Items.Add(b);
            return b;
        }

        DrawingSheet Sheet
            => _working ?? DrawingSheetStore.Find(_sheetId) ?? DrawingSheetStore.EnsureAtLeastOne();

        /// <summary>True when this sheet editor has unsaved in-memory edits.</summary>
        public bool HasUnsavedSheetChanges => _sessionDirty;

        /// <summary>
        /// Lets hosts tell whether the first fit still has to happen after layout settles.
        /// </summary>
        public bool NeedsInitialFit => _needInitialFit;

        private void OnLoaded(object sender, EventArgs e)
        {
            // A session that already names a sheet wins over the default empty id.
            var vp = ViewportControl.FindParentViewport(this);
            if (vp?.Session != null && vp.Session.SheetId != Guid.Empty)
                _sheetId = vp.Session.SheetId;
            // If the id names no stored sheet, the default sheet is used and written back to the
            // session, so the tab title and the editor agree.
            if (DrawingSheetStore.Find(_sheetId) == null)
            {
                var def = DrawingSheetStore.EnsureAtLeastOne();
                _sheetId = def.Id;
                if (vp?.Session != null)
                {
                    vp.Session.SheetId = _sheetId;
                    vp.Session.RefreshTitle();
                }
            }
            // Working copy, baseline and history are created only after the id is final.
            BeginSessionFromStore();
            // Removing the handler first leaves exactly one StoreChanged subscription even if this
            // handler runs again.
            DrawingSheetStore.Changed -= StoreChanged;
            DrawingSheetStore.Changed += StoreChanged;
            var host = Host;
            if (host != null) host.EnsureSheetPaperDrawWatch();
            // The fit is deferred, because the canvas usually has no final size yet while Load
            // runs.
            _needInitialFit = true;
            ScheduleInitialFit();
        }

        /// <summary>Re-apply width-fit after the tab/layout is final (retries until sized).</summary>
        public void RequestFitPaper()
        {
            // Resets the retry budget so a fresh chain of up to 40 attempts can run.
            _needInitialFit = true;
            _fitRetryCount = 0;
            ScheduleInitialFit();
        }

        void ScheduleInitialFit()
        {
            // A disposed form must not queue work on a dead handle.
            if (IsDisposed) return;
            _fitRetryCount = 0;
            // BeginInvoke needs a window handle. Without one, a one-shot HandleCreated handler
            // removes itself and calls this method again.
            if (!IsHandleCreated)
            {
                EventHandler onCreated = null;
                onCreated = (_, __) =>
                {
                    HandleCreated -= onCreated;
                    ScheduleInitialFit();
                };
                HandleCreated += onCreated;
                return;
            }
            // Deferring lets pending layout messages run first. If BeginInvoke throws, the pass
            // runs inline.
            try { BeginInvoke(TryInitialFitPass); }
            catch { TryInitialFitPass(); }
        }

        void TryInitialFitPass()
        {
            // Exits once a fit has succeeded or the form or canvas is gone, so stale queued passes
            // do nothing.
            if (!_needInitialFit || IsDisposed) return;
            if (_canvas == null || _canvas.IsDisposed) return;

            // Settle docked islands first, then read canvas size and fit exactly once.
            try { PerformLayout(); } catch { }
            // Forces both layouts to complete so that the sizes read below are final rather than
            // the sizes left from a tab switch.
            try { _canvasHost?.PerformLayout(); } catch { }

            int w = _canvas.ClientSize.Width, h = _canvas.ClientSize.Height;
            var vp = ViewportControl.FindParentViewport(this);
            if (vp != null && !vp.IsDisposed)
            {
                // Both the parent viewport and the canvas must be at least 160 by 120 pixels.
                // Smaller sizes are treated as layout still settling.
                if (vp.ClientSize.Width < 160 || vp.ClientSize.Height < 120)
                {
                    RetryInitialFitSoon();
                    return;
                }
            }
            if (w < 160 || h < 120)
            {
                RetryInitialFitSoon();
                return;
            }

            // The flag is cleared only after a real fit, so later resize or visibility events stop
            // retrying.
            FitPaper();
            _needInitialFit = false;
        }

        void RetryInitialFitSoon()
        {
            // Each retry is one BeginInvoke, so one chain spans at most 40 message-loop turns.
            // After that the chain ends with the counter reset, and a later Visible, Shown, Resize
            // or RequestFitPaper starts it again.
            if (++_fitRetryCount > 40)
            {
                _fitRetryCount = 0; // keep trying — tab may reactivate later
                return;
            }
            // A queued retry can outlive the handle. In that case it stops silently.
            if (!IsHandleCreated || IsDisposed) return;
            try { BeginInvoke(TryInitialFitPass); }
            catch { }
        }

        /// <summary>
        /// Alias of the fit pass.
        /// </summary>
        void TryInitialFit() => TryInitialFitPass();

        void BeginSessionFromStore()
        {
            // Resolves the live sheet again in case it was removed, then builds both the working
            // copy and the baseline from it.
            var live = DrawingSheetStore.Find(_sheetId) ?? DrawingSheetStore.EnsureAtLeastOne();
            _sheetId = live.Id;
            _working = DrawingSheetSnapshot.ClonePreserveId(live);
            _baseline = DrawingSheetSnapshot.ClonePreserveId(live);
            // A new session starts with empty history, a clean flag and no selection, because old
            // indices refer to the previous sheet.
            _undo.Clear();
            _redo.Clear();
            _sessionDirty = false;
            _gestureBefore = null;
            _sel = -1;
            _selGraphic = -1;
            UpdateHistoryButtons();
            SyncTabTitle();
        }

        void RefreshSheetView()
        {
            InvalidatePaperFrame();
            try { _canvas.Invalidate(); } catch { }
        }

        void InvalidatePaperFrame()
        {
            // Only the serial and the flag change. The bitmap object is kept so Paint can reuse it
            // when the size is the same.
            _contentSerial++;
            _paperFrameValid = false;
        }

        bool PaperFrameMatchesCanvas()
        {
            // Returns true only if the cached bitmap can be drawn as-is. For example, a wheel zoom
            // changes `_ppm`, so the next paint renders again.
            if (!_paperFrameValid || _paperFrame == null) return false;
            int cw = _canvas.ClientSize.Width, ch = _canvas.ClientSize.Height;
            // With a usable canvas of at least 80 pixels, both the bitmap size and the recorded
            // size must equal the client size.
            if (cw >= 80 && ch >= 80)
            {
                if (_paperFrame.Width != cw || _paperFrame.Height != ch) return false;
                if (_paperFrameW != cw || _paperFrameH != ch) return false;
            }
            else if (_paperFrameW < 80 || _paperFrameH < 80)
                return false;
            if (_paperFrameSerial != _contentSerial) return false;
            if (Math.Abs(_paperFramePpm - _ppm) > 1e-6f) return false;
            // Pan may drift by up to 0.1 pixel before the cache is refused, so rounding noise does
            // not trigger a new render.
            if (Math.Abs(_paperFramePanX - _panX) > 0.1f || Math.Abs(_paperFramePanY - _panY) > 0.1f) return false;
            return true;
        }

        bool IsInteractiveSheetPaint()
            => _panning || _dragMode != 0 || _beamPartDrag || _gripDrag || _selRect
               || _tableMoveDrag || PaperDrawActive || _modelSelDrag;

        void DisposePaperFrame()
        {
            // The flag is cleared before disposing, so a paint can never use a disposed bitmap.
            _paperFrameValid = false;
            if (_paperFrame == null) return;
            try { _paperFrame.Dispose(); }
            catch { }
            _paperFrame = null;
        }

        void RefreshSheetViewAndViewportGeom(Guid viewportId)
        {
            // An empty id drops all model geometry. Otherwise only that viewport's geometry is
            // collected again. Cache errors are ignored so the repaint still happens.
            try
            {
                if (viewportId != Guid.Empty) SheetViewGeomCache.InvalidateViewport(viewportId);
                else SheetViewGeomCache.InvalidateModel();
            }
            catch { }
            RefreshSheetView();
        }

        void UpdateHistoryButtons()
        {
            if (_btnUndo != null) _btnUndo.Enabled = _undo.Count > 0;
            if (_btnRedo != null) _btnRedo.Enabled = _redo.Count > 0;
            if (_btnSave != null) _btnSave.Enabled = _sessionDirty;
        }

        DrawingSheet BeginSheetEdit()
        {
            // Returns the pre-edit snapshot. A null result, while history is suspended or before a
            // session exists, makes CommitSheetEdit skip the undo push.
            if (_suspendHistory || _working == null) return null;
            return DrawingSheetSnapshot.ClonePreserveId(_working);
        }

        void CommitSheetEdit(DrawingSheet before) => CommitSheetEdit(before, Guid.Empty, false, false);

        void CommitSheetEdit(DrawingSheet before, Guid invalidateViewportId, bool invalidateAllGeom, bool syncTitle)
        {
            // During a suspended restore only the display is refreshed: no history entry and no
            // dirty flag.
            if (_suspendHistory)
            {
                if (invalidateAllGeom) RefreshSheetViewAndViewportGeom(Guid.Empty);
                else if (invalidateViewportId != Guid.Empty) RefreshSheetViewAndViewportGeom(invalidateViewportId);
                else RefreshSheetView();
                return;
            }
            if (before != null)
            {
                // A new edit starts a new branch, so redo is cleared whenever an undo entry is
                // pushed.
                DrawingSheetSnapshot.Push(_undo, before);
                _redo.Clear();
            }
            // Dirty is set even when no snapshot was available, so the edit still counts as
            // unsaved.
            _sessionDirty = true;
            UpdateHistoryButtons();
            // Geometry invalidation is scoped: all viewports, one viewport, or only the paper
            // frame.
            if (invalidateAllGeom) RefreshSheetViewAndViewportGeom(Guid.Empty);
            else if (invalidateViewportId != Guid.Empty) RefreshSheetViewAndViewportGeom(invalidateViewportId);
            else RefreshSheetView();
            if (syncTitle) SyncTabTitle();
        }

        void BeginGestureEdit()
        {
            // Only the first call in a drag takes a snapshot. Later calls from the same drag are
            // no-ops, so the whole drag becomes one undo step.
            if (_gestureBefore != null || _suspendHistory) return;
            _gestureBefore = BeginSheetEdit();
        }

        void EndGestureEdit(bool changed)
        {
            // An unchanged gesture drops its snapshot without touching history or the dirty flag.
            if (!changed)
            {
                _gestureBefore = null;
                return;
            }
            // Commits with the snapshot from before the first change. If none was taken, this
            // still marks the sheet dirty.
            CommitSheetEdit(_gestureBefore);
            _gestureBefore = null;
        }

        void SaveSheetChanges()
        {
            if (_working == null) return;
            // If the stored sheet has been removed meanwhile, a copy of the working sheet is added
            // back; otherwise the working sheet is copied into the stored one.
            var live = DrawingSheetStore.Find(_sheetId);
            if (live == null)
            {
                live = DrawingSheetSnapshot.ClonePreserveId(_working);
                DrawingSheetStore.Sheets.Add(live);
            }
            else
                DrawingSheetSnapshot.CopyInto(_working, live);

            // The new baseline is what a later Discard restores.
            _baseline = DrawingSheetSnapshot.ClonePreserveId(_working);
            _sessionDirty = false;
            UpdateHistoryButtons();
            // Marks the project file changed and notifies store listeners, including this form's
            // own StoreChanged, which marks the paper frame stale.
            Myglobals.TheFileIsChanged = 1;
            DrawingSheetStore.RaiseChanged();
            SyncTabTitle();
            RefreshSheetView();
        }

        internal void UndoSheetChanges()
        {
            // Moves the current working sheet onto redo and makes the popped snapshot the working
            // sheet. The session stays dirty even if that snapshot equals the saved state.
            if (_undo.Count < 1 || _working == null) return;
            DrawingSheetSnapshot.Push(_redo, _working);
            _working = DrawingSheetSnapshot.Pop(_undo);
            _sessionDirty = true;
            ClampSelectionAfterHistory();
            UpdateHistoryButtons();
            RefreshSheetView();
        }

        internal void RedoSheetChanges()
        {
            // Mirror of undo: the current sheet goes onto undo and the popped redo snapshot
            // becomes the working sheet.
            if (_redo.Count < 1 || _working == null) return;
            DrawingSheetSnapshot.Push(_undo, _working);
            _working = DrawingSheetSnapshot.Pop(_redo);
            _sessionDirty = true;
            ClampSelectionAfterHistory();
            UpdateHistoryButtons();
            RefreshSheetView();
        }

        internal void SaveSheetChangesFromHost()
        {
            SaveSheetChanges();
        }

        void ClampSelectionAfterHistory()
        {
            // A restored snapshot may hold fewer viewports or graphics than the indices expect.
            var s = _working;
            if (s == null) return;
            // An out-of-range viewport selection is moved to the last viewport, or to -1 when
            // there are none.
            if (_sel >= s.Viewports.Count) _sel = s.Viewports.Count - 1;
            if (_selGraphic >= 0 && (s.Graphics == null || _selGraphic >= s.Graphics.Count))
                _selGraphic = -1;
            // Model space is left if its index no longer exists. Beam-part picks are always
            // cleared because they refer to the old layout.
            if (_modelVp >= s.Viewports.Count) ExitModelSpace(invalidate: false);
            ClearBeamPartSelection();
        }

        public bool PromptAndFlushDirtyChanges()
        {
            // Returns false only on Cancel, so a close or switch can be aborted. Yes saves, No
            // discards.
            if (!_sessionDirty) return true;
            var r = UiLang.AskYesNoCancel(
                "This sheet has unsaved changes. Save them to the model?",
                "هذه اللوحة فيها تغييرات غير محفوظة. هل تريد حفظها في الموديل؟",
                "На листе есть несохранённые изменения. Сохранить в модель?");
            if (r == DialogResult.Cancel) return false;
            if (r == DialogResult.Yes) SaveSheetChanges();
            else DiscardSheetChanges();
            return true;
        }

        public void FlushDirtyChangesSilent()
        {
            // Saves without asking. Exceptions are swallowed so shutdown can go on.
            if (!_sessionDirty) return;
            try { SaveSheetChanges(); }
            catch { /* shutdown best-effort */ }
        }

        void DiscardSheetChanges()
        {
            // The working copy is rebuilt from the baseline with history suspended, so the restore
            // itself leaves no undo entry.
            if (_baseline == null) return;
            _suspendHistory = true;
            try { _working = DrawingSheetSnapshot.ClonePreserveId(_baseline); }
            finally { _suspendHistory = false; }
            _undo.Clear();
            _redo.Clear();
            _sessionDirty = false;
            _gestureBefore = null;
            UpdateHistoryButtons();
            // All model geometry is collected again, since viewport settings may differ from the
            // discarded ones.
            RefreshSheetViewAndViewportGeom(Guid.Empty);
            SyncTabTitle();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes from the static store event; otherwise the store would keep this
                // disposed form reachable.
                DrawingSheetStore.Changed -= StoreChanged;
                DisposePaperFrame();
            }
            base.Dispose(disposing);
        }

        void StoreChanged(object sender, EventArgs e)
        {
            // Store events can come from any editor's save. The repaint is posted, and falls back
            // to a direct invalidate if posting fails.
            if (IsDisposed) return;
            InvalidatePaperFrame();
            try
            {
                BeginInvoke(() => _canvas.Invalidate());
            }
            catch { _canvas.Invalidate(); }
        }

        void SyncTabTitle()
        {
            // Writes the current sheet id into the session and refreshes its title and all tab
            // chrome. Chrome errors are ignored.
            var vp = ViewportControl.FindParentViewport(this);
            if (vp?.Session == null) return;
            vp.Session.SheetId = _sheetId;
            vp.Session.RefreshTitle();
            try { DocumentViewService.SplitHost?.RefreshAllTabChrome(); }
            catch { }
        }

        /// <summary>New blank tab — must not clobber this sheet's live geometry.</summary>
        void NewSheet()
        {
            // Unsaved edits must be saved or discarded first. Cancel in the prompt aborts the new
            // sheet.
            if (_sessionDirty && !PromptAndFlushDirtyChanges()) return;
            using (var d = new NewSheetForm(null))
            {
                if (d.ShowDialog(this) != DialogResult.OK || d.ResultSheet == null) return;
                // The dialog's sheet is added to the store and becomes this editor's sheet, with a
                // fresh session and a fit to the new paper size.
                DrawingSheetStore.Sheets.Add(d.ResultSheet);
                _sheetId = d.ResultSheet.Id;
                Myglobals.TheFileIsChanged = 1;
                DrawingSheetStore.RaiseChanged();
                BeginSessionFromStore();
                FitPaper();
            }
        }

        void EditSheet()
        {
            // The snapshot is taken before the dialog, because the dialog receives the working
            // sheet itself and may change it.
            var before = BeginSheetEdit();
            using (var d = new NewSheetForm(Sheet))
            {
                if (d.ShowDialog(this) != DialogResult.OK)
                {
                    // On cancel the snapshot is copied back over the working sheet, which reverts
                    // anything the dialog changed.
                    if (before != null && _working != null)
                        DrawingSheetSnapshot.CopyInto(before, _working);
                    return;
                }
                // Accepted sheet edits may rename the sheet, so the tab title is synced too.
                CommitSheetEdit(before, Guid.Empty, false, syncTitle: true);
            }
        }

        void EditProjectInfo()
        {
            // Project information sits outside the sheet history. Only a repaint follows.
            using (var f = new ProjectInformationForm())
                f.ShowDialog(this);
            _canvas.Invalidate();
        }

        void Place(SheetViewportKind kind)
        {
            // New viewports start with every content layer and label shown.
            var vp = new SheetViewport
            {
                Kind = kind,
                ShowSolid = true,
                ShowGraphics = true,
                ShowStructural = true,
                Monochrome = false,
                ShowBeams = true,
                ShowColumns = true,
                ShowBraces = true,
                ShowWalls = true,
                ShowSlabs = true,
                ShowFootings = true,
                ShowGrids = true,
                ShowTitle = true,
                ShowScale = true,
                ShowCrop = true,
                TransparentFill = true
            };
            // Plan and elevation defaults come from the globally selected story or elevation,
            // never below 1.
            if (kind == SheetViewportKind.Plan) vp.StoryIndex = Math.Max(1, Myglobals.SelectedStory);
            else if (kind == SheetViewportKind.Elevation)
            {
                vp.ElevIndex = Math.Max(1, Myglobals.Selectedelev);
                vp.ElevGridLineId = Myglobals.SelectedelevN;
            }
            else if (kind == SheetViewportKind.BeamDesign)
            {
                // Design viewports start at 1:50 with JaezIndex 1 until the dialog changes them.
                vp.ScaleDenominator = 50;
                vp.JaezIndex = 1;
            }
            else if (kind == SheetViewportKind.ColumnDesign)
            {
                vp.ScaleDenominator = 50;
                vp.JaezIndex = 1;
            }

            using (var d = new PlaceViewportForm(vp))
            {
                if (d.ShowDialog(this) != DialogResult.OK || d.ResultViewport == null) return;
                // The snapshot is taken only after OK, so cancelling the dialog leaves no history
                // entry.
                var before = BeginSheetEdit();
                var loaded = d.ResultViewport;
                LayoutNewViewport(Sheet, loaded);
                Sheet.Viewports.Add(loaded);
                // The new viewport is last in the list, so it is drawn on top and becomes the
                // selection.
                _sel = Sheet.Viewports.Count - 1;
                CommitSheetEdit(before, loaded.Id, false, false);
            }
        }

        static void LayoutNewViewport(DrawingSheet sheet, SheetViewport vp)
        {
            // Wrapper kept for callers inside this form.
            LayoutNewViewportPublic(sheet, vp);
        }

        /// <summary>
        /// Position a new viewport inside the drawing area at its scale, sized from the
        /// collected model bounds.
        /// </summary>
        internal static void LayoutNewViewportPublic(DrawingSheet sheet, SheetViewport vp)
        {
            // Sizes the viewport from its model bounds at its scale and clamps it to the drawing
            // area. It is placed near the bottom-left of the area, with the top edge 10 mm below
            // the area's top.
            if (sheet == null || vp == null) return;
            sheet.GetDrawingAreaMm(out double da0x, out double da0y, out double daW, out double daH);
            // Size from model bounds.
            SheetViewGeomCache.InvalidateViewport(vp.Id);
            // The viewport's cache entry is dropped first, so the bounds come from the current
            // model.
            var geom0 = SheetViewGeomCache.GetOrCollect(vp);
            // Lock plan slices to the live plan view at sheet birth.
            if (vp.Kind == SheetViewportKind.Plan
                && vp.StoryIndex >= 1
                && ForSchemes.LoadedPlanArchStory == vp.StoryIndex)
            {
                // Snapshot failures are ignored, so placement still goes ahead.
                try { SheetViewportPlanSnap.RememberFromLive(vp.Id, vp.StoryIndex); }
                catch { }
            }
            // Paper millimetres per model unit. For example, a denominator of 100 gives 10, and a
            // denominator of 0.1 or less counts as 1:100.
            double s = 1000.0 / (vp.ScaleDenominator > 0.1 ? vp.ScaleDenominator : 100.0);
            if (vp.Kind == SheetViewportKind.BeamDesign)
            {
                // Design viewports with a denominator under 1 are set to 1:50 and keep that value.
                if (vp.ScaleDenominator < 1) vp.ScaleDenominator = 50;
                s = 1000.0 / vp.ScaleDenominator;
            }
            else if (vp.Kind == SheetViewportKind.ColumnDesign)
            {
                if (vp.ScaleDenominator < 1) vp.ScaleDenominator = 50;
                s = 1000.0 / vp.ScaleDenominator;
            }
            double w = 10, h = 10;
            if (geom0.HasBounds)
            {
                // Bounds become paper size plus a margin. At 1:100, bounds 6 by 4 give 72 mm wide
                // and 58 mm tall; extents under 0.5 count as 0.5.
                w = Math.Max(0.5, geom0.MaxX - geom0.MinX) * s + 12;
                h = Math.Max(0.5, geom0.MaxY - geom0.MinY) * s + 18;
            }
            // The viewport never exceeds the drawing width, or the drawing height minus 8 mm.
            if (w > daW) w = daW;
            if (h > daH - 8) h = daH - 8;
            double x = da0x + 6;
            // Paper Y is the viewport's bottom edge, so this places the top 10 mm below the
            // drawing area's top.
            double y = da0y + daH - h - 10;
            // Avoid stacking two viewports on the exact same spot.
            for (int i = 0; i < sheet.Viewports.Count; i++)
            {
                var e = sheet.Viewports[i];
                if (Math.Abs(e.PaperX - x) < 8 && Math.Abs(e.PaperY - y) < 8)
                {
                    x += 12;
                    y -= 12;
                }
            }
            // The shifts may push the viewport out of the area, so it is clamped back to the right
            // edge and the bottom edge.
            if (x + w > da0x + daW) x = da0x + Math.Max(0, daW - w);
            if (y < da0y) y = da0y;
            vp.PaperX = x;
            vp.PaperY = y;
            vp.PaperWidth = w;
            vp.PaperHeight = h;
        }

        void EditViewport()
        {
            var s = Sheet;
            // Does nothing without a selected viewport.
            if (_sel < 0 || _sel >= s.Viewports.Count) return;
            // The snapshot is taken before the dialog, since the dialog edits the selected
            // viewport in place.
            var before = BeginSheetEdit();
            using (var d = new PlaceViewportForm(s.Viewports[_sel]))
            {
                if (d.ShowDialog(this) != DialogResult.OK)
                {
                    // Cancel copies the snapshot back, so in-place dialog edits are undone.
                    if (before != null && _working != null)
                        DrawingSheetSnapshot.CopyInto(before, _working);
                    return;
                }
                // Dialog changes can alter what the viewport shows, so its geometry is collected
                // again.
                SheetViewGeomCache.InvalidateViewport(s.Viewports[_sel].Id);
                CommitSheetEdit(before, s.Viewports[_sel].Id, false, syncTitle: false);
            }
        }

        void DeleteViewport()
        {
            // Delete acts on selected graphics first. Only when none are selected does it remove
            // the selected viewport.
            if (DeleteSelectedGraphics()) return;
            var s = Sheet;
            if (_sel < 0 || _sel >= s.Viewports.Count) return;
            var before = BeginSheetEdit();
            if (_modelVp == _sel) ExitModelSpace();
            else if (_modelVp > _sel) _modelVp--;
            SyncModelVpId();
            // The viewport is removed after the snapshot, and the selection index is cleared
            // because it is now stale.
            s.Viewports.RemoveAt(_sel);
            _sel = -1;
            ClearBeamPartSelection();
            CommitSheetEdit(before);
        }

        void ResetBeamPartLayout()
        {
            var s = Sheet;
            // Applies only to a selected beam-design viewport. The cleared part offsets form one
            // undoable edit.
            if (_sel < 0 || _sel >= s.Viewports.Count) return;
            var vp = s.Viewports[_sel];
            if (vp.Kind != SheetViewportKind.BeamDesign) return;
            var before = BeginSheetEdit();
            SheetBeamPartLayout.ClearOffsets(vp);
            ClearBeamPartSelection();
            CommitSheetEdit(before);
        }

        void ClearBeamPartSelection()
        {
            // Resets both the drag and the highlighted part. Index 0 goes with SheetBeamPart.None
            // and means nothing is selected.
            _beamPartDrag = false;
            _beamPart = SheetBeamPart.None;
            _beamPartIndex = 0;
            _selBeamPart = SheetBeamPart.None;
            _selBeamPartIndex = 0;
        }

        internal bool DeleteSelectedGraphics()
        {
            // While a cell is being typed, Delete belongs to the TextBox, so no graphic is
            // removed.
            if (IsTableCellEditorVisible()) return false;
            var s = Sheet;
            if (s.Graphics == null) return false;
            bool any = false;
            for (int i = 0; i < s.Graphics.Count; i++)
                if (s.Graphics[i] != null && s.Graphics[i].Selected) { any = true; break; }
            // Falls back to the primary index when no Selected flag is set.
            if (!any && _selGraphic >= 0 && _selGraphic < s.Graphics.Count) any = true;
            if (!any) return false;

            var before = BeginSheetEdit();
            int removed = 0;
            // Removes from the end, so earlier indices stay valid as items are deleted.
            for (int i = s.Graphics.Count - 1; i >= 0; i--)
            {
                if (s.Graphics[i] != null && s.Graphics[i].Selected)
                {
                    s.Graphics.RemoveAt(i);
                    removed++;
                }
            }
            // The primary index is used only if no flagged graphic was removed.
            if (removed == 0 && _selGraphic >= 0 && _selGraphic < s.Graphics.Count)
            {
                s.Graphics.RemoveAt(_selGraphic);
                removed = 1;
            }
            if (removed == 0) return false;
            // Indices into Graphics are now stale, so the primary selection and the polyline being
            // extended are dropped.
            _selGraphic = -1;
            _paperPolyIndex = -1;
            CommitSheetEdit(before);
            return true;
        }

        void ExportDxf()
        {
            // Model geometry is refreshed and the loaded plan is captured from the live view
            // before exporting. Either step may fail without blocking the export.
            try { SheetViewGeomCache.InvalidateModel(); }
            catch { }
            try
            {
                int pl = ForSchemes.LoadedPlanArchStory;
                if (pl > 0)
                    MIBEZO.Core.Model.GraphicDocument.CapturePlanFromLive(pl);
            }
            catch { }
            SheetDxfExporter.ExportSheet(this, Sheet);
        }

        void PrintSheet()
        {
            var s = Sheet;
            s.GetPaperSizeMm(out double pw, out double ph);
            using (var doc = new PrintDocument())
            {
                // Prints landscape whenever the paper is wider than it is tall.
                doc.DefaultPageSettings.Landscape = pw > ph;
                doc.PrintPage += (sender, e) =>
                {
                    var b = e.MarginBounds;
                    // Scale in print units per mm, fitted inside the margins and centered. For
                    // example, A3 landscape 420x297 in 1000x750 margins gives min(2.38, 2.53) =
                    // 2.38, centering the height with a 21.5-unit top offset.
                    float sc = Math.Min(b.Width / (float)pw, b.Height / (float)ph);
                    float x = b.Left + (b.Width - (float)pw * sc) * 0.5f;
                    float y = b.Top + (b.Height - (float)ph * sc) * 0.5f;
                    // Prepares captured viewport content at the print scale before the title block
                    // and viewports are drawn.
                    SheetGlCapture.PrepareSheet(s, sc);
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    e.Graphics.FillRectangle(Brushes.White, x, y, (float)pw * sc, (float)ph * sc);
                    // The GDI canvas maps paper millimetres to the page with the same flipped Y as
                    // the screen, using the paper height.
                    var cv = new GdiSheetCanvas(e.Graphics, x, y, sc, (float)ph);
                    cv.PaperStroke = true;
                    TitleBlockDrawer.DrawSheet(cv, s);
                };
                using (var pp = new PrintPreviewDialog())
                {
                    pp.Document = doc;
                    pp.Width = 900;
                    pp.Height = 700;
                    pp.Text = UiLang.T("Print preview", "معاينة الطباعة", "Предпросмотр");
                    pp.ShowDialog(this);
                }
            }
        }

        void FitPaper()
        {
            var s = Sheet;
            s.GetPaperSizeMm(out double pw, out double ph);
            // Sizes under 40 pixels are treated as 40, so the paper never gets a zero or negative
            // scale.
            int cw = Math.Max(40, _canvas.ClientSize.Width);
            int ch = Math.Max(40, _canvas.ClientSize.Height);
            // Defensive: if the canvas reads smaller than its host (e.g. transient
            // size during island layout), use the host envelope.
            if (_canvasHost != null && !_canvasHost.IsDisposed
                && _canvasHost.ClientSize.Width > cw
                && _canvasHost.ClientSize.Height > ch)
            {
                cw = _canvasHost.ClientSize.Width;
                ch = _canvasHost.ClientSize.Height;
            }
            // Fit the page into the canvas. Clamp only as a safety
            // net so the page is never zero-sized at startup.
            float fw = Math.Max(1f, cw - 48f);
            // Keeps a 24-pixel margin on each side, so 48 pixels are taken off each dimension.
            float fh = Math.Max(1f, ch - 48f);
            // The smaller ratio fits the whole page. For example, canvas 1000x700 and A3 420x297
            // give min(952/420, 652/297) = 2.195, then panX = (1000-922)/2 = 39 and panY =
            // (700-652)/2 = 24.
            float ppm = Math.Min(fw / (float)pw, fh / (float)ph);
            // A floor of 0.2 pixel/mm keeps the page visible even with a degenerate size at
            // startup.
            if (ppm < 0.2f) ppm = 0.2f;
            _ppm = ppm;
            _panX = (cw - (float)pw * _ppm) * 0.5f;
            _panY = (ch - (float)ph * _ppm) * 0.5f;
            _fitRetryCount = 0;
            InvalidatePaperFrame();
            _canvas.Invalidate();
        }

        void RefreshSheetContent()
        {
            // F5 and the Refresh button drop both the model geometry cache and the viewport raster
            // cache. Failures are ignored so the repaint still runs.
            try { SheetViewGeomCache.InvalidateModel(); }
            catch { }
            try { SheetViewportRasterCache.InvalidateAll(); }
            catch { }
            InvalidatePaperFrame();
            try { _canvas.Invalidate(); }
            catch { }
        }

        void CancelPaperDraw()
        {
            // Clears all picks and pending state of the paper draw chain, including the armed
            // table tool.
            _ptsX.Clear();
            _ptsY.Clear();
            _hoverValid = false;
            _paperPolyIndex = -1;
            _paperTextPending = false;
            _snapValid = false;
            _tableDraw = false;
            if (_btnTable != null) _btnTable.Checked = false;
            var host = Host;
            if (host != null)
            {
                // Releases this sheet's draw ownership on the host and removes the typed-length
                // box.
                host.ClearSheetPaperDrawOwner(this);
                host.HideSheetLengthInput(_canvas);
                host.ClearSheetLengthInputEdited();
            }
            _canvas.Invalidate();
        }

        /// <summary>Paper/model draw: drop hover overlay; keep partial geometry if clicks started.</summary>
        internal void AbandonInProgressDrawOnDeactivate()
        {
            // Pending paper work means picks or a pending text. Pending model work is read from
            // the host's global draw flags while in model space.
            bool hadPaper = _ptsX.Count > 0 || _paperTextPending;
            bool hadModel = LayoutLocked &&
                (Myglobals.drowclick == 1 || Myglobals.LineMove2dVisible == 1
                 || Myglobals.LineMove3dVisible == 1 || Myglobals.LineMoveelevVisible == 1);
            _hoverValid = false;
            // With nothing in progress only the hover overlay is dropped. Otherwise Escape
            // handling cancels the chain.
            if (!hadPaper && !hadModel)
            {
                _canvas.Invalidate();
                return;
            }
            HandleEscape();
        }

        void Canvas_MouseLeave(object sender, EventArgs e)
        {
            // Hover is kept while dragging, panning or band-selecting, because the pointer can
            // leave the canvas in the middle of a gesture.
            if (_gripDrag || _panning || _selRect) return;
            _hoverValid = false;
            _canvas.Invalidate();
        }

        internal bool ClearGraphicSelection()
        {
            var sheet = Sheet;
            // Checks the selection flags, the primary index, the text being edited and a selected
            // table, so Escape knows whether there was anything to clear.
            bool select = SheetGraphics.SelectedCount(sheet) > 0 || _selGraphic >= 0 || _editTextIndex >= 0 || HasSelectedTable();
            // Returns false when nothing was selected, so HandleEscape goes on to the next level.
            if (!select) return false;
            ClearPaperGraphicSelection(refreshFrame: true);
            _editTextIndex = -1;
            // A grip drag belongs to the selection, so it is cancelled too.
            _gripDrag = false;
            _gripGraphic = -1;
            _gripIndex = -1;
            try
            {
                var host = Host;
                if (host != null)
                {
                    host.HideSheetTextEditPanel();
                }
            }
            catch { }
            _canvas.Invalidate();
            return true;
        }

        void ClearPaperGraphicSelection(bool refreshFrame)
        {
            // Clears all Selected flags, hides the property panel and drops the cell editor.
            // Whether the cached frame is marked stale depends on the argument.
            SheetGraphics.ClearSelection(Sheet);
            _selGraphic = -1;
            HideSheetGraphicProps();
            HideTableCellEditor();
            if (refreshFrame) InvalidatePaperFrame();
        }

        void HideSheetGraphicProps()
        {
            // Remembers where the user left the panel before hiding it, so it reopens there.
            if (_tablePropForm != null && !_tablePropForm.IsDisposed && _tablePropForm.Visible)
            {
                _tablePropLoc = _tablePropForm.Location;
                _tablePropForm.Hide();
            }
            var host = Host;
            // Also tells the host to hide its own graphic property panel.
            if (host != null) host.HideGraphicPropertyPanelForCommand();
        }

        /// <summary>
        /// Reloads the property model from the sheet. With no selection the panel is hidden
        /// instead.
        /// </summary>
        void ShowSheetGraphicProps()
        {
            EnsureTablePropertyPanel();
            if (_tablePropModel == null) _tablePropModel = new SheetGraphicProperties();
            _tablePropModel.Load(Sheet, this);
            if (!_tablePropModel.HasSelection)
            {
                HideSheetGraphicProps();
                return;
            }
            // Reassigning SelectedObject rebuilds the grid and drops the open editor.
            // Rebind only when the panel is (re)opening.
            if (!ReferenceEquals(_tablePropGrid.SelectedObject, _tablePropModel))
                _tablePropGrid.SelectedObject = _tablePropModel;
            else
                _tablePropGrid.Refresh();
            // Places and shows the panel on top inside the canvas host.
            PlaceTablePropertyWindow();
            if (!_tablePropForm.Visible) _tablePropForm.Show();
            _tablePropForm.BringToFront();
            // The host property panel must not duplicate this panel's fields.
            var host = Host;
            if (host != null) host.HideGraphicPropertyPanelForCommand();
        }

        /// <summary>Refresh floating sheet properties after table creation / selection.</summary>
        void RefreshPaperGraphicUi()
        {
            // The floating panel is shown only while a table is selected.
            if (HasSelectedTable())
                ShowSheetGraphicProps();
            else
                HideSheetGraphicProps();
        }

        /// <summary>Sync floating table panel with current sheet.</summary>
        public void SyncTableFormatTools()
        {
            // Only a visible panel is refreshed. A hidden one reloads when it is next shown.
            if (_tablePropForm == null || _tablePropForm.IsDisposed || !_tablePropForm.Visible) return;
            if (_tablePropGrid == null) return;
            if (_tablePropModel == null) return;
            _tablePropModel.Load(Sheet, this);
            _tablePropGrid.Refresh();
        }

        void EnsureTablePropertyPanel()
        {
            // Created lazily once, and created again only after disposal.
            if (_tablePropForm != null && !_tablePropForm.IsDisposed) return;
            _tablePropForm = new Form
            {
                TopLevel = false,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                MinimizeBox = false,
                MaximizeBox = false,
                Size = new Size(280, 440),
                MinimumSize = new Size(220, 240),
                Text = UiLang.T("Table properties", "خصائص الجدول", "Свойства таблицы"),
                Visible = false
            };
            // Uses right-to-left layout when language 1 is active.
            if (Myglobals.TheLanguage == 1) _tablePropForm.RightToLeft = RightToLeft.Yes;
            _tablePropGrid = new PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                HelpVisible = true,
                CommandsVisibleIfAvailable = false,
                PropertySort = PropertySort.Categorized,
                ViewBackColor = Color.White
            };
            _tablePropForm.Controls.Add(_tablePropGrid);
            _tablePropForm.FormClosing += (s, e) =>
            {
                // A user close is turned into a hide, so the same panel and grid are reused for
                // later selections.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    HideSheetGraphicProps();
                }
            };
            // Tracks moves while visible, so hiding keeps the last user position.
            _tablePropForm.LocationChanged += (_, __) =>
            {
                if (_tablePropForm != null && _tablePropForm.Visible)
                    _tablePropLoc = _tablePropForm.Location;
            };
            // Parented to the canvas host as a child window, so it moves with the sheet and stays
            // inside it.
            _canvasHost.Controls.Add(_tablePropForm);
            _tablePropForm.BringToFront();
        }

        void PlaceTablePropertyWindow()
        {
            if (_tablePropForm == null || _canvasHost == null) return;
            // Only the first placement computes a default spot. Later shows reuse the remembered
            // location.
            bool needPlace = !_tablePropPlaced;
            if (needPlace)
            {
                int gap = 12;
                int x = gap, y = gap;
                // With language 1 the default corner is top-right, 12 pixels in from the edges.
                if (Myglobals.TheLanguage == 1)
                    x = Math.Max(gap, _canvasHost.ClientSize.Width - _tablePropForm.Width - gap);
                _tablePropLoc = new Point(x, y);
                _tablePropPlaced = true;
            }
            _tablePropForm.Location = _tablePropLoc;
            // The remembered spot may lie outside a host that has since shrunk, so it is clamped.
            ClampTablePropertyWindow();
        }

        void ClampTablePropertyWindow()
        {
            if (_tablePropForm == null || _tablePropForm.IsDisposed || _canvasHost == null) return;
            int w = _canvasHost.ClientSize.Width, h = _canvasHost.ClientSize.Height;
            // Host sizes under 40 pixels are transient and are left alone.
            if (w < 40 || h < 40) return;
            int left = _tablePropForm.Left, top = _tablePropForm.Top;
            // Right and bottom overflow is pulled in first, then left and top are floored at 0, so
            // a panel larger than the host sticks to the top-left. For example, host width 300,
            // panel 280 at left 100 gives left 20.
            if (left + _tablePropForm.Width > w) left = w - _tablePropForm.Width;
            if (top + _tablePropForm.Height > h) top = h - _tablePropForm.Height;
            if (left < 0) left = 0;
            if (top < 0) top = 0;
            _tablePropForm.Location = new Point(left, top);
            _tablePropLoc = _tablePropForm.Location;
        }

        void ExitModelSpace() => ExitModelSpace(invalidate: true);

        void ExitModelSpace(bool invalidate)
        {
            // Returns to paper space and drops every model-side gesture, including the frozen
            // paper-to-model map.
            _modelVp = -1;
            _modelVpId = Guid.Empty;
            _dragMode = 0;
            _dragArmed = false;
            _pressHit = -1;
            _modelSelDrag = false;
            _mapFrozen = false;
            _mapId = Guid.Empty;
            _mapGeom = null;
            if (invalidate) _canvas.Invalidate();
        }

        void SyncModelVpId()
        {
            var s = Sheet;
            // A valid index refreshes the id. Otherwise the viewport is searched by id, and both
            // are cleared if it is gone.
            if (_modelVp >= 0 && _modelVp < s.Viewports.Count)
                _modelVpId = s.Viewports[_modelVp].Id;
            else if (_modelVpId != Guid.Empty)
            {
                _modelVp = -1;
                for (int i = 0; i < s.Viewports.Count; i++)
                {
                    if (s.Viewports[i] != null && s.Viewports[i].Id == _modelVpId)
                    {
                        _modelVp = i;
                        break;
                    }
                }
                if (_modelVp < 0) _modelVpId = Guid.Empty;
            }
        }

        public bool HandleEscape()
        {
            // One key press can reach ProcessCmdKey, the form's KeyDown and the cell box, so a
            // repeat within 80 ms is treated as already handled.
            int now = Environment.TickCount;
            // Only a non-negative gap under 80 ms counts as a repeat.
            if (_escapeTick != 0 && now - _escapeTick >= 0 && now - _escapeTick < 80)
                return true;
            // Levels are handled from innermost to outermost, one per press: table editing, draw
            // chain, graphic selection, model plan selection, model space, beam part, then
            // viewport selection.
            if (IsTableCellEditorVisible() || HasSelectedTable())
            {
                _escapeTick = now;
                CancelTableCellEdit();
                ClearGraphicSelection();
                ApplyHostCursor(Cursors.Default);
                _canvas.Invalidate();
                return true;
            }
            var host = Host;
            // Clear our own draw chain first, then model/sheet/selection.
            bool hasDrawChain = _ptsX.Count > 0 || _tableDraw ||
                Myglobals.drowclick == 1 || Myglobals.LineMove2dVisible == 1
                || Myglobals.LineMove3dVisible == 1 || Myglobals.LineMoveelevVisible == 1
                || (host != null && (host.IsSheetGraphicToolActive()
                                      || (_modelVp >= 0 && host.IsSheetModelDrawActive())));
            if (hasDrawChain)
            {
                _escapeTick = now;
                CancelPaperDraw();
                // The host returns to its select tool, and the frozen map is released for the next
                // model gesture.
                if (host != null) host.SheetEndDrawToSelect();
                _mapFrozen = false;
                ApplyHostCursor(Cursors.Default);
                _canvas.Invalidate();
                return true;
            }
            if (ClearGraphicSelection())
            {
                _escapeTick = now;
                ApplyHostCursor(Cursors.Default);
                return true;
            }
            // In model space a plan selection is cleared before model space itself is left, and
            // its property and text panels are closed.
            if (_modelVp >= 0 && SheetModelGraphicEdit.HasAnyPlanSelection())
            {
                _escapeTick = now;
                SheetModelGraphicEdit.ClearPlanSelection();
                HideSheetGraphicProps();
                try { if (host != null) host.HideSheetTextEditPanel(); } catch { }
                SheetViewGeomCache.InvalidateModel();
                ApplyHostCursor(Cursors.Default);
                _canvas.Invalidate();
                return true;
            }
            // A second Escape with nothing selected leaves model space and refreshes model
            // geometry.
            if (_modelVp >= 0)
            {
                _escapeTick = now;
                SheetViewGeomCache.InvalidateModel();
                ExitModelSpace();
                ApplyHostCursor(Cursors.Default);
                return true;
            }
            if (_selBeamPart != SheetBeamPart.None)
            {
                _escapeTick = now;
                ClearBeamPartSelection();
                ApplyHostCursor(Cursors.Default);
                _canvas.Invalidate();
                return true;
            }
            if (_sel >= 0)
            {
                _escapeTick = now;
                _sel = -1;
                ClearBeamPartSelection();
                ApplyHostCursor(Cursors.Default);
                _canvas.Invalidate();
                return true;
            }
            // False means nothing was consumed, so the key passes on to the base handling.
            return false;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape is caught here, ahead of any focused child control, and consumed only if
            // something was cancelled.
            if (keyData == Keys.Escape && HandleEscape()) return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Z is undo. Ctrl+Y or Ctrl+Shift+Z is redo. Ctrl+S saves. F5 refreshes all
            // cached content.
            if (e.Control && e.KeyCode == Keys.Z && !e.Shift)
            {
                UndoSheetChanges();
                e.SuppressKeyPress = e.Handled = true;
            }
            else if (e.Control && (e.KeyCode == Keys.Y || (e.KeyCode == Keys.Z && e.Shift)))
            {
                RedoSheetChanges();
                e.SuppressKeyPress = e.Handled = true;
            }
            else if (e.Control && e.KeyCode == Keys.S)
            {
                SaveSheetChanges();
                e.SuppressKeyPress = e.Handled = true;
            }
            else if (e.KeyCode == Keys.F5)
            {
                RefreshSheetContent();
                e.SuppressKeyPress = e.Handled = true;
            }
            else if (e.KeyCode == Keys.Delete)
            {
                if (IsTableCellEditorVisible()) return; // TextBox owns Delete while typing
                // In model space the viewport layout is locked, so Delete goes to the host's model
                // selection.
                if (LayoutLocked)
                {
                    // Model viewport layout is locked; Delete removes a plan selection instead.
                    var host = Host;
                    if (host != null) host.SheetDeleteModelSelection();
                    e.Handled = true;
                }
                else if (DeleteSelectedGraphics())
                    e.Handled = true;
                else
                {
                    // Without selected graphics, Delete removes the selected viewport if there is
                    // one. The key is marked handled either way.
                    DeleteViewport();
                    e.Handled = true;
                }
            }
            else if (e.KeyCode == Keys.Escape)
            {
                if (HandleEscape()) e.SuppressKeyPress = e.Handled = true;
            }
        }

        /// <summary>
        /// Forward a mouse-wheel tick from elsewhere (e.g. the hosting ViewportControl, which
        /// hosts us as a child and ordinarily eats wheel input) so the sheet behaves like a
        /// normal host — zoom under the pointer. Converts the screen pointer into the canvas
        /// coordinate space before reusing <see cref="Canvas_MouseWheel"/>.
        /// </summary>
        public void HandleExternalMouseWheel(MouseEventArgs e)
        {
            // Uses the current screen pointer rather than the event's location, because that
            // location is in the sender's own coordinates.
            if (_canvas == null || _canvas.IsDisposed) return;
            Point pt = _canvas.PointToClient(Control.MousePosition);
            var args = new MouseEventArgs(
                e != null ? e.Button : MouseButtons.None,
                e != null ? e.Clicks : 0,
                pt.X, pt.Y,
                e != null ? e.Delta : 0);
            Canvas_MouseWheel(_canvas, args);
        }

        void Canvas_MouseWheel(object sender, MouseEventArgs e)
        {
            if (_canvas == null || _canvas.IsDisposed) return;
            var pt = e.Location;
            try
            {
                // A location from another control or outside the canvas is replaced by the real
                // pointer position on the canvas.
                if (sender != _canvas || !_canvas.ClientRectangle.Contains(pt))
                    pt = _canvas.PointToClient(Control.MousePosition);
            }
            catch { }
            float oldPpm = _ppm;
            // Each notch zooms in by 1.12 or out by 0.89, nearly inverse factors, and the result
            // is clamped to 0.15–120 pixels per mm.
            float factor = e.Delta > 0 ? 1.12f : 0.89f;
            float newPpm = oldPpm * factor;
            if (newPpm < 0.15f) newPpm = 0.15f;
            if (newPpm > 120f) newPpm = 120f;
            // Anchor in paper, screen stays under cursor: keep paper point P under pt.
            // screenX = panX + paperX * ppm  (Y same with ph). Solve panX for new ppm.
            _panX = pt.X - (pt.X - _panX) * (newPpm / oldPpm);
            // The paper point under the cursor stays put. For example, ppm 2, cursor x 500 and
            // panX 100 put paper x 200 mm under the cursor; zooming in to 2.24 gives panX = 500 -
            // 400*1.12 = 52, and 52 + 200*2.24 = 500.
            _panY = pt.Y - (pt.Y - _panY) * (newPpm / oldPpm);
            _ppm = newPpm;
            // The cell editor box would be misplaced at the new zoom, so the cell edit is
            // committed first.
            CommitTableCellEdit();
            InvalidatePaperFrame();
            _canvas.Invalidate();
        }

        void Canvas_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            if (!LayoutLocked)
            {
                // In paper space, a double-click on a table cell selects the table and opens that
                // cell's inline editor.
                if (ScreenToPaper(e.Location, out double fx, out double fy))
                {
                    int gi0 = SheetGraphics.Hit(Sheet, fx, fy, Math.Max(2.8, 10.0 / Math.Max(0.15f, _ppm)));
                    if (gi0 >= 0 && Sheet.Graphics != null && gi0 < Sheet.Graphics.Count)
                    {
                        var gt = Sheet.Graphics[gi0];
                        if (SheetTableGeom.IsTable(gt) && SheetTableGeom.TryHitCell(gt, fx, fy, out int rr, out int cc))
                        {
                            SelectOneGraphic(gi0, additive: false);
                            BeginTableCellEdit(gi0, rr, cc);
                            return;
                        }
                    }
                }
            }
            // Any other double-click tries to enter or open the viewport under the pointer.
            TryActivateViewportAt(e.Location);
        }

        void Canvas_MouseDown(object sender, MouseEventArgs e)
        {
            // Do not steal focus from the length input while a paper draw chain is in flight.
            bool drawingInFlight = PaperDrawActive && _ptsX.Count >= 1;
            // Focus is taken only when no draw chain is running, so typing into the length box is
            // not interrupted.
            if (!drawingInFlight)
            {
                _canvas.Focus();
            }
            // Makes this sheet's viewport the active session before deciding anything based on it.
            ViewportControl.ActivateFromEmbeddedTool(this);
            // Re-resolves the model viewport index by id in case the viewport list changed since
            // the last event.
            SyncModelVpId();
            _lastPt = e.Location;
            // Middle button pans on every path, after committing any cell edit that panning would
            // misplace.
            if (e.Button == MouseButtons.Middle)
            {
                CommitTableCellEdit();
                _panning = true;
                Cursor = Cursors.Hand;
                return;
            }

            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
            {
                // Click anywhere outside the table cell box commits enter-edited text first
                // (AutoCAD-style; cells otherwise wait for Escape-discard or explicit Commit).
                if (IsTableCellEditorVisible()
                    && (_cellBox == null || !_cellBox.Bounds.Contains(e.Location)))
                {
                    // A left or right press outside the cell editor commits the typed text before
                    // the click is handled.
                    CommitTableCellEdit();
                }

                // Click outside the text-edit panel (but not on it) commits typed text onto the paper.
                var textHost = Host;
                // While the host text panel is open, a press elsewhere commits that text and is
                // consumed entirely.
                if (textHost != null && textHost.IsSheetTextEditPanelVisible() && !textHost.PointerIsOverGraphicTextPanel())
                {
                    ApplyAndHideSheetTextEdit();
                    return;
                }
            }

            // Double-click: table cells are left to the double-click handler; elsewhere it activates a viewport.
            if (e.Button == MouseButtons.Left && e.Clicks >= 2)
            {
                // On a table the second press of a double-click does nothing here, leaving the
                // cell to the double-click handler.
                if (!LayoutLocked && ScreenToPaper(e.Location, out double pdx, out double pdy))
                {
                    // Hit tolerance is 10 pixels in mm with a 2.8 mm floor. For example, ppm 2
                    // gives 5 mm, and ppm 4 gives 2.5, which is raised to 2.8.
                    int gi0 = SheetGraphics.Hit(Sheet, pdx, pdy,
                        Math.Max(2.8, 10.0 / Math.Max(0.15f, _ppm)));
                    if (gi0 >= 0 && Sheet.Graphics != null && gi0 < Sheet.Graphics.Count
                        && SheetTableGeom.IsTable(Sheet.Graphics[gi0]))
                        return;
                }
                // Elsewhere a double-press cancels drawing and any viewport press, then activates
                // the viewport.
                CancelPaperDraw();
                _dragMode = 0; _dragArmed = false; _pressHit = -1;
                TryActivateViewportAt(e.Location);
                return;
            }

            var s = Sheet;
            var host = Host;
            // Model space is dropped here whenever model editing is switched off.
            if (LayoutLocked && !AllowSheetViewportModelEdit) ExitModelSpace();

            // In model space every press goes to the model view, and the paper layout stays
            // locked.
            if (LayoutLocked)
            {
                _dragMode = 0; _dragArmed = false; _pressHit = -1;
                TryForwardModelDraw(host, s, e, down: true, up: false);
                return;
            }
            if (PaperDrawActive)
            {
                // While drawing, a right click ends the tool and returns the host to selection; a
                // left click adds a pick.
                if (e.Button == MouseButtons.Right)
                {
                    CancelPaperDraw();
                    if (host != null) host.SheetEndDrawToSelect();
                }
                else if (e.Button == MouseButtons.Left)
                    HandlePaperDrawClick(host, e);
                return;
            }

            // Graphic and viewport hits are both computed first. Graphics win over the viewports
            // beneath them.
            int gi = -1;
            if (ScreenToPaper(e.Location, out double px, out double py))
                gi = SheetGraphics.Hit(s, px, py, Math.Max(2.8, 10.0 / Math.Max(0.15f, _ppm)));

            int hit = HitViewport(s, e.Location, out int handle);
            if (e.Button == MouseButtons.Right)
            {
                // Right click on a graphic selects it. On a table it also marks the clicked cell,
                // so the menu's row and column actions apply there.
                if (gi >= 0)
                {
                    SelectOneGraphic(gi, additive: false);
                    if (Sheet.Graphics != null && gi < Sheet.Graphics.Count
                        && SheetTableGeom.IsTable(Sheet.Graphics[gi]))
                    {
                        if (ScreenToPaper(e.Location, out double trx, out double tryy)
                            && SheetTableGeom.TryHitCell(Sheet.Graphics[gi], trx, tryy, out int tr, out int tc))
                        {
                            Sheet.Graphics[gi].TableSelRow = tr;
                            Sheet.Graphics[gi].TableSelCol = tc;
                        }
                        ShowTableContextMenu(gi, e.Location);
                    }
                }
                else
                {
                    // Right click on empty paper or a viewport selects that viewport and opens its
                    // properties dialog.
                    ClearPaperGraphicSelection(refreshFrame: true);
                    _sel = hit;
                    _dragMode = 0;
                    _canvas.Invalidate();
                    if (hit >= 0) EditViewport();
                }
                return;
            }
            if (e.Button != MouseButtons.Left) return;

            const double gripPx = 8.0;
            // Grips take priority over graphic bodies. The 8-pixel tolerance becomes 4 mm at ppm
            // 2.
            if (ScreenToPaper(e.Location, out double gx, out double gy)
                && SheetGraphics.HitGrip(s, gx, gy, gripPx / Math.Max(0.15f, _ppm), out int gg, out int gk))
            {
                _gripGraphic = gg;
                _gripIndex = gk;
                _gripDrag = true;
                _sel = -1;
                _dragMode = 0; _pressHit = -1; _selRect = false;
                _canvas.Invalidate();
                return;
            }

            if (gi >= 0)
            {
                var g = s.Graphics != null && gi < s.Graphics.Count ? s.Graphics[gi] : null;
                // Ctrl adds to the selection. Clicking any graphic clears the viewport selection
                // and any pending viewport press.
                SelectOneGraphic(gi, additive: (ModifierKeys & Keys.Control) != 0);
                _sel = -1;
                _dragMode = 0; _pressHit = -1;
                // A plain press on a table selects the clicked cell and arms a move, which starts
                // only if the pointer passes the drag size.
                if (SheetTableGeom.IsTable(g) && (ModifierKeys & Keys.Control) == 0)
                {
                    if (SheetTableGeom.TryHitCell(g, gx, gy, out int tr, out int tc))
                    {
                        g.TableSelRow = tr;
                        g.TableSelCol = tc;
                    }
                    _tableMoveGi = gi;
                    _tableMoveArmed = true;
                    _tableMoveDrag = false;
                    _tableMovePx = gx; _tableMovePy = gy;
                    _pressPt = e.Location;
                    _canvas.Invalidate();
                }
                return;
            }

            // A press on empty paper or a viewport clears the graphic selection.
            ClearPaperGraphicSelection(refreshFrame: true);

            _beamPartDrag = false;
            _selBeamPart = SheetBeamPart.None;
            _selBeamPartIndex = 0;
            // Beam parts are checked only away from the resize grip. The viewport under the
            // pointer is preferred, then the selected one.
            if (!LayoutLocked && handle == 0 && ScreenToPaper(e.Location, out double bpx, out double bpy))
            {
                int bvp; SheetBeamPart bPart; int bIdx;
                if (SheetBeamPartLayout.TryHitPartOnSheet(s, bpx, bpy,
                        preferredViewportIndex: hit >= 0 ? hit : _sel, out bvp, out bPart, out bIdx))
                {
                    _sel = bvp;
                    _selBeamPart = bPart;
                    _selBeamPartIndex = bIdx;
                    _beamPart = bPart;
                    _beamPartIndex = bIdx;
                    var vpS = s.Viewports[bvp];
                    // The part's current offset and the press point are stored, so moves set an
                    // absolute offset.
                    SheetBeamPartLayout.GetOffsetMm(vpS, bPart, bIdx,
                        out _beamPartStartDx, out _beamPartStartDy);
                    _beamPartStartPx = bpx;
                    _beamPartStartPy = bpy;
                    _beamPartDrag = true;
                    _pressHit = -1; _pressHandle = 0;
                    _dragMode = 0; _dragArmed = false; _selRect = false;
                    _canvas.Invalidate();
                    return;
                }
            }

            // A press on a viewport records what a later drag needs. A press on empty paper starts
            // a selection rectangle instead.
            _sel = hit;
            _pressPt = e.Location;
            _pressHit = hit;
            _pressHandle = handle;
            _dragArmed = false;
            _dragMode = 0;
            _selRect = hit < 0;
            _selRectStart = _selRectEnd = e.Location;
            _canvas.Invalidate();
        }

        void TryActivateViewportAt(Point pt)
        {
            var s = Sheet;
            // A miss, or a viewport of another kind such as 3D, leaves model space.
            int hit = HitViewport(s, pt, out _);
            if (hit < 0)
            {
                ExitModelSpace();
                return;
            }

            var vp = s.Viewports[hit];
            if (vp.Kind != SheetViewportKind.Plan
                && vp.Kind != SheetViewportKind.Elevation
                && vp.Kind != SheetViewportKind.BeamDesign
                && vp.Kind != SheetViewportKind.ColumnDesign)
            {
                ExitModelSpace();
                return;
            }

            // Any paper draw chain and pending drag is cleared before switching views.
            CancelPaperDraw();
            _sel = hit;
            _selGraphic = -1;
            _dragMode = 0;
            _dragArmed = false;
            _pressHit = -1;
            _modelSelDrag = false;
            // Beam and column design viewports open the host's detailing tab for their JaezIndex
            // instead of entering model space.
            if (vp.Kind == SheetViewportKind.BeamDesign)
            {
                ExitModelSpace();
                var host = Host;
                if (host != null) host.OpenBeamDetailingTabForJaez(vp.JaezIndex);
                _canvas.Invalidate();
                return;
            }
            if (vp.Kind == SheetViewportKind.ColumnDesign)
            {
                ExitModelSpace();
                var host = Host;
                if (host != null) host.OpenColumnDetailingTabForAamood(vp.JaezIndex);
                _canvas.Invalidate();
                return;
            }
            // With model editing off, plan and elevation viewports activate or open the host's
            // matching tab.
            if (!AllowSheetViewportModelEdit)
            {
                ExitModelSpace();
                var host = Host;
                if (host != null)
                {
                    if (vp.Kind == SheetViewportKind.Plan)
                        host.ActivateExistingOrOpenPlanStory(vp.StoryIndex);
                    else
                        host.ActivateExistingOrOpenElevation(vp.ElevIndex, vp.ElevGridLineId);
                }
                _canvas.Invalidate();
                return;
            }
            _modelVp = hit;
            _modelVpId = vp.Id;
            var host2 = Host;
            if (host2 != null)
            {
                // Switching a plan viewport to another story than the loaded one clears the plan
                // selection from the old story.
                if (vp.Kind == SheetViewportKind.Plan && ForSchemes.LoadedPlanArchStory > 0
                    && ForSchemes.LoadedPlanArchStory != vp.StoryIndex)
                    SheetModelGraphicEdit.ClearPlanSelection();
                if (vp.Kind == SheetViewportKind.Plan)
                    host2.SheetActivatePlanStory(vp.StoryIndex);
                else
                    host2.SheetActivateElev(vp.ElevIndex, vp.ElevGridLineId);
                // Paper click inside an embedded model frame — switch to native GL selection.
                host2.ActivateSelectTool();
            }
            // Starts from a fresh, unfrozen map, so this viewport's current geometry is used.
            _mapFrozen = false;
            EnsureMap(vp, false);
            SheetViewGeomCache.InvalidateModel();
            _canvas.Invalidate();
        }

        void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_panning)
            {
                // Panning shifts by the raw pixel delta. The pan change alone makes the cached
                // frame mismatch, so it is rendered again.
                _panX += e.X - _lastPt.X;
                _panY += e.Y - _lastPt.Y;
                _lastPt = e.Location;
                _canvas.Invalidate();
                return;
            }
            var s = Sheet;
            if (LayoutLocked && !AllowSheetViewportModelEdit) ExitModelSpace();

            // In model space moves go to the model view as hover. On an inactive sheet only the
            // cursor is reset.
            if (LayoutLocked)
            {
                _dragMode = 0;
                _dragArmed = false;
                if (!IsThisSheetActive())
                {
                    _canvas.Cursor = Cursors.Default;
                    return;
                }
                var modelHost = Host;
                TryForwardModelDraw(modelHost, s, e, down: false, up: false);
                bool mdMode = ModelDrawActive || ModelSelectActive || _modelSelDrag;
                _canvas.Cursor = mdMode ? Cursors.Cross : Cursors.Default;
                // Repaints only while a model draw or selection band is showing; plain hover
                // causes no repaint.
                if (Myglobals.drowclick == 1 || Myglobals.LineMove2dVisible == 1
                    || Myglobals.LineMoveelevVisible == 1 || _modelSelDrag
                    || (modelHost != null && modelHost.IsSheetModelSelectDragActive()))
                    _canvas.Invalidate();
                return;
            }

            if (_gripDrag && _gripGraphic >= 0
                && (e.Button & MouseButtons.Left) != 0)
            {
                if (ScreenToPaper(e.Location, out double gx, out double gy)
                    && s.Graphics != null && _gripGraphic < s.Graphics.Count)
                {
                    // Ortho runs before snap, so a snapped endpoint overrides the ortho lock.
                    ApplyOrtho(ref gx, ref gy);
                    SnapPaper(ref gx, ref gy);
                    // The first grip move takes the undo snapshot, and the following moves join
                    // the same step.
                    BeginGestureEdit();
                    SheetGraphics.ApplyGrip(s.Graphics[_gripGraphic], _gripIndex, gx, gy);
                    _canvas.Invalidate();
                }
                _canvas.Cursor = Cursors.Cross;
                return;
            }

            if (_tableMoveArmed && (e.Button & MouseButtons.Left) != 0)
            {
                Size drag = SystemInformation.DragSize;
                // The move starts only after the pointer passes the system drag size, so a click
                // on a table just selects it.
                if (!_tableMoveDrag &&
                    (Math.Abs(e.X - _pressPt.X) >= drag.Width || Math.Abs(e.Y - _pressPt.Y) >= drag.Height))
                    _tableMoveDrag = true;
                if (_tableMoveDrag && s.Graphics != null && _tableMoveGi >= 0 && _tableMoveGi < s.Graphics.Count
                    && ScreenToPaper(e.Location, out double tx, out double ty))
                {
                    var tg = s.Graphics[_tableMoveGi];
                    if (SheetTableGeom.IsTable(tg))
                    {
                        BeginGestureEdit();
                        // Moves by the paper delta since the last step, then advances the
                        // reference point.
                        SheetTableGeom.Move(tg, tx - _tableMovePx, ty - _tableMovePy);
                        _tableMovePx = tx; _tableMovePy = ty;
                        _canvas.Invalidate();
                    }
                }
                _canvas.Cursor = Cursors.SizeAll;
                return;
            }

            if (_beamPartDrag && _sel >= 0 && _sel < s.Viewports.Count
                && (e.Button & MouseButtons.Left) != 0)
            {
                var vpD = s.Viewports[_sel];
                if (vpD.Kind == SheetViewportKind.BeamDesign
                    && ScreenToPaper(e.Location, out double bpx, out double bpy))
                {
                    // The offset equals the start offset plus pointer travel. For example, a start
                    // offset of 5 mm with a press at x 100 and the pointer now at 112 gives 17 mm.
                    double nDx = _beamPartStartDx + (bpx - _beamPartStartPx);
                    double nDy = _beamPartStartDy + (bpy - _beamPartStartPy);
                    BeginGestureEdit();
                    SheetBeamPartLayout.SetOffsetMm(vpD, _beamPart, _beamPartIndex, nDx, nDy);
                    _canvas.Invalidate();
                }
                _canvas.Cursor = Cursors.SizeAll;
                return;
            }

            // Arms a viewport drag once, when travel first passes the drag size. The handle
            // chooses resize or move, and `_lastPt` restarts there so the threshold distance is
            // not applied.
            if (!_dragArmed && _pressHit >= 0 && (e.Button & MouseButtons.Left) != 0)
            {
                Size drag = SystemInformation.DragSize;
                if (Math.Abs(e.X - _pressPt.X) >= drag.Width
                    || Math.Abs(e.Y - _pressPt.Y) >= drag.Height)
                {
                    _dragArmed = true;
                    _sel = _pressHit;
                    _dragMode = _pressHandle == 1 ? 2 : 1;
                    _lastPt = e.Location;
                }
            }

            if (_dragMode != 0 && _sel >= 0 && _sel < s.Viewports.Count
                && (e.Button & MouseButtons.Left) != 0)
            {
                float dx = (e.X - _lastPt.X) / _ppm;
                // Screen Y grows downward and paper Y upward, so the vertical delta is negated.
                float dy = -(e.Y - _lastPt.Y) / _ppm;
                var vp = s.Viewports[_sel];
                BeginGestureEdit();
                if (_dragMode == 1)
                {
                    vp.PaperX += dx;
                    vp.PaperY += dy;
                }
                else
                {
                    // Resizing keeps at least 30 by 24 mm.
                    vp.PaperWidth = Math.Max(30, vp.PaperWidth + dx);
                    vp.PaperHeight = Math.Max(24, vp.PaperHeight + dy);
                }
                _lastPt = e.Location;
                _canvas.Invalidate();
                return;
            }

            var host = Host;
            // In paper drawing, moves only update the hover point and the rubber band.
            if (PaperDrawActive)
            {
                HandlePaperDrawMove(host, e);
                _canvas.Cursor = Cursors.Cross;
                return;
            }

            if (_selRect && (e.Button & MouseButtons.Left) != 0)
            {
                _selRectEnd = e.Location;
                _canvas.Invalidate();
                _canvas.Cursor = Cursors.Cross;
                return;
            }

            // Show the move cursor while the pointer is over a beam-design part;
            // otherwise the resize / move / default cursor of the viewport.
            int hit = HitViewport(s, e.Location, out int handle);
            // The hover cursor shows SizeAll over beam parts and over viewports, and the diagonal
            // cursor over the resize grip.
            if (!_beamPartDrag && !_gripDrag && !_dragArmed
                && ScreenToPaper(e.Location, out double hvx, out double hvy))
            {
                int hvp; SheetBeamPart hPart; int hIdx;
                if (SheetBeamPartLayout.TryHitPartOnSheet(s, hvx, hvy,
                        preferredViewportIndex: hit >= 0 ? hit : _sel, out hvp, out hPart, out hIdx))
                {
                    _canvas.Cursor = Cursors.SizeAll;
                    return;
                }
            }
            _canvas.Cursor = handle == 1 ? Cursors.SizeNWSE
                : hit >= 0 ? Cursors.SizeAll : Cursors.Default;
        }

        void Canvas_MouseUp(object sender, MouseEventArgs e)
        {
            var host = Host;
            var s = Sheet;
            // Model space always sees the release, so host tools can finish their clicks.
            if (_modelVp >= 0)
                TryForwardModelDraw(host, s, e, down: false, up: true);
            // A left release ends the selection rectangle at this point.
            if (_selRect && e.Button == MouseButtons.Left)
            {
                _selRectEnd = e.Location;
                FinishSelRect();
            }
            // Grip, beam-part, table and viewport drags commit their gesture snapshot as one undo
            // step. Other releases discard any snapshot.
            if (_gripDrag || _beamPartDrag || _tableMoveDrag)
                EndGestureEdit(_gestureBefore != null);
            else if (_dragMode != 0 && !LayoutLocked) EndGestureEdit(_gestureBefore != null);
            else EndGestureEdit(false);
            // Every press and drag state is reset here, so the next press starts clean.
            _selRect = false;
            _gripDrag = false;
            _gripGraphic = -1;
            _gripIndex = -1;
            _beamPartDrag = false;
            _tableMoveArmed = false; _tableMoveDrag = false; _tableMoveGi = -1;
            _dragMode = 0;
            _dragArmed = false;
            _pressHit = -1;
            _panning = false;
            ApplyHostCursor(null);
        }

        bool TryForwardModelDraw(MainForm host, DrawingSheet sheet, MouseEventArgs e, bool down, bool up)
        {
            // Only a valid model-space plan or elevation viewport receives forwarded input. Middle
            // button stays with the sheet for panning.
            if (host == null || sheet == null || _modelVp < 0 || _modelVp >= sheet.Viewports.Count)
                return false;
            if (e.Button == MouseButtons.Middle) return false;
            var vp = sheet.Viewports[_modelVp];
            if (vp.Kind != SheetViewportKind.Plan && vp.Kind != SheetViewportKind.Elevation)
                return false;

            // Host select mode, or a model selection drag already running, goes to the selection
            // path.
            if (host.IsSheetModelSelectActive() || _modelSelDrag)
                return TryForwardModelSelect(host, sheet, vp, e, down, up);

            // Outside select mode, input is forwarded only while a host model tool is interacting
            // or a draw click is pending.
            if (!host.IsSheetModelInteractActive() && Myglobals.drowclick != 1) return false;

            if (!ScreenToPaper(e.Location, out double px, out double py)) return false;
            // An ongoing chain, read from the host's global draw flags, keeps the map frozen
            // between events, and so does every press.
            bool needOngoing = Myglobals.drowclick == 1 || Myglobals.LineMove2dVisible == 1
                || Myglobals.LineMoveelevVisible == 1;
            EnsureMap(vp, freeze: needOngoing || down);
            if (!SheetViewMap.TryPaperToModel(vp, _mapGeom, px, py, !needOngoing, out double mx, out double my))
            {
                return false;
            }

            if (vp.Kind == SheetViewportKind.Plan)
            {
                // The target view is activated on a press or when no chain is running. Then the
                // camera is prepared and a move followed by any down or up event is injected in
                // model coordinates.
                if (down || !needOngoing)
                    host.SheetActivatePlanStory(vp.StoryIndex);
                host.SheetPreparePlanPickCamera();
                host.SheetInjectPlanMouseMove(mx, my, e.Button);
                if (down) host.SheetInjectPlanMouseDown(mx, my, e.Button);
                if (up) host.SheetInjectPlanMouseUp(mx, my, e.Button);
            }
            else
            {
                if (down || !needOngoing)
                    host.SheetActivateElev(vp.ElevIndex, vp.ElevGridLineId);
                host.SheetPrepareElevPickCamera();
                host.SheetInjectElevMouseMove(mx, my, e.Button);
                if (down) host.SheetInjectElevMouseDown(mx, my, e.Button);
                if (up) host.SheetInjectElevMouseUp(mx, my, e.Button);
            }

            // The map stays frozen while the chain runs. A release, or a press that does not start
            // a chain, releases it and refreshes model geometry.
            bool holdMap = Myglobals.drowclick == 1 || Myglobals.LineMove2dVisible == 1
                || Myglobals.LineMoveelevVisible == 1;
            _mapFrozen = holdMap;
            if (up || (!holdMap && down))
            {
                _mapId = Guid.Empty;
                SheetViewGeomCache.InvalidateModel();
            }
            _canvas.Invalidate();
            // True for a press or a running chain, so callers know the event was consumed.
            return down || holdMap;
        }

        bool TryForwardModelSelect(MainForm host, DrawingSheet sheet, SheetViewport vp,
            MouseEventArgs e, bool down, bool up)
        {
            if (!ScreenToPaper(e.Location, out double px, out double py)) return false;
            // Freezes the map for the whole drag, so the band corners stay in one model coordinate
            // frame.
            EnsureMap(vp, freeze: _modelSelDrag || down);
            if (!SheetViewMap.TryPaperToModel(vp, _mapGeom, px, py, !_modelSelDrag,
                    out double mx, out double my))
            {
                // A release outside the mapped area still ends the drag, so the band does not stay
                // on screen.
                if (up && _modelSelDrag)
                {
                    _modelSelDrag = false;
                    _canvas.Invalidate();
                }
                return false;
            }
            if (vp.Kind == SheetViewportKind.Plan) host.SheetActivatePlanStory(vp.StoryIndex);
            else host.SheetActivateElev(vp.ElevIndex, vp.ElevGridLineId);

            // The pick tolerance is 6 pixels, converted to mm and then to model units. For
            // example, ppm 2 gives 3 mm, and a scale of 10 mm per unit gives 0.3; values below
            // 1e-4 become 0.02.
            double pickTol = 6.0 / Math.Max(0.15f, _ppm);
            double worldTol = pickTol / Math.Max(1e-9, SheetViewMap.Scale(vp));
            if (worldTol < 1e-4) worldTol = 0.02;

            // A left press starts the band at the mapped model point, with both corners equal.
            if (down && e.Button == MouseButtons.Left)
            {
                _modelSelDrag = true;
                _modelSelX1 = _modelSelX0 = mx;
                _modelSelY1 = _modelSelY0 = my;
                _canvas.Invalidate();
                return true;
            }
            if (_modelSelDrag && !up)
            {
                _modelSelX1 = mx;
                _modelSelY1 = my;
                _canvas.Invalidate();
                return true;
            }
            if (up && _modelSelDrag)
            {
                _modelSelDrag = false;
                _modelSelX1 = mx;
                _modelSelY1 = my;
                bool additive = (ModifierKeys & Keys.Control) != 0;
                double mdx = _modelSelX1 - _modelSelX0;
                double mdy = _modelSelY1 - _modelSelY0;
                double modelDrag = Math.Sqrt(mdx * mdx + mdy * mdy);
                if (vp.Kind == SheetViewportKind.Plan)
                {
                    // A drag shorter than 2.5 tolerances counts as a click and picks at that
                    // point; longer drags select by rectangle.
                    if (modelDrag < worldTol * 2.5)
                        SheetModelGraphicEdit.TryPickPlanAt(_modelSelX1, _modelSelY1, worldTol, additive);
                    else
                    {
                        // Window vs crossing is decided in MODEL space to match the
                        // GL plan viewport (drag right = window).
                        bool crossing = _modelSelX1 < _modelSelX0;
                        SheetModelGraphicEdit.SelectPlanInRect(
                            _modelSelX0, _modelSelY0, _modelSelX1, _modelSelY1,
                            crossing, additive);
                    }
                    try { host.ShowGraphicPropertyPanelIfSelection(); }
                    catch { }
                }
                else
                {
                    // Elevations replay the band as a down, move, up sequence into the host's
                    // elevation view.
                    host.SheetPrepareElevPickCamera();
                    host.SheetInjectElevMouseDown(_modelSelX0, _modelSelY0, MouseButtons.Left);
                    host.SheetInjectElevMouseMove(_modelSelX1, _modelSelY1, MouseButtons.Left);
                    host.SheetInjectElevMouseUp(_modelSelX1, _modelSelY1, MouseButtons.Left);
                }
                // The selection changes what the viewports draw, so geometry is refreshed and the
                // loaded plan cache is synced.
                SheetViewGeomCache.InvalidateModel();
                ForSchemes.SyncLoadedPlanArchCacheAfterMutation(false);
                _canvas.Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>Hold one paper→model map while a model draw tool owns the mouse — map
        /// deadband / stitch jitter otherwise slides the whole overlay mid-gesture.</summary>
        void EnsureMap(SheetViewport vp, bool freeze)
        {
            // A frozen map for the same viewport is kept. A new viewport, a missing map or a
            // non-frozen request collects the geometry again.
            if (vp == null) return;
            if (_mapFrozen && freeze && _mapGeom != null && _mapId == vp.Id)
                return;
            if (!freeze || _mapGeom == null || _mapId != vp.Id)
            {
                _mapGeom = SheetViewGeomCache.GetOrCollect(vp);
                _mapId = vp.Id;
            }
            _mapFrozen = freeze;
        }

        bool TryPaperPoint(MouseEventArgs e, out double x, out double y)
        {
            x = y = 0;
            // Always succeeds for a non-null event, since ScreenToPaper never fails. The point
            // then gets ortho, snap and, after the first pick, the host's typed-length constraint.
            if (e == null || !ScreenToPaper(e.Location, out x, out y)) return false;
            ApplyOrtho(ref x, ref y);
            SnapPaper(ref x, ref y);
            if (_ptsX.Count >= 1)
            {
                var host = Host;
                if (host != null) host.ApplySheetDrawLengthConstraint(_ptsX[_ptsX.Count - 1], _ptsY[_ptsY.Count - 1], ref x, ref y);
            }
            // The adjusted point becomes the hover used by the rubber band and the length box.
            _hoverX = x;
            _hoverY = y;
            _hoverValid = true;
            return true;
        }

        void HandlePaperDrawMove(MainForm host, MouseEventArgs e)
        {
            TryPaperPoint(e, out _, out _);
            _canvas.Invalidate();
        }

        void QueueSheetLengthCellRefresh()
        {
            // Called on every paint. Only while a chain is running with valid hover, and only once
            // until the posted update runs.
            if (!(PaperDrawActive && _ptsX.Count >= 1) || !_hoverValid) return;
            if (_lengthCellPaintQueued) return;
            _lengthCellPaintQueued = true;
            try
            {
                // Runs after the paint handler returns, outside painting, and checks disposal
                // again first.
                BeginInvoke(() =>
                {
                    _lengthCellPaintQueued = false;
                    if (IsDisposed || _canvas == null || _canvas.IsDisposed) return;
                    UpdateSheetLengthCell(Host, null);
                });
            }
            catch
            {
                _lengthCellPaintQueued = false;
            }
        }

        void UpdateSheetLengthCell(MainForm host, MouseEventArgs e)
        {
            // Shown for line, polyline, circle, arc, polygon and rectangle chains, or while the
            // table tool is drawing.
            if (!(host != null && _ptsX.Count >= 1 && _hoverValid)) return;
            switch (host.GetSheetPaperDrawKind())
            {
                case MainForm.SheetPaperDrawKind.Line:
                case MainForm.SheetPaperDrawKind.Polyline:
                case MainForm.SheetPaperDrawKind.Circle:
                case MainForm.SheetPaperDrawKind.Arc:
                case MainForm.SheetPaperDrawKind.Polygon:
                case MainForm.SheetPaperDrawKind.Rectangle:
                    break;
                default:
                    // Other kinds show no length box unless a table is being drawn.
                    if (!_tableDraw) return;
                    break;
            }
            double x1 = _ptsX[_ptsX.Count - 1];
            double y1 = _ptsY[_ptsY.Count - 1];
            // The length in paper mm from the last pick to the hover point is passed to the host
            // box.
            double len = Math.Sqrt((_hoverX - x1) * (_hoverX - x1) + (_hoverY - y1) * (_hoverY - y1));
            Sheet.GetPaperSizeMm(out _, out double phs);
            PointF sa = PaperToScreenPt(x1, y1, phs);
            PointF sh = PaperToScreenPt(_hoverX, _hoverY, phs);
            double dsx = sh.X - sa.X, dsy = sh.Y - sa.Y;
            double dsl = Math.Sqrt(dsx * dsx + dsy * dsy);
            // The box sits 50 pixels off the segment's midpoint along its perpendicular. For
            // example, anchor (100,100) and hover (200,100) give the perpendicular (0,1), a
            // midpoint of (150,150) and a 48x18 box at (126,141); a zero-length segment puts it 50
            // pixels above.
            float inwardX = 0, inwardY = -1;
            if (dsl > 1e-3)
            {
                inwardX = (float)(-dsy / dsl);
                inwardY = (float)(dsx / dsl);
            }
            var mid = new PointF((sa.X + sh.X) * 0.5f + inwardX * 50f,
                                 (sa.Y + sh.Y) * 0.5f + inwardY * 50f);
            int boxW = 48, boxH = 18;
            try
            {
                if (host.LengthInputBoxForGlGrip != null)
                {
                    // Uses the host box's real size when it is larger than 48 by 18.
                    boxW = Math.Max(48, host.LengthInputBoxForGlGrip.Width);
                    boxH = Math.Max(18, host.LengthInputBoxForGlGrip.Height);
                }
            }
            catch { }
            int cx = (int)Math.Round(mid.X - boxW * 0.5f);
            int cy = (int)Math.Round(mid.Y - boxH * 0.5f);
            host.HostSheetLengthInput(_canvas, cx, cy, len);
        }

        void HandlePaperDrawClick(MainForm host, MouseEventArgs e)
        {
            if (!TryPaperPoint(e, out double x, out double y)) return;
            // The table tool takes two corner picks. The second pick creates the table and ends
            // the tool.
            if (_tableDraw)
            {
                if (_ptsX.Count == 0) PushPaperPt(x, y);
                else
                {
                    CaptureTable(_ptsX[0], _ptsY[0], x, y);
                    FinishPaperEntity(toSelect: true);
                }
            }
            else
            {
                if (host == null) return;
                switch (host.GetSheetPaperDrawKind())
                {
                    case MainForm.SheetPaperDrawKind.Line:
                        PaperTwoPoint(x, y, false);
                        break;
                    case MainForm.SheetPaperDrawKind.Polyline:
                        PaperTwoPoint(x, y, true);
                        break;
                    case MainForm.SheetPaperDrawKind.Rectangle:
                        if (_ptsX.Count == 0) { PushPaperPt(x, y); }
                        else
                        {
                            CaptureRect(_ptsX[0], _ptsY[0], x, y);
                            FinishPaperEntity(toSelect: true);
                        }
                        break;
                    case MainForm.SheetPaperDrawKind.Circle:
                        if (_ptsX.Count == 0) { PushPaperPt(x, y); }
                        else
                        {
                            // The circle radius is the distance from the center pick. Radii under
                            // 0.2 mm create nothing, but still end the tool.
                            double r = Math.Sqrt((x - _ptsX[0]) * (x - _ptsX[0]) + (y - _ptsY[0]) * (y - _ptsY[0]));
                            if (r >= 0.2) CaptureCircle(_ptsX[0], _ptsY[0], r);
                            FinishPaperEntity(toSelect: true);
                        }
                        break;
                    case MainForm.SheetPaperDrawKind.Arc:
                        HandlePaperArcClick(x, y, host);
                        break;
                    case MainForm.SheetPaperDrawKind.Polygon:
                        if (_ptsX.Count == 0) { PushPaperPt(x, y); }
                        else
                        {
                            CaptureRegularPolygon(_ptsX[0], _ptsY[0], x, y, host);
                            FinishPaperEntity(toSelect: true);
                        }
                        break;
                    case MainForm.SheetPaperDrawKind.Dimension:
                        HandlePaperDimClick(x, y, host);
                        break;
                    case MainForm.SheetPaperDrawKind.Text:
                        // A new text starts at the pick. The host panel opens there, and the text
                        // is created when the panel commits.
                        _editTextIndex = -1;
                        host.RegisterSheetPaperDrawOwner(this);
                        _paperTextPending = true;
                        host.SheetBeginPaperText(x, y);
                        host.ShowGraphicTextInputPanelFromGl(_canvas, e.X, e.Y);
                        _ptsX.Clear(); _ptsY.Clear();
                        break;
                }
            }
            // While a chain is still running the length box is repositioned and restored after the
            // click.
            if (_ptsX.Count >= 1)
            {
                UpdateSheetLengthCell(host, e);
                if (host != null) host.RestoreSheetLengthInputAfterClick(_canvas);
            }
            _canvas.Invalidate();
        }

        void ApplyTypedLength(MainForm host, ref double x, ref double y)
        {
            if (host == null || _ptsX.Count < 1) return;
            if (host.ApplySheetDrawLengthConstraint(_ptsX[_ptsX.Count - 1], _ptsY[_ptsY.Count - 1], ref x, ref y))
            {
            }
        }

        /// <summary>Three-pick dimension: ref-line start, ref-line end, ref-length cursor.</summary>
        void HandlePaperDimClick(double x, double y, MainForm host)
        {
            if (_ptsX.Count == 0)
            {
                PushPaperPt(x, y);
            }
            else if (_ptsX.Count == 1)
            {
                PushPaperPt(x, y);
            }
            else
            {
                // Clamps the text height: above 12 becomes 4, below 1.5 becomes 2.5. For example,
                // 20 gives 4 and 8 stays 8.
                double th = host != null ? host.SheetPaperTextHeightMm() : 2.5;
                if (th > 12.0) th = Math.Min(th, 4.0);
                if (th < 1.5) th = 2.5;
                // The first two picks are the measured points and the third positions the
                // dimension line and its label.
                CaptureDimension(_ptsX[0], _ptsY[0], _ptsX[1], _ptsY[1], x, y, th);
                FinishPaperEntity(toSelect: true);
            }
        }

        void PushPaperPt(double x, double y)
        {
            _ptsX.Add(x); _ptsY.Add(y);
            var host = Host;
            // Every pick re-registers this sheet as the host's draw owner, so input stays here.
            if (host != null) host.RegisterSheetPaperDrawOwner(this);
        }

        void PaperTwoPoint(double x, double y, bool polyline)
        {
            // The first pick only anchors. A later pick within 0.05 mm of the last one is ignored,
            // such as a repeated click.
            if (_ptsX.Count == 0) { PushPaperPt(x, y); return; }
            double x1 = _ptsX[_ptsX.Count - 1], y1 = _ptsY[_ptsY.Count - 1];
            if (Math.Abs(x - x1) < 0.05 && Math.Abs(y - y1) < 0.05) return;
            // Each segment restarts the chain at its end, so lines keep chaining. In polyline mode
            // segments are appended to one graphic.
            CaptureLine(x1, y1, x, y, polyline);
            _ptsX.Clear(); _ptsY.Clear();
            PushPaperPt(x, y);
            var host = Host;
            if (host != null) host.ClearSheetLengthInputEdited();
        }

        void HandlePaperArcClick(double x, double y, MainForm host)
        {
            if (_ptsX.Count == 0)
            {
                PushPaperPt(x, y);
            }
            else if (_ptsX.Count == 1)
            {
                // second pick: start point on the radius
                PushPaperPt(x, y);
            }
            else
            {
                // third pick: end point — finish arc
                double cx = _ptsX[0], cy = _ptsY[0];
                // The radius comes from the second pick. The third pick sets only the end
                // direction.
                double r1 = Math.Sqrt((_ptsX[1] - cx) * (_ptsX[1] - cx) + (_ptsY[1] - cy) * (_ptsY[1] - cy));
                double start = Math.Atan2(_ptsY[1] - cy, _ptsX[1] - cx) * 180.0 / Math.PI;
                double end = Math.Atan2(y - cy, x - cx) * 180.0 / Math.PI;
                // Angles are in degrees normalized to 0–360 and swept counterclockwise. For
                // example, start 350 and end 10 give 10 - 350 + 360 = 20 degrees.
                if (start < 0) start += 360.0;
                if (end < 0) end += 360.0;
                double sweep = end - start;
                if (sweep < 0) sweep += 360.0;
                if (r1 >= 0.2) CaptureArc(cx, cy, r1, start, sweep);
                FinishPaperEntity(toSelect: true);
            }
        }

        void FinishPaperEntity(bool toSelect)
        {
            _ptsX.Clear(); _ptsY.Clear();
            _paperPolyIndex = -1;
            var host = Host;
            if (host != null)
            {
                host.ClearSheetPaperDrawOwner(this);
                host.HideSheetLengthInput(_canvas);
                host.ClearSheetLengthInputEdited();
            }
            _tableDraw = false;
            if (_btnTable != null) _btnTable.Checked = false;
            if (toSelect)
            {
                var hSel = Host;
                if (hSel != null) hSel.SheetEndDrawToSelect();
            }
        }

        void CaptureRegularPolygon(double cx, double cy, double vx, double vy, MainForm host)
        {
            // Edge count and mode come from the host. Fewer than 3 edges becomes 4, and radii
            // under 0.2 mm create nothing.
            int edges = host != null ? host.SheetPolygonEdgeNumber() : 4;
            int ipc = host != null ? host.SheetPolygonCase() : 1;
            if (edges < 3) edges = 4;
            double baseAng = Math.Atan2(vy - cy, vx - cx);
            double rad = Math.Sqrt((vx - cx) * (vx - cx) + (vy - cy) * (vy - cy));
            if (rad < 0.2) return;
            double sideAng = 360.0 / edges * Math.PI / 180.0;
            // Mode 2 treats the pick as the midpoint of an edge: the radius becomes rad / cos(half
            // the side angle) and the vertices turn by half a side. A square picked at 10 gets
            // vertices at 14.14; otherwise the pick is a vertex.
            if (ipc == 2) rad = rad / Math.Cos(sideAng / 2.0);
            var px = new double[edges];
            var py = new double[edges];
            for (int i = 0; i < edges; i++)
            {
                double a = ipc == 2
                    ? baseAng + (i - 1) * sideAng + sideAng / 2.0
                    : baseAng + i * sideAng;
                px[i] = cx + rad * Math.Cos(a);
                py[i] = cy + rad * Math.Sin(a);
            }
            CaptureClosedPoly(px, py, edges);
        }

        /// <summary>Select one sheet entity.</summary>
        void SelectOneGraphic(int index, bool additive)
        {
            var sheet = Sheet;
            if (sheet.Graphics == null || index < 0 || index >= sheet.Graphics.Count) return;
            // Any cell edit is committed first, and a text being edited is committed if a
            // different graphic is clicked.
            CommitTableCellEdit();
            var host = Host;
            if (host != null && host.IsSheetTextEditPanelVisible()
                && !host.PointerIsOverGraphicTextPanel() && _editTextIndex >= 0
                && _editTextIndex != index)
                ApplyAndHideSheetTextEdit();
            // Without the additive flag all other selection flags are cleared first.
            if (!additive) SheetGraphics.ClearSelection(sheet);
            sheet.Graphics[index].Selected = true;
            _selGraphic = index;
            _sel = -1;
            _editTextIndex = -1;
            if (!SheetTableGeom.IsTable(sheet.Graphics[index])) HideTableCellEditor();
            RefreshPaperGraphicUi();
            InvalidatePaperFrame();
            _canvas.Invalidate();
            var g = sheet.Graphics[index];
            // A plain selection of a text graphic opens the host text panel on screen at its first
            // point, prefilled for editing.
            if (g != null && g.Kind == SheetGraphicKind.Text && !additive)
            {
                _editTextIndex = index;
                var h = Host;
                if (h != null)
                {
                    sheet.GetPaperSizeMm(out _, out double phe);
                    var sp = PaperToScreenPt(g.X != null && g.X.Length > 0 ? g.X[0] : 0, g.Y != null && g.Y.Length > 0 ? g.Y[0] : 0, phe);
                    h.ShowSheetTextEditPanel(_canvas, (int)sp.X, (int)sp.Y, g.Text, g.TextHeight > 0.4 ? g.TextHeight : 3.5);
                    h.SheetBeginPaperText(g.X != null && g.X.Length > 0 ? g.X[0] : 0, g.Y != null && g.Y.Length > 0 ? g.Y[0] : 0);
                }
            }
        }

        void ApplyAndHideSheetTextEdit()
        {
            var h = Host;
            if (h == null) return;
            string txt; double height;
            // A successful commit updates the edited text in place, or creates a new text at the
            // anchor for a pending placement.
            if (h.TryCommitSheetTextEdit(out txt, out height))
            {
                if (_editTextIndex >= 0 && Sheet.Graphics != null && _editTextIndex < Sheet.Graphics.Count)
                {
                    var g = Sheet.Graphics[_editTextIndex];
                    if (g != null && g.Kind == SheetGraphicKind.Text)
                    {
                        double ox = g.X != null && g.X.Length > 0 ? g.X[0] : 0;
                        double oy = g.Y != null && g.Y.Length > 0 ? g.Y[0] : 0;
                        CaptureText(ox, oy, txt, height);
                    }
                }
                else if (_paperTextPending)
                {
                    h.GetSheetPaperTextAnchor(out double px, out double py);
                    CaptureText(px, py, txt, height);
                }
            }
            // The panel closes and the ownership and pending state are released whether or not the
            // commit succeeded.
            h.HideSheetTextEditPanel();
            _editTextIndex = -1;
            _paperTextPending = false;
            try { h.ClearSheetPaperDrawOwner(this); }
            catch { }
            _canvas.Invalidate();
        }

        void FinishSelRect()
        {
            var sheet = Sheet;
            var gMode = Classes.PlanView.PlanSelectionRect.Classify(
                _selRectStart.X, _selRectStart.Y, _selRectEnd.X, _selRectEnd.Y);
            // A band too small to classify counts as a click that selects the graphic at the
            // release point, or clears the selection.
            if (gMode == Classes.PlanView.PlanSelectionRect.Mode.None)
            {
                ScreenToPaper(_selRectEnd, out double px, out double py);
                int hit = SheetGraphics.Hit(sheet, px, py, Math.Max(2.8, 10.0 / Math.Max(0.15f, _ppm)));
                if (hit >= 0) SelectOneGraphic(hit, additive: false);
                else { ClearPaperGraphicSelection(refreshFrame: true); _canvas.Invalidate(); }
                return;
            }
            ScreenToPaper(_selRectStart, out double ax, out double ay);
            ScreenToPaper(_selRectEnd, out double cx, out double cy);
            ScreenToPaper(new Point(_selRectStart.X, _selRectEnd.Y), out double bx, out double by);
            ScreenToPaper(new Point(_selRectEnd.X, _selRectStart.Y), out double dx2, out double dy2);
            // Min and max over the converted corners give the paper box whatever direction the
            // drag went.
            double minX = Math.Min(Math.Min(ax, cx), Math.Min(bx, dx2));
            double maxX = Math.Max(Math.Max(ax, cx), Math.Max(bx, dx2));
            double minY = Math.Min(Math.Min(ay, cy), Math.Min(by, dy2));
            double maxY = Math.Max(Math.Max(ay, cy), Math.Max(by, dy2));
            bool additive = (ModifierKeys & Keys.Control) != 0;
            // The classification picks window or crossing, and Ctrl adds to the selection.
            SheetGraphics.SelectInRect(sheet, minX, maxX, minY, maxY,
                crossing: gMode == Classes.PlanView.PlanSelectionRect.Mode.Crossing,
                additive: additive);
            _selGraphic = SheetGraphics.LastSelectedIndex(sheet);
            _sel = -1;
            RefreshPaperGraphicUi();
            InvalidatePaperFrame();
            _canvas.Invalidate();
        }

        internal void CaptureLine(double x1, double y1, double x2, double y2, bool polyline)
        {
            // In polyline mode, a live polyline at `_paperPolyIndex` gets the new end point as one
            // undoable edit.
            if (polyline)
            {
                var sheet = Sheet;
                if (sheet.Graphics == null) sheet.Graphics = new List<SheetGraphic>();
                if (_paperPolyIndex >= 0 && _paperPolyIndex < sheet.Graphics.Count)
                {
                    var pg = sheet.Graphics[_paperPolyIndex];
                    if (pg != null && pg.Kind == SheetGraphicKind.Polyline
                        && pg.X != null && pg.Y != null && pg.X.Length > 0)
                    {
                        int cnt = Math.Min(pg.X.Length, pg.Y.Length);
                        var before = BeginSheetEdit();
                        var nx = new double[cnt + 1];
                        var ny = new double[cnt + 1];
                        Array.Copy(pg.X, nx, cnt);
                        Array.Copy(pg.Y, ny, cnt);
                        nx[cnt] = x2;
                        ny[cnt] = y2;
                        pg.X = nx;
                        pg.Y = ny;
                        CommitSheetEdit(before);
                        return;
                    }
                }
                // Otherwise a new two-point polyline starts and its index is recorded, so the next
                // segments append to it.
                var g = new SheetGraphic { Kind = SheetGraphicKind.Polyline, X = new[] { x1, x2 }, Y = new[] { y1, y2 }, Color = MainForm.SheetPaperInk() };
                AddGraphic(g);
                _paperPolyIndex = Sheet.Graphics.Count - 1;
                return;
            }

            _paperPolyIndex = -1;
            var line = new SheetGraphic { Kind = SheetGraphicKind.Line, X = new[] { x1, x2 }, Y = new[] { y1, y2 }, Color = MainForm.SheetPaperInk() };
            AddGraphic(line);
        }

        internal void CaptureRect(double x1, double y1, double x2, double y2)
        {
            _paperPolyIndex = -1;
            var r = new SheetGraphic { Kind = SheetGraphicKind.Rectangle, X = new[] { x1, x2 }, Y = new[] { y1, y2 }, Color = MainForm.SheetPaperInk() };
            AddGraphic(r);
        }

        /// <summary>Rectangular data grid; double-click a cell to type.</summary>
        internal void CaptureTable(double x1, double y1, double x2, double y2)
        {
            _paperPolyIndex = -1;
            _tableDraw = false;
            if (_btnTable != null) _btnTable.Checked = false;
            // Uses the host's paper text height unless it is above 6 mm or fails, in which case 3
            // mm is used.
            double th = 3.0;
            // 3 mm ≈ 8.5 pt — thin table text, not drawing prose size.
            // Take the host's text height when it is sane; otherwise keep 3 mm.
            var host = Host;
            if (host != null)
            {
                try { th = host.SheetPaperTextHeightMm(); } catch { th = 3.0; }
            }
            if (th > 6.0) th = 3.0;
            var g = SheetTableGeom.Create(x1, y1, x2, y2,
                _tablePendingRows, _tablePendingCols, _tablePendingHeader, th);
            // The new table is selected, with its first cell marked, and the property panel is
            // opened.
            AddGraphic(g, select: true);
            if (Sheet.Graphics != null && Sheet.Graphics.Count > 0)
            {
                int gi = Sheet.Graphics.Count - 1;
                var tg = Sheet.Graphics[gi];
                if (SheetTableGeom.IsTable(tg))
                {
                    tg.TableSelRow = 0; tg.TableSelCol = 0;
                }
            }
            RefreshPaperGraphicUi();
        }

        /// <summary>Start placing a table object on the paper.</summary>
        void StartTableTool()
        {
            // Leaves model space, commits any cell edit and cancels other drawing before asking
            // for the table shape.
            if (LayoutLocked) ExitModelSpace();
            CommitTableCellEdit();
            CancelPaperDraw();
            using (var dlg = new InsertSheetTableForm())
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                _tablePendingRows = dlg.ResultRows;
                _tablePendingCols = dlg.ResultCols;
                _tablePendingHeader = dlg.ResultHeaderRows;
            }
            var host = Host;
            if (host != null)
            {
                try { host.ActivateSelectTool(); } catch { }
                // Switches the host to selection and claims draw ownership, so the two corner
                // clicks come to this sheet.
                host.RegisterSheetPaperDrawOwner(this);
            }
            _tableDraw = true;
            if (_btnTable != null) _btnTable.Checked = true;
            _ptsX.Clear(); _ptsY.Clear();
            ApplyHostCursor(Cursors.Cross);
            try { _canvas.Focus(); } catch { }
            _canvas.Invalidate();
        }

        internal void CaptureCircle(double cx, double cy, double radius)
        {
            _paperPolyIndex = -1;
            var c = new SheetGraphic { Kind = SheetGraphicKind.Circle, X = new[] { cx }, Y = new[] { cy }, Radius = radius, Color = MainForm.SheetPaperInk() };
            AddGraphic(c);
        }

        internal void CaptureText(double x, double y, string text, double height)
        {
            _paperPolyIndex = -1;
            _paperTextPending = false;
            var host = Host;
            if (host != null) host.ClearSheetPaperDrawOwner(this);
            // Heights under 0.4 become 3.5, but the host's current paper text height replaces the
            // given height when it can be read.
            double th = height > 0.4 ? height : 3.5;
            if (host != null)
            {
                try { th = host.SheetPaperTextHeightMm(); } catch { }
            }
            // A text being edited is updated in place as one undoable edit. Otherwise a new,
            // unselected text is added.
            if (_editTextIndex >= 0)
            {
                var sheet = Sheet;
                if (sheet.Graphics != null && _editTextIndex < sheet.Graphics.Count)
                {
                    var g = sheet.Graphics[_editTextIndex];
                    if (g != null && g.Kind == SheetGraphicKind.Text)
                    {
                        var before = BeginSheetEdit();
                        g.Text = text ?? "";
                        g.TextHeight = th;
                        if (g.X == null || g.X.Length < 1) g.X = new[] { x };
                        if (g.Y == null || g.Y.Length < 1) g.Y = new[] { y };
                        g.X[0] = x;
                        g.Y[0] = y;
                        CommitSheetEdit(before);
                        return;
                    }
                }
            }
            var t = new SheetGraphic { Kind = SheetGraphicKind.Text, X = new[] { x }, Y = new[] { y }, Text = text ?? "", TextHeight = th, Color = MainForm.SheetPaperInk() };
            AddGraphic(t, false);
        }

        internal void CaptureDimension(
            double x1, double y1, double x2, double y2, double cursorX, double cursorY, double textHeightMm)
        {
            _paperPolyIndex = -1;
            // The label height falls back to 2.5 mm. The dimension's position from SheetDimGeom is
            // stored in the graphic's Radius field.
            double th = textHeightMm > 0.4 ? textHeightMm : 2.5;
            var geo = SheetDimGeom.Build(x1, y1, x2, y2, cursorX, cursorY, th);
            var g = new SheetGraphic
            {
                Kind = SheetGraphicKind.Dimension,
                X = new[] { x1, x2 },
                Y = new[] { y1, y2 },
                Radius = geo.Position,
                Text = geo.Label ?? "",
                TextHeight = th,
                Color = MainForm.SheetPaperInk()
            };
            AddGraphic(g, select: false);
        }

        internal void CaptureArc(double cx, double cy, double radius, double ang1Deg, double sweepDeg)
        {
            _paperPolyIndex = -1;
            if (radius < 0.2) return;
            double start = ang1Deg * Math.PI / 180.0;
            double sweep = sweepDeg * Math.PI / 180.0;
            // Angles become radians. A zero sweep becomes a quarter turn.
            if (Math.Abs(sweep) < 1e-6) sweep = Math.PI / 2;
            // One segment per 7.5 degrees, between 8 and 64 segments. For example, 90 degrees
            // gives 12 segments, 13 points; the arc is stored as a polyline.
            int n = Math.Max(8, Math.Min(64, (int)Math.Ceiling(Math.Abs(sweep) / (7.5 * Math.PI / 180.0))));
            var xs = new double[n + 1];
            var ys = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                double t = i / (double)n;
                double a = start + sweep * t;
                xs[i] = cx + radius * Math.Cos(a);
                ys[i] = cy + radius * Math.Sin(a);
            }
            var arc = new SheetGraphic { Kind = SheetGraphicKind.Polyline, X = xs, Y = ys, Color = MainForm.SheetPaperInk() };
            AddGraphic(arc);
        }

        internal void CaptureClosedPoly(double[] px, double[] py, int n)
        {
            _paperPolyIndex = -1;
            if (px == null || py == null || n < 3) return;
            // Arrays longer than n are read from index 1 up to n. Otherwise up to n points are
            // read from index 0.
            bool oneBased = px.Length > n && py.Length > n;
            int count = oneBased ? n : Math.Min(n, Math.Min(px.Length, py.Length));
            if (count < 3) return;
            var xs = new double[count + 1];
            var ys = new double[count + 1];
            for (int i = 0; i < count; i++)
            {
                int src = oneBased ? i + 1 : i;
                if (src < 0 || src >= px.Length || src >= py.Length) src = i;
                xs[i] = px[src];
                ys[i] = py[src];
            }
            // The polygon is closed by repeating its first point at the end.
            xs[count] = xs[0]; ys[count] = ys[0];
            var poly = new SheetGraphic { Kind = SheetGraphicKind.Polyline, X = xs, Y = ys, Color = MainForm.SheetPaperInk() };
            AddGraphic(poly);
        }

        void AddGraphic(SheetGraphic g)
        {
            AddGraphic(g, select: false);
        }

        void AddGraphic(SheetGraphic g, bool select)
        {
            if (g == null) return;
            var s = Sheet;
            if (s.Graphics == null) s.Graphics = new List<SheetGraphic>();
            // Adding a graphic replaces the selection: all flags are cleared, and only a selected
            // new graphic becomes primary.
            SheetGraphics.ClearSelection(s);
            g.Selected = select;
            var before = BeginSheetEdit();
            s.Graphics.Add(g);
            _selGraphic = select ? s.Graphics.Count - 1 : -1;
            _sel = -1;
            HideSheetGraphicProps();
            CommitSheetEdit(before);
        }

        int HitViewport(DrawingSheet s, Point pt, out int handle)
        {
            handle = 0;
            // Searches from the end so the viewport drawn on top wins. The 14-pixel bottom-right
            // grip is tested before the body.
            for (int i = s.Viewports.Count - 1; i >= 0; i--)
            {
                var vp = s.Viewports[i];
                Rectangle r = PaperToScreen(vp.PaperX, vp.PaperY, vp.PaperWidth, vp.PaperHeight);
                // The title strip 22 pixels under the frame, at least 80 pixels wide, also counts
                // as a hit.
                var tab = new Rectangle(r.Left, r.Bottom, Math.Max(r.Width, 80), 22);
                var grip = new Rectangle(r.Right - 8, r.Bottom - 8, 14, 14);
                if (grip.Contains(pt)) { handle = 1; return i; }
                if (r.Contains(pt) || tab.Contains(pt)) return i;
            }
            return -1;
        }

        Rectangle PaperToScreen(double x, double y, double w, double h)
        {
            var s = Sheet;
            s.GetPaperSizeMm(out _, out double ph);
            float sx = _panX + (float)x * _ppm;
            // The viewport's paper Y is its bottom edge, so the screen top uses paperHeight - y -
            // h.
            float sy = _panY + (float)(ph - y - h) * _ppm;
            return Rectangle.FromLTRB(
                (int)Math.Round(sx),
                (int)Math.Round(sy),
                (int)Math.Round(sx + (float)w * _ppm),
                (int)Math.Round(sy + (float)h * _ppm));
        }

        void Canvas_Paint(object sender, PaintEventArgs e)
        {
            // Viewport capture renders through this canvas, so it is registered as the host before
            // drawing.
            SheetGlCapture.SetHost(_canvas);
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Default;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            var s = Sheet;
            s.GetPaperSizeMm(out double pw, out double ph);
            // Cached frame path: outside interactive states, a matching bitmap is drawn as-is and
            // only the overlays are drawn again.
            if (!IsInteractiveSheetPaint() && PaperFrameMatchesCanvas())
            {
                g.DrawImageUnscaled(_paperFrame, 0, 0);
                DrawTransientSheetOverlays(g, s, ph);
                return;
            }

            int fw = Math.Max(1, _canvas.ClientSize.Width);
            int fh = Math.Max(1, _canvas.ClientSize.Height);
            // Caching needs a visible canvas of at least 80 pixels. During interactive states the
            // paper is drawn directly each time.
            bool canCache = Visible && fw >= 80 && fh >= 80;
            bool interactive = canCache && !IsInteractiveSheetPaint();

            if (!canCache)
            {
                // Island / tab transition sizes — never throw from a transient
                // zero rect; ScheduleInitialFit runs after layout settles.
                if (PaperFrameMatchesCanvas() || (_paperFrameValid && _paperFrame != null))
                {
                    try { g.DrawImageUnscaled(_paperFrame, 0, 0); }
                    catch { }
                }
                else
                    g.Clear(_canvas.BackColor);
                return;
            }

            Graphics target = g;
            Bitmap offscreen = null;
            if (interactive)
            {
                // The bitmap is allocated again only when the size changes, in premultiplied
                // 32-bit format.
                if (_paperFrame == null || _paperFrame.Width != fw || _paperFrame.Height != fh)
                {
                    DisposePaperFrame();
                    _paperFrame = new Bitmap(fw, fh, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                }
                offscreen = _paperFrame;
                target = Graphics.FromImage(offscreen);
                target.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                target.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Default;
                target.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
                target.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            }

            try
            {
                target.Clear(_canvas.BackColor);
                float px = _panX, py = _panY;
                // A translucent drop shadow offset by 6 and 8 pixels sits under the white page,
                // then the title block and viewports are drawn.
                RectangleF prect = new RectangleF(px + 6, py + 8, (float)pw * _ppm, (float)ph * _ppm);
                using (var shadow = new SolidBrush(Color.FromArgb(50, 0, 0, 0)))
                    target.FillRectangle(shadow, prect);
                target.FillRectangle(Brushes.White, px, py, (float)pw * _ppm, (float)ph * _ppm);
                TitleBlockDrawer.DrawSheet(
                    new GdiSheetCanvas(target, px, py, _ppm, (float)ph), s, -1);
                if (interactive && offscreen != null)
                {
                    // Records the zoom, pan, size and serial the bitmap was made at, so
                    // PaperFrameMatchesCanvas can check them later.
                    _paperFramePpm = _ppm;
                    _paperFramePanX = _panX;
                    _paperFramePanY = _panY;
                    _paperFrameW = fw;
                    _paperFrameH = fh;
                    _paperFrameSerial = _contentSerial;
                    _paperFrameValid = true;
                    g.DrawImageUnscaled(offscreen, 0, 0);
                }
            }
            finally
            {
                // Only the offscreen Graphics is disposed. The paint event's Graphics belongs to
                // the caller.
                if (interactive && target != null && !ReferenceEquals(target, g))
                    target.Dispose();
            }

            // Overlays are drawn straight to the screen over the fresh page.
            DrawTransientSheetOverlays(g, s, ph);
        }

        /// <summary>Thin layers drawn over the cached paper frame.</summary>
        void DrawTransientSheetOverlays(Graphics g, DrawingSheet s, double ph)
        {
            // Order matters: rubber band, grips, snap marker and model band come first, and the
            // viewport frames and selected graphics are drawn over them.
            DrawPaperRubberBand(g, ph);
            QueueSheetLengthCellRefresh();
            DrawGraphicGrips(g, s, ph);
            DrawSnapMarker(g, ph);
            DrawModelRubberBand(g, s, ph);
            if (_selRect)
                Classes.PlanView.PlanSelectionRect.DrawRubberBand(g,
                    _selRectStart.X, _selRectStart.Y,
                    _selRectEnd.X, _selRectEnd.Y);

            // The model-space viewport gets a thick green frame and an "Active view" label above
            // it, in place of the selection frame.
            if (_modelVp >= 0 && _modelVp < s.Viewports.Count)
            {
                var vp = s.Viewports[_modelVp];
                Rectangle r = PaperToScreen(vp.PaperX, vp.PaperY, vp.PaperWidth, vp.PaperHeight);
                using (var pen = new Pen(Color.FromArgb(0, 140, 90), 3f))
                    g.DrawRectangle(pen, r);
                string lab = UiLang.T("Active view", "العرض النشط", "Активный вид");
                using (var f = new Font("Segoe UI", 8f, FontStyle.Bold))
                using (var b2 = new SolidBrush(Color.FromArgb(0, 140, 90)))
                {
                    SizeF lz = g.MeasureString(lab, f);
                    g.FillRectangle(b2, r.Left, r.Top - lz.Height - 2, lz.Width + 8, lz.Height + 2);
                    g.DrawString(lab, f, Brushes.White, r.Left + 4, r.Top - lz.Height - 1);
                }
            }
            else if (_sel >= 0 && _sel < s.Viewports.Count)
            {
                // A selected viewport gets a dashed frame and a resize square at the bottom-right.
                // Beam-design viewports also show their part boxes.
                var vp = s.Viewports[_sel];
                Rectangle r = PaperToScreen(vp.PaperX, vp.PaperY, vp.PaperWidth, vp.PaperHeight);
                using (var pen = new Pen(Color.FromArgb(30, 90, 180), 2f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                    g.DrawRectangle(pen, r);
                g.FillRectangle(Brushes.White, r.Right - 6, r.Bottom - 6, 10, 10);
                g.DrawRectangle(Pens.SteelBlue, r.Right - 6, r.Bottom - 6, 10, 10);
                if (vp.Kind == SheetViewportKind.BeamDesign)
                    DrawBeamPartOverlays(g, vp, ph);
            }

            // Selected graphics are drawn again above the cached page so they show their
            // highlight.
            if (_selGraphic >= 0 || SheetGraphics.SelectedCount(s) > 0)
                SheetGraphics.Draw(new GdiSheetCanvas(g, _panX, _panY, _ppm, (float)ph), s, _selGraphic);
        }

        void DrawBeamPartOverlays(Graphics g, SheetViewport vp, double ph)
        {
            // Part boxes show only in paper space. Parts without paper bounds are skipped.
            if (vp == null || LayoutLocked) return;
            var geom = SheetViewGeomCache.GetOrCollect(vp);
            if (geom == null || geom.PartBounds == null) return;
            for (int i = 0; i < geom.PartBounds.Count; i++)
            {
                var pb = geom.PartBounds[i];
                double pxMin, pyMin, pxMax, pyMax;
                if (!SheetBeamPartLayout.TryPaperBounds(vp, geom, pb,
                        out pxMin, out pyMin, out pxMax, out pyMax)) continue;
                Rectangle r = PaperToScreen(pxMin, pyMin, pxMax - pxMin, pyMax - pyMin);
                // The selected part uses a red, thicker outline and a larger grip; the others are
                // drawn in faint blue.
                bool sel = pb.Part == _selBeamPart && pb.Index == _selBeamPartIndex;
                using (var pen = new Pen(sel ? Color.FromArgb(200, 40, 40) : Color.FromArgb(120, 30, 90, 180),
                                         sel ? 1.6f : 1f)
                { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
                    g.DrawRectangle(pen, r);

                // Keep the grip visually small regardless of beam size or zoom.
                float gripX = (r.Left + r.Right) * 0.5f;
                // The grip is a fixed 7 or 10 pixels at the box center, whatever the zoom.
                float gripY = (r.Top + r.Bottom) * 0.5f;
                float half = sel ? 5f : 3.5f;
                var handle = new RectangleF(gripX - half, gripY - half, half * 2, half * 2);
                using (var br = new SolidBrush(sel ? Color.FromArgb(220, 60, 60) : Color.FromArgb(180, 40, 100, 200)))
                    g.FillRectangle(br, handle);
                g.DrawRectangle(Pens.White, Rectangle.Round(handle));
            }
        }

        void DrawPaperRubberBand(Graphics g, double ph)
        {
            // Draws the preview from the first pick, or the last one for chains, to the hover
            // point. With no host it shows only the table preview.
            if (!PaperDrawActive || !_hoverValid || _ptsX.Count < 1) return;
            var host = Host;
            if (host == null && !_tableDraw) return;
            var kind = host != null ? host.GetSheetPaperDrawKind()
                : MainForm.SheetPaperDrawKind.None;
            double ax = _ptsX[0], ay = _ptsY[0];
            double bx = _hoverX, by = _hoverY;
            var a = PaperToScreenPt(ax, ay, ph);
            var b = PaperToScreenPt(bx, by, ph);
            using (var pen = new Pen(Color.Black, 1.35f))
            {
                if (_tableDraw || kind == MainForm.SheetPaperDrawKind.Rectangle)
                {
                    float x = Math.Min(a.X, b.X), y = Math.Min(a.Y, b.Y);
                    float w = Math.Abs(b.X - a.X), h = Math.Abs(b.Y - a.Y);
                    g.DrawRectangle(pen, x, y, w, h);
                    // The table preview divides the box into the pending row and column counts
                    // once it is larger than 4 pixels.
                    if (_tableDraw && w > 4 && h > 4)
                    {
                        int nR = Math.Max(1, _tablePendingRows);
                        int nC = Math.Max(1, _tablePendingCols);
                        using (var gp = new Pen(Color.FromArgb(140, 0, 0, 0), 1f))
                        {
                            for (int c = 1; c < nC; c++)
                            {
                                float vx = x + (w * c / nC);
                                g.DrawLine(gp, vx, y, vx, y + h);
                            }
                            for (int r = 1; r < nR; r++)
                            {
                                float vy = y + (h * r / nR);
                                g.DrawLine(gp, x, vy, x + w, vy);
                            }
                        }
                    }
                }
                else if (kind == MainForm.SheetPaperDrawKind.Circle
                    || (kind == MainForm.SheetPaperDrawKind.Arc && _ptsX.Count == 1))
                {
                    // A circle, or an arc's first step, shows the radius circle and the radius
                    // line.
                    float dx = b.X - a.X, dy = b.Y - a.Y;
                    float r = (float)Math.Sqrt(dx * dx + dy * dy);
                    g.DrawEllipse(pen, a.X - r, a.Y - r, r * 2f, r * 2f);
                    g.DrawLine(pen, a, b);
                }
                else if (kind == MainForm.SheetPaperDrawKind.Arc && _ptsX.Count >= 2)
                {
                    // preview: arc from the start pick + radius lines from center
                    var third = PaperToScreenPt(_ptsX[1], _ptsY[1], ph);
                    float dx = third.X - a.X, dy = third.Y - a.Y;
                    float r = (float)Math.Sqrt(dx * dx + dy * dy);
                    if (r > 1f)
                    {
                        double ang0 = Math.Atan2(_ptsY[1] - ay, _ptsX[1] - ax) * 180.0 / Math.PI;
                        double ang1 = Math.Atan2(by - ay, bx - ax) * 180.0 / Math.PI;
                        // GDI+ measures arc angles clockwise with Y down, so the paper angles are
                        // negated.
                        float ss = (float)(-ang0), sw = (float)(-(ang1 - ang0));
                        g.DrawArc(pen, a.X - r, a.Y - r, r * 2f, r * 2f, ss, sw);
                    }
                    g.DrawLine(pen, a, third);
                    g.DrawLine(pen, a, b);
                }
                else if (kind == MainForm.SheetPaperDrawKind.Polygon)
                {
                    // Uses the same vertex rule as CaptureRegularPolygon, so the preview matches
                    // the result.
                    int edges = host.SheetPolygonEdgeNumber();
                    int ipc = host.SheetPolygonCase();
                    if (edges < 3) edges = 4;
                    double ang = Math.Atan2(by - ay, bx - ax);
                    double rad = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
                    double sideAng = 360.0 / edges * Math.PI / 180.0;
                    if (ipc == 2) rad = rad / Math.Cos(sideAng / 2.0);
                    if (rad > 0.2)
                    {
                        var pts = new PointF[edges];
                        for (int k = 0; k < edges; k++)
                        {
                            double a2 = ipc == 2
                                ? ang + (k - 1) * sideAng + sideAng / 2.0
                                : ang + k * sideAng;
                            pts[k] = PaperToScreenPt(ax + rad * Math.Cos(a2), ay + rad * Math.Sin(a2), ph);
                        }
                        g.DrawPolygon(pen, pts);
                    }
                }
                else if (kind == MainForm.SheetPaperDrawKind.Dimension)
                {
                    if (_ptsX.Count == 1)
                        g.DrawLine(pen, a, b);
                    else if (_ptsX.Count >= 2)
                    {
                        // The preview uses a fixed 2.5 mm text height. The final height comes from
                        // the host when the dimension is created.
                        var geo = SheetDimGeom.Build(_ptsX[0], _ptsY[0], _ptsX[1], _ptsY[1],
                            bx, by, 2.5);
                        if (geo.Lines != null)
                        {
                            for (int k = 0; k < geo.Lines.Length; k++)
                            {
                                var s = geo.Lines[k];
                                g.DrawLine(pen, PaperToScreenPt(s.X1, s.Y1, ph),
                                    PaperToScreenPt(s.X2, s.Y2, ph));
                            }
                            using (var font = new Font("Tahoma",
                                Math.Max(8f, 2.5f * _ppm), FontStyle.Regular, GraphicsUnit.Pixel))
                            using (var brush = new SolidBrush(Color.Black))
                            {
                                var tp = PaperToScreenPt(geo.TextX, geo.TextY, ph);
                                var st = g.Save();
                                try
                                {
                                    g.TranslateTransform(tp.X, tp.Y);
                                    g.RotateTransform((float)(-geo.TextAngleDeg));
                                    var sz = g.MeasureString(geo.Label ?? "", font);
                                    g.DrawString(geo.Label ?? "", font, brush,
                                        -sz.Width / 2f, -sz.Height / 2f);
                                }
                                finally { g.Restore(st); }
                            }
                        }
                    }
                }
                else
                {
                    // Polyline chains draw every committed segment. Then the last pick is joined
                    // to the hover point.
                    if (kind == MainForm.SheetPaperDrawKind.Polyline && _ptsX.Count > 1)
                    {
                        for (int k = 1; k < _ptsX.Count; k++)
                            g.DrawLine(pen,
                                PaperToScreenPt(_ptsX[k - 1], _ptsY[k - 1], ph),
                                PaperToScreenPt(_ptsX[k], _ptsY[k], ph));
                    }
                    var last = PaperToScreenPt(_ptsX[_ptsX.Count - 1], _ptsY[_ptsY.Count - 1], ph);
                    g.DrawLine(pen, last, b);
                }
            }
        }

        void DrawGraphicGrips(Graphics g, DrawingSheet sheet, double ph)
        {
            if (g == null || sheet == null || sheet.Graphics == null) return;
            // Grips are hidden in model space. Each selected graphic shows every grip position
            // SheetGraphics reports.
            if (LayoutLocked) return;
            float r = Math.Max(6f, Classes.PlanView.PlanVisualStyle.GripSizePx);
            using (var normal = new SolidBrush(Classes.PlanView.PlanVisualStyle.Grip))
            using (var active = new SolidBrush(Classes.PlanView.PlanVisualStyle.GripActive))
            using (var pen = new Pen(Color.Black, 1f))
            {
                for (int i = 0; i < sheet.Graphics.Count; i++)
                {
                    var gr = sheet.Graphics[i];
                    if (gr == null || !gr.Selected) continue;
                    int n = SheetGraphics.GripCount(gr);
                    for (int k = 0; k < n; k++)
                    {
                        double gx, gy;
                        if (!SheetGraphics.TryGrip(gr, k, out gx, out gy)) continue;
                        var p = PaperToScreenPt(gx, gy, ph);
                        // The grip being dragged uses the active brush.
                        var br = (_gripDrag && _gripGraphic == i && _gripIndex == k) ? active : normal;
                        if (gr.Kind == SheetGraphicKind.Dimension && k == 2)
                        {
                            // text grip: upward triangle so it reads as a move/position handle
                            float s = 9f;
                            var tri = new PointF[] {
                                new PointF(p.X - s / 2f, p.Y + s / 3f),
                                new PointF(p.X + s / 2f, p.Y + s / 3f),
                                new PointF(p.X, p.Y - s * 2f / 3f)
                            };
                            g.FillPolygon(br, tri);
                            g.DrawPolygon(pen, tri);
                        }
                        else
                        {
                            g.FillRectangle(br, p.X - r / 2f, p.Y - r / 2f, r, r);
                            g.DrawRectangle(pen, p.X - r / 2f, p.Y - r / 2f, r, r);
                        }
                    }
                }
            }
        }

        void DrawModelRubberBand(Graphics g, DrawingSheet sheet, double ph)
        {
            // Only the active sheet draws the model band, converted to paper through the current
            // map.
            if (!IsThisSheetActive()) return;
            var host = Host;
            if (host == null || _modelVp < 0 || _modelVp >= sheet.Viewports.Count) return;
            var vp = sheet.Viewports[_modelVp];
            if (vp.Kind != SheetViewportKind.Plan && vp.Kind != SheetViewportKind.Elevation) return;
            bool elev = vp.Kind == SheetViewportKind.Elevation;
            // A missing or foreign map is collected and frozen, so the overlay does not slide
            // between paints.
            if (_mapGeom == null || _mapId != vp.Id) EnsureMap(vp, freeze: true);
            // Priority: this sheet's own model selection band, then the host's selection band,
            // then the host's draw preview.
            if (_modelSelDrag)
            {
                if (SheetViewMap.TryModelToPaper(vp, _mapGeom, _modelSelX0, _modelSelY0, out var a2, out var b2) &&
                    SheetViewMap.TryModelToPaper(vp, _mapGeom, _modelSelX1, _modelSelY1, out var c2, out var d2))
                {
                    var p0 = PaperToScreenPt(a2, b2, ph);
                    var p1 = PaperToScreenPt(c2, d2, ph);
                    Classes.PlanView.PlanSelectionRect.DrawRubberBand(g,
                        (int)Math.Round(p0.X), (int)Math.Round(p0.Y),
                        (int)Math.Round(p1.X), (int)Math.Round(p1.Y));
                }
                return;
            }
            if (host.TryGetSheetSelectRubber(elev, out double sx0, out double sy0, out double sx1, out double sy1))
            {
                if (SheetViewMap.TryModelToPaper(vp, _mapGeom, sx0, sy0, out var sa, out var sb) &&
                    SheetViewMap.TryModelToPaper(vp, _mapGeom, sx1, sy1, out var sc, out var sd))
                {
                    var q0 = PaperToScreenPt(sa, sb, ph);
                    var q1 = PaperToScreenPt(sc, sd, ph);
                    Classes.PlanView.PlanSelectionRect.DrawRubberBand(g,
                        (int)Math.Round(q0.X), (int)Math.Round(q0.Y),
                        (int)Math.Round(q1.X), (int)Math.Round(q1.Y));
                }
                return;
            }

            if (!host.TryGetSheetRubber(elev, out double rx0, out double ry0, out double rx1, out double ry1)) return;
            if (!SheetViewMap.TryModelToPaper(vp, _mapGeom, rx0, ry0, out var x0, out var y0)) return;
            if (!SheetViewMap.TryModelToPaper(vp, _mapGeom, rx1, ry1, out var x1, out var y1)) return;
            var pt0 = PaperToScreenPt(x0, y0, ph);
            var pt1 = PaperToScreenPt(x1, y1, ph);
            using (var pen = new Pen(Color.FromArgb(0, 140, 90), 1.4f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
            {
                // The host draw preview is a circle, a rectangle or a line, depending on the
                // host's current draw shape.
                if (host.SheetDrawIsCircle())
                {
                    float dx = pt1.X - pt0.X, dy = pt1.Y - pt0.Y;
                    float rr = (float)Math.Sqrt(dx * dx + dy * dy);
                    g.DrawEllipse(pen, pt0.X - rr, pt0.Y - rr, rr * 2f, rr * 2f);
                }
                else if (host.SheetDrawIsRect())
                {
                    float x = Math.Min(pt0.X, pt1.X), y = Math.Min(pt0.Y, pt1.Y);
                    float w = Math.Abs(pt1.X - pt0.X), h = Math.Abs(pt1.Y - pt0.Y);
                    g.DrawRectangle(pen, x, y, w, h);
                }
                else
                    g.DrawLine(pen, pt0, pt1);
            }
        }

        bool ScreenToPaper(Point pt, out double x, out double y)
        {
            var s = Sheet;
            s.GetPaperSizeMm(out _, out double ph);
            // Inverse of PaperToScreenPt. It always returns true, so callers' failure branches
            // never run.
            x = (pt.X - _panX) / _ppm;
            y = ph - (pt.Y - _panY) / _ppm;
            return true;
        }

        PointF PaperToScreenPt(double x, double y, double ph)
            => new PointF(_panX + (float)x * _ppm, _panY + (float)(ph - y) * _ppm);

        /// <summary>Shift-ortho: lock the point to the horizontal or vertical through the anchor.</summary>
        void ApplyOrtho(ref double x, ref double y)
        {
            // Holding Shift locks to the host's rubber-band anchor if one exists, otherwise to the
            // last pick. The larger offset wins, and a tie keeps the horizontal.
            if ((ModifierKeys & Keys.Shift) == 0) return;
            var host = Host;
            if (host != null && host.TryGetSheetRubber(false, out double ax, out double ay, out _, out _))
            {
                if (Math.Abs(x - ax) >= Math.Abs(y - ay)) y = ay;
                else x = ax;
                return;
            }
            if (_ptsX.Count < 1) return;
            double pax = _ptsX[_ptsX.Count - 1], pay = _ptsY[_ptsY.Count - 1];
            if (Math.Abs(x - pax) >= Math.Abs(y - pay)) y = pay;
            else x = pax;
        }

        void DrawSnapMarker(Graphics g, double ph)
        {
            // Drawn only while a paper draw tool is active and the last snap succeeded.
            if (!_snapValid || !PaperDrawActive) return;
            var p = PaperToScreenPt(_snapX, _snapY, ph);
            const float r = 7f;
            using (var pen = new Pen(Color.FromArgb(0, 180, 80), 1.6f))
            {
                g.DrawRectangle(pen, p.X - r / 2f, p.Y - r / 2f, r, r);
                g.DrawLine(pen, p.X - r, p.Y, p.X + r, p.Y);
                g.DrawLine(pen, p.X, p.Y - r, p.X, p.Y + r);
            }
        }

        /// <summary>Snap to nearest endpoint/corner within pixel tolerance.</summary>
        void SnapPaper(ref double x, ref double y)
        {
            // Candidates are the sheet's snap points plus the current chain's picks. The tolerance
            // is 10 pixels in mm with a 2 mm floor, for example 5 mm at ppm 2.
            _snapValid = false;
            var xs = new List<double>();
            var ys = new List<double>();
            SheetGraphics.CollectSnapPoints(Sheet, xs, ys);
            for (int i = 0; i < _ptsX.Count; i++) { xs.Add(_ptsX[i]); ys.Add(_ptsY[i]); }
            double tol = Math.Max(2, 10.0 / Math.Max(0.15, _ppm));
            double best = tol;
            int bi = -1;
            for (int i = 0; i < xs.Count; i++)
            {
                double dx = xs[i] - x, dy = ys[i] - y;
                double d = Math.Sqrt(dx * dx + dy * dy);
                if (d < best) { best = d; bi = i; }
            }
            // Only a point strictly inside the tolerance snaps. The nearest one replaces the input
            // and is shown by the marker.
            if (bi >= 0)
            {
                x = xs[bi];
                y = ys[bi];
                _snapX = x; _snapY = y; _snapValid = true;
            }
        }

        string PromptText()
        {
            // Builds a small modal dialog with one line of text and returns the typed text, or
            // null on cancel.
            using (var dlg = new Form())
            {
                dlg.Text = UiLang.T("Text", "نص", "Текст");
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ClientSize = new Size(360, 96);
                dlg.MaximizeBox = dlg.MinimizeBox = false;
                dlg.ShowInTaskbar = false;
                if (Myglobals.TheLanguage == 1) dlg.RightToLeft = RightToLeft.Yes;
                var tb = new TextBox { Location = new Point(12, 14), Size = new Size(336, 24) };
                var ok = new Button { Text = UiLang.Ok, DialogResult = DialogResult.OK, Location = new Point(168, 54), Size = new Size(86, 28) };
                var cancel = new Button { Text = UiLang.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(262, 54), Size = new Size(86, 28) };
                dlg.Controls.Add(tb); dlg.Controls.Add(ok); dlg.Controls.Add(cancel);
                dlg.AcceptButton = ok; dlg.CancelButton = cancel;
                if (dlg.ShowDialog(this) != DialogResult.OK) return null;
                return tb.Text;
            }
        }

        // ---------- table in-cell editing (load → edit → redraw, single write) ----------
        bool IsTableCellEditorVisible()
        {
            // The editor counts as open only while the box is visible and bound to a table.
            return _cellBox != null && _cellBox.Visible && _cellGi >= 0;
        }

        void EnsureTableCellBox()
        {
            // Created once, and again only after disposal. Parented to the canvas so it scrolls
            // with the paint coordinates.
            if (_cellBox != null && !_cellBox.IsDisposed) return;
            _cellBox = new TextBox
            {
                BorderStyle = BorderStyle.FixedSingle,
                Visible = false,
                AcceptsTab = true,
                Multiline = false,
                Font = new Font("Tahoma", 9f)
            };
            if (Myglobals.TheLanguage == 1) _cellBox.RightToLeft = RightToLeft.Yes;
            _cellBox.KeyDown += TableCellBox_KeyDown;
            _cellBox.LostFocus += (_, __) =>
            {
                // Losing focus commits the cell, except during a commit already running.
                if (_cellCommitting) return;
                CommitTableCellEdit();
            };
            _canvas.Controls.Add(_cellBox);
        }

        void BeginTableCellEdit(int graphicIndex, int row, int col)
        {
            var s = Sheet;
            if (s.Graphics == null || graphicIndex < 0 || graphicIndex >= s.Graphics.Count) return;
            var g = s.Graphics[graphicIndex];
            if (!SheetTableGeom.IsTable(g)) return;
            // Validates the cell against the table's current size, then commits any previous cell
            // before switching.
            SheetTableGeom.Ensure(g);
            if (row < 0 || col < 0 || row >= g.TableRows || col >= g.TableCols) return;
            CommitTableCellEdit();
            g.TableSelRow = row;
            g.TableSelCol = col;
            _cellGi = graphicIndex; _cellRow = row; _cellCol = col;
            EnsureTableCellBox();
            LayoutTableCellBox(g, row, col);
            _cellBox.Text = SheetTableGeom.GetCell(g, row, col);
            _cellBox.Visible = true;
            _cellBox.BringToFront();
            // Focus and select-all let typing replace the cell. Failures are ignored.
            try { _cellBox.Focus(); _cellBox.SelectAll(); } catch { }
            _canvas.Invalidate();
        }

        void LayoutTableCellBox(SheetGraphic g, int row, int col)
        {
            if (_cellBox == null) return;
            double cx0, ty0, cx1, by0;
            // The cell's paper rectangle is converted to a screen box, at least 18 by 16 pixels,
            // inset by one pixel.
            if (!SheetTableGeom.TryCellRect(g, row, col, out cx0, out ty0, out cx1, out by0)) return;
            double pw, ph;
            Sheet.GetPaperSizeMm(out pw, out ph);
            var sa = PaperToScreenPt(cx0, by0, ph);
            var sb = PaperToScreenPt(cx1, ty0, ph);
            int left = (int)Math.Round(Math.Min(sa.X, sb.X));
            int top = (int)Math.Round(Math.Min(sa.Y, sb.Y));
            int cw = Math.Max(18, (int)Math.Round(Math.Abs(sb.X - sa.X)));
            int ch = Math.Max(16, (int)Math.Round(Math.Abs(sb.Y - sa.Y)));
            _cellBox.Bounds = new Rectangle(left + 1, top + 1,
                Math.Max(16, cw - 2), Math.Max(14, ch - 2));
            // Keep the inline editor a sane UI size scaled from the cell text height.
            float em = Math.Max(8f, (float)(g.TextHeight > 0.4 ? g.TextHeight : 3.0) * _ppm * 0.85f);
            if (em > ch - 4) em = Math.Max(8f, ch - 4);
            string family = string.IsNullOrWhiteSpace(g.TableFontName) ? "Tahoma" : g.TableFontName;
            try
            {
                var oldF = _cellBox.Font;
                // Falls back to Tahoma if the table font cannot be created. The replaced font is
                // disposed after the swap.
                try { _cellBox.Font = new Font(family, em, FontStyle.Regular, GraphicsUnit.Pixel); }
                catch { _cellBox.Font = new Font("Tahoma", em, FontStyle.Regular, GraphicsUnit.Pixel); }
                if (oldF != null && !ReferenceEquals(oldF, _cellBox.Font)) oldF.Dispose();
            }
            catch { }
            // Values of 0 or below align left, 2 or above align right, and 1 centers.
            _cellBox.TextAlign = g.TableHAlign <= 0 ? HorizontalAlignment.Left
                : g.TableHAlign >= 2 ? HorizontalAlignment.Right : HorizontalAlignment.Center;
        }

        void TableCellBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete and Backspace stay with the TextBox for normal editing.
            if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                // Let TextBox consume Delete/Backspace by default.
                e.SuppressKeyPress = false;
                return;
            }
            if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = e.Handled = true;
                HandleEscape();
                return;
            }
            // Enter commits and moves down one row. Tab moves right and Shift+Tab left, after
            // committing the cell.
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = e.Handled = true;
                // The table index is saved first, because committing clears `_cellGi`.
                int gi = _cellGi;
                CommitTableCellEdit();
                MoveTableCell(gi, 1, 0);
            }
            else if (e.KeyCode == Keys.Tab)
            {
                e.SuppressKeyPress = e.Handled = true;
                int gi = _cellGi; int dc = e.Shift ? -1 : 1;
                CommitTableCellEdit();
                MoveTableCell(gi, 0, dc);
            }
        }

        void MoveTableCell(int graphicIndex, int dRow, int dCol)
        {
            var s = Sheet;
            if (s.Graphics == null || graphicIndex < 0 || graphicIndex >= s.Graphics.Count) return;
            var g = s.Graphics[graphicIndex];
            if (!SheetTableGeom.IsTable(g)) return;
            int row, col;
            // StepCell decides the target cell. The editor then reopens there.
            SheetTableGeom.StepCell(g, dRow, dCol, out row, out col);
            BeginTableCellEdit(graphicIndex, row, col);
        }

        void CommitTableCellEdit()
        {
            if (_cellCommitting) return;
            // With no bound cell it only makes sure the box is hidden.
            if (_cellGi < 0 || _cellBox == null || !_cellBox.Visible)
            {
                HideTableCellEditor();
                return;
            }
            _cellCommitting = true;
            try
            {
                var s = Sheet;
                if (s.Graphics != null && _cellGi < s.Graphics.Count)
                {
                    var g = s.Graphics[_cellGi];
                    if (SheetTableGeom.IsTable(g))
                    {
                        // Writing the text is one undoable edit. The finally block always hides
                        // the box and clears the guard, even if the write throws.
                        var before = BeginSheetEdit();
                        SheetTableGeom.SetCell(g, _cellRow, _cellCol, _cellBox.Text ?? "");
                        CommitSheetEdit(before);
                    }
                }
            }
            finally
            {
                HideTableCellEditor();
                _cellCommitting = false;
                _canvas.Invalidate();
            }
        }

        void CancelTableCellEdit()
        {
            // Discards the typed text by hiding the box without writing it.
            HideTableCellEditor();
            _canvas.Invalidate();
        }

        void HideTableCellEditor()
        {
            _cellGi = -1;
            _cellRow = -1;
            _cellCol = -1;
            if (_cellBox != null && !_cellBox.IsDisposed)
                _cellBox.Visible = false;
        }

        void ShowTableContextMenu(int graphicIndex, Point screenOnCanvas)
        {
            var s = Sheet;
            if (s.Graphics == null || graphicIndex < 0 || graphicIndex >= s.Graphics.Count) return;
            var g = s.Graphics[graphicIndex];
            if (!SheetTableGeom.IsTable(g)) return;
            EnsureTableMenu();
            // Every menu item, separators included, is tagged with the table's index, so the
            // action applies to the right-clicked table.
            foreach (ToolStripItem it in _tableMenu.Items) it.Tag = graphicIndex;
            _tableMenu.Show(_canvas, screenOnCanvas);
        }

        void EnsureTableMenu()
        {
            if (_tableMenu != null) return;
            _tableMenu = new ContextMenuStrip();
            if (Myglobals.TheLanguage == 1) _tableMenu.RightToLeft = RightToLeft.Yes;
            _tableMenu.Items.Add(UiLang.T("Insert row above", "إدراج صف أعلى", "Вставить строку сверху"),
                null, (_, __) => TableMenuAct(column: false, row: true, after: false));
            _tableMenu.Items.Add(UiLang.T("Insert row below", "إدراج صف أسفل", "Вставить строку снизу"),
                null, (_, __) => TableMenuAct(column: false, row: true, after: true));
            _tableMenu.Items.Add(UiLang.T("Insert column left", "إدراج عمود يسار", "Вставить столбец слева"),
                null, (_, __) => TableMenuAct(column: true, row: false, after: false));
            _tableMenu.Items.Add(UiLang.T("Insert column right", "إدراج عمود يمين", "Вставить столбец справа"),
                null, (_, __) => TableMenuAct(column: true, row: false, after: true));
            _tableMenu.Items.Add(new ToolStripSeparator());
            _tableMenu.Items.Add(UiLang.T("Delete row", "حذف الصف", "Удалить строку"),
                null, (_, __) => TableMenuDelete(column: false));
            _tableMenu.Items.Add(UiLang.T("Delete column", "حذف العمود", "Удалить столбец"),
                null, (_, __) => TableMenuDelete(column: true));
            _tableMenu.Items.Add(new ToolStripSeparator());
            _tableMenu.Items.Add(UiLang.T("Header row", "صف عنوان", "Строка заголовка"),
                null, (_, __) => TableMenuToggleHeader());
        }

        int TableMenuGraphicIndex()
        {
            // Reads the first item's tag. Without the menu or a tag it uses the primary selection.
            if (_tableMenu == null || _tableMenu.Items.Count == 0) return _selGraphic;
            object t = _tableMenu.Items[0].Tag;
            return t is int n ? n : _selGraphic;
        }

        void TableMenuAct(bool column, bool row, bool after)
        {
            int gi = TableMenuGraphicIndex();
            var s = Sheet;
            if (s.Graphics == null || gi < 0 || gi >= s.Graphics.Count) return;
            var g = s.Graphics[gi];
            if (!SheetTableGeom.IsTable(g)) return;
            var before = BeginSheetEdit();
            // A negative selected cell counts as row 0 or column 0. Row takes precedence over
            // column.
            int r = g.TableSelRow < 0 ? 0 : g.TableSelRow;
            int c = g.TableSelCol < 0 ? 0 : g.TableSelCol;
            if (row) SheetTableGeom.InsertRow(g, r, after);
            else if (column) SheetTableGeom.InsertCol(g, c, after);
            CommitSheetEdit(before);
            _canvas.Invalidate();
        }

        void TableMenuDelete(bool column)
        {
            int gi = TableMenuGraphicIndex();
            var s = Sheet;
            if (s.Graphics == null || gi < 0 || gi >= s.Graphics.Count) return;
            var g = s.Graphics[gi];
            if (!SheetTableGeom.IsTable(g)) return;
            var before = BeginSheetEdit();
            // With no selected row or column, the last one is deleted.
            if (column) SheetTableGeom.DeleteCol(g, g.TableSelCol < 0 ? g.TableCols - 1 : g.TableSelCol);
            else SheetTableGeom.DeleteRow(g, g.TableSelRow < 0 ? g.TableRows - 1 : g.TableSelRow);
            CommitSheetEdit(before);
            _canvas.Invalidate();
        }

        void TableMenuToggleHeader()
        {
            int gi = TableMenuGraphicIndex();
            var s = Sheet;
            if (s.Graphics == null || gi < 0 || gi >= s.Graphics.Count) return;
            var g = s.Graphics[gi];
            if (!SheetTableGeom.IsTable(g)) return;
            var before = BeginSheetEdit();
            // Switches between no header and one header row. Any positive count becomes 0.
            g.TableHeaderRows = g.TableHeaderRows > 0 ? 0 : 1;
            CommitSheetEdit(before);
            _canvas.Invalidate();
        }
    }
}
