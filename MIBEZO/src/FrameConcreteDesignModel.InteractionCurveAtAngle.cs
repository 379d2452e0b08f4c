/*
 * Builds a biaxial interaction diagram for a reinforced concrete section at one neutral-axis
 * angle, and estimates a required gross section area. CalculateValuesAngle rotates the section
 * outline and the bars, then steps the neutral-axis depth from the full rotated depth toward zero.
 * At each depth it calls CalculateFactoredForces through the local bzw wrapper for the factored
 * axial force and two moments. Results go into the shared arrays PaLAngle, Mom2Angle, Mom3Angle
 * and MomAngle: index 0 holds the squash capacity, the last index pure tension, and points above
 * the axial cap are clipped. GetAcr uses the same concrete law, plus the steel material, to size a
 * section for the load P.
 */
using System;
using System.Linq;
using MIBEZO.Classes;

namespace MIBEZO
{
    partial class FrameConcreteDesignModel
    {
        //------------------------------------------------------

        public static void CalculateValuesAngle(double TheAngle)
        {

            double TheAngelDegree = Math.Round((TheAngle * 180) / Math.PI, 0);
            // conc is fixed at 0, so only the conc == 0 branches below run, and ForConcrete
            // receives true.
            int conc = 0;

            double AxCap = 0;
            double phi = 1.0, phic = 1.0, phit = 1.0;
            if (conc == 0)
                AxCap = 0.8;
            if (conc == 1)
                AxCap = 0.85;
            // These factors are defaults: with WithtPhi == 1 the concrete law below overwrites
            // phit, phic and AxCap. Any other WithtPhi value keeps the factors at 1.0 and AxCap at
            // 0.8.
            if (WithtPhi == 0)
            {
                phit = 1.0;
                phic = 1.0;
            }
            if (WithtPhi == 1)
            {
                phit = Globals.FiTensionControlled;
                if (conc == 0)
                    phic = Globals.FiCompressionControlledT;
                if (conc == 1)
                    phic = Globals.FiCompressionControlledS;
            }
            double x1, x2, y1, y2, yi;
            double xs, ys;
            double strainC = 0.003;
            double strainSy = 0.002;
            double tol = 0.0000001;

            // Section Properties
            int secPointNo = secCoor1 != null ? secCoor1.GetLength(0) : 0;
            // Fewer than three outline points cannot enclose an area, so the method returns and
            // leaves the result arrays as they were.
            if (secPointNo < 3)
                return;
            double[,] secCoor2 = new double[secPointNo, 2];
            double Fss;
            double FssM2, FssM3;
            double n, yExt;
            double c = 0;

            // Concrete stress and strength reduction factors from the concrete law
            double fc = Core.Model.MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out var concreteMat) && concreteMat != null ? concreteMat.fc : 0;
            var concreteLaw = ColumnInteractionLawSource.ForConcrete(fc, conc == 0);
            // The law's ultimate strain replaces the 0.003 default before any depth is evaluated.
            strainC = concreteLaw.StrainCu;
            if (WithtPhi == 1)
            {
                phit = concreteLaw.PhiTension;
                phic = concreteLaw.PhiCompression;
                AxCap = concreteLaw.AxialCap;
            }

            // Section bar properties
            int SectionBarsNumber = Globals.SectionBarsNumber;
            double[,] Coor1 = new double[SectionBarsNumber, 2];
            double[,] Coor2 = new double[SectionBarsNumber, 2];
            double[] AriaBar = new double[SectionBarsNumber];
            double[] AriaBar2 = new double[SectionBarsNumber];
            double[] FyBar = new double[SectionBarsNumber];
            double[] EBar = new double[SectionBarsNumber];
            double[] ds = new double[SectionBarsNumber];
            double[] strainS = new double[SectionBarsNumber];
            double[] Fsi = new double[SectionBarsNumber];

            // Intercation diagram coordinates
            double[] Pn2 = new double[Globals.InteractionPointNO];

            // Determination of neutral axis specific location
            double area = 0;
            Fss = 0; // compression
            FssM2 = 0;
            FssM3 = 0;

            double xcg = 0, ycg = 0;
            double xi, xj, yj, xxi, xxj, yyi, yyj;
            xi = 0;
            xj = 0;
            yi = 0;
            yj = 0;

            xxi = 0;
            xxj = 0;
            yyi = 0;
            yyj = 0;
            x1 = 0;
            y1 = 0;
            x2 = 0;
            y2 = 0;
            xs = 0;
            ys = 0;


            double beta = concreteLaw.Beta;

            double Aconc = 0;
            int i;
            double concMPa = concreteLaw.ConcreteStress;


            // SectionBar columns 2 and 3 are bar coordinates, 4 the area, 5 the yield stress and 6
            // the modulus. Aconc sums the bar areas so they can be deducted from the gross
            // concrete area in the squash load.
            for (i = 0; i < SectionBarsNumber; i++)
            {
                AriaBar2[i] = Globals.SectionBar[i, 1];
                Coor1[i, 0] = Globals.SectionBar[i, 2];
                Coor1[i, 1] = Globals.SectionBar[i, 3];
                AriaBar[i] = Globals.SectionBar[i, 4];

                FyBar[i] = Globals.SectionBar[i, 5];
                EBar[i] = Globals.SectionBar[i, 6];
                Aconc = Aconc + AriaBar[i];
            }

            // cos(-θ) and sin(-θ) turn every point counter-clockwise by TheAngle. For example, at
            // 90° the point (1, 0) becomes (0, 1).
            double cosa = Math.Cos(-TheAngle);
            double sina = Math.Sin(-TheAngle);
            for (int k = 0; k < secPointNo; k++) // D
            {
                secCoor2[k, 0] = secCoor1[k, 0] * cosa + secCoor1[k, 1] * sina; // D 
                secCoor2[k, 1] = -secCoor1[k, 0] * sina + secCoor1[k, 1] * cosa; // D
            }

            // yExt is the extreme compression fibre of the rotated outline and yextN the opposite
            // fibre. Their difference d is the full depth, and a zero-depth outline returns early.
            yExt = secCoor2[0, 1]; // D
            double yextN = secCoor2[0, 1];  // D
            for (int i1 = 0; i1 < secPointNo; i1++)
            {
                double yCoord = secCoor2[i1, 1];
                if (yCoord > yExt)  // D
                    yExt = yCoord;
                if (yCoord < yextN) // D
                    yextN = yCoord;
            }

            double d = yExt - yextN;
            if (d < 1E-9)
            return;

            double dMax = 0;

            for (int i1 = 0; i1 < SectionBarsNumber; i1++)
            {
                Coor2[i1, 0] = Coor1[i1, 0] * cosa + Coor1[i1, 1] * sina; // D
                Coor2[i1, 1] = -Coor1[i1, 0] * sina + Coor1[i1, 1] * cosa; // D
                // ds is each bar's depth below yExt and dMax is the deepest bar. Bar y coordinates
                // are divided by 1000 here, while outline coordinates are used as stored.
                ds[i1] = yExt - Coor2[i1, 1] / 1000.0;  // D
                if (dMax < ds[i1])
                    dMax = ds[i1];
            }



            // Section Area Calculation
            area = 0;
            // Shoelace formula on the unrotated outline, since rotation does not change area. The
            // term after the loop closes the polygon from the last vertex back to the first, and
            // Abs makes the result independent of vertex order.
            for (i = 0; i < secPointNo - 1; i++)
            {
                area += ((secCoor1[i, 0] * secCoor1[i + 1, 1]) - (secCoor1[i + 1, 0] * secCoor1[i, 1])) / 2; // 2D polygon area formula
            }
            area = Math.Abs(area + (secCoor1[i, 0] * secCoor1[0, 1] - secCoor1[0, 0] * secCoor1[i, 1]) / 2);

            // Steel bars squash value ***

            double totalSteelForce = 0;
            for (int k = 0; k < SectionBarsNumber; k++)
            {
                totalSteelForce = totalSteelForce + FyBar[k] * AriaBar[k];
            }

            // Column squash capacity

            PaLAngle[0] = phic * AxCap * ((concMPa * (area * 1000000 - Aconc)) + totalSteelForce);
            MomAngle[0] = 0;
            Mom2Angle[0] = 0;
            Mom3Angle[0] = 0;


            // Factored axial force and moments about the bar axes for a neutral axis at depth
            // cDepth below the extreme compression fibre of the rotated section.
            void bzw(double cDepth, out double pN, out double mN2, out double mN3)
            {
                // A new state is built on every call from the captured locals. The arrays inside
                // it are references, so every call works on the same strainS, Fsi and ds buffers.
                // It passes the unrotated bar coordinates Coor1 together with the rotated outline.
                InteractionState st = new InteractionState
                {
                    beta = beta, yExt = yExt, sina = sina, cosa = cosa, secPointNo = secPointNo, secCoor2 = secCoor2,
                    tol = tol, strainSy = strainSy, strainS = strainS, strainC = strainC, ds = ds, EBar = EBar,
                    FyBar = FyBar, Fsi = Fsi, AriaBar = AriaBar, Coor1 = Coor1, SectionBarsNumber = SectionBarsNumber,
                    concMPa = concMPa, phic = phic, phit = phit
                };
                CalculateFactoredForces(cDepth, out pN, out mN2, out mN3, ref st);
            }

            //  N.A. Depth increa se
            n = d / (Globals.InteractionPointNO - 2);
            double lastPointHeight = dMax * (strainC / (strainC + strainSy));
            int tensionControlDepth = 0;
            int checkPointNo = 1000;

            // Depths run from d down to n in N-2 equal steps. With InteractionPointNO = 12 and d =
            // 0.5, n = 0.05 and c = 0.5, 0.45 … 0.05 fills indices 1 to 10. Index 10 is later
            // replaced by the tension point.
            for (int i1 = 0; i1 < Globals.InteractionPointNO - 2; i1++)
            {
                c = d - i1 * n;

                double cNext = d - (i1 + 1) * n;
                if (lastPointHeight <= c & lastPointHeight >= cNext & tensionControlDepth == 0)
                {
                    tensionControlDepth = 1;
                    checkPointNo = i1;
                }
                bzw(c, out var Psi, out var Mun, out var Mvn);
                PaLAngle[i1 + 1] = Psi;
                Mom2Angle[i1 + 1] = Mun;
                Mom3Angle[i1 + 1] = Mvn;
                MomAngle[i1 + 1] = Math.Sqrt(Mun * Mun + Mvn * Mvn);
            }

            // Pure tension puts every bar at -Fy·A with no concrete. The moments are these forces
            // times the unrotated bar coordinates, so this point does not depend on the angle
            // before phit is applied.
            double psibarSum = 0, resultantX = 0, resultantY = 0;

            for (int k = 0; k < SectionBarsNumber; k++)
            {
                var psiBarsum = -FyBar[k] * AriaBar[k];
                psibarSum = psibarSum + psiBarsum;
                resultantX = resultantX + psiBarsum * Coor1[k, 0];
                resultantY = resultantY + psiBarsum * Coor1[k, 1];
            }

            var mulastpoint = System.Math.Sqrt(resultantX * resultantX + resultantY * resultantY);

            int lastPoint = Globals.InteractionPointNO - 1;
            PaLAngle[lastPoint] = phit * psibarSum;
            Mom2Angle[lastPoint] = phit * resultantX;
            Mom3Angle[lastPoint] = phit * resultantY;
            MomAngle[lastPoint] = phit * mulastpoint;

            if (Globals.InteractionPointNO >= 3)
            {
                // pMaxLocal is the capped squash load. The search brackets depth between 2% of d
                // and a very deep axis. For d = 0.5 and beta = 0.85, cMin = 0.01 and cMax = max(4,
                // 0.588 + 0.5) = 4.
                double pMaxLocal = PaLAngle[0];
                double cMin = System.Math.Max(d * 0.02, 0.0001);
                double cMax = System.Math.Max(d * 8.0, d / System.Math.Max(beta, 0.65) + d);
                double pMinLocal, m2Min, m3Min;
                bool minPointReplaced = false;

                bzw(cMin, out pMinLocal, out m2Min, out m3Min);
                bzw(cMax, out var pMaxLocal2, out m2Min, out m3Min);
                // Refinement runs only when the shallow axis gives less than the cap and the deep
                // axis reaches it. Otherwise no crossing is known and only the clipping below
                // applies.
                if (pMinLocal < pMaxLocal && pMaxLocal2 >= pMaxLocal)
                {
                    double pMinBracket = 0;
                    // Bisection keeps the half whose axial force stays at or below the cap,
                    // treating larger depth as giving larger force. Fifty halvings shrink the
                    // bracket by a factor of 2^50.
                    for (int refine = 0; refine < 50; refine++)
                    {
                        double cMid2 = 0.5 * (cMin + cMax);
                        bzw(cMid2, out pMinBracket, out m2Min, out m3Min);
                        if (pMinBracket > pMaxLocal)
                            cMax = cMid2;
                        else
                            cMin = cMid2;
                    }
                    // The midpoint of the final bracket gives the moments where the curve meets
                    // the cap. Index 1 takes the cap load with those moments, and index 0 becomes
                    // the pure axial point at the cap.
                    bzw(0.5 * (cMin + cMax), out pMinBracket, out m2Min, out m3Min);
                    PaLAngle[1] = pMaxLocal;
                    Mom2Angle[1] = m2Min;
                    Mom3Angle[1] = m3Min;
                    MomAngle[1] = System.Math.Sqrt(m2Min * m2Min + m3Min * m3Min);
                    PaLAngle[0] = pMaxLocal;
                    Mom2Angle[0] = 0;
                    Mom3Angle[0] = 0;
                    MomAngle[0] = 0;
                    minPointReplaced = true;
                }

                // Any intermediate point above the cap is flattened to it. When a crossing was
                // found, it also takes the crossing moments, so the plateau is a single point
                // repeated.
                for (int pointIndex = 1; pointIndex < lastPoint; pointIndex++)
                {
                    if (PaLAngle[pointIndex] > pMaxLocal)
                    {
                        PaLAngle[pointIndex] = pMaxLocal;
                        if (minPointReplaced)
                        {
                            Mom2Angle[pointIndex] = Mom2Angle[1];
                            Mom3Angle[pointIndex] = Mom3Angle[1];
                            MomAngle[pointIndex] = MomAngle[1];
                        }
                    }
                }
            }

            // The pure tension point moves to the second-last slot with its moments. The last slot
            // keeps the same axial force with zero moment, so the curve ends on the axial axis.
            if (lastPoint >= 2)
            {
                int secondLastPoint = lastPoint - 1;
                PaLAngle[secondLastPoint] = PaLAngle[lastPoint];
                Mom2Angle[secondLastPoint] = Mom2Angle[lastPoint];
                Mom3Angle[secondLastPoint] = Mom3Angle[lastPoint];
                MomAngle[secondLastPoint] = MomAngle[lastPoint];

                Mom2Angle[lastPoint] = 0;
                Mom3Angle[lastPoint] = 0;
                MomAngle[lastPoint] = 0;
            }
        }

        /// <summary>
        /// Returns the gross area needed to carry P, from P·1000 = phic·AxCap·Acr·(concMPa +
        /// ratio·fy). Here ratio is the steel fraction of the gross area, and the bar area is not
        /// deducted from the concrete.
        /// </summary>
        public static double GetAcr(double ratio)
        {


            double Acr = 0;


            //  ' To calculate the concrete stress 
            StructuralMaterial Concrete = Core.Model.MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out var concreteMat1) && concreteMat1 != null ? concreteMat1 : null;
            double fc = Concrete != null ? Concrete.fc : 0;

            // Steel Yeild from the Material Table
            StructuralMaterial mat = Core.Model.MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out var material) && material != null ? material : null;

            // If either material is not found, its strength is taken as 0.
            double MinYeild = mat != null ? mat.MinYeildFy : 0;

            double phic;
            var concreteLaw = ColumnInteractionLawSource.ForConcrete(fc, true);
            // Unlike CalculateValuesAngle, AxialCap always comes from the law, and only phic
            // depends on WithtPhi.
            phic = WithtPhi == 1 ? concreteLaw.PhiCompression : 1;
            double AxCap = concreteLaw.AxialCap;
            double concMPa = concreteLaw.ConcreteStress;
            // Example: P = 1000, phic = 0.65, AxCap = 0.8, concMPa = 25.5, ratio = 0.01 and yield
            // 420 give 1,000,000 / (0.52 · 29.7) ≈ 64,750.
            Acr = (P * 1000) / (phic * AxCap * (concMPa + ratio * MinYeild));

            return Acr;
        }

    }

}
