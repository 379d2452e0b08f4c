namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// A code that has no engine yet (EN 1993-1-1). It says "Unsupported" rather
    /// than silently falling back to AISC 360.
    /// </summary>
    public sealed class FutureDesignCode : IDesignCode
    {
        /// <summary>
        /// A null id becomes an empty string so Get's ordinal comparison and the Clause field never
        /// see null.
        /// </summary>
        public FutureDesignCode(string id)
        {
            Id = id ?? "";
        }

        public string Id { get; private set; }
        public bool IsImplemented { get { return false; } }

        public SteelDesignResult Evaluate(SteelDesignInput input)
        {
            // Returns a fresh result with no ratios, so nothing downstream can mistake it for a
            // passing check.
            SteelDesignResult r = new SteelDesignResult();
            r.Status = SteelCheckStatus.Unsupported;
            r.Clause = Id;
            r.NoteKeys.Add("CODE_LATER");
            return r;
        }
    }
}
