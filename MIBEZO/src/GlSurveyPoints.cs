/*
 * Draws each survey point from the store as a small cross projected into the view, labelled with
 * its name when there are no more than 2000 points and skipping points that project well outside
 * the view.
 */
using System.Collections.Generic;
using System.Drawing;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Draws survey points as small crosses over the view, with their names while the point count is moderate.
    /// </summary>
    internal static class GlSurveyPoints
    {
        private const int MaxNamedPoints = 2000;

        public static bool NeedDraw()
        {
            return SurveyPointStore.Show && SurveyPointStore.HasAny;
        }

        public static void Draw(Graphics g, Font font, int vw, int vh)
        {
            if (!(g != null && font != null) || !NeedDraw()) return;
            List<KeyValuePair<string, double[]>> markers = SurveyPointStore.Markers();
            bool showNames = markers.Count <= MaxNamedPoints;
            using (var pen = new Pen(Color.FromArgb(230, 0, 120, 60), 1.5f))
            using (var textBrush = new SolidBrush(Color.FromArgb(0, 100, 50)))
            {
                foreach (KeyValuePair<string, double[]> marker in markers)
                {
                    double[] p = marker.Value;
                    // Points that fail to project are skipped.
                    if (!GlPick.TryProjectDraderexToClient(p[0], p[1], (float)p[2], out float sx, out float sy))
                        continue;
                    // A 20-pixel margin keeps crosses near the edge partly visible while dropping
                    // points far off screen.
                    if (sx < -20f || sy < -20f || sx > vw + 20 || sy > vh + 20)
                        continue;
                    g.DrawLine(pen, sx - 5f, sy, sx + 5f, sy);
                    g.DrawLine(pen, sx, sy - 5f, sx, sy + 5f);
                    if (showNames)
                        g.DrawString(marker.Key, font, textBrush, sx + 6f, sy - font.Height - 1f);
                }
            }
        }
    }
}
