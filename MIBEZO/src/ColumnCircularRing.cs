/*
 * Supplies geometry for a circular column with its bars on a single ring: areas from diameters,
 * the radius of the bar-centre ring, and an even bar-count range from reinforcement ratio limits.
 * It also fills coordinate arrays for the bars and for a 32-point outline. Bar arrays are filled
 * from index 1 and the outline from index 0, and both fills stop at the array bounds.
 */
using System;

namespace MIBEZO
{
    /// <summary>Pure geometry for circular (ring) RC column bar layout.</summary>
    public static class ColumnCircularRing
    {
        public const int OutlinePointCount = 32;

        public static double GrossAreaMm2(double diameterMm)
        {
            return Math.PI * diameterMm * diameterMm / 4.0;
        }

        public static double BarAreaMm2(double barDr)
        {
            return Math.PI * barDr * barDr / 4.0;
        }

        public static double ClearRadiusMm(double diameterMm, double coverMm, double tieDr, double barDr)
        {
            // Example: a 400 mm diameter with 40 mm cover, 10 mm ties and 20 mm bars gives 200 −
            // 40 − 10 − 10 = 140 mm. If the result is below one bar diameter, the tie is dropped
            // from the subtraction.
            double clearR = diameterMm / 2.0 - coverMm - tieDr - barDr / 2.0;
            if (clearR < barDr)
                clearR = diameterMm / 2.0 - coverMm - barDr / 2.0;
            return clearR;
        }

        public static void GetBarCountBounds(double diameterMm, double barDr, double rhoMin, double rhoMax,
            out int nMin, out int nMax)
        {
            double ag = GrossAreaMm2(diameterMm);
            double rho1 = rhoMin * ag;
            double rho2 = rhoMax * ag;
            double barA = Math.Max(BarAreaMm2(barDr), 1e-6);
            // Counts are kept even, nMin is at least 6, and nMax is capped at 48 but never below
            // nMin. Example: a 400 mm section (Ag 125664 mm²) with 20 mm bars and ratios 0.01–0.06
            // gives ceil(4.0) raised to 6, and floor(24.0) = 24.
            nMin = Math.Max(6, (int)Math.Ceiling(rho1 / barA));
            if (nMin % 2 == 1) nMin += 1;
            nMax = Math.Max(nMin, (int)Math.Floor(rho2 / barA));
            if (nMax > 48) nMax = 48;
            if (nMax % 2 == 1) nMax -= 1;
            if (nMax < nMin) nMax = nMin;
        }

        /// <summary>Bar centre coordinates (1-based), placed CCW from +X.</summary>
        public static void FillBarCoordinatesMm(int n, double clearRMm, double[] xr, double[] yr)
        {
            if (n < 1 || xr == null || yr == null) return;
            // Index 0 is skipped, so the arrays need n + 1 slots or the last bars are silently
            // left out.
            for (int i = 1; i <= n && i < xr.Length && i < yr.Length; i++)
            {
                double theta = 2.0 * Math.PI * (i - 1) / n;
                xr[i] = clearRMm * Math.Cos(theta);
                yr[i] = clearRMm * Math.Sin(theta);
            }
        }

        public static void FillOutlineMetres(double diameterMm, double[,] secCoor1)
        {
            if (secCoor1 == null) return;
            // With fewer than 32 rows, only part of the circle is drawn, because the angle step
            // still divides by 32. The radius is in metres (diameter / 2000).
            int n = Math.Min(OutlinePointCount, secCoor1.GetLength(0));
            double radiusM = diameterMm / 2000.0;
            for (int i = 0; i < n; i++)
            {
                double theta = 2.0 * Math.PI * i / OutlinePointCount;
                secCoor1[i, 0] = radiusM * Math.Cos(theta);
                secCoor1[i, 1] = radiusM * Math.Sin(theta);
            }
        }
    }
}
