/*
 * Holds a frame's local axes as six coordinate series: X, Y and Z for a first and a second point.
 * Each series sits in a private list, and only the facade that list is handed to is public.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralFrameLocalAxes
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
        /// Each facade is built once here over its own list, with the same second argument, 4. The
        /// properties are get-only, so callers cannot swap a facade for another.
        /// </summary>
        public StructuralFrameLocalAxes()
        {
            AxisX1 = new StructuralLegacyDouble1DFacade(_axisX1, 4);
            AxisY1 = new StructuralLegacyDouble1DFacade(_axisY1, 4);
            AxisZ1 = new StructuralLegacyDouble1DFacade(_axisZ1, 4);
            AxisX2 = new StructuralLegacyDouble1DFacade(_axisX2, 4);
            AxisY2 = new StructuralLegacyDouble1DFacade(_axisY2, 4);
            AxisZ2 = new StructuralLegacyDouble1DFacade(_axisZ2, 4);
        }
    }
}
