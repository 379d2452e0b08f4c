/*
 * Routes each mouse move over the 3D picture box to exactly one interaction mode, then tears down
 * or hands over the shared GL host when a render form closes. The move handler tests tool modes in
 * a fixed priority order. Each tool branch handles view-cube hover first, then prepares pick
 * matrices and updates that tool's hover or drag preview, and returns. Only when no tool claims
 * the event does it fall through to idle hover, rubber-band selection and orbit/pan dragging. The
 * closing path and the activation helpers share the view cube's attached host,
 * `Myglobals.GLopened` and the form's `_glContext`, so another open RenderForm can take over when
 * this one goes away.
 */
using MIBEZO.Classes;
using System;
using System.Linq;
using System.Windows.Forms;
using ETABSv1;
using ShadowEngine.OpenGL;

using Newtonsoft.Json;

using Tao.OpenGl;

namespace MIBEZO
{
    public partial class RenderForm : Form
    {
        // ===== pictureBox1_MouseMove =========================================
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            // The scope is disposed on every exit path, including the many early returns below, so
            // whatever Push sets up for this form lasts only for this one event.
            using (GlHostDisplayScope.Push(this))
            {
                // The check comes before any cursor, readout or repaint work, so a blocked form
                // ignores the move entirely.
                if (IsMutationInputBlocked) return;  // no hover/drag-update while a modal is open
                // Clamping to at least 1 means the view cube, picking and coordinate code below
                // never receive a zero width or height, e.g. while the picture box is collapsed.
                int W = Math.Max(1, pictureBox1.ClientSize.Width);
                int H = Math.Max(1, pictureBox1.ClientSize.Height);

                // CAD-style coordinates readout.
                if (!dragActive && !selRectActive)
                    SyncMainFormCursorCoords(e.X, e.Y, W, H, false);

                // From here on each mode branch ends in a return, so the first active mode wins:
                // copy-paste beats move-point picking, which beats point picking, and so on.
                // Editing an arch wall base grip or an arch opening grip blocks most of these
                // branches, which leaves those grips to their own branches further down.
                if (GlCopyPaste.IsActive && !dragActive && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    // A true result from UpdateHover is followed by a repaint, while the HitTest
                    // branch below only sets the cursor and skips the repaint. This pattern
                    // repeats in most tool branches.
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        // The tool's hover preview is cleared so no ghost stays drawn under the
                        // view cube while the pointer is over it.
                        GlCopyPaste.ClearHoverPreview(); callUpdate(); return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlCopyPaste.ClearHoverPreview();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    // In every picking branch the pick matrices are prepared for the current W×H
                    // before TryUpdateHover, so the tool's hover update comes after them.
                    PreparePickMatrices(W, H);
                    GlCopyPaste.TryUpdateHover(e.X, e.Y, W, H);
                    // Copy-paste hover turns the interactive preview flag off, unlike the
                    // grip-drag branches, which turn it on.
                    MainClass.InteractivePreview = false;
                    callUpdate(); return;
                }
                // Move-point picking is checked before the general move branch further down, and
                // its conditions are a subset of that branch's, so a picking move tool is always
                // handled here.
                if (GlElementMove.IsPickingPoints && !dragActive && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlElementMove.ClearHoverPreview(); callUpdate(); return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlElementMove.ClearHoverPreview();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlElementMove.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = false;
                    callUpdate(); return;
                }
                // Unlike the two branches above, point picking also stands aside while a selection
                // rectangle is being dragged.
                if (GlPointPick.IsActive && !dragActive && !selRectActive && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlPointPick.ClearHover(); callUpdate(); return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlPointPick.ClearHover();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlPointPick.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = false;
                    callUpdate();
                    return;
                }
                if (GlElementMove.IsActive && !dragActive && !selRectActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    // The pointer position is handed to the move tool on every move. The cursor is
                    // Cross once `PickNumber` is 1 or more, and Hand otherwise.
                    GlElementMove.SetPointerInView(e.X, e.Y);
                    this.Cursor = Myglobals.PickNumber >= 1
                        ? System.Windows.Forms.Cursors.Cross
                        : System.Windows.Forms.Cursors.Hand;
                    if (!GlElementMove.IsPickingPoints)
                    {
                        // One combined view-cube check here: either hover or a hit switches the
                        // cursor to Hand, and a repaint follows in both cases.
                        if (GlViewCube.UpdateHover(e.X, e.Y, W, H) || GlViewCube.HitTest(e.X, e.Y, W, H))
                            this.Cursor = System.Windows.Forms.Cursors.Hand;
                        callUpdate();
                        return;
                    }
                }
                // A wall opening grip drag has no view-cube handling and keeps the preview flag
                // on. It stands aside when wall-opening draw mode is on, because that branch
                // drives the same grip drag itself.
                if (GlWallOpeningGrip.IsEditing && !dragActive && !GlWallOpeningPlace.IsDrawMode)
                {
                    PreparePickMatrices(W, H);
                    GlWallOpeningGrip.TryUpdateDrag(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = true;
                    callUpdate();
                    return;
                }
                // The slab opening grip mirrors the wall opening grip branch, again deferring to
                // its own draw mode.
                if (GlSlabOpeningGrip.IsEditing && !dragActive && !GlSlabOpeningPlace.IsDrawMode)
                {
                    PreparePickMatrices(W, H);
                    GlSlabOpeningGrip.TryUpdateDrag(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = true;
                    callUpdate();
                    return;
                }

                // Wall-opening draw mode updates the placement hover and, if a grip is also being
                // edited, the grip drag in the same move.
                if (GlWallOpeningPlace.IsDrawMode && !dragActive)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H) || GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlWallOpeningPlace.ClearHoverPreview();
                        callUpdate(); return;
                    }

                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlWallOpeningPlace.TryUpdateHover(e.X, e.Y, W, H);
                    if (GlWallOpeningGrip.IsEditing)
                        GlWallOpeningGrip.TryUpdateDrag(e.X, e.Y, W, H);
                    // The expression reduces to `HasHover || HasFirstCorner || IsEditing`. So with
                    // no hover but a first corner already placed, the preview stays on.
                    MainClass.InteractivePreview = GlWallOpeningPlace.HasHover ||
                        (!GlWallOpeningPlace.HasHover && GlWallOpeningPlace.HasFirstCorner) ||
                        GlWallOpeningGrip.IsEditing;
                    callUpdate(); return;
                }
                // Slab-opening draw mode routes its hover and clearing through GlShellDraw rather
                // than a placement class of its own.
                if (GlSlabOpeningPlace.IsDrawMode && !dragActive)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H) || GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlShellDraw.ClearHoverPreview();
                        callUpdate(); return;
                    }

                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlShellDraw.TryUpdateHover(e.X, e.Y, W, H);
                    if (GlSlabOpeningGrip.IsEditing)
                        GlSlabOpeningGrip.TryUpdateDrag(e.X, e.Y, W, H);
                    // The preview also stays on when `drowclick` equals 1, a condition the frame,
                    // shear wall, shell, stair, railing, roof and wall draw branches share.
                    MainClass.InteractivePreview = GlShellDraw.HasHover ||
                        Myglobals.drowclick == 1 ||
                        GlSlabOpeningGrip.IsEditing;
                    callUpdate(); return;
                }
                // Arch opening placement keeps the preview on only while it has a hover target.
                if (GlArchOpeningPlace.IsDrawMode && !dragActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlArchOpeningPlace.ClearHoverPreview();
                        callUpdate(); return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlArchOpeningPlace.ClearHoverPreview();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlArchOpeningPlace.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = GlArchOpeningPlace.HasHover;
                    callUpdate(); return;
                }
                // Link and cable drawing share one branch. Both hovers are cleared over the view
                // cube, but only one tool is updated per move, with link drawing taking precedence
                // if both draw modes are on.
                if ((GlLinkDraw.IsDrawMode || GlCableDraw.IsDrawMode) && !dragActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlLinkDraw.ClearHover();
                        GlCableDraw.ClearHover();
                        callUpdate(); return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlLinkDraw.ClearHover();
                        GlCableDraw.ClearHover();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    if (GlLinkDraw.IsDrawMode) GlLinkDraw.TryUpdateHover(e.X, e.Y, W, H);
                    else GlCableDraw.TryUpdateHover(e.X, e.Y, W, H);
                    // The preview flag is set unconditionally here, whether or not the hover found
                    // anything.
                    MainClass.InteractivePreview = true;
                    callUpdate();
                    return;
                }
                if (GlPileFoundationDraw.IsDrawMode && !dragActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlPileFoundationDraw.ClearHover();
                        callUpdate(); return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlPileFoundationDraw.ClearHover();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlPileFoundationDraw.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = GlPileFoundationDraw.HasHover;
                    callUpdate();
                    return;
                }
                if (GlFrameDraw.IsDrawMode && !dragActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlFrameDraw.ClearHoverPreview();
                        callUpdate();
                        return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlFrameDraw.ClearHoverPreview();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlFrameDraw.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = GlFrameDraw.HasHover || Myglobals.drowclick == 1;
                    callUpdate();
                    return;
                }
                if (GlShearWallDraw.IsDrawMode && !dragActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlShearWallDraw.ClearHoverPreview();
                        callUpdate();
                        return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlShearWallDraw.ClearHoverPreview();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    // Shear wall drawing is the only draw tool that calls TakeLivePreviewOnOpenGl,
                    // and it does so before its hover update.
                    GlShearWallDraw.TakeLivePreviewOnOpenGl();
                    GlShearWallDraw.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = GlShearWallDraw.HasHover || Myglobals.drowclick == 1;
                    callUpdate();
                    return;
                }
                if (GlShellDraw.IsDrawMode && !dragActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlShellDraw.ClearHoverPreview();
                        callUpdate();
                        return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlShellDraw.ClearHoverPreview();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlShellDraw.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = GlShellDraw.HasHover || Myglobals.drowclick == 1;
                    callUpdate();
                    return;
                }
                if (GlStairDraw.IsDrawMode && !dragActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlStairDraw.ClearHoverPreview();
                        callUpdate();
                        return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlStairDraw.ClearHoverPreview();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlStairDraw.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = GlStairDraw.HasHover || Myglobals.drowclick == 1;
                    callUpdate();
                    return;
                }
                if (GlRailingDraw.IsDrawMode && !dragActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlRailingDraw.ClearHoverPreview();
                        callUpdate();
                        return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlRailingDraw.ClearHoverPreview();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlRailingDraw.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = GlRailingDraw.HasHover || Myglobals.drowclick == 1;
                    callUpdate();
                    return;
                }
                if (GlRoofDraw.IsDrawMode && !dragActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlRoofDraw.ClearHoverPreview();
                        callUpdate();
                        return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlRoofDraw.ClearHoverPreview();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlRoofDraw.TryUpdateHover(e.X, e.Y, W, H);
                    // Roof drawing also keeps the preview while the wall base grip's draw-plane
                    // guides are active.
                    MainClass.InteractivePreview =
                        GlRoofDraw.HasHover || Myglobals.drowclick == 1 || GlArchWallBaseGrip.IsDrawPlaneGuidesActive;
                    callUpdate();
                    return;
                }
                if (GlArchWallDraw.IsDrawMode && !dragActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlArchWallDraw.ClearHoverPreview();
                        callUpdate();
                        return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        GlArchWallDraw.ClearHoverPreview();
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlArchWallDraw.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = GlArchWallDraw.HasHover || Myglobals.drowclick == 1;
                    callUpdate();
                    return;
                }
                // Text placement has no hover preview to clear, so its view-cube branches only
                // change the cursor.
                if (GlGraphicTextDraw.IsPlacing() && !dragActive && !selRectActive
                    && !GlArchWallBaseGrip.IsEditing && !GlArchOpeningGrip.IsEditing)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        callUpdate();
                        return;
                    }
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        return;
                    }
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
                    PreparePickMatrices(W, H);
                    GlGraphicTextDraw.TryUpdateHover(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = false;
                    callUpdate();
                    return;
                }

                // In camera navigation mode only view-cube hover is tracked. The handler returns
                // before the work plane, section box, grips, selection rectangle and orbit/pan
                // code.
                if (navMode == ViewNavMode.Camera)
                {
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                        callUpdate();
                    return;
                }

                // Work plane and section box drags run without a dragActive check and take
                // priority over every grip-editing branch below.
                if (GlWorkPlan.IsDragging)
                {
                    GlWorkPlan.TryDrag(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = true;
                    callUpdate();
                    return;
                }
                if (GlSectionBox.IsDragging)
                {
                    GlSectionBox.TryDrag(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = true;
                    callUpdate();
                    return;
                }
                // In each grip-editing branch, `changed` is captured before HitTest so a repaint
                // over the view cube happens only when its hover actually changed. The grip checks
                // run in order: roof, slab, stair path, railing path, arch opening, wall base.
                if (GlRoofFootprintGrip.IsEditing && !dragActive)
                {
                    bool changed = GlViewCube.UpdateHover(e.X, e.Y, W, H);
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        if (changed) callUpdate();
                        return;
                    }
                    PreparePickMatrices(W, H);
                    GlRoofFootprintGrip.TryUpdatePreview(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = true;
                    // The SizeAll cursor marks that the grip under edit follows the pointer.
                    this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                    callUpdate();
                    return;
                }
                if (GlSlabFootprintGrip.IsEditing && !dragActive)
                {
                    bool changed = GlViewCube.UpdateHover(e.X, e.Y, W, H);
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        if (changed) callUpdate();
                        return;
                    }
                    PreparePickMatrices(W, H);
                    GlSlabFootprintGrip.TryUpdatePreview(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = true;
                    this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                    callUpdate();
                    return;
                }
                if (GlStairPathGrip.IsEditing && !dragActive)
                {
                    bool changed = GlViewCube.UpdateHover(e.X, e.Y, W, H);
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        if (changed) callUpdate();
                        return;
                    }
                    PreparePickMatrices(W, H);
                    GlStairPathGrip.TryUpdatePreview(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = true;
                    this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                    callUpdate();
                    return;
                }
                if (GlRailingPathGrip.IsEditing && !dragActive)
                {
                    bool changed = GlViewCube.UpdateHover(e.X, e.Y, W, H);
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        if (changed) callUpdate();
                        return;
                    }
                    PreparePickMatrices(W, H);
                    GlRailingPathGrip.TryUpdatePreview(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = true;
                    this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                    callUpdate();
                    return;
                }
                // The arch opening and wall base grips are excluded from all draw and pick
                // branches above, so while either is editing, moves reach these two branches
                // instead.
                if (GlArchOpeningGrip.IsEditing && !dragActive)
                {
                    bool changed = GlViewCube.UpdateHover(e.X, e.Y, W, H);
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        if (changed) callUpdate();
                        return;
                    }
                    PreparePickMatrices(W, H);
                    GlArchOpeningGrip.TryUpdatePreview(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = true;
                    this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                    callUpdate();
                    return;
                }
                if (GlArchWallBaseGrip.IsEditing && !dragActive)
                {
                    bool changed = GlViewCube.UpdateHover(e.X, e.Y, W, H);
                    if (GlViewCube.HitTest(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        if (changed) callUpdate();
                        return;
                    }
                    PreparePickMatrices(W, H);
                    GlArchWallBaseGrip.TryUpdatePreview(e.X, e.Y, W, H);
                    MainClass.InteractivePreview = true;
                    this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                    callUpdate();
                    return;
                }

                // Idle hover runs only when no selection rectangle or drag is active and
                // `wheelPreviewTicks` has run down to 0 or below.
                if (!selRectActive && !dragActive && wheelPreviewTicks <= 0)
                {
                    if (GlAnalysisDiagram.IsActive)
                    {
                        // The analysis overlay's hover pick needs current matrices, and it
                        // repaints only when its hover changed.
                        PreparePickMatrices(W, H);
                        if (GlAnalysisDiagramOverlay.UpdateHover(e.X, e.Y, W, H))
                            callUpdate();
                    }

                    // The `||` chain short-circuits: once one grip's UpdateHover returns true, the
                    // later grips are not updated on this move. No grip hover is updated at all
                    // while `SuppressGrips` is set or any draw mode is on.
                    bool gripHover = !GlElementMove.SuppressGrips
                        && !GlArchOpeningPlace.IsDrawMode && !GlFrameDraw.IsDrawMode
                        && !GlShearWallDraw.IsDrawMode && !GlShellDraw.IsDrawMode
                        && !GlStairDraw.IsDrawMode && !GlRailingDraw.IsDrawMode
                        && !GlRoofDraw.IsDrawMode && !GlArchWallDraw.IsDrawMode
                        && !GlPileFoundationDraw.IsDrawMode
                        && (GlArchWallBaseGrip.UpdateHover(e.X, e.Y, W, H)
                         || GlArchOpeningGrip.UpdateHover(e.X, e.Y, W, H)
                         || GlRoofFootprintGrip.UpdateHover(e.X, e.Y, W, H)
                         || GlSlabFootprintGrip.UpdateHover(e.X, e.Y, W, H)
                         || GlStairPathGrip.UpdateHover(e.X, e.Y, W, H)
                         || GlRailingPathGrip.UpdateHover(e.X, e.Y, W, H));

                    // The work plane hover is computed before the section box test. The else-if
                    // pairing then issues at most one repaint for the section box, work plane or
                    // grips combined.
                    bool workPlanHover = GlWorkPlan.Enabled && GlWorkPlan.UpdateHover(e.X, e.Y, W, H);
                    if (GlSectionBox.Enabled && GlSectionBox.UpdateHover(e.X, e.Y, W, H))
                        callUpdate();
                    else if (workPlanHover || gripHover) callUpdate();
                    // The cursor cascade has this priority: view-cube hover, view-cube hit, work
                    // plane edge, section box face, draw modes, grip hover, and finally Hand as
                    // the idle default.
                    if (GlViewCube.UpdateHover(e.X, e.Y, W, H))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                        callUpdate();
                    }
                    else if (GlViewCube.HitTest(e.X, e.Y, W, H))
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                    else if (GlWorkPlan.Enabled && GlWorkPlan.HoverEdge >= 0)
                        this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                    else if (GlSectionBox.Enabled && GlSectionBox.HoverFace >= 0)
                        this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                    else if (GlArchOpeningPlace.IsDrawMode)
                        this.Cursor = System.Windows.Forms.Cursors.Cross;
                    else if (GlFrameDraw.IsDrawMode || GlShearWallDraw.IsDrawMode || GlShellDraw.IsDrawMode
                        || GlStairDraw.IsDrawMode || GlRailingDraw.IsDrawMode || GlRoofDraw.IsDrawMode
                        || GlArchWallDraw.IsDrawMode || GlPileFoundationDraw.IsDrawMode)
                        this.Cursor = System.Windows.Forms.Cursors.Cross;
                    else if (!GlElementMove.SuppressGrips
                        && (GlArchWallBaseGrip.HoverEnd > 0 || GlArchOpeningGrip.HoverGrip
                         || GlRoofFootprintGrip.HoverGrip
                         || GlSlabFootprintGrip.HoverGrip || GlStairPathGrip.HoverGrip
                         || GlRailingPathGrip.HoverGrip))
                        this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                    else if (!selRectActive)
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                }

                // ---------- Selection rubber band (left-drag on empty area) ----------
                if (selRectActive)
                {
                    // The rubber band's far corner follows the pointer.
                    selRectX1 = e.X;
                    selRectY1 = e.Y;
                    // `selRectMoved` latches true once either axis moves at least 4 pixels from
                    // the start. For example, a start of (100,100) and a pointer at (103,104)
                    // gives dy = 4, which sets it. Nothing here sets it back to false.
                    if (Math.Abs(selRectX1 - selRectX0) >= 4 ||
                        Math.Abs(selRectY1 - selRectY0) >= 4)
                        selRectMoved = true;
                    MainClass.InteractivePreview = true;
                    // The rectangle repaints through the paint timer at a 16 ms interval rather
                    // than through callUpdate.
                    tmrPaint.Interval = 16;
                    tmrPaint.Enabled  = true;
                    return;
                }

                // Everything below serves orbit and pan drags only.
                if (!dragActive) return;
                int dx = e.X - lastDragX;
                int dy = e.Y - lastDragY;
                // A zero-delta move changes nothing: no camera update, no repaint, and the pending
                // right-click menu is left as it is.
                if (dx == 0 && dy == 0) return;
                // Dragging past the right-click vicinity → treat as a real orbit/pan, so the
                // context menu must NOT fire on button-up.
                if (_rightClickMenuPending &&
                    (Math.Abs(e.X - _rightClickX) >= 5 || Math.Abs(e.Y - _rightClickY) >= 5))
                    _rightClickMenuPending = false;
                // The last position is stored after the delta is taken, so each event applies only
                // the movement since the previous one.
                lastDragX = e.X;
                lastDragY = e.Y;

                // For right or middle drags the delta is negated, so the same mouse motion moves
                // the camera the other way.
                if (!dragLeftButton) { dx = -dx; dy = -dy; }   // non-left drags (right/middle) use inverted delta space

                if (dragOrbit)
                {
                    // Cube-face axis labels are dropped as soon as the user orbits, except while a
                    // view-cube animation is running.
                    if (GlAxesAndGrid.ActiveCubeFaceLabels != null && !GlViewCube.IsAnimating)
                        GlAxesAndGrid.ClearCubeFaceAxisLabels();
                    // Orbit scales the delta by 2.4, while pan below uses 1.
                    mainClass.Camara.OrbitFromMouseDelta(dx, dy, 2.4f);
                }
                else
                {
                    // SetDragPan(true) is called only when pan dragging is not already flagged,
                    // i.e. once at the start of a pan.
                    if (!GlAxesAndGrid.IsPanDragging)
                        SetDragPan(true);
                    mainClass.Camara.PanFromMouseDelta(dx, dy, 1f);
                }

                // Moving the camera invalidates any analysis-diagram hover, so it is cleared
                // before the repaint.
                GlAnalysisDiagramOverlay.ClearHover();
                MainClass.InteractivePreview = true;
                callUpdate();

                // WriteEyeVal is throttled to every 5th moving drag event. After 12 such events it
                // has run at the 5th and 10th, with the counter left at 2.
                dragUiSkip++;
                if (dragUiSkip >= 5)
                {
                    dragUiSkip = 0;
                    WriteEyeVal();
                }
            }
        }

        /// <summary>Best-effort count of source-bearing elements (frames/shells/walls/stairs/roofs).</summary>
        static int EstimateElementCount()
        {
            // The five static counts are summed. Any exception while reading them yields 0 instead
            // of propagating.
            try
            {
                return SurfaceFrame.Number
                     + SurfaceShell.Number
                     + SurfaceArchWall.Number
                     + SurfaceStair.Number
                     + SurfaceRoof.Number;
            }
            catch { return 0; }
        }

        private void RenderForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Painting, zoom and FPS navigation are stopped and the preview flag cleared before
            // any GL teardown, so nothing repaints into a context being released.
            tmrPaint.Enabled = false;
            ClearZoomActive();
            SetFpsNav(false);
            MainClass.InteractivePreview = false;

            // The successor host is looked up once, before teardown, and passed on.
            // ReleaseGlHostIfPrimary searches again only if this lookup found none.
            RenderForm otherGl = FindAnyOpenHostExcept(this);
            // With side effects suppressed, the close skips cancelling the view cube and pushing
            // the eye to the authoring view, but still releases the host and the context.
            if (SuppressCloseSideEffects)
            {
                // The context is made current before InvalidateBuilding so that call runs with
                // this form's context. Each step swallows its own failure so closing always
                // continues.
                try { if (_glContext != null) _glContext.MakeCurrent(); } catch { }
                try { mainClass.InvalidateBuilding(); } catch { }
                ReleaseGlHostIfPrimary(otherGl);
                // The context is released only after the view cube has been handed to another host
                // or disposed.
                ReleaseGlContextBinder();
            }
            else
            {
                GlViewCube.Cancel();
                try { if (_glContext != null) _glContext.MakeCurrent(); } catch { }
                try { mainClass.InvalidateBuilding(); } catch { }
                ReleaseGlHostIfPrimary(otherGl);
                ReleaseGlContextBinder();
                // Only a standalone form pushes its camera eye to the authoring view; an embedded
                // one does not.
                if (!EmbeddedMode)
                    Camara.PushEyeToAuthoringView();
            }
        }

        /// <summary>
        /// The context is disposed and nulled so a second call is a no-op. `hdc` is reset to 0 even
        /// when Dispose throws.
        /// </summary>
        private void ReleaseGlContextBinder()
        {
            try
            {
                if (_glContext != null)
                {
                    _glContext.Dispose();
                    _glContext = null;
                }
            }
            catch { }
            hdc = 0;
        }

        private void ReleaseGlHostIfPrimary(RenderForm otherGl)
        {
            // A null argument triggers a fresh search, so callers may pass null.
            if (otherGl == null)
                otherGl = FindAnyOpenHostExcept(this);

            // With a successor, the view cube moves to it and `GLopened` stays 1. Without one, the
            // view cube's GL resources are disposed, it is detached, and `GLopened` drops to 0.
            if (otherGl != null)
            {
                GlViewCube.AttachHost(otherGl);
                Myglobals.GLopened = 1;
                // The successor is activated too. A failure there does not stop the close.
                try { otherGl.EnsureEmbeddedHostActive(); } catch { }
            }
            else
            {
                GlViewCube.DisposeGl();
                GlViewCube.AttachHost(null);
                Myglobals.GLopened = 0;
            }
        }

        /// <summary>Forwards a mouse wheel event received by a child control to the 3D view.</summary>
        public void HandleExternalMouseWheel(MouseEventArgs e) { mouseWheel(this, e); }

        /// <summary>
        /// There are three search tiers, each guarded on its own so a failure in one still lets the
        /// next run: the current 3D preview, then rendered 3D viewports in the split host, then any
        /// open RenderForm. Disposed forms and `closing` are always skipped, and null is returned
        /// when nothing qualifies.
        /// </summary>
        public static RenderForm FindAnyOpenHostExcept(RenderForm closing)
        {
            // Prefer the current 3D preview host.
            try
            {
                RenderForm current = View3DGlPreview.Current;
                if (current != null && !current.IsDisposed && !ReferenceEquals(current, closing))
                    return current;
            }
            catch { }

            try
            {
                var split = MIBEZO.Classes.ViewHosting.DocumentViewService.SplitHost;
                if (split != null)
                {
                    foreach (var vp in split.AllViewports())
                    {
                        // Only viewports with a session of kind View3DRendered qualify. Viewports
                        // without a session are skipped.
                        if (vp?.Session == null) continue;
                        if (vp.Session.Kind != MIBEZO.Classes.ViewHosting.ViewKind.View3DRendered) continue;
                        var rf = vp.EmbeddedRenderForm;
                        if (rf != null && !rf.IsDisposed && !ReferenceEquals(rf, closing))
                            return rf;
                    }
                }
            }
            catch { }

            try
            {
                // As a last resort the first open RenderForm in Application.OpenForms order is
                // returned.
                foreach (Form f in Application.OpenForms)
                {
                    if (f is RenderForm rf && !rf.IsDisposed && !ReferenceEquals(rf, closing))
                        return rf;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// The form claims the shared host, makes its context current and reapplies the OpenGL
        /// setup. Any exception is swallowed, so the steps before a failing one stay applied.
        /// </summary>
        private void EnsureGlContextCurrentForInteraction()
        {
            try
            {
                Myglobals.GLopened = 1;
                GlViewCube.AttachHost(this);
                if (_glContext != null) _glContext.MakeCurrent();
                OpenGLControl.SetOpenGL();
            }
            catch { }
        }

        /// <summary>
        /// Makes this form the active GL host, places the camera and repaints the 3D view.
        /// </summary>
        public void EnsureEmbeddedHostActive()
        {
            // The disposed check runs before the thread check, so a disposed form is never
            // re-posted.
            if (this.IsDisposed) return;
            // From a non-UI thread the call is posted back to the form's own thread with
            // BeginInvoke and returns at once. The real work happens later on the UI thread.
            if (this.InvokeRequired)
            {
                try { this.BeginInvoke(new Action(EnsureEmbeddedHostActive)); }
                catch { }
                return;
            }

            Myglobals.GLopened = 1;
            GlViewCube.AttachHost(this);
            // The host is attached and marked ready before any layout or camera work below.
            glViewReady = true;

            if (EmbeddedMode)
            {
                // Keep the chrome hidden inside the document view.
                int targetW = Math.Max(50, ClientSize.Width);
                // Both target dimensions are clamped to at least 50 pixels. The picture box then
                // fills the client area from the top-left corner with the group box and labels
                // hidden.
                int targetH = Math.Max(50, ClientSize.Height);
                if (groupBox1 != null) groupBox1.Visible = false;
                if (label1 != null)    label1.Visible     = false;
                if (label2 != null)    label2.Visible     = false;
                pictureBox1.Left   = 0;
                pictureBox1.Top    = 0;
                pictureBox1.Width  = targetW;
                pictureBox1.Height = targetH;
            }

            // The context is made current before the camera is placed, so PlaceCamera and the
            // later redraw run against this form's context.
            EnsureGlContextCurrentForInteraction();

            try
            {
                // The size is read after the embedded layout above, so the camera uses the picture
                // box's final size.
                int W = Math.Max(1, pictureBox1.ClientSize.Width);
                int H = Math.Max(1, pictureBox1.ClientSize.Height);
                mainClass.Camara.PlaceCamera(W, H);
                RetargetOrbitCenterAfterLayout();
            }
            catch { }

            // The redraw runs even when camera placement threw, since that failure is swallowed
            // above.
            ForceRedrawGlView();
        }

        /// <summary>
        /// Activates the matching document tab and makes this form the active GL host.
        /// </summary>
        private void ActivateEmbeddedDocumentTab()
        {
            // Outside embedded mode there is no document tab, so nothing happens.
            if (!EmbeddedMode) return;

            try
            {
                MIBEZO.Classes.ViewHosting.ViewportControl.ActivateFromEmbeddedTool(this);
            }
            catch { }
            // Host activation has its own try, so it still runs when tab activation threw.
            try { EnsureEmbeddedHostActive(); } catch { }
        }
    }
}
