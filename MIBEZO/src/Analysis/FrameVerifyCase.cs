/*
 * Holds one verification result: quantity, computed and reference values, relative error, pass
 * flag and note.
 */
namespace MIBEZO.Analysis
{
    public sealed class FrameVerifyCase
    {
        public string Id;
        public string Name;
        public string Quantity;
        public double Computed;
        public double Reference;
        public double RelError;
        public bool Pass;
        public string Note;
    }
}
