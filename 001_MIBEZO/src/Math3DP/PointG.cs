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
        // Degrees to radians, π/180.
        private const double D_R = 0.017453292519943295;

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
            // Y and Z come in negated, so only the pivot is applied here.
            double x = _x - Myglobals.RotatePointX3d;
            double y = _y + Myglobals.RotatePointY3d;
            double z = _z + Myglobals.RotatePointZ3d;
            double x1 = x, y1 = y, z1 = z;
            int tadweer = Myglobals.Tadweer;

            if (tadweer == 1)
            {
                double a = RotateX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                y1 = y * c + z * s;
                z1 = y * -s + z * c;
                y = y1; z = z1;
                a = RotateY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                x1 = x * c + z * s;
                z1 = x * -s + z * c;
            }
            else if (tadweer == 2)
            {
                double a = RotateX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                x1 = x * c + z * s;
                z1 = x * -s + z * c;
                x = x1; z = z1;
                a = RotateY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                y1 = y * c + z * s;
                z1 = y * -s + z * c;
            }
            else if (tadweer == 3)
            {
                double a = RotateX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                y1 = -y * c + z * s;
                z1 = -(-y * s) + z * c;
                y = y1; z = z1;
                a = RotateY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                x1 = -x * c + z * s;
                z1 = -(-x * s) + z * c;
            }
            else
            {
                double a = RotateX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                x1 = -x * c + z * s;
                z1 = -(-x * s) + z * c;
                x = x1; z = z1;
                a = RotateY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                y1 = -y * c + z * s;
                z1 = -(-y * s) + z * c;
            }

            x = x1; y = y1; z = z1;
            // Sectors 2 and 4 swap and mirror x and y in the spin about the view axis.
            if (tadweer == 2 || tadweer == 4)
            {
                double a = RotateZ * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                y1 = -x * c + y * s;
                x1 = -(-x * s) + y * c;
            }
            else
            {
                double a = RotateZ * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                x1 = x * c + y * s;
                y1 = -x * s + y * c;
            }

            AmsDraw.ProjectRotatedToScreen(x1, y1, z1, Myglobals.Aperture, Myglobals.Zoom3d,
                Myglobals.startX3d, Myglobals.startY3d, out double sx, out double sy);
            Myglobals.TheX3d = (int)Math.Round(sx);
            Myglobals.TheY3d = (int)Math.Round(sy);
        }
    }
}
