// Stand-in for Autodesk.AutoCAD.Interop.Common (AutoCAD COM type library): the drawing objects
// MIBEZO creates and sets. The model space keeps the entities added to it in memory and the
// layer collection keeps its layers; nothing is drawn.
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Interop.Common
{
    public class AcadEntity
    {
        // ByLayer, the colour a new entity takes.
        private const int ColorByLayer = 256;

        public string Layer { get; set; } = "0";
        public ACAD_COLOR color { get; set; } = (ACAD_COLOR)ColorByLayer;
    }

    public class AcadLine : AcadEntity
    {
        public object StartPoint { get; set; }
        public object EndPoint { get; set; }
    }

    public class AcadText : AcadEntity
    {
        public string TextString { get; set; }
        public object InsertionPoint { get; set; }
        public double Height { get; set; }
        public AcAlignment Alignment { get; set; }
        public bool Backward { get; set; }
        public double Rotation { get; set; }
    }

    public class AcadArc : AcadEntity
    {
        public object Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
    }

    public class AcadCircle : AcadEntity
    {
        public object Center { get; set; }
        public double Radius { get; set; }
    }

    public class AcadEllipse : AcadEntity
    {
    }

    public class AcadDimAligned : AcadEntity
    {
    }

    public class AcadLayer
    {
        public string Name { get; set; }
        public AcColor color { get; set; } = AcColor.acWhite;
    }

    // Named by the program only as a using alias target (AcadLayer = ...Common.Layer).
    public class Layer
    {
    }

    public class AcadLayers
    {
        private readonly Dictionary<string, AcadLayer> _layers = new Dictionary<string, AcadLayer>(System.StringComparer.OrdinalIgnoreCase);

        public int Count
        {
            get { return _layers.Count; }
        }

        // Adding a name that exists returns the existing layer.
        public AcadLayer Add(string Name)
        {
            AcadLayer layer;
            if (!_layers.TryGetValue(Name, out layer))
            {
                layer = new AcadLayer { Name = Name };
                _layers[Name] = layer;
            }
            return layer;
        }
    }

    public class AcadModelSpace
    {
        private readonly List<AcadEntity> _entities = new List<AcadEntity>();

        public int Count
        {
            get { return _entities.Count; }
        }

        public AcadLine AddLine(object StartPoint, object EndPoint)
        {
            return Keep(new AcadLine { StartPoint = Copy(StartPoint), EndPoint = Copy(EndPoint) });
        }

        public AcadText AddText(string TextString, object InsertionPoint, double Height)
        {
            return Keep(new AcadText { TextString = TextString, InsertionPoint = Copy(InsertionPoint), Height = Height });
        }

        public AcadArc AddArc(object Center, double Radius, double StartAngle, double EndAngle)
        {
            return Keep(new AcadArc { Center = Copy(Center), Radius = Radius, StartAngle = StartAngle, EndAngle = EndAngle });
        }

        public AcadCircle AddCircle(object Center, double Radius)
        {
            return Keep(new AcadCircle { Center = Copy(Center), Radius = Radius });
        }

        private T Keep<T>(T entity) where T : AcadEntity
        {
            _entities.Add(entity);
            return entity;
        }

        // Points are passed as arrays the caller goes on changing, so the entity keeps a copy.
        private static object Copy(object point)
        {
            System.Array a = point as System.Array;
            return a == null ? point : a.Clone();
        }
    }
}
