/*
 * Gives 1-based access to the materials of the StructuralModelStore singleton. TryGetMaterial
 * reads without creating, EnsureMaterial grows the collection with default entries up to the index
 * and returns that entry, and ClampSecondary pins a secondary index into 0..99.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Централен безопасен достъп до materials от <see cref="StructuralModelStore"/> (1-базиран index, както AMS/ETABS).
    /// </summary>
    public static class MaterialStoreAccess
    {
        /// <summary>Максимален secondary index в Store.</summary>
        public const int MaxSecondaryIndex = 99;

        public static bool TryGetMaterial(int oneBasedIndex, out StructuralMaterial material)
        {
            material = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.Materials.TryGet(oneBasedIndex, out material);
        }

        /// <summary>
        /// Appends until Count reaches count, taking each new material's Index from the factory
        /// argument; it does not mark the store dirty.
        /// </summary>
        public static void EnsureMaterialCapacity(int count)
        {
            if (count <= 0)
                return;
            IndexedEntityCollection<StructuralMaterial> c = StructuralModelStore.Instance.Model.Materials;
            while (c.Count < count)
                c.Add(new Func<int, StructuralMaterial>(index => new StructuralMaterial { Index = index }));
        }

        public static StructuralMaterial EnsureMaterial(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based material indexing.");
            EnsureMaterialCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Materials[oneBasedIndex];
        }

        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// For example, -1 becomes 0 and 120 becomes MaxSecondaryIndex, 99.
        /// </summary>
        internal static int ClampSecondary(int index) => index < 0 ? 0 : (index > MaxSecondaryIndex ? MaxSecondaryIndex : index);
    }
}
