using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.ProjectFileTests;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>The plan's levels after File > Open and IFC import, and the diaphragms the explorer defines.</summary>
    public class LevelsDiaphragmTests
    {
        /// <summary>View > Story Down to the bottom, then Story Up to the top: the plan's title at each story above the bottom.</summary>
        static string[] PlanTitlesUp(MainForm main)
        {
            for (int i = 0; i < 3; i++) Menu(main, "View", "Story Down");
            var titles = new System.Collections.Generic.List<string>();
            for (int i = 0; i < 3; i++)
            {
                int story = Myglobals.SelectedStory;
                Menu(main, "View", "Story Up");
                if (Myglobals.SelectedStory != story) titles.Add(DocumentViewService.GetActivePlanViewport().Session.Title);
            }
            return titles.ToArray();
        }

        /// <summary>The nodes under the explorer's Horizontal levels.</summary>
        internal static TreeNode[] ExplorerLevels(MainForm main)
        {
            TreeView tree = AllControls(main.projectExplorer).OfType<TreeView>().First();
            return AllNodes(AllNodes(tree.Nodes).First(n => (n.Tag as string) == "root:levels").Nodes).ToArray();
        }

        [Fact]
        public void StoryUpStepsThroughTheStoriesOfAnImportedIfcAndAnOpenedProject()
        {
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                string dir = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                string ifc = Path.Combine(dir, "two.ifc"), amsf = Path.Combine(dir, "two.Amsf");
                // An IFC of two 4 m stories with a column in each, then a project of a 3 m and a
                // 3.5 m story, which the plan shows when the IFC is imported.
                api.SetStories(0, new[] { new StoryDefinition("F1", 4), new StoryDefinition("F2", 4) });
                int mat = api.EnsureMaterial("C30-L", 3.0e7, 0.2, 25, 0, 0);
                int sec = api.EnsureFrameSection("C40-L", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.4, Width = 0.4 }, mat);
                api.AddFrame(api.AddJoint(0, 0, 0), api.AddJoint(0, 0, 4), sec);
                api.AddFrame(api.AddJoint(0, 0, 4), api.AddJoint(0, 0, 8), sec);
                ExportResult written = new IFCExporter(main, new LanguageSettings { LanguageCode = Myglobals.TheLanguage },
                    ExportOptions.FromLegacyFlags(IFCExportMode.Structural)).Export(ifc);
                Assert.True(written.IsSuccess, written.ErrorMessage);
                Myglobals.TheFileIsChanged = 0;
                main.MakeNewFile(0);
                api.SetStories(0, new[] { new StoryDefinition("S1", 3), new StoryDefinition("S2", 3.5) });
                Myglobals.TheFileName = amsf;
                main.SaveProjectFile(0);
                Assert.Equal(1, main.theSaveIsDone);

                Myglobals.TheFileIsChanged = 0;
                ImportResult read = new IFCImporter(main, new LanguageSettings { LanguageCode = Myglobals.TheLanguage }, new ImportOptions()).Import(ifc);
                Assert.True(read.IsSuccess, read.ErrorMessage);
                Assert.Equal(new[] { "Plan View - F1 - Z= 4 (m)", "Plan View - F2 - Z= 8 (m)" }, PlanTitlesUp(main));

                Myglobals.TheFileIsChanged = 0;
                main.OpenProjectFile(0, amsf);
                // The plan tab stays on its third level and names it from the opened project.
                Assert.Equal("Plan View - S2 - Z= 6.5 (m)", DocumentViewService.GetActivePlanViewport().Session.Title);
                Assert.Equal(new[] { "Plan View - S1 - Z= 3 (m)", "Plan View - S2 - Z= 6.5 (m)" }, PlanTitlesUp(main));
                // The explorer's Horizontal levels list the opened project's stories.
                Assert.Contains(ExplorerLevels(main), n => n.Text.Contains("S2"));
                Myglobals.TheFileIsChanged = 0;
                main.MakeNewFile(1);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DiaphragmsDefinedFromTheExplorerAreStoredAndJointInformationAssignsOne()
        {
            using (var main = NewProject())
            {
                int joint = new AMSAPI(main).AddJoint(0, 0, 3);
                AnswerDialog<DefineListForm>(() => main.RunExplorerAction("action:diaphragms"), list =>
                {
                    Assert.Null(list.AddDraft(list.CreateDraft()));
                    var semi = (Diaphragms.Item)list.CreateDraft();
                    semi.Rigid = 2;
                    Assert.Null(list.AddDraft(semi));
                    // A name already taken is refused.
                    var again = (Diaphragms.Item)list.CreateDraft();
                    again.Name = "d1";
                    Assert.NotNull(list.AddDraft(again));
                }, true);
                Assert.Equal(2, Diaphragms.Number);
                Assert.Equal(new[] { "D1", "D2" }, new[] { Diaphragms.Name[1], Diaphragms.Name[2] });
                Assert.Equal(new[] { 1, 2 }, new[] { Diaphragms.Rigid[1], Diaphragms.Rigid[2] });

                // Assign > Joint > Joint Information on the selected joint puts it in D2.
                StructuralModelAnalysisBridge.SetSelected(joint, 1);
                AnswerDialog<JointInformationForm>(() => Menu(main, "Assign", "Joint", "Joint Information..."), f =>
                {
                    AllControls(f).OfType<PropertyGrid>().Select(g => g.SelectedObject).OfType<JointAssignmentsPropertyModel>().Single().Diaphragm = 2;
                    AllControls(f).OfType<Button>().Single(b => b.Text == "Apply").PerformClick();
                }, true);
                Assert.Equal(2, StructuralModelAnalysisBridge.GetDiaphragmIndex(joint));
                Myglobals.TheFileIsChanged = 0;
                main.MakeNewFile(1);
            }
        }
    }
}
