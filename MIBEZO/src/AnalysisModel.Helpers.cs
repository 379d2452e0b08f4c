using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// A shell property modifier read from the model: any value not above 1e-12 (zero,
        /// negative or NaN) means "not set" and counts as 1.0, so a modifier never zeroes out a
        /// stiffness component.
        /// </summary>
        private static double NormalizeShellModifier(double value)
        {
            return value > 1e-12 ? value : 1.0;
        }

        /// <summary>
        /// Section modifier of a wall or footing: the stored value when it is set, otherwise the
        /// pending draft value, otherwise 1.0. For example (0, 0.5) gives 0.5 and (0, 0) gives 1.
        /// </summary>
        private static double ResolveStoredModifier(double stored, double pending)
        {
            if (stored > 1e-12) return stored;
            if (pending > 1e-12) return pending;
            return 1.0;
        }

        /// <summary>
        /// Number of the workspace joint nearest to (x, y, z), or -1 when there are no joint
        /// coordinates. Used by the headless displacement probes.
        /// </summary>
        private int bih(int x, double y, double z)
        {
            return FindNearestJoint(x, y, z);
        }

        /// <summary>
        /// Joint-to-element table of a straight strip or stair model, where element e (0-based)
        /// joins the 1-based joints ElementInode[e] and ElementJnode[e]. NodeBeam[node, k] holds
        /// the 1-based element numbers meeting at the 0-based node, counted by
        /// NodeBeamConnectionN.
        /// </summary>
        private void GetJointsConnectionsOne()
        {
            NodeBeamConnectionN = new int[JointNumber];
            NodeBeam = new int[JointNumber, PreCheckMaxCases];
            for (int e = 0; e < ElementNumberALL; e++)
            {
                int a = ElementInode[e] - 1;
                int b = ElementJnode[e] - 1;
                if (a >= 0 && a < JointNumber && NodeBeamConnectionN[a] < PreCheckMaxCases)
                {
                    NodeBeam[a, NodeBeamConnectionN[a]] = e + 1;
                    NodeBeamConnectionN[a]++;
                }
                if (b >= 0 && b < JointNumber && NodeBeamConnectionN[b] < PreCheckMaxCases)
                {
                    NodeBeam[b, NodeBeamConnectionN[b]] = e + 1;
                    NodeBeamConnectionN[b]++;
                }
            }
        }

        /// <summary>
        /// Plastic hinge length in metres for a pushover hinge: half the depth of the host
        /// section, or a tenth of the member when the depth is unknown, and never more than a
        /// quarter of the member so that the two end hinges cannot overlap.
        /// </summary>
        private static double PushOverHingeLengthM(double frameLength, double sectionDepth)
        {
            double lp = sectionDepth > 1e-9 ? 0.5 * sectionDepth : 0.1 * frameLength;
            return Math.Min(lp, 0.25 * frameLength);
        }

        /// <summary>
        /// Relative position of a hinge station on a member subdivided at its hinges. The station
        /// sits at the middle of the plastic zone, so a hinge at an end moves inwards by half the
        /// hinge length; interior hinges keep their position.
        /// </summary>
        private static double PushOverHingeStationFraction(double relativeDistance, double frameLength, double hingeLength)
        {
            if (frameLength < 1e-9) return relativeDistance;
            double half = Math.Min(0.5, 0.5 * hingeLength / frameLength);
            return Math.Max(half, Math.Min(1.0 - half, relativeDistance));
        }

        /// <summary>
        /// Grows the analysis frame workspace so that slot frameNumber can be written. Existing
        /// entries are kept; the capacity doubles so repeated segment inserts stay cheap.
        /// </summary>
        private void EnsureAnalysisFrameCapacity(int frameNumber)
        {
            int need = frameNumber + 1;
            int cur = FrameElement == null ? 0 : FrameElement.Length;
            if (cur < need)
            {
                int size = Math.Max(need, Math.Max(16, (int)(cur * ModelLimits.GrowthFactor)));
                Array.Resize(ref FrameElement, size);
            }
            if (PartTarteeb == null || PartTarteeb.Length < FrameElement.Length)
                Array.Resize(ref PartTarteeb, FrameElement.Length);
        }

        /// <summary>
        /// Removes the slab line loads that an earlier transfer pass put on the workspace frames.
        /// Transferred loads carry the source shell number in LoadDStyle (always at least 1);
        /// user loads keep a style of 0 or less and are left alone.
        /// </summary>
        private void ClearMeshSlabTransferredLoads()
        {
            if (FrameElement == null) return;
            for (int f = 0; f < FrameElement.Length; f++)
            {
                StructuralFrameElement fe = FrameElement[f];
                if (fe == null || fe.LoadDNumber <= 0) continue;
                int kept = 0;
                for (int d = 1; d <= fe.LoadDNumber; d++)
                {
                    if (fe.LoadDStyle[d] > 0) continue;
                    kept++;
                    if (kept == d) continue;
                    fe.LoadDStyle[kept] = fe.LoadDStyle[d];
                    fe.LoadDType[kept] = fe.LoadDType[d];
                    fe.LoadDPattern[kept] = fe.LoadDPattern[d];
                    fe.LoadDDirection[kept] = fe.LoadDDirection[d];
                    fe.LoadDUniform[kept] = fe.LoadDUniform[d];
                    fe.LoadDValue1[kept] = fe.LoadDValue1[d];
                    fe.LoadDValue2[kept] = fe.LoadDValue2[d];
                    fe.LoadDValue3[kept] = fe.LoadDValue3[d];
                    fe.LoadDValue4[kept] = fe.LoadDValue4[d];
                    fe.LoadDDistance1[kept] = fe.LoadDDistance1[d];
                    fe.LoadDDistance2[kept] = fe.LoadDDistance2[d];
                    fe.LoadDDistance3[kept] = fe.LoadDDistance3[d];
                    fe.LoadDDistance4[kept] = fe.LoadDDistance4[d];
                }
                fe.LoadDNumber = kept;
            }
        }

        /// <summary>
        /// Local axes of workspace shell i, stored like the model axes: axis k runs from the shell
        /// centre (ShellAxis?1[i, k]) to the centre plus its unit vector (ShellAxis?2[i, k]).
        /// Axis 3 is the plane normal (pointing up for slabs), axis 1 is horizontal in the plane
        /// (global X for a horizontal shell) and axis 2 = 3 x 1; axes 1 and 2 are then turned by
        /// ShellRotateAngel degrees about axis 3.
        /// </summary>
        private void CalculateLocalAxesShell(int i)
        {
            int n = ShellPointNumbers[i];
            double[] x = new double[Math.Max(n, 0)], y = new double[x.Length], z = new double[x.Length];
            for (int k = 1; k <= n; k++)
            {
                int j = ShellJointNo[i, k];
                x[k - 1] = JointXReal[j];
                y[k - 1] = JointYReal[j];
                z[k - 1] = JointZReal[j];
            }
            double angle = ShellRotateAngel != null && i < ShellRotateAngel.Length ? ShellRotateAngel[i] : 0.0;
            double[,] dir = AmsDraw.ShellAxisDirections(x, y, z, angle, MechPivotTol);
            if (dir == null) return;
            for (int k = 1; k <= 3; k++)
            {
                ShellAxisX1[i, k] = ShellCenterX[i];
                ShellAxisY1[i, k] = ShellCenterY[i];
                ShellAxisZ1[i, k] = ShellCenterZ[i];
                ShellAxisX2[i, k] = ShellCenterX[i] + dir[k, 0];
                ShellAxisY2[i, k] = ShellCenterY[i] + dir[k, 1];
                ShellAxisZ2[i, k] = ShellCenterZ[i] + dir[k, 2];
            }
        }
    }
}
