namespace MIBEZO
{
    /// <summary>
    /// Outcome of ShellDivideService.Validate/Execute. Success false with a Message means the
    /// divide was refused or failed; the counts report the candidate slabs, the cutters found,
    /// the slabs attempted and the parent slabs replaced by their parts.
    /// </summary>
    public class ShellDivideResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int CandidateShells { get; set; }
        public int CutterCount { get; set; }
        public int AttemptedShells { get; set; }
        public int ParentsReplaced { get; set; }
    }
}
