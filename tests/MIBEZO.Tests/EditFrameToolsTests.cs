using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.PlanView;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.PlanMouseTests;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Edit > Trim, Extend, Divide Frames, Divide Shells by Beams, Round Joint Coordinates, the
    /// groups, Draw on All Stories, and links and cables drawn in an elevation.
    /// </summary>
    public class EditFrameToolsTests
    {
        /// <summary>Beams 300 x 500 at level z, each from (x1, y1) to (x2, y2), added through the add-in API.</summary>
        static void Beams(MainForm main, double z, params double[] ends)
        {
            var api = new AMSAPI(main);
            int mat = api.EnsureMaterial("C25-E", 25000, 0.2, 2.5, 400, 500);
            int sec = api.EnsureFrameSection("B300x500-E", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
            for (int i = 0; i + 3 < ends.Length; i += 4)
                api.AddFrame(api.AddJoint(ends[i], ends[i + 1], z, 0.01, false), api.AddJoint(ends[i + 2], ends[i + 3], z, 0.01, false), sec);
        }

        /// <summary>The plan ends of frame f as "x1,y1-x2,y2".</summary>
        static string Ends(int f)
        {
            int a = StructuralModelAnalysisBridge.GetFrameFirstJoint(f), b = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
            return StructuralModelAnalysisBridge.GetX(a) + "," + StructuralModelAnalysisBridge.GetY(a) + "-"
                + StructuralModelAnalysisBridge.GetX(b) + "," + StructuralModelAnalysisBridge.GetY(b);
        }

        [Fact]
        public void TrimAtACrossingBeamAndExtendToAThird()
        {
            using (var main = ProjectAtLevel3())
            {
                // 1: (0,0)-(6,0); 2: (4,-2)-(4,2) across it; 3: (0,3)-(2,3); 4: (6,2)-(6,6).
                Beams(main, 3, 0, 0, 6, 0, 4, -2, 4, 2, 0, 3, 2, 3, 6, 2, 6, 6);
                Assert.Equal(4, StructuralModelAnalysisBridge.GetFrameCount());

                // Beam 2 cuts; a click on beam 1 at x = 5 takes the part beyond it.
                PlanClick(main, 4, 1.5);
                Menu(main, "Edit", "Trim");
                PlanClick(main, 5, 0);
                Assert.Equal("0,0-4,0", Ends(1));

                // Beam 4 is the target; beam 3 clicked near its second end reaches it at (6, 3).
                Menu(main, "Select", "Select Tool");
                PlanClick(main, 6, 5);
                Menu(main, "Edit", "Extend");
                PlanClick(main, 1.8, 3);
                Menu(main, "Select", "Select Tool");
                Assert.Equal("0,3-6,3", Ends(3));
                Assert.Equal(1, Myglobals.TheFileIsChanged);
            }
        }
    }
}
