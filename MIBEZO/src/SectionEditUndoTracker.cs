using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Undo tracking for model edits made through the Section module and the
    /// plugin API. Those paths mutate the store's collections in place, which
    /// the position-based history cannot express.
    ///
    /// Each edit records a reference to the added/removed object together
    /// with its history position. When a snapshot is restored, an edit made
    /// AFTER the restored position is reconciled: if the object is still the
    /// most recent one added (and is therefore unreferenced by anything
    /// saved) it is detached from the collection instead of re-added, so the
    /// section/material numbering stays contiguous. If the object is no
    /// longer the most recent one, the undo history has branched and the
    /// entry is dropped - the object stays reachable, and counting a phantom
    /// number for it would corrupt or crash list views on later edits.
    /// </summary>
    internal static class SectionEditUndoTracker
    {
        /// <summary>
        /// Records a section add at its one-based index so a later snapshot restore can detach or
        /// re-add it.
        /// </summary>
        internal static void TrackSection(int index, MIBEZO.Classes.StructuralSection s)
        {
            Track(true, index, s);
        }

        internal static void TrackMaterial(int index, MIBEZO.Classes.StructuralMaterial m)
        {
            Track(false, index, m);
        }

        /// <summary>
        /// Any stashed entry, and any same-kind entry at or above the new index, is removed before
        /// the new entry is added. This leaves at most one live entry per kind and index.
        /// </summary>
        private static void Track(bool isSection, int index, object item)
        {
            // Editing an item above a tracked add truncates the redo branch
            // in the history; drop the now-meaningless entries too.
            entries.RemoveAll(e => e.Stashed ||
                                   (e.IsSection == isSection && e.Index >= index));

            // Position is the history position current at the time of the edit. OnSnapshotRestored
            // compares it with the restored position to decide whether the edit was undone or
            // redone.
            entries.Add(new Entry
            {
                IsSection = isSection,
                Index = index,
                Item = item,
                Position = Myglobals.TempSelectedFile
            });
        }

        /// <summary>
        /// This count is the highest one-based index in use. A tracked item is the most recent one
        /// only when its Index equals this value.
        /// </summary>
        private static int Count(bool isSection)
        {
            return isSection ? Section.Number : Material.Number;
        }

        /// <summary>
        /// Returns null when the store has no item at the index. The caller compares references, so
        /// a missing item never matches a tracked one.
        /// </summary>
        private static object Get(bool isSection, int index)
        {
            if (isSection)
            {
                MIBEZO.Classes.StructuralSection s;
                return SectionStoreAccess.TryGetSection(index, out s) ? (object)s : null;
            }
            MIBEZO.Classes.StructuralMaterial m;
            return MaterialStoreAccess.TryGetMaterial(index, out m) ? (object)m : null;
        }

        internal static void OnSnapshotRestored(int position)
        {
            try
            {
                // Sections are processed before materials. Each kind is matched only against its
                // own counter and entries.
                foreach (bool isSection in new[] { true, false })
                {
                    // 1. Entries rolled back: detach the object if it is the
                    //    most recent one added, otherwise drop the entry.
                    for (int i = entries.Count - 1; i >= 0; i--)
                    {
                        Entry e = entries[i];
                        // Only live entries at or after the restored position have been rolled
                        // back. Entries before it are still part of the restored state.
                        if (e.IsSection != isSection || e.Stashed || e.Position < position) continue;

                        // Both tests must pass: the item must be the last one in use and the same
                        // object as the one stored. For example, with Index 5 and Section.Number
                        // 7, the entry is dropped.
                        if (e.Index != Count(isSection) || Get(isSection, e.Index) != e.Item)
                        {
                            // The tracked object is no longer reachable at its
                            // position (the undone-past history branched): drop.
                            entries.RemoveAt(i);
                            continue;
                        }

                        if (isSection)
                        {
                            // Decrementing the counter detaches the item without touching
                            // references. With Index 5, Number becomes 4 and the next add gets 5
                            // again.
                            Section.Number = e.Index - 1;
                            Section.Numberd = Section.Number;
                        }
                        else
                        {
                            Material.Number = e.Index - 1;
                            Material.Numberd = Material.Number;
                        }
                        // A stashed entry keeps the object so the redo pass can restore the same
                        // instance.
                        e.Stashed = true;
                    }

                    // 2. Entries redone: re-add the detached object.
                    for (int i = 0; i < entries.Count; i++)
                    {
                        Entry e = entries[i];
                        // Only detached entries whose edit lies before the restored position are
                        // re-added.
                        if (e.IsSection != isSection || !e.Stashed || e.Position >= position) continue;

                        // Re-adding only at Count + 1 keeps numbering contiguous. An entry whose
                        // slot is not next is skipped and stays stashed.
                        if (e.Index != Count(isSection) + 1) continue;

                        if (isSection)
                        {
                            var s = (MIBEZO.Classes.StructuralSection)e.Item;
                            StructuralModelStore.Instance.Model.Sections.Add(ix =>
                            {
                                // The store assigns the index. Writing it back keeps the object
                                // consistent with its new slot.
                                s.Index = ix;
                                return s;
                            });
                            Section.Numberd = Section.Number;
                        }
                        else
                        {
                            var m = (MIBEZO.Classes.StructuralMaterial)e.Item;
                            StructuralModelStore.Instance.Model.Materials.Add(ix =>
                            {
                                m.Index = ix;
                                return m;
                            });
                            Material.Numberd = Material.Number;
                        }
                        e.Stashed = false;
                    }
                }

                // Runs once after both kinds, even if nothing changed.
                StructuralModelStore.Instance.MarkDirty();
            }
            catch { }
        }

        private sealed class Entry
        {
            public bool IsSection;
            public int Index;
            public object Item;
            public int Position;
            public bool Stashed;
        }

        private static readonly List<Entry> entries = new List<Entry>();
    }
}
