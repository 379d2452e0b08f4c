/*
 * Runs the interactive roof-footprint drawing tool in the OpenGL 3D view. Mouse movement resolves
 * a hover point, clicks add vertices or close the outline, and per-frame calls draw the live
 * preview and the snap markers. TryUpdateHover ranks its candidates in order: a wall-edge snap,
 * then an object snap or free pick under a temporary plane filter, then the wall-base guide plane.
 * It stores the winner in static hover fields, which drawing, the length overlay and click
 * handling all read. Committed vertices live in the 1-based Myglobals
 * PointXTemp/PointYTemp/PointZTemp arrays, PointNumbersTemp is the last used index, and drowclick
 * == 1 marks a draw in progress. Model coordinates are Z-up and are mapped into GL space as (x, z,
 * -y) before they are emitted.
 */
using System;
using MIBEZO.Classes;
using static MIBEZO.Classes.RoofFootprintSolver;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;
using MIBEZO.Classes.ViewHosting;
using Tao.OpenGl;

namespace MIBEZO
{
    internal static class GlRoofDraw
    {
        /// <summary>
        /// Legacy snap name of the current hover. When it is empty, TryGetSnapOverlay reports no
        /// overlay. ClearHoverPreview resets it to empty.
        /// </summary>
        private static string _snapType = string.Empty;
        /// <summary>
        /// Colour of the committed outline polyline. EdgeB is also reused as the red channel of
        /// committed roof edges in DrawSolidFromElement.
        /// </summary>
        private const float EdgeR = 0.45f;
        private const float EdgeG = 0.35f;
        private const float EdgeB = 0.20f;
        /// <summary>
        /// Set once a hover point has been resolved. It gates the preview drawing, the length
        /// overlay, the snap overlay and the click fallback, and ClearHoverPreview clears it.
        /// </summary>
        private static bool _hasHover;
        /// <summary>
        /// True when the hover came from a snap whose legacy name is neither empty nor "WorkPlane".
        /// GlSnapMarkers.Draw receives it as its last argument.
        /// </summary>
        private static bool _geomSnap;
        /// <summary>
        /// Hover point in model coordinates (Z up). TryUpdateHover and the click fallback write it,
        /// and ApplyConstraintFromLengthCell re-reads it from the main form after a constraint.
        /// </summary>
        private static double _hoverX;
        private static double _hoverY;
        private static double _hoverZ;
        /// <summary>
        /// Entity index reported by the object snap. Hovers derived from walls set it to 0.
        /// </summary>
        private static int _snapEntity;
        /// <summary>
        /// Client-space position of the snap marker. For wall-derived hovers it is updated only
        /// when the projection succeeds, so a failed projection leaves the previous value in place.
        /// </summary>
        private static float _snapScreenX;
        private static float _snapScreenY;

        public static bool IsDrawMode
        {
            get
            {
                // An active analysis diagram overrides the form, so the tool counts as inactive
                // even while the form reports the roof tool as active.
                if (GlAnalysisDiagram.IsActive)
                    return false;
                MainForm mf = MainForm.TryGetMainForm();
                return mf != null && !mf.IsDisposed && mf.IsGlRoofDrawActive();
            }
        }

        public static bool HasHover
        {
            get { return IsDrawMode && _hasHover; }
        }

        /// <summary>Length cell overlay is shown for horizontal survey edges (global 3D).</summary>
        public static bool IsLengthOverlayActive()
        {
            // The overlay requires the rendered 3D view, a draw in progress with at least one
            // committed vertex, and a resolved hover point.
            if (!IsDrawMode)
                return false;
            if (!IsOpenGlDocumentActive())
                return false;
            if (Myglobals.drowclick != 1 ||
                Myglobals.PointNumbersTemp < 1 ||
                !_hasHover)
                return false;

            double hx1;
            double hy1;
            double hz1;
            double hx2;
            double hy2;
            double hz2;
            if (!TryGetLiveEdge(out hx1, out hy1, out hz1, out hx2, out hy2, out hz2))
                return false;

            // The edge counts as horizontal when its ends differ in Z by at most 0.02. For
            // example, z1 = 3.000 and z2 = 3.015 differ by 0.015 and show the overlay, while 3.000
            // and 3.030 hide it.
            return System.Math.Abs(hz1 - hz2) <= 0.02;
        }

        private static bool IsOpenGlDocumentActive()
        {
            try
            {
                // The shared manager's active session takes precedence. Only when there is none
                // does the check fall back to the last activated viewport, and any exception
                // counts as not active.
                ViewSession session = ViewSessionManager.Shared.ActiveSession;
                if (session != null)
                    return session.Kind == ViewKind.View3DRendered;

                ViewportControl host = DocumentViewService.LastActivated;
                return host != null && host.Session != null &&
                       host.Session.Kind == ViewKind.View3DRendered;
            }
            catch
            {
                return false;
            }
        }

        public static bool TryGetLiveEdge(
            out double x1,
            out double y1,
            out double z1,
            out double x2,
            out double y2,
            out double z2)
        {
            // The outputs are zeroed first so that callers get defined values when the method
            // returns false.
            x1 = y1 = z1 = x2 = y2 = z2 = 0.0;
            if (!IsDrawMode || Myglobals.drowclick != 1 || !_hasHover)
                return false;

            // The live edge runs from the last committed vertex to the hover point. With three
            // vertices committed, it starts at index 3 of the 1-based arrays.
            int last = Myglobals.PointNumbersTemp;
            if (last < 1)
                return false;

            x1 = Myglobals.PointXTemp[last];
            y1 = Myglobals.PointYTemp[last];
            z1 = Myglobals.PointZTemp[last];
            x2 = _hoverX;
            y2 = _hoverY;
            z2 = _hoverZ;
            return true;
        }

        public static void DrawLengthOverlay(int vw, int vh)
        {
            // Viewports narrower or shorter than 2 pixels are skipped before any projection work
            // is done.
            if (vw < 2 || vh < 2 || !IsLengthOverlayActive())
                return;
            double hx1;
            double hy1;
            double hz1;
            double hx2;
            double hy2;
            double hz2;
            // The edge is fetched afresh on each call rather than cached, so it always reflects
            // the current hover point.
            if (!TryGetLiveEdge(out hx1, out hy1, out hz1, out hx2, out hy2, out hz2))
                return;

            GlFrameDrawAngleOverlay.DrawHorizontalSegmentWorldOverlay(
                hx1, hy1, hz1, hx2, hy2, hz2, vw, vh);
        }

        public static bool TryGetLengthInputLayout(
            int vw,
            int vh,
            int boxW,
            int boxH,
            out int left,
            out int top,
            out double length)
        {
            // The outputs are zeroed so that a false result still leaves them defined.
            left = top = 0;
            length = 0.0;
            if (!IsLengthOverlayActive())
                return false;

            double hx1;
            double hy1;
            double hz1;
            double hx2;
            double hy2;
            double hz2;
            if (!TryGetLiveEdge(out hx1, out hy1, out hz1, out hx2, out hy2, out hz2))
                return false;

            // This method and DrawLengthOverlay pass the same world edge to
            // GlFrameDrawAngleOverlay, so the input box layout and the drawn overlay refer to the
            // same segment. The helper supplies the length.
            return GlFrameDrawAngleOverlay.TryGetHorizontalSegmentLengthLayout(
                hx1, hy1, hz1, hx2, hy2, hz2, vw, vh, boxW, boxH,
                out left, out top, out length);
        }

        public static void ApplyConstraintFromLengthCell()
        {
            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null || mf.IsDisposed)
                return;
            if (!IsLengthOverlayActive())
                return;

            // The form applies its length/angle constraint first. The hover is then read back from
            // the form, so the stored hover equals the constrained point. Every successful
            // TryUpdateHover branch ends with this call.
            mf.ApplyDrawLengthAngleConstraintGl();

            mf.GlRoofDrawGetHover(out _hoverX, out _hoverY, out _hoverZ);
            _hasHover = true;
        }

        public static bool TryGetSnapOverlay(
            out string legacyType,
            out int entityIndex,
            out float screenX,
            out float screenY)
        {
            // The outputs are filled from the stored state even when the result is false, so
            // callers must check the return value before using them.
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        public static void ClearHoverPreview()
        {
            // Resets every hover and snap field and the polar/ortho guide. Committed vertices and
            // the wall guides are left untouched.
            _hasHover = false;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0f;
            GlFrameOsnap.ClearPolarOrthoAssist();
        }

        public static void CancelDraw()
        {
            ClearHoverPreview();
            // The footprint guides are ended before the form reset, so no guide survives a
            // cancelled draw.
            GlArchWallBaseGrip.EndRoofFootprintGuides();
            MainForm mf = MainForm.TryGetMainForm();
            if (mf != null && !mf.IsDisposed)
            {
                // With a live form, the reset and the switch to the select tool go through the
                // form. Without one, the shared globals are zeroed directly so that no draw state
                // remains.
                mf.GlRoofDrawReset();
                mf.ActivateSelectTool();
            }
            else
            {
                Myglobals.drowclick = 0;
                Myglobals.PointNumbersTemp = 0;
                Myglobals.DrawRoofActive = 0;
                Myglobals.LineMove3dVisible = 0;
            }
        }

        public static bool TryCancelDrawOnEscape()
        {
            // Returns false outside draw mode, so Escape stays available to other handlers.
            if (!IsDrawMode)
                return false;
            CancelDraw();
            return true;
        }

        /// <summary>Locked plane after first roof vertex, else the reference story level.</summary>
        private static bool TryResolveDrawPlaneZ(out double planeZ)
        {
            planeZ = 0.0;
            // Once drawing has started, the plane is locked to the first vertex's Z (index 1), so
            // every later vertex lands at that height. The length check guards the array access.
            if (Myglobals.drowclick == 1 &&
                Myglobals.PointNumbersTemp >= 1 &&
                Myglobals.PointZTemp != null &&
                Myglobals.PointNumbersTemp < Myglobals.PointZTemp.Length)
            {
                planeZ = Myglobals.PointZTemp[1];
                return true;
            }

            try
            {
                // A reference story above 0 wins; otherwise the selected story is used. For
                // example, levelValue[2] = 6.0 with an offset of 0.5 gives a plane Z of 6.5.
                // Exceptions fall through to the next source.
                int story = Myglobals.RoofDrawReferenceStory > 0
                    ? Myglobals.RoofDrawReferenceStory
                    : Myglobals.SelectedStory;
                if (DROWcls.levelValue != null && story >= 0 && story < DROWcls.levelValue.Length)
                {
                    planeZ = DROWcls.levelValue[story] + Myglobals.RoofDrawLevelOffset;
                    return true;
                }
            }
            catch
            {
            }

            try
            {
                // Last resort: the story level comes from the analysis bridge. If that throws, the
                // method returns false, and callers then use 0.0.
                planeZ = StructuralModelAnalysisBridge.GetStoryLevel(Myglobals.SelectedStory);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void EnsureWallPlaneGuides()
        {
            double draftZ;
            if (!TryResolveDrawPlaneZ(out draftZ))
                return;

            // With no guides active, roof footprint guides are started. With roof footprint guides
            // already active, only their Z is refreshed. With other draw-plane guides active,
            // BeginDrawPlaneGuides is called instead.
            if (!GlArchWallBaseGrip.IsDrawPlaneGuidesActive)
                GlArchWallBaseGrip.BeginRoofFootprintGuides(draftZ);
            else if (GlArchWallBaseGrip.IsRoofFootprintGuidesActive)
                GlArchWallBaseGrip.RefreshDrawPlaneGuides(draftZ);
            else
                GlArchWallBaseGrip.BeginDrawPlaneGuides(draftZ);
        }

        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
            {
                // Outside draw mode, the hover is cleared. The roof guides are ended only when the
                // wall draw tool is not also using them. The return value reports whether anything
                // had been visible.
                bool hadPreview = _hasHover ||
                                  GlArchWallBaseGrip.IsDrawPlaneGuidesActive;
                ClearHoverPreview();
                if (!GlArchWallDraw.IsDrawMode)
                    GlArchWallBaseGrip.EndRoofFootprintGuides();
                return hadPreview;
            }

            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null)
                return false;

            // The guides are prepared before snapping, so TryUpdateDrawPlaneSnap works against
            // guides placed at the current plane Z.
            EnsureWallPlaneGuides();

            double planeZ;
            if (!TryResolveDrawPlaneZ(out planeZ))
                planeZ = 0.0;

            double wallOutX;
            double wallOutY;
            double wallOutZ;
            bool wallHit;
            // onWallBaseGuides means the guide plane produced a point, and wallHit means a wall
            // edge lies under the cursor. The branches below use both.
            bool onWallBaseGuides = GlArchWallBaseGrip.TryUpdateDrawPlaneSnap(
                mouseX, mouseY, viewW, viewH, planeZ,
                out wallOutX, out wallOutY, out wallOutZ, out wallHit);

            // hasAnchor depends on drowclick alone. The anchor coordinates are read only when a
            // committed vertex exists; otherwise they stay at the origin.
            bool hasAnchor = Myglobals.drowclick == 1;
            double anchorX = 0.0;
            double anchorY = 0.0;
            double anchorZ = 0.0;
            if (Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp > 0)
            {
                int ai = Myglobals.PointNumbersTemp;
                anchorX = Myglobals.PointXTemp[ai];
                anchorY = Myglobals.PointYTemp[ai];
                anchorZ = Myglobals.PointZTemp[ai];
            }

            GlFrameOsnap.Result snapResult = new GlFrameOsnap.Result();
            // The plane filter is chosen in priority order. An elevation cut plane comes first.
            // While drawing, a horizontal plane at planeZ is used. Otherwise the roof draw plane
            // or the elevation work plane applies. Each filter uses a 0.02 tolerance.
            GlFrameOsnap.ClearPlaneFilter();
            double elevPx;
            double elevPy;
            double elevPz;
            double elevNx;
            double elevNy;
            double elevNz;
            if (GlExplorerSectionNav.TryGetElevationCutPlaneDefinition(
                    out elevPx, out elevPy, out elevPz,
                    out elevNx, out elevNy, out elevNz))
            {
                GlFrameOsnap.SetPlaneFilter(
                    elevPx, elevPy, elevPz, elevNx, elevNy, elevNz, 0.02);
            }
            else if (Myglobals.drowclick == 1)
            {
                GlFrameOsnap.SetPlaneFilter(0.0, 0.0, planeZ, 0.0, 0.0, 1.0, 0.02);
            }
            else
            {
                double rPx;
                double rPy;
                double rPz;
                double rNx;
                double rNy;
                double rNz;
                if (TryGetRoofDrawPlane(
                        out rPx, out rPy, out rPz,
                        out rNx, out rNy, out rNz))
                {
                    GlFrameOsnap.SetPlaneFilter(rPx, rPy, rPz, rNx, rNy, rNz, 0.02);
                }
                else
                {
                    GlFrameOsnap.TryApplyElevationDrawWorkPlane();
                }
            }

            bool snapHit;
            try
            {
                // The object snap is tried first with the anchor, then a free pick. The filter is
                // cleared in finally, so it never stays applied after this call, even if snapping
                // throws.
                snapHit = GlFrameOsnap.TryResolve(
                    mouseX, mouseY, viewW, viewH,
                    anchorX, anchorY, anchorZ, hasAnchor, out snapResult);
                if (!snapHit)
                    snapHit = GlFrameOsnap.TryFreePick(
                        mouseX, mouseY, viewW, viewH, out snapResult);
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            // A wall edge snap outranks the object snap: when the cursor is on a wall edge, that
            // edge point wins even if the object snap also hit. The polar/ortho assist is then
            // cleared because the point is exact.
            if (onWallBaseGuides && wallHit)
            {
                double edgeX;
                double edgeY;
                double edgeZ;
                int wallKind;
                if (GlArchWallBaseGrip.TryGetActiveWallEdgeSnap(
                        out edgeX, out edgeY, out edgeZ, out wallKind))
                {
                    GlFrameOsnap.ClearPolarOrthoAssist();
                    // While drawing, Z is forced onto the locked plane, so an edge found at
                    // another height still lands in the footprint plane.
                    if (Myglobals.drowclick == 1)
                        edgeZ = planeZ;
                    string wallLegacy = LegacyFromWallSnapKind(wallKind);
                    // A change is detected by a per-axis tolerance of 1e-6 plus a snap-name
                    // comparison. The result is the method's return value.
                    bool wallChanged = !_hasHover || !_geomSnap ||
                                       System.Math.Abs(_hoverX - edgeX) > 1e-6 ||
                                       System.Math.Abs(_hoverY - edgeY) > 1e-6 ||
                                       System.Math.Abs(_hoverZ - edgeZ) > 1e-6 ||
                                       _snapType != wallLegacy;

                    _hasHover = true;
                    _geomSnap = true;
                    _hoverX = edgeX;
                    _hoverY = edgeY;
                    _hoverZ = edgeZ;
                    _snapType = wallLegacy;
                    _snapEntity = 0;

                    float wallSx;
                    float wallSy;
                    // The marker position is updated only when the edge point projects into the
                    // client area.
                    if (GlPick.TryProjectDraderexToClient(
                            edgeX, edgeY, edgeZ, out wallSx, out wallSy))
                    {
                        _snapScreenX = wallSx;
                        _snapScreenY = wallSy;
                    }

                    mf.GlRoofDrawSetHover(_hoverX, _hoverY, _hoverZ);
                    ApplyConstraintFromLengthCell();
                    return wallChanged;
                }
            }

            if (snapHit)
            {
                // The polar/ortho assist may only adjust free picks relative to the last vertex.
                // Geometric snaps keep their exact point and clear any guide.
                if (hasAnchor && AllowsPolarOrthoAssist(snapResult.LegacyType))
                    GlFrameOsnap.TryApplyPolarOrthoAssist(
                        anchorX, anchorY, anchorZ, ref snapResult);
                else
                    GlFrameOsnap.ClearPolarOrthoAssist();

                double outX = snapResult.X;
                double outY = snapResult.Y;
                double outZ = snapResult.Z;
                // Z is flattened onto the locked plane while drawing, whatever height the snap
                // reported.
                if (Myglobals.drowclick == 1)
                    outZ = planeZ;
                bool isGeom = IsGeomSnap(snapResult.LegacyType);
                string outSnapType = snapResult.LegacyType ?? string.Empty;
                // The entity index also counts as a change, so moving between two entities at the
                // same point still reports a change.
                bool changed = !_hasHover ||
                               _geomSnap != isGeom ||
                               System.Math.Abs(_hoverX - outX) > 1e-6 ||
                               System.Math.Abs(_hoverY - outY) > 1e-6 ||
                               System.Math.Abs(_hoverZ - outZ) > 1e-6 ||
                               _snapType != outSnapType ||
                               _snapEntity != snapResult.EntityIndex;

                _hasHover = true;
                _geomSnap = isGeom;
                _hoverX = outX;
                _hoverY = outY;
                _hoverZ = outZ;
                _snapType = outSnapType;
                _snapEntity = snapResult.EntityIndex;
                _snapScreenX = snapResult.ScreenX;
                _snapScreenY = snapResult.ScreenY;

                mf.GlRoofDrawSetHover(_hoverX, _hoverY, _hoverZ);
                ApplyConstraintFromLengthCell();
                return changed;
            }

            // This branch handles a guide-plane point with neither a wall edge nor an object snap.
            // The point is treated as a free pick labelled "WorkPlane" so that the polar/ortho
            // assist can adjust it.
            if (onWallBaseGuides)
            {
                double outX = wallOutX;
                double outY = wallOutY;
                double outZ = Myglobals.drowclick == 1 ? planeZ : wallOutZ;
                GlFrameOsnap.Result wallFree = new GlFrameOsnap.Result
                {
                    Hit = true,
                    X = outX,
                    Y = outY,
                    Z = outZ,
                    LegacyType = "WorkPlane"
                };
                if (hasAnchor)
                    GlFrameOsnap.TryApplyPolarOrthoAssist(
                        anchorX, anchorY, anchorZ, ref wallFree);
                else
                    GlFrameOsnap.ClearPolarOrthoAssist();

                outX = wallFree.X;
                outY = wallFree.Y;
                // Z is flattened again after the assist, because the assist may have moved the
                // point.
                outZ = Myglobals.drowclick == 1 ? planeZ : wallFree.Z;
                // The assist may rewrite the snap name. A null name falls back to "WorkPlane", so
                // _geomSnap stays false in that case.
                string wallLegacy = wallFree.LegacyType ?? "WorkPlane";

                bool changed = !_hasHover ||
                               System.Math.Abs(_hoverX - outX) > 1e-6 ||
                               System.Math.Abs(_hoverY - outY) > 1e-6 ||
                               System.Math.Abs(_hoverZ - outZ) > 1e-6 ||
                               _snapType != wallLegacy;

                _hasHover = true;
                _geomSnap = IsGeomSnap(wallLegacy);
                _hoverX = outX;
                _hoverY = outY;
                _hoverZ = outZ;
                _snapType = wallLegacy;
                _snapEntity = 0;

                float wallSx;
                float wallSy;
                if (GlPick.TryProjectDraderexToClient(outX, outY, outZ, out wallSx, out wallSy))
                {
                    _snapScreenX = wallSx;
                    _snapScreenY = wallSy;
                }

                mf.GlRoofDrawSetHover(_hoverX, _hoverY, _hoverZ);
                ApplyConstraintFromLengthCell();
                return changed;
            }

            // When nothing resolved, the hover is cleared. The method returns true only if a hover
            // had been shown before.
            bool had = _hasHover;
            ClearHoverPreview();
            return had;
        }

        private static string LegacyFromWallSnapKind(int kind)
        {
            // Maps a wall edge snap kind to an object-snap legacy name. Kind 5 and every unlisted
            // value fall back to "EndPoints".
            switch (kind)
            {
                case 1: return "EndPoints";
                case 2: return "LineEndsandMidpoints";
                case 3: return "LinesandFrames";
                case 4: return "Intersections";
                case 6: return "Joints";
                default: return "EndPoints";
            }
        }

        private static bool IsGeomSnap(string legacyType)
        {
            // Null, empty and "WorkPlane" count as free picks; any other name counts as geometric.
            if (string.IsNullOrEmpty(legacyType))
                return false;
            return legacyType != "WorkPlane";
        }

        /// <summary>Polar/ortho assist is for free picks only.</summary>
        private static bool AllowsPolarOrthoAssist(string legacyType)
        {
            // An empty name is treated as a free pick, so the assist is allowed for it as well.
            if (string.IsNullOrEmpty(legacyType))
                return true;
            return legacyType == "WorkPlane";
        }

        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
                return false;

            MainForm mf = MainForm.TryGetMainForm();
            // The click is reported as handled even without a form, so it is not passed to other
            // tools while draw mode is active.
            if (mf == null || mf.IsDisposed)
                return true;

            // The hover is recomputed at the click position, so the placed point matches the
            // preview at that spot.
            TryUpdateHover(mouseX, mouseY, viewW, viewH);
            // This fallback runs only when the hover pass found nothing. It tries the guide plane
            // first, then a free pick under the same plane-filter rules.
            if (!_hasHover)
            {
                EnsureWallPlaneGuides();
                double planeZ;
                if (!TryResolveDrawPlaneZ(out planeZ))
                    planeZ = 0.0;
                double wallOutX;
                double wallOutY;
                double wallOutZ;
                bool wallHit;
                if (GlArchWallBaseGrip.TryUpdateDrawPlaneSnap(
                        mouseX, mouseY, viewW, viewH, planeZ,
                        out wallOutX, out wallOutY, out wallOutZ, out wallHit))
                {
                    _hasHover = true;
                    _hoverX = wallOutX;
                    _hoverY = wallOutY;
                    _hoverZ = Myglobals.drowclick == 1 ? planeZ : wallOutZ;
                    mf.GlRoofDrawSetHover(_hoverX, _hoverY, _hoverZ);
                }
                else
                {
                // The filter is rebuilt here because TryUpdateHover cleared it in its finally
                // block.
                GlFrameOsnap.ClearPlaneFilter();
                if (Myglobals.drowclick == 1)
                    GlFrameOsnap.SetPlaneFilter(0.0, 0.0, planeZ, 0.0, 0.0, 1.0, 0.02);
                else
                {
                    double rPx;
                    double rPy;
                    double rPz;
                    double rNx;
                    double rNy;
                    double rNz;
                    if (TryGetRoofDrawPlane(
                            out rPx, out rPy, out rPz,
                            out rNx, out rNy, out rNz))
                        GlFrameOsnap.SetPlaneFilter(
                            rPx, rPy, rPz, rNx, rNy, rNz, 0.02);
                    else
                        GlFrameOsnap.TryApplyElevationDrawWorkPlane();
                }

                try
                {
                    GlFrameOsnap.Result r;
                    // If even the free pick fails, the click is consumed without adding a vertex.
                    if (!GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out r))
                        return true;
                    // The assist is applied from the last committed vertex, matching the anchor
                    // that TryUpdateHover uses.
                    if (Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp > 0)
                    {
                        int i = Myglobals.PointNumbersTemp;
                        GlFrameOsnap.TryApplyPolarOrthoAssist(
                            Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i],
                            ref r);
                    }
                    _hasHover = true;
                    _geomSnap = IsGeomSnap(r.LegacyType ?? string.Empty);
                    _hoverX = r.X;
                    _hoverY = r.Y;
                    _hoverZ = Myglobals.drowclick == 1 ? planeZ : r.Z;
                    _snapType = r.LegacyType ?? string.Empty;
                    _snapEntity = r.EntityIndex;
                    _snapScreenX = r.ScreenX;
                    _snapScreenY = r.ScreenY;
                    mf.GlRoofDrawSetHover(_hoverX, _hoverY, _hoverZ);
                }
                finally
                {
                    // The filter is cleared even if the free pick or the assist throws.
                    GlFrameOsnap.ClearPlaneFilter();
                }
                }
            }

            // The first click starts the polygon at the hover point.
            if (Myglobals.drowclick == 0)
            {
                mf.GlRoofDrawBeginPoint(_hoverX, _hoverY, _hoverZ);
                return true;
            }

            // With at least two vertices, a click within 0.001 of the first vertex on every axis
            // closes and commits the polygon. For example, vertices (0,0,0), (4,0,0), (4,3,0) and
            // a click at (0.0004,0,0) commit a triangle. The hover, the guides and the views are
            // then reset.
            if (Myglobals.PointNumbersTemp > 1 && IsSamePoint(_hoverX, _hoverY, _hoverZ, 1))
            {
                mf.GlRoofDrawCommitPolygon();
                ClearHoverPreview();
                GlArchWallBaseGrip.EndRoofFootprintGuides();
                RefreshAfterCommit();
                return true;
            }

            // A click on any existing vertex is ignored, so duplicate vertices are never appended.
            // This includes the first vertex when only one exists.
            for (int i = 1; i <= Myglobals.PointNumbersTemp; i++)
            {
                if (IsSamePoint(_hoverX, _hoverY, _hoverZ, i))
                    return true;
            }

            mf.GlRoofDrawAppendPoint(_hoverX, _hoverY, _hoverZ);
            return true;
        }

        private static bool IsSamePoint(double x, double y, double z, int index)
        {
            // The tolerance is applied per axis, forming a box of ±0.001 rather than a sphere.
            return System.Math.Abs(x - Myglobals.PointXTemp[index]) <= 0.001 &&
                   System.Math.Abs(y - Myglobals.PointYTemp[index]) <= 0.001 &&
                   System.Math.Abs(z - Myglobals.PointZTemp[index]) <= 0.001;
        }

        /// <summary>
        /// Elevation cut plane if active, else the first three committed vertices define the draft plane.
        /// </summary>
        private static bool TryGetRoofDrawPlane(
            out double px,
            out double py,
            out double pz,
            out double nx,
            out double ny,
            out double nz)
        {
            // The outputs are zeroed so that a false result leaves them defined.
            px = py = pz = nx = ny = nz = 0.0;
            double elevPx;
            double elevPy;
            double elevPz;
            double elevNx;
            double elevNy;
            double elevNz;
            if (GlExplorerSectionNav.TryGetElevationCutPlaneDefinition(
                    out elevPx, out elevPy, out elevPz,
                    out elevNx, out elevNy, out elevNz))
            {
                px = elevPx;
                py = elevPy;
                pz = elevPz;
                nx = elevNx;
                ny = elevNy;
                nz = elevNz;
                return true;
            }

            // The vertex-based plane needs an active draw and at least three committed vertices.
            int last = Myglobals.PointNumbersTemp;
            if (Myglobals.drowclick != 1 || last < 3)
                return false;

            double ax = Myglobals.PointXTemp[1];
            double ay = Myglobals.PointYTemp[1];
            double az = Myglobals.PointZTemp[1];
            double bx = Myglobals.PointXTemp[2];
            double by = Myglobals.PointYTemp[2];
            double bz = Myglobals.PointZTemp[2];
            double cx = Myglobals.PointXTemp[3];
            double cy = Myglobals.PointYTemp[3];
            double cz = Myglobals.PointZTemp[3];

            double ux = bx - ax;
            double uy = by - ay;
            double uz = bz - az;
            double vx = cx - ax;
            double vy = cy - ay;
            double vz = cz - az;

            // The normal is the cross product (B−A)×(C−A). For example, A(0,0,0), B(1,0,0),
            // C(0,1,0) give u = (1,0,0), v = (0,1,0) and n = (0,0,1).
            nx = uy * vz - uz * vy;
            ny = uz * vx - ux * vz;
            nz = ux * vy - uy * vx;
            double len = System.Math.Sqrt(nx * nx + ny * ny + nz * nz);
            // Collinear or coincident first vertices give a near-zero normal, so no plane is
            // returned.
            if (len < 1e-10)
                return false;
            nx /= len;
            ny /= len;
            nz /= len;

            px = ax;
            py = ay;
            pz = az;

            const double coplanarTol = 0.02;
            // Every vertex from index 4 onward must lie within 0.02 of the plane. For example,
            // with n = (0,0,1) through z = 0, a vertex at z = 0.03 has distance 0.03 and the
            // method returns false.
            for (int i = 4; i <= last; i++)
            {
                double dist = nx * (Myglobals.PointXTemp[i] - px) +
                              ny * (Myglobals.PointYTemp[i] - py) +
                              nz * (Myglobals.PointZTemp[i] - pz);
                if (System.Math.Abs(dist) > coplanarTol)
                    return false;
            }

            return true;
        }

        public static void Draw()
        {
            if (!IsDrawMode)
                return;

            int n = Myglobals.PointNumbersTemp;
            // Nothing is drawn without either an active draw or a hover point. Nothing is drawn
            // either for an active draw with no vertices and no hover.
            if (Myglobals.drowclick != 1 && !_hasHover)
                return;
            if (Myglobals.drowclick == 1 && n < 1 && !_hasHover)
                return;

            // The GL state is saved here, so every change below is reverted at glPopAttrib and
            // does not leak into the rest of the frame.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_POLYGON_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glLineWidth(2.5f);

            if (Myglobals.drowclick == 1 && n >= 1)
            {
                // The roof preview needs at least two committed vertices plus the hover, giving an
                // outline of three or more points.
                if (_hasHover && n >= 2)
                    DrawLiveRoofShape(n);

                // The stipple pattern 0x00FF alternates 8 drawn pixels with 8 skipped pixels along
                // lines drawn with it.
                Gl.glEnable(Gl.GL_LINE_STIPPLE);
                Gl.glLineStipple(1, 0x00FF);
                Gl.glLineWidth(1.5f);

                if (_hasHover && n >= 2)
                    DrawPolygonFill(n, includeHover: true);

                Gl.glDisable(Gl.GL_LINE_STIPPLE);
                Gl.glColor4f(EdgeR, EdgeG, EdgeB, 0.95f);
                Gl.glLineWidth(2.0f);
                // An open strip runs through the committed vertices and ends at the hover point.
                Gl.glBegin(Gl.GL_LINE_STRIP);
                for (int i = 1; i <= n; i++)
                    Vertex(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i]);
                if (_hasHover)
                    Vertex(_hoverX, _hoverY, _hoverZ);
                Gl.glEnd();

                // An extra segment from the first vertex to the hover point previews the closing
                // edge.
                if (n >= 1 && _hasHover)
                {
                    Gl.glBegin(Gl.GL_LINES);
                    Vertex(Myglobals.PointXTemp[1], Myglobals.PointYTemp[1], Myglobals.PointZTemp[1]);
                    Vertex(_hoverX, _hoverY, _hoverZ);
                    Gl.glEnd();
                }

                Gl.glLineWidth(2.5f);
            }

            Gl.glPopAttrib();

            // The polar/ortho guide is drawn after the pop, so it runs under the restored state.
            if (GlFrameOsnap.HasPolarOrthoAssist)
                GlFrameOsnap.DrawPolarOrthoGuide();
        }

        /// <summary>Live roof preview from committed vertices plus hover point.</summary>
        private static void DrawLiveRoofShape(int nClick)
        {
            // n counts the hover point as well; fewer than three points cannot form a footprint.
            // The arrays are 0-based, so px[i] takes PointXTemp[i + 1].
            int n = nClick + 1;
            if (n < 3)
                return;

            double[] px = new double[n];
            double[] py = new double[n];
            for (int i = 0; i < nClick; i++)
            {
                px[i] = Myglobals.PointXTemp[i + 1];
                py[i] = Myglobals.PointYTemp[i + 1];
            }
            px[nClick] = _hoverX;
            py[nClick] = _hoverY;

            double[] wpx = px;
            double[] wpy = py;
            int wn = n;
            // The offset is applied only when it differs from zero by more than 1e-9. If
            // offsetting fails or leaves fewer than three vertices, the raw outline is used
            // instead.
            double offset = Myglobals.RoofDrawOffset;
            if (System.Math.Abs(offset) > 1e-9)
            {
                if (!RoofFootprintSolver.TryOffsetPolygon(px, py, n, offset, out wpx, out wpy, out wn) || wn < 3)
                {
                    wpx = px;
                    wpy = py;
                    wn = n;
                }
            }

            // Only the X and Y of the vertices are used. The whole preview sits at
            // ResolvePreviewBaseZ, and the slope is clamped by the solver helper.
            double baseZ = ResolvePreviewBaseZ();
            double slope = RoofFootprintSolver.ClampSlopeDegrees(Myglobals.RoofDrawSlopeDegrees);

            Gl.glColor4f(0.18f, 0.55f, 0.28f, 0.9f);
            Gl.glLineWidth(2.2f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 0; i < wn; i++)
                Vertex(wpx[i], wpy[i], baseZ);
            Gl.glEnd();

            // The plan fill is tessellated in GL space through ToGeom, so its triangles are
            // emitted with glVertex3f directly. Any exception only omits the fill.
            try
            {
                System.Collections.Generic.List<GeometryPoint3> base3 =
                    new System.Collections.Generic.List<GeometryPoint3>(wn);
                for (int i = 0; i < wn; i++)
                    base3.Add(ToGeom(wpx[i], wpy[i], baseZ));
                System.Collections.Generic.List<MIBEZO.GeometryCore.GeometryTriangle> planTri =
                    MIBEZO.GeometryCore.PlanarTessellator.Tessellate(base3);
                if (planTri.Count > 0)
                {
                    Gl.glColor4f(0.18f, 0.62f, 0.28f, 0.18f);
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    foreach (MIBEZO.GeometryCore.GeometryTriangle tri in planTri)
                    {
                        Gl.glVertex3f((float)tri.A.X, (float)tri.A.Y, (float)tri.A.Z);
                        Gl.glVertex3f((float)tri.B.X, (float)tri.B.Y, (float)tri.B.Z);
                        Gl.glVertex3f((float)tri.C.X, (float)tri.C.Y, (float)tri.C.Z);
                    }
                    Gl.glEnd();
                }
            }
            catch
            {
            }

            // If the solver throws or returns no faces, the outline and fill remain visible but no
            // roof faces are drawn.
            System.Collections.Generic.List<Face> faces = null;
            try
            {
                faces = RoofFootprintSolver.SolveFromPoints(wpx, wpy, wn, slope, baseZ);
            }
            catch
            {
            }
            if (faces == null || faces.Count == 0)
                return;

            // The polygon offset pushes the filled faces slightly back in depth, so the edge loops
            // drawn afterwards along the same edges are not hidden by them.
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            Gl.glPolygonOffset(1f, 1f);
            Gl.glColor4f(0.72f, 0.42f, 0.18f, 0.42f);
            foreach (Face face in faces)
            {
                if (face.Points == null || face.Points.Count < 3)
                    continue;
                // Each face is tessellated on its own, so one failing face is skipped without
                // stopping the others.
                try
                {
                    System.Collections.Generic.List<GeometryPoint3> pts =
                        new System.Collections.Generic.List<GeometryPoint3>(face.Points.Count);
                    for (int i = 0; i < face.Points.Count; i++)
                    {
                        Vec3 p = face.Points[i];
                        pts.Add(ToGeom(p.X, p.Y, p.Z));
                    }
                    System.Collections.Generic.List<MIBEZO.GeometryCore.GeometryTriangle> tri =
                        MIBEZO.GeometryCore.PlanarTessellator.Tessellate(pts);
                    if (tri.Count == 0)
                        continue;
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    foreach (MIBEZO.GeometryCore.GeometryTriangle t in tri)
                    {
                        Gl.glVertex3f((float)t.A.X, (float)t.A.Y, (float)t.A.Z);
                        Gl.glVertex3f((float)t.B.X, (float)t.B.Y, (float)t.B.Z);
                        Gl.glVertex3f((float)t.C.X, (float)t.C.Y, (float)t.C.Z);
                    }
                    Gl.glEnd();
                }
                catch
                {
                }
            }
            Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);

            // The face edges are drawn after the fills with the offset disabled. Any face with at
            // least two points gets a loop.
            Gl.glColor4f(0.28f, 0.28f, 0.32f, 0.95f);
            Gl.glLineWidth(1.6f);
            foreach (Face face in faces)
            {
                if (face.Points == null || face.Points.Count < 2)
                    continue;
                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int i = 0; i < face.Points.Count; i++)
                {
                    Vec3 p = face.Points[i];
                    Vertex(p.X, p.Y, p.Z);
                }
                Gl.glEnd();
            }
        }

        /// <summary>Tinted solid surfaces for a committed roof element.</summary>
        public static void DrawSolidFromElement(StructuralRoofElement roof)
        {
            // Footprints with fewer than three points are skipped. A solver exception is treated
            // as producing no faces.
            if (roof == null || roof.PointNumbers < 3)
                return;

            System.Collections.Generic.List<Face> faces = null;
            try
            {
                faces = RoofFootprintSolver.Solve(roof);
            }
            catch
            {
            }
            if (faces == null || faces.Count == 0)
                return;

            // The plan fill sits at the roof's resolved base level, independent of the face
            // heights.
            double baseZ = RoofStoreAccess.ResolveBaseLevel(roof);

            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_POLYGON_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_TRUE);

            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            Gl.glPolygonOffset(1f, 1f);
            try
            {
                int n = roof.PointNumbers;
                System.Collections.Generic.List<GeometryPoint3> base3 =
                    new System.Collections.Generic.List<GeometryPoint3>(n);
                // The roof point arrays are read from index 1, like the temporary arrays.
                for (int i = 1; i <= n; i++)
                    base3.Add(ToGeom(roof.PointX[i], roof.PointY[i], baseZ));
                System.Collections.Generic.List<MIBEZO.GeometryCore.GeometryTriangle> planTri =
                    MIBEZO.GeometryCore.PlanarTessellator.Tessellate(base3);
                if (planTri.Count > 0)
                {
                    Gl.glColor4f(0.18f, 0.62f, 0.28f, 0.16f);
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    foreach (MIBEZO.GeometryCore.GeometryTriangle tri in planTri)
                    {
                        Gl.glVertex3f((float)tri.A.X, (float)tri.A.Y, (float)tri.A.Z);
                        Gl.glVertex3f((float)tri.B.X, (float)tri.B.Y, (float)tri.B.Z);
                        Gl.glVertex3f((float)tri.C.X, (float)tri.C.Y, (float)tri.C.Z);
                    }
                    Gl.glEnd();
                }
            }
            catch
            {
            }

            Gl.glColor4f(0.42f, 0.60f, 0.46f, 0.72f);
            foreach (Face face in faces)
            {
                if (face.Points == null || face.Points.Count < 3)
                    continue;
                try
                {
                    System.Collections.Generic.List<GeometryPoint3> pts =
                        new System.Collections.Generic.List<GeometryPoint3>(face.Points.Count);
                    for (int i = 0; i < face.Points.Count; i++)
                    {
                        Vec3 p = face.Points[i];
                        pts.Add(ToGeom(p.X, p.Y, p.Z));
                    }
                    System.Collections.Generic.List<MIBEZO.GeometryCore.GeometryTriangle> tri =
                        MIBEZO.GeometryCore.PlanarTessellator.Tessellate(pts);
                    if (tri.Count == 0)
                        continue;
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    foreach (MIBEZO.GeometryCore.GeometryTriangle t in tri)
                    {
                        Gl.glVertex3f((float)t.A.X, (float)t.A.Y, (float)t.A.Z);
                        Gl.glVertex3f((float)t.B.X, (float)t.B.Y, (float)t.B.Z);
                        Gl.glVertex3f((float)t.C.X, (float)t.C.Y, (float)t.C.Z);
                    }
                    Gl.glEnd();
                }
                catch
                {
                }
            }
            Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);

            // The red channel reuses the EdgeB constant, 0.20.
            Gl.glColor4f(EdgeB, 0.28f, 0.22f, 0.95f);
            Gl.glLineWidth(1.5f);
            foreach (Face face in faces)
            {
                if (face.Points == null || face.Points.Count < 2)
                    continue;
                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int i = 0; i < face.Points.Count; i++)
                {
                    Vec3 p = face.Points[i];
                    Vertex(p.X, p.Y, p.Z);
                }
                Gl.glEnd();
            }

            Gl.glPopAttrib();
        }

        private static double ResolvePreviewBaseZ()
        {
            try
            {
                // A reference story below 1 falls back to the selected story. Unlike
                // TryResolveDrawPlaneZ, index 0 is rejected here and there is no bridge lookup.
                // The fallbacks are the first vertex's Z, then the hover Z.
                int story = Myglobals.RoofDrawReferenceStory;
                if (story < 1)
                    story = Myglobals.SelectedStory;
                if (DROWcls.levelValue != null && story > 0 && story < DROWcls.levelValue.Length)
                    return DROWcls.levelValue[story] + Myglobals.RoofDrawLevelOffset;
            }
            catch
            {
            }

            if (Myglobals.PointNumbersTemp >= 1 && Myglobals.PointZTemp != null)
                return Myglobals.PointZTemp[1];
            return _hoverZ;
        }

        public static void DrawSnapMarkers()
        {
            if (!IsDrawMode)
                return;

            int n = Myglobals.PointNumbersTemp;
            // Every committed vertex is marked with the "EndPoints" style.
            if (Myglobals.drowclick == 1 && n >= 1)
            {
                for (int i = 1; i <= n; i++)
                    GlSnapMarkers.Draw(
                        Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i],
                        "EndPoints", true);
            }

            if (_hasHover)
            {
                double wsx;
                double wsy;
                double wsz;
                int wsk;
                // The hover marker is skipped while a wall edge snap is active.
                if (GlArchWallBaseGrip.TryGetActiveWallEdgeSnap(
                        out wsx, out wsy, out wsz, out wsk))
                    return;
                GlSnapMarkers.Draw(_hoverX, _hoverY, _hoverZ, _snapType, _geomSnap);
            }
        }

        private static void DrawPolygonFill(int n, bool includeHover)
        {
            if (n < 2)
                return;

            // The hover point acts as the closing vertex. For example, n = 2 with the hover gives
            // a triangle, while n = 2 without it draws nothing.
            int count = includeHover ? n + 1 : n;
            if (count < 3)
                return;

            System.Collections.Generic.List<GeometryPoint3> pts =
                new System.Collections.Generic.List<GeometryPoint3>(count);
            // The full 3D vertices are used here, unlike DrawLiveRoofShape, which keeps only X and
            // Y at a single base Z.
            for (int i = 1; i <= n; i++)
                pts.Add(ToGeom(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i]));
            if (includeHover)
                pts.Add(ToGeom(_hoverX, _hoverY, _hoverZ));

            System.Collections.Generic.List<MIBEZO.GeometryCore.GeometryTriangle> tri =
                MIBEZO.GeometryCore.PlanarTessellator.Tessellate(pts);
            if (tri.Count == 0)
                return;

            Gl.glColor4f(0.85f, 0.55f, 0.25f, 0.28f);
            Gl.glBegin(Gl.GL_TRIANGLES);
            foreach (MIBEZO.GeometryCore.GeometryTriangle t in tri)
            {
                Gl.glVertex3f((float)t.A.X, (float)t.A.Y, (float)t.A.Z);
                Gl.glVertex3f((float)t.B.X, (float)t.B.Y, (float)t.B.Z);
                Gl.glVertex3f((float)t.C.X, (float)t.C.Y, (float)t.C.Z);
            }
            Gl.glEnd();
        }

        private static GeometryPoint3 ToGeom(double x, double y, double z)
        {
            // Converts Z-up model coordinates to GL's Y-up space as (x, y, z) → (x, z, -y); for
            // example, (2,3,5) becomes (2,5,-3). It must stay identical to Vertex so that
            // tessellated and directly emitted geometry line up.
            return new GeometryPoint3(x, z, -y);
        }

        private static void Vertex(double x, double y, double z)
        {
            // This is the same mapping as ToGeom, applied during immediate-mode drawing.
            Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }

        private static void RefreshAfterCommit()
        {
            // Each refresh has its own try block, so a failure in the document view refresh does
            // not skip the render form refresh.
            try
            {
                DocumentViewService.RefreshAfterModelChange();
            }
            catch
            {
            }

            try
            {
                RenderForm.RefreshAllOpenAfterModelChange();
            }
            catch
            {
            }
        }
    }
}
