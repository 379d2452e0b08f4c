using System;
using MIBEZO.Core.Model;
using ShadowEngine;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Pass 1 (world AMS coordinates): each link is a straight segment between its two joints.
    /// In deformed display, endpoints use the same joint displacement mapping as frames/cables.
    /// </summary>
    internal static class LinkElementGl
    {
        /// <summary>
        /// Links are drawn as two batches so selected links are drawn after, and so over,
        /// unselected ones.
        /// </summary>
        public static void Draw(Vector3 screenPos)
        {
            if (LinkElementStoreAccess.Count <= 0) return;

            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glPushMatrix();
            Gl.glTranslatef(screenPos.X, screenPos.Y, screenPos.Z);

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glLineWidth(2.5f);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(2, unchecked(0x00FF));

            bool diagramWires = Myglobals.DrawDiagram == 3;

            // Pass A: dotted dark-magenta stroke for unselected links.
            Gl.glColor3f(0.55f, 0.0f, 0.55f);
            Gl.glBegin(Gl.GL_LINES);
            DrawPass(selected: false);
            Gl.glEnd();

            // Stipple ends before pass B, so selected links are always solid; in diagram mode they
            // keep pass A's colour and width.
            Gl.glDisable(Gl.GL_LINE_STIPPLE);

            // Pass B: solid stroke for selected links; bright magenta and wider unless in diagram mode.
            if (!diagramWires)
            {
                Gl.glColor3f(1.0f, 0.15f, 0.85f);
                Gl.glLineWidth(3.0f);
            }
            Gl.glBegin(Gl.GL_LINES);
            DrawPass(selected: true);
            Gl.glEnd();

            Gl.glPopMatrix();
            Gl.glPopAttrib();
        }

        private static void DrawPass(bool selected)
        {
            int n = LinkElementStoreAccess.Count;
            int jointCount = StructuralModelAnalysisBridge.GetJointCount();

            for (int i = 1; i <= n; i++)
            {
                // Link indices are 1-based; only links whose Visible equals 0 are drawn.
                if (!LinkElementStoreAccess.TryGet(i, out Classes.StructuralLinkElement e)
                    || e == null || e.Visible != 0) continue;
                if ((e.Selected == 1) != selected) continue;

                int ji = e.JointI;
                int jj = e.JointJ;
                // Links with out-of-range or identical end joints are skipped rather than drawn as
                // a point or invalid read.
                if (ji < 1 || jj < 1 || ji > jointCount || jj > jointCount || ji == jj) continue;

                // Both ends use display positions, so links follow joint displacement when
                // deformed display is on.
                bool deformed = CableUi.IsDeformedDisplay();

                CableUi.JointDisplayXYZ(ji, deformed, out double xi, out double yi, out double zi);
                CableUi.JointDisplayXYZ(jj, deformed, out double xj, out double yj, out double zj);

                // Same GL mapping as frames/cables (x, z, -y).
                Gl.glVertex3f((float)xi, (float)zi, -(float)yi);
                Gl.glVertex3f((float)xj, (float)zj, -(float)yj);
            }
        }
    }
}
