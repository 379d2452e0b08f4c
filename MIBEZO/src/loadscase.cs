/*
 * Static load-case count, linked to the structural model store, plus the NumberAnalysis and
 * Selected integers.
 */
namespace MIBEZO
{
    internal class LoadsCase
    {
        private static int _number;

        public static int Number
        {
            get => _number;
            // Negative values are stored as 0; a positive count asks the store to ensure capacity
            // for that many load cases.
            set
            {
                _number = value < 0 ? 0 : value;
                var cases = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LoadCases;
                while (cases.Count > _number) cases.RemoveAt(cases.Count);
                if (_number > 0) MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCaseCapacity(_number);
            }
        }

        public static int NumberAnalysis;
        public static int Selected;
    }
}
