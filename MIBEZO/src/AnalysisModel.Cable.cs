using System;
using System.Collections.Generic;
using DRADEREX.Analysis;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// One cable element of the Newton cable solve: cable ordinal (1-based position in
        /// CableStore.All()), end nodes (0-based analysis nodes, the column index of u and PNode),
        /// unstretched length, EA and the weight per length currently applied. WUnit is the full
        /// weight per length of the section; W is WUnit times the case's self-weight factor.
        /// </summary>
        private sealed class CbElement
        {
            public int Cable;
            public int NI;
            public int NJ;
            public double L0;
            public double EA;
            public double W;
            public double WUnit;
        }

        /// <summary>True when the model holds at least one cable record.</summary>
        private static bool CbAny()
        {
            try { return CableStore.Any(); }
            catch { return false; }
        }

        /// <summary>
        /// 1-based analysis joints at the ends of the model's cables, or null when the model has
        /// no cables. A cable end keeps its translations even when no frame reaches it.
        /// </summary>
        private HashSet<int> CbJointSet()
        {
            if (!CbAny()) return null;
            var set = new HashSet<int>();
            List<CableDef> all;
            try { all = CableStore.All(); }
            catch { return null; }
            foreach (var d in all)
            {
                foreach (int mj in new[] { d.JointI, d.JointJ })
                {
                    if (mj < 1) continue;
                    // Joints are matched by position (as the restraint pass does for shell
                    // joints) and through JointOrder once the workspace numbering exists.
                    int near = FindAnalysisJointNear(StructuralModelAnalysisBridge.GetX(mj),
                        StructuralModelAnalysisBridge.GetY(mj), StructuralModelAnalysisBridge.GetZ(mj), 0.01);
                    if (near > 0) set.Add(near);
                    int a = CbAnalysisJoint(mj);
                    if (a > 0) set.Add(a);
                }
            }
            return set;
        }

        /// <summary>Analysis joint (1-based) of a model joint, or 0 when it is not mapped.</summary>
        private int CbAnalysisJoint(int modelJoint)
        {
            if (JointOrder == null || modelJoint < 1 || modelJoint >= JointOrder.Length) return 0;
            int a = JointOrder[modelJoint];
            return (a >= 1 && a <= JointNumber) ? a : 0;
        }

        /// <summary>
        /// Builds the cable elements of this run from the cable records: one catenary element per
        /// cable between the analysis nodes of its two ends, with EA and weight from its section.
        /// Cables with a missing end, an unusable section or no length are skipped with a warning.
        /// </summary>
        private void CbSetup()
        {
            cbEls = null;
            cbNCable = 0;
            cbOn = false;
            cbInitDone = false;
            cbKe = null;
            cbKt = null;
            cbKtInit = null;
            cbLastG = null;
            cbUInit = null;
            cbHInit = null;
            cbCInit = null;
            cbMech0 = -1;
            cbWScale = 1.0;
            if (!CbAny()) return;
            List<CableDef> all;
            try { all = CableStore.All(); }
            catch (Exception ex) { CbWarn("CABLE: cable records could not be read (" + ex.Message + ")."); return; }
            cbNCable = all.Count;
            var els = new List<CbElement>();
            for (int c = 0; c < all.Count; c++)
            {
                CableDef d = all[c];
                int a = CbAnalysisJoint(d.JointI);
                int b = CbAnalysisJoint(d.JointJ);
                if (a < 1 || b < 1 || a == b)
                {
                    CbWarn("CABLE: cable " + (c + 1) + " has no valid end joints and is ignored.");
                    continue;
                }
                double ea, w;
                if (!CableStore.Props(d.Section, out ea, out w))
                {
                    CbWarn("CABLE: cable " + (c + 1) + " section '" + d.Section + "' has no usable EA / weight and is ignored.");
                    continue;
                }
                if (!(d.L0 > 0) || double.IsInfinity(d.L0))
                {
                    CbWarn("CABLE: cable " + (c + 1) + " has no unstretched length and is ignored.");
                    continue;
                }
                els.Add(new CbElement { Cable = c + 1, NI = a - 1, NJ = b - 1, L0 = d.L0, EA = ea, W = w, WUnit = w });
            }
            cbEls = els;
            cbOn = els.Count > 0;
            DiagLog("CABLE_SETUP cables=" + cbNCable + " elements=" + els.Count);
        }

        /// <summary>Records a cable warning with the cable results and in the diagnostics log.</summary>
        private static void CbWarn(string message)
        {
            CableResults.AddWarning(message);
            DiagLog(message);
        }

        /// <summary>Self-weight factor of one load pattern (0-based index).</summary>
        private static double CbPatternSelfWeight(int patternIndex0)
        {
            if (patternIndex0 < 0) return 0.0;
            return LoadsStoreAccess.EnsureLoadPattern(patternIndex0 + 1).SelfWeight;
        }

        /// <summary>
        /// Self-weight factor of a combination: each pattern's own self-weight factor times its
        /// combination coefficient, so gravity of every pattern is counted once.
        /// </summary>
        private static double CbComboSelfWeight(Dictionary<int, double> coef)
        {
            double s = 0.0;
            if (coef == null) return s;
            foreach (var kv in coef) s += kv.Value * CbPatternSelfWeight(kv.Key);
            return s;
        }

        /// <summary>Applies the case's self-weight factor to the weight of every cable element.</summary>
        private void CbApplyWeightScale(double scale)
        {
            if (cbEls == null) return;
            foreach (var ce in cbEls) ce.W = ce.WUnit * scale;
        }

        /// <summary>Deformed position of a node: its coordinates plus the translations in u.</summary>
        private double[] CbX(int node, double[,] u)
        {
            return new double[] { NodeX[node] + u[0, node], NodeY[node] + u[1, node], NodeZ[node] + u[2, node] };
        }

        /// <summary>
        /// Euclidean norm of a nodal vector [6, JointNumber] over the free equations only: each
        /// component is gathered onto the equations its DOF maps to (diaphragm masters included),
        /// so restrained DOFs, where the frames' reactions balance the cable forces, do not count.
        /// </summary>
        private double CbNorm(double[,] x)
        {
            if (x == null || NEq <= 0) return 0.0;
            var r = new double[NEq + 1];
            int nj = Math.Min(JointNumber, x.GetLength(1));
            int nd = Math.Min(6, x.GetLength(0));
            for (int j = 0; j < nj; j++)
                for (int d = 0; d < nd; d++)
                {
                    double v = x[d, j];
                    if (v == 0.0) continue;
                    foreach (var t in NodeDofTerms(j, d))
                        if (t.Key > 0 && t.Key <= NEq) r[t.Key] += t.Value * v;
                }
            double s = 0.0;
            for (int i = 1; i <= NEq; i++) s += r[i] * r[i];
            return Math.Sqrt(s);
        }

        /// <summary>
        /// Evaluates every cable element at displacement u: R receives the forces the cables put
        /// on their end nodes (translations only), kt[e] the 6x6 tangent of element e in global
        /// axes (I xyz, J xyz), st/ti/tj the state and end tensions. The warm-start caches are
        /// updated in place. False when any element fails to converge or gives a non-finite
        /// result.
        /// </summary>
        private bool CbEval(double[,] u, CableCache[] caches, out double[,] R, out double[][,] kt,
            out CableState[] st, out double[] ti, out double[] tj)
        {
            int n = cbEls == null ? 0 : cbEls.Count;
            R = new double[6, JointNumber];
            kt = new double[n][,];
            st = new CableState[n];
            ti = new double[n];
            tj = new double[n];
            bool ok = true;
            for (int e = 0; e < n; e++)
            {
                CbElement q = cbEls[e];
                double[] xi = CbX(q.NI, u), xj = CbX(q.NJ, u);
                var fJ = new double[3];
                var k6 = new double[6, 6];
                double tI, tJ; CableState s;
                bool conv;
                try { conv = CatenaryCable.Evaluate(xi, xj, q.L0, q.EA, q.W, fJ, k6, out tI, out tJ, out s, ref caches[e]); }
                catch (Exception ex) { DiagLog("CABLE_EVAL cable " + q.Cable + " " + ex.Message); return false; }
                if (!conv || double.IsNaN(tI) || double.IsNaN(tJ) || double.IsInfinity(tI) || double.IsInfinity(tJ)) ok = false;
                kt[e] = k6; st[e] = s; ti[e] = tI; tj[e] = tJ;
                // End I carries the reaction of end J plus the cable's own weight w*L0.
                for (int d = 0; d < 3; d++)
                {
                    double fi = -fJ[d] - (d == 2 ? q.W * q.L0 : 0.0);
                    R[d, q.NJ] += fJ[d];
                    R[d, q.NI] += fi;
                }
            }
            return ok;
        }

        /// <summary>
        /// y += scale * Kc * x, where Kc is the assembled cable tangent kt acting on the
        /// translations of each element's end nodes.
        /// </summary>
        private void CbKcU(double[][,] kt, double[,] x, double[,] y, double scale)
        {
            if (kt == null || cbEls == null) return;
            int n = Math.Min(kt.Length, cbEls.Count);
            var xe = new double[6];
            for (int e = 0; e < n; e++)
            {
                double[,] k6 = kt[e];
                if (k6 == null) continue;
                CbElement q = cbEls[e];
                for (int d = 0; d < 3; d++) { xe[d] = x[d, q.NI]; xe[d + 3] = x[d, q.NJ]; }
                for (int r = 0; r < 6; r++)
                {
                    double s = 0.0;
                    for (int c = 0; c < 6; c++) s += k6[r, c] * xe[c];
                    if (r < 3) y[r, q.NI] += scale * s;
                    else y[r - 3, q.NJ] += scale * s;
                }
            }
        }

        /// <summary>
        /// Adds the current cable tangent (cbKt) to the reduced stiffness while a cable solve
        /// asks for it (cbUseKt). Each element couples the translations of its two end nodes.
        /// </summary>
        private void AssembleCableStiffness(ReducedStiffnessAccumulator acc)
        {
            if (!cbUseKt || cbKt == null || cbEls == null || acc == null) return;
            int n = Math.Min(cbKt.Length, cbEls.Count);
            for (int e = 0; e < n; e++)
            {
                double[,] k6 = cbKt[e];
                if (k6 == null) continue;
                CbElement q = cbEls[e];
                if (q.NI < 0 || q.NJ < 0 || q.NI >= JointNumber || q.NJ >= JointNumber) continue;
                var terms = new KeyValuePair<int, double>[6][];
                for (int d = 0; d < 3; d++)
                {
                    terms[d] = NodeDofTerms(q.NI, d);
                    terms[d + 3] = NodeDofTerms(q.NJ, d);
                }
                ScatterElement(acc, terms, (a, b) => k6[a, b]);
            }
        }
    }
}
