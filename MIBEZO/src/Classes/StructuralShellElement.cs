/*
 * Holds one shell or slab area element: its joint list, per-edge flags and releases, loads, mesh,
 * modifiers and geometry. Legacy-named properties forward either to plain properties or to the
 * Geometry object. The geometry getters return 0 when Geometry is null and leave it null, while
 * the matching setters recreate it first.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralShellElement : IStructuralEntity
    {
        public string Name { get; set; } = string.Empty;

        public ShellType Type { get; set; } = ShellType.Slab;

        public List<int> JointIndices { get; set; } = new List<int>();
        public List<int> SelectedLineFlags { get; set; } = new List<int>();
        public List<int> SelectedLinePrivFlags { get; set; } = new List<int>();
        public List<StructuralShellEdgeRelease> EdgeReleases { get; set; } = new List<StructuralShellEdgeRelease>();
        public List<int> GroupInIndices { get; set; } = new List<int>();

        /// <summary>
        /// These sub-objects start non-null but can be set to null, and only Geometry has a helper
        /// here that recreates it.
        /// </summary>
        public StructuralShellMeshOptions Mesh { get; set; } = new StructuralShellMeshOptions();
        public List<StructuralShellLoad> Loads { get; set; } = new List<StructuralShellLoad>();
        public List<StructuralShellTemperatureLoad> TemperatureLoads { get; set; } = new List<StructuralShellTemperatureLoad>();
        public StructuralShellLocalAxes LocalAxes { get; set; } = new StructuralShellLocalAxes();
        public StructuralShellModifiers Modifiers { get; set; } = new StructuralShellModifiers();
        public StructuralShellEnvelope Envelope { get; set; } = new StructuralShellEnvelope();
        public StructuralShellGeometry Geometry { get; set; } = new StructuralShellGeometry();
        public StructuralShellMeshLines MeshLines { get; set; } = new StructuralShellMeshLines();
        public StructuralShellRenderCache RenderCache { get; set; } = new StructuralShellRenderCache();
        /// <summary>
        /// Empty because all defaults come from the property initializers above.
        /// </summary>
        public StructuralShellElement()
        {
        }

        /// <summary>
        /// These legacy names forward to the plain properties below, so either name reads and
        /// writes the same value.
        /// </summary>
        public int Section { get { return SectionIndex; } set { SectionIndex = value; } }
        public double RotateAngel { get { return RotationAngle; } set { RotationAngle = value; } }
        public int Group { get { return GroupIndex; } set { GroupIndex = value; } }
        /// <summary>
        /// Reading through a null Geometry yields 0.0 without creating anything. Writing calls
        /// EnsureGeometry, so after Geometry = null, setting CenterX to 2 produces a new Geometry
        /// whose other values are its defaults.
        /// </summary>
        public double CenterX { get { return Geometry?.CenterX ?? 0.0; } set { EnsureGeometry().CenterX = value; } }
        public double CenterY { get { return Geometry?.CenterY ?? 0.0; } set { EnsureGeometry().CenterY = value; } }
        public double CenterZ { get { return Geometry?.CenterZ ?? 0.0; } set { EnsureGeometry().CenterZ = value; } }
        /// <summary>
        /// Aria maps to Geometry.Area, following the same null rules as the center coordinates.
        /// </summary>
        public double Aria { get { return Geometry?.Area ?? 0.0; } set { EnsureGeometry().Area = value; } }
        public double Perimeter { get { return Geometry?.Perimeter ?? 0.0; } set { EnsureGeometry().Perimeter = value; } }

        private StructuralShellGeometry EnsureGeometry()
        {
            if (Geometry == null) Geometry = new StructuralShellGeometry();
            return Geometry;
        }

        public int Index { get; set; }
        public int LegacyType { get; set; }
        public int SectionIndex { get; set; }
        public int MaterialIndex { get; set; }
        public double Thickness { get; set; }
        public double RotationAngle { get; set; }
        public int Visible { get; set; }
        public int Selected { get; set; }
        public int GroupIndex { get; set; }
        public double DX { get; set; }
        public double DY { get; set; }
        public double DZ { get; set; }
        public double RibsD1 { get; set; }
        public double RibsD2 { get; set; }
        public int SpringIndex { get; set; }
        public string MaterialName { get; set; } = string.Empty;
        public string PierLabel { get; set; } = string.Empty;
    }
}
