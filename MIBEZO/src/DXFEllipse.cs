/*
 * Reads a DXF ellipse, derives its axis length and direction, and writes it into the main form's
 * ellipse or elliptical-arc tables. ReadProperty stores the major-axis end (codes 11/21/31,
 * relative to the centre), the axis ratio (40) and the start and end parameters (41/42), which
 * arrive in radians and are kept in degrees. Loaded turns the axis vector into radius and
 * rotation. Params then derives the minor semi-axis and the axis sine and cosine. InsertValues
 * treats a sweep of 0 or 360 degrees as a closed ellipse and any other sweep as an arc. Global
 * flags choose whether it is stored in plan at the current level or projected onto the current
 * elevation grid line.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class DXFEllipse : DXFArc
    {
        /// <summary>
        /// Direction of the major axis in radians, from Atan2 of radPt in Loaded.
        /// </summary>
        public float angle;
        /// <summary>
        /// Major-axis end point relative to the centre; its length is the semi-major radius.
        /// </summary>
        public SFPoint radPt;
        /// <summary>
        /// Minor-to-major axis ratio from group code 40; the minor semi-axis is radius times this.
        /// </summary>
        public float ratio;
        /// <summary>
        /// Major-axis direction in degrees, kept in the range 0 to under 360 by Loaded.
        /// </summary>
        public float rotation;
        /// <summary>
        /// Layer name from group code 8, matched against LayerObject names when the ellipse is
        /// stored.
        /// </summary>
        private string LayerName;

        /// <summary>
        /// Decimal places used when rounding stored coordinates and diameters.
        /// </summary>
        private int roundme = 4;

        public override void ReadProperty()
        {
            // Code 8 is captured before the switch, and because it has no case, the default branch
            // still hands it to the base reader as well.
            if (Converter.FCode == 8) LayerName = Converter.FValue;
            switch (Converter.FCode)
            {
                case 11:
                    radPt.X = Converter.FloatValue();
                    break;
                case 21:
                    radPt.Y = Converter.FloatValue();
                    break;
                case 31:
                    radPt.Z = Converter.FloatValue();
                    break;
                case 40:
                    ratio = Converter.FloatValue();
                    break;
                case 41:
                    // A DXF parameter of π/2 radians is stored as 90 degrees.
                    startAngle = (float)(Converter.FloatValue() * 180f / Math.PI);
                    break;
                case 42:
                    endAngle = (float)(Converter.FloatValue() * 180f / Math.PI);
                    break;
                default:
                    base.ReadProperty();
                    break;
            }
        }

        public override void Loaded()
        {
            // For radPt (3, 4): radius 5, angle atan2(4, 3) ≈ 0.927 rad, rotation ≈ 53.13°.
            radius = (float)Math.Sqrt(radPt.X * radPt.X + radPt.Y * radPt.Y);
            angle = (float)Math.Atan2(radPt.Y, radPt.X);
            rotation = (float)(angle * 180f / Math.PI);
            // Atan2 returns negative angles below the X axis, so radPt (0, -2) gives -90, which is
            // stored as 270.
            if (rotation < 0.0) rotation += 360f;
            base.Loaded();
        }

        public override void Params()
        {
            base.Params();
            // The minor semi-axis is A scaled by ratio; A 10 with ratio 0.5 gives B 5.
            B = A * ratio;
            // A zero-length axis would divide by zero, so it falls back to sin 1 and cos 0.
            // Otherwise radPt (3, 4) with radius 5 gives ASin 0.8 and ACos 0.6.
            if (Math.Abs((double)radius) > 1E-10)
            {
                ASin = radPt.Y / radius;
                ACos = radPt.X / radius;
            }
            else
            {
                ASin = 1f;
                ACos = 0f;
            }
        }

        public override void InsertValues()
        {
            if (FVisible)
            {
                // The colour is resolved against the current insert context, and no colour becomes
                // black.
                System.Drawing.Color color = DXFConst.EntColor(this, Converter.FParams.Insert);
                if (color == DXFConst.clNone) color = System.Drawing.Color.Black;
                MainForm mainForm = MainForm.TryGetMainForm();
                // Height of the current plan level, used as Z for objects stored in level mode.
                double levelValue = DROWcls.levelValue[Myglobals.CadAtLevel];

                // No axis swaps the sizes, since rotation already carries the axis direction. With
                // radius 10 and ratio 0.5, every axis gives s1 10, s2 5.
                float s1 = radius, s2 = Math.Abs(radius * ratio);

                // The sweep is end minus start in degrees. For example, start 30 and end 120 give
                // sAngle 30 and sweep 90. When the end is below the start, the start first goes
                // through Conversion_Angle before the subtraction.
                float sAngle = startAngle;
                float sweep = endAngle;
                if (endAngle < startAngle) sAngle = Conversion_Angle(sAngle);
                sweep -= sAngle;

                // Exact 0 or 360 marks a closed ellipse. DXF parameters 0 and 2π become 0 and 360,
                // giving sweep 360. Any other sweep is stored as an arc.
                if (sweep == 0f || sweep == 360f)
                {
                    // Full ellipses are stored only when this import flag is 1; otherwise nothing
                    // is written for them.
                    if (Myglobals.CadElimentEllipse == 1)
                    {
                        // Level mode keeps the drawing's X and Y as plan coordinates and takes Z
                        // from the level height.
                        if (Myglobals.CadLevelorElevation == 1)
                        {
                            // The counter is raised before indexing, so the first ellipse lands at
                            // index 1, matching the 1-based LayerObject loops.
                            Myglobals.EllipseObjectNumber++;
                            EllipseObjects o = new EllipseObjects();
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber] = o;
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber].Color = color.Name;
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber].Width = Myglobals.SelectedWidthToDraw;
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber].Style = Myglobals.SelectedLinSToDraw;
                            // Uses the first LayerObject whose name equals LayerName, scanning 1
                            // to Number. If none matches, the currently selected drawing layer is
                            // used.
                            int layer = Myglobals.SelectedLayerToDraw;
                            for (int i = 1; i <= LayerObject.Number; i++)
                            {
                                if (LayerObject.Name[i] == LayerName) { layer = i; break; }
                            }
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber].InLayer = layer;

                            // The centre is rounded to roundme places; the level height goes into
                            // Z unrounded.
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber].XReal = Math.Round(Point1.X, roundme);
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber].YReal = Math.Round(Point1.Y, roundme);
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber].ZReal = levelValue;
                            // Diameters are twice the semi-axes, so s1 10 and s2 5 give 20 and 10.
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber].Diameter1 = Math.Round(s1 * 2f, roundme);
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber].Diameter2 = Math.Round(s2 * 2f, roundme);
                            mainForm.EllipseObject[Myglobals.EllipseObjectNumber].RotatedAngle = rotation;
                        }

                        // Elevation mode treats the drawing's X as distance along the selected
                        // grid line and its Y as height.
                        if (Myglobals.CadLevelorElevation == 2)
                        {
                            MIBEZO.Classes.StructuralGridLine g;
                            // If no grid line is found, g is null and all four end coordinates
                            // become 0.
                            MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[Myglobals.CadAtElevation], out g);
                            double x1e = g != null ? g.X1Real : 0;
                            double y1e = g != null ? g.Y1Real : 0;
                            double x2e = g != null ? g.X2Real : 0;
                            double y2e = g != null ? g.Y2Real : 0;
                            double lenVector = Math.Sqrt(Math.Pow(x1e - x2e, 2) + Math.Pow(y1e - y2e, 2));
                            // The Angulo result is treated as degrees and converted to radians for
                            // Cos and Sin.
                            double angVector = AmsDraw.Angulo(x1e, y1e, x2e, y2e);
                            angVector = angVector * Math.PI / 180;
                            // Zsign is the sign of the cosine: +1 for an angle of 0°, -1 for 180°.
                            double Zsign = Math.Cos(angVector) / Math.Abs(Math.Cos(angVector));
                            double PointsEx, PointsYa;
                            PointsEx = Point1.X;
                            PointsYa = Point1.Y;
                            // Because Zsign times cos is never negative, the plan X offset always
                            // runs toward +X. With a grid line at 180° starting at (10, 0),
                            // drawing X 3 gives pointX 13 rather than 7.
                            double pointX = x1e + Zsign * PointsEx * Math.Cos(angVector);
                            double pointY = y1e + Zsign * PointsEx * Math.Sin(angVector);
                            // The drawing's Y becomes the height of the ellipse centre.
                            double pointZ = 0 + PointsYa;
                            Myglobals.EllipseObjectNumberE++;
                            EllipseObjectsE oe = new EllipseObjectsE();
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE] = oe;
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].Color = color.Name;
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].Width = Myglobals.SelectedWidthToDraw;
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].Style = Myglobals.SelectedLinSToDraw;
                            int layer = Myglobals.SelectedLayerToDraw;
                            for (int i = 1; i <= LayerObject.Number; i++)
                            {
                                if (LayerObject.Name[i] == LayerName) { layer = i; break; }
                            }
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].InLayer = layer;
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].XReal = Math.Round(pointX, roundme);
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].YReal = Math.Round(pointY, roundme);
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].ZReal = pointZ;
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].Diameter1 = Math.Round(s1 * 2f, roundme);
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].Diameter2 = Math.Round(s2 * 2f, roundme);
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].RotatedAngle = rotation;
                            // Records which grid line the ellipse belongs to, using the same id
                            // that placed it.
                            mainForm.EllipseObjectE[Myglobals.EllipseObjectNumberE].AtElevation = Myglobals.elevGridLine[Myglobals.CadAtElevation];
                        }
                    }
                }
                else
                {
                    // Elliptical arcs are stored only when this import flag is 1.
                    if (Myglobals.CadElimentArcEllipse == 1)
                    {
                        if (Myglobals.CadLevelorElevation == 1)
                        {
                            Myglobals.ArchEllipseObjectNumber++;
                            ArchEllipseObjects ao = new ArchEllipseObjects();
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber] = ao;
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Color = color.Name;
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Width = Myglobals.SelectedWidthToDraw;
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Style = Myglobals.SelectedLinSToDraw;
                            int layer = Myglobals.SelectedLayerToDraw;
                            for (int i = 1; i <= LayerObject.Number; i++)
                            {
                                if (LayerObject.Name[i] == LayerName) { layer = i; break; }
                            }
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].InLayer = layer;
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].XReal = Math.Round(Point1.X, roundme);
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].YReal = Math.Round(Point1.Y, roundme);
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].ZReal = levelValue;
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Diameter1 = Math.Round(s1 * 2f, roundme);
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Diameter2 = Math.Round(s2 * 2f, roundme);
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].RotatedAngle = rotation;
                            // Angle1 holds the start in degrees, and Angle2 holds the sweep, not
                            // the end angle. Start 30 and end 120 store 30 and 90.
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Angle1 = sAngle;
                            mainForm.ArchEllipseObject[Myglobals.ArchEllipseObjectNumber].Angle2 = sweep;
                            // Called with the index just filled, plus the unrounded centre,
                            // semi-axes, start, sweep and rotation.
                            AmsDraw.CalculateArchEllipseTwoPoints(Myglobals.ArchEllipseObjectNumber, Point1.X, Point1.Y, s1, s2, sAngle, sweep, rotation);
                        }

                        if (Myglobals.CadLevelorElevation == 2)
                        {
                            MIBEZO.Classes.StructuralGridLine g2;
                            // Projects the centre onto the current grid line exactly as the
                            // full-ellipse elevation branch does.
                            MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[Myglobals.CadAtElevation], out g2);
                            double x1e = g2 != null ? g2.X1Real : 0;
                            double y1e = g2 != null ? g2.Y1Real : 0;
                            double x2e = g2 != null ? g2.X2Real : 0;
                            double y2e = g2 != null ? g2.Y2Real : 0;
                            double lenVector2 = Math.Sqrt(Math.Pow(x1e - x2e, 2) + Math.Pow(y1e - y2e, 2));
                            double angVector2 = AmsDraw.Angulo(x1e, y1e, x2e, y2e);
                            angVector2 = angVector2 * Math.PI / 180;
                            double Zsign = Math.Cos(angVector2) / Math.Abs(Math.Cos(angVector2));
                            double PointsEx, PointsYa;
                            PointsEx = Point1.X;
                            PointsYa = Point1.Y;
                            double pointX = x1e + Zsign * PointsEx * Math.Cos(angVector2);
                            double pointY = y1e + Zsign * PointsEx * Math.Sin(angVector2);
                            double pointZ = 0 + PointsYa;
                            Myglobals.ArchEllipseObjectNumberE++;
                            ArchEllipseObjectsE aoe = new ArchEllipseObjectsE();
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE] = aoe;
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Color = color.Name;
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Width = Myglobals.SelectedWidthToDraw;
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Style = Myglobals.SelectedLinSToDraw;
                            int layer = Myglobals.SelectedLayerToDraw;
                            for (int i = 1; i <= LayerObject.Number; i++)
                            {
                                if (LayerObject.Name[i] == LayerName) { layer = i; break; }
                            }
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].InLayer = layer;
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].XReal = Math.Round(pointX, roundme);
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].YReal = Math.Round(pointY, roundme);
                            // Unlike the full-ellipse elevation branch, the height is rounded here
                            // as well.
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].ZReal = Math.Round(pointZ, roundme);
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Diameter1 = Math.Round(s1 * 2f, roundme);
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Diameter2 = Math.Round(s2 * 2f, roundme);
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].RotatedAngle = rotation;
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Angle1 = sAngle;
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].Angle2 = sweep;
                            mainForm.ArchEllipseObjectE[Myglobals.ArchEllipseObjectNumberE].AtElevation = Myglobals.elevGridLine[Myglobals.CadAtElevation];
                            // Receives the projected point and height rather than the raw drawing
                            // coordinates.
                            AmsDraw.CalculateArchEllipseTwoPointsE(Myglobals.ArchEllipseObjectNumberE, pointX, pointY, pointZ, s1, s2, sAngle, sweep, rotation);
                        }
                    }
                }
            }
        }
    }
}
