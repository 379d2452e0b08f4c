/*
 * Scans the model for the largest displayed load or result magnitude and turns it into
 * PowerScale3D, then provides the drawing helpers that use such scales: joint load arrows in
 * elevation, plan and 3D views, restraint glyphs and spring zigzags drawn in a joint's local axes,
 * and the stations and interpolation for distributed-load arrows. Every model query goes through
 * StructuralModelAnalysisBridge, with frames, loads, joints and key points indexed from 1. The
 * elevation support helpers chain together: TryResolveElevSupportLocalOrient yields an origin and
 * three axis vectors, which DrawElevSupportGlyphLocal and DrawElevSpringZigZagLocal pass to
 * DrawElevSupportLocalLine, which projects through ElevSupportLocalToScreen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Math3DP;
using MIBEZO.Core.Model;

namespace MIBEZO
{
	internal partial class DROWcls
	{
		/// <summary>
		/// Sets PowerScale3D so that the largest magnitude found is drawn with a length of 1.5
		/// model units. For example, a largest value of 3000 gives 1.5 / 3000 = 0.0005. When the
		/// guard fails, PowerScale3D is left at its previous value.
		/// </summary>
		public void PowerScale3Dview()
		{
			// The method runs only when TahreekMaskat3d is 0, DrawDiagram is not 3, and either
			// joint or frame display is on.
			if (Myglobals.TahreekMaskat3d == 0 & !(Myglobals.DrawDiagram == 3) & (Joint.ShowPower != 0 || Frame.ShowPower == 1))
			{
				// Starts far below zero so that the first absolute value seen always replaces it.
				// If nothing is scanned, it stays negative and the fallback at the end applies.
				var maxPwer = -1E+08d;
				PowerScale3D = 1.5d;
				if (Frame.ShowPower == 1)
				{
					int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
					var frameLimit = frameCount;
					for (int councnt1 = 1; councnt1 <= frameLimit; councnt1++)
					{
						// Because & binds tighter than |, this reads as three type and flag pairs
						// joined by OR: type 1, 2 or 3, each paired with its own NotInVeiw flag
						// being 0. The braceless nested if makes the visibility test guard the
						// whole block below.
						if (Myglobals.NotInVeiwBeam == 0 & StructuralModelAnalysisBridge.GetFrameType(councnt1) == 1 | (Myglobals.NotInVeiwColumn == 0 & StructuralModelAnalysisBridge.GetFrameType(councnt1) == 2) | (Myglobals.NotInVeiwBrace == 0 & StructuralModelAnalysisBridge.GetFrameType(councnt1) == 3))
							if (StructuralModelAnalysisBridge.GetFrameVisible(councnt1) == 0)
						{
							int pointLoadCount = StructuralModelAnalysisBridge.GetFrameLoadPNumber(councnt1);
							var pointLoadLimit = pointLoadCount;
							for (int councnt2 = 1; councnt2 <= pointLoadLimit; councnt2++)
							{
								// A point load counts only if it belongs to the selected pattern
								// and passes Frame.IncludeSpanLoad, which receives whether its
								// type is 2.
								if (StructuralModelAnalysisBridge.GetFrameLoadPPattern(councnt1, councnt2) == Myglobals.SelectedLoadPatterntoShow && Frame.IncludeSpanLoad(StructuralModelAnalysisBridge.GetFrameLoadPType(councnt1, councnt2) == 2))
									if (Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadPValue(councnt1, councnt2)) > maxPwer)
										maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetFrameLoadPValue(councnt1, councnt2));
							}
							int distLoadCount = StructuralModelAnalysisBridge.GetFrameLoadDNumber(councnt1);
							var distLoadLimit = distLoadCount;
							for (int councnt = 1; councnt <= distLoadLimit; councnt++)
							{
								if (StructuralModelAnalysisBridge.GetFrameLoadDPattern(councnt1, councnt) == Myglobals.SelectedLoadPatterntoShow && Frame.IncludeSpanLoad(StructuralModelAnalysisBridge.GetFrameLoadDType(councnt1, councnt) == 2))
								{
									// Each of the four distributed values is offset by the uniform
									// part and multiplied by the direction-dependent display scale
									// before its magnitude is compared. The largest of the four is
									// kept.
									if (Math.Abs((StructuralModelAnalysisBridge.GetFrameLoadDValue1(councnt1, councnt) + StructuralModelAnalysisBridge.GetFrameLoadDUniform(councnt1, councnt)) * FrameLoadDirections.DistributedDisplayScale(councnt1, StructuralModelAnalysisBridge.GetFrameLoadDDirection(councnt1, councnt))) > maxPwer)
										maxPwer = Math.Abs((StructuralModelAnalysisBridge.GetFrameLoadDValue1(councnt1, councnt) + StructuralModelAnalysisBridge.GetFrameLoadDUniform(councnt1, councnt)) * FrameLoadDirections.DistributedDisplayScale(councnt1, StructuralModelAnalysisBridge.GetFrameLoadDDirection(councnt1, councnt)));
									if (Math.Abs((StructuralModelAnalysisBridge.GetFrameLoadDValue2(councnt1, councnt) + StructuralModelAnalysisBridge.GetFrameLoadDUniform(councnt1, councnt)) * FrameLoadDirections.DistributedDisplayScale(councnt1, StructuralModelAnalysisBridge.GetFrameLoadDDirection(councnt1, councnt))) > maxPwer)
										maxPwer = Math.Abs((StructuralModelAnalysisBridge.GetFrameLoadDValue2(councnt1, councnt) + StructuralModelAnalysisBridge.GetFrameLoadDUniform(councnt1, councnt)) * FrameLoadDirections.DistributedDisplayScale(councnt1, StructuralModelAnalysisBridge.GetFrameLoadDDirection(councnt1, councnt)));
									if (Math.Abs((StructuralModelAnalysisBridge.GetFrameLoadDValue3(councnt1, councnt) + StructuralModelAnalysisBridge.GetFrameLoadDUniform(councnt1, councnt)) * FrameLoadDirections.DistributedDisplayScale(councnt1, StructuralModelAnalysisBridge.GetFrameLoadDDirection(councnt1, councnt))) > maxPwer)
										maxPwer = Math.Abs((StructuralModelAnalysisBridge.GetFrameLoadDValue3(councnt1, councnt) + StructuralModelAnalysisBridge.GetFrameLoadDUniform(councnt1, councnt)) * FrameLoadDirections.DistributedDisplayScale(councnt1, StructuralModelAnalysisBridge.GetFrameLoadDDirection(councnt1, councnt)));
									if (Math.Abs((StructuralModelAnalysisBridge.GetFrameLoadDValue4(councnt1, councnt) + StructuralModelAnalysisBridge.GetFrameLoadDUniform(councnt1, councnt)) * FrameLoadDirections.DistributedDisplayScale(councnt1, StructuralModelAnalysisBridge.GetFrameLoadDDirection(councnt1, councnt))) > maxPwer)
										maxPwer = Math.Abs((StructuralModelAnalysisBridge.GetFrameLoadDValue4(councnt1, councnt) + StructuralModelAnalysisBridge.GetFrameLoadDUniform(councnt1, councnt)) * FrameLoadDirections.DistributedDisplayScale(councnt1, StructuralModelAnalysisBridge.GetFrameLoadDDirection(councnt1, councnt)));
								}
							}
						}
					}
				}
				if (Joint.ShowPower != 0)
				{
					int jointCount = StructuralModelAnalysisBridge.GetJointCount();
					var jointLimit = jointCount;
					for (int councnt1 = 1; councnt1 <= jointLimit; councnt1++)
					{
						// The joint scan uses the same selected pattern as the frame scan, so both
						// maxima share one scale.
						int loadPattern = Myglobals.SelectedLoadPatterntoShow;
						// Mode 1 compares the three forces and three moments. Mode 2 compares
						// translations and rotations. Any other nonzero mode scans the joints but
						// contributes nothing.
						if (Joint.ShowPower == 1)
						{
							if (Math.Abs(StructuralModelAnalysisBridge.GetPowerX(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetPowerX(councnt1, loadPattern));
							if (Math.Abs(StructuralModelAnalysisBridge.GetPowerY(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetPowerY(councnt1, loadPattern));
							if (Math.Abs(StructuralModelAnalysisBridge.GetPowerZ(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetPowerZ(councnt1, loadPattern));
							if (Math.Abs(StructuralModelAnalysisBridge.GetMomentXx(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetMomentXx(councnt1, loadPattern));
							if (Math.Abs(StructuralModelAnalysisBridge.GetMomentYy(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetMomentYy(councnt1, loadPattern));
							if (Math.Abs(StructuralModelAnalysisBridge.GetMomentZz(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetMomentZz(councnt1, loadPattern));
						}
						if (Joint.ShowPower == 2)
						{
							if (Math.Abs(StructuralModelAnalysisBridge.GetTranslationX(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetTranslationX(councnt1, loadPattern));
							if (Math.Abs(StructuralModelAnalysisBridge.GetTranslationY(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetTranslationY(councnt1, loadPattern));
							if (Math.Abs(StructuralModelAnalysisBridge.GetTranslationZ(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetTranslationZ(councnt1, loadPattern));
							if (Math.Abs(StructuralModelAnalysisBridge.GetRotationX(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetRotationX(councnt1, loadPattern));
							if (Math.Abs(StructuralModelAnalysisBridge.GetRotationY(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetRotationY(councnt1, loadPattern));
							if (Math.Abs(StructuralModelAnalysisBridge.GetRotationZ(councnt1, loadPattern)) > maxPwer)
								maxPwer = Math.Abs(StructuralModelAnalysisBridge.GetRotationZ(councnt1, loadPattern));
						}
					}
					// The factor of 1000 applies to the combined maximum, including any frame load
					// value found earlier. For example, a largest translation of 0.002 becomes 2,
					// which gives a scale of 0.75.
					if (Joint.ShowPower == 2)
						maxPwer *= 1000d;
				}
				// Values at or below 1e-12, including the untouched starting value, reset the
				// scale to 1, which avoids dividing by zero or by a negative number.
				if (maxPwer > 1E-12d)
					PowerScale3D /= maxPwer;
				else
					PowerScale3D = 1d;
			}
		}

		/// <summary>
		/// Returns ceil(length / DistributedLoadArrowSpacingM) + 1, clamped to the range 2 to 250.
		/// A length of exactly four spacings gives 5 stations. A length below 1e-6 returns 2
		/// immediately.
		/// </summary>
		static int CountDistributedLoadArrowStations(double loadSpanLengthM)
		{
			if (loadSpanLengthM < 1e-6)
				return 2;
			int n = (int)Math.Ceiling(loadSpanLengthM / DistributedLoadArrowSpacingM) + 1;
			if (n < 2)
				n = 2;
			if (n > 250)
				n = 250;
			return n;
		}

		/// <summary>
		/// Performs linear interpolation over arrays indexed from 1 with entries 1 to count. The
		/// distances must be ascending for the segment search to work. A d outside the range is
		/// clamped to the end values. For example, distances {0, 1} with values {10, 20} at d =
		/// 0.25 give 12.5.
		/// </summary>
		static double InterpolateDistributedLoadValue(double[] dist1Based, double[] val1Based, int count, double d)
		{
			// An empty table returns 0, which stops the code from indexing slot 1.
			if (count < 1)
				return 0d;
			if (d <= dist1Based[1])
				return val1Based[1];
			if (d >= dist1Based[count])
				return val1Based[count];
			for (int i = 1; i < count; i++)
			{
				if (d < dist1Based[i] || d > dist1Based[i + 1])
					continue;
				double span = dist1Based[i + 1] - dist1Based[i];
				// A segment with zero width returns its left value, which avoids dividing by zero.
				if (Math.Abs(span) < 1e-12)
					return val1Based[i];
				double t = (d - dist1Based[i]) / span;
				return val1Based[i] + t * (val1Based[i + 1] - val1Based[i]);
			}
			// This line is reached only when no segment brackets d, for example when the distances
			// are not ascending.
			return val1Based[count];
		}

		/// <summary>
		/// Draws one load component in elevation as an arrow whose head sits at the point txq1,
		/// tyq1. The tail is placed at the joint minus the direction times the scaled value, so a
		/// positive value is drawn pointing into the joint along the direction.
		/// </summary>
		static void DrawGdiJointLoadComponentElev(Graphics g, Pen pen, Font drawFont, Brush drawBrush,
			float txq1, float tyq1, double jx, double jy, double jz, double ux, double uy, double uz, double value,
			double powerScaleElev, string tag)
		{
			if (Math.Abs(value) < 1e-12)
				return;
			double len = powerScaleElev * value;
			double tx = jx - ux * len;
			double ty = jy - uy * len;
			double tz = jz - uz * len;
			AmsDraw.getElevationPoint(tx, ty, tz);
			float xE = (float)AmsDraw.Xdouble;
			float yE = (float)AmsDraw.Ydouble;
			g.DrawLine(pen, txq1, tyq1, xE, yE);
			if (Joint.ShowPowerValue == 1)
			{
				// The label shows the value divided by 1000 and rounded to 3 decimals, followed by
				// the tag. For example, 12345 is shown as 12.345.
				string val = Math.Round(value / 1000.0, 3).ToString() + " " + tag;
				g.DrawString(val, drawFont, drawBrush, xE + 5f, yE + 5f);
			}
			float shaftDx = xE - txq1;
			float shaftDy = yE - tyq1;
			float shaftLen = (float)Math.Sqrt(shaftDx * shaftDx + shaftDy * shaftDy);
			// The arrowhead is skipped when the projected shaft is shorter than 0.001, because its
			// direction cannot be normalized.
			if (shaftLen > 0.001f)
			{
				// (unitX, unitY) is the shaft direction rotated by 90 degrees. The two barbs run
				// from the head to points 0.3·Zoomelev back along the shaft, offset by
				// ±0.15·Zoomelev.
				float unitX = -shaftDy / shaftLen;
				float unitY = shaftDx / shaftLen;
				float arrowHeadWidth = (float)(5 * 0.03 * Myglobals.Zoomelev);
				float arrowHeadDist = (float)(10 * 0.03 * Myglobals.Zoomelev);
				float txB = txq1 + (shaftDx / shaftLen) * arrowHeadDist;
				float tyB = tyq1 + (shaftDy / shaftLen) * arrowHeadDist;
				g.DrawLine(pen, txq1, tyq1, txB + unitX * arrowHeadWidth, tyB + unitY * arrowHeadWidth);
				g.DrawLine(pen, txq1, tyq1, txB - unitX * arrowHeadWidth, tyB - unitY * arrowHeadWidth);
			}
		}

		/// <summary>
		/// The plan-view counterpart of the elevation arrow. When the projection collapses to under
		/// 3 pixels, the component lies mostly normal to the sheet, so a circle symbol is drawn
		/// instead of an arrow.
		/// </summary>
		static void DrawGdiJointLoadComponentPlan(Graphics g, Pen pen, Font drawFont, Brush drawBrush,
			float txq1, float tyq1, double jx, double jy, double jz, double ux, double uy, double uz, double value,
			double powerScale2d, string tag)
		{
			if (Math.Abs(value) < 1e-12)
				return;
			double len = powerScale2d * value;
			double tx = jx - ux * len;
			double ty = jy - uy * len;
			double tz = jz - uz * len;
			AmsDraw.Get2DCoordinate(tx, ty, tz);
			float xT = AmsDraw.Xint;
			float yT = AmsDraw.Yint;
			float shaftDx = xT - txq1;
			float shaftDy = yT - tyq1;
			float shaftLen = (float)Math.Sqrt(shaftDx * shaftDx + shaftDy * shaftDy);
			if (shaftLen < 3f)
			{
				// The circle radius grows with the scaled magnitude, zoom and
				// DistLoadArrowHeadLen, and is clamped to between 6 and 28 pixels.
				float r = (float)(Math.Abs(powerScale2d * value) * Myglobals.Zoom2d * DistLoadArrowHeadLen);
				if (r < 6f)
					r = 6f;
				if (r > 28f)
					r = 28f;
				g.DrawEllipse(pen, txq1 - r, tyq1 - r, 2f * r, 2f * r);
				// The symbol uses the signed product of value and uz. When |uz| is below 0.5, the
				// sign of the value alone decides. For example, value -5000 with uz = -1 gives
				// +5000, so an inner circle is drawn. A negative result draws an X instead.
				double onSheetUzMag = value * uz;
				if (Math.Abs(uz) < 0.5)
					onSheetUzMag = value;
				if (onSheetUzMag >= 0)
				{
					float r2 = r * 0.28f;
					g.DrawEllipse(pen, txq1 - r2, tyq1 - r2, 2f * r2, 2f * r2);
				}
				else
				{
					float cx = txq1;
					float cy = tyq1;
					float r2 = r * 0.55f;
					g.DrawLine(pen, cx - r2, cy - r2, cx + r2, cy + r2);
					g.DrawLine(pen, cx + r2, cy - r2, cx - r2, cy + r2);
				}
				if (Joint.ShowPowerValue == 1)
				{
					string valReady = Math.Round(value / 1000.0, 3).ToString() + " " + tag;
					g.DrawString(valReady, drawFont, drawBrush, txq1 + r + 3f, tyq1 - 8f);
				}
				// Returning here stops the code from drawing a shaft and arrowhead that would be
				// too short to see.
				return;
			}
			g.DrawLine(pen, txq1, tyq1, xT, yT);
			if (Joint.ShowPowerValue == 1)
			{
				string valReady = Math.Round(value / 1000.0, 3).ToString() + " " + tag;
				g.DrawString(valReady, drawFont, drawBrush, xT + 5f, yT + 5f);
			}
			// No length guard is needed here, because shaftLen is at least 3 at this point. The
			// barb sizes scale with Zoom2d instead of Zoomelev.
			float unitX = -shaftDy / shaftLen;
			float unitY = shaftDx / shaftLen;
			float arrowHeadWidth = (float)(5 * 0.03 * Myglobals.Zoom2d);
			float arrowHeadDist = (float)(10 * 0.03 * Myglobals.Zoom2d);
			float txB = txq1 + (shaftDx / shaftLen) * arrowHeadDist;
			float tyB = tyq1 + (shaftDy / shaftLen) * arrowHeadDist;
			g.DrawLine(pen, txq1, tyq1, txB + unitX * arrowHeadWidth, tyB + unitY * arrowHeadWidth);
			g.DrawLine(pen, txq1, tyq1, txB - unitX * arrowHeadWidth, tyB - unitY * arrowHeadWidth);
		}

		/// <summary>
		/// Reads the coordinate system of load lcn on joint jn, together with the joint's local
		/// axes mode and angles. JointLoadCoordinateTransform.GetDisplayUnitAxes turns these into
		/// the three axis vectors used to draw the load components.
		/// </summary>
		static void ResolveJointLoadDrawAxes(int jn, int lcn,
			out double a1x, out double a1y, out double a1z,
			out double a2x, out double a2y, out double a2z,
			out double a3x, out double a3y, out double a3z)
		{
			int orientMode = StructuralModelAnalysisBridge.GetLoadCoordinateSystem(jn, lcn);
			int laMode = StructuralModelAnalysisBridge.GetLocalAxesMode(jn);
			double lax = StructuralModelAnalysisBridge.GetLocalAngleX(jn);
			double lay = StructuralModelAnalysisBridge.GetLocalAngleY(jn);
			double laz = StructuralModelAnalysisBridge.GetLocalAngleZ(jn);
			JointLoadCoordinateTransform.GetDisplayUnitAxes(orientMode, laMode, lax, lay, laz,
				out a1x, out a1y, out a1z, out a2x, out a2y, out a2z, out a3x, out a3y, out a3z);
		}

		/// <summary>
		/// Returns the joint position as the origin. With mode 0 and all three angles at zero, it
		/// returns the global axes and false. Otherwise, including a nonzero mode with zero angles,
		/// it builds the triad from the angles and returns true.
		/// </summary>
		static bool TryResolveElevSupportLocalOrient(
			int jn,
			out double ox, out double oy, out double oz,
			out double a1x, out double a1y, out double a1z,
			out double a2x, out double a2y, out double a2z,
			out double a3x, out double a3y, out double a3z)
		{
			ox = StructuralModelAnalysisBridge.GetX(jn);
			oy = StructuralModelAnalysisBridge.GetY(jn);
			oz = StructuralModelAnalysisBridge.GetZ(jn);
			int laMode = StructuralModelAnalysisBridge.GetLocalAxesMode(jn);
			double lax = StructuralModelAnalysisBridge.GetLocalAngleX(jn);
			double lay = StructuralModelAnalysisBridge.GetLocalAngleY(jn);
			double laz = StructuralModelAnalysisBridge.GetLocalAngleZ(jn);
			if (laMode == 0 && lax == 0.0 && lay == 0.0 && laz == 0.0)
			{
				a1x = 1.0; a1y = 0.0; a1z = 0.0;
				a2x = 0.0; a2y = 1.0; a2z = 0.0;
				a3x = 0.0; a3y = 0.0; a3z = 1.0;
				return false;
			}
			GlRestraints.BuildJointLocalTriad(lax, lay, laz,
				out a1x, out a1y, out a1z,
				out a2x, out a2y, out a2z,
				out a3x, out a3y, out a3z);
			return true;
		}

		/// <summary>
		/// Maps a local offset to world coordinates as origin + lx·a1 + ly·a2 + lz·a3, then
		/// projects it to the elevation screen. With the global axes, the offset is simply added to
		/// the origin.
		/// </summary>
		static void ElevSupportLocalToScreen(
			double ox, double oy, double oz,
			double a1x, double a1y, double a1z,
			double a2x, double a2y, double a2z,
			double a3x, double a3y, double a3z,
			double lx, double ly, double lz,
			out float sx, out float sy)
		{
			double wx = ox + a1x * lx + a2x * ly + a3x * lz;
			double wy = oy + a1y * lx + a2y * ly + a3y * lz;
			double wz = oz + a1z * lx + a2z * ly + a3z * lz;
			AmsDraw.getElevationPoint(wx, wy, wz);
			sx = (float)AmsDraw.Xdouble;
			sy = (float)AmsDraw.Ydouble;
		}

		/// <summary>
		/// Projects both local endpoints separately, so a glyph follows the joint's orientation
		/// while still being drawn as straight screen lines.
		/// </summary>
		static void DrawElevSupportLocalLine(Graphics g, Pen pen,
			double ox, double oy, double oz,
			double a1x, double a1y, double a1z,
			double a2x, double a2y, double a2z,
			double a3x, double a3y, double a3z,
			double lx1, double ly1, double lz1,
			double lx2, double ly2, double lz2)
		{
			float sx1, sy1, sx2, sy2;
			ElevSupportLocalToScreen(ox, oy, oz, a1x, a1y, a1z, a2x, a2y, a2z, a3x, a3y, a3z, lx1, ly1, lz1, out sx1, out sy1);
			ElevSupportLocalToScreen(ox, oy, oz, a1x, a1y, a1z, a2x, a2y, a2z, a3x, a3y, a3z, lx2, ly2, lz2, out sx2, out sy2);
			g.DrawLine(pen, sx1, sy1, sx2, sy2);
		}

		/// <summary>
		/// Picks a glyph from the six restraint flags, where 1 means restrained. The branches are
		/// tested in order and the first match wins. All offsets are in model units along the local
		/// axes, with negative lz lying along -a3. A joint with no restraint gets no glyph.
		/// </summary>
		static void DrawElevSupportGlyphLocal(Graphics g, Pen penB, int jn,
			int fx, int fy, int fz, int frx, int fry, int frz,
			double ox, double oy, double oz,
			double a1x, double a1y, double a1z,
			double a2x, double a2y, double a2z,
			double a3x, double a3y, double a3z)
		{
			// The anonymous object captures the frame once, so the local function ll needs only
			// the two endpoints.
			var ctx = new { g, penB, ox, oy, oz, a1x, a1y, a1z, a2x, a2y, a2z, a3x, a3y, a3z };
			void ll(double lx1, double ly1, double lz1, double lx2, double ly2, double lz2)
			{
				DrawElevSupportLocalLine(ctx.g, ctx.penB, ctx.ox, ctx.oy, ctx.oz,
					ctx.a1x, ctx.a1y, ctx.a1z, ctx.a2x, ctx.a2y, ctx.a2z, ctx.a3x, ctx.a3y, ctx.a3z,
					lx1, ly1, lz1, lx2, ly2, lz2);
			}

			// Fully restrained: a stem of length 0.171 down to the bottom of a box 0.23 by 0.23,
			// spanning lz from -0.099 to -0.171.
			if (fx == 1 && fy == 1 && fz == 1 && frx == 1 && fry == 1 && frz == 1)
			{
				ll(0, 0, 0, 0, 0, -0.171);
				double cz = -0.099, cz2 = -0.171, e = 0.115, f = 0.115;
				ll(-e, -f, cz, e, -f, cz);
				ll(e, -f, cz, e, f, cz);
				ll(e, f, cz, -e, f, cz);
				ll(-e, f, cz, -e, -f, cz);
				ll(-e, -f, cz2, e, -f, cz2);
				ll(e, -f, cz2, e, f, cz2);
				ll(e, f, cz2, -e, f, cz2);
				ll(-e, f, cz2, -e, -f, cz2);
				ll(-e, -f, cz, -e, -f, cz2);
				ll(e, -f, cz, e, -f, cz2);
				ll(e, f, cz, e, f, cz2);
				ll(-e, f, cz, -e, f, cz2);
			}
			else if (fx == 0 && fy == 0 && fz == 0 && (frx == 1 || fry == 1))
			{
				// No translation is restrained, but rotation about a1 or a2 is: two short pairs of
				// crossing bars just below the origin.
				double cz = -0.0216, csz = -0.0504;
				ll(-0.12, 0, cz, 0.12, 0, cz);
				ll(-0.15, 0, csz, 0.15, 0, csz);
				ll(0, -0.035, cz, 0, 0.035, cz);
				ll(0, -0.055, csz, 0, 0.055, csz);
			}
			else if (fx == 1 && fy == 1 && fz == 1 && frx == 0 && fry == 0)
			{
				// All translations are restrained and both a1 and a2 rotations are free; frz may
				// be either value, because the fully fixed case was caught first. The glyph is
				// four legs to a base 0.18 below, plus the two base diagonals.
				ll(0, 0, 0, 0, 0, -0.18);
				ll(0, 0, 0, 0.12, 0, -0.18);
				ll(0, 0, 0, -0.12, 0, -0.18);
				ll(0, 0, 0, 0, 0.12, -0.18);
				ll(0, 0, 0, 0, -0.12, -0.18);
				ll(-0.12, 0, -0.18, 0.12, 0, -0.18);
				ll(0, -0.12, -0.18, 0, 0.12, -0.18);
			}
			else if (fx == 0 && fy == 0 && fz == 1 && frx == 0 && fry == 0 && frz == 0)
			{
				// Only the a3 translation is restrained: a stem, crossed bars, an eight-segment
				// circle of radius 0.055 in the a2–a3 plane centred at -0.099, and a base
				// rectangle at -0.153.
				ll(0, 0, 0, 0, 0, -0.081);
				double cz = -0.099;
				ll(-0.085, 0, cz, 0.085, 0, cz);
				ll(0, -0.055, cz, 0, 0.055, cz);
				double r = 0.055;
				for (int i = 0; i < 8; i++)
				{
					double a0 = 2 * Math.PI * i / 8;
					double a1 = 2 * Math.PI * (i + 1) / 8;
					ll(0, r * Math.Cos(a0), cz + r * Math.Sin(a0), 0, r * Math.Cos(a1), cz + r * Math.Sin(a1));
				}
				double cz2 = -0.153;
				ll(-0.135, -0.07, cz2, 0.135, -0.07, cz2);
				ll(0.135, -0.07, cz2, 0.135, 0.07, cz2);
				ll(0.135, 0.07, cz2, -0.135, 0.07, cz2);
				ll(-0.135, 0.07, cz2, -0.135, -0.07, cz2);
			}
			else if (fx == 1 || fy == 1 || fz == 1 || frx == 1 || fry == 1 || frz == 1)
			{
				// Any other mix of restraints falls back to a small double pyramid with half-size
				// 0.07.
				double s = 0.07;
				ll(-s, 0, 0, s, 0, 0);
				ll(0, -s, 0, 0, s, 0);
				ll(0, 0, -s, 0, 0, s);
				ll(-s, 0, 0, 0, 0, s);
				ll(s, 0, 0, 0, 0, s);
				ll(0, -s, 0, 0, 0, s);
				ll(0, s, 0, 0, 0, s);
				ll(-s, 0, 0, 0, 0, -s);
				ll(s, 0, 0, 0, 0, -s);
				ll(0, -s, 0, 0, 0, -s);
				ll(0, s, 0, 0, 0, -s);
			}
		}

		/// <summary>
		/// Draws a spring starting at the origin along the local direction (dx, dy, dz). The
		/// direction is normalized first, so only its orientation matters. A zero-length direction
		/// draws nothing.
		/// </summary>
		static void DrawElevSpringZigZagLocal(Graphics g, Pen penB,
			double ox, double oy, double oz,
			double a1x, double a1y, double a1z,
			double a2x, double a2y, double a2z,
			double a3x, double a3y, double a3z,
			double dx, double dy, double dz)
		{
			double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
			if (len < 1e-12)
				return;
			dx /= len;
			dy /= len;
			dz /= len;
			double ux, uy, uz;
			// Picks a side vector perpendicular to d: the cross product with the x axis, or with
			// the y axis when d is nearly parallel to x. If that product vanishes, a1's y
			// direction is used instead.
			if (Math.Abs(dx) < 0.9)
			{
				ux = 0.0;
				uy = -dz;
				uz = dy;
			}
			else
			{
				ux = -dz;
				uy = 0.0;
				uz = dx;
			}
			double ul = Math.Sqrt(ux * ux + uy * uy + uz * uz);
			if (ul < 1e-12)
			{
				ux = 0.0;
				uy = 1.0;
				uz = 0.0;
				ul = 1.0;
			}
			ux /= ul;
			uy /= ul;
			uz /= ul;
			var ctx = new { g, penB, ox, oy, oz, a1x, a1y, a1z, a2x, a2y, a2z, a3x, a3y, a3z };
			double amp = 0.04;
			double ppx = 0.0, ppy = 0.0, ppz = 0.0;
			// Five segments reach t = 0.30 in steps of 0.06. The offsets alternate -0.04 and
			// +0.04, and i = 5 returns to the axis, which gives a zigzag from (0.06, -0.04) up to
			// (0.30, 0).
			for (int i = 1; i <= 5; i++)
			{
				double t = i * (0.30 / 5.0);
				double s = (i % 2 == 0) ? amp : -amp;
				if (i == 5)
					s = 0.0;
				double cxx = dx * t + ux * s, cyy = dy * t + uy * s, czz = dz * t + uz * s;
				DrawElevSupportLocalLine(ctx.g, ctx.penB, ctx.ox, ctx.oy, ctx.oz,
					ctx.a1x, ctx.a1y, ctx.a1z, ctx.a2x, ctx.a2y, ctx.a2z, ctx.a3x, ctx.a3y, ctx.a3z,
					ppx, ppy, ppz, cxx, cyy, czz);
				ppx = cxx;
				ppy = cyy;
				ppz = czz;
			}
			// The end cap is a bar of length 0.08 across the spring's tip.
			DrawElevSupportLocalLine(ctx.g, ctx.penB, ctx.ox, ctx.oy, ctx.oz,
				ctx.a1x, ctx.a1y, ctx.a1z, ctx.a2x, ctx.a2y, ctx.a2z, ctx.a3x, ctx.a3y, ctx.a3z,
				ppx - ux * amp, ppy - uy * amp, ppz - uz * amp, ppx + ux * amp, ppy + uy * amp, ppz + uz * amp);
		}

		/// <summary>
		/// Draws a 3D arrow whose head is at the joint's stored display position. The tail and barb
		/// points are projected through PointG with y and z negated and the current view rotations
		/// applied.
		/// </summary>
		static void DrawGdiJointLoadComponent3d(Graphics g, Pen pen, Font drawFont, Brush drawBrush,
			int jn, double ux, double uy, double uz, double value, double powerScale3D, bool showValue)
		{
			if (Math.Abs(value) < 1e-12)
				return;
			double x = StructuralModelAnalysisBridge.GetX(jn);
			double y = StructuralModelAnalysisBridge.GetY(jn);
			double z = StructuralModelAnalysisBridge.GetZ(jn);
			float txq1 = StructuralModelAnalysisBridge.GetDisplay3dX(jn);
			float tyq1 = StructuralModelAnalysisBridge.GetDisplay3dY(jn);
			double len = powerScale3D * value;
			double tx = x - ux * len;
			double ty = y - uy * len;
			double tz = z - uz * len;
			PointG Pt = new PointG(tx, -ty, -tz);
			Pt.RotateX = Myglobals.tXValue;
			Pt.RotateY = Myglobals.tYValue;
			Pt.RotateZ = Myglobals.tZValue;
			// DrawPoint leaves its result in Myglobals.TheX3d and TheY3d, so these must be read
			// before the next projection overwrites them.
			Pt.DrawPoint();
			float xGrr = Myglobals.TheX3d;
			float yGrr = Myglobals.TheY3d;
			g.DrawLine(pen, txq1, tyq1, xGrr, yGrr);
			if (showValue)
				g.DrawString(Math.Round(value / 1000.0, 3).ToString(), drawFont, drawBrush, xGrr - 10, yGrr - 20);
			double hux, huy, huz;
			if (Math.Abs(ux) < 0.9)
			{
				hux = 0.0; huy = -uz; huz = uy;
			}
			else
			{
				hux = -uz; huy = 0.0; huz = ux;
			}
			double hl = Math.Sqrt(hux * hux + huy * huy + huz * huz);
			if (hl < 1e-12)
			{
				hux = 0.0; huy = 1.0; huz = 0.0; hl = 1.0;
			}
			hux /= hl; huy /= hl; huz /= hl;
			// The barb base sits 0.2 model units from the joint, on the same side as the tail
			// because it uses the value's sign. The barbs spread ±0.2 along the perpendicular, so
			// they scale with the view rather than with the load.
			double sgn = value >= 0 ? 1.0 : -1.0;
			double ss = 0.2 * sgn;
			double bx = x - ux * ss, by = y - uy * ss, bz = z - uz * ss;
			for (int side = -1; side <= 1; side += 2)
			{
				double px = bx + hux * 0.2 * side, py = by + huy * 0.2 * side, pz = bz + huz * 0.2 * side;
				Pt = new PointG(px, -py, -pz);
				Pt.RotateX = Myglobals.tXValue;
				Pt.RotateY = Myglobals.tYValue;
				Pt.RotateZ = Myglobals.tZValue;
				Pt.DrawPoint();
				g.DrawLine(pen, txq1, tyq1, Myglobals.TheX3d, Myglobals.TheY3d);
			}
		}

		/// <summary>
		/// Expands the key points of a distributed load into evenly spaced stations, using arrays
		/// indexed from 1 with slot 0 unused. With three or more keys, keys 2 and 3 bound the load;
		/// otherwise the first and last keys do. At least one key is required.
		/// </summary>
		static void BuildDistributedLoadArrowStations(double[] keyDist1Based, double[] keyVal1Based, int keyCount,
			double memberLengthM, out double[] dist1Based, out double[] val1Based, out int stationCount)
		{
			double dA = keyCount >= 3 ? keyDist1Based[2] : keyDist1Based[1];
			double dB = keyCount >= 3 ? keyDist1Based[3] : keyDist1Based[keyCount];
			double vA = keyCount >= 3 ? keyVal1Based[2] : keyVal1Based[1];
			double vB = keyCount >= 3 ? keyVal1Based[3] : keyVal1Based[keyCount];
			// The ends are swapped so that dA is the lower distance, and each value moves with its
			// distance.
			if (dB < dA)
			{
				double t = dA; dA = dB; dB = t;
				t = vA; vA = vB; vB = t;
			}
			// The distances are clamped to the range 0 to 1, so they are treated as fractions of
			// the member length.
			if (dA < 0)
				dA = 0;
			if (dB > 1)
				dB = 1;
			// A zero-width load produces two stations at the same distance that keep both end
			// values.
			if (dB - dA < 1e-9)
			{
				stationCount = 2;
				dist1Based = new double[3];
				val1Based = new double[3];
				dist1Based[1] = dist1Based[2] = dA;
				val1Based[1] = vA;
				val1Based[2] = vB;
				return;
			}
			// The physical span is at least one arrow spacing, so short loads still get at least
			// two stations. For example, with dA = 0.25, dB = 0.75 and a length of 8, the span is
			// 4.
			double loadSpanLengthM = Math.Max((dB - dA) * Math.Max(memberLengthM, 0.0), DistributedLoadArrowSpacingM);
			stationCount = CountDistributedLoadArrowStations(loadSpanLengthM);
			dist1Based = new double[stationCount + 1];
			val1Based = new double[stationCount + 1];
			for (int i = 1; i <= stationCount; i++)
			{
				// Stations are spaced evenly from dA to dB with linearly varying values. For
				// example, three stations over 0.25 to 0.75 sit at 0.25, 0.5 and 0.75, and the
				// middle one takes the average of vA and vB.
				double u = (i - 1d) / (stationCount - 1d);
				dist1Based[i] = dA + u * (dB - dA);
				val1Based[i] = vA + u * (vB - vA);
			}
		}
	}
}
