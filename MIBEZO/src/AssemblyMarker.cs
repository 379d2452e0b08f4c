/*
 * Declares an empty internal class with no members in the MIBEZO namespace.
 */
namespace MIBEZO
{
    internal class AssemblyMarker
    {
    }
}
