// Stand-in for ShadowEngine.OpenGL.Lighting (ShadowEngine library). It would set up the GL
// lights of the current context; there is no context here, so it has nothing to set.
namespace ShadowEngine.OpenGL
{
    public class Lighting
    {
        public static void SetupLighting()
        {
        }
    }
}
