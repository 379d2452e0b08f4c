/*
 * Holds shell geometry and loading data: plan and elevation point sets, four integer axis arrays,
 * mesh options and plain load records. The point and axis classes keep their values in private
 * lists. Outside code reaches each list only through a facade created in the constructor, such as
 * XR or AxisX1. Every coordinate has its own list, so nothing here keeps the lists of one shape
 * the same length.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralShellPlanShapePoints
    {
        /// <summary>
        /// The real-coordinate lists are double while the 2D lists are float, and each gets the
        /// facade type matching its element type.
        /// </summary>
        private readonly List<double> _xr = new List<double>();
        private readonly List<double> _yr = new List<double>();
        private readonly List<float> _x2d = new List<float>();
        private readonly List<float> _y2d = new List<float>();

        /// <summary>
        /// Set separately from the lists; nothing here keeps PointCount equal to the number of
        /// stored points.
        /// </summary>
        public int PointCount { get; set; }
        public StructuralLegacyDouble1DFacade XR { get; }
        public StructuralLegacyDouble1DFacade YR { get; }
        public StructuralLegacyFloat1DFacade X2D { get; }
        public StructuralLegacyFloat1DFacade Y2D { get; }

        public StructuralShellPlanShapePoints()
        {
            XR = new StructuralLegacyDouble1DFacade(_xr, 6);
            YR = new StructuralLegacyDouble1DFacade(_yr, 6);
            X2D = new StructuralLegacyFloat1DFacade(_x2d, 6);
            Y2D = new StructuralLegacyFloat1DFacade(_y2d, 6);
        }
    }

    public class StructuralShellElevationShapePoints
    {
        /// <summary>
        /// Same layout as the plan points, plus a third real-coordinate list, _zre, with its own
        /// facade ZRE.
        /// </summary>
        private readonly List<double> _xre = new List<double>();
        private readonly List<double> _yre = new List<double>();
        private readonly List<double> _zre = new List<double>();
        private readonly List<float> _x2de = new List<float>();
        private readonly List<float> _y2de = new List<float>();

        public int PointCount { get; set; }
        public StructuralLegacyDouble1DFacade XRE { get; }
        public StructuralLegacyDouble1DFacade YRE { get; }
        public StructuralLegacyDouble1DFacade ZRE { get; }
        public StructuralLegacyFloat1DFacade X2DE { get; }
        public StructuralLegacyFloat1DFacade Y2DE { get; }

        public StructuralShellElevationShapePoints()
        {
            XRE = new StructuralLegacyDouble1DFacade(_xre, 6);
            YRE = new StructuralLegacyDouble1DFacade(_yre, 6);
            ZRE = new StructuralLegacyDouble1DFacade(_zre, 6);
            X2DE = new StructuralLegacyFloat1DFacade(_x2de, 6);
            Y2DE = new StructuralLegacyFloat1DFacade(_y2de, 6);
        }
    }

    public class StructuralShellAxis3D
    {
        /// <summary>
        /// Integer lists, each wrapped in an int facade whose constructor receives 4 rather than
        /// the 6 used by the point classes.
        /// </summary>
        private readonly List<int> _axisX1 = new List<int>();
        private readonly List<int> _axisY1 = new List<int>();
        private readonly List<int> _axisX2 = new List<int>();
        private readonly List<int> _axisY2 = new List<int>();

        public StructuralLegacyInt1DFacade AxisX1 { get; }
        public StructuralLegacyInt1DFacade AxisY1 { get; }
        public StructuralLegacyInt1DFacade AxisX2 { get; }
        public StructuralLegacyInt1DFacade AxisY2 { get; }

        public StructuralShellAxis3D()
        {
            AxisX1 = new StructuralLegacyInt1DFacade(_axisX1, 4);
            AxisY1 = new StructuralLegacyInt1DFacade(_axisY1, 4);
            AxisX2 = new StructuralLegacyInt1DFacade(_axisX2, 4);
            AxisY2 = new StructuralLegacyInt1DFacade(_axisY2, 4);
        }
    }

    /// <summary>
    /// Several options start above zero: mesh distance 1.25, MeshEdgeRestraint and
    /// AutoEdgeConstraints 1, and two mesh lines in each direction.
    /// </summary>
    public class StructuralShellMeshOptions
    {
        public int MeshType { get; set; }
        public double MeshDistance { get; set; } = 1.25;
        public int MeshAtBeams { get; set; }
        public int MeshAtWallEdges { get; set; }
        public int MeshAtGrids { get; set; }
        public int MeshEdgeRestraint { get; set; } = 1;
        public int AutoEdgeConstraints { get; set; } = 1;
        public int FurtherMesh { get; set; }
        public double FurtherMeshValue { get; set; }
        public int NumberOfMeshLinesX { get; set; } = 2;
        public int NumberOfMeshLinesY { get; set; } = 2;
    }

    /// <summary>
    /// Plain record with no validation; every field starts at zero.
    /// </summary>
    public class StructuralShellLoad
    {
        public int PatternIndex { get; set; }
        public int LoadType { get; set; }
        public int Direction { get; set; }
        public double Uniform { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double D { get; set; }
        public int Restriction { get; set; }
    }

    /// <summary>
    /// Plain record with no validation; every field starts at zero.
    /// </summary>
    public class StructuralShellTemperatureLoad
    {
        public int PatternIndex { get; set; }
        public double UniformTemperatureChange { get; set; }
        public int IncludeJointTemperatures { get; set; }
    }
}
