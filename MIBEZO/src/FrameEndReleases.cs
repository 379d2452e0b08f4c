using System;

namespace MIBEZO
{
    /// <summary>
    /// Per-DOF release stiffness at both ends of a frame.
    ///
    /// Conventions (ETABS R2017):
    ///   -1 = Connected   (member acts rigidly with the joint, no stiffness at the release)
    ///    0 = Released    (hinge - the member is free to rotate/translate at this end)
    ///    &gt; 0 = Partial spring stiffness in the matching units.
    ///
    /// Arrays are indexed by <see cref="FrameDof"/>.
    /// </summary>
    public sealed class FrameEndReleases
    {
        /// <summary>
        /// The value stored for a DOF that is fully fixed to the joint. The default constructor
        /// fills every slot with it.
        /// </summary>
        public const double Connected = -1.0;
        public const double Released = 0.0;

        /// <summary>Six stiffness values for the start end, indexed by <see cref="FrameDof"/>.</summary>
        public double[] Start { get; private set; }

        /// <summary>Six stiffness values for the end joint, indexed by <see cref="FrameDof"/>.</summary>
        public double[] End { get; private set; }

        public FrameEndReleases()
        {
            Start = new double[] { Connected, Connected, Connected, Connected, Connected, Connected };
            End = new double[] { Connected, Connected, Connected, Connected, Connected, Connected };
        }

        /// <summary>
        /// Arrays are copied, so later changes to the caller's arrays do not affect this object. A
        /// null argument leaves that end null.
        /// </summary>
        public FrameEndReleases(double[] start, double[] end)
        {
            Start = start == null ? null : (double[])start.Clone();
            End = end == null ? null : (double[])end.Clone();
        }

        /// <summary>
        /// Full pin: the frame carries only shear and axial, like a truss member.
        /// </summary>
        public static FrameEndReleases Pinned()
        {
            // Slots 4 and 5 are released at both ends, and slot 3 only at the end joint. Slot 3 at
            // the start stays Connected.
            var r = new FrameEndReleases();
            r.Start[4] = Released;
            r.Start[5] = Released;
            r.End[4] = Released;
            r.End[5] = Released;
            r.End[3] = Released;
            return r;
        }

        public bool IsReleased(bool atStart, FrameDof dof)
        {
            double[] arr = atStart ? Start : End;
            // Any value of 0 or more counts as released, so a partial spring also reports true. A
            // null array or an out-of-range DOF reports false.
            return arr != null && (int)dof < arr.Length && arr[(int)dof] >= Released;
        }
    }

    /// <summary>Outcome of the instability pre-check. Ok => the model stays stable.</summary>
    public sealed class FrameReleaseCheck
    {
        public bool IsStable { get; internal set; }
        public FrameReleaseErrorCode Code { get; internal set; }
        public string MessageEn { get; internal set; }
        public string MessageAr { get; internal set; }
        public string MessageRu { get; internal set; }
    }

    /// <summary>Thrown when a frame-release request is rejected.</summary>
    [Serializable]
    public partial class FrameReleaseException : Exception
    {
        public FrameReleaseErrorCode Code { get; private set; }
        /// <summary>Stable frame ID (DRADEREX Index), 0 when the error is model-wide.</summary>
        public int FrameId { get; private set; }
        public string ParamName { get; private set; }
        public string MessageEn { get; private set; }
        public string MessageAr { get; private set; }
        public string MessageRu { get; private set; }

        protected FrameReleaseException(System.Runtime.Serialization.SerializationInfo info,
                                        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
