using System;
using System.ComponentModel;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.View3D;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Edits of doors, windows, railings and polylines from the plan's right-click menu, the
    /// selection of openings and railings by click and window, the drag of the selected plan
    /// underlay, and the 3D zoom window and zoom steps.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>The plan's right-click menu last shown (door, window, railing or polyline).</summary>
        ContextMenuStrip planArchMenu;
        /// <summary>View > Zoom Window: the next left drag in the 3D view is the zoom rectangle.</summary>
        bool zoomWindowArmed;

        /// <summary>The offset prompt of a door or window: its centre's distance from the wall's start.</summary>
        public class OpeningOffsetPrompt
        {
            [DisplayName("Offset along wall (m)")]
            public double OffsetAlong { get; set; }
        }

        /// <summary>
        /// A press on the plan that no tool took: a left press on a door's flip button flips it
        /// (true); on the selected, unlocked underlay it starts its drag (a release without a move
        /// still picks); a right press on a door, window, railing or polyline opens its menu (true).
        /// </summary>
        bool PlanArchMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The flip buttons the plan draws by the single selected door.
                var gadget = ArchOpeningSupport.HitTestDoorGadgets(e.X, e.Y);
                if (gadget != ArchOpeningSupport.DoorGadgetHit.None)
                {
                    ApplyOpeningEdit(gadget == ArchOpeningSupport.DoorGadgetHit.FlipHinge ? ArchOpeningSupport.FlipSelectedDoorHinge() : ArchOpeningSupport.FlipSelectedDoorSwing());
                    return true;
                }
                PlanUnderlayDrag.TryBegin(e.X, e.Y);
                return false;
            }
            if (e.Button != MouseButtons.Right) return false;
            double z = CurrentPlanLevel();
            double wx = GraphicCurveMath.PlanToWorldX(e.X), wy = GraphicCurveMath.PlanToWorldY(e.Y);
            ArchOpeningSupport.ArchOpeningKind kind;
            int index;
            var menu = new ContextMenuStrip();
            if (!double.IsNaN(z) && ArchOpeningSupport.TryHitOpening(wx, wy, z, out kind, out index) && kind != ArchOpeningSupport.ArchOpeningKind.Void)
            {
                bool door = kind == ArchOpeningSupport.ArchOpeningKind.Door;
                if (!(door ? ArchOpeningSupport.SelectDoorForTypeMenu(index) : ArchOpeningSupport.SelectWindowForTypeMenu(index))) return false;
                // The plan draw gives the single selected opening its edit gadgets (the opening
                // that flip and offset act on).
                new DROWcls().Render2d();
                if (door)
                {
                    menu.Items.Add(Command("Flip Hinge", "قلب المفصلة", "Перевернуть петли", MenuIconKind.Mirror, () => ApplyOpeningEdit(ArchOpeningSupport.FlipSelectedDoorHinge())));
                    menu.Items.Add(Command("Flip Swing", "قلب اتجاه الفتح", "Перевернуть открывание", MenuIconKind.Mirror, () => ApplyOpeningEdit(ArchOpeningSupport.FlipSelectedDoorSwing())));
                }
                menu.Items.Add(Command("Offset...", "الإزاحة...", "Смещение...", MenuIconKind.Move, () => PromptOpeningOffset(door, index)));
                if (door)
                    menu.Items.Add(Command("Door Type...", "نوع الباب...", "Тип двери...", MenuIconKind.Door, () => TryShowDoorTypeDialog(index)));
                else
                    menu.Items.Add(TypeMenu("Window Type", "نوع النافذة", "Тип окна", MenuIconKind.DrawWindow, ArchWindowS.Number, WindowTypeName,
                        ArchOpeningStoreAccess.EnsureWindow(index).WindowTypeIndex, t => ApplyOpeningEdit(ArchOpeningSupport.AssignSelectedWindowsType(t, index))));
            }
            else if (RailingViewDraw.TryHitPlan(e.X, e.Y, PickTolerancePx, out index) && RailingStoreAccess.SelectForTypeMenu(index))
            {
                new DROWcls().Render2d();
                menu.Items.Add(TypeMenu("Railing Type", "نوع الدرابزين", "Тип ограждения", MenuIconKind.Railing, RailingStoreAccess.TypeCount, RailingTypeName,
                    RailingS.Selected, t => { if (RailingStoreAccess.AssignSelectedType(t, index)) RefreshAfterArchEdit(); }));
            }
            else if (SheetModelGraphicEdit.TryPickPlanAt(wx, wy, PickTolerancePx / Math.Max(1e-9, Myglobals.Zoom2d), false) && SelectedPolyLineMember(out index) > 0)
            {
                int member = index;
                menu.Items.Add(Command("Add Vertex", "إضافة رأس", "Добавить вершину", MenuIconKind.ReshapeObject, () =>
                {
                    if (GraphicPolyLineGeom.SplitMemberAtMidpoint(LineObject[member].InPolyLine, false, false, member)) CommitPlanGraphics();
                }));
            }
            else
                return false;
            planArchMenu?.Dispose();
            planArchMenu = menu;
            Control host = sender as Control ?? ViewRenderTargets.PlanOverlayOr(this);
            if (host != null) menu.Show(host, e.Location);
            else menu.Show(Cursor.Position);
            return true;
        }

        /// <summary>The selected plan line that belongs to a polyline (its index in <paramref name="member"/>), and its polyline; 0 when none.</summary>
        int SelectedPolyLineMember(out int member)
        {
            for (member = 1; member <= Myglobals.LineObjectNumber; member++)
            {
                var l = LineObject[member];
                if (l != null && l.Selected == 1 && l.InPolyLine > 0) return l.InPolyLine;
            }
            member = 0;
            return 0;
        }

        /// <summary>A submenu of types 1..count; the current one is ticked and a click assigns the picked one.</summary>
        ToolStripMenuItem TypeMenu(string en, string ar, string ru, MenuIconKind icon, int count, Func<int, string> name, int current, Action<int> assign)
        {
            var root = SubMenu(en, ar, ru, icon);
            for (int i = 1; i <= count; i++)
            {
                int t = i;
                var item = new ToolStripMenuItem(name(t)) { Checked = t == current };
                item.Click += (s, e) => assign(t);
                root.DropDownItems.Add(item);
            }
            return root;
        }

        static string WindowTypeName(int t)
        {
            StructuralArchWindowType wt;
            return ArchOpeningStoreAccess.TryGetWindowType(t, out wt) && wt != null && !string.IsNullOrEmpty(wt.Name) ? wt.Name : "Window " + t;
        }

        static string RailingTypeName(int t)
        {
            StructuralRailingType rt;
            return RailingStoreAccess.TryGetType(t, out rt) && rt != null && !string.IsNullOrEmpty(rt.Name) ? rt.Name : "Railing " + t;
        }

        /// <summary>Door or window menu > Offset: the prompt shows the current offset; OK moves the opening along its wall.</summary>
        void PromptOpeningOffset(bool door, int index)
        {
            var prompt = new OpeningOffsetPrompt
            {
                OffsetAlong = door ? ArchOpeningStoreAccess.EnsureDoor(index).OffsetAlong : ArchOpeningStoreAccess.EnsureWindow(index).OffsetAlong
            };
            using (var form = new SectionPropertyGridForm(UiLang.T("Offset", "الإزاحة", "Смещение"), prompt))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
            }
            ApplyOpeningEdit(ArchOpeningSupport.TryApplyOpeningOffset(prompt.OffsetAlong));
        }

        void ApplyOpeningEdit(bool changed)
        {
            if (!changed) return;
            if (ShellArch.Number > 0) AmsDraw.MakeAllSurfaceArchWalls();
            RefreshAfterArchEdit();
        }

        void RefreshAfterArchEdit()
        {
            Myglobals.TheFileIsChanged = 1;
            RefreshView();
        }

        /// <summary>A click in plan or elevation toggles the door, window, opening or railing under the pointer; false when none is there.</summary>
        static bool PickArchInView(int sx, int sy, bool plan)
        {
            if (plan ? ArchOpeningSupport.TryToggleSelectAt(GraphicCurveMath.PlanToWorldX(sx), GraphicCurveMath.PlanToWorldY(sy), CurrentPlanLevel())
                : ArchOpeningSupport.TryToggleSelectAtElev(sx, sy))
                return true;
            int index;
            StructuralRailingElement r;
            if (!(plan ? RailingViewDraw.TryHitPlan(sx, sy, PickTolerancePx, out index) : RailingViewDraw.TryHitElev(sx, sy, PickTolerancePx, out index))
                || !RailingStoreAccess.TryGet(index, out r) || r == null)
                return false;
            r.Selected = r.Selected == 1 ? 0 : 1;
            return true;
        }

        /// <summary>Railings of a window (fully inside) or crossing rectangle of the plan or elevation.</summary>
        static void SelectRailingsInViewRect(int minX, int maxX, int minY, int maxY, bool window, bool plan)
        {
            if (plan) RailingViewDraw.SelectByPlanWindow(minX, maxX, minY, maxY, window ? 1 : 2);
            else RailingViewDraw.SelectByElevWindow(minX, maxX, minY, maxY, window ? 1 : 2);
        }

        /// <summary>Clears the selection of doors, windows, openings and railings.</summary>
        static void ClearArchSelection()
        {
            ArchOpeningSupport.SelectAllOpenings((int)Enums.IfSelected.NoSelected);
            GlSlabOpeningGrip.ClearSelection();
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement r;
                if (RailingStoreAccess.TryGet(i, out r) && r != null) r.Selected = 0;
            }
        }

        /// <summary>Select > Doors, Windows and Openings.</summary>
        void SelectAllOpeningsCommand()
        {
            ArchOpeningSupport.SelectAllOpenings((int)Enums.IfSelected.Selected);
            FillSellectedList();
            RefreshView();
        }

        /// <summary>A drag of the plan underlay follows the pointer; false when none runs.</summary>
        bool PlanUnderlayDragMove(MouseEventArgs e)
        {
            if (!PlanUnderlayDrag.Active) return false;
            PlanUnderlayDrag.Update(e.X, e.Y);
            new DROWcls().Render2d();
            return true;
        }

        /// <summary>The release ends the underlay drag: a real move is stored (true); a click puts it back and picks as usual (false).</summary>
        bool PlanUnderlayDragEnd()
        {
            // Finish without a drag would put back the origin of the last one.
            if (!PlanUnderlayDrag.Active || !PlanUnderlayDrag.Finish()) return false;
            rubberBandPending = false;
            CommitPlanUnderlayFromPropertyGrid();
            return true;
        }

        // ---- 3D zoom ----

        /// <summary>View > Zoom Window: the next left drag in the 3D view frames its rectangle.</summary>
        void ArmZoomWindow()
        {
            LeaveDrawTools();
            zoomWindowArmed = true;
        }

        /// <summary>
        /// View > Zoom In / Zoom Out: one wheel notch about the centre of the active plan or
        /// elevation, else one step in the Rendered 3D View, else in the 3D view about its orbit pivot.
        /// </summary>
        void ZoomStep3D(bool zoomIn)
        {
            ViewSession session = ViewSessionManager.Shared.ActiveSession;
            if (session?.Kind == ViewKind.Plan || session?.Kind == ViewKind.Elev)
            {
                PictureBox box = session.Kind == ViewKind.Plan ? ViewRenderTargets.PlanOverlayOr(this) : ViewRenderTargets.ElevOverlayOr(this);
                var notch = new MouseEventArgs(MouseButtons.None, 0, box.Width / 2, box.Height / 2, zoomIn ? 120 : -120);
                if (session.Kind == ViewKind.Plan) DocumentView_PlanMouseWheel(box, notch);
                else DocumentView_ElevMouseWheel(box, notch);
                session.CaptureFromMyglobals(false, false, false);
                return;
            }
            if (session?.Kind != ViewKind.View3D && RenderForm.ZoomActiveHostFromToolbar(zoomIn)) return;
            if (View3DZoom.ZoomAtOrbitPivot(zoomIn ? WheelZoomStep : 1.0 / WheelZoomStep)) new DROWcls().Render3d();
        }

        /// <summary>
        /// View > Fit to Model: the Rendered 3D Views, and the 3D tab when it is the active view,
        /// as its middle double-click fits it.
        /// </summary>
        void FitToModel()
        {
            RenderForm.FitAllOpenGlHostsToModel();
            if (ViewSessionManager.Shared.ActiveSession?.Kind != ViewKind.View3D) return;
            View3DCubeTransition.FitExtents3d(this);
            new DROWcls().Render3d();
        }

        /// <summary>
        /// The zoom window in the 3D view: a press (<paramref name="phase"/> 0) starts the
        /// rectangle, a move (1) stretches it, the release (2) zooms to it. False when none runs.
        /// </summary>
        bool View3DZoomWindowMouse(object sender, MouseEventArgs e, int phase)
        {
            if (phase == 0)
            {
                if (!zoomWindowArmed || e.Button != MouseButtons.Left) return false;
                View3DZoom.BeginZoomWindow(e.X, e.Y);
                return true;
            }
            if (!View3DZoom.ZoomWindowActive) return false;
            Control box = sender as Control ?? ViewRenderTargets.View3DOverlayOr(this);
            if (phase == 1)
            {
                View3DZoom.UpdateZoomWindow(e.X, e.Y);
                box?.Invalidate();
                return true;
            }
            zoomWindowArmed = false;
            if (box != null && View3DZoom.EndZoomWindow(e.X, e.Y, box.ClientSize.Width, box.ClientSize.Height))
                new DROWcls().Render3d();
            else
                View3DZoom.CancelZoomWindow();
            box?.Invalidate();
            return true;
        }
    }
}
