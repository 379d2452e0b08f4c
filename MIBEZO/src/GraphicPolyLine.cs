/*
 * Plain data holders for a drawn polyline: a mutable 3D point, and a record tying an ordered
 * vertex list to its view space, closed flag, layer and selection state.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    public sealed class GraphicPoint3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public GraphicPoint3() { }
        public GraphicPoint3(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public sealed class GraphicPolyLineData
    {
        public int Index { get; set; }              // stable DRADEREX index
        public Core.Model.GraphicViewSpace Space { get; set; }
        public bool IsClosed { get; set; }
        public IReadOnlyList<GraphicPoint3> Vertices { get; set; }
        /// <summary>
        /// Defaulting to NaN marks no contour elevation, so callers must test with double.IsNaN,
        /// because NaN never compares equal to itself.
        /// </summary>
        public double ContourElevation { get; set; } = double.NaN;   // NaN => none
        public int Layer { get; set; }
        public bool IsSelected { get; set; }
    }
}
