/*
 * Handles the 3D view's redraw broadcasts, orbit-centre retargeting, picking and rectangle
 * selection, the drag-rectangle overlay, switching between Camera (walk with mouse look) and
 * Manipulate (orbit) navigation, the projection toggle, localized toolbar texts and keyboard
 * input. Picking depends on PreparePickMatrices running first, so hit tests use the same viewport
 * and camera matrices as the drawn frame. SetNavMode, BeginMouseLook/EndMouseLook and the KeyDown
 * handler share navMode, lookArmed, moviendo, iskeyDown and tmrPaint. The key handler builds
 * moviendo as a movement code from the walk keys. The static helpers reach every open RenderForm
 * through the current preview, the split host's viewports and Application.OpenForms.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using MIBEZO.OpenGL;
using MIBEZO.ShearWallDesigner;
using Tao.OpenGl;


namespace MIBEZO
{
    public partial class RenderForm : System.Windows.Forms.Form
    {
        /// <summary>إعادة رسم كل نوافذ العرض ثلاثي الأبعاد المفتوحة بعد التنقل من المستكشف.</summary>
        public static void RedrawAllOpenForExplorerNav()
        {
            // Each stage has its own try, so a failure in one pass does not stop the later passes;
            // a form may be reached by more than one of these passes.
            try { SyncSectionBoxUiOnAllHosts(); } catch { }
            try
            {
                RenderForm cur = View3DGlPreview.Current;
                if (cur != null && !cur.IsDisposed)
                    cur.EnsureManipulateAndRedraw();
            }
            catch { }
            try
            {
                // Only viewports whose session is a rendered 3D view and that host a live embedded
                // RenderForm are redrawn; other view kinds are skipped.
                global::MIBEZO.Classes.ViewHosting.ViewSplitHost sh = global::MIBEZO.Classes.ViewHosting.DocumentViewService.SplitHost;
                if (sh != null)
                {
                    foreach (global::MIBEZO.Classes.ViewHosting.ViewportControl vp in sh.AllViewports())
                    {
                        if (vp?.Session == null || vp.Session.Kind != global::MIBEZO.Classes.ViewHosting.ViewKind.View3DRendered)
                            continue;
                        RenderForm gl = vp.EmbeddedRenderForm;
                        if (gl == null || gl.IsDisposed)
                            continue;
                        gl.EnsureManipulateAndRedraw();
                    }
                }
            }
            catch { }
            try
            {
                // Last pass covers any RenderForm open as a top-level form, whether or not it is
                // the current preview or embedded in a viewport.
                foreach (Form f in Application.OpenForms)
                {
                    RenderForm fr = f as RenderForm;
                    if (fr != null && !fr.IsDisposed)
                        fr.EnsureManipulateAndRedraw();
                }
            }
            catch { }
        }

        /// <summary>تغيير نمط العرض — مسار خفيف بدون «بناء».</summary>
        public static void RefreshAllOpenAfterRenderModeChange()
        {
            // The enhanced mesh cache is invalidated before the shared model-change refresh, so a
            // render mode change follows the same redraw path as a model edit without a full
            // build.
            global::MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.Invalidate();
            RefreshAllOpenAfterModelChange();
        }

        /// <summary>
        /// Marshals to the UI thread when needed, then runs in a fixed order: display surfaces
        /// (unless the caller says they are ready), GL context, CrearObjects, orbit retarget,
        /// redraw. Any exception ends the refresh silently.
        /// </summary>
        public void RefreshSceneAfterModelChange(bool surfacesAlreadyReady = false)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                // BeginInvoke throws when the window handle does not exist; that exception is
                // swallowed, so the refresh is dropped in that case.
                try { BeginInvoke(new Action(() => RefreshSceneAfterModelChange(surfacesAlreadyReady))); } catch { }
                return;
            }
            try
            {
                if (!surfacesAlreadyReady)
                    EnsureGlDisplaySurfaces();
                EnsureGlContextCurrentForInteraction();
                mainClass.CrearObjects();
                // The orbit retarget runs after CrearObjects so it works from the scene that call
                // produced.
                RetargetOrbitCenterAfterLayout();
                callUpdate();
            }
            catch { }
        }

        /// <summary>
        /// Acts only when the eye is orbit-relative or the view is in Manipulate mode. The eye
        /// coordinates saved before RetargetModelCenterPreserveLookAt are written back afterwards
        /// and the orbit-relative flag is forced on, so only the model centre moves. Returns early
        /// if the form is disposed or the GL view is not ready.
        /// </summary>
        public void RetargetOrbitCenterAfterLayout()
        {
            if (IsDisposed || !glViewReady)
                return;
            try
            {
                if (Camara.EyeIsRelativeToOrbit || navMode == ViewNavMode.Manipulate)
                {
                    bool wasOrbit = Camara.EyeIsRelativeToOrbit;
                    float ex = Camara.eyex;
                    float ey = Camara.eyey;
                    float ez = Camara.eyez;
                    Camara.RetargetModelCenterPreserveLookAt();
                    if (wasOrbit || navMode == ViewNavMode.Manipulate)
                    {
                        Camara.eyex = ex;
                        Camara.eyey = ey;
                        Camara.eyez = ez;
                        Camara.EyeIsRelativeToOrbit = true;
                        // The sky anchor is resynced only after the saved eye values are restored,
                        // so it matches the final camera.
                        Camara.SyncSkyAnchorFromModel();
                    }
                }
                // Runs even when the orbit branch is skipped, so formPos stays current for mouse
                // centring.
                RefreshFormScreenPos();
            }
            catch { }
        }

        /// <summary>كل النوافذ المفتوحة بعد حذف/تمرير — مركز المدار ثابت (ثبات الرؤية).</summary>
        public static void SnapAllOrbitsToVisibleModel()
        {
            ForEachOpenGlHost(gl =>
            {
                // The try sits inside the lambda, so a failure on one host does not stop the
                // remaining hosts from retargeting.
                try { gl.RetargetOrbitCenterAfterLayout(); } catch { }
            });
        }

        /// <summary>حدود الشاشة المرئية الحالية مركز مدار التنقل — تمنع القفز/الطفو بعد الحذف.</summary>
        public void SnapOrbitToVisibleModel()
        {
            if (IsDisposed || !glViewReady)
                return;
            // Reposts itself to the UI thread, and the retarget always runs there. A failed post
            // is ignored.
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(SnapOrbitToVisibleModel)); } catch { }
                return;
            }
            try
            {
                RetargetOrbitCenterAfterLayout();
            }
            catch { }
        }

        /// <summary>مصفوفات مطابقة للعرض لاختيار الكائنات تحت المؤشر.</summary>
        private void PreparePickMatrices(int vw, int vh)
        {
            try
            {
                // The GL context must be current before glViewport and the matrix calls, or they
                // would apply to another view's context.
                EnsureGlContextCurrentForInteraction();
                Gl.glViewport(0, 0, vw, vh);
                mainClass.Camara.PlaceCamera(vw, vh);
                // The camera mode is forced to match the navigation mode, FPS for Camera and
                // look-at for Manipulate, as SetNavMode does. This keeps the pick matrices
                // identical to those of the drawn frame.
                if (navMode == ViewNavMode.Camera)
                {
                    if (Camara.EyeIsRelativeToOrbit)
                        Camara.SwitchToFpsMode();
                    mainClass.Camara.ApplyMatrices();
                }
                else
                {
                    if (!Camara.EyeIsRelativeToOrbit)
                        Camara.SwitchToLookAtMode();
                    mainClass.Camara.ApplyMatrices();
                }
            }
            catch { }
        }

        /// <summary>
        /// Tests hits in priority order: pier name labels (only when unique names are shown), then
        /// 2D graphics, then model elements. The first hit wins and returns. Ctrl adds to the
        /// selection; without it, earlier selections are cleared.
        /// </summary>
        private void TryPickSelect(int mx, int my)
        {
            bool ctrl = (ModifierKeys & Keys.Control) == Keys.Control;
            // Clamped to at least 1, so a zero-sized picture box (for example while minimized)
            // still gives a valid viewport.
            int vw = Math.Max(pictureBox1.ClientSize.Width, 1);
            int vh = Math.Max(pictureBox1.ClientSize.Height, 1);
            PreparePickMatrices(vw, vh);

            // وسم الأسماء أعلى الجدار (داخل + خارج الحدود بنفس البطاقة) — قبل الرسومات/الأعمدة
            if (MIBEZO.ShearWallDesigner.PierViewOptions.UniqueNamesShow == 1
                && TryPickPierLabel(mx, my, ctrl))
            {
                return;
            }

            // الرسومات أولاً — لا نمسح التحديد مع Ctrl (إضافة)
            if (GlGraphicPick.TryHit(mx, my, out GlGraphicPick.Hit gHit))
            {
                // Without Ctrl, the work plan and 3D selections are cleared so the graphic hit
                // replaces them. With Ctrl, the hit is added.
                if (!ctrl)
                {
                    GlWorkPlan.ClearSelection();
                    GlSelection.ClearAll();
                }
                GlGraphicPick.ApplyHit(gHit, ctrl);
                try { RetargetOrbitsAfterSelectionChange(); } catch { /* ignore */ }
                callUpdate();
                // أخبر الشريط الجانبي ليفتح صفحة الـ Properties
                try { BeginInvoke(new Action(() => GlGraphicPick.NotifyMainFormProperties(true))); }
                catch { GlGraphicPick.NotifyMainFormProperties(true); }
                try { BeginInvoke(new Action(NotifyAuthoringViewsSelectionChanged)); }
                catch { NotifyAuthoringViewsSelectionChanged(); }
                return;
            }

            // A graphics miss without Ctrl clears plan and elevation graphic selections and tells
            // the main form no graphic is selected. This happens before the model hit test.
            if (!ctrl)
            {
                GraphicStore.ClearPlanSelection();
                GraphicStore.ClearElevSelection();
                GlGraphicPick.NotifyMainFormProperties(false);
            }

            // A miss with Ctrl held changes nothing and skips the redraw. Without Ctrl, a click on
            // empty space clears all selections.
            if (!GlPick.TryHit(mx, my, vw, vh, out GlPick.Hit hit))
            {
                if (!ctrl)
                {
                    GlWorkPlan.ClearSelection();
                    GlSelection.ClearAll();
                    try { RetargetOrbitsAfterSelectionChange(); } catch { /* ignore */ }
                    callUpdate();
                    try { BeginInvoke(new Action(NotifyAuthoringViewsSelectionChanged)); }
                    catch { NotifyAuthoringViewsSelectionChanged(); }
                }
                return;
            }

            // Unlike the graphic branch, a model hit clears the work plan selection even when Ctrl
            // is held.
            GlWorkPlan.ClearSelection();
            GlSelection.ApplyHit(hit, ctrl);

            try { RetargetOrbitsAfterSelectionChange(); } catch { /* ignore */ }
            callUpdate();
            try { BeginInvoke(new Action(NotifyAuthoringViewsSelectionChanged)); }
            catch { NotifyAuthoringViewsSelectionChanged(); }
        }

        private void TryRectSelect(int x0, int y0, int x1, int y1)
        {
            bool ctrl = (ModifierKeys & Keys.Control) == Keys.Control;
            int vw = Math.Max(pictureBox1.ClientSize.Width, 1);
            int vh = Math.Max(pictureBox1.ClientSize.Height, 1);
            // Turning off the interactive preview and the paint timer ends the drag's continuous
            // repaint before the final selection draw.
            MIBEZO.MainClass.InteractivePreview = false;
            try { tmrPaint.Enabled = false; } catch { /* ignore */ }
            PreparePickMatrices(vw, vh);
            if (!ctrl)
                GlWorkPlan.ClearSelection();
            // Graphic and model rectangle selection both run on the same screen rectangle. Only
            // the graphic result decides whether the properties page opens.
            bool anyGraphic = GlGraphicPick.SelectInScreenRect(x0, y0, x1, y1, ctrl);
            GlPick.SelectInScreenRect(x0, y0, x1, y1, ctrl);
            try { RetargetOrbitsAfterSelectionChange(); } catch { /* ignore */ }
            callUpdate();
            try { BeginInvoke(new Action(() => GlGraphicPick.NotifyMainFormProperties(anyGraphic))); }
            catch { GlGraphicPick.NotifyMainFormProperties(anyGraphic); }
            try { BeginInvoke(new Action(NotifyAuthoringViewsSelectionChanged)); }
            catch { NotifyAuthoringViewsSelectionChanged(); }
        }

        /// <summary>إعادة ضبط المدار وتحديث نوافذ الخطة والواجهات بعد تغيير التحديد.</summary>
        private void NotifyAuthoringViewsSelectionChanged()
        {
            // Each step is guarded separately, so a retarget failure still lets the authoring
            // views refresh.
            try { RetargetOrbitsAfterSelectionChange(); } catch { /* ignore */ }
            try { DocumentViewService.RefreshAuthoringViewsAfterGlSelection(); } catch { /* ignore */ }
        }

        /// <summary>مستطيل التحديد الباهت أثناء السحب (أخضر = تقاطع، أزرق = احتواء).</summary>
        private void DrawSelectionRectOverlay(int vw, int vh)
        {
            // Draws only while a drag is active and the pointer has moved, so a plain click shows
            // no rectangle.
            if (!selRectActive || !selRectMoved)
                return;
            int ax = selRectX0, ay = selRectY0, bx = selRectX1, by = selRectY1;
            // Dragging right to left selects by crossing. For example, a start x of 300 and a
            // current x of 120 give crossing = true and the green style.
            bool crossing = bx < ax; // السحب لليسار = تقاطع
            // The pushed attributes and the matrices pushed below are restored at the end, so the
            // overlay leaves depth test, lighting, texture, blend and line state as the 3D scene
            // set them.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            // Top and bottom are swapped so y grows downward, matching window pixel coordinates.
            // The selRect values are used as is; for example (0,0) is the top-left corner.
            Gl.glOrtho(0, vw, vh, 0, -1, 1);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            // Corners are normalized, so the quad is the same whichever direction the drag went.
            float x0 = Math.Min(ax, bx), x1 = Math.Max(ax, bx);
            float y0 = Math.Min(ay, by), y1 = Math.Max(ay, by);
            // The fill alpha is 40 of 255, about 16 percent opacity, so the model stays visible
            // under the rectangle.
            if (crossing) Gl.glColor4ub(40, 180, 80, 40);
            else Gl.glColor4ub(40, 120, 220, 40);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex2f(x0, y0);
            Gl.glVertex2f(x1, y0);
            Gl.glVertex2f(x1, y1);
            Gl.glVertex2f(x0, y1);
            Gl.glEnd();
            if (crossing) Gl.glColor3ub(30, 160, 70);
            else Gl.glColor3ub(30, 90, 200);
            Gl.glLineWidth(1.5f);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            // A dashed outline. The unchecked cast is needed because the literal exceeds the range
            // of short.
            Gl.glLineStipple(1, unchecked((short)0xF0F0));
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex2f(x0, y0);
            Gl.glVertex2f(x1, y0);
            Gl.glVertex2f(x1, y1);
            Gl.glVertex2f(x0, y1);
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            // Modelview and projection are popped in reverse order of pushing, ending in modelview
            // mode as most drawing code expects.
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopAttrib();
        }

        /// <summary>يبني مشاهد العقدة ثم يضبط الكاميرا (كمستكشف المشروع).</summary>
        public void RebuildSceneAndRefit(bool preferAuthoringCamera)
        {
            if (IsDisposed)
                return;
            try
            {
                // Steps in order: display surfaces, CrearObjects, fit to model, redraw, then the
                // eye value readout is updated. Any exception ends the sequence silently.
                EnsureGlDisplaySurfaces();
                mainClass.CrearObjects();
                FitViewPreservingNavMode();
                callUpdate();
                WriteEyeVal();
            }
            catch { }
        }

        /// <summary>إطار كامل للأسطح مع الإبقاء على نمط التنقل الحالي (مدار / تجوال).</summary>
        private void FitViewPreservingNavMode()
        {
            // After fitting, Camera mode switches the camera back to FPS, so walking continues
            // from the fitted position rather than in orbit form.
            Camara.FitViewToModel();
            if (navMode == ViewNavMode.Camera)
                Camara.SwitchToFpsMode();
        }

        private static bool IsWalkKey(Keys key)
        {
            // The walk keys are W, A, S, D, Z, X and the four arrows. These are the keys the
            // KeyDown handler maps to moviendo codes.
            return key == Keys.W || key == Keys.A || key == Keys.S || key == Keys.D
                || key == Keys.Z || key == Keys.X || key == Keys.Left || key == Keys.Right
                || key == Keys.Up || key == Keys.Down;
        }

        private static bool IsCameraFlyKey(Keys key)
        {
            // Q and E count as fly keys, so they are swallowed in orthographic mode. In
            // perspective mode KeyDown returns before handling them, because they are not walk
            // keys.
            return IsWalkKey(key) || key == Keys.Q || key == Keys.E;
        }

        /// <summary>هل الإسقاط الحالي متعامد (غير منظوري)؟</summary>
        private static bool IsGlOrthographic()
        {
            // A zero value means orthographic; any other value means perspective.
            return Myglobals.View3dGlPerspective == 0;
        }

        private static bool AnyWalkKeyDown()
        {
            // In orthographic projection walking is disabled, so no key counts as held.
            if (IsGlOrthographic())
                return false;
            // GetAsyncKeyState sets the high bit (0x8000) while a key is physically down. This
            // polls the live keyboard state rather than waiting for key events.
            return (GetAsyncKeyState((int)Keys.W) & 0x8000) != 0
                || (GetAsyncKeyState((int)Keys.A) & 0x8000) != 0
                || (GetAsyncKeyState((int)Keys.S) & 0x8000) != 0
                || (GetAsyncKeyState((int)Keys.D) & 0x8000) != 0
                || (GetAsyncKeyState((int)Keys.Z) & 0x8000) != 0
                || (GetAsyncKeyState((int)Keys.X) & 0x8000) != 0
                || (GetAsyncKeyState((int)Keys.Left) & 0x8000) != 0
                || (GetAsyncKeyState((int)Keys.Right) & 0x8000) != 0
                || (GetAsyncKeyState((int)Keys.Up) & 0x8000) != 0
                || (GetAsyncKeyState((int)Keys.Down) & 0x8000) != 0;
        }

        private void BeginMouseLook()
        {
            // Guarded by lookArmed, so repeated calls do not recentre the cursor again.
            if (lookArmed)
                return;
            lookArmed = true;
            try { pictureBox1.Focus(); } catch { /* ignore */ }
            this.Cursor = System.Windows.Forms.Cursors.Cross;
            // The cursor is warped to the stored look point, and MousePos is synced to it, so the
            // first mouse-move delta after arming is zero.
            CenterMouse();
            MousePos.X = MainClass.mouseX;
            MousePos.Y = MainClass.mouseY;
        }

        private void EndMouseLook()
        {
            if (!lookArmed)
                return;
            // Reverses BeginMouseLook: FPS navigation is turned off, MousePos is resynced so no
            // jump is applied, and the cursor matches the mode (hand for Manipulate).
            lookArmed = false;
            SetFpsNav(false);
            MousePos.X = MainClass.mouseX;
            MousePos.Y = MainClass.mouseY;
            this.Cursor = navMode == ViewNavMode.Manipulate ? System.Windows.Forms.Cursors.Hand
                : System.Windows.Forms.Cursors.Default;
            MainClass.InteractivePreview = false;
            callUpdate();
        }

        private void ApplyNavModeUiTexts()
        {
            ApplyVisibilityToolbarTexts();

            // Language 1 gives Arabic texts, 2 gives Russian, and any other value gives English.
            // The projection controls are null-checked because they may not exist.
            if (Myglobals.TheLanguage == 1)
            {
                groupBoxNav.Text = "التنقل";
                radioCamera.Text = "كاميرا";
                radioManipulate.Text = "تحريك";
                checkBoxShadow.Text = "ظل";
                if (groupBoxProjectionGl != null) groupBoxProjectionGl.Text = "الإسقاط";
                if (radioGlPerspective != null) radioGlPerspective.Text = "منظور";
                if (radioGlOrthographic != null) radioGlOrthographic.Text = "غير منظوري";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                groupBoxNav.Text = "Навигация";
                radioCamera.Text = "Камера";
                radioManipulate.Text = "Перемещение";
                checkBoxShadow.Text = "Тень";
                if (groupBoxProjectionGl != null) groupBoxProjectionGl.Text = "Проекция";
                if (radioGlPerspective != null) radioGlPerspective.Text = "Перспектива";
                if (radioGlOrthographic != null) radioGlOrthographic.Text = "Ортогональная";
            }
            else
            {
                groupBoxNav.Text = "Navigation";
                radioCamera.Text = "Camera";
                radioManipulate.Text = "Manipulate";
                checkBoxShadow.Text = "Shadow";
                if (groupBoxProjectionGl != null) groupBoxProjectionGl.Text = "Projection";
                if (radioGlPerspective != null) radioGlPerspective.Text = "Perspective";
                if (radioGlOrthographic != null) radioGlOrthographic.Text = "Orthographic";
            }

            ApplyEmbeddedMenuTexts();
        }

        private void SyncGlProjectionUiFromState()
        {
            if (radioGlPerspective == null || radioGlOrthographic == null)
                return;
            // The radios are written only when they disagree with the stored projection flag, so
            // the UI follows the state.
            bool perspective = Myglobals.View3dGlPerspective != 0;
            if (radioGlPerspective.Checked != perspective)
                radioGlPerspective.Checked = perspective;
            if (radioGlOrthographic.Checked == perspective)
                radioGlOrthographic.Checked = !perspective;
        }

        private void ApplyGlProjectionMode(bool perspective)
        {
            Myglobals.View3dGlPerspective = perspective ? 1 : 0;
            // Switching to orthographic resets the scale from the eye and clears moviendo and
            // iskeyDown. Walk keys are ignored in that mode, so no movement could otherwise be
            // stopped.
            if (!perspective)
            {
                Camara.ResetOrthographicScaleFromEye();
                moviendo = 0;
                iskeyDown = 0;
            }
            // The choice is saved to the options, then the radios and embedded menu are synced.
            // The camera is re-placed with the current size so the new projection applies on the
            // next draw.
            Myglobals.SaveOptions();
            SyncGlProjectionUiFromState();
            SyncEmbeddedMenuFromState();
            try
            {
                int vw = Math.Max(1, pictureBox1.ClientSize.Width);
                int vh = Math.Max(1, pictureBox1.ClientSize.Height);
                mainClass.Camara.PlaceCamera(vw, vh);
            }
            catch { }
            callUpdate();
        }

        private void radioGlProjection_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            // A radio change fires for both the button being unchecked and the one being checked.
            // Only the checked one proceeds, so the mode is applied once.
            if (rb == null || !rb.Checked)
                return;
            ApplyGlProjectionMode(radioGlPerspective.Checked);
        }

        private void SetNavMode(ViewNavMode mode)
        {
            // Returns early only when the mode already matches and the UI agrees: in Camera, the
            // radio is checked and look is armed; in Manipulate, the radio is checked and look is
            // off. Otherwise the mode is reapplied in full.
            if (navMode == mode && ((mode == ViewNavMode.Camera && radioCamera.Checked && lookArmed)
                || (mode == ViewNavMode.Manipulate && radioManipulate.Checked && !lookArmed)))
                return;

            navMode = mode;
            // All drag, zoom, FPS and key-movement state is reset, so nothing from the previous
            // mode keeps moving the camera.
            dragActive = false;
            SetDragOrbit(false);
            SetDragPan(false);
            ClearZoomActive();
            SetFpsNav(false);
            iskeyDown = 0;
            moviendo = 0;

            if (mode == ViewNavMode.Camera)
            {
                // Setting Checked here raises radioCamera_CheckedChanged, which calls SetNavMode
                // again; the early-return test above decides whether that nested call does work.
                if (!radioCamera.Checked)
                    radioCamera.Checked = true;
                Camara.SwitchToFpsMode();
                // تجوال الداخل: نبدأ من منتصف الإطار، لا من موضع مؤشر الماوس مباشرة.
                MainClass.mouseX = Math.Max(1, pictureBox1.ClientSize.Width / 2);
                MainClass.mouseY = Math.Max(1, pictureBox1.ClientSize.Height / 2);
                // formPos is refreshed before BeginMouseLook centres the cursor, so the warp uses
                // the box's current screen position.
                RefreshFormScreenPos();
                MousePos.X = MainClass.mouseX;
                MousePos.Y = MainClass.mouseY;
                // A 16 ms timer gives continuous repaint, about 60 frames a second, while walking.
                tmrPaint.Interval = 16;
                tmrPaint.Enabled = true;
                BeginMouseLook();
                callUpdate();
                WriteEyeVal();
            }
            else
            {
                EndMouseLook();
                if (!radioManipulate.Checked)
                    radioManipulate.Checked = true;
                this.Cursor = System.Windows.Forms.Cursors.Hand;
                Camara.SwitchToLookAtMode();
                // The paint timer stays on while startup redraw frames remain. Otherwise
                // Manipulate mode repaints on demand.
                if (startupRedrawFrames <= 0)
                    tmrPaint.Enabled = false;
                callUpdate();
                WriteEyeVal();
            }

            // اجعل صف الإسقاط للنافذة يتبع آخر زر تم تفعيله (ثلاثي/داخلي/خارجي) — بمجرد التفعيل بدون ضغط إضافي.
            SyncEmbeddedMenuFromState();
        }

        private void RefreshFormScreenPos()
        {
            try
            {
                // PointToScreen gives the screen position of the picture box's top-left corner.
                // The fallback stores its Left/Top position inside the parent instead.
                Point p = pictureBox1.PointToScreen(Point.Empty);
                formPos = p;
            }
            catch
            {
                formPos = new Point(pictureBox1.Left, pictureBox1.Top);
            }
        }

        /// <summary>أعد الماوس إلى موضع الوجهة (داخل الإطار — يُثبَّت دوماً في جلسة الداخل).</summary>
        public void CenterMouse()
        {
            RefreshFormScreenPos();
            // The cursor is placed at the box's screen origin plus the stored look point. For
            // example, formPos (100, 200) with mouseX 400 and mouseY 300 gives cursor (500, 500).
            Cursor.Position = new Point(formPos.X + MainClass.mouseX, formPos.Y + MainClass.mouseY);
        }

        private void radioCamera_CheckedChanged(object sender, EventArgs e)
        {
            // Only the newly checked radio acts; the event for the button being unchecked is
            // ignored.
            if (radioCamera.Checked)
                SetNavMode(ViewNavMode.Camera);
        }

        private void radioManipulate_CheckedChanged(object sender, EventArgs e)
        {
            if (radioManipulate.Checked)
                SetNavMode(ViewNavMode.Manipulate);
        }

        private void RenderForm_KeyDown(object sender, KeyEventArgs e)
        {
            // While mutation input is blocked, every key is swallowed before any shortcut or
            // navigation handling.
            if (IsMutationInputBlocked)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Edit shortcuts take priority over Escape, Delete and the walk keys.
            if (TryHandleEditShortcut(e.KeyCode, e.Control, e.Shift))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Escape undoes the most specific active state first: a drag rectangle, then the work
            // plan selection, each grip edit, opening grips, then the selection. Only one of these
            // applies per press.
            if (e.KeyCode == Keys.Escape)
            {
                if (selRectActive)
                {
                    selRectActive = false;
                    selRectMoved = false;
                    // Clearing the rectangle drag also re-enables sibling view refresh and
                    // releases mouse capture, which the drag had taken.
                    DocumentViewService.SuppressSiblingRefreshForSelectionDrag = false;
                    MIBEZO.MainClass.InteractivePreview = false;
                    try { tmrPaint.Enabled = false; } catch { /* ignore */ }
                    pictureBox1.Capture = false;
                    this.Cursor = navMode == ViewNavMode.Manipulate ? System.Windows.Forms.Cursors.Hand
                        : System.Windows.Forms.Cursors.Default;
                    callUpdate();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
                if (GlWorkPlan.ClearSelection())
                {
                    callUpdate();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (CancelArchWallGripEdit())
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (CancelRoofFootprintGripEdit())
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (CancelSlabFootprintGripEdit())
                {
                    // ESC: إنهاء تحرير مسقط البلاطة
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (CancelStairPathGripEdit())
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (CancelRailingPathGripEdit())
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (GlWallOpeningGrip.TryEscape() || GlSlabOpeningGrip.TryEscape())
                {
                    MainClass.InteractivePreview = false;
                    this.Cursor = navMode == ViewNavMode.Manipulate ? System.Windows.Forms.Cursors.Hand
                        : System.Windows.Forms.Cursors.Default;
                    callUpdate();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else
                {
                    bool cableSel = false;
                    // A cable selection or highlight counts as a selection too. A failure reading
                    // it counts as none.
                    try { cableSel = CableUi.SelectedCount() > 0 || CableUi.Highlight > 0; } catch { /* ignore */ }
                    if (GlSelection.AnySelected() || cableSel)
                    {
                        GlArchWallBaseGrip.Cancel();
                        GlRoofFootprintGrip.Cancel();
                        GlSlabFootprintGrip.Cancel();
                        GlStairPathGrip.Cancel();
                        GlRailingPathGrip.Cancel();
                        GlSelection.ClearAll();
                        try { CableUi.ClearSelection(); } catch { /* ignore */ }
                        RefreshAllOpenSelectionDisplay();
                        NotifyAuthoringViewsSelectionChanged();
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                    }
                    // Checked whether or not a selection was cleared, so a single Escape in Camera
                    // mode can clear the selection and return to Manipulate.
                    if (navMode == ViewNavMode.Camera)
                    {
                        SetNavMode(ViewNavMode.Manipulate);
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                    }
                }
            }
            else if (e.KeyCode == Keys.Delete)
            {
                // Delete first removes a selected wall or slab opening, then a hovered stair path
                // vertex. Member deletion is reached only when neither applies.
                if (GlWallOpeningGrip.TryDeleteSelected() || GlSlabOpeningGrip.TryDeleteSelected())
                {
                    MainClass.InteractivePreview = false;
                    callUpdate();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (GlStairPathGrip.TryDeleteHoveredVertex())
                {
                    MainClass.InteractivePreview = false;
                    callUpdate();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (Myglobals.StructureIsBlocked == 0 && GlSelection.AnySelected())
                {
                    try
                    {
                        MainForm mf = MainForm.TryGetMainForm();
                        if (mf != null)
                        {
                            Form1Modules mod = new Form1Modules();
                            mod.DeleteMembers();
                    RefreshAllOpenAfterModelChange();
                        }
                    }
                    catch { }
                    e.Handled = true;
                }
            }
            else if (e.KeyCode == Keys.C && navMode == ViewNavMode.Camera && !lookArmed)
            {
                // إعادة تفعيل النظر بالماوس في وضع الكاميرا — دون التعارض مع Ctrl+C أو النسخ/اللصق النشط.
                if (e.Control || StructuralCopyPaste.IsActive)
                    return;
                BeginMouseLook();
                tmrPaint.Enabled = true;
                e.Handled = true;
            }
            else if (IsCameraFlyKey(e.KeyCode))
            {
                // Ctrl or Alt combinations are left unhandled, so shortcuts using these keys are
                // not treated as movement.
                if (e.Control || e.Alt)
                    return;
                if (IsGlOrthographic())
                {
                    moviendo = 0;
                    iskeyDown = 0;
                    e.Handled = true;
                    return;
                }
                // In perspective mode Q and E stop here unhandled, so only walk keys change
                // moviendo.
                if (!IsWalkKey(e.KeyCode))
                    return;
                iskeyDown = 1;

                // moviendo codes one direction as a digit: W=1, S=2, left=3, right=4, up=5,
                // down=6. A second key forms a two-digit code with the smaller digit first; for
                // example A then W, or W then A, both give 13.
                if (e.KeyCode == Keys.W)
                {
                    if (moviendo == 0) moviendo = 1;
                    if (moviendo == 3) moviendo = 13;
                    if (moviendo == 4) moviendo = 14;
                    if (moviendo == 5) moviendo = 15;
                    if (moviendo == 6) moviendo = 16;
                }
                if (e.KeyCode == Keys.S)
                {
                    // Opposite keys do not combine. With W held (moviendo 1), pressing S matches
                    // no case and moviendo stays 1. A third key also leaves a two-digit code
                    // unchanged.
                    if (moviendo == 0) moviendo = 2;
                    if (moviendo == 3) moviendo = 23;
                    if (moviendo == 4) moviendo = 24;
                    if (moviendo == 5) moviendo = 25;
                    if (moviendo == 6) moviendo = 26;
                }
                if (e.KeyCode == Keys.A || e.KeyCode == Keys.Left)
                {
                    if (moviendo == 0) moviendo = 3;
                    if (moviendo == 1) moviendo = 13;
                    if (moviendo == 2) moviendo = 23;
                    if (moviendo == 5) moviendo = 35;
                    if (moviendo == 6) moviendo = 36;
                }
                if (e.KeyCode == Keys.D || e.KeyCode == Keys.Right)
                {
                    if (moviendo == 0) moviendo = 4;
                    if (moviendo == 1) moviendo = 14;
                    if (moviendo == 2) moviendo = 24;
                    if (moviendo == 5) moviendo = 45;
                    if (moviendo == 6) moviendo = 46;
                }
                if (e.KeyCode == Keys.Z || e.KeyCode == Keys.Up)
                {
                    if (moviendo == 0) moviendo = 5;
                    if (moviendo == 1) moviendo = 15;
                    if (moviendo == 2) moviendo = 25;
                    if (moviendo == 3) moviendo = 35;
                    if (moviendo == 4) moviendo = 45;
                }
                if (e.KeyCode == Keys.X || e.KeyCode == Keys.Down)
                {
                    if (moviendo == 0) moviendo = 6;
                    if (moviendo == 1) moviendo = 16;
                    if (moviendo == 2) moviendo = 26;
                    if (moviendo == 3) moviendo = 36;
                    if (moviendo == 4) moviendo = 46;
                }

                // Camera mode moves through the paint timer. Manipulate mode applies the step with
                // a single immediate redraw, after syncing MousePos so no mouse delta is added.
                MainClass.InteractivePreview = true;
                if (navMode == ViewNavMode.Camera)
                    tmrPaint.Enabled = true;
                else
                {
                    MousePos.X = MainClass.mouseX;
                    MousePos.Y = MainClass.mouseY;
                    callUpdate();
                    WriteEyeVal();
                }
                e.Handled = true;
            }
        }
    }
}
