/*
 * Builds and solves a P-Delta load case for the frame model. MakePDeltaLoads fills a scratch load
 * pattern, either with vertical joint loads from the joint masses or with a scaled sum of the
 * patterns named in the P-Delta settings. PDeltaAnalys then copies the weighted member loads and
 * self-weight into the per-element solver arrays and solves the gravity case.
 * PDeltaConvergeSourceAxial repeats that solve until the member axial forces settle, and
 * PDeltaAnalys finally recomputes the results with the converged stiffness. The small helpers near
 * the end record per-member station values, rigid-link arm forces and member data for the
 * geometric-stiffness pass, using state shared across calls.
 */
#nullable disable
using MIBEZO.Analysis;
using MIBEZO.Core.Model;
using System;
using System.Globalization;
namespace MIBEZO {
    internal partial class AnalysisModel {
        // ===== P-Delta analysis =====
        // Builds the scratch load pattern PDeltaScratchPattern used by the P-Delta solve.
        // Pdelta.Do == 1: vertical joint loads from the joint masses.
        // Pdelta.Do == 2: the load patterns listed in the P_Delta dialog, each scaled by its factor.
        private void MakePDeltaLoads() {
            // The joint load arrays are indexed by p, while the load-pattern store is addressed as
            // p+1, so every store access below adds one.
            int p = PDeltaScratchPattern; // = kernel pattern index

            if (Pdelta.Do == 1) {
                // One vertical gravity load per joint from its mass.
                Core.Model.LoadsStoreAccess.EnsureLoadPattern(p + 1).Exists = 1;
                for (int J = 1; J <= JointNumber; J++) {
                    // Uses the third mass component and falls back to the larger of the first two
                    // when it is zero. For masses (3, 5, 0) the mass is 5, so the Z load is
                    // -5*GravityF.
                    double JMass = JointMass[J, 2]; if (JMass == 0) JMass = (JointMass[J, 0] >= JointMass[J, 1]) ? JointMass[J, 0] : JointMass[J, 1];
                    // Only the Z force is nonzero and it is negative. All other components are
                    // reset so earlier contents of the scratch slot do not remain.
                    JointPowerX[J, p] = 0; JointPowerY[J, p] = 0; JointPowerZ[J, p] = -JMass * GravityF;
                    JointMomentYY[J, p] = 0; JointMomentXX[J, p] = 0; JointMomentZZ[J, p] = 0;
                }
            }
            if (Pdelta.Do == 2) {
                // Build the scratch pattern from the patterns listed in the P_Delta dialog,
                // applying each pattern's scale factor. Map the dialog pattern by NAME.
                int NumRow = Pdelta.NumberRow;
                // Both arrays are sized NumRow+1 because rows are indexed from 1.
                int[] NumLoad = new int[NumRow + 1];
                double[] ScaleFactor = new double[NumRow + 1];
                bool Found = false;
                for (int u = 1; u <= NumRow; u++) {
                    string nm = Pdelta.LoadName[u];
                    for (int w = 1; w <= Loads.Number; w++) {
                        // Patterns are matched by name. The break keeps only the first pattern
                        // with that name.
                        if (Core.Model.LoadsStoreAccess.EnsureLoadPattern(w).Name == nm) {
                            // An Exists flag of 1 or 2 is normalised to 1, and any other flag is
                            // left as it is.
                            if (Core.Model.LoadsStoreAccess.EnsureLoadPattern(w).Exists == 1 || Core.Model.LoadsStoreAccess.EnsureLoadPattern(w).Exists == 2)
                                Core.Model.LoadsStoreAccess.EnsureLoadPattern(w).Exists = 1;
                            // Stores the zero-based index w-1, the same indexing as p. A row whose
                            // name matches nothing keeps index 0 and factor 0.
                            NumLoad[u] = w - 1; ScaleFactor[u] = Pdelta.ScaleFactor[u]; Found = true; break;
                        }
                    }
                }
                // When no name matched, the scratch pattern is left unchanged and not marked as
                // existing.
                if (Found) {
                Core.Model.LoadsStoreAccess.EnsureLoadPattern(p + 1).Exists = 1;
                // Every joint slot of the scratch pattern is zeroed first, because the loop below
                // only adds to it with +=.
                for (int J = 1; J <= StructuralModelAnalysisBridge.GetJointCount(); J++) {
                    JointPowerX[J, p] = 0;
                    JointPowerY[J, p] = 0;
                    JointPowerZ[J, p] = 0;
                    JointMomentXX[J, p] = 0;
                    JointMomentYY[J, p] = 0;
                    JointMomentZZ[J, p] = 0;
                    JointTranslationX[J, p] = 0;
                    JointTranslationY[J, p] = 0;
                    JointTranslationZ[J, p] = 0;
                    JointRotationX[J, p] = 0;
                    JointRotationY[J, p] = 0;
                    JointRotationZ[J, p] = 0;
                }
                for (int h = 1; h <= NumRow; h++) {
                    int i = NumLoad[h];
                    double LoadScaleFactor = ScaleFactor[h];
                    for (int J = 1; J <= StructuralModelAnalysisBridge.GetJointCount(); J++) {
                        double LoadPowerX;
                        double LoadPowerY;
                        double LoadPowerZ;
                        double LoadMomentX;
                        double LoadMomentY;
                        double LoadMomentZ;
                        // The moment outputs are passed with LoadMomentY before LoadMomentX, so
                        // the callee's parameter order must match this order.
                        StructuralModelAnalysisBridge.GetJointLoadForcesMomentsForAnalysis(J, i, out LoadPowerX, out LoadPowerY, out LoadPowerZ, out LoadMomentY, out LoadMomentX, out LoadMomentZ);
                        JointPowerX[J, p] += LoadPowerX * LoadScaleFactor;
                        JointPowerY[J, p] += LoadPowerY * LoadScaleFactor;
                        JointPowerZ[J, p] += LoadPowerZ * LoadScaleFactor;
                        JointMomentXX[J, p] += LoadMomentX * LoadScaleFactor;
                        JointMomentYY[J, p] += LoadMomentY * LoadScaleFactor;
                        JointMomentZZ[J, p] += LoadMomentZ * LoadScaleFactor;
                        // Translations are divided by TcProbeRatio, while rotations are only
                        // scaled by the factor.
                        JointTranslationX[J, p] += StructuralModelAnalysisBridge.GetTranslationX(J, i) * LoadScaleFactor / TcProbeRatio;
                        JointTranslationY[J, p] += StructuralModelAnalysisBridge.GetTranslationY(J, i) * LoadScaleFactor / TcProbeRatio;
                        JointTranslationZ[J, p] += StructuralModelAnalysisBridge.GetTranslationZ(J, i) * LoadScaleFactor / TcProbeRatio;
                        JointRotationX[J, p] += StructuralModelAnalysisBridge.GetRotationX(J, i) * LoadScaleFactor;
                        JointRotationY[J, p] += StructuralModelAnalysisBridge.GetRotationY(J, i) * LoadScaleFactor;
                        JointRotationZ[J, p] += StructuralModelAnalysisBridge.GetRotationZ(J, i) * LoadScaleFactor;
                    }
                    for (int e = 1; e <= StructuralModelAnalysisBridge.GetFrameCount(); e++) {
                        int NumberDLoads = StructuralModelAnalysisBridge.GetFrameLoadDNumber(e);
                        int NumberPLoads = StructuralModelAnalysisBridge.GetFrameLoadPNumber(e);
                        for (int j = 1; j <= NumberDLoads; j++) {
                            // Each distributed load of source pattern i is appended to the frame
                            // as a new load on pattern p, with scaled values and unchanged
                            // distances. For example, a uniform value of 10 with factor 1.2
                            // becomes 12.
                            if (StructuralModelAnalysisBridge.GetFrameLoadDPattern(e, j) == i) {
                                // The new load takes the next index. NumberDLoads was read before
                                // the loop, so loads appended here are not visited again in this
                                // loop.
                                int NconLD = StructuralModelAnalysisBridge.GetFrameLoadDNumber(e) + 1;
                                StructuralModelAnalysisBridge.SetFrameDistributedLoad(
                                    e,
                                    NconLD,
                                    p,
                                    StructuralModelAnalysisBridge.GetFrameLoadDType(e, j),
                                    StructuralModelAnalysisBridge.GetFrameLoadDDirection(e, j),
                                    StructuralModelAnalysisBridge.GetFrameLoadDStyle(e, j),
                                    StructuralModelAnalysisBridge.GetFrameLoadDUniform(e, j) * LoadScaleFactor,
                                    StructuralModelAnalysisBridge.GetFrameLoadDValue1(e, j) * LoadScaleFactor,
                                    StructuralModelAnalysisBridge.GetFrameLoadDValue2(e, j) * LoadScaleFactor,
                                    StructuralModelAnalysisBridge.GetFrameLoadDValue3(e, j) * LoadScaleFactor,
                                    StructuralModelAnalysisBridge.GetFrameLoadDValue4(e, j) * LoadScaleFactor,
                                    StructuralModelAnalysisBridge.GetFrameLoadDDistance1(e, j),
                                    StructuralModelAnalysisBridge.GetFrameLoadDDistance2(e, j),
                                    StructuralModelAnalysisBridge.GetFrameLoadDDistance3(e, j),
                                    StructuralModelAnalysisBridge.GetFrameLoadDDistance4(e, j));
                            }
                        }
                        for (int j = 1; j <= NumberPLoads; j++) {
                            if (StructuralModelAnalysisBridge.GetFrameLoadPPattern(e, j) == i) {
                                // Point loads are appended in the same way: the value is scaled
                                // and the distance is kept.
                                int NconLP = StructuralModelAnalysisBridge.GetFrameLoadPNumber(e) + 1;
                                StructuralModelAnalysisBridge.SetFramePointLoad(
                                    e,
                                    NconLP,
                                    p,
                                    StructuralModelAnalysisBridge.GetFrameLoadPType(e, j),
                                    StructuralModelAnalysisBridge.GetFrameLoadPDirection(e, j),
                                    StructuralModelAnalysisBridge.GetFrameLoadPStyle(e, j),
                                    StructuralModelAnalysisBridge.GetFrameLoadPValue(e, j) * LoadScaleFactor,
                                    StructuralModelAnalysisBridge.GetFrameLoadPDistance(e, j));
                            }
                        }
                        // Commits the frame after all of its appended loads are in place.
                        StructuralModelMutationService.CommitFrame(e);
                    }
                    // Member self-weight, only when the source pattern carries self-weight.
                    if (Core.Model.LoadsStoreAccess.EnsureLoadPattern(i + 1).SelfWeight != 0) {
                        for (int ts = 1; ts <= StructuralModelAnalysisBridge.GetFrameCount(); ts++) {
                            int sec = StructuralModelAnalysisBridge.GetFrameSection(ts);
                            // Section area times the frame's area modifier. It becomes 0 if the
                            // section cannot be found.
                            double fArea = (SectionStoreAccess.TryGetSection(sec, out var ssr) && ssr != null ? ssr.A : 0.0) * StructuralModelAnalysisBridge.GetFrameModifiersArea(ts);
                            // Weight per volume of the section's material times the weight
                            // modifier. It becomes 0 if the section or the material is missing.
                            double fWperV = (MaterialStoreAccess.TryGetMaterial(SectionStoreAccess.TryGetSection(sec, out var ssr2) && ssr2 != null ? ssr2.Material : 0, out var madr) && madr != null ? madr.WperV : 0.0) * StructuralModelAnalysisBridge.GetFrameModifiersWeight(ts);
                            // For example, A=0.01, WperV=78.5, TcProbeRatio=1 and factor 1.5 give
                            // 1.1775. Non-positive results add no load.
                            double spowD = fArea * fWperV * TcProbeRatio * LoadScaleFactor;
                            if (spowD > 0) {
                                int NconLDsw = StructuralModelAnalysisBridge.GetFrameLoadDNumber(ts) + 1;
                                StructuralModelAnalysisBridge.SetFrameDistributedLoad(ts, NconLDsw, p, 1, 5, 0, spowD, 0, 0, 0, 0, 1.0, 0, 0, 0);
                                StructuralModelMutationService.CommitFrame(ts);
                            }
                        }
                    }
                }
                } // end Found (Pdelta.Do==2 named match)
            }
        }
        // ================= P-Delta solution =================
        // Copies the scratch pattern's member loads into the solver arrays, adds the member
        // self-weight, solves the gravity case, iterates the axial forces to convergence and
        // finally recomputes the results with the converged stiffness.
        public void PDeltaAnalys() {
            // Clears the rigid-link arm force accumulator so that it starts empty for this
            // analysis.
            pdRLArmP=null; // per-attempt rigid-link arm-P accumulator (reset before attempts)
            // Per-joint buffer with six components per joint, reallocated on every run.
            PNode0 = new double[6, JointNumber];
            F.anallyselbl2.Text = "";
            BumpAnalysisProgress();
            F.anallyselbl1.Text = "P_Delta Analysis";
            System.Windows.Forms.Application.DoEvents();
            int p = PDeltaScratchPattern;
            // Runs only when MakePDeltaLoads marked the scratch pattern as existing.
            if (Core.Model.LoadsStoreAccess.EnsureLoadPattern(p + 1).Exists == 1) {
                // The solver load arrays are rebuilt with 100 slots per element. Index 0 is unused
                // because elements and loads are counted from 1.
                LoadDDistance1 = new double[ElementNumberALL + 1, 100];
                LoadDDistance2 = new double[ElementNumberALL + 1, 100];
                LoadDDistance3 = new double[ElementNumberALL + 1, 100];
                LoadDDistance4 = new double[ElementNumberALL + 1, 100];
                LoadDValue1 = new double[ElementNumberALL + 1, 100];
                LoadDValue2 = new double[ElementNumberALL + 1, 100];
                LoadDValue3 = new double[ElementNumberALL + 1, 100];
                LoadDValue4 = new double[ElementNumberALL + 1, 100];
                LoadDUniform = new double[ElementNumberALL + 1, 100];
                LoadDDirection = new int[ElementNumberALL + 1, 100];
                LoadDType = new int[ElementNumberALL + 1, 100];
                LoadDNumber = new int[ElementNumberALL + 1];
                LoadPDistance = new double[ElementNumberALL + 1, 100];
                LoadPValue = new double[ElementNumberALL + 1, 100];
                LoadPDirection = new int[ElementNumberALL + 1, 100];
                LoadPType = new int[ElementNumberALL + 1, 100];
                LoadPNumber = new int[ElementNumberALL + 1];
                for (int u = 1; u <= ElementNumberALL; u++) {
                    // Rows 0, 1 and 2 of the element's 3x3 transform, used below to project global
                    // loads onto the local axes.
                    double lambdaXi = TLineElement[u - 1, 0, 0], lambdaYi = TLineElement[u - 1, 0, 1], lambdaZi = TLineElement[u - 1, 0, 2];
                    double lambdaXj = TLineElement[u - 1, 1, 0], lambdaYj = TLineElement[u - 1, 1, 1], lambdaZj = TLineElement[u - 1, 1, 2];
                    double lambdaXk = TLineElement[u - 1, 2, 0], lambdaYk = TLineElement[u - 1, 2, 1], lambdaZk = TLineElement[u - 1, 2, 2];
                    int h = 0;
                    for (int u2 = 1; u2 <= FrameElement[u].LoadDNumber; u2++) {
                        // PDeltaSourceFactor weights the load by its pattern. A zero factor skips
                        // the load, so h counts only the loads that are kept.
                        double psrc = PDeltaSourceFactor(FrameElement[u].LoadDPattern[u2]);
                        if (psrc == 0) continue;
                        h++;
                        // Distances and pre-scaled values are converted to the solver's convention
                        // in the same slot h.
                        FrameLoadConvention.MapDistributedToSolver(
                            FrameElement[u].LoadDDistance1[u2], FrameElement[u].LoadDDistance2[u2], FrameElement[u].LoadDDistance3[u2], FrameElement[u].LoadDDistance4[u2],
                            FrameElement[u].LoadDValue1[u2] * psrc, FrameElement[u].LoadDValue2[u2] * psrc, FrameElement[u].LoadDValue3[u2] * psrc, FrameElement[u].LoadDValue4[u2] * psrc,
                            out LoadDDistance1[u, h], out LoadDDistance2[u, h], out LoadDDistance3[u, h], out LoadDDistance4[u, h],
                            out LoadDValue1[u, h], out LoadDValue2[u, h], out LoadDValue3[u, h], out LoadDValue4[u, h]);
                        LoadDUniform[u, h] = FrameElement[u].LoadDUniform[u2] * psrc;
                        // Logs only nonzero uniform loads and only for the first two elements.
                        if (System.Math.Abs(LoadDUniform[u, h]) > 1e-9 && u <= 2)
                            DiagLog(string.Format(CultureInfo.InvariantCulture, "FrameUDL[{0}] pattern={1} Uniform={2:G6} N/m Dir={3}", u, p, LoadDUniform[u, h], FrameElement[u].LoadDDirection[u2]));
                        // Projects the load with row 0 of the transform. This may rewrite the
                        // uniform value and the four values, and it sets the solver direction.
                        FrameLoadDirections.ApplyDistributedProjection(
                            FrameElement[u].LoadDDirection[u2],
                            lambdaXi, lambdaYi, lambdaZi,
                            ref LoadDUniform[u, h], ref LoadDValue1[u, h], ref LoadDValue2[u, h], ref LoadDValue3[u, h], ref LoadDValue4[u, h],
                            out LoadDDirection[u, h]);
                        LoadDType[u, h] = FrameElement[u].LoadDType[u2];
                    }
                    LoadDNumber[u] = h;
                    double[] Forcelocal = new double[4];
                    int g = 0;
                    for (int u2 = 1; u2 <= FrameElement[u].LoadPNumber; u2++) {
                        double psrc = PDeltaSourceFactor(FrameElement[u].LoadPPattern[u2]);
                        if (psrc == 0) continue;
                        double q = FrameElement[u].LoadPValue[u2] * psrc;
                        double d = FrameLoadConvention.StoreToSolverDistance(FrameElement[u].LoadPDistance[u2]);
                        // After conversion, values below 3 are local directions and are stored as
                        // they are. Values 3, 4 and 5 are global X, Y and Z and are split below.
                        int s = FrameLoadDirections.ToAnalysisDirection(FrameElement[u].LoadPDirection[u2]);
                        int readtype = FrameElement[u].LoadPType[u2];
                        if (s < 3) {
                            g++;
                            LoadPValue[u, g] = q;
                            LoadPDistance[u, g] = d;
                            LoadPDirection[u, g] = s;
                            LoadPType[u, g] = readtype;
                        } else {
                            // A global load is split into three local components using the
                            // matching column of the transform, and the Z case is negated. For
                            // example, q=10 along Y with lambdaYi=0, lambdaYj=1 and lambdaYk=0
                            // gives a single local load of 10 in direction 1.
                            if (s == 3) { Forcelocal[1] = q * lambdaXi; Forcelocal[2] = q * lambdaXj; Forcelocal[3] = q * lambdaXk; }
                            if (s == 4) { Forcelocal[1] = q * lambdaYi; Forcelocal[2] = q * lambdaYj; Forcelocal[3] = q * lambdaYk; }
                            if (s == 5) { Forcelocal[1] = -q * lambdaZi; Forcelocal[2] = -q * lambdaZj; Forcelocal[3] = -q * lambdaZk; }
                            for (int l = 1; l <= 3; l++) {
                                // Zero components take no slot, so g counts only nonzero local
                                // loads.
                                if (Forcelocal[l] != 0) {
                                    g++;
                                    LoadPValue[u, g] = Forcelocal[l];
                                    LoadPDistance[u, g] = d;
                                    LoadPDirection[u, g] = l - 1;
                                    LoadPType[u, g] = readtype;
                                }
                            }
                        }
                    }
                    LoadPNumber[u] = g;
                    // Temperature loads of the source patterns as equivalent point loads.
                    AppendFrameTemperatureEquivalentPointLoads(u, pat => PDeltaSourceFactor(pat));
                }
                // Self-weight of the scratch pattern, taken from its source patterns.
                Core.Model.LoadsStoreAccess.EnsureLoadPattern(p + 1).SelfWeight = PDeltaSourceSelfWeight();
                int LoadNumberD1 = 0;
                double spow = 0;
                if (Core.Model.LoadsStoreAccess.EnsureLoadPattern(p + 1).SelfWeight != 0) {
                    for (int u = 1; u <= ElementNumberALL; u++) {
                        // Line weight of the element: area times weight per volume times
                        // TcProbeRatio times the self-weight factor.
                        spow = ElementA[u - 1] * ElementWperV[u - 1] * TcProbeRatio * Core.Model.LoadsStoreAccess.EnsureLoadPattern(p + 1).SelfWeight;
                        DiagLog(string.Format(CultureInfo.InvariantCulture, "FrameSW[{0}] pattern={1} A={2:G6} WperV={3:G6} pow={4:G6} N/m L={5:G6} SWOpt={6}", u, p, ElementA[u - 1], ElementWperV[u - 1], spow, ElementL[u - 1], ElementSelfWeightOption[u - 1]));
                        if (spow > 0) {
                            // Whole member length.
                            if (ElementSelfWeightOption[u - 1] == 1) {
                                // The self-weight is appended as a uniform load with direction 5
                                // over relative distances 0 to 1.
                                LoadNumberD1 = LoadDNumber[u] + 1; LoadDDirection[u, LoadNumberD1] = 5; LoadDType[u, LoadNumberD1] = 1; LoadDNumber[u] = LoadNumberD1; //KDirection 5
                                LoadDDistance4[u, LoadNumberD1] = 1; LoadDDistance3[u, LoadNumberD1] = 0;
                                LoadDDistance2[u, LoadNumberD1] = 0; LoadDDistance1[u, LoadNumberD1] = 0;
                                LoadDValue4[u, LoadNumberD1] = 0; LoadDValue3[u, LoadNumberD1] = 0;
                                LoadDValue2[u, LoadNumberD1] = 0; LoadDValue1[u, LoadNumberD1] = 0;
                                LoadDUniform[u, LoadNumberD1] = spow;
                            }
                            // Clear length between the end offsets.
                            if ((ElementSelfWeightOption[u - 1] == 0 || ElementSelfWeightOption[u - 1] == 2) && ElementRigidzonefactor[u - 1] == 0 && (!RigidLinkMode || !RLElem.ContainsKey(u))) {
                                // Under option 0 or 2, with no rigid zone factor and no rigid
                                // link, the load runs between the end offsets, given as fractions
                                // of L.
                                LoadNumberD1 = LoadDNumber[u] + 1; LoadDDirection[u, LoadNumberD1] = 5; LoadDType[u, LoadNumberD1] = 1; LoadDNumber[u] = LoadNumberD1;
                                // For example, L=6, offset I 0.3 and offset J 0.5 give a load from
                                // 0.05 to 0.9167, with value spow at both ends.
                                LoadDDistance4[u, LoadNumberD1] = (ElementL[u - 1] - ElementEndOffsetJ[u - 1]) / ElementL[u - 1];
                                LoadDDistance3[u, LoadNumberD1] = ElementEndOffsetI[u - 1] / ElementL[u - 1];
                                LoadDDistance2[u, LoadNumberD1] = LoadDDistance3[u, LoadNumberD1]; LoadDDistance1[u, LoadNumberD1] = LoadDDistance3[u, LoadNumberD1];
                                LoadDValue4[u, LoadNumberD1] = spow; LoadDValue3[u, LoadNumberD1] = spow;
                                LoadDValue2[u, LoadNumberD1] = 0; LoadDValue1[u, LoadNumberD1] = 0;
                                LoadDUniform[u, LoadNumberD1] = 0;
                            }
                            // Rigid-link member: between the arm ends.
                            if ((ElementSelfWeightOption[u - 1] == 0 || ElementSelfWeightOption[u - 1] == 2) && RigidLinkMode && RLElem.ContainsKey(u)) {
                                double[] arms = RLElem[u];
                                // Added only when the J-side arm position lies beyond the I-side
                                // one. Both positions are divided by L to give fractions.
                                if (arms[3] > arms[2]) {
                                    LoadNumberD1 = LoadDNumber[u] + 1; LoadDDirection[u, LoadNumberD1] = 5; LoadDType[u, LoadNumberD1] = 1; LoadDNumber[u] = LoadNumberD1;
                                    LoadDDistance4[u, LoadNumberD1] = arms[3] / ElementL[u - 1];
                                    LoadDDistance3[u, LoadNumberD1] = arms[2] / ElementL[u - 1];
                                    LoadDDistance2[u, LoadNumberD1] = LoadDDistance3[u, LoadNumberD1]; LoadDDistance1[u, LoadNumberD1] = LoadDDistance3[u, LoadNumberD1];
                                    LoadDValue4[u, LoadNumberD1] = spow; LoadDValue3[u, LoadNumberD1] = spow;
                                    LoadDValue2[u, LoadNumberD1] = 0; LoadDValue1[u, LoadNumberD1] = 0;
                                    LoadDUniform[u, LoadNumberD1] = 0;
                                }
                            }
                            // Rigid zone factor applied to the end offsets.
                            if ((ElementSelfWeightOption[u - 1] == 0 || ElementSelfWeightOption[u - 1] == 2) && ElementEndOffsetI[u - 1] <= 0 && ElementEndOffsetJ[u - 1] <= 0 && ElementRigidzonefactor[u - 1] != 0 && (!RigidLinkMode || !RLElem.ContainsKey(u))) {
                                // Applies only when both offsets are zero or negative, so the
                                // start fraction is -offsetI*(1-factor)/L. For example, L=6,
                                // offsets of -0.4 and factor 0.5 give a load from 0.0333 to
                                // 0.9667.
                                LoadNumberD1 = LoadDNumber[u] + 1; LoadDDirection[u, LoadNumberD1] = 5; LoadDType[u, LoadNumberD1] = 1; LoadDNumber[u] = LoadNumberD1;
                                LoadDDistance4[u, LoadNumberD1] = (ElementL[u - 1] + ElementEndOffsetJ[u - 1] * (1 - ElementRigidzonefactor[u - 1])) / ElementL[u - 1];
                                LoadDDistance3[u, LoadNumberD1] = -ElementEndOffsetI[u - 1] * (1 - ElementRigidzonefactor[u - 1]) / ElementL[u - 1];
                                LoadDDistance2[u, LoadNumberD1] = LoadDDistance3[u, LoadNumberD1]; LoadDDistance1[u, LoadNumberD1] = LoadDDistance3[u, LoadNumberD1];
                                LoadDValue4[u, LoadNumberD1] = spow; LoadDValue3[u, LoadNumberD1] = spow;
                                LoadDValue2[u, LoadNumberD1] = 0; LoadDValue1[u, LoadNumberD1] = 0;
                                LoadDUniform[u, LoadNumberD1] = 0;
                            }
                        }
                    }
                }
                // Order: assemble and factorise the elastic stiffness, solve the gravity case,
                // iterate the axial forces, then clear the scratch loads.
                StiffnessMatrixE();
                SolvingequationsDirect1();
                SolvePDeltaGravityCase(p);
                PDeltaConvergeSourceAxial(p);
                ClearPDeltaLoads();
            // The loop runs exactly once. It rebuilds the stiffness, forces and displacements with
            // the converged state and writes the P-Delta results.
            for (int hm = 1; hm <= 1; hm++) {
                StiffnessMatrixE();
                calculateelementNodalLocalforces();
                calculateforces();
                SolvingequationsDirect1();
                StiffnessMatrixP();
                calculateNodalGlobalDisplacementDirect();
                calculateelementNodalLocalforces();
                AnalysisResultsPDelta();
            }
                // Clears the stiffness scaling, so later axial-force reads are unscaled. The
                // pattern selection is reset to -1, which makes PatternResultsSlotOk false.
                TcStiffFactor = null;
                selectedLoadDPattern = -1;
            }
        }
        // Member axial force from the local end displacements: E*A*(u_j - u_i)/L.
        private double[] PDeltaAxialForces() {
            // The array is zero-based per element and stays all zeros when no local displacements
            // exist yet.
            double[] P = new double[ElementNumberALL];
            if (FrameDisplacementL == null) return P;
            for (int k = 0; k < ElementNumberALL && k < FrameDisplacementL.GetLength(0); k++) {
                double L = ElementL[k];
                // Columns 6 and 0 are the local end displacements used for u_j and u_i. For
                // example, E=200e9, A=0.01, a difference of -0.001 and L=5 give -4e5. Members with
                // L of 0 or less keep 0.
                if (L > 0) P[k] = ElementE[k] * ElementA[k] * (FrameDisplacementL[k, 6] - FrameDisplacementL[k, 0]) / L;
                // Each force is scaled by the element's stiffness factor when one is present.
                if (TcStiffFactor != null && k < TcStiffFactor.Length) P[k] *= TcStiffFactor[k];
            }
            return P;
        }
        private void PDeltaConvergeSourceAxial(int ii) {
            // Cable case: the P-Delta stiffness comes from the cables' own forces.
            if (CbJointSet() != null) {
                // The cable branch reports convergence with zero iterations and skips the
                // iteration loop, the final warning and the log.
                DiagLog("cable case: P-Delta from own forces");
                LastPDeltaIterations = 0;
                LastPDeltaResidual = 0;
                LastPDeltaConverged = true;
                LastPDeltaWarning = "";
                return;
            }
            // The tolerance falls back to 1e-4 when the setting is not positive.
            double tol = Pdelta.Tolerance > 0 ? Pdelta.Tolerance : 1e-4;
            // When TcPDeltaConverge returns true the local loop is skipped, but the warning and
            // log after it still run.
            if (!TcPDeltaConverge(ii, tol)) { // otherwise the P-Delta library drove this solve
                // Keep the elastic local stiffness before it is modified for geometric stiffness,
                // then iterate until max|dP|/max|P| falls within the tolerance (at most 10 passes).
                KLineElement_L0Elastic = null;
                EnsureElasticLocalStiffnessSnapshot();
                // P from the first gravity solve is the baseline. PDeltaEffect then adds geometric
                // terms based on it.
                double[] forceP = PDeltaAxialForces();
                PDeltaEffect();
                LastPDeltaIterations = 1; LastPDeltaResidual = 0; LastPDeltaConverged = false; LastPDeltaWarning = "";
                // The loop runs at most ten passes, numbered 2 to 11. The pass counter is only
                // advanced at the end of a pass, so the reported count never exceeds 10.
                for (int it = 2; it <= 11; it++) {
                    StiffnessMatrixE();
                    SolvingequationsDirect1();
                    // Ke+Kg is no longer positive definite once P exceeds the critical load.
                    if (!LastStiffnessFactorizationOk) {
                        LastPDeltaWarning = "P-Delta: the stiffness Ke+Kg is not positive definite - the P-Delta axial load exceeds the elastic critical (buckling) load of the structure (P > Pcr). P-Delta results are not valid; reduce the P-Delta load or stiffen the structure.";
                        break;
                    }
                    // re-solve the structure under the current gravity loads
                    SolvePDeltaGravityCase(ii);
                    double[] forceP1 = PDeltaAxialForces();
                    // convergence error = max|dP|/max|P| over the elements
                    double dIter = 0, dmax = 0;
                    // For example, an old P of [100, -50] and a new P of [101, -50.5] give a
                    // maximum change of 1 and a maximum force of 101. The residual is 0.0099,
                    // which is above 1e-4.
                    for (int k = 0; k < forceP.Length; k++) {
                        dIter = System.Math.Max(dIter, System.Math.Abs(forceP1[k] - forceP[k]));
                        dmax = System.Math.Max(dmax, System.Math.Abs(forceP1[k]));
                    }
                    // When every axial force is zero the residual is 0, which counts as converged.
                    LastPDeltaResidual = dmax > 0 ? dIter / dmax : 0;
                    if (LastPDeltaResidual <= tol) { LastPDeltaConverged = true; break; }
                    if (it > 10) {
                        break;
                    }
                    // restore the elastic stiffness and re-evaluate the P-Delta terms at the updated P
                    RestoreElasticLocalStiffness();
                    pdRLArmP=null; PDeltaEffect();
                    forceP = forceP1;
                    LastPDeltaIterations = it;
                }
            }
            // The non-convergence message is set only when no other warning was already set.
            if (LastPDeltaWarning.Length == 0 && !LastPDeltaConverged)
                LastPDeltaWarning = "P-Delta: axial forces did not converge in " + 10 + " iterations (max|dP|/max|P| = " + LastPDeltaResidual.ToString("0.###E0") + " > tolerance " + tol.ToString("0.###E0") + "). The structure may be close to its buckling load.";
            DiagLog("PDELTA_ITER: passes=" + LastPDeltaIterations + " residual=" + LastPDeltaResidual.ToString("0.###E0") + " tol=" + tol.ToString("0.###E0") + " converged=" + LastPDeltaConverged);
            if (LastPDeltaWarning.Length > 0) {
                // In silent mode the warning goes to the log, otherwise it is shown in a message
                // box.
                if (IsSilentUi()) DiagLog("WARNING " + LastPDeltaWarning);
                else System.Windows.Forms.MessageBox.Show(LastPDeltaWarning, "P-Delta",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }
        // Solve the gravity-loaded structure with the P-Delta scratch pattern's loads,
        // then compute the element results. Shared by the first solve and each P-Delta iteration.
        private void SolvePDeltaGravityCase(int ii) {
            // The selected pattern tells the load and result routines which pattern to read and
            // write.
            selectedLoadDPattern = ii;
            // Prescribed displacements are prepared before the loads are assembled and are applied
            // to the right-hand side after the equivalent nodal loads.
            PreparePrescribedDisplacementsForSolve();
            JointLoad();
            FramepointLoad();
            FramedistributedLoad();
            StiffnessMatrixP();
            calcaluteglobalequivalentNodalLoadforgeneralsolution();
            ApplyPrescribedDisplacementToRhs();
            calculateNodalGlobalDisplacementDirect();
            calculateelementNodalLocalforces();
            AnalysisResultsPDelta();
        }
        /// <summary>
        /// True only when the results array exists and the selected pattern lies inside its second
        /// dimension, so the reset value -1 always fails.
        /// </summary>
        private bool PatternResultsSlotOk() { return ResultValue2 != null && selectedLoadDPattern >= 0 && selectedLoadDPattern < ResultValue2.GetLength(1); }
        // P-Delta geometric-stiffness denominator: L*Lclear for a member with rigid-link arms,
        // otherwise the given value.
        private double PDeltaTDen(int i, double Lclear, double L2) {
            // For a member with rigid-link arms the result is L*Lclear, for example 6*5=30.
            // Otherwise L2 is returned unchanged.
            double aI, aJ; if (RigidLinkMode && RLArms(i, out aI, out aJ)) return ElementL[i] * Lclear; else return L2;
        }
        // Accumulates the rigid-link arm axial force per member.
        private void PDeltaRLArmStore(int i, double pTension) {
            // Does nothing outside rigid-link mode.
            if (!RigidLinkMode) return;
            // A missing or too short array is replaced by a zeroed one, which discards the
            // previous sums.
            if (pdRLArmP == null || pdRLArmP.Length < ElementNumberALL) pdRLArmP = new double[ElementNumberALL];
            pdRLArmP[i] += pTension;
        }
        // Adds the arm axial force times the arm length to the end rotation diagonals.
        private void PDeltaRLArmKg(int k, double[,] KL, double aI, double aJ) {
            // Requires the arm-Kg option, an existing accumulator and a member index inside it.
            if (!(RigidLinkPDeltaArmKg && pdRLArmP != null) || !(k < pdRLArmP.Length)) return;
            double phg = pdRLArmP[k]; if (phg == 0) return;
            // For example, an arm force of 1000 with aI=0.3 adds 300 to diagonals 4 and 5. Only
            // arms longer than zero contribute.
            if (aI > 0) { KL[4, 4] += phg * aI; KL[5, 5] += phg * aI; }
            if (aJ > 0) { KL[10, 10] += phg * aJ; KL[11, 11] += phg * aJ; }
        }
        // Stores a station value of member k at slot sh (only during a P-Delta run).
        private void PDeltaStaX(int k, int sh, double x) {
            // Does nothing when P-Delta is off.
            if (Pdelta.Do == 0) return;
            if (pdStaXs == null || pdStaXs.Length < ElementNumberALL) pdStaXs = new double[ElementNumberALL][];
            double[] a = pdStaXs[k];
            if (a == null || a.Length <= sh) {
                // Grows the member's array to at least sh+1 slots, and at least 16, keeping the
                // old values. For example, sh=20 on a 16-slot array gives 21 slots.
                double[] nw = new double[System.Math.Max(sh + 1, 16)];
                if (a != null) System.Array.Copy(a, nw, a.Length);
                pdStaXs[k] = nw; a = nw;
            }
            a[sh] = x;
        }
        // Copy of the first n stored station values of member k in rigid-link mode, or null.
        private double[] PDeltaStaXFor(int k, int n) {
            // Returns null outside rigid-link mode, when nothing is stored for k, or when fewer
            // than n values are stored.
            if (!(RigidLinkMode && pdStaXs != null && k < pdStaXs.Length && pdStaXs[k] != null) || pdStaXs[k].Length < n) return null;
            double[] aXq = new double[n]; System.Array.Copy(pdStaXs[k], aXq, n); return aXq;
        }
        // Records per-member data for the P-Delta pass.
        private void PDeltaCollect(int k, int nsh, double length, double m22L, double m33L, double ijh, double lli, double llj) {
            // All seven arrays are reallocated together when they are missing or too short, which
            // drops any data collected before.
            int cap = ElementNumberALL + 2;
            if (pdSeen == null || pdSeen.Length < cap) { pdM22 = new double[cap]; pdM33 = new double[cap]; pdLen = new double[cap]; pdLL = new double[cap]; pdNsh = new int[cap]; pdKind = new int[cap]; pdSeen = new bool[cap]; }
            pdSeen[k] = true; pdNsh[k] = nsh; pdLen[k] = length; pdM22[k] = m22L; pdM33[k] = m33L;
            // Kind is 1 when ijh is 1 and only lli is nonzero, 2 when only llj is nonzero, and 0
            // otherwise.
            pdKind[k] = (ijh == 1 && lli != 0 && llj == 0) ? 1 : (ijh == 1 && llj != 0 && lli == 0) ? 2 : 0;
            // Keeps lli when it is nonzero, otherwise llj.
            pdLL[k] = lli != 0 ? lli : llj;
        }
    }
}
