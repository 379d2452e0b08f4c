/*
 * Draws a 2D GDI+ layer over the OpenGL analysis diagram and works out what the mouse is hovering
 * over. The layer holds value labels, legends, push-over hinge dots and a hover readout panel.
 * UpdateHover picks one or two hover probes from Myglobals.DrawDiagram. Each probe hit-tests the
 * mouse against projected model geometry and writes the shared static _hover* fields. DrawOverlay
 * paints into a transparent viewport-sized bitmap and reads those fields in DrawHoverReadout, so
 * UpdateHover must run before DrawOverlay for the readout to match the cursor. UploadAndBlit
 * copies the bitmap into one reused texture and draws it as a screen-space quad.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Tao.OpenGl;

namespace MIBEZO
{
	/// <summary>
	/// Bitmap text/legend layer for analysis diagrams plus the floating hover readout.
	/// </summary>
	internal static class GlAnalysisDiagramOverlay
	{
		/// <summary>
		/// Chooses which panel DrawHoverReadout draws and which _hover* fields hold meaningful
		/// data; None means nothing is hovered and is what HasHover tests against.
		/// </summary>
		private enum HoverKind
		{
			None,
			ForceOnFrame,
			PierForce,
			DeformedJoint,
			DeformedMeshJoint,
			ShellForceJoint,
			ShellForceSurface,
			PushHingeStation
		}

		/// <summary>
		/// Written by UpdateHover and the TryHover probes, read by DrawHoverReadout. Which fields
		/// are valid depends on _hoverKind. _hoverJoint goes with the joint kinds. The pier fields
		/// go with PierForce and the hinge fields with PushHingeStation. _hoverElem, the quad
		/// corners and the shell arrays go with ShellForceSurface.
		/// </summary>
		private static HoverKind _hoverKind = HoverKind.None;
		private static int _hoverJoint;
		/// <summary>
		/// -1 means no stored station. A hit from the frame-end fallback also carries -1 but sets
		/// _hoverHingeFrame, so DrawHoverReadout accepts a station index of zero or more, or a
		/// frame above zero.
		/// </summary>
		private static int _hoverHingeStation = -1;
		private static int _hoverHingeFrame;
		private static double _hoverHingeRelS;
		private static int _hoverHingeJointForU;
		private static int _hoverScreenX;
		private static int _hoverScreenY;
		private static double _hoverForceValue;
		private static double _hoverPierZ;
		private static string _hoverPierName;
		private static int _hoverElem;
		private static bool _hoverShellStrainOk;
		/// <summary>
		/// Eight base and eight strain values for the hovered shell point, filled in place by the
		/// interpolation calls. _hoverShellStrainOk records whether the strain array was filled for
		/// the current hit.
		/// </summary>
		private static readonly double[] _hoverShellBase = new double[8];
		private static readonly double[] _hoverShellStrain = new double[8];
		/// <summary>
		/// Screen-space corners of the hovered shell element, kept so the surface panel can outline
		/// the same quad that passed the hit test.
		/// </summary>
		private static readonly float[] _hoverQuadX = new float[4];
		private static readonly float[] _hoverQuadY = new float[4];

		/// <summary>Screen-space push-over hinge hits (rebuilt each painted overlay).</summary>
		private static readonly System.Collections.Generic.List<PushHingeHit> _pushHingeHits
			= new System.Collections.Generic.List<PushHingeHit>(128);

		/// <summary>
		/// One pickable hinge point. StationIdx is -1 for frame-end fallback dots. RelS is the
		/// fraction along the deformed frame. Sx and Sy are the rounded client pixel. JointForU
		/// names the joint whose displacement the hinge panel reads.
		/// </summary>
		private struct PushHingeHit
		{
			public int StationIdx;
			public int StoreFrame;
			public double RelS;
			public int JointForU;
			public int Sx;
			public int Sy;
		}

		/// <summary>
		/// GL texture name reused every frame, 0 until first generated. _texW and _texH hold the
		/// size last allocated, so UploadAndBlit can choose between a full allocation and a
		/// sub-image update.
		/// </summary>
		private static int _texId;
		private static int _texW;
		private static int _texH;

		public static bool HasHover { get { return _hoverKind != HoverKind.None; } }

		/// <summary>
		/// Returns true only when a hover was actually cleared, so callers can skip a repaint
		/// otherwise. Only the kind and hinge fields are reset; the others are read only under a
		/// matching kind.
		/// </summary>
		public static bool ClearHover()
		{
			if (_hoverKind == HoverKind.None) return false;
			_hoverKind = HoverKind.None;
			_hoverHingeStation = -1;
			_hoverHingeFrame = 0;
			_hoverHingeRelS = 0;
			_hoverHingeJointForU = 0;
			return true;
		}

		/// <summary>
		/// Returns true when the readout must be repainted. Probes run in a fixed order and the
		/// first hit ends the search. In mode 1, piers come before frame forces. In mode 3, hinge
		/// stations come before deformed joints. In mode 20, shell joints come before the shell
		/// surface.
		/// </summary>
		public static bool UpdateHover(int mouseX, int mouseY, int viewW, int viewH)
		{
			if (!GlAnalysisDiagram.IsActive) return ClearHover();
			if (GlAnalysisDiagram.SuppressDiagramsForNav) return ClearHover();

			// Snapshot of the previous hover, compared against the new one to decide whether
			// anything visible changed.
			var prevKind = _hoverKind;
			var prevJoint = _hoverJoint;
			var prevHinge = _hoverHingeStation;
			var prevSx = _hoverScreenX;
			var prevSy = _hoverScreenY;

			// Reset before probing, so a call where no probe hits leaves the state at None.
			_hoverKind = HoverKind.None;
			_hoverJoint = 0;
			_hoverHingeStation = -1;
			_hoverHingeFrame = 0;
			_hoverHingeRelS = 0;
			_hoverHingeJointForU = 0;
			_hoverElem = 0;

			// Pick radius in pixels, defaulting to 4. The point probes compare squared pixel
			// distance with cap*cap, so with cap 4 a point counts when its squared distance is
			// under 16, i.e. closer than 4 px.
			double cap = (Snap.CapturePixels > 0) ? Snap.CapturePixels : 4;

			// Overlay mode 1 = Frame forces on physical frames (DiagramIncludeFrames).
			// Piers are checked independently of that flag.
			if (Myglobals.DrawDiagram == 1 && MIBEZO.Analysis.PierSectionForces.DiagramsRequested())
			{
				// Pier change tests compare kind and screen point only; pier name and value are
				// not compared.
				if (TryHoverPierDiagram(mouseX, mouseY, cap))
					return prevKind != _hoverKind || prevSx != _hoverScreenX || prevSy != _hoverScreenY;
			}
			// Frame-force hover also needs the frames flag and Snap.LinesandFrames equal to 1,
			// unlike the pier probe above.
			if (Myglobals.DrawDiagram == 1 && Myglobals.DiagramIncludeFrames != 0 && Snap.LinesandFrames == 1)
			{
				if (TryHoverForceDiagram(mouseX, mouseY, cap))
					return prevKind != _hoverKind || prevSx != _hoverScreenX || prevSy != _hoverScreenY;
			}
			if (Myglobals.DrawDiagram == 3)
			{
				// Hinge change tests include the station index, because two hinges of a frame can
				// round to nearby pixels.
				if (TryHoverPushHingeStation(mouseX, mouseY, cap))
					return prevKind != _hoverKind || prevHinge != _hoverHingeStation
						|| prevSx != _hoverScreenX || prevSy != _hoverScreenY;
				if (TryHoverDeformedPoint(mouseX, mouseY, cap))
					return prevKind != _hoverKind || prevJoint != _hoverJoint
						|| prevSx != _hoverScreenX || prevSy != _hoverScreenY;
			}

			if (Myglobals.DrawDiagram == 20)
			{
				if (TryHoverShellForceJoint(mouseX, mouseY, cap))
					return prevKind != _hoverKind || prevJoint != _hoverJoint
						|| prevSx != _hoverScreenX || prevSy != _hoverScreenY;
				// A surface hit tracks the raw mouse position inside the element, so every move
				// inside it yields a new readout and is reported as a change.
				if (TryHoverShellForceSurface(mouseX, mouseY))
					return true;
			}

			// No probe hit: the display changed only if something was hovered before.
			return prevKind != HoverKind.None;
		}

		/// <summary>
		/// Scans shell elements in index order and takes the first one whose four projected corners
		/// contain the mouse, not the nearest one. It then inverts the bilinear map to get the
		/// natural coordinates of the mouse, and interpolates base values and strains at that
		/// point.
		/// </summary>
		private static bool TryHoverShellForceSurface(int mouseX, int mouseY)
		{
			if (!MIBEZO.Analysis.ShellForceRecovery.HasResults) return false;

			// Corners are collected in locals so a rejected element never overwrites the stored
			// quad; they are copied to _hoverQuadX/Y only on a hit.
			float[] qx = new float[4];
			float[] qy = new float[4];

			// The camera matrices are read once here and reused for every corner projection in the
			// loop.
			double[] model, proj;
			int[] vp;
			if (!GetProjectionState(out model, out proj, out vp)) return false;

			for (int e = 1; e <= ShellMesh.Number; e++)
			{
				if (Globals.ShellForceHasElem == null || e >= Globals.ShellForceHasElem.Length
					|| !Globals.ShellForceHasElem[e]) continue;
				int wallNum = ShellMesh.InShell[e];
				if (wallNum <= 0 || !AmsDraw.IsShellEffectivelyShown(wallNum)) continue;
				// Only elements with at least four points are tested, and corners 1 to 4 are used,
				// stored 0-based in qx/qy.
				if (ShellMesh.PointNumbers[e] < 4) continue;

				bool ok = true;
				for (int k = 1; k <= 4 && ok; k++)
				{
					int gm = ShellMesh.JointNo[e, k];
					if (gm <= 0) { ok = false; break; }
					double jx, jy, jz;
					GlShellForceContour.GetMeshJointWorld(gm, out jx, out jy, out jz);
					// Any corner outside the elevation-plane filter or failing projection rejects
					// the whole element.
					if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(jx, jy, jz)) { ok = false; break; }
					float sx, sy;
					if (!GlPick.ProjectDraderexToClient(jx, jy, jz, model, proj, vp, out sx, out sy)) { ok = false; break; }
					qx[k - 1] = sx;
					qy[k - 1] = sy;
				}
				if (!ok) continue;
				// The cheap sign test runs first; the Newton solve runs only for quads that
				// contain the mouse.
				if (!PointInQuad(mouseX, mouseY, qx, qy)) continue;

				double xiPick, etaPick;
				if (!InverseBilinear(mouseX, mouseY, qx, qy, out xiPick, out etaPick)) continue;

				// Failure of the base interpolation rejects the element. Failure of the strain
				// interpolation only clears _hoverShellStrainOk, and the panel is still shown
				// without strain.
				if (!MIBEZO.Analysis.ShellForceRecovery.TryInterpolateBase(
					e, xiPick, etaPick, Myglobals.ShellForceAverage, _hoverShellBase)) continue;
				_hoverShellStrainOk = MIBEZO.Analysis.ShellForceRecovery.TryInterpolateStrain(
					e, xiPick, etaPick, Myglobals.ShellForceAverage, _hoverShellStrain);

				_hoverKind = HoverKind.ShellForceSurface;
				_hoverElem = e;
				_hoverScreenX = mouseX;
				_hoverScreenY = mouseY;
				Array.Copy(qx, _hoverQuadX, 4);
				Array.Copy(qy, _hoverQuadY, 4);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tests the point against each edge with a 2D cross product. It counts inside, including
		/// on an edge, when all non-zero signs agree, so either winding works for a convex quad.
		/// Example with square (0,0),(10,0),(10,10),(0,10): point (5,5) gives +50 on every edge and
		/// is inside. Point (15,5) gives -50 on the right edge and positive elsewhere, so it is
		/// outside.
		/// </summary>
		private static bool PointInQuad(double px, double py, float[] qx, float[] qy)
		{
			int pos = 0;
			int neg = 0;
			for (int i = 0; i < 4; i++)
			{
				// Index of the next corner, wrapping 3 back to 0.
				int j = (i + 1) & 3;
				double cross = (qx[j] - qx[i]) * (py - qy[i]) - (qy[j] - qy[i]) * (px - qx[i]);
				// Cross values within ±1e-9 count as neither sign, so a point lying on an edge
				// does not spoil the agreement test.
				if (cross > 1e-9) pos++;
				else if (cross < -1e-9) neg++;
			}
			return pos == 0 || neg == 0;
		}

		/// <summary>
		/// Newton iteration for the natural coordinates (xi, eta) in [-1,1] whose bilinear blend of
		/// the corners hits the pixel. Corner 0 maps to (-1,-1), 1 to (1,-1), 2 to (1,1) and 3 to
		/// (-1,1). It starts at the centre and runs up to 12 steps, stopping once both residuals
		/// are under 1e-3 px. Example: for square (0,0),(10,0),(10,10),(0,10) and pixel (7.5,5), x
		/// = 5+5·xi, so one step gives xi 0.5, eta 0.
		/// </summary>
		private static bool InverseBilinear(double px, double py, float[] qx, float[] qy, out double xi, out double eta)
		{
			xi = 0;
			eta = 0;
			for (int iter = 0; iter < 12; iter++)
			{
				double n1 = 0.25 * (1 - xi) * (1 - eta);
				double n2 = 0.25 * (1 + xi) * (1 - eta);
				double n3 = 0.25 * (1 + xi) * (1 + eta);
				double n4 = 0.25 * (1 - xi) * (1 + eta);
				double rx = n1 * qx[0] + n2 * qx[1] + n3 * qx[2] + n4 * qx[3] - px;
				double ry = n1 * qy[0] + n2 * qy[1] + n3 * qy[2] + n4 * qy[3] - py;
				if (Math.Abs(rx) < 1e-3 && Math.Abs(ry) < 1e-3) break;

				// These four values are the Jacobian entries: dN1dxi is dx/dxi, dN2dxi is dx/deta,
				// dN1deta is dy/dxi and dN2deta is dy/deta.
				double dN1dxi = 0.25 * (-(1 - eta) * qx[0] + (1 - eta) * qx[1] + (1 + eta) * qx[2] - (1 + eta) * qx[3]);
				double dN2dxi = 0.25 * (-(1 - xi) * qx[0] - (1 + xi) * qx[1] + (1 + xi) * qx[2] + (1 - xi) * qx[3]);
				double dN1deta = 0.25 * (-(1 - eta) * qy[0] + (1 - eta) * qy[1] + (1 + eta) * qy[2] - (1 + eta) * qy[3]);
				double dN2deta = 0.25 * (-(1 - xi) * qy[0] - (1 + xi) * qy[1] + (1 + xi) * qy[2] + (1 - xi) * qy[3]);

				double det = dN1dxi * dN2deta - dN2dxi * dN1deta;
				// A near-zero determinant means the projected quad is collapsed (for example seen
				// edge-on), so no unique (xi, eta) exists.
				if (Math.Abs(det) < 1e-12) return false;

				// Applies the inverse 2x2 Jacobian to the residual: delta xi = (dy/deta·rx −
				// dx/deta·ry)/det, and delta eta = (−dy/dxi·rx + dx/dxi·ry)/det.
				xi -= (dN2deta * rx - dN2dxi * ry) / det;
				eta -= (-dN1deta * rx + dN1dxi * ry) / det;
			}
			if (double.IsNaN(xi) || double.IsNaN(eta)) return false;
			// Clamping keeps the result inside the element when the iteration ends slightly
			// outside, as it can for a point on an edge.
			xi = Math.Max(-1.0, Math.Min(1.0, xi));
			eta = Math.Max(-1.0, Math.Min(1.0, eta));
			return true;
		}

		/// <summary>
		/// Nearest mesh joint to the mouse within the pick radius. threshSq shrinks to each new
		/// best distance. The strict comparison means that of two equally close joints the lower
		/// index wins.
		/// </summary>
		private static bool TryHoverShellForceJoint(int mouseX, int mouseY, double cap)
		{
			if (!MIBEZO.Analysis.ShellForceRecovery.HasResults) return false;
			double threshSq = cap * cap;
			int best = 0;
			int bestSx = 0, bestSy = 0;

			double[] model, proj;
			int[] vp;
			if (!GetProjectionState(out model, out proj, out vp)) return false;

			for (int j = 1; j <= JointMesh.Number; j++)
			{
				int wallK = JointMesh.InShell[j];
				// Joints with InShell 0 belong to no shell and skip the shell visibility filter.
				if (wallK > 0 && !AmsDraw.IsShellEffectivelyShown(wallK)) continue;
				double jx, jy, jz;
				GlShellForceContour.GetMeshJointWorld(j, out jx, out jy, out jz);
				if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(jx, jy, jz)) continue;
				float sx, sy;
				if (!GlPick.ProjectDraderexToClient(jx, jy, jz, model, proj, vp, out sx, out sy)) continue;
				double dx = mouseX - sx;
				double dy = mouseY - sy;
				double dist = dx * dx + dy * dy;
				if (dist >= threshSq) continue;
				threshSq = dist;
				best = j;
				// Screen positions are rounded to whole pixels because the readout panel is laid
				// out in integer coordinates.
				bestSx = (int)Math.Round(sx);
				bestSy = (int)Math.Round(sy);
			}
			if (best == 0) return false;
			_hoverKind = HoverKind.ShellForceJoint;
			_hoverJoint = best;
			_hoverScreenX = bestSx;
			_hoverScreenY = bestSy;
			return true;
		}

		/// <summary>
		/// Paints all active labels, legends and the hover readout into one bitmap and blits it
		/// once. With viewport sides of 1 px or less, or diagrams inactive, nothing is uploaded or
		/// drawn.
		/// </summary>
		public static void DrawOverlay(int vw, int vh)
		{
			if (!GlAnalysisDiagram.IsActive || vw <= 1 || vh <= 1) return;

			// While diagrams are suppressed for navigation, a fully transparent bitmap is blitted
			// instead of labels.
			if (GlAnalysisDiagram.SuppressDiagramsForNav)
			{
				BlitEmptyOverlay(vw, vh);
				return;
			}

			// One flag per overlay layer, all derived from the diagram mode. Mode 1 covers frame
			// and pier forces, 2 reactions, 3 push-over hinges and 20 shell forces.
			bool showForceValues = Myglobals.DiagramValue == 1
				&& Myglobals.DrawDiagram == 1
				&& Myglobals.DiagramIncludeFrames != 0;
			bool showPierForces = Myglobals.DrawDiagram == 1
				&& MIBEZO.Analysis.PierSectionForces.DiagramsRequested();
			bool showReactionValues = Myglobals.DrawDiagram == 2;
			bool showShellValues = Myglobals.DrawDiagram == 20;
			// Hinge dots need push-over results (either flag) and both per-frame level arrays;
			// TryHoverPushHingeStation tests the same condition.
			bool showPushHinges = Myglobals.DrawDiagram == 3 && (Myglobals.ItIsPushOverResaults == 1
				|| AnalysisModel.ResultsBuffersKind == 1)
				&& Globals.PushHingeLevelI != null && Globals.PushHingeLevelJ != null;
			// With no layer and no hover, nothing is painted or blitted.
			if (!showForceValues && !showPierForces && !showReactionValues && !showShellValues && !showPushHinges && !HasHover) return;

			// The bitmap covers the whole viewport and is cleared to transparent, so after alpha
			// blending only drawn pixels cover the 3D scene.
			using (var bmp = new Bitmap(vw, vh, PixelFormat.Format32bppArgb))
			{
				using (var g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.Transparent);
					g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

					// The font size is given in pixels, so label height follows
					// Myglobals.TheFontSize regardless of screen DPI; one black brush is shared by
					// all label layers.
					using (var font = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel))
					using (var black = new SolidBrush(Color.Black))
					{
						if (showForceValues) DrawForceValueLabels(g, font, black);
						if (showPierForces) DrawPierForceLabels(g, font, black, Myglobals.DiagramValue == 1);
						if (showReactionValues) DrawReactionLabels(g, font, black);
						if (showShellValues)
						{
							if (Myglobals.ShellForceShowValues) DrawShellForceValueLabels(g, font, black);
							DrawShellForceLegend(g, font, black, vw, vh);
						}
						if (showPushHinges)
						{
							DrawPushOverHingeDots(g);
							DrawPushOverHingeLegend(g, font, black, vw, vh);
						}
						// The hover readout is drawn last so it sits above every other label.
						if (HasHover) DrawHoverReadout(g, font, black);
					}
				}
				// Upload runs after the Graphics is disposed, so all drawing has been flushed into
				// the bitmap.
				UploadAndBlit(bmp, 0, 0, vw, vh);
			}
		}

		/// <summary>
		/// Push-Over hinge dots with their Asce41 level labels.
		/// </summary>
		private static void DrawPushOverHingeDots(Graphics g)
		{
			// Hits are rebuilt from the current projection here too, so the hover targets match
			// the dots being painted.
			_pushHingeHits.Clear();
			RebuildPushHingeHits();
			if (_pushHingeHits.Count < 1) return;

			using (var labelFont = new Font("Tahoma", 8f, FontStyle.Bold, GraphicsUnit.Pixel))
			using (var outline = new Pen(Color.Black, 1.25f))
			using (var haloPen = new Pen(Color.White, 2.25f))
			{
				for (int hitIdx = 0; hitIdx < _pushHingeHits.Count; hitIdx++)
				{
					PushHingeHit hit = _pushHingeHits[hitIdx];
					// The level is resolved again per hit; stations or frames with no level above
					// zero get no dot.
					int level = ResolvePushHingeLevel(hit.StationIdx, hit.StoreFrame, hit.RelS);
					if (level < 1) continue;

					// The dot position is recomputed from the deformed frame at the hit's RelS and
					// projected again in DrawHingeDot, rather than reusing the stored pixel.
					double deform = Myglobals.DeformationScale;
					double[] xs, ys, zs;
					if (!AnalysisModel.TryDeformedFrameWorld(hit.StoreFrame, deform, out xs, out ys, out zs)
						|| xs == null || xs.Length < 2) continue;

					double pwx, pwy, pwz;
					PointAlongPolyline(xs, ys, zs, hit.RelS, out pwx, out pwy, out pwz);
					DrawHingeDot(g, haloPen, outline, labelFont, pwx, pwy, pwz, level, 5);
				}
			}
		}

		/// <summary>
		/// Resolve the Asce41 level of a hinge station. A station's own level wins;
		/// otherwise the frame's I or J end level is used, by position along the frame.
		/// </summary>
		private static int ResolvePushHingeLevel(int stationIdx, int storeFrame, double relS)
		{
			int level = 0;
			if (stationIdx >= 0
				&& Globals.PushHingeStationLevel != null
				&& stationIdx < Globals.PushHingeStationLevel.Length)
				level = Globals.PushHingeStationLevel[stationIdx];
			if (level >= 1) return level;

			if (Globals.PushHingeLevelI == null || Globals.PushHingeLevelJ == null) return level;
			// Frames are 1-based, so frame 0 and frames past either array's length fall back to
			// the (zero or less) station level.
			if (storeFrame < 1
				|| storeFrame >= Globals.PushHingeLevelI.Length
				|| storeFrame >= Globals.PushHingeLevelJ.Length) return level;
			return relS <= 0.5
				? Globals.PushHingeLevelI[storeFrame]
				: Globals.PushHingeLevelJ[storeFrame];
		}

		/// <summary>Prefer stored station→joint map, else the nearer frame end joint.</summary>
		private static int JointForPushHingeU(int storeFrame, double relS, int stationIdx)
		{
			// The stored station-to-joint entry is used only when it is a 1-based joint within the
			// column count of UDispAll. Otherwise the frame end nearer RelS is used, with exactly
			// 0.5 picking the first joint. A frame below 1 gives 0.
			if (stationIdx >= 0 && Globals.PushHingeStationJoint != null
				&& stationIdx < Globals.PushHingeStationJoint.Length)
			{
				int j = Globals.PushHingeStationJoint[stationIdx];
				int need = Globals.UDispAll != null ? Globals.UDispAll.GetLength(1) : 0;
				if (j >= 1 && j <= need) return j;
			}
			if (storeFrame < 1) return 0;
			int first = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(storeFrame);
			int second = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(storeFrame);
			return relS <= 0.5 ? first : second;
		}

		/// <summary>
		/// Fills _pushHingeHits in two passes. First come stored hinge stations, then fallback dots
		/// near frame ends that carry a level but have no station on that half of the frame. Frames
		/// are visited only while below the shorter level-array length n, since the arrays are
		/// indexed by 1-based frame number.
		/// </summary>
		private static void RebuildPushHingeHits()
		{
			_pushHingeHits.Clear();
			if (Globals.PushHingeLevelI == null || Globals.PushHingeLevelJ == null) return;
			int n = Math.Min(Globals.PushHingeLevelI.Length, Globals.PushHingeLevelJ.Length);
			int frames = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
			if (n <= 1 || frames < 1) return;
			// Both calls run before the station arrays are read below.
			AnalysisModel.EnsurePushHingeHoverStations();
			AnalysisModel.FillPushHingeStationUFromUDispAll();

			double deform = Myglobals.DeformationScale;
			int nst = Globals.PushHingeStationCount;
			bool usedStations = false;

			if (nst > 0 && Globals.PushHingeStationStoreFrame != null
				&& Globals.PushHingeStationRelS != null)
			{
				for (int ist = 0; ist < nst; ist++)
				{
					int ff = Globals.PushHingeStationStoreFrame[ist];
					// Stations referring to frames outside 1..frames are skipped.
					if (ff < 1 || ff > frames) continue;
					double relS = Globals.PushHingeStationRelS[ist];
					int lev = ResolvePushHingeLevel(ist, ff, relS);
					if (lev < 1) continue;
					// These are the same visibility, preview-scope and elevation-slice filters
					// used for the frame diagrams, so hidden frames get no pickable dots.
					if (!GlPreviewScope.IsFrameAllowed(ff)) continue;
					if (!AmsDraw.IsFrameEffectivelyShown(ff)) continue;
					if (!GlAnalysisDiagram.PassesElevationDiagramSlice(ff)) continue;

					double[] xs, ys, zs;
					if (!AnalysisModel.TryDeformedFrameWorld(ff, deform, out xs, out ys, out zs)
						|| xs == null || xs.Length < 2) continue;

					double wx, wy, wz;
					PointAlongPolyline(xs, ys, zs, relS, out wx, out wy, out wz);

					float sx, sy;
					// Only points that project into the client area become hits, so every stored
					// hit has a valid pixel.
					if (!GlPick.TryProjectDraderexToClient(wx, wy, wz, out sx, out sy)) continue;

					_pushHingeHits.Add(new PushHingeHit
					{
						StationIdx = ist,
						StoreFrame = ff,
						RelS = relS,
						JointForU = JointForPushHingeU(ff, relS, ist),
						Sx = (int)Math.Round((double)sx),
						Sy = (int)Math.Round((double)sy)
					});
					usedStations = true;
				}
			}

			// End-station fallback (frame ends without station hits).
			for (int ff = 1; ff <= frames && ff < n; ff++)
			{
				if (!GlPreviewScope.IsFrameAllowed(ff)) continue;
				if (!AmsDraw.IsFrameEffectivelyShown(ff)) continue;
				if (!GlAnalysisDiagram.PassesElevationDiagramSlice(ff)) continue;

				int levI = Globals.PushHingeLevelI[ff];
				int levJ = Globals.PushHingeLevelJ[ff];
				if (levI < 1 && levJ < 1) continue;

				// When stations exist for this frame, leave off end-cap hover dots too.
				if (usedStations)
				{
					bool hasStationI = false, hasStationJ = false;
					for (int k = 0; k < _pushHingeHits.Count; k++)
					{
						if (_pushHingeHits[k].StoreFrame != ff) continue;
						if (_pushHingeHits[k].RelS <= 0.5) hasStationI = true;
						else hasStationJ = true;
					}
					if ((levI < 1 || hasStationI) && (levJ < 1 || hasStationJ)) continue;
				}

				double[] xs, ys, zs;
				if (!AnalysisModel.TryDeformedFrameWorld(ff, deform, out xs, out ys, out zs)
					|| xs == null || xs.Length < 2) continue;

				if (levI >= 1)
				{
					bool skipI = false;
					if (usedStations)
					{
						for (int k = 0; k < _pushHingeHits.Count; k++)
							if (_pushHingeHits[k].StoreFrame == ff && _pushHingeHits[k].RelS <= 0.5) { skipI = true; break; }
					}
					if (!skipI)
					{
						double wx, wy, wz;
						PointAlongPolyline(xs, ys, zs, 0.08, out wx, out wy, out wz);
						float sx, sy;
						if (GlPick.TryProjectDraderexToClient(wx, wy, wz, out sx, out sy))
						{
							// Fallback hits take the frame end joint directly for their
							// displacement readout.
							_pushHingeHits.Add(new PushHingeHit
							{
								StationIdx = -1,
								StoreFrame = ff,
								RelS = 0.08,
								JointForU = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(ff),
								Sx = (int)Math.Round((double)sx),
								Sy = (int)Math.Round((double)sy)
							});
						}
					}
				}

				if (levJ >= 1)
				{
					bool skipJ = false;
					if (usedStations)
					{
						for (int k = 0; k < _pushHingeHits.Count; k++)
							if (_pushHingeHits[k].StoreFrame == ff && _pushHingeHits[k].RelS > 0.5) { skipJ = true; break; }
					}
					if (!skipJ)
					{
						double wx, wy, wz;
						PointAlongPolyline(xs, ys, zs, 0.92, out wx, out wy, out wz);
						float sx, sy;
						if (GlPick.TryProjectDraderexToClient(wx, wy, wz, out sx, out sy))
						{
							_pushHingeHits.Add(new PushHingeHit
							{
								StationIdx = -1,
								StoreFrame = ff,
								RelS = 0.92,
								JointForU = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(ff),
								Sx = (int)Math.Round((double)sx),
								Sy = (int)Math.Round((double)sy)
							});
						}
					}
				}
			}
		}

		/// <summary>World point at arc-length fraction t (0..1) along the polyline.</summary>
		private static void PointAlongPolyline(double[] xs, double[] ys, double[] zs, double t,
			out double x, out double y, out double z)
		{
			// Finds the point at arc-length fraction t along the polyline in two passes: total
			// length first, then a walk to t·total. Example: (0,0,0),(3,0,0),(3,4,0) has segments
			// 3 and 4, total 7. t=0.5 gives target 3.5, which lands 0.5 into the second segment,
			// so f=0.125 and the point is (3,0.5,0). Callers here pass at least two points.
			x = xs[0]; y = ys[0]; z = zs[0];
			if (xs == null || xs.Length < 2) return;
			if (t <= 0) { x = xs[0]; y = ys[0]; z = zs[0]; return; }
			if (t >= 1) { x = xs[xs.Length - 1]; y = ys[ys.Length - 1]; z = zs[zs.Length - 1]; return; }

			double total = 0;
			for (int k = 1; k < xs.Length; k++)
			{
				double dx = xs[k] - xs[k - 1], dy = ys[k] - ys[k - 1], dz = zs[k] - zs[k - 1];
				total += Math.Sqrt(dx * dx + dy * dy + dz * dz);
			}
			// A zero-length polyline returns its first point.
			if (total < 1e-12) { x = xs[0]; y = ys[0]; z = zs[0]; return; }

			double target = t * total;
			double walked = 0;
			for (int k = 1; k < xs.Length; k++)
			{
				double dx = xs[k] - xs[k - 1], dy = ys[k] - ys[k - 1], dz = zs[k] - zs[k - 1];
				double segLen = Math.Sqrt(dx * dx + dy * dy + dz * dz);
				// The last-segment condition catches any rounding shortfall in the walked length;
				// f is clamped to 0..1, so the result stays on the segment.
				if (walked + segLen >= target || k == xs.Length - 1)
				{
					double f = segLen > 1e-12 ? (target - walked) / segLen : 0;
					if (f < 0) f = 0; if (f > 1) f = 1;
					x = xs[k - 1] + f * dx;
					y = ys[k - 1] + f * dy;
					z = zs[k - 1] + f * dz;
					return;
				}
				walked += segLen;
			}
		}

		/// <summary>Filled, outlined dot in the level color with a level label.</summary>
		private static void DrawHingeDot(Graphics g, Pen halo, Pen edge, Font font,
			double ax, double ay, double az, int level, int radius)
		{
			// Nothing is drawn when the point does not project. The wider white halo is drawn
			// first, then the level-colour fill, then the thin black edge, so the dot reads on
			// both light and dark backgrounds.
			float sx, sy;
			if (!GlPick.TryProjectDraderexToClient(ax, ay, az, out sx, out sy)) return;

			Color fill = PushOverAsce41.LevelColor(level);
			using (var br = new SolidBrush(fill))
			{
				g.DrawEllipse(halo, sx - radius, sy - radius, radius * 2, radius * 2);
				g.FillEllipse(br, sx - radius, sy - radius, radius * 2, radius * 2);
				g.DrawEllipse(edge, sx - radius, sy - radius, radius * 2, radius * 2);
			}

			// Level label just above/right of the dot, black over a white offset copy.
			string label = PushOverAsce41.LevelLetter(level);
			using (var ink = new SolidBrush(Color.Black))
			using (var outline = new SolidBrush(Color.White))
			{
				// A white copy shifted one pixel right and down is drawn under the black label as
				// a simple shadow.
				g.DrawString(label, font, outline, sx + radius + 1, sy - radius - 1);
				g.DrawString(label, font, ink, sx + radius, sy - radius - 2);
			}
		}

		/// <summary>Mini legend: one colored dot and letter per Asce41 level.</summary>
		private static void DrawPushOverHingeLegend(Graphics g, Font font, Brush brush, int vw, int vh)
		{
			// Each of the five levels gets a 30 px slot (10 swatch + 6 + 14 text). The bar is 5·30
			// + 20 = 170 px wide and 10 + 20 + 2 = 32 px tall, centred horizontally with its
			// bottom 48 px above the viewport bottom. Example: an 800x600 viewport gives left 315
			// and top 520; both are held at 8 px or more.
			int[] levels = { 0, 1, 2, 3, 4 };
			int swatch = 10, gap = 10;
			int rowH = swatch + 6 + 14;
			int barW = levels.Length * rowH + gap * 2;
			int barH = swatch + gap * 2 + 2;

			int left = Math.Max(8, (vw - barW) / 2);
			int top = Math.Max(8, vh - barH - 48);

			using (var back = new SolidBrush(Color.FromArgb(230, 255, 255, 255)))
			using (var border = new Pen(Color.FromArgb(180, 80, 80, 80)))
			{
				g.FillRectangle(back, left, top, barW, barH);
				g.DrawRectangle(border, left, top, barW, barH);
			}

			int x = left + gap;
			int swatchY = top + gap;
			for (int i = 0; i < levels.Length; i++)
			{
				Color c = PushOverAsce41.LevelColor(levels[i]);
				using (var fill = new SolidBrush(c))
				using (var edge = new Pen(Color.FromArgb(60, 60, 60)))
				{
					g.FillEllipse(fill, x, swatchY, swatch, swatch);
					g.DrawEllipse(edge, x, swatchY, swatch, swatch);
				}
				g.DrawString(PushOverAsce41.LevelLetter(levels[i]), font, brush,
					x + swatch + 3, swatchY);
				x += rowH;
			}
		}

		/// <summary>
		/// Uploads a fully transparent bitmap into the shared texture and draws it, so no labels
		/// show while the diagrams are suppressed.
		/// </summary>
		private static void BlitEmptyOverlay(int vw, int vh)
		{
			using (var bmp = new Bitmap(vw, vh, PixelFormat.Format32bppArgb))
			{
				using (var g = Graphics.FromImage(bmp))
					g.Clear(Color.Transparent);
				UploadAndBlit(bmp, 0, 0, vw, vh);
			}
		}

		/// <summary>
		/// Reaction values below each visible joint; joints with a support glyph also get
		/// their number in blue.
		/// </summary>
		private static void DrawReactionLabels(Graphics g, Font font, Brush brush)
		{
			// PNodeReactionsD rows 0 to 5 hold Fx, Fy, Fz, Mx, My and Mz, and column i-1 belongs
			// to joint i. With fewer columns than joints nothing is drawn.
			if (Globals.PNodeReactionsD == null) return;
			int joints = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
			if (Globals.PNodeReactionsD.GetLength(1) < joints) return;

			using (var labelBrush = new SolidBrush(Color.Blue))
			{
				for (int i = 1; i <= joints; i++)
				{
					if (!AmsDraw.IsJointEffectivelyShown(i)) continue;
					if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(
						MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(i),
						MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(i),
						MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i))) continue;

					float sxF, syF;
					if (!GlPick.TryProjectDraderexToClient(
						MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(i),
						MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(i),
						MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i), out sxF, out syF)) continue;
					// Text starts 10 px left of the joint. The first shown component goes 15 px
					// below it and each further one another 15 px down; the blue joint number sits
					// 15 px above.
					int tx = (int)Math.Round((double)sxF) - 10;
					int ty = (int)Math.Round((double)syF);
					int ri = i - 1;

					if (GlRestraints.JointHasSupportGlyph(i))
						g.DrawString(i.ToString(), font, labelBrush, tx, ty - 15);

					AppendReactionLine(g, font, brush, ref ty, tx, "Fx", Myglobals.ShowFxReaction,
						Globals.PNodeReactionsD[0, ri]);
					AppendReactionLine(g, font, brush, ref ty, tx, "Fy", Myglobals.ShowFyReaction,
						Globals.PNodeReactionsD[1, ri]);
					AppendReactionLine(g, font, brush, ref ty, tx, "Fz", Myglobals.ShowFzReaction,
						Globals.PNodeReactionsD[2, ri]);
					AppendReactionLine(g, font, brush, ref ty, tx, "Mx", Myglobals.ShowMxReaction,
						Globals.PNodeReactionsD[3, ri]);
					AppendReactionLine(g, font, brush, ref ty, tx, "My", Myglobals.ShowMyReaction,
						Globals.PNodeReactionsD[4, ri]);
					AppendReactionLine(g, font, brush, ref ty, tx, "Mz", Myglobals.ShowMzReaction,
						Globals.PNodeReactionsD[5, ri]);
				}
			}
		}

		private static void AppendReactionLine(Graphics g, Font font, Brush brush,
			ref int ty, int tx, string prefix, int showFlag, double rawValue)
		{
			// A component is drawn only when its show flag is 1 and its rounded value is non-zero.
			// ty advances only when a line is drawn, so hidden or zero components leave no gap.
			// Components whose prefix starts with "M" are rounded as moments.
			if (showFlag != 1) return;
			bool moment = prefix != null && prefix.StartsWith("M");
			double v = DisplayUnits.RoundSolver(rawValue, moment, Myglobals.RoundingP);
			if (v == 0) return;
			ty += 15;
			g.DrawString(prefix + "= " + v.ToString(), font, brush, tx, ty);
		}

		private static void DrawForceValueLabels(Graphics g, Font font, Brush brush)
		{
			// For each allowed, visible frame, builds the scaled diagram tip points in world space
			// and projects them. Tips that fail projection become Point.Empty, which
			// DrawForceValueAt skips. A frame with no projected tip gets no labels.
			if (Myglobals.DiagramIncludeFrames == 0) return;
			double powerScale;
			if (!GlAnalysisDiagram.TryGetForceDiagramScale(out powerScale)) return;

			int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
			for (int f = 1; f <= frameCount; f++)
			{
				if (!GlPreviewScope.IsFrameAllowed(f)) continue;
				if (!GlAnalysisDiagram.IsFrameVisibleForForceDiagram(f)) continue;

				int nSec = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(f);
				if (nSec < 1) continue;

				double[] tipWx, tipWy, tipWz, vals;
				// nSec is replaced by the count returned from the builder, and the loop below
				// reads stations 0..nSec from the returned arrays.
				if (!GlAnalysisDiagram.TryBuildFrameDiagramPoints(f, powerScale, out tipWx, out tipWy, out tipWz, out vals, out nSec))
					continue;

				Point[] tipPts = new Point[nSec + 1];
				bool anyProjected = false;
				for (int j = 0; j <= nSec; j++)
				{
					float sx, sy;
					if (!GlPick.TryProjectDraderexToClient(tipWx[j], tipWy[j], tipWz[j], out sx, out sy))
					{
						tipPts[j] = Point.Empty;
						continue;
					}
					tipPts[j] = new Point(
						(int)Math.Round((double)sx),
						(int)Math.Round((double)sy));
					anyProjected = true;
				}
				if (!anyProjected) continue;

				DrawForceDiagramValueLabels(g, font, brush, tipPts, vals, nSec);
			}
		}

		/// <summary>
		/// Every pier diagram gets its name near its first tip. Numeric story values are added only
		/// when values are requested and the camera is not moving.
		/// </summary>
		private static void DrawPierForceLabels(Graphics g, Font font, Brush brush, bool showValues)
		{
			double powerScale;
			if (!GlAnalysisDiagram.TryGetForceDiagramScale(out powerScale)) return;

			var piers = GlAnalysisDiagram.PierDiagrams();
			for (int pi = 0; pi < piers.Count; pi++)
			{
				var dd = piers[pi];
				double[] tipX, tipY, tipZ, s1X, s1Y, s1Z, values;
				if (!GlAnalysisDiagram.TryBuildPierDiagramPoints(dd, powerScale, out tipX, out tipY, out tipZ,
					out s1X, out s1Y, out s1Z, out values)) continue;

				// Pier name at the first station.
				float bx, by;
				if (GlPick.TryProjectDraderexToClient(tipX[0], tipY[0], tipZ[0], out bx, out by))
					g.DrawString(dd.Name, font, brush, bx + 4, by - 14);

				if (!showValues) continue;
				if (GlAxesAndGrid.IsCameraMotionActive) continue;
				DrawPierStoryValueLabels(g, font, brush, dd, powerScale);
			}
		}

		/// <summary>Story elevations, base level included.</summary>
		private static System.Collections.Generic.List<double> StoryElevationsForPiers()
		{
			// Levels 0..top inclusive, so the base level comes first and is followed by each
			// story. An exception stops the loop, and the levels gathered so far are returned.
			var list = new System.Collections.Generic.List<double>();
			try
			{
				int top = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
				for (int k = 0; k <= top; k++)
					list.Add(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k));
			}
			catch { }
			return list;
		}

		/// <summary>
		/// Numeric labels at story elevations for the active pier component, plus the
		/// lower-level value when it differs. Overlapping labels are skipped.
		/// </summary>
		private static void DrawPierStoryValueLabels(Graphics g, Font font, Brush brush,
			MIBEZO.Analysis.PierSectionForces.Diagram diagram, double powerScale)
		{
			// The component number picks the sign and direction of the label offset. Components 2,
			// 3 and 71 flip the sign in DrawPierLevelValue. Components 3 and 4 offset along the
			// diagram's E3 direction, and all others along E2.
			if (diagram == null || diagram.Stations == null || diagram.Stations.Length < 2) return;
			int comp = Myglobals.AnyDiagram;
			bool shearSide = comp == 2 || comp == 3 || comp == 71;
			bool axisSide = comp == 3 || comp == 4;
			double dx = axisSide ? diagram.E3x : diagram.E2x;
			double dy = axisSide ? diagram.E3y : diagram.E2y;

			var stations = MIBEZO.Analysis.PierSectionForces.StoryLevelStations(
				diagram, StoryElevationsForPiers());
			if (stations.Count == 0) return;

			// Rectangles of labels already drawn for this pier; DrawPierLevelValue uses them to
			// drop overlapping labels.
			var drawn = new System.Collections.Generic.List<Rectangle>();
			for (int si = 0; si < stations.Count; si++)
			{
				var st = stations[si];
				double upperRaw = MIBEZO.Analysis.PierSectionForces.ComponentValue(st.Upper, comp);
				bool moment = DisplayUnits.DiagramComponentIsMoment(comp);
				double upperRounded = DisplayUnits.RoundSolver(upperRaw, moment, Myglobals.RoundingP);

				// A lower value is shown only when it rounds differently from the upper one. The
				// upper label then takes slot 1 (above the tip) and the lower takes slot 2
				// (below). A single value uses slot 0.
				bool hasLower = false;
				double lowerRaw = 0;
				double lowerRounded = 0;
				if (st.Lower != null)
				{
					lowerRaw = MIBEZO.Analysis.PierSectionForces.ComponentValue(st.Lower, comp);
					lowerRounded = DisplayUnits.RoundSolver(lowerRaw, moment, Myglobals.RoundingP);
					hasLower = lowerRounded != upperRounded;
				}

				DrawPierLevelValue(g, font, brush, diagram, powerScale, dx, dy,
					shearSide, st.Z, upperRaw, hasLower ? 1 : 0, drawn);
				if (hasLower)
					DrawPierLevelValue(g, font, brush, diagram, powerScale, dx, dy,
						shearSide, st.Z, lowerRaw, 2, drawn);
			}
		}

		private static void DrawPierLevelValue(Graphics g, Font font, Brush brush,
			MIBEZO.Analysis.PierSectionForces.Diagram diagram, double powerScale,
			double dx, double dy, bool shearSide, double z, double raw, int slot,
			System.Collections.Generic.List<Rectangle> used)
		{
			bool moment = DisplayUnits.DiagramComponentIsMoment(Myglobals.AnyDiagram);
			double rounded = DisplayUnits.RoundSolver(raw, moment, Myglobals.RoundingP);
			// Slot 0 hides values that round to zero. Slots 1 and 2 still draw a zero, because the
			// pair shows a jump at the level.
			if (rounded == 0 && slot == 0) return;

			// The tip is the pier centre minus value·scale·direction. Example: Cx 10, value 5,
			// scale 0.1 and direction x 1 give tipX 9.5; with the sign flip the tip lands at 10.5
			// instead.
			double val = shearSide ? -raw : raw;
			double tipX = diagram.Cx - val * powerScale * dx;
			double tipY = diagram.Cy - val * powerScale * dy;

			float sx, sy;
			if (!GlPick.TryProjectDraderexToClient(tipX, tipY, z, out sx, out sy)) return;

			int px = (int)Math.Round((double)sx);
			int py = (int)Math.Round((double)sy);
			int textX = px - 10;
			// Slot 1 goes 20 px above the tip and slot 2 goes 5 px below. Slot 0 goes below for
			// positive values and above for negative ones, matching DrawForceValueAt.
			int textY = slot == 1 ? py - 20 : (rounded > 0 ? py + 5 : py - 20);
			if (slot == 2) textY = py + 5;

			string s = rounded.ToString();
			var sz = g.MeasureString(s, font);
			// The label rectangle is measured before drawing, and the label is skipped if it
			// intersects any earlier label of this pier.
			var rect = new Rectangle(textX, textY, (int)Math.Ceiling(sz.Width), (int)Math.Ceiling(sz.Height));
			for (int u = 0; u < used.Count; u++)
				if (used[u].IntersectsWith(rect)) return;
			used.Add(rect);

			g.DrawString(s, font, brush, textX, textY);
		}

		/// <summary>
		/// Numeric labels at diagram peaks: start (0), end (size), and interior local extremes.
		/// </summary>
		private static void DrawForceDiagramValueLabels(Graphics g, Font font, Brush brush,
			Point[] tipPts, double[] vals, int nSec)
		{
			// Labels both end stations, the interior maximum if positive, the interior minimum if
			// negative and at a different station, and then every other strict interior peak above
			// zero or trough below zero. Example: values [0,4,1,5,-2,3,0] with nSec 6 label
			// stations 3 (5), 4 (-2), 1 (4) and 5 (3). The end zeros round to 0 and are hidden.
			if (tipPts == null || vals == null || nSec < 1) return;
			if (tipPts.Length < nSec + 1 || vals.Length < nSec + 1) return;

			DrawForceValueAt(g, font, brush, tipPts, 0, vals[0]);
			DrawForceValueAt(g, font, brush, tipPts, nSec, vals[nSec]);

			// With one segment there are no interior stations.
			if (nSec < 2) return;

			int iMax = 1, iMin = 1;
			double vMax = vals[1], vMin = vals[1];
			for (int i = 2; i < nSec; i++)
			{
				if (vals[i] > vMax) { vMax = vals[i]; iMax = i; }
				if (vals[i] < vMin) { vMin = vals[i]; iMin = i; }
			}

			if (vMax > 0)
				DrawForceValueAt(g, font, brush, tipPts, iMax, vMax);
			if (vMin < 0 && iMin != iMax)
				DrawForceValueAt(g, font, brush, tipPts, iMin, vMin);

			// Additional strict local extremes (representing double curvature points)
			for (int i = 1; i < nSec; i++)
			{
				// Peaks need to be strictly above the previous value and at least the next, so a
				// flat top is labelled only once, at its first station.
				if (i == iMax || i == iMin) continue; // Already drawn

				double v = vals[i];
				bool isPeak = (v > vals[i - 1] && v >= vals[i + 1]);
				bool isTrough = (v < vals[i - 1] && v <= vals[i + 1]);

				if (isPeak && v > 0)
					DrawForceValueAt(g, font, brush, tipPts, i, v);
				else if (isTrough && v < 0)
					DrawForceValueAt(g, font, brush, tipPts, i, v);
			}
		}

		private static void DrawForceValueAt(Graphics g, Font font, Brush brush, Point[] tipPts, int j, double raw)
		{
			// Tips that failed projection were stored as Point.Empty and get no label.
			if (tipPts[j].IsEmpty) return;
			bool moment = DisplayUnits.DiagramComponentIsMoment(Myglobals.AnyDiagram);
			double rounded = DisplayUnits.RoundSolver(raw, moment, Myglobals.RoundingP);
			if (rounded == 0) return;
			int textX = tipPts[j].X - 10;
			// Positive values are placed 5 px below the tip and negative ones 20 px above, so text
			// tends to sit on the outer side of the diagram.
			int textY = rounded > 0 ? tipPts[j].Y + 5 : tipPts[j].Y - 20;
			g.DrawString(rounded.ToString(), font, brush, textX, textY);
		}

		private static void DrawShellForceValueLabels(Graphics g, Font font, Brush brush)
		{
			// Shell value labels are skipped while the camera moves. An exception from the contour
			// label routine falls back to the per-joint labels below.
			if (GlAxesAndGrid.IsCameraMotionActive) return;
			try
			{
				GlShellForceContour.DrawValueLabels(g, font, brush);
			}
			catch
			{
				DrawShellForceValueLabelsLegacy(g, font, brush);
			}
		}

		/// <summary>
		/// Reads the current GL modelview, projection and viewport into new arrays. Fails if any GL
		/// call throws or the viewport is under 2 px on a side.
		/// </summary>
		private static bool GetProjectionState(out double[] model, out double[] proj, out int[] vp)
		{
			model = new double[16];
			proj = new double[16];
			vp = new int[4];
			try
			{
				Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
				Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
				Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
				return vp[2] >= 2 && vp[3] >= 2;
			}
			catch { return false; }
		}

		/// <summary>
		/// Labels each mesh corner joint once; the HashSet keeps the value from the first element,
		/// in index order, that uses that joint. Each label is centred on the joint over a
		/// translucent white box.
		/// </summary>
		private static void DrawShellForceValueLabelsLegacy(Graphics g, Font font, Brush brush)
		{
			if (!MIBEZO.Analysis.ShellForceRecovery.HasResults) return;

			var drawn = new System.Collections.Generic.HashSet<int>();
			for (int e = 1; e <= ShellMesh.Number; e++)
			{
				if (Globals.ShellForceHasElem == null || e >= Globals.ShellForceHasElem.Length
					|| !Globals.ShellForceHasElem[e]) continue;
				int wallNum = ShellMesh.InShell[e];
				if (wallNum <= 0 || !AmsDraw.IsShellEffectivelyShown(wallNum)) continue;

				int cornerCount = Math.Min(4, ShellMesh.PointNumbers[e]);
				for (int k = 1; k <= cornerCount; k++)
				{
					int gm = ShellMesh.JointNo[e, k];
					if (gm <= 0 || !drawn.Add(gm)) continue;

					double jx, jy, jz;
					GlShellForceContour.GetMeshJointWorld(gm, out jx, out jy, out jz);
					if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(jx, jy, jz)) continue;

					float sx, sy;
					if (!GlPick.TryProjectDraderexToClient(jx, jy, jz, out sx, out sy)) continue;

					double val = GlShellForceContour.CornerDisplay(e, k);
					string label = MIBEZO.Analysis.ShellForceKernel.FormatDisplay(
						val, Myglobals.ShellForceOutputKind, Myglobals.RoundingP);
					var sz = g.MeasureString(label, font);
					float tx = sx - sz.Width / 2f;
					float ty = sy - sz.Height / 2f;
					using (var bg = new SolidBrush(Color.FromArgb(200, 255, 255, 255)))
					{
						g.FillRectangle(bg, tx - 1, ty, sz.Width + 2, sz.Height);
					}
					g.DrawString(label, font, brush, tx, ty);
				}
			}
		}

		private static void DrawShellForceLegend(Graphics g, Font font, Brush brush, int vw, int vh)
		{
			ShellForceContourGdi.DrawLegend(g, font, brush, vw, vh);
		}

		/// <summary>
		/// Output kind 0 has 14 components and other kinds have 9; an out-of-range selection falls
		/// back to component 0.
		/// </summary>
		private static int ActiveComp()
		{
			int kind = Myglobals.ShellForceOutputKind;
			int ncomp = (kind == 0) ? 14 : 9;
			int c = Myglobals.ShellForceComponent;
			return (c < 0 || c >= ncomp) ? 0 : c;
		}

		/// <summary>
		/// Builds the header line "name= value unit" for the active component. With no element, the
		/// face sign is 1. The section values from TryElementSection are passed on to the display
		/// conversion.
		/// </summary>
		private static string QuantityHeader(double[] solver, int elem, double[] strain = null)
		{
			int kind = Myglobals.ShellForceOutputKind;
			int comp = ActiveComp();
			int face = elem > 0 ? GlShellForceContour.FaceSign(elem) : 1;
			double thk, h13, h24;
			MIBEZO.Analysis.ShellForceRecovery.TryElementSection(elem, out thk, out h13, out h24);
			double val = MIBEZO.Analysis.ShellForceKernel.ToDisplay(
				solver, kind, comp, h24, thk, h13, face, strain);
			string name = MIBEZO.Analysis.ShellForceRecovery.ComponentName(kind, comp);
			return name + "= " + MIBEZO.Analysis.ShellForceKernel.FormatDisplay(
				val, kind, Myglobals.RoundingP)
				+ " " + MIBEZO.Analysis.ShellForceRecovery.UnitLabel(kind, comp);
		}

		/// <summary>
		/// Kind 0 gives the eight stored resultants, in solver order 0..7, with fixed names. Kind 1
		/// gives one line per stress name and any other kind one line per strain name. Every line
		/// takes the unit of component 0.
		/// </summary>
		private static string[] QuantityLines(double[] solver, int elem, double[] strain = null)
		{
			int kind = Myglobals.ShellForceOutputKind;
			int decimals = MIBEZO.Analysis.ShellForceKernel.DisplayDecimals(kind, Myglobals.RoundingP);
			if (kind == 0)
			{
				string[] plain = new string[8];
				string[] nm = new string[] { "F11", "F22", "F12", "M11", "M22", "M12", "V13", "V23" };
				for (int i = 0; i < 8; i++)
					plain[i] = nm[i] + "= " + MIBEZO.Analysis.ShellForceKernel.FormatStoredResultant(
						i, solver[i], decimals);
				return plain;
			}
			int face = elem > 0 ? GlShellForceContour.FaceSign(elem) : 1;
			double thk, h13, h24;
			MIBEZO.Analysis.ShellForceRecovery.TryElementSection(elem, out thk, out h13, out h24);
			string[] names = (kind == 1)
				? MIBEZO.Analysis.ShellForceKernel.StressNames
				: MIBEZO.Analysis.ShellForceKernel.StrainNames;
			string unit = MIBEZO.Analysis.ShellForceKernel.UnitLabel(kind, 0);
			string[] lines = new string[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				double v = MIBEZO.Analysis.ShellForceKernel.ToDisplay(
					solver, kind, i, h24, thk, h13, face, strain);
				lines[i] = names[i] + "= " + MIBEZO.Analysis.ShellForceKernel.FormatDisplay(
					v, kind, Myglobals.RoundingP) + " " + unit;
			}
			return lines;
		}

		/// <summary>
		/// Draws a 10 px crosshair and a box sized to its rows: widest row plus 10 px, by rows·15 +
		/// 10 px. The box goes above and to the right, moving below the point when it would cross
		/// the top. Example: 12 rows give a height of 190 px, so at tempY 100 the top would be -100
		/// and moves to 110.
		/// </summary>
		private static void DrawShellForceJointPanel(Graphics g, Font font, Brush brush,
			int meshJointIndex, int tempX, int tempY)
		{
			g.DrawLine(Pens.Black, tempX + 5, tempY, tempX - 5, tempY);
			g.DrawLine(Pens.Black, tempX, tempY + 5, tempX, tempY - 5);

			double[] b = new double[8];
			// With no joint base values, only the crosshair is drawn.
			if (!MIBEZO.Analysis.ShellForceRecovery.TryCopyJointBase(meshJointIndex, b)) return;
			int nearElem = GlShellForceContour.ElementAtJoint(meshJointIndex);
			double[] strainLoc = new double[8];
			// Strain is passed only when it could be copied, so the conversion gets null
			// otherwise.
			double[] strain = MIBEZO.Analysis.ShellForceRecovery.TryCopyJointStrain(
				meshJointIndex, strainLoc) ? strainLoc : null;

			var rows = new System.Collections.Generic.List<string>();
			rows.Add(QuantityHeader(b, nearElem, strain));
			rows.Add("Joint Mesh: " + meshJointIndex);
			rows.Add("Story= " + GetMeshJointStoryName(meshJointIndex));
			rows.AddRange(QuantityLines(b, nearElem, strain));

			int lineH = 15;
			int textH = rows.Count * lineH + 10;
			int maxW = 0;
			foreach (string r in rows)
				maxW = Math.Max(maxW, (int)Math.Ceiling(g.MeasureString(r, font).Width));
			maxW += 10;

			int left = tempX + 10;
			int top = tempY - 10 - textH;
			if (top < 0) top = tempY + 10;
			using (var fill = new SolidBrush(Color.LemonChiffon))
				g.FillRectangle(fill, left - 5, top, maxW, textH);
			g.DrawRectangle(Pens.Gray, left - 5, top, maxW, textH);

			int baseLine = top + 5;
			foreach (string r in rows)
			{
				g.DrawString(r, font, brush, left, baseLine);
				baseLine += lineH;
			}
		}

		/// <summary>
		/// Outlines the hovered quad and marks the cursor with a black dot in a white ring. The
		/// panel uses the ShellForceJoint layout with a bold header, and it also flips to the left
		/// of the point when it would pass the right edge.
		/// </summary>
		private static void DrawShellForceSurfacePanel(Graphics g, Font font, Brush brush,
			int tempX, int tempY)
		{
			var pts = new PointF[4];
			for (int i = 0; i < 4; i++) pts[i] = new PointF(_hoverQuadX[i], _hoverQuadY[i]);
			using (var outline = new Pen(Color.FromArgb(220, 30, 30, 30), 1.5f))
				g.DrawPolygon(outline, pts);
			using (var dot = new SolidBrush(Color.Black))
				g.FillEllipse(dot, tempX - 3, tempY - 3, 6, 6);
			using (var ink = new Pen(Color.White, 1.5f))
				g.DrawEllipse(ink, tempX - 4, tempY - 4, 8, 8);

			// The wall number is read only for an element index within the mesh; otherwise the
			// "(Wall n)" suffix is omitted.
			int wall = (_hoverElem > 0 && _hoverElem <= ShellMesh.Number)
				? ShellMesh.InShell[_hoverElem] : 0;
			double[] strain = _hoverShellStrainOk ? _hoverShellStrain : null;
			var rows = new System.Collections.Generic.List<string>();
			rows.Add(QuantityHeader(_hoverShellBase, _hoverElem, strain));
			rows.Add("Shell Elem: " + _hoverElem + (wall > 0 ? "  (Wall " + wall + ")" : ""));
			rows.AddRange(QuantityLines(_hoverShellBase, _hoverElem, strain));

			int lineH = 15;
			int textH = rows.Count * lineH + 10;
			int maxW = 0;
			using (var bold = new Font(font, FontStyle.Bold))
			{
				foreach (string r in rows)
					maxW = Math.Max(maxW, (int)Math.Ceiling(g.MeasureString(r, bold).Width));
				maxW += 10;
				int left = tempX + 14;
				int top = tempY - 10 - textH;
				if (top < 0) top = tempY + 14;
				// With no clip set on this bitmap's Graphics, the visible bounds are the bitmap's
				// own extent.
				var clip = g.VisibleClipBounds;
				// Example: tempX 700, maxW 200 and a clip right of 800 give a box right edge of
				// 909. The panel then moves to left 491, so the box ends 9 px left of the point.
				if (left - 5 + maxW > clip.Right) left = tempX - 14 - maxW + 5;
				using (var fill = new SolidBrush(Color.FromArgb(235, 255, 250, 205)))
					g.FillRectangle(fill, left - 5, top, maxW, textH);
				g.DrawRectangle(Pens.Gray, left - 5, top, maxW, textH);
				int baseLine = top + 5;
				for (int i = 0; i < rows.Count; i++)
				{
					g.DrawString(rows[i], i == 0 ? bold : font, brush, left, baseLine);
					baseLine += lineH;
				}
			}
		}

		private static void DrawHoverReadout(Graphics g, Font font, Brush brush)
		{
			// Dispatches on _hoverKind. Each branch also checks that the index it needs was set,
			// so a kind left without its data draws nothing.
			if (_hoverKind == HoverKind.ShellForceJoint && _hoverJoint > 0)
			{
				DrawShellForceJointPanel(g, font, brush, _hoverJoint, _hoverScreenX, _hoverScreenY);
				return;
			}
			if (_hoverKind == HoverKind.ShellForceSurface && _hoverElem > 0)
			{
				DrawShellForceSurfacePanel(g, font, brush, _hoverScreenX, _hoverScreenY);
				return;
			}
			if (_hoverKind == HoverKind.ForceOnFrame)
			{
				using (var p = new Pen(Color.Red, 3))
					g.DrawEllipse(p, _hoverScreenX - 10, _hoverScreenY - 10, 20, 20);
				// The frame value was already converted to display units in TryHoverForceDiagram
				// and is only rounded to RoundingP digits here.
				g.DrawString(Math.Round(_hoverForceValue, Myglobals.RoundingP).ToString(),
					font, brush, _hoverScreenX + 10, _hoverScreenY - 15);
			}
			else if (_hoverKind == HoverKind.PierForce)
			{
				using (var p = new Pen(Color.Red, 3))
					g.DrawEllipse(p, _hoverScreenX - 8, _hoverScreenY - 8, 16, 16);
				string name = string.IsNullOrEmpty(_hoverPierName) ? "Pier" : _hoverPierName;
				// The pier name and elevation go 28 px above the point and the value 12 px above;
				// the elevation is rounded to RoundingL digits.
				g.DrawString(name + "   Z= " + DisplayUnits.PlanZ(Math.Round(_hoverPierZ, Myglobals.RoundingL)),
					font, brush, _hoverScreenX + 12, _hoverScreenY - 28);
				g.DrawString(Math.Round(_hoverForceValue, Myglobals.RoundingP).ToString(),
					font, brush, _hoverScreenX + 12, _hoverScreenY - 12);
			}
			else if (_hoverKind == HoverKind.PushHingeStation && (_hoverHingeStation >= 0 || _hoverHingeFrame > 0))
				DrawPushHingeStationPanel(g, font, brush, _hoverScreenX, _hoverScreenY);
			else if (_hoverKind == HoverKind.DeformedJoint && _hoverJoint > 0)
				DrawJointDisplacementPanel(g, font, brush, _hoverJoint, _hoverScreenX, _hoverScreenY);
			else if (_hoverKind == HoverKind.DeformedMeshJoint && _hoverJoint > 0)
				DrawMeshJointDisplacementPanel(g, font, brush, _hoverJoint, _hoverScreenX, _hoverScreenY);
		}

		/// <summary>
		/// Draws a crosshair and a fixed 115x140 px box above and right of the point. When the
		/// point is within 150 px of the top, the box is pinned to span y 0..140.
		/// </summary>
		private static void DrawPushHingeStationPanel(Graphics g, Font font, Brush brush, int tempX, int tempY)
		{
			g.DrawLine(Pens.Black, tempX + 5, tempY, tempX - 5, tempY);
			g.DrawLine(Pens.Black, tempX, tempY + 5, tempX, tempY - 5);

			int left = tempX + 10;
			int bottom = tempY - 10;
			if (tempY - 150 < 0) bottom = 150;

			using (var fill = new SolidBrush(Color.LemonChiffon))
			{
				Point[] rect = new Point[]
				{
					new Point(left - 5, bottom - 10),
					new Point(left + 110, bottom - 10),
					new Point(left + 110, bottom - 150),
					new Point(left - 5, bottom - 150)
				};
				g.FillPolygon(fill, rect);
			}

			int storeF = _hoverHingeFrame;
			double relS = _hoverHingeRelS;
			int st = _hoverHingeStation;
			// Fallback hits carry the frame directly. For a station-only hover, the frame and RelS
			// are looked up from the station arrays.
			if (storeF < 1 && st >= 0 && Globals.PushHingeStationStoreFrame != null
				&& st < Globals.PushHingeStationStoreFrame.Length)
			{
				storeF = Globals.PushHingeStationStoreFrame[st];
				if (Globals.PushHingeStationRelS != null && st < Globals.PushHingeStationRelS.Length)
					relS = Globals.PushHingeStationRelS[st];
			}

			int y = bottom - 140;
			g.DrawString("Hinge station", font, brush, left, y);
			y += 15;
			g.DrawString("Frame= " + storeF + "  s= " + relS.ToString("0.###"), font, brush, left, y);

			// Station displacements are refreshed before any are read below.
			AnalysisModel.FillPushHingeStationUFromUDispAll();
			int uJ = _hoverHingeJointForU;
			if (uJ < 1) uJ = JointForPushHingeU(storeF, relS, st);

			double ux = 0, uy = 0, uz = 0, rx = 0, ry = 0, rz = 0;
			bool haveU = false;
			// Displacement source priority: first the chosen joint's column in UDispAll. Next
			// comes a blend of the frame's end joints by RelS; with RelS 0.25 that is 0.75 of the
			// first joint plus 0.25 of the second. Last comes the station's own row in
			// PushHingeStationU.
			if (Globals.UDispAll != null && Globals.UDispAll.GetLength(0) >= 6)
			{
				int need = Globals.UDispAll.GetLength(1);
				if (uJ >= 1 && uJ <= need)
				{
					int i = uJ - 1;
					ux = Globals.UDispAll[0, i]; uy = Globals.UDispAll[1, i]; uz = Globals.UDispAll[2, i];
					rx = Globals.UDispAll[3, i]; ry = Globals.UDispAll[4, i]; rz = Globals.UDispAll[5, i];
					haveU = true;
				}
				else if (storeF > 0)
				{
					int jf0 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(storeF) - 1;
					int jf1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(storeF) - 1;
					if (jf0 >= 0 && jf1 >= 0 && jf0 < need && jf1 < need)
					{
						ux = Globals.UDispAll[0, jf0] * (1 - relS) + Globals.UDispAll[0, jf1] * relS;
						uy = Globals.UDispAll[1, jf0] * (1 - relS) + Globals.UDispAll[1, jf1] * relS;
						uz = Globals.UDispAll[2, jf0] * (1 - relS) + Globals.UDispAll[2, jf1] * relS;
						rx = Globals.UDispAll[3, jf0] * (1 - relS) + Globals.UDispAll[3, jf1] * relS;
						ry = Globals.UDispAll[4, jf0] * (1 - relS) + Globals.UDispAll[4, jf1] * relS;
						rz = Globals.UDispAll[5, jf0] * (1 - relS) + Globals.UDispAll[5, jf1] * relS;
						haveU = true;
						// After blending, the nearer end joint is used for the rotation display
						// convention.
						uJ = (relS <= 0.5) ? (jf0 + 1) : (jf1 + 1);
					}
				}
			}
			if (!haveU && st >= 0 && Globals.PushHingeStationU != null
				&& st < Globals.PushHingeStationU.GetLength(0)
				&& Globals.PushHingeStationU.GetLength(1) >= 6)
			{
				ux = Globals.PushHingeStationU[st, 0]; uy = Globals.PushHingeStationU[st, 1]; uz = Globals.PushHingeStationU[st, 2];
				rx = Globals.PushHingeStationU[st, 3]; ry = Globals.PushHingeStationU[st, 4]; rz = Globals.PushHingeStationU[st, 5];
				haveU = true;
			}

			y += 15;
			if (!haveU)
			{
				g.DrawString("(no U for this step)", font, brush, left, y);
			}
			else
			{
				// Translations are multiplied by 1000 before RoundLegacy; rotations are passed
				// unscaled.
				g.DrawString("Ux= " + DisplayUnits.RoundLegacy(DisplayQty.TransDispl, ux * 1000, Myglobals.RoundingU), font, brush, left, y);
				y += 15;
				g.DrawString("Uy= " + DisplayUnits.RoundLegacy(DisplayQty.TransDispl, uy * 1000, Myglobals.RoundingU), font, brush, left, y);
				y += 15;
				g.DrawString("Uz= " + DisplayUnits.RoundLegacy(DisplayQty.TransDispl, uz * 1000, Myglobals.RoundingU), font, brush, left, y);
				y += 15;
				// The rotation convention is applied only when a joint is known; otherwise the raw
				// rotations are shown.
				if (uJ >= 1)
				{
					double drx, dry, drz;
					MIBEZO.Analysis.ShellDispConvention.DisplayRxyz(uJ, rx, ry, rz, out drx, out dry, out drz);
					rx = drx;
					ry = dry;
					rz = drz;
				}
				g.DrawString("Rx= " + DisplayUnits.RoundLegacy(DisplayQty.RotDispl, rx, Myglobals.RoundingR), font, brush, left, y);
				y += 15;
				g.DrawString("Ry= " + DisplayUnits.RoundLegacy(DisplayQty.RotDispl, ry, Myglobals.RoundingR), font, brush, left, y);
				y += 15;
				g.DrawString("Rz= " + DisplayUnits.RoundLegacy(DisplayQty.RotDispl, rz, Myglobals.RoundingR), font, brush, left, y);
			}
		}

		/// <summary>
		/// Indices above the model joint count are labelled as hinge joints with story
		/// "(analysis)". UDispAll column jointIndex-1 supplies the values, and with too few rows or
		/// columns only the header lines are drawn.
		/// </summary>
		private static void DrawJointDisplacementPanel(Graphics g, Font font, Brush brush, int jointIndex, int tempX, int tempY)
		{
			g.DrawLine(Pens.Black, tempX + 5, tempY, tempX - 5, tempY);
			g.DrawLine(Pens.Black, tempX, tempY + 5, tempX, tempY - 5);

			int left = tempX + 10;
			int bottom = tempY - 10;
			if (tempY - 150 < 0) bottom = 150;

			using (var fill = new SolidBrush(Color.LemonChiffon))
			{
				Point[] rect = new Point[]
				{
					new Point(left - 5, bottom - 10),
					new Point(left + 100, bottom - 10),
					new Point(left + 100, bottom - 150),
					new Point(left - 5, bottom - 150)
				};
				g.FillPolygon(fill, rect);
			}

			int y = bottom - 140;
			bool hingeJoint = jointIndex > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
			g.DrawString((hingeJoint ? "Hinge joint: " : "Joint Label: ") + jointIndex,
				font, brush, left, y);
			y += 15;
			g.DrawString("Story= " + (hingeJoint ? "(analysis)" : GetJointStoryName(jointIndex)),
				font, brush, left, y);

			if (Globals.UDispAll == null || Globals.UDispAll.GetLength(0) < 6) return;
			if (Globals.UDispAll.GetLength(1) < jointIndex) return;
			int i = jointIndex - 1;

			y += 15;
			g.DrawString("Ux= " + DisplayUnits.RoundLegacy(DisplayQty.TransDispl, Globals.UDispAll[0, i] * 1000, Myglobals.RoundingU), font, brush, left, y);
			y += 15;
			g.DrawString("Uy= " + DisplayUnits.RoundLegacy(DisplayQty.TransDispl, Globals.UDispAll[1, i] * 1000, Myglobals.RoundingU), font, brush, left, y);
			y += 15;
			g.DrawString("Uz= " + DisplayUnits.RoundLegacy(DisplayQty.TransDispl, Globals.UDispAll[2, i] * 1000, Myglobals.RoundingU), font, brush, left, y);
			y += 15;
			double rx;
			double ry;
			double rz;
			MIBEZO.Analysis.ShellDispConvention.DisplayRxyz(jointIndex,
				Globals.UDispAll[3, i], Globals.UDispAll[4, i], Globals.UDispAll[5, i],
				out rx, out ry, out rz);
			g.DrawString("Rx= " + DisplayUnits.RoundLegacy(DisplayQty.RotDispl, rx, Myglobals.RoundingR), font, brush, left, y);
			y += 15;
			g.DrawString("Ry= " + DisplayUnits.RoundLegacy(DisplayQty.RotDispl, ry, Myglobals.RoundingR), font, brush, left, y);
			y += 15;
			g.DrawString("Rz= " + DisplayUnits.RoundLegacy(DisplayQty.RotDispl, rz, Myglobals.RoundingR), font, brush, left, y);
		}

		/// <summary>
		/// Mirrors DrawJointDisplacementPanel for shell mesh joints, reading UDispAll_Shell and the
		/// mesh rotation convention instead.
		/// </summary>
		private static void DrawMeshJointDisplacementPanel(Graphics g, Font font, Brush brush, int meshJointIndex, int tempX, int tempY)
		{
			g.DrawLine(Pens.Black, tempX + 5, tempY, tempX - 5, tempY);
			g.DrawLine(Pens.Black, tempX, tempY + 5, tempX, tempY - 5);

			int left = tempX + 10;
			int bottom = tempY - 10;
			if (tempY - 150 < 0) bottom = 150;

			using (var fill = new SolidBrush(Color.LemonChiffon))
			{
				Point[] rect = new Point[]
				{
					new Point(left - 5, bottom - 10),
					new Point(left + 100, bottom - 10),
					new Point(left + 100, bottom - 150),
					new Point(left - 5, bottom - 150)
				};
				g.FillPolygon(fill, rect);
			}

			int y = bottom - 140;
			g.DrawString("Joint Mesh: " + meshJointIndex, font, brush, left, y);
			y += 15;
			g.DrawString("Story= " + GetMeshJointStoryName(meshJointIndex), font, brush, left, y);

			if (Globals.UDispAll_Shell == null || Globals.UDispAll_Shell.GetLength(0) < 6) return;
			if (Globals.UDispAll_Shell.GetLength(1) < meshJointIndex) return;
			int i = meshJointIndex - 1;

			y += 15;
			g.DrawString("Ux= " + DisplayUnits.RoundLegacy(DisplayQty.TransDispl, Globals.UDispAll_Shell[0, i] * 1000, Myglobals.RoundingU), font, brush, left, y);
			y += 15;
			g.DrawString("Uy= " + DisplayUnits.RoundLegacy(DisplayQty.TransDispl, Globals.UDispAll_Shell[1, i] * 1000, Myglobals.RoundingU), font, brush, left, y);
			y += 15;
			g.DrawString("Uz= " + DisplayUnits.RoundLegacy(DisplayQty.TransDispl, Globals.UDispAll_Shell[2, i] * 1000, Myglobals.RoundingU), font, brush, left, y);
			y += 15;
			double srx;
			double sry;
			double srz;
			MIBEZO.Analysis.ShellDispConvention.DisplayRxyzMesh(meshJointIndex,
				Globals.UDispAll_Shell[3, i], Globals.UDispAll_Shell[4, i], Globals.UDispAll_Shell[5, i],
				out srx, out sry, out srz);
			g.DrawString("Rx= " + DisplayUnits.RoundLegacy(DisplayQty.RotDispl, srx, Myglobals.RoundingR), font, brush, left, y);
			y += 15;
			g.DrawString("Ry= " + DisplayUnits.RoundLegacy(DisplayQty.RotDispl, sry, Myglobals.RoundingR), font, brush, left, y);
			y += 15;
			g.DrawString("Rz= " + DisplayUnits.RoundLegacy(DisplayQty.RotDispl, srz, Myglobals.RoundingR), font, brush, left, y);
		}

		/// <summary>
		/// Returns the name of the first story 1..N whose level equals the joint Z exactly. Z
		/// exactly 0 with no matching story gives "Base", and anything else gives an empty string.
		/// </summary>
		private static string GetJointStoryName(int jointIndex)
		{
			for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); j++)
			{
				if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointIndex) == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(j))
					return MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(j);
			}
			if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointIndex) == 0) return "Base";
			return "";
		}

		private static string GetMeshJointStoryName(int meshJointIndex)
		{
			// Same rule as GetJointStoryName, but Z comes from the mesh joint table.
			double z = JointMesh.ZReal[meshJointIndex];
			for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); j++)
			{
				if (z == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(j))
					return MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(j);
			}
			if (z == 0) return "Base";
			return "";
		}

		/// <summary>
		/// For each pier, projects the diagram tips and their s1 points, then projects the mouse
		/// onto each tip-to-tip segment. At the same fraction it takes the matching point on the s1
		/// polyline. The distance used is the smaller of the distance to that tip point and to the
		/// tip-to-s1 segment. The best match over all piers within cap wins, and its Z and value
		/// are interpolated at that fraction.
		/// </summary>
		private static bool TryHoverPierDiagram(int mouseX, int mouseY, double cap)
		{
			double powerScale;
			if (!GlAnalysisDiagram.TryGetForceDiagramScale(out powerScale)) return false;
			double distThresh = cap * cap;
			double bestDist = distThresh;
			bool found = false;
			string bestName = null;
			double bestValue = 0;
			double bestZ = 0;
			int bestSx = 0, bestSy = 0;

			var piers = GlAnalysisDiagram.PierDiagrams();
			for (int pi = 0; pi < piers.Count; pi++)
			{
				var dd = piers[pi];
				double[] tipX, tipY, tipZ, s1X, s1Y, s1Z, values;
				if (!GlAnalysisDiagram.TryBuildPierDiagramPoints(dd, powerScale, out tipX, out tipY, out tipZ,
					out s1X, out s1Y, out s1Z, out values)) continue;

				int nPts = values.Length;
				float[] tipSx = new float[nPts], tipSy = new float[nPts];
				float[] s1Sx = new float[nPts], s1Sy = new float[nPts];
				// A segment is tested only when both of its stations projected in both the tip and
				// s1 arrays.
				bool[] pointOk = new bool[nPts];

				for (int k = 0; k < nPts; k++)
				{
					pointOk[k] =
						GlPick.TryProjectDraderexToClient(tipX[k], tipY[k], tipZ[k], out tipSx[k], out tipSy[k]) &&
						GlPick.TryProjectDraderexToClient(s1X[k], s1Y[k], s1Z[k], out s1Sx[k], out s1Sy[k]);
				}

				for (int k = 0; k < nPts - 1; k++)
				{
					if (!pointOk[k] || !pointOk[k + 1]) continue;

					double ex = tipSx[k + 1] - tipSx[k];
					double ey = tipSy[k + 1] - tipSy[k];
					double segLenSq = ex * ex + ey * ey;
					// Tip segments shorter than 2 px on screen are skipped.
					if (segLenSq < 2 * 2) continue;

					double f = ((mouseX - tipSx[k]) * ex + (mouseY - tipSy[k]) * ey) / segLenSq;
					// Only mouse positions that project inside the segment span count, so f is not
					// clamped here.
					if (f < 0 || f > 1) continue;

					double px = tipSx[k] + f * ex;
					double py = tipSy[k] + f * ey;
					double s1px = s1Sx[k] + f * (s1Sx[k + 1] - s1Sx[k]);
					double s1py = s1Sy[k] + f * (s1Sy[k + 1] - s1Sy[k]);

					double distTip = (mouseX - px) * (mouseX - px) + (mouseY - py) * (mouseY - py);
					double distSegment = DistancePointToSegment2(mouseX, mouseY, px, py, s1px, s1py);
					double bestForStation = (distTip < distSegment) ? distTip : distSegment;
					if (bestForStation > distThresh || bestForStation >= bestDist) continue;

					bestDist = bestForStation;
					found = true;
					bestName = dd.Name;
					bestZ = tipZ[k] + f * (tipZ[k + 1] - tipZ[k]);
					// The value is interpolated in solver units and then converted to display
					// units, as a moment when the active component is one.
					bestValue = DisplayUnits.ConvertSolver(
						values[k] + f * (values[k + 1] - values[k]),
						DisplayUnits.DiagramComponentIsMoment(Myglobals.AnyDiagram));
					bestSx = (int)Math.Round(px);
					bestSy = (int)Math.Round(py);
				}
			}

			if (!found) return false;
			_hoverKind = HoverKind.PierForce;
			_hoverPierName = bestName;
			_hoverPierZ = bestZ;
			_hoverForceValue = bestValue;
			_hoverScreenX = bestSx;
			_hoverScreenY = bestSy;
			return true;
		}

		/// <summary>
		/// Squared distance from a point to a segment, with the projection clamped to the ends. A
		/// segment under 1e-3 px long is treated as its first endpoint. Example: point (5,3) and
		/// segment (0,0)-(10,0) give f=0.5 and a result of 9.
		/// </summary>
		private static double DistancePointToSegment2(double px, double py,
			double x1, double y1, double x2, double y2)
		{
			double ex = x2 - x1;
			double ey = y2 - y1;
			double segLenSq = ex * ex + ey * ey;
			if (segLenSq < 1e-6)
				return (px - x1) * (px - x1) + (py - y1) * (py - y1);

			double f = ((px - x1) * ex + (py - y1) * ey) / segLenSq;
			if (f < 0) f = 0; else if (f > 1) f = 1;
			double vx = px - (x1 + f * ex);
			double vy = py - (y1 + f * ey);
			return vx * vx + vy * vy;
		}

		/// <summary>
		/// Hit-tests the straight projected frame axis, not the diagram curve, and returns the
		/// first frame in index order that matches. The test is a box: both |dx| and |dy| must be
		/// under cap, so a diagonal offset of nearly cap in each direction still counts.
		/// </summary>
		private static bool TryHoverForceDiagram(int mouseX, int mouseY, double cap)
		{
			int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();

			for (int f = 1; f <= frameCount; f++)
			{
				if (!AmsDraw.IsFrameEffectivelyShown(f)) continue;
				if (!GlAnalysisDiagram.PassesElevationDiagramSlice(f)) continue;
				if (!GlPreviewScope.IsFrameAllowed(f)) continue;
				double fx1, fy1, fz1, fx2, fy2, fz2;
				GlAnalysisDiagram.GetFrameWorldEnds(f, out fx1, out fy1, out fz1, out fx2, out fy2, out fz2);

				float sx1F, sy1F, sx2F, sy2F;
				if (!GlPick.TryProjectDraderexToClient(fx1, fy1, fz1, out sx1F, out sy1F)) continue;
				if (!GlPick.TryProjectDraderexToClient(fx2, fy2, fz2, out sx2F, out sy2F)) continue;

				double sLenX = sx2F - sx1F;
				double sLenY = sy2F - sy1F;
				double segLenSq = sLenX * sLenX + sLenY * sLenY;
				// Frames whose ends project to the same pixel are skipped before the division
				// below.
				if (segLenSq < 0.000001) continue;

				double f2 = ((mouseX - sx1F) * sLenX + (mouseY - sy1F) * sLenY) / segLenSq;
				if (f2 < 0) f2 = 0; else if (f2 > 1) f2 = 1;

				double projScreenX = sx1F + f2 * sLenX;
				double projScreenY = sy1F + f2 * sLenY;

				double distX = Math.Abs(mouseX - projScreenX);
				double distY = Math.Abs(mouseY - projScreenY);

				if (distX < cap && distY < cap)
				{
					// The screen fraction f2 is applied directly to the world end points. The
					// distance from the start then drives the station interpolation.
					double axPix = fx1 + f2 * (fx2 - fx1);
					double ayPix = fy1 + f2 * (fy2 - fy1);
					double azPix = fz1 + f2 * (fz2 - fz1);

					double frameLen = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(f);
					double distanceAlongAxis = Math.Sqrt(Math.Pow(fx1 - axPix, 2) + Math.Pow(fy1 - ayPix, 2) + Math.Pow(fz1 - azPix, 2));
					double val = InterpolateForceAtDistance(f, frameLen, distanceAlongAxis);

					_hoverKind = HoverKind.ForceOnFrame;
					_hoverScreenX = (int)Math.Round(projScreenX);
					_hoverScreenY = (int)Math.Round(projScreenY);
					_hoverForceValue = DisplayUnits.ConvertSolver(val, DisplayUnits.DiagramComponentIsMoment(Myglobals.AnyDiagram));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds the segment between section stations ResultL[frame, j] and [j+1] that contains the
		/// distance and interpolates linearly. The last segment's end is replaced by the frame
		/// length. Example: stations 0, 2 and 4 with values 10, 20 and 30 at distance 3 give 25. A
		/// distance outside every segment returns 0.
		/// </summary>
		private static double InterpolateForceAtDistance(int frameIndex, double length, double distance)
		{
			int numSections = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frameIndex);

			for (int j = 0; j < numSections; j++)
			{
				double segStart = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[frameIndex, j];
				double segEnd = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[frameIndex, j + 1];

				if (j == numSections - 1) segEnd = length;

				// A distance exactly on a station matches the earlier segment first.
				if (distance >= segStart && distance <= segEnd)
				{
					double val1 = GlAnalysisDiagram.GetDiagramValue(frameIndex, j);
					double val2 = GlAnalysisDiagram.GetDiagramValue(frameIndex, j + 1);
					double segLen = segEnd - segStart;
					double valRange = val2 - val1;

					double effFraction = (segLen != 0) ? (distance - segStart) / segLen : 0;
					return val1 + (valRange * effFraction);
				}
			}
			return 0;
		}

		// Checks for hover over the Push-Over hinge stations.
		private static bool TryHoverPushHingeStation(int mouseX, int mouseY, double cap)
		{
			// Same readiness test as the hinge layer in DrawOverlay, so hover works only where
			// dots are painted.
			bool ready = Myglobals.DrawDiagram == 3 && (Myglobals.ItIsPushOverResaults == 1
				|| AnalysisModel.ResultsBuffersKind == 1)
				&& Globals.PushHingeLevelI != null && Globals.PushHingeLevelJ != null;
			if (!ready) return false;

			// Rebuilt on each call, because the camera may have moved since the last paint.
			RebuildPushHingeHits();
			if (_pushHingeHits.Count < 1) return false;

			double threshSq = cap * cap;
			double bestDist = threshSq;
			int best = -1;
			// Nearest hit within the radius. The strict comparison keeps the earlier hit on ties,
			// and station hits are listed before fallback hits.
			for (int i = 0; i < _pushHingeHits.Count; i++)
			{
				double dx = mouseX - _pushHingeHits[i].Sx;
				double dy = mouseY - _pushHingeHits[i].Sy;
				double d = dx * dx + dy * dy;
				if (d >= bestDist) continue;
				bestDist = d;
				best = i;
			}
			if (best < 0) return false;

			PushHingeHit hit = _pushHingeHits[best];
			_hoverKind = HoverKind.PushHingeStation;
			_hoverHingeStation = hit.StationIdx;
			_hoverHingeFrame = hit.StoreFrame;
			_hoverHingeRelS = hit.RelS;
			// A hit with no stored joint gets one resolved now from its frame and RelS.
			_hoverHingeJointForU = hit.JointForU > 0
				? hit.JointForU
				: JointForPushHingeU(hit.StoreFrame, hit.RelS, hit.StationIdx);
			// _hoverJoint is cleared because the hinge panel reads the hinge fields, not the joint
			// field.
			_hoverJoint = 0;
			_hoverScreenX = hit.Sx;
			_hoverScreenY = hit.Sy;
			return true;
		}

		/// <summary>
		/// Finds the nearest displayed point among model joints and then shell mesh joints, both
		/// moved by the scaled displacement. The two loops share closestDist, so a mesh joint wins
		/// only when strictly closer than the best model joint.
		/// </summary>
		private static bool TryHoverDeformedPoint(int mouseX, int mouseY, double cap)
		{
			double threshSq = cap * cap;
			double closestDist = threshSq;
			HoverKind closestKind = HoverKind.None;
			int closestIndex = 0;
			int closestSx = 0, closestSy = 0;
			double deform = Myglobals.DeformationScale;

			// Displacements are applied only when UDispAll has at least three rows and a column
			// per joint; otherwise undeformed positions are tested.
			bool analysisUDisp = Globals.UDispAll != null && Globals.UDispAll.GetLength(0) >= 3
				&& Globals.UDispAll.GetLength(1) >= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();

			for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); j++)
			{
				if (!AmsDraw.IsJointEffectivelyShown(j)) continue;
				double wx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j);
				double wy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j);
				double wz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j);
				if (analysisUDisp)
				{
					double dwx, dwy, dwz;
					AnalysisModel.ScaleDeformedOffset(
						Globals.UDispAll[0, j - 1], Globals.UDispAll[1, j - 1], Globals.UDispAll[2, j - 1],
						deform, out dwx, out dwy, out dwz);
					wx += dwx; wy += dwy; wz += dwz;
				}

				float sxF, syF;
				if (!GlPick.TryProjectDraderexToClient(wx, wy, wz, out sxF, out syF)) continue;

				double dx = mouseX - sxF;
				double dy = mouseY - syF;
				double distSq = dx * dx + dy * dy;
				if (distSq >= closestDist) continue;
				closestDist = distSq;
				closestKind = HoverKind.DeformedJoint;
				closestIndex = j;
				closestSx = (int)Math.Round((double)sxF);
				closestSy = (int)Math.Round((double)syF);
			}

			bool meshUDisp = Globals.UDispAll_Shell != null && Globals.UDispAll_Shell.GetLength(0) >= 3
				&& Globals.UDispAll_Shell.GetLength(1) >= JointMesh.Number;
			for (int i = 1; i <= JointMesh.Number; i++)
			{
				int wall = JointMesh.InShell[i];
				if (wall > 0 && !AmsDraw.IsShellEffectivelyShown(wall)) continue;
				double wx = JointMesh.XReal[i];
				double wy = JointMesh.YReal[i];
				double wz = JointMesh.ZReal[i];
				if (meshUDisp)
				{
					double sdx, sdy, sdz;
					AnalysisModel.ScaleDeformedOffset(
						Globals.UDispAll_Shell[0, i - 1], Globals.UDispAll_Shell[1, i - 1], Globals.UDispAll_Shell[2, i - 1],
						deform, out sdx, out sdy, out sdz);
					wx += sdx; wy += sdy; wz += sdz;
				}
				// Mesh joints are filtered by the elevation plane after displacement; model joints
				// are not filtered by it here.
				if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(wx, wy, wz)) continue;

				float sxF, syF;
				if (!GlPick.TryProjectDraderexToClient(wx, wy, wz, out sxF, out syF)) continue;

				double dx = mouseX - sxF;
				double dy = mouseY - syF;
				double distSq = dx * dx + dy * dy;
				if (distSq >= closestDist) continue;
				closestDist = distSq;
				closestKind = HoverKind.DeformedMeshJoint;
				closestIndex = i;
				closestSx = (int)Math.Round((double)sxF);
				closestSy = (int)Math.Round((double)syF);
			}

			if (closestKind == HoverKind.None) return false;
			_hoverKind = closestKind;
			_hoverJoint = closestIndex;
			_hoverScreenX = closestSx;
			_hoverScreenY = closestSy;
			return true;
		}

		/// <summary>Uploads the bitmap as a texture and draws it as a screen-space quad.</summary>
		private static void UploadAndBlit(Bitmap bmp, int x, int y, int vw, int vh)
		{
			// The bitmap is locked as 32bpp ARGB. In memory each pixel is stored as B,G,R,A, which
			// is why GL_BGRA is used for the upload. The bits are unlocked in finally even if a GL
			// call throws.
			var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
				ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				if (_texId == 0)
				{
					Gl.glGenTextures(1, out _texId);
					_texW = _texH = 0;
				}
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, _texId);
				Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
				Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
				Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP);
				Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP);

				// A full glTexImage2D runs only when the size differs from the last upload;
				// same-size frames refresh the texture in place with glTexSubImage2D.
				if (_texW != bmp.Width || _texH != bmp.Height)
				{
					Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA,
						bmp.Width, bmp.Height, 0, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, data.Scan0);
					_texW = bmp.Width;
					_texH = bmp.Height;
				}
				else
				{
					Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, 0, bmp.Width, bmp.Height,
						Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, data.Scan0);
				}
			}
			finally
			{
				bmp.UnlockBits(data);
			}

			// Saves enable, colour, texture and depth state so turning off depth test and lighting
			// and enabling blending does not leak into later 3D drawing.
			Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_TEXTURE_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glDisable(Gl.GL_LIGHTING);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glEnable(Gl.GL_BLEND);
			// Standard alpha blending, so transparent bitmap pixels leave the scene visible and
			// antialiased text edges blend smoothly.
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, _texId);
			Gl.glColor4f(1, 1, 1, 1);

			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// Top-left origin with y down to vh matches GDI+ pixel coordinates, so texture row 0
			// (the bitmap's top row) lands at the top of the viewport.
			Gl.glOrtho(0, vw, vh, 0, -1, 1);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();

			float x0 = x;
			float y0 = y;
			float x1 = x + bmp.Width;
			float y1 = y + bmp.Height;
			// One quad covers the bitmap, with texture corners (0,0) to (1,1) mapped to its pixel
			// corners.
			Gl.glBegin(Gl.GL_QUADS);
			Gl.glTexCoord2f(0, 0); Gl.glVertex2f(x0, y0);
			Gl.glTexCoord2f(1, 0); Gl.glVertex2f(x1, y0);
			Gl.glTexCoord2f(1, 1); Gl.glVertex2f(x1, y1);
			Gl.glTexCoord2f(0, 1); Gl.glVertex2f(x0, y1);
			Gl.glEnd();

			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			// The texture is unbound before the attribute state is popped.
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
			Gl.glPopAttrib();
		}
	}
}
