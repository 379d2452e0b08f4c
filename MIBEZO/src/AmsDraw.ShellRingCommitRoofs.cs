/*
 * Divides one model shell into child shells from candidate rings, and builds roof records and the
 * 3D solids drawn for them. CommitShellDivideRings snaps each ring to existing joints, splits it
 * into simple cycles and drops rings that fail the coordinate, width, crossing and area tests. It
 * then writes each survivor to the temp point buffer and creates a shell from it, removing the
 * parent once two or more children exist. addRoof stores a new roof from the temp points and calls
 * MakeAllSurfaceRoofs, which clears and refills SurfaceRoof with a top, bottom and side solid per
 * roof. The arch wall surfaces are then reclipped, and an integer stamp records the state they
 * were built from so EnsureArchWallSurfacesMatchRoofs can skip unchanged rebuilds.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIBEZO
{
	public partial class AmsDraw
	{
		public static void CommitShellDivideRings(int ioh, List<NetTopologySuite.Geometries.Coordinate[]> rings, double Z, bool preferValidatedWrite = false)
		{
			// A division needs at least two pieces, so with fewer rings the parent shell is left
			// untouched.
			if (rings == null || rings.Count < 2)
				return;

			var snapped = new List<NetTopologySuite.Geometries.Coordinate[]>();
			foreach (var srcRing in rings)
			{
				// Each ring is snapped before splitting, so vertices that land on the same joint
				// become identical and the splitter can find where a ring touches itself.
				var snappedRing = SnapRingVerticesToExistingJoints(srcRing, Z, 0.01);
				if (snappedRing != null && snappedRing.Length >= 3)
					snapped.Add(snappedRing);
			}
			var split = new List<NetTopologySuite.Geometries.Coordinate[]>();
			foreach (var srcRing in snapped)
			{
				// A ring the splitter breaks into two or more cycles is replaced by those cycles;
				// a ring it returns as one cycle, or null for, is kept whole.
				var singles = SplitRingIntoSimpleCycles(srcRing, 0.01);
				if (singles != null && singles.Count >= 2) split.AddRange(singles);
				else split.Add(srcRing);
			}
			// From here on `rings` is the snapped and split list, so the counts below and in the
			// log refer to it rather than to the caller's input.
			rings = split;

			if (rings.Count < 2)
				return;

			NetTopologySuite.Geometries.Envelope parentEnv = null;
			try
			{
				// Bounding box of the parent's joints, grown by the larger of 0.5 and 2% of its
				// longer side. For a 20 by 10 parent that is max(0.5, 0.4) = 0.5; for a 50 by 10
				// parent it is 1.0. If reading the parent throws, parentEnv stays null and the
				// envelope test in RingCoordsSafe is skipped.
				int npJ = StructuralModelAnalysisBridge.GetShellPointNumbers(ioh);
				double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
				for (int i = 1; i <= npJ; i++)
				{
					int j = StructuralModelAnalysisBridge.GetShellJointNo(ioh, i);
					double x = StructuralModelAnalysisBridge.GetX(j);
					double y = StructuralModelAnalysisBridge.GetY(j);
					if (x < minX) minX = x; if (x > maxX) maxX = x;
					if (y < minY) minY = y; if (y > maxY) maxY = y;
				}
				parentEnv = new NetTopologySuite.Geometries.Envelope(minX, maxX, minY, maxY);
				parentEnv.ExpandBy(Math.Max(0.5, Math.Max(parentEnv.Width, parentEnv.Height) * 0.02));
			}
			catch { }

			// The parent's width sets how thin a child may be, through AdaptiveMinFaceWidth inside
			// IsUsefulSlabRing.
			double parentCharW = EstimateShellCharWidth(ioh);

			var safeRings = new List<NetTopologySuite.Geometries.Coordinate[]>();
			foreach (var ring in rings)
			{
				// Rings with more than 500 vertices are skipped outright.
				if (ring == null || ring.Length < 3 || ring.Length > 500)
					continue;
				if (!RingCoordsSafe(ring, parentEnv)) continue;
				// A ring is dropped here only when it fails the usefulness test and is also
				// narrower than 0.003. A ring that fails the test but is at least 0.003 wide still
				// passes.
				if (!IsUsefulSlabRing(ring, parentCharW) && RingCharacteristicWidth(ring) < 0.003)
					continue;
				if (preferValidatedWrite)
				{
					// In validated mode the ring is test-written to the temp points first. A ring
					// the writer refuses is left out of the safe count, so it cannot by itself
					// make the division look complete.
					if (!TryWriteShellTempPoints(ring, Z, 0.001))
						continue;
				}
				if (RingHasProperEdgeCrossing(ring)) continue;
				if (BeamRingArea(ring) < 1e-5) continue;
				safeRings.Add(ring);
			}

			// At least two rings must survive, otherwise the parent stays as it was and the counts
			// are logged.
			if (safeRings.Count < 2)
			{
				LogShellDivideDiag("Commit aborted: safe=" + safeRings.Count + " in=" + rings.Count + " parent=" + ioh);
				return;
			}
			// Too many rings also aborts, but without a log entry.
			if (safeRings.Count > HybridMaxRings) return;

			// The draw section and the parent's selection state are saved, so they can be restored
			// on every exit path below.
			int orig = Slab.SelectedToDraw;
			int wasSel = StructuralModelAnalysisBridge.GetShellSelected(ioh);

			// The parent's selection state is set to 3 and committed. Its section becomes the draw
			// section, so every child is created with the parent's section.
			StructuralModelAnalysisBridge.SetShellSelected(ioh, 3);
			StructuralModelMutationService.CommitShell(ioh);
			Slab.SelectedToDraw = StructuralModelAnalysisBridge.GetShellSection(ioh);
			int created = 0;
			try
			{
				foreach (var ring in safeRings)
				{
					// Rings are snapped again right before writing, matched against the joint list
					// as it stands at that moment.
					var snappedRing = SnapRingVerticesToExistingJoints(ring, Z, 0.01);
					if (snappedRing == null || snappedRing.Length < 3) continue;
					if (preferValidatedWrite)
					{
						if (!TryWriteShellTempPoints(snappedRing, Z, 0.001))
							continue;
					}
					else
						WriteBeamTempPoints(snappedRing, Z);
					// One shell is added per ring, from the temp points just written, with the
					// parent's rotate angle passed through.
					addshells(1, ioh, 0, StructuralModelAnalysisBridge.GetShellRotateAngle(ioh));
					created++;
				}
			}
			catch (OverflowException)
			{
				LogShellDivideDiag("Commit OverflowException created=" + created);
				// On overflow the parent's prior selection is restored only when no child was made
				// yet. The draw section is always restored, and the exception is rethrown to the
				// caller.
				if (created == 0)
				{
					try
					{
						StructuralModelAnalysisBridge.SetShellSelected(ioh, wasSel > 0 ? wasSel : 1);
						StructuralModelMutationService.CommitShell(ioh);
					}
					catch { }
				}
				Slab.SelectedToDraw = orig;
				throw;
			}
			Slab.SelectedToDraw = orig;
			LogShellDivideDiag("Commit done parent=" + ioh + " created=" + created + " safe=" + safeRings.Count);
			// With no children the parent is put back to its earlier selection state, or to 1 if
			// that state was not positive. With exactly one child the parent is neither restored
			// nor removed.
			if (created == 0)
			{
				StructuralModelAnalysisBridge.SetShellSelected(ioh, wasSel > 0 ? wasSel : 1);
				StructuralModelMutationService.CommitShell(ioh);
			}
			else if (created >= 2)
			{
				try
				{
					// With two or more children the parent is removed. A failure is only logged,
					// and the children already created stay in the model.
					StructuralModelMutationService.RemoveShell(ioh);
					DivideParentsRemovedImmediate++;
					LogShellDivideDiag("Removed parent immediately ioh=" + ioh + " created=" + created);
				}
				catch (Exception rx)
				{
					LogShellDivideDiag("Remove parent failed ioh=" + ioh + " " + rx.Message);
				}
			}
		}

		private static bool RingCoordsSafe(NetTopologySuite.Geometries.Coordinate[] ring, NetTopologySuite.Geometries.Envelope parentEnv)
		{
			// Rejects a ring on any null, NaN or infinite coordinate, any coordinate beyond 100000
			// in magnitude, or any vertex outside the parent envelope when one is given. It also
			// rejects a ring whose larger bounding-box side exceeds BeamDivideMaxSpan.
			double rminX = double.MaxValue, rmaxX = double.MinValue, rminY = double.MaxValue, rmaxY = double.MinValue;
			for (int i = 0; i < ring.Length; i++)
			{
				if (ring[i] == null) return false;
				double x = ring[i].X, y = ring[i].Y;
				if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y))
					return false;
				if (Math.Abs(x) > 100000 || Math.Abs(y) > 100000)
					return false;
				if (Math.Abs(x) > 1e7 || Math.Abs(y) > 1e7)
					return false;
				if (parentEnv != null)
				{
					if (x < parentEnv.MinX || x > parentEnv.MaxX) return false;
					if (y < parentEnv.MinY || y > parentEnv.MaxY) return false;
				}
				if (x < rminX) rminX = x; if (x > rmaxX) rmaxX = x;
				if (y < rminY) rminY = y; if (y > rmaxY) rmaxY = y;
			}
			if (Math.Max(rmaxX - rminX, rmaxY - rminY) > BeamDivideMaxSpan) return false;
			return true;
		}

		/// <summary>Replace polygon vertices with existing model joints (dedupe) — shared mesh at wall/slab corners.</summary>
		private static NetTopologySuite.Geometries.Coordinate[] SnapRingVerticesToExistingJoints(NetTopologySuite.Geometries.Coordinate[] ring, double Z, double snap)
		{
			// Each vertex moves onto the nearest joint at this Z (within 1e-3) that is closer than
			// `snap`. `best` shrinks as closer joints are found, so the nearest one wins. For
			// example, a vertex at (1.004, 2.0) with a joint at (1.0, 2.0) is 0.004 away, under
			// 0.01, so it takes the joint's XY. The scan costs vertices times joints.
			if (ring == null || ring.Length < 3) return null;
			int n = StructuralModelAnalysisBridge.GetJointCount();
			var output = new List<NetTopologySuite.Geometries.Coordinate>(ring.Length);
			for (int i = 0; i < ring.Length; i++)
			{
				// A null vertex fails the whole ring rather than being skipped.
				if (ring[i] == null) return null;
				double x = ring[i].X, y = ring[i].Y;
				double best = snap;
				int bestJ = 0;
				for (int j = 1; j <= n; j++)
				{
					if (Math.Abs(StructuralModelAnalysisBridge.GetZ(j) - Z) > 1e-3) continue;
					double jx = StructuralModelAnalysisBridge.GetX(j);
					double jy = StructuralModelAnalysisBridge.GetY(j);
					double dx = jx - x, dy = jy - y;
					double d2 = dx * dx + dy * dy;
					if (d2 < best * best)
					{
						best = Math.Sqrt(d2);
						bestJ = j;
					}
				}
				if (bestJ > 0)
				{
					x = StructuralModelAnalysisBridge.GetX(bestJ);
					y = StructuralModelAnalysisBridge.GetY(bestJ);
				}
				var pt = new NetTopologySuite.Geometries.Coordinate(x, y);
				// Consecutive points within `snap` of each other collapse into one, and a last
				// point that repeats the first is dropped. The result is an open ring, which is
				// null if fewer than three points remain.
				if (output.Count > 0 && output[output.Count - 1].Distance(pt) <= snap) continue;
				output.Add(pt);
			}
			if (output.Count > 1 && output[0].Distance(output[output.Count - 1]) <= snap)
				output.RemoveAt(output.Count - 1);
			return output.Count >= 3 ? output.ToArray() : null;
		}

		/// <summary>Characteristic width of a ring: twice its area divided by its perimeter.</summary>
		public static double RingCharacteristicWidth(NetTopologySuite.Geometries.Coordinate[] ring)
		{
			// Width is 2A/P. A 4 by 1 rectangle gives 2·4/10 = 0.8, and a long L by w strip gives
			// roughly w, so the value tracks how narrow a face is. The modulo closes the ring, so
			// the first point need not be repeated.
			if (ring == null || ring.Length < 3) return 0.0;
			double area = BeamRingArea(ring);
			double perimeter = 0.0;
			for (int i = 0; i < ring.Length; i++)
			{
				var a = ring[i];
				var b = ring[(i + 1) % ring.Length];
				perimeter += a.Distance(b);
			}
			// A zero perimeter returns 0 instead of dividing by zero.
			if (perimeter < 1e-9) return 0.0;
			return 2.0 * area / perimeter;
		}

		/// <summary>Minimum usable width — scales with parent size so small spandrels / link panels / straight delete-strips are kept.</summary>
		public static double AdaptiveMinFaceWidth(double parentCharWidth)
		{
			// A non-positive parent width, including the -1 default and the 0 from a failed
			// estimate, gives the ceiling. Otherwise the limit is 28% of the parent width, raised
			// to at least 0.005 and capped by the ceiling. A parent width of 0.01 gives 0.0028,
			// which is raised to 0.005.
			if (parentCharWidth <= 0) return HybridMinRingWidthCeil;
			return Math.Min(HybridMinRingWidthCeil, Math.Max(0.005, parentCharWidth * 0.28));
		}

		public static double EstimateShellCharWidth(int ioh)
		{
			try
			{
				// Reads the parent's joints in shell order, 1-based, into a 0-based ring. Fewer
				// than three points or any exception yields 0, which AdaptiveMinFaceWidth turns
				// into its ceiling.
				int np = StructuralModelAnalysisBridge.GetShellPointNumbers(ioh);
				if (np < 3) return 0.0;
				var ring = new NetTopologySuite.Geometries.Coordinate[np];
				for (int i = 1; i <= np; i++)
				{
					int j = StructuralModelAnalysisBridge.GetShellJointNo(ioh, i);
					ring[i - 1] = new NetTopologySuite.Geometries.Coordinate(StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j));
				}
				return RingCharacteristicWidth(ring);
			}
			catch
			{
				return 0.0;
			}
		}

		public static bool IsUsefulSlabRing(NetTopologySuite.Geometries.Coordinate[] ring, double parentCharWidth = -1.0)
		{
			// A ring is useful when its area is at least 0.001 and its characteristic width
			// reaches the adaptive minimum.
			if (ring == null || ring.Length < 3) return false;
			double area = BeamRingArea(ring);
			if (area < 0.001) return false;
			double width = RingCharacteristicWidth(ring);
			double minW = AdaptiveMinFaceWidth(parentCharWidth);
			if (width < minW) return false;
			return true;
		}

		public static List<NetTopologySuite.Geometries.Coordinate[]> FilterUsefulSlabRings(
			List<NetTopologySuite.Geometries.Coordinate[]> rings, out double discardedArea, double parentCharWidth = -1.0)
		{
			// discardedArea adds up the areas of rejected rings only. Null entries are skipped and
			// add nothing.
			discardedArea = 0.0;
			var keep = new List<NetTopologySuite.Geometries.Coordinate[]>();
			if (rings == null) return keep;
			foreach (var ring in rings)
			{
				if (ring == null) continue;
				if (IsUsefulSlabRing(ring, parentCharWidth))
					keep.Add(ring);
				else
					discardedArea += BeamRingArea(ring);
			}
			return keep;
		}

		private static List<NetTopologySuite.Geometries.Coordinate[]> ToCoordRings(List<double[][]> raw)
		{
			var outR = new List<NetTopologySuite.Geometries.Coordinate[]>();
			if (raw == null) return outR;
			for (int i = 0; i < raw.Count; i++)
			{
				var ring = raw[i];
				// A ring with fewer than three points, or with any point that is null or lacks two
				// values, is dropped whole. Values past the first two, such as Z, are ignored.
				if (ring == null || ring.Length < 3) continue;
				var c = new NetTopologySuite.Geometries.Coordinate[ring.Length];
				bool ok = true;
				for (int j = 0; j < ring.Length; j++)
				{
					if (ring[j] == null || ring[j].Length < 2) { ok = false; break; }
					c[j] = new NetTopologySuite.Geometries.Coordinate(ring[j][0], ring[j][1]);
				}
				if (ok) outR.Add(c);
			}
			return outR;
		}

		private static int RingCount(List<NetTopologySuite.Geometries.Coordinate[]> rings)
		{
			return rings == null ? 0 : rings.Count;
		}

		/// <summary>
		/// Design-aware score. Higher = better; -1 rejects the set.
		/// Rejects: too few faces, NaN/garbage coords, slivers, thin faces, absurd face count.
		/// Coverage below the minimum or far above the shell area scores low.
		/// </summary>
		private static double ScoreRings(List<NetTopologySuite.Geometries.Coordinate[]> rings, double shellArea, double parentCharWidth = -1.0)
		{
			// Any single bad ring rejects the whole set with -1.
			if (rings == null || rings.Count < 2) return -1.0;
			if (rings.Count > HybridMaxRings) return -1.0;  // overshoot guard
			// A non-positive shell area is treated as 1 so the coverage ratio stays finite.
			if (shellArea <= 0.0) shellArea = 1.0;

			double totalArea = 0.0;
			for (int i = 0; i < rings.Count; i++)
			{
				var r = rings[i];
				if (r == null || r.Length < 3) return -1.0;
				for (int j = 0; j < r.Length; j++)
				{
					if (r[j] == null) return -1.0;
					if (double.IsNaN(r[j].X) || double.IsNaN(r[j].Y)) return -1.0;
					if (double.IsInfinity(r[j].X) || double.IsInfinity(r[j].Y)) return -1.0;
					if (Math.Abs(r[j].X) > 100000.0 || Math.Abs(r[j].Y) > 100000.0) return -1.0;
				}
				double a = BeamRingArea(r);
				if (a < 0.001) return -1.0;   // degenerate sliver
				if (!IsUsefulSlabRing(r, parentCharWidth)) return -1.0; // thin / spandrel
				totalArea += a;
			}
			// Scoring by coverage, the ratio of ring area to shell area. Below GenMinCoverage the
			// score is at most cov·80. Above 1.12 it is 40/cov, so 1.25 gives 32. Otherwise
			// coverage dominates: with shellArea 100, 95 of area in 6 rings and 0.95 not below
			// GenMinCoverage, the score is 0.95·1000 + 6·0.4 = 952.4. Coverage from 1.05 to 1.12
			// scores the same as 1.05. The ring-count bonus stops at 80 rings, or 32 points.
			double cov = totalArea / shellArea;
			if (cov < GenMinCoverage) return (cov) * 80.0;
			if (cov > 1.12) return 40.0 / cov;

			double covScore = 1.0 - Math.Abs(1.0 - Math.Min(cov, 1.05));
			return covScore * 1000.0 + Math.Min(rings.Count, 80) * 0.4;
		}

		/// <summary>Shell footprint area — prefer sane polygon when available.</summary>
		private static double EstimateShellArea(int ioh)
		{
			try
			{
				int np = StructuralModelAnalysisBridge.GetShellPointNumbers(ioh);
				if (np < 3) return 0.0;
				// The sane polygon's area is preferred. If it cannot be built or throws, the
				// shoelace sum over the shell's joint order is used instead.
				if (TryBuildSaneShellPolygon(ioh, np, out var sane, out var sig) && (object)sane != null)
					return sane.Area;
			}
			catch { }
			try
			{
				int np = StructuralModelAnalysisBridge.GetShellPointNumbers(ioh);
				double a = 0.0, b = 0.0;
				// Shoelace formula with the last joint wrapping to the first. For the square
				// (0,0), (2,0), (2,2), (0,2): a = 8 and b = 0, giving area 4.
				for (int i = 1; i <= np; i++)
				{
					int j1 = StructuralModelAnalysisBridge.GetShellJointNo(ioh, i);
					int j2 = StructuralModelAnalysisBridge.GetShellJointNo(ioh, i == np ? 1 : i + 1);
					double x1 = StructuralModelAnalysisBridge.GetX(j1), y1 = StructuralModelAnalysisBridge.GetY(j1);
					double x2 = StructuralModelAnalysisBridge.GetX(j2), y2 = StructuralModelAnalysisBridge.GetY(j2);
					a += x1 * y2;
					b += y1 * x2;
				}
				return 0.5 * Math.Abs(a - b);
			}
			catch { return 0.0; }
		}

		public static int addRoof(double defaultSlopeDegrees)
		{
			// Returns 0 without changes when architectural edits are not allowed or fewer than
			// three temp points exist. Otherwise it returns the new roof's index.
			if (!ArchOpeningSupport.CanMutateArchitecturalElements())
				return 0;

			RoofSectionStoreAccess.EnsureDefaultSection();
			// An out-of-range draw section falls back to section 1, after the default section has
			// been ensured.
			if (RoofS.SelectedToDraw < 1 || RoofS.SelectedToDraw > RoofS.Number)
				RoofS.SelectedToDraw = 1;

			int n = Myglobals.PointNumbersTemp;
			if (n < 3) return 0;
			// The point count is capped at 39, both here and after offsetting.
			if (n >= 40) n = 39;

			defaultSlopeDegrees = RoofFootprintSolver.ClampSlopeDegrees(defaultSlopeDegrees);

			var tx = new double[n];
			var ty = new double[n];
			var tz = new double[n];
			for (int i = 0; i < n; i++)
			{
				// The temp point arrays are read from index 1.
				tx[i] = Myglobals.PointXTemp[i + 1];
				ty[i] = Myglobals.PointYTemp[i + 1];
				tz[i] = Myglobals.PointZTemp[i + 1];
			}
			double dOffset = Myglobals.RoofDrawOffset;
			// The footprint is offset only for a nonzero RoofDrawOffset, and only when the offset
			// succeeds with at least three points; otherwise the raw points stay.
			if (Math.Abs(dOffset) > 1e-9
				&& RoofFootprintSolver.TryOffsetPolygon(tx, ty, n, dOffset, out var ox, out var oy, out var onn)
				&& onn >= 3)
			{
				tx = ox;
				ty = oy;
				n = onn;
				if (n >= 40) n = 39;
			}

			int stoRef = Myglobals.RoofDrawReferenceStory;
			// The reference story falls back to the selected story, then to 1. The base level is
			// that story's level plus the level offset when the index is inside levelValue;
			// otherwise it is the first temp point's Z, without the level offset.
			if (stoRef < 1)
				stoRef = Myglobals.SelectedStory > 0 ? Myglobals.SelectedStory : 1;
			double dLevOff = Myglobals.RoofDrawLevelOffset;
			double baseLevel = tz[0];
			if (DROWcls.levelValue != null && stoRef > 0 && stoRef < DROWcls.levelValue.Length)
				baseLevel = DROWcls.levelValue[stoRef] + dLevOff;

			// The new roof takes the next index, and every vertex is set at the base level. Every
			// edge is marked as defining slope, with the clamped slope value in degrees stored in
			// EdgeSlopePercent.
			int idx = Roof.Number + 1;
			var roof = RoofStoreAccess.Ensure(idx);
			Roof.Number = idx;
			roof.PointNumbers = n;
			roof.BaseLevel = baseLevel;
			roof.ReferenceStory = stoRef;
			roof.LevelOffset = dLevOff;
			roof.FootprintOffset = dOffset;
			roof.SectionIndex = RoofS.SelectedToDraw;
			roof.Visible = 0;
			roof.Selected = 0;
			roof.In2d = 1;
			roof.InElev = 1;
			for (int i = 1; i <= n; i++)
			{
				roof.PointX[i] = tx[i - 1];
				roof.PointY[i] = ty[i - 1];
				roof.PointZ[i] = baseLevel;
				roof.EdgeDefinesSlope[i] = 1;
				roof.EdgeSlopePercent[i] = defaultSlopeDegrees;
				roof.EdgeRelativeHeight[i] = 0.0;
			}

			RoofStoreAccess.MarkDirty();
			// All roof surfaces are rebuilt, not just this roof's. Cap and form refresh failures
			// are swallowed so the roof stays added.
			MakeAllSurfaceRoofs();
			try { GlSectionCaps.Invalidate(); } catch { }
			try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
			return idx;
		}

		// ====================================================================
		// MakeAllSurfaceRoofs
		//
		// Each roof is solved into pitched faces and built as one solid with
		// explicit thickness downwards:
		//
		//   Top plane  : solved faces at pitched Z
		//   Bottom plane: same polygons, every vertex Z -= t
		//   Side quad  : each footprint perimeter edge dropped to bottom plane
		//
		// Owner: SurfaceRoof.InRoof[k] = parent roof index (1-based).
		// ====================================================================

		public static void MakeAllSurfaceRoofs()
		{
			MakeAllSurfaceRoofs(true);
		}

		/// <param name="clipArchWalls">When true, cuts arch wall outlines to the roof (default on).</param>
		public static void MakeAllSurfaceRoofs(bool clipArchWalls)
		{
			int totalCount = 0;

			// Every roof is solved before SurfaceRoof is cleared, so the emit loop below only
			// writes. Roofs with no store entry or no faces produce nothing. A section thickness
			// under 1e-4 becomes 0.2.
			int rcount = RoofStoreAccess.Count;
			var solved = new List<(int roofIndex, List<RoofFootprintSolver.Face> faces, double thickness)>();
			for (int r = 1; r <= rcount; r++)
			{
				if (!RoofStoreAccess.TryGet(r, out var sto) || sto == null)
					continue;
				double thickness = RoofSectionStoreAccess.GetTotalThickness(sto.SectionIndex);
				if (thickness < 1e-4) thickness = 0.2;   // section default 20 cm

				var faces = RoofFootprintSolver.Solve(sto);
				if (faces == null || faces.Count == 0)
					continue;
				solved.Add((r, faces, thickness));
			}

			SurfaceRoof.Number = 0;

			const int cr = 46;
			const int cg = 160;
			const int cb = 70;
			const int crBot = 34;
			const int cgBot = 120;
			const int cbBot = 52;
			const int crSide = 40;
			const int cgSide = 140;
			const int cbSide = 60;

			// totalCount is the running 1-based surface index, advanced through every roof in
			// order.
			for (int q = 0; q < solved.Count; q++)
				EmitRoofSolid(solved[q].roofIndex, solved[q].faces, solved[q].thickness,
					ref totalCount, cr, cg, cb, crBot, cgBot, cbBot, crSide, cgSide, cbSide);

			// The count must be final before the visibility pass reads it. Arch walls are clipped
			// last, after the roof surfaces are complete.
			SurfaceRoof.Number = totalCount;
			ApplyRoofSurfaceVisibilityFromOwners();
			if (clipArchWalls && ShellArch.Number > 0)
				RebuildArchWallSurfacesAfterRoofClip();
		}

		/// <summary>Hides roof solid surfaces when their parent roof is hidden (design layer filter).</summary>
		public static void ApplyRoofSurfaceVisibilityFromOwners()
		{
			for (int k = 1; k <= SurfaceRoof.Number; k++)
			{
				int ri = SurfaceRoof.InRoof[k];
				// A surface whose owner roof cannot be fetched is made visible (1).
				SurfaceRoof.Visible[k] = (RoofStoreAccess.TryGet(ri, out var sto) && sto != null) ? sto.Visible : 1;
			}
		}

		/// <summary>Full arch wall cut chain: clip outlines to roofs, rebuild 3D surfaces, merge corners.</summary>
		public static void RebuildArchWallSurfacesAfterRoofClip()
		{
			// Order matters: clip the outlines, clear the cache, rebuild each wall, append the
			// corner prisms, then record the stamp that EnsureArchWallSurfacesMatchRoofs compares
			// against.
			RoofWallClip.ClipAllArchWallsToRoofs();
			SurfaceArchWall.Number = 0;
			for (int q = 1; q <= ShellArch.Number; q++)
				MakeSurfaceArchWalls(q);
			WallCornerMerge.AppendArchJoinCorePrisms3D();
			_gdiArchWallRoofClipStamp = ComputeGdiArchWallRoofClipStamp();
		}

		/// <summary>
		/// Keeps the cached arch wall surfaces in step with the current arch wall and roof data;
		/// they are rebuilt when the geometry changed since the last build.
		/// </summary>
		public static void EnsureArchWallSurfacesMatchRoofs()
		{
			// With no arch walls the cache and stamp are cleared, so the next wall added forces a
			// rebuild.
			if (ShellArch.Number <= 0)
			{
				SurfaceArchWall.Number = 0;
				_gdiArchWallRoofClipStamp = 0;
				return;
			}

			// Roofs with no roof surfaces trigger a full roof rebuild, which also reclips the
			// walls because ShellArch.Number is positive here.
			if (Roof.Number > 0 && SurfaceRoof.Number <= 0)
			{
				MakeAllSurfaceRoofs(clipArchWalls: true);
				return;
			}

			int stamp = ComputeGdiArchWallRoofClipStamp();
			// Skips the work when every wall is cached and the stamp is unchanged.
			if (SurfaceArchWallCacheCoversAllArchWalls() && stamp == _gdiArchWallRoofClipStamp)
				return;

			if (Roof.Number > 0)
				RebuildArchWallSurfacesAfterRoofClip();
			else
			{
				RoofWallClip.ClipAllArchWallsToRoofs();
				SurfaceArchWall.Number = 0;
				for (int q = 1; q <= ShellArch.Number; q++)
					MakeSurfaceArchWalls(q);
				WallCornerMerge.AppendArchJoinCorePrisms3D();
				_gdiArchWallRoofClipStamp = stamp;
			}
		}

		private static int ComputeGdiArchWallRoofClipStamp()
		{
			// Stamp mixing counts, per-wall state and roof surface geometry by multiplying by 31.
			// Wall clip Z values enter in thousandths and XY in hundredths, so moves smaller than
			// the rounding can leave the stamp unchanged. Only the first four points of each wall
			// are included.
			int h = 5982 ^ (ShellArch.Number * 397) ^ (Roof.Number * 31) ^ SurfaceRoof.Number;
			for (int p = 1; p <= ShellArch.Number; p++)
			{
				if (!ShellArchStoreAccess.TryGetShellArch(p, out var sha) || sha == null)
					continue;
				h = h * 31 + sha.Visible;
				h = h * 31 + sha.SectionIndex;
				h = h * 31 + sha.RoofClipHasIntent;
				h = h * 31 + (int)Math.Round(sha.RoofClipTopZ1 * 1000.0);
				h = h * 31 + (int)Math.Round(sha.RoofClipTopZ2 * 1000.0);
				int nPts = Math.Min(sha.PointNumbers, 4);
				for (int i = 1; i <= nPts; i++)
				{
					h = h * 31 + (int)Math.Round(sha.PointXReal[i] * 100.0);
					h = h * 31 + (int)Math.Round(sha.PointYReal[i] * 100.0);
				}
			}
			for (int k = 1; k <= SurfaceRoof.Number; k++)
			{
				h = h * 31 + SurfaceRoof.Visible[k];
				h = h * 31 + SurfaceRoof.Type[k];
				h = h * 31 + SurfaceRoof.InRoof[k];
				for (int j = 1; j <= SurfaceRoof.PointNumbers[k]; j++)
				{
					h = h * 31 + (int)Math.Round(SurfaceRoof.XReal[k, j] * 100.0);
					h = h * 31 + (int)Math.Round(SurfaceRoof.YReal[k, j] * 100.0);
					h = h * 31 + (int)Math.Round(SurfaceRoof.ZReal[k, j] * 100.0);
				}
			}
			return h;
		}

		/// <summary>
		/// Welds the solved faces of one roof into a solid: top cap, bottom cap offset down by the thickness,
		/// and side walls along the footprint perimeter, written into SurfaceRoof at faceCount+1..+N.
		/// Owner attribution via SurfaceRoof.InRoof[k] = roofIndex.
		/// </summary>
		private static void EmitRoofSolid(
			int roofIndex,
			List<RoofFootprintSolver.Face> solved, double thickness,
			ref int faceCount,
			int crTop, int cgTop, int cbTop,
			int crBot, int cgBot, int cbBot,
			int crSide, int cgSide, int cbSide)
		{
			if (solved == null || solved.Count == 0)
				return;

			// Collect every solved vertex into one shared pool (XY position, top Z). Top and bottom
			// surfaces share identical XY — build the bottom pool by subtracting thickness from every
			// vertex's Z (so bottomPool[i] is directly below topPool[i] at the same XY).
			var topVerts = new List<RoofFootprintSolver.Vec3>();
			// topIndex maps a weld key to a position in topVerts, so faces meeting at a vertex
			// share one index. Faces that are too small, or have no unit normal, are skipped.
			var topIndex = new Dictionary<long, int>();
			var faceVertIdx = new List<int[]>();
			foreach (var f in solved)
			{
				if (f.Points == null || f.Points.Count < 3) continue;
				if (!TryUnitNormal(f.Points, out _, out _, out _))
					continue;
				int n = f.Points.Count;
				var fIdx = new int[n];
				for (int i = 0; i < n; i++)
					fIdx[i] = WeldVertex(topVerts, topIndex, f.Points[i]);
				faceVertIdx.Add(fIdx);
			}
			if (faceVertIdx.Count == 0 || topVerts.Count == 0)
				return;

			// bottom vertex i sits directly under top vertex i, so one index list serves both
			// caps.
			var botVerts = new RoofFootprintSolver.Vec3[topVerts.Count];
			for (int i = 0; i < topVerts.Count; i++)
			{
				var tv = topVerts[i];
				botVerts[i] = new RoofFootprintSolver.Vec3(tv.X, tv.Y, tv.Z - thickness);
			}

			// Edge adjacency: count the faces using each edge; edges used once lie on the outline.
			var edgeAdj = new Dictionary<long, int>();
			// An edge shared by two faces, such as a hip or ridge, reaches a count of 2 and gets
			// no side wall.
			foreach (var fv in faceVertIdx)
			{
				int n = fv.Length;
				for (int i = 0; i < n; i++)
				{
					int a = fv[i];
					int b = fv[(i + 1) % n];
					long key = EdgeKey(a, b);
					edgeAdj.TryGetValue(key, out int cnt);
					edgeAdj[key] = cnt + 1;
				}
			}

			// Footprint polygon of the roof outline.
			bool hasFootprint = TryGetRoofFootprint(roofIndex, out double[] footPx, out double[] footPy, out int footN);

			// ─── TOP CAP ───
			for (int i = 0; i < faceVertIdx.Count; i++)
			{
				var fv = faceVertIdx[i];
				var pts = new List<RoofFootprintSolver.Vec3>(fv.Length);
				for (int j = 0; j < fv.Length; j++) pts.Add(topVerts[fv[j]]);
				// Faces with almost no XY area are skipped, which drops any vertical face from
				// both caps.
				if (FaceAreaXyAbs(pts) < 0.000001)
					continue;
				faceCount++;
				// Each emitted face takes the next index and records roofIndex as its owner. The
				// last argument is 8 for top, 9 for bottom and 10 for sides.
				EmitRoofFace(faceCount, roofIndex, pts, crTop, cgTop, cbTop, 8);
			}

			// ─── BOTTOM CAP (reversed winding for inward-facing normal) ───
			for (int i = 0; i < faceVertIdx.Count; i++)
			{
				var fv = faceVertIdx[i];
				var pts = new List<RoofFootprintSolver.Vec3>(fv.Length);
				// Vertices are read in reverse so the bottom cap winds opposite to the top.
				for (int j = fv.Length - 1; j >= 0; j--) pts.Add(botVerts[fv[j]]);
				if (FaceAreaXyAbs(pts) < 0.000001)
					continue;
				faceCount++;
				EmitRoofFace(faceCount, roofIndex, pts, crBot, cgBot, cbBot, 9);
			}

			// ─── SIDE WALLS (footprint perimeter only) ───
			double perimeterTol = 0.12;
			foreach (var kvp in edgeAdj)
			{
				// Only outline edges that also lie along the stored footprint get a wall. With no
				// footprint, no side walls are emitted at all.
				if (kvp.Value != 1) continue;
				DecodeEdgeKey(kvp.Key, out int ai, out int bi);
				if (!hasFootprint || !EdgeIsFootprintPerimeterSide(footPx, footPy, footN,
					topVerts[ai].X, topVerts[ai].Y, topVerts[bi].X, topVerts[bi].Y, perimeterTol))
					continue;
				// The quad runs top a, top b, bottom b, bottom a, closing the strip between the
				// two caps.
				var sideQuad = new List<RoofFootprintSolver.Vec3>(4)
				{
					topVerts[ai], topVerts[bi],
					botVerts[bi], botVerts[ai],
				};
				faceCount++;
				EmitRoofFace(faceCount, roofIndex, sideQuad, crSide, cgSide, cbSide, 10);
			}
		}

		private static bool TryGetRoofFootprint(int roofIndex, out double[] px, out double[] py, out int n)
		{
			// Copies the roof's 1-based footprint points into 0-based arrays.
			px = py = null;
			n = 0;
			if (!RoofStoreAccess.TryGet(roofIndex, out var rs) || rs == null)
				return false;
			n = rs.PointNumbers;
			if (n < 3) return false;
			px = new double[n];
			py = new double[n];
			for (int i = 0; i < n; i++)
			{
				px[i] = rs.PointX[i + 1];
				py[i] = rs.PointY[i + 1];
			}
			return true;
		}

		private static bool EdgeIsFootprintPerimeterSide(double[] px, double[] py, int n,
			double ax, double ay, double bx, double by, double tol)
		{
			if (px == null || py == null || n < 2) return false;
			double vx = bx - ax, vy = by - ay;
			double len = Math.Sqrt(vx * vx + vy * vy);
			if (len < 1e-6) return false;
			// Seven evenly spaced points along the edge must each be near the footprint: endpoints
			// within tol, interior points within 1.25·tol.
			for (int s = 0; s <= 6; s++)
			{
				double t = s / 6.0;
				double qx = ax + t * vx, qy = ay + t * vy;
				double thrEnd = (s == 0 || s == 6) ? tol : tol * 1.25;
				double thr = thrEnd;
				if (!PointNearFootprintEdge(px, py, n, qx, qy, thr))
					return false;
			}
			// The edge length must also match the outline distance between its endpoints. With
			// rimTol 0.24, an edge of length 5 against an arc of 7 fails, since 5.24 < 0.88·7 =
			// 6.16, so a shortcut across the outline gets no wall.
			if (!TryOutlineArcLengthBetween(px, py, n, ax, ay, bx, by, tol, out double arcLen))
				return false;
			double rimTol = Math.Max(tol * 2.0, HybridMinRingWidthCeil * Math.Max(len, arcLen));
			if (len + rimTol < arcLen * 0.88) return false;
			if (len > arcLen * 1.12 + rimTol) return false;
			return true;
		}
	}
}
