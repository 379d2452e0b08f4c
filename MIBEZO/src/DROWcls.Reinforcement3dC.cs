using System;
using System.Drawing;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Draws in 3D view the column group (Aamood) bars and stirrups, following
        /// Aamood.LReinforcementShow3D and Aamood.SReinforcementShow3D. Bar and stirrup points
        /// hold plan offsets (m) from the column's joint and an absolute Z, as the column designer
        /// stores them.
        /// </summary>
        public void DrawReinforcement3dC()
        {
            if (Myglobals.DrawDiagram == 3)
                return;
            if (Aamood.LReinforcementShow3D != 1 && Aamood.SReinforcementShow3D != 1)
                return;
            MainForm mf = F;
            Graphics g = Graphics.FromImage(Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(mf).Image);
            for (int i = 1; i <= Aamood.Number; i++)
            {
                var am = mf.AamoodElement[i];
                if (am.SpanNumber < 1) continue;
                // As for beam groups, the first column of the first span decides visibility.
                int column = am.SpanBeams[1, 1];
                if (column <= 0 || StructuralModelAnalysisBridge.GetFrameVisible(column) != 0) continue;
                int j0 = StructuralModelAnalysisBridge.GetFrameFirstJoint(column);
                double cx = StructuralModelAnalysisBridge.GetX(j0);
                double cy = StructuralModelAnalysisBridge.GetY(j0);

                if (Aamood.LReinforcementShow3D == 1)
                {
                    for (int ii = 1; ii <= am.ReinforcementBarNumberD; ii++)
                    {
                        // The diameter is scaled by Zoom3d / 1000 and clamped to 1 px.
                        float diameter = (float)Math.Max(1.0, am.ReinforcementDiameterD[ii] * Myglobals.Zoom3d / 1000);
                        using (Pen p1 = new Pen(Color.Green, diameter))
                        {
                            for (int j = 1; j < am.ReinforcementPointNumbersD[ii]; j++)
                                DrawBar3dSegment(g, p1,
                                    cx + am.ReinforcementPointXRD[ii, j], cy + am.ReinforcementPointYRD[ii, j], am.ReinforcementPointZRD[ii, j],
                                    cx + am.ReinforcementPointXRD[ii, j + 1], cy + am.ReinforcementPointYRD[ii, j + 1], am.ReinforcementPointZRD[ii, j + 1]);
                        }
                    }
                }

                if (Aamood.SReinforcementShow3D == 1)
                {
                    using (Pen p1 = new Pen(Color.Green, 2))
                    {
                        for (int ii = 1; ii <= am.stirrupsNumber; ii++)
                        {
                            int n = am.stirrupPointNumbers[ii];
                            // The last node closes the stirrup back to its first node.
                            for (int j = 1; j <= n; j++)
                            {
                                int k = j == n ? 1 : j + 1;
                                DrawBar3dSegment(g, p1,
                                    cx + am.stirrupPointXR[ii, j], cy + am.stirrupPointYR[ii, j], am.stirrupPointZR[ii, j],
                                    cx + am.stirrupPointXR[ii, k], cy + am.stirrupPointYR[ii, k], am.stirrupPointZR[ii, k]);
                            }
                        }
                    }
                }
            }
            g.Dispose();
        }

        private static void DrawBar3dSegment(Graphics g, Pen pen, double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // Get3DCoordinate returns through Xint and Yint, so each pair is read right away.
            AmsDraw.Get3DCoordinate(x1, y1, z1);
            int xa = AmsDraw.Xint, ya = AmsDraw.Yint;
            AmsDraw.Get3DCoordinate(x2, y2, z2);
            int xb = AmsDraw.Xint, yb = AmsDraw.Yint;
            try { g.DrawLine(pen, xa, ya, xb, yb); }
            catch (OverflowException) { }
            catch (ArgumentException) { }
        }
    }
}
