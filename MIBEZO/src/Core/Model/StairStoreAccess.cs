/*
 * Keeps the model's stair list, stair UI state and results-table selection behind static
 * accessors. StairStoreAccess reads, grows, replaces and removes stairs in the shared model,
 * turning any plain StructuralStairElement it meets into a StairElements. StairElementListFacade
 * puts a 1-based, array-like view over that list, with a bounded length and a detached slot 0. The
 * UI-state and selection accessors read objects hanging off the model, so their EnsureInitialized
 * methods must run before any property is read.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class StairStoreAccess
    {
        public static bool TryGetStair(int oneBasedIndex, out StairElements stair)
        {
            stair = null;
            StructuralStairElement raw;
            // Zero or negative indices, and indices the collection does not hold, both return
            // false with stair left null.
            if (oneBasedIndex <= 0 || !StructuralModelStore.Instance.Model.Stairs.TryGet(oneBasedIndex, out raw))
                return false;

            stair = raw as StairElements;
            if (stair != null)
                return true;

            // An entry stored as a base StructuralStairElement is swapped for a new StairElements
            // that carries only the index. The old object's other data is not copied, and this
            // read changes the store without marking it dirty.
            stair = new StairElements();
            stair.Index = oneBasedIndex;
            StructuralModelStore.Instance.Model.Stairs.Replace(oneBasedIndex, stair);
            return true;
        }

        public static void EnsureStairCapacity(int count)
        {
            IndexedEntityCollection<StructuralStairElement> stairs = StructuralModelStore.Instance.Model.Stairs;
            while (stairs.Count < count)
                stairs.Add(index => new StairElements { Index = index });
        }

        public static StairElements EnsureStair(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException("oneBasedIndex");

            EnsureStairCapacity(oneBasedIndex);
            StairElements stair;
            TryGetStair(oneBasedIndex, out stair);
            return stair;
        }

        public static void SetStair(int oneBasedIndex, StairElements stair)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException("oneBasedIndex");

            EnsureStairCapacity(oneBasedIndex);
            // A null stair is stored as a new, empty StairElements. The given object's Index is
            // overwritten with oneBasedIndex before Replace.
            stair = stair ?? new StairElements();
            stair.Index = oneBasedIndex;
            StructuralModelStore.Instance.Model.Stairs.Replace(oneBasedIndex, stair);
            StructuralModelStore.Instance.MarkDirty();
        }

        public static void RemoveStairAt(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException("oneBasedIndex");

            IndexedEntityCollection<StructuralStairElement> stairs = StructuralModelStore.Instance.Model.Stairs;
            // Indices past the end are ignored, with no error and no dirty mark.
            if (oneBasedIndex > stairs.Count)
                return;

            stairs.RemoveAt(oneBasedIndex);
            StructuralModelStore.Instance.MarkDirty();
        }

        public static void ClearStairs()
        {
            // No MarkDirty call follows the clear, unlike SetStair and RemoveStairAt.
            StructuralModelStore.Instance.Model.Stairs.Clear();
        }
    }

    /// <summary>1-based list of stairs; index 0 holds a separate sentinel.</summary>
    public sealed class StairElementListFacade
    {
        /// <summary>
        /// Slot 0 lives only in this object and never reaches the model's stair list.
        /// </summary>
        private StairElements _indexZeroSentinel = new StairElements();
        /// <summary>
        /// Exclusive upper bound for indexer access, so the default allows indices 1 to 999. Length
        /// reports this bound, not the number of stored stairs.
        /// </summary>
        private int _reservedCapacity = 1000;

        public int Length
        {
            get { return _reservedCapacity; }
        }

        public StairElements this[int index]
        {
            get
            {
                if (index == 0)
                    return _indexZeroSentinel;

                if (index < 0 || index >= _reservedCapacity)
                    throw new ArgumentOutOfRangeException("index");

                StairElements stair;
                if (StairStoreAccess.TryGetStair(index, out stair) && stair != null)
                    return stair;

                // A missing stair gets a new object that is not added to the store. Changes made
                // to it are lost unless it is assigned back through the setter.
                return new StairElements { Index = index };
            }
            set
            {
                if (index == 0)
                {
                    _indexZeroSentinel = value ?? new StairElements();
                    return;
                }

                if (index < 0 || index >= _reservedCapacity)
                    throw new ArgumentOutOfRangeException("index");

                StairStoreAccess.SetStair(index, value);
            }
        }

        public void EnsureCapacity(int capacity)
        {
            if (capacity > _reservedCapacity)
                _reservedCapacity = capacity;
        }

        public void Reset(int capacity = 1000)
        {
            // A zero or negative capacity falls back to 1000. The model's stairs are cleared and
            // slot 0 gets a new object.
            _reservedCapacity = capacity <= 0 ? 1000 : capacity;
            StairStoreAccess.ClearStairs();
            _indexZeroSentinel = new StairElements();
        }
    }

    public static class StairUiStateStoreAccess
    {
        private static StructuralStairUiState State
        {
            // Reads the model's field on every access. While that field is null, every Fix* getter
            // throws NullReferenceException, which is why EnsureInitialized must run first.
            get { return StructuralModelStore.Instance.Model.StairUiState; }
        }

        public static StructuralLegacyInt1DFacade FixX
        {
            get { return State.FixXFacade; }
        }

        public static StructuralLegacyInt1DFacade FixY
        {
            get { return State.FixYFacade; }
        }

        public static StructuralLegacyInt1DFacade FixZ
        {
            get { return State.FixZFacade; }
        }

        public static StructuralLegacyInt1DFacade FixRX
        {
            get { return State.FixRXFacade; }
        }

        public static StructuralLegacyInt1DFacade FixRY
        {
            get { return State.FixRYFacade; }
        }

        public static StructuralLegacyInt1DFacade FixRZ
        {
            get { return State.FixRZFacade; }
        }

        public static void EnsureInitialized()
        {
            StructuralModel model = StructuralModelStore.Instance.Model;
            if (model.StairUiState == null)
                model.StairUiState = new StructuralStairUiState();
        }
    }

    public static class ResultsTableSelectionStoreAccess
    {
        private static StructuralResultsTableSelection Selection
        {
            get { return StructuralModelStore.Instance.Model.ResultsTableSelection; }
        }

        public static int Count
        {
            get { return Selection.Count; }
            // Negative counts are stored as 0; for example, setting -4 leaves Count at 0.
            set { Selection.Count = value < 0 ? 0 : value; }
        }

        public static StructuralLegacyInt1DFacade Selected
        {
            get { return Selection.SelectedFacade; }
        }

        public static ResultsTableString1DFacade Names
        {
            get { return Selection.NamesFacade; }
        }

        public static void EnsureInitialized()
        {
            StructuralModel model = StructuralModelStore.Instance.Model;
            if (model.ResultsTableSelection == null)
                model.ResultsTableSelection = new StructuralResultsTableSelection();
        }
    }
}
