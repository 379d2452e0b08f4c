using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Runs every load pattern on the solved stair model, the stair counterpart of
        /// ArrangeLoadsStrip. The stair's own loads are given along the whole stair: positions are
        /// fractions of the developed length for gravity loads (direction 5) and of the plan
        /// length for projected gravity (direction 6) and the other directions. Each load is cut
        /// into the pieces that fall on the stair elements. Patterns with a self-weight factor
        /// also get the weight of the waist slab and, on sloped elements, of the step triangles
        /// (equivalent thickness shaheetWeightF over the stair width).
        /// </summary>
        private void ArrangeLoadsStair()
        {
            StructuralStairElement stair = F.StairElement[myselectedstair];
            int n = ElementNumberALL;

            // Running developed and plan lengths at the end of each element (element i = 1..n).
            double[] accDev = new double[n + 1];
            double[] accPlan = new double[n + 1];
            for (int i = 1; i <= n; i++)
            {
                accDev[i] = accDev[i - 1] + StairLengthPartDev[i];
                accPlan[i] = accPlan[i - 1] + StairLengthPartPlan[i];
            }

            // Stair width in metres, for the weight of the steps.
            double width = 0.0;
            if (StairSectionStoreAccess.TryGet(stair.Section, out var sec) && sec != null)
                width = sec.B > 0 ? sec.B : (sec.D > 0 ? sec.A / sec.D : 0.0);

            LoadDDistance1 = new double[n + 1, PreCheckMaxCases];
            LoadDDistance2 = new double[n + 1, PreCheckMaxCases];
            LoadDDistance3 = new double[n + 1, PreCheckMaxCases];
            LoadDDistance4 = new double[n + 1, PreCheckMaxCases];
            LoadDDirection = new int[n + 1, PreCheckMaxCases];
            LoadDType = new int[n + 1, PreCheckMaxCases];

            LoadPDistance = new double[n + 1, PreCheckMaxCases];
            LoadPDirection = new int[n + 1, PreCheckMaxCases];
            LoadPType = new int[n + 1, PreCheckMaxCases];

            for (int q = 0; q < Loads.Number; q++)
            {
                // Values and counts are rebuilt for each pattern so loads never leak between
                // patterns.
                LoadDNumber = new int[n + 1];
                LoadPNumber = new int[n + 1];
                LoadDValue1 = new double[n + 1, PreCheckMaxCases];
                LoadDValue2 = new double[n + 1, PreCheckMaxCases];
                LoadDValue3 = new double[n + 1, PreCheckMaxCases];
                LoadDValue4 = new double[n + 1, PreCheckMaxCases];
                LoadDUniform = new double[n + 1, PreCheckMaxCases];
                LoadPValue = new double[n + 1, PreCheckMaxCases];

                for (int k = 1; k <= stair.LoadDNumber; k++)
                {
                    if (stair.LoadDPattern[k] != q) continue;
                    int dir = stair.LoadDDirection[k];
                    int type = stair.LoadDType[k] > 0 ? stair.LoadDType[k] : 1;
                    double[] acc = dir == 5 ? accDev : accPlan;
                    double total = acc[n];

                    // Uniform part: the same intensity on every element.
                    double uni = stair.LoadDUniform[k];
                    if (uni != 0)
                    {
                        for (int i = 1; i <= n; i++)
                        {
                            int slot = StairNextDistributedSlot(i);
                            if (slot < 0) continue;
                            StairSetDistributedLoad(i, slot, dir, type, 0, 0, 1, 1, StairIntensity(i, dir, uni), true);
                        }
                    }

                    // Trapezoid part: Value3 at Distance3 to Value4 at Distance4 of the total length.
                    double v1 = stair.LoadDValue3[k], v2 = stair.LoadDValue4[k];
                    double s1 = total * stair.LoadDDistance3[k], s2 = total * stair.LoadDDistance4[k];
                    if (s2 < s1) { double t = s1; s1 = s2; s2 = t; t = v1; v1 = v2; v2 = t; }
                    if ((v1 != 0 || v2 != 0) && s2 - s1 > 1e-9)
                    {
                        for (int i = 1; i <= n; i++)
                        {
                            double a = Math.Max(s1, acc[i - 1]), b = Math.Min(s2, acc[i]);
                            double len = acc[i] - acc[i - 1];
                            if (b - a <= 1e-9 || len <= 1e-12) continue;
                            double qa = v1 + (v2 - v1) * (a - s1) / (s2 - s1);
                            double qb = v1 + (v2 - v1) * (b - s1) / (s2 - s1);
                            int slot = StairNextDistributedSlot(i);
                            if (slot < 0) continue;
                            StairSetDistributedLoad(i, slot, dir, type, StairIntensity(i, dir, qa), StairIntensity(i, dir, qb),
                                (a - acc[i - 1]) / len, (b - acc[i - 1]) / len, 0, false);
                        }
                    }
                }

                for (int k = 1; k <= stair.LoadPNumber; k++)
                {
                    if (stair.LoadPPattern[k] != q) continue;
                    double p = stair.LoadPValue[k];
                    if (p == 0) continue;
                    int dir = stair.LoadPDirection[k];
                    double[] acc = dir == 5 ? accDev : accPlan;
                    double pos = acc[n] * stair.LoadPDistance[k];
                    // Spans are half-open; a load exactly at the far end goes to the last element.
                    for (int i = 1; i <= n; i++)
                    {
                        double len = acc[i] - acc[i - 1];
                        if (!((pos >= acc[i - 1] && pos < acc[i]) || (i == n && pos >= acc[n]))) continue;
                        int slot = LoadPNumber[i] + 1;
                        if (slot >= PreCheckMaxCases) break;
                        LoadPNumber[i] = slot;
                        LoadPValue[i, slot] = p;
                        LoadPDistance[i, slot] = len > 1e-12 ? Math.Min(1.0, (pos - acc[i - 1]) / len) : 0.0;
                        LoadPDirection[i, slot] = dir == 6 ? 5 : dir;
                        LoadPType[i, slot] = stair.LoadPType[k] > 0 ? stair.LoadPType[k] : 1;
                        break;
                    }
                }

                // Self-weight of the waist slab and of the steps for patterns with a self-weight
                // factor (weights in kN/m3, loads in N/m).
                double swFactor = LoadsStoreAccess.EnsureLoadPattern(q + 1).SelfWeight;
                if (swFactor != 0)
                {
                    for (int i = 1; i <= n; i++)
                    {
                        double w = ElementA[i - 1] * ElementWperV[i - 1];
                        if (itIsShaheet[i] == 1) w += width * shaheetWeightF * ElementWperV[i - 1];
                        w *= TcProbeRatio * swFactor;
                        if (w <= 0) continue;
                        int slot = StairNextDistributedSlot(i);
                        if (slot < 0) continue;
                        StairSetDistributedLoad(i, slot, 5, 1, 0, 0, 1, 1, w, true);
                    }
                }

                selectedLoadDPattern = q;
                PNode = new double[6, JointNumber];
                // Same order as the strip run: element loads, their equivalent nodal loads,
                // displacements, member forces, then results and reactions for pattern q.
                FramepointLoad();
                FramedistributedLoad();
                StiffnessMatrixP();
                calcaluteglobalequivalentNodalLoadforgeneralsolution();
                calculateNodalGlobalDisplacementDirect();
                calculateelementNodalLocalforces();
                AnalysisResults();
                calculateJointsReactions();
            }
        }

        /// <summary>Next free distributed-load slot of element i (1-based), or -1 when it is full.</summary>
        private int StairNextDistributedSlot(int i)
        {
            int slot = LoadDNumber[i] + 1;
            if (slot >= PreCheckMaxCases) return -1;
            LoadDNumber[i] = slot;
            return slot;
        }

        /// <summary>
        /// Intensity on element i per developed length. Projected gravity (direction 6) is given
        /// per plan length, so it is scaled by plan/developed length of the element.
        /// </summary>
        private double StairIntensity(int i, int dir, double q)
        {
            if (dir != 6) return q;
            double dev = StairLengthPartDev[i];
            return dev > 1e-12 ? q * StairLengthPartPlan[i] / dev : q;
        }

        /// <summary>
        /// Writes one element distributed load: either a uniform load (value in LoadDUniform,
        /// distances 1) or a trapezoid from q1 at d1 to q2 at d2 (fractions of the element).
        /// Projected gravity is stored as gravity (direction 5) after StairIntensity.
        /// </summary>
        private void StairSetDistributedLoad(int i, int slot, int dir, int type, double q1, double q2, double d1, double d2, double uniform, bool isUniform)
        {
            LoadDDirection[i, slot] = dir == 6 ? 5 : dir;
            LoadDType[i, slot] = type;
            if (isUniform)
            {
                LoadDUniform[i, slot] = uniform;
                LoadDDistance1[i, slot] = 1;
                LoadDDistance2[i, slot] = 1;
                LoadDDistance3[i, slot] = 1;
                LoadDDistance4[i, slot] = 1;
                return;
            }
            LoadDValue1[i, slot] = q1;
            LoadDValue2[i, slot] = q2;
            LoadDDistance1[i, slot] = d1;
            LoadDDistance2[i, slot] = d2;
            LoadDDistance3[i, slot] = d2;
            LoadDDistance4[i, slot] = d2;
        }
    }
}
