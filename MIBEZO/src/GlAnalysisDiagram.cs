/*
 * Renders analysis results into the OpenGL view: translucent median surfaces for shells and
 * stairs, blue frame centrelines, local axes, green internal-force stick diagrams for frames and
 * piers, deformed frame sticks and shell meshes, and selection highlights. Draw is the entry
 * point. It checks IsActive, compares a key built from the diagram globals to drop stale caches,
 * saves GL attributes and the matrix, translates by screenPos, and then dispatches on
 * Myglobals.DrawDiagram. Force diagrams share one scale, cached in static fields until its key
 * changes, so frame and pier ordinates are comparable. Model points are mapped from (x, y, z) to
 * GL (x, z, -y), mostly through VertexReal.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using ShadowEngine;
using MIBEZO.Analysis;
using MIBEZO.Classes;
using MIBEZO.Classes.View3D;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;

namespace MIBEZO
{
    /// <summary>
    /// All cache state lives in static fields, so every caller of Draw, TryGetForceDiagramScale or
    /// PierDiagrams reads and refreshes the same caches, keyed only off global settings.
    /// </summary>
    internal static class GlAnalysisDiagram
    {
        // True when an analysis diagram is on screen and the user has an
        // analysis available, so callers can decide whether to redraw them.
        public static bool IsActive
        {
            get
            {
                // All three globals must match at once: the analysis flag exactly 1, any nonzero
                // diagram mode, and TahreekMaskat3d exactly 0. Any other TahreekMaskat3d value
                // hides every diagram, whatever mode is set.
                return Myglobals.IfAnalysis == 1
                    && Myglobals.DrawDiagram != 0
                    && Myglobals.TahreekMaskat3d == 0;
            }
        }

        /// <summary>True while the view is being previewed, navigated or animated.</summary>
        public static bool SuppressDiagramsForNav
        {
            get
            {
                // The probes run in order and the first true wins. An exception from any probe is
                // swallowed, and the property then reports false, so diagrams are drawn in full
                // rather than suppressed.
                try
                {
                    if (MainClass.InteractivePreview) return true;
                    if (GlAxesAndGrid.IsViewInteracting) return true;
                    if (GlViewCube.IsAnimating) return true;
                }
                catch { }

                return false;
            }
        }

        // Draws the median surfaces, frame sticks, deformed shape or internal-force
        // diagrams, translated by screenPos.
        public static void Draw(Vector3 screenPos)
        {
            // Returning here, before any GL state is pushed, keeps the finally block below from
            // popping state that was never pushed.
            if (!IsActive)
            {
                return;
            }

            // Runs before any drawing. A change of mode, component or include flags must discard
            // stale scale, pier and mesh caches before the passes below read them.
            SyncDiagramCaches();

            // Records whether glPushMatrix ran, so the finally block pops the matrix only when it
            // was pushed. The attribute pop there runs unconditionally.
            bool pushed = false;
            try
            {
                // Lighting off (direct vertex colors), line smoothing on,
                // depth test and depth writes on.
                Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT
                    | Gl.GL_LINE_BIT);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_DEPTH_TEST);

                // Depth writes are the baseline for this pass. The translucent sub-passes switch
                // them off and must switch them back on, otherwise later opaque lines would not
                // occlude correctly.
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);

                // Every vertex emitted below is shifted by screenPos. The translation is undone in
                // the finally block, including on the early return inside the navigation branch.
                Gl.glPushMatrix();
                pushed = true;
                Gl.glTranslatef(screenPos.X, screenPos.Y, screenPos.Z);

                // While the view moves, only cheap geometry is drawn: median surfaces for modes 1,
                // 2, 3 and 20, undeformed centrelines, and highlights outside mode 3. Force
                // diagrams, contours, local axes and deformed sticks are skipped, so mode 3
                // briefly shows the undeformed skeleton.
                if (SuppressDiagramsForNav)
                {
                    if (Myglobals.DrawDiagram == 1 || Myglobals.DrawDiagram == 2
                        || Myglobals.DrawDiagram == 3 || Myglobals.DrawDiagram == 20)
                    {
                        DrawShearWallMedianSurfaces();
                    }
                    DrawFrameCenterlines();
                    if (!DeformedShapeActive)
                    {
                        DrawStickSelectionHighlights();
                    }
                    // This return is inside the try block, so the finally block still pops the
                    // matrix and the attributes.
                    return;
                }

                // Mode 20 draws stair fills only, not the shell median surfaces, because the shell
                // force contour covers the shells. The centrelines and optional local axes follow.
                if (Myglobals.DrawDiagram == 20)
                {
                    DrawStairMedianSurfaces();
                    GlShellForceContour.Draw();
                    DrawFrameCenterlines();
                    if (Frame.Localaxis == 1)
                    {
                        DrawLocalAxes();
                    }
                }
                else if (Myglobals.DrawDiagram == 3)
                {
                    // Mode 3 draws only the deformed sticks and meshes. The undeformed centrelines
                    // would sit under them, so they are not drawn here.
                    DrawDeformationDiagrams();
                }
                else
                {
                    // Modes 1 and 2 add the shell median surfaces. Every mode other than 3 and 20
                    // gets centrelines and optional axes, and only mode 1 gets force diagrams,
                    // which are drawn last so they sit over the surfaces.
                    if (Myglobals.DrawDiagram == 1 || Myglobals.DrawDiagram == 2)
                    {
                        DrawShearWallMedianSurfaces();
                    }

                    DrawFrameCenterlines();
                    if (Frame.Localaxis == 1)
                    {
                        DrawLocalAxes();
                    }
                    if (Myglobals.DrawDiagram == 1)
                    {
                        DrawForceDiagrams();
                    }
                }

                // Outside mode 3 the full highlight set is drawn, which itself includes the
                // released shell edges. In mode 3 only the released shell edges are added, because
                // selection is blocked there.
                if (!DeformedShapeActive)
                {
                    DrawStickSelectionHighlights();
                }
                else
                {
                    Building.DrawReleasedShellEdges();
                }
            }
            catch
            {
            }
            finally
            {
                // glPopAttrib restores the enable, colour, depth and line state pushed above. This
                // also covers blending, culling and depth-test changes that the sub-passes leave
                // behind.
                if (pushed) Gl.glPopMatrix();
                Gl.glPopAttrib();
            }
        }

        private static bool DeformedShapeActive
        {
            // Checks only the mode value, without IfAnalysis. It is read from paths that already
            // passed IsActive.
            get { return Myglobals.DrawDiagram == 3; }
        }

        /// <summary>
        /// Deformed-shape mode draws analysis sticks only; element picks and
        /// dimension snaps must not use undeformed model coordinates.
        /// </summary>
        public static bool BlocksElementSelection
        {
            // Unlike DeformedShapeActive, this also requires IfAnalysis == 1, so pick code outside
            // the draw path sees mode 3 only when analysis is on.
            get { return Myglobals.IfAnalysis == 1 && Myglobals.DrawDiagram == 3; }
        }

        /// <summary>
        /// Example: mode 1, AnyDiagram 5, frames included (1) and piers included (1) give 1000 + 50
        /// + 1 + 4 = 1055. Switching only the piers flag off gives 1051, which forces a rebuild.
        /// </summary>
        private static int BuildDiagramKey()
        {
            // Only inputs that change which segments are built — NOT rotation,
            // pan, dims, snap, or picking (those must not rebuild diagrams).
            return Myglobals.DrawDiagram * 1000
                + Myglobals.AnyDiagram * 10
                + Myglobals.DiagramIncludeFrames
                + 4 * Myglobals.DiagramIncludePiers;
        }

        /// <summary>
        /// _activeDiagramKey starts at int.MinValue, so the first call invalidates for any ordinary
        /// key. Afterwards, caches are dropped only when the key actually changes.
        /// </summary>
        private static void SyncDiagramCaches()
        {
            int key = BuildDiagramKey();
            if (key == _activeDiagramKey)
                return;

            _activeDiagramKey = key;
            InvalidateCaches();
        }

        /// <summary>
        /// Recomputes the 3D mesh joints only when ShellMesh.Number differs from the count seen
        /// last time. The count is recorded even when the calculation throws, so a failing
        /// calculation is not retried until the count changes or InvalidateCaches resets the key.
        /// </summary>
        private static void EnsureMeshJoint3d()
        {
            int shells = ShellMesh.Number;
            if (shells == _meshJointKey)
                return;

            try
            {
                View3DRenderer.Shared.DrawEngine.CalculateMeshJoint3d();
            }
            catch
            {
            }

            _meshJointKey = shells;
        }

        /// <summary>
        /// Resets every cache this class owns. The mesh key of -1 forces a recompute for any
        /// non-negative shell count, a NaN scale forces a fresh max search, and _pierReady false
        /// makes PierDiagrams rebuild on its next call. The contour cache is cleared too, and any
        /// exception from that is ignored.
        /// </summary>
        internal static void InvalidateCaches()
        {
            _meshJointKey = -1;
            try { GlShellForceContour.InvalidateCache(); } catch { }
            _cachedForceScale = double.NaN;
            _cachedForceScaleKey = int.MinValue;
            _pierReady = false;
        }

        /// <summary>
        /// Mixes each input into a running key by multiply-by-31-and-add. Each probe wrapped in try
        /// that throws simply leaves its term out, rather than failing the scale lookup.
        /// </summary>
        private static int BuildForceScaleCacheKey()
        {
            // Only inputs that can change which values participate in the
            // global max-scale reduction; Myglobals.DrawDiagram is not part of it.
            int key = Myglobals.AnyDiagram;
            key = key * 31 + Myglobals.DiagramIncludeFrames;
            key = key * 31 + Myglobals.DiagramIncludePiers;
            key = key * 31 + GlVisibility.Stamp;
            // Only bit 0 of each not-in-view flag enters the key, so two values with the same low
            // bit (for example 0 and 2) give the same key.
            key = key * 31 + (Myglobals.NotInVeiwBeam & 1);
            key = key * 31 + (Myglobals.NotInVeiwColumn & 1);
            key = key * 31 + (Myglobals.NotInVeiwBrace & 1);
            key = key * 31 + GlPreviewScope.Mode;
            key = key * 31 + GlPreviewScope.Revision;
            // The per-frame hidden flags are folded in, so hiding or showing a single frame
            // changes the key and triggers a new max search.
            try { key = key * 31 + FrameVisibilityFingerprint(); } catch { }
            try { key = key * 31 + GlExplorerSectionNav.SliceFilterStamp(); } catch { }
            try
            {
                // The box bounds count only while pick filtering is active. The leading 1
                // separates an active box from an inactive one.
                if (GlSectionBox.IsPickFilteringActive)
                {
                    key = key * 31 + 1;
                    key = key * 31 + GlSectionBox.MinX.GetHashCode();
                    key = key * 31 + GlSectionBox.MaxX.GetHashCode();
                    key = key * 31 + GlSectionBox.MinY.GetHashCode();
                    key = key * 31 + GlSectionBox.MaxY.GetHashCode();
                    key = key * 31 + GlSectionBox.MinZ.GetHashCode();
                    key = key * 31 + GlSectionBox.MaxZ.GetHashCode();
                }
            }
            catch { }
            return key;
        }

        /// <summary>
        /// Returns false outside mode 1. It also returns false when the largest visible value is
        /// effectively zero, and that zero is cached so empty results are not rescanned every
        /// frame. A cache hit returns true only for a positive cached scale.
        /// </summary>
        internal static bool TryGetForceDiagramScale(out double powerScale)
        {
            powerScale = 0.0;

            if (Myglobals.DrawDiagram != 1)
            {
                return false;
            }

            int cacheKey = BuildForceScaleCacheKey();
            if (!double.IsNaN(_cachedForceScale) && cacheKey == _cachedForceScaleKey)
            {
                powerScale = _cachedForceScale;
                return powerScale > 0.0;
            }

            double maxForceValue = 0.0;
            // Scans stations 0 through nSec inclusive, that is nSec + 1 values per frame. Frames
            // hidden by any filter in IsFrameVisibleForForceDiagram are left out, so hidden
            // members cannot shrink the visible diagrams.
            if (FrameComponentActive())
            {
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    if (!IsFrameVisibleForForceDiagram(i))
                    {
                        continue;
                    }
                    int nSec = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);
                    for (int k = 0; k <= nSec; k++)
                    {
                        double v = GetDiagramValue(i, k);
                        if (Math.Abs(v) > maxForceValue)
                        {
                            maxForceValue = Math.Abs(v);
                        }
                    }
                }
            }

            // Pier values are read with AnyDiagram at every station of each visible pier, from the
            // cached list, and joined into the same maximum as the frames.
            if (PierSectionForces.DiagramsRequested())
            {
                IList<PierSectionForces.Diagram> diagrams = PierDiagrams();
                for (int d = 0; d < diagrams.Count; d++)
                {
                    PierSectionForces.Diagram diagram = diagrams[d];
                    if (!IsPierVisibleForForceDiagram(diagram))
                    {
                        continue;
                    }
                    for (int s = 0; s < diagram.Stations.Length; s++)
                    {
                        double v = diagram.Value(Myglobals.AnyDiagram, s);
                        if (Math.Abs(v) > maxForceValue)
                        {
                            maxForceValue = Math.Abs(v);
                        }
                    }
                }
            }

            // A maximum below about 0.0005 counts as zero. The scale is stored as 0 under the
            // current key, and later hits then return false without rescanning.
            if (Math.Round(maxForceValue, 3) == 0.0)
            {
                _cachedForceScale = 0.0;
                _cachedForceScaleKey = cacheKey;
                return false;
            }

            // The largest absolute value is mapped to an offset of 2 times the local-axis segment
            // used by the diagram. Example: max 40 gives scale 0.05, so a value of 40 offsets by 2
            // axis lengths and a value of -10 offsets by 0.5.
            powerScale = 2.0 / maxForceValue;
            _cachedForceScale = powerScale;
            _cachedForceScaleKey = cacheKey;
            return true;
        }

        /// <summary>
        /// Shell count used at the last mesh-joint calculation; -1 means none has been done since
        /// the last invalidation.
        /// </summary>
        private static int _meshJointKey = -1;
        /// <summary>
        /// Last key from BuildDiagramKey, compared on each Draw call.
        /// </summary>
        private static int _activeDiagramKey = int.MinValue;
        /// <summary>
        /// NaN means not yet computed. 0 means computed with nothing to draw. A positive value is
        /// the scale for _cachedForceScaleKey.
        /// </summary>
        private static double _cachedForceScale = double.NaN;
        private static int _cachedForceScaleKey = int.MinValue;
        /// <summary>
        /// True once _pierDiagrams has been built since the last InvalidateCaches.
        /// </summary>
        private static bool _pierReady;
        private static List<PierSectionForces.Diagram> _pierDiagrams;

        /// <summary>
        /// Builds the pier list at most once per invalidation, or an empty list when pier diagrams
        /// are not requested. The list is kept, even if DiagramsRequested later changes, until
        /// InvalidateCaches clears _pierReady.
        /// </summary>
        internal static IList<PierSectionForces.Diagram> PierDiagrams()
        {
            if (!_pierReady)
            {
                _pierDiagrams = PierSectionForces.DiagramsRequested()
                    ? PierSectionForces.Build()
                    : new List<PierSectionForces.Diagram>();
                _pierReady = true;
            }
            return _pierDiagrams;
        }

        // Frame diagrams are drawn only for frame result components 1..6.
        private static bool FrameComponentActive()
        {
            // A component outside 1..6 or frames excluded disables both the frame draw pass and
            // the frame part of the scale search.
            int component = PierSectionForces.FrameComponent();
            return Myglobals.DiagramIncludeFrames != 0 && component >= 1 && component <= 6;
        }

        /// <summary>
        /// The filters run in order: preview scope, effective show state, frame type, elevation
        /// slice, then section box. The first failing filter returns false. The same test gates
        /// both the scale search and drawing, so the scale matches what is drawn.
        /// </summary>
        internal static bool IsFrameVisibleForForceDiagram(int frameIndex)
        {
            if (!GlPreviewScope.IsFrameAllowed(frameIndex)) return false;
            if (!AmsDraw.IsFrameEffectivelyShown(frameIndex)) return false;
            if (!IsFrameTypeVisible(frameIndex)) return false;
            if (!PassesElevationDiagramSlice(frameIndex)) return false;
            if (!GlPick.PassesSectionBoxElementFilter(GlPick.Kind.Frame, frameIndex)) return false;
            return true;
        }

        /// <summary>
        /// Packs each frame's hidden flag (GetFrameVisible != 0) into 32-bit words and folds each
        /// full word into the hash. Example with 40 frames: frames 1 to 32 fill bits 0 to 31 and
        /// are folded when frame 33 starts a new word. Frames 33 to 40 fill bits 0 to 7 and are
        /// folded after the loop, followed by the count.
        /// </summary>
        private static int FrameVisibilityFingerprint()
        {
            // Overflow of h and of 1 << 31 is meant to wrap, so the block is explicitly unchecked.
            unchecked
            {
                int h = 17;
                int n = StructuralModelAnalysisBridge.GetFrameCount();
                int bits = 0;
                for (int i = 1; i <= n; i++)
                {
                    // Frame i sits at bit (i - 1) mod 32. A bit of 0 after the first frame marks a
                    // word boundary.
                    int bit = (i - 1) & 31;
                    if (bit == 0 && i > 1)
                    {
                        h = h * 31 + bits;
                        bits = 0;
                    }
                    if (StructuralModelAnalysisBridge.GetFrameVisible(i) == 0)
                        bits |= 1 << bit;
                }
                h = h * 31 + bits;
                h = h * 31 + n;
                return h;
            }
        }

        /// <summary>
        /// Needs at least two stations, because the pier is tested as a vertical segment at (Cx,
        /// Cy) from the first to the last station Z. A null diagram also fails here.
        /// </summary>
        private static bool IsPierVisibleForForceDiagram(PierSectionForces.Diagram diagram)
        {
            PierSectionForces.Station[] stations = diagram == null ? null : diagram.Stations;
            if (stations == null || stations.Length < 2)
            {
                return false;
            }

            double z0 = stations[0].Z;
            double z1 = stations[stations.Length - 1].Z;
            if (!GlExplorerSectionNav.PassesElevationPlaneSegmentFilter(
                    diagram.Cx, diagram.Cy, z0,
                    diagram.Cx, diagram.Cy, z1))
            {
                return false;
            }

            // A pier is skipped only when its whole force segment cannot
            // overlap the section box.
            if (GlSectionBox.IsPickFilteringActive
                && !GlSectionBox.GlSegmentIntersectsPickVolume(
                    (float)diagram.Cx, (float)z0, (float)(-diagram.Cy),
                    (float)diagram.Cx, (float)z1, (float)(-diagram.Cy)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The global type filter goes first. Then type 1 is gated by NotInVeiwBeam, 2 by
        /// NotInVeiwColumn and 3 by NotInVeiwBrace, where 0 means shown. Any other type is never
        /// visible here, even if GlVisibility allows it.
        /// </summary>
        internal static bool IsFrameTypeVisible(int frameIndex)
        {
            int type = StructuralModelAnalysisBridge.GetFrameType(frameIndex);
            if (!GlVisibility.IsFrameTypeVisible(type))
                return false;
            if (Myglobals.NotInVeiwBeam == 0 && type == 1)
                return true;
            if (Myglobals.NotInVeiwColumn == 0 && type == 2)
                return true;
            return Myglobals.NotInVeiwBrace == 0 && type == 3;
        }

        internal static bool PassesElevationDiagramSlice(int frameIndex)
            => GlExplorerSectionNav.PassesElevationPlaneFrameFilter(frameIndex);

        /// <summary>
        /// Returns the undeformed model-space coordinates of both end joints. VertexReal does the
        /// GL mapping later.
        /// </summary>
        internal static void GetFrameWorldEnds(int frameIndex, out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2)
        {
            int joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);

            x1 = StructuralModelAnalysisBridge.GetX(joint1);
            y1 = StructuralModelAnalysisBridge.GetY(joint1);
            z1 = StructuralModelAnalysisBridge.GetZ(joint1);
            x2 = StructuralModelAnalysisBridge.GetX(joint2);
            y2 = StructuralModelAnalysisBridge.GetY(joint2);
            z2 = StructuralModelAnalysisBridge.GetZ(joint2);
        }

        /// <summary>
        /// Builds nSec + 1 base points along the frame and, for each, a tip offset along the
        /// diagram axis by value × powerScale. It fails for fewer than one section or a length
        /// below 1e-9, so the division by length is never by zero. vals keeps the unflipped values,
        /// so fill colours follow the true sign.
        /// </summary>
        internal static bool TryBuildFrameDiagramPoints(int frameIndex, double powerScale,
            out double[] tipX, out double[] tipY, out double[] tipZ, out double[] vals, out int nSec)
        {
            tipX = tipY = tipZ = vals = null;
            nSec = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frameIndex);
            if (nSec < 1)
            {
                return false;
            }

            int joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            double x1 = StructuralModelAnalysisBridge.GetX(joint1);
            double y1 = StructuralModelAnalysisBridge.GetY(joint1);
            double z1 = StructuralModelAnalysisBridge.GetZ(joint1);
            double x2 = StructuralModelAnalysisBridge.GetX(joint2);
            double y2 = StructuralModelAnalysisBridge.GetY(joint2);
            double z2 = StructuralModelAnalysisBridge.GetZ(joint2);
            double length = StructuralModelAnalysisBridge.GetFrameLength(frameIndex);
            if (length < 0.000000001)
            {
                return false;
            }

            double dx;
            double dy;
            double dz;
            GetDiagramOffsetAxis(frameIndex, out dx, out dy, out dz);

            tipX = new double[nSec + 1];
            tipY = new double[nSec + 1];
            tipZ = new double[nSec + 1];
            vals = new double[nSec + 1];

            for (int k = 0; k <= nSec; k++)
            {
                // ResultL holds the section's distance from joint 1, so dividing by the length
                // gives the fraction along the frame. The last station is forced to exactly 1.0,
                // so the diagram closes on joint 2 even if ResultL carries rounding.
                double tt = StructuralModelAnalysisBridge.FrameResults.ResultL[frameIndex, k] / length;
                if (k == nSec)
                {
                    tt = 1.0;
                }

                double x = x1 + tt * (x2 - x1);
                double y = y1 + tt * (y2 - y1);
                double z = z1 + tt * (z2 - z1);
                double v = GetDiagramValue(frameIndex, k);
                vals[k] = v;

                double a = v;
                int component = PierSectionForces.FrameComponent();
                // Components 2 and 3 are flipped before offsetting, which reverses the drawn side
                // without changing the stored value.
                if (component == 2 || component == 3)
                {
                    a = -v;
                }

                // The tip is the base point minus a × scale × axis. Example: a = 10, scale 0.05
                // and axis (0, 0, 1) give a tip 0.5 below the base in model z.
                tipX[k] = x - a * powerScale * dx;
                tipY[k] = y - a * powerScale * dy;
                tipZ[k] = z - a * powerScale * dz;
            }

            return true;
        }

        // Translucent median fill for floors/walls/footings and stairs, drawn
        // under the force diagrams.
        internal static void DrawShearWallMedianSurfaces()
        {
            // Each category requires both the global visibility flag and its not-in-view flag to
            // be 0. When nothing qualifies, the method returns before touching any GL state.
            bool drawFloors = GlVisibility.Floors && Myglobals.NotInVeiwFloor == 0;
            bool drawWalls = GlVisibility.ShearWalls && Myglobals.NotInVeiwWall == 0;
            bool drawFootings = GlVisibility.Footings && Myglobals.NotInVeiwFooting == 0;
            bool drawStairFills = StairMedianSurfacesWanted();

            if (!drawFloors && !drawWalls && !drawFootings && !drawStairFills)
            {
                return;
            }

            byte alpha = ShearWallDiagramAlpha();

            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            // Depth writes are off so that translucent fills do not hide geometry behind them,
            // while the depth test still lets opaque geometry hide the fills. Culling is off so
            // both faces show. The depth mask is turned back on at the end.
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glDisable(Gl.GL_CULL_FACE);

            if (drawFloors || drawWalls || drawFootings)
            {
                EmitShellMedianSurfaces(drawFloors, drawWalls, drawFootings, alpha);
            }
            if (drawStairFills)
            {
                EmitStairMedianSurfaces(alpha);
            }

            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glDisable(Gl.GL_BLEND);
        }

        /// <summary>
        /// Type 1 counts as floor, types 2 and 3 as wall, and 4 as footing; other types are
        /// skipped. GetShellVisible must be 0 to draw. The effective-show check applies only to
        /// types 1, 2 and 4, so type 3 relies on the earlier flags. Shells with fewer than three
        /// points are skipped.
        /// </summary>
        private static void EmitShellMedianSurfaces(bool drawFloors, bool drawWalls, bool drawFootings, byte alpha)
        {
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= shellCount; i++)
            {
                int type = StructuralModelAnalysisBridge.GetShellType(i);
                bool isFloor = type == 1;
                bool isWall = type == 2 || type == 3;
                bool isFooting = type == 4;

                if (!isFloor && !isWall && !isFooting) continue;
                if (isFloor && !drawFloors) continue;
                if (isWall && !drawWalls) continue;
                if (isFooting && !drawFootings) continue;
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                bool effectiveShown = (type == 1 || type == 2 || type == 4)
                    ? AmsDraw.IsShellEffectivelyShown(i)
                    : true;
                if (!effectiveShown)
                    continue;

                if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(i))
                    continue;

                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                if (np < 3) continue;

                byte fillR, fillG, fillB, edgeR, edgeG, edgeB;
                GetShellMedianColor(type, out fillR, out fillG, out fillB, out edgeR, out edgeG, out edgeB);

                EmitShellMedianFill(i, np, fillR, fillG, fillB, alpha);
                EmitShellMedianEdges(i, np, edgeR, edgeG, edgeB);
            }
        }

        /// <summary>Draws the translucent stair fill and outline on its own.</summary>
        internal static void DrawStairMedianSurfaces()
        {
            // The same blend and depth setup as DrawShearWallMedianSurfaces, for callers that want
            // the stair fill without the shells, such as mode 20.
            if (!StairMedianSurfacesWanted()) return;

            byte alpha = ShearWallDiagramAlpha();
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            EmitStairMedianSurfaces(alpha);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glDisable(Gl.GL_BLEND);
        }

        /// <summary>
        /// Stairs need the global flag, NotInVeiwST equal to 0 and at least one stair. The
        /// highlight pass also gates on this.
        /// </summary>
        private static bool StairMedianSurfacesWanted()
            => GlVisibility.Stairs && Myglobals.NotInVeiwST == 0 && Stair.Number > 0;

        /// <summary>
        /// Each stair with Visible equal to 0 that passes the elevation filter is drawn as one quad
        /// per segment between consecutive points. A stair with PointNumbers n has n - 1 segments,
        /// numbered from 1.
        /// </summary>
        private static void EmitStairMedianSurfaces(byte alpha)
        {
            for (int i = 1; i <= Stair.Number; i++)
            {
                if (!StairStoreAccess.TryGetStair(i, out StairElements stair) || stair == null) continue;
                if (stair.Visible != 0) continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneStairFilter(i)) continue;

                int pointNumbers = stair.PointNumbers;
                if (pointNumbers < 2) continue;

                byte fillR, fillG, fillB, edgeR, edgeG, edgeB;
                GetStairMedianColor(i, out fillR, out fillG, out fillB, out edgeR, out edgeG, out edgeB);

                // Top face only, one quad per segment.
                for (int segment = 1; segment < pointNumbers; segment++)
                {
                    if (!TryStairTopQuad(stair, segment,
                            out double x1, out double y1, out double z1,
                            out double x2, out double y2, out double z2,
                            out double x3, out double y3, out double z3,
                            out double x4, out double y4, out double z4))
                    {
                        continue;
                    }

                    // The quad is split into triangles (1, 2, 3) and (1, 3, 4), then outlined in
                    // the darker edge colour at alpha 220, so the outline reads over the fill.
                    Gl.glColor4ub(fillR, fillG, fillB, alpha);
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    VertexReal(x1, y1, z1);
                    VertexReal(x2, y2, z2);
                    VertexReal(x3, y3, z3);
                    VertexReal(x1, y1, z1);
                    VertexReal(x3, y3, z3);
                    VertexReal(x4, y4, z4);
                    Gl.glEnd();

                    Gl.glLineWidth(1f);
                    Gl.glColor4ub(edgeR, edgeG, edgeB, 220);
                    Gl.glBegin(Gl.GL_LINE_LOOP);
                    VertexReal(x1, y1, z1);
                    VertexReal(x2, y2, z2);
                    VertexReal(x3, y3, z3);
                    VertexReal(x4, y4, z4);
                    Gl.glEnd();
                }
            }
        }

        /// <summary>
        /// Uses the default fill (0, 139, 139) unless a group colour is set. Group floats from 0 to
        /// 1 are scaled and truncated, so 0.5 becomes 127. Edges are 65% of the fill, so 139
        /// becomes 90.
        /// </summary>
        private static void GetStairMedianColor(int stairIndex,
            out byte fillR, out byte fillG, out byte fillB,
            out byte edgeR, out byte edgeG, out byte edgeB)
        {
            fillR = 0; fillG = 139; fillB = 139;
            if (GlGroupColor.TryStair(stairIndex, out float r, out float g, out float b))
            {
                fillR = (byte)(r * 255f);
                fillG = (byte)(g * 255f);
                fillB = (byte)(b * 255f);
            }
            edgeR = (byte)(fillR * 0.65f);
            edgeG = (byte)(fillG * 0.65f);
            edgeB = (byte)(fillB * 0.65f);
        }

        /// <summary>
        /// Reads corners 1 to 4 of the segment's row. The quad is rejected only when the edges from
        /// corner 1 to corner 2 and to corner 4 both collapse: their summed per-axis lengths must
        /// exceed 1e-4. Corner 3 is not checked.
        /// </summary>
        private static bool TryStairTopQuad(StairElements stair, int segment,
            out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2,
            out double x3, out double y3, out double z3,
            out double x4, out double y4, out double z4)
        {
            x1 = stair.PointX3dsubR[segment, 1]; y1 = stair.PointY3dsubR[segment, 1]; z1 = stair.PointZ3dsubR[segment, 1];
            x2 = stair.PointX3dsubR[segment, 2]; y2 = stair.PointY3dsubR[segment, 2]; z2 = stair.PointZ3dsubR[segment, 2];
            x3 = stair.PointX3dsubR[segment, 3]; y3 = stair.PointY3dsubR[segment, 3]; z3 = stair.PointZ3dsubR[segment, 3];
            x4 = stair.PointX3dsubR[segment, 4]; y4 = stair.PointY3dsubR[segment, 4]; z4 = stair.PointZ3dsubR[segment, 4];

            double d =
                Math.Abs(x2 - x1) + Math.Abs(y2 - y1) + Math.Abs(z2 - z1)
                + Math.Abs(x4 - x1) + Math.Abs(y4 - y1) + Math.Abs(z4 - z1);
            return d > 1e-4;
        }

        /// <summary>
        /// The transparency degree maps to 10 + 30 × degree, clamped to 70..200. Degree 0 gives 70,
        /// 3 gives 100, and 7 gives 220, clamped to 200. Degrees 2 and below all give 70.
        /// </summary>
        private static byte ShearWallDiagramAlpha()
        {
            int a = 10 + 30 * Myglobals.transparencyDegreeS;
            if (a < 70) a = 70;
            if (a > 200) a = 200;
            return (byte)a;
        }

        /// <summary>
        /// Footing (type 4), floor (type 1) and every other type each have a fixed fill. Each edge
        /// is a darker shade of its own fill.
        /// </summary>
        private static void GetShellMedianColor(int type,
            out byte fillR, out byte fillG, out byte fillB,
            out byte edgeR, out byte edgeG, out byte edgeB)
        {
            if (type == 4)
            {
                fillR = 139; fillG = 69; fillB = 19;
                edgeR = 101; edgeG = 50; edgeB = 14;
            }
            else if (type == 1)
            {
                fillR = 128; fillG = 128; fillB = 128;
                edgeR = 90; edgeG = 90; edgeB = 90;
            }
            else
            {
                fillR = 255; fillG = 0; fillB = 0;
                edgeR = 180; edgeG = 0; edgeB = 0;
            }
        }

        /// <summary>
        /// Reads all joints first. Any joint number of 0 or below aborts the shell before the
        /// colour is set or anything is drawn.
        /// </summary>
        private static void EmitShellMedianFill(int shellIndex, int np, byte r, byte g, byte b, byte alpha)
        {
            double[] px = new double[np];
            double[] py = new double[np];
            double[] pz = new double[np];

            List<GeometryPoint3> loop = new List<GeometryPoint3>(np);
            for (int s = 1; s <= np; s++)
            {
                int m = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, s);
                if (m <= 0) return;
                double jx = StructuralModelAnalysisBridge.GetX(m);
                double jy = StructuralModelAnalysisBridge.GetY(m);
                double jz = StructuralModelAnalysisBridge.GetZ(m);
                px[s - 1] = jx;
                py[s - 1] = jy;
                pz[s - 1] = jz;
                // The loop is built directly in GL coordinates (x, z, -y) for the tessellator, so
                // its triangles are sent with glVertex3f rather than VertexReal.
                loop.Add(new GeometryPoint3(jx, jz, -jy));
            }

            List<GeometryTriangle> triangles = PlanarTessellator.Tessellate(loop);
            Gl.glColor4ub(r, g, b, alpha);
            // When the tessellator returns no triangles, the fallback is a fan from the first
            // point over the original points, which gives np - 2 triangles.
            if (triangles.Count > 0)
            {
                Gl.glBegin(Gl.GL_TRIANGLES);
                foreach (GeometryTriangle t in triangles)
                {
                    Gl.glVertex3f((float)t.A.X, (float)t.A.Y, (float)t.A.Z);
                    Gl.glVertex3f((float)t.B.X, (float)t.B.Y, (float)t.B.Z);
                    Gl.glVertex3f((float)t.C.X, (float)t.C.Y, (float)t.C.Z);
                }

                Gl.glEnd();
            }
            else
            {
                Gl.glBegin(Gl.GL_TRIANGLES);
                for (int s = 1; s < np - 1; s++)
                {
                    VertexReal(px[0], py[0], pz[0]);
                    VertexReal(px[s], py[s], pz[s]);
                    VertexReal(px[s + 1], py[s + 1], pz[s + 1]);
                }
                Gl.glEnd();
            }
        }

        /// <summary>
        /// Outlines the shell at alpha 220 through its undeformed joint positions, in joint order.
        /// Unlike the fill, joint numbers are not checked here.
        /// </summary>
        private static void EmitShellMedianEdges(int shellIndex, int np, byte r, byte g, byte b)
        {
            Gl.glLineWidth(1f);
            Gl.glColor4ub(r, g, b, 220);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int s = 1; s <= np; s++)
            {
                int m = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, s);
                VertexReal(
                    StructuralModelAnalysisBridge.GetX(m),
                    StructuralModelAnalysisBridge.GetY(m),
                    StructuralModelAnalysisBridge.GetZ(m));
            }
            Gl.glEnd();
        }

        // Frame skeleton in the actual (undeformed) position.
        private static void DrawFrameCenterlines()
        {
            // All qualifying frames go into one GL_LINES batch at width 2, as two vertices per
            // frame.
            Gl.glLineWidth(2f);
            Gl.glColor3ub(0, 0, 255);
            Gl.glBegin(Gl.GL_LINES);
            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= frameCount; i++)
            {
                if (!GlPreviewScope.IsFrameAllowed(i)) continue;
                if (!AmsDraw.IsFrameEffectivelyShown(i)) continue;
                if (!PassesElevationDiagramSlice(i)) continue;
                if (!(StructuralModelAnalysisBridge.TryGetFrame(i, out StructuralFrameElement _))) continue;
                // Outside deformed mode, selected frames are skipped so that only the red
                // highlight pass draws them.
                if (!DeformedShapeActive && StructuralModelAnalysisBridge.GetFrameSelected(i) == 1) continue;

                GetFrameWorldEnds(i, out double x1, out double y1, out double z1,
                    out double x2, out double y2, out double z2);
                VertexReal(x1, y1, z1);
                VertexReal(x2, y2, z2);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Highlights selected frames (red), shells and stairs (cyan) in analysis
        /// model views. In deformed-shape mode, frames draw along the deformed
        /// centreline (see <see cref="BlocksElementSelection"/>).
        /// </summary>
        internal static void DrawStickSelectionHighlights()
        {
            // The order is frames, shells, then stairs. The shell-edge calls from Building come
            // last, so they draw over the highlights.
            DrawSelectedFrameHighlights();
            DrawSelectedShellHighlights();
            DrawSelectedStairHighlights();
            Building.DrawReleasedShellEdges();
            Building.DrawSelectedShellEdges();
        }

        /// <summary>
        /// A first pass looks for any selected frame that passes the same filters. When none
        /// exists, no GL state changes. The second pass repeats the filters and draws.
        /// </summary>
        private static void DrawSelectedFrameHighlights()
        {
            bool deformed = Myglobals.DrawDiagram == 3;
            double scale = Myglobals.DeformationScale;
            bool any = false;
            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();

            for (int i = 1; i <= frameCount; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1)
                    continue;
                if (!GlPreviewScope.IsFrameAllowed(i)) continue;
                if (!AmsDraw.IsFrameEffectivelyShown(i)) continue;
                if (!PassesElevationDiagramSlice(i)) continue;
                any = true;
                break;
            }

            if (!any)
                return;

            // With the depth test off, highlights show through other geometry. Lines are thinner
            // along the deformed polyline (1.5) than on the straight frame (2.5). The depth test
            // is turned back on after glEnd.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glLineWidth(deformed ? 1.5f : 2.5f);
            Gl.glColor3ub(255, 0, 0);
            Gl.glBegin(Gl.GL_LINES);

            for (int i = 1; i <= frameCount; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1)
                    continue;
                if (!GlPreviewScope.IsFrameAllowed(i)) continue;
                if (!AmsDraw.IsFrameEffectivelyShown(i)) continue;
                if (!PassesElevationDiagramSlice(i)) continue;

                if (deformed)
                {
                    // In deformed mode the highlight follows the same polyline as
                    // DrawDeformedFrameWireframe. A frame whose polyline fails is not highlighted
                    // at all.
                    if (!TryBuildDeformedFramePolyline(i, scale, out double[] xs, out double[] ys, out double[] zs, out int nPts))
                        continue;

                    for (int k = 0; k < nPts - 1; k++)
                    {
                        VertexReal(xs[k], ys[k], zs[k]);
                        VertexReal(xs[k + 1], ys[k + 1], zs[k + 1]);
                    }
                }
                else
                {
                    GetFrameWorldEnds(i, out double x1, out double y1, out double z1,
                        out double x2, out double y2, out double z2);
                    VertexReal(x1, y1, z1);
                    VertexReal(x2, y2, z2);
                }
            }

            Gl.glEnd();
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }

        /// <summary>
        /// Selected shells of types 1 to 4 that are pickable and effectively shown (the show check
        /// skips type 3) are outlined in stippled cyan. The stipple 0x00FF with factor 1 alternates
        /// 8 pixels on and 8 off. The depth test and depth writes are off while drawing, and both
        /// are restored at the end.
        /// </summary>
        private static void DrawSelectedShellHighlights()
        {
            bool any = false;
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();

            for (int i = 1; i <= shellCount; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(i) != 1)
                    continue;

                int type = StructuralModelAnalysisBridge.GetShellType(i);
                if (type != 1 && type != 2 && type != 3 && type != 4)
                    continue;
                if (!GlVisibility.IsShellPickable(i))
                    continue;
                bool effective = (type == 1 || type == 2 || type == 4)
                    ? AmsDraw.IsShellEffectivelyShown(i)
                    : true;
                if (!effective)
                    continue;

                any = true;
                break;
            }

            if (!any)
                return;

            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, 0x00FF);
            Gl.glLineWidth(2.5f);
            Gl.glColor3ub(0, 220, 255);
            Gl.glDepthMask(Gl.GL_FALSE);

            for (int i = 1; i <= shellCount; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(i) != 1)
                    continue;

                int type = StructuralModelAnalysisBridge.GetShellType(i);
                if (type != 1 && type != 2 && type != 3 && type != 4)
                    continue;
                if (!GlVisibility.IsShellPickable(i))
                    continue;
                bool effective = (type == 1 || type == 2 || type == 4)
                    ? AmsDraw.IsShellEffectivelyShown(i)
                    : true;
                if (!effective)
                    continue;

                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                if (np < 2)
                    continue;

                // Shell edges are drawn offset from their joints by the shell offsets.
                double dx = StructuralModelAnalysisBridge.GetShellDX(i);
                double dy = StructuralModelAnalysisBridge.GetShellDY(i);
                double dz = StructuralModelAnalysisBridge.GetShellDZ(i);

                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int k = 1; k <= np; k++)
                {
                    int joint = StructuralModelAnalysisBridge.GetShellJointNo(i, k);
                    if (joint <= 0)
                        continue;
                    VertexReal(
                        StructuralModelAnalysisBridge.GetX(joint) + dx,
                        StructuralModelAnalysisBridge.GetY(joint) + dy,
                        StructuralModelAnalysisBridge.GetZ(joint) + dz);
                }
                Gl.glEnd();
            }

            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }

        /// <summary>
        /// Highlights only while stair fills are wanted, so a selected stair is not outlined when
        /// stairs are hidden. It outlines the same top quads as the fill, with the same stipple and
        /// depth handling as the shell highlights.
        /// </summary>
        private static void DrawSelectedStairHighlights()
        {
            if (!StairMedianSurfacesWanted())
                return;

            bool any = false;
            for (int i = 1; i <= Stair.Number; i++)
            {
                if (!GlVisibility.IsStairPickable(i))
                    continue;
                if (!StairStoreAccess.TryGetStair(i, out StairElements stair) || stair == null)
                    continue;
                if (stair.Selected != 1)
                    continue;
                any = true;
                break;
            }

            if (!any)
                return;

            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, 0x00FF);
            Gl.glLineWidth(2.5f);
            Gl.glColor3ub(0, 220, 255);
            Gl.glDepthMask(Gl.GL_FALSE);

            for (int i = 1; i <= Stair.Number; i++)
            {
                if (!GlVisibility.IsStairPickable(i))
                    continue;
                if (!StairStoreAccess.TryGetStair(i, out StairElements stair) || stair == null)
                    continue;
                if (stair.Selected != 1)
                    continue;

                int pointNumbers = stair.PointNumbers;
                if (pointNumbers < 2) continue;

                for (int segment = 1; segment < pointNumbers; segment++)
                {
                    if (!TryStairTopQuad(stair, segment,
                            out double x1, out double y1, out double z1,
                            out double x2, out double y2, out double z2,
                            out double x3, out double y3, out double z3,
                            out double x4, out double y4, out double z4))
                    {
                        continue;
                    }

                    Gl.glBegin(Gl.GL_LINE_LOOP);
                    VertexReal(x1, y1, z1);
                    VertexReal(x2, y2, z2);
                    VertexReal(x3, y3, z3);
                    VertexReal(x4, y4, z4);
                    Gl.glEnd();
                }
            }

            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }

        // Local 1/2/3 axes of each frame in red/green/blue.
        private static void DrawLocalAxes()
        {
            // Line width is set once for all axes. GlLocalAxes.DrawAxisSegment is called three
            // times per frame: axis 1 red, axis 2 green, axis 3 blue.
            Gl.glLineWidth(1f);

            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= frameCount; i++)
            {
                if (!GlPreviewScope.IsFrameAllowed(i)) continue;
                if (!AmsDraw.IsFrameEffectivelyShown(i)) continue;
                if (!PassesElevationDiagramSlice(i)) continue;
                DrawAxisLine(i, 1, 255, 0, 0);
                DrawAxisLine(i, 2, 0, 180, 0);
                DrawAxisLine(i, 3, 0, 0, 255);
            }
        }

        private static void DrawAxisLine(int frameIndex, int axisIndex, byte r, byte g, byte b)
        {
            // Passes the stored start and end points of the frame's local axis, as given by
            // StructuralModelAnalysisBridge.
            GlLocalAxes.DrawAxisSegment(
                StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, axisIndex),
                StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, axisIndex),
                StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, axisIndex),
                StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, axisIndex),
                StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, axisIndex),
                StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, axisIndex),
                r, g, b);
        }

        private static void DrawForceDiagrams()
        {
            // A false result covers both a mode other than 1 and an all-zero maximum. Then neither
            // frame nor pier diagrams are drawn.
            if (!TryGetForceDiagramScale(out double powerScale))
            {
                return;
            }

            Gl.glLineWidth(1f);
            Gl.glColor3ub(0, 180, 0);

            // Fills are translucent, so depth writes are turned off for them. Blending is left
            // enabled when this method returns, and Draw's glPopAttrib restores it.
            if (Myglobals.DiagramFill == 1)
            {
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glDepthMask(Gl.GL_FALSE);
            }

            if (FrameComponentActive())
            {
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    if (!IsFrameVisibleForForceDiagram(i))
                    {
                        continue;
                    }

                    if (!TryBuildFrameDiagramPoints(i, powerScale,
                            out double[] tipX, out double[] tipY, out double[] tipZ, out double[] vals, out int nSec))
                    {
                        continue;
                    }

                    // Base points are recomputed with the same fraction rule as
                    // TryBuildFrameDiagramPoints, so axisX[k] pairs with tipX[k] for the same
                    // section. The zero-length case was already rejected there, so the division is
                    // safe to reach.
                    int joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                    int joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                    double x1 = StructuralModelAnalysisBridge.GetX(joint1);
                    double y1 = StructuralModelAnalysisBridge.GetY(joint1);
                    double z1 = StructuralModelAnalysisBridge.GetZ(joint1);
                    double x2 = StructuralModelAnalysisBridge.GetX(joint2);
                    double y2 = StructuralModelAnalysisBridge.GetY(joint2);
                    double z2 = StructuralModelAnalysisBridge.GetZ(joint2);
                    double length = StructuralModelAnalysisBridge.GetFrameLength(i);

                    double[] axisX = new double[nSec + 1];
                    double[] axisY = new double[nSec + 1];
                    double[] axisZ = new double[nSec + 1];
                    for (int k = 0; k <= nSec; k++)
                    {
                        double tt = StructuralModelAnalysisBridge.FrameResults.ResultL[i, k] / length;
                        if (k == nSec)
                        {
                            tt = 1.0;
                        }
                        axisX[k] = x1 + tt * (x2 - x1);
                        axisY[k] = y1 + tt * (y2 - y1);
                        axisZ[k] = z1 + tt * (z2 - z1);
                    }

                    if (Myglobals.DiagramFill == 1)
                    {
                        // Fills go first so that the green ordinates and outline drawn next sit on
                        // top of them.
                        FillDiagramQuads(axisX, axisY, axisZ, tipX, tipY, tipZ, vals, nSec);
                    }

                    // The first loop draws one ordinate per section, from base to tip. The second
                    // loop joins consecutive tips into the diagram outline.
                    Gl.glBegin(Gl.GL_LINES);
                    for (int k = 0; k <= nSec; k++)
                    {
                        VertexReal(axisX[k], axisY[k], axisZ[k]);
                        VertexReal(tipX[k], tipY[k], tipZ[k]);
                    }
                    for (int k = 0; k < nSec; k++)
                    {
                        VertexReal(tipX[k], tipY[k], tipZ[k]);
                        VertexReal(tipX[k + 1], tipY[k + 1], tipZ[k + 1]);
                    }
                    Gl.glEnd();
                }
            }

            // Piers use the same powerScale as frames, since the scale search included both.
            if (PierSectionForces.DiagramsRequested())
            {
                DrawPierForceDiagrams(powerScale);
            }

            if (Myglobals.DiagramFill == 1)
            {
                Gl.glDepthMask(Gl.GL_TRUE);
            }
        }

        // Pier diagram as a polyline from the pier axis (Cx, Cy, station Z) to the
        // value offset along the pier's local 2 or 3 direction.
        internal static bool TryBuildPierDiagramPoints(PierSectionForces.Diagram diagram, double powerScale,
            out double[] axisX, out double[] axisY, out double[] axisZ,
            out double[] tipX, out double[] tipY, out double[] tipZ, out double[] vals)
        {
            axisX = axisY = axisZ = tipX = tipY = tipZ = vals = null;
            if (!IsPierVisibleForForceDiagram(diagram))
            {
                return false;
            }

            PierSectionForces.Station[] stations = diagram.Stations;
            int any = Myglobals.AnyDiagram;
            // Pier sign and direction key off Myglobals.AnyDiagram directly, not off
            // FrameComponent. Codes 2, 3 and 71 flip the side, and codes 3 and 4 use the E3
            // direction instead of E2.
            bool negated = (any == 2 || any == 3 || any == 71);
            bool z = (any == 3 || any == 4);
            double offsetX = z ? diagram.E3x : diagram.E2x;
            double offsetY = z ? diagram.E3y : diagram.E2y;

            int n = stations.Length;

            axisX = new double[n];
            axisY = new double[n];
            axisZ = new double[n];
            tipX = new double[n];
            tipY = new double[n];
            tipZ = new double[n];
            vals = new double[n];

            // Only the X and Y offsets are applied, so each tip stays at its station's Z. Example:
            // Cx = 5, a = 20, scale 0.05 and E2x = 1 give tipX = 5 - 1 = 4.
            for (int k = 0; k < n; k++)
            {
                double v = diagram.Value(any, k);
                vals[k] = v;
                double a = negated ? -v : v;
                axisX[k] = diagram.Cx;
                axisY[k] = diagram.Cy;
                axisZ[k] = stations[k].Z;
                tipX[k] = diagram.Cx - a * powerScale * offsetX;
                tipY[k] = diagram.Cy - a * powerScale * offsetY;
                tipZ[k] = stations[k].Z;
            }

            return true;
        }

        private static void DrawPierForceDiagrams(double powerScale)
        {
            IList<PierSectionForces.Diagram> diagrams = PierDiagrams();
            for (int d = 0; d < diagrams.Count; d++)
            {
                PierSectionForces.Diagram diagram = diagrams[d];
                double[] axisX, axisY, axisZ, tipX, tipY, tipZ, vals;
                if (!TryBuildPierDiagramPoints(diagram, powerScale,
                        out axisX, out axisY, out axisZ, out tipX, out tipY, out tipZ, out vals))
                {
                    continue;
                }

                // n counts segments (stations minus one), which matches the nSec convention used
                // by FillDiagramQuads and the loops below.
                int n = vals.Length - 1;

                if (Myglobals.DiagramFill == 1)
                {
                    FillDiagramQuads(axisX, axisY, axisZ, tipX, tipY, tipZ, vals, n);
                }

                // Pier centerline in black, then the diagram itself in green.
                Gl.glColor3ub(0, 0, 0);
                // The pier centreline is drawn black at width 2 before the green diagram, so the
                // pier axis stays visible under the ordinates.
                Gl.glLineWidth(2f);
                Gl.glBegin(Gl.GL_LINE_STRIP);
                for (int k = 0; k <= n; k++)
                {
                    VertexReal(axisX[k], axisY[k], axisZ[k]);
                }
                Gl.glEnd();

                Gl.glColor3ub(0, 180, 0);
                Gl.glLineWidth(1f);
                Gl.glBegin(Gl.GL_LINES);
                for (int k = 0; k <= n; k++)
                {
                    VertexReal(axisX[k], axisY[k], axisZ[k]);
                    VertexReal(tipX[k], tipY[k], tipZ[k]);
                }
                for (int k = 0; k < n; k++)
                {
                    VertexReal(tipX[k], tipY[k], tipZ[k]);
                    VertexReal(tipX[k + 1], tipY[k + 1], tipZ[k + 1]);
                }
                Gl.glEnd();
            }
        }

        // Deformed frame sticks plus the deformed shell mesh. Pier force
        // diagrams are not drawn during deformed shape (Myglobals.DrawDiagram == 3).
        private static void DrawDeformationDiagrams()
        {
            // Mesh joints are refreshed before the shell meshes are drawn, and only when the shell
            // count has changed since the last refresh.
            EnsureMeshJoint3d();

            double scale = Myglobals.DeformationScale;
            DrawDeformedFrameWireframe(scale);
            DrawShellDeformationMeshes(scale);
        }

        private static void DrawDeformedFrameWireframe(double powerScale)
        {
            Gl.glLineWidth(1.5f);
            // Pushover results, or results buffers of kind 1, are drawn in blue; other results in
            // green.
            if (Myglobals.ItIsPushOverResaults == 1 || AnalysisModel.ResultsBuffersKind == 1)
                Gl.glColor3ub(30, 90, 255);
            else
                Gl.glColor3ub(0, 180, 0);

            Gl.glBegin(Gl.GL_LINES);
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                if (!GlPreviewScope.IsFrameAllowed(i)) continue;
                if (!AmsDraw.IsFrameEffectivelyShown(i)) continue;
                if (!PassesElevationDiagramSlice(i)) continue;
                if (!TryBuildDeformedFramePolyline(i, powerScale,
                        out double[] xs, out double[] ys, out double[] zs, out int nPts))
                {
                    continue;
                }

                for (int k = 0; k < nPts - 1; k++)
                {
                    VertexReal(xs[k], ys[k], zs[k]);
                    VertexReal(xs[k + 1], ys[k + 1], zs[k + 1]);
                }
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Delegates to AnalysisModel.TryDeformedFrameWorld. Success requires a non-null point
        /// array with at least two points, so callers can always draw nPts - 1 segments. nPts is 0
        /// when the call fails.
        /// </summary>
        private static bool TryBuildDeformedFramePolyline(int frameIndex, double powerScale,
            out double[] xs, out double[] ys, out double[] zs, out int nPts)
        {
            nPts = 0;
            if (!AnalysisModel.TryDeformedFrameWorld(frameIndex, powerScale, out xs, out ys, out zs) || xs == null)
            {
                return false;
            }

            nPts = xs.Length;
            return nPts >= 2;
        }

        /// <summary>
        /// Draws each mesh element twice: a translucent red filled polygon at alpha 80 with depth
        /// writes off, then a white outline. Elements with fewer than three points, or whose parent
        /// shell (InShell) is not effectively shown, are skipped. Blending stays on when this
        /// method returns.
        /// </summary>
        private static void DrawShellDeformationMeshes(double powerScale)
        {
            if (ShellMesh.Number <= 0)
            {
                return;
            }

            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDepthMask(Gl.GL_FALSE);

            Gl.glColor4ub(255, 0, 0, 80);
            for (int k = 1; k <= ShellMesh.Number; k++)
            {
                if (!AmsDraw.IsShellEffectivelyShown(ShellMesh.InShell[k]))
                    continue;

                int np = ShellMesh.PointNumbers[k];
                if (np < 3)
                {
                    continue;
                }

                Gl.glBegin(Gl.GL_POLYGON);
                for (int j = 1; j <= np; j++)
                {
                    int joint = ShellMesh.JointNo[k, j];
                    double x = JointMesh.XReal[joint];
                    double y = JointMesh.YReal[joint];
                    double z = JointMesh.ZReal[joint];
                    // Joint numbers are 1-based and displacement columns 0-based. Joint 5 reads
                    // column 4 and adds U[0, 4] × scale to x. If the array is missing, has fewer
                    // than three rows or is too short, the joint is drawn undeformed.
                    if (Globals.UDispAll_Shell != null
                        && Globals.UDispAll_Shell.GetLength(0) >= 3
                        && Globals.UDispAll_Shell.GetLength(1) >= joint)
                    {
                        x += Globals.UDispAll_Shell[0, joint - 1] * powerScale;
                        y += Globals.UDispAll_Shell[1, joint - 1] * powerScale;
                        z += Globals.UDispAll_Shell[2, joint - 1] * powerScale;
                    }

                    VertexReal(x, y, z);
                }
                Gl.glEnd();
            }

            Gl.glLineWidth(1f);
            Gl.glColor3ub(255, 255, 255);
            // The outline pass recomputes the same deformed positions instead of storing them from
            // the fill pass.
            for (int k = 1; k <= ShellMesh.Number; k++)
            {
                if (!AmsDraw.IsShellEffectivelyShown(ShellMesh.InShell[k]))
                    continue;

                int np = ShellMesh.PointNumbers[k];
                if (np < 3)
                {
                    continue;
                }

                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int j = 1; j <= np; j++)
                {
                    int joint = ShellMesh.JointNo[k, j];
                    double x = JointMesh.XReal[joint];
                    double y = JointMesh.YReal[joint];
                    double z = JointMesh.ZReal[joint];
                    if (Globals.UDispAll_Shell != null
                        && Globals.UDispAll_Shell.GetLength(0) >= 3
                        && Globals.UDispAll_Shell.GetLength(1) >= joint)
                    {
                        x += Globals.UDispAll_Shell[0, joint - 1] * powerScale;
                        y += Globals.UDispAll_Shell[1, joint - 1] * powerScale;
                        z += Globals.UDispAll_Shell[2, joint - 1] * powerScale;
                    }

                    VertexReal(x, y, z);
                }
                Gl.glEnd();
            }

            Gl.glDepthMask(Gl.GL_TRUE);
        }

        // The FrameResults component this stick diagram plots, also used for
        // the max-scale computation.
        internal static double GetDiagramValue(int frameIndex, int sectionIndex)
        {
            // The mapping is not sequential: component 3 reads ResultValue4D, 4 reads 5D and 5
            // reads 3D. Any other component falls back to ResultValue1D. The scale search and the
            // point builder both call this, so the scale always reflects the plotted values.
            switch (PierSectionForces.FrameComponent())
            {
                case 1: return StructuralModelAnalysisBridge.FrameResults.ResultValue1D[frameIndex, sectionIndex];
                case 2: return StructuralModelAnalysisBridge.FrameResults.ResultValue2D[frameIndex, sectionIndex];
                case 3: return StructuralModelAnalysisBridge.FrameResults.ResultValue4D[frameIndex, sectionIndex];
                case 4: return StructuralModelAnalysisBridge.FrameResults.ResultValue5D[frameIndex, sectionIndex];
                case 5: return StructuralModelAnalysisBridge.FrameResults.ResultValue3D[frameIndex, sectionIndex];
                case 6: return StructuralModelAnalysisBridge.FrameResults.ResultValue6D[frameIndex, sectionIndex];
                default: return StructuralModelAnalysisBridge.FrameResults.ResultValue1D[frameIndex, sectionIndex];
            }
        }

        // The offset direction is local axis 3 for components 3 and 4,
        // otherwise local axis 2.
        private static void GetDiagramOffsetAxis(int frameIndex, out double dx, out double dy, out double dz)
        {
            // The offset is the vector from start to end of the chosen local axis. It is not
            // normalised, so tip offsets grow with that segment's length.
            int axisIndex = PierSectionForces.FrameComponent() == 3 || PierSectionForces.FrameComponent() == 4 ? 3 : 2;
            dx = StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, axisIndex) - StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, axisIndex);
            dy = StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, axisIndex) - StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, axisIndex);
            dz = StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, axisIndex) - StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, axisIndex);
        }

        // Same-sign adjacent sections fill one quad (yellow positive / red
        // negative); sign changes split at the zero crossing.
        private static void FillDiagramQuads(double[] axisX, double[] axisY, double[] axisZ,
            double[] tipX, double[] tipY, double[] tipZ, double[] values, int nSec)
        {
            // Colours follow the stored values' true sign. Near-zero pairs (both below 1e-12) are
            // skipped. A same-sign pair fills one quad, coloured by a, or by b when a is near
            // zero.
            for (int k = 0; k < nSec; k++)
            {
                double a = values[k];
                double b = values[k + 1];

                if (Math.Abs(a) < 0.000000000001 && Math.Abs(b) < 0.000000000001)
                {
                    continue;
                }

                if (a * b >= 0.0)
                {
                    double mag = Math.Abs(a) >= 0.000000000001 ? a : b;
                    if (Math.Abs(mag) < 0.000000000001)
                    {
                        continue;
                    }
                    EmitQuad(axisX[k], axisY[k], axisZ[k], tipX[k], tipY[k], tipZ[k],
                        tipX[k + 1], tipY[k + 1], tipZ[k + 1], axisX[k + 1], axisY[k + 1], axisZ[k + 1],
                        mag > 0.0);
                    continue;
                }

                // For opposite signs the zero crossing sits at t = a / (a - b) along the axis.
                // Example: a = 4, b = -6 gives t = 0.4, then a yellow triangle up to the crossing
                // and a red one after it. The clamp keeps t within the segment against rounding.
                double t = a / (a - b);
                if (t < 0.0) t = 0.0;
                if (t > 1.0) t = 1.0;

                double cx = axisX[k] + t * (axisX[k + 1] - axisX[k]);
                double cy = axisY[k] + t * (axisY[k + 1] - axisY[k]);
                double cz = axisZ[k] + t * (axisZ[k + 1] - axisZ[k]);

                // A near-zero endpoint yields no triangle. Example: a = 1e-13 and b = -5 give t
                // near 0, so only the red triangle is drawn.
                if (Math.Abs(a) >= 0.000000000001)
                {
                    EmitTri(axisX[k], axisY[k], axisZ[k], tipX[k], tipY[k], tipZ[k],
                        cx, cy, cz, a > 0.0);
                }
                if (Math.Abs(b) >= 0.000000000001)
                {
                    EmitTri(cx, cy, cz, tipX[k + 1], tipY[k + 1], tipZ[k + 1],
                        axisX[k + 1], axisY[k + 1], axisZ[k + 1], b > 0.0);
                }
            }
        }

        /// <summary>
        /// Positive areas are yellow and negative areas red, both at alpha 150. The colour is reset
        /// to green afterwards, so diagram lines that follow without setting their own colour stay
        /// green.
        /// </summary>
        private static void EmitQuad(double ax, double ay, double az, double t1x, double t1y, double t1z,
            double t2x, double t2y, double t2z, double bx, double by, double bz, bool positive)
        {
            if (positive) { Gl.glColor4ub(255, 255, 0, 150); }
            else { Gl.glColor4ub(255, 0, 0, 150); }

            Gl.glBegin(Gl.GL_QUADS);
            VertexReal(ax, ay, az);
            VertexReal(t1x, t1y, t1z);
            VertexReal(t2x, t2y, t2z);
            VertexReal(bx, by, bz);
            Gl.glEnd();

            Gl.glColor3ub(0, 180, 0);
        }

        private static void EmitTri(double x1, double y1, double z1, double x2, double y2, double z2,
            double x3, double y3, double z3, bool positive)
        {
            if (positive) { Gl.glColor4ub(255, 255, 0, 150); }
            else { Gl.glColor4ub(255, 0, 0, 150); }

            Gl.glBegin(Gl.GL_TRIANGLES);
            VertexReal(x1, y1, z1);
            VertexReal(x2, y2, z2);
            VertexReal(x3, y3, z3);
            Gl.glEnd();

            Gl.glColor3ub(0, 180, 0);
        }

        // Model Z maps to GL Y and model Y to negative GL Z.
        private static void VertexReal(double x, double y, double z)
        {
            // The mapping turns model Z-up into GL Y-up. Example: model (1, 2, 3) becomes GL (1,
            // 3, -2).
            Gl.glVertex3f((float)x, (float)z, -(float)y);
        }

        // Adds the scaled joint displacement to give the deformed position.
        private static void ApplyJointDeformation(ref double x, ref double y, ref double z,
            int jointIndex, double scale)
        {
            // Leaves the position unchanged unless the displacement array has at least three rows
            // and at least jointIndex columns. Column jointIndex - 1 holds the joint's
            // displacement, and AnalysisModel.ScaleDeformedOffset turns it into the offset added
            // here.
            if (!(Globals.UDispAll != null && Globals.UDispAll.GetLength(0) >= 3)
                || Globals.UDispAll.GetLength(1) < jointIndex)
                return;

            int row = jointIndex - 1;
            double dx;
            double dy;
            double dz;
            AnalysisModel.ScaleDeformedOffset(
                Globals.UDispAll[0, row],
                Globals.UDispAll[1, row],
                Globals.UDispAll[2, row],
                scale,
                out dx,
                out dy,
                out dz);
            x += dx;
            y += dy;
            z += dz;
        }

        /// <summary>
        /// Returns the undeformed joint position, and when deformed is true adds the scaled
        /// displacement through ApplyJointDeformation.
        /// </summary>
        internal static void GetJointWorldPosition(int jointIndex, bool deformed, double deformScale,
            out double x, out double y, out double z)
        {
            x = StructuralModelAnalysisBridge.GetX(jointIndex);
            y = StructuralModelAnalysisBridge.GetY(jointIndex);
            z = StructuralModelAnalysisBridge.GetZ(jointIndex);
            if (deformed)
            {
                ApplyJointDeformation(ref x, ref y, ref z, jointIndex, deformScale);
            }
        }
    }
}
