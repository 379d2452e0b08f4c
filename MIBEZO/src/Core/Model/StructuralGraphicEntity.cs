/*
 * Defines plain data holders for drawing primitives. A shared base holds the index, elevation and
 * view space, and one class per shape has public fields for coordinates, styling, layer and block
 * fields, and colour strings. The classes carry no behaviour. Several allocate fixed-size
 * coordinate arrays when constructed, while the polyline leaves its vertex arrays null until they
 * are assigned.
 */
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>Base class for 2D/3D viewport primitives (plan view and spatial view).</summary>
    public abstract class StructuralGraphicEntity : IStructuralEntity
    {
        public int AtElevation;
        public int Index { get; set; }
        public GraphicViewSpace ViewSpace { get; set; }
    }

    public class StructuralGraphicLine : StructuralGraphicEntity
    {
        public double X1Real, Y1Real, Z1Real;
        public double X2Real, Y2Real, Z2Real;
        public int AnyPoint, InPolyLine, InClosedPolyLine, InBlock;
        public int Selected, Width, Style, InLayer, Visible;
        public int HasArrow1, HasArrow2, InReinforcementLine;
        public string Color;
    }

    public class StructuralGraphicCircle : StructuralGraphicEntity
    {
        public double XReal, YReal, ZReal;
        public double Diameter;
        public int AnyPoint, Selected, Width, Style, InLayer, Visible, InBlock;
        public string Color;
        /// <summary>
        /// Each circle allocates three 5-element arrays on construction, whether or not they are
        /// filled.
        /// </summary>
        public double[] X2dsubR = new double[5], Y2dsubR = new double[5], Z2dsubR = new double[5];
    }

    public class StructuralGraphicArch : StructuralGraphicEntity
    {
        public double XReal, YReal, ZReal;
        public double Diameter, Angle1, Angle2;
        public int Selected, Width, Style, InLayer, Visible, InBlock, AnyPoint;
        public int HasArrow1, HasArrow2, InPolyLine, InReinforcementLine;
        public string Color;
    }

    public class StructuralGraphicEllipse : StructuralGraphicEntity
    {
        public double XReal, YReal, ZReal;
        public double Diameter1, Diameter2, RotatedAngle;
        public int Selected, Width, Style, InLayer, Visible, InBlock, AnyPoint;
        public string Color;
    }

    public class StructuralGraphicArchEllipse : StructuralGraphicEntity
    {
        public double XReal, YReal, ZReal;
        public double Diameter1, Diameter2;
        public double Angle1, Angle2;
        public double Point1XReal, Point1YReal, Point1ZReal;
        public double Point2XReal, Point2YReal, Point2ZReal;
        public double RotatedAngle;
        public int Selected, Width, Style, InLayer, Visible, InBlock, AnyPoint;
        public string Color;
    }

    public class StructuralGraphicText : StructuralGraphicEntity
    {
        public double XReal, YReal, ZReal;
        public double Size, RotatedAngle;
        public string Val, Color, FontName;
        public int Selected, InLayer, Width, WidthHeight, Height, InBlock, Style, Visible;
    }

    public class StructuralGraphicDimension : StructuralGraphicEntity
    {
        public int LineNumber;
        public double TextXReal, TextYReal, TextZReal;
        public double TextSize, Position, Val;
        public int Selected, Visible, AnyPoint, InLayer, InBlock, Type;
        public string Color;
        /// <summary>
        /// Six 10-element arrays, 60 doubles in all, are allocated for every dimension object.
        /// </summary>
        public double[] X1Real = new double[10], Y1Real = new double[10], Z1Real = new double[10];
        public double[] X2Real = new double[10], Y2Real = new double[10], Z2Real = new double[10];
    }

    public class StructuralGraphicRegion : StructuralGraphicEntity
    {
        public int InLayer, InBlock, PointNumbers, Transparency, HatchType, Type, AnyPoint;
        public int Selected, Visible, SelectedforProp;
        public string HatchName, ForeColor, BackColor;
        /// <summary>
        /// Three 1000-element arrays are allocated per region regardless of PointNumbers: 3,000
        /// doubles, or 24,000 bytes of array data, per instance. Writes beyond index 999 throw
        /// IndexOutOfRangeException.
        /// </summary>
        public double[] XReal = new double[1000], YReal = new double[1000], ZReal = new double[1000];
    }

    public class StructuralGraphicPolyLine : StructuralGraphicEntity
    {
        public int Selected;
        public int InLayer;
        public int IsClosed;
        /// <summary>
        /// VertexCount is stored apart from the arrays, which start null and have no length tied to
        /// it.
        /// </summary>
        public int VertexCount;
        public double[] VertexX;
        public double[] VertexY;
        public double[] VertexZ;
        public double[] Bulge;
        /// <summary>
        /// Defaults to NaN, and NaN never equals itself. Tests against this default must use
        /// double.IsNaN, because == NaN is always false.
        /// </summary>
        public double ContourElevation = double.NaN;
    }

    public class StructuralGraphicBlock : StructuralGraphicEntity
    {
        public int Selected;
        public int InLayer;
    }
}
