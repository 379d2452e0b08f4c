using System.Collections.Generic;
using MIBEZO;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>Result of reading the open model into member solids.</summary>
    public sealed class ReadResult
    {
        /// <summary>
        /// The field is readonly but the list it holds can still be filled and changed.
        /// </summary>
        public readonly List<MemberSolid> Members = new List<MemberSolid>();
        public string Error;
        /// <summary>
        /// Counts per member kind, shown by UiText.Counts.
        /// </summary>
        public int Frames, Columns, Beams, Slabs, Walls, ArchWalls, Stairs, Roofs;
    }

    /// <summary>User choices for reading the model.</summary>
    public sealed class ReadOptions
    {
        public bool IncludeArchWalls = true;
        public bool IncludeRoofs = true;
    }
}
