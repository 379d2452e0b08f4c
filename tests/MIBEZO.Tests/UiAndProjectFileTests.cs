/*
 * Checks dialogs and project-file handling as a user meets them: Help > About, Display Units, the
 * language switch, the underlay properties dialog, opening a file that is not a project, File >
 * New on a fresh start, and the write and read of spectra, diaphragms and underlays.
 * RunClosingBoxes runs a step and gathers the texts of every window it raised, so a refusal or a
 * question can be matched or shown to be absent. Settings kept outside the project, the display
 * units and the language, are put back in finally blocks, so later runs start from the defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes.PlanView;
using Xunit;
using static MIBEZO.Tests.ModelJobsTests;
using static MIBEZO.Tests.ProjectFileTests;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Help > About, Tools > Display Units and Language, the plan underlay properties and the
    /// project file's refusals and blocks, as a user meets them from the program's start.
    /// </summary>
    public class UiAndProjectFileTests
    {
        /// <summary>Runs a step and closes every other window it shows; returns their texts.</summary>
        static string RunClosingBoxes(Action step)
        {
            // The texts are joined by newlines, and an empty string means no window appeared.
            return string.Join("\n", RunClosingWindows(step));
        }

        static string TempFile(string name)
        {
            // A fresh folder per call keeps same-named files from different tests apart.
            string dir = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        [Fact]
        public void HelpAboutOpensWithItsPictureAndCloses()
        {
            using (var main = NewProject())
            {
                Image picture = null;
                // The picture is read inside the handler, while the form is still open.
                AnswerDialog<AboutForm>(() => Menu(main, "Help", "About"),
                    f => picture = AllControls(f).OfType<PictureBox>().First().Image, true);
                Assert.NotNull(picture);
                Assert.False(main.IsDisposed);
            }
        }

        [Fact]
        public void DisplayUnitsChangeTheShownLengthForceAndDecimals()
        {
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                int concrete = api.EnsureMaterial("C30", 3.0e7, 0.2, 25, 0, 0);
                int section = api.EnsureFrameSection("B30x50", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, concrete);
                // A vertical column from z 0 to 3.14159 gives the length used to test the
                // decimals.
                int a = api.AddJoint(0, 0, 0), b = api.AddJoint(0, 0, 3.14159);
                int column = api.AddFrame(a, b, section);
                int live = api.EnsureLoadPattern("LIVE", "Live");
                api.SetJointForces(b, live, 0, 0, -7000, 0, 0, 0);
                try
                {
                    // Structure length in mm with 1 decimal, forces in N.
                    AnswerDialog<DisplayUnitsForm>(() => Menu(main, "Tools", "Display Units..."), f =>
                    {
                        var rows = f.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>();
                        // Rows are found by their Tag, not by their label. Cells[1] holds the
                        // length unit, Cells[4] the decimals and Cells[2] the force unit.
                        DataGridViewRow length = rows.Single(r => Equals(r.Tag, DisplayQty.StructureLength));
                        length.Cells[1].Value = "mm";
                        length.Cells[4].Value = "1";
                        rows.Single(r => Equals(r.Tag, DisplayQty.Force)).Cells[2].Value = "N";
                        f.Controls.OfType<Button>().Single(c => c.Text == "OK").PerformClick();
                    }, true);

                    // The frames table's length: 3.14159 m = 3141.59 mm, to 1 decimal 3141.6.
                    Assert.Equal(3141.6, DisplayUnits.RoundLegacy(DisplayQty.StructureLength, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(column), 3), 6);
                    // Compared at 1 decimal, 3141.59 and 3141.6 both round to 3141.6.
                    Assert.Equal(3141.59, new FrameGeometryPropertyModel(column).Length, 1);
                    // The joint's load shows -7 kN as -7000 N.
                    var loads = new JointLoadsPropertyModel(b).Loads;
                    // The loads' properties are indexed by one less than the pattern number.
                    var item = (JointLoadItem)loads.GetProperties()[live - 1].GetValue(loads);
                    Assert.Equal(-7000.0, item.PowerZ, 6);
                }
                finally
                {
                    // OK saved the units to the user's data folder, which later runs read.
                    DisplayUnits.ResetFactory();
                    // Resetting and then saving writes the factory units back over the file that
                    // OK wrote.
                    DisplayUnits.Save();
                }
            }
        }

        [Fact]
        public void TheLanguageSwitchRelabelsTheExplorerAndTheQuickToolbar()
        {
            using (var main = NewProject())
            {
                try
                {
                    // The Russian item is picked by its own label, which is the same in either
                    // language.
                    Menu(main, "Tools", "Language", "Русский");
                    TreeView tree = AllControls(main.projectExplorer).OfType<TreeView>().First();
                    Assert.Contains(AllNodes(tree.Nodes), n => n.Text == "Материалы");
                    Assert.Contains(AllControls(main.projectExplorer).OfType<TabControl>().First().TabPages.Cast<TabPage>(), p => p.Text == "Модель");
                    Assert.Equal("Ручки", main.toolStripButton1.Text);
                    Assert.Equal("Модель", main.UndoTypeCmb.Items[0]);
                }
                finally
                {
                    // The menus are relabelled by then, so the way back to English goes through
                    // the Russian names.
                    Menu(main, "Инструменты", "Язык", "English");
                }
                Assert.Equal("Grips", main.toolStripButton1.Text);
            }
        }

        [Fact]
        public void AFileThatIsNotAProjectIsReportedAndTheOpenModelStays()
        {
            string path = TempFile("notes.Amsf");
            File.WriteAllText(path, "just some notes\n");
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                api.AddJoint(1, 2, 3);
                Myglobals.TheFileIsChanged = 0;

                // File > Open with the name already chosen.
                string message = RunClosingBoxes(() => main.OpenProjectFile(0, path));
                Assert.Contains("not an AMS project", message);
                // The joint added before the refused open is still there.
                Assert.Equal(1, api.JointCount);

                // The same file named on the command line.
                using (var started = new MainForm(path))
                    message = RunClosingBoxes(started.OpenStartupProject);
                Assert.Contains("not an AMS project", message);
            }
        }

        [Fact]
        public void FileNewOnAFreshStartAsksNothing()
        {
            // As in a new process: no change and no plan story loaded yet.
            Myglobals.TheFileIsChanged = 0;
            // This clears the plan session, as in a new process, where no plan story is loaded
            // yet.
            ForSchemes.DiscardTransientGraphicSession();
            using (var window = new MainWindowFixture())
            {
                Assert.Equal(0, window.Do(() => Myglobals.TheFileIsChanged));
                // Do runs the step on the fixture window's thread and returns its value.
                string asked = RunClosingBoxes(() => window.Do(() => { Menu(window.Main, "File", "New"); return 0; }));
                Assert.Equal("", asked);
            }
        }

        [Fact]
        public void TheUnderlayKeepsItsOpacityThroughAnUnchangedOk()
        {
            using (var main = NewProject())
            {
                PlanUnderlayImage img = AddUnderlay();
                // An underlay starts at opacity 255, fully opaque.
                Assert.Equal(255, img.Opacity);
                AnswerDialog<PlanUnderlayPropertiesForm>(() => Menu(main, "View", "Plan Underlay Properties..."),
                    f => f.Controls.OfType<Button>().Single(c => c.Text == UiLang.Ok).PerformClick(), true);
                Assert.Equal(255, img.Opacity);
            }
        }

        [Fact]
        public void SpectraDiaphragmsAndUnderlaysSurviveSaveAndOpen()
        {
            string path = TempFile("spectra.Amsf");
            using (var main = NewProject())
            {
                // The spectrum and diaphragm tables are static and count from 1; they are filled
                // directly, with no dialog.
                Spectrum.Number = 1;
                Spectrum.Name[1] = "RS-1"; Spectrum.Type[1] = 2; Spectrum.CoorNo[1] = 2;
                Spectrum.Coor1[1, 0] = 0; Spectrum.Coor2[1, 0] = 0.25;
                Spectrum.Coor1[1, 1] = 1.5; Spectrum.Coor2[1, 1] = 0.125;
                Spectrum.ScaleFactor[1] = 9.81; Spectrum.Siteclass[1] = "C";
                Diaphragms.Number = 1;
                Diaphragms.Name[1] = "D1"; Diaphragms.Rigid[1] = 2;
                PlanUnderlayImage img = AddUnderlay();
                img.Opacity = 128; img.OriginX = 1.25; img.RotationDeg = 30;

                Myglobals.TheFileName = path;
                main.SaveProjectFile(0);
                Assert.Equal(1, main.theSaveIsDone);
                // File New empties the tables, as the check on Spectrum.Number shows, so every
                // value asserted next comes from the file.
                main.MakeNewFile(0);
                Assert.Equal(0, Spectrum.Number);
                main.OpenProjectFile(1, path);

                Assert.Equal(1, Spectrum.Number);
                Assert.Equal("RS-1", Spectrum.Name[1]);
                Assert.Equal(2, Spectrum.Type[1]);
                Assert.Equal(2, Spectrum.CoorNo[1]);
                Assert.Equal(1.5, Spectrum.Coor1[1, 1]);
                Assert.Equal(0.125, Spectrum.Coor2[1, 1]);
                Assert.Equal(9.81, Spectrum.ScaleFactor[1]);
                Assert.Equal("C", Spectrum.Siteclass[1]);
                Assert.Equal(1, Diaphragms.Number);
                Assert.Equal("D1", Diaphragms.Name[1]);
                Assert.Equal(2, Diaphragms.Rigid[1]);
                var back = new List<PlanUnderlayImage>();
                // ForStory fills the given list with the story's underlays, and exactly one is
                // expected.
                PlanUnderlayStore.ForStory(img.Story, back);
                PlanUnderlayImage read = back.Single();
                Assert.Equal(img.Id, read.Id);
                Assert.Equal(128, read.Opacity);
                Assert.Equal(1.25, read.OriginX);
                Assert.Equal(30.0, read.RotationDeg);
                Assert.Equal(img.ContentKey, read.ContentKey);
                Myglobals.TheFileIsChanged = 0;
                main.MakeNewFile(1);
            }
        }
    }
}
