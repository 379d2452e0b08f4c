/*
 * Static load-combination count, linked to the structural model store, plus the Selected and
 * Numbertemp integers.
 */
namespace MIBEZO
{
    internal class LoadsCombination
    {
        private static int _number;

        public static int Number
        {
            get => _number;
            // Negative values are stored as 0; a positive count asks the store to ensure capacity
            // for that many combinations.
            set
            {
                _number = value < 0 ? 0 : value;
                var combos = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LoadCombinations;
                while (combos.Count > _number) combos.RemoveAt(combos.Count);
                if (_number > 0) MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombinationCapacity(_number);
            }
        }

        public static int Selected;
        public static int Numbertemp;
    }
}
