/*
 * Computes and applies support stiffness for the analysis. It computes six-component stiffness for
 * soil-and-footing point springs and caches it in AnalysisPointSpringK, which
 * TryGetAnalysisPointSpringStiffness reads, so PointSpringStiffnesse has to run first for type-1
 * springs to get computed values. Area springs on non-foundation shells are split to mesh corners
 * by tributary area and added as translational 3x3 blocks along shell axes into the TJointMatrixJ
 * row given by SpringJoints. ApplySpringReactionsToPNode later multiplies those joint matrices by
 * relative displacements to get spring reactions. Two further methods copy per-combination design
 * envelopes into result buffers and read them back.
 */
using MIBEZO.Core.Model;
using CsvHelper;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Serialization;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using CsvHelper.Configuration;
using ETABSv1;
using LibTessDotNet.Double;
using Newtonsoft.Json.Converters;
using Tao.OpenGl;
using Timer = System.Windows.Forms.Timer;
using MIBEZO.Classes;
namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Copies the Max envelope of combination combo1 into an extra slot V of every result
        /// array, then redirects combination com to read that slot as a single member with factor
        /// 1.0. Returns false on failed validation, a failed store, or any exception.
        /// </summary>
        internal static bool TcDesignRedirect2(int com, int ncom, int combo1,
            int[] n, int[,] any, double[,] factor)
        {
            try
            {
                var fr = TcGuiCombo(combo1);
                // Column 1 of any and factor is written below, so both need at least two columns,
                // and com must index a row of n and any.
                if (fr == null || n == null || any == null || factor == null ||
                    com < 1 || com >= n.Length || com >= any.GetLength(0) ||
                    any.GetLength(1) < 2 || factor.GetLength(1) < 2) return false;
                // Extra slots come after every load case and mode slot, and never below
                // tcGuiMinSlot; the base is forced to at least 1.
                int baseSlot = System.Math.Max(System.Math.Max(Globals.CasesNumberAll, Modals.ModesNumberAll),
                    tcGuiMinSlot);
                if (baseSlot < 1) baseSlot = 1;
                // Zero-based slot for this combination: with baseSlot 10 and com 2, slotV is 11,
                // and any[2,1] later stores 12 as a one-based index.
                int slotV = baseSlot + com - 1;
                // 1) Ensure each result array can hold slot V (grow; new entries stay zero).
                int needed = baseSlot + System.Math.Max(ncom, com);
                // First pass: each GuiMax key names a result array laid out [element, slot,
                // component]. Arrays already wide enough are left alone. needed covers every slot
                // up to max(ncom, com), so baseSlot 10 with ncom 5 gives 15 slots, and later calls
                // for other combinations fit without growing again.
                foreach (var kv in fr.GuiMax)
                {
                    var arr = TcGuiArr(kv.Key);
                    if (arr == null || arr.GetLength(1) >= needed) continue;
                    // Only the slot dimension grows; existing values are copied to the same
                    // indices, and new slots start at zero.
                    var grownArr = new double[arr.GetLength(0), needed, arr.GetLength(2)];
                    for (int e = 0; e < arr.GetLength(0); e++)
                        for (int k = 0; k < arr.GetLength(1); k++)
                            for (int l = 0; l < arr.GetLength(2); l++) grownArr[e, k, l] = arr[e, k, l];
                    // A failed store aborts the whole redirect; keys already stored earlier in
                    // this loop keep their grown arrays.
                    if (!TcGuiSet(kv.Key, grownArr)) return false;
                    // Mirror the freshly grown buffer into the live token.
                    if (kv.Key == "F:ResultValue1") FrameTcResults.GuiToken = grownArr;
                }
                // 2) Write the design vector (Max envelope) into slot V.
                foreach (var kv in fr.GuiMax)
                {
                    // Fetched again so the write sees any array replaced during the first pass.
                    var arr = TcGuiArr(kv.Key);
                    // Arrays whose element or component count differs from the envelope's
                    // [element, component] shape are skipped, so their slot V stays zero.
                    if (arr == null || slotV >= arr.GetLength(1) || arr.GetLength(0) != kv.Value.GetLength(0) ||
                        arr.GetLength(2) != kv.Value.GetLength(1)) continue;
                    for (int e = 0; e < arr.GetLength(0); e++)
                        for (int k = 0; k < arr.GetLength(2); k++)
                            arr[e, slotV, k] = kv.Value[e, k];
                }
                // One member, pointing at slot V in one-based form, with factor 1.0 so the
                // envelope is used unscaled.
                n[com] = 1;
                any[com, 1] = slotV + 1;
                factor[com, 1] = 1.0;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Reads the max and min of eight result components at one frame and station from the
        /// solved results of frame set name. Output index c holds the component of keys[c].
        /// </summary>
        internal static bool TcDesignStation(string name, int frame, int station,
            double[] lo, double[] hi)
        {
            try
            {
                // Frame results must exist and a live GuiToken must be set. Both output arrays
                // need room for the eight components.
                if (FrameTcResults.FrameCount <= 0 || FrameTcResults.GuiToken == null ||
                    string.IsNullOrEmpty(name) || lo == null || hi == null || lo.Length < 8 ||
                    hi.Length < 8) return false;
                var fr = FrameTcResults.Get(name, true);
                if (fr == null || !fr.Solved || fr.GuiMax == null || fr.GuiMin == null) return false;
                string[] keys = { "F:ResultValue1", "F:ResultValue2", "F:ResultValue3", "F:ResultValue4",
                    "F:ResultValue5", "F:ResultValue6", "F:ResultValue8L", "F:ResultValue9L" };
                var vhi = new double[8]; var vlo = new double[8];
                for (int c = 0; c < 8; c++)
                {
                    // A missing key in either envelope fails the whole read.
                    if (!fr.GuiMax.TryGetValue(keys[c], out double[,] a)) return false;
                    if (!fr.GuiMin.TryGetValue(keys[c], out double[,] b2)) return false;
                    if (a == null || b2 == null) return false;
                    // Frame indexes the first dimension and station the second, and both are
                    // checked against the Max and the Min arrays separately.
                    if (frame < 0 || station < 0 || frame >= a.GetLength(0) ||
                        station >= a.GetLength(1) || frame >= b2.GetLength(0) ||
                        station >= b2.GetLength(1)) return false;
                    vhi[c] = a[frame, station]; vlo[c] = b2[frame, station];
                }

                // Outputs are copied only after all eight reads succeed, so any false return
                // leaves hi and lo untouched.
                for (int c = 0; c < 8; c++)
                {
                    hi[c] = vhi[c]; lo[c] = vlo[c];
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns six stiffnesses for a one-based point spring index. Type-1 (soil and footing)
        /// springs use the cached row from PointSpringStiffnesse when the cache exists and reaches
        /// that index. A type-1 row that was skipped there still holds zeros and is returned with
        /// true. All other springs, or a missing cache, fall back to the values stored on the
        /// spring.
        /// </summary>
        private static bool TryGetAnalysisPointSpringStiffness(int oneBasedIndex, out double tx, out double ty, out double tz,
            out double rx, out double ry, out double rz)
        {
            // Outputs are zero on every false return.
            tx = ty = tz = rx = ry = rz = 0;
            if (oneBasedIndex <= 0) return false;
            if (!SpringStoreAccess.TryGetPointSpring(oneBasedIndex, out StructuralPointSpring ps) || ps == null)
                return false;

            // Soil+footing points take the precomputed K.
            if (ps.Type == 1 && AnalysisPointSpringK != null && oneBasedIndex < AnalysisPointSpringK.GetLength(0))
            {
                tx = AnalysisPointSpringK[oneBasedIndex, 0];
                ty = AnalysisPointSpringK[oneBasedIndex, 1];
                tz = AnalysisPointSpringK[oneBasedIndex, 2];
                rx = AnalysisPointSpringK[oneBasedIndex, 3];
                ry = AnalysisPointSpringK[oneBasedIndex, 4];
                rz = AnalysisPointSpringK[oneBasedIndex, 5];
                return true;
            }

            tx = ps.TranslationX;
            ty = ps.TranslationY;
            tz = ps.TranslationZ;
            rx = ps.RotationX;
            ry = ps.RotationY;
            rz = ps.RotationZ;
            return true;
        }

        /// <summary>
        /// Build AnalysisPointSpringK for every soil+footing point spring index.
        /// </summary>
        public static void PointSpringStiffnesse()
        {
            // One row per spring plus an unused row 0, so rows match one-based spring indices;
            // with no springs the array still has one row. Rebuilding discards earlier values, and
            // rows of non-type-1 springs stay zero.
            int n = Math.Max(1, PointSpring.Number + 1);
            AnalysisPointSpringK = new double[n, 6];

            for (int i = 1; i <= PointSpring.Number; i++)
            {
                if (!SpringStoreAccess.TryGetPointSpring(i, out StructuralPointSpring ps) || ps == null)
                    continue;
                if (ps.Type != 1)
                    continue;
                // A failed computation writes its warning to the debug output and leaves that row
                // at zero.
                if (!TryComputeSoilFootingPointSpringK(ps, out double kx, out double ky, out double kz,
                    out double kxx, out double kyy, out double kzz, out string warn))
                {
                    if (!string.IsNullOrEmpty(warn))
                        Debug.WriteLine($"PointSpringStiffnesse skip #{i}: {warn}");
                    continue;
                }
                AnalysisPointSpringK[i, 0] = kx;
                AnalysisPointSpringK[i, 1] = ky;
                AnalysisPointSpringK[i, 2] = kz;
                AnalysisPointSpringK[i, 3] = kxx;
                AnalysisPointSpringK[i, 4] = kyy;
                AnalysisPointSpringK[i, 5] = kzz;
            }
        }

        /// <summary>
        /// Computes six stiffnesses for a soil-and-footing point spring. Inputs are the footing
        /// plan size, thickness and base level, the soil shear modulus and Poisson ratio, and the
        /// footing material's E and Poisson ratio. Each base stiffness is multiplied by a depth
        /// factor, may be normalized by plan area or section inertia, and is axis-swapped back at
        /// the end. Returns false with a warning on invalid input and then leaves all outputs at
        /// zero.
        /// </summary>
        public static bool TryComputeSoilFootingPointSpringK(StructuralPointSpring pointSpring, out double kx, out double ky, out double kz,
            out double kxx, out double kyy, out double kzz, out string warning)
        {
            kzz = kyy = kxx = kz = ky = kx = 0;
            warning = null;
            if (pointSpring == null)
            {
                warning = "null spring";
                return false;
            }

            // The spring stores zero-based soil and footing references; the stores are one-based.
            int soil = pointSpring.SoilProfile + 1;
            int footingIndex = pointSpring.Footing + 1;
            int matIndex = 0;
            double B = 0, L = 0, th = 0, baseLvl = 0;
            // Without a footing, the dimensions stay 0 and the dimension check below rejects the
            // spring.
            if (FootingStoreAccess.TryGetFooting(footingIndex, out StructuralFooting fRef) && fRef != null)
            {
                matIndex = fRef.MaterialIndex;
                B = fRef.Length;
                L = fRef.Width;
                th = fRef.Thickness;
                // The sign is flipped, so a BaseLevel below zero gives a positive baseLvl, used
                // below as embedment depth.
                baseLvl = -fRef.BaseLevel;
            }
            // When matIndex does not name a concrete material, it is treated as a count among
            // concrete materials only. With materials 1 steel, 2 concrete, 3 concrete, matIndex 2
            // becomes 3. If no such concrete material exists, matIndex is left unchanged.
            if (matIndex > 0 && (!MaterialStoreAccess.TryGetMaterial(matIndex, out StructuralMaterial matRef) || matRef == null || matRef.MType != (int)CET.Concrete))
            {
                int k = 0;
                for (int a = 1; a <= Material.Number; a++)
                {
                    if (MaterialStoreAccess.EnsureMaterial(a).MType != (int)CET.Concrete)
                        continue;
                    k++;
                    if (k == matIndex)
                    {
                        matIndex = a;
                        break;
                    }
                }
            }
            // The formulas need bLong ≥ bShrt; B < L is checked again at the end to swap the
            // results back.
            double bLong = B, bShrt = L;
            if (B < L)
            {
                bLong = L;
                bShrt = B;
            }

            if (bShrt <= CbPdTol || bLong <= CbPdTol || th <= CbPdTol)
            {
                warning = "invalid footing dimensions";
                return false;
            }

            // Depth of the footing mid-thickness below the reference level.
            double dPg = baseLvl - th / 2.0;
            double gMod = 0, poi = 0;
            if (SoilStoreAccess.TryGetSoil(soil, out StructuralSoil sRef) && sRef != null)
            {
                // GModule is scaled by 1e6, as E is below; VS is used as the soil Poisson ratio.
                gMod = sRef.GModule * 1e6;
                poi = sRef.VS;
            }
            if (gMod <= 0)
            {
                warning = "invalid soil G";
                return false;
            }
            if (poi >= 0.999 || poi <= -0.999)
            {
                warning = "Poisson ratio near ±1";
                return false;
            }

            // A missing material gives E = 0 and ν = 0, so the plate rigidity flx becomes 0.
            double elast = MaterialStoreAccess.TryGetMaterial(matIndex, out StructuralMaterial matForE) && matForE != null
                ? matForE.Elastisity * 1e6 : 0.0;
            double springPoissonRatio = MaterialStoreAccess.TryGetMaterial(matIndex, out StructuralMaterial matForPr) && matForPr != null
                ? matForPr.PoissonRatio : 0.0;
            if (springPoissonRatio >= 0.999 || springPoissonRatio <= -0.999)
            {
                warning = "footing Poisson ratio near ±1";
                return false;
            }
            const double pi = Math.PI;
            // flx is the plate flexural rigidity E·t³/(12(1−ν²)); velam is a soil modulus term
            // built from G, ν and the short side.
            double velam = 1.3 * gMod / (bShrt * (1 - poi));
            double flx = elast * Math.Pow(th, 3) / 12.0 / (1 - springPoissonRatio * springPoissonRatio);

            // Double sine series over i, j = 1..5. sin²(iπ/2) is 1 for odd i and about 0 for even
            // i, so only the nine odd pairs count. With flx = 0, each odd term is 1/velam, g1 ≈
            // 9/velam and g ≈ 36; a very stiff plate drives g toward 0.
            double g1 = 0;
            for (int i = 1; i <= 5; i++)
            {
                for (int j = 1; j <= 5; j++)
                {
                    double temp = Math.Pow(Math.Sin(i * pi / 2), 2) * Math.Pow(Math.Sin(j * pi / 2), 2);
                    double temp1 = Math.Pow(pi, 4) * flx * Math.Pow(i * i / (bLong * bLong) + j * j / (bShrt * bShrt), 2) + velam;
                    // Guards against a near-zero denominator.
                    if (Math.Abs(temp1) < 1e-30)
                        continue;
                    g1 += temp / temp1;
                }
            }

            double g = 4 * velam * g1;
            // Depth factors for kx, ky, kz, kxx, kyy and kzz in that order. At the surface
            // (baseLvl 0), rH is 0 and dPg = −th/2 is clipped to 0, so rLF and rLL are exactly 1.
            // The th/baseLvl powers are floored at CbPdTol so a zero base level cannot divide by
            // zero.
            double rH = Math.Max(0, baseLvl);
            double rLF = (1 + 0.21 * Math.Sqrt(rH / bShrt)) * (1 + 1.6 * Math.Pow(Math.Max(0, dPg * th * (bShrt + bLong) / (bShrt * bLong * bLong)), 0.4));
            double rLL = (1 + 0.21 * Math.Sqrt(rH / bLong)) * (1 + 1.6 * Math.Pow(Math.Max(0, dPg * th * (bShrt + bLong) / (bLong * bShrt * bShrt)), 0.4));
            double rVF = (1 + 1 * baseLvl * (2 + 2.6 * bShrt / bLong) / (bShrt * 21)) * (1 + 0.32 * Math.Pow(th * (bShrt + bLong) / (bShrt * bLong), 2.0 / 3.0));
            double rC1F = 1 + 2.5 * th / bShrt * (1 + 2 * th / bShrt * Math.Pow(Math.Max(th / Math.Max(baseLvl, CbPdTol), CbPdTol), -0.2) * Math.Sqrt(bShrt / bLong));
            double rC1L = 1 + 1.4 * Math.Pow(th / bLong, 0.6) * (1.5 + 3.7 * Math.Pow(th / bLong, 1.9) * Math.Pow(Math.Max(th / Math.Max(baseLvl, CbPdTol), CbPdTol), -0.6));
            double rC2 = 1 + 2.6 * (1 + bShrt / bLong) * Math.Pow(th / bShrt, 0.9);

            // Horizontal and torsional terms divide by 2−ν and vertical and rocking terms by 1−ν,
            // so either being near zero is rejected.
            double den2 = 2 - poi;
            double den1 = 1 - poi;
            if (Math.Abs(den2) < CbPdTol || Math.Abs(den1) < CbPdTol)
            {
                warning = "singular (1-ν) or (2-ν)";
                return false;
            }
            // Surface stiffnesses from the aspect ratio, G and bShrt (bShrt³ for rotations). For a
            // 2×2 footing with G = 1e7 and ν = 0.3, rcom = 4.6·2e7/1.7 ≈ 5.41e7 and qcom =
            // 2.35·2e7/0.7 ≈ 6.71e7.
            double rcom = (3.4 * Math.Pow(bLong / bShrt, 0.65) + 1.2) * gMod * bShrt / den2;
            double vcom = (3.4 * Math.Pow(bLong / bShrt, 0.65) + 0.4 * (bLong / bShrt) + 0.8) * gMod * bShrt / den2;
            double qcom = (1.55 * Math.Pow(bLong / bShrt, 0.75) + 0.8) * gMod * bShrt / den1;
            double mangF = (0.4 * (bLong / bShrt) + 0.1) * gMod * Math.Pow(bShrt, 3) / den1;
            double mangL = (0.47 * Math.Pow(bLong / bShrt, 2.4) + 0.034) * gMod * Math.Pow(bShrt, 3) / den1;
            double tcom = (0.53 * Math.Pow(bLong / bShrt, 2.45) + 0.51) * gMod * Math.Pow(bShrt, 3);

            kx = rcom * rLF;
            ky = vcom * rLL;
            kz = qcom * rVF;
            kxx = mangF * rC1F;
            kyy = mangL * rC1L;
            kzz = tcom * rC2;
            // When g exceeds 0.03, translations are divided by plan area and rotations by
            // bShrt·th³/12, giving per-area and per-inertia values; the flexible case g ≈ 36 above
            // takes this branch.
            if (g > 0.03)
            {
                double inertia = bShrt * th * th * th / 12.0;
                if (inertia > 1e-30 && bLong * bShrt > 1e-30)
                {
                    kx /= bLong * bShrt;
                    ky /= bLong * bShrt;
                    kz /= bLong * bShrt;
                    kxx /= inertia;
                    kyy /= inertia;
                    kzz /= inertia;
                }
            }

            // Results were computed with the long side first, so when Length is the shorter side
            // the x/y pair and the xx/yy pair are swapped back; kz and kzz do not depend on the
            // axis.
            if (B < L)
            {
                double t = kx;
                kx = ky;
                ky = t;
                t = kxx;
                kxx = kyy;
                kyy = t;
            }

            // A non-finite kx or kz zeroes all six outputs and reports failure.
            if (double.IsNaN(kx) || double.IsInfinity(kx) || double.IsNaN(kz) || double.IsInfinity(kz))
            {
                warning = "non-finite stiffness";
                kzz = kyy = kxx = kz = ky = kx = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each spring joint row, computes the spring force r = −K·Δu, with K the 6×6 matrix
        /// TJointMatrixJ[row]. It writes r into PNodeReactions[dof, node], overwriting what was
        /// there. Rows are limited to the smallest of SpringJoints, the matrix row count and the
        /// row-to-node map length.
        /// </summary>
        private void ApplySpringReactionsToPNode(double[,] PNodeReactions)
        {
            if (PNodeReactions == null || TJointMatrixJ == null || SpringJointNode == null) return;
            if (UDispAll == null) return;

            int rows = Math.Min(SpringJoints, Math.Min(TJointMatrixJ.GetLength(0), SpringJointNode.Length));
            for (int row = 0; row < rows; row++)
            {
                // SpringJointNode maps a spring row to its zero-based analysis node; out-of-range
                // nodes and nodes not flagged as sprung are skipped.
                int n = SpringJointNode[row];
                if (n < 0 || n >= JointNumber) continue;
                if (NodeHasSpring == null || n >= NodeHasSpring.Length || NodeHasSpring[n] == 0) continue;

                // Δu = U − u_ground (mask 2) or U − u_assigned (mask 3): relative motion of the node to its prescribed support.
                var du = new double[6];
                for (int i = 0; i < 6; i++)
                {
                    // Missing displacement entries count as zero movement.
                    double ui = (i < UDispAll.GetLength(0) && n < UDispAll.GetLength(1)) ? UDispAll[i, n] : 0;
                    double prescribed = 0;
                    // Prescribed motion is subtracted only when the feature is enabled; mask
                    // values other than 2 and 3 leave it at zero.
                    if (NativePrescribedDisplacementEnabled())
                    {
                        byte m = (NodePrescribedMask != null && n < NodePrescribedMask.GetLength(0) && i < NodePrescribedMask.GetLength(1))
                            ? NodePrescribedMask[n, i] : (byte)0;
                        if (m == 2 && NodeGroundD != null && n < NodeGroundD.GetLength(0) && i < NodeGroundD.GetLength(1))
                            prescribed = NodeGroundD[n, i];
                        else if (m == 3 && NodeAssignedD != null && n < NodeAssignedD.GetLength(0) && i < NodeAssignedD.GetLength(1))
                            prescribed = NodeAssignedD[n, i];
                    }
                    du[i] = ui - prescribed;
                }

                // Example: K with only kz = 1e6 and Δu_z = −0.002 gives s = −2000 and r = +2000 in
                // DOF 2.
                for (int j = 0; j < 6; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 6; k++)
                        s += TJointMatrixJ[row, j, k] * du[k];
                    double r = -s;
                    // On a fixed DOF the reaction comes from the support, so the spring value does
                    // not overwrite the entry already in PNodeReactions.
                    bool suppressSpringOnFixedDof =
                        (j == 0 && NodeFixX != null && n < NodeFixX.Length && NodeFixX[n] == 1) ||
                        (j == 1 && NodeFixY != null && n < NodeFixY.Length && NodeFixY[n] == 1) ||
                        (j == 2 && NodeFixZ != null && n < NodeFixZ.Length && NodeFixZ[n] == 1) ||
                        (j == 3 && NodeFixRX != null && n < NodeFixRX.Length && NodeFixRX[n] == 1) ||
                        (j == 4 && NodeFixRY != null && n < NodeFixRY.Length && NodeFixRY[n] == 1) ||
                        (j == 5 && NodeFixRZ != null && n < NodeFixRZ.Length && NodeFixRZ[n] == 1);
                    if (!suppressSpringOnFixedDof)
                        PNodeReactions[j, n] = r;
                }
            }
        }

        /// <summary>
        /// True when the DOF is fixed or the node carries a spring (flag 1); a spring makes all six
        /// DOFs report. Out-of-range nodes and DOFs outside 0..5 return false.
        /// </summary>
        private bool JointReportsReaction(int n, int dof)
        {
            if (n < 0 || n >= JointNumber) return false;
            switch (dof)
            {
                case 0: return (NodeFixX != null && n < NodeFixX.Length && NodeFixX[n] == 1) || (NodeHasSpring != null && n < NodeHasSpring.Length && NodeHasSpring[n] == 1);
                case 1: return (NodeFixY != null && n < NodeFixY.Length && NodeFixY[n] == 1) || (NodeHasSpring != null && n < NodeHasSpring.Length && NodeHasSpring[n] == 1);
                case 2: return (NodeFixZ != null && n < NodeFixZ.Length && NodeFixZ[n] == 1) || (NodeHasSpring != null && n < NodeHasSpring.Length && NodeHasSpring[n] == 1);
                case 3: return (NodeFixRX != null && n < NodeFixRX.Length && NodeFixRX[n] == 1) || (NodeHasSpring != null && n < NodeHasSpring.Length && NodeHasSpring[n] == 1);
                case 4: return (NodeFixRY != null && n < NodeFixRY.Length && NodeFixRY[n] == 1) || (NodeHasSpring != null && n < NodeHasSpring.Length && NodeHasSpring[n] == 1);
                case 5: return (NodeFixRZ != null && n < NodeFixRZ.Length && NodeFixRZ[n] == 1) || (NodeHasSpring != null && n < NodeHasSpring.Length && NodeHasSpring[n] == 1);
                default: return false;
            }
        }

        /// <summary>
        /// Maps a one-based mesh joint to a zero-based analysis node. The global joint comes from
        /// JointMesh.InGlobal, or from JointMesh_G when that gives nothing positive. JointOrder
        /// holds one-based positions, so g = 7 with JointOrder[7] = 12 yields node 11.
        /// </summary>
        private bool TryShellMeshCornerAnalysisNode(int meshJoint, out int analysisNode)
        {
            analysisNode = -1;
            if (meshJoint <= 0) return false;
            int g = 0;
            if (JointMesh.InGlobal != null && meshJoint < JointMesh.InGlobal.Length)
                g = JointMesh.InGlobal[meshJoint];
            if (g <= 0 && JointMesh_G != null && meshJoint < JointMesh_G.Length)
                g = JointMesh_G[meshJoint];
            if (g <= 0) return false;
            if (JointOrder == null || g >= JointOrder.Length || JointOrder[g] <= 0) return false;
            analysisNode = JointOrder[g] - 1;
            return analysisNode >= 0;
        }

        /// <summary>
        /// Mesh joints are one-based up to JointMesh.Number inclusive; any exception while reading
        /// coordinates gives false.
        /// </summary>
        private bool TryShellMeshCornerXYZ(int meshJoint, out double x, out double y, out double z)
        {
            x = y = z = 0;
            if (meshJoint <= 0 || meshJoint > JointMesh.Number) return false;
            try
            {
                x = JointMesh.XReal[meshJoint];
                y = JointMesh.YReal[meshJoint];
                z = JointMesh.ZReal[meshJoint];
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// True when the node is a corner of any mesh element of a non-foundation shell that has an
        /// area spring assigned; the corner count is clamped to 3..4.
        /// </summary>
        private bool NodeTouchesAreaSpring(int analysisNode)
        {
            if (ShellMesh.Number <= 0 || JointOrder == null) return false;
            for (int e = 1; e <= ShellMesh.Number; e++)
            {
                int i = ShellMesh.InShell[e];
                if (i <= 0 || DROWcls.ShellIsFoundationModeling(i)) continue;
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSpringIndex(i) <= 0)
                    continue;
                int nPts = ShellMesh.PointNumbers[e];
                if (nPts < 3) nPts = 3; if (nPts > 4) nPts = 4;
                for (int c = 1; c <= nPts; c++)
                {
                    int mj = ShellMesh.JointNo[e, c];
                    int cn;
                    if (!TryShellMeshCornerAnalysisNode(mj, out cn)) continue;
                    if (cn == analysisNode) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds every area-spring contribution at analysis node j into TJointMatrixJ row
        /// SpringJoints, so that row must be the one being built for j. Each qualifying element
        /// adds translations only, weighted by j's tributary share and applied along the shell
        /// axes. Both flags are set to 1 on any contribution and left unchanged otherwise.
        /// </summary>
        private bool AccumulateAreaSpringsAtNode(int j, ref int isADDED, ref int hasRealSpring)
        {
            if (ShellMesh.Number <= 0 || JointOrder == null) return false;
            bool found = false;
            double kzTrib = 0;
            for (int e = 1; e <= ShellMesh.Number; e++)
            {
                int i = ShellMesh.InShell[e];
                if (i <= 0 || DROWcls.ShellIsFoundationModeling(i)) continue;
                int si = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSpringIndex(i);
                if (si <= 0) continue;
                if (!SpringStoreAccess.TryGetAreaSpring(si, out StructuralAreaSpring asp) || asp == null) continue;
                int nPts = ShellMesh.PointNumbers[e];
                if (nPts < 3) nPts = 3; if (nPts > 4) nPts = 4;
                // If j appeared at more than one corner, the last matching corner is used.
                int cornerIdx = -1;
                for (int c = 0; c < nPts; c++)
                {
                    int mj = ShellMesh.JointNo[e, c + 1];
                    int cn;
                    if (!TryShellMeshCornerAnalysisNode(mj, out cn)) continue;
                    if (cn == j) cornerIdx = c;
                }
                if (cornerIdx < 0) continue;
                // Elements whose tributary areas cannot be formed add nothing.
                if (!TryShellMeshCornerTributaries(e, nPts, out double[] trib) || trib == null) continue;
                double area = trib[cornerIdx];
                if (area <= 1e-18) continue;

                // Spring values are per area: Translation3 = 5e7 with a 0.25 share gives k3 =
                // 1.25e7.
                double k1 = asp.Translation1 * area;
                double k2 = asp.Translation2 * area;
                double k3 = asp.Translation3 * area;
                // Each translation is scaled by the corner's tributary area and applied along the matching shell axis.
                GetShellSpringAxes(i, e, out double n1x, out double n1y, out double n1z,
                                      out double n2x, out double n2y, out double n2z,
                                      out double n3x, out double n3y, out double n3z);
                ScatterTranslationalSpring(SpringJoints, k1, n1x, n1y, n1z);
                ScatterTranslationalSpring(SpringJoints, k2, n2x, n2y, n2z);
                ScatterTranslationalSpring(SpringJoints, k3, n3x, n3y, n3z);
                // kzTrib tracks the same vertical term that ScatterTranslationalSpring adds to
                // entry [2,2]; it is only logged, for node 0.
                kzTrib += k1 * n1z * n1z + k2 * n2z * n2z + k3 * n3z * n3z;
                isADDED = 1;
                hasRealSpring = 1;
                found = true;
            }
            if (found && j == 0)
                DiagLog(string.Format(CultureInfo.InvariantCulture,
                    "AreaSpring assemble node0 kzTrib={0:G6} N/m SpringJointsRow={1}",
                    kzTrib, SpringJoints));
            return found;
        }

        /// <summary>
        /// Adds k·n·nᵀ to the translational 3×3 block of one row, keeping it symmetric and leaving
        /// rotations untouched. With n = (0,0,1) and k = 1e6, only [2,2] grows by 1e6. Out-of-range
        /// rows and near-zero k are ignored.
        /// </summary>
        private void ScatterTranslationalSpring(int row, double k, double nx, double ny, double nz)
        {
            if (TJointMatrixJ == null || row < 0 || row >= TJointMatrixJ.GetLength(0)) return;
            if (Math.Abs(k) < 1e-30) return;
            TJointMatrixJ[row, 0, 0] += nx * nx * k;
            TJointMatrixJ[row, 0, 1] += ny * nx * k;
            TJointMatrixJ[row, 0, 2] += nz * nx * k;
            TJointMatrixJ[row, 1, 0] += nx * ny * k;
            TJointMatrixJ[row, 1, 1] += ny * ny * k;
            TJointMatrixJ[row, 1, 2] += nz * ny * k;
            TJointMatrixJ[row, 2, 0] += nx * nz * k;
            TJointMatrixJ[row, 2, 1] += ny * nz * k;
            TJointMatrixJ[row, 2, 2] += nz * nz * k;
        }

        /// <summary>
        /// Splits an element's area over its corners. A triangle gives each corner a third. A quad
        /// uses 2×2 Gauss points at ±1/√3 with unit weights to integrate each bilinear shape
        /// function times the surface Jacobian, so the shares sum to the element area. For a flat
        /// unit square, the Jacobian is 0.25 everywhere and each corner gets 0.25.
        /// </summary>
        private bool TryShellMeshCornerTributaries(int e, int nPts, out double[] trib)
        {
            trib = null;
            if (nPts < 3) return false;
            if (nPts == 3)
            {
                if (!TryShellMeshCornerXYZ(ShellMesh.JointNo[e, 1], out double x1, out double y1, out double z1)) return false;
                if (!TryShellMeshCornerXYZ(ShellMesh.JointNo[e, 2], out double x2, out double y2, out double z2)) return false;
                if (!TryShellMeshCornerXYZ(ShellMesh.JointNo[e, 3], out double x3, out double y3, out double z3)) return false;
                double ar3 = TriangleArea3D(x1, y1, z1, x2, y2, z2, x3, y3, z3);
                if (ar3 <= 1e-18) return false;
                trib = new[] { ar3 / 3.0, ar3 / 3.0, ar3 / 3.0 };
                return true;
            }

            if (!TryShellMeshCornerXYZ(ShellMesh.JointNo[e, 1], out double x1b, out double y1b, out double z1b)) return false;
            if (!TryShellMeshCornerXYZ(ShellMesh.JointNo[e, 2], out double x2b, out double y2b, out double z2b)) return false;
            if (!TryShellMeshCornerXYZ(ShellMesh.JointNo[e, 3], out double x3b, out double y3b, out double z3b)) return false;
            if (!TryShellMeshCornerXYZ(ShellMesh.JointNo[e, 4], out double x4b, out double y4b, out double z4b)) return false;

            trib = new double[4];
            double[] zg = { -1.0 / Math.Sqrt(3.0), 1.0 / Math.Sqrt(3.0) };
            double[] xp = { x1b, x2b, x3b, x4b };
            double[] yp = { y1b, y2b, y3b, y4b };
            double[] zp = { z1b, z2b, z3b, z4b };
            for (int a = 0; a < 2; a++)
            for (int b = 0; b < 2; b++)
            {
                double zeta = zg[a]; double eta = zg[b];
                double[] N = {
                    0.25 * (1 - zeta) * (1 - eta),
                    0.25 * (1 + zeta) * (1 - eta),
                    0.25 * (1 + zeta) * (1 + eta),
                    0.25 * (1 - zeta) * (1 + eta)
                };
                double[] Nzeta = {
                    -0.25 * (1 - eta),
                     0.25 * (1 - eta),
                     0.25 * (1 + eta),
                    -0.25 * (1 + eta)
                };
                double[] Neta = {
                    -0.25 * (1 - zeta),
                    -0.25 * (1 + zeta),
                     0.25 * (1 + zeta),
                     0.25 * (1 - zeta)
                };
                double dx_dzeta = 0, dx_deta = 0;
                double dy_dzeta = 0, dy_deta = 0;
                double dz_dzeta = 0, dz_deta = 0;
                for (int k = 0; k < 4; k++)
                {
                    dx_dzeta += Nzeta[k] * xp[k];
                    dx_deta  += Neta[k] * xp[k];
                    dy_dzeta += Nzeta[k] * yp[k];
                    dy_deta  += Neta[k] * yp[k];
                    dz_dzeta += Nzeta[k] * zp[k];
                    dz_deta  += Neta[k] * zp[k];
                }
                double crossX = dy_dzeta * dz_deta - dz_dzeta * dy_deta;
                double crossY = dz_dzeta * dx_deta - dx_dzeta * dz_deta;
                double crossZ = dx_dzeta * dy_deta - dy_dzeta * dx_deta;
                double jac = Math.Sqrt(crossX * crossX + crossY * crossY + crossZ * crossZ);
                // A degenerate Gauss point adds nothing.
                if (jac < 1e-30) continue;
                for (int k = 0; k < 4; k++) trib[k] += N[k] * jac;
            }
            double tot = trib[0] + trib[1] + trib[2] + trib[3];
            // A non-positive total (collapsed element) returns false, although trib has already
            // been filled.
            if (tot <= 1e-18) return false;
            return true;
        }

        /// <summary>
        /// Half the cross-product length: (0,0,0), (2,0,0), (0,3,0) gives 3.
        /// </summary>
        private static double TriangleArea3D(double x1, double y1, double z1,
            double x2, double y2, double z2, double x3, double y3, double z3)
        {
            double ax = x2 - x1, ay = y2 - y1, az = z2 - z1;
            double bx = x3 - x1, by = y3 - y1, bz = z3 - z1;
            double cx = ay * bz - az * by;
            double cy = az * bx - ax * bz;
            double cz = ax * by - ay * bx;
            return 0.5 * Math.Sqrt(cx * cx + cy * cy + cz * cz);
        }

        /// <summary>
        /// Element area as the sum of its corner tributaries, or 0 when they cannot be formed.
        /// </summary>
        private double ShellMeshElementArea(int e, int nPts)
        {
            if (!TryShellMeshCornerTributaries(e, nPts, out double[] trib) || trib == null) return 0;
            double sum = 0;
            for (int k = 0; k < trib.Length; k++) sum += trib[k];
            return sum;
        }

        /// <summary>
        /// Local spring axes for one mesh element. n3 is the normal from corners 1, 2 and 3, and n1
        /// follows edge 1→2. Global X, Y and Z are preset, and early returns keep whichever axes
        /// have not yet been replaced.
        /// </summary>
        private void GetShellSpringAxes(int shellIdx, int meshElem,
            out double n1x, out double n1y, out double n1z,
            out double n2x, out double n2y, out double n2z,
            out double n3x, out double n3y, out double n3z)
        {
            n1x = 1; n1y = 0; n1z = 0;
            n2x = 0; n2y = 1; n2z = 0;
            n3x = 0; n3y = 0; n3z = 1;
            try
            {
                if (!TryShellMeshCornerXYZ(ShellMesh.JointNo[meshElem, 1], out double ax, out double ay, out double az)) return;
                if (!TryShellMeshCornerXYZ(ShellMesh.JointNo[meshElem, 2], out double bx_, out double by, out double bz)) return;
                if (!TryShellMeshCornerXYZ(ShellMesh.JointNo[meshElem, 3], out double cx_, out double cy, out double cz)) return;
                double dx = bx_ - ax, dy = by - ay, dz = bz - az;
                double ex = cx_ - ax, ey = cy - ay, ez = cz - az;
                n3x = dy * ez - dz * ey;
                n3y = dz * ex - dx * ez;
                n3z = dx * ey - dy * ex;
                double l3 = Math.Sqrt(n3x * n3x + n3y * n3y + n3z * n3z);
                if (l3 < MechPivotTol) return;
                n3x /= l3; n3y /= l3; n3z /= l3;
                // Type 0 falls back to the element's LegacyType when that is set.
                int shellType = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shellIdx);
                StructuralShellElement shellElem = null;
                if (shellType == 0 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetShell(shellIdx, out shellElem) && shellElem != null &&
                    shellElem.LegacyType != 0)
                    shellType = shellElem.LegacyType;
                // Walls, slabs and elements whose normal is within about 32° of vertical (|n3z| ≥
                // 0.85) get a vertical n3 and horizontal n1 and n2.
                bool horizontalForce = Math.Abs(n3z) >= 0.85;
                if (shellType == (int)EType.Wall || shellType == (int)EType.Slab || horizontalForce)
                {
                    n3x = 0; n3y = 0; n3z = (n3z >= 0) ? 1.0 : -1.0;
                    double tx = dx, ty = dy;
                    double tl = Math.Sqrt(tx * tx + ty * ty);
                    // A vertical edge 1→2 has no horizontal projection, so global X is used
                    // instead.
                    if (tl < MechPivotTol) { tx = 1; ty = 0; tl = 1; }
                    n1x = tx / tl; n1y = ty / tl; n1z = 0;
                    // n2 = n3 × n1 with n3 = (0,0,±1): n1 = (1,0,0) gives (0,1,0) for +Z and
                    // (0,−1,0) for −Z.
                    n2x = -n3z * n1y;  n2y = n3z * n1x;  n2z = 0;
                    return;
                }
                double l1 = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (l1 < MechPivotTol) return;
                n1x = dx / l1; n1y = dy / l1; n1z = dz / l1;
                // n2 = n3 × n1. n1 lies in the element plane and is normal to n3, so n2 is already
                // near unit length; normalizing only removes rounding.
                n2x = n3y * n1z - n3z * n1y;
                n2y = n3z * n1x - n3x * n1z;
                n2z = n3x * n1y - n3y * n1x;
                double l2 = Math.Sqrt(n2x * n2x + n2y * n2y + n2z * n2z);
                if (l2 < MechPivotTol) return;
                n2x /= l2; n2y /= l2; n2z /= l2;
            }
            catch { }
        }
    }
}
