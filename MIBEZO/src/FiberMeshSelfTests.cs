/*
 * Exposes three meshing self-checks as static methods, each forwarding to meshclass and returning
 * its pass flag and detail text.
 */
namespace MIBEZO
{
    // Test-only surface for the meshing core.
    public static class FiberMeshSelfTests
    {
        public static bool ReEntrantLCorners(out string detail)
        { return meshclass.SelfTestReEntrantLCorners(out detail); }
        public static bool InsetCore(out string detail)
        { return meshclass.SelfTestInsetCore(out detail); }
        public static bool EdgeCover(out string detail)
        { return meshclass.SelfTestEdgeCover(out detail); }
    }
}
