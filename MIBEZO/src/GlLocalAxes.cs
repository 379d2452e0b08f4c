/*
 * Draws local-axis triads as arrows coloured red, green and blue for axes 1, 2 and 3. It covers
 * frames, cable midpoints, shell centres and joints, plus a live preview on selected joints while
 * their angles are being edited. Draw returns at once while the analysis diagram or the load
 * display is active. Otherwise it runs each drawer whose own toggle is on, inside one pushed
 * attribute block with lighting, texturing and depth testing off. Every drawer ends in
 * DrawAxisSegment, which takes model coordinates with Z as height, adds an arrowhead and maps to
 * OpenGL as (x, z, -y). Joint triads come from GlRestraints.BuildJointLocalTriad, fed either the
 * joint's stored angles or the angles held by JointLocalAxesPropsDisplay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADEREX.Analysis;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// OpenGL فریم‌های محلی خطوط (محور ۱ قرمز، ۲ سبز، ۳ آبی).
    /// </summary>
    internal static class GlLocalAxes
    {
        public static void Draw()
        {
            if (GlAnalysisDiagram.IsActive)
                return;
            if (GlLoads.IsActive)
                return;
            // The four toggles are independent of each other, and the frame toggle also controls
            // the cable axes.
            bool showFrame = Frame.Localaxis == 1;
            bool showShell = StructuralModelAnalysisBridge.GetShellLocalaxis() == 1;
            bool showJoint = Joint.Localaxis == 1;
            bool showPropsPreview = JointLocalAxesPropsDisplay.Active;
            if (!showFrame && !showShell && !showJoint && !showPropsPreview)
                return;

            // The pushed groups cover the stipple and width changes made by the preview drawer,
            // and finally restores them even when an exception is swallowed.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            try
            {
                // با فعال بودن GL_LIGHTING و بدون نورِ غیرصفر، محورها مشکی می‌شدند — نورپردازی موقت خاموش می‌شود.
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                // Depth testing and depth writes are off so the axes show through solid elements.
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glLineWidth(1.0f);

                if (showFrame)
                {
                    DrawFrameAxes();
                    DrawCableAxes();
                }
                if (showShell)
                    DrawShellAxes();
                if (showJoint)
                    DrawJointLocalAxes();
                if (showPropsPreview)
                    DrawJointPropsAxes();
            }
            catch { }
            finally
            {
                Gl.glPopAttrib();
            }
        }

        /// <summary>
        /// Frame axis end points come ready-made from the bridge for each axis number 1 to 3. Only
        /// frames that are allowed by the preview scope, have a visible type and have a visible
        /// flag of zero are drawn.
        /// </summary>
        private static void DrawFrameAxes()
        {
            int count = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= count; i++)
            {
                if (!GlPreviewScope.IsFrameAllowed(i))
                    continue;
                if (!GlAnalysisDiagram.IsFrameTypeVisible(i))
                    continue;
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0)
                    continue;

                DrawAxis(i, 1, 255, 0, 0);
                DrawAxis(i, 2, 0, 180, 0);
                DrawAxis(i, 3, 0, 0, 255);
            }
        }

        /// <summary>محورهای محلی کابل‌ها در وسط هر کابل.</summary>
        private static void DrawCableAxes()
        {
            // Any exception while reading the cable store ends cable drawing for the whole pass,
            // while a failing LocalFrame later skips only that one cable.
            List<CableDef> cables;
            try
            {
                if (!CableStore.Any())
                    return;
                cables = CableStore.All();
            }
            catch { return; }
            if (cables == null || cables.Count == 0)
                return;
            for (int i = 0; i < cables.Count; i++)
            {
                var c = cables[i];
                // Null entries and cables with an end joint number below 1 are skipped.
                if (c == null || c.JointI < 1 || c.JointJ < 1) continue;
                double[] pi = CableStore.JointXYZ(c.JointI);
                double[] pj = CableStore.JointXYZ(c.JointJ);
                double u, vv;
                double[] n1, n3;
                try
                {
                    CatenaryCable.LocalFrame(pi, pj, out u, out vv, out n1, out n3);
                }
                catch { continue; }
                if (n1 == null || n3 == null) continue;
                // Each triad sits at the straight-line midpoint between the cable's two end
                // joints.
                double mx = 0.5 * (pi[0] + pj[0]);
                double my = 0.5 * (pi[1] + pj[1]);
                double mz = 0.5 * (pi[2] + pj[2]);
                // Axes 1 and 2 take only the x and y parts of n1 and n3 and keep the midpoint's
                // height, so both arrows lie in the horizontal plane through the midpoint.
                DrawAxisSegment(mx, my, mz, mx + n1[0] * JointLocalAxesPropsDisplay.AxisLength, my + n1[1] * JointLocalAxesPropsDisplay.AxisLength, mz, 255, 0, 0);
                DrawAxisSegment(mx, my, mz, mx + n3[0] * JointLocalAxesPropsDisplay.AxisLength, my + n3[1] * JointLocalAxesPropsDisplay.AxisLength, mz, 0, 180, 0);
                DrawAxisSegment(mx, my, mz, mx, my, mz + JointLocalAxesPropsDisplay.AxisLength, 0, 0, 255);   // ۳: بردار واقعی Z جهانی (نه شبه-N2 از LocalFrame)
            }
        }

        private static void DrawAxis(int frameIndex, int axisIndex, byte r, byte g, byte b)
        {
            double x1 = StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, axisIndex);
            double y1 = StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, axisIndex);
            double z1 = StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, axisIndex);
            double x2 = StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, axisIndex);
            double y2 = StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, axisIndex);
            double z2 = StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, axisIndex);
            DrawAxisSegment(x1, y1, z1, x2, y2, z2, r, g, b);
        }

        /// <summary>خط با پیکان — مختصات مدل (Z ارتفاع)، سپس تبدیل به OpenGL.</summary>
        internal static void DrawAxisSegment(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            byte r, byte g, byte b)
        {
            // Segments shorter than 1e-9 draw nothing, which also avoids dividing by a near-zero
            // length below.
            double dx = x2 - x1;
            double dy = y2 - y1;
            double dz = z2 - z1;
            double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (len < 1e-9) return;

            double ux = dx / len, uy = dy / len, uz = dz / len;
            // Head length is 28% of the segment, capped at 0.12. For segments shorter than about
            // 0.071 that falls below 0.02 and is replaced by 40%, capped at 0.05. Examples: length
            // 0.45 gives head 0.12 and wing 0.054; length 0.05 gives 0.014, so head becomes 0.02
            // and wing 0.009.
            double head = Math.Min(0.12, len * 0.28);
            if (head < 0.02) head = Math.Min(len * 0.4, 0.05);
            double wing = head * 0.45;

            double px, py, pz;
            // p is the direction crossed with the model X axis, or with the Y axis when the
            // direction lies within about 26° of X (either sign). This keeps its length at least
            // about 0.43 before normalising.
            if (Math.Abs(ux) < 0.9) { px = 0; py = uz; pz = -uy; }
            else { px = -uz; py = 0; pz = ux; }
            double pl = Math.Sqrt(px * px + py * py + pz * pz);
            if (pl < 1e-12) return;
            px /= pl; py /= pl; pz /= pl;

            // w = u × p is perpendicular to both u and p, giving four barbs arranged in a cross
            // around the shaft.
            double wx = uy * pz - uz * py;
            double wy = uz * px - ux * pz;
            double wz = ux * py - uy * px;

            // The barbs end around this base point, which lies head back from the tip along the
            // shaft.
            double bx = x2 - ux * head;
            double by = y2 - uy * head;
            double bz = z2 - uz * head;

            Gl.glColor3ub(r, g, b);
            // Ten vertices form five GL_LINES pairs: the shaft, then one tip-to-barb pair for each
            // of +p, -p, +w and -w.
            Gl.glBegin(Gl.GL_LINES);
            Vertex(x1, y1, z1);
            Vertex(x2, y2, z2);
            Vertex(x2, y2, z2);
            Vertex(bx + px * wing, by + py * wing, bz + pz * wing);
            Vertex(x2, y2, z2);
            Vertex(bx - px * wing, by - py * wing, bz - pz * wing);
            Vertex(x2, y2, z2);
            Vertex(bx + wx * wing, by + wy * wing, bz + wz * wing);
            Vertex(x2, y2, z2);
            Vertex(bx - wx * wing, by - wy * wing, bz - wz * wing);
            Gl.glEnd();
        }

        /// <summary>
        /// Shells with fewer than three points are skipped. The triad is placed at the plain
        /// average of the shell's joint coordinates and drawn along the model's global X, Y and Z
        /// at a fixed length of 0.35.
        /// </summary>
        private static void DrawShellAxes()
        {
            int count = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= count; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                if (np < 3) continue;

                double cx = 0, cy = 0, cz = 0;
                for (int j = 1; j <= np; j++)
                {
                    int jt = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                    cx += StructuralModelAnalysisBridge.GetX(jt);
                    cy += StructuralModelAnalysisBridge.GetY(jt);
                    cz += StructuralModelAnalysisBridge.GetZ(jt);
                }
                cx /= np; cy /= np; cz /= np;

                const double len = 0.35;
                DrawAxisSegment(cx, cy, cz, cx + len, cy, cz, 255, 0, 0);
                DrawAxisSegment(cx, cy, cz, cx, cy + len, cz, 0, 180, 0);
                DrawAxisSegment(cx, cy, cz, cx, cy, cz + len, 0, 0, 255);
            }
        }

        /// <summary>
        /// Uses the stored undeformed joint coordinates. When the joint's axes mode is 0 the triad
        /// is built from zero angles; otherwise it uses the joint's stored X, Y and Z angles.
        /// </summary>
        private static void DrawJointLocalAxes()
        {
            int count = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= count; i++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(i) != 0) continue;

                double jx = StructuralModelAnalysisBridge.GetX(i);
                double jy = StructuralModelAnalysisBridge.GetY(i);
                double jz = StructuralModelAnalysisBridge.GetZ(i);
                if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(jx, jy, jz))
                    continue;
                int mode = StructuralModelAnalysisBridge.GetLocalAxesMode(i);
                double a = 0, b = 0, c = 0;
                if (mode != 0)
                {
                    a = StructuralModelAnalysisBridge.GetLocalAngleX(i);
                    b = StructuralModelAnalysisBridge.GetLocalAngleY(i);
                    c = StructuralModelAnalysisBridge.GetLocalAngleZ(i);
                }

                double a1x, a1y, a1z, a2x, a2y, a2z, a3x, a3y, a3z;
                GlRestraints.BuildJointLocalTriad(a, b, c,
                    out a1x, out a1y, out a1z, out a2x, out a2y, out a2z, out a3x, out a3y, out a3z);

                DrawAxisSegment(jx, jy, jz, jx + a1x * JointLocalAxesPropsDisplay.AxisLength, jy + a1y * JointLocalAxesPropsDisplay.AxisLength, jz + a1z * JointLocalAxesPropsDisplay.AxisLength, 255, 0, 0);
                DrawAxisSegment(jx, jy, jz, jx + a2x * JointLocalAxesPropsDisplay.AxisLength, jy + a2y * JointLocalAxesPropsDisplay.AxisLength, jz + a2z * JointLocalAxesPropsDisplay.AxisLength, 0, 180, 0);
                DrawAxisSegment(jx, jy, jz, jx + a3x * JointLocalAxesPropsDisplay.AxisLength, jy + a3y * JointLocalAxesPropsDisplay.AxisLength, jz + a3z * JointLocalAxesPropsDisplay.AxisLength, 0, 0, 255);
            }
        }

        /// <summary>
        /// پیش‌نمایش زندهٔ محورهای محلی گره هنگام تغییر زاویه‌های AngleX/Y/Z در پنجرهٔ
        /// مشخصات گره. فقط برای گره‌های انتخاب شده (Selected == 1) ترسیم می‌شود؛
        /// محورهای سراسری به‌صورت خط‌چین و محورهای محلی با خط ضخیم.
        /// </summary>
        private static void DrawJointPropsAxes()
        {
            double a1x, a1y, a1z, a2x, a2y, a2z, a3x, a3y, a3z;
            // The shared triad is used for joints without a per-joint override; joints that have
            // one use their own triad.
            JointLocalAxesPropsDisplay.GetPreviewTriad(out a1x, out a1y, out a1z, out a2x, out a2y, out a2z, out a3x, out a3y, out a3z);

            double axisLen = JointLocalAxesPropsDisplay.AxisLength;
            // Reference axes are drawn shorter than the local ones: 0.45 × 0.72 = 0.324.
            double axisLenSoft = axisLen * JointLocalAxesPropsDisplay.PreviewBaseLengthScale;
            float localWidth = JointLocalAxesPropsDisplay.PreviewLocalLineWidth;
            float baseWidth = JointLocalAxesPropsDisplay.PreviewBaseLineWidth;

            int count = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= count; i++)
            {
                // Only joints that are selected (value 1) and visible get a preview.
                if (StructuralModelAnalysisBridge.GetSelected(i) != 1) continue;
                if (StructuralModelAnalysisBridge.GetVisible(i) != 0) continue;

                double jx = StructuralModelAnalysisBridge.GetX(i);
                double jy = StructuralModelAnalysisBridge.GetY(i);
                double jz = StructuralModelAnalysisBridge.GetZ(i);
                if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(jx, jy, jz))
                    continue;

                // Each joint first gets thin, stippled, muted reference arrows along global X, Y
                // and Z. Stippling is switched off again before the local axes, so those draw
                // solid at the wider width.
                Gl.glEnable(Gl.GL_LINE_STIPPLE);
                Gl.glLineStipple(1, unchecked(0x00FF));
                Gl.glLineWidth(baseWidth);
                DrawAxisSegment(jx, jy, jz, jx + axisLenSoft, jy, jz, 160, 100, 100);
                DrawAxisSegment(jx, jy, jz, jx, jy + axisLenSoft, jz, 100, 150, 100);
                DrawAxisSegment(jx, jy, jz, jx, jy, jz + axisLenSoft, 100, 100, 170);
                Gl.glDisable(Gl.GL_LINE_STIPPLE);

                if (JointLocalAxesPropsDisplay.HasPerJointOverride(i))
                    JointLocalAxesPropsDisplay.GetPreviewTriadForJoint(i, out a1x, out a1y, out a1z, out a2x, out a2y, out a2z, out a3x, out a3y, out a3z);
                else
                    JointLocalAxesPropsDisplay.GetPreviewTriad(out a1x, out a1y, out a1z, out a2x, out a2y, out a2z, out a3x, out a3y, out a3z);

                Gl.glLineWidth(localWidth);
                DrawAxisSegment(jx, jy, jz, jx + a1x * axisLen, jy + a1y * axisLen, jz + a1z * axisLen, 255, 0, 0);
                DrawAxisSegment(jx, jy, jz, jx + a2x * axisLen, jy + a2y * axisLen, jz + a2z * axisLen, 0, 180, 0);
                DrawAxisSegment(jx, jy, jz, jx + a3x * axisLen, jy + a3y * axisLen, jz + a3z * axisLen, 0, 0, 255);
            }
            // The width is put back explicitly, and glPopAttrib in Draw also restores it.
            Gl.glLineWidth(1.0f);
        }

        private static void Vertex(double x, double y, double z)
        {
            // Model Z becomes OpenGL Y and model Y becomes negative OpenGL Z, the same mapping the
            // other display classes use.
            Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }
    }
}
