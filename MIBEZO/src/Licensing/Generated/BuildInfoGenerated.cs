/*
 * Holds the build date as a compile-time string constant.
 */
namespace MIBEZO.Licensing.Generated
{
    internal static class BuildInfoGenerated
    {
        public const string BuildDateUtc = "2026-11-18";
    }
}
