using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;
using static MIBEZO.Tests.SectionDesignerTests;

namespace MIBEZO.Tests
{
    /// <summary>
    /// A section drawn in the Section Designer as a frame's section: its bar sizes, the properties
    /// the analysis takes from its drawing, Assign > Frame, and opening it again.
    /// </summary>
    public class SectionDesignerFrameTests
    {
        /// <summary>Draws a 400 x 600 rectangle about the origin with a D16 bar in each corner.</summary>
        static SectionDrawForm DrawRectangleWithBars(MainForm main)
        {
            SectionDrawForm designer = OpenDesigner(main);
            Tool(designer, "sectionTool1");
            Drag(designer, -200, 300, 200, -300);
            Tool(designer, "sectionTool3");
            foreach (var p in new[] { new[] { -150, 250 }, new[] { 150, 250 }, new[] { 150, -250 }, new[] { -150, -250 } })
                Drag(designer, p[0], p[1], p[0], p[1]);
            return designer;
        }

        [Fact]
        public void ADesignerSectionWithABarSizeOfItsOwnIsAssignedThroughAssignFrameAndAnalysedWithItsDrawnArea()
        {
            using (MainForm main = NewProject())
            {
                // The first bar is made a D25 in its property grid.
                SectionDrawForm designer = DrawRectangleWithBars(main);
                Tool(designer, "sectionTool0");
                Drag(designer, -150, 250, -150, 250);
                AnswerDialog<SectionPropertyGridForm>(() => Tool(designer, "sectionProperties"),
                    f => ((BarsG)f.Controls.OfType<PropertyGrid>().Single().SelectedObject).DR = 25, true);
                Tool(designer, "sectionSave");

                StructuralSection section = SectionStoreAccess.EnsureSection(Section.SelectedToDraw);
                Assert.Equal("FSEC1", section.Label);
                Assert.Equal(new double[] { 25, 16, 16, 16 }, Enumerable.Range(1, 4).Select(i => section.Designer.BarsDR[i]));
                // 0.4 x 0.6, 0.4 x 0.6^3 / 12 and 0.6 x 0.4^3 / 12.
                Assert.Equal(0.24, section.A, 9);
                Assert.Equal(0.0072, section.I33, 9);
                Assert.Equal(0.0032, section.I22, 9);

                // A fixed 3 m column of another section takes the designer's through Assign > Frame;
                // the section is of C30 (E 30000 MPa).
                var api = new AMSAPI(main);
                int mat = api.EnsureMaterial("C30-S", 30000, 0.2, 25, 400, 500);
                section.Material = mat;
                int other = api.EnsureFrameSection("R300-S", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.3, Width = 0.3 }, mat);
                int pat = api.EnsureLoadPattern("AXIAL-S", "Live");
                int bottom = api.AddJoint(0, 0, 0, 0.01, false), top = api.AddJoint(0, 0, 3, 0.01, false);
                int column = api.AddFrame(bottom, top, other);
                api.SetSupport(bottom, SupportType.Fixed);
                api.SetJointForce(top, pat - 1, 0, 0, -1e6);
                Menu(main, "Select", "Select All");
                string[] offered = null;
                AnswerDialog<SectionPropertyGridForm>(() => Menu(main, "Assign", "Frame", "Section, Releases, Modifiers..."), f =>
                {
                    // The Section row the grid shows.
                    PropertyGrid grid = f.Controls.OfType<PropertyGrid>().Single();
                    GridItem root = grid.SelectedGridItem;
                    while (root.Parent != null) root = root.Parent;
                    GridItem row = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).FirstOrDefault(g => g.Label == "Section Property");
                    if (row == null) return;
                    offered = row.PropertyDescriptor.Converter.GetStandardValues().Cast<string>().ToArray();
                    row.PropertyDescriptor.SetValue(grid.SelectedObject, "FSEC1");
                }, true);
                Assert.Equal(new[] { "FSEC1", "R300-S" }, offered);
                Assert.Equal(Section.SelectedToDraw, StructuralModelAnalysisBridge.GetFrameSection(column));

                // 1000 kN shortens it by P L / (E A) = 1e6 x 3 / (3e10 x 0.24).
                Assert.Equal(1, main.ApiRunAnalysis());
                JointResultRange u;
                bool analysed = api.TryGetJointDisplacement(top, "AXIAL-S", out u);
                // The results no longer hold the model, nor the next test's.
                main.ApiUnlockModelForEdit();
                Assert.True(analysed);
                Assert.Equal(-3e6 / 7.2e9, u.Max[2], 9);
            }
        }

        [Fact]
        public void ASavedDesignerSectionStaysPickedThroughACancelledDefineAndReopensAfterFileOpen()
        {
            string path = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N") + ".Amsf");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (MainForm main = NewProject())
            {
                Tool(DrawRectangleWithBars(main), "sectionSave");
                Assert.Equal(1, Section.SelectedToDraw);

                // Define > Frame Sections: a section deleted, then Cancel puts the model back.
                string refused = "not deleted";
                AnswerDialog<DefineListForm>(() => Menu(main, "Define", "Frame Sections..."), f => refused = f.DeleteItem(1), false);
                Assert.Null(refused);
                Assert.Equal(1, Section.Number);
                Assert.Equal(1, Section.SelectedToDraw);

                Myglobals.TheFileName = path;
                main.SaveProjectFile(0);
                main.OpenProjectFile(1, path);
                File.Delete(path);

                // Picked in the designer's section box, the section opens with its drawing.
                SectionDrawForm designer = OpenDesigner(main);
                var pick = (ToolStripComboBox)designer.Controls.OfType<ToolStrip>().Single().Items["sectionPick"];
                pick.SelectedItem = "FSEC1";
                typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pick.ComboBox, new object[] { EventArgs.Empty });
                Assert.Equal(1, Section.SelectedToDraw);
                Assert.Equal(1, designer.RecShapeNumber);
                Assert.Equal(400, designer.RecShape[1].Width);
                Assert.Equal(600, designer.RecShape[1].Height);
                Assert.Equal(4, designer.BarsNumber);
            }
        }
    }
}
