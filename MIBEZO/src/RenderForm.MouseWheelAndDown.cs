/*
 * Handles mouse-wheel and mouse-down input for the OpenGL picture box, and feeds the cursor's
 * model coordinates to the main form's status labels. The wheel handler does one of two things: in
 * Manipulate mode it queues a zoom about the cursor, and otherwise it runs one zoom step through
 * the `moviendo` flag and `callUpdate`, then rewrites the camera-eye labels. Mouse-down sends the
 * click to the first active drawing or editing tool in a fixed priority order. If no tool is
 * active, it starts mouse look, a pan or orbit drag, a grip or section-box drag, or a selection
 * rectangle, depending on the navigation mode and the button. `SyncMainFormCursorCoords` hides or
 * fills the X/Y/Z labels using `TryResolveStatusBarCoords`, which tries an object snap first and
 * then a free 3D pick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ETABSv1;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;

using Tao.OpenGl;
using MIBEZO.Classes.ViewHosting;
using System.Linq;

namespace MIBEZO
{
	public partial class RenderForm : Form
	{
        /// <summary>
        /// Wheel zoom: Manipulate mode defers the zoom to `QueueDeferredWheelZoom`, while the other
        /// modes zoom immediately through one `callUpdate` pass with `moviendo` and `iskeyDown`
        /// set.
        /// </summary>
        private void mouseWheel(object sender, MouseEventArgs e)
        {
            // While input that could change the model is blocked, the wheel is ignored entirely,
            // including zoom.
            if (IsMutationInputBlocked) return;
            ActivateEmbeddedDocumentTab();

            // Navegação "Manipular modelo": zoom à roda em torno do ponto sob o cursor,
            // medido nas coordenadas do PictureBox mesmo quando o evento chega de outro controlo.
            if (navMode == ViewNavMode.Manipulate)
            {
                // `Math.Max(1, ...)` keeps the view size at least 1 pixel when the picture box is
                // collapsed, so the zoom code never receives a zero width or height.
                int viewW = Math.Max(1, pictureBox1.ClientSize.Width);
                int viewH = Math.Max(1, pictureBox1.ClientSize.Height);
                int cursorX = e.X, cursorY = e.Y;
                try
                {
                    // When the wheel event is raised by another control, `e.X`/`e.Y` are relative
                    // to that control, so the screen cursor position is converted into picture-box
                    // coordinates instead. A failed conversion leaves the event's own coordinates
                    // in place.
                    if (!object.ReferenceEquals(sender, pictureBox1) && pictureBox1 != null)
                    {
                        Point cp = pictureBox1.PointToClient(Cursor.Position);
                        cursorX = cp.X;
                        cursorY = cp.Y;
                    }
                }
                catch { }
                // Any analysis-diagram hover is cleared before the view changes.
                GlAnalysisDiagramOverlay.ClearHover();
                // `e.Delta` is passed unchanged, so its sign (positive away from the user) decides
                // zoom direction inside the queued zoom.
                QueueDeferredWheelZoom(cursorX, cursorY, viewW, viewH, e.Delta);
                return;
            }

            // Non-Manipulate path: `callUpdate` reads `moviendo` (200 for in, 100 for out) and
            // `iskeyDown` during this one pass. Both are reset to 0 right after, so later repaints
            // do not zoom again.
            MarkZoomActive();
            iskeyDown = 1;
            if (e.Delta > 0)
            {
                this.moviendo = 200; // zoom in

            }
            else
            {
                this.moviendo = 100; // zoom out
            }
            // The cursor is centred before the update that applies the zoom step.
            CenterMouse();
            callUpdate();
            this.moviendo = 0;
            iskeyDown = 0;
            // The camera-eye labels are refreshed only after the zoom has been applied by
            // `callUpdate`.
            WriteEyeVal();
        }
        /// <summary>
        /// Shows the camera eye position rounded to 2 decimals with a metre suffix, e.g. 12.3456
        /// becomes "12.35 m". Note the mapping: label9 shows eyex, label10 shows eyez and label11
        /// shows eyey.
        /// </summary>
        private void WriteEyeVal()
        {
            this.label9.Text = Math.Round(Camara.eyex, 2).ToString() + " m";
            this.label10.Text = Math.Round(Camara.eyez, 2).ToString() + " m";
            this.label11.Text = Math.Round(Camara.eyey, 2).ToString() + " m";
        }

        /// <summary>
        /// Refresca as etiquetas <c>LBLX</c>/<c>LBLY</c>/<c>LBLZ</c> do <c>MainForm</c> com as
        /// coordenadas sob o cursor; esconde-as durante um arrasto, um rectângulo de
        /// selecção ou com o cursor sobre o ViewCube.
        /// </summary>
        /// <param name="pickReady"><c>true</c> se o chamador já executou
        /// <see cref="PreparePickMatrices"/> nesta frame; caso contrário preparamos
        /// aqui.</param>
        private void SyncMainFormCursorCoords(int mouseX, int mouseY, int viewW, int viewH, bool pickReady = false)
        {
            // Every exception is swallowed, so the coordinate readout can never interrupt mouse
            // handling; on failure the labels keep their previous state.
            try
            {
                // The main form may not exist or may already be closed; in that case nothing is
                // shown.
                MainForm mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed)
                    return;
                // Gesto local prioritário: arrasto, selecção, ViewCube.
                if (dragActive || selRectActive || GlViewCube.HitTest(mouseX, mouseY, viewW, viewH))
                {
                    // During a drag, a selection rectangle or a ViewCube hover, the labels are
                    // hidden rather than left with stale values.
                    ClearMainFormCursorCoords(mf);
                    return;
                }
                // Callers that already prepared the pick matrices for this frame pass `pickReady`
                // to avoid recomputing them; otherwise the picks below would use the matrices of
                // an earlier frame.
                if (!pickReady)
                    PreparePickMatrices(viewW, viewH);

                double amsX, amsY, amsZ;
                // If neither a snap nor a free pick hits geometry, the labels are hidden instead
                // of showing the last position.
                if (!TryResolveStatusBarCoords(mouseX, mouseY, viewW, viewH, out amsX, out amsY, out amsZ))
                {
                    ClearMainFormCursorCoords(mf);
                    return;
                }

                // `RoundingL` is the number of decimals, e.g. with `roundN` = 3 and `amsX` =
                // 1.23456 the label reads "X= 1.235". The labels are made visible again here
                // because the clear paths hide them.
                int roundN = Myglobals.RoundingL;
                mf.LBLX.Visible = true;
                mf.LBLY.Visible = true;
                mf.LBLZ.Visible = true;

                mf.LBLX.Text = "X= " + Math.Round(amsX, roundN).ToString();
                mf.LBLY.Text = "Y= " + Math.Round(amsY, roundN).ToString();
                mf.LBLZ.Text = "Z= " + Math.Round(amsZ, roundN).ToString();
            }
            catch { }
        }

        /// <summary>
        /// Hides the three coordinate labels; `mf` is checked again, so it can be called with a
        /// null or disposed form.
        /// </summary>
        private static void ClearMainFormCursorCoords(MainForm mf)
        {
            if (mf == null || mf.IsDisposed) return;
            mf.LBLX.Visible = false;
            mf.LBLY.Visible = false;
            mf.LBLZ.Visible = false;
        }

        /// <summary>
        /// Resolve o ponto sob o cursor para o rodapé: OSNAP primeiro,
        /// depois pick livre 3D.
        /// </summary>
        private static bool TryResolveStatusBarCoords(
            int mouseX, int mouseY, int viewW, int viewH,
            out double amsX, out double amsY, out double amsZ)
        {
            // All outputs are zeroed first because every return path, including the failures, must
            // assign them.
            amsX = amsY = amsZ = 0.0;
            // A view narrower or shorter than 2 pixels gives no coordinates.
            if (viewW < 2 || viewH < 2)
                return false;

            // The plane filter is cleared before the snap query so that any filter left active
            // does not restrict this lookup. The `finally` clears it again on every exit path,
            // including the successful returns.
            GlFrameOsnap.ClearPlaneFilter();
            try
            {
                GlFrameOsnap.Result snap;
                // A snap result wins over the free pick, so the readout lands on snap points when
                // one is under the cursor.
                if (GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, 0, 0, 0, false, out snap))
                {
                    amsX = snap.X;
                    amsY = snap.Y;
                    amsZ = snap.Z;
                    return true;
                }

                GlFrameOsnap.Result free;
                // The free pick counts only when the call succeeds and the result also reports
                // `Hit`; otherwise the method falls through to `false`.
                if (GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out free) && free.Hit)
                {
                    amsX = free.X;
                    amsY = free.Y;
                    amsZ = free.Z;
                    return true;
                }
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }
            return false;
        }

        /// <summary>
        /// Mouse-down dispatch: each active tool is checked in the order below, and the first
        /// active one consumes the click. Only the graphic-text tool can pass a click on to the
        /// navigation and selection handling that follows.
        /// </summary>
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
		{
            // Blocked input ignores every button, including navigation presses.
            if (IsMutationInputBlocked) return;
            ActivateEmbeddedDocumentTab();
            // Copiar/colar: clique esquerdo passa à ferramenta; direito cancela.
			if (GlCopyPaste.IsActive)
			{
				// Right click cancels the tool. It clears `_rightClickMenuPending` so no context
				// menu is shown for this press, turns off the interactive preview, and restores
				// the navigation cursor (Hand in Manipulate mode, Default otherwise). The tool
				// branches below repeat this pattern.
				if (e.Button == MouseButtons.Right)
				{
					GlCopyPaste.TryCancelOnEscape();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					// The picture box takes focus so later key input goes to the viewport; a focus
					// failure is ignored.
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					// A click on the ViewCube always takes precedence over the tool's own
					// left-click handling.
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					// Pick matrices must be built for the current view size before the tool's hit
					// testing, or its screen-to-model picks would use outdated projections.
					PreparePickMatrices(vw, vh);
					GlCopyPaste.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
			// Mover elementos: escolha de pontos; direito cancela.
			if (GlElementMove.IsPickingPoints)
			{
				if (e.Button == MouseButtons.Right)
				{
					GlElementMove.TryCancelOnEscape();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					// `PickNumber` is read before the click because `TryHandleLeftClick` may
					// change it. The repaint is skipped only when the click started at pick 2 and
					// left it at 0: 2 going to 0 gives no update, 2 going to 1 repaints, and 1
					// going to 0 repaints.
					bool isRefPoint = Myglobals.PickNumber == 2;
					GlElementMove.TryHandleLeftClick(e.X, e.Y, vw, vh, this);
					this.Cursor = Cursors.Cross;
					if (!isRefPoint || Myglobals.PickNumber != 0)
						callUpdate();
					return;
				}
			}
			// Escolha de pontos 3D; direito cancela.
			if (GlPointPick.IsActive)
			{
				if (e.Button == MouseButtons.Right)
				{
					GlPointPick.TryCancelOnRightClick();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlPointPick.TryHandleLeftClick(e.X, e.Y, vw, vh);
					// The cross cursor stays only while the point pick is still active after this
					// click; once it ends, the navigation cursor returns.
					this.Cursor = GlPointPick.IsActive ? Cursors.Cross :
						(navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default);
					callUpdate();
					return;
				}
			}
			// Aberturas em lajes: tratadas pelo desenho de shells.
			if (GlSlabOpeningPlace.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					// Slab openings are drawn by the shell-drawing tool, so both cancel and click
					// go to `GlShellDraw`.
					GlShellDraw.CancelDraw();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlShellDraw.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
			// Aberturas em paredes.
			if (GlWallOpeningPlace.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					GlWallOpeningPlace.CancelDraw();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlWallOpeningPlace.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
			// Aberturas em arcos: mesma lógica que paredes.
			if (GlArchOpeningPlace.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					GlArchOpeningPlace.CancelDraw();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlArchOpeningPlace.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
			// Vínculos e cabos.
			if (GlLinkDraw.IsDrawMode || GlCableDraw.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					// In link or cable mode, right click opens the active tool's properties
					// instead of cancelling, and the tool stays armed with the cross cursor.
					MainForm mfLink = MainForm.TryGetMainForm();
					// Direito abre as propriedades da ferramenta activa.
                    if (GlLinkDraw.IsDrawMode && mfLink != null && !mfLink.IsDisposed)
					{
                        mfLink.ShowModalElementProperties(new LinkPropertiesForm());
                        // The link property grid is refreshed only when `PropertyGridchoice` is
                        // 26.
                        if (Myglobals.PropertyGridchoice == 26)
							mfLink.RefreshLinkPropertyGrid();
						_rightClickMenuPending = false;
						MainClass.InteractivePreview = false;
						this.Cursor = Cursors.Cross;
						callUpdate();
						return;
					}
					if (GlCableDraw.IsDrawMode && mfLink != null && !mfLink.IsDisposed)
					{
						mfLink.ShowCableProperties();
						_rightClickMenuPending = false;
						MainClass.InteractivePreview = false;
						this.Cursor = Cursors.Cross;
						callUpdate();
						return;
					}
					// Caso contrário, volta à selecção e desarma as ferramentas.
					if (mfLink != null && !mfLink.IsDisposed)
					{
						mfLink.ActivateSelectTool();
						try { CableDrawController.Disarm(); } catch { }
					}
					else
					{
						// Without a usable main form, both drawing controllers are disarmed
						// directly; a failure while disarming the cable controller is ignored.
						LinkDrawController.Disarm();
						try { CableDrawController.Disarm(); } catch { }
					}
					// After disarming, both hovers are cleared so no highlight from the tools
					// remains on screen.
					GlLinkDraw.ClearHover();
                    GlCableDraw.ClearHover();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
                    // The link tool gets the click first; the cable tool sees it only when the
                    // link tool reports it did not handle it.
                    if (!GlLinkDraw.TryHandleLeftClick(e.X, e.Y, vw, vh)) GlCableDraw.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
			// Fundações por estacas.
			if (GlPileFoundationDraw.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					// Right click is handed entirely to the pile tool's own handler, which decides
					// what it cancels.
					GlPileFoundationDraw.TryHandleRightClick();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlPileFoundationDraw.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
			// Desenho de frames.
			if (GlFrameDraw.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					// Direito cancela o desenho.
					GlFrameDraw.CancelDraw();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlFrameDraw.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
            // Shear-wall drawing follows the same cancel and click pattern as frame drawing.
            if (GlShearWallDraw.IsDrawMode)
            {
                if (e.Button == MouseButtons.Right)
                {
                    GlShearWallDraw.CancelDraw();
                    _rightClickMenuPending = false;
                    MainClass.InteractivePreview = false;
                    this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
                    callUpdate();
                    return;
                }
                if (e.Button == MouseButtons.Left)
                {
                    try { pictureBox1.Focus(); } catch { }
                    int vw = Math.Max(1, pictureBox1.ClientSize.Width);
                    int vh = Math.Max(1, pictureBox1.ClientSize.Height);
                    if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
                    {
                        GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
                        return;
                    }
                    PreparePickMatrices(vw, vh);
                    GlShearWallDraw.TryHandleLeftClick(e.X, e.Y, vw, vh);
                    this.Cursor = Cursors.Cross;
                    callUpdate();
                    return;
                }
            }
            // Desenho de shells.
            if (GlShellDraw.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					// Direito cancela o contorno.
					GlShellDraw.CancelDraw();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlShellDraw.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
			// Escadas: após cada clique o foco vai para a entrada do comprimento; direito cancela.
			if (GlStairDraw.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					GlStairDraw.CancelDraw();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					// Unlike the other tools, the picture box takes focus only for a ViewCube
					// click, because after a drawing click focus is sent to the stair length input
					// instead.
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						try { pictureBox1.Focus(); } catch { }
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlStairDraw.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					try
					{
						MainForm mfStair = MainForm.TryGetMainForm();
						// `BeginInvoke` queues the focus change to run after this mouse-down
						// handler returns, so it takes effect after the click's own processing.
						// The main form is captured before queuing, and any failure is swallowed.
						BeginInvoke((MethodInvoker)(() =>
						{
							try { mfStair?.ForceFocusStairLengthInputNow(); } catch { }
						}));
					}
					catch { }
					return;
				}
			}
			// Guarda-corpos: direito termina ou cancela.
			if (GlRailingDraw.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					// One right-click handler either finishes the railing or cancels it.
					GlRailingDraw.TryFinishOrCancelOnRightClick();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlRailingDraw.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
			// Telhados: direito cancela.
			if (GlRoofDraw.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					GlRoofDraw.CancelDraw();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlRoofDraw.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
			// Paredes em arco.
			if (GlArchWallDraw.IsDrawMode)
			{
				if (e.Button == MouseButtons.Right)
				{
					// Cancela o desenho atual.
					GlArchWallDraw.CancelDraw();
					_rightClickMenuPending = false;
					MainClass.InteractivePreview = false;
					this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
					callUpdate();
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					GlArchWallDraw.TryHandleLeftClick(e.X, e.Y, vw, vh);
					this.Cursor = Cursors.Cross;
					callUpdate();
					return;
				}
			}
			// Textos gráficos.
			if (GlGraphicTextDraw.IsToolActive())
			{
				if (e.Button == MouseButtons.Right)
				{
					// Right click is consumed only when the text tool confirms it cancelled
					// something; otherwise the press falls through to the context-menu handling
					// below.
					if (GlGraphicTextDraw.TryCancelOnEscape())
					{
						_rightClickMenuPending = false;
						MainClass.InteractivePreview = false;
						this.Cursor = navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default;
						callUpdate();
						return;
					}
				}
				else if (e.Button == MouseButtons.Left)
				{
					try { pictureBox1.Focus(); } catch { }
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					PreparePickMatrices(vw, vh);
					// A left click the text tool does not handle also falls through, to navigation
					// and selection.
					if (GlGraphicTextDraw.TryHandleLeftClick(e.X, e.Y, vw, vh, pictureBox1))
					{
						this.Cursor = Cursors.Cross;
						callUpdate();
						return;
					}
				}
			}
			// No modo "Câmera": o direito adia o menu de contexto; os outros botões
			// iniciam o olhar com o rato.
			if (navMode == ViewNavMode.Camera)
			{
				// Right click only records its position and marks the context menu as pending; no
				// menu is opened here.
				if (e.Button == MouseButtons.Right) { _rightClickMenuPending = true; _rightClickX = e.X; _rightClickY = e.Y; }
				else
				{
					try { pictureBox1.Focus(); } catch { }
					// `lookArmed` keeps repeated presses from restarting mouse look or re-arming
					// the paint timer.
					if (!lookArmed)
					{
						this.BeginMouseLook();
						// Tick de paint a ~60 Hz enquanto a câmera se move.
						this.tmrPaint.Interval = 16;
						this.tmrPaint.Enabled = true;
					}
				}
			}
			else
			{
				// Shift is sampled at the moment of the press; it decides between orbit and the
				// non-orbit middle drag.
				bool orbitRequested = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
				// `dragLeftButton` is reset on every press and set again only by a middle-button
				// drag without Shift.
				dragLeftButton = false;
				if (e.Button == MouseButtons.Middle)
				{
					dragActive = true;
					GlAnalysisDiagramOverlay.ClearHover();
					SetDragPan(false);
					if (orbitRequested) { SetDragOrbit(true); Camara.BeginOrbitGesture(); GlSectionBox.SetShowRotateGrips(true); }
					else { SetDragOrbit(false); dragLeftButton = true; }
				}
				else if (e.Button == MouseButtons.Right) { _rightClickMenuPending = true; _rightClickX = e.X; _rightClickY = e.Y; return; }
				else if (e.Button == MouseButtons.Left)
				{
					// For a left click, the order is ViewCube, then work plane, then section box,
					// then the grips; the first that accepts the click ends handling.
					int vw = Math.Max(1, pictureBox1.ClientSize.Width);
					int vh = Math.Max(1, pictureBox1.ClientSize.Height);
					if (GlViewCube.HitTest(e.X, e.Y, vw, vh))
					{
						GlViewCube.TryHandleClick(e.X, e.Y, vw, vh);
						return;
					}
					// Picks prontos antes dos testes do plano de trabalho, da caixa de corte e dos grips.
					PreparePickMatrices(vw, vh);
					if (GlWorkPlan.TryHandleLeftDown(e.X, e.Y, vw, vh))
					{
						// Mouse capture keeps the work-plane drag receiving move events when the
						// cursor leaves the picture box.
						if (GlWorkPlan.IsDragging) { pictureBox1.Capture = true; this.Cursor = Cursors.SizeAll; GlAnalysisDiagramOverlay.ClearHover(); MainClass.InteractivePreview = true; }
						callUpdate();
						return;
					}
					if (GlSectionBox.TryBeginDrag(e.X, e.Y, vw, vh))
					{
						pictureBox1.Capture = true;
						this.Cursor = Cursors.SizeAll;
						GlAnalysisDiagramOverlay.ClearHover();
						MainClass.InteractivePreview = true;
						callUpdate();
						return;
					}
					// Grips are skipped while element move suppresses them, so a left click there
					// goes straight to selection.
					if (!GlElementMove.SuppressGrips)
					{
						// Grips abertura parede/laje/arco.
						if (GlWallOpeningGrip.TryHandleLeftClick(e.X, e.Y, vw, vh))
						{
							// The resize cursor and the interactive preview stay on only while the
							// wall-opening grip is actually editing.
							this.Cursor = GlWallOpeningGrip.IsEditing ? Cursors.SizeAll : (navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default);
							MainClass.InteractivePreview = GlWallOpeningGrip.IsEditing;
							callUpdate();
							return;
						}
						if (GlSlabOpeningGrip.TryHandleLeftClick(e.X, e.Y, vw, vh))
						{
							this.Cursor = GlSlabOpeningGrip.IsEditing ? Cursors.SizeAll : (navMode == ViewNavMode.Manipulate ? Cursors.Hand : Cursors.Default);
							MainClass.InteractivePreview = GlSlabOpeningGrip.IsEditing;
							callUpdate();
							return;
						}
						if (GlArchOpeningGrip.TryHandleLeftClick(e.X, e.Y, vw, vh))
						{
							this.Cursor = Cursors.SizeAll;
							MainClass.InteractivePreview = GlArchOpeningGrip.IsEditing;
							callUpdate();
							return;
						}
						// Cantos do footprint do telhado.
						if (GlRoofFootprintGrip.TryHandleLeftClick(e.X, e.Y, vw, vh))
						{
							this.Cursor = Cursors.SizeAll;
							MainClass.InteractivePreview = GlRoofFootprintGrip.IsEditing;
							callUpdate();
							return;
						}
						// Cantos do envelope da laje/piso.
						if (GlSlabFootprintGrip.TryHandleLeftClick(e.X, e.Y, vw, vh))
						{
							this.Cursor = Cursors.SizeAll;
							MainClass.InteractivePreview = GlSlabFootprintGrip.IsEditing;
							callUpdate();
							return;
						}
						// Grips no caminho da escada e do guarda-corpos.
						if (GlStairPathGrip.TryHandleLeftClick(e.X, e.Y, vw, vh))
						{
							this.Cursor = Cursors.SizeAll;
							MainClass.InteractivePreview = GlStairPathGrip.IsEditing;
							callUpdate();
							return;
						}
						if (GlRailingPathGrip.TryHandleLeftClick(e.X, e.Y, vw, vh))
						{
							this.Cursor = Cursors.SizeAll;
							MainClass.InteractivePreview = GlRailingPathGrip.IsEditing;
							callUpdate();
							return;
						}
						// Grips na parede em arco.
						if (GlArchWallBaseGrip.TryHandleLeftClick(e.X, e.Y, vw, vh))
						{
							this.Cursor = Cursors.SizeAll;
							MainClass.InteractivePreview = GlArchWallBaseGrip.IsEditing;
							callUpdate();
							return;
						}
					}
					// While the analysis diagram blocks element selection, a left click on empty
					// space starts nothing.
					if (GlAnalysisDiagram.BlocksElementSelection) return;

					// The selection rectangle starts at zero size, with both corners at the click
					// point and `selRectMoved` false.
					selRectActive = true;
					selRectMoved = false;
					selRectX0 = selRectX1 = e.X;
					selRectY0 = selRectY1 = e.Y;
					// Capture keeps the rectangle updating when the drag passes the picture box
					// edge.
					pictureBox1.Capture = true;
					this.Cursor = Cursors.Cross;

					// Suprime o refresh dos documentos irmãos enquanto o rectângulo
					// de selecção é arrastado.
					MIBEZO.Classes.ViewHosting.DocumentViewService.SuppressSiblingRefreshForSelectionDrag = true;
					// Sibling-document refresh stays suppressed until the selection drag is
					// finished elsewhere.
					return;
				}
				else { return; }
				// Only the middle-button path reaches here, since the other buttons return
				// earlier. The drag origin is recorded and the frame- and UI-skip counters are
				// reset for the new drag.
				lastDragX = e.X; lastDragY = e.Y; dragFrameSkip = dragUiSkip = 0;
				MainClass.InteractivePreview = true;
				// Capture keeps pan or orbit moves arriving while the cursor is outside the
				// picture box.
				pictureBox1.Capture = true;
				this.Cursor = dragOrbit ? Cursors.SizeAll : Cursors.SizeAll;
				callUpdate();
			}
		}
	}
}
