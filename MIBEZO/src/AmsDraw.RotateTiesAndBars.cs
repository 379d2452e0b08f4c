/*
 * Rotates reinforcement geometry in the drawing about a pivot point (CenterX, CenterY) by Angle
 * degrees: AddTieToRecRotation handles a multi-point tie held in the main form's MultiLineBarsG
 * array, and AddBarsToTieRotation handles a single bar in the BarG array. Both methods use the
 * same rotation: subtract the pivot, rotate, add the pivot back. The hala argument chooses the
 * mode. When hala is 0, a rotated copy is appended at the next index taken from the shared counter
 * in Myglobals and the source is left untouched. When hala is any other value, the source entry is
 * overwritten in place.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace MIBEZO
{
	public partial class AmsDraw
	{
		/// <summary>
		/// Rotates tie i about the pivot. Every per-point array is read and written at indices 1
		/// through PointNumbers+1, so index 0 is never touched. InRecShape, InFlangedWallShape and
		/// InTeeShape are stored only on an appended copy.
		/// </summary>
		public static void AddTieToRecRotation(int i, double CenterX, double CenterY, double Angle, int InRecShape, int InFlangedWallShape, int InTeeShape, int hala)
		{
			var frm = MainForm.TryGetMainForm();
			var Tie = frm.MultiLineBarsG[i];
			int PointNumbers = Tie.PointNumbers;
			// Angle is given in degrees and is converted to radians wherever Math.Sin or Math.Cos
			// is called.
			double DrRad = Math.PI / 180.0;
			// The z of the first edge point is reused as the z of every rotated point and of the
			// centre, so the result lies in a single plane.
			double z = Tie.EDZ1R[1];
			// The arrays are sized PointNumbers+2 so that the highest index used, PointNumbers+1,
			// fits.
			double[] edX1 = new double[PointNumbers + 2];
			double[] edY1 = new double[PointNumbers + 2];
			double[] edX2 = new double[PointNumbers + 2];
			double[] edY2 = new double[PointNumbers + 2];
			double[] pointX = new double[PointNumbers + 2];
			double[] pointY = new double[PointNumbers + 2];
			double[] cornerX = new double[PointNumbers + 2];
			double[] cornerY = new double[PointNumbers + 2];
			int x;
			// The loop is skipped only when PointNumbers is negative. When PointNumbers is 0, one
			// point (x = 1) is still processed.
			if (1 <= PointNumbers + 1)
			{
				for (x = 1; x <= PointNumbers + 1; x++)
				{
					// All pivot-relative offsets are captured before anything is written. The
					// in-place branch writes back into this same tie, so reading its coordinates
					// during the writes would pick up values that were already rotated.
					edX1[x] = Tie.EDX1R[x] - CenterX;
					edY1[x] = Tie.EDY1R[x] - CenterY;
					edX2[x] = Tie.EDX2R[x] - CenterX;
					edY2[x] = Tie.EDY2R[x] - CenterY;
					pointX[x] = Tie.PointXR[x] - CenterX;
					pointY[x] = Tie.PointYR[x] - CenterY;
					cornerX[x] = Tie.CornerXR[x] - CenterX;
					cornerY[x] = Tie.CornerYR[x] - CenterY;
				}
			}
			// The tie's own centre is rotated along with its points so that it stays consistent
			// with them.
			double centerOffsetX = Tie.CenterX - CenterX;
			double centerOffsetY = Tie.CenterY - CenterY;
			double rotatedX = 0.0;
			double rotatedY = 0.0;
			if (hala == 0)
			{
				// The counter is incremented before it is used, so it always equals the highest
				// occupied index. frm.MultiLineBarsG must have room for that index, otherwise the
				// assignment throws IndexOutOfRangeException.
				Myglobals.RecBarsNumber++;
				MultiLineBarsG[] multiLineBarsG = frm.MultiLineBarsG;
				int recBarsNumber = Myglobals.RecBarsNumber;
				var tmp = new MultiLineBarsG();
				multiLineBarsG[recBarsNumber] = tmp;
                // The copy's RotationAngle is the plain sum of the two angles, with no wrap
                // applied, while CornerAngle1 below is wrapped.
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].RotationAngle = (float)(Tie.RotationAngle + Angle);
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].PointNumbers = Tie.PointNumbers;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].InRecShape = InRecShape;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].InFlangedWallShape = InFlangedWallShape;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].InTeeShape = InTeeShape;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].IsMain = Tie.IsMain;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].AnyOneInFlanged = Tie.AnyOneInFlanged;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].AnyOneInTee = Tie.AnyOneInTee;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].Scale = Tie.Scale;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].Width = Tie.Width;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].Height = Tie.Height;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].TIEDR = Tie.TIEDR;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].Type = Tie.Type;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = Tie.EDDistance;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].AnyPoint = Tie.AnyPoint;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].StartL = Tie.StartL;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].EndL = Tie.EndL;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].StartAngle = Tie.StartAngle;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].EndAngle = Tie.EndAngle;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].StartDIR = Tie.StartDIR;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].EndDIR = Tie.EndDIR;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].CORDR = Tie.CORDR;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].EDDR = Tie.EDDR;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = Tie.EDDistance;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].EDBarsNumbers = Tie.EDBarsNumbers;
				if (1 <= PointNumbers + 1)
				{
					for (x = 1; x <= PointNumbers + 1; x++)
					{
						// Because sin(-a) = -sin(a), this computes x cos a - y sin a and x sin a +
						// y cos a, a standard rotation by +Angle. For example, with Angle 90 and a
						// pivot at the origin, the point (1, 0) becomes approximately (0, 1).
						rotatedX = edX1[x] * Math.Cos(DrRad * -Angle) + edY1[x] * Math.Sin(DrRad * -Angle);
						rotatedY = -edX1[x] * Math.Sin(DrRad * -Angle) + edY1[x] * Math.Cos(DrRad * -Angle);
						rotatedX += CenterX;
						rotatedY += CenterY;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].EDX1R[x] = rotatedX;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].EDY1R[x] = rotatedY;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].EDZ1R[x] = z;
						rotatedX = edX2[x] * Math.Cos(DrRad * -Angle) + edY2[x] * Math.Sin(DrRad * -Angle);
						rotatedY = -edX2[x] * Math.Sin(DrRad * -Angle) + edY2[x] * Math.Cos(DrRad * -Angle);
						rotatedX += CenterX;
						rotatedY += CenterY;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].EDX2R[x] = rotatedX;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].EDY2R[x] = rotatedY;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].EDZ2R[x] = z;
						rotatedX = pointX[x] * Math.Cos(DrRad * -Angle) + pointY[x] * Math.Sin(DrRad * -Angle);
						rotatedY = -pointX[x] * Math.Sin(DrRad * -Angle) + pointY[x] * Math.Cos(DrRad * -Angle);
						rotatedX += CenterX;
						rotatedY += CenterY;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].PointXR[x] = rotatedX;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].PointYR[x] = rotatedY;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].PointZR[x] = z;
						rotatedX = cornerX[x] * Math.Cos(DrRad * -Angle) + cornerY[x] * Math.Sin(DrRad * -Angle);
						rotatedY = -cornerX[x] * Math.Sin(DrRad * -Angle) + cornerY[x] * Math.Cos(DrRad * -Angle);
						rotatedX += CenterX;
						rotatedY += CenterY;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].CornerXR[x] = rotatedX;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].CornerYR[x] = rotatedY;
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].CornerZR[x] = z;
					}
				}
				// The offset of the centre from the pivot goes through the same rotation as the
				// points.
				rotatedX = centerOffsetX * Math.Cos(DrRad * -Angle) + centerOffsetY * Math.Sin(DrRad * -Angle);
				rotatedY = -centerOffsetX * Math.Sin(DrRad * -Angle) + centerOffsetY * Math.Cos(DrRad * -Angle);
				rotatedX += CenterX;
				rotatedY += CenterY;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].CenterX = rotatedX;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].CenterY = rotatedY;
                frm.MultiLineBarsG[Myglobals.RecBarsNumber].CenterZ = z;
				if (1 <= PointNumbers + 1)
				{
					for (x = 1; x <= PointNumbers + 1; x++)
					{
						// A single 360 is subtracted when the sum reaches 360. For example, 300 +
						// 90 = 390 is stored as 30. A sum of 720 or more, or a negative sum, is
						// stored without further change.
						double cornerAngle = Tie.CornerAngle1[x] + Angle;
						if (cornerAngle >= 360.0)
						{
							cornerAngle -= 360.0;
						}
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle1[x] = (float)cornerAngle;
                        // CornerAngle2, PointSide, PointOffset and CornerDR are copied unchanged.
                        // Unlike CornerAngle1, they do not follow the rotation.
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle2[x] = Tie.CornerAngle2[x];
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].PointSide[x] = Tie.PointSide[x];
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].PointOffset[x] = Tie.PointOffset[x];
                        frm.MultiLineBarsG[Myglobals.RecBarsNumber].CornerDR[x] = Tie.CornerDR[x];
					}
				}
			}
			else
			{
				// In-place mode changes only CornerAngle1, the edge, point and corner coordinates,
				// and the centre. RotationAngle and every other field keep their previous values.
				if (1 <= PointNumbers + 1)
				{
					for (x = 1; x <= PointNumbers + 1; x++)
					{
						double cornerAngle = Tie.CornerAngle1[x] + Angle;
						if (cornerAngle >= 360.0)
						{
							cornerAngle -= 360.0;
						}
                        // CornerAngle1 at index x is read from Tie and then overwritten at the
                        // same index. Each index is used once, so every read sees the value from
                        // before the rotation.
                        frm.MultiLineBarsG[i].CornerAngle1[x] = (float)cornerAngle;
						rotatedX = edX1[x] * Math.Cos(DrRad * -Angle) + edY1[x] * Math.Sin(DrRad * -Angle);
						rotatedY = -edX1[x] * Math.Sin(DrRad * -Angle) + edY1[x] * Math.Cos(DrRad * -Angle);
						rotatedX += CenterX;
						rotatedY += CenterY;
                        frm.MultiLineBarsG[i].EDX1R[x] = rotatedX;
                        frm.MultiLineBarsG[i].EDY1R[x] = rotatedY;
                        frm.MultiLineBarsG[i].EDZ1R[x] = z;
						rotatedX = edX2[x] * Math.Cos(DrRad * -Angle) + edY2[x] * Math.Sin(DrRad * -Angle);
						rotatedY = -edX2[x] * Math.Sin(DrRad * -Angle) + edY2[x] * Math.Cos(DrRad * -Angle);
						rotatedX += CenterX;
						rotatedY += CenterY;
                        frm.MultiLineBarsG[i].EDX2R[x] = rotatedX;
                        frm.MultiLineBarsG[i].EDY2R[x] = rotatedY;
                        frm.MultiLineBarsG[i].EDZ2R[x] = z;
						rotatedX = pointX[x] * Math.Cos(DrRad * -Angle) + pointY[x] * Math.Sin(DrRad * -Angle);
						rotatedY = -pointX[x] * Math.Sin(DrRad * -Angle) + pointY[x] * Math.Cos(DrRad * -Angle);
						rotatedX += CenterX;
						rotatedY += CenterY;
                        frm.MultiLineBarsG[i].PointXR[x] = rotatedX;
                        frm.MultiLineBarsG[i].PointYR[x] = rotatedY;
                        frm.MultiLineBarsG[i].PointZR[x] = z;
						rotatedX = cornerX[x] * Math.Cos(DrRad * -Angle) + cornerY[x] * Math.Sin(DrRad * -Angle);
						rotatedY = -cornerX[x] * Math.Sin(DrRad * -Angle) + cornerY[x] * Math.Cos(DrRad * -Angle);
						rotatedX += CenterX;
						rotatedY += CenterY;
                        frm.MultiLineBarsG[i].CornerXR[x] = rotatedX;
                        frm.MultiLineBarsG[i].CornerYR[x] = rotatedY;
                        frm.MultiLineBarsG[i].CornerZR[x] = z;
					}
				}
				// The centre is rotated last. Its offset was captured before the loop, so the
				// writes in the loop do not affect it.
				rotatedX = centerOffsetX * Math.Cos(DrRad * -Angle) + centerOffsetY * Math.Sin(DrRad * -Angle);
				rotatedY = -centerOffsetX * Math.Sin(DrRad * -Angle) + centerOffsetY * Math.Cos(DrRad * -Angle);
				rotatedX += CenterX;
				rotatedY += CenterY;
                frm.MultiLineBarsG[i].CenterX = rotatedX;
                frm.MultiLineBarsG[i].CenterY = rotatedY;
                frm.MultiLineBarsG[i].CenterZ = z;
			}
		}

		/// <summary>
		/// Rotates bar i about the pivot with the same formula used for ties. When hala is 0, the
		/// result is appended as a new bar; otherwise bar i is moved in place.
		/// </summary>
		public static void AddBarsToTieRotation(int i, double CenterX, double CenterY, double Angle, int InLine, int InREC, int InCircle, int hala)
		{
			double degToRad = Math.PI / 180.0;
			var frm = MainForm.TryGetMainForm();
			// The bar's fields are read into locals before any write, so they still hold the
			// source values when the appended copy is filled.
			double offsetX = frm.BarG[i].XR - CenterX;
			double offsetY = frm.BarG[i].YR - CenterY;
			double zR = frm.BarG[i].ZR;
			double dr = frm.BarG[i].DR;
			float scale = frm.BarG[i].Scale;
			int type = frm.BarG[i].Type;
			int inED = frm.BarG[i].InED;
			int corner = frm.BarG[i].Corner;
			// With Angle 90 and a pivot at (10, 10), a bar at (12, 10) has offset (2, 0), which
			// rotates to approximately (0, 2) and ends at (10, 12).
			double rotatedX = offsetX * Math.Cos(degToRad * -Angle) + offsetY * Math.Sin(degToRad * -Angle);
			double rotatedY = -offsetX * Math.Sin(degToRad * -Angle) + offsetY * Math.Cos(degToRad * -Angle);
			rotatedX += CenterX;
			rotatedY += CenterY;
			if (hala == 0)
			{
				// As with ties, the counter is incremented first and then used as the index of the
				// new slot, so BarG must be large enough to hold it.
				Myglobals.BarsNumber++;
				BarsG[] barG = frm.BarG;
				int barsNumber = Myglobals.BarsNumber;
				var tmp = new BarsG();
				barG[barsNumber] = tmp;
                frm.BarG[Myglobals.BarsNumber].XR = rotatedX;
                frm.BarG[Myglobals.BarsNumber].YR = rotatedY;
                frm.BarG[Myglobals.BarsNumber].ZR = zR;
                frm.BarG[Myglobals.BarsNumber].DR = dr;
                frm.BarG[Myglobals.BarsNumber].Scale = scale;
                // InLine, InREC and InCircle come from the caller and replace the source bar's
                // values. Type, InED, Corner, DR and Scale are carried over from the source.
                frm.BarG[Myglobals.BarsNumber].InLine = InLine;
                frm.BarG[Myglobals.BarsNumber].Type = type;
                frm.BarG[Myglobals.BarsNumber].InED = inED;
                frm.BarG[Myglobals.BarsNumber].InREC = InREC;
                frm.BarG[Myglobals.BarsNumber].Corner = corner;
                frm.BarG[Myglobals.BarsNumber].InCircle = InCircle;
			}
			else
			{
                // In place, only the position changes. ZR is written back with its own value, and
                // the InLine, InREC and InCircle arguments are not used.
                frm.BarG[i].XR = rotatedX;
                frm.BarG[i].YR = rotatedY;
                frm.BarG[i].ZR = zR;
			}
		}
	}
}
