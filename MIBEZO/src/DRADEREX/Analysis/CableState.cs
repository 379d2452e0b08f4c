namespace DRADEREX.Analysis
{
    /// <summary>
    /// Condition of a cable element after CatenaryCable.Evaluate: taut (catenary under
    /// tension), slack (carried at a tiny axial stiffness) or straight (weightless bar).
    /// </summary>
    public enum CableState
    {
        Taut,
        Slack,
        Straight
    }

    /// <summary>
    /// Per-cable warm start for the catenary solver: the last converged end forces H
    /// (horizontal) and V (vertical at end J). A default value is invalid, so the solver builds
    /// its own first guess.
    /// </summary>
    public struct CableCache
    {
        public double H;
        public double V;
        public bool Valid;
    }
}
