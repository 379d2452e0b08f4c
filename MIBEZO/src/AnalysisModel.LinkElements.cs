using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Management;
using MIBEZO.Analysis;

using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Core analysis pipeline.</summary>
    internal partial class AnalysisModel
    {
        /// <summary>
        /// The three 12x12 buffers are allocated once and reused for every link, so each is cleared
        /// per link; the transform is cleared inside FillLinkTransform.
        /// </summary>
        private void AssembleLinearLinkStiffness(ReducedStiffnessAccumulator acc)
        {
            int linkCount = LinkElementStoreAccess.Count;
            if (linkCount <= 0 || acc == null || JointOrder == null || JointNumber <= 0) return;
            var ke = new double[12, 12];
            var packed = new double[12, 12];
            var transform = new double[12, 12];
            for (int i = 1; i <= linkCount; i++)
            {
                if (!LinkElementStoreAccess.TryGet(i, out StructuralLinkElement link) || link == null || link.Visible != 0)
                    continue;
                if (!TryLinkNodes(link, out int nodeI, out int nodeJ, out int analysisI, out int analysisJ))
                    continue;
                if (!TryLinkProperty(link.PropertyIndex, out StructuralLinkProperty property))
                    continue;
                if (!TryLinkLocalAxes(nodeI, nodeJ, link.LocalAxisAngle, out double[] axes))
                    continue;

                Array.Clear(ke, 0, ke.Length);
                bool hasStiffness = false;
                // An active DOF with stiffness k adds the two-node spring pattern [k -k; -k k]
                // between row dof (end I) and row dof+6 (end J). For example, k = 1000 on dof 0
                // gives ke[0,0] = ke[6,6] = 1000 and ke[0,6] = ke[6,0] = -1000.
                for (int dof = 0; dof < 6; dof++)
                {
                    double k = LinkDofStiffness(property, dof);
                    // Zero, NaN and infinite stiffnesses are skipped; a link with no usable DOF
                    // contributes nothing.
                    if (k == 0.0 || double.IsNaN(k) || double.IsInfinity(k)) continue;
                    hasStiffness = true;
                    ke[dof, dof] += k;
                    ke[dof + 6, dof + 6] += k;
                    ke[dof, dof + 6] -= k;
                    ke[dof + 6, dof] -= k;
                }
                if (!hasStiffness) continue;

                FillLinkTransform(transform, axes);
                Array.Clear(packed, 0, packed.Length);
                // Forms packed = Tᵀ·ke·T term by term as T[r,a]·ke[r,c]·T[c,b], skipping zero
                // entries of ke and T. The rows of T are the local axes in global coordinates, so
                // the result is in global axes.
                for (int r = 0; r < 12; r++)
                {
                    for (int c = 0; c < 12; c++)
                    {
                        double kr = ke[r, c];
                        if (kr == 0.0) continue;
                        for (int a = 0; a < 12; a++)
                        {
                            double ta = transform[r, a];
                            if (ta == 0.0) continue;
                            for (int b = 0; b < 12; b++)
                                packed[a, b] += ta * kr * transform[c, b];
                        }
                    }
                }
                // This call takes the one-based analysis joint numbers, while NodeDofTerms below
                // takes the zero-based node indices.
                ShellFrameRotationPack.CongruenceFrameKg12(packed, analysisI, analysisJ);
                var terms = new KeyValuePair<int, double>[12][];
                for (int d = 0; d < 6; d++)
                {
                    terms[d] = NodeDofTerms(nodeI, d);
                    terms[d + 6] = NodeDofTerms(nodeJ, d);
                }
                ScatterElement(acc, terms, (a, b) => packed[a, b]);
            }
        }

        private void AddLinearLinkMass()
        {
            int linkCount = LinkElementStoreAccess.Count;
            if (linkCount <= 0 || JointMass == null) return;
            // If GravityF is not above 1e-9, standard gravity 9.80665 is used so that Weight / g
            // stays finite.
            double g = GravityF > 1e-9 ? GravityF : 9.80665;
            bool includeLateral = MassSource.IncludeLateral == 1;
            bool includeVertical = MassSource.IncludeVertical == 1;
            if (!includeLateral && !includeVertical) return;

            int rawJointCount = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= linkCount; i++)
            {
                if (!LinkElementStoreAccess.TryGet(i, out StructuralLinkElement link) || link == null || link.Visible != 0)
                    continue;
                if (!TryLinkProperty(link.PropertyIndex, out StructuralLinkProperty property))
                    continue;

                int nodeI = link.JointI;
                int nodeJ = link.JointJ;
                // Mass is indexed by raw joint number, not through JointOrder, so the number is
                // checked against both the raw joint count and the rows of JointMass.
                if (nodeI < 1 || nodeJ < 1 || nodeI > rawJointCount || nodeJ > rawJointCount ||
                    nodeI >= JointMass.GetLength(0) || nodeJ >= JointMass.GetLength(0))
                    continue;

                // Lumped by end joint; half the link mass per end.
                double half = 0.5 * (property.Mass + property.Weight / g);
                // For example, Mass 2 and Weight 19.6133 with g = 9.80665 give 0.5 × (2 + 2) = 2
                // per end.
                if (half == 0.0 || double.IsNaN(half) || double.IsInfinity(half)) continue;

                AddLinkEndMass(nodeI, half, includeLateral, includeVertical);
                AddLinkEndMass(nodeJ, half, includeLateral, includeVertical);
            }
        }

        /// <summary>
        /// Lateral mass goes to columns 0 and 1 and vertical mass to column 2; no rotational mass
        /// is added. The joint is flagged in JointMassindex when that array covers it.
        /// </summary>
        private void AddLinkEndMass(int joint, double half, bool lateral, bool vertical)
        {
            if (lateral) { JointMass[joint, 0] += half; JointMass[joint, 1] += half; }
            if (vertical) JointMass[joint, 2] += half;
            if (JointMassindex != null && joint < JointMassindex.Length) JointMassindex[joint] = 1;
        }

        /// <summary>
        /// Maps raw joint numbers through JointOrder to one-based analysis numbers and zero-based
        /// node indices. For example, JointOrder[5] = 3 gives analysisI = 3 and nodeI = 2. Links
        /// whose two ends are the same joint, or whose joints fall outside either range, are
        /// rejected with all outputs set to 0.
        /// </summary>
        private bool TryLinkNodes(StructuralLinkElement link, out int nodeI, out int nodeJ,
            out int analysisI, out int analysisJ)
        {
            nodeI = nodeJ = analysisI = analysisJ = 0;
            int rawJointCount = StructuralModelAnalysisBridge.GetJointCount();
            int endI = link.JointI;
            int endJ = link.JointJ;
            if (endI < 1 || endJ < 1 || endI > rawJointCount || endJ > rawJointCount || endI == endJ) return false;
            if (endI >= JointOrder.Length || endJ >= JointOrder.Length) return false;

            analysisI = JointOrder[endI];
            analysisJ = JointOrder[endJ];
            if (analysisI < 1 || analysisJ < 1 || analysisI > JointNumber || analysisJ > JointNumber) return false;

            nodeI = analysisI - 1;
            nodeJ = analysisJ - 1;
            return true;
        }

        private static bool TryLinkProperty(int propertyIndex, out StructuralLinkProperty property)
        {
            property = null;
            // A property index of 0 or below is rejected without a store lookup.
            return propertyIndex > 0 && LinkStoreAccess.TryGetLinkProperty(propertyIndex, out property) && property != null;
        }

        /// <summary>
        /// An inactive DOF, or one with no Active entry, returns 0. A fixed DOF returns the large
        /// value 1e12 for both translations and rotations. Otherwise Stiffness[dof] is returned, or
        /// 0 when that array does not cover the DOF.
        /// </summary>
        private static double LinkDofStiffness(StructuralLinkProperty property, int dof)
        {
            if (property.Active == null || dof >= property.Active.Length || !property.Active[dof]) return 0.0;
            bool isFixed = property.Fixed != null && dof < property.Fixed.Length && property.Fixed[dof];
            if (isFixed) return dof < 3 ? 1e12 : 1e12;
            if (property.Stiffness == null || dof >= property.Stiffness.Length) return 0.0;
            return property.Stiffness[dof];
        }

        private bool TryLinkLocalAxes(int nodeI, int nodeJ, double angleDegrees, out double[] axes)
        {
            axes = null;
            if (NodeX == null || nodeI < 0 || nodeJ < 0 || nodeI >= NodeX.Length || nodeJ >= NodeX.Length) return false;
            double dx = NodeX[nodeJ] - NodeX[nodeI];
            double dy = NodeY[nodeJ] - NodeY[nodeI];
            double dz = NodeZ[nodeJ] - NodeZ[nodeI];
            double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            // Coincident end joints (length under 1e-9) or a non-finite angle give no axes.
            if (length < 1e-9 || double.IsNaN(angleDegrees) || double.IsInfinity(angleDegrees)) return false;

            double e1x = dx / length;
            double e1y = dy / length;
            double e1z = dz / length;
            double e2x, e2y, e2z, e3x, e3y, e3z;
            double horizontal = Math.Sqrt(e1x * e1x + e1y * e1y);
            // A near-vertical link has almost no horizontal projection, so axis 2 is taken as
            // global X and axis 3 as e1×e2. For a link pointing up (0,0,1), that gives e3 =
            // (0,1,0).
            if (horizontal < 1e-8)
            {
                e2x = 1.0;
                e2y = 0.0;
                e2z = 0.0;
                e3x = e1y * e2z - e1z * e2y;
                e3y = e1z * e2x - e1x * e2z;
                e3z = e1x * e2y - e1y * e2x;
            }
            else
            {
                // Otherwise axis 3 is horizontal and axis 2 = e3×e1. For a link along +X, this
                // gives e3 = (0,-1,0) and e2 = (0,0,1).
                e3x = e1y / horizontal;
                e3y = -e1x / horizontal;
                e3z = 0.0;
                e2x = e3y * e1z - e3z * e1y;
                e2y = e3z * e1x - e3x * e1z;
                e2z = e3x * e1y - e3y * e1x;
            }

            // Axes 2 and 3 are rotated about axis 1 by the link angle. At 90°, axis 2 becomes the
            // old axis 3 and axis 3 becomes the negated old axis 2.
            double theta = angleDegrees * Math.PI / 180.0;
            double c = Math.Cos(theta);
            double s = Math.Sin(theta);
            double r1x = c * e2x + s * e3x;
            double r1y = c * e2y + s * e3y;
            double r1z = c * e2z + s * e3z;
            double r2x = -s * e2x + c * e3x;
            double r2y = -s * e2y + c * e3y;
            double r2z = -s * e2z + c * e3z;
            // Row-major 3x3 layout: entries 0-2 are axis 1, 3-5 are axis 2 and 6-8 are axis 3, as
            // FillLinkTransform expects.
            axes = new[] { e1x, e1y, e1z, r1x, r1y, r1z, r2x, r2y, r2z };
            return true;
        }

        private static void FillLinkTransform(double[,] transform, double[] axes)
        {
            Array.Clear(transform, 0, transform.Length);
            // Four copies of the rotation fill the diagonal, covering the translations and
            // rotations at each of the two ends.
            for (int node = 0; node < 4; node++)
            {
                int offset = node * 3;
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 3; c++)
                        transform[offset + r, offset + c] = axes[r * 3 + c];
            }
        }

        static void DiagReset()
        {
            // Truncates the diagnostics file and writes a timestamped header. Any I/O failure is
            // swallowed so that logging cannot stop the analysis.
            try { File.WriteAllText(DiagPath, "AMS analysis diagnostics " + DateTime.Now + Environment.NewLine); }
            catch { }
        }

        static void DiagLog(string s)
        {
            // Appends one line; failures are ignored in the same way as in DiagReset.
            try { File.AppendAllText(DiagPath, s + Environment.NewLine); }
            catch { }
        }

        /// <summary>True for API runs and headless analysis runs.</summary>
        private static bool IsSilentUi() => ApiSilentRun || IsHeadlessAnalyze();

        /// <summary>AMS_HEADLESS=1 or a set <c>MIBEZO.Program.HeadlessAnalyze</c> flag.</summary>
        private static bool IsHeadlessAnalyze()
        {
            try
            {
                // Only the exact string "1" counts.
                if (string.Equals(Environment.GetEnvironmentVariable("AMS_HEADLESS"), "1", StringComparison.Ordinal))
                    return true;
            }
            catch { }
            try
            {
                // The flag is read by reflection and must be a public static bool field. Any
                // exception, or a missing type or field, counts as not headless.
                Type t = Type.GetType("MIBEZO.Program") ?? typeof(AnalysisModel).Assembly.GetType("MIBEZO.Program");
                if (t != null)
                {
                    System.Reflection.FieldInfo fi = t.GetField("HeadlessAnalyze",
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (fi != null && fi.FieldType == typeof(bool) && (bool)fi.GetValue(null))
                        return true;
                }
            }
            catch { }
            return false;
        }
    }
}
