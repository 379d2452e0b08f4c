/*
 * Builds lumped joint masses from the mass-source settings, copies joint data into solver node
 * arrays, and sets end moment releases on beam groups. CalculateJointsMasses starts from each
 * joint's assigned masses, then adds half of every frame element's self mass and lever-rule shares
 * of its downward loads, then joint loads. It clamps negative values and writes the rounded masses
 * back through the bridge. JointsArrangeForSolution copies JointMass and JointMassindex into node
 * arrays ordered by JointOrder, so it reads whatever the mass pass left there. The release helpers
 * change model frames through the bridge, or analysis parts through the ReleaseMoment arrays.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using ETABSv1;

namespace MIBEZO
{
	internal partial class AnalysisModel
	{
		private void CalculateJointsMasses()
		{
			// The bridge must be ready before the joint count and node masses are read from it.
			MIBEZO.Core.Model.StructuralModelAnalysisBridge.EnsureAnalysisReady();
			int JointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); // Named Wrappers Are Used
			// A new array is made on every call, so masses never build up across repeated runs.
			// Row 0 is never written because joints are counted from 1.
			JointMass = new double[PreCheckMaxJoints, 6];
			int[] LoadPatterns;
			double[] ScaleFactor;
			int CountLoads;
			// CalculateJointsMasses
			if (MassSource.AdditionalMass == 1)
			{
				// Assigned joint masses are copied only when additional mass is switched on.
				// Lateral columns 0, 1, 3 and 4 and vertical columns 2 and 5 are each gated by
				// their own flag.
				for (int I = 1; I <= JointCount; I++)
				{
					if (MassSource.IncludeLateral == 1)
					{
						JointMass[I, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(I, 0);
						JointMass[I, 1] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(I, 1);
						JointMass[I, 3] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(I, 3);
						JointMass[I, 4] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(I, 4);
					}
					if (MassSource.IncludeVertical == 1)
					{
						JointMass[I, 2] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(I, 2);
						JointMass[I, 5] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(I, 5);
					}
					// JointMassindex marks a joint as carrying mass as soon as any of its six
					// components is nonzero.
					for (int J = 0; J <= 5; J++)
					{
						if (JointMass[I, J] != 0d)
						{
							JointMassindex[I] = 1;
							break;
						}
					}
				}
			}

			// Both arrays are 1-based. Slot 0 is never filled, which is why the length has one
			// extra entry.
			LoadPatterns = new int[MassSource.PatternsNumber * Loads.Number + 1];
			ScaleFactor = new double[MassSource.PatternsNumber * Loads.Number + 1];
			CountLoads = 0;
			// A mass-source pattern that matches several loads by name gets several entries.
			// CountLoads can then go past PatternsNumber, so the arrays are sized to hold every
			// possible match.
			for (int I = 1; I <= MassSource.PatternsNumber; I++)
			{
				string LoadPattern = MassSource.LoadName[I];
				for (int J = 1; J <= Loads.Number; J++)
				{
					if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(J).Name == LoadPattern)
					{
						CountLoads = CountLoads + 1;
						// The stored pattern index is zero-based (J - 1). The self-weight check
						// below turns it back into the 1-based store index with LoadP + 1.
						LoadPatterns[CountLoads] = J - 1;
						ScaleFactor[CountLoads] = MassSource.ScaleFactor[I];
					}
				}
			}

			for (int I = 1; I <= ElementNumberALL; I++)
			{
				// Element Mass Calc
				int JointMin;
				int JointMax;
				JointMin = FrameElement[I].FirstJoint;
				JointMax = FrameElement[I].SecondJoint;
				// A missing section or material gives 0 here instead of an exception, so that
				// element adds no self mass.
				double Area1 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(FrameElement[I].Section, out StructuralSection _sec) && _sec != null ? _sec.A : 0.0) * FrameElement[I].ModifiersArea;
				double SelfDensity1 = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(FrameElement[I].Section, out StructuralSection _sec2) && _sec2 != null ? _sec2.Material : 0, out StructuralMaterial _mat) && _mat != null ? _mat.WperV : 0.0) * FrameElement[I].ModifiersWeight;
				double Mass1 = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(FrameElement[I].Section, out StructuralSection _sec3) && _sec3 != null ? _sec3.A : 0.0) * (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(FrameElement[I].Section, out StructuralSection _sec4) && _sec4 != null ? _sec4.Material : 0, out StructuralMaterial _mat2) && _mat2 != null ? _mat2.WperV : 0.0) * FrameElement[I].ModifiersMass;
				// d, e and f are the differences between the element's two Z-axis points in their
				// first, second and third components. Local-direction loads are multiplied by
				// these to get their vertical part.
				double d = FrameElement[I].AxisZ2[1] - FrameElement[I].AxisZ1[1];
				double e = FrameElement[I].AxisZ2[2] - FrameElement[I].AxisZ1[2];
				double f = FrameElement[I].AxisZ2[3] - FrameElement[I].AxisZ1[3];
				double Element_Length = FrameElement[I].Length;

				// i and j collect signed weight for the element's first and second joint. Negative
				// means downward, and only downward parts are ever added.
				double i = 0d;
				double j = 0d;
				if (MassSource.ElementSelfMass == 1)
				{
					// Half the element's self weight goes to each end. The minus sign turns a
					// positive mass into a downward weight, so the K < 0 test passes only when
					// Mass1 is positive.
					double K = -Mass1 * Element_Length * TcProbeRatio / 2.0;
					if (K < 0d)
					{
						i += K;
						j += K;
					}
				}
				// Distributed And Point Loads Mass
				if (MassSource.SpecifiedLoadPatterns == 1)
				{
					// This reads every entry gathered above. Unused entries keep pattern 0 and a
					// factor of 0, so they add nothing.
					for (int J = 1; J <= CountLoads; J++)
					{
						int LoadP = LoadPatterns[J];
						double FactorP = ScaleFactor[J];
						for (int K = 1; K <= FrameElement[I].LoadPNumber; K++)
						{
							if (FrameElement[I].LoadPPattern[K] == LoadP)
							{
								double LoadPValue = FrameElement[I].LoadPValue[K];
								double LoadPVertical = 0d;
								// The stored distance is a fraction of the length. For example,
								// 0.25 on a 4-unit element gives a = 1.
								double LoadPDistance = FrameElement[I].LoadPDistance[K] * Element_Length;
								double LoadPDTemp = Element_Length - LoadPDistance;

								int LoadPDirection = FrameLoadDirections.ToAnalysisDirection(FrameElement[I].LoadPDirection[K]);
								int LoadPType = FrameElement[I].LoadPType[K];
								if (LoadPType == 1)
								{
									if (LoadPDirection == 5) LoadPVertical = -LoadPValue;             // Gravity Direction
									if (LoadPDirection == 0) LoadPVertical = LoadPValue * d;          // Local X Axis Direction
									if (LoadPDirection == 1) LoadPVertical = LoadPValue * e;          // Local Y Axis Direction
									if (LoadPDirection == 2) LoadPVertical = LoadPValue * f;          // Local Z Axis Direction
									if (LoadPVertical < 0d)
									{
										// downward
										i += LoadPVertical * FactorP * LoadPDTemp / Element_Length;
										j += LoadPVertical * FactorP * LoadPDistance / Element_Length;
									}
								}
							}
						}
						// Unif. Dist. Mass
						if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LoadP + 1).SelfWeight != 0d)
						{
							// A pattern with nonzero self weight counts the element's own weight
							// once more, half to each end, scaled by that pattern's factor.
							double SelfDensity = -Area1 * SelfDensity1 * Element_Length * TcProbeRatio / 2.0;
							if (SelfDensity < 0d)
							{
								// downward
								i += SelfDensity * FactorP;
								j += SelfDensity * FactorP;
							}
						}
						// Trapezoidal Dist. Mass
						for (int K = 1; K <= FrameElement[I].LoadDNumber; K++)
						{
							if (FrameElement[I].LoadDPattern[K] == LoadP)
							{
								double LoadDDistance1 = FrameElement[I].LoadDDistance1[K] * Element_Length;
								double LoadDDistance2 = FrameElement[I].LoadDDistance2[K] * Element_Length;
								double LoadDValue1 = FrameElement[I].LoadDValue1[K];
								double LoadDValue2 = FrameElement[I].LoadDValue2[K];
								double LoadDUniform = FrameElement[I].LoadDUniform[K];
								double LoadDHorizontal1 = 0d;
								double LoadDHorizontal2 = 0d;
								double LoadDVertical = 0d;

								int LoadDDirection = FrameElement[I].LoadDDirection[K];
								// The direction scale is taken from the first components of the
								// element's X, Y and Z axis vectors, and all three load values are
								// multiplied by it.
								double dirScale = FrameLoadDirections.DistributedScale(
									LoadDDirection,
									FrameElement[I].AxisX2[1] - FrameElement[I].AxisX1[1],
									FrameElement[I].AxisY2[1] - FrameElement[I].AxisY1[1],
									FrameElement[I].AxisZ2[1] - FrameElement[I].AxisZ1[1]);
								LoadDValue1 *= dirScale;
								LoadDValue2 *= dirScale;
								LoadDUniform *= dirScale;
								int LoadDDirection4 = FrameLoadDirections.ToAnalysisDirection(LoadDDirection);

								int LoadDType = FrameElement[I].LoadDType[K];
								// Only type 1 distributed loads add mass. The end values are
								// turned into vertical intensities the same way as point loads.
								if (LoadDType == 1)
								{
									if (LoadDDirection4 == 5)
									{
										// Gravity Direction
										LoadDHorizontal1 = -LoadDValue1;
										LoadDHorizontal2 = -LoadDValue2;
										LoadDVertical = -LoadDUniform;
									}
									if (LoadDDirection4 == 0)
									{
										// Local X Direction
										LoadDHorizontal1 = LoadDValue1 * d;
										LoadDHorizontal2 = LoadDValue2 * d;
										LoadDVertical = LoadDUniform * d;
									}
									if (LoadDDirection4 == 1)
									{
										// Local Y Direction
										LoadDHorizontal1 = LoadDValue1 * e;
										LoadDHorizontal2 = LoadDValue2 * e;
										LoadDVertical = LoadDUniform * e;
									}
									if (LoadDDirection4 == 2)
									{
										// Local Z Direction
										LoadDHorizontal1 = LoadDValue1 * f;
										LoadDHorizontal2 = LoadDValue2 * f;
										LoadDVertical = LoadDUniform * f;
									}
									double LoadDDistanceTemp = LoadDDistance2 - LoadDDistance1;
									// This is the trapezoid's resultant, and LoadDDistance3 is its
									// centroid measured from the first joint. For w1 = -2, w2 = -4
									// over 0..3 on L = 6: area = -9, centroid = 1 * (-10 / -6) =
									// 1.667, giving -6.5 to the first joint and -2.5 to the
									// second.
									double LoadDArea = (LoadDHorizontal1 + LoadDHorizontal2) * LoadDDistanceTemp / 2.0; // downward of left 2 right
									double LoadDDistance3 = LoadDDistanceTemp / 3.0 * ((2.0 * LoadDHorizontal2 + LoadDHorizontal1) / (LoadDHorizontal1 + LoadDHorizontal2)) + LoadDDistance1;
									double LoadDDistanceTemp3 = Element_Length - LoadDDistance3;
									// When the end values have opposite signs, the centroid
									// formula above would divide by a sum near zero. The load is
									// instead split at its zero crossing into two triangles, and
									// each is shared by the lever rule.
									if (LoadDHorizontal1 * LoadDHorizontal2 < 0.0)
									{
										// TriAngle and Square
										double LoadDArea1 = Math.Abs(LoadDHorizontal1);
										double LoadDArea2 = Math.Abs(LoadDHorizontal2);
										// The widths are proportional to each end's magnitude. For
										// |w1| = 1, |w2| = 3 and span 4, they are 1 and 3.
										double LoadDDTemp1 = LoadDArea1 * LoadDDistanceTemp / (LoadDArea1 + LoadDArea2); // Triangle width
										double LoadDDTemp2 = LoadDArea2 * LoadDDistanceTemp / (LoadDArea1 + LoadDArea2); // Square width
										double LoadDDistanceTemp1 = LoadDDTemp1 / 3.0 + LoadDDistance1;
										double LoadDDistance4 = LoadDDTemp1 + LoadDDistance1 + 2.0 * LoadDDTemp2 / 3.0;
										double LoadDDistanceTemp11 = Element_Length - LoadDDistanceTemp1;
										double LoadDDistanceTemp4 = Element_Length - LoadDDistance4;
										// Each triangle's resultant, w * width / 2, is shared to
										// the two ends by its centroid. The first centroid lies a
										// third of its width from the start, and the second lies
										// two-thirds into its own width.
										double VertcialM1 = LoadDHorizontal1 * LoadDDTemp1 * LoadDDistanceTemp11 / (2.0 * Element_Length) + LoadDHorizontal2 * LoadDDTemp2 * LoadDDistanceTemp4 / (2.0 * Element_Length);
										double VertcialM2 = LoadDHorizontal1 * LoadDDTemp1 * LoadDDistanceTemp1 / (2.0 * Element_Length) + LoadDHorizontal2 * LoadDDTemp2 * LoadDDistance4 / (2.0 * Element_Length);
										// Each end's combined share is added only if the net
										// result is downward.
										if (VertcialM1 < 0d)
										{
											// downward
											i += VertcialM1 * FactorP;
										}
										if (VertcialM2 < 0d)
										{
											// downward
											j += VertcialM2 * FactorP;
										}
									}
									else
									{
										if (LoadDArea < 0d)
										{
											// downward
											i += LoadDArea * FactorP * LoadDDistanceTemp3 / Element_Length;
											j += LoadDArea * FactorP * LoadDDistance3 / Element_Length;
										}
									}
									// Vertical part
									LoadDArea = LoadDVertical * Element_Length / 2.0;
									if (LoadDArea < 0d)
									{
										// downward
										i += LoadDArea * FactorP;
										j += LoadDArea * FactorP;
									}
								}
							}
						}
						// Finished for
					}
					// Finished for
				}
				// Dividing by GravityF turns weight into mass. The absolute value makes the
				// downward sums positive.
				i = Math.Abs(i / GravityF);
				j = Math.Abs(j / GravityF);

				// sum mass
				if (MassSource.IncludeLateral == 1)
				{
					JointMass[JointMin, 0] += i;
					JointMass[JointMin, 1] += i;
					JointMass[JointMax, 0] += j;
					JointMass[JointMax, 1] += j;
					if (i != 0d) JointMassindex[JointMin] = 1;
					if (j != 0d) JointMassindex[JointMax] = 1;
				}
				if (MassSource.IncludeVertical == 1)
				{
					JointMass[JointMin, 2] += i;
					JointMass[JointMax, 2] += j;
					if (i != 0d) JointMassindex[JointMin] = 1;
					if (j != 0d) JointMassindex[JointMax] = 1;
				}
			}
			// Masses From Joint Loads
			if (MassSource.SpecifiedLoadPatterns == 1)
			{
				// CalculateJointsMasses
				double PowerZ;
				// GetPowerZ gives the joint load for one zero-based pattern. A negative (downward)
				// value adds mass, while a positive value takes mass away until the clamp below.
				for (int I = 1; I <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); I++) // Named Wrappers Are Used
				{
					for (int J = 1; J <= CountLoads; J++)
					{
						int LoadP = LoadPatterns[J];
						double FactorP = ScaleFactor[J];
						PowerZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerZ(I, LoadP); // Named Wrappers Are Used
						if (PowerZ != 0d)
						{
							if (MassSource.IncludeLateral == 1)
							{
								JointMass[I, 0] -= PowerZ * FactorP / GravityF;
								JointMass[I, 1] -= PowerZ * FactorP / GravityF;
								JointMassindex[I] = 1;
							}
							if (MassSource.IncludeVertical == 1)
							{
								JointMass[I, 2] -= PowerZ * FactorP / GravityF;
								JointMassindex[I] = 1;
							}
						}
					}
				}
			}
			// Link and cable masses are added before the clamp, so their values are clamped too.
			AddLinearLinkMass();
			AddCableMass();
			// Only the three translational columns are clamped at zero. The rotational columns
			// keep their values.
			for (int I = 1; I <= JointNumber; I++)
			{
				if (JointMass[I, 0] < 0d) JointMass[I, 0] = 0d;
				if (JointMass[I, 1] < 0d) JointMass[I, 1] = 0d;
				if (JointMass[I, 2] < 0d) JointMass[I, 2] = 0d;
			}

			for (int I = 1; I <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); I++) // Named Wrappers Are Used
			{
				// Masses are rounded to whole units before they are written back, so components
				// below 0.5 become 0.
				MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMassNodeRXYZ(I, Math.Round(JointMass[I, 0], 0), Math.Round(JointMass[I, 1], 0), Math.Round(JointMass[I, 2], 0));
			}
		}

		private void JointsArrangeForSolution()
		{
			// Every node array is zero-based and holds JointNumber entries. JointOrder gives each
			// 1-based joint its 1-based position, which is shifted down by one below.
			NodeAssignedD = new double[JointNumber, 6];
			NodeX = new double[JointNumber];
			NodeY = new double[JointNumber];
			NodeZ = new double[JointNumber];
			NodeFixX = new int[JointNumber];
			NodeFixY = new int[JointNumber];
			NodeFixZ = new int[JointNumber];
			NodeFixRX = new int[JointNumber];
			NodeFixRY = new int[JointNumber];
			NodeFixRZ = new int[JointNumber];
			NodeFixRZ = new int[JointNumber];
			NodeLocalAxesMode = new int[JointNumber];
			NodeLocalAngleX = new double[JointNumber];
			NodeLocalAngleY = new double[JointNumber];
			NodeLocalAngleZ = new double[JointNumber];
			NodeSpring = new int[JointNumber];
			NodeHasSpring = new int[JointNumber];
			NodeBeamConnectionN = new int[JointNumber];
			NodeBeam = new int[JointNumber, PreCheckMaxCases];
			NodeDiaphindex = new int[JointNumber];
			NodeMass = new double[JointNumber, 6];
			NodeMassindex = new int[JointNumber];
			for (int I = 1; I <= JointNumber; I++)
			{
				// JointsArrange_for_Solution
				int NodeTemp = JointOrder[I] - 1;
				NodeX[NodeTemp] = JointXReal[I];
				NodeY[NodeTemp] = JointYReal[I];
				NodeZ[NodeTemp] = JointZReal[I];
				NodeFixX[NodeTemp] = JointFixX[I];
				NodeFixY[NodeTemp] = JointFixY[I];
				NodeFixZ[NodeTemp] = JointFixZ[I];
				NodeFixRX[NodeTemp] = JointFixRX[I];
				NodeFixRY[NodeTemp] = JointFixRY[I];
				NodeFixRZ[NodeTemp] = JointFixRZ[I];
				NodeLocalAxesMode[NodeTemp] = JointLocalAxesMode[I];
				NodeLocalAngleX[NodeTemp] = JointLocalAngleX[I];
				NodeLocalAngleY[NodeTemp] = JointLocalAngleY[I];
				NodeLocalAngleZ[NodeTemp] = JointLocalAngleZ[I];
				NodeSpring[NodeTemp] = JointSpring[I];
				// NodeHasSpring starts at 0 for every node here, whatever JointSpring holds.
				NodeHasSpring[NodeTemp] = 0;
				NodeBeamConnectionN[NodeTemp] = JointBeamConnectionN[I];
				// JointBeam is 1-based in its second index, while NodeBeam is zero-based, hence J
				// + 1.
				for (int J = 0; J < NodeBeamConnectionN[NodeTemp]; J++)
					NodeBeam[NodeTemp, J] = JointBeam[I, J + 1];
				NodeDiaphindex[NodeTemp] = JointDiaphindex[I];
				NodeIsDiaphram[NodeTemp] = JointIsDiaphram[I];
				for (int J = 0; J <= 5; J++) NodeMass[NodeTemp, J] = JointMass[I, J];
				NodeMassindex[NodeTemp] = JointMassindex[I];
			}
			// Auto Release Top and Bottom Columns
			AmsDraw.FromShellBeamIntersection = 0;
			// For columns (LegacyType 2) with a nonzero PartTarteeb, this sets the Z fix on the
			// solver node at the chosen end. The lower-Z joint counts as the bottom, and ties go
			// to the first joint.
			if (Myglobals.AutoreleasecolumnsZ == 1)
			{
				for (int N = 1; N <= FrameNumber; N++)
				{
					if (FrameElement[N].LegacyType == 2 && PartTarteeb[N] != 0)
					{
						// Column
						int A = FrameElement[N].FirstJoint;
						int B = FrameElement[N].SecondJoint;
						// The joint with the lower Z is taken as the bottom joint. PartTarteeb 1
						// fixes that end, 2 fixes the other end, and 3 fixes both.
						int Bottomjoint = JointZReal[A] <= JointZReal[B] ? A : B;
						int Topjoint = Bottomjoint == A ? B : A;
						int BottomjointNew = JointOrder[Bottomjoint];
						int TopjointNew = JointOrder[Topjoint];
						if (PartTarteeb[N] == 1 || PartTarteeb[N] == 3)
							NodeFixZ[BottomjointNew - 1] = 1;
						if (PartTarteeb[N] == 2 || PartTarteeb[N] == 3)
							NodeFixZ[TopjointNew - 1] = 1;
					}
				}
			}
			// After the node arrays are built, mesh reactions are cleared and result buffers are
			// sized for all cases.
			ClearMeshReact();
			
			AllocateGlobalsResultArrays(Globals.CasesNumberAll);
			ResultsBuffersKind = 0;
		}

		/// <summary>
		/// Does nothing unless Autoreleasebeams is 1. Beams are ordered before the groups are read,
		/// because each group's span layout is used to find its two outer beams.
		/// </summary>
		private void PrepareAnalysisBeamGroupReleases()
		{
			if (Myglobals.Autoreleasebeams != 1)
			{
				return;
			}
			AmsDraw.OrderBeams();
			var __pa_main_form = MainForm.TryGetMainForm();
			if (__pa_main_form != null && Jaez.Number > 0)
			{
				var _mf = __pa_main_form;
				for (int I = 1; I <= Jaez.Number; I++)
				{
					// P1 is the first beam of the first span and P2 is the last beam of the last
					// span. The secondary filter is checked only on P1.
					int N = _mf.JaezElement[I].SpanNumber;
					int M = _mf.JaezElement[I].SpanBeamsNumber[N];
					int P1 = _mf.JaezElement[I].SpanBeams[1, 1];
					int P2 = _mf.JaezElement[I].SpanBeams[N, M];
					if (Myglobals.ReleaseOnlySecondary1 == 1 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondary(P1) == 0)
					{
						continue;
					}
					int A1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(P1);
					int B1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(P1);
					int AN = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(P2);
					int BN = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(P2);
					int SB1 = 0;
					int SBN = 0;
					// SB1 is set when another beam in the group touches P1's second joint, so the
					// group carries on from there and P1's free end is its first joint. SBN is set
					// in the same way for P2.
					for (int Nj = 1; Nj <= _mf.JaezElement[I].SpanNumber; Nj++)
					{
						for (int Mj = 1; Mj <= _mf.JaezElement[I].SpanBeamsNumber[Nj]; Mj++)
						{
							int ModelFrame = _mf.JaezElement[I].SpanBeams[Nj, Mj];
							int A2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(ModelFrame);
							int B2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(ModelFrame);
							if (ModelFrame != P1 && (A2 == B1 || B2 == B1)) SB1 = 1;
							if (ModelFrame != P2 && (A2 == BN || B2 == BN)) SBN = 1;
						}
					}
					int RA1 = 0;
					int RAN = 0;
					if (P1 != P2)
					{
						if (SB1 == 1)
						{
							if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsFullyFixed(A1)) RA1 = 1;
						}
						else if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsFullyFixed(B1)) RA1 = 1;
						if (SBN == 1)
						{
							if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsFullyFixed(AN)) RAN = 1;
						}
						else if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsFullyFixed(BN)) RAN = 1;
						if (RA1 == 0)
						{
							if (SB1 == 1) SetAnalysisMomentReleaseI(P1);
							else SetAnalysisMomentReleaseJ(P1);
						}
						if (RAN == 0)
						{
							if (SBN == 1) SetAnalysisMomentReleaseI(P2);
							else SetAnalysisMomentReleaseJ(P2);
						}
					}
					if (P1 == P2)
					{
						if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsFullyFixed(B1)) RA1 = 1;
						if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsFullyFixed(A1)) RAN = 1;
						if (RAN == 0) SetAnalysisMomentReleaseI(P1);
						if (RA1 == 0) SetAnalysisMomentReleaseJ(P1);
					}
				}
			}

			// Separately from the group pass, every frame not of type 2 gets its I2 modifier set
			// to 0 and committed. With the secondary filter on, only frames marked 1 are changed.
			for (int I = 1; I <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); I++)
			{
				if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(I) == 2)
				{
					continue;
				}
				if (Myglobals.ReleaseOnlySecondary1 == 1 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondary(I) != 1)
				{
					continue;
				}
				MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersI2(I, 0d);
				MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(I);
			}
		}

		private void SetAnalysisMomentReleaseI(int frame)
		{
			MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22I(frame, 0d);
			MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(frame, 0d);
			MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(frame);
		}

		private void SetAnalysisMomentReleaseJ(int frame)
		{
			MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22J(frame, 0d);
			MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(frame, 0d);
			MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(frame);
		}

		/// <summary>
		/// Maps a model frame and its outer joint to one analysis part and one end of that part. It
		/// returns without change on a nonpositive id, missing arrays or an out-of-range frame.
		/// </summary>
		private void ReleaseBeamGroupOuterMoment(int modelFrame, int outerJoint)
		{
			if (outerJoint <= 0 || modelFrame <= 0 || FramePartsN == null ||
				FrameParts == null) return;
			if (modelFrame >= FramePartsN.Length) return;

			int partsN = FramePartsN[modelFrame];
			if (partsN <= 0 || ReleaseMoment22I == null || FrameElement == null) return;

			// A frame made of one part is matched to the outer joint by joint id or position.
			if (partsN == 1)
			{
				ReleaseMomentOnAnalysisJoint(FrameParts[modelFrame, 1], outerJoint);
				return;
			}

			int firstJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge
				.GetFrameFirstJoint(modelFrame);
			bool outerIsFirstEnd = outerJoint == firstJoint;
			// End offsets are divided by TcProbeRatio and scaled by the rigid zone factor. A
			// nonzero scaled offset together with a release at that end means the end part is
			// shifted inward by one.
			double rz = MIBEZO.Core.Model.StructuralModelAnalysisBridge
				.GetFrameRigidzonefactor(modelFrame);
			double meshOffsetI = MIBEZO.Core.Model.StructuralModelAnalysisBridge
				.GetFrameEndOffsetI(modelFrame) / TcProbeRatio;
			double meshOffsetJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge
				.GetFrameEndOffsetJ(modelFrame) / TcProbeRatio;
			double meshOffsetIWithRz = meshOffsetI * rz;
			double meshOffsetJWithRz = meshOffsetJ * rz;
			int releaseI = FrameElementreleaseI != null && modelFrame < FrameElementreleaseI.Length
				? FrameElementreleaseI[modelFrame] : 0;
			int releaseJ = FrameElementreleaseJ != null && modelFrame < FrameElementreleaseJ.Length
				? FrameElementreleaseJ[modelFrame] : 0;
			// For frames where RLActiveFrame holds, offsets and releases are treated as zero, so
			// the outermost part is chosen.
			if (RLActiveFrame(modelFrame))
			{
				meshOffsetIWithRz = 0;
				meshOffsetJWithRz = 0;
				releaseI = 0;
				releaseJ = 0;
			}

			int analysisPart;
			bool meshLocalI;
			// meshLocalI picks which end of the chosen part is released. True means the end nearer
			// the model frame's first joint, and false means the farther end. For example, an
			// outer first end with no offset gives part 1 and its end nearest the first joint.
			if (outerIsFirstEnd)
			{
				if (meshOffsetIWithRz == 0)
				{
					analysisPart = 1;
					meshLocalI = meshOffsetI == 0 || releaseI == 0;
				}
				else if (releaseI == 0)
				{
					analysisPart = 1;
					meshLocalI = false;
				}
				else
				{
					analysisPart = 2;
					meshLocalI = false;
				}
			}
			else
			{
				if (meshOffsetJWithRz == 0)
				{
					analysisPart = partsN;
					meshLocalI = meshOffsetJ != 0 && releaseJ != 0;
				}
				else if (releaseJ == 0)
				{
					analysisPart = partsN;
					meshLocalI = true;
				}
				else
				{
					analysisPart = partsN - 1;
					meshLocalI = true;
				}
			}

			// The clamps keep analysisPart within 1..partsN even when partsN - 1 would be 0. The
			// last check keeps the FrameParts read in range.
			if (analysisPart < 1) analysisPart = 1;
			if (analysisPart > partsN) analysisPart = partsN;
			if (analysisPart > FrameParts.GetLength(1)) return;
			ReleaseMomentOnMeshLocalEnd(modelFrame, FrameParts[modelFrame, analysisPart],
				meshLocalI);
		}

		private void ReleaseMomentOnAnalysisJoint(int thePart, int modelJoint)
		{
			StructuralFrameElement part;
			if (!TryGetAnalysisPart(thePart, out part)) return;
			if (AnalysisJointIsModelJoint(part.FirstJoint, modelJoint)) SetMomentReleaseI(thePart);
			else if (AnalysisJointIsModelJoint(part.SecondJoint, modelJoint)) SetMomentReleaseJ(thePart);
		}

		private void ReleaseMomentOnMeshLocalEnd(int modelFrame, int thePart, bool meshLocalI)
		{
			StructuralFrameElement part;
			if (!TryGetAnalysisPart(thePart, out part)) return;

			int firstJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge
				.GetFrameFirstJoint(modelFrame);
			double dFirst = AnalysisJointDistance2(part.FirstJoint, firstJoint);
			double dSecond = AnalysisJointDistance2(part.SecondJoint, firstJoint);
			bool firstIsLocalI = dFirst <= dSecond;
			bool releaseI = meshLocalI ? firstIsLocalI : !firstIsLocalI;
			if (releaseI) SetMomentReleaseI(thePart);
			else SetMomentReleaseJ(thePart);
		}

		private bool TryGetAnalysisPart(int thePart, out StructuralFrameElement fe)
		{
			fe = null;
			// A part is usable only when its id is positive and within both ReleaseMoment22I and
			// FrameElement.
			if (thePart <= 0 || ReleaseMoment22I == null || FrameElement == null) return false;
			if (thePart >= ReleaseMoment22I.Length || thePart >= FrameElement.Length) return false;
			fe = FrameElement[thePart];
			return fe != null;
		}

		private void SetMomentReleaseI(int thePart)
		{
			ReleaseMoment22I[thePart] = 0d;
			ReleaseMoment33I[thePart] = 0d;
		}

		private void SetMomentReleaseJ(int thePart)
		{
			ReleaseMoment22J[thePart] = 0d;
			ReleaseMoment33J[thePart] = 0d;
		}

		/// <summary>
		/// Joints match when their ids are equal, or when each coordinate of the analysis joint
		/// lies within 0.01 of the model joint.
		/// </summary>
		private bool AnalysisJointIsModelJoint(int analysisJoint, int modelJoint)
		{
			if (analysisJoint <= 0 || modelJoint <= 0) return false;
			if (analysisJoint == modelJoint) return true;
			if (JointXReal == null || analysisJoint >= JointXReal.Length) return false;

			double x = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(modelJoint);
			double y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(modelJoint);
			double z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(modelJoint);
			return Math.Abs(JointXReal[analysisJoint] - x) <= 0.01 &&
				Math.Abs(JointYReal[analysisJoint] - y) <= 0.01 &&
				Math.Abs(JointZReal[analysisJoint] - z) <= 0.01;
		}

		/// <summary>
		/// Returns the squared distance, with no square root. An invalid joint gives
		/// double.MaxValue, so it loses any nearest-end comparison against a valid joint.
		/// </summary>
		private double AnalysisJointDistance2(int analysisJoint, int modelJoint)
		{
			if (analysisJoint <= 0 || modelJoint <= 0 || JointXReal == null ||
				analysisJoint >= JointXReal.Length) return double.MaxValue;

			double dx = JointXReal[analysisJoint] -
				MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(modelJoint);
			double dy = JointYReal[analysisJoint] -
				MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(modelJoint);
			double dz = JointZReal[analysisJoint] -
				MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(modelJoint);
			return dx * dx + dy * dy + dz * dz;
		}
	}
}
