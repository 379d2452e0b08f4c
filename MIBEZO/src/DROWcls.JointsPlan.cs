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
			// Every mark below is drawn into the plan base image, not onto the screen, so it stays
			// until that image is redrawn.
			Graphics plan = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr((MainForm)(object)F).Image);
			Pen pen1 = new Pen(Color.Blue, 1f);
			Pen spriftGreenPen = new Pen(Color.Green, 2);
			Pen brownPen2dDepan = new Pen(Color.Brown, 2);
			Pen rplPen = new Pen(Color.Red, 1f);
			Pen pen5 = new Pen(Color.Black, 1f);
			Font font1 = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
			SolidBrush solidBrush1 = new SolidBrush(Color.Black);
			// Anti-aliasing affects only the joint, spring, mass and diaphragm labels drawn with
			// DrawString.
			plan.TextRenderingHint = TextRenderingHint.AntiAlias;
			float num1 = 0f;
			float num2 = 0f;
			float num3 = 0f;
			float num4 = 0f;
			// Step size for the spring zigzags, which are five steps long and end in a bar two
			// steps tall.
			float num5 = 5f;
			// Diaphragm and joint indices start at 1, so slot 0 stays unused and every diaphragm
			// index read below must not exceed Diaphragms.Number.
			float[] sumXDia = new float[Diaphragms.Number + 1];
			float[] sumYDia = new float[Diaphragms.Number + 1];
			int[] countDia = new int[Diaphragms.Number + 1];
			// Read once so that collecting joint positions and drawing the diaphragm hooks are
			// switched on or off together.
			int num7 = Myglobals.ShowDiapram;

			if (Myglobals.DrawJointPlan == 1)
			{
				// Red crosses 8 px across, centred on each plan joint, with indices running from 1
				// to Number.
				for (int i = 1; i <= JointPlan.Number; i++)
				{
					num1 = JointPlan.X2d[i] - 4;
					num2 = JointPlan.Y2d[i] - 4;
					num3 = JointPlan.X2d[i] + 4;
					num4 = JointPlan.Y2d[i] + 4;
					plan.DrawLine(rplPen, num1, num2, num3, num4);
					num1 = JointPlan.X2d[i] + 4;
					num2 = JointPlan.Y2d[i] - 4;
					num3 = JointPlan.X2d[i] - 4;
					num4 = JointPlan.Y2d[i] + 4;
					plan.DrawLine(rplPen, num1, num2, num3, num4);
				}
			}

			if (JointSEC.Show == 1)
			{
				// The thicker 2 px pen set the selected-section joints apart from the 1 px
				// plan-joint crosses drawn above.
				rplPen = new Pen(Color.Red, 2f);
				for (int i = 1; i <= JointSEC.Number; i++)
				{
					// Elevations are compared within a tolerance, so joints only slightly off the
					// storey level still count as on it.
					if (Math.Abs(JointSEC.ZReal[i] - levelValue[Myglobals.SelectedStory]) <= tollerance)
					{
						num1 = JointSEC.X2d[i] - 4;
						num2 = JointSEC.Y2d[i] - 4;
						num3 = JointSEC.X2d[i] + 4;
						num4 = JointSEC.Y2d[i] + 4;
						plan.DrawLine(rplPen, num1, num2, num3, num4);
						num1 = JointSEC.X2d[i] + 4;
						num2 = JointSEC.Y2d[i] - 4;
						num3 = JointSEC.X2d[i] - 4;
						num4 = JointSEC.Y2d[i] + 4;
						plan.DrawLine(rplPen, num1, num2, num3, num4);
					}
				}
			}

			for (int num10 = 1; num10 <= StructuralModelAnalysisBridge.GetJointCount(); num10++)
			{
				// Joints whose visible flag is nonzero are skipped here and in the hook loop
				// below, so both loops see the same set of joints.
				if (StructuralModelAnalysisBridge.GetVisible(num10) != 0)
				{
					continue;
				}

				if (Math.Abs(StructuralModelAnalysisBridge.GetZ(num10) - levelValue[Myglobals.SelectedStory]) <= tollerance)
				{
					// These sums become the diaphragm centres further down when no analysis has
					// been run.
					if (StructuralModelAnalysisBridge.GetDiaphragmIndex(num10) > 0 & num7 == 1)
					{
						int num11 = StructuralModelAnalysisBridge.GetDiaphragmIndex(num10);
						sumXDia[num11] += StructuralModelAnalysisBridge.GetDisplay2dX(num10);
						sumYDia[num11] += StructuralModelAnalysisBridge.GetDisplay2dY(num10);
						countDia[num11]++;
					}
					// With diagram mode 2, joints that have a support glyph get a blue number even
					// when joint names are hidden.
					if (Myglobals.DrawDiagram == 2 && GlRestraints.JointHasSupportGlyph(num10))
					{
						num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
						num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
						// The label sits 15 px up and left of the joint so it does not cover the
						// marker.
						plan.DrawString(num10.ToString(), font1, Brushes.Blue, num1 - 15f, num2 - 15f);
					}
					else if (Joint.UniqueNamesJshow == 1)
					{
						num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
						num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
						plan.DrawString(num10.ToString(), font1, solidBrush1, num1 - 15f, num2 - 15f);
					}

					#region Draw Mass
					if (Joint.ShowMass == 1)
					{
						if (StructuralModelAnalysisBridge.GetMassNode(num10, 1) != 0d)
						{
							num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
							num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
							// Arrow of 24 px to the right with barbs back to (x+16, y±4). The
							// value is printed 15 px above the tip.
							num3 = num1 + 24f;
							num4 = num2;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num1 = num3;
							num2 = num4;
							num3 = num1 - 8f;
							num4 = num2 - 4f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num3 = num1 - 8f;
							num4 = num2 + 4f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							plan.DrawString(StructuralModelAnalysisBridge.GetMassNode(num10, 1).ToString(), font1, solidBrush1, num1, num2 - 15f);
						}

						// Component 3 points left, and its head has four barbs so it differs from
						// the component 1 arrow.
						if (StructuralModelAnalysisBridge.GetMassNode(num10, 3) != 0d)
						{
							num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
							num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
							num3 = num1 - 24f;
							num4 = num2;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num1 = num3;
							num2 = num4;
							num3 = num1 + 8f;
							num4 = num2 - 4f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num3 = num1 + 8f;
							num4 = num2 - 2f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num3 = num1 + 8f;
							num4 = num2 + 4f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num3 = num1 + 8f;
							num4 = num2 + 2f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							plan.DrawString(StructuralModelAnalysisBridge.GetMassNode(num10, 3).ToString(), font1, solidBrush1, num1, num2 - 15f);
						}

						if (StructuralModelAnalysisBridge.GetMassNode(num10, 2) != 0d)
						{
							num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
							num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
							num3 = num1;
							num4 = num2 - 24f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num1 = num3;
							num2 = num4;
							num3 = num1 - 4f;
							num4 = num2 + 8f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num3 = num1 + 4f;
							num4 = num2 + 8f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							plan.DrawString(StructuralModelAnalysisBridge.GetMassNode(num10, 2).ToString(), font1, solidBrush1, num1, num2 - 15f);
						}

						// Component 4 points down with a four-barb head, so it differs from the
						// upward arrow.
						if (StructuralModelAnalysisBridge.GetMassNode(num10, 4) != 0d)
						{
							num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
							num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
							num3 = num1;
							num4 = num2 + 24f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num1 = num3;
							num2 = num4;
							num3 = num1 - 4f;
							num4 = num2 - 8f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num3 = num1 - 2f;
							num4 = num2 - 8f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num3 = num1 + 4f;
							num4 = num2 - 8f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							num3 = num1 + 2f;
							num4 = num2 - 8f;
							plan.DrawLine(pen5, num1, num2, num3, num4);
							plan.DrawString(StructuralModelAnalysisBridge.GetMassNode(num10, 4).ToString(), font1, solidBrush1, num1, num2 - 15f);
						}
					}
					#endregion

					#region Draw Spring
					if (Joint.ShowSpring == 1)
					{
						if (StructuralModelAnalysisBridge.GetSpringIndex(num10) != 0)
						{
							var springIndex = StructuralModelAnalysisBridge.GetSpringIndex(num10);
							var springObj = SpringStoreAccess.EnsurePointSpring(springIndex);
							var springName = springObj.Name; double num12 = springObj.TranslationX; double num13 = springObj.TranslationY; double num14 = springObj.TranslationZ; double num52 = springObj.RotationX; double num62 = springObj.RotationY; double num72 = springObj.RotationZ;

							num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
							num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
							plan.DrawString(springName, font1, solidBrush1, num1, num2 - 15f);
						}
					}
					#endregion

					#region Draw Jointsupports-Restraints-Springs
					// Spring symbols are left out in diagram mode 2. Only the X and Y translation
					// and rotation values get a symbol.
					if (Joint.DrawRestrainsandSprings == 1 && !(Myglobals.DrawDiagram == 2))
					{
						if (StructuralModelAnalysisBridge.GetSpringIndex(num10) != 0)
						{
							var springIndex = StructuralModelAnalysisBridge.GetSpringIndex(num10);
							var springObj = SpringStoreAccess.EnsurePointSpring(springIndex);
							double num12 = springObj.TranslationX; double num13 = springObj.TranslationY; double num14 = springObj.TranslationZ; double num52 = springObj.RotationX; double num62 = springObj.RotationY; double num72 = springObj.RotationZ;

							num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
							num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);

							// TranslationX zigzag runs left. With a step of 5 it passes x-5, x-10
							// (y-5), x-15 (y+5), x-20 and x-25, then ends in a bar from y-5 to y+5
							// at x-25.
							if (num12 != 0)
							{
								num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
								num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
								num3 = num1 - num5;
								num4 = num2;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 - num5;
								num4 = num2 - num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 - num5;
								num4 = num2 + 2f * num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 - num5;
								num4 = num2 - num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 - num5;
								num4 = num2;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4 - num5;
								num3 = num1;
								num4 = num4 + num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
							}
							// RotationX uses the same zigzag mirrored to the right of the joint.
							if (num52 != 0)
							{
								num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
								num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
								num3 = num1 + num5;
								num4 = num2;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 + num5;
								num4 = num2 - num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 + num5;
								num4 = num2 + 2f * num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 + num5;
								num4 = num2 - num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 + num5;
								num4 = num2;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4 - num5;
								num3 = num1;
								num4 = num4 + num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
							}
							// TranslationY zigzag runs downward and ends in a horizontal bar 10 px
							// wide.
							if (num13 != 0)
							{
								num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
								num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
								num3 = num1;
								num4 = num2 + num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 - num5;
								num4 = num2 + num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 + 2f * num5;
								num4 = num2 + num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 - num5;
								num4 = num2 + num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1;
								num4 = num2 + num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3 - num5;
								num2 = num4;
								num3 = num3 + num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
							}
							// RotationY is the TranslationY zigzag mirrored upward.
							if (num62 != 0)
							{
								num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
								num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
								num3 = num1;
								num4 = num2 - num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 - num5;
								num4 = num2 - num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 + 2f * num5;
								num4 = num2 - num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1 - num5;
								num4 = num2 - num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3;
								num2 = num4;
								num3 = num1;
								num4 = num2 - num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
								num1 = num3 - num5;
								num2 = num4;
								num3 = num3 + num5;
								plan.DrawLine(pen5, num1, num2, num3, num4);
							}
						}
					}
					#endregion

					#region Draw joints selected
					// A selected joint gets a green 2 px cross 10 px wide in place of the normal
					// marker. In diagram mode 3 the selection highlight is suppressed, and the
					// plain marker still depends on ShowJoints.
					if (StructuralModelAnalysisBridge.GetSelected(num10) == 1 && !(Myglobals.DrawDiagram == 3))
					{
						Pen penGreen = spriftGreenPen;
						num1 = (float) StructuralModelAnalysisBridge.GetDisplay2dX(num10) - 5;
						num2 = (float) StructuralModelAnalysisBridge.GetDisplay2dY(num10) - 5;
						num3 = (float) StructuralModelAnalysisBridge.GetDisplay2dX(num10) + 5;
						num4 = (float) StructuralModelAnalysisBridge.GetDisplay2dY(num10) + 5;
						plan.DrawLine(penGreen, num1, num2, num3, num4);
						num1 = (float) StructuralModelAnalysisBridge.GetDisplay2dX(num10) + 5;
						num2 = (float) StructuralModelAnalysisBridge.GetDisplay2dY(num10) - 5;
						num3 = (float) StructuralModelAnalysisBridge.GetDisplay2dX(num10) - 5;
						num4 = (float) StructuralModelAnalysisBridge.GetDisplay2dY(num10) + 5;
						plan.DrawLine(penGreen, num1, num2, num3, num4);
					}
					else if ((StructuralModelAnalysisBridge.GetSelected(num10) != 1 || Myglobals.DrawDiagram == 3) & (Myglobals.ShowJoints == 1))
					{
						num1 = (float) StructuralModelAnalysisBridge.GetDisplay2dX(num10) - 4;
						num2 = (float) StructuralModelAnalysisBridge.GetDisplay2dY(num10) - 4;
						num3 = (float) StructuralModelAnalysisBridge.GetDisplay2dX(num10) + 4;
						num4 = (float) StructuralModelAnalysisBridge.GetDisplay2dY(num10) + 4;
						plan.DrawLine(pen5, num1, num2, num3, num4);
						num1 = (float) StructuralModelAnalysisBridge.GetDisplay2dX(num10) + 4;
						num2 = (float) StructuralModelAnalysisBridge.GetDisplay2dY(num10) - 4;
						num3 = (float) StructuralModelAnalysisBridge.GetDisplay2dX(num10) - 4;
						num4 = (float) StructuralModelAnalysisBridge.GetDisplay2dY(num10) + 4;
						plan.DrawLine(pen5, num1, num2, num3, num4);
					}
					// This test is separate from the one above, so a joint whose selected value is
					// 5 gets the red square as well as the normal marker.
					if (StructuralModelAnalysisBridge.GetSelected(num10) == 5 && !(Myglobals.DrawDiagram == 3))
					{
						num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
						num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
						Color color = Color.FromName("Red");
						Brush brush = new SolidBrush(color);
						Pen pen = new Pen(Color.Black, 1f);
						int num20 = 6;
						// num20 / 2 is integer division, giving 3, so the 6 px square is centred
						// on the joint.
						plan.FillRectangle(brush, num1 - num20 / 2, num2 - num20 / 2, num20, num20);
						plan.DrawRectangle(pen, num1 - num20 / 2, num2 - num20 / 2, num20, num20);
					}
					#endregion

					#region Draw Fixed Joints
					// A nonzero value in any of the six fix flags gives a plus sign 12 px across.
					// In diagram mode 2 this is replaced by the blue support number drawn earlier.
					if (Myglobals.DrawDiagram != 2 && (StructuralModelAnalysisBridge.GetFixX(num10) != 0 || StructuralModelAnalysisBridge.GetFixY(num10) != 0 || StructuralModelAnalysisBridge.GetFixZ(num10) != 0 || StructuralModelAnalysisBridge.GetFixRx(num10) != 0 || StructuralModelAnalysisBridge.GetFixRy(num10) != 0 || StructuralModelAnalysisBridge.GetFixRz(num10) != 0))
					{
						num1 = (float) StructuralModelAnalysisBridge.GetDisplay2dX(num10) - 6;
						num2 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
						num3 = (float) StructuralModelAnalysisBridge.GetDisplay2dX(num10) + 6;
						num4 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
						plan.DrawLine(pen5, num1, num2, num3, num4);
						num1 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
						num2 = (float) StructuralModelAnalysisBridge.GetDisplay2dY(num10) - 6;
						num3 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
						num4 = (float) StructuralModelAnalysisBridge.GetDisplay2dY(num10) + 6;
						plan.DrawLine(pen5, num1, num2, num3, num4);
					}
					#endregion

					#region Draw Joint Forces
					// Loads are drawn only when TahreekMaskat2d is zero and the diagram mode is
					// not 3. They show the load pattern chosen for display.
					if (Joint.ShowPower == 1 & Myglobals.TahreekMaskat2d == 0d & !(Myglobals.DrawDiagram == 3))
					{
						pen1 = new Pen(Color.DarkCyan, 1f);
						int num21 = Myglobals.SelectedLoadPatterntoShow;
						double num22 = StructuralModelAnalysisBridge.GetX(num10);
						double num23 = StructuralModelAnalysisBridge.GetY(num10);
						double num20 = StructuralModelAnalysisBridge.GetZ(num10);
						float num19 = StructuralModelAnalysisBridge.GetDisplay2dX(num10);
						float num18 = StructuralModelAnalysisBridge.GetDisplay2dY(num10);
						double xAxisX;
						double xAxisY;
						double xAxisZ;
						double yAxisX;
						double yAxisY;
						double yAxisZ;
						double zAxisX;
						double zAxisY;
						double zAxisZ;
						// The axes depend on both the joint and the pattern. Moments reuse the
						// same axis vectors as the forces along the same direction.
						ResolveJointLoadDrawAxes(num10, num21, out xAxisX, out xAxisY, out xAxisZ, out yAxisX, out yAxisY, out yAxisZ, out zAxisX, out zAxisY, out zAxisZ);
						// A coordinate-system value of 1 switches the labels from global (G) to
						// local (L).
						bool isLocal = StructuralModelAnalysisBridge.GetLoadCoordinateSystem(num10, num21) == 1;

						DrawGdiJointLoadComponentPlan(plan, pen1, font1, solidBrush1, num19, num18, num22, num23, num20, xAxisX, xAxisY, xAxisZ, StructuralModelAnalysisBridge.GetPowerX(num10, num21), PowerScale2d, isLocal ? "P LX" : "P GX");
						DrawGdiJointLoadComponentPlan(plan, pen1, font1, solidBrush1, num19, num18, num22, num23, num20, yAxisX, yAxisY, yAxisZ, StructuralModelAnalysisBridge.GetPowerY(num10, num21), PowerScale2d, isLocal ? "P LY" : "P GY");
						DrawGdiJointLoadComponentPlan(plan, pen1, font1, solidBrush1, num19, num18, num22, num23, num20, zAxisX, zAxisY, zAxisZ, StructuralModelAnalysisBridge.GetPowerZ(num10, num21), PowerScale2d, isLocal ? "P LZ" : "P GZ");
						DrawGdiJointLoadComponentPlan(plan, pen1, font1, solidBrush1, num19, num18, num22, num23, num20, xAxisX, xAxisY, xAxisZ, StructuralModelAnalysisBridge.GetMomentXx(num10, num21), PowerScale2d, isLocal ? "M LXX" : "M GXX");
						DrawGdiJointLoadComponentPlan(plan, pen1, font1, solidBrush1, num19, num18, num22, num23, num20, yAxisX, yAxisY, yAxisZ, StructuralModelAnalysisBridge.GetMomentYy(num10, num21), PowerScale2d, isLocal ? "M LYY" : "M GYY");
						DrawGdiJointLoadComponentPlan(plan, pen1, font1, solidBrush1, num19, num18, num22, num23, num20, zAxisX, zAxisY, zAxisZ, StructuralModelAnalysisBridge.GetMomentZz(num10, num21), PowerScale2d, isLocal ? "M LZZ" : "M GZZ");
					}
					#endregion
				}
			}

			#region Draw Diaphragms
			// This runs after the joint loop because it needs the per-diaphragm sums and counts
			// gathered there.
			if (num7 == 1 & Myglobals.TahreekMaskat2d == 0d & !(Myglobals.DrawDiagram == 3))
			{
				float[] array2 = new float[4] { 5f, 3f, 5f, 3f };
				pen1 = new Pen(Color.Gray, 1f);
				pen1.DashPattern = array2;
				SolidBrush diaphragmHub = new SolidBrush(Color.Red);

				for (int num24 = 1; num24 <= Diaphragms.Number; num24++)
				{
					// Diaphragms with no joints on this storey are skipped, which also keeps the
					// average below from dividing by zero.
					if (countDia[num24] > 0)
					{
						// After analysis the centre is the diaphragm's own point projected to the
						// plan. Otherwise it is the mean screen position of its joints, so joints
						// at (100,200) and (140,260) give (120,230).
						if (Myglobals.IfAnalysis == 1)
						{
							AmsDraw.Get2DCoordinate(Diaphragms.X[num24], Diaphragms.Y[num24], Diaphragms.Z[num24]);
							sumXDia[num24] = AmsDraw.Xint;
							sumYDia[num24] = AmsDraw.Yint;
						}
						else
						{
							sumXDia[num24] /= countDia[num24];
							sumYDia[num24] /= countDia[num24];
						}
					}
				}
				for (int num25 = 1; num25 <= StructuralModelAnalysisBridge.GetJointCount(); num25++)
				{
					if (StructuralModelAnalysisBridge.GetVisible(num25) != 0)
					{
						continue;
					}
					// Uses the same visibility, level and index tests as the collecting loop, so
					// every hook ends at a centre that has been computed.
					if (Math.Abs(StructuralModelAnalysisBridge.GetZ(num25) - levelValue[Myglobals.SelectedStory]) <= tollerance & StructuralModelAnalysisBridge.GetDiaphragmIndex(num25) > 0)
					{
						int diaphragmIndex = StructuralModelAnalysisBridge.GetDiaphragmIndex(num25);
						plan.DrawLine(pen1, StructuralModelAnalysisBridge.GetDisplay2dX(num25), StructuralModelAnalysisBridge.GetDisplay2dY(num25), sumXDia[diaphragmIndex], sumYDia[diaphragmIndex]);
					}
				}
				// Names and red hubs are drawn after the dashed hooks so that they sit on top. The
				// hub is a disc 12 px wide centred on the diaphragm centre.
				for (int i = 1; i <= Diaphragms.Number; i++)
				{
					if (countDia[i] > 0)
					{
						plan.DrawString(Diaphragms.Name[i], font1, solidBrush1, sumXDia[i] + 5f, sumYDia[i] - 10f);
						plan.FillEllipse(diaphragmHub, sumXDia[i] - 6f, sumYDia[i] - 6f, 12f, 12f);
					}
				}
			}
			#endregion

			plan.Dispose();
		}
	}
}
