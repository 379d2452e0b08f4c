/*
 * Renders the joint layer of the 2D plan view onto the plan image with GDI+. It first draws red X
 * markers for the JointPlan points and, on the selected story only, for the JointSEC points. It
 * then walks every model joint through StructuralModelAnalysisBridge, keeping joints whose visible
 * flag is 0 and whose Z is within tollerance of the selected story level. For each kept joint it
 * draws the glyphs the global display flags allow: labels, mass arrows, spring names and zigzags,
 * selection or plain markers, support crosses and load components. The same pass sums screen
 * positions per diaphragm, and a final section turns those sums into a red hub with dashed lines
 * to each member joint.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
	internal partial class DROWcls
	{
		/// <summary>Draws joints, supports, spring symbols, mass indicators, loads, diaphragm hooks.</summary>
		public void DrawJoint2d()
		{
			// Every glyph in this method goes onto this single Graphics, built over the image from
			// ViewRenderTargets.PlanBaseOr for the main form; later glyphs paint over earlier ones
			// at the same spot.
			Graphics plan = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr((MainForm)(object)F).Image);
			Pen pen1 = new Pen(Color.Blue, 1f);
			Pen spriftGreenPen = new Pen(Color.Green, 2);
			Pen brownPen2dDepan = new Pen(Color.Brown, 2);
			Pen rplPen = new Pen(Color.Red, 1f);
			Pen blackPen = new Pen(Color.Black, 1f);
			// Label size comes from Myglobals.TheFontSize in pixels, and the -15 offsets used for
			// labels below are also pixels.
			Font labelFont = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
			SolidBrush blackBrush = new SolidBrush(Color.Black);
			// Only affects DrawString calls; lines keep the Graphics' existing smoothing.
			plan.TextRenderingHint = TextRenderingHint.AntiAlias;
			float xStart = 0f;
			float yStart = 0f;
			float xEnd = 0f;
			float yEnd = 0f;
			// Pixel length of each zigzag segment; a spring symbol spans 5 steps, so 25 px from
			// the joint.
			float springStep = 5f;
			// Diaphragm arrays are sized Number + 1 so diaphragm indices 1..Number index them
			// directly; slot 0 is never filled because only indices > 0 are accumulated.
			float[] sumXDia = new float[Diaphragms.Number + 1];
			float[] sumYDia = new float[Diaphragms.Number + 1];
			int[] countDia = new int[Diaphragms.Number + 1];
			// Read once so the accumulation in the joint loop and the diaphragm drawing at the end
			// see the same setting.
			int showDiaphragms = Myglobals.ShowDiapram;

			// JointPlan points are drawn on every story, as an 8 by 8 px red X centred on each
			// point, without any level check.
			if (Myglobals.DrawJointPlan == 1)
			{
				for (int i = 1; i <= JointPlan.Number; i++)
				{
					xStart = JointPlan.X2d[i] - 4;
					yStart = JointPlan.Y2d[i] - 4;
					xEnd = JointPlan.X2d[i] + 4;
					yEnd = JointPlan.Y2d[i] + 4;
					plan.DrawLine(rplPen, xStart, yStart, xEnd, yEnd);
					xStart = JointPlan.X2d[i] + 4;
					yStart = JointPlan.Y2d[i] - 4;
					xEnd = JointPlan.X2d[i] - 4;
					yEnd = JointPlan.Y2d[i] + 4;
					plan.DrawLine(rplPen, xStart, yStart, xEnd, yEnd);
				}
			}

			if (JointSEC.Show == 1)
			{
				// The pen is replaced with a 2 px red pen, so section joints draw thicker than the
				// JointPlan markers above.
				rplPen = new Pen(Color.Red, 2f);
				for (int i = 1; i <= JointSEC.Number; i++)
				{
					// Only section joints whose real Z lies within tollerance of the selected
					// story's level get a marker.
					if (Math.Abs(JointSEC.ZReal[i] - levelValue[Myglobals.SelectedStory]) <= tollerance)
					{
						xStart = JointSEC.X2d[i] - 4;
						yStart = JointSEC.Y2d[i] - 4;
						xEnd = JointSEC.X2d[i] + 4;
						yEnd = JointSEC.Y2d[i] + 4;
						plan.DrawLine(rplPen, xStart, yStart, xEnd, yEnd);
						xStart = JointSEC.X2d[i] + 4;
						yStart = JointSEC.Y2d[i] - 4;
						xEnd = JointSEC.X2d[i] - 4;
						yEnd = JointSEC.Y2d[i] + 4;
						plan.DrawLine(rplPen, xStart, yStart, xEnd, yEnd);
					}
				}
			}

			for (int jointIndex = 1; jointIndex <= StructuralModelAnalysisBridge.GetJointCount(); jointIndex++)
			{
				// Only joints whose visible flag is exactly 0 are drawn; any other value skips the
				// joint for every glyph below.
				if (StructuralModelAnalysisBridge.GetVisible(jointIndex) != 0)
				{
					continue;
				}

				// Story filter. With a level of 300 and tollerance 0.01, a joint at Z = 300.005 is
				// drawn and one at Z = 300.02 is not.
				if (Math.Abs(StructuralModelAnalysisBridge.GetZ(jointIndex) - levelValue[Myglobals.SelectedStory]) <= tollerance)
				{
					// The & evaluates both sides, so GetDiaphragmIndex is called even when
					// diaphragms are hidden. Sums are only collected when they will be drawn.
					if (StructuralModelAnalysisBridge.GetDiaphragmIndex(jointIndex) > 0 & showDiaphragms == 1)
					{
						int jointDiaphragm = StructuralModelAnalysisBridge.GetDiaphragmIndex(jointIndex);
						sumXDia[jointDiaphragm] += StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
						sumYDia[jointDiaphragm] += StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
						countDia[jointDiaphragm]++;
					}
					// When DrawDiagram is 2, joints with a support glyph get a blue index label.
					// Otherwise all joints get a black label if UniqueNamesJshow is 1. Both labels
					// sit 15 px up and left of the joint.
					if (Myglobals.DrawDiagram == 2 && GlRestraints.JointHasSupportGlyph(jointIndex))
					{
						xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
						yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
						plan.DrawString(jointIndex.ToString(), labelFont, Brushes.Blue, xStart - 15f, yStart - 15f);
					}
					else if (Joint.UniqueNamesJshow == 1)
					{
						xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
						yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
						plan.DrawString(jointIndex.ToString(), labelFont, blackBrush, xStart - 15f, yStart - 15f);
					}

					#region Draw Mass
					// Each nonzero mass component gets a 24 px arrow, labelled with its value at
					// the arrow tip. Component 1 points right and component 3 points left.
					// Component 2 points up, since screen Y grows downward, and component 4 points
					// down.
					if (Joint.ShowMass == 1)
					{
						if (StructuralModelAnalysisBridge.GetMassNode(jointIndex, 1) != 0d)
						{
							xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
							yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
							xEnd = xStart + 24f;
							yEnd = yStart;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xStart = xEnd;
							yStart = yEnd;
							// Two-stroke arrowhead: both strokes run from the tip back 8 px, one 4
							// px above and one 4 px below.
							xEnd = xStart - 8f;
							yEnd = yStart - 4f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xEnd = xStart - 8f;
							yEnd = yStart + 4f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							plan.DrawString(StructuralModelAnalysisBridge.GetMassNode(jointIndex, 1).ToString(), labelFont, blackBrush, xStart, yStart - 15f);
						}

						if (StructuralModelAnalysisBridge.GetMassNode(jointIndex, 3) != 0d)
						{
							xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
							yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
							xEnd = xStart - 24f;
							yEnd = yStart;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xStart = xEnd;
							yStart = yEnd;
							// Component 3 uses a four-stroke fan at offsets -4, -2, +4 and +2 px,
							// so it reads differently from component 1's two-stroke head.
							xEnd = xStart + 8f;
							yEnd = yStart - 4f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xEnd = xStart + 8f;
							yEnd = yStart - 2f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xEnd = xStart + 8f;
							yEnd = yStart + 4f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xEnd = xStart + 8f;
							yEnd = yStart + 2f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							plan.DrawString(StructuralModelAnalysisBridge.GetMassNode(jointIndex, 3).ToString(), labelFont, blackBrush, xStart, yStart - 15f);
						}

						if (StructuralModelAnalysisBridge.GetMassNode(jointIndex, 2) != 0d)
						{
							xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
							yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
							xEnd = xStart;
							yEnd = yStart - 24f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xStart = xEnd;
							yStart = yEnd;
							// Component 2 gets a two-stroke head like component 1, opening
							// downward from the upper tip.
							xEnd = xStart - 4f;
							yEnd = yStart + 8f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xEnd = xStart + 4f;
							yEnd = yStart + 8f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							plan.DrawString(StructuralModelAnalysisBridge.GetMassNode(jointIndex, 2).ToString(), labelFont, blackBrush, xStart, yStart - 15f);
						}

						if (StructuralModelAnalysisBridge.GetMassNode(jointIndex, 4) != 0d)
						{
							xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
							yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
							xEnd = xStart;
							yEnd = yStart + 24f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xStart = xEnd;
							yStart = yEnd;
							// Component 4 mirrors component 3's four-stroke fan, with vertical
							// offsets of -4, -2, +4 and +2 px pointing back up the shaft.
							xEnd = xStart - 4f;
							yEnd = yStart - 8f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xEnd = xStart - 2f;
							yEnd = yStart - 8f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xEnd = xStart + 4f;
							yEnd = yStart - 8f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							xEnd = xStart + 2f;
							yEnd = yStart - 8f;
							plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							plan.DrawString(StructuralModelAnalysisBridge.GetMassNode(jointIndex, 4).ToString(), labelFont, blackBrush, xStart, yStart - 15f);
						}
					}
					#endregion

					#region Draw Spring
					// Prints only the spring's name beside the joint; the zigzag symbols are drawn
					// by the separate block below under their own flag.
					if (Joint.ShowSpring == 1)
					{
						if (StructuralModelAnalysisBridge.GetSpringIndex(jointIndex) != 0)
						{
							var springIndex = StructuralModelAnalysisBridge.GetSpringIndex(jointIndex);
							// The spring is looked up by the joint's nonzero spring index, and its
							// six stiffness terms are read into locals.
							var springObj = SpringStoreAccess.EnsurePointSpring(springIndex);
							var springName = springObj.Name; double translationX = springObj.TranslationX; double translationY = springObj.TranslationY; double translationZ = springObj.TranslationZ; double rotationX = springObj.RotationX; double rotationY = springObj.RotationY; double rotationZ = springObj.RotationZ;

							xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
							yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
							plan.DrawString(springName, labelFont, blackBrush, xStart, yStart - 15f);
						}
					}
					#endregion

					#region Draw Jointsupports-Restraints-Springs
					// Spring symbols are suppressed whenever DrawDiagram is 2, even if
					// DrawRestrainsandSprings is on.
					if (Joint.DrawRestrainsandSprings == 1 && !(Myglobals.DrawDiagram == 2))
					{
						if (StructuralModelAnalysisBridge.GetSpringIndex(jointIndex) != 0)
						{
							var springIndex = StructuralModelAnalysisBridge.GetSpringIndex(jointIndex);
							var springObj = SpringStoreAccess.EnsurePointSpring(springIndex);
							double translationX = springObj.TranslationX; double translationY = springObj.TranslationY; double translationZ = springObj.TranslationZ; double rotationX = springObj.RotationX; double rotationY = springObj.RotationY; double rotationZ = springObj.RotationZ;

							xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
							yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);

							// Each of the four checks below draws its own symbol independently, so
							// a spring with several nonzero terms shows several symbols around the
							// joint.
							if (translationX != 0)
							{
								xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
								yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
								// translationX zigzag runs left. From joint (x0, y0) the path goes
								// to (x0-5, y0), (x0-10, y0-5), (x0-15, y0+5), (x0-20, y0) and
								// (x0-25, y0).
								xEnd = xStart - springStep;
								yEnd = yStart;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart - springStep;
								yEnd = yStart - springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart - springStep;
								yEnd = yStart + 2f * springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart - springStep;
								yEnd = yStart - springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart - springStep;
								yEnd = yStart;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								// End bar: a 10 px vertical stroke centred on the path's end, from
								// (x0-25, y0-5) to (x0-25, y0+5).
								yStart = yEnd - springStep;
								xEnd = xStart;
								yEnd = yEnd + springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							}
							if (rotationX != 0)
							{
								xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
								yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
								// rotationX uses the same zigzag mirrored to the right of the
								// joint, ending in a vertical bar at x0+25.
								xEnd = xStart + springStep;
								yEnd = yStart;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart + springStep;
								yEnd = yStart - springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart + springStep;
								yEnd = yStart + 2f * springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart + springStep;
								yEnd = yStart - springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart + springStep;
								yEnd = yStart;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd - springStep;
								xEnd = xStart;
								yEnd = yEnd + springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							}
							// translationY zigzag runs downward. From (x0, y0) the path goes to
							// (x0, y0+5), (x0-5, y0+10), (x0+5, y0+15), (x0, y0+20) and (x0,
							// y0+25).
							if (translationY != 0)
							{
								xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
								yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
								xEnd = xStart;
								yEnd = yStart + springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart - springStep;
								yEnd = yStart + springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart + 2f * springStep;
								yEnd = yStart + springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart - springStep;
								yEnd = yStart + springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart;
								yEnd = yStart + springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								// Horizontal end bar centred on the path's end, from (x0-5, y0+25)
								// to (x0+5, y0+25).
								xStart = xEnd - springStep;
								yStart = yEnd;
								xEnd = xEnd + springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							}
							if (rotationY != 0)
							{
								// rotationY mirrors the translationY symbol upward, ending with
								// its horizontal bar at y0-25.
								xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
								yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
								xEnd = xStart;
								yEnd = yStart - springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart - springStep;
								yEnd = yStart - springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart + 2f * springStep;
								yEnd = yStart - springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart - springStep;
								yEnd = yStart - springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd;
								yStart = yEnd;
								xEnd = xStart;
								yEnd = yStart - springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
								xStart = xEnd - springStep;
								yStart = yEnd;
								xEnd = xEnd + springStep;
								plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
							}
						}
					}
					#endregion

					#region Draw joints selected
					// A selected-flag value of 1 gives a green 2 px X with 5 px arms. In diagram
					// mode 3 selection is not highlighted and the joint falls through to the plain
					// marker.
					if (StructuralModelAnalysisBridge.GetSelected(jointIndex) == 1 && !(Myglobals.DrawDiagram == 3))
					{
						Pen penGreen = spriftGreenPen;
						xStart = (float) StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex) - 5;
						yStart = (float) StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex) - 5;
						xEnd = (float) StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex) + 5;
						yEnd = (float) StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex) + 5;
						plan.DrawLine(penGreen, xStart, yStart, xEnd, yEnd);
						xStart = (float) StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex) + 5;
						yStart = (float) StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex) - 5;
						xEnd = (float) StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex) - 5;
						yEnd = (float) StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex) + 5;
						plan.DrawLine(penGreen, xStart, yStart, xEnd, yEnd);
					}
					else if ((StructuralModelAnalysisBridge.GetSelected(jointIndex) != 1 || Myglobals.DrawDiagram == 3) & (Myglobals.ShowJoints == 1))
					{
						xStart = (float) StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex) - 4;
						yStart = (float) StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex) - 4;
						xEnd = (float) StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex) + 4;
						yEnd = (float) StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex) + 4;
						plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
						xStart = (float) StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex) + 4;
						yStart = (float) StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex) - 4;
						xEnd = (float) StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex) - 4;
						yEnd = (float) StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex) + 4;
						plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
					}
					// A selected-flag value of 5 gets a red 6 px square with a black outline,
					// drawn on top of any X already at that joint.
					if (StructuralModelAnalysisBridge.GetSelected(jointIndex) == 5 && !(Myglobals.DrawDiagram == 3))
					{
						xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
						yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
						Color color = Color.FromName("Red");
						Brush brush = new SolidBrush(color);
						Pen pen = new Pen(Color.Black, 1f);
						int markerSize = 6;
						// markerSize / 2 is integer division, giving 3, so the 6 px square is centred
						// on the joint.
						plan.FillRectangle(brush, xStart - markerSize / 2, yStart - markerSize / 2, markerSize, markerSize);
						plan.DrawRectangle(pen, xStart - markerSize / 2, yStart - markerSize / 2, markerSize, markerSize);
					}
					#endregion

					#region Draw Fixed Joints
					// A joint with any of its six fixity flags nonzero gets a 12 px black plus
					// sign, except in diagram mode 2, where the support glyph label above is used
					// instead.
					if (Myglobals.DrawDiagram != 2 && (StructuralModelAnalysisBridge.GetFixX(jointIndex) != 0 || StructuralModelAnalysisBridge.GetFixY(jointIndex) != 0 || StructuralModelAnalysisBridge.GetFixZ(jointIndex) != 0 || StructuralModelAnalysisBridge.GetFixRx(jointIndex) != 0 || StructuralModelAnalysisBridge.GetFixRy(jointIndex) != 0 || StructuralModelAnalysisBridge.GetFixRz(jointIndex) != 0))
					{
						xStart = (float) StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex) - 6;
						yStart = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
						xEnd = (float) StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex) + 6;
						yEnd = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
						plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
						xStart = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
						yStart = (float) StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex) - 6;
						xEnd = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
						yEnd = (float) StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex) + 6;
						plan.DrawLine(blackPen, xStart, yStart, xEnd, yEnd);
					}
					#endregion

					#region Draw Joint Forces
					// Loads are drawn only when ShowPower is 1, TahreekMaskat2d is exactly zero,
					// and DrawDiagram is not 3.
					if (Joint.ShowPower == 1 & Myglobals.TahreekMaskat2d == 0d & !(Myglobals.DrawDiagram == 3))
					{
						pen1 = new Pen(Color.DarkCyan, 1f);
						// Every component is read for the one load pattern chosen in
						// Myglobals.SelectedLoadPatterntoShow.
						int loadPattern = Myglobals.SelectedLoadPatterntoShow;
						double jointX = StructuralModelAnalysisBridge.GetX(jointIndex);
						double jointY = StructuralModelAnalysisBridge.GetY(jointIndex);
						double jointZ = StructuralModelAnalysisBridge.GetZ(jointIndex);
						float xScreen = StructuralModelAnalysisBridge.GetDisplay2dX(jointIndex);
						float yScreen = StructuralModelAnalysisBridge.GetDisplay2dY(jointIndex);
						double xAxisX;
						double xAxisY;
						double xAxisZ;
						double yAxisX;
						double yAxisY;
						double yAxisZ;
						double zAxisX;
						double zAxisY;
						double zAxisZ;
						// The three drawing axes are resolved per joint and pattern, so loads
						// given in a local system are drawn along that system's axes.
						ResolveJointLoadDrawAxes(jointIndex, loadPattern, out xAxisX, out xAxisY, out xAxisZ, out yAxisX, out yAxisY, out yAxisZ, out zAxisX, out zAxisY, out zAxisZ);
						// A coordinate-system value of 1 switches the labels from "G" to "L"
						// prefixes; the drawing axes come from ResolveJointLoadDrawAxes either
						// way.
						bool isLocal = StructuralModelAnalysisBridge.GetLoadCoordinateSystem(jointIndex, loadPattern) == 1;

						// Six calls share the joint's screen point, model position, scale
						// PowerScale2d and pen. Each moment reuses the axis of the force on the
						// same axis, e.g. "M GXX" uses the X axis like "P GX".
						DrawGdiJointLoadComponentPlan(plan, pen1, labelFont, blackBrush, xScreen, yScreen, jointX, jointY, jointZ, xAxisX, xAxisY, xAxisZ, StructuralModelAnalysisBridge.GetPowerX(jointIndex, loadPattern), PowerScale2d, isLocal ? "P LX" : "P GX");
						DrawGdiJointLoadComponentPlan(plan, pen1, labelFont, blackBrush, xScreen, yScreen, jointX, jointY, jointZ, yAxisX, yAxisY, yAxisZ, StructuralModelAnalysisBridge.GetPowerY(jointIndex, loadPattern), PowerScale2d, isLocal ? "P LY" : "P GY");
						DrawGdiJointLoadComponentPlan(plan, pen1, labelFont, blackBrush, xScreen, yScreen, jointX, jointY, jointZ, zAxisX, zAxisY, zAxisZ, StructuralModelAnalysisBridge.GetPowerZ(jointIndex, loadPattern), PowerScale2d, isLocal ? "P LZ" : "P GZ");
						DrawGdiJointLoadComponentPlan(plan, pen1, labelFont, blackBrush, xScreen, yScreen, jointX, jointY, jointZ, xAxisX, xAxisY, xAxisZ, StructuralModelAnalysisBridge.GetMomentXx(jointIndex, loadPattern), PowerScale2d, isLocal ? "M LXX" : "M GXX");
						DrawGdiJointLoadComponentPlan(plan, pen1, labelFont, blackBrush, xScreen, yScreen, jointX, jointY, jointZ, yAxisX, yAxisY, yAxisZ, StructuralModelAnalysisBridge.GetMomentYy(jointIndex, loadPattern), PowerScale2d, isLocal ? "M LYY" : "M GYY");
						DrawGdiJointLoadComponentPlan(plan, pen1, labelFont, blackBrush, xScreen, yScreen, jointX, jointY, jointZ, zAxisX, zAxisY, zAxisZ, StructuralModelAnalysisBridge.GetMomentZz(jointIndex, loadPattern), PowerScale2d, isLocal ? "M LZZ" : "M GZZ");
					}
					#endregion
				}
			}

			#region Draw Diaphragms
			// Diaphragms are drawn only when their sums were collected (showDiaphragms is 1), no
			// TahreekMaskat2d offset is active and DrawDiagram is not 3.
			if (showDiaphragms == 1 & Myglobals.TahreekMaskat2d == 0d & !(Myglobals.DrawDiagram == 3))
			{
				// Gray dash pattern of 5 px on and 3 px off for the hook lines.
				float[] dashPattern = new float[4] { 5f, 3f, 5f, 3f };
				pen1 = new Pen(Color.Gray, 1f);
				pen1.DashPattern = dashPattern;
				SolidBrush diaphragmHub = new SolidBrush(Color.Red);

				for (int diaphragmNo = 1; diaphragmNo <= Diaphragms.Number; diaphragmNo++)
				{
					// Diaphragms with no joint on this story keep a count of 0; they are skipped
					// here and in the name/hub loop, which avoids dividing by zero.
					if (countDia[diaphragmNo] > 0)
					{
						if (Myglobals.IfAnalysis == 1)
						{
							// After analysis the hub is placed at the diaphragm's own X, Y, Z
							// projected through AmsDraw, whose Xint and Yint hold the 2D result.
							AmsDraw.Get2DCoordinate(Diaphragms.X[diaphragmNo], Diaphragms.Y[diaphragmNo], Diaphragms.Z[diaphragmNo]);
							sumXDia[diaphragmNo] = AmsDraw.Xint;
							sumYDia[diaphragmNo] = AmsDraw.Yint;
						}
						else
						{
							// Otherwise the hub is the centroid of its visible joints on this
							// story. Joints at (10, 20), (30, 20) and (20, 50) give a hub at (20,
							// 30).
							sumXDia[diaphragmNo] /= countDia[diaphragmNo];
							sumYDia[diaphragmNo] /= countDia[diaphragmNo];
						}
					}
				}
				// This pass uses the same visible and story tests as the accumulation pass, so
				// every joint drawn here belongs to a diaphragm with a nonzero count and a
				// computed hub.
				for (int hookJoint = 1; hookJoint <= StructuralModelAnalysisBridge.GetJointCount(); hookJoint++)
				{
					if (StructuralModelAnalysisBridge.GetVisible(hookJoint) != 0)
					{
						continue;
					}
					if (Math.Abs(StructuralModelAnalysisBridge.GetZ(hookJoint) - levelValue[Myglobals.SelectedStory]) <= tollerance & StructuralModelAnalysisBridge.GetDiaphragmIndex(hookJoint) > 0)
					{
						int diaphragmIndex = StructuralModelAnalysisBridge.GetDiaphragmIndex(hookJoint);
						// A dashed line runs from each member joint to its diaphragm's hub.
						plan.DrawLine(pen1, StructuralModelAnalysisBridge.GetDisplay2dX(hookJoint), StructuralModelAnalysisBridge.GetDisplay2dY(hookJoint), sumXDia[diaphragmIndex], sumYDia[diaphragmIndex]);
					}
				}
				for (int i = 1; i <= Diaphragms.Number; i++)
				{
					if (countDia[i] > 0)
					{
						// Names go 5 px right of and 10 px above the hub. The 12 px red disc is
						// centred on the hub by subtracting 6 from each coordinate.
						plan.DrawString(Diaphragms.Name[i], labelFont, blackBrush, sumXDia[i] + 5f, sumYDia[i] - 10f);
						plan.FillEllipse(diaphragmHub, sumXDia[i] - 6f, sumYDia[i] - 6f, 12f, 12f);
					}
				}
			}
			#endregion

			// The Graphics is released only after every pass; any drawing added below this line
			// would need its own Graphics.
			plan.Dispose();
		}
	}
}
