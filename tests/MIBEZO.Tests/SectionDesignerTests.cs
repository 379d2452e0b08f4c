/*
 * Drives the Section Designer tab of a new project through its toolbar and its mouse handlers,
 * then reads back what the designer saved into the section store. OpenDesigner opens the tab from
 * the menu, finds it by walking the control tree, waits until it has drawn its first image and
 * then fixes the view at 1 px per mm with the origin at pixel (400, 300). With that view, Drag can
 * turn real millimetre points into pixels by offsets alone. Tool clicks named toolbar items, and
 * PlanClick does the same work for the main plan view at a fixed zoom. SectionShapesTests reuses
 * these helpers through a static using, and OpenDesigner must run before Tool or Drag.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    public class SectionDesignerTests
    {
        /// <summary>The Section Designer tab of Define > Section Designer, at 1 px a millimetre about (400, 300).</summary>
        internal static SectionDrawForm OpenDesigner(MainForm main)
        {
            // The tab is hosted somewhere inside the main form, so it is found by a recursive
            // search rather than by a known path.
            Menu(main, "Define", "Section Designer");
            SectionDrawForm designer = Find(main);
            Assert.NotNull(designer);
            // The tab loads its section once it is shown.
            var waited = System.Diagnostics.Stopwatch.StartNew();
            // Application.DoEvents pumps the message queue so that the tab's loading can run on
            // this same thread; the wait gives up after 30 s and the next assert then fails.
            while (designer.pictureBox1.Image == null && waited.Elapsed < TimeSpan.FromSeconds(30)) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.NotNull(designer.pictureBox1.Image);
            // The view is set after loading so that it replaces whatever fit the load chose: zoom
            // 1 and origin (400, 300), the mapping that Mouse relies on.
            designer.Zoom2d = 1; designer.startX2d = 400; designer.startY2d = 300;
            // Redraws with the new view before any mouse event has its point mapped through it.
            designer.Render2d();
            return designer;
        }

        static SectionDrawForm Find(Control c)
        {
            // Depth-first: the first SectionDrawForm met is returned, and null comes back when the
            // tree has none.
            if (c is SectionDrawForm f) return f;
            foreach (Control child in c.Controls)
            {
                SectionDrawForm found = Find(child);
                if (found != null) return found;
            }
            return null;
        }

        internal static void Tool(SectionDrawForm designer, string name)
        {
            // Single() throws unless the designer has exactly one ToolStrip; Items[name] looks up
            // by the item's Name, and an unknown name gives null, so the click throws.
            designer.Controls.OfType<ToolStrip>().Single().Items[name].PerformClick();
        }

        /// <summary>Presses at real point (x1, y1) mm and lets go at (x2, y2) through the drawing's mouse handlers.</summary>
        internal static void Drag(SectionDrawForm designer, double x1, double y1, double x2, double y2)
        {
            // A press and a release at the same point act as a click, which places a bar or picks
            // a shape.
            Mouse(designer, "OnMouseDown", x1, y1);
            Mouse(designer, "OnMouseUp", x2, y2);
        }

        static void Mouse(SectionDrawForm designer, string handler, double x, double y)
        {
            // Screen y grows downward, so y is subtracted; for example, (-150, 250) mm becomes
            // pixel (250, 50). The int cast drops any fraction toward zero.
            var e = new MouseEventArgs(MouseButtons.Left, 1, (int)(designer.startX2d + x), (int)(designer.startY2d - y), 0);
            // OnMouseDown and OnMouseUp are protected on Control, so they are invoked by
            // reflection on the picture box, which then raises its events as a real mouse would.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(designer.pictureBox1, new object[] { e });
        }

        static void PlanClick(MainForm main, double x, double y)
        {
            // Myglobals.Zoom2d is shared global state; it is set before WorldToScreen so that the
            // world point maps at a known scale.
            Myglobals.Zoom2d = 50;
            int sx, sy;
            MIBEZO.Classes.PlanView.PlanSelectionRect.WorldToScreen(x, y, out sx, out sy);
            var e = new MouseEventArgs(MouseButtons.Left, 1, sx, sy, 0);
            // A move comes before the press and the release, the order a real click sends, so the
            // plan view knows the pointer position first.
            main.DocumentView_PlanMouseMove(null, e);
            main.DocumentView_PlanMouseDown(null, e);
            main.DocumentView_PlanMouseUp(null, e);
        }

        [Fact]
        public void RectangleWithBarsDrawnInTheDesignerIsSavedAndAssignedToAFrame()
        {
            using (MainForm main = NewProject())
            {
                SectionDrawForm designer = OpenDesigner(main);
                // sectionTool1 draws a rectangle from its drag corners: (-150, 250) to (150, -250)
                // gives 300 wide and 500 high, with its first edge starting at the top-left
                // corner.
                Tool(designer, "sectionTool1");
                Drag(designer, -150, 250, 150, -250);
                // sectionTool3 drops one bar at each click, which here gives four bars at (±100,
                // ±200).
                Tool(designer, "sectionTool3");
                foreach (var p in new[] { new[] { -100, 200 }, new[] { 100, 200 }, new[] { 100, -200 }, new[] { -100, -200 } })
                    Drag(designer, p[0], p[1], p[0], p[1]);
                Tool(designer, "sectionSave");

                // After the save, SelectedToDraw holds the index of the section the designer
                // wrote.
                int index = Section.SelectedToDraw;
                StructuralSection section = SectionStoreAccess.EnsureSection(index);
                Assert.True(section.IsSectionDesigner);
                StructuralSectionDesigner stored = section.Designer;
                // The stored arrays count from 1; for example, BarsXR[3] is the third bar placed,
                // at (100, -200), and 16 is the bar diameter the designer gives by default.
                Assert.Equal(1, stored.RecShapeNumber);
                Assert.Equal(300, stored.RecShapesWidth[1]);
                Assert.Equal(500, stored.RecShapesHeight[1]);
                Assert.Equal(-150, stored.RecShapesEDX1R[1, 1]);
                Assert.Equal(250, stored.RecShapesEDY1R[1, 1]);
                Assert.Equal(4, stored.BarsNumber);
                Assert.Equal(16, stored.BarsDR[1]);
                Assert.Equal(100, stored.BarsXR[3]);
                Assert.Equal(-200, stored.BarsYR[3]);

                // A beam drawn next takes the section the designer saved.
                Menu(main, "Draw", "Draw Beam/Column");
                // Two plan clicks, at (0, 0) and then at (5, 0), draw one frame between them.
                PlanClick(main, 0, 0);
                PlanClick(main, 5, 0);
                // Going back to the select tool ends the drawing, and only after that is the frame
                // counted.
                main.ActivateSelectTool();
                Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameCount());
                Assert.Equal(index, StructuralModelAnalysisBridge.GetFrameSection(1));
            }
        }

        [Fact]
        public void FlangedWallDesignOpensOnAWallDrawnInTheDesignerAndLaysItsBars()
        {
            using (MainForm main = NewProject())
            {
                SectionDrawForm designer = OpenDesigner(main);
                // sectionTool2 places a flanged wall with a single click at the origin;
                // sectionTool0 then picks it with a click on the same point.
                Tool(designer, "sectionTool2");
                Drag(designer, 0, 0, 0, 0);
                Tool(designer, "sectionTool0");
                Drag(designer, 0, 0, 0, 0);
                Assert.Equal(1, main.SelectedFlangedWallShape);

                // The form is answered once shown and loaded: its OK button clicks only when it can
                // be selected, and it reads the wall in its Load.
                AnswerDialog<SectionBarsFPropertyForm2D>(() => Menu(main, "Design", "Flanged Wall Design..."), form =>
                {
                    ((ComboBox)form.Controls.Find("comboBox1", true).Single()).SelectedIndex = 1;
                    ((Button)form.Controls.Find("button1", true).Single()).PerformClick();
                }, true);

                // Stem, left and right flange groups, each a closed tie with its four corner bars.
                FlangedWallsG wall = main.FlangedWallShapeG[1];
                // HasReinforcment is an int flag, and 1 means the dialog laid the bars.
                Assert.Equal(1, wall.HasReinforcment);
                Assert.Equal(3, Myglobals.RecBarsNumber);
                // Element 0 of the 1-based ApplyedToRecBars is unused, so Skip(1) leaves the three
                // groups.
                Assert.Equal(new[] { 1, 2, 3 }, wall.ApplyedToRecBars.Skip(1));
                // Three groups of four corner bars each give 12 bars.
                Assert.Equal(12, Myglobals.BarsNumber);
                // Stem tie: wall length less both end covers and one tie, 3000 - 40 - 40 - 10.
                Assert.Equal(2910, main.MultiLineBarsG[wall.ApplyedToRecBars[1]].Width, 6);

                // Saving carries the wall and all 12 bars into the stored section.
                Tool(designer, "sectionSave");
                StructuralSectionDesigner stored = SectionStoreAccess.EnsureSection(Section.SelectedToDraw).Designer;
                Assert.Equal(1, stored.FlangedWallShapeNumber);
                Assert.Equal(12, stored.BarsNumber);
            }
        }
    }
}
