/*
 * Draws per-edge overlays for shell elements in the plan and elevation views, and cuts wall
 * openings out of elevation walls. The two edge routines walk a shell's joints 1..n and pair each
 * joint with the next one, wrapping from n back to 1. When Shell.EdgeReleasesShow is 1, they draw
 * released edges as dashed magenta lines. They then draw selected edges with the selection pen on
 * top. The plan routine shifts 2D display coordinates by dx and dy, while the elevation routine
 * uses elevation display coordinates unshifted. The opening routine maps each opening's (u, v)
 * rectangle onto the wall quad through ElevOpeningPoint, fills it with the clear color and
 * outlines it in red.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MIBEZO.Classes.ElevationView;
using MIBEZO.Classes.PlanView;
using MIBEZO.Core.Model;
using Clipper2Lib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        private static void DrawShellEdgeReleaseAndSelectionPlan(Graphics g, int shell, int dx, int dy)
        {
            // Fewer than two joints gives no edge to draw; with exactly two, the loops visit 1→2
            // and 2→1, so the same segment is drawn twice.
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (n < 2) return;

            if (Shell.EdgeReleasesShow == 1)
            {
                // The width scales with PlanVisualStyle.DpiScale so the line looks the same on
                // high-DPI screens; the using block disposes the GDI+ pen after the loop.
                using (var pen = new Pen(Color.Magenta, 2.5f * PlanVisualStyle.DpiScale))
                {
                    // The dash lengths are multiples of the pen width: four units drawn, then two
                    // units skipped.
                    pen.DashPattern = new float[] { 4f, 2f };
                    for (int a = 1; a <= n; a++)
                    {
                        if (!ShellEdgeReleaseStore.HasEdgeRelease(shell, a)) continue;
                        float x1 = StructuralModelAnalysisBridge.GetDisplay2dX(
                            StructuralModelAnalysisBridge.GetShellJointNo(shell, a)) + dx;
                        float y1 = StructuralModelAnalysisBridge.GetDisplay2dY(
                            StructuralModelAnalysisBridge.GetShellJointNo(shell, a)) + dy;
                        // Edge a runs from joint a to the next joint, and the last edge closes the
                        // outline; for n = 4, a = 4 gives b = 1, the edge 4→1.
                        int b = a == n ? 1 : a + 1;
                        float x2 = StructuralModelAnalysisBridge.GetDisplay2dX(
                            StructuralModelAnalysisBridge.GetShellJointNo(shell, b)) + dx;
                        float y2 = StructuralModelAnalysisBridge.GetDisplay2dY(
                            StructuralModelAnalysisBridge.GetShellJointNo(shell, b)) + dy;
                        g.DrawLine(pen, x1, y1, x2, y2);
                    }
                }
            }

            // This pass runs whether or not releases are shown, and it comes after the release
            // pass, so a selected edge paints over its dashed release line.
            using (var pen = PlanVisualStyle.SelectedShellEdgePen(3f))
            {
                for (int a = 1; a <= n; a++)
                {
                    // Only a value of exactly 1 counts as selected; any other value skips the
                    // edge.
                    if (StructuralModelAnalysisBridge.GetShellSelectedLine(shell, a) != 1) continue;
                    float x1 = StructuralModelAnalysisBridge.GetDisplay2dX(
                        StructuralModelAnalysisBridge.GetShellJointNo(shell, a)) + dx;
                    float y1 = StructuralModelAnalysisBridge.GetDisplay2dY(
                        StructuralModelAnalysisBridge.GetShellJointNo(shell, a)) + dy;
                    int b = a == n ? 1 : a + 1;
                    float x2 = StructuralModelAnalysisBridge.GetDisplay2dX(
                        StructuralModelAnalysisBridge.GetShellJointNo(shell, b)) + dx;
                    float y2 = StructuralModelAnalysisBridge.GetDisplay2dY(
                        StructuralModelAnalysisBridge.GetShellJointNo(shell, b)) + dy;
                    g.DrawLine(pen, x1, y1, x2, y2);
                }
            }
        }

        /// <summary>
        /// Same two passes as the plan version, but it takes no offset and casts the double
        /// elevation coordinates to float.
        /// </summary>
        private static void DrawShellEdgeReleaseAndSelectionElev(Graphics g, int shell)
        {
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (n < 2) return;

            if (Shell.EdgeReleasesShow == 1)
            {
                using (var pen = new Pen(Color.Magenta, 2.5f * PlanVisualStyle.DpiScale))
                {
                    pen.DashPattern = new float[] { 4f, 2f };
                    for (int a = 1; a <= n; a++)
                    {
                        if (!ShellEdgeReleaseStore.HasEdgeRelease(shell, a)) continue;
                        float x1 = (float)StructuralModelAnalysisBridge.GetDisplayElevX(
                            StructuralModelAnalysisBridge.GetShellJointNo(shell, a));
                        float y1 = (float)StructuralModelAnalysisBridge.GetDisplayElevY(
                            StructuralModelAnalysisBridge.GetShellJointNo(shell, a));
                        int b = a == n ? 1 : a + 1;
                        float x2 = (float)StructuralModelAnalysisBridge.GetDisplayElevX(
                            StructuralModelAnalysisBridge.GetShellJointNo(shell, b));
                        float y2 = (float)StructuralModelAnalysisBridge.GetDisplayElevY(
                            StructuralModelAnalysisBridge.GetShellJointNo(shell, b));
                        g.DrawLine(pen, x1, y1, x2, y2);
                    }
                }
            }

            using (var pen = PlanVisualStyle.SelectedShellEdgePen(3f))
            {
                for (int a = 1; a <= n; a++)
                {
                    if (StructuralModelAnalysisBridge.GetShellSelectedLine(shell, a) != 1) continue;
                    float x1 = (float)StructuralModelAnalysisBridge.GetDisplayElevX(
                        StructuralModelAnalysisBridge.GetShellJointNo(shell, a));
                    float y1 = (float)StructuralModelAnalysisBridge.GetDisplayElevY(
                        StructuralModelAnalysisBridge.GetShellJointNo(shell, a));
                    int b = a == n ? 1 : a + 1;
                    float x2 = (float)StructuralModelAnalysisBridge.GetDisplayElevX(
                        StructuralModelAnalysisBridge.GetShellJointNo(shell, b));
                    float y2 = (float)StructuralModelAnalysisBridge.GetDisplayElevY(
                        StructuralModelAnalysisBridge.GetShellJointNo(shell, b));
                    g.DrawLine(pen, x1, y1, x2, y2);
                }
            }
        }

        /// <summary>
        /// Wall openings as erased islands in the elevation cross-section.
        /// </summary>
        private void DrawWallOpeningCutsElev(Graphics g, int shell)
        {
            // Nothing is drawn without a graphics surface, a shell number of 1 or more, and at
            // least one stored opening for that shell.
            if (g == null || shell < 1) return;
            if (!WallOpeningStore.HasAnyForShell(shell)) return;
            // Only shells of type 2 with at least four joints are handled, and only the first four
            // joints are used as the wall's corners.
            if (StructuralModelAnalysisBridge.GetShellType(shell) != 2) return;
            if (StructuralModelAnalysisBridge.GetShellPointNumbers(shell) < 4) return;

            // By its variable names, the code treats joints 1 to 4 as top-start, bottom-start,
            // bottom-end and top-end, so the joint order sets how u and v map onto the wall.
            int j1 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 1);
            int j2 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 2);
            int j3 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 3);
            int j4 = StructuralModelAnalysisBridge.GetShellJointNo(shell, 4);

            float xTopS = (float)StructuralModelAnalysisBridge.GetDisplayElevX(j1);
            float yTopS = (float)StructuralModelAnalysisBridge.GetDisplayElevY(j1);
            float xBotS = (float)StructuralModelAnalysisBridge.GetDisplayElevX(j2);
            float yBotS = (float)StructuralModelAnalysisBridge.GetDisplayElevY(j2);
            float xBotE = (float)StructuralModelAnalysisBridge.GetDisplayElevX(j3);
            float yBotE = (float)StructuralModelAnalysisBridge.GetDisplayElevY(j3);
            float xTopE = (float)StructuralModelAnalysisBridge.GetDisplayElevX(j4);
            float yTopE = (float)StructuralModelAnalysisBridge.GetDisplayElevY(j4);

            // Filling with the elevation clear color paints over the wall where the opening is,
            // and the red outline marks the hole; this pen, unlike the edge pens, is not
            // DPI-scaled.
            using (var fill = new SolidBrush(ElevVisualStyle.ClearColor))
            using (var edge = new Pen(Color.FromArgb(200, 30, 30), 1.5f))
            {
                foreach (var op in WallOpeningStore.ForShell(shell))
                {
                    if (op == null) continue;
                    // The corners go (U0,V0), (U1,V0), (U1,V1), (U0,V1), which walks the opening's
                    // perimeter in order so the polygon does not cross itself.
                    var pts = new PointF[4];
                    pts[0] = ElevOpeningPoint(xTopS, yTopS, xBotS, yBotS, xBotE, yBotE, xTopE, yTopE, op.U0, op.V0);
                    pts[1] = ElevOpeningPoint(xTopS, yTopS, xBotS, yBotS, xBotE, yBotE, xTopE, yTopE, op.U1, op.V0);
                    pts[2] = ElevOpeningPoint(xTopS, yTopS, xBotS, yBotS, xBotE, yBotE, xTopE, yTopE, op.U1, op.V1);
                    pts[3] = ElevOpeningPoint(xTopS, yTopS, xBotS, yBotS, xBotE, yBotE, xTopE, yTopE, op.U0, op.V1);
                    g.FillPolygon(fill, pts);
                    g.DrawPolygon(edge, pts);
                }
            }
        }

        /// <summary>
        /// Bilinear mapping from opening coordinates to screen: u runs from the start side to the
        /// end side of the wall, and v from the bottom (0) to the top (1). For example, u = 0.5 and
        /// v = 0 gives the midpoint of the bottom edge, and u = 0, v = 1 gives joint 1; values
        /// outside 0..1 extrapolate beyond the wall.
        /// </summary>
        private static PointF ElevOpeningPoint(
            float xTopS, float yTopS, float xBotS, float yBotS,
            float xBotE, float yBotE, float xTopE, float yTopE,
            double u, double v)
        {
            // Interpolating the bottom and top edges at the same u first means a slanted or
            // tapered wall still maps to a straight vertical cut line.
            float xBot = (float)(xBotS + (xBotE - xBotS) * u);
            float yBot = (float)(yBotS + (yBotE - yBotS) * u);
            float xTop = (float)(xTopS + (xTopE - xTopS) * u);
            float yTop = (float)(yTopS + (yTopE - yTopS) * u);
            // Blends between the bottom and top points by v.
            return new PointF(
                (float)(xBot + (xTop - xBot) * v),
                (float)(yBot + (yTop - yBot) * v));
        }
    }
}
