/*
 * Turns each frame element's distributed loads into equivalent end forces and moments on the
 * element's local axes, in two passes over every element. The first pass takes each load's uniform
 * value over the whole span, and the second takes up to two partial linear (trapezoidal) segments
 * per load. Loads given along global X, Y or Z are first projected onto the three local axes
 * through the element's TLineElement matrix, and each nonzero share is then handled as a local
 * load. Results are added into ELforceEX, the running total per element, and also kept per load in
 * ELforceEXD; ApplyConsistentMemberLoads and RLEndClearLoads run after both passes. The static
 * helpers clip a point or linear load to one piece of a span and emit it through a callback as a
 * SpanLoad measured from the piece's start.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        /// <summary>
        /// Reads the load tables with the 1-based element number i and load number k, and writes
        /// the 0-based row i - 1 of the result arrays. ELforceEX is only added to in this method
        /// and is never reset here, so the new loads land on whatever it held at entry.
        /// </summary>
        private void FramedistributedLoad()
        {
            // Both per-load arrays are reallocated, so each call starts from zeros. Because k runs
            // from 1 as the middle index, PreCheckMaxCases must be larger than every
            // LoadDNumber[i], or the writes throw IndexOutOfRangeException.
            ELforceEXD = new double[ElementNumberALL, PreCheckMaxCases, 12];
            // ELforceEXDself is reset to zeros here and is not written again in this method.
            ELforceEXDself = new double[ElementNumberALL, 12];

            // These scratch values are shared by every branch. Each branch assigns everything it
            // reads before using it, so no value carries over from one load to the next.
            double Fx1 = 0, Mz1 = 0, Fx2 = 0, Mz2 = 0, Fx3 = 0;
            double Fz1 = 0, Fz3 = 0;
            int Direction = 0, LoadType = 0;
            double ValueI1 = 0, ValueI2 = 0, Distance1 = 0, Distance2 = 0, W1X = 0, W2X = 0, W3X = 0, W1Y = 0, W2Y = 0, W3Y = 0, L = 0, L2 = 0, L3 = 0;

            for (int i = 1; i <= ElementNumberALL; i++)
            {
                // The code treats row r of the element's 3x3 TLineElement as local axis r, with
                // columns 0, 1 and 2 as its global X, Y and Z parts. Nine numbers and ElementL are
                // all that is read per element.
                double Lxpos = TLineElement[i - 1, 0, 0], Lypos = TLineElement[i - 1, 0, 1], Lzpos = TLineElement[i - 1, 0, 2];
                double Lxpos2 = TLineElement[i - 1, 1, 0], Lypos2 = TLineElement[i - 1, 1, 1], Lzpos2 = TLineElement[i - 1, 1, 2];
                double Lxpos3 = TLineElement[i - 1, 2, 0], Lypos3 = TLineElement[i - 1, 2, 1], Lzpos3 = TLineElement[i - 1, 2, 2];
                // L2 and L3 feed the shape-function terms below. A zero length would turn the
                // divisions by L into infinity or NaN.
                L = ElementL[i - 1]; L2 = L * L; L3 = L * L * L;

                for (int k = 1; k <= LoadDNumber[i]; k++)
                {
                    // Pass one: the uniform value of load k along the whole span. A zero uniform
                    // value skips the load here only; its partial segments are still read in pass
                    // two.
                    Fx2 = LoadDUniform[i, k];
                    if (Fx2 == 0) continue;
                    int uniformIsGlobal = 0;
                    // Slots 1..3 hold the value along local axes 0..2, and slot 0 is unused. A
                    // local load fills slot 1 only, and the component loop stops after that slot.
                    double[] ValueUniformForcesSet = new double[4];
                    ValueUniformForcesSet[1] = Fx2;
                    Direction = LoadDDirection[i, k];
                    LoadType = LoadDType[i, k];

                    // Global directions 3, 4 and 5 (X, Y, Z) take column 0, 1 or 2 of TLineElement
                    // as the share on each local axis. Example: a global X load of 10, where local
                    // axis 0 has the row (0.6, 0.8, 0), puts 6 along local axis 0.
                    if (Direction == 3)
                    {
                        ValueUniformForcesSet[1] = Fx2 * Lxpos;
                        ValueUniformForcesSet[2] = Fx2 * Lxpos2;
                        ValueUniformForcesSet[3] = Fx2 * Lxpos3;
                        uniformIsGlobal = 1;
                    }
                    else if (Direction == 4)
                    {
                        ValueUniformForcesSet[1] = Fx2 * Lypos;
                        ValueUniformForcesSet[2] = Fx2 * Lypos2;
                        ValueUniformForcesSet[3] = Fx2 * Lypos3;
                        uniformIsGlobal = 1;
                    }
                    else if (Direction == 5)
                    {
                        // Global Z is projected with the sign flipped, the same -1 that
                        // ConsistentLocalScale applies to its column 2.
                        ValueUniformForcesSet[1] = -Fx2 * Lzpos;
                        ValueUniformForcesSet[2] = -Fx2 * Lzpos2;
                        ValueUniformForcesSet[3] = -Fx2 * Lzpos3;
                        uniformIsGlobal = 1;
                    }

                    // For a global direction (uniformIsGlobal 1), every nonzero local component is processed,
                    // and Direction is overwritten with that component's local axis 0..2. For a
                    // local direction (uniformIsGlobal 0), only the first pass runs, through the break at the
                    // bottom. Direction is re-read from LoadDDirection for each k, so the
                    // overwrite does not leak into the next load.
                    for (int indexLload = 1; indexLload <= 3; indexLload++)
                    {
                        // Only components with a nonzero projected share produce end values.
                        if (ValueUniformForcesSet[indexLload] == 0) continue;
                        Fx2 = ValueUniformForcesSet[indexLload];
                        if (uniformIsGlobal == 1) Direction = indexLload - 1;

                        // On local axis 0, LoadType 1 fills slots 0 and 6 and LoadType 2 fills
                        // slots 3 and 9. Throughout the 12-slot vector, slot s and slot s + 6 hold
                        // the same quantity at the first and the second end.
                        if (Direction == 0)
                        {
                            if (LoadType == 1)
                            {
                                // Three-point Gauss-Legendre rule on 0..L: points L/2 -
                                // sqrt(0.6)·L/2, L/2 and L/2 + sqrt(0.6)·L/2 with weights 5L/18,
                                // 8L/18 and 5L/18. It integrates polynomials up to degree five
                                // exactly.
                                W1X = L / 2 - Math.Sqrt(0.6) * L / 2;
                                W2X = L / 2;
                                W3X = L / 2 + Math.Sqrt(0.6) * L / 2;
                                W1Y = 5 * L / 18; W2Y = 8 * L / 18; W3Y = 5 * L / 18;
                                // The value is weighted by the linear shape functions 1 - x/L and
                                // x/L, so each end gets half the total. Example: Fx2 = 3 and L = 4
                                // give Fx1 = Fx3 = 6.
                                Fx1 = Fx2 * ((1 - W1X / L) * W1Y + (1 - W2X / L) * W2Y + (1 - W3X / L) * W3Y);
                                Fx3 = Fx2 * (W1X / L * W1Y + W2X / L * W2Y + W3X / L * W3Y);
                                ELforceEX[i - 1, 0] += Fx1;
                                ELforceEX[i - 1, 6] += Fx3;
                                // ELforceEXD is assigned here rather than added to. The array
                                // starts at zero, and within one load the three local components
                                // of a single LoadType write separate slots, so nothing is
                                // overwritten. Pass two later adds its segments on top of the same
                                // k.
                                ELforceEXD[i - 1, k, 0] = Fx1;
                                ELforceEXD[i - 1, k, 6] = Fx3;
                            }
                            else if (LoadType == 2)
                            {
                                W1X = L / 2 - Math.Sqrt(0.6) * L / 2;
                                W2X = L / 2;
                                W3X = L / 2 + Math.Sqrt(0.6) * L / 2;
                                W1Y = 5 * L / 18; W2Y = 8 * L / 18; W3Y = 5 * L / 18;
                                // Same weighting as LoadType 1, but the results land in slots 3
                                // and 9 instead of 0 and 6.
                                Fz1 = Fx2 * ((1 - W1X / L) * W1Y + (1 - W2X / L) * W2Y + (1 - W3X / L) * W3Y);
                                Fz3 = Fx2 * (W1X / L * W1Y + W2X / L * W2Y + W3X / L * W3Y);
                                ELforceEX[i - 1, 3] += Fz1;
                                ELforceEX[i - 1, 9] += Fz3;
                                ELforceEXD[i - 1, k, 3] = Fz1;
                                ELforceEXD[i - 1, k, 9] = Fz3;
                            }
                        }

                        // Fixed-end values for a uniform load along local axis 1: a shear of qL/2
                        // at each end and end moments of ±qL²/12 in slots 5 and 11. Example: Fx2 =
                        // 2 and L = 6 give Fx1 = Fx3 = 6, Mz1 = 6 and Mz2 = -6.
                        if (Direction == 1)
                        {
                            if (LoadType == 1)
                            {
                                Fx1 = Fx2 * L / 2;
                                Fx3 = Fx1;
                                Mz1 = Fx2 * L2 / 12;
                                Mz2 = -Mz1;
                                ELforceEX[i - 1, 1] += Fx1;
                                ELforceEX[i - 1, 7] += Fx3;
                                ELforceEX[i - 1, 5] += Mz1;
                                ELforceEX[i - 1, 11] += Mz2;
                                ELforceEXD[i - 1, k, 1] = Fx1;
                                ELforceEXD[i - 1, k, 7] = Fx3;
                                ELforceEXD[i - 1, k, 5] = Mz1;
                                ELforceEXD[i - 1, k, 11] = Mz2;
                            }
                            else if (LoadType == 2)
                            {
                                // LoadType 2 weights the value by the slopes of the cubic Hermite
                                // shape functions: -6x/L² + 6x²/L³ for the shear, and 1 - 4x/L +
                                // 3x²/L² and -2x/L + 3x²/L² for the two moments. The results go to
                                // slots 2, 8, 4 and 10.
                                W1X = L / 2 - Math.Sqrt(0.6) * L / 2;
                                W2X = L / 2;
                                W3X = L / 2 + Math.Sqrt(0.6) * L / 2;
                                W1Y = 5 * L / 18; W2Y = 8 * L / 18; W3Y = 5 * L / 18;
                                // The integrands are quadratic, so the quadrature is exact. For a
                                // uniform value the shear sum is -1 and both moment sums are 0,
                                // which gives Fx1 = Fx2, Fx3 = -Fx2 and zero end moments.
                                Fx1 = (-6 * W1X / L2 + 6 * Math.Pow(W1X, 2) / L3) * W1Y;
                                Fx1 += (-6 * W2X / L2 + 6 * Math.Pow(W2X, 2) / L3) * W2Y;
                                Fx1 += (-6 * W3X / L2 + 6 * Math.Pow(W3X, 2) / L3) * W3Y;
                                Fx1 *= -Fx2;
                                Fx3 = -Fx1;
                                Mz1 = (1 - 4 * W1X / L + 3 * Math.Pow(W1X, 2) / L2) * W1Y;
                                Mz1 += (1 - 4 * W2X / L + 3 * Math.Pow(W2X, 2) / L2) * W2Y;
                                Mz1 += (1 - 4 * W3X / L + 3 * Math.Pow(W3X, 2) / L2) * W3Y;
                                Mz1 *= -Fx2;
                                Mz2 = (-2 * W1X / L + 3 * Math.Pow(W1X, 2) / L2) * W1Y;
                                Mz2 += (-2 * W2X / L + 3 * Math.Pow(W2X, 2) / L2) * W2Y;
                                Mz2 += (-2 * W3X / L + 3 * Math.Pow(W3X, 2) / L2) * W3Y;
                                Mz2 *= -Fx2;
                                ELforceEX[i - 1, 2] += Fx1;
                                ELforceEX[i - 1, 8] += Fx3;
                                ELforceEX[i - 1, 4] += Mz1;
                                ELforceEX[i - 1, 10] += Mz2;
                                ELforceEXD[i - 1, k, 2] = Fx1;
                                ELforceEXD[i - 1, k, 8] = Fx3;
                                ELforceEXD[i - 1, k, 4] = Mz1;
                                ELforceEXD[i - 1, k, 10] = Mz2;
                            }
                        }
                        // Along local axis 2 the shears go to slots 2 and 8 and the moments to
                        // slots 4 and 10, with the moment sign reversed compared with axis 1.
                        // Example: Fx2 = 2 and L = 6 give Mz1 = -6 and Mz2 = 6.
                        if (Direction == 2)
                        {
                            if (LoadType == 1)
                            {
                                Fx1 = Fx2 * L / 2;
                                Fx3 = Fx1;
                                Mz1 = -Fx2 * L2 / 12;
                                Mz2 = -Mz1;
                                ELforceEX[i - 1, 2] += Fx1;
                                ELforceEX[i - 1, 8] += Fx3;
                                ELforceEX[i - 1, 4] += Mz1;
                                ELforceEX[i - 1, 10] += Mz2;
                                ELforceEXD[i - 1, k, 2] = Fx1;
                                ELforceEXD[i - 1, k, 8] = Fx3;
                                ELforceEXD[i - 1, k, 4] = Mz1;
                                ELforceEXD[i - 1, k, 10] = Mz2;
                            }
                            else if (LoadType == 2)
                            {
                                W1X = L / 2 - Math.Sqrt(0.6) * L / 2;
                                W2X = L / 2;
                                W3X = L / 2 + Math.Sqrt(0.6) * L / 2;
                                W1Y = 5 * L / 18; W2Y = 8 * L / 18; W3Y = 5 * L / 18;
                                Fx1 = (-6 * W1X / L2 + 6 * Math.Pow(W1X, 2) / L3) * W1Y;
                                Fx1 += (-6 * W2X / L2 + 6 * Math.Pow(W2X, 2) / L3) * W2Y;
                                Fx1 += (-6 * W3X / L2 + 6 * Math.Pow(W3X, 2) / L3) * W3Y;
                                // Here the shear sum is scaled by +Fx2 rather than -Fx2, so a
                                // uniform value gives Fx1 = -Fx2 and Fx3 = Fx2. The moment sums
                                // are still scaled by -Fx2, and the results go to slots 1, 7, 5
                                // and 11.
                                Fx1 *= Fx2;
                                Fx3 = -Fx1;
                                Mz1 = (1 - 4 * W1X / L + 3 * Math.Pow(W1X, 2) / L2) * W1Y;
                                Mz1 += (1 - 4 * W2X / L + 3 * Math.Pow(W2X, 2) / L2) * W2Y;
                                Mz1 += (1 - 4 * W3X / L + 3 * Math.Pow(W3X, 2) / L2) * W3Y;
                                Mz1 *= -Fx2;
                                Mz2 = (-2 * W1X / L + 3 * Math.Pow(W1X, 2) / L2) * W1Y;
                                Mz2 += (-2 * W2X / L + 3 * Math.Pow(W2X, 2) / L2) * W2Y;
                                Mz2 += (-2 * W3X / L + 3 * Math.Pow(W3X, 2) / L2) * W3Y;
                                Mz2 *= -Fx2;
                                ELforceEX[i - 1, 1] += Fx1;
                                ELforceEX[i - 1, 7] += Fx3;
                                ELforceEX[i - 1, 5] += Mz1;
                                ELforceEX[i - 1, 11] += Mz2;
                                ELforceEXD[i - 1, k, 1] = Fx1;
                                ELforceEXD[i - 1, k, 7] = Fx3;
                                ELforceEXD[i - 1, k, 5] = Mz1;
                                ELforceEXD[i - 1, k, 11] = Mz2;
                            }
                        }
                        // A local load has just one component, so the loop ends after its first
                        // pass.
                        if (uniformIsGlobal == 0) break;
                    }
                }
            }

            // Pass two: up to two linear segments per load, each set by two end values and two end
            // positions given as fractions of L. These are added to whatever pass one wrote for
            // the same element and load.
            for (int i = 1; i <= ElementNumberALL; i++)
            {
                double Lxpos = TLineElement[i - 1, 0, 0], Lypos = TLineElement[i - 1, 0, 1], Lzpos = TLineElement[i - 1, 0, 2];
                double Lxpos2 = TLineElement[i - 1, 1, 0], Lypos2 = TLineElement[i - 1, 1, 1], Lzpos2 = TLineElement[i - 1, 1, 2];
                double Lxpos3 = TLineElement[i - 1, 2, 0], Lypos3 = TLineElement[i - 1, 2, 1], Lzpos3 = TLineElement[i - 1, 2, 2];
                L = ElementL[i - 1]; L2 = L * L; L3 = L * L * L;

                for (int k = 1; k <= LoadDNumber[i]; k++)
                {
                    // j = 0 reads Value1/Value2 with Distance1/Distance2, and j = 1 reads
                    // Value3/Value4 with Distance3/Distance4. Both segments share the load's
                    // single Direction and LoadType.
                    for (int j = 0; j < 2; j++)
                    {
                        if (j == 0)
                        {
                            ValueI1 = LoadDValue1[i, k];
                            ValueI2 = LoadDValue2[i, k];
                            // Fractions are turned into lengths and rounded to 15 decimals.
                            // Example: 0.25 and 0.75 on L = 8 give Distance1 = 2 and Distance2 =
                            // 6.
                            Distance1 = Math.Round(LoadDDistance1[i, k] * L, 15);
                            Distance2 = Math.Round(LoadDDistance2[i, k] * L, 15);
                        }
                        else
                        {
                            ValueI1 = LoadDValue3[i, k];
                            ValueI2 = LoadDValue4[i, k];
                            Distance1 = Math.Round(LoadDDistance3[i, k] * L, 15);
                            Distance2 = Math.Round(LoadDDistance4[i, k] * L, 15);
                        }
                        if (ValueI1 == 0 && ValueI2 == 0) continue;
                        // Segments shorter than CbPdTol are skipped, as are segments whose end
                        // values are both zero. This protects the divisions by (Distance2 -
                        // Distance1) below. Reversed distances are put in ascending order, with
                        // their end values swapped together.
                        if (Math.Abs(Distance2 - Distance1) < CbPdTol) continue;
                        if (Distance2 < Distance1) { double dt = Distance1; Distance1 = Distance2; Distance2 = dt; double vt = ValueI1; ValueI1 = ValueI2; ValueI2 = vt; }

                        Direction = LoadDDirection[i, k];
                        LoadType = LoadDType[i, k];

                        // Row 1 holds the start value and row 2 the end value, with columns 1..3
                        // for local axes 0..2. Row 0 and column 0 are unused.
                        double[,] ValueUniformForcesSet = new double[3, 4];
                        int trapezoidIsGlobal = 0;
                        ValueUniformForcesSet[1, 1] = ValueI1;
                        ValueUniformForcesSet[2, 1] = ValueI2;

                        // Both end values are projected with the same column as in pass one, so a
                        // linear global load stays linear on each local axis.
                        if (Direction == 3)
                        {
                            ValueUniformForcesSet[1, 1] = ValueI1 * Lxpos;
                            ValueUniformForcesSet[1, 2] = ValueI1 * Lxpos2;
                            ValueUniformForcesSet[1, 3] = ValueI1 * Lxpos3;
                            ValueUniformForcesSet[2, 1] = ValueI2 * Lxpos;
                            ValueUniformForcesSet[2, 2] = ValueI2 * Lxpos2;
                            ValueUniformForcesSet[2, 3] = ValueI2 * Lxpos3;
                            trapezoidIsGlobal = 1;
                        }
                        else if (Direction == 4)
                        {
                            ValueUniformForcesSet[1, 1] = ValueI1 * Lypos;
                            ValueUniformForcesSet[1, 2] = ValueI1 * Lypos2;
                            ValueUniformForcesSet[1, 3] = ValueI1 * Lypos3;
                            ValueUniformForcesSet[2, 1] = ValueI2 * Lypos;
                            ValueUniformForcesSet[2, 2] = ValueI2 * Lypos2;
                            ValueUniformForcesSet[2, 3] = ValueI2 * Lypos3;
                            trapezoidIsGlobal = 1;
                        }
                        else if (Direction == 5)
                        {
                            ValueUniformForcesSet[1, 1] = -ValueI1 * Lzpos;
                            ValueUniformForcesSet[1, 2] = -ValueI1 * Lzpos2;
                            ValueUniformForcesSet[1, 3] = -ValueI1 * Lzpos3;
                            ValueUniformForcesSet[2, 1] = -ValueI2 * Lzpos;
                            ValueUniformForcesSet[2, 2] = -ValueI2 * Lzpos2;
                            ValueUniformForcesSet[2, 3] = -ValueI2 * Lzpos3;
                            trapezoidIsGlobal = 1;
                        }

                        for (int indexLload = 1; indexLload <= 3; indexLload++)
                        {
                            // A local axis is skipped only when both its projected start and end
                            // values are zero. A single zero end still gives a triangular load.
                            if (ValueUniformForcesSet[1, indexLload] == 0 && ValueUniformForcesSet[2, indexLload] == 0) continue;
                            // ValueI1, ValueI2 and Direction are overwritten here with the
                            // projected pair and the local axis. All three are read again from the
                            // tables at the next j, so the change does not carry over.
                            if (trapezoidIsGlobal == 1) Direction = indexLload - 1;
                            ValueI1 = ValueUniformForcesSet[1, indexLload];
                            ValueI2 = ValueUniformForcesSet[2, indexLload];

                            if (Direction == 0)
                            {
                                if (LoadType == 1)
                                {
                                    if (Distance2 - Distance1 == 0) continue;
                                    // The segment is written as q(x) = (k1·x + K2) / (Distance2 -
                                    // Distance1), which equals ValueI1 at Distance1 and ValueI2 at
                                    // Distance2. Example: values 2 and 4 on 2..6 give k1 = 2 and
                                    // K2 = 4, so q(2) = 8/4 = 2 and q(6) = 16/4 = 4.
                                    double k1 = ValueI2 - ValueI1;
                                    double K2 = ValueI1 * Distance2 - ValueI2 * Distance1;
                                    // The Gauss points and weights are mapped onto
                                    // Distance1..Distance2, so only the loaded part of the span is
                                    // integrated. The integrand, a linear shape function times a
                                    // linear load, is quadratic, so the result is exact.
                                    W1X = (Distance1 + Distance2) / 2 - Math.Sqrt(0.6) * (Distance2 - Distance1) / 2;
                                    W2X = (Distance1 + Distance2) / 2;
                                    W3X = (Distance1 + Distance2) / 2 + Math.Sqrt(0.6) * (Distance2 - Distance1) / 2;
                                    W1Y = 5 * (Distance2 - Distance1) / 18; W2Y = 8 * (Distance2 - Distance1) / 18; W3Y = 5 * (Distance2 - Distance1) / 18;
                                    Fx1 = ((1 - W1X / L) * W1Y * (W1X * k1 + K2) + (1 - W2X / L) * W2Y * (W2X * k1 + K2) + (1 - W3X / L) * W3Y * (W3X * k1 + K2)) / (Distance2 - Distance1);
                                    Fx3 = (W1X / L * W1Y * (W1X * k1 + K2) + W2X / L * W2Y * (W2X * k1 + K2) + W3X / L * W3Y * (W3X * k1 + K2)) / (Distance2 - Distance1);
                                    // Unlike pass one, ELforceEXD is added to here. Both segments
                                    // and the uniform part of the same load k therefore sum into
                                    // one entry.
                                    ELforceEX[i - 1, 0] += Fx1;
                                    ELforceEX[i - 1, 6] += Fx3;
                                    ELforceEXD[i - 1, k, 0] += Fx1;
                                    ELforceEXD[i - 1, k, 6] += Fx3;
                                }
                                else if (LoadType == 2)
                                {
                                    if (Distance2 - Distance1 == 0) continue;
                                    double k1 = ValueI2 - ValueI1;
                                    double K2 = ValueI1 * Distance2 - ValueI2 * Distance1;
                                    W1X = (Distance1 + Distance2) / 2 - Math.Sqrt(0.6) * (Distance2 - Distance1) / 2;
                                    W2X = (Distance1 + Distance2) / 2;
                                    W3X = (Distance1 + Distance2) / 2 + Math.Sqrt(0.6) * (Distance2 - Distance1) / 2;
                                    W1Y = 5 * (Distance2 - Distance1) / 18; W2Y = 8 * (Distance2 - Distance1) / 18; W3Y = 5 * (Distance2 - Distance1) / 18;
                                    // Same integrals as LoadType 1 on this axis, written to slots
                                    // 3 and 9.
                                    Fz1 = ((1 - W1X / L) * W1Y * (W1X * k1 + K2) + (1 - W2X / L) * W2Y * (W2X * k1 + K2) + (1 - W3X / L) * W3Y * (W3X * k1 + K2)) / (Distance2 - Distance1);
                                    Fz3 = (W1X / L * W1Y * (W1X * k1 + K2) + W2X / L * W2Y * (W2X * k1 + K2) + W3X / L * W3Y * (W3X * k1 + K2)) / (Distance2 - Distance1);
                                    ELforceEX[i - 1, 3] += Fz1;
                                    ELforceEX[i - 1, 9] += Fz3;
                                    ELforceEXD[i - 1, k, 3] += Fz1;
                                    ELforceEXD[i - 1, k, 9] += Fz3;
                                }
                            }

                            if (Direction == 1)
                            {
                                if (LoadType == 1)
                                {
                                    if (Distance2 - Distance1 == 0) continue;
                                    double k1 = ValueI2 - ValueI1;
                                    double K2 = ValueI1 * Distance2 - ValueI2 * Distance1;
                                    // Closed-form integrals of q(x) against the cubic Hermite
                                    // shape functions over Distance1..Distance2, built from power
                                    // differences such as (Distance2⁵ - Distance1⁵)/5. After the
                                    // sign flip and the division, Fx1 is ∫(1 - 3x²/L² + 2x³/L³)q,
                                    // Fx3 is ∫(3x²/L² - 2x³/L³)q, Mz1 is ∫(x - 2x²/L + x³/L²)q and
                                    // Mz2 is ∫(x³/L² - x²/L)q.
                                    Fx1 = -2 / L3 * ((Math.Pow(Distance2, 5) - Math.Pow(Distance1, 5)) * k1 / 5 + (Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * K2 / 4);
                                    Fx1 += 3 / L2 * ((Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * k1 / 4 + (Math.Pow(Distance2, 3) - Math.Pow(Distance1, 3)) * K2 / 3);
                                    Fx1 -= (Math.Pow(Distance2, 2) - Math.Pow(Distance1, 2)) * k1 / 2 + (Distance2 - Distance1) * K2;
                                    // With equal end values over 0..L, k1 is 0 and q is constant,
                                    // and these reduce to the pass-one results: Fx1 = Fx3 = qL/2,
                                    // Mz1 = qL²/12 and Mz2 = -qL²/12.
                                    Fx1 = -Fx1 / (Distance2 - Distance1);
                                    Fx3 = 2 / L3 * ((Math.Pow(Distance2, 5) - Math.Pow(Distance1, 5)) * k1 / 5 + (Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * K2 / 4);
                                    Fx3 += -3 / L2 * ((Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * k1 / 4 + (Math.Pow(Distance2, 3) - Math.Pow(Distance1, 3)) * K2 / 3);
                                    Fx3 = -Fx3 / (Distance2 - Distance1);
                                    Mz1 = -1 / L2 * ((Math.Pow(Distance2, 5) - Math.Pow(Distance1, 5)) * k1 / 5 + (Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * K2 / 4);
                                    Mz1 += 2 / L * ((Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * k1 / 4 + (Math.Pow(Distance2, 3) - Math.Pow(Distance1, 3)) * K2 / 3);
                                    Mz1 -= (Math.Pow(Distance2, 3) - Math.Pow(Distance1, 3)) * k1 / 3 + (Math.Pow(Distance2, 2) - Math.Pow(Distance1, 2)) * K2 / 2;
                                    Mz1 = -Mz1 / (Distance2 - Distance1);
                                    Mz2 = -1 / L2 * ((Math.Pow(Distance2, 5) - Math.Pow(Distance1, 5)) * k1 / 5 + (Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * K2 / 4);
                                    Mz2 += 1 / L * ((Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * k1 / 4 + (Math.Pow(Distance2, 3) - Math.Pow(Distance1, 3)) * K2 / 3);
                                    Mz2 = -Mz2 / (Distance2 - Distance1);
                                    ELforceEX[i - 1, 1] += Fx1;
                                    ELforceEX[i - 1, 7] += Fx3;
                                    ELforceEX[i - 1, 5] += Mz1;
                                    ELforceEX[i - 1, 11] += Mz2;
                                    ELforceEXD[i - 1, k, 1] += Fx1;
                                    ELforceEXD[i - 1, k, 7] += Fx3;
                                    ELforceEXD[i - 1, k, 5] += Mz1;
                                    ELforceEXD[i - 1, k, 11] += Mz2;
                                }
                                else if (LoadType == 2)
                                {
                                    // Hermite-slope weighting by quadrature over the segment, with
                                    // q(x) inside each term. The shear sum is negated, and the
                                    // moment sums keep their sign.
                                    if (Distance2 - Distance1 == 0) continue;
                                    double k1 = ValueI2 - ValueI1;
                                    double K2 = ValueI1 * Distance2 - ValueI2 * Distance1;
                                    W1X = (Distance1 + Distance2) / 2 - Math.Sqrt(0.6) * (Distance2 - Distance1) / 2;
                                    W2X = (Distance1 + Distance2) / 2;
                                    W3X = (Distance1 + Distance2) / 2 + Math.Sqrt(0.6) * (Distance2 - Distance1) / 2;
                                    W1Y = 5 * (Distance2 - Distance1) / 18; W2Y = 8 * (Distance2 - Distance1) / 18; W3Y = 5 * (Distance2 - Distance1) / 18;
                                    Fx1 = (-6 * W1X / Math.Pow(L, 2) + 6 * Math.Pow(W1X, 2) / Math.Pow(L, 3)) * W1Y * (W1X * k1 + K2) / (Distance2 - Distance1);
                                    Fx1 += (-6 * W2X / Math.Pow(L, 2) + 6 * Math.Pow(W2X, 2) / Math.Pow(L, 3)) * W2Y * (W2X * k1 + K2) / (Distance2 - Distance1);
                                    Fx1 += (-6 * W3X / Math.Pow(L, 2) + 6 * Math.Pow(W3X, 2) / Math.Pow(L, 3)) * W3Y * (W3X * k1 + K2) / (Distance2 - Distance1);
                                    Fx1 = -Fx1;
                                    Fx3 = -Fx1;
                                    Mz1 = (1 - 4 * W1X / L + 3 * Math.Pow(W1X, 2) / Math.Pow(L, 2)) * W1Y * (W1X * k1 + K2) / (Distance2 - Distance1);
                                    Mz1 += (1 - 4 * W2X / L + 3 * Math.Pow(W2X, 2) / Math.Pow(L, 2)) * W2Y * (W2X * k1 + K2) / (Distance2 - Distance1);
                                    Mz1 += (1 - 4 * W3X / L + 3 * Math.Pow(W3X, 2) / Math.Pow(L, 2)) * W3Y * (W3X * k1 + K2) / (Distance2 - Distance1);
                                    Mz2 = (-2 * W1X / L + 3 * Math.Pow(W1X, 2) / Math.Pow(L, 2)) * W1Y * (W1X * k1 + K2) / (Distance2 - Distance1);
                                    Mz2 += (-2 * W2X / L + 3 * Math.Pow(W2X, 2) / Math.Pow(L, 2)) * W2Y * (W2X * k1 + K2) / (Distance2 - Distance1);
                                    Mz2 += (-2 * W3X / L + 3 * Math.Pow(W3X, 2) / Math.Pow(L, 2)) * W3Y * (W3X * k1 + K2) / (Distance2 - Distance1);
                                    ELforceEX[i - 1, 2] += Fx1;
                                    ELforceEX[i - 1, 8] += Fx3;
                                    ELforceEX[i - 1, 4] += Mz1;
                                    ELforceEX[i - 1, 10] += Mz2;
                                    ELforceEXD[i - 1, k, 2] += Fx1;
                                    ELforceEXD[i - 1, k, 8] += Fx3;
                                    ELforceEXD[i - 1, k, 4] += Mz1;
                                    ELforceEXD[i - 1, k, 10] += Mz2;
                                }
                            }
                            if (Direction == 2)
                            {
                                if (LoadType == 1)
                                {
                                    if (Distance2 - Distance1 == 0) continue;
                                    double k1 = ValueI2 - ValueI1;
                                    double K2 = ValueI1 * Distance2 - ValueI2 * Distance1;
                                    // Same integrals as for axis 1, but Mz1 and Mz2 are divided
                                    // without the sign flip, which gives axis 2 its reversed
                                    // moment sign. The shears go to slots 2 and 8 and the moments
                                    // to slots 4 and 10.
                                    Fx1 = -2 / L3 * ((Math.Pow(Distance2, 5) - Math.Pow(Distance1, 5)) * k1 / 5 + (Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * K2 / 4);
                                    Fx1 += 3 / L2 * ((Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * k1 / 4 + (Math.Pow(Distance2, 3) - Math.Pow(Distance1, 3)) * K2 / 3);
                                    Fx1 -= (Math.Pow(Distance2, 2) - Math.Pow(Distance1, 2)) * k1 / 2 + (Distance2 - Distance1) * K2;
                                    Fx1 = -Fx1 / (Distance2 - Distance1);
                                    Fx3 = 2 / L3 * ((Math.Pow(Distance2, 5) - Math.Pow(Distance1, 5)) * k1 / 5 + (Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * K2 / 4);
                                    Fx3 += -3 / L2 * ((Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * k1 / 4 + (Math.Pow(Distance2, 3) - Math.Pow(Distance1, 3)) * K2 / 3);
                                    Fx3 = -Fx3 / (Distance2 - Distance1);
                                    Mz1 = -1 / L2 * ((Math.Pow(Distance2, 5) - Math.Pow(Distance1, 5)) * k1 / 5 + (Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * K2 / 4);
                                    Mz1 += 2 / L * ((Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * k1 / 4 + (Math.Pow(Distance2, 3) - Math.Pow(Distance1, 3)) * K2 / 3);
                                    Mz1 -= (Math.Pow(Distance2, 3) - Math.Pow(Distance1, 3)) * k1 / 3 + (Math.Pow(Distance2, 2) - Math.Pow(Distance1, 2)) * K2 / 2;
                                    Mz1 /= (Distance2 - Distance1);
                                    Mz2 = -1 / L2 * ((Math.Pow(Distance2, 5) - Math.Pow(Distance1, 5)) * k1 / 5 + (Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * K2 / 4);
                                    Mz2 += 1 / L * ((Math.Pow(Distance2, 4) - Math.Pow(Distance1, 4)) * k1 / 4 + (Math.Pow(Distance2, 3) - Math.Pow(Distance1, 3)) * K2 / 3);
                                    Mz2 /= (Distance2 - Distance1);
                                    ELforceEX[i - 1, 2] += Fx1;
                                    ELforceEX[i - 1, 8] += Fx3;
                                    ELforceEX[i - 1, 4] += Mz1;
                                    ELforceEX[i - 1, 10] += Mz2;
                                    ELforceEXD[i - 1, k, 2] += Fx1;
                                    ELforceEXD[i - 1, k, 8] += Fx3;
                                    ELforceEXD[i - 1, k, 4] += Mz1;
                                    ELforceEXD[i - 1, k, 10] += Mz2;
                                }
                                else if (LoadType == 2)
                                {
                                    // On this axis neither the shear sum nor the moment sums are
                                    // negated, and the results go to slots 1, 7, 5 and 11.
                                    if (Distance2 - Distance1 == 0) continue;
                                    double k1 = ValueI2 - ValueI1;
                                    double K2 = ValueI1 * Distance2 - ValueI2 * Distance1;
                                    W1X = (Distance1 + Distance2) / 2 - Math.Sqrt(0.6) * (Distance2 - Distance1) / 2;
                                    W2X = (Distance1 + Distance2) / 2;
                                    W3X = (Distance1 + Distance2) / 2 + Math.Sqrt(0.6) * (Distance2 - Distance1) / 2;
                                    W1Y = 5 * (Distance2 - Distance1) / 18; W2Y = 8 * (Distance2 - Distance1) / 18; W3Y = 5 * (Distance2 - Distance1) / 18;
                                    Fx1 = (-6 * W1X / Math.Pow(L, 2) + 6 * Math.Pow(W1X, 2) / Math.Pow(L, 3)) * W1Y * (W1X * k1 + K2) / (Distance2 - Distance1);
                                    Fx1 += (-6 * W2X / Math.Pow(L, 2) + 6 * Math.Pow(W2X, 2) / Math.Pow(L, 3)) * W2Y * (W2X * k1 + K2) / (Distance2 - Distance1);
                                    Fx1 += (-6 * W3X / Math.Pow(L, 2) + 6 * Math.Pow(W3X, 2) / Math.Pow(L, 3)) * W3Y * (W3X * k1 + K2) / (Distance2 - Distance1);
                                    Fx3 = -Fx1;
                                    Mz1 = (1 - 4 * W1X / L + 3 * Math.Pow(W1X, 2) / Math.Pow(L, 2)) * W1Y * (W1X * k1 + K2) / (Distance2 - Distance1);
                                    Mz1 += (1 - 4 * W2X / L + 3 * Math.Pow(W2X, 2) / Math.Pow(L, 2)) * W2Y * (W2X * k1 + K2) / (Distance2 - Distance1);
                                    Mz1 += (1 - 4 * W3X / L + 3 * Math.Pow(W3X, 2) / Math.Pow(L, 2)) * W3Y * (W3X * k1 + K2) / (Distance2 - Distance1);
                                    Mz2 = (-2 * W1X / L + 3 * Math.Pow(W1X, 2) / Math.Pow(L, 2)) * W1Y * (W1X * k1 + K2) / (Distance2 - Distance1);
                                    Mz2 += (-2 * W2X / L + 3 * Math.Pow(W2X, 2) / Math.Pow(L, 2)) * W2Y * (W2X * k1 + K2) / (Distance2 - Distance1);
                                    Mz2 += (-2 * W3X / L + 3 * Math.Pow(W3X, 2) / Math.Pow(L, 2)) * W3Y * (W3X * k1 + K2) / (Distance2 - Distance1);
                                    ELforceEX[i - 1, 1] += Fx1;
                                    ELforceEX[i - 1, 7] += Fx3;
                                    ELforceEX[i - 1, 5] += Mz1;
                                    ELforceEX[i - 1, 11] += Mz2;
                                    ELforceEXD[i - 1, k, 1] += Fx1;
                                    ELforceEXD[i - 1, k, 7] += Fx3;
                                    ELforceEXD[i - 1, k, 5] += Mz1;
                                    ELforceEXD[i - 1, k, 11] += Mz2;
                                }
                            }
                            // A local segment stops after its single component, as in pass one.
                            if (trapezoidIsGlobal == 0) break;
                        }
                    }
                }
            }

            // These run only after both passes have filled ELforceEX and ELforceEXD.
            ApplyConsistentMemberLoads();
            RLEndClearLoads();
        }

        // R16：本局部轴的一致变换比例。
        // 平动（dir 0..2）= e_dir；转动（dir 3..5）= 该转动的轴。
        //   dir3=绕轴切(X)、dir4=绕强轴(Local Y)、dir5=绕弱轴(Local Z)。
        private double[] ConsistentLocalScale(int k, int dir)
        {
            // Returns a new 3-vector of per-unit shares on the local axes. Here k is the 0-based
            // element row of TLineElement, unlike the 1-based i used in FramedistributedLoad.
            double[] v = new double[3];
            // Translations 0..2 return the unit vector on that local axis without reading
            // TLineElement; for example, dir 1 gives (0, 1, 0).
            if (dir >= 0 && dir <= 2) { v[dir] = 1.0; return v; }
            // When TLineElement is null, rotational directions give the zero vector.
            if (TLineElement == null) return v;
            // dir 3 and dir 4 map to columns 0 and 1, and both 5 and 6 map to column 2. Any other
            // value maps to -1, which returns the zero vector.
            int ax; switch (dir) { case 3: ax = 0; break; case 4: ax = 1; break; default: ax = (dir == 5 || dir == 6) ? 2 : -1; break; }
            if (ax < 0) return v;
            // Column 2 is negated, matching the -Fx2 * Lzpos projection for global Z. For dir 3..5
            // the vector is therefore the same per-unit share on each local axis that
            // FramedistributedLoad uses for a global X, Y or Z load.
            double sgn = (ax == 2) ? -1.0 : 1.0;
            for (int c = 0; c < 3; c++) v[c] = sgn * TLineElement[k, c, ax];
            return v;
        }

        /// <summary>
        /// Emits a point load p at span position x as a SpanLoad on the piece that starts at origin
        /// and has length pieceLen, with X1 measured from origin. Example: origin 2, pieceLen 3 and
        /// x = 4 give X1 = 2, while x = 5.5 emits nothing.
        /// </summary>
        static void EmitConsistentPoint(System.Action<MIBEZO.Analysis.FrameConsistentField.SpanLoad> emit,
                                        int axis, int kind, double x, double p, double origin, double pieceLen)
        {
            if (p == 0) return;
            // The 1e-9 slack keeps a point that sits on a piece end, give or take rounding, inside
            // the piece. A point on the end shared by two adjacent pieces passes this test for
            // both pieces.
            if (x < origin - 1e-9 || x > origin + pieceLen + 1e-9) return;
            emit(new MIBEZO.Analysis.FrameConsistentField.SpanLoad { Axis = axis, Kind = kind, Point = true, X1 = x - origin, Q1 = p });
        }
        /// <summary>
        /// Clips a linear load running from x1 (value q1) to x2 (value q2) to the range
        /// origin..origin + pieceLen. The overlap is emitted with positions measured from origin
        /// and end values taken at the cut points.
        /// </summary>
        static void EmitConsistentTrap(System.Action<MIBEZO.Analysis.FrameConsistentField.SpanLoad> emit,
                                       int axis, int kind, double x1, double x2, double q1, double q2, double origin, double pieceLen)
        {
            if (q1 == 0 && q2 == 0) return;
            // Reversed ends are swapped together with their values, so x1 <= x2 from here on.
            if (x2 < x1) { double xt = x1; x1 = x2; x2 = xt; double qt = q1; q1 = q2; q2 = qt; }
            // A load of zero length is dropped here, before the division by len below.
            if (x2 - x1 <= 1e-15) return;
            double fa = Math.Max(x1, origin);
            double fb = Math.Min(x2, origin + pieceLen);
            // An overlap of CbPdTol or less emits nothing; this includes no overlap at all, where
            // fb is below fa.
            if (fb - fa <= CbPdTol) return;
            double pa = q1, pb = q2;
            // Values are interpolated only when an end was cut by more than CbPdTol; otherwise q1
            // and q2 are kept as given. Example: 0..4 with values 0 and 8 on a piece at origin 1
            // with length 2 gives fa = 1, fb = 3, pa = 2 and pb = 6, emitted as X1 = 0 and X2 = 2.
            if (Math.Abs(fa - x1) > CbPdTol || Math.Abs(fb - x2) > CbPdTol)
            {
                double len = x2 - x1;
                pa = q1 + (q2 - q1) * (fa - x1) / len;
                pb = q1 + (q2 - q1) * (fb - x1) / len;
            }
            // Point is false, and X2 and Q2 are set here as well, unlike in EmitConsistentPoint,
            // which sets only X1 and Q1.
            emit(new MIBEZO.Analysis.FrameConsistentField.SpanLoad { Axis = axis, Kind = kind, Point = false, X1 = fa - origin, X2 = fb - origin, Q1 = pa, Q2 = pb });
        }
    }
}
