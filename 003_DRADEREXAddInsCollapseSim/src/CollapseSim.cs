using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DRADEREX.AddIns.CollapseSim
{
    // What a stay check asks: the point and radius of removal and its limits.
    public sealed class StayRequest
    {
        public Vec3 Point;
        /// <summary>
        /// Radius of removal around Point.
        /// </summary>
        public double Radius = 3;
        public double LiveFactor = 0.5;
        /// <summary>
        /// The drop limit is presumably span divided by this value; only the field is shown here,
        /// so this stays unconfirmed.
        /// </summary>
        public double DropDivisor = 20;
        public double RatioLimit = 1;
    }

    // The answer: what was removed, what fails, how far it drops against the
    // limit, and the details.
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
        /// <summary>
        /// -1 marks that no ratio has been recorded yet.
        /// </summary>
        public double MaxRatio = -1;
        public string LoadName = "";
        /// <summary>
        /// Id sets of removed and failed members; they are readonly, so callers fill them and never
        /// replace them.
        /// </summary>
        public readonly HashSet<int> Removed = new HashSet<int>();
        public readonly HashSet<int> Failed = new HashSet<int>();
    }
}
