/*
 * Routes keyboard input and drives repainting for the OpenGL render view. ProcessCmdKey offers
 * Return, Escape, Backspace, Tab and Space to the active pick, grip and drawing tools in a fixed
 * priority order, then tries Ctrl shortcuts, then falls back to the base form. KeyUp rebuilds the
 * walk movement code kept in moviendo. tmrPaint_Tick is the repaint loop: it counts down startup
 * frames, throttles wheel-zoom previews, keeps camera navigation running and switches itself off
 * when nothing is moving. Every paint here goes through callUpdate, and
 * MainClass.InteractivePreview is set true while the view moves and cleared when input ends or a
 * tool is cancelled.
 */
using System;
using Tao.OpenGl;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.OpenGL;
using MIBEZO.OpenGL.Enhanced;

namespace MIBEZO
{
    public partial class RenderForm : Form
    {
        /// <summary>
        /// Runs before the focused control sees the key, and returning true marks the key as
        /// consumed so neither child controls nor base handling receive it. The checks are ordered
        /// so the first tool that accepts a key wins. For example, an Escape taken by the point
        /// pick never reaches wall drawing further down, so moving a check changes which tool a
        /// shared key reaches.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // While mutation input is blocked, every key that reaches this handler is swallowed.
            if (IsMutationInputBlocked)
                return true;

            // Modifier bits are stripped so comparisons match whether or not Ctrl or Shift is
            // held. Modifiers are read again from keyData only where they matter.
            var key = keyData & Keys.KeyCode;

            // Point picking has top priority for Return, Escape and Backspace. If it takes the
            // key, the cursor stays a crosshair while a pick is still active and otherwise returns
            // to the navigation cursor.
            if ((key == Keys.Return || key == Keys.Escape || key == Keys.Back) && GlPointPick.TryHandleKey(key))
            {
                MainClass.InteractivePreview = false;
                Cursor = GlPointPick.IsActive ? Cursors.Cross : (navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default);
                callUpdate();
                return true;
            }

            // Tab only cycles focus among the stair-draw input cells, with the Shift state passed
            // as a flag. If the main form is missing or disposed, declines the key, or throws, the
            // key falls through to the later checks and to base handling.
            if (key == Keys.Tab && GlStairDraw.IsDrawMode)
            {
                try
                {
                    var mf = MainForm.TryGetMainForm();
                    if (mf != null && !mf.IsDisposed && mf.TryCycleGlStairDrawInputFocus((keyData & Keys.Shift) == Keys.Shift))
                        return true;
                }
                catch { }
            }

            // Escape first clears a work-plan selection. Only when there was nothing to clear does
            // it reach the grip and draw cancels below.
            if (key == Keys.Escape && GlWorkPlan.ClearSelection())
            {
                callUpdate();
                return true;
            }

            // Grip-edit cancels come before draw cancels. Each helper returns false when its grip
            // is not editing, so the chain moves on to the next check.
            if (key == Keys.Escape && CancelArchWallGripEdit())
                return true;

            if (key == Keys.Escape && CancelArchOpeningGripEdit())
                return true;

            if (key == Keys.Escape && CancelRoofFootprintGripEdit())
                return true;

            if (key == Keys.Escape && CancelSlabFootprintGripEdit())
                return true;

            if (key == Keys.Escape && CancelStairPathGripEdit())
                return true;

            if (key == Keys.Escape && CancelRailingPathGripEdit())
                return true;

            // From here on, each tool's Escape handler is tried in turn. A handler that reports it
            // acted ends preview, restores the navigation cursor and repaints once.
            if (key == Keys.Escape && GlCopyPaste.TryCancelOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && GlElementMove.TryCancelOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            // The wall and slab opening grips share one branch, and || short-circuits, so the slab
            // grip is asked only when the wall grip did not take the Escape.
            if (key == Keys.Escape && (GlWallOpeningGrip.TryEscape() || GlSlabOpeningGrip.TryEscape()))
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && GlArchOpeningPlace.TryCancelDrawOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && (GlLinkDraw.TryCancelDrawOnEscape() || GlCableDraw.TryCancelDrawOnEscape()))
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && GlPileFoundationDraw.TryCancelDrawOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && GlFrameDraw.TryCancelDrawOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && GlShearWallDraw.TryCancelDrawOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && GlShellDraw.TryCancelDrawOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            // Stair drawing's Escape handler may finish the stair instead of cancelling it,
            // depending on what that call decides. Either way the key is consumed.
            if (key == Keys.Escape && GlStairDraw.TryFinishOrCancelOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && GlRailingDraw.TryCancelDrawOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && GlRoofDraw.TryCancelDrawOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && GlArchWallDraw.TryCancelDrawOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            if (key == Keys.Escape && GlGraphicTextDraw.TryCancelOnEscape())
            {
                MainClass.InteractivePreview = false;
                Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                callUpdate();
                return true;
            }

            // Return first commits pending graphic text, then applies a typed length to whichever
            // footprint or wall grip is editing. The grip branches consume Return even when
            // TryApplyTypedLengthNow applies nothing, because its result is ignored.
            if (key == Keys.Return && GlGraphicTextDraw.TryCommitOnEnter())
            {
                callUpdate();
                return true;
            }

            if (key == Keys.Return && GlRoofFootprintGrip.IsEditing)
            {
                GlRoofFootprintGrip.TryApplyTypedLengthNow();
                callUpdate();
                return true;
            }

            if (key == Keys.Return && GlSlabFootprintGrip.IsEditing)
            {
                GlSlabFootprintGrip.TryApplyTypedLengthNow();
                callUpdate();
                return true;
            }

            if (key == Keys.Return && GlArchWallBaseGrip.IsEditing)
            {
                GlArchWallBaseGrip.TryApplyTypedLengthNow();
                callUpdate();
                return true;
            }

            // Return during a wall draw segment uses the same typed-length call as wall grip
            // editing.
            if (key == Keys.Return && GlArchWallBaseGrip.IsDrawSegmentActive)
            {
                GlArchWallBaseGrip.TryApplyTypedLengthNow();
                callUpdate();
                return true;
            }

            // Finishing a railing with Return leaves the crosshair cursor rather than the
            // navigation cursor.
            if (key == Keys.Return && GlRailingDraw.TryFinishOnEnter())
            {
                MainClass.InteractivePreview = false;
                Cursor = Cursors.Cross;
                callUpdate();
                return true;
            }

            if (key == Keys.Return && GlArchOpeningGrip.IsEditing)
            {
                GlArchOpeningGrip.TryApplyTypedOffsetNow();
                callUpdate();
                return true;
            }

            // While an opening placement has a hover, Return applies the typed offset. As in the
            // grip branches, the key is consumed whatever that call returns.
            if (key == Keys.Return && GlArchOpeningPlace.HasHover)
            {
                GlArchOpeningPlace.TryApplyTypedOffsetNow();
                callUpdate();
                return true;
            }

            // Advancing a move to its first point needs point input, so Camera navigation is
            // switched to Manipulate first.
            if (key == Keys.Return && GlElementMove.TryAdvanceToFirstPoint())
            {
                if (navMode == ViewNavMode.Camera)
                    SetNavMode(ViewNavMode.Manipulate);
                Cursor = Cursors.Cross;
                callUpdate();
                return true;
            }

            // Space is taken only when the door-swing hotkey accepts it, with Shift forwarded as a
            // flag. Otherwise Space continues to the shortcuts and base handling.
            if (key == Keys.Space && GlArchOpeningPlace.TryHandleDoorSwingHotkey((keyData & Keys.Shift) == Keys.Shift))
            {
                callUpdate();
                return true;
            }

            // Ctrl shortcuts are tried last, after every tool-specific key.
            bool control = (keyData & Keys.Control) == Keys.Control;
            bool shift = (keyData & Keys.Shift) == Keys.Shift;
            if (TryHandleEditShortcut(key, control, shift))
                return true;

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Every Cancel…GripEdit helper follows one pattern. It returns false with no side effects
        /// when its grip had nothing to cancel. Otherwise it closes any main-form length UI
        /// (ignoring exceptions), leaves preview, releases mouse capture on pictureBox1 so a drag
        /// begun there ends, restores the navigation cursor and repaints.
        /// </summary>
        private bool CancelArchWallGripEdit()
        {
            if (!GlArchWallBaseGrip.TryCancelEditing())
                return false;
            try { MainForm.TryGetMainForm()?.EndGlArchWallGripLengthUi(); } catch { }
            MainClass.InteractivePreview = false;
            pictureBox1.Capture = false;
            Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
            callUpdate();
            return true;
        }

        private bool CancelRoofFootprintGripEdit()
        {
            if (!GlRoofFootprintGrip.TryCancelEditing())
                return false;
            try { MainForm.TryGetMainForm()?.EndGlRoofGripLengthUi(); } catch { }
            MainClass.InteractivePreview = false;
            pictureBox1.Capture = false;
            Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
            callUpdate();
            return true;
        }

        private bool CancelSlabFootprintGripEdit()
        {
            if (!GlSlabFootprintGrip.TryCancelEditing())
                return false;
            // The slab footprint grip closes the same main-form length UI as the roof grip. During
            // paint both grips also share SyncGlRoofGripLengthCell.
            try { MainForm.TryGetMainForm()?.EndGlRoofGripLengthUi(); } catch { }
            MainClass.InteractivePreview = false;
            pictureBox1.Capture = false;
            Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
            callUpdate();
            return true;
        }

        /// <summary>
        /// The stair and railing path grips have no main-form length UI to close, so they skip that
        /// step.
        /// </summary>
        private bool CancelStairPathGripEdit()
        {
            if (!GlStairPathGrip.TryCancelEditing())
                return false;
            MainClass.InteractivePreview = false;
            pictureBox1.Capture = false;
            Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
            callUpdate();
            return true;
        }

        private bool CancelRailingPathGripEdit()
        {
            if (!GlRailingPathGrip.TryCancelEditing())
                return false;
            MainClass.InteractivePreview = false;
            pictureBox1.Capture = false;
            Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
            callUpdate();
            return true;
        }

        private bool CancelArchOpeningGripEdit()
        {
            if (!GlArchOpeningGrip.TryCancelEditing())
                return false;
            try { MainForm.TryGetMainForm()?.EndGlArchOpeningPlaceLengthUi(); } catch { }
            MainClass.InteractivePreview = false;
            pictureBox1.Capture = false;
            Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
            callUpdate();
            return true;
        }

        /// <summary>
        /// Returns false, letting base handling see the key, when Control is not held, when
        /// EnhancedArchMeshCache locks interaction, or when no live main form exists. Ctrl+Shift
        /// combinations other than Ctrl+Shift+Z are not claimed. An exception inside a command also
        /// yields false, even if the command had partly run.
        /// </summary>
        private static bool TryHandleEditShortcut(Keys key, bool control, bool shift)
        {
            if (!control)
                return false;
            if (EnhancedArchMeshCache.IsInteractionLocked)
                return false;

            MainForm mainForm = null;
            try { mainForm = MainForm.TryGetMainForm(); } catch { }
            if (mainForm == null || mainForm.IsDisposed)
                return false;

            try
            {
                if (key == Keys.A && !shift)
                {
                    // Select-all runs structural selection command 1, then refreshes all open
                    // selection displays.
                    mainForm.RunStructuralSelectionCommand(1);
                    RefreshAllOpenSelectionDisplay();
                    return true;
                }
                if (key == Keys.Z && !shift)
                {
                    mainForm.UndoType();
                    return true;
                }
                // Redo accepts Ctrl+Y with or without Shift, as well as Ctrl+Shift+Z.
                if (key == Keys.Y || (key == Keys.Z && shift))
                {
                    mainForm.RedoType();
                    return true;
                }
                if (key == Keys.C && !shift)
                {
                    // Copy and paste only begin an interactive operation here. The overlay refresh
                    // shows its state at once.
                    MIBEZO.Classes.StructuralCopyPaste.BeginCopy();
                    mainForm.RefreshCopyPasteOverlay();
                    return true;
                }
                if (key == Keys.V && !shift)
                {
                    MIBEZO.Classes.StructuralCopyPaste.BeginPaste();
                    mainForm.RefreshCopyPasteOverlay();
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Only walk keys change the movement state, but the cursor is reset after any key release.
        /// </summary>
        private void RenderForm_KeyUp(object sender,
                                                  KeyEventArgs e)
        {
            if (IsWalkKey(e.KeyCode))
            {
                // When the last walk key is released, the movement code and the key-down flag are
                // zeroed, so later paints stop moving the camera.
                if (!AnyWalkKeyDown())
                {
                    moviendo = 0;
                    iskeyDown = 0;
                    // Outside Camera mode, preview stays on while any grip edit is running so that
                    // edit keeps its preview. The repaint happens in either case.
                    if (MainClass.InteractivePreview && navMode != ViewNavMode.Camera)
                    {
                        if (!GlArchWallBaseGrip.IsEditing
                            && !GlArchOpeningGrip.IsEditing
                            && !GlRoofFootprintGrip.IsEditing
                            && !GlSlabFootprintGrip.IsEditing
                            && !GlStairPathGrip.IsEditing
                            && !GlRailingPathGrip.IsEditing)
                            MainClass.InteractivePreview = false;
                        callUpdate();
                    }
                    else if (navMode == ViewNavMode.Camera && !lookArmed)
                    {
                        // In Camera mode without mouse look, a release ends preview. If FPS
                        // navigation was running, it is stopped and one frame is repainted.
                        MainClass.InteractivePreview = false;
                        if (GlAxesAndGrid.IsFpsNavigating)
                        {
                            SetFpsNav(false);
                            callUpdate();
                        }
                    }
                }
                else
                {
                    // With other walk keys still held, the movement code is rebuilt from live key
                    // states; bit 0x8000 of GetAsyncKeyState is set while a key is down. The first
                    // key gives 1, and the second gives 2 only when 1 is not already set. Each
                    // later group, which accepts either of two key codes, contributes 3–6 alone or
                    // 13–16 and 23–26 combined with 1 or 2. Once a group has set the code, later
                    // groups leave it alone, so the first key plus both lateral groups yields 13,
                    // not 14.
                    moviendo = 0;
                    if ((GetAsyncKeyState(87) & 0x8000) != 0)
                        moviendo = 1;
                    if ((GetAsyncKeyState(83) & 0x8000) != 0)
                        moviendo = moviendo == 0 ? 2 : moviendo;
                    if ((GetAsyncKeyState(65) & 0x8000) != 0 || (GetAsyncKeyState(37) & 0x8000) != 0)
                    {
                        if (moviendo == 0) moviendo = 3;
                        else if (moviendo == 1) moviendo = 13;
                        else if (moviendo == 2) moviendo = 23;
                    }
                    if ((GetAsyncKeyState(68) & 0x8000) != 0 || (GetAsyncKeyState(39) & 0x8000) != 0)
                    {
                        if (moviendo == 0) moviendo = 4;
                        else if (moviendo == 1) moviendo = 14;
                        else if (moviendo == 2) moviendo = 24;
                    }
                    if ((GetAsyncKeyState(90) & 0x8000) != 0 || (GetAsyncKeyState(38) & 0x8000) != 0)
                    {
                        if (moviendo == 0) moviendo = 5;
                        else if (moviendo == 1) moviendo = 15;
                        else if (moviendo == 2) moviendo = 25;
                    }
                    if ((GetAsyncKeyState(88) & 0x8000) != 0 || (GetAsyncKeyState(40) & 0x8000) != 0)
                    {
                        if (moviendo == 0) moviendo = 6;
                        else if (moviendo == 1) moviendo = 16;
                        else if (moviendo == 2) moviendo = 26;
                    }
                }
            }

            // The cursor follows the mode: a hand in Manipulate, a crosshair while mouse look is
            // armed, and the default otherwise.
            if (navMode == ViewNavMode.Manipulate)
                Cursor = Cursors.Hand;
            else
                Cursor = lookArmed ? Cursors.Cross : Cursors.Default;
        }

        /// <summary>
        /// Branch order decides what a tick does: the startup countdown first, then wheel-zoom
        /// settling in Manipulate, then camera navigation, then rubber-band selection, and
        /// otherwise a single repaint. Branches that set Enabled to false stop the loop until the
        /// timer is enabled again.
        /// </summary>
        private void tmrPaint_Tick(object sender, EventArgs e)
        {
            // While input is blocked, movement is cleared but the timer state is left unchanged,
            // so ticks resume their work once the block lifts.
            if (IsMutationInputBlocked)
            {
                moviendo = 0;
                return;
            }

            // Each startup tick decrements the counter and paints a non-preview frame. The
            // building is invalidated when the count reaches 19, 10 and 0. A counter starting at
            // 20 therefore rebuilds on the first, eleventh and twentieth ticks, while a counter
            // starting below 19 misses the first rebuild.
            if (startupRedrawFrames > 0)
            {
                startupRedrawFrames--;
                MainClass.InteractivePreview = false;
                EnsureGlContextCurrentForInteraction();
                if (startupRedrawFrames == 19 || startupRedrawFrames == 10 || startupRedrawFrames == 0)
                {
                    try { mainClass.InvalidateBuilding(); } catch { }
                }
                callUpdate();
                // When the countdown ends, Camera mode enters FPS navigation with a 16 ms tick and
                // arms mouse look. Other modes stop the timer unless mouse look or movement still
                // needs ticks.
                if (startupRedrawFrames == 0)
                {
                    if (navMode == ViewNavMode.Camera)
                    {
                        Camara.SwitchToFpsMode();
                        tmrPaint.Interval = 16;
                        if (!lookArmed)
                            BeginMouseLook();
                        tmrPaint.Enabled = true;
                    }
                    else if (!lookArmed && moviendo == 0)
                        tmrPaint.Enabled = false;
                }
                return;
            }

            // During wheel zoom in Manipulate, once ActiveWheelSettleMs passes with no new notch,
            // the wheel state is reset, a final non-preview frame is drawn, the eye value is
            // written and the timer stops.
            if (navMode == ViewNavMode.Manipulate && (wheelPreviewTicks > 0 || pendingWheelDelta != 0))
            {
                int now = Environment.TickCount;
                if (now - wheelLastNotchMs >= ActiveWheelSettleMs)
                {
                    wheelPreviewTicks = 0;
                    pendingWheelDelta = 0;
                    MainClass.InteractivePreview = false;
                    ClearZoomActive();
                    callUpdate();
                    WriteEyeVal();
                    tmrPaint.Enabled = false;
                }
                else
                {
                    // Before the zoom settles, a preview frame is drawn only when a delta is
                    // pending, at least 150 ms have passed since the burst began, and at least
                    // ZoomPreviewIntervalMs have passed since the last preview. For example, with
                    // a burst starting at 1000 ms, a tick at 1100 ms gives 100 < 150, so there is
                    // no preview yet and the timer keeps running.
                    if (pendingWheelDelta != 0 &&
                        now - wheelBurstStartMs >= 150 &&
                        now - wheelLastPaintMs >= ZoomPreviewIntervalMs)
                    {
                        pendingWheelDelta = 0;
                        wheelLastPaintMs = now;
                        MainClass.InteractivePreview = true;
                        callUpdate();
                        WriteEyeVal();
                    }
                    tmrPaint.Enabled = true;
                }
            }
            else if (navMode == ViewNavMode.Camera)
            {
                // With mouse look armed, the cursor is read in pictureBox1 coordinates, falling
                // back to the stored MainClass position if the conversion throws. Any offset from
                // the stored position, or any walk movement, moves the camera in preview. The
                // mouse is then recentred and MousePos is reset from MainClass.mouseX and mouseY
                // for the next tick.
                if (lookArmed)
                {
                    int mx = MainClass.mouseX;
                    int my = MainClass.mouseY;
                    try
                    {
                        var cp = pictureBox1.PointToClient(Control.MousePosition);
                        mx = cp.X;
                        my = cp.Y;
                    }
                    catch { }

                    MousePos.X = mx;
                    MousePos.Y = my;
                    if (mx != MainClass.mouseX
                        || my != MainClass.mouseY
                        || moviendo != 0)
                    {
                        SetFpsNav(true);
                        MainClass.InteractivePreview = true;
                        callUpdate();
                        CenterMouse();
                        MousePos.X = MainClass.mouseX;
                        MousePos.Y = MainClass.mouseY;
                        WriteEyeVal();
                    }
                    else if (MainClass.InteractivePreview || GlAxesAndGrid.IsFpsNavigating)
                    {
                        // When the view comes to rest, FPS navigation stops and one non-preview
                        // frame is drawn. Later idle ticks skip painting because both flags are
                        // already false.
                        SetFpsNav(false);
                        MainClass.InteractivePreview = false;
                        callUpdate();
                    }
                }
                else
                {
                    // Without mouse look, only walk keys move the camera. MousePos is pinned to
                    // the stored position so no look offset is applied.
                    MousePos.X = MainClass.mouseX;
                    MousePos.Y = MainClass.mouseY;
                    if (moviendo != 0)
                    {
                        SetFpsNav(true);
                        MainClass.InteractivePreview = true;
                        callUpdate();
                        WriteEyeVal();
                    }
                    else if (MainClass.InteractivePreview || GlAxesAndGrid.IsFpsNavigating)
                    {
                        SetFpsNav(false);
                        MainClass.InteractivePreview = false;
                        callUpdate();
                    }
                }
                // Camera mode keeps the timer running even when idle, so walk keys and mouse look
                // are picked up on the next tick.
                tmrPaint.Enabled = true;
            }
            else if (selRectActive)
            {
                // A rubber-band selection repaints every 16 ms so the rectangle follows the mouse.
                callUpdate();
                tmrPaint.Interval = 16;
                tmrPaint.Enabled = true;
            }
            else
            {
                // With nothing to animate, one frame is drawn and the loop stops.
                callUpdate();
                tmrPaint.Enabled = false;
            }
        }

        /// <summary>
        /// The scope pushed for this form is disposed by the using block even if CallUpdateCore
        /// throws.
        /// </summary>
        private void callUpdate()
        {
            using (GlHostDisplayScope.Push(this))
                CallUpdateCore();
        }

        /// <summary>
        /// Draws one complete frame: viewport and camera, the scene, the 2D overlays, a GL state
        /// restore, an optional thumbnail and the buffer swap. After the swap it retargets the
        /// orbit pivot if asked and positions the floating input cells. Most steps sit in empty
        /// catches, so a failing overlay or UI sync does not prevent the swap or the steps after
        /// it.
        /// </summary>
        private void CallUpdateCore()
        {
            try { EnsureGlContextCurrentForInteraction(); } catch { }

            // Siempre aplicar el viewport del host y la cámara antes de clear/dibujo.
            try
            {
                // Math.Max keeps both sizes at least 1, so a collapsed picture box never gives
                // glViewport or PlaceCamera a zero size.
                int vw = Math.Max(1, pictureBox1.ClientSize.Width);
                int vh = Math.Max(1, pictureBox1.ClientSize.Height);
                Gl.glViewport(0, 0, vw, vh);
                mainClass.Camara.PlaceCamera(vw, vh);
            }
            catch { }

            GlSceneLighting.ApplyClearColor();
            // Depth writes must be on before glClear, because glClear honours the depth mask, and
            // a mask left off by earlier drawing would keep the old depth buffer. Texturing is
            // disabled and unbound so the scene starts without a leftover texture.
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            if (navMode == ViewNavMode.Camera)
            {
                // In Camera mode, an orbit-relative eye is converted to FPS form before Update
                // moves it. In orthographic projection, movement is zeroed so walk keys do not
                // move the camera.
                if (Camara.EyeIsRelativeToOrbit)
                    Camara.SwitchToFpsMode();
                if (IsGlOrthographic())
                    moviendo = 0;
                mainClass.Camara.Update(moviendo);
            }
            else
            {
                if (IsGlOrthographic())
                    moviendo = 0;
                // Outside Camera mode, walk movement updates the camera with MousePos pinned to
                // the stored mouse position. With no movement, only the current matrices are
                // applied.
                if (moviendo != 0)
                {
                    MousePos.X = MainClass.mouseX;
                    MousePos.Y = MainClass.mouseY;
                    mainClass.Camara.Update(moviendo);
                }
                else
                    mainClass.Camara.ApplyMatrices();
            }
            mainClass.DibujarScene();

            try
            {
                int hoverW = Math.Max(1, pictureBox1.ClientSize.Width);
                int hoverH = Math.Max(1, pictureBox1.ClientSize.Height);
                // The overlays are drawn in window pixels, using the same clamped size as the
                // viewport.
                DrawSelectionRectOverlay(hoverW, hoverH);
                GlViewCube.DrawOverlay(hoverW, hoverH);

                // While a wheel-zoom preview is in progress, the label, stair-part, load and
                // analysis overlays are skipped. The selection rectangle, view cube and tool
                // length overlays are still drawn.
                bool skipOrientationOverlay = MainClass.InteractivePreview &&
                    (wheelPreviewTicks > 0 || pendingWheelDelta != 0);
                if (!skipOrientationOverlay)
                {
                    GlViewLabelsOverlay.DrawOverlay(hoverW, hoverH);
                    GlStairPartLabels.DrawOverlay(hoverW, hoverH);
                    GlLoads.DrawOverlay(hoverW, hoverH);
                    if (GlAnalysisDiagram.IsActive)
                        GlAnalysisDiagramOverlay.DrawOverlay(hoverW, hoverH);
                }
                GlFrameDrawAngleOverlay.DrawOverlay(hoverW, hoverH);
                GlShearWallDraw.DrawLengthOverlay(hoverW, hoverH);
                GlShellDraw.DrawLengthOverlay(hoverW, hoverH);
                GlStairDraw.DrawLengthOverlay(hoverW, hoverH);
                GlRoofDraw.DrawLengthOverlay(hoverW, hoverH);
                GlRoofFootprintGrip.DrawLengthOverlay(hoverW, hoverH);
                GlSlabFootprintGrip.DrawLengthOverlay(hoverW, hoverH);
            }
            catch { }

            try
            {
                // Resets state the overlays may have changed, so the next frame starts with depth
                // writes on, no texture bound and the model-view matrix mode selected.
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                int[] tmpMatrixMode = new int[1];
                // Pops any projection matrices left pushed, down to stack depth 1, the base entry
                // that cannot be popped. The loop stops after 16 pops even if the depth query
                // keeps reporting more.
                for (int mi = 0; mi < 16; mi++)
                {
                    Gl.glGetIntegerv(Gl.GL_PROJECTION_STACK_DEPTH, tmpMatrixMode);
                    if (tmpMatrixMode[0] <= 1) break;
                    Gl.glPopMatrix();
                }
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
            }
            catch { }

            // Thumbnail del mismo frame: se captura justo antes del SwapBuffers.
            if (_recentThumbMaxW > 0)
            {
                // A thumbnail is requested by setting _recentThumbMaxW and _recentThumbMaxH. The
                // result goes to _recentThumbResult, which is null when the grab throws.
                int tw = _recentThumbMaxW;
                int th = _recentThumbMaxH;
                _recentThumbMaxW = 0; // un intento por frame pedido
                try { _recentThumbResult = GrabViewportThumbnail(tw, th); }
                catch { _recentThumbResult = null; }
            }

            // The frame drawn above becomes visible only after this swap, which is why the
            // thumbnail is grabbed first.
            SwapBuffers(hdc);

            if (_retargetOrbitPivotAfterPaint)
            {
                // The flag is cleared before the retarget call, so an exception there does not
                // repeat the retarget on every frame.
                _retargetOrbitPivotAfterPaint = false;
                try
                {
                    RetargetOrbitCenterAfterLayout();
                }
                catch { }
            }

            // One branch per frame decides which floating input cells are positioned, in this
            // priority: wall grip or wall segment, roof or slab grip, opening grip, opening hover,
            // frame draw, shear wall, shell, stair length, stair height only, then roof draw. The
            // stair length branch also syncs the height cell. When no tool needs a cell, both
            // cells are hidden.
            if (GlArchWallBaseGrip.IsEditing || GlArchWallBaseGrip.IsDrawSegmentActive)
                SyncGlGripLengthCell();
            else if (GlRoofFootprintGrip.IsEditing || GlSlabFootprintGrip.IsEditing)
                SyncGlRoofGripLengthCell();
            else if (GlArchOpeningGrip.IsEditing)
                SyncGlOpeningGripLengthCell();
            else if (GlArchOpeningPlace.HasHover)
                SyncGlOpeningPlaceLengthCell();
            else if (GlFrameDrawAngleOverlay.IsActive())
                SyncGlFrameDrawLengthCell();
            else if (GlShearWallDraw.ShouldHostLengthCellOnGl())
                SyncGlShearWallDrawLengthCell();
            else if (GlShellDraw.IsLengthOverlayActive())
                SyncGlShellDrawLengthCell();
            else if (GlStairDraw.IsLengthOverlayActive())
            {
                SyncGlStairDrawLengthCell();
                SyncGlStairDrawDzCell();
            }
            else if (GlStairDraw.IsDzOverlayActive())
            {
                // Solo queda la celda de altura: la celda de longitud se esconde.
                try
                {
                    var mf = MainForm.TryGetMainForm();
                    var lenCell = mf?.LengthInputBoxForGlGrip;
                    // A cell is hidden only when its Parent is this form, so cells hosted
                    // elsewhere are left alone.
                    if (lenCell != null && !lenCell.IsDisposed && ReferenceEquals(lenCell.Parent, this))
                        mf.HideGlFrameDrawLengthCell();
                }
                catch { }
                SyncGlStairDrawDzCell();
            }
            else if (GlRoofDraw.IsLengthOverlayActive())
                SyncGlRoofDrawLengthCell();
            else
            {
                try
                {
                    var mf = MainForm.TryGetMainForm();
                    var gripBox = mf?.LengthInputBoxForGlGrip;
                    if (gripBox != null && !gripBox.IsDisposed && ReferenceEquals(gripBox.Parent, this))
                        mf.HideGlFrameDrawLengthCell();
                    var dzBox = mf?.StairDzInputBoxForGl;
                    if (dzBox != null && !dzBox.IsDisposed && ReferenceEquals(dzBox.Parent, this))
                        mf.EndGlStairDrawDzUi();
                }
                catch { }
            }
        }

        /// <summary>
        /// Positions the shared length cell next to the frame being drawn, then has the frame draw
        /// apply its constraint from that cell. The overlay state is checked again here, and if the
        /// overlay is off the cell is hidden, provided it is hosted on this form.
        /// </summary>
        private void SyncGlFrameDrawLengthCell()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed) return;
                if (!GlFrameDrawAngleOverlay.IsActive())
                {
                    var celda = mf.LengthInputBoxForGlGrip;
                    if (celda != null && !celda.IsDisposed && ReferenceEquals(celda.Parent, this))
                        mf.HideGlFrameDrawLengthCell();
                    return;
                }

                int vw = Math.Max(1, pictureBox1.ClientSize.Width);
                int vh = Math.Max(1, pictureBox1.ClientSize.Height);
                // The box size comes from the live cell, clamped to at least 40×18 pixels, with
                // 60×22 used when the cell is missing or reading it throws. For example, a cell 30
                // wide and 24 high gives 40×24.
                int boxW = 60, boxH = 22;
                try
                {
                    var celda = mf.LengthInputBoxForGlGrip;
                    if (celda != null)
                    {
                        boxW = Math.Max(40, celda.Width);
                        boxH = Math.Max(18, celda.Height);
                    }
                }
                catch { }

                // Without a layout, the method returns without moving or hiding the cell, so the
                // cell stays where an earlier frame put it.
                if (!GlFrameDrawAngleOverlay.TryGetLengthInputLayout(vw, vh, boxW, boxH,
                        out int boxX, out int boxY, out double midpointLengthM))
                    return;

                // The layout is in pictureBox1 coordinates. Converting through screen coordinates
                // gives this form's client coordinates, the space of the form that parents the
                // cell.
                var scr = pictureBox1.PointToScreen(new Point(boxX, boxY));
                var cliente = PointToClient(scr);
                mf.SyncGlFrameDrawLengthUi(this, cliente.X, cliente.Y, midpointLengthM);
                GlFrameDraw.ApplyConstraintFromLengthCell();
            }
            catch { }
        }

        /// <summary>
        /// Follows the frame-draw sync, but is driven by the shear-wall draw overlay and its
        /// layout. It reuses the main form's frame-draw length UI.
        /// </summary>
        private void SyncGlShearWallDrawLengthCell()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed) return;
                if (!GlShearWallDraw.IsLengthOverlayActive())
                {
                    var celda = mf.LengthInputBoxForGlGrip;
                    if (celda != null && !celda.IsDisposed && ReferenceEquals(celda.Parent, this))
                        mf.HideGlFrameDrawLengthCell();
                    return;
                }

                int vw = Math.Max(1, pictureBox1.ClientSize.Width);
                int vh = Math.Max(1, pictureBox1.ClientSize.Height);
                int boxW = 60, boxH = 22;
                try
                {
                    var celda = mf.LengthInputBoxForGlGrip;
                    if (celda != null)
                    {
                        boxW = Math.Max(40, celda.Width);
                        boxH = Math.Max(18, celda.Height);
                    }
                }
                catch { }

                if (!GlShearWallDraw.TryGetLengthInputLayout(vw, vh, boxW, boxH,
                        out int boxX, out int boxY, out double midpointLengthM))
                    return;

                var scr = pictureBox1.PointToScreen(new Point(boxX, boxY));
                var cliente = PointToClient(scr);
                mf.SyncGlFrameDrawLengthUi(this, cliente.X, cliente.Y, midpointLengthM);
                GlShearWallDraw.ApplyConstraintFromLengthCell();
            }
            catch { }
        }

        /// <summary>
        /// Follows the same pattern for shell drawing, except the value is an edge length and it
        /// goes through the main form's shell-specific length UI.
        /// </summary>
        private void SyncGlShellDrawLengthCell()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed) return;
                if (!GlShellDraw.IsLengthOverlayActive())
                {
                    var celda = mf.LengthInputBoxForGlGrip;
                    if (celda != null && !celda.IsDisposed && ReferenceEquals(celda.Parent, this))
                        mf.HideGlFrameDrawLengthCell();
                    return;
                }

                int vw = Math.Max(1, pictureBox1.ClientSize.Width);
                int vh = Math.Max(1, pictureBox1.ClientSize.Height);
                int boxW = 60, boxH = 22;
                try
                {
                    var celda = mf.LengthInputBoxForGlGrip;
                    if (celda != null)
                    {
                        boxW = Math.Max(40, celda.Width);
                        boxH = Math.Max(18, celda.Height);
                    }
                }
                catch { }

                if (!GlShellDraw.TryGetLengthInputLayout(vw, vh, boxW, boxH,
                        out int boxX, out int boxY, out double edgeLengthM))
                    return;

                var scr = pictureBox1.PointToScreen(new Point(boxX, boxY));
                var cliente = PointToClient(scr);
                mf.SyncGlShellDrawLengthUi(this, cliente.X, cliente.Y, edgeLengthM);
                // The constraint is applied only after a successful layout, so when the layout
                // fails neither the cell nor the constraint changes on that frame.
                GlShellDraw.ApplyConstraintFromLengthCell();
            }
            catch { }
        }
    }
}
