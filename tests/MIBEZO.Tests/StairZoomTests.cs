using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.FoundationStairQuantityTests;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>The stair designer's steel under the chosen load, and the scale a new plan opens at.</summary>
    public class StairZoomTests
    {
        [Fact]
        public void StairSteelFollowsTheCombinationChosenAfterTheDesignerOpened()
        {
            int code = Globals.codeNo, source = Myglobals.PatternOrCompination;
            Globals.codeNo = (int)ColumnDesignCodeKind.Aci318;
            // The designer opens on the load pattern.
            Myglobals.PatternOrCompination = 1;
            Myglobals.SelectedLoadPattern = Myglobals.SelectedLoadCompination = 0;
            try
            {
                using (var window = new MainWindowFixture())
                {
                    StairCalcReportData report = window.Do(() =>
                    {
                        StairForm designer = StairInDesigner(window, 1.4);
                        // Then Combination, COMB1-F, and Calculate.
                        ((RadioButton)designer.Controls.Find("radioButton11", true).Single()).Checked = true;
                        ((ComboBox)designer.Controls.Find("comboBox5", true).Single()).SelectedIndex = 0;
                        ((Button)designer.Controls.Find("button1", true).Single()).PerformClick();
                        return designer.BuildCalcReportData();
                    });
                    // Mu = 1.4·10·4²/8 = 28 kN·m; ACI on b = 1000, d = 125, fc 25, fy 400:
                    // Rn = 28e6/(0.9·1000·125²) = 1.991 MPa, ρ = 0.85·25/400·(1 − √(1 − 2Rn/21.25)) = 0.005236,
                    // As = 654 mm² (the pattern alone gave 460).
                    Assert.Equal(28, report.Spans[0].MomentPosMid, 3);
                    Assert.Equal(654, report.Spans[0].AsBottom);
                }
            }
            finally
            {
                Globals.codeNo = code;
                Myglobals.PatternOrCompination = source;
            }
        }

        /// <summary>The plan scale as the program starts, read in a fresh application domain.</summary>
        static void ReadStartZoom() { AppDomain.CurrentDomain.SetData("zoom", Myglobals.Zoom2d); }

        [Fact]
        public void ANewPlanOpensAtAScaleWhereA6MetreBeamIsDrawnByMouse()
        {
            double saved = Myglobals.Zoom2d;
            var start = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                start.DoCallBack(ReadStartZoom);
                Myglobals.Zoom2d = (double)start.GetData("zoom");
                using (var main = NewProject())
                {
                    // Draw Beam/Column, then two clicks 60 px apart on the plan.
                    Menu(main, "Draw", "Draw Beam/Column");
                    foreach (int x in new[] { 100, 160 })
                    {
                        main.DocumentView_PlanMouseMove(null, new MouseEventArgs(MouseButtons.Left, 1, x, 100, 0));
                        main.DocumentView_PlanMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, x, 100, 0));
                        main.DocumentView_PlanMouseUp(null, new MouseEventArgs(MouseButtons.Left, 1, x, 100, 0));
                    }
                    Menu(main, "Select", "Select Tool");
                    // At the view session's 10 px/m the 60 px stroke is a 6 m beam (at 1 px/m, 60 m).
                    var ends = new AMSAPI(main).GetJointList();
                    Assert.Equal(2, ends.Count);
                    Assert.Equal(6, Math.Abs(ends[1].X - ends[0].X), 6);
                }
            }
            finally
            {
                AppDomain.Unload(start);
                Myglobals.Zoom2d = saved;
            }
        }
    }
}
