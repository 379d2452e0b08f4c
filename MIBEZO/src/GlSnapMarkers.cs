/*
 * Draws one small 2D marker at the screen position of a 3D snap point, with its shape picked from
 * the snap's type string and its colour from whether it is a geometry snap. Draw projects the
 * point to client pixels, switches to a pixel-space orthographic projection with depth testing
 * off, calls one glyph helper, and then puts the matrices and attributes back in its finally
 * block. The helpers only emit vertices, so they rely on Draw having already set up the matrices,
 * colour and line width.
 */
using System;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Screen-space glyphs for object snaps, chosen by the snap's legacy type name.
    /// </summary>
    internal static class GlSnapMarkers
    {
        /// <summary>
        /// Geometry-snap colour, drawn opaque; the plane colour below is used when geomSnap is
        /// false and is drawn at alpha 0.85.
        /// </summary>
        private const float SnapR = 0.95f, SnapG = 0.2f, SnapB = 0.15f;
        private const float PlaneR = 0.15f, PlaneG = 0.55f, PlaneB = 0.95f;
        /// <summary>
        /// Half-extents in pixels: a square spans 9 px per side, and a cross arm runs 5 px each way
        /// from the centre.
        /// </summary>
        private const float GlyphPx = 4.5f;
        private const float CrossPx = 5f;

        public static void Draw(
          double x, double y, double z,
          string legacyType, bool geomSnap)
        {
            float sx, sy;
            // A point that cannot be projected draws nothing and returns before any GL state is
            // changed.
            if (!GlPick.TryProjectDraderexToClient(x, y, z, out sx, out sy)) return;

            int[] vp = new int[4];
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
            float cw = vp[2], ch = vp[3];
            // A viewport narrower or shorter than 2 px is treated as having nothing visible to
            // draw into.
            if (cw < 2f || ch < 2f) return;

            // Moves the centre to the middle of a pixel so that whole-pixel offsets land line
            // vertices on pixel centres, e.g. 100.7 becomes 100.5.
            sx = (float)Math.Floor(sx) + 0.5f;
            sy = (float)Math.Floor(sy) + 0.5f;

            bool pushedAttrib = false;
            bool pushedProj = false;
            bool pushedModel = false;
            double[] savedProj = null;
            double[] savedMV = null;
            try
            {
                // The saved groups cover every enable, blend, depth, line width and matrix-mode
                // change made below, so glPopAttrib in finally undoes them.
                Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT | Gl.GL_TRANSFORM_BIT | Gl.GL_HINT_BIT);
                pushedAttrib = true;
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                int[] pd = new int[1];
                Gl.glGetIntegerv(Gl.GL_PROJECTION_STACK_DEPTH, pd);
                // The GL minimum for the projection stack is only 2 entries, so once it already
                // holds 2 the current matrix is copied to an array rather than pushed.
                if (pd[0] < 2) { Gl.glPushMatrix(); pushedProj = true; }
                else { savedProj = new double[16]; Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, savedProj); }
                Gl.glLoadIdentity();
                // Top is 0 and bottom is ch, so y grows downward in the same direction as client
                // coordinates.
                Gl.glOrtho(0, cw, ch, 0, -1, 1);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glGetIntegerv(Gl.GL_MODELVIEW_STACK_DEPTH, pd);
                // The modelview stack is only guaranteed 32 entries, so the same push-or-copy
                // choice is made against that limit.
                if (pd[0] < 32) { Gl.glPushMatrix(); pushedModel = true; }
                else { savedMV = new double[16]; Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, savedMV); }
                Gl.glLoadIdentity();
                // Markers draw over all geometry and leave the depth buffer unchanged.
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glDisable(Gl.GL_LINE_STIPPLE);
                Gl.glDisable(Gl.GL_LINE_SMOOTH);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glLineWidth(2.0f);

                if (geomSnap)
                    Gl.glColor4f(SnapR, SnapG, SnapB, 1f);
                else
                    Gl.glColor4f(PlaneR, PlaneG, PlaneB, 0.85f);

                // Matching is exact and case-sensitive, and some types share a glyph.
                switch (legacyType)
                {
                    case "GridIntersections":
                        DrawGridCross(sx, sy, CrossPx);
                        break;
                    case "EndPoints":
                    case "Joints":
                        DrawSquare(sx, sy, GlyphPx);
                        break;
                    case "LineEndsandMidpoints":
                        DrawTriangle(sx, sy, GlyphPx);
                        break;
                    case "LinesandFrames":
                    case "Edges":
                        DrawCrossedTriangles(sx, sy, CrossPx);
                        break;
                    case "Intersections":
                        DrawIntersectionX(sx, sy, CrossPx);
                        break;
                    case "Prallels":
                        DrawPlanCross(sx, sy, CrossPx);
                        break;
                    case "WorkPlane":
                        DrawWorkPlaneCross(sx, sy, CrossPx);
                        break;
                    // An unrecognised type still gets a marker: a square for geometry snaps and a
                    // thin cross otherwise.
                    default:
                        if (geomSnap) DrawSquare(sx, sy, GlyphPx);
                        else DrawWorkPlaneCross(sx, sy, CrossPx);
                        break;
                }
            }
            finally
            {
                // Modelview is restored first, then projection, and the mode is switched back so
                // that modelview is active on exit.
                if (pushedModel) { Gl.glMatrixMode(Gl.GL_MODELVIEW); Gl.glPopMatrix(); }
                else if (savedMV != null) { Gl.glMatrixMode(Gl.GL_MODELVIEW); Gl.glLoadMatrixd(savedMV); }
                if (pushedProj) { Gl.glMatrixMode(Gl.GL_PROJECTION); Gl.glPopMatrix(); Gl.glMatrixMode(Gl.GL_MODELVIEW); }
                else if (savedProj != null) { Gl.glMatrixMode(Gl.GL_PROJECTION); Gl.glLoadMatrixd(savedProj); Gl.glMatrixMode(Gl.GL_MODELVIEW); }
                // After the pop, depth writes and the depth test are forced on regardless of their
                // state before the call.
                Gl.glDepthMask(Gl.GL_TRUE);
                if (pushedAttrib) Gl.glPopAttrib();
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        private static void DrawSquare(float sx, float sy, float s)
        {
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex2f(sx - s, sy - s);
            Gl.glVertex2f(sx + s, sy - s);
            Gl.glVertex2f(sx + s, sy + s);
            Gl.glVertex2f(sx - s, sy + s);
            Gl.glEnd();
        }

        /// <summary>
        /// The base is at sy + s, which is lower on screen, so the triangle points upward.
        /// </summary>
        private static void DrawTriangle(float sx, float sy, float s)
        {
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex2f(sx - s, sy + s);
            Gl.glVertex2f(sx + s, sy + s);
            Gl.glVertex2f(sx, sy - s);
            Gl.glEnd();
        }

        private static void DrawGridCross(float sx, float sy, float s)
        {
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex2f(sx - s, sy); Gl.glVertex2f(sx + s, sy);
            Gl.glVertex2f(sx, sy - s); Gl.glVertex2f(sx, sy + s);
            Gl.glEnd();
        }

        /// <summary>
        /// Two horizontal edges and two diagonals through the centre form an hourglass of two
        /// triangles meeting tip to tip.
        /// </summary>
        private static void DrawCrossedTriangles(float sx, float sy, float s)
        {
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex2f(sx - s, sy + s);
            Gl.glVertex2f(sx + s, sy + s);
            Gl.glVertex2f(sx - s, sy - s);
            Gl.glVertex2f(sx + s, sy - s);
            Gl.glVertex2f(sx + s, sy + s);
            Gl.glVertex2f(sx - s, sy - s);
            Gl.glVertex2f(sx - s, sy + s);
            Gl.glVertex2f(sx + s, sy - s);
            Gl.glEnd();
        }

        private static void DrawIntersectionX(float sx, float sy, float s)
        {
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex2f(sx - s, sy - s); Gl.glVertex2f(sx + s, sy + s);
            Gl.glVertex2f(sx - s, sy + s); Gl.glVertex2f(sx + s, sy - s);
            Gl.glEnd();
        }

        private static void DrawPlanCross(float sx, float sy, float s)
        {
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex2f(sx - s, sy); Gl.glVertex2f(sx + s, sy);
            Gl.glVertex2f(sx, sy - s); Gl.glVertex2f(sx, sy + s);
            Gl.glEnd();
        }

        /// <summary>Plan cross drawn with a thinner line for work-plane snaps.</summary>
        private static void DrawWorkPlaneCross(float sx, float sy, float s)
        {
            // The width goes back to 2.0, the value Draw sets, so any drawing that follows is
            // unaffected.
            Gl.glLineWidth(1.2f);
            DrawPlanCross(sx, sy, s);
            Gl.glLineWidth(2.0f);
        }
    }
}
