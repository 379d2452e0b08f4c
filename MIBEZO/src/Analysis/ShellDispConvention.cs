/*
 * Converts shell and joint rotation results to their displayed values. Every method returns its
 * rotation inputs unchanged and does not use the joint number, so the analysis and mesh variants
 * give identical results.
 */
namespace MIBEZO.Analysis
{
    /// <summary>
    /// Rotation display convention for shell and joint results; values are passed through unchanged.
    /// </summary>
    public static class ShellDispConvention
    {
        /// <summary>
        /// The sign factor is 1, and none of the methods below multiply by it.
        /// </summary>
        public const int EtabsPlateDisplaySign = 1;

        /// <summary>
        /// The discard keeps the joint parameter referenced without using it; the packed value is
        /// returned as given.
        /// </summary>
        public static double DisplayRx(int analysisJoint1Based, double rxPacked)
        {
            _ = analysisJoint1Based;
            return rxPacked;
        }

        public static double DisplayRy(int analysisJoint1Based, double ryPacked)
        {
            _ = analysisJoint1Based;
            return ryPacked;
        }

        public static double DisplayRz(int analysisJoint1Based, double rzPacked)
        {
            _ = analysisJoint1Based;
            return rzPacked;
        }

        /// <summary>
        /// Copies all three components in one call; the joint number is never read.
        /// </summary>
        public static void DisplayRxyz(
            int analysisJoint1Based,
            double rx,
            double ry,
            double rz,
            out double rxE,
            out double ryE,
            out double rzE)
        {
            rxE = rx;
            ryE = ry;
            rzE = rz;
        }

        public static double DisplayRxMesh(int meshJoint1Based, double rxPacked)
        {
            _ = meshJoint1Based;
            return rxPacked;
        }

        public static double DisplayRyMesh(int meshJoint1Based, double ryPacked)
        {
            _ = meshJoint1Based;
            return ryPacked;
        }

        public static void DisplayRxyzMesh(
            int meshJoint1Based,
            double rx,
            double ry,
            double rz,
            out double rxE,
            out double ryE,
            out double rzE)
        {
            rxE = rx;
            ryE = ry;
            rzE = rz;
        }
    }
}
