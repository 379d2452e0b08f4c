using System;

namespace MIBEZO
{
    /// <summary>
    /// Stirrup fabrication length: closed perimeter from point coordinates plus a hook allowance.
    /// </summary>
    public static class BeamStirrupFabrication
    {
        /// <summary>
        /// Bend radius r = max(6·Db, 50 mm); adds 2·r to the closed perimeter.
        /// </summary>
        public static double HookAllowanceM(int diameterMm)
        {
            // A non-positive diameter falls back to 8 mm. Example: 10 mm gives r = max(0.060,
            // 0.050) = 0.060 and an allowance of 0.120 m; 8 mm gives 0.050 and 0.100 m.
            double db = diameterMm > 0 ? diameterMm / 1000.0 : 0.008;
            double r = Math.Max(6.0 * db, 0.050);
            return 2.0 * r;
        }

        /// <summary>
        /// Sum of segment lengths between consecutive points (Y,Z), closing from the last point
        /// back to the first, plus the hook allowance.
        /// </summary>
        public static double FabricationLengthFromYzM(double[] pointY, double[] pointZ, int pointCount, int diameterMm)
        {
            // Point arrays are 1-based; fewer than two points give 0, not just the hook allowance.
            if (pointY == null || pointZ == null || pointCount < 2)
                return 0.0;

            double sum = 0.0;
            for (int i = 1; i <= pointCount; i++)
            {
                // The last point wraps to point 1 to close the loop; e.g. a 0.3 x 0.5 m rectangle
                // gives 1.6 m plus the hook.
                int j = i < pointCount ? i + 1 : 1;
                // If the arrays are shorter than pointCount the sum stops early, which also drops
                // the closing segment.
                if (j >= pointY.Length || j >= pointZ.Length || i >= pointY.Length || i >= pointZ.Length)
                    break;
                double dy = pointY[j] - pointY[i];
                double dz = pointZ[j] - pointZ[i];
                sum += Math.Sqrt(dy * dy + dz * dz);
            }

            sum += HookAllowanceM(diameterMm);
            // Rounded to 3 decimals, i.e. the nearest millimetre.
            return Math.Round(sum, 3);
        }

        /// <summary>
        /// Clamps a stirrup multiplier to at least 1.
        /// </summary>
        public static int ClampMultiplier(int value)
        {
            return value < 1 ? 1 : value;
        }
    }
}
