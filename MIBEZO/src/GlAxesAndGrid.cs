using System;
using MIBEZO.Classes;
using MIBEZO.Classes.View3D;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Draws the global coordinate axes (X/Y/Z with arrow heads) and the structural
    /// grid.
    /// </summary>
    public static class GlAxesAndGrid
    {
        /// <summary>
        /// World meters to push grid coordinate names away from the level slab.
        /// Leader lines tie each label to its grid line.
        /// </summary>
        public const float GridAxisLabelOffsetMeters = 3.0f;

        /// <summary>
        /// Cube face whose grid-line family gets axis labels: top/bottom => all lines;
        /// front/back => Y=const along X; left/right => X=const along Y. See
        /// <see cref="TryGetFaceAxisRoles"/>. Null when no face is selected.
        /// </summary>
        public static Classes.View3D.View3DViewCube.Face? ActiveCubeFaceLabels { get; private set; }

        // Which grid-line family to label for the active cube-face selection.
        // Computed in TryGetFaceAxisRoles and consulted by the per-line
        // classifier so the plan case can simply label all.
        public enum FaceAxisRole
        {
            None,
            ParallelClosest,
            PerpendicularAll,
            PlanAll
        }

        /// <summary>
        /// Length of each coordinate axis in world meters.
        /// </summary>
        private const float AxisMeters = 1.0f;
        private const float ArrowLen = 0.14f;
        private const float ArrowRadius = 0.045f;
        private const int ArrowSlices = 12;
        public static bool ShowCoordinateAxes = true;
        public static bool ShowAxesGrid = true;

        public static bool IsGlGridSnapEnabled => ShowAxesGrid;

        public static bool IsGdiGridSnapEnabled => Myglobals.ShowGrid == 1;

        /// <summary>
        /// Selects the cube face whose grid lines get axis labels; null clears them.
        /// </summary>
        public static void SetCubeFaceAxisLabels(Classes.View3D.View3DViewCube.Face? face)
        {
            ApplyFaceAxisLabels(face, 0, 0);
        }

        /// <summary>
        /// True while a clicked explorer elevation line owns the axis labels.
        /// </summary>
        public static bool IsExplorerElevationAxisLabelMode =>
            ActiveCubeFaceLabels.HasValue && _explorerElevGridIndex > 0;

        public static int ExplorerElevationAxisLabelGrid =>
            ActiveCubeFaceLabels.HasValue ? _explorerElevGridIndex : 0;

        private static int _explorerElevGridIndex;
        private static int _explorerStoryIndex;

        private static void ApplyFaceAxisLabels(Classes.View3D.View3DViewCube.Face? face, int elevGridIndex, int storyIndex)
        {
            // The Iso face clears the labels.
            // elevGridIndex / storyIndex form an exact ownership key: a new
            // elevation line or story is a distinct stable label set even if it
            // shares the same camera-normal family (Front/Back).
            if (face.HasValue && face.Value == Classes.View3D.View3DViewCube.Face.Iso)
                face = null;
            // With no face there is no owner, so both indices drop to 0; the early-return compare
            // then treats every clear as the same state.
            if (!face.HasValue)
            {
                elevGridIndex = 0;
                storyIndex = 0;
            }

            // Same face and same ownership key: return early so the closest-line cache is not
            // wiped and rebuilt on every repeated call.
            if (ActiveCubeFaceLabels == face && _explorerElevGridIndex == elevGridIndex && _explorerStoryIndex == storyIndex)
                return;
            ActiveCubeFaceLabels = face;
            _explorerElevGridIndex = elevGridIndex;
            _explorerStoryIndex = storyIndex;
            // Any change of ownership clears the closest-line cache; a null face forces
            // EnsureFaceClosestLabelCache to rebuild on the next query.
            _faceClosestCacheFace = null;
            _faceClosestAlongY = 0;
            _faceClosestAlongX = 0;
            _faceFallbackAllAlongY = false;
            _faceFallbackAllAlongX = false;
        }

        /// <summary>
        /// Selects labels for the clicked explorer elevation grid line.
        /// <paramref name="gridStoreIndex"/> comes from the tree click; the side
        /// face follows the camera normal. Clears the labels when the line does not exist.
        /// </summary>
        public static void SetExplorerElevationAxisLabels(int gridStoreIndex, double nCamX, double nCamY)
        {
            // Index 0 or below, or a missing line, cannot own labels; the selection is cleared
            // instead of keeping the previous one.
            if (gridStoreIndex <= 0 || !GridStoreAccess.TryGetGridLine(gridStoreIndex, out var g) || g == null)
            {
                ClearCubeFaceAxisLabels();
                return;
            }

            // Side-facing face for the ownership key only. Ownership itself is
            // gridStoreIndex, never a geometric claim test.
            int elevSideFace = GlAxisLabelMath.SideFaceForCameraNormal(nCamX, nCamY);
            // SideFaceForCameraNormal returns 0..3 for Front, Back, Left, Right; any other value
            // falls to Right.
            var f = elevSideFace == 0 ? Classes.View3D.View3DViewCube.Face.Front
                  : elevSideFace == 1 ? Classes.View3D.View3DViewCube.Face.Back
                  : elevSideFace == 2 ? Classes.View3D.View3DViewCube.Face.Left
                  : Classes.View3D.View3DViewCube.Face.Right;
            ApplyFaceAxisLabels(f, gridStoreIndex, 0);
        }

        /// <summary>
        /// Level/story plan selection: show its coordinate names along that level.
        /// Ownership is the clicked story array index only.
        /// </summary>
        public static void SetExplorerStoryAxisLabels(int story)
        {
            // Story index 0 would mean "no story" in TryGetAxisLabelPlaneZ, so values of 0 or less
            // are clamped to 1 and a story selection still uses a level plane.
            ApplyFaceAxisLabels(Classes.View3D.View3DViewCube.Face.Top, 0, story > 0 ? story : 1);
        }

        /// <summary>World Z of the level/story plane for axis-name geometry.
        /// Uses the explorer/story level when set; otherwise the
        /// bottom-most level.</summary>
        public static bool TryGetAxisLabelPlaneZ(out float z)
        {
            if (ActiveCubeFaceLabels.HasValue && _explorerStoryIndex > 0)
            {
                var levelValue = DROWcls.levelValue;
                // Index 0 of levelValue is not a story, and an index past the end falls back to
                // the bottom plane instead of throwing.
                if (levelValue != null && _explorerStoryIndex < levelValue.Length)
                {
                    z = (float)levelValue[_explorerStoryIndex];
                    return true;
                }
            }
            return TryGetBottomPlaneZ(out z);
        }

        /// <summary>
        /// Classifies a grid line against the clicked elevation line: the line
        /// itself, or a crossing of the two lines.
        /// </summary>
        private static bool TryClassifyAgainstExplorerElevation(
            StructuralGridLine g, int storeIndex,
            out bool own, out bool crossing, out double ix, out double iy)
        {
            own = crossing = false;
            ix = iy = 0;
            if (!ActiveCubeFaceLabels.HasValue || _explorerElevGridIndex <= 0 || g == null) return false;
            // An index below 1 falls back to the line's own Index so callers without a store index
            // still classify.
            if (storeIndex < 1) storeIndex = g.Index;
            // The clicked line is its own owner, with no crossing computed for it.
            if (storeIndex == _explorerElevGridIndex) { own = true; return true; }
            if (!GridStoreAccess.TryGetGridLine(_explorerElevGridIndex, out var sel) || sel == null) return false;
            crossing = GlAxisLabelMath.TryGridCrossing(
                sel.X1Real, sel.Y1Real, sel.X2Real, sel.Y2Real,
                g.X1Real, g.Y1Real, g.X2Real, g.Y2Real,
                out ix, out iy);
            // True means classified; the caller still checks own and crossing, because lines that
            // do not cross return true with both false.
            return true;
        }

        /// <summary>Intersection of the clicked elevation line with this
        /// grid line. False for the clicked line itself or when the lines
        /// do not cross.</summary>
        private static bool TryGetExplorerElevationCrossing(StructuralGridLine g, int storeIndex, out double ix, out double iy)
        {
            return TryClassifyAgainstExplorerElevation(g, storeIndex, out bool own, out bool crossing, out ix, out iy) && crossing && !own;
        }

        /// <summary>
        /// Hides all face-axis labels.
        /// </summary>
        public static void ClearCubeFaceAxisLabels()
        {
            SetCubeFaceAxisLabels(null);
        }

        /// <summary>
        /// True when grid axis-name labels should be drawn.
        /// </summary>
        public static bool ShouldDrawGridAxisNameLabels()
        {
            if (!ShowCoordinateAxes) return false;
            // The grid store is indexed 1..all, with all being the sum of the X, Y and XY line
            // counts; zero lines means nothing to label.
            int all = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            if (all < 1) return false;
            // A selected face shows its labels even when the grid is hidden.
            if (ActiveCubeFaceLabels.HasValue) return true;
            return ShowAxesGrid;
        }

        /// <summary>
        /// Continuous camera motion flag: orbit drag, pan drag, view-cube
        /// animation or wheel zoom. Used to suppress the 3D face-name labels
        /// (and their leader lines) for the entire motion so they never trail
        /// or smear across the screen behind the geometry. Set/cleared by the
        /// navigation entry points.
        /// </summary>
        public static bool IsOrbitDragging { get; set; }
        public static bool IsPanDragging { get; set; }
        public static bool IsZooming { get; set; }
        public static bool IsCameraMotionActive =>
            GlViewCube.IsAnimating || IsOrbitDragging || IsPanDragging || IsZooming;

        // FPS (WASD) navigation flag. It does not hide the world axes,
        // which are the orientation reference in first person.
        public static bool IsFpsNavigating { get; set; }

        /// <summary>
        /// True during any active camera/view interaction (orbit drag,
        /// pan, wheel zoom, FPS) or while the view cube animates the camera.
        /// </summary>
        public static bool IsViewInteracting =>
            IsCameraMotionActive || IsFpsNavigating;

        /// <summary>
        /// Axis-name labels are drawn only while the camera is still.
        /// </summary>
        public static bool ShouldDrawGridAxisNameLabelsNow()
        {
            if (!ShouldDrawGridAxisNameLabels()) return false;
            // Labels are hidden for the whole motion so they do not trail behind the geometry. FPS
            // navigation is not included.
            if (IsCameraMotionActive) return false;
            return true;
        }

        public static bool ShouldDrawGridAxisLeaders()
            => ShouldDrawGridAxisNameLabels() && !IsCameraMotionActive;

        public static bool ShouldDrawStructuralGridNow() => ShowAxesGrid;

        /// <summary>
        /// True for the plan faces (Top/Bottom).
        /// </summary>
        public static bool IsPlanCubeFace(Classes.View3D.View3DViewCube.Face face)
            => face == Classes.View3D.View3DViewCube.Face.Top
            || face == Classes.View3D.View3DViewCube.Face.Bottom;

        /// <summary>
        /// True when the grid line belongs to the label set of the current
        /// selection. Plan faces label all visible grid lines.
        /// </summary>
        public static bool IsGridLineInAxisLabelSet(StructuralGridLine g, int storeIndex)
        {
            // Visible == 0 means shown; any other value hides the line everywhere in this class.
            if (g == null || g.Visible != 0) return false;
            // No selection labels every visible line.
            if (!ActiveCubeFaceLabels.HasValue) return true;
            if (_explorerElevGridIndex > 0)
            {
                return TryClassifyAgainstExplorerElevation(g, storeIndex, out bool own, out bool cross, out _, out _)
                    && (own || cross);
            }

            var face = ActiveCubeFaceLabels.Value;
            if (IsPlanCubeFace(face)) return true;

            TryGetFaceAxisRoles(face, out var roleY, out var roleX);
            if (roleY == FaceAxisRole.None && roleX == FaceAxisRole.None) return false;

            double dx = g.X2Real - g.X1Real;
            double dy = g.Y2Real - g.Y1Real;
            // Degenerate lines shorter than 1e-4 have no direction and are skipped.
            if (dx * dx + dy * dy < 1e-8) return false;

            if (!ClassifyPlanGridDir(g, dx, dy, out bool alongY, out bool alongX)) return false;

            if (alongY)
            {
                if (roleY == FaceAxisRole.None) return false;
                if (roleY == FaceAxisRole.PerpendicularAll) return true;
                if (roleY == FaceAxisRole.PlanAll) return true;
                EnsureFaceClosestLabelCache();
                if (storeIndex < 1) storeIndex = g.Index;
                // ParallelClosest labels only the single cached closest line of the family.
                return storeIndex > 0 && storeIndex == _faceClosestAlongY;
            }

            if (alongX)
            {
                if (roleX == FaceAxisRole.None) return false;
                if (roleX == FaceAxisRole.PerpendicularAll) return true;
                if (roleX == FaceAxisRole.PlanAll) return true;
                EnsureFaceClosestLabelCache();
                if (storeIndex < 1) storeIndex = g.Index;
                return storeIndex > 0 && storeIndex == _faceClosestAlongX;
            }

            return false;
        }

        /// <summary>True only for side cube faces: the clicked elevation line,
        /// or the closest line of the parallel-closest family.</summary>
        public static bool IsGridLineClosestFaceAxis(StructuralGridLine g, int storeIndex)
        {
            if (!ActiveCubeFaceLabels.HasValue) return false;
            if (IsPlanCubeFace(ActiveCubeFaceLabels.Value)) return false;
            if (g == null || g.Visible != 0) return false;
            if (storeIndex < 1) storeIndex = g.Index;
            if (storeIndex < 1) return false;
            // In elevation mode only the clicked line counts as closest; there is no geometric
            // search.
            if (_explorerElevGridIndex > 0) return storeIndex == _explorerElevGridIndex;
            EnsureFaceClosestLabelCache();
            return storeIndex == _faceClosestAlongY || storeIndex == _faceClosestAlongX;
        }

        public static void TryGetFaceClosestGridLineIndices(out int alongYIndex, out int alongXIndex)
        {
            EnsureFaceClosestLabelCache();
            alongYIndex = _faceClosestAlongY;
            alongXIndex = _faceClosestAlongX;
        }

        private static Classes.View3D.View3DViewCube.Face? _faceClosestCacheFace;
        private static float _faceClosestCacheEyeX;
        private static float _faceClosestCacheEyeY;
        private static int _faceClosestAlongY;
        private static int _faceClosestAlongX;
        private static bool _faceFallbackAllAlongY;
        private static bool _faceFallbackAllAlongX;

        private static void EnsureFaceClosestLabelCache()
        {
            if (!ActiveCubeFaceLabels.HasValue)
            {
                _faceClosestCacheFace = null;
                _faceClosestAlongY = 0;
                _faceClosestAlongX = 0;
                _faceFallbackAllAlongY = false;
                _faceFallbackAllAlongX = false;
                return;
            }

            // Explorer elevation: the clicked line decides the family;
            // no geometric search.
            if (_explorerElevGridIndex > 0)
            {
                _faceClosestCacheFace = ActiveCubeFaceLabels;
                _faceClosestAlongY = 0;
                _faceClosestAlongX = 0;
                _faceFallbackAllAlongY = false;
                _faceFallbackAllAlongX = false;
                if (GridStoreAccess.TryGetGridLine(_explorerElevGridIndex, out var sel) && sel != null
                    && ClassifyPlanGridDir(sel, sel.X2Real - sel.X1Real, sel.Y2Real - sel.Y1Real, out var a1, out var a2))
                {
                    // Clicked elevation line family (click ownership)
                    if (a1) _faceClosestAlongY = _explorerElevGridIndex;
                    else if (a2) _faceClosestAlongX = _explorerElevGridIndex;
                }
                return;
            }

            GetAmsEyeXy(out float eyeX, out float eyeY);
            var face = ActiveCubeFaceLabels.Value;
            // The cache is reused while the face is unchanged and the eye has moved less than 1e-3
            // in X and Y; an orbit then rebuilds it.
            if (_faceClosestCacheFace == face
                && Math.Abs(_faceClosestCacheEyeX - eyeX) < 1e-3f
                && Math.Abs(_faceClosestCacheEyeY - eyeY) < 1e-3f)
                return;

            _faceClosestCacheFace = face;
            _faceClosestCacheEyeX = eyeX;
            _faceClosestCacheEyeY = eyeY;
            _faceClosestAlongY = 0;
            _faceClosestAlongX = 0;
            _faceFallbackAllAlongY = false;
            _faceFallbackAllAlongX = false;

            TryGetFaceAxisRoles(face, out var roleY, out var roleX);
            bool needY = roleY == FaceAxisRole.ParallelClosest;
            bool needX = roleX == FaceAxisRole.ParallelClosest;

            double bestScoreY = double.MaxValue;
            double bestScoreX = double.MaxValue;
            int all = GridLine.OnX + GridLine.OnY + GridLine.OnXY;

            // Grid store indices start at 1. A failing EnsureGridLine skips that slot and the scan
            // continues.
            for (int i = 1; i <= all; i++)
            {
                StructuralGridLine g;
                try { g = GridStoreAccess.EnsureGridLine(i); }
                catch { continue; }
                if (g == null || g.Visible != 0) continue;
                double x1 = g.X1Real, y1 = g.Y1Real, x2 = g.X2Real, y2 = g.Y2Real;
                double dx = x2 - x1;
                double dy = y2 - y1;
                if (dx * dx + dy * dy < 1e-8) continue;
                if (!ClassifyPlanGridDir(g, dx, dy, out bool alongY, out bool alongX)) continue;

                double cx = 0.5 * (x1 + x2);
                double cy = 0.5 * (y1 + y2);
                if (alongY && needY)
                {
                    double score = ScoreFrontmost(face, true, cx, cy, eyeX, eyeY);
                    // A strict < keeps the lowest index on equal scores, so the choice is stable.
                    if (score < bestScoreY)
                    {
                        bestScoreY = score;
                        _faceClosestAlongY = i;
                    }
                }
                if (alongX && needX)
                {
                    double score = ScoreFrontmost(face, false, cx, cy, eyeX, eyeY);
                    if (score < bestScoreX)
                    {
                        bestScoreX = score;
                        _faceClosestAlongX = i;
                    }
                }
            }

            // Empty model or no parallel geometry: record the fallback.
            _faceFallbackAllAlongY = needY && _faceClosestAlongY == 0;
            _faceFallbackAllAlongX = needX && _faceClosestAlongX == 0;
        }

        // Lower score = preferred line for the given cube face. One family
        // is ranked by the distance to the camera (|eyeX - lineX| or
        // |eyeY - lineY|), the other by its plan coordinate.
        private static double ScoreFrontmost(
            Classes.View3D.View3DViewCube.Face face, bool alongY,
            double lineX, double lineY, float eyeX, float eyeY)
        {
            switch (face)
            {
                case Classes.View3D.View3DViewCube.Face.Front:
                    // Lower Y is preferred for the X-parallel family.
                    return alongY ? Math.Abs(eyeX - lineX) : lineY;
                case Classes.View3D.View3DViewCube.Face.Back:
                    // Negating Y makes the largest Y win on Back.
                    return alongY ? Math.Abs(eyeX - lineX) : -lineY;
                case Classes.View3D.View3DViewCube.Face.Left:
                    // Larger X is preferred for the Y-parallel family.
                    return alongY ? -lineX : Math.Abs(eyeY - lineY);
                case Classes.View3D.View3DViewCube.Face.Right:
                    return alongY ? lineX : Math.Abs(eyeY - lineY);
                case Classes.View3D.View3DViewCube.Face.Top:
                case Classes.View3D.View3DViewCube.Face.Bottom:
                default:
                    // Plan faces never reach here from the cache, because both roles are PlanAll
                    // and no closest search runs.
                    return alongY ? Math.Abs(eyeX - lineX) : Math.Abs(eyeY - lineY);
            }
        }

        /// <summary>
        /// Returns, for the selected cube face, which families of grid lines
        /// get labels. <paramref name="wantAlongY"/> covers lines parallel to
        /// the global Y axis, <paramref name="wantAlongX"/> lines parallel to
        /// the global X axis.
        /// </summary>
        public static void TryGetFaceLabelFamilies(Classes.View3D.View3DViewCube.Face face,
                                                    out bool wantAlongY,
                                                    out bool wantAlongX)
        {
            TryGetFaceAxisRoles(face, out var a, out var b);
            wantAlongY = a != FaceAxisRole.None;
            wantAlongX = b != FaceAxisRole.None;
        }

        /// <summary>
        /// Geometric axis-label roles. Top/Bottom use PlanAll. For a camera
        /// perpendicular to global Y the face AlongY (names Y) is
        /// PerpendicularAll while AlongX (names X) is ParallelClosest;
        /// Front/Back are exactly those. Left/Right swap those families.
        /// </summary>
        public static void TryGetFaceAxisRoles(Classes.View3D.View3DViewCube.Face face,
                                               out FaceAxisRole roleAlongY,
                                               out FaceAxisRole roleAlongX)
        {
            switch (face)
            {
                case Classes.View3D.View3DViewCube.Face.Top:
                case Classes.View3D.View3DViewCube.Face.Bottom:
                    roleAlongY = FaceAxisRole.PlanAll;
                    roleAlongX = FaceAxisRole.PlanAll;
                    break;
                case Classes.View3D.View3DViewCube.Face.Front:
                case Classes.View3D.View3DViewCube.Face.Back:
                    roleAlongY = FaceAxisRole.PerpendicularAll;
                    roleAlongX = FaceAxisRole.ParallelClosest;
                    break;
                case Classes.View3D.View3DViewCube.Face.Left:
                case Classes.View3D.View3DViewCube.Face.Right:
                    roleAlongY = FaceAxisRole.ParallelClosest;
                    roleAlongX = FaceAxisRole.PerpendicularAll;
                    break;
                default:
                    roleAlongY = FaceAxisRole.None;
                    roleAlongX = FaceAxisRole.None;
                    break;
            }
        }

        private static bool ClassifyPlanGridDir(StructuralGridLine g, double dx, double dy,
            out bool alongY, out bool alongX)
        {
            alongY = false;
            alongX = false;
            double adx = Math.Abs(dx), ady = Math.Abs(dy);
            // XOrY 1 forces the along-Y family and 2 the along-X family; otherwise a line counts
            // as along Y when its X run is at most 2% of its Y run. Example: dx = 0.1, dy = 10
            // gives 0.1 <= 0.2, so along Y.
            if (g.XOrY == 1 || (adx <= Math.Max(1e-6, ady * 0.02) && ady > 1e-6))
            {
                alongY = true;
                return true;
            }
            if (g.XOrY == 2 || (ady <= Math.Max(1e-6, adx * 0.02) && adx > 1e-6))
            {
                alongX = true;
                return true;
            }
            // Diagonal lines fit neither family and get no face label.
            return false;
        }

        /// <summary>True when (x,y) lies on any visible (Visible==0) structural
        /// grid line in plan.</summary>
        public static bool IsWorldXyOnVisibleGridLine(double x, double y, double tol = 0.02)
        {
            int all = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            for (int i = 1; i <= all; i++)
            {
                StructuralGridLine g;
                try { g = GridStoreAccess.EnsureGridLine(i); }
                catch { continue; }
                if (g == null || g.Visible != 0) continue;
                if (PointOnSegment2D(x, y, g.X1Real, g.Y1Real, g.X2Real, g.Y2Real, tol))
                    return true;
            }
            return false;
        }

        private static bool PointOnSegment2D(double px, double py, double x1, double y1, double x2, double y2, double tol)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double len2 = dx * dx + dy * dy;
            // A zero-length segment degrades to a box test of size tol around its start point.
            if (len2 < 1e-16) return Math.Abs(px - x1) <= tol && Math.Abs(py - y1) <= tol;
            double t = ((px - x1) * dx + (py - y1) * dy) / len2;
            // Projections outside the segment, beyond a 1e-6 slack, are rejected so points on the
            // extension do not match.
            if (t < -1e-6 || t > 1.0 + 1e-6) return false;
            // Clamping keeps the slack cases on the end point before the distance test.
            if (t < 0) t = 0; if (t > 1) t = 1;
            double qx = x1 + t * dx, qy = y1 + t * dy;
            double ex = px - qx, ey = py - qy;
            // Squared distance is compared with tol squared. Example: tol 0.02 accepts an offset
            // of 0.015 because 0.000225 <= 0.0004.
            return ex * ex + ey * ey <= tol * tol;
        }

        /// <summary>World Z of the bottom-most architectural level (min of levelValue[1..levels]).</summary>
        public static bool TryGetBottomPlaneZ(out float z)
        {
            z = 0.0f;
            ResolveStoryLevels(out int levels, out double[] levelValue);
            if (levels < 1) return false;
            // The minimum is taken instead of level 1 because levelValue need not be sorted.
            z = StoryElevation(levelValue, 1);
            for (int L = 2; L <= levels; L++)
            {
                float zz = StoryElevation(levelValue, L);
                if (zz < z) z = zz;
            }
            return true;
        }

        public static void Draw()
        {
            if (!ShowCoordinateAxes && !ShowAxesGrid)
                return;

            // Saves every state changed below so the rest of the scene is unaffected by Draw.
            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT
                          | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT | Gl.GL_POLYGON_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            // Grid and axes draw with no depth test or depth writes, so they overlay the model and
            // do not hide later geometry.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);

            if (ShouldDrawStructuralGridNow())
                DrawStructuralGrid();
            if (ShouldDrawGridAxisLeaders())
            {
                // Leaders alone are depth-tested, with LEQUAL, so the model hides them; Z writes
                // stay off.
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthFunc(Gl.GL_LEQUAL);
                DrawGridAxisLabelLeaders();
                Gl.glDisable(Gl.GL_DEPTH_TEST);
            }
            if (ShowCoordinateAxes)
                DrawCoordinateAxes();

            Gl.glPopAttrib();
        }

        private static void V(float amsX, float amsY, float amsZ)
        {
            // Model X/Y/Z maps to GL (x, z, -y): model Z is GL up and model Y runs into the
            // screen, so every draw call passes model coordinates through here.
            Gl.glVertex3f(amsX, amsZ, -amsY);
        }

        private static void DrawCoordinateAxes()
        {
            // The shaft stops where the arrow cone starts: 1.0 - 0.14 = 0.86. The clamp to 0.5
            // matters only if these constants change.
            float origin = GlAxesAndGrid.AxisMeters - GlAxesAndGrid.ArrowLen;
            if (origin < 0.5f) origin = 0.5f;

            // Per-vertex color. Thin dark casing behind the colored axes so they
            // read against the model; origin = small light-gray bead.
            Gl.glLineWidth(4.5f);
            Gl.glColor4f(0.08f, 0.08f, 0.10f, 0.55f);
            Gl.glBegin(Gl.GL_LINES);
            V(0f, 0f, 0f); V(origin, 0f, 0f);
            V(0f, 0f, 0f); V(0f, origin, 0f);
            V(0f, 0f, 0f); V(0f, 0f, origin);
            Gl.glEnd();

            Gl.glLineWidth(2.2f);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glColor3f(0.9f, 0.18f, 0.14f); V(0f, 0f, 0f); V(origin, 0f, 0f);
            Gl.glColor3f(0.16f, 0.7f, 0.28f); V(0f, 0f, 0f); V(0f, origin, 0f);
            Gl.glColor3f(0.18f, 0.40f, 0.92f); V(0f, 0f, 0f); V(0f, 0f, origin);
            Gl.glEnd();
            Gl.glLineWidth(1.0f);

            DrawOriginBead(0.028f);
            DrawArrowHead(1f, 0f, 0f, 0.9f, 0.18f, 0.14f);
            DrawArrowHead(0f, 1f, 0f, 0.16f, 0.7f, 0.28f);
            DrawArrowHead(0f, 0f, 1f, 0.18f, 0.4f, 0.92f);
        }

        private static void DrawArrowHead(float dx, float dy, float dz, float r, float g, float b)
        {
            float tipX = dx * GlAxesAndGrid.AxisMeters, tipY = dy * GlAxesAndGrid.AxisMeters, tipZ = dz * GlAxesAndGrid.AxisMeters;
            float baseX = dx * (GlAxesAndGrid.AxisMeters - GlAxesAndGrid.ArrowLen);
            float baseY = dy * (GlAxesAndGrid.AxisMeters - GlAxesAndGrid.ArrowLen);
            float baseZ = dz * (GlAxesAndGrid.AxisMeters - GlAxesAndGrid.ArrowLen);

            float ux, uy, uz;
            // Builds a vector perpendicular to the axis for the cone base circle. The Z axis uses
            // the second form because the first would be zero for (0,0,1).
            if (Math.Abs(dz) < 0.9f) { ux = dy; uy = -dx; uz = 0f; }
            else { ux = 0f; uy = dz; uz = -dy; }
            GlAxesAndGrid.Normalize(ref ux, ref uy, ref uz);

            // v = d × u completes the base frame, so (u, v) span the circle plane.
            float vx = dy * uz - dz * uy;
            float vy = dz * ux - dx * uz;
            float vz = dx * uy - dy * ux;
            GlAxesAndGrid.Normalize(ref vx, ref vy, ref vz);

            Gl.glColor3f(r, g, b);
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            V(tipX, tipY, tipZ);
            for (int i = 0; i <= ArrowSlices; i++)
            {
                double a = 2.0 * Math.PI * i / ArrowSlices;
                float ca = (float)Math.Cos(a), sa = (float)Math.Sin(a);
                float px = baseX + GlAxesAndGrid.ArrowRadius * (ca * ux + sa * vx);
                float py = baseY + GlAxesAndGrid.ArrowRadius * (ca * uy + sa * vy);
                float pz = baseZ + GlAxesAndGrid.ArrowRadius * (ca * uz + sa * vz);
                V(px, py, pz);
            }
            Gl.glEnd();

            // The base cap walks the ring in reverse order so its winding faces away from the cone
            // sides.
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            V(baseX, baseY, baseZ);
            for (int i = ArrowSlices; i >= 0; i--)
            {
                double a = 2.0 * Math.PI * i / ArrowSlices;
                float ca = (float)Math.Cos(a), sa = (float)Math.Sin(a);
                float px = baseX + GlAxesAndGrid.ArrowRadius * (ca * ux + sa * vx);
                float py = baseY + GlAxesAndGrid.ArrowRadius * (ca * uy + sa * vy);
                float pz = baseZ + GlAxesAndGrid.ArrowRadius * (ca * uz + sa * vz);
                V(px, py, pz);
            }
            Gl.glEnd();
        }

        /// <summary>Light-gray origin bead (3D) drawn over the axis bundle so it always reads up close.</summary>
        private static void DrawOriginBead(float radius)
        {
            Gl.glColor3f(0.85f, 0.85f, 0.88f);
            int slices = 8;
            for (int i = 0; i < slices; i++)
            {
                // Latitude bands run from -90° to +90° in 8 steps; longitude reuses ArrowSlices
                // (12).
                double theta1 = -Math.PI * 0.5 + (Math.PI * i / slices);
                double theta2 = -Math.PI * 0.5 + (Math.PI * (i + 1) / slices);
                float s1 = (float)Math.Sin(theta1), s2 = (float)Math.Sin(theta2);
                float c1 = (float)Math.Cos(theta1), c2 = (float)Math.Cos(theta2);
                Gl.glBegin(Gl.GL_QUAD_STRIP);
                for (int i0 = 0; i0 <= ArrowSlices; i0++)
                {
                    double phi = 2.0 * Math.PI * i0 / ArrowSlices;
                    float cp = (float)Math.Cos(phi), sp = (float)Math.Sin(phi);
                    V(radius * c1 * cp, radius * c1 * sp, radius * s1);
                    V(radius * c2 * cp, radius * c2 * sp, radius * s2);
                }
                Gl.glEnd();
            }
        }

        private static void Normalize(ref float x, ref float y, ref float z)
        {
            float n = (float)Math.Sqrt(x * x + y * y + z * z);
            // A zero-length vector becomes +X instead of dividing by zero.
            if (n < 1e-8f) { x = 1f; y = 0f; z = 0f; return; }
            x /= n; y /= n; z /= n;
        }

        // ---------- Structural grid ----------

        private static void DrawStructuralGrid()
        {
            ResolveStoryLevels(out int levels, out double[] levelValue);

            int all = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            if (all < 1) return;

            Gl.glLineWidth(1.25f);
            Gl.glColor4f(0.5f, 0.5f, 0.54f, 0.85f);
            Gl.glBegin(Gl.GL_LINES);
            DrawUserStructuralGridLines(levels, levelValue, all);
            Gl.glEnd();
        }

        private static void ResolveStoryLevels(out int levels, out double[] levelValue)
        {
            levels = DROWcls.AllLevels;
            levelValue = DROWcls.levelValue;
            // With no levels there is one level at Z 0: levelValue gets length 2 because index 0
            // is unused and level 1 reads 0.
            if (levels < 1 || levelValue == null)
            {
                levels = 1;
                levelValue = new double[2];
            }
        }

        private static float StoryElevation(double[] levelValue, int levelIndex)
        {
            // An out-of-range level reads as Z 0 instead of throwing.
            if (levelValue != null && levelIndex >= 0 && levelIndex < levelValue.Length)
                return (float)levelValue[levelIndex];
            return 0f;
        }

        private static int DrawUserStructuralGridLines(int levels, double[] levelValue, int all)
        {
            int gridLineSegments = 0;

            // Each visible grid line is repeated on every story level, filtered by the section
            // plane.
            for (int L = 1; L <= levels; L++)
            {
                float baseZ = StoryElevation(levelValue, L);
                for (int i = 1; i <= all; i++)
                {
                    StructuralGridLine g;
                    try { g = GridStoreAccess.EnsureGridLine(i); }
                    catch { continue; }
                    if (g == null) continue;
                    if (g.Visible != 0) continue;
                    double dx = g.X2Real - g.X1Real;
                    double dy = g.Y2Real - g.Y1Real;
                    if (dx * dx + dy * dy < 1e-8) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneSegmentFilter(
                            g.X1Real, g.Y1Real, baseZ, g.X2Real, g.Y2Real, baseZ))
                        continue;
                    V((float)g.X1Real, (float)g.Y1Real, baseZ);
                    V((float)g.X2Real, (float)g.Y2Real, baseZ);
                    gridLineSegments++;
                }
            }

            // Vertical lines through grid points need two levels; there is one segment per pair of
            // adjacent levels.
            if (levels >= 2)
            {
                int vertical = GridPoint.Number2d;
                for (int i = 1; i <= vertical; i++)
                {
                    StructuralGridPoint p;
                    try { p = GridStoreAccess.EnsureGridPoint(i); }
                    catch { continue; }
                    if (p == null) continue;
                    float x = (float)p.XReal;
                    float y = (float)p.YReal;
                    for (int L = 1; L < levels; L++)
                    {
                        float z1 = StoryElevation(levelValue, L);
                        float z2 = StoryElevation(levelValue, L + 1);
                        if (!GlExplorerSectionNav.PassesElevationPlaneSegmentFilter(
                                x, y, z1, x, y, z2))
                            continue;
                        V(x, y, z1);
                        V(x, y, z2);
                    }
                }
            }

            // The segment count covers only the horizontal lines, not the verticals.
            return gridLineSegments;
        }

        private static void DrawGridAxisLabelLeaders()
        {
            int all = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            if (all < 1) return;

            if (!TryGetAxisLabelPlaneZ(out float z))
                z = 0.0f;

            float off = GlAxesAndGrid.GridAxisLabelOffsetMeters;
            // The offset is clamped to at least 0.5 m so leaders never collapse; here it is 3.0 m.
            if (off < 0.5f) off = 0.5f;

            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            // Pattern 0x00FF with factor 1 gives dashes of 8 pixels on and 8 off.
            Gl.glLineStipple(1, 0x00FF);
            Gl.glLineWidth(1.1f);
            Gl.glColor4f(0.48f, 0.48f, 0.52f, 0.9f);
            Gl.glBegin(Gl.GL_LINES);

            for (int i = 1; i <= all; i++)
            {
                StructuralGridLine g;
                try { g = GridStoreAccess.EnsureGridLine(i); }
                catch { continue; }
                if (g == null || g.Visible != 0) continue;
                if (!IsGridLineInAxisLabelSet(g, i)) continue;

                double x1 = g.X1Real;
                double y1 = g.Y1Real;
                double x2 = g.X2Real;
                double y2 = g.Y2Real;
                // Without a cube-face selection the leaders use the same
                // section filter as the plan grid; any selection shows every
                // line of its label set.
                if (!ActiveCubeFaceLabels.HasValue
                    && !GlExplorerSectionNav.PassesElevationPlaneSegmentFilter(
                        x1, y1, z, x2, y2, z))
                    continue;
                if (!TryGetGridAxisLeaderSegments(
                        g, i, z, off,
                        out double l1x, out double l1y, out double l1z,
                        out double l2x, out double l2y, out double l2z,
                        out double l3x, out double l3y, out double l3z,
                        out double l4x, out double l4y, out double l4z,
                        out int segCount))
                    continue;

                if (segCount >= 1)
                {
                    V((float)l1x, (float)l1y, (float)l1z);
                    V((float)l2x, (float)l2y, (float)l2z);
                }
                if (segCount >= 2)
                {
                    V((float)l3x, (float)l3y, (float)l3z);
                    V((float)l4x, (float)l4y, (float)l4z);
                }
            }

            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glLineWidth(1.0f);
        }

        /// <summary>True for single-name labels below the level: lines crossing
        /// the clicked elevation line, or otherwise lines whose face role is
        /// PerpendicularAll.</summary>
        public static bool IsElevStyleFaceAxisLabel(StructuralGridLine g, int storeIndex)
        {
            if (!ActiveCubeFaceLabels.HasValue || g == null) return false;
            if (_explorerElevGridIndex > 0)
            {
                return TryGetExplorerElevationCrossing(g, storeIndex, out _, out _);
            }
            var face = ActiveCubeFaceLabels.Value;
            TryGetFaceAxisRoles(face, out var roleY, out var roleX);
            double dx = g.X2Real - g.X1Real;
            double dy = g.Y2Real - g.Y1Real;
            if (!ClassifyPlanGridDir(g, dx, dy, out bool alongY, out bool alongX))
                return false;
            // "Elev" style matches the perpendicular-to-view axis role.
            if (alongY && roleY == FaceAxisRole.PerpendicularAll) return true;
            if (alongX && roleX == FaceAxisRole.PerpendicularAll) return true;
            return false;
        }

        /// <summary>
        /// Label anchors for a grid line: elevation-style labels get one anchor
        /// (<paramref name="count"/> == 1) below the level at the crossing or the
        /// near-face endpoint; other lines get one anchor beyond each end.
        /// </summary>
        public static bool TryGetGridAxisLabelAnchors(
            StructuralGridLine g, int storeIndex, float bottomZ, float off,
            out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2, out int count)
        {
            x2 = y2 = z2 = x1 = y1 = z1 = 0;
            count = 0;
            if (g == null) return false;
            if (off < 0.5f) off = 0.5f;
            double l1x = g.X1Real, l1y = g.Y1Real;
            double l2x = g.X2Real, l2y = g.Y2Real;
            double dx = l2x - l1x, dy = l2y - l1y;
            double len2 = dx * dx + dy * dy;
            if (len2 < 1e-8) return false;

            // Elevation-style lines get one anchor, off metres below the level, at the crossing
            // with the clicked line or else at the near-face end.
            if (ActiveCubeFaceLabels.HasValue && IsElevStyleFaceAxisLabel(g, storeIndex))
            {
                var face = ActiveCubeFaceLabels.Value;
                if (!TryGetExplorerElevationCrossing(g, storeIndex, out double ax, out double ay))
                    PickNearFaceEndpoint(face, l1x, l1y, l2x, l2y, out ax, out ay);
                x1 = ax; y1 = ay; z1 = bottomZ - off;
                count = 1;
                return true;
            }

            double len = Math.Sqrt(len2);
            double ux = dx / len, uy = dy / len;
            // Other lines get anchors pushed off metres past each end along the line. Example: a
            // line from (0,0) to (10,0) with off 3 gives (-3,0) and (13,0).
            x1 = l1x - ux * off; y1 = l1y - uy * off; z1 = bottomZ;
            x2 = l2x + ux * off; y2 = l2y + uy * off; z2 = bottomZ;
            count = 2;
            return true;
        }

        /// <summary>Emits 1 or 2 leaders. An elevation-style label gets one
        /// vertical leader down from the level; other lines get one leader
        /// extending beyond each end.</summary>
        public static bool TryGetGridAxisLeaderSegments(
            StructuralGridLine g, int storeIndex, float bottomZ, float off,
            out double a1x, out double a1y, out double a1z,
            out double b1x, out double b1y, out double b1z,
            out double a2x, out double a2y, out double a2z,
            out double b2x, out double b2y, out double b2z,
            out int segCount)
        {
            a1x = a1y = a1z = b1x = b1y = b1z = 0;
            a2x = a2y = a2z = b2x = b2y = b2z = 0;
            segCount = 0;
            if (g == null) return false;
            if (off < 0.5f) off = 0.5f;
            double l1x = g.X1Real, l1y = g.Y1Real;
            double l2x = g.X2Real, l2y = g.Y2Real;
            double dx = l2x - l1x, dy = l2y - l1y;
            double len2 = dx * dx + dy * dy;
            if (len2 < 1e-8) return false;

            if (ActiveCubeFaceLabels.HasValue && IsElevStyleFaceAxisLabel(g, storeIndex))
            {
                var face = ActiveCubeFaceLabels.Value;
                // Lines that do not cross the clicked line, including all lines outside elevation
                // mode, use the end point facing the camera.
                if (!TryGetExplorerElevationCrossing(g, storeIndex, out double ax, out double ay))
                    PickNearFaceEndpoint(face, l1x, l1y, l2x, l2y, out ax, out ay);
                a1x = ax; a1y = ay; a1z = bottomZ;
                // A single vertical leader runs from the level down to the label anchor.
                b1x = ax; b1y = ay; b1z = bottomZ - off;
                segCount = 1;
                return true;
            }

            double len = Math.Sqrt(len2);
            double ux = dx / len, uy = dy / len;
            // The two leaders run in plan from each end outward by off, at the level Z, and match
            // the anchors above.
            a1x = l1x; a1y = l1y; a1z = bottomZ;
            b1x = l1x - ux * off; b1y = l1y - uy * off; b1z = bottomZ;
            a2x = l2x; a2y = l2y; a2z = bottomZ;
            b2x = l2x + ux * off; b2y = l2y + uy * off; b2z = bottomZ;
            segCount = 2;
            return true;
        }

        private static void PickNearFaceEndpoint(
            Classes.View3D.View3DViewCube.Face face,
            double x1, double y1, double x2, double y2,
            out double ax, out double ay)
        {
            // Front picks the lower-Y end, Back the larger-Y end.
            // Left picks the larger-X end, Right the lower-X end.
            switch (face)
            {
                case Classes.View3D.View3DViewCube.Face.Front:
                    if (y1 <= y2) { ax = x1; ay = y1; }
                    else { ax = x2; ay = y2; }
                    break;
                case Classes.View3D.View3DViewCube.Face.Back:
                    if (y1 >= y2) { ax = x1; ay = y1; }
                    else { ax = x2; ay = y2; }
                    break;
                case Classes.View3D.View3DViewCube.Face.Left:
                    if (x1 >= x2) { ax = x1; ay = y1; }
                    else { ax = x2; ay = y2; }
                    break;
                case Classes.View3D.View3DViewCube.Face.Right:
                    if (x1 <= x2) { ax = x1; ay = y1; }
                    else { ax = x2; ay = y2; }
                    break;
                default:
                    // Faces without a side, such as Top, Bottom or Iso, use the midpoint.
                    ax = 0.5 * (x1 + x2);
                    ay = 0.5 * (y1 + y2);
                    break;
            }
        }

        /// <summary>Camera position in model X/Y, including the orbit center when the eye is relative to it.</summary>
        public static void GetAmsEyeXy(out float amsX, out float amsY)
        {
            float exm = Camara.eyex;
            float eyez = Camara.eyez;
            // The orbit center is added only when the eye is stored relative to it; adding it to
            // an absolute eye would shift the camera by the orbit center twice.
            if (Camara.HasOrbitCenter && Camara.EyeIsRelativeToOrbit)
            {
                exm += Camara.OrbitCenterX;
                eyez += Camara.OrbitCenterZ;
            }
            amsX = exm;
            // Inverse of the V() mapping: GL z is negated model Y, so model Y = -eyez.
            amsY = -eyez;
        }
    }
}
