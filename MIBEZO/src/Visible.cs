/*
 * Turns parsed DXF entity properties into the program's line objects. Converter supplies the
 * current group code and value, and each ReadProperty call stores the field that this code
 * carries. DXFVisibleEntity keeps the layer, first point and color, Nothing ignores everything,
 * and DXFLine adds the end point and the layer name. When Myglobals.CadLevelorElevation is 1, a
 * line goes into the plan array LineObject at the current level's height. When it is 2, the line
 * is mapped onto a grid line and goes into the elevation array LineObjectE.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
public class DXFVisibleEntity : DXFEntity
{
public SFPoint Point1 = new SFPoint();

public override void ReadProperty()
{
// Codes 8, 10, 20 and 62 carry the layer, the first point's X and Y, and the color; other codes
// are ignored here.
switch(Converter.FCode)
{
case 8:
 //find Layer
layer = Converter.LayerByName(Converter.FValue);
break;
case 10:
//Point x
Point1.X = Convert.ToSingle(Converter.FValue, Converter.N);
break;
case 20:
//Point y
Point1.Y = Convert.ToSingle(Converter.FValue, Converter.N);
break;
case 62:
//Color
FColor = CADImage.IntToColor(Convert.ToInt32(Converter.FValue, Converter.N));
break;
}
}
}
//----------- See for nothing
public class Nothing : DXFVisibleEntity
{
public override void InsertValues()
     {

    }
public override void ReadProperty()
    {
    }
 }
//----------- See for line
public class DXFLine : DXFVisibleEntity
{
/// <summary>
/// Coordinates are rounded to 4 decimals, so 1.234567 becomes 1.2346.
/// </summary>
private int roundme = 4;
public SFPoint Point2 = new SFPoint();
/// <summary>
/// Layer name read from code 8 and matched against the program's layers on insert; it stays empty
/// when the entity names none.
/// </summary>
private string  LayerName = "";

public override void InsertValues()
{
	// Invisible lines are skipped, and a color that resolves to clNone falls back to black.
	if (FVisible)
	{
		Color EColor = DXFConst.EntColor(this, Converter.FParams.Insert);
		if (EColor == DXFConst.clNone) EColor = Color.Black;
		Form ParentsForm = MainForm.TryGetMainForm();


				// In plan mode the line keeps its X and Y, and both ends get the height of the
				// level selected by CadAtLevel.
				if (Myglobals.CadLevelorElevation ==1)
				{
				double AtLevelValue = DROWcls.levelValue[Myglobals.CadAtLevel];
				// The count is raised before storing, so entries occupy 1..LineObjectNumber, the
				// range the DXF export loops over.
				Myglobals.LineObjectNumber = Myglobals.LineObjectNumber + 1;
				LineObjects newlineobject = new LineObjects();
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber] = newlineobject;
				//choose line characteristics
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].Color = EColor.Name;
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].Width = Myglobals.SelectedWidthToDraw;
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].Style = Myglobals.SelectedLinSToDraw;
				// Uses the layer selected for drawing unless a layer in 1..Number has exactly this
				// name; the first match wins.
				int tt = Myglobals.SelectedLayerToDraw;
				for (int k=1;k<=LayerObject.Number;k++)
				{
				    if (LayerObject.Name[k]==LayerName) {tt=k;break;};
				}
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].InLayer = tt;
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].X1Real=Math.Round(Point1.X, roundme);
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].Y1Real=Math.Round(Point1.Y, roundme);
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].Z1Real=AtLevelValue;
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].X2Real=Math.Round(Point2.X, roundme);
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].Y2Real=Math.Round(Point2.Y, roundme);
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].Z2Real=AtLevelValue;
				((MainForm)ParentsForm).LineObject[Myglobals.LineObjectNumber].InReinforcementLine = 0;
				}

				// In elevation mode, DXF X is a distance along the chosen grid line from its first
				// point, and DXF Y becomes the height Z.
				if (Myglobals.CadLevelorElevation ==2)
				{  
				MIBEZO.Classes.StructuralGridLine gridLine = null;
				MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[Myglobals.CadAtElevation], out gridLine);
				// Without a grid line, the base coordinates are 0.
				double XX1=gridLine != null ? gridLine.X1Real : 0;
				double YY1=gridLine != null ? gridLine.Y1Real : 0;
				double XX2=gridLine != null ? gridLine.X2Real : 0;
				double YY2=gridLine != null ? gridLine.Y2Real : 0;
				double VV=0;
				VV = AmsDraw.Angulo(XX1, YY1, XX2, YY2 );
				VV = VV*Math.PI/180;
				// xx10 is +1 or -1, the sign of the cosine, so distances run toward increasing X
				// whichever way the grid line was drawn. For a grid line from (10,5) at 180°, xx10
				// is -1 and the point (3,2) maps to (13,5) with Z 2, the same result as at 0°.
				double xx10 = Math.Cos(VV) / Math.Abs(Math.Cos(VV));
				double cXPoint1=Point1.X;
				double cYPoint1=Point1.Y;
				double xxx1=XX1 + xx10*cXPoint1*Math.Cos(VV);
				double yyy1=YY1 + xx10*cXPoint1*Math.Sin(VV);
				double zzz1=0+cYPoint1;
				double cXPoint1x=Point2.X;
				double cYPoint1x=Point2.Y;
				double xxx2=XX1 + xx10*cXPoint1x*Math.Cos(VV);
				double yyy2=YY1 + xx10*cXPoint1x*Math.Sin(VV);
				double zzz2=0+cYPoint1x;


				Myglobals.LineObjectNumberE = Myglobals.LineObjectNumberE + 1;
				LineObjectsE newlineobjectE = new LineObjectsE();
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE] = newlineobjectE;
				//choose line characteristics
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].Color = EColor.Name;
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].Width = Myglobals.SelectedWidthToDraw;
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].Style = Myglobals.SelectedLinSToDraw;
				int tt = Myglobals.SelectedLayerToDraw;
				for (int k=1;k<=LayerObject.Number;k++)
				{
				    if (LayerObject.Name[k]==LayerName) {tt=k;break;};
				}
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].InLayer = tt;
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].X1Real=Math.Round(xxx1,roundme);
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].Y1Real=Math.Round(yyy1,roundme);
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].Z1Real=Math.Round(zzz1,roundme);
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].X2Real=Math.Round(xxx2,roundme);
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].Y2Real=Math.Round(yyy2,roundme);
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].Z2Real=Math.Round(zzz2,roundme);
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].InReinforcementLine = 0;
				((MainForm)ParentsForm).LineObjectE[Myglobals.LineObjectNumberE].AtElevation = Myglobals.elevGridLine[Myglobals.CadAtElevation];


				}
		}
}

public override void ReadProperty()
{
	// The code-8 value is kept here as a name and also passed to the base through default, which
	// resolves the layer object.
	if (Converter.FCode == 8) LayerName = Converter.FValue;
switch(Converter.FCode)
	{
	case 11:
	//End point x
	Point2.X = Convert.ToSingle(Converter.FValue, Converter.N);
	break;
	case 21:
	//End point y
	Point2.Y = Convert.ToSingle(Converter.FValue, Converter.N);
	break;
	default: base.ReadProperty();break;
	}
}
}


}
