/*
 * Holds frame analysis results and reinforcement figures as public arrays, and removes unconnected
 * joints from the shared structural model. FrameAnalysisResultsCache does no computing: callers
 * fill its fields, and Clear returns it to the state of a fresh instance. LegacyJointCompaction
 * first aligns the model and rebuilds joint connections from the domain. It then walks the joints
 * from index 1 and compacts each joint that has no frame or shell and is not an end of a link
 * element or cable. Later joints shift down, so the same index is checked again.
 */
namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Lightweight compatibility snapshot of frame analysis result arrays.
    /// </summary>
    public sealed class FrameAnalysisResultsCache
    {
        public int[] FramesOrder3d;
        /// <summary>
        /// Only StartSurface and ID are allocated up front, with 10000 zeroed entries each; every
        /// other array stays null until a caller assigns it.
        /// </summary>
        public int[] StartSurface = new int[10000];
        public int[] ID = new int[10000];
        public double[,] ResultL;
        public double[,,] ResultValue1, ResultValue2, ResultValue3;
        public double[,,] ResultValue4, ResultValue5, ResultValue6;
        public double[,,] ResultValue7, ResultValue8, ResultValue9;
        public double[,,] ResultValue7L, ResultValue8L, ResultValue9L;
        public double[,,] ResultValue1B, ResultValue2B, ResultValue3B;
        public double[,,] ResultValue4B, ResultValue5B, ResultValue6B;
        public double[,,] ResultValue7B, ResultValue8B, ResultValue9B;
        public double[,] ResultValue1D, ResultValue2D, ResultValue3D;
        public double[,] ResultValue4D, ResultValue5D, ResultValue6D;
        public double[,] ResultValue7D, ResultValue8D, ResultValue9D;
        public double[] ReinforcementAmount1;
        public double[] ReinforcementDistance1;
        public int[] ReinforcementCombo1;
        public double[] ReinforcementRatio1;
        public double[] ReinforcementAmountBeam11, ReinforcementAmountBeam12;
        public int[] ReinforcementComboBeam11, ReinforcementComboBeam12;
        public double[] ReinforcementRatioBeam11, ReinforcementRatioBeam12;
        public double[] ReinforcementAmountBeam21, ReinforcementAmountBeam22;
        public int[] ReinforcementComboBeam21, ReinforcementComboBeam22;
        public double[] ReinforcementRatioBeam21, ReinforcementRatioBeam22;
        public double[] ReinforcementAmountBeam31, ReinforcementAmountBeam32;
        public int[] ReinforcementComboBeam31, ReinforcementComboBeam32;
        public double[] ReinforcementRatioBeam31, ReinforcementRatioBeam32;
        public double[] ReinforcementAmountBeamS1, ReinforcementAmountBeamS2, ReinforcementAmountBeamS3;
        public int[] ReinforcementComboBeamS1, ReinforcementComboBeamS2, ReinforcementComboBeamS3;
        public double[] ReinforcementRatioBeamS1, ReinforcementRatioBeamS2, ReinforcementRatioBeamS3;

        /// <summary>
        /// Returns to the initial state: StartSurface and ID get new 10000-entry arrays, and every
        /// other field is set to null. References that callers kept to the old arrays still see the
        /// old contents.
        /// </summary>
        public void Clear()
        {
            FramesOrder3d = null;
            StartSurface = new int[10000];
            ID = new int[10000];
            ResultL = null;
            ResultValue1 = ResultValue2 = ResultValue3 = null;
            ResultValue4 = ResultValue5 = ResultValue6 = null;
            ResultValue7 = ResultValue8 = ResultValue9 = null;
            ResultValue7L = ResultValue8L = ResultValue9L = null;
            ResultValue1B = ResultValue2B = ResultValue3B = null;
            ResultValue4B = ResultValue5B = ResultValue6B = null;
            ResultValue7B = ResultValue8B = ResultValue9B = null;
            ResultValue1D = ResultValue2D = ResultValue3D = null;
            ResultValue4D = ResultValue5D = ResultValue6D = null;
            ResultValue7D = ResultValue8D = ResultValue9D = null;
            ReinforcementAmount1 = null; ReinforcementDistance1 = null; ReinforcementCombo1 = null; ReinforcementRatio1 = null;
            ReinforcementAmountBeam11 = ReinforcementAmountBeam12 = null;
            ReinforcementComboBeam11 = ReinforcementComboBeam12 = null;
            ReinforcementRatioBeam11 = ReinforcementRatioBeam12 = null;
            ReinforcementAmountBeam21 = ReinforcementAmountBeam22 = null;
            ReinforcementComboBeam21 = ReinforcementComboBeam22 = null;
            ReinforcementRatioBeam21 = ReinforcementRatioBeam22 = null;
            ReinforcementAmountBeam31 = ReinforcementAmountBeam32 = null;
            ReinforcementComboBeam31 = ReinforcementComboBeam32 = null;
            ReinforcementRatioBeam31 = ReinforcementRatioBeam32 = null;
            ReinforcementAmountBeamS1 = ReinforcementAmountBeamS2 = ReinforcementAmountBeamS3 = null;
            ReinforcementComboBeamS1 = ReinforcementComboBeamS2 = ReinforcementComboBeamS3 = null;
            ReinforcementRatioBeamS1 = ReinforcementRatioBeamS2 = ReinforcementRatioBeamS3 = null;
        }
    }

    internal static class LegacyJointCompaction
    {
        public static void RemoveUnconnectedJoints()
        {
            // The connection lists are rebuilt before the scan because the loop decides removal
            // only from ConnectedFrameIndices and ConnectedShellIndices.
            StructuralModelMutationService.EnsureAligned();
            StructuralModelMutationService.RebuildJointConnectionsFromDomain();
            var joints = StructuralModelStore.Instance.Model.Joints;
            int joint = 1;
            int safety = 0;
            // Each compaction is meant to remove one joint, so removals are capped at the starting
            // joint count. The loop ends after at most that many removals, whatever CompactJointAt
            // does.
            int maxIterations = joints.Count;
            // joint is 1-based and does not advance after a removal, because the next joint moves
            // into the same index. Example: with joints 1 to 4 and joint 2 unconnected, joint 2 is
            // removed, the former joint 3 becomes 2 and is checked next, and then joint advances
            // to 3.
            while (joint <= joints.Count && safety < maxIterations)
            {
                var j = joints[joint];
                // A joint counts as free only when it has neither frames nor shells; null and
                // empty lists are treated the same.
                bool noFrames = (j.ConnectedFrameIndices == null || j.ConnectedFrameIndices.Count == 0)
                             && (j.ConnectedShellIndices == null || j.ConnectedShellIndices.Count == 0);
                if (noFrames && !IsHeldByLinkOrCable(joint))
                {
                    LegacyModelBridge.CompactJointAt(joint);
                    safety++;
                }
                else
                {
                    joint++;
                }
            }
        }

        /// <summary>
        /// Joints at or below 0 are never held. Link elements are scanned from 1 to Count, skipping
        /// empty slots, and cables are checked only if any exist. An exception ends only the scan
        /// it occurs in, so a failed link lookup still lets cables be checked, and failures in both
        /// report the joint as not held.
        /// </summary>
        private static bool IsHeldByLinkOrCable(int joint)
        {
            if (joint <= 0) return false;
            try
            {
                int n = LinkElementStoreAccess.Count;
                for (int i = 1; i <= n; i++)
                {
                    Classes.StructuralLinkElement le;
                    if (!LinkElementStoreAccess.TryGet(i, out le) || le == null) continue;
                    if (le.JointI == joint || le.JointJ == joint) return true;
                }
            }
            catch { }
            try
            {
                if (!CableStore.Any()) return false;
                foreach (var c in CableStore.All())
                {
                    if (c != null && (c.JointI == joint || c.JointJ == joint)) return true;
                }
            }
            catch { }
            return false;
        }
    }
}
