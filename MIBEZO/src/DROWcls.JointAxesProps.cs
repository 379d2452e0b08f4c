/*
 * Draws a preview of joint local axes, and a ground plane for the 3D view, onto the base images
 * behind the plan, elevation and 3D views. Each public preview method returns at once unless
 * JointLocalAxesPropsDisplay is active. Otherwise it opens a Graphics on its view's image and
 * passes the shared routine two delegates: one decides whether a joint index belongs to that view,
 * and one turns model x, y, z into image coordinates. The shared routine runs the joint loop and
 * does all the drawing, so the three views differ only in filter and projection. The elevation and
 * 3D projections return their results through AmsDraw's shared fields, which are read right after
 * each call.
 */
using System;
using System.Drawing;
using MIBEZO.Classes.ElevationView;
using MIBEZO.Classes.View3D;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Preview of the joint local axes being edited in the joint properties (see
        /// JointLocalAxesPropsDisplay), drawn in the plan for the selected, shown joints of the
        /// storey in view.
        /// </summary>
        public void DrawJointLocalAxesPropsPlan()
        {
            // Leaving before any Graphics is created means an inactive preview does no work and
            // leaves the plan image untouched.
            if (!JointLocalAxesPropsDisplay.Active) return;
            // The storey height is looked up once. The filter below keeps a joint whose Z lies
            // within tollerance of it, so with a storey at 3.0 and a tolerance of 0.01, Z 3.005 is
            // drawn and Z 3.02 is not.
            double storyZ = levelValue[Myglobals.SelectedStory];
            Graphics g = GraphicDrawStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            // The plan projection drops z. The global Z line, and any purely vertical local axis,
            // therefore has zero length in this view.
            DrawJointLocalAxesPropsOn(g,
                j => Math.Abs(StructuralModelAnalysisBridge.GetZ(j) - storyZ) <= this.tollerance,
                (x, y, z) => new PointF(GraphicCurveMath.PlanToScreenX(x), GraphicCurveMath.PlanToScreenY(y)));
            // The Graphics is released only after the shared routine returns; the pens it uses are
            // disposed inside that routine.
            g.Dispose();
        }

        /// <summary>The joint local axes preview in the selected elevation.</summary>
        public void DrawJointLocalAxesPropsElev()
        {
            if (!JointLocalAxesPropsDisplay.Active) return;
            // The filter evaluates the plane equation VarA·x + VarB·y + VarC·z + VarD at the
            // joint. For the plane x − 5 = 0 (VarA 1, VarD −5, others 0), a joint at x 5.0 gives 0
            // and is drawn. A joint at x 5.3 gives 0.3 and is drawn only if ElevationTollerance is
            // at least that.
            Graphics g = ElevVisualStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(F).Image);
            DrawJointLocalAxesPropsOn(g,
                j => Math.Abs(VarA * StructuralModelAnalysisBridge.GetX(j) + VarB * StructuralModelAnalysisBridge.GetY(j)
                              + VarC * StructuralModelAnalysisBridge.GetZ(j) + VarD) <= Myglobals.ElevationTollerance,
                (x, y, z) =>
                {
                    // getElevationPoint leaves its answer in AmsDraw.Xdouble and Ydouble, so both
                    // are read before any other projection call can overwrite them.
                    AmsDraw.getElevationPoint(x, y, z);
                    return new PointF((float)AmsDraw.Xdouble, (float)AmsDraw.Ydouble);
                });
            g.Dispose();
        }

        /// <summary>The joint local axes preview in the 3D view.</summary>
        public void DrawJointLocalAxesProps3d()
        {
            if (!JointLocalAxesPropsDisplay.Active) return;
            // The shared camera is applied to AmsDraw before the first Get3DCoordinate call, so
            // every point in this pass is projected with the same view.
            ViewCamera3D.Shared.ApplyToAmsDraw();
            Graphics g = Graphics.FromImage(ViewRenderTargets.View3DBaseOr(F).Image);
            // Every joint passes the 3D filter, so only the selected and shown checks in the
            // shared routine limit what is drawn.
            DrawJointLocalAxesPropsOn(g, j => true,
                (x, y, z) =>
                {
                    // The 3D projection yields integer pixels in Xint and Yint, so line ends land
                    // on whole pixels, unlike in the elevation projection.
                    AmsDraw.Get3DCoordinate(x, y, z);
                    return new PointF(AmsDraw.Xint, AmsDraw.Yint);
                });
            g.Dispose();
        }

        /// <summary>
        /// Horizon of the 3D view: a ground plane at the lowest joint level, centred on the model
        /// and ten times its plan size (at least 100 m across), filled in a light ground colour
        /// with its far edges drawn, so the model stands on a visible ground toward the horizon.
        /// </summary>
        public void DrawHorizon3d()
        {
            // Joint indices run from 1 to the count, as everywhere the bridge is used.
            int count = StructuralModelAnalysisBridge.GetJointCount();
            // With no joints the loop never runs and all bounds stay 0. The ground then becomes a
            // 100 by 100 square centred on the origin at z 0.
            double minX = 0, maxX = 0, minY = 0, maxY = 0, minZ = 0;
            for (int i = 1; i <= count; i++)
            {
                double x = StructuralModelAnalysisBridge.GetX(i), y = StructuralModelAnalysisBridge.GetY(i), z = StructuralModelAnalysisBridge.GetZ(i);
                // The first joint seeds every bound so the box is not pulled toward 0. Only the
                // lowest Z is tracked because the ground sits under the whole model.
                if (i == 1) { minX = maxX = x; minY = maxY = y; minZ = z; continue; }
                minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                minZ = Math.Min(minZ, z);
            }
            double cx = (minX + maxX) / 2.0, cy = (minY + maxY) / 2.0;
            // Half the side is five times the larger plan span, with the span never taken below
            // 10. A model 30 by 12 gives half 150 and a square 300 across. A model 4 by 2 gives
            // half 50, the 100 minimum.
            double half = 5.0 * Math.Max(10.0, Math.Max(maxX - minX, maxY - minY));
            ViewCamera3D.Shared.ApplyToAmsDraw();
            var corners = new Point[5];
            // The corners go round the square in order, so the fill and the outline form one
            // simple quadrilateral rather than a crossed shape.
            double[,] c = { { cx - half, cy - half }, { cx + half, cy - half }, { cx + half, cy + half }, { cx - half, cy + half } };
            for (int k = 0; k < 4; k++)
            {
                // All four corners lie at the lowest joint level, so the ground touches the bottom
                // of the model.
                AmsDraw.Get3DCoordinate(c[k, 0], c[k, 1], minZ);
                corners[k] = new Point(AmsDraw.Xint, AmsDraw.Yint);
            }
            // Repeating the first corner closes the outline for DrawLines, which, unlike
            // FillPolygon, does not close the shape by itself.
            corners[4] = corners[0];
            Graphics g = Graphics.FromImage(ViewRenderTargets.View3DBaseOr(F).Image);
            // Corners projected to extreme coordinates can make GDI+ throw OverflowException or
            // ArgumentException. These are caught, so the ground is simply not drawn and the
            // Graphics is still disposed below.
            try
            {
                // Alpha 40 keeps the fill faint enough to see the model through it, while the edge
                // at 120 stays visible.
                using (var ground = new SolidBrush(Color.FromArgb(40, Color.OliveDrab)))
                using (var edge = new Pen(Color.FromArgb(120, Color.DarkOliveGreen), 1f))
                {
                    g.FillPolygon(ground, corners);
                    g.DrawLines(edge, corners);
                }
            }
            catch (OverflowException) { }
            catch (ArgumentException) { }
            g.Dispose();
        }

        /// <summary>
        /// For each selected, shown joint passing the view filter: the global axes as thin dashed
        /// muted lines (0.72 of the axis length) and the previewed local triad as thick red, green
        /// and blue lines, as the OpenGL view draws them.
        /// </summary>
        private static void DrawJointLocalAxesPropsOn(Graphics g, Func<int, bool> inView, Func<double, double, double, PointF> project)
        {
            // The shared preview triad is read once, before the loop; joints with their own
            // override replace it inside the loop.
            JointLocalAxesPropsDisplay.GetPreviewTriad(out double a1x, out double a1y, out double a1z,
                out double a2x, out double a2y, out double a2z, out double a3x, out double a3y, out double a3z);
            double len = JointLocalAxesPropsDisplay.AxisLength;
            // Global axes are drawn at a fraction of the local axis length. With a length of 2 and
            // a scale of 0.72 they end 1.44 from the joint, so the local triad reaches past them.
            double soft = len * JointLocalAxesPropsDisplay.PreviewBaseLengthScale;
            float[] dash = { 4, 4 };
            // The three dashed base pens are muted red, green and blue for global X, Y and Z. The
            // three solid local pens are full red, green and blue for local axes 1, 2 and 3.
            using (var b1 = new Pen(Color.FromArgb(160, 100, 100), JointLocalAxesPropsDisplay.PreviewBaseLineWidth) { DashPattern = dash })
            using (var b2 = new Pen(Color.FromArgb(100, 150, 100), JointLocalAxesPropsDisplay.PreviewBaseLineWidth) { DashPattern = dash })
            using (var b3 = new Pen(Color.FromArgb(100, 100, 170), JointLocalAxesPropsDisplay.PreviewBaseLineWidth) { DashPattern = dash })
            using (var l1 = new Pen(Color.FromArgb(255, 0, 0), JointLocalAxesPropsDisplay.PreviewLocalLineWidth))
            using (var l2 = new Pen(Color.FromArgb(0, 180, 0), JointLocalAxesPropsDisplay.PreviewLocalLineWidth))
            using (var l3 = new Pen(Color.FromArgb(0, 0, 255), JointLocalAxesPropsDisplay.PreviewLocalLineWidth))
            {
                int count = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 1; i <= count; i++)
                {
                    // Only joints with selected flag 1 and visible flag 0 are drawn; any other
                    // value of either flag skips the joint.
                    if (StructuralModelAnalysisBridge.GetSelected(i) != 1) continue;
                    if (StructuralModelAnalysisBridge.GetVisible(i) != 0) continue;
                    // The view filter runs after the two flag checks, so joints that are
                    // unselected or hidden never reach it.
                    if (!inView(i)) continue;
                    double x = StructuralModelAnalysisBridge.GetX(i);
                    double y = StructuralModelAnalysisBridge.GetY(i);
                    double z = StructuralModelAnalysisBridge.GetZ(i);
                    // The origin is projected once and reused as the start of all six lines.
                    PointF o = project(x, y, z);
                    // A projection or draw that throws ends only this joint's remaining lines; the
                    // loop carries on with the next joint.
                    try
                    {
                        g.DrawLine(b1, o, project(x + soft, y, z));
                        g.DrawLine(b2, o, project(x, y + soft, z));
                        g.DrawLine(b3, o, project(x, y, z + soft));
                        // The triad is copied into locals so that a per-joint override never
                        // changes the shared values used for the next joint.
                        double t1x = a1x, t1y = a1y, t1z = a1z, t2x = a2x, t2y = a2y, t2z = a2z, t3x = a3x, t3y = a3y, t3z = a3z;
                        if (JointLocalAxesPropsDisplay.HasPerJointOverride(i))
                            JointLocalAxesPropsDisplay.GetPreviewTriadForJoint(i, out t1x, out t1y, out t1z, out t2x, out t2y, out t2z, out t3x, out t3y, out t3z);
                        // Each local axis ends at the joint plus its direction times len. With
                        // direction (0.6, 0.8, 0) and len 2, the red line ends at (x + 1.2, y +
                        // 1.6, z).
                        g.DrawLine(l1, o, project(x + t1x * len, y + t1y * len, z + t1z * len));
                        g.DrawLine(l2, o, project(x + t2x * len, y + t2y * len, z + t2z * len));
                        g.DrawLine(l3, o, project(x + t3x * len, y + t3y * len, z + t3z * len));
                    }
                    catch (OverflowException) { }
                    catch (ArgumentException) { }
                }
            }
        }
    }
}
