/*
 * Three single-precision coordinates; the DXF parsing shown fills X and Y.
 */
namespace MIBEZO 
{
public struct SFPoint { public float X;  public float Y; public float Z;
public SFPoint(float X, float Y, float Z) {this.X = X;this.Y = Y; this.Z = Z; }
} 
}
