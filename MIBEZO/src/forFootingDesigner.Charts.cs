using System;

namespace MIBEZO
{
    internal partial class forFootingDesigner
    {
        /// <summary>
        /// Fills the chart tables read by CalculateAllForDisplacements: the depth factor M0 by DF_B,
        /// the layer factor M1 by H_B and BLM1, the embedment factor If_If by ms_If, DF_B_If and
        /// B_L_If, the average stress influence Iav by b_H and a_H, and the HCBb breakpoints of the
        /// consolidation correction. Every breakpoint list is strictly increasing. The tables do not
        /// change, so they are built on the first call only.
        /// </summary>
        static void Filllll()
        {
            if (DF_B != null)
            {
                return;
            }

            // Depth factor μ0 against Df/B for the immediate settlement s = μ0 μ1 q B / E (revised
            // chart of the Janbu–Bjerrum–Kjaernsli method, one curve for all L/B). The curve is
            // read at the anchors below and linearly interpolated to steps of 0.1 from 0 to 20;
            // M0[200] is used for every Df/B of 20 and more.
            double[] anchorX = new double[11] { 0.0, 0.5, 1.0, 2.0, 3.0, 4.0, 6.0, 8.0, 10.0, 15.0, 20.0 };
            double[] anchorY = new double[11] { 1.0, 0.955, 0.93, 0.9, 0.885, 0.875, 0.86, 0.852, 0.846, 0.836, 0.83 };
            DF_B = new double[201];
            M0 = new double[201];
            for (int i = 0; i <= 200; i++)
            {
                double x = i * 0.1;
                DF_B[i] = x;
                M0[i] = anchorY[10];
                for (int k = 0; k < 10; k++)
                {
                    if (x <= anchorX[k + 1])
                    {
                        M0[i] = anchorY[k] + (anchorY[k + 1] - anchorY[k]) * (x - anchorX[k]) / (anchorX[k + 1] - anchorX[k]);
                        break;
                    }
                }
            }

            // Layer factor μ1 against H/B for B/L = 0 (strip), 0.1, 0.2, 0.5 and 1 (square). μ1 is
            // the average settlement of a flexible uniformly loaded rectangle on an undrained layer
            // (ν = 0.5) of thickness H over a rigid base, in units of q B / E: Steinbrenner's corner
            // solution (for ν = 0.5 only its F1 term remains) times (1 − ν²) = 0.75, summed over the
            // four corners of each point and averaged over the area. H_B[0] = 0 gives μ1 = 0; the
            // other rows run from 0.1 to 1000 at 35 steps per decade.
            BLM1 = new double[5] { 0.0, 0.1, 0.2, 0.5, 1.0 };
            H_B = new double[142];
            M1 = new double[142, 5];
            const int nGrid = 24;
            for (int i = 1; i < 142; i++)
            {
                H_B[i] = Math.Pow(10.0, -1.0 + (i - 1) / 35.0);
                double h = H_B[i];
                for (int id = 0; id <= 4; id++)
                {
                    double sum = 0.0;
                    if (BLM1[id] == 0.0)
                    {
                        // Strip: a point at x from one edge is the corner of two half-strips on
                        // each side.
                        for (int a = 0; a < nGrid; a++)
                        {
                            double x = (a + 0.5) / nGrid * 0.5;
                            sum += 2.0 * (StripCornerSettlement(x, h) + StripCornerSettlement(1.0 - x, h));
                        }
                        sum /= nGrid;
                    }
                    else
                    {
                        // Width 1 and length 1/(B/L); one quarter is sampled by symmetry.
                        double len = 1.0 / BLM1[id];
                        for (int a = 0; a < nGrid; a++)
                        {
                            double x = (a + 0.5) / nGrid * 0.5;
                            for (int b = 0; b < nGrid; b++)
                            {
                                double y = (b + 0.5) / nGrid * len / 2.0;
                                sum += CornerSettlement(x, y, h) + CornerSettlement(1.0 - x, y, h) + CornerSettlement(x, len - y, h) + CornerSettlement(1.0 - x, len - y, h);
                            }
                        }
                        sum /= nGrid * nGrid;
                    }
                    M1[i, id] = 0.75 * sum;
                }
            }

            // Embedment factor for a footing at depth Df (Fox's method): the mean settlement of the
            // loaded rectangle at depth Df from Mindlin's point-load solution, integrated over the
            // area, divided by the same at the surface. Indexes are [Poisson's ratio, Df/B, B/L]
            // with ratios 0.3/0.4/0.5, Df/B 0.2/0.4/0.6/1.0 and B/L 0.2/0.5/1.0 (L/B 5, 2, 1).
            ms_If = new double[3] { 0.3, 0.4, 0.5 };
            DF_B_If = new double[4] { 0.2, 0.4, 0.6, 1.0 };
            B_L_If = new double[3] { 0.2, 0.5, 1.0 };
            If_If = new double[3, 4, 3]
            {
                { { 0.951, 0.930, 0.902 }, { 0.899, 0.857, 0.808 }, { 0.852, 0.796, 0.738 }, { 0.780, 0.709, 0.650 } },
                { { 0.970, 0.955, 0.932 }, { 0.927, 0.893, 0.848 }, { 0.886, 0.836, 0.779 }, { 0.818, 0.749, 0.689 } },
                { { 0.985, 0.976, 0.960 }, { 0.953, 0.926, 0.886 }, { 0.917, 0.873, 0.818 }, { 0.852, 0.786, 0.723 } }
            };

            // Average vertical stress increase over a layer of thickness H under the centre of the
            // footing, as a fraction of q: four times the depth-average (0 to H) of the Boussinesq
            // stress under the corner of a b × l quarter (the average-influence chart by b/H and
            // l/H). Rows are b/H from 0.1 to 10 at 59 steps per decade, columns l/H in a_H.
            b_H = new double[119];
            a_H = new double[9] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.8, 1.0, 2.0 };
            Iav = new double[119, 9];
            const int nDepth = 200;
            for (int i = 0; i < 119; i++)
            {
                b_H[i] = Math.Pow(10.0, -1.0 + i / 59.0);
                for (int id = 0; id <= 8; id++)
                {
                    // Simpson's rule over z from 0 to 1 (H = 1).
                    double sum = CornerStress(b_H[i], a_H[id], 0.0) + CornerStress(b_H[i], a_H[id], 1.0);
                    for (int k = 1; k < nDepth; k++)
                    {
                        sum += (k % 2 == 1 ? 4.0 : 2.0) * CornerStress(b_H[i], a_H[id], (double)k / nDepth);
                    }
                    Iav[i, id] = 4.0 * sum / (3.0 * nDepth);
                }
            }

            // Layer thickness over the equivalent circle diameter at which the seven settlement
            // ratio values of the consolidation correction (linear in the pore pressure parameter
            // A) are given; the ratio for A = 0 follows the circular-footing curve (0.67 at 0.25,
            // 0.50 at 0.5, 0.30 at 2).
            HCBb = new double[7] { 0.25, 0.5, 1.0, 2.0, 2.5, 3.0, 4.0 };

            // Settlement at the corner of a uniformly loaded b × l rectangle on a layer of thickness h
            // with ν = 0.5, without the q (1 − ν²) / E factor: b times Steinbrenner's F1 term.
            static double CornerSettlement(double b, double l, double h)
            {
                if (b <= 0.0 || l <= 0.0)
                {
                    return 0.0;
                }
                double m = l / b;
                double n = h / b;
                double t1 = m * Math.Log((1.0 + Math.Sqrt(m * m + 1.0)) * Math.Sqrt(m * m + n * n) / (m * (1.0 + Math.Sqrt(m * m + n * n + 1.0))));
                double t2 = Math.Log((m + Math.Sqrt(m * m + 1.0)) * Math.Sqrt(1.0 + n * n) / (m + Math.Sqrt(m * m + n * n + 1.0)));
                return b * (t1 + t2) / Math.PI;
            }

            // CornerSettlement for an infinitely long side: the F1 term tends to ln(1 + n²) / 2π.
            static double StripCornerSettlement(double b, double h)
            {
                if (b <= 0.0)
                {
                    return 0.0;
                }
                double n = h / b;
                return b * Math.Log(1.0 + n * n) / (2.0 * Math.PI);
            }

            // Boussinesq vertical stress under the corner of a uniformly loaded b × l rectangle at
            // depth z, as a fraction of the load (0.25 at z = 0).
            static double CornerStress(double b, double l, double z)
            {
                double r3 = Math.Sqrt(b * b + l * l + z * z);
                if (z <= 0.0)
                {
                    return 0.25;
                }
                double first = Math.Atan(b * l / (z * r3));
                double second = b * l * z / r3 * (1.0 / (b * b + z * z) + 1.0 / (l * l + z * z));
                return (first + second) / (2.0 * Math.PI);
            }
        }
    }
}
