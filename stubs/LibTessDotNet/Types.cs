// Stand-in for LibTessDotNet (polygon tessellation library, float build): the value types and
// enums MIBEZO uses with Tess.
namespace LibTessDotNet
{
    public enum WindingRule
    {
        EvenOdd = 0,
    }

    public enum ElementType
    {
        Polygons = 0,
    }

    public enum ContourOrientation
    {
        Original = 0,
    }

    public struct Vec3
    {
        public float X;
        public float Y;
        public float Z;

        public Vec3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct ContourVertex
    {
        public Vec3 Position;
    }
}
