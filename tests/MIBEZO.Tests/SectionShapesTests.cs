/*
 * Checks frame sections made in two ways: by shape and dimensions through Define > Frame Sections,
 * with the material picked by its typed name, and by drawing in the Section Designer and editing
 * each shape in its property grid. Concrete registers a material and marks it as concrete.
 * TipDeflection builds a fixed cantilever on a given section, runs the analysis and returns the
 * tip's vertical movement, which is compared with the HandTip formula. The last tests write
 * sections and shapes to disk and read them back. For those, PickAndDraw reloads a section into
 * the designer and returns its rounded outline coordinates so that the geometry before and after
 * the write can be compared. Designer driving comes from SectionDesignerTests.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;
using static MIBEZO.Tests.SectionDesignerTests;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Frame sections from their shape and dimensions, with their material by name; the Section
    /// Designer's shapes, their grids and material, in the project file and in shape files.
    /// </summary>
    public class SectionShapesTests
    {
        /// <summary>A concrete (C25: E 25000 MPa, nu 0.2); its index.</summary>
        static int Concrete(AMSAPI api, string name = "C25", double e = 25000)
        {
            int mat = api.EnsureMaterial(name, e, 0.2, 25, 0, 0);
            // The material's kind is set on the stored entry directly after EnsureMaterial returns
            // its index.
            MaterialStoreAccess.EnsureMaterial(mat).MType = (int)MaterialKind.Concrete;
            return mat;
        }

        /// <summary>
        /// A horizontal 3 m cantilever of the section with 10 kN down at its tip; the tip's
        /// vertical movement.
        /// </summary>
        static double TipDeflection(MainForm main, AMSAPI api, int section)
        {
            // The pattern is created or found by name; that name is also used later to look up the
            // result.
            int pat = api.EnsureLoadPattern("TIP-S", "Live");
            // The fixed end and the tip lie 3 m apart along x, which gives a horizontal member.
            int fixedEnd = api.AddJoint(0, 0, 0, 0.01, false), tip = api.AddJoint(3, 0, 0, 0.01, false);
            api.AddFrame(fixedEnd, tip, section);
            api.SetSupport(fixedEnd, SupportType.Fixed);
            // The pattern is passed as one less than the number EnsureLoadPattern returned, and
            // the 10 goes in as a negative z force, which pushes the tip down.
            api.SetJointForce(tip, pat - 1, 0, 0, -10);
            // ApiRunAnalysis returns 1 on success; the model stays locked until it is unlocked
            // below.
            Assert.Equal(1, main.ApiRunAnalysis());
            JointResultRange u;
            bool analysed = api.TryGetJointDisplacement(tip, "TIP-S", out u);
            // The model is unlocked before the assert, so it is editable again whether or not a
            // result was found.
            main.ApiUnlockModelForEdit();
            Assert.True(analysed);
            // Max[2] is the third displacement component, the vertical one.
            return u.Max[2];
        }

        /// <summary>
        /// PL^3/3EI of 10 kN on 3 m of a 400 x 600 section of E 25000 MPa, with the shear part
        /// PL/(G As) the analysis adds (G = E/2.4, As = 5/6 A).
        /// </summary>
        const double HandTip = -(10 * 27 / (3 * 25e9 * 0.0072) + 10 * 3 / (25e9 / 2.4 * 0.2));

        [Fact]
        public void DefineFrameSectionsAddOfAShapeInANamedMaterialGetsItsPropertiesAndDeflectsAsByHand()
        {
            using (MainForm main = NewProject())
            {
                var api = new AMSAPI(main);
                int c25 = Concrete(api);
                // The outer answer handles the list form. Inside it, clicking Add... opens the
                // property grid form, which the inner answer fills in; the true passed to each
                // accepts that dialog.
                AnswerDialog<DefineListForm>(() => Menu(main, "Define", "Frame Sections..."), list =>
                    AnswerDialog<SectionPropertyGridForm>(() => list.Controls.OfType<Button>().Single(b => b.Text == "Add...").PerformClick(), f =>
                    {
                        // The grid's SelectedObject is the new section itself, so setting its
                        // properties edits the section that is stored.
                        var s = (StructuralSection)f.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                        s.Designation = "R"; s.Width = 0.4; s.Depth = 0.6; s.MaterialName = "C25";
                    }, true), true);

                // Section.Number is the count of sections, so the section just added is the last
                // one.
                StructuralSection section = SectionStoreAccess.EnsureSection(Section.Number);
                Assert.Equal(c25, section.MaterialIndex);
                // 0.4 x 0.6, 0.4 x 0.6^3 / 12, 0.6 x 0.4^3 / 12.
                Assert.Equal(0.24, section.A, 9);
                Assert.Equal(0.0072, section.I33, 9);
                Assert.Equal(0.0032, section.I22, 9);
                Assert.True(section.J > 0);
                // HandTip works out to -(270 / 5.4e8 + 30 / (25e9 / 2.4 × 0.2)) ≈ -(5.0e-7 +
                // 1.44e-8).
                Assert.Equal(HandTip, TipDeflection(main, api, Section.Number), 9);
            }
        }

        [Fact]
        public void DefineFrameSectionsModifyTakesTheMaterialOfTheTypedNameAndTheNewDimensions()
        {
            using (MainForm main = NewProject())
            {
                var api = new AMSAPI(main);
                // The section starts in C25 through Concrete's defaults; C30 is added afterwards
                // so that the modify has a different material to switch to.
                int sec = api.EnsureFrameSection("R400x600", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.6, Width = 0.4 }, Concrete(api));
                int c30 = Concrete(api, "C30", 30000);
                AnswerDialog<DefineListForm>(() => Menu(main, "Define", "Frame Sections..."), list =>
                    AnswerDialog<SectionPropertyGridForm>(() => list.Controls.OfType<Button>().Single(b => b.Text == "Modify...").PerformClick(), f =>
                    {
                        var s = (StructuralSection)f.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                        // The typed name differs from "C30" in case and has a trailing space, and
                        // the assert below shows that it still resolves to C30.
                        s.MaterialName = "c30 "; s.Depth = 0.5;
                    }, true), true);

                StructuralSection section = SectionStoreAccess.EnsureSection(sec);
                Assert.Equal(c30, section.MaterialIndex);
                // 0.4 x 0.5 and 0.4 x 0.5^3 / 12.
                Assert.Equal(0.2, section.A, 9);
                // 0.4 × 0.5^3 / 12 = 0.4 × 0.125 / 12 ≈ 0.0041667.
                Assert.Equal(0.4 * 0.125 / 12, section.I33, 9);
            }
        }

        /// <summary>The selected shape's grid through the designer's Properties..., edited and answered.</summary>
        static void EditGrid<T>(SectionDrawForm designer, Action<T> edit, bool ok = true)
        {
            // T must be the grid type of the selected shape, or the cast throws; Properties...
            // opens the grid for whatever shape the last click picked.
            AnswerDialog<SectionPropertyGridForm>(() => Tool(designer, "sectionProperties"),
                f => edit((T)f.Controls.OfType<PropertyGrid>().Single().SelectedObject), ok);
        }

        [Fact]
        public void ADesignerRectangleOfC25ChosenInItsGridGivesItsSectionC25AndTheHandDeflection()
        {
            using (MainForm main = NewProject())
            {
                var api = new AMSAPI(main);
                int c25 = Concrete(api);
                SectionDrawForm designer = OpenDesigner(main);
                Tool(designer, "sectionTool1");
                // The drag spans 400 × 600 mm, the same 0.4 × 0.6 m as HandTip, and the select
                // click at (0, 0) then picks the rectangle.
                Drag(designer, -200, 300, 200, -300);
                Tool(designer, "sectionTool0");
                Drag(designer, 0, 0, 0, 0);
                // Choosing the material in the rectangle's grid is what gives the saved section
                // its material.
                EditGrid<RectSectionGrid>(designer, g => g.Concrete = "C25");
                Tool(designer, "sectionSave");

                StructuralSection section = SectionStoreAccess.EnsureSection(Section.SelectedToDraw);
                Assert.Equal(c25, section.Material);
                // The drawn section deflects the same as the one defined by dimensions, so the
                // millimetre outline is read as 0.4 × 0.6 m.
                Assert.Equal(HandTip, TipDeflection(main, api, Section.SelectedToDraw), 9);
            }
        }

        [Fact]
        public void TheRectangleGridsEditsReachTheRectangleAndANegativeWidthChangesNothing()
        {
            using (MainForm main = NewProject())
            {
                SectionDrawForm designer = OpenDesigner(main);
                Tool(designer, "sectionTool1");
                Drag(designer, -200, 300, 200, -300);
                Tool(designer, "sectionTool0");
                Drag(designer, 0, 0, 0, 0);
                EditGrid<RectSectionGrid>(designer, g => { Assert.Equal(400, g.Width); g.Width = 300; g.CenterX = 50; g.CoverTop = 60; });
                RecShapesG r = designer.RecShape[1];
                // With width 300 about centre x 50, the sides fall at 50 - 150 = -100 and 50 + 150
                // = 200, while the height stays at ±300.
                Assert.Equal(new[] { 300.0, 50, 60 }, new[] { r.Width, r.CenterX, r.EDCoverR[1] });
                // The left edge runs from (-100, -300) up to (-100, 300).
                Assert.Equal(new[] { -100.0, -300, -100, 300 }, new[] { r.EDX1R[4], r.EDY1R[4], r.EDX2R[4], r.EDY2R[4] });

                // The origin still lies inside the narrowed rectangle, which spans -100 to 200, so
                // this click picks it again.
                Drag(designer, 0, 0, 0, 0);
                EditGrid<RectSectionGrid>(designer, g => g.Width = -300);
                // The width of -300 is turned away, and the rectangle keeps its 300.
                Assert.Equal(300, designer.RecShape[1].Width);
            }
        }

        [Fact]
        public void ACircleWithACircleOfBarsATeeWithATieAndAClipAreDrawnEditedInTheirGridsAndSaved()
        {
            using (MainForm main = NewProject())
            {
                int c25 = Concrete(new AMSAPI(main));
                SectionDrawForm designer = OpenDesigner(main);
                Tool(designer, "sectionTool4");
                // sectionTool4 draws a circle inside its drag box, here 500 across about the
                // origin.
                Drag(designer, -250, 250, 250, -250);
                Tool(designer, "sectionTool9");
                // sectionTool9 lays a circle of bars inside the circle, which the grid shows as 8
                // bars of 16 by default.
                Drag(designer, -210, 210, 210, -210);
                Tool(designer, "sectionTool5");
                // sectionTool5 draws a tee in the box x 400 to 800, y 300 to -300, so it is 400
                // wide. sectionTool7 puts a tie in its web, and sectionTool10 puts a clip across
                // it at y 0.
                Drag(designer, 400, 300, 800, -300);
                Tool(designer, "sectionTool7");
                Drag(designer, 540, 150, 660, -250);
                Tool(designer, "sectionTool10");
                Drag(designer, 540, 0, 660, 0);

                Tool(designer, "sectionTool0");
                Drag(designer, 0, 0, 0, 0);
                EditGrid<CircleSectionGrid>(designer, g =>
                {
                    Assert.Equal(new[] { 500.0, 8, 16 }, new double[] { g.Diameter, g.BarCount, g.BarDiameter });
                    g.Cover = 50; g.Concrete = "C25";
                });
                // Its 8 bars sit inside the tie of the circle 400 across: 0.5 x (400 - 2 x 10 - 16) from the centre.
                Assert.Equal(8, designer.BarsNumber);
                Assert.Equal(182, designer.Bar[1].XR, 9);
                // The point (600, 250) lies within the tee's flange, whose top is at y 300, so
                // this click picks the tee.
                Drag(designer, 600, 250, 600, 250);
                // The tee's grid opens with a tie of 10; both the flange thickness and the tie
                // size are changed in one answer.
                EditGrid<TeeSectionGrid>(designer, g => { Assert.Equal(new[] { 400, 10.0 }, new[] { g.Width, g.WebRebar.TieBar }); g.FlangeThickness = 120; g.WebRebar.TieBar = 12; });
                // The tee's flange now ends 120 below its top; its tie is of 12.
                Assert.Equal(new[] { 180, 12.0 }, new[] { designer.TeeShape[1].PointYReal[3], designer.RecLineBar[1].TIEDR });
                Tool(designer, "sectionSave");

                StructuralSection section = SectionStoreAccess.EnsureSection(Section.SelectedToDraw);
                StructuralSectionDesigner d = section.Designer;
                Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { d.CircleShapeNumber, d.CircleBarsNumber, d.TeeShapeNumber, d.RecBarsNumber, d.ClipsNumber });
                // The bars sit on a circle 500 - 2 x 50 across.
                Assert.Equal(new[] { 8, 400.0 }, new[] { d.CircleBars[0].BarsNumbers, d.CircleBars[0].Diameter });
                Assert.Equal(120, d.TeeShapes[0].FlangThickness);
                // The material comes from the C25 chosen in the circle's grid.
                Assert.Equal(c25, section.Material);
            }
        }

        [Fact]
        public void ADesignerSectionOfAFlangedWallAndACircleSurvivesAProjectWriteAndFileOpen()
        {
            // Each run writes under its own random name in a mibezo-tests temp folder, whose
            // directory is made first.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N") + ".Amsf");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            using (MainForm main = NewProject())
            {
                SectionDrawForm designer = OpenDesigner(main);
                Tool(designer, "sectionTool2");
                Drag(designer, 0, 0, 0, 0);
                Tool(designer, "sectionTool4");
                // A drag from x 2000 to 2500 draws a circle 500 across, centred at x 2250, which
                // is checked after reading.
                Drag(designer, 2000, 250, 2500, -250);
                Tool(designer, "sectionSave");
                int section = Section.SelectedToDraw;
                // The outlines are taken before the write, for comparison with the ones after
                // opening.
                double[] drawn = PickAndDraw(designer, section);

                Myglobals.TheFileName = path;
                main.SaveProjectFile(0);
                main.OpenProjectFile(1, path);
                // The file is deleted right after opening; the checks below use only what was read
                // into memory.
                System.IO.File.Delete(path);

                StructuralSectionDesigner d = SectionStoreAccess.EnsureSection(section).Designer;
                Assert.Equal(new[] { 1, 1 }, new[] { d.FlangedWallShapeNumber, d.CircleShapeNumber });
                // 3000 is the length the wall takes from a single placing click.
                Assert.Equal(3000, d.FlangedWalls[0].Length);
                Assert.Equal(new[] { 500.0, 2250 }, new[] { d.CircleShapes[0].Diameter, d.CircleShapes[0].CenterX });
                // The designer opens it with both, drawn where they were in a view fitted as before.
                Section.SelectedToDraw = section;
                designer = OpenDesigner(main);
                Assert.Equal(new[] { 1, 1 }, new[] { designer.FlangedWallShapeNumber, designer.CircleShapeNumber });
                Assert.Equal(drawn, PickAndDraw(designer, section));
                // SelectedToDraw is static and outlives this project, so it is put back to 0.
                Section.SelectedToDraw = 0;
            }
        }

        /// <summary>
        /// Picks the section in the designer's section box; the outlines of its flanged wall and
        /// circle that the designer draws, once it checks that they are drawn centred in the view
        /// across 0.8 of it, as the fitted view shows a section.
        /// </summary>
        static double[] PickAndDraw(SectionDrawForm designer, int section)
        {
            ToolStripComboBox box = designer.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripComboBox>().Single();
            // The combo box counts from 0 and sections count from 1.
            box.SelectedIndex = section - 1;
            // Setting SelectedIndex from code does not raise SelectionChangeCommitted, so the
            // protected handler is invoked by reflection, and the designer then loads the section.
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(box.ComboBox, new object[] { EventArgs.Empty });
            FlangedWallsG wall = designer.FlangedWallShape[1];
            CircleShapesG circle = designer.CircleShape[1];
            // Element 0 of each point array is unused; the circle contributes its first 32 screen
            // points.
            float[] xs = wall.PointX2D.Skip(1).Concat(circle.PointX2D.Skip(1).Take(32)).ToArray(), ys = wall.PointY2D.Skip(1).Concat(circle.PointY2D.Skip(1).Take(32)).ToArray();
            int w = designer.pictureBox1.Width, h = designer.pictureBox1.Height;
            // The midpoint of the drawn extent must lie within 2 px of the view's centre, on both
            // axes.
            Assert.InRange((xs.Min() + xs.Max() - w) / 2.0, -2, 2);
            Assert.InRange((ys.Min() + ys.Max() - h) / 2.0, -2, 2);
            // Whichever axis is filled more must span 0.8 of the view, checked to 2 decimals.
            Assert.Equal(0.8, Math.Max((xs.Max() - xs.Min()) / w, (ys.Max() - ys.Min()) / h), 2);
            // Real coordinates are rounded to 6 places so that tiny floating differences after a
            // file round trip do not fail the comparison.
            return wall.PointXReal.Concat(wall.PointYReal).Concat(circle.PointXR).Concat(circle.PointYR).Select(v => Math.Round(v, 6)).ToArray();
        }

        [Fact]
        public void ShapesSavedToTheShapesFileAreClearedAndOpenedAgain()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N") + ".Amsf");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            using (MainForm main = NewProject())
            {
                SectionDrawForm designer = OpenDesigner(main);
                Tool(designer, "sectionTool1");
                Drag(designer, -200, 300, 200, -300);
                Tool(designer, "sectionTool7");
                // The tie is drawn inside the rectangle, and its drag from -160 to 160 gives the
                // tie width of 320 checked at the end.
                Drag(designer, -160, 260, 160, -260);
                Tool(designer, "sectionTool3");
                Drag(designer, -150, 250, -150, 250);
                // Two bars go at opposite corners; the second sits at x 150.
                Drag(designer, 150, -250, 150, -250);
                // A project not saved yet has no shapes file: nothing is written.
                Assert.Contains("Save the project first", AnswerMessageBox(() => Tool(designer, "sectionSaveShapes")));

                // Once the project has a file name and has been saved, the shapes file has a place
                // to go.
                Myglobals.TheFileName = path;
                main.SaveProjectFile(0);
                Tool(designer, "sectionSaveShapes");
                // Clearing empties every shape and bar count, so the values read at the end can
                // only have come from the shapes file.
                Tool(designer, "sectionClear");
                Assert.Equal(new[] { 0, 0, 0 }, new[] { designer.RecShapeNumber, designer.RecBarsNumber, designer.BarsNumber });
                Tool(designer, "sectionOpenShapes");
                System.IO.File.Delete(path);
                // The shapes file lies beside the project, named by putting "Reinforced Shapes" in
                // place of ".Amsf".
                System.IO.File.Delete(path.Replace(".Amsf", "Reinforced Shapes"));

                Assert.Equal(new[] { 1, 1, 2 }, new[] { designer.RecShapeNumber, designer.RecBarsNumber, designer.BarsNumber });
                Assert.Equal(new[] { 400.0, 600, 320, 150 }, new[] { designer.RecShape[1].Width, designer.RecShape[1].Height, designer.RecLineBar[1].Width, designer.Bar[2].XR });
            }
        }
    }
}
