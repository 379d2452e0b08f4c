/*
 * Checks that the Define list dialogs store an item only when accepted and that the project
 * explorer lists it. Explorer tags such as "section:n" and "frame:1:0" open editors and delete
 * items. Items are added as drafts taken from a DefineListForm, either inside the shown dialog or
 * on one made with CreateDefineList. Counts come from static Number fields, and items are read by
 * index from 1 through the store access classes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>The Define list dialogs and the project explorer's requests, as the main window joins them.</summary>
    public class DefineTests
    {
        /// <summary>Every node of the project explorer's model tree.</summary>
        static TreeNode[] ExplorerNodes(MainForm main)
        {
            // The model tree is the first TreeView on the first tab page of the explorer's first
            // TabControl.
            TreeView tree = main.projectExplorer.Controls.OfType<TabControl>().First().TabPages[0].Controls.OfType<TreeView>().First();
            var all = new System.Collections.Generic.List<TreeNode>();
            // A stack walks every depth, not just the top level. The order differs from the
            // on-screen order, which does not matter because callers only search the result.
            var stack = new System.Collections.Generic.Stack<TreeNode>(tree.Nodes.Cast<TreeNode>());
            while (stack.Count > 0)
            {
                TreeNode n = stack.Pop();
                all.Add(n);
                foreach (TreeNode c in n.Nodes) stack.Push(c);
            }
            return all.ToArray();
        }

        static string[] PatternNames()
        {
            // Pattern indices run from 1 to Loads.Number inclusive.
            return Enumerable.Range(1, Loads.Number).Select(i => LoadsStoreAccess.EnsureLoadPattern(i).Name).ToArray();
        }

        static void AddPattern(DefineListForm list, string name)
        {
            var draft = (StructuralLoadPattern)list.CreateDraft();
            draft.Name = name;
            // AddDraft returns null when the draft is taken, and a non-null value when it is
            // refused.
            Assert.Null(list.AddDraft(draft));
        }

        [Fact]
        public void LoadPatternAddedInTheDefineDialogIsStoredOnOkOnly()
        {
            using (var main = TestEnvironment.NewProject())
            {
                int before = Loads.Number;

                // The dialog is answered with false, so the added pattern is dropped and the count
                // stays the same.
                AnswerDialog<DefineListForm>(() => Menu(main, "Define", "Load Patterns..."), f => AddPattern(f, "WIND"), false);
                Assert.Equal(before, Loads.Number);
                Assert.DoesNotContain("WIND", PatternNames());

                AnswerDialog<DefineListForm>(() => Menu(main, "Define", "Load Patterns..."), f => AddPattern(f, "WIND"), true);
                Assert.Equal(before + 1, Loads.Number);
                Assert.Equal("WIND", LoadsStoreAccess.EnsureLoadPattern(Loads.Number).Name);
                // The new pattern comes with its load case.
                Assert.Contains(Enumerable.Range(1, LoadsCase.Number), c => LoadsStoreAccess.EnsureLoadCase(c).Name == "WIND");
                // The project explorer lists it.
                Assert.Contains(ExplorerNodes(main), n => (n.Tag as string) == "loadPattern:" + Loads.Number && n.Text == "WIND");

                // A blank name or one already taken (in any case) is refused and adds nothing.
                using (var list = main.CreateDefineList("loadPatterns"))
                {
                    // A name of spaces only is refused, and so is "wind", which differs from
                    // "WIND" only in case.
                    var blank = (StructuralLoadPattern)list.CreateDraft();
                    blank.Name = "  ";
                    Assert.NotNull(list.AddDraft(blank));
                    var taken = (StructuralLoadPattern)list.CreateDraft();
                    taken.Name = "wind";
                    Assert.NotNull(list.AddDraft(taken));
                }
                Assert.Equal(before + 1, Loads.Number);
            }
        }

        /// <summary>A left click on the plan view at the world point (x, y) of the shown level.</summary>
        static void PlanClick(MainForm main, double x, double y)
        {
            // The zoom is fixed at 50 before converting, so WorldToScreen turns the world point
            // into pixels at a known scale.
            Myglobals.Zoom2d = 50;
            int sx, sy;
            MIBEZO.Classes.PlanView.PlanSelectionRect.WorldToScreen(x, y, out sx, out sy);
            var e = new MouseEventArgs(MouseButtons.Left, 1, sx, sy, 0);
            // A move comes before the press and release, so the view registers the cursor at that
            // point first.
            main.DocumentView_PlanMouseMove(null, e);
            main.DocumentView_PlanMouseDown(null, e);
            main.DocumentView_PlanMouseUp(null, e);
        }

        [Fact]
        public void ExplorerNodesEditASectionAndDeleteAnUnusedSectionOrAFrame()
        {
            using (var main = TestEnvironment.NewProject())
            {
                using (var list = main.CreateDefineList("frameSections"))
                {
                    var draft = (StructuralSection)list.CreateDraft();
                    draft.Name = "B30x60";
                    Assert.Null(list.AddDraft(draft));
                }
                // Assign > Frame offers it.
                Assert.Contains("B30x60", new FrameSectionNameConverter().GetStandardValues(null).Cast<string>());
                // The section just added is the last one, numbered Section.Number.
                int index = Section.Number;
                string tag = "section:" + index;

                // RunExplorerAction opens a property grid on the section, and renaming it there
                // and accepting changes the stored name.
                AnswerDialog<SectionPropertyGridForm>(() => main.RunExplorerAction(tag),
                    f => ((StructuralSection)f.Controls.OfType<PropertyGrid>().Single().SelectedObject).Name = "B30x70", true);
                StructuralSection sec;
                Assert.True(SectionStoreAccess.TryGetSection(index, out sec));
                Assert.Equal("B30x70", sec.Name);

                // A section a beam uses is not deleted; once unused, it is.
                Menu(main, "Draw", "Draw Beam/Column");
                PlanClick(main, 0, 0);
                PlanClick(main, 5, 0);
                main.ActivateSelectTool();
                Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameCount());
                // The section frame 1 uses cannot be deleted: DeleteItem returns non-null and
                // Section.Number stays the same.
                int used = StructuralModelAnalysisBridge.GetFrameSection(1);
                using (var list = main.CreateDefineList("frameSections"))
                    Assert.NotNull(list.DeleteItem(used));
                Assert.Equal(index, Section.Number);

                // A frame node's Delete removes that frame.
                main.DeleteFromExplorer("frame:1:0");
                // DoEvents lets the explorer's delete finish before the frame count is read.
                Application.DoEvents();
                Assert.Equal(0, StructuralModelAnalysisBridge.GetFrameCount());

                // With its only frame gone, the section is deleted and the count drops by one.
                main.DeleteFromExplorer("section:" + used);
                Assert.Equal(index - 1, Section.Number);
            }
        }
    }
}
