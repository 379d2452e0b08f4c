/*
 * Material categories, a position-plus-normal vertex layout and a wall vertex callback type.
 */
namespace MIBEZO.OpenGL.Enhanced
{
    internal enum EnhancedArchMaterial
    {
        Wall,
        DoorLeaf,
        Frame,
        Glass,
        Roof,
        Slab,
        StructuralFrame,
        Stair,
        Railing
    }

    /// <summary>
    /// Six floats, position then normal, so with the default sequential struct layout one vertex
    /// spans 24 bytes.
    /// </summary>
    internal struct EnhancedArchVertex
    {
        public float X;
        public float Y;
        public float Z;
        public float Nx;
        public float Ny;
        public float Nz;
    }

    internal delegate int EnhancedWallVertex(double station, double elevation, bool left);
}
