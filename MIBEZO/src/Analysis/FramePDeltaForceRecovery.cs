 
/*
 * Corrects per-station frame moment and shear arrays in place for second-order effects. It spreads
 * the mismatch between a target end moment and the last station's moment linearly along the
 * member, and adds axial compression times each station's displacement off the straight chord
 * between the end displacements. Both Apply overloads first build correction arrays for the two
 * moments, then add them in a second pass that also adjusts the shears. The overload that takes
 * positions falls back to the evenly spaced one when x is null. Otherwise it can derive shear from
 * the numerical slope of the moment correction.
 */
namespace MIBEZO.Analysis
{
    public static class FramePDeltaForceRecovery
    {
        public static void Apply(
            double[] m22, double[] m33, double[] s22, double[] s33,
            double[] u2, double[] u3, double[] nCompression,
            double m22J, double m33J, double length)
        {
            // Null, too short or zero-length input returns silently with every array unchanged;
            // length must be positive because the shear terms divide by it.
            if (m22 == null || m33 == null || s22 == null || s33 == null) return;
            int n = m22.Length;
            if (n < 2) return;
            int maxIdx = n - 1;
 
            if (u2 == null || u3 == null || u2.Length < n || u3.Length < n) return;
            if (m33.Length < n || s22.Length < n || s33.Length < n) return;
            if (length <= 1e-15) return;
 
            double[] deltaM22 = new double[n];
            double[] deltaM33 = new double[n];
 
            // Example: m22J = 10 and m22[last] = 8 give a residual of 2. With n = 5, station 2 has
            // xi = 0.5 and gains 1, and the last station gains 2 so it lands on m22J. The m33
            // residual adds the last value instead of subtracting it.
            double residM22I = m22J - m22[maxIdx];
            double residM33I = m33J + m33[maxIdx];
            double localU2I = u2[0];
            double localU2J = u2[maxIdx];
            double localU3I = u3[0];
            double localU3J = u3[maxIdx];
 
            for (int i = 0; i < n; i++)
            {
                // Assumes evenly spaced stations, with xi running from 0 at the first to 1 at the
                // last.
                double xi = (double)i / maxIdx;
 
                deltaM22[i] += residM22I * xi;
                deltaM33[i] -= residM33I * xi;
 
                if (nCompression != null && nCompression.Length >= n)
                {
                    double pi = nCompression[i];
                    // Deviation from the chord, matching ChordDeviation, is zero at both ends, so
                    // the end moments keep only the residual ramp; u3 drives m22 and u2 drives
                    // m33.
                    deltaM22[i] -= pi * (u3[i] - (localU3I + (localU3J - localU3I) * xi));
                    deltaM33[i] -= pi * (u2[i] - (localU2I + (localU2J - localU2I) * xi));
                }
            }
 
            for (int i = 0; i < n; i++)
            {
                m22[i] += deltaM22[i];
                m33[i] += deltaM33[i];
 
                double piV = (nCompression != null && nCompression.Length >= n) ? nCompression[i] : 0.0;
                // A linear ramp has constant slope, so every station gets the same shear change:
                // residual over length plus axial force times chord rotation. When nCompression is
                // absent, piV is 0 and only the residual term remains.
                s33[i] += (-residM22I / length) - (piV * (u3[maxIdx] - u3[0]) / length);
                s22[i] += ( residM33I / length) - (piV * (u2[maxIdx] - u2[0]) / length);
            }
        }
 
        public static void Apply(
            double[] m22, double[] m33, double[] s22, double[] s33,
            double[] u2, double[] u3, double[] nCompression,
            double m22J, double m33J, double length,
            double[] x,
            double[] slope2 = null,
            bool undeformedShear = false)
        {
            // With x null, slope2 and undeformedShear have no effect.
            if (x == null) { Apply(m22, m33, s22, s33, u2, u3, nCompression, m22J, m33J, length); return; }
            if (m22 == null || m33 == null || s22 == null || s33 == null) return;
            int n = m22.Length;
            if (n < 2) return;
            int maxIdx = n - 1;
            if (u2 == null || u3 == null || u2.Length < n || u3.Length < n) return;
            if (x.Length < n) return;
 
            if (m33.Length < n || s22.Length < n || s33.Length < n) return;
            if (length <= 1e-15) return;
 
            double[] deltaM22 = new double[n];
            double[] deltaM33 = new double[n];
 
            double residM22I = m22J - m22[maxIdx];
            double residM33I = m33J + m33[maxIdx];
            double localU2I = u2[0];
            double localU2J = u2[maxIdx];
            double localU3I = u3[0];
            double localU3J = u3[maxIdx];
 
            for (int i = 0; i < n; i++)
            {
                // xi reaches 1 at the last station only when x[last] equals length.
                double xi = x[i] / length;
                deltaM22[i] += residM22I * xi;
                deltaM33[i] -= residM33I * xi;
                if (nCompression != null && nCompression.Length >= n)
                {
                    double pi = nCompression[i];
                    deltaM22[i] -= pi * (u3[i] - (localU3I + (localU3J - localU3I) * xi));
                    deltaM33[i] -= pi * (u2[i] - (localU2I + (localU2J - localU2I) * xi));
                }
            }
 
            for (int i = 0; i < n; i++)
            {
                m22[i] += deltaM22[i];
                m33[i] += deltaM33[i];
                if (undeformedShear && nCompression != null && nCompression.Length >= n)
                {
                    s33[i] += (-residM22I / length) - (nCompression[i] * (u3[maxIdx] - u3[0]) / length);
                    s22[i] += ( residM33I / length) - (nCompression[i] * (u2[maxIdx] - u2[0]) / length);
                }
                else
                {
                    // Shear change is the negative slope of the moment correction, taken over the
                    // actual station positions.
                    s33[i] -= StationDerivX(deltaM22, x, i);
                    if (slope2 != null && slope2.Length >= n && nCompression != null && nCompression.Length >= n)
                        s22[i] += (residM33I / length) + (nCompression[i] * (slope2[i] - (localU2J - localU2I) / length));
                    else
                        s22[i] -= StationDerivX(deltaM33, x, i);
                }
            }
        }
 
        /// <summary>
        /// Central difference between neighbours, one-sided at the ends, widened outward until the
        /// spacing reaches 1e-9. Example: x = {0,0,0,1}, sh = 1 starts with left 0 and right 2, dx
        /// 0, so right moves to 3 and dx becomes 1. If every x coincides, it returns 0.
        /// </summary>
        public static double StationDerivX(double[] y, double[] x, int sh)
        {
            int n = y.Length - 1;
            if (n < 1) return 0.0;
            int left = sh - 1, right = sh + 1;
            if (left < 0) left = 0;
            if (right > n) right = n;
            while (left > 0 && x[right] - x[left] < 1e-9) left--;
            while (right < n && x[right] - x[left] < 1e-9) right++;
            double dx = x[right] - x[left];
            if (dx < 1e-9) return 0.0;
            return (y[right] - y[left]) / dx;
        }
 
        /// <summary>
        /// Assumes evenly spaced stations: length 4 with 5 stations gives dx = 1, and sh = 2
        /// returns (y[3] - y[1]) / 2.
        /// </summary>
        public static double StationDeriv(double[] y, int sh, double length)
        {
            int n = y.Length - 1;
            if (n < 1 || length <= 1e-15) return 0.0;
            double dx = length / n;
            if (sh <= 0) return (y[1] - y[0]) / dx;
            if (sh >= n) return (y[n] - y[n - 1]) / dx;
            return (y[sh + 1] - y[sh - 1]) / (2.0 * dx);
        }
 
        /// <summary>
        /// Subtracts the straight-line interpolation between vI and vJ at fraction xi from v.
        /// </summary>
        public static double ChordDeviation(double vI, double vJ, double v, double xi)
        {
            return v - (vI + (vJ - vI) * xi);
        }
    }
}
