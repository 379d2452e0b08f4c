using System.Collections.Generic;

namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        /// <summary>
        /// State of the straight-skeleton candidate search: the outline (n corners px/py at baseZ)
        /// and the best candidate roof found so far with its coverage score (-1 before any).
        /// </summary>
        private struct SkeletonSearch
        {
            public int n;
            public double baseZ;
            public double[] px;
            public double[] py;
            public List<Face> best;
            public double bestScore;
        }

        /// <summary>
        /// State of the candidate comparison in ckg: the outline (n corners px/py) and its area
        /// poly, and the best candidate so far with its score.
        /// </summary>
        private struct azy
        {
            public double poly;
            public double bestScore;
            public double[] px;
            public double[] py;
            public int n;
            public List<Face> best;
        }
    }
}
