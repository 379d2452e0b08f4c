// Stand-in for ShadowEngine.OpenGL.OpenGLControl (ShadowEngine library). There is no OpenGL
// here: OpenGLInit creates no device or rendering context, leaves the handle as it is, reports
// why and returns false, so callers take their "no GL" path. The handle fields stay zero.
using System.Windows.Forms;

namespace ShadowEngine.OpenGL
{
    public class OpenGLControl : UserControl
    {
        // Device and rendering context of the shared GL context. Nothing creates them here, so
        // they stay zero (callers read them by reflection and take zero as "no context").
#pragma warning disable CS0169
        private static uint m_hDC;
        private static uint m_hRC;
#pragma warning restore CS0169

        public static bool OpenGLInit(ref uint handle, int width, int height, ref string error)
        {
            error = "OpenGL is not available: no rendering context was created.";
            return false;
        }

        // Sets the default GL state of a fresh context; without a context there is none to set.
        public static void SetOpenGL()
        {
        }
    }
}
