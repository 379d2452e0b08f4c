/*
 * Draws cables as line strips in the 3D view and supplies their result labels as screen text.
 * DisplayedResult picks the shown load-case result and the deformed flag. BuildPolylines turns
 * each cable's sampled shape points into GL-ordered floats, and Draw strokes them. Labels and
 * DrawLabels reuse the same shape points to place one label per cable at its middle sample.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Tao.OpenGl;
using ShadowEngine;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Pass 1 (world AMS coordinates): each cable is a polyline through its
    /// output stations, optionally offset by the displacement factor (Deformed
    /// Shape) and labelled with the displayed force/length (Show On View).
    /// </summary>
    internal static class CableElementGl
    {
        /// <summary>Points sampled per cable for the polyline.</summary>
        public const int NPts = 21;

        /// <summary>
        /// Returns null when Myglobals.IfAnalysis is not 1 or no case is shown. The deformed flag
        /// is set first, so it has a value on every return path.
        /// </summary>
        public static CableCaseResult DisplayedResult(out bool deformed)
        {
            deformed = CableUi.IsDeformedDisplay();
            if (Myglobals.IfAnalysis != 1) return null;
            return CableUi.DisplayedCase(out string caseName, out bool cable)
                ? CableResults.Get(caseName, cable)
                : null;
        }

        /// <summary>
        /// Builds one entry per cable number, so entry c-1 belongs to cable c. A null res is passed
        /// on to ShapePoints unchanged.
        /// </summary>
        public static List<float[]> BuildPolylines(CableCaseResult res, bool deformed)
        {
            var lines = new List<float[]>();
            if (!CableStore.Any()) return lines;
            int n = CableStore.All().Count;
            for (int c = 1; c <= n; c++)
            {
                double[][] pts = CableUi.ShapePoints(c, res, deformed, NPts);
                if (pts == null)
                {
                    // The null placeholder keeps later entries aligned with their cable numbers.
                    // Draw skips it.
                    lines.Add(null);
                    continue;
                }
                float[] xyz = new float[pts.Length * 3];
                for (int i = 0; i < pts.Length; i++)
                {
                    // AMS (x, y, z) -> GL (x, z, -y)
                    xyz[3 * i + 0] = (float)pts[i][0];
                    // Example: the AMS point (1, 2, 3) is stored as 1, 3, -2.
                    xyz[3 * i + 1] = (float)pts[i][2];
                    xyz[3 * i + 2] = (float)(-pts[i][1]);
                }
                lines.Add(xyz);
            }
            return lines;
        }

        public static void Draw(Vector3 screenPos)
        {
            bool any;
            // A failure while querying the store counts as having no cables, so the frame still
            // renders.
            try { any = CableStore.Any(); } catch { any = false; }
            if (!any) return;
            bool deformed;
            CableCaseResult res = DisplayedResult(out deformed);
            List<float[]> lines = BuildPolylines(res, deformed);

            // The push/pop pair restores the enable flags, depth state and line width that are
            // changed below, for later passes.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glPushMatrix();
            Gl.glTranslatef(screenPos.X, screenPos.Y, screenPos.Z);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            for (int c = 1; c <= lines.Count; c++)
            {
                float[] xyz = lines[c - 1];
                if (xyz == null) continue;
                // When Myglobals.DrawDiagram is 3, highlighting is dropped and selected cables
                // draw at normal width in teal.
                bool sel = CableUi.IsSelected(c) && Myglobals.DrawDiagram != 3;
                Gl.glLineWidth(sel ? 3f : 2f);
                if (sel) Gl.glColor3f(1.0f, 0.27f, 0.0f); // orange-red
                else Gl.glColor3f(0.0f, 0.55f, 0.55f);    // dark teal
                Gl.glBegin(Gl.GL_LINE_STRIP);
                // Steps one xyz triple at a time. The i + 2 bound stops at the last complete
                // triple.
                for (int i = 0; i + 2 < xyz.Length; i += 3)
                    Gl.glVertex3f(xyz[i], xyz[i + 1], xyz[i + 2]);
                Gl.glEnd();
            }

            Gl.glPopMatrix();
            Gl.glPopAttrib();
        }

        /// <summary>Whether cable result labels need to be drawn.</summary>
        public static bool NeedLabels()
        {
            // Any exception counts as no labels needed.
            try
            {
                if (!CableUi.ShowOnViewResultLabels()) return false;
                return CableStore.Any() && DisplayedResult(out _) != null;
            }
            catch { return false; }
        }

        /// <summary>
        /// Each pair is a label text and its anchor in AMS coordinates, not GL-mapped. Pairs are
        /// added in cable order, skipping cables with empty text or no shape.
        /// </summary>
        public static List<KeyValuePair<string, double[]>> Labels()
        {
            var list = new List<KeyValuePair<string, double[]>>();
            if (!CableUi.ShowOnViewResultLabels()) return list;
            CableCaseResult res = DisplayedResult(out bool deformed);
            if (res == null) return list;
            int n = CableStore.All().Count;
            for (int c = 1; c <= n; c++)
            {
                string text = CableUi.ResultLabel(res, c);
                if (string.IsNullOrEmpty(text)) continue;
                double[][] pts = CableUi.ShapePoints(c, res, deformed, NPts);
                if (pts == null) continue;
                // With 21 samples this is index 10, the eleventh point.
                double[] mid = pts[pts.Length / 2]; // label at the middle station
                list.Add(new KeyValuePair<string, double[]>(text, mid));
            }
            return list;
        }

        /// <summary>Draw cable labels on the GL surface (caller owns the Graphics).</summary>
        public static void DrawLabels(System.Drawing.Graphics g, System.Drawing.Font font,
                                      int vw, int vh)
        {
            if (g == null || font == null) return;
            using (System.Drawing.SolidBrush br = new System.Drawing.SolidBrush(
                       System.Drawing.Color.DarkSlateGray))
            using (System.Drawing.SolidBrush bg = new System.Drawing.SolidBrush(
                       System.Drawing.Color.FromArgb(200, 255, 255, 255)))
            {
                foreach (System.Collections.Generic.KeyValuePair<string, double[]> kv in Labels())
                {
                    float sx, sy;
                    double[] p = kv.Value;
                    if (!GlPick.TryProjectDraderexToClient(p[0], p[1], (float)p[2], out sx, out sy)) continue;
                    // Keeps labels up to 200 px past the left or right edge and 40 px past the top
                    // or bottom, so partly visible text still draws. For example, with vw 800, sx
                    // 950 is drawn and sx 1001 is skipped.
                    if (sx < -200 || sy < -40 || sx > vw + 200 || sy > vh + 40) continue;
                    System.Drawing.SizeF sz = g.MeasureString(kv.Key, font);
                    // The box is white at alpha 200 of 255 and is offset with the text by (4, 2)
                    // px from the projected point.
                    g.FillRectangle(bg, sx + 4, sy + 2, sz.Width, sz.Height);
                    g.DrawString(kv.Key, font, br, sx + 4, sy + 2);
                }
            }
        }
    }
}
