/*
 * Draws a black preview of the selected drawing elements as they would look reflected across the
 * mirror line from (X1, Y1) to (X2, Y2), painting onto the main form's plan overlay image. The
 * method first turns the mirror line into a direction angle in degrees. It then walks each element
 * collection in turn (lines, circles, arcs, ellipses, texts, dimensions, elliptic arcs, regions,
 * bars, bar lines, bar polylines and three shape kinds), and most loops keep only elements on the
 * selected story whose Selected flag is 1 or 2. Every kept point is reflected the same way:
 * DistanceCalc is called for that point, the shared Thedistance value is read, and the point is
 * shifted by twice that distance perpendicular to the mirror line. The reflected model coordinates
 * are then mapped to pixels through the shared startX2d, startY2d and Zoom2d values, with Y
 * flipped. Because Thedistance is shared, each DistanceCalc call must stay directly before the
 * shift that reads it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Linq;

namespace MIBEZO
{
	public partial class AmsDraw
	{
		/// <summary>
		/// X1, Y1, X2, Y2 are the mirror line's end points in model units. If both points coincide,
		/// the X2 == X1 test still picks the vertical case.
		/// </summary>
		public static void MirrorElementDraw(double X1, double Y1, double X2, double Y2)
		{
			int I;
			Form F = MainForm.TryGetMainForm();
			// The preview is drawn into the bitmap returned by PlanOverlayOr for the main form,
			// not onto the form surface, so it appears wherever that overlay image is shown.
			Graphics graph = Graphics.FromImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanOverlayOr((MainForm)F).Image);
			Pen Pblack = new Pen(Color.Black, 1f);
			int PResult = 0;
			// Despite its name, pi holds the degrees-to-radians factor PI/180. Multiplying degrees
			// by it gives radians, and dividing an Atan result in radians by it gives degrees.
			double pi = Math.PI / 180.0;
			// DeltaToXaxis is the mirror line's direction in degrees, counted counter-clockwise
			// from the model X axis. Every reflection below derives its perpendicular shift from
			// it.
			double DeltaToXaxis = 0.0;
			double diffangle = 0.0;
			if (X2 == X1)
			{
				//Vertical mirror
				DeltaToXaxis = 90.0;
				diffangle = 90.0;
			}
			else
			{
				//General equation
				DeltaToXaxis = Math.Atan((double)Math.Abs(Y2 - Y1) / Math.Abs(X2 - X1)) / pi;
				diffangle = Math.Atan((double)Math.Abs(Y2 - Y1) / Math.Abs(X2 - X1)) / pi;
				// A horizontal mirror uses 180 rather than 0. The shift vector (−sin δ, cos δ)
				// then becomes (0, −1), so points move straight down by 2·Thedistance.
				if (Y2 == Y1)
				{
					//X mirror
					DeltaToXaxis = 180.0;
				}
				else
				{
					// Here both deltas are negative, so the direction points down-left and is 180
					// + a. For example, (2,2) to (0,0) gives 225.
					if (X1 > X2 & Y1 > Y2)
					{
						DeltaToXaxis = 180.0 + Math.Abs(DeltaToXaxis);
					}
					else
					{
						// Here both deltas are positive, so the acute angle is used as is.
						if (X2 > X1 & Y2 > Y1)
						{
							DeltaToXaxis = Math.Abs(DeltaToXaxis);
						}
						else
						{
							// Here X grows while Y falls, so the angle is −a. For example, (0,1)
							// to (1,0) gives −45.
							if (X1 < X2 & Y1 > Y2)
							{
								DeltaToXaxis = -Math.Abs(DeltaToXaxis);
							}
							else
							{
								// Here X falls while Y grows, so the angle is 180 − a. For
								// example, (1,0) to (0,1) gives 135.
								if (X2 < X1 & Y2 > Y1)
								{
									DeltaToXaxis = 180.0 - Math.Abs(DeltaToXaxis);
								}
							}
						}
					}
				}
			}

			//LINE

			for (I = 1; I <= Myglobals.LineObjectNumber; I++)
			{
				// Element arrays are 1-based up to the shared count. An element is previewed only
				// when its Z exactly equals, as a double, the level value of the selected story.
				if (((MainForm)F).LineObject[I].Z1Real == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					// Selected values 1 and 2 both count as selected; any other value is skipped.
					if (((MainForm)F).LineObject[I].Selected == 1 | ((MainForm)F).LineObject[I].Selected == 2)
					{
						PResult = 1;
						double X1Mirror = ((MainForm)F).LineObject[I].X1Real;
						double Y1Mirror = ((MainForm)F).LineObject[I].Y1Real;
						double X2Mirror = ((MainForm)F).LineObject[I].X2Real;
						double Y2Mirror = ((MainForm)F).LineObject[I].Y2Real;
						// Thedistance is read right after DistanceCalc for this point, so the call
						// and the two shift lines must stay together before the next call.
						DistanceCalc(X1Mirror, Y1Mirror, X1, Y1, X2, Y2);
						// The point moves 2·Thedistance along (−cos(90−δ), sin(90−δ)) = (−sin δ,
						// cos δ), which is perpendicular to the line direction (cos δ, sin δ). For
						// a vertical mirror (δ = 90) the vector is (−1, 0), so only X changes. The
						// side the point lands on follows the sign of Thedistance.
						X1Mirror = X1Mirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						Y1Mirror = Y1Mirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						DistanceCalc(X2Mirror, Y2Mirror, X1, Y1, X2, Y2);
						X2Mirror = X2Mirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						Y2Mirror = Y2Mirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						// Model to pixel mapping is x = startX2d + X·Zoom2d and y = startY2d −
						// Y·Zoom2d; Y is subtracted because screen Y grows downward. For example,
						// startX2d 100, startY2d 400, Zoom2d 2 and point (5, 10) give pixel (110,
						// 380). The int casts truncate toward zero.
						int x_int = (int)(Myglobals.startX2d + X1Mirror * Myglobals.Zoom2d);
						int y_int = (int)(Myglobals.startY2d - Y1Mirror * Myglobals.Zoom2d);
						int x_intend = (int)(Myglobals.startX2d + X2Mirror * Myglobals.Zoom2d);
						int y_intend = (int)(Myglobals.startY2d - Y2Mirror * Myglobals.Zoom2d);
						graph.DrawLine(Pblack, x_int, y_int, x_intend, y_intend);
					}
				}
			}

			//Circle

			for (I = 1; I <= Myglobals.CircleObjectNumber; I++)
			{
				if (((MainForm)F).CircleObject[I].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).CircleObject[I].Selected == 1 | ((MainForm)F).CircleObject[I].Selected == 2)
					{
						PResult = 1;
						double XCircleMirror = ((MainForm)F).CircleObject[I].XReal;
						double YCircleMirror = ((MainForm)F).CircleObject[I].YReal;
						double dCircleMirror = ((MainForm)F).CircleObject[I].Diameter;
						// Only the centre is reflected; the diameter is kept, because a reflection
						// keeps sizes.
						DistanceCalc(XCircleMirror, YCircleMirror, X1, Y1, X2, Y2);
						XCircleMirror = XCircleMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						YCircleMirror = YCircleMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						int d_int = (int)(dCircleMirror * Myglobals.Zoom2d);
						int x_int = (int)(Myglobals.startX2d + XCircleMirror * Myglobals.Zoom2d);
						int y_int = (int)(Myglobals.startY2d - YCircleMirror * Myglobals.Zoom2d);
						// DrawEllipse takes the bounding box's top-left corner, so half the pixel
						// diameter is taken off the centre. The integer halving drops the odd
						// pixel.
						graph.DrawEllipse(Pblack, x_int - d_int / 2, y_int - d_int / 2, d_int, d_int);
					}
				}
			}

			//AREC: ARC DRAW
			//**************

			for (I = 1; I <= Myglobals.ArchObjectNumber; I++)
			{
				if (((MainForm)F).ArchObject[I].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).ArchObject[I].Selected == 1 | ((MainForm)F).ArchObject[I].Selected == 2)
					{
						PResult = 1;
						double XArchMirror = ((MainForm)F).ArchObject[I].XReal;
						double YArchMirror = ((MainForm)F).ArchObject[I].YReal;
						double dArchMirror = ((MainForm)F).ArchObject[I].Diameter;
						// Angle1 acts as the start angle and Angle2 as the sweep, in degrees, so
						// their sum is the arc's end angle. It is wrapped once into 0..360; for
						// example, 300 + 90 = 390 becomes 30.
						double StartAngleArchMirror = ((MainForm)F).ArchObject[I].Angle1;
						double EndAngleArchMirror = ((MainForm)F).ArchObject[I].Angle2;
						double MidAngleArchMirror = StartAngleArchMirror + EndAngleArchMirror;
						if (MidAngleArchMirror >= 360.0)
							MidAngleArchMirror = MidAngleArchMirror - 360.0;
						// Points on the circle at the start and end angles, at radius Diameter/2,
						// are built in model space so they can be reflected like any other point.
						double X1ArchMirror = XArchMirror + dArchMirror / 2.0 * Math.Cos(StartAngleArchMirror * pi);
						double Y1ArchMirror = YArchMirror + dArchMirror / 2.0 * Math.Sin(StartAngleArchMirror * pi);
						double X2ArchMirror = XArchMirror + dArchMirror / 2.0 * Math.Cos(MidAngleArchMirror * pi);
						double Y2ArchMirror = YArchMirror + dArchMirror / 2.0 * Math.Sin(MidAngleArchMirror * pi);
						DistanceCalc(X1ArchMirror, Y1ArchMirror, X1, Y1, X2, Y2);
						double X3ArchMirror = X1ArchMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						double Y3ArchMirror = Y1ArchMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						DistanceCalc(X2ArchMirror, Y2ArchMirror, X1, Y1, X2, Y2);
						double X4ArchMirror = X2ArchMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						double Y4ArchMirror = Y2ArchMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						DistanceCalc(XArchMirror, YArchMirror, X1, Y1, X2, Y2);
						XArchMirror = XArchMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						YArchMirror = YArchMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						// A reflection reverses the turning direction, so the reflected end point
						// becomes the new start while the sweep stays Angle2. Atan2 from the
						// reflected centre gives its angle, and negative results are moved into
						// 0..360. For example, with a horizontal mirror through the origin and an
						// arc centred there with start 0 and sweep 90, the end (0, r) maps to (0,
						// −r), giving −90 and then 270.
						double AngleMirrorRad = Math.Atan2(Y4ArchMirror - YArchMirror, X4ArchMirror - XArchMirror);
						double AngleMirrorDeg = AngleMirrorRad * 180.0 / Math.PI;
						if (AngleMirrorDeg < 0.0)
							AngleMirrorDeg = 360.0 + AngleMirrorDeg;
						StartAngleArchMirror = AngleMirrorDeg;
						float d_int = (float)((double)dArchMirror * Myglobals.Zoom2d);
						float x_int = (float)(Myglobals.startX2d + XArchMirror * Myglobals.Zoom2d);
						float y_int = (float)(Myglobals.startY2d - YArchMirror * Myglobals.Zoom2d);

						// GDI+ measures angles clockwise on a Y-down screen, so both angles are
						// negated to keep the model's counter-clockwise sense after the Y flip.
						graph.DrawArc(Pblack, x_int - d_int / 2, y_int - d_int / 2, d_int, d_int, -((float)StartAngleArchMirror), -((float)EndAngleArchMirror));
					}
				}
			}

			//**************
			//START ELLIPSE
			//**************

			for (I = 1; I <= Myglobals.EllipseObjectNumber; I++)
			{
				if (((MainForm)F).EllipseObject[I].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).EllipseObject[I].Selected == 1 | ((MainForm)F).EllipseObject[I].Selected == 2)
					{
						PResult = 1;
						double XEllipseMirror = ((MainForm)F).EllipseObject[I].XReal;
						double YEllipseMirror = ((MainForm)F).EllipseObject[I].YReal;
						double d_x_EllipseMirror = ((MainForm)F).EllipseObject[I].Diameter1;
						double d_y_EllipseMirror = ((MainForm)F).EllipseObject[I].Diameter2;
						double RotEllipseMirror = ((MainForm)F).EllipseObject[I].RotatedAngle;
						// The end of the first axis (Diameter1/2 along RotatedAngle) is reflected
						// together with the centre. The direction between the two reflected points
						// becomes the new rotation, normalised to 0..360 below.
						double X1EllipseMirror = XEllipseMirror + d_x_EllipseMirror / 2.0 * Math.Cos(RotEllipseMirror * pi);
						double Y1EllipseMirror = YEllipseMirror + d_x_EllipseMirror / 2.0 * Math.Sin(RotEllipseMirror * pi);
						DistanceCalc(X1EllipseMirror, Y1EllipseMirror, X1, Y1, X2, Y2);
						double X2EllipseMirror = X1EllipseMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						double Y2EllipseMirror = Y1EllipseMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						DistanceCalc(XEllipseMirror, YEllipseMirror, X1, Y1, X2, Y2);
						XEllipseMirror = XEllipseMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						YEllipseMirror = YEllipseMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						double AngleMirrorRad = Math.Atan2(Y2EllipseMirror - YEllipseMirror, X2EllipseMirror - XEllipseMirror);
						double AngleMirrorDeg = AngleMirrorRad * 180.0 / Math.PI;
						if (AngleMirrorDeg < 0.0)
							AngleMirrorDeg = 360.0 + AngleMirrorDeg;
						RotEllipseMirror = AngleMirrorDeg;
						int dx_int = (int)((double)d_x_EllipseMirror * Myglobals.Zoom2d);
						int dy_int = (int)((double)d_y_EllipseMirror * Myglobals.Zoom2d);
						int x_int = (int)(Myglobals.startX2d + XEllipseMirror * Myglobals.Zoom2d);
						int y_int = (int)(Myglobals.startY2d - YEllipseMirror * Myglobals.Zoom2d);
						// The rotation is applied first and the translation is appended, so the
						// ellipse turns about its own centre at the origin and is then moved to
						// its pixel centre. The angle is negated for the Y flip. ResetTransform
						// afterwards keeps later drawing on this Graphics untransformed.
						graph.RotateTransform((float)(-RotEllipseMirror));
						graph.TranslateTransform(x_int, y_int, MatrixOrder.Append);
						graph.DrawEllipse(Pblack, -dx_int / 2, -dy_int / 2, dx_int, dy_int);
						graph.ResetTransform();
					}
				}
			}

			//*******************
			//START TEXT
			//*******************

			for (I = 1; I <= Myglobals.TextObjectNumber; I++)
			{
				if (((MainForm)F).TextObject[I].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).TextObject[I].Selected == 1 | ((MainForm)F).TextObject[I].Selected == 2)
					{
						PResult = 1;
						double XTextMirror = ((MainForm)F).TextObject[I].XReal;
						double YTextMirror = ((MainForm)F).TextObject[I].YReal;
						string Value = ((MainForm)F).TextObject[I].Val;
						// Only the anchor point is reflected. The stored rotation is used
						// unchanged and the string is not flipped, so the preview shows readable
						// text at the reflected position.
						double RotEllipseMirror = ((MainForm)F).TextObject[I].RotatedAngle;
						DistanceCalc(XTextMirror, YTextMirror, X1, Y1, X2, Y2);
						XTextMirror = XTextMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						YTextMirror = YTextMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						var FontBrush = new SolidBrush(Color.FromName(((MainForm)F).TextObject[I].Color));
						// The font height is Size·Zoom2d in pixel units, so text scales with zoom.
						// The brush colour comes from the stored colour name through
						// Color.FromName.
						float FontSize = (float)(((MainForm)F).TextObject[I].Size * Myglobals.Zoom2d);
						var TextFont = new Font(((MainForm)F).TextObject[I].FontName, FontSize, FontStyle.Regular, GraphicsUnit.Pixel);
						int x_int = (int)(Myglobals.startX2d + XTextMirror * Myglobals.Zoom2d);
						int y_int = (int)(Myglobals.startY2d - YTextMirror * Myglobals.Zoom2d);
						graph.RotateTransform((float)(-RotEllipseMirror));
						graph.TranslateTransform(x_int, y_int, MatrixOrder.Append);
						// Drawing at (0, 0) in the transformed space puts the text's top-left
						// corner on the reflected anchor, rotated about it.
						graph.DrawString(Value, TextFont, FontBrush, 0.0f, 0.0f);
						graph.ResetTransform();
					}
				}
			}

			//*********************
			//START DIMENSION
			//*********************

			for (I = 1; I <= Myglobals.DimensionObjectNumber; I++)
			{
				if (((MainForm)F).DimensionObject[I].TextZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).DimensionObject[I].Selected == 1 | ((MainForm)F).DimensionObject[I].Selected == 2)
					{
						// Only dimensions of Type 0 are previewed; other types are skipped even
						// when selected.
						if (((MainForm)F).DimensionObject[I].Type == 0)
						{
							PResult = 1;
							int lineCount = ((MainForm)F).DimensionObject[I].LineNumber;
							// Arrays are sized lineCount + 1 so indices 1..lineCount match the
							// element's 1-based storage.
							double[] X1Arrays = new double[lineCount + 1];
							double[] Y1Arrays = new double[lineCount + 1];
							double[] X2Arrays = new double[lineCount + 1];
							double[] Y2Arrays = new double[lineCount + 1];
							double[] X1ArraysImage = new double[lineCount + 1];
							double[] Y1ArraysImage = new double[lineCount + 1];
							double[] X2ArraysImage = new double[lineCount + 1];
							double[] Y2ArraysImage = new double[lineCount + 1];
							int[] X1Int = new int[lineCount + 1];
							int[] Y1Int = new int[lineCount + 1];
							int[] X2Int = new int[lineCount + 1];
							int[] Y2Int = new int[lineCount + 1];
							double TextVal = ((MainForm)F).DimensionObject[I].Val;
							// The label shows the value rounded to three decimals with
							// Math.Round's default to-even rule. For example, 2.34567 shows as
							// 2.346.
							double TextValRes = Math.Round(((MainForm)F).DimensionObject[I].Val, 3);
							int q;
							// Coordinates are copied into local arrays first, so reflecting them
							// never writes back into DimensionObject.
							for (q = 1; q <= lineCount; q++)
							{
								X1Arrays[q] = ((MainForm)F).DimensionObject[I].X1Real[q];
								Y1Arrays[q] = ((MainForm)F).DimensionObject[I].Y1Real[q];
								X2Arrays[q] = ((MainForm)F).DimensionObject[I].X2Real[q];
								Y2Arrays[q] = ((MainForm)F).DimensionObject[I].Y2Real[q];
							}

							// Both end points of each dimension line are reflected and then
							// converted to pixels for the drawing loop below.
							for (q = 1; q <= lineCount; q++)
							{
								DistanceCalc(X1Arrays[q], Y1Arrays[q], X1, Y1, X2, Y2);
								X1Arrays[q] = X1Arrays[q] - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
								Y1Arrays[q] = Y1Arrays[q] + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
								DistanceCalc(X2Arrays[q], Y2Arrays[q], X1, Y1, X2, Y2);
								X2Arrays[q] = X2Arrays[q] - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
								Y2Arrays[q] = Y2Arrays[q] + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
								X1Int[q] = (int)(Myglobals.startX2d + X1Arrays[q] * Myglobals.Zoom2d);
								Y1Int[q] = (int)(Myglobals.startY2d - Y1Arrays[q] * Myglobals.Zoom2d);
								X2Int[q] = (int)(Myglobals.startX2d + X2Arrays[q] * Myglobals.Zoom2d);
								Y2Int[q] = (int)(Myglobals.startY2d - Y2Arrays[q] * Myglobals.Zoom2d);
							}

							float TextSize = (float)(((MainForm)F).DimensionObject[I].TextSize * Myglobals.Zoom2d);
							var TextFont0 = new Font("Tahoma", TextSize, FontStyle.Regular, GraphicsUnit.Pixel);
							// The label is measured in pixels. Dividing by Zoom2d turns half its
							// width and height into model units; for example, 40 by 16 pixels at
							// zoom 2 gives xg 10 and yg 4.
							Size Tsize = TextRenderer.MeasureText(TextValRes.ToString(), TextFont0);
							double xg = Tsize.Width / Myglobals.Zoom2d / 2.0;
							double yg = Tsize.Height / Myglobals.Zoom2d / 2.0;
							double Xv = (X1Arrays[1] + X2Arrays[2]) / 2.0 - xg;
							double Yv = (Y1Arrays[1] + Y2Arrays[2]) / 2.0 + yg;
							int X_inttext = (int)(Myglobals.startX2d + Xv * Myglobals.Zoom2d);
							int Y_inttext = (int)(Myglobals.startY2d - Yv * Myglobals.Zoom2d);
							var TextFontN = new Font("Tahoma", TextSize, FontStyle.Regular, GraphicsUnit.Pixel);
							var FontBrush = new SolidBrush(Color.FromName(((MainForm)F).DimensionObject[I].Color));
							string Txt = TextValRes.ToString();
							// All dimension lines are drawn before the label, so the text paints
							// over them.
							for (q = 1; q <= ((MainForm)F).DimensionObject[I].LineNumber; q++)
							{
								graph.DrawLine(Pblack, X1Int[q], Y1Int[q], X2Int[q], Y2Int[q]);
							}

							graph.DrawString(Txt, TextFontN, FontBrush, X_inttext, Y_inttext);
						}
					}
				}
			}

			//**************
			//START E-ARC
			//**************

			for (I = 1; I <= Myglobals.ArchEllipseObjectNumber; I++)
			{
				if (((MainForm)F).ArchEllipseObject[I].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).ArchEllipseObject[I].Selected == 1 | ((MainForm)F).ArchEllipseObject[I].Selected == 2)
					{
						PResult = 1;
						double XArchMirror = ((MainForm)F).ArchEllipseObject[I].XReal;
						double YArchMirror = ((MainForm)F).ArchEllipseObject[I].YReal;
						double d_x_ArchMirror = ((MainForm)F).ArchEllipseObject[I].Diameter1;
						double d_y_ArchMirror = ((MainForm)F).ArchEllipseObject[I].Diameter2;
						double StartAngleArchMirror = ((MainForm)F).ArchEllipseObject[I].Angle1;
						double EndAngleArchMirror = ((MainForm)F).ArchEllipseObject[I].Angle2;
						double RotArchellipseMirror = ((MainForm)F).ArchEllipseObject[I].RotatedAngle;
						// As for ellipses, the new rotation comes from the reflected end of the
						// first axis, measured from the reflected centre.
						double pointX1ArchellipseMirror = XArchMirror + d_x_ArchMirror / 2.0 * Math.Cos(RotArchellipseMirror * pi);
						double pointY1ArchellipseMirror = YArchMirror + d_x_ArchMirror / 2.0 * Math.Sin(RotArchellipseMirror * pi);
						DistanceCalc(pointX1ArchellipseMirror, pointY1ArchellipseMirror, X1, Y1, X2, Y2);
						double X2ArchellipseMirror = pointX1ArchellipseMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						double Y2ArchellipseMirror = pointY1ArchellipseMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						DistanceCalc(XArchMirror, YArchMirror, X1, Y1, X2, Y2);
						XArchMirror = XArchMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						YArchMirror = YArchMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						double AngleMirrorRad = Math.Atan2(Y2ArchellipseMirror - YArchMirror, X2ArchellipseMirror - XArchMirror);
						double AngleMirrorDeg = AngleMirrorRad * 180.0 / Math.PI;
						if (AngleMirrorDeg < 0.0)
							AngleMirrorDeg = 360.0 + AngleMirrorDeg;
						RotArchellipseMirror = AngleMirrorDeg;
						// Point1 and Point2 are reflected. The angle of reflected Point2 from the
						// reflected centre, minus the new rotation, gives the start angle in the
						// ellipse's own rotated frame; Angle2 is kept as the sweep.
						double Point1XArchEllipeMirror = ((MainForm)F).ArchEllipseObject[I].Point1XReal;
						double Point1YArchEllipeMirror = ((MainForm)F).ArchEllipseObject[I].Point1YReal;
						double Point2XArchEllipeMirror = ((MainForm)F).ArchEllipseObject[I].Point2XReal;
						double Point2YArchEllipeMirror = ((MainForm)F).ArchEllipseObject[I].Point2YReal;
						DistanceCalc(Point1XArchEllipeMirror, Point1YArchEllipeMirror, X1, Y1, X2, Y2);
						double Point1XArchEllipeMirrorS = Point1XArchEllipeMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						double Point1YArchEllipeMirrorS = Point1YArchEllipeMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						DistanceCalc(Point2XArchEllipeMirror, Point2YArchEllipeMirror, X1, Y1, X2, Y2);
						double Point2XArchEllipeMirrorS = Point2XArchEllipeMirror - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						double Point2YArchEllipeMirrorS = Point2YArchEllipeMirror + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						AngleMirrorRad = Math.Atan2(Point2YArchEllipeMirrorS - YArchMirror, Point2XArchEllipeMirrorS - XArchMirror);
						AngleMirrorDeg = AngleMirrorRad * 180.0 / Math.PI;
						if (AngleMirrorDeg < 0.0)
							AngleMirrorDeg = 360.0 + AngleMirrorDeg;
						// The start angle is wrapped into 0..360. For example, Point2 at 10
						// degrees with a rotation of 30 gives −20, which becomes 340.
						StartAngleArchMirror = AngleMirrorDeg - RotArchellipseMirror;
						if (StartAngleArchMirror < 0.0)
							StartAngleArchMirror = StartAngleArchMirror + 360.0;

						float X_int = (float)(Myglobals.startX2d + XArchMirror * Myglobals.Zoom2d);
						float Y_int = (float)(Myglobals.startY2d - YArchMirror * Myglobals.Zoom2d);
						float dX_int = (float)(d_x_ArchMirror * Myglobals.Zoom2d);
						float dy_int = (float)(d_y_ArchMirror * Myglobals.Zoom2d);
						// Same transform order as for ellipses: rotate about the origin, append
						// the move to the pixel centre, draw the arc centred on the origin, then
						// reset.
						graph.RotateTransform(-(float)RotArchellipseMirror);
						graph.TranslateTransform(X_int, Y_int, MatrixOrder.Append);
						graph.DrawArc(Pblack, -dX_int / 2.0f, -dy_int / 2.0f, dX_int, dy_int, -(float)StartAngleArchMirror, -(float)EndAngleArchMirror);
						graph.ResetTransform();
					}
				}
			}

			//*************
			//START REGION
			//*************

			for (I = 1; I <= Myglobals.RegionObjectNumber; I++)
			{
				// Only the first point's Z is compared with the story level.
				if (((MainForm)F).RegionObject[I].ZReal[1] == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).RegionObject[I].Selected == 1 | ((MainForm)F).RegionObject[I].Selected == 2)
					{
						PResult = 1;
						int pc = ((MainForm)F).RegionObject[I].PointNumbers;
						double ZRegion = ((MainForm)F).RegionObject[I].ZReal[1];
						double[] X1Arrays = new double[pc + 1];
						double[] Y1Arrays = new double[pc + 1];
						double[] X2Arrays = new double[pc + 1];
						double[] Y2Arrays = new double[pc + 1];
						for (int j_2 = 1; j_2 <= pc; j_2++)
						{
							X1Arrays[j_2] = ((MainForm)F).RegionObject[I].XReal[j_2];
							Y1Arrays[j_2] = ((MainForm)F).RegionObject[I].YReal[j_2];
						}
						// XYarray is sized pc + 2: slot 0 stays empty, slots 1..pc hold the
						// reflected vertices, and slot pc + 1 repeats vertex 1 to close the ring.
						var XYarray = new Point[(pc + 2)];
						for (int j_3 = 1; j_3 <= pc; j_3++)
						{
							DistanceCalc(X1Arrays[j_3], Y1Arrays[j_3], X1, Y1, X2, Y2);
							X1Arrays[j_3] = X1Arrays[j_3] - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							Y1Arrays[j_3] = Y1Arrays[j_3] + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							XYarray[j_3].X = (int)(Myglobals.startX2d + X1Arrays[j_3] * Myglobals.Zoom2d);
							XYarray[j_3].Y = (int)(Myglobals.startY2d - Y1Arrays[j_3] * Myglobals.Zoom2d);
						}

						XYarray[pc + 1].X = XYarray[1].X;
						XYarray[pc + 1].Y = XYarray[1].Y;
						int tr = 100;
						// An alpha of 100 out of 255 keeps the grey fill partly transparent, so
						// the drawing under the preview stays visible.
						var BrushAreGray = new SolidBrush(Color.FromArgb(tr, Color.FromName("LightGray")));
						// Skip(1) drops the empty slot 0 before filling.
						graph.FillPolygon(BrushAreGray, XYarray.Skip(1).ToArray());
						// The outline joins each vertex to the next, and the last one back to
						// vertex 1.
						for (int j_4 = 1; j_4 <= pc; j_4++)
						{
							if (!(j_4 == pc))
							{
								graph.DrawLine(Pblack, XYarray[j_4].X, XYarray[j_4].Y, XYarray[j_4 + 1].X, XYarray[j_4 + 1].Y);
							}
							else
							{
								graph.DrawLine(Pblack, XYarray[j_4].X, XYarray[j_4].Y, XYarray[1].X, XYarray[1].Y);
							}
						}
					}
				}
			}

			// BarIndex maps each index to itself, 0..BarsNumber. It is built once so the LINQ
			// filters below can list the bars that belong to a given bar line or bar polyline.
			var BarIndex = new int[Myglobals.BarsNumber + 1];
			for (int i = 1; i <= Myglobals.BarsNumber; i++)
				BarIndex[i] = i;
			var BrushBlack = new SolidBrush(Color.Black);

			//START POINT BARS
			//****************

			for (int j_1 = 1; j_1 <= Myglobals.BarsNumber; j_1++)
			{
				if (((MainForm)F).BarG[j_1].ZR == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					// Only bars of Type 1 are drawn here, as filled dots of diameter DR at the
					// reflected centre.
					if (((MainForm)F).BarG[j_1].Type == 1)
					{
						if (((MainForm)F).BarG[j_1].Selected == 2 | ((MainForm)F).BarG[j_1].Selected == 1)
						{
							PResult = 1;
							double XCenter = ((MainForm)F).BarG[j_1].XR;
							double YCenter = ((MainForm)F).BarG[j_1].YR;
							DistanceCalc(XCenter, YCenter, X1, Y1, X2, Y2);
							XCenter = XCenter - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							YCenter = YCenter + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							double Diameter = ((MainForm)F).BarG[j_1].DR;
							float d_int = (float)(Diameter * Myglobals.Zoom2d);
							float x_int = (float)(Myglobals.startX2d + XCenter * Myglobals.Zoom2d);
							float y_int = (float)(Myglobals.startY2d - YCenter * Myglobals.Zoom2d);
							graph.FillEllipse(BrushBlack, x_int - d_int / 2f, y_int - d_int / 2f, d_int, d_int);
						}
					}
				}
			}

			//LINE-BAR DRAW
			//*************

			for (int j_1 = 1; j_1 <= Myglobals.LineBarsNumber; j_1++)
			{
				if (((MainForm)F).LineBarG[j_1].Z1R == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).LineBarG[j_1].Selected == 2 | ((MainForm)F).LineBarG[j_1].Selected == 1)
					{
						// This collects the numbers of every bar whose InLine equals this bar
						// line's index; those bars are reflected and redrawn with the line.
						int[] BarsArray = BarIndex.Where(x => ((MainForm)F).BarG[x].InLine == j_1).ToArray();
						PResult = 1;
						double X1Center = ((MainForm)F).LineBarG[j_1].X1R;
						double Y1Center = ((MainForm)F).LineBarG[j_1].Y1R;
						double X2Center = ((MainForm)F).LineBarG[j_1].X2R;
						double Y2Center = ((MainForm)F).LineBarG[j_1].Y2R;
						DistanceCalc(X1Center, Y1Center, X1, Y1, X2, Y2);
						X1Center = X1Center - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						Y1Center = Y1Center + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						DistanceCalc(X2Center, Y2Center, X1, Y1, X2, Y2);
						X2Center = X2Center - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						Y2Center = Y2Center + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
						float x_int = (float)(Myglobals.startX2d + X1Center * Myglobals.Zoom2d);
						float y_int = (float)(Myglobals.startY2d - Y1Center * Myglobals.Zoom2d);
						float x_intend = (float)(Myglobals.startX2d + X2Center * Myglobals.Zoom2d);
						float y_intend = (float)(Myglobals.startY2d - Y2Center * Myglobals.Zoom2d);
						// The line is drawn before its bars, so the filled dots paint over it.
						graph.DrawLine(Pblack, x_int, y_int, x_intend, y_intend);
						for (int k = 0; k < BarsArray.Length; k++)
						{
							int barNum = BarsArray[k];
							// X1Center and Y1Center are reused as scratch values for each bar's
							// centre once the line is drawn.
							X1Center = ((MainForm)F).BarG[barNum].XR;
							Y1Center = ((MainForm)F).BarG[barNum].YR;
							DistanceCalc(X1Center, Y1Center, X1, Y1, X2, Y2);
							X1Center = X1Center - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							Y1Center = Y1Center + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							double Diameter = ((MainForm)F).BarG[barNum].DR;
							float d_int = (float)(Diameter * Myglobals.Zoom2d);
							x_int = (float)(Myglobals.startX2d + X1Center * Myglobals.Zoom2d);
							y_int = (float)(Myglobals.startY2d - Y1Center * Myglobals.Zoom2d);
							graph.FillEllipse(BrushBlack, x_int - d_int / 2f, y_int - d_int / 2f, d_int, d_int);
						}
					}
				}
			}

			//REC-BAR DRAW
			//************

			for (int j_1 = 1; j_1 <= Myglobals.RecBarsNumber; j_1++)
			{
				// For bar polylines, level and selection are read from element 1 of EDZ1R and
				// EDSelected.
				if (((MainForm)F).MultiLineBarsG[j_1].EDZ1R[1] == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).MultiLineBarsG[j_1].EDSelected[1] == 2 | ((MainForm)F).MultiLineBarsG[j_1].EDSelected[1] == 1)
					{
						int[] BarsArray = BarIndex.Where(x => ((MainForm)F).BarG[x].InREC == j_1).ToArray();
						PResult = 1;
						// The loops run from 1 to LNn + 1, so there are LNn + 1 segments and
						// corners, and the arrays are sized LNn + 2 so that the last index fits.
						int LNn = ((MainForm)F).MultiLineBarsG[j_1].PointNumbers;
						double DefAngle = ((MainForm)F).MultiLineBarsG[j_1].RotationAngle;
						double[] X1Arrays = new double[LNn + 2];
						double[] Y1Arrays = new double[LNn + 2];
						double[] X2Arrays = new double[LNn + 2];
						double[] Y2Arrays = new double[LNn + 2];
						double[] X1CornerArrays = new double[LNn + 2];
						double[] Y1CornerArrays = new double[LNn + 2];
						double[] AngleDegCornerArrays = new double[LNn + 2];

						//Get Lines and corners parameters
						//********************************

						for (int j_2 = 1; j_2 <= LNn + 1; j_2++)
						{
							X1Arrays[j_2] = ((MainForm)F).MultiLineBarsG[j_1].EDX1R[j_2];
							Y1Arrays[j_2] = ((MainForm)F).MultiLineBarsG[j_1].EDY1R[j_2];
							X2Arrays[j_2] = ((MainForm)F).MultiLineBarsG[j_1].EDX2R[j_2];
							Y2Arrays[j_2] = ((MainForm)F).MultiLineBarsG[j_1].EDY2R[j_2];
							X1CornerArrays[j_2] = ((MainForm)F).MultiLineBarsG[j_1].CornerXR[j_2];
							Y1CornerArrays[j_2] = ((MainForm)F).MultiLineBarsG[j_1].CornerYR[j_2];
						}

						double X1Corner = 0.0, Y1Corner = 0.0;

						//Get Corner i-Arc parameters
						//***************************

						for (int j_3 = 1; j_3 <= LNn + 1; j_3++)
						{
							DistanceCalc(X1Arrays[j_3], Y1Arrays[j_3], X1, Y1, X2, Y2);
							X1Arrays[j_3] = X1Arrays[j_3] - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							Y1Arrays[j_3] = Y1Arrays[j_3] + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							DistanceCalc(X2Arrays[j_3], Y2Arrays[j_3], X1, Y1, X2, Y2);
							X2Arrays[j_3] = X2Arrays[j_3] - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							Y2Arrays[j_3] = Y2Arrays[j_3] + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							DistanceCalc(X1CornerArrays[j_3], Y1CornerArrays[j_3], X1, Y1, X2, Y2);
							X1CornerArrays[j_3] = X1CornerArrays[j_3] - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							Y1CornerArrays[j_3] = Y1CornerArrays[j_3] + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							// CornerAngle1 is the corner arc's start and CornerAngle2 its sweep,
							// as for plain arcs. Their sum is the end angle, wrapped into 0..360.
							double StartAngleCorner = ((MainForm)F).MultiLineBarsG[j_1].CornerAngle1[j_3];
							double EndAngleCorner = ((MainForm)F).MultiLineBarsG[j_1].CornerAngle2[j_3];
							double DiameterCorner = ((MainForm)F).MultiLineBarsG[j_1].CornerDR[j_3];
							X1Corner = ((MainForm)F).MultiLineBarsG[j_1].CornerXR[j_3];
							Y1Corner = ((MainForm)F).MultiLineBarsG[j_1].CornerYR[j_3];
							double MidAngleCorner = StartAngleCorner + EndAngleCorner;
							if (MidAngleCorner >= 360.0)
								MidAngleCorner = MidAngleCorner - 360.0;
							// Only the direction of these points matters, because the new start
							// angle is taken from the reflected centre toward them. The radius
							// used here therefore does not change the result.
							double X2Corner = X1Corner + DiameterCorner / 2.0 * Math.Cos(StartAngleCorner * pi);
							double Y2Corner = Y1Corner + DiameterCorner / 2.0 * Math.Sin(StartAngleCorner * pi);
							double X3Corner = X1Corner + DiameterCorner / 2.0 * Math.Cos(MidAngleCorner * pi);
							double Y3Corner = Y1Corner + DiameterCorner / 2.0 * Math.Sin(MidAngleCorner * pi);
							DistanceCalc(X2Corner, Y2Corner, X1, Y1, X2, Y2);
							double X2CornerS = X2Corner - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							double Y2CornerS = Y2Corner + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							DistanceCalc(X3Corner, Y3Corner, X1, Y1, X2, Y2);
							double X3CornerS = X3Corner - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							double Y3CornerS = Y3Corner + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							DistanceCalc(X1Corner, Y1Corner, X1, Y1, X2, Y2);
							X1Corner = X1Corner - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							Y1Corner = Y1Corner + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);

							//Calculate start angle
							//*********************

							double AngleMirrorRad = Math.Atan2(Y3CornerS - Y1Corner, X3CornerS - X1Corner);
							double AngleMirrorDeg = AngleMirrorRad * 180.0 / Math.PI;
							if (AngleMirrorDeg < 0.0)
								AngleMirrorDeg = 360.0 + AngleMirrorDeg;
							StartAngleCorner = AngleMirrorDeg;
							AngleDegCornerArrays[j_3] = (float)StartAngleCorner;
						}

						//Top-Down lines and arc and bars
						//*******************************

						for (int j_3 = 1; j_3 <= LNn + 1; j_3++)
						{
							float x_int = (float)(Myglobals.startX2d + X1Arrays[j_3] * Myglobals.Zoom2d);
							float y_int = (float)(Myglobals.startY2d - Y1Arrays[j_3] * Myglobals.Zoom2d);
							float x_intend = (float)(Myglobals.startX2d + X2Arrays[j_3] * Myglobals.Zoom2d);
							float y_intend = (float)(Myglobals.startY2d - Y2Arrays[j_3] * Myglobals.Zoom2d);
							// The pen width is TIED2D pixels and is not scaled by Zoom2d, so the
							// tie line keeps the same thickness at any zoom.
							float TIERec = ((MainForm)F).MultiLineBarsG[j_1].TIED2D;
							float Half = TIERec / 2.0f;
							var PenCenter = new Pen(Color.Black, TIERec);
							graph.DrawLine(PenCenter, x_int, y_int, x_intend, y_intend);

							//Draw corners
							//************

							float dd1 = (float)(2.0 * ((MainForm)F).MultiLineBarsG[j_1].CornerDR[j_3] * Myglobals.Zoom2d);
							if (dd1 >= 3.0f)
							{
								float StartAngleCorner;
								float EndAngleCorner;
								// The arc starts 2 degrees early and sweeps 4 degrees more, so it
								// overlaps the adjoining straight segments by 2 degrees at each
								// end. For example, start 270 with sweep 90 is drawn from 268 with
								// sweep 94.
								StartAngleCorner = (float)(AngleDegCornerArrays[j_3] - 2d);
								EndAngleCorner = (float)(((MainForm)F).MultiLineBarsG[j_1].CornerAngle2[j_3] + 4.0);
								x_int = (float)(Myglobals.startX2d + X1CornerArrays[j_3] * Myglobals.Zoom2d);
								y_int = (float)(Myglobals.startY2d - Y1CornerArrays[j_3] * Myglobals.Zoom2d);
								graph.DrawArc(PenCenter, x_int - dd1 / 2.0f, y_int - dd1 / 2.0f, dd1, dd1, -StartAngleCorner, -EndAngleCorner);
							}
						}

						//Draw bars
						//*********

						for (int k = 0; k < BarsArray.Length; k++)
						{
							// These are the bars whose InREC equals this polyline's index; they
							// are drawn after the polyline so they sit on top.
							int barNum = BarsArray[k];
							X1Corner = ((MainForm)F).BarG[barNum].XR;
							Y1Corner = ((MainForm)F).BarG[barNum].YR;
							DistanceCalc(X1Corner, Y1Corner, X1, Y1, X2, Y2);
							X1Corner = X1Corner - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							Y1Corner = Y1Corner + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							double Diameter = ((MainForm)F).BarG[barNum].DR;
							float d_int = (float)(Diameter * Myglobals.Zoom2d);
							float x_int = (float)(Myglobals.startX2d + X1Corner * Myglobals.Zoom2d);
							float y_int = (float)(Myglobals.startY2d - Y1Corner * Myglobals.Zoom2d);
							graph.FillEllipse(BrushBlack, x_int - d_int / 2f, y_int - d_int / 2f, d_int, d_int);
						}
					}
				}
			}

			//RECSHAPE DRAW
			//*************

			for (int j_1 = 1; j_1 <= Myglobals.RecShapeNumber; j_1++)
			{
				if (((MainForm)F).RecShapeG[j_1].CenterZ == DROWcls.levelValue[Myglobals.SelectedStory])
				{
					if (((MainForm)F).RecShapeG[j_1].EDSelected[1] == 2 | ((MainForm)F).RecShapeG[j_1].EDSelected[1] == 1)
					{
						PResult = 1;
						// A rectangle shape always has exactly four edges.
						int LNn = 4;

						//Load i-lines parameters
						//***********************

						var TheX1 = new double[(LNn + 2)];
						var TheY1 = new double[(LNn + 2)];
						var TheX2 = new double[(LNn + 2)];
						var TheY2 = new double[(LNn + 2)];
						for (int j_2 = 1; j_2 <= LNn; j_2++)
						{
							TheX1[j_2] = ((MainForm)F).RecShapeG[j_1].EDX1R[j_2];
							TheY1[j_2] = ((MainForm)F).RecShapeG[j_1].EDY1R[j_2];
							TheX2[j_2] = ((MainForm)F).RecShapeG[j_1].EDX2R[j_2];
							TheY2[j_2] = ((MainForm)F).RecShapeG[j_1].EDY2R[j_2];
						}

						// Polycorners uses slot 0 as an empty slot, slots 1..4 for the edge start
						// pixels, and slot 5 for a copy of corner 1.
						var Polycorners = new PointF[6];

						//Plot lines
						//**********

						for (int j_3 = 1; j_3 <= LNn; j_3++)
						{
							double XStart = TheX1[j_3];
							double YStart = TheY1[j_3];
							double XEnd = TheX2[j_3];
							double YEnd = TheY2[j_3];
							DistanceCalc(XStart, YStart, X1, Y1, X2, Y2);
							XStart = XStart - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							YStart = YStart + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							DistanceCalc(XEnd, YEnd, X1, Y1, X2, Y2);
							XEnd = XEnd - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
							YEnd = YEnd + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
							float x_int = (float)(Myglobals.startX2d + XStart * Myglobals.Zoom2d);
							float y_int = (float)(Myglobals.startY2d - YStart * Myglobals.Zoom2d);
							float x_intend = (float)(Myglobals.startX2d + XEnd * Myglobals.Zoom2d);
							float y_intend = (float)(Myglobals.startY2d - YEnd * Myglobals.Zoom2d);
							graph.DrawLine(Pblack, x_int, y_int, x_intend, y_intend);
							// Each reflected edge's start point becomes a corner of the hatched
							// fill polygon.
							Polycorners[j_3].X = x_int;
							Polycorners[j_3].Y = y_int;
						}

						Polycorners[5].X = Polycorners[1].X;
						Polycorners[5].Y = Polycorners[1].Y;
						// The fill is a 25 percent grey hatch over white at alpha 30, drawn after
						// the outline so the edges stay visible through it.
						var TheHatchBrush = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
						graph.FillPolygon(TheHatchBrush, Polycorners.Skip(1).ToArray());
					}
				}
			}

			//FWSHAPE DRAW
			//************

			for (int j_1 = 1; j_1 <= Myglobals.FlangedWallShapeNumber; j_1++)
			{
				// Unlike most loops, selection alone decides here; the flanged wall shape is not
				// compared with the story level.
				if (((MainForm)F).FlangedWallShapeG[j_1].Selected == 2 | ((MainForm)F).FlangedWallShapeG[j_1].Selected == 1)
				{
					PResult = 1;
					// The flanged wall outline has 12 points. Polycorners holds an empty slot 0,
					// points 1..12, and a closing copy of point 1 in slot 13.
					int n = 12;
					var Polycorners = new PointF[14];
					double angleFW = ((MainForm)F).FlangedWallShapeG[j_1].RotationAngle;

					var TheXArray = new double[(n + 2)];
					var TheYArray = new double[(n + 2)];
					for (int j_2 = 1; j_2 <= n; j_2++)
					{
						TheXArray[j_2] = ((MainForm)F).FlangedWallShapeG[j_1].PointXReal[j_2];
						TheYArray[j_2] = ((MainForm)F).FlangedWallShapeG[j_1].PointYReal[j_2];
					}

					for (int j_3 = 1; j_3 <= n; j_3++)
					{
						DistanceCalc(TheXArray[j_3], TheYArray[j_3], X1, Y1, X2, Y2);
						TheXArray[j_3] = TheXArray[j_3] - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						TheYArray[j_3] = TheYArray[j_3] + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
					}

					for (int j_3 = 1; j_3 <= n; j_3++)
					{
						float x_int = (float)(Myglobals.startX2d + TheXArray[j_3] * Myglobals.Zoom2d);
						float y_int = (float)(Myglobals.startY2d - TheYArray[j_3] * Myglobals.Zoom2d);
						float x_intend = 0f;
						float y_intend = 0f;
						// Each point is joined to the next, and the last point back to point 1 to
						// close the outline.
						if (j_3 < n)
						{
							x_intend = (float)(Myglobals.startX2d + TheXArray[j_3 + 1] * Myglobals.Zoom2d);
							y_intend = (float)(Myglobals.startY2d - TheYArray[j_3 + 1] * Myglobals.Zoom2d);
						}
						else
						{
							x_intend = (float)(Myglobals.startX2d + TheXArray[1] * Myglobals.Zoom2d);
							y_intend = (float)(Myglobals.startY2d - TheYArray[1] * Myglobals.Zoom2d);
						}

						graph.DrawLine(Pblack, x_int, y_int, x_intend, y_intend);
						Polycorners[j_3].X = x_int;
						Polycorners[j_3].Y = y_int;
					}

					// Slot 13 closes the polygon, and Skip(1) drops slot 0 before filling.
					Polycorners[13].X = Polycorners[1].X;
					Polycorners[13].Y = Polycorners[1].Y;
					var TheHatchBrush = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
					graph.FillPolygon(TheHatchBrush, Polycorners.Skip(1).ToArray());
				}
			}

			//TSHAPE DRAW
			//***********

			for (int j_1 = 1; j_1 <= Myglobals.TeeShapeNumber; j_1++)
			{
				// As with flanged walls, the tee shape is chosen by selection alone, with no story
				// level test.
				if (((MainForm)F).TeeShapeG[j_1].Selected == 2 | ((MainForm)F).TeeShapeG[j_1].Selected == 1)
				{
					PResult = 1;
					// The tee outline has 8 points. Polycorners holds an empty slot 0, points
					// 1..8, and a closing copy in slot 9.
					int n = 8;
					var Polycorners = new PointF[10];
					double angleFW = ((MainForm)F).TeeShapeG[j_1].RotationAngle;
					var TheXArray = new double[(n + 2)];
					var TheYArray = new double[(n + 2)];

					//TShape:8
					//********

					for (int j_2 = 1; j_2 <= n; j_2++)
					{
						TheXArray[j_2] = ((MainForm)F).TeeShapeG[j_1].PointXReal[j_2];
						TheYArray[j_2] = ((MainForm)F).TeeShapeG[j_1].PointYReal[j_2];
					}

					for (int j_3 = 1; j_3 <= n; j_3++)
					{
						DistanceCalc(TheXArray[j_3], TheYArray[j_3], X1, Y1, X2, Y2);
						TheXArray[j_3] = TheXArray[j_3] - 2.0 * Thedistance * Math.Cos((90.0 - DeltaToXaxis) * pi);
						TheYArray[j_3] = TheYArray[j_3] + 2.0 * Thedistance * Math.Sin((90.0 - DeltaToXaxis) * pi);
					}

					for (int j_3 = 1; j_3 <= n; j_3++)
					{
						float x_int = (float)(Myglobals.startX2d + TheXArray[j_3] * Myglobals.Zoom2d);
						float y_int = (float)(Myglobals.startY2d - TheYArray[j_3] * Myglobals.Zoom2d);
						float x_intend = 0f;
						float y_intend = 0f;
						// The last point joins back to point 1 to close the tee outline.
						if (j_3 < n)
						{
							x_intend = (float)(Myglobals.startX2d + TheXArray[j_3 + 1] * Myglobals.Zoom2d);
							y_intend = (float)(Myglobals.startY2d - TheYArray[j_3 + 1] * Myglobals.Zoom2d);
						}
						else
						{
							x_intend = (float)(Myglobals.startX2d + TheXArray[1] * Myglobals.Zoom2d);
							y_intend = (float)(Myglobals.startY2d - TheYArray[1] * Myglobals.Zoom2d);
						}

						graph.DrawLine(Pblack, x_int, y_int, x_intend, y_intend);
						Polycorners[j_3].X = x_int;
						Polycorners[j_3].Y = y_int;
					}

					// Slot 9 repeats corner 1, and Skip(1) drops slot 0 before the hatched fill.
					Polycorners[9].X = Polycorners[1].X;
					Polycorners[9].Y = Polycorners[1].Y;
					var TheHatchBrush = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
					graph.FillPolygon(TheHatchBrush, Polycorners.Skip(1).ToArray());
				}
			}
		}
	}
}
