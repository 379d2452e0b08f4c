/*
 * Declares the 3D view camera state as one interface and a plain per-face record for drawn faces.
 */
namespace MIBEZO.Classes.View3D
{
    public interface IViewCamera3D
    {
        double StartX { get; set; }
        double StartY { get; set; }
        double Zoom { get; set; }
        /// <summary>
        /// The three rotation angles are float while positions, zoom, pivot and orbit angles are
        /// double, so copying a double value into them needs a cast and may lose precision.
        /// </summary>
        float RotateX { get; set; }
        float RotateY { get; set; }
        float RotateZ { get; set; }
        double EyeX { get; set; }
        double EyeY { get; set; }
        double EyeZ { get; set; }
        double RotatePivotX { get; set; }
        double RotatePivotY { get; set; }
        double RotatePivotZ { get; set; }
        double OrbitYaw { get; set; }
        double OrbitPitch { get; set; }
        int Tadweer { get; set; }
        double Aperture { get; set; }
        void ApplyToAmsDraw();
    }

    /// <summary>
    /// Plain value record; IsSelected and ShellType are ints, not bool or enum, and a default
    /// instance has every field at zero.
    /// </summary>
    public struct View3DFaceRecord
    {
        public int Index;
        public int Member;
        public int ShellType;
        public int PointCount;
        public double Depth;
        public int IsSelected;
    }
}
