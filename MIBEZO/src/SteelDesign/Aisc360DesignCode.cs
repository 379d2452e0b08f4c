namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// The AISC 360-16 member-check shell. Delegates the assessment to
    /// <see cref="SteelMemberDesign"/>.
    /// </summary>
    public sealed class Aisc360DesignCode : IDesignCode
    {
        /// <summary>
        /// The id is the key Get matches, ignoring case and surrounding spaces; renaming it changes
        /// which stored selections resolve here.
        /// </summary>
        public string Id { get { return "AISC360-16"; } }
        public bool IsImplemented { get { return true; } }

        public SteelDesignResult Evaluate(SteelDesignInput input)
        {
            return SteelMemberDesign.Evaluate(input);
        }
    }
}
