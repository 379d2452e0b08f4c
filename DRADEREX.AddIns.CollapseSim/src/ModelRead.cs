/*
 * Carries the output of a model read. ReadResult holds the member solids, an error text and the
 * per-group counts; ReadOptions can leave out arch walls and roofs, and both are included by
 * default.
 */
using System.Collections.Generic;
using MIBEZO;

namespace DRADEREX.AddIns.CollapseSim
{
    public sealed class ReadResult
    {
        public string Error;
        public readonly List<MemberSolid> Members = new List<MemberSolid>();
        public int Frames, Columns, Beams, Slabs, Walls, ArchWalls, Stairs, Roofs;
    }

    /// <summary>
    /// Which member groups a read brings in.
    /// </summary>
    public sealed class ReadOptions
    {
        public bool IncludeArchWalls = true;
        public bool IncludeRoofs = true;
    }
}
