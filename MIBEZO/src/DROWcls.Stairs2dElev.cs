using System;
using System.Drawing;
using MIBEZO.Classes.ElevationView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Plan screen points of every shown stair: its run points and the 4 sub-corners of each
        /// point (the same real sub-corners the 3D faces use).
        /// </summary>
        public void CalculatStairPoints2d()
        {
            MainForm FF = F;
            if (Myglobals.NotInVeiwST != 0) return;
            for (int i = 1; i <= Stair.Number; ++i)
            {
                if (FF.StairElement[i].Visible != 0) continue;
                for (int j = 1; j <= FF.StairElement[i].PointNumbers; ++j)
                {
                    FF.StairElement[i].PointX2d[j] = GraphicCurveMath.PlanToScreenX(FF.StairElement[i].PointXR[j]);
                    FF.StairElement[i].PointY2d[j] = GraphicCurveMath.PlanToScreenY(FF.StairElement[i].PointYR[j]);
                    for (int k = 1; k <= 4; ++k)
                    {
                        FF.StairElement[i].PointX2dsub[j, k] = GraphicCurveMath.PlanToScreenX(FF.StairElement[i].PointX3dsubR[j, k]);
                        FF.StairElement[i].PointY2dsub[j, k] = GraphicCurveMath.PlanToScreenY(FF.StairElement[i].PointY3dsubR[j, k]);
                    }
                }
            }
        }

        /// <summary>
        /// Elevation screen points of every shown stair. Inelev is set to 1 when all run points
        /// lie in the plane of the selected elevation, else 0; only those stairs are drawn there.
        /// </summary>
        public void CalculatStairPointselev()
        {
            MainForm FF = F;
            for (int i = 1; i <= Stair.Number; ++i)
            {
                var st = FF.StairElement[i];
                st.Inelev = 0;
                if (Myglobals.NotInVeiwST != 0 || st.Visible != 0 || st.PointNumbers < 2) continue;
                bool inPlane = true;
                for (int j = 1; j <= st.PointNumbers; ++j)
                {
                    double x = st.PointXR[j], y = st.PointYR[j], z = st.PointZR[j];
                    if (Math.Abs(VarA * x + VarB * y + VarC * z + VarD) > Myglobals.ElevationTollerance) inPlane = false;
                    // The projection reports through AmsDraw's fields, read right after the call.
                    AmsDraw.getElevationPoint(x, y, z);
                    st.PointXelev[j] = (float)AmsDraw.Xdouble;
                    st.PointYelev[j] = (float)AmsDraw.Ydouble;
                }
                if (inPlane) st.Inelev = 1;
            }
        }

        /// <summary>
        /// Draws the stairs that pass through the storey in view (their Z range contains the
        /// storey level): each run segment as a filled quad from its sub-corners, plus the run
        /// line through the points. Selected stairs are outlined dashed. In2d records the storey
        /// a stair was drawn on (0 = not drawn).
        /// </summary>
        public void DrawStairs2d()
        {
            MainForm FF = F;
            if (Myglobals.NotInVeiwST != 0) return;
            double storyZ = levelValue[Myglobals.SelectedStory];
            Graphics g = GraphicDrawStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(FF).Image);
            int alpha = Math.Min(255, 10 + 30 * Myglobals.transparencyDegreeS);
            using (var fill = new SolidBrush(Color.FromArgb(alpha, Color.Tan)))
            using (var outline = new Pen(Color.SaddleBrown, 1f))
            using (var selected = new Pen(Color.Black, 2f) { DashPattern = new float[] { 5, 3, 5, 3 } })
            using (var runPen = new Pen(Color.SaddleBrown, 1f) { EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor })
            {
                for (int i = 1; i <= Stair.Number; ++i)
                {
                    var st = FF.StairElement[i];
                    st.In2d = 0;
                    if (st.Visible != 0 || st.PointNumbers < 2) continue;
                    double zMin = double.MaxValue, zMax = double.MinValue;
                    for (int j = 1; j <= st.PointNumbers; ++j)
                    {
                        zMin = Math.Min(zMin, st.PointZR[j]);
                        zMax = Math.Max(zMax, st.PointZR[j]);
                    }
                    if (storyZ < zMin - this.tollerance || storyZ > zMax + this.tollerance) continue;
                    st.In2d = Myglobals.SelectedStory;
                    Pen edge = st.Selected == 1 ? selected : outline;
                    for (int j = 1; j <= st.PointNumbers - 1; ++j)
                    {
                        var quad = new PointF[5];
                        for (int k = 1; k <= 4; ++k)
                            quad[k - 1] = new PointF(st.PointX2dsub[j, k], st.PointY2dsub[j, k]);
                        quad[4] = quad[0];
                        g.FillPolygon(fill, quad);
                        g.DrawLines(edge, quad);
                    }
                    var run = new PointF[st.PointNumbers];
                    for (int j = 1; j <= st.PointNumbers; ++j)
                        run[j - 1] = new PointF(st.PointX2d[j], st.PointY2d[j]);
                    g.DrawLines(runPen, run);
                }
            }
            g.Dispose();
        }

        /// <summary>
        /// Draws the stairs lying in the selected elevation (Inelev = 1) as their profile line
        /// through the run points; selected stairs dashed.
        /// </summary>
        public void DrawStairselev()
        {
            MainForm FF = F;
            if (Myglobals.NotInVeiwST != 0) return;
            Graphics g = ElevVisualStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(FF).Image);
            using (var pen = new Pen(Color.SaddleBrown, 2f))
            using (var selected = new Pen(Color.Black, 2f) { DashPattern = new float[] { 5, 3, 5, 3 } })
            {
                for (int i = 1; i <= Stair.Number; ++i)
                {
                    var st = FF.StairElement[i];
                    if (st.Inelev != 1 || st.Visible != 0 || st.PointNumbers < 2) continue;
                    var pts = new PointF[st.PointNumbers];
                    for (int j = 1; j <= st.PointNumbers; ++j)
                        pts[j - 1] = new PointF(st.PointXelev[j], st.PointYelev[j]);
                    g.DrawLines(st.Selected == 1 ? selected : pen, pts);
                }
            }
            g.Dispose();
        }
    }
}
