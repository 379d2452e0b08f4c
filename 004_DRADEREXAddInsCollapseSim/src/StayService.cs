/*
 * Plain data holders for a stay check. StayRequest carries a point plus default radius, live-load
 * factor, drop divisor and ratio limit. StayResult collects the verdict, the sets of removed and
 * failed ids, their counts, drop figures and descriptive text.
 */
using System.Collections.Generic;

namespace DRADEREX.AddIns.CollapseSim
{
    public sealed class StayResult
    {
        public StayVerdict Verdict;
        public readonly HashSet<int> Removed = new HashSet<int>();
        public readonly HashSet<int> Failed = new HashSet<int>();
        public int RemovedFrames;
        public int RemovedShells;
        public int FailedFrames;
        public double MaxDrop;
        public double DropLimit;
        public bool FallAbove;
        public double FallAboveZ;
        public string Detail = "";
        public double MaxRatio = -1;
        public string LoadName = "";
    }

    public sealed class StayRequest
    {
        public Vec3 Point;
        public double Radius = 3.0;
        public double LiveFactor = 0.5;
        public double DropDivisor = 20.0;
        public double RatioLimit = 1.0;
    }
}
