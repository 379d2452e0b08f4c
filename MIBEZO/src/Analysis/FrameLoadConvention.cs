namespace MIBEZO.Analysis
{
    /// <summary>
    /// Conversion of frame load distances between the stored model and the solver.
    /// Both use the same convention, so every conversion returns its input unchanged.
    /// </summary>
    public static class FrameLoadConvention
    {
        /// <summary>Conversion store -&gt; solver for a scalar distance (unchanged).</summary>
        public static double StoreToSolverDistance(double distFromGeometryI)
        {
            return distFromGeometryI;
        }

        /// <summary>Conversion solver -&gt; store for a scalar distance (unchanged).</summary>
        public static double SolverToStoreDistance(double distFromSolverI)
        {
            return distFromSolverI;
        }

        /// <summary>
        /// Mapping of the 4 distances + 4 values of a distributed load to the solver;
        /// distances and values are passed through unchanged.
        /// </summary>
        public static void MapDistributedToSolver(double d1, double d2, double d3, double d4,
                                                  double v1, double v2, double v3, double v4,
                                                  out double sd1, out double sd2, out double sd3, out double sd4,
                                                  out double sv1, out double sv2, out double sv3, out double sv4)
        {
            sd1 = d1;
            sd2 = d2;
            sd3 = d3;
            sd4 = d4;
            sv1 = v1;
            sv2 = v2;
            sv3 = v3;
            sv4 = v4;
        }
    }
}
