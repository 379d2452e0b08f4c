namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Chuyển đổi giữa hệ tọa độ tổng thể và hệ trục cục bộ tại nút cho tải trọng nút
    /// (lực và moment).
    /// </summary>
    public static class JointLoadCoordinateTransform
    {
        public const int Global = 0;
        public const int JointLocal = 1;

        /// <summary>
        /// Dựng ma trận xoay <paramref name="R"/> sao cho <c>V = R·U</c> từ các góc (độ):
        /// quay quanh Z, rồi quanh X, rồi quanh Y, xuất phát từ các vector đơn vị x=(1,0,0), y=(0,1,0), z=(0,0,1).
        /// </summary>
        public static void BuildRotationMatrix(double angleXDeg, double angleYDeg, double angleZDeg, double[,] R)
        {
            if (R == null || R.GetLength(0) < 3 || R.GetLength(1) < 3)
                throw new System.ArgumentException("R must be at least 3x3.", nameof(R));

            // Index 0 of these arrays is never used.
            var a = new double[4];
            var b = new double[4];
            var c = new double[4];
            var d = new double[4];
            var e = new double[4];
            var f = new double[4];
            const double l2 = System.Math.PI / 180.0;
            for (int i = 1; i <= 3; i++)
            {
                a[i] = 0.0;
                b[i] = 0.0;
                c[i] = 0.0;
            }

            // d, e and f hold the x, y and z components of axes 1 to 3, using indices 1 to 3. They
            // start as the identity.
            d[1] = 1.0;
            e[1] = 0.0;
            f[1] = 0.0;
            d[2] = 0.0;
            e[2] = 1.0;
            f[2] = 0.0;
            d[3] = 0.0;
            e[3] = 0.0;
            f[3] = 1.0;

            // The rotations are applied in the order Z, X, Y to all three axes together. Changing
            // this order changes R and breaks ExtractUserAnglesFromRotationMatrix.
            double an = angleZDeg * l2;
            double co = System.Math.Cos(an);
            double si = System.Math.Sin(an);
            for (int i = 1; i <= 3; i++)
            {
                double tx = d[i];
                double ty = e[i];
                d[i] = tx * co + ty * si;
                e[i] = tx * (-si) + ty * co;
            }

            an = angleXDeg * l2;
            co = System.Math.Cos(an);
            si = System.Math.Sin(an);
            for (int i = 1; i <= 3; i++)
            {
                double yy = e[i];
                double zz = f[i];
                e[i] = yy * co + zz * si;
                f[i] = yy * (-si) + zz * co;
            }

            an = angleYDeg * l2;
            co = System.Math.Cos(an);
            si = System.Math.Sin(an);
            for (int i = 1; i <= 3; i++)
            {
                double xx = d[i];
                double zz = f[i];
                d[i] = xx * co + zz * si;
                f[i] = xx * (-si) + zz * co;
            }

            // Column j of R is rotated axis j expressed in global coordinates.
            R[0, 0] = d[1] - a[1];
            R[1, 0] = e[1] - b[1];
            R[2, 0] = f[1] - c[1];
            R[0, 1] = d[2] - a[2];
            R[1, 1] = e[2] - b[2];
            R[2, 1] = f[2] - c[2];
            R[0, 2] = d[3] - a[3];
            R[1, 2] = e[3] - b[3];
            R[2, 2] = f[3] - c[3];
        }

        /// <summary>
        /// <paramref name="a1x"/>… thể hiện trục 1/2/3 trong hệ tọa độ tổng thể: với hệ tổng thể hoặc Unit Vector
        /// trả các trục đơn vị; ngược lại trả ba cột của ma trận xoay.
        /// </summary>
        public static void GetDisplayUnitAxes(
            int coordinateSystem,
            int localAxesMode,
            double angleXDeg,
            double angleYDeg,
            double angleZDeg,
            out double a1x, out double a1y, out double a1z,
            out double a2x, out double a2y, out double a2z,
            out double a3x, out double a3y, out double a3z)
        {
            a1x = 1.0; a1y = 0.0; a1z = 0.0;
            a2x = 0.0; a2y = 1.0; a2z = 0.0;
            a3x = 0.0; a3y = 0.0; a3z = 1.0;
            if (coordinateSystem != JointLocal) return;
            // Mode 0 ignores the angles and reports the global unit axes.
            if (localAxesMode == 0) return; // Unit Vector
            var R = new double[3, 3];
            BuildRotationMatrix(angleXDeg, angleYDeg, angleZDeg, R);
            a1x = R[0, 0]; a1y = R[1, 0]; a1z = R[2, 0];
            a2x = R[0, 1]; a2y = R[1, 1]; a2z = R[2, 1];
            a3x = R[0, 2]; a3y = R[1, 2]; a3z = R[2, 2];
        }

        /// <summary>
        /// R is not checked here and must be at least 3x3.
        /// </summary>
        public static void LocalToGlobal(double[,] R, ref double fx, ref double fy, ref double fz, ref double mx, ref double my, ref double mz)
        {
            // V = R·U  => Global = R * Local (3x3)
            double gx = R[0, 0] * fx + R[0, 1] * fy + R[0, 2] * fz;
            double gy = R[1, 0] * fx + R[1, 1] * fy + R[1, 2] * fz;
            double gz = R[2, 0] * fx + R[2, 1] * fy + R[2, 2] * fz;
            // Moments use the same rotation as forces.
            double gmx = R[0, 0] * mx + R[0, 1] * my + R[0, 2] * mz;
            double gmy = R[1, 0] * mx + R[1, 1] * my + R[1, 2] * mz;
            double gmz = R[2, 0] * mx + R[2, 1] * my + R[2, 2] * mz;
            // The results are written back only after all six are computed, because each product
            // reads the original inputs.
            fx = gx; fy = gy; fz = gz;
            mx = gmx; my = gmy;
            mz = gmz;
        }

        /// <summary>
        /// Trích các góc (độ) từ ma trận xoay <paramref name="R"/> (<c>V = R·U</c>), rồi chọn bộ góc
        /// tương đương cho sai số nhỏ hơn so với <paramref name="R"/>.
        /// Khi <c>cosB ≈ 0</c> thì góc Y lấy bằng 0.
        /// </summary>
        public static void ExtractUserAnglesFromRotationMatrix(double[,] R, out double angleXDeg, out double angleYDeg, out double angleZDeg)
        {
            if (R == null || R.GetLength(0) < 3 || R.GetLength(1) < 3)
                throw new System.ArgumentException("R must be at least 3x3.", nameof(R));

            // X comes back from R[1,2], which equals sin(X) when the axes are built in Z, X, Y
            // order. The clamp keeps small rounding drift past ±1 from skewing the angle.
            double sinB = ClampUnit(R[1, 2]);
            // This is |cos X| from the second row, so the extracted X always lies in [-90°, 90°].
            // The branch with cos X < 0 is reached only through RefineUserAnglesAgainstR.
            double cosB = System.Math.Sqrt(System.Math.Max(0.0, R[1, 0] * R[1, 0] + R[1, 1] * R[1, 1]));
            double bRad = System.Math.Atan2(sinB, cosB);

            double yRad, zRad;
            // Near X = ±90° (gimbal lock) Y and Z act about the same axis and cannot be separated.
            // Y is then fixed at 0 and all of the turn is put into Z.
            if (cosB > 1e-8)
            {
                zRad = System.Math.Atan2(-R[1, 0], R[1, 1]);
                yRad = System.Math.Atan2(R[0, 2], R[2, 2]);
            }
            else
            {
                yRad = 0.0;
                zRad = System.Math.Atan2(R[0, 1], R[0, 0]);
            }
            angleXDeg = bRad * (180.0 / System.Math.PI);
            angleYDeg = yRad * (180.0 / System.Math.PI);
            angleZDeg = zRad * (180.0 / System.Math.PI);
            RefineUserAnglesAgainstR(R, ref angleXDeg, ref angleYDeg, ref angleZDeg);
        }

        private static double ClampUnit(double v)
        {
            return v > 1 ? 1.0 : (v < -1 ? -1.0 : v);
        }

        /// <summary>
        /// Thử bộ góc tương đương (180° − X, Y + 180°, Z + 180°) và giữ bộ góc
        /// dựng lại <paramref name="R"/> với sai số nhỏ hơn.
        /// </summary>
        private static void RefineUserAnglesAgainstR(double[,] R, ref double angleXDeg, ref double angleYDeg, ref double angleZDeg)
        {
            double best = RotationMatrixError(R, angleXDeg, angleYDeg, angleZDeg);
            // An error below 1e-10 means the first set already rebuilds R, so the alternate set is
            // not tried.
            if (best < 1e-10) return;
            // (180° − X, Y + 180°, Z + 180°) builds the same matrix as (X, Y, Z). Because X starts
            // in [-90°, 90°], ax2 falls in [90°, 270°] and is not normalized.
            double ax2 = 180.0 - angleXDeg;
            double ay2 = angleYDeg + 180.0;
            double az2 = angleZDeg + 180.0;
            NormalizeDeg(ref ay2);
            NormalizeDeg(ref az2);
            double err2 = RotationMatrixError(R, ax2, ay2, az2);
            // The 1e-12 margin keeps the first set on near-ties, so the result does not flip from
            // tiny rounding differences.
            if (err2 + 1e-12 < best) { angleXDeg = ax2; angleYDeg = ay2; angleZDeg = az2; }
        }

        /// <summary>
        /// Wraps into (-180°, 180°]. For example, 190 becomes -170 and -180 becomes 180.
        /// </summary>
        private static void NormalizeDeg(ref double a)
        {
            while (a > 180.0) a -= 360.0;
            while (a <= -180.0) a += 360.0;
        }

        /// <summary>
        /// Returns the sum of squared element differences between R and the matrix rebuilt from the
        /// angles. It is zero only when they match exactly.
        /// </summary>
        private static double RotationMatrixError(double[,] R, double ax, double ay, double az)
        {
            var M = new double[3, 3];
            BuildRotationMatrix(ax, ay, az, M);
            double s = 0.0;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    double d = M[i, j] - R[i, j];
                    s += d * d;
                }
            }
            return s;
        }

    }
}
