// Stand-in for the ShadowEngine.Structure namespace, which MIBEZO names only in a using alias
// (ST = ShadowEngine.Structure). The namespace needs one type to exist; nothing uses it.
namespace ShadowEngine.Structure
{
    public static class StructureNamespace
    {
    }
}
