/*
 * Finds, grows and sizes the model's scheme list for the Scheme*1D wrappers, and forwards dirty
 * marking to the shared store.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class SchemeStoreAccess
    {
        public static bool TryGet(int oneBasedIndex, out StructuralScheme scheme)
        {
            scheme = null;
            return oneBasedIndex > 0 && StructuralModelStore.Instance.Model.Schemes.TryGet(oneBasedIndex, out scheme);
        }

        public static void EnsureCapacity(int count)
        {
            var schemes = StructuralModelStore.Instance.Model.Schemes;
            // A zero or negative count adds nothing, because the loop test fails at once.
            while (schemes.Count < count)
                schemes.Add(index => new StructuralScheme { Index = index });
        }

        public static StructuralScheme Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException("oneBasedIndex");

            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Schemes[oneBasedIndex];
        }

        internal static int FacadeLength
        {
            // Length is never below 200: with 10 schemes it is 200, and with 250 schemes it is
            // 251.
            get { return Math.Max(200, StructuralModelStore.Instance.Model.Schemes.Count + 1); }
        }

        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }
    }
}
