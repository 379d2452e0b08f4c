/*
 * Draws every placed pile foundation onto the current 2D plan view. The plan position comes from
 * PileFoundationGeometry.TryOrigin and Centers. It is mapped to screen space with the shared
 * Myglobals offsets and zoom, and Y is flipped. A foundation is skipped when footings are hidden,
 * when its shell is visible, when it has no origin, or when its level is too far from the story
 * being drawn. The pen and brush are created once per call and disposed on exit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    // Plan drawing of the piles for the GDI2D storey. Piles are drawn only on the story whose
    // level lies within the cap depth, as circles or as squares for square piles.
    public static class PileFoundationDraw
    {
        public static void DrawPlan(Graphics g, double storyZ)
        {
            // A nonzero NotInVeiwFooting hides every pile, so nothing is drawn.
            if (g == null || Myglobals.NotInVeiwFooting != 0) return;
            IndexedEntityCollection<StructuralPileFoundation> items = StructuralModelStore.Instance.Model.PileFoundations;
            if (items.Count < 1) return;
            using (Pen pen = new Pen(Color.FromArgb(255, 120, 60, 20), 2.0f))
            using (Brush fill = new SolidBrush(Color.FromArgb(90, 160, 90, 40)))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                float zoom = (float)Myglobals.Zoom2d;
                // The store is indexed from 1 to Count.
                for (int i = 1; i <= items.Count; i++)
                {
                    StructuralPileFoundation p = items[i];
                    if (p == null || p.IsDefinition) continue;
                    // Only a shell index within range with a nonzero visible flag suppresses the
                    // piles; otherwise they are drawn.
                    if (p.ShellIndex > 0 && p.ShellIndex <= StructuralModelAnalysisBridge.GetShellCount()
                        && StructuralModelAnalysisBridge.GetShellVisible(p.ShellIndex) != 0) continue;
                    double ox, oy, oz;
                    if (!PileFoundationGeometry.TryOrigin(p, out ox, out oy, out oz)) continue;
                    double depth = Math.Max(0.05, p.CapThickness);
                    // With a 0.7 m cap whose origin is at z = 0, a story at -0.7 is drawn (0.7 ≤
                    // 0.75). A story at -1.0 is skipped.
                    if (Math.Abs(oz - storyZ) > depth + 0.05) continue;
                    List<PileCenter> centers = PileFoundationGeometry.Centers(p, ox, oy);
                    // r is half the pile size in screen units. It is the radius of a circle or the
                    // half-side of a square.
                    float r = (float)(Math.Max(0.05, p.PileSize) * 0.5 * zoom);
                    for (int j = 0; j < centers.Count; j++)
                    {
                        float sx = (float)(Myglobals.startX2d + centers[j].X * zoom);
                        // Screen Y grows downward, so model Y is subtracted from the origin.
                        float sy = (float)(Myglobals.startY2d - centers[j].Y * zoom);
                        if (p.PileShape == 1)
                        {
                            g.FillRectangle(fill, sx - r, sy - r, r * 2, r * 2);
                            g.DrawRectangle(pen, sx - r, sy - r, r * 2, r * 2);
                        }
                        else
                        {
                            g.FillEllipse(fill, sx - r, sy - r, r * 2, r * 2);
                            g.DrawEllipse(pen, sx - r, sy - r, r * 2, r * 2);
                        }
                    }
                }
            }
        }
    }
}
