using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Count of the architectural walls. The model's list is the source of truth, as for
    /// Shell.Number: the getter reads the list count, the setter trims or grows the list.
    /// </summary>
    class ShellArch
    {
        private static int _number;

        public static int Number
        {
            get
            {
                _number = StructuralModelStore.Instance.Model.ShellArchElements.Count;
                return _number;
            }
            set
            {
                // Negative requests are clamped to zero.
                _number = value < 0 ? 0 : value;

                var elements = StructuralModelStore.Instance.Model.ShellArchElements;
                while (elements.Count > _number)
                    elements.RemoveAt(elements.Count);

                if (_number > 0)
                    ShellArchStoreAccess.EnsureShellArchCapacity(_number);
            }
        }
    }
}
