using System.Collections.Generic;
using System.Drawing;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>Result of the stay check.</summary>
    public sealed class StayResult
    {
        public StayVerdict Verdict;
        public int RemovedFrames;
        public int RemovedShells;
        public int FailedFrames;
        public int FailedShells;
        public int Rounds;
        public int LoadedMembers;
        public double MaxDrop;
        public double DropLimit;
        public bool FallAbove;
        public double FallAboveZ;
        public string Detail = "";
        /// <summary>Strongest utilisation ratio. -1 where not computed at all.</summary>
        public double MaxRatio = -1;
        /// <summary>Impact factor of the governing member; 1.0 by default.</summary>
        public double ImpactFactor = 1.0;
        /// <summary>The governing member's loading, by name. Empty where no
        /// member bound.</summary>
        public string LoadName = "";
        /// <summary>
        /// These sets are readonly and created with the result. Callers fill them but never replace
        /// them.
        /// </summary>
        public readonly HashSet<int> Removed = new HashSet<int>();
        public readonly HashSet<int> Failed = new HashSet<int>();
    }

    /// <summary>Inputs of a stay check.</summary>
    public sealed class StayRequest
    {
        public Vec3 Point;
        /// <summary>
        /// The default radius of 3.0 matches the radius used by the hole checks in the self-test.
        /// </summary>
        public double Radius = 3.0;
        public double LiveFactor = 0.5;
        public double DropDivisor = 20.0;
        public double RatioLimit = 1.0;
    }
}
