/*
 * Runs the main window the way a user would and checks the model afterwards. Menu items are
 * reached by caption path. Plan clicks and drags are made at world points through the
 * PlanMouseTests helpers. The plan's right-click menu is read from a private field. Each test
 * opens its own project inside a using block, builds a wall, opening, railing, polyline or
 * underlay, acts on it, then reads the live objects from the opening, railing and polyline stores
 * and the shared Myglobals values. The zoom tests work out their expected zoom and origin from the
 * view's own pixel size, so they do not depend on the window size.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.View3D;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Doors, windows, railings and polylines edited from the plan's right-click menu, openings
    /// and railings selected on the plan, the plan underlay dragged, the 3D zoom window and the
    /// zoom steps.
    /// </summary>
    public class ArchEditTests
    {
        /// <summary>A project at level 3 with a 6 m architectural wall (0,0)-(6,0) and, when given, a door or window drawn at its middle.</summary>
        static MainForm WallWith(string drawItem)
        {
            // The wall and the opening are drawn at level 3 of the project that ProjectAtLevel3
            // returns.
            var main = PlanMouseTests.ProjectAtLevel3();
            Menu(main, "Draw", "Draw Architectural Wall");
            // Clicks takes (x, y) world pairs, so two clicks give the wall's two ends.
            PlanMouseTests.Clicks(main, 0, 0, 6, 0);
            if (drawItem != null)
            {
                Menu(main, "Draw", drawItem);
                // The click at (3, 0) is the wall's midpoint, and the opening drawn there is the
                // one the tests later fetch as number 1.
                PlanMouseTests.Clicks(main, 3, 0);
            }
            // Switching back to the select tool makes later clicks select and open menus instead
            // of drawing more.
            Menu(main, "Select", "Select Tool");
            return main;
        }

        /// <summary>Right-clicks the plan at (x, y) and clicks the item at the caption path of the menu it opens.</summary>
        static void RightClickMenu(MainForm main, double x, double y, params string[] path)
        {
            // The right-click opens the menu for whatever lies under (x, y), so the point must hit
            // the intended element.
            PlanMouseTests.PlanClick(main, x, y, MouseButtons.Right);
            // The menu is read from the non-public planArchMenu field by reflection, because the
            // form gives no public way to reach it.
            var menu = (ContextMenuStrip)typeof(MainForm).GetField("planArchMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
            Assert.NotNull(menu);
            ToolStripItemCollection items = menu.Items;
            ToolStripMenuItem item = null;
            foreach (string caption in path)
            {
                // Single throws when a caption is missing or repeated at that level, so a wrong
                // path fails the test here and not at the click.
                item = items.OfType<ToolStripMenuItem>().Single(m => m.Text == caption);
                items = item.DropDownItems;
            }
            // The menu is closed first and the item is then clicked in code. DoEvents processes
            // pending messages so the click's effects are in place before the caller asserts.
            menu.Close();
            item.PerformClick();
            Application.DoEvents();
        }

        [Fact]
        public void DoorMenuFlipsTheHingeAndTheSwing()
        {
            using (var main = WallWith("Draw Door"))
            {
                StructuralShellArchDoor door;
                // The door object is kept and read again after each menu action, so the store
                // hands back the same instance that the menu edits.
                Assert.True(ArchOpeningStoreAccess.TryGetDoor(1, out door));
                int side = door.SwingSide, swingOut = door.SwingOut;
                RightClickMenu(main, 3, 0, "Flip Hinge");
                // Flip Hinge toggles SwingSide between 0 and 1 and leaves SwingOut unchanged. Flip
                // Swing does the same for SwingOut.
                Assert.Equal(side == 0 ? 1 : 0, door.SwingSide);
                Assert.Equal(swingOut, door.SwingOut);
                RightClickMenu(main, 3, 0, "Flip Swing");
                Assert.Equal(swingOut == 0 ? 1 : 0, door.SwingOut);
                // The right-clicks leave the door selected, and the hinge button below is drawn
                // only for the selected door.
                Assert.Equal(1, door.Selected);

                // The hinge button the plan draws by the selected door flips it back.
                var button = ArchOpeningSupport.HitFlipHinge;
                // HitFlipHinge is the button's screen rectangle; an empty rectangle would mean no
                // button was drawn.
                Assert.False(button.IsEmpty);
                // A press and release at the button's centre pixel are sent straight to the plan
                // handlers with a null sender.
                var e = new MouseEventArgs(MouseButtons.Left, 1, button.X + button.Width / 2, button.Y + button.Height / 2, 0);
                main.DocumentView_PlanMouseDown(null, e);
                main.DocumentView_PlanMouseUp(null, e);
                // Flipping a second time restores the original side.
                Assert.Equal(side, door.SwingSide);
            }
        }

        [Fact]
        public void WindowMenuMovesTheWindowAlongItsWallByTheTypedOffset()
        {
            using (var main = WallWith("Draw Window"))
            {
                StructuralShellArchWindow window;
                Assert.True(ArchOpeningStoreAccess.TryGetWindow(1, out window));
                // OffsetAlong measures from the wall start to the window centre, so a window drawn
                // at the midpoint of a 6 m wall reads 3.
                Assert.Equal(3.0, window.OffsetAlong, 6);
                // The dialog's PropertyGrid edits a MainForm.OpeningOffsetPrompt. Setting its
                // OffsetAlong and accepting moves the window.
                AnswerDialog<SectionPropertyGridForm>(() => RightClickMenu(main, 3, 0, "Offset..."),
                    f => ((MainForm.OpeningOffsetPrompt)f.Controls.OfType<PropertyGrid>().Single().SelectedObject).OffsetAlong = 1.5, true);
                Assert.Equal(1.5, window.OffsetAlong, 9);

                // A 1.2 m window centred 5.9 m along a 6 m wall would stick out of it: the offset stays.
                AnswerDialog<SectionPropertyGridForm>(() => RightClickMenu(main, 1.5, 0, "Offset..."),
                    f => ((MainForm.OpeningOffsetPrompt)f.Controls.OfType<PropertyGrid>().Single().SelectedObject).OffsetAlong = 5.9, true);
                Assert.Equal(1.5, window.OffsetAlong, 9);
            }
        }

        [Fact]
        public void WindowAndRailingMenusGiveThemAnotherType()
        {
            using (var main = WallWith("Draw Window"))
            {
                // The railing is drawn with two clicks, and the right-click at its last point ends
                // the drawing.
                Menu(main, "Draw", "Draw Railing");
                PlanMouseTests.Clicks(main, 10, 4, 14, 4);
                PlanMouseTests.PlanClick(main, 14, 4, MouseButtons.Right);
                Menu(main, "Select", "Select Tool");

                var api = new AMSAPI(main);
                // SetWindowType registers the type and returns its index. The menu then lists the
                // type by its Name.
                int type = api.SetWindowType(new ArchWindowTypeInfo { Name = "Window 80x60", Width = 0.8, Height = 0.6, Thickness = 0.05, SillHeight = 1.2 });
                RightClickMenu(main, 3, 0, "Window Type", "Window 80x60");
                StructuralShellArchWindow window = ArchOpeningStoreAccess.EnsureWindow(1);
                Assert.Equal(type, window.WindowTypeIndex);
                // Assigning the type copies its SillHeight of 1.2 onto the window.
                Assert.Equal(1.2, window.SillHeight, 9);

                StructuralRailingElement railing;
                Assert.True(RailingStoreAccess.TryGet(1, out railing));
                StructuralRailingType type2;
                // The assert requires the project to have a railing type 2; it is then picked from
                // the submenu by its name.
                Assert.True(RailingStoreAccess.TryGetType(2, out type2));
                RightClickMenu(main, 12, 4, "Railing Type", type2.Name);
                Assert.Equal(2, railing.TypeIndex);
                // Changing the type also copies that type's height onto the railing.
                Assert.Equal(type2.Height, railing.Height, 9);
            }
        }

        [Fact]
        public void AWindowDraggedOverARailingOnThePlanSelectsIt()
        {
            using (var main = PlanMouseTests.ProjectAtLevel3())
            {
                Menu(main, "Draw", "Draw Railing");
                PlanMouseTests.Clicks(main, 10, 4, 14, 4);
                PlanMouseTests.PlanClick(main, 14, 4, MouseButtons.Right);
                Menu(main, "Select", "Select Tool");
                StructuralRailingElement railing;
                Assert.True(RailingStoreAccess.TryGet(1, out railing));
                Assert.Equal(0, railing.Selected);

                // A window that holds only half the railing takes nothing; one round all of it takes it.
                PlanMouseTests.PlanClick(main, 9, 5, MouseButtons.Left, null, 12, 3);
                Assert.Equal(0, railing.Selected);
                // Dragging to (15, 3) encloses the whole railing from x 10 to 14, so it is
                // selected.
                PlanMouseTests.PlanClick(main, 9, 5, MouseButtons.Left, null, 15, 3);
                Assert.Equal(1, railing.Selected);
            }
        }

        [Fact]
        public void PolylineMenuAddsAVertexAtTheMiddleOfTheClickedSegment()
        {
            using (var main = PlanMouseTests.ProjectAtLevel3())
            {
                var api = new AMSAPI(main);
                // The three vertices make two segments, (0,0)-(4,0) and (4,0)-(4,4), at z = 3.
                int poly = api.AddPolyLine(GraphicViewSpace.Plan, new[] { new GraphicPoint3(0, 0, 3), new GraphicPoint3(4, 0, 3), new GraphicPoint3(4, 4, 3) }, false);
                // The polyline added through the API is synced before the plan is clicked.
                api.SyncStructuralModelToLegacy();
                // The point (4, 1) lies on the second segment, whose middle is (4, 2).
                RightClickMenu(main, 4, 1, "Add Vertex");
                StructuralGraphicPolyLine pl = GraphicPolyLineGeom.Get(poly, false);
                Assert.Equal(4, pl.VertexCount);
                // Only the presence of (4, 2) is checked, not where it falls in the vertex order.
                var vertices = Enumerable.Range(0, 4).Select(k => Tuple.Create(pl.VertexX[k], pl.VertexY[k])).ToList();
                Assert.Contains(Tuple.Create(4.0, 2.0), vertices);
            }
        }

        [Fact]
        public void ClearSelectionDropsTheGraphicsDoorAndRailingSoReplicateCopiesNothing()
        {
            using (var main = WallWith("Draw Door"))
            {
                Menu(main, "Draw", "Draw Railing");
                PlanMouseTests.Clicks(main, 10, 4, 14, 4);
                PlanMouseTests.PlanClick(main, 14, 4, MouseButtons.Right);
                Menu(main, "Draw", "Graphics", "Line");
                PlanMouseTests.Clicks(main, 0, 2, 4, 2);
                Menu(main, "Select", "Select Tool");
                // The drag from (-1, 5) to (15, -1) encloses the wall, the door, the railing and
                // the line.
                PlanMouseTests.PlanClick(main, -1, 5, MouseButtons.Left, null, 15, -1);
                Menu(main, "Select", "Doors, Windows and Openings");
                StructuralShellArchDoor door;
                StructuralRailingElement railing;
                Assert.True(ArchOpeningStoreAccess.TryGetDoor(1, out door));
                Assert.True(RailingStoreAccess.TryGet(1, out railing));
                Assert.Equal(new[] { 1, 1, 1 }, new[] { door.Selected, railing.Selected, main.LineObject[1].Selected });

                Menu(main, "Select", "Clear Selection");
                Assert.Equal(new[] { 0, 0, 0 }, new[] { door.Selected, railing.Selected, main.LineObject[1].Selected });
                // Replicate is asked for 2 copies offset by 5 in y. With nothing selected, every
                // count stays at 1.
                MenuDialog<MainForm.ReplicateDraft>(main, d => { d.Copies = 2; d.Dy = 5; }, true, "Edit", "Replicate");
                Assert.Equal(new[] { 1, 1, 1 }, new[] { Myglobals.LineObjectNumber, ShellArchDoor.Number, Railing.Number });
            }
        }

        [Fact]
        public void AVertexIsAddedToADrawnPolyline()
        {
            using (var main = PlanMouseTests.ProjectAtLevel3())
            {
                Menu(main, "Draw", "Graphics", "Polyline");
                // Four clicks give three segments, and the right-click at the last point ends the
                // polyline.
                PlanMouseTests.Clicks(main, 0, 0, 4, 0, 4, 4, 0, 4);
                PlanMouseTests.PlanClick(main, 0, 4, MouseButtons.Right);
                Menu(main, "Select", "Select Tool");
                Assert.Equal(1, PolyLineObject.Number);
                RightClickMenu(main, 4, 1, "Add Vertex");

                StructuralGraphicPolyLine pl = GraphicPolyLineGeom.Get(1, false);
                // Splitting one of the three segments raises the vertex count from 4 to 5.
                Assert.Equal(5, pl.VertexCount);
                Assert.Contains(Tuple.Create(4.0, 2.0), Enumerable.Range(0, 5).Select(k => Tuple.Create(pl.VertexX[k], pl.VertexY[k])));
                // The polyline is also held as line objects, one per segment, so the split raises
                // their number from 3 to 4. Each of them stays flagged InPolyLine = 1.
                Assert.Equal(4, Myglobals.LineObjectNumber);
                Assert.All(Enumerable.Range(1, 4), i => Assert.Equal(1, main.LineObject[i].InPolyLine));
            }
        }

        [Fact]
        public void TheSelectedUnderlayIsDraggedByTheMouseTravel()
        {
            using (var main = PlanMouseTests.ProjectAtLevel3())
            {
                PlanUnderlayImage img = ModelJobsTests.AddUnderlay();
                // Begin puts the underlay into placing mode, and the click at (2, 2) leaves it as
                // the selected underlay.
                PlanUnderlayPlace.Begin(img.Id);
                PlanMouseTests.PlanClick(main, 2, 2);
                Assert.Equal(img.Id, PlanUnderlayStore.SelectedId);
                double x0 = img.OriginX, y0 = img.OriginY;
                // (gx, gy) is the underlay's centre in world coordinates, so the drag starts on
                // the image.
                double gx = x0 + img.WidthM / 2, gy = y0 + img.HeightM / 2;

                // Dragging from the centre by (+3, -2) must move the origin by the same (+3, -2).
                PlanMouseTests.PlanClick(main, gx, gy, MouseButtons.Left, null, gx + 3, gy - 2);
                Assert.Equal(x0 + 3, img.OriginX, 6);
                Assert.Equal(y0 - 2, img.OriginY, 6);
            }
        }

        [Fact]
        public void ZoomWindowIn3DFramesTheDraggedRectangle()
        {
            using (var main = NewProject())
            {
                Menu(main, "View", "New 3D View");
                PictureBox box = ViewRenderTargets.View3DOverlayOr(main);
                Assert.NotNull(box);
                // The view's size is read because the expected zoom and origin below depend on it.
                int w = box.ClientSize.Width, h = box.ClientSize.Height;
                double zoom = Myglobals.Zoom3d;
                int sx = Myglobals.startX3d, sy = Myglobals.startY3d;

                // A 200 x 120 pixel rectangle about (200, 140): the zoom grows by the tighter of
                // 0.88 w / 200 and 0.88 h / 120, and the rectangle's centre comes to the view's.
                Menu(main, "View", "Zoom Window");
                // The press at (100, 80), a move, and the release at (300, 200) span a 200 x 120
                // rectangle centred at (200, 140).
                main.DocumentView_View3DMouseDown(box, new MouseEventArgs(MouseButtons.Left, 1, 100, 80, 0));
                main.DocumentView_View3DMouseMove(box, new MouseEventArgs(MouseButtons.Left, 0, 250, 150, 0));
                main.DocumentView_View3DMouseUp(box, new MouseEventArgs(MouseButtons.Left, 1, 300, 200, 0));

                // The 0.88 leaves a margin around the rectangle. For an 800 x 600 view,
                // 800·0.88/200 = 3.52 and 600·0.88/120 = 4.4, so the factor is 3.52.
                double factor = Math.Min(w * 0.88 / 200, h * 0.88 / 120);
                double newZoom = zoom * factor;
                Assert.Equal(newZoom, Myglobals.Zoom3d, 9);
                // The first term keeps the world point under pixel 200 in place while zooming, and
                // the second term shifts it to the view centre. With sx = 400, zoom 1, factor 3.52
                // and w = 800: 200 + 200·3.52 = 904, plus 200, gives 1104.
                Assert.Equal((int)Math.Round(200 - (200 - sx) / zoom * newZoom) + (int)Math.Round(w * 0.5 - 200), Myglobals.startX3d);
                Assert.Equal((int)Math.Round(140 - (140 - sy) / zoom * newZoom) + (int)Math.Round(h * 0.5 - 140), Myglobals.startY3d);
            }
        }

        [Fact]
        public void ZoomInAndOutStepThePlanAndTheElevationAboutTheirCentres()
        {
            using (var main = NewProject())
            {
                Menu(main, "View", "New Plan View");
                PictureBox box = ViewRenderTargets.PlanOverlayOr(main);
                int cx = box.Width / 2, cy = box.Height / 2;
                double zoom = Myglobals.Zoom2d, zoom3d = Myglobals.Zoom3d;
                // The world point under the view centre. The y term is reversed because screen y
                // grows downward while world y grows upward.
                double wx = (cx - Myglobals.startX2d) / zoom, wy = (Myglobals.startY2d - cy) / zoom;

                // One wheel step: 1.2 times the pixels a metre, the world point at the centre stays
                // there, and the plan is drawn and kept at that scale; the 3D view is left alone.
                Menu(main, "View", "Zoom In");
                Assert.Equal(zoom * 1.2, Myglobals.Zoom2d, 9);
                Assert.Equal((int)Math.Round(cx - wx * zoom * 1.2), Myglobals.startX2d);
                Assert.Equal((int)Math.Round(cy + wy * zoom * 1.2), Myglobals.startY2d);
                // After the zoom, AmsDraw and the active view session must both hold the same 2D
                // zoom as Myglobals.
                Assert.Equal(Myglobals.Zoom2d, AmsDraw.Zoom2d);
                Assert.Equal(Myglobals.Zoom2d, ViewSessionManager.Shared.ActiveSession.Zoom2d);
                Assert.Equal(zoom3d, Myglobals.Zoom3d);

                // The new elevation view becomes the active one, so Zoom Out now divides the
                // elevation zoom by 1.2.
                Menu(main, "View", "New Elevation View");
                double zoomElev = Myglobals.Zoomelev;
                Menu(main, "View", "Zoom Out");
                Assert.Equal(zoomElev / 1.2, Myglobals.Zoomelev, 9);
                Assert.Equal(Myglobals.Zoomelev, ViewSessionManager.Shared.ActiveSession.ZoomElev);
                Assert.Equal(zoom3d, Myglobals.Zoom3d);
            }
        }
    }
}
