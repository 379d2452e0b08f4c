/*
 * Static load-pattern count, linked to the structural model store, plus the Selected,
 * NumberAnalysis and Numbertemp integers.
 */
namespace MIBEZO
{
    internal class Loads
    {
        private static int _number;

        public static int Number
        {
            get => _number;
            // Negative values are stored as 0; a positive count asks the store to ensure capacity
            // for that many load patterns.
            set
            {
                _number = value < 0 ? 0 : value;
                var patterns = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LoadPatterns;
                while (patterns.Count > _number) patterns.RemoveAt(patterns.Count);
                if (_number > 0) MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPatternCapacity(_number);
            }
        }

        public static int Selected;
        public static int NumberAnalysis;
        public static int Numbertemp;
    }
}
