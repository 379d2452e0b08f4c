using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Railing element + type model.
    /// </summary>
    public static class RailingStoreAccess
    {
        public const int PointSlots = 64;

        public static bool TryGet(int oneBasedIndex, out StructuralRailingElement railing)
        {
            railing = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.Railings.TryGet(oneBasedIndex, out railing);
        }

        public static bool TryGetType(int oneBasedIndex, out StructuralRailingType type)
        {
            type = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.RailingTypes.TryGet(oneBasedIndex, out type);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0) return;
            var list = StructuralModelStore.Instance.Model.Railings;
            while (list.Count < count)
                list.Add(index => new StructuralRailingElement { Index = index });
        }

        public static void EnsureTypeCapacity(int count)
        {
            if (count <= 0) return;
            var list = StructuralModelStore.Instance.Model.RailingTypes;
            while (list.Count < count)
                list.Add(index => new StructuralRailingType { Index = index });
        }

        public static StructuralRailingElement Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Railings[oneBasedIndex];
        }

        public static StructuralRailingType EnsureType(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureTypeCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.RailingTypes[oneBasedIndex];
        }

        public static int Count => StructuralModelStore.Instance.Model.Railings.Count;

        public static int TypeCount => StructuralModelStore.Instance.Model.RailingTypes.Count;

        internal static void MarkDirty() => StructuralModelStore.Instance.MarkDirty();

        public static void RemoveAt(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            var list = StructuralModelStore.Instance.Model.Railings;
            if (oneBasedIndex > list.Count) return;
            list.RemoveAt(oneBasedIndex);
            MarkDirty();
        }

        internal static void Clear()
        {
            StructuralModelStore.Instance.Model.Railings.Clear();
            MarkDirty();
        }

        internal static void ClearTypes()
        {
            StructuralModelStore.Instance.Model.RailingTypes.Clear();
            MarkDirty();
        }

        internal static int ClampPoint(int index) => index < 0 ? 0 : (index >= PointSlots ? PointSlots - 1 : index);

        /// <summary>
        /// Seed the types pool with sensible defaults if it's still empty.
        /// </summary>
        public static void EnsureDefaultTypes()
        {
            // Seeds only when the pool is empty, so user-edited types are never overwritten.
            if (StructuralModelStore.Instance.Model.RailingTypes.Count > 0) return;
            // Slot 1 gets the classic preset, slot 2 rails only and slot 3 dense infill; the kind
            // argument decides the preset, not the slot.
            SeedDefault(EnsureType(1), 1, 0);
            SeedDefault(EnsureType(2), 2, 1);
            SeedDefault(EnsureType(3), 3, 2);
            // Selection indices are raised to at least 1 so they point at a seeded slot.
            if (RailingS.SelectedToDraw < 1) RailingS.SelectedToDraw = 1;
            if (RailingS.Selected < 1) RailingS.Selected = 1;
            MarkDirty();
        }

        private static void SeedDefault(StructuralRailingType t, int index, int kind)
        {
            if (t == null) return;
            t.Index = index;
            if (kind == 1)
            {
                // Rails only
                t.Name = "Railing 100 (rails only)";
                t.Height = 1.00;
                t.PostSpacing = 1.00;
                t.PostSize = 0.04;
                t.RailSize = 0.03;
                t.BarSize = 0.012;
                t.BottomRailZ = 0.05;
                t.InfillSpacing = 0.12;
                t.InfillKind = 1;
                t.HasMidRail = 1;
                t.HorizontalRailCount = 3;
                t.InfillFromRail = 1;
                t.InfillToRail = 3;
            }
            else if (kind == 2)
            {
                // Dense infill
                t.Name = "Railing 90 (dense)";
                t.Height = 0.90;
                t.PostSpacing = 0.80;
                t.PostSize = 0.04;
                t.RailSize = 0.03;
                t.BarSize = 0.010;
                t.BottomRailZ = 0.05;
                t.InfillSpacing = 0.08;
                t.InfillKind = 0;
                t.HasMidRail = 1;
                t.HorizontalRailCount = 3;
                t.InfillFromRail = 1;
                t.InfillToRail = 3;
            }
            else
            {
                // Classic rails + bars
                t.Name = "Railing 100";
                t.Height = 1.00;
                t.PostSpacing = 1.00;
                t.PostSize = 0.04;
                t.RailSize = 0.03;
                t.BarSize = 0.012;
                t.BottomRailZ = 0.05;
                t.InfillSpacing = 0.12;
                t.InfillKind = 0;
                t.HasMidRail = 1;
                t.HorizontalRailCount = 3;
                t.InfillFromRail = 1;
                t.InfillToRail = 3;
            }
        }

        /// <summary>
        /// Replace the type pool wholesale from the draft view. Caller is
        /// expected to have already validated + clamped the draft. Indexes
        /// are reset 1..N to match position.
        /// </summary>
        public static void ReplaceTypes(IList<StructuralRailingType> draft)
        {
            if (draft == null) return;
            int n = draft.Count;
            // An empty draft does not leave the pool empty; the defaults are reseeded.
            if (n < 1)
            {
                ClearTypes();
                EnsureDefaultTypes();
                return;
            }

            // Make sure the store has a slot for every row, then rewrite each.
            EnsureTypeCapacity(n);
            var store = StructuralModelStore.Instance.Model.RailingTypes;

            // Shrink to match the new draft count first so a removed row
            // doesn't leave a stale type behind.
            while (store.Count > n)
                store.RemoveAt(store.Count);

            // A null draft row keeps whatever was already in that slot, including its Index.
            for (int i = 0; i < n; i++)
            {
                var dst = EnsureType(i + 1);
                var src = draft[i];
                if (src == null) continue;
                CopyType(src, dst);
                // Index is rewritten after copying because CopyType does not touch Index, so a
                // dragged row would otherwise keep its old id.
                dst.Index = i + 1; // position is authoritative
            }
            MarkDirty();
        }

        public static void CopyType(StructuralRailingType src, StructuralRailingType dst)
        {
            if (src == null || dst == null) return;
            dst.Name = src.Name ?? "";
            dst.Height = src.Height;
            dst.PostSpacing = src.PostSpacing;
            dst.PostSize = src.PostSize;
            dst.RailSize = src.RailSize;
            dst.BarSize = src.BarSize;
            dst.BottomRailZ = src.BottomRailZ;
            dst.InfillSpacing = src.InfillSpacing;
            // InfillKind is folded to 0 or 1 and HasMidRail to 0 or 1; any value other than 1, or
            // other than 0 respectively, collapses.
            dst.InfillKind = src.InfillKind == 1 ? 1 : 0;
            dst.HasMidRail = src.HasMidRail != 0 ? 1 : 0;
            dst.HorizontalRailCount = src.HorizontalRailCount;
            dst.InfillFromRail = src.InfillFromRail;
            dst.InfillToRail = src.InfillToRail;
            dst.NormalizeRailLayout();
        }

        /// <summary>
        /// Blend a single element's settings with a named type. The run
        /// picks up its type's index, height and post spacing, but keeps
        /// everything else.
        /// </summary>
        public static void ApplyTypeToElement(StructuralRailingElement r, StructuralRailingType t)
        {
            if (r == null) return;
            // With no type, only out-of-range values are replaced, so in-range element values stay
            // as they are.
            if (t == null)
            {
                // Fall back to something legal to avoid dividing by zero.
                if (r.TypeIndex < 1) r.TypeIndex = 1;
                if (r.Height < 0.10) r.Height = 1.00;
                if (r.PostSpacing < 0.20) r.PostSpacing = 1.00;
                return;
            }
            // A type without a positive Index leaves the element's TypeIndex as it was.
            r.TypeIndex = t.Index > 0 ? t.Index : r.TypeIndex;
            // Heights of 0.10 or less and spacings of 0.20 or less fall back to 1.00.
            r.Height = t.Height > 0.10 ? t.Height : 1.00;
            r.PostSpacing = t.PostSpacing > 0.20 ? t.PostSpacing : 1.00;
        }

        /// <summary>
        /// Resolve the type for an element, defaulting to the current
        /// SelectedToDraw slot or slot 1 if unset or out-of-range.
        /// </summary>
        public static bool TryResolveType(StructuralRailingElement r, out StructuralRailingType type)
        {
            type = null;
            if (r == null) return false;
            int idx = r.TypeIndex;
            // An unset type index falls back to the current SelectedToDraw slot, and then to slot
            // 1 if that slot is missing.
            if (idx < 1) idx = RailingS.SelectedToDraw;
            if (TryGetType(idx, out type) && type != null) return true;
            if (TryGetType(1, out type) && type != null) return true;
            type = null;
            return false;
        }

        /// <summary>Return how many elements still use the given type slot.</summary>
        public static int CountUsingType(int typeIndex)
        {
            if (typeIndex < 1) return 0;
            int n = 0;
            for (int i = 1; i <= Count; i++)
            {
                StructuralRailingElement r;
                if (!TryGet(i, out r) || r == null) continue;
                if (r.TypeIndex == typeIndex) n++;
            }
            return n;
        }

        /// <summary>
        /// After reordering the types draft, walk elements and rewrite
        /// their TypeIndex to match the old-id -> new-position mapping.
        /// </summary>
        public static void RemapInstancesFromDraft(IList<StructuralRailingType> draft)
        {
            // The draft rows still carry their old Index here, so this must run before
            // ReplaceTypes renumbers them.
            if (draft == null || draft.Count == 0) return;
            var map = new Dictionary<int, int>();
            for (int i = 0; i < draft.Count; i++)
            {
                var r = draft[i];
                if (r == null) continue;
                int oldId = r.Index;
                if (oldId < 1) continue;
                // When an old id repeats, its first position wins.
                if (!map.ContainsKey(oldId))
                    map[oldId] = i + 1;
            }
            if (map.Count == 0) return;

            for (int i = 1; i <= Count; i++)
            {
                StructuralRailingElement r;
                if (!TryGet(i, out r) || r == null) continue;
                int newIdx;
                // Elements whose type is not in the draft keep their TypeIndex, which may then
                // point at a different or missing slot.
                if (!map.TryGetValue(r.TypeIndex, out newIdx)) continue;
                if (newIdx < 1) continue;
                r.TypeIndex = newIdx;
            }
            MarkDirty();
        }

        /// <summary>
        /// Sync each instance's authored Height/PostSpacing to match its
        /// resolved type whenever the caller has just changed a type but
        /// wants all its instances updated to reflect the new values.
        /// </summary>
        public static void SyncInstancesFromTypes()
        {
            // Overwrites any per-element Height and PostSpacing with the values from the element's
            // resolved type.
            for (int i = 1; i <= Count; i++)
            {
                StructuralRailingElement r;
                if (!TryGet(i, out r) || r == null) continue;
                StructuralRailingType t;
                if (TryResolveType(r, out t) && t != null)
                    ApplyTypeToElement(r, t);
            }
            MarkDirty();
        }

        /// <summary>
        /// Assigns the type at <paramref name="typeIndex"/> to the railing at
        /// <paramref name="cursorIndex"/> (which becomes selected) and to every
        /// selected railing. Returns false if the type slot is missing or no
        /// railing was changed; otherwise makes the type the current one and
        /// marks the store dirty.
        /// </summary>
        public static bool AssignSelectedType(int typeIndex, int cursorIndex)
        {
            StructuralRailingType proxy;
            if (typeIndex < 1 || !TryGetType(typeIndex, out proxy) || proxy == null)
                return false;

            bool any = false;

            StructuralRailingElement cur;
            // The cursor railing is selected first, so the loop below applies the type to it a
            // second time; that is harmless because the result is the same.
            if (cursorIndex > 0 && TryGet(cursorIndex, out cur) && cur != null)
            {
                cur.Selected = 1;
                ApplyTypeToElement(cur, proxy);
                any = true;
            }

            for (int i = 1; i <= Count; i++)
            {
                StructuralRailingElement r;
                if (!TryGet(i, out r) || r == null) continue;
                if (r.Selected != 1) continue;
                ApplyTypeToElement(r, proxy);
                any = true;
            }

            // Selection state is changed only when at least one railing received the type.
            if (!any) return false;

            RailingS.Selected = typeIndex;
            RailingS.SelectedToDraw = typeIndex;
            MarkDirty();
            return true;
        }

        public static bool SelectForTypeMenu(int railingIndex)
        {
            StructuralRailingElement r;
            if (!TryGet(railingIndex, out r) || r == null) return false;
            r.Selected = 1;
            int t = r.TypeIndex;
            // An element with no type opens the menu on slot 1.
            if (t < 1) t = 1;
            RailingS.Selected = t;
            RailingS.SelectedToDraw = t;
            MarkDirty();
            return true;
        }

        public static int ClampSelectedToDraw()
        {
            // Defaults are seeded first, so the type count seen below is at least 3 whenever the
            // pool was empty.
            EnsureDefaultTypes();
            int n = TypeCount;
            if (n < 1) return 1;
            // An out-of-range selection resets to 1, not to the nearest valid slot.
            if (RailingS.SelectedToDraw < 1 || RailingS.SelectedToDraw > n)
                RailingS.SelectedToDraw = 1;
            return RailingS.SelectedToDraw;
        }
    }
}
