namespace MIBEZO.Core.Model
{
    /// <summary>Reinforcing line entity stored in the indexed model.</summary>
    public class StructuralReinforcementLineG : IStructuralEntity
    {
        /// <summary>
        /// Selected and the clip flags are integer flags, copied one by one in AsLegacy.
        /// </summary>
        public int Selected;
        public int HasClip1;
        public int HasClip2;
        public double CurvDiameter;
        public double Diameter;
        /// <summary>
        /// Index is the one-based store slot, assigned by the facades when they create or place the
        /// line.
        /// </summary>
        public int Index { get; set; }
    }
}
