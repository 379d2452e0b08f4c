/*
 * Shared model types: structural member kinds, a four-way verdict, and a rectangle bounded by U
 * and V values.
 */
namespace DRADEREX.AddIns.CollapseSim
{
    public enum MemberKind
    {
        Column, Beam, Slab, Wall, ArchWall, Stair, Roof
    }

    public enum StayVerdict
    {
        /// <summary>
        /// Error comes first, so it is zero and any unset StayVerdict defaults to Error.
        /// </summary>
        Error,
        Stands,
        Local,
        Global
    }

    public struct UvRect
    {
        public double U0, V0, U1, V1;
    }
}
