namespace MIBEZO
{
    /// <summary>
    /// Per-face image transform of the 3D GDI renderer. DROWcls.Render3d creates one per frame;
    /// no member of it is read yet.
    /// </summary>
    public class TransformImage
    {
    }
}
