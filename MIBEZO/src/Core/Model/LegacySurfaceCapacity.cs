/*
 * Four static allocators hand out 1-based slots for display surfaces of shells, frames,
 * architectural walls and stairs. Each TryAllocateNext takes the type's Number + 1, clears it
 * through EnsureCapacity, gets the face object from the matching store accessor, zeroes its flags
 * and counts, and only then advances Number. Capacity in all four is a figure with no storage
 * behind it: EnsureCapacity raises it via ModelLimits.NextCapacity up to a per-type limit of
 * 500,000, or 100,000 for stairs, and storage appears one index at a time through Ensure. Each
 * figure is raised to at least Number before every check.
 */
using System;

namespace MIBEZO.Core.Model
{
    internal static class LegacySurfaceShellAllocator
    {
        /// <summary>
        /// Figure for shell surfaces. 0 means not yet set, and EnsureCapacity answers that with an
        /// initial block of at least 20,000 slots.
        /// </summary>
        private static int _capacity;

        public static int Capacity => _capacity;

        public static void SyncCapacityFromArrays()
        {
            // Uses Max with both the face-list count and Number, so this call can only raise the
            // figure.
            _capacity = Math.Max(_capacity, StructuralModelStore.Instance.Model.SurfaceShellFaces.Count);
            _capacity = Math.Max(_capacity, SurfaceShell.Number);
        }

        public static void ResetAndAllocateInitial(int capacity = 20000)
        {
            // Number is zeroed before AllocateInitial so the sync there cannot keep the old count.
            // This method does not clear the face store.
            _capacity = 0;
            SurfaceShell.Number = 0;
            AllocateInitial(capacity);
            // AllocateInitial has already set the figure here. The Max keeps it at least equal to
            // the requested value.
            _capacity = Math.Max(_capacity, capacity);
        }

        public static void AllocateInitial(int capacity = 20000)
        {
            if (capacity <= 0)
                capacity = 20000;

            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            // Below the request, the figure simply becomes the request, and no storage is
            // allocated.
            _capacity = capacity;
        }

        public static bool TryAllocateNext(bool showError = true)
        {
            int index = SurfaceShell.Number + 1;
            if (!EnsureCapacity(index, showError))
                return false;

            // The fields are zeroed whether Ensure returned a new object or one already in that
            // slot, so a reused index starts blank. Number advances only after that.
            MIBEZO.Classes.StructuralSurfaceShellFace surface = SurfaceShellStoreAccess.Ensure(index);
            surface.Visible = 0;
            surface.PointNumbers = 0;
            surface.InShell = 0;
            surface.Order = 0;
            surface.Type = 0;
            SurfaceShell.Number = index;
            return true;
        }

        /// <summary>
        /// Example: with a figure of 20,000, index 20,001 passes the 500,000 limit,
        /// NextCapacity(20001, 20000, 500000) becomes the new figure, and the comparison below
        /// decides the result from it.
        /// </summary>
        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0)
                return false;

            SyncCapacityIfNeeded();

            if (_capacity <= 0)
                AllocateInitial(Math.Max(20000, requiredIndex));

            if (requiredIndex <= _capacity)
                return true;

            if (requiredIndex > 500000)
            {
                if (showError)
                    ShowCapacityError(500000);
                return false;
            }

            _capacity = ModelLimits.NextCapacity(
                requiredIndex,
                _capacity,
                500000);
            return requiredIndex <= _capacity;
        }

        /// <summary>
        /// Adopts Number only when it is higher. The face-list count is consulted only in
        /// SyncCapacityFromArrays.
        /// </summary>
        private static void SyncCapacityIfNeeded()
        {
            int actualCount = SurfaceShell.Number;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more shell display surfaces. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Frame-surface variant with the same default and limit as the shell one, zeroing InFrame
    /// instead of InShell on new faces.
    /// </summary>
    internal static class LegacySurfaceFrameAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        public static void SyncCapacityFromArrays()
        {
            _capacity = Math.Max(_capacity, StructuralModelStore.Instance.Model.SurfaceFrameFaces.Count);
            _capacity = Math.Max(_capacity, SurfaceFrame.Number);
        }

        public static void ResetAndAllocateInitial(int capacity = 20000)
        {
            _capacity = 0;
            SurfaceFrame.Number = 0;
            AllocateInitial(capacity);
            _capacity = Math.Max(_capacity, capacity);
        }

        public static void AllocateInitial(int capacity = 20000)
        {
            if (capacity <= 0)
                capacity = 20000;

            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            _capacity = capacity;
        }

        public static bool TryAllocateNext(bool showError = true)
        {
            int index = SurfaceFrame.Number + 1;
            if (!EnsureCapacity(index, showError))
                return false;

            // Same reset as the shell version. Number moves only after the face is blanked.
            MIBEZO.Classes.StructuralSurfaceFrameFace surface = SurfaceFrameStoreAccess.Ensure(index);
            surface.Visible = 0;
            surface.PointNumbers = 0;
            surface.InFrame = 0;
            surface.Order = 0;
            surface.Type = 0;
            SurfaceFrame.Number = index;
            return true;
        }

        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0)
                return false;

            SyncCapacityIfNeeded();

            if (_capacity <= 0)
                AllocateInitial(Math.Max(20000, requiredIndex));

            if (requiredIndex <= _capacity)
                return true;

            if (requiredIndex > 500000)
            {
                if (showError)
                    ShowCapacityError(500000);
                return false;
            }

            _capacity = ModelLimits.NextCapacity(
                requiredIndex,
                _capacity,
                500000);
            return requiredIndex <= _capacity;
        }

        private static void SyncCapacityIfNeeded()
        {
            int actualCount = SurfaceFrame.Number;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more frame display surfaces. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Architectural-wall variant with a 10,000 default block and a 500,000 limit. New faces also
    /// get Texture zeroed.
    /// </summary>
    internal static class LegacySurfaceArchWallAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        public static void SyncCapacityFromArrays()
        {
            _capacity = Math.Max(
                _capacity,
                StructuralModelStore.Instance.Model.SurfaceArchWallFaces.Count);
            _capacity = Math.Max(_capacity, SurfaceArchWall.Number);
        }

        public static void ResetAndAllocateInitial(int capacity = 10000)
        {
            _capacity = 0;
            SurfaceArchWall.Number = 0;
            AllocateInitial(capacity);
            _capacity = Math.Max(_capacity, capacity);
        }

        public static void AllocateInitial(int capacity = 10000)
        {
            if (capacity <= 0)
                capacity = 10000;

            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            _capacity = capacity;
        }

        public static bool TryAllocateNext(bool showError = true)
        {
            int index = SurfaceArchWall.Number + 1;
            // A false from EnsureCapacity returns before Ensure is called, so no face object is
            // fetched or altered.
            if (!EnsureCapacity(index, showError))
                return false;

            MIBEZO.Classes.StructuralSurfaceArchWallFace surface = SurfaceArchWallStoreAccess.Ensure(index);
            surface.Visible = 0;
            surface.PointNumbers = 0;
            surface.InShellArch = 0;
            surface.Order = 0;
            surface.Type = 0;
            surface.Texture = 0;
            SurfaceArchWall.Number = index;
            return true;
        }

        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0)
                return false;

            SyncCapacityIfNeeded();

            // With no figure yet, the initial block is the larger of 10,000 and the index. A first
            // request for 15,000 therefore sets the figure to 15,000 and succeeds.
            if (_capacity <= 0)
                AllocateInitial(Math.Max(10000, requiredIndex));

            if (requiredIndex <= _capacity)
                return true;

            if (requiredIndex > 500000)
            {
                if (showError)
                    ShowCapacityError(500000);
                return false;
            }

            _capacity = ModelLimits.NextCapacity(
                requiredIndex,
                _capacity,
                500000);
            return requiredIndex <= _capacity;
        }

        private static void SyncCapacityIfNeeded()
        {
            int actualCount = SurfaceArchWall.Number;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more architectural-wall display surfaces. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Stair variant with the smallest block, 1,000, and a 100,000 limit. New faces get Texture
    /// zeroed, as wall faces do.
    /// </summary>
    internal static class LegacySurfaceStairAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        public static void SyncCapacityFromArrays()
        {
            _capacity = Math.Max(
                _capacity,
                StructuralModelStore.Instance.Model.SurfaceStairFaces.Count);
            _capacity = Math.Max(_capacity, SurfaceStair.Number);
        }

        public static void ResetAndAllocateInitial(int capacity = 1000)
        {
            _capacity = 0;
            SurfaceStair.Number = 0;
            AllocateInitial(capacity);
            _capacity = Math.Max(_capacity, capacity);
        }

        public static void AllocateInitial(int capacity = 1000)
        {
            if (capacity <= 0)
                capacity = 1000;

            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            _capacity = capacity;
        }

        public static bool TryAllocateNext(bool showError = true)
        {
            int index = SurfaceStair.Number + 1;
            if (!EnsureCapacity(index, showError))
                return false;

            MIBEZO.Classes.StructuralSurfaceStairFace surface = SurfaceStairStoreAccess.Ensure(index);
            surface.Visible = 0;
            surface.PointNumbers = 0;
            surface.InStair = 0;
            surface.Order = 0;
            surface.Type = 0;
            surface.Texture = 0;
            SurfaceStair.Number = index;
            return true;
        }

        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0)
                return false;

            SyncCapacityIfNeeded();

            if (_capacity <= 0)
                AllocateInitial(Math.Max(1000, requiredIndex));

            if (requiredIndex <= _capacity)
                return true;

            // Stair indices above 100,000 are refused with the figure unchanged, and the warning
            // appears only when showError is set.
            if (requiredIndex > 100000)
            {
                if (showError)
                    ShowCapacityError(100000);
                return false;
            }

            // The figure jumps straight to NextCapacity's result, with 100,000 passed as the third
            // argument. The comparison below still decides whether the index fits.
            _capacity = ModelLimits.NextCapacity(
                requiredIndex,
                _capacity,
                100000);
            return requiredIndex <= _capacity;
        }

        private static void SyncCapacityIfNeeded()
        {
            int actualCount = SurfaceStair.Number;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more stair display surfaces. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }
}
