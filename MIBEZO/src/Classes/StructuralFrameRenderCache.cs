/*
 * Caches drawing data for one frame: an integer 2D shape type, plan and elevation point series,
 * and four integer axis series for the 3D view. The cache creates all three parts up front, so
 * Plan, Elevation and Axis3D are non-null until a caller sets one to null. Each series lives in a
 * private readonly list handed to a facade in a constructor. Only the facade is public, and the
 * list instance behind it never changes.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralFrameRenderCache
    {
        public int ShapeType2d { get; set; }
        public StructuralFramePlanShapePoints Plan { get; set; } = new StructuralFramePlanShapePoints();
        public StructuralFrameElevationShapePoints Elevation { get; set; } = new StructuralFrameElevationShapePoints();
        public StructuralFrameAxis3D Axis3D { get; set; } = new StructuralFrameAxis3D();
    }

    public class StructuralFrameAxis3D
    {
        private readonly List<int> _axisX1 = new List<int>();
        private readonly List<int> _axisY1 = new List<int>();
        private readonly List<int> _axisX2 = new List<int>();
        private readonly List<int> _axisY2 = new List<int>();

        public StructuralLegacyInt1DFacade AxisX1 { get; }
        public StructuralLegacyInt1DFacade AxisY1 { get; }
        public StructuralLegacyInt1DFacade AxisX2 { get; }
        public StructuralLegacyInt1DFacade AxisY2 { get; }

        public StructuralFrameAxis3D()
        {
            AxisX1 = new StructuralLegacyInt1DFacade(_axisX1, 4);
            AxisY1 = new StructuralLegacyInt1DFacade(_axisY1, 4);
            AxisX2 = new StructuralLegacyInt1DFacade(_axisX2, 4);
            AxisY2 = new StructuralLegacyInt1DFacade(_axisY2, 4);
        }
    }

    public class StructuralFramePlanShapePoints
    {
        private readonly List<double> _xr = new List<double>();
        private readonly List<double> _yr = new List<double>();
        private readonly List<float> _x2d = new List<float>();
        private readonly List<float> _y2d = new List<float>();

        /// <summary>
        /// PointCount is a separate counter. Nothing in this class ties it to the size of XR, YR,
        /// X2D or Y2D, so whoever fills the series must keep it in step.
        /// </summary>
        public int PointCount { get; set; }
        public StructuralLegacyDouble1DFacade XR { get; }
        public StructuralLegacyDouble1DFacade YR { get; }
        public StructuralLegacyFloat1DFacade X2D { get; }
        public StructuralLegacyFloat1DFacade Y2D { get; }

        /// <summary>
        /// The XR and YR series use double facades and the 2D series use float ones. All four
        /// receive the same second argument, 19.
        /// </summary>
        public StructuralFramePlanShapePoints()
        {
            XR = new StructuralLegacyDouble1DFacade(_xr, 19);
            YR = new StructuralLegacyDouble1DFacade(_yr, 19);
            X2D = new StructuralLegacyFloat1DFacade(_x2d, 19);
            Y2D = new StructuralLegacyFloat1DFacade(_y2d, 19);
        }
    }

    public class StructuralFrameElevationShapePoints
    {
        private readonly List<double> _xre = new List<double>();
        private readonly List<double> _yre = new List<double>();
        private readonly List<double> _zre = new List<double>();
        private readonly List<float> _x2de = new List<float>();
        private readonly List<float> _y2de = new List<float>();

        /// <summary>
        /// This count is also independent of the series below. Elevation adds a third double
        /// series, ZRE, beside the two that plan has.
        /// </summary>
        public int PointCount { get; set; }
        public StructuralLegacyDouble1DFacade XRE { get; }
        public StructuralLegacyDouble1DFacade YRE { get; }
        public StructuralLegacyDouble1DFacade ZRE { get; }
        public StructuralLegacyFloat1DFacade X2DE { get; }
        public StructuralLegacyFloat1DFacade Y2DE { get; }

        public StructuralFrameElevationShapePoints()
        {
            XRE = new StructuralLegacyDouble1DFacade(_xre, 19);
            YRE = new StructuralLegacyDouble1DFacade(_yre, 19);
            ZRE = new StructuralLegacyDouble1DFacade(_zre, 19);
            X2DE = new StructuralLegacyFloat1DFacade(_x2de, 19);
            Y2DE = new StructuralLegacyFloat1DFacade(_y2de, 19);
        }
    }
}
