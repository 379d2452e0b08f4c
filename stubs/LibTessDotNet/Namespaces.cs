// Stand-in for the LibTessDotNet.Double and LibTessDotNet.Dual namespaces, which MIBEZO names
// only in using directives. Each namespace needs one type to exist; nothing uses them.
namespace LibTessDotNet.Double
{
    public static class DoubleNamespace
    {
    }
}

namespace LibTessDotNet.Dual
{
    public static class DualNamespace
    {
    }
}
