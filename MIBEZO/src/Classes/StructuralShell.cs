/*
 * Shell element data: edge releases, local axes, stiffness modifiers, an envelope of coordinate
 * series, summary geometry, mesh lines and a render cache. Edge releases use -1 for no release,
 * and HasAnyRelease, Connected, Clone and Clear all work from that convention. Series data sits in
 * private lists, each handed once to a facade in a constructor. The render cache creates its plan,
 * elevation and axis parts up front.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralShellEdgeRelease
    {
        public double V1 { get; set; } = -1;
        public double F2 { get; set; } = -1;
        public double V3 { get; set; } = -1;
        public double M1 { get; set; } = -1;
        public double M2 { get; set; } = -1;

        /// <summary>
        /// This tests against -0.5 rather than equality with -1, so any value of -0.4 or above
        /// counts as a release. For example, V1 = 0 with the rest at -1 gives true, and all five at
        /// -1 gives false.
        /// </summary>
        public bool HasAnyRelease =>
            V1 > -0.5 ||
            F2 > -0.5 ||
            V3 > -0.5 ||
            M1 > -0.5 ||
            M2 > -0.5;

        /// <summary>
        /// Returns a new instance with all five values at -1, so HasAnyRelease is false, and each
        /// call yields a separate object.
        /// </summary>
        public static StructuralShellEdgeRelease Connected()
        {
            return new StructuralShellEdgeRelease();
        }

        /// <summary>
        /// Copies the five values into a new object, so later edits to either one do not affect the
        /// other.
        /// </summary>
        public StructuralShellEdgeRelease Clone()
        {
            return new StructuralShellEdgeRelease
            {
                V1 = V1,
                F2 = F2,
                V3 = V3,
                M1 = M1,
                M2 = M2
            };
        }

        /// <summary>
        /// Resets this instance in place to the same -1 state as Connected, so every holder of this
        /// instance sees the change.
        /// </summary>
        public void Clear()
        {
            V1 = -1;
            F2 = -1;
            V3 = -1;
            M1 = -1;
            M2 = -1;
        }
    }

    public class StructuralShellLocalAxes
    {
        private readonly List<double> _axisX1 = new List<double>();
        private readonly List<double> _axisY1 = new List<double>();
        private readonly List<double> _axisZ1 = new List<double>();
        private readonly List<double> _axisX2 = new List<double>();
        private readonly List<double> _axisY2 = new List<double>();
        private readonly List<double> _axisZ2 = new List<double>();

        public StructuralLegacyDouble1DFacade AxisX1 { get; }
        public StructuralLegacyDouble1DFacade AxisY1 { get; }
        public StructuralLegacyDouble1DFacade AxisZ1 { get; }
        public StructuralLegacyDouble1DFacade AxisX2 { get; }
        public StructuralLegacyDouble1DFacade AxisY2 { get; }
        public StructuralLegacyDouble1DFacade AxisZ2 { get; }

        /// <summary>
        /// Same layout as the frame local axes: six double facades over private lists, all built
        /// with the second argument 4.
        /// </summary>
        public StructuralShellLocalAxes()
        {
            AxisX1 = new StructuralLegacyDouble1DFacade(_axisX1, 4);
            AxisY1 = new StructuralLegacyDouble1DFacade(_axisY1, 4);
            AxisZ1 = new StructuralLegacyDouble1DFacade(_axisZ1, 4);
            AxisX2 = new StructuralLegacyDouble1DFacade(_axisX2, 4);
            AxisY2 = new StructuralLegacyDouble1DFacade(_axisY2, 4);
            AxisZ2 = new StructuralLegacyDouble1DFacade(_axisZ2, 4);
        }
    }

    public class StructuralShellModifiers
    {
        public double F11 { get; set; } = 1.0;
        public double F22 { get; set; } = 1.0;
        public double F12 { get; set; } = 1.0;
        public double M11 { get; set; } = 1.0;
        public double M22 { get; set; } = 1.0;
        public double M12 { get; set; } = 1.0;
        public double V13 { get; set; } = 1.0;
        public double V23 { get; set; } = 1.0;
        public double Mass { get; set; } = 1.0;
        public double Weight { get; set; } = 1.0;
    }

    public class StructuralShellEnvelope
    {
        private readonly List<double> _x = new List<double>();
        private readonly List<double> _y = new List<double>();
        private readonly List<double> _z = new List<double>();

        public StructuralLegacyDouble1DFacade X { get; }
        public StructuralLegacyDouble1DFacade Y { get; }
        public StructuralLegacyDouble1DFacade Z { get; }

        public StructuralShellEnvelope()
        {
            // Each of the three facades gets the second argument 5, unlike the 4 used for the
            // local axes.
            X = new StructuralLegacyDouble1DFacade(_x, 5);
            Y = new StructuralLegacyDouble1DFacade(_y, 5);
            Z = new StructuralLegacyDouble1DFacade(_z, 5);
        }
    }

    public class StructuralShellGeometry
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double CenterZ { get; set; }
        public double Area { get; set; }
        public double Perimeter { get; set; }
    }

    public class StructuralShellMeshLineSegment
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double Z1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public double Z2 { get; set; }
    }

    public class StructuralShellMeshLines
    {
        /// <summary>
        /// Get-only dictionaries keyed by an integer. Neither can be replaced, but entries can be
        /// added, and calling Add with a key already present throws ArgumentException.
        /// </summary>
        public Dictionary<int, StructuralShellMeshLineSegment> LinesX { get; } = new Dictionary<int, StructuralShellMeshLineSegment>();
        public Dictionary<int, StructuralShellMeshLineSegment> LinesY { get; } = new Dictionary<int, StructuralShellMeshLineSegment>();
    }

    public class StructuralShellRenderCache
    {
        public int ShapeAtElevation { get; set; }
        public int AllPointAtElevation { get; set; }
        public StructuralShellPlanShapePoints Plan { get; set; } = new StructuralShellPlanShapePoints();
        public StructuralShellElevationShapePoints Elevation { get; set; } = new StructuralShellElevationShapePoints();
        public StructuralShellAxis3D Axis3D { get; set; } = new StructuralShellAxis3D();
    }
}
