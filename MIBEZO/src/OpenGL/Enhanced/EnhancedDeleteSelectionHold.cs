/*
 * Eight sets of 1-based element indices, one per category, filled by
 * EnhancedArchMeshCache.CaptureSelectionHold with elements that are hidden but still selected. The
 * cache keeps null instead of an empty hold. MergeSelectionHold adds a chosen set into another set
 * of owner ids.
 */
using System.Collections.Generic;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Hidden-but-selected element ids remembered across a delete-triggered mesh rebuild.
    /// </summary>
    internal sealed class EnhancedDeleteSelectionHold
    {
        internal readonly HashSet<int> Walls = new HashSet<int>();
        internal readonly HashSet<int> Doors = new HashSet<int>();
        internal readonly HashSet<int> Windows = new HashSet<int>();
        internal readonly HashSet<int> Slabs = new HashSet<int>();
        internal readonly HashSet<int> Frames = new HashSet<int>();
        internal readonly HashSet<int> Roofs = new HashSet<int>();
        internal readonly HashSet<int> Stairs = new HashSet<int>();
        internal readonly HashSet<int> Railings = new HashSet<int>();

        /// <summary>
        /// True only when all eight sets are empty.
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                return Walls.Count == 0 && Doors.Count == 0 && Windows.Count == 0 && Slabs.Count == 0
                    && Frames.Count == 0 && Roofs.Count == 0 && Stairs.Count == 0 && Railings.Count == 0;
            }
        }
    }
}
