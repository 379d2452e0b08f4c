using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ShadowEngine;
using ETABSv1;
using MIBEZO.Core.Model;
namespace MIBEZO
{
	internal partial class AnalysisModel
	{
		/// <summary>
		/// Resolves one mode's participation for a direction when the excitation is rotated by
		/// angleDeg (degrees, counter-clockwise from the global X axis). DOF 0 and 3 take the
		/// component along the rotated first axis, DOF 1 and 4 the component along the rotated
		/// second axis, and any other DOF gets 0. Example: gx = 1, gy = 0, angle 90 gives 0 for DOF
		/// 0 and -1 for DOF 1.
		/// </summary>
		private double RsRotatedParticipation(double gx, double gy, int selectedDof, double angleDeg)
		{
			// Angles within CbPdTol of zero skip the trigonometry, so an unrotated case returns gx
			// or gy exactly rather than values carrying cos/sin round-off.
			if (Math.Abs(angleDeg) < CbPdTol)
			{
				if (selectedDof == 0 || selectedDof == 3)
				{
					return gx;
				}
				if (selectedDof == 1 || selectedDof == 4)
				{
					return gy;
				}
				return 0.0;
			}
			double a = angleDeg * Math.PI / 180.0;
			double cosAngle = Math.Cos(a);
			double sinAngle = Math.Sin(a);
			if (selectedDof == 0 || selectedDof == 3)
			{
				return gx * cosAngle + gy * sinAngle;
			}
			if (selectedDof == 1 || selectedDof == 4)
			{
				// This is the second row of the rotation matrix, -gx*sin + gy*cos. The sign of the
				// sin term must match the one in the DOF 0/3 branch, or the two rotated axes stop
				// being orthogonal.
				return (0.0 - gx) * sinAngle + gy * cosAngle;
			}
			return 0.0;
		}

		/// <summary>
		/// DOF 0/1 rotate the translational pair (ModalL slots 0 and 1) and DOF 3/4 rotate the
		/// rotational pair (slots 3 and 4). Any other DOF, such as 2 or 5, reads ModalL directly
		/// and is never rotated.
		/// </summary>
		private double ResolveRsModalParticipation(int ModalNo, int mode, int selectedDof, double angleDeg)
		{
			if (selectedDof == 0 || selectedDof == 1)
			{
				return RsRotatedParticipation(Modals.ModalL[ModalNo, mode, 0], Modals.ModalL[ModalNo, mode, 1], selectedDof, angleDeg);
			}
			if (selectedDof == 3 || selectedDof == 4)
			{
				return RsRotatedParticipation(Modals.ModalL[ModalNo, mode, 3], Modals.ModalL[ModalNo, mode, 4], selectedDof, angleDeg);
			}
			return Modals.ModalL[ModalNo, mode, selectedDof];
		}

		/// <summary>
		/// Combines the per-mode results JD, JR, JDD, FD*, and the story forces over the first
		/// ModeNo modes into the *dir arrays for SelectedDOF. ModalEqComb 1 uses the square root of
		/// the sum of squares, 2 uses the absolute sum, 0 is passed to CQC, and 3, 4 and 5 go to
		/// the extended path.
		/// </summary>
		private void ModalCombination(int ModeNo, int ModalEqComb, int SelectedDOF, int ModalNo, double damping)
		{
			NoteRsDirection(ModalNo, ModeNo, ModalEqComb, damping, SelectedDOF);
			// The checked block makes integer overflow in the index and count arithmetic throw
			// instead of wrapping. The double sums are not affected.
			checked
			{
				// CQC only runs here while the rigid split is inactive. With the split active, the
				// next test sends code 0 to the extended path instead.
				if (ModalEqComb == 0 && !RsRigidSplitActive())
				{
					ModalCombinationCqc(ModalNo, ModeNo, SelectedDOF, damping);
                    return;
				}
				// With the rigid split active, every code except 2 (absolute sum) is sent to the
				// extended path. Only absolute sum and plain SRSS (code 1 with no split) reach the
				// loops below.
				if (ModalEqComb == 3 || ModalEqComb == 4 || ModalEqComb == 5 || (ModalEqComb != 2 && RsRigidSplitActive()))
				{
					ModalCombinationExtended(ModalNo, ModeNo, SelectedDOF, damping, ModalEqComb);
					return;
				}
				// The story arrays are indexed by story number starting at 1, so each gets length
				// stories + 1 and slot 0 is never used. Even numbers (array, array3, ...) hold
				// top-of-story sums and the others hold bottom-of-story sums.
				double[] array = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array2 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array3 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array4 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array5 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array6 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array7 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array8 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array9 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array10 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array11 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] array12 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				if (ModalEqComb == 1)
				{
					int num = ModeNo - 1;
					for (int i = 0; i <= num; i++)
					{
						// The joint, frame and story counts come back from the bridge on every
						// mode. They are assumed to stay fixed for the whole combination.
						int num2 = StructuralModelAnalysisBridge.GetJointCount() - 1;
						for (int j = 0; j <= num2; j++)
						{
							JDDa[j, 0] += JDD[j, i, 0] * JDD[j, i, 0];
							JDDa[j, 1] += JDD[j, i, 1] * JDD[j, i, 1];
							int num3 = 5;
							for (int k = 0; k <= num3; k++)
							{
								JDa[j, k] += JD[j, i, k] * JD[j, i, k];
								JRa[j, k] += JR[j, i, k] * JR[j, i, k];
							}
						}
						int num4 = StructuralModelAnalysisBridge.GetFrameCount() - 1;
						for (int j = 0; j <= num4; j++)
						{
							// Frames are numbered from 1 at the bridge, so the call takes j + 1.
							// The section loop uses <= and so visits count + 1 stations (indices 0
							// to count).
							int num5 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(j + 1);
							for (int k = 0; k <= num5; k++)
							{
								FD1a[j, k] += FD1[j, i, k] * FD1[j, i, k];
								FD2a[j, k] += FD2[j, i, k] * FD2[j, i, k];
								FD3a[j, k] += FD3[j, i, k] * FD3[j, i, k];
								FD4a[j, k] += FD4[j, i, k] * FD4[j, i, k];
								FD5a[j, k] += FD5[j, i, k] * FD5[j, i, k];
								FD6a[j, k] += FD6[j, i, k] * FD6[j, i, k];
								FD7a[j, k] += FD7[j, i, k] * FD7[j, i, k];
								FD8a[j, k] += FD8[j, i, k] * FD8[j, i, k];
								FD9a[j, k] += FD9[j, i, k] * FD9[j, i, k];
								FD7La[j, k] += FD7L[j, i, k] * FD7L[j, i, k];
								FD8La[j, k] += FD8L[j, i, k] * FD8L[j, i, k];
								FD9La[j, k] += FD9L[j, i, k] * FD9L[j, i, k];
							}
						}
						int num6 = StructuralModelAnalysisBridge.GetStoryNumbers();
						for (int l = 1; l <= num6; l++)
						{
							array[l] += PStoryForcesT[i, l] * PStoryForcesT[i, l];
							array3[l] += VxStoryForcesT[i, l] * VxStoryForcesT[i, l];
							array5[l] += VyStoryForcesT[i, l] * VyStoryForcesT[i, l];
							array7[l] += TStoryForcesT[i, l] * TStoryForcesT[i, l];
							array9[l] += MxStoryForcesT[i, l] * MxStoryForcesT[i, l];
							array11[l] += MyStoryForcesT[i, l] * MyStoryForcesT[i, l];
							array2[l] += PStoryForcesB[i, l] * PStoryForcesB[i, l];
							array4[l] += VxStoryForcesB[i, l] * VxStoryForcesB[i, l];
							array6[l] += VyStoryForcesB[i, l] * VyStoryForcesB[i, l];
							array8[l] += TStoryForcesB[i, l] * TStoryForcesB[i, l];
							array10[l] += MxStoryForcesB[i, l] * MxStoryForcesB[i, l];
							array12[l] += MyStoryForcesB[i, l] * MyStoryForcesB[i, l];
						}
					}
					int num7 = StructuralModelAnalysisBridge.GetJointCount() - 1;
					for (int j = 0; j <= num7; j++)
					{
						// The square root is taken only after all modes have been summed. Example:
						// modal values 3 and 4 give sqrt(9 + 16) = 5.
						JDDdir[j, SelectedDOF, 0] = Math.Sqrt(JDDa[j, 0]);
						JDDdir[j, SelectedDOF, 1] = Math.Sqrt(JDDa[j, 1]);
						// The *a accumulators are instance fields shared with the next direction.
						// They are zeroed right after being read, so the next call starts from 0.
						// They are assumed to be 0 on entry as well.
						JDDa[j, 0] = 0.0;
						JDDa[j, 1] = 0.0;
						int num8 = 5;
						for (int k = 0; k <= num8; k++)
						{
							JDdir[j, SelectedDOF, k] = Math.Sqrt(JDa[j, k]);
							JRdir[j, SelectedDOF, k] = Math.Sqrt(JRa[j, k]);
							JDa[j, k] = 0.0;
							JRa[j, k] = 0.0;
						}
					}
					int num9 = StructuralModelAnalysisBridge.GetFrameCount() - 1;
					for (int j = 0; j <= num9; j++)
					{
						int num10 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(j + 1);
						for (int k = 0; k <= num10; k++)
						{
							FD1dir[j, SelectedDOF, k] = Math.Sqrt(FD1a[j, k]);
							FD2dir[j, SelectedDOF, k] = Math.Sqrt(FD2a[j, k]);
							FD3dir[j, SelectedDOF, k] = Math.Sqrt(FD3a[j, k]);
							FD4dir[j, SelectedDOF, k] = Math.Sqrt(FD4a[j, k]);
							FD5dir[j, SelectedDOF, k] = Math.Sqrt(FD5a[j, k]);
							FD6dir[j, SelectedDOF, k] = Math.Sqrt(FD6a[j, k]);
							FD7dir[j, SelectedDOF, k] = Math.Sqrt(FD7a[j, k]);
							FD8dir[j, SelectedDOF, k] = Math.Sqrt(FD8a[j, k]);
							FD9dir[j, SelectedDOF, k] = Math.Sqrt(FD9a[j, k]);
							FD7Ldir[j, SelectedDOF, k] = Math.Sqrt(FD7La[j, k]);
							FD8Ldir[j, SelectedDOF, k] = Math.Sqrt(FD8La[j, k]);
							FD9Ldir[j, SelectedDOF, k] = Math.Sqrt(FD9La[j, k]);
							FD1a[j, k] = 0.0;
							FD2a[j, k] = 0.0;
							FD3a[j, k] = 0.0;
							FD4a[j, k] = 0.0;
							FD5a[j, k] = 0.0;
							FD6a[j, k] = 0.0;
							FD7a[j, k] = 0.0;
							FD8a[j, k] = 0.0;
							FD9a[j, k] = 0.0;
							FD7La[j, k] = 0.0;
							FD8La[j, k] = 0.0;
							FD9La[j, k] = 0.0;
						}
					}
					int num11 = StructuralModelAnalysisBridge.GetStoryNumbers();
					for (int l = 1; l <= num11; l++)
					{
						PTdir[l, SelectedDOF] = Math.Sqrt(array[l]);
						VxTdir[l, SelectedDOF] = Math.Sqrt(array3[l]);
						VyTdir[l, SelectedDOF] = Math.Sqrt(array5[l]);
						TTdir[l, SelectedDOF] = Math.Sqrt(array7[l]);
						MxTdir[l, SelectedDOF] = Math.Sqrt(array9[l]);
						MyTdir[l, SelectedDOF] = Math.Sqrt(array11[l]);
						PBdir[l, SelectedDOF] = Math.Sqrt(array2[l]);
						VxBdir[l, SelectedDOF] = Math.Sqrt(array4[l]);
						VyBdir[l, SelectedDOF] = Math.Sqrt(array6[l]);
						TBdir[l, SelectedDOF] = Math.Sqrt(array8[l]);
						MxBdir[l, SelectedDOF] = Math.Sqrt(array10[l]);
						MyBdir[l, SelectedDOF] = Math.Sqrt(array12[l]);
					}
				}
				// Code 1 has already written its results, so only code 2 goes on. Any other code
				// that reaches this point returns without changing the *dir arrays.
				if (ModalEqComb != 2)
				{
					return;
				}
				int num12 = ModeNo - 1;
				for (int i = 0; i <= num12; i++)
				{
					int num13 = StructuralModelAnalysisBridge.GetJointCount() - 1;
					for (int j = 0; j <= num13; j++)
					{
						// Absolute sum adds up |value| for each mode with no square root. Example:
						// 3 and -4 give 7, which is never less than the SRSS result of 5.
						JDDa[j, 0] += Math.Abs(JDD[j, i, 0]);
						JDDa[j, 1] += Math.Abs(JDD[j, i, 1]);
						int num14 = 5;
						for (int k = 0; k <= num14; k++)
						{
							JDa[j, k] += Math.Abs(JD[j, i, k]);
							JRa[j, k] += Math.Abs(JR[j, i, k]);
						}
					}
					int num15 = StructuralModelAnalysisBridge.GetFrameCount() - 1;
					for (int j = 0; j <= num15; j++)
					{
						int num16 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(j + 1);
						for (int k = 0; k <= num16; k++)
						{
							FD1a[j, k] += Math.Abs(FD1[j, i, k]);
							FD2a[j, k] += Math.Abs(FD2[j, i, k]);
							FD3a[j, k] += Math.Abs(FD3[j, i, k]);
							FD4a[j, k] += Math.Abs(FD4[j, i, k]);
							FD5a[j, k] += Math.Abs(FD5[j, i, k]);
							FD6a[j, k] += Math.Abs(FD6[j, i, k]);
							FD7a[j, k] += Math.Abs(FD7[j, i, k]);
							FD8a[j, k] += Math.Abs(FD8[j, i, k]);
							FD9a[j, k] += Math.Abs(FD9[j, i, k]);
							FD7La[j, k] += Math.Abs(FD7L[j, i, k]);
							FD8La[j, k] += Math.Abs(FD8L[j, i, k]);
							FD9La[j, k] += Math.Abs(FD9L[j, i, k]);
						}
					}
					int num17 = StructuralModelAnalysisBridge.GetStoryNumbers();
					for (int l = 1; l <= num17; l++)
					{
						array[l] += Math.Abs(PStoryForcesT[i, l]);
						array3[l] += Math.Abs(VxStoryForcesT[i, l]);
						array5[l] += Math.Abs(VyStoryForcesT[i, l]);
						array7[l] += Math.Abs(TStoryForcesT[i, l]);
						array9[l] += Math.Abs(MxStoryForcesT[i, l]);
						array11[l] += Math.Abs(MyStoryForcesT[i, l]);
						array2[l] += Math.Abs(PStoryForcesB[i, l]);
						array4[l] += Math.Abs(VxStoryForcesB[i, l]);
						array6[l] += Math.Abs(VyStoryForcesB[i, l]);
						array8[l] += Math.Abs(TStoryForcesB[i, l]);
						array10[l] += Math.Abs(MxStoryForcesB[i, l]);
						array12[l] += Math.Abs(MyStoryForcesB[i, l]);
					}
				}
				int num18 = StructuralModelAnalysisBridge.GetJointCount() - 1;
				for (int j = 0; j <= num18; j++)
				{
					// The sums are written as they stand, with no square root, and the
					// accumulators are then reset exactly as in the SRSS branch.
					JDDdir[j, SelectedDOF, 0] = JDDa[j, 0];
					JDDdir[j, SelectedDOF, 1] = JDDa[j, 1];
					JDDa[j, 0] = 0.0;
					JDDa[j, 1] = 0.0;
					int num19 = 5;
					for (int k = 0; k <= num19; k++)
					{
						JDdir[j, SelectedDOF, k] = JDa[j, k];
						JRdir[j, SelectedDOF, k] = JRa[j, k];
						JDa[j, k] = 0.0;
						JRa[j, k] = 0.0;
					}
				}
				int num20 = StructuralModelAnalysisBridge.GetFrameCount() - 1;
				for (int j = 0; j <= num20; j++)
				{
					int num21 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(j + 1);
					for (int k = 0; k <= num21; k++)
					{
						FD1dir[j, SelectedDOF, k] = FD1a[j, k];
						FD2dir[j, SelectedDOF, k] = FD2a[j, k];
						FD3dir[j, SelectedDOF, k] = FD3a[j, k];
						FD4dir[j, SelectedDOF, k] = FD4a[j, k];
						FD5dir[j, SelectedDOF, k] = FD5a[j, k];
						FD6dir[j, SelectedDOF, k] = FD6a[j, k];
						FD7dir[j, SelectedDOF, k] = FD7a[j, k];
						FD8dir[j, SelectedDOF, k] = FD8a[j, k];
						FD9dir[j, SelectedDOF, k] = FD9a[j, k];
						FD7Ldir[j, SelectedDOF, k] = FD7La[j, k];
						FD8Ldir[j, SelectedDOF, k] = FD8La[j, k];
						FD9Ldir[j, SelectedDOF, k] = FD9La[j, k];
						FD1a[j, k] = 0.0;
						FD2a[j, k] = 0.0;
						FD3a[j, k] = 0.0;
						FD4a[j, k] = 0.0;
						FD5a[j, k] = 0.0;
						FD6a[j, k] = 0.0;
						FD7a[j, k] = 0.0;
						FD8a[j, k] = 0.0;
						FD9a[j, k] = 0.0;
						FD7La[j, k] = 0.0;
						FD8La[j, k] = 0.0;
						FD9La[j, k] = 0.0;
					}
				}
				int num22 = StructuralModelAnalysisBridge.GetStoryNumbers();
				for (int l = 1; l <= num22; l++)
				{
					PTdir[l, SelectedDOF] = array[l];
					VxTdir[l, SelectedDOF] = array3[l];
					VyTdir[l, SelectedDOF] = array5[l];
					TTdir[l, SelectedDOF] = array7[l];
					MxTdir[l, SelectedDOF] = array9[l];
					MyTdir[l, SelectedDOF] = array11[l];
					PBdir[l, SelectedDOF] = array2[l];
					VxBdir[l, SelectedDOF] = array4[l];
					VyBdir[l, SelectedDOF] = array6[l];
					TBdir[l, SelectedDOF] = array8[l];
					MxBdir[l, SelectedDOF] = array10[l];
					MyBdir[l, SelectedDOF] = array12[l];
				}
			}
		}
	}
}
