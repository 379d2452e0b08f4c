/*
 * Gives one-based access to the model's roof sections and roof elements held in
 * StructuralModelStore. Lookups reject zero or negative indexes and return false before the store
 * is consulted. Ensure grows a list with new entries up to the requested slot and returns that
 * slot. Removals, clears and default seeding mark the store dirty, while growth through
 * EnsureCapacity or Ensure does not. Sections supply a default one-layer build-up and a thickness
 * with a 0.2 fallback. Elements resolve their base level from a reference story and copy it to the
 * Z of each point.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Roof section (layer build-up) access.
    /// </summary>
    public static class RoofSectionStoreAccess
    {
        public const int LayerSlots = 20;

        /// <summary>
        /// Index 0 or below returns false with a null section without touching the list.
        /// </summary>
        public static bool TryGet(int oneBasedIndex, out StructuralRoofSection section)
        {
            section = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.RoofSections.TryGet(oneBasedIndex, out section);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0)
                return;
            var list = StructuralModelStore.Instance.Model.RoofSections;
            // Adds entries until Count reaches count, each built by the factory from the index the
            // list passes in; a count already met adds nothing.
            while (list.Count < count)
                list.Add(index => new StructuralRoofSection { Index = index });
        }

        public static StructuralRoofSection Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            // EnsureCapacity has just guaranteed at least oneBasedIndex entries, so this one-based
            // indexer always has a slot to return.
            return StructuralModelStore.Instance.Model.RoofSections[oneBasedIndex];
        }

        public static void EnsureDefaultSection()
        {
            // Does nothing once any section exists, so an existing first section is never
            // overwritten.
            if (StructuralModelStore.Instance.Model.RoofSections.Count >= 1)
                return;
            var section = Ensure(1);
            section.Name = "Roof 1";
            section.LayersNumber = 1;
            // Clearing first leaves exactly one layer, whatever the new section started with.
            section.Layers.Clear();
            section.Layers.Add(new StructuralRoofLayer { Function = "Structure", MaterialIndex = 1, Thickness = 0.2, Structural = 1 });
            // Both thickness fields are set to the layer's 0.2, so GetTotalThickness returns it
            // from its first check.
            section.AllThickness = 0.2;
            section.TotalThickness = 0.2;
            // The draft is copied only after the live fields are filled in, so it starts from the
            // finished default.
            section.CopyLiveToDraft();
            MarkDirty();
        }

        /// <summary>
        /// Takes the first usable value in order: AllThickness, then TotalThickness, then the sum
        /// of layer thicknesses, treating anything at or below 1e-9 as unset. A missing section or
        /// a zero sum gives 0.2. For example, AllThickness 0 and TotalThickness 0.35 return 0.35
        /// without reading the layers.
        /// </summary>
        public static double GetTotalThickness(int oneBasedSection)
        {
            StructuralRoofSection section;
            if (!TryGet(oneBasedSection, out section) || section == null)
                return 0.2;
            if (section.AllThickness > 1e-9)
                return section.AllThickness;
            if (section.TotalThickness > 1e-9)
                return section.TotalThickness;

            double sum = 0;
            // A null Layers list counts as zero thickness and so ends at the 0.2 default.
            if (section.Layers != null)
            {
                for (int i = 0; i < section.Layers.Count; i++)
                    sum += section.Layers[i].Thickness;
            }
            return sum > 1e-9 ? sum : 0.2;
        }

        public static bool IsValidSection(int oneBasedSection)
        {
            StructuralRoofSection section;
            // Only whether the section exists matters; the section found is discarded.
            return oneBasedSection > 0 && TryGet(oneBasedSection, out section);
        }

        public static int Count => StructuralModelStore.Instance.Model.RoofSections.Count;

        /// <summary>
        /// Zero or negative throws, but an index past the end returns quietly; only an actual
        /// removal marks the store dirty.
        /// </summary>
        public static void RemoveAt(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            var list = StructuralModelStore.Instance.Model.RoofSections;
            if (oneBasedIndex > list.Count)
                return;
            list.RemoveAt(oneBasedIndex);
            MarkDirty();
        }

        internal static void MarkDirty() => StructuralModelStore.Instance.MarkDirty();

        internal static void Clear()
        {
            StructuralModelStore.Instance.Model.RoofSections.Clear();
            MarkDirty();
        }
    }

    /// <summary>
    /// Roof element access.
    /// </summary>
    public static class RoofStoreAccess
    {
        /// <summary>
        /// ClampPoint uses this to keep point indexes within 0..39.
        /// </summary>
        public const int PointSlots = 40;

        public static bool TryGet(int oneBasedIndex, out StructuralRoofElement roof)
        {
            roof = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.RoofElements.TryGet(oneBasedIndex, out roof);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0)
                return;
            var list = StructuralModelStore.Instance.Model.RoofElements;
            while (list.Count < count)
                list.Add(index => new StructuralRoofElement { Index = index });
        }

        public static StructuralRoofElement Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.RoofElements[oneBasedIndex];
        }

        public static int Count => StructuralModelStore.Instance.Model.RoofElements.Count;

        
        /// <summary>
        /// Uses the story's level plus LevelOffset only when levelValue exists and story is from 1
        /// to levelValue.Length - 1; otherwise it returns the stored BaseLevel. Story 0 never reads
        /// levelValue[0]. For example, story 2 with levelValue[2] = 3.0 and offset 0.5 gives 3.5.
        /// </summary>
        public static double ResolveBaseLevel(StructuralRoofElement roof)
        {
            if (roof == null)
                return 0;

            double baseLevel = roof.BaseLevel;
            int story = roof.ReferenceStory;
            if (story > 0 && DROWcls.levelValue != null && story < DROWcls.levelValue.Length)
                baseLevel = DROWcls.levelValue[story] + roof.LevelOffset;
            else
                baseLevel = roof.BaseLevel;

            return baseLevel;
        }

        
        /// <summary>
        /// Writes the resolved level back into BaseLevel and then sets Z for points
        /// 1..PointNumbers. Slot 0 is left unchanged, and a PointNumbers of zero or below changes
        /// no point.
        /// </summary>
        public static void ApplyLevelToPoints(StructuralRoofElement roof)
        {
            if (roof == null)
                return;
            double z = ResolveBaseLevel(roof);
            roof.BaseLevel = z;
            int n = roof.PointNumbers;
            for (int p = 1; p <= n; p++)
                roof.PointZ[p] = z;
        }

        internal static void MarkDirty() => StructuralModelStore.Instance.MarkDirty();

        public static void RemoveAt(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            var list = StructuralModelStore.Instance.Model.RoofElements;
            if (oneBasedIndex > list.Count)
                return;
            list.RemoveAt(oneBasedIndex);
            MarkDirty();
        }

        internal static void Clear()
        {
            StructuralModelStore.Instance.Model.RoofElements.Clear();
            MarkDirty();
        }

        /// <summary>
        /// Maps negatives to 0 and anything at 40 or above to 39. For example, -3 becomes 0 and 45
        /// becomes 39.
        /// </summary>
        internal static int ClampPoint(int index) => index < 0 ? 0 : (index >= PointSlots ? PointSlots - 1 : index);
    }
}
