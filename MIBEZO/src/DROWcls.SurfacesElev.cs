/*
 * Fills and outlines, on the elevation base image, every arch wall flagged as lying in the
 * selected elevation, in the wall's plan colour at an alpha set by transparencyDegreeS. Nothing is
 * drawn while arch graphics are suppressed for diagrams or NotInVeiwAW is nonzero.
 */
using System.Drawing;
using MIBEZO.Classes.ElevationView;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Draws the arch walls lying in the selected elevation (InElev = 1, set by
        /// CalculateSurfacesPointELEV) as filled outlines from their elevation points, in the
        /// wall's plan colour; selected walls are outlined dashed.
        /// </summary>
        public void DrawSurfacesELEV()
        {
            if (ArchOpeningSupport.SuppressArchGraphicsForDiagrams()) return;
            if (Myglobals.NotInVeiwAW != 0) return;
            Graphics g = ElevVisualStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(F).Image);
            // Alpha is 10 + 30 × the transparency degree, capped at 255. Degree 0 gives 10 and 3
            // gives 100, while 9 would give 280 and is capped.
            int alpha = System.Math.Min(255, 10 + 30 * Myglobals.transparencyDegreeS);
            using (var pen = new Pen(PlanVisualStyle.ArchWallEdge, 1f))
            using (var selected = new Pen(Color.Black, 2f) { DashPattern = new float[] { 5, 3, 5, 3 } })
            {
                for (int s = 1; s <= ShellArch.Number; s++)
                {
                    if (!ShellArchStoreAccess.TryGetShellArch(s, out var e)) continue;
                    // Walls with a nonzero Visible flag, walls outside the elevation and walls
                    // with fewer than three points are skipped, since no polygon can be formed.
                    if (e.Visible != 0 || e.InElev != 1 || e.PointNumbers < 3) continue;
                    // Elevation points are 1-based, so point k goes to slot k − 1, and the extra
                    // last slot repeats the first point to close the outline.
                    var pts = new PointF[e.PointNumbers + 1];
                    for (int k = 1; k <= e.PointNumbers; k++)
                        pts[k - 1] = new PointF(e.PointXelev[k], e.PointYelev[k]);
                    pts[e.PointNumbers] = pts[0];
                    GetArchWallPlanColor(s, out int R, out int G, out int B);
                    using (var fill = new SolidBrush(Color.FromArgb(alpha, R, G, B)))
                        g.FillPolygon(fill, pts);
                    // The outline is drawn after the fill so it stays on top.
                    g.DrawLines(e.Selected == 1 ? selected : pen, pts);
                }
            }
            g.Dispose();
        }
    }
}
