using System;
using System.Drawing;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Plan labels of the beam groups (Jaez): with UniqueNamesShow, each span of a group whose
        /// beams lie on the storey in view and are shown gets "Name_span" centred between the
        /// span's first and last joints, 15 px above them; type 2 groups in red.
        /// </summary>
        public void DrawJwaez2d()
        {
            // Nothing is drawn in the plan when DrawDiagram is 3, as in the elevation.
            if (Myglobals.DrawDiagram == 3 || Jaez.UniqueNamesShow != 1) return;
            MainForm mf = F;
            double storyZ = levelValue[Myglobals.SelectedStory];
            Graphics g = Classes.PlanView.PlanVisualStyle.FromPlanImage(Classes.ViewHosting.ViewRenderTargets.PlanBaseOr(mf).Image);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            using (Font theFont = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                for (int i = 1; i <= Jaez.Number; i++)
                {
                    var el = mf.JaezElement[i];
                    Brush brush = el.Type == 2 ? Brushes.Red : Brushes.Black;
                    for (int j = 1; j <= el.SpanNumber; j++)
                    {
                        int nb = el.SpanBeamsNumber[j];
                        if (nb < 1) continue;
                        int firstBeam = el.SpanBeams[j, 1];
                        int lastBeam = el.SpanBeams[j, nb];
                        if (firstBeam <= 0 || lastBeam <= 0) continue;
                        if (StructuralModelAnalysisBridge.GetFrameVisible(firstBeam) != 0) continue;
                        int ji = StructuralModelAnalysisBridge.GetFrameFirstJoint(firstBeam);
                        int jj = StructuralModelAnalysisBridge.GetFrameSecondJoint(lastBeam);
                        if (Math.Abs(StructuralModelAnalysisBridge.GetZ(ji) - storyZ) > this.tollerance) continue;
                        if (Math.Abs(StructuralModelAnalysisBridge.GetZ(jj) - storyZ) > this.tollerance) continue;
                        float xLoc = (StructuralModelAnalysisBridge.GetDisplay2dX(ji) + StructuralModelAnalysisBridge.GetDisplay2dX(jj)) / 2f;
                        float yLoc = (StructuralModelAnalysisBridge.GetDisplay2dY(ji) + StructuralModelAnalysisBridge.GetDisplay2dY(jj)) / 2f;
                        string label = el.Name + "_" + j.ToString();
                        float half = g.MeasureString(label, theFont).Width / 2f;
                        g.DrawString(label, theFont, brush, xLoc - half, yLoc - 15);
                    }
                }
            }
            g.Dispose();
        }

        /// <summary>
        /// Plan labels of the column groups (Aamood): with UniqueNamesShow, the column span that
        /// reaches the storey in view (its top joint on the storey) is labelled with the group
        /// name beside that joint.
        /// </summary>
        public void DrawAamood2d()
        {
            if (Myglobals.DrawDiagram == 3 || Aamood.UniqueNamesShow != 1) return;
            MainForm mf = F;
            double storyZ = levelValue[Myglobals.SelectedStory];
            Graphics g = Classes.PlanView.PlanVisualStyle.FromPlanImage(Classes.ViewHosting.ViewRenderTargets.PlanBaseOr(mf).Image);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            using (Font theFont = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                for (int i = 1; i <= Aamood.Number; i++)
                {
                    var el = mf.AamoodElement[i];
                    for (int j = 1; j <= el.SpanNumber; j++)
                    {
                        int nb = el.SpanBeamsNumber[j];
                        if (nb < 1) continue;
                        int column = el.SpanBeams[j, nb];
                        if (column <= 0 || StructuralModelAnalysisBridge.GetFrameVisible(column) != 0) continue;
                        int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(column);
                        int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(column);
                        // The upper end of the column is the one on the storey.
                        int top = StructuralModelAnalysisBridge.GetZ(j2) >= StructuralModelAnalysisBridge.GetZ(j1) ? j2 : j1;
                        if (Math.Abs(StructuralModelAnalysisBridge.GetZ(top) - storyZ) > this.tollerance) continue;
                        g.DrawString(el.Name, theFont, Brushes.Black,
                            StructuralModelAnalysisBridge.GetDisplay2dX(top) + 6, StructuralModelAnalysisBridge.GetDisplay2dY(top) + 6);
                        break;
                    }
                }
            }
            g.Dispose();
        }
    }
}
