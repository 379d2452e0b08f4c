/*
 * Ends the mouse gestures on the render picture box and turns double-clicks into designer actions.
 * On mouse-up, one branch is chosen in a fixed priority order: work-plan drag, section-box drag,
 * slab-opening grip, the activating mouse-ups of the grip editors, rectangle or click selection,
 * right-click dialog or menu, and finally orbit or pan drag. Double-click tries a foundation shell
 * first, then a pier, then a stair or a grouped beam or column frame. It selects the element,
 * opens the matching designer and notifies the authoring views. Every hit test here calls
 * PreparePickMatrices with the client size clamped to at least 1 before calling GlPick.TryHit.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO;

public partial class RenderForm : Form
{
    /// <summary>
    /// The else-if chain runs at most one branch, so order decides priority. For example, a left
    /// release during a work-plan drag never reaches rectangle selection.
    /// </summary>
    private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
    {
        // Returns before any flag, capture or cursor is reset, so whatever gesture state exists
        // stays untouched while input is blocked.
        if (IsMutationInputBlocked)
            return;
        if (GlWorkPlan.IsDragging && e.Button == MouseButtons.Left)
        {
            GlWorkPlan.EndDrag();
            pictureBox1.Capture = false;
            MainClass.InteractivePreview = false;
            // Restores the hand cursor in Manipulate mode and the default cursor otherwise.
            // Several branches below repeat this same expression.
            this.Cursor = (navMode == ViewNavMode.Manipulate) ? Cursors.Hand : Cursors.Default;
            callUpdate();
        }
        else if (GlSectionBox.IsDragging && e.Button == MouseButtons.Left)
        {
            GlSectionBox.EndDrag();
            pictureBox1.Capture = false;
            MainClass.InteractivePreview = false;
            this.Cursor = (navMode == ViewNavMode.Manipulate) ? Cursors.Hand : Cursors.Default;
            // Only the section-box branch asks for the orbit pivot to be retargeted after the next
            // paint.
            _retargetOrbitPivotAfterPaint = true;
            callUpdate();
        }
        else if (e.Button == MouseButtons.Left && GlSlabOpeningGrip.TryConsumeMouseUp())
        {
            this.Cursor = (navMode == ViewNavMode.Manipulate) ? Cursors.Hand : Cursors.Default;
            MainClass.InteractivePreview = false;
            callUpdate();
        }
        else if (e.Button == MouseButtons.Left && GlRoofFootprintGrip.TryConsumeActivatingMouseUp())
        {
            // Selection + gizmos already updated in OnMouseDown; do not clear drag or orbit.
            return;
        }
        else if (e.Button == MouseButtons.Left && GlSlabFootprintGrip.TryConsumeActivatingMouseUp())
        {
            // Like the roof-footprint branch, this returns without releasing capture or clearing
            // drag, cursor or preview state.
            return;
        }
        else if (e.Button == MouseButtons.Left && GlStairPathGrip.TryConsumeActivatingMouseUp())
        {
            return;
        }
        else if (e.Button == MouseButtons.Left && GlRailingPathGrip.TryConsumeActivatingMouseUp())
        {
            return;
        }
        else if (e.Button == MouseButtons.Left && GlArchWallBaseGrip.TryConsumeActivatingMouseUp())
        {
            return;
        }
        else if (e.Button == MouseButtons.Left && GlArchOpeningGrip.TryConsumeActivatingMouseUp())
        {
            return;
        }
        else if (selRectActive && e.Button == MouseButtons.Left)
        {
            selRectActive = false;
            pictureBox1.Capture = false;
            this.Cursor = (navMode == ViewNavMode.Manipulate) ? Cursors.Hand : Cursors.Default;
            selRectX1 = e.X;
            selRectY1 = e.Y;
            // A move of 4 pixels or more on either axis counts as a rectangle. For example, a
            // press at (100,100) and a release at (103,102) give deltas of 3 and 2, so this is a
            // click pick. A release at (104,100) gives a rectangle selection.
            bool rectDrag = Math.Abs(selRectX1 - selRectX0) >= 4 || Math.Abs(selRectY1 - selRectY0) >= 4;
            selRectMoved = false;
            MIBEZO.Classes.ViewHosting.DocumentViewService.SuppressSiblingRefreshForSelectionDrag = false;
            MainClass.InteractivePreview = false;
            // The paint timer is stopped before selection runs, and any exception from doing so is
            // ignored.
            try { tmrPaint.Enabled = false; } catch { }
            if (rectDrag)
                TryRectSelect(selRectX0, selRectY0, selRectX1, selRectY1);
            else
                TryPickSelect(selRectX0, selRectY0);
        }
        else if (e.Button == MouseButtons.Right && _rightClickMenuPending)
        {
            // Cleared first so the pending right-click is handled only once.
            _rightClickMenuPending = false;
            // Stops any orbit or pan still running before a dialog or menu opens.
            if (dragActive)
            {
                dragActive = false;
                SetDragOrbit(value: false);
                SetDragPan(value: false);
                pictureBox1.Capture = false;
                MainClass.InteractivePreview = false;
                this.Cursor = (navMode == ViewNavMode.Manipulate) ? Cursors.Hand : Cursors.Default;
            }

            // While the analysis diagram blocks element selection, the options menu is shown
            // without a pick.
            if (GlAnalysisDiagram.BlocksElementSelection)
            {
                ShowEmbeddedOptionsMenu(pictureBox1, e.Location);
                callUpdate();
                WriteEyeVal();
                return;
            }

            // The clamp keeps the pick size non-zero when the client area is empty.
            int pvw = Math.Max(1, pictureBox1.ClientSize.Width);
            int pvh = Math.Max(1, pictureBox1.ClientSize.Height);
            PreparePickMatrices(pvw, pvh);
            GlPick.Hit rightHit;
            bool consumedRight = false;
            // A hit of Kind.None counts as a miss.
            if (GlPick.TryHit(e.X, e.Y, pvw, pvh, out rightHit) && rightHit.Kind != GlPick.Kind.None)
            {
                try
                {
                    MainForm f = MainForm.TryGetMainForm();
                    if (f != null && !f.IsDisposed)
                    {
                        // Windows, doors and railings open their type dialogs, and any other kind
                        // opens the generic properties. Each call reports whether it handled the
                        // click.
                        if (rightHit.Kind == GlPick.Kind.Window)
                            consumedRight = f.TryShowWindowTypeDialog(rightHit.Index);
                        else if (rightHit.Kind == GlPick.Kind.Door)
                            consumedRight = f.TryShowDoorTypeDialog(rightHit.Index);
                        else if (rightHit.Kind == GlPick.Kind.Railing)
                            consumedRight = f.TryShowRailingTypeDialog(rightHit.Index);
                        else
                            consumedRight = f.TryOpenGlHitElementProperties(rightHit);
                    }
                }
                catch { }
            }

            // Shows the options menu whenever no dialog handled the click. This includes a missing
            // or disposed main form, and a call that threw inside the swallowed try.
            if (!consumedRight)
                ShowEmbeddedOptionsMenu(pictureBox1, e.Location);

            callUpdate();
            WriteEyeVal();
        }
        else
        {
            // A release with no drag in progress is ignored.
            if (!dragActive)
            {
                return;
            }

            // Read before SetDragOrbit(false) so that EndOrbitGesture below runs only when this
            // release ends an orbit.
            bool wasOrbitOnMouseUp = dragOrbit;
            dragActive = false;
            SetDragOrbit(value: false);
            SetDragPan(value: false);
            pictureBox1.Capture = false;
            // If a grip editor is still editing after the pan or orbit, preview stays on and the
            // move cursor comes back.
            if (GlArchWallBaseGrip.IsEditing || GlArchOpeningGrip.IsEditing ||
                GlRoofFootprintGrip.IsEditing || GlSlabFootprintGrip.IsEditing ||
                GlStairPathGrip.IsEditing || GlRailingPathGrip.IsEditing)
            {
                MainClass.InteractivePreview = true;
                this.Cursor = Cursors.SizeAll;
            }
            else
            {
                this.Cursor = (navMode == ViewNavMode.Manipulate) ? Cursors.Hand : Cursors.Default;
                MainClass.InteractivePreview = false;
                if (GlAnalysisDiagram.IsActive)
                    MarkZoomActive();
            }
            if (wasOrbitOnMouseUp)
            {
                Camara.EndOrbitGesture();
            }

            callUpdate();
            WriteEyeVal();
        }
    }

    /// <summary>Double-click foundation, pier, stair or grouped frame markup to open the matching designer.</summary>
    private void pictureBox1_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // Ignores everything but left double-clicks, and also returns while input is blocked, a
        // copy, move or opening tool is picking, or a pick number is set.
        if (e.Button != MouseButtons.Left) return;
        if (IsMutationInputBlocked)
            return;
        if ((GlCopyPaste.IsActive || GlElementMove.IsPickingPoints) || GlArchOpeningPlace.IsDrawMode)
            return;
        if (Myglobals.PickNumber != 0) return;
        // Shared double-click handler only when no plan grip editor is active.
        if (GlArchWallBaseGrip.IsEditing || GlArchOpeningGrip.IsEditing ||
            GlRoofFootprintGrip.IsEditing || GlSlabFootprintGrip.IsEditing ||
            GlStairPathGrip.IsEditing || GlRailingPathGrip.IsEditing)
            return;

        // Pier design counts as active when either pier view option equals 1.
        bool pierDesignActive = MIBEZO.ShearWallDesigner.PierViewOptions.SelectByPiers == 1
                                || MIBEZO.ShearWallDesigner.PierViewOptions.UniqueNamesShow == 1;
        // Stair design is active when NotInVeiwST is 0.
        bool stairDesignActive = Myglobals.NotInVeiwST == 0;
        int vw0 = Math.Max(1, pictureBox1.ClientSize.Width);
        int vh0 = Math.Max(1, pictureBox1.ClientSize.Height);
        // Corner ViewCube: never run footing/pier/stair/Jaez/Aamood markup actions.
        if (GlViewCube.HitTest(e.X, e.Y, vw0, vh0))
            return;
        // The foundation check runs before the mode gate below, so it works even when no group,
        // pier or stair mode is on.
        if (Myglobals.NotInVeiwFooting == 0)
        {
            if (TryOpenFoundationDesignerAt(e.X, e.Y, vw0, vh0))
                return;
        }
        // With none of the four modes on, nothing else happens.
        if (Jaez.SelectByJawaez != 1 && Aamood.SelectByAamood != 1 && !pierDesignActive && !stairDesignActive)
            return;

        if (pierDesignActive && TryOpenPierDesignerAt(e.X, e.Y, vw0, vh0))
            return;

        int vw = vw0;
        int vh = vh0;
        PreparePickMatrices(vw, vh);
        GlPick.Hit hit;
        if (!GlPick.TryHit(e.X, e.Y, vw, vh, out hit))
            return;

        // Only frame and stair hits go on, and a hit that matches no branch below does nothing.
        if (hit.Kind != GlPick.Kind.Frame &&
            hit.Kind != GlPick.Kind.Stair)
            return;

        MainForm mf = MainForm.TryGetMainForm();
        if (mf == null || mf.IsDisposed)
            return;

        if (hit.Kind == GlPick.Kind.Stair && stairDesignActive)
        {
            callUpdate();
            mf.OpenStairDesignerTab(hit.Index);
            // BeginInvoke sends the notification after this handler returns. If it throws, the
            // notification runs right away instead.
            try { this.BeginInvoke(NotifyAuthoringViewsSelectionChanged); }
            catch { NotifyAuthoringViewsSelectionChanged(); }
        }
        else if (hit.Kind == GlPick.Kind.Frame && Jaez.SelectByJawaez == 1 && Myglobals.NotInVeiwBeam == 0 && GlSelection.IsJaezGroupFrame(hit.Index))
        {
            // Clears the old selection, then selects the frame and its linked group, and records
            // it as the property target.
            GlSelection.ClearAll();
            StructuralModelAnalysisBridge.SetFrameSelected(hit.Index, 1);
            GlSelection.ApplyLinkedFrameGroupSelection(hit.Index, 1);
            Frame.SelectedforProp = hit.Index;
            // Sets beam-group mode and clears strip mode before the beam detailing tab opens.
            Myglobals.BeamsGroupDesigner = 1;
            Myglobals.ItIsStripDesigner = 0;
            callUpdate();
            mf.OpenBeamDetailingTabForCurrentSelection();
            try { this.BeginInvoke(NotifyAuthoringViewsSelectionChanged); }
            catch { NotifyAuthoringViewsSelectionChanged(); }
        }
        else if (hit.Kind == GlPick.Kind.Frame && Aamood.SelectByAamood == 1 && Myglobals.NotInVeiwColumn == 0 && GlSelection.IsAamoodGroupFrame(hit.Index))
        {
            GlSelection.ClearAll();
            StructuralModelAnalysisBridge.SetFrameSelected(hit.Index, 1);
            GlSelection.ApplyLinkedFrameGroupSelection(hit.Index, 1);
            Frame.SelectedforProp = hit.Index;
            // The column branch sets only the column-group flag.
            Myglobals.ColumnsGroupDesigner = 1;
            callUpdate();
            mf.OpenColumnDetailingTabForCurrentSelection();
            try { this.BeginInvoke(NotifyAuthoringViewsSelectionChanged); }
            catch { NotifyAuthoringViewsSelectionChanged(); }
        }
    }

    /// <summary>Opens the foundation designer for a picked foundation shell and selects that shell.</summary>
    private bool TryOpenFoundationDesignerAt(int mx, int my, int vw, int vh)
    {
        // A shell counts only if it is pickable and is a foundation shell. Any other hit returns
        // false and lets the other designers try.
        PreparePickMatrices(vw, vh);
        GlPick.Hit hit;
        if (!GlPick.TryHit(mx, my, vw, vh, out hit) || hit.Kind != GlPick.Kind.Shell)
            return false;
        if (!GlVisibility.IsShellPickable(hit.Index))
            return false;
        if (!DROWcls.ShellIsFoundationModeling(hit.Index)) return false;

        MainForm mf = MainForm.TryGetMainForm();
        if (mf == null || mf.IsDisposed) return false;
        // If the tab does not open, true is still returned so no other designer acts on this
        // double-click, but the selection stays unchanged.
        if (!mf.OpenFoundationDesignerTab(hit.Index)) return true;

        GlSelection.ClearAll();
        StructuralModelAnalysisBridge.SetShellSelected(hit.Index, 1);
        callUpdate();
        try { this.BeginInvoke(NotifyAuthoringViewsSelectionChanged); }
        catch { NotifyAuthoringViewsSelectionChanged(); }
        return true;
    }

    /// <summary>
    /// Disposes the component container only on an explicit dispose, then runs the base dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
