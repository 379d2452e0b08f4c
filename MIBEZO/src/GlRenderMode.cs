namespace MIBEZO
{
    /// <summary>
    /// How the OpenGL 3D view draws the model: Classic draws element by element, Enhanced from the
    /// cached architectural meshes. The value matches Myglobals.View3dGlRenderMode (1 = Enhanced).
    /// </summary>
    public enum GlRenderMode
    {
        Classic = 0,
        Enhanced = 1
    }
}
