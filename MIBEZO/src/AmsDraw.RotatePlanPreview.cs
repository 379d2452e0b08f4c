/*
 * Draws a preview of every selected drawing object on the current story, as each would look after
 * turning Angle degrees counterclockwise about (CenterX, CenterY) in y-up world coordinates. One
 * method walks the object tables held on the main form in a fixed order: lines, circles, arcs,
 * ellipses, texts, dimensions, arc ellipses, regions, bars, line bars, rectangular bar groups,
 * rectangular shapes, flanged walls and tees. It draws each rotated copy onto the plan overlay
 * image. Stored objects are only read; the rotation exists only in the drawn pixels. World points
 * become pixels through the shared pan and zoom globals startX2d, startY2d and Zoom2d, with y
 * flipped because screen y grows downward. Every table is walked 1-based, up to a count kept in
 * Myglobals.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using MIBEZO.Classes.ViewHosting;


namespace MIBEZO
{

	public partial class AmsDraw
	{
		/// <summary>
		/// Angle is in degrees, and a positive value turns counterclockwise in the y-up world
		/// frame. Nothing here clears the overlay image or refreshes a control, so what reaches the
		/// screen depends on how the caller handles the image before and after this call.
		/// </summary>
		public static void RotateElementDraw(double CenterX, double CenterY, double Angle)
		{
			Form F = MainForm.TryGetMainForm();

			int Selected = 0;
			// This is π/180. Multiplying by it turns degrees into radians for Cos and Sin, and
			// dividing an Atan result by it turns radians back into degrees.
			const double Degree2Radian = 0.017453292519943295;
			// Every later draw goes through this one Graphics. Its transform is shared by all the
			// loops, which is why each rotated draw below resets it afterwards.
			Graphics G = Graphics.FromImage(ViewRenderTargets.PlanOverlayOr((MainForm)F).Image);
			// One-pixel black outline pen, shared by most shapes; texts, fills and bar-group edges
			// use their own brushes or pens.
			Pen EditedShapePen = new Pen(Color.Black, 1f);
			// Lines
			for (int i = 1; (i <= Myglobals.LineObjectNumber); i++)
			{
				// A line is previewed only when its stored elevation equals the selected story's
				// level exactly (double equality), and only when Selected is 1 or 2.
				if (((MainForm)F).LineObject[i].Z1Real == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).LineObject[i].Selected == 1 || ((MainForm)F).LineObject[i].Selected == 2)
					{
						Selected = 1;
						double X1Temp = ((MainForm)F).LineObject[i].X1Real;
						double Y1Temp = ((MainForm)F).LineObject[i].Y1Real;
						double X2Temp = ((MainForm)F).LineObject[i].X2Real;
						double Y2Temp = ((MainForm)F).LineObject[i].Y2Real;
						// From here through the regions, rotation is done in polar form. Each
						// point is reduced to its distance from the center and its polar angle in
						// degrees, Angle is added, and the point is projected back.
						double DL1 = Math.Sqrt(Math.Pow(X1Temp - CenterX, 2) + Math.Pow(Y1Temp - CenterY, 2));
						double DL2 = Math.Sqrt(Math.Pow(X2Temp - CenterX, 2) + Math.Pow(Y2Temp - CenterY, 2));
						double Angle1 = 0;
						double Angle2 = 0;
						// A point straight above or below the center is handled apart so that Atan
						// never divides by zero. Above gives 90, below gives -90, which points the
						// same way as 270. A point on the center itself has DL 0, so its angle has
						// no effect.
						if (X1Temp == CenterX)
						{
							if (Y1Temp > CenterY)
							{
								Angle1 = 90;
							}
							else
							{
								Angle1 = -90;
							}
						}
						else
						{
							// Atan of the absolute ratio gives a reference angle from 0 to 90, and
							// the quadrant tests fold it into 0 to 360. Example: dx = -1, dy = 1
							// gives 45, which the second branch turns into 135. A point with dy =
							// 0 is taken by the first test that fits, so dx > 0 gives 0 and dx < 0
							// gives 180.
							Angle1 = Math.Atan(Math.Abs(Y1Temp - CenterY) / Math.Abs(X1Temp - CenterX)) / Degree2Radian;
							if (X1Temp >= CenterX & Y1Temp >= CenterY)
							{
								Angle1 = Math.Abs(Angle1);
							}
							else if (X1Temp <= CenterX & Y1Temp >= CenterY)
							{
								Angle1 = 180 - Math.Abs(Angle1);
							}
							else if (X1Temp <= CenterX & Y1Temp <= CenterY)
							{
								Angle1 = 180 + Math.Abs(Angle1);
							}
							else if (X1Temp >= CenterX & Y1Temp <= CenterY)
							{
								Angle1 = 360 - Math.Abs(Angle1);
							}
						}


						if (X2Temp == CenterX)
						{
							if (Y2Temp > CenterY)
							{
								Angle2 = 90;
							}
							else
							{
								Angle2 = -90;
							}
						}
						else
						{
							Angle2 = Math.Atan(Math.Abs(Y2Temp - CenterY) / Math.Abs(X2Temp - CenterX)) / Degree2Radian;
							if (X2Temp >= CenterX & Y2Temp >= CenterY)
							{
								Angle2 = Math.Abs(Angle2);
							}
							else if (X2Temp <= CenterX & Y2Temp >= CenterY)
							{
								Angle2 = 180 - Math.Abs(Angle2);
							}
							else if (X2Temp <= CenterX & Y2Temp <= CenterY)
							{
								Angle2 = 180 + Math.Abs(Angle2);
							}
							else if (X2Temp >= CenterX & Y2Temp <= CenterY)
							{
								Angle2 = 360 - Math.Abs(Angle2);
							}
						}
						// Example: DL = √2, Angle1 = 135 and Angle = 45 give 180, so the start
						// point lands at (CenterX - 1.414, CenterY).
						double X1 = CenterX + DL1 * Math.Cos(Degree2Radian * (Angle1 + 1 * Angle));
						double Y1 = CenterY + DL1 * Math.Sin(Degree2Radian * (Angle1 + 1 * Angle));
						double X2 = CenterX + DL2 * Math.Cos(Degree2Radian * (Angle2 + 1 * Angle));
						double Y2 = CenterY + DL2 * Math.Sin(Degree2Radian * (Angle2 + 1 * Angle));
						// World to screen: x is scaled and offset, and y is negated. With startX2d
						// = 100, startY2d = 500 and Zoom2d = 20, the world point (2, 3) becomes
						// pixel (140, 440). The int casts truncate toward zero.
						int X1T = (int)(Myglobals.startX2d + X1 * Myglobals.Zoom2d);
						int Y1T = (int)(Myglobals.startY2d - Y1 * Myglobals.Zoom2d);
						int X2T = (int)(Myglobals.startX2d + X2 * Myglobals.Zoom2d);
						int Y2T = (int)(Myglobals.startY2d - Y2 * Myglobals.Zoom2d);
						G.DrawLine(EditedShapePen, X1T, Y1T, X2T, Y2T);
					}
				}
			}

			// Circles

			for (int i = 1; (i <= Myglobals.CircleObjectNumber); i++)
			{
				if (((MainForm)F).CircleObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).CircleObject[i].Selected == 1 || ((MainForm)F).CircleObject[i].Selected == 2)
					{
						Selected = 1;
						double XTemp = ((MainForm)F).CircleObject[i].XReal;
						double YTemp = ((MainForm)F).CircleObject[i].YReal;
						double DiaTemp = ((MainForm)F).CircleObject[i].Diameter;
						// A circle looks the same at any rotation, so only its center is moved,
						// and the diameter is kept.
						double DL = Math.Sqrt(Math.Pow(XTemp - CenterX, 2) + Math.Pow(YTemp - CenterY, 2));
						double Angle1 = 0;
						if (XTemp == CenterX)
						{
							if (YTemp > CenterY)
							{
								Angle1 = 90;
							}
							else
							{
								Angle1 = -90;
							}
						}
						else
						{
							Angle1 = Math.Atan(Math.Abs(YTemp - CenterY) / Math.Abs(XTemp - CenterX)) / Degree2Radian;
							if (XTemp >= CenterX & YTemp >= CenterY)
							{
								Angle1 = Math.Abs(Angle1);
							}
							else if (XTemp <= CenterX & YTemp >= CenterY)
							{
								Angle1 = 180 - Math.Abs(Angle1);
							}
							else if (XTemp <= CenterX & YTemp <= CenterY)
							{
								Angle1 = 180 + Math.Abs(Angle1);
							}
							else if (XTemp >= CenterX & YTemp <= CenterY)
							{
								Angle1 = 360 - Math.Abs(Angle1);
							}
						}
						double X = CenterX + DL * Math.Cos(Degree2Radian * (Angle1 + 1 * Angle));
						double Y = CenterY + DL * Math.Sin(Degree2Radian * (Angle1 + 1 * Angle));
						// The pixel diameter is truncated to an int, and DiaT / 2 below is integer
						// division, so the bounding square is centered on (XT, YT) to within a
						// pixel.
						int DiaT = (int)(DiaTemp * Myglobals.Zoom2d);
						int XT = (int)(Myglobals.startX2d + X * Myglobals.Zoom2d);
						int YT = (int)(Myglobals.startY2d - Y * Myglobals.Zoom2d);
						G.DrawEllipse(EditedShapePen, XT - DiaT / 2, YT - DiaT / 2, DiaT, DiaT);
					}
				}
			}

			// Arcs
			for (int i = 1; (i <= Myglobals.ArchObjectNumber); i++)
			{
				if (((MainForm)F).ArchObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).ArchObject[i].Selected == 1 || ((MainForm)F).ArchObject[i].Selected == 2)
					{
						Selected = 1;
						double XTemp = ((MainForm)F).ArchObject[i].XReal;
						double YTemp = ((MainForm)F).ArchObject[i].YReal;
						double DiaTemp = ((MainForm)F).ArchObject[i].Diameter;
						// For arcs, Angle1 holds the start angle and Angle2 the sweep, both in
						// degrees counterclockwise from the world x axis.
						double StartAngleTemp = ((MainForm)F).ArchObject[i].Angle1;
						double SweepAngleTemp = ((MainForm)F).ArchObject[i].Angle2;
						double DL = Math.Sqrt(Math.Pow(XTemp - CenterX, 2) + Math.Pow(YTemp - CenterY, 2));
						double Angle1 = 0;
						if (XTemp == CenterX)
						{
							if (YTemp > CenterY)
							{
								Angle1 = 90;
							}
							else
							{
								Angle1 = -90;
							}
						}
						else
						{
							Angle1 = Math.Atan(Math.Abs(YTemp - CenterY) / Math.Abs(XTemp - CenterX)) / Degree2Radian;
							if (XTemp >= CenterX & YTemp >= CenterY)
							{
								Angle1 = Math.Abs(Angle1);
							}
							else if (XTemp <= CenterX & YTemp >= CenterY)
							{
								Angle1 = 180 - Math.Abs(Angle1);
							}
							else if (XTemp <= CenterX & YTemp <= CenterY)
							{
								Angle1 = 180 + Math.Abs(Angle1);
							}
							else if (XTemp >= CenterX & YTemp <= CenterY)
							{
								Angle1 = 360 - Math.Abs(Angle1);
							}
						}
						double X = CenterX + DL * Math.Cos(Degree2Radian * (Angle1 + 1 * Angle));
						double Y = CenterY + DL * Math.Sin(Degree2Radian * (Angle1 + 1 * Angle));
						// A circular arc has no tilt of its own, so turning it means shifting its
						// start angle by Angle while the sweep stays the same. A single
						// subtraction brings a value in [360, 720) back into [0, 360), and
						// negative values are left unchanged.
						StartAngleTemp += Angle;
						if (StartAngleTemp >= 360) StartAngleTemp -= 360;
						float DiaTW = (float)(DiaTemp * Myglobals.Zoom2d);
						float XW = (float)(Myglobals.startX2d + X * Myglobals.Zoom2d);
						float YW = (float)(Myglobals.startY2d - Y * Myglobals.Zoom2d);
						// GDI+ measures arc angles clockwise on the y-down screen, so the start
						// and sweep are negated to keep the world's counterclockwise sense. Float
						// coordinates keep the sub-pixel position.
						G.DrawArc(EditedShapePen, XW - DiaTW / 2, YW - DiaTW / 2, DiaTW, DiaTW, (float)-StartAngleTemp, (float)-SweepAngleTemp);
					}
				}
			}

			// Ellipses
			for (int i = 1; (i <= Myglobals.EllipseObjectNumber); i++)
			{
				if (((MainForm)F).EllipseObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).EllipseObject[i].Selected == 1 || ((MainForm)F).EllipseObject[i].Selected == 2)
					{
						Selected = 1;
						double XTemp = ((MainForm)F).EllipseObject[i].XReal;
						double YTemp = ((MainForm)F).EllipseObject[i].YReal;
						double Diameter1Temp = ((MainForm)F).EllipseObject[i].Diameter1;
						double Diameter2Temp = ((MainForm)F).EllipseObject[i].Diameter2;
						// RotatedAngle is the tilt of the ellipse's own axes in degrees. Turning
						// the ellipse adds Angle to it, with the same single wrap at 360 as the
						// arcs.
						double AngleTemp = ((MainForm)F).EllipseObject[i].RotatedAngle;

						double DL = Math.Sqrt(Math.Pow(XTemp - CenterX, 2) + Math.Pow(YTemp - CenterY, 2));
						double Angle1 = 0;
						if (XTemp == CenterX)
						{
							if (YTemp > CenterY)
							{
								Angle1 = 90;
							}
							else
							{
								Angle1 = -90;
							}
						}
						else
						{
							Angle1 = Math.Atan(Math.Abs(YTemp - CenterY) / Math.Abs(XTemp - CenterX)) / Degree2Radian;
							if (XTemp >= CenterX & YTemp >= CenterY)
							{
								Angle1 = Math.Abs(Angle1);
							}
							else if (XTemp <= CenterX & YTemp >= CenterY)
							{
								Angle1 = 180 - Math.Abs(Angle1);
							}
							else if (XTemp <= CenterX & YTemp <= CenterY)
							{
								Angle1 = 180 + Math.Abs(Angle1);
							}
							else if (XTemp >= CenterX & YTemp <= CenterY)
							{
								Angle1 = 360 - Math.Abs(Angle1);
							}
						}
						double X = CenterX + DL * Math.Cos(Degree2Radian * (Angle1 + 1 * Angle));
						double Y = CenterY + DL * Math.Sin(Degree2Radian * (Angle1 + 1 * Angle));
						AngleTemp += Angle;
						if (AngleTemp >= 360) AngleTemp -= 360;
						int Dia1T = (int)(Diameter1Temp * Myglobals.Zoom2d);
						int Dia2T = (int)(Diameter2Temp * Myglobals.Zoom2d);
						int XT = (int)(Myglobals.startX2d + X * Myglobals.Zoom2d);
						int YT = (int)(Myglobals.startY2d - Y * Myglobals.Zoom2d);
						// With the transform at identity, the rotation by the negated tilt is
						// applied first; it shows as counterclockwise on screen because screen y
						// is flipped. Append then adds the move to the center pixel after it, so
						// an ellipse drawn centered on the origin comes out turned about its own
						// center.
						G.RotateTransform((float)(-AngleTemp));
						G.TranslateTransform(XT, YT, MatrixOrder.Append);
						// Diameter1 spans the ellipse's local x axis and Diameter2 its local y
						// axis, both centered on the origin of the transformed frame.
						G.DrawEllipse(EditedShapePen, -Dia1T / 2, -Dia2T / 2, Dia1T, Dia2T);
						// Without this reset, every following shape would be drawn inside this
						// ellipse's rotated and shifted frame.
						G.ResetTransform();
					}
				}
			}


			// Texts

			for (int i = 1; (i <= Myglobals.TextObjectNumber); i++)
			{
				if (((MainForm)F).TextObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).TextObject[i].Selected == 1 || ((MainForm)F).TextObject[i].Selected == 2)
					{
						Selected = 1;
						double XTemp = ((MainForm)F).TextObject[i].XReal;
						double YTemp = ((MainForm)F).TextObject[i].YReal;
						string TextTemp = ((MainForm)F).TextObject[i].Val;
						double AngleTemp = ((MainForm)F).TextObject[i].RotatedAngle;

						double DL = Math.Sqrt(Math.Pow(XTemp - CenterX, 2) + Math.Pow(YTemp - CenterY, 2));
						double Angle1 = 0;
						if (XTemp == CenterX)
						{
							if (YTemp > CenterY)
							{
								Angle1 = 90;
							}
							else
							{
								Angle1 = -90;
							}
						}
						else
						{
							Angle1 = Math.Atan(Math.Abs(YTemp - CenterY) / Math.Abs(XTemp - CenterX)) / Degree2Radian;
							if (XTemp >= CenterX & YTemp >= CenterY)
							{
								Angle1 = Math.Abs(Angle1);
							}
							else if (XTemp <= CenterX & YTemp >= CenterY)
							{
								Angle1 = 180 - Math.Abs(Angle1);
							}
							else if (XTemp <= CenterX & YTemp <= CenterY)
							{
								Angle1 = 180 + Math.Abs(Angle1);
							}
							else if (XTemp >= CenterX & YTemp <= CenterY)
							{
								Angle1 = 360 - Math.Abs(Angle1);
							}
						}
						double X = CenterX + DL * Math.Cos(Degree2Radian * (Angle1 + 1 * Angle));
						double Y = CenterY + DL * Math.Sin(Degree2Radian * (Angle1 + 1 * Angle));

						// The text color is looked up by the stored color name through
						// Color.FromName. The font size is in pixels and scales with Zoom2d, so
						// the text keeps its size in world units as the view zooms.
						SolidBrush YellowBrush1 = new SolidBrush(Color.FromName(((MainForm)F).TextObject[i].Color));
						float fontSize = (float)(((MainForm)F).TextObject[i].Size * Myglobals.Zoom2d);
						Font DrawFont1 = new Font(((MainForm)F).TextObject[i].FontName, fontSize, FontStyle.Regular, GraphicsUnit.Pixel);
						int XT = (int)(Myglobals.startX2d + X * Myglobals.Zoom2d);
						int YT = (int)(Myglobals.startY2d - Y * Myglobals.Zoom2d);
						// Here the frame is turned by the stored RotatedAngle alone, while Angle
						// moves only the insertion point. The rotate-then-translate order matches
						// the ellipses.
						G.RotateTransform((float)(-AngleTemp));
						G.TranslateTransform(XT, YT, MatrixOrder.Append);
						// Drawing at (0, 0) of the transformed frame puts the top-left of the text
						// on the rotated insertion point, turned with the text.
						G.DrawString(TextTemp, DrawFont1, YellowBrush1, 0, 0);
						G.ResetTransform();
					}
				}
			}

			// Dims
			for (int i = 1; (i <= Myglobals.DimensionObjectNumber); i++)
			{
				// A dimension is placed on a story by its text elevation, and only dimensions of
				// Type 0 are previewed.
				if (((MainForm)F).DimensionObject[i].TextZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).DimensionObject[i].Selected == 1 || ((MainForm)F).DimensionObject[i].Selected == 2)
					{
						if (((MainForm)F).DimensionObject[i].Type == 0)
						{
							Selected = 1;
							// The working arrays are sized LineNumber + 1 and used from index 1,
							// leaving slot 0 unused.
							int Lines = ((MainForm)F).DimensionObject[i].LineNumber;
							double[] X1 = new double[Lines + 1];
							double[] Y1 = new double[Lines + 1];
							double[] X2 = new double[Lines + 1];
							double[] Y2 = new double[Lines + 1];
							int[] X1P = new int[Lines + 1];
							int[] Y1P = new int[Lines + 1];
							int[] X2P = new int[Lines + 1];
							int[] Y2P = new int[Lines + 1];
							double[] Dist1 = new double[Lines + 1];
							double[] Dist2 = new double[Lines + 1];
							double[] Angle1 = new double[Lines + 1];
							double[] Angle2 = new double[Lines + 1];
							double ValTemp = ((MainForm)F).DimensionObject[i].Val;
							// The shown value is rounded to three decimals. Its ToString below
							// formats it with the current culture.
							double ValTempN = System.Math.Round(((MainForm)F).DimensionObject[i].Val, 3);
							for (int j = 1; j <= Lines; j++)
							{
								X1[j] = ((MainForm)F).DimensionObject[i].X1Real[j];
								Y1[j] = ((MainForm)F).DimensionObject[i].Y1Real[j];
								X2[j] = ((MainForm)F).DimensionObject[i].X2Real[j];
								Y2[j] = ((MainForm)F).DimensionObject[i].Y2Real[j];
							}
							double TextXTemp = ((MainForm)F).DimensionObject[i].TextXReal;
							double TextYTemp = ((MainForm)F).DimensionObject[i].TextYReal;
							double TextZTemp = ((MainForm)F).DimensionObject[i].TextZReal;
							double XTemp = 0;
							double YTemp = 0;
							// The inner loop runs one angle routine for both ends of segment j.
							// When k is 1, the start point goes into Dist1 and Angle1; when k is
							// 2, the end point goes into Dist2 and Angle2. XTemp and YTemp carry
							// whichever point k chose.
							for (int j = 1; j <= Lines; j++)
							{
								for (int k = 1; k <= 2; k++)
								{
									if (k == 1)
									{
										XTemp = X1[j];
										YTemp = Y1[j];
										Dist1[j] = Math.Sqrt(Math.Pow(XTemp - CenterX, 2) + Math.Pow(YTemp - CenterY, 2));
									}

									if (k == 2)
									{
										XTemp = X2[j];
										YTemp = Y2[j];
										Dist2[j] = Math.Sqrt(Math.Pow(XTemp - CenterX, 2) + Math.Pow(YTemp - CenterY, 2));
									}
									double AngleTemp = 0;
									if (XTemp == CenterX)
									{
										if (YTemp > CenterY)
										{
											AngleTemp = 90;
										}
										else
										{
											AngleTemp = -90;
										}
									}
									else
									{
										AngleTemp = Math.Atan(Math.Abs(YTemp - CenterY) / Math.Abs(XTemp - CenterX)) / Degree2Radian;
										if (XTemp >= CenterX & YTemp >= CenterY)
										{
											AngleTemp = Math.Abs(AngleTemp);
										}
										else if (XTemp <= CenterX & YTemp >= CenterY)
										{
											AngleTemp = 180 - Math.Abs(AngleTemp);
										}
										else if (XTemp <= CenterX & YTemp <= CenterY)
										{
											AngleTemp = 180 + Math.Abs(AngleTemp);
										}
										else if (XTemp >= CenterX & YTemp <= CenterY)
										{
											AngleTemp = 360 - Math.Abs(AngleTemp);
										}
									}
									if (k == 1) Angle1[j] = AngleTemp;
									if (k == 2) Angle2[j] = AngleTemp;
								}
							}

							// Endpoints are rotated only after every distance and angle has been
							// taken from the original coordinates.
							for (int j = 1; j <= Lines; j++)
							{
								X1[j] = CenterX + (Dist1[j] * Math.Cos(Degree2Radian * (Angle1[j] + 1 * Angle)));
								Y1[j] = CenterY + (Dist1[j] * Math.Sin(Degree2Radian * (Angle1[j] + 1 * Angle)));
								X2[j] = CenterX + (Dist2[j] * Math.Cos(Degree2Radian * (Angle2[j] + 1 * Angle)));
								Y2[j] = CenterY + (Dist2[j] * Math.Sin(Degree2Radian * (Angle2[j] + 1 * Angle)));
							}
							double TextSizeTemp = ((MainForm)F).DimensionObject[i].TextSize;
							float fontSize = (float)(TextSizeTemp * Myglobals.Zoom2d);
							Font DrawFont = new Font("Tahoma", fontSize, FontStyle.Regular, GraphicsUnit.Pixel);
							// MeasureText returns the text box in pixels. Dividing by Zoom2d turns
							// it into world units, and halving gives the half-width and
							// half-height used to center the text.
							Size textRes = TextRenderer.MeasureText(ValTempN.ToString(), DrawFont);
							double TextWidth = textRes.Width / Myglobals.Zoom2d / 2;
							double TextHeight = textRes.Height / Myglobals.Zoom2d / 2;
							// The label is centered on the rotated midpoint between the start of
							// segment 1 and the end of segment 2. It moves left by half its width
							// and up by half its height, since world y grows upward. Example: a 40
							// × 16 pixel box at zoom 20 gives offsets of 1 and 0.4, so midpoint
							// (5, 2) puts the text's top-left at (4, 2.4). The text itself is
							// drawn unrotated.
							TextXTemp = (X1[1] + X2[2]) / 2 - TextWidth;
							TextYTemp = (Y1[1] + Y2[2]) / 2 + TextHeight;
							for (int j = 1; j <= Lines; j++)
							{
								X1P[j] = (int)(Myglobals.startX2d + X1[j] * Myglobals.Zoom2d);
								Y1P[j] = (int)(Myglobals.startY2d - Y1[j] * Myglobals.Zoom2d);
								X2P[j] = (int)(Myglobals.startX2d + X2[j] * Myglobals.Zoom2d);
								Y2P[j] = (int)(Myglobals.startY2d - Y2[j] * Myglobals.Zoom2d);
							}

							int TextXP = (int)(Myglobals.startX2d + TextXTemp * Myglobals.Zoom2d);
							int TextYP = (int)(Myglobals.startY2d - TextYTemp * Myglobals.Zoom2d);
							Font DrawFont1 = new Font("Tahoma", fontSize, FontStyle.Regular, GraphicsUnit.Pixel);
							SolidBrush YellowBrush1 = new SolidBrush(Color.FromName(((MainForm)F).DimensionObject[i].Color));
							string DimTextTemp = ValTempN.ToString();
							// All segments use the shared black pen, while the value text uses the
							// dimension's own named color.
							for (int j = 1; j <= ((MainForm)F).DimensionObject[i].LineNumber; j++)
							{
								G.DrawLine(EditedShapePen, X1P[j], Y1P[j], X2P[j], Y2P[j]);
							}

							G.DrawString(DimTextTemp, DrawFont1, YellowBrush1, TextXP, TextYP);
						}
					}
				}
			}

			// Arch Ellipses

			for (int i = 1; (i <= Myglobals.ArchEllipseObjectNumber); i++)
			{
				if (((MainForm)F).ArchEllipseObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).ArchEllipseObject[i].Selected == 1 || ((MainForm)F).ArchEllipseObject[i].Selected == 2)
					{
						Selected = 1;
						double XTemp = ((MainForm)F).ArchEllipseObject[i].XReal;
						double YTemp = ((MainForm)F).ArchEllipseObject[i].YReal;
						double Diameter1Temp = ((MainForm)F).ArchEllipseObject[i].Diameter1;
						double Diameter2Temp = ((MainForm)F).ArchEllipseObject[i].Diameter2;
						double StartAngleTemp = ((MainForm)F).ArchEllipseObject[i].Angle1;
						double SweepAngleTemp = ((MainForm)F).ArchEllipseObject[i].Angle2;
						// Start and sweep are measured inside the ellipse's own tilted frame, and
						// RotatedAngle is that frame's tilt.
						double AngleTemp = ((MainForm)F).ArchEllipseObject[i].RotatedAngle;

						double DL = Math.Sqrt(Math.Pow(XTemp - CenterX, 2) + Math.Pow(YTemp - CenterY, 2));
						double Angle1 = 0;
						if (XTemp == CenterX)
						{
							if (YTemp > CenterY)
							{
								Angle1 = 90;
							}
							else
							{
								Angle1 = -90;
							}
						}
						else
						{
							Angle1 = Math.Atan(Math.Abs(YTemp - CenterY) / Math.Abs(XTemp - CenterX)) / Degree2Radian;
							if (XTemp >= CenterX & YTemp >= CenterY)
							{
								Angle1 = Math.Abs(Angle1);
							}
							else if (XTemp <= CenterX & YTemp >= CenterY)
							{
								Angle1 = 180 - Math.Abs(Angle1);
							}
							else if (XTemp <= CenterX & YTemp <= CenterY)
							{
								Angle1 = 180 + Math.Abs(Angle1);
							}
							else if (XTemp >= CenterX & YTemp <= CenterY)
							{
								Angle1 = 360 - Math.Abs(Angle1);
							}
						}
						double X = CenterX + DL * Math.Cos(Degree2Radian * (Angle1 + 1 * Angle));
						double Y = CenterY + DL * Math.Sin(Degree2Radian * (Angle1 + 1 * Angle));
						// Only the tilt takes Angle. The start and sweep turn with the frame
						// through the transform, so they stay unchanged, and RotateTransform
						// accepts any degree value, so no wrap is needed.
						AngleTemp += Angle;

						float XT = (float)(Myglobals.startX2d + X * Myglobals.Zoom2d);
						float YT = (float)(Myglobals.startY2d - Y * Myglobals.Zoom2d);
						float Dia1T = (float)(Diameter1Temp * Myglobals.Zoom2d);
						float Dia2T = (float)(Diameter2Temp * Myglobals.Zoom2d);
						G.RotateTransform((float)(-AngleTemp));
						G.TranslateTransform(XT, YT, MatrixOrder.Append);
						// The start and sweep are negated for GDI+'s clockwise screen angles, as
						// with circular arcs.
						G.DrawArc(EditedShapePen, -Dia1T / 2, -Dia2T / 2, Dia1T, Dia2T, (float)-StartAngleTemp, (float)-SweepAngleTemp);
						G.ResetTransform();
					}
				}
			}


			// Regions 

			for (int i = 1; (i <= Myglobals.RegionObjectNumber); i++)
			{
				// A region is placed on a story by the elevation of its first vertex.
				if (((MainForm)F).RegionObject[i].ZReal[1] == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).RegionObject[i].Selected == 1 || ((MainForm)F).RegionObject[i].Selected == 2)
					{
						Selected = 1;
						int Points = ((MainForm)F).RegionObject[i].PointNumbers;
						double HTemp = ((MainForm)F).RegionObject[i].ZReal[1];
						double[] X1 = new double[Points + 1];
						double[] Y1 = new double[Points + 1];
						int[] X1P = new int[Points + 1];
						int[] Y1P = new int[Points + 1];
						double[] Dist1 = new double[Points + 1];
						double[] Angle1 = new double[Points + 1];
						double XTemp = 0;
						double YTemp = 0;
						for (int j = 1; j <= Points; j++)
						{
							X1[j] = ((MainForm)F).RegionObject[i].XReal[j];
							Y1[j] = ((MainForm)F).RegionObject[i].YReal[j];
						}
						XTemp = 0;
						YTemp = 0;
						for (int j = 1; j <= Points; j++) // calculating the distance and angle between  centrer points and the point
						{
							XTemp = X1[j];
							YTemp = Y1[j];
							Dist1[j] = Math.Sqrt(Math.Pow(XTemp - CenterX, 2) + Math.Pow(YTemp - CenterY, 2));
							double AngleTemp = 0;
							if (XTemp == CenterX)
							{
								if (YTemp > CenterY)
								{
									AngleTemp = 90;
								}
								else
								{
									AngleTemp = -90;
								}
							}
							else
							{
								AngleTemp = Math.Atan(Math.Abs(YTemp - CenterY) / Math.Abs(XTemp - CenterX)) / Degree2Radian;
								if (XTemp >= CenterX & YTemp >= CenterY)
								{
									AngleTemp = Math.Abs(AngleTemp);
								}
								else if (XTemp <= CenterX & YTemp >= CenterY)
								{
									AngleTemp = 180 - Math.Abs(AngleTemp);
								}
								else if (XTemp <= CenterX & YTemp <= CenterY)
								{
									AngleTemp = 180 + Math.Abs(AngleTemp);
								}
								else if (XTemp >= CenterX & YTemp <= CenterY)
								{
									AngleTemp = 360 - Math.Abs(AngleTemp);
								}
							}
							Angle1[j] = AngleTemp;
						}
						// RegP has Points + 2 slots. Slot 0 is unused, slots 1 to Points hold the
						// rotated vertices, and slot Points + 1 repeats the first vertex to close
						// the ring. Skip(1) drops slot 0, so with 4 vertices FillPolygon receives
						// 5 points ending back at the start.
						Point[] RegP = new Point[Points + 2];
						// updating the points coordinates 
						for (int j = 1; j <= Points; j++)
						{
							X1[j] = CenterX + (Dist1[j] * Math.Cos(Degree2Radian * (Angle1[j] + 1 * Angle)));
							Y1[j] = CenterY + (Dist1[j] * Math.Sin(Degree2Radian * (Angle1[j] + 1 * Angle)));
							RegP[j].X = (int)(Myglobals.startX2d + X1[j] * Myglobals.Zoom2d);
							RegP[j].Y = (int)(Myglobals.startY2d - Y1[j] * Myglobals.Zoom2d);
						}
						RegP[Points + 1].X = RegP[1].X;
						RegP[Points + 1].Y = RegP[1].Y;

						int alpha = 100;
						// An alpha of 100 out of 255 makes the light gray fill see-through, so
						// what lies under the region stays visible.
						SolidBrush RegAreaBrush = new SolidBrush(Color.FromArgb(alpha, Color.FromName("LightGray")));
						G.FillPolygon(RegAreaBrush, RegP.Skip(1).ToArray());
						// Each outline edge runs from vertex j to vertex j + 1, and the last edge
						// goes from vertex Points back to vertex 1.
						for (int j = 1; j <= Points; j++)
						{
							if (j != Points)
							{
								G.DrawLine(EditedShapePen, RegP[j].X, RegP[j].Y, RegP[j + 1].X, RegP[j + 1].Y);
							}
							else
							{
								G.DrawLine(EditedShapePen, RegP[j].X, RegP[j].Y, RegP[1].X, RegP[1].Y);
							}
						}
					}
				}
			}

			// Bars
			int[] BarIndex = new int[Myglobals.BarsNumber + 1];
			// BarIndex holds 0 to BarsNumber, each slot holding its own index. The Where filters
			// below use it as the list of bar numbers when they pick bars by the group they belong
			// to.
			for (int i = 1; i <= Myglobals.BarsNumber; i++) BarIndex[i] = i;
			// Bars are drawn as solid black filled circles, not outlines.
			SolidBrush BarColor = new SolidBrush(Color.Black);
			for (int i = 1; i <= Myglobals.BarsNumber; i++)
			{
				if (((MainForm)F).BarG[i].ZR == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					// This loop draws only Type 1 bars; the bars counted in a line or rectangular
					// group are drawn with that group below.
					if (((MainForm)F).BarG[i].Type == 1) //  Single)
					{
						if (((MainForm)F).BarG[i].Selected == 2 || ((MainForm)F).BarG[i].Selected == 1)
						{
							Selected = 1;
							// From here on, rotation works on offsets from the center through a
							// rotation matrix with -Angle. This equals x' = x cos A - y sin A and
							// y' = x sin A + y cos A, which is the same counterclockwise turn as
							// the polar form above. Example: offset (1, 0) with Angle 90 becomes
							// (0, 1).
							double XTemp = ((MainForm)F).BarG[i].XR - CenterX;
							double YTemp = ((MainForm)F).BarG[i].YR - CenterY;
							double DTemp = ((MainForm)F).BarG[i].DR;
							double XTempN = XTemp * Math.Cos(Degree2Radian * -Angle) + YTemp * Math.Sin(Degree2Radian * -Angle);
							double YTempN = -XTemp * Math.Sin(Degree2Radian * -Angle) + YTemp * Math.Cos(Degree2Radian * -Angle);
							XTempN += CenterX;
							YTempN += CenterY;
							// The bar diameter DR scales with zoom, and the filled circle is
							// centered on the rotated bar position.
							float DTW = (float)(DTemp * Myglobals.Zoom2d);
							float XW = (float)(Myglobals.startX2d + XTempN * Myglobals.Zoom2d);
							float YW = (float)(Myglobals.startY2d - YTempN * Myglobals.Zoom2d);
							G.FillEllipse(BarColor, XW - DTW / 2, YW - DTW / 2, DTW, DTW);
						}
					}
				}
			}

			// A selected line bar draws its own segment, then every bar whose InLine equals i.
			// Those bars are drawn whatever their own Selected or Type values are.
			for (int i = 1; i <= Myglobals.LineBarsNumber; i++)
			{
				if (((MainForm)F).LineBarG[i].Z1R == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).LineBarG[i].Selected == 2 || ((MainForm)F).LineBarG[i].Selected == 1)
					{
						// The filter scans every entry of BarIndex once for each selected line
						// bar.
						int[] BarInds = BarIndex.Where(x => ((MainForm)F).BarG[x].InLine == i).ToArray();
						Selected = 1;
						double X1Temp = ((MainForm)F).LineBarG[i].X1R - CenterX;
						double Y1Temp = ((MainForm)F).LineBarG[i].Y1R - CenterY;
						double X2Temp = ((MainForm)F).LineBarG[i].X2R - CenterX;
						double Y2Temp = ((MainForm)F).LineBarG[i].Y2R - CenterY;
						double X1TempN = X1Temp * Math.Cos(Degree2Radian * (-1 * Angle)) + Y1Temp * Math.Sin(Degree2Radian * (-1 * Angle));
						double Y1TempN = -X1Temp * Math.Sin(Degree2Radian * (-1 * Angle)) + Y1Temp * Math.Cos(Degree2Radian * (-1 * Angle));
						X1TempN += CenterX;
						Y1TempN += CenterY;
						double X2TempN = X2Temp * Math.Cos(Degree2Radian * (-1 * Angle)) + Y2Temp * Math.Sin(Degree2Radian * (-1 * Angle));
						double Y2TempN = -X2Temp * Math.Sin(Degree2Radian * (-1 * Angle)) + Y2Temp * Math.Cos(Degree2Radian * (-1 * Angle));
						X2TempN += CenterX;
						Y2TempN += CenterY;
						float X1 = (float)(Myglobals.startX2d + X1TempN * Myglobals.Zoom2d);
						float Y1 = (float)(Myglobals.startY2d - Y1TempN * Myglobals.Zoom2d);
						float X2 = (float)(Myglobals.startX2d + X2TempN * Myglobals.Zoom2d);
						float Y2 = (float)(Myglobals.startY2d - Y2TempN * Myglobals.Zoom2d);
						G.DrawLine(EditedShapePen, X1, Y1, X2, Y2);
						for (int k1 = 0; k1 < BarInds.Length; k1++)
						{
							int K = BarInds[k1];
							double XTemp = ((MainForm)F).BarG[K].XR - CenterX;
							double YTemp = ((MainForm)F).BarG[K].YR - CenterY;
							double DTemp = ((MainForm)F).BarG[K].DR;
							// The endpoint variables are reused here to hold each member bar's
							// rotated position.
							X1TempN = XTemp * Math.Cos(Degree2Radian * -Angle) + YTemp * Math.Sin(Degree2Radian * -Angle);
							Y1TempN = -XTemp * Math.Sin(Degree2Radian * -Angle) + YTemp * Math.Cos(Degree2Radian * -Angle);
							X1TempN += CenterX;
							Y1TempN += CenterY;
							float DTW = (float)(DTemp * Myglobals.Zoom2d);
							X1 = (float)(Myglobals.startX2d + X1TempN * Myglobals.Zoom2d);
							Y1 = (float)(Myglobals.startY2d - Y1TempN * Myglobals.Zoom2d);
							G.FillEllipse(BarColor, X1 - DTW / 2, Y1 - DTW / 2, DTW, DTW);
						}

					}

				}
			}

			// A rectangular bar group is placed on a story, and counted as selected, by its first
			// edge's EDZ1R[1] and EDSelected[1].
			for (int i = 1; i <= Myglobals.RecBarsNumber; i++)
			{
				if (((MainForm)F).MultiLineBarsG[i].EDZ1R[1] == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).MultiLineBarsG[i].EDSelected[1] == 2 || ((MainForm)F).MultiLineBarsG[i].EDSelected[1] == 1)
					{
						int[] BarInds = BarIndex.Where(x => ((MainForm)F).BarG[x].InREC == i).ToArray();
						Selected = 1;
						// Edges and corners are read from 1 to Points + 1, so the arrays are sized
						// Points + 2 to fit that last index.
						int Points = ((MainForm)F).MultiLineBarsG[i].PointNumbers;
						double RotationAngleTemp = ((MainForm)F).MultiLineBarsG[i].RotationAngle;
						double[] X1 = new double[Points + 2];
						double[] Y1 = new double[Points + 2];
						double[] X2 = new double[Points + 2];
						double[] Y2 = new double[Points + 2];
						double[] X3 = new double[Points + 2];
						double[] Y3 = new double[Points + 2];
						double[] angle = new double[Points + 2];
						// Every point is stored as an offset from the rotation center, ready for
						// the rotation matrix.
						for (int j = 1; j <= Points + 1; j++)
						{
							X1[j] = ((MainForm)F).MultiLineBarsG[i].EDX1R[j] - CenterX;
							Y1[j] = ((MainForm)F).MultiLineBarsG[i].EDY1R[j] - CenterY;
							X2[j] = ((MainForm)F).MultiLineBarsG[i].EDX2R[j] - CenterX;
							Y2[j] = ((MainForm)F).MultiLineBarsG[i].EDY2R[j] - CenterY;
							X3[j] = ((MainForm)F).MultiLineBarsG[i].CornerXR[j] - CenterX;
							Y3[j] = ((MainForm)F).MultiLineBarsG[i].CornerYR[j] - CenterY;
						}
						double VTemp = 0, WTemp = 0;
						for (int j = 1; j <= Points + 1; j++)
						{
							VTemp = X1[j] * Math.Cos(Degree2Radian * (-1 * Angle)) + Y1[j] * Math.Sin(Degree2Radian * (-1 * Angle));
							WTemp = -X1[j] * Math.Sin(Degree2Radian * (-1 * Angle)) + Y1[j] * Math.Cos(Degree2Radian * (-1 * Angle));
							VTemp += CenterX;
							WTemp += CenterY;
							X1[j] = VTemp;
							Y1[j] = WTemp;

							VTemp = X2[j] * Math.Cos(Degree2Radian * (-1 * Angle)) + Y2[j] * Math.Sin(Degree2Radian * (-1 * Angle));
							WTemp = -X2[j] * Math.Sin(Degree2Radian * (-1 * Angle)) + Y2[j] * Math.Cos(Degree2Radian * (-1 * Angle));
							VTemp += CenterX;
							WTemp += CenterY;
							X2[j] = VTemp;
							Y2[j] = WTemp;

							VTemp = X3[j] * Math.Cos(Degree2Radian * (-1 * Angle)) + Y3[j] * Math.Sin(Degree2Radian * (-1 * Angle));
							WTemp = -X3[j] * Math.Sin(Degree2Radian * (-1 * Angle)) + Y3[j] * Math.Cos(Degree2Radian * (-1 * Angle));
							VTemp += CenterX;
							WTemp += CenterY;
							X3[j] = VTemp;
							Y3[j] = WTemp;
							// A corner arc's start angle moves by Angle, with one wrap at 360,
							// while its sweep CornerAngle2 stays the same.
							float AngleTemp = (float)(((MainForm)F).MultiLineBarsG[i].CornerAngle1[j] + Angle);
							if (AngleTemp >= 360) AngleTemp -= 360;
							angle[j] = AngleTemp;
						}
						for (int j = 1; j <= Points + 1; j++)
						{
							float X1P = (float)(Myglobals.startX2d + X1[j] * Myglobals.Zoom2d);
							float Y1P = (float)(Myglobals.startY2d - Y1[j] * Myglobals.Zoom2d);
							float X2P = (float)(Myglobals.startX2d + X2[j] * Myglobals.Zoom2d);
							float Y2P = (float)(Myglobals.startY2d - Y2[j] * Myglobals.Zoom2d);
							// The edge pen width TIED2D is in pixels and does not scale with zoom.
							// A new pen is made for each edge.
							float TIED = ((MainForm)F).MultiLineBarsG[i].TIED2D;
							Pen EDPen = new Pen(Color.Black, TIED);
							G.DrawLine(EDPen, X1P, Y1P, X2P, Y2P);

							// CornerDR is doubled and scaled, giving the pixel diameter of the
							// corner arc. Arcs under 3 pixels across are not drawn.
							float CornerDR = (float)(2 * ((MainForm)F).MultiLineBarsG[i].CornerDR[j] * Myglobals.Zoom2d);
							if (CornerDR >= 3)
							{
								// The arc starts 2 degrees early and sweeps 4 degrees longer, so
								// it runs 2 degrees past each end and overlaps the straight edges
								// beside it. Both angles are negated below for GDI+.
								float StartAngleC = (float)(angle[j] - 2);
								float SweepAngleC = (float)(((MainForm)F).MultiLineBarsG[i].CornerAngle2[j] + 4);
								X1P = (float)(Myglobals.startX2d + X3[j] * Myglobals.Zoom2d);
								Y1P = (float)(Myglobals.startY2d - Y3[j] * Myglobals.Zoom2d);
								G.DrawArc(EDPen, X1P - CornerDR / 2, Y1P - CornerDR / 2, CornerDR, CornerDR, -StartAngleC, -SweepAngleC);
							}
						}
						// Every bar whose InREC equals this group's index is drawn as a rotated
						// filled circle, as in the line bars.
						for (int k1 = 0; k1 < BarInds.Length; k1++)
						{
							int K = BarInds[k1];
							double XTemp = ((MainForm)F).BarG[K].XR - CenterX;
							double YTemp = ((MainForm)F).BarG[K].YR - CenterY;
							double DTemp = ((MainForm)F).BarG[K].DR;
							VTemp = XTemp * Math.Cos(Degree2Radian * -Angle) + YTemp * Math.Sin(Degree2Radian * -Angle);
							WTemp = -XTemp * Math.Sin(Degree2Radian * -Angle) + YTemp * Math.Cos(Degree2Radian * -Angle);
							VTemp += CenterX;
							WTemp += CenterY;
							float DTW = (float)(DTemp * Myglobals.Zoom2d);
							float XW = (float)(Myglobals.startX2d + VTemp * Myglobals.Zoom2d);
							float YW = (float)(Myglobals.startY2d - WTemp * Myglobals.Zoom2d);
							G.FillEllipse(BarColor, XW - DTW / 2, YW - DTW / 2, DTW, DTW);
						}
					}
				}
			}

			// Rectangular shape
			for (int i = 1; i <= Myglobals.RecShapeNumber; i++)
			{
				// A rectangular shape is placed on a story by its CenterZ and counted as selected
				// by its first edge's EDSelected[1].
				if (((MainForm)F).RecShapeG[i].CenterZ == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).RecShapeG[i].EDSelected[1] == 2 || ((MainForm)F).RecShapeG[i].EDSelected[1] == 1)
					{
						Selected = 1;
						// The shape has four edges, each running from EDX1R/EDY1R to EDX2R/EDY2R,
						// and all are offset from the center before rotation.
						int Points = 4;
						double[] X1 = new double[Points + 2];
						double[] Y1 = new double[Points + 2];
						double[] X2 = new double[Points + 2];
						double[] Y2 = new double[Points + 2];

						for (int j = 1; j <= Points; j++)
						{
							X1[j] = ((MainForm)F).RecShapeG[i].EDX1R[j] - CenterX;
							Y1[j] = ((MainForm)F).RecShapeG[i].EDY1R[j] - CenterY;
							X2[j] = ((MainForm)F).RecShapeG[i].EDX2R[j] - CenterX;
							Y2[j] = ((MainForm)F).RecShapeG[i].EDY2R[j] - CenterY;
						}
						// RecRect has six slots. Slot 0 is unused, slots 1 to 4 hold each edge's
						// rotated start pixel, and slot 5 repeats slot 1; Skip(1) hands five
						// closing points to FillPolygon.
						PointF[] RecRect = new PointF[6];
						for (int j = 1; j <= Points; j++)
						{
							// calculate rotation
							double VTemp = X1[j] * Math.Cos(Degree2Radian * (-1 * Angle)) + Y1[j] * Math.Sin(Degree2Radian * (-1 * Angle));
							double WTemp = -X1[j] * Math.Sin(Degree2Radian * (-1 * Angle)) + Y1[j] * Math.Cos(Degree2Radian * (-1 * Angle));
							VTemp += CenterX;
							WTemp += CenterY;
							double V2Temp = X2[j] * Math.Cos(Degree2Radian * (-1 * Angle)) + Y2[j] * Math.Sin(Degree2Radian * (-1 * Angle));
							double W2Temp = -X2[j] * Math.Sin(Degree2Radian * (-1 * Angle)) + Y2[j] * Math.Cos(Degree2Radian * (-1 * Angle));
							V2Temp += CenterX;
							W2Temp += CenterY;
							float X1P = (float)(Myglobals.startX2d + VTemp * Myglobals.Zoom2d);
							float Y1P = (float)(Myglobals.startY2d - WTemp * Myglobals.Zoom2d);
							float X2P = (float)(Myglobals.startX2d + V2Temp * Myglobals.Zoom2d);
							float Y2P = (float)(Myglobals.startY2d - W2Temp * Myglobals.Zoom2d);
							G.DrawLine(EditedShapePen, X1P, Y1P, X2P, Y2P);
							// The fill polygon is built from each edge's start point only.
							RecRect[j].X = X1P;
							RecRect[j].Y = Y1P;
						}

						RecRect[5].X = RecRect[1].X; ;
						RecRect[5].Y = RecRect[1].Y;
						// Gray dots at 25 percent over white at alpha 30 give a light hatched
						// fill, so lines under the shape stay visible.
						HatchBrush RecRegionBrush = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
						G.FillPolygon(RecRegionBrush, RecRect.Skip(1).ToArray());

					}
				}
			}

			// Flanged Wall shape
			for (int i = 1; i <= Myglobals.FlangedWallShapeNumber; i++)
			{
				// Flanged walls are chosen by selection alone, with no story-level test, so a
				// selected one is previewed whatever story is current.
				if (((MainForm)F).FlangedWallShapeG[i].Selected == 2 || ((MainForm)F).FlangedWallShapeG[i].Selected == 1)
				{
					Selected = 1;
					// The outline has 12 vertices. Each edge runs to the next vertex, and the last
					// edge closes back to vertex 1.
					int Points = 12;
					// SecPoint has 14 slots. Slot 0 is unused, slots 1 to 12 hold the vertices and
					// slot 13 repeats the first to close the fill.
					PointF[] SecPoint = new PointF[14];
					double AngleTemp = ((MainForm)F).FlangedWallShapeG[i].RotationAngle;
					double[] X1 = new double[Points + 2];
					double[] Y1 = new double[Points + 2];
					for (int j = 1; j <= Points; j++)
					{
						X1[j] = ((MainForm)F).FlangedWallShapeG[i].PointXReal[j] - CenterX;
						Y1[j] = ((MainForm)F).FlangedWallShapeG[i].PointYReal[j] - CenterY;
					}

					for (int j = 1; j <= Points; j++)
					{
						// calculate rotation
						double VTemp = X1[j] * Math.Cos(Degree2Radian * (-1 * Angle)) + Y1[j] * Math.Sin(Degree2Radian * (-1 * Angle));
						double WTemp = -X1[j] * Math.Sin(Degree2Radian * (-1 * Angle)) + Y1[j] * Math.Cos(Degree2Radian * (-1 * Angle));
						// The rotated vertices replace the offsets in place and are moved back out
						// from the center.
						X1[j] = VTemp + CenterX;
						Y1[j] = WTemp + CenterY;
					}
					for (int j = 1; j <= Points; j++)
					{
						float X1P = (float)(Myglobals.startX2d + X1[j] * Myglobals.Zoom2d);
						float Y1P = (float)(Myglobals.startY2d - Y1[j] * Myglobals.Zoom2d);
						float X2P = 0;
						float Y2P = 0;
						if (j < Points)
						{
							X2P = (float)(Myglobals.startX2d + X1[j + 1] * Myglobals.Zoom2d);
							Y2P = (float)(Myglobals.startY2d - Y1[j + 1] * Myglobals.Zoom2d);
						}
						else
						{
							X2P = (float)(Myglobals.startX2d + X1[1] * Myglobals.Zoom2d);
							Y2P = (float)(Myglobals.startY2d - Y1[1] * Myglobals.Zoom2d);
						}
						G.DrawLine(EditedShapePen, X1P, Y1P, X2P, Y2P);
						SecPoint[j].X = X1P;
						SecPoint[j].Y = Y1P;
					}

					SecPoint[13].X = SecPoint[1].X; ;
					SecPoint[13].Y = SecPoint[1].Y;
					HatchBrush SecondRegionBrush = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
					// The closed ring, minus slot 0, is filled with the same light gray hatch as
					// the rectangular shapes.
					G.FillPolygon(SecondRegionBrush, SecPoint.Skip(1).ToArray());

				}
			}

			// Tee shape
			for (int i = 1; i <= Myglobals.TeeShapeNumber; i++)
			{
				// Tee shapes are also chosen by selection alone, with no story-level test.
				if (((MainForm)F).TeeShapeG[i].Selected == 2 || ((MainForm)F).TeeShapeG[i].Selected == 1)
				{
					Selected = 1;
					// The outline has 8 vertices and is closed the same way as the flanged wall.
					// SecPoint has 10 slots: slot 0 unused, 1 to 8 for the vertices and 9 to
					// close.
					int Points = 8;
					PointF[] SecPoint = new PointF[10];
					double[] X1 = new double[Points + 2];
					double[] Y1 = new double[Points + 2];
					for (int j = 1; j <= Points; j++)
					{
						X1[j] = ((MainForm)F).TeeShapeG[i].PointXReal[j] - CenterX;
						Y1[j] = ((MainForm)F).TeeShapeG[i].PointYReal[j] - CenterY;
					}
					double VTemp = 0;
					double WTemp = 0;
					for (int j = 1; j <= Points; j++)
					{
						VTemp = X1[j] * Math.Cos(Degree2Radian * (-1 * Angle)) + Y1[j] * Math.Sin(Degree2Radian * (-1 * Angle));
						WTemp = -X1[j] * Math.Sin(Degree2Radian * (-1 * Angle)) + Y1[j] * Math.Cos(Degree2Radian * (-1 * Angle));
						X1[j] = VTemp + CenterX;
						Y1[j] = WTemp + CenterY;
					}
					for (int j = 1; j <= Points; j++)
					{
						float X1P = (float)(Myglobals.startX2d + X1[j] * Myglobals.Zoom2d);
						float Y1P = (float)(Myglobals.startY2d - Y1[j] * Myglobals.Zoom2d);
						float X2P = 0;
						float Y2P = 0;
						if (j < Points)
						{
							X2P = (float)(Myglobals.startX2d + X1[j + 1] * Myglobals.Zoom2d);
							Y2P = (float)(Myglobals.startY2d - Y1[j + 1] * Myglobals.Zoom2d);
						}
						else
						{
							X2P = (float)(Myglobals.startX2d + X1[1] * Myglobals.Zoom2d);
							Y2P = (float)(Myglobals.startY2d - Y1[1] * Myglobals.Zoom2d);
						}
						G.DrawLine(EditedShapePen, X1P, Y1P, X2P, Y2P);
						SecPoint[j].X = X1P;
						SecPoint[j].Y = Y1P;
					}

					// Repeating the first vertex closes the fill polygon once Skip(1) drops slot
					// 0.
					SecPoint[9].X = SecPoint[1].X;
					SecPoint[9].Y = SecPoint[1].Y;
					HatchBrush TeeRegionBrush = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
					G.FillPolygon(TeeRegionBrush, SecPoint.Skip(1).ToArray());
				}
			}


		}

	}
}
