/*
 * Computes the capacity of reinforced concrete column sections. CheckRen solves the equilibrium of
 * a rectangular section under eccentric axial load, first with quadratics and then with a cubic,
 * and leaves the axial resistance in the shared NR field and a status in TheMessage2 and
 * TheMessageint2. nForce sets NR for a section under axial load using a factor that depends on the
 * load ratio. CalculateValuesAngle0 builds one interaction curve (axial force and moments per
 * neutral-axis depth) for a polygonal section at a given angle, in the PaLAngle, MomAngle,
 * Mom2Angle and Mom3Angle arrays. CalculateValues sweeps the angles and copies those per-angle
 * arrays into the Globals tables.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Uses the class-level bar areas ass and ass1 besides its parameters, so those must be set
        /// before the call. nu must be nonzero because it divides mu and limitEcc. fc, b and h - a
        /// must be nonzero because they divide depthRatio and the quadratic roots.
        /// </summary>
        public static void CheckRen(double mu, double nu, double nd, double ea1, double h, double b, double a, double aa, double L0, double fc, double fy, double fy1, double p, int Form1o, int Form1o2)
        {
            double oneThird;
            int largeEccentricity;
            int smallEccentricity;
            int reinforcementState;
            int sectionState;
            int steelStressExceeded;
            int ratioExceeded;
            double effectiveDepth;
            double firstOrderEcc;
            double additionalEcc;
            double secondOrderEcc;
            double totalEcc;
            double steelEcc;
            double omega;
            double limitRatio;
            double root1;
            double root2;
            int noRoot;
            int belowLimit;
            double depthRatio;
            double constTerm;
            double linearTerm;
            double quadTerm;
            double discriminant;
            double limitEcc;
            double cubicTerm;
            double cubicA;
            double cubicB;
            double cubicC;
            double cubicD;
            double cubicRoot1;
            double cubicRoot2;
            double cubicRoot3;
            double cubicP;
            double cubicQ;
            double cubicDelta;
            double steelStress;
            bool toCubic;
            bool capacityFound;
            oneThird = 0.3333333333333333;
            // Initialization
            NR = 0;
            largeEccentricity = 0;
            smallEccentricity = 0;
            reinforcementState = 0;
            sectionState = 0;
            steelStressExceeded = 0;
            ratioExceeded = 0;

            // effectiveDepth is the distance from the compressed face to the tension steel.
            // firstOrderEcc is the moment-to-axial-force ratio that the added eccentricities below
            // build on.
            effectiveDepth = h - a;
            firstOrderEcc = mu/nu;

            ///////////////////////// 1- Additional eccentricity
			additionalEcc = 0;
            // Form1o selects the added eccentricity. With 3 it is max(25, h/20, L0/250) + ea1,
            // with 4 it is max(25, L0/250) + ea1, with 5 only ea1, and any other value leaves it
            // 0. For example, h = 600 and L0 = 9000 give h/20 = 30 and L0/250 = 36, so e2 = 36.
            if (Form1o == 3)
            {
                double e2; // Tolerance of construction
                e2 = 25;
                if(h / 20 > e2) e2 = h / 20;
                if (L0 / 250 > e2) e2 = L0 / 250;
                additionalEcc = e2 + ea1;
            }

            if(Form1o == 4)
            {
                double e2;
                e2 = 25;
                if (L0 / 250 > e2) e2 = L0 / 250;
                additionalEcc = e2 + ea1;
            }

            if (Form1o == 5)
            {
                additionalEcc = ea1;
            }

            ///////////////////////// 2- Nominal M2 to account for the effect of column curvature
            secondOrderEcc = 0;
            // The curvature term applies only for Form1o 3 or 4, and only when the slenderness
            // L0·√12/h exceeds 40. For example, L0 = 9000 and h = 600 give about 51.96.
            if (Form1o == 3 | Form1o == 4)
            {
                double lambdaSteel;
                lambdaSteel = L0 * Math.Sqrt(12) / h;
                if(lambdaSteel > 40)
                {
                    double beta;
                    beta = 0;
                    // beta grows with the ratio nd/nu. Form1o2 == 2 doubles the weight of that
                    // ratio.
                    if (Form1o2 == 2)
                    {
                        beta = 1 + 2 * nd / (3 * nu);
                    }
                    else
                    {
                        beta = 1 + 1 * nd / (3 * nu);
                    }

                    // The first term scales with the eccentricities already found. n2 is a floor
                    // that depends only on h. For example, λ² = 2700, h = 600 and beta = 1 give n2
                    // = 2700·600/15000 = 108, so secondOrderEcc is at least 108.
                    secondOrderEcc = lambdaSteel * lambdaSteel * (h + firstOrderEcc + additionalEcc) * beta / 30000;
                    double n2;
                    n2 = lambdaSteel * lambdaSteel * h * beta / 15000;
                    if (secondOrderEcc < n2) secondOrderEcc = n2;
                }
            }

            ///////////////////////// 3- Total mo
			totalEcc = firstOrderEcc + additionalEcc + secondOrderEcc;

            ///////////////////////// 4- Compute mny
			steelEcc = totalEcc + 0.5 * h - a;

			///////////////////////// 5- Definition of omega
			// Ren: (25-7-130)
			omega = 0.9 - 0.5 * (nu / (0.85 * fc * h * b) - 0.1);
			// omega falls as the axial load ratio nu/(0.85·fc·h·b) rises, and the clamps keep it
			// in [0.7, 0.9]. A ratio of 0.1 gives 0.9, and 0.3 gives 0.9 - 0.1 = 0.8.
			if (omega > 0.9) omega = 0.9;
			if (omega < 0.7) omega = 0.7;

			///////////////////////// 6- Definition of strain of the steel section in compresive side of the reinforcement
			limitRatio = 535.5 / (630 + fy); // Ren: (25-6-43)

			///////////////////////// 7- Definition of x
			root1 = 0;
			root2 = 0;
            noRoot = 0;
			belowLimit = 0;
			// The first estimate of depth over effectiveDepth assumes both steel layers yield. If
			// that depth falls below 2·aa/effectiveDepth, the compression steel is dropped from
			// the estimate.
			depthRatio = (nu + omega * fy * ass - omega * fy1 * ass1) / (0.85 * omega * fc * b * effectiveDepth);
			if (depthRatio < (2 * aa) / effectiveDepth) depthRatio = (nu + omega * fy * ass) / (0.85 * omega * fc * b * effectiveDepth);
			constTerm = 0;
			linearTerm = 0;
			quadTerm = 0;
			discriminant = 0;

			// limitRatio is the relative depth that separates the two cases, from 535.5/(630 +
			// fy). For example, fy = 420 gives 0.51. Above it, the tension steel stress is no
			// longer fixed at yield, so depthRatio is re-solved from a quadratic in which that
			// stress depends on depth.
			if (depthRatio > limitRatio)
			{
				constTerm = -omega * 535.5 * ass;
				linearTerm = omega * fy1 * ass1 + 630 * omega * ass - nu;
				quadTerm = omega * 0.85 * fc * b * effectiveDepth;
				discriminant = linearTerm * linearTerm - 4 * quadTerm * constTerm; //power 2 and 4*a*c (25-6-44)
				if (discriminant >= 0)
				{
					root1 = (-linearTerm - Math.Sqrt(discriminant)) / (2 * quadTerm);
					root2 = (-linearTerm + Math.Sqrt(discriminant)) / (2 * quadTerm);
				}
				else
				{
					noRoot = 10;
				}
				// Root selection prefers a single positive root or a root above limitRatio.
				// Because each test is strict, a root exactly equal to 0 or limitRatio matches no
				// branch, and depthRatio keeps its earlier value.
				if (root1 < 0 & root2 < 0) noRoot = 10;
				if (root1 < limitRatio & root2 < limitRatio) noRoot = 10;
				if (root1 > 0 & root2 < 0) depthRatio = root1;
				if (root1 < 0 & root2 > 0) depthRatio = root2;
				if (root1 > limitRatio & root2 > limitRatio) depthRatio = (root1 + root2) / 2;
				if (root1 > limitRatio & root2 < limitRatio & root2 > 0) depthRatio = root2;
				if (root1 < limitRatio & root2 > limitRatio & root1 > 0) depthRatio = root1;
				if (depthRatio < limitRatio) belowLimit = 1;
			}

			toCubic = false;
			capacityFound = false;
			// limitEcc is the moment of the concrete block and the compression steel about the
			// tension steel, divided by nu, at the depthRatio from the step above. It is computed
			// before depthRatio is re-solved, and the final check compares steelEcc against it.
			limitEcc = (0.85 * omega * fc * b * effectiveDepth * effectiveDepth * depthRatio * (1 - 0.5 * depthRatio) + omega * fy1 * ass1 * (effectiveDepth - aa)) / nu;
			// This quadratic in depthRatio balances moments about the tension steel with both
			// steel layers at yield: quadTerm·x² + linearTerm·x + constTerm = 0. If it has no real
			// roots, the solver goes straight to the cubic.
			constTerm = steelEcc * omega * fy1 * ass1 - omega * fy * steelEcc * ass - omega * fy1 * ass1 * (effectiveDepth - aa); // Ren: (1152) نسخة التعليمات
			linearTerm = omega * 0.85 * fc * b * effectiveDepth * (steelEcc - effectiveDepth); // Ren: (1143)
			quadTerm = 0.425 * omega * fc * b * effectiveDepth * effectiveDepth; // Ren: (1143)
			discriminant = linearTerm * linearTerm - 4 * quadTerm * constTerm; //power 2 and 4*a*c 
			if (discriminant >= 0)
			{
				root1 = (-linearTerm - Math.Sqrt(discriminant)) / (2 * quadTerm);
				root2 = (-linearTerm + Math.Sqrt(discriminant)) / (2 * quadTerm);
			}
			else
			{
                toCubic = true;
			}

			if (!toCubic)
			{
				// If both roots are negative, nothing is chosen here and the block without
				// compression steel below gets its turn. If both exceed limitRatio, the tension
				// steel cannot be at yield, so the cubic is used.
				if (root1 < 0 & root2 < 0)
				{
					// Do nothing
				}
				else
				{
					if (root1 > limitRatio & root2 > limitRatio)
					{
						toCubic = true;
					}
					else
					{
						if (root1 > 0 & root2 < 0) depthRatio = root1; // Ren: (1144)
						if (root1 < 0 & root2 > 0) depthRatio = root2; // Ren: (1145)
						if (root1 < limitRatio & root2 < limitRatio & root1 > 0 & root2 > 0) depthRatio = (root1 + root2) / 2; // Ren: 1146
						if (root1 > limitRatio & root2 < limitRatio & root2 > 0) depthRatio = root2; // Ren: 1147
						if (root1 < limitRatio & root2 > limitRatio & root1 > 0) depthRatio = root1; // Ren: 1147
						// A chosen root above limitRatio sends the solver to the cubic. A root
						// below 2·a/effectiveDepth leaves capacityFound false, so the block
						// without compression steel is tried next.
						if (depthRatio > limitRatio)
						{
							toCubic = true;
						}
						else if (depthRatio > 2 * a / effectiveDepth)
						{
							// NR is the axial equilibrium with both layers yielding, divided by
							// 1000. The final check divides nu by 1000 too, so both sides use the
							// same scale.
							NR = (omega * 0.85 * fc * b * effectiveDepth * depthRatio + omega * fy1 * ass1 - omega * fy * ass) / 1000; // Ren: (1120)
							capacityFound = true;
						}
					}
				}
			}

			// This block runs only when the quadratic with compression steel did not yield a
			// capacity and did not call for the cubic. It repeats the solve with the compression
			// steel term removed from constTerm.
			if (!toCubic & !capacityFound & (depthRatio <= 2 * a / effectiveDepth | (root1 < 0 & root2 < 0)))
			{
                constTerm = -omega * fy * steelEcc * ass; // Ren: (1156)
                linearTerm = omega * 0.85 * fc * b * effectiveDepth * (steelEcc - effectiveDepth); // Ren: (1143)
                quadTerm = 0.425 * omega * fc * b * effectiveDepth * effectiveDepth; // Ren: (1143)
                discriminant = linearTerm * linearTerm - 4 * quadTerm * constTerm; //power 2 and 4*a*c 
                if (discriminant >= 0)
                {
                    root1 = (-linearTerm - Math.Sqrt(discriminant)) / (2 * quadTerm);
                    root2 = (-linearTerm + Math.Sqrt(discriminant)) / (2 * quadTerm);

                    if (!(root1 < 0 & root2 < 0) & !(root1 > limitRatio & root2 > limitRatio))
                    {
                        if (root1 > 0 & root2 < 0) depthRatio = root1; // Ren: (1144)
                        if (root1 < 0 & root2 > 0) depthRatio = root2; // Ren: (1145)
                        if (root1 < limitRatio & root2 < limitRatio & root1 > 0 & root2 > 0) depthRatio = (root1 + root2) / 2; // Ren: 1146
                        if (root1 > limitRatio & root2 < limitRatio & root2 > 0) depthRatio = root2; // Ren: 1147
                        if (root1 < limitRatio & root2 > limitRatio & root1 > 0) depthRatio = root1; // Ren: 1147
                        if (!(depthRatio > limitRatio))
                        {
                            NR = (depthRatio * 0.85 * omega * fc * b * effectiveDepth - omega * fy * ass) / 1000; // Ren: (1157)
                            capacityFound = true;
                        }
                    }
                }
            }

			// The cubic runs whenever no quadratic produced NR, including when the block without
			// compression steel found no usable root. In the cubic, the tension steel stress
			// follows the depth of the compression zone.
			if (!capacityFound)
			{
				// cubic equation
				constTerm = 535.5 * ass * steelEcc; // Ren: (25-6-46)
				linearTerm = fy1 * ass1 * (effectiveDepth - aa - steelEcc) - 630 * ass * steelEcc; // Ren: (25-6-46)
				quadTerm = 0.85 * fc * b * effectiveDepth * effectiveDepth - 0.85 * fc * effectiveDepth * b * steelEcc; // Ren: (25-6-46)
				cubicTerm = -0.425 * fc * b * effectiveDepth * effectiveDepth; // Ren: (25-6-46)
				cubicA = cubicTerm; // Ren: (25-6-45)
				cubicB = quadTerm; // Ren: (25-6-45)
				cubicC = linearTerm; // Ren: (25-6-45)
				cubicD = constTerm; // Ren: (25-6-45)
				cubicRoot1 = 0;
				cubicRoot2 = 0;
				cubicRoot3 = 0;
				// The cubic is reduced to the depressed form t³ + p·t + q = 0 with x = t - B/(3A).
				// The sign of cubicDelta picks the method: zero or negative means three real roots
				// (trigonometric form), and positive means one real root (Cardano).
				cubicP = (3 * cubicC / cubicA - Math.Pow(cubicB, 2) / Math.Pow(cubicA, 2)) / 3; // Ren: (25-6-45)
				cubicQ = (2 * Math.Pow(cubicB, 3) / Math.Pow(cubicA, 3) - 9 * cubicB * cubicC / Math.Pow(cubicA, 2) + 27 * cubicD / cubicA) / 27; // Ren: (25-6-45)
				cubicDelta = Math.Pow(cubicQ, 2) / 4 + Math.Pow(cubicP, 3) / 27; // Ren: (25-6-45)
				if (cubicDelta <= 0 & cubicQ != 0 & cubicP != 0) // Ren: (25-6-45-2)
				{
					double rootRadius;
					double radiusRoot;
					double tanPhi;
					double phi;
					double negRadiusRoot;
					double cosThird;
					double sinThird;
					// rootRadius equals √(-p³/27), so its cube root radiusRoot is the modulus the
					// trigonometric roots are scaled by. phi is the angle whose cosine is
					// -q/(2·rootRadius).
					rootRadius = Math.Sqrt(Math.Pow(cubicQ, 2) / 4 - cubicDelta); // Ren: (25-6-45-2)
					radiusRoot = Math.Pow(rootRadius, oneThird); // Ren: (25-6-45-2)
					// The root takes the sign of -q, so Atan gives a negative angle for positive q
					// and the pi shift below moves it into [pi/2, pi].
					tanPhi = -Math.Sign(cubicQ) * Math.Sqrt(1 / Math.Pow(-(cubicQ / (2 * rootRadius)), 2) - 1); // Ren: (25-6-45-2)
					phi = Math.Atan(tanPhi); // Ren: (25-6-45-2)
					if (phi < 0) phi += Math.PI;
					negRadiusRoot = radiusRoot * -1; // Ren: (25-6-45-2)
					cosThird = Math.Cos(phi / 3); // Ren: (25-6-45-2)
					sinThird = Math.Sqrt(3) * Math.Sin(phi / 3); // Ren: (25-6-45-2)
					double shift;
					shift = cubicB / (3 * cubicA) * -1; // Ren: (25-6-45-2)
					cubicRoot1 = 2 * radiusRoot * Math.Cos(phi / 3) - cubicB / (3 * cubicA); // Ren: (25-6-45-2)
					cubicRoot2 = negRadiusRoot * (cosThird + sinThird) + shift; // Ren: (25-6-45-2)
					cubicRoot3 = negRadiusRoot * (cosThird - sinThird) + shift; // Ren: (25-6-45-2)
				}

				// With one real root, Cardano's form takes signed cube roots of both terms,
				// because Math.Pow returns NaN for a negative base with a fractional exponent. All
				// three root slots get that same real root, so the selection below treats it as a
				// single value.
				if (cubicDelta > 0)
				{
					double sumPlus;
					double rootPlus;
					double sumMinus;
					double rootMinus;
					sumPlus = -(cubicQ / 2) + Math.Sqrt(cubicDelta); // Ren: (25-6-45-3)
					rootPlus = Math.Sign(sumPlus) * Math.Pow(Math.Abs(sumPlus), oneThird); // Ren: (25-6-45-3)
					sumMinus = -(cubicQ / 2) - Math.Sqrt(cubicDelta); // Ren: (25-6-45-3)
					rootMinus = 0;
					if (sumMinus > 0)
					{
						rootMinus = Math.Pow(sumMinus, oneThird); // Ren: (25-6-45-3)
					}
					else
					{
						rootMinus = Math.Pow(Math.Abs(sumMinus), oneThird); // Ren: (25-6-45-3)
						rootMinus = -rootMinus; // Ren: (25-6-45-3)
					}
					cubicRoot1 = rootPlus + rootMinus - cubicB / (3 * cubicA); // Ren: (25-6-45-3)
					cubicRoot2 = rootPlus + rootMinus - cubicB / (3 * cubicA); // Ren: (25-6-45-3)
					cubicRoot3 = rootPlus + rootMinus - cubicB / (3 * cubicA); // Ren: (25-6-45-3)
				}

				if (cubicDelta == 0 & cubicQ == 0 & cubicP == 0)
				{
					cubicRoot1 = Math.Pow(cubicD / cubicA, oneThird) - 1; // Ren: (25-6-45-4)
					cubicRoot2 = Math.Pow(cubicD / cubicA, oneThird) - 1; // Ren: (25-6-45-4)
					cubicRoot3 = Math.Pow(cubicD / cubicA, oneThird) - 1; // Ren: (25-6-45-4)
				}

	            // The roots above limitRatio are averaged or taken singly, depending on how many
	            // qualify. If none exceeds it, the section is marked for small eccentricity and NR
	            // stays 0.
	            if (cubicRoot1 > limitRatio & cubicRoot2 > limitRatio & cubicRoot3 > limitRatio) depthRatio = (cubicRoot1 + cubicRoot2 + cubicRoot3) / 3; // Ren: 1135
	            if (cubicRoot1 > limitRatio & cubicRoot2 > limitRatio & cubicRoot3 < limitRatio) depthRatio = (cubicRoot1 + cubicRoot2) / 2; // Ren: 1136
	            if (cubicRoot1 > limitRatio & cubicRoot2 < limitRatio & cubicRoot3 < limitRatio) depthRatio = cubicRoot1; // Ren: 1137
	            if (cubicRoot1 < limitRatio & cubicRoot2 > limitRatio & cubicRoot3 < limitRatio) depthRatio = cubicRoot2; // Ren: 1138
	            if (cubicRoot1 < limitRatio & cubicRoot2 < limitRatio & cubicRoot3 > limitRatio) depthRatio = cubicRoot3; // Ren: 1138
	            if (cubicRoot1 < limitRatio & cubicRoot2 > limitRatio & cubicRoot3 > limitRatio) depthRatio = (cubicRoot3 + cubicRoot2) / 2; // Ren: 1139
	            if (cubicRoot1 > limitRatio & cubicRoot2 < limitRatio & cubicRoot3 > limitRatio) depthRatio = (cubicRoot1 + cubicRoot3) / 2; // Ren: 1140
	            if (cubicRoot1 < limitRatio & cubicRoot2 < limitRatio & cubicRoot3 < limitRatio)
				{
					smallEccentricity = 1;
				}
				else
				{
		            // The tension steel stress follows from depthRatio. For example, depthRatio =
		            // 0.6 gives (535.5 - 378)/0.6 = 262.5. NR then comes from axial equilibrium
		            // with that stress.
		            steelStress = (535.5 - 630 * depthRatio) / depthRatio; // Ren: (25-6-51)
		            NR = (omega * 0.85 * fc * b * effectiveDepth * depthRatio + omega * fy1 * ass1 - omega * ass * steelStress) / 1000; // Ren: (25-6-50)
					capacityFound = true;
				}
			}

            // sectionState and reinforcementState are set only after NR is found, so at most one
            // of them, or smallEccentricity, ends up set for a given call.
            if (capacityFound)
            {
                // The section is flagged as needing a larger section when the applied force
                // (divided by 1000, same scale as NR) exceeds NR or steelEcc exceeds limitEcc;
                // otherwise its reinforcement is flagged as structural.
                if (nu / 1000 > NR | steelEcc > limitEcc)
                {
                    sectionState = 1;
                }
                else
                {
                    reinforcementState = 1;
                }
            }

			// The status blocks run in a fixed order, and a later one overwrites TheMessage2 and
			// TheMessageint2. With the flags this method sets, the final code is 0 (nothing set),
			// 2 (small eccentricity), 3 (section too small) or 6.
			TheMessage2 = "";
            TheMessageint2 = 0;
            if (largeEccentricity == 1)
            {
                TheMessage2 = "لامركزية كبيرة";
                TheMessageint2 = 1;
            }

            if (smallEccentricity == 1)
            {
                TheMessage1 = "لامركزية صغيرة يجب تغيير بيتا";
                TheMessageint2 = 2;
            }

            if (sectionState == 1)
            {
                TheMessage2 = "يجب تكبير المقطع غير كاف";
                TheMessageint2 = 3;
            }

            if (steelStressExceeded == 1)
            {
                TheMessage2 = "يجب تكبير لامقطع الاجهاد في الحديد المشدود أكبر من FY";
                TheMessageint2 = 4;
            }

            if (sectionState == 2)
            {
                TheMessage2 = "لامركزية صغيرة";
                TheMessageint2 = 5;
            }

            if (reinforcementState == 1)
            {
                TheMessage2 = "التسليح إنشائي";
                TheMessageint2 = 6;
            }

            if (ratioExceeded == 1)
            {
                TheMessage2 = "نسبة تسليح أكبر من المسموحة";
                TheMessageint2 = 7;
            }

            if (reinforcementState == 2)
            {
                TheMessage2 = "التسليح حسابي";
                TheMessageint2 = 8;
            }

        }

        /// <summary>
        /// NR is left in the shared field and scaled by 1/1000 like CheckRen's result. WithtPhi and
        /// Globals.FiCompressionControlledT are read as shared settings.
        /// </summary>
        public static void nForce(double AS, double nu, double h, double b, double L0, double fc, double fy)
        {
            double asOriginal;
            double ro, lam, ned, as1, p1, c1, beta, c2, AW, fpd, fdd;
            asOriginal = AS;
            ro = AS / (b * h);
            lam = L0 * Math.Sqrt(12) / b;
            c1 = 1;
            beta = 1;

            if (lam <= 40)
            {
                c1 = 1; // Eq. 10-78
            }
            else
            {
                c1 = 0.5; // Eq. 11-99
            }

            p1 = 0.006 * b * h; // Eq. 10-90
            ned = beta * nu / 0.56 / (0.85 * fc + 0.01 * fy); // Eq. 10-85
            as1 = 0.01 * ned;
            AW = p1;
            if (as1 > p1) AW = as1; // Eq. 10-86
            c2 = AW / (b * h);

            if (ro < c2) AS = 0;

            NR = (0.56 / (beta * c1)) * (0.85 * fc * h * b + fy * AS) / 1000;
            
            fpd = 1;
            if (WithtPhi == 1)
            {
                fpd = Globals.FiCompressionControlledT;
            }

            fdd = 0.8;
            NR = fpd * fdd * (0.85 * fc * (h * b - asOriginal) + fy * asOriginal) / 1000;

            // Eqs. A-3-2
            fpd = 0.9 - 0.5 * (nu / (0.85 * fc * h * b) - 0.1);
            if (fpd > 0.9) fpd = 0.9;
            if (fpd < 0.7) fpd = 0.7;
            NR = fpd * (0.85 * fc * (h * b - asOriginal) + fy * asOriginal) / 1000;
            fdd = 0.8;
        }

        //------------------------------------------------------------------------------
        public static void CalculateValues()
        {
            // Divides the full circle into InteractionCurveNO equal angles. For example, 8 curves
            // give steps of π/4.
            double jt;
            jt = 2 * Math.PI / Globals.InteractionCurveNO;
            for (int jj = 0; jj < Globals.InteractionCurveNO; jj++)
            {
                Globals.angle[jj] = jj * jt;
                // The per-angle arrays are overwritten on each call, so each row must be copied
                // into the Globals tables before the next angle runs. The Globals arrays must be
                // sized InteractionCurveNO × InteractionPointNO.
                CalculateValuesAngle(Globals.angle[jj]);
                
                for (int ii = 0; ii < Globals.InteractionPointNO; ii++)
                {
                    Globals.PaL[jj, ii] = PaLAngle[ii];
                    Globals.Mom2[jj, ii] = Mom2Angle[ii];
                    Globals.Mom3[jj, ii] = Mom3Angle[ii];
                    Globals.Mom[jj, ii] = MomAngle[ii];
                }
            }
        }

		/// <summary>
		/// Fills point 0 with the capped pure compression capacity and the last point with pure
		/// tension. The points in between come from stepping the neutral-axis depth down from the
		/// full rotated height. The method returns without touching the arrays if the section has
		/// fewer than three vertices.
		/// </summary>
		public static void CalculateValuesAngle0(double TheAngle)
		{
			// TheAngle in radian

			double angleDeg;
			angleDeg = System.Math.Round(TheAngle * 180 / Math.PI, 0);

			int istee = 0;
			double fi4 = 1;
			double fi = 1;
			double fi1 = 1;
			double fiBar = 0;
			double axCap = 0;
			int elasticCount = 0;
			int transitionCount = 0;
			int tensionCount = 0;
			if (istee == 0)
			{
				axCap = 0.8;
			}
			if (istee == 1)
			{
				axCap = 0.85;
			}

			// The ConcreteInteractionLaw values read below replace these phi factors and the axial
			// cap whenever WithtPhi is 1.
			if (WithtPhi == 0)
			{
				fi1 = 1;
				fi = 1;
			}

			if (WithtPhi == 1)
			{
				fi1 = Globals.FiTensionControlled;
				if (istee == 0) fi = Globals.FiCompressionControlledT;
				if (istee == 1) fi = Globals.FiCompressionControlledS;
			}

			//-----Variables

			double eps;
			double epsS;
			eps = 0.003;
			epsS = 0.002;

			int nn = secCoor1 != null ? (secCoor1.GetLength(0)) : 0;
			if (nn < 3) return;
			double[,] SecCoor = new double[nn, 2];
			double depth = 0;
			double MM;
			// If the concrete material is missing, fc is taken as 0 when choosing the interaction
			// law.
			if (!MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out var TheMat) || TheMat == null)
			{
				MM = 0;
			}
			else
			{
				MM = TheMat.fc;
			}

			ColumnInteractionLaw ConcreteInteractionLaw = ColumnInteractionLawSource.ForConcrete(MM, istee == 0);
			eps = ConcreteInteractionLaw.StrainCu;
			if (WithtPhi == 1)
			{
				fi1 = ConcreteInteractionLaw.PhiTension;
				fi = ConcreteInteractionLaw.PhiCompression;
				axCap = ConcreteInteractionLaw.AxialCap;
			}
			int m;
			m = Globals.SectionBarsNumber;
			double[,] SecBar = new double[m, 2];
			double[,] SecBar1 = new double[m, 2];
			double[] barArea = new double[m];
			double[] barProperty = new double[m];
			double[] barYield = new double[m];
			double[] barModulus = new double[m];
			double[] barDepth = new double[m];
			double[] barStrain = new double[m];
			double[] barForce = new double[m];
			double[] concreteForce = new double[Globals.InteractionPointNO];
			double poa;
			double cosA;
			double sinA;
			double blockDepth;
			double compressionArea;
			double grossArea = 0;
			double steelForce = 0;
			double steelMoment2 = 0;
			double steelMoment3 = 0;
			double centroid2 = 0;
			double centroid3 = 0;
			double depthStep = 0;
			double rotX2 = 0;
			double rotX1 = 0;
			double rotY2 = 0;
			double rotY1 = 0;
			double lineX2 = 0;
			double lineX1 = 0;
			double lineY2 = 0;
			double lineY1 = 0;
			double edgeX1 = 0;
			double edgeY1 = 0;
			double edgeX2 = 0;
			double edgeY2 = 0;
			double crossX = 0;
			double crossY = 0;
			double tolerance = 0.0000001;
			double beta1 = ConcreteInteractionLaw.Beta;
			double concreteStress = ConcreteInteractionLaw.ConcreteStress;
			double totalBarArea = 0;
			double maxBarDepth;
			int edge;
			double steelCapacity;
			double balancedDepth;
			int balancedFound;
			double momentFactor;
			int balancedIndex;

			for (int jl = 0; jl < m; jl++)
			{
				// SectionBar columns hold the property, x, y, area, yield strength and modulus of
				// each bar. x is negated on the way into SecBar, and the moment sums later use
				// these unrotated coordinates.
				barProperty[jl] = Globals.SectionBar[jl, 1];
				SecBar[jl, 0] = -Globals.SectionBar[jl, 2];
				SecBar[jl, 1] = Globals.SectionBar[jl, 3];
				barArea[jl] = Globals.SectionBar[jl, 4];
				barYield[jl] = Globals.SectionBar[jl, 5];
				barModulus[jl] = Globals.SectionBar[jl, 6];
				totalBarArea = totalBarArea + barArea[jl];
			}

			// Rotating by -TheAngle turns the section so that the compression face is on top.
			// Every depth afterwards is measured along the rotated y axis.
			cosA = Math.Cos(-TheAngle);
			sinA = Math.Sin(-TheAngle);

			int kl = 0;
			while (kl < nn)
			{
				SecCoor[kl, 0] = secCoor1[kl, 0] * cosA + secCoor1[kl, 1] * sinA;
				SecCoor[kl, 1] = -secCoor1[kl, 0] * sinA + secCoor1[kl, 1] * cosA;
				kl = kl + 1;
			}

			// poa is twice the largest absolute rotated y, so the compressed face sits at y =
			// poa/2.
			poa = Math.Abs(2 * SecCoor[0, 1]);
			for (int Jr = 0; Jr < nn; Jr++)
			{
				if (Math.Abs(2 * SecCoor[Jr, 1]) > poa) poa = Math.Abs(2 * SecCoor[Jr, 1]);
			}

			maxBarDepth = 0;
			for (int kj = 0; kj < m; kj++)
			{
				SecBar1[kj, 0] = SecBar[kj, 0] * cosA + SecBar[kj, 1] * sinA;
				SecBar1[kj, 1] = -SecBar[kj, 0] * sinA + SecBar[kj, 1] * cosA;
				// Bar coordinates are divided by 1000 to match the section coordinates, so
				// barDepth is measured from the compressed face in the same units as poa.
				barDepth[kj] = poa / 2 - SecBar1[kj, 1] / 1000;
				if (maxBarDepth < barDepth[kj]) maxBarDepth = barDepth[kj];
			}

			grossArea = 0;
			// This is the shoelace area of the unrotated polygon. The statement after the loop
			// adds the closing edge from the last vertex (edge = nn - 1) back to the first. The
			// area is multiplied by 1000000 to match the bar areas.
			for (edge = 0; edge < nn - 1; edge++)
			{
				grossArea = grossArea + (secCoor1[edge, 0] * secCoor1[edge + 1, 1] - secCoor1[edge + 1, 0] * secCoor1[edge, 1]) / 2;
			}

			grossArea = Math.Abs(grossArea + (secCoor1[edge, 0] * secCoor1[0, 1] - secCoor1[0, 0] * secCoor1[edge, 1]) / 2);

			steelCapacity = 0;
			for (int st = 0; st < m; st++)
			{
				steelCapacity = steelCapacity + barYield[st] * barArea[st];
			}
			// Pure compression is the net concrete area at concreteStress plus every bar at yield,
			// scaled by fi and axCap. Later points are clamped to this value.
			PaLAngle[0] = fi * axCap * (concreteStress * (grossArea * 1000000 - totalBarArea) + steelCapacity);
			MomAngle[0] = 0;
			Mom2Angle[0] = 0;
			Mom3Angle[0] = 0;

			// The tt loop covers depths from poa down to one depthStep. For example,
			// InteractionPointNO = 12 gives 10 depths, poa, 0.9·poa, …, 0.1·poa, stored in points
			// 1 to 10.
			depthStep = poa / (Globals.InteractionPointNO - 2);
			balancedDepth = maxBarDepth * (eps / (eps + epsS));
			balancedFound = 0;
			momentFactor = 1;
			balancedIndex = 1000;

			for (int tt = 0; tt < Globals.InteractionPointNO - 2; tt++)
			{
				steelForce = 0;
				steelMoment2 = 0;
				steelMoment3 = 0;
				centroid3 = 0;
				centroid2 = 0;
				depth = poa - tt * depthStep;
				double nx = poa - (tt + 1) * depthStep;
				// When the balanced depth (tension steel just reaching epsS) falls inside the
				// current step, that step uses the balanced depth instead. The first such step is
				// remembered in balancedIndex.
				if (balancedDepth <= depth & balancedDepth >= nx & balancedFound == 0)
				{
					depth = balancedDepth;
					balancedFound = 1;
					balancedIndex = tt;
				}
				blockDepth = depth * beta1;

				// These two points lie 1000 units either side of the block's lower boundary, at
				// rotated y = poa/2 - blockDepth, and are mapped back to the original coordinates.
				// rotY1 and rotY2 then recover that boundary's rotated height.
				lineX1 = -(poa / 2 - blockDepth) * sinA + 1000 * cosA;
				lineY1 = (poa / 2 - blockDepth) * cosA + 1000 * sinA;
				lineX2 = -(poa / 2 - blockDepth) * sinA - 1000 * cosA;
				lineY2 = (poa / 2 - blockDepth) * cosA - 1000 * sinA;

				rotX1 = lineX1 * cosA + lineY1 * sinA;
				rotY1 = -lineX1 * sinA + lineY1 * cosA;
				rotX2 = lineX2 * cosA + lineY2 * sinA;
				rotY2 = -lineX2 * sinA + lineY2 * cosA;

				int c1;
				c1 = -1;
				int c2;
				c2 = 0;
				double ek;
				ek = 0;
				// The compressed polygon gets each vertex above the boundary plus each crossing
				// point. That is at most one kept vertex and one crossing per edge, hence 2·nn
				// slots.
				double[,] GeoBar = new double[2 * nn, 2];

				double edgeLength = 0;
				double midX = 0;
				double midY = 0;
				double midDistance = 0;

				c2 = 0;

                for (c2 = 0; c2 < nn; c2++)
				{
					if (SecCoor[c2, 1] > rotY1 & SecCoor[c2, 1] > rotY2)
					{
						c1 = c1 + 1;
						GeoBar[c1, 0] = secCoor1[c2, 0];
						GeoBar[c1, 1] = secCoor1[c2, 1];
					}

					if (c2 != nn - 1)
					{
						edgeX1 = secCoor1[c2, 0];
						edgeY1 = secCoor1[c2, 1];
						edgeX2 = secCoor1[c2 + 1, 0];
						edgeY2 = secCoor1[c2 + 1, 1];

						// ek is the denominator of the line-line intersection. When it is zero the
						// edge is parallel to the boundary, so it is skipped.
						ek = (edgeX1 - edgeX2) * (lineY2 - lineY1) - (edgeY1 - edgeY2) * (lineX2 - lineX1);
						if (ek != 0)
						{
							crossX = ((edgeX1 * edgeY2 - edgeY1 * edgeX2) * (lineX2 - lineX1) - (edgeX1 - edgeX2) * (lineX2 * lineY1 - lineY2 * lineX1)) / ek;
							crossY = ((edgeX1 * edgeY2 - edgeY1 * edgeX2) * (lineY2 - lineY1) - (edgeY1 - edgeY2) * (lineX2 * lineY1 - lineY2 * lineX1)) / ek;
							edgeLength = Math.Sqrt(Math.Pow(edgeX1 - edgeX2, 2) + Math.Pow(edgeY1 - edgeY2, 2));
							midX = (edgeX1 + edgeX2) / 2;
							midY = (edgeY1 + edgeY2) / 2;
							midDistance = Math.Sqrt(Math.Pow(midX - crossX, 2) + Math.Pow(midY - crossY, 2));
							// A crossing counts only when it lies on the edge segment: its
							// distance from the edge midpoint must not exceed half the edge length
							// plus the tolerance.
							if (midDistance - edgeLength / 2 <= tolerance)
							{
								c1 = c1 + 1;
								GeoBar[c1, 0] = crossX;
								GeoBar[c1, 1] = crossY;
							}
						}
					}
				}

				// After the loop, c2 equals nn, so c2 - 1 is the last vertex. This block tests the
				// closing edge back to vertex 0, which the loop skipped.
				edgeX1 = secCoor1[c2 - 1, 0];
				edgeY1 = secCoor1[c2 - 1, 1];
				edgeX2 = secCoor1[0, 0];
				edgeY2 = secCoor1[0, 1];

				ek = (edgeX1 - edgeX2) * (lineY2 - lineY1) - (edgeY1 - edgeY2) * (lineX2 - lineX1);
				if (!(ek == 0))
				{
					crossX = ((edgeX1 * edgeY2 - edgeY1 * edgeX2) * (lineX2 - lineX1) - (edgeX1 - edgeX2) * (lineX2 * lineY1 - lineY2 * lineX1)) / ek;
					crossY = ((edgeX1 * edgeY2 - edgeY1 * edgeX2) * (lineY2 - lineY1) - (edgeY1 - edgeY2) * (lineX2 * lineY1 - lineY2 * lineX1)) / ek;
					edgeLength = Math.Sqrt(Math.Pow(edgeX1 - edgeX2, 2) + Math.Pow(edgeY1 - edgeY2, 2));
					midX = (edgeX1 + edgeX2) / 2;
					midY = (edgeY1 + edgeY2) / 2;
					midDistance = Math.Sqrt(Math.Pow(midX - crossX, 2) + Math.Pow(midY - crossY, 2));
					if (midDistance - edgeLength / 2 <= tolerance)
					{
						c1 = c1 + 1;
						GeoBar[c1, 0] = crossX;
						GeoBar[c1, 1] = crossY;
					}
				}

				compressionArea = 0;
				// The points are walked in reverse for the area and for the first moments, and the
				// closing pair is added after the loop. Dividing by 6·area gives the centroid of
				// the compressed block.
				for (c2 = c1; c2 > 0; c2--)
				{
					compressionArea = compressionArea + (GeoBar[c2, 0] * GeoBar[c2 - 1, 1] - GeoBar[c2 - 1, 0] * GeoBar[c2, 1]) / 2;
					centroid2 = centroid2 + (GeoBar[c2, 0] + GeoBar[c2 - 1, 0]) * (GeoBar[c2, 0] * GeoBar[c2 - 1, 1] - GeoBar[c2 - 1, 0] * GeoBar[c2, 1]);
					centroid3 = centroid3 + (GeoBar[c2, 1] + GeoBar[c2 - 1, 1]) * (GeoBar[c2, 0] * GeoBar[c2 - 1, 1] - GeoBar[c2 - 1, 0] * GeoBar[c2, 1]);
				}

				compressionArea = Math.Abs(compressionArea + (GeoBar[0, 0] * GeoBar[c1, 1] - GeoBar[c1, 0] * GeoBar[0, 1]) / 2);
				centroid2 = centroid2 + (GeoBar[c1, 0] + GeoBar[0, 0]) * (GeoBar[0, 0] * GeoBar[c1, 1] - GeoBar[c1, 0] * GeoBar[0, 1]);
				centroid3 = centroid3 + (GeoBar[0, 1] + GeoBar[c1, 1]) * (GeoBar[0, 0] * GeoBar[c1, 1] - GeoBar[c1, 0] * GeoBar[0, 1]);
				centroid2 = centroid2 / (compressionArea * 6);
				centroid3 = centroid3 / (compressionArea * 6);

				double compressedBarArea;
				int limitIndex;

				for (int jr = 0; jr < m; jr++)
				{
					// Strain varies linearly, with eps at the compressed face and compression
					// positive. For example, depth 300 and barDepth 250 with eps = 0.003 give
					// 0.0005. At |strain| ≥ epsS the force is capped at ±yield·area.
					barStrain[jr] = eps * (depth - barDepth[jr]) / depth;
					barForce[jr] = barModulus[jr] * barStrain[jr] * barArea[jr];
					if (System.Math.Abs(barStrain[jr]) >= epsS) 
					{
						if (barStrain[jr] < 0)
						{
							barForce[jr] = -barYield[jr] * barArea[jr];
						}
						
						if (barStrain[jr] > 0)
						{
							barForce[jr] = barYield[jr] * barArea[jr];
						}
					}
					steelForce = steelForce + barForce[jr];
					steelMoment2 = steelMoment2 + barForce[jr] * SecBar[jr, 0];
					steelMoment3 = steelMoment3 + barForce[jr] * SecBar[jr, 1];
				}

				compressedBarArea = 0;
				for (int jr = 0; jr < m; jr++)
				{
					if (barStrain[jr] > 0) compressedBarArea = compressedBarArea + barArea[jr];
				}

				// The area of bars in compression is subtracted from the concrete block so that
				// concrete is not counted where the bars sit.
				concreteForce[tt + 1] = (compressionArea - compressedBarArea / 1000000) * concreteStress * 1000000;
				fi4 = fi;


				// Phi is averaged over the bars in tension. Bars below epsS use fi, bars past
				// 0.005 use fi1, and bars between them are interpolated. For example, fi = 0.65,
				// fi1 = 0.9 and strain -0.0035 with epsS = 0.002 give 0.9 - 0.25·0.5 = 0.775.
				if (WithtPhi == 1)
				{
					double phiSum = 0;
					elasticCount = 0;
					transitionCount = 0;
					tensionCount = 0;

					for (int jr = 0; jr < m; jr++)
					{
						if (barStrain[jr] < 0 & System.Math.Abs(barStrain[jr]) < epsS)
						{
							elasticCount = elasticCount + 1;
						}

						if (barStrain[jr] < 0 & System.Math.Abs(barStrain[jr]) >= epsS & System.Math.Abs(barStrain[jr]) <= 0.005)
						{
							transitionCount = transitionCount + 1;
							fiBar = fi1 - (fi1 - fi) * (0.005 - System.Math.Abs(barStrain[jr])) / (0.005 - epsS);
							if (fiBar < fi) fiBar = fi;
							if (fiBar > fi1) fiBar = fi1;
							phiSum = phiSum + fiBar;
						}

						if (barStrain[jr] < 0 & System.Math.Abs(barStrain[jr]) > 0.005)
						{
							tensionCount = tensionCount + 1;
						}
					}

					if (elasticCount + transitionCount + tensionCount == 0)
					{
						fi4 = fi;
					}
					else
					{
						fi4 = (fi * elasticCount + phiSum + fi1 * tensionCount) / (elasticCount + transitionCount + tensionCount);
						if (fi4 < fi) fi4 = fi;
						if (fi4 > fi1) fi4 = fi1;
					}
				}

				PaLAngle[tt + 1] = steelForce + concreteForce[tt + 1];

				// A point with net tension takes the tension phi fi1. Every point is then clamped
				// to the pure compression value PaLAngle[0].
				if (PaLAngle[tt + 1] < 0)
				{
					fi4 = fi1;
				}
				PaLAngle[tt + 1] = fi4 * (steelForce + concreteForce[tt + 1]);
				if (PaLAngle[tt + 1] > PaLAngle[0]) PaLAngle[tt + 1] = PaLAngle[0];

				limitIndex = balancedIndex;
				if (angleDeg == 0 | angleDeg == 90 | angleDeg == 180 | angleDeg == 270) limitIndex = balancedIndex + 1;
                // Beyond the balanced step (one step later at 0°, 90°, 180° and 270°), each
                // compressive point multiplies momentFactor by 1.1 again, so it compounds: three
                // steps give 1.331. It resets to 1 otherwise.
                if (tt > limitIndex & PaLAngle[tt + 1] >= 0 & WithtPhi == 1)
				{
					momentFactor = 1.1 * momentFactor;
				}
				else
				{
					momentFactor = 1;
				}
				// Moments add the concrete force at its centroid (scaled by 1000 to match the bar
				// coordinates) to the bar moments. MomAngle is their resultant magnitude.
				Mom2Angle[tt + 1] = momentFactor * fi4 * (concreteForce[tt + 1] * centroid2 * 1000 + steelMoment2);
                Mom3Angle[tt + 1] = momentFactor * fi4 * (concreteForce[tt + 1] * centroid3 * 1000 + steelMoment3);
				MomAngle[tt + 1] = System.Math.Sqrt(System.Math.Pow(Mom2Angle[tt + 1], 2) + System.Math.Pow(Mom3Angle[tt + 1], 2));
			}

			PaLAngle[Globals.InteractionPointNO - 1] = fi1 * -steelCapacity;
			MomAngle[Globals.InteractionPointNO - 1] = 0;
			Mom2Angle[Globals.InteractionPointNO - 1] = 0;
			Mom3Angle[Globals.InteractionPointNO - 1] = 0;

			// At exact quarter angles, point 1 is forced equal to the pure compression point.
			if (TheAngle == 0 | TheAngle == Math.PI / 2 | TheAngle == Math.PI | TheAngle == 3 * Math.PI / 2 | TheAngle == 2 * Math.PI)
			{
				PaLAngle[1] = PaLAngle[0];
			}
		}
    }
}
