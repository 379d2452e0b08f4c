using System;
using MIBEZO;

namespace Math3DP
{
    /// <summary>
    /// A point of the legacy 3D view, given with Y and Z already negated (the form the 3D drawing
    /// code uses). DrawPoint turns it with the view angles set in RotateX, RotateY and RotateZ
    /// about the rotation pivot of the view, in the order Myglobals.Tadweer selects, and projects
    /// it with the aperture, zoom and origin of the 3D view. The pixel result is left in
    /// Myglobals.TheX3d and TheY3d, the same pixels AmsDraw.Get3DCoordinate gives for the
    /// un-negated point with the same angles.
    /// </summary>
    public class PointG
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _z;

        public PointG(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        /// <summary>View angles in degrees.</summary>
        public double RotateX { get; set; }
        public double RotateY { get; set; }
        public double RotateZ { get; set; }

        public void DrawPoint()
        {
            // Y and Z come in negated; the projection negates them again against the pivot.
            AmsDraw.Project3DCore(_x, -_y, -_z, Myglobals.Tadweer, (float)RotateX, (float)RotateY, (float)RotateZ,
                Myglobals.RotatePointX3d, Myglobals.RotatePointY3d, Myglobals.RotatePointZ3d,
                Myglobals.Aperture, Myglobals.Zoom3d, Myglobals.startX3d, Myglobals.startY3d,
                out Myglobals.TheX3d, out Myglobals.TheY3d);
        }
    }
}
