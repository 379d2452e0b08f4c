using System;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// The OpenGL draw tools' state held by the main window (armed tool, start / hover / end
    /// points, the clicked points in Myglobals.PointX/Y/ZTemp), their commits into the model, and
    /// the in-canvas length / ΔZ boxes that let the user type a length while drawing or dragging
    /// a grip.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>The draw tools of the GL views.</summary>
        public enum GlDrawTool
        {
            None,
            BeamFrame,
            QuickColumn,
            ShellPolygon,
            ShellAtPoint,
            ArchWall,
            ShearWall,
            Stair,
            Roof,
            Railing,
            GraphicText,
            PileFoundation,
            Link,
            Cable
        }

        GlDrawTool glDrawTool = GlDrawTool.None;
        double glStartX, glStartY, glStartZ;
        double glHoverX, glHoverY, glHoverZ;
        bool glHasHover;

        /// <summary>The armed draw tool.</summary>
        public GlDrawTool ActiveGlDrawTool { get { return glDrawTool; } }

        /// <summary>Arms a draw tool of the GL views (the toolbar / menu commands call this).</summary>
        public void ArmGlDrawTool(GlDrawTool tool)
        {
            ResetGlDrawState();
            glDrawTool = tool;
            Myglobals.DrawArcWall = tool == GlDrawTool.ArchWall ? 1 : 0;
            Myglobals.DrawRoofActive = tool == GlDrawTool.Roof ? 1 : 0;
            Myglobals.DrawRailingActive = tool == GlDrawTool.Railing ? 1 : 0;
            SetDocumentCursors(tool == GlDrawTool.None ? Cursors.Default : Cursors.Cross);
            DocumentViewService.NotifyDrawToolActivated();
        }

        void ResetGlDrawState()
        {
            Myglobals.drowclick = 0;
            Myglobals.LineMove3dVisible = 0;
            Myglobals.PointNumbersTemp = 0;
            glHasHover = false;
            HideGlFrameDrawLengthCell();
            EndGlStairDrawDzUi();
        }

        /// <summary>Leaves every draw tool and returns to selection.</summary>
        public void ActivateSelectTool()
        {
            ResetGlDrawState();
            glDrawTool = GlDrawTool.None;
            ClearEditTransform();
            Myglobals.DrawArcWall = 0;
            Myglobals.DrawRoofActive = 0;
            Myglobals.DrawRailingActive = 0;
            Myglobals.DrawSlabOpeningMode = 0;
            Myglobals.DrawWallOpeningMode = 0;
            Myglobals.DrawArchDoorMode = 0;
            Myglobals.DrawArchWindowMode = 0;
            Myglobals.DrawArchOpeningMode = 0;
            PileFoundationPlacement.IsActive = false;
            graphicTextPlacing = false;
            graphicDrawKind = SheetPaperDrawKind.None;
            SetDocumentCursors(Cursors.Default);
            if (Myglobals.PropertyGridchoice == RoofDrawPropertyChoice) HidePropertyPanel();
            try { DocumentViewService.RedrawActivePlanAfterToolModeChange(); } catch { }
        }

        public bool IsGlStructuralFrameDrawActive() { return glDrawTool == GlDrawTool.BeamFrame || glDrawTool == GlDrawTool.QuickColumn; }
        public bool IsGlBeamFrameDrawActive() { return glDrawTool == GlDrawTool.BeamFrame; }
        public bool IsGlQuickColumnDrawActive() { return glDrawTool == GlDrawTool.QuickColumn; }
        public bool IsGlShellDrawToolActive() { return glDrawTool == GlDrawTool.ShellPolygon || glDrawTool == GlDrawTool.ShellAtPoint; }
        public bool IsGlShellPolygonDrawActive() { return glDrawTool == GlDrawTool.ShellPolygon; }
        public bool IsGlShellAtPointDrawActive() { return glDrawTool == GlDrawTool.ShellAtPoint; }
        public bool IsGlArchWallDrawActive() { return glDrawTool == GlDrawTool.ArchWall; }
        public bool IsGlShearWallDrawActive() { return glDrawTool == GlDrawTool.ShearWall; }
        public bool IsGlStairDrawActive() { return glDrawTool == GlDrawTool.Stair; }
        public bool IsGlRoofDrawActive() { return glDrawTool == GlDrawTool.Roof; }
        public bool IsGlRailingDrawActive() { return glDrawTool == GlDrawTool.Railing; }

        /// <summary>The hover point of the armed draw tool, if it has one.</summary>
        bool TryGetActiveGlHover(out double x, out double y, out double z)
        {
            x = glHoverX; y = glHoverY; z = glHoverZ;
            return glDrawTool != GlDrawTool.None && glHasHover;
        }

        void SetGlHover(double x, double y, double z)
        {
            glHoverX = x; glHoverY = y; glHoverZ = z;
            glHasHover = true;
            if (Myglobals.drowclick == 1) Myglobals.LineMove3dVisible = 1;
        }

        void GetGlStart(out double x, out double y, out double z)
        {
            x = glStartX; y = glStartY; z = glStartZ;
        }

        void GetGlHover(out double x, out double y, out double z)
        {
            x = glHoverX; y = glHoverY; z = glHoverZ;
        }

        void BeginGlSegment(double x, double y, double z)
        {
            glStartX = x; glStartY = y; glStartZ = z;
            SetGlHover(x, y, z);
            Myglobals.drowclick = 1;
            Myglobals.LineMove3dVisible = 1;
        }

        // ---- Clicked points (Myglobals.PointX/Y/ZTemp, 1-based) ----

        static void EnsureTempPointCapacity(int n)
        {
            Myglobals.PointXTemp = Grown(Myglobals.PointXTemp, n);
            Myglobals.PointYTemp = Grown(Myglobals.PointYTemp, n);
            Myglobals.PointZTemp = Grown(Myglobals.PointZTemp, n);
        }

        /// <summary>The array itself when index <paramref name="n"/> fits, else a larger copy.</summary>
        static double[] Grown(double[] a, int n)
        {
            if (a != null && a.Length > n) return a;
            var b = new double[Math.Max(64, n * 2)];
            if (a != null) Array.Copy(a, b, a.Length);
            return b;
        }

        static void BeginTempPoints(double x, double y, double z)
        {
            Myglobals.PointNumbersTemp = 0;
            AppendTempPoint(x, y, z);
            Myglobals.drowclick = 1;
            Myglobals.LineMove3dVisible = 1;
        }

        static void AppendTempPoint(double x, double y, double z)
        {
            int n = Myglobals.PointNumbersTemp + 1;
            EnsureTempPointCapacity(n);
            Myglobals.PointXTemp[n] = x;
            Myglobals.PointYTemp[n] = y;
            Myglobals.PointZTemp[n] = z;
            Myglobals.PointNumbersTemp = n;
        }

        static void SetTempQuad(double x1, double y1, double x2, double y2, double zBottom, double zTop)
        {
            Myglobals.PointNumbersTemp = 0;
            // Corners 1/4 at the start, 2/3 at the end; 1-2 along the bottom, 3-4 along the top.
            AppendTempPoint(x1, y1, zBottom);
            AppendTempPoint(x2, y2, zBottom);
            AppendTempPoint(x2, y2, zTop);
            AppendTempPoint(x1, y1, zTop);
        }

        // ---- Frames ----

        /// <summary>
        /// The section a drawing tool takes: the chosen one, or the first defined one when the index
        /// is out of range (none chosen yet, or one of a cleared model), 0 while none is defined.
        /// </summary>
        static int SectionToDraw(int selectedToDraw, int number)
        {
            return selectedToDraw < 1 || selectedToDraw > number ? (number > 0 ? 1 : 0) : selectedToDraw;
        }

        /// <summary>
        /// True while an analysis is shown or the structure is blocked: the structural draw tools
        /// then place nothing, as the pile and opening tools do, until Analyze > Unlock Model.
        /// </summary>
        static bool StructureLocked()
        {
            return Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0;
        }

        public void GlFrameDrawGetStart(out double x, out double y, out double z) { GetGlStart(out x, out y, out z); }
        public void GlFrameDrawGetEnd(out double x, out double y, out double z) { GetGlHover(out x, out y, out z); }
        public void GlFrameDrawSetHover(double x, double y, double z) { SetGlHover(x, y, z); }
        public void GlFrameDrawBeginChain(double x, double y, double z) { BeginGlSegment(x, y, z); }

        /// <summary>Adds a beam from the chain start to the point; the chain goes on from there.</summary>
        public void GlFrameDrawCommitBeam(double x, double y, double z)
        {
            if (StructureLocked()) return;
            AmsDraw.addbeams00(0, 0, glStartX, glStartY, glStartZ, x, y, z, SectionToDraw(Section.SelectedToDraw, Section.Number), Myglobals.RotateAngelDraw, 0);
            glStartX = x; glStartY = y; glStartZ = z;
            Myglobals.TheFileIsChanged = 1;
            MakeTempFiles(true);
        }

        /// <summary>Adds a column from the point down to the story level below it.</summary>
        public void GlFrameDrawCommitQuickColumn(double x, double y, double z)
        {
            if (StructureLocked()) return;
            double bottom = z;
            for (int s = StructuralModelAnalysisBridge.GetStoryNumbers(); s >= 0; s--)
            {
                if (StructuralModelAnalysisBridge.GetStoryLevel(s) < z)
                {
                    bottom = StructuralModelAnalysisBridge.GetStoryLevel(s);
                    break;
                }
            }
            if (Math.Abs(z - bottom) <= 0.01) return;
            AmsDraw.addbeams00(0, 0, x, y, bottom, x, y, z, SectionToDraw(Section.SelectedToDraw, Section.Number), Myglobals.RotateAngelDraw, 0);
            Myglobals.TheFileIsChanged = 1;
            MakeTempFiles(true);
        }

        public void GlFrameDrawReset()
        {
            Myglobals.drowclick = 0;
            Myglobals.LineMove3dVisible = 0;
            glHasHover = false;
            HideGlFrameDrawLengthCell();
        }

        /// <summary>
        /// Puts the hover point of the armed tool at the typed length from the segment start
        /// (the direction stays that of the pointer); nothing happens while no length is typed.
        /// </summary>
        public void ApplyDrawLengthAngleConstraintGl()
        {
            double len;
            if (!TryGetTypedLength(out len)) return;
            double ax, ay, az;
            if (glDrawTool == GlDrawTool.Stair || glDrawTool == GlDrawTool.Roof || glDrawTool == GlDrawTool.Railing || glDrawTool == GlDrawTool.ShellPolygon)
            {
                int n = Myglobals.PointNumbersTemp;
                if (n < 1) return;
                ax = Myglobals.PointXTemp[n]; ay = Myglobals.PointYTemp[n]; az = Myglobals.PointZTemp[n];
            }
            else
            {
                if (Myglobals.drowclick != 1) return;
                GetGlStart(out ax, out ay, out az);
            }
            double dx = glHoverX - ax, dy = glHoverY - ay, dz = glHoverZ - az;
            bool horizontal = glDrawTool == GlDrawTool.ShearWall || glDrawTool == GlDrawTool.ArchWall;
            if (horizontal) dz = 0;
            double cur = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (cur < 1e-9) return;
            double k = len / cur;
            glHoverX = ax + dx * k;
            glHoverY = ay + dy * k;
            if (!horizontal) glHoverZ = az + dz * k;
        }

        // ---- Shells ----

        /// <summary>The slab and wall sections addshells gives the shells the tools draw.</summary>
        static void ShellSectionsToDraw()
        {
            Slab.SelectedToDraw = SectionToDraw(Slab.SelectedToDraw, Slab.Number);
            Wall.SelectedToDraw = SectionToDraw(Wall.SelectedToDraw, Wall.Number);
        }

        public void GlShellDrawSetHover(double x, double y, double z) { SetGlHover(x, y, z); }
        public void GlShellDrawGetHover(out double x, out double y, out double z) { GetGlHover(out x, out y, out z); }
        public void GlShellDrawBeginPoint(double x, double y, double z) { BeginTempPoints(x, y, z); SetGlHover(x, y, z); }
        public void GlShellDrawAppendPoint(double x, double y, double z) { AppendTempPoint(x, y, z); }

        /// <summary>Adds the clicked outline as a shell (slab or wall by its geometry) and starts a new outline.</summary>
        public void GlShellDrawCommitPolygon()
        {
            if (Myglobals.PointNumbersTemp >= 3 && !StructureLocked())
            {
                ShellSectionsToDraw();
                AmsDraw.addshells(0, 0, 0, Myglobals.RotateAngelDrawS);
                CopyDrawnToAllStories(0);
                Myglobals.TheFileIsChanged = 1;
                MakeTempFiles(true);
            }
            GlShellDrawReset();
        }

        /// <summary>
        /// Adds a slab over the smallest closed outline of frames around the point on its story
        /// level (the outline is taken from the frames whose joints lie on that level).
        /// </summary>
        public void GlShellDrawCommitAtPoint(double x, double y, double z)
        {
            if (StructureLocked()) return;
            double[] px, py;
            if (!ShellAtPointOutline.TryFind(x, y, z, out px, out py)) return;
            Myglobals.PointNumbersTemp = 0;
            for (int i = 0; i < px.Length; i++) AppendTempPoint(px[i], py[i], z);
            ShellSectionsToDraw();
            AmsDraw.addshells(0, 0, 0, Myglobals.RotateAngelDrawS);
            CopyDrawnToAllStories(0);
            Myglobals.PointNumbersTemp = 0;
            Myglobals.TheFileIsChanged = 1;
            MakeTempFiles(true);
        }

        public void GlShellDrawReset()
        {
            Myglobals.drowclick = 0;
            Myglobals.PointNumbersTemp = 0;
            Myglobals.LineMove3dVisible = 0;
            HideGlFrameDrawLengthCell();
        }

        // ---- Architectural walls ----

        public void GlArchWallDrawSetHover(double x, double y, double z) { SetGlHover(x, y, z); }
        public void GlArchWallDrawGetStart(out double x, out double y, out double z) { GetGlStart(out x, out y, out z); }

        public void GlArchWallDrawBeginPoint(double x, double y, double z)
        {
            BeginGlSegment(x, y, z);
            GlArchWallBaseGrip.BeginDrawSegment(x, y, z);
        }

        /// <summary>Adds a wall from the start to the point, one story high; the next wall starts at the point.</summary>
        public void GlArchWallDrawCommitSegment(double x, double y, double z)
        {
            double top;
            TryGetGlArchWallDrawTopZ(glStartZ, out top);
            SetTempQuad(glStartX, glStartY, x, y, glStartZ, top);
            ArchWallS.SelectedToDraw = SectionToDraw(ArchWallS.SelectedToDraw, ArchWallS.Number);
            AmsDraw.addArchWall(0, true);
            CopyDrawnToAllStories(1);
            Myglobals.PointNumbersTemp = 0;
            Myglobals.TheFileIsChanged = 1;
            MakeTempFilesIfNotYetThisTurn(true);
            glStartX = x; glStartY = y;
            GlArchWallBaseGrip.BeginDrawSegment(x, y, glStartZ);
        }

        public void GlArchWallDrawReset()
        {
            Myglobals.drowclick = 0;
            Myglobals.LineMove3dVisible = 0;
            Myglobals.PointNumbersTemp = 0;
            glHasHover = false;
            HideGlFrameDrawLengthCell();
        }

        /// <summary>Top of a wall drawn from <paramref name="baseZ"/>: the next story level above it.</summary>
        public bool TryGetGlArchWallDrawTopZ(double baseZ, out double topZ)
        {
            int n = StructuralModelAnalysisBridge.GetStoryNumbers();
            for (int s = 0; s <= n; s++)
            {
                double level = StructuralModelAnalysisBridge.GetStoryLevel(s);
                if (level > baseZ + 0.01)
                {
                    topZ = level;
                    return true;
                }
            }
            topZ = baseZ + 3.0;
            return false;
        }

        // ---- Shear walls ----

        public void GlShearWallDrawSetHover(double x, double y, double z) { SetGlHover(x, y, z); }
        public void GlShearWallDrawGetHover(out double x, out double y, out double z) { GetGlHover(out x, out y, out z); }
        public void GlShearWallDrawGetStart(out double x, out double y, out double z) { GetGlStart(out x, out y, out z); }
        public void GlShearWallDrawBeginPoint(double x, double y, double z) { BeginGlSegment(x, y, z); }

        /// <summary>Bottom of a shear wall whose top is at <paramref name="topZ"/>: the story level below.</summary>
        public double GlShearWallResolveBottomZ(double topZ)
        {
            for (int s = StructuralModelAnalysisBridge.GetStoryNumbers(); s >= 0; s--)
            {
                double level = StructuralModelAnalysisBridge.GetStoryLevel(s);
                if (level < topZ - 0.01) return level;
            }
            return topZ;
        }

        /// <summary>Adds a wall shell from the start to the point, from the story level down to the one below.</summary>
        public void GlShearWallDrawCommit(double x, double y, double topZ)
        {
            double bottom = GlShearWallResolveBottomZ(topZ);
            if (Math.Abs(topZ - bottom) > 0.01 && !StructureLocked())
            {
                SetTempQuad(glStartX, glStartY, x, y, bottom, topZ);
                ShellSectionsToDraw();
                AmsDraw.addshells(0, 0, 0, Myglobals.RotateAngelDrawS);
                Myglobals.PointNumbersTemp = 0;
                Myglobals.TheFileIsChanged = 1;
                MakeTempFiles(true);
            }
            // The next wall starts where this one ended.
            glStartX = x; glStartY = y; glStartZ = topZ;
        }

        public void GlShearWallDrawReset()
        {
            Myglobals.drowclick = 0;
            Myglobals.LineMove3dVisible = 0;
            glHasHover = false;
            HideGlFrameDrawLengthCell();
        }

        // ---- Stairs ----

        public void GlStairDrawSetHover(double x, double y, double z) { SetGlHover(x, y, z); }
        public void GlStairDrawGetHover(out double x, out double y, out double z) { GetGlHover(out x, out y, out z); }
        public void GlStairDrawBeginPoint(double x, double y, double z) { BeginTempPoints(x, y, z); SetGlHover(x, y, z); }
        public void GlStairDrawAppendPoint(double x, double y, double z) { AppendTempPoint(x, y, z); }

        public void GlStairDrawReset()
        {
            Myglobals.drowclick = 0;
            Myglobals.PointNumbersTemp = 0;
            Myglobals.LineMove3dVisible = 0;
            HideGlFrameDrawLengthCell();
            EndGlStairDrawDzUi();
        }

        /// <summary>
        /// Adds a stair along the clicked points with the stair section, width and step count
        /// chosen for drawing; false when fewer than two points were clicked.
        /// </summary>
        public bool TryCommitGlStairFromTempPoints()
        {
            int n = Myglobals.PointNumbersTemp;
            if (n < 2) return false;
            double run = 0;
            for (int i = 1; i < n; i++)
            {
                double dx = Myglobals.PointXTemp[i + 1] - Myglobals.PointXTemp[i];
                double dy = Myglobals.PointYTemp[i + 1] - Myglobals.PointYTemp[i];
                run += Math.Sqrt(dx * dx + dy * dy);
            }
            double rise = Math.Abs(Myglobals.PointZTemp[n] - Myglobals.PointZTemp[1]);
            if (run <= 0.01) return false;
            int steps = StairSection.StepNumberToDraw > 0 ? StairSection.StepNumberToDraw : Math.Max(1, (int)Math.Round(rise / 0.17));
            double width = StairSection.WidthToDraw > 0 ? StairSection.WidthToDraw : 1.2;
            Myglobals.forLoadnewStairForm = 0;
            StairSection.SelectedToDraw = SectionToDraw(StairSection.SelectedToDraw, StairSection.Number);
            AmsDraw.addStair(0, StairSection.SelectedToDraw, width, rise, steps, rise / steps, run / steps);
            CopyDrawnToAllStories(2);
            Myglobals.TheFileIsChanged = 1;
            MakeTempFiles(true);
            return true;
        }

        // ---- Roofs ----

        public void GlRoofDrawSetHover(double x, double y, double z) { SetGlHover(x, y, z); }
        public void GlRoofDrawGetHover(out double x, out double y, out double z) { GetGlHover(out x, out y, out z); }
        public void GlRoofDrawBeginPoint(double x, double y, double z) { BeginTempPoints(x, y, z); SetGlHover(x, y, z); }
        public void GlRoofDrawAppendPoint(double x, double y, double z) { AppendTempPoint(x, y, z); }

        /// <summary>Adds a roof over the clicked footprint with the slope chosen for drawing.</summary>
        public void GlRoofDrawCommitPolygon()
        {
            if (Myglobals.PointNumbersTemp >= 3)
            {
                AmsDraw.addRoof(Myglobals.RoofDrawSlopeDegrees);
                Myglobals.TheFileIsChanged = 1;
                MakeTempFiles(true);
            }
            GlRoofDrawReset();
        }

        public void GlRoofDrawReset()
        {
            Myglobals.drowclick = 0;
            Myglobals.PointNumbersTemp = 0;
            Myglobals.LineMove3dVisible = 0;
            HideGlFrameDrawLengthCell();
        }

        // ---- Railings ----

        public void GlRailingDrawSetHover(double x, double y, double z) { SetGlHover(x, y, z); }
        public void GlRailingDrawBeginPoint(double x, double y, double z) { BeginTempPoints(x, y, z); SetGlHover(x, y, z); }
        public void GlRailingDrawAppendPoint(double x, double y, double z) { AppendTempPoint(x, y, z); }

        public void GlRailingDrawReset()
        {
            GlRailingDrawResetKeepTool();
            Myglobals.DrawRailingActive = 0;
        }

        /// <summary>Drops the clicked path; the railing tool stays armed for the next path.</summary>
        public void GlRailingDrawResetKeepTool()
        {
            Myglobals.drowclick = 0;
            Myglobals.PointNumbersTemp = 0;
            Myglobals.LineMove3dVisible = 0;
            HideGlFrameDrawLengthCell();
        }

        /// <summary>Story whose level is at or just below <paramref name="z"/>.</summary>
        public int ResolveStoryForZPublic(double z)
        {
            int n = StructuralModelAnalysisBridge.GetStoryNumbers();
            int story = 0;
            for (int s = 0; s <= n; s++)
            {
                if (StructuralModelAnalysisBridge.GetStoryLevel(s) <= z + 0.01) story = s;
            }
            return story;
        }

        // ---- Other tools ----

        /// <summary>Leaves pile drawing; with <paramref name="toSelect"/> the selection tool is armed.</summary>
        public void CancelDrawPileFoundation(bool toSelect)
        {
            PileFoundationPlacement.IsActive = false;
            Myglobals.drowclick = 0;
            if (glDrawTool == GlDrawTool.PileFoundation) glDrawTool = GlDrawTool.None;
            if (toSelect) ActivateSelectTool();
        }

        /// <summary>Ends a copy / paste in progress and returns to selection.</summary>
        public void CancelStructuralCopyPaste()
        {
            Classes.StructuralCopyPaste.Cancel();
            RefreshCopyPasteOverlay();
            ActivateSelectTool();
        }

        /// <summary>
        /// After a move was committed the move tool ends: selection, views refreshed. The commit
        /// wrote the undo step, so the refresh writes none.
        /// </summary>
        public void FinishMoveToolAfterCommit()
        {
            GlElementMove.ResetPointPicking();
            Myglobals.MoveElements = 0;
            ActivateSelectTool();
            FillSellectedList();
            RenderForm.ScheduleDeferredGdiViewsRefreshOnly();
        }

        /// <summary>Checked state of the cable draw tool.</summary>
        public void SetCableDrawChecked(bool on)
        {
            if (on) { ResetGlDrawState(); glDrawTool = GlDrawTool.Cable; }
            else if (glDrawTool == GlDrawTool.Cable) glDrawTool = GlDrawTool.None;
        }

        /// <summary>Checked state of the link draw tool.</summary>
        public void SetLinkDrawChecked(bool on)
        {
            if (on) { ResetGlDrawState(); glDrawTool = GlDrawTool.Link; }
            else if (glDrawTool == GlDrawTool.Link) glDrawTool = GlDrawTool.None;
        }

        /// <summary>The slab-opening tool ended; the tool state goes back to selection.</summary>
        public void SyncSlabOpeningToolbarCheck()
        {
            if (Myglobals.DrawSlabOpeningMode == 0 && glDrawTool == GlDrawTool.None)
                SetDocumentCursors(Cursors.Default);
        }

        // ---- Plan grips ----

        int planGripKind, planGripOwner, planGripVertex;

        /// <summary>Marks the grip being dragged in plan (kind 1 arch wall end, 2 roof vertex, 3 railing vertex); 0 clears it.</summary>
        public void SetPlanGripHot(int kind, int owner, int vertex)
        {
            planGripKind = kind;
            planGripOwner = owner;
            planGripVertex = vertex;
        }

        public bool IsArchWallLengthGripEndActive(int wall, int end) { return planGripKind == 1 && planGripOwner == wall && planGripVertex == end; }
        public bool IsRoofFootprintGripVertexActive(int roof, int vertex) { return planGripKind == 2 && planGripOwner == roof && planGripVertex == vertex; }
        public bool IsRailingPathGripVertexActive(int railing, int vertex) { return planGripKind == 3 && planGripOwner == railing && planGripVertex == vertex; }

        /// <summary>Wall-end grips show in plan while grip editing is on and no draw tool is armed.</summary>
        public bool ShouldDrawPlanArchWallLengthGrips(int wall)
        {
            return toolStripButton59 != null && toolStripButton59.Checked && glDrawTool == GlDrawTool.None && wall >= 1;
        }

        // ---- In-canvas length / ΔZ boxes ----

        bool lengthBoxEdited;
        bool dzBoxEdited;
        bool lengthBoxWired;

        void WireLengthBoxes()
        {
            if (lengthBoxWired || LengthInputBoxForGlGrip == null) return;
            lengthBoxWired = true;
            LengthInputBoxForGlGrip.KeyPress += (s, e) => lengthBoxEdited = true;
            LengthInputBoxForGlGrip.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete) lengthBoxEdited = true;
                if (e.KeyCode == Keys.Escape) { lengthBoxEdited = false; e.SuppressKeyPress = true; }
            };
            StairDzInputBoxForGl.KeyPress += (s, e) => dzBoxEdited = true;
            StairDzInputBoxForGl.TextChanged += (s, e) =>
            {
                double dz;
                if (dzBoxEdited && TryParseLength(StairDzInputBoxForGl.Text, out dz))
                    GlStairDraw.SetRelativeDz(dz, true);
            };
        }

        static bool TryParseLength(string text, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>The length the user typed into the visible length box.</summary>
        bool TryGetTypedLength(out double len)
        {
            len = 0;
            var tb = LengthInputBoxForGlGrip;
            if (tb == null || tb.IsDisposed || !tb.Visible || !lengthBoxEdited) return false;
            return TryParseLength(tb.Text, out len) && len > 1e-6;
        }

        /// <summary>Hosts <paramref name="box"/> on <paramref name="host"/> at (x, y) and shows the value unless the user typed one.</summary>
        void ShowLengthBox(TextBox box, Control host, int x, int y, double value, bool edited)
        {
            if (box == null || host == null || host.IsDisposed) return;
            WireLengthBoxes();
            if (!ReferenceEquals(box.Parent, host))
            {
                box.Parent?.Controls.Remove(box);
                host.Controls.Add(box);
            }
            box.Location = new System.Drawing.Point(x, y);
            if (!edited)
                box.Text = Math.Round(value, 3).ToString(CultureInfo.CurrentCulture);
            box.Visible = true;
            box.BringToFront();
        }

        static void HideLengthBox(TextBox box)
        {
            if (box == null || box.IsDisposed) return;
            box.Visible = false;
        }

        public void SyncGlFrameDrawLengthUi(RenderForm host, int x, int y, double length) { ShowLengthBox(LengthInputBoxForGlGrip, host, x, y, length, lengthBoxEdited); }
        public void SyncGlShellDrawLengthUi(RenderForm host, int x, int y, double length) { ShowLengthBox(LengthInputBoxForGlGrip, host, x, y, length, lengthBoxEdited); }
        public void SyncGlStairDrawLengthUi(RenderForm host, int x, int y, double length) { ShowLengthBox(LengthInputBoxForGlGrip, host, x, y, length, lengthBoxEdited); }
        public void SyncGlRoofDrawLengthUi(RenderForm host, int x, int y, double length) { ShowLengthBox(LengthInputBoxForGlGrip, host, x, y, length, lengthBoxEdited); }
        public void SyncGlRoofGripLengthUi(RenderForm host, int x, int y, double length) { ShowLengthBox(LengthInputBoxForGlGrip, host, x, y, length, lengthBoxEdited); }
        public void SyncGlArchWallGripLengthUi(RenderForm host, int x, int y, double length) { ShowLengthBox(LengthInputBoxForGlGrip, host, x, y, length, lengthBoxEdited); }

        /// <summary>Shows the ΔZ box of the stair tool under the length box (or at the given point when that is hidden).</summary>
        public void SyncGlStairDrawDzUi(RenderForm host, int x, int y, double dz)
        {
            var len = LengthInputBoxForGlGrip;
            if (len != null && len.Visible && ReferenceEquals(len.Parent, host))
            {
                x = len.Left;
                y = len.Bottom + 2;
            }
            ShowLengthBox(StairDzInputBoxForGl, host, x, y, dz, dzBoxEdited);
        }

        public void HideGlFrameDrawLengthCell()
        {
            HideLengthBox(LengthInputBoxForGlGrip);
            lengthBoxEdited = false;
        }

        public void EndGlStairDrawDzUi()
        {
            HideLengthBox(StairDzInputBoxForGl);
            dzBoxEdited = false;
        }

        /// <summary>Tab between the stair length and ΔZ boxes; false when they are not both shown.</summary>
        public bool TryCycleGlStairDrawInputFocus(bool backwards)
        {
            var len = LengthInputBoxForGlGrip;
            var dz = StairDzInputBoxForGl;
            if (len == null || dz == null || !len.Visible || !dz.Visible) return false;
            TextBox next = len.Focused ? dz : len;
            if (backwards) next = dz.Focused ? len : dz;
            next.Focus();
            next.SelectAll();
            return true;
        }

        /// <summary>Gives the keyboard to the stair length box so typing goes there at once.</summary>
        public void ForceFocusStairLengthInputNow()
        {
            var len = LengthInputBoxForGlGrip;
            if (len == null || !len.Visible) return;
            len.Focus();
            len.SelectAll();
        }

        public void BeginGlArchWallGripLengthUi(double initialLength)
        {
            lengthBoxEdited = false;
            if (LengthInputBoxForGlGrip != null)
                LengthInputBoxForGlGrip.Text = Math.Round(initialLength, 3).ToString(CultureInfo.CurrentCulture);
        }

        public void EndGlArchWallGripLengthUi() { HideGlFrameDrawLengthCell(); }

        public void BeginGlRoofGripLengthUi(double initialLength) { BeginGlArchWallGripLengthUi(initialLength); }

        public void EndGlRoofGripLengthUi() { HideGlFrameDrawLengthCell(); }

        public void EndGlArchOpeningPlaceLengthUi() { HideGlFrameDrawLengthCell(); }

        /// <summary>Hides the offset box of an arch opening being placed.</summary>
        public void HideArchOpeningOffsetEditor() { HideGlFrameDrawLengthCell(); }

        /// <summary>The offset typed for the opening being placed.</summary>
        public bool TryGetGlOpeningPlaceTypedOffset(out double offset)
        {
            offset = 0;
            var tb = LengthInputBoxForGlGrip;
            if (tb == null || tb.IsDisposed || !tb.Visible || !lengthBoxEdited) return false;
            return TryParseLength(tb.Text, out offset) && offset >= 0;
        }

        /// <summary>Moves the dragged wall end (x, y) to the typed length from the fixed end (fx, fy).</summary>
        public void ApplyGlArchWallGripLengthAngle(double fx, double fy, ref double x, ref double y)
        {
            ApplyTypedLengthFrom(fx, fy, ref x, ref y);
        }

        /// <summary>Moves the dragged roof / slab vertex to the typed length from the fixed vertex.</summary>
        public void ApplyGlRoofGripLengthAngle(double fx, double fy, ref double x, ref double y)
        {
            ApplyTypedLengthFrom(fx, fy, ref x, ref y);
        }

        void ApplyTypedLengthFrom(double fx, double fy, ref double x, ref double y)
        {
            double len;
            if (!TryGetTypedLength(out len)) return;
            double dx = x - fx, dy = y - fy;
            double cur = Math.Sqrt(dx * dx + dy * dy);
            if (cur < 1e-9) return;
            x = fx + dx / cur * len;
            y = fy + dy / cur * len;
        }

        /// <summary>
        /// Finds the face of the plan graph of frames on one level that contains a point: the
        /// edge nearest to the right of the point along +X is walked with the smallest left turn
        /// at every joint until the walk closes.
        /// </summary>
        static class ShellAtPointOutline
        {
            public static bool TryFind(double x, double y, double z, out double[] px, out double[] py)
            {
                px = py = null;
                int nf = StructuralModelAnalysisBridge.GetFrameCount();
                var adj = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();
                for (int f = 1; f <= nf; f++)
                {
                    int a = StructuralModelAnalysisBridge.GetFrameFirstJoint(f), b = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                    if (a <= 0 || b <= 0 || a == b) continue;
                    if (Math.Abs(StructuralModelAnalysisBridge.GetZ(a) - z) > 0.01 || Math.Abs(StructuralModelAnalysisBridge.GetZ(b) - z) > 0.01) continue;
                    AddEdge(adj, a, b);
                    AddEdge(adj, b, a);
                }
                // Ray to +X: the nearest crossing edge, oriented so the point lies on its left.
                int startA = 0, startB = 0;
                double best = double.MaxValue;
                foreach (var kv in adj)
                {
                    foreach (int b in kv.Value)
                    {
                        int a = kv.Key;
                        if (a > b) continue;
                        double ax = X(a), ay = Y(a), bx = X(b), by = Y(b);
                        if ((ay > y) == (by > y)) continue;
                        double t = (y - ay) / (by - ay);
                        double cx = ax + t * (bx - ax);
                        if (cx < x || cx - x >= best) continue;
                        best = cx - x;
                        // Walking a→b the point is on the left when the edge goes up (+Y).
                        if (by > ay) { startA = a; startB = b; } else { startA = b; startB = a; }
                    }
                }
                if (startA == 0) return false;
                var loop = new System.Collections.Generic.List<int> { startA };
                int prev = startA, cur = startB;
                for (int guard = 0; guard < 1000; guard++)
                {
                    if (cur == startA) break;
                    loop.Add(cur);
                    int next = NextLeft(adj, prev, cur);
                    if (next == 0) return false;
                    prev = cur;
                    cur = next;
                }
                if (cur != startA || loop.Count < 3) return false;
                px = new double[loop.Count];
                py = new double[loop.Count];
                for (int i = 0; i < loop.Count; i++) { px[i] = X(loop[i]); py[i] = Y(loop[i]); }
                return true;
            }

            static void AddEdge(System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> adj, int a, int b)
            {
                System.Collections.Generic.List<int> list;
                if (!adj.TryGetValue(a, out list)) adj[a] = list = new System.Collections.Generic.List<int>();
                if (!list.Contains(b)) list.Add(b);
            }

            /// <summary>The neighbour of <paramref name="cur"/> reached by the sharpest left turn coming from <paramref name="prev"/>.</summary>
            static int NextLeft(System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> adj, int prev, int cur)
            {
                double inAngle = Math.Atan2(Y(prev) - Y(cur), X(prev) - X(cur));
                int best = 0;
                double bestTurn = double.MaxValue;
                foreach (int n in adj[cur])
                {
                    if (n == prev && adj[cur].Count > 1) continue;
                    double outAngle = Math.Atan2(Y(n) - Y(cur), X(n) - X(cur));
                    // Clockwise angle from the way back to the candidate: the smallest one keeps
                    // the face on the left.
                    double turn = inAngle - outAngle;
                    while (turn <= 0) turn += 2 * Math.PI;
                    while (turn > 2 * Math.PI) turn -= 2 * Math.PI;
                    if (turn < bestTurn) { bestTurn = turn; best = n; }
                }
                return best;
            }

            static double X(int j) { return StructuralModelAnalysisBridge.GetX(j); }
            static double Y(int j) { return StructuralModelAnalysisBridge.GetY(j); }
        }
    }
}
