using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes.View3D;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Document views of the main window: opening and activating view tabs and design-module
    /// tabs, the mouse input of hosted plan / elevation / 3D viewports, overlays and display
    /// options.
    /// </summary>
    public partial class MainForm
    {
        // ---- Opening views ----

        /// <summary>
        /// Opens a new view of <paramref name="kind"/> in the pane the split host picks. Without
        /// document views the view opens in a window of its own.
        /// </summary>
        public ViewportControl OpenDocumentView(ViewKind kind)
        {
            return OpenSessionView(ViewSession.CreateDefault(kind));
        }

        ViewportControl OpenSessionView(ViewSession session)
        {
            if (DocumentSplitHost != null)
            {
                DocumentTabHost host = DocumentSplitHost.PickHostForNewView(session.Kind, false) ?? DocumentSplitHost.LeftHost;
                if (host != null) return host.OpenView(session.Kind, session);
            }
            // Without the split host the viewport is shown in an owned window.
            session.RefreshTitle();
            ViewSessionManager.Shared.Add(session);
            var vp = new ViewportControl { Dock = DockStyle.Fill };
            var window = new Form
            {
                Text = session.Title,
                StartPosition = FormStartPosition.CenterParent,
                Size = new Size(Math.Max(800, Width * 3 / 4), Math.Max(600, Height * 3 / 4))
            };
            vp.Initialize(this, session);
            window.Controls.Add(vp);
            window.FormClosed += (s, e) => ViewSessionManager.Shared.Remove(session);
            window.Show(this);
            ViewSessionManager.Shared.SetActive(session);
            DocumentViewService.NotifyViewportActivated(vp);
            return vp;
        }

        /// <summary>Brings the viewport's tab to the front; false when it is not in a pane.</summary>
        bool SelectDocumentViewport(ViewportControl vp)
        {
            if (vp == null || DocumentSplitHost == null) return false;
            DocumentTabHost host = DocumentSplitHost.HostContaining(vp);
            if (host == null) return false;
            host.SelectViewport(vp);
            return true;
        }

        ViewportControl FindDocumentViewport(Func<ViewSession, bool> match)
        {
            if (DocumentSplitHost == null) return null;
            foreach (var vp in DocumentSplitHost.AllViewports())
                if (vp?.Session != null && match(vp.Session)) return vp;
            return null;
        }

        /// <summary>Activates the rendered 3D view, opening it when none is open.</summary>
        public ViewportControl ActivateOrOpenView3DRendered()
        {
            var vp = DocumentViewService.GetActiveView3DRenderedViewport()
                     ?? FindDocumentViewport(s => s.Kind == ViewKind.View3DRendered);
            if (vp != null && SelectDocumentViewport(vp)) return vp;
            return OpenDocumentView(ViewKind.View3DRendered);
        }

        /// <summary>Activates the plan tab of <paramref name="story"/>, opening one when none shows it.</summary>
        public void ActivateExistingOrOpenPlanStory(int story)
        {
            var vp = FindDocumentViewport(s => s.Kind == ViewKind.Plan && s.SelectedStory == story);
            if (vp != null && SelectDocumentViewport(vp)) return;
            var session = ViewSession.CreateDefault(ViewKind.Plan);
            session.SelectedStory = story;
            OpenSessionView(session);
        }

        /// <summary>Activates the elevation tab of the given elevation / grid line, opening one when none shows it.</summary>
        public void ActivateExistingOrOpenElevation(int elevIndex, int gridLineId)
        {
            var vp = FindDocumentViewport(s => s.Kind == ViewKind.Elev && s.SelectedElev == elevIndex
                                               && (gridLineId <= 0 || s.SelectedElevN == gridLineId));
            if (vp != null && SelectDocumentViewport(vp)) return;
            var session = ViewSession.CreateDefault(ViewKind.Elev);
            session.SelectedElev = elevIndex;
            if (gridLineId > 0) session.SelectedElevN = gridLineId;
            OpenSessionView(session);
        }

        /// <summary>Shows <paramref name="story"/> in the active plan tab, or activates/opens a plan tab for it.</summary>
        public void ActivateOrShowPlanStory(int story)
        {
            var active = DocumentViewService.GetActivePlanViewport();
            if (active == null)
            {
                ActivateExistingOrOpenPlanStory(story);
                return;
            }
            SelectDocumentViewport(active);
            if (Myglobals.SelectedStory == story) return;
            int previous = Myglobals.SelectedStory;
            Myglobals.SelectedStory = story;
            // Story-dependent overlays follow the new story, as in the classic view layout.
            if (Myglobals.DrawDiagram == 11)
                FrameConcreteDesignModel.InsertElements();
            if (Myglobals.DrawJointPlan == 1)
                AmsDraw.BeamsWithPlan();
            ForSchemes forSchemes = new ForSchemes();
            forSchemes.OnForm1Plan(previous);
            // A redraw nested in the switch (e.g. when the departing story's emptied scheme is
            // deleted) puts the tab's old story back into the global.
            Myglobals.SelectedStory = story;
            new DROWcls().RenamePlan();
            DocumentViewService.ApplyPlanStoryChangeAndRefresh();
        }

        /// <summary>Activates the tab of drawing sheet <paramref name="sheetId"/>, opening it when needed.</summary>
        public void OpenSheetDocument(Guid sheetId)
        {
            var vp = FindDocumentViewport(s => s.Kind == ViewKind.Sheet && s.SheetId == sheetId);
            if (vp != null && SelectDocumentViewport(vp)) return;
            var session = ViewSession.CreateDefault(ViewKind.Sheet);
            session.SheetId = sheetId;
            OpenSessionView(session);
        }

        // ---- Design-module tabs ----

        /// <summary>Opens the beam reinforcement detailing of the selected beam.</summary>
        public void OpenBeamDetailingTabForCurrentSelection()
        {
            OpenBeamDetailingTabForJaez(0);
        }

        /// <summary>Opens the beam reinforcement detailing of beam <paramref name="jaez"/> (0: the selected one).</summary>
        public void OpenBeamDetailingTabForJaez(int jaez)
        {
            var vp = FindDocumentViewport(s => s.Kind == ViewKind.BeamDesigner && s.BeamDetailingOnly && jaez > 0 && s.BeamJaezId == jaez);
            if (vp != null && SelectDocumentViewport(vp)) return;
            var session = ViewSession.CreateDefault(ViewKind.BeamDesigner);
            session.BeamDetailingOnly = true;
            session.BeamJaezId = jaez;
            OpenSessionView(session);
        }

        /// <summary>Opens the column reinforcement detailing of the selected column.</summary>
        public void OpenColumnDetailingTabForCurrentSelection()
        {
            OpenColumnDetailingTabForAamood(0);
        }

        /// <summary>Opens the column reinforcement detailing of column <paramref name="aamood"/> (0: the selected one).</summary>
        public void OpenColumnDetailingTabForAamood(int aamood)
        {
            var vp = FindDocumentViewport(s => s.Kind == ViewKind.ColumnDesigner && s.ColumnDetailingOnly && aamood > 0 && s.ColumnAamoodId == aamood);
            if (vp != null && SelectDocumentViewport(vp)) return;
            var session = ViewSession.CreateDefault(ViewKind.ColumnDesigner);
            session.ColumnDetailingOnly = true;
            session.ColumnAamoodId = aamood;
            OpenSessionView(session);
        }

        /// <summary>Opens the footing designer of footing shell <paramref name="shellIndex"/>; false when there is no such shell.</summary>
        public bool OpenFoundationDesignerTab(int shellIndex)
        {
            if (shellIndex < 1 || shellIndex > StructuralModelAnalysisBridge.GetShellCount()) return false;
            var vp = FindDocumentViewport(s => s.Kind == ViewKind.FoundationDesigner && s.FootingShellIndex == shellIndex);
            if (vp != null && SelectDocumentViewport(vp)) return true;
            var session = ViewSession.CreateDefault(ViewKind.FoundationDesigner);
            session.FootingShellIndex = shellIndex;
            return OpenSessionView(session) != null;
        }

        /// <summary>Opens the shear-wall designer of pier <paramref name="pier"/>.</summary>
        public void OpenShearWallDesignerTab(string pier)
        {
            var vp = FindDocumentViewport(s => s.Kind == ViewKind.ShearWallDesigner && s.ShearWallPier == pier);
            if (vp != null && SelectDocumentViewport(vp)) return;
            var session = ViewSession.CreateDefault(ViewKind.ShearWallDesigner);
            session.ShearWallPier = pier;
            OpenSessionView(session);
        }

        /// <summary>Opens the pier designer of pier <paramref name="pier"/>.</summary>
        public void OpenShearWallPierTab(string pier)
        {
            var vp = FindDocumentViewport(s => s.Kind == ViewKind.ShearWallPier && s.ShearWallPier == pier);
            if (vp != null && SelectDocumentViewport(vp)) return;
            var session = ViewSession.CreateDefault(ViewKind.ShearWallPier);
            session.ShearWallPier = pier;
            OpenSessionView(session);
        }

        /// <summary>Opens the stair designer of stair <paramref name="stairIndex"/>.</summary>
        public void OpenStairDesignerTab(int stairIndex)
        {
            // The stair designer loads the stair chosen for properties.
            if (stairIndex >= 1) Stair.SelectedforProp = stairIndex;
            var vp = FindDocumentViewport(s => s.Kind == ViewKind.StairDesigner && s.StairIndex == stairIndex);
            if (vp != null && SelectDocumentViewport(vp)) return;
            var session = ViewSession.CreateDefault(ViewKind.StairDesigner);
            session.StairIndex = stairIndex;
            OpenSessionView(session);
        }

        // ---- Layout ----

        /// <summary>Panes were split, joined or resized: the bitmaps follow and the views repaint.</summary>
        public void OnDocumentViewLayoutChanged()
        {
            if (DocumentSplitHost == null) return;
            DocumentSplitHost.LayoutBitmaps();
            DocumentViewService.RefreshAllOpenViews();
        }

        /// <summary>The 3D view's level-of-detail navigation stops when another tab is activated.</summary>
        public void Abort3dNavigationLodForTabSwitch()
        {
            Myglobals.Rotate3DVeiw = 0;
            Myglobals.MoveVeiw = 0;
            Myglobals.TahreekMaskat3d = 0;
        }

        /// <summary>Hides the in-canvas length boxes when the pointer leaves for another view.</summary>
        public void HideLengthInputCellsOnLeaveDocumentView(ViewKind? previous, ViewKind next)
        {
            if (previous.HasValue && previous.Value == next) return;
            HideLengthBox(LengthInputBoxForGlGrip);
            HideLengthBox(StairDzInputBoxForGl);
        }

        /// <summary>Hides the floating helper boxes of the views after a view choice.</summary>
        public void CloseButtons()
        {
            HideLengthBox(LengthInputBoxForGlGrip);
            HideLengthBox(StairDzInputBoxForGl);
        }

        /// <summary>The hosted viewport under <paramref name="screenPoint"/>, or null.</summary>
        public ViewportControl HitTestDocumentViewportAtScreen(Point screenPoint)
        {
            if (DocumentSplitHost == null) return null;
            foreach (var vp in DocumentSplitHost.AllViewports())
            {
                if (vp == null || vp.IsDisposed || !vp.Visible || !vp.IsHandleCreated) continue;
                Rectangle r = vp.RectangleToScreen(vp.ClientRectangle);
                if (r.Contains(screenPoint)) return vp;
            }
            return null;
        }

        /// <summary>Sets the cursor of every hosted plan / elevation / 3D overlay.</summary>
        public void SetDocumentCursors(Cursor cursor)
        {
            if (DocumentSplitHost != null)
            {
                foreach (var vp in DocumentSplitHost.AllViewports())
                    if (vp?.OverlayBox != null) vp.OverlayBox.Cursor = cursor;
            }
            if (pictureBox3 != null) pictureBox3.Cursor = cursor;
            if (pictureBox4 != null) pictureBox4.Cursor = cursor;
            if (pictureBox6 != null) pictureBox6.Cursor = cursor;
        }

        /// <summary>
        /// Centres a view: 0/2/11 the plan, 1 the elevation, 22/3 the 3D view; the model origin
        /// goes to the middle of the view's bitmap.
        /// </summary>
        public void MakeViewAtCenter(int which)
        {
            switch (which)
            {
                case 1:
                    Myglobals.startXelev = Myglobals.BitampWidthelev / 2;
                    Myglobals.startYelev = Myglobals.BitampHightelev / 2;
                    break;
                case 3:
                case 22:
                    View3DCubeTransition.FitExtents3d(this);
                    break;
                default:
                    Myglobals.startX2d = Myglobals.BitampWidth2d / 2;
                    Myglobals.startY2d = Myglobals.BitampHight2d / 2;
                    break;
            }
        }

        // ---- Display options ----

        int[] extrudedFlagsFromMenus;

        /// <summary>Remembers the extruded-display flags as chosen in the View menu.</summary>
        public void RememberExtrudedDisplayFlags()
        {
            extrudedFlagsFromMenus = new[]
            {
                Myglobals.ExtrudedFrame, Myglobals.ExtrudedShell, Myglobals.ExtrudedArchWall,
                Myglobals.ExtrudedRoof, Myglobals.ExtrudedStair
            };
        }

        /// <summary>
        /// Puts the extruded-display flags back to the View menu's choice (a 3D tab may have
        /// changed them for itself).
        /// </summary>
        public void RestoreExtrudedDisplayFlagsFromMenus()
        {
            if (extrudedFlagsFromMenus == null) RememberExtrudedDisplayFlags();
            Myglobals.ExtrudedFrame = extrudedFlagsFromMenus[0];
            Myglobals.ExtrudedShell = extrudedFlagsFromMenus[1];
            Myglobals.ExtrudedArchWall = extrudedFlagsFromMenus[2];
            Myglobals.ExtrudedRoof = extrudedFlagsFromMenus[3];
            Myglobals.ExtrudedStair = extrudedFlagsFromMenus[4];
        }

        /// <summary>Project explorer docked at the left side.</summary>
        public ProjectExplorerControl projectExplorer;

        /// <summary>Brings the display check boxes of the project explorer in line with the display flags.</summary>
        public void SyncProjectExplorerDisplay()
        {
            projectExplorer?.SyncDisplayChecks();
        }

        /// <summary>Drops the view selection in the project explorer (no view node stays highlighted).</summary>
        public void ClearProjectExplorerViewSelection()
        {
            projectExplorer?.ClearStaleViewSelection();
        }

        // ---- Graphic membership of plan / elevation drawings ----

        GraphicMembershipIndex planGfx, elevGfx;
        int planGfxVersion = -1, elevGfxVersion = -1;

        /// <summary>Owner → member index of the plan graphics, rebuilt when the graphics changed.</summary>
        public GraphicMembershipIndex PlanGfx()
        {
            if (planGfx == null || planGfxVersion != GraphicMembershipIndex.Version)
            {
                planGfx = GraphicMembershipIndex.BuildPlan();
                planGfxVersion = GraphicMembershipIndex.Version;
            }
            return planGfx;
        }

        /// <summary>Owner → member index of the elevation graphics.</summary>
        public GraphicMembershipIndex ElevGfx()
        {
            if (elevGfx == null || elevGfxVersion != GraphicMembershipIndex.Version)
            {
                elevGfx = GraphicMembershipIndex.BuildElev();
                elevGfxVersion = GraphicMembershipIndex.Version;
            }
            return elevGfx;
        }

        /// <summary>True while an elevation view is the active graphic view.</summary>
        public bool IsElevationGraphicViewActive()
        {
            if (DocumentSplitHost != null)
                return DocumentViewService.IsActiveElevView();
            return Myglobals.SelectedPlan == "ELEV";
        }
    }
}
