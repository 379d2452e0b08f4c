/*
 * Draws the snap markers of every drawing and editing tool in one overlay pass, but only when at
 * least one tool reports something to show. HasAny is a cheap gate built from each tool's hover,
 * draw-mode and editing flags. Draw then sets overlay state (no depth, no lighting or texturing,
 * alpha blending) and calls each tool's marker routine in a fixed order. The depth test is left
 * enabled when it finishes.
 */
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Draws the snap markers of all active drawing and editing tools.
    /// </summary>
    internal static class GlSnapOverlay
    {
        public static void Draw()
        {
            // Returns before any GL state is pushed when no tool has a marker pending.
            if (!HasAny()) return;
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            try
            {
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                // Each tool is wrapped in its own try/catch, so an exception in one tool skips
                // only that tool's markers and the rest still draw.
                try { GlCopyPaste.DrawSnapMarkers(); } catch { }
                try { GlElementMove.DrawSnapMarkers(); } catch { }
                try { GlFrameDraw.DrawSnapMarkers(); } catch { }
                try { GlLinkDraw.DrawSnapMarkers(); } catch { }
                try { GlCableDraw.DrawSnapMarkers(); } catch { }
                try { GlPointPick.DrawSnapMarkers(); } catch { }
                try { GlPileFoundationDraw.DrawSnapMarkers(); } catch { }
                try { GlShearWallDraw.DrawSnapMarkers(); } catch { }
                try { GlShellDraw.DrawSnapMarkers(); } catch { }
                try { GlStairDraw.DrawSnapMarkers(); } catch { }
                try { GlRailingDraw.DrawSnapMarkers(); } catch { }
                try { GlStairPathGrip.DrawSnapMarkers(); } catch { }
                try { GlRailingPathGrip.DrawSnapMarkers(); } catch { }
                try { GlRoofDraw.DrawSnapMarkers(); } catch { }
                try { GlArchWallDraw.DrawSnapMarkers(); } catch { }
            }
            finally
            {
                // After the pop, depth writes and the depth test are forced on whatever their
                // earlier state was.
                Gl.glPopAttrib();
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        /// <summary>
        /// Most drawing tools count only while their draw mode is on and they have a hover, but
        /// some need no draw-mode check and some are also accepted for other flags.
        /// </summary>
        private static bool HasAny()
        {
            if (GlCopyPaste.HasHover) return true;
            if (GlElementMove.HasHover) return true;
            if (GlArchWallDraw.IsDrawMode && GlArchWallBaseGrip.IsDrawSegmentActive) return true;
            if (GlArchWallDraw.IsDrawMode && GlArchWallBaseGrip.IsDrawPlaneGuidesActive) return true;
            if (GlFrameDraw.IsDrawMode && GlFrameDraw.HasHover) return true;
            if (GlLinkDraw.IsDrawMode && GlLinkDraw.HasHover) return true;
            if (GlCableDraw.IsDrawMode && GlCableDraw.HasHover) return true;
            if (GlPointPick.HasHover) return true;
            if (GlPileFoundationDraw.IsDrawMode && GlPileFoundationDraw.HasHover) return true;
            if (GlShearWallDraw.IsDrawMode && GlShearWallDraw.HasHover) return true;
            if (GlArchWallDraw.IsDrawMode && GlArchWallDraw.HasHover) return true;
            // Roof, shell, stair and railing tools also count when Myglobals.drowclick equals 1,
            // even with no hover.
            if (GlRoofDraw.IsDrawMode &&
                (GlRoofDraw.HasHover || Myglobals.drowclick == 1 || GlArchWallBaseGrip.IsDrawPlaneGuidesActive)) return true;
            if (GlShellDraw.IsDrawMode && (GlShellDraw.HasHover || Myglobals.drowclick == 1)) return true;
            if (GlStairDraw.IsDrawMode && (GlStairDraw.HasHover || Myglobals.drowclick == 1)) return true;
            if (GlRailingDraw.IsDrawMode && (GlRailingDraw.HasHover || Myglobals.drowclick == 1)) return true;
            // Path grips count for as long as they are editing, with no draw-mode check.
            if (GlStairPathGrip.IsEditing) return true;
            if (GlRailingPathGrip.IsEditing) return true;
            return false;
        }
    }
}
