using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// The main window's side of the drawing-sheet editor (the graphic draw tool used on paper,
    /// the paper-draw owner, the text panel and the length box, model picks injected from sheet
    /// viewports) and of the graphic text tool and graphic property panel of the model views.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>What the graphic draw tool draws (on sheet paper and as model graphics).</summary>
        public enum SheetPaperDrawKind
        {
            None,
            Line,
            Polyline,
            Circle,
            Arc,
            Rectangle,
            Polygon,
            Text,
            Dimension
        }

        SheetPaperDrawKind graphicDrawKind = SheetPaperDrawKind.None;
        SheetEditorForm sheetPaperDrawOwner;
        bool sheetPaperDrawWatching;
        double sheetTextAnchorX, sheetTextAnchorY;

        /// <summary>Edges of the regular polygon drawn by the polygon tool.</summary>
        public int GraphicPolygonEdges = 4;
        /// <summary>1: the polygon is inscribed in the picked circle, 2: circumscribed about it.</summary>
        public int GraphicPolygonCase = 1;
        /// <summary>Text height of paper text in mm.</summary>
        public double GraphicTextHeightMm = 2.5;

        /// <summary>
        /// Ink (colour index) of new sheet graphics: the colour chosen for drawing when it is a
        /// colour index, else 7 (black on paper).
        /// </summary>
        public static int SheetPaperInk()
        {
            int c;
            if (int.TryParse(Myglobals.SelectedColorToDraw, NumberStyles.Integer, CultureInfo.InvariantCulture, out c) && c > 0 && c < 256)
                return c;
            return 7;
        }

        /// <summary>Arms the graphic draw tool of <paramref name="kind"/> (None returns to selection).</summary>
        public void SetGraphicDrawKind(SheetPaperDrawKind kind)
        {
            graphicDrawKind = kind;
            if (kind == SheetPaperDrawKind.None) sheetPaperDrawOwner = null;
        }

        public SheetPaperDrawKind GetSheetPaperDrawKind() { return graphicDrawKind; }
        public bool IsSheetGraphicToolActive() { return graphicDrawKind != SheetPaperDrawKind.None; }
        public bool SheetDrawIsCircle() { return graphicDrawKind == SheetPaperDrawKind.Circle || graphicDrawKind == SheetPaperDrawKind.Arc; }
        public bool SheetDrawIsRect() { return graphicDrawKind == SheetPaperDrawKind.Rectangle; }
        public int SheetPolygonEdgeNumber() { return Math.Max(3, GraphicPolygonEdges); }
        public int SheetPolygonCase() { return GraphicPolygonCase == 2 ? 2 : 1; }

        /// <summary>Text height for paper text: the height typed in the open text panel, else the tool's height.</summary>
        public double SheetPaperTextHeightMm()
        {
            double h;
            if (textPanel != null && textPanel.Visible && TryParseLength(textHeightBox.Text, out h) && h > 0.4)
                return h;
            return GraphicTextHeightMm > 0.4 ? GraphicTextHeightMm : 2.5;
        }

        /// <summary>The sheet that started a paper entity owns the tool until the entity ends.</summary>
        public void RegisterSheetPaperDrawOwner(SheetEditorForm sheet) { sheetPaperDrawOwner = sheet; }

        public void ClearSheetPaperDrawOwner(SheetEditorForm sheet)
        {
            if (ReferenceEquals(sheetPaperDrawOwner, sheet)) sheetPaperDrawOwner = null;
        }

        /// <summary>Paper drawing goes to the owning sheet only; with no owner every sheet may start.</summary>
        public bool AllowSheetPaperDrawOn(SheetEditorForm sheet)
        {
            if (sheetPaperDrawOwner != null && (sheetPaperDrawOwner.IsDisposed || !sheetPaperDrawOwner.Visible))
                sheetPaperDrawOwner = null;
            return sheetPaperDrawOwner == null || ReferenceEquals(sheetPaperDrawOwner, sheet);
        }

        /// <summary>Releases the paper-draw owner when another tab becomes active.</summary>
        public void EnsureSheetPaperDrawWatch()
        {
            if (sheetPaperDrawWatching) return;
            sheetPaperDrawWatching = true;
            ViewSessionManager.Shared.ActiveSessionChanged += (s, e) =>
            {
                var owner = sheetPaperDrawOwner;
                if (owner == null) return;
                var vp = ViewportControl.FindParentViewport(owner);
                if (vp?.Session == null || !ReferenceEquals(ViewSessionManager.Shared.ActiveSession, vp.Session))
                    sheetPaperDrawOwner = null;
            };
        }

        /// <summary>A paper entity was finished: the graphic tool ends and selection is back.</summary>
        public void SheetEndDrawToSelect()
        {
            graphicDrawKind = SheetPaperDrawKind.None;
            sheetPaperDrawOwner = null;
            HideGlFrameDrawLengthCell();
        }

        public void SheetBeginPaperText(double x, double y)
        {
            sheetTextAnchorX = x;
            sheetTextAnchorY = y;
        }

        public void GetSheetPaperTextAnchor(out double x, out double y)
        {
            x = sheetTextAnchorX;
            y = sheetTextAnchorY;
        }

        // ---- Sheet length box (shares the in-canvas length box of the GL tools) ----

        public void HostSheetLengthInput(PictureBox canvas, int x, int y, double length)
        {
            ShowLengthBox(LengthInputBoxForGlGrip, canvas, x, y, length, lengthBoxEdited);
        }

        public void HideSheetLengthInput(PictureBox canvas)
        {
            var tb = LengthInputBoxForGlGrip;
            if (tb != null && ReferenceEquals(tb.Parent, canvas)) HideLengthBox(tb);
        }

        public void ClearSheetLengthInputEdited() { lengthBoxEdited = false; }

        /// <summary>After a click consumed the typed length, the next typing starts a new value.</summary>
        public void RestoreSheetLengthInputAfterClick(PictureBox canvas)
        {
            lengthBoxEdited = false;
            var tb = LengthInputBoxForGlGrip;
            if (tb != null && tb.Visible && ReferenceEquals(tb.Parent, canvas))
                tb.SelectAll();
        }

        /// <summary>Puts (x, y) at the typed length from (x1, y1); false when no length is typed.</summary>
        public bool ApplySheetDrawLengthConstraint(double x1, double y1, ref double x, ref double y)
        {
            double len;
            if (!TryGetTypedLength(out len)) return false;
            double dx = x - x1, dy = y - y1;
            double cur = Math.Sqrt(dx * dx + dy * dy);
            if (cur < 1e-9) return false;
            x = x1 + dx / cur * len;
            y = y1 + dy / cur * len;
            return true;
        }

        // ---- Text panel (paper text and graphic text of the model views) ----

        Panel textPanel;
        TextBox textValueBox;
        TextBox textHeightBox;

        void EnsureTextPanel()
        {
            if (textPanel != null) return;
            textPanel = new Panel { Name = "textPanel", Size = new Size(230, 56), BorderStyle = BorderStyle.FixedSingle, BackColor = SystemColors.Control, Visible = false };
            textValueBox = new TextBox { Location = new Point(4, 4), Width = 220 };
            var heightLabel = new Label { Text = "Height", Location = new Point(4, 32), AutoSize = true };
            textHeightBox = new TextBox { Location = new Point(56, 29), Width = 60 };
            var ok = new Button { Text = "OK", Location = new Point(160, 27), Size = new Size(64, 24) };
            ok.Click += (s, e) => CommitTextPanel();
            textValueBox.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; CommitTextPanel(); }
                else if (e.KeyCode == Keys.Escape) { e.SuppressKeyPress = true; CancelTextPanel(); }
            };
            textHeightBox.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; CommitTextPanel(); }
            };
            textPanel.Controls.Add(textValueBox);
            textPanel.Controls.Add(heightLabel);
            textPanel.Controls.Add(textHeightBox);
            textPanel.Controls.Add(ok);
        }

        void ShowTextPanel(Control host, int x, int y, string text, double height)
        {
            EnsureTextPanel();
            if (host == null || host.IsDisposed) return;
            if (!ReferenceEquals(textPanel.Parent, host))
            {
                textPanel.Parent?.Controls.Remove(textPanel);
                host.Controls.Add(textPanel);
            }
            int px = Math.Max(0, Math.Min(x + 8, host.ClientSize.Width - textPanel.Width));
            int py = Math.Max(0, Math.Min(y + 8, host.ClientSize.Height - textPanel.Height));
            textPanel.Location = new Point(px, py);
            textValueBox.Text = text ?? "";
            textHeightBox.Text = height.ToString("0.##", CultureInfo.CurrentCulture);
            textPanel.Visible = true;
            textPanel.BringToFront();
            textValueBox.Focus();
            textValueBox.SelectAll();
        }

        /// <summary>Enter / OK: the text goes onto the sheet that owns it, or is placed as model graphic text.</summary>
        void CommitTextPanel()
        {
            if (graphicTextPlacing)
            {
                TryCommitGraphicTextPlace();
                return;
            }
            string txt; double height;
            var owner = sheetPaperDrawOwner ?? textPanelSheet;
            if (TryCommitSheetTextEdit(out txt, out height) && owner != null && !owner.IsDisposed)
                owner.CaptureText(sheetTextAnchorX, sheetTextAnchorY, txt, height);
            HideSheetTextEditPanel();
        }

        void CancelTextPanel()
        {
            if (graphicTextPlacing) { CancelGraphicTextPlace(); return; }
            HideSheetTextEditPanel();
        }

        /// <summary>Sheet whose canvas hosts the text panel.</summary>
        SheetEditorForm textPanelSheet;

        public void ShowGraphicTextInputPanelFromGl(PictureBox canvas, int x, int y)
        {
            textPanelSheet = FindSheetOf(canvas);
            ShowTextPanel(canvas, x, y, "", SheetPaperTextHeightMm());
        }

        public void ShowSheetTextEditPanel(PictureBox canvas, int x, int y, string text, double height)
        {
            textPanelSheet = FindSheetOf(canvas);
            ShowTextPanel(canvas, x, y, text, height);
        }

        static SheetEditorForm FindSheetOf(Control c)
        {
            for (var p = c; p != null; p = p.Parent)
                if (p is SheetEditorForm sheet) return sheet;
            return null;
        }

        public void HideSheetTextEditPanel()
        {
            if (textPanel == null) return;
            textPanel.Visible = false;
            textPanelSheet = null;
        }

        public bool IsSheetTextEditPanelVisible() { return textPanel != null && textPanel.Visible; }

        public bool PointerIsOverGraphicTextPanel()
        {
            if (textPanel == null || !textPanel.Visible || !textPanel.IsHandleCreated) return false;
            return textPanel.RectangleToScreen(textPanel.ClientRectangle).Contains(Control.MousePosition);
        }

        /// <summary>Reads the text panel: false when no text was typed.</summary>
        public bool TryCommitSheetTextEdit(out string text, out double height)
        {
            text = textValueBox != null ? textValueBox.Text : "";
            height = SheetPaperTextHeightMm();
            return !string.IsNullOrEmpty(text);
        }

        // ---- Graphic text tool of the model views ----

        bool graphicTextPlacing;
        double graphicTextX, graphicTextY, graphicTextZ;

        public bool IsGraphicTextToolActive() { return glDrawTool == GlDrawTool.GraphicText; }
        public bool IsGraphicTextPlaceActive() { return graphicTextPlacing; }
        public bool IsGraphicTextPlaceElevation() { return IsElevationGraphicViewActive(); }

        /// <summary>First click: the text panel opens and the text follows the pointer; second click: the text is placed.</summary>
        public bool HandleGlGraphicTextClick(double x, double y, double z, Control glHost, int mouseX, int mouseY)
        {
            if (graphicTextPlacing)
            {
                UpdateGlGraphicTextPlace(x, y, z);
                TryCommitGraphicTextPlace();
                return true;
            }
            graphicTextPlacing = true;
            UpdateGlGraphicTextPlace(x, y, z);
            ShowTextPanel(glHost, mouseX, mouseY, "", GraphicTextHeightMm > 0.4 ? GraphicTextHeightMm : 2.5);
            return true;
        }

        public void UpdateGlGraphicTextPlace(double x, double y, double z)
        {
            graphicTextX = x;
            graphicTextY = y;
            graphicTextZ = z;
        }

        public bool TryGetGraphicTextPlacePreview(out double x, out double y, out double z, out string text, out string fontName, out double size, out double angle)
        {
            x = graphicTextX; y = graphicTextY; z = graphicTextZ;
            text = textValueBox != null ? textValueBox.Text : "";
            fontName = "Arial";
            size = SheetPaperTextHeightMm() / 10.0;
            angle = 0;
            return graphicTextPlacing;
        }

        /// <summary>Adds the typed text as a plan (or elevation) graphic text; false when nothing is placed.</summary>
        public bool TryCommitGraphicTextPlace()
        {
            if (!graphicTextPlacing) return false;
            string text = textValueBox != null ? textValueBox.Text : "";
            if (string.IsNullOrEmpty(text)) return false;
            double size = SheetPaperTextHeightMm() / 10.0;
            bool elevation = IsGraphicTextPlaceElevation();
            if (elevation)
            {
                Myglobals.TextObjectNumberE++;
                int i = Myglobals.TextObjectNumberE;
                TextObjectE.EnsureCapacity(i + 1);
                TextObjectE[i] = new TextObjectsE
                {
                    XReal = graphicTextX, YReal = graphicTextY, ZReal = graphicTextZ,
                    Val = text, Size = size, FontName = "Arial", Color = Myglobals.SelectedColorToDraw,
                    InLayer = Myglobals.SelectedLayerToDraw
                };
                MakeTempFilesArchE(true);
                SetIDValuesE();
            }
            else
            {
                Myglobals.TextObjectNumber++;
                int i = Myglobals.TextObjectNumber;
                TextObject.EnsureCapacity(i + 1);
                TextObject[i] = new TextObjects
                {
                    XReal = graphicTextX, YReal = graphicTextY, ZReal = graphicTextZ,
                    Val = text, Size = size, FontName = "Arial", Color = Myglobals.SelectedColorToDraw,
                    InLayer = Myglobals.SelectedLayerToDraw
                };
                MakeTempFilesArch(true);
                SetIDValues();
            }
            graphicTextPlacing = false;
            HideSheetTextEditPanel();
            RefreshView();
            return true;
        }

        public bool CancelGraphicTextPlace()
        {
            if (!graphicTextPlacing) return false;
            graphicTextPlacing = false;
            HideSheetTextEditPanel();
            return true;
        }

        // ---- Graphic property panel ----

        const int GraphicPropertyChoice = 30;

        /// <summary>Shows the properties of the selected plan / elevation graphics, or hides the panel when none is selected.</summary>
        public void ShowGraphicPropertyPanelIfSelection()
        {
            var props = new GraphicSelectionProperties();
            props.Load(this);
            if (props.Count > 0) ShowInPropertyPanel(props, GraphicPropertyChoice);
            else HideGraphicPropertyPanelForCommand();
        }

        public void HideGraphicPropertyPanelForCommand()
        {
            if (Myglobals.PropertyGridchoice == GraphicPropertyChoice) HidePropertyPanel();
        }

        /// <summary>An edit in the graphic property panel: polylines are re-tessellated, history and views follow.</summary>
        public void CommitGraphicPropertyEdit(bool tessellatePoly, int polyId)
        {
            bool elevation = IsElevationGraphicViewActive();
            var shown = propertyGridMain?.SelectedObject as GraphicSelectionProperties;
            if (shown != null) elevation = shown.ElevationSpace;
            if (tessellatePoly && polyId > 0)
                GraphicPolyLineGeom.TessellateToMembers(polyId, elevation);
            GraphicMembershipIndex.NoteChanged();
            if (elevation) { SetIDValuesE(); MakeTempFilesArchE(true); new DROWcls().Renderelev(); }
            else { SetIDValues(); MakeTempFilesArch(true); new DROWcls().Render2d(); }
            try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
        }

        /// <summary>The plan underlay was changed in its property window: the plan views repaint.</summary>
        public void CommitPlanUnderlayFromPropertyGrid()
        {
            Myglobals.TheFileIsChanged = 1;
            new DROWcls().Render2d();
            DocumentViewService.RefreshAllOpenViews();
        }

        // ---- Model viewports of sheets ----

        public void SheetActivatePlanStory(int story)
        {
            if (Myglobals.SelectedStory == story) return;
            Myglobals.SelectedStory = story;
            ForSchemes.EnsurePlanArchLoadedForSelectedStory();
        }

        public void SheetActivateElev(int elevIndex, int gridLineId)
        {
            if (Myglobals.Selectedelev == elevIndex && (gridLineId <= 0 || Myglobals.SelectedelevN == gridLineId)) return;
            Myglobals.Selectedelev = elevIndex;
            if (gridLineId > 0) Myglobals.SelectedelevN = gridLineId;
            ForSchemes.EnsureElevArchLoadedForSelectedElev();
        }

        /// <summary>Model points of the sheets are mapped to plan pixels with the plan camera; a missing zoom gets a default.</summary>
        public void SheetPreparePlanPickCamera()
        {
            if (Myglobals.Zoom2d <= 1e-9) Myglobals.Zoom2d = 10;
        }

        public void SheetPrepareElevPickCamera()
        {
            if (Myglobals.Zoomelev <= 1e-9) Myglobals.Zoomelev = 15;
        }

        static MouseEventArgs PlanArgs(double mx, double my, MouseButtons button)
        {
            int sx = (int)Math.Round(Myglobals.startX2d + mx * Myglobals.Zoom2d);
            int sy = (int)Math.Round(Myglobals.startY2d - my * Myglobals.Zoom2d);
            return new MouseEventArgs(button, 1, sx, sy, 0);
        }

        static MouseEventArgs ElevArgs(double mx, double my, MouseButtons button)
        {
            int sx = (int)Math.Round(Myglobals.startXelev + mx * Myglobals.Zoomelev);
            int sy = (int)Math.Round(Myglobals.startYelev - my * Myglobals.Zoomelev);
            return new MouseEventArgs(button, 1, sx, sy, 0);
        }

        /// <summary>Two-click tools (beam, wall) take model points from a sheet's plan viewport.</summary>
        bool InjectSegmentTool(double mx, double my, double z, bool down)
        {
            if (glDrawTool != GlDrawTool.BeamFrame && glDrawTool != GlDrawTool.ShearWall && glDrawTool != GlDrawTool.ArchWall)
                return false;
            SetGlHover(mx, my, z);
            ApplyDrawLengthAngleConstraintGl();
            if (!down) return true;
            if (Myglobals.drowclick == 0)
            {
                BeginGlSegment(mx, my, z);
                return true;
            }
            if (Math.Sqrt((glHoverX - glStartX) * (glHoverX - glStartX) + (glHoverY - glStartY) * (glHoverY - glStartY)) <= 0.01)
                return true;
            if (glDrawTool == GlDrawTool.BeamFrame) GlFrameDrawCommitBeam(glHoverX, glHoverY, glStartZ);
            else if (glDrawTool == GlDrawTool.ShearWall) GlShearWallDrawCommit(glHoverX, glHoverY, glStartZ);
            else GlArchWallDrawCommitSegment(glHoverX, glHoverY, glStartZ);
            return true;
        }

        public void SheetInjectPlanMouseMove(double mx, double my, MouseButtons button)
        {
            if (InjectSegmentTool(mx, my, CurrentPlanLevel(), false)) return;
            DocumentView_PlanMouseMove(null, PlanArgs(mx, my, button));
        }

        public void SheetInjectPlanMouseDown(double mx, double my, MouseButtons button)
        {
            if (button == MouseButtons.Left && InjectSegmentTool(mx, my, CurrentPlanLevel(), true)) return;
            DocumentView_PlanMouseDown(null, PlanArgs(mx, my, button));
        }

        public void SheetInjectPlanMouseUp(double mx, double my, MouseButtons button)
        {
            if (glDrawTool != GlDrawTool.None) return;
            DocumentView_PlanMouseUp(null, PlanArgs(mx, my, button));
        }

        public void SheetInjectElevMouseMove(double mx, double my, MouseButtons button) { DocumentView_ElevMouseMove(null, ElevArgs(mx, my, button)); }
        public void SheetInjectElevMouseDown(double mx, double my, MouseButtons button) { DocumentView_ElevMouseDown(null, ElevArgs(mx, my, button)); }
        public void SheetInjectElevMouseUp(double mx, double my, MouseButtons button) { DocumentView_ElevMouseUp(null, ElevArgs(mx, my, button)); }

        public bool IsSheetModelDrawActive() { return glDrawTool != GlDrawTool.None && glDrawTool != GlDrawTool.GraphicText; }
        public bool IsSheetModelSelectActive() { return glDrawTool == GlDrawTool.None && !IsSheetGraphicToolActive(); }
        public bool IsSheetModelInteractActive() { return IsSheetModelDrawActive(); }
        public bool IsSheetModelSelectDragActive() { return rubberBandPending && DocumentSelectionRubberBandActive; }

        /// <summary>Rubber band of the model draw in progress (start → pointer), in model coordinates.</summary>
        public bool TryGetSheetRubber(bool elevation, out double x0, out double y0, out double x1, out double y1)
        {
            x0 = glStartX; y0 = glStartY; x1 = glHoverX; y1 = glHoverY;
            if (elevation) { y0 = glStartZ; y1 = glHoverZ; }
            return Myglobals.drowclick == 1 && glDrawTool != GlDrawTool.None && glHasHover;
        }

        /// <summary>Rubber band of the selection drag in progress, in model coordinates.</summary>
        public bool TryGetSheetSelectRubber(bool elevation, out double x0, out double y0, out double x1, out double y1)
        {
            x0 = y0 = x1 = y1 = 0;
            if (!IsSheetModelSelectDragActive()) return false;
            if (elevation)
            {
                double z = Myglobals.Zoomelev;
                if (z <= 1e-12) return false;
                x0 = (rubberStart.X - Myglobals.startXelev) / z; y0 = (Myglobals.startYelev - rubberStart.Y) / z;
                x1 = (rubberEnd.X - Myglobals.startXelev) / z; y1 = (Myglobals.startYelev - rubberEnd.Y) / z;
                return true;
            }
            x0 = GraphicCurveMath.PlanToWorldX(rubberStart.X); y0 = GraphicCurveMath.PlanToWorldY(rubberStart.Y);
            x1 = GraphicCurveMath.PlanToWorldX(rubberEnd.X); y1 = GraphicCurveMath.PlanToWorldY(rubberEnd.Y);
            return true;
        }

        /// <summary>Delete pressed on a sheet's model viewport: the selected model objects are deleted.</summary>
        public void SheetDeleteModelSelection()
        {
            new Form1Modules().DeleteMembers();
            FillSellectedList();
            RefreshView();
        }

        /// <summary>Delete with a sheet tab active removes the selected sheet graphics; false when nothing was removed there.</summary>
        public bool TryDeleteActiveSheetGraphics()
        {
            var active = DocumentViewService.GetFocusedDocumentViewport();
            var sheet = active?.EmbeddedSheetEditor;
            if (sheet == null || sheet.IsDisposed) return false;
            return sheet.DeleteSelectedGraphics();
        }
    }
}
