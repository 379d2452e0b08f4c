/*
 * Gives one-based access to the model's PileFoundations list, which holds both catalog definitions
 * (IsDefinition) and placed instances. DefinitionToPlace is a slot number in that same list, so
 * Add, RemoveAt and ReplaceAll must keep it pointing at the right entry. EnsureDefaultDefinition
 * and DefinitionOrDefault create a "PF1" definition when none exists. SnapshotDefinitions and
 * CommitDefinitions hand definition lists to and from editing with their shell, joint and section
 * links cleared. CommitDefinitions rebuilds the store with definitions first and placed instances
 * after.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// One-based access to PileFoundations.
    /// </summary>
    public static class PileFoundationStoreAccess
    {
        /// <summary>Selected catalog slot for new placements.</summary>
        public static int DefinitionToPlace;

        /// <summary>
        /// Slots 0 and below are rejected before the store is asked.
        /// </summary>
        public static bool TryGet(int oneBasedIndex, out StructuralPileFoundation item)
        {
            item = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.PileFoundations.TryGet(oneBasedIndex, out item);
        }

        /// <summary>
        /// The stored object is always a new instance copied from source, never the caller's
        /// object. Its Index is set to the slot the store assigns.
        /// </summary>
        public static StructuralPileFoundation Add(StructuralPileFoundation source)
        {
            var created = StructuralModelStore.Instance.Model.PileFoundations.Add(
                index =>
                {
                    var pf = new StructuralPileFoundation();
                    if (source != null)
                        pf.CopyFrom(source);
                    pf.Index = index;
                    return pf;
                });
            MarkDirty();
            return created;
        }

        /// <summary>
        /// Out-of-range slots are ignored. DefinitionToPlace is cleared when its own slot is
        /// removed, and shifted down when it lies after the removed slot; for example, 5 becomes 4
        /// after removing slot 3.
        /// </summary>
        public static void RemoveAt(int oneBasedIndex)
        {
            var items = StructuralModelStore.Instance.Model.PileFoundations;
            if (oneBasedIndex < 1 || oneBasedIndex > items.Count)
                return;
            items.RemoveAt(oneBasedIndex);
            if (DefinitionToPlace == oneBasedIndex)
                DefinitionToPlace = 0;
            else if (DefinitionToPlace > oneBasedIndex)
                DefinitionToPlace--;
            MarkDirty();
        }

        /// <summary>Drawing uses PileFoundations[DefinitionToPlace]; keep a valid definition.</summary>
        public static void EnsureDefaultDefinition()
        {
            var items = StructuralModelStore.Instance.Model.PileFoundations;
            for (int i = 1; i <= items.Count; i++)
            {
                if (items[i] != null && items[i].IsDefinition)
                {
                    // The current choice is kept when it already points at a definition. Otherwise
                    // it moves to the first definition found.
                    if (DefinitionToPlace < 1 || DefinitionToPlace > items.Count || !items[DefinitionToPlace].IsDefinition)
                        DefinitionToPlace = i;
                    return;
                }
            }

            // Reached only when the list holds no definition at all.
            var pf = Add(new StructuralPileFoundation { Name = "PF1" });
            PileFoundationGeometry.ApplySuggestedCap(pf);
            DefinitionToPlace = pf.Index;
        }

        public static StructuralPileFoundation DefinitionOrDefault()
        {
            EnsureDefaultDefinition();
            StructuralPileFoundation def;
            // A fallback scan follows in case the selected slot does not hold a definition. Null
            // is returned only when no definition is found.
            if (TryGet(DefinitionToPlace, out def) && def != null && def.IsDefinition)
                return def;
            var items = StructuralModelStore.Instance.Model.PileFoundations;
            for (int i = 1; i <= items.Count; i++)
            {
                if (items[i] == null || !items[i].IsDefinition)
                    continue;
                DefinitionToPlace = i;
                return items[i];
            }

            return null;
        }

        /// <summary>After an analysis shell is removed, fix indices and drop orphaned sources.</summary>
        public static void RemapAfterShellRemoved(int deletedIndex)
        {
            if (deletedIndex <= 0)
                return;
            var items = StructuralModelStore.Instance.Model.PileFoundations;
            // The loop walks backwards, so removing an entry does not skip the one after it.
            // Entries on the deleted shell are dropped, and higher shell indices shift down, so
            // shell 5 becomes 4 when shell 3 is removed.
            for (int i = items.Count; i >= 1; i--)
            {
                var pf = items[i];
                if (pf == null)
                    continue;
                if (pf.ShellIndex == deletedIndex)
                    items.RemoveAt(i);
                else if (pf.ShellIndex > deletedIndex)
                    pf.ShellIndex--;
            }
        }

        /// <summary>Replaces the whole list (undo/project restore).</summary>
        public static void ReplaceAll(IList<StructuralPileFoundation> items)
        {
            var store = StructuralModelStore.Instance.Model.PileFoundations;
            // The store is emptied from the end.
            while (store.Count > 0)
                store.RemoveAt(store.Count);
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Source objects are stored as they are, not copied, and only their Index is
                    // overwritten. Null entries become blank foundations.
                    var src = items[i] ?? new StructuralPileFoundation();
                    store.Add(index =>
                    {
                        src.Index = index;
                        return src;
                    });
                }
            }

            // The selection is reset to the first definition, or 0 when there is none.
            DefinitionToPlace = 0;
            for (int i = 1; i <= store.Count; i++)
            {
                if (store[i] != null && store[i].IsDefinition)
                {
                    DefinitionToPlace = i;
                    break;
                }
            }
        }

        /// <summary>One-based copy for undo/project save (null at 0).</summary>
        public static List<StructuralPileFoundation> SnapshotDefinitions()
        {
            // Slot 0 holds null, so list positions match the store's one-based numbering.
            var list = new List<StructuralPileFoundation> { null };
            var items = StructuralModelStore.Instance.Model.PileFoundations;
            for (int i = 1; i <= items.Count; i++)
            {
                if (items[i] == null || !items[i].IsDefinition)
                    continue;
                var pf = new StructuralPileFoundation();
                pf.CopyFrom(items[i]);
                // Copies are cut loose from any shell, joint or footing section.
                pf.ShellIndex = 0;
                pf.JointIndex = 0;
                pf.FootingSectionIndex = 0;
                list.Add(pf);
            }

            return list;
        }

        /// <summary>Replaces definition templates only; placed instances are kept.</summary>
        public static void CommitDefinitions(List<StructuralPileFoundation> definitions, int selectedToDraw)
        {
            // Placed instances are copied first because ReplaceAll below empties the store.
            var placed = new List<StructuralPileFoundation>();
            var items0 = StructuralModelStore.Instance.Model.PileFoundations;
            for (int i = 1; i <= items0.Count; i++)
            {
                if (items0[i] == null || items0[i].IsDefinition)
                    continue;
                var p = new StructuralPileFoundation();
                p.CopyFrom(items0[i]);
                placed.Add(p);
            }

            var defs = new List<StructuralPileFoundation>();
            if (definitions != null)
            {
                // Reading starts at 1 to skip the null slot 0 used by SnapshotDefinitions. A blank
                // name is filled from the list position, so a blank definitions[2] becomes "PF2".
                for (int i = 1; i < definitions.Count; i++)
                {
                    if (definitions[i] == null)
                        continue;
                    var d = new StructuralPileFoundation();
                    d.CopyFrom(definitions[i]);
                    d.ShellIndex = 0;
                    d.JointIndex = 0;
                    d.FootingSectionIndex = 0;
                    if (string.IsNullOrWhiteSpace(d.Name))
                        d.Name = "PF" + i.ToString(CultureInfo.InvariantCulture);
                    defs.Add(d);
                }
            }

            if (defs.Count == 0)
            {
                var dflt = new StructuralPileFoundation { Name = "PF1" };
                PileFoundationGeometry.ApplySuggestedCap(dflt);
                defs.Add(dflt);
            }

            // Definitions take the first slots and placed instances follow.
            for (int i = 0; i < placed.Count; i++)
                defs.Add(placed[i]);
            ReplaceAll(defs);

            int defCount = 0;
            for (int i = 1; i <= StructuralModelStore.Instance.Model.PileFoundations.Count; i++)
            {
                if (StructuralModelStore.Instance.Model.PileFoundations[i] != null && StructuralModelStore.Instance.Model.PileFoundations[i].IsDefinition)
                    defCount++;
            }

            // A selectedToDraw outside 1 to the number of definitions falls back to 1.
            if (selectedToDraw < 1 || selectedToDraw > defCount)
                selectedToDraw = 1;
            DefinitionToPlace = selectedToDraw;
            MarkDirty();
        }

        public static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }
    }
}
