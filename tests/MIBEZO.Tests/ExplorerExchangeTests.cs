/*
 * Each test makes its own project window with NewProject or ProjectAtLevel3 in a using block, and
 * the window is disposed at the end. Tests drive the explorer, the menus and the rendered 3D view,
 * reaching private members of RenderForm, Control and PropertyGrid by reflection. They then check
 * global stores and written output: IFC product counts, DXF lines read back through CADImage, and
 * clipboard text. Dialogs are answered with AnswerDialog and AnswerMessageBox, or by a watcher
 * thread in the rebar test. IFC export choices, roof draw settings and survey points that a test
 * changes are restored in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>
    /// The explorer's 3D cuts and hooks, the architectural IFC, all sheets to one DXF, the ETABS grid
    /// table, the add-in's survey points, and the frame geometry and Draw Roof property grids.
    /// </summary>
    public class ExplorerExchangeTests
    {
        /// <summary>
        /// Each call makes a fresh GUID-named folder, so two files with the same name never clash.
        /// </summary>
        static string Temp(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Invokes a protected mouse handler of Control, such as OnMouseDown, by reflection. The
        /// control's own mouse events then run as they would for a real click.
        /// </summary>
        static void Raise(Control c, string handler, MouseEventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        /// <summary>View > Rendered 3D View; its form and picture box.</summary>
        static RenderForm OpenRenderedView(MainForm main, out PictureBox box)
        {
            // Opens or activates the rendered view. DoEvents lets pending messages run, so the
            // RenderForm is in the viewport before it is looked up.
            ViewportControl vp = main.ActivateOrOpenView3DRendered();
            Application.DoEvents();
            // Single requires exactly one RenderForm in the viewport.
            RenderForm rf = vp.Controls.OfType<RenderForm>().Single();
            // The picture box is the private field pictureBox1, used for pick projection and mouse
            // events.
            box = (PictureBox)typeof(RenderForm).GetField("pictureBox1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rf);
            return rf;
        }

        /// <summary>Two beams 4 m long along X, one on the base (frame 1) and one at 3 m (frame 2).</summary>
        static void TwoBeams(MainForm main)
        {
            var api = new AMSAPI(main);
            int concrete = api.EnsureMaterial("C30", 3.0e7, 0.2, 25, 0, 0);
            int section = api.EnsureFrameSection("B30x50", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, concrete);
            api.AddFrame(api.AddJoint(0, 0, 0), api.AddJoint(4, 0, 0), section);
            // The upper beam's joints are 3 and 4, which the right-click test expects to see.
            api.AddFrame(api.AddJoint(0, 0, 3), api.AddJoint(4, 0, 3), section);
        }

        [Fact]
        public void Story1FromTheExplorerCutsTheRendered3DViewAndFull3DViewTakesTheCutAway()
        {
            using (var main = PlanMouseTests.ProjectAtLevel3())
            {
                TwoBeams(main);
                PictureBox box;
                OpenRenderedView(main, out box);

                // The explorer's "Story1  (3.00)" under Horizontal levels, double-clicked.
                string story1 = (string)LevelsDiaphragmTests.ExplorerLevels(main).Single(n => n.Text.StartsWith("Story1")).Tag;
                main.RunExplorerAction(story1);
                Assert.Equal(ViewKind.View3DRendered, ViewSessionManager.Shared.ActiveSession.Kind);
                Assert.True(GlExplorerSectionNav.IsStoryExplorerSliceActive);
                // The section box runs from 8 cm below the story to 2 m above it: the beam at 3 m is
                // in the view, the one on the base is cut away.
                Assert.True(GlSectionBox.Enabled);
                // Story1 is at 3 m: 3 − 0.08 = 2.92 and 3 + 2 = 5.0. The section box holds heights
                // in Y.
                Assert.Equal(2.92, GlSectionBox.MinY, 3);
                Assert.Equal(5.0, GlSectionBox.MaxY, 3);
                // The point (2, 0, z) at z = 0 lies below 2.92 and is cut away. At z = 3 it is
                // inside the box.
                Assert.Equal(new[] { false, true }, new[] { 0.0, 3.0 }.Select(z => GlSectionBox.ContainsAmsPoint(2, 0, z)).ToArray());

                // The full-3D action turns off both the story slice and the section box.
                main.RunExplorerAction("view3d:full");
                Assert.False(GlExplorerSectionNav.IsStoryExplorerSliceActive);
                Assert.False(GlSectionBox.Enabled);
            }
        }
        [Fact]
        public void TheArchitecturalIfcHoldsTheArchitecturalWallAndIsRefusedWithoutALicence()
        {
            using (var main = PlanMouseTests.ProjectAtLevel3())
            {
                // A project holding an architectural wall section, saved (the save behind the
                // licence check of File > Save) and opened; no section is chosen for drawing.
                new AMSAPI(main).SetArchWallSection(new ArchWallSectionInfo { Name = "W20", Height = 3, TotalThickness = 0.2 });
                // The project is saved under a temp name and opened again, so the wall section
                // checked below is the one read from the file.
                Myglobals.TheFileName = Temp("walls.Amsf");
                main.SaveProjectFile(0);
                main.OpenProjectFile(1, Myglobals.TheFileName);
                Menu(main, "View", "Story Up");
                Menu(main, "Draw", "Draw Beam/Column");
                PlanMouseTests.Clicks(main, 0, 0, 4, 0);
                Menu(main, "Draw", "Draw Architectural Wall");
                // After Story Up, a beam is drawn from (0,0) to (4,0) and an architectural wall
                // from (0,8) to (8,8). Select Tool then ends drawing.
                PlanMouseTests.Clicks(main, 0, 8, 8, 8);
                Menu(main, "Select", "Select Tool");

                // Unlicensed, the command stops at the notice, before any file dialog.
                string notice = AnswerMessageBox(() => Menu(main, "File", "Export", "IFC Architectural File..."));
                Assert.Contains(MIBEZO.Licensing.LicenseMessages.ExportBlocked(), notice);

                // What the command exports once licensed: the beam and the architectural wall; the
                // structural export leaves the wall out.
                var language = new LanguageSettings { LanguageCode = Myglobals.TheLanguage };
                string arch = Temp("arch.ifc"), structural = Temp("structural.ifc");
                Assert.True(new IFCExporter(main, language, ExportOptions.FromLegacyFlags(IFCExportMode.Structural)).Export(structural).IsSuccess);
                // Holds the structural choices. The architectural export overwrites the shared
                // ones, and the finally writes these back.
                ExportOptions choices = ExportOptions.FromLegacyFlags(IFCExportMode.Structural);
                // The exporter keeps the last choices as the shared ones; the next tests get theirs back.
                try { Assert.True(new IFCExporter(main, language, main.IfcExportOptions(IFCExportMode.Architectural, false)).Export(arch).IsSuccess); }
                finally { choices.ApplyToLegacyFlags(); }
                IFCProductCounts read = IFCParser.CountArchitecturalProducts(arch);
                // The architectural file holds one beam and one wall. The structural file holds no
                // wall.
                Assert.Equal(new[] { 1, 1 }, new[] { read.Beams, read.Walls });
                Assert.Equal(0, IFCParser.CountArchitecturalProducts(structural).Walls);
            }
        }

        [Fact]
        public void TheArchitecturalIfcStepsOfAStairDrawnFromItsTopStayWithinTheFlight()
        {
            using (var main = NewProject())
            {
                // A 4 m flight drawn from its top at 3 m down to the base, ten 0.3 m steps.
                int index = new AMSAPI(main).AddStair(new StairInfo { Name = "ST1", Width = 1.0, StepsNumber = 10, StepHeight = 0.3, StepWidth = 0.4 });
                var stair = main.StairElement[index];
                stair.PointNumbers = 2;
                // The flight runs from (0,0,3) down to (4,0,0). CalculatStairPoints then works out
                // the step points from these two.
                stair.PointXR[1] = 0; stair.PointYR[1] = 0; stair.PointZR[1] = 3;
                stair.PointXR[2] = 4; stair.PointYR[2] = 0; stair.PointZR[2] = 0;
                AmsDraw.CalculatStairPoints(index);
                // Every vertex z from every step face the IFC exporter would write is collected.
                // The highest must be 3 and the lowest 0, each within 1e-6.
                double[] z = IFCArchExtrasGeometry.CollectStairFaces(index).SelectMany(f => f).Select(v => v.Z).ToArray();
                Assert.NotEmpty(z);
                Assert.InRange(z.Max(), 3 - 1e-6, 3 + 1e-6);
                Assert.InRange(z.Min(), -1e-6, 1e-6);
            }
        }
        [Fact]
        public void TheSheetEditorMakesANewSheetAndWritesBothSheetsToOneDxf()
        {
            using (var main = NewProject())
            {
                // The new-sheet dialog is accepted with its defaults.
                AnswerDialog<NewSheetForm>(() => Menu(main, "View", "New Sheet..."), f => f.AcceptButton.PerformClick(), true);
                // AllControls searches nested controls, so the hosted editor is found inside the
                // main window.
                SheetEditorForm editor = ProjectFileTests.AllControls(main).OfType<SheetEditorForm>().Single();
                ToolStripItemCollection tools = ProjectFileTests.AllControls(editor).OfType<ToolStrip>().First().Items;
                // The second sheet is made from the editor's own button, which opens the same
                // dialog.
                AnswerDialog<NewSheetForm>(() => tools.OfType<ToolStripButton>().Single(b => b.Text == "New sheet").PerformClick(), f => f.AcceptButton.PerformClick(), true);
                Assert.Equal(2, DrawingSheetStore.Sheets.Count);

                // The button's file dialog is Mono's, which a test cannot answer reliably; the
                // routine behind it writes the file.
                Assert.Contains(tools.OfType<ToolStripButton>(), b => b.Text == "Export all sheets to DXF");
                string path = Temp("sheets.dxf");
                // The routine behind the button writes every sheet in the store into one file.
                SheetDxfExporter.ExportToPath(path);
                var cad = new CADImage();
                cad.LoadFromFile(path);
                var lines = new System.Collections.Generic.List<DXFLine>();
                cad.Iterate(e => { if (e is DXFLine l) lines.Add(l); });
                // The second sheet is drawn below the first with a 40 mm gap.
                double w, h;
                // h is the first sheet's paper height in mm.
                DrawingSheetStore.Sheets[0].GetPaperSizeMm(out w, out h);
                Assert.Contains(lines, l => l.Point1.Y >= 0);
                // Lines at or below −(h + 40) can only belong to the second sheet, placed under
                // the first.
                Assert.Contains(lines, l => l.Point1.Y <= -(h + 40) + 1e-6);
            }
        }
        [Fact]
        public void ADimensionsLabelFollowsItsAnchorAfterItsKnobIsDragged()
        {
            using (var main = NewProject())
            {
                AnswerDialog<NewSheetForm>(() => Menu(main, "View", "New Sheet..."), f => f.AcceptButton.PerformClick(), true);
                SheetEditorForm editor = ProjectFileTests.AllControls(main).OfType<SheetEditorForm>().Single();
                // The anchors are (10,10) and (60,10), so the label reads 60 − 10 = 50.
                editor.CaptureDimension(10, 10, 60, 10, 35, 20, 2.5);
                SheetGraphic dimension = editor.CurrentSheet.Graphics.Last();
                Assert.Equal("50", dimension.Text);
                // The editor's grip drag: the knob moves the line out, then the right anchor
                // moves 20 on.
                SheetGraphics.ApplyGrip(dimension, 2, 35, 30);
                // Grip 1 moves the right anchor to (80,10), and the label follows: 80 − 10 = 70.
                SheetGraphics.ApplyGrip(dimension, 1, 80, 10);
                Assert.Equal("70", dimension.Text);
            }
        }
        [Fact]
        public void FileNewLeavesNoneOfTheClosedProjectsSheets()
        {
            using (var main = NewProject())
            {
                AnswerDialog<NewSheetForm>(() => Menu(main, "View", "New Sheet..."), f => f.AcceptButton.PerformClick(), true);
                AnswerDialog<NewSheetForm>(() => Menu(main, "View", "New Sheet..."), f => f.AcceptButton.PerformClick(), true);
                // The changed flag is cleared so File > New raises no save prompt.
                Myglobals.TheFileIsChanged = 0;
                Menu(main, "File", "New");
                Assert.Empty(DrawingSheetStore.Sheets);
                // The explorer's Sheets node holds only its New Sheet action.
                TreeNode model = ProjectFileTests.AllControls(main).OfType<TreeView>().SelectMany(t => t.Nodes.Cast<TreeNode>()).Single(n => n.Tag as string == "root:model");
                Assert.Equal(new[] { "action:newSheet" }, model.Nodes.Cast<TreeNode>().Single(n => n.Tag as string == "root:sheets").Nodes.Cast<TreeNode>().Select(n => n.Tag));
            }
        }
        [Fact]
        public void NewSheetOffersTheNextNumberAndKeepsTheOneTyped()
        {
            using (var main = NewProject())
            {
                string offered = null;
                // The first sheet takes the offered number, A-101.
                AnswerDialog<NewSheetForm>(() => Menu(main, "View", "New Sheet..."), f => f.AcceptButton.PerformClick(), true);
                AnswerDialog<NewSheetForm>(() => Menu(main, "View", "New Sheet..."), f =>
                {
                    // The first text box holds the sheet number. Its offered text is kept, then
                    // replaced.
                    TextBox number = ProjectFileTests.AllControls(f).OfType<TextBox>().First();
                    offered = number.Text;
                    number.Text = "S-201";
                    f.AcceptButton.PerformClick();
                }, true);
                // A-102 follows A-101, and the typed number is kept as it stands.
                Assert.Equal("A-102", offered);
                Assert.Equal(new[] { "A-101", "S-201" }, DrawingSheetStore.Sheets.Select(s => s.Number));
            }
        }
        [Fact]
        public void GridSystemsCopiesTheGridTableForEtabs()
        {
            using (var main = NewProject())
            {
                AnswerDialog<GridSystemsForm>(() => Menu(main, "Define", "Grid Systems..."), form =>
                {
                    // The first grid holds the X lines and the second the Y lines, each row a name
                    // and an ordinate. Both are cleared first so only these four lines are copied.
                    DataGridView[] grids = form.Controls.OfType<DataGridView>().ToArray();
                    grids[0].Rows.Clear();
                    grids[1].Rows.Clear();
                    grids[0].Rows.Add("A", "0");
                    grids[0].Rows.Add("B", "6.5");
                    grids[1].Rows.Add("1", "0");
                    grids[1].Rows.Add("2", "4");
                    form.Controls.OfType<Button>().Single(b => b.Text == "Copy for ETABS").PerformClick();
                }, false);
                // Rows are split on CRLF.
                string[] rows = Clipboard.GetText().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // All lines go in grid system G1. X lines have their bubble at End and Y lines at
                // Start, with the angle and point columns left empty.
                Assert.Equal(new[]
                {
                    "Name\tLineType\tID\tOrdinate\tAngle\tX1\tY1\tX2\tY2\tBubbleLoc\tVisible",
                    "G1\tX (Cartesian)\tA\t0\t\t\t\t\t\tEnd\tYes",
                    "G1\tX (Cartesian)\tB\t6.5\t\t\t\t\t\tEnd\tYes",
                    "G1\tY (Cartesian)\t1\t0\t\t\t\t\t\tStart\tYes",
                    "G1\tY (Cartesian)\t2\t4\t\t\t\t\t\tStart\tYes",
                }, rows);
            }
        }
        [Fact]
        public void ASurveyPointAnAddInAddsIsDrawnOverTheRendered3DView()
        {
            using (var main = NewProject())
            {
                PictureBox box;
                RenderForm rf = OpenRenderedView(main, out box);
                // The overlay's texture takes the size of the view once a bitmap of labels or
                // points has been drawn into it; no name labels are on.
                FieldInfo texW = typeof(GlViewLabelsOverlay).GetField("_texW", BindingFlags.Static | BindingFlags.NonPublic);
                // callUpdate is the render form's private redraw.
                Action redraw = () => typeof(RenderForm).GetMethod("callUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(rf, null);
                // Reset to 0, so any later non-zero width shows that a bitmap was drawn.
                texW.SetValue(null, 0);
                redraw();
                // With no points and no labels, the redraw draws no overlay bitmap.
                Assert.Equal(0, (int)texW.GetValue(null));

                IAMSSurveyPointApi api = new AMSAPI(main);
                int id = api.AddSurveyPoint(new SurveyPointData { Name = "SP1", X = 2, Y = 1, Z = 0 });
                // The finally deletes the point, so it is not left behind in the project.
                try
                {
                    redraw();
                    Assert.Equal(box.ClientSize.Width, (int)texW.GetValue(null));
                }
                finally { api.DeleteSurveyPoint(id); }
            }
        }
        [Fact]
        public void ARightClickOnAFrameShowsItsGeometryWithItsLength()
        {
            using (var main = NewProject())
            {
                TwoBeams(main);
                PictureBox box;
                RenderForm rf = OpenRenderedView(main, out box);
                // The pick matrices are built for the box's current size before projecting, so the
                // pixel matches the view.
                typeof(RenderForm).GetMethod("PreparePickMatrices", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(rf, new object[] { box.ClientSize.Width, box.ClientSize.Height });
                float sx, sy;
                // The middle of the upper beam, (2, 0, 3), projected to a pixel in the box.
                Assert.True(GlPick.TryProjectDraderexToClient(2, 0, 3, out sx, out sy));
                var right = new MouseEventArgs(MouseButtons.Right, 1, (int)Math.Round(sx), (int)Math.Round(sy), 0);
                double[] shown = null;
                // A right button down and up raised on the box. The property grid form it opens is
                // read, then closed.
                AnswerDialog<SectionPropertyGridForm>(() => { Raise(box, "OnMouseDown", right); Raise(box, "OnMouseUp", right); }, form =>
                {
                    var geometry = (FrameGeometryPropertyModel)form.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                    shown = new[] { geometry.EndIJoint, geometry.EndIZ, geometry.EndJX, geometry.Length };
                }, true);
                // The beam at 3 m: joints 3 and 4, (0,0,3) to (4,0,3), 4 m long.
                Assert.Equal(new[] { 3.0, 3.0, 4.0, 4.0 }, shown);
            }
        }
        [Fact]
        public void DrawRoofShowsTheRoofsPropertiesAndTheEditedLevelOffsetRaisesTheNextRoof()
        {
            using (var main = PlanMouseTests.ProjectAtLevel3())
            {
                // The roof draw settings are global and are restored in the finally.
                double keptOffset = Myglobals.RoofDrawLevelOffset;
                int keptStory = Myglobals.RoofDrawReferenceStory;
                try
                {
                    Menu(main, "Draw", "Draw Roof");
                    PropertyGrid grid = main.propertyGridMain;
                    var roof = (RoofPropertyModel)grid.SelectedObject;
                    // By default, a new roof references Story1 with a 0 offset.
                    Assert.Equal(new object[] { "Story1", 0.0 }, new object[] { roof.ReferenceStory, roof.LevelOffset });

                    // The Level Offset row edited to 0.5 m, as the grid reports an edit.
                    GridItem root = grid.SelectedGridItem;
                    while (root.Parent != null) root = root.Parent;
                    Func<GridItem, System.Collections.Generic.IEnumerable<GridItem>> all = null;
                    all = g => new[] { g }.Concat(g.GridItems.Cast<GridItem>().SelectMany(all));
                    // Walks every grid item from the root down to find the LevelOffset row.
                    GridItem row = all(root).Single(g => g.PropertyDescriptor?.Name == "LevelOffset");
                    // The value is set on the model, then OnPropertyValueChanged is raised with
                    // the old value 0, as the grid reports an edit.
                    row.PropertyDescriptor.SetValue(roof, 0.5);
                    typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(grid, new object[] { new PropertyValueChangedEventArgs(row, 0.0) });

                    // Five clicks trace a 6 by 4 m outline and return to the start.
                    PlanMouseTests.Clicks(main, 0, 0, 6, 0, 6, 4, 0, 4, 0, 0);
                    // Ending the tool clears the property grid.
                    main.ActivateSelectTool();
                    Assert.Null(grid.SelectedObject);
                    StructuralRoofElement drawn;
                    Assert.True(RoofStoreAccess.TryGet(1, out drawn));
                    // Story1 at 3 m plus the 0.5 m offset.
                    Assert.Equal(3.5, drawn.BaseLevel, 6);
                }
                finally
                {
                    Myglobals.RoofDrawLevelOffset = keptOffset;
                    Myglobals.RoofDrawReferenceStory = keptStory;
                }
            }
        }
        [Fact]
        public void TheReinforcementIfcTakesTheBarsOfTheColumnsAndBeamsPicked()
        {
            using (var main = NewProject())
            {
                ConcretePortal(new AMSAPI(main), 25, SupportType.Fixed, "DEAD-P", "Dead", 10000);
                main.RunExplorerAction("action:beamGroups");
                main.RunExplorerAction("action:columnGroups");
                // The pickers list columns C1, C2 and beam B1: column 2 and the beam are checked.
                var picks = new System.Collections.Generic.Queue<int>(new[] { 1, 0 });
                // A watcher thread is needed because IfcExportOptions blocks on the modal pickers.
                var answer = new System.Threading.Thread(() =>
                {
                    while (picks.Count > 0)
                    {
                        // Waits for a modal picker whose title contains "rebar export". A null
                        // result ends the thread.
                        Form picker = WaitForForm<Form>(f => f.Modal && f.Visible && f.Text.Contains("rebar export"));
                        if (picker == null) return;
                        int pick = picks.Dequeue();
                        // On the picker's thread, only the chosen row is checked, then the picker
                        // is accepted.
                        picker.Invoke(new Action(() =>
                        {
                            CheckedListBox list = ProjectFileTests.AllControls(picker).OfType<CheckedListBox>().Single();
                            for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, i == pick);
                            picker.AcceptButton.PerformClick();
                        }));
                        while (!picker.IsDisposed) System.Threading.Thread.Sleep(50);
                    }
                });
                answer.IsBackground = true;
                answer.Start();
                // Returns only after both pickers have been answered.
                ExportOptions options = main.IfcExportOptions(IFCExportMode.Revit, true);
                // Join is bounded by Remaining().
                Assert.True(answer.Join(Remaining()));
                Assert.True(options.IncludeColumnRebar && options.IncludeBeamRebar);
                // Column C2 becomes index 2 and beam B1 becomes index 1.
                Assert.Equal(new[] { 2 }, options.ColumnRebarIndices.ToArray());
                Assert.Equal(new[] { 1 }, options.BeamRebarIndices.ToArray());
            }
        }
        [Fact]
        public void TheExplorerDeletesAnUnusedFootingSectionAndKeepsTheLastOne()
        {
            using (var main = NewProject())
            {
                FootingStoreAccess.EnsureFooting(1).Name = "F1";
                FootingStoreAccess.EnsureFooting(2).Name = "F2";
                // Two named footing sections, with the count set to 2.
                MIBEZO.Footing.Number = 2;
                // Section 2 is unused, so it is deleted and the count drops to 1.
                main.DeleteFromExplorer("footingsec:2");
                Assert.Equal(1, MIBEZO.Footing.Number);
                // The footing list keeps at least one section: nothing changes.
                string box = AnswerMessageBox(() => main.DeleteFromExplorer("footingsec:1"));
                Assert.Contains("cannot be deleted", box);
                Assert.Equal(1, MIBEZO.Footing.Number);
                Assert.Equal("F1", FootingStoreAccess.EnsureFooting(1).Name);
            }
        }
    }
}
