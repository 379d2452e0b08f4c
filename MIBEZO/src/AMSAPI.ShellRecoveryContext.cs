/*
 * Turns stored joint displacements into shell element corner forces and averages those forces at
 * joints. It also holds a scope object that puts back an earlier design code id. JointAverage asks
 * ElementsAtJoint for the elements that share a joint. For each one, Nodal recovers the corner
 * values through ShellForceRecovery, using SlotDisplacement's copy of one slot. Each stage caches
 * its result inside the context. NElem, NJoint, U and SlotCase must be set before the first
 * lookup, because nothing in the class clears the caches once they are filled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MIBEZO.Analysis;
using MIBEZO.SteelDesign;

namespace MIBEZO
{
	public partial class AMSAPI : IAMSApi, IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi, IAMSFrameReleaseApi, IAMSShellQueryApi, IAMSGraphicsApi, IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2, IAMSTagsApi, IAMSModelEditApi2, IAMSLoadsApi2, IAMSSectionApi2, IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi, IAMSSectionLibraryApi, IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2, IAMSSteelDesignApi3, IAMSFrameNonlinearApi, IAMSCableApi, IAMSCableBatchApi, IAMSCableCheckApi, IAMSCableDefinitionApi, IAMSShellResultsApi, IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi, IAMSFoundationQueryApi, IAMSModelClearApi, IAMSLoadsApi, IAMSLoadQueryApi, IAMSFrameEditApi, IAMSReinforcementApi, IAMSArchitectureApi
	{
		private sealed partial class ModalFileData
		{
			public List<ModalCaseData> Cases = new List<ModalCaseData>();
		}

		/// <summary>
		/// On Dispose, sets scopedCodeId back to the id given at construction, reloads the steel
		/// design settings and reapplies the code, all inside api.Invoke.
		/// </summary>
		private sealed class DesignCodeScope : IDisposable
		{
			private readonly AMSAPI api;
			private readonly string previous;
			private int disposed;

			public DesignCodeScope(AMSAPI api, string previous)
			{
				this.api = api;
				this.previous = previous;
			}

			public void Dispose()
			{
				// Exchange returns the old flag, so only the first Dispose restores anything;
				// later calls return at once.
				if (Interlocked.Exchange(ref disposed, 1) != 0)
				{
					return;
				}
				api.Invoke(delegate
				{
					scopedCodeId = previous;
					SteelDesignStore.LoadSettings();
					ApplyScopedCode();
					return true;
				});
			}
		}

		private sealed class ShellRecoveryContext
		{
			public int NElem;

			public int NJoint;

			/// <summary>
			/// Read as U[component 0..5, slot, joint 0..NJoint-1].
			/// </summary>
			public double[,,] U;

			/// <summary>
			/// Maps a slot to a 1-based case number; Nodal subtracts one before asking for thermal
			/// strain.
			/// </summary>
			public Dictionary<int, int> SlotCase = new Dictionary<int, int>();

			public HashSet<int> RsSlots = new HashSet<int>();

			private readonly Dictionary<int, double[,]> slotDisp = new Dictionary<int, double[,]>();

			private readonly Dictionary<long, double[,]> nodalCache = new Dictionary<long, double[,]>();

			/// <summary>
			/// Scratch buffers shared by every Nodal call, so calls on one context must not
			/// overlap.
			/// </summary>
			private readonly int[] jn = new int[4];

			private readonly double[] ex = new double[3];

			private readonly double[] ey = new double[3];

			private readonly double[] ez = new double[3];

			private readonly double[] ug = new double[24];

			private readonly double[] ul = new double[24];

			/// <summary>
			/// Built on first use; indexed by joint number 1..NJoint, with entry 0 left unused.
			/// </summary>
			private List<int>[] jointElems;

			public double[,] SlotDisplacement(int slot)
			{
				if (slotDisp.TryGetValue(slot, out var value))
				{
					return value;
				}
				// A 6 by NJoint copy of one slot, so value[2, 4] equals U[2, slot, 4].
				value = new double[6, NJoint];
				for (int i = 0; i < NJoint; i++)
				{
					for (int j = 0; j < 6; j++)
					{
						value[j, i] = U[j, slot, i];
					}
				}
				slotDisp[slot] = value;
				return value;
			}

			public double[,] Nodal(int el, int slot)
			{
				// Slot 2 and element 5 give 2*1000000007+5 = 2000000019; keys stay distinct while
				// element numbers are below 1000000007.
				long cacheKey = slot * 1000000007L + el;
				if (nodalCache.TryGetValue(cacheKey, out var value))
				{
					return value;
				}
				value = new double[4, 8];
				double[,] result = new double[4, 8];
				// A slot missing from SlotCase leaves value2 at 0, so thCase becomes -1.
				SlotCase.TryGetValue(slot, out var value2);
				int thCase = value2 - 1;
				if (!ShellForceRecovery.TryRecoverElement(el, SlotDisplacement(slot), NJoint, (int w) => ShellForceRecovery.ThermalStrainForCase(w, thCase), jn, ex, ey, ez, ug, ul, value, result))
				{
					// A failed recovery is cached as null, so the element is not retried and
					// callers must check for null.
					value = null;
				}
				nodalCache[cacheKey] = value;
				return value;
			}

			public List<int> ElementsAtJoint(int j)
			{
				if (jointElems == null)
				{
					jointElems = new List<int>[NJoint + 1];
					for (int i = 1; i <= NElem; i++)
					{
						// Elements with fewer than four points are left out of the index.
						if (ShellMesh.PointNumbers[i] < 4)
						{
							continue;
						}
						for (int k = 1; k <= 4; k++)
						{
							int cornerJoint = ShellMesh.JointNo[i, k];
							// Corner joints outside 1..NJoint are ignored rather than indexed.
							if (cornerJoint > 0 && cornerJoint <= NJoint)
							{
								if (jointElems[cornerJoint] == null)
								{
									jointElems[cornerJoint] = new List<int>();
								}
								jointElems[cornerJoint].Add(i);
							}
						}
					}
				}
				if (j >= 1 && j <= NJoint && jointElems[j] != null)
				{
					return jointElems[j];
				}
				// Out-of-range joints and joints with no elements get a fresh empty list.
				return new List<int>();
			}

			public bool JointAverage(int j, int slot, double[] into, out int count)
			{
				// Clears the first eight entries of the caller's buffer, which must hold at least
				// eight values.
				for (int i = 0; i < 8; i++)
				{
					into[i] = 0.0;
				}
				count = 0;
				foreach (int item in ElementsAtJoint(j))
				{
					double[,] array = Nodal(item, slot);
					if (array == null)
					{
						continue;
					}
					for (int k = 1; k <= 4; k++)
					{
						// Only the corner of this element that sits on joint j contributes, and
						// count counts such corners.
						if (ShellMesh.JointNo[item, k] == j)
						{
							for (int l = 0; l < 8; l++)
							{
								into[l] += array[k - 1, l];
							}
							count++;
						}
					}
				}
				// Two corners with values 10 and 20 give 15 and a count of 2; a single corner is
				// kept as it is.
				if (count > 1)
				{
					for (int m = 0; m < 8; m++)
					{
						into[m] /= count;
					}
				}
				// With no contributing corner, into stays all zeros and false is returned.
				return count > 0;
			}
		}

		/// <summary>
		/// Signature for a reader that fills into for a given slot and returns a success flag.
		/// </summary>
		private delegate bool SlotReader(int slot, double[] into);
	}
}
