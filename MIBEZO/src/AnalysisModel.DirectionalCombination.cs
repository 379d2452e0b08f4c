/*
 * Merges analysis results computed separately for each excitation direction, and through the
 * helper methods for each mode, into one magnitude per quantity. The combination is either the
 * square root of the sum of squares or the sum of absolute values, chosen by an integer code.
 * DirectionalCombination is the main path: it drains the per-direction joint, frame-section and
 * story buffers into accumulators and publishes the combined values into Globals and FrameResults
 * under selectedLoadDPattern. It then derives per-story maximum and average joint displacements
 * and drifts from the values it just published. The field accumulators and per-direction buffers
 * persist between calls and are set back to zero once read, while EnsureJointLoadScratchCapacity
 * and Grow2D enlarge a family of joint-by-pattern arrays together.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
		/// <summary>
		/// Combines the per-direction results of the current load pattern into one value per
		/// quantity and stores them at index selectedLoadDPattern. Codes 0 and 1 use the square
		/// root of the sum of squares and code 2 the sum of absolute values; for two directions
		/// giving 3 and -4, the first rule yields 5 and the second 7. Any other code writes no
		/// combined results, and the story statistics at the end are then built from whatever
		/// Globals already holds for this pattern.
		/// </summary>
		private void DirectionalCombination(int DirNo, int ModalEqCombD)
		{
			// These story accumulators are local and start at zero on every call, so unlike the
			// field accumulators they need no reset. They have one extra slot because the
			// combination loops count stories from 1 and never fill index 0.
			double[] Pw1 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] Pw1B = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] V2w = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] V2wB = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] V3w = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] V3wB = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] T = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] TB = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] M2 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] M2B = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] M3 = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			double[] M3B = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
			// Code 0 calls ApplyCqc3BeforeSrss before any buffer is read, then shares the
			// square-root branch below with code 1.
			if (ModalEqCombD == 0)
				ApplyCqc3BeforeSrss();

			int dir;
			int joint;
			int dof;
			int frame;
			int section;
			int story;
			double[,] U = null;
			int[,] UN = null;
			double[,] SD = null;
			int[,] SDN = null;
			double[,] UA = null;
			double[,] SA = null;
			int ii;
			if (ModalEqCombD == 0 || ModalEqCombD == 1)
			{
				// The squares from every direction are summed into the field accumulators, and
				// each per-direction entry is zeroed right after it is read so the buffers start
				// empty for the next pattern.
				for (dir = 0; dir < DirNo; dir++)
				{
					joint = 0;
					while (joint < StructuralModelAnalysisBridge.GetJointCount())
					{
						// JDDa holds two components per joint, filled from the first two entries
						// of JDDdir.
						JDDa[joint, 0] += JDDdir[joint, dir, 0] * JDDdir[joint, dir, 0];
						JDDa[joint, 1] += JDDdir[joint, dir, 1] * JDDdir[joint, dir, 1];
						JDDdir[joint, dir, 0] = 0.0;
						JDDdir[joint, dir, 1] = 0.0;
						// Six entries per joint are handled for both the JD displacement and the
						// JR reaction buffers.
						for (dof = 0; dof < 6; dof++)
						{
							JDa[joint, dof] += JDdir[joint, dir, dof] * JDdir[joint, dir, dof];
							JRa[joint, dof] += JRdir[joint, dir, dof] * JRdir[joint, dir, dof];
							JDdir[joint, dir, dof] = 0.0;
							JRdir[joint, dir, dof] = 0.0;
						}
						joint++;
					}
					frame = 0;
					while (frame < StructuralModelAnalysisBridge.GetFrameCount())
					{
						section = 0;
						// Section indices run from 0 up to and including the count returned for
						// the frame. That count is looked up with the 1-based frame number, while
						// the local arrays use the 0-based one.
						while (section <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame + 1))
						{
							FD1a[frame, section] += FD1dir[frame, dir, section] * FD1dir[frame, dir, section];
							FD2a[frame, section] += FD2dir[frame, dir, section] * FD2dir[frame, dir, section];
							FD3a[frame, section] += FD3dir[frame, dir, section] * FD3dir[frame, dir, section];
							FD4a[frame, section] += FD4dir[frame, dir, section] * FD4dir[frame, dir, section];
							FD5a[frame, section] += FD5dir[frame, dir, section] * FD5dir[frame, dir, section];
							FD6a[frame, section] += FD6dir[frame, dir, section] * FD6dir[frame, dir, section];
							FD7a[frame, section] += FD7dir[frame, dir, section] * FD7dir[frame, dir, section];
							FD8a[frame, section] += FD8dir[frame, dir, section] * FD8dir[frame, dir, section];
							FD9a[frame, section] += FD9dir[frame, dir, section] * FD9dir[frame, dir, section];
							FD7La[frame, section] += FD7Ldir[frame, dir, section] * FD7Ldir[frame, dir, section];
							FD8La[frame, section] += FD8Ldir[frame, dir, section] * FD8Ldir[frame, dir, section];
							FD9La[frame, section] += FD9Ldir[frame, dir, section] * FD9Ldir[frame, dir, section];
							FD1dir[frame, dir, section] = 0.0;
							FD2dir[frame, dir, section] = 0.0;
							FD3dir[frame, dir, section] = 0.0;
							FD4dir[frame, dir, section] = 0.0;
							FD5dir[frame, dir, section] = 0.0;
							FD6dir[frame, dir, section] = 0.0;
							FD7dir[frame, dir, section] = 0.0;
							FD8dir[frame, dir, section] = 0.0;
							FD9dir[frame, dir, section] = 0.0;
							FD7Ldir[frame, dir, section] = 0.0;
							FD8Ldir[frame, dir, section] = 0.0;
							FD9Ldir[frame, dir, section] = 0.0;
							section++;
						}
						frame++;
					}
					story = 1;
					while (story <= StructuralModelAnalysisBridge.GetStoryNumbers())
					{
						// Each story quantity has separate T and B buffers, and each one is
						// reduced into its own local sum.
						Pw1[story] += PTdir[story, dir] * PTdir[story, dir];
						V2w[story] += VxTdir[story, dir] * VxTdir[story, dir];
						V3w[story] += VyTdir[story, dir] * VyTdir[story, dir];
						T[story] += TTdir[story, dir] * TTdir[story, dir];
						M2[story] += MxTdir[story, dir] * MxTdir[story, dir];
						M3[story] += MyTdir[story, dir] * MyTdir[story, dir];
						Pw1B[story] += PBdir[story, dir] * PBdir[story, dir];
						V2wB[story] += VxBdir[story, dir] * VxBdir[story, dir];
						V3wB[story] += VyBdir[story, dir] * VyBdir[story, dir];
						TB[story] += TBdir[story, dir] * TBdir[story, dir];
						M2B[story] += MxBdir[story, dir] * MxBdir[story, dir];
						M3B[story] += MyBdir[story, dir] * MyBdir[story, dir];
						PTdir[story, dir] = 0.0;
						VxTdir[story, dir] = 0.0;
						VyTdir[story, dir] = 0.0;
						TTdir[story, dir] = 0.0;
						MxTdir[story, dir] = 0.0;
						MyTdir[story, dir] = 0.0;
						PBdir[story, dir] = 0.0;
						VxBdir[story, dir] = 0.0;
						VyBdir[story, dir] = 0.0;
						TBdir[story, dir] = 0.0;
						MxBdir[story, dir] = 0.0;
						MyBdir[story, dir] = 0.0;
						story++;
					}
				}
				// Square roots of the summed squares are written to Globals with joint indices
				// starting at 0. The accumulators are then reset, because they are fields that
				// keep their values between calls.
				joint = 0;
				while (joint < StructuralModelAnalysisBridge.GetJointCount())
				{
					Globals.UDriftAllPattern[0, selectedLoadDPattern, joint] = Math.Sqrt(JDDa[joint, 0]);
					Globals.UDriftAllPattern[1, selectedLoadDPattern, joint] = Math.Sqrt(JDDa[joint, 1]);
					JDDa[joint, 0] = 0.0;
					JDDa[joint, 1] = 0.0;
					dof = 0;
					while (dof < 6)
					{
						Globals.UDispAllPattern[dof, selectedLoadDPattern, joint] = Math.Sqrt(JDa[joint, dof]);
						Globals.PNodeReactions[dof, selectedLoadDPattern, joint] = Math.Sqrt(JRa[joint, dof]);
						JDa[joint, dof] = 0.0;
						JRa[joint, dof] = 0.0;
						dof++;
					}
					joint++;
				}
				// FrameResults is indexed by the 1-based frame number, hence frame + 1, while the
				// accumulators use the 0-based index.
				frame = 0;
				while (frame < StructuralModelAnalysisBridge.GetFrameCount())
				{
					section = 0;
					while (section <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame + 1))
					{
						StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD1a[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD2a[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD3a[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD4a[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD5a[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD6a[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue7[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD7a[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue8[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD8a[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue9[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD9a[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue7L[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD7La[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue8L[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD8La[frame, section]);
						StructuralModelAnalysisBridge.FrameResults.ResultValue9L[frame + 1, selectedLoadDPattern, section] = Math.Sqrt(FD9La[frame, section]);
						FD1a[frame, section] = 0.0;
						FD2a[frame, section] = 0.0;
						FD3a[frame, section] = 0.0;
						FD4a[frame, section] = 0.0;
						FD5a[frame, section] = 0.0;
						FD6a[frame, section] = 0.0;
						FD7a[frame, section] = 0.0;
						FD8a[frame, section] = 0.0;
						FD9a[frame, section] = 0.0;
						FD7La[frame, section] = 0.0;
						FD8La[frame, section] = 0.0;
						FD9La[frame, section] = 0.0;
						section++;
					}
					frame++;
				}
				story = 1;
				while (story <= StructuralModelAnalysisBridge.GetStoryNumbers())
				{
					Globals.PStoryForcesT[selectedLoadDPattern, story] = Math.Sqrt(Pw1[story]);
					Globals.PStoryForcesB[selectedLoadDPattern, story] = Math.Sqrt(Pw1B[story]);
					Globals.VxStoryForcesT[selectedLoadDPattern, story] = Math.Sqrt(V2w[story]);
					Globals.VxStoryForcesB[selectedLoadDPattern, story] = Math.Sqrt(V2wB[story]);
					Globals.VyStoryForcesT[selectedLoadDPattern, story] = Math.Sqrt(V3w[story]);
					Globals.VyStoryForcesB[selectedLoadDPattern, story] = Math.Sqrt(V3wB[story]);
					Globals.TStoryForcesT[selectedLoadDPattern, story] = Math.Sqrt(T[story]);
					Globals.TStoryForcesB[selectedLoadDPattern, story] = Math.Sqrt(TB[story]);
					Globals.MxStoryForcesT[selectedLoadDPattern, story] = Math.Sqrt(M2[story]);
					Globals.MxStoryForcesB[selectedLoadDPattern, story] = Math.Sqrt(M2B[story]);
					Globals.MyStoryForcesT[selectedLoadDPattern, story] = Math.Sqrt(M3[story]);
					Globals.MyStoryForcesB[selectedLoadDPattern, story] = Math.Sqrt(M3B[story]);
					story++;
				}
			}
			// Code 2 mirrors the square-root branch step for step, but it sums absolute values and
			// publishes the sums directly with no square root.
			if (ModalEqCombD == 2)
			{
				dir = 0;
				while (dir < DirNo)
				{
					joint = 0;
					while (joint < StructuralModelAnalysisBridge.GetJointCount())
					{
						JDDa[joint, 0] += Math.Abs(JDDdir[joint, dir, 0]);
						JDDa[joint, 1] += Math.Abs(JDDdir[joint, dir, 1]);
						JDDdir[joint, dir, 0] = 0.0;
						JDDdir[joint, dir, 1] = 0.0;
						for (dof = 0; dof < 6; dof++)
						{
							JDa[joint, dof] += Math.Abs(JDdir[joint, dir, dof]);
							JRa[joint, dof] += Math.Abs(JRdir[joint, dir, dof]);
							JDdir[joint, dir, dof] = 0.0;
							JRdir[joint, dir, dof] = 0.0;
						}
						joint++;
					}
					frame = 0;
					while (frame < StructuralModelAnalysisBridge.GetFrameCount())
					{
						section = 0;
						while (section <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame + 1))
						{
							FD1a[frame, section] += Math.Abs(FD1dir[frame, dir, section]);
							FD2a[frame, section] += Math.Abs(FD2dir[frame, dir, section]);
							FD3a[frame, section] += Math.Abs(FD3dir[frame, dir, section]);
							FD4a[frame, section] += Math.Abs(FD4dir[frame, dir, section]);
							FD5a[frame, section] += Math.Abs(FD5dir[frame, dir, section]);
							FD6a[frame, section] += Math.Abs(FD6dir[frame, dir, section]);
							FD7a[frame, section] += Math.Abs(FD7dir[frame, dir, section]);
							FD8a[frame, section] += Math.Abs(FD8dir[frame, dir, section]);
							FD9a[frame, section] += Math.Abs(FD9dir[frame, dir, section]);
							FD7La[frame, section] += Math.Abs(FD7Ldir[frame, dir, section]);
							FD8La[frame, section] += Math.Abs(FD8Ldir[frame, dir, section]);
							FD9La[frame, section] += Math.Abs(FD9Ldir[frame, dir, section]);
							FD1dir[frame, dir, section] = 0.0;
							FD2dir[frame, dir, section] = 0.0;
							FD3dir[frame, dir, section] = 0.0;
							FD4dir[frame, dir, section] = 0.0;
							FD5dir[frame, dir, section] = 0.0;
							FD6dir[frame, dir, section] = 0.0;
							FD7dir[frame, dir, section] = 0.0;
							FD8dir[frame, dir, section] = 0.0;
							FD9dir[frame, dir, section] = 0.0;
							FD7Ldir[frame, dir, section] = 0.0;
							FD8Ldir[frame, dir, section] = 0.0;
							FD9Ldir[frame, dir, section] = 0.0;
							section++;
						}
						frame++;
					}
					story = 1;
					while (story <= StructuralModelAnalysisBridge.GetStoryNumbers())
					{
						Pw1[story] += Math.Abs(PTdir[story, dir]);
						V2w[story] += Math.Abs(VxTdir[story, dir]);
						V3w[story] += Math.Abs(VyTdir[story, dir]);
						T[story] += Math.Abs(TTdir[story, dir]);
						M2[story] += Math.Abs(MxTdir[story, dir]);
						M3[story] += Math.Abs(MyTdir[story, dir]);
						Pw1B[story] += Math.Abs(PBdir[story, dir]);
						V2wB[story] += Math.Abs(VxBdir[story, dir]);
						V3wB[story] += Math.Abs(VyBdir[story, dir]);
						TB[story] += Math.Abs(TBdir[story, dir]);
						M2B[story] += Math.Abs(MxBdir[story, dir]);
						M3B[story] += Math.Abs(MyBdir[story, dir]);
						PTdir[story, dir] = 0.0;
						VxTdir[story, dir] = 0.0;
						VyTdir[story, dir] = 0.0;
						TTdir[story, dir] = 0.0;
						MxTdir[story, dir] = 0.0;
						MyTdir[story, dir] = 0.0;
						PBdir[story, dir] = 0.0;
						VxBdir[story, dir] = 0.0;
						VyBdir[story, dir] = 0.0;
						TBdir[story, dir] = 0.0;
						MxBdir[story, dir] = 0.0;
						MyBdir[story, dir] = 0.0;
						story++;
					}
					dir++;
				}
				// Values are copied unchanged, since an absolute sum is already the final combined
				// magnitude.
				joint = 0;
				while (joint < StructuralModelAnalysisBridge.GetJointCount())
				{
					Globals.UDriftAllPattern[0, selectedLoadDPattern, joint] = JDDa[joint, 0];
					Globals.UDriftAllPattern[1, selectedLoadDPattern, joint] = JDDa[joint, 1];
					JDDa[joint, 0] = 0.0;
					JDDa[joint, 1] = 0.0;
					dof = 0;
					while (dof < 6)
					{
						Globals.UDispAllPattern[dof, selectedLoadDPattern, joint] = JDa[joint, dof];
						Globals.PNodeReactions[dof, selectedLoadDPattern, joint] = JRa[joint, dof];
						JDa[joint, dof] = 0.0;
						JRa[joint, dof] = 0.0;
						dof++;
					}
					joint++;
				}
				frame = 0;
				while (frame < StructuralModelAnalysisBridge.GetFrameCount())
				{
					section = 0;
					while (section <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame + 1))
					{
						StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame + 1, selectedLoadDPattern, section] = FD1a[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame + 1, selectedLoadDPattern, section] = FD2a[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame + 1, selectedLoadDPattern, section] = FD3a[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame + 1, selectedLoadDPattern, section] = FD4a[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame + 1, selectedLoadDPattern, section] = FD5a[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame + 1, selectedLoadDPattern, section] = FD6a[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue7[frame + 1, selectedLoadDPattern, section] = FD7a[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue8[frame + 1, selectedLoadDPattern, section] = FD8a[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue9[frame + 1, selectedLoadDPattern, section] = FD9a[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue7L[frame + 1, selectedLoadDPattern, section] = FD7La[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue8L[frame + 1, selectedLoadDPattern, section] = FD8La[frame, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue9L[frame + 1, selectedLoadDPattern, section] = FD9La[frame, section];
						FD1a[frame, section] = 0.0;
						FD2a[frame, section] = 0.0;
						FD3a[frame, section] = 0.0;
						FD4a[frame, section] = 0.0;
						FD5a[frame, section] = 0.0;
						FD6a[frame, section] = 0.0;
						FD7a[frame, section] = 0.0;
						FD8a[frame, section] = 0.0;
						FD9a[frame, section] = 0.0;
						FD7La[frame, section] = 0.0;
						FD8La[frame, section] = 0.0;
						FD9La[frame, section] = 0.0;
						section++;
					}
					frame++;
				}
				story = 1;
				while (story <= StructuralModelAnalysisBridge.GetStoryNumbers())
				{
					Globals.PStoryForcesT[selectedLoadDPattern, story] = Pw1[story];
					Globals.PStoryForcesB[selectedLoadDPattern, story] = Pw1B[story];
					Globals.VxStoryForcesT[selectedLoadDPattern, story] = V2w[story];
					Globals.VxStoryForcesB[selectedLoadDPattern, story] = V2wB[story];
					Globals.VyStoryForcesT[selectedLoadDPattern, story] = V3w[story];
					Globals.VyStoryForcesB[selectedLoadDPattern, story] = V3wB[story];
					Globals.TStoryForcesT[selectedLoadDPattern, story] = T[story];
					Globals.TStoryForcesB[selectedLoadDPattern, story] = TB[story];
					Globals.MxStoryForcesT[selectedLoadDPattern, story] = M2[story];
					Globals.MxStoryForcesB[selectedLoadDPattern, story] = M2B[story];
					Globals.MyStoryForcesT[selectedLoadDPattern, story] = M3[story];
					Globals.MyStoryForcesB[selectedLoadDPattern, story] = M3B[story];
					story++;
				}
			}
			// Story statistics cover levels 0 through the story count inclusive, so level 0 is
			// included here even though the force loops above skip it.
			U = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
			// Joint numbers saved in UN and SDN are 1-based, so a 0 left here means no joint value
			// exceeded the initial zero at that level.
			UN = new int[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
			SD = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 2];
			SDN = new int[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 2];
			UA = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
			SA = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 2];
			int storyJointCount = 0;
			double value = 0.0;
			double jointZ = 0.0;
			// For each level, a joint is matched when its Z coordinate lies within TcAbsFloorN of
			// the story level value. Matching joints add to the sums in SA and UA and compete for
			// the largest magnitude in SD and U.
			for (int i2 = 0; i2 <= StructuralModelAnalysisBridge.GetStoryNumbers(); i2++)
			{
				storyJointCount = 0;
				for (int j2 = 1; j2 <= StructuralModelAnalysisBridge.GetJointCount(); j2++)
				{
					// GetZ takes the 1-based joint number, while the Globals arrays are read at j2
					// - 1.
					jointZ = StructuralModelAnalysisBridge.GetZ(j2);
					if (!(Math.Abs(jointZ - StructuralModelAnalysisBridge.GetStoryLevel(i2)) <= TcAbsFloorN))
					{
						continue;
					}
					storyJointCount++;
					value = Globals.UDriftAllPattern[0, selectedLoadDPattern, j2 - 1];
					SA[i2, 0] += value;
					// The comparison uses magnitudes but stores the signed value, and the strict
					// greater-than keeps the first joint on ties. For values 0.3, then -0.5, then
					// 0.5, SD ends as -0.5 and records the second joint's number.
					if (Math.Abs(value) > Math.Abs(SD[i2, 0]))
					{
						SD[i2, 0] = value;
						SDN[i2, 0] = j2;
					}
					value = Globals.UDriftAllPattern[1, selectedLoadDPattern, j2 - 1];
					SA[i2, 1] += value;
					if (Math.Abs(value) > Math.Abs(SD[i2, 1]))
					{
						SD[i2, 1] = value;
						SDN[i2, 1] = j2;
					}
					dof = 0;
					while (dof < 6)
					{
						value = Globals.UDispAllPattern[dof, selectedLoadDPattern, j2 - 1];
						UA[i2, dof] += value;
						if (Math.Abs(value) > Math.Abs(U[i2, dof]))
						{
							U[i2, dof] = value;
							UN[i2, dof] = j2;
						}
						dof++;
					}
				}
				// The sums become averages over the matched joints; with drifts 0.2 and 0.4 at two
				// joints, SA becomes 0.3.
				for (ii = 0; ii < 6; ii++)
				{
					UA[i2, ii] /= storyJointCount;
				}
				SA[i2, 0] /= storyJointCount;
				SA[i2, 1] /= storyJointCount;
			}
			// Publishes the per-level results under the current pattern, using index 0 of the last
			// dimension for the first drift component and 1 for the second.
			for (int k2 = 0; k2 <= StructuralModelAnalysisBridge.GetStoryNumbers(); k2++)
			{
				Globals.StoryDriftN[selectedLoadDPattern, k2, 0] = SDN[k2, 0];
				Globals.StoryDrift[selectedLoadDPattern, k2, 0] = SD[k2, 0];
				Globals.StoryDriftN[selectedLoadDPattern, k2, 1] = SDN[k2, 1];
				Globals.StoryDrift[selectedLoadDPattern, k2, 1] = SD[k2, 1];
				Globals.StoryAvgDrift[selectedLoadDPattern, k2, 0] = SA[k2, 0];
				Globals.StoryAvgDrift[selectedLoadDPattern, k2, 1] = SA[k2, 1];
				int l2 = 0;
				while (l2 < 6)
				{
					Globals.StoryMaxDisN[selectedLoadDPattern, k2, l2] = UN[k2, l2];
					Globals.StoryMaxDis[selectedLoadDPattern, k2, l2] = U[k2, l2];
					Globals.StoryAvgDis[selectedLoadDPattern, k2, l2] = UA[k2, l2];
					l2++;
				}
			}
		}

		/// <summary>
		/// Combines per-mode values row by row. ModalU is read as [row, mode] over the first n rows
		/// and first ModeNo columns, and each result goes to the shared field ModalUf. Code 1 gives
		/// the square root of the sum of squares and code 2 the sum of absolute values; a row with
		/// modes 1, -2 and 2 becomes 3 or 5. Any other code, including 0, leaves ModalUf unchanged.
		/// </summary>
		private void CombDisp(int ModeNo, int n, double[,] ModalU, int ModalEqComb)
		{
			if (ModalEqComb == 1)
			{
				for (int i = 0; i < n; i++)
				{
					double modeSquareSum = 0.0;
					for (int j = 0; j < ModeNo; j++)
						modeSquareSum += ModalU[i, j] * ModalU[i, j];
					ModalUf[i] = Math.Sqrt(modeSquareSum);
				}
			}
			if (ModalEqComb == 2)
			{
				double modeAbsSum = 0.0;
				for (int k = 0; k < n; k++)
				{
					// The sum is reset for each row; the declaration outside the loop alone would
					// carry one row's total into the next.
					modeAbsSum = 0.0;
					for (int l = 0; l < ModeNo; l++)
						modeAbsSum += Math.Abs(ModalU[k, l]);
					ModalUf[k] = modeAbsSum;
				}
			}
		}

		/// <summary>
		/// Applies the same rules as CombDisp, but over the DirNo direction columns of DirU. It
		/// writes the same ModalUf field, so whichever of the two methods runs last defines that
		/// field's contents.
		/// </summary>
		private void CombDisp_Direction(int DirNo, int n, double[,] DirU, int ModalEqComb)
		{
			if (ModalEqComb == 1)
			{
				for (int i = 0; i < n; i++)
				{
					double directionSquareSum = 0.0;
					for (int j = 0; j < DirNo; j++)
						directionSquareSum += DirU[i, j] * DirU[i, j];
					ModalUf[i] = Math.Sqrt(directionSquareSum);
				}
			}
			if (ModalEqComb == 2)
			{
				double directionAbsSum = 0.0;
				for (int k = 0; k < n; k++)
				{
					directionAbsSum = 0.0;
					for (int l = 0; l < DirNo; l++)
						directionAbsSum += Math.Abs(DirU[k, l]);
					ModalUf[k] = directionAbsSum;
				}
			}
		}

		/// <summary>
		/// Reduces ModeNo modal base shears to the single field Baseshear; for shears 6 and -8,
		/// code 1 gives 10 and code 2 gives 14. Other codes leave Baseshear as it was.
		/// </summary>
		private void CombBaseShear(int ModeNo, double[] ModalF, int ModalEqComb)
		{
			if (ModalEqComb == 1)
			{
				double shearSquareSum = 0.0;
				for (int i = 0; i < ModeNo; i++)
				{
					shearSquareSum += ModalF[i] * ModalF[i];
				}
				Baseshear = Math.Sqrt(shearSquareSum);
			}
			if (ModalEqComb == 2)
			{
				double shearAbsSum = 0.0;
				for (int j = 0; j < ModeNo; j++)
				{
					shearAbsSum += Math.Abs(ModalF[j]);
				}
				Baseshear = shearAbsSum;
			}
		}

		/// <summary>
		/// Combines base reactions over directions for each of six components. VReaction1 is read
		/// as [component, direction], and each result lands in Baseshear_D at the component index.
		/// Code 1 takes the square root of the sum of squares, code 2 the sum of absolute values,
		/// and other codes write nothing.
		/// </summary>
		private void CombBaseShear_Direction(int DirNo, double[,] VReaction1, int ModalEqComb)
		{
			if (ModalEqComb == 1)
			{
				for (int i = 0; i < 6; i++)
				{
					double reactionSquareSum = 0.0;
					int j = 0;
					while (j < DirNo)
					{
						reactionSquareSum += VReaction1[i, j] * VReaction1[i, j];
						j++;
					}
					Baseshear_D[i] = Math.Sqrt(reactionSquareSum);
				}
			}
			if (ModalEqComb == 2)
			{
				for (int k = 0; k < 6; k++)
				{
					double reactionAbsSum = 0.0;
					int l = 0;
					while (l < DirNo)
					{
						reactionAbsSum += Math.Abs(VReaction1[k, l]);
						l++;
					}
					Baseshear_D[k] = reactionAbsSum;
				}
			}
		}

		/// <summary>
		/// Grows the joint load scratch arrays so that they can hold the given joint and pattern indices.
		/// </summary>
		private void EnsureJointLoadScratchCapacity(int maxJointIndex, int maxPatternIndexInclusive)
		{
			// The current sizes are read from JointPowerZ alone, and every array below is resized
			// to the same shape, so after any growth all of them share its dimensions.
			int newJ = System.Math.Max(maxJointIndex + 1, JointPowerZ.GetLength(0));
			int newP = System.Math.Max(maxPatternIndexInclusive + 1, JointPowerZ.GetLength(1));

			// Nothing is reallocated when both requested indices already fit, so repeated calls
			// with small indices cost only this check.
			if (newJ <= JointPowerZ.GetLength(0) && newP <= JointPowerZ.GetLength(1))
			{
				return;
			}

			newJ = System.Math.Max(newJ, JointPowerZ.GetLength(0));
			newP = System.Math.Max(newP, JointPowerZ.GetLength(1));
			// A dimension that must grow is at least doubled to reduce reallocations. Starting
			// from 10 joints by 4 patterns, a request for joint 12 and pattern 2 gives 20 by 4,
			// while a request for joint 30 gives 31 by 4.
			if (newJ > JointPowerZ.GetLength(0))
			{
				newJ = System.Math.Max(newJ, JointPowerZ.GetLength(0) * 2);
			}

			if (newP > JointPowerZ.GetLength(1))
			{
				newP = System.Math.Max(newP, JointPowerZ.GetLength(1) * 2);
			}

			// Each field is replaced by a new array that keeps the existing values and has zeros
			// in the added cells. Any reference still holding an old array will not see later
			// writes.
			JointPowerX = Grow2D(JointPowerX, newJ, newP);
			JointPowerY = Grow2D(JointPowerY, newJ, newP);
			JointPowerZ = Grow2D(JointPowerZ, newJ, newP);

			JointPowerZs = Grow2D(JointPowerZs, newJ, newP);
			JointMomentXX = Grow2D(JointMomentXX, newJ, newP);
			JointMomentYY = Grow2D(JointMomentYY, newJ, newP);
			JointMomentZZ = Grow2D(JointMomentZZ, newJ, newP);
			JointTranslationX = Grow2D(JointTranslationX, newJ, newP);
			JointTranslationY = Grow2D(JointTranslationY, newJ, newP);
			JointTranslationZ = Grow2D(JointTranslationZ, newJ, newP);
			JointRotationX = Grow2D(JointRotationX, newJ, newP);
			JointRotationY = Grow2D(JointRotationY, newJ, newP);
			JointRotationZ = Grow2D(JointRotationZ, newJ, newP);
		}

		/// <summary>
		/// Creates a two-dimensional array of the given size and copies into it
		/// the part of the source array that fits.
		/// </summary>
		/// <param name="src">Source two-dimensional array for copying data</param>
		/// <param name="rows">Row count of the new array</param>
		/// <param name="cols">Column count of the new array</param>
		/// <returns>New two-dimensional array</returns>
		private static double[,] Grow2D(double[,] src, int rows, int cols)
		{
			double[,] newArray = new double[rows, cols];
			// Only the overlap of the two shapes is copied, so a smaller target drops trailing
			// rows or columns and a larger one leaves 0.0 in the added cells. Copying a 2x3 array
			// into a 4x2 target keeps the first two columns of both rows.
			int minRows = System.Math.Min(rows, src.GetLength(0));
			int minCols = System.Math.Min(cols, src.GetLength(1));

			for(int i = 0; i < minRows; i++)
			{
				for(int j = 0; j < minCols; j++)
				{
					newArray[i, j] = src[i, j];
				}
			}

			return newArray;
		}
    }
}
