namespace MIBEZO.SteelDesign
{
    /// <summary>The SP 16.13330.2017 shell. Delegates to <see cref="Sp16Engine"/>; it holds
    /// no reduction logic of its own.</summary>
    public sealed class Sp16DesignCode : IDesignCode
    {
        /// <summary>
        /// The id comes from the tables so the shell and the engine cannot disagree on it.
        /// </summary>
        public string Id { get { return Sp16Tables.CodeId; } }
        public bool IsImplemented { get { return true; } }

        public SteelDesignResult Evaluate(SteelDesignInput input)
        {
            return Sp16Engine.Evaluate(input);
        }
    }
}
