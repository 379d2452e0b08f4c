using System;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// Elementary linear combination of result vectors: dest = sum(factor_i * source_i).
    /// Multiplication and addition only; the factor enters unchanged, also when negative.
    /// </summary>
    public static class FrameLinearCombination
    {
        /// <summary>Single term of a combination: factor * value.</summary>
        public static double Term(double factor, double value)
        {
            return factor * value;
        }

        /// <summary>
        /// Applica dest = sum(factor_i * source_i) in dest. Ogni source deve avere
        /// la stessa lunghezza di dest; factors[i] moltiplica sources[i].
        /// </summary>
        public static void Combine(double[] dest, double[][] sources, double[] factors)
        {
            if (dest == null) throw new ArgumentNullException("dest");
            if (sources == null) throw new ArgumentNullException("sources");
            if (factors == null) throw new ArgumentNullException("factors");
            if (sources.Length != factors.Length)
                throw new ArgumentException("Source count must match factor count.");

            // Zeroing must come before accumulation, because the loop below only adds into dest.
            for (int d = 0; d < dest.Length; d++) dest[d] = 0.0;
            for (int s = 0; s < sources.Length; s++)
            {
                double[] src = sources[s];
                if (src == null || src.Length != dest.Length)
                    throw new ArgumentException("Each source must match dest length.");
                double f = factors[s];
                for (int d = 0; d < dest.Length; d++) dest[d] += f * src[d];
            }
        }

        /// <summary>
        /// Max absolute difference between two vectors (0.0 if equal).
        /// </summary>
        public static double MaxAbsDiff(double[] a, double[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
                throw new ArgumentException("Vectors must be the same length.");
            double m = 0.0;
            for (int i = 0; i < a.Length; i++)
            {
                double edg = Math.Abs(a[i] - b[i]);
                if (edg > m) m = edg;
            }
            return m;
        }
    }
}
