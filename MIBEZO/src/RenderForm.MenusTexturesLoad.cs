/*
 * Builds and localises the embedded 3D view's right-click options menu and the visibility toolbar,
 * mirrors global render state into their check marks, loads bitmap files into OpenGL textures, and
 * runs the view's startup and resize sequence. Menu items are created lazily once, and every click
 * handler writes a global flag and then requests a redraw. The flags live in MainClass, Myglobals
 * and the Gl* helpers. SyncEmbeddedMenuFromState reads them back each time the menu opens. At
 * startup, Load sets defaults and queues KickstartGlView, which places the camera and starts the
 * paint timer; Shown and resize events re-run that placement.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Reflection;
using Tao.OpenGl;
using System.Windows.Forms;
using System.Drawing;
using MIBEZO.Classes;
using MIBEZO.OpenGL.Enhanced;

namespace MIBEZO
{
	public partial class RenderForm : Form
	{
		/// <summary>
		/// Finds the first visibility menu item whose Tag equals the given key and sets its check
		/// mark; later items with the same tag are left as they are. When the value already
		/// matches, it returns without touching the item, so no change event fires.
		/// </summary>
		private void SetVisibilityCheckChecked(string tag, bool value)
		{
			foreach (ToolStripMenuItem mi in _visibilityChecks)
			{
				if (!Equals(mi.Tag, tag))
					continue;
				if (mi.Checked == value)
					return;
				// While Checked changes, the Tag is null, so code that reacts to the change sees
				// no tag for this item. The original tag is restored afterwards so later lookups
				// by key still find it.
				object tagBackup = mi.Tag;
				mi.Tag = null;
				mi.Checked = value;
				mi.Tag = tagBackup;
				return;
			}
		}

		private void ApplyVisibilityToolbarTexts()
		{
			if (_visibilityStrip == null)
				return;

			string vis;
			// Tags keep their English keys in every language; only the displayed Text is replaced.
			// A key with no matching item is ignored.
			Action<string, string> setVisChildText = delegate(string tg, string t)
			{
				foreach (ToolStripMenuItem mi in _visibilityChecks)
				{
					if (Equals(mi.Tag, tg))
						mi.Text = t;
				}
			};
			// Language 1 and 2 return early after setting their own strings; any other value falls
			// through to the English texts below. Buttons that are still null are skipped.
			if (Myglobals.TheLanguage == 1)
			{
				vis = "إظهار العناصر";
				setVisChildText("Floors", "بلاطات");
				setVisChildText("Shear Walls", "جدران قص");
				setVisChildText("Footings", "أساسات");
				setVisChildText("Beams", "جوائز");
				setVisChildText("Columns", "أعمدة");
				setVisChildText("Braces", "اتصالات");
				setVisChildText("Arch Walls", "جدران عمارة");
				setVisChildText("Roofs", "أسقف");
				setVisChildText("Stairs", "أدراج");
				setVisChildText("Railings", "سياجات");
				string hide = "إخفاء العناصر المحددة";
				string isolate = "عزل العناصر المحددة";
				string all = "إظهار الكل";
				string axes = "شبكة المحاور";
				string coordAxes = "محاور الإحداثيات";
				string wp = "مستوى العمل (Work Plan)";
				string sec = "صندوق القص";
				if (_btnVisibilityElements != null)
				{
					_btnVisibilityElements.Text = vis;
					_btnVisibilityElements.ToolTipText = vis;
				}
				if (_btnHideSelected != null)
					_btnHideSelected.ToolTipText = hide;
				if (_btnIsolateSelected != null)
					_btnIsolateSelected.ToolTipText = isolate;
				if (_btnShowAll != null)
					_btnShowAll.ToolTipText = all;
				if (_btnAxesGrid != null)
					_btnAxesGrid.ToolTipText = axes;
				if (_btnCoordinateAxes != null)
					_btnCoordinateAxes.ToolTipText = coordAxes;
				if (_btnWorkPlan != null)
					_btnWorkPlan.ToolTipText = wp;
				if (_btnSectionBox != null)
					_btnSectionBox.ToolTipText = sec;
				return;
			}

			if (Myglobals.TheLanguage == 2)
			{
				vis = "Показать элементы";
				setVisChildText("Floors", "Плиты");
				setVisChildText("Shear Walls", "Стены жёсткости");
				setVisChildText("Footings", "Фундаменты");
				setVisChildText("Beams", "Балки");
				setVisChildText("Columns", "Колонны");
				setVisChildText("Braces", "Связи");
				setVisChildText("Arch Walls", "Архит. стены");
				setVisChildText("Roofs", "Крыши");
				setVisChildText("Stairs", "Лестницы");
				setVisChildText("Railings", "Ограждения");
				string hideR = "Скрыть выбранные";
				string isolateR = "Изолировать выбранные";
				string allR = "Показать все";
				string axesR = "Сетка осей";
				string coordAxesR = "Оси координат";
				string wpR = "Рабочая плоскость (Work Plan)";
				string secR = "Секущий бокс";
				if (_btnVisibilityElements != null)
				{
					_btnVisibilityElements.Text = vis;
					_btnVisibilityElements.ToolTipText = vis;
				}
				if (_btnHideSelected != null)
					_btnHideSelected.ToolTipText = hideR;
				if (_btnIsolateSelected != null)
					_btnIsolateSelected.ToolTipText = isolateR;
				if (_btnShowAll != null)
					_btnShowAll.ToolTipText = allR;
				if (_btnAxesGrid != null)
					_btnAxesGrid.ToolTipText = axesR;
				if (_btnCoordinateAxes != null)
					_btnCoordinateAxes.ToolTipText = coordAxesR;
				if (_btnWorkPlan != null)
					_btnWorkPlan.ToolTipText = wpR;
				if (_btnSectionBox != null)
					_btnSectionBox.ToolTipText = secR;
				return;
			}

			vis = "Show elements";
			setVisChildText("Floors", "Floors");
			setVisChildText("Shear Walls", "Shear Walls");
			setVisChildText("Footings", "Footings");
			setVisChildText("Beams", "Beams");
			setVisChildText("Columns", "Columns");
			setVisChildText("Braces", "Braces");
			setVisChildText("Arch Walls", "Arch Walls");
			setVisChildText("Roofs", "Roofs");
			setVisChildText("Stairs", "Stairs");
			setVisChildText("Railings", "Railings");
			string hideE = "Hide selected";
			string isolateE = "Isolate selected";
			string allE = "Show all";
			string axesE = "Axes Grid";
			string coordAxesE = "Coordinate Axes";
			string wpE = "Work Plan";
			string secE = "Section Box";
			if (_btnVisibilityElements != null)
			{
				_btnVisibilityElements.Text = vis;
				_btnVisibilityElements.ToolTipText = vis;
			}
			if (_btnHideSelected != null)
				_btnHideSelected.ToolTipText = hideE;
			if (_btnIsolateSelected != null)
				_btnIsolateSelected.ToolTipText = isolateE;
			if (_btnShowAll != null)
				_btnShowAll.ToolTipText = allE;
			if (_btnAxesGrid != null)
				_btnAxesGrid.ToolTipText = axesE;
			if (_btnCoordinateAxes != null)
				_btnCoordinateAxes.ToolTipText = coordAxesE;
			if (_btnWorkPlan != null)
				_btnWorkPlan.ToolTipText = wpE;
			if (_btnSectionBox != null)
				_btnSectionBox.ToolTipText = secE;
		}

		/// <summary>
		/// Pushes a visibility change through to the GL view. Each dependent step has its own try,
		/// so one failing step doesn't stop the redraw. If anything else throws, the outer catch
		/// still forces a redraw.
		/// </summary>
		private void ApplyVisibilityChange()
		{
			try
			{
				try
				{
					AmsDraw.jointVisible();
				}
				catch { }

				// A full building rebuild happens unless the view is Enhanced with full preview
				// scope. Even in that mode, it still happens when frames and slabs use the soup
				// mesh path. Otherwise the renderer only gets the visibility stamp note below.
				bool enhFull = MainClass.RenderMode == GlRenderMode.Enhanced && GlPreviewScope.IsFull;
				bool useSoup = EnhancedArchMeshCache.FramesAndSlabsUseSoup;
				if ((!enhFull || useSoup) && mainClass != null)
				{
					mainClass.InvalidateBuilding();
				}

				try { EnhancedArchRenderer.NoteVisibilityStampChanged(); } catch { }
				try { GlSectionCaps.Invalidate(); } catch { }
				// Asks for the orbit pivot to be recomputed after the next paint, because hidden
				// or shown elements change the visible model.
				_retargetOrbitPivotAfterPaint = true;
				ForceRedrawGlView();
			}
			catch
			{
				try { ForceRedrawGlView(); } catch { }
			}
		}

		/// <summary>
		/// Builds the context menu once; later calls return at once because _embeddedOptionsMenu is
		/// already set.
		/// </summary>
		private void EnsureGlOptionsContextMenu()
		{
			if (_embeddedOptionsMenu != null)
				return;

			// Camera, manipulate and projection items don't toggle on click. Their check marks are
			// always derived from state in SyncEmbeddedMenuFromState, which works like radio
			// buttons. The CheckOnClick items have already flipped Checked when their Click
			// handler reads it.
			_miCamera = new ToolStripMenuItem { CheckOnClick = false };
			_miManipulate = new ToolStripMenuItem { CheckOnClick = false };
			_miOutlines = new ToolStripMenuItem { CheckOnClick = true };
			_miShadow = new ToolStripMenuItem { CheckOnClick = true };
			_miLitSurfaces = new ToolStripMenuItem { CheckOnClick = true };
			_miShowGraphics = new ToolStripMenuItem { CheckOnClick = true };
			_miPerspectiveGl = new ToolStripMenuItem { CheckOnClick = false };
			_miOrthographicGl = new ToolStripMenuItem { CheckOnClick = false };
			_miSectionBox = new ToolStripMenuItem { CheckOnClick = true };
			_miSectionBoxReset = new ToolStripMenuItem();
			_miExtendedElevation = new ToolStripMenuItem { CheckOnClick = true };
			_miExtendedStory = new ToolStripMenuItem { CheckOnClick = true };
			_miShowSelectedOnly = new ToolStripMenuItem();
			_miInvertVisibility = new ToolStripMenuItem();
			_miHideSelected = new ToolStripMenuItem();
			_miShowAll = new ToolStripMenuItem();
			_miCopy = new ToolStripMenuItem();
			_miPaste = new ToolStripMenuItem();

			_miCamera.Click += delegate { SetNavMode(ViewNavMode.Camera); };
			_miManipulate.Click += delegate { SetNavMode(ViewNavMode.Manipulate); };
			// Mirrors the menu toggle into the matching checkbox first, so that
			// ApplyQuickDisplayFlags reads the new value.
			_miOutlines.Click += delegate
			{
				checkBox3.Checked = _miOutlines.Checked;
				ApplyQuickDisplayFlags();
			};
			_miShadow.Click += delegate
			{
				checkBoxShadow.Checked = _miShadow.Checked;
				ApplyQuickDisplayFlags();
			};
			_miLitSurfaces.Click += delegate
			{
				MainClass.LitSurfaces = _miLitSurfaces.Checked;
				try { mainClass.InvalidateBuilding(); } catch { }
				callUpdate();
			};
			_miShowGraphics.Click += delegate
			{
				// Stored as 1 or 0, and SaveOptions keeps it for later sessions; a save failure is
				// ignored so the view still updates.
				Myglobals.ShowGraphicInOpenGl = _miShowGraphics.Checked ? 1 : 0;
				try { Myglobals.SaveOptions(); } catch { }
				callUpdate();
			};
			_miPerspectiveGl.Click += delegate { ApplyGlProjectionMode(true); };
			_miOrthographicGl.Click += delegate { ApplyGlProjectionMode(false); };
			_miSectionBox.Click += delegate
			{
				GlSectionBox.SetEnabled(_miSectionBox.Checked);
				SyncSectionBoxToolbarButton();
				_retargetOrbitPivotAfterPaint = true;
				callUpdate();
			};
			// Reset fits the box to the model and also turns it on if it was off, so the menu
			// check is forced to true.
			_miSectionBoxReset.Click += delegate
			{
				GlSectionBox.FitToModel();
				if (!GlSectionBox.Enabled)
					GlSectionBox.SetEnabled(true);
				if (_miSectionBox != null)
					_miSectionBox.Checked = true;
				SyncSectionBoxToolbarButton();
				_retargetOrbitPivotAfterPaint = true;
				callUpdate();
			};
			_miExtendedElevation.Click += delegate
			{
				// Re-syncing here can enable the section box, because an active extended slice
				// requires it.
				GlExplorerSectionNav.ExtendedElevation = _miExtendedElevation.Checked;
				try { SyncEmbeddedMenuFromState(); } catch { }
				_retargetOrbitPivotAfterPaint = true;
				callUpdate();
			};
			_miExtendedStory.Click += delegate
			{
				GlExplorerSectionNav.ExtendedStory = _miExtendedStory.Checked;
				try { SyncEmbeddedMenuFromState(); } catch { }
				_retargetOrbitPivotAfterPaint = true;
				callUpdate();
			};
			// The four structural visibility commands are forwarded to the main form; they do
			// nothing when no live main form exists.
			_miShowSelectedOnly.Click += delegate { InvokeMainVisibility(delegate(MainForm mf) { mf.showselectedonly(); }); };
			_miInvertVisibility.Click += delegate { InvokeMainVisibility(delegate(MainForm mf) { mf.invertVisibility(); }); };
			_miHideSelected.Click += delegate { InvokeMainVisibility(delegate(MainForm mf) { mf.makeSelectedObjectInvisible(); }); };
			_miShowAll.Click += delegate { InvokeMainVisibility(delegate(MainForm mf) { mf.showAllObjects(); }); };
			_miCopy.Click += delegate { RunEmbeddedCopy(); };
			_miPaste.Click += delegate { RunEmbeddedPaste(); };
			_miCopy.ShortcutKeyDisplayString = "Ctrl+C";
			_miPaste.ShortcutKeyDisplayString = "Ctrl+V";

			_embeddedOptionsMenu = new ContextMenuStrip();
			_embeddedOptionsMenu.Items.Add(_miCopy);
			_embeddedOptionsMenu.Items.Add(_miPaste);
			_embeddedOptionsMenu.Items.Add(new ToolStripSeparator());
			_embeddedOptionsMenu.Items.Add(_miCamera);
			_embeddedOptionsMenu.Items.Add(_miManipulate);
			_embeddedOptionsMenu.Items.Add(new ToolStripSeparator());
			_embeddedOptionsMenu.Items.Add(_miPerspectiveGl);
			_embeddedOptionsMenu.Items.Add(_miOrthographicGl);
			_embeddedOptionsMenu.Items.Add(new ToolStripSeparator());
			_embeddedOptionsMenu.Items.Add(_miSectionBox);
			_embeddedOptionsMenu.Items.Add(_miSectionBoxReset);
			_embeddedOptionsMenu.Items.Add(_miExtendedElevation);
			_embeddedOptionsMenu.Items.Add(_miExtendedStory);
			_embeddedOptionsMenu.Items.Add(new ToolStripSeparator());
			_embeddedOptionsMenu.Items.Add(_miOutlines);
			_embeddedOptionsMenu.Items.Add(_miShadow);
			_embeddedOptionsMenu.Items.Add(_miLitSurfaces);
			_embeddedOptionsMenu.Items.Add(_miShowGraphics);
			_embeddedOptionsMenu.Items.Add(new ToolStripSeparator());
			_embeddedOptionsMenu.Items.Add(_miShowSelectedOnly);
			_embeddedOptionsMenu.Items.Add(_miInvertVisibility);
			_embeddedOptionsMenu.Items.Add(_miHideSelected);
			_embeddedOptionsMenu.Items.Add(_miShowAll);
			// Check marks are refreshed on every opening, so they reflect changes made elsewhere
			// since the last time the menu was shown.
			_embeddedOptionsMenu.Opening += delegate { SyncEmbeddedMenuFromState(); };

			ApplyEmbeddedMenuTexts();
		}

		/// <summary>
		/// A null action, a missing or disposed main form, and any exception thrown by the action
		/// all end quietly without effect.
		/// </summary>
		private static void InvokeMainVisibility(Action<MainForm> action)
		{
			if (action == null)
				return;
			try
			{
				MainForm mf = MainForm.TryGetMainForm();
				if (mf == null || mf.IsDisposed)
					return;
				action(mf);
			}
			catch { }
		}

		private void RunEmbeddedCopy()
		{
			StructuralCopyPaste.BeginCopy();
			NotifyMainCopyPasteOverlay();
			// The cross cursor is set only when copy mode actually started; otherwise the current
			// cursor stays.
			this.Cursor = StructuralCopyPaste.IsActive ? Cursors.Cross : this.Cursor;
			callUpdate();
		}

		private void RunEmbeddedPaste()
		{
			StructuralCopyPaste.BeginPaste();
			NotifyMainCopyPasteOverlay();
			this.Cursor = StructuralCopyPaste.IsActive ? Cursors.Cross : this.Cursor;
			callUpdate();
		}

		private static void NotifyMainCopyPasteOverlay()
		{
			try
			{
				MainForm mf = MainForm.TryGetMainForm();
				if (mf != null && !mf.IsDisposed)
					mf.RefreshCopyPasteOverlay();
			}
			catch { }
		}

		/// <summary>
		/// Ensures the menu exists and refreshes both check marks and texts before showing it, so a
		/// language change made since the menu was built appears at once.
		/// </summary>
		private void ShowEmbeddedOptionsMenu(Control relativeTo, Point clientPt)
		{
			EnsureGlOptionsContextMenu();
			if (_embeddedOptionsMenu == null || relativeTo == null)
				return;
			SyncEmbeddedMenuFromState();
			ApplyEmbeddedMenuTexts();
			_embeddedOptionsMenu.Show(relativeTo, clientPt);
		}

		/// <summary>
		/// A null _miCamera means the menu hasn't been built yet, so there is nothing to sync. This
		/// method also changes state: when an extended elevation or story slice is active, it turns
		/// the section box on.
		/// </summary>
		private void SyncEmbeddedMenuFromState()
		{
			if (_miCamera == null)
				return;
			_miCamera.Checked = navMode == ViewNavMode.Camera;
			_miManipulate.Checked = navMode == ViewNavMode.Manipulate;
			_miOutlines.Checked = checkBox3.Checked;
			_miShadow.Checked = checkBoxShadow.Checked;
			if (_miLitSurfaces != null)
				_miLitSurfaces.Checked = MainClass.LitSurfaces;
			if (_miShowGraphics != null)
				_miShowGraphics.Checked = Myglobals.ShowGraphicInOpenGl != 0;
			if (_miPerspectiveGl != null)
				_miPerspectiveGl.Checked = Myglobals.View3dGlPerspective != 0;
			if (_miOrthographicGl != null)
				_miOrthographicGl.Checked = Myglobals.View3dGlPerspective == 0;
			SyncToggleButton(_btnCoordinateAxes, GlAxesAndGrid.ShowCoordinateAxes);
			SyncToggleButton(_btnAxesGrid, GlAxesAndGrid.ShowAxesGrid);
			SyncToggleButton(_btnWorkPlan, GlWorkPlan.Enabled);
			if (_miSectionBox != null)
			{
				// Extended mode counts only while the matching explorer slice is active. For
				// example, ExtendedElevation true with no elevation slice leaves the box state
				// alone.
				bool extElev = GlExplorerSectionNav.ExtendedElevation
							   && GlExplorerSectionNav.IsElevationExplorerSliceActive;
				bool extStory = GlExplorerSectionNav.ExtendedStory
							   && GlExplorerSectionNav.IsStoryExplorerSliceActive;
				if (extElev && !GlSectionBox.Enabled)
					GlSectionBox.SetEnabled(true);
				if (extStory && !GlSectionBox.Enabled)
					GlSectionBox.SetEnabled(true);
				_miSectionBox.Checked = GlSectionBox.Enabled;
				_miSectionBox.Enabled = true;
			}
			SyncSectionBoxToolbarButton();
			if (_miSectionBoxReset != null)
				_miSectionBoxReset.Enabled = true;
			// The extended items are shown and enabled only while their slice is active; their
			// check still follows the stored flag when hidden.
			if (_miExtendedElevation != null)
			{
				bool elevSlice = GlExplorerSectionNav.IsElevationExplorerSliceActive;
				_miExtendedElevation.Visible = elevSlice;
				_miExtendedElevation.Enabled = elevSlice;
				_miExtendedElevation.Checked = GlExplorerSectionNav.ExtendedElevation;
			}
			if (_miExtendedStory != null)
			{
				bool storySlice = GlExplorerSectionNav.IsStoryExplorerSliceActive;
				_miExtendedStory.Visible = storySlice;
				_miExtendedStory.Enabled = storySlice;
				_miExtendedStory.Checked = GlExplorerSectionNav.ExtendedStory;
			}
			if (_miCopy != null)
				_miCopy.Enabled = StructuralCopyPaste.HasStructuralSelection();
			// Paste is allowed with either a clipboard file or a structural selection; copy needs
			// a selection.
			if (_miPaste != null)
				_miPaste.Enabled = StructuralCopyPaste.HasClipboardFile()
									|| StructuralCopyPaste.HasStructuralSelection();
		}

		/// <summary>
		/// Toolbar texts are applied even before the menu exists; the menu texts are applied only
		/// once the items are created.
		/// </summary>
		private void ApplyEmbeddedMenuTexts()
		{
			ApplyVisibilityToolbarTexts();
			if (_miCamera == null)
				return;
			if (Myglobals.TheLanguage == 1)
			{
				_miCamera.Text = "كاميرا";
				_miManipulate.Text = "تحريك";
				_miOutlines.Text = "حدود";
				_miShadow.Text = "ظل";
				if (_miLitSurfaces != null)
					_miLitSurfaces.Text = "سطوح مضاءة";
				if (_miShowGraphics != null)
					_miShowGraphics.Text = "إظهار العناصر الرسومية";
				if (_miPerspectiveGl != null)
					_miPerspectiveGl.Text = "عرض منظوري";
				if (_miOrthographicGl != null)
					_miOrthographicGl.Text = "عرض غير منظوري";
				if (_miSectionBox != null)
					_miSectionBox.Text = "صندوق القطع (حدود 3D)";
				if (_miSectionBoxReset != null)
					_miSectionBoxReset.Text = "إعادة ضبط صندوق القطع";
				if (_miExtendedElevation != null)
					_miExtendedElevation.Text = "ايليفيشين ممتد";
				if (_miExtendedStory != null)
					_miExtendedStory.Text = "مستوى افقي ممتد";
				_miShowSelectedOnly.Text = "إظهار العناصر المحددة فقط (إنشائي)";
				_miInvertVisibility.Text = "عكس الإظهار للعناصر (إنشائي)";
				_miHideSelected.Text = "إخفاء العناصر المحددة (إنشائي)";
				_miShowAll.Text = "إظهار جميع العناصر (إنشائي)";
				if (_miCopy != null)
					_miCopy.Text = "نسخ";
				if (_miPaste != null)
					_miPaste.Text = "لصق";
			}
			else if (Myglobals.TheLanguage == 2)
			{
				_miCamera.Text = "Камера";
				_miManipulate.Text = "Перемещение";
				_miOutlines.Text = "Контуры";
				_miShadow.Text = "Тень";
				if (_miLitSurfaces != null)
					_miLitSurfaces.Text = "Освещение поверхностей";
				if (_miShowGraphics != null)
					_miShowGraphics.Text = "Показать графические объекты";
				if (_miPerspectiveGl != null)
					_miPerspectiveGl.Text = "Перспектива";
				if (_miOrthographicGl != null)
					_miOrthographicGl.Text = "Ортогональная";
				if (_miSectionBox != null)
					_miSectionBox.Text = "Секущий бокс (3D)";
				if (_miSectionBoxReset != null)
					_miSectionBoxReset.Text = "Сбросить секущий бокс";
				if (_miExtendedElevation != null)
					_miExtendedElevation.Text = "Расширенный фасад";
				if (_miExtendedStory != null)
					_miExtendedStory.Text = "Расширенный уровень";
				_miShowSelectedOnly.Text = "Показать только выбранные объекты «Конструктив»";
				_miInvertVisibility.Text = "Инвертировать видимость объектов «Конструктив»";
				_miHideSelected.Text = "Сделать выбранные объекты невидимыми «Конструктив»";
				_miShowAll.Text = "Показать все объекты «Конструктив»";
				if (_miCopy != null)
					_miCopy.Text = "Копировать";
				if (_miPaste != null)
					_miPaste.Text = "Вставить";
			}
			else
			{
				_miCamera.Text = "Camera";
				_miManipulate.Text = "Manipulate";
				_miOutlines.Text = "Outlines";
				_miShadow.Text = "Shadow";
				if (_miLitSurfaces != null)
					_miLitSurfaces.Text = "Lit Surfaces";
				if (_miShowGraphics != null)
					_miShowGraphics.Text = "Show Graphic Objects";
				if (_miPerspectiveGl != null)
					_miPerspectiveGl.Text = "Perspective";
				if (_miOrthographicGl != null)
					_miOrthographicGl.Text = "Orthographic";
				if (_miSectionBox != null)
					_miSectionBox.Text = "Section Box (3D bounds)";
				if (_miSectionBoxReset != null)
					_miSectionBoxReset.Text = "Reset Section Box";
				if (_miExtendedElevation != null)
					_miExtendedElevation.Text = "Extended Elevation";
				if (_miExtendedStory != null)
					_miExtendedStory.Text = "Extended Horizontal Level";
				_miShowSelectedOnly.Text = "Show Selected Object Only \"Structural\"";
				_miInvertVisibility.Text = "Invert Visibility of Objects \"Structural\"";
				_miHideSelected.Text = "Make Selected Object Invisible \"Structural\"";
				_miShowAll.Text = "Show All Objects \"Structural\"";
				if (_miCopy != null)
					_miCopy.Text = "Copy";
				if (_miPaste != null)
					_miPaste.Text = "Paste";
			}
		}

		/// <summary>
		/// Converts checkbox states into the 1/0 integer flags used by the renderer, and clears
		/// InteractivePreview before the redraw.
		/// </summary>
		private void ApplyQuickDisplayFlags()
		{
			MainClass.drawlines = checkBox3.Checked ? 1 : 0;
			MainClass.IsTransparency = checkBox1.Checked ? 1 : 0;
			MainClass.IsShadow = checkBoxShadow.Checked ? 1 : 0;
			MainClass.InteractivePreview = false;
			callUpdate();
		}

		/// <summary>
		/// Fills the form's client area with the GL picture box and hides the other controls; this
		/// only runs in embedded mode.
		/// </summary>
		public void ApplyEmbeddedHostLayout()
		{
			if (!EmbeddedMode || this.IsDisposed)
				return;
			// Each side is kept at 50 pixels or more; for example, a 30×400 client area gives a
			// 50×400 picture box.
			int w = Math.Max(50, ClientSize.Width);
			int h = Math.Max(50, ClientSize.Height);
			if (groupBox1 != null)
				groupBox1.Visible = false;
			if (label1 != null)
				label1.Visible = false;
			if (label2 != null)
				label2.Visible = false;
			pictureBox1.Left = 0;
			pictureBox1.Top = 0;
			pictureBox1.Width = w;
			pictureBox1.Height = h;
			// The GL camera is placed only once the view is ready and GL is open; before that,
			// only the control geometry changes.
			if (!glViewReady || Myglobals.GLopened == 0)
				return;
			try
			{
				// A size of at least 1 keeps the projection from getting a zero width or height
				// when the control is collapsed.
				int gw = Math.Max(1, pictureBox1.ClientSize.Width);
				int gh = Math.Max(1, pictureBox1.ClientSize.Height);
				mainClass.Camara.PlaceCamera(gw, gh);
				RetargetOrbitCenterAfterLayout();
				ForceRedrawGlView();
			}
			catch { }
		}

		/// <summary>Drivers work more reliably with an opaque GL surface than TransparencyKey.</summary>
		private static void TryMakeOpaqueGlSurface(Control c)
		{
			// SetStyle is protected on Control, so it is called through reflection. The first call
			// turns on four styles and the second turns double buffering off again. The net effect
			// is UserPaint, Opaque and AllPaintingInWmPaint on, with OptimizedDoubleBuffer off.
			try
			{
				typeof(Control).InvokeMember("SetStyle",
					BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
					null, c, new object[] {
						ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer,
						true
					});
				typeof(Control).InvokeMember("SetStyle",
					BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
					null, c, new object[] { ControlStyles.OptimizedDoubleBuffer, false });
			}
			catch { }
		}

		/// <summary>Resolves texture paths whether the assembly runs from bin\x86\Release or a flat folder.</summary>
		private static string ResolveTexturePath(string relativePath)
		{
			// Tries the paths in order: an existing rooted path, then the path under the startup
			// folder, then the path under the executing assembly's folder. For example,
			// "tex\\a.bmp" resolves to the startup folder's copy if it exists there.
			if (string.IsNullOrEmpty(relativePath))
				return relativePath;
			if (System.IO.Path.IsPathRooted(relativePath) && System.IO.File.Exists(relativePath))
				return relativePath;

			string startup = System.Windows.Forms.Application.StartupPath;
			if (!string.IsNullOrEmpty(startup))
			{
				string c1 = System.IO.Path.Combine(startup, relativePath);
				if (System.IO.File.Exists(c1))
					return c1;
			}

			try
			{
				string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
				if (!string.IsNullOrEmpty(dir))
				{
					string c2 = System.IO.Path.Combine(dir, relativePath);
					if (System.IO.File.Exists(c2))
						return c2;
				}
			}
			catch { }

			// When no candidate exists, the input is returned unchanged; LoadTexture then finds no
			// file and returns.
			return relativePath;
		}

		/// <summary>
		/// Reads a bitmap file and uploads it as a 2D texture bound to texNum. A missing file or a
		/// file GDI+ can't open returns without creating a texture. The bitmap is always disposed
		/// in the finally block.
		/// </summary>
		private void LoadTexture(string direction, int texNum)
		{
			if (string.IsNullOrEmpty(direction) || !System.IO.File.Exists(direction))
				return;

			Bitmap txt1 = null;
			try
			{
				txt1 = new Bitmap(direction);
			}
			catch
			{
				return;
			}

			try
			{
				int texWidth = txt1.Width;
				int texHeight = txt1.Height;
				Rectangle rect = new Rectangle(0, 0, txt1.Width, txt1.Height);
				BitmapData bmpdata = txt1.LockBits(rect, ImageLockMode.ReadWrite, txt1.PixelFormat);
				IntPtr scan0 = bmpdata.Scan0;
				// The buffer spans the full stride of every row, padding included; Abs copes with
				// a negative stride.
				int nLen = Math.Abs(bmpdata.Stride) * txt1.Height;
				byte[] startBit = new byte[nLen];
				Marshal.Copy(scan0, startBit, 0, nLen);

				int num = 0;
				if (num == 0)
				{
					int total = nLen;
					int step = Math.Abs(bmpdata.Stride);
					int halfLen = total >> 1;
					// Swaps the rows of the buffer end to end, byte by byte: the first row with
					// the last, the second with the second-to-last, and so on toward the middle.
					// GDI+ stores the top row first, while glTexImage2D takes the bottom row
					// first. The XOR sequence swaps the two bytes without a temporary.
					for (int top = 0, bottom = total - step; top < halfLen; top += step, bottom -= step)
					{
						int topEnd = top + step;
						for (int lhs = top, rhs = bottom; lhs < topEnd; lhs++, rhs++)
						{
							if (lhs > halfLen || rhs < halfLen)
							{
								break;
							}
							startBit[lhs] ^= startBit[rhs];
							startBit[rhs] ^= startBit[lhs];
							startBit[lhs] ^= startBit[rhs];
						}
					}
				}

				// Unlocking happens after the copy into startBit, so the upload below reads the
				// managed copy, not the locked bitmap memory.
				txt1.UnlockBits(bmpdata);
				Gl.glGenTextures(1, out iTextures[texNum - 1]);
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, texNum);
				Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
				// Texture 6 keeps GL's default wrap mode, which is repeat, so it can tile. All
				// other textures clamp to the edge so their borders don't bleed.
				if (texNum != 6)
				{
					Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP_TO_EDGE);
					Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP_TO_EDGE);
				}
				Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGB, texWidth, texHeight, 0, Gl.GL_BGR_EXT, Gl.GL_UNSIGNED_BYTE, startBit);
			}
			finally
			{
				txt1?.Dispose();
			}
		}

		/// <summary>
		/// Sets the startup defaults before any drawing: Enhanced mode, lines on, shadow and
		/// transparency off, sun on, and full preview scope. It then creates the scene objects and
		/// fits the camera to the model.
		/// </summary>
		private void RenderForm_Load(object sender, EventArgs e)
		{
			Myglobals.View3dGlRenderMode = 1;
			MainClass.RenderMode = GlRenderMode.Enhanced;
			MainClass.LitSurfaces = false;
			Camara.Opened = 0;
			MainClass.InteractivePreview = false;
			MainClass.drawlines = 1;
			EnsureGlDisplaySurfaces();
			mainClass.CrearObjects();
			Camara.FitViewToModel();

			formPos = new System.Drawing.Point(pictureBox1.Left, pictureBox1.Top);
			// The mouse position starts at the picture box centre, at least 1. For example, an
			// 800×600 box gives (400, 300).
			MousePos.X = MainClass.mouseX = Math.Max(1, pictureBox1.Width / 2);
			MousePos.Y = MainClass.mouseY = Math.Max(1, pictureBox1.Height / 2);

			// Speeds loaded from elsewhere are kept within usable ranges. A forward speed below
			// 0.08 becomes 0.15, and a rotation speed outside 0.05–0.25 becomes 0.12.
			if (Camara.forwardSpeed < 0.08f)
				Camara.forwardSpeed = 0.15f;
			if (Camara.rotationSpeed < 0.05f || Camara.rotationSpeed > 0.25f)
				Camara.rotationSpeed = 0.12f;

			MainClass.DrawReinforcement = 0;
			MainClass.IsTransparency = 0;
			MainClass.BaseLevel = 0f;
			MainClass.IsSky = 0;
			MainClass.IsSun = 1;
			MainClass.IsShadow = 0;
			GlPreviewScope.SetFull();
			checkBox3.Checked = true;
			checkBox2.Checked = false;
			checkBoxShadow.Checked = false;
			MainClass.InteractivePreview = false;

			PopulateBeamScopeList();
			UpdateScopeUiEnabled();

			// GLopened is set before the toggle and navigation syncing; the resize and layout
			// handlers check it before they touch the camera.
			Myglobals.GLopened = 1;
			GlAxesAndGrid.ShowCoordinateAxes = true;
			GlAxesAndGrid.ShowAxesGrid = true;
			SyncToggleButton(_btnCoordinateAxes, true);
			SyncToggleButton(_btnAxesGrid, true);
			// Modal windows start in Manipulate navigation, and non-modal ones in Camera.
			SetNavMode(Modal ? ViewNavMode.Manipulate : ViewNavMode.Camera);
			SyncGlProjectionUiFromState();
			ApplyNavModeUiTexts();

			GlViewCube.AttachHost(this);
			WriteEyeVal();

			// Kickstart: after handle is created and layout settles, re-place the camera, redraw, and
			// arm a couple of paint retries so the viewport is populated on first display.
			this.BeginInvoke(new Action(KickstartGlView));
		}

		/// <summary>
		/// Callable from any thread: off the UI thread it re-posts itself through BeginInvoke, and
		/// on the UI thread it redraws and updates the eye readout. Disposed forms and any
		/// exception are ignored.
		/// </summary>
		public void InvalidateCubeOverlay()
		{
			if (this.IsDisposed)
				return;
			try
			{
				if (this.InvokeRequired)
				{
					this.BeginInvoke(new Action(InvalidateCubeOverlay));
					return;
				}
				callUpdate();
				WriteEyeVal();
			}
			catch { }
		}

		private void RenderForm_Shown(object sender, EventArgs e)
		{
			// glViewReady is set before the kick, so the resize and layout handlers start placing
			// the camera from now on.
			glViewReady = true;
			KickstartGlView();
			// Second-chance kick after a layout pass, in case the first one ran before the GL
			// surface had a non-zero rect. Without a handle yet, Load does the kick once it exists.
			if (this.IsHandleCreated)
				this.BeginInvoke(new Action(KickstartGlView));
		}

		/// <summary>
		/// Does nothing while the form is disposed or has no window handle. Otherwise it makes the
		/// GL context current, places the camera for the current picture box size, centres the
		/// mouse, rebuilds, fits the view and starts the paint timer.
		/// </summary>
		private void KickstartGlView()
		{
			if (this.IsDisposed || !this.IsHandleCreated)
				return;

			glViewReady = true;
			EnsureGlContextCurrentForInteraction();

			try
			{
				int w = Math.Max(1, pictureBox1.ClientSize.Width);
				int h = Math.Max(1, pictureBox1.ClientSize.Height);
				mainClass.Camara.PlaceCamera(w, h);
				MainClass.mouseX = w / 2;
				MainClass.mouseY = h / 2;
				MousePos.X = MainClass.mouseX;
				MousePos.Y = MainClass.mouseY;
			}
			catch { }

			try { mainClass.InvalidateBuilding(); } catch { }
			// Rebuilding comes before fitting, so the fit works on fresh model bounds; each step's
			// failure is swallowed so the redraw still happens.
			try { FitViewPreservingNavMode(); } catch { }
			MainClass.InteractivePreview = false;
			ForceRedrawGlView();
			// Arms WheelSettleTicks extra redraws for the paint timer; a 33 ms interval gives
			// about 30 ticks per second.
			startupRedrawFrames = WheelSettleTicks;
			tmrPaint.Interval = 33;
			tmrPaint.Enabled = true;
			WriteEyeVal();
		}

		/// <summary>
		/// Until Shown or the kickstart has marked the view ready and GL is open, resizes change
		/// nothing in GL. After that, each resize re-places the camera for the new size, recentres
		/// the mouse, retargets the orbit centre and redraws.
		/// </summary>
		private void pictureBox1_Resize(object sender, EventArgs e)
		{
			if (!glViewReady || Myglobals.GLopened == 0)
				return;

			int w = Math.Max(1, pictureBox1.ClientSize.Width);
			int h = Math.Max(1, pictureBox1.ClientSize.Height);
			try
			{
				mainClass.Camara.PlaceCamera(w, h);
				MainClass.mouseX = w / 2;
				MainClass.mouseY = h / 2;
				RetargetOrbitCenterAfterLayout();
			}
			catch { }

			ForceRedrawGlView();
		}
	}
}
