/*
 * Turns the stored model loads into the solver's per-element load arrays and runs the linear solve
 * for each case. ArrangeLoadsCore allocates those arrays and then, for each eligible load pattern,
 * collects that pattern's frame loads and self weight and solves, writing results into the
 * pattern's slot. CalculateEveryThing fills the same arrays with a combined pushover step load,
 * where `hala` selects the dead/modal part, the nonlinear-case part or both, then rebuilds
 * stiffness if needed and solves. ArrangeSingleLoads clears the frame load counts and solves one
 * seismic case. All of these share the load arrays, `selectedLoadDPattern` and
 * `EslLoadReadPattern`, and only ArrangeLoadsCore allocates the arrays, so it has to run before
 * the other two. ExtremeJoint returns the topmost corner joint.
 */
using System.Globalization;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        /// <summary>
        /// Builds one pushover step load and solves it. With `hala` 1 it uses only the PushOverLoad
        /// pattern, or the modal forces, times PushOverAmplifyFactor. With `hala` 2 it uses only
        /// the nonlinear case rows, each times its ScaleFactor. With `hala` 0 it sums both parts.
        /// Results land in column `selectedLoadDPattern`, so the caller sets that column first. The
        /// per-element arrays are indexed without reallocation, so they must already exist.
        /// </summary>
        private void CalculateEveryThing(int hala)
        {
            // Dead/Modal writes joint loads for PushOverLoad; pushover adds each nonlinear case
            // scaled by its ScaleFactor.
            {
                // Joints are numbered from 1. Each joint's twelve sums are rebuilt from zero on
                // every call, which means nothing from a previous step carries over.
                for (int jndrow = 1; jndrow <= JointNumber; jndrow++)
                {
                    // These start at zero, so with `hala` 2 only the case-row contributions added
                    // below reach the joint arrays.
                    double sumPx = 0, sumPy = 0, sumPz = 0, sumMx = 0, sumMy = 0, sumMz = 0;
                    double sumUx = 0, sumUy = 0, sumUz = 0, sumRx = 0, sumRy = 0, sumRz = 0;
                    if (hala == 0 || hala == 1)
                    {
                        // The modal forces are used only when they are ready, allocated, and long
                        // enough for this joint. Otherwise the joint falls back to the
                        // PushOverLoad pattern's own joint loads in the else branch.
                        if (pushModalReady && pushModalFx != null && jndrow < pushModalFx.Length)
                        {
                            // The modal pattern supplies translational forces only. Moments,
                            // translations and rotations stay zero for this part.
                            sumPx = pushModalFx[jndrow] * PushOverAmplifyFactor;
                            sumPy = pushModalFy[jndrow] * PushOverAmplifyFactor;
                            sumPz = pushModalFz[jndrow] * PushOverAmplifyFactor;
                            sumMx = 0;
                            sumMy = 0;
                            sumMz = 0;
                            sumUx = 0;
                            sumUy = 0;
                            sumUz = 0;
                            sumRx = 0;
                            sumRy = 0;
                            sumRz = 0;
                        }
                        else
                        {
                            {
                                double jfx, jfy, jfz, jmx, jmy, jmz;
                                // PushOverLoad is a 0-based pattern index, the same convention the
                                // case-row loop uses with `pat`.
                                StructuralModelAnalysisBridge.GetJointLoadForcesMomentsForAnalysis(jndrow, PushOverLoad,
                                    out jfx, out jfy, out jfz, out jmx, out jmy, out jmz);
                                sumPx = jfx * PushOverAmplifyFactor;
                                sumPy = jfy * PushOverAmplifyFactor;
                                sumPz = jfz * PushOverAmplifyFactor;
                                // `sumMx` takes `jmy` and `sumMy` takes `jmx`. The case-row loop
                                // uses the same pairing, so both parts add in the same slots.
                                sumMx = jmy * PushOverAmplifyFactor;
                                sumMy = jmx * PushOverAmplifyFactor;
                                sumMz = jmz * PushOverAmplifyFactor;
                                // The pattern's joint translations and rotations are scaled by the
                                // same amplify factor as its forces.
                                sumUx = StructuralModelAnalysisBridge.GetTranslationX(jndrow, PushOverLoad) * PushOverAmplifyFactor;
                                sumUy = StructuralModelAnalysisBridge.GetTranslationY(jndrow, PushOverLoad) * PushOverAmplifyFactor;
                                sumUz = StructuralModelAnalysisBridge.GetTranslationZ(jndrow, PushOverLoad) * PushOverAmplifyFactor;
                                sumRx = StructuralModelAnalysisBridge.GetRotationX(jndrow, PushOverLoad) * PushOverAmplifyFactor;
                                sumRy = StructuralModelAnalysisBridge.GetRotationY(jndrow, PushOverLoad) * PushOverAmplifyFactor;
                                sumRz = StructuralModelAnalysisBridge.GetRotationZ(jndrow, PushOverLoad) * PushOverAmplifyFactor;
                            }
                        }
                    }
                    // The case-row part adds onto whatever the dead/modal part left in the sums.
                    if (hala == 0 || hala == 2)
                    {
                        // PushOver rows are 1-based and are matched to load patterns by name, as
                        // the frame loads are; each matching pattern is scaled by ScaleFactor[pcase].
                        for (int pcase = 1; pcase <= PushOver.NumberRow; pcase++)
                        {
                            // Patterns are scanned 0-based, but EnsureLoadPattern is 1-based,
                            // hence `pat + 1`; for example, the pattern at index 2 is read as
                            // EnsureLoadPattern(3). If two rows name the same pattern, its loads
                            // are added twice, once with each row's ScaleFactor.
                            for (int pat = 0; pat < Loads.Number; pat++)
                            if (LoadsStoreAccess.EnsureLoadPattern(pat + 1).Name == PushOver.LoadName[pcase])
                            {
                                double jfx, jfy, jfz, jmx, jmy, jmz;
                                StructuralModelAnalysisBridge.GetJointLoadForcesMomentsForAnalysis(jndrow, pat,
                                    out jfx, out jfy, out jfz, out jmx, out jmy, out jmz);
                                sumPx += jfx * PushOver.ScaleFactor[pcase];
                                sumPy += jfy * PushOver.ScaleFactor[pcase];
                                sumPz += jfz * PushOver.ScaleFactor[pcase];
                                sumMx += jmy * PushOver.ScaleFactor[pcase];
                                sumMy += jmx * PushOver.ScaleFactor[pcase];
                                sumMz += jmz * PushOver.ScaleFactor[pcase];
                                sumUx += StructuralModelAnalysisBridge.GetTranslationX(jndrow, pat) * PushOver.ScaleFactor[pcase];
                                sumUy += StructuralModelAnalysisBridge.GetTranslationY(jndrow, pat) * PushOver.ScaleFactor[pcase];
                                sumUz += StructuralModelAnalysisBridge.GetTranslationZ(jndrow, pat) * PushOver.ScaleFactor[pcase];
                                sumRx += StructuralModelAnalysisBridge.GetRotationX(jndrow, pat) * PushOver.ScaleFactor[pcase];
                                sumRy += StructuralModelAnalysisBridge.GetRotationY(jndrow, pat) * PushOver.ScaleFactor[pcase];
                                sumRz += StructuralModelAnalysisBridge.GetRotationZ(jndrow, pat) * PushOver.ScaleFactor[pcase];
                            }
                        }
                    }
                    // The totals overwrite the joint's entry in column `selectedLoadDPattern`
                    // rather than adding to it.
                    JointPowerX[jndrow, selectedLoadDPattern] = sumPx;
                    JointPowerY[jndrow, selectedLoadDPattern] = sumPy;
                    JointPowerZ[jndrow, selectedLoadDPattern] = sumPz;
                    JointMomentXX[jndrow, selectedLoadDPattern] = sumMx;
                    JointMomentYY[jndrow, selectedLoadDPattern] = sumMy;
                    JointMomentZZ[jndrow, selectedLoadDPattern] = sumMz;
                    JointTranslationX[jndrow, selectedLoadDPattern] = sumUx;
                    JointTranslationY[jndrow, selectedLoadDPattern] = sumUy;
                    JointTranslationZ[jndrow, selectedLoadDPattern] = sumUz;
                    JointRotationX[jndrow, selectedLoadDPattern] = sumRx;
                    JointRotationY[jndrow, selectedLoadDPattern] = sumRy;
                    JointRotationZ[jndrow, selectedLoadDPattern] = sumRz;
                }
            }
            // Rebuild stiffness when the pushover stiffness changed or P-delta is active.
            if (pushOverStiffnessDirty || Pdelta.Do != 0)
            {
                // These three calls run in this order. The dirty flag is cleared only after all
                // three return, so if one of them throws, the flag stays set and the next step
                // rebuilds again.
                BasicMatrices1(0);
                StiffnessMatrixE();
                SolvingequationsDirect1();
                pushOverStiffnessDirty = false;
            }

            ////
            // Element load aggregation
            ////

            for (int ielem = 1; ielem <= ElementNumberALL; ielem++)
            {
                // `p1`..`p9` are the element's 3×3 TLineElement entries read row by row. The
                // projection below uses the first row, and the point-load split uses columns:
                // (p1,p4,p7), (p2,p5,p8) and (p3,p6,p9).
                double p1 = TLineElement[ielem - 1, 0, 0], p2 = TLineElement[ielem - 1, 0, 1], p3 = TLineElement[ielem - 1, 0, 2];
                double p4 = TLineElement[ielem - 1, 1, 0], p5 = TLineElement[ielem - 1, 1, 1], p6 = TLineElement[ielem - 1, 1, 2];
                double p7 = TLineElement[ielem - 1, 2, 0], p8 = TLineElement[ielem - 1, 2, 1], p9 = TLineElement[ielem - 1, 2, 2];

                // `loadd` counts this element's solver entries starting from slot 1; slot 0 is
                // never filled. It must stay below PreCheckMaxCases, the second dimension of every
                // load array.
                int loadd = 0;
                for (int a = 1; a <= FrameElement[ielem].LoadDNumber; a++)
                {
                    // The store keeps the pattern as a 0-based index, matching PushOverLoad and
                    // the `+ 1` lookup further down.
                    int loadPattern = FrameElement[ielem].LoadDPattern[a];
                    {
                        // Dead / Modal auto
                        if ((hala == 0 || hala == 1) && ((!pushModalReady && loadPattern == PushOverLoad)))
                        {
                            // While the modal forces are ready, frame loads of PushOverLoad are
                            // left out, and the modal joint forces set above are the only
                            // dead/modal contribution.
                            loadd++;
                            // Values are scaled before mapping, so the solver receives already
                            // amplified ordinates. The distances are passed through unscaled.
                            MIBEZO.Analysis.FrameLoadConvention.MapDistributedToSolver(
                                FrameElement[ielem].LoadDDistance1[a], FrameElement[ielem].LoadDDistance2[a],
                                FrameElement[ielem].LoadDDistance3[a], FrameElement[ielem].LoadDDistance4[a],
                                FrameElement[ielem].LoadDValue1[a] * PushOverAmplifyFactor,
                                FrameElement[ielem].LoadDValue2[a] * PushOverAmplifyFactor,
                                FrameElement[ielem].LoadDValue3[a] * PushOverAmplifyFactor,
                                FrameElement[ielem].LoadDValue4[a] * PushOverAmplifyFactor,
                                out LoadDDistance1[ielem, loadd], out LoadDDistance2[ielem, loadd],
                                out LoadDDistance3[ielem, loadd], out LoadDDistance4[ielem, loadd],
                                out LoadDValue1[ielem, loadd], out LoadDValue2[ielem, loadd],
                                out LoadDValue3[ielem, loadd], out LoadDValue4[ielem, loadd]);
                            LoadDUniform[ielem, loadd] = FrameElement[ielem].LoadDUniform[a]*PushOverAmplifyFactor;
                            // The projection can rewrite the uniform value and all four ordinates
                            // in place, using the element's first TLineElement row. It also sets
                            // the solver direction for this entry.
                            FrameLoadDirections.ApplyDistributedProjection(
                                FrameElement[ielem].LoadDDirection[a],
                                p1, p2, p3,
                                ref LoadDUniform[ielem, loadd],
                                ref LoadDValue1[ielem, loadd], ref LoadDValue2[ielem, loadd],
                                ref LoadDValue3[ielem, loadd], ref LoadDValue4[ielem, loadd],
                                out LoadDDirection[ielem, loadd]);
                            LoadDType[ielem, loadd] = FrameElement[ielem].LoadDType[a];
                        }
                    }
                    {
                        // Pushover contributions per nonlinear case (frame uniform + trapezoid × scale).
                        if ((hala == 0 || hala == 2))
                        {
                            // A frame load gets one entry per case row that names its pattern. A
                            // pattern listed in k rows therefore adds k entries, each with its own
                            // ScaleFactor.
                            for (int k = 1; k <= PushOver.NumberRow; k++)
                            {
                                if (LoadsStoreAccess.EnsureLoadPattern(loadPattern + 1).Name == PushOver.LoadName[k])
                                {
                                    loadd++;
                                    MIBEZO.Analysis.FrameLoadConvention.MapDistributedToSolver(
                                        FrameElement[ielem].LoadDDistance1[a], FrameElement[ielem].LoadDDistance2[a],
                                        FrameElement[ielem].LoadDDistance3[a], FrameElement[ielem].LoadDDistance4[a],
                                        FrameElement[ielem].LoadDValue1[a] *PushOver.ScaleFactor[k],
                                        FrameElement[ielem].LoadDValue2[a] *PushOver.ScaleFactor[k],
                                        FrameElement[ielem].LoadDValue3[a] *PushOver.ScaleFactor[k],
                                        FrameElement[ielem].LoadDValue4[a] *PushOver.ScaleFactor[k],
                                        out LoadDDistance1[ielem, loadd], out LoadDDistance2[ielem, loadd],
                                        out LoadDDistance3[ielem, loadd], out LoadDDistance4[ielem, loadd],
                                        out LoadDValue1[ielem, loadd], out LoadDValue2[ielem, loadd],
                                        out LoadDValue3[ielem, loadd], out LoadDValue4[ielem, loadd]);
                                    LoadDUniform[ielem, loadd] = FrameElement[ielem].LoadDUniform[a]*PushOver.ScaleFactor[k];
                                    FrameLoadDirections.ApplyDistributedProjection(
                                        FrameElement[ielem].LoadDDirection[a],
                                        p1, p2, p3,
                                        ref LoadDUniform[ielem, loadd],
                                        ref LoadDValue1[ielem, loadd], ref LoadDValue2[ielem, loadd],
                                        ref LoadDValue3[ielem, loadd], ref LoadDValue4[ielem, loadd],
                                        out LoadDDirection[ielem, loadd]);
                                    LoadDType[ielem, loadd] = FrameElement[ielem].LoadDType[a];
                                }
                            }
                        }
                    }
                }

                // Records how many distributed entries the solver should read for this element.
                // Slots past this count may hold values from an earlier pattern but are not
                // counted.
                LoadDNumber[ielem] = loadd;


                // `LoadpInclination` uses indices 1..3 for the three global components. It is
                // shared by every point load of this element and is refilled for each
                // local-direction load.
                int Loadp = 0;
                double[] LoadpInclination = new double[4];
                for (int p = 1; p <= FrameElement[ielem].LoadPNumber; p++)
                {
                    int loadPattern = FrameElement[ielem].LoadPPattern[p];

                    {
                        // Dead / Modal
                        if ((hala == 0 || hala == 1) && ((!pushModalReady && loadPattern == PushOverLoad)))
                        {
                            double valuePush = FrameElement[ielem].LoadPValue[p] * PushOverAmplifyFactor;
                            // The stored distance is converted to the solver's convention once and
                            // reused for every component this point load splits into.
                            double distPush = MIBEZO.Analysis.FrameLoadConvention.StoreToSolverDistance(FrameElement[ielem].LoadPDistance[p]);
                            const int apiPtLocalX = 3;
                            const int apiPtLocalY = 4;
                            const int apiPtLocalZ = 5;
                            // After conversion, directions 0..2 are taken as already global and
                            // stored as one entry. Directions 3, 4 and 5 are local x, y and z and
                            // are split into global components.
                            int dirPush = FrameLoadDirections.ToAnalysisDirection(FrameElement[ielem].LoadPDirection[p]);
                            int ptypePush = FrameElement[ielem].LoadPType[p];
                            if (dirPush < 3)
                            {
                                Loadp++;
                                LoadPValue[ielem, Loadp] = valuePush;
                                LoadPDistance[ielem, Loadp] = distPush;
                                LoadPDirection[ielem, Loadp] = dirPush;
                                LoadPType[ielem, Loadp] = ptypePush;
                            }
                            else
                            {
                                // A local-x load is projected onto global axes using the first
                                // TLineElement column. For example, a value of 10 with (p1,p4,p7)
                                // = (0.6,0,0.8) gives 6 and 8, and the zero middle component is
                                // dropped.
                                if (dirPush == apiPtLocalX)
                                {
                                    LoadpInclination[1] = valuePush * p1;
                                    LoadpInclination[2] = valuePush * p4;
                                    LoadpInclination[3] = valuePush * p7;
                                }
                                if (dirPush == apiPtLocalY)
                                {
                                    LoadpInclination[1] = valuePush * p2;
                                    LoadpInclination[2] = valuePush * p5;
                                    LoadpInclination[3] = valuePush * p8;
                                }
                                // The local-z projection is negated. This is the only axis whose
                                // components change sign.
                                if (dirPush == apiPtLocalZ)
                                {
                                    LoadpInclination[1] = -valuePush * p3;
                                    LoadpInclination[2] = -valuePush * p6;
                                    LoadpInclination[3] = -valuePush * p9;
                                }
                                // Each nonzero component becomes its own point load, with
                                // direction `incdir - 1` (0, 1 or 2). One inclined load can
                                // therefore take up to three entries.
                                for (int incdir = 1; incdir <= 3; incdir++)
                                {
                                    if (LoadpInclination[incdir] != 0)
                                    {
                                        Loadp++;
                                        LoadPValue[ielem, Loadp] = LoadpInclination[incdir];
                                        LoadPDistance[ielem, Loadp] = distPush;
                                        LoadPDirection[ielem, Loadp] = incdir - 1;
                                        LoadPType[ielem, Loadp] = ptypePush;
                                    }
                                }
                            }

                        }
                    }
                    {
                        // Pushover contributions
                        if ((hala == 0 || hala == 2))
                        {
                            for (int k = 1; k <= PushOver.NumberRow; k++)
                            {
                                if (LoadsStoreAccess.EnsureLoadPattern(FrameElement[ielem].LoadPPattern[p] + 1).Name == PushOver.LoadName[k])
                                {
                                    // Same handling as the dead/modal branch above, but scaled by
                                    // this case row's ScaleFactor instead of the amplify factor.
                                    double valuePush = FrameElement[ielem].LoadPValue[p] * PushOver.ScaleFactor[k];
                                    double distPush = MIBEZO.Analysis.FrameLoadConvention.StoreToSolverDistance(FrameElement[ielem].LoadPDistance[p]);
                                    const int apiPtLocalX = 3;
                                    const int apiPtLocalY = 4;
                                    const int apiPtLocalZ = 5;
                                    int dirPush = FrameLoadDirections.ToAnalysisDirection(FrameElement[ielem].LoadPDirection[p]);
                                    int ptypePush = FrameElement[ielem].LoadPType[p];
                                    if (dirPush < 3)
                                    {
                                        Loadp++;
                                        LoadPValue[ielem, Loadp] = valuePush;
                                        LoadPDistance[ielem, Loadp] = distPush;
                                        LoadPDirection[ielem, Loadp] = dirPush;
                                        LoadPType[ielem, Loadp] = ptypePush;
                                    }
                                    else
                                    {
                                        if (dirPush == apiPtLocalX)
                                        {
                                            LoadpInclination[1] = valuePush * p1;
                                            LoadpInclination[2] = valuePush * p4;
                                            LoadpInclination[3] = valuePush * p7;
                                        }
                                        if (dirPush == apiPtLocalY)
                                        {
                                            LoadpInclination[1] = valuePush * p2;
                                            LoadpInclination[2] = valuePush * p5;
                                            LoadpInclination[3] = valuePush * p8;
                                        }
                                        if (dirPush == apiPtLocalZ)
                                        {
                                            LoadpInclination[1] = -valuePush * p3;
                                            LoadpInclination[2] = -valuePush * p6;
                                            LoadpInclination[3] = -valuePush * p9;
                                        }
                                        for (int incdir = 1; incdir <= 3; incdir++)
                                        {
                                            if (LoadpInclination[incdir] != 0)
                                            {
                                                Loadp++;
                                                LoadPValue[ielem, Loadp] = LoadpInclination[incdir];
                                                LoadPDistance[ielem, Loadp] = distPush;
                                                LoadPDirection[ielem, Loadp] = incdir - 1;
                                                LoadPType[ielem, Loadp] = ptypePush;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

                // Stores the point-load count the solver reads for this element. Temperature loads
                // are appended after this line.
                LoadPNumber[ielem] = Loadp;

                // Frame temperature equivalent point loads, weighted per pattern.
                AppendFrameTemperatureEquivalentPointLoads(ielem, pat => {
                    double s = 0.0;
                    {
                        if ((hala == 0 || hala == 1) && pat == PushOverLoad) s += PushOverAmplifyFactor;
                    }
                    if (hala == 0 || hala == 2)
                    {
                        for (int k = 1; k <= PushOver.NumberRow; k++)
                            if (LoadsStoreAccess.EnsureLoadPattern(pat + 1).Name == PushOver.LoadName[k]) s += PushOver.ScaleFactor[k];
                    }
                    return s;
                });
            }

            // Self weight goes in a separate pass, after every element's frame loads, so it is
            // appended behind the counts already stored in LoadDNumber.
            for (int ielem = 1; ielem <= ElementNumberALL; ielem++)
            {
                // Self-weight uniform load.
                double SW = ElementA[ielem - 1] * ElementWperV[ielem - 1] * TcProbeRatio;
                {
                    {
                        // A nonzero SelfWeight on PushOverLoad switches this on. The load uses the
                        // amplify factor only and is not multiplied by that SelfWeight value.
                        if ((hala == 0 || hala == 1) && (LoadsStoreAccess.EnsureLoadPattern(PushOverLoad + 1).SelfWeight != 0))
                        {
                            // Appends after the current count. Together with the frame loads, the
                            // total must stay below PreCheckMaxCases.
                            int loadd = LoadDNumber[ielem] + 1;
                            // 5 is the same local-z code that the point-load split treats as local
                            // z.
                            const int apiLocalZ = 5;
                            // The entry spans the whole length (0 to 1) with all four ordinates at
                            // zero, so only the uniform value acts.
                            LoadDDistance4[ielem, loadd] = 1;
                            LoadDDistance3[ielem, loadd] = 0;
                            LoadDDistance2[ielem, loadd] = 0;
                            LoadDDistance1[ielem, loadd] = 0;
                            LoadDValue4[ielem, loadd] = 0;
                            LoadDValue3[ielem, loadd] = 0;
                            LoadDValue2[ielem, loadd] = 0;
                            LoadDValue1[ielem, loadd] = 0;
                            LoadDUniform[ielem, loadd] = SW*PushOverAmplifyFactor;
                            LoadDDirection[ielem, loadd] = apiLocalZ;
                            LoadDType[ielem, loadd] = 1;
                            LoadDNumber[ielem] = loadd;
                        }
                    }
                    {
                        // Nonlinear case self-weight, over every load pattern named in the pushover cases.
                        if ((hala == 0 || hala == 2))
                        {
                            // This loop is 1-based, so EnsureLoadPattern(ii) is called directly
                            // without `+ 1`.
                            for (int ii = 1; ii <= Loads.Number; ii++)
                            {
                                if (LoadsStoreAccess.EnsureLoadPattern(ii).SelfWeight != 0)
                                {
                                    for (int k = 1; k <= PushOver.NumberRow; k++)
                                    {
                                        if (LoadsStoreAccess.EnsureLoadPattern(ii).Name == PushOver.LoadName[k])
                                        {
                                            // Each matching case row appends its own self-weight
                                            // entry, scaled by that row's ScaleFactor.
                                            int loadd = LoadDNumber[ielem] + 1;
                                            const int apiLocalZ = 5;
                                            LoadDDistance4[ielem, loadd] = 1;
                                            LoadDDistance3[ielem, loadd] = 0;
                                            LoadDDistance2[ielem, loadd] = 0;
                                            LoadDDistance1[ielem, loadd] = 0;
                                            LoadDValue4[ielem, loadd] = 0;
                                            LoadDValue3[ielem, loadd] = 0;
                                            LoadDValue2[ielem, loadd] = 0;
                                            LoadDValue1[ielem, loadd] = 0;
                                            LoadDUniform[ielem, loadd] = SW*PushOver.ScaleFactor[k];
                                            LoadDDirection[ielem, loadd] = apiLocalZ;
                                            LoadDType[ielem, loadd] = 1;
                                            LoadDNumber[ielem] = loadd;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // The solve sequence assembles joint, point and distributed loads, then the
            // load-stiffness step. After that it finds equivalent nodal loads, displacements,
            // element forces, results and reactions. Each step reads what the one before it wrote.
            JointLoad();
            FramepointLoad();
            FramedistributedLoad();
            StiffnessMatrixP();
            calcaluteglobalequivalentNodalLoadforgeneralsolution();
            calculateNodalGlobalDisplacementDirect();
            calculateelementNodalLocalforces();
            AnalysisResults();
            calculateJointsReactions();
        }

        /// <summary>
        /// Returns the joint with the highest z, breaking ties by the highest x and then the
        /// highest y. For example, joints (0,0,3), (5,2,3), (5,4,3) and (9,9,1) give the third one.
        /// The comparisons are exact floating-point equality.
        /// </summary>
        private int ExtremeJoint()
        {
            int jnum = 0;
            double x, y, z;
            // The maxima start at -1000. If JointNumber is 0, or every joint's z is below -1000,
            // no joint passes and 0 is returned.
            double xmax = -1000, ymax = -1000, zmax = -1000;
            for (int k = 1; k <= JointNumber; k++)
            {
                z = StructuralModelAnalysisBridge.GetZ(k);
                if (z > zmax) zmax = z;
            }

            for (int k = 1; k <= JointNumber; k++)
            {
                z = StructuralModelAnalysisBridge.GetZ(k);
                x = StructuralModelAnalysisBridge.GetX(k);

                // Only joints already at the top z level can raise `xmax`.
                if ((z == zmax) & (x > xmax)) xmax = x;
            }
            for (int k = 1; k <= JointNumber; k++)
            {
                z = StructuralModelAnalysisBridge.GetZ(k);
                x = StructuralModelAnalysisBridge.GetX(k);
                y = StructuralModelAnalysisBridge.GetY(k);
                // Because the test is strict, when several joints share the same z, x and y, the
                // lowest-numbered one is kept.
                if ((z == zmax) & (x == xmax) & (y > ymax))
                {
                    ymax = y;
                    jnum = k;
                }
            }
            return jnum;
        }

        /// <summary>
        /// Allocates the per-element load arrays, then solves each eligible static pattern in turn.
        /// For each pattern it gathers the pattern's unscaled frame loads, temperature loads and
        /// self weight, then solves and writes results to the pattern's slot.
        /// </summary>
        private void ArrangeLoadsCore()
        {
            // Element index 0 is never used, hence the `+ 1`. The second dimension caps the
            // distributed and point entries per element at PreCheckMaxCases - 1, since slot 0 is
            // left empty.
            LoadDDistance1 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDistance2 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDistance3 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDistance4 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue1 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue2 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue3 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue4 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDUniform = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDirection = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDType = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDNumber = new int[ElementNumberALL + 1];

            LoadPDistance = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPValue = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPDirection = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPType = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPNumber = new int[ElementNumberALL + 1];

            double p1, p2, p3, p4, p5, p6, p7, p8, p9;
            double LoadpValue;
            double LoadpDistance;
            int LoadpDirection;
            int LoadpType;
            int loadd;
            int loadp;
            double[] LoadpInclination = new double[4];
            double SW;
            #region
            // Patterns are 0-based here, matching the pattern index stored on each frame load.
            for (int ii = 0; ii < Loads.Number; ii++)
            {
                // Skips the scratch pattern, seismic patterns and patterns rejected by the P-delta
                // filter. Only patterns whose Exists is 1 or 2 are solved.
                if (ii == PDeltaScratchPattern)
                    continue;
                if (EslIsSeismic(ii)) continue;
                if (!PDeltaPatternPassesFilter(ii)) continue;

                if ((LoadsStoreAccess.EnsureLoadPattern(ii + 1).Exists == 1) || (LoadsStoreAccess.EnsureLoadPattern(ii + 1).Exists == 2))
                {
                    // Updates the progress labels. Application.DoEvents then processes pending
                    // window messages so the form can repaint during the long loop.
                    F.anallyselbl2.Text = LoadsStoreAccess.EnsureLoadPattern(ii + 1).Name;
                    BumpAnalysisProgress();
                    F.anallyselbl1.Text = "Load Pattern Analysis";
                    System.Windows.Forms.Application.DoEvents();
                    for (int ielem = 1; ielem <= ElementNumberALL; ielem++)
                    {
                        p1 = TLineElement[ielem - 1, 0, 0]; p2 = TLineElement[ielem - 1, 0, 1]; p3 = TLineElement[ielem - 1, 0, 2];
                        p4 = TLineElement[ielem - 1, 1, 0]; p5 = TLineElement[ielem - 1, 1, 1]; p6 = TLineElement[ielem - 1, 1, 2];
                        p7 = TLineElement[ielem - 1, 2, 0]; p8 = TLineElement[ielem - 1, 2, 1]; p9 = TLineElement[ielem - 1, 2, 2];

                        // Counts restart for every pattern, so each solve sees only this pattern's
                        // entries.
                        loadd = 0;
                        for (int a = 1; a <= FrameElement[ielem].LoadDNumber; a++)
                        {
                            if (FrameElement[ielem].LoadDPattern[a] == ii)
                            {
                                loadd++;
                                // Values go in unscaled, because each pattern is solved on its own
                                // at factor 1.
                                MIBEZO.Analysis.FrameLoadConvention.MapDistributedToSolver(
                                    FrameElement[ielem].LoadDDistance1[a], FrameElement[ielem].LoadDDistance2[a],
                                    FrameElement[ielem].LoadDDistance3[a], FrameElement[ielem].LoadDDistance4[a],
                                    FrameElement[ielem].LoadDValue1[a], FrameElement[ielem].LoadDValue2[a],
                                    FrameElement[ielem].LoadDValue3[a], FrameElement[ielem].LoadDValue4[a],
                                    out LoadDDistance1[ielem, loadd], out LoadDDistance2[ielem, loadd],
                                    out LoadDDistance3[ielem, loadd], out LoadDDistance4[ielem, loadd],
                                    out LoadDValue1[ielem, loadd], out LoadDValue2[ielem, loadd],
                                    out LoadDValue3[ielem, loadd], out LoadDValue4[ielem, loadd]);
                                LoadDUniform[ielem, loadd] = FrameElement[ielem].LoadDUniform[a];
                                FrameLoadDirections.ApplyDistributedProjection(
                                    FrameElement[ielem].LoadDDirection[a],
                                    p1, p2, p3,
                                    ref LoadDUniform[ielem, loadd],
                                    ref LoadDValue1[ielem, loadd], ref LoadDValue2[ielem, loadd],
                                    ref LoadDValue3[ielem, loadd], ref LoadDValue4[ielem, loadd],
                                    out LoadDDirection[ielem, loadd]);
                                LoadDType[ielem, loadd] = FrameElement[ielem].LoadDType[a];
                            }
                        }
                        LoadDNumber[ielem] = loadd;

                        loadp = 0;
                        for (int p = 1; p <= FrameElement[ielem].LoadPNumber; p++)
                        {
                            if (FrameElement[ielem].LoadPPattern[p] == ii)
                            {
                                LoadpValue = FrameElement[ielem].LoadPValue[p];
                                LoadpDistance = MIBEZO.Analysis.FrameLoadConvention.StoreToSolverDistance(FrameElement[ielem].LoadPDistance[p]);
                                LoadpDirection = FrameLoadDirections.ToAnalysisDirection(FrameElement[ielem].LoadPDirection[p]);
                                LoadpType = FrameElement[ielem].LoadPType[p];
                                // Directions 0..2 are stored as they are. Local directions 3, 4
                                // and 5 are split into global components in the same way as in
                                // CalculateEveryThing.
                                if (LoadpDirection < 3)
                                {
                                    loadp++;
                                    LoadPValue[ielem, loadp] = LoadpValue;
                                    LoadPDistance[ielem, loadp] = LoadpDistance;
                                    LoadPDirection[ielem, loadp] = LoadpDirection;
                                    LoadPType[ielem, loadp] = LoadpType;
                                }
                                else
                                {
                                    if (LoadpDirection == 3)
                                    { LoadpInclination[1] = LoadpValue * p1; LoadpInclination[2] = LoadpValue * p4; LoadpInclination[3] = LoadpValue * p7; }
                                    if (LoadpDirection == 4)
                                    { LoadpInclination[1] = LoadpValue * p2; LoadpInclination[2] = LoadpValue * p5; LoadpInclination[3] = LoadpValue * p8; }
                                    if (LoadpDirection == 5)
                                    { LoadpInclination[1] = -LoadpValue * p3; LoadpInclination[2] = -LoadpValue * p6; LoadpInclination[3] = -LoadpValue * p9; }
                                    for (int incdir = 1; incdir <= 3; incdir++)
                                    {
                                        if (LoadpInclination[incdir] != 0)
                                        {
                                            loadp++;
                                            LoadPValue[ielem, loadp] = LoadpInclination[incdir];
                                            LoadPDistance[ielem, loadp] = LoadpDistance;
                                            LoadPDirection[ielem, loadp] = incdir - 1;
                                            LoadPType[ielem, loadp] = LoadpType;
                                        }
                                    }
                                }
                            }
                        }
                        LoadPNumber[ielem] = loadp;

                        // Frame temperature equivalent point loads for this pattern only.
                        AppendFrameTemperatureEquivalentPointLoads(ielem, pat => pat == ii ? 1.0 : 0.0);
                    }

                    // Frame self-weight for patterns with a self-weight multiplier.
                    if (LoadsStoreAccess.EnsureLoadPattern(ii + 1).SelfWeight != 0)
                    {
                        // Self weight is appended after the frame and temperature entries, through
                        // the counts stored above.
                        for (int ielem = 1; ielem <= ElementNumberALL; ielem++)
                        {
                            // Unlike the pushover pass, the load here is multiplied by the
                            // pattern's SelfWeight value.
                            SW = ElementA[ielem - 1] * ElementWperV[ielem - 1] * TcProbeRatio * LoadsStoreAccess.EnsureLoadPattern(ii + 1).SelfWeight;
                            DiagLog(string.Format(CultureInfo.InvariantCulture,
                                "FrameSW[{0}] pattern={1} A={2:G6} WperV={3:G6} pow={4:G6} N/m L={5:G6} SWOpt={6}",
                                ielem, ii, ElementA[ielem - 1], ElementWperV[ielem - 1], SW, ElementL[ielem - 1], ElementSelfWeightOption[ielem - 1]));
                            // Only a positive result adds a load, so a zero or negative product
                            // adds nothing. The four branches below are mutually exclusive through
                            // their option, rigid-zone and rigid-link tests, which means at most
                            // one self-weight entry per element.
                            if (SW > 0)
                            {
                                // Uniform over the full length.
                                if (ElementSelfWeightOption[ielem - 1] == 1)
                                {
                                    // Option 1 applies a uniform load over 0..1 of the length,
                                    // regardless of offsets.
                                    loadd = LoadDNumber[ielem] + 1;
                                    LoadDDirection[ielem, loadd] = 5;
                                    LoadDType[ielem, loadd] = 1;
                                    LoadDNumber[ielem] = loadd;
                                    LoadDDistance4[ielem, loadd] = 1;
                                    LoadDDistance3[ielem, loadd] = 0;
                                    LoadDDistance2[ielem, loadd] = 0;
                                    LoadDDistance1[ielem, loadd] = 0;
                                    LoadDValue4[ielem, loadd] = 0;
                                    LoadDValue3[ielem, loadd] = 0;
                                    LoadDValue2[ielem, loadd] = 0;
                                    LoadDValue1[ielem, loadd] = 0;
                                    LoadDUniform[ielem, loadd] = SW;
                                }
                                // Between the end offsets when there is no rigid zone.
                                if ((ElementSelfWeightOption[ielem - 1] == 0 || ElementSelfWeightOption[ielem - 1] == 2) && ElementRigidzonefactor[ielem - 1] == 0
                                    && (!RigidLinkMode || !RLElem.ContainsKey(ielem)))
                                {
                                    // The load runs as a trapezoid with equal end values from
                                    // offI/L to (L-offJ)/L. For example, L=5, offI=0.5 and offJ=1
                                    // give a span from 0.1 to 0.8. The two leading ordinates stay
                                    // zero.
                                    loadd = LoadDNumber[ielem] + 1;
                                    LoadDDirection[ielem, loadd] = 5;
                                    LoadDType[ielem, loadd] = 1;
                                    LoadDNumber[ielem] = loadd;
                                    LoadDDistance4[ielem, loadd] = (ElementL[ielem - 1] - ElementEndOffsetJ[ielem - 1]) / ElementL[ielem - 1];
                                    LoadDDistance3[ielem, loadd] = ElementEndOffsetI[ielem - 1] / ElementL[ielem - 1];
                                    LoadDDistance2[ielem, loadd] = LoadDDistance3[ielem, loadd];
                                    LoadDDistance1[ielem, loadd] = LoadDDistance3[ielem, loadd];
                                    LoadDValue4[ielem, loadd] = SW;
                                    LoadDValue3[ielem, loadd] = SW;
                                    LoadDValue2[ielem, loadd] = 0;
                                    LoadDValue1[ielem, loadd] = 0;
                                    LoadDUniform[ielem, loadd] = 0;
                                }
                                // Over the flexible span of a rigid-link element.
                                if ((ElementSelfWeightOption[ielem - 1] == 0 || ElementSelfWeightOption[ielem - 1] == 2) && RigidLinkMode && RLElem.ContainsKey(ielem))
                                {
                                    // Entries 2 and 3 of the rigid-link record bound the loaded
                                    // span along the element. For example, 0.4 and 4.6 on L=5 give
                                    // 0.08 to 0.92.
                                    double[] rigidLink = RLElem[ielem];
                                    // A span with zero or negative length adds no self weight.
                                    if (rigidLink[3] > rigidLink[2])
                                    {
                                        loadd = LoadDNumber[ielem] + 1;
                                        LoadDDirection[ielem, loadd] = 5;
                                        LoadDType[ielem, loadd] = 1;
                                        LoadDNumber[ielem] = loadd;
                                        LoadDDistance4[ielem, loadd] = rigidLink[3] / ElementL[ielem - 1];
                                        LoadDDistance3[ielem, loadd] = rigidLink[2] / ElementL[ielem - 1];
                                        LoadDDistance2[ielem, loadd] = LoadDDistance3[ielem, loadd];
                                        LoadDDistance1[ielem, loadd] = LoadDDistance3[ielem, loadd];
                                        LoadDValue4[ielem, loadd] = SW;
                                        LoadDValue3[ielem, loadd] = SW;
                                        LoadDValue2[ielem, loadd] = 0;
                                        LoadDValue1[ielem, loadd] = 0;
                                        LoadDUniform[ielem, loadd] = 0;
                                    }
                                }
                                // Rigid zone factor applied to the end offsets.
                                if ((ElementSelfWeightOption[ielem - 1] == 0 || ElementSelfWeightOption[ielem - 1] == 2)
                                    && ElementEndOffsetI[ielem - 1] <= 0 && ElementEndOffsetJ[ielem - 1] <= 0
                                    && ElementRigidzonefactor[ielem - 1] != 0
                                    && (!RigidLinkMode || !RLElem.ContainsKey(ielem)))
                                {
                                    // This branch needs both offsets at or below zero. Each end
                                    // zone is then shrunk by (1 - factor). For example, L=6,
                                    // offsets -0.4 and factor 0.5 give 0.4·0.5/6 ≈ 0.033 to (6 -
                                    // 0.2)/6 ≈ 0.967.
                                    loadd = LoadDNumber[ielem] + 1;
                                    LoadDDirection[ielem, loadd] = 5;
                                    LoadDType[ielem, loadd] = 1;
                                    LoadDNumber[ielem] = loadd;
                                    LoadDDistance4[ielem, loadd] = (ElementL[ielem - 1] + ElementEndOffsetJ[ielem - 1] * (1 - ElementRigidzonefactor[ielem - 1])) / ElementL[ielem - 1];
                                    LoadDDistance3[ielem, loadd] = -ElementEndOffsetI[ielem - 1] * (1 - ElementRigidzonefactor[ielem - 1]) / ElementL[ielem - 1];
                                    LoadDDistance2[ielem, loadd] = LoadDDistance3[ielem, loadd];
                                    LoadDDistance1[ielem, loadd] = LoadDDistance3[ielem, loadd];
                                    LoadDValue4[ielem, loadd] = SW;
                                    LoadDValue3[ielem, loadd] = SW;
                                    LoadDValue2[ielem, loadd] = 0;
                                    LoadDValue1[ielem, loadd] = 0;
                                    LoadDUniform[ielem, loadd] = 0;
                                }
                            }
                        }
                    }

                    // Set before solving, so the steps that follow treat `ii` as the current
                    // pattern.
                    selectedLoadDPattern = ii;
                    // With `tcOn` set, TcSolvePattern does the whole solve for this pattern in
                    // place of the sequence below.
                    if (tcOn)
                    {
                        BumpAnalysisProgress();
                        TcSolvePattern(ii);
                    }
                    else
                    {
                        // Prescribed displacements are prepared before the loads are assembled.
                        // They are then applied to the right-hand side after the equivalent nodal
                        // loads are built, and before the displacement solve.
                        PreparePrescribedDisplacementsForSolve();
                        JointLoad();
                        FramepointLoad();
                        FramedistributedLoad();
                        BumpAnalysisProgress();
                        F.anallyselbl1.Text = "Stiffness Matrix_P";
                        System.Windows.Forms.Application.DoEvents();
                        StiffnessMatrixP();

                        calcaluteglobalequivalentNodalLoadforgeneralsolution();
                        ApplyPrescribedDisplacementToRhs();
                        calculateNodalGlobalDisplacementDirect();
                        calculateelementNodalLocalforces();
                    }
                    BumpAnalysisProgress();
                    F.anallyselbl1.Text = "Analysis Results";
                    System.Windows.Forms.Application.DoEvents();
                    // While results and reactions are computed, `EslLoadReadPattern` holds the
                    // pattern being read and `selectedLoadDPattern` switches to that pattern's
                    // result slot. The read pattern is reset to -1 once both are done.
                    EslLoadReadPattern = ii;
                    // Results go to the pattern's own result slot.
                    selectedLoadDPattern = EslStaticResultSlot(ii);
                    AnalysisResults();
                    calculateJointsReactions();
                    EslLoadReadPattern = -1;
                }
            }
            #endregion
        }

        // Solves a single seismic load case in the given direction.
        private void ArrangeSingleLoads(int ii, string lload, int Dir)
        {
            // Clears every element's distributed and point counts, so entries left from an earlier
            // pattern are not counted. The arrays themselves are reused, so ArrangeLoadsCore must
            // have allocated them.
            for (int ielem = 1; ielem <= ElementNumberALL; ielem++)
            {
                LoadDNumber[ielem] = 0;
                LoadPNumber[ielem] = 0;
            }
            // `lload` and `Dir` are used only in the label text.
            F.anallyselbl2.Text = "";
            string _loadTGWG = "Seismic Load Analysis" + "  " + lload + "_Direction " + Dir.ToString();
            F.anallyselbl1.Text = _loadTGWG;
            System.Windows.Forms.Application.DoEvents();
            // `ii` is 1-based here, and the column is 0-based.
            selectedLoadDPattern = ii - 1;
            // `EslLoadReadPattern` is -2 for the whole seismic solve and returns to -1 at the end.
            EslLoadReadPattern = -2;

            // JointLoad is not called here, unlike in the static pattern loop. The sequence starts
            // at the frame point loads.
            BumpAnalysisProgress();
            FramepointLoad();
            FramedistributedLoad();
            BumpAnalysisProgress();
            F.anallyselbl1.Text = "Stiffness Matrix_P" + _loadTGWG;
            System.Windows.Forms.Application.DoEvents();
            // The rest is the same chain as the static solve, without the prescribed-displacement
            // steps: stiffness, equivalent nodal loads, displacements, element forces, results and
            // reactions.
            StiffnessMatrixP();

            calcaluteglobalequivalentNodalLoadforgeneralsolution();
            calculateNodalGlobalDisplacementDirect();
            calculateelementNodalLocalforces();
            BumpAnalysisProgress();
            F.anallyselbl1.Text = "Analysis Results" + _loadTGWG;
            System.Windows.Forms.Application.DoEvents();
            AnalysisResults();
            calculateJointsReactions();
            EslLoadReadPattern = -1;
        }
    }
}
