/*
 * Captures the selected model geometry as line segments relative to a base point, then redraws
 * them offset by a drag delta, so a move can be previewed without changing the model. Capture
 * clears the shared static segment list and fills it from frames, shells, architectural walls,
 * stairs and railings in that order, stopping once the list reaches MaxSegs. DrawOpenGl only reads
 * the list, so the same segments are redrawn on each call until Capture or Clear runs again;
 * before any capture it draws nothing.
 */
using System.Collections.Generic;
using Tao.OpenGl;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Lightweight world-space preview while dragging a structural move.
    /// </summary>
    internal static class StructuralMovePreview
    {
        /// <summary>
        /// The cap is shared by all categories, and they are captured in a fixed order, so a large
        /// frame selection can fill the list and leave later shells, walls, stairs or railings out
        /// of the preview.
        /// </summary>
        private const int MaxSegs = 5000;
        /// <summary>
        /// Endpoints are stored minus the base point given to Capture, so DrawOpenGl only has to
        /// add base plus delta.
        /// </summary>
        private static readonly List<Seg> Segs = new List<Seg>();

        private struct Seg
        {
            public double X1, Y1, Z1, X2, Y2, Z2;
        }

        public static bool HasGeometry => Segs.Count > 0;

        public static void Clear() => Segs.Clear();

        public static void Capture(double baseX, double baseY, double baseZ)
        {
            Clear();
            CaptureFrames(baseX, baseY, baseZ);
            CaptureShells(baseX, baseY, baseZ);
            CaptureArchWalls(baseX, baseY, baseZ);
            CaptureStairs(baseX, baseY, baseZ);
            CaptureRailings(baseX, baseY, baseZ);
        }

        /// <summary>
        /// Draws every captured segment shifted by base + (dx, dy, dz) and maps model axes to
        /// OpenGL as (x, z, -y), so model Z is drawn as up. Example: with base (10, 0, 0), stored
        /// start (0, 2, 3) and delta (5, 0, 0), the vertex goes to (15, 3, -2).
        /// </summary>
        public static void DrawOpenGl(double dx, double dy, double dz, double baseX, double baseY, double baseZ)
        {
            if (Segs.Count == 0)
                return;
            double ox = baseX + dx;
            double oy = baseY + dy;
            double oz = baseZ + dz;

            // Saves the enable, line, colour-buffer and depth state so that the lighting, texture,
            // blend and line-width changes below are undone by glPopAttrib in the finally block,
            // even if drawing throws.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_LINE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            try
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glLineWidth(2f);
                Gl.glColor4f(0f, 0.85f, 0.95f, 0.95f);
                Gl.glBegin(Gl.GL_LINES);
                for (int i = 0; i < Segs.Count; i++)
                {
                    var s = Segs[i];
                    Gl.glVertex3f((float)(ox + s.X1), (float)(oz + s.Z1), (float)(-(oy + s.Y1)));
                    Gl.glVertex3f((float)(ox + s.X2), (float)(oz + s.Z2), (float)(-(oy + s.Y2)));
                }
                Gl.glEnd();
            }
            finally
            {
                Gl.glPopAttrib();
            }
        }

        private static void CaptureFrames(double bx, double by, double bz)
        {
            int n = StructuralModelAnalysisBridge.GetFrameCount();
            // Entities are numbered from 1; only frames with Selected equal to 1 and Visible equal
            // to 0 are captured, each as one segment between its two joints.
            for (int i = 1; i <= n && Segs.Count < MaxSegs; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1)
                    continue;
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0)
                    continue;
                int n1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int n2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                AddSeg(bx, by, bz,
                    StructuralModelAnalysisBridge.GetX(n1), StructuralModelAnalysisBridge.GetY(n1), StructuralModelAnalysisBridge.GetZ(n1),
                    StructuralModelAnalysisBridge.GetX(n2), StructuralModelAnalysisBridge.GetY(n2), StructuralModelAnalysisBridge.GetZ(n2));
            }
        }

        private static void CaptureShells(double bx, double by, double bz)
        {
            int n = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= n && Segs.Count < MaxSegs; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(i) != 1)
                    continue;
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0)
                    continue;
                int pts = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                if (pts < 2)
                    continue;
                // Walks the outline as a closed loop in which the last joint pairs back with joint
                // 1, so a shell with pts joints adds pts segments.
                for (int j = 1; j <= pts && Segs.Count < MaxSegs; j++)
                {
                    int a = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                    int b = StructuralModelAnalysisBridge.GetShellJointNo(i, j == pts ? 1 : j + 1);
                    AddSeg(bx, by, bz,
                        StructuralModelAnalysisBridge.GetX(a), StructuralModelAnalysisBridge.GetY(a), StructuralModelAnalysisBridge.GetZ(a),
                        StructuralModelAnalysisBridge.GetX(b), StructuralModelAnalysisBridge.GetY(b), StructuralModelAnalysisBridge.GetZ(b));
                }
            }
        }

        private static void CaptureArchWalls(double bx, double by, double bz)
        {
            for (int i = 1; i <= ShellArch.Number && Segs.Count < MaxSegs; i++)
            {
                // A missing or null wall is skipped and the loop continues.
                if (!ShellArchStoreAccess.TryGetShellArch(i, out var s) || s == null) continue;
                if (s.Selected != 1 || s.Visible != 0) continue;
                int pts = s.PointNumbers;
                if (pts < 2) continue;
                for (int k = 1; k <= pts && Segs.Count < MaxSegs; k++)
                {
                    int nj = k == pts ? 1 : k + 1;
                    AddSeg(bx, by, bz,
                        s.PointXReal[k], s.PointYReal[k], s.PointZReal[k],
                        s.PointXReal[nj], s.PointYReal[nj], s.PointZReal[nj]);
                }
                // Walls with four or more points also get lines from point 1 to 4 and from 2 to 3,
                // in addition to the closed outline.
                if (pts >= 4)
                {
                    AddSeg(bx, by, bz,
                        s.PointXReal[1], s.PointYReal[1], s.PointZReal[1],
                        s.PointXReal[4], s.PointYReal[4], s.PointZReal[4]);
                    AddSeg(bx, by, bz,
                        s.PointXReal[2], s.PointYReal[2], s.PointZReal[2],
                        s.PointXReal[3], s.PointYReal[3], s.PointZReal[3]);
                }
            }
        }

        private static void CaptureStairs(double bx, double by, double bz)
        {
            for (int i = 1; i <= Stair.Number && Segs.Count < MaxSegs; i++)
            {
                if (!StairStoreAccess.TryGetStair(i, out var s) || s == null) continue;
                // Stairs are filtered on selection only; Visible is not checked here as it is for
                // the other categories.
                if (s.Selected != 1) continue;
                // Recomputes the stair's derived points before reading them; a failure is
                // swallowed, so the preview uses whatever points the stair already holds.
                try { AmsDraw.CalculatStairPoints(i); } catch { }
                int pts = s.PointNumbers;
                if (pts < 2) continue;
                // Each j below pts reads four corners at subscripts 1 to 4 and adds them as a
                // closed quad, four segments per step.
                for (int j = 1; j < pts && Segs.Count < MaxSegs; j++)
                {
                    double x1 = s.PointX3dsubR[j, 1], y1 = s.PointY3dsubR[j, 1], z1 = s.PointZ3dsubR[j, 1];
                    double x2 = s.PointX3dsubR[j, 2], y2 = s.PointY3dsubR[j, 2], z2 = s.PointZ3dsubR[j, 2];
                    double x3 = s.PointX3dsubR[j, 3], y3 = s.PointY3dsubR[j, 3], z3 = s.PointZ3dsubR[j, 3];
                    double x4 = s.PointX3dsubR[j, 4], y4 = s.PointY3dsubR[j, 4], z4 = s.PointZ3dsubR[j, 4];
                    AddQuad(bx, by, bz, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4);
                }
            }
        }

        private static void CaptureRailings(double bx, double by, double bz)
        {
            for (int i = 1; i <= Railing.Number && Segs.Count < MaxSegs; i++)
            {
                if (!RailingStoreAccess.TryGet(i, out var s) || s == null) continue;
                if (s.Selected != 1 || s.Visible != 0) continue;
                int pts = s.PointNumbers;
                if (pts < 2) continue;
                // A Height of 0.1 or less is replaced by 1.0, so the rail top stays visibly above
                // the base line.
                double h = s.Height > 0.1 ? s.Height : 1.0;
                // Adds the bottom and top polylines, then a vertical post at every point. Example:
                // 3 points give 2 bottom, 2 top and 3 post segments, 7 in all.
                for (int j = 1; j < pts && Segs.Count < MaxSegs; j++)
                {
                    AddSeg(bx, by, bz,
                        s.PointX[j], s.PointY[j], s.PointZ[j],
                        s.PointX[j + 1], s.PointY[j + 1], s.PointZ[j + 1]);
                    AddSeg(bx, by, bz,
                        s.PointX[j], s.PointY[j], s.PointZ[j] + h,
                        s.PointX[j + 1], s.PointY[j + 1], s.PointZ[j + 1] + h);
                }
                for (int j = 1; j <= pts && Segs.Count < MaxSegs; j++)
                {
                    AddSeg(bx, by, bz,
                        s.PointX[j], s.PointY[j], s.PointZ[j],
                        s.PointX[j], s.PointY[j], s.PointZ[j] + h);
                }
            }
        }

        /// <summary>
        /// Outlines the four corners in the order 1-2-3-4-1.
        /// </summary>
        private static void AddQuad(double bx, double by, double bz,
            double x1, double y1, double z1, double x2, double y2, double z2,
            double x3, double y3, double z3, double x4, double y4, double z4)
        {
            AddSeg(bx, by, bz, x1, y1, z1, x2, y2, z2);
            AddSeg(bx, by, bz, x2, y2, z2, x3, y3, z3);
            AddSeg(bx, by, bz, x3, y3, z3, x4, y4, z4);
            AddSeg(bx, by, bz, x4, y4, z4, x1, y1, z1);
        }

        private static void AddSeg(double bx, double by, double bz,
            double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // The cap is checked again here because multi-segment callers such as AddQuad and the
            // railing loops can reach it partway through.
            if (Segs.Count >= MaxSegs)
                return;
            Segs.Add(new Seg
            {
                X1 = x1 - bx, Y1 = y1 - by, Z1 = z1 - bz,
                X2 = x2 - bx, Y2 = y2 - by, Z2 = z2 - bz
            });
        }
    }
}
