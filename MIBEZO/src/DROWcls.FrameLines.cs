using System;
using System.Drawing;
using MIBEZO.Classes.View3D;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Frame types 1 (beam), 2 (column) and 3 (brace) are shown while their NotInVeiw flag
        /// is 0 and the frame itself is visible.
        /// </summary>
        private static bool FrameShownByType(int i)
        {
            int t = StructuralModelAnalysisBridge.GetFrameType(i);
            bool typeOn = (Myglobals.NotInVeiwBeam == 0 && t == 1) || (Myglobals.NotInVeiwColumn == 0 && t == 2) || (Myglobals.NotInVeiwBrace == 0 && t == 3);
            return typeOn && StructuralModelAnalysisBridge.GetFrameVisible(i) == 0;
        }

        /// <summary>
        /// Centre-line pen of frame i, as in the elevation: thin blue normally; a selected frame
        /// is orange when picked through its beam group, magenta through its column group, else
        /// dashed blue; the frame whose properties are highlighted is thick red.
        /// </summary>
        private static Pen FrameLinePen(int i)
        {
            if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1 || (Frame.SelectedforProp == i && Myglobals.PropHighlightBlinkOn == 0))
                return new Pen(Color.Blue, 1);
            if (Myglobals.IsFramePropHighlightVisible(i))
                return new Pen(Color.Red, 4);
            string inJaez = StructuralModelAnalysisBridge.GetFrameInJaez(i);
            string inAamood = StructuralModelAnalysisBridge.GetFrameInAamood(i);
            if (Aamood.SelectByAamood == 1 && !string.IsNullOrEmpty(inAamood) && inAamood != "JAEZ")
                return new Pen(Color.Magenta, 2);
            if (Jaez.SelectByJawaez == 1 && !string.IsNullOrEmpty(inJaez) && inJaez != "COLUMN")
                return new Pen(Color.Orange, 2);
            return new Pen(Color.Blue, 2) { DashPattern = new float[] { 5, 3, 5, 3 } };
        }

        /// <summary>
        /// Plan drawing of the frames of the storey in view: beams and braces with both ends on
        /// the storey as centre lines, columns whose upper end is on the storey as a square mark
        /// at that joint (filled when selected).
        /// </summary>
        public void DrawFrame2d()
        {
            double storyZ = levelValue[Myglobals.SelectedStory];
            Graphics g = Classes.PlanView.PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            const float mark = 8f;
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                if (!FrameShownByType(i)) continue;
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                bool on1 = Math.Abs(StructuralModelAnalysisBridge.GetZ(j1) - storyZ) <= this.tollerance;
                bool on2 = Math.Abs(StructuralModelAnalysisBridge.GetZ(j2) - storyZ) <= this.tollerance;
                using (Pen pen = FrameLinePen(i))
                {
                    if (StructuralModelAnalysisBridge.GetFrameType(i) == 2)
                    {
                        int top = StructuralModelAnalysisBridge.GetZ(j2) >= StructuralModelAnalysisBridge.GetZ(j1) ? j2 : j1;
                        if (!(top == j1 ? on1 : on2)) continue;
                        float x = StructuralModelAnalysisBridge.GetDisplay2dX(top);
                        float y = StructuralModelAnalysisBridge.GetDisplay2dY(top);
                        if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
                            using (var b = new SolidBrush(Color.FromArgb(120, pen.Color)))
                                g.FillRectangle(b, x - mark / 2f, y - mark / 2f, mark, mark);
                        g.DrawRectangle(pen, x - mark / 2f, y - mark / 2f, mark, mark);
                        continue;
                    }
                    if (!on1 || !on2) continue;
                    g.DrawLine(pen,
                        StructuralModelAnalysisBridge.GetDisplay2dX(j1), StructuralModelAnalysisBridge.GetDisplay2dY(j1),
                        StructuralModelAnalysisBridge.GetDisplay2dX(j2), StructuralModelAnalysisBridge.GetDisplay2dY(j2));
                }
            }
            g.Dispose();
        }

        /// <summary>
        /// 3D drawing of every shown frame as its centre line between the projected joints.
        /// </summary>
        public void DrawFrame3d()
        {
            Graphics g = Graphics.FromImage(ViewRenderTargets.View3DBaseOr(F).Image);
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                if (!FrameShownByType(i)) continue;
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                var a = new Point(StructuralModelAnalysisBridge.GetDisplay3dX(j1), StructuralModelAnalysisBridge.GetDisplay3dY(j1));
                var b = new Point(StructuralModelAnalysisBridge.GetDisplay3dX(j2), StructuralModelAnalysisBridge.GetDisplay3dY(j2));
                using (Pen pen = FrameLinePen(i))
                {
                    // GDI+ throws for coordinates it cannot handle; that frame is skipped.
                    try { g.DrawLine(pen, a, b); }
                    catch (OverflowException) { }
                    catch (ArgumentException) { }
                }
            }
            g.Dispose();
        }
        /// <summary>
        /// Projects the local axes of every shown frame into the 3D view and stores the screen
        /// points (…3d): axis k runs from its start point (X1,Y1,Z1) to its end (X2,Y2,Z2).
        /// </summary>
        public void CalculateSpecialAxisFrame()
        {
            ViewCamera3D.Shared.ApplyToAmsDraw();
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                if (!FrameShownByType(i)) continue;
                for (int k = 1; k <= 3; k++)
                {
                    AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetFrameAxisX1(i, k), StructuralModelAnalysisBridge.GetFrameAxisY1(i, k), StructuralModelAnalysisBridge.GetFrameAxisZ1(i, k));
                    StructuralModelAnalysisBridge.SetFrameAxisX13d(i, k, AmsDraw.Xint);
                    StructuralModelAnalysisBridge.SetFrameAxisY13d(i, k, AmsDraw.Yint);
                    AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetFrameAxisX2(i, k), StructuralModelAnalysisBridge.GetFrameAxisY2(i, k), StructuralModelAnalysisBridge.GetFrameAxisZ2(i, k));
                    StructuralModelAnalysisBridge.SetFrameAxisX23d(i, k, AmsDraw.Xint);
                    StructuralModelAnalysisBridge.SetFrameAxisY23d(i, k, AmsDraw.Yint);
                }
            }
        }

        /// <summary>
        /// Draws the projected local axes of every shown frame: axis 1 red, 2 green, 3 blue, each
        /// with its number at the end.
        /// </summary>
        public void DrawSpecialaxesFrame3d()
        {
            Graphics g = Graphics.FromImage(ViewRenderTargets.View3DBaseOr(F).Image);
            Color[] colors = { Color.Empty, Color.Red, Color.Green, Color.Blue };
            using (var font = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    if (!FrameShownByType(i)) continue;
                    for (int k = 1; k <= 3; k++)
                    {
                        int x1 = StructuralModelAnalysisBridge.GetFrameAxisX13d(i, k), y1 = StructuralModelAnalysisBridge.GetFrameAxisY13d(i, k);
                        int x2 = StructuralModelAnalysisBridge.GetFrameAxisX23d(i, k), y2 = StructuralModelAnalysisBridge.GetFrameAxisY23d(i, k);
                        using (var pen = new Pen(colors[k], 1f) { EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor })
                        using (var brush = new SolidBrush(colors[k]))
                        {
                            try
                            {
                                g.DrawLine(pen, x1, y1, x2, y2);
                                g.DrawString(k.ToString(), font, brush, x2 + 2, y2 + 2);
                            }
                            catch (OverflowException) { }
                            catch (ArgumentException) { }
                        }
                    }
                }
            }
            g.Dispose();
        }
    }
}
