/*
 * Core model value types and enums: view space, an index contract for entities, joint copy scope,
 * pile centres, snapping entries and stair display planes.
 */
namespace MIBEZO.Core.Model
{
    public enum GraphicViewSpace
    {
        Plan,
        Elevation
    }

    public interface IStructuralEntity
    {
        int Index { get; set; }
    }

    public enum JointLegacyCopyScope
    {
        LoadsAndRestraints,
        Full
    }

    /// <summary>
    /// Holds both a local X/Y pair and a second X/Y pair for one pile; the struct does not derive
    /// either pair from the other.
    /// </summary>
    public struct PileCenter
    {
        public double LocalX;
        public double LocalY;
        public double X;
        public double Y;
    }

    /// <summary>
    /// Pairs a screen position with a world position and an integer tag; a default instance is all
    /// zero.
    /// </summary>
    public struct SnapGridEntry
    {
        public double ScreenX;
        public double ScreenY;
        public double WorldX;
        public double WorldY;
        public double WorldZ;
        public int Tag;
    }

    public enum SnapKind
    {
        None,
        Joint,
        EndPoint,
        Midpoint,
        Grid,
        Intersection,
        Nearest,
        Edge,
        Ortho,
        Perpendicular,
        Center,
        Extension,
        WorkPlane,
        Tracking,
        Alignment
    }

    /// <summary>
    /// A 2D segment from (X1,Y1) to (X2,Y2) carrying two integer tags.
    /// </summary>
    public struct SnapSegmentEntry
    {
        public double X1;
        public double Y1;
        public double X2;
        public double Y2;
        public int Tag;
        public int Tag2;
    }

    public enum StairDisplayPlane
    {
        Plan3d,
        Elev,
        Plan2d
    }
}
