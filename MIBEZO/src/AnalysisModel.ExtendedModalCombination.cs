/*
 * Combines per-mode response-spectrum results into one peak per quantity and direction, and builds
 * the modal correlation (rho) and rigid (alpha) tables that combination reads.
 * ModalCombinationExtended prepares the shared modal state once (guarded by _rsRhoReady), then
 * passes each joint, frame and story quantity through RsCombineQuantity, which merges a periodic
 * part (RsPeriodic, using _rsRho, _rsPerScale, _rsNoCross and _rsUseAbs) with a rigid part
 * (RsRigidSum, using _rsAlpha). ApplyCqc3BeforeSrss can then fold two proportional horizontal
 * directions and the vertical one into a single peak, taking cross terms from per-direction
 * snapshots held in _rsSnap. The last helpers map a node degree of freedom to equation terms,
 * routing diaphragm-constrained dofs through the diaphragm's center node.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;
using ETABSv1;
using MIBEZO.Core;
using MIBEZO.Core.Model;
using MIBEZO.Classes;
using MIBEZO.Analysis;
using MIBEZO.Properties;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        // Frequency helpers (Hz and circular frequency) used by the rho builders.
        private double ModeHz(int modalNo, int mode)
        {
            // A static-correction mode gets a fixed 1e6 Hz, so any rigid-band or spacing test
            // treats it as far above every real mode.
            if (ModeIsStaticCorrection(modalNo, mode)) return 1.0e6;
            // Stored frequency in Hz is preferred; a value not above CbPdTol, or an index outside
            // the table, falls through to the circular-frequency table.
            if (Modals.FHertz != null && modalNo >= 0 && modalNo < Modals.FHertz.GetLength(0)
                && mode >= 0 && mode < Modals.FHertz.GetLength(1))
            {
                double f = Modals.FHertz[modalNo, mode];
                if (f > CbPdTol) return f;
            }
            if (Modals.Womega != null && modalNo >= 0 && modalNo < Modals.Womega.GetLength(0)
                && mode >= 0 && mode < Modals.Womega.GetLength(1))
            {
                double w = Modals.Womega[modalNo, mode];
                // Converts rad/s to Hz, e.g. Womega = 31.416 gives 5.0 Hz; 0 is returned when
                // neither table gives a usable value.
                if (w > 1e-20) return w / (2.0 * Math.PI);
            }
            return 0.0;
        }
        private double ModeOmega(int modalNo, int mode)
        {
            // Womega is read first, so a static-correction mode with a stored omega keeps it; only
            // without one does it get 0 instead of the 1e6 Hz from ModeHz.
            if (Modals.Womega != null && modalNo >= 0 && modalNo < Modals.Womega.GetLength(0)
                && mode >= 0 && mode < Modals.Womega.GetLength(1))
            {
                double w = Modals.Womega[modalNo, mode];
                if (w > 1e-20) return w;
            }
            if (ModeIsStaticCorrection(modalNo, mode)) return 0.0;
            // Fallback builds omega from ModeHz, e.g. 5 Hz gives 31.416 rad/s.
            double f = ModeHz(modalNo, mode);
            return (f > CbPdTol) ? (2.0 * Math.PI * f) : 0.0;
        }
        private double[] BuildRigidAlpha(int modalNo, int modeNo)
        {
            // One alpha per mode, in the range 0 to 1; the all-zero array returned on a bad band
            // makes the rigid part vanish.
            double[] alpha = new double[modeNo];
            StructuralLoadCase lc = LoadsStoreAccess.EnsureLoadCase(_rsCase);
            double f1 = lc.RsRigidF1, f2 = lc.RsRigidF2;
            // The band needs 0 < f1 < f2; the negated comparisons also reject NaN limits.
            if (!(f2 > f1) || !(f1 > 0.0)) return alpha;
            double lnRange = Math.Log(f2 / f1);
            if (!(lnRange > 0.0)) return alpha;
            for (int m = 0; m < modeNo; m++)
            {
                // Static-correction modes are treated as fully rigid.
                if (ModeIsStaticCorrection(modalNo, m)) { alpha[m] = 1.0; continue; }
                double fHz = ModeHz(modalNo, m);
                if (double.IsInfinity(fHz) || fHz >= f2) { alpha[m] = 1.0; continue; }
                if (fHz <= f1) { alpha[m] = 0.0; continue; }
                // Log interpolation across the band, e.g. f1 = 2, f2 = 32, fHz = 8 gives ln 4 / ln
                // 16 = 0.5.
                alpha[m] = Math.Log(fHz / f1) / lnRange;
            }
            return alpha;
        }

        private double[,] BuildGmcRho(int modalNo, int modeNo, double damping, double[] alpha)
        {
            // Builds the combined rho from the CQC table: the rigid fractions are fully correlated
            // and the periodic fractions keep the CQC correlation.
            double[,] cqc = BuildCqcRho(modalNo, modeNo, damping);
            double[,] rho = new double[modeNo, modeNo];
            for (int m = 0; m < modeNo; m++)
            {
                double aa = AlphaAt(alpha, m);
                for (int n = 0; n < modeNo; n++)
                {
                    double ab = AlphaAt(alpha, n);
                    // The periodic weight is sqrt((1-a_m^2)(1-a_n^2)); Max guards against rounding
                    // below zero, e.g. a_m = 0.5, a_n = 0 gives 0.866, so rho = 0.866 * cqc.
                    double grp = Math.Sqrt(Math.Max(0.0, (1.0 - aa * aa) * (1.0 - ab * ab)));
                    rho[m, n] = aa * ab + grp * cqc[m, n];
                }
            }
            return rho;
        }
        private static double AlphaAt(double[] alpha, int i)
        {
            // A missing table or index reads as 0 (fully periodic), and values are clamped to 0..1
            // so the square root in BuildGmcRho stays real.
            if (alpha == null || i < 0 || i >= alpha.Length) return 0.0;
            double a = alpha[i];
            if (a < 0.0) return 0.0; else if (a > 1.0) return 1.0; else return a;
        }
        private double[,] BuildNrcRho(int modalNo, int modeNo)
        {
            // Builds a symmetric 0/1 correlation: two modes count as fully correlated when their
            // frequencies are within 10 percent of the lower one.
            double[,] rho = new double[modeNo, modeNo];
            double[] hz = new double[modeNo];
            for (int m = 0; m < modeNo; m++) hz[m] = ModeHz(modalNo, m);
            for (int m = 0; m < modeNo; m++)
            {
                rho[m, m] = 1.0;
                for (int n = m + 1; n < modeNo; n++)
                {
                    double denom = Math.Min(hz[m], hz[n]);
                    // E.g. 1.00 Hz and 1.09 Hz: 0.09 <= 0.1 + 1e-9 gives 1; 1.00 Hz and 1.20 Hz
                    // gives 0; the 1e-9 keeps two zero frequencies correlated.
                    double v = (Math.Abs(hz[m] - hz[n]) <= 0.1 * denom + 1e-9) ? 1.0 : 0.0;
                    rho[m, n] = v;
                    rho[n, m] = v;
                }
            }
            return rho;
        }
        /// <summary>
        /// Double-sum closely spaced mode correlation:
        ///   zeta_e(w)  = (zeta*w + 2/Td) / w            (only when Td > 0)
        ///   wd(w)      = w * sqrt(1-zeta^2)
        ///   rho_mn     = 1 / (1 + [(wd_m - wd_n) / (zeta_e_m*w_m + zeta_e_n*w_n)]^2)
        /// and 1 when the two damped frequencies are equal. A damping above 1 is
        /// read as a percentage.
        /// </summary>
        private double[,] BuildDoubleSumRho(int modalNo, int modeNo, double damping, double td)
        {
            double zeta = damping;
            // E.g. 5 becomes 0.05; the result is then held in 0..0.99 so sqrt(1 - zeta^2) stays
            // positive.
            if (zeta > 1.0) zeta /= 100.0;
            if (zeta < 0.0) zeta = 0.0;
            if (zeta > 0.99) zeta = 0.99;
            double dampFactor = Math.Sqrt(Math.Max(0.0, 1.0 - zeta * zeta));
            double[] omega = new double[modeNo];
            double[] omegaD = new double[modeNo];
            double[] zetaE = new double[modeNo];
            for (int m = 0; m < modeNo; m++)
            {
                omega[m] = ModeOmega(modalNo, m);
                omegaD[m] = omega[m] * dampFactor;
                zetaE[m] = zeta;
                // With Td > 0 each mode gets its own effective damping, e.g. zeta = 0.05, Td = 10,
                // omega = 10 gives 0.05 + 2/100 = 0.07.
                if (td > 0.0 && omega[m] > 1e-20) zetaE[m] = zeta + 2.0 / (td * omega[m]);
            }
            double[,] rho = new double[modeNo, modeNo];
            for (int m = 0; m < modeNo; m++)
            {
                rho[m, m] = 1.0;
                for (int n = m + 1; n < modeNo; n++)
                {
                    double diff = omegaD[m] - omegaD[n];
                    double sum = zetaE[m] * omega[m] + zetaE[n] * omega[n];
                    // The equality test is scaled by the damped frequencies so it is relative,
                    // with the added 1 keeping it absolute near zero.
                    double scale = 1.0 + Math.Abs(omegaD[m]) + Math.Abs(omegaD[n]);
                    double v;
                    if (Math.Abs(diff) <= CbPdTol * scale) v = 1.0;
                    else if (Math.Abs(sum) <= 1e-20) v = 0.0;
                    else
                    {
                        // E.g. omega 10 and 12, zeta 0.05, Td = 0: omegaD 9.9875 and 11.985, diff
                        // -1.9975, sum 1.1, u = -1.816, rho = 1/(1 + 3.298) = 0.233.
                        double u = diff / sum;
                        v = 1.0 / (1.0 + u * u);
                    }
                    rho[m, n] = v;
                    rho[n, m] = v;
                }
            }
            return rho;
        }

        private double Sp(int m)
        {
            // Per-mode scale; without a table, or for a mode beyond it, each mode is weighted 1.
            if (_rsPerScale == null || m < 0 || m >= _rsPerScale.Length) return 1.0;
            return _rsPerScale[m];
        }

        /// <summary>
        /// Combines the periodic part of a modal response with the rho held in
        /// <c>_rsRho</c> (SRSS when none is held). The mode's response is supplied
        /// as a function of the mode index, so the same code folds forces, story
        /// results, displacements and rotations.
        /// </summary>
        private double RsPeriodic(Func<int, double> raw)
        {
            // Every combination reads _rsModeNo modes, so raw must be valid for indices 0 to
            // _rsModeNo - 1.
            int ModeCount = _rsModeNo;
            if (ModeCount <= 0) return 0.0;
            if (_rsNoCross)
            {
                // Cross-modal correlation disabled: sum the absolute modal contributions.
                double absSum = 0.0;
                // E.g. responses 3 and -4 with unit scales give 7.
                for (int m = 0; m < ModeCount; m++) absSum += Math.Abs(raw(m)) * Sp(m);
                return absSum;
            }
            // With no rho held, the absolute values combine by the same SRSS as the signed ones.
            if (_rsUseAbs && _rsRho != null)
                return CqcCombine(_rsRho, ModeCount, m => Math.Abs(raw(m)) * Sp(m));
            else
            {
                if (_rsRho == null)
                {
                    // SRSS when no rho is held, e.g. 3 and -4 give 5.
                    double sumsq = 0.0;
                    for (int m = 0; m < ModeCount; m++)
                    {
                        double v = raw(m) * Sp(m);
                        sumsq += v * v;
                    }
                    return sumsq > 0.0 ? Math.Sqrt(sumsq) : 0.0;
                }
                return CqcCombine(_rsRho, ModeCount, m => raw(m) * Sp(m));
            }
        }
        /// <summary>
        /// Rigid part: the sum over every mode of its alpha factor multiplied by
        /// that mode's response. Zero when no alpha table was built.
        /// </summary>
        private double RsRigidSum(Func<int, double> raw)
        {
            // Rigid parts keep their sign and add linearly, since alpha-weighted responses are in
            // phase.
            if (_rsAlpha == null) return 0.0;
            double sum = 0.0;
            int n = _rsModeNo;
            // The sum stops at the shorter of the mode count and the alpha table.
            if (_rsAlpha.Length < n) n = _rsAlpha.Length;
            for (int m = 0; m < n; m++) sum += raw(m) * _rsAlpha[m];
            return sum;
        }
        /// <summary>
        /// Merges the periodic and the rigid part: <c>|P| + |R|</c> when the load
        /// case asks for it (RsPeriodicRigid == 1), otherwise <c>sqrt(P^2 + R^2)</c>.
        /// </summary>
        private double RsMergeParts(double periodic, double rigid)
        {
            // No alpha table: the periodic part is returned unchanged.
            if (_rsAlpha == null) return periodic;
            int mode = 0;
            // The _rsCase >= 1 guard keeps case 0 or below from being looked up; such cases use
            // the square-root merge.
            if (_rsCase >= 1 && LoadsStoreAccess.EnsureLoadCase(_rsCase).RsPeriodicRigid == 1) mode = 1;
            // E.g. periodic 3 and rigid 4 give 7 here and 5 on the square-root path.
            if (mode == 1) return Math.Abs(periodic) + Math.Abs(rigid);
            double sumsq = periodic * periodic + rigid * rigid;
            return sumsq > 0.0 ? Math.Sqrt(sumsq) : 0.0;
        }
        /// <summary>
        /// The combined periodic part of the mode responses <paramref name="raw"/>(mode)
        /// merged with their rigid part.
        /// </summary>
        private double RsCombineQuantity(Func<int, double> raw)
        {
            return RsMergeParts(RsPeriodic(raw), RsRigidSum(raw));
        }
        private void ModalCombinationExtended(int modalNo, int modeNo, int selectedDof, double damping, int method)
        {
            // Writes nothing when there are no modes.
            if (modeNo <= 0) return;
            // The flag is set before the preparation, so only the first call while it is clear
            // builds rho, alpha and scales; later calls reuse them.
            if (!_rsRhoReady) { _rsRhoReady = true; PrepareRsModalState(modalNo, modeNo, method, damping); }
            int nJ = StructuralModelAnalysisBridge.GetJointCount();
            int nF = StructuralModelAnalysisBridge.GetFrameCount();
            int nS = StructuralModelAnalysisBridge.GetStoryNumbers();

            // Joint results
            for (int j = 0; j < nJ; j++)
            {
                // Each lambda captures a per-iteration copy of the loop index, so the index it
                // reads is fixed to this entity.
                int jj = j;
                if (JDD != null && JDDdir != null)
                {
                    // Each quantity is written only into the selectedDof column of its direction
                    // array; the two JDD components are combined separately.
                    JDDdir[j, selectedDof, 0] = RsCombineQuantity(m => JDD[jj, m, 0]);
                    JDDdir[j, selectedDof, 1] = RsCombineQuantity(m => JDD[jj, m, 1]);
                }
                // Six components per joint for the displacement and rotation results.
                for (int b = 0; b < 6; b++)
                {
                    int bb = b;
                    if (JD != null && JDdir != null) JDdir[j, selectedDof, b] = RsCombineQuantity(m => JD[jj, m, bb]);
                    if (JR != null && JRdir != null) JRdir[j, selectedDof, b] = RsCombineQuantity(m => JR[jj, m, bb]);
                }
            }

            // Frame results
            for (int f = 0; f < nF; f++)
            {
                int ff = f;
                int nP = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(f + 1);
                // Stations run 0 to nP inclusive, so nP + 1 values per frame; the bridge is
                // queried with the one-based frame number.
                for (int i = 0; i <= nP; i++)
                {
                    int pp = i;
                    if (FD1 != null && FD1dir != null) FD1dir[f, selectedDof, i] = RsCombineQuantity(m => FD1[ff, m, pp]);
                    if (FD2 != null && FD2dir != null) FD2dir[f, selectedDof, i] = RsCombineQuantity(m => FD2[ff, m, pp]);
                    if (FD3 != null && FD3dir != null) FD3dir[f, selectedDof, i] = RsCombineQuantity(m => FD3[ff, m, pp]);
                    if (FD4 != null && FD4dir != null) FD4dir[f, selectedDof, i] = RsCombineQuantity(m => FD4[ff, m, pp]);
                    if (FD5 != null && FD5dir != null) FD5dir[f, selectedDof, i] = RsCombineQuantity(m => FD5[ff, m, pp]);
                    if (FD6 != null && FD6dir != null) FD6dir[f, selectedDof, i] = RsCombineQuantity(m => FD6[ff, m, pp]);
                    if (FD7 != null && FD7dir != null) FD7dir[f, selectedDof, i] = RsCombineQuantity(m => FD7[ff, m, pp]);
                    if (FD8 != null && FD8dir != null) FD8dir[f, selectedDof, i] = RsCombineQuantity(m => FD8[ff, m, pp]);
                    if (FD9 != null && FD9dir != null) FD9dir[f, selectedDof, i] = RsCombineQuantity(m => FD9[ff, m, pp]);
                    if (FD7L != null && FD7Ldir != null) FD7Ldir[f, selectedDof, i] = RsCombineQuantity(m => FD7L[ff, m, pp]);
                    if (FD8L != null && FD8Ldir != null) FD8Ldir[f, selectedDof, i] = RsCombineQuantity(m => FD8L[ff, m, pp]);
                    if (FD9L != null && FD9Ldir != null) FD9Ldir[f, selectedDof, i] = RsCombineQuantity(m => FD9L[ff, m, pp]);
                }
            }

            // Story forces
            for (int s = 1; s <= nS; s++)
            {
                int ss = s;
                if (PStoryForcesT != null && PTdir != null) PTdir[s, selectedDof] = RsCombineQuantity(m => PStoryForcesT[m, ss]);
                if (VxStoryForcesT != null && VxTdir != null) VxTdir[s, selectedDof] = RsCombineQuantity(m => VxStoryForcesT[m, ss]);
                if (VyStoryForcesT != null && VyTdir != null) VyTdir[s, selectedDof] = RsCombineQuantity(m => VyStoryForcesT[m, ss]);
                if (TStoryForcesT != null && TTdir != null) TTdir[s, selectedDof] = RsCombineQuantity(m => TStoryForcesT[m, ss]);
                if (MxStoryForcesT != null && MxTdir != null) MxTdir[s, selectedDof] = RsCombineQuantity(m => MxStoryForcesT[m, ss]);
                if (MyStoryForcesT != null && MyTdir != null) MyTdir[s, selectedDof] = RsCombineQuantity(m => MyStoryForcesT[m, ss]);
                if (PStoryForcesB != null && PBdir != null) PBdir[s, selectedDof] = RsCombineQuantity(m => PStoryForcesB[m, ss]);
                if (VxStoryForcesB != null && VxBdir != null) VxBdir[s, selectedDof] = RsCombineQuantity(m => VxStoryForcesB[m, ss]);
                if (VyStoryForcesB != null && VyBdir != null) VyBdir[s, selectedDof] = RsCombineQuantity(m => VyStoryForcesB[m, ss]);
                if (TStoryForcesB != null && TBdir != null) TBdir[s, selectedDof] = RsCombineQuantity(m => TStoryForcesB[m, ss]);
                if (MxStoryForcesB != null && MxBdir != null) MxBdir[s, selectedDof] = RsCombineQuantity(m => MxStoryForcesB[m, ss]);
                if (MyStoryForcesB != null && MyBdir != null) MyBdir[s, selectedDof] = RsCombineQuantity(m => MyStoryForcesB[m, ss]);
            }
        }
        /// <summary>
        /// True when both dof are driven by the same spectrum with unequal scales.
        /// <paramref name="alpha"/> is the smaller scale over the larger;
        /// <paramref name="major"/> is the index of the dof whose spectrum
        /// carries the larger scale, so callers can swap the pair instead of
        /// computing alpha above one.
        /// </summary>
        private static bool TryProportionalSpectra(StructuralLoadCase lc, string dofA, string dofB,
                                                   out double alpha, out int major, out int minor)
        {
            // The out values are set before every early return, so callers always get alpha 1 and
            // the unswapped indices on failure.
            alpha = 1.0;
            major = RsDofIndex(dofA);
            minor = RsDofIndex(dofB);
            if (lc == null) return false;
            string sA = null, sB = null;
            double vA = 0.0, vB = 0.0;
            bool fA = false, fB = false;
            int n = lc.DofNo;
            // Scans the case's dof list; if a dof appears more than once, its last entry wins.
            for (int i = 0; i < n; i++)
            {
                string d = lc.DOF[i];
                if (d == dofA) { sA = lc.Spectrum[i]; vA = lc.Scale[i]; fA = true; }
                if (d == dofB) { sB = lc.Spectrum[i]; vB = lc.Scale[i]; fB = true; }
            }
            if (!fA || !fB) return false;
            if (string.IsNullOrWhiteSpace(sA) || string.IsNullOrWhiteSpace(sB)) return false;
            // Same curve only; different curves cannot be folded.
            if (!string.Equals(sA.Trim(), sB.Trim(), StringComparison.OrdinalIgnoreCase)) return false;
            double aA = Math.Abs(vA), aB = Math.Abs(vB);
            // Zero scales, and NaN through the negated tests, cannot form a ratio.
            if (!(aA > 0.0) || !(aB > 0.0)) return false;
            double big = Math.Max(aA, aB);
            // E.g. scales 10 and 3 give alpha 0.3, with the dof holding 10 as major.
            alpha = Math.Min(aA, aB) / big;
            // Ratios at or above 0.999999999 count as equal scales and are not folded.
            if (!(alpha < 0.999999999)) return false; // equal scales -> nothing to fold
            if (aA >= aB) { major = RsDofIndex(dofA); minor = RsDofIndex(dofB); }
            else          { major = RsDofIndex(dofB); minor = RsDofIndex(dofA); }
            return true;
        }
        private static int RsDofIndex(string dof)
        {
            // Maps U1..U3 to 0..2 and R1..R3 to 3..5; any other text gives -1, which Fold3 and
            // FoldStory treat as a reason to do nothing.
            if (dof == "U1") return 0; if (dof == "U2") return 1; if (dof == "U3") return 2;
            if (dof == "R1") return 3; if (dof == "R2") return 4; if (dof == "R3") return 5;
            return -1;
        }
        /// <summary>
        /// Folds the two horizontal directions of a proportional pair and the
        /// vertical direction into one peak:
        ///   (1+a*a)/2*(u^2+v^2) + (1-a*a)/2*sqrt((u^2-v^2)^2+4*c^2) + vert^2
        /// with u the major peak, v the minor peak over alpha and c the cross term
        /// over alpha.
        /// </summary>
        private static double Cqc3Value(double peakMajor, double peakMinor, double peakVert,
                                        double crossStored, double alpha)
        {
            // Alpha is kept at least CbPdTol because the minor peak and cross term are divided by
            // it.
            if (!(alpha > CbPdTol)) alpha = CbPdTol;
            double u = peakMajor;
            // Dividing by alpha rescales the minor-direction results back to the major spectrum's
            // level.
            double v = peakMinor / alpha;
            double c = crossStored / alpha;
            double u2 = u * u, v2 = v * v;
            double diff = u2 - v2;
            // The discriminant is never negative in exact math; the clamp below only guards
            // rounding.
            double root = diff * diff + 4.0 * c * c;
            if (root < 0.0) root = 0.0;
            // E.g. alpha 0.5, major 4, minor 1 (v = 2), no cross or vertical: 0.625*20 + 0.375*12
            // = 17, so the peak is 4.123.
            double horiz = 0.5 * (1.0 + alpha * alpha) * (u2 + v2)
                         + 0.5 * (1.0 - alpha * alpha) * Math.Sqrt(root);
            double val = horiz + peakVert * peakVert;
            if (val < 0.0) val = 0.0;
            return Math.Sqrt(val);
        }
        // Folds each proportional horizontal pair (U1/U2, then R1/R2) into one peak
        // with Cqc3Value; only for directional rule 0 and a valid load case.
        private void ApplyCqc3BeforeSrss()
        {
            // Only directional rule 0 and a case number of at least 1 take this path; otherwise
            // the direction columns are left as they are.
            if (_rsDirectional != 0 || _rsCase < 1) return;
            StructuralLoadCase lc = LoadsStoreAccess.EnsureLoadCase(_rsCase);
            double a; int major, minor;
            // The translation and rotation pairs are tested independently, so either, both or
            // neither may be folded.
            if (TryProportionalSpectra(lc, "U1", "U2", out a, out major, out minor))
                FoldDirectionGroup(0, 1, 2, major, minor, a);
            if (TryProportionalSpectra(lc, "R1", "R2", out a, out major, out minor))
                FoldDirectionGroup(3, 4, 5, major, minor, a);
        }
        private RsDirSnap RsSnap(int dir)
        {
            // Out-of-range directions or a missing snapshot table give null, which makes the cross
            // term zero.
            if (_rsSnap == null || dir < 0 || dir >= _rsSnap.Length) return null;
            return _rsSnap[dir];
        }
        private void FoldDirectionGroup(int d0, int d1, int d2, int major, int minor, double alpha)
        {
            // MS is the major direction's snapshot and mS the minor's; a null snapshot passes null
            // arrays down.
            RsDirSnap MS = RsSnap(major), mS = RsSnap(minor);
            int nJ = StructuralModelAnalysisBridge.GetJointCount();
            int nF = StructuralModelAnalysisBridge.GetFrameCount();
            // The d2 column is passed both as the vertical input and as a column to clear; the
            // result lands in d0 and d1 is cleared, e.g. U1/U2/U3 fold into U1.
            Fold3(JDdir, MS == null ? null : MS.JD, mS == null ? null : mS.JD, major, minor, d2, d0, d1, d2, nJ, 6, alpha);
            Fold3(JRdir, MS == null ? null : MS.JR, mS == null ? null : mS.JR, major, minor, d2, d0, d1, d2, nJ, 6, alpha);
            Fold3(JDDdir, MS == null ? null : MS.JDD, mS == null ? null : mS.JDD, major, minor, d2, d0, d1, d2, nJ, 2, alpha);
            // int.MaxValue lets every station present in the array's third dimension be folded;
            // joints cap at 6 components and JDD at 2.
            Fold3(FD1dir, MS == null ? null : MS.FD1, mS == null ? null : mS.FD1, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD2dir, MS == null ? null : MS.FD2, mS == null ? null : mS.FD2, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD3dir, MS == null ? null : MS.FD3, mS == null ? null : mS.FD3, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD4dir, MS == null ? null : MS.FD4, mS == null ? null : mS.FD4, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD5dir, MS == null ? null : MS.FD5, mS == null ? null : mS.FD5, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD6dir, MS == null ? null : MS.FD6, mS == null ? null : mS.FD6, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD7dir, MS == null ? null : MS.FD7, mS == null ? null : mS.FD7, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD8dir, MS == null ? null : MS.FD8, mS == null ? null : mS.FD8, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD9dir, MS == null ? null : MS.FD9, mS == null ? null : mS.FD9, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD7Ldir, MS == null ? null : MS.FD7L, mS == null ? null : mS.FD7L, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD8Ldir, MS == null ? null : MS.FD8L, mS == null ? null : mS.FD8L, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);
            Fold3(FD9Ldir, MS == null ? null : MS.FD9L, mS == null ? null : mS.FD9L, major, minor, d2, d0, d1, d2, nF, int.MaxValue, alpha);

            FoldStory(PTdir, MS == null ? null : MS.PT, mS == null ? null : mS.PT, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(VxTdir, MS == null ? null : MS.VxT, mS == null ? null : mS.VxT, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(VyTdir, MS == null ? null : MS.VyT, mS == null ? null : mS.VyT, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(TTdir, MS == null ? null : MS.TT, mS == null ? null : mS.TT, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(MxTdir, MS == null ? null : MS.MxT, mS == null ? null : mS.MxT, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(MyTdir, MS == null ? null : MS.MyT, mS == null ? null : mS.MyT, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(PBdir, MS == null ? null : MS.PB, mS == null ? null : mS.PB, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(VxBdir, MS == null ? null : MS.VxB, mS == null ? null : mS.VxB, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(VyBdir, MS == null ? null : MS.VyB, mS == null ? null : mS.VyB, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(TBdir, MS == null ? null : MS.TB, mS == null ? null : mS.TB, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(MxBdir, MS == null ? null : MS.MxB, mS == null ? null : mS.MxB, major, minor, d2, d0, d1, d2, alpha);
            FoldStory(MyBdir, MS == null ? null : MS.MyB, mS == null ? null : mS.MyB, major, minor, d2, d0, d1, d2, alpha);
        }
        private void Fold3(double[,,] dir, double[,,] snapMajor, double[,,] snapMinor,
                           int major, int minor, int vertical, int keep, int clearA, int clearB,
                           int nEnt, int nComp, double alpha)
        {
            if (dir == null) return;
            // clearA and clearB are checked against the upper bound only.
            if (major < 0 || minor < 0 || vertical < 0 || keep < 0) return;
            int d = dir.GetLength(1);
            if (major >= d || minor >= d || vertical >= d || keep >= d || clearA >= d || clearB >= d) return;
            // Entity and component counts are capped at the array sizes.
            int nE = dir.GetLength(0); if (nEnt < nE) nE = nEnt;
            int nC = dir.GetLength(2); if (nComp < nC) nC = nComp;
            for (int e = 0; e < nE; e++)
            {
                for (int c = 0; c < nC; c++)
                {
                    double cross = CrossMode3(snapMajor, snapMinor, e, c);
                    // The value is computed from the major, minor and vertical columns before any
                    // of them is overwritten; moving the clears above this line would fold zeros.
                    double val = Cqc3Value(dir[e, major, c], dir[e, minor, c], dir[e, vertical, c], cross, alpha);
                    dir[e, keep, c] = val;
                    dir[e, clearA, c] = 0.0;
                    dir[e, clearB, c] = 0.0;
                }
            }
        }
        private void FoldStory(double[,] dir, double[,] snapMajor, double[,] snapMinor,
                               int major, int minor, int vertical, int keep, int clearA, int clearB, double alpha)
        {
            if (dir == null) return;
            if (major < 0 || minor < 0 || vertical < 0 || keep < 0) return;
            int d = dir.GetLength(1);
            if (major >= d || minor >= d || vertical >= d || keep >= d || clearA >= d || clearB >= d) return;
            // Every story row of the array is folded, including row 0, which the combination loop
            // does not fill.
            for (int st = 0; st < dir.GetLength(0); st++)
            {
                double cross = CrossStory(snapMajor, snapMinor, st);
                double val = Cqc3Value(dir[st, major], dir[st, minor], dir[st, vertical], cross, alpha);
                dir[st, keep] = val;
                dir[st, clearA] = 0.0;
                dir[st, clearB] = 0.0;
            }
        }
        /// <summary>
        /// The cross-mode term sum_m sum_n rho_mn a_m sp_m b_n sp_n between the major
        /// and minor direction snapshots (or sum_m a_m sp_m b_m sp_m when no rho is
        /// held), with absolute values on the absolute path. Zero when cross-mode
        /// correlation is disabled.
        /// </summary>
        private double CrossMode3(double[,,] a, double[,,] b, int entity, int comp)
        {
            // No cross term when cross-modal correlation is off, a snapshot is missing, or the
            // entity or component lies outside either snapshot.
            if (_rsNoCross || a == null || b == null) return 0.0;
            if (entity < 0 || entity >= a.GetLength(0) || entity >= b.GetLength(0)) return 0.0;
            if (comp < 0 || comp >= a.GetLength(2) || comp >= b.GetLength(2)) return 0.0;
            // The mode count is capped at both snapshots' mode dimensions and, with rho, at rho's
            // size.
            int n = _rsModeNo;
            if (n > a.GetLength(1)) n = a.GetLength(1);
            if (n > b.GetLength(1)) n = b.GetLength(1);
            if (n <= 0) return 0.0;
            double sum = 0.0;
            if (_rsRho == null)
            {
                // Without rho only same-mode products count, each weighted by the mode scale
                // squared.
                for (int m = 0; m < n; m++)
                {
                    double x = a[entity, m, comp];
                    double y = b[entity, m, comp];
                    if (_rsUseAbs) { x = Math.Abs(x); y = Math.Abs(y); }
                    double s = Sp(m);
                    sum += x * s * y * s;
                }
                return sum;
            }
            int nRho = _rsRho.GetLength(0);
            if (n > nRho) n = nRho;
            // Full double sum over mode pairs, each term weighted by rho and both mode scales.
            for (int m = 0; m < n; m++)
            {
                double x = a[entity, m, comp];
                if (_rsUseAbs) x = Math.Abs(x);
                double sm = Sp(m);
                for (int k = 0; k < n; k++)
                {
                    double y = b[entity, k, comp];
                    if (_rsUseAbs) y = Math.Abs(y);
                    sum += _rsRho[m, k] * x * sm * y * Sp(k);
                }
            }
            return sum;
        }
        // Story counterpart of CrossMode3; story arrays are indexed [mode, story].
        private double CrossStory(double[,] a, double[,] b, int story)
        {
            // Mirrors CrossMode3 with the mode on the first index and the story on the second.
            if (_rsNoCross || a == null || b == null) return 0.0;
            if (story < 0 || story >= a.GetLength(1) || story >= b.GetLength(1)) return 0.0;
            int n = _rsModeNo;
            if (n > a.GetLength(0)) n = a.GetLength(0);
            if (n > b.GetLength(0)) n = b.GetLength(0);
            if (n <= 0) return 0.0;
            double sum = 0.0;
            if (_rsRho == null)
            {
                for (int m = 0; m < n; m++)
                {
                    double x = a[m, story];
                    double y = b[m, story];
                    if (_rsUseAbs) { x = Math.Abs(x); y = Math.Abs(y); }
                    double s = Sp(m);
                    sum += x * s * y * s;
                }
                return sum;
            }
            int nRho = _rsRho.GetLength(0);
            if (n > nRho) n = nRho;
            for (int m = 0; m < n; m++)
            {
                double x = a[m, story];
                if (_rsUseAbs) x = Math.Abs(x);
                double sm = Sp(m);
                for (int k = 0; k < n; k++)
                {
                    double y = b[k, story];
                    if (_rsUseAbs) y = Math.Abs(y);
                    sum += _rsRho[m, k] * x * sm * y * Sp(k);
                }
            }
            return sum;
        }
        private RsDirSnap CaptureRsSnap()
        {
            // Copies every per-mode result array into a new snapshot, so later changes to the live
            // arrays do not alter it; null arrays stay null.
            RsDirSnap snap = new RsDirSnap();
            snap.JD = Clone3(JD);
            snap.JDD = Clone3(JDD);
            snap.JR = Clone3(JR);
            snap.FD1 = Clone3(FD1);
            snap.FD2 = Clone3(FD2);
            snap.FD3 = Clone3(FD3);
            snap.FD4 = Clone3(FD4);
            snap.FD5 = Clone3(FD5);
            snap.FD6 = Clone3(FD6);
            snap.FD7 = Clone3(FD7);
            snap.FD8 = Clone3(FD8);
            snap.FD9 = Clone3(FD9);
            snap.FD7L = Clone3(FD7L);
            snap.FD8L = Clone3(FD8L);
            snap.FD9L = Clone3(FD9L);
            snap.PT = Clone2(PStoryForcesT);
            snap.VxT = Clone2(VxStoryForcesT);
            snap.VyT = Clone2(VyStoryForcesT);
            snap.TT = Clone2(TStoryForcesT);
            snap.MxT = Clone2(MxStoryForcesT);
            snap.MyT = Clone2(MyStoryForcesT);
            snap.PB = Clone2(PStoryForcesB);
            snap.VxB = Clone2(VxStoryForcesB);
            snap.VyB = Clone2(VyStoryForcesB);
            snap.TB = Clone2(TStoryForcesB);
            snap.MxB = Clone2(MxStoryForcesB);
            snap.MyB = Clone2(MyStoryForcesB);
            return snap;
        }
        private static double[,,] Clone3(double[,,] source)
        {
            // Array.Clone on a double array gives an independent copy of the values.
            return source == null ? null : (double[,,])source.Clone();
        }
        private static double[,] Clone2(double[,] source)
        {
            return source == null ? null : (double[,])source.Clone();
        }
        public int LastShellPointSlaves { get; private set; }
        public int LastShellPointConstraints { get; private set; }

        private static void AccumulateTerm(Dictionary<int, double> row, int eq, double c)
        {
            // Equation numbers of 0 or less and zero coefficients add nothing; a repeated equation
            // number has its coefficients summed.
            if (eq <= 0 || c == 0.0) return;
            double prev;
            if (row.TryGetValue(eq, out prev)) row[eq] = prev + c; else row[eq] = c;
        }
        private int DiaphragmCenterNode(int node)
        {
            // Follows node, diaphragm index, diaphragm joint and joint order to a zero-based
            // center node; any missing table or out-of-range step gives -1.
            if (NodeDiaphindex == null || node >= NodeDiaphindex.Length) return -1;
            int diaph = NodeDiaphindex[node];
            if (diaph <= 0 || AnyJointDiaph == null || diaph >= AnyJointDiaph.Length) return -1;
            int joint = AnyJointDiaph[diaph];
            if (joint <= 0 || joint >= JointOrder.Length) return -1;
            // JointOrder holds one-based node numbers, hence the minus one.
            return JointOrder[joint] - 1;
        }
        // Adds c times the equation terms of one node dof to the row; UX, UY and RZ
        // of a diaphragm node are expressed through the diaphragm's center node.
        private void AddNodeDofTerms(int node, int d, double c, Dictionary<int, double> row)
        {
            // Only UX, UY and RZ (dofs 0, 1, 5) can go through a diaphragm center; other dofs, or
            // nodes without one, use their own equation number.
            if (c == 0.0 || node < 0 || node >= JointNumber) return;
            int center = (d == 0 || d == 1 || d == 5) ? DiaphragmCenterNode(node) : -1;
            if (center < 0)
            {
                AccumulateTerm(row, IDModifiedMatrix[d, node], c);
                return;
            }
            if (d == 0)
            {
                // A fixed node dof adds no terms on the diaphragm path.
                if (NodeFixX[node] != 0) return;
                AccumulateTerm(row, IDModifiedMatrix[0, center], c);
                // Rigid in-plane motion: UX = UXc - RZc*(y - yc), e.g. node y = 3, center y = 1, c
                // = 1 adds -2 on the center's RZ equation.
                AccumulateTerm(row, IDModifiedMatrix[5, center], -c * (NodeY[node] - NodeY[center]));
            }
            else if (d == 1)
            {
                if (NodeFixY[node] != 0) return;
                AccumulateTerm(row, IDModifiedMatrix[1, center], c);
                // UY = UYc + RZc*(x - xc), so the RZ coefficient uses the x offset with a plus
                // sign.
                AccumulateTerm(row, IDModifiedMatrix[5, center], c * (NodeX[node] - NodeX[center]));
            }
            else if (NodeFixRZ[node] == 0)
            {
                AccumulateTerm(row, IDModifiedMatrix[5, center], c);
            }
        }
        private KeyValuePair<int, double>[] NodeDofTerms(int node, int d)
        {
            // Collects the unit-coefficient terms of one node dof; terms for the same equation are
            // merged, so each equation appears at most once.
            Dictionary<int, double> terms = new Dictionary<int, double>(3);
            AddNodeDofTerms(node, d, 1.0, terms);
            KeyValuePair<int, double>[] result = new KeyValuePair<int, double>[terms.Count];
            int i = 0;
            foreach (KeyValuePair<int, double> term in terms) result[i++] = term;
            return result;
        }
        private static double[,] NodePackG(int node)
        {
            double[,] pack;
            // The cache is keyed by one-based node number; null means no pack has been cached for
            // this node.
            if (ShellFrameRotationPack.TryGetCachedSolverPack(node + 1, out pack) && pack != null) return pack;
            return null;
        }
        private int ShellElementNode(int el, int c)
        {
            // Element corner c gives a joint number, mapped to a zero-based node; out-of-range
            // joints or nodes give -1.
            int joint = ElementJoint[el, c];
            if (joint <= 0 || joint >= JointOrder.Length) return -1;
            int node = JointOrder[joint] - 1;
            return (node < 0 || node >= JointNumber) ? -1 : node;
        }
}

}
