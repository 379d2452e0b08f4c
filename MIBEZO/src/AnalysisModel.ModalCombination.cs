/*
 * Combines per-mode response results into one envelope for a single excitation direction of a
 * response-spectrum analysis. ModalCombination first records the direction, then hands the CQC and
 * extended rules to other methods. It handles two rules itself: a square root of the sum of
 * squares (ModalEqComb 1) and an absolute sum (ModalEqComb 2). Joint and frame-station values
 * build up in shared accumulator fields (JDa, FD1a, ...) and story values in local arrays, and the
 * results are written into the SelectedDOF slot of the ...dir arrays. The two participation
 * helpers rotate paired X/Y modal participation factors through an angle.
 */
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
		/// Projects the pair (gx, gy) onto axes turned by angleDeg: DOF 0 or 3 gets the first
		/// rotated component, DOF 1 or 4 the second, and every other DOF gets 0. For example, with
		/// angle 30, gx = 2 and gy = 0, DOF 0 returns 2·0.866 = 1.732 and DOF 1 returns −2·0.5 =
		/// −1.
		/// </summary>
		private double RsRotatedParticipation(double gx, double gy, int selectedDof, double angleDeg)
		{
			// Angles within CbPdTol of zero return the raw component directly, so an unrotated
			// case is exact and the trig calls are skipped.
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
				// The second axis sits 90° ahead of the first; at 90°, gx = 1 and gy = 0 give DOF
				// 0 ≈ 0 and DOF 1 = −1.
				return (0.0 - gx) * sinAngle + gy * cosAngle;
			}
			return 0.0;
		}

		/// <summary>
		/// Reads the participation factors of one mode from Modals.ModalL. Translational DOFs 0/1
		/// rotate the pair at indices 0 and 1, and rotational DOFs 3/4 rotate the pair at 3 and 4.
		/// Any other DOF, such as 2 or 5, comes back unrotated straight from the table.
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

		private void ModalCombination(int ModeNo, int ModalEqComb, int SelectedDOF, int ModalNo, double damping)
		{
			// This call comes before any branch, so the direction is noted for every rule,
			// including the ones handed to other methods.
			NoteRsDirection(ModalNo, ModeNo, ModalEqComb, damping, SelectedDOF);
			// Checked context makes integer overflow throw; here it covers only counts and index
			// arithmetic such as ModeNo - 1 and count + 1.
			checked
			{
				// CQC runs only while the rigid split is inactive; with it active, rule 0 falls to
				// the extended branch below because 0 is not 2.
				if (ModalEqComb == 0 && !RsRigidSplitActive())
				{
					ModalCombinationCqc(ModalNo, ModeNo, SelectedDOF, damping);
                    return;
				}
				// Rule 2 never takes this branch, even with the split active, so the absolute sum
				// is always computed here. A rule value matching no branch (for example 6 without
				// the split) reaches the return after the SRSS block having written nothing.
				if (ModalEqComb == 3 || ModalEqComb == 4 || ModalEqComb == 5 || (ModalEqComb != 2 && RsRigidSplitActive()))
				{
					ModalCombinationExtended(ModalNo, ModeNo, SelectedDOF, damping, ModalEqComb);
					return;
				}
				// The story arrays are indexed by story number starting at 1, so each gets length
				// stories + 1 and slot 0 is never used. Even numbers (pTopSums, vxTopSums, ...) hold
				// top-of-story sums and the others hold bottom-of-story sums.
				double[] pTopSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] pBottomSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] vxTopSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] vxBottomSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] vyTopSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] vyBottomSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] tTopSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] tBottomSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] mxTopSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] mxBottomSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] myTopSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				double[] myBottomSums = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
				// Squares are summed over modes 0 to ModeNo-1 and square-rooted afterwards; two
				// modes giving 3 and 4 at a joint accumulate 25 and store 5.
				if (ModalEqComb == 1)
				{
					int num = ModeNo - 1;
					for (int i = 0; i <= num; i++)
					{
						// The joint count is reread from the bridge on every mode pass.
						int lastJoint = StructuralModelAnalysisBridge.GetJointCount() - 1;
						for (int j = 0; j <= lastJoint; j++)
						{
							JDDa[j, 0] += JDD[j, i, 0] * JDD[j, i, 0];
							JDDa[j, 1] += JDD[j, i, 1] * JDD[j, i, 1];
							// Joints carry six components (0 to 5) in JD and JR, while JDD carries
							// only two.
							int lastDof = 5;
							for (int k = 0; k <= lastDof; k++)
							{
								JDa[j, k] += JD[j, i, k] * JD[j, i, k];
								JRa[j, k] += JR[j, i, k] * JR[j, i, k];
							}
						}
						int lastFrame = StructuralModelAnalysisBridge.GetFrameCount() - 1;
						for (int j = 0; j <= lastFrame; j++)
						{
							// The bridge takes 1-based frame numbers, hence j + 1. The station
							// loop is inclusive, so a frame with sectionCount n has n + 1
							// stations.
							int sectionCount = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(j + 1);
							for (int k = 0; k <= sectionCount; k++)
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
						int storyCount = StructuralModelAnalysisBridge.GetStoryNumbers();
						// Stories run 1 to storyCount, matching the unused slot 0 of the local
						// sums.
						for (int l = 1; l <= storyCount; l++)
						{
							pTopSums[l] += PStoryForcesT[i, l] * PStoryForcesT[i, l];
							vxTopSums[l] += VxStoryForcesT[i, l] * VxStoryForcesT[i, l];
							vyTopSums[l] += VyStoryForcesT[i, l] * VyStoryForcesT[i, l];
							tTopSums[l] += TStoryForcesT[i, l] * TStoryForcesT[i, l];
							mxTopSums[l] += MxStoryForcesT[i, l] * MxStoryForcesT[i, l];
							myTopSums[l] += MyStoryForcesT[i, l] * MyStoryForcesT[i, l];
							pBottomSums[l] += PStoryForcesB[i, l] * PStoryForcesB[i, l];
							vxBottomSums[l] += VxStoryForcesB[i, l] * VxStoryForcesB[i, l];
							vyBottomSums[l] += VyStoryForcesB[i, l] * VyStoryForcesB[i, l];
							tBottomSums[l] += TStoryForcesB[i, l] * TStoryForcesB[i, l];
							mxBottomSums[l] += MxStoryForcesB[i, l] * MxStoryForcesB[i, l];
							myBottomSums[l] += MyStoryForcesB[i, l] * MyStoryForcesB[i, l];
						}
					}
					// After all modes are summed, each accumulator's square root goes to the
					// direction slot and the accumulator is reset. The accumulators are fields
					// shared across calls, so skipping the reset would carry this direction's sums
					// into the next one.
					int num7 = StructuralModelAnalysisBridge.GetJointCount() - 1;
					for (int j = 0; j <= num7; j++)
					{
						JDDdir[j, SelectedDOF, 0] = Math.Sqrt(JDDa[j, 0]);
						JDDdir[j, SelectedDOF, 1] = Math.Sqrt(JDDa[j, 1]);
						JDDa[j, 0] = 0.0;
						JDDa[j, 1] = 0.0;
						int lastDof = 5;
						for (int k = 0; k <= lastDof; k++)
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
						int sectionCount = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(j + 1);
						for (int k = 0; k <= sectionCount; k++)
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
					// Story sums are locals created fresh on each call, so they are read here
					// without any reset.
					int num11 = StructuralModelAnalysisBridge.GetStoryNumbers();
					for (int l = 1; l <= num11; l++)
					{
						PTdir[l, SelectedDOF] = Math.Sqrt(pTopSums[l]);
						VxTdir[l, SelectedDOF] = Math.Sqrt(vxTopSums[l]);
						VyTdir[l, SelectedDOF] = Math.Sqrt(vyTopSums[l]);
						TTdir[l, SelectedDOF] = Math.Sqrt(tTopSums[l]);
						MxTdir[l, SelectedDOF] = Math.Sqrt(mxTopSums[l]);
						MyTdir[l, SelectedDOF] = Math.Sqrt(myTopSums[l]);
						PBdir[l, SelectedDOF] = Math.Sqrt(pBottomSums[l]);
						VxBdir[l, SelectedDOF] = Math.Sqrt(vxBottomSums[l]);
						VyBdir[l, SelectedDOF] = Math.Sqrt(vyBottomSums[l]);
						TBdir[l, SelectedDOF] = Math.Sqrt(tBottomSums[l]);
						MxBdir[l, SelectedDOF] = Math.Sqrt(mxBottomSums[l]);
						MyBdir[l, SelectedDOF] = Math.Sqrt(myBottomSums[l]);
					}
				}
				// Rule 1 ends here; only rule 2 goes on to the absolute-sum pass.
				if (ModalEqComb != 2)
				{
					return;
				}
				// Absolute values are summed over all modes with no root, so modes giving −3 and 4
				// yield 7, where the SRSS above would give 5.
				int num12 = ModeNo - 1;
				for (int i = 0; i <= num12; i++)
				{
					int lastJoint = StructuralModelAnalysisBridge.GetJointCount() - 1;
					for (int j = 0; j <= lastJoint; j++)
					{
						JDDa[j, 0] += Math.Abs(JDD[j, i, 0]);
						JDDa[j, 1] += Math.Abs(JDD[j, i, 1]);
						int lastDof = 5;
						for (int k = 0; k <= lastDof; k++)
						{
							JDa[j, k] += Math.Abs(JD[j, i, k]);
							JRa[j, k] += Math.Abs(JR[j, i, k]);
						}
					}
					int lastFrame = StructuralModelAnalysisBridge.GetFrameCount() - 1;
					for (int j = 0; j <= lastFrame; j++)
					{
						int sectionCount = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(j + 1);
						for (int k = 0; k <= sectionCount; k++)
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
					int storyCount = StructuralModelAnalysisBridge.GetStoryNumbers();
					for (int l = 1; l <= storyCount; l++)
					{
						pTopSums[l] += Math.Abs(PStoryForcesT[i, l]);
						vxTopSums[l] += Math.Abs(VxStoryForcesT[i, l]);
						vyTopSums[l] += Math.Abs(VyStoryForcesT[i, l]);
						tTopSums[l] += Math.Abs(TStoryForcesT[i, l]);
						mxTopSums[l] += Math.Abs(MxStoryForcesT[i, l]);
						myTopSums[l] += Math.Abs(MyStoryForcesT[i, l]);
						pBottomSums[l] += Math.Abs(PStoryForcesB[i, l]);
						vxBottomSums[l] += Math.Abs(VxStoryForcesB[i, l]);
						vyBottomSums[l] += Math.Abs(VyStoryForcesB[i, l]);
						tBottomSums[l] += Math.Abs(TStoryForcesB[i, l]);
						mxBottomSums[l] += Math.Abs(MxStoryForcesB[i, l]);
						myBottomSums[l] += Math.Abs(MyStoryForcesB[i, l]);
					}
				}
				// Absolute sums are copied unchanged into the direction slot and the shared
				// accumulators are zeroed for the next call, as in the SRSS path.
				int num18 = StructuralModelAnalysisBridge.GetJointCount() - 1;
				for (int j = 0; j <= num18; j++)
				{
					JDDdir[j, SelectedDOF, 0] = JDDa[j, 0];
					JDDdir[j, SelectedDOF, 1] = JDDa[j, 1];
					JDDa[j, 0] = 0.0;
					JDDa[j, 1] = 0.0;
					int lastDof = 5;
					for (int k = 0; k <= lastDof; k++)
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
					// Station bounds are recomputed per frame, so a frame's slots past its own
					// sectionCount are neither written nor reset here.
					int sectionCount = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(j + 1);
					for (int k = 0; k <= sectionCount; k++)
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
				// Story results go to both top (T) and bottom (B) arrays at index [story,
				// SelectedDOF], again from story 1 upward.
				int num22 = StructuralModelAnalysisBridge.GetStoryNumbers();
				for (int l = 1; l <= num22; l++)
				{
					PTdir[l, SelectedDOF] = pTopSums[l];
					VxTdir[l, SelectedDOF] = vxTopSums[l];
					VyTdir[l, SelectedDOF] = vyTopSums[l];
					TTdir[l, SelectedDOF] = tTopSums[l];
					MxTdir[l, SelectedDOF] = mxTopSums[l];
					MyTdir[l, SelectedDOF] = myTopSums[l];
					PBdir[l, SelectedDOF] = pBottomSums[l];
					VxBdir[l, SelectedDOF] = vxBottomSums[l];
					VyBdir[l, SelectedDOF] = vyBottomSums[l];
					TBdir[l, SelectedDOF] = tBottomSums[l];
					MxBdir[l, SelectedDOF] = mxBottomSums[l];
					MyBdir[l, SelectedDOF] = myBottomSums[l];
				}
			}
		}
	}
}
