using System;

namespace MIBEZO
{
    /// <summary>
    /// Circle entity: centre Point1 (codes 10/20) and radius (40), read as a full arc. It is added
    /// to the model as a graphic circle, on a plan level or on an elevation like the imported lines.
    /// </summary>
    public class DXFCircle : DXFArc
    {
        private string LayerName;
        private int roundme = 4;

        public override void ReadProperty()
        {
            if (Converter.FCode == 8) LayerName = Converter.FValue;
            base.ReadProperty();
        }

        public override void InsertValues()
        {
            if (!FVisible) return;
            System.Drawing.Color color = DXFConst.EntColor(this, Converter.FParams.Insert);
            if (color == DXFConst.clNone) color = System.Drawing.Color.Black;
            MainForm mainForm = MainForm.TryGetMainForm();
            int layer = Myglobals.SelectedLayerToDraw;
            for (int i = 1; i <= LayerObject.Number; i++)
            {
                if (LayerObject.Name[i] == LayerName) { layer = i; break; }
            }

            // Mode 1 places the circle on the chosen plan level, at that level's Z.
            if (Myglobals.CadLevelorElevation == 1)
            {
                Myglobals.CircleObjectNumber++;
                CircleObjects o = new CircleObjects();
                mainForm.CircleObject[Myglobals.CircleObjectNumber] = o;
                o.Color = color.Name;
                o.Width = Myglobals.SelectedWidthToDraw;
                o.Style = Myglobals.SelectedLinSToDraw;
                o.InLayer = layer;
                o.XReal = Math.Round(Point1.X, roundme);
                o.YReal = Math.Round(Point1.Y, roundme);
                o.ZReal = DROWcls.levelValue[Myglobals.CadAtLevel];
                o.Diameter = Math.Round(radius * 2f, roundme);
            }

            // Mode 2 lays DXF X along the elevation's grid line from its first end and DXF Y as height.
            if (Myglobals.CadLevelorElevation == 2)
            {
                MIBEZO.Classes.StructuralGridLine g;
                MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[Myglobals.CadAtElevation], out g);
                double x1e = g != null ? g.X1Real : 0;
                double y1e = g != null ? g.Y1Real : 0;
                double x2e = g != null ? g.X2Real : 0;
                double y2e = g != null ? g.Y2Real : 0;
                double ang = AmsDraw.Angulo(x1e, y1e, x2e, y2e) * Math.PI / 180;
                double sign = Math.Cos(ang) / Math.Abs(Math.Cos(ang));
                Myglobals.CircleObjectNumberE++;
                CircleObjectsE oe = new CircleObjectsE();
                mainForm.CircleObjectE[Myglobals.CircleObjectNumberE] = oe;
                oe.Color = color.Name;
                oe.Width = Myglobals.SelectedWidthToDraw;
                oe.Style = Myglobals.SelectedLinSToDraw;
                oe.InLayer = layer;
                oe.XReal = Math.Round(x1e + sign * Point1.X * Math.Cos(ang), roundme);
                oe.YReal = Math.Round(y1e + sign * Point1.X * Math.Sin(ang), roundme);
                oe.ZReal = Math.Round(Point1.Y, roundme);
                oe.Diameter = Math.Round(radius * 2f, roundme);
                oe.AtElevation = Myglobals.elevGridLine[Myglobals.CadAtElevation];
            }
        }
    }
}
