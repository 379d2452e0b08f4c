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
        // Screen positions of the shell mesh joints (1-based, like JointMesh) in the 3D view and
        // in the elevation view. They are filled by CalculateMeshJoint3d/Elev and read by the
        // mesh drawing routines of the same view.
        private int[] meshJointX3d = new int[1], meshJointY3d = new int[1];
        private float[] meshJointXElev = new float[1], meshJointYElev = new float[1];

        /// <summary>Projects every shell mesh joint into the 3D view.</summary>
        public void CalculateMeshJoint3d()
        {
            // Get3DCoordinate uses the shared camera, so it is applied first.
            ViewCamera3D.Shared.ApplyToAmsDraw();
            int n = JointMesh.Number;
            if (meshJointX3d.Length < n + 1)
            {
                meshJointX3d = new int[n + 1];
                meshJointY3d = new int[n + 1];
            }
            for (int i = 1; i <= n; i++)
            {
                AmsDraw.Get3DCoordinate(JointMesh.XReal[i], JointMesh.YReal[i], JointMesh.ZReal[i]);
                meshJointX3d[i] = AmsDraw.Xint;
                meshJointY3d[i] = AmsDraw.Yint;
            }
        }

        /// <summary>Projects every shell mesh joint into the selected elevation.</summary>
        public void CalculateMeshJointElev()
        {
            int n = JointMesh.Number;
            if (meshJointXElev.Length < n + 1)
            {
                meshJointXElev = new float[n + 1];
                meshJointYElev = new float[n + 1];
            }
            for (int i = 1; i <= n; i++)
            {
                // The projection reports through AmsDraw's fields, read right after the call.
                AmsDraw.getElevationPoint(JointMesh.XReal[i], JointMesh.YReal[i], JointMesh.ZReal[i]);
                meshJointXElev[i] = (float)AmsDraw.Xdouble;
                meshJointYElev[i] = (float)AmsDraw.Ydouble;
            }
        }

        /// <summary>True when mesh joint j lies on the selected storey.</summary>
        private bool MeshJointOnStorey(int j)
        {
            return Math.Abs(JointMesh.ZReal[j] - levelValue[Myglobals.SelectedStory]) <= this.tollerance;
        }

        /// <summary>True when mesh joint j lies in the plane of the selected elevation.</summary>
        private static bool MeshJointOnElevation(int j)
        {
            double d = VarA * JointMesh.XReal[j] + VarB * JointMesh.YReal[j] + VarC * JointMesh.ZReal[j] + VarD;
            return Math.Abs(d) <= Myglobals.ElevationTollerance;
        }

        /// <summary>True when the shell that owns mesh element k is shown.</summary>
        private static bool MeshElementShown(int k)
        {
            int shell = ShellMesh.InShell[k];
            return shell <= 0 || StructuralModelAnalysisBridge.GetShellVisible(shell) == 0;
        }

        /// <summary>Outlines the mesh elements lying on the selected storey in the plan.</summary>
        public void DrawMeshShell2d()
        {
            Graphics g = GraphicDrawStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            using (var pen = new Pen(Color.DarkOrange, 1f))
            {
                for (int k = 1; k <= ShellMesh.Number; k++)
                {
                    if (!MeshElementShown(k)) continue;
                    int n = ShellMesh.PointNumbers[k];
                    if (n < 2) continue;
                    var pts = new PointF[n + 1];
                    bool onStorey = true;
                    for (int v = 1; v <= n && onStorey; v++)
                    {
                        int j = ShellMesh.JointNo[k, v];
                        onStorey = j > 0 && j <= JointMesh.Number && MeshJointOnStorey(j);
                        if (onStorey)
                            pts[v - 1] = new PointF(GraphicCurveMath.PlanToScreenX(JointMesh.XReal[j]), GraphicCurveMath.PlanToScreenY(JointMesh.YReal[j]));
                    }
                    if (!onStorey) continue;
                    pts[n] = pts[0];
                    g.DrawLines(pen, pts);
                }
            }
            g.Dispose();
        }

        /// <summary>Outlines every shown mesh element in the 3D view.</summary>
        public void DrawMeshShell3d()
        {
            Graphics g = Graphics.FromImage(ViewRenderTargets.View3DBaseOr(F).Image);
            using (var pen = new Pen(Color.DarkOrange, 1f))
            {
                for (int k = 1; k <= ShellMesh.Number; k++)
                {
                    if (!MeshElementShown(k)) continue;
                    int n = ShellMesh.PointNumbers[k];
                    if (n < 2) continue;
                    var pts = new Point[n + 1];
                    bool ok = true;
                    for (int v = 1; v <= n && ok; v++)
                    {
                        int j = ShellMesh.JointNo[k, v];
                        ok = j > 0 && j < meshJointX3d.Length;
                        if (ok) pts[v - 1] = new Point(meshJointX3d[j], meshJointY3d[j]);
                    }
                    if (!ok) continue;
                    pts[n] = pts[0];
                    try { g.DrawLines(pen, pts); }
                    catch (OverflowException) { }
                    catch (ArgumentException) { }
                }
            }
            g.Dispose();
        }

        /// <summary>Outlines the mesh elements lying in the selected elevation plane.</summary>
        public void DrawMeshShellElev()
        {
            Graphics g = ElevVisualStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(F).Image);
            using (var pen = new Pen(Color.DarkOrange, 1f))
            {
                for (int k = 1; k <= ShellMesh.Number; k++)
                {
                    if (!MeshElementShown(k)) continue;
                    int n = ShellMesh.PointNumbers[k];
                    if (n < 2) continue;
                    var pts = new PointF[n + 1];
                    bool inPlane = true;
                    for (int v = 1; v <= n && inPlane; v++)
                    {
                        int j = ShellMesh.JointNo[k, v];
                        inPlane = j > 0 && j < meshJointXElev.Length && MeshJointOnElevation(j);
                        if (inPlane) pts[v - 1] = new PointF(meshJointXElev[j], meshJointYElev[j]);
                    }
                    if (!inPlane) continue;
                    pts[n] = pts[0];
                    g.DrawLines(pen, pts);
                }
            }
            g.Dispose();
        }

        /// <summary>Marks and numbers the mesh joints on the selected storey in the plan.</summary>
        public void DrawJointMesh2d()
        {
            Graphics g = GraphicDrawStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            for (int j = 1; j <= JointMesh.Number; j++)
            {
                if (!MeshJointOnStorey(j)) continue;
                DrawMeshJointLabel(g, j, GraphicCurveMath.PlanToScreenX(JointMesh.XReal[j]), GraphicCurveMath.PlanToScreenY(JointMesh.YReal[j]));
            }
            g.Dispose();
        }

        /// <summary>Marks and numbers every mesh joint in the 3D view.</summary>
        public void DrawJointMesh3d()
        {
            Graphics g = Graphics.FromImage(ViewRenderTargets.View3DBaseOr(F).Image);
            int n = Math.Min(JointMesh.Number, meshJointX3d.Length - 1);
            for (int j = 1; j <= n; j++)
                DrawMeshJointLabel(g, j, meshJointX3d[j], meshJointY3d[j]);
            g.Dispose();
        }

        /// <summary>Marks and numbers the mesh joints in the selected elevation plane.</summary>
        public void DrawJointMeshElev()
        {
            Graphics g = ElevVisualStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(F).Image);
            int n = Math.Min(JointMesh.Number, meshJointXElev.Length - 1);
            for (int j = 1; j <= n; j++)
            {
                if (!MeshJointOnElevation(j)) continue;
                DrawMeshJointLabel(g, j, meshJointXElev[j], meshJointYElev[j]);
            }
            g.Dispose();
        }

        /// <summary>A small dot at the joint with its mesh number beside it.</summary>
        private static void DrawMeshJointLabel(Graphics g, int j, float x, float y)
        {
            // Points far off screen are skipped; GDI+ throws for coordinates it cannot handle.
            if (Math.Abs(x) > 1000000f || Math.Abs(y) > 1000000f) return;
            using (var font = new Font("Tahoma", (float)Math.Max(6.0, Myglobals.TheFontSize), FontStyle.Regular, GraphicsUnit.Pixel))
            {
                g.FillEllipse(Brushes.DarkOrange, x - 2f, y - 2f, 4f, 4f);
                g.DrawString(j.ToString(), font, Brushes.DarkBlue, x + 3f, y + 3f);
            }
        }
    }
}
