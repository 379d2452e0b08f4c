/*
 * Gives 1-based access to six collections in the shared structural model: door, window and opening
 * types, and the doors, windows and openings placed on shell walls. The TryGet methods reject
 * indices below 1 and never add entries. The Ensure methods pad a collection with new entries up
 * to the requested index and then return that entry. ReplaceDoorTypes and ReplaceWindowTypes
 * resize a type list to match a draft and copy the draft's values in, normalising some fields. The
 * default-type methods seed a collection only when it is empty, and RemapAfterWallRemoved keeps
 * placed openings in step when a wall is deleted.
 */
using MIBEZO.Classes;
using System;
using System.Collections.Generic;

namespace MIBEZO.Core.Model
{
    /// <summary>1-based access to arch door/window/opening types and the shell openings placed on walls.</summary>
    public static class ArchOpeningStoreAccess
    {
        /// <summary>
        /// For i below 1 the short-circuit skips the store lookup entirely.
        /// </summary>
        public static bool TryGetDoorType(int i, out StructuralArchDoorType t)
        {
            // The out value has to be assigned before the short-circuit can return false, so it
            // stays null for rejected indices.
            t = null;
            return i > 0 && StructuralModelStore.Instance.Model.ArchDoorTypes.TryGet(i, out t);
        }

        public static bool TryGetWindowType(int i, out StructuralArchWindowType t)
        {
            t = null;
            return i > 0 && StructuralModelStore.Instance.Model.ArchWindowTypes.TryGet(i, out t);
        }

        public static bool TryGetDoor(int i, out StructuralShellArchDoor d)
        {
            d = null;
            return i > 0 && StructuralModelStore.Instance.Model.ShellArchDoors.TryGet(i, out d);
        }

        public static bool TryGetWindow(int i, out StructuralShellArchWindow w)
        {
            w = null;
            return i > 0 && StructuralModelStore.Instance.Model.ShellArchWindows.TryGet(i, out w);
        }

        public static bool TryGetOpeningType(int i, out StructuralArchOpeningType t)
        {
            t = null;
            return i > 0 && StructuralModelStore.Instance.Model.ArchOpeningTypes.TryGet(i, out t);
        }

        public static bool TryGetOpening(int i, out StructuralShellArchOpening o)
        {
            o = null;
            return i > 0 && StructuralModelStore.Instance.Model.ShellArchOpenings.TryGet(i, out o);
        }

        /// <summary>
        /// Appends types until Count reaches count, so the list only ever grows. A count at or
        /// below the current size, or of 0 or less, changes nothing. Example: with Count 1 and
        /// count 3, two types are added, each named from the index passed to the factory, such as
        /// D2 and D3. Growing capacity does not mark the store dirty.
        /// </summary>
        public static void EnsureDoorTypeCapacity(int count)
        {
            // Returns early on a count of 0 or less, so the store collection is not read.
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.ArchDoorTypes;
            while (c.Count < count) c.Add(index => new StructuralArchDoorType { Index = index, Name = "D" + index });
        }

        public static void EnsureWindowTypeCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.ArchWindowTypes;
            while (c.Count < count) c.Add(index => new StructuralArchWindowType { Index = index, Name = "W" + index });
        }

        /// <summary>
        /// New placed doors get only an Index; no wall or type is set here.
        /// </summary>
        public static void EnsureDoorCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.ShellArchDoors;
            while (c.Count < count) c.Add(index => new StructuralShellArchDoor { Index = index });
        }

        public static void EnsureWindowCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.ShellArchWindows;
            while (c.Count < count) c.Add(index => new StructuralShellArchWindow { Index = index });
        }

        public static void EnsureOpeningTypeCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.ArchOpeningTypes;
            while (c.Count < count) c.Add(index => new StructuralArchOpeningType { Index = index, Name = "O" + index });
        }

        public static void EnsureOpeningCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.ShellArchOpenings;
            while (c.Count < count) c.Add(index => new StructuralShellArchOpening { Index = index });
        }

        /// <summary>
        /// Grows the list to at least i entries and then indexes it. When i is 0 or less, the
        /// growth step is skipped and the indexer is reached directly.
        /// </summary>
        public static StructuralArchDoorType EnsureDoorType(int i) { EnsureDoorTypeCapacity(i); return StructuralModelStore.Instance.Model.ArchDoorTypes[i]; }
        public static StructuralArchWindowType EnsureWindowType(int i) { EnsureWindowTypeCapacity(i); return StructuralModelStore.Instance.Model.ArchWindowTypes[i]; }

        /// <summary>
        /// Replaces <see cref="StructuralModel.ArchDoorTypes"/> with a copy of <paramref name="draft"/> (row 0 = first type).
        /// If the list is empty, defaults are applied when the store holds no types.
        /// </summary>
        public static void ReplaceDoorTypes(IList<StructuralArchDoorType> draft)
        {
            // A null draft is ignored: the store is neither changed nor marked dirty.
            if (draft == null) return;
            var n = draft.Count;
            // An empty draft does not clear the store. It only seeds the default door types, and
            // only when no door types exist yet.
            if (n < 1)
            {
                EnsureDefaultDoorTypes();
                return;
            }

            // Growing first and then trimming leaves exactly n entries. Example: a store of 5 with
            // a draft of 3 removes entries 5 and then 4; a store of 1 with a draft of 3 adds
            // entries 2 and 3.
            EnsureDoorTypeCapacity(n);
            var coll = StructuralModelStore.Instance.Model.ArchDoorTypes;
            while (coll.Count > n) coll.RemoveAt(coll.Count);

            // Draft row r is written to store index r + 1.
            for (var r = 0; r < n; r++)
            {
                var dst = EnsureDoorType(r + 1);
                var s = draft[r];
                // A null row is skipped, so that slot keeps what it already held, or stays a fresh
                // entry if it was just added.
                if (s == null) continue;
                // Index is rewritten so it matches the slot, whatever value the draft row carried.
                dst.Index = r + 1;
                dst.Name = s.Name ?? "";
                dst.Width = s.Width;
                dst.Height = s.Height;
                dst.Thickness = s.Thickness;
                dst.Depth = s.Depth;
                // A swing of 0 or less falls back to 90 degrees. For example, -30 becomes 90,
                // while 45 is kept.
                dst.SwingDegrees = s.SwingDegrees > 0 ? s.SwingDegrees : 90.0;
                // The leaf count is passed through ArchDoorTypeSketch.NormalizedLeafCount instead
                // of being copied raw.
                dst.LeafCount = ArchDoorTypeSketch.NormalizedLeafCount(s.LeafCount);
            }

            // The store is marked dirty once, after all rows are copied.
            MarkDirty();
        }

        /// <summary>Same as <see cref="ReplaceDoorTypes"/> for <see cref="StructuralArchWindowType"/>.</summary>
        public static void ReplaceWindowTypes(IList<StructuralArchWindowType> draft)
        {
            // Handles null and empty drafts the same way as ReplaceDoorTypes, except that an empty
            // draft seeds a single default window type.
            if (draft == null) return;
            var n = draft.Count;
            if (n < 1)
            {
                EnsureDefaultWindowTypes();
                return;
            }

            EnsureWindowTypeCapacity(n);
            var coll = StructuralModelStore.Instance.Model.ArchWindowTypes;
            while (coll.Count > n) coll.RemoveAt(coll.Count);

            for (var r = 0; r < n; r++)
            {
                var dst = EnsureWindowType(r + 1);
                var s = draft[r];
                if (s == null) continue;
                dst.Index = r + 1;
                dst.Name = s.Name ?? "";
                dst.Width = s.Width;
                dst.Height = s.Height;
                dst.Thickness = s.Thickness;
                dst.Depth = s.Depth;
                dst.SillHeight = s.SillHeight;
                dst.Shape = s.Shape;
                dst.Diameter = s.Diameter;
                dst.ArchRise = s.ArchRise;
                dst.ArchRadius = s.ArchRadius;
                // Muntin counts are clamped to at least 1, and DivideArch is coerced to 0 or 1.
                // Example: MuntinCols 0 becomes 1, and DivideArch 5 becomes 1.
                dst.MuntinCols = s.MuntinCols < 1 ? 1 : s.MuntinCols;
                dst.MuntinRows = s.MuntinRows < 1 ? 1 : s.MuntinRows;
                dst.DivideArch = s.DivideArch != 0 ? 1 : 0;
                // A muntin thickness of 0 or less falls back to 0.04.
                dst.MuntinThickness = s.MuntinThickness > 0 ? s.MuntinThickness : 0.04;
                // Muntin position lists are copied into new lists, so later edits to the draft's
                // lists do not reach the stored type. A null list stays null.
                dst.MuntinV = s.MuntinV == null ? null : new List<double>(s.MuntinV);
                dst.MuntinH = s.MuntinH == null ? null : new List<double>(s.MuntinH);
                if (s.MuntinSegs == null) dst.MuntinSegs = null;
                else
                {
                    // Segments are cloned one by one and null segments are dropped, so the stored
                    // list can be shorter than the draft's list.
                    dst.MuntinSegs = new List<StructuralArchMuntinSeg>(s.MuntinSegs.Count);
                    for (int k = 0; k < s.MuntinSegs.Count; k++)
                    {
                        if (s.MuntinSegs[k] != null) dst.MuntinSegs.Add(s.MuntinSegs[k].Clone());
                    }
                }
            }

            MarkDirty();
        }

        public static StructuralShellArchDoor EnsureDoor(int i) { EnsureDoorCapacity(i); return StructuralModelStore.Instance.Model.ShellArchDoors[i]; }
        public static StructuralShellArchWindow EnsureWindow(int i) { EnsureWindowCapacity(i); return StructuralModelStore.Instance.Model.ShellArchWindows[i]; }
        public static StructuralArchOpeningType EnsureOpeningType(int i) { EnsureOpeningTypeCapacity(i); return StructuralModelStore.Instance.Model.ArchOpeningTypes[i]; }
        public static StructuralShellArchOpening EnsureOpening(int i) { EnsureOpeningCapacity(i); return StructuralModelStore.Instance.Model.ShellArchOpenings[i]; }

        /// <summary>
        /// This single MarkDirty call is used by the replace, default and remap methods here.
        /// </summary>
        public static void MarkDirty() => StructuralModelStore.Instance.MarkDirty();

        /// <summary>
        /// Seeds two door types only when the collection is empty: one leaf 0.9 wide and two leaves
        /// 1.8 wide, both 2.1 high. A single existing type is enough to leave the collection
        /// untouched.
        /// </summary>
        public static void EnsureDefaultDoorTypes()
        {
            if (StructuralModelStore.Instance.Model.ArchDoorTypes.Count > 0) return;
            var a = EnsureDoorType(1);
            a.Name = "Door 90x210";
            a.Width = 0.9;
            a.Height = 2.1;
            a.Thickness = 0.05;
            a.Depth = 0;
            a.SwingDegrees = 90.0;
            a.LeafCount = 1;
            var b = EnsureDoorType(2);
            b.Name = "Door 180x210 (2 leaf)";
            b.Width = 1.8;
            b.Height = 2.1;
            b.Thickness = 0.05;
            b.Depth = 0;
            b.SwingDegrees = 90.0;
            b.LeafCount = 2;
            MarkDirty();
        }

        /// <summary>
        /// Seeds one window type only when none exist. The early return also skips marking the
        /// store dirty.
        /// </summary>
        public static void EnsureDefaultWindowTypes()
        {
            if (StructuralModelStore.Instance.Model.ArchWindowTypes.Count > 0) return;
            var a = EnsureWindowType(1);
            a.Name = "Window 120x120";
            a.Width = 1.2;
            a.Height = 1.2;
            a.Thickness = 0.05;
            a.Depth = 0;
            a.SillHeight = 0.9;
            MarkDirty();
        }

        /// <summary>
        /// Seeds one opening type only when none exist. Neither replace method here calls it.
        /// </summary>
        public static void EnsureDefaultOpeningTypes()
        {
            if (StructuralModelStore.Instance.Model.ArchOpeningTypes.Count > 0) return;
            var a = EnsureOpeningType(1);
            a.Name = "Opening 100x120";
            a.Width = 1.0;
            a.Height = 1.2;
            a.Thickness = 0.05;
            a.Depth = 0;
            a.SillHeight = 0.9;
            MarkDirty();
        }

        /// <summary>When a wall is removed, remove arch openings on that wall and shift higher wall indices down by one.</summary>
        public static void RemapAfterWallRemoved(int removedWallIndex)
        {
            // Each of the three placed lists is walked from its last index down to 1, so removing
            // entry i only disturbs entries that were already visited. Example: removing wall 2
            // deletes openings on wall 2 and moves openings on walls 3 and 4 to walls 2 and 3.
            // Openings on wall 1 are unchanged.
            var doors = StructuralModelStore.Instance.Model.ShellArchDoors;
            for (var i = doors.Count; i >= 1; i--)
            {
                // Missing or null entries are skipped and keep their place.
                if (!TryGetDoor(i, out var s) || s == null) continue;
                if (s.ShellArchIndex == removedWallIndex) doors.RemoveAt(i);
                else if (s.ShellArchIndex > removedWallIndex) s.ShellArchIndex--;
            }

            var wins = StructuralModelStore.Instance.Model.ShellArchWindows;
            for (var i = wins.Count; i >= 1; i--)
            {
                if (!TryGetWindow(i, out var s) || s == null) continue;
                if (s.ShellArchIndex == removedWallIndex) wins.RemoveAt(i);
                else if (s.ShellArchIndex > removedWallIndex) s.ShellArchIndex--;
            }

            var opens = StructuralModelStore.Instance.Model.ShellArchOpenings;
            for (var i = opens.Count; i >= 1; i--)
            {
                if (!TryGetOpening(i, out var s) || s == null) continue;
                if (s.ShellArchIndex == removedWallIndex) opens.RemoveAt(i);
                else if (s.ShellArchIndex > removedWallIndex) s.ShellArchIndex--;
            }

            // The store is marked dirty even when no opening referred to the removed wall or to a
            // later one.
            MarkDirty();
        }
    }
}
